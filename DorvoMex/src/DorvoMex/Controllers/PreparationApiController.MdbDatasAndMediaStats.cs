/*
 * Maintains rows of a master database stored as column lists in a myXML file, and serves monthly
 * playout statistics for media items and playlists. The three private helpers load the master file
 * by name. They append rows copied from a source database, delete a row that points back to a
 * source record, or promote a row's pending values; then they save the file and call logging or
 * makeThumbnailsForMasterDb. The three HTTP endpoints follow one pattern: resolve the requested
 * level to a media item, check the caller's access to its full path, and pick a month start from
 * param.type. They then either return a precomputed file under mediasDir\StatsPlayout or, for a
 * single media item, compute per-player daily counts from SQL. A master row spans every field at
 * the same index, so each insert or removal touches every field's record list together. The last
 * helper adds the databases linked to a media item to a results header.
 */
namespace DorvoMex.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Text;
    using System.Web;
    using System.Globalization;
    using System.Web.Http;
    using DevExpress.Spreadsheet;
    using DevExpress.XtraRichEdit;
    using DorvoMex.Providers;

    using DorvoMex.Models;
    using DorvoMex;
    using System.Xml.Serialization;

    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Appends nbre rows to master database name, copying them from the last nbre records of
        /// source. Returns the first new id, or 0 when the master cannot be loaded, has fewer
        /// than two fields, or no row could be copied.
        /// </summary>
        private int insertDatasFromTableMDB(myViewBag v, string name, QuaviZo.sources.myXML source, string sourceName, int nbre, bool mustValidate, bool mustCheck)
        {
            // Keeps bits 8 to 11 of webAccessval1 (3840 is 0xF00) and shifts them down, so
            // userLevel runs from 0 to 15; for example 0x0A05 masks to 0x0A00 and divides to 10. A
            // nonzero level forces the structured tvtby value below even when no validation is
            // asked.
            int userLevel = (v.tvtUser.webAccessval1 & 3840) / 256;
            int firstId = 0;
            QuaviZo.sources.myXML m = new QuaviZo.sources.myXML();
            // loadMyXML returns the loaded object, which replaces the empty instance; a null
            // result is handled like a missing master.
            m = m.loadMyXML(name);
            // Field 0 holds the row ids and at least one data field must follow; otherwise nothing
            // is written and 0 signals failure.
            if (m == null || m.fields == null || m.fields.Count < 2)
            {
                AjouteDebug("insertDatasFromTableMDB return false!");
                return 0;
            }
            int idMax = 0;
            // New ids continue from the largest id present: with ids 3, 7 and 5 the loop ends with
            // idMax 7 and the increment gives 8. Ids that do not parse count as 0 and never raise
            // the maximum.
            for (int i = 0; i < m.fields[0].records.Count; i++)
            {
                int id1 = 0;
                try { id1 = int.Parse(m.fields[0].records[i].val); }
                catch { }
                if (idMax < id1) idMax = id1;
            }
            idMax++;
            int lastId = 0;
            // var1 holds the next id saved by the previous insert, so ids of rows deleted since
            // then are not handed out again; with var1 "12" and idMax 8, numbering starts at 12. A
            // missing or unparsable var1 leaves lastId at 0 and has no effect.
            try { lastId = int.Parse(m.var1); }
            catch { }
            if (lastId > idMax)
            {
                idMax = lastId;
            }
            // firstId is both the result and the marker the catch block uses to tell whether any
            // row was completed.
            firstId = idMax;
            AjouteDebug("insertDatasFromTableMDB idMax=" + idMax);
            // Copies start at the last nbre source rows: with 10 source rows and nbre 3,
            // sourceIndex starts at 7 and reads rows 7, 8 and 9. When source holds fewer rows than
            // nbre the index stays at the row count, so a read of source at that index throws and
            // is handled by the catch below.
            int sourceIndex = source.fields[0].records.Count;
            if (sourceIndex >= nbre) sourceIndex -= nbre;
            // Timestamps use the fr-FR culture with the fixed pattern dd/MM/yyyy HH:mm.
            CultureInfo culture = new CultureInfo("fr-FR");
            int rowCount = m.fields[0].records.Count;
            try
            {
                for (int i = 0; i < nbre; i++)
                {
                    // rowCount is refreshed before each row is started, so a rollback in the catch
                    // strips only the partly built row and keeps rows finished in earlier
                    // iterations.
                    rowCount = m.fields[0].records.Count;
                    QuaviZo.sources.myRecord r = new QuaviZo.sources.myRecord();
                    r.val = idMax.ToString();
                    // A row is one record appended to every field's list at the same index; field
                    // 0 gets the new id.
                    m.fields[0].records.Add(r);
                    for (int j = 1; j < m.fields.Count; j++)
                    {
                        string fieldName = m.fields[j].name;
                        r = new QuaviZo.sources.myRecord();
                        // Reserved field names get generated values; every other field goes
                        // through the source lookup in the final branch.
                        if (fieldName == "tvtdb")
                        {
                            // Stores the source database's file name without its extension;
                            // deleteDatasFromTableMDB later compares this text against field 1.
                            r.val = Path.GetFileNameWithoutExtension(sourceName);
                        }
                        else if (fieldName == "tvtid")
                        {
                            // Stores the source row's own id from source field 0;
                            // deleteDatasFromTableMDB later parses field 2 and compares it as an
                            // integer.
                            r.val = source.fields[0].records[sourceIndex].val;
                        }
                        else if (fieldName == "tvtpreview")
                        {
                            r.val = source.previewDesign;
                        }
                        else if (fieldName == "tvtlast")
                        {
                            r.val = DateTime.Now.ToString("dd/MM/yyyy HH:mm", culture);
                        }
                        else if (fieldName == "tvtby")
                        {
                            // A plain user name is used only when no validation is required and
                            // the user level is 0; otherwise the author data is wrapped in a
                            // recordValidation.
                            if (mustValidate || userLevel != 0)
                            {
                                recordValidation rv = new recordValidation();
                                rv.tvtbyLevel = userLevel;
                                rv.mustValidateNewRecord = mustValidate ? 1 : 0;
                                rv.tvtby = v.tvtUser.Name;
                                rv.tvtbyEmail = v.tvtUser.email;
                                rv.tvtbyDate = DateTime.Now.ToString("dd/MM/yyyy HH:mm", culture);
                                // The recordValidation is serialized to XML, encoded as UTF-8 and
                                // then base64, and stored as a data URI; the same base64 string is
                                // passed to the validation entry, so both carry identical content.
                                string b64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(SerializeObject(rv)));
                                r.val = "data:application/xml;base64," + b64;
                                if (mustValidate)
                                {
                                    // Registers the new row id for validation; if the row later
                                    // fails, the catch removes the entry for that same id.
                                    databaseValidationInsert(v, name, idMax, 1, b64);
                                }
                            }
                            else
                            {
                                r.val = v.tvtUser.Name;
                            }
                        }
                        else if (fieldName == "validate")
                        {
                            // Stored as the text "true" or "false", not as a boolean value.
                            r.val = mustCheck ? "true" : "false";
                        }
                        else
                        {
                            string val = "";
                            int valId = 0;
                            // A source column is copied only when its name equals fieldName and is
                            // titre; every other ordinary field is written as an empty string with
                            // id 0.
                            for (int k = 0; k < source.fields.Count; k++)
                            {
                                if (source.fields[k].name == fieldName && source.fields[k].name == "titre")
                                {
                                    AjouteDebug("insertDatasFromTableMDB field=" + source.fields[k].name + "=" + source.fields[k].records[sourceIndex].val);
                                    // Literal \par sequences are stripped from the copied text,
                                    // and the source record's id is kept on the new record.
                                    val = source.fields[k].records[sourceIndex].val.Replace("\\par", "");
                                    valId = source.fields[k].records[sourceIndex].id;
                                    break;
                                }
                            }
                            r.val = val;
                            r.id = valId;
                        }
                        m.fields[j].records.Add(r);
                    }
                    // Both counters advance only after a row is complete, so at any failure idMax
                    // is the id of the row being built.
                    sourceIndex++;
                    idMax++;
                }
            }
            catch (Exception e)
            {
                AjouteDebug("insertDatasFromTableMDB Exception=" + e.Message);
                // Trims every field back to rowCount so all fields again hold the same number of
                // records.
                for (int j = 0; j < m.fields.Count; j++)
                {
                    if (m.fields[j].records.Count > rowCount)
                        m.fields[j].records.RemoveRange(rowCount, m.fields[j].records.Count - rowCount);
                }
                if (mustValidate)
                {
                    // Drops the validation entry registered for the failed row id; any error while
                    // doing so is ignored.
                    try { databaseValidationRemove(v, name, idMax); }
                    catch { }
                }
                // If the first row failed, nothing was added and 0 is returned without saving.
                // Otherwise the completed rows are saved: with firstId 8 and a failure on the
                // third row, rows 8 and 9 are kept and var1 becomes 10.
                if (idMax == firstId)
                {
                    return 0;
                }
            }
            creeTousDirectory(name);
            // var1 records the next free id for the following insert; after a full run it equals
            // firstId plus nbre.
            m.var1 = idMax.ToString();
            m.saveMyXML(name, false, false);
            // A save error is only logged; the method still rebuilds thumbnails and returns
            // firstId.
            if (m.error != "")
            {
                AjouteDebug("!!!! saveMyXMLP19 for name=" + name + " Error=" + m.error);
            }
            int masterId = 0;
            // var4 and var5 are parsed into a master id and a counter; the counter update is sent
            // only when the master id parses to a nonzero value and mustCheck is set.
            if (m.var4 != null && m.var4 != "")
            {
                try { masterId = int.Parse(m.var4); }
                catch { }
            }
            if (masterId != 0)
            {
                int counter = 0;
                try { counter = int.Parse(m.var5); }
                catch { }
                if (mustCheck)
                {
                    sendCommandEveryWhereMasterDbUpdateCounters(v, masterId, counter, firstId);
                }
            }
            // Thumbnails are rebuilt from the in-memory m after it has been saved.
            makeThumbnailsForMasterDb(v, m, name);
            return firstId;
        }

        /// <summary>
        /// Removes the first master row whose field 1 equals the source file name without extension
        /// and whose field 2 parses to id, together with its validation entry, then saves, logs and
        /// rebuilds thumbnails. Returns false only when the master cannot be loaded or has no rows;
        /// otherwise returns true, including when no row matches or an exception is logged.
        /// </summary>
        private bool deleteDatasFromTableMDB(myViewBag v, string name, string origName, int id, string sourceName)
        {
            try
            {
                sourceName = Path.GetFileNameWithoutExtension(sourceName);
                QuaviZo.sources.myXML m = new QuaviZo.sources.myXML();
                m = m.loadMyXML(name);
                // Fields 1 and 2 are then read by position; if the master has only two fields,
                // reading field 2 throws, the exception is logged and true is still returned.
                if (m == null || m.fields == null || m.fields.Count < 2 || m.fields[0].records == null ||
                    m.fields[0].records.Count == 0)
                {
                    return false;
                }
                bool found = true;
                for (int i = 0; (i < m.fields[0].records.Count) && found; i++)
                {
                    // Field 1 is expected to hold the database name written for tvtdb, and field 2
                    // the source id written for tvtid; a field 2 value that does not parse counts
                    // as 0.
                    if (m.fields[1].records[i].val == sourceName)
                    {
                        int id1 = 0;
                        try { id1 = int.Parse(m.fields[2].records[i].val); }
                        catch { }
                        if (id == id1)
                        {
                            try
                            {
                                // The validation entry is keyed by the master row's own id from
                                // field 0, not by the source id; a parse or removal failure is
                                // logged and the row is still deleted.
                                int id2 = int.Parse(m.fields[0].records[i].val);
                                databaseValidationRemove(v, name, id2);
                            }
                            catch (Exception e) { AjouteDebug("deleteDatasFromTableMDB Exception1=" + e.Message); }
                            for (int j = 0; j < m.fields.Count; j++)
                            {
                                // RemoveAt on every field at the same index keeps the columns
                                // aligned.
                                m.fields[j].records.RemoveAt(i);
                            }
                            found = false;
                            // Only the first match is removed; clearing found and breaking both
                            // end the loop.
                            break;
                        }
                    }
                }
                // The file is saved and the log written even when no row matched; the logged count
                // is then the unchanged row count.
                creeTousDirectory(name);
                m.saveMyXML(name, false, false);
                saveLogForMDB(v, m, name, origName, "deleteDatasFromTableMDB count=" + m.fields[0].records.Count + " id=" + id,
                    v.tvtUser, "");
                if (m.error != "")
                {
                    AjouteDebug("!!!! saveMyXMLP18 for name=" + name + " Error=" + m.error);
                }
                makeThumbnailsForMasterDb(v, m, name);
            }
            catch (Exception e)
            {
                AjouteDebug("deleteDatasFromTableMDB Exception=" + e.Message);
            }
            return true;
        }

        /// <summary>
        /// Finds the master row whose field 0 id equals sourceId and, in each data field flagged
        /// with mfl, promotes the pending mval, mvign and mid into val, vign and id. iForMDB
        /// appears only in the debug and log text. Returns false when the master cannot be loaded
        /// or is empty, and true otherwise.
        /// </summary>
        private bool updateOriginalDatabaseFromMDB(myViewBag v, string name, string origName,
            QuaviZo.sources.myXML source, string sourceName, int sourceId, int iForMDB)
        {
            try
            {
                QuaviZo.sources.myXML m = new QuaviZo.sources.myXML();
                m = m.loadMyXML(name);
                if (m == null || m.fields == null || m.fields.Count < 2 || m.fields[0].records == null ||
                    m.fields[0].records.Count == 0)
                {
                    return false;
                }

                sourceName = Path.GetFileNameWithoutExtension(sourceName);
                AjouteDebug("updateOriginalDatabaseFromMDB name=" + name + " sourceName=" + sourceName +
                    " sourceId=" + sourceId + " idForMDB=" + iForMDB);
                bool found = true;
                // Ids that fail to parse become 0, so a sourceId of 0 matches the first such row.
                for (int i = 0; (i < m.fields[0].records.Count) && found; i++)
                {
                    int id1 = 0;
                    try { id1 = int.Parse(m.fields[0].records[i].val); }
                    catch { }
                    if (sourceId == id1)
                    {
                        AjouteDebug("updateOriginalDatabaseFromMDB found id=" + id1);
                        for (int j = 1; j < m.fields.Count; j++)
                        {
                            // The body does not depend on z. The first pass promotes the pending
                            // values and clears mfl, so later passes find nothing to do. When
                            // source has no fields, the body never runs and nothing is promoted.
                            for (int z = 0; z < source.fields.Count; z++)
                            {
                                if (m.fields[j].records[i].mfl)
                                {
                                    AjouteDebug("updateOriginalDatabaseFromMDB found!!");
                                    m.fields[j].records[i].val = m.fields[j].records[i].mval;
                                    m.fields[j].records[i].vign = m.fields[j].records[i].mvign;
                                    m.fields[j].records[i].id = m.fields[j].records[i].mid;
                                    // Clearing mfl marks the pending value as applied, so a later
                                    // call does not promote it again.
                                    m.fields[j].records[i].mfl = false;
                                }
                            }
                        }
                        found = false;
                        break;
                    }
                }
                // Saved and logged even when no row matched sourceId.
                creeTousDirectory(name);
                m.saveMyXML(name, false, false);
                saveLogForMDB(v, m, name, origName, "updateOriginalDatabaseFromMDB count=" + m.fields[0].records.Count +
                    " sourceId=" + sourceId + " iForMDB=" + iForMDB, v.tvtUser, "");
                if (m.error != "")
                {
                    AjouteDebug("!!!! saveMyXMLP17 for name=" + name + " Error=" + m.error);
                }
            }
            catch (Exception e)
            {
                AjouteDebug("updateOriginalDatabaseFromMDB Exception=" + e.Message);
            }
            return true;
        }

        //1ere étape, 2eme median export en XLSX
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpPost]
        public string getExcelStatsMediasDir(askMediaStats param)
        {
            // Returns a URL to the monthly XLSX statistics of a media or playlist directory. It
            // returns an empty string when the caller is unknown or lacks access, when the level
            // is not a directory, or when the file does not exist.
            int level = param.level;
            AjouteDebug("getExcelStatsMediasDir level=" + level);
            CultureInfo culture = new CultureInfo("fr-FR");
            // The three checks reject a request with no view bag, no user email or no tvtUser
            // before any lookup is made.
            myViewBag v = getViewBag(true);
            if (v == null)
            {
                return "";
            }
            if (v.userEmail == "")
            {
                return "";
            }
            if (v.tvtUser == null)
            {
                return "";
            }
            //id doit correspondre à un fichier MDB normal ou maître
            QuaviZo.sources.MediaItems mi = v.myTVTHelper.TVT.
                tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, level);
            // Types 1 and 5 are both accepted here, while the two statistics endpoints below each
            // accept only one of them.
            if (mi == null || (mi.type != 1 && mi.type != 5))
            {
                AjouteDebug("getExcelStatsMediasDir not a media level or database level! id=" + level);
                return "";
            }
            mi.putArgument();
            // The access check compares the full item path with its trailing backslash removed.
            string item = getFullMediaItemName1(v, level, "");
            item = item.TrimEnd('\\');
            int dbType = 0;
            // Type 5 items are checked with database type 5, and all other items with 0.
            if (mi.type == 5)
                dbType = 5;
            if (verifyIfUserCanAccessMedia(v, item, dbType, true, null, true) == null)
            {
                AjouteDebug("getExcelStatsMediasDir cannot access this level! level=" + level);
                return "";
            }
            // Only directories (dirType 1) are served; any other item returns an empty string.
            if (mi.dirType != 1) { return ""; }
            DateTime dtS=new DateTime();
            // Every branch yields midnight on the first day of a month: type 1 gives the previous
            // month, type 2 the month of param.dtStart, and any other value the current month. In
            // January, AddMonths(-1) moves back to December of the previous year.
            switch (param.type)
            {
                case 1:
                    //search for last month
                    dtS = System.DateTime.Now;
                    dtS = new DateTime(dtS.Year, dtS.Month, 1);
                    dtS = dtS.AddMonths(-1);
                    break;
                case 2:
                    //user date
                    dtS= param.dtStart;
                    dtS = new DateTime(dtS.Year, dtS.Month, 1);
                    break;
                default:
                    //search for current month
                    dtS = System.DateTime.Now;
                    dtS = new DateTime(dtS.Year, dtS.Month, 1);
                    break;

            }
            // The name joins the item's compteur and the month as yyyy_MM; compteur 42 in month 3
            // gives ID_42_ followed by the year and _03.xlsx under StatsPlayout\Final.
            string filename = mediasDir + "\\StatsPlayout\\Final\\ID_" + mi.compteur + "_" + dtS.ToString("yyyy_MM", culture) + ".xlsx";
            AjouteDebug("getExcelStatsMediasDir test if " + filename + " exists");

            if (System.IO.File.Exists(filename))
            {
                // The copy is written under mediasDir followed directly by bis, with no separator,
                // and the returned URL is built the same way from mediasURL, so the two paths must
                // stay in step. An existing copy is overwritten.
                string destFilename = mediasDir + "bis\\ID_" + mi.compteur + "_" + dtS.ToString("yyyy_MM", culture) + ".xlsx";
                AjouteDebug("getExcelStatsMediasDir destFilename=" + destFilename);
                creeTousDirectory(destFilename);
                System.IO.File.Copy(filename, destFilename, true);
                destFilename = mediasURL + "bis/ID_" + mi.compteur + "_" + dtS.ToString("yyyy_MM", culture) + ".xlsx";
                AjouteDebug("getExcelStatsMediasDir url=" + destFilename);
                return destFilename;
            }
            else
            {
                return "";
            }
        }

        //2eme étape
        [System.Web.Http.Authorize]
        [CompressFilter]
        [System.Web.Http.HttpPost]
        public QuaviZo.sources.MediaStatsResults getStatsMediasDir(askMediaStats param)
        {
            // Returns monthly playout statistics for a media level of type 1. A directory returns
            // a precomputed XML result for the chosen month; a single file is computed from SQL
            // per player and per day. null means the caller, level, access or data was rejected,
            // or an exception occurred.
            int level = param.level;
            AjouteDebug("getStatsMediasDir level=" + level);
            CultureInfo culture = new CultureInfo("fr-FR");
            myViewBag v = getViewBag(true);
            if (v == null)
            {
                return null;
            }
            if (v.userEmail == "")
            {
                return null;
            }
            if (v.tvtUser == null)
            {
                return null;
            }
            string buf = "";
            string newLine = "\r\n";

            //id doit correspondre à un fichier de media normal
            QuaviZo.sources.MediaItems mi = v.myTVTHelper.TVT.
                tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, level);
            // Unlike the XLSX endpoint, playlists (type 5) are rejected here.
            if (mi == null || mi.type !=1)
            {
                AjouteDebug("getStatsMediasDir not a media level! id=" + level);
                return null;
            }
            mi.putArgument();
            string item = getFullMediaItemName1(v, level, "");
            item = item.TrimEnd('\\');
            if (verifyIfUserCanAccessMedia(v, item, 0, true, null, true) == null)
            {
                AjouteDebug("getStatsMediasDir cannot access this level! level=" + level);
                return null;
            }
            if (mi.dirType == 1)
            {
                DateTime dtS;
                switch (param.type)
                {
                    case 1:
                        //search for last month
                        dtS = System.DateTime.Now;
                        dtS = new DateTime(dtS.Year, dtS.Month, 1);
                        dtS=dtS.AddMonths(-1);
                        break;
                    case 2:
                        //user date
                        dtS = param.dtStart;
                        dtS = new DateTime(dtS.Year, dtS.Month, 1);
                        break;
                    default:
                        //search for current month
                        dtS = System.DateTime.Now;
                        dtS = new DateTime(dtS.Year, dtS.Month, 1);
                        break;

                }
                // Same ID_<compteur>_yyyy_MM naming as the XLSX file, but with the .xml extension.
                string filename = mediasDir + "\\StatsPlayout\\Final\\ID_" + mi.compteur + "_" + dtS.ToString("yyyy_MM", culture) + ".xml";
                AjouteDebug("getStatsMediasDir test if " + filename + " exists");

                if (System.IO.File.Exists(filename))
                {
                    AjouteDebug("getStatsMediasDir yes");
                    // The whole file is read as text into the reused filename variable and
                    // deserialized into MediaStatsResults by DeserializeObjectString.
                    System.IO.StreamReader sr = new System.IO.StreamReader(filename);
                    filename = sr.ReadToEnd();
                    sr.Close();
                    QuaviZo.sources.MediaStatsResults msrY = new QuaviZo.sources.MediaStatsResults();
                    msrY = (QuaviZo.sources.MediaStatsResults)v.myTVTHelper.DeserializeObjectString(filename, msrY);
                    return msrY;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // A missing or empty computer list from connectToEveryWhere ends the request with
                // null before any statistics are read.
                List<TVToolsResponseComputersEVW> lPC = v.myTVTHelper.connectToEveryWhere();
                if (lPC == null || lPC.Count == 0)
                {
                    AjouteDebug("getStatsMediasDir cannot get computers!");
                    return null;
                }
                AjouteDebug("getStatsMediasDir listeComputers.Count=" + lPC.Count);
                try
                {
                    QuaviZo.sources.conditionStats stat = new QuaviZo.sources.conditionStats();
                    stat.type = 3;  //date sd and ed
                    // For types 0 and 1, putConditions sets the dates. Any other type uses
                    // param.dtStart and param.dtEnd, and nbreJour counts whole days between them,
                    // e.g. 7 for a start on the 1st and an end on the 8th.
                    if (param.type == 0 || param.type == 1)
                    {
                        stat.type1 = param.type;
                        stat.putConditions();
                    }
                    else
                    {
                        stat.type1 = 2;
                        stat.startDate = param.dtStart;
                        stat.endDate = param.dtEnd;
                        TimeSpan t1 = stat.endDate.Subtract(stat.startDate);
                        stat.nbreJour = (int)t1.TotalDays;
                    }

                    AjouteDebug("getStatsMediasDir stat=" + SerializeObject(stat));
                    string erreur = v.myTVTHelper.getStatsText(stat, newLine);
                    buf = buf + erreur;
                    buf = buf + "Du " + stat.startDate.ToString("yyyy-MM-dd", culture) + " au " +
                        stat.endDate.ToString("yyyy-MM-dd", culture) + "</h6>";
                    buf = buf + newLine;

                    DateTime d, daystart, dayend;
                    daystart = stat.startDate;
                    dayend = stat.endDate;
                    // The end date is exclusive: one day is taken off, so an end on the 8th makes
                    // the 7th the last counted day.
                    dayend = dayend.AddDays(-1);
                    d = daystart;
                    List<QuaviZo.sources.statsMediaDiff> lsmd = new List<QuaviZo.sources.statsMediaDiff>();

                    List<statsDiffs> sd1 = null;
                    AjouteDebug("getStatsMediasDir P1");
                    List<QuaviZo.sources.MediaItems> ml;
                    // In this branch dirType is not 1, so the list holds just the requested item.
                    if (mi.dirType == 1)
                    { 
                        ml = v.myTVTHelper.getAllChildMedias(mi, null);
                    }
                    else
                    {
                        ml = new List<QuaviZo.sources.MediaItems>();
                        ml.Add(mi);
                    }
                    if (ml == null)
                    {
                        AjouteDebug("getStatsMediasDir ml=null!!");
                    }
                    else if (ml != null)
                    {
                        ml.Sort();  //v7.1.4r5 obligatoire car sort sur les chemins, sinon fichier avant dossier
                        AjouteDebug("getStatsMediasDir ml.Count=" + ml.Count);
                        for (int j = 0; j < ml.Count; j++)
                        {
                            AjouteDebug("getStatsMediasDir count=" + j);
                            bool found = true;
                            //1ere condition sur la plge horaire
                            if (ml[j].condSEI != "")
                            {
                                // condSEI is read as arguments in the fixed order st:, et:, sd:,
                                // ed:; index moves past each prefix that is present, so absent
                                // ones are skipped. Only sd: and ed: affect the result, as date
                                // limits in d/M/yyyy form.
                                int nb1 = v.myTVTHelper.getNumberOfArgument(ml[j].condSEI);
                                if (nb1 > 0)
                                {
                                    DateTime sd, ed;
                                    int index = 0;
                                    string s1 = v.myTVTHelper.getSubArgument(ml[j].condSEI, index, nb1);
                                    // A prefix is recognised only when the argument is longer than
                                    // its three prefix characters.
                                    if (s1.Length > 3)
                                    {
                                        string s = s1.Substring(0, 3);
                                        if (s == "st:")
                                        {
                                            index++;
                                        }
                                    }
                                    s1 = v.myTVTHelper.getSubArgument(ml[j].condSEI, index, nb1);
                                    if (s1.Length > 3)
                                    {
                                        string s = s1.Substring(0, 3);
                                        if (s == "et:")
                                        {
                                            index++;
                                        }
                                    }
                                    s1 = v.myTVTHelper.getSubArgument(ml[j].condSEI, index, nb1);
                                    if (s1.Length > 3)
                                    {
                                        string s = s1.Substring(0, 3);
                                        if (s == "sd:")
                                        {
                                            string ts = s1.Substring(3);
                                            // An item whose start date falls after the last
                                            // counted day is excluded. A date that does not match
                                            // d/M/yyyy throws, and the whole request returns null
                                            // through the catch.
                                            sd = DateTime.ParseExact(ts, @"d\/M\/yyyy", culture);
                                            if (sd > dayend)
                                            {
                                                found = false;
                                            }
                                            index++;
                                        }
                                    }
                                    s1 = v.myTVTHelper.getSubArgument(ml[j].condSEI, index, nb1);
                                    if (s1.Length > 3)
                                    {
                                        string s = s1.Substring(0, 3);
                                        if (s == "ed:")
                                        {
                                            string ts = s1.Substring(3);
                                            ed = DateTime.ParseExact(ts, @"d\/M\/yyyy", culture);
                                            // An item whose end date falls before the first
                                            // counted day is excluded, so only items whose window
                                            // overlaps the period remain.
                                            if (ed < daystart)
                                            {
                                                found = false;
                                            }
                                            index++;
                                        }
                                    }
                                }
                            }
                            if (found)
                            {
                                string erreur1 = "";
                                // A first query over the whole period, with 0 and 0 as its player
                                // and third arguments, supplies the rows whose diffId values
                                // identify the players; a null result excludes the item.
                                sd1 = v.myTVTHelper.getStatsDiffsSQL(ml[j].compteur, 0, 0, daystart, dayend, ref erreur1);
                                if (sd1 == null)
                                {
                                    found = false;
                                }
                            }
                            if (found)
                            {
                                QuaviZo.sources.MediaItems mi1 = ml[j];
                                QuaviZo.sources.statsMediaDiff smd = new QuaviZo.sources.statsMediaDiff();
                                // title takes precedence over name when it is not empty.
                                smd.name = mi1.name; if (mi1.title != "") smd.name = mi1.title;
                                smd.id = mi1.compteur;
                                // Each distinct diffId is treated as one player. lm is taken now
                                // because sd1 is overwritten by the per-day queries below.
                                List<int> lm = sd1.Select(o => o.diffId).Distinct().ToList();
                                if (lm == null)
                                {
                                    AjouteDebug("getStatsMediasDir2 result is null!");
                                }
                                else
                                {
                                    for (int i = 0; i < lm.Count; i++)
                                    {
                                        string erreur2 = "";
                                        string playerName = "";
                                        bool add = false;
                                        TVToolsResponseComputersEVW tc = v.myTVTHelper.getPlayerPCSQL(lm[i], ref erreur2);
                                        // A player not found by getPlayerPCSQL is still counted,
                                        // named ID_ followed by its id; found players whose names
                                        // start with an underscore are never counted.
                                        if (tc != null)
                                        {
                                            tc.metArgument();
                                            playerName = tc.PCName;
                                            if (playerName.StartsWith("_"))   //players virtuels
                                            {
                                            }
                                            else
                                            {
                                                // Bit 12 of bufVX[11] chooses the mode. When it is
                                                // clear, a player is added only if the 2 bit of
                                                // doNotSendAlarm is clear and its type is not 6.
                                                // When it is set, only players with that bit set and
                                                // a type other than 6 are left out, so type 6
                                                // players are included.
                                                bool showExclusion = v.myTVTHelper.getBitFromValue(
                                                    v.myTVTHelper.mySingletonForTVT.TVT.tvt.tvto.bufVX[11], 12);
                                                if (!showExclusion)
                                                {
                                                    //choix montre
                                                    if ((tc.doNotSendAlarm & 2) == 0 && tc.type != 6)
                                                    {
                                                        add = true;
                                                    }
                                                }
                                                else
                                                {
                                                    //choix ne montre pas
                                                    if ((tc.doNotSendAlarm & 2) != 0 && tc.type != 6)
                                                    {

                                                    }
                                                    else
                                                    {
                                                        add = true;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            playerName = "ID_" + lm[i];
                                            add = true;
                                        }
                                        if (add)
                                        {

                                            QuaviZo.sources.statsMediaDiffComputer smdc = new QuaviZo.sources.statsMediaDiffComputer();
                                            smdc.name = playerName;
                                            smdc.id = lm[i];
                                            // d restarts at daystart for each player.
                                            d = daystart;
                                            int count = 0;
                                            // One slot per day from daystart to dayend, capped at
                                            // 32; a longer period stops after 32 days, and count
                                            // records how many slots were walked.
                                            while (d <= dayend && count < 32)
                                            {
                                                DateTime d2 = d.AddDays(1);
                                                erreur2 = "";
                                                // Queries a single day, d to d, for this item and
                                                // this player, with 1 as the third argument.
                                                sd1 = v.myTVTHelper.getStatsDiffsSQL(ml[j].compteur, lm[i], 1, d, d, ref erreur2);
                                                if (sd1 != null && sd1.Count > 0)
                                                {
                                                    int sn = 0;
                                                    // Each row counts as 1 unless its mdbType is
                                                    // nonzero, in which case mdbType is added: rows with
                                                    // mdbType 0, 3 and 0 give 5.
                                                    for (int k = 0; k < sd1.Count; k++)
                                                    {
                                                        if (sd1[k].mdbType != 0)
                                                        {
                                                            sn += sd1[k].mdbType;
                                                        }
                                                        else
                                                            sn++;
                                                    }
                                                    // Days without rows leave their slot untouched and
                                                    // add nothing to the totals.
                                                    smdc.total[count] = sn;
                                                    smdc.totalDuTotal += sn;
                                                }
                                                d = d2;
                                                count++;
                                            }

                                            smdc.count = count;
                                            smd.items.Add(smdc);
                                            // totalGeneral sums the totals of every player added
                                            // for this item.
                                            smd.totalGeneral += smdc.totalDuTotal;
                                        }
                                    }
                                    // An item is listed even when none of its players was added.
                                    lsmd.Add(smd);
                                }
                            }
                        }
                        AjouteDebug("getStatsMediasDir P2");
                        // The result echoes the request's level, type and dates alongside the list
                        // of items.
                        QuaviZo.sources.MediaStatsResults msr = new QuaviZo.sources.MediaStatsResults();
                        msr.level = param.level;
                        msr.type = param.type;
                        msr.dtStart = param.dtStart;
                        msr.dtEnd = param.dtEnd;
                        msr.smdl=lsmd;
                        return msr;
                    }
                }
                catch (Exception e)
                {
                    // Any exception, including a bad date in condSEI, ends in null.
                    buf = buf + newLine;
                    AjouteDebug("getStatsMediasDir exception error=" + e.Message.ToString());
                }
            }
            AjouteDebug("getStatsMediasDir FIN");
            return null;
        }

        //2eme étape
        [System.Web.Http.Authorize]
        [CompressFilter]
        [System.Web.Http.HttpPost]
        public QuaviZo.sources.PlaylistHistory getStatsPlaylist(askMediaStats param)
        {
            // Returns the monthly history of a single playlist file (type 5), read from
            // StatsPlayout\Playlists. Returns null when the caller, level, access or file is
            // missing; directories are rejected.
            int level = param.level;
            AjouteDebug("getStatsMediasDir level=" + level);
            CultureInfo culture = new CultureInfo("fr-FR");
            myViewBag v = getViewBag(true);
            if (v == null)
            {
                return null;
            }
            if (v.userEmail == "")
            {
                return null;
            }
            if (v.tvtUser == null)
            {
                return null;
            }

            //id doit correspondre à un fichier de playlist normal
            QuaviZo.sources.MediaItems mi = v.myTVTHelper.TVT.
                tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, level);
            if (mi == null || mi.type != 5)
            {
                AjouteDebug("getStatsPlaylist not a playlist id=" + level);
                return null;
            }
            if (mi.dirType == 1)
            {
                AjouteDebug("getStatsPlaylist must be a file not a directory id=" + level);
                return null;
            }
            mi.putArgument();
            string item = getFullMediaItemName1(v, level, "");
            item = item.TrimEnd('\\');
            if (verifyIfUserCanAccessMedia(v, item, 5, true, null, true) == null)
            {
                AjouteDebug("getStatsPlaylist cannot access this level! level=" + level);
                return null;
            }

            {
                // Month choice matches the other endpoints; the history is only read from its
                // file, never computed here.
                DateTime dtS;
                switch (param.type)
                {
                    case 1:
                        //search for last month
                        dtS = System.DateTime.Now;
                        dtS = new DateTime(dtS.Year, dtS.Month, 1);
                        dtS = dtS.AddMonths(-1);
                        break;
                    case 2:
                        //user date
                        dtS = param.dtStart;
                        dtS = new DateTime(dtS.Year, dtS.Month, 1);
                        break;
                    default:
                        //search for current month
                        dtS = System.DateTime.Now;
                        dtS = new DateTime(dtS.Year, dtS.Month, 1);
                        break;
                }
                string filename = mediasDir + "\\StatsPlayout\\Playlists\\ID_" + mi.compteur + "_" + dtS.ToString("yyyy_MM", culture) + ".xml";
                AjouteDebug("getStatsPlaylist test if " + filename + " exists");

                if (System.IO.File.Exists(filename))
                {
                    AjouteDebug("getStatsPlaylist yes");
                    System.IO.StreamReader sr = new System.IO.StreamReader(filename);
                    filename = sr.ReadToEnd();
                    sr.Close();
                    QuaviZo.sources.PlaylistHistory plhY = new QuaviZo.sources.PlaylistHistory();
                    // Deserialized into PlaylistHistory in the same way as the media statistics.
                    plhY = (QuaviZo.sources.PlaylistHistory)v.myTVTHelper.DeserializeObjectString(filename, plhY);
                    return plhY;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Adds one playlistResults entry to h for each database row that getTVTMediasDatabasesSQL
        /// returns for the item's compteur. Returns the number of rows found, or 0 when there are
        /// none or the query throws.
        /// </summary>
        private int getPlaylistsUsedByPlaylist2(myViewBag v, QuaviZo.sources.MediaItems mi, int mode, string root,
            ref QuaviZo.sources.playlistResultsHead h)
        {
            int ret = 0;
            try
            {
                int root1 = mi.compteur;
                List<int> lPlaylist = new List<int>();
                string root2 = root + "\\" + mi.name;
                // The query takes mi.compteur with 0 and 1 as its other two arguments.
                List<QuaviZo.sources.TVTMediasDatabase> ltmd = v.myTVTHelper.TVT.tvtEVW.getTVTMediasDatabasesSQL(root1,0,1);
                if (ltmd != null && ltmd.Count > 0)
                {
                    // ret is set before the loop, so if a later step throws, the full count is
                    // still returned while h holds only the entries added so far.
                    ret = ltmd.Count;
                    for (int i = 0; i < ltmd.Count; i++)
                    {
                        QuaviZo.sources.playlistResults pr = new QuaviZo.sources.playlistResults();
                        pr.level = ltmd[i].dataBaseId;
                        if (mode == 1)
                        {
                            // In mode 1 the entry's name is the parent path of the database's full
                            // name: A\B\C\ trims to A\B\C and keeps A\B. A name without a
                            // backslash leaves pr.name unset.
                            string fmin = getFullMediaItemName1(v, pr.level, "");
                            fmin = fmin.TrimEnd('\\');
                            if (fmin != "" && fmin.Contains('\\'))
                            {
                                pr.name = fmin.Substring(0, fmin.LastIndexOf("\\"));
                            }
                        }

                        h.items.Add(pr);
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("getPlaylistsUsedByPlaylist2 exception error=" + e.Message.ToString());
            }
            return ret;
        }
    }
}
