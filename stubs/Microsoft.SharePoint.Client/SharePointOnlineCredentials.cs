// Stand-in for the SharePoint client library: SharePointOnlineCredentials, the credentials that
// WebClient.Credentials is given for a SharePoint Online download. No SharePoint Online sign-in
// service can be had here: the stand-in hands the user name and password on as plain network credentials.
using System;
using System.Net;
using System.Security;

namespace Microsoft.SharePoint.Client
{
    public class SharePointOnlineCredentials : ICredentials
    {
        private readonly NetworkCredential credential;

        public SharePointOnlineCredentials(string username, SecureString password)
        {
            credential = new NetworkCredential(username, password);
        }

        public NetworkCredential GetCredential(Uri uri, string authType)
        {
            return credential;
        }
    }
}
