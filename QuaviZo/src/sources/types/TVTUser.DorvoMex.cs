using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    // members DorvoMex's controller uses
    public partial class TVTUser
    {
        /// <summary>
        /// The Microsoft members are not in param4Arguments, so faitArgument does not put them in
        /// param4.
        /// </summary>
        public string MicrosoftAppId = "";
        public string MicrosoftAppSecret = "";
        public string MicrosoftAuthority = "";
        public string MicrosoftTenant = "";
        public int authorizeMediasDirectoryId1;
        public int authorizeMediasDirectoryId1Herited;
        public int authorizeMediasDirectoryId2;
        public int authorizeMediasDirectoryId2Herited;
        public int authorizeMediasDirectoryId3;
        public int authorizeMediasDirectoryId3Herited;
        public string authorizedRoomIds = "";
        public string authorizedRoomNames = "";
        public string bookingEMail = "";
        public string company = "";
        public string customAppUrl = "";
        public bool everyWhereLimitedUser;
        public int everyWhereLimitedUserLevel;
        public int everyWhereLimitedUserSL;
        public int everywhereUserType;
        public int familyCounter;
        public string googleAutenticator = "";
        public string googleAutenticatorTemp = "";
        public string jobStats = "";
        public string jobTitle = "";
        public DateTime lastModified;
        public DateTime lastModifiedFamily;
        public string mediasAttachedGeneral = "";
        public string mediasAttachedPictos = "";
        public string phone = "";
        public int profilMessage;
        public int profilSignage;
        public string redmineUser = "";
        public bool scheduleAdvancedMode;
        public int scheduleUserType;
        public string separateur = "";
        /// <summary>
        /// slRightL1 is in no argument array; copyUser gives the copy its own list of it.
        /// </summary>
        public List<SElementRights> slRightL1 = new List<SElementRights>();
        public int startingLevelApplication;
        public string startingLevelmz = "";
        public string statsConfig = "";
        public int uniqueID;
        public int webAccessFlag;
        public int webAccessRights;
        public int webAccessRights2;
        public string webAccessS1 = "";
        public string webAccessS2 = "";
        public string webAccessS3 = "";
        public string webAccessS4 = "";
        public string webAccessS5 = "";
        public string webAccessS6 = "";
        public string webAccessS7 = "";
        public int webAccessS7i;
        public string webAccessS8 = "";
        public int webAccessS8i;
        public string webAccessS8v = "";
        /// <summary>
        /// webAccessval2 is not in param4Arguments, unlike webAccessval1, webAccessval3 and
        /// webAccessval4, so param4 does not carry it.
        /// </summary>
        public int webAccessval1;
        public int webAccessval2;
        public int webAccessval3;
        public int webAccessval4;

        public TVTUser copyUser()
        {
            // MemberwiseClone shares every reference-type field with the original; only slRightL1
            // is given its own list below.
            TVTUser u = (TVTUser)MemberwiseClone();
            // A new list, so adding or removing rights on the copy leaves this user's list alone;
            // the SElementRights entries are still shared.
            u.slRightL1 = new List<SElementRights>(slRightL1);
            return u;
        }

        // the members kept in param4 (the users table has no column of theirs), slot 1 first: NorraRia's TVTUser
        // reads webAccessRights from slot 1 and webAccessval1 from slot 2
        static readonly string[] param4Arguments = { "webAccessRights", "webAccessval1", "webAccessRights2", "webAccessval3",
            "webAccessval4", "webAccessS7", "webAccessS7i", "everywhereUserType", "scheduleUserType", "uniqueID", "startingLevelmz",
            "everyWhereLimitedUserSL", "lastModified", "lastModifiedFamily", "phone", "company", "jobTitle", "redmineUser",
            "bookingEMail", "authorizedRoomIds", "authorizedRoomNames", "mediasAttachedPictos", "mediasAttachedGeneral",
            "customAppUrl", "googleAutenticator", "googleAutenticatorTemp" };

        public void faitArgument()
        {
            // param4 is replaced whole on each call; run this before the row is written.
            param4 = basicParametersClass.packFields(this, param4Arguments);
        }

        public void putArgument()
        {
            // Reads param4 with the same array as faitArgument, so the slot order must match what
            // was written: moving a name shifts every later slot.
            basicParametersClass.unpackFields(this, param4, param4Arguments);
        }
    }
}
