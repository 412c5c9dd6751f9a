/*
 * Builds the rights object sent to the web client for one user. It decodes bit flags and packed
 * fields from the user record, turns start-level ids into names, and fills unset settings and
 * media folders from the user's chain of Admin parents. It then adds booking options from the
 * viewbag's booking element. getUserRights2 gets the rights through getUserRightsOne, which needs
 * a viewbag from getViewBag, then serializes them, encrypts them with a fixed iv and key and
 * returns Base64 text. searchIfParentIsLegal climbs a media item's parent chain looking for one
 * flag bit. Errors are caught and logged with AjouteDebug, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Http;
using System.Web.Security;


using System.Net.Http;


using System.Drawing.Drawing2D;
using System.Security.Cryptography;

using System.Net.Http.Headers;

using System.Text;


using System.Xml.Serialization;
using QRCoder;
using Newtonsoft.Json;
using System.Runtime.Serialization.Json;
using Microsoft.SharePoint.Client;
using Google;
using Newtonsoft.Json.Linq;


using DorvoMex.Models;
using System.Xml.XPath;


namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Fills r from user u and viewbag v, then returns the same r. Most flags here are only
        /// ever set to true, so a flag already true on the incoming r stays true. The exceptions
        /// are emergencyMessageCanUse, bookingAuthorizeChanges and the booking fields, which are
        /// assigned directly. If any step throws, the outer catch logs the error and r comes back
        /// partly filled: everything set before the failing step is kept, and nothing after it is
        /// applied.
        /// </summary>
        private userRights completeUserRights(myViewBag v, userRights r, TELREVEXUser u)
        {
            try
            {
                bool b;
                // Bit 1 of webAccessRights turns on two buttons together, the database button and
                // the media library button.
                b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 1);       // databaseButton
                if (b)
                {
                    r.databaseButton = true;
                    r.mediaLibraryButton = true;
                }
                b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 2);       // everywhereButton
                if (b)
                {
                    r.everyWhereButton = true;
                }
                b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 24);       // scheduleAdvancedMode
                if (b)
                {
                    r.scheduleAdvancedMode = true;
                }
                b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 3);       // bookingButton
                if (b)
                {
                    r.bookingButton = true;
                }
                b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 4);       // user management
                if (b)
                {
                    r.userManagement = true;
                }


                // These two values are fixed here rather than read from the user.
                // scheduleTabVisibility is therefore true before the owner check further down sets
                // it again.
                r.userManagementUserType = 0;

                r.scheduleTabVisibility = true;

                // This bit is read from the viewbag's telrevexUser rather than from u, so when u
                // is a different user the 15-minute booking flag follows the viewbag user.
                b = v.myTELREVEXHelper.getBitFromValue(v.telrevexUser.webAccessRights, 17);
                if (b)
                {
                    r.booking15mn = true;
                }





                // webAccessval1 packs three 4-bit fields. Example: webAccessval1 = 0x215 gives
                // databaseUserType 5 (low nibble), bookingUserType 1 from the 0xF0 nibble, and
                // databaseUserLevel 2 from the 0xF00 nibble.
                r.databaseUserType = (u.webAccessval1 & 15);
                // Type 5 leaves mediaLibraryCanUse untouched at this point, but bit 20 below can
                // still turn it on.
                if( r.databaseUserType == 5) // read only
                {

                }
                else
                {
                    r.mediaLibraryCanUse = true;
                }
                r.databaseUserLevel = (u.webAccessval1 & 0xF00)/0x100; // 256

                b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 19);       // emergency messages
                if (b)
                {
                    r.emergencyMessageCanUse = true;
                }
                b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 20);       // medias
                if (b)
                {
                    r.mediaLibraryCanUse = true;
                }
                b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 21);       // mediasReadOnly
                if (b)
                {
                    r.mediaLibraryReadOnly = true;
                }
                b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 22);       // emergencyMessageLimited
                if (b)
                {
                    r.emergencyMessageLimited = true;
                }
                // userTypes
                r.bookingUserType = (u.webAccessval1 & 0xF0)/0x10; //16

                // The booking user type from the 0xF0 nibble is used below: type 1 changes the
                // booking solution type, and types above 2 lose the right to make changes.
                r.userType = u.userType;

                // starting levels

                r.databaseStartLevel = getFullMediaItemName1(v, u.startingLevelDatabase, "");

                r.mediasStartLevel = getFullMediaItemName1(v, u.startingLevelVideos,"");
                r.databaseStartLevelId = u.startingLevelDatabase;
                r.mediasStartLevelId = u.startingLevelVideos;
                r.modelStartLevelId = u.startingLevelMD;
                // The model start name is resolved only for a non-zero id. The attached-levels
                // loop further down reuses this name when one of its ids equals startingLevelMD.
                if (u.startingLevelMD != 0) r.modelStartLevel = getFullMediaItemName1(v, u.startingLevelMD, "");
                // first secndary MD level
                int ind=0, ind2= 525, val1;
                // ind takes the values 0, 2 and 4, so slots 525, 527 and 529 are checked. The
                // first non-zero slot becomes the secondary model level, and the loop stops there.
                for (ind = 0; ind < 5; ind = ind + 2)
                {
                    val1 = u.R.rights[ind2 + ind];
                    if (val1 != 0)
                    {
                        r.modelStartLevelId2 = val1;
                        break;
                    }
                }
                r.designStartLevelId = u.startingLevelDesigns;// designStartLevel;
                r.groupStartLevelId = u.startingLevelGroups;// groupStartLevel;
                r.commandStartLevelId = u.startingLevelCommands;//commandStartLevel;
                r.scheduleLevelId = u.startingLevel;
                // first secndary schedulelevel
                ind = 0; ind2 = 460;
                // Here ind runs 0, 2, 4, 6, 8, which checks slots 460 to 468 in steps of two. The
                // first non-zero slot becomes the secondary schedule level, and its name comes
                // from the first row the SQL lookup returns. If no row comes back, the name stays
                // unset.
                for (ind = 0; ind < 10; ind = ind + 2)
                {
                    val1 = u.R.rights[ind2 + ind];
                    if (val1 != 0)
                    {
                        r.scheduleLevelId2 = val1;
                        // fill name
                        List<TELREVEXScheduler.sources.ScheduleLevels> lt = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, r.scheduleLevelId2, 0, "");
                        if (lt != null && lt.Count > 0)
                        {
                            r.scheduleLevelName2 = lt[0].name;
                        }

                        break;
                    }
                }

                // A primary schedule level of 0 skips the lookup. Otherwise the name is taken from
                // the first row returned, and stays unset if there is none.
                if (r.scheduleLevelId != 0)
                {
                    List<TELREVEXScheduler.sources.ScheduleLevels> lt = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, r.scheduleLevelId, 0, "");
                    if (lt != null && lt.Count > 0)
                    {
                        r.scheduleLevelName = lt[0].name;
                    }
                }
                // winprops rights
                b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 15);
                // Either bit 15 or bit 23 grants multicast database editing; both checks set the
                // same flag.
                if (b)
                {
                    r.usercanEditMulitcastDatabase = true;
                }
                b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 23);
                if (b)
                {
                    r.usercanEditMulitcastDatabase = true;
                }
                b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 25);
                if (b)
                {
                    r.userNotShownInStats = true;
                }
                b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 26);
                if (b)
                {
                    r.userNoRedMessage = true;
                }
                b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 27);
                if (b)
                {
                    r.userShowNewRecord = true;
                }
                b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 28);
                if (b)
                {
                    // Public access needs two things at once: bit 28 set and u.R.rights[41] equal
                    // to 0. If slot 41 is non-zero, bit 28 has no effect.
                    if (u.R.rights[41] == 0)
                    {
                        r.publicAccess = true;
                    }
                }
                b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights, 29);
                if (b)
                {
                    r.bookingDoNotSendMail = true;
                }
                b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 1);
                if (b)
                {
                    r.verifyMediasFormat = true;
                }



                b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 2);       // lock schedule
                if (b)
                {
                    r.scheduleUserCanLock = true;
                }

                b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 3);
                if (b)
                {
                    r.userNotMoveOfficeLocation = true;
                }

                b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 4);
                if (b)
                {
                    r.useBetaVersion = true;
                }
                // The second copy is assigned right after the flag is read, so both fields carry
                // the same value.
                r.useBetaVersion2 = r.useBetaVersion;
                b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 5);
                if (b)
                {
                    r.bugReport = true;
                }
                r.bugReport2 = r.bugReport;
                b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 6);
                if (b)
                {
                    r.userNeedToChangePassword = true;
                }
                b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 7);
                if (b)
                {
                    r.demandsAdmin = true;
                }
                b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 8);
                if (b)
                {
                    r.demandsCanAssign = true;
                }
                b = v.myTELREVEXHelper.getBitFromValue(u.webAccessRights2, 9);
                if (b)
                {
                    r.deviceRegistrationCanAssign = true;
                }
                // Logs both demand flags so they can be checked in the debug output.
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


                // When u is the viewbag's own user and that user has Admin 0, the schedule is
                // forced into advanced mode. Admin 0 is the same value that ends the parent walk
                // below.
                if (u.Compteur == v.telrevexUser.Compteur && v.telrevexUser.Admin == 0)
                {
                    r.scheduleAdvancedMode = true;
                    r.scheduleTabVisibility = true;
                }


                r.fontFile = u.webAccessS4;


                // get admin

                int adminfollow = u.Admin;

                // The inherited folder ids start from u's own ids. The parent walk below then
                // passes each ancestor's inherited ids to ajouteAuthorizeMediasDirectoryIdHerited
                // for u.
                u.authorizeMediasDirectoryId1Herited = u.authorizeMediasDirectoryId1;
                u.authorizeMediasDirectoryId2Herited = u.authorizeMediasDirectoryId2;
                u.authorizeMediasDirectoryId3Herited = u.authorizeMediasDirectoryId3;

                if (adminfollow != 0)
                {
                    int ancestorCount = 0;
                    // The walk follows Admin ids from parent to parent and stops at Admin 0, at an
                    // id with no matching user, or after 20 steps. The step limit also stops a
                    // loop of users who name each other as Admin.
                    while (adminfollow != 0 && ancestorCount < 20)
                    {
                        ancestorCount++;
                        TELREVEXUser theUserAdmin = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(adminfollow);
                        if (theUserAdmin != null)
                        {
                            // putArgument is called on the loaded ancestor before any of its
                            // fields are read.
                            theUserAdmin.putArgument();
                            // Keywords, emergency database and font are inherited only while u's
                            // value is still empty. The nearest ancestor with a non-empty value
                            // therefore wins, and more distant ancestors cannot override it.
                            if (r.databaseKeywords == "" && theUserAdmin.webAccessS6 != "")
                            {
                                r.databaseKeywords = theUserAdmin.webAccessS6;
                            }
                            // The emergency database is inherited only for users who already hold
                            // the emergency-message right. The name and the id are copied together
                            // so they stay paired.
                            if (r.emergencyMessageCanUse)
                            {
                                if (r.databaseEmergency == "" && theUserAdmin.webAccessS7 != "")
                                {
                                    r.databaseEmergency = theUserAdmin.webAccessS7;
                                    r.databaseEmergencyId = theUserAdmin.webAccessS7i;
                                }
                            }

                            if (r.fontFile == "" && theUserAdmin.webAccessS4 != "")
                            {
                                r.fontFile = theUserAdmin.webAccessS4;
                            }
                            // folders herited
                            if (theUserAdmin.authorizeMediasDirectoryId1Herited != 0)
                            {
                                ajouteAuthorizeMediasDirectoryIdHerited(v, u, theUserAdmin.authorizeMediasDirectoryId1Herited);
                            }
                            if (theUserAdmin.authorizeMediasDirectoryId2Herited != 0)
                            {
                                ajouteAuthorizeMediasDirectoryIdHerited(v, u, theUserAdmin.authorizeMediasDirectoryId2Herited);
                            }
                            if (theUserAdmin.authorizeMediasDirectoryId3Herited != 0)
                            {
                                ajouteAuthorizeMediasDirectoryIdHerited(v, u, theUserAdmin.authorizeMediasDirectoryId3Herited);
                            }

                            adminfollow = theUserAdmin.Admin;
                        }
                        else
                        {
                            adminfollow = 0;
                        }
                    }

                 }



                // This check runs after inheritance on purpose, so a value supplied by an ancestor
                // counts. The right is dropped when either the emergency database name or its id
                // is still missing.
                if (r.databaseEmergency == "" || r.databaseEmergencyId==0)
                {
                    r.emergencyMessageCanUse = false;
                }
                // The font setting becomes a full cloud path. An empty value after inheritance
                // falls back to fontface.json in the same folder.
                if (r.fontFile != "")
                {
                    r.fontFile = "TELREVEXCloud:/Medias/misc/webaccessFontFiles/" + r.fontFile;
                }
                else
                {
                    r.fontFile = "TELREVEXCloud:/Medias/misc/webaccessFontFiles/fontface.json";
                }
                // popup to attached

                ind2 = 520;
                // Attached database levels come from slots 520, 522 and 524. Every non-zero slot
                // is added, not just the first, and the list is created only when there is
                // something to add, so it stays null otherwise.
                for (ind = 0; ind < 5; ind = ind + 2)
                {
                    val1 = u.R.rights[ind2 + ind];
                    if (val1 != 0)
                    {
                        if (r.databaseAttachedLevels == null) r.databaseAttachedLevels = new List<int>();
                        r.databaseAttachedLevels.Add(val1);
                    }
                }


                // medias modelisations attached levels
                ind2 = 525;
                // Walks the same slots 525 to 529 used for modelStartLevelId2, but keeps every
                // non-zero id. The names list is filled in step with the ids list, so each index
                // in one matches the same index in the other.
                for (ind = 0; ind < 5; ind = ind + 2)
                {
                    val1 = u.R.rights[ind2 + ind];
                    if (val1 != 0)
                    {
                        if (r.databaseModelsAttachedLevels == null) r.databaseModelsAttachedLevels = new List<int>();
                        r.databaseModelsAttachedLevels.Add(val1);
                        if (r.databaseModelsAttachedLevelsNames == null) r.databaseModelsAttachedLevelsNames = new List <string> ();
                        if (val1 == u.startingLevelMD)
                        {
                            r.databaseModelsAttachedLevelsNames.Add(r.modelStartLevel);
                        }
                        else
                        {
                            string path1 = getFullMediaItemName1(v,val1, "");
                            r.databaseModelsAttachedLevelsNames.Add(path1);
                        }
                    }
                }

                // schedule attached levels
                ind2 = 460;
                // Every non-zero schedule slot from 460 to 468 is collected. The list remains null
                // when all of them are 0.
                for (ind = 0; ind < 10; ind = ind + 2)
                {
                    val1 = u.R.rights[ind2 + ind];
                    if (val1 != 0)
                    {
                        if (r.scheduleAttachedLevels == null) r.scheduleAttachedLevels = new List<int>();
                        r.scheduleAttachedLevels.Add(val1);
                    }
                }

                // medias attached
                ind2 = 480;
                // Attached media levels come from slots 480 to 488, stepping by two, and only
                // non-zero values are kept.
                for (ind = 0; ind < 10; ind = ind + 2)
                {
                    val1 = u.R.rights[ind2 + ind];
                    if (val1 != 0)
                    {
                        if (r.mediasAttachedLevels == null) r.mediasAttachedLevels = new List<int>();
                        r.mediasAttachedLevels.Add(val1);
                    }
                }


                // The booking element is loaded onto the viewbag only once; the flag stops
                // setUserTELREVEXBookingElt from running again on later calls.
                if (!v.setTELREVEXBookingElt)
                {
                    setUserTELREVEXBookingElt(v);
                }
                if (v.telrevexBookingElt!=null)
                {
                    // The solution type is the low 4 bits of Flags2. Example: Flags2 = 0x31 gives
                    // 1, and for a booking user of type 1 it becomes 2.
                    r.bookingSolutionType = v.telrevexBookingElt.Flags2 & 0xF;
                    // if not windows emulation, it is in background solution type
                    if (r.bookingSolutionType == 1 && r.bookingUserType==1) r.bookingSolutionType = 2;
                    r.bookingCanViewRoomDetails = v.myTELREVEXHelper.getBitFromValue(v.telrevexBookingElt.Flags1, 0);
                    r.bookingShowTitle = v.myTELREVEXHelper.getBitFromValue(v.telrevexBookingElt.Flags1, 17);
                    r.bookingShowAuthor = v.myTELREVEXHelper.getBitFromValue(v.telrevexBookingElt.Flags1, 21);

                    r.bookingAuthorizeMeeting = v.myTELREVEXHelper.getBitFromValue(v.telrevexBookingElt.Flags1, 18);
                    r.bookingAuthorizeInstantBooking = v.myTELREVEXHelper.getBitFromValue(v.telrevexBookingElt.Flags1, 19);
                    r.bookingAuthorizeChanges = v.myTELREVEXHelper.getBitFromValue(v.telrevexBookingElt.Flags1, 20);
                    if (r.bookingAuthorizeChanges)
                    {
                        // Permission to change bookings is removed for booking user types above 2,
                        // even when the element's bit 20 allows it.
                        if (r.bookingUserType > 2) r.bookingAuthorizeChanges = false;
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

                }
                // realEstate

                if (v.telrevexUser.webAccessS5 != "" && v.telrevexUser.webAccessval2 != 0)
                {
                    r.realEstate = true;
                    r.realEstateDesignLevelId = v.telrevexUser.webAccessval2;
                }

                // create attached levels ids,names
                r.attachedDatabaseLevelsNames = "";
                r.attachedDatabaseLevelsIds = "";
                 
                ind2 = 520;
                // Builds comma-separated id and name strings from slots 520, 522 and 524 of the
                // viewbag user's rights. An id is added only when its name is non-empty, so the
                // two strings keep the same order and count. Example: levels 12 and 40 with names
                // give "12,40".
                for (ind = 0; ind < 5; ind = ind + 2)            {
                    
                    if (v.telrevexUser.R.rights[ind2 + ind]!=0)
                    {
                        int playlistParent = 0;
                        string playlistdesignName = "";
                        // This inner try keeps a failed name lookup from ending the whole method.
                        // The failing slot is skipped: its name stays empty, so the check below
                        // leaves it out.
                        try
                            {
                            playlistParent = v.telrevexUser.R.rights[ind2 + ind];
                            playlistdesignName = getFullMediaItemName1(v, playlistParent, "");

                        }
                        catch (Exception exc)
                        {
                            AjouteDebug("completeUserRights attached Playlists error" + exc.Message);
                        }
                        if (playlistParent != 0 && playlistdesignName != "")
                        {
                            if (r.attachedDatabaseLevelsIds != "") r.attachedDatabaseLevelsIds += ",";
                            r.attachedDatabaseLevelsIds += playlistParent.ToString();
                            if (r.attachedDatabaseLevelsNames != "") r.attachedDatabaseLevelsNames += ",";
                            r.attachedDatabaseLevelsNames += playlistdesignName;

                        }
                    }
                }
                // specialusertype
                r.specialUserType = u.webAccessval3;
                r.extraParameters = u.param7;
                r.mediasAttachedPictos = u.mediasAttachedPictos;
                r.mediasAttachedGeneral = u.mediasAttachedGeneral;
                if (u.customAppUrl!="")
                {
                    r.customApp = true;
                    r.customAppUrl = u.customAppUrl;
                }
                // emergencyMessageDatabase
                if (r.emergencyMessageCanUse)
                {
                    // Copies the emergency database id onto the viewbag so other methods that read
                    // v.databaseEmergencyId see it. The copy happens only if the right survived
                    // the check above.
                    v.databaseEmergencyId = r.databaseEmergencyId;
                }
            }
            catch (Exception exc)
            {
                AjouteDebug("completeUserRights Exception error:" + exc.Message.ToString());
            }

            return r;
        }
        /// <summary>
        /// Returns the current user's rights as Base64 of the encrypted serialized object, with id
        /// passed through to getUserRightsOne. It returns null when no rights are found or when
        /// encryption returns null.
        /// </summary>
        [Authorize]
        [HttpPost]
        public string getUserRights2(int id = 0)
        {
            userRights r = getUserRightsOne(id,false);
            if (r == null) { 
                AjouteDebug("getUserRights2 return null");
                return null; }
            string s = SerializeObject(r);
                // Crypter

                byte[] iv = Encoding.UTF8.GetBytes("YOUR_16_BYTE_IV_");
                byte[] key = Encoding.UTF8.GetBytes("YOUR_16_BYTE_KEY");


                byte[] bytesEncrypted = EncryptStringToBytes(s, iv, key);
                if (bytesEncrypted == null) return null;
                s = Convert.ToBase64String(bytesEncrypted);
                return s;

        }
        /// <summary>
        /// Gets the viewbag with getViewBag(true) and hands the work to getUserRightsOne1. Without
        /// a viewbag it logs the problem and returns null, which getUserRights2 passes on to its
        /// caller.
        /// </summary>
        private userRights getUserRightsOne(int id = 0, bool force=false)
        {
            myViewBag v = getViewBag(true);
            if (v == null)
            {
                AjouteDebug("getUserRightsOne no viewbag");
                return null;
            }
            return getUserRightsOne1(v, id,force);
        }

        /// <summary>
        /// Starts at the given media item and climbs through each parent via its level field. It
        /// returns true as soon as an item has bit 0x8000 (32768) set in var1. An id of 0, a
        /// missing item or an exception all end the climb with false. Example: item 10 has var1 0
        /// and level 7, and item 7 has var1 0x8001, so the result is true.
        /// </summary>
        private bool searchIfParentIsLegal(myViewBag v,int mediasStartLevel)
        {
            try
            {
                if (mediasStartLevel == 0) return false;
                int fpid = mediasStartLevel;
                while (fpid != 0)
                {
                    TELREVEXScheduler.sources.MediaItems theMediaitem2 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, fpid);
                    if (theMediaitem2 != null)
                    {
                        // putArgument is called on the item before var1 and level are read.
                        theMediaitem2.putArgument();
                        if ((theMediaitem2.var1 & 32768) == 32768)
                        {
                            AjouteDebug("searchIfParentIsLegal return true for level=" + theMediaitem2.compteur + " name=" + theMediaitem2.name);
                            return true;
                        } 
                    fpid = theMediaitem2.level;
                    } else
                    {
                        fpid = 0;
                    }
                }   
            }
            catch (Exception exc) { AjouteDebug("searchIfParentIsLegal Exception see error:" + exc.Message.ToString());  }    
            return false;
        }
    }

}
