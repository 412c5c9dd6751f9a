namespace NorraRia.Models.Users
{
    /// <summary>
    /// A row of the users table as NorraRia reads it (TVTUserRepository.MapReaderToTVTUser gives
    /// the column order); R holds the rights of rightString, putArgument the web access values
    /// packed in param4.
    /// </summary>
    public class TVTUser
    {
        public int Compteur;
        public string Name = "";
        public string Password = "";
        public int Groupe;
        public string email = "";
        public string info = "";
        public int company_ID;
        public int startingLevel;
        public string rightString = "";
        public int startingLevelDesigns;
        public int startingLevelVideos;
        public int startingLevelGroups;
        public int startingLevelTemplates;
        public int flag;
        public string startingLevelTemplates1 = "";
        public int Admin;
        public int referencedUser;
        public int startingLevelDatabase;
        public int startingLevelTemplates1b;
        public int dashboardNum;
        public int startingLevelDashboard;
        public int startingLevelMessage;
        public string param1 = "";
        public string param2 = "";
        public string param4 = "";
        public string param5 = "";
        public int headLevelDesigns;
        public int headLevelVideos;
        public int headLevelTemplates;
        public int headLevelDatabase;
        public int headLevelTemplates1b;
        public int headLevel;
        public int bookingConfigurationNum;
        public int startingLevelCommands;
        public int startingLevelMD;
        public string param6 = "";
        public string param7 = "";
        public string param8 = "";
        public int userType;
        public int var1;
        public int var2;
        public string nameForSearch = "";
        public string AIApiKey = "";
        public QuaviZo.sources.myRights R = new QuaviZo.sources.myRights();

        // decoded from param4 by putArgument
        public int webAccessRights;
        // account type in the low four bits (4, 5: read only), as in the core's TVTUser
        public int webAccessval1;

        /// <summary>
        /// Decodes param4 ("num,value¤num,value", keys in ascending order) as the core's TVTUser packs it:
        /// 1 = webAccessRights, 2 = webAccessval1.
        /// </summary>
        public void putArgument()
        {
            int.TryParse(getArgument(param4, 1), out webAccessRights);
            int.TryParse(getArgument(param4, 2), out webAccessval1);
        }

        private string getArgument(string source, int num)
        {
            if (string.IsNullOrEmpty(source)) return "";
            foreach (string entry in source.Split('¤'))
            {
                int comma = entry.IndexOf(',');
                if (comma < 0 || !int.TryParse(entry.Substring(0, comma), out int key)) return "";
                if (key > num) return "";
                if (key == num) return entry.Substring(comma + 1);
            }
            return "";
        }
    }
}
