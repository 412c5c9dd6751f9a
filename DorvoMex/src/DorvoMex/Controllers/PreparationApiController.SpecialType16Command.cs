/*
 * Two private helpers of the controller turn request parameters into external actions, and each
 * returns "OK" or an "Error: ..." string instead of throwing. redmineReport resolves a tracker
 * user from an explicit email or the current user's redmineUser value. It builds an HTML body from
 * base64 inputs, creates an issue, then uploads and attaches listed files found under the Uploads
 * folder. handleCommandSpecialType16 loads a database XML for a media item and reads row and
 * column counts from its specialTypeParameter. It checks that the matching "_Diffusion" schedule
 * level has a RowN_Left/RowN_Right child for every row, and pairs each configured device with a
 * connected computer and a SQL device state. Depending on com, it then publishes a schedule with
 * the device-to-level mapping (1) or sends a command to all matched devices (2).
 */
using Microsoft.Exchange.WebServices.Data;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DorvoMex.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.Script.Serialization;

using QuaviZo.sources;
using File = System.IO.File;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {

        /// <summary>
        /// Returns true only when path, once resolved, lies under baseDir; the string comparison
        /// ignores case.
        /// </summary>
        private static bool isInsideFolder(string baseDir, string path)
        {
            try
            {
                // Trimming any trailing separators and then adding exactly one makes the prefix
                // end at a folder boundary. For example, base "C:\m\Uploads" becomes
                // "C:\m\Uploads\", so "C:\m\UploadsOld\a.png" does not match, and a base passed
                // with a trailing "\\" does not end up doubled.
                var fullBase = Path.GetFullPath(baseDir).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                // GetFullPath collapses ".." segments, so "C:\m\Uploads\..\x.png" resolves to
                // "C:\m\x.png" and fails the prefix test.
                var fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Any exception from path resolution, such as a null or malformed path, is
                // reported as "not inside", so callers skip the file.
                return false;
            }
        }

        /// <summary>
        /// Inputs come from tvtParams: command1 is the subject, command2 a base64 description,
        /// command3 a file list, command4 a base64 console log, and command9 an optional email. Any
        /// exception, including one thrown after the issue was created, ends in "Error: exception".
        /// </summary>
        private string redmineReport(myViewBag v, QuaviZo.sources.TVTAwesomiumParams tvtParams)
        {
            try
            {
                AjouteDebug("redmineReport Subject=" + tvtParams.command1+" description:"+tvtParams.command2+" files="+tvtParams.command3+" debug:"+tvtParams.command4);

                var email = "";
                // An explicit command9 must pass EmailAddressAttribute validation. A malformed one
                // stops the report before any tracker call, rather than falling back to the
                // current user.
                if(tvtParams.command9 != "" && tvtParams.command9 != null)
                {
                    AjouteDebug("redmineReport P1");
                    //on vérifie que le mail est correct
                    if (!new EmailAddressAttribute().IsValid(tvtParams.command9))
                    {
                        AjouteDebug("redmineReport P2");
                        AjouteDebug("redmineReport invalid email: " + tvtParams.command9);
                        return "Error: invalid email";
                    }
                    AjouteDebug("redmineReport P3");
                    email = tvtParams.command9;
                }

                // Without an explicit email, the current user must carry a redmineUser identifier;
                // otherwise the method returns before fetching tracker data.
                if (email == "")
                {
                    if (v.tvtUser.redmineUser == "")
                    {
                        AjouteDebug("redmineReport no redmine user for " + v.tvtUser.email);
                        //on renvoie un code
                        return "Error: redmineReport no redmine user";
                    }
                }

                AjouteDebug("redmineReport B1");
                // redmineDatas supplies the project, tracker, client (r) and user list used by
                // every later step, so a null result aborts the report.
                var redmineDatas = this.getRedmineDatas();
                AjouteDebug("redmineReport B2");
                if (redmineDatas == null)
                {
                    AjouteDebug("redmineReport cannot get redmineDatas");
                    //on renvoie un code
                    return "Error: cannot get redmine Datas";
                }

                //ici si email != 0 on recupère l'utilisateur sinon on recupère son identifiant redmine
                if (email == "")
                {
                    if (v.tvtUser.redmineUser != "")
                    {
                        email = v.tvtUser.redmineUser;
                    }
                    else
                    {
                        if(v.logasEmail != "")
                        {
                            //on n'a pas le user en mémoire mais on a d'éventuelles infos dans la base sql
                            var u1 = v.myTVTHelper.TVT.tvtEVW.getTVTUserSQL(v.logasEmail, 0, 0);
                            if (u1 != null)
                            {
                                u1.putArgument();
                                AjouteDebug("redmineReport case logasEmail  user.redmineUser=" + u1.redmineUser);
                                if (u1.redmineUser != "")
                                {
                                    email = u1.redmineUser;
                                }
                            }
                        }
                    }
                }

                if (email == "")
                {
                    AjouteDebug("redmineReport cannot get redmine user1");
                    return "Error: cannot get redmine user1";
                }
                AjouteDebug("redmineReport P5");
                // The lookup key is either the validated email or the user's redmineUser value;
                // the found user's id and login are reused for authorship and the attachment
                // update.
                var user = redmineDatas.getUser(email);
                AjouteDebug("redmineReport B3");
                if (user == null)
                {
                    // On a failed lookup, every known user mail is written out to help see why no
                    // entry matched, then the report fails.
                    if(redmineDatas.rus != null && redmineDatas.rus.list != null && redmineDatas.rus.list.Count > 0)
                    {
                        for(int ii=0;ii< redmineDatas.rus.list.Count; ii++)
                        {
                            AjouteDebug("redmineReport["+ii+"]=" + redmineDatas.rus.list[ii].mail);
                        }
                    }
                    AjouteDebug("redmineReport cannot get redmine user");
                    return "Error: cannot get redmine user";
                }
                var s = tvtParams.command1;
                string body = "";
                // A description that is not valid base64 is silently dropped, and body stays "",
                // so the issue is still created with only the header lines.
                if (tvtParams.command2 != "")
                {
                    try
                    {
                        var base64EncodedBytes = System.Convert.FromBase64String(tvtParams.command2);
                        body = System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
                    }
                    catch (Exception)
                    {
                    }
                }
                //on ajoute les infos
                var nomCloud = this.getNomCloud(v);

                // The HTML header records the cloud name and the sender's name and email, and it
                // always precedes the decoded description.
                var body0 = "";
                body0 = "Cloud: " + nomCloud;
                body0 = body0 + "<br />De " + v.tvtUser.Name + " ("+ v.tvtUser.email + ")";
                body0 += "<br /><br />";

                // With a console log, the body is header + description + "Console:" + log. If
                // command4 is malformed base64, the "Console:" heading is still added with an
                // empty log.
                if(tvtParams.command4 != "")
                {
                    string appConsoleLog = "";

                    try
                    {
                        var base64EncodedBytes = System.Convert.FromBase64String(tvtParams.command4);
                        appConsoleLog = System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
                    }
                    catch (Exception)
                    {
                    }

                    body = body0 + body+"<br /><br />Console:<br />" + appConsoleLog;
                }
                else
                {
                    body = body0 + body;
                }

                AjouteDebug("redmineReport B5");
                // The issue goes to the project and tracker from redmineDatas, and author_id
                // attributes it to the resolved user rather than to the client's own account.
                var ni = new Redmine.NewIssue(redmineDatas.proj, redmineDatas.tracker,s, body);
                AjouteDebug("redmineReport B6");
                ni.author_id = user.id;
                AjouteDebug("redmineReport B7");
                Redmine.CustomFields cf = new Redmine.CustomFields();
                AjouteDebug("redmineReport A1");
                var issue = redmineDatas.r.createIssue(ni, "");
                AjouteDebug("redmineReport A2");
                // A null issue is logged and reported as an error, and no attachment is attempted.
                if (issue != null)
                {
                    AjouteDebug("redmineReport issue is not null " + issue.created_on.ToString());
                }
                else
                {
                    AjouteDebug("redmineReport cannot create issue");
                    return "Error: cannot create issue";
                }

                // command3 holds ';'-separated entries of "displayName,storedName". For example,
                // "issuereport_1.png,ab.png;log.txt,cd.txt" uploads Uploads\ab.png as
                // "screenCapture.png" and Uploads\cd.txt as "log.txt".
                if (tvtParams.command3 != "")
                {
                    var ls = tvtParams.command3.Split(';').ToList<string>();
                    if (ls != null && ls.Count > 0)
                    {
                        for (int i = 0; i < ls.Count; i++)
                        {
                            var ls2 = ls[i].Split(',').ToList<string>();
                            AjouteDebug("redmineReport ls2.Count=" + ls2.Count);
                            // An entry with no comma, or with more than one comma, is skipped
                            // without error.
                            if (ls2 != null && ls2.Count == 2)
                            {
                                var filename0 = ls2[0];
                                // The stored name is joined to the Uploads folder and passed
                                // through sanitizeFilename. Only files that then resolve inside
                                // that folder and exist are uploaded; the others are skipped
                                // silently.
                                var filename = mediasDir + "\\Uploads\\" + ls2[1];
                                AjouteDebug("redmineReport filename=" + filename);
                                filename = sanitizeFilename(filename);
                                if (isInsideFolder(mediasDir + "\\Uploads\\", filename) && File.Exists(filename))
                                {
                                    AjouteDebug("redmineReport filename exists");
                                    if (ls2[0].Contains("issuereport"))
                                    {
                                        filename0 = "screenCapture.png";
                                    }
                                    AjouteDebug("redmineReport Q1");
                                    // The upload returns a token. If it returns null, this file is
                                    // skipped while the issue and the other files are kept.
                                    var nupload = redmineDatas.r.uploadFile(filename, "jdoe");
                                    AjouteDebug("redmineReport Q2");
                                    if (nupload != null)
                                    {
                                        AjouteDebug("redmineReport Q3");
                                        //ici on upload sur le ticket
                                        Redmine.upLoad ul = new Redmine.upLoad(nupload.token, filename0, "", "application/octet-stream");
                                        AjouteDebug("redmineReport Q4");
                                        Redmine.NewUploadIssue ei = new Redmine.NewUploadIssue(issue, ul);
                                        AjouteDebug("redmineReport Q5");
                                        // Attaching happens as a separate update of the issue that
                                        // was already created, under the reporter's login.
                                        // Attachment failures never change the "OK" result.
                                        redmineDatas.r.updateUplaodIssue(ei, user.login);
                                        AjouteDebug("redmineReport Q6");
                                    }

                                }

                            }
                        }
                    }
                }
                else
                {
                    // An empty command3 still returns "OK"; the issue already exists at this
                    // point.
                    AjouteDebug("redmineReport no attached file");
                }
                //on renvoie un code
                return "OK";
            }
            catch (Exception ex)
            {
                // Because the catch covers the whole method, an exception during attachment
                // returns an error even though the issue was created.
                AjouteDebug("redmineReport Exception error:" + ex.Message.ToString());
                return "Error: exception";
            }

        }

        /// <summary>
        /// com chooses the final action: 1 publishes the schedule with a device mapping, and 2
        /// checks device levels and sends a command. Other values only run the checks. Each failed
        /// check returns a distinct "Error: errorN" code.
        /// </summary>
        private string handleCommandSpecialType16(myViewBag v, int com, int databaseID)
        {
            try
            {
                AjouteDebug("handleCommandSpecialType16 com=" + com + " databaseId=" + databaseID);
                //on cherche le xml s'il existe
                var ol = this.getFullMediaItemName1(v, databaseID, ""); //attention on n'a pas l'extension
                ol = ol.TrimEnd('\\');

                // The access check runs before the file system is touched; a null result means the
                // media is not accessible.
                var ret1 = this.verifyIfUserCanAccessMedia(v, ol, 5, true, null, true);
                if (ret1 == null)
                {
                    //c'est pas bon
                    AjouteDebug("handleCommandSpecialType16 error0 "+ol);
                    return "Error: error0";
                }

                var filename = mediasDir + "\\misc\\databases\\" + ol ;
                AjouteDebug("handleCommandSpecialType16 filename=" + filename);
                if (!System.IO.File.Exists(filename))
                {
                    AjouteDebug("handleCommandSpecialType16 cannot find it");
                    return "Error: error1";
                }

                //on charge le fichier
                QuaviZo.sources.myXML res = new QuaviZo.sources.myXML();

                // loadMyXML returns the loaded object, or null when the file cannot be read.
                res = res.loadMyXML(filename);
                if (res == null)
                {
                    AjouteDebug("handleCommandSpecialType16 cannot load "+ filename);
                    return "Error: error2";
                }

                // At least two fields are required, and the first field must have at least one
                // record.
                if (res.fields == null || res.fields.Count < 2 || res.fields[0].records == null || res.fields[0].records.Count == 0)
                {
                    AjouteDebug("handleCommandSpecialType16 nothing in " + filename);
                    return "Error: error3";
                }


                //ici on récupère rowNumber
                var s = this.getArgument(res.specialTypeParameter, 34);
                AjouteDebug("handleCommandSpecialType16 param34=" + s);
                int rowNumber = 0;
                if (s != "")
                {
                    rowNumber = Int32.Parse(s);
                }

                //ici on récupère numberByRow
                s = this.getArgument(res.specialTypeParameter, 35);
                AjouteDebug("handleCommandSpecialType16 param35=" + s);
                int numberByRow = 0;
                if (s != "")
                {
                    numberByRow = Int32.Parse(s);
                }

                //ici il faut passer par le mediaItem du father pour obtenir le nom et
                //ensuite passer au niveau au dessus pour obtenir la listes des schedules levels
                var mimaster0 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, databaseID);
                if(mimaster0 == null)
                {
                    AjouteDebug("handleCommandSpecialType16 miMasterDB == null");
                    return "Error: error4";
                }

                var mimaster1 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, mimaster0.level);
                if (mimaster1 == null)
                {
                    AjouteDebug("handleCommandSpecialType16 miLevel == null");
                    return "Error: error5";
                }

                //on cherche la liste des schedule levels qui correspond à la diffusion
                int scheduleLevelID = 0;

                //on récupère le scheduleLevelId
                s = this.getArgument(res.specialTypeParameter, 5);
                AjouteDebug("handleCommandSpecialType16 param5=" + s);
                //Ici on récupère le scheduleLevel actuel parent
                if (s != "")
                {
                    var l1 = s.Split(',').ToList<string>();
                    if (l1 == null || l1.Count != 2)
                    {
                        AjouteDebug("handleCommandSpecialType16 error6");
                        return "Error: error6";
                    }
                    scheduleLevelID = Int32.Parse(l1[0]);
                }

                AjouteDebug("handleCommandSpecialType16 rowNumber=" + rowNumber+" numberByRow="+numberByRow+" scheduleLevelID="+scheduleLevelID);
                // All three values must be non-zero before any schedule level query is made.
                if(scheduleLevelID == 0 || rowNumber == 0 || numberByRow == 0)
                {
                    return "Error: error7";
                }

                // The schedule level scheduleLevelID must exist; the first entry returned is taken
                // as that level.
                var myss = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, scheduleLevelID, 0, "");
                if(myss == null || myss.Count == 0)
                {
                    AjouteDebug("handleCommandSpecialType16 schedule level not found");
                    return "Error: error8";
                }
                var myssParent = myss[0];
                myssParent.putArgument();

                //ici on recherche le schedule level de la diffusion
                //mimaster0.name devient le Diffusion1
                var fullname = mimaster1.name + "_Diffusion";
                var foundSL = false;

                //ici on va chercher le SL qui correspond à perfDiffDisplay
                var qo = 0;
                ScheduleLevels perfDiffDisplay = null;
                List<ScheduleLevels> myssChild = null;
                // The level list fetched with 1 for scheduleLevelID is searched by
                // case-insensitive name. Only the first match is used, because of the break below.
                var lsl = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, scheduleLevelID, 1, "");
                if (lsl != null && lsl.Count > 0)
                {
                    for(int pi=0;pi< lsl.Count; pi++)
                    {
                        if (lsl[pi].name.ToLower() == fullname.ToLower())
                        {
                            AjouteDebug("handleCommandSpecialType16 trouvé SL:" + fullname);
                            //on vérifie bien que numberByRow == 2
                            myssChild = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, lsl[pi].compteur, 1, "");
                            if (myssChild != null && myssChild.Count > 0)
                            {
                                // Only a two-devices-per-row layout can set foundSL, so any other
                                // numberByRow ends in error9.
                                if (numberByRow == 2)
                                {
                                    //on teste Row1_Left et Row1_Right
                                    int y = 0;
                                    // Rows are checked in order and the loop stops at the first
                                    // row missing its _Left or _Right child. For example, with
                                    // rowNumber 3 and only Row1 and Row2 children, y stops at 2
                                    // and foundSL stays false.
                                    for (y = 0; y < rowNumber; y++)
                                    {
                                        bool foundLeft = false;
                                        bool foundRight = false;
                                        //on suppose qu'on va voir Row1_Left et Row2_Right
                                        int co = y + 1;
                                        var testName3 = "Row" + co + "_Left";
                                        var testName4 = "Row" + co + "_Right";

                                        //on test Row co?_Left et Row co?_Right
                                        for (int po = 0; po < myssChild.Count; po++)
                                        {
                                            if (myssChild[po].name.ToLower() == testName3.ToLower())
                                            {
                                                AjouteDebug("handleCommandSpecialType16 trouvé:" + testName3);
                                                foundLeft = true;
                                            }
                                            if (myssChild[po].name.ToLower() == testName4.ToLower())
                                            {
                                                AjouteDebug("handleCommandSpecialType16 trouvé:" + testName4);
                                                foundRight = true;
                                            }
                                        }

                                        if (!foundLeft || !foundRight)
                                        {
                                            break;
                                        }
                                    }

                                    if(y == rowNumber)
                                        foundSL = true;
                                }
                            }
                            // The matched level is kept even when foundSL is false. Its compteur
                            // is the schedule that publishSchedule targets when com is 1.
                            perfDiffDisplay = lsl[pi];
                            perfDiffDisplay.putArgument();
                            qo = perfDiffDisplay.compteur;
                            break;
                        }
                    }
                }

                if (!foundSL)
                {
                    AjouteDebug("handleCommandSpecialType16 foundSL=false");
                    return "Error: error9";
                }

                //ici on a le compteur de la diffusion
                int total = numberByRow * rowNumber;


                // The child count must equal total exactly, because slot i is later paired with
                // myssChild[i]. The order in which the query returns the children therefore
                // decides which level each device is checked or published against.
                if (myssChild == null || myssChild.Count != total)
                {
                    //on a un probleme
                    AjouteDebug("handleCommandSpecialType16 mysll1 problem");
                    return "Error: error10";
                }

                //ici on récupère les devices
                AjouteDebug("handleCommandSpecialType16 res.specialTypeParameter=" + res.specialTypeParameter);
                // Parameter 3 is base64 JSON holding the device list. An empty parameter, a null
                // object or no devices skips all device work and still returns "OK", while
                // malformed base64 throws and is caught.
                s = this.getArgument(res.specialTypeParameter, 3);
                AjouteDebug("handleCommandSpecialType16 param=" + s);
                if (s != "")
                {
                    var base64EncodedBytes = System.Convert.FromBase64String(s);
                    s = System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
                    var objr = JsonConvert.DeserializeObject<masterSpecialTypeParameterParam3Head>(s);
                    if (objr != null)
                    {
                        AjouteDebug("handleCommandSpecialType16 objr=" + SerializeObject(objr));
                        if(objr.devices != null && objr.devices.Count() > 0)
                        {
                            AjouteDebug("handleCommandSpecialType16 A1 objr.devices.Count()=" + objr.devices.Count() + "  total=" + total);
                            // There must be exactly one device entry per slot, in slot order, even
                            // for slots without a device.
                            if (objr.devices.Count() != total)
                            {
                                AjouteDebug("handleCommandSpecialType16 bjr.devices.Count()=" + objr.devices.Count() + " != numberByRow * rowNumber=" + total);
                                return "Error: error11";
                            }

                            var computers = v.myTVTHelper.connectToEveryWhere();
                            if (computers == null)
                            {
                                AjouteDebug("handleCommandSpecialType16 computers=null");
                                return "Error: error12";
                            }
                            string searchName = "";
                            // searchName is the first device name without "_Row1_Left"; for
                            // example, "Hall_Row1_Left" gives "Hall". It only builds the per-slot
                            // names shown in messages.
                            if(objr.devices[0].deviceName != "" && objr.devices[0].deviceName.Contains("_Row1_Left"))
                            {
                                searchName = objr.devices[0].deviceName.Replace("_Row1_Left", "");
                            }
                            AjouteDebug("handleCommandSpecialType16 searchName="+ searchName);

                            // The connection from configureEVW is needed for its myNumID and its
                            // send service when com is 2. It is checked for every com value.
                            var evw = configureEVW(v, true);
                            if (!evw.status)
                            {
                                //on renvoie une erreur
                                AjouteDebug("handleCommandSpecialType16 cannot get everyWhereConnection");
                                return "Error: error15";
                            }

                            List<QuaviZo.sources.PlayerPCState> ret2 = null;
                            string dbError = null;
                            // The options are decrypted and used to open the database that
                            // provides device states. If it returns null, ret2 stays null, no
                            // device can be found, every slot becomes null and nothing is
                            // published or sent.
                            var r2 = new everyWhereDatabase.TVToolsEveryWhereDatabase(v.myTVTHelper.decryptString(v.myTVTHelper.mySingletonForTVT.myTVTOptions.sqlName), v.myTVTHelper.mySingletonForTVT.myTVTOptions.typeBase, v.myTVTHelper.decryptString(v.myTVTHelper.mySingletonForTVT.myTVTOptions.sqlOptions), v.myTVTHelper.mySingletonForTVT.myTVTOptions.sqlPrefix, ref dbError);
                            if (r2 != null)
                            {
                                r2.ok = 1; //on autorise la modification en mode localhost
                                ret2 = r2.GetAllDeviceStatesSQL();
                            }

                            var ret = new List<TVToolsResponseComputersEVW>();
                            int tfound = 0;
                            // Slot i maps to row i / numberByRow + 1 and side i % numberByRow. For
                            // example, with numberByRow 2, i = 3 gives "_Row2_Right".
                            for (int i = 0; i < total; i++)
                            {
                                int did = 0;
                                // An empty deviceId means no device for this slot; a non-numeric
                                // one throws and is caught as "Error: exception".
                                if(objr.devices[i].deviceId != "")
                                    did = Int32.Parse(objr.devices[i].deviceId);
                                int lpos = i / numberByRow;
                                lpos++;
                                int rpos = i % numberByRow;
                                string pos = "";
                                if (numberByRow == 2)
                                {
                                    if (rpos == 0)
                                        pos = "_Row" + lpos + "_Left";
                                    else
                                        pos = "_Row" + lpos + "_Right";
                                }
                                string fullNameDevice = "";
                                if (searchName != "")
                                {
                                    fullNameDevice = searchName + pos;
                                }
                                if (did == 0)
                                {
                                    // The null placeholder keeps ret[i] aligned with slot i, which
                                    // the publish and send loops rely on.
                                    ret.Add(null);
                                    AjouteDebug("handleCommandSpecialType16 no device is set for level " + fullNameDevice);
                                    continue;
                                }

                                var foundDevice = false;
                                int slotStart = ret.Count;
                                AjouteDebug("handleCommandSpecialType16 i=" + i + " did=" + did + " fullName=" + fullNameDevice + " computers.Count=" + computers.Count);
                                for (int j = 0; j < computers.Count; j++)
                                {
                                    // Computers are matched by counterID. For com 2, a computer
                                    // whose level differs from myssChild[i].compteur stops the
                                    // whole command with a message naming the device and the
                                    // expected level.
                                    if (computers[j].counterID == did)
                                    {
                                        ret.Add(computers[j]);
                                        //ici on vérifie qu'il est bien placé dans le bon emplacement
                                        var mysl = myssChild[i];
                                        if (com == 2)
                                        {
                                            if (computers[j].level != mysl.compteur)
                                            {
                                                var message = "device " + objr.devices[i].deviceName + " not assigned to good level " + mysl.fullName + " please save record again.";
                                                AjouteDebug("handleCommandSpecialType16 "+ message);
                                                //on renvoie une erreur
                                                return "Error: "+ message;
                                            }
                                        }

                                        //ici on vérifie qu'il est bien en mode partage écran
                                        if (ret2 != null && ret2.Count > 0)
                                        {
                                            // The device counts as found only if it also appears
                                            // in the SQL state list by id; tfound counts these
                                            // matches.
                                            for (int vp = 0; vp < ret2.Count; vp++)
                                            {
                                                if (ret2[vp].id == did)
                                                {
                                                    foundDevice = true;
                                                    tfound++;
                                                    AjouteDebug("handleCommandSpecialType16 trouvé device " + objr.devices[i].deviceName + " state=" + ret2[vp].state);
                                                }
                                            }
                                        }

                                    }
                                }
                                // The device must be found both among the connected computers and
                                // in the SQL state list. Otherwise any entry added for this slot is
                                // replaced by a single null entry, so ret stays index-aligned.
                                if (!foundDevice)
                                {
                                    ret.RemoveRange(slotStart, ret.Count - slotStart);
                                    ret.Add(null);
                                    AjouteDebug("handleCommandSpecialType16 device with id=" + did + " name=" + objr.devices[i].deviceName + "cannot be found for level "+ fullNameDevice);
                                }

                            }

                            AjouteDebug("handleCommandSpecialType16 trouvé " + tfound + "devices");

                            // If no device is found, neither action runs and the method still
                            // returns "OK".
                            if (tfound > 0)
                            {
                                if(com == 1)
                                {
                                    //on applique les deviceId suivant les numbers
                                    var devicesString = "";
                                    // The mapping string pairs each found device with its slot's
                                    // level as "counterID,levelCompteur" joined by ';'. For
                                    // example, "12,301;15,302"; null slots are left out.
                                    for (int i = 0; i < total; i++)
                                    {
                                        if (ret[i] != null)
                                        {
                                            var mysl = myssChild[i];
                                            if (devicesString != "")
                                                devicesString += ";";
                                            devicesString += ret[i].counterID + "," + mysl.compteur;
                                        }
                                    }
                                    this.publishSchedule(v, 1, perfDiffDisplay.compteur, 0, perfDiffDisplay, 0, 1, "", "", "", devicesString);
                                }

                                if(com == 2)
                                {
                                    // firstDeviceID is the counterID of the first non-null slot,
                                    // and allDeviceIDs lists every found device in slot order.
                                    int firstDeviceID = 0;
                                    List<int> allDeviceIDs = new List<int> { };
                                    for (int i = 0; i < total; i++)
                                    {
                                        if(ret[i] != null)
                                        {
                                            if (firstDeviceID == 0)
                                            {
                                                firstDeviceID = ret[i].counterID;
                                            }
                                            allDeviceIDs.Add(ret[i].counterID);
                                        }
                                    }

                                    // The command names the first device and is then prefixed with
                                    // "1!", myNumID and "!". For example, with myNumID 7 and
                                    // device 12 it becomes "1!7!092¤websocketconfig PLAYER:12
                                    // master".
                                    var ss1 = "092¤websocketconfig PLAYER:" + firstDeviceID + " master";
                                    //ici on prépare le message ES
                                    ss1 = "1!" + evw.myNumID + "!" + ss1;

                                    AjouteDebug("handleCommandSpecialType16 send for " + tfound + " com:" + ss1);

                                    // The same command is sent to every found device, with myNumID
                                    // passed along as well.
                                    evw.oserviceEVW.sendCommandPPCDebut1(allDeviceIDs.ToArray(), ss1, evw.myNumID);
                                }
                            }
                        }
                    }

                }

                // This point is also reached when parameter 3 is empty or lists no devices, so
                // "OK" does not mean any device was published or contacted.
                AjouteDebug("handleCommandSpecialType16 all is OK");

                //on renvoie un code
                return "OK";
            }
            catch (Exception ex)
            {
                // Exceptions from parsing, JSON or base64 decoding, or any query all end here as a
                // single generic error.
                AjouteDebug("handleCommandSpecialType16 Exception error:" + ex.Message.ToString());
                return "Error: exception";
            }

        }
        
    }
}
