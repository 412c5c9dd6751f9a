/*
 * Moves a media or database directory under a new parent, and pastes a copied directory or XML
 * item into a destination, keeping the folders under mediasDir and the media item rows in step.
 * Both changeLevelDirectoryTELREVEX and pasteDirectoryTELREVEX work in the same order: they reject
 * unsupported types and users, check access to the source and destination paths, and rebuild each
 * item's relative path by walking its level chain up to the top. They then look for a name clash
 * in the destination before touching the disk. Type 0 maps to mediasDir\videos and type 5 to
 * mediasDir\misc\databases. After the disk change the rows are updated, follow-up work runs
 * (database name rewrites, schedule republishing, legal parameter and library copies), and a
 * refreshed item list is returned, while failed checks and caught exceptions give null.
 * copieLegalFile duplicates one item's legal parameter XML under another item's id.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Data.SqlServerCe;
using System.IO;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Web.Script.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using QuaviZo.sources;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Security.Policy;
using DorvoMex.Models;
using System.Security.Cryptography;
using System.Collections;
using System.Security.Cryptography.X509Certificates;

using DDay.iCal;
using DevExpress.Pdf;
using System.Web.Http.Results;
using DorvoMex.Helper;
using System.Runtime.Remoting.Contexts;
using Newtonsoft.Json.Serialization;

#endregion

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Moves directory Id so that its parent becomes destinationlevel, or, with
        /// pasteContentMode, moves only the non-directory items it holds. Type 0 means videos and
        /// type 5 databases, and anything else is refused. Returns the list from
        /// getMediasFromUserId for the moved directory (or for the destination in content mode), or
        /// null when a check fails or an exception is caught.
        /// </summary>
        IEnumerable<TelrevexAngMediaItem> changeLevelDirectoryTELREVEX(int destinationlevel, int Id, int type, bool pasteContentMode = false)
        {
            myViewBag v;
            // getViewBag(true) may return null, and every later step reads the user and helper
            // objects from v, so that case ends the call at once.
            v = getViewBag(true);

            AjouteDebug("changeLevelDirectoryTELREVEX level=" + destinationlevel + " Id=" + Id + " type=" + type);

            if (v == null)
            {
                AjouteDebug("error:no ViewBag");
                return null;
            }

            if ((type != 0) && (type != 5))
            {
                AjouteDebug("error:only supported for Medias");
                return null;
            }

            // Users whose webAccessval3 equals 19 are refused before any path is resolved.
            if (v.telrevexUser.webAccessval3 == 19)
            {
                AjouteDebug("changeLevelDirectoryTELREVEX not authorized for user with specialUserType=19");
                return null;
            }

            string fullname1;

            // Both ends are checked first, the destination here and the source just below. A null
            // result from verifyIfUserCanAccessMedia is treated as refusal.
            fullname1 = getFullMediaItemName1(v, destinationlevel, "");
            fullname1 = fullname1.TrimEnd('\\');

            if (verifyIfUserCanAccessMedia(v, fullname1, type, true, null, true) == null)
            {
                AjouteDebug("changeLevelDirectoryTELREVEX not authorized for ID=" + destinationlevel + " name=" + fullname1);
                return null;
            }

            fullname1 = getFullMediaItemName1(v, Id, "");
            fullname1 = fullname1.TrimEnd('\\');

            if (verifyIfUserCanAccessMedia(v, fullname1, type, true, null, true) == null)
            {
                AjouteDebug("changeLevelDirectoryTELREVEX not authorized for databaseID=" + Id + " name=" + fullname1);
                return null;
            }

            try
            {
                // The user's starting level for the chosen type must be set. Zero means the user
                // has no root directory for that type, and nothing is moved.
                int startingLevelMediaDirectory = 0;
                string path1, path2;

                if (type == 0)
                {
                    startingLevelMediaDirectory = v.telrevexUser.startingLevelVideos;
                }
                if (type == 5)
                {
                    startingLevelMediaDirectory = v.telrevexUser.startingLevelDatabase;
                }

                if (startingLevelMediaDirectory == 0)
                {
                    AjouteDebug("error:cannot rename user directory because there is no default media directory!");
                    return null;
                }

                // Both lookups fetch the destination row. destDirectory only serves the null
                // check, while destDirectory1 is reused for the flag tests, as the cursor of the
                // path walk and for later lookups.
                MediaItems destDirectory = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, destinationlevel);
                MediaItems destDirectory1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, destinationlevel);
                string path = "";

                if (destDirectory == null)
                {
                    AjouteDebug("error:cannot get MediaItem from Id!");
                    return null;
                }

                // The source path is checked again, this time with the last argument false, after
                // the earlier check that passed true.
                path = getFullMediaItemName1(v, Id, ""); // id is the id of the directory to copy
                path = path.TrimEnd('\\');

                if(verifyIfUserCanAccessMedia(v, path, type, true, null, false) == null)
                {
                    AjouteDebug("error:cannot access this directory!");
                    return null;
                }

                // putArgument is called before var1 is read. For videos, unless the low four bits
                // of webAccessval1 equal 1, a destination whose var1 has bit 0x4000 set is
                // refused. For example, webAccessval1 = 0x12 gives 0x12 & 15 = 2, so the bit is
                // tested.
                destDirectory1.putArgument();
                if (type == 0)
                {
                    if ((v.telrevexUser.webAccessval1 & 15) != 1)
                    {
                        if ((destDirectory1.var1 & 0x4000) == 0x4000)
                        {
                            AjouteDebug("error:cannot changeLevel this directory!");
                            return null;
                        }
                    }
                }

                // The test is on the lower-cased source path text. If it contains that word, a
                // video move by a user without the CAN_MANAGE_PROMOCODE right is refused when the
                // destination's var1 has bit 0x8000 set.
                if (path.ToLower().Contains("veldania"))
                {
                    // only TELREVEX admin can do this
                    if (type == 0)
                    {
                        if (v.telrevexUser.R.rights[(int)UserRights.CAN_MANAGE_PROMOCODE] == 0)
                        {
                            destDirectory1.putArgument();
                            if ((destDirectory1.var1 & 0x8000) == 0x8000)
                            {
                                AjouteDebug("changeLevelDirectoryTELREVEX not authorized for veldania user");
                                return null;
                            }
                        }
                    }
                }

                // The destination gets the same access check as the source above before its path
                // is built.
                path = getFullMediaItemName1(v, destinationlevel, "");
                path = path.TrimEnd('\\');

                if (verifyIfUserCanAccessMedia(v, path, type, true, null, false) == null)
                {
                    AjouteDebug("error:cannot access this directory!");
                    return null;
                }

                // Builds the destination's path relative to the media root by following level (the
                // parent's id) upward and prepending each name until an item with level 0 is
                // reached, whose own name is left out. Example: summer (level 12) in clips (id 12,
                // level 7) in a top item (id 7, level 0) gives "clips\summer".
                path = "";

                while (destDirectory1.level != 0)
                {
                    if (path == "")
                    {
                        path = destDirectory1.name;
                    }
                    else
                    {
                        path = destDirectory1.name + "\\" + path;
                    }
                    destDirectory1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, destDirectory1.level);
                    if (destDirectory1 == null)
                    {
                        AjouteDebug("changeLevelDirectoryTELREVEX error:id is not a directory (1)!");
                        return null;
                    }
                }
                // An empty path means the destination is itself a top item with level 0, so there
                // is no folder under the media root to move into.
                if (path == "")
                {
                    AjouteDebug("changeLevelDirectoryTELREVEX error:cannot rename this directory because it is not present in user directories!");
                    return null;
                }

                path1 = "";

                // path1 is the destination folder on disk. For type 0 and path "clips\summer" it
                // becomes mediasDir\videos\clips\summer.
                if (type == 0)
                {
                    path1 = mediasDir + "\\videos\\" + path;
                }
                if (type == 5)
                {
                    path1 = mediasDir + "\\misc\\databases\\" + path;
                }

                // The source row must exist, must not already sit in the destination (level equal
                // to destinationlevel), and must not have dirType 0. Its relative path is then
                // built with the same upward walk.
                destDirectory1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, Id);
                string path3 = "";

                if (destDirectory1 == null)
                {
                    AjouteDebug("changeLevelDirectoryTELREVEX error:cannot get MediaItem from Id(2)!");
                    return null;
                }

                if (destDirectory1.level == destinationlevel)
                {
                    AjouteDebug("changeLevelDirectoryTELREVEX error:cannot put at the same place!");
                    return null;
                }

                if (destDirectory1.dirType == 0)
                {
                    AjouteDebug("changeLevelDirectoryTELREVEX error:can change Level only for a directory");
                    return null;
                }

                // path3 is the source's relative path. It gives the disk folder path2 and is the
                // old name passed to updateDatabasesMediaNames.
                while (destDirectory1.level != 0)
                {
                    if (path3 == "")
                    {
                        path3 = destDirectory1.name;
                    }
                    else
                    {
                        path3 = destDirectory1.name + "\\" + path3;
                    }
                    destDirectory1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, destDirectory1.level);
                    if (destDirectory1 == null)
                    {
                        AjouteDebug("error:id is not a directory (1)!");
                        return null;
                    }
                }

                if (path3 == "")
                {
                    AjouteDebug("error:cannot rename this directory.");
                    return null;
                }

                path2 = "";

                if (type == 0)
                {
                    path2 = mediasDir + "\\videos\\" + path3;
                }
                if (type == 5)
                {
                    path2 = mediasDir + "\\misc\\databases\\" + path3;
                }

                // Fresh destination and source rows are read here because the walks left
                // destDirectory1 pointing at a top item.
                destDirectory1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, destinationlevel);
                MediaItems mcopy = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, Id);

                int nlevel = 0;
                if (mcopy != null) nlevel = mcopy.level;

                string name = mcopy.name;
                // The destination is searched for an item with the source's name, passing category
                // 1 for videos and 5 for databases. A match refuses the move, in content mode as
                // well.
                AjouteDebug("pasteDirectoryTELREVEX cherche si " + name + " existe dans le level " + destDirectory1.compteur);
                MediaItems mex = null;
                if (type == 0)
                {
                    mex = v.myTELREVEXHelper.TELREVEX.telrevexEVW.chercheMediaItemFromNameSQL(name, destDirectory1.compteur, 1);
                }
                if (type == 5)
                {
                    mex = v.myTELREVEXHelper.TELREVEX.telrevexEVW.chercheMediaItemFromNameSQL(name, destDirectory1.compteur, 5);
                }
                if (mex != null)
                {
                    AjouteDebug("changeLevelDirectoryTELREVEX error:" + path1 + " already exists in destination directory!");
                    return null;
                }

                // If Directory.Move throws, for example because a folder of that name already
                // exists on disk at the target, the catch below logs it and no row has been
                // changed yet.
                if (pasteContentMode == false)
                {
                    AjouteDebug("changeLevelDirectoryTELREVEX copy from " + path2 + " to " + path1 + "\\" + name);
                    // The folder moves on disk first: "videos\clips\summer" becomes
                    // "videos\archive\summer". The log entry and the table row follow.
                    Directory.Move(path2, path1 + "\\" + name);

                    // The new level is set on the in-memory item, and the table row changes
                    // through updateLevelMediaItems after the user log records the old and new
                    // disk paths against the destination.
                    mcopy.level = destinationlevel;
                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.addUserLogSQL(v.telrevexUser.Compteur, destDirectory1.compteur, (int)UserActions.MEDIA_CHANGE_DIRECTORY, "change level from " + path2 + " to " + path1 + "\\" + name, "");

                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateLevelMediaItems(mcopy.compteur, destinationlevel);

                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.finChangementPourMediaItem(0, 2, v.myTELREVEXHelper.TELREVEX.IDMachine, mcopy.compteur, (int)ModificationTarget.TARGET_MEDIA_ITEM, v.telrevexUser.email);    // to erase timestamp files, 2=write, 3=read

                    // if videos, update databases names
                    if (type == 0)
                    {
                        // we need to update databases (MEDIA_FOLDER8) FOLDERLIB8 names
                        updateDatabasesMediaNames(v, v.telrevexUser.startingLevelDatabase, path3, path + "\\" + name);

                        // The call above rewrites database references from the old relative path
                        // path3 to the destination path plus the directory name, e.g.
                        // "clips\summer" to "archive\summer". The destination's legal document
                        // check follows.
                        legalDocVerifeSiDoitMettreAJourFichier(v, destinationlevel);
                    }

                    // if database, we need to republish all schedule levels using it
                    if (type == 5)
                    {
                        // verifyIfDatabasesIsInUse gives the schedule ids using database Id, and
                        // null or an empty list means nothing is republished. For each id only the
                        // first schedule level returned is published, after its fullName is filled
                        // in. Ids with no level are logged and skipped.
                        List<int> schedulesid = verifyIfDatabasesIsInUse(v, Id);
                        if (schedulesid != null)
                        {
                            if (schedulesid.Count > 0)
                            {
                                for (int i = 0; i < schedulesid.Count; i++)
                                {
                                    List<ScheduleLevels> sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, schedulesid[i], 0);
                                    if ((sll != null) && (sll.Count > 0))
                                    {
                                        ScheduleLevels sl = sll[0];
                                        sl.putArgument();
                                        sl.fullName = v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, schedulesid[i]);
                                        AjouteDebug("changeLevelDirectoryTELREVEX publish level: " + schedulesid[i] + " name=" + sl.fullName);
                                        publishSchedule(v, 1, schedulesid[i], 0, sl, 0, 1, "", "", "", "");
                                    }
                                    else
                                        AjouteDebug("changeLevelDirectoryTELREVEX cannot publish level: " + schedulesid[i]);
                                }
                            }
                        }
                    }

                    // Returns the list that getMediasFromUserId builds for the moved directory's
                    // id.
                    return getMediasFromUserId(mcopy.compteur, type, 1, 0, ArchivedFilter.ExcludeArchived);
                }

                // new feature: if we want to paste the content of the directory
                AjouteDebug("changeLevelDirectoryTELREVEX pastecontent from " + path2 + " to " + path1 + "\\" + name);

                // Content mode leaves the source directory in place. Its direct children whose
                // dirType is not 1 are joined into a comma-separated id list such as "41,42,45"
                // and moved into the destination with one moveMediaTELREVEX call. Children with
                // dirType 1 stay where they are.
                string ids = "";
                List<MediaItems> lmi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, Id, null);
                if (lmi != null)
                {
                    if (lmi.Count > 0)
                    {
                        for (int i = 0; i < lmi.Count; i++)
                        {
                            if (lmi[i].dirType == 1)
                            {
                                // a directory
                                continue;
                            }
                            if (ids != "") ids += ",";
                            ids += lmi[i].compteur;
                        }
                    }
                }

                // When no child qualifies, nothing is moved, but the database name update below
                // still runs for videos.
                if (ids != "")
                {
                    AjouteDebug("changeLevelDirectoryTELREVEX ids=" + ids + " name1=" + path3 + " name=" + path);
                    moveMediaTELREVEX(ids, type, destinationlevel, false, true);
                }

                // we need to update databases (MEDIA_FOLDER8) FOLDERLIB8 names
                if (type == 0)
                {
                    // Here the new name is the destination path alone, because the items land
                    // directly in it rather than in a subfolder.
                    updateDatabasesMediaNames(v, v.telrevexUser.startingLevelDatabase, path3, path);

                    legalDocVerifeSiDoitMettreAJourFichier(v, destinationlevel);
                }

                // The refreshed list is for the destination, which now holds the moved items.
                return getMediasFromUserId(destinationlevel, type, 1, 0, ArchivedFilter.ExcludeArchived);
            }
            catch (Exception e)
            {
                // Any exception in the try block is logged with its message, and the method falls
                // through to return null.
                AjouteDebug("changeLevelDirectoryTELREVEX error: Exception error:" + e.Message.ToString());
            }
            return null;
        }

        /// <summary>
        /// paste the temporary copied directory to a destination directory
        /// </summary>
        /// <param name="copyId"></param>
        /// <param name="destinationlevel"></param>
        /// <param name="type"> =0 for Medias, =5 for Databases</param>
        /// <returns></returns>
        IEnumerable<TelrevexAngMediaItem> pasteDirectoryTELREVEX(int destinationlevel,  int copyId, int type, string newname, bool force, bool eraseAll = false, bool pasteContentMode = false)
        {
            // newID ends up as the id of the item that receives the copy: the new or reused row,
            // or in content mode the destination itself. The return is that item's list, or null
            // on any refusal or exception.
            int newID = 0;
            myViewBag v;
            v = getViewBag(true);
            // The new name is trimmed and then passed through sanitizeFilename. An empty result
            // makes the naming rules below fall back to the source's name.
            if(newname != null) newname = newname.Trim();
            AjouteDebug("pasteDirectoryTELREVEX level=" + destinationlevel + " copyId=" + copyId + " type=" + type + " newname=" + newname);

            if (v == null)
            {
                AjouteDebug("error:no ViewBag");
                return null;
            }

            if (v.telrevexUser.webAccessval3 == 19)
            {
                AjouteDebug("pasteDirectoryTELREVEX not authorized for user with specialUserType=19");
                return null;
            }

            newname = sanitizeFilename(newname);

            if ((type != 0) && (type != 5))
            {
                AjouteDebug("error:only supported for Medias");
                return null;
            }

            // Pasting an item into itself is refused before any lookup.
            if (destinationlevel == copyId)
            {
                AjouteDebug("error:cannot paste to itself ! id=" + copyId);
                return null;
            }

            string fullname1;

            // With force set, every access check in this method is skipped. Without it,
            // destination and source are checked here and again inside the try block.
            if (!force)
            {
                fullname1 = getFullMediaItemName1(v, destinationlevel, "");
                fullname1 = fullname1.TrimEnd('\\');

                // The destination is checked with the fourth and sixth arguments true, the source
                // with both false.
                if (verifyIfUserCanAccessMedia(v, fullname1, type, true, null,  true) == null)
                {
                    AjouteDebug("pasteDirectoryTELREVEX not authorized for ID=" + destinationlevel + " name=" + fullname1);
                    return null;
                }

                fullname1 = getFullMediaItemName1(v, copyId, "");
                fullname1 = fullname1.TrimEnd('\\');

                if (verifyIfUserCanAccessMedia(v, fullname1, type, false, null,  false) == null)
                {
                    AjouteDebug("pasteDirectoryTELREVEX  not authorized for databaseID=" + copyId + " name=" + fullname1);
                    return null;
                }
            }
            try
            {
                int startingLevelMediaDirectory = 0;
                string path1, path2;

                if (type == 0)
                {
                    startingLevelMediaDirectory = v.telrevexUser.startingLevelVideos;
                }
                if (type == 5)
                {
                    startingLevelMediaDirectory = v.telrevexUser.startingLevelDatabase;
                }

                // A zero starting level for the chosen type refuses the paste, as in
                // changeLevelDirectoryTELREVEX.
                if (startingLevelMediaDirectory == 0)
                {
                    AjouteDebug("error:cannot rename user directory because there is no default media directory!");
                    return null;
                }

                string fullname;
                if (!force)
                {
                    fullname = getFullMediaItemName1(v, copyId, "");
                    fullname = fullname.TrimEnd('\\');

                    AjouteDebug("pasteDirectoryTELREVEX look if can access directory=" + copyId + " name=" + fullname);
                    if (verifyIfUserCanAccessMedia(v, fullname, type, false, null,  false) == null)
                    {
                        AjouteDebug("error:cannot access this directory!");
                        return null;
                    }

                    fullname = getFullMediaItemName1(v, destinationlevel, "");
                    fullname = fullname.TrimEnd('\\');

                    AjouteDebug("pasteDirectoryTELREVEX look if can access directory=" + destinationlevel + " name=" + fullname);
                    if (verifyIfUserCanAccessMedia(v, fullname, type, false, null,  false) == null)
                    {
                        AjouteDebug("error:cannot access this directory!");
                        return null;
                    }
                }

                // this is the destination directory
                MediaItems destDirectory = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, destinationlevel);
                // destDirectory keeps the destination row, which becomes the receiving item in
                // content mode. destDirectory1 is the cursor for the path walk.
                MediaItems destDirectory1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, destinationlevel);
                string path = "";

                if (destDirectory == null)
                {
                    AjouteDebug("error:cannot get MediaItem from Id!");
                    return null;
                }

                // Builds the destination's relative path with the same upward walk. A top-level
                // destination gives an empty path and is refused.
                while (destDirectory1.level != 0)
                {
                    if (path == "")
                    {
                        path = destDirectory1.name;
                    }
                    else
                    {
                        path = destDirectory1.name  + "\\" + path;
                    }
                    destDirectory1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, destDirectory1.level);
                    if (destDirectory1 == null)
                    {
                        AjouteDebug("error:id is not a directory (1)!");
                        return null;
                    }
                }
                if (path == "")
                {
                    AjouteDebug("pasteDirectoryTELREVEX error:cannot rename this directory because it is not present in user directories!");
                    return null;
                }

                path1 = "";

                if (type == 0)
                {
                    path1 = mediasDir + "\\videos\\" + path;
                }
                if (type == 5)
                {
                    path1 = mediasDir + "\\misc\\databases\\" + path;
                }

                // The source's relative path path3 gives path2, the source location on disk.
                destDirectory1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, copyId);
                string path3 = "";

                if (destDirectory1 == null)
                {
                    AjouteDebug("error:cannot get MediaItem from Id(2)!");
                    return null;
                }

                while (destDirectory1.level != 0)
                {
                    if (path3 == "")
                    {
                        path3 = destDirectory1.name;
                    }
                    else
                    {
                        path3 = destDirectory1.name + "\\" + path3;
                    }
                    destDirectory1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, destDirectory1.level);
                    if (destDirectory1 == null)
                    {
                        AjouteDebug("error:id is not a directory (1)!");
                        return null;
                    }
                }

                if (path3 == "")
                {
                    AjouteDebug("error:cannot rename this directory.");
                    return null;
                }

                path2 = "";

                if (type == 0)
                {
                    path2 = mediasDir + "\\videos\\" + path3;
                }
                if (type == 5)
                {
                    path2 = mediasDir + "\\misc\\databases\\" + path3;
                }
                destDirectory1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, destinationlevel);
                MediaItems mcopy = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, copyId);

                // When the copy lands in the source's own parent, its title is cleared and its
                // name gets a copy suffix below, so it does not clash with the original.
                string title = mcopy.title;
                if (mcopy.level == destinationlevel)
                {
                    // same level: the copy gets no title
                    if (mcopy.title != "")
                    {
                        title = "";
                    }
                }

                AjouteDebug("pasteDirectoryTELREVEX: " + mcopy.level + " " + destinationlevel + " title=" + title);

                string name = "";
                string ext = "";

                // A directory takes newname if given, with " - copy" added only when that equals
                // the source name in the same parent; otherwise it takes the source name, suffixed
                // in the same parent. Other items are XML files: newname "report" becomes
                // "report.xml" (the extension test is case-sensitive). With no newname,
                // "playlist.xml" pasted into its own parent becomes "playlist - copy.xml".
                if (mcopy.dirType == MediaItemType.MEDIA_ITEM_DIRECTORY)
                {
                    // cannot copy a directory with the same title
                    if (newname != "")
                    {
                        name = newname;
                        if ((mcopy.level == destinationlevel) && (mcopy.name == name)) name += " - copy";
                    }
                    else
                    {
                        name = mcopy.name;
                        if (mcopy.level == destinationlevel)
                            name += " - copy";
                    }
                }
                else
                {
                    if (newname != "")
                    {
                        ext = Path.GetExtension(newname);
                        if (ext != ".xml")
                            name = newname + ".xml";
                        else
                            name = newname;
                    }
                    else
                    {
                        name = mcopy.name;
                        if (mcopy.level == destinationlevel)
                        {
                            name = Path.GetFileNameWithoutExtension(name) + " - copy.xml";
                        }
                    }
                }

                // A name clash in the destination refuses the paste unless force is set. With
                // force, the existing item found in mex is reused instead of creating a new row.
                AjouteDebug("pasteDirectoryTELREVEX cherche si " + name + " existe dans le level " + destDirectory1.compteur);
                MediaItems mex = null;
                if (type == 0)
                {
                    mex = v.myTELREVEXHelper.TELREVEX.telrevexEVW.chercheMediaItemFromNameSQL(name, destDirectory1.compteur, 1);
                }
                if (type == 5)
                {
                    mex = v.myTELREVEXHelper.TELREVEX.telrevexEVW.chercheMediaItemFromNameSQL(name, destDirectory1.compteur, 5);
                }
                if((mex != null) && (!force))
                {
                    // already exists so cannot copy it here
                    AjouteDebug("pasteDirectoryTELREVEX error:" + path1 + " already exists in destination directory!");
                    return null;
                }

                AjouteDebug("pasteDirectoryTELREVEX title=" + title + " name=" + name);
                AjouteDebug("pasteDirectoryTELREVEX copy from1 " + path2 + " to " + path1 + "\\" + name);

                // Normal mode creates a row under destinationlevel with category 1 for videos or 5
                // for databases, the source's dirType, and the title and name chosen above.
                if (pasteContentMode == false)
                {
                    // OK , we can copy the directory
                    if (mex == null)
                    {
                        // create new MediaItem with title and name
                        if (type == 0)
                            mex = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(destinationlevel, 1, mcopy.dirType, v.myTELREVEXHelper.TELREVEX.myCompanyID,  title, name, 0, 0, v.telrevexUser.email);
                        if (type == 5)
                            mex = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(destinationlevel, 5, mcopy.dirType, v.myTELREVEXHelper.TELREVEX.myCompanyID, title, name, 0, 0, v.telrevexUser.email);
                    }
                    if (mex == null)
                    {
                        AjouteDebug("pasteDirectoryTELREVEX error:cannot create mei");
                        return null;
                    }
                    // The source's data is copied onto the new or reused item. Title is then set
                    // again, so the value chosen above is the one updateModifsMediaItems saves.
                    newID = mex.compteur;
                    // copy the mediaitem tile and variables at this new item
                    mex.CopyMediaItems(mcopy);

                    mex.title = title;

                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateModifsMediaItems(mex, v.telrevexUser.Compteur);

                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.finChangementPourMediaItem(0, 2, v.myTELREVEXHelper.TELREVEX.IDMachine, newID, (int)ModificationTarget.TARGET_MEDIA_ITEM, v.telrevexUser.email);    // to erase timestamp files, 2=write, 3=read
                }
                else
                    mex = destDirectory;   // only copy the content of the directory...

                // In content mode no row is created and the destination row receives the copy.
                newID = mex.compteur;

                // For a directory, content mode copies only the folder structure of path2 straight
                // into path1. Otherwise the whole tree goes into path1\name.
                if (mcopy.dirType == MediaItemType.MEDIA_ITEM_DIRECTORY)
                {
                    // if directory
                    if (pasteContentMode)
                    {
                        v.myTELREVEXHelper.TELREVEX.DirectoryCopyFoldersOnly(path2,  path1, true);
                        AjouteDebug("pasteDirectoryTELREVEX pasteContentMode=true, copied folders only from " + path2 + " to " + path1);
                    }
                    else
                        v.myTELREVEXHelper.TELREVEX.DirectoryCopy(path2,  path1 + "\\" + name, true);
                    AjouteDebug("pasteDirectoryTELREVEX newID=" + newID + " source=" + path2 + " dest=" + path1);

                    // For videos the source's legal parameter file and libraries are copied to
                    // newID. In content mode newID is the destination's id, so the source's file
                    // is written under the destination's id.
                    if (type == 0)
                    {
                        copieLegalFile(v, mcopy.compteur, newID);

                        v.myTELREVEXHelper.pasteMediaItemLibraries(mcopy, mex, v.telrevexUser);

                        return getMediasFromUserId(newID, 0, 1, 0, ArchivedFilter.ExcludeArchived);
                    }

                    // Databases copy only libraries. Since type is 0 or 5 here, the directory
                    // branch returns in each case.
                    if (type == 5)
                    {
                        v.myTELREVEXHelper.pasteMediaItemLibraries(mcopy, mex, v.telrevexUser);

                        return getMediasFromUserId(newID, 5, 1, 0, ArchivedFilter.ExcludeArchived);
                    }
                }
                else
                {
                    // copy xml file
                    fullname = getFullMediaItemName1(v, mcopy.compteur, "");
                    // For a file item, the disk paths of the source and of the receiving item are
                    // rebuilt from their rows. An empty relative path leaves the full name empty.
                    fullname = fullname.TrimEnd('\\');

                    if(fullname != "")
                        fullname = mediasDir + (type == 0 ? "\\videos\\" : "\\misc\\Databases\\") + fullname;

                    fullname1 = getFullMediaItemName1(v, mex.compteur, "");
                    fullname1 = fullname1.TrimEnd('\\');

                    if (fullname1 != "")
                        fullname1 = mediasDir + (type == 0 ? "\\videos\\" : "\\misc\\Databases\\") + fullname1;

                    AjouteDebug("pasteDirectoryTELREVEX copy from2 " + fullname + " to " + fullname1);

                    // creeTousDirectory is given the target file path before the copy, and
                    // File.Copy overwrites any file already there.
                    v.myTELREVEXHelper.TELREVEX.creeTousDirectory(fullname1);

                    if (File.Exists(fullname))
                    {
                        File.Copy(fullname, fullname1, true);

                        // With eraseAll on a database copy, every field's records are emptied, but
                        // only when the file has at least two fields. For example, a file with 3
                        // fields keeps its fields and loses all records. The file is then saved
                        // back to the copy's path.
                        if ((type == 5) & eraseAll)     // erase the content of the copied databases (to use an empty list)
                        {
                            myXML mw = new myXML();

                            mw = mw.loadMyXML(fullname1);
                            if (mw != null)
                            {
                                if ((mw.fields != null) && (mw.fields.Count >= 2))
                                {
                                    for (int i = 0; i < mw.fields.Count; i++)
                                    {
                                        mw.fields[i].records = new List<myRecord>();
                                    }
                                }
                            }
                            mw.saveMyXML(fullname1, false, false);
                        }
                    }

                    string icofullname, icofullname1;

                    // Thumbnail names are derived from the file paths. The .jpg thumbnail is
                    // copied first (creating its folder), then the same name with .png. Copy
                    // failures are swallowed, so a missing or locked thumbnail does not fail the
                    // paste.
                    icofullname = WindowsThumbnailProvider.getVignetteVideoTempName(fullname);
                    icofullname1 = WindowsThumbnailProvider.getVignetteVideoTempName(fullname1);

                    if(File.Exists(icofullname))
                    {
                        v.myTELREVEXHelper.TELREVEX.creeTousDirectory(icofullname1);
                        try
                        {
                            File.Copy(icofullname, icofullname1, true);
                        }
                        catch { }
                    }
                    icofullname = icofullname.Replace(".jpg", ".png");
                    icofullname1 = icofullname1.Replace(".jpg", ".png");
                    if (File.Exists(icofullname))
                    {
                        try
                        {
                            File.Copy(icofullname, icofullname1, true);
                        }
                        catch { }
                    }

                    if (mcopy.dirType == MediaItemType.MEDIA_ITEM_DIRECTORY)
                    {
                        if (type == 0)
                            return getMediasFromUserId(newID, 0, 1, 0, ArchivedFilter.ExcludeArchived);
                        if (type == 5)
                            return getMediasFromUserId(newID, 5, 0, 0, ArchivedFilter.ExcludeArchived);
                    }
                    else
                    {
                        // The untrimmed path of the new item's parent is checked for access.
                        // addMediaItem then builds a one-item list, with the sixth argument 1 for
                        // videos and 0 for databases.
                        string root = getFullMediaItemName1(v, mex.level, "");
                        AjouteDebug("pasteDirectoryTELREVEX root=" + root);

                        if (verifyIfUserCanAccessMedia(v, root, type, false, null, false) == null)
                        {
                            AjouteDebug("pasteDirectoryTELREVEX cannot access medias");
                            return null;
                        }
                        List<TelrevexAngMediaItem> newitems = new List<TelrevexAngMediaItem>();

                        if (type == 0) addMediaItem(v,  mex, newitems, root, 0, 1, false);
                        if (type == 5) addMediaItem(v,  mex, newitems, root, 5, 0, false);

                        return newitems;
                    }
                }

                if (type == 0)
                {
                    legalDocVerifeSiDoitMettreAJourFichier(v, destinationlevel);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged with their message, and the method returns null.
                AjouteDebug("error: Exception error:" + e.Message.ToString());
            }
            return null;
        }

        /// <summary>
        /// Copies item sourceId's legal parameter file to item destId. For sourceId 42 and destId
        /// 57, config_42.xml under mediasDir\misc\LegalParameters is loaded, its id is set to 57,
        /// and it is written as config_57.xml. A missing or unloadable source file ends the call
        /// after a debug entry, and exceptions are logged and not rethrown.
        /// </summary>
        void copieLegalFile(myViewBag v, int sourceId, int destId)
        {
            try
            {
                AjouteDebug("copieLegalFile: sourceId=" + sourceId + " destId=" + destId);

                legalParameters legalParameters = new legalParameters();
                string name = mediasDir + "\\misc\\LegalParameters\\config_" + sourceId + ".xml";

                AjouteDebug("copieLegalFile name=" + name);

                if (File.Exists(name) == false)
                {
                    AjouteDebug("copieLegalFile cannot get legalParameters:" + name);
                    return;
                }

                legalParameters = legalParameters.load(name);
                if (legalParameters == null)
                {
                    AjouteDebug("copieLegalFile  cannot load " + name);
                    return;
                }

                // The id stored inside the file is changed too, so the copy refers to the
                // destination item.
                legalParameters.id = destId;
                name = mediasDir + "\\misc\\LegalParameters\\config_" + destId + ".xml";

                legalParameters.write(name);

            }
            catch (Exception e)
            {
                AjouteDebug("copieLegalFile Exception error:" + e.Message.ToString());
            }
        }
    }
}
