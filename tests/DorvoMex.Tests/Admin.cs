using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuaviZo.Helper;
using QuaviZo.sources;

namespace DorvoMex.Tests
{
    /// <summary>
    /// A logged-in client of the served app for the action-group tests: the core's database on the
    /// app's SQL Server stand-in (tables made by start.sh through the core's updateDatabaseDefinition),
    /// a user stored through the core and the token LoginS answers for it.
    /// </summary>
    public class Admin
    {
        private readonly HostFixture host;
        public TVTUser User { get; }
        public string Token { get; }

        public static TVToolsLocalDatabase Db()
        {
            var tvt = new masterTVTClass { typeDB = 2, sqlOptions = "User Id=sa;Password=x;Encrypt=False" };
            tvt.tvtEVW = new TVToolsLocalDatabase(tvt, "127.0.0.1," + (Environment.GetEnvironmentVariable("SQL_PORT") ?? "14313"), "tests");
            return tvt.tvtEVW;
        }

        // a user with right 41 (user administration) and what setup adds, logged in through LoginS
        public Admin(HostFixture host, Action<TVTUser> setup = null)
        {
            this.host = host;
            string email = "admin" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            var user = new TVTUser { Name = email, email = email, userType = 0, Password = new helper("", "", "").passwordHash("s3cret-Pass") };
            user.R.chargeRights("");
            user.R.rights[41] = 1;
            setup?.Invoke(user);
            user.rightString = user.R.saveRights();
            Db().TVTUserAddSQL(user, 0);
            User = Db().getTVTUserSQL(email);
            string login = Send(HttpMethod.Post, "LoginS", new { command1 = email, command2 = "s3cret-Pass" }, null);
            Token = JObject.Parse(login)["Token"].ToString();
        }

        public string Post(string action, object body) => Send(HttpMethod.Post, action, body, Token);

        public string Get(string actionAndQuery) => Send(HttpMethod.Get, actionAndQuery, null, Token);

        private string Send(HttpMethod method, string action, object body, string token)
        {
            var request = new HttpRequestMessage(method, "api/PreparationApi/" + action);
            if (body != null) request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            if (token != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            HttpResponseMessage response = host.Client.SendAsync(request).Result;
            string text = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.StatusCode == HttpStatusCode.OK, action + ": " + response.StatusCode + " " + text);
            return text;
        }
    }
}
