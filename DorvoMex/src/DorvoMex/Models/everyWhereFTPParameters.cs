using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class everyWhereFTPParameters
    {
        public List<evWLevelParameter> evWLevelParameters { get; set; }

        /// <summary>
        /// A new level entry, not yet in the list (levelID 0: the caller sets it and adds it).
        /// </summary>
        public evWLevelParameter newEvWLevelParameter()
        {
            evWLevelParameter p = new evWLevelParameter();
            p.levelID = 0;
            p.levelName = "";
            return p;
        }

        /// <summary>
        /// Tidies the list before it is saved: entries without a level and later entries for a
        /// level already listed go.
        /// </summary>
        public void faitMenage()
        {
            if (evWLevelParameters == null)
            {
                evWLevelParameters = new List<evWLevelParameter>();
                return;
            }
            List<int> seen = new List<int>();
            for (int i = evWLevelParameters.Count - 1; i >= 0; i--)
            {
                if (evWLevelParameters[i] == null || evWLevelParameters[i].levelID == 0) evWLevelParameters.RemoveAt(i);
            }
            for (int i = 0; i < evWLevelParameters.Count; i++)
            {
                if (seen.Contains(evWLevelParameters[i].levelID))
                {
                    evWLevelParameters.RemoveAt(i);
                    i--;
                }
                else seen.Add(evWLevelParameters[i].levelID);
            }
        }
    }
}
