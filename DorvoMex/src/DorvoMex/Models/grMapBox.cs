using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class grMapBox
    {
        public string guid { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
        public int resx { get; set; }
        public int resy { get; set; }
        public int zoom { get; set; }
        /// <summary>
        /// clouds starts as an empty list, while latitude and longitude are kept as strings.
        /// </summary>
        public List<grMapBoxClouds> clouds { get; set; } = new List<grMapBoxClouds>();
    }
}
