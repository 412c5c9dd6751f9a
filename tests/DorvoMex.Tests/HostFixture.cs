using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using QuaviZo.Helper;
using QuaviZo.sources;

namespace DorvoMex.Tests
{
    /// <summary>
    /// Starts DorvoMex the way the README says (013_DorvoMex/start.sh, which also starts the SQL
    /// Server stand-in) and stops it when the tests are done.
    /// </summary>
    public class HostFixture : IDisposable
    {
        public static readonly string BaseUrl = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("PORT") ?? "8013") + "/";
        public string RepoDir { get; }
        public string AppDataDir { get; }
        public HttpClient Client { get; }

        public HostFixture()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (dir != null && !File.Exists(Path.Combine(dir, "Backend.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            RepoDir = dir ?? throw new InvalidOperationException("Backend.sln not found above the tests");
            AppDataDir = Path.Combine(RepoDir, "013_DorvoMex", "data", "BraraLin", "webaccessAPI");
            Run("start");
            // the core's own upgrade makes the tables the actions read (start.sh loaded only the ones it starts from)
            Database().updateDatabaseDefinition();
            Client = new HttpClient { BaseAddress = new Uri(BaseUrl), Timeout = TimeSpan.FromSeconds(60) };
        }

        // the app's database (catalog TVTools on the stand-in), opened as the core's helper opens it
        public TVToolsLocalDatabase Database()
        {
            var tvt = new masterTVTClass { typeDB = 2, sqlOptions = "User Id=sa;Password=x;Encrypt=False" };
            tvt.tvtEVW = new TVToolsLocalDatabase(tvt, "127.0.0.1," + (Environment.GetEnvironmentVariable("SQL_PORT") ?? "14313"), "tests");
            return tvt.tvtEVW;
        }

        // a new web-access user with this password, stored through the core as the admin pages store users
        public TVTUser StoreUser(string password, Action<TVTUser> setup = null)
        {
            string email = "user" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            var user = new TVTUser { Name = email, email = email, userType = 0, Password = new helper("", "", "").passwordHash(password) };
            setup?.Invoke(user);
            Database().TVTUserAddSQL(user, 0);
            return Database().getTVTUserSQL(email, 0, 0);
        }

        // the token LoginS answers for these credentials
        public string Token(string email, string password)
        {
            var login = new StringContent("{\"command1\":\"" + email + "\",\"command2\":\"" + password + "\"}", Encoding.UTF8, "application/json");
            string body = Client.PostAsync("api/PreparationApi/LoginS", login).Result.Content.ReadAsStringAsync().Result;
            return Newtonsoft.Json.Linq.JObject.Parse(body)["Token"].ToString();
        }

        private void Run(string arg)
        {
            var psi = new ProcessStartInfo("bash", Path.Combine(RepoDir, "013_DorvoMex", "start.sh") + " " + arg)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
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

    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture> { }
}
