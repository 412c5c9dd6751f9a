/*
 * Builds the node lists a signed-in user browses in the media, database, template, widget and
 * schedule-group trees, and adds a few related API entry points. getMediasFromUserId1 first picks
 * a root type and a start level from the requested type and the user's rights. It then either
 * lists the roots (id zero or negative) or the direct children of one node, collecting nodes,
 * mostly through addMediaItem, into one list that is sorted before it is returned. The user,
 * company and data-access helper all come from the myViewBag passed in, and the video branch can
 * write extra root IDs into the user's R.rights array in place. createEDesign1 copies a file
 * already stored under the media directory into the templates tree and registers it as a media
 * item, while the remaining public methods are thin authorized endpoints that forward to helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using DorvoMex.Models;
using DorvoMex.Helper;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Returns the nodes for one tree level. type selects the tree and the required right, and
        /// id selects what to list: zero or below lists the roots, and a positive ID lists that
        /// node's children. For type 7, an ID of -2 or below is an encoded schedule group, where
        /// compteur c is sent as -c-2. notBase64 and specialParameter are passed on to
        /// addMediaItem, and archivedFilter only affects the child listing of a non-group node.
        /// </summary>
        private List<TvtAngMediaItem> getMediasFromUserId1(myViewBag v, int id, int type, int notBase64, int specialParameter = 0, QuaviZo.sources.ArchivedFilter archivedFilter = QuaviZo.sources.ArchivedFilter.ExcludeArchived)
        {
            // Stays null until a node is added. Each early return inside the try hands this null
            // straight back, while a normal finish or a caught exception reaches the end of the
            // method, where null becomes an empty list.
            List<TvtAngMediaItem> tmil = null;
            // Any exception in the body is logged by the outer catch, and the nodes gathered so
            // far are still sorted and returned.
            try
            {
                // Without a user nothing is listed; the caller gets an empty list rather than null
                // because control reaches the end of the method.
                if (v.tvtUser != null)
                {
                    int rootType = 0;
                    int serverLevel = 0;
                    bool canAccess = false;
                    // Each case sets rootType, which later picks the extra video roots and the
                    // access check on child listings, and serverLevel, the start-level ID used as
                    // the root. Most cases first require the bitEditor bit in webAccessRights, the
                    // database cases (5, 15, 16, 17, 28) require bitDatabaseView instead, and
                    // cases 6 and 7 check no right. A denied right returns null.
                    switch (type)
                    {
                        // Designs use rootType 0, which matches no case of the rootType switches
                        // further down, so neither the extra video roots nor the child access
                        // check apply. A zero startingLevelDesigns returns null.
                        case 2:
                            canAccess = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, (int)FrmUser2Action.bitEditor);
                            if (canAccess == false)
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + v.tvtUser.email);
                                return tmil;
                            }
                            rootType = 0;
                            serverLevel = v.tvtUser.startingLevelDesigns;
                            if (serverLevel == 0)
                            {
                                return tmil;
                            }
                            break;
                        case 3:
                            canAccess = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, (int)FrmUser2Action.bitEditor);
                            if (canAccess == false)
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + v.tvtUser.email);
                                return tmil;
                            }
                            rootType = 3;
                            // When the user has no startingLevelCommands, the company's root item
                            // for type 3 is looked up instead; the call returns null only if that
                            // is also 0.
                            serverLevel = v.tvtUser.startingLevelCommands;
                            if (serverLevel == 0)
                            {
                                serverLevel = v.myTVTHelper.TVT.tvtEVW.getRootMediaItemIDSQL(v.myTVTHelper.TVT.myCompanyID, 3);
                                if (serverLevel == 0)
                                {
                                    return tmil;
                                }
                            }
                            break;
                        // Templates have no zero check. With startingLevelTemplates at 0, the root
                        // listing adds nothing and an empty list is returned.
                        case 4:
                            canAccess = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, (int)FrmUser2Action.bitEditor);
                            if (canAccess == false)
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + v.tvtUser.email);
                                return tmil;
                            }
                            rootType = 4;
                            serverLevel = v.tvtUser.startingLevelTemplates;
                            break;
                        // These three types share rootType 5 and one start level,
                        // startingLevelDatabase, so they list the same root.
                        case 5:    //dplaylists
                        case 16:    //dmessages
                        case 28:    //dpresentations
                            canAccess = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, (int)FrmUser2Action.bitDatabaseView);
                            if (canAccess == false)
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot access databases for user " + v.tvtUser.email);
                                return tmil;
                            }
                            // Only the low four bits of webAccessval1 are compared with 5. For
                            // example, 21 & 15 = 5 is refused, while 17 & 15 = 1 passes.
                            if ((v.tvtUser.webAccessval1 & 15) == 5) //servers
                            {
                                AjouteDebug("getMediasFromUserId1 cannot access playlist from user=" + v.userEmail);
                                return tmil;
                            }
                            rootType = 5;
                            serverLevel = v.tvtUser.startingLevelDatabase;
                            if (serverLevel == 0)
                            {
                                AjouteDebug("getMediasFromUserId no startingLevelDatabase");
                                return tmil;
                            }
                            break;
                        // This case runs the same right and webAccessval1 checks as the database
                        // cases above. A zero startingLevelMD is allowed here because the root
                        // listing can still add a root taken from the rights slots.
                        case 15:    //dprogrammings
                            canAccess = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, (int)FrmUser2Action.bitDatabaseView);
                            if (canAccess == false)
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot access databases for user " + v.tvtUser.email);
                                return tmil;
                            }
                            if ((v.tvtUser.webAccessval1 & 15) == 5) //servers
                            {
                                AjouteDebug("getMediasFromUserId1 cannot access playlist from user=" + v.userEmail);
                                return tmil;
                            }
                            rootType = 5;
                            serverLevel = v.tvtUser.startingLevelMD;
                            break;
                        case 17:    //dzonings
                            canAccess = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, (int)FrmUser2Action.bitDatabaseView);
                            if (canAccess == false)
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot access databases for user " + v.tvtUser.email);
                                return tmil;
                            }
                            if ((v.tvtUser.webAccessval1 & 15) == 5) //servers
                            {
                                AjouteDebug("getMediasFromUserId1 cannot access playlist from user=" + v.userEmail);
                                return tmil;
                            }
                            rootType = 5;
                            // The start level is the first non-zero value among R.rights[525],
                            // [527] and [529], since i steps 0, 2, 4. For example, slots 0, 900, 0
                            // give 900. With all three slots zero, the call returns null.
                            for (int j = 525, i = 0; i < 5; i += 2)
                            {
                                int startLevel = v.tvtUser.R.rights[j + i];
                                if (startLevel != 0)
                                {
                                    serverLevel = startLevel;
                                    break;
                                }
                            }
                            if (serverLevel == 0)
                            {
                                return tmil;
                            }
                            break;
                        // Case 6 checks no right and allows a zero startingLevelTemplates1b, in
                        // which case no root is added and an empty list comes back.
                        case 6:
                            rootType = 6;
                            serverLevel = v.tvtUser.startingLevelTemplates1b;
                            break;
                        // For groups, serverLevel is later used as a schedule-group ID in the root
                        // listing, not as a media item ID.
                        case 7:
                            rootType = 7;
                            serverLevel = v.tvtUser.startingLevelGroups;
                            if (serverLevel == 0)
                            {
                                AjouteDebug("getMediasFromUserId no startingLevelGroups");
                                return tmil;
                            }
                            break;
                        // Widget types take their root from a fixed folder path resolved by
                        // getIDFromName rather than from a user start level, and the path variant
                        // depends on startingLevelmz compared lower-cased. rootType equals the
                        // type itself, so none of these cases reach the later rootType 1 or 5
                        // handling. No zero check follows, so if getIDFromName gives 0 no root is
                        // added.
                        case 11:
                            canAccess = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, (int)FrmUser2Action.bitEditor);
                            if (canAccess == false)
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + v.tvtUser.email);
                                return tmil;
                            }
                            // Because the comparison is lower-cased, any casing of the stored
                            // value selects the same folder. Values other than the ones tested
                            // fall back to the shared default path.
                            if (v.tvtUser.startingLevelmz.ToLower() == "veldania")
                            {
                                serverLevel = getIDFromName(v, @"designs\veldania\_default\widgets\meteo");
                            }
                            else if (v.tvtUser.startingLevelmz.ToLower() == "obnotec\\ad")
                            {
                                serverLevel = getIDFromName(v, @"designs\obnotec\ad\_default\widgets\meteo");
                            }
                            else
                            {
                                serverLevel = getIDFromName(v, @"designs\_default\widgets\meteo");
                            }
                            rootType = 11;
                            break;
                        // This follows case 11 but has only one alternative path besides the
                        // default.
                        case 12:
                            canAccess = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, (int)FrmUser2Action.bitEditor);
                            if (canAccess == false)
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + v.tvtUser.email);
                                return tmil;
                            }
                            if (v.tvtUser.startingLevelmz.ToLower() == "obnotec\\ad")
                            {
                                serverLevel = getIDFromName(v, @"designs\obnotec\ad\_default\widgets\social");
                            }
                            else
                            {
                                serverLevel = getIDFromName(v, @"designs\_default\widgets\social");
                            }
                            rootType = 12;
                            break;
                        // Only the default path exists for this type, so startingLevelmz is not
                        // consulted.
                        case 14:
                            canAccess = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, (int)FrmUser2Action.bitEditor);
                            if (canAccess == false)
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + v.tvtUser.email);
                                return tmil;
                            }
                            serverLevel = getIDFromName(v, @"designs\_default\widgets\horloges");
                            rootType = 14;
                            break;
                        case 18:
                            canAccess = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, (int)FrmUser2Action.bitEditor);
                            if (canAccess == false)
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + v.tvtUser.email);
                                return tmil;
                            }
                            // Like case 11 but with a single alternative path; any other
                            // startingLevelmz value gets the default folder.
                            if (v.tvtUser.startingLevelmz.ToLower() == "veldania")
                            {
                                serverLevel = getIDFromName(v, @"designs\veldania\_default\widgets\messages");
                            }
                            else
                            {
                                serverLevel = getIDFromName(v, @"designs\_default\widgets\messages");
                            }
                            rootType = 18;
                            break;
                        case 19:
                            canAccess = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, (int)FrmUser2Action.bitEditor);
                            if (canAccess == false)
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + v.tvtUser.email);
                                return tmil;
                            }
                            serverLevel = getIDFromName(v, @"designs\_default\widgets\horoscopes");
                            rootType = 19;
                            break;
                        case 21:
                            canAccess = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, (int)FrmUser2Action.bitEditor);
                            if (canAccess == false)
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + v.tvtUser.email);
                                return tmil;
                            }
                            serverLevel = getIDFromName(v, @"designs\_default\widgets\citations");
                            rootType = 21;
                            break;
                        case 22:
                            canAccess = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, (int)FrmUser2Action.bitEditor);
                            if (canAccess == false)
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + v.tvtUser.email);
                                return tmil;
                            }
                            // Unlike the other widget cases, this path sits under the videos tree.
                            // rootType is still 22 rather than 1, so the video-only root logic
                            // below does not run for it.
                            serverLevel = getIDFromName(v, @"videos\_default\forms");
                            rootType = 22;
                            break;
                        case 23:
                            canAccess = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, (int)FrmUser2Action.bitEditor);
                            if (canAccess == false)
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + v.tvtUser.email);
                                return tmil;
                            }
                            if (v.tvtUser.startingLevelmz.ToLower() == "obnotec\\ad")
                            {
                                serverLevel = getIDFromName(v, @"designs\obnotec\ad\_default\widgets\divers");
                            }
                            else
                            {
                                serverLevel = getIDFromName(v, @"designs\_default\widgets\divers");
                            }
                            rootType = 23;
                            break;
                        // This resolves the same three paths as case 11; only rootType differs (24
                        // instead of 11).
                        case 24:
                            canAccess = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, (int)FrmUser2Action.bitEditor);
                            if (canAccess == false)
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + v.tvtUser.email);
                                return tmil;
                            }
                            if (v.tvtUser.startingLevelmz.ToLower() == "veldania")
                            {
                                serverLevel = getIDFromName(v, @"designs\veldania\_default\widgets\meteo");
                            }
                            else if (v.tvtUser.startingLevelmz.ToLower() == "obnotec\\ad")
                            {
                                serverLevel = getIDFromName(v, @"designs\obnotec\ad\_default\widgets\meteo");
                            }
                            else
                            {
                                serverLevel = getIDFromName(v, @"designs\_default\widgets\meteo");
                            }
                            rootType = 24;
                            break;
                        case 25:
                            canAccess = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, (int)FrmUser2Action.bitEditor);
                            if (canAccess == false)
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + v.tvtUser.email);
                                return tmil;
                            }
                            // This points at the parent widgets folder itself rather than one of
                            // its subfolders.
                            serverLevel = getIDFromName(v, @"designs\_default\widgets");
                            rootType = 25;
                            break;
                        case 26:
                            canAccess = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, (int)FrmUser2Action.bitEditor);
                            if (canAccess == false)
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + v.tvtUser.email);
                                return tmil;
                            }
                            // The path for this type does not depend on startingLevelmz; it is
                            // fixed to one alternative folder.
                            serverLevel = getIDFromName(v, @"designs\veldania\_default\widgets\intramuros");
                            rootType = 26;
                            break;
                        case 27:
                            canAccess = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, (int)FrmUser2Action.bitEditor);
                            if (canAccess == false)
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + v.tvtUser.email);
                                return tmil;
                            }
                            serverLevel = getIDFromName(v, @"designs\_default\widgets\subwidgets");
                            rootType = 27;
                            break;
                        // Any type not matched above, including 0, 1 and unlisted values such as
                        // 8, is treated as videos. It uses rootType 1 and startingLevelVideos,
                        // which must be non-zero.
                        default:    //videos
                            canAccess = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, (int)FrmUser2Action.bitEditor);
                            if (canAccess == false)
                            {
                                AjouteDebug("getMediasFromUserId1 user cannot use medias for user " + v.tvtUser.email);
                                return tmil;
                            }
                            rootType = 1;
                            serverLevel = v.tvtUser.startingLevelVideos;
                            if (serverLevel == 0)
                            {
                                AjouteDebug("getMediasFromUserId no startingLevelVideos");
                                return tmil;
                            }
                            break;
                    }

                    // Holds the raw rows from the data layer for the child listings; they are
                    // turned into nodes later.
                    List<QuaviZo.sources.MediaItems> mil = null;

                    // Chooses between the root listing and a child listing. For example, type 2
                    // with id 0 or -1 lists roots, and type 2 with id 500 lists the children of
                    // 500. Type 7 with id -1 lists roots, while id -12 falls to the else branch as
                    // encoded group 10.
                    if (id <= 0 && !(type == 7 && id <= -2))
                    {
                        string rootA = "";
                        int groupID = 0;
                        // For groups, the root is a single node built here directly rather than
                        // through addMediaItem.
                        if (type == 7)
                        {
                            QuaviZo.sources.ScheduleGroups sg = v.myTVTHelper.TVT.tvtEVW.getScheduleGroupsSQL(serverLevel);
                            if (sg != null)
                            {
                                AjouteDebug("getMediasFromUserId sg!=null");
                                TvtAngMediaItem tami = new TvtAngMediaItem();
                                tami.text = sg.name;
                                tami.parent = id;
                                // Encodes the group's compteur as -compteur-2. For a non-negative
                                // compteur this gives -2 or below, the range the test above sends
                                // to the group child listing; compteur 10 becomes -12, which is
                                // decoded back there. parent keeps the id the caller sent.
                                tami.id = -sg.compteur - 2;
                                tami.type = 7;
                                tami.dirType = 1;
                                if (tami.dirType == 1) tami.hasItems = true;
                                if (tmil == null) tmil = new List<TvtAngMediaItem>();
                                if (tmil != null) tmil.Add(tami);
                            }
                            else
                            {
                                AjouteDebug("getMediasFromUserId sg=null!!");
                            }
                        }
                        else
                        {
                            // From here on, id holds the start level; it is reused later for each
                            // extra video root.
                            id = serverLevel;
                            if (id != 0)
                            {
                                rootA = getFullMediaItemName1(v, id, "");

                                // The start item is added only when its path resolves to a
                                // non-empty string, except for commands (type 3), which are added
                                // even with an empty path.
                                if (rootA != "" || type == 3)   //commands
                                {
                                    QuaviZo.sources.MediaItems mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, id);
                                    if (mi != null)
                                    {
                                        // groupID remembers the main root's compteur, so that
                                        // extra video roots already lying below it can be skipped.
                                        groupID = mi.compteur;
                                        // level is set to 0 on the fetched item before
                                        // addMediaItem, so the root is passed on as having no
                                        // parent level.
                                        mi.level = 0;
                                        tmil = new List<TvtAngMediaItem>();
                                        addMediaItem(v, mi, tmil, rootA, type, notBase64, false, specialParameter);
                                    }
                                }
                            }

                            // For type 15 the first non-zero slot of 525/527/529 is added as a
                            // second root, after the start level.
                            if (type == 15)
                            {
                                // Unlike case 17, this slot root is added in addition to the start
                                // level, and its compteur overwrites groupID. Only the first
                                // non-zero slot is used; the break stops the loop after it even
                                // when its item lookup returns null.
                                for (int j = 525, i = 0; i < 5; i += 2)
                                {
                                    int startLevel = v.tvtUser.R.rights[j + i];
                                    if (startLevel != 0)
                                    {
                                        rootA = getFullMediaItemName1(v, startLevel, "");
                                        QuaviZo.sources.MediaItems mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, startLevel);
                                        if (mi != null)
                                        {
                                            groupID = mi.compteur;
                                            mi.level = 0;
                                            if (tmil == null) tmil = new List<TvtAngMediaItem>();
                                            addMediaItem(v, mi, tmil, rootA, type, notBase64, false, specialParameter);
                                        }
                                        break;
                                    }

                                }
                            }
                        }
                        // Failures while adding extra roots are logged by the catch below, and the
                        // nodes already gathered are kept.
                        try
                        {
                            // Only rootType 1 (videos) has extra roots; every other root type
                            // passes straight through.
                            switch (rootType)
                            {
                                case 1: //videos
                                    // The video slots are R.rights[480], [482], [484], [486] and
                                    // [488]: each loop below runs i = 0, 2, 4, 6, 8 from this
                                    // base.
                                    int indexMini = 480;
                                    string o = mediasURL.ToLower();

                                    // Fixed root IDs are written into the slots only when the
                                    // lower-cased media URL contains one particular host and the
                                    // start level is neither of the two listed IDs. Otherwise the
                                    // slots are used as stored.
                                    if (o.Contains("media.client-a.example") && serverLevel != 55459 && serverLevel != 422989)
                                    {
                                        // oo is the lower-cased path of the user's video start
                                        // level; its text decides which fixed root ID is used
                                        // below.
                                        string oo = getFullMediaItemName1(v, v.tvtUser.startingLevelVideos, "");
                                        if (oo != null) oo = oo.ToLower();
                                        // foundr ends up true only when no slot already holds
                                        // either of the two fixed IDs checked in the loop.
                                        bool foundr = true;
                                        for (int i = 0; i < 10; i += 2)
                                        {
                                            if (v.tvtUser.R.rights[indexMini + i] == 71731 || v.tvtUser.R.rights[indexMini + i] == 428737)
                                            {
                                                foundr = false;
                                                break;
                                            }
                                        }
                                        // The chosen ID goes into the first slot that is 0, and
                                        // with every slot filled nothing is written. This changes
                                        // v.tvtUser.R.rights in place, so the listing loop below
                                        // sees the new slot. For example, slots 700, 0, 0, 0, 0
                                        // get the ID written into [482].
                                        if (foundr)
                                        {
                                            if (v.tvtUser.startingLevelVideos != 0)
                                            {
                                                int rootID = 71731;
                                                // The second of the two fixed IDs is used when the
                                                // start-level path contains one particular name, and
                                                // the first one otherwise.
                                                if (oo.Contains("norvanix-danemark"))
                                                {
                                                    rootID = 428737;
                                                }
                                                for (int i = 0; i < 10; i += 2)
                                                {
                                                    if (v.tvtUser.R.rights[indexMini + i] == 0)
                                                    {
                                                        v.tvtUser.R.rights[indexMini + i] = rootID;
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                        // A second fixed root is then ensured the same way, but
                                        // only when that name is absent from the path and
                                        // R.rights[41] is non-zero.
                                        foundr = true;
                                        AjouteDebug("NORVANIX1");
                                        if (!oo.Contains("norvanix-danemark") && v.tvtUser.R.rights[41] != 0)
                                        {
                                            int rootID = 448943;
                                            // Three specific account emails, compared lower-cased,
                                            // get the alternative ID instead of the usual one.
                                            if (v.tvtUser.email.ToLower() == "kiosk@client-a.example" || (v.tvtUser.email.ToLower() == "kioskj@client-a.example") || (v.tvtUser.email.ToLower() == "kioskd@client-a.example"))
                                            {
                                                rootID = 448946;
                                            }
                                            for (int i = 0; i < 10; i += 2)
                                            {
                                                if (v.tvtUser.R.rights[indexMini + i] == rootID)
                                                {
                                                    foundr = false;
                                                    break;
                                                }
                                            }
                                            if (foundr)
                                            {
                                                if (v.tvtUser.startingLevelVideos != 0)
                                                {
                                                    for (int i = 0; i < 10; i += 2)
                                                    {
                                                        if (v.tvtUser.R.rights[indexMini + i] == 0)
                                                        {
                                                            v.tvtUser.R.rights[indexMini + i] = rootID;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Adds every non-zero video slot as an extra root. A slot is
                                    // skipped if it equals serverLevel, which is already the main
                                    // root, or equals an earlier slot. For example, slots 700, 0,
                                    // 700, 900, 0 with serverLevel 900 add only 700, and only
                                    // once.
                                    for (int i = 0; i < 10; i += 2)
                                    {
                                        if (v.tvtUser.R.rights[indexMini + i] != 0)
                                        {
                                            bool adda = true;
                                            if (v.tvtUser.R.rights[indexMini + i] == serverLevel)
                                            {
                                                adda = false;
                                            }
                                            // The inner loop compares against every earlier even
                                            // offset j < i, and adda stays false once any match is
                                            // found.
                                            if (i > 0)
                                            {
                                                for (int j = 0; j < i; j += 2)
                                                {
                                                    if (v.tvtUser.R.rights[indexMini + j] == v.tvtUser.R.rights[indexMini + i])
                                                    {
                                                        adda = false;
                                                    }
                                                }
                                            }

                                            if (adda)
                                            {
                                                // id is overwritten with the slot value; it is not
                                                // read again after this loop.
                                                id = v.tvtUser.R.rights[indexMini + i];
                                                rootA = getFullMediaItemName1(v, id, "");
                                                QuaviZo.sources.MediaItems mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, id);
                                                if (mi != null)
                                                {
                                                    bool addi = true;
                                                    // When a main root exists, an extra root is left out
                                                    // if groupID appears in the semicolon-separated ID
                                                    // list that getMediaItemDirectories1 returns for it,
                                                    // searched from the company's root for rootType.
                                                    if (groupID != 0)
                                                    {
                                                        int rootID = v.myTVTHelper.TVT.tvtEVW.getRootMediaItemIDSQL(v.myTVTHelper.TVT.myCompanyID, rootType);

                                                        string mdpasserelle = getMediaItemDirectories1(v, mi.compteur, "", rootID);
                                                        List<string> mdpasserelles = mdpasserelle.Split(';').ToList();
                                                        if (mdpasserelles != null && mdpasserelles.Count > 0)
                                                        {
                                                            for (int i2 = 0; i2 < mdpasserelles.Count; i2++)
                                                            {
                                                                int mdpid = 0;
                                                                try
                                                                {
                                                                    // A part that fails to parse stays 0, which can
                                                                    // never equal a non-zero groupID, so it cannot
                                                                    // exclude the item.
                                                                    mdpid = int.Parse(mdpasserelles[i2]);
                                                                }
                                                                catch { }
                                                                if (mdpid == groupID)
                                                                {
                                                                    addi = false;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    if (addi)
                                                    {
                                                        // Extra roots are added only when tmil exists, which
                                                        // for videos means the main root was found;
                                                        // otherwise they are dropped.
                                                        if (tmil != null) addMediaItem(v, mi, tmil, rootA, type, notBase64, false, specialParameter);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                            }

                        }
                        catch (Exception e1)
                        {
                            // The exception is only logged; the method carries on to the final
                            // sort and returns what was collected.
                            AjouteDebug("getMediasFromUserId Exception1 error:" + e1.Message.ToString());
                        }
                    }
                    else //id>0
                    {
                        // In the type 7 child listing, id is an encoded schedule group. The result
                        // mixes sub-group nodes with the media items scheduled in the group.
                        if (type == 7)
                        {
                            // Decodes the group ID: -12 becomes 12, then 10.
                            id = -id;
                            id -= 2;
                            // The entries of the decoded group for the company are read here; a
                            // null or empty result leaves the list empty.
                            mil = v.myTVTHelper.TVT.tvtEVW.getWebAccessGroupSQL(v.myTVTHelper.TVT.myCompanyID, id);
                            if (mil != null && mil.Count > 0)
                            {
                                AjouteDebug("getMediasFromUserId1 mil.Count=" + mil.Count);
                                for (int i = 0; i < mil.Count; i++)
                                {
                                    // Sub-groups (dirType 1) become nodes only when the
                                    // bitUploadShedule bit in webAccessFlag is clear; when the bit
                                    // is set, they are not listed.
                                    if (mil[i].dirType == 1) //Website
                                    {
                                        canAccess = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessFlag, (int)FrmUser2Action.bitUploadShedule);
                                        if (canAccess == false)
                                        {
                                            TvtAngMediaItem tami = new TvtAngMediaItem();
                                            tami.text = mil[i].name;
                                            // parent re-encodes the decoded group (10 back to
                                            // -12), so the node points at the node the caller
                                            // expanded.
                                            tami.parent = -id - 2;
                                            tami.id = -mil[i].compteur - 2;
                                            tami.type = 7;
                                            tami.dirType = mil[i].dirType;
                                            if (tami.dirType == 1) tami.hasItems = true;
                                            if (tmil == null) tmil = new List<TvtAngMediaItem>();
                                            if (tmil != null) tmil.Add(tami);
                                        }
                                    }
                                    else
                                    {
                                        // For any other entry, its scheduled items are read and
                                        // added one by one, so they appear directly under the
                                        // expanded node rather than under a sub-node.
                                        List<QuaviZo.sources.SEItem> seil = v.myTVTHelper.TVT.tvtEVW.readAllSEItemOfScheduleGroupSQL(mil[i].compteur);
                                        if (seil != null && seil.Count > 0)
                                        {
                                            for (int j = 0; j < seil.Count; j++)
                                            {
                                                AjouteDebug("getMediasFromUserId1 seil[" + j + "] id=" + seil[j].MediaItemID + " type=" + seil[j].typeSEI);
                                                int type1 = 0;
                                                // typeSEI 0 maps to type 1, 1 maps to 0, and 5 stays
                                                // 5; any other value leaves type1 at 0.
                                                switch (seil[j].typeSEI)
                                                {
                                                    case 0:
                                                        type1 = 1;
                                                        break;
                                                    case 1:
                                                        type1 = 0;
                                                        break;
                                                    case 5:
                                                        type1 = 5;
                                                        break;
                                                }
                                                //II) check if seil[j].MediaItemID exist in MediaItems
                                                QuaviZo.sources.MediaItems mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, seil[j].MediaItemID);
                                                // Entries whose MediaItemID matches no row are
                                                // skipped without a log.
                                                if (mi != null)
                                                {
                                                    // The path is taken from the item's own level before
                                                    // that field is overwritten on the next line.
                                                    // Swapping the two lines would build the path from
                                                    // the group ID instead.
                                                    string root1 = getFullMediaItemName1(v, mi.level, "");
                                                    AjouteDebug("getMediasFromUserId1 mi!=null root=" + root1);
                                                    if (tmil == null) tmil = new List<TvtAngMediaItem>();
                                                    // level becomes the encoded group ID (-id-2), so
                                                    // addMediaItem receives the expanded group as the
                                                    // item's level. true is passed here, where every
                                                    // other call in this method passes false.
                                                    mi.level = -id - 2;
                                                    addMediaItem(v, mi, tmil, root1, type1, notBase64, true, specialParameter);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // In the non-group child listing, id is a media item. Its direct
                            // children are listed, plus the children of the levels named in
                            // excelS1, or the item itself when its dirType is 0 and no children
                            // remain.
                            QuaviZo.sources.MediaItems mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, id);
                            if (mi != null)
                            {
                                // putArgument is called on the item before its fields are used
                                // below.
                                mi.putArgument();
                                string root1 = "";
                                // root1 is the requested item's path. When level is 0 it is built
                                // from the item's own ID; otherwise it is built from the parent
                                // level, with the item's name and a backslash as suffix.
                                if (mi.level == 0)
                                {
                                    root1 = getFullMediaItemName1(v, id, "");
                                }
                                else
                                {
                                    root1 = getFullMediaItemName1(v, mi.level, mi.name + "\\");
                                }

                                // Only videos (1) and database items (5) are checked against the
                                // user's allowed paths, and a null from verifyIfUserCanAccessMedia
                                // returns null. Other root types, including designs and widgets,
                                // skip this check.
                                switch (rootType)
                                {
                                    case 1:                                                            //videos
                                        if (verifyIfUserCanAccessMedia(v, root1, 0, false, null, false) == null)
                                        {
                                            return tmil;
                                        }
                                        break;
                                    case 5:                                                            //serveurs
                                        if (verifyIfUserCanAccessMedia(v, root1, 5, false, null, false) == null)
                                        {
                                            return tmil;
                                        }
                                        break;
                                }

                                //Ajoute les sous éléments directs
                                mil = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, id, null, "", false, "", false);

                                //ajoute excelS1
                                if (mi.excelS1 != "")
                                {
                                    AjouteDebug("getMediasFromUserId1 trouvé ExcelS1:" + mi.excelS1);
                                    // excelS1 holds semicolon-separated level IDs, and the
                                    // children of each level are fetched into mil with that
                                    // level's own path. An entry that fails to parse, or whose
                                    // lookup throws, is skipped by the empty catch.
                                    List<string> l = mi.excelS1.Split(';').ToList();
                                    if (l != null && l.Count > 0)
                                    {
                                        for (int j = 0; j < l.Count; j++)
                                        {
                                            try
                                            {
                                                int id1a = int.Parse(l[j]);
                                                string root1a = getFullMediaItemName1(v, id1a, "");
                                                mil = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, id1a, mil, root1a, true, "", false);
                                            }
                                            catch { };
                                        }
                                    }
                                }

                                // Filtering runs after the excelS1 lookups, so their rows are
                                // filtered too. ExcludeArchived, the default, drops archived rows,
                                // OnlyArchived keeps only those, and IncludeAll skips this step.
                                if (mil != null && archivedFilter != QuaviZo.sources.ArchivedFilter.IncludeAll)
                                {
                                    if (archivedFilter == QuaviZo.sources.ArchivedFilter.ExcludeArchived)
                                        mil = mil.Where(m => !m.archived).ToList();
                                    else if (archivedFilter == QuaviZo.sources.ArchivedFilter.OnlyArchived)
                                        mil = mil.Where(m => m.archived).ToList();
                                }

                                // Rows left after filtering become nodes under root1. If filtering
                                // removed all of them, the else branch runs as if the item had no
                                // children.
                                if (mil != null && mil.Count > 0)
                                {
                                    if (tmil == null) tmil = new List<TvtAngMediaItem>();
                                    for (int i = 0; i < mil.Count; i++)
                                    {
                                        bool loadChildren = true;
                                        if (mil[i].dirType == 1)    //workspace
                                        {
                                            mil[i].putArgument();
                                            // A workspace whose var1 has bit 8192 set is hidden
                                            // unless the low four bits of webAccessval1 equal 1.
                                            // For example, webAccessval1 = 17 shows it and 21
                                            // hides it. putArgument is called just before, so var1
                                            // is read after it.
                                            int notallowed = (mil[i].var1 & 8192);
                                            if (notallowed != 0)
                                            {
                                                loadChildren = false;
                                                int allowedaccess = (v.tvtUser.webAccessval1 & 15);
                                                if (allowedaccess == 1)
                                                {
                                                    loadChildren = true;
                                                }
                                                else
                                                {
                                                    AjouteDebug("getMediasFromUserId do not show id=" + mil[i].compteur + " name=" + mil[i].name);
                                                }
                                            }
                                        }
                                        if (loadChildren)
                                        {
                                            // A notBase64 value of 2 is passed to addMediaItem as
                                            // 1; other values are passed unchanged.
                                            if (notBase64 == 2)
                                            {
                                                addMediaItem(v, mil[i], tmil, root1, type, 1, false, specialParameter);
                                            }
                                            else
                                            {
                                                addMediaItem(v, mil[i], tmil, root1, type, notBase64, false, specialParameter);
                                            }
                                        }
                                    }
                                    tmil.Sort();
                                }
                                else
                                {
                                    // With no children, an item of dirType 0 is returned as the
                                    // single node. Any other item only logs here and yields an
                                    // empty list.
                                    if (mi.dirType == 0)
                                    {
                                        if (tmil == null) tmil = new List<TvtAngMediaItem>();
                                        if (notBase64 == 2)
                                        {
                                            addMediaItem(v, mi, tmil, root1, type, 1, false, specialParameter);
                                        }
                                        else
                                        {
                                            addMediaItem(v, mi, tmil, root1, type, notBase64, false, specialParameter);
                                        }
                                    }
                                    else
                                    {
                                        if (mi == null)
                                        {
                                            AjouteDebug("getMediasFromUserId mi=null");
                                        }
                                        else
                                        {
                                            AjouteDebug("getMediasFromUserId mi=null");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    AjouteDebug("getMediasFromUserId user is null!!");
                }
            }
            catch (Exception e)
            {
                AjouteDebug("getMediasFromUserId Exception error:" + e.Message.ToString());

            }
            // The early returns above skip this step, which is why they return null while this
            // path always gives a list.
            if (tmil == null)
            {
                tmil = new List<TvtAngMediaItem>();
            }
            // List.Sort with no comparer uses TvtAngMediaItem's default comparison, so that type
            // has to provide one or Sort throws. This call sits outside the try, so such an
            // exception would reach the caller.
            tmil.Sort();
            return tmil;
        }

        /// <summary>
        /// Copies a file already stored under mediasDir, named by its media-prefixed path, into the
        /// user's templates start level as eDesignName with .xml appended. It also copies the
        /// file's thumbnail and registers a media item of type 4. On success it returns the new
        /// template's prefixed path; on failure it returns a string starting with "error:".
        /// </summary>
        private string createEDesign1(string name, string eDesignName)
        {
            string str = "";
            // Null or empty names are rejected before any view bag or user lookup.
            if (name == null || name == "")
            {
                str = "error: name is empty!!!";
                AjouteDebug("createEDesign1 " + str);
                return str;
            }
            // getViewBag(true) supplies the user and helpers used below; a null bag ends the call
            // with an error string.
            myViewBag v = getViewBag(true);
            if (v == null)
            {
                str = "error:no Viewbag!";
                AjouteDebug("createEDesign1 " + str);
                return str;
            }
            AjouteDebug("createEDesign1 name=" + name);
            try
            {
                if (v.tvtUser != null)
                {
                    // A zero startingLevelTemplates is refused, so a new template is never placed
                    // at the templates root.
                    if (v.tvtUser.startingLevelTemplates == 0)
                    {
                        str = "error: cannot create eDesign in root directory";
                        AjouteDebug("createEDesign1 " + str);
                        return str;
                    }
                    // The prefix test ignores case. getLocalPath then maps the name under
                    // mediasDir, and the source file must exist there.
                    if (name.StartsWith("TVTCloud:/Medias/", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string filePath = getLocalPath(mediasDir, name);
                        AjouteDebug("filePath=" + filePath);
                        if (!File.Exists(filePath))
                        {
                            str = "error:" + filePath + " doesn't exist!!";
                            AjouteDebug("createEDesign1 " + str);
                            return str;
                        }
                        // The stored name is eDesignName with .xml appended, so "Promo" becomes
                        // "Promo.xml". If an item with that name and type 4 already exists under
                        // the start level, the call fails before any file is touched.
                        string name1 = eDesignName + ".xml";
                        //Verify no same name in workspace
                        int id = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemIDFromNameSQL(name1, v.tvtUser.startingLevelTemplates, 4, false);
                        if (id != 0)
                        {
                            str = "error:this name allready exist in Database, please choose another name";
                            AjouteDebug("createEDesign1 " + str);
                            return str;
                        }
                        // destName is the start level's path with name1 as suffix; the file itself
                        // goes under the templates subfolder of mediasDir.
                        string destName = getFullMediaItemName1(v, v.tvtUser.startingLevelTemplates, name1);
                        string destFile = mediasDir + @"\templates\" + destName;
                        AjouteDebug("createEDesign1: destFile=" + destFile);
                        // A leftover file at the destination is deleted, and a failed delete is
                        // ignored, since the copy below overwrites anyway.
                        if (File.Exists(destFile))
                        {
                            AjouteDebug("createEDesign1: destFile=" + destFile + " allready exist!");
                            try
                            {
                                File.Delete(destFile);
                            }
                            catch { };
                        }
                        try
                        {
                            // Directories are created before each copy. Thumbnail names come from
                            // the source and destination paths through the same helper, so the
                            // thumbnail follows the template. If the thumbnail copy throws, the
                            // template file copied just before stays in place and an error string
                            // is returned.
                            v.myTVTHelper.creeTousDirectory(destFile);
                            File.Copy(filePath, destFile, true);
                            //copy thumb
                            string thumbPath = DorvoMex.Helper.WindowsThumbnailProvider.getVignetteEDesignTempName(filePath);
                            string thumbPath1 = DorvoMex.Helper.WindowsThumbnailProvider.getVignetteEDesignTempName(destFile);
                            AjouteDebug("createEDesign1: thumb copy " + thumbPath + " to " + thumbPath1);
                            v.myTVTHelper.creeTousDirectory(thumbPath1);
                            File.Copy(thumbPath, thumbPath1, true);
                        }
                        catch (Exception e2)
                        {
                            str = "error:Exception:" + e2.Message.ToString();
                            AjouteDebug("createEDesign1 " + str);
                            return str;
                        }
                        // The duration argument passed to the record is 30 × 1 × 1000 = 30000.
                        int duration = 30;
                        int time_referential = 1;
                        // The record is created under startingLevelTemplates with type 4 and the
                        // user's email. The files are already copied at this point, and a null
                        // result returns an error without removing them.
                        QuaviZo.sources.MediaItems mi = v.myTVTHelper.TVT.tvtEVW.createMediaItems(v.tvtUser.startingLevelTemplates, 4, 0, v.myTVTHelper.TVT.myCompanyID, "", name1, (duration * time_referential * 1000), 0, v.tvtUser.email);
                        if (mi == null)
                        {
                            str = "error:cannot create MediaItem!";
                            AjouteDebug("createEDesign1 " + str);
                            return str;
                        }
                        v.myTVTHelper.TVT.tvtEVW.finChangementPourMediaItem(0, 2, v.myTVTHelper.TVT.IDMachine, mi.compteur, 4, v.tvtUser.email);

                        // The returned path uses the media prefix and forward slashes, with spaces
                        // written as %20. For example, destName "a b\c.xml" comes back ending in
                        // "templates/a%20b/c.xml".
                        destFile = "TVTCloud:/Medias/templates/" + destName;
                        destFile = destFile.Replace("\\", "/");
                        // Only spaces are escaped here; every other character is returned as it
                        // is.
                        destFile = destFile.Replace(" ", "%20");
                        AjouteDebug("createEDesign1 return " + destFile);
                        return destFile;
                    }
                    else
                    {
                        str = "error:name not starting with TVTCloud:/Medias/ !";
                        AjouteDebug("createEDesign1 " + str);
                        return str;
                    }
                }
                // Reached only when v.tvtUser is null.
                str = "error:no user!";
                AjouteDebug("createEDesign1 " + str);
                return str;
            }
            catch (Exception e)
            {
                str = "error:Exception:" + e.Message.ToString();
                AjouteDebug("createEDesign1 " + str);
                return str;
            }
        }

        /// <summary>
        /// An authorized GET endpoint that ignores name and always returns null.
        /// </summary>
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpGet]
        public string getPlayerBKImageForDesign(string name)
        {
            return null;
        }

        /// <summary>
        /// Runs the synchronous helper on a thread-pool thread through Task.Run, then logs the
        /// result after the await and returns it.
        /// </summary>
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpGet]
        public async Task<string> getPlayerBKImageForDatabaseAsync(string name, int record)
        {
            string result = await Task.Run(() => getPlayerBKImageForDatabase1(name, record));
            AjouteDebug("getPlayerBKImageForDatabase after return result=" + result);
            return result;
        }

        /// <summary>
        /// The synchronous form of the endpoint above; it calls the same helper with the same
        /// arguments.
        /// </summary>
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpGet]
        public string getPlayerBKImageForDatabase(string name, int record)
        {
            return getPlayerBKImageForDatabase1(name, record);
        }

        /// <summary>
        /// A POST endpoint that takes an imageForWidget body and forwards its base64, type, id and
        /// databaseName fields to the widget helper.
        /// </summary>
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpPost]
        public string getPlayerBKImageForWidget2(imageForWidget im)
        {
            return getPlayerBKImageForWidget1(im.base64, im.type, im.id, im.databaseName);
        }

        /// <summary>
        /// Adds one group name, taken from a directory search result, to groups; a null result adds
        /// nothing.
        /// </summary>
        private void GetUserGroupsRecursive(List<string> groups, System.DirectoryServices.SearchResult sr, System.DirectoryServices.DirectoryEntry de)
        {
            if (sr == null)
                return;
            // The first cn value is used. When it is null or empty, the first samaccountname value
            // is used instead.
            string tii = (string)sr.Properties["cn"][0];
            if (string.IsNullOrEmpty(tii))
            {
                tii = (string)sr.Properties["samaccountname"][0];
            }
            // A name already in the list is not added again, so each name appears at most once if
            // the list started without duplicates.
            if (!groups.Contains(tii))
            {
                groups.Add(tii);
            }
        }
    }
}
