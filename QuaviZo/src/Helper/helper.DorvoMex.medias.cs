// helper members DorvoMex's controller uses: the media items, their files, thumbnails and libraries
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using QuaviZo.sources;

namespace QuaviZo.Helper
{
    public partial class helper
    {
        // Path of dirID plus file, without the storage root (whose name updateDatabaseDefinition
        // empties): "A" or "Medias\A" + "b.mp4" gives "A\b.mp4", "Databases\D" + "" gives "D\".
        // file alone when dirID is 0 or unknown.
        public string getFullMediaItemName1(int dirID, string file)
        {
            string res = "";
            try
            {
                if (dirID == 0) return file;
                string old = TVT.tvtEVW.GetMediaFullPathSQL(dirID);
                old = old.Replace("\\\\", "\\");
                if (string.IsNullOrEmpty(old))
                {
                    AjouteDebug("getFullMediaItemName1: cannot get the path of dirID=" + dirID + " file=" + file);
                    return file;
                }
                res = old + "\\" + file;
                if (res.StartsWith("Databases\\", StringComparison.OrdinalIgnoreCase)) res = res.Substring(10);
                else if (res.StartsWith("Medias\\", StringComparison.OrdinalIgnoreCase)) res = res.Substring(7);
            }
            catch (Exception ex)
            {
                AjouteDebug("getFullMediaItemName1 error: " + ex.Message + " for dirID=" + dirID + " file=" + file);
                return file;
            }
            return res;
        }

        // Id of "<area>\rest" (designs = type 0, databases 5, commands 3, videos\... is medias\... of
        // type 1, any other area type 1); 0 when not found.
        public int getIDFromName(string name)
        {
            if (name == null || name == "") return 0;
            name = name.ToLower();
            try
            {
                string[] ls = name.Split('\\');
                if (ls.Length < 2)
                {
                    AjouteDebug("getIDFromName ls<2! " + name);
                    return 0;
                }
                int type = 1;
                if (ls[0] == "designs") type = 0;
                if (ls[0] == "databases") type = 5;
                if (ls[0] == "commands") type = 3;
                if (ls[0] == "videos") name = "medias\\" + name.Substring(7);
                int id = TVT.tvtEVW.GetIDFromNameSQL(name, type);
                return id == -1 ? 0 : id;
            }
            catch (Exception ex)
            {
                AjouteDebug("getIDFromName error: " + ex.Message);
            }
            return 0;
        }

        // the media items of the company (as the user sees them when given), by compteur
        public Dictionary<int, MediaItems> getMedias(TVTUser user)
        {
            Dictionary<int, MediaItems> d = new Dictionary<int, MediaItems>();
            List<MediaItems> l = TVT.tvtEVW.getMediaItemsList(TVT.myCompanyID, user);
            if (l == null) return d;
            foreach (MediaItems mi in l) d[mi.compteur] = mi;
            return d;
        }

        // The medias folder: TVT.VideosDir, else the program's "mediasDir" setting.
        private string getMediasDir()
        {
            if (TVT.VideosDir != "") return TVT.VideosDir;
            return System.Configuration.ConfigurationManager.AppSettings["mediasDir"] ?? "";
        }

        // The file (or folder) of item id, or of file in folder id, as the controller writes it:
        // mediasDir\<area of the item's type>\<getFullMediaItemName1>, the medias (type 1) under
        // videos, the databases (5) under misc\Databases, the designs (0) and commands (3) under
        // their own area.
        private string getMediaFileName(string mediasDir, int type, int id, string file = "")
        {
            string area = type == 0 ? "designs" : type == 3 ? "commands" : type == 5 ? "misc\\Databases" : "videos";
            string f = mediasDir.TrimEnd('\\', '/') + "\\" + area + "\\" + getFullMediaItemName1(id, file).TrimEnd('\\');
            return f.Replace('\\', Path.DirectorySeparatorChar);
        }

        // A copy of item id in folder dirID, its file (or folder) copied too; realName is the
        // copy's file. null when the item or its copy cannot be made.
        public MediaItems copyMediaItem(int dirID, int id, TVTUser user)
        {
            try
            {
                MediaItems src = TVT.tvtEVW.getMediaItem(id);
                if (src == null) return null;
                MediaItems n = TVT.tvtEVW.createMediaItems(dirID, src.type, src.dirType, TVT.myCompanyID, src.title, src.name, src.duration, src.encoded, user != null ? user.email : "");
                if (n == null || n.compteur == 0) return null;
                n.sizex = src.sizex;
                n.sizey = src.sizey;
                n.subtype = src.subtype;
                n.description = src.description;
                n.paramSEI = src.paramSEI;
                n.condSEI = src.condSEI;
                string mediasDir = getMediasDir();
                string srcFile = getMediaFileName(mediasDir, src.type, src.compteur);
                string destFile = getMediaFileName(mediasDir, n.type, n.compteur);
                if (File.Exists(srcFile))
                {
                    creeTousDirectory(destFile);
                    File.Copy(srcFile, destFile, true);
                }
                else if (Directory.Exists(srcFile)) TVT.DirectoryCopy(srcFile, destFile, true);
                n.realName = destFile;
                TVT.tvtEVW.updateModifsMediaItems(n, user != null ? user.Compteur : 0);
                return n;
            }
            catch (Exception ex)
            {
                AjouteDebug("copyMediaItem Exception error:" + ex.Message);
                return null;
            }
        }

        // Item mi moved into folder newLevel: its file (or folder) under mediasDir first, then the
        // item's level. false (nothing changed) when the file cannot be moved.
        public bool MediaItemsMove(string mediasDir, MediaItems mi, int newLevel, int idUser)
        {
            try
            {
                string oldFile = getMediaFileName(mediasDir, mi.type, mi.compteur);
                string newFile = getMediaFileName(mediasDir, mi.type, newLevel, mi.name);
                if (File.Exists(oldFile))
                {
                    creeTousDirectory(newFile);
                    File.Move(oldFile, newFile);
                }
                else if (Directory.Exists(oldFile))
                {
                    creeTousDirectory(newFile);
                    Directory.Move(oldFile, newFile);
                }
                TVT.tvtEVW.updateLevelMediaItems(mi.compteur, newLevel);
                mi.level = newLevel;
                return true;
            }
            catch (Exception ex)
            {
                AjouteDebug("MediaItemsMove Exception error:" + ex.Message + " id=" + mi.compteur + " newLevel=" + newLevel);
                return false;
            }
        }

        // The library links (MediasDatabases) of src given to its copy dest: the databases src is
        // in, and, for a database, the medias it holds.
        public void pasteMediaItemLibraries(MediaItems src, MediaItems dest, TVTUser user)
        {
            if (src == null || dest == null) return;
            foreach (TVTMediasDatabase l in TVT.tvtEVW.getTELREVEXMediasDatabasesSQL(src.compteur, 0, 1))
                TVT.tvtEVW.createTELREVEXMediasDatabasesSQL(dest.compteur, l.dataBaseId, false);
            foreach (TVTMediasDatabase l in TVT.tvtEVW.getTELREVEXMediasDatabasesSQL(0, 0, 0))
                if (l.dataBaseId == src.compteur) TVT.tvtEVW.createTELREVEXMediasDatabasesSQL(l.mediaId, dest.compteur, false);
        }

        // the library links of database mi (MediasDatabases and MediasDatabases2) go with it
        public void deleteMediaItemLibraries(MediaItems mi, TVTUser user)
        {
            if (mi == null) return;
            TVT.tvtEVW.TELREVEXMediasDatabaseDeleteSQL(0, 3, mi.compteur);
            TVT.tvtEVW.TELREVEXMediasDatabase2DeleteSQL(0, 3, mi.compteur);
        }

        // The files found in the folder of item level that have no item yet get one (of the
        // folder's type); true when items were made. mode, withSubDirs and force are not read.
        public bool updateMediaItemLibraries(int mode, bool withSubDirs, TVTUser user, int level, bool force)
        {
            int n = 0;
            try
            {
                MediaItems dir = TVT.tvtEVW.getMediaItem(level);
                if (dir == null) return false;
                string folder = getMediaFileName(getMediasDir(), dir.type, level);
                if (!Directory.Exists(folder)) return false;
                foreach (string f in Directory.GetFiles(folder))
                {
                    string name = Path.GetFileName(f);
                    if (TVT.tvtEVW.findIfMediasIsAllreadyHereSQL(TVT.myCompanyID, level, name, dir.type) != null) continue;
                    MediaItems mi = TVT.tvtEVW.createMediaItems(level, dir.type, 0, TVT.myCompanyID, name, name, 0, 0, user != null ? user.email : "");
                    if (mi != null && mi.compteur != 0) n++;
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("updateMediaItemLibraries Exception error:" + ex.Message);
            }
            return n > 0;
        }

        // The thumbnail of file (at most 256 x 256, WindowsThumbnailProvider's name) and mi's size
        // and duration from the file, saved on mi. false when the file cannot be read.
        public bool updateThumbnail(MediaItems mi, string file, int idUser)
        {
            try
            {
                tvtMediaInfos infos = new tvtMediaInfos();
                infos.fillInfos(file);
                if (infos.width > 0) mi.sizex = (int)infos.width;
                if (infos.height > 0) mi.sizey = (int)infos.height;
                if (infos.mediaDuration > 0) mi.duration = (int)(infos.mediaDuration / 1000) * 1000;   // ms, whole seconds
                string thumb = WindowsThumbnailProvider.getVignetteVideoTempName(file);
                creeTousDirectory(thumb);
                using (Bitmap b = WindowsThumbnailProvider.GetThumbnail(file, 256, 256, ThumbnailOptions.None))
                {
                    b.Save(thumb.Replace('\\', Path.DirectorySeparatorChar), ImageFormat.Jpeg);
                }
                TVT.tvtEVW.updateModifsMediaItems(mi, idUser);
                return true;
            }
            catch (Exception ex)
            {
                AjouteDebug("updateThumbnail Exception error:" + ex.Message + " for " + file);
                TVT.tvtEVW.updateModifsMediaItems(mi, idUser);
                return false;
            }
        }

        // the file of media id and its thumbnails (.jpg and .png)
        public void deleteVideoFile(string file, int id)
        {
            try
            {
                string thumb = WindowsThumbnailProvider.getVignetteVideoTempName(file);
                deleteFile(file);
                deleteFile(thumb);
                deleteFile(thumb.Replace(".jpg", ".png"));
            }
            catch (Exception ex)
            {
                AjouteDebug("deleteVideoFile Exception error:" + ex.Message + " id=" + id + " file=" + file);
            }
        }

        // The image reduced in place (ratio kept, same format) when wider than maxWidth or higher
        // than maxHeight.
        public void limitImageSize(string file, int maxWidth, int maxHeight)
        {
            try
            {
                string f = file.Replace('\\', Path.DirectorySeparatorChar);
                Bitmap small = null;
                ImageFormat format;
                using (Image img = Image.FromFile(f))
                {
                    format = img.RawFormat;
                    if (img.Width <= maxWidth && img.Height <= maxHeight) return;
                    small = WindowsThumbnailProvider.resize(img, maxWidth, maxHeight);
                }
                using (small) small.Save(f, format);
            }
            catch (Exception ex)
            {
                AjouteDebug("limitImageSize Exception error:" + ex.Message + " for " + file);
            }
        }

        // The content type read from the first bytes of the file (not from its name), in the
        // names the upload check knows; "application/octet-stream" when not recognised.
        public string getMimeFromFile(string file)
        {
            byte[] b = new byte[256];
            int n;
            try
            {
                using (FileStream fs = File.OpenRead(file.Replace('\\', Path.DirectorySeparatorChar))) n = fs.Read(b, 0, b.Length);
            }
            catch (Exception ex)
            {
                AjouteDebug("getMimeFromFile Exception error:" + ex.Message + " for " + file);
                return "unknown/unknown";
            }
            string head = Encoding.GetEncoding("iso-8859-1").GetString(b, 0, n);
            if (n >= 3 && b[0] == 0xFF && b[1] == 0xD8 && b[2] == 0xFF) return "image/pjpeg";
            if (head.StartsWith("\x89PNG")) return "image/x-png";
            if (head.StartsWith("GIF8")) return "image/gif";
            if (head.StartsWith("PK\x03\x04")) return "application/x-zip-compressed";
            if (head.StartsWith("%PDF")) return "application/pdf";
            if (head.StartsWith("RIFF") && n >= 12)
            {
                string kind = head.Substring(8, 4);
                if (kind == "WEBP") return "image/webp";
                if (kind == "AVI ") return "video/x-msvideo";
                if (kind == "WAVE") return "audio/wav";
            }
            if (n >= 12 && head.Substring(4, 4) == "ftyp") return head.Substring(8, 2) == "qt" ? "video/quicktime" : "video/mp4";
            if (n >= 4 && b[0] == 0x1A && b[1] == 0x45 && b[2] == 0xDF && b[3] == 0xA3) return "video/webm";
            if (n >= 4 && b[0] == 0x30 && b[1] == 0x26 && b[2] == 0xB2 && b[3] == 0x75) return "video/x-ms-asf";
            if (n >= 4 && b[0] == 0 && b[1] == 0 && b[2] == 1 && (b[3] == 0xBA || b[3] == 0xB3)) return "video/mpeg";
            if (head.StartsWith("ID3") || (n >= 2 && b[0] == 0xFF && (b[1] & 0xE0) == 0xE0)) return "audio/mpeg";
            string t = head.TrimStart('\xEF', '\xBB', '\xBF', ' ', '\t', '\r', '\n');
            if (t.StartsWith("<")) return "text/xml";
            for (int i = 0; i < n; i++)
                if (b[i] < 9 || (b[i] > 13 && b[i] < 32)) return "application/octet-stream";
            return n > 0 ? "text/plain" : "application/octet-stream";
        }
    }
}
