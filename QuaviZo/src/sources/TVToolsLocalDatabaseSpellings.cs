using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlServerCe;

namespace QuaviZo.sources
{
    // The programs call some members of the database layer under their other spelling
    // (TVT/TELREVEX, TVTools/BraraLin): each name here hands on to the one member.
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// No target called in this file is declared here. Pointing an alias at another alias that
        /// leads back would recurse until the stack overflows.
        /// </summary>
        public TVToolsDemande BraraLinDemandeAddSQL(TVToolsDemande demande) { return TVToolsDemandeAddSQL(demande); }
        public void BraraLinDemandeDeleteSQL(int id) { TVToolsDemandeDeleteSQL(id); }
        public TVToolsDemande BraraLinDemandeUpdateSQL(TVToolsDemande demande) { return TVToolsDemandeUpdateSQL(demande); }
        /// <summary>
        /// Some spellings run from TELREVEX to TVT and others the other way. Read each line's
        /// target rather than inferring it from the prefix.
        /// </summary>
        public void TELREVEXRoomEventDeleteSQL(int id, string eventId, int mode) { TVTRoomEventDeleteSQL(id, eventId, mode); }
        public void TELREVEXRoomTVToolsEventUpdateSQL(TVTRoomTVToolsEventBDD user) { TVTRoomTVToolsEventUpdateSQL(user); }
        public void TELREVEXUserAdd(TVTUser user, int company_ID) { TVTUserAdd(user, company_ID); }
        public void TELREVEXUserDelete(int id) { TVTUserDelete(id); }
        public void TELREVEXUserUpdate(TVTUser user) { TVTUserUpdate(user); }
        public void TVTComputerUpdateSQL(TELREVEXComputer user) { TELREVEXComputerUpdateSQL(user); }
        public void TVTEmergencyTimesDeleteSQL(EmergencyTimes user) { TELREVEXEmergencyTimesDeleteSQL(user); }
        public EmergencyTimes TVTEmergencyTimesUpdateSQL(EmergencyTimes user) { return TELREVEXEmergencyTimesUpdateSQL(user); }
        /// <summary>
        /// Optional parameter defaults are bound at the call site. Callers of this spelling get
        /// mdbId = 0 even if the target's own default differs, so keep the two in step.
        /// </summary>
        public void TVTMediasDatabase2DeleteSQL(int id, int mode, int mdbId = 0) { TELREVEXMediasDatabase2DeleteSQL(id, mode, mdbId); }
        public void TVTMediasDatabaseDeleteSQL(int id, int mode, int mdbId=0) { TELREVEXMediasDatabaseDeleteSQL(id, mode, mdbId); }
        public TELREVEXRoomBraraLinEventBDD TVTRoomTVToolsEventAddSQL(TELREVEXRoomBraraLinEventBDD user) { return TELREVEXRoomBraraLinEventAddSQL(user); }
        public void TVTRoomTVToolsEventRecurAddSQL(List<TELREVEXRoomBraraLinEventRecurBDD> userl) { TELREVEXRoomBraraLinEventRecurAddSQL(userl); }
        public void TVTRoomTVToolsEventRecurDeleteSQL(int id, int mode) { TELREVEXRoomBraraLinEventRecurDeleteSQL(id, mode); }
        public void TVTUserUpdateAPIKeySQL(int userId, string AIAPIKey) { TELREVEXUserUpdateAPIKeySQL(userId, AIAPIKey); }
        public bool createTVTMediasDatabasesSQL(int mediaId, int databaseId, bool setFlag = true) { return createTELREVEXMediasDatabasesSQL(mediaId, databaseId, setFlag); }
        /// <summary>
        /// The out argument passes straight through, so totalCount is whatever the target assigns.
        /// </summary>
        public List<TVToolsDemande> getBraraLinDemandeSQL(int id, out int totalCount, string filter = "", int mode = 0, bool closed = true,
            int pageSize = 0, int pageNumber = 0, bool skipContent = false, string sortField = "", string sortDirection = "", string filterExpression = "") { return getTVToolsDemandeSQL(id, out totalCount, filter, mode, closed, pageSize, pageNumber, skipContent, sortField, sortDirection, filterExpression); }
        public List<TVTLicenceItem> getTELREVEXLicenceItemListSQL(int dashboard,
                            int mode = 0,
                            String name = "") { return getTVTLicenceItemListSQL(dashboard, mode, name); }
        public List<TVTBookingElt> getTELREVEXRoomBookingElts(int company_ID, int id) { return getTVTRoomBookingElts(company_ID, id); }
        /// <summary>
        /// This line and the getTELREVEXRoomTVToolsEventsSQL and getTVTRoomBraraLinEventsSQL
        /// spellings all end in getTVTRoomTVToolsEventsSQL, so they behave alike for the same
        /// arguments.
        /// </summary>
        public List<TVTRoomTVToolsEventBDD> getTELREVEXRoomBraraLinEventsSQL(int id, string eventId, int mode, DateTime dt, int nbreJour = 1) { return getTVTRoomTVToolsEventsSQL(id, eventId, mode, dt, nbreJour); }
        /// <summary>
        /// This line and the getTVTRoomBraraLinEventsRecurSQL and getTVTRoomTVToolsEventsRecurSQL
        /// spellings all reach getTELREVEXRoomBraraLinEventsRecurSQL. Each one repeats the nbreJour
        /// default of 1, which must change with the target's.
        /// </summary>
        public List<TELREVEXRoomBraraLinEventRecurBDD> getTELREVEXRoomTVToolsEventsRecurSQL(int id, int mode, DateTime dt, int nbreJour = 1) { return getTELREVEXRoomBraraLinEventsRecurSQL(id, mode, dt, nbreJour); }
        public List<TVTRoomTVToolsEventBDD> getTELREVEXRoomTVToolsEventsSQL(int id, string eventId, int mode, DateTime dt, int nbreJour = 1) { return getTVTRoomTVToolsEventsSQL(id, eventId, mode, dt, nbreJour); }
        public List<TVTUser> getTELREVEXUserList(int company_ID, bool import) { return getTVTUserList(company_ID, import); }
        public List<TELREVEXComputerProblem> getTVTComputerProblemsSQL(int id, String name, int mode) { return getTELREVEXComputerProblemsSQL(id, name, mode); }
        public System.Collections.Generic.List<TELREVEXComputer> getTVTComputersSQL(int id, String name, int mode) { return getTELREVEXComputersSQL(id, name, mode); }
        /// <summary>
        /// Without the SQL suffix this reaches getTELREVEXLicenceItemList, a different member from
        /// the one getTELREVEXLicenceItemListSQL uses.
        /// </summary>
        public List<TELREVEXLicenceItem> getTVTLicenceItemList(int dashboard) { return getTELREVEXLicenceItemList(dashboard); }
        public List<TELREVEXMediasDatabase> getTVTMediasDatabasesSQL(int mediaId, int databaseId, int mode) { return getTELREVEXMediasDatabasesSQL(mediaId, databaseId, mode); }
        public List<TELREVEXRoomBraraLinEventRecurBDD> getTVTRoomBraraLinEventsRecurSQL(int id, int mode, DateTime dt, int nbreJour = 1) { return getTELREVEXRoomBraraLinEventsRecurSQL(id, mode, dt, nbreJour); }
        public List<TVTRoomTVToolsEventBDD> getTVTRoomBraraLinEventsSQL(int id, string eventId, int mode, DateTime dt, int nbreJour = 1) { return getTVTRoomTVToolsEventsSQL(id, eventId, mode, dt, nbreJour); }
        public System.Collections.Generic.List<TELREVEXRoomEventBDD> getTVTRoomEventsSQL(int id, String eventId, int mode) { return getTELREVEXRoomEventsSQL(id, eventId, mode); }
        public List<TELREVEXRoomBraraLinEventRecurBDD> getTVTRoomTVToolsEventsRecurSQL(int id, int mode, DateTime dt, int nbreJour = 1) { return getTELREVEXRoomBraraLinEventsRecurSQL(id, mode, dt, nbreJour); }
        public TELREVEXUser getTVTUserFromIdSQL(int id) { return getTELREVEXUserFromIdSQL(id); }
        public TELREVEXUser getTVTUserFromNameSQL(string email) { return getTELREVEXUserFromNameSQL(email); }
        public List<TELREVEXUser> getTVTUserListSQL(int company_ID, bool import, int id = 0, int type = 0, string nameForSearch = "") { return getTELREVEXUserListSQL(company_ID, import, id, type, nameForSearch); }
        public TELREVEXUser getTVTUserSQL(string email, int mode=0, int admin=0) { return getTELREVEXUserSQL(email, mode, admin); }
        public void updateOrCreateTVTComputerStatesSQL(TELREVEXComputerState user) { updateOrCreateTELREVEXComputerStatesSQL(user); }
        public void updateOrCreateTVTRoomEventsSQL(TELREVEXRoomEventBDD user) { updateOrCreateTELREVEXRoomEventsSQL(user); }
    }
}
