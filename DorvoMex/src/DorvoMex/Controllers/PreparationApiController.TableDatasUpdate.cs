/*
 * Writes a batch of edited rows from a request into an XML table file. It has two write modes: a
 * value goes straight into a cell's val, or, for a type-3 user without direct-write rights, it is
 * staged in mval with mfl set. Each request row is matched to a table row by the id in column 0,
 * and request field k is copied into column k+1, with per-type cleanup, media linking and
 * validation bookkeeping. When the table is the masterDb file, it also keeps validation records
 * and pushes each row to the table it names; for other tables it syncs a sibling masterDb.xml when
 * one exists. The file is saved once, then side jobs chosen by file name and flag bits run and a
 * log entry is written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web.Http;
using QuaviZo.sources;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Applies the edited rows in el to the table file name and saves it once after all rows.
        /// It returns false only when the table cannot be loaded, the user is a reader, a rights check
        /// fails, or an exception that the main try block logs and swallows stops it before the save.
        /// In those cases no row from the request is written to the table. It returns true once the
        /// table is saved, even when a later step throws.
        /// </summary>
        private bool updateDatasFromTable3(myViewBag v, string name, EmployeeList el, string origName, int databaseID = 0)
        {
            // titre holds the first nonempty value found in a column named Titre, titre, Nom or
            // nom and goes into the log entry written at the end. It is only filled in the branch
            // used when no master table was loaded.
            string titre = "";
            // saved turns true right after the file is written and is what the method returns, so
            // an exception in any later step still yields true.
            bool saved = false;
            // Everything up to the save and the side jobs shares this one try. An exception is
            // logged by the catch at the end, and the method then returns whatever saved holds at
            // that point.
            try
            {
                // mediaID caches the media id of this table file. It is computed on first need and
                // reused for every link made below. index keeps the position of the last matched
                // table row across request rows and is read again after the loop.
                int mediaID = 0, index = 0;
                // The custom date formats below use "/", which is replaced by the culture's date
                // separator, so fixing fr-FR keeps every stored timestamp in the form dd/MM/yyyy
                // HH:mm whatever the server culture is.
                CultureInfo culture = new CultureInfo("fr-FR");
                myXML xml = new myXML();
                xml = xml.loadMyXML(name);
                // The table needs an id column plus at least one data column and at least one
                // record; otherwise nothing is done and the request is refused. Column 0 holds the
                // record ids that request rows are matched against.
                if ((xml == null) || (xml.fields == null) || (xml.fields.Count < 2) ||
                    (xml.fields[0].records == null) || (xml.fields[0].records.Count == 0))
                {
                    return false;
                }
                // The file name without extension selects several modes. "masterDb"
                // (case-insensitive) switches on master-table handling, the same string is
                // compared with column 1 of the master table, and "TVRDJ" triggers a
                // companion-file update after saving.
                string doitDirectory = System.IO.Path.GetFileNameWithoutExtension(name);
                bool doitMasterDB = false, oldValidate = false, newValidate = false;
                if (String.Compare(doitDirectory, "masterDb", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    doitMasterDB = true;
                }
                // Both values come from webAccessval1: bits 8 to 11 give the validation level and
                // bits 0 to 3 the user type. For example, 0x234 gives level 2 and type 4, and such
                // a user is rejected just below.
                int userValidationLevel = (v.telrevexUser.webAccessval1 & 0xf00) / 0x100;
                int databaseUserType = v.telrevexUser.webAccessval1 & 0xf;
                // Types 4 and 5 are rejected before anything is changed, so such a request never
                // touches the file.
                if (databaseUserType == 4 || databaseUserType == 5)
                {
                    AjouteDebug("updateDatasFromTable3 from user=" + v.userEmail + " who is a reader!!!");
                    return false;
                }
                AjouteDebug("updateDatasFromTable3 databaseUserType=" + databaseUserType);
                myXML masterDBXML = null;
                // The master table is loaded only for type-3 users or users with a validation
                // level, and never when the edited file is itself the master table. If it stays
                // null, rows go through the second branch below, which handles validation from the
                // table's own columns.
                if ((databaseUserType == 3 || userValidationLevel != 0) && !doitMasterDB)
                {
                    AjouteDebug("updateDatasFromTable3 P1");
                    // Bit 256 of flag1 is the same bit tested as 0x100 during the per-row master
                    // sync. When it is set, no master lookup is done here and every row takes the
                    // second branch.
                    if ((xml.flag1 & 256) != 0)
                    {
                        AjouteDebug("updateDatasFromTable3 this database is not used in edition mode");
                    }
                    else
                    {
                        //regardons s'il existe un masterDb
                        string masterDBFile = System.IO.Path.GetDirectoryName(name) + "\\masterDb.xml";
                        // The master file is looked for in the same directory as the table. If it
                        // is absent or fails to load, masterDBXML stays null and the second branch
                        // is used.
                        if (System.IO.File.Exists(masterDBFile))
                        {
                            masterDBXML = new myXML();
                            masterDBXML = masterDBXML.loadMyXML(masterDBFile);
                            if (masterDBXML != null)
                            {
                                AjouteDebug("updateDatasFromTable3 masterDBXML loaded");
                            }
                        }
                    }
                }
                // idForObtarex keeps the first nonzero request id. It is used in the save log and
                // in the master counter command after saving.
                int idForObtarex = 0;
                // recordsUpdated lists the id of every table row matched, in request order and
                // with repeats if the request repeats an id. It is handed to the checkout step
                // after saving.
                List<int> recordsUpdated = new List<int>();
                for (int m = 0; m < el.employees.Count; m++)
                {
                    int id = 0;
                    try
                    {
                        // A missing or non-numeric EmpId leaves id at 0. Such a row then matches a
                        // table row whose id is 0 or not numeric, because a failed parse there
                        // also gives 0.
                        id = int.Parse(el.employees[m].EmpId);
                    }
                    catch { }
                    if ((idForObtarex == 0) && id != 0)
                    {
                        idForObtarex = id;
                    }
                    // nameDB and idDB are reset for each request row. In master mode they collect
                    // the target table name and record id that are used after this row has been
                    // processed.
                    string nameDB = "";
                    int idDB = 0;
                    bool databaseUserTypeSpecial = false;
                    // oldValidate and newValidate are reset per row, so after the loop they
                    // describe only the last matched row. The counter step after saving reads
                    // oldValidate.
                    oldValidate = false;
                    newValidate = false;
                    // This is a linear scan of column 0. The break at the end of a match stops at
                    // the first table row with this id, so a second table row with the same id is
                    // never updated.
                    for (int i = 0; i < xml.fields[0].records.Count; i++)
                    {
                        int r = 0;
                        try
                        {
                            r = int.Parse(xml.fields[0].records[i].val);
                        }
                        catch { }
                        // Only a matching row is changed; request rows with no matching id leave
                        // the table untouched but still reach the per-row master steps after this
                        // loop.
                        if (id == r)
                        {
                            bool specialFlag = false;
                            recordsUpdated.Add(r);
                            index = i;
                            // Request field k maps to table column k+1 because column 0 is the id.
                            // iMax keeps j within the columns: with 5 table columns and 6 request
                            // fields, iMax becomes 4, so k runs 0..3 and j runs 1..4. With 3
                            // request fields, k runs 0..2 and column 4 is left as it was.
                            int iMax = el.employees[m].fields.Count;
                            if (xml.fields.Count <= iMax) iMax = xml.fields.Count - 1;
                            // This branch is for tables with a loaded master table. Rights come
                            // from the master row describing this record, and no validate or tvtby
                            // logic runs here.
                            if (masterDBXML != null)
                            {
                                databaseUserTypeSpecial = false;
                                // The master row for this record is the one whose column 1 equals
                                // the file name without extension (exact, case-sensitive compare)
                                // and whose column 2 equals the id. If no row matches, no rights
                                // check runs and databaseUserTypeSpecial stays false.
                                for (int n = 0; n < masterDBXML.fields[0].records.Count; n++)
                                {
                                    if (masterDBXML.fields[1].records[n].val == doitDirectory)
                                    {
                                        int rM = 0;
                                        try
                                        {
                                            rM = int.Parse(masterDBXML.fields[2].records[n].val);
                                        }
                                        catch { }
                                        if (id == rM)
                                        {
                                            if (userValidationLevel != 0)
                                            {
                                                // Column 7 must hold a recordValidation serialised
                                                // as a data URL; anything else counts as no right.
                                                // The 28 characters cut off at the next step are
                                                // exactly the "data:application/xml;base64," prefix.
                                                if (masterDBXML.fields[7].records[n].val.StartsWith("data:application/xml;base64,"))
                                                {
                                                    string rvString = masterDBXML.fields[7].records[n].val.Substring(28);
                                                    // Bad base64 throws here. The outer catch logs it,
                                                    // and the method returns false because nothing has
                                                    // been saved yet.
                                                    byte[] data2 = Convert.FromBase64String(rvString);
                                                    rvString = Encoding.UTF8.GetString(data2);
                                                    recordValidation validationMDB = new recordValidation();
                                                    validationMDB = validationMDB.loadFromString(rvString);
                                                    if (validationMDB != null)
                                                    {
                                                        // A user may edit only when its level is at most the
                                                        // record's tvtbyLevel: level 3 against tvtbyLevel 2
                                                        // is refused, while 2 against 2 is allowed.
                                                        // Returning here drops every change already made in
                                                        // memory, since the table is only saved after the
                                                        // loop.
                                                        if (userValidationLevel > validationMDB.tvtbyLevel)
                                                        {
                                                            AjouteDebug("updateDatasFromTable33 from user=" + v.userEmail + " no right to update this record (1)!!!");
                                                            return false;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        AjouteDebug("updateDatasFromTable3 from user=" + v.userEmail + " error reading recordValidation");
                                                        return false;
                                                    }
                                                }
                                                else
                                                {
                                                    AjouteDebug("updateDatasFromTable3 from user=" + v.userEmail + " no right to update this record!!!");
                                                    return false;
                                                }
                                            }
                                            // Only type-3 users read column 8. For other types the
                                            // flag stays false, and the checks below let them
                                            // write directly anyway.
                                            if (databaseUserType == 3)
                                            {
                                                AjouteDebug("updateDatasFromTable3 P2");
                                                // The exact string "true" in column 8 of the master
                                                // row lets this type-3 user write straight into val
                                                // instead of staging the edit.
                                                if (masterDBXML.fields[8].records[n].val == "true")
                                                {
                                                    databaseUserTypeSpecial = true; //l'utilisateur peut valider ses changements
                                                }
                                            }
                                            break; //ok trouve l'element
                                        }
                                    }
                                }
                                // j walks the table columns in step with k over the request
                                // fields, always one ahead.
                                int j = 1;
                                for (int k = 0; k < iMax; k++)
                                {
                                    // A direct write applies to every type but 3, or to type 3
                                    // with the master's permission. Any pending staged edit (mfl)
                                    // is discarded first so it cannot outlive the direct change.
                                    if ((databaseUserType != 3) || (databaseUserTypeSpecial))
                                    {
                                        if (xml.fields[j].records[i].mfl)
                                        {
                                            xml.fields[j].records[i].mfl = false;
                                            xml.fields[j].records[i].mval = "";
                                            xml.fields[j].records[i].mid = 0;
                                        }
                                        xml.fields[j].records[i].val = el.employees[m].fields[k].val;
                                    }
                                    else
                                    {
                                        // Otherwise the value is staged. val keeps the published
                                        // content, mval receives the edit, and mfl marks the cell
                                        // as having a pending change.
                                        AjouteDebug("updateDatasFromTable3 P3");
                                        xml.fields[j].records[i].mfl = true;
                                        xml.fields[j].records[i].mval = el.employees[m].fields[k].val;
                                    }
                                    // The type fixups run after the value has been stored and work
                                    // on whichever of val or mval received it.
                                    switch (xml.fields[j].type)
                                    {
                                        case "media":
                                            // Extra media values are appended only when the main
                                            // value is nonempty. For example, val "a.jpg" with
                                            // vals ["b.jpg","c.jpg"] becomes "a.jpg;b.jpg;c.jpg".
                                            if ((el.employees[m].fields[k].vals != null) && (el.employees[m].fields[k].vals.Count > 0))
                                            {
                                                if (el.employees[m].fields[k].val != "")
                                                {
                                                    for (int o = 0; o < el.employees[m].fields[k].vals.Count; o++)
                                                    {
                                                        if ((databaseUserType != 3) || (databaseUserTypeSpecial))
                                                        {
                                                            xml.fields[j].records[i].val += ";" + el.employees[m].fields[k].vals[o];
                                                        }
                                                        else
                                                        {
                                                            AjouteDebug("updateDatasFromTable3 P4");
                                                            xml.fields[j].records[i].mval += ";" + el.employees[m].fields[k].vals[o];
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                        case "decimal":
                                            if ((databaseUserType != 3) || (databaseUserTypeSpecial))
                                            {
                                                // The stored value is replaced by the output of
                                                // convertToDecimal for the raw request text, which
                                                // overrides what the generic write above put in.
                                                xml.fields[j].records[i].val = convertToDecimal(el.employees[m].fields[k].val);
                                            }
                                            else
                                            {
                                                xml.fields[j].records[i].mval = convertToDecimal(el.employees[m].fields[k].val);
                                            }
                                            break;
                                        case "rtf":
                                            if ((databaseUserType != 3) || (databaseUserTypeSpecial))
                                            {
                                                // This removes every "<br>" and turns "&#39;" back
                                                // into an apostrophe, so "a<br>b&#39;s" becomes
                                                // "ab's".
                                                xml.fields[j].records[i].val = xml.fields[j].records[i].val.Replace("<br>", "");
                                                xml.fields[j].records[i].val = xml.fields[j].records[i].val.Replace("&#39;", "'");
                                            }
                                            else
                                            {
                                                xml.fields[j].records[i].mval = xml.fields[j].records[i].mval.Replace("<br>", "");
                                                xml.fields[j].records[i].mval = xml.fields[j].records[i].mval.Replace("&#39;", "'");
                                            }
                                            break;
                                    }
                                    // For a tvtparam1 column, the request value is base64 UTF-8
                                    // text that may embed media objects. Each embedded object that
                                    // points to a cloud media file gets linked to this table.
                                    // Errors here are logged and do not stop the update.
                                    if (xml.fields[j].name == "tvtparam1")
                                    {
                                        try
                                        {
                                            AjouteDebug("updateDatasFromTable3 P0");
                                            // This reads the raw request value, not the cell after
                                            // the type fixups, so the scan sees exactly what the
                                            // client sent.
                                            string base64 = el.employees[m].fields[k].val;
                                            AjouteDebug("updateDatasFromTable3 base64=" + base64);
                                            if (base64 != "")
                                            {
                                                AjouteDebug("updateDatasFromTable3 P1");
                                                byte[] data = System.Convert.FromBase64String(base64);
                                                string final = Encoding.UTF8.GetString(data);
                                                string stockFinal = final;
                                                // Each <addMediaObjectbase64> block holds base64
                                                // XML. A mediaURL inside it that starts with
                                                // TELREVEXCloud: is linked to this table's media
                                                // item. 22 is the length of the opening tag, so the
                                                // loop moves past one block per pass. The loop
                                                // relies on every opening tag having a closing tag.
                                                if (final.Contains("<addMediaObjectbase64>"))
                                                {
                                                    string stockSender = "";
                                                    while (final.Contains("<addMediaObjectbase64>"))
                                                    {
                                                        // As an example, take
                                                        // "x<addMediaObjectbase64>PAYLOAD</addMediaObjectbase64>y".
                                                        // s is 1, PAYLOAD is cut out and decoded, and final
                                                        // becomes "</addMediaObjectbase64>y". That holds no
                                                        // further opening tag, so the loop ends.
                                                        int s = final.IndexOf("<addMediaObjectbase64>");
                                                        if (s != -1)
                                                        {
                                                            stockSender += final.Substring(0, s + 22);
                                                            final = final.Substring(s + 22);
                                                            s = final.IndexOf("</addMediaObjectbase64>");
                                                            if (s != -1)
                                                            {
                                                                // The payload is everything between the two tags.
                                                                // final keeps the closing tag onward, so the next
                                                                // search for an opening tag starts after this block.
                                                                string stockForAddMediaOnlyInMailSend = final.Substring(0, s);
                                                                final = final.Substring(s);
                                                                byte[] data2 = System.Convert.FromBase64String(stockForAddMediaOnlyInMailSend);

                                                                string final2 = Encoding.UTF8.GetString(data2);
                                                                string skipTag = "<mediaURL>TELREVEXCloud:";
                                                                if (final2.Contains(skipTag))
                                                                {
                                                                    s = final2.IndexOf(skipTag);
                                                                    if (s != -1)
                                                                    {
                                                                        // s2 is the first closing mediaURL tag anywhere in
                                                                        // the payload. For
                                                                        // "<mediaURL>TELREVEXCloud:/Medias/a.jpg</mediaURL>",
                                                                        // s is 0 and s2 is 37, so 27 characters,
                                                                        // "TELREVEXCloud:/Medias/a.jpg", are taken.
                                                                        int s2 = final2.IndexOf("</mediaURL>");
                                                                        // s + 10 skips "<mediaURL>", so t starts at
                                                                        // "TELREVEXCloud:". This expects a closing
                                                                        // </mediaURL> after the opening tag.
                                                                        string t = final2.Substring(s + 10, s2 - s - 10);
                                                                        string mediaFile = t;
                                                                        // For example,
                                                                        // "TELREVEXCloud:/Medias/images/my%20pic.jpg"
                                                                        // becomes "images\my pic.jpg". Only the two casings
                                                                        // shown are stripped.
                                                                        mediaFile = mediaFile.Replace("TELREVEXCloud:/medias/", "");
                                                                        mediaFile = mediaFile.Replace("TELREVEXCloud:/Medias/", "");
                                                                        mediaFile = mediaFile.Replace('/', '\\');
                                                                        mediaFile = mediaFile.Replace("%20", " ");
                                                                        // The file path relative to the media root is looked
                                                                        // up. A link is created only when both this media
                                                                        // item and the table file resolve to nonzero ids.
                                                                        int idMedia = getIDFromName(v, mediaFile);
                                                                        // This is a lazy lookup of the table's own media id.
                                                                        // The length of mediasDir plus "\misc\" is cut from
                                                                        // the front of name, so name must start with that
                                                                        // prefix: with mediasDir "M" and name
                                                                        // "M\misc\databases\t.xml", the key is
                                                                        // "databases\t.xml". A zero result is tried again at
                                                                        // the next use.
                                                                        if (mediaID == 0)
                                                                        {
                                                                            string mediaFilename3 = mediasDir + "\\misc\\";
                                                                            mediaFilename3 = name.Substring(mediaFilename3.Length);
                                                                            mediaID = getIDFromName(v, mediaFilename3);
                                                                        }
                                                                        if ((idMedia != 0) && (mediaID != 0))
                                                                        {
                                                                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.createTELREVEXMediasDatabasesSQL(idMedia, mediaID, true);
                                                                        }
                                                                    }
                                                                }

                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            AjouteDebug("updateDatasFromTable3 exception22= " + e.Message);
                                        }
                                    }
                                    // A nonempty id on a request field names a media item attached
                                    // to that cell. An unparsable or zero id is ignored.
                                    if (el.employees[m].fields[k].id != "")
                                    {
                                        int mediaId = 0;
                                        try
                                        {
                                            mediaId = int.Parse(el.employees[m].fields[k].id);
                                        }
                                        catch { }
                                        if (mediaId != 0)
                                        {
                                            // Unlike the value write, the id goes into mid for
                                            // every type-3 user, even one allowed to write
                                            // directly.
                                            if (databaseUserType != 3)
                                            {
                                                xml.fields[j].records[i].id = mediaId;
                                            }
                                            else
                                            {
                                                xml.fields[j].records[i].mid = mediaId;
                                            }
                                            if (mediaID == 0)
                                            {
                                                string mediaFilename3 = mediasDir + "\\misc\\";
                                                mediaFilename3 = name.Substring(mediaFilename3.Length);
                                                mediaID = getIDFromName(v, mediaFilename3);
                                            }
                                            if (mediaID != 0)
                                            {
                                                // Every attached media item is linked to the table
                                                // with the last argument false, while media found
                                                // inside tvtparam1 payloads use true.
                                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.createTELREVEXMediasDatabasesSQL(mediaId, mediaID, false);
                                            }
                                        }
                                    }
                                    j++;
                                }
                            }
                            else
                            {
                                // This branch is used when no master table was loaded, including
                                // when the master table itself is being edited. The first pass
                                // only reads the "validate" column: newValidate from the request
                                // and oldValidate from the stored cell, each true only for the
                                // exact string "true".
                                int j = 1;
                                for (int k = 0; k < iMax; k++)
                                {
                                    if (xml.fields[j].name == "validate")
                                    {
                                        if (el.employees[m].fields[k].val == "true")
                                            newValidate = true;
                                        if (xml.fields[j].records[i].val == "true")
                                            oldValidate = true;
                                        break;
                                    }
                                    j++;
                                }
                                AjouteDebug("updateDatasFromTableMDB databaseUserTypeSpecial=" + databaseUserTypeSpecial + " oldValidate=" + oldValidate + " newValidate=" + newValidate);
                                string title = "";
                                recordValidation validation = null;
                                // valMustValidateNewRecord defaults to 3. The type-3 decision
                                // below changes it to 0 or 1, except when the record was validated
                                // before and stays validated.
                                int valMustValidateNewRecord = 3;
                                if (userValidationLevel != 0)
                                {
                                    // The same rule as in the master branch applies, read from
                                    // this table's column 7. The user's level must not exceed the
                                    // stored tvtbyLevel, and a missing or unreadable record
                                    // refuses the whole request before anything is saved.
                                    if (xml.fields[7].records[i].val.StartsWith("data:application/xml;base64,"))
                                    {
                                        validation = loadRv(xml.fields[7].records[i].val);
                                        if (validation != null)
                                        {
                                            if (userValidationLevel > validation.tvtbyLevel)
                                            {
                                                AjouteDebug("insertDatasFromTable3 from user=" + v.userEmail + " no right to update this record (1)!!!");
                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            AjouteDebug("insertDatasFromTable3 from user=" + v.userEmail + " error reading recordValidation");
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        AjouteDebug("insertDatasFromTable3 from user=" + v.userEmail + " no right to update this record!!!");
                                        return false;
                                    }
                                }
                                // For type-3 users the outcome depends on the (new, old) validate
                                // pair. (true, false) clears request field 7 and table column 8
                                // and asks for validation 1. (false, true) forces request field 7
                                // to "true". (false, false) takes 1 if the stored record has
                                // mustValidateNewRecord 1, else 0. (true, true) changes nothing.
                                // Every case except (true, true) lets the user write directly.
                                if (databaseUserType == 3)
                                { //les utilisateurs moins privilegies ne voient pas le validate
                                    AjouteDebug("updateDatasFromTable3 P6");
                                    // validation may already be loaded by the level check above.
                                    // It is decoded here only for users without a validation
                                    // level.
                                    if (validation == null)
                                    {
                                        if (xml.fields[7].records[i].val.StartsWith("data:application/xml;base64,"))
                                        {
                                            validation = loadRv(xml.fields[7].records[i].val);
                                        }
                                    }
                                    AjouteDebug("doitFaireAttentionAValidate P4");
                                    if (newValidate)
                                    {
                                        AjouteDebug("doitFaireAttentionAValidate P5");
                                        if (oldValidate)
                                        {
                                            //keep the original tvtby
                                        }
                                        else
                                        {
                                            AjouteDebug("doitFaireAttentionAValidate P5b");
                                            // Request field 7 lands in table column 8 (j = k + 1),
                                            // so both sides of the same cell are cleared.
                                            el.employees[m].fields[7].val = ""; //remove tvtby1
                                            xml.fields[8].records[i].val = ""; //remove tvtby1
                                            valMustValidateNewRecord = 1;
                                            databaseUserTypeSpecial = true;
                                        }
                                    }
                                    else
                                    {
                                        AjouteDebug("doitFaireAttentionAValidate P6");
                                        if (oldValidate)
                                        {
                                            AjouteDebug("doitFaireAttentionAValidate P6a");
                                            //force the tvtby field1
                                            el.employees[m].fields[7].val = "true";
                                        }
                                        else
                                        {
                                            // A null validation, meaning column 7 held no data URL
                                            // or it could not be read, falls into the 0 case.
                                            if (validation != null && validation.mustValidateNewRecord == 1)
                                            {
                                                AjouteDebug("doitFaireAttentionAValidate P6b");
                                                valMustValidateNewRecord = 1;
                                                databaseUserTypeSpecial = true;
                                            }
                                            else
                                            {
                                                AjouteDebug("doitFaireAttentionAValidate P6b");
                                                valMustValidateNewRecord = 0;
                                                databaseUserTypeSpecial = true;
                                            }
                                        }
                                    }
                                }
                                AjouteDebug("updateDatasFromTableMDB V2 databaseUserTypeSpecial=" + databaseUserTypeSpecial + " valMustValidateNewRecord=" + valMustValidateNewRecord);
                                // The second pass does the actual writes. ext is reset for each
                                // matched row and remembers the extension of the last media value
                                // seen in that row.
                                j = 1;
                                string ext = "";
                                for (int k = 0; k < iMax; k++)
                                {
                                    bool simple = true;
                                    AjouteDebug("updateDatasFromTable field[" + j + "]=" + xml.fields[j].name + " doitMasterDB=" + doitMasterDB);
                                    // In the master table, the columns tvtdb, tvtid, tvtlast and
                                    // tvtby get special handling and are marked not simple, so the
                                    // generic copy from the request further down skips them.
                                    if (doitMasterDB)
                                    {
                                        // nameDB is the name of the table this master row
                                        // describes. The stored name is used as is, unless the
                                        // condition below finds it missing, in which case the
                                        // request value is taken and stored when nonempty.
                                        if (xml.fields[j].name == "tvtdb")
                                        {
                                            nameDB = xml.fields[j].records[i].val;
                                            if ((nameDB == null) || (nameDB == "") && ((xml.flag2 & 0x1000) != 0))
                                            {
                                                AjouteDebug("updateDatasFromTable nameDB=null el.employees[m].fields[j].val=" + el.employees[m].fields[k].val);
                                                nameDB = el.employees[m].fields[k].val;
                                                if ((nameDB != null) && (nameDB != ""))
                                                {
                                                    xml.fields[j].records[i].val = nameDB;
                                                }
                                            }
                                            simple = false;
                                        }
                                        // idDB is the record id in that target table. A zero or
                                        // unreadable stored id is replaced from the request when
                                        // bit 0x1000 of flag2 is set and the request value parses
                                        // to a nonzero number.
                                        if (xml.fields[j].name == "tvtid")
                                        {
                                            try
                                            {
                                                idDB = int.Parse(xml.fields[j].records[i].val);
                                            }
                                            catch { }
                                            if ((idDB == 0) && ((xml.flag2 & 0x1000) != 0))
                                            {
                                                try
                                                {
                                                    AjouteDebug("updateDatasFromTable idDB=0 el.employees[m].fields[j].val=" + el.employees[m].fields[k].val);
                                                    idDB = int.Parse(el.employees[m].fields[k].val);
                                                    if (idDB != 0)
                                                    {
                                                        xml.fields[j].records[i].val = idDB.ToString();
                                                    }
                                                }
                                                catch { }
                                            }
                                            simple = false;
                                        }
                                        // tvtlast is always set to the current local time,
                                        // whatever the request holds. The request row is updated
                                        // to match, so the caller sees the stored value.
                                        if (xml.fields[j].name == "tvtlast")
                                        {
                                            xml.fields[j].records[i].val = System.DateTime.Now.ToString("dd/MM/yyyy HH:mm", culture);
                                            el.employees[m].fields[k].val = xml.fields[j].records[i].val;
                                            simple = false;
                                        }
                                        // tvtby holds either a plain name or a base64
                                        // recordValidation data URL. For types other than 3, a
                                        // stored record gets mustValidateNewRecord 2 plus the
                                        // consenting user's name, e-mail and time, is re-encoded,
                                        // and any pending validation entry for this id is removed.
                                        // A plain value is replaced by the user's name.
                                        if (xml.fields[j].name == "tvtby")
                                        {
                                            if (xml.fields[j].records[i].val.StartsWith("data:application/xml;base64,"))
                                            {
                                                if (validation == null)
                                                {
                                                    // This reuses the record decoded from column 7 when
                                                    // there is one and decodes this cell only otherwise.
                                                    validation = loadRv(xml.fields[j].records[i].val);
                                                }
                                                if (validation != null)
                                                {
                                                    if (databaseUserType != 3)
                                                    {
                                                        validation.mustValidateNewRecord = 2;
                                                        validation.telrevexConsentby = v.telrevexUser.Name;
                                                        validation.telrevexConsentbyEmail = v.telrevexUser.email;
                                                        validation.telrevexConsentbyDate = System.DateTime.Now.ToString("dd/MM/yyyy HH:mm", culture);
                                                        byte[] data = System.Text.Encoding.UTF8.GetBytes(SerializeObject(validation));
                                                        string resString = System.Convert.ToBase64String(data);
                                                        xml.fields[j].records[i].val = "data:application/xml;base64," + resString;
                                                        el.employees[m].fields[k].val = "data:application/xml;base64," + resString;
                                                        databaseValidationRemove(v, name, id);
                                                    }
                                                }
                                                else
                                                {
                                                    // Only the request row gets this marker; the table
                                                    // cell keeps its stored value.
                                                    el.employees[m].fields[k].val = "problem with tvtby string!"; //just for test!
                                                }
                                            }
                                            else
                                            {
                                                if (databaseUserType != 3)
                                                {
                                                    xml.fields[j].records[i].val = v.telrevexUser.Name;
                                                    el.employees[m].fields[k].val = v.telrevexUser.Name;
                                                }
                                            }
                                            // Type-3 users always get a fresh recordValidation. It
                                            // keeps only the previous tvtbyLevel (0 when none was
                                            // readable) and records their name, e-mail, time and
                                            // the mustValidateNewRecord chosen above. It replaces
                                            // both the cell and the request value, and a nonzero
                                            // choice also queues a validation entry carrying the
                                            // encoded record.
                                            if (databaseUserType == 3)
                                            {
                                                AjouteDebug("doitFaireAttentionAValidate P7 valMustValidateNewRecord=" + valMustValidateNewRecord);
                                                int currentValidationSettings = 0;
                                                if (validation != null)
                                                    currentValidationSettings = validation.tvtbyLevel;
                                                validation = new recordValidation();
                                                validation.mustValidateNewRecord = valMustValidateNewRecord;
                                                validation.tvtby = v.telrevexUser.Name;
                                                validation.tvtbyLevel = currentValidationSettings;
                                                validation.tvtbyEmail = v.telrevexUser.email;
                                                validation.tvtbyDate = System.DateTime.Now.ToString("dd/MM/yyyy HH:mm", culture);
                                                byte[] data = System.Text.Encoding.UTF8.GetBytes(SerializeObject(validation));
                                                string resString = System.Convert.ToBase64String(data);
                                                resString = "data:application/xml;base64," + resString;
                                                AjouteDebug("doitFaireAttentionAValidate P8 k=" + j + " i=" + i + " j=" + k);
                                                xml.fields[j].records[i].val = resString;
                                                el.employees[m].fields[k].val = resString;
                                                if (valMustValidateNewRecord != 0)
                                                {
                                                    AjouteDebug("doitFaireAttentionAValidate P8");
                                                    databaseValidationInsert(v, name, id, valMustValidateNewRecord, resString);
                                                }
                                            }
                                            simple = false;
                                        }
                                    }
                                    // The title comes from the first column named Titre, titre,
                                    // Nom or nom that has a nonempty value. It is taken once for
                                    // the whole request and appears in the final log entry.
                                    if (titre == "")
                                    { //1st field contain title
                                        if ((xml.fields[j].name == "Titre") || (xml.fields[j].name == "titre") || (xml.fields[j].name == "Nom") || (xml.fields[j].name == "nom"))
                                        {
                                            titre = el.employees[m].fields[k].val;
                                            if (title != "")
                                                AjouteDebugS(title + " titre=" + titre);
                                        }
                                    }
                                    // The same discard of a pending staged edit as in the master
                                    // branch happens whenever this write is direct, including for
                                    // non-simple columns that keep their own value.
                                    if ((databaseUserType != 3) || (databaseUserTypeSpecial))
                                    {
                                        if (xml.fields[j].records[i].mfl)
                                        {
                                            xml.fields[j].records[i].mfl = false;
                                            xml.fields[j].records[i].mval = "";
                                            xml.fields[j].records[i].mid = 0;
                                        }
                                    }
                                    if (simple)
                                    {
                                        // The first three data columns (j from 1 to 3) are always
                                        // written directly, even for a type-3 user whose other
                                        // edits are staged.
                                        if ((databaseUserType != 3) || (databaseUserTypeSpecial) || (j < 4))
                                        {
                                            xml.fields[j].records[i].val = el.employees[m].fields[k].val;
                                        }
                                        else
                                        {
                                            xml.fields[j].records[i].mfl = true;
                                            xml.fields[j].records[i].mval = el.employees[m].fields[k].val;
                                        }
                                        switch (xml.fields[j].type)
                                        {
                                            case "media":
                                                try
                                                {
                                                    // A stored id of -100 on a media cell triggers an
                                                    // image merge driven by request field 11, which
                                                    // holds base64 text of TELREVEXAwesomiumParams. Its
                                                    // command3 must be two ids separated by ';'. The two
                                                    // media files under mediasDir\videos are combined
                                                    // into two JPEG files in temp\masterDb beside the
                                                    // table, and the cell and request field 8 get the
                                                    // cloud URL of the first one.
                                                    if (xml.fields[j].records[i].id == -100)
                                                    { //special im the settings alcohol communal page image merger
                                                        string base64 = el.employees[m].fields[11].val;
                                                        AjouteDebug("updateDatasFromTable3 id=-100");
                                                        if (base64 != "")
                                                        {
                                                            byte[] data = System.Convert.FromBase64String(base64);
                                                            base64 = Encoding.UTF8.GetString(data);
                                                            TELREVEXAwesomiumParams aParams = new TELREVEXAwesomiumParams();
                                                            TELREVEXAwesomiumParams aParams2 = aParams.loadFromString(base64);
                                                            if ((aParams2 == null) || (aParams.error != ""))
                                                            {
                                                                // If the parameters cannot be read, the merge is
                                                                // skipped and field 11 is returned exactly as it was
                                                                // sent.
                                                                AjouteDebug("updateDatasFromTable3 id=-100 error1=" + aParams.error);
                                                            }
                                                            else
                                                            {
                                                                if (((aParams2.var4 == 0) || (aParams2.var4 != 0)))
                                                                {
                                                                    //make the image merger
                                                                    //for left and right, sometimes order is changed so look for media directory and if the original directory
                                                                    // contain htmls files...
                                                                    var values = aParams2.command3.Split(';').ToList<string>();
                                                                    if ((values == null) || (values.Count != 2))
                                                                    {
                                                                        //skip the process
                                                                    }
                                                                    else
                                                                    {
                                                                        int idLeft = 0, idRight = 0;
                                                                        try
                                                                        {
                                                                            // An id that fails to parse stays 0, and either id
                                                                            // being 0 skips the merge.
                                                                            idLeft = int.Parse(values[0]);
                                                                        }
                                                                        catch { }
                                                                        try
                                                                        {
                                                                            idRight = int.Parse(values[1]);
                                                                        }
                                                                        catch { }
                                                                        AjouteDebug("updateDatasFromTable3 left=" + idLeft + " right=" + idRight);
                                                                        if ((idLeft != 0) && (idRight != 0))
                                                                        {
                                                                            //search left image
                                                                            string leftImage = getFullMediaItemName1(v, idLeft, "");
                                                                            leftImage = mediasDir + "\\videos\\" + leftImage;
                                                                            // If the name lookup yields an empty string, the
                                                                            // path ends with a separator. Trimming then leaves
                                                                            // the videos directory itself, which fails the
                                                                            // File.Exists test below and skips the merge.
                                                                            leftImage = leftImage.TrimEnd('\\');
                                                                            string rightImage = getFullMediaItemName1(v, idRight, "");
                                                                            rightImage = mediasDir + "\\videos\\" + rightImage;
                                                                            rightImage = rightImage.TrimEnd('\\');
                                                                            AjouteDebug("updateDatasFromTable3 leftF=" + leftImage + " rightF=" + rightImage);
                                                                            if (System.IO.File.Exists(leftImage) &&
                                                                                System.IO.File.Exists(rightImage))
                                                                            {
                                                                                // The output names use the row id: id 12 gives
                                                                                // idhigh_12.jpg and id_12.jpg under temp\masterDb
                                                                                // next to the table file. An unreadable id gives 0.
                                                                                int id4 = 0;
                                                                                try
                                                                                {
                                                                                    id4 = int.Parse(el.employees[m].EmpId);
                                                                                }
                                                                                catch { }
                                                                                string finalImage = System.IO.Path.GetDirectoryName(name) + "\\temp\\masterDb\\idhigh_" + id4 + ".jpg";
                                                                                string finalImage2 = System.IO.Path.GetDirectoryName(name) + "\\temp\\masterDb\\id_" + id4 + ".jpg";
                                                                                AjouteDebug("updateDatasFromTable3 finalImage=" + finalImage);
                                                                                Combine2Images(v, leftImage, rightImage, finalImage, 1920, 360, finalImage2, 341, 65);
                                                                                // This requires finalImage to lie under mediasDir,
                                                                                // since the prefix and one separator are cut by
                                                                                // length. The rest becomes a TELREVEXCloud:/Medias/
                                                                                // URL with forward slashes and %20 for spaces.
                                                                                finalImage = finalImage.Substring(mediasDir.Length + 1);
                                                                                AjouteDebug("updateDatasFromTable3 finalImage1=" + finalImage);
                                                                                finalImage = finalImage.Replace("\\", "/");
                                                                                finalImage = finalImage.Replace(" ", "%20");
                                                                                finalImage = "TELREVEXCloud:/Medias/" + finalImage;
                                                                                AjouteDebug("updateDatasFromTable3 finalImage2=" + finalImage);
                                                                                xml.fields[j].records[i].val = finalImage;
                                                                                el.employees[m].fields[8].val = finalImage;
                                                                            }
                                                                        }
                                                                    }
                                                                    // This re-encoding runs whenever the parameters
                                                                    // decode, even when the ids were missing or the
                                                                    // images absent, so field 11 always comes back with
                                                                    // var4 set to 1.
                                                                    aParams2.var4 = 1;
                                                                    data = System.Text.Encoding.UTF8.GetBytes(SerializeObject(aParams2));
                                                                    el.employees[m].fields[11].val = System.Convert.ToBase64String(data);
                                                                    AjouteDebug("updateDatasFromTable3 [11].val=" + el.employees[m].fields[11].val);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                    AjouteDebug("updateDatasFromTable3 id=-100 exception=" + e.Message);
                                                }
                                                // ext is the text from the last '.' of the stored
                                                // value, taken before extra values are appended, so
                                                // "doc.pdf" gives ".pdf". The later tvtparam1 test
                                                // compares it with ".pdf" exactly, so ".PDF" does
                                                // not match. It only reflects a media column that
                                                // comes before tvtparam1 in the same row.
                                                int p = xml.fields[j].records[i].val.LastIndexOf('.');
                                                if (p != -1)
                                                {
                                                    ext = xml.fields[j].records[i].val.Substring(p);
                                                    AjouteDebug("updateDatasFromTable ext=" + ext);
                                                }
                                                if ((el.employees[m].fields[k].vals != null) && (el.employees[m].fields[k].vals.Count > 0))
                                                {
                                                    if (el.employees[m].fields[k].val != "")
                                                    {
                                                        for (int o = 0; o < el.employees[m].fields[k].vals.Count; o++)
                                                        {
                                                            if ((databaseUserType != 3) || (databaseUserTypeSpecial))
                                                            {
                                                                xml.fields[j].records[i].val += ";" + el.employees[m].fields[k].vals[o];
                                                            }
                                                            else
                                                            {
                                                                xml.fields[j].records[i].mval += ";" + el.employees[m].fields[k].vals[o];
                                                            }
                                                        }
                                                    }
                                                }
                                                break;
                                            case "decimal":
                                                if ((databaseUserType != 3) || (databaseUserTypeSpecial))
                                                {
                                                    xml.fields[j].records[i].val = convertToDecimal(el.employees[m].fields[k].val);
                                                }
                                                else
                                                {
                                                    xml.fields[j].records[i].mval = convertToDecimal(el.employees[m].fields[k].val);
                                                }
                                                break;
                                            case "rtf":
                                                if ((databaseUserType != 3) || (databaseUserTypeSpecial))
                                                {
                                                    xml.fields[j].records[i].val = xml.fields[j].records[i].val.Replace("<br>", "");
                                                    xml.fields[j].records[i].val = xml.fields[j].records[i].val.Replace("&#39;", "'");
                                                }
                                                else
                                                {
                                                    xml.fields[j].records[i].mval = xml.fields[j].records[i].mval.Replace("<br>", "");
                                                    xml.fields[j].records[i].mval = xml.fields[j].records[i].mval.Replace("&#39;", "'");
                                                }
                                                break;
                                        }
                                        // Outside master mode, a tvtparam1 value is scanned for
                                        // embedded media in the same way as in the master branch
                                        // above, including the same tag handling and lazy table id
                                        // lookup.
                                        if ((xml.fields[j].name == "tvtparam1") && (!doitMasterDB))
                                        {
                                            try
                                            {
                                                string base64 = el.employees[m].fields[k].val;
                                                if (base64 != "")
                                                {
                                                    byte[] data = System.Convert.FromBase64String(base64);
                                                    string final = Encoding.UTF8.GetString(data);
                                                    string stockFinal = final;
                                                    if (final.Contains("<addMediaObjectbase64>"))
                                                    {
                                                        string stockSender = "";
                                                        while (final.Contains("<addMediaObjectbase64>"))
                                                        {
                                                            int s = final.IndexOf("<addMediaObjectbase64>");
                                                            if (s != -1)
                                                            {
                                                                stockSender += final.Substring(0, s + 22);
                                                                final = final.Substring(s + 22);
                                                                s = final.IndexOf("</addMediaObjectbase64>");
                                                                if (s != -1)
                                                                {
                                                                    string stockForAddMediaOnlyInMailSend = final.Substring(0, s);
                                                                    final = final.Substring(s);
                                                                    byte[] data2 = System.Convert.FromBase64String(stockForAddMediaOnlyInMailSend);
                                                                    string final2 = Encoding.UTF8.GetString(data2);
                                                                    string skipTag = "<mediaURL>TELREVEXCloud:";
                                                                    if (final2.Contains(skipTag))
                                                                    {
                                                                        s = final2.IndexOf(skipTag);
                                                                        if (s != -1)
                                                                        {
                                                                            int s2 = final2.IndexOf("</mediaURL>");
                                                                            string t = final2.Substring(s + 10, s2 - s - 10);
                                                                            string mediaFile = t;
                                                                            mediaFile = mediaFile.Replace("TELREVEXCloud:/medias/", "");
                                                                            mediaFile = mediaFile.Replace("TELREVEXCloud:/Medias/", "");
                                                                            mediaFile = mediaFile.Replace('/', '\\');
                                                                            mediaFile = mediaFile.Replace("%20", " ");
                                                                            int idMedia = getIDFromName(v, mediaFile);
                                                                            if (mediaID == 0)
                                                                            {
                                                                                string mediaFilename3 = mediasDir + "\\misc\\";
                                                                                mediaFilename3 = name.Substring(mediaFilename3.Length);
                                                                                mediaID = getIDFromName(v, mediaFilename3);
                                                                            }
                                                                            if ((idMedia != 0) && (mediaID != 0))
                                                                            {
                                                                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.createTELREVEXMediasDatabasesSQL(idMedia, mediaID, true);
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                AjouteDebug("updateDatasFromTable3 exception22-1= " + e.Message);
                                            }
                                        }
                                        else
                                        {
                                            // In master mode, a tvtparam1 column that follows a
                                            // PDF media value in the same row marks the record for
                                            // a validity check once all its columns are written.
                                            if (((xml.fields[j].name == "tvtparam1") && (ext == ".pdf")) &&
                                                (doitMasterDB))
                                            {
                                                specialFlag = true;
                                            }
                                        }
                                        // As in the master branch, a nonzero request id goes to
                                        // id, or to mid for type 3, and the item is linked to the
                                        // table.
                                        if (el.employees[m].fields[k].id != "")
                                        {
                                            int mediaId = 0;
                                            try
                                            {
                                                mediaId = int.Parse(el.employees[m].fields[k].id);
                                            }
                                            catch { }
                                            if (mediaId != 0)
                                            {
                                                if (databaseUserType != 3)
                                                {
                                                    xml.fields[j].records[i].id = mediaId;
                                                }
                                                else
                                                {
                                                    xml.fields[j].records[i].mid = mediaId;
                                                }
                                                if (mediaID == 0)
                                                {
                                                    string mediaFilename3 = mediasDir + "\\misc\\";
                                                    mediaFilename3 = name.Substring(mediaFilename3.Length);
                                                    mediaID = getIDFromName(v, mediaFilename3);
                                                }
                                                if (mediaID != 0)
                                                {
                                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.createTELREVEXMediasDatabasesSQL(mediaId, mediaID, false);
                                                }
                                                // In master mode, once a media id is set, column 3
                                                // is refreshed from getDateMedia for the request
                                                // value when it is blank or starts with
                                                // "MediaLastModified:". Any other content in column
                                                // 3 is kept.
                                                if (doitMasterDB && ((xml.fields[3].records[i].val == "") || (xml.fields[3].records[i].val.StartsWith("MediaLastModified:"))))
                                                {
                                                    string lastModification = getDateMedia(v, el.employees[m].fields[k].val);
                                                    xml.fields[3].records[i].val = lastModification;
                                                }
                                            }
                                        }
                                    }
                                    j++;
                                }
                            }
                            // verifieSiRecordValide runs on the finished row. Any text it returns
                            // through toTest is only logged and does not block the save.
                            if (specialFlag)
                            {
                                string toTest = "";
                                verifieSiRecordValide(v, xml, i, ref toTest);
                                if (toTest != "")
                                {
                                    AjouteDebug("verifieSiRecordValide2 name=" + name + "\r\n" + toTest);
                                }
                            }
                            break;
                        }
                    }
                    // This runs for every request row, even one that matched no table row. In that
                    // case index still points at the last row that did match.
                    if (doitMasterDB)
                    {
                        // databaseID and the stored var4 are reconciled here. A nonzero argument
                        // overwrites var4, so 42 is stored as "42". Otherwise the id parsed from
                        // var4 is used, or 0 if it is absent or unreadable.
                        int id2 = 0;
                        if ((xml.var4 != null) && (xml.var4 != ""))
                        {
                            try
                            {
                                id2 = int.Parse(xml.var4);
                            }
                            catch { }
                        }
                        if (databaseID != 0)
                        {
                            xml.var4 = databaseID.ToString();
                        }
                        else
                        {
                            databaseID = id2;
                        }
                        // The master row is pushed back into the table it describes, only for
                        // types other than 3 and only when both a name and a nonzero id were
                        // found. The target is "<name>.xml" in the same directory. It is skipped
                        // when it is the master file itself or resolves outside that directory,
                        // for example with a name containing "..\".
                        if ((databaseUserType != 3) && (nameDB != ""))
                        {
                            if ((idDB != 0) && (nameDB != ""))
                            {
                                string mDBFilename = System.IO.Path.GetDirectoryName(name) + "\\" + nameDB + ".xml";
                                if ((mDBFilename != name) && isPathInsideDirectory(System.IO.Path.GetDirectoryName(name), mDBFilename))
                                { //do not udt myself
                                    updateOriginalDatabaseFromMDB(v, mDBFilename, origName, xml, name, idDB, index);
                                }
                            }
                        }
                        // Two special table kinds also rebuild their derived content from
                        // databaseID, but only when specialTypeParameter is nonempty.
                        if ((xml.specialType == (int)TELREVEXEvwBase.differentTypeOfSpecialDatabase.videoScreenVitrine) &&
                            (xml.specialTypeParameter != ""))
                        { //should be a ZenbeTec store type!
                            createZenbetecVitrine(v, xml, databaseID);
                        }
                        if ((xml.specialType == (int)TELREVEXEvwBase.differentTypeOfSpecialDatabase.videoScreenPied) &&
                            (xml.specialTypeParameter != ""))
                        { //should be a ZenbeTec store type!
                            createZenbetecPied(v, xml, databaseID);
                        }
                    }
                    else
                    {
                        // For an ordinary table with a masterDb.xml beside it, each request row is
                        // mirrored into the master. Without bit 0x100 of flag1, the full sync
                        // returns the master row position, which is reported on the first request
                        // row along with the master file's write time. With the bit set, only the
                        // simple sync runs, keyed by this file's name.
                        if (!el.ePLVMode)
                        {
                            string mDBFilename = System.IO.Path.GetDirectoryName(name) + "\\masterDb.xml";
                            if (System.IO.File.Exists(mDBFilename))
                            {
                                if ((xml.flag1 & 0x100) != 0x100)
                                { //si ce n'est pas une base de donnee pour le checkin dans EditionWeb
                                    // index is replaced here by the master row position. Outside
                                    // master mode it is not read again after the loop.
                                    index = updateDatasFromTableMDB(v, mDBFilename, origName, xml, name, id, index, databaseUserTypeSpecial);
                                    if ((el != null) && (el.employees != null) && (el.employees.Count > 0))
                                    {
                                        System.IO.FileInfo f = new System.IO.FileInfo(mDBFilename);
                                        el.employees[0].mdbId = index.ToString();
                                        el.employees[0].mdbLast = f.LastWriteTime.ToString("dd/MM/yyyy HH:mm:ss", culture);
                                    }
                                }
                                else
                                {
                                    updateDatasFromTableMDBSimple(v, mDBFilename, origName, doitDirectory + ".xml");
                                }
                            }
                        }
                    }
                }
                // The file is written once, after all rows, and its directory chain is created
                // first. saved is set before logging, so any later exception still returns true.
                creeTousDirectory(name);
                xml.saveMyXML(name, false);
                saved = true;
                saveLogForMDB(v, xml, name, origName, "updateDatasFromTable3 count=" + xml.fields[0].records.Count + " id=" + idForObtarex, v.telrevexUser);
                // A nonempty xml.error after the save is only logged; saved remains true and the
                // remaining steps still run.
                if (xml.error != "")
                {
                    AjouteDebug("!!!! saveMyXML1  for " + name + " Error=" + xml.error);
                }
                // The first request row receives the saved file's write time. This also overwrites
                // the mdbLast value set during the master sync.
                if ((el != null) && (el.employees != null) && (el.employees.Count > 0))
                {
                    if (System.IO.File.Exists(name))
                    {
                        System.IO.FileInfo f = new System.IO.FileInfo(name);
                        el.employees[0].databaseLastModified = f.LastWriteTime.ToString("dd/MM/yyyy HH:mm:ss", culture);
                        el.employees[0].mdbLast = el.employees[0].databaseLastModified;
                    }
                }
                // For a TVRDJ table, the companion file is found by replacing ".xml" with
                // "bis.xml" in name, so "TVRDJ.xml" becomes "TVRDJbis.xml", and it is updated only
                // if it exists. Every ".xml" in the path is replaced, not only the extension.
                if (String.Compare(doitDirectory, "TVRDJ", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    string fileToUpdate = name.Replace(".xml", "bis.xml");
                    if (System.IO.File.Exists(fileToUpdate))
                    {
                        norvanixUpdateRDJBis(v, xml, fileToUpdate); //update bis for logs
                    }
                }
                // The match is done on the lower-cased path. Row 0 of column 5 holds the device id
                // and row 0 of column 6 a schedule level. With a nonzero device, a command
                // carrying two cloud URLs is sent to it, plus a schedule level change when the
                // level is nonzero. Any exception ends this step silently.
                if ((name.ToLower()).Contains("configuration_roulette\\parametres.xml"))
                {
                    try
                    {
                        string val = xml.fields[5].records[0].val;
                        int device = 0;
                        try { device = int.Parse(val); } catch { }
                        if (device != 0)
                        {
                            AjouteDebug("!!!!! updateDatasFromTable configuration_roulette_parametres.xml device=" + device + " origName=" + origName);
                            everyWhereConnection ewm = configureEVW(v, false);
                            if (ewm.status)
                            {
                                // origName becomes a URL path, with backslashes turned into
                                // slashes and spaces into %20: "Configuration_Roulette\Parametres"
                                // becomes
                                // "TELREVEXCloud:/Medias/misc/databases/Configuration_Roulette/Parametres.xml".
                                // The second URL swaps in Tableau_des_gains/Roulette.xml by an
                                // exact, case-sensitive replace, so a differently cased origName
                                // leaves both URLs equal.
                                string urlItem = origName.Replace("\\", "/");
                                urlItem = urlItem.Replace(" ", "%20");
                                urlItem = "TELREVEXCloud:/Medias/misc/databases/" + urlItem + ".xml";
                                string urlItemR = urlItem.Replace("Configuration_Roulette/Parametres.xml", "Tableau_des_gains/Roulette.xml");
                                List<int> liste = new List<int>();
                                liste.Add(device);
                                string hexaB = "092¤setininodesilent Media UserVariable2=" + urlItemR + ";setininodesilent Media UserVariable3=" + urlItem;
                                string sL = xml.fields[6].records[0].val;
                                int sL2 = 0;
                                try { sL2 = int.Parse(sL); } catch { }
                                AjouteDebug("!!!!! updateDatasFromTable scheduleLevel=" + sL2 + " levels=" + sL);
                                if (sL2 != 0)
                                {
                                    // The level's full name is saved for the device first and then
                                    // appended to the command with forward slashes.
                                    sL = v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, sL2);
                                    string nodeValue = "";
                                    v.myTELREVEXHelper.saveComputerScheduleLevel(device, sL2, sL, ref nodeValue);
                                    sL = sL.Replace('\\', '/');
                                    hexaB += ";changeschedulelevel " + sL;
                                }
                                // The command text is framed with "1!" and the connection's own id
                                // before it is sent.
                                hexaB = "1!" + ewm.myNumID + "!" + hexaB;
                                AjouteDebug("!!!!! updateDatasFromTable send for device Id=" + device + " com:" + hexaB);
                                ewm.oserviceEVW.sendCommandPPCDebut1(liste.ToArray(), hexaB, ewm.myNumID);
                            }
                        }
                    }
                    catch { }
                }
                // recordsUpdated gives the checkout step the ids actually matched in this request.
                if ((xml.flag2 & 0x40) != 0)
                { //when the web application made the checkout (cancel edition mode in fact) we remove directory
                    norvanixUpdateCheckout(v, xml, name, origName, recordsUpdated);
                }
                // Master-table post-processing needs a database id. finalValidateValue comes from
                // column 8 of the last matched row and is false for "" or "false". Index 0, which
                // is both the first row and the untouched start value, leaves it true. Thumbnails
                // are always rebuilt, while the counter command goes out only if the row is
                // validated or was validated before this update.
                if (doitMasterDB && (databaseID != 0))
                {
                    int masterDBMediaId = 0;
                    // var5 holds the master table's media id. An unreadable value gives 0, and the
                    // command is still sent with that 0.
                    try { masterDBMediaId = int.Parse(xml.var5); } catch { }
                    bool finalValidateValue = true;
                    try
                    {
                        if (index != 0)
                        {
                            if ((xml.fields[8].records[index].val == "") || (xml.fields[8].records[index].val == "false")) finalValidateValue = false;
                        }
                    }
                    catch { }
                    AjouteDebug("!!!!! updateDatasFromTable finalValidateValue=" + finalValidateValue + " oldValidate=" + oldValidate);
                    makeThumbnailsForMasterDb(v, xml, name);
                    if (finalValidateValue || (!finalValidateValue && oldValidate))
                    { //si on doit valider la base OU BIEN on decide de ne plus valider et des cet instant la version corrigee est publiee
                        sendCommandEveryWhereMasterDbUpdateCounters(v, databaseID, masterDBMediaId, idForObtarex);
                    }
                }
                // Outside master mode, a single-row request flagged mustUpdateModel with a known
                // database id is propagated to other tables sharing the model. Those tables are
                // located through the media item for databaseID in the user's company.
                if (!doitMasterDB && el.mustUpdateModel && (el != null) && (el.employees != null) && (el.employees.Count == 1) && (databaseID != 0))
                {
                    AjouteDebug("!!!!! updateDatasFromTable must update all sub database! databaseID=" + databaseID);
                    int levelDatabase = v.telrevexUser.startingLevelDatabase, levelMedia = v.telrevexUser.startingLevelMD;
                    MediaItems localItem = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, databaseID);
                    if (localItem == null)
                    {
                        AjouteDebug("!!!!! updateDatasFromTable cannot get MediasItem");
                    }
                    else
                    {
                        findAllSameModel(v, name, xml, localItem, false);
                    }
                }
                // With bit 0x8 of flag2 set, every table row matching each request id produces a
                // job file; there is no stop at the first match here. Column 4 gives the target
                // ids, with commas turned into ';', and column 5 gives the channel.
                if ((xml.flag2 & 0x8) != 0)
                {
                    AjouteDebug("Obtarex P1 count=" + el.employees.Count);
                    try
                    {
                        for (int j = 0; j < el.employees.Count; j++)
                        {
                            int id = 0;
                            try
                            {
                                id = int.Parse(el.employees[j].EmpId);
                            }
                            catch { }
                            AjouteDebug("Obtarex P2 id=" + id);
                            for (int k = 0; k < xml.fields[0].records.Count; k++)
                            {
                                int r = 0;
                                try
                                {
                                    r = int.Parse(xml.fields[0].records[k].val);
                                }
                                catch { }
                                if (id == r)
                                {
                                    AjouteDebug("Obtarex P3 found");
                                    string toIds = xml.fields[4].records[k].val.Replace(',', ';');
                                    string channel = xml.fields[5].records[k].val;
                                    // The job file name uses the last group of a new GUID, 12 hex
                                    // characters, for example com_0123456789ab.xml under
                                    // TVToolsDir\wsNew\jobs, so concurrent jobs do not overwrite
                                    // each other.
                                    Guid g = Guid.NewGuid();
                                    string doc = g.ToString();
                                    int k2 = doc.LastIndexOf('-');
                                    if (k2 != -1)
                                    {//WEBSOCKETV2
                                        doc = doc.Substring(k2 + 1);
                                        string fileName = TVToolsDir + "\\wsNew\\jobs\\com_" + doc + ".xml";
                                        AjouteDebug("envoieCommandeWebSocket Obtarex to ids=" + toIds + " for channel=" + channel + " filename=" + fileName);
                                        creeTousDirectory(fileName);
                                        GeneralParams gp = new GeneralParams();
                                        gp.com = 10;
                                        gp.var1 = 0;
                                        gp.var2 = 0;
                                        gp.var3 = 2;
                                        gp.command1 = origName;
                                        gp.command2 = System.DateTime.Now.Ticks.ToString();
                                        gp.command3 = toIds; //list of ids to contact
                                        gp.command4 = channel;
                                        gp.command5 = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", culture);
                                        gp.write(fileName);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        AjouteDebug("updateDatasFromTable Obtarex Exception=" + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("updateDatasFromTable Exception=" + e.Message);
            }
            // The log entry is written after the main block whether it finished or threw, but the
            // early returns inside that block skip it. databaseID may by now come from var4.
            try
            { //put logs
                int userID = v.telrevexUser.Compteur;
                logs mylog = new logs();
                mylog.dt = DateTime.Now;
                if (databaseID != 0)
                    mylog.idElt = databaseID;
                mylog.idUser = userID;
                mylog.type = (int)logs.typeLog.consultationIndividuelle;
                // Param1 joins origName and the title found above. When no title column was found,
                // the text simply ends after "record: ".
                mylog.Param1 = origName + " record: " + titre;
                AjouteDebug("updateDatasFromTable put log=" + mylog.Param1);
                v.myTELREVEXHelper.TELREVEX.telrevexEVW.sauveLogs(mylog, userID);
            }
            catch (Exception e)
            {
                AjouteDebug("updateDatasFromTable Exception1=" + e.Message);
            }
            return saved;
        }

        /// <summary>
        /// Both paths are resolved to full form and compared as a case-insensitive prefix. A null
        /// or empty base means the current directory, and any error from path resolution yields
        /// false.
        /// </summary>
        private static bool isPathInsideDirectory(string baseDir, string path)
        {
            try
            {
                // The base gets exactly one trailing backslash, so "C:\a\bc\x.xml" is not counted
                // as inside "C:\a\b".
                string fullBase = System.IO.Path.GetFullPath(String.IsNullOrEmpty(baseDir) ? "." : baseDir).TrimEnd('\\', '/') + "\\";
                string fullPath = System.IO.Path.GetFullPath(path);
                // Because of that trailing separator, a path equal to the base directory itself
                // returns false; only entries below it return true.
                return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }


    }
}
