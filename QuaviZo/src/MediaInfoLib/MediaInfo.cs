using System;
using System.Runtime.InteropServices;
using System.Text;

namespace MediaInfoLib
{
    /// <summary>
    /// MediaInfo over the shared library libmediainfo.so.0 (Debian's libmediainfo0v5), through its
    /// MediaInfoA_* entry points; strings go in and out as UTF-8 char*.
    /// </summary>
    public class MediaInfo : IDisposable
    {
        /// <summary>
        /// Every import below uses the MediaInfoA_* (narrow char) entry points. All strings
        /// therefore cross as NUL-terminated UTF-8 byte arrays built by In and are read back by
        /// Out.
        /// </summary>
        private const string Lib = "libmediainfo.so.0";

        [DllImport(Lib)] private static extern IntPtr MediaInfoA_New();
        [DllImport(Lib)] private static extern void MediaInfoA_Delete(IntPtr handle);
        [DllImport(Lib)] private static extern IntPtr MediaInfoA_Open(IntPtr handle, byte[] fileName);
        [DllImport(Lib)] private static extern void MediaInfoA_Close(IntPtr handle);
        [DllImport(Lib)] private static extern IntPtr MediaInfoA_Inform(IntPtr handle, IntPtr reserved);
        /// <summary>
        /// Every numeric argument is passed as IntPtr, so it has the width of a pointer on the
        /// running process.
        /// </summary>
        [DllImport(Lib)] private static extern IntPtr MediaInfoA_GetI(IntPtr handle, IntPtr streamKind, IntPtr streamNumber, IntPtr parameter, IntPtr kindOfInfo);
        [DllImport(Lib)] private static extern IntPtr MediaInfoA_Get(IntPtr handle, IntPtr streamKind, IntPtr streamNumber, byte[] parameter, IntPtr kindOfInfo, IntPtr kindOfSearch);
        [DllImport(Lib)] private static extern IntPtr MediaInfoA_Option(IntPtr handle, byte[] option, byte[] value);
        [DllImport(Lib)] private static extern IntPtr MediaInfoA_Count_Get(IntPtr handle, IntPtr streamKind, IntPtr streamNumber);

        /// <summary>
        /// This is IntPtr.Zero after Dispose. The other methods still pass it to the library, so
        /// they must not be called after Dispose.
        /// </summary>
        private IntPtr handle;

        public MediaInfo()
        {
            handle = MediaInfoA_New();
        }

        /// <summary>
        /// This runs only when Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~MediaInfo()
        {
            Dispose();
        }

        public void Dispose()
        {
            // The zero check makes a second Dispose, or a later finalizer run, do nothing on the
            // native side.
            if (handle != IntPtr.Zero)
            {
                MediaInfoA_Delete(handle);
                handle = IntPtr.Zero;
            }
            GC.SuppressFinalize(this);
        }

        private static byte[] In(string s)
        {
            // A null string is sent as an empty one. The appended "\0" terminates the bytes for
            // the native side, so "ab" goes as 61 62 00 and "é" as C3 A9 00.
            return Encoding.UTF8.GetBytes((s ?? "") + "\0");
        }

        private static string Out(IntPtr p)
        {
            // A null result comes back as "" rather than null.
            if (p == IntPtr.Zero) return "";
            // This counts bytes, not chars, up to the first NUL, so a multibyte UTF-8 sequence is
            // decoded whole.
            int n = 0;
            while (Marshal.ReadByte(p, n) != 0) n++;
            byte[] b = new byte[n];
            Marshal.Copy(p, b, 0, n);
            return Encoding.UTF8.GetString(b);
        }

        // 1 when the file was opened, 0 otherwise.
        public int Open(string fileName)
        {
            return (int)MediaInfoA_Open(handle, In(fileName));
        }

        public void Close()
        {
            MediaInfoA_Close(handle);
        }

        public string Inform()
        {
            return Out(MediaInfoA_Inform(handle, IntPtr.Zero));
        }

        public string Get(StreamKind streamKind, int streamNumber, int parameter, InfoKind kindOfInfo)
        {
            return Out(MediaInfoA_GetI(handle, (IntPtr)streamKind, (IntPtr)streamNumber, (IntPtr)parameter, (IntPtr)kindOfInfo));
        }

        // The callers pass parameter numbers of the 0.7 library ("MediaInfoDLL_Example_CS;0.7.0.0");
        // the numbering has moved since. The numbers whose meaning the callers show are asked by
        // name: audio 61 is the duration as "H:M:S.fraction", video 86/90 and image 32/34 are
        // width and height ("1 920 pixels"). Any other number goes to the library as it is.
        private static readonly System.Collections.Generic.Dictionary<long, string> byName = new System.Collections.Generic.Dictionary<long, string>
        {
            { Key(StreamKind.Audio, 61), "Duration/String3" },
            { Key(StreamKind.Video, 86), "Width/String" },
            { Key(StreamKind.Video, 90), "Height/String" },
            { Key(StreamKind.Image, 32), "Width/String" },
            { Key(StreamKind.Image, 34), "Height/String" },
        };

        private static long Key(StreamKind kind, int parameter)
        {
            // The kind goes in the high 32 bits and the parameter in the low 32. The uint cast
            // stops a negative parameter from sign-extending over the kind: kind k with 86 gives
            // k·2^32 + 86, and with -1 gives k·2^32 + 0xFFFFFFFF.
            return ((long)kind << 32) | (uint)parameter;
        }

        public string Get(StreamKind streamKind, int streamNumber, int parameter)
        {
            string name;
            // Mapped numbers are asked for by name. Every other number goes by index with
            // InfoKind.Text.
            if (byName.TryGetValue(Key(streamKind, parameter), out name))
                return Get(streamKind, streamNumber, name);
            return Get(streamKind, streamNumber, parameter, InfoKind.Text);
        }

        public string Get(StreamKind streamKind, int streamNumber, string parameter, InfoKind kindOfInfo, InfoKind kindOfSearch)
        {
            return Out(MediaInfoA_Get(handle, (IntPtr)streamKind, (IntPtr)streamNumber, In(parameter), (IntPtr)kindOfInfo, (IntPtr)kindOfSearch));
        }

        public string Get(StreamKind streamKind, int streamNumber, string parameter)
        {
            return Get(streamKind, streamNumber, parameter, InfoKind.Text, InfoKind.Name);
        }

        public string Option(string option, string value)
        {
            return Out(MediaInfoA_Option(handle, In(option), In(value)));
        }

        public string Option(string option)
        {
            return Option(option, "");
        }

        /// <summary>
        /// The default -1 is passed through unchanged as the stream number.
        /// </summary>
        public int Count_Get(StreamKind streamKind, int streamNumber = -1)
        {
            return (int)MediaInfoA_Count_Get(handle, (IntPtr)streamKind, (IntPtr)streamNumber);
        }
    }
}
