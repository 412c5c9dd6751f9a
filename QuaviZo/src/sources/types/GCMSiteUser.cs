using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class GCMSiteUser
    {
        /// <summary>
        /// Only ids are held here; nothing in this class rules out the same site and user pair
        /// appearing twice.
        /// </summary>
        public int compteur;
        public int idSite;
        public int idUser;
    }
}
