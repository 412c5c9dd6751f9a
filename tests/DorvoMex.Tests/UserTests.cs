using System;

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

        [Fact]
        public void AdminCreatesASubUserThatTheSearchLists()
        {
            var admin = new Admin(host);
            string newName = "sub" + Guid.NewGuid().ToString("N").Substring(0, 8);

            string created = admin.Post("addNewUserS", new { command1 = newName, command2 = newName + "@example.com", command3 = "An0ther-Pass", command4 = "", command5 = "", var1 = admin.User.Compteur, var2 = 1 });
            string listed = admin.Post("searchUser", new { });

            Assert.NotEqual("null", created);
            Assert.Contains(newName + "@example.com", listed);
        }
    }
}
