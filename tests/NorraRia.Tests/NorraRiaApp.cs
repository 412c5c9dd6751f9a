using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.SqlClient;

// Every app started here runs the task scheduler over the same database, and a scheduler that starts marks
// the executions still running as interrupted: the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorraRia.Tests
{
    /// <summary>
    /// NorraRia as its Program wires it, on the SQL Server stand-in named by TDS_STANDIN
    /// (.ci/run starts it with NorraRia/schema.sql) and a data folder of its own.
    /// </summary>
    public class NorraRiaApp : WebApplicationFactory<Program>
    {
        public string DataDir { get; } = Path.Combine(Path.GetTempPath(), "norraria-tests-" + Guid.NewGuid().ToString("N"));
        public string ConnectionString { get; }

        public NorraRiaApp()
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
            builder.UseSetting("TVTools:UploadPath", Path.Combine(DataDir, "upload"));
            builder.UseSetting("BraraLin:BraraLinDir", DataDir);
            builder.UseSetting("BraraLin:MediasDir", Path.Combine(DataDir, "medias"));
        }

        public object Scalar(string sql, params (string, object)[] parameters)
        {
            using SqlConnection connection = new SqlConnection(ConnectionString);
            connection.Open();
            using SqlCommand command = new SqlCommand(sql, connection);
            foreach ((string name, object value) in parameters) command.Parameters.AddWithValue(name, value);
            return command.ExecuteScalar();
        }

        /// <summary>
        /// A new user of company 4 with the given name and password, stored as DorvoMex stores it (the core's
        /// passwordHash in param3): his e-mail.
        /// </summary>
        public string AddUser(string name, string password)
        {
            string email = "user" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@test";
            Scalar("INSERT INTO users (Name, email, company_ID, param3) VALUES (@name, @email, 4, @pwd)", ("@name", name), ("@email", email), ("@pwd", new QuaviZo.Helper.helper().passwordHash(password)));
            return email;
        }

        /// <summary>
        /// A client holding the bearer token of a new user signed in through api/v1/Authentication.
        /// </summary>
        public async Task<HttpClient> SignedInClientAsync()
        {
            string email = AddUser("Test user", "secret1");
            HttpClient client = CreateClient();
            HttpResponseMessage login = await client.PostAsJsonAsync("/api/v1/Authentication/Authenticate", new { Username = email, Password = "secret1" });
            JsonElement tokens = await login.Content.ReadFromJsonAsync<JsonElement>();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", tokens.GetProperty("AccessToken").GetString());
            return client;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
        }
    }
}
