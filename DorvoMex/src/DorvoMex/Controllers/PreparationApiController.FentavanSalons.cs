/*
 * Helpers of an API controller that read and change a company's tree of media folders, schedule
 * levels and users through tvtEVW SQL calls, and answer with status strings. One lists the files
 * under a media folder, with their start and end dates, in a spreadsheet. It saves the workbook
 * under the media directory and returns its URL in command1. Another works out the caller's
 * Redmine account name and may store it on the user record. The salon helpers take a fentavanInfo
 * holding root ids and a fentavanExchange naming a level, a playlist and a computer. They check
 * that the matching entries exist, delete what sits under the roots, or move a computer to the
 * matching schedule level. All but getmasterDbId catch exceptions and turn them into an error
 * string instead of throwing.
 */
using DevExpress.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web.Http;
using QuaviZo.sources;
using DorvoMex.Models;
using User = Redmine.User;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Takes the folder id from tvtParams.var1 and hands back the same tvtParams object. Its
        /// command1 holds "OK: " plus the workbook URL, "Error: UnAuthorized", "Error" or "Error:
        /// exception". Each early exit leaves nothing on disk; the file is written only after every
        /// check and the row building succeed.
        /// </summary>
        private TVTAwesomiumParams getAllMediasFromLevel(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            try
            {
                int id = tvtParams.var1;
                AjouteDebug("getAllMediasFromLevel id=" + id);
                // The trailing backslash is removed so that the StartsWith test and the Substring
                // below cut exactly one separator after this prefix. For example, with obj
                // "Root\Dir", a child named "Root\Dir\Sub\a.mp4" becomes "Sub\a.mp4".
                string obj = getFullMediaItemName1(v, id);
                obj = obj.TrimEnd('\\');
                // A null result is the only refusal case here; a non-null result is not used
                // further.
                var sok = verifyIfUserCanAccessMedia(v, obj, 0, false);
                if (sok == null)
                {

                    AjouteDebug("getAllMediasFromLevel UnAuthorized");
                    tvtParams.command1 = "Error: UnAuthorized";
                    return tvtParams;
                }
                MediaItems mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, id);
                // Goes on when dirType or type equals 1; only when both differ from 1 does it
                // answer "Error".
                if ((mi.dirType != 1) && (mi.type != 1))
                {
                    AjouteDebug("getAllMediasFromLevel error mi.dirType=" + mi.dirType + " type=" + mi.type);
                    tvtParams.command1 = "Error";
                    return tvtParams;
                }
                // A null list is reported as an error, but an empty list passes and produces a
                // sheet with only the header row and "Nombre=0".
                List<MediaItems> ml = v.myTVTHelper.getAllChildMedias(mi);
                if (ml == null)
                {
                    AjouteDebug("getAllMediasFromLevel no child");
                    tvtParams.command1 = "Error";
                    return tvtParams;
                }
                List<getAllMediasFromLevelItem> rm = new List<getAllMediasFromLevelItem>();
                AjouteDebug("getAllMediasFromLeve ml.Count=" + ml.Count);
                for (int i = 0; i < ml.Count; i++)
                {
                    // Only entries whose dirType is 0 become rows; other children are skipped
                    // silently.
                    if (ml[i].dirType == 0)
                    {
                        string theName = getFullMediaItemName1(v, ml[i].compteur);
                        theName = theName.TrimEnd('\\');
                        // Children whose full name does not begin with the folder's own name are
                        // left out of the listing.
                        if (theName.StartsWith(obj))
                        {
                            theName = theName.Substring(obj.Length + 1);
                            // A non-empty title replaces the file part while keeping the relative
                            // folder. "Sub\a.mp4" with title "Promo" gives "Sub\Promo". A name
                            // with no folder gives an empty directory part, so the result is
                            // "\Promo".
                            if (ml[i].title != "")
                            {
                                string sp = Path.GetDirectoryName(theName);
                                theName = sp + "\\" + ml[i].title;
                            }
                            getAllMediasFromLevelItem gi = new getAllMediasFromLevelItem();
                            gi.name = theName;
                            // Trailing commas are trimmed before prendConditions parses the
                            // condition. A start or end is copied onto the item only when it
                            // differs from the DateTime(2000, 1, 1) marker, which later means
                            // "leave the cell blank".
                            if (ml[i].condSEI != "")
                            {
                                timeConditions tc = prendConditions(v, ml[i].condSEI.TrimEnd(','));
                                if (tc.sd != new DateTime(2000, 1, 1)) gi.sd = tc.sd;
                                if (tc.ed != new DateTime(2000, 1, 1)) gi.ed = tc.ed;
                            }
                            rm.Add(gi);
                        }
                    }
                }
                // Rows follow the ordering defined by getAllMediasFromLevelItem's own comparison,
                // not the order returned by getAllChildMedias.
                rm.Sort();
                Workbook workbook = new Workbook();
                Worksheet worksheet = workbook.Worksheets[0];
                workbook.Worksheets.ActiveWorksheet = workbook.Worksheets[0];
                workbook.Unit = DevExpress.Office.DocumentUnit.Point;
                // All cell writes sit between BeginUpdate and the EndUpdate below, so the sheet is
                // updated in one batch.
                workbook.BeginUpdate();
                // Dates are written as text in the French culture with the pattern dd/MM/yyyy
                // HH:mm, not as spreadsheet date values.
                CultureInfo ci = new CultureInfo("fr-FR");
                string cn = "";
                cn = "A" + '1';
                Cell cell = worksheet.Cells[cn];
                cell.Value = "Date de début";
                cn = "B" + '1';
                cell = worksheet.Cells[cn];
                cell.Value = "Date de fin";
                cn = "C" + '1';
                cell = worksheet.Cells[cn];
                cell.Value = "Nom de fichier";
                cn = "D" + '1';
                cell = worksheet.Cells[cn];
                // D1 carries the number of listed files. With three matching children it reads
                // "Nombre=3".
                cell.Value = "Nombre=" + rm.Count;
                worksheet.Columns["A"].WidthInCharacters = 20;
                worksheet.Columns["B"].WidthInCharacters = 20;
                worksheet.Columns["C"].WidthInCharacters = 100;
                // Data starts on row 2 under the headers: item k goes to row k + 2, so the first
                // item lands in A2, B2 and C2.
                int j = 2;
                for (int k = 0; k < rm.Count; k++)
                {
                    // A date equal to the marker value leaves its A or B cell empty, while the
                    // name in column C is always written.
                    if (rm[k].sd != new DateTime(2000, 1, 1))
                    {
                        cn = "A" + j;
                        cell = worksheet.Cells[cn];
                        cell.Value = rm[k].sd.ToString("dd/MM/yyyy HH:mm", ci);
                    }
                    if (rm[k].ed != new DateTime(2000, 1, 1))
                    {
                        cn = "B" + j;
                        cell = worksheet.Cells[cn];
                        cell.Value = rm[k].ed.ToString("dd/MM/yyyy HH:mm", ci);
                    }
                    cn = "C" + j;
                    cell = worksheet.Cells[cn];
                    cell.Value = rm[k].name;
                    j++;
                }
                workbook.EndUpdate();
                //
                // On sauve le fichier
                //
                string name = mi.name;
                // The file name is the folder's own name plus "_fileList.xlsx", stored in the
                // "bis" subfolder of mediasDir. For a folder named "Menu" the result is mediasDir
                // + "bis\Menu_fileList.xlsx".
                string newDest = name + "_fileList.xlsx";
                string destFilename = mediasDir + "bis\\" + newDest;
                // sanitizeFilename is applied to the whole destination path. creeTousDirectory
                // then runs before SaveDocument, so a missing "bis" folder does not make the save
                // fail.
                destFilename = sanitizeFilename(destFilename);
                AjouteDebug("getAllMediasFromLevel destFilename=" + destFilename);
                creeTousDirectory(destFilename);
                workbook.SaveDocument(destFilename, DocumentFormat.OpenXml);
                //
                // On prépare le retour
                //
                newDest = newDest.Replace("\\", "/");
                newDest = newDest.Replace(" ", "%20");
                newDest = mediasURL + "bis/" + newDest;
                AjouteDebug("getAllMediasFromLevel finalName=" + newDest);
                tvtParams.command1 = "OK: " + newDest;
                AjouteDebug("getAllMediasFromLevel count=" + rm.Count + " ls=" + SerializeObject(rm));
                return tvtParams;
            }
            catch (Exception ex)
            {
                // The exception message goes only to the debug log; the caller sees just "Error:
                // exception".
                AjouteDebug("getAllMediasFromLevel Exception error:" + ex.Message.ToString());
                tvtParams.command1 = "Error: exception";
            }

            return tvtParams;

        }

        /// <summary>
        /// Returns "OK: " plus the account name, "NotFound: " plus the tried name, or an "Error:
        /// ..." text. A name is first taken from the current user's redmineUser, then from the user
        /// found by logasEmail. When neither gives a known account, tvtParams.command1 is tried as
        /// the account name.
        /// </summary>
        private string verifieRedmineUser(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            try
            {
                redmineDatas rd = null;
                User ru = null;
                AjouteDebug("verifieRedmineUser v.tvtUser.redmineUser=" + v.tvtUser.redmineUser);
                string name = "";
                if (v.tvtUser.redmineUser != "")
                {
                    name = v.tvtUser.redmineUser;
                }
                else
                {
                    if (v.logasEmail != "")
                    {
                        // Used only when the current user has no Redmine name stored. A missing
                        // user or an empty redmineUser leaves name empty.
                        TVTUser user = v.myTVTHelper.TVT.tvtEVW.getTVTUserSQL(v.logasEmail, 0, 0);
                        if (user != null)
                        {
                            user.putArgument();
                            AjouteDebug("verifieRedmineUser case logasEmail  user.redmineUser=" + user.redmineUser);
                            if (user.redmineUser != "")
                            {
                                name = user.redmineUser;
                            }

                        }
                    }
                }
                // A known name that exists in Redmine ends the method with OK. A known name that
                // Redmine does not know falls through to the command1 check below, keeping rd for
                // reuse.
                if (name != "")
                {
                    rd = getRedmineDatas();
                    if (rd == null)
                    {
                        AjouteDebug("verifieRedmineUser cannot get redmineDatas");
                        return "Error: cannot get redmineDatas";
                    }

                    ru = rd.getUser(name);
                    if (ru != null)
                    {
                        AjouteDebug("verifieRedmineUser " + name + " found");
                        return "OK: " + name;
                    }
                }
                else
                {
                    // With no name at all, only users whose ReadOnlyAdminUsers right is non-zero
                    // may go on to try command1; everyone else gets an error.
                    if (v.tvtUser.R.rights[(int)TVTUserRights.ReadOnlyAdminUsers] == 0)
                    {
                        AjouteDebug("verifieRedmineUser no redmine user and not a site admin");
                        return "Error: no redmine user and not a site admins";
                    }
                }
                // With nothing in command1 there is no candidate left, so the answer is "NotFound:
                // " with an empty name.
                if (tvtParams.command1 == "")
                {
                    AjouteDebug("verifieRedmineUser nothing in command1!");
                    return "NotFound: ";

                }
                // rd is fetched here only when the first branch did not already load it.
                if (rd == null)
                {
                    rd = getRedmineDatas();
                    if (rd == null)
                    {
                        AjouteDebug("verifieRedmineUser cannot get redmineDatas1");
                        return "Error: cannot get redmineDatas";
                    }
                }
                // A Redmine account named exactly as command1 is accepted even when an earlier
                // name was found and rejected.
                ru = rd.getUser(tvtParams.command1);
                if (ru != null)
                {
                    AjouteDebug("verifieRedmineUser " + tvtParams.command1 + " found for command1");
                    // The name is stored only when it differs from the current user's stored one.
                    // The record of v.tvtUser gets the new name and the current time before
                    // TVTUserUpdate persists it. For example, with redmineUser "" and command1
                    // "abc" known to Redmine, "abc" is saved and "OK: abc" returned.
                    if (v.tvtUser.redmineUser != tvtParams.command1)
                    {
                        AjouteDebug("verifieRedmineUser save redmine User");
                        v.tvtUser.putArgument();
                        v.tvtUser.lastModified = DateTime.Now;
                        v.tvtUser.redmineUser = tvtParams.command1;
                        v.tvtUser.faitArgument();
                        v.myTVTHelper.TVT.tvtEVW.TVTUserUpdate(v.tvtUser);
                    }
                    return "OK: " + v.tvtUser.redmineUser;
                }
                AjouteDebug("verifieRedmineUser cannot find user");
                return "NotFound: " + tvtParams.command1;
            }
            catch (Exception ex)
            {
                // Any failure, including a missing tvtUser, ends as "Error: exception" with the
                // message only logged.
                AjouteDebug("verifieRedmineUser Exception error:" + ex.Message.ToString());
                return "Error: exception";
            }
        }

        /// <summary>
        /// Looks only at the direct children of id and returns the compteur of the first one named
        /// masterdb.xml, in any letter case. It returns 0 when the list is null, empty or has no
        /// such entry; this method has no exception handling of its own.
        /// </summary>
        int getmasterDbId(myViewBag v, int id)
        {
            List<MediaItems> ml = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, id);
            if ((ml != null) && (ml.Count > 0))
            {
                for (int j = 0; j < ml.Count; j++)
                {
                    if (ml[j].name.ToLower() == "masterdb.xml")
                        return ml[j].compteur;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns an empty string when every entry is found. A missing root list, a missing level
        /// entry or a missing brand user returns one message at once. Other missing items are
        /// gathered in rm, one per line, and all of them are returned together.
        /// </summary>
        private string fentavanVerifieSalon(myViewBag v, fentavanInfo pi, fentavanExchange pe)
        {
            string rm = "";
            try
            {

                int playlistId = 0;
                int headMediaId = 0;
                int i;
                // The level name is matched in two lowercase forms, as written and with spaces
                // turned into underscores. "Grand Hall" is tried as "grand hall" and "grand_hall".
                string fec = pe.playlistLevel.ToLower();
                string fec1 = fec.Replace(' ', '_');
                //
                // trouve la playlist id
                //
                List<MediaItems> mis = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, pi.playlistSalonId);
                if ((mis == null) || (mis.Count == 0))
                {
                    AjouteDebug("fentavanCreeSalon error1");
                    return "fentavanCreeSalon error1";
                }
                // The first child matching either form wins. No match leaves playlistId at 0,
                // which is checked only after all three root lookups, so the logs show each id.
                for (i = 0; i < mis.Count; i++)
                {
                    string lname = mis[i].name.ToLower();
                    if ((lname == fec) || (lname == fec1))
                    {
                        playlistId = mis[i].compteur;
                        break;
                    }
                }
                AjouteDebug("fentavanCreeSalon playlistId=" + playlistId);
                //
                // trouve le media de tete
                //

                mis = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, pi.mediaSalonId);
                if ((mis == null) || (mis.Count == 0))
                {
                    AjouteDebug("fentavanCreeSalon error2");
                    return "fentavanCreeSalon error2";
                }
                for (i = 0; i < mis.Count; i++)
                {
                    string lname = mis[i].name.ToLower();
                    if ((lname == fec) || (lname == fec1))
                    {
                        headMediaId = mis[i].compteur;
                        break;
                    }
                }
                AjouteDebug("fentavanCreeSalon headMediaId=" + headMediaId);
                //
                // trouve le scheduleId
                //
                int niv0sc = pi.gallevioSalonScheduleLevelId;
                int scheduleId = 0;
                // Only the exact value "FID" switches to the fiducial ids. Any other value,
                // including "", uses the gallevio ids.
                if (pe.fournisseur == "FID")
                {
                    niv0sc = pi.fiducialSalonScheduleLevelId;
                }
                ScheduleLevels sl0 = null;
                // The schedule level root comes from the gallevio or fiducial id chosen just
                // above, and its children are matched on the same two name forms.
                List<ScheduleLevels> lsl = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, niv0sc, 1);

                if ((lsl == null) || (lsl.Count == 0))
                {
                    AjouteDebug("fentavanCreeSalon error3");
                    return "fentavanCreeSalon error3";
                }
                for (i = 0; i < lsl.Count; i++)
                {
                    string lname = lsl[i].name.ToLower();
                    if ((lname == fec) || (lname == fec1))
                    {
                        scheduleId = lsl[i].compteur;
                        sl0 = lsl[i];
                        break;
                    }
                }
                AjouteDebug("fentavanCreeSalon scheduleId=" + scheduleId);

                // If any of the three level lookups failed, the check stops here and reports all
                // three ids, for example "headMediaId=12 scheduleId=0 playlistID=40".
                if ((headMediaId == 0) || (scheduleId == 0) || (playlistId == 0))
                {
                    AjouteDebug("fentavanCreeSalon error4");
                    return "fentavanCreeSalon error4 for " + pe.playlistName + " headMediaId=" + headMediaId + " scheduleId=" + scheduleId + " playlistID=" + playlistId;
                }
                //
                // trouve les fichiers internes
                //
                // dans la playlistMediaId
                //
                int salonPlaylistId = 0;
                int salonMediaId = 0;
                // Inside each level, entries must match pe.playlistName exactly, letter case
                // included, unlike the case-insensitive level lookups above.
                mis = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, playlistId);
                if ((mis != null) && (mis.Count > 0))
                {
                    for (i = 0; i < mis.Count; i++)
                    {
                        if (mis[i].name == pe.playlistName)
                        {
                            AjouteDebug("fentavanCreeSalon A2");
                            salonPlaylistId = mis[i].compteur;
                            break;
                        }
                    }
                }
                if (salonPlaylistId == 0)
                {
                    // Messages are joined with CRLF, and the first one gets no leading separator.
                    if (rm != "") rm += "\r\n";
                    rm += "cannot find salonPlaylistId for " + pe.playlistName;
                }
                mis = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, headMediaId);
                if ((mis != null) && (mis.Count > 0))
                {
                    for (i = 0; i < mis.Count; i++)
                    {
                        if (mis[i].name == pe.playlistName)
                        {
                            AjouteDebug("fentavanCreeSalon A2");
                            salonMediaId = mis[i].compteur;
                            break;
                        }
                    }
                }
                if (salonMediaId == 0)
                {
                    if (rm != "") rm += "\r\n";
                    rm += "cannot find mediaId for " + pe.playlistName;
                }
                int scheduleLevelId = 0;
                // Schedule entries are searched among the children of the level found at
                // scheduleId.
                List<ScheduleLevels> lsls = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, scheduleId, 1);
                if ((lsls != null) && (lsls.Count > 0))
                {
                    for (i = 0; i < lsls.Count; i++)
                    {
                        if (lsls[i].name == pe.playlistName)
                        {
                            scheduleLevelId = lsls[i].compteur;
                            break;
                        }
                    }
                }
                if (scheduleLevelId == 0)
                {
                    if (rm != "") rm += "\r\n";
                    rm += "cannot find scheduleLevelId for " + pe.playlistName;
                }
                //
                // trouve le user de marque
                //
                int niv0ug = pi.gallevioMarquesUserId;
                // verifName keeps the plain playlist name for the final user match. For FID, " f"
                // is added to both level forms before the brand user is looked up, so "Grand Hall"
                // is matched as "grand hall f" or "grand_hall f".
                string verifName = pe.playlistName;
                if (pe.fournisseur == "FID")
                {
                    niv0ug = pi.fiducialMarquesUserId;
                    fec += " f";
                    fec1 += " f";
                }
                TVTUser t0ug = null;
                List<TVTUser> ltug = v.myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(v.myTVTHelper.TVT.myCompanyID, false, niv0ug, 1);
                if ((ltug != null) && (ltug.Count > 0))
                {
                    for (i = 0; i < ltug.Count; i++)
                    {
                        string lname = ltug[i].Name.ToLower();
                        if ((lname == fec) || (lname == fec1))
                        {
                            t0ug = ltug[i];
                            break;
                        }
                    }
                }
                // A missing brand user is a hard stop and drops any messages already gathered in
                // rm.
                if (t0ug == null)
                {
                    AjouteDebug("fentavanCreeSalon error9");
                    return "fentavanCreeSalon error9";
                }
                //
                // trouve the user
                //
                TVTUser found = null;
                // The salon user must be a direct child of the brand user and carry exactly the
                // playlist name.
                List<TVTUser> usersSalonPlaylist = v.myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(v.myTVTHelper.TVT.myCompanyID, false, t0ug.Compteur, 1);
                if ((usersSalonPlaylist != null) && (usersSalonPlaylist.Count > 0))
                {
                    for (i = 0; i < usersSalonPlaylist.Count; i++)
                    {
                        if (usersSalonPlaylist[i].Name == verifName)
                        {
                            if (found != null)
                            {
                                if (rm != "") rm += "\r\n";
                                rm += "several time the same user " + verifName;
                            }
                            else
                                found = usersSalonPlaylist[i];
                            break;

                        }
                    }
                }
                if (found == null)
                {
                    if (rm != "") rm += "\r\n";
                    rm += "cannot find ug for " + pe.playlistName;
                }
            }
            catch (Exception ex)
            {
                // The exception text is appended after any messages already gathered, so the
                // caller gets both.
                AjouteDebug("fentavanCreeSalon Exception error:" + ex.Message.ToString());
                if (rm != "") rm += "\r\n";
                rm += "fentavanCreeSalon Exception error:" + ex.Message.ToString();
            }
            return rm;
        }

        /// <summary>
        /// Clears what hangs under the salon roots while keeping the roots' own children. It
        /// deletes the grandchildren of the playlist root and of the media root, the schedule
        /// levels two steps under both the gallevio and fiducial schedule roots, and the users two
        /// steps under both brand-user roots. It returns an empty string on success.
        /// </summary>
        private string fentavanDeleteSalon(myViewBag v, fentavanInfo pi)
        {
            string rm = "";
            try
            {

                int playlistId = 0;
                int headMediaId = 0;
                int i, j;
                //
                // trouve la playlist id
                //
                List<MediaItems> mis = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, pi.playlistSalonId);
                // An empty or missing playlist root stops the method before anything is deleted.
                if ((mis == null) || (mis.Count == 0))
                {
                    AjouteDebug("fentavanCreeSalon error1");
                    return "fentavanCreeSalon error1";
                }
                for (i = 0; i < mis.Count; i++)
                {
                    playlistId = mis[i].compteur;
                    AjouteDebug("fentavanCreeSalon pplaylist doit supprimer Marque" + mis[i].name);
                    List<MediaItems> llm = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, playlistId);
                    if ((llm != null) && (llm.Count != 0))
                    {
                        for (j = 0; j < llm.Count; j++)
                        {
                            AjouteDebug("fentavanCreeSalon playlist doit supprimer " + llm[j].name);
                            // Each playlist grandchild is deleted with deleteDirectoryTVT and the
                            // argument 5, while media grandchildren below use 0.
                            deleteDirectoryTVT(llm[j].compteur,5);
                        }
                    }
                }
                //
                // trouve le media de tete
                //

                mis = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, pi.mediaSalonId);
                // By this point the playlist deletions have already run, so an empty media root
                // returns error2 with those deletions kept.
                if ((mis == null) || (mis.Count == 0))
                {
                    AjouteDebug("fentavanCreeSalon error2");
                    return "fentavanCreeSalon error2";
                }
                for (i = 0; i < mis.Count; i++)
                {
                    headMediaId = mis[i].compteur;
                    AjouteDebug("fentavanCreeSalon media doit supprimer Marque " + mis[i].name);
                    List<MediaItems> llm = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, headMediaId);
                    if ((llm != null) && (llm.Count != 0))
                    {
                        for (j = 0; j < llm.Count; j++)
                        {
                            AjouteDebug("fentavanCreeSalon media doit supprimer " + llm[j].name);
                            deleteDirectoryTVT(llm[j].compteur,0);
                        }
                    }
                }
                AjouteDebug("fentavanCreeSalon headMediaId=" + headMediaId);
                //
                // trouve le scheduleId
                //
                int niv0sc = pi.gallevioSalonScheduleLevelId;

                List<ScheduleLevels> lsl = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, niv0sc, 1);

                if ((lsl == null) || (lsl.Count == 0))
                {
                    AjouteDebug("fentavanCreeSalon error3");
                    return "fentavanCreeSalon error3";
                }
                for (i = 0; i < lsl.Count; i++)
                {
                    int scheduleId = lsl[i].compteur;
                    AjouteDebug("fentavanCreeSalon schedule GALLEVIO doit supprimer Marque " + lsl[i].name);
                    List<ScheduleLevels> lsl2 = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, scheduleId, 1);
                    if ((lsl2 != null) && (lsl2.Count != 0))
                    {
                        for (j = 0; j < lsl2.Count; j++)
                        {
                            AjouteDebug("fentavanCreeSalon schedule GALLEVIO doit supprimer " + lsl2[j].name);
                            // scheduleLevelsDeleteLevel takes its level id in var1, so a fresh
                            // parameter object is built for each level. Its return value is
                            // ignored.
                            TVTAwesomiumParams tp = new TVTAwesomiumParams();
                            tp.var1 = lsl2[j].compteur;
                            scheduleLevelsDeleteLevel(v, tp);
                        }
                    }

                }
                niv0sc = pi.fiducialSalonScheduleLevelId;
                lsl = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, niv0sc, 1);

                // The fiducial root is checked only after all gallevio schedule levels are gone,
                // so error3 here leaves that earlier work in place.
                if ((lsl == null) || (lsl.Count == 0))
                {
                    AjouteDebug("fentavanCreeSalon error3");
                    return "fentavanCreeSalon error3";
                }
                for (i = 0; i < lsl.Count; i++)
                {
                    int scheduleId = lsl[i].compteur;
                    AjouteDebug("fentavanCreeSalon schedule FID doit supprimer MARQUE " + lsl[i].name);
                    List<ScheduleLevels> lsl2 = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, scheduleId, 1);
                    if ((lsl2 != null) && (lsl2.Count != 0))
                    {
                        for (j = 0; j < lsl2.Count; j++)
                        {
                            AjouteDebug("fentavanCreeSalon schedule FID doit supprimer " + lsl2[j].name);
                            TVTAwesomiumParams tp = new TVTAwesomiumParams();
                            tp.var1 = lsl2[j].compteur;
                            scheduleLevelsDeleteLevel(v, tp);
                        }
                    }
                }
                //
                // trouve le user de marque GALLEVIO
                //
                int niv0ug = pi.gallevioMarquesUserId;
                TVTUser t0ug = null;
                // Unlike the media and schedule roots, an empty or missing brand-user list is not
                // an error; that group is skipped and the method goes on.
                List<TVTUser> ltug = v.myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(v.myTVTHelper.TVT.myCompanyID, false, niv0ug, 1);
                if ((ltug != null) && (ltug.Count > 0))
                {
                    for (i = 0; i < ltug.Count; i++)
                    {
                        t0ug = ltug[i];
                        AjouteDebug("fentavanCreeSalon user DIG doit supprimer Marque " + ltug[i].Name);
                        List<TVTUser> lut = v.myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(v.myTVTHelper.TVT.myCompanyID, false, ltug[i].Compteur, 1);
                        if ((lut != null) && (lut.Count > 0))
                        {
                            for (j = 0; j < lut.Count; j++)
                            {
                                AjouteDebug("fentavanCreeSalon user DIG doit supprimer " + lut[j].Name);
                                // Every user under each brand user is deleted, with true as the
                                // second argument of deleteUser.
                                deleteUser(lut[j].Compteur,true);
                            }
                        }
                    }
                }
                //
                // trouve le user de marque FID
                //
                niv0ug = pi.fiducialMarquesUserId;
                t0ug = null;
                ltug = v.myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(v.myTVTHelper.TVT.myCompanyID, false, niv0ug, 1);
                if ((ltug != null) && (ltug.Count > 0))
                {
                    for (i = 0; i < ltug.Count; i++)
                    {
                        t0ug = ltug[i];
                        AjouteDebug("fentavanCreeSalon user FID doit supprimer Marque " + ltug[i].Name);
                        List<TVTUser> lut = v.myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(v.myTVTHelper.TVT.myCompanyID, false, ltug[i].Compteur, 1);
                        if ((lut != null) && (lut.Count > 0))
                        {
                            for (j = 0; j < lut.Count; j++)
                            {
                                AjouteDebug("fentavanCreeSalon user DIG doit supprimer " + lut[j].Name);
                                deleteUser(lut[j].Compteur, true);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Whatever was deleted before the exception stays deleted; only the message tells
                // the caller that the clean-up stopped partway.
                AjouteDebug("fentavanCreeSalon Exception error:" + ex.Message.ToString());
                rm += "fentavanCreeSalon Exception error:" + ex.Message.ToString();
            }
            return rm;
        }

        /// <summary>
        /// Looks for computers at level 1655 whose PCName matches pe.nomDiffuseur in any letter
        /// case. For each, it finds the salon's schedule entry the same way as
        /// fentavanVerifieSalon, saves it as the computer's schedule level and sends the new level
        /// name to that computer. It returns an empty string unless an exception occurs; lookup
        /// failures are only logged.
        /// </summary>
        private string fentavanMigreDiffuseur(myViewBag v, List<everyWhereDatas> ewl, fentavanInfo pi, fentavanExchange pe)
        {
            string rm = "";
            try
            {

                AjouteDebug("fentavanMigreDiffuseur A1");
                // A null computer list returns at once with no error text.
                if (ewl == null) return "";
                AjouteDebug("fentavanMigreDiffuseur ewl.Count=" + ewl.Count);
                for (int j = 0; j < ewl.Count; j++)
                {
                    int level = ewl[j].computer.level;
                    AjouteDebug("fentavanMigreDiffuseur name=" + ewl[j].computer.PCName + " level = " + ewl[j].computer.level);
                    if (level == 1655)
                    {
                        AjouteDebug("fentavanMigreDiffuseur compare " + ewl[j].computer.PCName + " avec " + pe.playlistName);
                        if (ewl[j].computer.PCName.ToLower() == pe.nomDiffuseur.ToLower())
                        {
                            AjouteDebug("fentavanMigreDiffuseur doit migrer " + ewl[j].computer.PCName + " vers " + pe.playlistName);
                            //
                            // Recherche du scheduleLevel
                            //
                            string fec = pe.playlistLevel.ToLower();
                            string fec1 = fec.Replace(' ', '_');
                            int niv0sc = pi.gallevioSalonScheduleLevelId;
                            int scheduleId = 0;
                            int scheduleLevelFound = 0;
                            if (pe.fournisseur == "FID")
                            {
                                niv0sc = pi.fiducialSalonScheduleLevelId;
                            }
                            ScheduleLevels sl0 = null;
                            List<ScheduleLevels> lsl = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, niv0sc, 1);

                            if ((lsl == null) || (lsl.Count == 0))
                            {
                                AjouteDebug("fentavanMigreDiffuseur cannot get sll");
                                // A missing schedule root skips only this computer; the loop goes
                                // on with the rest.
                                continue;
                            }
                            for (int i = 0; i < lsl.Count; i++)
                            {
                                string lname = lsl[i].name.ToLower();
                                if ((lname == fec) || (lname == fec1))
                                {
                                    scheduleId = lsl[i].compteur;
                                    sl0 = lsl[i];
                                    break;
                                }
                            }
                            // scheduleLevelFound stays 0 when either the level or the playlist
                            // entry is missing, and that computer is then left unchanged.
                            if (scheduleId != 0)
                            {
                                List<ScheduleLevels> lsls = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, scheduleId, 1);
                                if ((lsls != null) && (lsls.Count > 0))
                                {
                                    for (int i = 0; i < lsls.Count; i++)
                                    {
                                        if (lsls[i].name == pe.playlistName)
                                        {
                                            scheduleLevelFound = lsls[i].compteur;
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                AjouteDebug("fentavanMigreDiffuseur aucun schedule trouvé!");
                            }
                            if (scheduleLevelFound != 0)
                            {
                                string fullScheduleName = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, scheduleLevelFound);
                                AjouteDebug("fentavanMigreDiffuseur scheduleLevelId=" + scheduleLevelFound + " fullScheduleName=" + fullScheduleName);
                                // A connection is opened for each matching computer, used for one
                                // command and closed through StopSession1 afterwards.
                                everyWhereConnection myEveryWhereConnection = configureEVW(v,true);
                                if (myEveryWhereConnection.status)
                                {
                                    int pcId = ewl[j].computer.counterID;
                                    string com = "";
                                    // The new schedule level is saved before the command is sent,
                                    // and the text returned in com is not looked at.
                                    v.myTVTHelper.saveComputerScheduleLevel(pcId, scheduleLevelFound, fullScheduleName, ref com);
                                    List<int> lid = new List<int>();
                                    lid.Add(pcId);
                                    // The command text joins "1", the connection's myNumID and
                                    // "059" with "!", then "¤", the full schedule name and a
                                    // closing "$". With myNumID 7 and name "A\B" it is
                                    // "1!7!059¤A\B$".
                                    string fs = "1!" + myEveryWhereConnection.myNumID.ToString() + "!059¤" + fullScheduleName + "$";
                                    // The command goes only to this computer, passed as a
                                    // one-element id array.
                                    myEveryWhereConnection.oserviceEVW.sendCommandPPCDebut1(lid.ToArray(), fs, myEveryWhereConnection.myNumID);
                                    myEveryWhereConnection.oserviceEVW.StopSession1(myEveryWhereConnection.myNumID);
                                }
                                else
                                {
                                    AjouteDebug("fentavanMigreDiffuseur myEveryWhereConnection.status = false!");
                                }

                            }
                            else
                            {
                                AjouteDebug("fentavanMigreDiffuseur aucun schedule trouvé1!");
                            }


                        }
                    }
                }


            }
            catch (Exception ex)
            {
                AjouteDebug("fentavanMigreDiffuseur Exception error:" + ex.Message.ToString());
                // An exception stops the rest of the loop, so computers later in ewl are not
                // migrated.
                rm += "fentavanMigreDiffuseur Exception error:" + ex.Message.ToString();
            }
            return rm;
        }
    }
}
