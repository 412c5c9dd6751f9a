/*
 * Removes rows from XML tables loaded through myXML, empties whole tables, and rewrites row order
 * values. A table is stored by column: res.fields is the list of columns, each column's records
 * list is indexed by row, and column 0 holds the row id as text. A row is removed by taking index
 * i out of every column, which keeps all columns the same length. deleteDatasFromTable3 is the
 * main delete path: it checks access bits, removes each requested id, passes masterDb rows on to
 * deleteDatasFromTable for the sub table they name, and saves once at the end. DeleteOrderAll2
 * clears tables after permission checks, and changeOrderFromTable3 writes new tvtorder values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web.Http;
using QuaviZo.sources;
using DorvoMex.Models;


namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {

        /// <summary>
        /// delete datas from a database
        /// </summary>
        /// <param name="v"></param>
        /// <param name="name"></param>
        /// <param name="origName1"></param>
        /// <param name="id"></param>
        /// <param name="origName"></param>
        /// <returns></returns>
        private bool deleteDatasFromTable(myViewBag v, string name,string origName1, int id,string origName)
        {
            // Holds the Titre/Nom value of the deleted row for the audit entry written after the
            // main try. It stays "" when the row is not found or the table has no such column.
            string val1 = "";
            try
            {
                // The lowered name is still compared ignoring case, so "MasterDb.xml" and
                // "masterdb.xml" both match. masterDb tables are refused here, with false and no
                // log entry.
                string nameNoExt = Path.GetFileNameWithoutExtension(name).ToLower();
                if (string.Compare(nameNoExt, "masterdb", StringComparison.OrdinalIgnoreCase) == 0) { return false; }

                // Database id for this table, found lazily from its path. It is looked up again
                // each time it is still 0, so a failed lookup is retried for later cells.
                int incrdatabase = 0;
                myXML res = new myXML();
                // loadMyXML returns the loaded object, which replaces res. The guard needs at
                // least two columns and at least one row; otherwise the method returns false
                // before the audit log below.
                res = res.loadMyXML(name);
                if ((res == null) || (res.fields == null) || (res.fields.Count < 2) || (res.fields[0].records == null) || (res.fields[0].records.Count == 0))
                {
                    return false;
                }


                bool mustBreak = false;
                {
                    // Linear search for the first row whose id column parses to id. A value that
                    // fails int.Parse counts as 0, so a request for id 0 would match such a row.
                    for (int i = 0; i < res.fields[0].records.Count; i++)
                    {
                        int val = 0;
                        try
                        {
                            val = int.Parse(res.fields[0].records[i].val);
                        }
                        catch (Exception)
                        {
                        }
                        if (id == val)
                        {
                            // A table with two rows or fewer keeps its rows. mustBreak instead
                            // makes the code below drop the whole sub database, and the file is
                            // not saved. Example: Count 2 and id matches, so nothing is removed.
                            if (res.fields[0].records.Count <= 2)
                            {
                                mustBreak = true;
                            }
                            else
                            {
                                // Visits every column of row i. The cell is read first and removed
                                // at the end of the same iteration, so the [i] index stays valid
                                // for the reads above the RemoveAt.
                                for (int j = 0; j < res.fields.Count; j++)
                                {


                                    if (val1 == "")
                                    {

                                        if ((res.fields[j].name == "Titre") ||
                                            (res.fields[j].name == "titre") ||
                                            (res.fields[j].name == "Nom") ||
                                            (res.fields[j].name == "nom"))
                                            val1 = res.fields[j].records[i].val;

                                    }

                                    // A nonzero record id ties this cell to a media entry. That
                                    // entry is deleted with TVTMediasDatabaseDeleteSQL once the
                                    // table's database id is known.
                                    if (res.fields[j].records[i].id != 0)
                                    {
                                        AjouteDebug("deleteDatasFromTable3-1 res.fields[j].records[i].id=" + res.fields[j].records[i].id);

                                        if (incrdatabase == 0)
                                        {

                                            string def2 = mediasDir + "\\misc\\";
                                            // name is expected to start with mediasDir + "\misc\",
                                            // and the rest of the path is the key for
                                            // getIDFromName. If name is shorter than that prefix,
                                            // Substring throws and the outer catch ends the
                                            // deletion.
                                            string dbtrimmedname = name.Substring(def2.Length);
                                            incrdatabase = getIDFromName(v,dbtrimmedname );
                                            AjouteDebug("deleteDatasFromTable3-1 for " + dbtrimmedname + " found databaseId=" + incrdatabase);
                                        }

                                        if (incrdatabase != 0)
                                        {
                                            AjouteDebug("deleteDatasFromTable3-1 must delete MediasDatabase " + res.fields[j].records[i].id + " " + incrdatabase);
                                            v.myTVTHelper.TVT.tvtEVW.TVTMediasDatabaseDeleteSQL(res.fields[j].records[i].id, 2, incrdatabase);
                                        }
                                    }

                                    // tvtparam1 holds Base64 UTF-8 text. Each
                                    // <addMediaObjectbase64> block inside it holds another Base64
                                    // document whose TVTCloud media URL names a media entry to
                                    // delete with the row.
                                    if (res.fields[j].name == "tvtparam1")
                                    {
                                        // we must delete embedded medias
                                        try
                                        {
                                            AjouteDebug("deleteDatasFromTable P0");

                                            string paramstr = res.fields[j].records[i].val;

                                            if (paramstr != "")
                                            {
                                                byte[] data = Convert.FromBase64String(paramstr);
                                                string decodedString = Encoding.UTF8.GetString(data);

                                                // look for <addMediaObjectbase64>
                                                if (decodedString.Contains("<addMediaObjectbase64>"))
                                                {
                                                    string returnString = "";


                                                    // Walks the embedded blocks in sequence. Each pass
                                                    // consumes text up to the closing tag, so the next
                                                    // Contains check only sees what remains. A block
                                                    // with no closing tag is skipped by continue, and
                                                    // because its opening tag was already cut off, the
                                                    // loop still ends.
                                                    while (decodedString.Contains("<addMediaObjectbase64>"))
                                                    {
                                                        int cmx = decodedString.IndexOf("<addMediaObjectbase64>");
                                                        if (cmx == -1) break;

                                                        // 22 is the length of "<addMediaObjectbase64>", so
                                                        // cmx + 22 is the first character of the block's
                                                        // payload.
                                                        returnString += decodedString.Substring(0, cmx + 22);

                                                        decodedString = decodedString.Substring(cmx + 22);
                                                        cmx = decodedString.IndexOf("</addMediaObjectbase64>");
                                                        if (cmx == -1) continue;
                                                        string base64value = decodedString.Substring(0, cmx);
                                                        decodedString = decodedString.Substring(cmx);

                                                        // A payload that is not valid Base64 throws here.
                                                        // The catch below logs it, and the column loop still
                                                        // removes the cell.
                                                        byte[] data2 = Convert.FromBase64String(base64value);
                                                        string decodedString2 = Encoding.UTF8.GetString(data2);

                                                        string str1 = "<mediaURL>TVTCloud:";
                                                        if (decodedString2.Contains(str1))
                                                        {
                                                            cmx = decodedString2.IndexOf(str1);
                                                            if (cmx != -1)
                                                            {
                                                                int paramsindexend = decodedString2.IndexOf("</mediaURL>");
                                                                // cmx + 10 skips "<mediaURL>" (10 characters), so
                                                                // val5 starts at "TVTCloud:" and ends just before
                                                                // "</mediaURL>".
                                                                string val5 = decodedString2.Substring(cmx + 10, paramsindexend - cmx - 10);


                                                                // The cloud URL becomes a backslash path relative to
                                                                // the medias folder. Only "%20" is decoded. Example:
                                                                // "TVTCloud:/medias/a/b%20c.jpg" becomes "a\b
                                                                // c.jpg".
                                                                string internalName = val5;
                                                                internalName = internalName.Replace("TVTCloud:/medias/", "");
                                                                internalName = internalName.Replace("TVTCloud:/Medias/", "");
                                                                internalName = internalName.Replace('/', '\\');
                                                                internalName = internalName.Replace("%20", " ");

                                                                // Resolves the table's database id in the same way
                                                                // as the media-link branch above, if it is still
                                                                // unknown.
                                                                if (incrdatabase == 0)
                                                                {

                                                                    string def2 = mediasDir + "\\misc\\";
                                                                    string dbtrimmedname = name.Substring(def2.Length);
                                                                    incrdatabase = getIDFromName(v, dbtrimmedname);
                                                                    AjouteDebug("deleteDatasFromTable3-1 for " + dbtrimmedname + " found databaseId=" + incrdatabase);
                                                                }

                                                                if (incrdatabase != 0)
                                                                {
                                                                    // Looks up the embedded media's own id by its
                                                                    // relative path. The entry is deleted only when the
                                                                    // lookup finds one.
                                                                    int newId = getIDFromName(v, internalName);
                                                                    if (newId != 0)
                                                                    {
                                                                        v.myTVTHelper.TVT.tvtEVW.TVTMediasDatabaseDeleteSQL(newId, 2, incrdatabase);
                                                                    }
                                                                }

                                                            }
                                                        }
                                                    }
                                                }

                                            }
                                        }
                                        catch (Exception exc)
                                        {
                                            // An error while decoding tvtparam1 is only logged.
                                            // The column's cell is still removed below.
                                            AjouteDebug("deleteDatasFromTable exception22= " + exc.Message);
                                        }
                                    }



                                    // Removing index i from each column in turn leaves every
                                    // column shorter by the same row.
                                    res.fields[j].records.RemoveAt(i);
                                }
                            }
                            // Only the first matching row is handled.
                            break;
                        }
                    }
                    // This branch also runs when no row matched, so the file is saved and logged
                    // with its row count unchanged.
                    if (mustBreak == false)
                    {
                        creeTousDirectory(name);
                        res.saveMyXML(name);
                        if (res.error != "") { AjouteDebug("!!!! saveMyXMLP22 for name=" + name + " Error=" + res.error); }

                        // The log text records the remaining row count and the requested id.
                        saveLogForMDB(v, res, name, origName1, "deleteDatasFromTable count=" + res.fields[0].records.Count + " id=" + id, v.tvtUser);
                    }
                    else
                    {
                        // Small-table case: the whole sub database is removed through
                        // deleteMediaTVT1 and TVTMediasDatabase2DeleteSQL, using the id found from
                        // the path under mediasDir\misc.
                        string def2 = mediasDir + "\\misc\\";
                        string dbtrimmedname = name.Substring(def2.Length);
                        incrdatabase = getIDFromName(v, dbtrimmedname);
                        AjouteDebug("deleteDatasFromTable delete subDatabase " + dbtrimmedname + " found databaseId=" + incrdatabase);

                        if (incrdatabase != 0)
                        {
                            deleteMediaTVT1(v, incrdatabase, 5, true);
                            v.myTVTHelper.TVT.tvtEVW.TVTMediasDatabase2DeleteSQL(0, 3, incrdatabase);
                        }
                        else
                        {
                            AjouteDebug("deleteDatasFromTable cannot find databaseId2");
                        }

                    }



                }
            }
            catch (Exception exc)
            {
                AjouteDebug("deleteDatasFromTable Exception=" + exc.Message);
            }



            try
            {
                // The audit entry is written even after an exception in the block above. It is
                // skipped only by the early returns.
                if (v.tvtUser != null)
                {
                    int idSender = v.tvtUser.Compteur;
                    logs nlog = new logs();
                    nlog.dt = DateTime.Now;
                    nlog.idUser = idSender;

                    // Log type 17. Param1 pairs the caller's table label with the deleted row's
                    // title or name.
                    nlog.type = 17;// "update table");
                    nlog.Param1 = origName + " record: " + val1;
                    AjouteDebug("deleteFromTable put log=" + nlog.Param1);

                    v.myTVTHelper.TVT.tvtEVW.sauveLogs(nlog, idSender);
                }
            }
            catch (Exception exc)
            {
                AjouteDebug("deleteFromTable Exception3=" + exc.Message);
            }



            // true is returned whenever the masterdb check and the load guard passed, including
            // when the deletion itself threw.
            return true;

        }


        /// <summary>
        /// Turns a widget label into a table path and deletes that sub database. The text after
        /// "Widget : " (9 characters) is placed under "Databases\" plus origName's folder. Example:
        /// "Widget : Sales.xml" with origName "Shop\masterDb.xml" gives "Databases\Shop\Sales.xml".
        /// </summary>
        private void deleteDatasFromTable3DeleteSubDatabaseTableau(myViewBag v, string name, string origName)
        {

            try
            {
                // Only origName's folder is kept. Its file part is dropped.
                origName = Path.GetDirectoryName(origName);

                string widgetstr = "Widget : ";
                name = "Databases\\" + origName + "\\" +  name.Substring (widgetstr.Length) ;

                int databaseId = getIDFromName (v, name);
                AjouteDebug("deleteDatasFromTable3DeleteSubDatabaseTableau name=" + name + " origName=" + origName + " databaseId=" + databaseId);
                // Nothing is deleted when no database id matches the built name. Errors are only
                // logged.
                if (databaseId != 0)
                {
                    deleteMediaTVT1(v, databaseId, 5, true);
                }
            }

            catch (Exception exc)
            {
                AjouteDebug("deleteDatasFromTable3DeleteSubDatabaseTableau Exception=" + exc.Message);
            }

        }

        /// <summary>
        /// Returns false when the current user may not delete masterDb row i. User type 0 skips the
        /// tvtby check; any other type must not exceed the row's tvtbyLevel (for example, type 2
        /// against tvtbyLevel 1 is refused) and, without a Base64 validation payload, may not delete
        /// the row. Level 3 (contributor) may not delete a validated row.
        /// </summary>
        private bool masterDbRowDeletable(myXML res, int i, int dbUserType, int dbLevel)
        {
            // Checks every column of row i, and the first refusal ends the check with false. The
            // tvtby and validate tests run in whatever order those columns appear.
            for (int j = 0; j < res.fields.Count; j++)
            {
                string fv = res.fields[j].records[i].val;
                if (res.fields[j].name == "tvtby")
                {
                    // 28 is the length of "data:application/xml;base64,", so Substring(28) is the
                    // Base64 payload.
                    if (fv.StartsWith("data:application/xml;base64,"))
                    {
                        recordValidation rv2 = new recordValidation();
                        // Malformed Base64 throws here, uncaught, so the exception reaches the
                        // caller's try. There it aborts the deletion before anything is saved.
                        rv2 = rv2.loadFromString(Encoding.UTF8.GetString(Convert.FromBase64String(fv.Substring(28))));
                        // A payload that does not load as a recordValidation counts as a refusal.
                        if (rv2 == null) return false;
                        if ((dbUserType != 0) && (dbUserType > rv2.tvtbyLevel))
                        {
                            AjouteDebug("deleteDatasFromTable3 databaseUserType=" + dbLevel + " databaseUserLevel =" + dbUserType + " rv.tvtbyLevel=" + rv2.tvtbyLevel + " no right to delete");
                            return false;
                        }
                    }
                    else if (dbUserType != 0)
                    {
                        AjouteDebug("deleteDatasFromTable3 databaseUserType=" + dbLevel + " databaseUserLevel =" + dbUserType + " no right to delete");
                        return false;
                    }
                }
                if ((res.fields[j].name == "validate") && (fv == "true") && (dbLevel == 3)) // contributor
                {
                    AjouteDebug("deleteDatasFromTable3 databaseUserType=" + dbLevel + " databaseUserLevel =" + dbUserType + " record is validated, contributor cannot delete it");
                    return false;
                }
            }
            // true means neither the tvtby nor the validate rule refused the row.
            return true;
        }

            /// <summary>
            /// delete datas from a database
            /// </summary>
            /// <param name="v"></param>
            /// <param name="name"></param>
            /// <param name="edl"></param>
            /// <param name="mode"></param>
            /// <param name="origName"></param>
            /// <returns></returns>
            private string deleteDatasFromTable3(myViewBag v, string name, EmployeeDeleteList edl, bool mode,string origName)
        {
            // Return value: the saved file's last write time, or "" when nothing was saved or an
            // error came before it was set.
            string val1 = "";
            // Title or name of the first deleted row that has such a column. Later rows do not
            // overwrite it, so the audit entry names one record even when several ids were
            // deleted.
            string nameinaudit = "";
            try
            {

                AjouteDebug("deleteDatasFromTable3 name=" + name + " edl.employeeIDs.Count=" + edl.employeeIDs.Count);

                // Bits 8–11 of webAccessval1 give the user type, and bits 0–3 give the level.
                // Example: 0x0213 gives dbUserType 2 and dbLevel 3.
                int dbUserType = (v.tvtUser.webAccessval1 & 0x00000f00) / 0x00000100;

                int dbLevel = v.tvtUser.webAccessval1 & 0x0000000f;

                // Levels 4 and 5 get "" at once. Nothing is loaded or saved, and no audit entry is
                // written.
                if ((dbLevel == 4) || (dbLevel == 5))
                {
                    return "";
                }

                myXML res = new myXML();
                res = res.loadMyXML(name);
                // Same load guard as deleteDatasFromTable: at least two columns and one row.
                // Otherwise the call returns "" without an audit entry.
                if ((res == null) || (res.fields == null) || (res.fields.Count < 2) || (res.fields[0].records == null) || (res.fields[0].records.Count == 0))
                {
                    AjouteDebug("deleteDatasFromTable3 cannot load database");
                    return "";
                }


                // Kept with its case. It is compared without case to "masterDb" here and to
                // "TVRDJ" after saving.
                string nameNoExt = Path.GetFileNameWithoutExtension(name);

                bool doitMasterDB = false;
                bool validation = false;
                if (string.Compare(nameNoExt, "masterDb", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    doitMasterDB = true;
                }

                string nametol = name;
                int dbid = 0;
                var nametol2 = name.ToLower();
                AjouteDebug("deleteDatasFromTable3 nametol=" + nametol2);

                // The search uses the lowered path, but Substring takes the original casing. dbid
                // comes from the request when it is nonzero, and otherwise from the path starting
                // at "Databases\". nametol, the part after those 10 characters, is used only in a
                // log line.
                int dbindex = nametol2.IndexOf("databases\\");
                if (dbindex != -1)
                {
                    AjouteDebug ("deleteDatasFromTable3 dbindex="+ dbindex + " edl.databaseId=" + edl.databaseId);
                    if (edl.databaseId != 0) dbid = edl.databaseId;
                    else
                    {
                        dbid = getIDFromName(v, name.Substring(dbindex));
                    }
                    nametol = name.Substring(dbindex + 10);
                }

                // Ids actually found and removed. They are joined with ";" for the saved log, for
                // example "4;9".
                List<int> deletedlist = new List<int>();
                // Each id is searched in the rows left after earlier iterations. Nothing is saved
                // until all ids are processed.
                for (int k = 0; k < edl.employeeIDs.Count; k++)
                {
                    int id = edl.employeeIDs[k];
                    string dbname = "";
                    int masterdbid = 0;
                    int i = 0;



                    bool found = false;
                    AjouteDebug("deleteDatasFromTable3 must delete id=" + id);
                    // need to check the validation value


                    {

                        // Same id matching as deleteDatasFromTable: unparsable id cells count as
                        // 0.
                        for (i = 0; i < res.fields[0].records.Count; i++)
                        {
                            int val = 0;
                            try
                            {
                                val = int.Parse(res.fields[0].records[i].val);
                            }
                            catch (Exception)
                            {
                            }
                            if (id == val)
                            {
                                // A refusal returns "" from the whole call before anything of this
                                // row is removed, so nothing is saved and no audit entry is written.
                                if (doitMasterDB && !masterDbRowDeletable(res, i, dbUserType, dbLevel))
                                    return "";
                                // Recorded before the row's cells are removed. After a permission
                                // refusal, nothing is recorded.
                                deletedlist.Add(id);

                                if (doitMasterDB)
                                {
                                    // Called with the table path and row id before the row is
                                    // removed, and only for masterDb tables.
                                    databaseValidationRemove(v, name, id);
                                }

                                // if the object has a thumbnail in temp we must delete it

                                string prv = Path.GetDirectoryName(name) + "\\temp\\" + Path.GetFileNameWithoutExtension(name) + "\\id_" + val + ".jpg";
                                AjouteDebug("deleteDatasFromTable3 must delete thumbnail=" + prv);
                                if (System.IO.File.Exists(prv))
                                {
                                    try
                                    {
                                        System.IO.File.Delete(prv);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }

                                // Same clean-up for the PNG preview of the row.
                                prv = Path.GetDirectoryName(name) + "\\temp\\" + Path.GetFileNameWithoutExtension(name) + "\\id_" + val + ".png";
                                if (System.IO.File.Exists(prv))
                                {
                                    try
                                    {
                                        System.IO.File.Delete(prv);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }

                                found = true;
                                // Reads the row's special columns and then removes its cell in
                                // each column, so the row disappears from every column by the end
                                // of the loop.
                                for (int j = 0; j < res.fields.Count; j++)
                                {

                                    if (doitMasterDB)
                                    {
                                        // tvtdb and tvtid name the sub table and the row id inside
                                        // it. They are used after this loop to delete the linked
                                        // row there.
                                        if (res.fields[j].name == "tvtdb")
                                        {
                                            dbname = res.fields[j].records[i].val;
                                        }
                                        if (res.fields[j].name == "tvtid")
                                        {
                                            try
                                            {
                                                masterdbid = int.Parse(res.fields[j].records[i].val);
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }

                                        // A validated row reaches here only for a level other than 3
                                        // (masterDbRowDeletable refused the contributor above), so
                                        // validation is done later and the master counters are
                                        // refreshed after saving.
                                        if ((res.fields[j].name == "validate") && (res.fields[j].records[i].val == "true"))
                                        {
                                            validation = true;
                                        }


                                        // we must delete embedded medias
                                        if (res.fields[j].name == "tvtparam2")
                                        {
                                            AjouteDebug("deleteDatasFromTable tvtparam2 detected");
                                            try
                                            {

                                                string paramstr = res.fields[j].records[i].val;

                                                if (paramstr != "")
                                                {
                                                    AjouteDebug("deleteDatasFromTable tvtparam2 detected1");
                                                    byte[] data = Convert.FromBase64String(paramstr);
                                                    string decodedString = Encoding.UTF8.GetString(data);


                                                    TVTAwesomiumParams tap = new TVTAwesomiumParams();
                                                    tap = tap.loadFromString(decodedString);
                                                    if (tap != null)
                                                    {
                                                        if ((tap.com == 0) &&
                                                          ((tap.command1 != "") ||
                                                          (tap.command3 != ""))
                                                      )
                                                        {
                                                            AjouteDebug("deleteDatasFromTable must delete multicast record");
                                                            if (dbid != 0)
                                                            {
                                                                AjouteDebug("deleteDatasFromTable idmdb=" + dbid + " dbname=" + nametol);
                                                                deleteMulticastRecord(v, dbid, id, tap);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        AjouteDebug("deleteDatasFromTable cannot TVTAwesomiumParams!");
                                                    }
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }



                                        // A nonzero record id marks a media link. It is deleted
                                        // only when the table's database id is known.
                                        if (res.fields[j].records[i].id != 0)
                                        {
                                            AjouteDebug("deleteDatasFromTable delete mediaid=" + res.fields[j].records[i].id + " for databaseID=" + dbid);
                                            if (dbid!=0)
                                            {
                                                v.myTVTHelper.TVT.tvtEVW.TVTMediasDatabaseDeleteSQL(res.fields[j].records[i].id, 2, dbid);
                                            }

                                            // A negative media id combined with a "Widget :" label
                                            // in column 10 marks a widget row. Column 10 is read
                                            // by position, so such tables need at least eleven
                                            // columns.
                                            if (res.fields[j].records[i].id < 0)
                                            {
                                                if (res.fields[10].records[i].val.StartsWith ("Widget :"))
                                                {
                                                    AjouteDebug("deleteDatasFromTable delete widget found " + res.fields[10].records[i].val);
                                                    bool dodeletewidget = false;
                                                    int dp = 0;
                                                    // Looks for another row (dp != i) with the same
                                                    // widget label. dodeletewidget becomes true when the
                                                    // label is shared, and in that case the sub database
                                                    // is kept.
                                                    for (; dp < res.fields[10].records.Count; dp++)
                                                    {

                                                        if (dp != i)
                                                        {
                                                            if (res.fields[10].records[dp].val == res.fields[10].records[i].val)

                                                            {
                                                                dodeletewidget = true;
                                                                break;

                                                            }
                                                        }

                                                    }


                                                    // The widget's sub database is deleted only when no
                                                    // other row uses the same label.
                                                    if (!dodeletewidget)
                                                    {
                                                        deleteDatasFromTable3DeleteSubDatabaseTableau(v, res.fields[10].records[i].val, origName);
                                                    }
                                                }
                                            }

                                        }

                                    }

                                    if (nameinaudit == "")
                                    {

                                        if ((res.fields[j].name == "Titre") ||
                                            (res.fields[j].name == "titre") ||
                                            (res.fields[j].name == "Nom") ||
                                            (res.fields[j].name == "nom"))
                                            nameinaudit = res.fields[j].records[i].val;

                                    }


                                    // Removes row i from column j. After the last column, the row
                                    // is gone from the table.
                                    res.fields[j].records.RemoveAt(i);
                                }
                                // Only the first row with this id is removed.
                                break;
                            }
                        }

                    }

                    // A missing id is only logged. The remaining ids are still processed, and the
                    // table is still saved.
                    if (found == false) 
                    {
                        AjouteDebug("deleteDatasFromTable3 cannot find id=" + id + " !!!!");
                    }

                    AjouteDebug("deleteDatasFromTable3 doitMasterDB=" + doitMasterDB + " nameDB=" + dbname + " idDB=" + masterdbid );
                    // Cascades to the sub table named by tvtdb. Example: "C:\m\Shop\masterDb.xml"
                    // with tvtdb "news" gives "C:\m\Shop\news.xml", which is passed with tvtid.
                    // The call is skipped when the built path is this same file.
                    if (doitMasterDB && (dbname != "") && (masterdbid != 0))
                    {
                        string name3 = Path.GetDirectoryName(name) + "\\" + dbname + ".xml";
                        if (name3 != name)
                        {
                            deleteDatasFromTable(v,name3, origName, masterdbid, dbname);

                        }
                    }

                    // In edition mode, unless the table's flag1 has bit 0x100 set, the same id is
                    // also removed from masterDb.xml in this folder. This runs even when the id
                    // was not found here.
                    if (mode)
                    {
                        if ((res.flag1 & 0x00000100) != 0)
                        {
                            AjouteDebug("deleteDatasFromTable3 this database is not used in edition mode");
                        }
                        else
                        {
                            string name2 = Path.GetDirectoryName(name) + "\\masterDb.xml";
                            if (File.Exists(name2))
                            {
                                deleteDatasFromTableMDB(v, name2, origName, id, name);

                            }
                        }

                    }


                    AjouteDebug("deleteDatasFromTable3 doitMasterDB=" + doitMasterDB + " nameDB=" + dbname + " idDB=" + masterdbid);
                    }

                    // From here on, the code runs once after all ids.
                    creeTousDirectory(name);
                    if (doitMasterDB)
                    {
                    // check if we did touch a rule
                    if ((res.specialType == 16) || (res.specialType == 18))
                        {

                            // For special types 16 and 18 with a parameter, the rebuild runs from
                            // the in-memory table before it is saved. It uses the database id
                            // found from the path under mediasDir\misc.
                            if (res.specialTypeParameter != "")
                            {
                                AjouteDebug("deleteDatasFromTable3 cas reglette");

                                string def2 = mediasDir + "\\misc\\";
                                string dbtrimmedname = name.Substring(def2.Length);
                                int databaseID = getIDFromName(v, dbtrimmedname);
                                AjouteDebug("deleteDatasFromTable3 cas reglette name=" + name + " databaseID=" + databaseID);
                                if (databaseID != 0)
                                {
                                    if (res.specialType == 16)
                                    {
                                        createZenbetecVitrine(v, res, databaseID);

                                    }
                                    if (res.specialType == 18)
                                    {
                                        createZenbetecPied(v, res, databaseID);
                                    }

                                }
                            }
                        }

                    }


                    // One save covers every id deleted in this call. The rows removed in memory
                    // are lost if the save fails, and res.error then holds the reason.
                    res.saveMyXML(name);
                    saveLogForMDB(v, res, name, origName, "deleteDatasFromTable3 count=" + res.fields[0].records.Count + " delete ids=" + string.Join<int>(";", deletedlist), v.tvtUser);
                    if (res.error != "") { AjouteDebug("!!!! saveMyXMLP21 for name=" + name + " Error=" + res.error); }
                    // The return value is the file's last write time, formatted day/month/year
                    // with a 24-hour clock in the fr-FR culture.
                    FileInfo fi1 = new FileInfo(name);


                    CultureInfo culture = new CultureInfo("fr-FR");

                    val1 = fi1.LastWriteTime.ToString("dd/MM/yyyy HH:mm:ss", culture);

                    // A TVRDJ table has a companion file with "bis" before ".xml", for example
                    // "TVRDJ.xml" and "TVRDJbis.xml". Replace changes every ".xml" in the full
                    // path.
                    if (string.Compare(nameNoExt, "TVRDJ", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        string XFile2 = name.Replace(".xml", "bis.xml");
                        if (System.IO.File.Exists(XFile2))
                        {
                            norvanixUpdateRDJBis(v, res, XFile2);
                        }

                    }


                    if (doitMasterDB)
                    {

                    // Once the masterDb table is empty, its whole temp preview folder is deleted
                    // instead of single files.
                    if (res.fields[0].records.Count == 0)
                    {
                        string prv = Path.GetDirectoryName(name) + "\\temp\\" + Path.GetFileNameWithoutExtension(name);

                        AjouteDebug("deleteDatasFromTable3 must delete all thumbnails=" + prv);

                        v.myTVTHelper.TVT.deleteDirectory(prv, true);

                    }

                    // var4 holds the master id and var5 the database id. Either one becomes 0 when
                    // it fails to parse. Counters are refreshed only when var4 is nonzero and a
                    // deleted row was validated.
                    int myidmaster = 0;
                    if ((res.var4 != null) && (res.var4 != ""))
                    {
                        try
                        {
                            myidmaster = int.Parse(res.var4);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    if ((myidmaster != 0) && (validation))
                    {
                        AjouteDebug("deleteDatasFromTable3 validated==true");
                        int databaseID = 0;
                        try
                        {
                            databaseID = int.Parse(res.var5);
                        }
                        catch (Exception)
                        {
                        }

                        sendCommandEveryWhereMasterDbUpdateCounters(v, myidmaster, databaseID, 0);
                    }

                    // Previews of the masterDb table are rebuilt after the deletions.
                    makeThumbnailsForMasterDb(v, res, name);

                    }

            }
            catch (Exception exc)
            {
                AjouteDebug("deleteDatasFromTable Exception=" + exc.Message);
            }



            try
            {
                // Runs even after an exception in the main block. The early "" returns above skip
                // it.
                if (v.tvtUser  != null)
                {
                    int idSender = v.tvtUser.Compteur;
                    logs nlog = new logs();
                    nlog.dt = DateTime.Now;
                    nlog.idUser = idSender;

                    nlog.type = 17;// "update table");
                    // Log type 17, naming the record from nameinaudit.
                    nlog.Param1 = origName + " record: " + nameinaudit;
                    AjouteDebug("deleteFromTable put log=" + nlog.Param1);

                    v.myTVTHelper.TVT.tvtEVW.sauveLogs(nlog, idSender);
                }
            }
            catch (Exception exc)
            {
                AjouteDebug("deleteDatasFromTable3 Exception4=" + exc.Message);
            }


            // "" tells the caller that no save took place, or that an error came before the
            // timestamp was read.
            return val1;

        }




        /// <summary>
        /// delete datas from a database
        /// </summary>
        /// <param name="v"></param>
        /// <param name="name"></param>
        /// <param name="masterDBId"></param>
        /// <returns></returns>
        private string DeleteOrderAll2(myViewBag v, string name, int masterDBId)
        {

            // Returns "OK" or a string starting with "error:". masterDBId must name a media item
            // with dirType 0.
            AjouteDebug("DeleteOrderAll2 name=" + name + " id=" + masterDBId);
            if (!File.Exists(name))
            {
                AjouteDebug("DeleteOrderAll2 cannot find " + name);
                return "error:cannot find database";
            }


            // Check from the database name, if we can delete it
            long val1 = masterDBId;
            // The id is looked up within the current company. A missing item, or one with dirType
            // other than 0, is refused before any file is touched.
            MediaItems mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, (int)val1);
            if (mi == null)
            {
                AjouteDebug("DeleteOrderAll2 mi=null!");
                return "error:cannot find mi";
            }
            if (mi.dirType != 0)
            {
                AjouteDebug("DeleteOrderAll2 not a masterDb item!");
                return "error:not a masterDb item!";
            }

            // Security check
            int dbUserType = (v.tvtUser.webAccessval1 & 0x00000f00) / 0x00000100;
            int dbLevel = v.tvtUser.webAccessval1 & 0x0000000f;

            // a reader is not allowed to delete
            if ((dbLevel == 4) || (dbLevel == 5))
            {
                // Readers (levels 4 and 5) are refused before anything is deleted.
                AjouteDebug("DeleteOrderAll2 from user=" + v.userEmail + " who is a reader!!!");
                return "error:not authorized";
            }

            // end security check

            if (string.Compare(mi.name, "masterDb.xml", StringComparison.OrdinalIgnoreCase) != 0)
            {
                // Any item other than masterDb.xml only has its rows cleared. No per-row
                // permission checks run, and "OK" is returned even when the file fails to load.
                AjouteDebug("DeleteOrderAll2 must delete all records from database " + name);

                myXML res = new myXML();
                res = res.loadMyXML(name);
                if ((res != null) && (res.fields != null) && (res.fields.Count >= 2) && (res.fields[0].records != null))
                {
                    if (res.fields[0].records.Count > 0)
                    {
                        for (int j = 0; j < res.fields.Count; j++)
                        {

                            // Giving each column a new empty list keeps the columns but leaves
                            // zero rows. The file is saved only when rows existed.
                            res.fields[j].records = new List<myRecord>();

                        }
                        res.saveMyXML(name);
                    }
                }

                return "OK";

            }

            try
            {
                // Row checks run only for a nonzero user type or level 3. Other users skip
                // straight to deletion.
                if ((dbUserType != 0) || (dbLevel == 3)) // only if contributor or moderator
                {
                    CultureInfo culture = new CultureInfo("fr-FR");
                    myXML res = new myXML();
                    res = res.loadMyXML(name);
                    if ((res != null) && (res.fields != null) && (res.fields.Count >= 2) && (res.fields[0].records != null) && (res.fields[0].records.Count > 0))
                    {
                        if (dbUserType != 0)
                        {
                            // Every row's column 7, read by position, must hold a Base64
                            // validation payload whose tvtbyLevel is at least the user type.
                            // Example: user type 2 against tvtbyLevel 1 is refused. Any one
                            // failing row refuses the whole call.
                            for (int k = 0; k < res.fields[0].records.Count; k++)
                            {
                                if (res.fields[7].records[k].val.StartsWith("data:application/xml;base64,"))
                                {

                                    recordValidation rv2 = loadRv(res.fields[7].records[k].val);

                                    if (rv2 != null)
                                    {

                                        if (dbUserType > rv2.tvtbyLevel)
                                        {
                                            AjouteDebug("DeleteOrderAll2 from user=" + v.userEmail + " not authorized:1 !");
                                            return "error:not authorized";
                                        }

                                    }
                                    else
                                    {
                                        AjouteDebug("DeleteOrderAll2 from user=" + v.userEmail + " not authorized:2 !");
                                        return "error:not authorized";
                                    }
                                }
                                else
                                {
                                    AjouteDebug("DeleteOrderAll2 from user=" + v.userEmail + " not authorized:3 !");
                                    return "error:not authorized";
                                }
                            }
                        }

                        // A contributor (level 3) is refused when any row's column 8, read by
                        // position, is "true".
                        if (dbLevel == 3)
                        {
                            for (int k = 0; k < res.fields[0].records.Count; k++)
                            {
                                // contributors cannot delete the database if a record is already validated
                                if (res.fields[8].records[k].val == "true")
                                {
                                    AjouteDebug("DeleteOrderAll2 from user=" + v.userEmail + " not authorized:4 !");
                                    return "error:not authorized";
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception exc)
            {
                // Any exception during the checks is treated as a refusal.
                AjouteDebug("DeleteOrderAll2 exception:" + exc.Message);
                return "error:not authorized";
            }


            // in authorized mode:
            string tempDir = Path.GetDirectoryName(name) + "\\temp";
            // we can delete all temp files (thumbnails of pages)

            try
            {
                System.IO.Directory.Delete(tempDir, true);
            }
            catch (System.IO.IOException)
            {
            }


            // Delete the table part in the database!
            List<MediaItems> mil = null;
            // Lists the media items on the same level as the masterDb item. These are the sub
            // databases that go with it.
            mil = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, mi.level, null, "", false, "", false);
            AjouteDebug("DeleteOrderAll2 mi.level=" + mi.level + " mil=" + mil);
            // A masterDb sitting directly on the root level for type 5 is refused, so that level
            // is never cleared.
            int mitemid = v.myTVTHelper.TVT.tvtEVW.getRootMediaItemIDSQL(v.myTVTHelper.TVT.myCompanyID, 5);
            if (mi.level == mitemid)
            {
                AjouteDebug("DeleteOrderAll2 big problem!");
                return "error: big problem!";
            }

            AjouteDebug("DeleteOrderAll2 id=" + mi.compteur + " count=" + mil.Count);
            if ((mil != null) && (mil.Count > 0))
            {
                bool mustbreak = false;


                // Each other dirType 0 item on that level is removed through deleteMediaTVT1 and
                // TVTMediasDatabase2DeleteSQL. mustbreak is passed as false only for the first
                // such call and as true afterwards.
                for (int k = 0; k < mil.Count; k++)
                {
                    if (mil[k].dirType == 0)
                    {
                        if (mil[k].compteur != mi.compteur)
                        {

                            AjouteDebug("DeleteOrderAll2 delete database id=" + mil[k].compteur + " name=" + mil[k].name);
                            deleteMediaTVT1(v, mil[k].compteur, 5, true, mustbreak, false);
                            mustbreak = true;
                            v.myTVTHelper.TVT.tvtEVW.TVTMediasDatabase2DeleteSQL(0, 3, mil[k].compteur);
                        }

                    }

                }

                // After the sub databases, the media links of the masterDb itself are removed.
                v.myTVTHelper.TVT.tvtEVW.TVTMediasDatabaseDeleteSQL(0, 3, masterDBId);


                // we must clean the database by deleting all entries
                myXML res = new myXML();
                // The masterDb file is emptied in the same way as the plain-table branch above.
                res = res.loadMyXML(name);
                if ((res != null) && (res.fields != null) && (res.fields.Count >= 2) && (res.fields[0].records != null))
                {
                    if (res.fields[0].records.Count > 0)
                    {
                        for (int j = 0; j < res.fields.Count; j++)
                        {

                            res.fields[j].records = new List<myRecord>();

                        }
                        res.saveMyXML(name);
                    }
                }


                    // Types 16 and 18 with a parameter are rebuilt from the now empty table, using
                    // masterDBId.
                    if (res != null)
                    {
                        if (res.specialType == 16)
                        {
                            if (res.specialTypeParameter != "")
                            {
                                createZenbetecVitrine(v, res, masterDBId);
                            }
                        }
                        if (res.specialType == 18)
                        {
                            if (res.specialTypeParameter != "")
                            {
                                createZenbetecPied(v, res, masterDBId);
                            }
                        }
                    }


            }




            // "OK" is also returned when the level held no items. In that case only the temp
            // folder was removed.
            return "OK";

        }



        /// <summary>
        /// change the order of the records of a database
        /// </summary>
        /// <param name="v"></param>
        private string changeOrderFromTable3(myViewBag v, string name, string origName,  EmployeeOrderList edl)
        {
            // Returns the file's last write time, "updatedOrders", or "" on failure.
            string val1 = "";
            try
            {
                myXML res = new myXML();
                res = res.loadMyXML( name);

                // Same load guard as the delete methods: at least two columns and one row.
                if ((res == null) || (res.fields == null) || (res.fields.Count < 2) || (res.fields[0].records == null) || (res.fields[0].records.Count == 0))
                {
                    return "";
                }
                // The request must list exactly one entry per row. Example: 5 rows and 4 entries
                // returns "" and logs the whole XML.
                if (edl.employeeOrders.Count != res.fields[0].records.Count)
                {
                    AjouteDebug("changeOrderFromTable3 name=" + name + " not same count! in xml=" + res.fields[0].records.Count + " in edl="+ edl.employeeOrders.Count );
                    AjouteDebug("changeOrderFromTable3 xml=" + (res.ToString()));
                    return "";
                }

                // Rows are not moved in the lists. Only each matching row's first tvtorder cell is
                // rewritten as text. Ids that match no row are skipped silently.
                for (int k = 0; k < edl.employeeOrders.Count; k++)
                {
                    int id = edl.employeeOrders[k].id;

                    for (int i = 0; i < res.fields[0].records.Count; i++)
                    {
                        int val = 0;
                        try
                        {
                            val = int.Parse(res.fields[0].records[i].val);
                        }
                        catch (Exception)
                        {
                        }
                        if (id == val)
                        {
                            for (int j = 0; j < res.fields.Count; j++)
                            {
                                if (res.fields[j].name == "tvtorder")
                                {
                                    res.fields[j].records[i].val = edl.employeeOrders[k].tvtorder .ToString();


                                    break;
                                }


                            }
                            break;

                        }

                    }

                }
                // The table is saved once, after all order values are written.
                creeTousDirectory(name);


                bool mustsave = true;
                 

 
                // check if we did touch a mixage
                if ((res.specialType == 16) || (res.specialType == 18))
                {

                        // For special types 16 and 18, the table is saved and reloaded before the
                        // rebuild, so the rebuild reads the file's contents. mustsave then
                        // prevents a second save.
                        if (res.specialTypeParameter != "")
                    {
                        AjouteDebug("changeOrderFromTable3 cas reglette");

                        string def2 = mediasDir + "\\misc\\";
                        string dbtrimmedname = name.Substring(def2.Length);
                        int databaseID = getIDFromName(v, dbtrimmedname);
                        AjouteDebug("changeOrderFromTable3 cas reglette name=" + name + " databaseID=" + databaseID);
                        if (databaseID != 0)
                        {
                            // Both save paths pass true as the second argument, and the plain save
                            // below does the same.
                            res.saveMyXML(name, true);
                            res = res.loadMyXML(name);

                            if (res.specialType == 16)
                            {
                                createZenbetecVitrine(v, res, databaseID);

                            }
                            if (res.specialType == 18)
                            {
                                createZenbetecPied(v, res, databaseID);
                            }

                            mustsave = false;
                        }
                    }
                }


                if (mustsave)
                {
                    res.saveMyXML(name,true);
                }
                // Logged with the row count whether or not the save reported an error.
                saveLogForMDB(v, res, name, origName, "changeOrderFromTable3 count=" + res.fields[0].records.Count, v.tvtUser);
                if (res.error != "") { AjouteDebug("!!!! saveMyXMLP201 for name=" + name + " Error=" + res.error); }

                {
                    FileInfo fi1 = new FileInfo(name);


                    CultureInfo culture = new CultureInfo("fr-FR");

                    // Same timestamp format as deleteDatasFromTable3.
                    val1 = fi1.LastWriteTime.ToString("dd/MM/yyyy HH:mm:ss", culture);

                    // When the request allows it and res.updatedOrders is true, "updatedOrders"
                    // replaces the timestamp.
                    if (edl.serverCanUpdateOrder)
                    {
                        if (res.updatedOrders) val1 = "updatedOrders";
                    }

                }
            }
            catch (Exception exc)
            {
                // An exception leaves val1 as "", or as the timestamp if it was already set.
                AjouteDebug("changeOrderFromTable3 Exception=" + exc.Message);
            }
            return val1;
        }



    }
}
