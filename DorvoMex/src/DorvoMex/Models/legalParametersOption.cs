using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// Names mirror legalParameters, with the same thumbnail size fields and default-prefixed image
    /// and colour fields. typel here matches no field in legalParameters.
    /// </summary>
    public class legalParametersOption
    {
        public string defaultImage { get; set; }
        public string defaultLogo { get; set; }
        public string defaultMainImage { get; set; }
        public string defaultPictoDirectory { get; set; }
        public int mediaLevelForCopy { get; set; }
        public int scheduleLevelForCopy { get; set; }
        public string name { get; set; }
        public int typel { get; set; }
        public int headDirectoryThumbnailW { get; set; }
        public int headDirectoryThumbnailH { get; set; }
        public int directoryThumbnailW { get; set; }
        public int directoryThumbnailH { get; set; }
        public string defaultHeadDirectoryBackgroundColor { get; set; }
        public string defaultHeadDirectoryFontColor { get; set; }
        public string defaultDirectoryBackgroundColor { get; set; }
        public string defaultThumbnailBackgroundColor { get; set; }
    }
}
