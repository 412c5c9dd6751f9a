/*
 * Exposes authorized Web API actions and private helpers that change user passwords, move schedule
 * levels and playlists, reparent users, check licences, validate new user names and confirm new
 * users by SMS or by code. Public actions call getViewBag(true) for the session user, and the
 * private move, licence and reparent helpers receive that view bag from their caller. Every path
 * checks the caller's rights before it writes: the right at index 41 marks a master administrator,
 * and ownership is tested by walking parent links. Parent links are the level field for schedule
 * levels and media items, and the Admin field for users. Results go back as status strings, the
 * echoed parameter object with command1 set to "OK" or "Message", or a list of userRights whose
 * error field is filled on failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Http;
using QuaviZo.sources;
using DorvoMex.Models;


namespace DorvoMex.Controllers
{
    //*************************************************************************************//
    //***************** API Controllers for EVERYWHERECONSOLE *************************//
    //*************************************************************************************//
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Checks two encrypted passwords and returns a URL string when both match; each failed
        /// check returns its own "error: unknownN" code so the failing step can be told apart.
        /// command1 carries the password checked against the target user in var1, and command2
        /// carries the caller's own current password. Any exception, including bad Base64 or a
        /// failed decryption, is logged and ends in the generic "error: unknown".
        /// </summary>
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpPost]
        public string getWebSiteURL(TELREVEXAwesomiumParams telrevexParams)
        {
            // A missing body gets the generic error before anything is trimmed or decrypted.
            if (telrevexParams == null) return "error: unknown";

            // Only non-empty commands are trimmed, so surrounding whitespace cannot break the
            // Base64 decoding further down.
            if (telrevexParams.command1 != null && telrevexParams.command1 != "") telrevexParams.command1 = telrevexParams.command1.Trim();
            if (telrevexParams.command2 != null && telrevexParams.command2 != "") telrevexParams.command2 = telrevexParams.command2.Trim();

            string newPassword = telrevexParams.command1;
            string oldPassword = telrevexParams.command2;

            // var1 is the id of the user whose password is checked; 0 means none was given.
            int telrevexUserId = telrevexParams.var1;

            // These checks run before the session lookup, so bad input is rejected without loading
            // the view bag.
            if (telrevexUserId == 0 || newPassword == "" || oldPassword == "")
            {
                AjouteDebug("changeUserPassword id=0 or password is empty!");
                return "error: unknown1";
            }

            // The view bag holds the logged-in user and the helper used for every hash check and
            // database call below.
            myViewBag v = getViewBag(true);
            if (v == null) return "error: unknown2";

            try
            {
                //passwords received with + signs
                // so we have to remove the special characters

                byte[] key = Encoding.UTF8.GetBytes("YOUR_16BYTE_KEY!"); // 16-byte long key shared with Awesomium client code. In reality the best practice is to use 2 different keys here (for key and IV).
                byte[] iv = Encoding.UTF8.GetBytes("YOUR_16BYTE_IV!!"); // 16-byte long initialization vector

                // In URL-encoded form data a '+' decodes to a space, so spaces are turned back
                // into '+' before Base64 decoding; for example "ab c=" becomes "ab+c=".
                newPassword = newPassword.Replace(" ", "+");
                var data = Convert.FromBase64String(newPassword);
                string decrypted = DecryptStringFromBytes(data, key, iv);    // recovered string

                newPassword = decrypted;

                oldPassword = oldPassword.Replace(" ", "+");
                data = Convert.FromBase64String(oldPassword);
                decrypted = DecryptStringFromBytes(data, key, iv);    // recovered string

                oldPassword = decrypted;

                // The caller must first prove its own identity: the decrypted old password is
                // checked against the session user's stored hash.
                string str = v.telrevexUser.Password;
                if (!v.myTELREVEXHelper.verifieHash(oldPassword, str))
                {
                    AjouteDebug("changeUserPassword2: adminPassword not ok");
                    return "error: unknown3";
                }

                // The target user is loaded from the database by id, and putArgument runs on it
                // before its fields are compared.
                TELREVEXUser u = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(telrevexUserId);
                if (u == null)
                {
                    AjouteDebug("changeUserPassword2 cannot get BraraLin user id=" + telrevexUserId);
                    return "error: unknown4";
                }
                u.putArgument();

                // When the target is another user, the caller needs the master-administrator right
                // at index 41 and must also pass verifieSiUserEstAccessible for that user.
                if (u.Compteur != v.telrevexUser.Compteur)
                {
                    if (v.telrevexUser.R.rights[41] == 0)
                    {
                        return "error: unknown5";
                    }
                    else
                    {
                        //verify if the user is an admin user.
                        if (!verifieSiUserEstAccessible(v, u)) return "error: unknown6";

                    }
                }

                // The second decrypted value is checked against the target user's own stored hash,
                // not the caller's.
                str = u.Password;
                if (!v.myTELREVEXHelper.verifieHash(newPassword, str))
                {
                    AjouteDebug("changeUserPassword2: Password not ok");
                    return "error: unknown7";
                }

                // Reached only after every check above has passed.
                return "https://someurl";
            }
            catch (Exception ex) { AjouteDebug("changeUserPassword2 Exception error:" + ex.Message.ToString()); }
            return "error: unknown";
        }

        /// <summary>
        /// Decides whether the session user may act on a schedule level. mode 0 is read, 1 is
        /// modification and 2 is moving; callers that move levels pass 2. Level 0 is refused at
        /// once. Users other than master administrators are first filtered by web-access bit 24 and
        /// scheduleUserType. The level is then accepted only if walking up its parent chain reaches
        /// the user's startingLevel or the first non-zero right in the chain at index 460.
        /// </summary>
        private bool verifieSiScheduleLevelEstAccessible(myViewBag v, int scheduleLevelId, int mode = 0) //mode 0= for read any level 1: for MODIFICATION or 2: for MOVING and following
        {
            // Id 0 also ends the parent walk below, so the root itself can never be granted.
            if (scheduleLevelId == 0) //BraraLin level
            {
                return false;
            }


            // Master administrators skip the type filter and go straight to the ancestry walk.
            if (v.telrevexUser.R.rights[41] == 0)   //user is not master administrator
            {
                // Bit 24 of webAccessRights must be set, or the user is refused whatever the mode.
                bool x = v.myTELREVEXHelper.getBitFromValue(v.telrevexUser.webAccessRights, 24);
                if (x)
                {
                    // scheduleUserType 0 allows every mode, 1 allows all but moving, 2 allows only
                    // reading, and any other value allows nothing.
                    switch (v.telrevexUser.scheduleUserType)
                    {
                        case 0:
                            //any modification
                            break;
                        // Type 1 with mode 2 is refused, while modes 0 and 1 go on to the ancestry
                        // check.
                        case 1:
                            if (mode == 2)
                            {
                                AjouteDebug("verifieSiScheduleLevelEstAccessible not OK for user=" + v.telrevexUser.email + " mode=2 and only user mode");
                                return false;
                            }
                            break;
                        // Type 2 is read-only: mode 1 or 2 is refused.
                        case 2:
                            if (mode > 0)
                            {
                                AjouteDebug("verifieSiScheduleLevelEstAccessible not OK for user=" + v.telrevexUser.email + " mode>2 and read only user");
                                return false;
                            }
                            break;

                        // Any type other than 0, 1 or 2 gets no access at all.
                        default:
                            AjouteDebug("verifieSiScheduleLevelEstAccessible not OK for user=" + v.telrevexUser.email + " no access user");
                            return false;

                    }
                }
                else
                {
                    AjouteDebug("verifieSiScheduleLevelEstAccessible not OK for user=" + v.telrevexUser.email + " green button not set");
                    return false;
                }
            }

            // Reads rights 460, 462, 464, 466 and 468 and keeps the first non-zero value; if
            // rights[460] is 0 and rights[462] is 57, startingLevelUser becomes 57. If all five
            // are 0, only startingLevel can match.
            int startingLevelUser = 0;
            int startingLevelChain = 460;
            for (int c = 0; c < 10; c = c + 2)
            {
                int x = v.telrevexUser.R.rights[startingLevelChain + c];
                if (x != 0)
                {
                    startingLevelUser = x;
                    break;
                }
            }

            int id2 = scheduleLevelId;

            // Walks from the requested level up through its parents and returns true as soon as
            // either starting level is reached; reaching parent 0 means the level lies outside the
            // user's subtrees.
            while (id2 != 0)    //search if the scheduleLevelId is a child of the User startingLevel
            {
                if (id2 == v.telrevexUser.startingLevel)
                {
                    return true;
                }

                if (id2 == startingLevelUser)   //check if this is an everywhereConsole user: chain 460
                {
                    return true;
                }

                // The first row returned for id2 is taken as that level's record, and its level
                // field is its parent.
                List<ScheduleLevels> sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, id2, 0);
                if (sll == null || sll.Count == 0)
                {
                    AjouteDebug("verifieSiScheduleLevelEstAccessible cannot find scheduleLevel " + id2);
                    return false; //move error cannot find the scheduleLevel
                }

                // Moving to the parent keeps the walk going; for example, level 12 with parent 8
                // and parent 0 tests 12, then 8, then stops.
                id2 = sll[0].level;
            }

            // Only reached when the walk hits the root without meeting a starting level, so id2 is
            // 0 in this log line.
            AjouteDebug("verifieSiScheduleLevelEstAccessible (id=" + id2 + ") return false");
            return false;
        }
        /// <summary>
        /// Moves the schedule level var1 under the new parent var2. It returns the parameters with
        /// command1 "OK" on success or "Message" for a move into its own subtree, and null on any
        /// other failure. Both levels must pass verifieSiScheduleLevelEstAccessible in move mode
        /// before the move is saved, published and logged. Android-published levels also push their
        /// new names to their devices.
        /// </summary>
        private TELREVEXAwesomiumParams moveScheduleLevel(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                int sheduleLevelId = telrevexParams.var1;
                int parentId = telrevexParams.var2;

                // Id 0 is the root, so neither the moved level nor the new parent may be 0.
                if (sheduleLevelId == 0 || parentId == 0) return null;
                AjouteDebug("moveScheduleLevel sheduleLevelId=" + sheduleLevelId + " parent=" + parentId);
                // Both ends of the move are checked in mode 2, so the user needs move rights on
                // the source and on the destination.
                if (!verifieSiScheduleLevelEstAccessible(v, sheduleLevelId, 2))
                {
                    AjouteDebug("moveScheduleLevel id=" + sheduleLevelId + " not accessible for user " + v.userEmail);
                    return null;
                }

                if (!verifieSiScheduleLevelEstAccessible(v, parentId, 2))
                {
                    AjouteDebug("moveScheduleLevel id=" + parentId + " not accessible for user " + v.userEmail);
                    return null;

                }


                // Loads the moved level; its full name is captured before the change so the log
                // entry can show the old and new paths.
                List<ScheduleLevels> sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, sheduleLevelId, 0);
                if (sll == null || sll.Count == 0)
                {
                    AjouteDebug("moveScheduleLevel cannot find scheduleLevel=" + sheduleLevelId);
                    return null; //move error cannot find the scheduleLevel
                }

                ScheduleLevels sl = sll[0];
                sl.putArgument();

                // Computed while the level still has its old parent, so this is the old full path.
                string beforeMove = v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, sl.compteur);

                List<ScheduleLevels> sll2 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, parentId, 0);
                if (sll2 == null || sll2.Count == 0)
                {
                    AjouteDebug("moveScheduleLevel cannot find parentId=" + parentId);
                    return null; //move error cannot find the scheduleLevel
                }

                ScheduleLevels sl2 = sll2[0];
                sl2.putArgument();

                //verify if the parentId is not one of the children of the sheduleLevelId
                int nbloop = 0;
                // Walks up from the new parent for at most 20 steps; finding the moved level on
                // that path would make it its own ancestor and turn the tree into a cycle.
                int id2 = parentId;
                while (id2 != 0 && nbloop < 20)
                {
                    if (id2 == sheduleLevelId)
                    {
                        telrevexParams.command1 = "Message";
                        AjouteDebug("moveScheduleLevel Vous ne pouvez pas déplacer votre niveau de grille dans un sous niveau de ce même niveau de grille");

                        // var3 picks the language of the user-facing message: 0 gives French, any
                        // other value gives English.
                        if (telrevexParams.var3 == 0) telrevexParams.command2 = "Vous ne pouvez pas déplacer votre niveau de grille dans un sous niveau de ce même niveau de grille";
                        else telrevexParams.command2 = "You cannot move the selected schedule level inside a children of this one.";

                        return telrevexParams;
                    }

                    sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, id2, 0);
                    if (sll == null || sll.Count == 0) break;

                    id2 = sll[0].level;
                    nbloop++;
                }

                AjouteDebug("moveScheduleLevel OK!");
                // The new parent and its masterLevel are both copied, so the moved level joins the
                // new parent's master level as well as its subtree.
                sl.level = parentId;
                sl.masterLevel = sl2.masterLevel;     //chanage the master user too

                // The new parent is saved first, so the full name computed next comes from the
                // updated record.
                v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsUpdateLevelSQL(sl, v.telrevexUser.Compteur);

                sl.fullName = v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, sl.compteur);

                // Republishes the moved level so the new hierarchy is published right after the
                // move.
                publishSchedule(v, 1, sl.compteur, 0, sl, 0, 1, "", "", "", "");

                // Bit 2 of publishMode marks an Android level whose devices must learn their new
                // schedule-level names.
                if ((sl.publishMode & 2) == 2) //Android level
                {
                    AjouteDebug("moveScheduleLevel niveau Android");
                    masterDBtoScheduleResult x = new masterDBtoScheduleResult();

                    string scheduleLevelId = sl.compteur.ToString();

                    // getdeviceIdsFromSL fills parallel lists indexed the same way: deviceIds,
                    // deviceNames and deviceLevelIds.
                    x = getdeviceIdsFromSL(v, scheduleLevelId, x);
                    if (x != null && x.deviceIds != null && x.deviceIds.Count > 0)
                    {
                        for (int c = 0; c < x.deviceIds.Count; c++)
                        {
                            AjouteDebug("moveScheduleLevel doit réassigner device id=" + x.deviceIds[c] + " name=" + x.deviceNames[c] + " level=" + x.deviceLevelIds[c]);
                        }

                        // One connection is opened for all the devices and is stopped after the
                        // loop only if it came up.
                        everyWhereConnection ec = configureEVW(v, true);

                        for (int c = 0; c < x.deviceIds.Count; c++)
                        {
                            int did = x.deviceIds[c];
                            int lid = x.deviceLevelIds[c];

                            string name = v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, lid);

                            AjouteDebug("moveScheduleLevel doit réassigner device id=" + x.deviceIds[c] + " name=" + x.deviceNames[c] + " schedule level=" + name);
                            string err = "";
                            // The new name is saved for each device even when the connection
                            // failed; only the push to the device depends on ec.status.
                            v.myTELREVEXHelper.saveComputerScheduleLevel(did, lid, name, ref err);
                            if (ec.status)
                            {
                                List<int> ids2 = new List<int>();
                                ids2.Add(did);
                                // The device command string is built as "1!<myNumID>!059¤<name>$"
                                // and sent to that one device id.
                                string s = "1" + "!" + ec.myNumID.ToString() + "!" + "059" + "¤" + name + "$";
                                ec.oserviceEVW.sendCommandPPCDebut1(ids2.ToArray(), s, ec.myNumID);
                            }
                        }

                        // Closes the session opened by configureEVW once every device has been
                        // handled.
                        if (ec.status) ec.oserviceEVW.StopSession1(ec.myNumID);
                    }
                }

                // Log type 40 records schedule-level moves, with the old and new full names in
                // Param1.
                logs ll = new logs();
                ll.dt = DateTime.Now;
                ll.idElt = sl.compteur;
                ll.idUser = v.telrevexUser.Compteur;
                ll.type = 40;
                ll.Param1 = "move schedule level from " + beforeMove + " to " + sl.fullName;
                v.myTELREVEXHelper.TELREVEX.telrevexEVW.sauveLogs(ll, ll.idUser);

                // The same parameter object is returned, so the caller gets back its own var
                // values with the status in command1.
                telrevexParams.command1 = "OK";
                return telrevexParams;

            }

            catch (Exception ex) {
                AjouteDebug("moveScheduleLevel Exception error:" + ex.Message.ToString());
            }

            // Reached after an exception; a null result tells the caller the move failed without a
            // message for the user.
            return null;

        }
        /// <summary>
        /// Looks for the licence name in command1 among the licence items of every schedule level
        /// visible to the session user. On the first level that holds it, the user is saved with
        /// that level as everyWhereLimitedUserSL and turned into a limited user whose starting
        /// level is that level. Errors are returned in command1, and null is returned only after an
        /// exception.
        /// </summary>
        private TELREVEXAwesomiumParams verifyLicence(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                string lib = telrevexParams.command1;
                int start = v.telrevexUser.startingLevel;


                AjouteDebug("verifyLicence:" + lib + " level=" + start);


                // With no visible schedule levels there is nothing to match, so an error is
                // returned at once.
                Dictionary<int, ScheduleLevels> dsl = v.myTELREVEXHelper.getScheduleLevels(v.telrevexUser, true);
                if (dsl == null || dsl.Count == 0)
                {
                    AjouteDebug("verifyLicence Error: no schedule Level");
                    telrevexParams.command1 = "Error: no schedule Level";
                    return telrevexParams;
                }

                int nb = 0;
                int nb2 = 0;
                TELREVEXLicence telrevexMyLicence = new TELREVEXLicence();
                // nb counts the levels scanned and nb2 counts those that hold any licence items;
                // both appear only in the failure log.
                foreach (int key in dsl.Keys)
                {
                    ScheduleLevels s = dsl[key];
                    s.putArgument();

                    nb++;

                    // The same licence object is reused on every pass, and ldi is replaced with
                    // the current level's items each time.
                    telrevexMyLicence.level = start;
                    telrevexMyLicence.ldi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXLicenceItemList(s.compteur);
                    if (telrevexMyLicence.ldi != null && telrevexMyLicence.ldi.Count > 0)
                    {
                        nb2++;
                        //search if licence is not in the list
                        string lib2 = convertToLicenceWithMinus(lib);
                        // Each licence item is compared with the name as typed and with its form
                        // from convertToLicenceWithMinus, so either spelling matches.
                        for (int c = 0; c < telrevexMyLicence.ldi.Count; c++)
                        {
                            TELREVEXLicenceItem l = telrevexMyLicence.ldi[c];
                            l.putArgument();
                            // The first match wins; later levels and items are not examined.
                            if (l.name == lib || l.name == lib2)
                            {
                                AjouteDebug("verifyLicence succeeded for " + s.fullName + " level=" + s.compteur + " count=" + l.nbreDiffs);

                                // Set before faitArgument and the update, so this field is part of
                                // what gets saved.
                                v.telrevexUser.everyWhereLimitedUserSL = s.compteur; //so userLimitedUser can see this SL  ("or" user rights)

                                //poke in database
                                v.telrevexUser.faitArgument();
                                // cannotSaveRights is cleared only for the length of the update
                                // call and set again straight after.
                                v.telrevexUser.cannotSaveRights = false;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXUserUpdate(v.telrevexUser);
                                v.telrevexUser.cannotSaveRights = true;


                                // These fields change after the update call, on the session's user
                                // object held in the view bag.
                                v.telrevexUser.everyWhereLimitedUser = true;

                                v.telrevexUser.everyWhereLimitedUserLevel = s.compteur;
                                // Sets bit 2 of webAccessRights on the session user.
                                v.telrevexUser.webAccessRights = v.myTELREVEXHelper.setValueFromBit(v.telrevexUser.webAccessRights, 2, true);

                                v.telrevexUser.everywhereUserType = 1;
                                v.telrevexUser.startingLevel = s.compteur;
                                telrevexParams.command1 = "OK";
                                return telrevexParams;
                            }
                        }
                    }
                }
                // Reached when no level holds a matching licence item; the two counts help tell no
                // licence data apart from a wrong name.
                AjouteDebug("verifyLicence Error: licence not found slCount=" + nb + " liCount=" + nb2);
                telrevexParams.command1 = "Error: licence not found";
                return telrevexParams;
            }

            catch (Exception ex) { AjouteDebug("verifyLicence Exception error:" + ex.Message.ToString()); }
            // Only an exception leads here; handled failures return the parameters with an error
            // in command1.
            return null;
        }
        /// <summary>
        /// Moves the playlist or media folder var1 under var2 after checking that the user can
        /// reach both by their full media paths. Returns "OK" or "Message" in command1, and null
        /// for every other failure. The move itself is done by changeLevelDirectoryTELREVEX and is
        /// then logged with type 41.
        /// </summary>
        private TELREVEXAwesomiumParams movePlaylist(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                int playlistId = telrevexParams.var1;
                int destParentId = telrevexParams.var2;

                AjouteDebug("movePlaylist: playlistId=" + playlistId + "  destParentId=" + destParentId);
                // Zero ids and a move onto itself are refused before any lookup.
                if (playlistId == 0 || destParentId == 0) return null;
                if (playlistId == destParentId) return null;

                // Full paths are taken with their trailing backslash removed, both for the access
                // check and for the log text.
                string sourceDir = getFullMediaItemName1(v, playlistId);
                sourceDir = sourceDir.TrimEnd('\\');
                string sourceDir2 = sourceDir;

                // A null result from verifyIfUserCanAccessMedia means no access; 5 is the same
                // media type value passed to changeLevelDirectoryTELREVEX.
                if (verifyIfUserCanAccessMedia(v, sourceDir, 5, false, null, false) == null)
                {
                    AjouteDebug("movePlaylist: " + playlistId + "  not authorized");
                    return null;
                }

                string destDir = getFullMediaItemName1(v, destParentId);
                destDir = destDir.TrimEnd('\\');
                if (verifyIfUserCanAccessMedia(v, destDir, 5, false, null, false) == null)
                {
                    AjouteDebug("movePlaylist: " + destParentId + "  not authorized");
                    return null;
                }

                // Both items must exist, since the cycle check and the same-parent test read their
                // level fields.
                MediaItems mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, playlistId);
                if (mi == null)
                {
                    AjouteDebug("movePlaylist: cannot get mi for " + playlistId);
                    return null;
                }

                MediaItems mi2 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, destParentId);
                if (mi2 == null)
                {
                    AjouteDebug("movePlaylist: cannot get mi2 for " + destParentId);
                    return null;
                }

                // Moving an item under its current parent would change nothing, so it is refused.
                if (mi.level == destParentId)
                {
                    AjouteDebug("movePlaylist: same parent!");
                    return null;
                }

                //verify if the parentId is not one of the children of the sheduleLevelId
                int nbloop = 0;
                // Walks up from the destination for at most 20 steps; meeting the moved playlist
                // there would put it inside its own subtree. A missing item ends the walk and the
                // move goes ahead.
                int id2 = destParentId;
                while (id2 != 0 && nbloop < 20)
                {
                    if (id2 == playlistId)
                    {
                        telrevexParams.command1 = "Message";
                        AjouteDebug("movePlaylist Vous ne pouvez pas déplacer votre niveau dans un sous niveau de ce même niveau de Playlist!");

                        if (telrevexParams.var3 == 0) telrevexParams.command2 = "movePlaylist Vous ne pouvez pas déplacer votre niveau dans un sous niveau de ce même niveau de Playlist!";
                        else telrevexParams.command2 = "You cannot move the selected level inside a children of this one.";

                        return telrevexParams;
                    }

                    mi2 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, id2);
                    if (mi2 == null) break;

                    id2 = mi2.level;
                    nbloop++;
                }

                AjouteDebug("movePlaylist OK!");
                // The destination id comes first and the moved id second.
                changeLevelDirectoryTELREVEX(destParentId, playlistId, 5, false);

                // Log type 41 records playlist moves, with the source and destination paths.
                logs ll = new logs();
                ll.dt = DateTime.Now;
                ll.idElt = mi.compteur;
                ll.idUser = v.telrevexUser.Compteur;
                ll.type = 41;
                ll.Param1 = "move playlist from " + sourceDir2 + " to " + destDir;
                v.myTELREVEXHelper.TELREVEX.telrevexEVW.sauveLogs(ll, ll.idUser);


                telrevexParams.command1 = "OK";
                return telrevexParams;



            }
            catch (Exception ex) { AjouteDebug("movePlaylist Exception error:" + ex.Message.ToString()); }

            return null;


        }
        /// <summary>
        /// Re-parents user var1 under user var2 by setting its Admin field. Only a master
        /// administrator may do this, and only when both users pass verifieSiUserEstAccessible.
        /// Returns "OK" in command1, or null when any check fails or the parent would not change.
        /// </summary>
        private TELREVEXAwesomiumParams changeUserParents(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                int user1 = telrevexParams.var1;
                int parent = telrevexParams.var2;

                // Negative ids and a user set as its own parent are refused at once.
                if (user1 < 0 || parent < 0 || user1 == parent) return null;

                if (v.telrevexUser == null) return null;
                // Right 41 marks a master administrator; without it no user can be re-parented.
                if (v.telrevexUser.R.rights[41] == 0) return null;   //not admin master user

                TELREVEXUser u = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(user1);
                if (u == null)
                {
                    AjouteDebug("changeUserParents cannot get BraraLin user for id=" + user1);
                    return null;
                }

                //verify if the user is an admin user.
                if (!verifieSiUserEstAccessible(v, u)) return null;

                // If the user already has this parent there is nothing to write, and null is
                // returned just as for a refusal.
                if (u.Admin == parent) return null;     //useless

                TELREVEXUser admin = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(parent);
                if (admin == null)
                {
                    AjouteDebug("changeUserParents cannot get BraraLin admin for id=" + parent);
                    return null;
                }

                if (!verifieSiUserEstAccessible(v, admin)) return null;

                //verify if the parent chain is not a child of the user
                int nbloop = 0;
                // The walk starts at the new parent's own parent, since parent equal to user1 was
                // refused earlier. It follows Admin links for at most 20 steps and refuses the
                // change if user1 turns up, which would create a loop; for example, if 9 is under
                // 4 and 4 is under 1, making 1 a child of 9 is refused.
                int newAdmin = admin.Admin;
                while (newAdmin != 0 && nbloop < 20)
                {
                    TELREVEXUser u2 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(newAdmin);
                    if (u2 != null)
                    {
                        if (u2.Compteur == user1)
                        {
                            AjouteDebug("changeUserParents admin is a children of user to move: not OK!");
                            return null;
                        }
                        newAdmin = u2.Admin;
                    }
                    else newAdmin = 0;

                    nbloop++;
                }

                // putArgument runs before the fields change and faitArgument runs after them,
                // ahead of the update, the same order as in confirmUser.
                u.putArgument();
                u.Admin = parent;
                u.lastModified = DateTime.Now;
                u.faitArgument();
                v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXUserUpdate(u);

                AjouteDebug("changeUserParents of for change");
                telrevexParams.command1 = "OK";
                return telrevexParams;

            }
            catch (Exception ex)
            {
                AjouteDebug("changeUserParents Exception error:" + ex.Message.ToString());
            }

            return null;
        }


        /// <summary>
        /// Returns 1 if an existing user in scope already has this name or email, and 0 if none
        /// does. It returns -1 when there is no session, when the company has no users, or on an
        /// exception. With admin set, the scope is that admin's direct users; with admin 0, it is
        /// users whose userType is 0.
        /// </summary>
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpGet]
        public int validateUserNewName(string name, string email, int admin = 0)
        {
            myViewBag v = getViewBag(true);
            if (v == null) return -1;

            try
            {
                //controls
                List<TELREVEXUser> uul = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID);

                // A null or empty user list falls through to -1, not 0.
                if (uul != null && uul.Count > 0)
                {
                    for (int c = 0; c < uul.Count; c++)
                    {
                        bool f = true;
                        // With an admin id only users whose Admin matches are compared; without
                        // one, users with any userType other than 0 are skipped.
                        if (admin != 0)
                        {
                            if (uul[c].Admin != admin) f = false;
                        }
                        else
                        {
                            if (uul[c].userType != 0)   //administrators and temporary user
                            {
                                f = false;
                            }
                        }
                        if (f)
                        {
                            // A match on either the name or the email is enough to report a clash.
                            if (uul[c].Name == name || uul[c].email == email)
                            {
                                return 1;
                            }
                        }
                    }

                    // The whole list was scanned without a clash.
                    return 0;
                }
            }
            catch (Exception ex) { AjouteDebug("setUserRights Exception error:" + ex.Message.ToString()); }
            return -1;
        }


        /// <summary>
        /// Returns true if adminId appears anywhere in the Admin chain above userId, within 20
        /// steps. For example, if user 7 has Admin 5 and user 5 has Admin 3, checking 7 against 3
        /// finds it on the second step. Id 0, a missing user or a break in the chain returns false.
        /// </summary>
        private bool findIfUserIsAUserOfAdmin(myViewBag v, int userId, int adminId)
        {
            AjouteDebug("findIfUserIsAUserOfAdmin userId=" + userId + " adminId=" + adminId);
            if (userId == 0 || adminId == 0) return false;
            TELREVEXUser u = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(userId);
            if (u == null)
            {
                AjouteDebug("findIfUserIsAUserOfAdmin admin is null");
                return false;
            }

            int k = 0;
            int masterId = u.Admin;
            AjouteDebug("findIfUserIsAUserOfAdmin idMaster0=" + masterId);
            // The step limit stops the walk on long chains or looping Admin links.
            while (masterId != 0 && k < 20)
            {
                k++;
                AjouteDebug("findIfUserIsAUserOfAdmin idMaster=" + masterId);
                if (masterId == adminId)
                {
                    AjouteDebug("findIfUserIsAUserOfAdmin found");
                    return true;
                }
                // Loads the next ancestor; a missing record means the chain is broken and the
                // answer is false.
                u = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(masterId);
                if (u == null)
                {
                    AjouteDebug("findIfUserIsAUserOfAdmin return 1");
                    return false;
                }

                masterId = u.Admin;
            }

            AjouteDebug("findIfUserIsAUserOfAdmin return 2");
            return false;

        }

        //add new user to everyWhereConsole app
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpPost]
        public async Task<IEnumerable<userRights>> addNewUserS(TELREVEXAwesomiumParams telrevexParams)
        {
            // Hands the request to addNewUser0 and returns its result; a null body or an exception
            // returns null.
            if (telrevexParams == null) return null;

            try
            {
                return await addNewUser0(telrevexParams);
            }
            catch (Exception ex) { AjouteDebug("addNewUserS Exception error:" + ex.Message.ToString()); }

            return null;
        }


        /// <summary>
        /// Confirms a user created by the session administrator. Only com 1 is handled; any other
        /// value falls through to null. The administrator id in var1 must be the session user, and
        /// the user in var2 must sit under that administrator. A type-1 user must give the right
        /// SMS or stored code and then becomes type 2; a user already of type 2 just has its rights
        /// returned.
        /// </summary>
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpPost]
        public IEnumerable<userRights> confirmUser(TELREVEXAwesomiumParams telrevexParams)
        {
            if (telrevexParams == null) return null;

            try
            {
                // key is read before command1 is trimmed, so the SMS check and the stored-code
                // check below use the value as it was sent.
                string key = telrevexParams.command1;

                if (telrevexParams.command1 != null && telrevexParams.command1 != "") telrevexParams.command1 = telrevexParams.command1.Trim();
                int id = telrevexParams.var1;
                int userId = telrevexParams.var2;

                // Missing input returns an error entry, while the session failures below return
                // null.
                if (key == null || key == "" || id == 0 || userId == 0)
                {
                    AjouteDebug("confirmUser error1");
                    return returnError("error 1");
                }



                myViewBag v = getViewBag(true);
                if (v == null)
                {
                    AjouteDebug("confirmUser error2");
                    return null;
                }

                // var1 must be the caller's own id, so the ancestry check that follows is always
                // made against the logged-in administrator.
                if (id != v.telrevexUser.Compteur)
                {
                    AjouteDebug("confirmUser error3");
                    return null;
                }

                // com 1 is the only operation handled here.
                if (telrevexParams.com == 1)     //confirm userType
                {
                    AjouteDebug("confirmUser userId=" + userId);
                    // Walks up from userId through its Admin chain looking for the caller's id.
                    if (!findIfUserIsAUserOfAdmin(v, userId, id))
                    {
                        AjouteDebug("confirmUser error7");
                        return returnError("error 1");
                    }
                    TELREVEXUser u = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(userId);
                    if (u == null)
                    {
                        AjouteDebug("confirmUser error8");
                        return returnError("user not found");
                    }

                    u.putArgument();
                    // Only type 1, still waiting for confirmation, and type 2, already confirmed,
                    // can be confirmed.
                    if (u.userType != 1 && u.userType != 2)
                    {
                        AjouteDebug("confirmUser error9 u.userType=" + u.userType);
                        return returnError("error 2");
                    }

                    if (u.userType == 1)
                    {
                        AjouteDebug("confirmUser mode=" + (u.googleAutenticatorTemp == "SMS" ? "SMS" : "code"));


                        // A googleAutenticatorTemp of "SMS" means the code was sent by SMS and is
                        // checked by the OTP service; any other value is the expected code itself.
                        if (u.googleAutenticatorTemp == "SMS")
                        {
                            string rep = Control_SMS_Code_by_phone_number(u.phone, key);
                            AjouteDebug("confirmUser SMS res=" + rep);
                            if (rep == "")
                            {
                                AjouteDebug("confirmUser error11");
                                return returnError("error 3");
                            }
                            if (!rep.Contains("success"))
                            {
                                AjouteDebug("confirmUser not the good number res=" + rep + " for " + u.phone);
                                return returnError("not the good number");
                            }
                        }
                        else
                        {
                            // Checks the stored code: the key must equal the saved value exactly.
                            if (key == null || key == "" || u.googleAutenticatorTemp != key)
                            {
                                AjouteDebug("confirmUser not the good number 2");
                                return returnError("not the good number 2");
                            }
                        }

                        // Clearing the stored code and setting type 2 make confirmation one-time:
                        // later calls skip verification and just return the rights.
                        u.googleAutenticatorTemp = "";
                        u.userType = 2;
                        u.lastModified = DateTime.Now;
                        u.faitArgument();
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXUserUpdate(u);
                    }

                    // The confirmed user's rights come back as a one-element list, the same shape
                    // as returnError.
                    userRights uu = getUserRightsOne(userId, true);
                    if (uu == null)
                    {
                        AjouteDebug("confirmUser error10 cannot get user");
                        return returnError("cannot get user");
                    }

                    List<userRights> ll = new List<userRights>();
                    ll.Add(uu);

                    AjouteDebug("confirmUser:" + SerializeObject(ll));

                    return ll;
                }
            }
            catch (Exception ex) { AjouteDebug("confirmUser Exception error:" + ex.Message.ToString()); }

            // Reached when com is not 1 or after an exception.
            return null;
        }

        //phone number verification:
        private static bool IsPhoneNbr(string number)
        {
            // The pattern is the motif field; null input returns false and is never matched.
            if (number != null) return Regex.IsMatch(number, motif);
            else
                return false;
        }

        /// <summary>
        /// Asks the external OTP service to send a confirmation code by SMS to the given number.
        /// Returns true once any response body has been read, and false when the request or the
        /// response throws, for example on an HTTP error status.
        /// </summary>
        private bool Generate_code_SMS(string phone_number)
        {
            bool res = false;
            try
            {
                string URI = "https://api.octopush.com/v1/public/service/otp/generate";
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(URI);
                request.Method = "POST";
                request.ContentType = "application/json";

                // Définir les en-têtes
                request.Headers["api-login"] = "sms-account@mail.example";
                request.Headers["api-key"] = "YOUR_OCTOPUSH_API_KEY";

                // Données JSON
                string jsonData = "{\"phone_number\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(phone_number) + "\",\"text\":\"voici votre code de confirmation : \",\"sender\":\"BRARALIN\"}";

                // Envoi de la requête
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    // The request body is written and closed before GetResponse so the POST is
                    // complete when it is sent.
                    streamWriter.Write(jsonData);
                }

                // Lecture de la réponse
                var response = (System.Net.HttpWebResponse)request.GetResponse();
                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    // Affichage de la réponse
                    AjouteDebug("Generate_code_SMS received:" + result);
                    // The response body is only logged, not parsed, so reaching this line is all
                    // that counts as success.
                    res = true;
                }

            }
            catch (Exception ex) { AjouteDebug("Generate_code_SMS Exception error:" + ex.Message.ToString()); }
            // false here means the request or response raised an exception.
            return res;
        }
        /// <summary>
        /// Sends the code and phone number to the OTP service for checking and returns the raw
        /// response body, or "" when the call throws. confirmUser treats "" as a failed call and
        /// needs the word "success" in the body to accept the code.
        /// </summary>
        private String Control_SMS_Code_by_phone_number(String phone_number, String code)
        {
            String res = "";
            try
            {
                string URI = "https://api.octopush.com/v1/public/service/otp/validate";
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(URI);
                // Validation uses PUT, while code generation uses POST.
                request.Method = "PUT";
                request.ContentType = "application/json";

                // Définir les en-têtes
                request.Headers["api-login"] = "sms-account@mail.example";
                request.Headers["api-key"] = "YOUR_OCTOPUSH_API_KEY";

                // Données JSON
                string jsonData = "{\"code\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(code) + "\",\"phone_number\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(phone_number) + "\"}";

                // Envoi de la requête
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(jsonData);
                }

                // Lecture de la réponse
                var response = (System.Net.HttpWebResponse)request.GetResponse();
                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {
                    // The whole body is returned as it came; no JSON is parsed here.
                    res = streamReader.ReadToEnd();
                    // Affichage de la réponse
                    AjouteDebug("Control_SMS_Code_by_phone_number receive:" + res);
                }

            }
            catch (Exception ex) { AjouteDebug("Control_SMS_Code_by_phone_number Exception error:" + ex.Message.ToString()); }
            // Stays "" unless a response body was read.
            return res;
        }
        /// <summary>
        /// Wraps an error message in a one-element userRights list, so callers get the same shape
        /// on failure as on success and must read the error field to tell them apart.
        /// </summary>
        private IEnumerable<userRights> returnError(string error)
        {
            userRights u = new userRights();
            u.error = error;

            List<userRights> l = new List<userRights>();
            l.Add(u);

            return l;
        }
    }
}
//*************************************************************************************//
//***************************** End of EVERYWHERECONSOLE API Controllers **************************//
//*************************************************************************************//
