/*
 * Deletes media items and the references to them, and answers folder-navigation queries for the
 * media tree of the current user. deleteMediaTVT1 has two modes. With deleteFromPlaylist set, it
 * calls deleteMediaFromDatabase for the item, or for each file under a folder, to remove the rows
 * that point at it from masterdb.xml databases. Otherwise it archives the item, or removes it from
 * disk and from the SQL media table and then signals the change. tvtGetMediaItemDirectories and
 * tvtGetMediaItemDirectoriesFromName return semicolon-separated chains of folder ids.
 * getMultiZonesXMLFiles lists one level of a multizone folder and relies on isPathInsideBase to
 * keep the requested subfolder under its root. All of these use the shared mediasDir and mediasURL
 * values and a myViewBag that carries the user and the helper objects.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Http;
using DorvoMex.Models;
using QuaviZo.sources;
using System.Web.SessionState;
using DevExpress.Spreadsheet;
using System.Xml.Serialization;
using System.Net.PeerToPeer;
using System.Net.Http.Headers;
using System.Drawing.Design;
using System.Drawing.Imaging;
using System.Runtime.Remoting;
using System.Runtime.ExceptionServices;
using System.Web.UI.WebControls;

using System.Net.Http;
using System.Web.Http.Results;
using DorvoMex.Providers;
using System.Security.Claims;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.IdentityModel.Tokens;
using System.Runtime.Caching;
using System.Data.Common;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Returns the sources of the databases it changed, joined by ';', or "" when it changed
        /// none. For each link in mdl it resolves the database path, checks access and scans
        /// masterdb.xml for rows that reference mdl[i].mediaId. It then passes the first-field
        /// values of those rows to deleteDatasFromTable3 and updates the database's modified date.
        /// deleteMediaTVT1 calls it only in its deleteFromPlaylist mode, so the media file itself
        /// is left on disk.
        /// </summary>
        string deleteMediaFromDatabase(myViewBag v, List<TVTMediasDatabase> mdl)
        {
            // Grows one source per database actually modified, e.g.
            // "shopA\masterdb.xml;shopB\masterdb.xml". A database where no row matched adds
            // nothing.
            string res = "";
            try
            {
                AjouteDebug("deleteMediaFromDatabase");
                if (mdl == null || mdl.Count == 0) return res;
                // The low four bits of webAccessval1 select the user's access space. For example,
                // webAccessval1 = 0x24 gives 0x24 & 0xF = 4, so the method returns "" and no
                // database is touched for that user.
                int esp = v.tvtUser.webAccessval1 & 0xF;
                if (esp == 4 || esp == 5)
                {
                    // PWA et JS utilisateur normal : pas de suppression dans les database
                    return "";
                }
                for (int i = 0; i < mdl.Count; i++)
                {
                    // The trailing backslash is trimmed so that Path.GetFileName below returns the
                    // last segment. With "x\masterdb.xml\" it would return "" and the masterdb.xml
                    // test would never match.
                    string sSource = getFullMediaItemName1(v, mdl[i].dataBaseId);
                    sSource = sSource.TrimEnd('\\');
                    AjouteDebug("deleteMediaFromDatabase source=" + sSource);
                    // A null result from the access check with type 5 skips this database without
                    // logging or adding to res. Processing then moves to the next link.
                    if (verifyIfUserCanAccessMedia(v, sSource, 5) != null)
                    {
                        AjouteDebug("deleteMediaFromDatabase autorisé");
                        // edl collects the row keys to delete for this one database. A new list is
                        // created per link, so keys never carry over from one database to the
                        // next.
                        EmployeeDeleteList edl = new EmployeeDeleteList();
                        edl.databaseId = mdl[i].dataBaseId;
                        string fileName = mediasDir + "\\misc\\databases\\" + sSource;
                        AjouteDebug("deleteMediaFromDatabase filename=" + fileName);
                        // si fichier de type masterxml
                        if (String.Compare("masterdb.xml", Path.GetFileName(fileName), StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            AjouteDebug("deleteMediaFromDatabase load " + fileName);
                            myXML mxd = new myXML();
                            mxd = mxd.loadMyXML(fileName);
                            // When the XML cannot be loaded or has no rows, only a log line is
                            // written. edl stays empty and nothing is deleted.
                            if (mxd == null || mxd.fields == null || mxd.fields.Count < 2 || mxd.fields[0].records == null || mxd.fields[0].records.Count == 0)
                            {
                                AjouteDebug("deleteMediaFromDatabase cannot load database");
                            }
                            else
                            {
                                // check media with field 9 = ""
                                for (int j = 0; j < mxd.fields[0].records.Count; j++)
                                {
                                    string v1 = mxd.fields[9].records[j].val;
                                    AjouteDebug("deleteMediaFromDatabase  val=" + v1);
                                    // A non-empty value without ';' is treated as a single media
                                    // reference. It is matched through the record's numeric id,
                                    // not its text. Empty values and ';'-separated lists go to the
                                    // path-matching branch.
                                    if (v1 != "" && !v1.Contains(';'))
                                    {
                                        int m = mxd.fields[9].records[j].id;
                                        if (m == mdl[i].mediaId)
                                        {
                                            AjouteDebug("deleteMediaFromDatabase  delete media " + v1);
                                            int m1 = 0;
                                            // int.Parse throws when field 0 is not a number. That
                                            // jumps to the outer catch, which stops the loop over
                                            // every remaining database, and the method returns
                                            // whatever res held at that point.
                                            m1 = int.Parse(mxd.fields[0].records[j].val);
                                            edl.employeeIDs.Add(m1);
                                        }
                                    }
                                    else
                                    {
                                        // check if media path match
                                        List<string> ls = v1.Split(';').ToList();
                                        if (ls != null && ls.Count > 0)
                                        {
                                            for (int l = 0; l < ls.Count; l++)
                                            {
                                                // Each entry is normalised into a path relative to
                                                // the media root. The cloud prefix is stripped in
                                                // either capitalisation, slashes become backslashes
                                                // and %20 becomes a space. For example,
                                                // "TVTCloud:/Medias/videos/Shop%20A/a.jpg" becomes
                                                // "videos\Shop A\a.jpg".
                                                string v2 = ls[l];
                                                v2 = v2.Replace("TVTCloud:/medias/", "");
                                                v2 = v2.Replace("TVTCloud:/Medias/", "");
                                                v2 = v2.Replace('/', '\\');
                                                v2 = v2.Replace("%20", " ");
                                                // Entries whose extension is exactly ".emi" are
                                                // ignored. The comparison is case-sensitive, so
                                                // ".EMI" would still be looked up.
                                                if (Path.GetExtension(v2) == ".emi")
                                                {
                                                    // ne plus gérer !
                                                }
                                                else
                                                {
                                                    // getIDFromName turns the normalised path into a
                                                    // media id. A row matches when that id equals the
                                                    // media being removed, and one row can be added once
                                                    // for each matching entry in its list.
                                                    int m = getIDFromName(v, v2);
                                                    AjouteDebug("deleteMediaFromDatabase !! media:" + v2 + " idn=" + m + " for " + ls[l]);
                                                    if (m == mdl[i].mediaId)
                                                    {
                                                        AjouteDebug("deleteMediaFromDatabase  delete media2 " + v1);
                                                        int m1 = 0;
                                                        m1 = int.Parse(mxd.fields[0].records[j].val);
                                                        edl.employeeIDs.Add(m1);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        edl.databaseId = mdl[i].dataBaseId;
                        // The table is rewritten and the modified date updated only when at least
                        // one row matched. Only then is the source appended to res, with a ';'
                        // before it when res is already non-empty.
                        if (edl.employeeIDs.Count > 0)
                        {
                            AjouteDebug("deleteMediaFromDatabase  delete from " + fileName + " count=" + edl.employeeIDs.Count);
                            deleteDatasFromTable3(v, fileName, edl, true, sSource);
                            // update AMR
                            updateLastModifiedDate(v, mdl[i].dataBaseId);
                            if (res != "") res += ";";
                            res += sSource;
                        }
                        else
                        {
                            AjouteDebug("deleteMediaFromDatabase  !! nothing to delete from " + fileName + " id=" + mdl[i].recordId);
                        }
                    }
                    else
                    {
                    }
                }
            }
            catch (Exception ex)
            {

                // The exception message is not logged here. The method still returns the sources
                // collected before the failure.
                AjouteDebug("deleteMediaFromDatabase  Exception error:");
            }
            AjouteDebug("deleteMediaFromDatabase  res=" + res);
            return res;
        }

        /// <summary>
        /// Returns the concatenated database sources in deleteFromPlaylist mode, "archived" when
        /// soft delete is enabled, an error text for protected folders, and "" in the other cases.
        /// type 0 targets the videos tree and any other value the databases tree. first limits the
        /// legal-document update to the top-level call, and force bypasses the access check.
        /// </summary>
        string deleteMediaTVT1(myViewBag v, int id, int type, bool force, bool first = true, bool deleteFromPlaylist = false)
        {
            string res = "";
            try
            {
                // récupère le répertoire / fichier à éffacer
                string sSource = getFullMediaItemName1(v, id);
                sSource = sSource.TrimEnd('\\');
                AjouteDebug("deleteMediaTVT1  source=" + sSource + " id=" + id);
                // When force is false and verifyIfUserCanAccessMedia returns null, the method
                // returns "" and nothing is deleted. The one exception is described next.
                if (!force)
                {
                    // vérifie si l'utilisateur peut accéder à ces medias
                    if (verifyIfUserCanAccessMedia(v, sSource, type) == null)
                    {
                        // Users with one of two specific job titles may still delete when the
                        // source path contains one hard-coded store folder. Both strings are
                        // lower-cased, so the containment test ignores case.
                        if ((v.tvtUser.jobTitle == "Graphic Communication Co-worker"
                            || v.tvtUser.jobTitle == "Graphic Communication Leader")
                            && (sSource.ToLower().Contains("NORVANIX\\000 - National\\00_Communication\\Shopping_Experience\\Payement_\\Store_600_1080\\".ToLower())))
                        {
                            AjouteDebug("DeleteMediaTVT specific authorization for user with jobTitle=Graphic Communication Co-worker or Graphic Communication Leader in Store_600_1080 folder");
                        }
                        else
                        {
                            return "";
                        }
                    }
                }
                AjouteDebug("deleteMediaTVT1  après");
                // With an empty source nothing is deleted and the method returns "".
                if (sSource != "")
                {
                    // supprime le répertoire ou fichier
                    if (type == 0)
                    {
                        sSource = mediasDir + "\\videos\\" + sSource;
                    }
                    else
                    {
                        sSource = mediasDir + "\\misc\\databases\\" + sSource;
                    }
                    AjouteDebug("deleteMediaTVT1  source=" + sSource);
                    // The SQL record drives everything that follows. If no record is found, the
                    // method only logs and returns "".
                    MediaItems mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, id);

                    if (mi == null)
                    {
                        AjouteDebug("deleteMediaTVT1  mi=null!");
                    }
                    else
                    {
                        if (deleteFromPlaylist)
                        {
                            AjouteDebug("deleteMediaTVT1");
                            // For a folder (dirType 1), every descendant returned by
                            // getAllChildMedias is examined. Only file entries (dirType 0) that
                            // have database links are handed to deleteMediaFromDatabase, and their
                            // results are concatenated into res.
                            if (mi.dirType == 1)
                            {
                                AjouteDebug("deleteMediaTVT1 P1");
                                List<MediaItems> milist1 = v.myTVTHelper.getAllChildMedias(mi);
                                if (milist1 != null)
                                {
                                    AjouteDebug("deleteMediaTVT1 count=" + milist1.Count);
                                    for (int i = 0; i < milist1.Count; i++)
                                    {
                                        if (milist1[i].dirType == 0)
                                        {
                                            AjouteDebug("deleteMediaTVT1  name=" + milist1[i].name);
                                            List<TVTMediasDatabase> tmd1 = v.myTVTHelper.TVT.tvtEVW.getTVTMediasDatabasesSQL(milist1[i].compteur, 0, 1);
                                            if (tmd1 != null && tmd1.Count > 0)
                                            {
                                                AjouteDebug("deleteMediaTVT1 name=" + milist1[i].name + " id=" + milist1[i].compteur + " is in use");
                                                res += deleteMediaFromDatabase(v, tmd1);
                                            }

                                        }
                                    }
                                }
                            }
                            else
                            {
                                AjouteDebug("deleteMediaTVT1 P2");
                                // A single file is checked through its own id. In this mode
                                // neither the disk nor the SQL media record is changed.
                                List<TVTMediasDatabase> tmd1 = v.myTVTHelper.TVT.tvtEVW.getTVTMediasDatabasesSQL(id, 0, 1);
                                if (tmd1 != null && tmd1.Count > 0)
                                {
                                    AjouteDebug("deleteMediaTVT1 name2=" + mi.name + " id=" + id + " is in use");
                                    res += deleteMediaFromDatabase(v, tmd1);
                                }
                            }
                        }
                        else
                        {
                            // Soft-delete mode: just move to the archive
                            if (MediaArchiveSettings.EnableSoftDelete)
                            {
                                // In soft-delete mode the item is archived, recursively for a
                                // folder, with the user's id and email. The same change
                                // notification as a hard delete is sent, and the method returns
                                // "archived" before any file or record is removed.
                                AjouteDebug("deleteMediaTVT1: soft-delete (archive) id=" + id + " dirType=" + mi.dirType);
                                if (mi.dirType == 1)
                                {
                                    // Directory: archive directory + its children
                                    v.myTVTHelper.TVT.tvtEVW.MediaItemsArchiveRecursiveSQL(id, true, v.tvtUser.Compteur, v.tvtUser.email, 1);
                                }
                                else
                                {
                                    v.myTVTHelper.TVT.tvtEVW.MediaItemsArchiveSQL(id, true, v.tvtUser.Compteur, v.tvtUser.email, 1);
                                }
                                v.myTVTHelper.TVT.tvtEVW.finChangementPourMediaItem(0, 2, v.myTVTHelper.TVT.IDMachine, id, 5, v.tvtUser.email);
                                return "archived";
                            }
                            // supprime le media en fonction du type
                            // si c'est un répertoire
                            if (mi.dirType == 1)
                            {
                                // cas des répertoires 
                                try
                                {

                                    // In the videos tree, unless the access space is 1, a folder
                                    // whose var1 has bit 0x4000 set cannot be deleted. For
                                    // example, var1 = 0x4001 gives 0x4001 & 0x4000 = 0x4000, so
                                    // the error text is returned and nothing is removed.
                                    if (type == 0 && (v.tvtUser.webAccessval1 & 0xF) != 1)
                                    {
                                        if ((mi.var1 & 0x4000) == 0x4000)
                                        {
                                            AjouteDebug("error:cannot delete this directory!");
                                            return "error:cannot delete this directory!";
                                        }
                                    }
                                    // vérifier si le répertoire n'existe pas en double avant d'éliminer
                                    // si il existe en double alors seul delete file pour id
                                    bool s1 = true;
                                    // This lists the items that share the folder's level value. If
                                    // another item with a different id has the same name, ignoring
                                    // case, s1 becomes false. The folder on disk is then kept
                                    // because the other entry maps to the same path, and only this
                                    // entry's record is removed further down.
                                    List<MediaItems> mi1 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, mi.level, null, "", false, "", false);
                                    if(mi1 != null && mi1.Count > 0)
                                    {
                                        AjouteDebug("deleteMediaTVT1: count=" + mi1.Count);
                                        for(int l1 = 0; l1 < mi1.Count; l1++)
                                        {
                                            if(mi1[l1].compteur != mi.compteur)
                                            {
                                                if(String.Compare(mi1[l1].name, mi.name, StringComparison.OrdinalIgnoreCase) == 0)
                                                {
                                                    AjouteDebug("deleteMediaTVT1: doublon détecté pour id=" + mi.compteur + " et " + mi1[l1].compteur + " name=" + mi1[l1].name + " fullname=" + sSource);
                                                    s1 = false;
                                                }
                                            }
                                        }
                                    }
                                    if(s1)
                                    {
                                        // use io to remove the directory
                                        Directory.Delete(sSource, true);
                                    }
                                }
                                catch { }
                                // For a folder this passes the folder's own id. The file branch
                                // below passes mi.level instead.
                                if (first && mi.type == 1) legalDocVerifeSiDoitMettreAJourFichier(v, mi.compteur);
                            }
                            else
                            {
                                // supprime le fichier : vidéo ou image 
                                if (mi.type == 1)
                                {
                                    // Type 1 files are removed through deleteVideoFile, which
                                    // receives the id as well as the path.
                                    v.myTVTHelper.deleteVideoFile(sSource, id);
                                    if (first) legalDocVerifeSiDoitMettreAJourFichier(v, mi.level); // fichier maj contenu salle
                                }
                                else
                                {
                                    // si fichier est fichier image tgs, il faut supprimer fichier image temp
                                    if (mi.type == 5)
                                    {
                                        string sSourcePath = Path.GetDirectoryName(sSource);
                                        string sName = Path.GetFileNameWithoutExtension(sSource);
                                        string sExt = Path.GetExtension(sSource);
                                        sExt = sExt.TrimStart('.');
                                        string source1 = sSourcePath + "\\temp\\" + sName + "_" + sExt + ".jpg";
                                        AjouteDebug("deleteMediaTVT1 !!!!!!!!! " + source1);
                                        v.myTVTHelper.deleteFile(source1);
                                    }
                                    // supprime fichier normalement
                                    v.myTVTHelper.deleteFile(sSource);
                                }
                            }
                            // supprime le Media Item
                            v.myTVTHelper.TVT.tvtEVW.MediaItemsDelete(id, mi.dirType, v.tvtUser.Compteur, sSource);
                            // signale que changement
                            v.myTVTHelper.TVT.tvtEVW.finChangementPourMediaItem(0, 2, v.myTVTHelper.TVT.IDMachine, id, 5, v.tvtUser.email);

                        }
                    }
                }
                else
                {
                    AjouteDebug("deleteMediaTVT1  source is empty!!");
                }
            }
            catch (Exception ex)
            {

                // Any failure is logged with its message, and the partial res is returned.
                AjouteDebug("deleteMediaTVT  Exception error:" + ex.Message.ToString());
            }
            AjouteDebug("deleteMediaTVT1  res=" + res);
            return res;
        }

        //pour fichier, récupère les répertoires ou sont les fichiers pour accéder au fichier id
        string tvtGetMediaItemDirectories(int id)
        {
            // Returns null when there is no view bag or the email is empty. Otherwise it returns
            // the chain from getMediaItemDirectories1, or "" when it failed or was rejected.
            string res = "";

            myViewBag v = getViewBag(true);

            AjouteDebug("getMediaItemDirectories id=" + id);
            if (v == null)
            {
                return null;
            }
            if (v.userEmail == "")
            {
                return null;
            }
            try
            {
                if (v.tvtUser != null)
                {
                    int variableStartingLevelVideos = v.tvtUser.startingLevelVideos;
                    res = getMediaItemDirectories1(v, id, "", variableStartingLevelVideos);
                    // When the user has a starting level, the result is kept only if the level's
                    // digits appear somewhere in the result text. This is a plain substring test
                    // on the whole string, not a per-id comparison.
                    if (variableStartingLevelVideos != 0)
                    {
                        if (!res.Contains(variableStartingLevelVideos.ToString()))
                        {
                            AjouteDebug("getMediaItemDirectories " + variableStartingLevelVideos + " not in result: " + res);
                            res = "";
                        }
                    }

                }
            }
            catch (Exception ex)
            {

                AjouteDebug("getMediaItemDirectories Exception error:" + ex.Message.ToString());
            }
            AjouteDebug("getMediaItemDirectories res=" + res);
            return res;
        }
        /// <summary>
        /// Lists one level of the multizone folder tree, directories first and then files, each
        /// numbered from rootId + 1 upward. maxId tells the caller the last id used, so it can
        /// continue the numbering on a later call. Returns null when the user context is missing.
        /// </summary>
        [Authorize]
        [HttpPost]
        public multizoneHeadList getMultiZonesXMLFiles(string root, int rootId = 0)
        {
            myViewBag v = getViewBag(true);

            AjouteDebug("getMultiZonesXMLFiles root=" + root);
            if (v == null)
            {
                return null;
            }
            if (v.userEmail == "")
            {
                return null;
            }
            if( v.tvtUser == null)
            {
                return null;
            }
            multizoneHeadList l = new multizoneHeadList();

            try
            {
                string mzRoot = "";
                // check if server URL = NORVANIX then take folder NORVANIX\multizones
                string _mediasURL = mediasURL.ToLower();
                if (_mediasURL.Contains("norvanix.braralin.example"))
                {
                    mzRoot = mediasDir + "\\multiZones\\NORVANIX\\multizones";
                    l.root = "NORVANIX\\multizones\\";
                }
                else
                {
                    if (v.tvtUser.startingLevelmz != "")
                    {
                        mzRoot = mediasDir + "\\multiZones\\" + v.tvtUser.startingLevelmz;
                        l.root = v.tvtUser.startingLevelmz + "\\";
                    }
                    else
                    {
                        mzRoot = mediasDir + "\\multiZones\\_default";
                        l.root = "_default\\";
                        if (!Directory.Exists(mzRoot))
                        {
                            mzRoot = mediasDir + "\\multiZones";
                            l.root = "";
                        }
                    }
                }
                // "tvtroot" or an empty value means the root itself. A subfolder is appended both
                // to l.root, which goes back to the client, and to the physical path. A path that
                // leaves the base, such as "..\other", returns l with the root set but no items.
                if (root != null && root != "" && root != "tvtroot")
                {
                    root = root.Replace("%20", " ");
                    root = root.Replace("/", "\\");
                    string mzBase = mzRoot;
                    l.root += root;
                    mzRoot = mzRoot + "\\" + root;
                    if (!isPathInsideBase(mzBase, mzRoot))
                    {
                        AjouteDebug("getMultiZonesXMLFiles root outside of base folder: " + root);
                        return l;
                    }
                }
                AjouteDebug("getMultiZonesXMLFiles mzRoot=" + mzRoot);
                if (Directory.Exists(mzRoot))
                {
                    string[] dirs = Directory.GetDirectories(mzRoot);
                    foreach (string dir in dirs)
                    {
                        try
                        {
                            multizoneItem m = new multizoneItem();
                            m.type = 1;

                            DirectoryInfo di = new DirectoryInfo(dir);

                            // A folder named temp, in any case, is skipped before an id is taken,
                            // so it uses no number.
                            if (Path.GetFileNameWithoutExtension(dir).ToLower() == "temp") continue;

                            // Names are made relative by cutting the root and one separator. For
                            // example, mzRoot "D:\m\multiZones\_default" and dir
                            // "D:\m\multiZones\_default\Shop" give "Shop".
                            if (dir.StartsWith(mzRoot, true, null))
                            {
                                Int32 pos11 = mzRoot.Length + 1;
                                m.name = dir.Substring(pos11);
                            }
                            else
                            {
                                m.name = dir;
                            }
                            // vérifie si répertoire vide
                            string[] di2;
                            // hasFiles is true when the folder has any subfolder. Its files are
                            // checked only when it has none, which saves the second listing.
                            di2 = Directory.GetDirectories(dir);
                            if (di2.Length > 0) m.hasFiles = true;
                            else
                            {
                                di2 = Directory.GetFiles(dir);
                                if (di2.Length > 0) m.hasFiles = true;
                            }
                            // Ids are consecutive across folders and then files. For example,
                            // rootId = 10 with two folders and one file gives ids 11, 12 and 13,
                            // and maxId 13. An exception before this line skips the item without
                            // using an id.
                            m.id = ++rootId;
                            l.mzItems.Add(m);
                        }
                        catch { }
                    }

                    string[] files;
                    files = Directory.GetFiles(mzRoot);
                    foreach (string file in files)
                    {
                        try
                        {
                            multizoneItem m = new multizoneItem();
                            m.type = 0;
                            if (file.StartsWith(mzRoot, true, null))
                            {
                                Int32 pos11 = mzRoot.Length + 1;
                                m.name = file.Substring(pos11);
                            }
                            else
                            {
                                m.name = file;
                            }
                            m.id = ++rootId;
                            l.mzItems.Add(m);
                        }
                        catch { }
                    }

                    // tri par ordre alphabétique
                    l.mzItems.Sort();
                    l.maxId = rootId;
                }
            }
            catch (Exception ex)
            {

                AjouteDebug("getMultiZonesXMLFiles Exception error:" + ex.Message.ToString());

            }
            AjouteDebug("getMultiZonesXMLFiles serialize:" + SerializeObject(l));

            return l;
        }
        //pour fichier, donne la liste des répertoires ou il faut aller pour accéder au fichier
        //à partir de TVTCloud:/Medias/videos/chemin/filename
        //donne les id de chaque Media juusqu'à la fin obligatoirement
        string tvtGetMediaItemDirectoriesFromName(string name)
        {
            // The result is built as ids joined by ';'. "error" means no user or no access, and
            // "notFound" means the prefix is wrong, a folder is missing, or nothing was recorded.
            string res = "";

            myViewBag v = getViewBag(true);

            if (v == null)
            {
                return "error";
            }
            if (v.userEmail == "")
            {
                return "error";
            }
            // coupe le début éventuellement /Medias/
            string comp = "TVTCloud:/Medias/videos/";
            // Only names under the videos prefix are accepted. The prefix match ignores case.
            if (!name.StartsWith(comp, StringComparison.OrdinalIgnoreCase))
            {
                AjouteDebug("tvtGetMediaItemDirectoriesFromName not Found for " + name + "!");
                return "notFound";
            }
            // The prefix is removed and %20 decoded. A backslash copy is built for the access
            // check, while the slash form is kept for splitting into path parts.
            name = name.Substring(comp.Length);
            name = name.Replace("%20", " ");

            string sSource = name.Replace("/", "\\");
            if (verifyIfUserCanAccessMedia(v, sSource, 0, false, null, false) == null)
            {
                AjouteDebug("tvtGetMediaItemDirectoriesFromName verifyIfUserCanAccessMedia not authorize! for " + name);
                return "error";
            }
            try
            {
                if (v.tvtUser != null)
                {
                    List<string> ls = name.Split('/').ToList();
                    if (ls != null && ls.Count > 0)
                    {
                        // génère les répertoires
                        int rootId = v.myTVTHelper.TVT.tvtEVW.getRootMediaItemIDSQL(v.myTVTHelper.TVT.myCompanyID, 1); // TYPE_VIDEO=1
                        List<int> ljump = new List<int>();
                        int startingLevel = v.tvtUser.startingLevelVideos;
                        // A single part means a file sits directly in the videos root. The root id
                        // is returned only when the user has no starting level.
                        if (ls.Count == 1)
                        {
                            // ne devrait pas arriver
                            if (startingLevel != 0)
                            {
                                AjouteDebug("tvtGetMediaItemDirectoriesFromName MediaItem not found (2)");
                                return "notFound";
                            }
                            return rootId.ToString();
                        }
                        // get jump directories
                        int sizeDirJump = 480;
                        // Reads the rights entries at indexes 480, 482, 484, 486 and 488. Each
                        // non-zero value becomes a folder id that can start the recorded chain.
                        for (int i = 0; i < 10; i += 2)
                        {
                            int jumpTo = v.tvtUser.R.rights[sizeDirJump + i];
                            if (jumpTo != 0)
                            {
                                ljump.Add(jumpTo);
                            }
                        }
                        bool first = true;
                        // Every part except the last, which is the file name, is looked up by name
                        // under the previous folder's id. For example, with "A/B/C/f.mp4", ids
                        // A=10, B=20, C=30 and starting level 20, A is skipped, B gives "20" and C
                        // gives "20;30". With no starting level and no jump ids nothing is
                        // recorded, and the result is "notFound".
                        for (int i = 0; i < (ls.Count - 1); i++)
                        {
                            MediaItems mi = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromNameSQL(ls[i], rootId/*pId*/, 1, false);
                            if (mi == null)
                            {
                                AjouteDebug("tvtGetMediaItemDirectoriesFromName MediaItem not found (1)");
                                return "notFound";
                            }
                            rootId = mi.compteur;
                            // Until the first folder has been added, a part is only recorded when
                            // it equals the user's starting level or when its id is in the jump
                            // entries. Once something has been recorded, every later folder is
                            // appended.
                            if (first)
                            {
                                if (startingLevel != 0)
                                {
                                    if (mi.compteur == startingLevel)
                                    {
                                        if (res == "") res = mi.compteur.ToString();
                                        else res = res + ";" + mi.compteur.ToString();
                                        first = false;
                                    }
                                }
                                if (first && ljump.Count != 0)
                                {
                                    if (ljump.Contains(mi.compteur))
                                    {
                                        if (res == "") res = mi.compteur.ToString();
                                        else res = res + ";" + mi.compteur.ToString();
                                        first = false;
                                    }
                                    continue;
                                }
                            }
                            else
                            {
                                if (res == "") res = mi.compteur.ToString();
                                else res = res + ";" + mi.compteur.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                AjouteDebug("tvtGetMediaItemDirectoriesFromName Exception error:" + ex.Message.ToString());
            }
            // An exception before any folder was recorded also ends here as "notFound".
            if (res == "") return "notFound";
            return res;
        }

        /// <summary>
        /// Searches the list by id, and the first entry with that id decides the answer. A null or
        /// empty list, or an id not in it, gives false. When write is true, a matching entry also
        /// needs writeAccess.
        /// </summary>
        bool isIDInUserDirs(List<userDir> userDirs, int id, bool write)
        {
            if (userDirs == null || userDirs.Count == 0) return false;
            for (int j = 0; j < userDirs.Count; j++)
            {
                if (userDirs[j].id == id)
                {
                    if (write)
                    {
                        if ((userDirs[j].writeAccess == false)) // impossible de mettre à jour sur les répertoires non write
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// GetFullPath resolves ".." segments, and both paths end with exactly one backslash before
        /// the case-insensitive prefix test. So "D:\a\bc" is not inside "D:\a\b", while the base
        /// itself counts as inside.
        /// </summary>
        private static bool isPathInsideBase(string basePath, string path)
        {
            string fullBase = Path.GetFullPath(basePath).TrimEnd('\\') + "\\";
            string fullPath = Path.GetFullPath(path).TrimEnd('\\') + "\\";
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Each id is preceded by a comma, so ids 3 and 7 give ",3,7". A null or empty list gives
        /// "".
        /// </summary>
        string showUserDirs(List<userDir> userDirs)
        {
            string res = "";
            if (userDirs == null || userDirs.Count == 0) return "";

            for (int j = 0; j < userDirs.Count; j++)
            {
                res += "," + userDirs[j].id;
            }
            return res;
        }

    }
}
