using QuaviZo.Helper;
using QuaviZo.sources;

namespace DorvoMex
{
    // helper members typed with DorvoMex's own types, which the core cannot name
    public static class helperStatsExtensions
    {
        /// <summary>
        /// The opening of a statistics title for the period of stat (type1: 0 the current month,
        /// 1 the previous month, 2 the user's dates); the caller closes it with the dates and "&lt;/h6&gt;".
        /// </summary>
        public static string getStatsText(this helper h, conditionStats stat, string newLine)
        {
            if (stat == null) return "<h6>";
            string s;
            switch (stat.type1)
            {
                case 0:
                    s = "Statistiques du mois en cours";
                    break;
                case 1:
                    s = "Statistiques du mois précédent";
                    break;
                default:
                    s = "Statistiques sur " + stat.nbreJour + " jours";
                    break;
            }
            return "<h6>" + s + newLine;
        }
    }
}
