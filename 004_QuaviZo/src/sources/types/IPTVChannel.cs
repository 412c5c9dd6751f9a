using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public class IPTVChannel
    {
        public int compteur;
        public string logo = "";
        public string name = "";
        public int number;
    }
}
