/*
 * Builds a billing workbook for one batch of licence orders from a spreadsheet template, saves it
 * under the media directory and returns its public URL. The licences of the first order are
 * grouped by product type, by schedule level and, where asked, by comment, and each group is
 * labelled. Worksheet 0 receives the monthly order summary. When renewals are requested, further
 * sheets receive the order's renewal section, four one-month windows of licences coming up for
 * renewal, and a comparison per level of licensed slots against counted devices. Any exception
 * makes the method return "Error" instead of a URL.
 */
using DevExpress.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.SqlServerCe;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Web;
using System.Web.Http;
using System.Xml.Serialization;
using QuaviZo.sources;
using DorvoMex.Controllers;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Returns "" when there is no order, "Error" when anything throws, and otherwise the media
        /// URL of the saved .xlsx file. Only res[0] is read. Its lics entries are changed in place:
        /// the Type2 and ScheduleLevelId2 scratch fields are set, and duplicate Commentaires are
        /// cleared. The licences returned by getAllLicences are also given new scratch values. lp
        /// is the product list used to turn a type id into a reference label, and datec is shown as
        /// it is in the summary title.
        /// </summary>
        private string generePDFCommandes1(myViewBag v, List<LCommande> res, List<Produit1> lp, string datec, bool doitAjouterRenouvellement = false)
        {
            // One try wraps the whole build, so a failing template load, missing worksheet, lookup
            // or web call ends in the catch at the bottom instead of reaching the caller.
            try
            {
                // The fr-FR culture is used only to format the month names in the renewal sheet
                // titles.
                CultureInfo culture = new CultureInfo("fr-FR");
                AjouteDebug("generePDFCommandes P1");

                // With no order at all the method returns an empty string before it touches the
                // template, which lets callers tell this case apart from "Error".
                if (res == null || res.Count == 0) return "";

                int last;
                int count = 0;
                // count stays 0 when the first order has no licence list. In that case no grouping
                // is done and the summary sheet is left as the template has it.
                if (res[0].lics != null && res[0].lics.Count > 0)
                {
                    count = res[0].lics.Count;
                }
                AjouteDebug("generePDFCommandes P3");
                // cll holds one entry per product type with its summed licence count, cll2 holds
                // one entry per distinct schedule level, and cll3 holds one entry per distinct
                // comment.
                List<countLicence> cll = new List<countLicence>();
                List<countLicence> cll2 = new List<countLicence>();
                List<countLicence> cll3 = new List<countLicence>();
                countLicence cl = null;
                if (count > 0)
                {
                    AjouteDebug("generePDFCommandes P4");
                    // With several licences the groups are built by folding duplicates into their
                    // first occurrence. A single licence takes the simpler else branch below.
                    if (count > 1)
                    {
                        // The scratch copies Type2 and ScheduleLevelId2 get zeroed as duplicates
                        // are merged. Type and ScheduleLevelId themselves stay intact for the
                        // detail rows written later.
                        last = 0;
                        while (last < count)
                        {
                            res[0].lics[last].Type2 = res[0].lics[last].Type;
                            res[0].lics[last].ScheduleLevelId2 = res[0].lics[last].ScheduleLevelId;
                            last++;
                        }
                        last = 0;
                        while (last < count)
                        {
                            // A Type2 of 0 marks a licence whose type was already merged into an
                            // earlier entry, so it starts no new group. Example: types [5,7,5]
                            // with counts [2,1,3] give {5:5} and {7:1}, and the third entry's
                            // Type2 becomes 0.
                            if (res[0].lics[last].Type2 != 0)
                            {
                                cl = new countLicence();
                                cl.type = res[0].lics[last].Type2;
                                cl.count = res[0].lics[last].Nb_Licences;
                                // The inner scan only looks forward from last, so each distinct
                                // value is counted once, at its first position.
                                if (last < (count - 1))
                                {
                                    for (int i = last + 1; i < count; i++)
                                    {
                                        if (res[0].lics[i].Type2 == cl.type)
                                        {
                                            cl.count += res[0].lics[i].Nb_Licences;
                                            res[0].lics[i].Type2 = 0;
                                        }
                                    }
                                }
                                cll.Add(cl);
                            }
                            // Schedule levels are deduplicated the same way, but no quantity is
                            // summed. The entry only records which level needs a detail block.
                            if (res[0].lics[last].ScheduleLevelId2 != 0)
                            {
                                cl = new countLicence();
                                cl.type = res[0].lics[last].ScheduleLevelId2;
                                if (last < (count - 1))
                                {
                                    for (int i = last + 1; i < count; i++)
                                    {
                                        if (res[0].lics[i].ScheduleLevelId2 == cl.type)
                                        {
                                            res[0].lics[i].ScheduleLevelId2 = 0;
                                        }
                                    }
                                }
                                cll2.Add(cl);
                            }
                            // Comment groups are keyed by the comment text. Later licences with
                            // the same text have their Commentaires cleared on the order itself,
                            // so only the first of them keeps its comment in the detail rows.
                            if (res[0].lics[last].Commentaires != "")
                            {
                                cl = new countLicence();
                                cl.type = res[0].lics[last].ScheduleLevelId2;
                                cl.types = res[0].lics[last].Commentaires;
                                if (last < (count - 1))
                                {
                                    for (int i = last + 1; i < count; i++)
                                    {
                                        if (res[0].lics[i].Commentaires == cl.types)
                                        {
                                            res[0].lics[i].Commentaires = "";
                                        }
                                    }
                                }
                                cll3.Add(cl);
                            }
                            last++;
                        }
                    }
                    else
                    {
                        // A single licence yields exactly one entry in each of the three lists,
                        // taken straight from its original Type and ScheduleLevelId fields.
                        cl = new countLicence();
                        cl.type = res[0].lics[0].Type;
                        cl.count = res[0].lics[0].Nb_Licences;
                        cll.Add(cl);
                        cl = new countLicence();
                        cl.type = res[0].lics[0].ScheduleLevelId;
                        cll2.Add(cl);
                        string comment = res[0].lics[0].Commentaires;
                        string param1 = "";
                        if (comment != "")
                        {
                            // Only in this branch is the comment split at its first ';'. The part
                            // before the ';' becomes the group label and the rest goes into
                            // param1, which is later written in column E of the renewal section.
                            // Example: "Cmd42;Remise" gives types "Cmd42" and param1 "Remise".
                            int n = comment.IndexOf(';');
                            if (n != -1)
                            {
                                param1 = comment.Substring(n + 1);
                                comment = comment.Substring(0, n);
                            }
                        }
                        cl = new countLicence();
                        cl.types = comment;
                        cl.param1 = param1;
                        cll3.Add(cl);
                    }
                    if (cll.Count > 0)
                    {
                        last = 0;
                        while (last < cll.Count)
                        {
                            // Type ids are replaced by their reference labels before sorting, so
                            // the sort can use the labels. The order itself comes from
                            // countLicence's own comparison.
                            cll[last].types = getTypeSFromType(lp, cll[last].type);
                            last++;
                        }
                        cll.Sort();
                    }
                    if (cll2.Count > 0)
                    {
                        last = 0;
                        while (last < cll2.Count)
                        {
                            // Each level id is given its full level name from the helper before
                            // the level groups are sorted.
                            cll2[last].types = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, cll2[last].type);
                            last++;
                        }
                        cll2.Sort();
                    }
                    if (cll3.Count > 0)
                    {
                        cll3.Sort();
                    }
                }
                AjouteDebug("generePDFCommandes P5");
                // The workbook is disposed when the using block ends, including when an exception
                // leaves it early.
                using (Workbook workbook = new Workbook())
                {
                    // The template path comes from the configuration object stored in the
                    // application state of the current HTTP context, so this code needs a live
                    // request context.
                    configuration myConfiguration = HttpContext.Current.Application["Configuration"] as configuration;
                    string excelCommandesFacture = myConfiguration.applicationDir + "\\" + "excelCommandesFacture.xlsx";
                    workbook.LoadDocument(excelCommandesFacture, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
                    Worksheet worksheet = workbook.Worksheets[0];
                    workbook.Worksheets.ActiveWorksheet = workbook.Worksheets[0];
                    // Setting the unit to points before writing matches the later per-sheet resets
                    // of the same setting.
                    workbook.Unit = DevExpress.Office.DocumentUnit.Point;
                    string cellStr = "";
                    Cell cl1 = null;
                    // The summary sheet and the renewal-order section are written only when at
                    // least one product type was grouped. Both depend on the lists built above.
                    if (cll.Count > 0)
                    {
                        AjouteDebug("generePDFCommandes P6");
                        // BeginUpdate and EndUpdate batch the DevExpress cell writes for worksheet
                        // 0. Every BeginUpdate here is matched before the next worksheet is
                        // started.
                        workbook.BeginUpdate();

                        // last is the current 1-based row number, and each cell address is built
                        // as column letter plus row. The title goes in A1, the header in row 3 and
                        // the type totals from row 4. Example: two types fill rows 4 and 5, and
                        // the first level block then starts at row 8.
                        last = 1;
                        cellStr = "A" + last.ToString();
                        cl1 = worksheet.Cells[cellStr];
                        cl1.Value = "Récapitulatif des Commandes de Licences TVTools pour le mois: " + datec;
                        // Adding 2 leaves one blank row between blocks. The same spacing is used
                        // after each block below.
                        last += 2;

                        cellStr = "A" + last.ToString();
                        cl1 = worksheet.Cells[cellStr];
                        cl1.Value = "Qtes";
                        cellStr = "B" + last.ToString();
                        cl1 = worksheet.Cells[cellStr];
                        cl1.Value = "Référence";
                        last++;
                        // One row per product type, with the summed quantity written as text in
                        // column A and the reference label in column B.
                        for (int i = 0; i < cll.Count; i++)
                        {
                            cellStr = "A" + last.ToString();
                            cl1 = worksheet.Cells[cellStr];
                            cl1.Value = cll[i].count.ToString();

                            cellStr = "B" + last.ToString();
                            cl1 = worksheet.Cells[cellStr];
                            cl1.Value = cll[i].types;
                            last++;
                        }
                        AjouteDebug("P3");
                        last += 2;
                        for (int i = 0; i < cll2.Count; i++)
                        {
                            cellStr = "A" + last.ToString();
                            cl1 = worksheet.Cells[cellStr];
                            cl1.Value = "Niveau: " + cll2[i].types;
                            last++;

                            // The level's record is looked up again through SQL by company, user
                            // and level id. Only the first result is used, and the address rows
                            // are written only when a record comes back.
                            List<ScheduleLevels> sll2 = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, cll2[i].type);
                            if (sll2 != null && sll2.Count > 0)
                            {
                                ScheduleLevels sl = sll2[0];
                                // putArgument is called on the record before its Societe and
                                // address fields are read. The same pattern is used for every
                                // record read below.
                                sl.putArgument();

                                // Records whose jjID equals 2399 get no company or address rows.
                                // Each of the other address lines is written only when its own
                                // field is non-empty, and the postal line needs both postal code
                                // and city.
                                if (sl.jjID != 2399)
                                {
                                    if (sl.Societe != "")
                                    {
                                        cellStr = "B" + last.ToString();
                                        cl1 = worksheet.Cells[cellStr];
                                        cl1.Value = "Société: " + sl.Societe;
                                        last++;
                                    }
                                    if (sl.adresse != "")
                                    {
                                        cellStr = "C" + last.ToString();
                                        cl1 = worksheet.Cells[cellStr];
                                        cl1.Value = sl.adresse;
                                        last++;
                                    }
                                    if (sl.codePostal != "" && sl.ville != "")
                                    {
                                        cellStr = "C" + last.ToString();
                                        cl1 = worksheet.Cells[cellStr];
                                        cl1.Value = sl.codePostal + " " + sl.ville;
                                        last++;
                                    }
                                }
                            }

                            // A header row for columns D to H follows the address lines, then one
                            // detail row for each licence of the order at this level.
                            cellStr = "D" + last.ToString();
                            cl1 = worksheet.Cells[cellStr];
                            cl1.Value = "Qte";
                            cellStr = "E" + last.ToString();
                            cl1 = worksheet.Cells[cellStr];
                            cl1.Value = "Référence";

                            cellStr = "F" + last.ToString();
                            cl1 = worksheet.Cells[cellStr];
                            cl1.Value = "Code";
                            cellStr = "G" + last.ToString();
                            cl1 = worksheet.Cells[cellStr];
                            cl1.Value = "Expiration";
                            cellStr = "H" + last.ToString();
                            cl1 = worksheet.Cells[cellStr];
                            cl1.Value = "Commentaires";
                            last++;
                            // The detail rows are matched on the original ScheduleLevelId rather
                            // than the scratch copy, so every licence of the level is listed,
                            // including the ones zeroed during grouping.
                            for (int j = 0; j < count; j++)
                            {
                                if (res[0].lics[j].ScheduleLevelId == cll2[i].type)
                                {
                                    cellStr = "D" + last.ToString();
                                    cl1 = worksheet.Cells[cellStr];
                                    cl1.Value = res[0].lics[j].Nb_Licences;

                                    cellStr = "E" + last.ToString();
                                    cl1 = worksheet.Cells[cellStr];
                                    cl1.Value = getTypeSFromType(lp, res[0].lics[j].Type);

                                    cellStr = "F" + last.ToString();
                                    cl1 = worksheet.Cells[cellStr];
                                    cl1.Value = res[0].lics[j].Code;
                                    cellStr = "G" + last.ToString();
                                    cl1 = worksheet.Cells[cellStr];
                                    cl1.Value = res[0].lics[j].Date_Expiration;
                                    cellStr = "H" + last.ToString();
                                    cl1 = worksheet.Cells[cellStr];
                                    cl1.Value = res[0].lics[j].Commentaires;
                                    last++;
                                }
                            }
                            last += 2;
                        }
                        workbook.EndUpdate();

                        // The renewal-order section goes to worksheet 6, so the template must have
                        // at least seven sheets. Otherwise the index throws and the method returns
                        // "Error".
                        if (doitAjouterRenouvellement)
                        {
                            worksheet = workbook.Worksheets[6];
                            workbook.BeginUpdate();
                            last = 1;
                            for (int i = 0; i < cll3.Count; i++)
                            {
                                cellStr = "B" + last.ToString();
                                cl1 = worksheet.Cells[cellStr];
                                cl1.Value = cll3[i].types;
                                last++;
                                // autreC is the label written under each comment group. The
                                // company name is preferred, then the level's name, and finally a
                                // fixed French text when no level record is found.
                                string autreC = "";
                                // The level id looked up here is the one stored in the comment
                                // group's type field when the group was built.
                                List<ScheduleLevels> sll2 = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, cll3[i].type);
                                if (sll2 != null && sll2.Count > 0)
                                {
                                    ScheduleLevels sl = sll2[0];
                                    sl.putArgument();
                                    if (sl.jjID != 2399)
                                    {
                                        if (sl.Societe != "")
                                        {
                                            autreC = sl.Societe;
                                        }
                                    }
                                    if (autreC == "") autreC = sl.name;
                                }
                                if(autreC=="")
                                        autreC="aucun niveau de grille associé";

                                cellStr = "B" + last.ToString();
                                cl1 = worksheet.Cells[cellStr];
                                cl1.Value = autreC;
                                last++;
                                // Licences are picked by comparing their original ScheduleLevelId
                                // with the group's type, which is the same rule as the level
                                // blocks on sheet 0.
                                for (int j = 0; j < count; j++)
                                {
                                    if (res[0].lics[j].ScheduleLevelId == cll3[i].type)
                                    {
                                        cellStr = "A" + last.ToString();
                                        cl1 = worksheet.Cells[cellStr];
                                        cl1.Value = res[0].lics[j].Nb_Licences;

                                        cellStr = "B" + last.ToString();
                                        cl1 = worksheet.Cells[cellStr];
                                        cl1.Value = getTypeSFromType(lp, res[0].lics[j].Type);

                                        cellStr = "C" + last.ToString();
                                        cl1 = worksheet.Cells[cellStr];
                                        cl1.Value = res[0].lics[j].Code;
                                        cellStr = "D" + last.ToString();
                                        cl1 = worksheet.Cells[cellStr];
                                        cl1.Value = res[0].lics[j].Date_Expiration;

                                        // param1 is only non-empty when it was set by the
                                        // single-licence split above. For other groups column E
                                        // stays blank unless countLicence supplies a default.
                                        if (cll3[i].param1 != "")
                                        {
                                            cellStr = "E" + last.ToString();
                                            cl1 = worksheet.Cells[cellStr];
                                            cl1.Value = cll3[i].param1;
                                        }
                                        last++;
                                    }
                                }

                                // Each comment group ends with a bold subtotal label in column B
                                // and no computed sum, followed by one blank row.
                                cellStr = "B" + last.ToString();
                                cl1 = worksheet.Cells[cellStr];
                                DevExpress.Spreadsheet.SpreadsheetFont sf = cl1.Font;
                                sf.Bold = true;
                                cl1.Value = "Sous-total COMMANDE " + cll3[i].types;
                                last += 2;
                            }
                            workbook.EndUpdate();
                        }
                    }

                    // The renewal sheets and the device comparison are written whenever renewals
                    // are requested, even when the summary block above was skipped.
                    if (doitAjouterRenouvellement)
                    {
                        AjouteDebug("generePDFCommandes P7");
                        // All licences are fetched here, not just those of the current order. They
                        // are then split into four monthly windows.
                        List<LLicence1> res2 = getAllLicences(v,1083);

                        if (res2!=null && res2.Count > 0)
                        {
                            AjouteDebug("generePDFCommandes P8");

                            // The time of day is dropped so that the windows start at midnight and
                            // a licence expiring today still falls inside the first window.
                            DateTime currentDate = DateTime.Now;
                            currentDate = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day);
                            // Four consecutive windows, each one calendar month long, fill
                            // worksheets 1 to 4. Example: run on 15 March, the windows are 15
                            // Mar–15 Apr, 15 Apr–15 May, 15 May–15 Jun and 15 Jun–15 Jul.
                            for (int j = 0; j < 4;j++)
                            {
                                // The grouping lists are recreated for each window, so one month's
                                // groups never carry into the next.
                                List<LLicence1> lics2 = new List<LLicence1>();
                                cll = new List<countLicence>();
                                cll2 = new List<countLicence>();
                                cll3 = new List<countLicence>();
                                cl = null;
                                // The window is half-open. A licence expiring exactly on
                                // currentDate2 goes into the next month's window, not this one.
                                DateTime currentDate2 = currentDate.AddMonths(1);
                                for (int i = 0; i < res2.Count; i++)
                                {
                                    if (res2[i].Date_ExpirationD >= currentDate && res2[i].Date_ExpirationD < currentDate2)
                                    {
                                        res2[i].Type2 = res2[i].Type;
                                        res2[i].ScheduleLevelId2 = res2[i].ScheduleLevelId;
                                        // A missing level (0) is recoded as -1, so 0 can keep
                                        // meaning "already merged" in the folding loop while -1
                                        // marks licences that are grouped by their level name
                                        // instead.
                                        if (res2[i].ScheduleLevelId2 == 0)
                                            res2[i].ScheduleLevelId2 = -1;
                                        lics2.Add(res2[i]);
                                    }
                                }
                                // count is reused from here on as the number of licences in the
                                // current window, and the level and detail loops below depend on
                                // it.
                                count = lics2.Count;

                                if (count > 0)
                                {
                                    if (count > 1)
                                    {
                                        last = 0;
                                        while (last < count)
                                        {
                                            if (lics2[last].Type2 != 0)
                                            {
                                                cl = new countLicence();
                                                cl.type = lics2[last].Type2;
                                                cl.count = lics2[last].Nb_Licences;
                                                if (last < (count - 1))
                                                {
                                                    for (int i = last + 1; i < count; i++)
                                                    {
                                                        if (lics2[i].Type2 == cl.type)
                                                        {
                                                            cl.count += lics2[i].Nb_Licences;
                                                            lics2[i].Type2 = 0;
                                                        }
                                                    }
                                                }
                                                cll.Add(cl);
                                            }
                                            // After grouping by type, each licence either starts a
                                            // level group (a real id), starts a name group (-1),
                                            // or is skipped because an earlier licence with the
                                            // same value already took it (0).
                                            if (lics2[last].ScheduleLevelId2 != 0)
                                            {
                                                if (lics2[last].ScheduleLevelId2 != -1)
                                                {
                                                    cl = new countLicence();
                                                    cl.type = lics2[last].ScheduleLevelId2;
                                                    if (last < (count - 1))
                                                    {
                                                        for (int i = last + 1; i < count; i++)
                                                        {
                                                            if (lics2[i].ScheduleLevelId2 == cl.type)
                                                            {
                                                                lics2[i].ScheduleLevelId2 = 0;
                                                            }
                                                        }
                                                    }
                                                    cll2.Add(cl);
                                                }
                                                else
                                                {
                                                    // Licences without a level id are grouped by their
                                                    // ScheduleLevel text. The group stores
                                                    // ClientTVToolsId as its type, and this id later
                                                    // drives the client lookup.
                                                    cl = new countLicence();
                                                    cl.types = lics2[last].ScheduleLevel;
                                                    cl.type = lics2[last].ClientTVToolsId;
                                                    if (last < (count - 1))
                                                    {
                                                        for (int i = last + 1; i < count; i++)
                                                        {
                                                            // Duplicates of a name group are cancelled by
                                                            // zeroing their ScheduleLevelId2, which also keeps
                                                            // them from starting a level group when the outer
                                                            // loop reaches them.
                                                            if (lics2[i].ScheduleLevel == cl.types)
                                                            {
                                                                lics2[i].ScheduleLevelId2 = 0;
                                                            }
                                                        }
                                                    }
                                                    cll3.Add(cl);
                                                }
                                            }
                                            last++;
                                        }
                                    }
                                    else
                                    {
                                        // A lone licence in the window is grouped straight from
                                        // its original fields, and its level of 0 sends it to the
                                        // name group instead of a level group.
                                        cl = new countLicence();
                                        cl.type = lics2[0].Type;
                                        cl.count = lics2[0].Nb_Licences;
                                        cll.Add(cl);
                                        if (lics2[0].ScheduleLevelId != 0)
                                        {
                                            cl = new countLicence();
                                            cl.type = lics2[0].ScheduleLevelId;
                                            cll2.Add(cl);
                                        }
                                        else
                                        {
                                            cl = new countLicence();
                                            cl.types = lics2[0].ScheduleLevel;
                                            cl.type = lics2[0].ClientTVToolsId;
                                            cll3.Add(cl);
                                        }
                                    }
                                    if (cll.Count > 0)
                                    {
                                        last = 0;
                                        while (last < cll.Count)
                                        {
                                            cll[last].types = getTypeSFromType(lp, cll[last].type);
                                            last++;
                                        }
                                        cll.Sort();
                                    }
                                    if (cll2.Count > 0)
                                    {
                                        last = 0;
                                        while (last < cll2.Count)
                                        {
                                            cll2[last].types = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, cll2[last].type);
                                            last++;
                                        }
                                        cll2.Sort();
                                    }
                                    if (cll3.Count > 0)
                                    {
                                        cll3.Sort();
                                    }

                                    // Window j writes to worksheet j+1. A month with no expiring
                                    // licences leaves its sheet exactly as the template has it.
                                    worksheet = workbook.Worksheets[j+1];
                                    workbook.Unit = DevExpress.Office.DocumentUnit.Point;
                                    workbook.BeginUpdate();

                                    last = 1;
                                    cellStr = "A" + last.ToString();
                                    cl1 = worksheet.Cells[cellStr];
                                    // The title names the month of the window start in French, for
                                    // example "mars" for a window opening in March.
                                    cl1.Value = "Licences à renouveler pour le mois de " + currentDate.ToString("MMMM",culture);
                                    last += 2;

                                    cellStr = "A" + last.ToString();
                                    cl1 = worksheet.Cells[cellStr];
                                    cl1.Value = "Qtes";
                                    cellStr = "B" + last.ToString();
                                    cl1 = worksheet.Cells[cellStr];
                                    cl1.Value = "Référence";
                                    last++;
                                    for (int i = 0; i < cll.Count; i++)
                                    {
                                        cellStr = "A" + last.ToString();
                                        cl1 = worksheet.Cells[cellStr];
                                        cl1.Value = cll[i].count.ToString();

                                        cellStr = "B" + last.ToString();
                                        cl1 = worksheet.Cells[cellStr];
                                        cl1.Value = cll[i].types;
                                        last++;
                                    }
                                    AjouteDebug("P3 cll2.Count=" + cll2.Count);
                                    // The level blocks match the sheet 0 layout, except that the
                                    // heading also shows the numeric level id.
                                    if (cll2.Count > 0)
                                    {
                                        last += 2;
                                        for (int i = 0; i < cll2.Count; i++)
                                        {
                                            cellStr = "A" + last.ToString();
                                            cl1 = worksheet.Cells[cellStr];
                                            cl1.Value = "Niveau (id=" + cll2[i].type + "): " + cll2[i].types;
                                            last++;

                                            List<ScheduleLevels> sll2 = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, cll2[i].type);
                                            if (sll2 != null && sll2.Count > 0)
                                            {
                                                ScheduleLevels sl = sll2[0];
                                                sl.putArgument();

                                                if (sl.jjID != 2399)
                                                {
                                                    if (sl.Societe != "")
                                                    {
                                                        cellStr = "B" + last.ToString();
                                                        cl1 = worksheet.Cells[cellStr];
                                                        cl1.Value = "Société: " + sl.Societe;
                                                        last++;
                                                    }
                                                    if (sl.adresse != "")
                                                    {
                                                        cellStr = "C" + last.ToString();
                                                        cl1 = worksheet.Cells[cellStr];
                                                        cl1.Value = sl.adresse;
                                                        last++;
                                                    }
                                                    if (sl.codePostal != "" && sl.ville != "")
                                                    {
                                                        cellStr = "C" + last.ToString();
                                                        cl1 = worksheet.Cells[cellStr];
                                                        cl1.Value = sl.codePostal + " " + sl.ville;
                                                        last++;
                                                    }
                                                }
                                            }

                                            cellStr = "D" + last.ToString();
                                            cl1 = worksheet.Cells[cellStr];
                                            cl1.Value = "Qte";
                                            cellStr = "E" + last.ToString();
                                            cl1 = worksheet.Cells[cellStr];
                                            cl1.Value = "Référence";

                                            cellStr = "F" + last.ToString();
                                            cl1 = worksheet.Cells[cellStr];
                                            cl1.Value = "Code";
                                            cellStr = "G" + last.ToString();
                                            cl1 = worksheet.Cells[cellStr];
                                            cl1.Value = "Expiration";
                                            cellStr = "H" + last.ToString();
                                            cl1 = worksheet.Cells[cellStr];
                                            cl1.Value = "Commentaires";
                                            last++;
                                            // The inner index is j2 because j is still the month
                                            // counter of the outer loop.
                                            for (int j2 = 0; j2 < count; j2++)
                                            {
                                                if (lics2[j2].ScheduleLevelId == cll2[i].type)
                                                {
                                                    cellStr = "D" + last.ToString();
                                                    cl1 = worksheet.Cells[cellStr];
                                                    cl1.Value = lics2[j2].Nb_Licences;

                                                    cellStr = "E" + last.ToString();
                                                    cl1 = worksheet.Cells[cellStr];
                                                    cl1.Value = getTypeSFromType(lp, lics2[j2].Type);

                                                    cellStr = "F" + last.ToString();
                                                    cl1 = worksheet.Cells[cellStr];
                                                    cl1.Value = lics2[j2].Code;
                                                    cellStr = "G" + last.ToString();
                                                    cl1 = worksheet.Cells[cellStr];
                                                    cl1.Value = lics2[j2].Date_Expiration;
                                                    cellStr = "H" + last.ToString();
                                                    cl1 = worksheet.Cells[cellStr];
                                                    cl1.Value = lics2[j2].Commentaires;
                                                    last++;
                                                }
                                            }
                                            last += 2;
                                        }
                                    }
                                    AjouteDebug("P3 cll3.Count=" + cll3.Count);
                                    // Name groups list licences that have no schedule level id.
                                    // Their address comes from a remote client service instead of
                                    // the level table.
                                    if (cll3.Count > 0)
                                    {
                                        last += 2;
                                        for (int i = 0; i < cll3.Count; i++)
                                        {
                                            cellStr = "A" + last.ToString();
                                            cl1 = worksheet.Cells[cellStr];
                                            cl1.Value = "Niveau (id=0): " + cll3[i].types;
                                            last++;
                                            // A client id of 0 skips the remote lookup, and only
                                            // the heading and the licence rows are written.
                                            if (cll3[i].type!=0)
                                            {
                                                // WebClient.UploadValues sends the client id as a
                                                // form POST. A network or HTTP error throws and ends
                                                // the whole build with "Error".
                                                using (var wc = new System.Net.WebClient())
                                                {
                                                    var values2 = new NameValueCollection();
                                                    string temp0 = cll3[i].type.ToString();

                                                    values2.Add("idclient", temp0);

                                                    var response2 = wc.UploadValues("http://ns1.vendor.example/basetvt/ClientFinals/LitClient", values2);

                                                    MemoryStream s2 = new MemoryStream(response2);

                                                    // The reply is read as an XML-serialized list of
                                                    // ClientFinal1, and only the first client is used.
                                                    // An empty list is logged, and the block goes on
                                                    // without address rows.
                                                    var ser2 = new XmlSerializer(typeof(List<ClientFinal1>));
                                                    List<ClientFinal1> cfl = (List<ClientFinal1>)ser2.Deserialize(s2);

                                                    if (cfl != null && cfl.Count > 0)
                                                    {
                                                        if (cfl[0].Societe != "")
                                                        {
                                                            cellStr = "B" + last.ToString();
                                                            cl1 = worksheet.Cells[cellStr];
                                                            cl1.Value = "Société: " + cfl[0].Societe;
                                                            last++;
                                                        }
                                                        if (cfl[0].Adresse != "")
                                                        {
                                                            cellStr = "C" + last.ToString();
                                                            cl1 = worksheet.Cells[cellStr];
                                                            cl1.Value = cfl[0].Adresse;
                                                            last++;
                                                        }
                                                        if (cfl[0].CP != "" && cfl[0].Ville != "")
                                                        {
                                                            cellStr = "C" + last.ToString();
                                                            cl1 = worksheet.Cells[cellStr];
                                                            cl1.Value = cfl[0].CP + " " + cfl[0].Ville;
                                                            last++;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        AjouteDebug("type=" + cll3[i].type+" answer NOT OK");
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                AjouteDebug("type=0");

                                            }

                                            cellStr = "D" + last.ToString();
                                            cl1 = worksheet.Cells[cellStr];
                                            cl1.Value = "Qte";
                                            cellStr = "E" + last.ToString();
                                            cl1 = worksheet.Cells[cellStr];
                                            cl1.Value = "Référence";
                                            cellStr = "F" + last.ToString();
                                            cl1 = worksheet.Cells[cellStr];
                                            cl1.Value = "Commande";
                                            cellStr = "G" + last.ToString();
                                            cl1 = worksheet.Cells[cellStr];
                                            cl1.Value = "Code";
                                            cellStr = "H" + last.ToString();
                                            cl1 = worksheet.Cells[cellStr];
                                            cl1.Value = "Expiration";
                                            cellStr = "I" + last.ToString();
                                            cl1 = worksheet.Cells[cellStr];
                                            cl1.Value = "Commentaires";
                                            last++;
                                            for (int j2 = 0; j2 < count; j2++)
                                            {
                                                // A licence belongs to the name group when its level
                                                // text matches the group and it has no level id.
                                                // This keeps out licences of a level group that
                                                // happen to share the same text.
                                                if (lics2[j2].ScheduleLevel == cll3[i].types && lics2[j2].ScheduleLevelId==0)
                                                {
                                                    cellStr = "D" + last.ToString();
                                                    cl1 = worksheet.Cells[cellStr];
                                                    cl1.Value = lics2[j2].Nb_Licences;

                                                    cellStr = "E" + last.ToString();
                                                    cl1 = worksheet.Cells[cellStr];
                                                    cl1.Value = getTypeSFromType(lp, lics2[j2].Type);

                                                    cellStr = "F" + last.ToString();
                                                    cl1 = worksheet.Cells[cellStr];
                                                    cl1.Value = lics2[j2].commandName;

                                                    cellStr = "G" + last.ToString();
                                                    cl1 = worksheet.Cells[cellStr];
                                                    cl1.Value = lics2[j2].Code;
                                                    cellStr = "H" + last.ToString();
                                                    cl1 = worksheet.Cells[cellStr];
                                                    cl1.Value = lics2[j2].Date_Expiration;
                                                    cellStr = "I" + last.ToString();
                                                    cl1 = worksheet.Cells[cellStr];
                                                    cl1.Value = lics2[j2].Commentaires;
                                                    last++;
                                                }
                                            }
                                            last += 2;
                                        }
                                    }
                                    workbook.EndUpdate();
                                }
                                // The next window starts exactly where this one ended, so the four
                                // windows leave no gaps and never overlap.
                                currentDate = currentDate2;
                            }
                        }

                        AjouteDebug("!!A1");
                        // The device list is only used when it is non-empty. Otherwise worksheet 5
                        // is left untouched and the fact is logged.
                        List<everyWhereDatas> ewl = getEtatDiffuseurs(v);
                        if (ewl != null && ewl.Count > 0)
                        {
                            AjouteDebug("!!A2");
                            // This dictionary of levels serves two purposes: it is the set of rows
                            // to report, and it is the parent table for walking up the level tree.
                            Dictionary<int, ScheduleLevels> ll = v.myTVTHelper.getScheduleLevels(v.tvtUser, true);
                            if (ll != null && ll.Count > 0)
                            {
                                // Worksheet 5 compares, level by level, the active licence slots
                                // against the number of devices placed under that level.
                                worksheet = workbook.Worksheets[5];
                                workbook.Unit = DevExpress.Office.DocumentUnit.Point;
                                workbook.BeginUpdate();

                                last = 1;

                                cellStr = "A" + last.ToString();
                                cl1 = worksheet.Cells[cellStr];
                                cl1.Value = "Licences";
                                cellStr = "B" + last.ToString();
                                cl1 = worksheet.Cells[cellStr];
                                cl1.Value = "Devices";
                                cellStr = "C" + last.ToString();
                                cl1 = worksheet.Cells[cellStr];
                                cl1.Value = "Dev Verts";
                                cellStr = "D" + last.ToString();
                                cl1 = worksheet.Cells[cellStr];
                                cl1.Value = "Différence";
                                cellStr = "E" + last.ToString();
                                cl1 = worksheet.Cells[cellStr];
                                cl1.Value = "Diff Verts";
                                cellStr = "F" + last.ToString();
                                cl1 = worksheet.Cells[cellStr];
                                cl1.Value = "Level";
                                last++;
                                // lastTotal and lastTotalV add up only the shortfalls, the levels
                                // where devices outnumber slots, for all devices and for state-3
                                // devices respectively.
                                int lastTotal = 0;
                                int lastTotalV = 0;
                                TVTLicence tl2 = new TVTLicence();
                                foreach (int key in ll.Keys)
                                {
                                    ScheduleLevels sl = ll[key];
                                    int count1 = 0;

                                    int devCount = 0;
                                    int devFCount = 0;
                                    // A level with no licence items gets no row at all, even if
                                    // devices are attached to it.
                                    List<TVTLicenceItem> tsl = v.myTVTHelper.TVT.tvtEVW.getTVTLicenceItemList(sl.compteur);
                                    if (tsl != null && tsl.Count > 0)
                                    {
                                        for (int i = 0; i < tsl.Count; i++)
                                        {
                                            tsl[i].putArgument();
                                            // Only items whose end date has not yet passed add
                                            // their nbreDiffs to the level's licensed slot count.
                                            if (tsl[i].dtEnd >= DateTime.Now)
                                            {
                                                count1 += tsl[i].nbreDiffs;
                                            }
                                        }
                                        for (int i = 0; i < ewl.Count; i++)
                                        {
                                            int currentLevel = ewl[i].computer.level;
                                            // A device is counted for a level if that level is its
                                            // own level or one of up to three ancestors above it.
                                            // Example: a device at level 12, where 12's parent is
                                            // 7 and 7's parent is 3, is counted for level 3 on the
                                            // third pass.
                                            for (int j = 0; j < 4; j++)
                                            {
                                                // A level value of 0 ends the walk, so devices with
                                                // no level, or with a chain that reaches 0, are
                                                // counted for no level.
                                                if (currentLevel == 0)
                                                    break;
                                                if (currentLevel == sl.compteur)
                                                {
                                                    devCount++;
                                                    // Devices in state 3 are also counted in devFCount,
                                                    // which is shown in the "Dev Verts" column.
                                                    if (ewl[i].state == 3)
                                                    {
                                                        devFCount++;
                                                    }
                                                    break;
                                                }

                                                // The walk moves up by finding the level whose
                                                // compteur equals the current value and taking its
                                                // level field as the parent. If several entries
                                                // match, the last one found wins.
                                                bool foundsl = false;
                                                foreach (int ik in ll.Keys)
                                                {
                                                    if (ll[ik].compteur == currentLevel)
                                                    {
                                                        foundsl = true;
                                                        currentLevel = ll[ik].level;
                                                    }

                                                }
                                                // When the current value is not a known level the
                                                // walk stops, and the device is not counted for this
                                                // level.
                                                if (!foundsl)
                                                {
                                                    AjouteDebug("foundsl == false for level=" + currentLevel);
                                                    break;
                                                }
                                            }
                                        }
                                        // The level name is taken from the dictionary already
                                        // loaded, so no new query is made for each row.
                                        string lname = v.myTVTHelper.getFullScheduleLevelName(ll, sl.compteur);
                                        AjouteDebug("level=" +lname+ " count=" + count1 + " devCount=" + devCount);

                                        cellStr = "A" + last.ToString();
                                        cl1 = worksheet.Cells[cellStr];
                                        cl1.Value = count1;
                                        cellStr = "B" + last.ToString();
                                        cl1 = worksheet.Cells[cellStr];
                                        cl1.Value = devCount;
                                        cellStr = "C" + last.ToString();
                                        cl1 = worksheet.Cells[cellStr];
                                        cl1.Value = devFCount;
                                        // The difference columns are filled only when devices
                                        // exceed slots. Example: 5 slots, 8 devices and 6 in state
                                        // 3 give D=3 and E=1, while a level with spare slots
                                        // leaves both blank.
                                        if (count1 < devCount)
                                        {
                                            int diff = devCount - count1;
                                            cellStr = "D" + last.ToString();
                                            cl1 = worksheet.Cells[cellStr];
                                            cl1.Value = diff;
                                            lastTotal += diff;
                                        }
                                        if (count1 < devFCount)
                                        {
                                            int diff = devFCount - count1;
                                            cellStr = "E" + last.ToString();
                                            cl1 = worksheet.Cells[cellStr];
                                            cl1.Value = diff;
                                            lastTotalV += diff;
                                        }

                                        cellStr = "F" + last.ToString();
                                        cl1 = worksheet.Cells[cellStr];
                                        cl1.Value = lname;
                                        last++;
                                    }
                                }
                                // The totals row comes after one blank row following the last
                                // level row.
                                last += 2;

                                cellStr = "A" + last.ToString();
                                cl1 = worksheet.Cells[cellStr];
                                cl1.Value = "total du:";
                                cellStr = "B" + last.ToString();
                                cl1 = worksheet.Cells[cellStr];
                                cl1.Value = lastTotal;
                                cellStr = "C" + last.ToString();
                                cl1 = worksheet.Cells[cellStr];
                                cl1.Value = "total duV:";
                                cellStr = "D" + last.ToString();
                                cl1 = worksheet.Cells[cellStr];
                                cl1.Value = lastTotalV;

                                workbook.EndUpdate();
                            }
                            else
                            {
                                AjouteDebug("sll=null");
                            }
                        }
                        else
                        {
                            AjouteDebug("ewl=null");
                        }
                    }

                    // The output name uses the last hyphen-separated group of a new GUID, the 12
                    // hex digits at the end of the default format, so repeated exports do not
                    // overwrite each other.
                    Guid g = Guid.NewGuid();

                    string newFilename = g.ToString();
                    int last77 = newFilename.LastIndexOf('-');
                    if (last77 != -1)
                    {
                        newFilename = newFilename.Substring(last77 + 1);
                    }
                    string filename = "exportPourFacture_" + newFilename + ".xlsx";
                    // The file is written under the "bis" subfolder of mediasDir and returned
                    // through the same subfolder of mediasURL, so the saved path and the returned
                    // URL point to the same file.
                    string newDossier = mediasDir + "bis\\"+filename;
                    AjouteDebug("generePDFCommandes1 destFilename=" + newDossier);

                    // creeTousDirectory is called with the full destination path before the save.
                    creeTousDirectory(newDossier);
                    // The workbook is saved as OpenXml, and the returned name ends in .xlsx.
                    workbook.SaveDocument(newDossier, DevExpress.Spreadsheet.DocumentFormat.OpenXml);
                    filename = mediasURL + "bis/" + filename;
                    AjouteDebug("generePDFCommandes1 dest=" + filename);

                    return filename;
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged. The error then falls through to the
                // "Error" return below.
                AjouteDebug("generePDFCommandes1 Exception error:" + e.Message.ToString());
            }
            // Reached only after an exception. A successful build returns from inside the using
            // block.
            return "Error";
        } 
    }
}
