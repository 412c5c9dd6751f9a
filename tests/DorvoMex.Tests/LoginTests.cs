using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using QuaviZo.Helper;
using QuaviZo.sources;

namespace DorvoMex.Tests
{
    /// <summary>
    /// Name and password login (LoginS → Login0) of a user stored through the core, and an
    /// [Authorize] action called with and without the token it answers; a two-factor enrolment
    /// (genericCommand 38, 39, 40) after which the login asks for the PIN.
    /// </summary>
    [Collection("host")]
    public class LoginTests
    {
        private readonly HostFixture host;

        public LoginTests(HostFixture host)
        {
            this.host = host;
        }

        // a web-access user (type 0) with this password, stored as the admin pages store users
        private static string StoreUser(string password)
        {
            string email = "user" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            var tvt = new masterTVTClass { typeDB = 2, sqlOptions = "User Id=sa;Password=x;Encrypt=False" };
            tvt.tvtEVW = new TVToolsLocalDatabase(tvt, "127.0.0.1," + (Environment.GetEnvironmentVariable("SQL_PORT") ?? "14313"), "tests");
            // The password is stored as passwordHash gives it, not in clear.
            var user = new TVTUser { Name = email, email = email, userType = 0, Password = new helper("", "", "").passwordHash(password) };
            tvt.tvtEVW.TVTUserAddSQL(user, 0);
            return email;
        }

        private HttpResponseMessage Login(string email, string password, string pin = null)
        {
            // command3 carries the PIN; it is null when no two-factor login is asked for.
            var body = new Newtonsoft.Json.Linq.JObject { ["command1"] = email, ["command2"] = password, ["command3"] = pin };
            return host.Client.PostAsync("api/PreparationApi/LoginS", new StringContent(body.ToString(), Encoding.UTF8, "application/json")).Result;
        }

        private HttpResponseMessage Profile(string token)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "api/PreparationApi/getUserProfile");
            if (token != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return host.Client.SendAsync(request).Result;
        }

        [Fact]
        public void RightPasswordGivesATokenThatOpensAnAuthorizedAction()
        {
            string email = StoreUser("s3cret-Pass");

            HttpResponseMessage login = Login(email, "s3cret-Pass");
            string body = login.Content.ReadAsStringAsync().Result;
            // The body is passed as the message, so a failure shows the server's answer.
            Assert.True(login.StatusCode == HttpStatusCode.OK, body);
            string token = Newtonsoft.Json.Linq.JObject.Parse(body)["Token"].ToString();

            HttpResponseMessage withToken = Profile(token);
            Assert.True(withToken.StatusCode == HttpStatusCode.OK, withToken.Content.ReadAsStringAsync().Result);
            Assert.Equal(HttpStatusCode.Unauthorized, Profile(null).StatusCode);
        }

        [Fact]
        public void WrongPasswordOrUnknownUserIsRefused()
        {
            string email = StoreUser("s3cret-Pass");

            Assert.Equal(HttpStatusCode.Unauthorized, Login(email, "wrong-Pass").StatusCode);
            // An unknown user gets the same 401 as a wrong password.
            Assert.Equal(HttpStatusCode.Unauthorized, Login("nobody@example.com", "s3cret-Pass").StatusCode);
        }

        [Fact]
        public void AfterTwoFactorEnrolmentTheLoginTakesTheRightPinAndRefusesAWrongOne()
        {
            var admin = new Admin(host);
            // Command 38 answers the base32 secret in command3.
            string key = (string)Newtonsoft.Json.Linq.JObject.Parse(admin.Post("genericCommand", new { com = 38 }))["command3"];
            // OtpNet computes the PIN of the current 30-second step from that secret.
            string pin = new OtpNet.Totp(OtpNet.Base32Encoding.ToBytes(key)).ComputeTotp();
            // Command 39 with var1 = 1 confirms the enrolment with that PIN.
            string confirmed = admin.Post("genericCommand", new { com = 39, var1 = 1, command1 = pin });
            admin.Post("genericCommand", new { com = 40 });

            Assert.Contains("\"command1\":\"OK\"", confirmed);
            // The same PIN is used again, so this login has to fall within the same 30-second
            // step.
            Assert.Equal(HttpStatusCode.OK, Login(admin.User.email, "s3cret-Pass", pin).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Login(admin.User.email, "s3cret-Pass", "000000").StatusCode);
        }
    }
}
