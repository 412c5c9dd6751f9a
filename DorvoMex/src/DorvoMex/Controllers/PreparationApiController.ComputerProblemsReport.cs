/*
 * Builds two reports about display players that the signed-in user may see, chosen by schedule
 * level. getComputerProblems and gereEtatDiffuseurs share the same access gate and the same level
 * test: the requested level is tried first, then up to five extra levels held in the user's rights
 * array. getComputerProblems loads problem records for the allowed players, keeps today's entries
 * in a grouped and sorted structure, writes them to a spreadsheet on disk, and returns the
 * unfiltered problem list. gereEtatDiffuseurs merges live player states into the stored players,
 * saves state changes, and returns the players with state 3 placed last.
 */
using DevExpress.Spreadsheet;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.UI;
using System.Web.Http;
using DorvoMex.Models;
using QuaviZo.sources;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : System.Web.Http.ApiController
    {
        /// <summary>
        /// Returns every problem record for the players the user may see, and as a side effect
        /// saves today's problems to a fixed xlsx file. excelName is only written to the debug log.
        /// Returns null when the user fails the gate, no player qualifies, or an exception occurs.
        /// </summary>
        [System.Web.Http.Authorize]
        [CompressFilter]
        [HttpPost]
        public IEnumerable<TVTComputerProblem> getComputerProblems(int level, string excelName = "")
        {
            try
            {
                // Each gate returns null with no log entry: no view bag, an empty email, no user,
                // or a zero at rights index 41.
                myViewBag mvb = getViewBag(true);
                if (mvb == null) return null;
                if (mvb.userEmail == "") return null;
                if (mvb.tvtUser == null) return null;
                if (mvb.tvtUser.R.rights[41] == 0) return null;
                // A level of 0 means the caller gave none, so the user's own starting level is
                // used instead.
                if (level == 0)
                {
                    level = mvb.tvtUser.startingLevel;
                }
                // The schedule-level map is needed by every level check below, so without it the
                // method logs and stops.
                Dictionary<int, ScheduleLevels> sll = mvb.myTVTHelper.getScheduleLevels(mvb.tvtUser);
                if (sll == null)
                {
                    AjouteDebug("getComputerProblems sll is null!!");
                    return null;
                }
                AjouteDebug("getComputerProblems name=" + excelName + " masterlevel=" + level);

                CultureInfo MyCultureInfo = new CultureInfo("fr-FR");

                // Loads the player list that both the filter below and the later lookup of device
                // details use.
                List<TVTComputer> tvtcl = mvb.myTVTHelper.TVT.tvtEVW.getTVTComputersSQL(0, "", 0);

                if (tvtcl == null || tvtcl.Count == 0)
                {
                    AjouteDebug("gereEtatDiffuseurs tvtcl=null!!");
                }
                // Collects the EVW counters of allowed players as a comma-separated list; counters
                // 12 and 40 give "12,40".
                string filtre = "";
                for (int i = 0; i < tvtcl.Count; i++)
                {
                    string s = tvtcl[i].PCName;
                    s = s.ToLower();
                    // Players whose level is 0 are left out of the filter.
                    if (tvtcl[i].Level == 0)
                    {
                        continue;
                    }

                    bool flag = false;
                    // A player is allowed if its level falls under the requested level.
                    flag = mvb.myTVTHelper.verifieSiLevelDansStartingLevel(sll, mvb.tvtUser, tvtcl[i].Level, level);
                    if (!flag)
                    {
                        // Otherwise, rights slots 460, 462, 464, 466 and 468 are read in turn;
                        // each nonzero slot is treated as another level, and the first one that
                        // contains the player ends the search.
                        int rr = 460;
                        for (int ij = 0; ij < 10; ij += 2)
                        {
                            if (mvb.tvtUser.R.rights[rr + ij] != 0)
                            {
                                int et = mvb.tvtUser.R.rights[rr + ij];
                                flag = mvb.myTVTHelper.verifieSiLevelDansStartingLevel(sll, mvb.tvtUser, tvtcl[i].Level, et);
                                if (flag)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    if (flag)
                    {
                        if (filtre != "") filtre += ",";
                        filtre += tvtcl[i].compteurEVW;
                    }
                }

                // With no allowed player there is nothing to query, so the method returns null
                // instead of a list.
                if (filtre == "")
                {
                    AjouteDebug("getComputerProblems res is null");
                    return null;
                }
                List<TVTComputerProblem> myList = mvb.myTVTHelper.TVT.tvtEVW.getTVTComputerProblemsSQL(0, filtre, 4);
                // Today's window runs from local midnight to the next midnight; a record stamped
                // at 14:30 today falls inside, and one at 00:00 tomorrow does not.
                DateTime strtoday = DateTime.Now;
                strtoday = new DateTime(strtoday.Year, strtoday.Month, strtoday.Day);
                DateTime strtomorrow = strtoday.AddDays(1);
                if (myList != null && myList.Count > 0)
                {
                    AjouteDebug("getComputerProblems tcpl.Count=" + myList.Count);
                    reportCpHead ll = new reportCpHead();
                    for (int i = 0; i < myList.Count; i++)
                    {
                        TVTComputer tcl = null;
                        // Finds the stored player with the same EVW counter to supply device
                        // details; when none matches, those fields are left unset.
                        for(int j = 0; j < tvtcl.Count; j++)
                        {
                            if (tvtcl[j].compteurEVW == myList[i].compteurEVW)
                            {
                                tcl = tvtcl[j];
                                tcl.putArgument();
                                break;
                            }
                        }
                        reportCp lirc = new reportCp();
                        // The level field carries the EVW counter and the name field carries the
                        // problem's mails text.
                        lirc.level = myList[i].compteurEVW;
                        lirc.name = myList[i].mails;
                        if(tcl != null)
                        {
                            lirc.version = tcl.version;
                            lirc.Brand = tcl.Brand;
                            lirc.Display = tcl.Display;
                            lirc.Hardware = tcl.Hardware;
                            lirc.AndroidVersion = tcl.androidVersion;
                            lirc.levelName = tcl.levelName;
                        }
                        // Each problem record gets its own report row holding exactly one info
                        // entry.
                        reportCpInfo lircf = new reportCpInfo();
                        lircf.counter = myList[i].compteur;
                        lircf.date = myList[i].stateDate;
                        lircf.info = myList[i].infos;
                        bool bb = false;
                        if (lircf.date >= strtoday && lircf.date < strtomorrow)
                        {
                            bb = true;
                        }
                        // Only today's records with info text are classified. The tests run in
                        // order and a later match overwrites an earlier one, so text containing
                        // both "should" and "background" ends up as "background". Both
                        // "stopped.emi" and "pause.emi" map to "stopped"; text with none of the
                        // keywords keeps a type this code never sets.
                        if (bb && lircf.info != null)
                        {
                            if (lircf.info.Contains("should"))
                            {
                                lircf.type = "should";
                            }
                            if (lircf.info.Contains("background"))
                            {
                                lircf.type = "background";
                            }
                            if (lircf.info.Contains("stopped.emi"))
                            {
                                lircf.type = "stopped";
                            }
                            if (lircf.info.Contains("pause.emi"))
                            {
                                lircf.type = "stopped";
                            }
                            lirc.infos.Add(lircf);
                            // Records with empty info text are given a type but never added to the
                            // report.
                            if (lircf.info != null && lircf.info != "")
                                ll.ajouteReportCp(lirc);
                        }
                    }
                    // Info entries inside each item and then the items themselves are sorted by
                    // their own comparison, so spreadsheet rows come out in that order.
                    if(ll.items.Count > 0)
                    {
                        for(int i = 0; i < ll.items.Count; i++)
                        {
                            ll.items[i].infos.Sort();
                        }
                        ll.items.Sort();
                        // Uses the first worksheet of a new workbook with points as the unit.
                        DevExpress.Spreadsheet.Workbook prtWb = new DevExpress.Spreadsheet.Workbook();
                        Worksheet prtWks = prtWb.Worksheets[0];

                        prtWb.Worksheets.ActiveWorksheet = prtWb.Worksheets[0];
                        prtWb.Unit = DevExpress.Office.DocumentUnit.Point;
                        // Cell writes are wrapped in BeginUpdate and EndUpdate so the workbook
                        // handles them as one batch.
                        prtWb.BeginUpdate();

                        string cellname = "";
                        // Header cells go in row 1, one letter at a time from A to J: Name,
                        // Version, Brand, Hardware, Date, Type, Infos, AndroidVersion, Schedule
                        // Level, Firmware.
                        char lettre = 'A';
                        cellname = lettre + "1";
                        Cell cell1 = prtWks.Cells[cellname];
                        cell1.Value = "Name";
                        lettre++;
                        cellname = lettre + "1";
                        cell1 = prtWks.Cells[cellname];
                        cell1.Value = "Version";
                        lettre++;
                        cellname = lettre + "1";
                        cell1 = prtWks.Cells[cellname];
                        cell1.Value = "Brand";
                        lettre++;
                        cellname = lettre + "1";
                        cell1 = prtWks.Cells[cellname];
                        cell1.Value = "Hardware";
                        lettre++;
                        cellname = lettre + "1";
                        cell1 = prtWks.Cells[cellname];
                        cell1.Value = "Date";
                        lettre++;
                        cellname = lettre + "1";
                        cell1 = prtWks.Cells[cellname];
                        cell1.Value = "Type";
                        lettre++;
                        cellname = lettre + "1";
                        cell1 = prtWks.Cells[cellname];
                        cell1.Value = "Infos";
                        lettre++;
                        cellname = lettre + "1";
                        cell1 = prtWks.Cells[cellname];
                        cell1.Value = "AndroidVersion";
                        lettre++;
                        cellname = lettre + "1";
                        cell1 = prtWks.Cells[cellname];
                        cell1.Value = "Schedule Level";
                        lettre++;
                        cellname = lettre + "1";
                        cell1 = prtWks.Cells[cellname];
                        cell1.Value = "Firmware";
                        lettre++;

                        // Column widths are given in characters for columns A through I.
                        prtWks.Columns["A"].WidthInCharacters = 40;
                        prtWks.Columns["B"].WidthInCharacters = 12;
                        prtWks.Columns["C"].WidthInCharacters = 12;
                        prtWks.Columns["D"].WidthInCharacters = 12;
                        prtWks.Columns["E"].WidthInCharacters = 20;
                        prtWks.Columns["F"].WidthInCharacters = 12;
                        prtWks.Columns["G"].WidthInCharacters = 100;
                        prtWks.Columns["H"].WidthInCharacters = 12;
                        prtWks.Columns["I"].WidthInCharacters = 80;

                        // Data starts on row 2, under the header.
                        int rowIndex = 2;
                        for (int i = 0; i < ll.items.Count; i++)
                        {
                            // Each info entry becomes its own row, so an item with three entries
                            // repeats its device fields on three rows.
                            for(int j = 0; j < ll.items[i].infos.Count; j++)
                            {
                                lettre = 'A';

                                cellname = lettre + rowIndex.ToString();
                                cell1 = prtWks.Cells[cellname];
                                cell1.Value = ll.items[i].name;
                                lettre++;


                                cellname = lettre + rowIndex.ToString();
                                cell1 = prtWks.Cells[cellname];
                                cell1.Value = ll.items[i].version;
                                lettre++;

                                cellname = lettre + rowIndex.ToString();
                                cell1 = prtWks.Cells[cellname];
                                cell1.Value = ll.items[i].Brand;
                                lettre++;

                                cellname = lettre + rowIndex.ToString();
                                cell1 = prtWks.Cells[cellname];
                                cell1.Value = ll.items[i].Hardware;
                                lettre++;

                                cellname = lettre + rowIndex.ToString();
                                cell1 = prtWks.Cells[cellname];
                                // Dates are written as text in day/month/year order with 24-hour
                                // time, not as spreadsheet date values.
                                cell1.Value = ll.items[i].infos[j].date.ToString("dd/MM/yyyy HH:mm:ss");
                                lettre++;

                                cellname = lettre + rowIndex.ToString();
                                cell1 = prtWks.Cells[cellname];
                                cell1.Value = ll.items[i].infos[j].type;
                                lettre++;

                                cellname = lettre + rowIndex.ToString();
                                cell1 = prtWks.Cells[cellname];
                                cell1.Value = ll.items[i].infos[j].info;
                                lettre++;

                                cellname = lettre + rowIndex.ToString();
                                cell1 = prtWks.Cells[cellname];
                                cell1.Value = ll.items[i].AndroidVersion;
                                lettre++;

                                cellname = lettre + rowIndex.ToString();
                                cell1 = prtWks.Cells[cellname];
                                cell1.Value = ll.items[i].levelName;
                                lettre++;

                                cellname = lettre + rowIndex.ToString();
                                cell1 = prtWks.Cells[cellname];
                                // Column J, headed Firmware, receives the item's Display value.
                                cell1.Value = ll.items[i].Display;
                                lettre++;

                                rowIndex++;
                            }
                        }

                        prtWb.EndUpdate();
                        // Every run writes to the same file name under mediasDir, overwriting the
                        // previous report.
                        string fileName = mediasDir + "bis\\excelReport.xlsx";
                        prtWb.SaveDocument(fileName, DevExpress.Spreadsheet.DocumentFormat.OpenXml);
                    }
                }
                // Returns every record from the query, including ones from other days, whether or
                // not a spreadsheet was written.
                return myList;
            }
            catch (Exception e)
            {
                // Any exception is logged with its message and the method falls through to return
                // null.
                if (e.Message != null) AjouteDebug("getComputerProblems error:" + e.Message);
            }
            return null;
        }

        /// <summary>
        /// Refreshes the stored state of each player the user may see from live status data, saves
        /// any change, and returns the players as web models. Uses the same gate, default level and
        /// level test as getComputerProblems; excelName is only logged.
        /// </summary>
        [System.Web.Http.Authorize]
        [HttpPost]
        public IEnumerable<DorvoMex.Models.TVTComputerWA> gereEtatDiffuseurs(int level, string excelName = "")
        {
            try
            {
                myViewBag mvb = getViewBag(true);
                if (mvb == null) return null;
                if (mvb.userEmail == "") return null;
                if (mvb.tvtUser == null) return null;
                if (mvb.tvtUser.R.rights[41] == 0) return null;
                if (level == 0)
                {
                    level = mvb.tvtUser.startingLevel;
                }
                Dictionary<int, ScheduleLevels> sll = mvb.myTVTHelper.getScheduleLevels(mvb.tvtUser);
                if (sll == null)
                {
                    AjouteDebug("gereEtatDiffuseurs sll is null!!");
                    return null;
                }
                AjouteDebug("gereEtatDiffuseurs name=" + excelName + " masterlevel=" + level);

                // Live status entries are matched to stored players by counter ID further down.
                List<everyWhereDatas> myList = getEtatDiffuseurs(mvb);

                CultureInfo MyCultureInfo = new CultureInfo("fr-FR");

                // Stays null until a player passes the level test, which tells the method whether
                // anything qualified.
                List<TVTComputer> tvtclres = null;

                List<TVTComputer> tvtcl = mvb.myTVTHelper.TVT.tvtEVW.getTVTComputersSQL(0, "", 0);

                if (tvtcl == null || tvtcl.Count == 0)
                {
                    AjouteDebug("gereEtatDiffuseurs tvtcl=null!!");
                }
                if (myList == null)
                {
                    AjouteDebug("gereEtatDiffuseurs myList=null!!");
                }
                else AjouteDebug("gereEtatDiffuseurs myList.count=" + myList.Count + " tvtcl.Count=" + tvtcl.Count);

                for (int i = 0; i < tvtcl.Count; i++)
                {
                    string s = tvtcl[i].PCName;
                    s = s.ToLower();
                    // Players are skipped when their level is 0, their name contains
                    // "zenbetec", or it starts with "_". The name is lowercased first, so the
                    // test ignores case.
                    if (tvtcl[i].Level == 0 || s.Contains("zenbetec") || s.StartsWith("_"))
                    {
                        continue;
                    }
                    // Same access rule as in getComputerProblems: the requested level first, then
                    // the extra levels at rights slots 460 through 468 in steps of 2.
                    bool flag = false;
                    flag = mvb.myTVTHelper.verifieSiLevelDansStartingLevel(sll, mvb.tvtUser, tvtcl[i].Level, level);
                    if(!flag)
                    {
                        int rr = 460;
                        for(int ij = 0; ij < 10; ij += 2)
                        {
                            if (mvb.tvtUser.R.rights[rr + ij] != 0)
                            {
                                int et = mvb.tvtUser.R.rights[rr + ij];
                                flag = mvb.myTVTHelper.verifieSiLevelDansStartingLevel(sll, mvb.tvtUser, tvtcl[i].Level, et);
                                if (flag)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    if (flag)
                    {
                        tvtcl[i].putArgument();
                        if (tvtclres == null) tvtclres = new List<TVTComputer>();
                        // Looks for the live entry whose counter ID equals the player's EVW
                        // counter; a player without a match is still returned with its stored
                        // state.
                        if (myList != null && myList.Count > 0)
                        {
                            for (int j = 0; j < myList.Count; j++)
                            {
                                if (tvtcl[i].compteurEVW == myList[j].computer.counterID)
                                {
                                    // 1 January 1900 serves as the marker for no parsed date; it
                                    // stays in place when S3 is empty or cannot be parsed.
                                    DateTime dt = new DateTime(1900, 1, 1);
                                    if (myList[j].computer.S3 != "")
                                    {
                                        string dateText = myList[j].computer.S3;
                                        // A ", Stop" suffix sets the player's stop flag and is cut
                                        // off, together with anything after it, so that only the
                                        // date part is parsed.
                                        if (dateText.Contains(", Stop"))
                                        {
                                            tvtcl[i].stop = true;
                                            int ij = dateText.IndexOf(", Stop");
                                            if (ij != -1)
                                            {
                                                dateText = dateText.Substring(0, ij);
                                            }
                                        }
                                        // The text must match day-month-year hour:minute exactly;
                                        // a parse failure is ignored and the marker date is kept.
                                        try
                                        {
                                            dt = DateTime.ParseExact(dateText, "dd-MM-yyyy HH:mm", MyCultureInfo);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    // Only a change of state is saved: a state record dated with
                                    // the parsed time, or with the current time when no date was
                                    // parsed, followed by an update of the player row.
                                    if (tvtcl[i].state != myList[j].state)
                                    {
                                        TVTComputerState tcs = new TVTComputerState();
                                        tcs.compteurC = tvtcl[i].compteur;
                                        tcs.compteurEVW = tvtcl[i].compteurEVW;
                                        tcs.state = myList[j].state;
                                        if (dt == new DateTime(1900, 1, 1))
                                        {
                                            tcs.stateDate = DateTime.Now;
                                        }
                                        else
                                        {
                                            tcs.stateDate = dt;
                                        }
                                        // The state record is written before the player's state
                                        // field is changed, and that new state is then saved with
                                        // the player.
                                        mvb.myTVTHelper.TVT.tvtEVW.updateOrCreateTVTComputerStatesSQL(tcs);
                                        tvtcl[i].state = myList[j].state;
                                        mvb.myTVTHelper.TVT.tvtEVW.TVTComputerUpdateSQL(tvtcl[i]);
                                    }
                                    // The raw S3 text and the parsed date are copied even when the
                                    // state has not changed.
                                    tvtcl[i].since = myList[j].computer.S3;
                                    tvtcl[i].sinceDate = dt;
                                    break;
                                }
                            }
                        }
                        tvtclres.Add(tvtcl[i]);
                    }
                }
                // When no player passed the level test the result list stays null, so the method
                // logs and returns null.
                if(tvtclres != null && tvtclres.Count > 0)
                {
                    List<DorvoMex.Models.TVTComputerWA> Items = new List<Models.TVTComputerWA>();
                    for(int i = 0; i < tvtclres.Count; i++)
                    {
                        // Players in state 3 are held back on the first pass and added on the
                        // second, so they end up after all others while each group keeps its
                        // original order.
                        if(tvtclres[i].state != 3) // on ne charge pas les désactivés
                        {
                            DorvoMex.Models.TVTComputerWA item = new DorvoMex.Models.TVTComputerWA();
                            item.putArgumentFromTVTComputer(tvtclres[i]);
                            Items.Add(item);
                        }
                    }
                    for (int i = 0; i < tvtclres.Count; i++)
                    {
                        if (tvtclres[i].state == 3)
                        {
                            DorvoMex.Models.TVTComputerWA item = new DorvoMex.Models.TVTComputerWA();
                            item.putArgumentFromTVTComputer(tvtclres[i]);
                            Items.Add(item);
                        }
                    }
                    return Items;
                }
                else
                {
                    AjouteDebug("gereEtatDiffuseurs tvtclRes is null or empty!!");
                }
            }
            catch (Exception e)
            {
                // Any exception is logged with its message and the method returns null.
                if (e.Message != null) AjouteDebug("gereEtatDiffuseurs error:" + e.Message);
            }
            return null;
        }
    }
}
