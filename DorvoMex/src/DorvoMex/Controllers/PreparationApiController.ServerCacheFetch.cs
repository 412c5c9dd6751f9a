/*
 * Fetches media files from HTTP, FTP or SharePoint sources into the server's media folders and
 * registers each fetched file as a media item; it then derives Excel exports and legal-document
 * jobs from those items. The chercheMediasPourCacheServeur methods read their connection
 * parameters from the media item's own file under mediasDir\videos. They download into that file's
 * folder and hand each local file to creeMediaItemFromFile, or, for SharePoint, to
 * chercheMediasPourCacheServeurSharePointOne. Registration finds or creates the child item under
 * the parent level, refreshes its thumbnail and signals the change; items with a non-zero
 * excelExport then go through gereExcel, which writes an image or an XML value table under
 * mediasDir and registers it too. Each download target and Excel output path goes through
 * resteDansDossier before anything is written there. legalDocVerifeSiDoitMettreAJourFichier walks
 * up the parent chain for a flagged item and writes a job XML for it.
 */
using Chilkat;
using DevExpress.XtraRichEdit.API.Native;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.Drawing.Imaging;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Web;
using System.Web.Http;
using System.Web.Http.Results;
using QuaviZo.sources;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Registers one file that the SharePoint job placed in
        /// mediasDir\videos\&lt;root1&gt;\SharepointFiles. It first looks among the children of
        /// mi.level for a folder item (dirType 1) named SharepointFiles and creates it when absent.
        /// It then looks in that folder for an item whose name or title equals filename and creates
        /// one when absent. When the folder had to be created, the child search is skipped, so the
        /// file item is always created in that case; the thumbnail is refreshed only after the path
        /// check passes.
        /// </summary>
        private void chercheMediasPourCacheServeurSharePointOne(myViewBag v, MediaItems mi, string filename, string root1)
        {
            try
            {
                // The same literal names both the local subfolder and the folder media item, so
                // the item tree mirrors the disk layout under videos\<root1>.
                const string spField = "SharepointFiles";
                string srDir = mediasDir + @"\videos\" + root1;
                srDir = srDir + @"\" + spField;
                AjouteDebug("chercheMediasPourCacheServeurSharePointOne filename=" + filename + " root=" + root1+ " root=" + srDir);
                MediaItems miRoot = null;
                MediaItems miFile = null;
                // Lists the children of mi.level, the parent of the item being refreshed, to find
                // an existing SharepointFiles folder; the first match with dirType 1 wins, so a
                // non-folder item with that name is ignored.
                List<MediaItems> res = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, mi.level, null, "", false, "", false);
                if (res != null && res.Count > 0)
                {
                    for (int i = 0; i < res.Count; i++)
                    {
                        if ((res[i].dirType == 1) && (res[i].name == spField))
                        {
                            miRoot = res[i];
                            break;
                        }
                    }
                }
                if (miRoot == null)
                {
                    AjouteDebug("chercheMediasPourCacheServeurSharePointOne doit créer " + srDir);
                    miRoot = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(mi.level, 1, 1, v.myTELREVEXHelper.TELREVEX.myCompanyID, "", spField, 0, 0, "");
                    // Without a folder item there is nothing to attach the file to, so the method
                    // stops here and creates nothing else.
                    if (miRoot == null) return;
                    // A newly created folder is signalled at once, with the same
                    // finChangementPourMediaItem arguments used later for the file item.
                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.finChangementPourMediaItem(0, 2, v.myTELREVEXHelper.TELREVEX.IDMachine, miRoot.Compteur, 4, v.telrevexUser.email);
                }
                else
                {
                    // Only an existing folder can already hold the file, so the child search runs
                    // only in this branch; matching on either name or title lets an item whose
                    // title equals the file name be reused instead of duplicated.
                    res = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, miRoot.compteur, null, "", false, "", false);
                    if (res != null && res.Count > 0)
                    {
                        for (int i = 0; i < res.Count; i++)
                        {
                            if ((res[i].name == filename) || (res[i].title == filename))
                            {
                                miFile = res[i];
                                break;
                            }
                        }
                    }
                }
                if (miFile == null)
                {
                    AjouteDebug("chercheMediasPourCacheServeurSharePointOne create MediaItems: " + filename);
                    // The new file item is created under the folder's compteur, so its parent is
                    // the SharepointFiles folder whether that folder was just created or found.
                    miFile = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(miRoot.compteur, 1, 0, v.myTELREVEXHelper.TELREVEX.selectedCompaniesLevel, "", filename, 0, 0, v.telrevexUser.email);
                }
                if (miFile != null)
                {
                    if (miFile != null)
                    {
                        string dest = srDir + "\\" + filename;
                        // filename comes from the job's result list, so a name such as ..\x.png
                        // would resolve outside srDir; resteDansDossier rejects it and the method
                        // returns before any thumbnail is set, even if an item was created above.
                        if (!resteDansDossier(srDir, dest))
                        {
                            AjouteDebug("chercheMediasPourCacheServeurSharePointOne invalid file name: " + filename);
                            return;
                        }
                        AjouteDebug("chercheMediasPourCacheServeurSharePointOne update thumbnail for: " + dest);
                        // The thumbnail is refreshed before finChangementPourMediaItem, so the
                        // change is signalled only after the item reflects the new file;
                        // creeMediaItemFromFile and gereExcel use the same pair of calls with the
                        // same arguments.
                        v.myTELREVEXHelper.updateThumbnail(miFile, dest, v.telrevexUser.Compteur);
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.finChangementPourMediaItem(0, 2, v.myTELREVEXHelper.TELREVEX.IDMachine, miFile.compteur, 4, v.telrevexUser.email);
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("chercheMediasPourCacheServeurSharePointOne catch error: " + e.Message);
            }
        }
        /// <summary>
        /// Registers a local file as a child of the item whose id is level. Returns false only when
        /// dest does not exist; otherwise it returns true even when no item could be found or
        /// created. The child is matched by name or title against the file name, created when
        /// missing, then its thumbnail is refreshed, the change is signalled, and an item with a
        /// non-zero excelExport is passed to gereExcel.
        /// </summary>
        private bool creeMediaItemFromFile(myViewBag v, string dest, string title, int level)
        {
            string filename = Path.GetFileName(dest);
            if (File.Exists(dest))
            {
                AjouteDebug("creeMediaItemFromFile file " + dest + " is present");
                MediaItems mi1 = null;
                // level is loaded by id here, so it names the parent item itself; that parent's
                // compteur is then used to list its children.
                MediaItems mi2 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, level);
                if (mi2 != null)
                {
                    List<MediaItems> lst = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, mi2.compteur, null, "", false, "", false);
                    if (lst != null && lst.Count > 0)
                    {
                        for (int i = 0; i < lst.Count; i++)
                        {
                            if ((lst[i].name == filename) || (lst[i].title == filename))
                            {
                                mi1 = lst[i];
                                break;
                            }
                        }
                    }
                }
                if (mi1 == null)
                {
                    AjouteDebug("creeMediaItemFromFile create MediaItems: " + filename);
                    mi1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(mi2.compteur, 1, 0, v.myTELREVEXHelper.TELREVEX.selectedCompaniesLevel, "", filename, 0, 0, v.telrevexUser.email);
                }
                if (mi1 != null)
                {
                    AjouteDebug("creeMediaItemFromFile update thumbnail for: " + dest);
                    v.myTELREVEXHelper.updateThumbnail(mi1, dest, v.telrevexUser.Compteur);
                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.finChangementPourMediaItem(0, 2, v.myTELREVEXHelper.TELREVEX.IDMachine, mi1.compteur, 4, v.telrevexUser.email);
                    // excelExport is read only after putArgument has run on the item; any non-zero
                    // value calls gereExcel, which acts only on 1, 2 or 3.
                    mi1.putArgument();
                    if (mi1.excelExport != 0)
                    {
                        gereExcel(v, mi1);
                    }
                }
                // true means the file was present, not that an item was created; the callers in
                // this class ignore the result.
                return true;
            }
            return false;
        }
        /// <summary>
        /// Refreshes an HTTP-sourced item. The item's own file, at mediasDir\videos plus its full
        /// name, holds the parameters: command1 is the source passed to downloadFile and command2
        /// is the local file name. The download lands beside the parameter file and, when
        /// downloadFile returns an empty string, is registered under mi.level, so it becomes a
        /// sibling of the item holding the parameters.
        /// </summary>
        private void chercheMediasPourCacheServeurHTTP(myViewBag v, MediaItems mi)
        {
            try
            {
                string originalName = getFullMediaItemName1(v, mi.Compteur, "");
                // Trimming a trailing backslash makes Path.GetDirectoryName return the real
                // parent: "a\b\" becomes "a\b", whose directory is "a", whereas GetDirectoryName
                // of "a\b\" would return "a\b".
                originalName = originalName.TrimEnd('\\');
                AjouteDebug("chercheMediasPourCacheServeurHTTP origName=" + originalName);
                string root1 = Path.GetDirectoryName(originalName);
                TELREVEXAwesomiumParams gp = new TELREVEXAwesomiumParams();
                string mediaName = mediasDir + @"\videos\" + originalName;
                AjouteDebug("chercheMediasPourCacheServeurHTTP filename=" + mediaName + " root1=" + root1);
                // load reads the parameters from the media file itself; a null result ends the
                // method without fetching anything.
                TELREVEXAwesomiumParams gp1 = gp.load(mediaName);
                if (gp1 != null)
                {
                    string destFile = Path.GetDirectoryName(mediaName) + "\\" + gp1.command2;
                    AjouteDebug("chercheMediasPourCacheServeurHTTP download " + gp1.command1 + " to " + destFile);
                    // command2 comes from stored parameters, so the combined path is checked to
                    // stay inside the media file's folder before anything is downloaded there.
                    if (!resteDansDossier(Path.GetDirectoryName(mediaName), destFile))
                    {
                        AjouteDebug("chercheMediasPourCacheServeurHTTP invalid file name: " + gp1.command2);
                        return;
                    }
                    // An empty return string is treated as success, as the log line shows; any
                    // other string skips registration.
                    if (downloadFile(v, gp1.command1, destFile, false) == "")
                    {
                        AjouteDebug("chercheMediasPourCacheServeurHTTP download succeeded");
                        creeMediaItemFromFile(v, destFile, "", mi.level);
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("chercheMediasPourCacheServeurHTTP catch error: " + e.Message);
            }
        }
        /// <summary>
        /// Refreshes an FTP-sourced item from parameters stored in its own file: command1 host,
        /// command2 user, command3 password, command4 remote folder and command5 a
        /// semicolon-separated file list. var2 equal to 1 turns on Ssl and var3 equal to 1 turns on
        /// AuthTls; any other value leaves them off. Each listed file is downloaded with Chilkat
        /// Ftp2 into the media file's folder and registered under mi.level. A failed connect or
        /// remote folder change ends the method, while a rejected name or failed download only
        /// skips that file.
        /// </summary>
        private void chercheMediasPourCacheServeurFTP(myViewBag v, MediaItems mi)
        {
            try
            {
                string originalName = getFullMediaItemName1(v, mi.Compteur, "");
                originalName = originalName.TrimEnd('\\');
                AjouteDebug("chercheMediasPourCacheServeurFTP origName=" + originalName);
                string root1 = Path.GetDirectoryName(originalName);
                TELREVEXAwesomiumParams gp = new TELREVEXAwesomiumParams();
                string mediaName = mediasDir + @"\videos\" + originalName;
                AjouteDebug("chercheMediasPourCacheServeurFTP filename=" + mediaName + " root1=" + root1);
                TELREVEXAwesomiumParams gp1 = gp.load(mediaName);
                if (gp1 != null)
                {
                    string ftpPassword = gp1.command3; ;
                    // The password is blanked for the serialization written to the debug log and
                    // restored right after, so the log line shows every parameter except command3.
                    gp1.command3 = "";
                    AjouteDebug("chercheMediasPourCacheServeurFTP gp1=" + SerializeObject(gp1));
                    gp1.command3 = ftpPassword;
                    string ftpSite = gp1.command1;
                    string ftpUser = gp1.command2;
                    bool ftpAuthTls = false;
                    bool ftpSsl = false;
                    string ftpRemoteDir = gp1.command4;
                    if (gp1.var2 == 1)
                    {
                        ftpSsl = true;
                    }
                    if (gp1.var3 == 1)
                    {
                        ftpAuthTls = true;
                    }
                    AjouteDebug("chercheMediasPourCacheServeurFTP ftp: ftpSite=" + ftpSite + " ftpUser=" + ftpUser);
                    AjouteDebug("chercheMediasPourCacheServeurFTP ftpAuthTls=" + ftpAuthTls.ToString() + " ftpSsl=" + ftpSsl.ToString() + " ftpRemoteDir=" + ftpRemoteDir);
                    Ftp2 ftp = new Ftp2();
                    ftp.Hostname = ftpSite;
                    ftp.Username = ftpUser;
                    ftp.Password = ftpPassword;
                    ftp.AuthTls = ftpAuthTls;
                    ftp.Ssl = ftpSsl;
                    // connect tot he FTP site
                    bool success = ftp.Connect();
                    if (!success)
                    {
                        AjouteDebug("chercheMediasPourCacheServeurFTP erreur de connexion au site ftp erreur=" + ftp.LastErrorText);
                        return;
                    }
                    AjouteDebug("chercheMediasPourCacheServeurFTP Secure FTP Channel Established!");
                    // With an empty command4 the remote folder is not changed and files are
                    // fetched from the folder the server starts in.
                    if (ftpRemoteDir != "")
                    {
                        success = ftp.ChangeRemoteDir(ftpRemoteDir);
                        if (!success)
                        {
                            AjouteDebug("chercheMediasPourCacheServeurFTP erreur pour changer de remoteDir " + ftpRemoteDir + " erreur = " + ftp.LastErrorText);
                            return;
                        }
                    }
                    // command5 such as "a.mp4;b.jpg" yields two names, each fetched from the
                    // current remote folder and written under the same name into the local folder.
                    List<string> l1 = gp1.command5.Split(';').ToList();
                    if (l1 != null && l1.Count > 0)
                    {
                        string destFile = Path.GetDirectoryName(mediaName);
                        AjouteDebug("chercheMediasPourCacheServeurFTP download to " + destFile);
                        for (int j1 = 0; j1 < l1.Count; j1++)
                        {
                            string ftpFile = l1[j1];
                            string fullHostFileName = destFile + "\\" + ftpFile;
                            // Remote names come from stored parameters; one that would leave the
                            // local folder, such as "..\x", is skipped and the loop moves on to
                            // the next name.
                            if (!resteDansDossier(destFile, fullHostFileName))
                            {
                                AjouteDebug("chercheMediasPourCacheServeurFTP invalid file name: " + ftpFile);
                                continue;
                            }
                            AjouteDebug("chercheMediasPourCacheServeurFTP download " + fullHostFileName);
                            // get the file
                            success = ftp.GetFile(ftpFile, fullHostFileName);
                            if (!success)
                            {
                                AjouteDebug("chercheMediasPourCacheServeurFTP erreur downloader le fichier " + fullHostFileName + " erreur=" + ftp.LastErrorText);
                            }
                            else
                            {
                                // Each successful download is registered at once, so a later
                                // failure does not undo the files already added.
                                creeMediaItemFromFile(v, fullHostFileName, "", mi.level);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("chercheMediasPourCacheServeurFTP catch error: " + e.Message);
            }
        }
        /// <summary>
        /// Refreshes a SharePoint-sourced item through the external TELREVEXCore tool. The item's
        /// parameters get command10 set to the local SharepointFiles folder and are written to
        /// sharepointWeb.xml; startTELREVEXCore(v, 2) is called, and sharepointresWeb.xml is read
        /// back. In that result, command1 other than "OK" is logged, and command2, a
        /// semicolon-separated list of file names, drives one
        /// chercheMediasPourCacheServeurSharePointOne call per name.
        /// </summary>
        private void chercheMediasPourCacheServeurSharePoint(myViewBag v, MediaItems mi)
        {
            try
            {
                string originalName = getFullMediaItemName1(v, mi.Compteur, "");
                originalName = originalName.TrimEnd('\\');
                AjouteDebug("chercheMediasPourCacheServeurSharePoint origName=" + originalName);
                string root1 = Path.GetDirectoryName(originalName);
                TELREVEXAwesomiumParams gp = new TELREVEXAwesomiumParams();
                string mediaName = mediasDir + @"\videos\" + originalName;
                AjouteDebug("chercheMediasPourCacheServeurSharePoint filename=" + mediaName + " root1=" + root1);
                TELREVEXAwesomiumParams gp1 = gp.load(mediaName);
                if (gp1 != null)
                {
                    AjouteDebug("succeed");
                    // The request file has a fixed path under TVToolsDir, so it must be written
                    // before startTELREVEXCore runs; the result is read from a second fixed file
                    // in the same folder.
                    string gpFile = TVToolsDir + @"\prive\dotnet\TELREVEXSchedulerScanner\TELREVEXCore\sharepointWeb.xml";
                    AjouteDebug("save to " + gpFile);
                    String srDir= mediasDir + @"\videos\" + root1;

                    srDir = srDir + @"\SharepointFiles";
                    // command10 carries the local SharepointFiles folder, the same path that
                    // chercheMediasPourCacheServeurSharePointOne rebuilds from root1 when it
                    // registers each listed file.
                    gp1.command10 = srDir;
                    gp1.write(gpFile);
                    startTELREVEXCore(v, 2);
                    gpFile = TVToolsDir + @"\prive\dotnet\TELREVEXSchedulerScanner\TELREVEXCore\sharepointresWeb.xml";
                    // The result file is read right after startTELREVEXCore returns; if it is
                    // absent then, only a log line is written and no item is touched.
                    if (File.Exists(gpFile))
                    {
                        gp =  gp1.load(gpFile);
                        if (gp != null)
                        {
                            // A status other than "OK" is only logged; any files listed in
                            // command2 are still registered.
                            if (gp.command1 != "OK")
                            {
                                AjouteDebug("chercheMediasPourCacheServeurSharePoint problem="+gp.command1);
                            }
                            if (gp.command2 != "")
                            {
                                AjouteDebug("chercheMediasPourCacheServeurSharePoint files=" + gp.command2);
                                List<string> l1 = gp.command2.Split(';').ToList();
                                if (l1 != null && l1.Count > 0)
                                {
                                    for (int j1 = 0; j1 < l1.Count; j1++)
                                    {
                                        chercheMediasPourCacheServeurSharePointOne(v, mi, l1[j1], root1);
                                    }
                                }
                            }
                            else
                            {
                                AjouteDebug("chercheMediasPourCacheServeurSharePoint nothing in command2!");
                            }
                        }
                        else
                        {
                            AjouteDebug("chercheMediasPourCacheServeurSharePoint res file problem");
                        }

                    }
                    else
                    {
                        AjouteDebug("chercheMediasPourCacheServeurSharePoint cannot load res file");
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("chercheMediasPourCacheServeurSharePoint catch error: " + e.Message);
            }
        }
        /// <summary>
        /// Returns true when path, once "..", "." and relative parts are resolved, lies strictly
        /// under baseDir. A backslash is appended to the resolved base so that a sibling sharing
        /// its prefix fails: with base C:\m, C:\m\a gives true, C:\mx\a gives false, and C:\m\..\x
        /// resolves to C:\x and gives false. baseDir itself also gives false. The comparison
        /// ignores case, as Windows paths do.
        /// </summary>
        private static bool resteDansDossier(string baseDir, string path)
        {
            string root = Path.GetFullPath(baseDir);
            if (!root.EndsWith("\\")) root += "\\";
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Turns the workbook behind mi, at mediasDir\videos plus its full name, into another media
        /// file chosen by excelExport. 1 renders the range excelS1:excelS2 to an image, 2 writes
        /// the cells listed in excelS1 to an XML table, and 3 writes the range excelS1:excelS2 as a
        /// table with one field per column. excelName gives the target, a TELREVEXCloud:/medias/
        /// URL turned into a path under mediasDir. Any other excelExport value does nothing, and
        /// every exception is logged and swallowed.
        /// </summary>
        private void gereExcel(myViewBag v, MediaItems mi)
        {
            try
            {
                string originalName = getFullMediaItemName1(v, mi.compteur, "");
                originalName = originalName.TrimEnd('\\');
                string name1 = mediasDir + @"\videos\" + originalName;
                AjouteDebug("gereExcel name1=" + name1);
                if (!File.Exists(name1))
                {
                    AjouteDebug("gereExcel " + name1 + " doesn't exist!!");
                    return;
                }
                switch ( mi.excelExport)
                {
                    case 1: // graphique image
                        string dest = mi.excelName; // TELREVEXCloud :/medias/
                        AjouteDebug("gereExcel dest=" + dest);
                        // Only the two shown casings of the "TELREVEXCloud:/medias/" prefix are
                        // removed. URL slashes become backslashes, and %20 is the only escape
                        // decoded. Example: "TELREVEXCloud:/medias/a/b%20c.png" gives "a\b c.jpg"
                        // after the extension step.
                        string dest1 = dest.Replace("TELREVEXCloud:/medias/", "");
                        dest1 = dest1.Replace("TELREVEXCloud:/Medias/", "");
                        dest1 = dest1.Replace('/', '\\');
                        dest1 = dest1.Replace("%20", " ");
                        AjouteDebug("gereExcel dest1 avant=" + dest1);

                        int ind1 = dest1.LastIndexOf('.');
                        if (ind1 != -1)
                        {
                            string ext1 = dest1.Substring(ind1 + 1); // without dot
                            AjouteDebug("gereExcel dest1 ext=" + ext1);
                            // The comparison is case-sensitive, so "b.JPG" and "b.png" both end up
                            // as "b.jpg"; only an exact lowercase "jpg" is kept unchanged.
                            if (ext1 != "jpg")
                            {
                                dest1 = dest1.Substring(0, ind1) + ".jpg";
                            }
                        }
                        else
                        {
                            dest1 =  dest1 + ".jpg";
                        }
                        AjouteDebug("gereExcel dest1=" + dest1);
                        // dest1 stays relative so the file can later be looked up by name with
                        // getIDFromName; dest2 is the absolute path actually written.
                        string dest2 = mediasDir + "\\" + dest1; // TELREVEXCloud :/medias/
                        AjouteDebug("gereExcel dest2=" + dest2);
                        if (!resteDansDossier(mediasDir + "\\", dest2))
                        {
                            AjouteDebug("gereExcel invalid destination " + dest2);
                            return;
                        }
                        // Both corners of the range are required; with either one empty, no image
                        // is written and no item is touched.
                        if (mi.excelS1 == "" || mi.excelS2 == "")
                        {
                            AjouteDebug("gereExcel start=" + mi.excelS1 + " end=" + mi.excelS2 + " : one is empty!!");
                            return;
                        }
                        AjouteDebug("MSEXcelToImage P1");
                        using (DevExpress.Spreadsheet.Workbook workbook = new DevExpress.Spreadsheet.Workbook())
                        {
                            AjouteDebug("MSEXcelToImage P2");
                            workbook.LoadDocument(name1, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
                            DevExpress.Spreadsheet.Worksheet ws = null;
                            // A named sheet is searched by exact name; if none matches, or no name
                            // is given, the active sheet is used.
                            if (mi.excelSheet != "")
                            {
                                if ( workbook.Worksheets.Count > 0)
                                {
                                    for (int i = 0; i < workbook.Worksheets.Count; i++)
                                    {
                                        if (workbook.Worksheets[i].Name == mi.excelSheet)
                                        {
                                            ws = workbook.Worksheets[i];
                                        }
                                    }
                                }
                                if (ws == null)
                                    ws = workbook.Worksheets.ActiveWorksheet;
                            }
                            else
                            {
                                ws = workbook.Worksheets.ActiveWorksheet;
                            }

                            // An existing image is removed first; a failed delete is ignored and
                            // the export is still attempted.
                            if (File.Exists(dest2))
                            {
                                try
                                {
                                    File.Delete(dest2);
                                }
                                catch
                                {

                                }
                            }
                            creeTousDirectory(dest2);
                            // The range is built as excelS1:excelS2, so B2 and F10 give B2:F10,
                            // and it is written in PNG format to dest2 whatever the file's
                            // extension.
                            DevExpress.Spreadsheet.CellRangeExtensions.ExportToImage(ws.Range[mi.excelS1 + ":" + mi.excelS2], dest2,
                                DevExpress.Spreadsheet.ImageFileFormat.Png);
                            AjouteDebug("MSEXcelToImage P3");
                        }

                        MediaItems filemip = null;
                        // getIDFromName returns 0 when no item carries the relative name dest1.
                        // The item is then created under the item named by dest1's folder, with
                        // duree * 1000 = 30000 passed. When that folder has no item either,
                        // nothing is created and no thumbnail is set.
                        int idn = getIDFromName(v, dest1);
                        AjouteDebug("gereExcel dest1=" + dest1 + " idn=" + idn);
                        if( idn == 0) // le fichier n'existe pas 
                        {
                            string root = Path.GetDirectoryName(dest1);
                            string filename= Path.GetFileName(dest1);
                            idn = getIDFromName(v, root);
                            AjouteDebug("gereExcel root=" + root + " idn="+ idn);
                            if (idn != 0)
                            {
                                int duree = 30;
                               
                                filemip = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(idn, 1, 0, v.myTELREVEXHelper.TELREVEX.myCompanyID, "", filename, duree * 1000,0,v.telrevexUser.email);
                            }
                        }
                        else
                        {
                            filemip = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, idn);
                        }
                        if (filemip != null)
                        {
                            v.myTELREVEXHelper.updateThumbnail(filemip, dest2, v.telrevexUser.Compteur);
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.finChangementPourMediaItem(0, 2, v.myTELREVEXHelper.TELREVEX.IDMachine, filemip.compteur, 4, v.telrevexUser.email);
                            // Runs only after the thumbnail and change signal, with idn as found
                            // above: the file's own id when the item already existed, or its
                            // folder's id when the item was just created.
                            cherchePlaylistsUtiliseesParMediaEtAvertiDiffuseurs(v, idn, "");
                        }
                        break;

                    case 2: // values
                        string dest3 = mi.excelName; // TELREVEXCloud :/medias/
                        AjouteDebug("gereExcel1 dest=" + dest3);
                        // Same URL-to-path steps as case 1, with .xml replacing any other
                        // extension; "TELREVEXCloud:/medias/misc/t.txt" gives "misc\t.xml".
                        string dest31 = dest3.Replace("TELREVEXCloud:/medias/", "");
                        dest31 = dest31.Replace("TELREVEXCloud:/Medias/", "");
                        dest31 = dest31.Replace('/', '\\');
                        dest31 = dest31.Replace("%20", " ");

                        int ind2 = dest31.LastIndexOf('.');
                        if (ind2 != -1)
                        {
                            string ext1 = dest31.Substring(ind2 + 1); // without dot
                            if (ext1 != "xml")
                            {
                                dest31 = dest31.Substring(0, ind2) + ".xml";
                            }
                        }
                        else
                        {
                            dest31 = dest31 + ".xml";
                        }
                        AjouteDebug("gereExcel1 dest1=" + dest31);
                        string dest4 = mediasDir + "\\" + dest31; // TELREVEXCloud :/medias/
                        AjouteDebug("gereExcel1 dest2=" + dest4);
                        if (!resteDansDossier(mediasDir + "\\", dest4))
                        {
                            AjouteDebug("gereExcel1 invalid destination " + dest4);
                            return;
                        }
                        // A missing table is seeded by copying databaseForExcelExport.xml from the
                        // configured application folder; if that template is missing too, dest4
                        // still does not exist and the whole block below is skipped.
                        if(! File.Exists(dest4)) // not existing then create a defaultDatabase
                        {
                            TELREVEXScheduler.sources.configuration gf = System.Web.HttpContext.Current.Application["Configuration"] as configuration;
                            string defaultDatabase = gf.applicationDir + "\\databaseForExcelExport.xml";
                            AjouteDebug("gereExcel1 dest2 doesn't exist. defaultDatabase=" + defaultDatabase);
                            if(File.Exists(defaultDatabase))
                            {
                                creeTousDirectory(dest4);
                                File.Copy(defaultDatabase, dest4);
                            }
                            else
                            {
                                AjouteDebug("gereExcel1 defaultDatabas doesn't exist");
                            }
                        }
                        if (File.Exists(dest4))
                        {
                            AjouteDebug("gereExcel1 P3");
                            TELREVEXScheduler.sources.myXML my = new myXML();
                            my = my.loadMyXML(dest4);
                            // A table that fails to load or has fewer than two fields is left
                            // unchanged and not saved.
                            if (my == null || my.fields == null || my.fields.Count < 2)                            {
                            }
                                else
                            { 
                                AjouteDebug("gereExcel1 P4");
                                // Old rows are cleared only when field 0 holds any; each field
                                // then gets a fresh empty list, so the table keeps its fields but
                                // loses every earlier value.
                                if (my.fields[0].records.Count > 0)
                                {
                                    for (int i = 0; i < my.fields.Count; i++)
                                    {
                                        my.fields[i].records = new List<myRecord>();
                                    }
                                }  

                                if (mi.excelS1 != "")
                                {
                                    using (DevExpress.Spreadsheet.Workbook workbook = new DevExpress.Spreadsheet.Workbook())
                                    {
                                        AjouteDebug("gereExcel1 P5");
                                        workbook.LoadDocument(name1, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
                                        DevExpress.Spreadsheet.Worksheet ws = null;
                                        // Same sheet choice as in case 1.
                                        if (mi.excelSheet != "")
                                        {
                                            if (workbook.Worksheets.Count > 0)
                                            {
                                                for (int i = 0; i < workbook.Worksheets.Count; i++)
                                                {
                                                    if (workbook.Worksheets[i].Name == mi.excelSheet)
                                                    {
                                                        ws = workbook.Worksheets[i];
                                                    }
                                                }
                                           }
                                            if (ws == null)
                                                ws = workbook.Worksheets.ActiveWorksheet;
                                        }
                                        else
                                        {
                                            ws = workbook.Worksheets.ActiveWorksheet;
                                        }

                                        // excelS1 lists single cells separated by ';'. Each
                                        // non-empty cell adds one row across fields 0 to 3: its
                                        // 1-based position in the list twice, the cell reference,
                                        // then its displayed text. For "A1;B3" with A1 empty and
                                        // B3 showing 12, the single row is 2, 2, B3, 12, so
                                        // skipped cells leave gaps in the numbering.
                                        List<string> cells = mi.excelS1.Split(';').ToList();
                                        if (cells != null && cells.Count > 0)
                                        {
                                            AjouteDebug("MSEXcelToValues cells.Count=" + cells.Count);
                                            for (int i = 0; i < cells.Count; i++)
                                            {
                                                AjouteDebug("MSEXcelToValues cells[" + i + "]=" + cells[i]);
                                                DevExpress.Spreadsheet.Cell c0 = ws.Cells[cells[i]];
                                                if (!c0.Value.IsEmpty)
                                                {
                                                    myRecord r1 = new myRecord();
                                                    r1.val = (i + 1).ToString();
                                                    my.fields[0].records.Add(r1);
                                                    r1 = new myRecord();
                                                    r1.val = (i + 1).ToString();
                                                    my.fields[1].records.Add(r1);
                                                    r1 = new myRecord();
                                                    r1.val = cells[i];
                                                    my.fields[2].records.Add(r1);
                                                    r1 = new myRecord();
                                                    r1.val = c0.DisplayText;
                                                    my.fields[3].records.Add(r1);
                                                }
                                            }
                                        }
                                    }
                                }

                                // The table is saved even when excelS1 is empty, which leaves it
                                // with its fields but no rows.
                                my.saveMyXML(dest4, false,false); 
                            }

                    
                            // dest4 is expected to lie under mediasDir\misc\: the name looked up
                            // is what follows that prefix, so mediasDir\misc\a\t.xml gives
                            // a\t.xml. If no item has that name, one is created under the item
                            // named by its folder, provided that folder item exists.
                            string root1 = mediasDir + @"\misc\";
                            string filename = dest4.Substring(root1.Length);
                            int idnDb = getIDFromName(v, filename);
                            if (idnDb == 0)
                            {
                                string root = Path.GetDirectoryName(filename);
                                string name = Path.GetFileName(filename);
                                idnDb = getIDFromName(v, root);
                                AjouteDebug("gereExcel1 root=" + root + " idn=" + idnDb + " name="+name);
                                if (idnDb != 0)
                                {
                                    // Media item of type db 
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(idnDb, 5, 0, v.myTELREVEXHelper.TELREVEX.myCompanyID, "",name, 0, 0, v.telrevexUser.email);
                                }
                            }
                    }
                        break;

                    case 3: // values 2 dimensions
                        string dest5 = mi.excelName; // TELREVEXCloud :/medias/
                        // Same path steps, .xml extension rule, folder check and template seeding
                        // as case 2; only the table built from the workbook differs.
                        string dest51 = dest5.Replace("TELREVEXCloud:/medias/", "");
                        dest51 = dest51.Replace("TELREVEXCloud:/Medias/", "");
                        dest51 = dest51.Replace('/', '\\');
                        dest51 = dest51.Replace("%20", " ");

                        int ind3 = dest51.LastIndexOf('.');
                        if (ind3 != -1)
                        {
                            string ext1 = dest51.Substring(ind3 + 1); // without dot
                            if (ext1 != "xml")
                            {
                                dest51 = dest51.Substring(0, ind3) + ".xml";
                            }
                        }
                        else
                        {
                            dest51 = dest51 + ".xml";
                        }
                        AjouteDebug("gereExcel2 dest1=" + dest51);
                        string dest6 = mediasDir + "\\" + dest51; 
                        AjouteDebug("gereExcel2 dest2=" + dest6);
                        if (!resteDansDossier(mediasDir + "\\", dest6))
                        {
                            AjouteDebug("gereExcel2 invalid destination " + dest6);
                            return;
                        }
                        if (!File.Exists(dest6)) // not existing then create a defaultDatabase
                        {
                            TELREVEXScheduler.sources.configuration gf = System.Web.HttpContext.Current.Application["Configuration"] as configuration;
                            string defaultDatabase = gf.applicationDir + "\\databaseForExcelExport.xml";
                            AjouteDebug("gereExcel2 dest2 doesn't exist. defaultDatabase=" + defaultDatabase);
                            if (File.Exists(defaultDatabase))
                            {
                                creeTousDirectory(dest6);
                                File.Copy(defaultDatabase, dest6);
                            }
                            else
                            {
                                AjouteDebug("gereExcel2 defaultDatabas doesn't exist");
                            }
                        }
                        if (File.Exists(dest6))
                        {
                            AjouteDebug("gereExcel2 P3");
                            TELREVEXScheduler.sources.myXML my = new myXML();
                            my = my.loadMyXML(dest6);
                            if (my == null || my.fields == null || my.fields.Count < 2)
                            {
                                if(my==null) AjouteDebug("gereExcel2 P3 erreur null");
                                else
                                {
                                    AjouteDebug("gereExcel P3 erreur " + SerializeObject(my));
                                }
                            }
                            else
                            {
                                AjouteDebug("gereExcel2 P4");
                                if (my.fields[0].records.Count > 0)
                                {
                                    for (int i = 0; i < my.fields.Count; i++)
                                    {
                                        my.fields[i].records = new List<myRecord>();
                                    }
                                }
                                // After clearing, every field beyond the first two is removed, so
                                // fields from index 2 on are rebuilt to match the current range
                                // width.
                                for(int i = my.fields.Count - 1; i >= 2; i--)
                                {
                                    my.fields.RemoveAt(i);
                                }
                                if (mi.excelS1 != "" && mi.excelS2 != "")
                                {
                                    AjouteDebug("gereExcel2 mi.excelS1=" + mi.excelS1 + " mi.excelS2=" + mi.excelS2);
                                    using (DevExpress.Spreadsheet.Workbook workbook = new DevExpress.Spreadsheet.Workbook())
                                    {
                                        AjouteDebug("gereExcel2 P5");
                                        workbook.LoadDocument(name1, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
                                        DevExpress.Spreadsheet.Worksheet ws = null;
                                        // Same sheet choice as in cases 1 and 2.
                                        if (mi.excelSheet != "")
                                        {
                                            if (workbook.Worksheets.Count > 0)
                                            {
                                                for (int i = 0; i < workbook.Worksheets.Count; i++)
                                                {
                                                    if (workbook.Worksheets[i].Name == mi.excelSheet)
                                                    {
                                                        ws = workbook.Worksheets[i];
                                                    }
                                                }
                                            }
                                            if (ws == null)
                                                ws = workbook.Worksheets.ActiveWorksheet;
                                        }
                                        else
                                        {
                                            ws = workbook.Worksheets.ActiveWorksheet;
                                        }
                                        // The range sets the table shape: one field named C1, C2
                                        // and so on per column is appended after the two kept
                                        // fields. Each row adds its 1-based number to fields 0 and
                                        // 1 and each cell's displayed text to field k+2. A1:C2
                                        // gives fields C1 to C3 and two rows, row 1 holding 1, 1
                                        // and the texts of A1, B1 and C1.
                                        DevExpress.Spreadsheet.CellRange cr = ws[mi.excelS1 + ":" + mi.excelS2];
                                        AjouteDebug("gereExcel2 P6");
                                        int nbreCols = cr.ColumnCount;
                                        int nbreRows = cr.RowCount;
                                        AjouteDebug("gereExcel2 nbreCols=" + nbreCols+" nbreRows="+ nbreRows);
                                        for(int j = 0; j < nbreCols; j++)
                                        {
                                            myField mf = new myField();
                                            mf.Name = "C" + (j + 1);
                                            my.fields.Add(mf);
                                        }
                                        for (int j = 0; j < nbreRows; j++)
                                        {
                                            myRecord r = new myRecord();
                                            r.val = (j + 1).ToString();
                                            my.fields[0].records.Add(r);
                                            r = new myRecord();
                                            r.val = (j + 1).ToString();
                                            my.fields[1].records.Add(r);
                                            for (int k = 0; k < nbreCols; k++)
                                            {
                                                r = new myRecord();
                                                r.val = cr[j, k].DisplayText;
                                                my.fields[k+2].records.Add(r);
                                            }
                                        }
                                    }
                                }

                                // Saved even when a range corner is empty; the table then keeps
                                // only its first two fields and no rows.
                                my.saveMyXML(dest6, false, false);
                            }


                            string root1 = mediasDir + @"\misc\";
                            string filename = dest6.Substring(root1.Length);
                            // Same registration of the table as a media item as in case 2; an
                            // already registered table is only logged.
                            int idnDb = getIDFromName(v, filename);
                            if (idnDb == 0)
                            {
                                string root = Path.GetDirectoryName(filename);
                                string name = Path.GetFileName(filename);
                                idnDb = getIDFromName(v, root);
                                AjouteDebug("gereExcel1 root=" + root + " idn=" + idnDb + " name=" + name);
                                if (idnDb != 0)
                                {
                                    // Media item of type db 
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(idnDb, 5, 0, v.myTELREVEXHelper.TELREVEX.myCompanyID, "", name, 0, 0, v.telrevexUser.email);
                                }
                            }
                            else
                            {
                                AjouteDebug("gereExcel idn=" + idnDb);
                            }
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                AjouteDebug("gereExcel Exception error:" + e.Message.ToString());
            }
        }

        /// <summary>
        /// Walks up the parent chain starting from the item whose id is level, checking that item
        /// itself first. Returns the compteur of the first item whose var1 has bit 32768 set. It
        /// returns 0 at an unflagged item whose level is 0, or when an id cannot be loaded. For
        /// item 7 whose parent 3 is flagged, the result is 3's compteur.
        /// </summary>
        private int legalDocVerifeSiDoitMettreAJourFichier1(myViewBag v, int level)
        {
            MediaItems mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, level);
            if (mi != null)
            {
                mi.putArgument();
                if ((mi.var1 & 32768) == 32768)
                {
                    AjouteDebug("legalDocVerifeSiDoitMettreAJourFichier1 found legal level");
                    return mi.compteur;
                }
                else if (mi.level != 0)
                {
                    return legalDocVerifeSiDoitMettreAJourFichier1(v, mi.level);
                }
            }
            else
            {
                AjouteDebug("legalDocVerifeSiDoitMettreAJourFichier1 mi=null!!");
            }
            return 0;
        }
        /// <summary>
        /// Writes a job file for the flagged ancestor of level. When
        /// legalDocVerifeSiDoitMettreAJourFichier1 finds one, a parameter file holding its id in
        /// var1 and a unique signature in command2 is written into the legalDocJobs folder under
        /// TVToolsDir. Nothing is written when no ancestor is flagged, and errors are only logged.
        /// </summary>
        private void legalDocVerifeSiDoitMettreAJourFichier(myViewBag v, int level)
        {
            try
            {
                int masterLevel = legalDocVerifeSiDoitMettreAJourFichier1(v, level);
                if (masterLevel != 0)
                {
                    TELREVEXScheduler.sources.GeneralParams gp = new GeneralParams();
                    gp.var1 = masterLevel;
                    string name = v.userEmail.Replace('@', '_');
                    name = name.Replace('.', '_');
                    CultureInfo culture = new CultureInfo("fr-FR");
                    // Récupérez un GUID sans tiret
                    Guid guid = Guid.NewGuid();
                    string guidWithoutDash = guid.ToString();
                    int indDash = guidWithoutDash.LastIndexOf('-');
                    if (indDash != -1)
                    {
                        guidWithoutDash = guidWithoutDash.Substring(indDash + 1);
                    }

                    // The same signature is used in the file name, config<signature>.xml, and
                    // stored in command2, so the job file records the name part it was saved
                    // under.
                    string signatureNameBA = @"_" + name + @"_" + DateTime.Now.ToString("yyMMddHHmmss", culture) + "_" + guidWithoutDash + @"_";
                    gp.command2 = signatureNameBA;
                    string xmlFile = TVToolsDir + @"\prive\dotNET\TELREVEXSchedulerScanner\legalDocJobs\config" + signatureNameBA + ".xml";
                    AjouteDebug("legalDocVerifeSiDoitMettreAJourFichier masterLevel=" + masterLevel);
                    v.myTELREVEXHelper.creeTousDirectory(xmlFile);
                    gp.write(xmlFile);
                }
            }
            catch (Exception e)
            {
                AjouteDebug("legalDocVerifeSiDoitMettreAJourFichier Exception error:" + e.Message.ToString());
            }
        }

        /// <summary>
        /// Resolves the request's view bag and delegates to getMediasFromUserOneId. Returns null
        /// when there is no view bag, when the user email is empty, or when that call throws, in
        /// which case the exception is logged.
        /// </summary>
        private TelrevexAngMediaItem TELREVEXGetMediasFromOneId(int id, int type,int notBase64)
        {
            myViewBag v = getViewBag(true);
            if (v == null) return null;
            else if (v.userEmail == "") return null;
            else
            {
                try
                {
                    return getMediasFromUserOneId(v,id, type, notBase64);
                }

                catch (Exception e)
                {
                    AjouteDebug("TELREVEXGetMediasFromOneId Exception error:" + e.Message.ToString());
                }
                return null;
            }
        }
    }
}
