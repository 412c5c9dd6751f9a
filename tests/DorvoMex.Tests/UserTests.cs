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
    /// <summary>Users and rights: an admin (right 41) creates a sub-user, which the user search then lists.</summary>
    [Collection("host")]
    public class UserTests
    {
        private readonly HostFixture host;

        public UserTests(HostFixture host)
        {
            this.host = host;
        }

        private static TVToolsLocalDatabase Db()
        {
            var tvt = new masterTVTClass { typeDB = 2, sqlOptions = "User Id=sa;Password=x;Encrypt=False" };
            return new TVToolsLocalDatabase(tvt, "127.0.0.1," + (Environment.GetEnvironmentVariable("SQL_PORT") ?? "14313"), "tests");
        }

        private string Post(string action, object body, string token)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "api/PreparationApi/" + action)
            {
                Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            HttpResponseMessage response = host.Client.SendAsync(request).Result;
            string text = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.StatusCode == HttpStatusCode.OK, text);
            return text;
        }

        [Fact]
        public void AdminCreatesASubUserThatTheSearchLists()
        {
            string email = "admin" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            var admin = new TVTUser { Name = email, email = email, userType = 0, Password = new helper("", "", "").passwordHash("s3cret-Pass") };
            admin.R.chargeRights("");
            admin.R.rights[41] = 1;
            admin.rightString = admin.R.saveRights();
            Db().TVTUserAddSQL(admin, 0);
            int adminId = Db().getTVTUserSQL(email).Compteur;
            string login = host.Client.PostAsync("api/PreparationApi/LoginS", new StringContent(
                JsonConvert.SerializeObject(new { command1 = email, command2 = "s3cret-Pass" }), Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
            string token = JObject.Parse(login)["Token"].ToString();

            string newName = "sub" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string created = Post("addNewUserS", new { command1 = newName, command2 = newName + "@example.com", command3 = "An0ther-Pass", command4 = "", command5 = "", var1 = adminId, var2 = 1 }, token);
            string listed = Post("searchUser", new { }, token);

            Assert.NotEqual("null", created);
            Assert.Contains(newName + "@example.com", listed);
        }
    }
}
