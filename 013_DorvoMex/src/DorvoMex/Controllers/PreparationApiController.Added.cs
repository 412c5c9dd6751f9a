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

        // last-modified stamps of the datas, set by updateCache and read by CheckUpdatedDatas
        private static readonly MemoryCache Cache = MemoryCache.Default;

        // the application settings a client may ask for (GetApiKey/GetAllApiKeys): the public
        // client ids and keys only, never the secrets
        private static readonly List<string> AllowedKeys = new List<string> { "youtubeApiKey", "googleApiKey", "yammerClientId", "instagramClientID", "office365ClientId" };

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
    }
}
