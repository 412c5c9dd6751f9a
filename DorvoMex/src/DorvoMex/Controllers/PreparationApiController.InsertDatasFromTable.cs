/*
 * Appends rows submitted by a client to an XML table file, then saves it and pushes the change on
 * to related data. insertDatasFromTable3 loads the table with myXML and checks the user's access
 * bits. It gives each submitted row the next free id, then copies each submitted column into the
 * table column one position to its right, with rules set by column type and name. Media referenced
 * by a row are linked to the table's database id through createTVTMediasDatabasesSQL. After
 * saving, it updates the masterDb.xml in the same folder (for ordinary tables) or broadcasts
 * counters and builds thumbnails (for masterDb itself), then writes an edit log. getDateMedia and
 * norvanixUpdateRDJBis are helpers for that path; norvanixUpdateCheckout writes checkout job files
 * for given record ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Http;
using System.Dynamic;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Net.Mail;
using System.Net.Http;
using DorvoMex.Models;
using QuaviZo.sources;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Web.Configuration;
using System.Net.Http.Headers;
using ICSharpCode.SharpZipLib.Zip;


namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Turns a TVTCloud media URL into a path under mediasDir and returns "MediaLastModified:"
        /// followed by the file's UTC last-write time, formatted dd/MM/yyyy HH:mm:ss with fr-FR
        /// culture. If the file is missing or any step throws, it returns an empty string. The v
        /// parameter is not read here.
        /// </summary>
        private string getDateMedia(myViewBag v, string val)
        {
            try
            {
                AjouteDebug("getDateMedia val=" + val);

                // Example: "TVTCloud:/medias/a/b%20c.jpg" becomes mediasDir + "\a\b c.jpg". Only
                // the two capitalisations of the prefix and the "%20" escape are rewritten; any
                // other URL escape stays as it is.
                val = val.Replace("TVTCloud:/medias/", "");
                val = val.Replace("TVTCloud:/Medias/", "");
                val = val.Replace('/', '\\');
                val = val.Replace("%20", " ");
                val = mediasDir + "\\" + val;
                AjouteDebug("getDateMedia val1=" + val);
                string dst = "";
                // The inner catch keeps dst empty when a file-system error occurs, so the caller
                // gets "" instead of a partial stamp.
                try
                {
                    if (File.Exists(val))
                    {
                        FileInfo fi = new FileInfo(val);
                        DateTime dd = fi.LastWriteTimeUtc;
                        CultureInfo ci = new CultureInfo("fr-FR");
                        // Uses the UTC write time, unlike insertDatasFromTable3, which stamps
                        // databaseLastModified with local time.
                        dst = "MediaLastModified:" + dd.ToString("dd/MM/yyyy HH:mm:ss", ci);
                        AjouteDebug("getDateMedia fichiuer existe dst=" + dst);
                    }
                }
                catch
                {

                }
                return dst;
            }
            catch (Exception e)
            {
                AjouteDebug("getDateMedia Exception=" + e.Message);

            }
            return "";
        }

        // put datas from datatable, 2020-06-12
        private EmployeeList insertDatasFromTable3(string name, EmployeeList el, string origName, int databaseID = 0)
        {

            // Returns the updated list on success. It returns null when the view bag is missing,
            // the user is a reader, the table cannot be loaded, a masterDb insert has no row with
            // an empty first field, or any row throws. When a row throws, nothing is saved.
            AjouteDebug("insertDatasFromTable3 mustValidate=" + el.mustValidate);
            CultureInfo ci = new CultureInfo("fr-FR");

            // idn is the table's database id found from the file name. It is looked up lazily on
            // first need and then reused for every later row; it is separate from databaseID,
            // which the caller can pass in.
            int idn = 0;
            AjouteDebug("insertDatasFromTable3 name= " + name + " mediasDir=" + mediasDir);
            myViewBag v = getViewBag(true);
            if (v == null)
            {
                AjouteDebug("insertDatasFromTable3 myViewBag is null!");
                return null;
            }
            // The low nibble of webAccessval1 is the access kind: 4 and 5 are refused as readers,
            // and 3 changes how the validate column is handled. Example: 0x205 gives 5 and is
            // rejected, while 0x203 gives 3 and passes.
            int maskAccess1 = v.tvtUser.webAccessval1 & 0xF;
            if (maskAccess1 == 4 || maskAccess1 == 5)
            {
                AjouteDebug("insertDatasFromTable3 from user=" + v.userEmail + " who is a reader!!!");
                return null;
            }
            // Bits 8 to 11 give an edit level from 0 to 15. Example: 0x203 & 0xF00 = 0x200, and
            // divided by 256 this gives 2. A non-zero level makes the tvtby column hold a consent
            // blob instead of a plain name.
            int editReadOnlyAccess = (v.tvtUser.webAccessval1 & 0xF00) / 256;
            if (databaseID == 0)
            {
                string s3 = mediasDir + "\\misc\\";
                AjouteDebug("insertDatasFromTable3 dbName=" + s3);

                // Assumes name starts with mediasDir + "\misc\"; the rest of the path is the
                // relative name used to look up the id. A shorter or unrelated path makes
                // Substring throw, and nothing catches it here.
                string ms = name.Substring(s3.Length);
                databaseID = getIDFromName(v, ms);
                AjouteDebug("insertDatasFromTable3 for " + ms + " found databaseId=" + databaseID);

            }

            myXML resXML = new myXML();
            resXML = resXML.loadMyXML(name);
            // A table needs at least the id column plus one data column; fields[0] holds the
            // record ids.
            if (resXML == null || resXML.fields == null || resXML.fields.Count < 2)
            {
                AjouteDebug("insertDatasFromTable1 return false!");
                return null;
            }
            // An empty submission returns the list unchanged, without saving or logging.
            if (el.employees == null || el.employees.Count == 0)
                return el;

            int myIndex = 0;
            int tmpOrderf = -1;
            int tmpDef = 0;
            // Finds the column named tvtorder so new rows can get the next order number; -1 means
            // the table has no such column.
            for (int j = 0; j < resXML.fields.Count; j++)
            {
                if (resXML.fields[j].name == "tvtorder")
                {
                    tmpOrderf = j;
                    break;
                }
            }
            // In append mode, myIndex becomes the largest id in column 0 and tmpDef the largest
            // tvtorder value; values that do not parse count as 0. Example: ids "3", "7", "x" give
            // myIndex 7, so the first new row gets id 8.
            if (!el.replaceMode)
            {
                for (int j = 0; j < resXML.fields[0].records.Count; j++)
                {
                    int tval = 0;
                    try
                    {
                        tval = Int32.Parse(resXML.fields[0].records[j].val);
                    }
                    catch
                    {
                    }
                    if (myIndex < tval)
                        myIndex = tval;
                    if (tmpOrderf != -1)
                    {
                        tval = 0;
                        try
                        {
                            tval = Int32.Parse(resXML.fields[tmpOrderf].records[j].val);
                        }
                        catch
                        {
                        }
                        if (tmpDef < tval)
                            tmpDef = tval;

                    }
                }
            }
            else
            {
                AjouteDebug("insertDatasFromTable3 replaceMode=true!");
                // Replace mode empties every column, so ids and order values start again from 1 (a
                // masterDb may still raise the id from var1).
                if (resXML.fields[0].records.Count > 0)
                {
                    // clear all
                    for (int j = 0; j < resXML.fields.Count; j++)
                    {
                        resXML.fields[j].records = new List<myRecord>();
                    }
                }
            }
            myIndex++;
            tmpDef++;

            bool isMaster = false;
            string tmpK = Path.GetFileNameWithoutExtension(name);
            // masterDb is matched on the file name alone, ignoring case; this decides most of the
            // special handling below.
            if (string.Compare(tmpK, "masterDb", StringComparison.OrdinalIgnoreCase) == 0  )
            {
                isMaster = true;

                // A masterDb insert goes ahead only if at least one submitted row has an empty
                // first field. If every row has a value there, it returns null without saving.
                bool has2Empty = true;
                for (int jj = 0; jj < el.employees.Count; jj++)
                {
                    if (el.employees[jj].fields[0].val == "")
                    {
                        AjouteDebug("insertDatasFromTable3 masterDB must save record!");
                        has2Empty = false;
                    }
                }
                if (has2Empty)
                    return null;
                int idOld = 0;
                // var1 of masterDb keeps the next id to hand out, so ids of deleted records are
                // not reused. Example: the highest id present is 4, so myIndex is 5; var1 is "9",
                // so the new row gets id 9.
                try
                {
                    idOld = Int32.Parse(resXML.var1);
                }
                catch
                {
                }
                if (idOld > myIndex)
                {
                    myIndex = idOld;
                }
            }
            string firstName = "";
            // dstIndex keeps the first id assigned in this call; it is later passed in the
            // masterDb counter broadcast.
            int dstIndex = myIndex;
            bool mustUpdatePL = false;
            List<int> dstIndexes = new List<int>();
            for (int j = 0; j < el.employees.Count; j++)
            {
                bool mustManageLargePDFChoice = false;
                // The new id is written back into the submitted row, so the caller learns which id
                // each row received.
                el.employees[j].EmpId = myIndex.ToString();
                dstIndexes.Add(myIndex);
                try
                {
                    int outDtVisaVariableIndex = -1;
                    int outDtVisaValueIndex = -1;
                    myRecord f = new myRecord();
                    f.val = myIndex.ToString();
                    resXML.fields[0].records.Add(f);
                    // Submitted column i goes to table column i+1, because table column 0 is the
                    // id. dl is limited so idx never passes the last table column. Example: 6
                    // table columns and 8 submitted values give dl = 5, and the last 3 values are
                    // dropped.
                    int dl = el.employees[j].fields.Count;
                    if (resXML.fields.Count <= dl)
                        dl = resXML.fields.Count - 1;
                    int i = 0;
                    int idx = 1;
                    // ext is reset once per row, not per column. A later column (such as tvtparam1
                    // in the PDF check) therefore sees the extension of the last media column
                    // handled before it in the same row.
                    string ext = "";
                    for (i = 0; i < dl; i++)
                    {
                        f = new myRecord();
                        switch (resXML.fields[idx].type)
                        {
                            case "media":
                                {
                                    // A media cell holds its main value; any extra values in vals
                                    // are appended after semicolons, and each extra value is
                                    // linked to this table's database id.
                                    AjouteDebug("insertDatasFromTable j=" + i + " media=" + el.employees[j].fields[i].val);

                                    f.val = el.employees[j].fields[i].val;
                                    int ix = f.val.LastIndexOf('.');
                                    if (ix != -1)
                                    {
                                        ext = f.val.Substring(ix);
                                    }
                                    testeSiSousPlaylistEtDoitFaireThumbnails(v, f.val);
                                    if (el.employees[j].fields[i].vals != null && el.employees[j].fields[i].vals.Count > 0 && el.employees[j].fields[i].val != "")
                                    {
                                        AjouteDebug("insertDatasFromTable vals");
                                        for (int jt = 0; jt < el.employees[j].fields[i].vals.Count; jt++)
                                        {

                                            // Each extra media URL is normalised like getDateMedia
                                            // does (prefix removed, slashes turned into
                                            // backslashes, %20 turned into a space), so
                                            // getIDFromName can resolve it. The link is made only
                                            // when both ids are non-zero.
                                            string vtmp = el.employees[j].fields[i].vals[jt];
                                            testeSiSousPlaylistEtDoitFaireThumbnails(v, vtmp);
                                            f.val = f.val + ";" + vtmp;
                                            vtmp = vtmp.Replace("TVTCloud:/medias/", "");
                                            vtmp = vtmp.Replace("TVTCloud:/Medias/", "");
                                            vtmp = vtmp.Replace('/', '\\');
                                            vtmp = vtmp.Replace("%20", " ");

                                            int idum = getIDFromName(v, vtmp);
                                            if (idn == 0)
                                            {
                                                string s3 = mediasDir + "\\misc\\";
                                                s3 = name.Substring(s3.Length);
                                                idn = getIDFromName(v, s3);
                                                AjouteDebug(s3 + " found databaseId=" + idn);
                                            }
                                            AjouteDebug("insertDatasFromTable3 multi val=" + vtmp + " idn=" + idum + " databaseID2=" + idn);

                                            if (idn != 0 && idum != 0)
                                            {
                                                v.myTVTHelper.TVT.tvtEVW.createTVTMediasDatabasesSQL(idum, idn, false);
                                            }
                                        }

                                        AjouteDebug("insertDatasFromTable after val=" + f.val);
                                    }
                                    break;
                                }
                            case "decimal":
                                {
                                    // Decimal values are rewritten in the submitted row as well,
                                    // so the caller sees the converted text.
                                    el.employees[j].fields[i].val = convertToDecimal(el.employees[j].fields[i].val);
                                    f.val = el.employees[j].fields[i].val;
                                    break;
                                }
                            case "rtf":
                                {
                                    // For rtf cells, "<br>" tags are dropped and the &#39; entity
                                    // is turned back into an apostrophe, in both the stored and
                                    // the returned value.
                                    el.employees[j].fields[i].val = el.employees[j].fields[i].val.Replace("<br>", "");
                                    el.employees[j].fields[i].val = el.employees[j].fields[i].val.Replace("&#39;", "'");
                                    f.val = el.employees[j].fields[i].val;
                                    break;
                                }
                            default:
                                {
                                    f.val = el.employees[j].fields[i].val;
                                    break;
                                }


                        }

                        // For ordinary tables, tvtparam1 holds base64 UTF-8 text. Each
                        // <addMediaObjectbase64> element inside it wraps another base64 object,
                        // and every TVTCloud mediaURL found there is linked to this table with the
                        // flag set to true. Decode errors are logged and the row goes on.
                        if (resXML.fields[idx].name == "tvtparam1" && !isMaster)
                        {
                            // add data for attributes in keywords if any
                            try
                            {
                                string d = el.employees[j].fields[i].val;
                                if (d != "")
                                {
                                    byte[] asBytes = Convert.FromBase64String(d);
                                    string dataStr = Encoding.UTF8.GetString(asBytes);

                                    string stmp2 = dataStr;
                                    if (dataStr.Contains("<addMediaObjectbase64>"))
                                    {
                                        // got a list
                                        string media = "";
                                        while (dataStr.Contains("<addMediaObjectbase64>"))
                                        {
                                            // 22 is the length of "<addMediaObjectbase64>", so the
                                            // cut starts just after the opening tag. The remainder
                                            // keeps the closing tag, and the next IndexOf moves on
                                            // to the next opening tag.
                                            int pos = dataStr.IndexOf("<addMediaObjectbase64>");
                                            if (pos != -1)
                                            {
                                                media += dataStr.Substring(0, pos + 22);
                                                dataStr = dataStr.Substring(pos + 22);
                                                pos = dataStr.IndexOf("</addMediaObjectbase64>");
                                                if (pos != -1)
                                                {
                                                    string sval = dataStr.Substring(0, pos);
                                                    dataStr = dataStr.Substring(pos);
                                                    byte[] btmp = Convert.FromBase64String(sval);
                                                    string stmp = Encoding.UTF8.GetString(btmp);
                                                    string sval2 = "<mediaURL>TVTCloud:";
                                                    if (stmp.Contains(sval2))
                                                    {
                                                        pos = stmp.IndexOf(sval2);
                                                        if (pos != -1)
                                                        {
                                                            int posend = stmp.IndexOf("</mediaURL>");
                                                            // 10 is the length of "<mediaURL>", so tval is the
                                                            // URL from "TVTCloud:" up to the closing tag.
                                                            string tval = stmp.Substring(pos + 10, posend - pos - 10);
                                                            string val = tval;

                                                            val = val.Replace("TVTCloud:/medias/", "");
                                                            val = val.Replace("TVTCloud:/Medias/", "");
                                                            val = val.Replace('/', '\\');
                                                            val = val.Replace("%20", " ");

                                                            AjouteDebug("insertDatasFromTable3 before createTVTMediasDatabasesSQL val=" + val);
                                                            int idn2 = getIDFromName(v, val);
                                                            AjouteDebug("insertDatasFromTable3 media:" + val + " idn=" + idn2 + " in " + name);

                                                            if (idn == 0)
                                                            {
                                                                string s3 = mediasDir + "\\misc\\";
                                                                s3 = name.Substring(s3.Length);
                                                                idn = getIDFromName(v, s3);
                                                                AjouteDebug(s3 + " found databaseId=" + idn);
                                                            }
                                                            if (idn2 != 0 && idn != 0)
                                                            {

                                                                v.myTVTHelper.TVT.tvtEVW.createTVTMediasDatabasesSQL(idn2, idn, true);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        } // while !=-1
                                    }

                                }
                            }
                            catch (Exception e)
                            {
                                AjouteDebug("insertDatasFromTable3 exception22= " + e.Message);
                            }


                        }
                        else
                        {
                            // For masterDb rows with more than 9 mapped columns, a non-empty
                            // tvtparam1 together with a .pdf extension from an earlier media
                            // column in this row triggers the record check after the row is built.
                            if (resXML.fields[idx].name == "tvtparam1" & isMaster && dl > 9)
                            {
                                AjouteDebug("insertDatasFromTable3 ext=" + ext);
                                if (ext == ".pdf" && f.val != "")
                                {
                                    mustManageLargePDFChoice = true;
                                }
                            }
                        }
                        if (resXML.fields[idx].name == "tvtlast")
                        {
                            // tvtlast always gets the server's local time, whatever the client
                            // sent, and the value is echoed back in the returned row.
                            f.val = DateTime.Now.ToString("dd/MM/yyyy HH:mm", ci);
                            el.employees[j].fields[i].val = f.val;
                        }

                        if (resXML.fields[idx].name == "tvtby")
                        {
                            // tvtby is set to the current user. Its table column and submitted
                            // index are remembered so a later validate column in the same row can
                            // overwrite it; this works only if tvtby comes before validate.
                            f.val = v.tvtUser.Name;
                            el.employees[j].fields[i].val = f.val;
                            // save flag for later on !!!!
                            outDtVisaVariableIndex = idx;
                            outDtVisaValueIndex = i;
                            if (editReadOnlyAccess != 0)
                            {
                                // With a non-zero edit level, tvtby becomes a data URL holding a
                                // base64 serialised recordValidation with the consent fields
                                // (name, email, time) and the level.
                                recordValidation rv = new recordValidation();
                                rv.tvtbyLevel = editReadOnlyAccess;
                                rv.mustValidateNewRecord = 0;
                                rv.tvtConsentby = v.tvtUser.Name;
                                rv.tvtConsentbyEmail = v.tvtUser.email;
                                rv.tvtConsentbyDate = DateTime.Now.ToString("dd/MM/yyyy HH:mm", ci);
                                byte[] itemAsBytes = System.Text.Encoding.UTF8.GetBytes(SerializeObject(rv));
                                string tableau = System.Convert.ToBase64String(itemAsBytes);
                                f.val = "data:application/xml;base64," + tableau;
                                el.employees[j].fields[i].val = "data:application/xml;base64," + tableau;
                            }
                        }
                        if (resXML.fields[idx].name == "validate")
                        {
                            // Users with access kind 3 cannot set validate; it is cleared. On
                            // masterDb, if tvtby came earlier in this row, its cell is replaced by
                            // a recordValidation with the tvtby fields filled in. The last record
                            // of that column is this row's cell, because it was added when tvtby
                            // was handled.
                            if (maskAccess1 == 3)
                            {
                                f.val = "";
                                el.employees[j].fields[i].val = "";
                                if (string.Compare(tmpK, "masterDb", StringComparison.OrdinalIgnoreCase) == 0 && outDtVisaVariableIndex != -1 && outDtVisaValueIndex != -1)
                                {
                                    recordValidation rv = new recordValidation();
                                    rv.tvtbyLevel = editReadOnlyAccess;
                                    rv.mustValidateNewRecord = 0;
                                    rv.tvtby = v.tvtUser.Name;
                                    rv.tvtbyEmail = v.tvtUser.email;
                                    rv.tvtbyDate = DateTime.Now.ToString("dd/MM/yyyy HH:mm", ci);
                                    byte[] itemAsBytes = System.Text.Encoding.UTF8.GetBytes(SerializeObject(rv));
                                    string tableau = System.Convert.ToBase64String(itemAsBytes);
                                    string tableauc = "data:application/xml;base64," + tableau;
                                    if (outDtVisaVariableIndex != -1 && outDtVisaValueIndex != -1)
                                    {
                                        resXML.fields[outDtVisaVariableIndex].records[resXML.fields[outDtVisaVariableIndex].records.Count - 1].val = tableauc;
                                        el.employees[j].fields[outDtVisaValueIndex].val = tableauc;
                                    }
                                }
                            }
                            else
                            {
                                if (string.Compare(tmpK, "masterDb", StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    // On masterDb, a validate value of exactly "true" from other
                                    // users marks that location counters need an update after
                                    // saving.
                                    if (f.val == "true")
                                    {
                                        mustUpdatePL = true;
                                    }
                                }
                            }

                        }
                        if (resXML.fields[idx].name == "tvtorder" && !isMaster)
                        {
                            // An empty tvtorder on ordinary tables gets the next order number, and
                            // tmpDef goes up by one. Example: highest order 4, so two rows without
                            // order get 5 and 6.
                            if (f.val == "")
                            {
                                AjouteDebug("insertDatasFromTable3 order not set!! orderf=" + tmpOrderf);
                                if (tmpOrderf != -1)
                                {
                                    f.val = tmpDef.ToString();
                                    tmpDef++;
                                }
                            }
                        }
                        // The first Titre/titre/Nom/nom value seen in this call names the edit log
                        // entry; later rows do not change it.
                        if (firstName == "")
                        {
                            if (resXML.fields[idx].name == "Titre" || resXML.fields[idx].name == "titre" || resXML.fields[idx].name == "Nom" || resXML.fields[idx].name == "nom")
                            {
                                firstName = f.val;
                            }
                        }
                        // A numeric field id marks the cell as pointing at a media item. It is
                        // stored on the record and linked to this table. Ids that do not parse, or
                        // that are zero, are ignored.
                        if (el.employees[j].fields[i].id != "")
                        {
                            int fid = 0;
                            try
                            {
                                fid = Int32.Parse(el.employees[j].fields[i].id);
                            }
                            catch
                            {
                            }
                            AjouteDebug("insertDatasFromTable3 fid=" + fid + " databaseID2=" + idn + " name=" + name);
                            if (fid != 0)
                            {
                                f.id = fid;
                                if (idn == 0)
                                {
                                    string s3 = mediasDir + "\\misc\\";
                                    s3 = name.Substring(s3.Length);
                                    idn = getIDFromName(v, s3);
                                    AjouteDebug(s3 + " found databaseId=" + idn);
                                }
                                AjouteDebug("insertDatasFromTable3 fid=" + fid + " databaseID2=" + idn);
                                if (idn != 0)
                                {
                                    v.myTVTHelper.TVT.tvtEVW.createTVTMediasDatabasesSQL(fid, idn, false);
                                }

                                // For masterDb rows whose submitted column 4 is empty, the media
                                // item's condSEI and, if chercherPropertyParent allows it,
                                // "stats:1" are copied into submitted column 4 and table column 5.
                                // The media date goes into table column 3 if that column is empty.
                                // Each write goes to the last record of those columns.
                                if (isMaster && el.employees[j].fields[4].val == "")
                                {
                                    MediaItems mi2 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, fid);
                                    if (mi2 != null)
                                    {
                                        if (mi2.dirType == 0 && mi2.type == 1)
                                        {
                                            // Only items with dirType 0 and type 1 are enriched.
                                            // cnt is read before any append, so when this column
                                            // comes before table column 5, cnt-1 points at the
                                            // last existing record there.
                                            int cnt = resXML.fields[5].records.Count;
                                            if (mi2.condSEI != "")
                                            {
                                                el.employees[j].fields[4].val = mi2.condSEI;
                                                resXML.fields[5].records[cnt - 1].val = mi2.condSEI;
                                            }
                                            bool mustStats = chercherPropertyParent(v, 1, mi2.level);
                                            if (mustStats)
                                            {
                                                if (el.employees[j].fields[4].val != "")
                                                    el.employees[j].fields[4].val += ",";
                                                el.employees[j].fields[4].val += "stats:1";
                                                resXML.fields[5].records[cnt - 1].val = el.employees[j].fields[4].val;
                                            }
                                            if (isMaster && resXML.fields[3].records[cnt - 1].val == "")
                                            {
                                                string str = getDateMedia(v, el.employees[j].fields[i].val);
                                                resXML.fields[3].records[cnt - 1].val = str;
                                            }
                                        }
                                    }
                                    else
                                    {

                                    }

                                }
                            }

                        }

                        // The cell is added even when no case changed it, which keeps every column
                        // the same length as the id column.
                        resXML.fields[idx].records.Add(f);

                        idx++;
                    }
                    // If the row had fewer values than the table has columns, the rest are padded
                    // with empty records so all columns keep the same row count.
                    if (idx < resXML.fields.Count)
                    {
                        for (i = idx; i < resXML.fields.Count; i++)
                        {
                            f = new myRecord();
                            f.val = "";
                            resXML.fields[i].records.Add(f);
                        }
                    }
                    if (mustManageLargePDFChoice)
                    {
                        string errm = "";
                        // The check runs on the row just added (the last index of the id column).
                        // Messages are only logged; the row is kept either way.
                        verifieSiRecordValide(v, resXML, resXML.fields[0].records.Count - 1, ref errm);
                        if (errm != "")
                        {
                            AjouteDebug("verifieSiRecordValide2 name=" + name + "\r\n" + errm);
                        }
                    }

                }
                catch (Exception e)
                {
                    // Any exception while building a row aborts the whole call before saving, so
                    // rows added to resXML earlier are never written.
                    AjouteDebug("insertDatasFromTable1 Exception=" + e.Message);
                    return null;
                }
                myIndex++;
            }
            if (string.Compare(tmpK, "masterDb", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // masterDb records the next free id (one past the last assigned) in var1; the
                // block just above uses it to raise the next insert's starting id.
                resXML.var1 = myIndex.ToString();
                // Special types 16 and 18 with a non-empty parameter rebuild derived content for
                // the database after the insert.
                if (resXML.specialType == 16 && resXML.specialTypeParameter != "")
                {
                    createZenbetecVitrine(v, resXML, databaseID);
                }
                if (resXML.specialType == 18 && resXML.specialTypeParameter != "")
                {
                    createZenbetecPied(v, resXML, databaseID);
                }
            }

            // Makes sure the folders in the path exist before the file is written.
            creeTousDirectory(name);


            resXML.saveMyXML(name, false, false);
            AjouteDebug("!!!! saveMyXML for name=" + name + " Error=" + resXML.error);
            // saveMyXML reports failure through resXML.error instead of throwing, so the error is
            // logged but the update goes on.
            saveLogForMDB(v, resXML, name, origName, "insertDatasFromTable3 count=" + resXML.fields[0].records.Count + " idMax=" + resXML.var1, v.tvtUser, "");
            if (resXML.error != "")
            {
                AjouteDebug("!!!! saveMyXMLP23 for name=" + name + " Error=" + resXML.error);
            }
            if (el != null && el.employees != null && el.employees.Count > 0)
            {
                // The file's local write time is returned in the first row, so the client can tell
                // its copy is current.
                FileInfo fi = new FileInfo(name);
                el.employees[0].databaseLastModified = fi.LastWriteTime.ToString("dd/MM/yyyy HH:mm:ss", ci);
                el.employees[0].mdbLast = el.employees[0].databaseLastModified;
            }
            // update bis
            if (string.Compare(tmpK, "TVRDJ", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // A TVRDJ table can have a sibling file named with "bis" before .xml, which holds
                // totals recomputed from the saved rows.
                string bisName = name.Replace(".xml", "bis.xml");
                if (File.Exists(bisName))
                {
                    norvanixUpdateRDJBis(v, resXML, bisName);
                }
            }
            if (string.Compare(tmpK, "masterDb", StringComparison.OrdinalIgnoreCase) != 0)
            {
                // Ordinary tables copy the change into masterDb.xml in the same folder, unless the
                // list is in ePLVMode or there is no master file.
                if (!el.ePLVMode)
                {
                    // save changes to MDB
                    string mName = Path.GetDirectoryName(name) + "\\masterDb.xml";
                    if (File.Exists(mName))
                    {
                        // With the simple-update flag, the master is refreshed from the table by
                        // name; otherwise the new rows are inserted into the master and the master
                        // record id is returned to the client.
                        if ((resXML.flag1 & (int)QuaviZo.Helper.Flags.DATABASE_ONLY_SIMPLE_UPDATE) != 0)
                        {
                            updateDatasFromTableMDBSimple(v, mName, origName, tmpK + ".xml");
                        }
                        else
                        {
                            AjouteDebug("insertDatasFromTable3 P2 mustValidate=" + el.mustValidate);
                            int mdbIdB = insertDatasFromTableMDB(v, mName, resXML, name, el.employees.Count, el.mustValidate, el.mustCheck);
                            if (el != null && el.employees != null && el.employees.Count > 0)
                            {
                                AjouteDebug("insertDatasFromTable3 P3 mdbId=" + mdbIdB);
                                FileInfo fi = new FileInfo(name);
                                el.employees[0].mdbLast = fi.LastWriteTime.ToString("dd/MM/yyyy HH:mm:ss", ci);
                                el.employees[0].mdbId = mdbIdB.ToString();
                            }

                        }
                    }
                }

            }
            else
            {
                // for MasterDatabase, update PL cache for all locations
                if (databaseID != 0)
                {
                    int idLastMadified = 0;
                    try
                    {
                        // var5 is parsed as the last-modified id; if it does not parse, 0 is used.
                        idLastMadified = Int32.Parse(resXML.var5);
                    }
                    catch
                    {
                    }
                    // The broadcast runs only when a row set validate to "true", and it starts
                    // from the first new id of this call.
                    if (mustUpdatePL)
                        sendCommandEveryWhereMasterDbUpdateCounters(v, databaseID, idLastMadified, dstIndex);
                }
                makeThumbnailsForMasterDb(v, resXML, name);
            }
            if (el.mustValidate)
            {
                el.mustValidateNewRecord = 0;

            }

            try
            {
                // The edit log (type 15) names the table and the first title/name value. Logging
                // errors are only written to the debug log, so they never change the returned
                // result.
                int Compteur = v.tvtUser.Compteur;
                logs l = new logs();
                l.dt = DateTime.Now;
                if (databaseID != 0)
                    l.idElt = databaseID;
                l.idUser = Compteur;
                l.type = 15; // edit
                l.Param1 = origName + " record: " + firstName;
                AjouteDebug("insertDatasFromTable put log=" + l.Param1);
                v.myTVTHelper.TVT.tvtEVW.sauveLogs(l, Compteur);
            }
            catch (Exception e)
            {

                AjouteDebug("insertDatasFromTable Exception2=" + e.Message);
            }

            return el;
        }




        /// <summary>
        /// For each id in modifiedIds, scans column 0 for matching records and reads the device
        /// list in column 8. Each match with devices produces one CMD_CHECKOUT job file. Duplicate
        /// ids produce duplicate jobs, and the name parameter is not read here.
        /// </summary>
        private void norvanixUpdateCheckout(myViewBag v, myXML resXML, string name, string origName, List<int> modifiedIds)
        {
            try
            {
                AjouteDebug("norvanixUpdateCheckout origName=" + origName);
                if (modifiedIds != null && modifiedIds.Count > 0)
                {
                    for (int d = 0; d < modifiedIds.Count; d++)
                    {
                        int cnt;
                        string stmp = "";
                        for (cnt = 0; cnt < resXML.fields[0].records.Count; cnt++)
                        {
                            int rst = 0;
                            try
                            {
                                // Ids that do not parse count as 0, so a requested id of 0 also
                                // matches rows whose id is not a number.
                                rst = Int32.Parse(resXML.fields[0].records[cnt].val);
                            }
                            catch
                            {
                            }
                            if (rst == modifiedIds[d])
                            {
                                stmp = resXML.fields[8].records[cnt].val;
                                AjouteDebug("norvanixUpdateCheckout idt=" + rst + " devices=" + stmp);
                                if (stmp != null && stmp != "")
                                {
                                    AjouteDebug("norvanixUpdateCheckout to ids=" + stmp);
                                    // The job file name uses the last dash-separated group of a
                                    // new GUID (12 hex digits). The default GUID text always has
                                    // dashes, so the check on ig is always met.
                                    Guid G = Guid.NewGuid();
                                    string sg = G.ToString();
                                    int ig = sg.LastIndexOf('-');
                                    if (ig != -1)
                                    {
                                        sg = sg.Substring(ig + 1);
                                        string fname = TVToolsDir + "\\wsNew\\jobs\\com_" + sg + ".xml";
                                        AjouteDebug("norvanixUpdateCheckout to ids=" + stmp);
                                        creeTousDirectory(fname);
                                        GeneralParams gp = new GeneralParams();
                                        gp.com = (int)Servers.CommonCommand.CMD_CHECKOUT;
                                        gp.var1 = 0;
                                        gp.var2 = 0;
                                        gp.var3 = 3;
                                        // command1 carries the table's original name, command2 the
                                        // current ticks, command3 the device list, and command5
                                        // the local time in fr-FR format.
                                        gp.command1 = origName; // infosDesk
                                        gp.command2 = DateTime.Now.Ticks.ToString();
                                        gp.command3 = stmp;
                                        gp.command4 = "";

                                        CultureInfo ci = new CultureInfo("fr-FR");
                                        gp.command5 = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", ci);


                                        gp.write(fname);
                                    }
                                }
                                else
                                {
                                    AjouteDebug("norvanixUpdateCheckout no device for Id=" + rst);
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                AjouteDebug("norvanixUpdateCheckout Exception2=" + e.Message);

            }
        }


        /// <summary>
        /// Recounts rows in resXML and writes the totals into the first record of the bis file
        /// named by name. It returns without change if the bis file is empty or cannot be loaded;
        /// errors are only logged.
        /// </summary>
        private void norvanixUpdateRDJBis(myViewBag v, myXML resXML, string name)
        {
            try
            {
                myXML resXML2 = new myXML();
                resXML2 = resXML2.loadMyXML(name);
                if (resXML2 == null || resXML2.fields == null || resXML2.fields.Count < 2 || resXML2.fields[0].records == null || resXML2.fields[0].records.Count == 0)
                {
                    return;
                }

                int i;
                int totalSST = 0;
                int totalESEI = 0;
                // compte total indep
                for (i = 0; i < resXML.fields[0].records.Count; i++)
                {
                    if (resXML.fields[12].records[i].val == "True" || resXML.fields[12].records[i].val == "true")
                    {
                        if (resXML.fields[7].records[i].val == "True" || resXML.fields[7].records[i].val == "true")
                        {
                            totalESEI++;
                        }
                        if (resXML.fields[8].records[i].val == "True" || resXML.fields[8].records[i].val == "true")
                        {
                            totalSST++;
                        }
                    }

                }
                AjouteDebug("norvanixUpdateRDJBis SSTCount=" + totalSST + " ESEICount=" + totalESEI);
                // SST goes in bis column 4 and ESEI in column 5. Only row 0 of the bis file is
                // overwritten.
                resXML2.fields[4].records[0].val = totalSST.ToString();
                resXML2.fields[5].records[0].val = totalESEI.ToString();
                resXML2.saveMyXML(name, false, false);
            }
            catch (Exception e)
            {
                AjouteDebug("norvanixUpdateRDJBis Exception2=" + e.Message);

            }
        }
    }
}
