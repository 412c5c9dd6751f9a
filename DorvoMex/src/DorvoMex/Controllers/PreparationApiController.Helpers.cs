using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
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
                return new recordValidation().loadFromString(xml);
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
                    List<SElement> sel = s.sel.OrderBy(x => x._StartTime).ToList();
                    for (int i = 0; i < sel.Count; i++)
                    {
                        SElement se = sel[i];
                        string tb = "level " + levelId + " day " + s.SDay.ToString("yyyy-MM-dd") + " timeblock " + se._StartTime.ToString("HH:mm") + "-" + se._EndTime.ToString("HH:mm");
                        d.AppendLine(tb);
                        // an end on 1900-01-02 is after midnight
                        if (se._EndTime <= se._StartTime)
                        {
                            e.AppendLine(tb + " ends before it starts");
                        }
                        if (i + 1 < sel.Count && sel[i + 1]._StartTime < se._EndTime)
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
        /// Client-credentials token for Microsoft Graph: the booking engine's (its login host from
        /// TVT_LOGIN_URL when set).
        /// </summary>
        private Task<string> GetAccessToken(string tenant, string clientId, string clientSecret, string scope)
        {
            return QuaviZo.booking.bookingSystem.GetAccessToken(tenant, clientId, clientSecret, scope);
        }

        /// <summary>
        /// Changes the booking element var1 of the user's own configuration (same checks as
        /// saveBookingParameters1) and saves it; answers the saved parameters, or the refusal in
        /// command1.
        /// </summary>
        private TVTAwesomiumParams changeUserBookingElt(myViewBag v, TVTAwesomiumParams tvtParam, string caller, Action<TVTBookingElt> change)
        {
            TVTAwesomiumParams param = new TVTAwesomiumParams();
            try
            {
                int bookingId = tvtParam.var1;
                bool allowed = bookingId >= 0 && v.tvtUser.bookingConfigurationNum == bookingId;
                if (allowed && v.tvtUser.R.rights[41] == 0)
                {
                    allowed = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, 3) && (v.tvtUser.webAccessval1 & 0xF0) / 16 == 1;
                }
                List<TVTBookingElt> l = allowed ? v.myTVTHelper.TVT.tvtEVW.getTVTRoomBookingElts(v.myTVTHelper.TVT.myCompanyID, bookingId) : null;
                if (l == null || l.Count != 1)
                {
                    AjouteDebug(caller + " not Authorized");
                    param.command1 = "not Authorized";
                    return param;
                }
                TVTBookingElt be = l[0];
                be.metArgument();
                change(be);
                be.faitArgument();
                be.modifs = true;
                v.myTVTHelper.TVT.tvtEVW.TVTBookingUpdate(be, v.myTVTHelper.TVT.myCompanyID);
                // the booking service reloads its connection when this file is written
                v.myTVTHelper.saveFile("prive\\dotNET\\TVTBooking\\reloadBooking.txt", 3, "coucou", 1);
                setUserTVTBookingElt(v);
                if (v.tvtBookingElt != null) v.tvtBookingElt.metArgument();
                param = getBookingParameters1(v, bookingId);
            }
            catch (Exception e)
            {
                AjouteDebug(caller + " error:" + e.Message);
                param.command1 = "error";
            }
            return param;
        }

        /// <summary>
        /// var1 = booking configuration, command6 = the new password of the calendar account
        /// (stored encrypted). Answers the saved parameters.
        /// </summary>
        private TVTAwesomiumParams changeBookingPassword(myViewBag v, TVTAwesomiumParams tvtParam)
        {
            return changeUserBookingElt(v, tvtParam, "changeBookingPassword", be => be.password = v.myTVTHelper.Encrypt(tvtParam.command6 ?? ""));
        }

        /// <summary>
        /// var1 = booking configuration, command1 = the token obtained by the client, command2 =
        /// who issued it; kept in Param6 with the date (dd/MM/yyyy) it was obtained.
        /// </summary>
        private TVTAwesomiumParams saveBookingToken(myViewBag v, TVTAwesomiumParams tvtParam)
        {
            return changeUserBookingElt(v, tvtParam, "saveBookingToken", be =>
            {
                be.Param6 = tvtParam.command1 ?? "";
                be.tokenIssuer = tvtParam.command2 ?? "";
                be.tokenOriginalDate = DateTime.Now.ToString("dd/MM/yyyy", new CultureInfo("fr-FR"));
            });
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
        /// level, command1 = the new name. saveRecordAsModel with a record id no row has: the
        /// fields of the model, with no record.
        /// </summary>
        private TVTAwesomiumParams createNewModel(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            string newDatabaseName = tvtParams.command1;
            if (!string.IsNullOrEmpty(newDatabaseName) && !newDatabaseName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)) newDatabaseName += ".xml";
            TVTAwesomiumParams p = new TVTAwesomiumParams();
            p.var1 = tvtParams.var1;
            p.var2 = -1;
            p.var3 = tvtParams.var3;
            p.command1 = newDatabaseName;
            return saveRecordAsModel(v, p);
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
        /// The schedule levels from id up to the root, "id,parent,...,0" (getScheduleLevelsFromId
        /// over all the levels, from the root 0); "" when a level is unknown.
        /// </summary>
        private string getScheduleParents1(myViewBag v, int id, string source)
        {
            List<ScheduleLevels> sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsList(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser);
            if (sll == null) return "";
            return getScheduleLevelsFromId(v, sll, 0, id, source);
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

        /// <summary>
        /// New order of the items of a timeblock: edl.name is the schedule level id or
        /// "timeblockId:n", each entry gives an item id and its order. Answers the modification
        /// date, "" when refused.
        /// </summary>
        private string changeOrderInSchedule(EmployeeOrderList edl)
        {
            myViewBag v = getViewBag(true);
            if (v == null || edl == null || edl.employeeOrders == null) return "";
            try
            {
                int schedule;
                if (edl.name.StartsWith("timeblockId:")) schedule = -int.Parse(edl.name.Substring(12));
                else schedule = int.Parse(edl.name);
                ScheduleLevels sl;
                SElement se = timeblockForDatasInSchedule(v, schedule, out sl);
                if (se == null || se._seil == null) return "";
                bool changed = false;
                foreach (EmployeeOrder eo in edl.employeeOrders)
                {
                    SEItem sei = se._seil.FirstOrDefault(x => x.CompteurSEI == eo.id);
                    if (sei == null || sei.order == eo.tvtorder) continue;
                    sei.order = eo.tvtorder;
                    v.myTVTHelper.TVT.tvtEVW.updateSEItemSQL(ref sei, v.tvtUser.Compteur);
                    changed = true;
                }
                if (!changed) return "";
                DateTime dt = DateTime.Now;
                v.myTVTHelper.TVT.tvtEVW.updateScheduleLastModifiedSQL(se.ScheduleID, dt);
                publishSchedule(v, 0, sl.compteur, 0, sl, 0, 1, "", "", "", "");
                return dt.ToString("dd/MM/yyyy HH:mm:ss", new CultureInfo("fr-FR"));
            }
            catch (Exception ex)
            {
                AjouteDebug("changeOrderInSchedule Exception=" + ex.Message);
            }
            return "";
        }

        /// <summary>
        /// Sends the reboot command to the players of a schedule level (as generalSwitchOn sends
        /// its switch command).
        /// </summary>
        private void rebooteDiffuseurs(myViewBag v, int levelId)
        {
            try
            {
                List<TVToolsResponseComputersEVW> computerList = v.myTVTHelper.connectToEveryWhere();
                List<int> counterIds = new List<int>();
                if (computerList != null)
                {
                    foreach (TVToolsResponseComputersEVW c in computerList)
                    {
                        if (c.level == levelId) counterIds.Add(c.counterID);
                    }
                }
                AjouteDebug("rebooteDiffuseurs level=" + levelId + " count=" + counterIds.Count);
                if (counterIds.Count == 0) return;
                everyWhereConnection ewe = configureEVW(v, true);
                if (ewe.status)
                {
                    string cmd = "1!" + ewe.myNumID.ToString() + "!022¤reboot";
                    ewe.oserviceEVW.sendCommandPPCDebut1(counterIds.ToArray(), cmd, ewe.myNumID);
                    ewe.oserviceEVW.StopSession1(ewe.myNumID);
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("rebooteDiffuseurs Exception=" + ex.Message);
            }
        }

        /// <summary>
        /// Whether a Twitter account may be taken as a new feed: the code holds no Twitter client
        /// nor credentials, so only the account name is checked (1 to 15 letters, digits or '_',
        /// an optional leading '@').
        /// </summary>
        private bool testTwitter(string name, string account, int minutes, int count)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(account)) return false;
            bool ok = System.Text.RegularExpressions.Regex.IsMatch(account.TrimStart('@'), "^[A-Za-z0-9_]{1,15}$");
            AjouteDebug("testTwitter name=" + name + " account=" + account + " ok=" + ok);
            return ok;
        }

        /// <summary>
        /// The thumbnail of a strip ("reglette") record sent through the generic command:
        /// command1 = database name, var1 = record id, command2 = the PNG data URI. Handed to
        /// sendThumbnail; its answer is in command1.
        /// </summary>
        private TVTAwesomiumParams sendThumbnailForReglette(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            TVTThumbnail thumb = new TVTThumbnail();
            thumb.databaseName = tvtParams.command1;
            thumb.id = tvtParams.var1;
            thumb.base64 = tvtParams.command2;
            TVTAwesomiumParams res = new TVTAwesomiumParams();
            res.command1 = sendThumbnail(thumb);
            return res;
        }

        /// <summary>
        /// Appends to the screen's foot database a copy of master record i (fields by name, a new
        /// id); the new row's index, -1 when nothing was added.
        /// </summary>
        private int createZenbetecPiedMedia(myViewBag v, myXML res1, int i, mdbForPied m)
        {
            try
            {
                if (m == null || m.piedDb == null || m.piedDb.fields == null || m.piedDb.fields.Count == 0) return -1;
                int idMax = 0;
                foreach (myRecord r in m.piedDb.fields[0].records)
                {
                    int id;
                    if (int.TryParse(r.val, out id) && id > idMax) idMax = id;
                }
                idMax++;
                m.piedDb.fields[0].records.Add(new myRecord { val = idMax.ToString() });
                for (int j = 1; j < m.piedDb.fields.Count; j++)
                {
                    myRecord r = new myRecord();
                    myField src = res1.fields.FirstOrDefault(f => f.name == m.piedDb.fields[j].name);
                    if (src != null && i < src.records.Count)
                    {
                        r.val = src.records[i].val;
                        r.id = src.records[i].id;
                        r.mval = src.records[i].mval;
                    }
                    m.piedDb.fields[j].records.Add(r);
                }
                return m.piedDb.fields[0].records.Count - 1;
            }
            catch (Exception ex)
            {
                AjouteDebug("createZenbetecPiedMedia Exception error:" + ex.Message);
            }
            return -1;
        }

        /// <summary>
        /// The same for a record laid out per screen (TELREVEXWidgetEplv2): the caller has matched
        /// the layout entry to its screen's foot database m, where the row is added.
        /// </summary>
        private void createZenbetecPiedElt(myViewBag v, myXML res1, int i, ePLVScreen2 screen2, mdbForPied m)
        {
            AjouteDebug("createZenbetecPiedElt record=" + i + " screen=" + (screen2 == null ? 0 : screen2.id));
            createZenbetecPiedMedia(v, res1, i, m);
        }

        /// <summary>
        /// Copies row id of a sub-database (file name) to a new row of the same file and answers
        /// the new id; 0 when the file or the row is missing.
        /// </summary>
        private int masterDbPasteTELREVEX2(string name, int id)
        {
            try
            {
                myXML x = new myXML();
                x = File.Exists(name) ? x.loadMyXML(name) : null;
                if (x == null || x.fields == null || x.fields.Count < 1 || x.fields[0].records == null) return 0;
                int pos = -1;
                int idMax = 0;
                for (int i = 0; i < x.fields[0].records.Count; i++)
                {
                    int r;
                    if (!int.TryParse(x.fields[0].records[i].val, out r)) continue;
                    if (r == id) pos = i;
                    if (r > idMax) idMax = r;
                }
                if (pos == -1) return 0;
                int counter;
                if (int.TryParse(x.var1, out counter) && counter > idMax + 1) idMax = counter - 1;
                idMax++;
                for (int j = 0; j < x.fields.Count; j++)
                {
                    myRecord o = x.fields[j].records[pos];
                    myRecord r = o.copie();
                    if (j == 0) r.val = idMax.ToString();
                    x.fields[j].records.Add(r);
                }
                x.var1 = (idMax + 1).ToString();
                x.saveMyXML(name, false, false);
                return idMax;
            }
            catch (Exception ex)
            {
                AjouteDebug("masterDbPasteTELREVEX2 Exception=" + ex.Message);
            }
            return 0;
        }

        private static int fieldIndex(myXML x, string name)
        {
            for (int j = 0; j < x.fields.Count; j++) if (x.fields[j].name == name) return j;
            return -1;
        }

        /// <summary>
        /// After a record of a table changed, its row in the folder's masterDb (tvtdb = the table,
        /// tvtid = the record) gets the new title, preview, date and author. Answers the masterDb
        /// row id, 0 when the table has no row there.
        /// </summary>
        private int updateDatasFromTableMDB(myViewBag v, string mDBFilename, string origName, myXML xml, string name, int id, int index, bool databaseUserTypeSpecial)
        {
            try
            {
                myXML m = new myXML();
                m = m.loadMyXML(mDBFilename);
                if (m == null || m.fields == null || m.fields.Count < 3) return 0;
                string tvtdb = Path.GetFileNameWithoutExtension(name);
                int fDb = fieldIndex(m, "tvtdb"), fId = fieldIndex(m, "tvtid");
                if (fDb == -1 || fId == -1) return 0;
                CultureInfo culture = new CultureInfo("fr-FR");
                for (int n = 0; n < m.fields[0].records.Count; n++)
                {
                    if (m.fields[fDb].records[n].val != tvtdb || m.fields[fId].records[n].val != id.ToString()) continue;
                    int f = fieldIndex(m, "titre"), fx = fieldIndex(xml, "titre");
                    if (f != -1 && fx != -1 && index < xml.fields[fx].records.Count) m.fields[f].records[n].val = xml.fields[fx].records[index].val.Replace("\\par", "");
                    f = fieldIndex(m, "tvtpreview");
                    if (f != -1) m.fields[f].records[n].val = xml.previewDesign;
                    f = fieldIndex(m, "tvtlast");
                    if (f != -1) m.fields[f].records[n].val = DateTime.Now.ToString("dd/MM/yyyy HH:mm", culture);
                    f = fieldIndex(m, "tvtby");
                    // a validation kept in tvtby stays; a plain author is replaced
                    if (f != -1 && !m.fields[f].records[n].val.StartsWith("data:application/xml;base64,")) m.fields[f].records[n].val = v.tvtUser.Name;
                    m.saveMyXML(mDBFilename, false, false);
                    if (m.error != "") AjouteDebug("updateDatasFromTableMDB save error=" + m.error);
                    makeThumbnailsForMasterDb(v, m, mDBFilename);
                    int mdbId;
                    int.TryParse(m.fields[0].records[n].val, out mdbId);
                    return mdbId;
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("updateDatasFromTableMDB Exception=" + ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// The simple masterDb sync (tables flagged DATABASE_ONLY_SIMPLE_UPDATE): the rows of the
        /// table only get the new date and author.
        /// </summary>
        private void updateDatasFromTableMDBSimple(myViewBag v, string mDBFilename, string origName, string tableFileName)
        {
            try
            {
                myXML m = new myXML();
                m = m.loadMyXML(mDBFilename);
                if (m == null || m.fields == null || m.fields.Count < 3) return;
                string tvtdb = Path.GetFileNameWithoutExtension(tableFileName);
                int fDb = fieldIndex(m, "tvtdb"), fLast = fieldIndex(m, "tvtlast"), fBy = fieldIndex(m, "tvtby");
                if (fDb == -1) return;
                bool changed = false;
                string now = DateTime.Now.ToString("dd/MM/yyyy HH:mm", new CultureInfo("fr-FR"));
                for (int n = 0; n < m.fields[0].records.Count; n++)
                {
                    if (string.Compare(m.fields[fDb].records[n].val, tvtdb, StringComparison.OrdinalIgnoreCase) != 0) continue;
                    if (fLast != -1) m.fields[fLast].records[n].val = now;
                    if (fBy != -1 && !m.fields[fBy].records[n].val.StartsWith("data:application/xml;base64,")) m.fields[fBy].records[n].val = v.tvtUser.Name;
                    changed = true;
                }
                if (changed) m.saveMyXML(mDBFilename, false, false);
            }
            catch (Exception ex)
            {
                AjouteDebug("updateDatasFromTableMDBSimple Exception=" + ex.Message);
            }
        }

        /// <summary>
        /// The tables built from the model localItem (their modelId) in the user's databases get
        /// its field definitions (definitions) or the records just edited (rows of the same id).
        /// </summary>
        private void findAllSameModel(myViewBag v, string name, myXML model, MediaItems localItem, bool definitions)
        {
            try
            {
                string root = mediasDir + "\\misc\\Databases\\" + getFullMediaItemName1(v, v.tvtUser.startingLevelDatabase, "").TrimEnd('\\');
                string rootLocal = root.Replace('\\', Path.DirectorySeparatorChar);
                if (!Directory.Exists(rootLocal)) return;
                foreach (string f in Directory.GetFiles(rootLocal, "*.xml", SearchOption.AllDirectories))
                {
                    if (Path.GetFileName(f).ToLower() == "masterdb.xml") continue;
                    if (f.Replace('/', '\\').Contains("\\temp\\")) continue;
                    myXML x = new myXML();
                    x = x.loadMyXML(f);
                    if (x == null || x.fields == null || x.modelId != localItem.compteur) continue;
                    if (definitions)
                    {
                        List<myField> nf = new List<myField>();
                        int n = x.fields.Count > 0 ? x.fields[0].records.Count : 0;
                        foreach (myField mf in model.fields)
                        {
                            myField old = x.fields.FirstOrDefault(o => o.name == mf.name);
                            myField c = new myField { name = mf.name, type = mf.type, columnTitle = mf.columnTitle, columnWidth = mf.columnWidth, columnMinWidth = mf.columnMinWidth, defaultValue = mf.defaultValue, heritage = mf.heritage, hideColumnWEB = mf.hideColumnWEB, notEditWEB = mf.notEditWEB, notVisibleWEB = mf.notVisibleWEB, numList = mf.numList, obligatoire = mf.obligatoire, tableField = mf.tableField, tableName = mf.tableName };
                            c.records = old != null ? old.records : Enumerable.Range(0, n).Select(k => new myRecord { val = mf.defaultValue }).ToList();
                            nf.Add(c);
                        }
                        x.fields = nf;
                    }
                    else
                    {
                        for (int i = 0; i < model.fields[0].records.Count; i++)
                        {
                            int pos = x.fields[0].records.FindIndex(r => r.val == model.fields[0].records[i].val);
                            if (pos == -1) continue;
                            for (int j = 1; j < model.fields.Count; j++)
                            {
                                int k = fieldIndex(x, model.fields[j].name);
                                if (k != -1) x.fields[k].records[pos].val = model.fields[j].records[i].val;
                            }
                        }
                    }
                    x.saveMyXML(f, false, false);
                    AjouteDebug("findAllSameModel updated " + f);
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("findAllSameModel Exception=" + ex.Message);
            }
        }

        /// <summary>
        /// The leaf schedule level of one tablet under parent, named after the item (without its
        /// extension), made when missing, whose default schedule plays that item all day.
        /// mode 0: an item of the template folder, 1: the copied item itself (same handling).
        /// </summary>
        private void createIKEAHFB5Tablette2(myViewBag v, ScheduleLevels parent, string name, int mediaId, int mode)
        {
            try
            {
                AjouteDebug("createIKEAHFB5Tablette2 name=" + name + " id=" + mediaId + " mode=" + mode);
                if (parent == null || mediaId == 0) return;
                ScheduleLevels sl = testeOuCreeScheduleLevel(v, parent.compteur, Path.GetFileNameWithoutExtension(name), parent);
                if (sl == null) return;
                sl.putArgument();
                MediaItems mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, mediaId);
                if (mi == null) return;
                DateTime defaultDay = new DateTime(1900, 1, 1);
                Schedule sched = findDefaultScheduleForLevel(v, sl.masterMode, sl.compteur);
                if (sched == null)
                {
                    sched = new Schedule();
                    sched.CompteurS = 0;
                    sched.SDay = defaultDay;
                    sched.SDValid = new DateTime(1901, 1, 1, 0, 0, 0);
                    sched.SLevel = sl.compteur;
                    sched.faitArgument();
                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateScheduleOuCreeSQL(ref sched, v.telrevexUser.Compteur);
                }
                v.myTELREVEXHelper.TELREVEX.telrevexEVW.readAllSElementOfScheduleSQL(sched);
                SElement se;
                if (sched.sel != null && sched.sel.Count > 0) se = sched.sel[0];
                else
                {
                    se = new SElement();
                    se._StartTime = new DateTime(1900, 1, 1, 0, 0, 0);
                    se._EndTime = new DateTime(1900, 1, 2, 0, 0, 0);
                    se.ScheduleID = sched.CompteurS;
                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSElementSQL(ref se);
                }
                se._seil = new List<SEItem>();
                v.myTELREVEXHelper.TELREVEX.telrevexEVW.readAllSEItemOfSElementSQL(ref se);
                if (se._seil.Any(x => x.MediaItemID == mediaId)) return;
                SEItem sei = new SEItem();
                sei.CompteurSEI = 0;
                sei.MediaItemID = mediaId;
                sei.typeSEI = mi.type;
                sei.order = se._seil.Count + 1;
                sei.SEID = se.CompteurSE;
                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref sei, v.telrevexUser.Compteur);
                v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateScheduleLastModifiedSQL(sched.CompteurS, DateTime.Now);
            }
            catch (Exception ex)
            {
                AjouteDebug("createIKEAHFB5Tablette2 Exception error:" + ex.Message);
            }
        }

        /// <summary>
        /// "Projet Enceintes Bluetooth": unlike the other store projects, no model level for it is
        /// named anywhere in the code, so nothing can be copied; answered as an error.
        /// </summary>
        private TVTAwesomiumParams createNORVANIXBluetooth(myViewBag v, TVTAwesomiumParams tvtParams, ScheduleLevels mySlHead, ScheduleLevels mySlspe)
        {
            AjouteDebug("createNORVANIXBluetooth name=" + (mySlHead == null ? "" : mySlHead.name) + ": no model level for this project");
            tvtParams.command1 = "error no model for this project";
            return tvtParams;
        }

        /// <summary>
        /// In a table of the store's folder (DescriptionTableau.xml, TVRDJV2.xml), the columns
        /// that look their values up in a "Job Titles" table are pointed at the store's own one.
        /// </summary>
        private void createNORVANIXTableauDePresenceUpdateTableLiee(myViewBag v, string databaseNameLocal, string tableName, int jobTitleId)
        {
            try
            {
                if (jobTitleId == 0) return;
                string fileName = sanitizeFilename(mediasDir + "\\misc\\Databases\\" + databaseNameLocal + "\\" + tableName);
                myXML x = new myXML();
                x = File.Exists(fileName) ? x.loadMyXML(fileName) : null;
                if (x == null || x.fields == null) { AjouteDebug("createNORVANIXTableauDePresenceUpdateTableLiee cannot load " + fileName); return; }
                string jobTitles = getFullMediaItemName1(v, jobTitleId, "").TrimEnd('\\');
                if (jobTitles.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)) jobTitles = jobTitles.Substring(0, jobTitles.Length - 4);
                bool changed = false;
                foreach (myField f in x.fields)
                {
                    if (string.IsNullOrEmpty(f.tableName)) continue;
                    string t = Path.GetFileNameWithoutExtension(f.tableName.Replace('/', '\\').Replace('\\', Path.DirectorySeparatorChar)).ToLower();
                    if (t != "job titles") continue;
                    f.tableName = jobTitles + ".xml";
                    changed = true;
                }
                if (changed) x.saveMyXML(fileName, false, false);
            }
            catch (Exception ex)
            {
                AjouteDebug("createNORVANIXTableauDePresenceUpdateTableLiee Exception error:" + ex.Message);
            }
        }

        /// <summary>
        /// Writes record pos7 of the source masterDb (xml) into the target masterDb targetId:
        /// when the record points at a row of a sub-database (xml2/posRecord), that row is first
        /// copied into the target folder's sub-database of the same name; the new masterDb row
        /// keeps the source values by field name, with who published it (tvtparam2) and the new
        /// sub-database id (tvtid). The players of the target are told.
        /// </summary>
        private string publishMulticastRecord2(myViewBag v, myXML xml, string name11, int databaseId, int recordId, int pos7, int targetId,
            string param2, int posParam2, string nameDB, int posIdDB, int idDB, myXML xml2, int posRecord, int id)
        {
            try
            {
                string targetName = getFullMediaItemName1(v, targetId, "");
                string targetFile = sanitizeFilename(mediasDir + "\\misc\\Databases\\" + targetName + "masterdb.xml");
                if (string.Compare(targetFile, name11, StringComparison.OrdinalIgnoreCase) == 0) return "error: same database";
                myXML t = new myXML();
                t = File.Exists(targetFile) ? t.loadMyXML(targetFile) : null;
                if (t == null || t.fields == null || t.fields.Count < 2) return "error: no target database";
                int newSubId = 0;
                if (xml2 != null && posRecord != -1 && nameDB != "")
                {
                    string subFile = Path.GetDirectoryName(targetFile) + "\\" + nameDB + ".xml";
                    myXML s2 = new myXML();
                    s2 = File.Exists(subFile) ? s2.loadMyXML(subFile) : null;
                    if (s2 == null || s2.fields == null || s2.fields.Count == 0)
                    {
                        s2 = xml2;
                        foreach (myField f in s2.fields) f.records = new List<myRecord> { f.records[posRecord] };
                        posRecord = 0;
                        newSubId = 1;
                        s2.fields[0].records[0] = new myRecord { val = "1" };
                        s2.var1 = "2";
                    }
                    else
                    {
                        newSubId = 1;
                        foreach (myRecord r in s2.fields[0].records) { int n; if (int.TryParse(r.val, out n) && n >= newSubId) newSubId = n + 1; }
                        s2.fields[0].records.Add(new myRecord { val = newSubId.ToString() });
                        for (int j = 1; j < s2.fields.Count; j++)
                        {
                            int k = fieldIndex(xml2, s2.fields[j].name);
                            myRecord o = k != -1 ? xml2.fields[k].records[posRecord] : new myRecord();
                            s2.fields[j].records.Add(o.copie());
                        }
                        s2.var1 = (newSubId + 1).ToString();
                    }
                    creeTousDirectory(subFile);
                    s2.saveMyXML(subFile, false, false);
                }
                int idMax = 0;
                foreach (myRecord r in t.fields[0].records) { int n; if (int.TryParse(r.val, out n) && n > idMax) idMax = n; }
                idMax++;
                int last;
                if (int.TryParse(t.var1, out last) && last > idMax) idMax = last;
                t.fields[0].records.Add(new myRecord { val = idMax.ToString() });
                for (int j = 1; j < t.fields.Count; j++)
                {
                    string fn = t.fields[j].name;
                    myRecord r = new myRecord();
                    if (fn == "tvtparam2") r.val = param2;
                    else if (fn == "tvtid" && newSubId != 0) r.val = newSubId.ToString();
                    else if (fn == "tvtlast") r.val = DateTime.Now.ToString("dd/MM/yyyy HH:mm", new CultureInfo("fr-FR"));
                    else
                    {
                        int k = fieldIndex(xml, fn);
                        if (k != -1)
                        {
                            myRecord o = xml.fields[k].records[pos7];
                            r = o.copie();
                        }
                    }
                    t.fields[j].records.Add(r);
                }
                t.var1 = (idMax + 1).ToString();
                t.saveMyXML(targetFile, false, false);
                int counter = 0;
                int.TryParse(t.var5, out counter);
                sendCommandEveryWhereMasterDbUpdateCounters(v, targetId, counter, idMax);
                makeThumbnailsForMasterDb(v, t, targetFile);
                return "OK";
            }
            catch (Exception ex)
            {
                AjouteDebug("publishMulticastRecord2 Exception error:" + ex.Message);
            }
            return "error";
        }

        /// <summary>
        /// The left and right strip databases of each column of a shop window (createZenbetecVitrine).
        /// </summary>
        public class ListMDBForRegletteHead
        {
            public List<ListMDBForReglette> left { get; set; } = new List<ListMDBForReglette>();
            public List<ListMDBForReglette> right { get; set; } = new List<ListMDBForReglette>();
        }

        /// <summary>
        /// downloadFile called for its text answer: the file written, "" when the download failed.
        /// keepExisting: a file already there is kept as it is.
        /// </summary>
        private string downloadFile(myViewBag v, string url, string tempFile, bool keepExisting)
        {
            if (keepExisting && File.Exists(tempFile)) return tempFile;
            return downloadFile(v, url, tempFile) ? tempFile : "";
        }
    }
}
