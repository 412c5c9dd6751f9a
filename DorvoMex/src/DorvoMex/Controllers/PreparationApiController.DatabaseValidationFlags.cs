/*
 * Keeps moderation state for master-database XML files stored under a Databases media folder, and
 * also holds a Yammer feed import and a multizone command writer. When a record is queued for
 * validation, a databaseValidation row is inserted or updated through the telrevexEVW SQL helpers.
 * The master db item's compteur is also added to a comma-separated list in the realName of its
 * DataBaseDirectory parent and each such ancestor. Removal deletes the row and takes the compteur
 * back out once no matching row remains. Validation promotes pending field values in masterDb.xml
 * and its sub-database files, then calls removal. Most methods catch every exception and log it
 * through AjouteDebug rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Web.Http;
using System.Xml;
using System.Globalization;
using Newtonsoft.Json;
using System.Text;
using DorvoMex.Models;
using QuaviZo.sources;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// renvoie les validations de bases de données accessibles par le modérateur, null si aucune.
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        private List<databaseValidation> getDatabaseValidationsAccessibleByModerator(myViewBag v)
        {
            AjouteDebug("getDatabaseLevelsAccessibleByModerator");
            List<int> Ids = new List<int>();

            try
            {
                if (v == null)
                    return null;
                // The moderator's starting database level comes from the user profile; 0 means
                // none is set, and the level then falls back to the id returned by
                // getRootMediaItemIDSQL for the current company.
                int i = v.telrevexUser.startingLevelDatabase;
                if (i == 0)                    
                    i = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getRootMediaItemIDSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID,5);
                AjouteDebug("getDatabaseLevelsAccessibleByModerator id=" + i);
                // The start level is seeded into Ids before the call below, which receives the
                // list by ref so it can append further level ids to the same list.
                Ids.Add(i);
                getDatabaseLevelsAccessibleByModerator(v, i, ref Ids);
                // The rows fetched here are not yet restricted to the moderator; the filter below
                // keeps only rows whose level is in Ids.
                List<databaseValidation> dbl = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getDatabaseValidationSQL(0,0,0);
                if (dbl != null && dbl.Count > 0 && Ids != null && Ids.Count > 0)
                {
                    AjouteDebug("getDatabaseLevelsAccessibleByModerator before dbl.Count=" + dbl.Count + " ids.Count=" + Ids.Count);
                    // Keeps a row only when its databaseLevelId equals one of the collected level
                    // ids. For example, with Ids {12, 40} and rows at levels 12, 33 and 40, the
                    // rows at 12 and 40 survive.
                    dbl = dbl.Where(a => Ids.Any(b => a.databaseLevelId == b)).ToList();
                    if (dbl != null && dbl.Count > 0)
                    {
                        // The comma-joined list of row ids built here is used only for the debug
                        // trace.
                        string s = "";
                        for (int j = 0; j < dbl.Count; j++)
                        {
                            if (s == "")
                                s += dbl[j].id;
                            else
                                s += "," + dbl[j].id;
                        }
                        AjouteDebug("getDatabaseLevelsAccessibleByModerator dbl count=" + dbl.Count + " ids=" + s);
                        return dbl;
                    }

                    AjouteDebug("getDatabaseLevelsAccessibleByModerator after dbl.Count=0");
                }
                else
                {
                    AjouteDebug("getDatabaseLevelsAccessibleByModerator dbl.Count=0 (1)");
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("getDatabaseLevelsAccessibleByModerator Exception error:" + ex.Message.ToString());
            }
            // Null is returned for a null view bag, when no rows exist, when no row matches a
            // reachable level, and after any exception, so callers must treat null as "nothing to
            // moderate".
            return null;

        }

        /// <summary>
        /// ajoute ou met à jour un enregistrement de data base validation dans la master db
        /// </summary>
        /// <param name="v"></param>
        /// <param name="name"></param>
        private void databaseValidationInsert(myViewBag v, string name, int idt, int type, string base64)
        {
            try
            {
                AjouteDebug("databaseValidationInsert name=" + name + " idt=" + idt + " type=" + type);
                string mediaItemName = name;
                string name2 = name.ToLower();
                // The search runs on a lower-cased copy so "Databases\" matches in any case, while
                // the substrings are taken from the original name. The +10 skips the ten
                // characters of "databases\". For example, "...\Databases\Shop\masterDb.xml" looks
                // up "Databases\Shop\masterDb.xml" and stores "Shop\masterDb.xml" as the database
                // name.
                int databasesIndex = name2.IndexOf("databases\\");
                if (databasesIndex != -1)
                {
                    int idmdb = getIDFromName(v, name.Substring(databasesIndex));
                    mediaItemName = name.Substring(databasesIndex + 10);
                    AjouteDebug("databaseValidationInsert idmdb=" + idmdb + " dbname=" + mediaItemName);
                    // getIDFromName returning 0 means the relative path did not resolve to a media
                    // item, and nothing is written.
                    if (idmdb != 0)
                    {
                        MediaItems mi_masterdb = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, idmdb);
                        if (mi_masterdb != null)
                        {
                            AjouteDebug("databaseValidationInsert MediaItem found " + mi_masterdb.name + " level=" + mi_masterdb.level);
                            // An existing row for this database and record id is updated in place.
                            // Only its type and Base64 payload change; name, ids and level keep
                            // the values they were created with.
                            List<databaseValidation> dbl = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getDatabaseValidationSQL(idmdb, idt, 2);
                            if (dbl != null && dbl.Count > 0)
                            {
                                AjouteDebug("databaseValidationInsert must Update!!!!!!!");
                                databaseValidation dbv = dbl[0];
                                dbv.type = type;
                                dbv.Param1 = base64;

                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.databaseValidationUpdateSQL(dbv);
                            }
                            else
                            {
                                AjouteDebug("databaseValidationInsert must create new");
                                databaseValidation dbv = new databaseValidation();
                                dbv.databaseName = mediaItemName;
                                dbv.type = type;

                                dbv.Param1 = base64;
                                dbv.databaseId = idmdb;
                                // The row's level is the master db item's parent level, which is
                                // what getDatabaseValidationsAccessibleByModerator filters on.
                                dbv.databaseLevelId = mi_masterdb.level;
                                dbv.recordId = idt;

                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.databaseValidationInsertSQL(dbv);
                            }
                            // Flags are set after both the update and the insert. This is harmless
                            // on repeat because the flag setter skips an id that is already
                            // listed.
                            databaseValidationUpdateLevelsSetFlag(v, mi_masterdb.level, mi_masterdb.compteur);


                        }
                        else
                        {
                            AjouteDebug("databaseValidationInsert cannot found mediaItem=" + name);
                        }
                    }
                    else
                    {
                        AjouteDebug("databaseValidationInsert cannot get id from " + name);
                    }
                }
                else
                {
                    AjouteDebug("databaseValidationInsert cannot found Databases");
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("databaseValidationInsert Exception=" + ex.Message);
            }
        }

        /// <summary>
        /// supprime un enregistrement de data base validation dans la master db
        /// </summary>
        /// <param name="v"></param>
        /// <param name="name"></param>
        private void databaseValidationRemove(myViewBag v, string name, int idt)
        {
            try
            {
                string mediaItemName = name;
                string name2 = name.ToLower();
                int databasesIndex = name2.IndexOf("databases\\");
                if (databasesIndex != -1)
                {
                    // The same case-insensitive "databases\" split as in the insert method
                    // resolves the master db media item id.
                    int idmdb = getIDFromName(v, name.Substring(databasesIndex));
                    mediaItemName = name.Substring(databasesIndex + 10);
                    if (idmdb != 0)
                    {
                        // After the delete, the query below checks what still remains for this
                        // database. Only when it returns nothing are the level flags cleared, so a
                        // level keeps the id while other entries are still found.
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.databaseValidationDeleteSQL(idmdb, idt, 1);
                        List<databaseValidation> dbl = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getDatabaseValidationSQL(idmdb, 0, 1);
                        if (dbl == null || dbl.Count == 0)
                        {
                            MediaItems mi_masterdb = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, idmdb);
                            if (mi_masterdb != null)
                            {
                                databaseValidationUpdateLevelsRemoveFlag(v, mi_masterdb.level, mi_masterdb.compteur);
                            }
                        }
                    }
                }
                else
                {
                    AjouteDebug("databaseValidationRemove cannot found Databases");
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("databaseValidationRemove Exception=" + ex.Message);
            }
        }

        /// <summary>
        /// ajoute l'id de la master db dans le flag de validation du niveau et de ses parents
        /// </summary>
        /// <param name="v"></param>
        /// <param name="level"></param>
        /// <param name="id"></param>
        private void databaseValidationUpdateLevelsSetFlag(myViewBag v, int level, int id)
        {
            try
            {
                AjouteDebug("databaseValidationUpdateLevelsSetFlag level=" + level + " id=" + id);
                MediaItems mi_level = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, level);
                // The chain is processed only through items that are directories (dirType 1) of
                // type DataBaseDirectory. Recursion stops at the first ancestor that is not one,
                // or at level 0.
                if (mi_level != null && mi_level.dirType == 1 && mi_level.type == (int)MediaItems.mediaItemType.DataBaseDirectory)
                {
                    AjouteDebug("databaseValidationUpdateLevelsSetFlag P1");
                    bool mustSave = false;
                    // realName on a database directory holds a comma-separated list of master db
                    // compteur values that need validation; an empty string means none.
                    if (mi_level.realName == "")
                    {
                        mi_level.realName = id.ToString();
                        mustSave = true;
                    }
                    else
                    {
                        // Each entry is parsed and compared with id. A loop that ends without a
                        // break leaves i equal to the count, which means id is absent.
                        List<string> where2 = mi_level.realName.Split(new char[] { ',' }).ToList<string>();
                        if (where2 == null || where2.Count == 0)
                        {
                            mi_level.realName = id.ToString();
                            mustSave = true;
                        }
                        else
                        {
                            int i = 0;
                            for (i = 0; i < where2.Count; i++)
                            {
                                int ii = 0;
                                try
                                {
                                    // An entry that cannot be parsed counts as 0, so it never
                                    // matches a nonzero id and is kept unchanged.
                                    ii = int.Parse(where2[i]);
                                }
                                catch
                                {

                                }
                                if (ii == id)
                                    break;
                            }
                            // Only a missing id is appended. For example, realName "7,15" with id
                            // 22 becomes "7,15,22", while id 15 leaves it untouched and causes no
                            // save.
                            if (i >= where2.Count)
                            {
                                mi_level.realName += "," + id;
                                mustSave = true;
                            }
                        }
                    }
                    if (mustSave)
                    {
                        AjouteDebug("databaseValidationUpdateLevelsSetFlag level=" + mi_level.compteur + " realname=" + mi_level.realName);
                        // Only a changed list is written back, stamped with the current user's
                        // Compteur.
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateModifsMediaItems(mi_level, v.telrevexUser.Compteur);
                    }
                    // mi_level.level is the parent's id, so the same id is pushed up the tree.
                    // Every qualifying ancestor is checked even when this level needed no change.
                    if (mi_level.level != 0)
                    {
                        databaseValidationUpdateLevelsSetFlag(v, mi_level.level, id);
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("databaseValidationUpdateLevelsSetFlag Exception=" + ex.Message);
            }
        }

        /// <summary>
        /// retire l'id de la master db du flag de validation du niveau et de ses parents
        /// </summary>
        /// <param name="v"></param>
        /// <param name="level"></param>
        /// <param name="id"></param>
        private void databaseValidationUpdateLevelsRemoveFlag(myViewBag v, int level, int id)
        {
            try
            {
                // Walks the same ancestor chain as the flag setter, under the same directory-type
                // conditions.
                MediaItems mi_level = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, level);
                if (mi_level != null && mi_level.dirType == 1 && mi_level.type == (int)MediaItems.mediaItemType.DataBaseDirectory)
                {
                    bool mustSave = false;
                    if (mi_level.realName != "")
                    {
                        List<string> where2 = mi_level.realName.Split(new char[] { ',' }).ToList<string>();
                        if (where2 != null && where2.Count > 0)
                        {
                            int i = 0;
                            for (i = 0; i < where2.Count; i++)
                            {
                                int ii = 0;
                                try
                                {
                                    // Unparsable entries become 0 and are never removed for a
                                    // nonzero id.
                                    ii = int.Parse(where2[i]);
                                }
                                catch
                                {

                                }
                                if (ii == id)
                                {
                                    // Only the first matching entry is removed, and the loop stops
                                    // there.
                                    where2.RemoveAt(i);
                                    mustSave = true;
                                    break;
                                }
                            }
                            if (mustSave)
                            {
                                // The list is rebuilt from the remaining entries joined by commas.
                                // For example, "7,15,22" without 15 becomes "7,22", and removing
                                // the last entry leaves an empty string.
                                mi_level.realName = "";
                                if (where2.Count > 0)
                                {
                                    for (i = 0; i < where2.Count; i++)
                                    {
                                        if (mi_level.realName != "")
                                            mi_level.realName += ",";
                                        mi_level.realName += where2[i].ToString();
                                    }
                                }
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateModifsMediaItems(mi_level, v.telrevexUser.Compteur);
                            }
                        }
                    }
                    // Recursion to the parent happens whether or not this level changed, so an id
                    // is removed from every ancestor that lists it.
                    if (mi_level.level != 0)
                    {
                        databaseValidationUpdateLevelsRemoveFlag(v, mi_level.level, id);
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("databaseValidationUpdateLevelsSetFlag Exception=" + ex.Message);
            }
        }

        /// <summary>
        /// Promotes the pending values of record i. For each field whose record has mfl set, it
        /// copies mval, mid and mvign into val, id and vign and clears mfl. It returns true if any
        /// field changed. Every field's record list must have an entry at index i.
        /// </summary>
        private bool databaseValidationValidateDatabaseOne(myViewBag v, myXML res, int i)
        {
            bool mustSaveSubDB = false;
            for (int j = 0; j < res.fields.Count; j++)
            {
                TELREVEXField tvtfield = new TELREVEXField();
                if (res.fields[j].records[i].mfl)
                {
                    mustSaveSubDB = true;
                    res.fields[j].records[i].mfl = false;
                    res.fields[j].records[i].val = res.fields[j].records[i].mval;
                    res.fields[j].records[i].id = res.fields[j].records[i].mid;
                    res.fields[j].records[i].vign = res.fields[j].records[i].mvign;
                }
            }
            return mustSaveSubDB;
        }

        /// <summary>
        /// try to validate a database
        /// </summary>
        /// <param name="v"></param>
        /// <param name="mi"></param>
        private void databaseValidationValidateDatabase(myViewBag v, MediaItems mi)
        {
            try
            {
                CultureInfo ci = new CultureInfo("fr-FR");

                // The master db path is rebuilt from the item's full media name, with the trailing
                // backslash trimmed, under mediasDir\misc\Databases.
                string lastName = getFullMediaItemName1(v, mi.level, mi.name);
                lastName = lastName.TrimEnd(new char[] { '\\' });
                string fileName = mediasDir + "\\misc\\Databases\\" + lastName;
                if (!System.IO.File.Exists(fileName))
                {
                    AjouteDebug("databaseValidationValidateDatabase database doesn't exist " + fileName);
                    return;
                }
                myXML res = new myXML();
                res = res.loadMyXML(fileName);
                // A file with fewer than two fields or no records is left alone. The record count
                // of field 0 drives the loop below.
                if (res == null || res.fields == null || res.fields.Count < 2 || res.fields[0].records == null || res.fields[0].records.Count == 0)
                {
                    AjouteDebug("databaseValidationValidateDatabase no record or problem for " + fileName);
                    return;
                }
                bool databaseWasModified = false;
                int fbId = 0;
                for (int i = 0; i < res.fields[0].records.Count; i++)
                {
                    // Field 7 holds the record's validation state as a data URI. The 28 characters
                    // skipped are exactly the "data:application/xml;base64," prefix, and the rest
                    // is decoded as Base64 UTF-8 XML into a recordValidation.
                    if (res.fields[7].records[i].val.StartsWith("data:application/xml;base64,"))
                    {
                        string tmp2 = res.fields[7].records[i].val.Substring(28);
                        byte[] mybyte = System.Convert.FromBase64String(tmp2);
                        tmp2 = System.Text.Encoding.UTF8.GetString(mybyte);

                        recordValidation rv = new recordValidation();
                        rv = rv.loadFromString(tmp2);
                        // mustValidateNewRecord values 1 and 3 both mean the record is pending.
                        // After validation the value is set to 2, so a record is promoted only
                        // once.
                        if (rv != null && ( (rv.mustValidateNewRecord == 1) || (rv.mustValidateNewRecord == 3) ))
                        {
                            AjouteDebug("databaseValidationValidateDatabase database " + fileName + " mustValidate record " + res.fields[0].records[i].val);
                            // Field 1 names an optional sub-database file in the same folder, with
                            // ".xml" appended, whose pending values are promoted along with the
                            // parent record.
                            string subDatabaseName = res.fields[1].records[i].val;

                            if (subDatabaseName != "")
                            {

                                string sousDatabase = Path.GetDirectoryName(fileName) + "\\" + subDatabaseName + ".xml";
                                AjouteDebug("databaseValidationValidateDatabase sousDatabase=" + sousDatabase);
                                if (System.IO.File.Exists(sousDatabase))
                                {
                                    myXML res2 = new myXML();
                                    res2 = res2.loadMyXML(sousDatabase);
                                    if (res2 == null || res2.fields == null || res2.fields.Count < 2 || res2.fields[0].records == null || res2.fields[0].records.Count == 0)
                                    {
                                    }
                                    else
                                    {
                                        AjouteDebug("databaseValidationValidateDatabase P1");
                                        bool subMustSave = false;
                                        // Every record of the sub-database is promoted, not just
                                        // one. The file is saved once, and only if at least one
                                        // record changed.
                                        for (int ii = 0; ii < res2.fields[0].records.Count; ii++)
                                        {
                                            if (databaseValidationValidateDatabaseOne(v, res2, ii))
                                                subMustSave = true;
                                        }
                                        if (subMustSave)
                                        {
                                            AjouteDebug("databaseValidationValidateDatabase save!");
                                            res2.saveMyXML(sousDatabase, false, false);
                                            if (res2.error != "")
                                            {
                                                AjouteDebug("!!!! saveMyXMLP13 for name=" + sousDatabase + " Error=" + res2.error);
                                            }
                                        }
                                    }
                                }
                            }
                            // The main record's own pending values are promoted. The return value
                            // is not needed because the record is counted as modified regardless.
                            databaseValidationValidateDatabaseOne(v, res, i);
                            // Field 8 is set to "true" for each record validated here.
                            res.fields[8].records[i].val = "true";


                            rv.mustValidateNewRecord = 2;
                            rv.telrevexConsentby = v.telrevexUser.Name;
                            rv.telrevexConsentbyEmail = v.telrevexUser.email;
                            // The consent stamp uses the fr-FR short date pattern (day/month/year)
                            // followed by hours and minutes.
                            rv.telrevexConsentbyDate = DateTime.Now.ToString(ci.DateTimeFormat.ShortDatePattern + " HH:mm");

                            var myString2 = SerializeObject(rv);
                            byte[] myByte2 = System.Text.Encoding.UTF8.GetBytes(myString2);
                            String base64 = System.Convert.ToBase64String(myByte2);

                            // The updated state is written back with the same data-URI prefix, so
                            // a later pass reads it as not pending.
                            res.fields[7].records[i].val = "data:application/xml;base64," + base64;

                            // Called once per validated record. It deletes the matching validation
                            // row and clears level flags when none remain.
                            databaseValidationRemove(v, fileName, mi.compteur);
                            if (fbId == 0)
                            {
                                try
                                {
                                    // fbId takes the field 0 value of the first validated record
                                    // that parses as an integer. A record whose value fails to
                                    // parse leaves it 0, so a later one can fill it.
                                    fbId = int.Parse(res.fields[0].records[i].val);
                                }
                                catch
                                {

                                }
                            }
                            databaseWasModified = true;
                        }

                    }
                }
                if (databaseWasModified)
                {
                    // The master file is saved only when some record was validated, and a log
                    // entry is written before the save error is checked.
                    res.saveMyXML(fileName, false, false);
                    saveLogForMDB(v, res, fileName, lastName, "databaseValidationValidateDatabase count=" + res.fields[0].records.Count, v.telrevexUser, "");
                    if (res.error != "")
                    {
                        AjouteDebug("!!!! saveMyXMLP16 for name=" + fileName + " Error=" + res.error);
                    }
                    int idMasterDb = 0;
                    try
                    {
                        // var5 of the loaded file is parsed as the master db id; a missing or
                        // non-numeric value gives 0.
                        idMasterDb = int.Parse(res.var5);
                    }
                    catch
                    {

                    }
                    sendCommandEveryWhereMasterDbUpdateCounters(v, mi.compteur, idMasterDb, fbId);
                }

            }
            catch (Exception ex)
            {
                AjouteDebug("databaseValidationValidateDatabase Exception=" + ex.Message);

            }

        }
        /// <summary>
        /// valide toutes les bases de données sous un niveau
        /// </summary>
        /// <param name="v"></param>
        /// <param name="level"></param>
        private void databaseValidationValidateAllDatabases(myViewBag v, int level)
        {
            try
            {
                // Only DataBaseDirectory folders are walked. A subfolder of another type is
                // rejected by the check at the start of the recursive call.
                MediaItems mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, level);
                if (mi != null && mi.dirType == 1 && mi.type == (int)MediaItems.mediaItemType.DataBaseDirectory)               
                {
                    List<MediaItems> mis = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, level, null, "", false, "",false);
                    if (mis != null && mis.Count > 0)
                    {
                        for (int i = 0; i < mis.Count; i++)
                        {
                            if (mis[i].dirType == 1)
                            {
                                databaseValidationValidateAllDatabases(v, mis[i].compteur);
                            }
                            else
                            {
                                // Within a database folder only files named masterDb.xml, in any
                                // case, are validated; other files are skipped.
                                if (String.Compare(mis[i].name, "masterDb.xml", StringComparison.OrdinalIgnoreCase)==0)
                                {
                                    databaseValidationValidateDatabase(v, mis[i]);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                AjouteDebug("databaseValidationValidateAllDatabases Exception=" + ex.Message);

            }

        }

        /// <summary>
        /// nettoie tous les DataBasesValidation
        /// </summary>
        /// <param name="v"></param>
        /// <param name="level"></param>
        private void databaseValidationClearAllFlags(myViewBag v, int level)
        {
            try
            {
                MediaItems mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, level);
                if (mi != null && mi.dirType == 1 && mi.type == (int)MediaItems.mediaItemType.DataBaseDirectory)
                {
                    // Validation rows are deleted using this item's parent level before its own
                    // flag list is emptied.
                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.databaseValidationDeleteSQL(mi.level, 0, 2);
                    // realName is saved only when it actually held a list, which avoids an update
                    // per untouched folder.
                    if (mi.realName != "")
                    {
                        mi.realName = "";
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateModifsMediaItems(mi, v.telrevexUser.Compteur);
                    }
                    List<MediaItems> mis = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, level, null, "", false, "",false);
                    if (mis != null && mis.Count > 0)
                    {
                        for (int i = 0; i < mis.Count; i++)
                        {
                            // Recursion visits subdirectories only; their type is checked again at
                            // the start of the call.
                            if (mis[i].dirType == 1)
                            {
                                databaseValidationClearAllFlags(v, mis[i].compteur);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                AjouteDebug("databaseValidationClearAllFlags Exception=" + ex.Message);

            }

        }

        private string getYammer(myViewBag v, FacebookParams fp, FacebookElt fe)
        {
            AjouteDebug("getYammer fe.pageId=" + fe.pageId);
            string pageId = fe.pageId;
            string fbToken = fe.token;
            try
            {
                CultureInfo ci = new CultureInfo("fr-FR");
                DateTime today = DateTime.Now;
                DateTime validDate = fe.tokenDate;
                // The token is treated as valid for 59 days after tokenDate. Past that, the error
                // text records the date it lapsed and no request is sent.
                validDate = validDate.AddDays(59);
                // lastDone is stamped on both objects before any check, so a failed attempt also
                // counts as done.
                fe.lastDone = DateTime.Now;
                fp.lastDone = DateTime.Now;
                if (validDate < today)
                {
                    fe.error = "le token n'est plus valide depuis le " + validDate.ToString(ci.DateTimeFormat.ShortDatePattern + " HH:mm");
                    return "error: token not valid";
                }

                seLogerPictures pl = null;
                // root is the local cache folder for this page and url the matching TELREVEXCloud
                // path. Picture file names are built the same way under both.
                string root = mediasDir + "\\misc\\cache\\rss\\" + pageId;
                string url = "TELREVEXCloud:/Medias/misc/cache/rss/" + pageId;
                AjouteDebug("getYammer pageID=" + pageId + " root=" + root);
                WebClient client = new WebClient();

                string content = "";
                string url2 = "";
                // The user's own feed is read unless a community is set, in which case that
                // group's messages are read instead.
                url2 = "https://api.yammer.com/api/v1/messages/my_feed.json";
                if (fe.yammerCommunity != null && fe.yammerCommunity != "")
                {
                    url2 = "https://api.yammer.com/api/v1/messages/in_group/" + fe.yammerCommunity + ".json";
                }

                WebRequest request = WebRequest.Create(url2);
                request.ContentType = "application/json";
                // add authorization header to the request
                request.Headers["Authorization"] = "Bearer " + fbToken;
                putProxySettings(v, request);
                YammerHead yh = null;
                try

                {
                    WebResponse response = request.GetResponse();
                    Stream datastream = response.GetResponseStream();
                    StreamReader reader = new StreamReader(datastream, Encoding.UTF8);
                    content = reader.ReadToEnd();
                    AjouteDebug("getYammer content=" + content);
                    // The YammerHead result is only written to the debug log. The items below come
                    // from parsing the same content again as instagramHead.
                    yh = JsonConvert.DeserializeObject<YammerHead>(content);

                }
                catch (WebException ex)
                {
                    if (ex.Message != null)
                    {
                        AjouteDebug("getYammer catch error2: " + ex.Message);
                    }
                    // An HTTP error body is parsed as a FacebookErrorHead. Code 190 marks the
                    // element doNotUse and returns "error: token expired". Another parsed code
                    // returns its message, and an unparsable body falls through to the generic
                    // error.
                    if (ex.Response != null)
                    {
                        AjouteDebug("getYammer catch error3: " + ex.Response);
                        content = new System.IO.StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                        FacebookErrorHead Yammererrorhead = JsonConvert.DeserializeObject<FacebookErrorHead>(content);
                        if (Yammererrorhead != null)
                        {
                            fe.errorCode = Yammererrorhead.error.code;
                            fe.error = Yammererrorhead.error.message;
                            if (Yammererrorhead.error.code == 190)
                            {
                                fe.doNotUse = true;
                                return "error: token expired";
                            }
                            else
                                return "error: " + fe.error;
                        }
                        else
                            fe.error = "error: cannot read Facebook error";
                    }
                    return "error: unknow error 2";

                }


                AjouteDebug("getYammer après");
                AjouteDebug("getYammer yh=" + SerializeObject(yh));



                if (true)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    XmlNode rootTVTRSS = xmlDoc.CreateElement("TVTRSS");
                    XmlNode itemsTVTRSS = xmlDoc.CreateElement("Items");

                    var cit = JsonConvert.DeserializeObject<instagramHead>(content);
                    if (cit != null && cit.data != null)
                    {
                        AjouteDebug("instagram1 cit.data.count=" + cit.data.Count());
                        pl = new seLogerPictures();
                        // The picture list maps source ids and URLs to numbered local files. When
                        // it cannot be loaded or is empty, the pictures folder is passed to
                        // seLogerFaitMenage and a fresh list is started.
                        pl = pl.load(root + "\\picturesList.xml");
                        if (pl == null || pl.slFieldps.Count == 0)
                        {
                            seLogerFaitMenage(root + "\\pictures");
                            pl = new seLogerPictures();
                        }
                        // on n'a pas réussi à lire le fichier, il y a une suite de répétitions sur le fichier
                        if (pl.max > 100)
                        {
                            seLogerFaitMenage(root + "\\pictures");
                            pl = new seLogerPictures();
                        }

                        foreach (var element in cit.data)
                        {
                            XmlNode item1 = xmlDoc.CreateElement("Item");
                            // The "r" format gives the RFC 1123 date form used for pubDate.
                            string published = element.timestamp.ToString("r");
                            string title = "";
                            string url1 = "";
                            AjouteDebug("");
                            if (element.caption != null)
                            {
                                AjouteDebug("texte: " + element.caption);
                                title = element.caption;
                            }
                            // A picture already recorded under this element id reuses its stored
                            // URL, so it is not downloaded again.
                            slFieldP oo = retourneSlFieldFromFbId(pl, element.id);
                            if (oo != null)
                            {
                                url1 = oo.url;
                            }
                            else
                            {
                                string end = "";
                                // The extension is taken from the five characters before '?',
                                // starting at the first '.' among them. For example,
                                // ".../abc.jpg?x=1" yields "c.jpg", then ".jpg". A URL without '?'
                                // gets no extension.
                                int charIndex = element.media_url.IndexOf('?');
                                if (charIndex != -1)
                                {
                                    end = element.media_url.Substring(charIndex - 5, 5);
                                    AjouteDebug("ext1" + end);
                                    charIndex = end.IndexOf('.');
                                    if (charIndex != -1)
                                    {
                                        end = end.Substring(charIndex);
                                        AjouteDebug("ext2" + end);
                                        charIndex = end.IndexOf('?');
                                        if (charIndex != -1)
                                        {
                                            end = end.Substring(0, charIndex);
                                            AjouteDebug("ext3" + end);
                                        }
                                    }
                                }
                                // A nonzero result is the existing file number for this media URL,
                                // so the file is reused under that number.
                                int ii = retourneNumeroImage(pl, element.media_url, root);
                                if (ii != 0)
                                {
                                    url1 = url + "/pictures/dcfile" + ii + end;
                                }
                                else
                                {
                                    // A new number is taken from max and the file is downloaded.
                                    // It is added to the list only if the file exists afterwards,
                                    // with a fixed 1920x1080 size recorded.
                                    pl.max++;
                                    url1 = url + "/pictures/dcfile" + pl.max + end;
                                    string toDownload = root + "\\pictures\\dcfile" + pl.max + end;
                                    creeTousDirectory(toDownload);
                                    downloadFile(v, element.media_url, toDownload, false);
                                    if (System.IO.File.Exists(toDownload))
                                    {
                                        slFieldP newPicture = new slFieldP();
                                        newPicture.num = pl.max;
                                        newPicture.original = element.media_url;
                                        newPicture.fbId = element.id;
                                        newPicture.width = 1920;
                                        newPicture.height = 1080;
                                        newPicture.url = url1;
                                        pl.slFieldps.Add(newPicture);
                                    }

                                }

                            }

                            // Each item always has the same seven children in this order.
                            // Description, Category, Link and Rights stay empty, and title and
                            // Enclosure are filled only when known.
                            XmlNode node1 = xmlDoc.CreateElement("title");
                            if (title != "")
                                node1.InnerText = title;
                            item1.AppendChild(node1);
                            node1 = xmlDoc.CreateElement("Description");
                            item1.AppendChild(node1);
                            node1 = xmlDoc.CreateElement("Category");
                            item1.AppendChild(node1);
                            node1 = xmlDoc.CreateElement("Link");
                            item1.AppendChild(node1);
                            node1 = xmlDoc.CreateElement("Enclosure");
                            if (url1 != "")
                                node1.InnerText = url1;
                            item1.AppendChild(node1);
                            node1 = xmlDoc.CreateElement("pubDate");
                            node1.InnerText = published;
                            item1.AppendChild(node1);
                            node1 = xmlDoc.CreateElement("Rights");
                            node1.InnerText = "";
                            item1.AppendChild(node1);

                            itemsTVTRSS.AppendChild(item1);

                            AjouteDebug("instagram1 serialize:" + SerializeObject(itemsTVTRSS));
                        }
                    }
                    else
                        AjouteDebug("instagram1 cit null or no datas");


                    rootTVTRSS.AppendChild(itemsTVTRSS);
                    xmlDoc.AppendChild(rootTVTRSS);
                    string file1 = root + "\\recordset.xml";
                    if (System.IO.File.Exists(file1))
                    {
                        try
                        {
                            XmlDocument xmlDoc2 = new XmlDocument();
                            xmlDoc2.Load(file1);

                            // An unchanged feed returns early without rewriting recordset.xml or
                            // the picture list. A recordset that fails to load is simply
                            // overwritten.
                            if (xmlDoc.OuterXml == xmlDoc2.OuterXml)
                            {
                                AjouteDebug("facebook same file");
                                return "OK";
                            }
                        }
                        catch
                        {

                        }
                    }
                    creeTousDirectory(file1);
                    // The recordset is saved before the picture list, and both sit under the
                    // page's cache root.
                    xmlDoc.Save(file1);
                    if (pl != null)
                        pl.save(root + "\\picturesList.xml");
                    return "OK";
                }
            }
            catch (Exception ex)
            {
                // Any other failure stores the exception message on the element and returns it
                // with an "error2:" prefix.
                if (ex.Message != null)
                {
                    fe.error = ex.Message;
                    AjouteDebug("getFacebook catch error: " + ex.Message);
                    return "error2:" + ex.Message;
                }
            }
            // Reached only when the caught exception has a null message.
            return "error: unknown error";
        }

        /// <summary>
        /// Saves a multizone command file into the caller's own multizone folder. command1 is the
        /// target TELREVEXCloud URL and command2 the Base64 UTF-8 content. The outcome is returned
        /// in command1, "OK" or an "Error: ..." text, and command2 is then emptied.
        /// </summary>
        private TELREVEXAwesomiumParams saveMultizoneCommand(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                AjouteDebug("saveMultizoneCommand");
                // A missing user or an empty email both yield the same "Error: Unknown" reply.
                if (v == null || v.telrevexUser == null)
                {
                    telrevexParams.command1 = "Error: Unknown";
                    telrevexParams.command2 = "";
                    return telrevexParams;
                }
                if (v.userEmail == "")
                {
                    telrevexParams.command1 = "Error: Unknown";
                    telrevexParams.command2 = "";
                    return telrevexParams;
                }
                // Without the MultizoneCommandSave right, the low four bits of webAccessval1 must
                // equal 1. For example, 0x21 passes and 0x22 is refused.
                if (v.telrevexUser.R.rights[(int)TELREVEXRight.MultizoneCommandSave] == 0)
                {
                    int tmp = v.telrevexUser.webAccessval1 & 0xf;
                    if ((v.telrevexUser.webAccessval1 & 0xf) != 1) // only for playlist admin and airport admin
                    {
                        telrevexParams.command1 = "Error: Only admins or playlistAdmins can save multizone Commands";
                        telrevexParams.command2 = "";
                        return telrevexParams;
                    }
                }
                // The target URL and the content are both required; either being null or empty is
                // refused.
                if (telrevexParams.command1 == null || telrevexParams.command1 == "" || telrevexParams.command2 == null || telrevexParams.command2 == "")
                {
                    telrevexParams.command1 = "Error: params empty";
                    telrevexParams.command2 = "";
                    return telrevexParams;
                }
                AjouteDebug("saveMultizoneCommand telrevexParams.command1" + telrevexParams.command1 + " telrevexParams.command2=" + telrevexParams.command2);
                if (v.telrevexUser.startingLevelmz == "")
                {
                    telrevexParams.command1 = "Error: no multizone directory in user parameters";
                    telrevexParams.command2 = "";
                    return telrevexParams;
                }
                string rootUrl = "TELREVEXCloud:/Medias/multizones/_default";
                // Any target whose text contains the default multizone path, in any case, is
                // refused before the user prefix is checked.
                if (telrevexParams.command1.ToLower().Contains(rootUrl.ToLower()))
                {
                    telrevexParams.command1 = "Error: cannot save in default multizone directory.";
                    telrevexParams.command2 = "";
                    return telrevexParams;
                }
                // The allowed prefix is the user's startingLevelmz written in URL form:
                // backslashes become slashes and spaces become %20. For example "Site A\Hall"
                // gives "TELREVEXCloud:/Medias/multizones/Site%20A/Hall". The comparison ignores
                // case.
                rootUrl = "TELREVEXCloud:/Medias/multizones/" + v.telrevexUser.startingLevelmz;
                rootUrl = rootUrl.Replace('\\', '/');
                rootUrl = rootUrl.Replace(" ", "%20");
                AjouteDebug("saveMultizoneCommand rootUrl2=" + rootUrl);
                if (!telrevexParams.command1.ToLower().StartsWith(rootUrl.ToLower()))
                {
                    telrevexParams.command1 = "Error: cannot save in another root directory.";
                    telrevexParams.command2 = "";
                    return telrevexParams;
                }

                // The part of the URL after the allowed prefix is appended to the user's physical
                // multizone folder. Slashes become backslashes and only %20 is decoded. For
                // example, ".../multizones/Site%20A/Hall/cmd.txt" with level "Site A\Hall" gives
                // mediasDir\multiZones\Site A\Hall\cmd.txt.
                string source = telrevexParams.command1.Substring(rootUrl.Length);
                source = mediasDir + "\\multiZones\\" + v.telrevexUser.startingLevelmz + source;
                source = source.Replace('/', '\\');
                source = source.Replace("%20", " ");
                source = sanitizeFilename(source);
                AjouteDebug("saveMultizoneCommand source=" + source);
                // The check is repeated on fully resolved paths, so ".." segments are collapsed
                // before comparing. The trailing backslash keeps a sibling such as "Hall2" from
                // matching "Hall", and the length test refuses the folder itself.
                string userMultizoneDir = Path.GetFullPath((mediasDir + "\\multiZones\\" + v.telrevexUser.startingLevelmz).Replace('/', '\\')).TrimEnd('\\') + "\\";
                string fullSource = Path.GetFullPath(source);
                if (!fullSource.StartsWith(userMultizoneDir, StringComparison.OrdinalIgnoreCase) || fullSource.Length <= userMultizoneDir.Length)
                {
                    telrevexParams.command1 = "Error: cannot save in another root directory.";
                    telrevexParams.command2 = "";
                    return telrevexParams;
                }
                // Invalid Base64 throws here and ends in the generic "error" reply.
                byte[] mybyte = System.Convert.FromBase64String(telrevexParams.command2);
                string s1 = System.Text.Encoding.UTF8.GetString(mybyte);
                AjouteDebug("saveMultizoneCommand s1=" + s1);
                creeTousDirectory(source);

                // Any existing file is overwritten. The text decoded from UTF-8 is written with
                // the system default encoding.
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(source, false, System.Text.Encoding.Default))
                {
                    sw.Write(s1);
                }
                telrevexParams.command1 = "OK";
                telrevexParams.command2 = "";
                return telrevexParams;
            }
            catch (Exception ex)
            {
                AjouteDebug("saveMultizoneCommand Exception error:" + ex.Message);
            }
            // After an exception, command1 is set to "error" while command2 keeps the content that
            // was sent.
            telrevexParams.command1 = "error";
            return telrevexParams;
        }


    }
}
