// Stand-in for DevExpress's MVC file manager, which no registry serves. Only the members that
// TVTUploader calls: the settings (Name, callback and download addresses, AllowDownload, upload on),
// BindToFolder/GetHtml (lists a folder of the bound root, saves the files posted to the callback
// into it) and DownloadFiles (streams the files asked for, several as one zip).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using DevExpress.Web;

namespace DevExpress.Web {
    public class FileManagerSettingsEditing {
        public bool AllowDownload { get; set; }
    }

    public class FileManagerSettingsUpload {
        public bool Enabled { get; set; }
    }
}

namespace DevExpress.Web.Mvc {
    public class FileManagerSettings {
        public string Name { get; set; }
        public object CallbackRouteValues { get; set; }
        public object DownloadRouteValues { get; set; }
        public FileManagerSettingsEditing SettingsEditing { get; private set; }
        public FileManagerSettingsUpload SettingsUpload { get; private set; }

        public FileManagerSettings() {
            Name = "FileManager";
            SettingsEditing = new FileManagerSettingsEditing();
            SettingsUpload = new FileManagerSettingsUpload();
        }
    }

    public class FileManagerExtension {
        FileManagerSettings settings;
        ViewContext viewContext;
        string rootFolder;

        public FileManagerExtension(FileManagerSettings settings, ViewContext viewContext) {
            this.settings = settings;
            this.viewContext = viewContext;
        }

        public FileManagerExtension BindToFolder(string rootFolder) {
            this.rootFolder = rootFolder;
            return this;
        }

        public MvcHtmlString GetHtml() {
            HttpRequestBase request = viewContext.HttpContext.Request;
            string folder = request.Params[settings.Name + "_folder"] ?? "";
            string dir = ResolvePath(rootFolder, folder);
            if (dir == null || !Directory.Exists(dir)) {
                folder = "";
                dir = rootFolder;
            }
            if (settings.SettingsUpload.Enabled && request.HttpMethod == "POST") {
                for (int i = 0; i < request.Files.Count; i++) {
                    HttpPostedFileBase file = request.Files[i];
                    if (request.Files.AllKeys[i] == settings.Name + "_upload" && file != null && file.ContentLength > 0)
                        file.SaveAs(Path.Combine(dir, Path.GetFileName(file.FileName)));
                }
            }

            UrlHelper url = new UrlHelper(viewContext.RequestContext);
            string callbackUrl = url.RouteUrl(new RouteValueDictionary(settings.CallbackRouteValues));
            string downloadUrl = settings.DownloadRouteValues == null ? null : url.RouteUrl(new RouteValueDictionary(settings.DownloadRouteValues));
            string name = HttpUtility.HtmlAttributeEncode(settings.Name);
            StringBuilder sb = new StringBuilder();
            sb.Append("<div id=\"" + name + "\" class=\"dxfm\"><div class=\"dxfm-path\">/" + HttpUtility.HtmlEncode(folder) + "</div><table class=\"dxfm-items\">");
            if (folder != "")
                sb.Append(FolderRow(callbackUrl, name, "..", Parent(folder)));
            foreach (string d in Directory.GetDirectories(dir).OrderBy(d => d))
                sb.Append(FolderRow(callbackUrl, name, Path.GetFileName(d), Relative(folder, Path.GetFileName(d))));
            foreach (string f in Directory.GetFiles(dir).OrderBy(f => f)) {
                string rel = Relative(folder, Path.GetFileName(f));
                sb.Append("<tr><td>" + HttpUtility.HtmlEncode(Path.GetFileName(f)) + "</td><td>" + new FileInfo(f).Length + "</td><td>");
                if (settings.SettingsEditing.AllowDownload && downloadUrl != null)
                    sb.Append("<a href=\"" + HttpUtility.HtmlAttributeEncode(downloadUrl + "?" + settings.Name + "_file=" + HttpUtility.UrlEncode(rel)) + "\">Download</a>");
                sb.Append("</td></tr>");
            }
            sb.Append("</table>");
            if (settings.SettingsUpload.Enabled) {
                sb.Append("<form method=\"post\" enctype=\"multipart/form-data\" action=\"" + HttpUtility.HtmlAttributeEncode(callbackUrl) + "\" data-dx-callback=\"" + name + "\">"
                    + "<input type=\"hidden\" name=\"" + name + "_folder\" value=\"" + HttpUtility.HtmlAttributeEncode(folder) + "\" />"
                    + "<input type=\"file\" name=\"" + name + "_upload\" multiple /> <button type=\"submit\">Upload</button></form>");
            }
            sb.Append("</div>").Append(CallbackScript.Html);
            return MvcHtmlString.Create(sb.ToString());
        }

        static string FolderRow(string callbackUrl, string name, string text, string rel) {
            string href = callbackUrl + "?" + name + "_folder=" + HttpUtility.UrlEncode(rel);
            return "<tr><td><a href=\"" + HttpUtility.HtmlAttributeEncode(href) + "\" data-dx-callback=\"" + name + "\">[" + HttpUtility.HtmlEncode(text) + "]</a></td><td></td><td></td></tr>";
        }

        static string Relative(string folder, string name) {
            return folder == "" ? name : folder + "/" + name;
        }

        static string Parent(string folder) {
            int i = folder.LastIndexOf('/');
            return i < 0 ? "" : folder.Substring(0, i);
        }

        // The full path of a path relative to the root, or null when it leaves the root.
        static string ResolvePath(string rootFolder, string relative) {
            if (string.IsNullOrEmpty(rootFolder))
                return null;
            string root = Path.GetFullPath(rootFolder).TrimEnd(Path.DirectorySeparatorChar);
            string full = Path.GetFullPath(Path.Combine(root, relative.Replace('\\', '/').TrimStart('/')));
            if (full != root && !full.StartsWith(root + Path.DirectorySeparatorChar))
                return null;
            return full;
        }

        // Streams the files named by <Name>_file in the request (one or more, relative to the root).
        public static FileStreamResult DownloadFiles(FileManagerSettings settings, string rootFolder) {
            if (!settings.SettingsEditing.AllowDownload)
                return null;
            string[] asked = HttpContext.Current.Request.Params.GetValues(settings.Name + "_file") ?? new string[0];
            List<string> files = asked.Select(a => ResolvePath(rootFolder, a))
                .Where(p => p != null && File.Exists(p)).ToList();
            if (files.Count == 0)
                return null;
            if (files.Count == 1)
                return new FileStreamResult(File.OpenRead(files[0]), "application/octet-stream") { FileDownloadName = Path.GetFileName(files[0]) };
            MemoryStream ms = new MemoryStream();
            using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true)) {
                foreach (string f in files) {
                    using (Stream entry = zip.CreateEntry(Path.GetFileName(f)).Open())
                    using (Stream source = File.OpenRead(f))
                        source.CopyTo(entry);
                }
            }
            ms.Position = 0;
            return new FileStreamResult(ms, "application/zip") { FileDownloadName = "files.zip" };
        }
    }
}
