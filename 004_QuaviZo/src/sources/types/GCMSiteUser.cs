using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public class GCMSiteUser
    {
        public int compteur;
        public int idSite;
        public int idUser;
    }
}
