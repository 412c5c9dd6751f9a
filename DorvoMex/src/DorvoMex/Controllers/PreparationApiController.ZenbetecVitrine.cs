/*
 * Builds or refreshes a display made of rows, each with a left and a right cell, under a live
 * stream schedule level and under the parent media level of a database item. createZenbetecVitrine
 * reads the row count, the layout and the live level from res1's special-type parameters. It then
 * checks that a "<level>_Diffusion" schedule level and a media directory of that name both exist
 * and hold every RowN_Left and RowN_Right child. If either check fails, both are deleted and
 * recreated from a template, and the schedule is published at the end. For the two-sided layout it
 * then loads one pair of databases per cell, fills them record by record from res1 through the
 * createZenbetecVitrineReglette* helpers, and saves them all after the last record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using QuaviZo.sources;
using DorvoMex.Models;
using System.Runtime.Caching;
using System.Text;
using Newtonsoft.Json;
using DorvoMex.Controllers;
using System.Web;
using System.IO;
using System.Xml.Serialization;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {

        /// <summary>
        /// res1 carries the parameters and the records as parallel field columns. databaseId is the
        /// media item whose full name locates the root database and whose parent level hosts the
        /// diffusion directory. Every failure is logged through AjouteDebug and simply ends the
        /// method.
        /// </summary>
        private void createZenbetecVitrine(myViewBag v, myXML res1, int databaseId)
        {
            try
            {
                AjouteDebug("createZenbetecVitrine");
                string file = getFullMediaItemName1(v, databaseId, "");

                // The trailing backslash is removed so that GetDirectoryName below works on the
                // last real segment rather than on an empty one.
                file = file.TrimEnd('\\');

                string synchroName = "";

                // Drops the first two path segments, then keeps the directory part and joins it
                // with underscores to form synchroName. Example: "a\b\c\d\e" gives "c\d\e", then
                // "c\d", then "c_d". When no backslash is left, IndexOf returns -1 and
                // Substring(0) leaves the string unchanged.
                int ind1 = file.IndexOf('\\');
                synchroName = file.Substring(ind1 + 1);

                ind1 = synchroName.IndexOf('\\');
                synchroName = synchroName.Substring(ind1 + 1);

                synchroName = Path.GetDirectoryName(synchroName);

                synchroName = synchroName.Replace('\\', '_');


                // file becomes the absolute path on disk; below it is used only to derive
                // pathOfRootDatabase and for logging.
                file = mediasDir + "\\misc\\Databases\\" + file;

                AjouteDebug("createZenbetecVitrine rootDatabase=" + file + " synchroName=" + synchroName);

                // Parameters are positional "key,value" pairs separated by ';'. Slot 0 must have
                // key 34 (row count), slot 1 key 35 (number of sides) and slot 2 key 5 (live
                // stream schedule level counter). Example: "34,3;35,2;5,120" gives cols=3, lr=2
                // and liveStreamSLCompteur=120. A key in the wrong slot leaves that value at 0.
                var specialTypeParameters = res1.specialTypeParameter.Split(';').ToList();

                if (specialTypeParameters == null)
                {
                    AjouteDebug("createZenbetecVitrine empty2");
                    return;
                }

                int cols = 0;


                if (specialTypeParameters.Count > 0)
                {
                    var parVal = specialTypeParameters[0].Split(',').ToList();
                    if (parVal[0] == "34")
                    {
                        // Int32.Parse throws on a non-numeric value, and parVal[1] throws when
                        // nothing follows the key. The outer catch logs either error and nothing
                        // is built.
                        cols = Int32.Parse(parVal[1]);
                    }
                }

                int lr = 0;

                if (specialTypeParameters.Count > 1)
                {
                    var parVal = specialTypeParameters[1].Split(',').ToList();

                    if (parVal[0] == "35")
                    {
                        lr = Int32.Parse(parVal[1]);
                    }
                }

                int liveStreamSLCompteur = 0;

                if (specialTypeParameters.Count > 2)
                {
                    var parVal = specialTypeParameters[2].Split(',').ToList();
                    if (parVal[0] == "5")
                    {
                        liveStreamSLCompteur = Int32.Parse(parVal[1]);
                    }
                }

                // All three values are required. A zero in any of them, whether parsed or left by
                // a wrong key, stops before any schedule or media change.
                if (liveStreamSLCompteur == 0 || cols == 0 || lr == 0)
                {
                    AjouteDebug("createZenbetecVitrine parameters not OK");
                    return;
                }

                var miMasterDB = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, databaseId);

                if (miMasterDB == null)
                {
                    AjouteDebug("createZenbetecVitrine cannot find miMasterDB");
                    return;
                }

                // miMasterDB.level is the parent of the database item; the diffusion media
                // directory is searched for and created under it.
                var miLevel = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, miMasterDB.level);

                if (miLevel == null)
                {
                    AjouteDebug("createZenbetecVitrine cannot findimiLevel");
                    return;
                }

                // The call with 0 is used for the live level itself. Its first entry later
                // supplies paramSL and masterLevel to a newly created diffusion level.
                var slLive = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, liveStreamSLCompteur, 0, "");

                if (slLive == null || slLive.Count == 0)
                {
                    AjouteDebug("createZenbetecVitrine schedule level not found");
                    return;
                }

                var slLiveSL = slLive[0];
                // putArgument is called on each ScheduleLevels taken from these lists before its
                // fields are used.
                slLiveSL.putArgument();

                // The same name is used for the schedule sub-level and for the media directory, so
                // both can be matched and rebuilt together. All name comparisons below ignore
                // case.
                string slDiffusionName = miLevel.name + "_Diffusion";

                bool foundSL = false;
                int slDiffusionCompteur = 0;

                ScheduleLevels diffusionSL = null;

                // Children of the live level, fetched with 1 as for the rows below.
                var slLevels = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, liveStreamSLCompteur, 1, "");
                if (slLevels != null && slLevels.Count > 0)
                {
                    for (int j = 0; j < slLevels.Count; j++)
                    {
                        if (slLevels[j].name.ToLower() == slDiffusionName.ToLower())
                        {
                            //get childs of slDiffusionName

                            var slrows = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, slLevels[j].compteur, 1, "");
                            if (slrows != null && slrows.Count > 0)
                            {
                                // The completeness check runs only for the two-sided layout. For
                                // any other lr, foundSL stays false, so the diffusion level is
                                // always rebuilt.
                                if (lr == 2)
                                {
                                    int ii = 0;

                                    // For each row n from 1 to cols, both RowN_Left and RowN_Right
                                    // must exist among the children, and the first missing one
                                    // breaks out early. ii reaches cols only when every row
                                    // passes; for example, cols=3 needs six children named Row1 to
                                    // Row3 on both sides.
                                    for (ii = 0; ii < cols; ii++)
                                    {
                                        bool lfound = false;
                                        bool rfound = false;

                                        int ii1 = ii + 1;
                                        string slLeft = "Row" + ii1.ToString() + "_Left";
                                        string slRight = "Row" + ii1.ToString() + "_Right";

                                        for (int k = 0; k < slrows.Count; k++)
                                        {
                                            if (slrows[k].name.ToLower() == slLeft.ToLower())
                                            {
                                                lfound = true;
                                            }

                                            if (slrows[k].name.ToLower() == slRight.ToLower())
                                            {
                                                rfound = true;
                                            }
                                        }

                                        if (!rfound || !lfound)
                                        {
                                            break;
                                        }
                                    }

                                    if (ii >= cols)
                                        foundSL = true;
                                }
                            }

                            // The level is kept even when it is incomplete, so that its counter
                            // can be used to delete it below. Only the first name match is
                            // considered.
                            diffusionSL = slLevels[j];
                            diffusionSL.putArgument();
                            slDiffusionCompteur = diffusionSL.compteur;
                            break;
                        }
                    }
                }

                bool foundML = false;


                MediaItems diffusionML = null;

                var miLevels = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, miLevel.compteur, null, "", false, "", false);

                if (miLevels != null && miLevels.Count > 0)
                {
                    for (int j = 0; j < miLevels.Count; j++)
                    {
                        // Only directory entries (dirType 1) count. The same row check used for
                        // schedule levels is applied to the directory's children.
                        if (miLevels[j].dirType == 1 && miLevels[j].name.ToLower() == slDiffusionName.ToLower())
                        {
                            var miRows = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, miLevels[j].compteur, null, "", false, "", false);
                            if (miRows != null && miRows.Count > 0)
                            {
                                if (lr == 2)
                                {
                                    int ii = 0;

                                    for (ii = 0; ii < cols; ii++)
                                    {
                                        bool lfound = false;
                                        bool rfound = false;

                                        int ii1 = ii + 1;
                                        string slLeft = "Row" + ii1.ToString() + "_Left";
                                        string slRight = "Row" + ii1.ToString() + "_Right";

                                        for (int k = 0; k < miRows.Count; k++)
                                        {
                                            if (miRows[k].name.ToLower() == slLeft.ToLower())
                                            {
                                                lfound = true;
                                            }

                                            if (miRows[k].name.ToLower() == slRight.ToLower())
                                            {
                                                rfound = true;
                                            }
                                        }

                                        if (!rfound || !lfound)
                                        {
                                            break;
                                        }
                                    }

                                    if (ii >= cols)
                                        foundML = true;
                                }
                            }

                            // Kept even when incomplete, so the directory and its media can be
                            // removed before recreation.
                            diffusionML = miLevels[j];
                            break;
                        }
                    }
                }


                // Both structures are rebuilt when either one fails the check, keeping the
                // schedule side and the media side in step.
                if (foundSL == false || foundML==false)
                {

                    AjouteDebug("createZenbetecVitrine foundSL == false || foundML==false");

                    if (slDiffusionCompteur != 0)
                    {
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsDelete(slDiffusionCompteur);
                        slDiffusionCompteur = 0;
                    }

                    if (diffusionML != null)
                    {
                        int liveMLCompteur = diffusionML.compteur;

                        string file1 = getFullMediaItemName1(v, liveMLCompteur, "");

                        file1 = file1.TrimEnd('\\');

                        // Disk folder of the old directory. Deletion errors are swallowed, so a
                        // missing or locked folder does not stop the database cleanup that
                        // follows.
                        file1 = mediasDir + "\\misc\\databases\\" + file1;

                        try
                        {
                            Directory.Delete(file1, true);
                        }
                        catch
                        {
                        }

                        //remove medias if any
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.MediaItemsDelete(liveMLCompteur, 1, v.telrevexUser.Compteur, file1);

                        // After its records are deleted, the parent level is marked as modified
                        // and the change on the removed directory is announced.
                        updateLastModifiedDate(v, miLevel.compteur);
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.finChangementPourMediaItem(0, 2, v.myTELREVEXHelper.TELREVEX.IDMachine, liveMLCompteur, 5, v.telrevexUser.email);

                        diffusionML = null;
                    }


                    // The new sub-level under the live level copies the live level's paramSL and
                    // masterLevel. A returned counter of 0 means creation failed.
                    slDiffusionCompteur = v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsAddSubLevel(v.myTELREVEXHelper.TELREVEX.myCompanyID, liveStreamSLCompteur, slDiffusionName, slLiveSL.paramSL, slLiveSL.masterLevel);

                    if (slDiffusionCompteur == 0)
                    {
                        AjouteDebug("createZenbetecVitrine cannot create level " + slDiffusionName);
                        return;
                    }

                    // Reloaded by counter to obtain a full ScheduleLevels object for diffusionSL;
                    // slLive is reused for this.
                    slLive = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, slDiffusionCompteur, 0, "");

                    if (slLive == null || slLive.Count == 0)
                    {
                        AjouteDebug("createZenbetecVitrine schedule level not found 1");
                        return;
                    }

                    diffusionSL = slLive[0];
                    diffusionSL.putArgument();

                    // Created under miMasterDB.level, the same parent searched above, and named
                    // slDiffusionName so the next call finds it.
                    diffusionML = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(miMasterDB.level, 5, 1, v.myTELREVEXHelper.TELREVEX.myCompanyID, "", slDiffusionName, 0, 0, v.telrevexUser.email);

                    if (diffusionML == null)
                    {
                        AjouteDebug("createZenbetecVitrine cannot create media level");
                        return;
                    }
                }

                // From here on, diffusionSL and diffusionML refer either to the complete existing
                // pair or to the freshly created one.
                int slDiffusionMLCompteur = diffusionML.compteur;

                string pathOfRootDatabase = Path.GetDirectoryName(file);

                AjouteDebug("createZenbetecVitrine rootDatabase=" + file + " root=" + pathOfRootDatabase);

                // Everything below runs only for the two-sided layout. For other lr values the
                // method ends after the rebuild without filling any content.
                if (lr == 2)
                {

                    // Total cell count; for example, cols=3 gives 6. It is passed to each per-side
                    // schedule creation.
                    int childMdbNb = lr * cols;

                    if (foundSL == false || foundML == false)
                    {
                        // On a rebuild, each row gets two copies of media item 701084 pasted into
                        // the new diffusion directory, named RowN_Left and RowN_Right. It then
                        // gets its schedule entries for side 0 and side 1.
                        for (int k = 0; k < cols; k++)
                        {
                            int miDivId = 701084;
                            int ii1 = k + 1;

                            string slLeft = "Row" + ii1.ToString() + "_Left";

                            pasteDirectoryTELREVEX(slDiffusionMLCompteur, miDivId, 5, slLeft, true, false, false);

                            string slRight = "Row" + ii1.ToString() + "_Right";

                            pasteDirectoryTELREVEX(slDiffusionMLCompteur, miDivId, 5, slRight, true, false, false);


                            // Side index 0 is the left cell and 1 the right. synchroName from the
                            // path parsing above is passed along.
                            createZenbetecVitrineRegletteSL(v, res1, diffusionSL, slDiffusionMLCompteur, k, 0, childMdbNb, synchroName);
                            createZenbetecVitrineRegletteSL(v, res1, diffusionSL, slDiffusionMLCompteur, k, 1, childMdbNb, synchroName);
                        }
                    }

                    // Collects one entry per row and side, each holding the loaded master and
                    // reglette databases with their file names. Both lists are indexed by row in
                    // the loops below.
                    PreparationApiController.ListMDBForRegletteHead lfh = new ListMDBForRegletteHead();

                    for (int k = 0; k < cols; k++)
                    {
                        // A null result is skipped rather than stored, which is why the counts are
                        // checked next.
                        var tmp = createZenbetecVitrineRegletteClearMdb(v, res1, diffusionSL, slDiffusionMLCompteur, k, 0);
                        if (tmp != null)
                        {
                            lfh.left.Add(tmp);
                        }

                        tmp = createZenbetecVitrineRegletteClearMdb(v, res1, diffusionSL, slDiffusionMLCompteur, k, 1);
                        if (tmp != null)
                        {
                            lfh.right.Add(tmp);
                        }
                    }

                    // Both lists must hold exactly cols entries. Otherwise lfh.left[j] and
                    // lfh.right[j] below would not line up with row j, or would be out of range.
                    if (lfh.left.Count != lfh.right.Count)
                    {
                        AjouteDebug("createZenbetecVitrine lfh.left.Count=" + lfh.left.Count + " != lfh.right.Count=" + lfh.right.Count);
                        return;
                    }

                    if (lfh.left.Count != cols)
                    {
                        AjouteDebug("createZenbetecVitrine lfh.left.Count1=" + lfh.left.Count + " != " + cols);
                        return;
                    }


                    //get all record from zenbetec
                    if (res1.fields[0].records.Count > 0)
                    {
                        AjouteDebug("createZenbetecVitrine record count=" + res1.fields[0].records.Count);


                        int timerNb = 0;

                        // The fields are parallel columns indexed by record: field 0 gives the
                        // record count, field 10 the record type and field 12 the base64 payload
                        // of widget records.
                        for (int i = 0; i < res1.fields[0].records.Count; i++)
                        {

                            if (res1.fields[10].records[i].val.StartsWith("TELREVEXWidgetEplv"))
                            {

                                // timerNb counts widget records only, starting at 1, and is passed
                                // to each cell. Media records do not advance it.
                                timerNb++;


                                //if there is an element "TELREVEXWidgetEplv" --> create a timer

                                RegletteHead regletteHead = null;
                                List<Reglette> reglettes = null;

                                //now we have to create ePLVSuper content dynamically
                                string data = res1.fields[12].records[i].val;

                                if (data !="")
                                {
                                    // Decoding sits outside the inner try. An invalid base64
                                    // payload is therefore caught only by the outer catch, which
                                    // ends the whole method with nothing saved.
                                    byte[] bSys4 = Convert.FromBase64String(data);

                                    data = Encoding.UTF8.GetString(bSys4);

                                    AjouteDebug("createZenbetecVitrine base64=" + data);

                                    // A JSON error is logged, and the record is still processed
                                    // with regletteHead and reglettes left null.
                                    try
                                    {
                                        regletteHead = JsonConvert.DeserializeObject<RegletteHead>(data);

                                        if (regletteHead != null && regletteHead.reglettes != null)
                                        {
                                            AjouteDebug("createZenbetecVitrine regletteHead !=null");


                                            reglettes = regletteHead.reglettes.ToList();

                                            if (reglettes != null && reglettes.Count > 0)
                                            {
                                                AjouteDebug("createZenbetecVitrine reglettes.Count=" + reglettes.Count);

                                                // One reglette per cell is required; for example,
                                                // cols=3 and lr=2 need 6. Any other count drops the
                                                // list, so every cell gets null for this record
                                                // while regletteHead is still passed.
                                                int ztests = cols * lr;

                                                if (reglettes.Count != ztests)
                                                {
                                                    AjouteDebug("!!createZenbetecVitrine reglettes not OK. count should be " + ztests);
                                                    reglettes = null;
                                                }
                                            }

                                            AjouteDebug("createZenbetecVitrine objr=" + SerializeObject(regletteHead));
                                        }
                                    }
                                    catch (Exception ex5)
                                    {
                                        AjouteDebug("createZenbetecVitrine JsonConvert error:" + ex5.Message);
                                    }
                                }

                                for (int j = 0; j < cols; j++)
                                {

                                    Reglette reglette1left = null;
                                    Reglette reglette1right = null;

                                    if (reglettes != null)
                                    {
                                        // Reglettes are stored row by row, left then right, so row
                                        // j uses indexes 2j and 2j+1. For example, row 1 takes
                                        // indexes 2 and 3.
                                        int og = j * 2;

                                        reglette1left = reglettes[og++];
                                        reglette1right = reglettes[og];
                                    }

                                    // Each call adds this record's content to the row's in-memory
                                    // databases held in lfh. Nothing is written to disk until all
                                    // records are processed.
                                    createZenbetecVitrineReglette(v, res1, diffusionSL, slDiffusionMLCompteur, j, 0, reglette1left, regletteHead, i, timerNb, lfh.left[j], databaseId);
                                    createZenbetecVitrineReglette(v, res1, diffusionSL, slDiffusionMLCompteur, j, 1, reglette1right, regletteHead, i, timerNb, lfh.right[j], databaseId);
                                }
                            }
                            else // not "TELREVEXWidgetEplv" => ePageContent - MEDIA
                            {
                                // Non-widget records are media, and every cell of every row
                                // receives the same record i.
                                for (int j = 0; j < cols; j++)
                                {
                                    createZenbetecVitrineRegletteMedia(v, res1, diffusionSL, slDiffusionMLCompteur, 
                                        j, 0, i, lfh.left[j], databaseId);

                                    createZenbetecVitrineRegletteMedia(v, res1, diffusionSL, slDiffusionMLCompteur, 
                                        j, 1, i, lfh.right[j], databaseId);
                                }
                            }
                        }
                    }

                    AjouteDebug("createZenbetecVitrine ici");

                    // Saves happen once, after all records, so each database file holds the
                    // content accumulated from every record. Errors are logged for the left side
                    // only; the right-side saves are not checked.
                    for (int j = 0; j < cols; j++)
                    {
                        lfh.left[j].masterDb.saveMyXML(lfh.left[j].masterDbName, false, false);

                        if (lfh.left[j].masterDb.error != "")
                        {
                            AjouteDebug("createZenbetecVitrine error22 " + lfh.left[j].masterDb.error);
                        }

                        AjouteDebug("createZenbetecVitrine lfh.left[r].regletteDbName=" + lfh.left[j].regletteDbName + " " + SerializeObject(lfh.left[j].regletteDb));

                        lfh.left[j].regletteDb.saveMyXML(lfh.left[j].regletteDbName, false, false);

                        if (lfh.left[j].regletteDb.error != "")
                        {
                            AjouteDebug("createZenbetecVitrine error23 " + lfh.left[j].regletteDb.error);
                        }

                        lfh.right[j].masterDb.saveMyXML(lfh.right[j].masterDbName, false, false);

                        lfh.right[j].regletteDb.saveMyXML(lfh.right[j].regletteDbName, false, false);
                    }

                    // Publishing follows only a rebuild. An existing complete structure only has
                    // its database content rewritten.
                    if (foundSL == false || foundML == false)
                    { 
                        publishSchedule(v, 0, diffusionSL.compteur, 0, diffusionSL, 0, 1, "", "", "", "");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including index and parse errors, is logged and swallowed.
                // Changes already made, such as a deleted or newly created level, stay in place.
                AjouteDebug("createZenbetecVitrine Exception error:" + ex.Message);
            }
        }
    }
}
