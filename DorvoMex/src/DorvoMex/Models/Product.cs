using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class Product
    {
        public string Computer { get; set; }
        public string IWhiteboard { get; set; }
        public int Id { get; set; }
        public string Screen { get; set; }
        public DateTime _EndDate { get; set; }
        public DateTime _StartDate { get; set; }
        public string batiment_name { get; set; }
        public string description { get; set; }
        public string imageURL { get; set; }
        public DateTime lastModifed { get; set; }
        public int mustReserve { get; set; }
        public int nbrePlaces { get; set; }
        public string path { get; set; }
        public string projector { get; set; }
        public string room_name { get; set; }
        public string visio { get; set; }
        public List<PEvents> events { get; set; }
    }
}
