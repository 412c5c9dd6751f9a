using System;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// A player as the web access lists it: the values of its TVTComputer row.
    /// </summary>
    public class TVTComputerWA
    {
        /// <summary>
        /// Names and types mirror TVTComputer, so the copy below takes one assignment per field.
        /// </summary>
        public int compteur { get; set; }
        public int compteurEVW { get; set; }
        public int Level { get; set; }
        public string levelName { get; set; }
        public string PCName { get; set; }
        public string MAC { get; set; }
        public string site { get; set; }
        public string numeroSerie { get; set; }
        public string licence { get; set; }
        public int state { get; set; }
        public int type { get; set; }
        public string since { get; set; }
        public DateTime sinceDate { get; set; }
        public bool stop { get; set; }
        public int version { get; set; }
        public string Brand { get; set; }
        public string Display { get; set; }
        public string Hardware { get; set; }
        public string androidVersion { get; set; }
        public DateTime lastModified { get; set; }

        /// <summary>
        /// Takes the values of the player's row.
        /// </summary>
        public void putArgumentFromTVTComputer(TVTComputer c)
        {
            // Fields are copied one by one, so a field added to both classes must be added here
            // too or it stays at its default. A null c throws NullReferenceException on this first
            // line.
            compteur = c.compteur;
            compteurEVW = c.compteurEVW;
            Level = c.Level;
            levelName = c.levelName;
            PCName = c.PCName;
            MAC = c.MAC;
            site = c.site;
            numeroSerie = c.numeroSerie;
            licence = c.licence;
            state = c.state;
            type = c.type;
            since = c.since;
            sinceDate = c.sinceDate;
            stop = c.stop;
            version = c.version;
            Brand = c.Brand;
            Display = c.Display;
            Hardware = c.Hardware;
            androidVersion = c.androidVersion;
            lastModified = c.lastModified;
        }
    }
}
