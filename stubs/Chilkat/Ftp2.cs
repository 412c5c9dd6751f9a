// Stand-in for the Chilkat library: Ftp2, done with System.Net.FtpWebRequest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace Chilkat
{
    public class Ftp2
    {
        private string remoteDir = "/";

        public string Hostname { get; set; } = "";
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        public bool AuthTls { get; set; }
        public bool Ssl { get; set; }
        public string LastErrorText { get; private set; } = "";

        private FtpWebRequest request(string path, string method)
        {
            string host = Hostname;
            if (!host.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase)) host = "ftp://" + host;
            var r = (FtpWebRequest)WebRequest.Create(host.TrimEnd('/') + "/" + path.TrimStart('/'));
            r.Method = method;
            r.Credentials = new NetworkCredential(Username, Password);
            // Ssl and AuthTls both give FtpWebRequest's explicit TLS, where Chilkat's Ssl means
            // implicit TLS.
            r.EnableSsl = Ssl || AuthTls;
            r.UsePassive = true;
            return r;
        }

        private string combine(string name)
        {
            if (name.StartsWith("/")) return name;
            return remoteDir.TrimEnd('/') + "/" + name;
        }

        private List<string> list(string dir)
        {
            var lines = new List<string>();
            using (var resp = (FtpWebResponse)request(dir.TrimEnd('/') + "/", WebRequestMethods.Ftp.ListDirectoryDetails).GetResponse())
            using (var sr = new StreamReader(resp.GetResponseStream()))
            {
                string l;
                while ((l = sr.ReadLine()) != null) if (l.Trim() != "") lines.Add(l);
            }
            return lines;
        }

        public bool Connect()
        {
            // No session is kept: every call opens its own request, and Connect only lists the
            // current folder, while Chilkat holds one logged-in control connection.
            try { list(remoteDir); return true; }
            catch (Exception e) { LastErrorText = e.Message; return false; }
        }

        public bool ChangeRemoteDir(string dir)
        {
            string d = combine(dir);
            // The current folder is only remembered on this side after a listing works, where
            // Chilkat sends CWD to the server.
            try { list(d); remoteDir = d; return true; }
            catch (Exception e) { LastErrorText = e.Message; return false; }
        }

        public bool GetFile(string remoteFilename, string localFilename)
        {
            try
            {
                using (var resp = (FtpWebResponse)request(combine(remoteFilename), WebRequestMethods.Ftp.DownloadFile).GetResponse())
                using (var s = resp.GetResponseStream())
                using (var f = File.Create(localFilename))
                    s.CopyTo(f);
                return true;
            }
            catch (Exception e) { LastErrorText = e.Message; return false; }
        }

        // Parses one line of a LIST answer (Unix "drwxr-xr-x 1 u g size month day time name" or DOS "date time <DIR>|size name").
        private static bool parse(string line, out string name, out bool isDir, out long size)
        {
            name = null; isDir = false; size = 0;
            string[] f = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (f.Length >= 9 && (f[0][0] == 'd' || f[0][0] == '-' || f[0][0] == 'l'))
            {
                isDir = f[0][0] == 'd';
                long.TryParse(f[4], out size);
                int idx = 0;
                for (int i = 0; i < 8; i++) { while (line[idx] == ' ') idx++; while (line[idx] != ' ') idx++; }
                name = line.Substring(idx).Trim();
                return true;
            }
            if (f.Length >= 4)
            {
                isDir = f[2] == "<DIR>";
                if (!isDir) long.TryParse(f[2], out size);
                name = string.Join(" ", f, 3, f.Length - 3);
                return true;
            }
            return false;
        }

        private void tree(XmlWriter w, string dir)
        {
            foreach (string l in list(dir))
            {
                string name; bool isDir; long size;
                if (!parse(l, out name, out isDir, out size) || name == "." || name == "..") continue;
                if (isDir)
                {
                    w.WriteStartElement("dir");
                    w.WriteAttributeString("name", name);
                    tree(w, dir.TrimEnd('/') + "/" + name);
                    w.WriteEndElement();
                }
                else
                {
                    w.WriteStartElement("file");
                    w.WriteAttributeString("name", name);
                    w.WriteAttributeString("size", size.ToString());
                    w.WriteEndElement();
                }
            }
        }

        // The files and folders under the current remote folder, as XML: <dirTree><dir name=".."><file name=".." size=".."/></dir></dirTree>.
        public string DirTreeXml()
        {
            try
            {
                var sb = new StringBuilder();
                using (XmlWriter w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    w.WriteStartElement("dirTree");
                    tree(w, remoteDir);
                    w.WriteEndElement();
                }
                return sb.ToString();
            }
            catch (Exception e) { LastErrorText = e.Message; return null; }
        }
    }
}
