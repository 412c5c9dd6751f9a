using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;

namespace TVTUploader.Tests {
    // Serves the app as the README starts it (TVTUploader/start.sh), on test ports and a
    // temporary data folder; stops it afterwards.
    public class UploaderHost : IDisposable {
        public const string Url = "http://127.0.0.1:18012";
        public string Data { get; } = Path.Combine(Path.GetTempPath(), "tvtuploader-tests-" + Guid.NewGuid().ToString("N"));
        string script;

        public UploaderHost() {
            DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test output folder; if no parent holds TVTUploader/start.sh, d
            // becomes null and the loop throws.
            while (!File.Exists(Path.Combine(d.FullName, "TVTUploader", "start.sh")))
                d = d.Parent;
            script = Path.Combine(d.FullName, "TVTUploader", "start.sh");
            // Run waits for the script to exit, so start.sh has to leave the app running in the
            // background.
            Run("");
        }

        void Run(string arg) {
            ProcessStartInfo psi = new ProcessStartInfo("bash", "\"" + script + "\" " + arg) { UseShellExecute = false };
            // 18012 must match Url.
            psi.EnvironmentVariables["PORT"] = "18012";
            psi.EnvironmentVariables["FCGI_PORT"] = "19012";
            psi.EnvironmentVariables["TVTUPLOADER_DATA"] = Data;
            using (Process p = Process.Start(psi)) {
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new Exception("start.sh " + arg + " failed");
            }
        }

        // A client that keeps the session cookie, as a browser does.
        public HttpClient Client() {
            return new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(Url) };
        }

        public void Dispose() {
            Run("stop");
            try {
                // Files still held open can make the delete fail; that is ignored.
                Directory.Delete(Data, true);
            }
            catch (IOException) {
            }
        }
    }

    /// <summary>
    /// One host for every class in the "host" collection; those classes do not run in parallel.
    /// </summary>
    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<UploaderHost> { }
}
