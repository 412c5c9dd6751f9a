/*
 * Saves edits from a table-definition form into the XML definition file of a named database and
 * pushes the consequences to SQL media items and devices. saveDefinitionsTable loads the XML
 * through myXML and compares each incoming TelrevexAngTable value with the stored one. It copies
 * any differences across, with booleans going into positions of flag1 or flag2 through the helper.
 * While doing so it tracks whether anything changed, which decides whether the file is rewritten,
 * and whether the change must be resent, which for masterDb triggers
 * sendCommandEveryWhereMasterDbUpdateCounters after the save. Title changes and a mustUpdateModels
 * request also update SQL media items and, through findAllSameModel, databases sharing the model.
 */
using System;
using System.Web;
using DorvoMex.Models;
using QuaviZo.sources;
using System.Security.Cryptography;
using System.IO;
using System.Net.Mail;
using System.Configuration;
using System.Globalization;
using System.Web.Http;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Data.SqlServerCe;
using System.Web.Hosting;
using System.Web.SessionState;
using DevExpress.Spreadsheet;
using Google.Apis.Drive.v2;
using Google.Apis.Calendar.v3;
using Google.Apis.Drive.v2.Data;
using System.Runtime.Caching;
using Microsoft.Exchange.WebServices.Data;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Linq;
using System.ServiceProcess;
using Newtonsoft.Json.Linq;


namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : System.Web.Http.ApiController
    {
        /// <summary>
        /// Returns a string starting with "error:" on every failure path. Otherwise it returns an
        /// empty string when nothing needed saving, or the saved file's last write time formatted
        /// as dd/MM/yyyy HH:mm:ss in fr-FR.
        /// </summary>
        private string saveDefinitionsTable(myViewBag v, string name1, TelrevexAngTable def)
        {
            // Stays empty unless the XML is rewritten, so callers receive an empty string for an
            // unchanged definition.
            string modif = "";
            // Database id from getIDFromName, looked up lazily and cached. Whichever later block
            // needs it first fills it in, and the others reuse it while it is non-zero.
            int dbId = 0;
            // For name1 "shop" this is mediasDir + "\misc\Databases\shop.xml"; the .xml extension
            // is always appended here.
            string fileName = mediasDir + "\\misc\\Databases\\" + name1 + ".xml";
            try
            {
                // Set only for the masterDb file. It enables the rubriques reconciliation and the
                // device notification after saving.
                bool resynchro = false;
                // Raised by changes that affect what devices display. Title, themeId, canvaType,
                // the multicast bit, param and the preview date update the file but leave this
                // false.
                bool resend = false;
                // Receives the previous specialTypeParameter only when that parameter changes, so
                // handleModifSpecialType18 sees an empty string when it did not.
                string oldRS = "";

                // Both paths are resolved before comparison, so a name1 containing "..\" that
                // climbs out of the Databases folder fails the prefix test and is rejected before
                // any file access.
                string databasesFullDir = Path.GetFullPath(mediasDir + "\\misc\\Databases\\");
                if (!Path.GetFullPath(fileName).StartsWith(databasesFullDir, StringComparison.OrdinalIgnoreCase))
                {
                    AjouteDebug("saveDefinitionsTable invalid name for " + fileName);
                    return "error: invalid name";
                }

                // The comparison is case-insensitive, so "MASTERDB" also enables resynchro.
                string name2 = Path.GetFileNameWithoutExtension(fileName);
                if (string.Compare(name2, "masterDb", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    resynchro = true;
                }
                myXML field = new myXML();
                field = field.loadMyXML(fileName);
                // A definition file that fails to load or has fewer than two field entries is
                // refused. The log call at the save step later reads fields[0].records, so at
                // least the first entry is needed.
                if (field == null || field.fields == null || field.fields.Count < 2)
                {
                    AjouteDebug("saveDefinitionsTable cannot load XML for " + fileName);
                    return "error: cannot load XML";
                }

                // modifflag decides the rewrite, flag2bool holds the wanted bit value from def,
                // and found2 holds the stored value for the flag1 value-256 test further down.
                bool modifflag = false;
                bool flag2bool = false;
                bool found2 = false;

                // Each block below follows the same pattern: read one position of flag2 (or
                // flag1), compare it with the def boolean, and only on mismatch write the new
                // value and mark the change. Unchanged bits therefore never trigger a save.
                if (def.randomP == true) flag2bool = true;
                bool found1 = v.myTELREVEXHelper.getBitFromValue(field.flag2, 0);
                if (found1 != flag2bool)
                {
                    modifflag = true;
                    resend = true;
                    field.flag2 = v.myTELREVEXHelper.setValueFromBit(field.flag2, 0, flag2bool);
                }

                flag2bool = false;
                if (def.multicast == true) flag2bool = true;
                // Multicast is the one flag2 change here that marks the file modified without
                // setting resend.
                found1 = v.myTELREVEXHelper.getBitFromValue(field.flag2, 1);
                if (found1 != flag2bool)
                {
                    modifflag = true;
                    field.flag2 = v.myTELREVEXHelper.setValueFromBit(field.flag2, 1, flag2bool);
                }

                flag2bool = false;
                if (def.keepRatio == true) flag2bool = true;
                found1 = v.myTELREVEXHelper.getBitFromValue(field.flag2, 2);
                if (found1 != flag2bool)
                {
                    modifflag = true;
                    resend = true;
                    field.flag2 = v.myTELREVEXHelper.setValueFromBit(field.flag2, 2, flag2bool);
                }

                flag2bool = false;
                if (def.bigThumbnails == true) flag2bool = true;
                found1 = v.myTELREVEXHelper.getBitFromValue(field.flag2, 4);
                if (found1 != flag2bool)
                {
                    modifflag = true;
                    resend = true;
                    field.flag2 = v.myTELREVEXHelper.setValueFromBit(field.flag2, 4, flag2bool);
                }

                flag2bool = false;
                if (def.stats == true) flag2bool = true;
                found1 = v.myTELREVEXHelper.getBitFromValue(field.flag2, 5);
                if (found1 != flag2bool)
                {
                    modifflag = true;
                    resend = true;
                    field.flag2 = v.myTELREVEXHelper.setValueFromBit(field.flag2, 5, flag2bool);
                }

                flag2bool = false;
                if (def.publicAccess == true) flag2bool = true;
                // Unlike its neighbours, publicAccess is stored at position 4 of flag1 rather than
                // flag2.
                found1 = v.myTELREVEXHelper.getBitFromValue(field.flag1, 4);
                if (found1 != flag2bool)
                {
                    modifflag = true;
                    resend = true;
                    field.flag1 = v.myTELREVEXHelper.setValueFromBit(field.flag1, 4, flag2bool);
                }

                flag2bool = false;
                if (def.thumbnail == true) flag2bool = true;
                found1 = v.myTELREVEXHelper.getBitFromValue(field.flag2, 7);
                if (found1 != flag2bool)
                {
                    modifflag = true;
                    resend = true;
                    field.flag2 = v.myTELREVEXHelper.setValueFromBit(field.flag2, 7, flag2bool);
                }

                flag2bool = false;
                if (def.lockedMode == true) flag2bool = true;
                found1 = v.myTELREVEXHelper.getBitFromValue(field.flag2, 8);
                if (found1 != flag2bool)
                {
                    modifflag = true;
                    resend = true;
                    field.flag2 = v.myTELREVEXHelper.setValueFromBit(field.flag2, 8, flag2bool);
                }

                flag2bool = false;
                if (def.fastModel == true) flag2bool = true;
                found1 = v.myTELREVEXHelper.getBitFromValue(field.flag2, 9);
                if (found1 != flag2bool)
                {
                    modifflag = true;
                    resend = true;
                    field.flag2 = v.myTELREVEXHelper.setValueFromBit(field.flag2, 9, flag2bool);
                }
                flag2bool = false;
                if (def.setSoundLevel == true) flag2bool = true;
                found1 = v.myTELREVEXHelper.getBitFromValue(field.flag2, 10);
                if (found1 != flag2bool)
                {
                    modifflag = true;
                    resend = true;
                    field.flag2 = v.myTELREVEXHelper.setValueFromBit(field.flag2, 10, flag2bool);
                }

                flag2bool = false;
                if (def.highResThumbnail == true) flag2bool = true;
                found1 = v.myTELREVEXHelper.getBitFromValue(field.flag2, 11);
                if (found1 != flag2bool)
                {
                    modifflag = true;
                    resend = true;
                    field.flag2 = v.myTELREVEXHelper.setValueFromBit(field.flag2, 11, flag2bool);
                }

                flag2bool = false;
                if (def.plv == true) flag2bool = true;
                found1 = v.myTELREVEXHelper.getBitFromValue(field.flag2, 12);
                if (found1 != flag2bool)
                {
                    modifflag = true;
                    resend = true;
                    field.flag2 = v.myTELREVEXHelper.setValueFromBit(field.flag2, 12, flag2bool);
                }

                flag2bool = false;
                if (def.setSynchro == true) flag2bool = true;
                found1 = v.myTELREVEXHelper.getBitFromValue(field.flag2, 13);
                if (found1 != flag2bool)
                {
                    modifflag = true;
                    resend = true;
                    field.flag2 = v.myTELREVEXHelper.setValueFromBit(field.flag2, 13, flag2bool);
                }

                flag2bool = false;
                if (def.doNotShowDefaultModel == true) flag2bool = true;
                found1 = v.myTELREVEXHelper.getBitFromValue(field.flag2, 14);
                if (found1 != flag2bool)
                {
                    modifflag = true;
                    resend = true;
                    field.flag2 = v.myTELREVEXHelper.setValueFromBit(field.flag2, 14, flag2bool);
                }
                flag2bool = false;
                if (def.downloadNonDisplayedElement == true) flag2bool = true;
                found1 = v.myTELREVEXHelper.getBitFromValue(field.flag2, 15);
                if (found1 != flag2bool)
                {
                    modifflag = true;
                    resend = true;
                    field.flag2 = v.myTELREVEXHelper.setValueFromBit(field.flag2, 15, flag2bool);
                }
                flag2bool = false;
                if (def.multipleCells == true) flag2bool = true;
                found1 = v.myTELREVEXHelper.getBitFromValue(field.flag2, 16);
                if (found1 != flag2bool)
                {
                    modifflag = true;
                    resend = true;
                    field.flag2 = v.myTELREVEXHelper.setValueFromBit(field.flag2, 16, flag2bool);
                }
                // Scalar settings from here on use plain inequality. A differing soundLevel or
                // synchroParams both rewrites the file and requires a resend.
                if (field.soundLevel != def.soundLevel)
                {
                    modifflag = true;
                    resend = true;
                    field.soundLevel = def.soundLevel;
                }
                if (field.synchroParams != def.synchroParams)
                {
                    modifflag = true;
                    resend = true;
                    field.synchroParams = def.synchroParams;
                }

                // A title change alone does not set resend. With mustUpdateModels it also renames
                // the SQL media item of this database and stamps lastModified with the current
                // time.
                if (def.title != field.title)
                {
                    modifflag = true;
                    field.title = def.title;

                    if (def.mustUpdateModels == true)
                    {
                        string databaseDir = mediasDir + "\\misc\\";
                        // Strips the misc prefix, so for name1 "shop" sn is "Databases\shop.xml",
                        // the form getIDFromName is given throughout this method.
                        string sn = fileName.Substring(databaseDir.Length);
                        dbId = getIDFromName(v, sn);
                        // An id of 0 means no database record was found, and the SQL rename is
                        // skipped.
                        if (dbId != 0)
                        {
                            TELREVEXScheduler.sources.MediaItems mis = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, dbId);
                            if (mis != null)
                            {
                                mis.title = def.title;
                                mis.lastModified = System.DateTime.Now;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateModifsMediaItemsSQL(mis, v.telrevexUser.Compteur, 1);
                            }
                        }
                    }

                }

                // themeId and, below, canvaType are saved without a resend. Screen type, size,
                // background colour and weight list all require one.
                if (def.themeId != field.themeId)
                {
                    modifflag = true;
                    field.themeId = def.themeId;
                }

                if (def.screenType != field.screenType)
                {
                    modifflag = true;
                    resend = true;
                    field.screenType = def.screenType;
                }

                if (def.screenWidth != field.screenWidth)
                {
                    modifflag = true;
                    resend = true;
                    field.screenWidth = def.screenWidth;
                }

                if (def.screenHeight != field.screenHeight)
                {
                    modifflag = true;
                    resend = true;
                    field.screenHeight = def.screenHeight;
                }

                if (def.canvaType != field.canvaType)
                {
                    modifflag = true;
                    field.canvaType = def.canvaType;
                }

                if (def.backgroundColor != field.backgroundColor)
                {
                    modifflag = true;
                    resend = true;
                    field.backgroundColor = def.backgroundColor;
                }

                if (def.weightList != field.weightList)
                {
                    modifflag = true;
                    resend = true;
                    field.weightList = def.weightList;
                }

                // test IPTV for tvtcond
                bool hideWeighting = true;
                // The media URL comes from the application-wide configuration object. Its host
                // decides whether tvtcond may be edited by this user.
                TELREVEXScheduler.sources.configuration cf1 = HttpContext.Current.Application["Configuration"] as TELREVEXScheduler.sources.configuration;
                string result = cf1.mediasURL.ToLower();
                // For that portal the tvtcond edit is blocked except for two specific accounts.
                // For every other host hideWeighting stays true and the edit always applies.
                if (result.Contains("portal.signage.example"))
                {
                    hideWeighting = false;
                    if (v.telrevexUser.email == "owner@signage.example" || v.telrevexUser.email == "support@signage.example")
                    {
                        hideWeighting = true;
                    }
                }

                // When hideWeighting is false, a changed tvtcond from the form is ignored and the
                // stored value kept.
                if (hideWeighting == true)
                {
                    if (def.tvtcond != field.tvtcond)
                    {
                        modifflag = true;
                        resend = true;
                        field.tvtcond = def.tvtcond;
                    }
                }

                // normalement on n'utilise plus en clientPartOfSpecialType082b mais comme on ne sait pas ce qu'il y a en base on laisse
                if (def.specialType != field.specialType)
                {
                    modifflag = true;
                    resend = true;
                    field.specialType = def.specialType;
                }

                // The old parameter is captured before overwriting, for the specialType 18
                // handling after the save.
                if (def.specialTypeParameter != field.specialTypeParameter)
                {
                    modifflag = true;
                    resend = true;
                    oldRS = field.specialTypeParameter;
                    field.specialTypeParameter = def.specialTypeParameter;
                }

                // Value 256 is tested directly as a mask on def.Flags and field.flag1 rather than
                // through the helper.
                flag2bool = false;
                if ((def.Flags & 256) == 256) flag2bool = true;
                found2 = false;
                if ((field.flag1 & 256) == 256) found2 = true;

                if (flag2bool != found2)
                {
                    modifflag = true;
                    resend = true;
                    // Clears then re-sets value 256 arithmetically. For example, flag1 260 with
                    // the bit unwanted becomes 4, and flag1 4 with the bit wanted becomes 260.
                    // Other bits are untouched because subtraction happens only when the bit is
                    // present.
                    if ((field.flag1 & 256) == 256) field.flag1 -= 256;
                    if (flag2bool == true) field.flag1 += 256;
                }

                // def.param is stored as param2. saveDefinitionsTableMasterDBKeywords is handed
                // the already-updated field, before the XML itself is saved.
                if (def.param != field.param2)
                {
                    modifflag = true;
                    field.param2 = def.param;
                    saveDefinitionsTableMasterDBKeywords(v, fileName, field);
                }

                // param3 mirrors the preview design file's last write time. Touching that file on
                // disk makes the next save rewrite the definition even if the form is unchanged.
                if (field.previewDesign != "")
                {
                    string urlString = mediasDir + "\\"+ field.previewDesign;
                    if (System.IO.File.Exists(urlString) == true)
                    {
                        FileInfo fi1 = new FileInfo(urlString);
                        if (fi1 != null)
                        {
                            // fr-FR with an explicit pattern gives strings like 05/03/2024
                            // 14:07:09, the same format returned as modif.
                            CultureInfo ci = new CultureInfo("fr-FR");
                            string lastModif = fi1.LastWriteTime.ToString("dd/MM/yyyy HH:mm:ss", ci);
                            if (field.param3 != lastModif)
                            {
                                field.param3 = lastModif;
                                modifflag = true;
                            }
                        }
                    } else
                    {
                        AjouteDebug("saveDefinitionsTable cannot find previewDesign=" + urlString);
                    }
                }

                // Rubriques reconciliation runs only for masterDb and only when getCloud() returns
                // 1. getRubriques fills mis1 through the ref argument.
                if (resynchro == true)
                {
                    TELREVEXScheduler.sources.MediaItems mis1 = null;

                    if (getCloud() == 1)
                    {
                       getRubriques(v, name1 + ".xml", ref mis1);
                      
                        if (mis1 != null)
                        {

                            AjouteDebug("saveDefinitionsTable mis got sel=" + def.selectedRubriques + " mis=" + mis1.canvaId);
                            // mustUpdateRubriques forces the SQL update and playlist rewrite even
                            // when the selected rubriques equal the stored canvaId.
                            if (def.selectedRubriques != mis1.canvaId || def.mustUpdateRubriques == true)
                            {
                                // dbId may already be set by the title block. Otherwise it is
                                // looked up here for updateRubriquesInPlaylist.
                                if (dbId == 0)
                                {
                                    string databaseDir = mediasDir + "\\misc\\";
                                    string sn1 = fileName.Substring(databaseDir.Length);
                                    dbId = getIDFromName(v, sn1);
                                }
                                AjouteDebug("saveDefinitionsTable rubriques are different old=" + mis1.canvaId + " new=" + def.selectedRubriques);
                                string oldRubriques = mis1.canvaId;
                                mis1.canvaId = def.selectedRubriques;
                                mis1.lastModified = System.DateTime.Now;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateModifsMediaItemsSQL(mis1, v.telrevexUser.Compteur, 1);
                                // on reecrit le titre avec les rubriques
                                bool rs1 = updateRubriquesInPlaylist(v, mis1, oldRubriques, field, dbId);
                                // A true result marks the field modified, so the XML is rewritten
                                // even if no form value differed.
                                if (rs1 == true)
                                {
                                    modifflag = true; // pour faire le save
                                }

                            } else
                            {
                                AjouteDebug("saveDefinitionsTable same=" + mis1.canvaId);
                            }
                        } else
                        {
                            AjouteDebug("saveDefinitionsTable cannot get mis");
                        }
                    }
                }

                // Everything below in this block depends on at least one detected change. An
                // unchanged definition skips the save, the log and the device notification.
                if (modifflag == true)
                {
                    AjouteDebug("saveDefinitionsTable save XML for " + fileName);
                    field.saveMyXML(fileName, false, false);
                    // The log entry is written before the save error is checked, so a failed save
                    // is still logged with the record count of the first field entry.
                    saveLogForMDB(v, field, fileName, name1, "saveDefinitionsTable count=" + field.fields[0].records.Count, v.telrevexUser, "");

                    // saveMyXML reports failure through field.error rather than by throwing, so it
                    // is checked explicitly.
                    if (field.error != "")
                    {
                        AjouteDebug("!!!! saveMyXMLP1 for P6 name=" + fileName + " Error=" + field.error);
                        return "error: cannot save XML " + field.error;
                    }


                    // pour la date de modif
                    CultureInfo ci1 = new CultureInfo("fr-FR");
                    // modif is read back from the file on disk after the save, not from the clock.
                    // The caller therefore gets the timestamp actually written.
                    FileInfo fi = new FileInfo(fileName);
                    modif = fi.LastWriteTime.ToString("dd/MM/yyyy HH:mm:ss", ci1);

                    // Devices are notified only when this is masterDb and at least one change
                    // requiring a resend occurred.
                    if (resynchro == true && resend == true)
                    {
                        // For specialType 18, dbId is always looked up again here, even if cached
                        // earlier.
                        if (field.specialType == 18) // smsTemplate
                        {
                            string databaseDir1 = mediasDir + "\\misc\\";
                            string sn1 = fileName.Substring(databaseDir1.Length);
                            dbId = getIDFromName(v, sn1);
                            if (dbId != 0)
                            {
                                // The definition is saved a second time only when
                                // handleModifSpecialType18 returns true, meaning it changed field.
                                if (handleModifSpecialType18(v, field, oldRS, dbId) == true)
                                {
                                    field.saveMyXML(fileName, false, false);
                                    AjouteDebug("saveDefinitionsTable save SpecialType16 XML for " + fileName);
                                }
                            }
                        }

                        // The screen number comes from var5; an empty or non-numeric value leaves
                        // it at 0 because the parse exception is swallowed.
                        int ecran = 0;
                        try
                        {
                            ecran = Int32.Parse(field.var5);
                        }
                        catch
                        {
                        }
                        if (dbId == 0)
                        {
                            string databaseDir1 = mediasDir + "\\misc\\";
                            string sn1 = fileName.Substring(databaseDir1.Length);
                            dbId = getIDFromName(v, sn1);
                        }
                        AjouteDebug("saveDefinitionsTable warn devices databaseID=" + dbId);
                        // dbId may still be 0 here if the name lookup failed, and it is passed
                        // through unchanged.
                        sendCommandEveryWhereMasterDbUpdateCounters(v, dbId, ecran, 0);
                    }
                }

                // This runs whether or not anything changed, so requesting a models update alone
                // still propagates the current definition.
                if (def.mustUpdateModels == true)
                {
                    if (dbId == 0)
                    {
                        string databaseDir1 = mediasDir + "\\misc\\";
                        string sn1 = fileName.Substring(databaseDir1.Length);
                        dbId = getIDFromName(v, sn1);
                    }
                    AjouteDebug("!!!!! saveDefinitionsTable def.mustUpdateModels == true databaseID=" + dbId);
                    // Without a database id, or without its SQL media item, the propagation is
                    // skipped with only a debug log.
                    if (dbId != 0)
                    {
                        AjouteDebug("!!!!! saveDefinitionsTable must update all sub database! databaseID=" + dbId);
                        int oldlevel = v.telrevexUser.startingLevelDatabase;
                        int oldMDlevel = v.telrevexUser.startingLevelMD;
                        TELREVEXScheduler.sources.MediaItems m1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, dbId);
                        if (m1 == null)
                        {
                            AjouteDebug("!!!!! saveDefinitionsTable cannot get MediasItem");
                        } else
                        {
                            // findAllSameModel receives the field as saved above. It is called
                            // after the rewrite, so it sees the updated definition.
                            findAllSameModel(v, fileName, field, m1, true);
                        }
                    }
                }

            } catch (Exception excep)
            {
                // Any exception inside the block, such as a missing configuration or a failed
                // lookup, is turned into an "error:" string carrying the exception message rather
                // than being rethrown.
                AjouteDebug("saveDefinitionsTable Exception error:" + excep.Message.ToString());
                return "error: saveDefinitionsTable Exception error:" + excep.Message.ToString();
            }

            // An empty string when no rewrite happened, otherwise the fr-FR last write time of the
            // definition file.
            return modif;
        }

    }
}
