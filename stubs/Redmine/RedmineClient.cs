// Stand-in for the in-house Redmine client (namespace Redmine), which is not in the repository and no
// registry serves. Only the members that DorvoMex calls, written from those calls. Each call is one
// request to the ticket server's REST API (JSON, key in X-Redmine-API-Key, acting user in
// X-Redmine-Switch-User). The setting TVT_REDMINE_URL replaces the server address the caller builds
// (runs point it at this machine); with no server there, reads answer null and writes fail as an
// unreachable server does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Redmine
{
    public class User
    {
        public int id { get; set; }
        public string login { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string mail { get; set; }
    }

    public class Users
    {
        public List<User> list = new List<User>();
        public int Count { get { return list.Count; } }
    }

    public class Tracker
    {
        public int id { get; set; }
        public string Name { get; set; }
    }

    public class Project
    {
        public int id { get; set; }
        public string Name { get; set; }
        public List<Tracker> trackers = new List<Tracker>();
    }

    public class Projects
    {
        public List<Project> list = new List<Project>();
        public int Count { get { return list.Count; } }
    }

    public class NewUser
    {
        public NewUser(string login, string firstname, string lastname, string password, string mail)
        {
            this.login = login; this.firstname = firstname; this.lastname = lastname; this.password = password; this.mail = mail;
        }
        public string login, firstname, lastname, password, mail;
    }

    public class NewIssue
    {
        public NewIssue(Project project, Tracker tracker, string subject, string description)
        {
            this.project = project; this.tracker = tracker; this.subject = subject; this.description = description;
        }
        public Project project;
        public Tracker tracker;
        public string subject, description;
        public int author_id;
    }

    public class Issue
    {
        public int id { get; set; }
        public DateTime created_on { get; set; }
    }

    public class CustomFields
    {
    }

    /// <summary>The answer to a file upload: the token that attaches the file to an issue.</summary>
    public class Upload
    {
        public string token { get; set; }
    }

    public class upLoad
    {
        public upLoad(string token, string filename, string description, string content_type)
        {
            this.token = token; this.filename = filename; this.description = description; this.content_type = content_type;
        }
        public string token, filename, description, content_type;
    }

    public class NewUploadIssue
    {
        public NewUploadIssue(Issue issue, upLoad upload)
        {
            this.issue = issue; this.upload = upload;
        }
        public Issue issue;
        public upLoad upload;
    }

    public class RedmineClient
    {
        private readonly string baseUrl;
        private readonly string apiKey;

        public RedmineClient(string host, int port, string path, bool ssl, string apiKey)
        {
            string u = Environment.GetEnvironmentVariable("TVT_REDMINE_URL");
            if (string.IsNullOrEmpty(u))
                u = (ssl ? "https://" : "http://") + host + ":" + port + "/" + (path ?? "").Trim('/');
            baseUrl = u.TrimEnd('/');
            this.apiKey = apiKey;
        }

        private string send(string method, string page, string switchUser, string contentType, byte[] body)
        {
            var request = (HttpWebRequest)WebRequest.Create(baseUrl + page);
            request.Method = method;
            request.Headers["X-Redmine-API-Key"] = apiKey ?? "";
            if (!string.IsNullOrEmpty(switchUser)) request.Headers["X-Redmine-Switch-User"] = switchUser;
            if (body != null)
            {
                request.ContentType = contentType;
                using (Stream s = request.GetRequestStream()) s.Write(body, 0, body.Length);
            }
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return sr.ReadToEnd();
        }

        private JObject sendJson(string method, string page, string switchUser, object body)
        {
            string text = send(method, page, switchUser, "application/json", body == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)));
            return text.TrimStart().StartsWith("{") ? JObject.Parse(text) : null;
        }

        private static User toUser(JToken u)
        {
            return new User { id = (int?)u["id"] ?? 0, login = (string)u["login"], firstname = (string)u["firstname"], lastname = (string)u["lastname"], mail = (string)u["mail"] };
        }

        /// <summary>All users, page by page; null when the server cannot be read.</summary>
        public Users getAllUsers()
        {
            try
            {
                var res = new Users();
                for (int offset = 0; ; offset += 100)
                {
                    JObject page = sendJson("GET", "/users.json?limit=100&offset=" + offset, null, null);
                    var users = page == null ? null : page["users"] as JArray;
                    if (users == null) return offset == 0 ? null : res;
                    foreach (JToken u in users) res.list.Add(toUser(u));
                    if (users.Count < 100 || res.Count >= ((int?)page["total_count"] ?? 0)) return res;
                }
            }
            catch (WebException)
            {
                return null;
            }
        }

        /// <summary>All projects (with their trackers when withTrackers); null when the server cannot be read.</summary>
        public Projects getProjects(bool withTrackers)
        {
            try
            {
                JObject page = sendJson("GET", "/projects.json?limit=100" + (withTrackers ? "&include=trackers" : ""), null, null);
                var projects = page == null ? null : page["projects"] as JArray;
                if (projects == null) return null;
                var res = new Projects();
                foreach (JToken p in projects)
                {
                    var proj = new Project { id = (int?)p["id"] ?? 0, Name = (string)p["name"] };
                    if (p["trackers"] is JArray trs)
                        foreach (JToken t in trs) proj.trackers.Add(new Tracker { id = (int?)t["id"] ?? 0, Name = (string)t["name"] });
                    res.list.Add(proj);
                }
                return res;
            }
            catch (WebException)
            {
                return null;
            }
        }

        /// <summary>Makes the user; null when the server refuses it.</summary>
        public User createUser(NewUser user)
        {
            try
            {
                JObject answer = sendJson("POST", "/users.json", null, new { user = new { user.login, user.firstname, user.lastname, user.password, user.mail } });
                return answer == null || answer["user"] == null ? null : toUser(answer["user"]);
            }
            catch (WebException)
            {
                return null;
            }
        }

        /// <summary>Adds the user to the group: "OK" or the error text.</summary>
        public string associateUser(int groupId, int userId)
        {
            try
            {
                sendJson("POST", "/groups/" + groupId + "/users.json", null, new { user_id = userId });
                return "OK";
            }
            catch (WebException e)
            {
                return "Error: " + e.Message;
            }
        }

        /// <summary>Files the issue (as switchUser when given); null when the server refuses it.</summary>
        public Issue createIssue(NewIssue ni, string switchUser)
        {
            try
            {
                var issue = new Dictionary<string, object>
                {
                    { "project_id", ni.project == null ? 0 : ni.project.id },
                    { "tracker_id", ni.tracker == null ? 0 : ni.tracker.id },
                    { "subject", ni.subject },
                    { "description", ni.description }
                };
                if (ni.author_id != 0) issue["author_id"] = ni.author_id;
                JObject answer = sendJson("POST", "/issues.json", switchUser, new { issue });
                JToken i = answer == null ? null : answer["issue"];
                if (i == null) return null;
                return new Issue { id = (int?)i["id"] ?? 0, created_on = (DateTime?)i["created_on"] ?? DateTime.Now };
            }
            catch (WebException)
            {
                return null;
            }
        }

        /// <summary>Sends the file's bytes (as switchUser); answers its token, null when refused.</summary>
        public Upload uploadFile(string filename, string switchUser)
        {
            try
            {
                string text = send("POST", "/uploads.json?filename=" + Uri.EscapeDataString(Path.GetFileName(filename)), switchUser,
                    "application/octet-stream", File.ReadAllBytes(filename));
                JToken u = text.TrimStart().StartsWith("{") ? JObject.Parse(text)["upload"] : null;
                return u == null ? null : new Upload { token = (string)u["token"] };
            }
            catch (WebException)
            {
                return null;
            }
        }

        /// <summary>Attaches an uploaded file to the issue (as switchUser): "OK" or the error text.</summary>
        public string updateUplaodIssue(NewUploadIssue ui, string switchUser)
        {
            try
            {
                var up = ui.upload;
                sendJson("PUT", "/issues/" + (ui.issue == null ? 0 : ui.issue.id) + ".json", switchUser,
                    new { issue = new { uploads = new[] { new { up.token, up.filename, up.description, up.content_type } } } });
                return "OK";
            }
            catch (WebException e)
            {
                return "Error: " + e.Message;
            }
        }
    }
}
