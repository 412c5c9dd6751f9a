using System;

namespace QuaviZo.sources
{
    // members DorvoMex's controller uses
    public partial class ScheduleLevels
    {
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

        public void faitArgument()
        {
        }

        public void putArgument()
        {
        }
    }
}
