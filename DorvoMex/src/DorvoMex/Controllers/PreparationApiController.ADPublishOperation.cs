/*
 * Publishes the records of a source playlist database into the "Diffusion" master databases of
 * other media items, and removes them again. Both operations base64-decode the source's
 * playListIds, resolve each listed id to a folder under mediasDir\misc\Databases, locate the child
 * item named "diffusion", and load that folder's Diffusion\masterDb.xml. ADPublishOP tags each
 * source record with an "OP:" marker, refreshes the start and end dates of destination rows that
 * already match, and pastes the rest under the playlist header row. ADPublishOPDelete queues every
 * destination row whose field 9 id equals a source record's field 9 id and deletes them. Each
 * destination file is saved and its last-modified date updated before the next entry is handled,
 * so a failure part-way leaves earlier destinations changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;

using System.Net.Http.Headers;
using Newtonsoft.Json;
using DorvoMex.Models;
using System.ComponentModel.DataAnnotations;
using QuaviZo.sources;
using System.Data;
using System.IO;
using System.Data.SqlServerCe;
using System.Security.Cryptography;
using Chilkat;
using System.Net.Mail;
using System.Web.Http.Results;
using System.Web;
using System.Web.Http.Routing;
using System.Linq.Expressions;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Returns "error: ..." for missing input, "OK" once every playlist entry has been
        /// processed (entries that cannot be resolved are skipped and only logged), and null after
        /// any exception. The source xml is also changed: its field 14 tags and publishedDate are
        /// written back to databaseName at the end.
        /// </summary>
        string ADPublishOP(myViewBag v, int databaseId, myXML xml, string databaseName, string rootName)
        {
            try
            {
                // fr-FR is used both for parsing "yyyy/MM/dd" and for formatting publishedDate; in
                // .NET format strings '/' means the culture's date separator, which is '/' for
                // fr-FR, so input must use slashes.
                System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
                AjouteDebug("ADPublishOP databaseId=" + databaseId);

                // The two checks together require endDate; startDate may be empty, and then only
                // the end date is written into the destination conditions.
                if (xml.startDate == "" && xml.endDate == "")
                {
                    AjouteDebug("ADPublishOP endDate && startDate empty");
                    return "error: you must set startDate and endDate.";
                }
                if (xml.endDate == "")
                {
                    AjouteDebug("ADPublishOP endDate empty");
                    return "error: you must set endDate.";
                }
                if (xml.OPType == "")
                {
                    AjouteDebug("ADPublishOP OPType empty");
                    return "error: you must set OPType.";
                }
                // Spaces in the decoded OPType become underscores. str1 is the exact text a
                // destination header row must hold in field 10, and str2 is the prefix that marks
                // a record's field 14 tag as belonging to this OP. An invalid base64 string throws
                // here and the method returns null.
                byte[] data = System.Convert.FromBase64String(xml.OPType);
                string s1 = System.Text.Encoding.UTF8.GetString(data);
                s1 = s1.Replace(' ', '_');
                string str1 = "Playlist : " + s1;
                string str2 = "OP:" + s1;

                // The same decoded string feeds the log and the split below; invalid base64 here
                // also ends the method with null.
                data = System.Convert.FromBase64String(xml.playListIds);
                s1 = System.Text.Encoding.UTF8.GetString(data);
                AjouteDebug("ADPublishOP OPType=" + str1 + " pids=" + s1);
                // playListIds decodes to entries separated by ';', each written as "id,name". The
                // name part is only read for the log, and an entry without a comma logs an empty
                // name. A non-numeric id stays 0.
                List<string> files = s1.Split(';').ToList();

                // String.Split always returns at least one element, so this block always runs; an
                // empty playListIds gives one empty entry, whose id stays 0 and is then processed
                // like any other id.
                if (files != null && files.Count > 0)
                {
                    AjouteDebug("ADPublishOP files.Count=" + files.Count);
                    for (int fi = 0; fi < files.Count; fi++)
                    {
                        AjouteDebug("ADPublishOP files[fi]=" + files[fi]);
                        List<string> f2 = files[fi].Split(',').ToList();
                        int mediaItemId2 = 0;
                        try
                        {
                            mediaItemId2 = Int32.Parse(f2[0]);
                        }
                        catch
                        {
                        }
                        // The id is turned into the folder name that the destination path is built
                        // from; an empty name skips the entry.
                        string rootNameHead = getFullMediaItemName1(v, mediaItemId2, "");
                        rootNameHead = rootNameHead.TrimEnd('\\');
                        AjouteDebug("ADPublishOP files[fi]=" + files[fi] + " id="+ mediaItemId2 + " name=" + (f2.Count > 1 ? f2[1] : "") +" rootNameHead="+ rootNameHead);

                        if (rootNameHead == null || rootNameHead == "")
                        {
                            AjouteDebug("ADPublishOP rootname1 empty for id=" + mediaItemId2);
                            continue;
                        }
                        
                        // Lists the children of the media item; the one named "diffusion" (any
                        // case) gives the id of the master database that is updated.
                        List<MediaItems> items = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, mediaItemId2, null, "", false, "", false);
                        if (items != null && items.Count > 0)
                        {
                            int OPId = 0;
                            int i = 0;
                            // The loop does not stop at a match, so if several children are named
                            // "diffusion" the last one decides OPId.
                            for (; i < items.Count; i++)
                            {
                                if (items[i].name.ToLower() == "diffusion")
                                {
                                    OPId = trouveMasterDbIdFromLevel(v, items[i].compteur);
                                }
                            }
                            AjouteDebug("ADPublishOP OPId=" + OPId);
                            if (OPId != 0)
                            {
                                EmployeeDeleteList deletedItems = null;

                                // Destination file for this playlist entry, e.g. rootNameHead
                                // "A\B" gives mediasDir\misc\Databases\A\B\Diffusion\masterDb.xml.
                                string origName1 = mediasDir + "\\misc\\Databases\\" + rootNameHead + "\\Diffusion\\masterDb.xml";
                                origName1 = origName1.TrimEnd('\\');
                                AjouteDebug("ADPublishOP origName1=" + origName1 + " rootNameHead=" + rootName);
                                if (!File.Exists(origName1))
                                {
                                    AjouteDebug("ADPublishOP doesn't exist " + origName1);
                                    continue;
                                }
                                myXML xml1 = new myXML();
                                xml1 = xml1.loadMyXML(origName1);
                                // Later steps read fields 0, 1, 4, 5, 6, 8, 9, 10 and 14 of both
                                // xml and xml1, in parallel: records[i] of every field belong to
                                // the same row.
                                if (xml1 != null && xml1.fields != null && xml1.fields.Count >= 2)
                                {
                                    bool found = false;
                                    List<Employee> emps = null;
                                    int myId = 0;
                                    int tempNumber = 0;
                                    int tempRadioId = -1;
                                    // One pass over the destination computes the next free id (max
                                    // of field 0 plus one), the next number (max of field 4 plus
                                    // one) and the header row. Unparsable values count as 0. For
                                    // example, field 0 values "3", "7" and "x" give myId 8, so
                                    // pasted rows get 8, 9, and so on.
                                    for (i = 0; i < xml1.fields[0].records.Count; i++)
                                    {
                                        int num = 0;
                                        try
                                        {
                                            num = Int32.Parse(xml1.fields[0].records[i].val);
                                        }
                                        catch
                                        {

                                        }
                                        if (myId < num)
                                            myId = num;
                                        num = 0;
                                        try
                                        {
                                            num = Int32.Parse(xml1.fields[4].records[i].val);
                                        }
                                        catch
                                        {

                                        }
                                        if (tempNumber < num)
                                            tempNumber = num;
                                        // tempRadioId keeps only the first header match and stores
                                        // i + 1, which as a zero-based index is the row right
                                        // after the header: a header at index 2 gives 3.
                                        if (str1 == xml1.fields[10].records[i].val)
                                        {
                                            found = true;
                                            if (tempRadioId == -1)
                                                tempRadioId = i + 1;
                                        }
                                    }
                                    myId = myId + 1;
                                    tempNumber = tempNumber + 1;
                                    // A destination without a header row for this OP is left
                                    // untouched, and its last-modified date is not updated.
                                    if (found == false)
                                    {
                                        AjouteDebug("ADPublishOP " + str1 + " not found in destination playlist " + origName1);
                                        continue;
                                    }
                                    AjouteDebug("ADPublishOP " + str1 + " found at position " + tempRadioId + " in destination playlist " + origName1);

                                    // 2000-01-01 serves as the "not set" marker both here and in
                                    // the stored conditions; a date that fails to parse is logged
                                    // and keeps that marker.
                                    DateTime mxlStartDate = new DateTime(2000, 1, 1);
                                    DateTime mxlEndDate = new DateTime(2000, 1, 1);
                                    if (xml.startDate != "")
                                    {
                                        try
                                        {
                                            mxlStartDate = DateTime.ParseExact(xml.startDate, "yyyy/MM/dd", provider);
                                        }
                                        catch (Exception ex5)
                                        {
                                            AjouteDebug("ADPublishOP for startDate " + xml.startDate + " Exception error in date parse:" + ex5.Message.ToString());
                                        }
                                    }

                                    if (xml.endDate != "")
                                    {
                                        try
                                        {
                                            mxlEndDate = DateTime.ParseExact(xml.endDate, "yyyy/MM/dd", provider);
                                        }
                                        catch (Exception ex5)
                                        {
                                            AjouteDebug("ADPublishOP for endDate " + xml.endDate + " Exception error in date parse:" + ex5.Message.ToString());
                                        }
                                    }
                                    // Set when an existing destination row's conditions change, so
                                    // the file is saved even when nothing is pasted.
                                    bool doSave1 = false;
                                    // comme on a décidé de ne plus gérer les spots dans OP playlist, on rend uniques les "airId"
                                    for (i = 0; i < xml.fields[0].records.Count; i++)
                                    {
                                        // Source records without this OP's tag get str2 + ":" +
                                        // the last group of a new GUID (12 hex digits), e.g.
                                        // "OP:X:" followed by those digits. The tag is kept in xml
                                        // and saved with it at the end, so later runs recognise
                                        // the same records.
                                        if (xml.fields[14].records[i].val.StartsWith(str2) == false)
                                        {
                                            Guid g = Guid.NewGuid();
                                            string GuidString = g.ToString();
                                            int pos = GuidString.LastIndexOf('-');
                                            if (pos != -1)
                                            {
                                                GuidString = GuidString.Substring(pos + 1);
                                            }
                                            xml.fields[14].records[i].val = str2 + ":" + GuidString;
                                        }
                                        // vraimentLeDernier stays true when no destination row
                                        // matches source record i; the record is then pasted as a
                                        // new row.
                                        bool vraimentLeDernier = true;
                                        if (xml1.fields[0].records.Count > 0)
                                        {
                                            for (int j = 0; j < xml1.fields[0].records.Count; j++)
                                            {
                                                bool vraimentLeMeme = false;
                                                // Only destination rows tagged for this same OP are
                                                // compared; rows of other OPs are never matched or
                                                // queued for deletion here.
                                                if (xml1.fields[14].records[j].val.StartsWith(str2))
                                                {
                                                    AjouteDebug("ADPublishOP même OP:"+ xml1.fields[14].records[j].val);
                                                    // When the destination row's field 1 is empty the
                                                    // match is on field 9 alone; otherwise field 10 must
                                                    // match and then field 6 decides. Empty destination
                                                    // values never match.
                                                    if (xml1.fields[1].records[j].val == "")
                                                    {
                                                        if (xml1.fields[9].records[j].val != "" && xml.fields[9].records[i].val == xml1.fields[9].records[j].val)
                                                        {
                                                            AjouteDebug("ADPublishOP même média["+j+"]="+ xml1.fields[9].records[j].val);
                                                            vraimentLeMeme = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (xml1.fields[10].records[j].val != "" && xml.fields[10].records[i].val == xml1.fields[10].records[j].val)
                                                        {
                                                            AjouteDebug("même titre pour xml["+i+"]="+ xml.fields[10].records[i].val+ " xml1["+ j + "]");
                                                            if (xml1.fields[6].records[j].val != "" && xml.fields[6].records[i].val == xml1.fields[6].records[j].val)
                                                            {
                                                                AjouteDebug("même date de publication");
                                                                vraimentLeMeme = true;
                                                            }
                                                            else
                                                            {
                                                                // Same field 10 but a different or empty field 6:
                                                                // the destination row's field 0 id is queued for
                                                                // deletion (0 if it does not parse), and since
                                                                // vraimentLeMeme stays false the source record may
                                                                // be pasted again.
                                                                if (deletedItems == null)
                                                                {
                                                                    deletedItems = new EmployeeDeleteList();
                                                                    deletedItems.databaseId = OPId;
                                                                    deletedItems.employeeIDs = new List<int>();
                                                                }
                                                                int xid5 = 0;
                                                                try
                                                                {
                                                                    xid5 = Int32.Parse(xml1.fields[0].records[j].val);
                                                                }
                                                                catch
                                                                {

                                                                }
                                                                AjouteDebug("ADPublishOP pas la même date de publication, on supprime:" + xid5);
                                                                deletedItems.employeeIDs.Add(xid5);
                                                            }
                                                        }
                                                    }
                                                }
                                                // A matching row only has its dates refreshed;
                                                // several matching rows are all updated.
                                                if (vraimentLeMeme)
                                                {
                                                    AjouteDebug("ADPublishOP vraiment le même");
                                                    vraimentLeDernier = false;
                                                    bool doSave2 = false;
                                                    // Field 5 holds the time conditions; trailing commas
                                                    // are trimmed before prendConditions parses them,
                                                    // and metConditions writes them back.
                                                    timeConditions mxl = prendConditions(v, xml1.fields[5].records[j].val.TrimEnd(','));
                                                    if (xml.startDate != "")
                                                    {
                                                        // A stored "not set" date is always overwritten,
                                                        // even by a "not set" value from a failed parse; any
                                                        // other stored date is overwritten only when it
                                                        // differs.
                                                        if (mxl.sd == new DateTime(2000, 1, 1))
                                                        {
                                                            doSave2 = true;
                                                            mxl.sd = mxlStartDate;
                                                        }
                                                        else
                                                        {
                                                            if (mxl.sd != mxlStartDate)
                                                            {
                                                                doSave2 = true;
                                                                mxl.sd = mxlStartDate;
                                                            }
                                                        }
                                                    }
                                                    if (xml.endDate != "")
                                                    {
                                                        if (mxl.ed == new DateTime(2000, 1, 1))
                                                        {
                                                            doSave2 = true;
                                                            mxl.ed = mxlEndDate;
                                                        }
                                                        else
                                                        {
                                                            if (mxl.ed != mxlEndDate)
                                                            {
                                                                doSave2 = true;
                                                                mxl.ed = mxlEndDate;
                                                            }
                                                        }
                                                    }
                                                    // Only a real change rewrites field 5, so unchanged
                                                    // destinations are not saved unless something is
                                                    // pasted.
                                                    if (doSave2)
                                                    {
                                                        xml1.fields[5].records[j].val = metConditions(v, mxl);
                                                        doSave1 = true;
                                                    }
                                                }
                                            }
                                        }
                                        if (vraimentLeDernier)
                                        {
                                            AjouteDebug("ADPublishOP ici curId=" + tempRadioId);
                                            // Pastes source row i into the destination with the
                                            // next id and number; both post-increment, so the next
                                            // pasted row gets the following values. emps is passed
                                            // in and returned, and a non-null result later
                                            // triggers the save.
                                            emps = masterDbPasteOtherTELREVEX1(v, origName1, databaseName, xml1, xml, i, myId++, tempRadioId, tempNumber++, emps, 0, true);
                                            bool doSave2 = false;
                                            // Because found is true, tempRadioId was set to the
                                            // row after the header, so the pasted row's field 8
                                            // and its OP tag in field 14 are written at that
                                            // position.
                                            int index = tempRadioId;
                                            if (index == -1)
                                            {
                                                index = xml1.fields[0].records.Count - 1;
                                            }
                                            xml1.fields[8].records[index].val = "true";
                                            xml1.fields[14].records[index].val = xml.fields[14].records[i].val;
                                            // A new row always takes the requested dates, whatever
                                            // it carried before.
                                            timeConditions mxl = prendConditions(v, xml1.fields[5].records[index].val.TrimEnd(','));
                                            if (xml.startDate != "")
                                            {
                                                mxl.sd = mxlStartDate;
                                                doSave2 = true;
                                            }
                                            if (xml.endDate != "")
                                            {
                                                mxl.ed = mxlEndDate;
                                                doSave2 = true;
                                            }
                                            if (doSave2)
                                            {
                                                xml1.fields[5].records[index].val = metConditions(v, mxl);
                                            }
                                            AjouteDebug("ADPublishOP ici2");
                                            // Moving the position by one puts the next pasted
                                            // source record in the following row, e.g. rows 3, 4,
                                            // 5 for three new records under a header at 2.
                                            if (tempRadioId != -1)
                                                tempRadioId++;
                                        }
                                    }
                                    if (emps != null || doSave1)
                                    {
                                        AjouteDebug("ADPublishOP ici3");
                                        // var1 is set to the row count as text just before saving.
                                        xml1.var1 = xml1.fields[0].records.Count + "";
                                        xml1.saveMyXML(origName1, true,false);
                                    }
                                    // deleteDatasFromTable3 is given the file path rather than
                                    // xml1, so it runs only after the save above; dbName is
                                    // "masterDb" from the file name.
                                    if (deletedItems != null)
                                    {
                                        string dbName = Path.GetFileNameWithoutExtension(origName1);
                                        deleteDatasFromTable3(v, origName1, deletedItems, true, dbName);
                                    }
                                    // Runs for every destination whose header was found, whether
                                    // or not anything changed.
                                    updateLastModifiedDate(v, OPId);
                                }
                                else
                                {
                                    AjouteDebug("ADPublishOP cannot load masterdb sub.xml");
                                }
                            }
                            else
                            {
                                AjouteDebug("ADPublishOP pas pu trouver Diffusion Playlist");
                                continue;
                            }
                        }
                    }
                    // Stamped with the current local time as "dd/MM/yyyy HH:mm" in fr-FR, then
                    // saved together with the new field 14 tags.
                    xml.publishedDate = System.DateTime.Now.ToString("dd/MM/yyyy HH:mm", provider);
                    xml.faitArgument();
                    xml.saveMyXML(databaseName, false, false);
                    return "OK";
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a bad base64 string or an out-of-range field index,
                // ends processing; destinations already saved stay changed.
                AjouteDebug("ADPublishOP Exception error1:" + ex.Message);
            }
            return null;
        }
        /// <summary>
        /// Removes from each listed destination every row whose field 9 record id equals the field
        /// 9 record id of any source record. Unlike ADPublishOP, it does not check dates or OPType
        /// first and does not filter on the OP tag. Returns "OK" after the loop and null after an
        /// exception.
        /// </summary>
        string ADPublishOPDelete(myViewBag v, int databaseId, myXML xml, string databaseName,string rootName)
        {
            try
            {
                System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
                AjouteDebug("ADPublishOPDelete databaseId=" + databaseId);

                // An invalid base64 OPType still throws here, so the method returns null before
                // anything is deleted.
                byte[] data = System.Convert.FromBase64String(xml.OPType);
                string s1 = System.Text.Encoding.UTF8.GetString(data);
                s1 = s1.Replace(' ', '_');
                string str1 = "Playlist : " + s1;
                string str2 = "OP:" + s1;

                data = System.Convert.FromBase64String(xml.playListIds);
                s1 = System.Text.Encoding.UTF8.GetString(data);
                AjouteDebug("ADPublishOPDelete  pids=" + s1);
                // As in ADPublishOP, Split returns at least one entry, so the loop below always
                // runs.
                List<string> files = s1.Split(';').ToList();

                if (files != null && files.Count > 0)
                {
                    AjouteDebug("ADPublishOPDelete files.Count=" + files.Count);
                    for (int fi = 0; fi < files.Count; fi++)
                    {
                        AjouteDebug("ADPublishOPDelete files[fi]=" + files[fi]);
                        List<string> f2 = files[fi].Split(',').ToList();
                        int mediaItemId2 = 0;
                        try
                        {
                            mediaItemId2 = Int32.Parse(f2[0]);
                        }
                        catch
                        {
                        }
                        string rootNameHead = getFullMediaItemName1(v, mediaItemId2, "");
                        rootNameHead = rootNameHead.TrimEnd('\\');
                        AjouteDebug("ADPublishOPDelete files[fi]=" + files[fi] + " id=" + mediaItemId2 + " name=" + f2[1] + " rootNameHead=" + rootNameHead);

                        if (rootNameHead == null || rootNameHead == "")
                        {
                            AjouteDebug("ADPublishOPDelete rootname1 empty for id=" + mediaItemId2);
                            continue;
                        }

                        List<MediaItems> items = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, mediaItemId2, null, "", false, "", false);
                        // Destination resolution is the same as in ADPublishOP: the last child
                        // named "diffusion" gives OPId, and 0 skips the entry.
                        if (items != null && items.Count > 0)
                        {
                            int OPId = 0;
                            int i = 0;
                            for (; i < items.Count; i++)
                            {
                                if (items[i].name.ToLower() == "diffusion")
                                {
                                    OPId = trouveMasterDbIdFromLevel(v, items[i].compteur);
                                }
                            }
                            AjouteDebug("ADPublishOPDelete OPId=" + OPId);
                            if (OPId != 0)
                            {
                                int i2 = 0;
                                EmployeeDeleteList deletedItems = null;

                                string origName1 = mediasDir + "\\misc\\Databases\\" + rootNameHead + "\\Diffusion\\masterDb.xml";
                                origName1 = origName1.TrimEnd('\\');
                                AjouteDebug("ADPublishOPDelete origName1=" + origName1 + " rootNameHead=" + rootName);
                                if (!File.Exists(origName1))
                                {
                                    AjouteDebug("ADPublishOPDelete doesn't exist " + origName1);
                                    continue;
                                }
                                myXML xml1 = new myXML();
                                xml1 = xml1.loadMyXML(origName1);
                                // A source with no records deletes nothing and leaves the
                                // last-modified date unchanged.
                                if (xml1 != null && xml1.fields != null && xml1.fields.Count >= 2 && xml.fields[0].records.Count > 0)
                                {
                                    for (i = 0; i < xml.fields[0].records.Count; i++)
                                    {
                                        // This compares the id property of the field 9 records,
                                        // not their text values.
                                        int mId = xml.fields[9].records[i].id;
                                        // Each destination row is scanned from last to first, so
                                        // the ids are queued in that order. A row whose field 9 id
                                        // is shared by several source records is queued once for
                                        // each of them.
                                        for (i2 = xml1.fields[0].records.Count - 1; i2 >= 0; i2--)
                                        {
                                            int mId2 = xml1.fields[9].records[i2].id;
                                            if (mId2 == mId)
                                            {
                                                if (deletedItems == null)
                                                {
                                                    deletedItems = new EmployeeDeleteList();
                                                    deletedItems.databaseId = OPId;
                                                    deletedItems.employeeIDs = new List<int>();
                                                }
                                                // The row's field 0 value is the id handed to the
                                                // delete; a value that does not parse is queued as
                                                // 0.
                                                int xid5 = 0;
                                                try
                                                {
                                                    xid5 = Int32.Parse(xml1.fields[0].records[i2].val);
                                                }
                                                catch
                                                {

                                                }
                                                AjouteDebug("ADPublishOP pas la même date de publication, on supprime:" + xid5);
                                                deletedItems.employeeIDs.Add(xid5);
                                            }
                                        }
                                    }
                                    // deleteDatasFromTable3 gets the file path and dbName
                                    // "masterDb", in the same way as in ADPublishOP.
                                    if (deletedItems != null )
                                    {
                                        string dbName = Path.GetFileNameWithoutExtension(origName1);
                                        deleteDatasFromTable3(v, origName1, deletedItems, true, dbName);
                                    }
                                    // Called even when no row matched.
                                    updateLastModifiedDate(v, OPId);
                                }
                                else
                                {
                                    AjouteDebug("ADPublishOPDelete cannot load masterdb sub.xml");
                                }
                            }
                            else
                            {
                                AjouteDebug("ADPublishOPDelete pas pu trouver Diffusion Playlist");
                                continue;
                            }
                        }
                    }
                    return "OK";
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("ADPublishOPDelete Exception error1:" + ex.Message);
            }
            return null;
        }
        /// <summary>
        /// Returns the strings "true" or "false", not a bool. "false" only when an element with
        /// this id has enabled set to false; a null or empty list, or a missing id, gives "true".
        /// With duplicate ids, any disabled one gives "false".
        /// </summary>
        string ADPublishCheckedElt_getValidate( List<ADPublishCheckedElt> devices,int id)
        {
            if (devices != null && devices.Count > 0)
            {
                for (int i = 0; i < devices.Count; i++)
                {
                    if (devices[i].id == id)
                    {
                        if (devices[i].enabled == false)
                            return "false";
                    }
                }
            }
            return "true";
        }
        /// <summary>
        /// Adds elt unless an element with the same id is already present, so ids stay unique; the
        /// list is changed in place and the same instance is returned. The empty-list branch adds
        /// just as the Any test would.
        /// </summary>
        List<ADPublishCheckedElt> ajouteAListeADPublishCheckedElt(ADPublishCheckedElt elt, List<ADPublishCheckedElt> devices)
        {
            if (devices.Count == 0)
            {
                devices.Add(elt);
            }
            else
            {
                bool exist = devices.Any(cus => cus.id == elt.id);
                if (!exist)
                {
                    devices.Add(elt);
                }
            }
            return devices;
        }
        // retourne le ADPublish courant (de l'OP) qui correspond au databaseId, si pas dans la liste on l'ajoute
        ADPublishOpMDB ADPublishOpMDB_find(myViewBag v, List<ADPublishOpMDB> myList, int databaseId)
        {
            // Linear search by id; with duplicate ids the first one wins.
            if (myList.Count > 0)
            {
                for (int i = 0; i < myList.Count; i++)
                {
                    if (myList[i].id == databaseId)
                    {
                        return myList[i];
                    }
                }
            }
            // A new entry is built and cached only when ADPublishOpMDB_get succeeds; a null result
            // is not cached, so a later call for the same id tries again.
            ADPublishOpMDB newOne = ADPublishOpMDB_get(v, databaseId);
            if (newOne != null)
            {
                myList.Add(newOne);
            }
            return newOne;
        }

        /// <summary>
        /// Builds an ADPublishOpMDB for databaseId: its folder path, its loaded xml and the
        /// non-zero media item ids from its playListIds. Returns null when the folder name is
        /// empty, the xml cannot be loaded, specialType is not 12 or 14, specialTypeParameter is
        /// empty or playListIds is empty after metArgument. An exception is logged but returns the
        /// partly filled object, which ADPublishOpMDB_find then caches.
        /// </summary>
        ADPublishOpMDB ADPublishOpMDB_get(myViewBag v, int databaseId)
        {
            ADPublishOpMDB newOne = new ADPublishOpMDB();
            newOne.id = databaseId;
            try
            {
                string rootNameHead = getFullMediaItemName1(v, databaseId, "");
                if (rootNameHead == null || rootNameHead == "")
                {
                    AjouteDebug("ADPublishOpMDB_get rootname emty for id=" + databaseId);
                    return null;
                }

                // Unlike ADPublishOP, no Diffusion\masterDb.xml is appended; the folder path
                // itself, without a trailing backslash, is what gets loaded.
                newOne.databaseName = mediasDir + "\\misc\\Databases\\" + rootNameHead;
                newOne.databaseName = newOne.databaseName.TrimEnd('\\');
                AjouteDebug("ADPublishOpMDB_get origName=" + newOne.databaseName + " rootName=" + rootNameHead);
                newOne.xml = newOne.xml.loadMyXML(newOne.databaseName);
                if (newOne.xml == null || newOne.xml.fields == null || newOne.xml.fields.Count < 2)
                {
                    AjouteDebug("ADPublishOpMDB_get cannot load masterdb.xml");
                    return null;
                }
                // Only these two specialType values are accepted; any other value returns null.
                if (newOne.xml.specialType != 12 && newOne.xml.specialType != 14)
                {
                    AjouteDebug("ADPublishOpMDB_get only for specialType=12 or 14");
                    return null;
                }
                if (newOne.xml.specialTypeParameter == "")
                {
                    AjouteDebug("ADPublishOpMDB_get cannot load masterdb1.xml");
                    return null;
                }
                AjouteDebug("ADPublish xml.specialTypeParameter=" + newOne.xml.specialTypeParameter);
                // playListIds is checked only after metArgument has run on the loaded xml, so this
                // call has to stay before the check.
                newOne.xml.metArgument();
                if (newOne.xml.playListIds == "")
                {
                    AjouteDebug("ADPublishOpMDB_get cannot load masterdb2.xml");
                    return null;
                }

                // Same "id,name" format as in ADPublishOP. Invalid base64 throws here and the
                // object is returned with whatever ids it already holds.
                byte[] data = System.Convert.FromBase64String(newOne.xml.playListIds);
                string s1 = System.Text.Encoding.UTF8.GetString(data);
                AjouteDebug("ADPublishOpMDB_get pids=" + s1);
                List<string> files = s1.Split(';').ToList();

                if (files != null && files.Count > 0)
                {
                    AjouteDebug("ADPublishOpMDB_get files.Count=" + files.Count);
                    for (int fi = 0; fi < files.Count; fi++)
                    {
                        AjouteDebug("ADPublishOpMDB_get files[fi]=" + files[fi]);
                        List<string> f2 = files[fi].Split(',').ToList();
                        int mediaItemId2 = 0;
                        try
                        {
                            mediaItemId2 = Int32.Parse(f2[0]);
                        }
                        catch
                        {
                        }
                        // Ids that are 0 or fail to parse are left out, so ids holds only non-zero
                        // values, in list order and possibly with duplicates.
                        if (mediaItemId2 != 0)
                        {
                            newOne.ids.Add(mediaItemId2);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("ADPublishOpMDB_get Exception error1:" + ex.Message);
            }
            // Returns newOne also after a caught exception, so callers cannot tell a failed load
            // from a complete one by null alone.
            return newOne;
        }
    }

}
