using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.SqlClient;

namespace SybeVik.Tests
{
    /// <summary>
    /// SybeVik as its Program wires it, on the SQL Server stand-in named by TDS_STANDIN
    /// (.ci/run starts it with NorraRia/schema.sql) and a data folder of its own.
    /// </summary>
    public class SybeVikApp : WebApplicationFactory<SybeVik.Program>
    {
        public string DataDir { get; } = Path.Combine(Path.GetTempPath(), "sybevik-tests-" + Guid.NewGuid().ToString("N"));
        public string ConnectionString { get; }

        public SybeVikApp()
        {
            string server = Environment.GetEnvironmentVariable("TDS_STANDIN");
            if (string.IsNullOrEmpty(server))
            {
                throw new InvalidOperationException("TDS_STANDIN is not set: start the SQL Server stand-in (stubs/SqlServer/start.sh, as .ci/run does) with NorraRia/schema.sql");
            }
            ConnectionString = $"Server={server};Database=NorraRia;User ID=sa;Password=x;Encrypt=False";
            Directory.CreateDirectory(DataDir);
        }

        protected override void ConfigureWebHost(Microsoft.AspNetCore.Hosting.IWebHostBuilder builder)
        {
            builder.UseSetting("TVTools:ConnectionString", ConnectionString);
            builder.UseSetting("TVTools:DeviceConnectionString", ConnectionString);
            builder.UseSetting("BraraLin:ConnectionString", ConnectionString);
            builder.UseSetting("TVTools:TVToolsDir", DataDir);
            builder.UseSetting("TVTools:MediasDir", Path.Combine(DataDir, "medias"));
            builder.UseSetting("BraraLin:MediasDir", Path.Combine(DataDir, "medias"));
            builder.UseSetting("BraraLin:BraraLinDir", DataDir);
        }

        /// <summary>
        /// A new user with the given flag and password, stored as DorvoMex stores it (the core's passwordHash in
        /// param3), named name or else login: login (his e-mail is email or else login@test).
        /// </summary>
        public string AddUser(int flag, string name = null, string password = "secret1", string email = null)
        {
            string login = "admin" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using SqlConnection connection = new SqlConnection(ConnectionString);
            connection.Open();
            using SqlCommand command = new SqlCommand("INSERT INTO users (Name, email, company_ID, param3, flag) VALUES (@name, @email, 1, @pwd, @flag)", connection);
            command.Parameters.AddWithValue("@name", name ?? login);
            command.Parameters.AddWithValue("@email", email ?? login + "@test");
            command.Parameters.AddWithValue("@pwd", new QuaviZo.Helper.helper().passwordHash(password));
            command.Parameters.AddWithValue("@flag", flag);
            command.ExecuteNonQuery();
            return login;
        }

        /// <summary>
        /// The login form sent with the given e-mail or name and password.
        /// </summary>
        public async Task<HttpResponseMessage> LoginAsync(HttpClient client, string login, string password)
        {
            string page = await client.GetStringAsync("/account/login");
            string token = Regex.Match(page, "name=\"__RequestVerificationToken\" value=\"([^\"]+)\"").Groups[1].Value;
            return await client.PostAsync("/account/login", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["__RequestVerificationToken"] = WebUtility.HtmlDecode(token),
                ["email"] = login,
                ["password"] = password
            }));
        }

        /// <summary>
        /// A client signed in through the login form, by e-mail, as a new user with the given flag.
        /// </summary>
        public async Task<HttpClient> SignedInClientAsync(int flag)
        {
            HttpClient client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            HttpResponseMessage login = await LoginAsync(client, AddUser(flag) + "@test", "secret1");
            Assert.Equal("/admin/advanced-config", login.Headers.Location?.OriginalString);
            return client;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
        }
    }
}
