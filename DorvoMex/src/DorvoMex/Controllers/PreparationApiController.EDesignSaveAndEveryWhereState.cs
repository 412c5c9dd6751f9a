/*
 * Connects an Angular editing front end to template files, background jobs and a remote
 * "everyWhere" player service. Edited design fields are copied into the first record of each
 * template field and saved. A config file is written to queue a player background-image job. A
 * preview command is sent to one device, and the code polls for the reply and then for the image
 * file. Player lists are built and filtered by schedule level, and activity counts are computed
 * over a user and all users below it. The allowed player counter IDs are kept in a process-wide
 * list keyed by email and guid, which the three everyWhereIdsList helpers add to, clear and read.
 * Most methods catch exceptions, log them through AjouteDebug, and return empty, null or false
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Web;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Web.Http.Results;
using System.Xml.Serialization;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Web.Http.Filters;
using System.Threading;
using System.Configuration;
using System.Globalization;
using System.Net.Security;
using Google.Authenticator;
using DevExpress.Spreadsheet;
using DevExpress.XtraRichEdit;
using DorvoMex.Models;
using QuaviZo.Helper;
using QuaviZo.sources;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {

        //***********************************************************************************
        private void updateEDesignForAngular(myViewBag v, string name, Employee e)
        //***********************************************************************************
        {
            // Applies an edited design to the template stored under name. It copies position
            // offsets and, depending on field type, a media path or text into record 0 of each
            // field, then saves. Any failure is logged and swallowed, so the caller cannot tell
            // whether the save happened.
            try
            {
                // str1 only feeds the debug line; the method itself does not use mediasDir.
                string str1 = mediasDir;
                AjouteDebug("updateEDesignForAngular name=" + name + " MediasDir=" + str1);
                TVTTemplateDef d = new TVTTemplateDef();
                // load returns the instance to use, which may be null, so the result replaces d
                // instead of filling the object created above.
                d = d.load(name, "");
                // Only the first field's record list is checked here; every field is later written
                // through enregs[0].
                if (d == null || d.fields == null || d.fields.Count == 0 || d.fields[0].enregs == null || d.fields[0].enregs.Count == 0)
                {
                    AjouteDebug("updateEDesignForAngular cannot load name=" + name);
                    return;
                }

                // Template fields and edited fields are paired by index, so the counts must match;
                // on a mismatch nothing is written.
                if (d.fields.Count != e.fields.Count)
                {
                    AjouteDebug("updateEDesignForAngular cannot load name=" + name + " d.fields[0].enregs.Count("+ d.fields[0].enregs.Count + ")!=e.fields.Count(" + e.fields.Count + ")");
                    return;
                }

                for (int idx = 0; idx < d.fields.Count; idx++)
                {
                    TVTTemplateDefField field = d.fields[idx];
                    // When the flag is set, all four offsets are copied with .Value; if any of
                    // them is null, .Value throws, the outer catch logs it, and d.save is never
                    // reached.
                    if (e.fields[idx].modified==true)
                    {
                        field.enregs[0].modified = true;
                        field.enregs[0].modDx = e.fields[idx].modDx.Value;
                        field.enregs[0].modDy = e.fields[idx].modDy.Value;
                        field.enregs[0].modTx = e.fields[idx].modTx.Value;
                        field.enregs[0].modTy = e.fields[idx].modTy.Value;
                    }
                    else
                    {
                        // Clearing the offsets to zero keeps an unmodified field from carrying
                        // offsets left over from an earlier edit.
                        field.enregs[0].modified = false;
                        field.enregs[0].modDx = 0;
                        field.enregs[0].modDy = 0;
                        field.enregs[0].modTx = 0;
                        field.enregs[0].modTy = 0;
                    }

                    switch (field.type)
                    {
                        case 2:
                            {
                                string s = e.fields[idx].val;
                                // Order matters: slashes become backslashes before the prefix
                                // swap, because the prefix is matched with backslashes. Example:
                                // "TVTCloud:/Medias/a%20b.jpg" becomes "TVTCloud:\Medias\a b.jpg"
                                // and then "c:\tvtools\a b.jpg". Only %20 is decoded; other
                                // escapes stay as they are.
                                s=s.Replace("%20", " ");
                                s=s.Replace("/","\\");
                                s = s.Replace("TVTCloud:\\Medias", "c:\\tvtools");
                                field.enregs[0].source = s;
                                AjouteDebug("updateEDesignForAngular media origin=" + e.fields[idx].val + " df.enregs[0].source=" + field.enregs[0].source);
                            }
                            break;
                        // Type 3 fields keep their stored content here; saveEDesignForAngular is
                        // where they are converted.
                        case 3:

                            break;
                        default:
                            {
                                // var3 and var4 are overwritten only when the edit supplies them,
                                // but content is always replaced, even with an empty value.
                                if (e.fields[idx].var3.HasValue) { 
                                    field.enregs[0].var3 = e.fields[idx].var3.Value;
                                }
                                if (e.fields[idx].var4.HasValue)
                                {
                                    field.enregs[0].var4 = e.fields[idx].var4.Value;
                                }
                                field.enregs[0].content = e.fields[idx].val;
                            }
                            break;
                    }
                }

                // The whole definition is written back under the same name, so fields left
                // unmatched keep their loaded values.
                d.save(name, "");

            }
            catch (Exception ex)
            {
                AjouteDebug("updateEDesignForAngular error:" + ex.Message.ToString());
            }
        }

        //*************************************************************************
        private bool saveEDesignForAngular(string name, Employee e)
        //*************************************************************************
        {
            // Stores field values (text, or RTF built from HTML) into record 0 of each template
            // field and saves. There is no try here, so decoding or conversion errors reach the
            // caller. The method returns false only when the template cannot be loaded. e.fields
            // is indexed by the template's field positions, so it must have at least as many
            // entries.
            AjouteDebug("saveEDesignForAngular name=" + name);
            TVTTemplateDef d = new TVTTemplateDef();
            d = d.load(name, "");
            if (d == null || d.fields == null || d.fields.Count == 0 || d.fields[0].enregs == null || d.fields[0].enregs.Count == 0)
            {
                AjouteDebug("saveEDesignForAngular cannot load name=" + name);
                return false;
            }

            for (int idx = 0; idx < d.fields.Count; idx++)
            {
                TVTTemplateDefField field = d.fields[idx];
                switch (field.type)
                {
                    // Media fields are only logged; their stored source is left unchanged.
                    case 2:
                        {
                            AjouteDebug("saveEDesignForAngular media field[" + idx + "]="+ e.fields[idx].val);
                        }
                        break;
                    case 3:
                        {
                            AjouteDebug("saveEDesignForAngular name=" + name + " RTF detected");
                            // An empty value clears both the RTF and the HTML form, so the two
                            // never disagree.
                            if (e.fields[idx].val != "")
                            {
                                // The value arrives as base64 of UTF-8 HTML. The decoded HTML is
                                // kept in contentHTML and then converted to RTF for content.
                                var lBase64EncodedBytes = Convert.FromBase64String(e.fields[idx].val);
                                string s = System.Text.Encoding.UTF8.GetString(lBase64EncodedBytes);
                                field.enregs[0].contentHTML = s;

                                // The DevExpress document server does the HTML-to-RTF conversion;
                                // the using block disposes it once RtfText has been read.
                                using (RichEditDocumentServer r = new RichEditDocumentServer())
                                {
                                    r.HtmlText = s;
                                    string ss = r.RtfText;
                                    // Everything from the theme-data group onward is cut off and a
                                    // single closing brace is appended. Example: "{\rtf1
                                    // ...text{\*\themedata ...}...}" becomes "{\rtf1 ...text}".
                                    int indice = ss.IndexOf(@"{\*\themedata");
                                    if (indice != -1)
                                    {
                                        ss = ss.Substring(0, indice) + "}";
                                    }
                                    AjouteDebug("saveEDesignForAngular rtf=" + ss);
                                    field.enregs[0].content = ss;
                                }
                            }
                            else
                            {
                                field.enregs[0].content = "";
                                field.enregs[0].contentHTML = "";
                            }
                        }
                        break;
                    default:
                        {
                            // Other field types store the raw string with no decoding.
                            field.enregs[0].content = e.fields[idx].val;
                            AjouteDebug("saveEDesignForAngular field[" + idx + "]=" + field.enregs[0].content);
                        }
                        break;
                }
            }

            // Saving happens only after every field has been handled, so an exception partway
            // through leaves the file as it was.
            d.save(name, "");
            return true;
        }

        //*************************************************************************
        private void getPlayerBKImageForEDesign(string name)
        //*************************************************************************
        {

            // Queues a background-image job for a media file by writing a parameter file. Nothing
            // is returned or awaited, and errors are only logged.
            AjouteDebug("getPlayerBKImageForEDesign name=" + name);
            try
            {

                myViewBag v = getViewBag(false);
                if (v == null) return;
                // name must start with mediasDir plus one separator character. Example: mediasDir
                // "d:\m" (length 4) and name "d:\m\a\b.jpg" give Substring(5) = "a\b.jpg", so
                // command1 ends in "c:\tvtools\a\b.jpg". If mediasDir is empty, no file is
                // written.
                int l = mediasDir.Length;
                if (l > 0)
                {
                    string s = "TVTSchedulerPage¤c:\\tvtools\\" + name.Substring(l + 1);

                    QuaviZo.sources.GeneralParams params1 = new QuaviZo.sources.GeneralParams();
                    params1.command1 = s;


                    string email = v.userEmail.Replace('@', '_');
                    email = email.Replace('.', '_');

                    // A fixed culture keeps the timestamp format independent of the server's
                    // settings.
                    CultureInfo new_culture = new CultureInfo("fr-FR");
                    Guid guid = Guid.NewGuid();
                    string g = guid.ToString();
                    // l is reused to find the last GUID group, the final 12 hex digits, which
                    // makes the job name unique.
                    l = g.LastIndexOf('-');
                    if (l != -1)
                    {
                        g = g.Substring(l + 1);
                    }

                    // command2 has the form "_<email token>_<yyMMddHHmmss>_<guid group>_", wrapped
                    // in underscores.
                    string s3 = "_" + email + "_" + DateTime.Now.ToString("yyMMddHHmmss", new_culture) + "_" + g + "_";
                    params1.command2 = s3;

                    // The config file name uses the same GUID group as command2, which ties the
                    // file to the job it describes.
                    string s2 = TVToolsDir + @"\prive\dotNET\TVTSchedulerScanner\jobsPlayerBK\config_" + g + ".xml";


                    AjouteDebug("getPlayerBKImageForEDesign command1=" + params1.command1);
                    AjouteDebug("getPlayerBKImageForEDesign command2=" + params1.command2);
                    AjouteDebug("getPlayerBKImageForEDesign configFile=" + s2);

                    // Writing this file is the method's only output.
                    params1.write(s2);

                }



            }
            catch (Exception ex)
            {
                AjouteDebug("getPlayerBKImageForEDesign error:" + ex.Message.ToString());
            }


        }
        /// <summary>
        /// Has the RemoteCertificateValidationCallback signature and accepts a certificate only
        /// when SslPolicyErrors reports no error of any kind.
        /// </summary>
        static bool ValidateServerCertificate(
          object sender,
          X509Certificate certificate,
          X509Chain chain,
          SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }


        //*************************************************************************
        private string testEveryWhere(string name, int record)
        //*************************************************************************
        {

            // Asks one configured device for a preview of template name and record. It waits for
            // the command to finish, then waits for the image to appear, copies it into the
            // publish folder and returns its relative path. Every failure returns "".
            myViewBag v = getViewBag(true);
            if (v == null)
            {
                return "";
            }

            try
            {

                int deviceId = 0;
                // deviceId stays 0 if the parameter file is missing, the preview switch is not
                // "true", or the ID is empty. The command is still sent in those cases, addressed
                // to device 0.
                string p = v.myTVTHelper.loadFile("misc\\serverParameters.xml", 0, false, 1);
                TVTConfig2 c = new TVTConfig2();
                c = c.load(p);
                if (c != null)
                {
                    string ppp = v.myTVTHelper.getTVTConfig2Parameter(c, "webAccess android preview (on=true)");
                    if (ppp == "true")
                    {

                        ppp = v.myTVTHelper.getTVTConfig2Parameter(c, "webAccess preview device1 ID");
                        if (ppp != "")
                        {
                            // int.Parse throws on a non-numeric ID; the outer catch then makes the
                            // method return "".
                            deviceId = int.Parse(ppp);
                        }
                        if (deviceId == 0)
                        {
                            AjouteDebug("testEveryWhere webAccess preview device1 ID not set!");
                        }
                    }
                    else
                    {
                        AjouteDebug("testEveryWhere webAccess android preview (on=true) no set in parameters file!");
                    }
                }
                else
                {
                    AjouteDebug("testEveryWhere cannot load misc\\serverParameters.xml!");
                }

                Guid guid = Guid.NewGuid();
                string g = guid.ToString();
                int i = g.LastIndexOf('-');
                if (i != -1)
                {
                    g = g.Substring(i + 1);
                }
                CultureInfo new_culture = new CultureInfo("fr-FR");

                // g1 (user name, timestamp and GUID group) goes into the command and into the
                // expected image name, which is how the reply file is recognised.
                string g1 = v.tvtUser.Name + "_" + DateTime.Now.ToString("yyMMddHHmmss", new_culture) + "_" + g;




                everyWhereConnection c1 = configureEVW(v, true);
                if (c1.status)
                {
                    List<int> l = new List<int>();
                    l.Add(deviceId);
                    // Example: name "t1" and record 3 give
                    // "...getPreview(name=t1,record=3,guid=<g1>)", prefixed with "1!", the session
                    // number and "!".
                    string str = "092¤getPreview(name=" + name + ",record=" + record + ",guid=" + g1 + ")";
                    str = "1!" + c1.myNumID + "!" + str;
                    AjouteDebug("testEveryWhere send for device Id=" + deviceId + " com:" + str);

                    // The send only starts the command; completion is found by polling
                    // sendCommandPPCLoop1 with the same session number.
                    c1.oserviceEVW.sendCommandPPCDebut1(l.ToArray(), str, c1.myNumID);
                    int state = 0;
                    nvService.TVToolsResponseSendCommandPPC resp = null;
                    int timeOut = 0;
                    // state 0 means waiting, 1 a polling exception, 2 "finished", and 3 an error
                    // reported in the response. The loop polls about once a second. When timeOut
                    // passes 30, on the 31st poll, the command is cancelled and the loop ends.
                    while (state == 0)
                    {
                        try
                        {
                            resp = c1.oserviceEVW.sendCommandPPCLoop1(c1.myNumID);
                            if (resp != null)
                            {
                                if (resp.mess == "finished" || resp.error != null)
                                {
                                    if (resp.mess == "finished")
                                    {
                                        state = 2;
                                    }
                                    else
                                    {
                                        state = 3;
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // resp keeps the previous poll's object, so the message is recorded
                            // only if an earlier poll returned one.
                            if (resp != null) resp.error = e.Message.ToString();
                            state = 1;
                        }

                        timeOut++;
                        // The timeout test runs before the state test, so a "finished" on the 31st
                        // poll also triggers breakCommandPPC2; state 2 is still kept and the file
                        // wait still runs.
                        if (timeOut > 30)
                        {
                            c1.oserviceEVW.breakCommandPPC2(c1.myNumID);
                            break;
                        }

                        if (state == 0) Thread.Sleep(1000);
                    }

                    // Only a "finished" command leads to the file wait. That wait makes up to 15
                    // checks, the first at once and then one per second.
                    if (state == 2)
                    {
                        string file = mediasDir + @"\Uploads\previews\im_" + g1 + ".jpg";
                        AjouteDebug("teste si existe " + file);
                        timeOut = 0;
                        for (; timeOut < 15; timeOut++, Thread.Sleep(1000))
                        {
                            if (System.IO.File.Exists(file))
                            {
                                string s2 = tvtslideDir + @"\.Publish\IFD\" + Path.GetFileName(file);
                                // File.Copy without overwrite throws if the target exists; the
                                // unique g1 keeps names from colliding, and any exception ends in
                                // "".
                                System.IO.File.Copy(file, s2);
                                // The session is stopped before the path is returned; the failure
                                // path below stops it as well.
                                c1.oserviceEVW.StopSession1(c1.myNumID);
                                // The returned path uses forward slashes and is relative to
                                // tvtslideDir.
                                return ".Publish/IFD/" + Path.GetFileName(file);
                            }
                            AjouteDebug("testEveryWhere file doesn't exist");
                        }

                    }

                    AjouteDebug("testEveryWhere cannot get file");

                    c1.oserviceEVW.StopSession1(c1.myNumID);

                }


                else
                {
                    AjouteDebug("testEveryWhere cannot connect to everyWhere");
                }

            }
            catch (Exception e)
            {
                AjouteDebug("testEveryWhere  Exception error:" + e.Message.ToString());
            }


            return "";
        }

        //************************************************************************************
        private List<everyWhereDatas> getEtatDiffuseurs(myViewBag v)
        //***********************************************************************************
        {
            // Returns null when the service cannot be reached, the reply has an error or no
            // players, the database object is null, or an exception occurs. Otherwise it returns
            // one entry per player.
            List<everyWhereDatas> e = null;


            everyWhereConnection c1 = configureEVW(v, true);
            if (!c1.status)
            {
                AjouteDebug("getEtatDiffuseurs cannot connect to everyWhere");
                return null;
            }

            try
            {
                nvService.TVToolsResponse resp;
                // The player list is requested for the connection's own company only.
                int[] companyIds = new int[1];
                companyIds[0] = c1.EVWCompanyID;

                resp = c1.oserviceEVW.getPlayerPCList2(companyIds);
                if (resp.error == null)
                {
                    List<TVToolsResponseComputersEVW> l = new List<TVToolsResponseComputersEVW>();
                    // The service reply is a serialized string; the empty list passed in tells the
                    // deserializer the target type.
                    l = (List<TVToolsResponseComputersEVW>)v.myTVTHelper.TVT.DeserializeObjectString(resp.res, l);
                    if (l != null && l.Count > 0)
                    {
                        AjouteDebug("getEtatDiffuseurs count=" + l.Count);
                        for (int i = 0; i < l.Count; i++)
                        {
                            // metArgument runs on each computer before it is wrapped.
                            l[i].metArgument();

                        }

                        string error = null;

                        // Connection values are decrypted from the shared options before use, and
                        // error receives any message from the constructor by reference.
                        everyWhereDatabase.TVToolsEveryWhereDatabase oDB = new everyWhereDatabase.TVToolsEveryWhereDatabase(
                            v.myTVTHelper.decryptString(v.myTVTHelper.mySingletonForTVT.myTVTOptions.sqlName),
                            v.myTVTHelper.mySingletonForTVT.myTVTOptions.typeBase,
                            v.myTVTHelper.decryptString(v.myTVTHelper.mySingletonForTVT.myTVTOptions.sqlOptions),
                            v.myTVTHelper.mySingletonForTVT.myTVTOptions.sqlPrefix,
                            ref error
                            );
                        if (oDB != null)
                        {
                            oDB.ok = 1;

                            e = new List<everyWhereDatas>();
                            for (int i = 0; i < l.Count; i++)
                            {
                                everyWhereDatas d = new everyWhereDatas();
                                d.computer = l[i];
                                // Every entry gets _state 1; per-player state is not examined
                                // here.
                                d._state = 1;
                                e.Add(d);
                            }
                        }

                    }
                }
            }
            catch (Exception e1)
            {
                if (e1.Message != null)
                {
                    string s = "getEtatDiffuseurs error:  " + e1.Message;
                    AjouteDebug(s);
                }
            }

            // Runs after success and after a caught exception alike; only the early return on a
            // failed connection skips it.
            c1.oserviceEVW.StopSession1(c1.myNumID);

            return e;

        }

        /// <summary>
        /// getUserLogs
        /// </summary>
        /// <returns></returns>
        //*************************************************************************
        [System.Web.Http.HttpPost]
        [System.Web.Http.Authorize]
        public userLogStats getUserLogs(int level)
        //*************************************************************************
        {
            // Builds activity figures for a user and all users under it. Callers are rejected with
            // null unless they are signed in, have an email, have a user record and hold right 41.
            // Any failure returns null.
            AjouteDebug("getUserLogs 0");


            myViewBag v = getViewBag(true);
            if (v == null) return null;
            if (v.userEmail == "") return null;
            if (v.tvtUser == null) return null;
            if (v.tvtUser.R.rights[41] == 0) return null;

            try
            {
                CultureInfo new_culture = new CultureInfo("fr-FR");
                userLogStats p = new userLogStats();
                // The level argument is used as the SQL id of the user to report on.
                TVTUser u = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(level);
                if (u == null)
                {
                    AjouteDebug("getUserLogs cannot get TVTools user for id=" + level);
                    return null;
                }
                u.putArgument();
                // The target user's rights are loaded from its right string before the access
                // check below.
                u.R.chargeRights(u.rightString);
                AjouteDebug("getUserLogs get rightString=" + u.rightString);

                // Reporting on another user requires verifieSiUserEstAccessible to pass; reporting
                // on oneself skips that check.
                if (u.Compteur != v.tvtUser.Compteur)
                {
                    if (verifieSiUserEstAccessible(v, u) == false) return null;

                }

                AjouteDebug("getUserLogs OK");



                // userl holds u itself followed by all its descendants, so a user with no children
                // still counts as 1.
                List<TVTUser> userl = getAllChildUsers(v, u);
                if (userl != null)
                {
                    string userIds = "";
                    if (userl != null && userl.Count > 1)
                    {
                        for (int i = 0; i < userl.Count; i++)
                        {
                            if (userIds != "") userIds += ",";
                            userIds += userl[i].Compteur;
                        }
                    }


                    // Both counters start at the full user count; the not-connected figure is
                    // refined only if the 31-day logs load.
                    p.usersCount = userl.Count;
                    p.usersCountNotConnected = userl.Count;


                    // The cutoff is midnight today minus 7 days, so the time of day does not shift
                    // the window.
                    DateTime d = DateTime.Now;
                    d = new DateTime(d.Year, d.Month, d.Day);
                    d = d.AddDays(-7);
                    AjouteDebug("getUserLogs userl.Count=" + userl.Count + " date=" + d.ToString("dd/MM/yyyy HH:mm:ss", new_culture));
                    List<QuaviZo.sources.logs> myLogs = v.myTVTHelper.TVT.tvtEVW.getlogsSQL(0, 0, 3, d, d, "");
                    if (myLogs != null)
                    {
                        AjouteDebug("getUserLogs myLogs.Count=" + myLogs.Count);
                        List<QuaviZo.sources.logs> myLogs2 = new List<QuaviZo.sources.logs>();
                        // Each user is counted once at most: the inner loop stops at that user's
                        // first log. Example: users 5, 9 and 12 with logs from 5, 5 and 12 give 2.
                        for (int i = 0; i < userl.Count; i++)
                        {
                            for (int ii = 0; ii < myLogs.Count; ii++)
                            {
                                if (myLogs[ii].idUser == userl[i].Compteur)
                                {
                                    myLogs2.Add(myLogs[ii]);
                                    break;
                                }
                            }
                        }
                        p.usersCountLast7Days = myLogs2.Count;
                        AjouteDebug("getUserLogs final Count=" + myLogs2.Count);
                    }



                    d = DateTime.Now;
                    d = new DateTime(d.Year, d.Month, d.Day);
                    // The second window goes back 31 days; its result fills usersCountLast30Days.
                    d = d.AddDays(-31);

                    myLogs = v.myTVTHelper.TVT.tvtEVW.getlogsSQL(0, 0, 3, d, d, "");
                    if (myLogs != null)
                    {
                        AjouteDebug("getUserLogs myLogs.Count1=" + myLogs.Count);
                        List<QuaviZo.sources.logs> myLogs2 = new List<QuaviZo.sources.logs>();
                        for (int i = 0; i < userl.Count; i++)
                        {
                            int ii = 0;
                            for (; ii < myLogs.Count; ii++)
                            {
                                if (myLogs[ii].idUser == userl[i].Compteur)
                                {
                                    myLogs2.Add(myLogs[ii]);
                                    break;
                                }
                            }

                            // ii reaches myLogs.Count only when no log matched, so this user is
                            // listed as not present.
                            if (ii >= myLogs.Count)
                            {
                                if (p.notPresent == null)
                                {
                                    p.notPresent = new List<uNotPresent>();
                                }
                                uNotPresent nP = new uNotPresent();
                                nP.userId = userl[i].Compteur;
                                nP.userName = userl[i].Name;
                                nP.userEmail = userl[i].email;

                                // The user's own logs are fetched, and the first entry supplies
                                // the last connection. If there are none, lastConnexion and
                                // lastDate stay unset.
                                List<QuaviZo.sources.logs> userLogs = v.myTVTHelper.TVT.tvtEVW.getlogsSQL(userl[i].Compteur, 0, 0, d, d, "");
                                if (userLogs != null && userLogs.Count > 0)
                                {
                                    nP.lastConnexion = userLogs[0].dt.ToString("dd/MM/yyyy HH:mm:ss", new_culture);
                                    nP.lastDate = userLogs[0].dt;
                                }
                                p.notPresent.Add(nP);

                            }
                        }

                        if (p.notPresent != null)
                        {
                            // List.Sort without a comparer relies on uNotPresent implementing
                            // IComparable; otherwise it throws, and the catch returns null.
                            p.notPresent.Sort();
                        }

                        p.usersCountLast30Days = myLogs2.Count;
                        // Example: 10 users with 7 active in the window give 3 not connected.
                        p.usersCountNotConnected = userl.Count - p.usersCountLast30Days;
                    }



                    // Only statistics strictly newer than midnight 60 days ago are kept; with
                    // none, ulsCl stays null.
                    List<QuaviZo.sources.logsStats> myLogsStats = v.myTVTHelper.TVT.tvtEVW.getlogsStatsSQL(u.Compteur, 0);
                    if (myLogsStats != null && myLogsStats.Count > 0)
                    {
                        d = DateTime.Now;
                        d = new DateTime(d.Year, d.Month, d.Day);
                        d = d.AddDays(-60);


                        for (int i = 0; i < myLogsStats.Count; i++)
                        {
                            if (myLogsStats[i].dt > d)
                            {
                                if (p.ulsCl == null) p.ulsCl = new List<ulsC>();
                                ulsC ulsc = new ulsC();
                                ulsc.dt = myLogsStats[i].dt;
                                ulsc.c1 = myLogsStats[i].compteur1;
                                ulsc.c2 = myLogsStats[i].compteur2;
                                p.ulsCl.Add(ulsc);
                            }
                        }
                    }
                    else
                    {
                        AjouteDebug("getUserLogs cannot get logsStats");
                    }




                    // p is returned only inside this block; if the user tree could not be loaded,
                    // execution falls through to the final null.
                    return p;
                }







            }
            catch (Exception e)
            {
                if (e.Message != null) AjouteDebug("getUserLogs error:" + e.Message);
                return null;
            }



            return null;
        }

        //************************************************************************************
        private List<TVTUser> getAllChildUsers1(myViewBag v, TVTUser u, List<TVTUser> allUsers, List<TVTUser> userl)
        //***********************************************************************************
        {

            // Depth-first walk: it adds u, then recurses into every user whose Admin equals
            // u.Compteur. Example: u=1 with users 2 (Admin 1), 3 (Admin 2) and 4 (Admin 1) gives
            // [1, 2, 3, 4].
            if (u == null) return userl;
            // A null accumulator returns null, and a null u returns the list unchanged.
            if (userl == null) return null;

            userl.Add(u);
            if (allUsers != null && allUsers.Count > 0)
            {
                for (int i = 0; i < allUsers.Count; i++)
                {
                    if (allUsers[i].Admin == u.Compteur)
                    {
                        userl = getAllChildUsers1(v, allUsers[i], allUsers, userl);
                    }
                }
            }

            return userl;
        }

        //************************************************************************************
        private List<TVTUser> getAllChildUsers(myViewBag v, TVTUser u)
        //***********************************************************************************
        {
            // All users of the company are loaded in one query, and the tree is then built in
            // memory from the Admin links.
            List<TVTUser> allUsers = v.myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(v.myTVTHelper.TVT.myCompanyID,
                    false, 0, 0, "");

            if (allUsers == null) return null;

            List<TVTUser> userl = new List<TVTUser>();
            userl = getAllChildUsers1(v, u, allUsers, userl);
            return userl;
        }

        //************************************************************************************
        private List<TVToolsResponseComputersEVW> getPlayerPCList2(string guid, int level, bool doitMatru = true)
        //***********************************************************************************
        {
            // Returns the players this user may see, as copies, and stores their counter IDs under
            // email and guid. It returns null if there is no view bag or email, if web-access bit
            // 2 is clear, or if an exception occurs.
            List<TVToolsResponseComputersEVW> l = null;
            myViewBag v = getViewBag(true);
            if (v == null) return null;
            if (v.userEmail == "") return null;

            bool flag = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, 2);
            if (flag == false) return null;

            AjouteDebug("!!!! getPlayerPCList2 P1 level=" + level);
            string siteServer = "";
            //*******************************
            try
            {
                // The stored ID list is cleared first, so it never outlives a failed or empty
                // result.
                everyWhereIdsListClear(v.userEmail, guid);
                l = v.myTVTHelper.connectToEveryWhere();

                bool on_a_les_computers = false;

                // A level of 0 means "use the user's starting level".
                if (level == 0)
                {
                    level = v.tvtUser.startingLevel;
                }
                on_a_les_computers = true;
                bool flag3 = false;
                // Bit 12 of bufVX[11] chooses how doNotSendAlarm bit 2 and type 6 affect presence
                // below.
                flag3 = v.myTVTHelper.getBitFromValue(v.myTVTHelper.mySingletonForTVT.TVT.tvt.tvto.bufVX[11], 12);


                if (l == null) l = new List<TVToolsResponseComputersEVW>();
                if (on_a_les_computers)
                {
                    // With no players, no user or a level still at 0, the result is an empty list
                    // and the stored IDs are cleared.
                    if (l != null && l.Count > 0 && v.tvtUser != null && (level != 0))
                    {
                        List<int> l1 = new List<int>();
                        bool br = false;

                        // Schedule levels are keyed by level ID; the filtering below relies on
                        // this dictionary.
                        Dictionary<int, ScheduleLevels> sll = v.myTVTHelper.getScheduleLevels(v.tvtUser, false);
                        if (sll == null)
                        {
                            AjouteDebug("getPlayerPCList2 sll is null!!");
                            everyWhereIdsListClear(v.userEmail, guid);
                            l = new List<TVToolsResponseComputersEVW>();
                        }
                        else
                        {
                            List<TVToolsResponseComputersEVW> l1a = new List<TVToolsResponseComputersEVW>();

                            for (int i = 0; i < l.Count; i++)
                            {
                                if (l[i].S1 != "")
                                {
                                    // A player with an S1 path but no level has its level resolved
                                    // by matching S1 against the levels' full names.
                                    if (l[i].level == 0)
                                    {
                                        try
                                        {
                                            // br makes the full names get computed once, and only
                                            // when at least one player needs a lookup.
                                            if (br == false)
                                            {
                                                br = true;
                                                foreach (int levelId in sll.Keys)
                                                {
                                                    string fullName = sll[levelId].name;
                                                    if (sll[levelId].level == 0)
                                                    {
                                                        sll[levelId].fullName = fullName; // == 0 => on est tout en haut
                                                    }
                                                    else
                                                    {

                                                        sll[levelId].fullName = v.myTVTHelper.getFullScheduleLevelName1(sll, levelId, fullName);
                                                    }
                                                }

                                            }

                                            AjouteDebug("getPlayerPCList2  try to find level for " + l[i].PCName + " S1=" + l[i].S1);
                                            bool trouve = false;
                                            // S1 is compared with its slashes turned into
                                            // backslashes.
                                            string s1 = l[i].S1.Replace('/', '\\');
                                            foreach (int levelId in sll.Keys)
                                            {
                                                // The search does not stop at a match. Each match
                                                // assigns the level and saves it through
                                                // saveComputerScheduleLevel, so the last match wins.
                                                if (sll[levelId].fullName == s1)
                                                {
                                                    l[i].level = levelId;
                                                    trouve = true;
                                                    string s3 = "";
                                                    v.myTVTHelper.saveComputerScheduleLevel(l[i].counterID, l[i].level, sll[levelId].fullName, ref s3);
                                                    AjouteDebug("getPlayerPCList2  !!! found level=" + levelId);
                                                }
                                            }

                                            if (!trouve)
                                            {
                                                AjouteDebug("getPlayerPCList2  !!! not found");
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            AjouteDebug("getPlayerPCList2 !!! Exception error1:" + e.Message.ToString());
                                        }

                                    }

                                }

                                bool playerAllowed = false;
                                if (doitMatru)
                                {
                                    // Because && binds tighter than ||, the Admin==0 condition
                                    // applies only to the second email. This bypass is considered
                                    // only when doitMatru is true.
                                    if (v.tvtUser.email == "superadmin@company.example" || v.tvtUser.email== "webaccess@company.example" && v.tvtUser.Admin==0)
                                    {
                                        playerAllowed = true;
                                    }
                                }

                                if (!playerAllowed)
                                {

                                    // A player whose level is known is allowed if that level falls
                                    // under the requested level.
                                    if (sll.ContainsKey(l[i].level))
                                    {
                                        playerAllowed = v.myTVTHelper.verifieSiLevelDansStartingLevel(sll, v.tvtUser, l[i].level, level);
                                    }
                                    else
                                    {
                                        AjouteDebug("getPlayerPCList2 level=" + l[i].level + " not found for " + l[i].PCName+" S1="+l[i].S1);
                                        // The configured media URL is read and lowercased once per
                                        // call and then reused; for the three listed hosts the
                                        // player stays disallowed.
                                        if (siteServer == "")
                                        {
                                            configuration config = System.Web.HttpContext.Current.Application["Configuration"] as configuration;
                                            siteServer = config.mediasURL.ToLower();
                                        }
                                        if (siteServer.Contains("n6.host-one.example") || siteServer.Contains("portal.host-two.example") || siteServer.Contains("store.host-three.example"))
                                        {
                                            playerAllowed = false;
                                        }
                                        
                                    }

                                    // As a fallback, right slots 460, 462, 464, 466 and 468 hold
                                    // other level IDs. The first nonzero slot that grants access
                                    // decides.
                                    if (!playerAllowed)
                                    {
                                        //level trouvé plus haut. On verifie si nos fathers sont present dans le parcours
                                        for (int j = 460; j < 470; j += 2)
                                        {
                                            if (v.tvtUser.R.rights[j] != 0)
                                            {
                                                int levelf = v.tvtUser.R.rights[j];
                                                playerAllowed = v.myTVTHelper.verifieSiLevelDansStartingLevel(sll, v.tvtUser, l[i].level, levelf);
                                                if (playerAllowed) break;
                                            }
                                        }
                                    }
                                }

                                if (playerAllowed)
                                {
                                    // Allowed players whose names start with "_" are always marked
                                    // not present.
                                    if (l[i].PCName.StartsWith("_"))
                                    {
                                        l[i].present = false;
                                    }
                                    else
                                    {
                                        // With flag3 off, a player is not present if
                                        // doNotSendAlarm bit 2 is set or its type is 6. With flag3
                                        // on, it is not present only if bit 2 is set and its type
                                        // is not 6. Example: doNotSendAlarm 0 with type 6 is not
                                        // present only when flag3 is off.
                                        if (!flag3)
                                        {
                                            if ((l[i].doNotSendAlarm & 2) == 0 && l[i].type != 6)
                                            {

                                            }
                                            else
                                            {
                                                l[i].present = false;
                                            }
                                        }
                                        else
                                        {
                                            if ((l[i].doNotSendAlarm & 2) != 0 && l[i].type != 6)
                                            {
                                                l[i].present = false;
                                            }
                                            else
                                            {

                                            }
                                        }
                                    }
                                    // The returned list gets l[i].copie(), while the ID list gets
                                    // counterID, so both hold the same players in the same order.
                                    l1a.Add(l[i].copie());
                                    l1.Add(l[i].counterID);
                                }
                            }
                            // This replaces any IDs stored earlier for this email and guid.
                            everyWhereIdsListAdd(v.userEmail, guid, l1);
                            l = l1a;
                        }
                    }
                    else
                    {
                        AjouteDebug("getPlayerPCList2 no res");
                        everyWhereIdsListClear(v.userEmail, guid);
                        l = new List<TVToolsResponseComputersEVW>();
                    }
                }

                AjouteDebug("getPlayerPCList2 count=" + l.Count);

                return l;

            }
            catch (Exception e)
            {
                AjouteDebug("getPlayerPCList2 Exception error:" + e.Message.ToString());
                return null;
            }


        }

        //***********************************************************************************
        private void everyWhereIdsListAdd(string email, string guid, List<int> Ids)
        //***********************************************************************************
        {
            // Stores Ids for the email/guid pair. It overwrites the first matching entry or
            // appends a new session, and does nothing when guid is empty. The search runs outside
            // the lock; only the write is locked.
            try
            {
                if (guid == "") return;
                singletonForTVT singleton = singletonForTVT.Instance;
                if (singleton.wauhs.waus.Count > 0)
                {
                    for (int i = 0; i < singleton.wauhs.waus.Count; i++)
                    {
                        if (singleton.wauhs.waus[i].email == email && singleton.wauhs.waus[i].guid == guid)
                        {
                            lock (singleton.wauhs.waus)
                            {
                                singleton.wauhs.waus[i].everyWhereId = Ids;
                            }
                            return;
                        }
                    }

                }
                webAccessUserSession ww = new webAccessUserSession();
                ww.email = email;
                ww.guid = guid;
                ww.everyWhereId = Ids;
                lock (singleton.wauhs.waus)
                {
                    singleton.wauhs.waus.Add(ww);
                }

            }
            catch (Exception e)
            {
                AjouteDebug("everyWhereIdsListAdd Exception error:" + e.Message.ToString());
            }
        }

        //***********************************************************************************
        private void everyWhereIdsListClear(string email, string guid)
        //***********************************************************************************
        {

            try
            {
                // Removes only the first entry matching both email and guid; an empty guid or a
                // missing entry leaves the list unchanged.
                if (guid == "") return;
                singletonForTVT singleton = singletonForTVT.Instance;
                if (singleton.wauhs.waus.Count > 0)
                {
                    for (int i = 0; i < singleton.wauhs.waus.Count; i++)
                    {
                        if (singleton.wauhs.waus[i].email == email && singleton.wauhs.waus[i].guid == guid)
                        {
                            lock (singleton.wauhs.waus)
                            {
                                singleton.wauhs.waus.RemoveAt(i);
                            }
                            return;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("everyWhereIdsListClear Exception error:" + e.Message.ToString());
            }

        }

        //***********************************************************************************
        private List<int> everyWhereIdsListGet(string email, string guid)
        //***********************************************************************************
        {
            try
            {
                // Returns the stored list object itself, not a copy. It returns null for an empty
                // guid or when no entry matches, and logs the list size in that case.
                if (guid == "") return null;
                singletonForTVT singleton = singletonForTVT.Instance;
                if (singleton.wauhs.waus.Count > 0)
                {
                    for (int i = 0; i < singleton.wauhs.waus.Count; i++)
                    {
                        if (singleton.wauhs.waus[i].email == email && singleton.wauhs.waus[i].guid == guid)
                        {
                            return singleton.wauhs.waus[i].everyWhereId;
                        }
                    }
                }
                AjouteDebug("everyWhereIdsListGet cannot find email=" + email+ " guid="+ guid+" count=" + singleton.wauhs.waus.Count);
            }
            catch (Exception e)
            {
                AjouteDebug("everyWhereIdsListGet Exception error:" + e.Message.ToString());
            }

            return null;
        }

    }
}
