/*
 * Private handlers behind the API controller, plus one authorized POST entry point. Each handler
 * takes the request's view bag and a TVTAwesomiumParams, reads inputs from var1..var4 and
 * command1..command5, and reports back through the same kind of object, usually as "OK" or an
 * error text in command1. The handlers cover several jobs: writing a base64 upload into a media
 * folder, switching a tree of schedule levels off or on through a publishMode bit, flag files and
 * a remote command to players, authenticator enrolment and reset, saving the user profile, copying
 * one database record into a new database file, and walking level trees. User and level records
 * are changed in one order throughout: putArgument, then field edits, then faitArgument, then the
 * matching update call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorvoMex.Models;
using System.Net.Http;
using QuaviZo.sources;
using System.Web.Http;
using System.IO.Compression;
using System.Net.Mail;
using System.Security.Cryptography;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        #region norvanix

        /// <summary>
        /// Writes a base64 payload as a file inside the folder of a media item and returns the same
        /// tvtParams with the outcome in command1. command1 holds the relative file name, command2
        /// holds the base64 content and var2 holds the media item id.
        /// </summary>
        private TVTAwesomiumParams saveBase64AsFile(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            try
            {
                string fileb64 = tvtParams.command1;
                string contentb64 = tvtParams.command2;
                int mediaItemID = tvtParams.var2;
                // An empty file name, empty content or a non-positive id ends the call here,
                // before any lookup or disk access.
                if (fileb64 == "" || contentb64 == "" || mediaItemID <= 0)
                {
                    tvtParams.command1 = "Error: bad parameters";
                    return tvtParams;
                }
                MediaItems mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, mediaItemID);
                if (mi == null)
                {
                    tvtParams.command1 = "Error: bad parameters1";
                    return tvtParams;
                }
                // Only items with a non-zero dirType and type 1 or 5 are accepted. Type 5 files go
                // under misc\Databases and type 1 files go under videos.
                if (mi.dirType == 0 || (mi.type != 1 && mi.type != 5))
                {
                    tvtParams.command1 = "Error: bad parameters2";
                    return tvtParams;
                }
                // The access mode passed to verifyIfUserCanAccessMedia follows the item type: 5
                // for type 5 items and 0 for type 1 items.
                int minMode = 0;
                if (mi.type == 5) minMode = 5;
                string name;
                name = getFullMediaItemName1(v, mediaItemID, "");
                // The trailing backslash is trimmed so the later joins give one separator. For
                // example, "Shop\Prices\" becomes "Shop\Prices" and then
                // "...\misc\Databases\Shop\Prices\file.xml".
                name = name.TrimEnd('\\');
                AjouteDebug("saveBase64AsFile name=" + name + " type=" + mi.type);
                if (verifyIfUserCanAccessMedia(v, name, minMode, true, null, false) == null)
                {
                    tvtParams.command1 = "Error: bad parameters3";
                    return tvtParams;
                }
                string destFolder = mediasDir + @"\misc\Databases\" + name;
                if (mi.type == 1) destFolder = mediasDir + @"\videos\" + name;
                string dest = destFolder + @"\" + fileb64;
                // The joined path is checked against its folder so that a file name such as
                // "..\..\x" cannot place the file outside the item's folder.
                if (!isPathInsideFolder(destFolder, dest))
                {
                    tvtParams.command1 = "Error: bad parameters";
                    return tvtParams;
                }
                dest = sanitizeFilename(dest);
                AjouteDebug("saveBase64AsFile dest=" + dest);
                // creeTousDirectory runs before the write so that subfolders named in the relative
                // file name exist when File.WriteAllBytes runs.
                creeTousDirectory(dest);

                byte[] imageBytes = null;
                // Invalid base64 makes Convert.FromBase64String throw FormatException. The catch
                // below then turns it into "Error: Exception " followed by the message.
                imageBytes = Convert.FromBase64String(contentb64);
                if (imageBytes != null)
                {
                    File.WriteAllBytes(dest, imageBytes);
                    AjouteDebug("saveBase64AsFile imageBytes.Length=" + imageBytes.Length);
                    tvtParams.command1 = "OK";
                }
                else
                {
                    tvtParams.command1 = "Error: Unknown error";
                }
            }
            catch (Exception e)
            {
                tvtParams.command1 = "Error: Exception " + e.Message;
            }
            return tvtParams;
        }

        #endregion

        #region webuser
        /// <summary>
        /// The only public entry in this part. It needs an authenticated request, a view bag and a
        /// non-empty userEmail, and it returns null when any of them is missing or no command
        /// matches.
        /// </summary>
        [System.Web.Http.AuthorizeAttribute]
        [System.Web.Http.HttpPost]
        public TVTAwesomiumParams genericCommand2(TVTAwesomiumParams tvtParams)
        {
            myViewBag v = getViewBag(true);
            if (v == null) return null;
            if (v.userEmail == "") return null;
            if (tvtParams == null)
            {
                AjouteDebug("genericCommand2: tvtParam=null");
                return null;
            }
            // Only command1 to command4 are trimmed, and command5 is passed through untouched.
            // Null values are left as null.
            if (tvtParams.command1 != null && tvtParams.command1 != "") tvtParams.command1 = tvtParams.command1.Trim();
            if (tvtParams.command2 != null && tvtParams.command2 != "") tvtParams.command2 = tvtParams.command2.Trim();
            if (tvtParams.command3 != null && tvtParams.command3 != "") tvtParams.command3 = tvtParams.command3.Trim();
            if (tvtParams.command4 != null && tvtParams.command4 != "") tvtParams.command4 = tvtParams.command4.Trim();
            // Only com 85 is routed here, to norvanixExportDatas. Every other value falls through
            // to a null response.
            switch (tvtParams.com)
            {
                case 85:
                    return norvanixExportDatas(v, tvtParams);
            }
            return null;
        }

        #endregion

        #region switches
        /// <summary>
        /// Sets the generalSwitchOff entry of a text flag file. Mode 1 writes 1, and any other mode
        /// writes 0. A missing file is only logged, and an empty file is left unchanged.
        /// </summary>
        private void modifieFlagTXT(myViewBag v, string filename, int mode) // 0=off 1=on
        {
            try
            {
                if (!File.Exists(filename))
                {
                    AjouteDebug("modifieFlagTXT " + filename + " doesn't exist!!");
                    return;
                }
                StreamReader sr = new StreamReader(filename, System.Text.Encoding.UTF8);
                string buffer = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();
                // The file was read completely and its reader closed before the file is rewritten,
                // so the same path can be reopened for writing.
                if (buffer != "")
                {
                    StreamWriter log;
                    if (mode == 1)
                    {
                        // If the key is present with a value other than 0 or 1, Replace finds
                        // nothing and the file is rewritten with the same text.
                        if (buffer.Contains("generalSwitchOff="))
                        {
                            if (buffer.Contains("generalSwitchOff=1"))
                            {
                                AjouteDebug("modifieFlagTXT " + filename + " allready set");
                                return;
                            }
                            // File.CreateText truncates the file, so the whole buffer with the
                            // replaced value is written back.
                            buffer = buffer.Replace("generalSwitchOff=0", "generalSwitchOff=1");
                            log = File.CreateText(filename);
                            log.Write(buffer);
                            log.Flush();
                            log.Close();
                            AjouteDebug("modifieFlagTXT " + filename + " replace 0 by 1");
                        }
                        else
                        {
                            AjouteDebug("modifieFlagTXT  " + filename + " ajoute generalSwitchOff=1");
                            // Without the key, only a new "generalSwitchOff=1" line is appended
                            // and the existing content stays as it was.
                            buffer = "generalSwitchOff=1";
                            log = File.AppendText(filename);
                            log.WriteLine(buffer);
                            log.Flush();
                            log.Close();
                        }
                    }
                    else
                    {
                        if (buffer.Contains("generalSwitchOff="))
                        {
                            if (buffer.Contains("generalSwitchOff=0"))
                            {
                                AjouteDebug("modifieFlagTXT " + filename + " allready cleard");
                                return;
                            }
                            buffer = buffer.Replace("generalSwitchOff=1", "generalSwitchOff=0");
                            log = File.CreateText(filename);
                            log.Write(buffer);
                            log.Flush();
                            log.Close();
                            AjouteDebug("modifieFlagTXT " + filename + " replace 1 by 0");
                        }
                        else
                        {
                            AjouteDebug("modifieFlagTXT  " + filename + " ajoute generalSwitchOff=0");
                            buffer = "generalSwitchOff=0";
                            log = File.AppendText(filename);
                            log.WriteLine(buffer);
                            log.Flush();
                            log.Close();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("modifieFlagTXT Exception error:" + e.Message);
            }
        }
        /// <summary>
        /// Switches a schedule level and its eligible sub-levels. var1 is the top level and var2 is
        /// the mode. Mode 2 clears bit 16384 of publishMode, writes 0 to the flag file and sends
        /// SWITCH_ON. Any other mode sets the bit and sends SWITCH_OFF only when mode is 1.
        /// command1 is "OK" unless an exception occurs.
        /// </summary>
        private TVTAwesomiumParams generalSwitchOn(myViewBag v, TVTAwesomiumParams tvtParam) // 0=off 1=on
        {
            try
            {
                int levelsc = tvtParam.var1;
                int mode = tvtParam.var2;
                AjouteDebug("generalSwitchOn level=" + levelsc + " mode=" + mode);
                List<ScheduleLevels> res = new List<ScheduleLevels>();
                List<ScheduleLevels> slList = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsList(v.myTVTHelper.TVT.myCompanyID, v.tvtUser);
                if (slList != null && slList.Count > 0)
                {
                    // Mode 1 of getAllScheduleLevelChilds leaves out children with bit 8192 and
                    // their whole subtrees. res is filled in place and returned as sllRes.
                    List<ScheduleLevels> sllRes = getAllScheduleLevelChilds(v, slList, levelsc, res, 1);
                    // The top level is added after its descendants. It also goes through the
                    // bit-8192 check in the loop below.
                    for (int i = 0; i < slList.Count; i++)
                    {
                        if (slList[i].compteur == levelsc)
                        {
                            sllRes.Add(slList[i]);
                            AjouteDebug("generalSwitchOn ajoute level principal");
                            break;
                        }
                    }
                    AjouteDebug("generalSwitchOn sllRes=" + SerializeObject(sllRes));
                    if (sllRes.Count > 0)
                    {
                        List<int> CounterIds = new List<int>();
                        List<TVToolsResponseComputersEVW> computerList = v.myTVTHelper.connectToEveryWhere();
                        for (int j = 0; j < sllRes.Count; j++)
                        {
                            ScheduleLevels sl = sllRes[j];
                            sl.putArgument();
                            string name = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, sl.compteur);
                            // Levels with bit 8192 set get no publishMode change, no flag file, no
                            // device update and no reboot target.
                            if ((sl.publishMode & 8192) != 0)
                            {
                                AjouteDebug("generalSwitchOn " + name + " pas concerné");
                                continue;
                            }
                            if (mode == 2)
                            {
                                // The bit is only subtracted when it is set and only added when it
                                // is clear, so repeated calls leave publishMode stable. For
                                // example, 4096 becomes 20480 when switched off and goes back to
                                // 4096 when switched on.
                                if ((sl.publishMode & 16384) != 0)
                                {
                                    sl.publishMode -= 16384;
                                    sl.faitArgument();
                                    v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(sl,v.tvtUser.Compteur);
                                }
                            }
                            else
                            {
                                if ((sl.publishMode & 16384) == 0)
                                {
                                    sl.publishMode += 16384;
                                    sl.faitArgument();
                                    v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(sl,v.tvtUser.Compteur);
                                }
                            }
                            AjouteDebug("generalSwitchOn " + name + " doit switch off");
                            // The flag file lives under tvtslideDir at the full level name, for
                            // example tvtslideDir\Shop\North\flag.txt.
                            modifieFlagTXT(v, tvtslideDir + "\\" + name + "\\flag.txt", mode);
                            modifieDeviceParameters(v, sl);
                            // Collects the counterID of every player whose level is exactly this
                            // schedule level. Players on other levels are not matched here.
                            for (int k = 0; k < computerList.Count; k++)
                            {
                                if (computerList[k].level == sl.compteur)
                                {
                                    CounterIds.Add(computerList[k].counterID);
                                }
                            }
                        }
                        // The remote command and the log entry are only sent when at least one
                        // player was found. Level and flag changes above are kept either way.
                        if (CounterIds.Count > 0)
                        {
                            AjouteDebug("rebooteDiffuseurs count=" + CounterIds.Count);
                            AjouteDebug("generalSwitchOn ids=" + SerializeObject(CounterIds));
                            everyWhereConnection ewe = configureEVW(v, true);
                            if (ewe.status)
                            {
                                AjouteDebug("rebooteDiffuseurs status=true");
                                string cmd = "";
                                // The command text is "1!", then the session number, then "!094¤"
                                // followed by SWITCH_OFF or SWITCH_ON. It is sent to all collected
                                // counter ids in a single call, and the session is stopped
                                // afterwards.
                                if (mode == 1)
                                {
                                    cmd = "1!" + ewe.myNumID.ToString() + @"!094¤SWITCH_OFF";
                                }
                                else
                                {
                                    cmd = "1!" + ewe.myNumID.ToString() + @"!094¤SWITCH_ON";
                                }
                                ewe.oserviceEVW.sendCommandPPCDebut1(CounterIds.ToArray(), cmd, ewe.myNumID); // tv
                                ewe.oserviceEVW.StopSession1(ewe.myNumID);
                            }
                            string fullName = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, levelsc);
                            // A log of type 38 records the top level id, the user and the
                            // direction, using the level's full name.
                            QuaviZo.sources.logs l = new QuaviZo.sources.logs();
                            l.dt = DateTime.Now;
                            l.idElt = levelsc;
                            l.idUser = v.tvtUser.Compteur;
                            l.type = 38;
                            if(mode == 1)
                            {
                                l.Param1 = "general switch OFF for level " + fullName;
                            }
                            else
                            {
                                l.Param1 = "general switch ON for level " + fullName;
                            }
                            v.myTVTHelper.TVT.tvtEVW.sauveLogs(l, l.idUser);
                        }
                        else
                        {
                            AjouteDebug("rebooteDiffuseurs count=0");
                        }
                    }
                    else
                    {
                        AjouteDebug("generalSwitchOn no sllRes");
                    }
                }
                else
                {
                    AjouteDebug("generalSwitchOn no sll2");
                }
                // "OK" is also returned when no levels or no players were found. Only exceptions
                // give "Error".
                tvtParam.command1 = "OK";
            }
            catch (Exception e)
            {
                AjouteDebug("generalSwitchOn Exception error:" + e.Message);
                tvtParam.command1 = "Error";
            }
            return tvtParam;
        }
        /// <summary>
        /// Reports how many players use the schedule level in var1. It returns a new object with
        /// the count in var1 and the PC names, separated by ";", in command2.
        /// </summary>
        private TVTAwesomiumParams findIfScheduleLevelIsUsedByPlayer(myViewBag v, TVTAwesomiumParams tvtParam)
        {
            TVTAwesomiumParams tva = new TVTAwesomiumParams();
            try
            {
                if (v.tvtUser == null)
                {
                    tva.command1 = "error";
                    return tva;
                }
                int levelid = tvtParam.var1;
                if (levelid <= 0)
                {
                    tva.command1 = "error";
                    return tva;
                }
 
                // A null or empty player list counts as zero players and is still returned as
                // "OK".
                List<TVToolsResponseComputersEVW> computers = getPlayerPCList2("", levelid,false);
                if (computers == null || computers.Count == 0)
                {
                    tva.var1 = 0;
                    tva.command1 = "OK";
                    return tva;
                }
                tva.var1 = computers.Count;
                tva.command1 = "OK";
                for(int i = 0; i < computers.Count; i++)
                {
                    // A separator is added before each name once command2 differs from the empty
                    // string. With command2 starting empty, players A and B give "A;B".
                    if (tva.command2 != "") tva.command2 += ";";
                    tva.command2 += computers[i].PCName;
                }

            }
            catch (Exception e)
            {
                AjouteDebug("findIfScheduleLevelIsUsedByPlayer Exception error:" + e.Message);
                tva.command1 = "error";
                return tva;
            }
            return tva;
        }


        #endregion

        #region google auth
        /// <summary>
        /// Starts authenticator enrolment. A new 32-character random hex key is stored
        /// only in googleAutenticatorTemp. The active key stays in place until googleAuthenticator3
        /// promotes it.
        /// </summary>
        private TVTAwesomiumParams googleAuthenticator(myViewBag v, TVTAwesomiumParams tvtParam)
        {
            TVTAwesomiumParams tva = new TVTAwesomiumParams();
            try
            {
                if (v.tvtUser == null)
                {
                    tva.command1 = "error";
                    return tva;
                }
                // Sixteen random bytes from the cryptographic generator become 32 hex characters.
                // BitConverter gives "0A-FF-..." for example, and removing the dashes and
                // lowercasing gives "0aff...".
                byte[] keyBytes = new byte[16];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(keyBytes);
                string key = BitConverter.ToString(keyBytes).Replace("-", "").ToLowerInvariant();
                AjouteDebug("googleAuthenticator key generated");
                // The temporary key is saved before the setup code is built, so the code shown to
                // the user matches what googleAuthenticator2 later checks with var1 = 1.
                v.tvtUser.putArgument();
                v.tvtUser.googleAutenticatorTemp = key;
                v.tvtUser.lastModified = DateTime.Now;
                v.tvtUser.faitArgument();
                v.myTVTHelper.TVT.tvtEVW.TVTUserUpdate(v.tvtUser);

                Google.Authenticator.TwoFactorAuthenticator tfa = new Google.Authenticator.TwoFactorAuthenticator();
                // The secretIsBase32 argument is false, so the library treats the hex string as
                // plain secret text. It returns the QR image in command2 and the manual entry key
                // in command3.
                Google.Authenticator.SetupCode setupCode = tfa.GenerateSetupCode("TVTools", v.tvtUser.Name, key, false, 3);
                AjouteDebug("googleAuthenticator setup code created");
                {
                    tva.command1 = "OK";
                    tva.command2 = setupCode.QrCodeSetupImageUrl;
                    tva.command3 = setupCode.ManualEntryKey;
                }
            }
            catch (Exception e)
            {
                AjouteDebug("googleAuthenticator Exception error:" + e.Message);
                tva.command1 = "error";
            }
            return tva;
        }
        /// <summary>
        /// Checks the one-time code in command1. With var1 = 1 it checks against the pending key
        /// from enrolment, and otherwise against the active key. It changes no stored data and only
        /// returns "OK" or an error text.
        /// </summary>
        private TVTAwesomiumParams googleAuthenticator2(myViewBag v, TVTAwesomiumParams tvtParam)
        {
            TVTAwesomiumParams tva = new TVTAwesomiumParams();
            try
            {
                if (v.tvtUser == null)
                {
                    tva.command1 = "error";
                    return tva;
                }
                string key = "";
                if (tvtParam.var1 == 1)
                {
                    key = v.tvtUser.googleAutenticatorTemp;

                }
                else
                {
                    key = v.tvtUser.googleAutenticator;
                }
                // An empty key is rejected before validation, for example when no enrolment was
                // started or the active key was cleared.
                if (key == "")
                {
                    tva.command1 = "error: key is empty";
                    return tva;
                }
                Google.Authenticator.TwoFactorAuthenticator authenticator = new Google.Authenticator.TwoFactorAuthenticator();
                // The false flag matches the one used when the setup code was generated, so the
                // same hex string is read the same way on both sides.
                bool result = authenticator.ValidateTwoFactorPIN(key, tvtParam.command1, false);
                if (result)
                {
                    AjouteDebug("googleAuthenticator result == true");
                    tva.command1 = "OK";
                }
                else
                {
                    AjouteDebug("googleAuthenticator Eresult == false");
                    tva.command1 = "error: result=false";
                }
            }
            catch (Exception e)
            {
                AjouteDebug("googleAuthenticator Exception error:" + e.Message);
                tva.command1 = "error";
            }
            return tva;
        }
        /// <summary>
        /// Copies the pending key into the active key field and saves the user. No code is checked
        /// here, so the sequence is googleAuthenticator, then googleAuthenticator2 with var1 = 1,
        /// and only then this call.
        /// </summary>
        private TVTAwesomiumParams googleAuthenticator3(myViewBag v, TVTAwesomiumParams tvtParam)
        {
            TVTAwesomiumParams tva = new TVTAwesomiumParams();
            try
            {
                AjouteDebug("googleAuthenticator3 " + SerializeObject(tvtParam));
                if (v.tvtUser == null)
                {
                    tva.command1 = "error";
                    return tva;
                }
                v.tvtUser.putArgument();
                // googleAutenticatorTemp keeps its value after the copy.
                v.tvtUser.googleAutenticator = v.tvtUser.googleAutenticatorTemp;
                v.tvtUser.lastModified = DateTime.Now;
                v.tvtUser.faitArgument();
                v.myTVTHelper.TVT.tvtEVW.TVTUserUpdate(v.tvtUser);
                tva.command1 = "OK";
            }
            catch (Exception e)
            {
                AjouteDebug("googleAuthenticator Exception error:" + e.Message);
                tva.command1 = "error";
            }
            return tva;
        }
        /// <summary>
        /// Stores a marker in the active authenticator field instead of a key: var1 = 1 stores
        /// "mail", var1 = 2 stores "sms", and any other value stores the empty string.
        /// </summary>
        private TVTAwesomiumParams googleAuthenticator4(myViewBag v, TVTAwesomiumParams tvtParam)
        {
            TVTAwesomiumParams tva = new TVTAwesomiumParams();
            try
            {
                if (v.tvtUser == null)
                {
                    tva.command1 = "error";
                    return tva;
                }
                v.tvtUser.putArgument();
                switch (tvtParam.var1)
                {
                    case 1:
                        v.tvtUser.googleAutenticator = "mail";
                        break;
                    case 2:
                        v.tvtUser.googleAutenticator = "sms";
                        break;
                    default:
                        v.tvtUser.googleAutenticator = "";
                        break;
                }
                v.tvtUser.lastModified = DateTime.Now;
                v.tvtUser.faitArgument();
                v.myTVTHelper.TVT.tvtEVW.TVTUserUpdate(v.tvtUser);
                tva.command1 = "OK";
            }
            catch (Exception e)
            {
                AjouteDebug("googleAuthenticator Exception error:" + e.Message);
                tva.command1 = "error";
            }
            return tva;
        }
        /// <summary>
        /// Clears the active authenticator field of the user whose id is in var1 and saves that
        /// user. error1 means the user is unknown, error2 means the caller lacks right 41, and
        /// error3 means another user is out of the caller's reach.
        /// </summary>
        private TVTAwesomiumParams googleAuthenticator5(myViewBag v, TVTAwesomiumParams tvtParam)
        {
            TVTAwesomiumParams tva = new TVTAwesomiumParams();
            try
            {
                if (v.tvtUser == null)
                {
                    tva.command1 = "error";
                    return tva;
                }
                // The target is looked up before the rights check, so an unknown id gives error1
                // even to a caller without the right.
                TVTUser user = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(tvtParam.var1);
                if (user == null)
                {
                    tva.command1 = "error1";
                    return tva;
                }
                // Right 41 is required even when callers reset their own entry.
                if (v.tvtUser.R.rights[41] == 0)
                {
                    tva.command1 = "error2";
                    return tva;
                }
                // The reach check through verifieSiUserEstAccessible is skipped only when the
                // target id equals the caller's own id.
                if (!(tvtParam.var1 == v.tvtUser.Compteur))
                {
                    if (!verifieSiUserEstAccessible(v, user))
                    {
                        tva.command1 = "error3";
                        return tva;
                    }
                }
                user.putArgument();
                user.googleAutenticator = "";
                user.lastModified = DateTime.Now;
                user.faitArgument();
                v.myTVTHelper.TVT.tvtEVW.TVTUserUpdate(user);
                tva.command1 = "OK";
            }
            catch (Exception e)
            {
                AjouteDebug("googleAuthenticator Exception error:" + e.Message);
                tva.command1 = "error";
            }
            return tva;
        }

        #endregion
        #region userProfile
        /// <summary>
        /// Updates the calling user's name, email, company, phone and web access info from command1
        /// to command5 and saves the user. Failed validation returns null before any update is
        /// written.
        /// </summary>
        private TVTAwesomiumParams saveUserProfile(myViewBag v, TVTAwesomiumParams tvtParam)
        {
            TVTAwesomiumParams tva = new TVTAwesomiumParams();
            try
            {
                if (v.tvtUser == null)
                {
                    tva.command1 = "error";
                    return tva;
                }
                // All users of the company are loaded once and used for both the name and the
                // email duplicate checks.
                List<TVTUser> users = v.myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(v.myTVTHelper.TVT.myCompanyID, false, 0, 0, "");
                v.tvtUser.putArgument();

                // An empty command1 keeps the current name.
                if (v.tvtUser.Name != tvtParam.command1 && tvtParam.command1 != "")
                {
                    // A string that validateString rejects returns null and ends the call before
                    // the save.
                    if (validateString(tvtParam.command1, false) == -1) return null; // sql injection
                    bool valide = true;
                    if (users != null && users.Count > 0)
                    {
                        for (int i = 0; i < users.Count; i++)
                        {
                            if(users[i].Compteur == v.tvtUser.Compteur)
                            {
                                continue;
                            }
                            // A name used by another user keeps the old name without an error, and
                            // the call still ends with "OK". The caller's own record is skipped so
                            // that it does not count as a duplicate.
                            if (users[i].Name == tvtParam.command1)
                            {
                                valide = false;
                                break;
                            }
                        }
                    }
                    if (valide)
                    {
                        v.tvtUser.Name = tvtParam.command1;
                    }
                }
                if (v.tvtUser.email != tvtParam.command2 && tvtParam.command2 != "")
                {
                    // The new email needs a pass from verifieSiMailExiste and then a successful
                    // MailAddress parse. A FormatException returns null.
                    bool valide = verifieSiMailExiste(v.tvtUser, users, tvtParam.command2);
                    if (valide)
                    {
                        try
                        {
                            MailAddress m = new MailAddress(tvtParam.command2);
                        }
                        catch (FormatException)
                        {
                            return null;
                        }
                        v.tvtUser.email = tvtParam.command2;
                    }
                }
                // Company and phone are always taken from the request, so an empty value clears
                // them.
                if (v.tvtUser.company != tvtParam.command3)
                {
                    v.tvtUser.company = tvtParam.command3;
                }
                if (v.tvtUser.phone != tvtParam.command4)
                {
                    v.tvtUser.phone = tvtParam.command4;
                }
                string infosTVT = "";
                string webInfos = "";
                // info is split at ",webaccess_info:", whose 16 characters are skipped. For
                // example, "a=1,webaccess_info:x" gives li = 3, the kept part "a=1" and the web
                // part "x".
                int li = v.tvtUser.info.IndexOf(",webaccess_info:");
                if (li != -1)
                {
                    AjouteDebug("setUserRights:li=" + li);
                    if (li != 0) infosTVT = v.tvtUser.info.Substring(0, li);
                    webInfos = v.tvtUser.info.Substring(li + 16);
                }
                else
                {
                    infosTVT = v.tvtUser.info;
                }
                AjouteDebug("saveUserProfile:infosWeb=" + webInfos + " tvtParam.command5=" + tvtParam.command5);
                // An empty command5 drops the web part and its marker. Any other new value is
                // validated and then appended after the kept part, for example
                // "a=1,webaccess_info:y".
                if (webInfos != tvtParam.command5)
                {
                    if (tvtParam.command5 == "")
                    {
                        v.tvtUser.info = infosTVT;
                    }
                    else
                    {
                        AjouteDebug("saveUserProfile:infosTVT=" + infosTVT);
                        if (validateString(tvtParam.command5, false) == -1) return null; // sql injection
                        v.tvtUser.info = infosTVT + ",webaccess_info:" + tvtParam.command5;
                        AjouteDebug("saveUserProfile:v.tvtUser.info final=" + v.tvtUser.info);
                    }
                }
                v.tvtUser.lastModified = DateTime.Now;
                v.tvtUser.faitArgument();
                v.myTVTHelper.TVT.tvtEVW.TVTUserUpdate(v.tvtUser);
                tva.command1 = "OK";
            }
            catch (Exception e)
            {
                AjouteDebug("googleAuthenticator Exception error:" + e.Message);
                tva.command1 = "error";
            }
            return tva;
        }

        #endregion
        #region model
        /// <summary>
        /// Builds a new database file holding one record from an existing one. var1 is the source
        /// database id, var2 the record id, var3 the target level, var4 the thumbnail id and
        /// command1 the new file name. On success the new item id is returned in var1 and command1
        /// is not assigned.
        /// </summary>
        private TVTAwesomiumParams saveRecordAsModel(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            TVTAwesomiumParams tva = new TVTAwesomiumParams();
            try
            {
                int databaseId = tvtParams.var1;
                int recordId = tvtParams.var2;
                int destinationlevel = tvtParams.var3;
                int sourceMasterDatabaseId = tvtParams.var4;
                string newDatabaseName = tvtParams.command1;
                AjouteDebug("saveRecordAsModel databaseId=" + databaseId + " recordId=" + recordId + " destinationlevel=" + destinationlevel);
                string name;
                name = getFullMediaItemName1(v, destinationlevel, "");
                name = name.TrimEnd('\\');
                string destLevelName = name;
                AjouteDebug("saveRecordAsModel destLevelName=" + destLevelName);

                // Write access (mode 5) is checked on the target level first and then on the
                // source database.
                if (verifyIfUserCanAccessMedia(v, name, 5, true, null, true) == null)
                {
                    tva.command1 = "Error:not authorized4";
                    AjouteDebug("saveRecordAsModel " + tva.command1);
                    return tva;
                }

                name = getFullMediaItemName1(v, databaseId, "");
                name = name.TrimEnd('\\');

                if (verifyIfUserCanAccessMedia(v, name, 5, true, null, true) == null)
                {
                    tva.command1 = "Error:not authorized";
                    AjouteDebug("saveRecordAsModel " + tva.command1);
                    return tva;
                }
                string masterDatabaseFile = mediasDir + "\\misc\\databases\\" + name;
                masterDatabaseFile = sanitizeFilename(masterDatabaseFile);
                AjouteDebug("saveRecordAsModel filename=" + masterDatabaseFile);
                if (!File.Exists(masterDatabaseFile))
                {
                    tva.command1 = "Error:not existing";
                    AjouteDebug("saveRecordAsModel " + tva.command1);
                    return tva;
                }
                myXML xml = new myXML();
                xml = xml.loadMyXML(masterDatabaseFile);
                if (xml == null)
                {
                    tva.command1 = "Error:not existing1";
                    AjouteDebug("saveRecordAsModel " + tva.command1);
                    return tva;
                }
                // At least two fields are required, and field 0, which holds the record ids, must
                // have records.
                if (xml.fields == null || xml.fields.Count < 2 || xml.fields[0].records == null || xml.fields[0].records.Count == 0)
                {
                    tva.command1 = "Error:not existing2";
                    AjouteDebug("saveRecordAsModel " + tva.command1);
                    return tva;
                }

                // The loop runs backwards so that RemoveAt(i) does not shift records that are
                // still to be visited. Each field's records list must be at least as long as field
                // 0's list.
                for(int i=xml.fields[0].records.Count-1; i >= 0; i--)
                {
                    int id = 0;
                    try
                    {
                        // An id that cannot be parsed stays 0, so that record is removed unless
                        // recordId is 0.
                        id = int.Parse(xml.fields[0].records[i].val);
                    }
                    catch { }
                    // Example: ids 4, 7, 9 with recordId 7. Records 9 and 4 are removed from every
                    // field, and 7 is kept with its id rewritten to "1". With no match, every
                    // record is removed and the empty file is still saved.
                    if(id != recordId)
                    {
                        for (int j = 0; j < xml.fields.Count; j++)
                        {
                            xml.fields[j].records.RemoveAt(i);
                        }
                    }
                    else
                    {
                        xml.fields[0].records[i].val = "1";
                    }
                }
                string destFolder = mediasDir + "\\misc\\Databases\\" + destLevelName;
                // The new name must be non-empty and must stay inside the target level's folder
                // once joined to it.
                if (string.IsNullOrEmpty(newDatabaseName) || !isPathInsideFolder(destFolder, destFolder + "\\" + newDatabaseName))
                {
                    tva.command1 = "Error: bad name";
                    AjouteDebug("saveRecordAsModel " + tva.command1);
                    return tva;
                }
                // A type 5 item with the same name on the target level blocks creation. Creation
                // returning null is reported as the same kind of clash.
                MediaItems mi = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromNameSQL(newDatabaseName, destinationlevel, 5, false);
                if(mi != null)
                {
                    tva.command1 = "Error: name allready existing";
                    AjouteDebug("saveRecordAsModel " + tva.command1);
                    return tva;
                }
                mi = v.myTVTHelper.TVT.tvtEVW.createMediaItems(destinationlevel, 5, 0, v.myTVTHelper.TVT.myCompanyID, "", newDatabaseName, 0,0, v.tvtUser.email);
                if(mi == null)
                {
                    tva.command1 = "Error: name allready existing2";
                    AjouteDebug("saveRecordAsModel " + tva.command1);
                    return tva;
                }
                tva.var1 = mi.compteur;
                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(mi, v.tvtUser.Compteur);
                // The new item is registered and its change is signalled before the file is
                // written, so any later failure is caught with the item already existing.
                v.myTVTHelper.TVT.tvtEVW.finChangementPourMediaItem(0, 2, v.myTVTHelper.TVT.IDMachine, mi.compteur, 4, v.tvtUser.email);
                string dest = destFolder + "\\" + newDatabaseName;
                xml.saveMyXML(dest, false, false);
                // thumbnails
                string sourceThumbPath = Path.GetDirectoryName(masterDatabaseFile) + "\\temp\\masterDb\\id_" + sourceMasterDatabaseId + ".jpg";
                string destThumbPath = Path.GetDirectoryName(dest) + "\\temp\\" + Path.GetFileNameWithoutExtension(dest) + "_xml.jpg";
                AjouteDebug("thumbSource=" + sourceThumbPath + " thumbDest=" + destThumbPath);

                if (File.Exists(sourceThumbPath))
                {
                    v.myTVTHelper.TVT.creeTousDirectory(destThumbPath);
                    File.Copy(sourceThumbPath, destThumbPath, true);
                }
            }
            catch (Exception e)
            {
                AjouteDebug("scheduleLevelsAddSubLevel Exception error:" + e.Message);
                tva.command1 = "error";
            }
            return tva;
        }
        /// <summary>
        /// Builds a comma list of ids from a media item up through its parents until startingLevel
        /// or an item with level 0 is reached. For example, item 10 under 7 under 3, with
        /// startingLevel 3, gives "10,7,3".
        /// </summary>
        private string getLevelsFromIdMedias(myViewBag v, int startingLevel, int id, string source)
        {
            AjouteDebug("getLevelsFromIdMedias startingLevel=" + startingLevel + " id=" + id + " source=" + source);
            if (source != "") source += ",";
            source += id.ToString();
            if (id == startingLevel)
            {
                return source;
            }
            MediaItems mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, id);
            if (mi != null)
            {
                // A parent of 0 ends the walk, so the list ends at the top item when startingLevel
                // is never met.
                if (mi.level != 0)
                {
                    return getLevelsFromIdMedias(v, startingLevel, mi.level, source);
                }
                else
                {
                    return source;

                }
            }
            else
            {
                // A missing item anywhere on the path discards the whole list and returns the
                // empty string.
                AjouteDebug("getLevelsFromIdMedias mi=null!!");
                return "";
            }
        }
        /// <summary>
        /// Does the same walk over an in-memory schedule level list. An id absent from the list
        /// returns "", so a chain that never meets startingLevel usually yields "".
        /// </summary>
        private string getScheduleLevelsFromId(myViewBag v, List<ScheduleLevels> sll, int startingLevel, int id, string source)
        {
            if (source != "") source += ",";
            source += id.ToString();
            if (id == startingLevel)
            {
                return source;
            }
            ScheduleLevels sl = null;
            for (int i = 0; i < sll.Count; i++)
            {
                if (sll[i].compteur == id)
                {
                    sl = sll[i];
                    break;
                }
            }
            if (sl != null)
            {
                return getScheduleLevelsFromId(v, sll, startingLevel, sl.level, source);
            }
            return "";
        }

        #endregion
        #region  schedulelevel
        /// <summary>
        /// Depth-first walk that appends each level whose parent is the given level and then
        /// recurses into it, so parents come before their descendants. The start level itself is
        /// not added, and the list passed in is filled and returned.
        /// </summary>
        private List<ScheduleLevels> getAllScheduleLevelChilds(myViewBag v, List<ScheduleLevels> sll, int level, List<ScheduleLevels> sllRes, int mode)
        {
            for (int i = 0; i < sll.Count; i++)
            {
                if (sll[i].level == level)
                {
                    bool add = true;
                    // Mode 0 adds every child. Mode 1 skips children with bit 8192. Mode 2 skips
                    // children with a non-zero masterMode and bit 4096. A skipped child's subtree
                    // is never visited.
                    if(mode != 0)
                    {
                        sll[i].putArgument();
                        if (mode == 1) // switch
                        {
                            if ((sll[i].publishMode & 8192) != 0)
                            {
                                add = false;
                            }
                        }
                        if (mode == 2) // generalswitch
                        {
                            if (sll[i].masterMode != 0)
                            {
                                if ((sll[i].publishMode & 4096) != 0)
                                {
                                    AjouteDebug("getAllScheduleLevelChilds 0x1000 level=" + sll[i].compteur + " name="+sll[i].name);
                                    add = false;
                                }
                            }
                        }
                    }
                    if (add)
                    {
                        sllRes.Add(sll[i]);
                        sllRes = getAllScheduleLevelChilds(v, sll, sll[i].compteur, sllRes, mode);
                    }
                }
            }
            return sllRes;
        }
        /// <summary>
        /// Creates a sub-level named command1 under the level in var1 and builds its schedule. The
        /// new id is returned in var2, and command2 is empty on success or holds an error text.
        /// Access, lookup and root failures return null.
        /// </summary>
        private TVTAwesomiumParams scheduleLevelsAddSubLevel(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            try
            {
                int levelsc = tvtParams.var1;
                string name = tvtParams.command1;
                tvtParams.command2 = "";
                AjouteDebug("scheduleLevelsAddSubLevel level=" + levelsc + " name=" + name);
                // The level must pass verifieSiScheduleLevelEstAccessible with mode 2 before
                // anything is read or created.
                if (!verifieSiScheduleLevelEstAccessible(v, levelsc, 2))
                {
                    AjouteDebug("scheduleLevelsAddSubLevel id=" + levelsc + " not accessible for user " + v.userEmail);
                    return null;
                }
                List<ScheduleLevels> sll = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, levelsc, 0, "");
                if(sll == null || sll.Count != 1)
                {
                    AjouteDebug("scheduleLevelsAddSubLevel cannot find level=" + levelsc);
                    return null;
                }
                ScheduleLevels sl = sll[0];
                sl.putArgument();
                // A level whose own parent is 0 is refused, so sub-levels are only added below
                // non-root levels.
                if(sl.level == 0)
                {
                    AjouteDebug("scheduleLevelsAddSubLevel cannot add from root for level=" + levelsc);
                    return null;
                }
                // The new level takes paramSL and masterLevel from its parent. An id of 0 means
                // creation failed.
                int nouveauId = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, levelsc, name, sl.paramSL, sl.masterLevel);
                if(nouveauId == 0)
                {
                        AjouteDebug("scheduleLevelsAddSubLevel cannot create schedule");
                        tvtParams.command2 = "error cannot create sublevel";
                         return tvtParams;
                }
                // The new level is read back so its own fields, such as masterMode, are used for
                // the defaults below.
                sll = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, nouveauId, 0, "");
                if (sll == null || sll.Count != 1)
                {
                    AjouteDebug("scheduleLevelsAddSubLevel  cannot create schedule1");
                    tvtParams.command2 = "error cannot create sublevel1";
                    return tvtParams;
                }
                ScheduleLevels sl2 = sll[0];
                sl2.putArgument();
                // An empty tvtcond (0) gets 127 when masterMode is 1, and 62 otherwise. Non-zero
                // values are kept.
                if(sl2.masterMode == 1)
                {
                    if(sl2.tvtcond == 0)
                          sl2.tvtcond = 127;
                }
                else
                {
                    if(sl2.tvtcond == 0)
                          sl2.tvtcond = 62;
                }
                creeSchedule2(v, sl2, true, 0, 0, null);
                tvtParams.var2 = nouveauId;
            }
            catch (Exception e)
            {
                AjouteDebug("scheduleLevelsAddSubLevel Exception error:" + e.Message);
            }
            return tvtParams;
        }

        #endregion
    }

}
