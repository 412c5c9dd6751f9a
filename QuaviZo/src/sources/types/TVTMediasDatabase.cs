using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVTMediasDatabase
    {
        /// <summary>
        /// Holds ids only, with no check that they refer to anything.
        /// </summary>
        public int compteur;
        public int dataBaseId;
        public int mediaId;
        public int recordId;
    }
}
