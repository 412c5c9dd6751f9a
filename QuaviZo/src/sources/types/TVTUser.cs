using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVTUser
    {
        public string AIApiKey = "";
        public int Admin;
        public int Compteur;
        public int Groupe;
        public string Name = "";
        public string Password = "";
        /// <summary>
        /// Each user starts with a new myRights; copyUser gives slRightL1 its own list but does
        /// nothing of the kind for R.
        /// </summary>
        public myRights R = new myRights();
        public int bookingConfigurationNum;
        public bool cannotSaveRights;
        public int company_ID;
        public int dashboardNum;
        public string email = "";
        public int flag;
        public int headLevel;
        public int headLevelDatabase;
        public int headLevelDesigns;
        public int headLevelTemplates;
        public int headLevelTemplates1b;
        public int headLevelVideos;
        public string info = "";
        public string nameForSearch = "";
        public string param1 = "";
        public string param2 = "";
        public string param3 = "";
        /// <summary>
        /// Holds the members listed in param4Arguments; faitArgument overwrites it, so a value put
        /// here directly is lost on the next call.
        /// </summary>
        public string param4 = "";
        public string param5 = "";
        public string param6 = "";
        public string param7 = "";
        public string param8 = "";
        public int referencedUser;
        public string rightString = "";
        public int startingLevel;
        public int startingLevelCommands;
        public int startingLevelDashboard;
        public int startingLevelDatabase;
        public int startingLevelDesigns;
        public int startingLevelGroups;
        public int startingLevelMD;
        public int startingLevelMessage;
        public int startingLevelTemplates;
        public string startingLevelTemplates1 = "";
        public int startingLevelTemplates1b;
        public int startingLevelVideos;
        public int userType;
        public int var1;
        public int var2;
    }
}
