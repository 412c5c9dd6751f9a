/*
 * Builds the rights object the web client uses to shape its interface, either for the signed-in
 * caller or for another user the caller may inspect. getUserRightsOne1 first loads a class-level
 * map key once, then resolves the target user and copies that user's bit flags, rights-array slots
 * and packed nibbles into a new userRights. It then walks up the user's Admin parent chain so that
 * empty text fields and some flags are filled from the nearest ancestor that has them.
 * Booking-element settings and a few writes back into the view bag happen only when the target is
 * the caller. GenerateApiKey is a standalone static helper that builds a random key string from a
 * fixed alphabet.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.Http.Routing;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.IO;
using System.DirectoryServices;
using System.IdentityModel.Tokens;
using Microsoft.Identity.Client;
using Google.Apis.Calendar.v3.Data;
using Google.Authenticator;
using DDay.iCal;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{
  public partial class PreparationApiController : ApiController
  {
    /// <summary>
    /// Returns null when the caller may not inspect the requested user, or when that user cannot be
    /// loaded. Otherwise it returns a filled userRights; an exception inside the main try block is
    /// logged, and the partly filled object is still returned. With force set to true, both the
    /// caller rights check and the accessibility check are skipped.
    /// </summary>
    private userRights getUserRightsOne1(myViewBag v, int id = 0, bool force=false)
    {
      bool b;
      // Asking for the caller's own id is handled as the self case (id 0). Every later "id == 0"
      // branch therefore also runs when the caller passes their own Compteur.
      if (v.telrevexUser.Compteur == id) id = 0;
      TELREVEXUser u;
      userRights r;

      // mapBoxApiKey is a class-level cache. It is loaded at most until it becomes non-empty, and
      // only when the marker file exists. If the stored buffer is empty, the key stays empty and
      // the load is tried again on the next call.
      if (mapBoxApiKey == "")
      {
        string fileDoitMapbox = TVToolsDir + @"\prive\dotNET\TELREVEXSchedulerScanner\doitMapbox.txt";
        if (System.IO.File.Exists(fileDoitMapbox))
        {
          string fileName = TVToolsDir + @"\prive\dotNET\TELREVEXSchedulerScanner\mapbox.txt";
          TELREVEXScheduler.sources.mapboxKey mapboxObject = new TELREVEXScheduler.sources.mapboxKey();
          string mapBoxObjectBuffer = mapboxObject.charge(fileName);
          if (mapBoxObjectBuffer != "")
          {
            // The file content is encrypted. It is decrypted first and then parsed by the key
            // object before the key field is read.
            string temp0 = everyWhereDatabase.CryptorEngine.Decrypt(mapBoxObjectBuffer, true);
            mapboxObject.chargeFromString(temp0);
            mapBoxApiKey = mapboxObject._maxboxKey;
          }
        }
      }

      u = null;
      if (id == 0)
      {
        // In the self case, u is the caller's own session object, not a fresh copy. Later writes
        // to u, such as the herited directory ids, therefore change the session user.
        u = v.telrevexUser;
        u.putArgument();
      }
      else
      {
        // if not admin, return null
        if (force == false)
        {
          if (v.telrevexUser.R.rights[41] == 0) return null;
        }
        // Another user is loaded from SQL by id. A missing user is logged and ends the call with
        // null before any rights are built.
        u = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(id);
        if (u == null)
        {
          AjouteDebug("getUserRights cannot get TVTools user id=" + id);
          return null;
        }
        u.putArgument();

        if (force == false)
        {
          // Even a caller with rights slot 41 set gets null for a user that
          // verifieSiUserEstAccessible rejects, unless force is set.
          if (verifieSiUserEstAccessible(v, u) == false) return null;
        }
      }
      
      r = new userRights();

      if (id == 0)
      {
        // cannotSaveRights is copied only for the caller. When another user is inspected, it keeps
        // its default value.
        r.cannotSaveRights = u.cannotSaveRights;
      }
      
      // The special-demo flag needs three things: the e-mail must contain the checked demo domain,
      // the configured media URL must match one of the two hosts, and the e-mail must appear in
      // the demo list. The list is loaded lazily by comptesDemoZenbetec and compared
      // case-insensitively.
      if (u.email.Contains ("@demo-partner.example"))
      {
        TELREVEXScheduler.sources.configuration cf = System.Web.HttpContext.Current.Application["Configuration"] as TELREVEXScheduler.sources.configuration;
        string server = cf.mediasURL.ToLower();
        if (server.Contains ("node6.hosting-partner.example") || server.Contains("app.demo-partner.example"))
        {
          if (comptesDemoZenbetecL == null)
          {
            comptesDemoZenbetec();
          }
          if (comptesDemoZenbetecL != null)
          {
            if (comptesDemoZenbetecL.Count > 0)
            {
              for (int i = 0; i < comptesDemoZenbetecL.Count; i++)
              {
                // this user is a special demo account
                if (comptesDemoZenbetecL[i].ToLower () == u.email.ToLower ())
                {
                  r.zenbeTecSpecialDemo = true;
                  break;
                }
              }
            }
          }
        }
      }
      r.mapBoxApiKey = mapBoxApiKey;

      r.redmineUser = u.redmineUser;
      AjouteDebug("getUserRights user redmineUser=" + u.redmineUser + " phone=" + u.phone);

      try
      {
        // generate guid with no dash at all beginning of the last dash 
        Guid g = Guid.NewGuid();
        string GuidString = g.ToString();
        int n = GuidString.LastIndexOf('-');
        if (n != -1)
        {
          GuidString = GuidString.Substring(n + 1);
        }
        r.guid = GuidString;

        int index;
        int i;
        int j;
        int k;
        int val;
        TELREVEXScheduler.sources.configuration c;
        string server;
        int it;

        // This inner try keeps a failure reading the shared buffer from aborting the whole rights
        // build. Only a log line is written.
        try
        {
          if (v != null)
          {
           int tt = v.myTELREVEXHelper.mySingletonForTELREVEX.TELREVEX.telrevex.tvto.bufVX[3];
              // sessionClosed is set only when bit 0x10000000 of the fourth buffer entry is on.
              // Otherwise it keeps its default value.
              if ((tt & 0x10000000) == 0x10000000)
              {
                r.sessionClosed = true;
              }
          }
        }
        catch (Exception e)
        {
          AjouteDebug("getUserRights Exception see error:" + e.Message.ToString ());
        }
        
        // Each getBitFromValue call tests one numbered bit of a flag word. Here bit 2 of u.flag
        // alone grants masterAdmin.
        b = v.myTELREVEXHelper.getBitFromValue(u.flag, 2);
        if (b == true) r.masterAdmin = true;

        // A non-zero rights slot 41 marks a site admin. The "see all" button is added only when
        // everywhereUserType is also 0.
        if (u.R.rights[41] != 0)
        {
          r.siteAdmin = true;
          if (u.everywhereUserType == 0)
          {
            r.canSeeAllEverywhereButton = true;
          }
        }

        // Bits 1 to 4 and 24 of the target's webAccessRights switch on the matching buttons. Bit 1
        // turns on both the database and the media library buttons.
        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 1);
        if (b == true)
        {
          r.databaseButton = true;
          r.mediaLibraryButton = true;
        }
        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 2);
        if (b == true)
        {
          r.everyWhereButton = true;
        }
        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 24);
        if (b == true)
        {
          r.scheduleAdvancedMode = true;
        }

        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 3);
        if (b == true)
        {
          r.bookingButton = true;
        }
        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 4);
        if (b == true)
        {
          r.userManagement = true;
        }

        // When inspecting another user, the caller's own bits limit the result. A target button
        // survives only if the caller has the same bit, and the *TabVisibility flags describe the
        // caller. Bit 24 has no else branch, so scheduleAdvancedMode is not cleared here.
        if (id != 0)
        {
          b = v.myTELREVEXHelper.getBitFromValue(v.telrevexUser.webAccessRights, 1);
          if (b == true)
          {
            r.databaseTabVisibility = true;
          }
          else
          {
            r.databaseButton = false;
            r.mediaLibraryButton = false;
          }

          b = v.myTELREVEXHelper.getBitFromValue(v.telrevexUser.webAccessRights, 2);
          if (b == true)
          {
            r.everyWhereTabVisibility = true;
          }
          else
          {
            r.everyWhereButton = false;
          }

          b = v.myTELREVEXHelper.getBitFromValue(v.telrevexUser.webAccessRights, 24);
          if (b == true)
          {
            r.scheduleTabVisibility = true;
          }

          b = v.myTELREVEXHelper.getBitFromValue(v.telrevexUser.webAccessRights, 3);
          if (b == true)
          {
            r.bookingTabVisibility = true;
          }
          else
          {
            r.bookingButton = false;
          }

          b = v.myTELREVEXHelper.getBitFromValue(v.telrevexUser.webAccessRights, 4);
          if (b == true)
          {
            r.userManagementTabVisibility = true;
          }
          else
          {
            r.userManagement = false;
          }
        }

        r.userManagementUserType = 0;
        // Site admins get user-management type 1 and advanced schedule mode. They can also get the
        // same-level and log-as options from bits 16 and 18.
        if (u.R.rights[41] != 0)
        {
          r.userManagementUserType = 1;

          b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 16);
          if (b == true)
          {
            r.userManagementCanSeeSameLevel = true;
          }

          b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 18);
          if (b == true)
          {
            r.userManagementCanLogAs = true;
          }

          r.scheduleAdvancedMode = true;
          r.scheduleUserType = 0;

        }

        // This runs after the caller-based check above, so scheduleTabVisibility ends up true on
        // every path that reaches this line.
        r.scheduleTabVisibility = true;
        // The 15-minute booking flag is read from the caller's bits, not the target's, even when
        // another user is inspected.
        b = v.myTELREVEXHelper.getBitFromValue(v.telrevexUser.webAccessRights, 17);
        if (b == true)
        {
          r.booking15mn = true;
        }

        // webAccessval1 packs three nibbles. For example, 0x0325 gives databaseUserType 5 (bits
        // 0-3), bookingUserType 2 (bits 4-7) and databaseUserLevel 3 (bits 8-11). Type 5 leaves
        // mediaLibraryCanUse off unless bit 20 or site-admin status turns it on below.
        r.databaseUserType = u.webAccessval1 & 0x0F;
        if (r.databaseUserType == 5) { }
        else r.mediaLibraryCanUse = true;

        r.databaseUserLevel = (u.webAccessval1 & 0x0F00) / 256;

        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 19);
        if (b == true)
        {
          r.emergencyMessageCanUse = true;
        }

        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 20);
        if (b == true)
        {
          r.mediaLibraryCanUse = true;
        }
        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 21);
        if (b == true)
        {
          r.mediaLibraryReadOnly = true;
        }
        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 22);
        if (b == true)
        {
          r.emergencyMessageLimited = true;
        }

        // Site-admin status overrides bits 19, 20 and 21 set above: emergency messages and the
        // media library are enabled, and read-only is cleared.
        if (u.R.rights[41] != 0)
        {
          r.emergencyMessageCanUse = true;
          r.mediaLibraryCanUse = true;
          r.mediaLibraryReadOnly = false;
        }

        r.bookingUserType = (u.webAccessval1 & 0x0F0) / 16;

        r.userId = u.Compteur;
        r.name = u.Name;
        r.email = u.email;
        r.phone = u.phone;
        r.company = u.company;
        r.userType = u.userType;
        if (u.googleAutenticator != "")
        {
          r.twoFactors = true;
        }

        // The marker ",webaccess_info:" is 16 characters long, so Substring(index + 16) keeps only
        // the text after it. For example, "x,webaccess_info:abc" gives "abc".
        index = u.info.IndexOf(",webaccess_info:");
        if (index != -1)
        {
          r.info = u.info.Substring(index + 16);
        }
        else
        {
          r.info = "";
        }
        r.databaseStartLevel = getFullMediaItemName1(v, u.startingLevelDatabase, "");
        r.authorizedRoomIds = u.authorizedRoomIds;
        // authorizedRoomIds2 starts as the user's own list. The parent-chain loop fills it from an
        // ancestor only if it is still empty.
        r.authorizedRoomIds2 = u.authorizedRoomIds;
        r.authorizedRoomNames = u.authorizedRoomNames;

        // is user self id, get his level color
        it = u.startingLevelDatabase;
        // For the caller only, this walks up the media-item parents from the database start level.
        // It stops at the first folder whose defaultColor1 is non-zero, or when an item is missing
        // or level 0 is reached.
        if (id == 0)
        {
          while (it != 0)
          {
            TELREVEXScheduler.sources.MediaItems mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, it);
            if (mi != null)
            {
              mi.putArgument();

              // trouve un dossier qui a des couleurs
              if (mi.defaultColor1 != 0) // finale trouvee
              {
                it = 0;
                val = mi.defaultColor1;
                // A stored color value of 1 is turned into 0 before conversion, for each of the
                // three colors.
                if (val == 1) val = 0;
                r.color1 = convertiValToColor(val);
                val = mi.defaultColor2;
                if (val == 1) val = 0;
                r.color2 = convertiValToColor(val);
                val = mi.defaultColor3;
                if (val == 1) val = 0;
                r.color3 = convertiValToColor(val);
              }
              else
              {
                it = mi.level;
              }
            }
            else { it = 0; }
          }
        }
        r.mediasStartLevel = getFullMediaItemName1(v, u.startingLevelVideos, "");
        r.isParentLegal = searchIfParentIsLegal(v, u.startingLevelVideos);
        r.databaseStartLevelId = u.startingLevelDatabase;
        r.mediasStartLevelId = u.startingLevelVideos;
        r.modelStartLevelId = u.startingLevelMD;
        r.commandStartLevelId = u.startingLevelCommands;
        if (u.startingLevelMD != 0) r.modelStartLevel = getFullMediaItemName1(v, u.startingLevelMD, "");
        // The loop reads rights slots 525, 527 and 529. modelStartLevelId2 takes the first
        // non-zero value.
        j = 0;
        k = 525;
        for (j = 0; j < 5; j += 2)
        {
          int zi = u.R.rights[k + j];
          if (zi != 0)
          {
            r.modelStartLevelId2 = zi;
            break;
          }
        }
        r.designStartLevelId = u.startingLevelDesigns;
        r.groupStartLevelId = u.startingLevelGroups;
        r.scheduleLevelId = u.startingLevel;

        k = 460;
        j = 0;
        // The loop reads the even slots 460 to 468. The first non-zero value becomes
        // scheduleLevelId2, and its name is taken from the first schedule-level row returned, if
        // there is one.
        for (j = 0; j < 10; j += 2)
        {
          i = u.R.rights[k + j];
          if (i != 0)
          {
            r.scheduleLevelId2 = i;
            List<TELREVEXScheduler.sources.ScheduleLevels> tt = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, r.scheduleLevelId2, 0, "");
            if (tt != null && tt.Count > 0)
            {
              r.scheduleLevelName2 = tt[0].name;
            }
            break;
          }
        }

        // The name lookup differs by case. The caller gets the first matching row's name, while an
        // inspected user gets the full path name from getFullScheduleLevelName.
        if (r.scheduleLevelId != 0)
        {
          if (id == 0)
          {
            List<TELREVEXScheduler.sources.ScheduleLevels> s = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, r.scheduleLevelId, 0, "");
            if (s != null && s.Count > 0)
            {
              r.scheduleLevelName = s[0].name;
            }
          }
          else
          {
            r.scheduleLevelName = v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, r.scheduleLevelId);
          }
        }

        // Bits 15 and 23 both grant the same edit flag, so either one is enough.
        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 15);
        if (b == true)
        {
          r.usercanEditMulitcastDatabase = true;
        }

        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 23);
        if (b == true)
        {
          r.usercanEditMulitcastDatabase = true;
        }

        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 25);
        if (b == true)
        {
          r.userNotShownInStats = true;
        }

        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 26);
        if (b == true)
        {
          r.userNoRedMessage = true;
        }

        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 27);
        if (b == true)
        {
          r.userShowNewRecord = true;
        }
        
        // Bit 28 gives publicAccess only to users who are not site admins.
        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 28);
        if (b == true)
        {
          if (u.R.rights[41] == 0)
          {
            r.publicAccess = true;
          }
        }

        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 29);
        if (b == true)
        {
          r.bookingDoNotSendMail = true;
        }

        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 30);
        if (b == true)
        {
          r.familyAccount = true;
        }

        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 1);
        if (b == true)
        {
          r.verifyMediasFormat = true;
        }

        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 2);
        if (b == true)
        {
          r.scheduleUserCanLock = true;
        }

        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 3);
        if (b == true)
        {
          r.userNotMoveOfficeLocation = true;
        }

        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 4);
        if (b == true)
        {
          r.useBetaVersion = true;
        }

        // The "2" copies start from the user's own value. The parent-chain loop can later turn
        // them on, or fill them when they are empty, without changing the originals.
        r.useBetaVersion2 = r.useBetaVersion;

        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 5);
        if (b == true)
        {
          r.bugReport = true;
        }
        
        r.bugReport2 = r.bugReport;

        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 6);
        if (b == true)
        {
          r.userNeedToChangePassword = true;
        }

        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 7);
        if (b == true)
        {
          r.demandsAdmin = true;
        }

        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 8);
        if (b == true)
        {
          r.demandsCanAssign = true;
        }

        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 9);
        if (b == true)
        {
          r.deviceRegistrationCanAssign = true;
        }

        AjouteDebug("r.demandsAdmin read=" + r.demandsAdmin.ToString() + " assign=" + r.demandsCanAssign.ToString());

        r.defaultMediaDuration = u.webAccessval4;
        r.defaultMediaDuration2 = r.defaultMediaDuration;
        r.startingLevelmz = u.startingLevelmz;
        r.startingLevelmz2 = r.startingLevelmz;

        r.databaseKeywords = u.webAccessS6;
        r.databaseEmergency = u.webAccessS7;
        r.databaseEmergencyId = u.webAccessS7i;
        r.bookingEMail = u.bookingEMail;
        r.everywhereUserType = u.everywhereUserType;
        r.scheduleUserType = u.scheduleUserType;

        // The forced schedule settings apply only when the target is the caller and the caller's
        // Admin is 0, meaning the caller has no parent account.
        if (u.Compteur == v.telrevexUser.Compteur && v.telrevexUser.Admin == 0)
        {
          r.scheduleAdvancedMode = true; ;
          r.scheduleTabVisibility = true;
        }

        r.fontFile = u.webAccessS4;


        // storeId always trails one step behind nextAdmin in the chain walk. This lets
        // FastModelStore record the account directly below the matching ancestor.
        int storeId = u.Compteur;
        int nextAdmin = 0;
        nextAdmin = u.Admin;

        r.level = nextAdmin;

        // The herited directory ids are first reset to the user's own values. Each ancestor's
        // herited ids are then passed to ajouteAuthorizeMediasDirectoryIdHerited in the loop
        // below.
        u.authorizeMediasDirectoryId1Herited = u.authorizeMediasDirectoryId1;
        u.authorizeMediasDirectoryId2Herited = u.authorizeMediasDirectoryId2;
        u.authorizeMediasDirectoryId3Herited = u.authorizeMediasDirectoryId3;

        r.mediasAttachedPictos2 = u.mediasAttachedPictos;
        r.mediasAttachedGeneral2 = u.mediasAttachedGeneral;

        r.customAppUrl2 = u.customAppUrl;

        AjouteDebug("getUserRightsOne webaccessFontFiles");

        string llfontFileName = mediasDir + "\\misc\\webaccessFontFiles\\customs\\" + u.Compteur + @"\fontFace.json";
        if (System.IO.File.Exists(llfontFileName))
        {
          r.fontManagerEntryId = u.Compteur;
        }

        // Only a value from 100 to 199 counts as a special mode. If the user's own value is
        // outside that range, the first ancestor with a value in range supplies it.
        r.specialUserType = u.webAccessval3;
        if ((r.specialUserType >= 100) && (r.specialUserType < 200))
        {
          r.specialMode = r.specialUserType;
        }

        c = System.Web.HttpContext.Current.Application["Configuration"] as TELREVEXScheduler.sources.configuration;
        server = c.mediasURL.ToLower();
        if (server.Contains ("node6.hosting-partner.example") || server.Contains("app.demo-partner.example"))
        {
          // 1216 == Enseigne 18 == Modéle rapide admin
          if (u.Admin == 1216 || u.Admin == 18)
          {
            r.FastModelAdmin = u.Compteur;
          }
        }

        // The walk follows Admin ids upward for at most 20 steps. It ends at Admin 0, at a user
        // that cannot be loaded, or at the step limit.
        if (nextAdmin != 0)
        {
          k = 0;
          while (nextAdmin != 0 && k < 20)
          {
            k++;
            TELREVEXUser p = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(nextAdmin);
            if (p != null)
            {
              p.putArgument();

              if (r.specialMode == 0)
              {
                if ((p.webAccessval3 >= 100) && (p.webAccessval3 < 200))
                {
                  r.specialMode = p.webAccessval3;
                }
              }

              if (server.Contains ("node6.hosting-partner.example") || server.Contains("app.demo-partner.example"))
              {
                // 1216 == Enseigne 18 == Modéle rapide admin
                if (p.Admin == 1216 || p.Admin == 18)
                {
                  // Example: user 50 has Admin 40, and user 40 has Admin 18. When p is 40,
                  // FastModelAdmin becomes 40 and FastModelStore becomes 50.
                  r.FastModelAdmin = p.Compteur;
                  r.FastModelStore = storeId;
                  AjouteDebug("getUserRights found Enseigne:" + p.Name + " id=" + p.Compteur+" store id="+r.FastModelStore);
                }
              }

              // Text settings are filled only when still empty, so the nearest ancestor with a
              // value wins. Emergency data is inherited only when the user may send emergency
              // messages, and its name and id are taken together.
              if (r.databaseKeywords == "" && p.webAccessS6 != "")
              {
                r.databaseKeywords = p.webAccessS6;
              }

              if (r.emergencyMessageCanUse)
              {
                if (r.databaseEmergency == "" && p.webAccessS7 != "")
                {
                  r.databaseEmergency = p.webAccessS7;
                  r.databaseEmergencyId = p.webAccessS7i;
                }
              }

              if (r.fontFile == "" && p.webAccessS4 != "")
              {
                r.fontFile = p.webAccessS4;
              }

              storeId = nextAdmin;
              nextAdmin = p.Admin;

              // recupere les droits des tutelles
              // force l'autorisation d'ecrire dans les medias
              if (p.authorizeMediasDirectoryId1Herited != 0)
              {
                ajouteAuthorizeMediasDirectoryIdHerited(v, u, p.authorizeMediasDirectoryId1Herited);
              }
              if (p.authorizeMediasDirectoryId2Herited != 0)
              {
                ajouteAuthorizeMediasDirectoryIdHerited(v, u, p.authorizeMediasDirectoryId2Herited);
              }
              if (p.authorizeMediasDirectoryId3Herited != 0)
              {
                ajouteAuthorizeMediasDirectoryIdHerited(v, u, p.authorizeMediasDirectoryId3Herited);
              }

              // These bits are combined with OR across the chain. Any ancestor with bit 1, or with
              // bit 27 of webAccessRights, sets the flag, and a deeper user cannot clear it.
              b = v.myTELREVEXHelper.getBitFromValue(p.webAccessRights2, 1);
              if (b == true)
              {
                r.mustVerifyMediasFormat = true;
              }

              b = v.myTELREVEXHelper.getBitFromValue(p.webAccessRights, 27);
              if (b == true)
              {
                r.userShowNewRecord = true;
              }

              if (r.authorizedRoomIds2 == "")
              {
                r.authorizedRoomIds2 = p.authorizedRoomIds;
              }

              if (r.mediasAttachedPictos2 == "")
              {
                r.mediasAttachedPictos2 = p.mediasAttachedPictos;
              }

              if (r.mediasAttachedGeneral2 == "")
              {
                r.mediasAttachedGeneral2 = p.mediasAttachedGeneral;
              }

              if (r.customAppUrl2 == "")
              {
                r.customAppUrl2 = p.customAppUrl;
              }
              if (r.defaultMediaDuration2 == 0)
              {
                r.defaultMediaDuration2 = p.webAccessval4;
              }
              if (r.startingLevelmz2 == "")
              {
                r.startingLevelmz2 = p.startingLevelmz;
              }
              b = v.myTELREVEXHelper.getBitFromValue(p.webAccessRights2, 4);
              if (b == true)
              {
                r.useBetaVersion2 = true;
              }
              b = v.myTELREVEXHelper.getBitFromValue(p.webAccessRights2, 5);
              if (b == true)
              {
                r.bugReport2 = true;
              }

              // The first ancestor other than the user that has bit 30 set ends the walk here. The
              // result of completeUserRights is returned, so every step after the loop is skipped
              // for such users.
              if (r.familyAccountId == 0)
              {
                b = v.myTELREVEXHelper.getBitFromValue(p.webAccessRights, 30);
                if (b == true)
                {
                  if (p.Compteur != u.Compteur)
                  {
                    // this user is a family account (like an admin) to other user
                    r.familyAccountId = p.Compteur;
                    return completeUserRights(v,r,p);
                  }
                }
              }

              // The font-manager entry points at the nearest account that has a custom
              // fontFace.json. The user's own file, checked earlier, takes priority.
              if (r.fontManagerEntryId == 0)
              {
                llfontFileName = mediasDir + "\\misc\\webaccessFontFiles\\customs\\" + p.Compteur + @"\fontFace.json";
                if (System.IO.File.Exists(llfontFileName))
                {
                  r.fontManagerEntryId = p.Compteur;
                }
              }
            }
            else
            {
              nextAdmin = 0;
            }
          }
        }


        // After the walk, the user's own webAccessRights2 bits 1 to 3 are applied again.
        // mustVerifyMediasFormat is therefore true if the user or any walked ancestor has bit 1.
        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 1);
        if (b == true)
        {
          r.mustVerifyMediasFormat = true;
        }

        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 2);
        if (b == true)
        {
          r.scheduleUserCanLock = true;
        }

        b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 3);
        if (b == true)
        {
          r.userNotMoveOfficeLocation = true;
        }

        // Emergency messages stay enabled only if, after inheritance, both the name and a non-zero
        // id are present.
        if (r.databaseEmergency == "" || r.databaseEmergencyId == 0)
        {
          r.emergencyMessageCanUse = false;
        }

        // A relative font file name is turned into a cloud path. With no name from the user or any
        // ancestor, the default fontface.json is used.
        if (r.fontFile != "")
        {
          r.fontFile = "TELREVEXCloud:/Medias/misc/webaccessFontFiles/" + r.fontFile;
        }
        else
        {
          r.fontFile = "TELREVEXCloud:/Medias/misc/webaccessFontFiles/fontface.json";
        }

        // Slots 520, 522 and 524 go into a list. The list is created only when a non-zero value
        // exists, so it stays null when all three slots are zero.
        k = 520;
        j = 0;
        for (j = 0; j < 5; j += 2)
        {
          int tt = u.R.rights[k + j];
          if (tt != 0)
          {
            if (r.databaseAttachedLevels == null)
            {
              r.databaseAttachedLevels = new List<int>();
            }
            r.databaseAttachedLevels.Add(tt);
          }
        }

        // For slots 525, 527 and 529, the name of the model start level is reused from the value
        // already looked up. Other ids are resolved by getFullMediaItemName1.
        k = 525;
        j = 0;
        for (j = 0; j < 5; j += 2)
        {
          int tt = u.R.rights[k + j];
          if (tt != 0)
          {
            if (r.databaseModelsAttachedLevels == null)
            {
              r.databaseModelsAttachedLevels = new List<int>();
            }
            r.databaseModelsAttachedLevels.Add(tt);

            if (r.databaseModelsAttachedLevelsNames == null)
            {
              r.databaseModelsAttachedLevelsNames = new List<string>();
            }
            if (tt == u.startingLevelMD)
            {
              r.databaseModelsAttachedLevelsNames.Add(r.modelStartLevel);
            }
            else
            {
              string zz = getFullMediaItemName1(v, tt, "");
              r.databaseModelsAttachedLevelsNames.Add(zz);
            }
          }
        }

        // The even slots 460 to 468 go into scheduleAttachedLevels, and 480 to 488 go into
        // mediasAttachedLevels. Each list stays null if every slot is zero.
        k = 460;
        j = 0;
        for (j = 0; j < 10; j += 2)
        {
          int tt = u.R.rights[k + j];
          if (tt != 0)
          {
            if (r.scheduleAttachedLevels == null)
            {
              r.scheduleAttachedLevels = new List<int>();
            }
            r.scheduleAttachedLevels.Add(tt);
          }
        }

        k = 480;
        j = 0;
        for (j = 0; j < 10; j += 2)
        {
          int tt = u.R.rights[k + j];
          if (tt != 0)
          {
            if (r.mediasAttachedLevels == null)
            {
              r.mediasAttachedLevels = new List<int>();
            }
            r.mediasAttachedLevels.Add(tt);
          }
        }

        if (id == 0)
        {
          // get users telrevexBookingElt
          if (v.setTELREVEXBookingElt == false)
          {
            setUserTELREVEXBookingElt(v);
          }
          if (v.telrevexBookingElt != null)
          {
            v.telrevexBookingElt.metArgument();

            // The solution type is the low nibble of Flags2. For example, Flags2 = 0x41 gives type
            // 1.
            r.bookingSolutionType = v.telrevexBookingElt.Flags2 & 0x0F;
            if (r.bookingSolutionType == 1 && r.bookingUserType == 1) r.bookingSolutionType = 2; // maintenance solution type is shown as user type
            r.bookingCanViewRoomDetails = v.myTELREVEXHelper.getBitFromValue(v.telrevexBookingElt.Flags1, 0);
            r.bookingShowTitle = v.myTELREVEXHelper.getBitFromValue(v.telrevexBookingElt.Flags1, 17);

            r.bookingShowAuthor = v.myTELREVEXHelper.getBitFromValue(v.telrevexBookingElt.Flags1, 21);

            r.bookingAuthorizeMeeting = v.myTELREVEXHelper.getBitFromValue(v.telrevexBookingElt.Flags1, 18);
            r.bookingAuthorizeInstantBooking = v.myTELREVEXHelper.getBitFromValue(v.telrevexBookingElt.Flags1, 19);
            r.bookingAuthorizeChanges = v.myTELREVEXHelper.getBitFromValue(v.telrevexBookingElt.Flags1, 20);
            // Changes stay allowed only for booking user types 0 to 2, which come from the nibble
            // read earlier.
            if (r.bookingAuthorizeChanges)
            {
              if (r.bookingUserType > 2)
                r.bookingAuthorizeChanges = false;
            }
            r.bookingCanViewRoomCalendar = v.myTELREVEXHelper.getBitFromValue(v.telrevexBookingElt.Flags1, 1);
            r.bookingCanViewRecurrences = v.myTELREVEXHelper.getBitFromValue(v.telrevexBookingElt.Flags1, 11);
            r.bookingCanViewAttendees = v.myTELREVEXHelper.getBitFromValue(v.telrevexBookingElt.Flags1, 12);

            r.bookingDaysNumber = v.telrevexBookingElt.nbreJours1;
            r.bookingCanViewLogoAttachment = v.myTELREVEXHelper.getBitFromValue(v.telrevexBookingElt.Flags1, 13);
            r.bookingCanViewAttachments = v.myTELREVEXHelper.getBitFromValue(v.telrevexBookingElt.Flags1, 14);
            r.bookingCanViewMailAndPhone = v.myTELREVEXHelper.getBitFromValue(v.telrevexBookingElt.Flags1, 25);
            r.halfDayBooking = v.myTELREVEXHelper.getBitFromValue(v.telrevexBookingElt.Flags1, 26);
            r.halfDayParams = v.telrevexBookingElt.halfdayParams;
            r.bookingTextType = v.myTELREVEXHelper.getBitFromValue(v.telrevexBookingElt.Flags1, 27);
            r.bookingColumnViewFlag = v.myTELREVEXHelper.getBitFromValue(v.telrevexBookingElt.Flags1, 28);
            r.booking24h = v.myTELREVEXHelper.getBitFromValue(v.telrevexBookingElt.Flags1, 29);
            r.doNotShow = v.myTELREVEXHelper.getBitFromValue(v.telrevexBookingElt.Flags1, 30);
            r.showThumbnails = v.myTELREVEXHelper.getBitFromValue(v.telrevexBookingElt.Flags2, 6);
            r.simpleEventWithMedia = v.myTELREVEXHelper.getBitFromValue(v.telrevexBookingElt.Flags2, 7);
          }

          if (v.telrevexUser.webAccessS5 != "" && v.telrevexUser.webAccessval2 != 0)
          {
            r.realEstate = true;
            r.realEstateDesignLevelId = v.telrevexUser.webAccessval2;
          }

          // These are comma-joined lists, such as ids "12,34" and their names. An entry is skipped
          // if its name lookup throws or returns an empty string, so the two lists stay aligned.
          r.attachedDatabaseLevelsNames = "";
          r.attachedDatabaseLevelsIds = "";
          k = 520;
          j = 0;
          for (j = 0; j < 5; j += 2)
          {
            if (v.telrevexUser.R.rights[k + j] != 0)
            {
              int tt = 0;
              string tt2 = "";
              try
              {
                tt = v.telrevexUser.R.rights[k + j];
                tt2 = getFullMediaItemName1(v, tt, "");
              }
              catch (Exception e)
              {
                AjouteDebug("getUserRights attached Playlists error" + e.Message);
              }
              if (tt != 0 && tt2 != "")
              {
                if (r.attachedDatabaseLevelsIds != "") r.attachedDatabaseLevelsIds += ",";
                r.attachedDatabaseLevelsIds += tt.ToString();
                if (r.attachedDatabaseLevelsNames != "") r.attachedDatabaseLevelsNames += ",";
                r.attachedDatabaseLevelsNames += tt2;
              }
            }
          }

          // This changes the session user after r has already copied everywhereUserType and
          // startingLevel. The effect shows in later calls, not in this result.
          if (v.telrevexUser.everyWhereLimitedUser)
          {
            v.telrevexUser.startingLevel = v.telrevexUser.everyWhereLimitedUserLevel;
            v.telrevexUser.webAccessRights = v.myTELREVEXHelper.setValueFromBit(v.telrevexUser.webAccessRights, 2, true);
            v.telrevexUser.everywhereUserType = 1;
          }
        }

        r.uniqueID = u.uniqueID;
        r.extraParameters = u.param7;
        r.mediasAttachedPictos = u.mediasAttachedPictos;
        r.mediasAttachedGeneral = u.mediasAttachedGeneral;
        if (u.customAppUrl != "")
        {
          r.customApp = true;
          r.customAppUrl = u.customAppUrl;
        }

        // The emergency id is stored in the view bag only for the caller, and only when emergency
        // messages remained enabled after the check above.
        if (id == 0)
        {
          if (r.emergencyMessageCanUse)
          {
            v.databaseEmergencyId = r.databaseEmergencyId;
          }
        }

        r.fontManagerEntryEnabled = false;
        // Non-admins never see the font manager. Two specific caller addresses always see it,
        // enabled only if the file exists. Other admins see it, and have it enabled, only when
        // their custom fontFace.json exists.
        if (u.R.rights[41] == 0)
        {
          r.canShowFontManagerEntry = false;
        }
        else
        {
          string fileNameFontManagement = mediasDir + "\\misc\\webaccessFontFiles\\customs\\" + u.Compteur + @"\fontFace.json";
          if (v.telrevexUser.email == "fontadmin@vendor.example" || v.telrevexUser.email == "webaccess@vendor.example")
          {
            r.canShowFontManagerEntry = true;
            if (System.IO.File.Exists(fileNameFontManagement))
            {
              r.fontManagerEntryEnabled = true;
            }
          }
          else
          {
            if (System.IO.File.Exists(fileNameFontManagement))
            {
              r.canShowFontManagerEntry = true;
              r.fontManagerEntryEnabled = true;
            }
          }
        }

        // Keys longer than 4 characters are cut to their first 4 plus "...". For example,
        // "abcdefgh" gives "abcd...". Shorter keys are logged as "****", but they are placed in r
        // unchanged.
        AjouteDebug("getUserRights AIApiKey=" + (u.AIApiKey.Length <= 4 ? "****" : u.AIApiKey.Substring(0, 4) + "..."));
        r.AIApiKey = u.AIApiKey.Length <= 4 ? u.AIApiKey : u.AIApiKey.Substring(0, 4) + "...";

        // An empty technician list is replaced by null, so the client sees either null or a
        // non-empty list.
        r.technicianAccess = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getEveryWhereTechnicienSQL(u.Compteur, "", 4);
        if (r.technicianAccess != null && r.technicianAccess.Count > 0)
        {
          AjouteDebug("getUserRights found technician access:" + SerializeObject(r.technicianAccess));
        }
        else
          r.technicianAccess = null;
      }
      catch (Exception e)
      {
        AjouteDebug("getUserRights Exception error:" + e.Message.ToString());
      }

      return r;
    }

/// <summary>
/// Builds a key by drawing one character per 4 random bytes until the requested length is reached.
/// A length of 0 returns an empty string, and a negative length throws in the StringBuilder
/// constructor.
/// </summary>
public static string GenerateApiKey(int length = 64, bool includeSpecialChars = false)
        {
            // The base alphabet has 62 characters. The option adds 6 more, for 68 in total.
            string allowedChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            if (includeSpecialChars)
            {
                allowedChars += "!@&*()";
            }

            using (var rng = new RNGCryptoServiceProvider())
            {
                var apiKey = new StringBuilder(length);
                byte[] randomBytes = new byte[4];

                while (apiKey.Length < length)
                {
                    rng.GetBytes(randomBytes);
                    uint randomValue = BitConverter.ToUInt32(randomBytes, 0);
                    // The random 32-bit value is reduced modulo the alphabet size. For example,
                    // 125 % 62 = 1, which selects 'B' from the 62-character alphabet.
                    int index = (int)(randomValue % allowedChars.Length); // Ensures the index is an int
                    apiKey.Append(allowedChars[index]);
                }

                return apiKey.ToString();
            }
          }
  }
}
