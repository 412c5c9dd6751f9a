/*
 * Builds, for a playlist folder, a tree of statistics on the playlist entries that
 * getPlaylistsUsedByPlaylist2 reports for each masterdb.xml file below it, and can export that
 * tree to a two-sheet xlsx file. It also lists the playlists whose media databases reference a
 * given media item or folder. The async endpoint checks the session and right 41, then runs
 * getPlaylistsUsedByPlaylistLongTime on a worker thread. That method validates the folder and
 * access, calls the recursive getPlaylistsUsedByPlaylist1 once on the root and, when mode is 1,
 * passes the tree to GenererExcelStatistiques, whose two sheet writers walk the same tree
 * depth-first while threading a row index through their recursive calls. Exceptions inside the
 * main work are caught and logged with AjouteDebug, and callers then see an error string, an empty
 * URL or a null result.
 */
using DevExpress.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{
    /// <summary>
    /// Class: PreparationApiController
    /// </summary>
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Récupère les statistiques des playlists utilisées par un média de manière récursive
        /// </summary>
        /// <returns>Statistiques des médias</returns>
        private usedByPlaylistStats getPlaylistsUsedByPlaylist1(myViewBag v, TELREVEXScheduler.sources.MediaItems mi, int mode, string root)
        {
            // stats stays null only when reading mi throws before the node is created. An
            // exception raised later still returns the partly filled node, so callers can receive
            // partial data rather than null.
            usedByPlaylistStats stats = null;
            try
            {
                // The item's compteur serves both as the node id and as the level whose direct
                // contents are queried below.
                int level = mi.compteur;
                // root accumulates a backslash-separated path, one segment per recursion level. It
                // is only passed down to the recursive calls and to getPlaylistsUsedByPlaylist2.
                root = root + "\\" + mi.name;
                stats = new usedByPlaylistStats();
                stats.id = level;
                stats.name = mi.name;
                // A null or empty result leaves this node with no children and empty lists, so all
                // four counts end at zero.
                List<TELREVEXScheduler.sources.MediaItems> ml = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, level, null, "", false, "", false);
                if (ml != null && ml.Count > 0)
                {
                    for(int k = 0; k < ml.Count; k++)
                    {
                        // Items with dirType 1 are handled as sub-folders: the recursion is
                        // depth-first, and a child that comes back null is skipped instead of
                        // being added.
                        if(ml[k].dirType == 1)
                        {
                            usedByPlaylistStats child = getPlaylistsUsedByPlaylist1(v, ml[k], mode, root);
                            if(child != null)
                            {
                                stats.children.Add(child);
                            }
                        }
                        else
                        {
                            // The match is exact and case-insensitive after ToLower, so
                            // "MasterDB.xml" qualifies and every other file name is ignored. Each
                            // matching file in the folder adds its playlists to the same lists.
                            if(ml[k].name.ToLower() == "masterdb.xml")
                            {
                                TELREVEXScheduler.sources.playlistResultsHead playlists = new TELREVEXScheduler.sources.playlistResultsHead();
                                // The playlist list is filled through the ref parameter. The null
                                // checks below cover the case where the callee replaces the object
                                // with null.
                                int errCode = getPlaylistsUsedByPlaylist2(v, ml[k], mode, root, ref playlists);

                                if (playlists != null && playlists.items.Count > 0)
                                {
                                    for (int l = 0; l < playlists.items.Count; l++)
                                    {
                                        // The general list receives fresh copies with the last
                                        // path segment removed: "Shop\North\list1" becomes
                                        // "Shop\North", and a name without a backslash is kept
                                        // whole. The Bandeau, Paysage and Portrait lists below
                                        // receive the original items unchanged.
                                        TELREVEXScheduler.sources.playlistResults results1 = new TELREVEXScheduler.sources.playlistResults();
                                        results1.name = playlists.items[l].name;
                                        if(results1.name != "" && results1.name.Contains('\\'))
                                        {
                                            results1.name = results1.name.Substring(0, results1.name.LastIndexOf("\\"));
                                        }
                                        results1.level = playlists.items[l].level;
                                        // ajouteAListeMDB2 returns the list to keep, and that
                                        // return value replaces the field. All merging of entries
                                        // into uniquePlaylistIds, both here and from the children,
                                        // goes through this call.
                                        stats.uniquePlaylistIds = ajouteAListeMDB2(results1, stats.uniquePlaylistIds);
                                    }
                                }

                                // The test is on the current folder's own name, not the file name.
                                // It matches "bandeau" exactly or any name containing "_bandeau",
                                // such as "nord_bandeau". A name like "x_bandeau_paysage"
                                // satisfies two of these tests and feeds both lists.
                                if(mi.name.ToLower() == "bandeau" || mi.name.ToLower().Contains("_bandeau")) {
                                    if (playlists != null && playlists.items.Count > 0)
                                    {
                                        for (int l = 0; l < playlists.items.Count; l++)
                                        {
                                            stats.uniquePlaylistIdsB = ajouteAListeMDB3(playlists.items[l], stats.uniquePlaylistIdsB);
                                        }
                                    }
                                }

                                if (mi.name.ToLower() == "paysage" || mi.name.ToLower().Contains("_paysage"))
                                {
                                    if (playlists != null && playlists.items.Count > 0)
                                    {
                                        for (int l = 0; l < playlists.items.Count; l++)
                                        {
                                            stats.uniquePlaylistIdsP = ajouteAListeMDB3(playlists.items[l], stats.uniquePlaylistIdsP);
                                        }
                                    }
                                }

                                if (mi.name.ToLower() == "portrait" || mi.name.ToLower().Contains("_portrait"))
                                {
                                    if (playlists != null && playlists.items.Count > 0)
                                    {
                                        for (int l = 0; l < playlists.items.Count; l++)
                                        {
                                            stats.uniquePlaylistIdsH = ajouteAListeMDB3(playlists.items[l], stats.uniquePlaylistIdsH);
                                        }
                                    }
                                }

                            }
                        }
                    }
                }

                // **************************************************************************************
                //Collecte et réorganisation des playlists utilisées par le sous-dossiers ou par les sites
                // **************************************************************************************
                if (stats.children.Count > 0)
                {
                    // The children are sorted with the default comparer of usedByPlaylistStats.
                    // This order is what both Excel writers later follow when they visit the
                    // children.
                    stats.children.Sort();

                    // This flag is set when any child's name is exactly bandeau, portrait or
                    // paysage, ignoring case.
                    bool cleanChild = false;

                    for (int k = 0; k < stats.children.Count; k++)
                    {
                        //********************
                        //* Association IDS **
                        //********************
                        if (stats.children[k].uniquePlaylistIds.Count > 0)
                        {
                            // The child's entries were already trimmed when the child was built,
                            // so only name and level are copied into the parent's list.
                            for (int r = 0; r < stats.children[k].uniquePlaylistIds.Count; r++)
                            {
                                TELREVEXScheduler.sources.playlistResults results1 = new TELREVEXScheduler.sources.playlistResults();
                                results1.name = stats.children[k].uniquePlaylistIds[r].name;
                                results1.level = stats.children[k].uniquePlaylistIds[r].level;
                                stats.uniquePlaylistIds = ajouteAListeMDB2(results1, stats.uniquePlaylistIds);
                            }
                        }

                        //********************
                        //*** Association B **
                        //********************
                        if (stats.children[k].uniquePlaylistIdsB.Count > 0)
                        {
                            // Bandeau entries bubble up unchanged. Each ancestor therefore also
                            // counts the entries of every banner folder in its subtree.
                            for (int r = 0; r < stats.children[k].uniquePlaylistIdsB.Count; r++)
                            {
                                stats.uniquePlaylistIdsB = ajouteAListeMDB3(stats.children[k].uniquePlaylistIdsB[r], stats.uniquePlaylistIdsB);
                            }
                        }

                        //********************
                        //*** Association P **
                        //********************
                        if (stats.children[k].uniquePlaylistIdsP.Count > 0)
                        {
                            for (int r = 0; r < stats.children[k].uniquePlaylistIdsP.Count; r++)
                            {
                                stats.uniquePlaylistIdsP = ajouteAListeMDB3(stats.children[k].uniquePlaylistIdsP[r], stats.uniquePlaylistIdsP);
                            }
                        }

                        //********************
                        //*** Association H **
                        //********************
                        if (stats.children[k].uniquePlaylistIdsH.Count > 0)
                        {
                            for (int r = 0; r < stats.children[k].uniquePlaylistIdsH.Count; r++)
                            {
                                stats.uniquePlaylistIdsH = ajouteAListeMDB3(stats.children[k].uniquePlaylistIdsH[r], stats.uniquePlaylistIdsH);
                            }
                        }


                        //**************
                        //* Nettoyage **
                        //**************
                        if (stats.children[k].name.ToLower() == "bandeau" || stats.children[k].name.ToLower() == "portrait" || stats.children[k].name.ToLower() == "paysage")
                        {
                            // Only exact names trigger this. A child named "nord_bandeau" still
                            // feeds the category lists but does not set the flag.
                            cleanChild = true;
                        }
                    }

                    if (cleanChild)
                    {
                        // This runs after every child has been merged. The data stays in this
                        // node's lists, but the whole children list is dropped, including children
                        // with other names. For example, with children "bandeau" and "archives",
                        // both vanish from the tree while their playlists remain counted here.
                        stats.children = new List<usedByPlaylistStats>();
                    }
                }

                // Comptage
                stats.count = stats.uniquePlaylistIds.Count;
                // The counts are taken after merging and clearing, so each one covers the node's
                // whole subtree. Sorting uses playlistResults' default comparer and fixes the
                // order in which entries appear on the details sheet.
                stats.uniquePlaylistIds.Sort();

                stats.countB = stats.uniquePlaylistIdsB.Count;
                stats.uniquePlaylistIdsB.Sort();

                stats.countP = stats.uniquePlaylistIdsP.Count;
                stats.uniquePlaylistIdsP.Sort();

                stats.countH = stats.uniquePlaylistIdsH.Count;
                stats.uniquePlaylistIdsH.Sort();
            } 
            catch (Exception ex)
            {
                // Only the message is logged. The method still returns whatever stats holds at
                // this point.
                AjouteDebug("getPlaylistsUsedByPlaylist1 exception error=" + ex.Message.ToString());
            }


            return stats;
        }

        /// <summary>
        /// Récupère les statistiques des playlists utilisées par un dossier de playlists
        /// </summary>
        /// <param name="level">ID du dossier</param>
        /// <param name="mode">1 pour générer aussi le fichier Excel</param>
        /// <returns>Informations sur les playlists</returns>
        [HttpPost]
        public async Task<usedByPlaylistStatsHead> getPlaylistsUsedByPlaylist(int level, int mode)
        {
            // The header is returned only for the rights failure. The session guards below return
            // null, so a null result means there is no usable session, while header.error means
            // the right is missing.
            usedByPlaylistStatsHead header = new usedByPlaylistStatsHead();

            // Obtenir une instance de myViewBag
            myViewBag v = getViewBag(true);

            // Vérifier si myViewBag est null
            if (v == null)
            {
                return null;
            }

            // Vérifier si l'utilisateur est connecté
            if(v.userEmail == "")
            {
                return null;
            }

            // Vérifier si l'utilisateur est connecté
            if (v.telrevexUser == null)
            {
                return null;
            }

            // Vérifier si l'utilisateur a les droits
            if(v.telrevexUser.R.rights[41] == 0)
            {
                // Entry 41 of the user's rights array gates this report. A zero value stops the
                // request here with error text instead of null.
                AjouteDebug("getPlaylistsUsedByPlaylist not a site admin");
                header.error = "User must be a site admin";
                return header;
            }

            // Task.Run moves the recursive database walk and the optional Excel generation onto a
            // thread-pool thread. The captured view bag is used there after the request thread
            // starts awaiting.
            return await Task.Run(() => getPlaylistsUsedByPlaylistLongTime(v, level, mode));
        }

        /// <summary>
        /// This method performs no session or right checks of its own. The async endpoint does them
        /// before calling it.
        /// </summary>
        public usedByPlaylistStatsHead getPlaylistsUsedByPlaylistLongTime(myViewBag v, int level, int mode)
        {
            // The header is always returned and never null. header.stats receives at most one root
            // node, and error is set on every failure path.
            usedByPlaylistStatsHead header = new usedByPlaylistStatsHead();
            try
            {
                AjouteDebug("getPlaylistsUsedByMedia level=" + level);
                
                // Récupérer le média spécifié par son ID
                TELREVEXScheduler.sources.MediaItems mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, level);

                // Vérifier si le média existe
                if (mi == null || (mi.type != 5 || mi.dirType != 1))
                {
                    // Only folders (dirType 1) of type 5 are accepted. A missing id and any other
                    // type or kind of item all end with the same error text.
                    AjouteDebug("Error: invalid parameter");
                    header.error = "Error : invalid parameter";
                    return header;
                }

                //Récupérer le path du média de départ
                mi.putArgument();
                // The full path comes back with a trailing backslash, which is trimmed:
                // "Root\Folder\" becomes "Root\Folder".
                string mediaPath = getFullMediaItemName1(v, level, ""); // Path de tous les medias avec '\' à la fin du path final
                mediaPath = mediaPath.TrimEnd('\\');

                //Vérifier si l'utilisateur peut accéder
                if (verifyIfUserCanAccessMedia(v, mediaPath, 5, true, null,true) == null)
                {
                    // A null result from the access check means the user may not reach this path,
                    // and the tree is never built.
                    AjouteDebug("Error: invalid parameter1");
                    header.error = "Error : invalid parameter1";
                    return header;
                }

                //Algo récursif pour le calcul direct
                usedByPlaylistStats stats = getPlaylistsUsedByPlaylist1(v, mi, mode, mediaPath);
                // The root node is null only if the recursion failed before creating it. In that
                // case stats stays empty and no error is set.
                if(stats != null)
                {
                    header.stats.Add(stats);
                }

                
                // The whole serialized tree is logged, so the log entry grows with the number of
                // sub-folders.
                AjouteDebug("getPlaylistsUsedByMedia " + SerializeObject(header));

                // The spreadsheet is produced only for mode 1. Any other value returns the
                // statistics alone.
                if (mode == 1)
                {
                    // Générer le fichier Excel
                    string excelUrl = GenererExcelStatistiques(v, level, header);
                    // An export failure yields an empty URL while header.error stays unset.
                    header.excelUrl = excelUrl;
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("getPlaylistsUsedByPlaylist exception error=" + ex.Message.ToString());
                // The header keeps any root node that was added before the exception.
                header.error = "Error : Exception";
            }

            return header;
        }

        /// <summary>
        /// Génère un fichier Excel contenant les statistiques d'utilisation des sous playlists
        /// </summary>
        /// <param name="statsHead">Statistiques à export</param>
        /// <returns>URL du fichier Excel généré</returns>
        public string GenererExcelStatistiques(myViewBag v, int id, usedByPlaylistStatsHead statsHead)
        {
            try
            {
                // The using block disposes the workbook on every path, including when saving
                // throws.
                using (Workbook wb = new Workbook())
                {
                    Worksheet worksheet = wb.Worksheets[0];
                    wb.Worksheets.ActiveWorksheet = worksheet;
                    wb.Unit = DevExpress.Office.DocumentUnit.Point;

                    // Création des en-têtes pour la première feuille
                    worksheet.Cells["A1"].Value = "Nom";
                    worksheet.Cells["B1"].Value = "Magasins";
                    worksheet.Cells["C1"].Value = "Bandeaux";
                    worksheet.Cells["D1"].Value = "Paysage";
                    worksheet.Cells["E1"].Value = "Portrait";

                    // Styles des en-têtes
                    CellRange headersRange = worksheet.Range["A1:E1"];
                    headersRange.FillColor = Color.LightGray;
                    headersRange.Font.Bold = true;
                    headersRange.Borders.SetAllBorders(Color.Black, DevExpress.Spreadsheet.BorderLineStyle.Thin);
                    headersRange.Alignment.Horizontal = SpreadsheetHorizontalAlignment.Center;

                    // Ajustement de la largeur des colonnes
                    worksheet.Columns["A"].WidthInCharacters = 60;
                    worksheet.Columns["B"].WidthInCharacters = 10;
                    worksheet.Columns["C"].WidthInCharacters = 12;
                    worksheet.Columns["D"].WidthInCharacters = 12;
                    worksheet.Columns["E"].WidthInCharacters = 12;
                    worksheet.Columns["F"].WidthInCharacters = 12;

                    // Ajout des statistiques
                    int row = 2;
                    // BeginUpdate and EndUpdate batch the cell changes. The two calls must stay
                    // paired around each block of writes.
                    wb.BeginUpdate();
                    foreach (usedByPlaylistStats stat in statsHead.stats)
                    {
                        // Cells[row, col] is zero-based while the header sits in A1, so a starting
                        // index of 2 writes the first node to spreadsheet row 3. Each call returns
                        // the next free index for the following root.
                        row = AddStatisticsToWorksheet(worksheet, stat, row, 0);
                    }
                    wb.EndUpdate();

                    // Création de la seconde feuille pour les détails des playlists
                    Worksheet detailsWorksheet = wb.Worksheets.Add("Détails des playlists");

                    wb.BeginUpdate();
                    // En-têtes pour la feuille de détails
                    detailsWorksheet.Cells["A1"].Value = "Category";
                    detailsWorksheet.Cells["B1"].Value = "Type";
                    detailsWorksheet.Cells["C1"].Value = "Playlist ID";
                    detailsWorksheet.Cells["D1"].Value = "Playlist Name";

                    // Styles des en-têtes de la feuille de détails
                    CellRange detailsHeadersRange = detailsWorksheet.Range["A1:D1"];
                    detailsHeadersRange.FillColor = Color.LightGray;
                    detailsHeadersRange.Font.Bold = true;
                    detailsHeadersRange.Borders.SetAllBorders(Color.Black, BorderLineStyle.Thin);
                    detailsHeadersRange.Alignment.Horizontal = SpreadsheetHorizontalAlignment.Center;

                    // Ajustement de la largeur des colonnes
                    detailsWorksheet.Columns["A"].WidthInCharacters = 30;
                    detailsWorksheet.Columns["B"].WidthInCharacters = 15;
                    detailsWorksheet.Columns["C"].WidthInCharacters = 15;
                    detailsWorksheet.Columns["D"].WidthInCharacters = 60;

                    // Ajout des détails des playlists
                    int detailRow = 2;
                    foreach (usedByPlaylistStats stat in statsHead.stats)
                    {
                        // This walks the same tree again, this time listing every playlist entry
                        // instead of counts.
                        detailRow = AddPlaylistDetailsToWorksheet(detailsWorksheet, stat, detailRow);
                    }
                    wb.EndUpdate();

                    // Définir la première page comme active à la fin
                    worksheet = wb.Worksheets[0];
                    // The summary sheet is made active again so the saved file opens on it.
                    wb.Worksheets.ActiveWorksheet = worksheet;

                    // Sauvegarde du fichier Excel
                    string filename = "statsSubPlaylists_" + id + ".xlsx";
                    // The file name depends only on id, so exporting the same folder again targets
                    // the same path and URL. The disk path uses a backslash, while the URL uses a
                    // forward slash.
                    string outputFilePath = mediasDir + "bis\\" + filename;
                    wb.SaveDocument(outputFilePath, DocumentFormat.OpenXml);

                    // Retourner l'URL du fichier généré
                    return mediasURL + "bis/" + filename;
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("GenererExcelStatistiques Error: " + ex.Message);
                // An empty string signals the failure to the caller, which stores it as excelUrl.
                return "";
            }
        }
       
        /// <summary>
        /// Ajoute les statistiques d'utilisation des sous playlist dans une feuille Excel
        /// </summary>
        /// <param name="worksheet">Feuille de calcul</param>
        /// <param name="stats">Statistiques à ajouter</param>
        /// <param name="row">Ligne de départ</param>
        /// <param name="level">Niveau d'indentation</param>
        /// <returns>Ligne suivante</returns>
        private int AddStatisticsToWorksheet(Worksheet worksheet, usedByPlaylistStats stats, int row, int level)
        {
            // Only the top-level call (level 0) gets the bold parent style. Every deeper node is
            // styled as a child.
            bool isParent = (level == 0);
            
            // Ajouter l'indentation basée sur le niveau
            string indent = new string(' ', level * 4); // 4 espaces par niveau
            
            // Each level adds four spaces before the name, so a grandchild at level 2 shows eight
            // leading spaces.
            worksheet.Cells[row, 0].Value = indent + stats.name;
            worksheet.Cells[row, 1].Value = stats.count;
            worksheet.Cells[row, 2].Value = stats.countB;
            worksheet.Cells[row, 3].Value = stats.countP;
            worksheet.Cells[row, 4].Value = stats.countH;

            // Style pour la ligne
            string range = string.Format("A{0}:E{1}", row + 1, row + 1);
            DevExpress.Spreadsheet.CellRange rowRange = worksheet[range];
            
            if (isParent)
            {
                // Style pour les lignes parentes (niveau 0)
                rowRange.Font.Bold = true;
                rowRange.FillColor = Color.FromArgb(230, 230, 230); // Gris clair
            }
            else
            {
                // Style pour les lignes enfants
                rowRange.FillColor = Color.FromArgb(245, 245, 245); // Gris très clair
            }

            // Bordures pour toutes les lignes
            rowRange.Borders.SetAllBorders(Color.LightGray, DevExpress.Spreadsheet.BorderLineStyle.Thin);
            
            // The node takes one row, and its children follow directly below it in pre-order.
            row++;

            // Ajouter les enfants récursivement
            if (stats.children != null && stats.children.Count > 0)
            {
                foreach (usedByPlaylistStats child in stats.children)
                {
                    // Each recursive call returns the next free row. For a root at index 2 with
                    // two leaf children, the children land at 3 and 4, and 5 is returned.
                    row = AddStatisticsToWorksheet(worksheet, child, row, level + 1);
                }
            }

            return row;
        }

        /// <summary>
        /// Ajoute les détails des playlists par catégorie dans une feuille Excel
        /// </summary>
        /// <param name="worksheet">Feuille de calcul</param>
        /// <param name="stats">Statistiques à ajouter</param>
        /// <param name="row">Ligne de départ</param>
        /// <returns>Ligne suivante</returns>
        private int AddPlaylistDetailsToWorksheet(Worksheet worksheet, usedByPlaylistStats stats, int row)
        {
            // Ajouter un en-tête pour cette catégorie
            worksheet.Cells[row, 0].Value = stats.name;
            // Each node starts with a bold header row that repeats its name and blanks columns B
            // to D.
            worksheet.Cells[row, 1].Value = string.Empty;
            worksheet.Cells[row, 2].Value = string.Empty;
            worksheet.Cells[row, 3].Value = string.Empty;
           
            // Style pour l'en-tête
            string headerRange = string.Format("A{0}:D{1}", row + 1, row + 1);
            DevExpress.Spreadsheet.CellRange headerRowRange = worksheet[headerRange];
            headerRowRange.Font.Bold = true;
            headerRowRange.FillColor = Color.FromArgb(230, 230, 230);
            headerRowRange.Borders.SetAllBorders(Color.LightGray, DevExpress.Spreadsheet.BorderLineStyle.Thin);
            
            row++;

            // Ajouter les playlists uniquePlaylistIds
            if (stats.uniquePlaylistIds != null && stats.uniquePlaylistIds.Count > 0)
            {
                // A parent's lists already include the entries merged from its children. The same
                // playlist is therefore listed again under each ancestor's section.
                foreach (var playlist in stats.uniquePlaylistIds)
                {
                    worksheet.Cells[row, 0].Value = stats.name;
                    worksheet.Cells[row, 1].Value = "All";
                    // The "Playlist ID" column shows the entry's level value.
                    worksheet.Cells[row, 2].Value = playlist.level;
                    worksheet.Cells[row, 3].Value = playlist.name;

                    // Bordures de la ligne
                    string range = string.Format("A{0}:D{1}", row + 1, row + 1);
                    DevExpress.Spreadsheet.CellRange rowRange = worksheet[range];
                    rowRange.Borders.SetAllBorders(Color.LightGray, DevExpress.Spreadsheet.BorderLineStyle.Thin);

                    row++;
                }
            }
            // Ajouter les playlists uniquePlaylistIds Bandeau
            if (stats.uniquePlaylistIdsB != null && stats.uniquePlaylistIdsB.Count > 0)
            {
                foreach (var playlist in stats.uniquePlaylistIdsB)
                {
                    worksheet.Cells[row, 0].Value = stats.name;
                    worksheet.Cells[row, 1].Value = "Bandeau";
                    worksheet.Cells[row, 2].Value = playlist.level;
                    worksheet.Cells[row, 3].Value = playlist.name;

                    // Bordures et couleur de la ligne
                    string range = string.Format("A{0}:D{1}", row + 1, row + 1);
                    DevExpress.Spreadsheet.CellRange rowRange = worksheet[range];
                    rowRange.Borders.SetAllBorders(Color.LightGray, DevExpress.Spreadsheet.BorderLineStyle.Thin);
                    // The fill colour distinguishes the Bandeau rows from the general, Paysage and
                    // Portrait rows.
                    rowRange.FillColor = Color.FromArgb(255, 250, 230); // Léger jaune/orange pour différencier B

                    row++;
                }
            }

            // Ajouter les playlists uniquePlaylistIds Paysage
            if (stats.uniquePlaylistIdsP != null && stats.uniquePlaylistIdsP.Count > 0)
            {
                foreach (var playlist in stats.uniquePlaylistIdsP)
                {
                    worksheet.Cells[row, 0].Value = stats.name;
                    worksheet.Cells[row, 1].Value = "Paysage";
                    worksheet.Cells[row, 2].Value = playlist.level;
                    worksheet.Cells[row, 3].Value = playlist.name;

                    // Bordures et couleur de la ligne
                    string range = string.Format("A{0}:D{1}", row + 1, row + 1);
                    DevExpress.Spreadsheet.CellRange rowRange = worksheet[range];
                    rowRange.Borders.SetAllBorders(Color.LightGray, DevExpress.Spreadsheet.BorderLineStyle.Thin);
                    rowRange.FillColor = Color.FromArgb(230, 250, 230); // Léger vert pour différencier P

                    row++;
                }
            }

            // Ajouter les playlists uniquePlaylistIds Portrait
            if (stats.uniquePlaylistIdsH != null && stats.uniquePlaylistIdsH.Count > 0)
            {
                foreach (var playlist in stats.uniquePlaylistIdsH)
                {
                    worksheet.Cells[row, 0].Value = stats.name;
                    worksheet.Cells[row, 1].Value = "Portrait";
                    worksheet.Cells[row, 2].Value = playlist.level;
                    worksheet.Cells[row, 3].Value = playlist.name;

                    // Bordures et couleur de la ligne
                    string range = string.Format("A{0}:D{1}", row + 1, row + 1);
                    DevExpress.Spreadsheet.CellRange rowRange = worksheet[range];
                    rowRange.Borders.SetAllBorders(Color.LightGray, DevExpress.Spreadsheet.BorderLineStyle.Thin);
                    rowRange.FillColor = Color.FromArgb(230, 230, 250); // Léger bleu pour différencier H

                    row++;
                }
            }

            // Traiter récursivement les enfants
            if (stats.children != null && stats.children.Count > 0)
            {
                foreach (var child in stats.children)
                {
                    // Children are written after all of the parent's entries, depth-first,
                    // continuing from the returned row.
                    row = AddPlaylistDetailsToWorksheet(worksheet, child, row);
                }
            }

            // The result is the next free row. A childless node with two general entries and one
            // Bandeau entry, starting at 5, uses rows 5 to 8 and returns 9.
            return row;
        }

        /// <summary>
        /// Récupère les playlists qui utilisent le média spécifié
        /// </summary>
        /// <param name="level">ID du média</param>
        /// <returns>Informations sur les playlists</returns>
        [Authorize]
        [HttpPost]
        public TELREVEXScheduler.sources.playlistResultsHead getPlaylistsUsedByMedia(int level)
        {
            // The request is logged before any session check.
            AjouteDebug("getPlaylistsUsedByMedia level=" + level);

            // Obtenir une instance de myViewBag
            myViewBag v = getViewBag(true);

            // Vérifier si myViewBag est null
            if (v == null)
            {
                // Every guard returns null. No rights index is checked here, apart from the
                // Authorize attribute.
                return null;
            }

            // Vérifier si l'utilisateur est connecté
            if (v.userEmail == "")
            {
                return null;
            }

            // Vérifier si l'utilisateur est connecté
            if (v.telrevexUser == null)
            {
                return null;
            }

            AjouteDebug("getPlaylistsUsedByMedia A1");

            // Récupérer le média spécifié par son ID
            TELREVEXScheduler.sources.MediaItems mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, level);

            // Vérifier si le média existe
            if (mi == null || (mi.type != 1 && mi.type != 5))
            {
                // Only items of type 1 or 5 are accepted. Any other type, or a missing id, returns
                // null.
                AjouteDebug("getPlaylistsUsedByMedia not a media level! id=" + level);
                return null;
            }

            //Récupérer le path du média de départ
            mi.putArgument();

            AjouteDebug("getPlaylistsUsedByMedia A2");

            string mediaPath = getFullMediaItemName1(v, level, ""); // Path de tous les medias avec '\' à la fin du path final
            mediaPath = mediaPath.TrimEnd('\\');

            //Vérifier si l'utilisateur peut accéder
            int errorType = 0;
            // Type-5 items pass 5 to the access check and other items pass 0. The same value also
            // decides below whether a folder gets expanded.
            if (mi.type == 5) errorType = 5;
            if (verifyIfUserCanAccessMedia(v, mediaPath, errorType, true, null, true) == null)
            {
                AjouteDebug("getPlaylistsUsedByMedia cannot access this level! level=" + level);
                return null;
            }

            AjouteDebug("getPlaylistsUsedByMedia A3");


            try
            {
                //Sélectionner les sous medias 
                List<TELREVEXScheduler.sources.MediaItems> mil;
                // Only folders of type 1 are expanded into all their child media. A type-5 item,
                // even a folder, is looked up as a single item.
                if (mi.dirType == 1 && errorType == 0)
                {
                    //Si il s'agit d'un média de type: dossier
                    AjouteDebug("getPlaylistsUsedByMedia B1");
                    mil = v.myTELREVEXHelper.getAllChildMedias(mi, null);
                }
                else
                {
                    AjouteDebug("getPlaylistsUsedByMedia B2");
                    //Si il s'agit de n'importe quel autre média ou d'une playlist
                    mil = new List<TELREVEXScheduler.sources.MediaItems>();
                    mil.Add(mi);
                }

                if (mil == null)
                {
                    AjouteDebug("getPlaylistsUsedByMedia ml=null!!");
                }
                else
                {
                    // adrlist collects the database ids, and ajouteAListeMDB updates it through
                    // the ref parameter for each database found.
                    List<int> adrlist = new List<int>();
                    for (int k = 0; k < mil.Count; k++)
                    {
                        AjouteDebug("getPlaylistsUsedByMedia looking for " + mil[k].compteur);

                        // Récupérer les MDB qui utilisent chaque média
                        List <TELREVEXScheduler.sources.TVTMediasDatabase> mdl = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXMediasDatabasesSQL(mil[k].compteur, 0, 1);

                        // Each item is looked up by its compteur with the arguments 0 and 1 as
                        // given. An empty or null result only logs "nothing" and moves on.
                        if(mdl!= null && mdl.Count>0)
                        {
                            AjouteDebug("getPlaylistsUsedByMedia mdl.Count=" + mdl.Count);

                            for (int j = 0;j<mdl.Count; j++)
                            {
                                ajouteAListeMDB(mdl[j].dataBaseId, ref adrlist);
                            }
                        } else
                        {
                            AjouteDebug("getPlaylistsUsedByMedia nothing");
                        }
                    } // End for (int k = 0; k < mil.Count; k++)

                    // Récupérer toutes les playlists
                    if(adrlist != null && adrlist.Count > 0)
                    {
                        AjouteDebug("getPlaylistsUsedByMedia B3");
                        TELREVEXScheduler.sources.playlistResultsHead full_headList = new TELREVEXScheduler.sources.playlistResultsHead();
                        for (int k = 0; k < adrlist.Count; k++)
                        {
                            TELREVEXScheduler.sources.playlistResults playlistname = new TELREVEXScheduler.sources.playlistResults();
                            // Each collected database id is used as a media id to resolve its full
                            // path, with the trailing backslash trimmed.
                            playlistname.level = adrlist[k];
                            playlistname.name = getFullMediaItemName1(v, playlistname.level, ""); // Récupérer le nom de la playlist avec l'emplacement complet
                            playlistname.name = playlistname.name.TrimEnd('\\');
                            full_headList.items.Add(playlistname);
                        }
                        AjouteDebug("getPlaylistsUsedByMedia B4");
                        // A result is returned only when at least one database id was collected.
                        return full_headList;
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("getPlaylistsUsedByMedia exception error=" + ex.Message.ToString());
            }

            AjouteDebug("getPlaylistsUsedByMedia FIN");
            // Null is returned when nothing was found, when the child list was null, or after an
            // exception. The caller cannot tell these cases apart.
            return null;
        }

    }
}
