/*
 * Serves a set of private handlers on the Web API controller. Each takes the caller's view state
 * and a TELREVEXAwesomiumParams object, reads its inputs from the var1/var2 and command1–command4
 * fields, and writes results back into the same object. The handlers store and read settings text
 * files under the media directory, list a remote FTP tree, search levels and playlist media, and
 * swap one media item for another inside every masterDb.xml that references it. They also
 * bulk-create player folders and schedules from existing levels. Each handler returning parameters
 * answers a null view or user with null, so callers must treat null as refusal and read command1
 * as the status ("OK" or an error text).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using DorvoMex.Models;
using QuaviZo.sources;
using System.IO;
using Chilkat;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Reads or writes settings text files selected by var1. The setter cases (1, 3, 5, 7, 9,
        /// 11, 14, 16) store command2, or command3 in case 7, and the getter cases (2, 4, 6, 8, 10,
        /// 12, 15, 17) load the same file back into the same field. Per-area variants append var2
        /// to the file name. The result is null for a missing user, an empty userEmail or a failed
        /// permission check, command1 = "OK" on success, and "Error: unknown error" after an
        /// exception.
        /// </summary>
        private TELREVEXAwesomiumParams handleSelectedLevelsForVS(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                AjouteDebug("handleSelectedLevelsForVS var1=" + telrevexParams.var1 + " var2=" + telrevexParams.var2);
                // A null view or user gives null rather than an error status, so the caller gets
                // no command1 at all.
                if (v == null || v.telrevexUser == null)
                {
                    return null;
                }
                if (v.userEmail == "") return null;

                // A var1 with no case here, such as 0 or 13, changes nothing and still reports
                // "OK".
                switch (telrevexParams.var1)
                {
                    case 1: // set backgrounds
                        // Global settings writes need the LVISOptions right and also one of two
                        // fixed account emails; any other user gets null before anything is
                        // written.
                        if (v.telrevexUser.R.rights[(int)RightName.LVISOptions] == 0) return null;
                        if (v.telrevexUser.email != "admin@vendor.example" && v.telrevexUser.email != "contact@partner.example")
                        {
                            AjouteDebug("handleSelectedLevelsForV User not correct");
                            return null;
                        }
                        // An empty command2 skips the write but still reaches the "OK" status, so
                        // an empty string cannot clear the stored file.
                        if (telrevexParams.command2 != "")
                        {
                            string f = mediasDir + "\\prive\\zenbetec\\backgrounds.txt";
                            creeTousDirectory(f);
                            // File.CreateText truncates an existing file, so each save replaces
                            // the whole previous content instead of appending to it.
                            var f2 = File.CreateText(f);
                            f2.Write(telrevexParams.command2);
                            f2.Close();
                        }
                        break;
                    case 2: // get backgrounds
                        {
                            string d = mediasDir + "\\prive\\zenbetec\\backgrounds.txt";
                            // A missing file is returned as an empty command2 rather than an
                            // error, so a read before any save still succeeds.
                            if (!File.Exists(d))
                            {
                                telrevexParams.command2 = "";
                            }
                            else
                            {
                                // The file is read as UTF-8, matching the UTF-8 that
                                // File.CreateText writes.
                                var f2 = new System.IO.StreamReader(d, System.Text.Encoding.UTF8);

                                telrevexParams.command2 = f2.ReadToEnd();

                                AjouteDebug("handleSelectedLevelsForVS case 2:" + telrevexParams.command2);
                                f2.Close();
                                f2.Dispose();
                            }
                        }
                        break;
                    // Here the rights and email checks sit inside the non-empty test, so with an
                    // empty command2 nothing is checked or written and the result is "OK".
                    case 3: // set logos
                        if (telrevexParams.command2 != "")
                        {
                            if (v.telrevexUser.R.rights[(int)RightName.LVISOptions] == 0) return null;
                            if (v.telrevexUser.email != "admin@vendor.example" && v.telrevexUser.email != "contact@partner.example")
                            {
                                AjouteDebug("handleSelectedLevelsForV User not correct");
                                return null;
                            }
                            string f = mediasDir + "\\prive\\zenbetec\\logos.txt";
                            creeTousDirectory(f);
                            var f2 = File.CreateText(f);
                            f2.Write(telrevexParams.command2);
                            f2.Close();
                        }
                        break;
                    case 4: // get logos
                        {
                            string d = mediasDir + "\\prive\\zenbetec\\logos.txt";
                            if (!File.Exists(d))
                            {
                                telrevexParams.command2 = "";
                            }
                            else
                            {
                                var f2 = new System.IO.StreamReader(d, System.Text.Encoding.UTF8);

                                telrevexParams.command2 = f2.ReadToEnd();
                                f2.Close();
                                f2.Dispose();
                            }
                        }
                        break;
                    // Per-area writes check the LVISOptions right but not the fixed account
                    // emails.
                    case 5: // set backgrounds from area
                        if (telrevexParams.command2 != "")
                        {
                            if (v.telrevexUser.R.rights[(int)RightName.LVISOptions] == 0) return null;
                            // var2 is appended as its decimal text, so var2 = 7 writes
                            // backgrounds_7.txt beside the global backgrounds.txt.
                            string f = mediasDir + "\\prive\\zenbetec\\backgrounds_" + telrevexParams.var2 + ".txt";
                            creeTousDirectory(f);
                            var f2 = File.CreateText(f);
                            f2.Write(telrevexParams.command2);
                            f2.Close();
                        }
                        break;
                    case 6: // get backgrounds FROM area
                        {
                            // Reads the backgrounds_{var2}.txt written by case 5; an area without
                            // its own file yields an empty string, not the global file's content.
                            string d = mediasDir + "\\prive\\zenbetec\\backgrounds_" + telrevexParams.var2 + ".txt";
                            if (!File.Exists(d))
                            {
                                telrevexParams.command2 = "";
                            }
                            else
                            {
                                var f2 = new System.IO.StreamReader(d, System.Text.Encoding.UTF8);

                                telrevexParams.command2 = f2.ReadToEnd();

                                AjouteDebug("handleSelectedLevelsForVS case 2:" + telrevexParams.command2);
                                f2.Close();
                                f2.Dispose();
                            }

                        }
                        break;

                    // Unlike the other setters, the trigger field is command3. It goes to
                    // logos_{var2}.txt while command2 goes to logos2_{var2}.txt, and both files
                    // are written only when command3 is non-empty.
                    case 7: // set logos from area
                        if (telrevexParams.command3 != "")
                        {
                            if (v.telrevexUser.R.rights[(int)RightName.LVISOptions] == 0) return null;
                            string f = mediasDir + "\\prive\\zenbetec\\logos_" + telrevexParams.var2 + ".txt";
                            creeTousDirectory(f);
                            var f2 = File.CreateText(f);
                            f2.Write(telrevexParams.command3);
                            f2.Close();
                            f = mediasDir + "\\prive\\zenbetec\\logos2_" + telrevexParams.var2 + ".txt";
                            creeTousDirectory(f);
                            f2 = File.CreateText(f);
                            f2.Write(telrevexParams.command2);
                            f2.Close();
                        }
                        break;
                    case 8: // get logos
                        {
                            // Mirrors case 7's split: logos_{var2}.txt is loaded into command3 and
                            // logos2_{var2}.txt into command2, each set to empty on its own when
                            // its file is missing.
                            string d = mediasDir + "\\prive\\zenbetec\\logos_" + telrevexParams.var2 + ".txt";
                            if (!File.Exists(d))
                            {
                                telrevexParams.command3 = "";
                            }
                            else
                            {
                                var f2 = new System.IO.StreamReader(d, System.Text.Encoding.UTF8);

                                telrevexParams.command3 = f2.ReadToEnd();

                                AjouteDebug("handleSelectedLevelsForVS case 2:" + telrevexParams.command3);
                                f2.Close();
                                f2.Dispose();
                            }
                            d = mediasDir + "\\prive\\zenbetec\\logos2_" + telrevexParams.var2 + ".txt";
                            if (!File.Exists(d))
                            {
                                telrevexParams.command2 = "";
                            }
                            else
                            {
                                var f2 = new System.IO.StreamReader(d, System.Text.Encoding.UTF8);

                                telrevexParams.command2 = f2.ReadToEnd();
                                AjouteDebug("handleSelectedLevelsForVS case 2b:" + telrevexParams.command2);

                                f2.Close();
                                f2.Dispose();
                            }

                        }
                        break;

                    // Stores the global models list under the same LVISOptions and fixed-email
                    // rule as cases 1 and 14.
                    case 9:
                        if (v.telrevexUser.R.rights[(int)RightName.LVISOptions] == 0) return null;
                        if (v.telrevexUser.email != "admin@vendor.example" && v.telrevexUser.email != "contact@partner.example")
                        {
                            AjouteDebug("handleSelectedLevelsForV User not correct");
                            return null;
                        }
                        if (telrevexParams.command2 != "")
                        {
                            string f = mediasDir + "\\prive\\zenbetec\\models.txt";
                            creeTousDirectory(f);
                            var f2 = File.CreateText(f);
                            f2.Write(telrevexParams.command2);
                            f2.Close();
                        }
                        break;
                    case 10: //->  models
                        {
                            string d = mediasDir + "\\prive\\zenbetec\\models.txt";
                            if (!File.Exists(d))
                            {
                                telrevexParams.command2 = "";
                            }
                            else
                            {
                                var f2 = new System.IO.StreamReader(d, System.Text.Encoding.UTF8);

                                telrevexParams.command2 = f2.ReadToEnd();
                                AjouteDebug("handleSelectedLevelsForVS case 10:" + telrevexParams.command2);

                                f2.Close();
                                f2.Dispose();
                            }
                        }
                        break;
                    // Per-area models follow the pattern of case 5, saving to models_{var2}.txt
                    // with only the LVISOptions check.
                    case 11: // set models from area
                        if (telrevexParams.command2 != "")
                        {
                            if (v.telrevexUser.R.rights[(int)RightName.LVISOptions] == 0) return null;
                            string f = mediasDir + "\\prive\\zenbetec\\models_" + telrevexParams.var2 + ".txt";
                            creeTousDirectory(f);
                            var f2 = File.CreateText(f);
                            f2.Write(telrevexParams.command2);
                            f2.Close();
                        }
                        break;
                    case 12: // get models FROM area
                        {
                            string d = mediasDir + "\\prive\\zenbetec\\models_" + telrevexParams.var2 + ".txt";
                            if (!File.Exists(d))
                            {
                                telrevexParams.command2 = "";
                            }
                            else
                            {
                                var f2 = new System.IO.StreamReader(d, System.Text.Encoding.UTF8);

                                telrevexParams.command2 = f2.ReadToEnd();

                                AjouteDebug("handleSelectedLevelsForVS case 12:" + telrevexParams.command2);
                                f2.Close();
                                f2.Dispose();
                            }

                        }
                        break;
                    // Plv settings reuse the same set/get scheme: cases 14 and 15 use plv.txt, and
                    // cases 16 and 17 use plv_{var2}.txt.
                    case 14: // set plvs
                        if (v.telrevexUser.R.rights[(int)RightName.LVISOptions] == 0) return null;
                        if (v.telrevexUser.email != "admin@vendor.example" && v.telrevexUser.email != "contact@partner.example")
                        {
                            AjouteDebug("handleSelectedLevelsForV User not correct");
                            return null;
                        }
                        if (telrevexParams.command2 != "")
                        {
                            string f = mediasDir + "\\prive\\zenbetec\\plv.txt";
                            creeTousDirectory(f);
                            var f2 = File.CreateText(f);
                            f2.Write(telrevexParams.command2);
                            f2.Close();
                        }
                        break;
                    case 15: // get plvs
                        {
                            string d = mediasDir + "\\prive\\zenbetec\\plv.txt";
                            if (!File.Exists(d))
                            {
                                telrevexParams.command2 = "";
                            }
                            else
                            {
                                var f2 = new System.IO.StreamReader(d, System.Text.Encoding.UTF8);

                                telrevexParams.command2 = f2.ReadToEnd();
                                AjouteDebug("handleSelectedLevelsForVS case 15:" + telrevexParams.command2);

                                f2.Close();
                                f2.Dispose();
                            }
                        }
                        break;
                    case 16: // set plvs from area
                        if (telrevexParams.command2 != "")
                        {
                            if (v.telrevexUser.R.rights[(int)RightName.LVISOptions] == 0) return null;
                            string f = mediasDir + "\\prive\\zenbetec\\plv_" + telrevexParams.var2 + ".txt";
                            creeTousDirectory(f);
                            var f2 = File.CreateText(f);
                            f2.Write(telrevexParams.command2);
                            f2.Close();
                        }
                        break;
                    case 17: // get plvs FROM area
                        {
                            string d = mediasDir + "\\prive\\zenbetec\\plv_" + telrevexParams.var2 + ".txt";
                            if (!File.Exists(d))
                            {
                                telrevexParams.command2 = "";
                            }
                            else
                            {
                                var f2 = new System.IO.StreamReader(d, System.Text.Encoding.UTF8);

                                telrevexParams.command2 = f2.ReadToEnd();
                                AjouteDebug("handleSelectedLevelsForVS case 17:" + telrevexParams.command2);

                                f2.Close();
                                f2.Dispose();
                            }
                        }
                        break;
                }
                // Reached for every var1, handled or not, that did not return early; the returned
                // object carries any loaded text in command2 or command3.
                telrevexParams.command1 = "OK";
                return telrevexParams;
            }
            catch (Exception error)
            {
                AjouteDebug("handleSelectedLevelsForV Exception error:" + error.Message);
            }
            // Only exceptions reach this point, because permission failures have already returned
            // null.
            telrevexParams.command1 = "Error: unknown error";

            return telrevexParams;
        }


        /// <summary>
        /// Lists the remote directory tree of an FTP server through Chilkat Ftp2. Host, user,
        /// password and start folder come from command1–command4, and the security mode from var1
        /// and var2. On success command1 becomes "OK" and command2 holds the encoded listing;
        /// connection or folder failures put Chilkat's LastErrorText into command1.
        /// </summary>
        private TELREVEXAwesomiumParams getFTPFileList(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                AjouteDebug("getFTPFileList");
                if (v == null || v.telrevexUser == null)
                {
                    return null;
                }
                if (v.userEmail == "") return null;

                // Users without the LVISOptions right are refused with null before any connection
                // is attempted.
                if (v.telrevexUser.R.rights[(int)RightName.LVISOptions] == 0) return null;
                // command1 and command2 are inputs here and are later overwritten by the status
                // and the result.
                string ftpSite = telrevexParams.command1;
                string ftpUsername = telrevexParams.command2;
                string ftpPassword = telrevexParams.command3;
                bool ftpAuthTls = false;
                // Only the exact value 1 enables each option: var2 = 1 sets AuthTls and var1 = 1
                // sets Ssl, while 0, 2 or any other value leaves the option off.
                if (telrevexParams.var2 == 1) ftpAuthTls = true;
                bool ftpSsl = false;
                if (telrevexParams.var1 == 1) ftpSsl = true;
                string ftpRemoteDir = telrevexParams.command4;
                // Only the host and user name are logged; the password from command3 is not
                // written to the debug log.
                AjouteDebug("getFTPFileList config ftp: ftpSite=" + ftpSite + " ftpUser=" + ftpUsername);
                AjouteDebug("getFTPFileList config ftp2: ftpAuthTls=" + ftpAuthTls + " ftpSsl=" + ftpSsl + " ftpRemoteDir=" + ftpRemoteDir);
                Ftp2 ftp;
                ftp = new Chilkat.Ftp2();
                ftp.Hostname = ftpSite;
                ftp.Username = ftpUsername;
                ftp.Password = ftpPassword;
                ftp.AuthTls = ftpAuthTls;
                ftp.Ssl = ftpSsl;

                // A failed connect returns at once with the status set from LastErrorText and no
                // listing.
                bool success = ftp.Connect();
                if (success == false)
                {
                    AjouteDebug("getFTPFileLis erreur de connexion au site ftp erreur=" + ftp.LastErrorText);
                    telrevexParams.command1 = "Error: cannot connect. Error=" + ftp.LastErrorText;
                    return telrevexParams;
                }
                AjouteDebug("Secure FTP Channel Established!");

                // An empty command4 leaves the login directory as the starting point of the
                // listing.
                if (ftpRemoteDir != "")
                {
                    success = ftp.ChangeRemoteDir(ftpRemoteDir);
                    if (success == false)
                    {
                        AjouteDebug("getFTPFileLis Error: cannot set remote Dir. Error=" + ftp.LastErrorText);
                        telrevexParams.command1 = "Error: cannot set remote Dir. Error=" + ftp.LastErrorText;
                        return telrevexParams;

                    }
                }
                // DirTreeXml walks the tree from the current remote directory, so the listing
                // starts at command4 when it was set.
                string dirListing = ftp.DirTreeXml();
                AjouteDebug("getFTPFileList result=" + dirListing);
                // The XML is encoded to UTF-8 bytes and then to base64 before going into command2,
                // so the caller must base64-decode and read UTF-8 to recover it; for example
                // "<a/>" becomes "PGEvPg==".
                Byte[] EncodedDataAsBytes = System.Text.Encoding.UTF8.GetBytes(dirListing);
                string returnValue = Convert.ToBase64String(EncodedDataAsBytes);
                telrevexParams.command2 = returnValue;
                telrevexParams.command1 = "OK";
                return telrevexParams;

            }
            catch (Exception error)
            {
                AjouteDebug("getFTPFileList Exception error:" + error.Message);
            }
            telrevexParams.command1 = "Error: unknown error";

            return telrevexParams;
        }

        /// <summary>
        /// Normalises the search text and hands it to one of four helpers chosen by var1: 0
        /// searches PLAYLIST media, 1 PRIVE_LECTEUR media, 2 schedules and 3 users, and 3 also
        /// needs the LVISOptions right. The helpers receive the same params object, so whatever
        /// they store there is returned.
        /// </summary>
        private TELREVEXAwesomiumParams searchLevel(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                AjouteDebug("searchLevel");
                if (v == null || v.telrevexUser == null)
                {
                    return null;
                }
                if (v.userEmail == "") return null;
                // Lower-casing and turning underscores into spaces makes "Main_Hall" search as
                // "main hall"; a null command1 throws here and ends as "Error: Exception".
                string text = telrevexParams.command1.ToLower();
                text = text.Replace('_', ' ');
                // The status is set before dispatch, so a var1 outside 0–3 returns "OK" with no
                // search performed.
                telrevexParams.command1 = "OK";
                switch (telrevexParams.var1)
                {
                    case 0:
                        searchLevelPlaylist(v, telrevexParams, text, (int)MediaDirTypes.PLAYLIST);
                        break;
                    case 1:
                        searchLevelPlaylist(v, telrevexParams, text, (int)MediaDirTypes.PRIVE_LECTEUR);
                        break;
                    case 2:
                        searchLevelSchedule(v, telrevexParams, text);
                        break;
                    case 3:
                        if (v.telrevexUser.R.rights[(int)RightName.LVISOptions] == 0) return null;
                        searchLevelUser(v, telrevexParams, text);
                        break;

                }
            }
            catch (Exception error)
            {
                AjouteDebug("searchLevel Exception error:" + error.Message);
                // Any exception from a helper replaces the status with this fixed text.
                telrevexParams.command1 = "Error: Exception";
            }
            return telrevexParams;
        }

        /// <summary>
        /// Replaces media item var1 with media item var2 in every masterDb.xml database linked to
        /// var1. Each matching row gets var2's id, a cloud URL built from var2's path, its
        /// duration, conditions and display name. The database link is also moved from var1 to
        /// var2. Saved file paths and database ids come back as semicolon lists in command2 and
        /// command3.
        /// </summary>
        private TELREVEXAwesomiumParams replaceMedia(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                AjouteDebug("replaceMedia");
                if (v == null || v.telrevexUser == null)
                {
                    return null;
                }
                if (v.userEmail == "") return null;

                // Both ids must be nonzero; a 0 in either returns null before any lookup.
                if (telrevexParams.var1 == 0 || telrevexParams.var2 == 0)
                {
                    return null;
                }
                // The same access check runs on both items, and name2 ends up holding var2's path,
                // which is reused below to build the replacement URL.
                string name2 = getFullMediaItemName1(v, telrevexParams.var1);
                name2 = name2.TrimEnd('\\');
                if (verifyIfUserCanAccessMedia(v, name2) == null)
                {
                    AjouteDebug("replaceMedia id=" + telrevexParams.var1 + " not accessible. Name=" + name2);
                    return null;
                }
                name2 = getFullMediaItemName1(v, telrevexParams.var2);
                name2 = name2.TrimEnd('\\');
                if (verifyIfUserCanAccessMedia(v, name2) == null)
                {
                    AjouteDebug("replaceMedia id=" + telrevexParams.var2 + " not accessible. Name=" + name2);
                    return null;
                }
                // var2's record supplies the duration, title, name and condition text written into
                // each matching row.
                MediaItems mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, telrevexParams.var2);
                if (mi == null)
                {
                    AjouteDebug("replaceMedia mi=null for " + telrevexParams.var2);
                    return null;
                }
                // The status and result lists are reset before the loop, so a null or empty
                // database list still returns "OK" with empty command2 and command3.
                telrevexParams.command1 = "OK";
                telrevexParams.command2 = "";
                telrevexParams.command3 = "";
                // Databases are found through var1's link records, so only databases that
                // currently reference the old item are visited.
                List<TELREVEXMediasDatabase> databases1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXMediasDatabasesSQL(telrevexParams.var1);
                if (databases1 != null && databases1.Count > 0)
                {
                    for (int j = 0; j < databases1.Count; j++)
                    {

                        string s2 = getFullMediaItemName1(v, databases1[j].dataBaseId);
                        s2 = s2.TrimEnd('\\');
                        if (verifyIfUserCanAccessMedia(v, s2, (int)MediaDirTypes.PLAYLIST, true, null, true) != null)
                        {

                            // The database path is relative to misc\Databases under mediasDir, and
                            // only files whose full path contains masterdb.xml in any letter case
                            // are edited.
                            s2 = mediasDir + "\\misc\\Databases\\" + s2;
                            AjouteDebug("replaceMedia name=" + s2);
                            if (s2.ToLower().Contains("masterdb.xml"))
                            {
                                if (File.Exists(s2))
                                {
                                    AjouteDebug("replaceMedia OK1");
                                    myXML mxml = new myXML();
                                    mxml = mxml.loadMyXML(s2);
                                    // At least four fields are required and field 0 must have
                                    // rows. Field 0's row count drives the loop, so each column
                                    // indexed below must have at least as many rows.
                                    if (mxml != null && mxml.fields != null && mxml.fields.Count >= 4 && mxml.fields[0].records != null && mxml.fields[0].records.Count > 0)
                                    {
                                        bool flag11 = false;
                                        for (int ia = 0; ia < mxml.fields[0].records.Count; ia++)
                                        {

                                            // The value in the INT_DURATION column is treated as
                                            // the row's media URL and its record id as the media
                                            // id; rows whose value is empty or contains ';' are
                                            // left untouched.
                                            int column = (int)ColonneIndexes.INT_DURATION;
                                            string mediaUrl = mxml.fields[column].records[ia].val;
                                            if (mediaUrl != "" && !mediaUrl.Contains(';'))
                                            {
                                                int id2 = mxml.fields[column].records[ia].id;
                                                if (id2 == telrevexParams.var1)
                                                {
                                                    flag11 = true;
                                                    mxml.fields[column].records[ia].id = telrevexParams.var2;
                                                    // For example, name2 "Promo\Spring Sale.mp4" becomes
                                                    // "TELREVEXCloud:/Medias/videos/Promo/Spring%20Sale.mp4":
                                                    // backslashes turn into slashes and spaces into %20.
                                                    mediaUrl = "TELREVEXCloud:/Medias/videos/" + name2;
                                                    mediaUrl = mediaUrl.Replace("\\", "/");
                                                    mxml.fields[column].records[ia].val = mediaUrl.Replace(" ", "%20");
                                                    column = (int)ColonneIndexes.INT_DATES;
                                                    // Only a PRIVE_WEATHER item of type
                                                    // MOUCHARD_OPENFILE_VIDEO with a non-empty condSEI
                                                    // replaces the row's conditions; otherwise the
                                                    // existing conditions are kept for the duration
                                                    // update below.
                                                    if (mi.dirType == (int)MediaDirTypes.PRIVE_WEATHER && mi.type == (int)MediaTypes.MOUCHARD_OPENFILE_VIDEO && mi.condSEI != "")
                                                    {
                                                        mxml.fields[column].records[ia].val = mi.condSEI;
                                                    }
                                                    if (mi.duration != 0)
                                                    {
                                                        column = (int)ColonneIndexes.INT_DUREE;
                                                        // The duration is divided by 1000 with integer
                                                        // division, so 12500 becomes 12.
                                                        int duration2 = mi.duration / 1000;
                                                        AjouteDebug("mi.duration=" + duration2);
                                                        mxml.fields[column].records[ia].val = duration2.ToString();

                                                        column = (int)ColonneIndexes.INT_DATES;
                                                        // Non-empty conditions are parsed with trailing
                                                        // commas removed, given the new dur and written
                                                        // back, so the stored conditions agree with the new
                                                        // duration column.
                                                        if (mxml.fields[column].records[ia].val != "")
                                                        {
                                                            timeConditions temp2 = prendConditions(v, mxml.fields[column].records[ia].val.TrimEnd(','));
                                                            temp2.dur = duration2;
                                                            string conditionsText = metConditions(v, temp2);
                                                            mxml.fields[column].records[ia].val = conditionsText;
                                                            AjouteDebug("temp==" + conditionsText);
                                                        }

                                                    }
                                                    else
                                                    {
                                                        AjouteDebug("mi.duration=0!!!");
                                                    }


                                                    // The display name prefers the title and falls back
                                                    // to the name, as in "Media : Spring Sale".
                                                    column = (int)ColonneIndexes.INT_NAME;
                                                    if (mi.title != "")
                                                        mxml.fields[column].records[ia].val = ("Media : " + mi.title);
                                                    else
                                                        mxml.fields[column].records[ia].val = ("Media : " + mi.name);

                                                    // The link to var2 is created before var1's link is
                                                    // deleted with the REPLACE operation; both calls run
                                                    // for each matching row inside the row loop.
                                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.createTELREVEXMediasDatabasesSQL(telrevexParams.var2, databases1[j].dataBaseId);
                                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXMediasDatabaseDeleteSQL(telrevexParams.var1, (int)OperationDataBase.REPLACE, databases1[j].dataBaseId);
                                                }
                                            }

                                        }
                                        // The file is saved and reported only when at least one
                                        // row changed; linked databases with no matching row stay
                                        // as they were.
                                        if (flag11)
                                        {
                                            AjouteDebug("replaceMedia must save " + s2);
                                            mxml.saveMyXML(s2, false, false);
                                            // The path and database id are appended in step, so
                                            // the n-th entries of command2 and command3 describe
                                            // the same database.
                                            if (telrevexParams.command2 != "") telrevexParams.command2 = telrevexParams.command2 + ";";
                                            telrevexParams.command2 = telrevexParams.command2 + s2;
                                            if (telrevexParams.command3 != "") telrevexParams.command3 = telrevexParams.command3 + ";";
                                            telrevexParams.command3 = telrevexParams.command3 + databases1[j].dataBaseId;
                                            // mxml.var5 is parsed as the counter passed on to
                                            // sendCommandEveryWhereMasterDbUpdateCounters; a
                                            // missing or non-numeric value gives 0 instead of
                                            // failing the replacement.
                                            int co = 0;
                                            try
                                            {
                                                co = int.Parse(mxml.var5);
                                            }
                                            catch { }
                                            sendCommandEveryWhereMasterDbUpdateCounters(v, databases1[j].dataBaseId, co);
                                            updateLastModifiedDate(v, databases1[j].dataBaseId);

                                        }
                                    }
                                }
                                else
                                {
                                    AjouteDebug("replaceMedia cannot find " + s2);
                                }
                            }
                        }
                    }
                    AjouteDebug("replaceMedia result=" + telrevexParams.command2);
                }
            }
            catch (Exception error)
            {
                AjouteDebug("replaceMedia Exception error:" + error.Message);
                // Files already saved for earlier databases stay changed when a later one throws,
                // even though the status reports an exception.
                telrevexParams.command1 = "Error: Exception";
            }

            return telrevexParams;
        }

        /// <summary>
        /// Finds non-archived VIDEO media returned by chercheMediaItemFromTextSQL for several
        /// search terms, keeping only items under a chosen set of playlist folders. command1 holds
        /// semicolon-separated folder ids and command2 semicolon-separated terms. Matches come back
        /// as paths in command2 and their ids in command3. The result is null without the
        /// LVISOptions right, with either input empty, or when no id gives an accessible folder.
        /// </summary>
        private TELREVEXAwesomiumParams searchLevel2(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                AjouteDebug("searchLevel2");
                if (v == null || v.telrevexUser == null)
                {
                    return null;
                }
                if (v.userEmail == "") return null;

                if (v.telrevexUser.R.rights[(int)RightName.LVISOptions] == 0) return null;
                if (telrevexParams.command1 == null || telrevexParams.command1 == "")
                    return null;
                if (telrevexParams.command2 == null || telrevexParams.command2 == "")
                    return null;

                List<string> dirs = new List<string>();

                List<string> pls = telrevexParams.command1.Split(';').ToList();
                if (pls != null && pls.Count > 0)
                {
                    for (int k = 0; k < pls.Count; k++)
                    {
                        // A part that is not a number, such as "abc" or the empty piece in
                        // "12;;34", leaves iid at 0 and is skipped.
                        int iid = 0;
                        try
                        {
                            iid = int.Parse(pls[k]);
                        }
                        catch { }
                        if (iid != 0)
                        {
                            string name1 = getFullMediaItemName1(v, iid);
                            name1 = name1.TrimEnd('\\');
                            if (verifyIfUserCanAccessMedia(v, name1, (int)MediaDirTypes.PLAYLIST, false, null, false) != null)
                            {
                                // Folder paths are lower-cased so the StartsWith test below
                                // compares them with lower-cased media paths regardless of case.
                                name1 = name1.ToLower();
                                dirs.Add(name1);
                            }
                        }
                    }
                }
                AjouteDebug("searchLevelPlaylist2 dirs.Count ="+dirs.Count);
                // No usable folder gives null, not an empty "OK" result.
                if(dirs.Count ==0)
                {
                    return null;
                }

                string ss = telrevexParams.command2.ToLower();
                // "OK" is set only after the folder list is validated, so later returns report
                // "OK" unless an exception follows.
                telrevexParams.command1 = "OK";

                List<MediaItems> mediaItems = null;
     
                pls = ss.Split(';').ToList();
                bool isPortrait = false;
                if (pls != null && pls.Count > 0)
                {
                    for (int k = 0; k < pls.Count; k++)
                    {
                        pls[k] = pls[k].ToLower();
                        // If any term contains "_portrait", portrait media are allowed for the
                        // whole search, not only for that term.
                        if(pls[k].Contains("_portrait"))
                        {
                            isPortrait = true;
                        }
                        AjouteDebug("searchLevelPlaylist2 search for=" + pls[k]);
                        // Each call receives the list returned by the previous call and its result
                        // replaces mediaItems, so the list after the loop is whatever the last
                        // call returns given the earlier results.
                        mediaItems = v.myTELREVEXHelper.TELREVEX.telrevexEVW.chercheMediaItemFromTextSQL(pls[k], (int)MediaDirTypes.PLAYLIST, 0, (int)MediaTypes.VIDEO, "", null, 0, mediaItems, false);
                    }
                }


                telrevexParams.command2 = "";
                telrevexParams.command3 = "";
                if (mediaItems!=null)
                    mediaItems = mediaItems.Where(m => m.archived == false).ToList();
                if (mediaItems!=null)
                {
                    AjouteDebug("searchLevelPlaylist2 count=" + mediaItems.Count + " mil="+SerializeObject(mediaItems));
                    if (mediaItems.Count > 0)
                    {
                        for (int k = 0; k < mediaItems.Count; k++)
                        {
                            string name = getFullMediaItemName1(v, mediaItems[k].compteur);
                            name = name.TrimEnd('\\');
                            name = name.ToLower();
                            // Each item is compared with every folder, so an item under two
                            // selected folders, such as "a" and "a\b", is added once for each.
                            for(int i = 0; i < dirs.Count; i++)
                            {
                                bool flag = false;
                               
                                AjouteDebug("searchLevelPlaylist2 dirs=" + dirs[i] + " name1=" + name);
                                // A path with a folder or file name starting with "_", that is one
                                // containing a backslash followed by an underscore, is never
                                // returned.
                                if (name.Contains("\\_"))
                                {

                                }
                                else if (name.StartsWith(dirs[i]))
                                {
                                    // Without a portrait term, paths containing "_portrait" are
                                    // excluded: "shop\promo\summer_portrait.mp4" is dropped for
                                    // the term "summer" but kept for "summer_portrait".
                                    if (!isPortrait)
                                    {
                                        if (name.Contains("_portrait"))
                                        {

                                        }
                                        else
                                        {
                                            flag = true;
                                        }
                                    }
                                    else
                                    {
                                        flag = true;
                                    }
                                }
                                // The matched path and id are appended in step, so the n-th
                                // entries of command2 and command3 belong to the same item.
                                if (flag)
                                {
                                    AjouteDebug("searchLevelPlaylist2 OK for " + name);
                                    if (telrevexParams.command2 != "") telrevexParams.command2 = telrevexParams.command2 + ";";
                                    telrevexParams.command2 = telrevexParams.command2 + name;
                                    if (telrevexParams.command3 != "") telrevexParams.command3 = telrevexParams.command3 + ";";
                                    telrevexParams.command3 = telrevexParams.command3 + mediaItems[k].compteur;
                                }
                            }
                        }
                        AjouteDebug("searchLevelPlaylist2 telrevexParams.command2=" + telrevexParams.command2);
                    }
                }
            }
            catch (Exception error)
            {
                AjouteDebug("searchLevel2 Exception error:" + error.Message);
                telrevexParams.command1 = "Error: Exception";
            }

            return telrevexParams;
        }


        /// <summary>
        /// For each schedule level found under a fixed base level, creates a player folder named
        /// after the level inside a fixed parent item. It adds a masterDb.xml inside that folder,
        /// copied from a fixed template and marked IS_ALVOVO, and a SCHEDULELGP schedule using the
        /// new database. command1 becomes "OK" after all levels, or "error" if an exception stops
        /// the run, leaving levels already handled in place.
        /// </summary>
        private TELREVEXAwesomiumParams importeALVOVO(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                AjouteDebug("importeALVOVO");
                if (v == null || v.telrevexUser == null)
                {
                    return null;
                }
                bool generateMiror = false;
                int idLevelBase= 2093 ;
                int databaseIdBase = 96108 ;
                string databaseDestBase = "misc\\Databases\\LV-INTEGRATION\\ALVOVO\\Salles\\Test\\masterDb.xml";
                // Levels are fetched for the base level id within the caller's company and user; a
                // null or empty list creates nothing and still returns "OK".
                List<ScheduleLevels> levels = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, idLevelBase);
                if (levels != null && levels.Count > 0)
                {
                    for (int k = 0; k < levels.Count; k++)
                    {
                        // putArgument is called on each record before its fields are used, and
                        // faitArgument after a field changes and before the update is saved; media
                        // items below keep the same pairing.
                        levels[k].putArgument();
                        AjouteDebug("importeALVOVO SL=" + levels[k].name);
                        MediaItems mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(databaseIdBase, (int)MediaDirTypes.PLAYLIST, (int)MediaTypes.MOUCHARD_OPENFILE_VIDEO, v.myTELREVEXHelper.TELREVEX.myCompanyID, "", levels[k].name, 0, 0, v.telrevexUser.email);
                        if(mi!=null)
                        {
                            mi.putArgument();
                            // The VAR1_USED_FOR_PLAYER bit is added only when it is not already
                            // set, so adding its value has the same effect as setting the bit.
                            if((mi.var1& (int)MediaDivers.VAR1_USED_FOR_PLAYER) != (int)MediaDivers.VAR1_USED_FOR_PLAYER)
                            {
                                mi.var1 += (int)MediaDivers.VAR1_USED_FOR_PLAYER;
                                mi.faitArgument();
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateModifsMediaItems(mi, v.telrevexUser.Compteur);
                            }
                            // The new folder's id becomes the parent of the new masterDb.xml item,
                            // whose title is then set to the level name.
                            int rootCompteur = mi.compteur;
                            mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(rootCompteur, (int)MediaDirTypes.PLAYLIST, (int)MediaTypes.MOUCHARD_OPENFILE_XML, v.myTELREVEXHelper.TELREVEX.myCompanyID, "", "masterDb.xml", 0, 0, v.telrevexUser.email);
                            if(mi!=null)
                            {
                                int idDatabase = mi.compteur;
                                mi.title = levels[k].name;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateModifsMediaItems(mi, v.telrevexUser.Compteur);

                                // The storage path comes from the new database's own media id, so
                                // each level gets its own file under misc\Databases.
                                string databaseDest = getFullMediaItemName1(v, idDatabase);
                                databaseDest = databaseDest.TrimEnd('\\');
                                databaseDest = "misc\\Databases\\" + databaseDest;
                                string s = v.myTELREVEXHelper.loadFile(databaseDestBase);
                                // An empty template skips the file write but the schedule is still
                                // created below; text that does not parse is saved unchanged,
                                // without the IS_ALVOVO flag.
                                if (s != null && s != "")
                                {
                                    myXML mxml = new myXML();
                                    mxml = mxml.loadMyXMLFromString(s);
                                    if (mxml != null)
                                    {
                                        mxml.flag2 = (int)MyXMLFlag2Values.IS_ALVOVO;
                                        if (generateMiror)
                                        {
                                            mxml.screenType = 1;
                                        }
                                        s = mxml.saveMyXMLToString();
                                    }
                                    v.myTELREVEXHelper.saveFile(databaseDest, 0, s);
                                }
                                if (generateMiror)
                                {
                                    TELREVEXDeviceParameters param = null;


                                    param = new TELREVEXDeviceParameters();
                                    param.levelID = levels[k].compteur;
                                    param.setParam = true;

                                    param.androidParams = new TELREVEXDeviceParametersForAndroid();
                                    param.androidParams.screenOrientation = 2;

                                    string filename = "prive\\devicesParameters\\" + levels[k].compteur + ".xml";
                                    TELREVEXDevicesParameters TELREVEXDevicesParams = new TELREVEXDevicesParameters();
                                    TELREVEXDevicesParams.parameters.Add(param);
                                    string response = v.myTELREVEXHelper.TELREVEX.SerializeObject(TELREVEXDevicesParams);
                                    creeTousDirectory(filename);
                                    v.myTELREVEXHelper.saveFile(filename, 0, response);
                                }
                                // A fresh params object carries the new database id in var1 to
                                // creeSchedule2.
                                var telrevexParams1 = new TELREVEXAwesomiumParams();
                                telrevexParams1.var1 = idDatabase;
                                if(generateMiror)
                                    telrevexParams1.var2 = 1;
                                AjouteDebug("importeALVOVO "+levels[k].fullName+" mastermode=" + levels[k].masterMode);
                                // A level in masterMode 2 is switched to 1 and saved before its
                                // schedule is created.
                                if(levels[k].masterMode==2)
                                {
                                    levels[k].masterMode = 1;
                                    levels[k].faitArgument();
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsUpdate(levels[k], v.telrevexUser.Compteur);
                                }
                                creeSchedule2(v, levels[k], false, (int)DeviceSchedules.SCHEDULELGP, 0, telrevexParams1);
                            }
                        }

                    }
                }
                telrevexParams.command1 = "OK";
                return telrevexParams;
            }
            catch (Exception error)
            {
                AjouteDebug("createNORVANIXScheduleLevel Exception error:" + error.Message);
            }
            // Only exceptions reach this point; the levels processed before the failure keep their
            // folders, files and schedules.
            telrevexParams.command1 = "error";

            return telrevexParams;
        }
        /// <summary>
        /// Returns the id of the first item named exactly "masterDb.xml", compared
        /// case-sensitively, among the media items attached to level id. It returns 0 when there is
        /// none, when the lookup gives null, or when an exception occurs, so 0 is the only
        /// not-found value callers can test.
        /// </summary>
        private int trouveMasterDbIdFromLevel(myViewBag v, int id)
        {
            try
            {
                List<MediaItems> mediaItems1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, id);
                if (mediaItems1 != null && mediaItems1.Count > 0)
                {
                    for (int k = 0; k < mediaItems1.Count; k++)
                    {
                        if (mediaItems1[k].name == "masterDb.xml")
                        {
                            return mediaItems1[k].compteur;
                        }

                    }
                }
            }
            catch (Exception error)
            {
                AjouteDebug("trouveMasterDbIdFromLevel Exception error1:" + error.Message);
            }
            return 0;
        }


    }
}
