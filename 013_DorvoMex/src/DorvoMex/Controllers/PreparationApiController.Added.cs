using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.Caching;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using DorvoMex.Models;
using QuaviZo.sources;

namespace DorvoMex.Controllers
{
    /// <summary>
    /// Members the other parts of the controller call but that none of them defines, written from
    /// their callers and their sibling methods.
    /// </summary>
    public partial class PreparationApiController : ApiController
    {
        // background images of the folder previews (createThumbnails), loaded the first time
        private static string fond = "";
        private static string fondp = "";

        // rows read by readRexRotaty, imported by importNorreLin
        private List<RexRotary> rexl = null;

        private static string SerializeObject<T>(T o)
        {
            return SerializeObject((object)o);
        }

        /// <summary>
        /// 1 when the back end runs as the cloud server (setting "cloud" in Web.config), else 0.
        /// </summary>
        private int getCloud()
        {
            int r = 0;
            int.TryParse(ConfigurationManager.AppSettings["cloud"], out r);
            return r;
        }

        /// <summary>
        /// Reads a time condition "sd,ed,st,et,jj,dur,stats" (dates dd/MM/yyyy HH:mm, 2000-01-01 =
        /// not set; st/et minutes since midnight, 0 = not set; jj day mask, bit n = DayOfWeek n).
        /// Missing or unreadable parts keep their "not set" value.
        /// </summary>
        private timeConditions prendConditions(myViewBag v, string cond)
        {
            timeConditions tc = new timeConditions();
            DateTime zeroDate = new DateTime(2000, 1, 1);
            tc.sd = zeroDate;
            tc.ed = zeroDate;
            tc.days = new List<bool> { false, false, false, false, false, false, false };
            if (string.IsNullOrEmpty(cond)) return tc;
            CultureInfo culture = new CultureInfo("fr-FR");
            string[] p = cond.TrimEnd(',').Split(',');
            DateTime d;
            int n;
            if (p.Length > 0 && DateTime.TryParseExact(p[0], "dd/MM/yyyy HH:mm", culture, DateTimeStyles.None, out d)) tc.sd = d;
            if (p.Length > 1 && DateTime.TryParseExact(p[1], "dd/MM/yyyy HH:mm", culture, DateTimeStyles.None, out d)) tc.ed = d;
            if (p.Length > 2 && int.TryParse(p[2], out n)) tc.st = n;
            if (p.Length > 3 && int.TryParse(p[3], out n)) tc.et = n;
            if (p.Length > 4 && int.TryParse(p[4], out n)) tc.jj = n;
            if (p.Length > 5 && int.TryParse(p[5], out n)) tc.dur = n;
            if (p.Length > 6 && int.TryParse(p[6], out n)) tc.stats = n;
            for (int i = 0; i < 7; i++) tc.days[i] = (tc.jj & (1 << i)) != 0;
            return tc;
        }

        /// <summary>
        /// Writes a time condition back in the form prendConditions reads (no trailing comma).
        /// </summary>
        private string metConditions(myViewBag v, timeConditions tc)
        {
            CultureInfo culture = new CultureInfo("fr-FR");
            DateTime zeroDate = new DateTime(2000, 1, 1);
            DateTime sd = tc.sd == DateTime.MinValue ? zeroDate : tc.sd;
            DateTime ed = tc.ed == DateTime.MinValue ? zeroDate : tc.ed;
            return sd.ToString("dd/MM/yyyy HH:mm", culture) + "," + ed.ToString("dd/MM/yyyy HH:mm", culture) + ","
                + tc.st + "," + tc.et + "," + tc.jj + "," + tc.dur + "," + tc.stats;
        }

        /// <summary>
        /// A "decimal" field value as stored in the tables: the decimal comma becomes a point, an
        /// unreadable value is kept as typed.
        /// </summary>
        private string convertToDecimal(string val)
        {
            if (string.IsNullOrEmpty(val)) return "";
            decimal d;
            string s = val.Trim().Replace(" ", "").Replace(',', '.');
            if (decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out d))
            {
                return d.ToString(CultureInfo.InvariantCulture);
            }
            return val;
        }

        /// <summary>
        /// Reads the record validation held in a tvtby value ("data:application/xml;base64," + the
        /// serialized recordValidation, as insertDatasFromTableMDB writes it); null when it is not one.
        /// </summary>
        private recordValidation loadRv(string val)
        {
            try
            {
                string head = "data:application/xml;base64,";
                if (val == null || !val.StartsWith(head)) return null;
                string xml = Encoding.UTF8.GetString(Convert.FromBase64String(val.Substring(head.Length)));
                System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(recordValidation));
                using (StringReader sr = new StringReader(xml))
                {
                    return (recordValidation)xs.Deserialize(sr);
                }
            }
            catch (Exception e)
            {
                AjouteDebug("loadRv Exception=" + e.Message);
            }
            return null;
        }

        /// <summary>
        /// Empties the downloaded pictures folder of a social feed before its list starts again.
        /// </summary>
        private void seLogerFaitMenage(string dir)
        {
            try
            {
                if (!Directory.Exists(dir)) return;
                foreach (string f in Directory.GetFiles(dir))
                {
                    File.Delete(f);
                }
            }
            catch (Exception e)
            {
                AjouteDebug("seLogerFaitMenage Exception=" + e.Message);
            }
        }

        /// <summary>
        /// The number of the picture already downloaded from this address (its file still there
        /// under root\pictures), else 0.
        /// </summary>
        private int retourneNumeroImage(seLogerPictures sl, string url, string root)
        {
            if (sl == null || sl.slFieldps == null) return 0;
            foreach (slFieldP sp in sl.slFieldps)
            {
                if (sp.original == url)
                {
                    string ext = Path.GetExtension(sp.url ?? "");
                    if (File.Exists(root + "\\pictures\\dcfile" + sp.num + ext)) return sp.num;
                }
            }
            return 0;
        }

        /// <summary>
        /// The master databases a multicast record goes to: the ids listed in ids (comma-separated)
        /// and those whose keywords (comma-separated) match, once each, that the user may write.
        /// </summary>
        private List<int> getSelectedMasterDB(myViewBag v, string ids, string keywords, bool admin)
        {
            List<int> res = new List<int>();
            try
            {
                List<int> candidates = new List<int>();
                foreach (string s in (ids ?? "").Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int id;
                    if (int.TryParse(s.Trim(), out id) && id != 0) candidates.Add(id);
                }
                foreach (string k in (keywords ?? "").Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    List<masterDBKeywords> l = v.myTVTHelper.TVT.tvtEVW.getmasterDBKeywordsSQL(k.Trim());
                    foreach (masterDBKeywords m in l) candidates.Add(m.databaseID);
                }
                foreach (int id in candidates)
                {
                    if (res.Contains(id)) continue;
                    string name = getFullMediaItemName1(v, id, "");
                    if (verifyIfUserCanAccessMedia(v, name + "masterdb.xml", 5, true, null, admin) == null)
                    {
                        AjouteDebug("getSelectedMasterDB no access to " + name);
                        continue;
                    }
                    res.Add(id);
                }
            }
            catch (Exception e)
            {
                AjouteDebug("getSelectedMasterDB Exception=" + e.Message);
            }
            return res;
        }

        /// <summary>
        /// Checks the schedules of a level (and of its sub-levels when recursive): every timeblock
        /// ends after it starts, does not overlap the next one and holds at least one item.
        /// data lists what was checked, error what is wrong; true when nothing is wrong.
        /// </summary>
        private bool ValidateScheduleLevel(myViewBag v, int levelId, bool recursive, out string data, out string error)
        {
            StringBuilder d = new StringBuilder();
            StringBuilder e = new StringBuilder();
            try
            {
                validateScheduleLevelOne(v, levelId, recursive, d, e);
            }
            catch (Exception ex)
            {
                e.AppendLine("exception: " + ex.Message);
            }
            data = d.ToString();
            error = e.ToString();
            return error == "";
        }

        private void validateScheduleLevelOne(myViewBag v, int levelId, bool recursive, StringBuilder d, StringBuilder e)
        {
            List<Schedule> schedules = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getAllSchedulesSQL(levelId);
            d.AppendLine("level " + levelId + ": " + (schedules == null ? 0 : schedules.Count) + " schedules");
            if (schedules != null)
            {
                foreach (Schedule s in schedules)
                {
                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.readAllSElementOfScheduleSQL(s);
                    if (s.sel == null) continue;
                    List<SElement> sel = s.sel.OrderBy(x => x._StartTime.TimeOfDay).ToList();
                    for (int i = 0; i < sel.Count; i++)
                    {
                        SElement se = sel[i];
                        string tb = "level " + levelId + " day " + s.SDay.ToString("yyyy-MM-dd") + " timeblock " + se._StartTime.ToString("HH:mm") + "-" + se._EndTime.ToString("HH:mm");
                        d.AppendLine(tb);
                        if (se._EndTime.TimeOfDay <= se._StartTime.TimeOfDay && se._EndTime.TimeOfDay != TimeSpan.Zero)
                        {
                            e.AppendLine(tb + " ends before it starts");
                        }
                        if (i + 1 < sel.Count && sel[i + 1]._StartTime.TimeOfDay < se._EndTime.TimeOfDay)
                        {
                            e.AppendLine(tb + " overlaps the next timeblock");
                        }
                        SElement seFull = se;
                        seFull._seil = new List<SEItem>();
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.readAllSEItemOfSElementSQL(ref seFull);
                        if (seFull._seil == null || seFull._seil.Count == 0)
                        {
                            e.AppendLine(tb + " is empty");
                        }
                    }
                }
            }
            if (recursive)
            {
                List<ScheduleLevels> children = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, levelId, 1, "");
                if (children != null)
                {
                    foreach (ScheduleLevels c in children)
                    {
                        if (c.compteur != levelId) validateScheduleLevelOne(v, c.compteur, true, d, e);
                    }
                }
            }
        }

        /// <summary>
        /// Client-credentials token for Microsoft Graph (tenant's v2.0 token endpoint; the login
        /// host comes from TVT_LOGIN_URL when set).
        /// </summary>
        private async Task<string> GetAccessToken(string tenant, string clientId, string clientSecret, string scope)
        {
            string login = Environment.GetEnvironmentVariable("TVT_LOGIN_URL");
            if (string.IsNullOrEmpty(login)) login = "https://login.microsoftonline.com";
            using (HttpClient client = new HttpClient())
            {
                FormUrlEncodedContent postData = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("client_id", clientId),
                    new KeyValuePair<string, string>("scope", scope),
                    new KeyValuePair<string, string>("client_secret", clientSecret),
                    new KeyValuePair<string, string>("grant_type", "client_credentials")
                });
                HttpResponseMessage response = await client.PostAsync(login.TrimEnd('/') + "/" + tenant + "/oauth2/v2.0/token", postData);
                string json = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    AjouteDebug("GetAccessToken error=" + response.StatusCode + " " + json);
                    throw new Exception("cannot get access token: " + response.StatusCode);
                }
                return Newtonsoft.Json.Linq.JObject.Parse(json)["access_token"].ToString();
            }
        }
            /// <summary>
        /// The booking element of the user's own configuration (same checks as
        /// saveBookingParameters1); null with error set when refused.
        /// </summary>
        private TVTBookingElt bookingEltForUser(myViewBag v, int bookingId, ref string error)
        {
            if (bookingId < 0) { error = "not Authorized"; return null; }
            if (v.tvtUser.R.rights[41] == 0)
            {
                if (!v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, 3)) { error = "not Authorized"; return null; }
                if ((v.tvtUser.webAccessval1 & 0xF0) / 16 != 1) { error = "not Authorized"; return null; }
            }
            if (v.tvtUser.bookingConfigurationNum != bookingId) { error = "not Authorized"; return null; }
            List<TVTBookingElt> l = v.myTVTHelper.TVT.tvtEVW.getTVTRoomBookingElts(v.myTVTHelper.TVT.myCompanyID, bookingId);
            if (l == null || l.Count != 1) { error = "not Authorized"; return null; }
            l[0].metArgument();
            return l[0];
        }

        private void bookingEltSave(myViewBag v, TVTBookingElt be)
        {
            be.faitArgument();
            be.modifs = true;
            v.myTVTHelper.TVT.tvtEVW.TVTBookingUpdate(be, v.myTVTHelper.TVT.myCompanyID);
            // the booking service reloads its connection when this file is written
            v.myTVTHelper.saveFile("prive\\dotNET\\TVTBooking\\reloadBooking.txt", 3, "coucou", 1);
            setUserTVTBookingElt(v);
            if (v.tvtBookingElt != null) v.tvtBookingElt.metArgument();
        }

        /// <summary>
        /// var1 = booking configuration, command6 = the new password of the calendar account
        /// (stored encrypted). Answers the saved parameters.
        /// </summary>
        private TVTAwesomiumParams changeBookingPassword(myViewBag v, TVTAwesomiumParams tvtParam)
        {
            TVTAwesomiumParams param = new TVTAwesomiumParams();
            try
            {
                string error = "";
                TVTBookingElt be = bookingEltForUser(v, tvtParam.var1, ref error);
                if (be == null) { AjouteDebug("changeBookingPassword " + error); param.command1 = error; return param; }
                be.password = v.myTVTHelper.Encrypt(tvtParam.command6 ?? "");
                bookingEltSave(v, be);
                param = getBookingParameters1(v, tvtParam.var1);
            }
            catch (Exception e)
            {
                AjouteDebug("changeBookingPassword error:" + e.Message);
                param.command1 = "error";
            }
            return param;
        }

        /// <summary>
        /// var1 = booking configuration, command1 = the token obtained by the client, command2 =
        /// who issued it; kept in Param6 with the date (dd/MM/yyyy) it was obtained.
        /// </summary>
        private TVTAwesomiumParams saveBookingToken(myViewBag v, TVTAwesomiumParams tvtParam)
        {
            TVTAwesomiumParams param = new TVTAwesomiumParams();
            try
            {
                string error = "";
                TVTBookingElt be = bookingEltForUser(v, tvtParam.var1, ref error);
                if (be == null) { AjouteDebug("saveBookingToken " + error); param.command1 = error; return param; }
                be.Param6 = tvtParam.command1 ?? "";
                be.tokenIssuer = tvtParam.command2 ?? "";
                be.tokenOriginalDate = DateTime.Now.ToString("dd/MM/yyyy", new CultureInfo("fr-FR"));
                bookingEltSave(v, be);
                param = getBookingParameters1(v, tvtParam.var1);
            }
            catch (Exception e)
            {
                AjouteDebug("saveBookingToken error:" + e.Message);
                param.command1 = "error";
            }
            return param;
        }

        /// <summary>
        /// command1 = a database path under misc\Databases ("A\B\table" or "A\B\table.xml"):
        /// answers its media item id in var1 (0 when unknown or not allowed).
        /// </summary>
        private TVTAwesomiumParams findDatabaseID(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            TVTAwesomiumParams res = new TVTAwesomiumParams();
            try
            {
                string name = (tvtParams.command1 ?? "").Replace('/', '\\').Trim('\\');
                if (name == "") { res.command1 = "error: no name"; return res; }
                if (!name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)) name += ".xml";
                if (verifyIfUserCanAccessMedia(v, name, 5, false, null, false) == null)
                {
                    res.command1 = "error: not authorized";
                    return res;
                }
                res.var1 = getIDFromName(v, "Databases\\" + name);
                res.command1 = res.var1 != 0 ? "OK" : "error: not found";
            }
            catch (Exception e)
            {
                AjouteDebug("findDatabaseID error:" + e.Message);
                res.command1 = "error";
            }
            return res;
        }

        /// <summary>
        /// A new empty database from a model: var1 = the model database, var3 = the destination
        /// level, command1 = the new name. The fields are those of the model, with no record.
        /// </summary>
        private TVTAwesomiumParams createNewModel(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            TVTAwesomiumParams tva = new TVTAwesomiumParams();
            try
            {
                string destLevelName = getFullMediaItemName1(v, tvtParams.var3, "").TrimEnd('\\');
                if (verifyIfUserCanAccessMedia(v, destLevelName, 5, true, null, true) == null)
                {
                    tva.command1 = "Error:not authorized4";
                    return tva;
                }
                string name = getFullMediaItemName1(v, tvtParams.var1, "").TrimEnd('\\');
                if (verifyIfUserCanAccessMedia(v, name, 5, false, null, true) == null)
                {
                    tva.command1 = "Error:not authorized";
                    return tva;
                }
                string modelFile = sanitizeFilename(mediasDir + "\\misc\\databases\\" + name);
                myXML xml = new myXML();
                xml = File.Exists(modelFile) ? xml.loadMyXML(modelFile) : null;
                if (xml == null || xml.fields == null || xml.fields.Count < 2)
                {
                    tva.command1 = "Error:not existing";
                    return tva;
                }
                foreach (myField f in xml.fields) f.records.Clear();
                xml.var1 = "";
                string newDatabaseName = tvtParams.command1;
                if (!string.IsNullOrEmpty(newDatabaseName) && !newDatabaseName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)) newDatabaseName += ".xml";
                string destFolder = mediasDir + "\\misc\\Databases\\" + destLevelName;
                if (string.IsNullOrEmpty(newDatabaseName) || !isPathInsideFolder(destFolder, destFolder + "\\" + newDatabaseName))
                {
                    tva.command1 = "Error: bad name";
                    return tva;
                }
                if (v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromNameSQL(newDatabaseName, tvtParams.var3, 5, false) != null)
                {
                    tva.command1 = "Error: name allready existing";
                    return tva;
                }
                MediaItems mi = v.myTVTHelper.TVT.tvtEVW.createMediaItems(tvtParams.var3, 5, 0, v.myTVTHelper.TVT.myCompanyID, "", newDatabaseName, 0, 0, v.tvtUser.email);
                if (mi == null)
                {
                    tva.command1 = "Error: name allready existing2";
                    return tva;
                }
                tva.var1 = mi.compteur;
                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(mi, v.tvtUser.Compteur);
                v.myTVTHelper.TVT.tvtEVW.finChangementPourMediaItem(0, 2, v.myTVTHelper.TVT.IDMachine, mi.compteur, 4, v.tvtUser.email);
                string dest = destFolder + "\\" + newDatabaseName;
                creeTousDirectory(dest);
                xml.saveMyXML(dest, false, false);
                tva.command1 = "OK";
            }
            catch (Exception e)
            {
                AjouteDebug("createNewModel Exception error:" + e.Message);
                tva.command1 = "error";
            }
            return tva;
        }

        /// <summary>
        /// The "Projet_Specifique" sub-level of the store level var1 (same rights as
        /// createNORVANIXSpecificProject): its id in var2 and the names of the projects already
        /// built there in command2 (comma-separated); var2 = 0 when there is none yet.
        /// </summary>
        private TVTAwesomiumParams returnNORVANIXSpecificProject(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            try
            {
                if (v == null || v.telrevexUser == null || v.userEmail == "") return null;
                if (v.telrevexUser.R.rights[41] == 0) return null;
                if (tvtParams.var1 == 0) return null;
                tvtParams.var2 = 0;
                tvtParams.command2 = "";
                List<ScheduleLevels> lsls = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, tvtParams.var1, 1);
                if (lsls != null)
                {
                    foreach (ScheduleLevels sl in lsls)
                    {
                        if (sl.name.ToLower() != "projet_specifique") continue;
                        tvtParams.var2 = sl.compteur;
                        List<ScheduleLevels> projects = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, sl.compteur, 1);
                        if (projects != null) tvtParams.command2 = string.Join(",", projects.Select(x => x.name));
                        break;
                    }
                }
                tvtParams.command1 = "OK";
            }
            catch (Exception e)
            {
                AjouteDebug("returnNORVANIXSpecificProject Exception error:" + e.Message);
                tvtParams.command1 = "error";
            }
            return tvtParams;
        }

        /// <summary>
        /// Command 121: no part of the code says what a bio group is; answered as an unknown command.
        /// </summary>
        private TVTAwesomiumParams gereBioGroup(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            AjouteDebug("gereBioGroup: not handled");
            return null;
        }

        /// <summary>
        /// The schedule levels from id up to the root, "id,parent,...", as getLevelsFromIdMedias
        /// does for media items; "" when a level is unknown.
        /// </summary>
        private string getScheduleParents1(myViewBag v, int id, string source)
        {
            if (source != "") source += ",";
            source += id.ToString();
            List<ScheduleLevels> l = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, id, 0, "");
            if (l == null || l.Count == 0) return "";
            if (l[0].level == 0 || l[0].level == id) return source;
            return getScheduleParents1(v, l[0].level, source);
        }

        /// <summary>
        /// The font files of the medias folder (misc\fonts): name = file name, title = without
        /// extension.
        /// </summary>
        private IEnumerable<TelrevexAngUserTable> getFontsListTELREVEX()
        {
            List<TelrevexAngUserTable> res = new List<TelrevexAngUserTable>();
            try
            {
                string dir = mediasDir + "\\misc\\fonts";
                if (!Directory.Exists(dir)) return res;
                foreach (string f in Directory.GetFiles(dir).OrderBy(x => x))
                {
                    string ext = Path.GetExtension(f).ToLower();
                    if (ext != ".ttf" && ext != ".otf" && ext != ".woff" && ext != ".woff2") continue;
                    TelrevexAngUserTable t = new TelrevexAngUserTable();
                    t.name = Path.GetFileName(f);
                    t.title = Path.GetFileNameWithoutExtension(f);
                    res.Add(t);
                }
            }
            catch (Exception e)
            {
                AjouteDebug("getFontsListTELREVEX Exception error:" + e.Message);
            }
            return res;
        }

        /// <summary>
        /// The timeblock a schedule edit works on: a negative id is a timeblock id, another id a
        /// schedule level (its first timeblock), as in deleteDatasInSchedule. sl = its level.
        /// </summary>
        private SElement timeblockForDatasInSchedule(myViewBag v, int id, out ScheduleLevels sl)
        {
            sl = null;
            SElement se = null;
            int levelId = id;
            if (id < 0)
            {
                se = v.myTVTHelper.TVT.tvtEVW.getSElementSQL(-id);
                if (se == null) return null;
                Schedule sd = v.myTVTHelper.TVT.tvtEVW.getScheduleSQL(se.ScheduleID, 1);
                if (sd == null) return null;
                levelId = sd.SLevel;
                se.scheduleLevel = levelId;
            }
            if (!verifieSiScheduleLevelEstAccessible(v, levelId, 1))
            {
                AjouteDebug("timeblockForDatasInSchedule id=" + levelId + " not accessible for user " + v.userEmail);
                return null;
            }
            List<ScheduleLevels> sll = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, levelId, 0, "");
            if (sll == null || sll.Count == 0) return null;
            sl = sll[0];
            sl.putArgument();
            if (sl.masterMode == 0) return null;
            if (se == null) se = getScheduleContent(v, levelId);
            else
            {
                se._seil = new List<SEItem>();
                v.myTVTHelper.TVT.tvtEVW.readAllSEItemOfSElementSQL(ref se);
            }
            return se;
        }

        /// <summary>
        /// Adds a media to a timeblock, from the 5 fields the client sends (order, media item id,
        /// item type, conditions, duration in seconds), as insertDatasFromGroup1 does for a group.
        /// Answers the employee with its new id, null when refused.
        /// </summary>
        private Employee insertDatasInSchedule(myViewBag v, int schedule, Employee e)
        {
            AjouteDebug("insertDatasInSchedule id=" + schedule);
            if (schedule == 0 || e == null || e.fields == null || e.fields.Count < 3 || v.tvtUser == null) return null;
            try
            {
                ScheduleLevels sl;
                SElement se = timeblockForDatasInSchedule(v, schedule, out sl);
                if (se == null) return null;
                List<SEItem> sei = se._seil ?? new List<SEItem>();
                sei.Sort();
                int ord = int.Parse(e.fields[0].val);
                int n = sei.Count;
                if (n > 0)
                {
                    if (ord > 0 && ord < n)
                    {
                        for (int i = 0; i < n; i++)
                        {
                            if (sei[i].order >= ord)
                            {
                                sei[i].order++;
                                SEItem sei_ = sei[i];
                                v.myTVTHelper.TVT.tvtEVW.updateSEItemSQL(ref sei_, v.tvtUser.Compteur);
                            }
                        }
                    }
                    else
                    {
                        ord = sei[n - 1].order + 1;
                    }
                }
                SEItem sei1 = new SEItem();
                sei1.SEID = se.CompteurSE;
                sei1.MediaItemID = int.Parse(e.fields[1].val);
                sei1.typeSEI = int.Parse(e.fields[2].val);
                sei1.order = ord;
                if (e.fields.Count > 3 && e.fields[3].val != null) sei1._condSEI = e.fields[3].val;
                int dur;
                if (e.fields.Count > 4 && int.TryParse(e.fields[4].val, out dur)) sei1._duration = dur * 1000;
                v.myTVTHelper.TVT.tvtEVW.creeSEItemSQL(ref sei1, v.tvtUser.Compteur);
                v.myTVTHelper.TVT.tvtEVW.updateScheduleLastModifiedSQL(se.ScheduleID, DateTime.Now);
                publishSchedule(v, 0, sl.compteur, 0, sl, 0, 1, "", "", "", "");
                e.EmpId = sei1.CompteurSEI.ToString();
                return e;
            }
            catch (Exception ex)
            {
                AjouteDebug("insertDatasInSchedule Exception=" + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Changes the item empId of a timeblock from the same 5 fields as insertDatasInSchedule.
        /// </summary>
        private void updateDatasInSchedule(myViewBag v, int schedule, int empId, Employee e)
        {
            AjouteDebug("updateDatasInSchedule id=" + schedule + " empId=" + empId);
            if (schedule == 0 || e == null || e.fields == null || e.fields.Count < 3 || v.tvtUser == null) return;
            try
            {
                ScheduleLevels sl;
                SElement se = timeblockForDatasInSchedule(v, schedule, out sl);
                if (se == null || se._seil == null) return;
                SEItem sei = se._seil.FirstOrDefault(x => x.CompteurSEI == empId);
                if (sei == null) return;
                int n;
                if (int.TryParse(e.fields[0].val, out n)) sei.order = n;
                if (int.TryParse(e.fields[1].val, out n) && n != 0) sei.MediaItemID = n;
                if (int.TryParse(e.fields[2].val, out n)) sei.typeSEI = n;
                if (e.fields.Count > 3 && e.fields[3].val != null) sei._condSEI = e.fields[3].val;
                if (e.fields.Count > 4 && int.TryParse(e.fields[4].val, out n)) sei._duration = n * 1000;
                v.myTVTHelper.TVT.tvtEVW.updateSEItemSQL(ref sei, v.tvtUser.Compteur);
                v.myTVTHelper.TVT.tvtEVW.updateScheduleLastModifiedSQL(se.ScheduleID, DateTime.Now);
                publishSchedule(v, 0, sl.compteur, 0, sl, 0, 1, "", "", "", "");
            }
            catch (Exception ex)
            {
                AjouteDebug("updateDatasInSchedule Exception=" + ex.Message);
            }
        }

        /// <summary>
        /// The date schedule of one sub-level, as addTelrevexDateSchedule makes it for the parent:
        /// the timeblocks of the level's Default schedule adjusted to the given hours, or one
        /// empty timeblock with the default hours when there is no Default schedule.
        /// </summary>
        private void createDateScheduleForLevel(myViewBag v, ScheduleLevels child, DateTime dt, string paramStartHour, string paramEndHour,
            DateTime? adjustedStartTime, DateTime? adjustedEndTime, int defaultStartHour, int defaultEndHour, StringBuilder logBuilder)
        {
            try
            {
                Schedule mySchedule = new Schedule();
                mySchedule.CompteurS = 0;
                mySchedule.SDay = dt;
                mySchedule.SDValid = new DateTime(1901, 1, 1, 0, 0, 0);
                mySchedule.SLevel = child.compteur;
                mySchedule.faitArgument();
                v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateScheduleOuCreeSQL(ref mySchedule, v.telrevexUser.Compteur);
                Schedule defaultSchedule = findDefaultScheduleForLevel(v, child.masterMode, child.compteur);
                if (defaultSchedule != null && defaultSchedule.sel != null)
                {
                    copyAndAdjustTimeblocks(v, defaultSchedule, mySchedule.CompteurS, defaultSchedule.sel.Count, adjustedStartTime, adjustedEndTime);
                }
                else
                {
                    SElement se1 = new SElement();
                    se1._StartTime = adjustedStartTime ?? new DateTime(1900, 1, 1, defaultStartHour, 0, 0);
                    se1._EndTime = adjustedEndTime ?? ((defaultEndHour <= defaultStartHour) ? new DateTime(1900, 1, 2, defaultEndHour, 0, 0) : new DateTime(1900, 1, 1, defaultEndHour, 0, 0));
                    se1.ScheduleID = mySchedule.CompteurS;
                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSElementSQL(ref se1);
                }
                v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateScheduleLastModifiedSQL(mySchedule.CompteurS, DateTime.Now);
                if (logBuilder != null) logBuilder.AppendLine("      -> Created schedule ID=" + mySchedule.CompteurS + " for level " + child.compteur);
            }
            catch (Exception ex)
            {
                AjouteDebug("createDateScheduleForLevel Exception: " + ex.Message);
                if (logBuilder != null) logBuilder.AppendLine("      -> ERROR: " + ex.Message);
            }
        }
    }
}
