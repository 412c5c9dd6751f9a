/*
 * Reads spreadsheet rows with the DevExpress Spreadsheet library and turns them into the
 * structures that drive level, playlist and schedule-level creation. gereQuavoNor is the guarded
 * entry point: it loads series/lab rows through QuavonorGetDatasFromExcel, runs gereSelas on each
 * row, and publishes the head schedule level once at the end. The two garage readers fill
 * distributeur/garage lists from a workbook at a fixed path. They resolve head schedule levels,
 * media items and users through the shared v.myTELREVEXHelper. creePlayListContentForQuavoNor and
 * creePlayListForNorvanix write playlist XML whose fields each gain one record per added row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Web.Http;
using DorvoMex.Models;
using QuaviZo.sources;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Returns a distribData, or null in three cases: any exception, zero rows read while
        /// loadExcel is true, or a head schedule-level lookup that does not give exactly one
        /// result. When loadExcel is false no rows are read, but the lookup block still runs
        /// because of the || !loadExcel test, so the result has an empty distribs list.
        /// </summary>
        private distribData ADGetDatasFromExcel(myViewBag v, string nomCloud, bool loadExcel = true)
        {
            AjouteDebug("ADGetDatasFromExcel");
            try
            {
                distribData dD = new distribData();
                // The head and default IDs are set only when the cloud name contains "n6". For any
                // other cloud they keep the values distribData starts with, and every lookup below
                // uses those.
                if (nomCloud.Contains("n6"))
                {
                    AjouteDebug("ADGetDatasFromExcel n6");
                    dD.headMediaId = 113508;
                    dD.headPlaylistId = 113506;
                    dD.headScheduleLevelId = 2110;
                    dD.headUserId = 989;
                    dD.refUserId = 992;
                    dD.defaultLocalId = 113531;
                    dD.defaultInfoId = 113535;
                }
                dD.distribs = new List<distributeur>();
                // This using statement has no braces of its own, so only the workbook block
                // depends on loadExcel. The lookups after it run either way.
                if (loadExcel)
                    using (DevExpress.Spreadsheet.Workbook dsWorkbook = new DevExpress.Spreadsheet.Workbook())
                    {
                        AjouteDebug("ADGetDatasFromExcel F1");
                        configuration config = System.Web.HttpContext.Current.Application["Configuration"] as configuration;
                        string f = @"D:\Medias\videos\OBNOTEC\AD\zBaseGarage\ID191362.xlsm";
                        // The boolean from LoadDocument is only logged. Reading goes on even if
                        // loading failed, and any exception from cell access is caught by the
                        // outer catch, which makes the method return null.
                        bool ok = dsWorkbook.LoadDocument(f, DevExpress.Spreadsheet.DocumentFormat.Xlsm);
                        DevExpress.Spreadsheet.Worksheet worksheet1 = dsWorkbook.Worksheets[0];
                        dsWorkbook.Worksheets.ActiveWorksheet = dsWorkbook.Worksheets[0];
                        AjouteDebug("ADGetDatasFromExcel F2 done=" + ok);
                        int l;
                        string s1 = "";
                        // The loop has no upper bound. It reads from row 2 downward and stops at
                        // the first row whose column G is empty. For example, with G2 and G3
                        // filled and G4 empty, rows 2 and 3 become entries and the loop stops at l
                        // = 4.
                        for (l = 2; ; l++)
                        {
                            s1 = "" + "G" + l;
                            DevExpress.Spreadsheet.Cell c = worksheet1.Cells[s1];
                            string name = c.Value.ToString();
                            // The loop ends only when an empty cell converts to an empty string,
                            // so a blank-looking cell that holds a space does not end it.
                            if (name == "")
                                break;
                            s1 = "" + "H" + l;
                            c = worksheet1.Cells[s1];
                            string rif = c.Value.ToString();
                            // Column G gives the distributor name and column H its reference. The
                            // garage fields come from the other columns of the same row.
                            distributeur dist = new distributeur();
                            dist.name = name;
                            dist.refe = rif;
                            garage gar = new garage();
                            s1 = "" + "C" + l;
                            c = worksheet1.Cells[s1];
                            gar.name = c.Value.ToString();
                            s1 = "" + "A" + l;
                            c = worksheet1.Cells[s1];
                            gar.refe = c.Value.ToString();
                            s1 = "" + "B" + l;
                            c = worksheet1.Cells[s1];
                            gar.type = c.Value.ToString();
                            s1 = "" + "D" + l;
                            c = worksheet1.Cells[s1];
                            gar.adresse = c.Value.ToString();
                            s1 = "" + "F" + l;
                            c = worksheet1.Cells[s1];
                            gar.ville = c.Value.ToString();
                            s1 = "" + "E" + l;
                            c = worksheet1.Cells[s1];
                            gar.cp = c.Value.ToString();
                            s1 = "" + "P" + l;
                            c = worksheet1.Cells[s1];
                            gar.telephone = c.Value.ToString();
                            s1 = "" + "M" + l;
                            c = worksheet1.Cells[s1];
                            // interlocuteur joins columns M, N and O with single spaces. For
                            // example, M="A", N="B", O="C" gives "A B C". If N and O are empty,
                            // the result keeps the trailing spaces, as in "A  ".
                            gar.interlocuteur = c.Value.ToString();
                            s1 = "" + "N" + l;
                            c = worksheet1.Cells[s1];
                            gar.interlocuteur += " " + c.Value.ToString();
                            s1 = "" + "O" + l;
                            c = worksheet1.Cells[s1];
                            gar.interlocuteur += " " + c.Value.ToString();
                            // c still points at column O here, so interlocuteurEmail receives the
                            // same value that was just appended to interlocuteur.
                            gar.interlocuteurEmail = c.Value.ToString();
                            // Column G is read again. animateur therefore equals the distributor
                            // name from the top of the loop.
                            s1 = "" + "G" + l;
                            c = worksheet1.Cells[s1];
                            gar.animateur = c.Value.ToString();
                            if (gar.animateur != "")
                                gar.animateurName = "Animateur:" + gar.animateur;
                            s1 = "" + "I" + l;
                            c = worksheet1.Cells[s1];
                            // animateurName ends up as column I, a space, and column J. For
                            // example, I="A" and J="B" give "A B".
                            gar.animateurName = c.Value.ToString();
                            s1 = "" + "J" + l;
                            c = worksheet1.Cells[s1];
                            gar.animateurName += " " + c.Value.ToString();
                            s1 = "" + "K" + l;
                            c = worksheet1.Cells[s1];
                            gar.animateurEmail = c.Value.ToString();
                            s1 = "" + "L" + l;
                            c = worksheet1.Cells[s1];
                            gar.animateurTelephone = c.Value.ToString();
                            // Column AN is the only cell read beyond column P. Its text goes into
                            // plageOuverture unchanged.
                            s1 = "" + "AN" + l;
                            c = worksheet1.Cells[s1];
                            gar.plageOuverture = c.Value.ToString();
                            // ajouteAListeDistributeur receives a new distributeur and garage for
                            // each row and returns the list that replaces dD.distribs. Keep the
                            // assignment so the returned list is the one that is kept.
                            dD.distribs = ajouteAListeDistributeur(dist, dD.distribs, gar);
                        }
                    }
                if (dD.distribs.Count > 0 || !loadExcel)
                {
                    // The call with 0 must return exactly one schedule level for
                    // headScheduleLevelId. Zero or several results log a message and make the
                    // method return null.
                    List<ScheduleLevels> sllist = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, dD.headScheduleLevelId, 0, "");
                    if (sllist != null && sllist.Count == 1)
                    {
                        AjouteDebug("ADGetDatasFromExcel dD.distribs.Count=" + dD.distribs.Count);
                        dD.slSource = sllist[0];
                        // putArgument is called on the stored source level before the other
                        // lookups. The returned dD carries that level as it is after the call.
                        dD.slSource.putArgument();
                        dD.mil = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, dD.headMediaId, null, "", false, "", false);
                        dD.pll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, dD.headPlaylistId, null, "", false, "", false);
                        // This is the same schedule-level query as above, but with 1 instead of 0.
                        // Its list goes into sll instead of being required to have one entry.
                        dD.sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, dD.headScheduleLevelId, 1, "");
                        dD.userl = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, false, dD.headUserId, 1, "");
                        dD.refUser = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(dD.refUserId);

                        return dD;
                    }
                    else
                        AjouteDebug("ADGetDatasFromExcel dD.slSource=0!");
                }
                else
                    AjouteDebug("ADGetDatasFromExcel dD.distribs.Count=0!");
            }
            catch (Exception exc1)
            {
                AjouteDebug("ADGetDatasFromExcel Exception error1:" + exc1.Message);
            }
            return null;
        }
        /// <summary>
        /// Imports only for the user whose email equals the fixed address; every other caller
        /// returns with nothing done. telrevexParams.var1 is only written to the debug log, and the
        /// workbook read is the fixed path below.
        /// </summary>
        private void ADImportBaseGarages(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                // The guards are ordered so that v and v.telrevexUser are checked for null before
                // their fields are read.
                if (v == null || v.telrevexUser == null) return;
                if (v.userEmail == "") return;
                if (v.telrevexUser.email != "ad@garages.example") return;
                int bgFilesId = telrevexParams.var1;
                AjouteDebug("ADImportBaseGarages id=" + bgFilesId);

                try
                {
                    distribData dD = new distribData();
                    dD.distribs = new List<distributeur>();
                    using (DevExpress.Spreadsheet.Workbook dsWorkbook = new DevExpress.Spreadsheet.Workbook())
                    {
                        DateTime PowerShellDate = new DateTime(1900, 1, 1);
                        AjouteDebug("ADImportBaseGarages F1");
                        configuration config = System.Web.HttpContext.Current.Application["Configuration"] as configuration;
                        string f = @"D:\Medias\videos\OBNOTEC\AD\zBaseGarage\ID191362.xlsm";
                        dsWorkbook.LoadDocument(f, DevExpress.Spreadsheet.DocumentFormat.Xlsm);
                        DevExpress.Spreadsheet.Worksheet worksheet1 = dsWorkbook.Worksheets[0];
                        dsWorkbook.Worksheets.ActiveWorksheet = dsWorkbook.Worksheets[0];
                        AjouteDebug("ADImportBaseGarages F2");
                        int l = 2;
                        string s1 = "";
                        string name;
                        DevExpress.Spreadsheet.Cell c;

                        // The bound l < 5 limits reading to rows 2, 3 and 4, and an empty column G
                        // ends the loop earlier. Only the distributor name/reference and the
                        // garage name/reference are filled.
                        for (; l < 5; l++)
                        {
                            s1 = "" + "G" + l;
                            c = worksheet1.Cells[s1];
                            name = c.Value.ToString();
                            if (name == "")
                                break;
                            s1 = "" + "H" + l;
                            c = worksheet1.Cells[s1];
                            string rif = c.Value.ToString();
                            distributeur dist = new distributeur();
                            dist.name = name;
                            dist.refe = rif;
                            garage gar = new garage();
                            s1 = "" + "C" + l;
                            c = worksheet1.Cells[s1];
                            gar.name = c.Value.ToString();
                            s1 = "" + "A" + l;
                            c = worksheet1.Cells[s1];
                            gar.refe = c.Value.ToString();
                            dD.distribs = ajouteAListeDistributeur(dist, dD.distribs, gar);
                        }
                    }
                    if (dD.distribs.Count > 0)
                    {
                        List<ScheduleLevels> sllist = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, dD.headScheduleLevelId, 0, "");
                        // Processing of the rows happens only when the head schedule-level query
                        // returns exactly one level. Otherwise nothing is imported and the only
                        // trace is the log line.
                        if (sllist != null && sllist.Count == 1)
                        {
                            dD.slSource = sllist[0];
                            dD.slSource.putArgument();
                            dD.mil = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, dD.headMediaId, null, "", false, "", false);
                            dD.pll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, dD.headPlaylistId, null, "", false, "", false);
                            dD.sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, dD.headScheduleLevelId, 1, "");
                            dD.userl = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, false, dD.headUserId, 1, "");
                            dD.refUser = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(dD.refUserId);
                            // ADImportBaseGaragesSeul is called once per distributor index, in
                            // list order, and all calls share the same dD with the lookups made
                            // just above.
                            for (int i = 0; i < dD.distribs.Count; i++)
                            {
                                ADImportBaseGaragesSeul(v, dD, i);
                            }
                        }
                        else
                            AjouteDebug("ADImportBaseGarages dD.slSource=0!");
                    }
                    else
                        AjouteDebug("ADImportBaseGarages dD.distribs.Count=0!");
                }
                catch (Exception exc1)
                {
                    // The inner catch covers workbook reading, lookups and per-distributor
                    // imports. The outer one catches failures in the guard checks, such as a null
                    // telrevexParams.
                    AjouteDebug("ADImportBaseGarages Exception error1:" + exc1.Message);
                }
            }
            catch (Exception exc)
            {
                AjouteDebug("ADImportBaseGarages Exception error:" + exc.Message);
            }
        }

        /// <summary>
        /// Always returns the same telrevexParams object, with command1 set to "OK" or "error".
        /// Three gates must pass before any work: the user's Compteur equals 4215, var1 is
        /// non-zero, and the cloud name contains the expected host string.
        /// </summary>
        private TELREVEXAwesomiumParams gereQuavoNor(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                if (v.telrevexUser == null || v.telrevexUser.Compteur != 4215 || telrevexParams.var1 == 0)
                {
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                string nomCloud = getNomCloud(v);
                AjouteDebug("gereQuavoNor nomCloud=" + nomCloud);
                if (!nomCloud.Contains("prod8.signage.example"))
                {
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                AjouteDebug("gereQuavoNor OK1" + nomCloud);
                // var1 is the media file ID of the workbook to read. A null result, zero rows, or
                // an unresolved head schedule level all end in "error" before anything is created.
                quavoNorDistribData bD = QuavonorGetDatasFromExcel(v, telrevexParams.var1);
                if (bD == null || bD.selas == null || bD.selas.Count == 0 || bD.headScheduleLevel == null)
                {
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                AjouteDebug("gereQuavoNor OK2 count=" + bD.selas.Count);
                // Each row goes through gereSelas in sheet order. gereSelas catches its own
                // exceptions, so a failing row is logged and the loop goes on to the next one.
                for (int i = 0; i < bD.selas.Count; i++)
                {
                    gereSelas(v, bD.selas[i], bD);
                }
                // Publishing runs once, after all rows, and still runs when some rows stopped
                // early inside gereSelas. command1 is "OK" as long as no exception reaches this
                // method.
                publishScheduleSimple(v, bD.headScheduleLevelId);
                telrevexParams.command1 = "OK";
                return telrevexParams;
            }
            catch (Exception exc1)
            {
                AjouteDebug("gereQuavoNor Exception error:" + exc1.Message);
            }
            telrevexParams.command1 = "error";
            return telrevexParams;
        }
        /// <summary>
        /// Builds one branch per row. A selasName level goes under the head media and head playlist
        /// levels, and a "_Quavonor-&lt;selasName&gt;" playlist goes under the second. A selasName
        /// schedule level goes under the head schedule level. laboName children are added under
        /// each of these. The branch ends with an "Ecran-MOB" playlist and the
        /// "Ecran-GFA"/"Ecran-MOB" schedule levels under the lab level. Each step returns early on
        /// a null result.
        /// </summary>
        private void gereSelas(myViewBag v, Selas s, quavoNorDistribData dD)
        {
            try
            {
                //<<<<< Par serie, on s'accroche a l'existant
                MediaItems pil1 = testeOuCreeNiveauMediaOuDatabase(v, dD.headMediaId, 1, s.selasName);
                MediaItems pil2 = testeOuCreeNiveauMediaOuDatabase(v, dD.headPlaylistId, 5, s.selasName);
                testeOuCreePlaylistReturn rp = testeOuCreePlaylist(v, pil2.compteur, "_Quavonor-" + s.selasName);
                if (rp == null)
                {
                    AjouteDebug("gereSelas error3");
                    return;
                }
                AjouteDebug("gereSelas OK0 testeOuCreePlaylistReturn =" + SerializeObject(rp));
                // The playlist XML is written only when rp.filename is non-empty. With an empty
                // filename the series playlist is used as returned, without a save.
                if (rp.filename != "")
                {
                    AjouteDebug("gereSelas save0 " + rp.filename);
                    string xmlStr = rp.xml.saveMyXMLToString(false, false);
                    v.myTELREVEXHelper.saveFile(rp.filename, 0, xmlStr, 1);
                }

                // masterDB is taken from the series playlist. It later becomes the regional entry
                // of the lab's Ecran-MOB playlist, with dD.nationalPlaylistId as the national
                // entry.
                int masterDB = rp.masterDBPi.compteur;
                int defaultGfa = dD.nationalPlaylistId;
                // un scheduleLevel Level contient au moins l'ecran MOB
                ScheduleLevels sl1 = testeOuCreeScheduleLevel(v, dD.headScheduleLevelId, s.selasName, dD.headScheduleLevel);

                if (pil1 == null || pil2 == null || sl1 == null)
                {
                    AjouteDebug("gereSelas error1");
                    return;
                }
                //fin <<<<<
                AjouteDebug("gereSelas OK1");
                //maintenant on ajoute l'ScheduleLevels Level par labo

                MediaItems pil11 = testeOuCreeNiveauMediaOuDatabase(v, pil1.compteur, 1, s.laboName);
                MediaItems pil22 = testeOuCreeNiveauMediaOuDatabase(v, pil2.compteur, 5, s.laboName);
                ScheduleLevels sl11 = testeOuCreeScheduleLevel(v, sl1.compteur, s.laboName, dD.headScheduleLevel);
                if (pil11 == null || pil22 == null || sl11 == null)
                {
                    AjouteDebug("gereSelas error2");
                    return;
                }
                AjouteDebug("gereSelas OK2");

                // rp is reused here. From this point it describes the lab's Ecran-MOB playlist,
                // not the series playlist.
                rp = testeOuCreePlaylist(v, pil22.compteur, "Ecran-MOB");
                if (rp == null)
                {
                    AjouteDebug("gereSelas error3");
                    return;
                }
                AjouteDebug("gereSelas OK3 testeOuCreePlaylistReturn =" + SerializeObject(rp));

                if (rp.filename != "")
                {
                    AjouteDebug("gereSelas save " + rp.filename);
                    // Content rows are added only when a filename came back, and always before the
                    // XML is serialised and saved. Reversing these steps would save the playlist
                    // without the two rows.
                    creePlayListContentForQuavoNor(v, rp.xml, masterDB, "_Quavonor - " + s.selasName, defaultGfa);
                    string xmlStr = rp.xml.saveMyXMLToString(false, false);
                    v.myTELREVEXHelper.saveFile(rp.filename, 0, xmlStr, 1);
                }
                // The Ecran-GFA schedule level is requested only when dD.sll holds at least one
                // level. It is passed that list and dD.ScheduleLevelEcranGFAId.
                if (dD.sll != null && dD.sll.Count > 0)
                {
                    ScheduleLevels sl111 = testeOuCreeScheduleLevel(v, sl11.compteur, "Ecran-GFA", dD.headScheduleLevel, 0, dD.sll, dD.ScheduleLevelEcranGFAId);
                }
                // The Ecran-MOB schedule level is tied to the masterDBPi of the lab's Ecran-MOB
                // playlist, not the series one.
                ScheduleLevels sl111mob = testeOuCreeScheduleLevel(v, sl11.compteur, "Ecran-MOB", dD.headScheduleLevel, 1, null, 0, false, rp.masterDBPi.compteur, 8);

            }
            catch (Exception exc1)
            {
                // Exceptions here are logged under the gereQuavoNor label, so log lines from both
                // methods share that prefix.
                AjouteDebug("gereQuavoNor Exception error:" + exc1.Message);
            }
        }
        /// <summary>
        /// Returns null when the file ID cannot be accessed, the file is missing on disk, or an
        /// exception occurs. Otherwise it returns the rows even if headScheduleLevel stays unset,
        /// and the caller tests that field.
        /// </summary>
        private quavoNorDistribData QuavonorGetDatasFromExcel(myViewBag v, int fileId)
        {
            AjouteDebug("QuavonorGetDatasFromExce");
            try
            {
                string realpath = getFullMediaItemName1(v, fileId, "");
                // Trailing backslashes are removed before the access check and path build. For
                // example, "a\b\" becomes "a\b".
                realpath = realpath.TrimEnd('\\');
                var mi = verifyIfUserCanAccessMedia(v, realpath, 0, true, null, false);
                if (mi == null)
                {
                    AjouteDebug("QuavonorGetDatasFromExcel cannot access:" + fileId);
                    return null;
                }
                // The disk path is mediasDir + "\videos\" + the media path, passed through
                // sanitizeFilename before the existence check and load.
                string name1 = mediasDir + "\\videos\\" + realpath;
                string name = sanitizeFilename(name1);
                AjouteDebug("QuavonorGetDatasFromExcel name=" + name);

                if (!System.IO.File.Exists(name))
                {
                    AjouteDebug("QuavonorGetDatasFromExcel file not found:" + name);
                    return null;
                }
                quavoNorDistribData dD = new quavoNorDistribData();
                dD.selas = new List<Selas>();
                using (DevExpress.Spreadsheet.Workbook dsWorkbook = new DevExpress.Spreadsheet.Workbook())
                {
                    AjouteDebug("QuavonorGetDatasFromExcel F1");
                    bool ok = dsWorkbook.LoadDocument(name, DevExpress.Spreadsheet.DocumentFormat.Xlsm);
                    DevExpress.Spreadsheet.Worksheet worksheet1 = dsWorkbook.Worksheets[0];
                    dsWorkbook.Worksheets.ActiveWorksheet = dsWorkbook.Worksheets[0];
                    AjouteDebug("QuavonorGetDatasFromExcel F2 done=" + ok);
                    int l;
                    string s1 = "";
                    // Rows are read from row 3 onward until column B, after trimming, is empty.
                    // For example, B3="S1" and C3="L1" with B4 holding only spaces give exactly
                    // one Selas, ("S1", "L1").
                    for (l = 3; ; l++)
                    {
                        s1 = "" + "B" + l;
                        DevExpress.Spreadsheet.Cell c = worksheet1.Cells[s1];
                        string selasName = c.Value.ToString().Trim();
                        if (selasName == "")
                            break;
                        Selas s = new Selas();
                        s.selasName = selasName;
                        s1 = "" + "C" + l;
                        c = worksheet1.Cells[s1];
                        s.laboName = c.Value.ToString().Trim();
                        dD.selas.Add(s);
                    }
                }
                List<ScheduleLevels> sllist = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, dD.headScheduleLevelId, 0, "");
                // headScheduleLevel is set, and putArgument applied, only when exactly one level
                // comes back. Otherwise it stays at its initial value, and gereQuavoNor rejects
                // the result if that value is null.
                if (sllist != null && sllist.Count == 1)
                {
                    dD.headScheduleLevel = sllist[0];
                    dD.headScheduleLevel.putArgument();
                }
                // sll receives the full schedule-level list for the company and user. gereSelas
                // uses it when deciding whether to create Ecran-GFA.
                dD.sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsList(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser);
                return dD;

            }
            catch (Exception exc1)
            {
                AjouteDebug("QuavonorGetDatasFromExcel  Exception error1:" + exc1.Message);
            }
            return null;
        }

        /// <summary>
        /// Appends two playlist rows to xml1: first the fixed national playlist, by
        /// nationalSelasPiID and a fixed path, then the regional one, whose path is built from
        /// regionalSelasPiID. Each row sets the first 12 fields and then pads every remaining field
        /// with a blank record, so all field record lists grow by exactly one per row. xml1.fields
        /// must hold at least 12 entries.
        /// </summary>
        private void creePlayListContentForQuavoNor(myViewBag v, myXML xml1, int regionalSelasPiID, string regionalTitle, int nationalSelasPiID)
        {
            // The timestamp uses the fr-FR culture with a day/month/year, 24-hour hour:minute
            // pattern, read from the clock at the moment each row is built.
            CultureInfo culture = new CultureInfo("fr-FR");
            int i = 0;
            myRecord r;

            r = new myRecord();
            r.val = "1";
            xml1.fields[i++].records.Add(r);

            r = new myRecord();
            r.val = "";
            xml1.fields[i++].records.Add(r);

            r = new myRecord();
            r.val = "";
            xml1.fields[i++].records.Add(r);

            r = new myRecord();
            xml1.fields[i++].records.Add(r);

            r = new myRecord();
            r.val = "1";
            xml1.fields[i++].records.Add(r);

            r = new myRecord();
            xml1.fields[i++].records.Add(r);

            r = new myRecord();
            r.val = DateTime.Now.ToString("dd/MM/yyyy HH:mm", culture);
            xml1.fields[i++].records.Add(r);

            r = new myRecord();
            r.val = "Server";
            xml1.fields[i++].records.Add(r);

            r = new myRecord();
            r.val = "true";
            xml1.fields[i++].records.Add(r);

            r = new myRecord();
            r.id = nationalSelasPiID;
            r.val = "TELREVEXCloud:/medias/misc/databases/BELDANIA/Clients/C0020940-QUAVONOR/_Quavonor-National/masterDb.xml";
            xml1.fields[i++].records.Add(r);

            r = new myRecord();
            r.val = "Playlist : _Quavonor-National";
            xml1.fields[i++].records.Add(r);

            r = new myRecord();
            r.val = "10";
            xml1.fields[i++].records.Add(r);

            // This padding keeps every field's record count equal. Without it, later fields would
            // lag behind and their records would no longer line up by row.
            while (i < xml1.fields.Count)
            {
                r = new myRecord();
                xml1.fields[i].records.Add(r);
                i++;
            }


            // i is reset so the second row starts again at field 0 and has the same layout as the
            // first.
            i = 0;
            r = new myRecord();
            r.val = "1";
            xml1.fields[i++].records.Add(r);

            r = new myRecord();
            r.val = "";
            xml1.fields[i++].records.Add(r);

            r = new myRecord();
            r.val = "";
            xml1.fields[i++].records.Add(r);

            r = new myRecord();
            xml1.fields[i++].records.Add(r);

            r = new myRecord();
            r.val = "1";
            xml1.fields[i++].records.Add(r);

            r = new myRecord();
            xml1.fields[i++].records.Add(r);

            r = new myRecord();
            r.val = DateTime.Now.ToString("dd/MM/yyyy HH:mm", culture);
            xml1.fields[i++].records.Add(r);

            r = new myRecord();
            r.val = "Server";
            xml1.fields[i++].records.Add(r);

            r = new myRecord();
            r.val = "true";
            xml1.fields[i++].records.Add(r);

            // The regional path is built from the item's full name with trailing backslashes
            // removed. For example, "X\Y\" gives "TELREVEXCloud:/Medias/misc/databases/X\Y".
            string s = getFullMediaItemName1(v, regionalSelasPiID, "");
            s = s.TrimEnd('\\');
            r = new myRecord();
            r.id = regionalSelasPiID;
            r.val = "TELREVEXCloud:/Medias/misc/databases/" + s;
            xml1.fields[i++].records.Add(r);

            r = new myRecord();
            r.val = "Playlist : " + regionalTitle;
            xml1.fields[i++].records.Add(r);

            r = new myRecord();
            r.val = "10";
            xml1.fields[i++].records.Add(r);

            while (i < xml1.fields.Count)
            {
                r = new myRecord();
                xml1.fields[i].records.Add(r);
                i++;
            }
        }
        /// <summary>
        /// Creates a media item of type 5 named masterDb.xml under levelId, sets its title, and
        /// writes a playlist file derived from the default masterdb template. Returns the item, or
        /// null if creation failed; a missing or empty template still returns the item but writes
        /// no file.
        /// </summary>
        private MediaItems creePlayListForNorvanix(myViewBag v, int levelId, bool modePortrait, string title, int modeSpecial = 0, TELREVEXAwesomiumParams gp = null)
        {
            MediaItems pi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(levelId, 5, 0, v.myTELREVEXHelper.TELREVEX.myCompanyID, "", "masterDb.xml", 0, 0, v.telrevexUser.email);
            if (pi != null)
            {
                pi.title = title;
                v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateModifsMediaItems(pi, v.telrevexUser.Compteur);
                string f = getFullMediaItemName1(v, pi.compteur, "");
                f = f.TrimEnd('\\');
                // The save path is the item's full name, stripped of trailing backslashes and
                // prefixed. For example, "A\B\" becomes "misc\Databases\A\B".
                f = @"misc\Databases\" + f;
                AjouteDebug("createNORVANIXScheduleLevel f=" + f);
                string refmasterFilePath = @"misc\Databases\_default\masterdb.xml";
                string s = v.myTELREVEXHelper.loadFile(refmasterFilePath, 0, true);
                if (s != null && s != "")
                {
                    AjouteDebug("createNORVANIXScheduleLevel A1");
                    myXML xml1 = new myXML();
                    xml1 = xml1.loadMyXMLFromString(s);
                    // When the template cannot be parsed, s still holds the raw template text. The
                    // save below runs anyway, so the unmodified template is written.
                    if (xml1 != null)
                    {
                        AjouteDebug("createNORVANIXScheduleLevel A2");
                        xml1.flag2 = 16;
                        if (modePortrait)
                        {
                            AjouteDebug("createNORVANIXScheduleLevel APortrait");
                            xml1.screenType = 1;
                        }

                        // Only modeSpecial 1 adds a row, a command entry with 13 set fields
                        // followed by padding. Every other value leaves the fields as loaded from
                        // the template.
                        switch (modeSpecial)
                        {
                            case 1:
                                {
                                    int i = 0;
                                    myRecord r;

                                    r = new myRecord();
                                    r.val = "1";
                                    xml1.fields[i++].records.Add(r);

                                    r = new myRecord();
                                    r.val = "";
                                    xml1.fields[i++].records.Add(r);

                                    r = new myRecord();
                                    r.val = "";
                                    xml1.fields[i++].records.Add(r);

                                    r = new myRecord();
                                    xml1.fields[i++].records.Add(r);

                                    r = new myRecord();
                                    r.val = "1";
                                    xml1.fields[i++].records.Add(r);

                                    r = new myRecord();
                                    r.val = "dur:0,stats:0,hidden:1";
                                    xml1.fields[i++].records.Add(r);

                                    r = new myRecord();
                                    CultureInfo culture = new CultureInfo("fr-FR");
                                    r.val = DateTime.Now.ToString("dd/MM/yyyy HH:mm", culture);
                                    xml1.fields[i++].records.Add(r);

                                    r = new myRecord();
                                    r.val = "Server";
                                    xml1.fields[i++].records.Add(r);

                                    r = new myRecord();
                                    r.val = "true";
                                    xml1.fields[i++].records.Add(r);

                                    r = new myRecord();
                                    r.id = 412728;
                                    r.val = "TELREVEXCloud:/medias/commands/Principales/SynchroniseDevices.xml";
                                    xml1.fields[i++].records.Add(r);

                                    r = new myRecord();
                                    r.val = "Command : SynchroniseDevices.xml";
                                    xml1.fields[i++].records.Add(r);

                                    r = new myRecord();
                                    r.val = "0";
                                    xml1.fields[i++].records.Add(r);

                                    r = new myRecord();

                                    // gp.command4 is read here, so gp must be non-null whenever
                                    // modeSpecial is 1, or a NullReferenceException leaves this
                                    // method. The parameters XML is UTF-8 encoded and stored as
                                    // Base64 in the 13th field.
                                    string xmZ = "<TELREVEXAwesomiumParams><command1>" + gp.command4 + "</command1><var1>0</var1><command2>2</command2><var2>0</var2><command3></command3><var3>0</var3><command4></command4><var4>0</var4><command5></command5><var5>0</var5></TELREVEXAwesomiumParams>";
                                    byte[] xmlBytes = Encoding.UTF8.GetBytes(xmZ);
                                    r.val = Convert.ToBase64String(xmlBytes);
                                    xml1.fields[i++].records.Add(r);

                                    AjouteDebug("AddMediasToPlayListOne P2");
                                    while (i < xml1.fields.Count)
                                    {
                                        r = new myRecord();
                                        xml1.fields[i].records.Add(r);
                                        i++;
                                    }
                                }
                                break;
                            default: break;
                        }

                        // The edited XML is serialised back into s, replacing the template text
                        // that would otherwise be saved.
                        s = xml1.saveMyXMLToString(false, false);
                    }
                    v.myTELREVEXHelper.saveFile(f, 0, s, 1);
                }
            }
            return pi;

        }
    }
}
