using System;
using System.IO;

namespace QuaviZo.sources
{
    // members DorvoMex's controller uses
    public partial class masterTVTClass
    {
        public int modeServer = 0;                  // logged after the connection to the cloud service
        public string VideosDir = "";               // the medias folder (webServiceVideosDir is the service's)

        // unzipString for an answer that may not be zipped text: null when it cannot be read
        public string unzipString2(byte[] zipped)
        {
            if (zipped == null || zipped.Length < 4) return null;
            string s = unzipString(zipped);
            if (s == "" && BitConverter.ToInt32(zipped, 0) != 0) return null;
            return s;
        }

        public void deleteDirectory(string dir, bool recursive)
        {
            string d = dir.Replace('\\', Path.DirectorySeparatorChar);
            if (Directory.Exists(d)) Directory.Delete(d, recursive);
        }

        public void renameDirectory(string oldName, string newName)
        {
            Directory.Move(oldName.Replace('\\', Path.DirectorySeparatorChar), newName.Replace('\\', Path.DirectorySeparatorChar));
        }

        // the folder tree of the source without its files
        public void DirectoryCopyFoldersOnly(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName.Replace('\\', Path.DirectorySeparatorChar));
            if (!dir.Exists) throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            string dest = destDirName.Replace('\\', Path.DirectorySeparatorChar);
            Directory.CreateDirectory(dest);
            if (copySubDirs)
                foreach (DirectoryInfo subdir in dir.GetDirectories()) DirectoryCopyFoldersOnly(subdir.FullName, Path.Combine(dest, subdir.Name), true);
        }
    }
}
