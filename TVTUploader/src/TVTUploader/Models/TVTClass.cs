using System;
using System.Drawing;
using System.IO;

namespace TVTUploader.Models {
    // The object a session keeps (Session["TVTClassObject"]): the folder the opened token gives
    // (RootFolder, under the Singleton's TVToolsDir\medias) with its address (httpFolder, under its
    // TVToolsURL) and the day's planning the scheduler pages show and edit.
    public class TVTClass {
        public string RootFolder { get; set; }
        public string httpFolder { get; set; }
        public ASPTVTSchedule mySchedule = new ASPTVTSchedule();

        // "TVTools" token: the customer's folder.
        public bool authenticateSuite(string dossier) {
            return setFolder(dossier);
        }

        // "VTVools" token (third party): the customer's folder, the caller's email and the level
        // (sub folder) opened to him.
        public bool authenticateSuite1(string dossier, string email, int level) {
            AjouteDebug("authenticateSuite1 " + dossier + " email=" + email + " level=" + level);
            if (level < 0)
                return false;
            return setFolder(dossier + "/" + level);
        }

        bool setFolder(string dossier) {
            string path = Singleton.Instance.path;
            string URLpath = Singleton.Instance.URLpath;
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(dossier))
                return false;
            foreach (string part in dossier.Split('/')) {
                if (part == "" || part == "." || part == ".." || part.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || part.Contains("\\"))
                    return false;
            }
            RootFolder = Path.Combine(path, "medias", dossier);
            httpFolder = (URLpath ?? "").TrimEnd('/') + "/medias/" + dossier;
            Directory.CreateDirectory(RootFolder);
            return true;
        }

        public void afficheSchedule() {
            mySchedule = new ASPTVTSchedule();
            mySchedule.id = DateTime.Today.DayOfYear;
        }

        // Thumbnails (thumbnails\<name>.jpg, 160 pixels wide) of the images uploaded into directory
        // (relative to RootFolder); fileNames are separated by commas.
        public void sendCreateThumbnails(string fileNames, string directory) {
            if (RootFolder == null || fileNames == null)
                return;
            string root = Path.GetFullPath(RootFolder);
            string dir = Path.GetFullPath(Path.Combine(root, (directory ?? "").Replace('\\', '/').TrimStart('/')));
            if (dir != root && !dir.StartsWith(root + Path.DirectorySeparatorChar))
                return;
            foreach (string name in fileNames.Split(',')) {
                string file = Path.Combine(dir, Path.GetFileName(name.Trim()));
                try {
                    using (Image img = Image.FromFile(file)) {
                        int h = Math.Max(1, img.Height * 160 / img.Width);
                        using (Image thumb = img.GetThumbnailImage(160, h, null, IntPtr.Zero)) {
                            Directory.CreateDirectory(Path.Combine(dir, "thumbnails"));
                            thumb.Save(Path.Combine(dir, "thumbnails", Path.GetFileNameWithoutExtension(file) + ".jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
                        }
                    }
                }
                catch (Exception e) {
                    AjouteDebug("sendCreateThumbnails " + file + " " + e.Message);
                }
            }
        }

        void AjouteDebug(string mes) {
            try {
                string fileName = @"C:\tvtools\TVTUploader\log.txt";
                StreamWriter sw;

                if (System.IO.File.Exists(fileName)) {
                    sw = System.IO.File.AppendText(fileName);
                }
                else {
                    sw = System.IO.File.CreateText(fileName);
                }
                sw.WriteLine(System.DateTime.Now.ToString() + ":" + mes);
                sw.Flush();
                sw.Close();
            }
            catch {

            }
        }
    }
}
