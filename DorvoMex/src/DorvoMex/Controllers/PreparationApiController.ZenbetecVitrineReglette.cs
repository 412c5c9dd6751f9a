/*
 * Edits the layout data for one vitrine row. It finds the row's media tables, appends rows to
 * them, and rewrites a base64-wrapped TVTXML document stored in the reglette table.
 * createZenbetecVitrineRegletteClearMdb loads "masterdb.xml" and "etiquettes 2880x158.xml" under
 * the row's level, empties them (keeping the reglette header record) and returns them in a
 * ListMDBForReglette, or null unless both load. createZenbetecVitrineReglette and
 * createZenbetecVitrineRegletteMedia take that holder and append one record per master field. The
 * former also adds a reglette row and passes the stored TVTXML through
 * createZenbetecVitrineRegletteTransforme, which points matching XML changes at the reglette's
 * thumbnails or background. createZenbetecVitrineRegletteSL creates a sub schedule level for the
 * row and starts its build through creeSchedule2, and every method catches its own exceptions and
 * reports them through AjouteDebug.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Http;
using System.Xml.Serialization;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Walks the XML changes in order and edits each one's parallel Items and ItemsElementName
        /// lists in place, returning the same TVTXML instance. A change whose uniqueID is in
        /// listUID takes its dx, media URL and media id from the current thumb, or is marked
        /// deleted once the thumbs have run out. A change whose uniqueID equals removeAnimation
        /// takes the head's background media, or is removed from the list when the head has none.
        /// </summary>
        private TELREVEXScheduler.sources.TVTXML createZenbetecVitrineRegletteTransforme(myViewBag v, TELREVEXScheduler.sources.TVTXML telrevexXML, TELREVEXScheduler.sources.Reglette r, TELREVEXScheduler.sources.RegletteHead regletteHead)
        {
            // Any exception ends the walk, for example a non-numeric uniqueID, bad base64 or a
            // null regletteHead. Changes already written back stay edited, and the partly modified
            // document is still returned by the last statement.
            try
            {
                List<TELREVEXScheduler.sources.RegletteThumb> liste = null;
                // liste_Available is a 1-based cursor into the thumbs: 0 means there are none, and
                // a value above liste_Count means all have been used. Every use of a thumb first
                // tests both bounds.
                int liste_Available = 0;
                int liste_Count = 0;

                // Horizontal offsets for reglette type "5", indexed by thumbId 0 to 4; for example
                // thumbId 2 gives a dx of 1220.
                List<int> imgX5 = new List<int>();
                imgX5.Add(0);
                imgX5.Add(610);
                imgX5.Add(1220);
                imgX5.Add(1830);
                imgX5.Add(2438);

                // Offsets for reglette type "4", indexed by thumbId 0 to 3; thumbId 3 gives 2438,
                // the same last offset as imgX5.
                List<int> imgX4 = new List<int>();
                imgX4.Add(0);
                imgX4.Add(812);
                imgX4.Add(1624);
                imgX4.Add(2438);
                // Counts thumb changes matched so far, and is also the start index of the listUID
                // search. After two matches only listUID[2] to listUID[4] can still match, and
                // after five nothing can.
                int imgXPos = 0;


                // Without a reglette nothing is edited, and the document is returned exactly as
                // given.
                if (r == null)
                    return telrevexXML;

                // With no thumbs liste_Available stays 0, so every matched thumb change is marked
                // deleted instead of filled.
                if (r.thumb == null || r.thumb.Count() == 0)
                {
                    // Vieille version
                }
                else
                {
                    liste_Available = 1;
                    liste_Count = r.thumb.Count();
                    liste = r.thumb.ToList();
                }

                // Unique IDs of the changes that receive thumb data; each match is looked up only
                // at or after position imgXPos.
                List<int> listUID = new List<int>();
                listUID.Add(100006);
                listUID.Add(100094);
                listUID.Add(100054);
                listUID.Add(100002);
                listUID.Add(100003);
                // Unique ID of the change that receives the head's background media.
                int removeAnimation = 100037;

                // Holds the index plus one of the change to drop, so that 0 means none. The
                // removal waits until after the loop so that the indexes used during the walk stay
                // valid.
                int mustRemoveAnim = 0;
                // A null or empty change list leaves the document untouched.
                if(telrevexXML.XMLChanges!=null && telrevexXML.XMLChanges.Count>0)
                {
                    for (int no = 0; no < telrevexXML.XMLChanges.Count; no++)
                    {
                        // Counts the entries handled within this change. Every third one advances
                        // liste_Available to the next thumb, and the count restarts at 0 for each
                        // change.
                        int nbnida = 0;
                        TELREVEXScheduler.sources.TVTXMLXMLChange xmlChange = telrevexXML.XMLChanges[no];
                        // Changes without Items are skipped and are not written back.
                        if (xmlChange.Items != null && xmlChange.Items.Count() > 0)
                        {
                            // Calcul la liste
                            List<string> itl = xmlChange.Items.ToList();
                            
                            // ItemsElementName names the kind of each Items entry at the same
                            // position, so the two lists are always edited together. The loops
                            // index itcl by itl's positions, so a shorter itcl throws into the
                            // outer catch after the mismatch is reported.
                            List<TELREVEXScheduler.sources.ItemsChoiceType> itcl = xmlChange.ItemsElementName.ToList();
                            if (itl.Count != itcl.Count)
                            {
                                AjouteDebug("!!!!! itl=" + SerializeObject(itl));
                                AjouteDebug("???? itcl=" + SerializeObject(itcl));
                            }
                            // removed records that the change already had an isDeleted entry. The
                            // thumb pass and the background pass below both read and set it.
                            bool removed = false;
                            bool isFound2 = false;
                            bool isFound3 = false;

                            // The first pass only classifies the change by its uniqueID entries;
                            // nothing is edited yet.
                            for (int no1 = 0; no1 < itl.Count; no1++)
                            {
                                TELREVEXScheduler.sources.ItemsChoiceType enm = itcl[no1];
                                if (enm == TELREVEXScheduler.sources.ItemsChoiceType.uniqueID)
                                {
                                    // int.Parse throws on a non-numeric value, and that ends the
                                    // whole walk through the outer catch.
                                    int uniqueID = int.Parse(itl[no1]);

                                    if (imgXPos < listUID.Count)
                                    {
                                        for (int n = imgXPos; n < listUID.Count; n++)
                                        {
                                            if (uniqueID == listUID[n])
                                            {
                                                isFound2 = true;
                                                break;
                                            }
                                        }
                                    }
                                    // A change can match both sets; the thumb pass then runs
                                    // first, and the background pass sees its edits and its
                                    // removed flag.
                                    if (uniqueID == removeAnimation)
                                    {
                                        isFound3 = true;
                                    }
                                }
                            }
                            // A thumb change. Its dx and media values are taken once from the
                            // thumb at the cursor before editing. Later entries of the same change
                            // keep those values even if the cursor moves in the middle of the
                            // change.
                            if (isFound2)
                            {
                                imgXPos++;
                                int posXeval = 0;


                                string mediaURL = "";
                                int mediaId = 0;
                                // posXeval stays 0 when the type is "5" or "4" and thumbId is
                                // outside that table's range.
                                if (liste_Available > 0)
                                {
                                    // When the cursor is out of range, mediaURL stays empty and
                                    // mediaId stays 0. They are not used, because the cursor
                                    // advances only while it is in range and so it cannot come
                                    // back.
                                    if (liste_Available <= liste_Count)
                                    {
                                        mediaURL = liste[liste_Available - 1].name;
                                        mediaId = liste[liste_Available - 1].id;
                                        // Types "5" and "4" map thumbId to a fixed slot offset,
                                        // and any other type uses the thumb's own pos. Example:
                                        // type "4" with thumbId 1 gives 812.
                                        if (r.type == "5")
                                        {
                                            int thumbId = 0;
                                            thumbId = liste[liste_Available - 1].thumbId;
                                            if (thumbId >= 0 && thumbId < 5)
                                            {
                                                posXeval = imgX5[thumbId];
                                            }
                                        }
                                        else if (r.type == "4")
                                        {
                                            int thumbId = 0;
                                            thumbId = liste[liste_Available - 1].thumbId;
                                            if (thumbId >= 0 && thumbId < 4)
                                            {
                                                posXeval = imgX4[thumbId];
                                            }
                                        }
                                        else
                                        {
                                            // Types other than "5" and "4" take pos as stored on
                                            // the thumb.
                                            posXeval = liste[liste_Available - 1].pos;
                                        }
                                    }
                                }

                                // Walking backwards keeps the positions of entries not yet visited
                                // valid when an entry is removed.
                                for (int no1 = itl.Count - 1; no1 >= 0; no1--)
                                {
                                    TELREVEXScheduler.sources.ItemsChoiceType enm = itcl[no1];

                                    // While a thumb is in range the deletion flag is dropped from
                                    // the change; otherwise its value is forced to "true".
                                    if (enm == TELREVEXScheduler.sources.ItemsChoiceType.isDeleted)
                                    {
                                        removed = true;
                                        
                                        if (liste_Available > 0)
                                        {
                                            if (liste_Available <= liste_Count)
                                            {
                                                itl.RemoveAt(no1);
                                                itcl.RemoveAt(no1);
                                                nbnida++;
                                                // Example: a change holding one isDeleted, one dx
                                                // and one addMediaObjectbase64 entry reaches three
                                                // here, and the next matched change gets the next
                                                // thumb.
                                                if (nbnida >= 3)
                                                {
                                                    liste_Available += 1;
                                                    nbnida = 0;
                                                }

                                                // Skips the later kind checks for the removed entry,
                                                // whose position now belongs to no entry of this
                                                // change.
                                                continue;
                                            }
                                        }
                                        itl[no1] = "true";
                                    }
                                    // dx is replaced only while a thumb is in range; once the
                                    // thumbs run out it keeps its old value.
                                    if (enm == TELREVEXScheduler.sources.ItemsChoiceType.dx)
                                    {
                                        if (liste_Available > 0)
                                        {
                                            if (liste_Available <= liste_Count)
                                            {
                                                itl[no1] = posXeval.ToString();
                                                nbnida++;
                                                if (nbnida >= 3)
                                                {
                                                    liste_Available += 1;
                                                    nbnida = 0;
                                                }
                                            }
                                        }
                                                

                                    }
                                    if (enm == TELREVEXScheduler.sources.ItemsChoiceType.addMediaObjectbase64)
                                    {
                                        if (liste_Available > 0)
                                        {
                                            if (liste_Available <= liste_Count)
                                            {
                                                // The entry holds base64 of UTF-8 XML for a
                                                // TELREVEXAdditionalMedias. It is decoded, given the
                                                // thumb's URL, id and dx, and encoded back the same
                                                // way. An empty value is left as is but still counts
                                                // toward the thumb advance.
                                                string imageURL = itl[no1];
                                                if (imageURL != "")
                                                {
                                                    // FromBase64String throws on malformed input, and
                                                    // that ends the walk through the outer catch.
                                                    byte[] base64EncodedBytes1 = System.Convert.FromBase64String(imageURL);
                                                    imageURL = System.Text.Encoding.UTF8.GetString(base64EncodedBytes1);
                                                    System.IO.MemoryStream strm = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(imageURL));
                                                    XmlSerializer serl = new XmlSerializer(typeof(TELREVEXScheduler.sources.TELREVEXAdditionalMedias));
                                                    TELREVEXScheduler.sources.TELREVEXAdditionalMedias media = (TELREVEXScheduler.sources.TELREVEXAdditionalMedias)serl.Deserialize(strm);
                                                    if (media == null)
                                                    {
                                                        AjouteDebug("createZenbetecVitrineRegletteTransforme TELREVEXAdditionalMedias=null!!");
                                                    }
                                                    else
                                                    {
                                                        // The media document gets the same posXeval as the
                                                        // change's dx entry, so the two stay in step.
                                                        media.mediaURL = mediaURL;
                                                        media.mediaId = mediaId.ToString();
                                                        media.dx = posXeval.ToString();
                                                        imageURL = SerializeObject(media);
                                                        // This cuts through the first '>', or through the
                                                        // second when the text starts with "<?xml". That
                                                        // drops the declaration and any attributes on the
                                                        // root start tag, such as namespace declarations,
                                                        // and a bare root tag is put back. Example: <?xml
                                                        // …?><TELREVEXAdditionalMedias a=…><dx>… becomes
                                                        // <TELREVEXAdditionalMedias><dx>…
                                                        int p = imageURL.IndexOf('>', 0);
                                                        if (p != -1)
                                                        {
                                                            if (imageURL.StartsWith("<?xml"))
                                                                p = imageURL.IndexOf('>', p + 1);
                                                        }
                                                        if (p != -1)
                                                        {
                                                            imageURL = "<TELREVEXAdditionalMedias>" + imageURL.Substring(p + 1);
                                                        }


                                                        byte[] base64EncodedBytes = System.Text.Encoding.UTF8.GetBytes(imageURL);
                                                        itl[no1] = System.Convert.ToBase64String(base64EncodedBytes);
                                                    }
                                                }

                                                nbnida++;
                                                if (nbnida >= 3)
                                                {
                                                    liste_Available += 1;
                                                    nbnida = 0;
                                                }
                                            }
                                        }
                                    }
                                    // isisDeleted entries are always dropped, whether or not any
                                    // thumbs remain.
                                    if (enm == TELREVEXScheduler.sources.ItemsChoiceType.isisDeleted)
                                    {
                                        itl.RemoveAt(no1);
                                        itcl.RemoveAt(no1);

                                    }
                                }
                                // A change with no isDeleted entry still counts one toward the
                                // advance while thumbs remain. Example: its dx and
                                // addMediaObjectbase64 entries give two, this gives three, and the
                                // cursor moves on. When no thumb is left, an isDeleted "true"
                                // entry is appended instead.
                                if (!removed)
                                {
                                    if (liste_Available > 0 && liste_Available <= liste_Count)
                                    {
                                        nbnida++;
                                        if (nbnida >= 3)
                                        {
                                            liste_Available += 1;
                                            nbnida = 0;
                                        }
                                    }
                                    else
                                    {
                                        // The appended pair goes at the end after the backward
                                        // walk has finished, so it is never revisited.
                                        itl.Add("true");
                                        itcl.Add(TELREVEXScheduler.sources.ItemsChoiceType.isDeleted);
                                    }
                                }
                            }
                            // A background change gets the head's background URL and id in its
                            // media entries, but its dx is left as it is.
                            if (isFound3)
                            {
                                string bgURL = "";
                                int bgId = 0;
                                bool bgAvailable = false;
                                // A null or empty backgroundMediaUrl goes to the else branch,
                                // which marks the whole change for removal.
                                if (regletteHead.backgroundMediaUrl != null && regletteHead.backgroundMediaUrl != "")
                                {
                                    bgURL = regletteHead.backgroundMediaUrl;
                                    bgId = regletteHead.backgroundMediaId;
                                    bgAvailable = true;

                                    // Same backward walk as the thumb pass. bgAvailable is set
                                    // just above, so isDeleted entries are removed here.
                                    for (int no1 = itl.Count - 1; no1 >= 0; no1--)
                                    {
                                        TELREVEXScheduler.sources.ItemsChoiceType enm = itcl[no1];

                                        if (enm == TELREVEXScheduler.sources.ItemsChoiceType.isDeleted)
                                        {
                                            removed = true;

                                            if (bgAvailable)
                                            {
                                                itl.RemoveAt(no1);
                                                itcl.RemoveAt(no1);
                                                continue;
                                            }

                                            itl[no1] = "true";

                                        }
                                        // Same decode, edit, trim and re-encode as in the thumb
                                        // pass, but only mediaURL and mediaId are set.
                                        if (enm == TELREVEXScheduler.sources.ItemsChoiceType.addMediaObjectbase64)
                                        {
                                            string imageURL = itl[no1];
                                            if (imageURL != "")
                                            {
                                                byte[] base64EncodedBytes1 = System.Convert.FromBase64String(imageURL);
                                                imageURL = System.Text.Encoding.UTF8.GetString(base64EncodedBytes1);
                                                System.IO.MemoryStream strm = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(imageURL));
                                                XmlSerializer serl = new XmlSerializer(typeof(TELREVEXScheduler.sources.TELREVEXAdditionalMedias));
                                                TELREVEXScheduler.sources.TELREVEXAdditionalMedias media = (TELREVEXScheduler.sources.TELREVEXAdditionalMedias)serl.Deserialize(strm);
                                                if (media == null)
                                                {
                                                    AjouteDebug("createZenbetecVitrineRegletteTransforme TELREVEXAdditionalMedias=null!!");
                                                }
                                                else
                                                {
                                                    media.mediaURL = bgURL;
                                                    media.mediaId = bgId.ToString();
                                                    imageURL = SerializeObject(media);
                                                    int p = imageURL.IndexOf('>', 0);
                                                    if (p != -1)
                                                    {
                                                        if (imageURL.StartsWith("<?xml"))
                                                            p = imageURL.IndexOf('>', p + 1);
                                                    }
                                                    if (p != -1)
                                                    {
                                                        imageURL = "<TELREVEXAdditionalMedias>" + imageURL.Substring(p + 1);
                                                    }


                                                    byte[] base64EncodedBytes = System.Text.Encoding.UTF8.GetBytes(imageURL);
                                                    itl[no1] = System.Convert.ToBase64String(base64EncodedBytes);
                                                }
                                            }
                                        }
                                        if (enm == TELREVEXScheduler.sources.ItemsChoiceType.isisDeleted)
                                        {
                                            itl.RemoveAt(no1);
                                            itcl.RemoveAt(no1);

                                        }
                                    }
                                    // removed may already be true from the thumb pass when the
                                    // change matched both ID sets. With a background present
                                    // nothing is appended either way.
                                    if (!removed)
                                    {
                                        if (bgAvailable)
                                        {
                                            
                                        }
                                        else
                                        {
                                            itl.Add("true");
                                            itcl.Add(TELREVEXScheduler.sources.ItemsChoiceType.isDeleted);
                                        }
                                    }
                                }
                                else
                                {
                                    // Each change that qualifies overwrites mustRemoveAnim, so
                                    // only the last one found is removed after the loop.
                                    AjouteDebug("mustRemoveAnim: " + no);
                                    mustRemoveAnim = no + 1;
                                }
                            }

                            // The edited lists replace the change's arrays once per change, after
                            // both passes.
                            telrevexXML.XMLChanges[no].Items = itl.ToArray();
                            telrevexXML.XMLChanges[no].ItemsElementName = itcl.ToArray();
                        }
                    }
                    if (mustRemoveAnim != 0)
                    {
                        telrevexXML.XMLChanges.RemoveAt(mustRemoveAnim - 1);
                    }
                }

                
            }
            catch (System.Exception ex)
            {
                AjouteDebug("createZenbetecVitrineRegletteTransforme( Exception error:" + ex.Message);

            }


            
            return telrevexXML;
        }

        /// <summary>
        /// Finds the row's level by item name and loads both of its tables fresh from disk. Every
        /// master field is emptied, and every reglette field is cut to its first record, the
        /// header. Returns null unless both tables loaded, including when an exception stops the
        /// search.
        /// </summary>
        private ListMDBForReglette createZenbetecVitrineRegletteClearMdb(myViewBag v, TELREVEXScheduler.sources.myXML res1, TELREVEXScheduler.sources.ScheduleLevels slSource, int playlistLevel, int rowN, int rowPos)
        {
            ListMDBForReglette lp = new ListMDBForReglette();
            try
            {
                // Row name example: rowN 2 with rowPos 1 gives "Row3_Right". rowPos 0 adds
                // "_Left", and any other rowPos adds no suffix.
                int no = rowN + 1;
                string b = "Row" + no;
                if (rowPos == 0)
                    b += "_Left";
                if (rowPos == 1)
                    b += "_Right";
                // The playlist level lists the rows by name. The matching item's compteur is
                // itself a level, which holds the row's databases.
                List<TELREVEXScheduler.sources.MediaItems> list = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, playlistLevel);
                if (list != null && list.Count > 0)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i].name.ToLower() == b.ToLower())
                        {
                            int masterLevel = list[i].compteur;
                            List<TELREVEXScheduler.sources.MediaItems> list1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, masterLevel);
                            if (list1 != null && list1.Count > 0)
                            {
                                for (int j = 0; j < list1.Count; j++)
                                {
                                    if (list1[j].name.ToLower() == "masterdb.xml")
                                    {
                                        // TrimEnd strips trailing backslashes, so an empty file
                                        // name yields the Databases folder path without a final
                                        // separator.
                                        string filename = getFullMediaItemName1(v, list1[j].compteur, "");
                                        string trueFilename = mediasDir + "\\misc\\Databases\\" + filename;
                                        trueFilename = trueFilename.TrimEnd(new char[] { '\\' });
                                        TELREVEXScheduler.sources.myXML mx = new TELREVEXScheduler.sources.myXML();
                                        mx = mx.loadMyXML(trueFilename);
                                        // Fewer than two fields counts as a failed load;
                                        // lp.masterDb then stays null and the method returns null.
                                        if (mx == null || mx.fields == null || mx.fields.Count < 2)
                                        {
                                            AjouteDebug("createZenbetecVitrineRegletteMdb cannot load " + trueFilename);
                                        }
                                        else
                                        {
                                            // Each field gets a new empty list, so the rows
                                            // appended later start at index 0.
                                            for (int n = 0; n < mx.fields.Count; n++)
                                            {
                                                // RAZ
                                                mx.fields[n].records = new List<TELREVEXScheduler.sources.myRecord>();
                                            }
                                            // The table's full path and media id travel with it in
                                            // lp.
                                            lp.masterDbName = trueFilename;
                                            lp.masterDb = mx;
                                            lp.masterDbId = list1[j].compteur;
                                        }
                                    }
                                    // Names are compared lower-cased, and both tables can be found
                                    // in the same pass over list1.
                                    if (list1[j].name.ToLower() == "etiquettes 2880x158.xml")
                                    {
                                        int databaseId = list1[j].compteur;
                                        string filename = getFullMediaItemName1(v, databaseId, "");
                                        string trueFilename = mediasDir + "\\misc\\Databases\\" + filename;
                                        trueFilename = trueFilename.TrimEnd(new char[] { '\\' });
                                        TELREVEXScheduler.sources.myXML mx = new TELREVEXScheduler.sources.myXML();
                                        mx = mx.loadMyXML(trueFilename);
                                        if (mx == null || mx.fields == null || mx.fields.Count < 2)
                                        {
                                            AjouteDebug("createZenbetecVitrineReglette cannot load " + trueFilename);
                                        }
                                        else
                                        {
                                            // Keeping records[0] leaves every field with exactly
                                            // one record. A field with no records throws here, and
                                            // the exception ends the search.
                                            for (int n = 0; n < mx.fields.Count; n++)
                                            {
                                                // On garde l'entete
                                                List<TELREVEXScheduler.sources.myRecord> listRec = new List<TELREVEXScheduler.sources.myRecord>();
                                                listRec.Add(mx.fields[n].records[0]);
                                                mx.fields[n].records = listRec;
                                            }
                                            lp.regletteDb = mx;
                                            lp.regletteDbName = trueFilename;
                                            lp.regletteDbId = list1[j].compteur;
                                        }
                                    }
                                }
                            }


                            // Only the first item named after the row is used.
                            break;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                AjouteDebug("createZenbetecVitrineRegletteMdb Exception error:" + ex.Message);
            }
            // Also reached after an exception, so a partial load returns null.
            if (lp.regletteDb == null || lp.masterDb == null)
            {
                return null;
            }
            return lp;
        }


        /// <summary>
        /// Appends one master row and one reglette row for element numElementReglette, then
        /// rewrites the TVTXML stored in the reglette table's field 3 through
        /// createZenbetecVitrineRegletteTransforme. lf is the holder built by
        /// createZenbetecVitrineRegletteClearMdb. res1 supplies the source values at row
        /// posElementMasterDb.
        /// </summary>
        private void createZenbetecVitrineReglette(myViewBag v, TELREVEXScheduler.sources.myXML res1, TELREVEXScheduler.sources.ScheduleLevels slSource, int playlistLevel, int rowN, int rowPos, 
            TELREVEXScheduler.sources.Reglette r, TELREVEXScheduler.sources.RegletteHead regletteHead, int posElementMasterDb, int numElementReglette, ListMDBForReglette lf, int databaseId)
        {
            try
            {
                int no = rowN + 1;
                string b = "Row" + no;
                if (rowPos == 0)
                    b += "_Left";
                if (rowPos == 1)
                    b += "_Right";

                // The row position is stored on the reglette object itself, so the caller sees it
                // after the call.
                r.rowPos = rowPos;

                AjouteDebug("createZenbetecVitrineReglette name=" + b + " sLevel=" + slSource.compteur + " playlistLevel=" + playlistLevel + " rowN=" + rowN + " rowPos=" + rowPos);
                TELREVEXScheduler.sources.myXML masterDb = lf.masterDb;
                // var4 and var5 are set on the shared master table at every call, so the values
                // from the last call remain.
                masterDb.var4 = databaseId.ToString();
                masterDb.var5 = res1.var5;

                int n = 0;
                // First record is for the info (list all items)
                TELREVEXScheduler.sources.myRecord rec = new TELREVEXScheduler.sources.myRecord(); // ID
                // Master IDs are 1-based: posElementMasterDb 0 gives "1".
                int xcomp1 = posElementMasterDb + 1;
                rec.val = xcomp1.ToString();
               
                // Fields are filled in a fixed order through n++, so masterDb needs at least 15
                // fields. With fewer, the outer catch is reached after some records are already
                // appended.
                masterDb.fields[n++].records.Add(rec);
                rec = new TELREVEXScheduler.sources.myRecord(); // Media Name
                rec.val = "etiquettes 2880x158";
                masterDb.fields[n++].records.Add(rec);
                rec = new TELREVEXScheduler.sources.myRecord(); // UniqueId
                // The reglette unique ID is also 1-based: numElementReglette 3 gives "4". It is
                // written into both tables, which links the two rows.
                int xcomp2 = numElementReglette+1;
                AjouteDebug("createZenbetecVitrineReglette idRegelette=" + xcomp2);
                rec.val = xcomp2.ToString();
                masterDb.fields[n++].records.Add(rec);

                rec = new TELREVEXScheduler.sources.myRecord(); // Media Url
                rec.val = "designs\\EVAL\\Nouveaux_Modeles\\modele_2880_158.emi";
                masterDb.fields[n++].records.Add(rec);

                rec = new TELREVEXScheduler.sources.myRecord(); // Id
                rec.val = xcomp1.ToString();
                masterDb.fields[n++].records.Add(rec);
                rec = new TELREVEXScheduler.sources.myRecord(); // Groupe
                // res1 columns 5 to 8 and 11 feed the master columns at the same positions. res1
                // must have a record at posElementMasterDb in each of them.
                rec.val = res1.fields[5].records[posElementMasterDb].val;
                masterDb.fields[n++].records.Add(rec);

                rec = new TELREVEXScheduler.sources.myRecord(); // Theme
                rec.val = res1.fields[6].records[posElementMasterDb].val;
                masterDb.fields[n++].records.Add(rec);


                rec = new TELREVEXScheduler.sources.myRecord(); // Formats
                rec.val = res1.fields[7].records[posElementMasterDb].val;
                masterDb.fields[n++].records.Add(rec);

                rec = new TELREVEXScheduler.sources.myRecord(); // Pays
                rec.val = res1.fields[8].records[posElementMasterDb].val;
                masterDb.fields[n++].records.Add(rec);


                rec = new TELREVEXScheduler.sources.myRecord(); // ThumbsPath
                // The thumbs path is a fixed location here, whereas
                // createZenbetecVitrineRegletteMedia copies it from res1 column 9.
                rec.val = "TELREVEXCloud:/Medias/misc/Databases/GD/_DEV/ePLV_2880x158_DoNotDelete/temp/masterDb/id_1.jpg";
                masterDb.fields[n++].records.Add(rec);
                rec = new TELREVEXScheduler.sources.myRecord(); // Type
                // The type is fixed here, whereas the media variant copies it from res1 column 10.
                rec.val = "Réglette";
                masterDb.fields[n++].records.Add(rec);

                rec = new TELREVEXScheduler.sources.myRecord(); // Langue
                rec.val = res1.fields[11].records[posElementMasterDb].val;
                masterDb.fields[n++].records.Add(rec);

                rec = new TELREVEXScheduler.sources.myRecord(); // Widget1
                rec.val = "";
                masterDb.fields[n++].records.Add(rec);
                rec = new TELREVEXScheduler.sources.myRecord(); // Widget2
                rec.val = "";
                masterDb.fields[n++].records.Add(rec);
                rec = new TELREVEXScheduler.sources.myRecord(); // Widget3
                rec.val = "";
                masterDb.fields[n++].records.Add(rec);
                // Fields past the fifteenth get an empty record, so every column grows by one and
                // the rows stay aligned.
                while (n < masterDb.fields.Count)
                {
                    rec = new TELREVEXScheduler.sources.myRecord();
                    masterDb.fields[n++].records.Add(rec);
                }


                // MAIN db
                #region Main DB

                TELREVEXScheduler.sources.myXML regletteDb = lf.regletteDb;
                // The reglette table needs at least nine fields. Unlike the master table, no
                // padding loop follows, so any further fields get no record.
                n = 0;
                rec = new TELREVEXScheduler.sources.myRecord(); // Unique ID
                rec.val = xcomp2.ToString(); 
                regletteDb.fields[n++].records.Add(rec);
                rec = new TELREVEXScheduler.sources.myRecord(); // Compte Prints
                rec.val = xcomp2.ToString();
                regletteDb.fields[n++].records.Add(rec);
                rec = new TELREVEXScheduler.sources.myRecord(); // Date Creation
                rec.val = "";
                regletteDb.fields[n++].records.Add(rec);
                rec = new TELREVEXScheduler.sources.myRecord(); // Name
                // Copies the header record's value for this column, which is the column decoded as
                // TVTXML below.
                rec.val = regletteDb.fields[n].records[0].val;
                regletteDb.fields[n++].records.Add(rec);
                rec = new TELREVEXScheduler.sources.myRecord(); // Id dans label name Id/SiteName
                rec.val = "";
                regletteDb.fields[n++].records.Add(rec);
                rec = new TELREVEXScheduler.sources.myRecord(); // SiteName
                rec.val = "";
                regletteDb.fields[n++].records.Add(rec);
                rec = new TELREVEXScheduler.sources.myRecord(); // Url
                rec.val = "";
                regletteDb.fields[n++].records.Add(rec);
                rec = new TELREVEXScheduler.sources.myRecord(); // Publish
                rec.val = "true";
                regletteDb.fields[n++].records.Add(rec);
                rec = new TELREVEXScheduler.sources.myRecord(); // Password
                rec.val = "PASSWORD_PLACEHOLDER";
                regletteDb.fields[n++].records.Add(rec);
#endregion
                // Record 0 is the header kept by createZenbetecVitrineRegletteClearMdb, so
                // numElementReglette indexes the table with that header counted as a row. An index
                // at or past the end is only reported.
                if (regletteDb.fields[0].records == null || regletteDb.fields[0].records.Count <= numElementReglette)
                {
                    // Ok pb there!
                    AjouteDebug("createZenbetecVitrineReglette count=" + regletteDb.fields[0].records.Count);
                }
                else
                {
                    // Field 3 is the column holding the encoded TVTXML.
                    string tvtxml1 = regletteDb.fields[3].records[numElementReglette].val;

                    AjouteDebug("createZenbetecVitrineReglette bien ici");

                    // This inner try keeps a bad stored document from reaching the outer catch.
                    // The rows already appended stay, and the stored value is left unchanged.
                    try
                    {
                        // An empty stored value is skipped and left as it is.
                        if (tvtxml1 != "")
                        {
                            // The value is stored as base64 of UTF-8 XML; a malformed value throws
                            // into the inner catch.
                            byte[] base64EncodedBytes1 = System.Convert.FromBase64String(tvtxml1);
                            tvtxml1 = System.Text.Encoding.UTF8.GetString(base64EncodedBytes1);
                            AjouteDebug("createZenbetecVitrineReglette base641 = " + tvtxml1);

                            System.IO.MemoryStream strm = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(tvtxml1));
                            XmlSerializer serl = new XmlSerializer(typeof(TELREVEXScheduler.sources.TVTXML));
                            TELREVEXScheduler.sources.TVTXML telrevexXML = (TELREVEXScheduler.sources.TVTXML)serl.Deserialize(strm);
                            if (telrevexXML == null)
                            {
                                AjouteDebug("createZenbetecVitrineReglette TVTXML=null!!");
                            }
                            else
                            {
           
                                // The returned document is the same instance, edited in place.
                                telrevexXML = createZenbetecVitrineRegletteTransforme(v, telrevexXML, r, regletteHead);

                                tvtxml1 = SerializeObject(telrevexXML);
                                // Remove the first line... <?xml version
                                int lastd = tvtxml1.IndexOf('>', 0);
                                if (lastd != -1)
                                {
                                    if (tvtxml1.StartsWith("<?xml"))
                                        lastd = tvtxml1.IndexOf('>', lastd + 1);
                                }
                                // Cutting through the second '>' also drops any attributes on the
                                // root start tag, so a bare <TVTXML> start tag is put back.
                                if (lastd != -1)
                                {
                                    tvtxml1 = "<TVTXML>" + tvtxml1.Substring(lastd + 1);
                                }
                                AjouteDebug("createZenbetecVitrineReglette base642 = " + tvtxml1);
                                byte[] base64EncodedBytes = System.Text.Encoding.UTF8.GetBytes(tvtxml1);
                                // The new value is base64 of UTF-8, the same encoding the value
                                // was read in.
                                regletteDb.fields[3].records[numElementReglette].val = System.Convert.ToBase64String(base64EncodedBytes);
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        AjouteDebug("createZenbetecVitrineReglette TVTXML exception= " + ex.Message);
                    }
                }
            }
            catch (System.Exception ex)
            {
                AjouteDebug("createZenbetecVitrineReglette Exception error:" + ex.Message);
            }
             
        }


        /// <summary>
        /// Appends one master row for a plain media element, with name, unique ID and URL left
        /// empty, and no reglette row. Unlike createZenbetecVitrineReglette it leaves every TVTXML
        /// untouched.
        /// </summary>
        private void createZenbetecVitrineRegletteMedia(myViewBag v, TELREVEXScheduler.sources.myXML res1, TELREVEXScheduler.sources.ScheduleLevels slSource, int playlistLevel, int rowN, int rowPos,
    int posElementMasterDb, ListMDBForReglette lf, int databaseId)
        {
            try
            {
                int no = rowN + 1;
                string b = "Row" + no;
                if (rowPos == 0)
                    b += "_Left";
                if (rowPos == 1)
                    b += "_Right";

                TELREVEXScheduler.sources.myXML masterDb = lf.masterDb;
                // Same shared-table settings as in createZenbetecVitrineReglette, and the values
                // from the last call remain.
                masterDb.var4 = databaseId.ToString();
                masterDb.var5 = res1.var5;

                // Same fifteen-field order as in createZenbetecVitrineReglette. Here every column
                // from 5 to 11 is copied from the same column of res1 at row posElementMasterDb.
                int n = 0;
                // First record is for the info (list all items)
                TELREVEXScheduler.sources.myRecord rec = new TELREVEXScheduler.sources.myRecord(); // ID
                // 1-based as in createZenbetecVitrineReglette: posElementMasterDb 4 gives "5".
                int xcomp1 = posElementMasterDb + 1;
                rec.val = xcomp1.ToString();

                masterDb.fields[n++].records.Add(rec);
                rec = new TELREVEXScheduler.sources.myRecord(); // Media Name
                rec.val = "";
                masterDb.fields[n++].records.Add(rec);
                rec = new TELREVEXScheduler.sources.myRecord(); // UniqueId
                rec.val = "";
                masterDb.fields[n++].records.Add(rec);

                rec = new TELREVEXScheduler.sources.myRecord(); // Media Url
                rec.val = "";
                masterDb.fields[n++].records.Add(rec);

                rec = new TELREVEXScheduler.sources.myRecord(); // Id
                rec.val = xcomp1.ToString();
                masterDb.fields[n++].records.Add(rec);
                rec = new TELREVEXScheduler.sources.myRecord(); // Groupe
                rec.val = res1.fields[5].records[posElementMasterDb].val;

                masterDb.fields[n++].records.Add(rec);

                rec = new TELREVEXScheduler.sources.myRecord(); // Theme
                rec.val = res1.fields[6].records[posElementMasterDb].val;

                masterDb.fields[n++].records.Add(rec);

                rec = new TELREVEXScheduler.sources.myRecord(); // Formats
                rec.val = res1.fields[7].records[posElementMasterDb].val;

                masterDb.fields[n++].records.Add(rec);

                rec = new TELREVEXScheduler.sources.myRecord(); // Pays
                rec.val = res1.fields[8].records[posElementMasterDb].val;
                masterDb.fields[n++].records.Add(rec);

                rec = new TELREVEXScheduler.sources.myRecord(); // ThumbsPath
                rec.val = res1.fields[9].records[posElementMasterDb].val;
                masterDb.fields[n++].records.Add(rec);
                rec = new TELREVEXScheduler.sources.myRecord(); // Type
                rec.val = res1.fields[10].records[posElementMasterDb].val;
                masterDb.fields[n++].records.Add(rec);

                rec = new TELREVEXScheduler.sources.myRecord(); // Langue
                rec.val = res1.fields[11].records[posElementMasterDb].val; ;
                masterDb.fields[n++].records.Add(rec);

                rec = new TELREVEXScheduler.sources.myRecord(); // Widget1
                rec.val = "";
                masterDb.fields[n++].records.Add(rec);
                rec = new TELREVEXScheduler.sources.myRecord(); // Widget2
                rec.val = "";
                masterDb.fields[n++].records.Add(rec);
                rec = new TELREVEXScheduler.sources.myRecord(); // Widget3
                rec.val = "";
                masterDb.fields[n++].records.Add(rec);
                // Pads any later fields, so every column gets one new record.
                while (n < masterDb.fields.Count)
                {
                    rec = new TELREVEXScheduler.sources.myRecord();
                    masterDb.fields[n++].records.Add(rec);
                }


                
            }
            catch (System.Exception ex)
            {
                AjouteDebug("createZenbetecVitrineReglette Exception error:" + ex.Message);
            }
           
        }

        /// <summary>
        /// Creates a sub level named after the row under slSource, using slSource's paramSL and
        /// masterLevel. It sets the sub level's conditions and publish mode, saves it, and starts
        /// its build with the row's master table id, synchroName and total passed through
        /// TELREVEXAwesomiumParams.
        /// </summary>
        private void createZenbetecVitrineRegletteSL(myViewBag v, TELREVEXScheduler.sources.myXML res1, TELREVEXScheduler.sources.ScheduleLevels slSource, int playlistLevel, int rowN, int rowPos, int total, string synchroName)
        {

            try
            {
                int no = rowN + 1;
                string b = "Row" + no;
                if (rowPos == 0)
                    b += "_Left";
                if (rowPos == 1)
                    b += "_Right";
                List<TELREVEXScheduler.sources.MediaItems> list = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, playlistLevel);
                if (list != null && list.Count > 0)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i].name.ToLower() == b.ToLower())
                        {
                            int masterLevel = list[i].compteur;
                            List<TELREVEXScheduler.sources.MediaItems> list1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, masterLevel);
                            if (list1 != null && list1.Count > 0)
                            {
                                // 0 means "masterdb.xml" was not found; the first matching item
                                // wins.
                                int masterDbId = 0;
                                for (int j = 0; j < list1.Count; j++)
                                {
                                    if (list1[j].name.ToLower() == "masterdb.xml")
                                    {
                                        masterDbId = list1[j].compteur;
                                        break;
                                    }
                                }
                                if (masterDbId == 0)
                                {
                                    AjouteDebug("!!!! createZenbetecVitrineRegletteSL masterDbId=0!");
                                }
                                else
                                {
                                    // on crée un sublevel
                                    int mysl = v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsAddSubLevel(v.myTELREVEXHelper.TELREVEX.myCompanyID, slSource.compteur, b, slSource.paramSL, slSource.masterLevel);
                                    // The new level is read back by the id that
                                    // ScheduleLevelsAddSubLevel returned, and only its first entry
                                    // is used.
                                    List<TELREVEXScheduler.sources.ScheduleLevels> list4 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, mysl);
                                    if (list4 != null && list4.Count > 0)
                                    {
                                        TELREVEXScheduler.sources.ScheduleLevels subsl = list4[0];
                                        // The edits are made between putArgument and faitArgument,
                                        // and the update is sent only after faitArgument.
                                        subsl.putArgument();
                                        // A tvtcond of 0 is replaced by 127 (bits 1 to 64) for
                                        // masterMode 1, or by 62 (bits 2 to 32) otherwise. Any
                                        // nonzero value is kept.
                                        if (subsl.masterMode == 1)
                                        {
                                            // si master
                                            if (subsl.tvtcond == 0)
                                                subsl.tvtcond = (1 + 2 + 4 + 8 + 16 + 32 + 64);
                                        }
                                        else
                                        {
                                            if (subsl.tvtcond == 0)
                                                subsl.tvtcond = (2 + 4 + 8 + 16 + 32);
                                        }
                                        subsl.publishMode = 2;
                                        subsl.faitArgument();
                                        // The level is saved with the current user's Compteur
                                        // before creeSchedule2 runs.
                                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsUpdate(subsl, v.telrevexUser.Compteur);

                                        TELREVEXAwesomiumParams awesomiumParams = new TELREVEXAwesomiumParams();
                                        awesomiumParams.var1 = masterDbId;
                                        awesomiumParams.command2 = synchroName;
                                        awesomiumParams.var2 = total;
                                        // Lance la création
                                        creeSchedule2(v, subsl, false, 7, 0, awesomiumParams);
                                    }
                                    else
                                    {
                                        AjouteDebug("!!!! createZenbetecVitrineRegletteSL mysll=0!");
                                    }
                                }
                            }
                            // Only the first item named after the row is handled.
                            break;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                AjouteDebug("createZenbetecVitrineRegletteSL Exception error:" + ex.Message);
            }
        }
    }
}
