using System.Security.Cryptography;

namespace NorraRia.Datas.Common.Utilities
{
    /// <summary>
    /// File helpers shared by the services and controllers.
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// Keys compare case-insensitively, so ".JPG" and ".jpg" find the same entry. The table is
        /// also the allow list for CheckMimeTypeValid and CheckFileExtensionValid, so adding an
        /// entry widens what they accept.
        /// </summary>
        private static readonly Dictionary<string, string> MimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" }, { ".png", "image/png" }, { ".gif", "image/gif" },
            { ".bmp", "image/bmp" }, { ".webp", "image/webp" }, { ".svg", "image/svg+xml" }, { ".ico", "image/x-icon" },
            { ".mp4", "video/mp4" }, { ".webm", "video/webm" }, { ".mov", "video/quicktime" }, { ".avi", "video/x-msvideo" },
            { ".mp3", "audio/mpeg" }, { ".wav", "audio/wav" }, { ".pdf", "application/pdf" },
            { ".xml", "application/xml" }, { ".json", "application/json" }, { ".txt", "text/plain" },
            { ".html", "text/html" }, { ".htm", "text/html" }, { ".css", "text/css" }, { ".js", "application/javascript" },
            { ".ttf", "font/ttf" }, { ".otf", "font/otf" }, { ".woff", "font/woff" }, { ".woff2", "font/woff2" },
            { ".zip", "application/zip" }
        };

        /// <summary>
        /// Removes what would leave the folder the path names ("..") and characters not allowed in a path.
        /// </summary>
        public static string SanitizeFilename(string filename)
        {
            // Null and empty come back unchanged.
            if (string.IsNullOrEmpty(filename)) return filename;
            string result = filename;
            // Invalid characters go first, so dots that one of them separated are joined and then
            // caught by the ".." removal below.
            foreach (char c in Path.GetInvalidPathChars()) result = result.Replace(c.ToString(), "");
            while (result.Contains("..")) result = result.Replace("..", "");
            return result;
        }

        /// <summary>
        /// Writes the decoded bytes to filename and, when filenameBis is not empty, to that file as
        /// well. Failures arrive as exceptions: bad base64 throws FormatException and write errors
        /// throw IO exceptions.
        /// </summary>
        public static bool Base64ToImage(string base64Data, string filename, string filenameBis)
        {
            // "data:image/png;base64,...." or the bare base64 text
            int comma = base64Data.IndexOf(',');
            // Only a text starting with "data:" that holds a comma is cut, e.g.
            // "data:image/png;base64,AAAA" keeps "AAAA". Anything else is decoded as it is.
            if (base64Data.StartsWith("data:") && comma > 0) base64Data = base64Data.Substring(comma + 1);
            byte[] bytes = Convert.FromBase64String(base64Data);
            File.WriteAllBytes(filename, bytes);
            if (!string.IsNullOrEmpty(filenameBis)) File.WriteAllBytes(filenameBis, bytes);
            return true;
        }

        /// <summary>
        /// An empty string means no such file. Otherwise the result is the 16-byte hash as 32
        /// lowercase hex characters.
        /// </summary>
        public static string ComputeMD5(string filename)
        {
            if (!File.Exists(filename)) return "";
            using MD5 md5 = MD5.Create();
            using FileStream stream = File.OpenRead(filename);
            return Convert.ToHexString(md5.ComputeHash(stream)).ToLowerInvariant();
        }

        public static string GetMimeType(string filename)
        {
            // The extension includes its dot. A null name, a name without an extension or an
            // unknown extension all give "application/octet-stream".
            return MimeTypes.TryGetValue(Path.GetExtension(filename ?? ""), out string mime) ? mime : "application/octet-stream";
        }

        /// <summary>
        /// Type read from the first bytes of the file, else from its extension.
        /// </summary>
        public static string GetMimeFromFile(string filename)
        {
            // Each test below first checks how many bytes were read, so a short file never matches
            // on the buffer's zero fill. The last test needs all 12 bytes. When nothing matches,
            // the extension decides.
            byte[] head = new byte[12];
            int n;
            using (FileStream fs = File.OpenRead(filename)) n = fs.Read(head, 0, head.Length);
            if (n >= 3 && head[0] == 0xFF && head[1] == 0xD8 && head[2] == 0xFF) return "image/jpeg";
            if (n >= 4 && head[0] == 0x89 && head[1] == 0x50 && head[2] == 0x4E && head[3] == 0x47) return "image/png";
            if (n >= 4 && head[0] == 0x47 && head[1] == 0x49 && head[2] == 0x46 && head[3] == 0x38) return "image/gif";
            if (n >= 4 && head[0] == 0x25 && head[1] == 0x50 && head[2] == 0x44 && head[3] == 0x46) return "application/pdf";
            if (n >= 2 && head[0] == 0x42 && head[1] == 0x4D) return "image/bmp";
            if (n >= 12 && head[4] == 0x66 && head[5] == 0x74 && head[6] == 0x79 && head[7] == 0x70) return "video/mp4";
            return GetMimeType(filename);
        }

        /// <summary>
        /// The type and the extension must each appear in MimeTypes.
        /// </summary>
        public static bool CheckMimeTypeValid(string mimeType, string filename)
        {
            if (string.IsNullOrEmpty(mimeType) || mimeType == "application/octet-stream") return false;
            return MimeTypes.ContainsValue(mimeType) && CheckFileExtensionValid(filename);
        }

        public static bool CheckFileExtensionValid(string filename)
        {
            return MimeTypes.ContainsKey(Path.GetExtension(filename ?? ""));
        }

        public static bool IsJsonFileInAllowedDirectory(string filePath)
        {
            // Separators are unified and case is dropped, so "Misc\WebAccessFontFiles\a.json"
            // matches.
            string p = (filePath ?? "").Replace('\\', '/').ToLowerInvariant();
            return p.Contains("misc/webaccessfontfiles/");
        }
    }

    public static class BitUtils
    {
        /// <summary>
        /// bit counts from 0: value 5, bit 2 gives true and bit 1 gives false. C# masks int shift
        /// counts to 5 bits, so bit 32 acts as bit 0.
        /// </summary>
        public static bool getBitFromValue(int value, int bit)
        {
            return (value & (1 << bit)) != 0;
        }

        /// <summary>
        /// setValueFromBit(5, 0, false) gives 4, and setValueFromBit(4, 1, true) gives 6.
        /// </summary>
        public static int setValueFromBit(int value, int bit, bool set)
        {
            return set ? value | (1 << bit) : value & ~(1 << bit);
        }
    }

    public static class customIO
    {
        /// <summary>
        /// Creates the folder of a path and all its parents.
        /// </summary>
        public static void creeTousDirectory(string path)
        {
            // Null or empty does nothing. Directory.CreateDirectory does not fail on a folder that
            // already exists.
            if (!string.IsNullOrEmpty(path)) Directory.CreateDirectory(path);
        }
    }
}
