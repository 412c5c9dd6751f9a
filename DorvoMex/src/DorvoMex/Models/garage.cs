using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// Every field is a string, including cp and telephone, and none is parsed or checked. refe
    /// here is a string, while garageList.refe is an int.
    /// </summary>
    public class garage
    {
        public string adresse { get; set; }
        public string animateur { get; set; }
        public string animateurEmail { get; set; }
        public string animateurName { get; set; }
        public string animateurTelephone { get; set; }
        public string cp { get; set; }
        public string interlocuteur { get; set; }
        public string interlocuteurEmail { get; set; }
        public string name { get; set; }
        public string plageOuverture { get; set; }
        public string refe { get; set; }
        public string telephone { get; set; }
        public string type { get; set; }
        public string ville { get; set; }
    }
}
