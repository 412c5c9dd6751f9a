/*
 * Builds a downloadable spreadsheet report of store levels, their devices and their licences, and
 * returns the report's URL in telrevexParams. norvanixExportDatas first checks the user and picks
 * a root level whose store levels form sll. It then reads a tracking workbook: the first sheet
 * gives device blocks per store, and the second gives renewal rows, each handed to trouveIE with
 * the store and renewal lists. Next it compares licence orders from getLCommandes1 with the
 * licence items held per level, and this step only logs. Last it fills a template workbook with a
 * summary sheet, a detail sheet, four yearly renewal sheets and a renewal list, then saves it
 * under a random name.
 */
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Policy;
using System.Web;
using System.Web.Security;
using QuaviZo.sources;
using DorvoMex.Models;


namespace DorvoMex.Controllers
{
  public partial class PreparationApiController : System.Web.Http.ApiController
  {
    /// <summary>
    /// Builds the export workbook for the store levels under a root. It returns null when the
    /// caller is not allowed or when no levels, computers or level dictionary are found, and
    /// otherwise returns telrevexParams carrying the result.
    /// </summary>
    private TELREVEXAwesomiumParams norvanixExportDatas(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
    {
      // Outer guard. Any exception thrown outside the inner try, including in the final workbook,
      // is logged, and the method then returns telrevexParams with command1 set to "error". The
      // early refusals above that point return null instead, and success returns "OK" with a URL,
      // so callers see three distinct outcomes.
      try
      {
        AjouteDebug("norvanixExportDatas");
        if (v == null || v.telrevexUser == null)
        {
          return null;
        }
        // Only an empty string is refused here; a null userEmail passes this test.
        if (v.userEmail == "")
        {
          return null;
        }
        // A zero at index 41 of the user's rights refuses the export. Any non-zero value allows
        // it.
        if (v.telrevexUser.R.rights[41] == 0)
        {
          return null;
        }

        // sll ends up holding the sorted store levels. Its order sets the row order of the summary
        // sheet, the detail sheet and every renewal sheet, and sll[0] picks the store for the last
        // sheet when the root is not one of the two fixed IDs.
        List<ScheduleLevels> sll = null;
        // var1 picks the root level. With 0 the root comes from the user's starting level: 12438
        // when that level's name contains "norvanix-danemark", 7823 otherwise.
        int rootOfStoreLevelID = telrevexParams.var1;
        if (rootOfStoreLevelID == 0)
        {
          rootOfStoreLevelID = 7823;
          string currentStartingLevel = getFullMediaItemName1(v, v.telrevexUser.startingLevelVideos);
          // The name is lower-cased so that the Contains test below matches regardless of case; a
          // null name leaves the root at 7823.
          if(currentStartingLevel != null ) currentStartingLevel = currentStartingLevel.ToLower();
          if (currentStartingLevel != null && currentStartingLevel.Contains("norvanix-danemark")) rootOfStoreLevelID = 12438;
        }
        AjouteDebug("norvanixExportDatas id=" + rootOfStoreLevelID);
        // The two fixed roots admit only a fixed list of accounts, and they filter the levels
        // returned by the query. Any other root ID skips both the account list and the filter. The
        // first address is compared exactly as written, while the others are compared after
        // lower-casing the user's email.
        if (rootOfStoreLevelID == 7823 || rootOfStoreLevelID == 12438)
        {
          // only for norvanix
          if (v.telrevexUser.email != "admin@vendor.example" &&
            v.telrevexUser.email.ToLower() != "store-dk@vendor.example" &&
            v.telrevexUser.email.ToLower() != "store@vendor.example" &&
            v.telrevexUser.email.ToLower() != "store-d@vendor.example" &&
            v.telrevexUser.email.ToLower() != "store-j@vendor.example")
          {
            return null;
          }

          // The fourth argument is 1 here and 0 in the branch for other roots, and this is the
          // only difference between the two queries.
          sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID,
            v.telrevexUser, rootOfStoreLevelID, 1, "");      // start with level 7823 (NORVANIX)
          if (sll != null && sll.Count != 0)
          {
            // The loop walks backwards so that RemoveAt(i) shifts only items that have already
            // been checked and no item is skipped.
            for (int i = sll.Count - 1; i >= 0; i--)
            {
              bool bOk = false;
              string sN = sll[i].name;
              // A level is kept when the fifth character of its name (index 4) is a dash, or when
              // its lower-cased name equals one of the four fixed names. For example, "ABCD-Paris"
              // is kept and "ABC-Paris" is removed. The length test guards the index on names
              // shorter than five characters.
              if (sN.Length > 4)
              {
                if (sN[4] == '-') bOk = true;
              }
              if (sN.ToLower() == "humelab") bOk = true;
              if (sN.ToLower() == "norvanix_rennes") bOk = true;
              if (sN.ToLower() == "norvanix_thias") bOk = true;
              if (sN.ToLower() == "norvanix_bs") bOk = true;
              if (!bOk)
              {
                sll.RemoveAt(i);
              }
            }
          }
          else
          {
            // An empty or null list is only logged here; the check after this branch then returns
            // null.
            AjouteDebug("norvanixExportDatas A nothing!");
          }
        }
        else
        {
          // for lyon li Part-Dieu 7846
          AjouteDebug("norvanixExportDatas A3");
          sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID,
            v.telrevexUser, rootOfStoreLevelID, 0, "");      //level descendants (7846)
        }
        // With no store levels the method returns null rather than an error result, the same as a
        // refused caller.
        if (sll == null || sll.Count == 0)
        {
          AjouteDebug("norvanixExportDatas sll is null!!");
          return null;
        }
        // List.Sort uses the comparison that ScheduleLevels itself defines. The output sheets then
        // follow this order.
        sll.Sort();              // sort everything!

        // el may be null or empty; every later use checks it first and simply skips the live-state
        // columns and counts in that case.
        List<everyWhereDatas> el = getEtatDiffuseurs(v);

        // All computers are fetched once. Each level later keeps only those that
        // verifieSiLevelDansStartingLevel places under it, so an empty result aborts the export
        // here.
        List<TELREVEXComputer> tvtcll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXComputersSQL(0, "", 0);
        if(tvtcll==null || tvtcll.Count==0)
        {
          AjouteDebug("norvanixExportDatas tvtcl is null!!");
          return null;
        }
        // sllD is used in two ways: to find a level by its lower-cased fullName when checking
        // orders, and to resolve a computer's level number to a fullName on the detail sheet.
        Dictionary<int, ScheduleLevels> sllD = v.myTELREVEXHelper.getScheduleLevels(v.telrevexUser, true);
        if(sllD == null)
        {
          AjouteDebug("norvanixExportDatas sllD is null!!");
          return null;
        }

        int totalLic = 0;
        // storeLevels gets one entry per header block of the tracking sheet. The detail and
        // renewal sheets only write stores that have such an entry, found by storeId equal to a
        // level's compteur.
        List<norvanixExportDatasC1> storeLevels = new List<norvanixExportDatasC1>();
        List<norvanixExportDatasC3> renewLicences = new List<norvanixExportDatasC3>();
        // Inner guard. If reading the tracking workbook fails partway, the error is logged and the
        // export continues with whatever storeLevels holds at that point, so the result can still
        // be "OK" with fewer store blocks.
        try
        {
          using (var workbook = new DevExpress.Spreadsheet.Workbook())
          {
            int prevID = 0;
            // 1900-01-01 stands in as the purchase date when column B is empty or does not hold a
            // real date value.
            DateTime dtDefault = new DateTime(1900, 1, 1);


            AjouteDebug("norvanixExportDatas F1");
            // The configuration comes from application state. If it is missing, the as-cast yields
            // null, and reading applicationDir throws into the inner catch, leaving storeLevels
            // empty.
            TELREVEXScheduler.sources.configuration myConfiguration1 = System.Web.HttpContext.Current.Application["Configuration"] as TELREVEXScheduler.sources.configuration;
            string fileName = myConfiguration1.applicationDir + "\\Suivi NORVANIX.xlsx";
            workbook.LoadDocument(fileName, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
            var worksheet = workbook.Worksheets[0];
            workbook.Worksheets.ActiveWorksheet = workbook.Worksheets[0];
            AjouteDebug("norvanixExportDatas F2");

            int i;
            string cell = "";
            string curStoreName = "";
            DevExpress.Spreadsheet.Cell A;
            i = 1;
            // Sheet 0 of the tracking workbook is read as blocks: a header row whose column A
            // starts with "NORVANIX", the store ID below it, then device rows until the next
            // header. The loop ends only once 100 rows in a row hold no header.
            while (true)
            {
              int j = 0;
              // The scan looks at most 100 rows down from row i and breaks with i on the header
              // row. If no header turns up in those 100 rows, j reaches 100 and the loop below
              // ends the whole read.
              for (j = 0; j < 100; j++)
              {
                cell = "A" + i.ToString();
                A = worksheet.Cells[cell];
                string A2 = A.Value.ToString();
                if(A2.StartsWith("NORVANIX"))
                {
                  curStoreName = A2;
                  break;
                }
                i++;
              }

              if (j >= 100) break;

              // The store ID is read from the row just under the header, and if that is blank or
              // not an integer, from the row after it. For example, a header in row 10 tries A11
              // and then A12.
              int j2 = i + 1;
              cell = "A" + j2.ToString();
              A = worksheet.Cells[cell];
              string A3 = A.Value.ToString();
              int iStoreID = 0;
              if (A3 != "")
              {
                try
                {
                  // A non-integer cell is swallowed by the empty catch and leaves iStoreID at 0,
                  // which then triggers the fallback.
                  iStoreID = int.Parse(A3);
                }
                catch { }
              }
              if(iStoreID == 0)
              {
                j2 = i + 2;
                cell = "A" + j2.ToString();
                A = worksheet.Cells[cell];
                A3 = A.Value.ToString();
                iStoreID = 0;
                if (A3 != "")
                {
                  try
                  {
                    iStoreID = int.Parse(A3);
                  }
                  catch { }
                }
                AjouteDebug("norvanixExportDatas !!! for " + curStoreName + " found ID=" + iStoreID);
              }

              // When neither row gives an ID, the block takes the previous block's ID, so two
              // blocks can share a storeId. A first block without an ID gets 0, which no level's
              // compteur is expected to match.
              if (iStoreID == 0)
              {
                iStoreID = prevID;
              }

              norvanixExportDatasC1 sl = new norvanixExportDatasC1();
              sl.storeId = iStoreID;
              sl.store = curStoreName;

              // The device loop starts on the header row itself, and j == 0 skips the header test
              // so that row does not end the block at once. The loop ends at the next header or
              // after 1000 rows, and i is left on that next header for the outer loop.
              j = 0;
              for (j = 0; j < 1000; j++)
              {
                //A:levelName,B:dateAchat,C:nomPlayer,D:numSerie,E:macAdress,F:licence,G:licence (effective),H,licence(commande)
                if (j != 0)
                {
                  cell = "A" + i.ToString();
                  A = worksheet.Cells[cell];
                  string A2 = A.Value.ToString();
                  if (A2.StartsWith("NORVANIX")) break;
                }
                string mac = "";
                string serialN = "";
                string nomP = "";
                string lic = "";
                cell = "D" + i.ToString();
                var B = worksheet.Cells[cell];
                string B2 = B.Value.ToString();
                // A row counts as a device only when column D is non-empty and does not start with
                // "num" in any case, which skips the column-title row of each block.
                if (B2 != "" && !B2.ToLower().StartsWith("num"))
                {
                  serialN = B2;
                  cell = "E" + i.ToString();
                  B = worksheet.Cells[cell];
                  B2 = B.Value.ToString();
                  // MACs are normalised by removing colons, trimming, then dropping leading
                  // underscores, so "_00:1A:2B " becomes "001A2B". The case is kept here, and
                  // later comparisons lower-case both sides.
                  B2 = B2.Replace(":", "");
                  B2 = B2.Trim();
                  B2 = B2.TrimStart('_');
                  mac = B2;
                  cell = "C" + i.ToString();
                  B = worksheet.Cells[cell];
                  B2 = B.Value.ToString();
                  nomP = B2.Trim();
                  cell = "F" + i.ToString();
                  B = worksheet.Cells[cell];
                  B2 = B.Value.ToString();
                  lic = B2.Trim();

                  cell = "B" + i.ToString();
                  B = worksheet.Cells[cell];
                  B2 = B.Value.ToString();
                  // Only a cell whose value is a real date is used. A date typed as text keeps the
                  // 1900-01-01 default.
                  DateTime dt = dtDefault;
                  if (B2 != "")
                  {
                    try
                    {
                      if (B.Value.IsDateTime)
                      {
                        DateTime dt2 = B.Value.DateTimeValue;
                        dt = dt2;
                      }
                    }
                    catch { }
                  }

                  norvanixExportDatasC2 sl2 = new norvanixExportDatasC2();
                  sl2.mac = mac;
                  sl2.serialNumber = serialN;
                  sl2.dateAchat = dt;
                  sl2.nomPlayer = nomP;
                  sl2.licence = lic;
                  sl.devices.Add(sl2);
                  // totalLic counts every device row accepted across all blocks of the tracking
                  // sheet.
                  totalLic++;
                }

                i++;
              }
              storeLevels.Add(sl);
              // This block's ID is remembered so that a following block with no readable ID falls
              // back to it.
              prevID = iStoreID;
            }   // while(true)

            // Each renewal licence name is normalised in place to match codes from the second
            // sheet: it is trimmed, leading underscores are dropped, dashes are removed and it is
            // lower-cased. For example, "_AB-12-CD " becomes "ab12cd". A null list would throw
            // here into the inner catch.
            List<TELREVEXLicenceItem> tvtll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXLicenceItemListSQL(0, 2, "");       // all renew licences for norvanix
            for (int i3 = 0; i3 < tvtll.Count; i3++)
            {
              string sN = tvtll[i3].name;
              sN = sN.Trim();
              sN = sN.TrimStart('_');
              sN = sN.Replace("-", "");
              tvtll[i3].name = sN.ToLower();
            }

            // The second sheet is scanned down column H for the next cell containing a dash. If
            // none appears within 100 rows, reading stops.
            worksheet = workbook.Worksheets[1];
            i = 1;
            while (true)
            {
              int j = 0;
              string licS = "";
              for (j = 0; j < 100; j++)
              {
                cell = "H" + i.ToString();
                A = worksheet.Cells[cell];
                licS = A.Value.ToString();
                if (licS != null && licS != "" && licS.Contains('-')) break;
                i++;
              }

              if (j >= 100) break;

              if (licS != null && licS != "" && licS.Contains('-'))
              {
                // licS2 is the normalised form, built the same way as the tvtll names, and is used
                // for matching. licS keeps the text as typed and later appears in the Licence
                // column of the renewal list.
                string licS2 = licS;
                licS2 = licS2.Trim();
                licS2 = licS2.TrimStart('_');
                licS2 = licS2.Replace("-", "");
                licS2 = licS2.ToLower();
                // Each renewal row has its own guard. A row whose cells cannot be read as expected
                // is logged and skipped without stopping the scan.
                try
                {
                  norvanixExportDatasC3 sl2 = new norvanixExportDatasC3();
                  sl2.licence = licS2;
                  sl2.licence2 = licS;
                  cell = "A" + i.ToString();
                  A = worksheet.Cells[cell];
                  sl2.dateAchat = A.Value.DateTimeValue;
                  cell = "F" + i.ToString();
                  A = worksheet.Cells[cell];
                  sl2.dateRelance = A.Value.DateTimeValue;
                  cell = "G" + i.ToString();
                  A = worksheet.Cells[cell];
                  sl2.dateExpiration = A.Value.DateTimeValue;
                  cell = "B" + i.ToString();
                  A = worksheet.Cells[cell];
                  sl2.numeroCommande = A.Value.ToString();
                  cell = "C" + i.ToString();
                  A = worksheet.Cells[cell];
                  sl2.refQuarolio = A.Value.ToString();
                  cell = "D" + i.ToString();
                  A = worksheet.Cells[cell];
                  sl2.refInterne = A.Value.ToString();
                  cell = "E" + i.ToString();
                  A = worksheet.Cells[cell];
                  // The quantity comes from the cell's numeric value cast to int, which drops any
                  // fraction, so 2.9 becomes 2.
                  sl2.Qte = (int)A.Value.NumericValue;
                  // The parsed row is handed to trouveIE together with the store blocks, the
                  // renewal list and the normalised licence items.
                  norvanixExportDatasC1 il = trouveIE(storeLevels, renewLicences, tvtll, sl2);
                }
                catch(Exception ex)
                {
                  AjouteDebug("norvanixExportDatas Exception error11:" + ex.Message);
                }
              }
              // Moving past the matched row makes the next scan begin below it. Without this step
              // the same row would be found forever.
              i++;
            }
          }
        }
        catch (Exception ex)
        {
          AjouteDebug("norvanixExportDatas Exception error1:" + ex.Message);
        }

        // Licences from chercheLicenses feed getLCommandes1. A failure leaves lp null, which is
        // only logged, and null is still passed on.
        List<Produit1> lp = null;
        try
        {
          lp = chercheLicenses(true, 0).ToList();
        }
        catch { }
        if (lp == null)
        {
          AjouteDebug("norvanixExportDatas lp=null!!");
        }

        // dtNow is today at midnight. It fills "Last Connected Date" for devices matched in el.
        DateTime dtNow = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

        // This whole order check only writes debug lines and the two counters. Nothing from it
        // reaches the exported workbook.
        List<LCommande> commandes = getLCommandes1(v, lp, 2, 2113);     // from TELREVEX commandes
        if(commandes!=null && commandes.Count>0)
        {
          AjouteDebug("norvanixExportDatas A1 commandes.Count=" + commandes.Count);
          int licCount = 0;
          int licCountN = 0;
          for (int i4 = 0; i4 < commandes.Count; i4++)
          {
            LCommande lc = commandes[i4];
            if (lc.lics != null && lc.lics.Count > 0)
            {
              for (int i5 = 0; i5 < lc.lics.Count; i5++)
              {
                ScheduleLevels sl = null;
                string currentScheduleLevel = lc.lics[i5].ScheduleLevel.ToLower();
                // An order line with an empty level name cannot be mapped to a level and is logged
                // and skipped.
                if (currentScheduleLevel == "")
                {
                  AjouteDebug("!!!norvanixExportDatas not normal for command id=" + lc.CommandeId + " date achat=" + lc.Date_Achat_Licences +
                    " commentaire=" + lc.Commentaires);
                  AjouteDebug("!!!norvanixExportDatas no schedule level name");
                  continue;
                }

                // The loop does not break, so if several levels share the same fullName, the last
                // one visited wins.
                foreach (int level in sllD.Keys)
                {
                  if (sllD[level].fullName.ToLower() == currentScheduleLevel)
                  {
                    sl = sllD[level];
                  }
                }
                if (sl == null)
                {
                  AjouteDebug("!!!norvanixExportDatas not normal for command id=" + lc.CommandeId + " date achat=" + lc.Date_Achat_Licences +
                    " commentaire=" + lc.Commentaires);
                  AjouteDebug("!!!norvanixExportDatas no schedule level found for " + currentScheduleLevel);
                  continue;
                }

                // The licence items of the matched level are fetched with its compteur, and the
                // order's code is looked for among their names.
                List<TELREVEXLicenceItem> ltv = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXLicenceItemList(sl.compteur);

                if (ltv != null && ltv.Count > 0)
                {
                  string code1 = lc.lics[i5].Code;
                  // A code matches when an item's name equals either the code as given or the form
                  // returned by convertToLicenceWithMinus.
                  string code2 = convertToLicenceWithMinus(code1);

                  int itv = -1;
                  for (int i6 = 0; i6 < ltv.Count; i6++)
                  {
                    if (ltv[i6].name == code1 || ltv[i6].name == code2)
                    {
                      itv = i6;
                      break;
                    }
                  }
                  if (itv == -1)
                  {
                    AjouteDebug("NorvanixExportDatas for command id=" + lc.CommandeId + " date achat=" + lc.Date_Achat_Licences + " nbre Licence=" + lc.lics[i5].Nb_Licences + " for + " + currentScheduleLevel + " id=" + sl.compteur);
                    AjouteDebug("!!!norvanixExportDatas licence not found1 in BraraLin Database for code=" + lc.lics[i5].Code);
                    // licCount grows by one for each problem found: a code not found, a different
                    // device number or a different end date, so one licence can add two. licCountN
                    // adds the ordered licence number only for a count difference or a level with
                    // no items, not for a code that was not found.
                    licCount++;
                    continue;
                  }
                  {

                    // putArgument runs on the item before its nbreDiffs and dtEnd are read. The
                    // same order is used everywhere below where these fields are compared or
                    // written.
                    ltv[itv].putArgument();

                    if (ltv[itv].nbreDiffs != lc.lics[i5].Nb_Licences)
                    {
                      licCount++;
                      licCountN += lc.lics[i5].Nb_Licences;

                      AjouteDebug("NorvanixExportDatas for command id=" + lc.CommandeId + " date achat=" + lc.Date_Achat_Licences + " nbre Licence=" + lc.lics[i5].Nb_Licences + " for + " + currentScheduleLevel + " id=" + sl.compteur);
                      AjouteDebug("!!!norvanixExportDatas for licence=" + lc.lics[i5].Code + " found difference " + ltv[itv].nbreDiffs + " " + lc.lics[i5].Nb_Licences);
                    }
                    if (ltv[itv].dtEnd != lc.lics[i5].Date_ExpirationD)
                    {
                      licCount++;
                      AjouteDebug("NorvanixExportDatas for command id=" + lc.CommandeId + " date achat=" + lc.Date_Achat_Licences + " nbre Licence=" + lc.lics[i5].Nb_Licences + " for + " + currentScheduleLevel + " id=" + sl.compteur);
                      DateTime dtV = lc.lics[i5].Date_ExpirationD;

                      // Year 1 is the value of a default DateTime, so it marks an order line with
                      // no expiry date, and a different message is logged for it.
                      if (dtV.Year != 1)
                        AjouteDebug("!!!norvanixExportDatas for licence=" + lc.lics[i5].Code + " found Date difference " + ltv[itv].dtEnd.ToShortDateString() + lc.lics[i5].Date_ExpirationD.ToShortDateString());
                      else
                        AjouteDebug("!!!norvanixExportDatas for licence=" + lc.lics[i5].Code + " found Date difference " + ltv[itv].dtEnd.ToShortDateString() + " no end date in jj database");
                    }
                  }
                }
                else
                {
                  AjouteDebug("NorvanixExportDatas for command id=" + lc.CommandeId + " date achat=" + lc.Date_Achat_Licences + " nbre Licence=" + lc.lics[i5].Nb_Licences + " for + " + currentScheduleLevel + " id=" + sl.compteur);
                  AjouteDebug("!!!norvanixExportDatas licence not found in BraraLin Database");
                  licCount++;
                  licCountN += lc.lics[i5].Nb_Licences;
                }
              }
            }
            else
            {
              AjouteDebug("!!!norvanixExportDatas no licence for command id=" + lc.CommandeId + " date achat=" + lc.Date_Achat_Licences +
                  " commentaire=" + lc.Commentaires);
            }
          }
          AjouteDebug("!!!norvanixExportDatas licCount=" + licCount + " licCountN=" + licCountN);
        }
        else
        {
          AjouteDebug("norvanixExportDatas LCommands=null!!");
        }


        AjouteDebug("norvanixExportDatas AFin");

        // The output starts from a template workbook. The code writes to sheets 0 through 6 by
        // index, so the template needs at least seven sheets, or the write throws into the outer
        // catch and the result is "error".
        using (var workbook = new DevExpress.Spreadsheet.Workbook())
        {
          TELREVEXScheduler.sources.configuration myConfiguration1 = System.Web.HttpContext.Current.Application["Configuration"] as TELREVEXScheduler.sources.configuration;
          string fileName = myConfiguration1.applicationDir + "\\exportNORVANIX.xlsx";
          workbook.LoadDocument(fileName, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
          var worksheet = workbook.Worksheets[0];
          // Sizes are in points. BeginUpdate batches changes until the matching EndUpdate before
          // saving.
          workbook.Unit = DevExpress.Office.DocumentUnit.Point;
          workbook.BeginUpdate();

          int i;
          string cell = "";
          // Sheet 0 is the summary: a title row, one row per level in sll order, then a total row.
          i = 1;
          cell = "A" + i.ToString();
          var A = worksheet.Cells[cell];
          A.Value = "Store";
          cell = "B" + i.ToString();
          A = worksheet.Cells[cell];
          A.Value = "Devices EVW";
          cell = "C" + i.ToString();
          A = worksheet.Cells[cell];
          A.Value = "Green Devices";
          cell = "D" + i.ToString();
          A = worksheet.Cells[cell];
          A.Value = "License count";
          i++;

          int totalL = 0;
          int totalD = 0;
          int totalDG = 0;
          int totalLG = 0;

          // For each level, nbL sums nbreDiffs over licence items that have not yet ended. For
          // example, one item for 5 devices ending next year plus one for 3 devices that ended
          // last month gives nbL = 5.
          for (int i2 = 0; i2 < sll.Count; i2++)
          {
            int sllID = sll[i2].compteur;
            int nbD = 0;
            int nbD2 = 0;
            int nbD3 = 0;
            int nbL = 0;
            List<TELREVEXLicenceItem> tvtli = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXLicenceItemList(sll[i2].compteur);
            if (tvtli != null && tvtli.Count > 0)
            {
              for (int i3 = 0; i3 < tvtli.Count; i3++)
              {
                tvtli[i3].putArgument();
                if (tvtli[i3].dtEnd >= DateTime.Now)
                {
                  nbL += tvtli[i3].nbreDiffs;
                }
              }
            }
            totalL += nbL;

            // nbD counts computers with a non-zero Level, type 2 and a name not starting with "_"
            // whose level verifieSiLevelDansStartingLevel places under this store level.
            for (int i4 = 0; i4 < tvtcll.Count; i4++)
            {
              string PCName = tvtcll[i4].PCName;
              PCName = PCName.ToLower();
              if (tvtcll[i4].Level != 0 && tvtcll[i4].type == 2 && !PCName.StartsWith("_"))
              {
                bool bOk=v.myTELREVEXHelper.verifieSiLevelDansStartingLevel(sllD, v.telrevexUser, tvtcll[i4].Level, sllID);
                if (bOk)
                {
                  nbD++;
                }
              }
            }
            totalD += nbD;
            // The same filter is applied to the entries in el. nbD2 counts the matches and only
            // appears in the debug line, while nbD3 counts those whose state is 3 and fills the
            // "Green Devices" column.
            if (el != null && el.Count > 0)
            {
              for (int i3 = 0; i3 < el.Count; i3++)
              {
                string computer = el[i3].computer.PCName;
                computer = computer.ToLower();
                if (el[i3].computer.level != 0 && el[i3].computer.type == 2 && !computer.StartsWith("_"))
                {
                  bool bOk = v.myTELREVEXHelper.verifieSiLevelDansStartingLevel(sllD, v.telrevexUser, el[i3].computer.level, sllID);
                  if (bOk)
                  {
                    nbD2++;
                    if (el[i3].state == 3)
                    {
                      nbD3++;
                    }
                  }
                }
              }
            }
            // totalDG adds nbD3 for the Green Devices total; totalLG gets the same amount.
            totalDG += nbD3;
            totalLG += nbD3;

            cell = "A" + i.ToString();
            A = worksheet.Cells[cell];
            A.Value = sll[i2].name;
            cell = "B" + i.ToString();
            A = worksheet.Cells[cell];
            A.Value = nbD;
            cell = "C" + i.ToString();
            A = worksheet.Cells[cell];
            A.Value = nbD3;
            cell = "D" + i.ToString();
            A = worksheet.Cells[cell];
            A.Value = nbL;
            AjouteDebug("norvanixExportDatas level=" + sll[i2].name + " count=" + nbD + " count2=" + nbD2 +
              " devCountTG=" + nbD3 + " liCountT=" + nbL);

            i++;
          }
          // i already points past the last level row, so adding 2 leaves two empty rows before the
          // total row.
          i += 2;
          cell = "A" + i.ToString();
          A = worksheet.Cells[cell];
          A.Value = "total";
          cell = "B" + i.ToString();
          A = worksheet.Cells[cell];
          A.Value = totalD;
          cell = "C" + i.ToString();
          A = worksheet.Cells[cell];
          A.Value = totalDG;
          cell = "D" + i.ToString();
          A = worksheet.Cells[cell];
          A.Value = totalL;
          AjouteDebug("norvanixExportDatas total licence" + totalL);

          // Sheet 1 holds the details. Each level gets a block only when the tracking sheet gave a
          // store with the same ID, and other levels are skipped with no rows.
          workbook.Worksheets.ActiveWorksheet = workbook.Worksheets[1];
          worksheet = workbook.Worksheets[1];
          i = 1;
          for (int i2 = 0; i2 < sll.Count; i2++)
          {
            norvanixExportDatasC1 sl = null;
            if (storeLevels != null && storeLevels.Count > 0)
            {
              for (int i3 = 0; i3 < storeLevels.Count; i3++)
              {
                if (storeLevels[i3].storeId == sll[i2].compteur)
                {
                  sl = storeLevels[i3];
                  break;
                }
              }
            }
            if (sl == null) continue;
            int sllID = sll[i2].compteur;
            int nbL = 0;
            // nbL is computed again the same way as on the summary sheet, so both sheets show the
            // same licence count for a store.
            List<TELREVEXLicenceItem> tvtli = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXLicenceItemList(sll[i2].compteur);
            if (tvtli != null && tvtli.Count > 0)
            {
              for (int i3 = 0; i3 < tvtli.Count; i3++)
              {
                tvtli[i3].putArgument();
                if (tvtli[i3].dtEnd >= DateTime.Now)
                {
                  nbL += tvtli[i3].nbreDiffs;
                }
              }
            }
            // liTVTcomputer uses the same filter as nbD on the summary sheet, so its count matches
            // column B there.
            List<TELREVEXComputer> liTVTcomputer = new List<TELREVEXComputer>();
            for (int telrevex1 = 0; telrevex1 < tvtcll.Count; telrevex1++)
            {
              string PCName = tvtcll[telrevex1].PCName;
              PCName = PCName.ToLower();
              if (tvtcll[telrevex1].Level != 0 && tvtcll[telrevex1].type == 2 && !PCName.StartsWith("_"))
              {
                bool bOk = v.myTELREVEXHelper.verifieSiLevelDansStartingLevel(sllD, v.telrevexUser, tvtcll[telrevex1].Level, sllID);
                if (bOk)
                {
                  liTVTcomputer.Add(tvtcll[telrevex1]);
                }
              }
            }

            cell = "A" + i.ToString();
            A = worksheet.Cells[cell];
            A.Value = "Store";
            cell = "B" + i.ToString();
            A = worksheet.Cells[cell];
            A.Value = "Devices Count";
            cell = "C" + i.ToString();
            A = worksheet.Cells[cell];
            A.Value = "License count";
            i++;

            cell = "A" + i.ToString();
            A = worksheet.Cells[cell];
            A.Value = sll[i2].name;
            cell = "B" + i.ToString();
            A = worksheet.Cells[cell];
            A.Value = liTVTcomputer.Count;
            // With the format "#####" a count shows as a whole number, and a zero count shows as
            // an empty cell.
            A.NumberFormat = "#####";
            cell = "C" + i.ToString();
            A = worksheet.Cells[cell];
            A.Value = nbL;
            A.NumberFormat = "#####";
            i++;

            cell = "B" + i.ToString();
            A = worksheet.Cells[cell];
            A.Value = "Licence Code";
            cell = "C" + i.ToString();
            A = worksheet.Cells[cell];
            A.Value = "License Start Date";
            cell = "D" + i.ToString();
            A = worksheet.Cells[cell];
            A.Value = "License End Date";
            cell = "E" + i.ToString();
            A = worksheet.Cells[cell];
            A.Value = "License Device Number"; 
            cell = "F" + i.ToString();
            A = worksheet.Cells[cell];
            A.Value = "Num Commande";
            cell = "G" + i.ToString();
            A = worksheet.Cells[cell];
            A.Value = "Votre Ref Quarolio";
            cell = "H" + i.ToString();
            A = worksheet.Cells[cell];
            A.Value = "Ref interne Quarolio";
            cell = "I" + i.ToString();
            A = worksheet.Cells[cell];
            A.Value = "Date Expiration";
            i++;

            // Every licence item of the level gets a row, whether expired or not. Items already
            // ended get "expired" in column J.
            if (tvtli != null && tvtli.Count > 0)
            {
              for (int i3 = 0; i3 < tvtli.Count; i3++)
              {
                cell = "B" + i.ToString();
                A = worksheet.Cells[cell];
                A.Value = tvtli[i3].name;
                cell = "C" + i.ToString();
                A = worksheet.Cells[cell];
                A.Value = tvtli[i3].dtStart;
                cell = "D" + i.ToString();
                A = worksheet.Cells[cell];
                A.Value = tvtli[i3].dtEnd;
                cell = "E" + i.ToString();
                A = worksheet.Cells[cell];
                A.Value = tvtli[i3].nbreDiffs;
                // The item name is normalised in the same way as the renewal codes and compared
                // with the store's licences entries. Every matching entry rewrites columns F to I,
                // so the last match wins.
                string tvtliN = tvtli[i3].name;
                tvtliN = tvtliN.Trim();
                tvtliN = tvtliN.TrimStart('_');
                tvtliN = tvtliN.Replace("-", "");
                tvtliN = tvtliN.ToLower();
                if (sl.licences != null && sl.licences.Count>0)
                {
                  for (int i4 = 0; i4 < sl.licences.Count; i4++)
                  {
                    if(sl.licences[i4].licence==tvtliN)
                    {
                      cell = "F" + i.ToString();
                      A = worksheet.Cells[cell];
                      A.Value = sl.licences[i4].numeroCommande;
                      cell = "G" + i.ToString();
                      A = worksheet.Cells[cell];
                      A.Value = sl.licences[i4].refQuarolio;
                      cell = "H" + i.ToString();
                      A = worksheet.Cells[cell];
                      A.Value = sl.licences[i4].refInterne;
                      cell = "I" + i.ToString();
                      A = worksheet.Cells[cell];
                      A.Value = sl.licences[i4].dateExpiration;
                    }
                  }
                }
                if(tvtli[i3].dtEnd < DateTime.Now)
                {
                  cell = "J" + i.ToString();
                  A = worksheet.Cells[cell];
                  A.Value = "expired";
                }
                i++;
              }
            }
            // One empty row separates the licence table from the device table.
            i++;

            // The device table, including the list of computers missing from the tracking sheet,
            // is written only when the store's block on the tracking sheet listed at least one
            // device.
            if (sl.devices != null && sl.devices.Count > 0)
            {
              cell = "B" + i.ToString();
              A = worksheet.Cells[cell];
              A.Value = "Purchase Date";
              cell = "C" + i.ToString();
              A = worksheet.Cells[cell];
              A.Value = "Serial Number";
              cell = "D" + i.ToString();
              A = worksheet.Cells[cell];
              A.Value = "MAC Address";
              cell = "E" + i.ToString();
              A = worksheet.Cells[cell];
              A.Value = "BraraLin Licence";
              cell = "F" + i.ToString();
              A = worksheet.Cells[cell];
              A.Value = "Device Name";
              cell = "G" + i.ToString();
              A = worksheet.Cells[cell];
              A.Value = "Last Connected Date";
              cell = "H" + i.ToString();
              A = worksheet.Cells[cell];
              A.Value = "Schedule Level";
              i++;

              // Each computer under the level is matched by normalised MAC against the tracking
              // devices, and the sheet's licence is then replaced with the computer's. A
              // disagreement is kept in licence2. For example, sheet "AAA" and computer "BBB" give
              // "fichier:AAA device:BBB", and an empty sheet licence gives "new:BBB".
              for (int i3 = 0; i3 < liTVTcomputer.Count; i3++)
              {
                liTVTcomputer[i3].putArgument();
                string licN = liTVTcomputer[i3].licence;
                // Licence codes are cut to their first 14 characters, and the cut value is written
                // back to the computer object. Every later read of that computer's licence sees
                // the shortened code.
                if (licN != "") 
                {
                  if (licN.Length > 14)
                  {
                    licN = licN.Substring(0, 14);
                    liTVTcomputer[i3].licence = licN;
                  }
                }
                // The computer's MAC is lower-cased before the colons and underscores are removed,
                // while the device side is only lower-cased at comparison time. Both sides
                // therefore compare in lower case.
                string mac1 = liTVTcomputer[i3].MAC.ToLower();
                mac1 = mac1.Replace(":", "");
                mac1 = mac1.Trim();
                mac1 = mac1.TrimStart('_');
                for (int i4 = 0; i4 < sl.devices.Count; i4++)
                {
                  if (sl.devices[i4].mac.ToLower() == mac1)
                  {
                    if (sl.devices[i4].licence != "")
                    {
                      if (sl.devices[i4].licence != licN && sl.devices[i4].licence != "")
                      {
                        sl.devices[i4].licence2 = "fichier:" + sl.devices[i4].licence + " device:" + licN;
                      }
                    }
                    else
                    {
                      sl.devices[i4].licence2 = "new:" + licN;
                    }
                    sl.devices[i4].licence = licN;
                    break;
                  }
                }
              }


              // There is one row per tracking device. Columns B to D come from the sheet, and
              // columns E to H come from the first el entry with the same MAC, or failing that
              // from a matching computer under the level. With el null or empty, E to H stay
              // blank.
              for (int i3 = 0; i3 < sl.devices.Count; i3++)
              {
                cell = "B" + i.ToString();
                A = worksheet.Cells[cell];
                A.Value = sl.devices[i3].dateAchat;
                cell = "C" + i.ToString();
                A = worksheet.Cells[cell];
                A.Value = sl.devices[i3].serialNumber;
                cell = "D" + i.ToString();
                A = worksheet.Cells[cell];
                A.Value = sl.devices[i3].mac;
                if (el != null && el.Count > 0)
                {
                  bool bOkS = false;
                  for (int i4 = 0; i4 < el.Count; i4++)
                  {
                    string mac1 = el[i4].computer.MAC.ToLower();
                    mac1 = mac1.Replace(":","");
                    mac1 = mac1.Trim();
                    mac1= mac1.TrimStart('_');
                    if (mac1 == sl.devices[i3].mac.ToLower())
                    {
                      bOkS = true;
                      cell = "E" + i.ToString();
                      A = worksheet.Cells[cell];
                      // The licence shown is checked against the level's licence item names
                      // exactly, with no dash or case normalisation. A code not among them is
                      // prefixed with "(!!!)", and a recorded disagreement in licence2 is shown in
                      // place of the plain code.
                      string licName = sl.devices[i3].licence;
                      if(licName != "")
                      {
                        if(licName.Length > 14)
                        {
                          licName = licName.Substring(0, 14);
                        }
                        bool bOk = false;
                        if (tvtli!=null && tvtli.Count>0)
                        {
                          for(int ktvtli=0; ktvtli< tvtli.Count; ktvtli++)
                          {
                            if(tvtli[ktvtli].name==licName)
                            {
                              bOk = true;
                              break;
                            }
                          }
                        }

                        if (bOk)
                        {
                          if (sl.devices[i3].licence2 != "")
                            A.Value = sl.devices[i3].licence2;
                          else
                            A.Value = licName;
                        }
                        else
                        {
                          if (sl.devices[i3].licence2 != "")
                            A.Value = "(!!!)" + sl.devices[i3].licence2;
                          else
                            A.Value = "(!!!)" + licName;
                        }
                      }
                      cell = "F" + i.ToString();
                      A = worksheet.Cells[cell];
                      A.Value = el[i4].name;
                      cell = "G" + i.ToString();
                      A = worksheet.Cells[cell];
                      A.Value = dtNow;
                      cell = "H" + i.ToString();
                      A = worksheet.Cells[cell];
                      bool bOkL = false;
                      // Column H resolves the computer's level number to the fullName of the sllD
                      // entry with that compteur. A number not present in sllD is written as "Not
                      // found:" followed by the number.
                      foreach (int j1 in sllD.Keys)
                      {
                        if (sllD[j1].compteur == el[i4].computer.level)
                        {
                          A.Value = sllD[j1].fullName;
                          bOkL = true;
                          break;
                        }
                      }
                      if (!bOkL)
                      {
                        A.Value = "Not found:" + el[i4].computer.level;
                      }
                      break;
                    }
                  }
                  // This fallback runs only when no el entry had the device's MAC. Each matching
                  // computer here also advances i, so together with the step at the end of the
                  // loop, such a device row is followed by an empty row.
                  if(!bOkS)
                  {
                    for (int i4 = 0; i4 < liTVTcomputer.Count; i4++)
                    {
                      string mac1 = liTVTcomputer[i4].MAC.ToLower();
                      mac1 = mac1.Replace(":", "");
                      mac1 = mac1.Trim();
                      mac1 = mac1.TrimStart('_');
                      if (sl.devices[i3].mac.ToLower() == mac1)
                      {
                        bOkS = true;
                        liTVTcomputer[i4].putArgument();
                        cell = "E" + i.ToString();
                        A = worksheet.Cells[cell];
                        string licName = liTVTcomputer[i4].licence;
                        if (licName!= "")
                        {
                          if (licName.Length > 14)
                          {
                            licName = licName.Substring(0, 14);
                          }
                          bool bOk = false;
                          if (tvtli != null && tvtli.Count > 0)
                          {
                            for (int ktvtli = 0; ktvtli < tvtli.Count; ktvtli++)
                            {
                              if (tvtli[ktvtli].name == licName)
                              {
                                bOk = true;
                                break;
                              }
                            }
                          }


                          if (bOk)
                            A.Value = licName;
                          else
                            A.Value = "(!!!)" + licName;
                        }
                        cell = "F" + i.ToString();
                        A = worksheet.Cells[cell];
                        A.Value = liTVTcomputer[i4].PCName;
                        cell = "G" + i.ToString();
                        A = worksheet.Cells[cell];
                        A.Value = liTVTcomputer[i4].lastModified;
                        cell = "H" + i.ToString();
                        A = worksheet.Cells[cell];
                        A.Value = liTVTcomputer[i4].levelName;
                        i++;
                      }
                    }
                  }
                }
                i++;
              }

              // Computers under the level whose MAC matches no tracking device are added at the
              // end. Column D shows the MAC with colons and underscores removed but the case kept,
              // and columns E to H follow the same rules as above.
              for (int i4 = 0; i4 < liTVTcomputer.Count; i4++)
              {
                bool bOkF = true;
                string mac1 = liTVTcomputer[i4].MAC.ToLower();
                mac1 = mac1.Replace(":", "");
                mac1 = mac1.Trim();
                mac1 = mac1.TrimStart('_');
                for (int i3 = 0; i3 < sl.devices.Count; i3++)
                {
                  if (sl.devices[i3].mac.ToLower() == mac1)
                  {
                    bOkF = false;
                    break;
                  }
                }
                if (bOkF)
                {
                  cell = "D" + i.ToString();
                  A = worksheet.Cells[cell];
                  string sN = liTVTcomputer[i4].MAC;
                  sN = sN.Replace(":", "");
                  sN = sN.Trim();
                  sN = sN.TrimStart('_');
                  A.Value = sN;
                  cell = "E" + i.ToString();
                  A = worksheet.Cells[cell];
                  string licS = liTVTcomputer[i4].licence;
                  if (licS != "")
                  {
                    if (licS.Length > 14)
                    {
                      licS = licS.Substring(0, 14);
                    }
                    bool bOk = false;
                    if (tvtli != null && tvtli.Count > 0)
                    {
                      for (int ktvtli = 0; ktvtli < tvtli.Count; ktvtli++)
                      {
                        if (tvtli[ktvtli].name == licS)
                        {
                          bOk = true;
                          break;
                        }
                      }
                    }

                    if (bOk)
                      A.Value = licS;
                    else
                      A.Value = "(!!!)" + licS;
                  }
                  cell = "F" + i.ToString();
                  A = worksheet.Cells[cell];
                  A.Value = liTVTcomputer[i4].PCName;
                  cell = "G" + i.ToString();
                  A = worksheet.Cells[cell];
                  A.Value = liTVTcomputer[i4].lastModified;
                  cell = "H" + i.ToString();
                  A = worksheet.Cells[cell];
                  A.Value = liTVTcomputer[i4].levelName;

                  // Column B notes another store block whose device list holds this MAC, as
                  // "<store> (device found)". The break only leaves that store's device loop, so a
                  // later store with the same MAC overwrites the note.
                  if (storeLevels != null && storeLevels.Count > 0)
                  {
                    for (int ks = 0; ks < storeLevels.Count; ks++)
                    {
                      // Blocks sharing this store's ID are skipped, including blocks that took the
                      // same ID through the previous-ID fallback.
                      if (storeLevels[ks].storeId == sl.storeId)
                        continue;
                      if (storeLevels[ks].devices != null && storeLevels[ks].devices.Count > 0)
                      {
                        for (int m = 0; m < storeLevels[ks].devices.Count; m++)
                        {
                          string ssMac = storeLevels[ks].devices[m].mac.ToLower();
                          ssMac = ssMac.Replace(":", "");
                          ssMac = ssMac.Trim();
                          ssMac = ssMac.TrimStart('_');

                          if (mac1 == ssMac)
                          {
                            cell = "B" + i.ToString();
                            A = worksheet.Cells[cell];
                            A.Value = storeLevels[ks].store + " (device found)";
                            break;
                          }
                        }
                      }
                    }
                  }
                  i++;
                }
              }
            }
            // Two empty rows separate one store block from the next.
            i += 2;
          }

          // Sheets 2 to 5 cover four renewal years starting with the current one. With the current
          // year Y, the pass jk = 0 names the sheet "Renew Y" and lists every item ending on or
          // before Jan 1 of Y+1, including items already expired. The pass jk = 1 lists items
          // ending from Sep 1 of Y to Aug 31 of Y+1.
          i = 1;
          DateTime dtDebut = new DateTime(DateTime.Now.Year, 1, 1);
          dtDebut = dtDebut.AddYears(-1);
          for (int jk = 0; jk < 4; jk++)
          {
            dtDebut = dtDebut.AddYears(1);
            DateTime dtDebut2 = dtDebut.AddYears(1);
            // dtDebut3 and dtDebut4 bound a window from Sep 1 of the previous year to Aug 31 of
            // dtDebut's year. The first sheet's title still prints this window, although its
            // filter uses dtDebut2 instead.
            DateTime dtDebut3 = new DateTime(dtDebut.Year - 1, 9, 1);
            DateTime dtDebut4 = new DateTime(dtDebut.Year, 8, 31);

            worksheet = workbook.Worksheets[2 + jk];
            worksheet.Name = "Renew " + dtDebut.Year;
            i = 1;
            cell = "A" + i.ToString();
            A = worksheet.Cells[cell];
            A.Value = "Licences to Renew from " + dtDebut3.ToShortDateString() + " to " + dtDebut4.ToShortDateString();
            i += 2;
            int totalL2 = 0;
            for (int i2 = 0; i2 < sll.Count; i2++)
            {
              norvanixExportDatasC1 sl = null;
              if (storeLevels != null && storeLevels.Count > 0)
              {
                for (int i3 = 0; i3 < storeLevels.Count; i3++)
                {
                  if (storeLevels[i3].storeId == sll[i2].compteur)
                  {
                    sl = storeLevels[i3];
                    break;
                  }
                }
              }
              if (sl != null)
              {
                {
                  // The store name and column titles are written only before the first licence
                  // that falls in the window, so a store with none takes no rows on that sheet.
                  bool bOkStore = false;
                  int totalL25 = 0;
                  int sllID = sll[i2].compteur;
                  List<TELREVEXLicenceItem> tvtli = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXLicenceItemList(sll[i2].compteur);
                  if (tvtli != null && tvtli.Count > 0)
                  {
                    for (int i3 = 0; i3 < tvtli.Count; i3++)
                    {
                      tvtli[i3].putArgument();
                      bool bOk = false;
                      if (jk == 0)
                      {
                        if (tvtli[i3].dtEnd <= dtDebut2)
                        {
                          bOk = true;
                        }
                      }
                      else
                      {
                        if (tvtli[i3].dtEnd >= dtDebut3 && tvtli[i3].dtEnd <= dtDebut4)
                        {
                          bOk = true;
                        }
                      }
                      if (bOk)
                      {
                        if (!bOkStore)
                        {
                          cell = "A" + i.ToString();
                          A = worksheet.Cells[cell];
                          A.Value = sll[i2].name;
                          cell = "B" + i.ToString();
                          A = worksheet.Cells[cell];
                          A.Value = "Licence Code";
                          cell = "C" + i.ToString();
                          A = worksheet.Cells[cell];
                          A.Value = "License Start Date";
                          cell = "D" + i.ToString();
                          A = worksheet.Cells[cell];
                          A.Value = "License End Date";
                          cell = "E" + i.ToString();
                          A = worksheet.Cells[cell];
                          A.Value = "License Device Number";
                          i++;
                          bOkStore = true;
                        }
                        cell = "B" + i.ToString();
                        A = worksheet.Cells[cell];
                        A.Value = tvtli[i3].name;
                        cell = "C" + i.ToString();
                        A = worksheet.Cells[cell];
                        A.Value = tvtli[i3].dtStart;
                        cell = "D" + i.ToString();
                        A = worksheet.Cells[cell];
                        A.Value = tvtli[i3].dtEnd;
                        cell = "E" + i.ToString();
                        A = worksheet.Cells[cell];
                        A.Value = tvtli[i3].nbreDiffs;
                        totalL25 += tvtli[i3].nbreDiffs;
                        totalL2 += tvtli[i3].nbreDiffs;
                        i++;
                      }
                    }
                  }
                  // Each store that wrote licences gets a total of their device numbers, followed
                  // by one empty row.
                  if (bOkStore)
                  {
                    cell = "D" + i.ToString();
                    A = worksheet.Cells[cell];
                    A.Value = "Total";
                    cell = "E" + i.ToString();
                    A = worksheet.Cells[cell];
                    A.Value = totalL25;
                    i += 2;
                  }
                }
              }
            }
            // i starts at 3 after the title, so a value above 3 means at least one store block was
            // written. Only then is the grand total added, one row further down.
            if (i > 3)
            {
              i++;
              cell = "D" + i.ToString();
              A = worksheet.Cells[cell];
              A.Value = "Grand Total";
              cell = "E" + i.ToString();
              A = worksheet.Cells[cell];
              A.Value = totalL2;
            }
          }




          // The renewal list is sorted with norvanixExportDatasC3's own comparison before sheet 6
          // is written.
          renewLicences.Sort();
          worksheet = workbook.Worksheets[6];
          i = 1;
          cell = "A" + i.ToString();
          A = worksheet.Cells[cell];
          A.Value = "Date Relance";
          cell = "B" + i.ToString();
          A = worksheet.Cells[cell];
          A.Value = "Licence";
          cell = "C" + i.ToString();
          A = worksheet.Cells[cell];
          A.Value = "Nombre";
          cell = "D" + i.ToString();
          A = worksheet.Cells[cell];
          A.Value = "Store";
          cell = "E" + i.ToString();
          A = worksheet.Cells[cell];
          A.Value = "Num Commande";
          cell = "F" + i.ToString();
          A = worksheet.Cells[cell];
          A.Value = "Votre ref";
          cell = "G" + i.ToString();
          A = worksheet.Cells[cell];
          A.Value = "Ref Quarolio";
          cell = "H" + i.ToString();
          A = worksheet.Cells[cell];
          A.Value = "Date Achat";
          cell = "I" + i.ToString();
          A = worksheet.Cells[cell];
          A.Value = "Date Expiration";
          i++;
          // The two norvanix roots list every renewal; any other root lists only those for sll[0],
          // the first level after sorting.
          if (rootOfStoreLevelID == 7823 || rootOfStoreLevelID == 12438)
          {
            for(int i2=0; i2< renewLicences.Count; i2++)
            {
              cell = "A" + i.ToString();
              A = worksheet.Cells[cell];
              A.Value = renewLicences[i2].dateRelance;
              cell = "B" + i.ToString();
              A = worksheet.Cells[cell];
              A.Value = renewLicences[i2].licence2;
              cell = "C" + i.ToString();
              A = worksheet.Cells[cell];
              A.Value = renewLicences[i2].Qte;
              cell = "D" + i.ToString();
              A = worksheet.Cells[cell];
              A.Value = renewLicences[i2].store;
              cell = "E" + i.ToString();
              A = worksheet.Cells[cell];
              A.Value = renewLicences[i2].numeroCommande;
              cell = "F" + i.ToString();
              A = worksheet.Cells[cell];
              A.Value = renewLicences[i2].refQuarolio;
              cell = "G" + i.ToString();
              A = worksheet.Cells[cell];
              A.Value = renewLicences[i2].refInterne;
              cell = "H" + i.ToString();
              A = worksheet.Cells[cell];
              A.Value = renewLicences[i2].dateAchat;
              cell = "I" + i.ToString();
              A = worksheet.Cells[cell];
              A.Value = renewLicences[i2].dateExpiration;
              i++;
            }
          }
          else
          {
            // sll[0] is the first level after sorting, and only renewals with its ID are listed
            // for these roots.
            int storeID = sll[0].compteur;
            for (int i2 = 0; i2 < renewLicences.Count; i2++)
            {
              if (renewLicences[i2].storeId == storeID)
              {
                cell = "A" + i.ToString();
                A = worksheet.Cells[cell];
                A.Value = renewLicences[i2].dateRelance;
                cell = "B" + i.ToString();
                A = worksheet.Cells[cell];
                A.Value = renewLicences[i2].licence2;
                cell = "C" + i.ToString();
                A = worksheet.Cells[cell];
                A.Value = renewLicences[i2].Qte;
                cell = "D" + i.ToString();
                A = worksheet.Cells[cell];
                A.Value = renewLicences[i2].store;
                cell = "E" + i.ToString();
                A = worksheet.Cells[cell];
                A.Value = renewLicences[i2].numeroCommande;
                cell = "F" + i.ToString();
                A = worksheet.Cells[cell];
                A.Value = renewLicences[i2].refQuarolio;
                cell = "G" + i.ToString();
                A = worksheet.Cells[cell];
                A.Value = renewLicences[i2].refInterne;
                cell = "H" + i.ToString();
                A = worksheet.Cells[cell];
                A.Value = renewLicences[i2].dateAchat;
                cell = "I" + i.ToString();
                A = worksheet.Cells[cell];
                A.Value = renewLicences[i2].dateExpiration;
                i++;
              }
            }
          }

          AjouteDebug("norvanixExportDatas total licence" + totalL);
          workbook.EndUpdate();

          // The file name uses the last dash-separated group of a new GUID, which is 12 hex
          // characters, giving for example "export_<12 hex>.xlsx". A clash with an earlier export
          // would overwrite it.
          Guid guid = Guid.NewGuid();
          string sGuid = guid.ToString();
          int ii = sGuid.LastIndexOf('-');
          if (ii != -1)
          {
            sGuid = sGuid.Substring(ii + 1);
          }
          string sFilename = "export_" + sGuid + ".xlsx";
          // The file goes into the "bis" folder under mediasDir, and creeTousDirectory runs before
          // saving to create it if needed. The returned URL uses the same name under mediasURL
          // with a forward slash.
          string dest = mediasDir + "bis\\" + sFilename;
          AjouteDebug("norvanixExportDatas destFilename=" + dest);

          creeTousDirectory(dest);
          // OpenXml is the xlsx format, matching the file extension chosen above.
          workbook.SaveDocument(dest, DevExpress.Spreadsheet.DocumentFormat.OpenXml);

          // command1 "OK" tells the caller the export succeeded, and command2 carries the URL of
          // the saved file.
          telrevexParams.command1 = "OK";
          telrevexParams.command2 = mediasURL + "bis/" + sFilename;
          AjouteDebug("norvanixExportDatas dest=" + sFilename);
          return telrevexParams;
        }
      }
      catch (Exception ex)
      {
        AjouteDebug("norvanixExportDatas Exception error:" + ex.Message);
      }

      // This line is reached only after the outer catch, so a thrown error becomes a non-null
      // result marked "error".
      telrevexParams.command1 = "error";
      return telrevexParams;
    }
  }
}
