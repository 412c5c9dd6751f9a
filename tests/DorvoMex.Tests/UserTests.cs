using System;
using System.Security.Cryptography;
using System.Text;
using QuaviZo.sources;

namespace DorvoMex.Tests
{
    /// <summary>Users and rights: an admin (right 41) creates a sub-user, which the user search then lists; an admin's
    /// rights settings (genericCommand 6) of a sub-user are stored.</summary>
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

            // var1 makes the admin the new user's parent.
            string created = admin.Post("addNewUserS", new { command1 = newName, command2 = newName + "@example.com", command3 = "An0ther-Pass", command4 = "", command5 = "", var1 = admin.User.Compteur, var2 = 1 });
            string listed = admin.Post("searchUser", new { });

            // A refused creation answers the text null.
            Assert.NotEqual("null", created);
            Assert.Contains(newName + "@example.com", listed);
        }

        [Fact]
        public void WebAccessValuesAndPhoneSetByGenericCommand6AreThereWhenTheUserIsReadAgain()
        {
            var admin = new Admin(host, u => { u.webAccessRights = 2; u.faitArgument(); });   // bit 1: may set the database values
            TVToolsLocalDatabase db = Admin.Db();
            string email = "sub" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            var sub = new TVTUser { Name = email, email = email, Admin = admin.User.Compteur };
            db.TVTUserAddSQL(sub, 0);
            // The new id is read back by email.
            int id = db.getTVTUserSQL(email).Compteur;
            // Each value here has an assert below: phone, company, databaseButton,
            // databaseUserType and defaultMediaDuration.
            string rights = "<userRights><userId>" + id + "</userId><name>" + email + "</name><email>" + email + "</email><info></info>"
                + "<phone>0611223344</phone><company>Acme</company><databaseButton>true</databaseButton><databaseUserType>4</databaseUserType>"
                + "<defaultMediaDuration>20</defaultMediaDuration></userRights>";
            byte[] key = Encoding.UTF8.GetBytes("PLACEHOLDER_KEY1");   // setUserRights2's key and IV
            byte[] plain = Encoding.UTF8.GetBytes(rights);
            // The same bytes serve as key and IV. RijndaelManaged's defaults are CBC with PKCS7
            // padding, which is what setUserRights2 decrypts.
            string sealedRights = Convert.ToBase64String(new RijndaelManaged { Key = key, IV = key }.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));

            admin.Post("genericCommand", new { com = 6, command1 = sealedRights });
            TVTUser read = db.getTVTUserFromIdSQL(id);
            // putArgument runs before the webAccess fields are read.
            read.putArgument();

            Assert.Equal("0611223344", read.phone);
            Assert.Equal("Acme", read.company);
            // defaultMediaDuration lands in webAccessval4, and databaseUserType in the low four
            // bits of webAccessval1.
            Assert.Equal(20, read.webAccessval4);
            Assert.Equal(4, read.webAccessval1 & 15);
            // databaseButton true sets bit 1 (value 2) of webAccessRights.
            Assert.Equal(2, read.webAccessRights & 2);
        }
    }
}
