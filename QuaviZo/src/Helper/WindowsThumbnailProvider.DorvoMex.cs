// Thumbnails and media properties DorvoMex's controller reads through QuaviZo.Helper: the images
// are read and scaled with System.Drawing (as the uploader makes its thumbnails), the media
// properties come from MediaInfoLib.MediaInfo (libmediainfo).
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace QuaviZo.Helper
{
    public class WindowsThumbnailProvider
    {
        // A thumbnail of the image file that fits in width x height, ratio kept (a smaller image
        // keeps its size unless BiggerSizeOk). Files System.Drawing cannot read (videos) throw.
        public static Bitmap GetThumbnail(string fileName, int width, int height, ThumbnailOptions options)
        {
            using (Image img = Image.FromFile(fileName.Replace('\\', Path.DirectorySeparatorChar)))
            {
                if (img.Width <= width && img.Height <= height && (options & ThumbnailOptions.BiggerSizeOk) == 0)
                    return new Bitmap(img);
                return resize(img, width, height);
            }
        }

        // img scaled to fit in width x height, ratio kept
        public static Bitmap resize(Image img, int width, int height)
        {
            double r = Math.Min((double)width / img.Width, (double)height / img.Height);
            int w = Math.Max(1, (int)Math.Round(img.Width * r));
            int h = Math.Max(1, (int)Math.Round(img.Height * r));
            Bitmap b = new Bitmap(w, h);
            using (Graphics g = Graphics.FromImage(b))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(img, 0, 0, w, h);
            }
            return b;
        }

        // The thumbnails are kept in the temp folder beside the file, under the file's name:
        // dir\file.mp4 has dir\temp\file.mp4.jpg (a folder dir\sub has dir\temp\sub.png).
        private static string tempName(string fileName, string ext)
        {
            int i = Math.Max(fileName.LastIndexOf('\\'), fileName.LastIndexOf('/'));
            string sep = i >= 0 ? fileName.Substring(i, 1) : "\\";
            string dir = i >= 0 ? fileName.Substring(0, i) : "";
            string name = fileName.Substring(i + 1);
            return (dir == "" ? "" : dir + sep) + "temp" + sep + name + ext;
        }

        public static string getVignetteVideoTempName(string fileName)
        {
            return tempName(fileName, ".jpg");
        }

        public static string getVignetteVideoDirTempName(string fileName)
        {
            return tempName(fileName, ".png");
        }

        public static string getVignetteDesignTempName(string fileName)
        {
            return tempName(fileName, ".png");
        }

        public static string getVignetteWidgetTempName(string fileName)
        {
            return tempName(fileName, ".png");
        }

        public static string getVignetteEDesignTempName(string fileName)
        {
            return tempName(fileName, ".jpg");
        }

        public static string getVignetteDatabaseTempName(string fileName)
        {
            return tempName(fileName, ".jpg");
        }
    }

    // The properties of a media file: duration (ms) and frame (or image) size.
    public class tvtMediaInfos
    {
        public long mediaDuration = 0;
        public long width = 0;
        public long height = 0;

        public void fillInfos(string filename)
        {
            try
            {
                using (MediaInfoLib.MediaInfo mi = new MediaInfoLib.MediaInfo())
                {
                    if (mi.Open(filename.Replace('\\', Path.DirectorySeparatorChar)) == 0) return;
                    mediaDuration = toLong(mi.Get(MediaInfoLib.StreamKind.General, 0, "Duration"));
                    width = toLong(mi.Get(MediaInfoLib.StreamKind.Video, 0, "Width"));
                    height = toLong(mi.Get(MediaInfoLib.StreamKind.Video, 0, "Height"));
                    if (width == 0) width = toLong(mi.Get(MediaInfoLib.StreamKind.Image, 0, "Width"));
                    if (height == 0) height = toLong(mi.Get(MediaInfoLib.StreamKind.Image, 0, "Height"));
                    mi.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        // the whole part of a MediaInfo number ("25.000" gives 25), 0 when empty
        private static long toLong(string s)
        {
            double d;
            if (double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d)) return (long)d;
            return 0;
        }
    }

    // the other spelling of tvtMediaInfos
    public class telrevexMediaInfos : tvtMediaInfos
    {
    }
}
