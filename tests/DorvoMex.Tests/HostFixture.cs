using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;

namespace DorvoMex.Tests
{
    /// <summary>
    /// Starts DorvoMex the way the README says (DorvoMex/start.sh, which also starts the SQL
    /// Server stand-in), stores the databases' root folder, and stops it when the tests are done.
    /// </summary>
    public class HostFixture : IDisposable
    {
        /// <summary>
        /// PORT overrides the default 8013.
        /// </summary>
        public static readonly string BaseUrl = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("PORT") ?? "8013") + "/";
        public string RepoDir { get; }
        public string AppDataDir { get; }
        public HttpClient Client { get; }

        public HostFixture()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder to the one holding Backend.sln. TrimEnd matters
            // for "/r/bin/Debug/": without it, GetDirectoryName only drops the slash and the loop
            // tests the same folder twice.
            while (dir != null && !File.Exists(Path.Combine(dir, "Backend.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            RepoDir = dir ?? throw new InvalidOperationException("Backend.sln not found above the tests");
            AppDataDir = Path.Combine(RepoDir, "DorvoMex", "data", "BraraLin", "webaccessAPI");
            Run("start");
            // the root folder of the databases, as the desktop side makes it
            QuaviZo.sources.TVToolsLocalDatabase db = Admin.Db();
            // Makes the Databases root only when it is missing, so reruns reuse it.
            if (db.getRootMediaItemIDSQL(0, 5) == 0) db.createMediaItemsSQL(0, 5, 1, 0, "Databases", "Databases", 0, 0);
            Client = new HttpClient { BaseAddress = new Uri(BaseUrl), Timeout = TimeSpan.FromSeconds(60) };
        }

        private void Run(string arg)
        {
            var psi = new ProcessStartInfo("bash", Path.Combine(RepoDir, "DorvoMex", "start.sh") + " " + arg)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                // Only a failed start throws; a failed stop is ignored so Dispose never throws
                // from here.
                if (p.ExitCode != 0 && arg == "start")
                    throw new InvalidOperationException("start.sh failed: " + output);
            }
        }

        public void Dispose()
        {
            Client.Dispose();
            Run("stop");
        }
    }

    /// <summary>
    /// All classes in the "host" collection share one HostFixture, and xUnit does not run them in
    /// parallel.
    /// </summary>
    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture> { }
}
