using System;

namespace QuaviZo.sources
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class TVTIPTVLanguage
    {
        /// <summary>
        /// ext has no initializer, so unlike name it is null until set.
        /// </summary>
        public string ext;
        public string name = "";
    }
    [System.Reflection.Obfuscation(Exclude = true)]
    public class TVTIPTVDRM
    {
        public int compteur;
        public string name = "";
        public string type = "";
        public string url = "";
    }
    [System.Reflection.Obfuscation(Exclude = true)]
    public class TVTIPTVChannel
    {
        /// <summary>
        /// number and drmId have no initializer, so they start at 0. The string fields start as "",
        /// never null.
        /// </summary>
        public int number;
        public int drmId;
        public string name = "";
        public string uri = "";
        public string logo = "";
        public string drmType = "";
        public string drmUrl = "";
    }
}
