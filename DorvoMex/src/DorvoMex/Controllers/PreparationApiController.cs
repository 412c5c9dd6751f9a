/*
 * A partial Web API controller that lets an authorized client read and change rows of XML table
 * files, numbered groups and schedules, and export booking events to a spreadsheet. For table
 * requests, Orders and OrderById check access, build a sanitized path under misc\Databases and
 * call loadDatasFromTable. That method may repair the id column with checkOrders, then turns each
 * record into an Employee through loadDatasFromTable1 and loadDatasFromTable2. The update, insert
 * and delete actions use the same type switch: 1 is a group, 2 is a schedule, anything else is a
 * table file. getBookingEventList gathers room events into Appointments, writes them into a
 * template workbook and returns the saved file's URL. Each action takes its per-request state from
 * getViewBag(true), and file locations come from mediasDir and mediasURL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using QuaviZo.sources;

using System.Net.Http;
using System.Web.Http;
using System.IO;
using System.Security;
using System.Net.Mail;
using System.Globalization;
using DevExpress.Spreadsheet;
using DevExpress.Office;
using System.Drawing;

using DorvoMex.Models;
using DorvoMex.Controllers;


using System.Data.OleDb;
using System.Data.SqlServerCe;
using Microsoft.Exchange.WebServices.Data;

using Chilkat;


using Microsoft.IdentityModel.Clients.ActiveDirectory;


using Newtonsoft.Json;

using Google.Authenticator;
using System.Web.Http.Description;
using QuaviZo.Helper;
using DorvoMex.Helper;
using Google.Apis.Calendar.v3;
using Microsoft.Identity.Client;
using Newtonsoft.Json.Linq;



namespace DorvoMex.Controllers
{
    [Route("api/PreparationApi/{action}", Name = "PreparationApi")]
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Pattern: an optional prefix of "+33" or "33" (with an optional dash), or a leading "0",
        /// then a digit from 1 to 9 and exactly eight more digits; for example "0612345678" matches
        /// through the "0" prefix, then "6", then "12345678".
        /// </summary>
        private const string motif = @"^([\+]?33[-]?|[0])?[1-9][0-9]{8}$";

        // 
        // appelé quand on clique sur exporter dans l'écran des reservations
        //
        private TVTAwesomiumParams getBookingEventList(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            // Builds the booking export: command1 is "OK" and command2 the download URL on
            // success, "error1" when the user has no booking elements, and "error" after any
            // exception; when there are no Batiments the result comes back with neither field set;
            // tvtParams is not read.
            TVTAwesomiumParams result = new TVTAwesomiumParams();

            try
            {

                // The booking elements are loaded once per view bag; the setTVTBookingElt flag
                // keeps later calls from loading them again.
                if (!v.setTVTBookingElt)
                {
                    setUserTVTBookingElt(v);
                }


                if (v.tvtBookingElt == null)
                {
                    DorvoMex.Models.myViewBag.AjouteDebug("getBookingEventList v.tvtBookingElt == null");                    
                    result.command1 = "error1";
                    result.command2 = "";
                    return result;
                }

                // French culture gives day/month/year with a 24-hour clock for the start and end
                // columns written below.
                CultureInfo ci = new CultureInfo("fr-FR");

                if ((v.tvtBookingElt.Batiments != null) && (v.tvtBookingElt.Batiments.Count > 0))
                {
                    DevExpress.Spreadsheet.Worksheet worksheet ;
                    using (DevExpress.Spreadsheet.Workbook workbook = new DevExpress.Spreadsheet.Workbook())
                    {
                        // create Excel file
                        configuration config = System.Web.HttpContext.Current.Application["Configuration"] as configuration;
                        // The template file in the application directory supplies the sheet
                        // layout; the filled workbook is saved under a new name further down, so
                        // the template is only read.
                        string fileName = config.applicationDir + "\\DocumentPourEvenementListe.xlsx";
                        workbook.LoadDocument(fileName, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
                        worksheet = workbook.Worksheets[0];
                        workbook.Worksheets.ActiveWorksheet = workbook.Worksheets[0];
                        // Sets the workbook's measurement unit to points.
                        workbook.Unit = DocumentUnit.Point;

                        // Cell writes are grouped between BeginUpdate and the matching EndUpdate
                        // further down.
                        workbook.BeginUpdate();

                        int count = 0;

                        string cellText = "";
                        // Data starts on row 2, so row 1 of the template keeps its content.
                        int currentRow = 2;

                        // Appointments from every accessible building and room go into one list,
                        // so the sort below orders them across rooms, not room by room.
                        List<DorvoMex.Models.Appointment> lApp = new List<DorvoMex.Models.Appointment>();
                        for (int i = 0; i < v.tvtBookingElt.Batiments.Count; i++)
                        {
                            // Buildings the user cannot access are logged and skipped, so their
                            // rooms add nothing to the export.
                            if (!verifyIfBatimentIsAccessible(v, v.tvtBookingElt.Batiments[i].id))
                            {
                                DorvoMex.Models.myViewBag.AjouteDebug("getBookingEventList not authorized for batiment id=" + v.tvtBookingElt.Batiments[i].id);
                                continue;
                            }
                            // Lowercased name and e-mail make the containment tests below
                            // case-insensitive against the lowercased event fields.
                            string username = v.tvtUser.Name.ToLower();
                            string email = v.tvtUser.email.ToLower();

                            Batiment ut = v.tvtBookingElt.Batiments[i];
                            for (int j = 0; j < ut.Rooms.Count; j++)
                            {
                                

                                // Mode 6 reads events from the SQL store; any other mode reads the
                                // room's XML booking file.
                                if (v.tvtBookingElt.mode == 6)
                                {

                                    
                                    DateTime date = DateTime.Now;
                                    // The start is truncated to midnight so today's earlier events
                                    // are included, and the window runs 365 days from there.
                                    DateTime start = new DateTime(date.Year, date.Month, date.Day);
                                    

                                    List<TVTRoomTVToolsEventBDD> lEvents = v.myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(ut.Rooms[j].id, "", 6, start, 365); 

                                    if ((lEvents != null) && (lEvents.Count > 0))
                                    {
                                        for (int i1 = 0; i1 < lEvents.Count; i1++)
                                        {
                                            TVTRoomTVToolsEventBDD y = lEvents[i1];
                                            {
                                                DorvoMex.Models.Appointment app = new DorvoMex.Models.Appointment();
                                                // Status codes 1, 2 and 3 map to requested,
                                                // cancelled and unavailable; every other code,
                                                // including 0, is shown as reserved.
                                                switch (y.status)
                                                {
                                                    case 1:
                                                        app.status = "Demandée";
                                                        break;
                                                    case 2:
                                                        app.status = "Annulée";
                                                        break;
                                                    case 3:
                                                        app.status = "Indisponible";
                                                        break;
                                                    default:
                                                        app.status = "Réservée";
                                                        break;
                                                }
                                                app.Text = y.title;
                                                app.author = y.author;
                                                app.description = y.description;
                                                app.StartDate = y.StartDate;
                                                app.EndDate = y.EndDate;
                                                app.roomName = ut.Rooms[j].name;
                                                lApp.Add(app);
                                                count++;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Each room's events sit in misc\booking\<roomId>_full.xml
                                    // under the TVTools directory; a room without that file adds
                                    // no rows.
                                    string fullFileName = v.myTVTHelper.TVT.TVToolsDir + "\\misc\\booking\\" + ut.Rooms[j].id + "_full.xml";
                                    if (System.IO.File.Exists(fullFileName))
                                    {

                                        TVTBooking tvtb = new TVTBooking();

                                        tvtb = tvtb.load(fullFileName);

                                        if (tvtb != null)
                                        {

                                            for (int i1 = 0; i1 < tvtb.TVTRoomEvents.Count; i1++)
                                            {
                                                TVTRoomEvent y = tvtb.TVTRoomEvents[i1];

                                                bool canAdd = false;

                                                // Every event read from the file is logged in full
                                                // before the filter decides whether it is exported.
                                                DorvoMex.Models.myViewBag.AjouteDebug(DorvoMex.Models.myViewBag.SerializeObject(y));

                                                DorvoMex.Models.myViewBag.AjouteDebug("Event " + y.author + " " + y.name + " " + y.realAuthor + " user=" + v.tvtUser.Name + " mail=" + v.tvtUser.email);

                                                // Only events whose linked value is 0 can be
                                                // exported; linked events are never added in this
                                                // branch.
                                                if (y.linked == 0)
                                                {
                                                    // Without right 41 enabled, every unlinked event is
                                                    // exported. With it enabled, an event is kept only
                                                    // when its name, description, author or realAuthor
                                                    // contains the user's name or e-mail; for example, a
                                                    // user named "Dupont" keeps an event described
                                                    // "Réunion Dupont", because "réunion dupont"
                                                    // contains "dupont".
                                                    if (v.tvtUser.R.rights[41] != (int)AccessRight.ENABLED)
                                                    {
                                                        canAdd = true;

                                                    }
                                                    else
                                                    {
                                                        if (y.name.ToLower().Contains(username) || y.name.ToLower().Contains(email)) canAdd = true;
                                                        if (y.description.ToLower().Contains(username) || y.description.ToLower().Contains(email)) canAdd = true;
                                                        if (y.author.ToLower().Contains(username) || y.author.ToLower().Contains(email)) canAdd = true;
                                                        if (y.realAuthor.ToLower().Contains(username) || y.realAuthor.ToLower().Contains(email)) canAdd = true;
                                                    }
                                                }
                                                if (canAdd)
                                                {
                                                    DorvoMex.Models.myViewBag.AjouteDebug("Event Added");
                                                    {
                                                        DorvoMex.Models.Appointment app = new DorvoMex.Models.Appointment();
                                                        {
                                                            switch (y.status)
                                                            {
                                                                case 1:
                                                                    app.status = "Demandée";
                                                                    break;
                                                                case 2:
                                                                    app.status = "Annulée";
                                                                    break;
                                                                case 3:
                                                                    app.status = "Indisponible";
                                                                    break;
                                                                default:
                                                                    app.status = "Réservée";
                                                                    break;
                                                            }
                                                            app.Text = y.name;
                                                            // A non-empty realAuthor takes the place of author
                                                            // in the exported author column.
                                                            if (y.realAuthor != "")
                                                            {
                                                                app.author = y.realAuthor;
                                                            }
                                                            else
                                                            {
                                                                app.author = y.author;
                                                            }
                                                            app.description = y.description;
                                                            app.StartDate = y.startTime;
                                                            app.EndDate = y.endTime;
                                                            app.roomName = ut.Rooms[j].name;
                                                            lApp.Add(app);
                                                            count++;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Sorted with the default comparer for Appointment, so row order follows
                        // that type's own comparison.
                        lApp.Sort();

                        if (lApp.Count > 0)
                        { 
                            for (int i1 = 0; i1 < lApp.Count; i1++)
                            {
                                // Each appointment fills one row, columns A to G: start, end,
                                // status text, author, room name, title, description; the first
                                // appointment goes to A2 to G2, the next to row 3.
                                cellText = "A" + currentRow.ToString();
                                DevExpress.Spreadsheet.Cell cell = worksheet.Cells[cellText];
                                cell.Value = lApp[i1].StartDate.ToString("dd/MM/yyyy HH:mm", ci);
                                cellText = "B" + currentRow.ToString();
                                cell = worksheet.Cells[cellText];
                                cell.Value = lApp[i1].EndDate.ToString("dd/MM/yyyy HH:mm", ci);
                                cellText = "C" + currentRow.ToString();

                                cell = worksheet.Cells[cellText];
                                cell.Value = lApp[i1].status;
                                cellText = "D" + currentRow.ToString();
                                cell = worksheet.Cells[cellText];
                                cell.Value = lApp[i1].author;
                                cellText = "E" + currentRow.ToString();
                                cell = worksheet.Cells[cellText];
                                cell.Value = lApp[i1].roomName;
                                cellText = "F" + currentRow.ToString();
                                cell = worksheet.Cells[cellText];
                                cell.Value = lApp[i1].Text;
                                cellText = "G" + currentRow.ToString();
                                cell = worksheet.Cells[cellText];
                                cell.Value = lApp[i1].description;
                                currentRow++;
                            }
                        }

                        // count equals the number of appointments added, which is also lApp.Count.
                        DorvoMex.Models.myViewBag.AjouteDebug("getBookingEventList count=" + count);
                        
                        workbook.EndUpdate();

                        // The output name uses only the last dash-separated group of a fresh GUID
                        // (12 hex characters), giving names of the form export_<12 hex>.xlsx.
                        Guid g_Id = Guid.NewGuid();
                        string str_Guid = g_Id.ToString();

                        int i_LastIndexOf;
                        if ((i_LastIndexOf = str_Guid.LastIndexOf('-')) != -1)
                        {
                            str_Guid = str_Guid.Substring(i_LastIndexOf + 1);
                        }
                        string str_FileNameToAppend = "export_" + str_Guid + ".xlsx";

                        // The file goes into the "bis" folder under mediasDir, and the returned
                        // URL points at the same folder under mediasURL.
                        string destFilename = mediasDir + @"bis\" + str_FileNameToAppend;

                        DorvoMex.Models.myViewBag.AjouteDebug("generePDFCommandes destFilename=" + destFilename);

                        // Called on the destination path before the workbook is saved there.
                        creeTousDirectory(destFilename);

                        // Saved in OpenXml format, which matches the .xlsx extension of the
                        // generated name.
                        workbook.SaveDocument(destFilename, DevExpress.Spreadsheet.DocumentFormat.OpenXml);

                        result.command1 = "OK";
                        result.command2 = mediasURL + "bis/" + str_FileNameToAppend;


                        DorvoMex.Models.myViewBag.AjouteDebug("getBookingEventList dest=" + str_FileNameToAppend);
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure command1 becomes "error", while command2 keeps whatever value was set
                // before the exception.
                if (ex.Message != null)
                    DorvoMex.Models.myViewBag.AjouteDebug("getBookingEventList error:" + ex.Message);
                result.command1 = "error";
            }
            return result;
        }

        private void checkOrders(myXML res, string name)
        {
            // Renumbers a table whose ids are mostly unusable. When more than half of the id
            // values are 0 or not integers, both the id column and the tvtorder column are
            // rewritten as 1..n in record order and the file is saved. Worked example: five
            // records with ids "0","0","0","7","x" give count 4, which is greater than 5/2 = 2 in
            // integer division, so rows become 1 to 5. Exceptions are only logged.
            try
            {
                DorvoMex.Models.myViewBag.AjouteDebug("checkOrders");
                // The repair needs at least two fields and at least one record in the first field;
                // otherwise the table is left alone.
                if ((res == null) || (res.fields == null) || (res.fields.Count < 2) ||
                    (res.fields[0].records == null) || (res.fields[0].records.Count == 0))
                {
                    return;
                }

                // It runs only when field 0 is named "id" and field 1 "tvtorder", so other tables
                // are never renumbered.
                if ((res.fields[0].name != "id") ||
                    (res.fields[1].name != "tvtorder"))
                {
                    return;
                }

                int count = 0;
                for (int i = 0; i < res.fields[0].records.Count; i++)
                {
                    int val1 = 0;
                    try
                    {
                        // A value that does not parse keeps val1 at 0 and counts as a missing id.
                        val1 = int.Parse(res.fields[0].records[i].val);
                    }
                    catch
                    {
                        
                    }
                    if (val1 == 0)
                    {
                        count++;
                    }
                }
                if (count > res.fields[0].records.Count / 2)
                {
                    DorvoMex.Models.myViewBag.AjouteDebug("checkOrders1 detected=" + count + " count=" + res.fields[0].records.Count);
                    for (int i = 0; i < res.fields[0].records.Count; i++)
                    {
                        int num = i + 1;
                        string s = num.ToString();
                        res.fields[0].records[i].val = s;
                        // The id and the order get the same number, and field 1 is indexed with
                        // field 0's record positions.
                        res.fields[1].records[i].val = s;
                    }
                    // The renumbered table is written back to the same path that was loaded.
                    res.saveMyXML(name, false);
                }
            }
            catch (Exception ex)
            {
                DorvoMex.Models.myViewBag.AjouteDebug("checkOrders exception: " + ex.Message);
            }
        }

        private List<Employee> loadDatasFromTable(myViewBag v, string name, int id, int getOldValues = 0)
        {

            // Loads a table file and turns it into Employees. Visitor files go through
            // transformeRENMEVIAVisiteur (with true for the daily file); other files, or a null
            // transform result, are read from disk. It returns null for a missing or empty table.
            // id 0 returns every row; any other id returns only the matching rows.
            myXML res = null;

            // Matching is case-insensitive because of ToLower, and the file name must come right
            // after a backslash.
            if (name.ToLower().Contains(@"\visiteurs.xml"))
            {
                res = transformeRENMEVIAVisiteur(v, name, false);
            }


            if (name.ToLower().Contains(@"\visiteursdujour.xml"))
            {
                res = transformeRENMEVIAVisiteur(v, name, true);
            }
            

            // Falls back to reading the XML file directly when no visitor transform applied or it
            // gave null.
            if (res == null)
            {
                res = new myXML();
                res = res.loadMyXML(name);
            }
 
            // Tables with fewer than two fields or no records give null, which callers treat as
            // "no result".
            if ((res == null) || (res.fields == null) || (res.fields.Count < 2) || 
                (res.fields[0].records == null) || (res.fields[0].records.Count == 0))
            {
                DorvoMex.Models.myViewBag.AjouteDebug("loadDatasFromTable return null");
                return null;
            }

            // checkOrders may renumber and save the file before any row is read, so the ids below
            // can already be the repaired ones.
            checkOrders(res, name);
            List<Employee> le = new List<Employee>();

            for (int i = 0; i < res.fields[0].records.Count; i++)
            {
                int idt = 0;

                try
                {
                    // A non-integer id leaves idt at 0.
                    idt = int.Parse(res.fields[0].records[i].val);
                }
                catch
                {
                    // it is not an int
                }
                // Example: id = 7 keeps only the row whose id parses to 7; a row with a
                // non-numeric id has idt 0 and appears only when every row is requested.
                if ((id != 0) && (id != idt))
                {
                    continue;
                }
                // Rows are appended in file order, so the list follows the table's record order.
                le = loadDatasFromTable1(v, res, i, idt, name, le, getOldValues);
            }

            // The first Employee also carries the file's last write time, formatted with the
            // French culture as day/month/year and time, and the requested id as mdbId ("0" when
            // all rows were asked for).
            FileInfo fileSource = new FileInfo(name);

            if ((fileSource != null) && (le != null) && (le.Count > 0))
            {
                CultureInfo ci = new CultureInfo("fr-FR");
                le[0].mdbLast = fileSource.LastWriteTime.ToString("dd/MM/yyyy HH:mm:ss", ci);
                le[0].mdbId = id.ToString();
                
            }


            return le;
        }

        private List<Employee> loadDatasFromTable1(myViewBag v, myXML res, int i, int idt, string name, List<Employee> le, int getOldValues = 0)
        {
            // Appends the converted row to le and returns the same list, creating it when null;
            // the appended entry is null when the row's conversion threw.
            if (le == null)
                le = new List<Employee>();

            le.Add(loadDatasFromTable2(v, res, i, idt, name, getOldValues));

            return le;
        }

        private Employee loadDatasFromTable2(myViewBag v, myXML res, int i, int idt, string name, int getOldValues = 0)
        {
            // Converts record i into one Employee. Column 0 gives EmpId, and every other column
            // adds one TVTField in order, so e.fields[k] matches res.fields[k + 1].
            // checkFilesExist is always true here, so any media value containing a dot gets a
            // thumbnail lookup.
            bool checkFilesExist = true;
            bool isMasterDb = false;

          

            // The master table is recognized by its file name without extension, compared
            // case-insensitively, so "MasterDb.xml" and "masterdb.xml" both match.
            if (string.Compare(Path.GetFileNameWithoutExtension(name), "masterDb", StringComparison.OrdinalIgnoreCase) == 0)
            {
                isMasterDb = true;
            }



            try
            {
                Employee e = new Employee();

                // col 0 est l'ID
                e.EmpId = res.fields[0].records[i].val;
                for (int j = 1; j < res.fields.Count; j++)
                {
                    

                    TVTField f = new TVTField();

                    

                    // A record flagged mfl holds a modified value in mval/mid. It is returned only
                    // when getOldValues is 0; a non-zero getOldValues returns the stored val/id.
                    // An id of 0 leaves f.id unset.
                    if ((res.fields[j].records[i].mfl) && (getOldValues == 0))
                    {
                        
                        f.val = res.fields[j].records[i].mval;
                        if (res.fields[j].records[i].mid != 0)
                        {
                            f.id = res.fields[j].records[i].mid.ToString();
                        }
                    }
                    else
                    {
                        f.val = res.fields[j].records[i].val;
                        if (res.fields[j].records[i].id != 0)
                        {
                            f.id = res.fields[j].records[i].id.ToString();
                        }
                    }
                    switch (res.fields[j].type)
                    {

                        case "media":
                            // A media value such as "a.mp4;b.jpg;c.png" splits into val "a.mp4"
                            // and vals ["b.jpg", "c.png"]; a value with no semicolon stays as it
                            // is.
                            if (f.val.Contains(';'))
                            {
                                List<string> lv = f.val.Split(';').ToList();
                                if (((lv != null) && (lv.Count > 1)))
                                {
                                    
                                    f.vals = lv.GetRange(1, lv.Count - 1);
                                    f.val = lv[0];
                                }
                            }

                            int flags = 0;


                            bool doesWidgetEplvMedia = false;

                            // Column 10 holds a type string; the five prefixes checked here
                            // (weather, social, clock and Eplv widgets, and designs) all mark the
                            // row as a widget. The test needs more than 10 fields.
                            if ((res.fields.Count > 10) && (res.fields[10].records[i].val.StartsWith("TVTWidgetMeteo")))
                            {
                                DorvoMex.Models.myViewBag.AjouteDebug("TVTWidgetMeteo detected");
                                doesWidgetEplvMedia = true;
                            }
                            if ((res.fields.Count > 10) && (res.fields[10].records[i].val.StartsWith("TVTWidgetSocial")))
                            {
                                doesWidgetEplvMedia = true;
                            }

                            if ((res.fields.Count > 10) && (res.fields[10].records[i].val.StartsWith("TVTWidgetClock")))
                            {
                                doesWidgetEplvMedia = true;
                            }

                            if ((res.fields.Count > 10) && (res.fields[10].records[i].val.StartsWith("TVTWidgetEplv")))
                            {
                                doesWidgetEplvMedia = true;
                            }
                            if ((res.fields.Count > 10) && (res.fields[10].records[i].val.StartsWith("TVTDesign")))
                            {
                                doesWidgetEplvMedia = true;
                            }

                            string currentImgFilePath = "";
                            // For the "media" column of the master table, when column 2 is
                            // non-empty or the row is a widget, a pre-rendered
                            // temp\<table>\id_<idt>.jpg beside the table file takes the place of
                            // the value. It becomes a TVTCloud:/Medias/ path with forward slashes
                            // and %20 for spaces. For example,
                            // <mediasDir>\misc\Databases\temp\masterDb\id_4.jpg becomes
                            // TVTCloud:/Medias/misc/Databases/temp/masterDb/id_4.jpg. The flag is
                            // then 10.
                            if ((res.fields[j].name == "media") && isMasterDb && ((res.fields[2].records[i].val != "") || doesWidgetEplvMedia))
                            {
                                currentImgFilePath = Path.GetDirectoryName(name) + "\\temp\\" + Path.GetFileNameWithoutExtension(name) + "\\id_" + idt + ".jpg";
                                if (System.IO.File.Exists(currentImgFilePath))
                                {
                                    f.val = currentImgFilePath.Replace(mediasDir + "\\", "TVTCloud:/Medias/");
                                    f.val = f.val.Replace("\\", "/");
                                    f.val = f.val.Replace(" ", "%20");
                                    flags = 10;
                                }
                            }

                            // Only values containing a dot are treated as files. The
                            // case-sensitive path checks set flag 1 for designs and 11 for
                            // databases; 11 wins when both appear, and either one replaces an
                            // earlier 10.
                            if (f.val != null && f.val != "" && f.val.Contains('.'))
                            {
                                if (f.val.Contains("/designs/"))
                                {
                                    flags = 1;
                                }

                                if (f.val.Contains("/databases/"))
                                {
                                    DorvoMex.Models.myViewBag.AjouteDebug("tvtthumb databases found="+ f.val);
                                    flags = 11;
                                }


                                // Always true here because checkFilesExist is true, so the flag
                                // test does not change the outcome.
                                if ((checkFilesExist) || (flags != 0))
                                {
                                    // Turns the cloud-style value into a local file path under
                                    // mediasDir; the thumbnail helpers below work from that path.
                                    string setMediaFilename = getLocalPath(mediasDir, f.val);

                                    string mediaFilename = "";
                                    try
                                    {
                                        // Chooses the preview image: flag 1 uses the widget or
                                        // design thumbnail, flag 10 uses the jpg found above, flag
                                        // 11 uses the database thumbnail, and any other flag uses
                                        // an SVG file directly or else the video thumbnail.
                                        switch (flags)
                                        {
                                            case 1:
                                                if (doesWidgetEplvMedia)
                                                {
                                                    mediaFilename = WindowsThumbnailProvider.getVignetteWidgetTempName(setMediaFilename);
                                                }
                                                else
                                                {
                                                    mediaFilename = WindowsThumbnailProvider.getVignetteDesignTempName(setMediaFilename);
                                                }
                                                
                                                break;
                                            case 10:
                                                mediaFilename = currentImgFilePath;
                                                break;
                                            case 11:
                                                mediaFilename = WindowsThumbnailProvider.getVignetteDatabaseTempName(setMediaFilename);
                                                DorvoMex.Models.myViewBag.AjouteDebug("tvtthumb case 11=" + mediaFilename);
                                                break;
                                            default:
                                                if (setMediaFilename.Contains(".svg")) {
                                                    mediaFilename = setMediaFilename;
                                                }
                                                else { 
                                                    mediaFilename = WindowsThumbnailProvider.getVignetteVideoTempName(setMediaFilename);
                                                }
                                                break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        DorvoMex.Models.myViewBag.AjouteDebug("WindowsThumbnailProvider error: " + ex.Message);
                                    }
                                    // The preview is attached only when it exists on disk:
                                    // sizex/sizey come from its measured dimensions, and the bytes
                                    // become a data URI. The URI is labeled SVG when the source
                                    // path contains ".svg" and PNG in every other case.
                                    if ((mediaFilename != "") && (System.IO.File.Exists(mediaFilename)))
                                    {
                                        tvtMediaInfos tvtmif = new tvtMediaInfos();
                                        tvtmif.fillInfos(mediaFilename);
                                        f.sizex = (int)tvtmif.width;
                                        f.sizey = (int)tvtmif.height;
                                        try
                                        {
                                            byte[] imageArray = System.IO.File.ReadAllBytes(mediaFilename);
                                            if (setMediaFilename.Contains(".svg"))
                                            {
                                                f.base64 = "data:image/svg+xml;base64," + Convert.ToBase64String(imageArray);
                                            }
                                            else { 
                                                f.base64 = "data:image/png;base64," + Convert.ToBase64String(imageArray);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            DorvoMex.Models.myViewBag.AjouteDebug("ImageToBase64 error: " + ex.Message);
                                        }
                                    }
                                }
                            }
                            break;

                        // A level list such as "3,x,5" puts the full names of levels 3 and 5,
                        // joined by commas, into base64; zero or non-integer entries are skipped,
                        // and base64 stays empty when no level map is returned.
                        case "scheduleLevel":
                            if (f.val != "")
                            {
                                // on recupere les nom des niveaux et on les met dans le base64

                                f.base64 = "";

                                List<string> ls = f.val.Split(',').ToList();


                                if ((ls != null) && (ls.Count > 0))
                                {
                                    // The level map is fetched once per field for the current user
                                    // and reused for every id in the list.
                                    Dictionary<int, ScheduleLevels> dsl =  v.myTVTHelper.getScheduleLevels(v.tvtUser, true);

                                    if (dsl != null)
                                    {
                                        for (int j1 = 0; j1 < ls.Count; j1++)
                                        {
                                            int idlevel = 0;

                                            try
                                            {
                                                idlevel = int.Parse(ls[j1]);
                                            }
                                            catch
                                            {
                                                // il se peut que ce ne soit pas un int
                                            }
                                            if (idlevel != 0)
                                            {
                                                if (f.base64 != "") f.base64 += ",";
                                                f.base64 += v.myTVTHelper.getFullScheduleLevelName(dsl, idlevel);
                                            }
                                        }
                                    }
                                }
                            break;

                            }


                            break;

                        

                        // A playlist of media ids such as "12,40" puts the comma-joined names of
                        // those media items into base64, with trailing backslashes removed; zero
                        // or non-integer ids are skipped.
                        case "playList":
                            if (f.val != "")
                            {
                                f.base64 = "";

                                List<string> ls = f.val.Split(',').ToList();

                                if ((ls != null) && (ls.Count > 0))
                                {
                                    for (int j1 = 0; j1 < ls.Count; j1++)
                                    {
                                        int idmedia = 0;

                                        try
                                        {
                                            idmedia = int.Parse(ls[j1]);
                                        }
                                        catch
                                        {
                                            // il se peut que ce ne soit pas un int
                                        }
                                        if (idmedia != 0)
                                        {
                                            string mediaName = getFullMediaItemName1(v, idmedia);

                                            mediaName = mediaName.TrimEnd('\\');

                                            if (f.base64 != "") f.base64 += ",";
                                            f.base64 += mediaName;
                                        }
                                    }


                                }
                            }


                            break;


                    }

                    // Columns of any other type are added with only their val and id filled.
                    e.fields.Add(f);

                }

                return e;

            }
            catch (Exception ex)
            {
                // Any failure while building the row gives null for that row, which the caller
                // still adds to the list.
                DorvoMex.Models.myViewBag.AjouteDebug("loadDatasFromTable exception: " + ex.Message);
                return null;
            }

        }

        //
        // load list of orders or list of orders needing approbation
        //
        [Authorize()]
        [CompressFilter()]
        [HttpGet()]
        public IEnumerable<Employee> Orders(string name, int type = 0, int employeeId = 0, int getOldValues = 0)
        {
            // Returns the rows of a table, group or schedule; any failure gives null. For type 1
            // the name is the group number; for type 2 it is the schedule number. In both cases
            // the result comes from the group or schedule loaders.
            myViewBag v = getViewBag(true);
            if (v == null)
                return null;
            
            try
            {
                if (type == 1)
                {
                    int group = int.Parse(name);
                    return loadGroupForAngular(v, group, 0, true);
                }
                if (type == 2)
                {
                    // this is a schedule
                    int schedule = 0;
                    // "timeblockId:12" is cut after its 12-character prefix to "12" and becomes
                    // -12, so time blocks travel as negative schedule ids; a plain "12" stays 12.
                    if (name.StartsWith("timeblockId:"))
                    {
                        name = name.Substring(12);
                        schedule = int.Parse(name);
                        schedule = -schedule;
                    }
                    else
                    {
                        schedule = int.Parse(name);
                    }

                    return loadScheduleForAngular(v, schedule, true);
                }
                
                // Table names are decoded with transString and must pass the access check with the
                // right to explore all databases before any file is read.
                name = transString(name, false);
                if (verifyIfUserCanAccessMedia(v, name + ".xml", (int)TVTUserCan.toolsCanExploreAllDatabases) == null)
                {
                    DorvoMex.Models.myViewBag.AjouteDebug("User cannot access " + name + " datas");
                    return null;
                }
                string fullpathname = mediasDir + "\\misc\\Databases\\" + name + ".xml";
                fullpathname = sanitizeFilename(fullpathname);

                // employeeId 0 returns every row; getOldValues chooses stored values over pending
                // modified ones.
                List<Employee> le = loadDatasFromTable(v, fullpathname, employeeId, getOldValues);

                if (le == null)
                {
                    DorvoMex.Models.myViewBag.AjouteDebug("no result for Orders");
                }


                return le;
            }
            catch (Exception ex)
            {
                // Parse errors on the name (for group or schedule types) end up here as a null
                // result.
                DorvoMex.Models.myViewBag.AjouteDebug("Orders Exception error:" + ex.Message.ToString());
                return null;
            }
        }


        //
        // Order given by id
        //
        [Authorize()]
        [HttpGet()]
        public IHttpActionResult OrderById(string name, string employeeId, int type = 0)
        {
            // Returns one table row by id: Ok with the first matching row, NotFound when none
            // matches, or null for a non-positive id, a missing view bag or a denied access. Only
            // table files are read; type appears only in this log line.
            DorvoMex.Models.myViewBag.AjouteDebug("Orders name=" + name + " type=" + type + "  employeeId=" + employeeId);

            Employee e = new Employee();

            // A non-numeric id throws here; a null string converts to 0 and is refused by the
            // check below.
            int empId = System.Convert.ToInt32(employeeId);
            if (empId <= 0)
                return null;

            DorvoMex.Models.myViewBag v = getViewBag(true);
            if (v == null)
                return null;
            name = transString(name, false);
            if (verifyIfUserCanAccessMedia(v, name + ".xml", (int)TVTUserCan.toolsCanExploreAllDatabases) == null)
            {
                return null;
            }
            string fullpathname = mediasDir + "\\misc\\Databases\\" + name + ".xml";
            fullpathname = sanitizeFilename(fullpathname);


            // Loading with a non-zero id filters the table down to the rows with that id.
            List<Employee> le = loadDatasFromTable(v, fullpathname, empId);

            if ((le != null) && (le.Count > 0))
            {
                return Ok(le[0]);
            }
            else
                return NotFound();       
        }

        //
        // Update an employee
        //
        // le type doit etre une liste
        [Authorize()]
        [HttpPost()]
        public EmployeeList UpdateOrder4(int databaseID, EmployeeList el)
        {
            try
            {

                // Saves an edited row and returns the same list on success, or null on any
                // failure. Types 1 and 2 update only the first employee in the group or schedule
                // and skip the modification-date update.
                if ((el == null) || (el.employees == null) || (el.employees.Count == 0))
                {
                    DorvoMex.Models.myViewBag.AjouteDebug("UpdateOrder4 el=null");
                    return null;
                }

                DorvoMex.Models.myViewBag v = getViewBag(true);
                if (v == null)
                    return null;

                if (el.type == 1)
                {
                    int empId1 = 0;
                    try { 
                        // An id that cannot convert is logged and leaves empId1 at 0, which the
                        // check below refuses.
                        empId1 = System.Convert.ToInt32(el.employees[0].EmpId);
                    }
                    catch (Exception ex3)
                    {
                        DorvoMex.Models.myViewBag.AjouteDebug("UpdateOrder3 ExceptionID error:" + ex3.Message.ToString());
                    }
                    if (empId1 <= 0)
                    {
                        DorvoMex.Models.myViewBag.AjouteDebug("UpdateOrder there is no ID or invalid ID: " + el.employees[0].EmpId);
                        return null;
                    }
                    // A group name that is not an integer throws and is caught by the outer
                    // handler, which returns null.
                    int group = int.Parse(el.name);
                    updateDatasFromGroup(v, group, empId1, el.employees[0]);
                    return el;
                } else if (el.type == 2)
                {
                    // this is a schedule
                    int empId1 = 0;
                    try
                    {
                        empId1 = System.Convert.ToInt32(el.employees[0].EmpId);
                    }
                    catch (Exception ex3)
                    {
                        DorvoMex.Models.myViewBag.AjouteDebug("UpdateOrder3 ExceptionID error:" + ex3.Message.ToString());
                    }
                    if (empId1 <= 0)
                    {
                        DorvoMex.Models.myViewBag.AjouteDebug("UpdateOrder there is no ID or invalid ID: " + el.employees[0].EmpId);
                        return null;
                    }


                    int schedule = 0;
                    if (el.name.StartsWith("timeblockId:"))
                    {
                        // el.name is overwritten with the numeric part, so the list sent back
                        // carries "12" instead of "timeblockId:12".
                        el.name = el.name.Substring(12);
                        schedule = int.Parse(el.name);
                        schedule = -schedule;
                    }
                    else
                    {
                        schedule = int.Parse(el.name);
                    }
                    updateDatasInSchedule(v, schedule, empId1, el.employees[0]);
                    return el;
                }


                // Trailing slashes are removed from the table name before it is decoded and
                // checked.
                string name = el.name.TrimEnd('/');

                name = transString(name, false);
                List<MediaItems> lm = verifyIfUserCanAccessMedia(v, name + ".xml", (int)TVTUserCan.toolsCanExploreAllDatabases, true);
                if (lm == null)
                    return null;


                string fullpathname = mediasDir + "\\misc\\Databases\\" + name + ".xml";
                fullpathname = sanitizeFilename(fullpathname);

                // A false result from the table update returns null and leaves the database's
                // modification date as it was.
                if (!updateDatasFromTable3(v, fullpathname, el, name, databaseID))
                    return null;

                // Updates the last-modified date for the database id sent by the client after a
                // successful table update.
                updateLastModifiedDate(v, databaseID);

                return el;
            }
            catch (Exception ex)
            {
                DorvoMex.Models.myViewBag.AjouteDebug("UpdateOrder Exception error:" + ex.Message.ToString());
                return null;
            }
           
        }

        //
        // Insert an order
        //
        [Authorize()]
        [HttpPost()]
        public EmployeeList InsertOrder4(int databaseID, EmployeeList el)
        {
            try
            {
                // Inserts a row and returns a list that holds what the insert produced, or null on
                // failure. Groups and schedules insert only the first employee and answer with a
                // new one-item list.
                DorvoMex.Models.myViewBag.AjouteDebug("InsertOrder4 name=" + el.name);

                DorvoMex.Models.myViewBag v = getViewBag(true);
                if (v == null)
                    return null;

                if (el == null)
                    return null;

                // groups are useless because it is impossible to make a new group in a master database
                if (el.type == 1)
                {
                    int group = int.Parse(el.name);
                    Employee emp1 = el.employees[0];

                    // The reply for a group insert is a new list, so the incoming name and type
                    // are not echoed back.
                    el = new EmployeeList();

                    el.employees.Add(insertDatasFromGroup1(v, group, emp1));
                    return el;
                }

                if (el.type == 2)
                {
                    // this is a schedule
                    int schedule = 0;
                    if (el.name.StartsWith("timeblockId:"))
                    {
                        el.name = el.name.Substring(12);
                        schedule = int.Parse(el.name);
                        schedule = -schedule;
                    }
                    else
                    {
                        schedule = int.Parse(el.name);
                    }
                    // The schedule id follows the same "timeblockId:" rule as in the read and
                    // update actions.
                    Employee emp1_ = insertDatasInSchedule(v, schedule, el.employees[0]);
                    el = new EmployeeList();
                    el.employees.Add(emp1_);
                    return el;

                }

                string name = el.name.TrimEnd('/');

                name = transString(name, false);
                List<MediaItems> lm = verifyIfUserCanAccessMedia(v, name + ".xml", (int)TVTUserCan.toolsCanExploreAllDatabases, true);

                if (lm == null)
                    return null;

                // insert in his own database
                string fullpathname = mediasDir + "\\misc\\Databases\\" + name + ".xml";
                fullpathname = sanitizeFilename(fullpathname);


                // The table insert builds the returned list itself; the modification date below is
                // updated whatever it returns.
                el = insertDatasFromTable3(fullpathname, el, name, databaseID);


                updateLastModifiedDate(v, databaseID);


                DorvoMex.Models.myViewBag.AjouteDebug("End InsertOrder3 name=" + name);
                return el;

            }
            catch (Exception ex)
            {
                DorvoMex.Models.myViewBag.AjouteDebug("InsertOrder4 Exception error:" + ex.Message.ToString());
                return null;
            }
            
        }

       

        //
        // Delete an employee
        //
        [Authorize()]
        [HttpPost()]
        public string DeleteOrder3(EmployeeDeleteList edl)
        {
            // Deletes rows and returns the helper's result string; an empty string comes back for
            // a missing view bag, an empty id list, or a group delete.
            DorvoMex.Models.myViewBag v = getViewBag(true);
            if (v == null)
                return "";

            if ((edl == null) || (edl.employeeIDs == null) || (edl.employeeIDs.Count == 0))
                return "";

            string name = edl.name;
            int type = edl.type;

            if (type == 1)
            {
                // Only the first id is deleted from a group, even when several ids are sent.
                int group = int.Parse(name);
                deleteDatasFromGroup(v, group, edl.employeeIDs[0]);
                return "";
            }
            else if (type == 2)
            {
                // this is a schedule
                int schedule = 0;
                if (name.StartsWith("timeblockId:"))
                {
                    name = name.Substring(12);
                    schedule = int.Parse(name);
                    schedule = -schedule;
                }
                else
                {
                    schedule = int.Parse(name);
                }
                // Schedules get the whole request, so the helper sees every id sent.
                return deleteDatasInSchedule(v, schedule, edl);
            }
            else
            {
                name = transString(name, false);

                List<MediaItems> lm = verifyIfUserCanAccessMedia(v, name + ".xml", (int)TVTUserCan.toolsCanExploreAllDatabases, true);
                if (lm == null)
                    return null;
                
                string fullpathname = mediasDir + "\\misc\\Databases\\" + name + ".xml";
                fullpathname = sanitizeFilename(fullpathname);

                // Table deletions are passed the full request together with true; the database's
                // modification date is updated afterwards with the id carried in the request.
                string result = deleteDatasFromTable3(v, fullpathname, edl, true, name);

                updateLastModifiedDate(v, edl.databaseId);

                return result;
            }
        }

    }
}
