/*
 * Validates users against the company's user table and issues streaming tokens. A token is issued
 * only for a video that lies under the media folder's videos subtree and passes the media access
 * check. The file also keeps playlist rows tied to rubriques in step with a media item's rubrique
 * list. getDatabaseHelper builds a new helper for the user lookups, while the other methods use
 * the helper held by the myViewBag they receive. updateRubriquesInPlaylist compares old and new
 * comma-separated rubrique ids and resolves each through getDatabaseIdFromRubriqueId before
 * removing or appending rows in a myXML table. Most methods catch exceptions, log them through
 * AjouteDebug and return null, false, 0 or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using QuaviZo.Helper;
using QuaviZo.sources;
using DorvoMex.Models;

using System.Web.Security;  //need to add web.dll reference

using System.Net.NetworkInformation;
using System.IO;
using System.Security.Principal;
using System.Security.Claims;

using Microsoft.Identity.Client;
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Calendar.v3;
using Google.Apis.Auth.OAuth2;
using Google;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Calendar.v3.Data;
using Event = Google.Apis.Calendar.v3.Data.Event;
using Microsoft.Exchange.WebServices.Data;
using DDay.iCal;
using System.Threading.Tasks;
using QRCoder;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using Chilkat;
using Image = System.Drawing.Image;
using Google.Apis.Drive.v2;
using System.Globalization;
using System.Runtime.Caching;
using System.Net.Mail;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Gets a new database helper and loads the company's user list. Each user whose Name
        /// starts with "_Microsoft_" is passed, in list order, to validateUserOffice365SSO1
        /// together with the whole list, and the first non-null user returned is the result. It
        /// returns null when no such user validates or when anything throws, including a null
        /// helper from getDatabaseHelper.
        /// </summary>
        private async Task<TVTUser> validateUserOffice365SSO(string EmailToValidate, string userName)
        {
            AjouteDebug("validateUserOffice365SSO");
            try
            {
                helper h = getDatabaseHelper();
                List<TVTUser> usersl = h.TVT.tvtEVW.getTVTUserListSQL(h.TVT.myCompanyID);
                if (usersl != null && usersl.Count > 0)
                {
                    for (int i = 0; i < usersl.Count; i++)
                    {
                        if (usersl[i].Name.StartsWith("_Microsoft_"))
                        {
                            // putArgument is run on each candidate before it is handed on, just as
                            // validateUser runs it before reading webAccessRights.
                            usersl[i].putArgument();
                            TVTUser user = await validateUserOffice365SSO1(h, EmailToValidate, userName, usersl[i], usersl);
                            if (user != null) return user;

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("validateUserOffice365SSO Exception error:" + ex.Message.ToString());
            }
            return null;
        }


        /// <summary>
        /// Looks up the user by name and returns true on success, setting userName as well. tvtUser
        /// is assigned whenever the lookup finds a row, even when the method then returns false, so
        /// callers must rely on the return value and not on tvtUser being null. Exceptions are
        /// logged and give false.
        /// </summary>
        private bool validateUser(helper h, string name, string password, bool doNotverifyPassword, ref TVTUser tvtUser, ref string userName, int admin = 0)
        {
            bool res = false;
            try
            {
                // A non-zero admin value selects lookup mode 2 with that admin value, and only a
                // userType of 2 is accepted. When no user is found, execution falls through to the
                // "doesn't exist" log below.
                if (admin != 0)
                {
                    tvtUser = h.TVT.tvtEVW.getTVTUserSQL(name, 2, admin);
                    if (tvtUser != null)
                    {
                        if (tvtUser.userType != 2) return res;
                    }
                }
                else
                {
                    // The literal password "public" selects lookup mode 1, and any other password
                    // selects mode 0.
                    if (password == "public")
                    {
                        tvtUser = h.TVT.tvtEVW.getTVTUserSQL(name, 1);
                    }
                    else
                    {
                        tvtUser = h.TVT.tvtEVW.getTVTUserSQL(name, 0);
                    }
                    // On the non-admin path only userType 0 or 15 may go on. Any other type
                    // returns false before the password is looked at.
                    if (tvtUser != null && tvtUser.userType != 0 && tvtUser.userType != 15) return res;
                }
                if (tvtUser != null)
                {
                    // When the caller skips the password check, an ordinary password returns true
                    // at once with userName left unchanged. The "public" password adds a rights
                    // check first.
                    if (doNotverifyPassword)
                    {
                        if (password == "public")
                        {
                            tvtUser.putArgument();
                            // Public access needs bit 28 of webAccessRights to be set and
                            // rights[41] to be zero. If either condition fails, the method returns
                            // false.
                            bool pub = h.getBitFromValue(tvtUser.webAccessRights, 28);
                            if (pub)
                            {
                                if (tvtUser.R.rights[41] != 0) return false;

                            }
                            else
                            {
                                return false;
                            }

                            // For public access the caller receives the user's email as userName,
                            // whereas a hash-verified login receives Name.
                            userName = tvtUser.email;
                        }
                        return true;
                    }

                    string pass = tvtUser.Password;
                    // The supplied password is checked against the stored Password value through
                    // verifieHash. A mismatch is only logged, and res stays false.
                    if (h.verifieHash(password, pass))
                    {
                        userName = tvtUser.Name;
                        res = true;
                    }
                    else
                    {
                        AjouteDebug("validateUser: password doesn't match for " + name);
                    }
                }
                else
                {
                    AjouteDebug("validateUser: user=" + name + " doesn't exist in database!");
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("validateUser Exception error:" + ex.Message.ToString());
            }
            return res;
        }

        /// <summary>
        /// Authorized POST that returns a streaming token for videoName. It returns null when there
        /// is no view bag, when the access check fails, or when token creation throws. The token is
        /// built by createToken with the fixed time argument "1" and the video name as the URL.
        /// </summary>
        [System.Web.Http.Authorize]
        [HttpPost]
        public string getTokenForStreaming(string videoName)
        {
            try
            {
                AjouteDebug("getTokenForStreaming " + videoName);

                myViewBag vb = getViewBag(false);
                if (vb == null)
                {
                    AjouteDebug("getTokenForStreaming no viewbag");
                    return null;
                }

                AjouteDebug("getTokenForStreaming P1");

                if (testIfUserCanAccessVideoFile(vb, videoName) == false)
                {
                    AjouteDebug("getTokenForStreaming P2");

                    return null;
                }
                AjouteDebug("getTokenForStreaming P3");

                string time = "1";

                TokenCreation tokn = null;

                string url2 = videoName;

                string email = vb.tvtUser.email;
                string emailLM = email;
                // A non-empty logasEmail replaces the third createToken argument, while the first
                // argument stays the real user's email.
                if (vb.logasEmail != "") emailLM = vb.logasEmail;
                // Only non-zero user types pass their Admin value to createToken. Type 0 users
                // always pass 0.
                if (vb.tvtUser.userType != 0)
                {
                    tokn = createToken(email, false, emailLM, vb.tvtUser.Admin, time, url2);
                }
                else
                    tokn = createToken(email, false, emailLM, 0, time, url2);


                if (tokn == null)
                    AjouteDebug("getTokenForStreaming P4 null");
                else
                    AjouteDebug("getTokenForStreaming P5 " + tokn.Token);

                return tokn.Token;
            }
            catch (Exception ex)
            {
                AjouteDebug("getTokenForStreaming Exception error:" + ex.Message.ToString());

            }
            return null;
        }




        /// <summary>
        /// Maps videoName to a file under mediasDir and returns true only if every check passes.
        /// Two prefixes are accepted. Example: "TVTCloud:/Medias/Videos/news/clip%20a.mp4" drops
        /// its 17-character prefix and becomes mediasDir\Videos\news\clip a.mp4. After
        /// sanitizeFilename the file must exist and still start with mediasDir. The first folder
        /// below mediasDir must be "videos" in any case. The remaining "news\clip a.mp4" is then
        /// passed to verifyIfUserCanAccessMedia, and a null result denies access.
        /// </summary>
        private bool testIfUserCanAccessVideoFile(myViewBag v, string videoName)
        {
            try
            {
                string filePath = "";
                string fileName = "";
                bool found = false;
                // The found flag ensures that only the first matching prefix is applied. A name
                // that matches neither prefix is refused.
                if (found == false && videoName.StartsWith("TVTCloud:/Medias/", StringComparison.InvariantCultureIgnoreCase))
                {
                    filePath = mediasDir + "\\" + videoName.Substring(17);
                    filePath = filePath.Replace("/", "\\");
                    // The %20 decoding is done only on this prefix's path, and its result becomes
                    // fileName.
                    fileName = filePath.Replace("%20", " ");
                    found = true;
                }
                if (found == false && videoName.StartsWith("c:\\tvtools\\", StringComparison.InvariantCultureIgnoreCase))
                {
                    fileName = videoName.Replace("c:\\tvtools", mediasDir);
                    found = true;
                }
                if (found == false)
                {
                    AjouteDebug("testIfUserCanAccessVideoFile not authorized for " + videoName);
                    return false;
                }
                AjouteDebug("testIfUserCanAccessVideoFile filePath avant=" + fileName);
                // The existence and prefix checks run on the sanitized name, so they test the path
                // that would actually be served.
                fileName = sanitizeFilename(fileName);
                AjouteDebug("testIfUserCanAccessVideoFile filePath=" + fileName);
                if (System.IO.File.Exists(fileName) == false)
                {
                    AjouteDebug("testIfUserCanAccessVideoFile file doesn't existe! filePath=" + fileName);
                    return false;
                }

                if (fileName.StartsWith(mediasDir) == false)
                {

                    AjouteDebug("testIfUserCanAccessVideoFile not authorized1 for " + fileName);
                    return false;
                }
                // The +1 skips the backslash that follows mediasDir. A file placed directly in
                // mediasDir has no further backslash and is refused below.
                string name = fileName.Substring(mediasDir.Length + 1);

                string rootMedia = "";
                int nbLim = name.IndexOf('\\');
                if (nbLim == -1)
                {
                    AjouteDebug("testIfUserCanAccessVideoFile not authorized2 for " + fileName);
                    return false;
                }
                rootMedia = name.Substring(0, nbLim).ToLower();
                if (rootMedia != "videos")
                {
                    AjouteDebug("testIfUserCanAccessVideoFile not authorized3 for " + fileName);
                    return false;
                }
                // Removes the "videos" segment and its separator, leaving the path relative to the
                // videos folder, which is what verifyIfUserCanAccessMedia is given.
                name = name.Substring(rootMedia.Length + 1);
                AjouteDebug("testIfUserCanAccessVideoFile: media " + name);

                if (verifyIfUserCanAccessMedia(v, name, 0, false, null, false) == null)
                {
                    AjouteDebug("testIfUserCanAccessVideoFile verifyIfUserCanAccessMedia not authorized! for " + videoName);
                    return false;
                }

                AjouteDebug("testIfUserCanAccessVideoFile is authorized for " + videoName);

                return true;
            }
            catch (Exception ex)
            {
                AjouteDebug("testIfUserCanAccessVideoFile Exception error:" + ex.Message.ToString());

            }
            return false;
        }





        /// <summary>
        /// Turns '$' into a backslash and %20 into a space, then normalizes separators by mode.
        /// Mode false gives backslashes, mode true gives forward slashes, and trailing separators
        /// are trimmed in both cases. Example: "Videos$news/clip%20a/" gives "Videos\news\clip a"
        /// with false and "Videos/news/clip a" with true. A null name throws, because nothing
        /// catches here.
        /// </summary>
        private string transString(string name, bool mode)
        {
            string newName = name.Replace('$', '\\');
            newName = newName.Replace("%20", " ");
            if (mode == false)
            {
                newName = newName.Replace("/", "\\");
                newName = newName.TrimEnd('\\');
            }
            else
            {
                newName = newName.Replace("\\", "/");
                newName = newName.TrimEnd('/');
            }
            return newName;
        }

        /// <summary>
        /// Builds a new helper over localDir and TVToolsDir on every call. It returns the helper
        /// only when construction succeeded and the options' typeBase is 2. Otherwise it logs the
        /// reason and returns null, so callers must handle null.
        /// </summary>
        private helper getDatabaseHelper()
        {
            helper myHelper = null;
            bool bOK = false;
            try
            {
                myHelper = new helper(localDir, TVToolsDir, "log");
                if (myHelper.success)
                {
                    bOK = true;
                    int typeBase = myHelper.mySingletonForTVT.myTVTOptions.typeBase;
                    if (typeBase != 2)
                    {
                        string er1 = "this engine only support SQL Server TVTools Cloud";
                        AjouteDebug(er1);
                        bOK = false;
                    }
                }
                else
                {
                    AjouteDebug("getDatabaseHelper error=" + myHelper.error);
                }
                if (bOK) return myHelper;
                AjouteDebug("getDatabaseHelper failed!!!");

            }
            catch (Exception ex)
            {
                AjouteDebug("getDatabaseHelper Exception error:" + ex.Message.ToString());

            }
            return null;
        }

        /// <summary>
        /// Walks name down the media item tree, starting from the company's root item of type 5,
        /// and looks each path segment up under the item found for the previous segment. The result
        /// is the condSEI of the deepest dirType 1 item on the path whose condSEI is non-empty, or
        /// "" if there is none. mis is set to the last item only when every segment was found.
        /// Example: "News\Sport\clip.mp4" makes three lookups, and mis becomes the clip item.
        /// </summary>
        private string getRubriques(myViewBag v, string name, ref MediaItems mis)
        {
            try
            {
                string res = "";
                int videoRoot = 5;
                int root = v.myTVTHelper.TVT.tvtEVW.getRootMediaItemIDSQL(v.myTVTHelper.TVT.myCompanyID, videoRoot);
                if (root == 0)
                {
                    AjouteDebug("getRubriques root not found for type=" + videoRoot + " for name=" + name);
                    return "";
                }
                // A name that contains '/' is split only on '/'. Backslashes in such a name stay
                // inside the segments.
                string[] subs = name.Split('\\').ToList().ToArray();
                if (name.Contains('/'))
                {
                    subs = name.Split('/').ToList().ToArray();
                }
                // A single segment would point at a direct child of the root, which is refused. At
                // least two segments are needed.
                if (subs == null || subs.Count() < 2)
                {
                    AjouteDebug("getRubriques  name=" + name + " at root level: not possible. for " + name);
                    return "";
                }
                for (int i = 0; i < subs.Count(); i++)
                {
                    AjouteDebug("getRubriques looking for " + subs[i] + " in " + root);
                    MediaItems mi = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromNameSQL(subs[i], root, 5, false);
                    if (mi == null)
                    {
                        AjouteDebug("getRubriques MediaItem not found (1)  for " + subs[i] + " in " + root);
                        return "";
                    }
                    if (mi.dirType == 1)
                    {
                        if (mi.condSEI != "") res = mi.condSEI;
                    }
                    if (i == subs.Count() - 1)
                    {
                        mis = mi;
                    }
                    // compteur of the item just found becomes the parent for the next segment's
                    // lookup.
                    root = mi.compteur;
                }
                return res;
            }
            catch (Exception ex)
            {
                AjouteDebug("getRubriques Exception error:" + ex.Message.ToString());

            }
            return "";
        }

        /// <summary>
        /// Resolves a rubrique id to a database media item id, or returns 0. It first picks the
        /// rubrique child named for the screen type: 1 or 3 give "Portrait", 8, 9 or 12 give
        /// "Bandeau", and anything else gives "Paysage". Among that child's own children, the first
        /// one named masterdb.xml (in any case) wins directly. A rubrique.xml child is read from
        /// disk to locate the masterdb.xml it points to.
        /// </summary>
        private int getDatabaseIdFromRubriqueId(myViewBag v, int screenType, int id)
        {
            try
            {
                int databaseID = 0;

                List<MediaItems> mis = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, id, null);
                if (mis != null && mis.Count > 0)
                {
                    string screenT = "Paysage";
                    if (screenType == 1 || screenType == 3) screenT = "Portrait";
                    if (screenType == 12) screenT = "Bandeau";
                    if (screenType == 8) screenT = "Bandeau";
                    if (screenType == 9) screenT = "Bandeau";

                    AjouteDebug("getDatabaseIdFromRubriqueId screenT=" + screenT);
                    for (int p = 0; p < mis.Count; p++)
                    {
                        if (mis[p].name == screenT)
                        {
                            databaseID = mis[p].compteur;
                            break;
                        }
                    }
                }
                else
                {
                    AjouteDebug("getDatabaseIdFromRubriqueId no sub");
                }
                if (databaseID != 0)
                {
                    AjouteDebug("getDatabaseIdFromRubriqueId found ID1=" + databaseID);
                    mis = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, databaseID, null);
                    // databaseID is reset so that 0 is returned when the format folder holds no
                    // usable masterdb.xml or rubrique.xml.
                    databaseID = 0;
                    if (mis != null && mis.Count > 0)
                    {
                        for (int p = 0; p < mis.Count; p++)
                        {
                            AjouteDebug("getDatabaseIdFromRubriqueId sousname=" + mis[p].name);
                            if (mis[p].name.ToLower() == "masterdb.xml")
                            {
                                AjouteDebug("getDatabaseIdFromRubriqueId trouvé=" + mis[p].compteur);
                                databaseID = mis[p].compteur;
                                return databaseID;
                            }
                            else if (mis[p].name.ToLower() == "rubrique.xml")
                            {
                                AjouteDebug("getDatabaseIdFromRubriqueId rubrique.xml trouvé=" + mis[p].compteur);
                                string name1 = getFullMediaItemName1(v, mis[p].compteur, "");
                                name1 = name1.TrimEnd('\\');
                                // The rubrique.xml file is read under mediasDir\misc\Databases,
                                // using the item's full name without its trailing backslash. A
                                // missing file just moves on to the next child.
                                name1 = mediasDir + "\\misc\\Databases\\" + name1;
                                AjouteDebug("getDatabaseIdFromRubriqueId name1=" + name1);
                                if (System.IO.File.Exists(name1) == false)
                                {
                                    AjouteDebug("getDatabaseIdFromRubriqueId doesn't exist");
                                    continue;
                                }
                                myXML myNewXML = new myXML();
                                myNewXML = myNewXML.loadMyXML(name1);
                                // The table must have at least five fields and at least one record
                                // in the first. Otherwise this child is skipped.
                                if (myNewXML == null || myNewXML.fields == null || myNewXML.fields.Count < 5 || myNewXML.fields[0].records == null || myNewXML.fields[0].records.Count == 0) continue;
                                // Field 4 of the first record holds a folder reference. Example:
                                // "TVTCloud:/Medias/misc/databases/Shop%20A" becomes
                                // "databases\Shop A\masterdb.xml" after the steps below, and that
                                // relative name is looked up through getIDFromName.
                                string temp1 = myNewXML.fields[4].records[0].val;
                                temp1 = temp1 + "\\masterdb.xml";
                                AjouteDebug("getDatabaseIdFromRubriqueId temp1=" + temp1);
                                temp1 = temp1.Replace("TVTCloud:/medias/misc/", "");
                                temp1 = temp1.Replace("TVTCloud:/Medias/misc/", "");
                                temp1 = temp1.Replace('/', '\\');
                                temp1 = temp1.Replace("%20", " ");
                                AjouteDebug("getDatabaseIdFromRubriqueId temp1 suite=" + temp1);

                                databaseID = getIDFromName(v, temp1);
                                AjouteDebug("getDatabaseIdFromRubriqueId  res=" + databaseID);
                                return databaseID;
                            }
                        }
                    }
                    else
                    {
                        AjouteDebug("updateRubriquesInPlaylist no sub1");
                    }

                }

            }
            catch (Exception ex)
            {
                AjouteDebug("getDatabaseIdFromRubriqueId Exception error:" + ex.Message.ToString());

            }
            return 0;
        }


        /// <summary>
        /// Brings the playlist rows in res into line with the rubrique ids in mi.canvaId, compared
        /// with the previous list oldR. The columns used are: field 0 for a row id, field 4 for an
        /// index, field 9 for the linked database id and field 10 for a label starting "Playlist
        /// :". Example: with oldR "12,15" and canvaId "15,20", the row for 12 is removed, 15 is
        /// kept, and a row for 20 is appended. It returns true if any row was removed or added, and
        /// false on an exception.
        /// </summary>
        private bool updateRubriquesInPlaylist(myViewBag v, MediaItems mi, string oldR, myXML res, int databaseID)
        {
            AjouteDebug("updateRubriquesInPlaylist databaseID=" + databaseID);
            string nc = getNomCloud(v);

            bool changed = false;
            try
            {
                List<int> oldListMenus = new List<int>();

                List<int> listMenus = new List<int>();
                if (oldR != null && oldR != "")
                {

                    string[] temp = oldR.Split(',').ToList().ToArray();
                    if (temp != null && temp.Count() > 0)
                    {
                        for (int i = 0; i < temp.Count(); i++)
                        {
                            int id = 0;
                            try
                            {
                                // Entries that do not parse, or that are zero or negative, are
                                // silently dropped from both id lists.
                                id = int.Parse(temp[i]);
                            }
                            catch { }
                            if (id > 0) oldListMenus.Add(id);
                        }
                    }

                }
                if (mi.canvaId != null && mi.canvaId != "")
                {
                    string[] temp = mi.canvaId.Split(',').ToList().ToArray();

                    if (temp != null && temp.Count() > 0)
                    {
                        for (int i = 0; i < temp.Count(); i++)
                        {
                            int id = 0;
                            try
                            {
                                id = int.Parse(temp[i]);
                            }
                            catch { }
                            if (id > 0) listMenus.Add(id);
                        }
                    }

                }


                List<int> toVire = new List<int>();
                if (oldListMenus.Count > 0)
                {
                    for (int i = 0; i < oldListMenus.Count; i++)
                    {
                        if (listMenus.Count == 0)
                        {
                            toVire.Add(oldListMenus[i]);
                        }
                        else
                        {
                            // found ends up true when the old id is absent from the new list,
                            // which marks it for removal.
                            bool found = true;
                            for (int j = 0; j < listMenus.Count; j++)
                            {
                                if (listMenus[j] == oldListMenus[i])
                                {
                                    found = false;
                                    break;
                                }
                            }

                            if (found)
                            {
                                toVire.Add(oldListMenus[i]);
                            }
                        }
                    }
                }
                AjouteDebug("updateRubriquesInPlaylist in oldLM=" + oldListMenus.Count + " in LM=" + listMenus.Count + " aVirer=" + toVire.Count);
                int idToLook = 0;

                // Removal needs at least one existing row. Each removed id is first resolved to
                // its database id, because rows are matched on field 9 and not on the rubrique id.
                if (toVire.Count > 0 && res.fields[0].records.Count > 0)
                {

                    for (int p = 0; p < toVire.Count; p++)
                    {
                        idToLook = getDatabaseIdFromRubriqueId(v, res.screenType,  toVire[p]);
                        if (idToLook == 0) continue;
                        AjouteDebug("updateRubriquesInPlaylist vire:" + toVire[p] + " ID=" + idToLook);
                        int trouve = -1;

                        // Scans from the last row backwards, so only the last matching row is
                        // removed for each id.
                        for (int l = res.fields[0].records.Count - 1; l >= 0; l--)
                        {
                            if (res.fields[10].records[l].val.StartsWith("Playlist :"))
                            {
                                if (res.fields[9].records[l].id == idToLook)
                                {
                                    trouve = l;
                                    break;
                                }
                            }
                        }
                        
                        if (trouve == -1) continue;
                        changed = true;
                        AjouteDebug("updateRubriquesInPlaylist trouvé");
                        // The database record is deleted only when a databaseID was supplied.
                        if (databaseID != 0)
                        {
                            v.myTVTHelper.TVT.tvtEVW.TVTMediasDatabaseDeleteSQL(idToLook, 2, databaseID);
                        }
                        for (int i = 0; i < res.fields.Count; i++)
                        {
                            // RemoveAt runs on every field at the same index, which keeps the
                            // columns aligned row by row.
                            res.fields[i].records.RemoveAt(trouve);
                        }
                    }
                }
                if (listMenus.Count > 0)
                {
                    // The highest numeric field 0 and field 4 values are found once, and new rows
                    // continue from there. Non-numeric values count as 0. Example: ids "3", "7"
                    // and "x" give maxID 7, so the first new row gets 8 and the next gets 9.
                    int maxID = 0;
                    int maxIndex = 0;
                    for (int p = 0; p < res.fields[0].records.Count; p++)
                    {
                        int temp = 0;
                        try
                        {
                            temp = int.Parse(res.fields[0].records[p].val);
                        }
                        catch { }
                        if (maxID < temp) maxID = temp;
                        temp = 0;
                        try
                        {
                            temp = int.Parse(res.fields[4].records[p].val);
                        }
                        catch { }
                        if (maxIndex < temp) maxIndex = temp;
                    }
                    maxID++;
                    maxIndex++;
                    for (int p = 0; p < listMenus.Count; p++)
                    {
                        AjouteDebug("updateRubriquesInPlaylist add:" + listMenus[p]);
                        MediaItems mio = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, listMenus[p]);
                        if (mio == null)
                        {
                            AjouteDebug("updateRubriquesInPlaylist cannot find MediaItems for " + listMenus[p]);
                            continue;
                        }
                        idToLook = getDatabaseIdFromRubriqueId(v, res.screenType, listMenus[p]);
                        // A rubrique with no resolvable database gets no row and no link.
                        if (idToLook == 0) continue;
                        AjouteDebug("updateRubriquesInPlaylist trouvé ID=" + idToLook);

                        int trouve = -1;
                        for (int i = res.fields[0].records.Count - 1; i >= 0; i--)
                        {
                            AjouteDebug("updateRubriquesInPlaylist cherche "+res.fields[10].records[i].val);

                            if (res.fields[10].records[i].val.StartsWith("Playlist :"))
                            {
                                AjouteDebug("updateRubriquesInPlaylist cherche1 res.fields[9].records[i].id=" + res.fields[9].records[i].id + " ID="+ idToLook);

                                if (res.fields[9].records[i].id == idToLook)
                                {
                                    AjouteDebug("updateRubriquesInPlaylist cherche2 trouvé");

                                    trouve = i;
                                    break;
                                }
                            }
                        }
                        // An id already present is not added again. However, the link below is
                        // still created for it when databaseID is non-zero.
                        if (trouve != -1)
                        {
                            AjouteDebug("updateRubriquesInPlaylist trouvé1: donc ne l'ajoute pas");
                        }
                        else
                        {
                            changed = true;
                            // Field 0 gets the new id. Fields 1 and up get blank records unless
                            // filled below, so every column gains exactly one record.
                            myRecord mr = new myRecord();
                            mr.val = maxID.ToString();
                            res.fields[0].records.Add(mr);
                            for (int pp = 1; pp < res.fields.Count; pp++)
                            {
                                mr = new myRecord();
                                if (pp == 4)
                                {
                                    mr.val = maxIndex.ToString();

                                }
                                // Field 5 is filled with "setIN:1" only when getNomCloud returns
                                // this specific name, and is left blank otherwise.
                                if (nc == "customer.cloud.example")
                                {
                                    if (pp == 5)
                                    {
                                        mr.val = "setIN:1";
                                    }
                                }
                                if (pp == 7)
                                {
                                    mr.val = v.tvtUser.Name;

                                }
                                if (pp == 8)
                                {
                                    mr.val = "true";
                                }
                                if (pp == 9)
                                {
                                    mr.id = idToLook;

                                    string temp = getFullMediaItemName1(v, idToLook, "");
                                    temp = temp.TrimEnd('\\');
                                    // Field 9 keeps the database id in mr.id, which is what the
                                    // lookups above match on, and a TVTCloud path built from the
                                    // item's full name in val.
                                    mr.val = "TVTCloud:/Medias/misc/databases/" + temp;
                                    AjouteDebug("updateRubriquesInPlaylist set name=" + mr.val);
                                }
                                if (pp == 10)
                                {
                                    if (mio.title != "")
                                    {
                                        // The label uses the item's title when it is non-empty and
                                        // its Name otherwise. The "Playlist : " prefix is what the
                                        // removal scans test with StartsWith.
                                        mr.val = "Playlist : " + mio.title;
                                    }
                                    else
                                    {
                                        mr.val = "Playlist : " + mio.Name;
                                    }
                                }
                                
                                res.fields[pp].records.Add(mr);
                            }
                            maxID++;
                            maxIndex++;
                        }
                        if (databaseID != 0)
                        {
                            AjouteDebug("updateRubriquesInPlaylist createTVTMediasDatabasesSQL:" + idToLook + "  databaseId=" + databaseID);

                            v.myTVTHelper.TVT.tvtEVW.createTVTMediasDatabasesSQL(idToLook, databaseID, true);
                        }
                    }
                }
                return changed;

            }
            catch (Exception ex)
            {
                AjouteDebug("updateRubriquesInPlaylist Exception error:" + ex.Message.ToString());

            }
            return false;

        }

        /// <summary>
        /// Reads the value for key num from a string of "key,value" pairs separated by ';'.
        /// Example: in "3,abc;7,x,y", key 7 returns "x,y", because the last pair runs to the end of
        /// the string. The first matching key wins. A missing key, a null or empty source, or a
        /// non-numeric key that makes int.Parse throw all give "".
        /// </summary>
        public string getArgument(string source, int num)
        {
            try
            {
                int index = -1;
                int index2 = -1;
                int numRes = -1;
                if (source == null || source == "") return "";
                
                while(true)
                {

                    index2 = source.IndexOf(',', index+1);
                    if (index2 == -1) return "";
                    // index is the position of the previous ';', or -1 at the start, so the key is
                    // the text between that point and the next comma.
                    string temp = source.Substring(index+1, index2 - index - 1);
                    numRes = int.Parse(temp);
                    if (numRes == num)
                    {
                        index = source.IndexOf(';', index2+1);
                        if (index == -1)
                        {
                            return source.Substring(index2+1);
                        }
                        else return source.Substring(index2+1, index - index2-1);

                    }
                    else
                    {
                        index = source.IndexOf(';', index2+1);
                        if (index == -1)
                        {
                            return "";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("getArgument Exception error:" + ex.Message.ToString() + " for "+source+" num="+num);

            }
            return "";
        }

        /// <summary>
        /// Connects to the support server through a Redmine client on port 443 and loads all users
        /// and projects. It selects the project named exactly "support" and, within it, the tracker
        /// named exactly "Support". The result is stamped with the current time in lastDone. Any
        /// missing piece or exception logs the problem and returns null.
        /// </summary>
        private redmineDatas getRedmineDatas()
        {
            try
            {
                redmineDatas myRedmineDatas = null;
                myRedmineDatas = new redmineDatas();
                string url3 = "support.vendor.example";
                string apiKey = "<REDMINE_API_KEY>";
                myRedmineDatas.r = new Redmine.RedmineClient(url3, 443, "", true, apiKey);
                if (myRedmineDatas.r != null)
                {
                    // Gets all users
                    myRedmineDatas.rus = myRedmineDatas.r.getAllUsers();
                    if (myRedmineDatas.rus == null)
                    {
                        AjouteDebug("getRedmineDatas cannot get users");
                        myRedmineDatas = null;
                        return null;
                    }
                    for (int k = 0; k < myRedmineDatas.rus.Count; k++)
                    {
                        // Every user's login and id are written to the debug log.
                        AjouteDebug("myRedmineDatas.rus[" + k + "] login=" + myRedmineDatas.rus.list[k].login + " id=" + myRedmineDatas.rus.list[k].id);
                    }
                    // Gets all projects
                    myRedmineDatas.projects = myRedmineDatas.r.getProjects(true);
                    if (myRedmineDatas.projects == null)
                    {
                        AjouteDebug("getRedmineDatas cannot get projects");
                        myRedmineDatas = null;
                        return null;
                    }

                    // Gets the one whose name is "support"
                    for (int k = 0; k < myRedmineDatas.projects.Count; k++)
                    {
                        if (myRedmineDatas.projects.list[k].Name == "support")
                        {
                            myRedmineDatas.proj = myRedmineDatas.projects.list[k];
                            break;
                        }
                    }
                    if (myRedmineDatas.proj == null)
                    {
                        string err = "a Project with name=support was not found";
                        AjouteDebug("redmineReport " + err);
                        myRedmineDatas = null;
                        return null;
                    }
                    myRedmineDatas.tracker = null;
                    if (myRedmineDatas.proj.trackers != null && myRedmineDatas.proj.trackers.Count > 0)
                    {
                        for (int k = 0; k < myRedmineDatas.proj.trackers.Count; k++)
                        {
                            AjouteDebug("redmineReport tracker name=" + myRedmineDatas.proj.trackers[k].Name);
                            if (myRedmineDatas.proj.trackers[k].Name == "Support")
                            {
                                AjouteDebug("redmineReport tracker found");

                                myRedmineDatas.tracker = myRedmineDatas.proj.trackers[k];

                                break;
                            }
                        }
                    }
                    if (myRedmineDatas.tracker == null)
                    {
                        string err = "a tracker with name=Support was not found";
                        AjouteDebug("redmineReport " + err);
                        myRedmineDatas = null;
                        return null;

                    }
                    myRedmineDatas.lastDone = DateTime.Now;
                    return myRedmineDatas;
                }
                else
                {
                    AjouteDebug("getRedmineDatas cannot get RedmineClient");
                }

            }
            catch (Exception ex)
            {
                AjouteDebug("getRedmineDatas Exception error:" + ex.Message.ToString());
            }
            return null;
        }

        /// <summary>
        /// Returns the text before the first space with its leading zeros stripped. Example: "00123
        /// Garage Nord" gives "123". A name with no space gives "", and "000 X" also gives ""
        /// because every character is trimmed.
        /// </summary>
        private string ADGetRefeFromName(myViewBag v, string name)
        {
            string res = "";
            try
            {
                if (name == null || name == "") return "";
                int pos = name.IndexOf(' ');
                if (pos == -1) return "";
                name = name.Substring(0, pos);
                res = name.TrimStart('0');

            }
            catch (Exception ex)
            {
                AjouteDebug("ADGetRefeFromName Exception error:" + ex.Message.ToString());

            }
            return res;
        }

        /// <summary>
        /// Loads distribData through ADGetDatasFromExcel and finds the user whose Compteur is 2572.
        /// For each of that user's child users, except names starting with "AA", it looks up a
        /// garage from the reference at the start of the name. Each matching user's info and phone
        /// are then rewritten and saved with TVTUserUpdate. Children with no matching garage are
        /// logged and skipped.
        /// </summary>
        private void verifieADUser(myViewBag v)
        {
            try
            {
                string nc = getNomCloud(v);
                distribData d = ADGetDatasFromExcel(v, nc, true);
                if (d == null)
                {
                    AjouteDebug("verifieADUser cannot get dD");
                    return;
                }
                List<QuaviZo.sources.TVTUser> usersl = v.myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(v.myTVTHelper.TVT.myCompanyID);
                if (usersl != null && usersl.Count > 0)
                {
                    TVTUser tU = null;
                    for (int i = 0; i < usersl.Count; i++)
                    {
                        if (usersl[i].Compteur == 2572)
                        {
                            tU = usersl[i];
                            break;
                        }
                    }
                    if (tU == null)
                    {
                        AjouteDebug("verifieADUser cannot find headUser");
                        return;
                    }
                    List<TVTUser> childs = getAllChildUsers(tU, null, usersl);
                    if (childs != null && childs.Count > 0)
                    {
                        AjouteDebug("verifieADUser count=" + childs.Count);

                        for (int i = 0; i < childs.Count; i++)
                        {
                            string name = childs[i].Name;
                            AjouteDebug("verifieADUser name=" + name);
                            if (name.StartsWith("AA") == false)
                            {
                                string refe = ADGetRefeFromName(v, name);
                                garage g = ADChercheGarageFromRefe(v, d, refe);
                                if (g == null)
                                {
                                    AjouteDebug("!!! cannot find refe for " + name + " refe=" + refe);
                                    continue;
                                }
                                // Builds multi-line text ending in CRLFs, in this order: address
                                // line, then optional contact, then optional animateur block
                                // (label, name with optional telephone, email), then opening
                                // hours. Empty parts are left out.
                                string r = g.adresse + " " + g.cp + " " + g.ville + "\r\n";
                                if (g.interlocuteur != "") r += g.interlocuteur + "\r\n";
                                if (g.animateur != "")
                                {
                                    r += g.animateur + "\r\n";
                                    r += g.animateurName;
                                    if (g.animateurTelephone != "")
                                    {
                                        r += " " + g.animateurTelephone;
                                    }
                                    r += "\r\n";

                                    r += g.animateurEmail + "\r\n";
                                }
                                if (g.plageOuverture != "")
                                {
                                    r += g.plageOuverture;
                                }
                                string oldInfo = "";
                                // Everything from the first ",webaccess_info:" onward is replaced,
                                // and the text before it is kept. Example:
                                // "a:1,webaccess_info:old" becomes "a:1,webaccess_info:" followed
                                // by the new text. Without the marker, the new part is appended to
                                // the whole of info.
                                int res = childs[i].info.IndexOf(",webaccess_info:");
                                if (res != -1)
                                {
                                    AjouteDebug("setUserRights:li=" + res);
                                    if (res != 0)
                                        oldInfo = childs[i].info.Substring(0, res);
                                }
                                else
                                {
                                    oldInfo = childs[i].info;
                                }

                                childs[i].info = oldInfo + ",webaccess_info:" + r;
                                childs[i].phone = g.telephone;
                                // The changes are bracketed by putArgument and faitArgument, with
                                // lastModified set in between, before TVTUserUpdate writes the
                                // user.
                                childs[i].putArgument();
                                childs[i].lastModified = DateTime.Now;
                                childs[i].faitArgument();

                                v.myTVTHelper.TVT.tvtEVW.TVTUserUpdate(childs[i]);
                            }
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                AjouteDebug("verifieADUser Exception error:" + ex.Message.ToString());

            }
        }
    }
}
