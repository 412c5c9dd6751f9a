using System;

namespace QuaviZo.sources
{
    // members DorvoMex's controller uses
    public partial class ScheduleLevels
    {
        /// <summary>
        /// ChangeOnlyAfterEndOfCycle, fullName, playerPCParamsCom, playerPCParamsVal and type are
        /// in neither array, so paramSL and paramSL1 do not carry them.
        /// </summary>
        public bool ChangeOnlyAfterEndOfCycle;
        public int DistributeurId;
        public int InstallateurId;
        public string Integrateur = "";
        public int Kasa;
        public string KasaMail = "";
        public string KasaPassword = "";
        public string KasaToken = "";
        public string Societe = "";
        public string adminMail = "";
        public string adminName = "";
        public string adminPortable = "";
        public string adminTel = "";
        public string adresse = "";
        public int advancedMode;
        public string clientMail = "";
        public string clientName = "";
        public string clientPortable = "";
        public string clientPrenom = "";
        public string clientTel = "";
        public string codePostal = "";
        public string commentaires = "";
        public string fullName = "";
        public int heritage;
        public int jjID;
        public int masterMode;
        public string pays = "";
        public string playerPCParamsCom = "";
        public string playerPCParamsVal = "";
        public int publishMode;
        public int timeSlot;
        public string timeZone = "";
        public int tvtcond;
        public int tvtcond2;
        public int type;
        public string ville = "";

        // the members kept in paramSL (the settings a sub-level gets from its parent, which passes its paramSL to
        // ScheduleLevelsAddSubLevel) and in paramSL1 (the level's own: heritage 0 = the sub-level inherits), slot 1 first
        static readonly string[] paramSLArguments = { "masterMode", "publishMode", "timeSlot", "tvtcond", "tvtcond2", "advancedMode", "timeZone" };
        /// <summary>
        /// No name appears in both arrays; a member listed in both would be written to both
        /// strings, and the second unpack would set its final value.
        /// </summary>
        static readonly string[] paramSL1Arguments = { "heritage", "Kasa", "KasaMail", "KasaPassword", "KasaToken", "jjID", "Societe",
            "adresse", "codePostal", "ville", "pays", "clientName", "clientPrenom", "clientMail", "clientTel", "clientPortable",
            "adminName", "adminMail", "adminTel", "adminPortable", "commentaires", "DistributeurId", "InstallateurId", "Integrateur" };

        /// <summary>
        /// Both strings are rebuilt from the same member values in one call; run it before the row
        /// is written.
        /// </summary>
        public void faitArgument()
        {
            paramSL = basicParametersClass.packFields(this, paramSLArguments);
            paramSL1 = basicParametersClass.packFields(this, paramSL1Arguments);
        }

        /// <summary>
        /// The two arrays name different members, so unpacking paramSL before paramSL1 sets no
        /// member twice.
        /// </summary>
        public void putArgument()
        {
            basicParametersClass.unpackFields(this, paramSL, paramSLArguments);
            basicParametersClass.unpackFields(this, paramSL1, paramSL1Arguments);
        }
    }
}
