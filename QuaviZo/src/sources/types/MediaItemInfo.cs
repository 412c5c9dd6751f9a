using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class MediaItemInfo
    {
        /// <summary>
        /// Children starts as an empty list, so a leaf item has zero children rather than null.
        /// </summary>
        public List<MediaItemInfo> Children = new List<MediaItemInfo>();
        public int Compteur;
        public int DirType;
        public int Level;
        public string Name = "";
        public string Title = "";
        public int Type;
    }
}
