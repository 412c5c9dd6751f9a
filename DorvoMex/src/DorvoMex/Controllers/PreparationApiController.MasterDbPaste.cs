/*
 * Copies rows of a master database XML file, either within one file or from another file, into a
 * target file. Each copy gets a fresh id in column 0 and an order value in column 4, its front
 * image is copied, and any sub-database record it points to through its tvtdb and tvtid columns is
 * cloned. masterDbPasteTELREVEX is the entry point: it sends cross-file pastes to
 * masterDbPasteOtherTELREVEX, and each branch scans the target for its highest id and order,
 * shifts later orders and calls a per-row helper for each id found. Both branches store the next
 * free id in var1, save, call sendCommandEveryWhereMasterDbUpdateCounters and put the file's write
 * time on the first returned Employee. A one-time thumbnail pass for playlist masterDb files and a
 * check that realigns a PDF record with its real page count complete the set.
 */
#define logues

using System;
using System.Web.Http;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.IO;
using DorvoMex.Models;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using QuaviZo.sources;
using System.Resources;

using System.Globalization;
using System.Net.Mail;


using System.Security.Cryptography;

using QRCoder;
using System.Drawing.Imaging;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Drawing.Text;

using System.DirectoryServices.AccountManagement;
using System.Linq;


using System.DirectoryServices.ActiveDirectory;
using Domain = System.DirectoryServices.ActiveDirectory.Domain;

using System.Web.Script.Serialization;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Requests;
using Newtonsoft.Json.Linq;
using System.Runtime;

using System.Device.Location;



using System.Security.Principal;
using System.Globalization;


using System.Security.Policy;
using System.Net.Mime;
using System.Runtime.Caching;

using System.Diagnostics.Eventing.Reader;

using Google.Apis.Util;


using System.IO.Compression;



using DevExpress.Pdf;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {

        #region master Db Paste



        /// <summary>
        /// Copies row pos of originXML into res as a new row with id idMax and returns the Employee
        /// list rebuilt by loadDatasFromTable1. It returns null when the user may only read, or
        /// when a needed sub-database file, media item or source record cannot be found. posInsert
        /// is used as the row index to insert at, with -1 meaning append. databaseID is the target
        /// database that media records are registered against. doNotUpdateDate keeps the copied
        /// tvtlast and tvtby values.
        /// </summary>
        private List<Employee> masterDbPasteOtherTELREVEX1(myViewBag v, string name, string originName,myXML res, myXML originXML, int pos, int idMax, int posInsert, int orderMax, List<Employee>le,int databaseID,bool doNotUpdateDate=false)
        {
            // Bits 8 to 11 of webAccessval1 give the level and bits 0 to 3 give the access kind.
            // Example: 0x213 gives byLevel 0x200/256 = 2 and curAccess 3.
            int byLevel = (v.telrevexUser.webAccessval1 & 0xF00) / 256;
            int curAccess = v.telrevexUser.webAccessval1 & 0xF;
            // Access kinds 4 and 5 are refused before res is touched, so a reader leaves the
            // target unchanged.
            if (curAccess==4 || curAccess==5) // read only
            {
                AjouteDebug("masterDbPasteOtherTELREVEX1 from user="+v.userEmail+" who is a reader!!!");
                return null;
            }
            string nameDB = "";
            int idmdb2 = 0;
            int idPos = 0;
            // Dates written into tvtlast and into the validation block use fr-FR with an explicit
            // dd/MM/yyyy HH:mm pattern.
            CultureInfo provider = new CultureInfo("fr-FR");

            // Set when the pasted row is flagged for validation, so that its validate column is
            // reset to false later in the same loop.
            bool canValidateRight = false;

            int order = 1;

            // The new order follows the row just before the insertion index: if that row has order
            // 7, the copy gets 8. A parse failure leaves order at 1, and so does posInsert 0.
            if (posInsert >0 && posInsert!=-1)
            {
                try
                {
                    order = int.Parse(res.fields[4].records[posInsert - 1].val);
                    order++;
                }
                catch { }
            }
            // When appending, the caller's orderMax, already one past the highest order, is used
            // as is.
            if (posInsert == -1)
            {
                order = orderMax;
                
            }
            // Column 0 holds the row id. It is written first, so every other column's record lands
            // at the same row index in the loop below.
            myRecord record = new myRecord();
            record.val = idMax.ToString();

            if (posInsert == -1)
            {
                res.fields[0].records.Add(record);
            }
            else
            {
                res.fields[0].records.Insert(posInsert, record);
            }

            AjouteDebug("masterDbPasteOtherTELREVEX1 name=" + name + " pos=" + pos + "idMax=" + idMax + " posINsert=" + posInsert + " orderMax=" + orderMax + " order=" + order);

            // Columns from 1 on are copied from the source row. The order column is picked by
            // index 4 and the special columns by name, so those may sit at any index.
            for (int i = 1; i < res.fields.Count; i++)
            {
                // copie gives a separate record, so changing val below works on the new row's
                // record.
                record = originXML.fields[i].records[pos].copie();

                if (i == 4)
                {
                    record.val = order.ToString();
                }

                if (res.fields[i].name == "tvtdb")
                {
                    nameDB = record.val;
                }
                // On a cross-file paste tvtparam2 is always cleared, whatever flag2 holds.
                if (res.fields[i].name == "tvtparam2")
                {
                    record.val = "";
                }
                // idPos remembers which column holds tvtid, so the cloned sub-database id can be
                // written back into the new row after the loop. A non-numeric value leaves idmdb2
                // at 0, which skips the cloning.
                if (res.fields[i].name == "tvtid")
                {
                    idPos = i;
                    try
                    {
                        idmdb2 = int.Parse(record.val);
                    }
                    catch { }
                }
                if (res.fields[i].name == "tvtlast")
                {
                    if (!doNotUpdateDate)
                    {
                        // Unless doNotUpdateDate is set, tvtlast is stamped with the current local
                        // time.
                        record.val = DateTime.Now.ToString("dd/MM/yyyy HH:mm", provider);
                    }
                }
                // tvtby becomes either the plain user name or, for access kind 3 or a nonzero
                // level, a serialized recordValidation object that is UTF-8 encoded and wrapped as
                // a data:application/xml;base64 URI.
                if (res.fields[i].name == "tvtby")
                {
                    if (!doNotUpdateDate)
                    {
                        record.val = v.telrevexUser.Name;
                        if (curAccess == 3)
                        {
                            recordValidation rv = new recordValidation();
                            rv.tvtbyLevel =byLevel;
                            // The column right after tvtby in the source is read as the row's
                            // validation flag. Only the exact string true asks for validation of
                            // the new record, and it also arms the reset of the validate column.
                            if (originXML.fields[i + 1].records[pos].val == "true") { rv.mustValidateNewRecord = 1; canValidateRight = true; }
                            else rv.mustValidateNewRecord = 0;
                            rv.tvtby = v.telrevexUser.Name;
                            rv.tvtbyEmail = v.telrevexUser.email;
                            rv.tvtbyDate = DateTime.Now.ToString("dd/MM/yyyy HH:mm", provider);
                            var Bytes2 = System.Text.Encoding.UTF8.GetBytes(DorvoMex.Controllers.PreparationApiController.SerializeObject(rv));
                            string val2 = System.Convert.ToBase64String(Bytes2);
                            val2 = "data:application/xml;base64," + val2;
                            record.val = val2;
                        }
                        else
                        {
                            // Users with another access kind but a nonzero level still get a
                            // validation block, recording their level and never asking for
                            // validation.
                            if (byLevel != 0)
                            {
                                recordValidation rv = new recordValidation();
                                rv.tvtbyLevel = byLevel;
                                rv.mustValidateNewRecord = 0;
                                rv.tvtby = v.telrevexUser.Name;
                                rv.tvtbyEmail = v.telrevexUser.email;
                                rv.tvtbyDate = DateTime.Now.ToString("dd/MM/yyyy HH:mm", provider);
                                var Bytes2 = System.Text.Encoding.UTF8.GetBytes(DorvoMex.Controllers.PreparationApiController.SerializeObject(rv));
                                string val2 = System.Convert.ToBase64String(Bytes2);
                                val2 = "data:application/xml;base64," + val2;
                                record.val = val2;
                            }
                            else
                            {
                                record.val = v.telrevexUser.Name;
                            }
                        }
                    }
                }
                // This takes effect only when the validate column comes after tvtby, because
                // canValidateRight is set while tvtby is handled.
                if (res.fields[i].name == "validate")
                {
                    if (canValidateRight) record.val = "false";
                }

                // Each column receives its record at the same index as column 0, which keeps the
                // row aligned across all columns.
                if (posInsert == -1)
                {
                    res.fields[i].records.Add(record);
                }
                else
                {
                    res.fields[i].records.Insert(posInsert, record);
                }
                // A media record with a nonzero id is passed with the target databaseID to
                // createTELREVEXMediasDatabasesSQL. Records with id 0 are only logged.
                if (res.fields[i].type == "media")
                {
                    AjouteDebug("masterDbPasteOtherTELREVEX1 media=" + record.val);
                    if (record.id != 0)
                    {
                        // il faut l'ajouter dans la liste
                        AjouteDebug("masterDbPasteOtherTELREVEX1 add in TELREVEXMediasDatabases id=" + record.id + " for database=" + databaseID);
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.createTELREVEXMediasDatabasesSQL(record.id, databaseID, false);
                    }
                }
            }


            // posInsert2 is the row index of the new copy: the last row when appending, posInsert
            // otherwise. Both the sub-database id write-back and the final reload use it.
            int posInsert2 = res.fields[0].records.Count - 1;

            if (posInsert != -1)
            {
                posInsert2 = posInsert;
                // Rows after the inserted one get their order raised by one. Rows whose order is 0
                // or not a number are left as they are. Example: following orders 8 and 9 become 9
                // and 10.
                if (posInsert < res.fields[0].records.Count - 1)
                {
                    for (int i = posInsert + 1; i < res.fields[0].records.Count; i++)
                    {
                        // pour les autres lignes il faut incrémenter la valeur pour la ligne.
                        int order2 = 0;
                        try
                        {
                            order2 = int.Parse(res.fields[4].records[i].val);
                        }
                        catch { }
                        if (order2 != 0)
                        {
                            order2++;
                            res.fields[4].records[i].val = order2.ToString();
                        }
                    }
                }

            }

            // The front image is named id_<id>.jpg inside a temp folder named after the XML file.
            // It is copied from the source row's id to idMax, overwriting any file already there.
            // Any failure, such as a missing source image, is ignored and the paste goes on.
            try
            {
                // il faut aussi s'assurer que l'image de front soit bien copie.
                int originID = int.Parse(originXML.fields[0].records[pos].val);
                string srcImg = Path.GetDirectoryName(originName) + "\\temp\\" + Path.GetFileNameWithoutExtension(originName) + "\\id_" + originID + ".jpg";
                string destImg = Path.GetDirectoryName(name) + "\\temp\\" + Path.GetFileNameWithoutExtension(name) + "\\id_" + idMax + ".jpg";

                creeTousDirectory(destImg);
                File.Copy(srcImg, destImg, true); // ecrase s'il le faut

            }catch(Exception ex) { }


            // attention dans le cas où on colle directement un reminder il faut aussi créer un clone du masterDB 
            AjouteDebug("masterDbPasteOtherTELREVEX1 nameDB="+ nameDB+" idDB="+ idmdb2);
            // A nonzero tvtid together with a tvtdb name means the row refers to a record in a
            // file named <tvtdb>.xml beside each master file, and that record must be carried over
            // too.
            if (idmdb2 != 0 && nameDB != "")
            {
                // pour cela il faut charger le masterDB.xml
                myXML resp = null;
                // si le fichier n'existe pas il doit le copier en le créant

                AjouteDebug("masterDbPasteOtherTELREVEX1 nameDB=" + nameDB + " idDB=" + idmdb2);

                string filename = Path.GetDirectoryName(originName) + "\\" + nameDB + ".xml";
                
                string filename2 = Path.GetDirectoryName(name) + "\\" + nameDB + ".xml";
                // When the target folder has no such sub-database yet, a media item is created for
                // it and the file is built from the source file, trimmed to the one referenced
                // record. Otherwise the record is appended to the existing target file.
                if (!File.Exists(filename2))
                {
                    AjouteDebug("masterDbPasteOtherTELREVEX1 it must create " + filename2+" from sousDBOrig "+filename);
                    // il faut d'abord l'inscrire dans la DB

                    if (!File.Exists(filename))
                    {
                        AjouteDebug("masterDbPasteOtherTELREVEX1 cannot find sousDBOrig " + filename);
                        return null;
                    }

                    // The master's media item id is looked up from the path part that starts at
                    // databases\. The search runs on a lowered copy, so it ignores case, but the
                    // substring is taken from the original name.
                    int idmdb = 0;
                    string smd = name.ToLower();
                    int pos3 = smd.IndexOf("databases\\");
                    if (pos3 != -1)
                    {
                        idmdb = getIDFromName(v, name.Substring(pos3));
                    }
                    if (idmdb == 0)
                    {
                        AjouteDebug("masterDbPasteOtherTELREVEX1 cannot find idmdb for " + name);
                        return null;
                    }
                    else
                    {
                        // The master's media item supplies the level used for the new sub-database
                        // item.
                        MediaItems mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, idmdb);
                        if (mi == null)
                        {
                            AjouteDebug("masterDbPasteOtherTELREVEX1 cannot get MediaItems from idmb=" + idmdb + " for " + name);
                            return null;
                        }
                        else
                        {
                            // createMediaItems gets that level, the new file name and the user's
                            // email. A null result stops the paste before any file is written.
                            MediaItems mi2 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(mi.level, 5, 0, v.myTELREVEXHelper.TELREVEX.myCompanyID, "", Path.GetFileName(filename2), 0, 0, v.telrevexUser.email);
                            if (mi2 == null)
                            {
                                AjouteDebug("masterDbPasteOtherTELREVEX1 cannot create new MediaItem for " + filename2);
                                return null;
                            }
                            else
                            {
                                // finChangementPourMediaItem is called for the new item's compteur
                                // before the source file is copied over.
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.finChangementPourMediaItem(0, 2, v.myTELREVEXHelper.TELREVEX.IDMachine, mi2.compteur, 4, v.telrevexUser.email);
                                
                                // alors il faut copier son contentu dans le masterDbNew.xml
                                File.Copy(filename, filename2, true);
                                
                               
                                // The data is loaded from the source path, not from the fresh
                                // copy, then trimmed in memory and saved over the copy.
                                resp = new myXML();
                                resp = resp.loadMyXML(filename);
                                if (resp == null || resp.fields == null || resp.fields.Count < 2)
                                {
                                    AjouteDebug("masterDbPasteOtherTELREVEX1 cannot load sousDBOrig "+filename);
                                    return null;
                                }

                                // At least two rows are needed, because row 0 is always kept and
                                // the referenced record must be another row.
                                if (resp.fields[0].records.Count < 2)
                                {
                                    AjouteDebug("masterDbPasteOtherTELREVEX1 not possible in sousDBOrig "+filename);
                                    return null;
                                }

                                // Walking backward lets RemoveAt drop rows without shifting rows
                                // still to visit. Every row from 1 on whose id is not idmdb2 is
                                // removed from all columns, and row 0 is never removed. Example:
                                // ids 0, 3, 5, 9 with idmdb2 = 5 leave the rows with ids 0 and 5.
                                for (int i = resp.fields[0].records.Count - 1; i > 0; i--)
                                {

                                    int idmdb3 = 0;
                                    try
                                    {
                                        idmdb3 = int.Parse(resp.fields[0].records[i].val);
                                    }
                                    catch { }

                                    if (idmdb3 != idmdb2)
                                    {

                                        for (int j = 0; j < resp.fields.Count; j++)
                                        {
                                            resp.fields[j].records.RemoveAt(i);
                                        }
                                    }
                                }


                                // var1 holds the next free id. With only idmdb2 kept, that is
                                // idmdb2 + 1.
                                int idmax = idmdb2 + 1;
                                resp.var1 = idmax.ToString();

                                resp.saveMyXML(filename2, false, false);

                                if (resp.error != "")
                                    AjouteDebug("!!!! saveMyXMLP28 for name=" + filename2 + " Error=" + resp.error);

                                // on rentre le nouveau!

                                res.fields[idPos].records[posInsert2].val = idmdb2.ToString();
                                // The kept record keeps its id, so the new master row's tvtid
                                // stays idmdb2. This branch reloads and returns here instead of
                                // reaching the final reload.
                                le = loadDatasFromTable1(v, res, posInsert2, idMax, name, le,0);

                                return le;

                            }
                        }
                    }

                }
                else
                {
                    AjouteDebug("masterDbPasteOtherTELREVEX1 sousDB exists copie in " + filename2 + " from sousDBOrig " + filename);
                    // alors il faut checker s'il doit ajouter 
                    myXML resNew = new myXML();
                    // resNew is the target's existing sub-database and resp is the source's; only
                    // resp is checked for a usable load.
                    resNew = resNew.loadMyXML(filename2);

                    resp = new myXML();
                    resp = resp.loadMyXML(filename);

                    if (resp == null || resp.fields == null || resp.fields.Count < 2)
                    {
                        AjouteDebug("masterDbPasteOtherTELREVEX1 cannot load sousDBOrig(2) " + filename);
                        return null;
                    }

                    int i = 0;
                    int j = 0;
                    int posID = -1;
                    // Finds the source row whose id is idmdb2. If several rows match, the last one
                    // is used.
                    for (i = 0; i < resp.fields[0].records.Count; i++)
                    {
                        int idmdb1 = 0;
                        try
                        {
                            idmdb1 = int.Parse(resp.fields[0].records[i].val);
                        }
                        catch { }

                        if (idmdb2 == idmdb1)
                        {
                            posID = i;
                        }
                    }

                    // The new id is one past the largest id in the target, raised to var1 when
                    // that is higher. Example: ids up to 6 and var1 10 give 10.
                    int idmax2 = 0;
                    for (i = 0; i < resNew.fields[0].records.Count; i++)
                    {
                        int idm = 0;
                        try
                        {
                            idm = int.Parse(resNew.fields[0].records[i].val);
                        }
                        catch { }

                        if (idmax2 < idm)
                            idmax2 = idm;
                    }
                    idmax2++;

                    int idxO = 0;
                    try
                    {
                        idxO = int.Parse(resNew.var1);
                    }
                    catch { }
                    if (idxO > idmax2)
                    {
                        idmax2 = idxO;
                    }
                    // The match is checked only after the id has been computed; without a match
                    // nothing is written to either file.
                    if (posID == -1)
                    {
                        AjouteDebug("masterDbPasteOtherTELREVEX1 cannot find id="+idmdb2+" in sousDBOrig "+filename);
                        return null;
                    }
                    // Columns are copied by index from the source record, so both sub-database
                    // files are expected to share one column layout.
                    record = new myRecord();
                    record.val = idmax2.ToString();
                    resNew.fields[0].records.Add(record);
                    for (j = 1; j < resNew.fields.Count; j++)
                    {
                        record = resp.fields[j].records[posID].copie();
                        resNew.fields[j].records.Add(record);
                    }
                    AjouteDebug("masterDbPasteOtherTELREVEX1 create copy with id="+idmax2+ " in " + filename2 +" from record pos="+posID+" in "+filename);
                    // var1 again stores the next free id for later additions to this sub-database.
                    resNew.var1 = (idmax2+1).ToString(); // on range la valeur IDMAX dans var1
                    resNew.saveMyXML(filename2, false, false);

                    if (resNew.error != "")
                        AjouteDebug("!!!! saveMyXMLP26 for name=" + filename2 + " Error=" + resNew.error);

                    // Points the new master row's tvtid at the sub-database record just appended.
                    res.fields[idPos].records[posInsert2].val = idmax2.ToString();
                }
            }
            // on recharge le tout
            le = loadDatasFromTable1(v, res, posInsert2, idMax, name, le, 0);
            return le;

        }

        /// <summary>
        /// Duplicates row pos of res within the same file, always appending the copy at the end
        /// with id idMax, and returns the Employee list from loadDatasFromTable1 for the new last
        /// row. Because rows are only appended, row pos stays valid while it is read during the
        /// loop.
        /// </summary>
        private List<Employee> masterDbPasteTELREVEX1(myViewBag v, string name, myXML res, int pos, int idMax, int posInsert, int orderMax, List<Employee> le)
        {
            myRecord record = new myRecord();
            record.val = idMax.ToString();
            res.fields[0].records.Add(record);

            string nameDB = "";
            int idmdb2 = 0;
            int idPos = 0;

            AjouteDebug("masterDbPasteTELREVEX1 name=" + name + " pos=" + pos + "idMax=" + idMax + " posINsert=" + posInsert + " orderMax=" + orderMax);
            for (int i = 1; i < res.fields.Count; i++)
            {
                record = res.fields[i].records[pos].copie();

                // The order column gets orderMax when appending, else posInsert, which here is the
                // order value prepared by the caller rather than a row index.
                if (i == 4)
                {
                    if (posInsert == -1)
                        record.val = orderMax.ToString();
                    else
                        record.val = posInsert.ToString();

                }

                if (res.fields[i].name == "tvtparam2")
                {
                    // When flag2 bit 0x2 is set tvtparam2 is kept; otherwise it is cleared.
                    if ((res.flag2 & 0x2) != 0) { } // do not clear IDs in thumbnails (only for special systems)
                    else

                        record.val = "";
                }
                if (res.fields[i].name == "tvtdb")
                {
                    nameDB = record.val;
                }
                if (res.fields[i].name == "tvtid")
                {
                    idPos = i;
                    try
                    {
                        idmdb2 = int.Parse(record.val);
                    }
                    catch { }

                }
                res.fields[i].records.Add(record);
            }

            try
            {
                // il faut aussi s'assurer que l'image de front soit bien copie.
                int originID = int.Parse(res.fields[0].records[pos].val);
                // Source and destination images live in the same temp folder, and only the id in
                // the file name changes. Failures are ignored.
                string srcImg = Path.GetDirectoryName(name) + "\\temp\\" + Path.GetFileNameWithoutExtension(name) + "\\id_" + originID + ".jpg";
                string destImg = Path.GetDirectoryName(name) + "\\temp\\" + Path.GetFileNameWithoutExtension(name) + "\\id_" + idMax + ".jpg";
                File.Copy(srcImg, destImg, true); // ecrase s'il le faut

            } catch(Exception ex) { }

            AjouteDebug("masterDbPasteTELREVEX1 nameDB=" + nameDB + " idDB=" + idmdb2);
            // masterDbPasteTELREVEX2 gets the sub-database path and the referenced id. A nonzero
            // result replaces the tvtid of the new last row; 0 leaves the copied value in place.
            if (idmdb2 != 0 && nameDB != "")
            {
                string filename = Path.GetDirectoryName(name) + "\\" + nameDB + ".xml";
                int idx = res.fields[0].records.Count;
                int idmax = masterDbPasteTELREVEX2(filename, idmdb2);
                AjouteDebug("masterDbPasteTELREVEX1 posIdDB=" + idPos + " id=" + idmax);
                if (idmax != 0)
                    res.fields[idPos].records[idx - 1].val = idmax.ToString();


            }

            // on recharge le tout
            le = loadDatasFromTable1(v, res, res.fields[0].records.Count - 1, idMax, name, le,0);
            return le;

        }

        // Attention il faut aussi prendre en compte la réponse puisque le playlist a un child.
        // mais ensuite il faut aussi que le prépa réagisse puisqu'il doit regénérer les MasterDB
        private List<Employee> masterDbPasteOtherTELREVEX(myViewBag v, MasterDbPasteList el, string name)
        {
            AjouteDebug("masterDbPasteOtherTELREVEX source=" + name);
            // Trailing slashes are removed and the name goes through transString before the access
            // check.
            string destName4 = el.originName.TrimEnd(new char[] { '/' });
            destName4 = transString(destName4,false);

            // The check runs on the name relative to the databases folder, and a null result stops
            // the paste.
            var origFullname = verifyIfUserCanAccessMedia(v, destName4 + ".xml", 5, true,null,false);
            if (origFullname == null) return null;

            // destName4 becomes the full path of the target file under mediasDir\misc\Databases.
            destName4 = mediasDir + "\\misc\\Databases\\" + destName4 + ".xml";

            // Strips the mediasDir\misc\ prefix, giving a path such as Databases\<name>.xml, from
            // which the database id is looked up.
            string path00 = mediasDir + "\\misc\\";
            path00 = destName4.Substring(path00.Length);
            int databaseID = getIDFromName(v, path00);
            List<Employee> le = null;

            try
            {
                AjouteDebug("masterDbPasteOtherTELREVEX source=" + name+" dest="+destName4+" databaseID="+databaseID);
                myXML mdbO = new myXML();
                mdbO = mdbO.loadMyXML(name);
                if (mdbO == null || mdbO.fields == null || mdbO.fields.Count < 2)
                {
                    AjouteDebug("masterDbPasteOtherTELREVEX return false!");
                    return null;
                }
                myXML mdb = new myXML();
                mdb = mdb.loadMyXML(destName4);

                if (mdb == null || mdb.fields == null || mdb.fields.Count < 2)
                {
                    AjouteDebug("masterDbPasteTELREVEX return false!");
                    return null;
                }
                // After this save the file is reloaded and checked again, so later steps work on
                // what was written.
                mdb.saveMyXML(destName4, true, true); // on le remet en masterDB pour etre certain
                mdb = mdb.loadMyXML(destName4);
                if (mdb == null || mdb.fields == null || mdb.fields.Count < 2)
                {
                    AjouteDebug("masterDbPasteTELREVEX return false!");
                    return null;
                }


                int idMax = 0;
                int orderMax = 0;

                int idx2 = -1;

                int valtmp = 0;

                // One pass finds the highest id in column 0 and the highest order in column 4,
                // both taken before any shift. When el.pos is set, it also shifts the order of
                // every row after el.pos by el.ids.Count + 1. Example: with el.pos 2, three ids
                // and row 3 at order 5, idx2 becomes 6 and that row's order becomes 9.
                for (int i = 0; i < mdb.fields[0].records.Count; i++)
                {
                    valtmp = 0;
                    try
                    {
                        valtmp = int.Parse(mdb.fields[0].records[i].val);
                    }
                    catch { }
                    if (idMax < valtmp) idMax = valtmp;
                    valtmp = 0;
                    try
                    {
                        valtmp = int.Parse(mdb.fields[4].records[i].val);
                    }
                    catch { }
                    if (orderMax < valtmp) orderMax = valtmp;

                    if (el.pos != -1)
                    {
                        if (i == el.pos + 1)
                        {
                            idx2 = valtmp + 1; // le nouvel ordre pour le premier
                        }

                        if (i > el.pos)
                        {
                            // on decale
                            valtmp += el.ids.Count + 1;
                            mdb.fields[4].records[i].val = valtmp.ToString();
                        }
                    }
                }
                // idMax becomes one past the highest id, or var1 if that is larger. Example:
                // highest id 7 and var1 10 give 10.
                idMax++;
                int idm2 = 0;
                try
                {
                    idm2 = int.Parse(mdb.var1);
                }
                catch { }

                if (idm2 > idMax)
                {
                    idMax = idm2;
                }
                orderMax++; // c'est le suivant!

                AjouteDebug("masterDbPasteOtherTELREVEX idMax=" + idMax + " orderMax=" + orderMax+" el.ids.Count="+el.ids.Count);

                // Each requested id is looked up in the source, and unmatched ids are skipped.
                // idMax++ passes the current value and then moves to the next one, and idx2 or
                // orderMax advances, so consecutive copies get consecutive positions.
                for (int i = 0; i < el.ids.Count; i++)
                {
                    int id = el.ids[i];

                    AjouteDebug("masterDbPasteOtherTELREVEX id=" + id);

                    // il faut recuperer l'original dans le dorigin et le mettre dans le dest
                    for (int j = 0; j < mdbO.fields[0].records.Count; j++)
                    {


                        valtmp = 0;
                        try
                        {
                            valtmp = int.Parse(mdbO.fields[0].records[j].val);
                        }
                        catch { }
                        if (valtmp == id)
                        {
                            AjouteDebug("masterDbPasteOtherTELREVEX found");
                            le = masterDbPasteOtherTELREVEX1(v, destName4, name, mdb, mdbO, j, idMax++, idx2, orderMax,le,databaseID);
                            if (idx2 != -1)
                                idx2++;
                            else orderMax++;
                            break;
                        }
                    }
                }

                // le holds the result of the last per-row call only. Saving and the broadcast
                // happen only when that call returned a list.
                if (le != null)
                {
                    // var1 stores the next free id for later pastes.
                    mdb.var1 = idMax.ToString();
                    mdb.saveMyXML(destName4, true, false);

                    if (mdb.error != "")
                        AjouteDebug("!!!! saveMyXMLP25 for name=" + destName4 + " Error=" + mdb.error);

                    // var5 is read as a counter and passed with the database id to
                    // sendCommandEveryWhereMasterDbUpdateCounters; an empty or non-numeric value
                    // sends 0.
                    int idx5 = 0;
                    try
                    {
                        idx5 = int.Parse(mdb.var5);
                    }
                    catch { }

                    sendCommandEveryWhereMasterDbUpdateCounters(v, databaseID, idx5, 0);

                    // on recupere la date du masterDB
                    FileInfo fi10 = new FileInfo(destName4);

                    // The saved file's write time, formatted dd/MM/yyyy HH:mm:ss, is set on the
                    // first Employee as mdbLast.
                    if (fi10 != null && le != null && le.Count > 0)
                    {
                        System.Globalization.CultureInfo provider = new CultureInfo("fr-FR");
                        le[0].mdbLast = fi10.LastWriteTime.ToString("dd/MM/yyyy HH:mm:ss", provider);
                    }
                }

                return le;
            }
            catch (Exception ex)
            {
                AjouteDebug("masterDbPasteOtherTELREVEX Exception error:" + ex.Message.ToString());
                return null;
            }
        }

        /// <summary>
        /// Entry point for a paste. Returns null when no ids are given, no view bag is available or
        /// any step fails. A nonempty el.originName that differs from el.name sends the work to
        /// masterDbPasteOtherTELREVEX; otherwise rows of the file at name are duplicated in place.
        /// </summary>
        private List<Employee> masterDbPasteTELREVEX(MasterDbPasteList el,string name)
        {
            List<Employee> le = null;
            try
            {
                AjouteDebug("masterDbPasteTELREVEX name=" + name + " el.name=" + el.name + " el.originName=" + el.originName);
                if (el.ids == null || el.ids.Count == 0) return null;

                myViewBag v = getViewBag(true);
                if (v == null)
                {
                    AjouteDebug("masterDbPasteTELREVEX myViewBag is null!");
                    return null;
                }

                if (el.originName != "" && el.name!=el.originName)
                {
                    return masterDbPasteOtherTELREVEX(v, el, name);
                }

                AjouteDebug("masterDbPasteTELREVEX suite");

                myXML mdb = new myXML();
                mdb = mdb.loadMyXML(name);
                if (mdb == null || mdb.fields == null || mdb.fields.Count < 2)
                {
                    AjouteDebug("masterDbPasteTELREVEX return false!");
                    return null;
                }
                // Saves and reloads the file before the scan, as the cross-file branch does.
                mdb.saveMyXML(name, true, true); // on le remet en masterDB pour etre certain
                mdb = mdb.loadMyXML(name);
                if (mdb == null || mdb.fields == null || mdb.fields.Count < 2)
                {
                    AjouteDebug("masterDbPasteTELREVEX return false!");
                    return null;
                }
                int idMax = 0;
                int orderMax = 0;

                int valtmp = 0;

                int idx2 = -1;

                // Same scan as the cross-file branch: highest id, highest order, and the order
                // shift after el.pos that leaves room for the copies.
                for (int i = 0; i < mdb.fields[0].records.Count; i++)
                {
                    valtmp = 0;
                    try
                    {
                        valtmp = int.Parse(mdb.fields[0].records[i].val);
                    }
                    catch { }
                    if (idMax < valtmp) idMax = valtmp;
                    valtmp = 0;
                    try
                    {
                        valtmp = int.Parse(mdb.fields[4].records[i].val);
                    }
                    catch { }
                    if (orderMax < valtmp) orderMax = valtmp;

                    if (el.pos != -1)
                    {
                        if (i == el.pos + 1)
                        {
                            idx2 = valtmp + 1; // le nouvel ordre pour le premier
                        }

                        if (i > el.pos)
                        {
                            // on decale
                            valtmp += el.ids.Count + 1;
                            mdb.fields[4].records[i].val = valtmp.ToString();
                        }
                    }
                }
                idMax++;
                int idx3 = 0;
                try
                {
                    idx3 = int.Parse(mdb.var1);
                }
                catch { }

                if (idx3 > idMax)
                {
                    idMax = idx3;
                }
                orderMax++; // c'est le suivant!
                AjouteDebug("masterDbPasteTELREVEX idMax=" + idMax + " orderMax=" + orderMax + " el.ids.Count=" + el.ids.Count + " curOrder=" + idx2);
                for (int i = 0; i < el.ids.Count; i++)
                {
                    int id = el.ids[i];
                    AjouteDebug("masterDbPasteTELREVEX id=" + id);

                    // The source row is searched in mdb itself, which grows as copies are
                    // appended; the first row with a matching id is used.
                    for (int j = 0; j < mdb.fields[0].records.Count; j++)
                    {
                        int valtmp2 = 0;
                        try
                        {
                            valtmp2 = int.Parse(mdb.fields[0].records[j].val);
                        }
                        catch { }
                        if (valtmp2 == id)
                        {
                            AjouteDebug("masterDbPasteTELREVEX found");
                            le = masterDbPasteTELREVEX1(v, name, mdb, j, idMax++, idx2, orderMax,le);
                            if (idx2 != -1)
                                idx2++;
                            else orderMax++;
                            break;
                        }
                    }
                }
                // var1 keeps the next free id, so later pastes start above every id handed out
                // here.
                mdb.var1 = idMax.ToString();
                mdb.saveMyXML(name, true, false);

                if (mdb.error != "")
                    AjouteDebug("!!!! saveMyXMLP24 for name=" + name + " Error=" + mdb.error);

                // The database id comes from the master file's path after mediasDir\misc\.
                string path00 = mediasDir + "\\misc\\";
                path00 = name.Substring(path00.Length);
                int databaseID = getIDFromName(v, path00);

                int idx5 = 0;
                try
                {
                    idx5 = int.Parse(mdb.var5);
                }
                catch { }

                sendCommandEveryWhereMasterDbUpdateCounters(v, databaseID, idx5, 0);


                // on recupere la date du masterDB
                FileInfo fi10 = new FileInfo(name);

                if (fi10 != null && le!=null && le.Count > 0)
                {
                    System.Globalization.CultureInfo provider = new CultureInfo("fr-FR");
                    le[0].mdbLast = fi10.LastWriteTime.ToString("dd/MM/yyyy HH:mm:ss", provider);
                }


                return le;
            }
            catch (Exception ex)
            {
                AjouteDebug("masterDbPasteTELREVEX Exception error:" + ex.Message.ToString());
                return null;
            }
        }

        #endregion


        // playlist creation
        private void testeSiSousPlaylistEtDoitFaireThumbnails(myViewBag v,string name)
        {
            try
            {
                // Only names containing masterdb.xml, in any letter case, are handled.
                if (name.ToLower().Contains("masterdb.xml"))
                {
                    AjouteDebug("testeSiSousPlaylistEtDoitFaireThumbnails doit gérer: " + name);

                    // Turns a cloud URL into a local path. Only %20 is unescaped. Example:
                    // TELREVEXCloud:/medias/misc/Databases/My%20List/masterDb.xml becomes
                    // mediasDir\misc\Databases\My List\masterDb.xml.
                    name = name.Replace("TELREVEXCloud:/medias/", "");
                    name = name.Replace("TELREVEXCloud:/Medias/", "");
                    name = name.Replace('/', '\\');
                    name = name.Replace("%20", " ");
                    name = name.TrimEnd(new char[] { '\\' });
                    string filename = mediasDir + "\\" + name;
                    AjouteDebug("testeSiSousPlaylistEtDoitFaireThumbnails filename=" + filename);

                    if (!File.Exists(filename))
                    {
                        AjouteDebug("testeSiSousPlaylistEtDoitFaireThumbnails cannot find it");
                        return;
                    }

                    myXML mdb = new myXML();
                    mdb = mdb.loadMyXML(filename);
                    if (mdb == null || mdb.fields == null || mdb.fields.Count < 2)
                    {
                        return;
                    }
                    AjouteDebug("testeSiSousPlaylistEtDoitFaireThumbnails loaded");
                    // flag2 bit 0x80 marks a file that has already gone through this step. The bit
                    // is set and saved before makeThumbnailsForMasterDb runs, so each file passes
                    // here once, even if thumbnail making then throws.
                    if ((mdb.flag2 & 0x80) == 0)
                    {
                        AjouteDebug("testeSiSousPlaylistEtDoitFaireThumbnails saved");
                        mdb.flag2 += 0x80;
                        mdb.saveMyXML(filename, false, false);
                        makeThumbnailsForMasterDb(v,mdb, filename);

                    }
                }
            }
            catch(Exception ex)
            {
                AjouteDebug("testeSiSousPlaylistEtDoitFaireThumbnails exception= " + ex.Message);
            }
        }

        // seulement pour les pdf
        private bool verifieSiRecordValide(myViewBag v, myXML res, int i, ref string message)
        {
            bool rep = false;
            // dans tvtmedia il faut 
            // tvtname
            // tvtduration
            // tvtcond
            // tvtdactive
            // tvtparam1 id pdf
            // tvtparam2
            // tvtparam3
            // media user pdf
            // media application pdf
            // tvtawesome param
            try
            {

                // Column 9 holds the media name, with the media item id in the record's id. Column
                // 11 holds the duration in seconds, column 12 the base64 parameters and column 5
                // the time conditions.
                string originalMedia = res.fields[9].records[i].val;

                if (originalMedia != "")
                {
                    string ext = Path.GetExtension(originalMedia);
                    if (ext == ".pdf")
                    {
                        message += "pdf detected\r\n";
                        // verifie si le fichier existe
                        TELREVEXAwesomiumParams aweParams = null;
                        bool mustUpdateAwe = false;

                        string pdfname = "";

                        int duration = 0;
                        // Ten seconds per page is the fallback when the stored parameters are
                        // missing or unusable.
                        int durationPerPage = 10;

                        string a3 = res.fields[11].records[i].val;

                        if (a3 != "")
                        {
                            try
                            {
                                duration = int.Parse(a3);
                            }
                            catch { }
                        }

                        // cherche le nom du PDF en fonction du res.fields[9).records[i].id
                        int id = res.fields[9].records[i].id;

                        // Without a media item id the PDF path cannot be built, so the check stops
                        // with false.
                        if (id == 0)
                        {
                            message += " id is null!\r\n";
                            return false;
                        }

                        // The media item name is turned into a path under mediasDir\videos; an
                        // empty name stops the check.
                        pdfname = getFullMediaItemName1(v, id, "");

                        pdfname = pdfname.TrimEnd(new char[] { '\\' });
                        if (pdfname == "")
                        {
                            message += "cannot get pdf name from id=" + id + "\r\n";
                            return false;
                        }
                        pdfname = mediasDir + "\\videos\\" + pdfname;

                        message += "pdf name=" + pdfname + "\r\n";

                        // Column 12 is base64 of UTF-8 text holding the parameters. var1 and var2
                        // are read as first and last page, var3 as seconds per page and var4 as
                        // page count. Text that is not valid base64 throws and ends in the catch
                        // below.
                        a3 = res.fields[12].records[i].val;
                        if (a3 != "")
                        {
                            byte[] data = System.Convert.FromBase64String(a3);
                            originalMedia = System.Text.Encoding.UTF8.GetString(data);

                            TELREVEXAwesomiumParams ap1 = new TELREVEXAwesomiumParams();
                            aweParams = ap1.loadFromString(originalMedia);

                            // Parameters that cannot be loaded force a rewrite using the 10 s
                            // default.
                            if (aweParams == null || ap1.error != "")
                            {
                                message += "cannot serialize aweParams error=" + ap1.error + " for pdf=" + pdfname + "\r\n";
                                message += "base64=" + a3 + "\r\n";
                                message += "s=" + originalMedia + "\r\n";

                                mustUpdateAwe = true; // car ancien codage
                                durationPerPage = 10; // default value

                            }
                            else
                            {
                                message += "avant " + DorvoMex.Controllers.PreparationApiController.SerializeObject(aweParams) + "\r\n";
                                int page1 = aweParams.var1;
                                // A last page outside the span from the first page to the page
                                // count is replaced by the page count.
                                if (!(aweParams.var2 > 0 && aweParams.var2 <= aweParams.var4 && aweParams.var2 >= aweParams.var1))
                                {
                                    aweParams.var2 = aweParams.var4;
                                }
                                int page2 = aweParams.var2;

                                int pageNumber = aweParams.var2 - ap1.var1 + 1;
                                // A range longer than the page count is reset to cover the whole
                                // document.
                                if (pageNumber > aweParams.var4) // ecart entre les deux
                                {
                                    // a corriger
                                    aweParams.var1 = 1;
                                    aweParams.var2 = aweParams.var4;
                                    pageNumber = aweParams.var4;

                                }

                                durationPerPage = aweParams.var3;
                                // on analyse
                                if (durationPerPage == -1)
                                {
                                    if (duration != 24 * 60 * 60)
                                    {
                                        mustUpdateAwe = true;
                                        duration = 24 * 60 * 60;
                                    }
                                }
                                else
                                {
                                    // A per-page value of 0, or above 300 other than 86400, is
                                    // treated as wrong and reset to 10.
                                    if (durationPerPage == 0 || (durationPerPage > 300 && durationPerPage!= 24*60*60))
                                    {
                                        message += " duration=" + duration + " WRONG duration in parameters=" + aweParams.var3 + " page number=" + aweParams.var4 + " for pdf=" + pdfname + "\r\n";
                                        mustUpdateAwe = true;
                                        durationPerPage = 10;

                                    }
                                    else
                                    {
                                        // A duration over 300 s that differs from seconds per page
                                        // times pages is reported as too long; one that matches is
                                        // reported as a large page count.
                                        if (duration > 300 && duration!=24*60*60)
                                        {
                                            int calcDuration = durationPerPage * pageNumber;
                                            if (duration != calcDuration)
                                            {
                                                message += " too long duration=" + duration + " duration per page=" + aweParams.var3 + " page number=" + aweParams.var4 + " for pdf=" + pdfname + "\r\n";
                                                mustUpdateAwe = true;
                                            }
                                            else
                                            {
                                                message += " Huge page number=" + aweParams.var4 + " duration=" + duration + " duration per page=" + aweParams.var3 + " for pdf=" + pdfname + "\r\n";
                                            }
                                        }

                                        // Example: 10 s per page over pages 1 to 5 gives 50, so a
                                        // stored duration of 60 needs a rewrite.
                                        if (!mustUpdateAwe)
                                        {
                                            int calcDuration = durationPerPage * pageNumber;
                                            if (calcDuration != duration)
                                            {
                                                message += " must update duration\r\n";
                                                mustUpdateAwe = true;
                                            }
                                        }

                                    }
                                }
                            }


                        }
                        else
                        {
                            message += " duration=" + duration + " no tvtparam1! for pdf=" + pdfname + "\r\n";
                            mustUpdateAwe = true;

                        }

                        // Even with correct parameters, the conditions in column 5 are parsed,
                        // given the duration and rebuilt. Any difference from the stored text,
                        // with trailing commas aside, needs a rewrite.
                        if (!mustUpdateAwe)
                        {
                            if (res.fields[5].records[i].val != "")
                            {
                                // on verifie si les conditions sont corrects ou pas
                                timeConditions tcx = prendConditions(v, res.fields[5].records[i].val.TrimEnd(new char[] { ',' }));
                                // met la bonne durée
                                tcx.dur = duration;
                                // regénère
                                string val3 = metConditions(v, tcx);
                                // doivent être exactement identiques
                                if (val3 != res.fields[5].records[i].val.TrimEnd(new char[] { ',' }))
                                {
                                    message += " tvtcond not OK, must update\r\n";
                                    mustUpdateAwe = true;
                                }
                            }
                        }

                        // A rewrite needs the PDF file on disk. When it is missing, message
                        // records it and the row stays unchanged.
                        if (mustUpdateAwe)
                        {
                            // on doit remettre les bons parametres si on le peut
                            // verifier si le fichier existe 
                            // si oui il faut calculer le nbr de pages
                            if (File.Exists(pdfname))
                            {
                                // DevExpress PdfDocumentProcessor opens the file to count its
                                // pages; a document with no pages leaves the row unchanged.
                                using (PdfDocumentProcessor pdfDocumentProcessor = new PdfDocumentProcessor())
                                {
                                    pdfDocumentProcessor.LoadDocument(pdfname, true);

                                    int nrPages = pdfDocumentProcessor.Document.Pages.Count;
                                    message += " for " + pdfname + " page count=" + nrPages + " durationPerPage=" + durationPerPage + "\r\n";
                                    if (nrPages > 0)
                                    {
                                        if (aweParams == null) aweParams = new TELREVEXAwesomiumParams();
                                        else
                                        {
                                            message += " avant " + aweParams.var1 + " " + aweParams.var2 + " " + aweParams.var3 + " " + aweParams.var4 + "\r\n";
                                        }

                                        // Example: 12 pages, stored pages 3 to 20 and 10 s per
                                        // page. var2 becomes 12, the range holds 10 pages and the
                                        // duration becomes 100.
                                        aweParams.var4 = nrPages;
                                        if (aweParams.var1 <= 0 || aweParams.var1 > nrPages)
                                        {
                                            aweParams.var1 = 1;
                                        }
                                        if (!(aweParams.var2 > 0 && aweParams.var2 <= nrPages && aweParams.var2 >= aweParams.var1))
                                        {
                                            aweParams.var2 = nrPages;
                                        }

                                        int pageNumber = aweParams.var2 - aweParams.var1 + 1;
                                        if (pageNumber > aweParams.var4) // ecart entre les deux
                                        {
                                            // a corriger
                                            aweParams.var1 = 1;
                                            aweParams.var2 = aweParams.var4;
                                            pageNumber = aweParams.var4;

                                        }

                                        if (durationPerPage == -1)
                                        {
                                            aweParams.var3 = -1;
                                            duration = 24 * 60 * 60;
                                        }
                                        else
                                        {
                                            aweParams.var3 = durationPerPage;
                                            duration = pageNumber * durationPerPage;
                                        }
                                       
                                        message += "après " + DorvoMex.Controllers.PreparationApiController.SerializeObject(aweParams) + "\r\n";

                                        // This value is stored as bare base64, without the data:
                                        // prefix that the paste code puts on validation blocks.
                                        var Bytes = System.Text.Encoding.UTF8.GetBytes(DorvoMex.Controllers.PreparationApiController.SerializeObject(aweParams));
                                        res.fields[12].records[i].val = System.Convert.ToBase64String(Bytes);

                                        if (res.fields[5].records[i].val != "")
                                        {
                                            // on verifie si les conditions sont corrects ou pas
                                            timeConditions tcx = prendConditions(v, res.fields[5].records[i].val.TrimEnd(new char[] { ',' }));
                                            // met la bonne durée
                                            tcx.dur = duration;
                                            // regénère
                                            string val4 = metConditions(v, tcx);
                                            // A changed conditions text is logged through
                                            // saveLogForCondition before being stored; this
                                            // comparison is against the untrimmed stored text.
                                            if (val4 != res.fields[5].records[i].val)
                                            {
                                                saveLogForCondition(v, res.fields[5].records[i].val, val4);
                                            }
                                            res.fields[5].records[i].val = val4;
                                        }

                                        // The duration column is always rewritten with the value
                                        // computed above, including 86400 for the whole-day case.
                                        res.fields[11].records[i].val = duration.ToString();

                                        rep = true; // a été rajusté
                                    }
                                }
                            }
                            else
                            {
                                message += " cannot find " + pdfname+"\r\n";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as invalid base64 or a PDF that cannot be read, is noted in
                // message with the row index, and the method returns the result reached so far.
                if (ex.Message != null)
                    message += " exception pos=" + i + " error=" + ex.Message + "\r\n";
            }

            return rep;
        }

    }
}
