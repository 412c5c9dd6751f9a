using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>
    /// The rights of a user (TVTUser.R): numbered slots read from and written to the user's
    /// rightString as comma-separated numbers, slot 0 first; missing slots read as 0.
    /// </summary>
    public partial class myRights
    {
        public int[] rights = new int[1000];

        public void chargeRights(string rightString)
        {
            rights = new int[1000];
            if (rightString == null || rightString == "") return;
            string[] parts = rightString.Split(',');
            for (int i = 0; i < parts.Length && i < rights.Length; i++)
            {
                int v;
                if (int.TryParse(parts[i], out v)) rights[i] = v;
            }
        }

        // Trailing zero slots are left out.
        public string saveRights()
        {
            int last = rights.Length - 1;
            while (last >= 0 && rights[last] == 0) last--;
            string[] parts = new string[last + 1];
            for (int i = 0; i <= last; i++) parts[i] = rights[i].ToString();
            return string.Join(",", parts);
        }
    }
}
