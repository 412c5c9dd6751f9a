/*
 * Collects media metadata for a file through Windows shell property stores, and offers a helper
 * that resizes an image with ImageProcessor. fillInfos loads every property the store exposes into
 * a private dictionary and builds a readable listing in infos from the extension's full-details
 * property list. It then parses selected entries into the numeric fields through getValue.
 * getValue only sees properties loaded by the latest fillInfos call, and only keys that appear in
 * the description list it is given.
 */
using ImageProcessor;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using WinProps;

namespace DorvoMex.Helper
{
    public class tvtMediaInfos
    {
        public long mediaDuration = 0;
        public long width = 0;
        public long height = 0;
        public long rate = 0;
        public long fps = 0;
        public long audioSampleRate = 0;
        public long audioChannelCount = 0;
        public long audioEncodingBitrate = 0;
        public string infos = "";
        /// <summary>
        /// Keyed by property key, filled by fillInfos and read by getValue; cleared at the start of
        /// each fillInfos call.
        /// </summary>
        private Dictionary<PropertyKey, PropVariant> _fileProps = new Dictionary<PropertyKey, PropVariant>();


        /// <summary>
        /// Searches the description list linearly for a matching canonical name and returns the
        /// stored value as text, or an empty string when the list is null, the key is not listed,
        /// or the file had no value for it.
        /// </summary>
        public string getValue(PropertyDescriptionList selectedList,string keyName)
        {
            string ret = "";
           
            if (selectedList != null)
            {
                for (int i = 0; i < selectedList.Count; i++)
                {
                    using (PropertyDescription descri = selectedList[i])
                    {
                        using (PropertyKey key = descri.PropertyKey)
                        {
                            if (key.CanonicalName == keyName)
                            {
                                if (_fileProps.ContainsKey(key))
                                {
                                    return _fileProps[key].Value.ToString();
                                }
                            }
                        }
                    }
                }
            }
            return ret;
        }
        public void fillInfos(string filename)
        {
            _fileProps.Clear();
            try
            {
                using (PropertyStore store = new PropertyStore(filename, PropertyStore.GetFlags.None))
                {
                    // Each property is read on its own, so one unreadable value is skipped without
                    // losing the others.
                    foreach (PropertyKey key in store)
                    {
                        try
                        {
                            using (PropertyDescription pd = new PropertyDescription(key))
                            {
                                PropVariant value = store.GetValue(key);
                                _fileProps[key] = value;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            } catch (Exception e) {
                
                // If the store cannot be opened, the method returns with the numeric fields and
                // infos unchanged from before.
                return;
                    }
                    PropertyDescriptionList selectedList = null;
            try
            {
                // Selects the full-details property list registered for the file's extension; if
                // it cannot be built, selectedList stays null and every getValue call below
                // returns an empty string.
                selectedList = new PropertyDescriptionList(Path.GetExtension(filename), PropertyKey.Keys["System.PropList.FullDetails"]);
            }
            catch { }

                if (selectedList != null) { 
                for (int i = 0; i < selectedList.Count; i++)
                {
                    using (PropertyDescription descri = selectedList[i])
                    {
                        using (PropertyKey key = descri.PropertyKey)
                        {
                            // infos is appended to, not reset; each entry is a line with the
                            // display name and canonical name, followed by a line with the
                            // formatted value when the file has one.
                            infos = infos + descri.DisplayName + " cano=" + key.CanonicalName;
                            infos += "\r\n";
                            if (_fileProps.ContainsKey(key))
                            {
                                infos += descri.FormatForDisplay(_fileProps[key], PropertyDescription.FormatFlags.None);
                                infos += "\r\n";
                            }

                        }
                    }
                }
            }
            try
            {
                // long.Parse throws on the empty string returned for a missing value, and the
                // catch keeps the earlier value.
                mediaDuration = long.Parse(getValue(selectedList, "System.Media.Duration"));
                
            }
            catch { }
            // System.Media.Duration is in 100-nanosecond units, so dividing by 10000 gives
            // milliseconds, e.g. 50,000,000 becomes 5000.
            mediaDuration = mediaDuration/ 10000;
            try
            {
                width = int.Parse(getValue(selectedList, "System.Video.FrameWidth"));
            }
            catch { }
            // Image files report their size under System.Image properties instead of video frame
            // properties, so these are tried when the video lookup left 0.
            if (width == 0)
            {
                try
                {
                    width = int.Parse(getValue(selectedList, "System.Image.HorizontalSize"));
                }
                catch { }
            }
            try {
                height = int.Parse(getValue(selectedList, "System.Video.FrameHeight"));
            }
            catch { }

            if (height == 0)
            {
                try
                {
                    height = int.Parse(getValue(selectedList, "System.Image.VerticalSize"));

                }
                catch { }
            }
            try
            {
                rate = int.Parse(getValue(selectedList, "System.Video.EncodingBitrate"));

            }
            catch { }
            try
            {
             fps = int.Parse(getValue(selectedList, "System.Video.FrameRate"));

            }
            catch { }
            try
            {
                audioSampleRate = int.Parse(getValue(selectedList, "System.Audio.SampleRate"));

            }
            catch { }
            try
            {
                 audioChannelCount = int.Parse(getValue(selectedList, "System.Audio.ChannelCount"));

            }
            catch { }
            try
            {
                 audioEncodingBitrate = int.Parse(getValue(selectedList, "System.Audio.EncodingBitrate"));

            }
            catch { }

        }
        

     public static void ImageProcessing(string imagePath, string outputPath, int w, int h)
        {
            // Any failure, such as a missing input file or an unwritable output path, is
            // swallowed, so callers get no signal and outputPath may not exist.
            try
            {
                //https://www.codeproject.com/articles/6839/image-resizing-and-manipulation-in-c-update
                byte[] photoBytes = File.ReadAllBytes(imagePath);
                // Format is automatically detected though can be changed.
                int quality = 100;

                Size size = new Size(w, h);

                using (MemoryStream inStream = new MemoryStream(photoBytes))
                {
                    // The true argument asks ImageProcessor to keep EXIF metadata in the output.
                    using (ImageFactory imageFactory = new ImageFactory(true))
                    {
                        imageFactory.Load(inStream)
                                      .Resize(size)

                                      .Quality(quality)
                                      .Save(outputPath);
                    }
                }
            }
            catch { }
    }


    }
}
