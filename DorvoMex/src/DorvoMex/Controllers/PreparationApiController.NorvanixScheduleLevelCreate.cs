/*
 * Creates a new schedule level under a chosen parent, then builds the playlist folders, playlists,
 * schedules and device parameter files that go with it; tvtParams.command2 selects the kind. Four
 * project kinds hand off to createNORVANIXSpecificProject: the speaker project, the two tablette
 * kinds and any kind starting "Borne: ". Before handing off, each climbs to the level directly
 * under the fixed root and matches that level's name to a folder under the fixed playlist head.
 * The two legal kinds hand off to createLegalSolution. All other kinds add the sublevel, match its
 * ancestor names to a folder path, create a playlist item there, build split-screen or video-wall
 * children when the kind asks for them, and schedule through creeSchedule2. Results go back to the
 * caller in the same tvtParams object, with command1 set to "OK" or an error text.
 */
using Microsoft.Exchange.WebServices.Data;
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis;
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Drive.v2.Data;
using Google.Apis.Drive.v2;
using Microsoft.Identity.Client;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using QRCoder;
using System.Web.Configuration;
using System.Web.Mail;
using QuaviZo.sources;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.SharePoint.Client;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.Mime;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Security.Policy;
using System.ServiceProcess;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.Security;
using DorvoMex;
using DorvoMex.Controllers;
using DorvoMex.Models;
namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Crée un schedule level pour Norvanix
        /// </summary>
        /// <param name="v">viewBag</param>
        /// <param name="tvtParams">paramètres: command1 = nom du schedulelevel; var1 = id schedulelevel du père</param>
        private TVTAwesomiumParams createNORVANIXScheduleLevel(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            // Inputs travel in tvtParams: var1 is the parent level id, command1 the new name,
            // command2 the kind, var2 and var3 optional folder ids for the playlist item and the
            // mini media item, var4 = 1 to add the mini item, and var5 = 1 for fidelity. Failed
            // guards and a missing parent return null. Other failures return tvtParams with
            // command1 starting "error". Success returns it with command1 "OK", var1 holding the
            // new level id and var2, var3, var6, var7 and var8 holding created ids. Nothing
            // created before a failure is removed by this method.
            try
            {
                // Logged before any guard, so even rejected calls leave a trace of the requested
                // kind in the debug log.
                AjouteDebug("createNORVANIXScheduleLevel tvtParams.command2=" + tvtParams.command2);
                // Without a view bag or a user there is nothing to check rights against. The call
                // ends with null, not an error text, so callers must treat null as a refusal that
                // differs from a command1 of "error".
                if ((v == null) || (v.tvtUser == null))
                    return null;
                // Only an exactly empty email is refused here; a null userEmail is not equal to ""
                // and passes this test.
                if (v.userEmail == "")
                    return null;
                // Rights are read by position, and slot 41 must be non-zero or the call returns
                // null. If the array has fewer than 42 entries, the index exception is caught at
                // the end and the call returns tvtParams with "error" instead of null.
                if (v.tvtUser.R.rights[41] == 0)
                    return null;
                // var1 is the level to create under or to start the upward walk from; 0 cannot be
                // looked up, so it is refused before any database access.
                if (tvtParams.var1 == 0)
                    return null;

                // These three locals are shared by every project branch and by the generic path
                // further down; each user sets them again before reading them, so no value leaks
                // from one branch to another.
                ScheduleLevels sl = null;
                List<ScheduleLevels> lsl = null;
                int masterLvl;

                // projet enceintes bluetooth
                if (tvtParams.command2 == "Projet Enceintes Bluetooth")
                {
                    // Walks up from the chosen level until it finds the ancestor whose parent is
                    // 7823. Each pass loads the level masterLvl and then moves to its parent id,
                    // sl.level. Example: chosen level 900 with parent 450, whose parent is 7823.
                    // The first pass loads 900 and moves to 450; the second loads 450, sees parent
                    // 7823 and breaks with sl = level 450.
                    masterLvl = tvtParams.var1;
                    sl = null;
                    // The loop condition also stops the walk when masterLvl reaches 0, which is a
                    // level without a parent, and when var1 is 7823 itself. In both cases sl is
                    // not a child of 7823, so the test after the loop sends the call to this
                    // branch's error exit.
                    while ((masterLvl != 0) && (masterLvl != 7823) )
                    {
                        lsl = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, masterLvl, 0, "");
                        // A level id that loads no row ends the call at once with "error". Nothing
                        // has been written yet at this point, so nothing is left behind.
                        if ((lsl == null) || (lsl.Count == 0))
                        {
                            AjouteDebug("createNORVANIXScheduleLevel Projet Enceintes Bluetooth cannot find scheduleLevel " + masterLvl);
                            tvtParams.command1 = "error";
                            return tvtParams;
                        }
                        // The query is by id, so only the first row is used; more rows would be
                        // ignored.
                        sl = lsl[0];
                        // In the normal case this test, not the loop condition, ends the walk. It
                        // leaves sl on the child of 7823 rather than moving on to 7823 itself.
                        if (sl.level == 7823) break;
                        masterLvl = sl.level;
                    }
                    // Reached with sl as the top-level ancestor only when the walk succeeded;
                    // sl.name is then the text matched against the playlist folders.
                    if ((sl != null) && (sl.level == 7823))
                    {
                        // masterLvl is reused to hold the matched folder id for the log line
                        // below; it stays 0 when nothing matches.
                        masterLvl = 0;

                        // Fixed id of the playlist head; only its direct children are compared
                        // with the top-level name.
                        int headId = 55461;
                        MediaItems gpFound = null;
                        // The head is fetched only to confirm it exists. Its children are then
                        // listed by the same id, and a missing head means no match and the error
                        // exit.
                        MediaItems head = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, headId);
                        if (head != null)
                        {
                            AjouteDebug("createNORVANIXScheduleLevel trouve head playlist");
                            // The head's direct children are listed and only entries with dirType
                            // 1 are considered. The first match in list order wins, so when two
                            // folders match the same name the earlier one is used.
                            List<MediaItems> gpls = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, headId, null, "", false, "", false);
                            if ((gpls != null) && (gpls.Count > 0))
                            {
                                for (int i = 0; i < gpls.Count; i++)
                                {
                                    if (gpls[i].dirType == 1)
                                    {
                                        // Matching goes through norvanixChercheSiNomCorrespond
                                        // against both the folder name and its title.
                                        if (norvanixChercheSiNomCorrespond(sl.name, gpls[i].name, gpls[i].title))
                                        {
                                            // gpFound is the folder handed on. The loop breaks at
                                            // once, so later matching folders are never examined.
                                            gpFound = gpls[i];
                                            // The id is kept only so the debug line after the loop
                                            // can show it.
                                            masterLvl = gpFound.compteur;
                                            AjouteDebug("createNORVANIXScheduleLevel trouvé correspondance idm=" + masterLvl);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        AjouteDebug("createNORVANIXScheduleLevel Projet Enceintes Bluetooth cherche pour var2=" + masterLvl);
                        // Without a matching folder this branch does not fall back to the generic
                        // creation path. It drops to the shared error exit at the end of the
                        // branch.
                        if (gpFound != null)
                        {
                            // From here var1 holds the top branch id instead of the level the user
                            // picked, and var2 holds the matched folder id.
                            // createNORVANIXSpecificProject receives both.
                            tvtParams.var1 = sl.compteur;
                            tvtParams.var2 = gpFound.compteur;
                            // Splits command1 written as "left;right" into the values that become
                            // command2 and command3. Example: "Salle;Nord" gives commandLeft
                            // "Salle" and commandRight "Nord", and "a;b;c" keeps only "a" and "b".
                            // Without a semicolon, or with an empty or null command1, both stay
                            // empty.
                            String commandLeft = "";
                            String commandRight = "";
                            // The null and empty tests come first so Contains is never called on
                            // null. Split is called twice on the same string, and both calls give
                            // the same parts.
                            if ((tvtParams.command1 != null) && (tvtParams.command1 != "") && (tvtParams.command1.Contains(';')))
                            {
                                commandLeft = tvtParams.command1.Split(';')[0];
                                commandRight = tvtParams.command1.Split(';')[1];
                            }
                            // The kind text is moved into command1 before command2 is overwritten;
                            // swapping these lines would lose it. The two split parts then take
                            // command2 and command3.
                            tvtParams.command1 = tvtParams.command2;
                            tvtParams.command2 = commandLeft;
                            tvtParams.command3 = commandRight;

                            // Every call to createNORVANIXSpecificProject from this method passes
                            // true as the third argument. Its return value goes back unchanged, so
                            // its command1 decides whether this branch reports success.
                            return createNORVANIXSpecificProject(v, tvtParams, true);
                        }
                    }
                    // Shared failure exit for the speaker branch. It is reached when the walk did
                    // not end on a child of 7823, when the head is missing or when no folder
                    // matched.
                    AjouteDebug("createNORVANIXScheduleLevel HFB5Tablette cannot find head scheduleLevel");
                    tvtParams.command1 = "error";
                    return tvtParams;
                }

                // HFB5 Tablette
                if (tvtParams.command2 == "HFB5 Tablette")
                {
                    // Same upward walk as the speaker branch: sl ends on the ancestor directly
                    // under 7823, or the call ends with "error" as soon as a level fails to load.
                    masterLvl = tvtParams.var1;
                    sl = null;
                    while ((masterLvl != 0) && (masterLvl != 7823))
                    {
                        // Each pass costs one query, so a deep tree means as many queries as there
                        // are levels between var1 and the root.
                        lsl = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, masterLvl, 0, "");
                        if ((lsl == null) || (lsl.Count == 0))
                        {
                            AjouteDebug("createNORVANIXScheduleLevel HFB5Tablette cannot find scheduleLevel " + masterLvl);
                            tvtParams.command1 = "error";
                            return tvtParams; 
                        }
                        sl = lsl[0];
                        if (sl.level == 7823) break;
                        masterLvl = sl.level;
                    }
                    // From here the folder lookup under the same head is identical to the speaker
                    // branch; only the parameters passed on differ.
                    if ((sl != null) && (sl.level == 7823))
                    {
                        masterLvl = 0;

                        // Same fixed head id as the speaker branch, so both branches search the
                        // same folder list.
                        int headId = 55461;
                        MediaItems gpFound = null;
                        MediaItems head = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, headId);
                        if (head != null)
                        {
                            AjouteDebug("createNORVANIXScheduleLevel trouve head playlist");
                            List<MediaItems> gpls = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, headId, null, "", false, "", false);
                            if ((gpls != null) && (gpls.Count > 0))
                            {
                                for (int i = 0; i < gpls.Count; i++)
                                {
                                    if (gpls[i].dirType == 1)
                                    {
                                        if (norvanixChercheSiNomCorrespond(sl.name, gpls[i].name, gpls[i].title))
                                        {
                                            gpFound = gpls[i];
                                            masterLvl = gpFound.compteur;
                                            AjouteDebug("createNORVANIXScheduleLevel trouvé correspondance idm=" + masterLvl);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        AjouteDebug("createNORVANIXScheduleLevel HFB5Tablette cherche pour var2=" + masterLvl);
                        if (gpFound != null)
                        {
                            // Unlike the speaker branch, command2 and command3 stay as the caller
                            // sent them; only var1, var2 and command1 change. command2 therefore
                            // still reads "HFB5 Tablette" when the handoff runs.
                            tvtParams.var1 = sl.compteur;
                            tvtParams.var2 = gpFound.compteur;
                            tvtParams.command1 = "HFB5 Tablette"; 
                            // As in the other project branches, the handoff's result is returned
                            // unchanged.
                            return createNORVANIXSpecificProject(v, tvtParams, true);
                        }
                    }
                    // Failure exit when the walk did not end under 7823, the head is missing or no
                    // folder matched sl.name.
                    AjouteDebug("createNORVANIXScheduleLevel HFB5Tablette cannot find head scheduleLevel");
                    tvtParams.command1 = "error";
                    return tvtParams;
                }

                // HFB Vierge Tablette
                if (tvtParams.command2 == "HFB Vierge Tablette")
                {
                    // This kind needs both parts before any lookup, so badly formed input is
                    // reported without touching the database. Example: "HFB02;Entrée" gives root
                    // "HFB02" and name "Entrée"; "HFB02" alone is refused with the hint text in
                    // command1.
                    if ((tvtParams.command1 == null) || (tvtParams.command1 == "") || (!tvtParams.command1.Contains(';')))
                    {
                        AjouteDebug("createNORVANIXScheduleLevel HFB Vierge Tablette error: please enter root and name!");
                        tvtParams.command1 = "error: please enter root and name (example HFB02;Entrée)!";
                        return tvtParams;
                    }
                    // Only the first two parts are read, and anything after a second semicolon is
                    // ignored. An empty part, as in ";Entrée", is accepted and passed on empty.
                    string root = tvtParams.command1.Split(';')[0];
                    string name = tvtParams.command1.Split(';')[1];
                    // The upward walk runs only after the input passed the check above, starting
                    // again from the caller's var1.
                    masterLvl = tvtParams.var1;
                    sl = null;
                    while ((masterLvl != 0) && (masterLvl != 7823))
                    {
                        lsl = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, masterLvl, 0, "");
                        if ((lsl == null) || (lsl.Count == 0))
                        {
                            AjouteDebug("createNORVANIXScheduleLevel HFBTablette cannot find scheduleLevel " + masterLvl);
                            tvtParams.command1 = "error";
                            return tvtParams; 
                        }
                        sl = lsl[0];
                        if (sl.level == 7823) break;
                        masterLvl = sl.level;
                    }
                    // sl is now the ancestor right under 7823; its name selects the folder under
                    // the playlist head, just as in the two branches above.
                    if ((sl != null) && (sl.level == 7823))
                    {
                        masterLvl = 0;

                        int headId = 55461;
                        MediaItems gpFound = null;
                        MediaItems head = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, headId);
                        if (head != null)
                        {
                            AjouteDebug("createNORVANIXScheduleLevel trouve head playlist");
                            List<MediaItems> gpls = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, headId, null, "", false, "", false);
                            if ((gpls != null) && (gpls.Count > 0))
                            {
                                for (int i = 0; i < gpls.Count; i++)
                                {
                                    if (gpls[i].dirType == 1)
                                    {
                                        if (norvanixChercheSiNomCorrespond(sl.name, gpls[i].name, gpls[i].title))
                                        {
                                            gpFound = gpls[i];
                                            masterLvl = gpFound.compteur;
                                            AjouteDebug("createNORVANIXScheduleLevel trouvé correspondance idm=" + masterLvl);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        AjouteDebug("createNORVANIXScheduleLevel HFBTablette cherche pour var2=" + masterLvl);
                        if (gpFound != null)
                        {
                            // The split input goes on as command2 (root) and command3 (name), and
                            // command1 carries the kind, so the receiving method gets the same
                            // layout as from the speaker branch.
                            tvtParams.var1 = sl.compteur;
                            tvtParams.var2 = gpFound.compteur;
                            tvtParams.command1 = "HFB Vierge Tablette"; 
                            tvtParams.command2 = root;
                            tvtParams.command3 = name;
                            return createNORVANIXSpecificProject(v, tvtParams, true);
                        }
                    }
                    // Failure exit when the walk, the head or the folder match did not succeed.
                    AjouteDebug("createNORVANIXScheduleLevel HFBTablette cannot find head scheduleLevel");
                    tvtParams.command1 = "error";
                    return tvtParams;
                }

                    // Fidelity is on only when var5 is exactly 1; any other value, 2 included,
                    // leaves it off. The project branches above return before this line, so they
                    // never read it.
                    bool doitFidelite = false;
                // si c'est de la fidelité, doitFidelite passe à true
                if (tvtParams.var5 == 1)
                    doitFidelite = true;

                // borne
                if (tvtParams.command2.StartsWith("Borne: "))
                {
                    // Any kind that starts with "Borne: " takes this branch, whatever text follows
                    // the prefix. command2 must not be null: StartsWith on null throws, and the
                    // catch then ends the call with "error". Before this branch, command2 is only
                    // compared with ==, which accepts null.
                    masterLvl = tvtParams.var1;
                    sl = null;
                    while ((masterLvl != 0) && (masterLvl != 7823))
                    {
                        lsl = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, masterLvl, 0, "");
                        if ((lsl == null) || (lsl.Count == 0))
                        {
                            AjouteDebug("createNORVANIXScheduleLevel Borne cannot find scheduleLevel " + masterLvl);
                            tvtParams.command1 = "error";
                            return tvtParams;
                        }
                        sl = lsl[0];
                        if (sl.level == 7823) break;
                        masterLvl = sl.level;
                    }
                    if ((sl != null) && (sl.level == 7823))
                    {
                        masterLvl = 0;

                        int headId = 55461;
                        MediaItems gpFound = null;
                        MediaItems head = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, headId);
                        if (head != null)
                        {
                            AjouteDebug("createNORVANIXScheduleLevel trouve head playlist");
                            List<MediaItems> gpls = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, headId, null, "", false, "", false);
                            if ((gpls != null) && (gpls.Count > 0))
                            {
                                for (int i = 0; i < gpls.Count; i++)
                                {
                                    if (gpls[i].dirType == 1)
                                    {
                                        if (norvanixChercheSiNomCorrespond(sl.name, gpls[i].name, gpls[i].title))
                                        {
                                            gpFound = gpls[i];
                                            masterLvl = gpFound.compteur;
                                            AjouteDebug("createNORVANIXScheduleLevel trouvé correspondance idm=" + masterLvl);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        AjouteDebug("createNORVANIXScheduleLevel Borne cherche pour var2=" + masterLvl);
                        if (gpFound != null)
                        {
                            // The user's text in command1 is moved to command3 first, and then the
                            // full "Borne: ..." kind moves into command1; swapping the two lines
                            // would lose the user's text. command2 keeps the kind as well.
                            tvtParams.var1 = sl.compteur;
                            tvtParams.var2 = gpFound.compteur;
                            tvtParams.command3 = tvtParams.command1;
                            tvtParams.command1 = tvtParams.command2;

                            return createNORVANIXSpecificProject(v, tvtParams, true);
                        }
                    }
                    // Failure exit when the walk or the folder match did not succeed for the kiosk
                    // branch.
                    AjouteDebug("createNORVANIXScheduleLevel Borne cannot find head scheduleLevel");
                    tvtParams.command1 = "error";
                    return tvtParams;
                }

                // Every remaining kind needs a name. A name of spaces only passes this test and
                // becomes empty after the Trim below.
                if ((tvtParams.command1 == null) || (tvtParams.command1 == ""))
                {
                    AjouteDebug("createNORVANIXScheduleLevel error: please enter a new name!");
                    tvtParams.command1 = "error: please enter a new name!";
                    return tvtParams;
                }

                AjouteDebug("createNORVANIXScheduleLevel P1");
                // masl is the parent that the new sublevel goes under. Its paramSL and masterLevel
                // are passed to every sublevel created below, and its mode flags are copied onto
                // the new levels.
                ScheduleLevels masl = null;
                // Loaded by the caller's var1, which at this point still holds the parent id
                // because only the project branches rewrite it.
                lsl = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, tvtParams.var1, 0, "");
                if ((lsl == null) || (lsl.Count == 0))
                {
                    AjouteDebug("createNORVANIXScheduleLevel cannot find scheduleLevel " + tvtParams.var1);
                    // Unlike the other failures after the guards, a missing parent returns null
                    // rather than an error text.
                    return null;
                }
                masl = lsl[0];
                // Each level or media item loaded here gets putArgument before its fields are read
                // or changed. faitArgument is called after the changes and before the matching
                // update call. The method keeps that pairing throughout.
                masl.putArgument();
                
                AjouteDebug("createNORVANIXScheduleLevel P2 name=" + masl.name);
                // Trimmed only after the emptiness check, so "  Rayon " is stored as "Rayon" and a
                // name of spaces becomes empty.
                tvtParams.command1 = tvtParams.command1.Trim();

                // legal
                if (tvtParams.command2 == "TVTLegal Paysage")
                {
                    // The legal kinds create no sublevel here. createLegalSolution receives a
                    // fixed command string, the kind in command2, the trimmed name in command3 and
                    // the parent id in var2. The caller's var2 goes to var4 and its var3 to var5,
                    // while var1 and var3 are zero.
                    TVTAwesomiumParams temp = new TVTAwesomiumParams();
                    temp.command1 = "Dorrera57";
                    temp.command2 = "TVTLegal Paysage";
                    temp.command3 = tvtParams.command1;
                    temp.var1 = 0;
                    temp.var2 = tvtParams.var1;
                    temp.var3 = 0;
                    temp.var4 = tvtParams.var2;
                    temp.var5 = tvtParams.var3;
                    // The third argument is false for "TVTLegal Paysage" and true for "TVTLegal
                    // Portrait"; nothing else differs between the two blocks.
                    temp = createLegalSolution(v, temp, false);
                    // The output mapping crosses over: var2 takes temp.var5 and var3 takes
                    // temp.var4. If createLegalSolution returns null, tvtParams comes back with
                    // only the trimmed name in command1, neither "OK" nor "error".
                    if (temp != null)
                    {
                        tvtParams.command1 = "OK";
                        tvtParams.var1 = temp.var1;
                        tvtParams.var2 = temp.var5;
                        tvtParams.var3 = temp.var4;
                    }
                    return tvtParams;
                }
                
                if (tvtParams.command2 == "TVTLegal Portrait")
                {
                    // Same input mapping as the landscape legal kind.
                    TVTAwesomiumParams temp = new TVTAwesomiumParams();
                    temp.command1 = "Dorrera57";
                    temp.command2 = "TVTLegal Portrait";
                    temp.command3 = tvtParams.command1;
                    temp.var1 = 0;
                    temp.var2 = tvtParams.var1;
                    temp.var3 = 0;
                    temp.var4 = tvtParams.var2;
                    temp.var5 = tvtParams.var3;
                    // Same result mapping as above, and the same unchanged return when temp is
                    // null.
                    temp = createLegalSolution(v, temp, true);
                    if (temp != null)
                    {
                        tvtParams.command1 = "OK";
                        tvtParams.var1 = temp.var1;
                        tvtParams.var2 = temp.var5;
                        tvtParams.var3 = temp.var4;
                    }
                    return tvtParams;
                }

                // Creates the new level under var1 with the trimmed name, giving it the parent's
                // paramSL and masterLevel. A result of 0 means nothing was created.
                int masterId = 0;
                masterId = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, tvtParams.var1, tvtParams.command1, masl.paramSL, masl.masterLevel);
                // A 0 id stops the call before anything else is made, so no playlist is left
                // without a level.
                if (masterId == 0)
                {
                    AjouteDebug("createNORVANIXScheduleLevel cannot create level");
                    tvtParams.command1 = "error cannot create sublevel";
                    return tvtParams;
                }
                // From here var1 reports the new level's id to the caller, even if a later step
                // fails.
                tvtParams.var1 = masterId;
                // The new level is reloaded by its id and exactly one row is required. It becomes
                // gparent, which is edited, saved and scheduled later, so it must be the saved
                // object.
                List<ScheduleLevels> lsl1 = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, masterId, 0, "");
                if ((lsl1 == null) || (lsl1.Count != 1))
                {
                    AjouteDebug("createNORVANIXScheduleLevel cannot create level1");
                    tvtParams.command1 = "error cannot create sublevel1";
                    return tvtParams;
                }
                // gparent is the newly created level itself, not a grandparent; masl is its
                // parent.
                ScheduleLevels gparent = lsl1[0];
                gparent.putArgument();
                List<ScheduleLevels> lslf = new List<ScheduleLevels>();
                lslf.Add(gparent);
                lslf.Add(masl);
                // namel collects level names from the parent upward, nearest first, and stops
                // below the root. Example: parent "Rayon" under "Magasin" under root 7823 gives
                // ["Rayon", "Magasin"]. The last entry is the top-level name used to choose the
                // folder under the playlist head.
                List<String> namel = new List<String>();
                namel.Add(masl.name);
                ScheduleLevels ssl = masl;
                // The walk stops at root 7823. It stops at 12438 instead when the lower-cased full
                // name of the user's starting media item contains the marker tested on the next
                // lines.
                masterLvl = 7823;
                // A null name from getFullMediaItemName1 becomes "", so Contains below never runs
                // on null. Lower-casing the name makes the marker test ignore case on the name
                // side.
                String fullMediaName = (getFullMediaItemName1(v, v.tvtUser.startingLevelVideos, "") ?? "").ToLower();
                if (fullMediaName.Contains("norvanix-danemark"))
                    masterLvl = 12438;
                // Each pass loads the parent of ssl and records its name unless that parent is the
                // root. If masl is itself the root, the loop never runs and namel holds only
                // masl's name.
                while (ssl.compteur != masterLvl)
                {
                    // The parent must load as exactly one row. A chain that never reaches the root
                    // therefore fails once a parent id cannot be loaded, and the call ends with an
                    // error text.
                    List<ScheduleLevels> lsl2 = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, ssl.level, 0, "");
                    if ((lsl2 == null) || (lsl2.Count != 1))
                    {
                        AjouteDebug("createNORVANIXScheduleLevel cannot create level2");
                        tvtParams.command1 = "error cannot create sublevel1";
                        return tvtParams;
                    }
                    ssl = lsl2[0];
                    // The root's own name is never added, so namel names only the levels between
                    // the root and the new level.
                    if (ssl.compteur != masterLvl)
                    {
                        namel.Add(ssl.name);
                        lslf.Add(ssl);
                    }
                    lslf.Add(ssl);
                }
                AjouteDebug("createNORVANIXScheduleLevel namel=" + SerializeObject(namel));
                // Playlist head for the folder search. It uses the same marker test as the root id
                // above, so the two switch together.
                int headm = 55461;
                if (fullMediaName.Contains("norvanix-danemark"))
                    headm = 422991;
                // If the head is missing, the playlist creation is skipped entirely and the call
                // still ends with "OK" with no playlist made.
                MediaItems head1 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, headm);
                // namel always holds at least masl's name at this point, so only a missing head
                // skips this block.
                if ((head1 != null) && (namel.Count > 0))
                {
                    AjouteDebug("createNORVANIXScheduleLevel trouve head playlist");
                    MediaItems founddir = null; 

                    bool found = false;
                    int i2 = 0;
                    // A folder id above 1 in var2 replaces the name search; the folder is loaded
                    // directly and the descent is skipped.
                    if (tvtParams.var2 > 1)
                    {
                        founddir = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, tvtParams.var2);
                    }
                    else
                    { 
                        // Otherwise the top-level name, the last entry of namel, is matched
                        // against the head's direct folders with norvanixChercheSiNomCorrespond;
                        // the first match wins.
                        List<MediaItems> gpls = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, headm, null, "", false, "", false);
                        if ((gpls != null) && (gpls.Count > 0))
                        {
                            for (int i = 0; i < gpls.Count; i++)
                            {
                                if (gpls[i].dirType == 1)
                                {
                                    if (norvanixChercheSiNomCorrespond(namel[namel.Count-1], gpls[i].name, gpls[i].title))
                                    {
                                        founddir = gpls[i];
                                        break;
                                    }
                                }
                            }
                        }

                        // With the top folder found, the code descends one name at a time toward
                        // masl's name. Each step compares exactly after lower-casing and replacing
                        // '_' with ' ', which is stricter than the top-level match.
                        if (founddir != null)
                        {
                            AjouteDebug("createNORVANIXScheduleLevel mim trouve " + founddir.name + " namel.Count=" + namel.Count);
                            
                            // nextlevel is the folder whose children are searched at each step; it
                            // moves down only on a match.
                            int nextlevel = founddir.compteur;
                            string subname = founddir.name.ToLower();

                            // With a single name, the top folder itself receives the playlist
                            // item. With more names, founddir is cleared and then holds the
                            // deepest folder matched so far. Example: namel ["Rayon", "Magasin"]
                            // and "Magasin" matches folder 600; then i2 = 0 looks for "rayon"
                            // among 600's children, and a child named "Rayon" becomes founddir.
                            if (namel.Count > 1)
                            {
                                founddir = null;
                                i2 = namel.Count - 2;
                                for (; i2 >= 0; i2--)
                                {
                                    found = false;
                                    // If the searched folder has no children, the loop does not
                                    // break. It tries the remaining names against the same folder,
                                    // so founddir keeps the last folder matched before it.
                                    List<MediaItems> gpls1 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, nextlevel, null, "", false, "", false);
                                    if ((gpls1 != null) && (gpls1.Count > 0))
                                    {
                                        // The wanted name is normalised the same way as the
                                        // candidates, so "Rayon_A" and "rayon a" compare equal.
                                        subname = namel[i2].ToLower();
                                        subname = subname.Replace('_', ' ');

                                        AjouteDebug("createNORVANIXScheduleLevel sub=" + subname + " count=" + gpls1.Count);

                                        for (int j = 0; j < gpls1.Count; j++)
                                        {
                                            if (gpls1[j].dirType == 1)
                                            {
                                                AjouteDebug("createNORVANIXScheduleLevel sub compare=" + gpls1[j].name.ToLower());

                                                string comp = gpls1[j].name.ToLower();
                                                comp = comp.Replace('_', ' ');
                                                // Only folders with dirType 1 count. The first exact
                                                // match moves the descent one level down.
                                                if (comp == subname)
                                                {
                                                    found = true;
                                                    nextlevel = gpls1[j].compteur;
                                                    subname = gpls1[j].name.ToLower();
                                                    founddir = gpls1[j];
                                                    AjouteDebug("createNORVANIXScheduleLevel trouvé");
                                                    break;
                                                }
                                            }
                                        }

                                        // A name with no matching child stops the descent.
                                        // founddir keeps the deepest match, or stays null if the
                                        // very first step failed, so the playlist item can land
                                        // higher than masl's own folder or not be made at all.
                                        if (found == false)
                                            break;
                                    }
                                }
                                AjouteDebug("createNORVANIXScheduleLevel i=" + i2 + " found=" + found + " name=" + subname);
                            }
                        }
                    }

                    // founddir is the folder that receives the playlist item, whether it came from
                    // var2, the top-level match or the descent.
                    if (founddir != null)
                    {
                        AjouteDebug("createNORVANIXScheduleLevel found playlist level " + founddir.name);

                        // The playlist item is named after the new level, using the trimmed
                        // command1. If it comes back null, all playlist, layout and scheduling
                        // work is skipped, and the call still ends with "OK".
                        MediaItems gp = v.myTVTHelper.TVT.tvtEVW.createMediaItems(founddir.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", tvtParams.command1, 0, 0,
                                   v.tvtUser.email);
                        if (gp != null)
                        {
                            // var6 keeps gp.level and var8 keeps gp's id for the caller. var6 is
                            // copied into var3 at the very end, and some kinds overwrite var8
                            // later.
                            tvtParams.var6 = gp.level;
                            tvtParams.var8 = gp.compteur;

                            // Loaded state is unpacked before var1 is tested, following the
                            // pairing described above.
                            gp.putArgument();
                            // Bit 32768 is added only when it is missing, so the addition never
                            // carries into higher bits. Example: var1 5 becomes 32773, and var1
                            // 32773 is left as it is. The save runs only when the value changed.
                            if ((gp.var1 & 32768) != 32768)
                            {
                                gp.var1 += 32768;
                                gp.faitArgument();
                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(gp, v.tvtUser.Compteur);
                            }

                            // gplId keeps gp's id for the default playlist call further down; gp
                            // is not reassigned in between.
                            int gplId = gp.compteur;

                            {
                                // Both flags start true. Unknown kinds keep both. Motion
                                // Detection, the split-screen kinds, Chiffres Magasin and Roulette
                                // turn off only the default playlist. Video walls turn off both,
                                // because they schedule themselves.
                                bool doitNormal1 = true;
                                bool doitSchedule = true;
                                // specialCommand collects child playlist ids in var1 to var4, a
                                // sublevel index in var5, a name tag in command4 and a data file
                                // address in command3. It is passed to creePlayListForNorvanix and
                                // creeSchedule2. With fidelity, var2 starts at 1, but any layout
                                // that stores a playlist id in var2 overwrites it.
                                TVTAwesomiumParams specialCommand = new TVTAwesomiumParams();
                                if (doitFidelite)
                                    specialCommand.var2 = 1;
                                specialCommand.command2 = tvtParams.command2;
                                
                                // An empty kind skips every layout test and keeps both defaults.
                                if (tvtParams.command2 != "")
                                {
                                    AjouteDebug("creeSElementSpecial  gp.command2=" +specialCommand.command2);
                                    // Motion detection 
                                    if (tvtParams.command2 == "Motion Detection")
                                    {
                                        // Two child playlists, Move and Idle, are created under
                                        // gp, with their ids in var2 and var3. var1 is left unset,
                                        // and gp itself gets no playlist content because
                                        // doitNormal1 is off.
                                        doitNormal1 = false;

                                        // créé Move playlist
                                        MediaItems m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "Move", 0, 0, v.tvtUser.email);
                                        // If the child cannot be created, its slot keeps its
                                        // earlier value; var2 may still hold the 1 set for
                                        // fidelity.
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }
                                            // Split layouts call creePlayListForNorvanix with mode
                                            // 0 and no specialCommand. m1 is replaced by the item
                                            // it returns, and that item's id is the one stored.
                                            m1 = creePlayListForNorvanix(v, m1.compteur, doitFidelite, "Move", 0, null);
                                            if (m1 != null)
                                            {
                                                specialCommand.var2 = m1.compteur;
                                            }
                                        }

                                        // m1 is reused for the second child, built with the same
                                        // flag-then-fill steps.
                                        m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "Idle", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }
                                            m1 = creePlayListForNorvanix(v, m1.compteur, doitFidelite, "Idle", 0, null);
                                            if (m1 != null)
                                            {
                                                specialCommand.var3 = m1.compteur;
                                            }
                                        }
                                    }

                                    // One landscape monitor cut in 2 parts
                                    if (tvtParams.command2 == "One landscape monitor cut in 2 parts")
                                    {
                                        // Left and Right children are created under gp, with their
                                        // ids in var1 and var2. The schedule made at the end
                                        // receives them through specialCommand.
                                        doitNormal1 = false;

                                        // créé Left playlist
                                        MediaItems m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "Left", 0, 0, v.tvtUser.email);
                                        // A null Left child leaves var1 at its earlier value and
                                        // skips creePlayListForNorvanix for that side only; Right
                                        // is still attempted.
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }
                                            m1 = creePlayListForNorvanix(v, m1.compteur, doitFidelite, "Left", 0, null);
                                            if (m1 != null)
                                            {
                                                specialCommand.var1 = m1.compteur;
                                            }
                                        }

                                        // créé Right playlist
                                        m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "Right", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }
                                            m1 = creePlayListForNorvanix(v, m1.compteur, doitFidelite, "Right", 0, null);
                                            if (m1 != null)
                                            {
                                                specialCommand.var2 = m1.compteur;
                                            }
                                        }
                                    }

                                    // One landscape monitor cut in 3 parts
                                    if (tvtParams.command2 == "One landscape monitor cut in 3 parts")
                                    {
                                        // Left, Middle and Right children fill var1, var2 and var3
                                        // in that order, each created, flagged and filled like the
                                        // two-part layout.
                                        doitNormal1 = false;

                                        // créé Left playlist
                                        MediaItems m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "Left", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }
                                            m1 = creePlayListForNorvanix(v, m1.compteur, doitFidelite, "Left", 0, null);
                                            if (m1 != null)
                                            {
                                                specialCommand.var1 = m1.compteur;
                                            }
                                        }

                                        // créé Middle playlist
                                        m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "Middle", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }
                                            m1 = creePlayListForNorvanix(v, m1.compteur, doitFidelite, "Middle", 0, null);
                                            if (m1 != null)
                                            {
                                                specialCommand.var2 = m1.compteur;
                                            }
                                        }

                                        // créé Right playlist
                                        m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "Right", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }
                                            m1 = creePlayListForNorvanix(v, m1.compteur, doitFidelite, "Right", 0, null);
                                            if (m1 != null)
                                            {
                                                specialCommand.var3 = m1.compteur;
                                            }
                                        }
                                    }

                                    // One portrait monitor cut in 2 parts
                                    if (tvtParams.command2 == "One portrait monitor cut in 2 parts")
                                    {
                                        // Top and Bottom children fill var1 and var2, the portrait
                                        // counterpart of the two-part landscape layout.
                                        doitNormal1 = false;

                                        // créé Top playlist
                                        MediaItems m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "Top", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }
                                            m1 = creePlayListForNorvanix(v, m1.compteur, doitFidelite, "Top", 0, null);
                                            if (m1 != null)
                                            {
                                                specialCommand.var1 = m1.compteur;
                                            }
                                        }

                                        // créé Bottom playlist
                                        m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "Bottom", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }
                                            m1 = creePlayListForNorvanix(v, m1.compteur, doitFidelite, "Bottom", 0, null);
                                            if (m1 != null)
                                            {
                                                specialCommand.var2 = m1.compteur;
                                            }
                                        }
                                    }

                                    // One portrait monitor cut in 3 parts
                                    if (tvtParams.command2 == "One portrait monitor cut in 3 parts")
                                    {
                                        // Top, Middle and Bottom children fill var1, var2 and
                                        // var3.
                                        doitNormal1 = false;

                                        // créé Top playlist
                                        MediaItems m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "Top", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }
                                            m1 = creePlayListForNorvanix(v, m1.compteur, doitFidelite, "Top", 0, null);
                                            if (m1 != null)
                                            {
                                                specialCommand.var1 = m1.compteur;
                                            }
                                        }

                                        // créé Middle playlist
                                        m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "Middle", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }
                                            m1 = creePlayListForNorvanix(v, m1.compteur, doitFidelite, "Middle", 0, null);
                                            if (m1 != null)
                                            {
                                                specialCommand.var2 = m1.compteur;
                                            }
                                        }

                                        // créé Bottom playlist
                                        m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "Bottom", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }
                                            m1 = creePlayListForNorvanix(v, m1.compteur, doitFidelite, "Bottom", 0, null);
                                            if (m1 != null)
                                            {
                                                specialCommand.var3 = m1.compteur;
                                            }
                                        }
                                    }

                                    // Wall Landscape 1 2
                                    if (tvtParams.command2 == "Wall Landscape 1 2")
                                    {
                                        // Video wall with two side-by-side screens. The new level
                                        // takes the parent's masterMode, tvtcond and publishMode
                                        // and is saved at once, because this branch schedules it
                                        // itself. It then creates ALL, LEFT and RIGHT playlists
                                        // under gp, schedules the level, and adds LEFT and RIGHT
                                        // sublevels, each scheduled with the collected ids.
                                        doitNormal1 = false;
                                        doitSchedule = false;

                                        // Mise a jour des flags masterMode,tvtcond,publishMode originaux
                                        gparent.masterMode = masl.masterMode;
                                        gparent.tvtcond = masl.tvtcond;
                                        gparent.publishMode = masl.publishMode;
                                        gparent.faitArgument();
                                        // The name computed next must have at least 10 characters.
                                        // Substring(10) throws on a shorter name, and the catch
                                        // then ends the call with "error" while the items already
                                        // created stay. Example: "0123456789Shop\Rayon/A" becomes
                                        // "Shop_Rayon_A".
                                        v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gparent, v.tvtUser.Compteur);

                                        // On regarde le nom du destinataire de la videowall
                                        String videowallRecipientName = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, gparent.compteur);
                                        // On supprime les 10 premiers caractères
                                        videowallRecipientName = videowallRecipientName.Substring(10);
                                        // 2. On remplace les "\" par des _
                                        videowallRecipientName = videowallRecipientName.Replace("\\", "_");
                                        // 3. On remplace les "/" par des _
                                        videowallRecipientName = videowallRecipientName.Replace("/", "_");

                                        // créé ALL playlist
                                        MediaItems m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "ALL", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }

                                            // The ALL playlist is filled in mode 1 with a tag
                                            // ending in "_ALL", and its id goes to var1. command4
                                            // is rewritten before every call, because
                                            // specialCommand is shared and each call must see its
                                            // own tag.
                                            specialCommand.command4 = videowallRecipientName + "_ALL";
                                            m1 = creePlayListForNorvanix(v, m1.compteur, doitFidelite, "ALL", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                specialCommand.var1 = m1.compteur;
                                            }
                                        }

                                        // créé Left playlist
                                        m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "LEFT", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }

                                            // créé un fichier xml pour savoir si la videowall est servie par une sous-vitrine ou une sélecton de sous-vitrines
                                            specialCommand.command4 = videowallRecipientName + "_SEPARE";
                                            // LEFT and RIGHT both use the "_SEPARE" tag; their ids
                                            // go to var2 and var3.
                                            m1 = creePlayListForNorvanix(v, m1.compteur, doitFidelite, "LEFT", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                specialCommand.var2 = m1.compteur;
                                            }
                                        }

                                        // créé Right playlist
                                        m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "RIGHT", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }
                                            // RIGHT's id is the last one stored before scheduling,
                                            // so the level and both sublevels see all three ids.
                                            specialCommand.command4 = videowallRecipientName + "_SEPARE";
                                            m1 = creePlayListForNorvanix(v, m1.compteur, doitFidelite, "RIGHT", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                specialCommand.var3 = m1.compteur;
                                            }
                                        }

                                        // schedule du level
                                        creeSchedule2(v, gparent, false);

                                        // On créé le sous-niveau Left
                                        int masourceSub = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, gparent.compteur, "LEFT",
                                            masl.paramSL, masl.masterLevel);

                                        // on modifie les options
                                        if (masourceSub != 0)
                                        {
                                            // gparent has already been scheduled with the short
                                            // creeSchedule2 form, before any sublevel existed.
                                            // Each new sublevel, LEFT here, is reloaded, given the
                                            // parent's mode flags, saved, and then scheduled with
                                            // the shared specialCommand. A 0 id, or a reload that
                                            // does not return exactly one row, silently skips that
                                            // sublevel.
                                            List<ScheduleLevels> lsctest = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, masourceSub, 0, "");
                                            if ((lsctest != null) && (lsctest.Count == 1))
                                            {
                                                ScheduleLevels gp1 = lsctest[0];
                                                gp1.putArgument();
                                                gp1.masterMode = masl.masterMode;
                                                gp1.tvtcond = masl.tvtcond;
                                                gp1.publishMode = masl.publishMode;
                                                gp1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gp1, v.tvtUser.Compteur);
                                                // command4 switches to the "_GENERIQUE" tag for
                                                // sublevel schedules. var5 has not been assigned
                                                // anywhere in this method yet, so the first sublevel
                                                // is scheduled with var5 as the fresh object holds
                                                // it.
                                                specialCommand.command4 = videowallRecipientName + "_GENERIQUE";

                                                // Sublevels use the longer creeSchedule2 form with 4
                                                // and 0, the same arguments as the default schedule
                                                // at the end of the method.
                                                creeSchedule2(v, gp1, false, 4, 0, specialCommand);
                                            }
                                        }

                                        masourceSub = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, gparent.compteur, "RIGHT",
                                            masl.paramSL, masl.masterLevel);
                                        // on modifie les options
                                        if (masourceSub != 0)
                                        {
                                            // RIGHT repeats the LEFT steps. var5 = 1 is set just
                                            // before its schedule call, which is what tells the
                                            // two sublevels apart; swapping the two sublevel
                                            // blocks would swap their indexes.
                                            List<ScheduleLevels> lsctest = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, masourceSub, 0, "");
                                            if ((lsctest != null) && (lsctest.Count == 1))
                                            {
                                                ScheduleLevels gp1 = lsctest[0];
                                                gp1.putArgument();
                                                gp1.masterMode = masl.masterMode;
                                                gp1.tvtcond = masl.tvtcond;
                                                gp1.publishMode = masl.publishMode;
                                                gp1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gp1, v.tvtUser.Compteur);
                                                // var5 stays 1 after this call; nothing later in
                                                // this branch reads it.
                                                specialCommand.var5 = 1;
                                                specialCommand.command4 = videowallRecipientName + "_GENERIQUE";
                                                creeSchedule2(v, gp1, false, 4, 0, specialCommand);
                                            }
                                        }

                                    }

                                    // Wall Portrait 1 2
                                    if (tvtParams.command2 == "Wall Portrait 1 2")
                                    {
                                        // Same as "Wall Landscape 1 2" with two differences. Every
                                        // creePlayListForNorvanix call passes true for fidelity,
                                        // whatever var5 said. Each sublevel also gets a device
                                        // parameters file with screenOrientation 2, written before
                                        // it is scheduled.
                                        doitNormal1 = false;
                                        doitSchedule = false;

                                        // Mise a jour des flags masterMode,tvtcond,publishMode originaux
                                        gparent.masterMode = masl.masterMode;
                                        gparent.tvtcond = masl.tvtcond;
                                        gparent.publishMode = masl.publishMode;
                                        gparent.faitArgument();
                                        v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gparent, v.tvtUser.Compteur);

                                        // On regarde le nom du destinataire de la videowall
                                        String videowallRecipientName = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, gparent.compteur);
                                        // On supprime les 10 premiers caractères
                                        videowallRecipientName = videowallRecipientName.Substring(10);
                                        // 2. On remplace les "\" par des _
                                        videowallRecipientName = videowallRecipientName.Replace("\\", "_");
                                        // 3. On remplace les "/" par des _
                                        videowallRecipientName = videowallRecipientName.Replace("/", "_");

                                        // créé ALL playlist
                                        MediaItems m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "ALL", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }

                                            specialCommand.command4 = videowallRecipientName + "_ALL";
                                            // true is passed here instead of doitFidelite, so
                                            // portrait wall playlists are built with fidelity on
                                            // even when var5 is not 1.
                                            m1 = creePlayListForNorvanix(v, m1.compteur, true, "ALL", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                specialCommand.var1 = m1.compteur;
                                            }
                                        }

                                        // créé Left playlist
                                        m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "LEFT", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }

                                            // créé un fichier xml pour savoir si la videowall est servie par une sous-vitrine ou une sélecton de sous-vitrines
                                            specialCommand.command4 = videowallRecipientName + "_SEPARE";
                                            m1 = creePlayListForNorvanix(v, m1.compteur, true, "LEFT", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                specialCommand.var2 = m1.compteur;
                                            }
                                        }

                                        // créé Right playlist
                                        m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "RIGHT", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }
                                            specialCommand.command4 = videowallRecipientName + "_SEPARE";
                                            m1 = creePlayListForNorvanix(v, m1.compteur, true, "RIGHT", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                specialCommand.var3 = m1.compteur;
                                            }
                                        }

                                        // schedule du level
                                        creeSchedule2(v, gparent, false);

                                        // On créé le sous-niveau Left
                                        int masourceSub = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, gparent.compteur, "LEFT",
                                            masl.paramSL, masl.masterLevel);

                                        // on modifie les options
                                        if (masourceSub != 0)
                                        {
                                            List<ScheduleLevels> lsctest = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, masourceSub, 0, "");
                                            if ((lsctest != null) && (lsctest.Count == 1))
                                            {
                                                ScheduleLevels gp1 = lsctest[0];
                                                gp1.putArgument();
                                                gp1.masterMode = masl.masterMode;
                                                gp1.tvtcond = masl.tvtcond;
                                                gp1.publishMode = masl.publishMode;
                                                gp1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gp1, v.tvtUser.Compteur);

                                                TVTDeviceParameters tdp = null;

                                                    // The parameters file holds one entry for this
                                                    // sublevel with setParam true and screenOrientation
                                                    // 2. It is saved at
                                                    // prive\devicesParameters\<sublevel id>.xml before
                                                    // creeSchedule2 runs for the sublevel.
                                                    tdp = new TVTDeviceParameters();
                                                    tdp.levelID = gp1.compteur;
                                                    tdp.setParam = true;
                                                    tdp.androidParams = new TVTDeviceParametersForAndroid();
                                                    tdp.androidParams.screenOrientation = 2;

                                                    // The path is keyed by the sublevel's own id, so
                                                    // each sublevel has its own file and LEFT and RIGHT
                                                    // do not share one.
                                                    String tdppath1 = "prive\\devicesParameters\\" + gp1.compteur + ".xml";
                                                    TVTDevicesParameters tdps = new TVTDevicesParameters();
                                                    tdps.parameters.Add(tdp);
                                                    String sertdps = v.myTVTHelper.TVT.SerializeObject(tdps);
                                                    creeTousDirectory(tdppath1);
                                                    // creeTousDirectory is called with the same relative
                                                    // path just before saveFile, following the order
                                                    // used for every parameters file in this method.
                                                    v.myTVTHelper.saveFile(tdppath1, 0, sertdps, 1);

                                                specialCommand.command4 = videowallRecipientName + "_GENERIQUE";
                                                creeSchedule2(v, gp1, false, 4, 0, specialCommand);
                                            }
                                        }

                                        masourceSub = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, gparent.compteur, "RIGHT",
                                            masl.paramSL, masl.masterLevel);
                                        // on modifie les options
                                        if (masourceSub != 0)
                                        {
                                            // RIGHT gets the same flags and orientation file as
                                            // LEFT.
                                            List<ScheduleLevels> lsctest = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, masourceSub, 0, "");
                                            if ((lsctest != null) && (lsctest.Count == 1))
                                            {
                                                ScheduleLevels gp1 = lsctest[0];
                                                gp1.putArgument();
                                                gp1.masterMode = masl.masterMode;
                                                gp1.tvtcond = masl.tvtcond;
                                                gp1.publishMode = masl.publishMode;
                                                gp1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gp1, v.tvtUser.Compteur);

                                                TVTDeviceParameters tdp = null;

                                                tdp = new TVTDeviceParameters();
                                                tdp.levelID = gp1.compteur;
                                                tdp.setParam = true;
                                                tdp.androidParams = new TVTDeviceParametersForAndroid();
                                                tdp.androidParams.screenOrientation = 2;

                                                String tdppath1 = "prive\\devicesParameters\\" + gp1.compteur + ".xml";
                                                TVTDevicesParameters tdps = new TVTDevicesParameters();
                                                tdps.parameters.Add(tdp);
                                                String sertdps = v.myTVTHelper.TVT.SerializeObject(tdps);
                                                creeTousDirectory(tdppath1);
                                                v.myTVTHelper.saveFile(tdppath1, 0, sertdps, 1);
                                                // var5 = 1 marks the second sublevel, as in the
                                                // landscape wall.
                                                specialCommand.var5 = 1;
                                                specialCommand.command4 = videowallRecipientName + "_GENERIQUE";
                                                creeSchedule2(v, gp1, false, 4, 0, specialCommand);
                                            }
                                        }
                                    }

                                    // portrait2
                                    if (tvtParams.command2 == "Wall Portrait 2 1")
                                    {
                                        // Stacked portrait wall: TOP and BOTTOM replace LEFT and
                                        // RIGHT, fidelity is forced on in every playlist call, and
                                        // each sublevel gets the screenOrientation 2 file before
                                        // it is scheduled.
                                        doitNormal1 = false;
                                        doitSchedule = false;

                                        // Mise a jour des flags masterMode,tvtcond,publishMode originaux
                                        gparent.masterMode = masl.masterMode;
                                        gparent.tvtcond = masl.tvtcond;
                                        gparent.publishMode = masl.publishMode;
                                        gparent.faitArgument();
                                        v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gparent, v.tvtUser.Compteur);

                                        // On regarde le nom du destinataire de la videowall
                                        String videowallRecipientName = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, gparent.compteur);
                                        // On supprime les 10 premiers caractères
                                        videowallRecipientName = videowallRecipientName.Substring(10);
                                        // 2. On remplace les "\" par des _
                                        videowallRecipientName = videowallRecipientName.Replace("\\", "_");
                                        // 3. On remplace les "/" par des _
                                        videowallRecipientName = videowallRecipientName.Replace("/", "_");

                                        // créé ALL playlist
                                        MediaItems m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "ALL", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }

                                            specialCommand.command4 = videowallRecipientName + "_ALL";
                                            // ALL gets id slot var1 and tag "_ALL", with fidelity
                                            // forced to true as in the other portrait walls.
                                            m1 = creePlayListForNorvanix(v, m1.compteur, true, "ALL", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                specialCommand.var1 = m1.compteur;
                                            }
                                        }

                                        // créé Top playlist
                                        m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "TOP", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }

                                            // créé un fichier xml pour savoir si la videowall est servie par une sous-vitrine ou une sélecton de sous-vitrines
                                            specialCommand.command4 = videowallRecipientName + "_SEPARE";
                                            m1 = creePlayListForNorvanix(v, m1.compteur, true, "TOP", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                specialCommand.var2 = m1.compteur;
                                            }
                                        }

                                        // créé Bottom playlist
                                        m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "BOTTOM", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }
                                            specialCommand.command4 = videowallRecipientName + "_SEPARE";
                                            m1 = creePlayListForNorvanix(v, m1.compteur, true, "BOTTOM", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                specialCommand.var3 = m1.compteur;
                                            }
                                        }

                                        // schedule du level
                                        creeSchedule2(v, gparent, false);

                                        // On créé le sous-niveau Top
                                        int masourceSub = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, gparent.compteur, "TOP",
                                            masl.paramSL, masl.masterLevel);

                                        // on modifie les options
                                        if (masourceSub != 0)
                                        {
                                            // TOP is the first sublevel and is scheduled before
                                            // var5 is assigned; BOTTOM follows with var5 = 1.
                                            List<ScheduleLevels> lsctest = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, masourceSub, 0, "");
                                            if ((lsctest != null) && (lsctest.Count == 1))
                                            {
                                                ScheduleLevels gp1 = lsctest[0];
                                                gp1.putArgument();
                                                gp1.masterMode = masl.masterMode;
                                                gp1.tvtcond = masl.tvtcond;
                                                gp1.publishMode = masl.publishMode;
                                                gp1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gp1, v.tvtUser.Compteur);

                                                TVTDeviceParameters tdp = null;

                                                tdp = new TVTDeviceParameters();
                                                tdp.levelID = gp1.compteur;
                                                tdp.setParam = true;
                                                tdp.androidParams = new TVTDeviceParametersForAndroid();
                                                tdp.androidParams.screenOrientation = 2;

                                                String tdppath1 = "prive\\devicesParameters\\" + gp1.compteur + ".xml";
                                                TVTDevicesParameters tdps = new TVTDevicesParameters();
                                                tdps.parameters.Add(tdp);
                                                String sertdps = v.myTVTHelper.TVT.SerializeObject(tdps);
                                                creeTousDirectory(tdppath1);
                                                v.myTVTHelper.saveFile(tdppath1, 0, sertdps, 1);

                                                specialCommand.command4 = videowallRecipientName + "_GENERIQUE";
                                                creeSchedule2(v, gp1, false, 4, 0, specialCommand);
                                            }
                                        }

                                        masourceSub = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, gparent.compteur, "BOTTOM",
                                            masl.paramSL, masl.masterLevel);
                                        // on modifie les options
                                        if (masourceSub != 0)
                                        {
                                            List<ScheduleLevels> lsctest = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, masourceSub, 0, "");
                                            if ((lsctest != null) && (lsctest.Count == 1))
                                            {
                                                ScheduleLevels gp1 = lsctest[0];
                                                gp1.putArgument();
                                                gp1.masterMode = masl.masterMode;
                                                gp1.tvtcond = masl.tvtcond;
                                                gp1.publishMode = masl.publishMode;
                                                gp1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gp1, v.tvtUser.Compteur);

                                                TVTDeviceParameters tdp = null;

                                                tdp = new TVTDeviceParameters();
                                                tdp.levelID = gp1.compteur;
                                                tdp.setParam = true;
                                                tdp.androidParams = new TVTDeviceParametersForAndroid();
                                                tdp.androidParams.screenOrientation = 2;

                                                String tdppath1 = "prive\\devicesParameters\\" + gp1.compteur + ".xml";
                                                TVTDevicesParameters tdps = new TVTDevicesParameters();
                                                tdps.parameters.Add(tdp);
                                                String sertdps = v.myTVTHelper.TVT.SerializeObject(tdps);
                                                creeTousDirectory(tdppath1);
                                                v.myTVTHelper.saveFile(tdppath1, 0, sertdps, 1);
                                                // The index is set only after the orientation file
                                                // is saved and just before scheduling, so the file
                                                // does not depend on it.
                                                specialCommand.var5 = 1;
                                                specialCommand.command4 = videowallRecipientName + "_GENERIQUE";
                                                creeSchedule2(v, gp1, false, 4, 0, specialCommand);
                                            }
                                        }
                                    }

                                    // landscape2
                                    if (tvtParams.command2 == "Wall Landscape 2 1")
                                    {
                                        // Stacked landscape wall: like "Wall Landscape 1 2" but
                                        // with TOP and BOTTOM screens. Fidelity follows
                                        // doitFidelite, and no device parameters file is written
                                        // for the sublevels.
                                        doitNormal1 = false;
                                        doitSchedule = false;

                                        // Mise a jour des flags masterMode,tvtcond,publishMode originaux
                                        gparent.masterMode = masl.masterMode;
                                        gparent.tvtcond = masl.tvtcond;
                                        gparent.publishMode = masl.publishMode;
                                        gparent.faitArgument();
                                        v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gparent, v.tvtUser.Compteur);

                                        // On regarde le nom du destinataire de la videowall
                                        String videowallRecipientName = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, gparent.compteur);
                                        // On supprime les 10 premiers caractères
                                        videowallRecipientName = videowallRecipientName.Substring(10);
                                        // 2. On remplace les "\" par des _
                                        videowallRecipientName = videowallRecipientName.Replace("\\", "_");
                                        // 3. On remplace les "/" par des _
                                        videowallRecipientName = videowallRecipientName.Replace("/", "_");

                                        // créé ALL playlist
                                        MediaItems m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "ALL", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }

                                            specialCommand.command4 = videowallRecipientName + "_ALL";
                                            // ALL uses doitFidelite here, unlike the portrait
                                            // walls, which force true.
                                            m1 = creePlayListForNorvanix(v, m1.compteur, doitFidelite, "ALL", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                specialCommand.var1 = m1.compteur;
                                            }
                                        }

                                        // créé Top playlist
                                        m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "TOP", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }

                                            // créé un fichier xml pour savoir si la videowall est servie par une sous-vitrine ou une sélecton de sous-vitrines
                                            specialCommand.command4 = videowallRecipientName + "_SEPARE";
                                            m1 = creePlayListForNorvanix(v, m1.compteur, doitFidelite, "TOP", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                specialCommand.var2 = m1.compteur;
                                            }
                                        }

                                        // créé Bottom playlist
                                        m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "BOTTOM", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }
                                            specialCommand.command4 = videowallRecipientName + "_SEPARE";
                                            m1 = creePlayListForNorvanix(v, m1.compteur, doitFidelite, "BOTTOM", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                specialCommand.var3 = m1.compteur;
                                            }
                                        }

                                        // schedule du level
                                        creeSchedule2(v, gparent, false);

                                        // On créé le sous-niveau Top
                                        int masourceSub = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, gparent.compteur, "TOP",
                                            masl.paramSL, masl.masterLevel);

                                        // on modifie les options
                                        if (masourceSub != 0)
                                        {
                                            // TOP is scheduled before var5 is assigned and BOTTOM
                                            // with var5 = 1, the same order as its playlists.
                                            List<ScheduleLevels> lsctest = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, masourceSub, 0, "");
                                            if ((lsctest != null) && (lsctest.Count == 1))
                                            {
                                                ScheduleLevels gp1 = lsctest[0];
                                                gp1.putArgument();
                                                gp1.masterMode = masl.masterMode;
                                                gp1.tvtcond = masl.tvtcond;
                                                gp1.publishMode = masl.publishMode;
                                                gp1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gp1, v.tvtUser.Compteur);

                                                specialCommand.command4 = videowallRecipientName + "_GENERIQUE";
                                                creeSchedule2(v, gp1, false, 4, 0, specialCommand);
                                            }
                                        }

                                        masourceSub = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, gparent.compteur, "BOTTOM",
                                            masl.paramSL, masl.masterLevel);
                                        // on modifie les options
                                        if (masourceSub != 0)
                                        {
                                            List<ScheduleLevels> lsctest = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, masourceSub, 0, "");
                                            if ((lsctest != null) && (lsctest.Count == 1))
                                            {
                                                ScheduleLevels gp1 = lsctest[0];
                                                gp1.putArgument();
                                                gp1.masterMode = masl.masterMode;
                                                gp1.tvtcond = masl.tvtcond;
                                                gp1.publishMode = masl.publishMode;
                                                gp1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gp1, v.tvtUser.Compteur);

                                                // The second sublevel's index is set right before
                                                // its schedule call.
                                                specialCommand.var5 = 1;
                                                specialCommand.command4 = videowallRecipientName + "_GENERIQUE";
                                                creeSchedule2(v, gp1, false, 4, 0, specialCommand);
                                            }
                                        }
                                    }



                                        // landscape3
                                        if (tvtParams.command2 == "Wall Landscape 1 3")
                                    {
                                        // Three-screen landscape wall: ALL, LEFT, MIDDLE and RIGHT
                                        // playlists fill var1 to var4. Three sublevels follow in
                                        // LEFT, MIDDLE, RIGHT order, scheduled with var5
                                        // unassigned, then 1, then 2. No device parameters file is
                                        // written.
                                        doitNormal1 = false;
                                        doitSchedule = false;

                                        // Mise a jour des flags masterMode,tvtcond,publishMode originaux
                                        gparent.masterMode = masl.masterMode;
                                        gparent.tvtcond = masl.tvtcond;
                                        gparent.publishMode = masl.publishMode;
                                        gparent.faitArgument();
                                        v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gparent, v.tvtUser.Compteur);

                                        // On regarde le nom du destinataire de la videowall
                                        String videowallRecipientName = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, gparent.compteur);
                                        // On supprime les 10 premiers caractères
                                        videowallRecipientName = videowallRecipientName.Substring(10);
                                        // 2. On remplace les "\" par des _
                                        videowallRecipientName = videowallRecipientName.Replace("\\", "_");
                                        // 3. On remplace les "/" par des _
                                        videowallRecipientName = videowallRecipientName.Replace("/", "_");

                                        // créé ALL playlist
                                        MediaItems m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "ALL", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }

                                            specialCommand.command4 = videowallRecipientName + "_ALL";
                                            // Tagged "_ALL" and stored in var1, as in every wall.
                                            m1 = creePlayListForNorvanix(v, m1.compteur, doitFidelite, "ALL", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                specialCommand.var1 = m1.compteur;
                                            }
                                        }

                                        // créé Left playlist
                                        m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "LEFT", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }

                                            // créé un fichier xml pour savoir si la videowall est servie par une sous-vitrine ou une sélecton de sous-vitrines
                                            specialCommand.command4 = videowallRecipientName + "_SEPARE";
                                            m1 = creePlayListForNorvanix(v, m1.compteur, doitFidelite, "LEFT", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                specialCommand.var2 = m1.compteur;
                                            }
                                        }

                                        // créé Middle playlist
                                        m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "MIDDLE", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }
                                            specialCommand.command4 = videowallRecipientName + "_SEPARE";
                                            m1 = creePlayListForNorvanix(v, m1.compteur, doitFidelite, "MIDDLE", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                specialCommand.var3 = m1.compteur;
                                            }
                                        }

                                        m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "RIGHT", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }
                                            specialCommand.command4 = videowallRecipientName + "_SEPARE";
                                            m1 = creePlayListForNorvanix(v, m1.compteur, doitFidelite, "RIGHT", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                // The third screen needs var4, because var1 already
                                                // holds ALL.
                                                specialCommand.var4 = m1.compteur;
                                            }
                                        }


                                        // schedule du level
                                        creeSchedule2(v, gparent, false);

                                        // On créé le sous-niveau Left
                                        int masourceSub = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, gparent.compteur, "LEFT",
                                            masl.paramSL, masl.masterLevel);

                                        // on modifie les options
                                        if (masourceSub != 0)
                                        {
                                            // LEFT is created and scheduled first, before var5 is
                                            // assigned.
                                            List<ScheduleLevels> lsctest = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, masourceSub, 0, "");
                                            if ((lsctest != null) && (lsctest.Count == 1))
                                            {
                                                ScheduleLevels gp1 = lsctest[0];
                                                gp1.putArgument();
                                                gp1.masterMode = masl.masterMode;
                                                gp1.tvtcond = masl.tvtcond;
                                                gp1.publishMode = masl.publishMode;
                                                gp1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gp1, v.tvtUser.Compteur);
                                                specialCommand.command4 = videowallRecipientName + "_GENERIQUE";

                                                creeSchedule2(v, gp1, false, 4, 0, specialCommand);
                                            }
                                        }

                                        masourceSub = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, gparent.compteur, "MIDDLE",
                                            masl.paramSL, masl.masterLevel);
                                        // on modifie les options
                                        if (masourceSub != 0)
                                        {
                                            List<ScheduleLevels> lsctest = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, masourceSub, 0, "");
                                            if ((lsctest != null) && (lsctest.Count == 1))
                                            {
                                                ScheduleLevels gp1 = lsctest[0];
                                                gp1.putArgument();
                                                gp1.masterMode = masl.masterMode;
                                                gp1.tvtcond = masl.tvtcond;
                                                gp1.publishMode = masl.publishMode;
                                                gp1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gp1, v.tvtUser.Compteur);
                                                // MIDDLE gets var5 = 1 as the second sublevel
                                                // created.
                                                specialCommand.var5 = 1;
                                                specialCommand.command4 = videowallRecipientName + "_GENERIQUE";
                                                creeSchedule2(v, gp1, false, 4, 0, specialCommand);
                                            }
                                        }
                                        masourceSub = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, gparent.compteur, "RIGHT",
                                            masl.paramSL, masl.masterLevel);
                                        // on modifie les options
                                        if (masourceSub != 0)
                                        {
                                            List<ScheduleLevels> lsctest = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, masourceSub, 0, "");
                                            if ((lsctest != null) && (lsctest.Count == 1))
                                            {
                                                ScheduleLevels gp1 = lsctest[0];
                                                gp1.putArgument();
                                                gp1.masterMode = masl.masterMode;
                                                gp1.tvtcond = masl.tvtcond;
                                                gp1.publishMode = masl.publishMode;
                                                gp1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gp1, v.tvtUser.Compteur);

                                                // var5 = 2 marks the third sublevel. The values
                                                // follow creation order, not screen position.
                                                specialCommand.var5 = 2;
                                                specialCommand.command4 = videowallRecipientName + "_GENERIQUE";
                                                creeSchedule2(v, gp1, false, 4, 0, specialCommand);
                                            }
                                        }

                                    }

                                    // landscape3 1
                                    if (tvtParams.command2 == "Wall Landscape 3 1")
                                    {
                                        // Stacked three-screen landscape wall with TOP, MIDDLE and
                                        // BOTTOM playlists in var2, var3 and var4. The sublevels
                                        // are created in the order BOTTOM, TOP, MIDDLE, so BOTTOM
                                        // is scheduled before var5 is assigned, TOP with 1 and
                                        // MIDDLE with 2.
                                        doitNormal1 = false;
                                        doitSchedule = false;

                                        // Mise a jour des flags masterMode,tvtcond,publishMode originaux
                                        gparent.masterMode = masl.masterMode;
                                        gparent.tvtcond = masl.tvtcond;
                                        gparent.publishMode = masl.publishMode;
                                        gparent.faitArgument();
                                        v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gparent, v.tvtUser.Compteur);

                                        // On regarde le nom du destinataire de la videowall
                                        String videowallRecipientName = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, gparent.compteur);
                                        // On supprime les 10 premiers caractères
                                        videowallRecipientName = videowallRecipientName.Substring(10);
                                        // 2. On remplace les "\" par des _
                                        videowallRecipientName = videowallRecipientName.Replace("\\", "_");
                                        // 3. On remplace les "/" par des _
                                        videowallRecipientName = videowallRecipientName.Replace("/", "_");

                                        // créé ALL playlist
                                        MediaItems m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "ALL", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }

                                            specialCommand.command4 = videowallRecipientName + "_ALL";
                                            m1 = creePlayListForNorvanix(v, m1.compteur, doitFidelite, "ALL", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                specialCommand.var1 = m1.compteur;
                                            }
                                        }

                                        // créé Top playlist
                                        m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "TOP", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }

                                            // créé un fichier xml pour savoir si la videowall est servie par une sous-vitrine ou une sélecton de sous-vitrines
                                            specialCommand.command4 = videowallRecipientName + "_SEPARE";
                                            m1 = creePlayListForNorvanix(v, m1.compteur, doitFidelite, "TOP", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                specialCommand.var2 = m1.compteur;
                                            }
                                        }

                                        // créé Middle playlist
                                        m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "MIDDLE", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }
                                            specialCommand.command4 = videowallRecipientName + "_SEPARE";
                                            m1 = creePlayListForNorvanix(v, m1.compteur, doitFidelite, "MIDDLE", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                specialCommand.var3 = m1.compteur;
                                            }
                                        }

                                        m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "BOTTOM", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }
                                            specialCommand.command4 = videowallRecipientName + "_SEPARE";
                                            m1 = creePlayListForNorvanix(v, m1.compteur, doitFidelite, "BOTTOM", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                specialCommand.var4 = m1.compteur;
                                            }
                                        }


                                        // schedule du level
                                        creeSchedule2(v, gparent, false);

                                        // On créé le sous-niveau Bottom
                                        int masourceSub = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, gparent.compteur, "BOTTOM",
                                            masl.paramSL, masl.masterLevel);

                                        // on modifie les options
                                        if (masourceSub != 0)
                                        {
                                            // BOTTOM is created first here, unlike the playlist
                                            // order above, and so is scheduled before var5 is
                                            // assigned.
                                            List<ScheduleLevels> lsctest = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, masourceSub, 0, "");
                                            if ((lsctest != null) && (lsctest.Count == 1))
                                            {
                                                ScheduleLevels gp1 = lsctest[0];
                                                gp1.putArgument();
                                                gp1.masterMode = masl.masterMode;
                                                gp1.tvtcond = masl.tvtcond;
                                                gp1.publishMode = masl.publishMode;
                                                gp1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gp1, v.tvtUser.Compteur);
                                                specialCommand.command4 = videowallRecipientName + "_GENERIQUE";

                                                creeSchedule2(v, gp1, false, 4, 0, specialCommand);
                                            }
                                        }

                                        masourceSub = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, gparent.compteur, "TOP",
                                            masl.paramSL, masl.masterLevel);
                                        // on modifie les options
                                        if (masourceSub != 0)
                                        {
                                            List<ScheduleLevels> lsctest = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, masourceSub, 0, "");
                                            if ((lsctest != null) && (lsctest.Count == 1))
                                            {
                                                ScheduleLevels gp1 = lsctest[0];
                                                gp1.putArgument();
                                                gp1.masterMode = masl.masterMode;
                                                gp1.tvtcond = masl.tvtcond;
                                                gp1.publishMode = masl.publishMode;
                                                gp1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gp1, v.tvtUser.Compteur);
                                                // TOP comes second and takes var5 = 1.
                                                specialCommand.var5 = 1;
                                                specialCommand.command4 = videowallRecipientName + "_GENERIQUE";
                                                creeSchedule2(v, gp1, false, 4, 0, specialCommand);
                                            }
                                        }
                                        masourceSub = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, gparent.compteur, "MIDDLE",
                                            masl.paramSL, masl.masterLevel);
                                        // on modifie les options
                                        if (masourceSub != 0)
                                        {
                                            List<ScheduleLevels> lsctest = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, masourceSub, 0, "");
                                            if ((lsctest != null) && (lsctest.Count == 1))
                                            {
                                                ScheduleLevels gp1 = lsctest[0];
                                                gp1.putArgument();
                                                gp1.masterMode = masl.masterMode;
                                                gp1.tvtcond = masl.tvtcond;
                                                gp1.publishMode = masl.publishMode;
                                                gp1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gp1, v.tvtUser.Compteur);

                                                // MIDDLE comes last and takes var5 = 2.
                                                specialCommand.var5 = 2;
                                                specialCommand.command4 = videowallRecipientName + "_GENERIQUE";
                                                creeSchedule2(v, gp1, false, 4, 0, specialCommand);
                                            }
                                        }
                                    }

                                    // portrait3
                                    if (tvtParams.command2 == "Wall Portrait 1 3")
                                    {
                                        // Three-screen portrait wall: as "Wall Landscape 1 3" with
                                        // LEFT, MIDDLE and RIGHT, but fidelity is forced on and
                                        // each sublevel gets the screenOrientation 2 file before
                                        // scheduling.
                                        doitNormal1 = false;
                                        doitSchedule = false;

                                        // Mise a jour des flags masterMode,tvtcond,publishMode originaux
                                        gparent.masterMode = masl.masterMode;
                                        gparent.tvtcond = masl.tvtcond;
                                        gparent.publishMode = masl.publishMode;
                                        gparent.faitArgument();
                                        v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gparent, v.tvtUser.Compteur);

                                        // On regarde le nom du destinataire de la videowall
                                        String videowallRecipientName = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, gparent.compteur);
                                        // On supprime les 10 premiers caractères
                                        videowallRecipientName = videowallRecipientName.Substring(10);
                                        // 2. On remplace les "\" par des _
                                        videowallRecipientName = videowallRecipientName.Replace("\\", "_");
                                        // 3. On remplace les "/" par des _
                                        videowallRecipientName = videowallRecipientName.Replace("/", "_");

                                        // créé ALL playlist
                                        MediaItems m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "ALL", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }

                                            specialCommand.command4 = videowallRecipientName + "_ALL";
                                            // Fidelity is forced here as in every portrait wall.
                                            m1 = creePlayListForNorvanix(v, m1.compteur, true, "ALL", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                specialCommand.var1 = m1.compteur;
                                            }
                                        }

                                        // créé Left playlist
                                        m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "LEFT", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }

                                            // créé un fichier xml pour savoir si la videowall est servie par une sous-vitrine ou une sélecton de sous-vitrines
                                            specialCommand.command4 = videowallRecipientName + "_SEPARE";
                                            m1 = creePlayListForNorvanix(v, m1.compteur, true, "LEFT", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                specialCommand.var2 = m1.compteur;
                                            }
                                        }

                                        // créé Middle playlist
                                        m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "MIDDLE", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }
                                            specialCommand.command4 = videowallRecipientName + "_SEPARE";
                                            m1 = creePlayListForNorvanix(v, m1.compteur, true, "MIDDLE", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                specialCommand.var3 = m1.compteur;
                                            }
                                        }

                                        m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "RIGHT", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }
                                            specialCommand.command4 = videowallRecipientName + "_SEPARE";
                                            m1 = creePlayListForNorvanix(v, m1.compteur, true, "RIGHT", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                specialCommand.var4 = m1.compteur;
                                            }
                                        }


                                        // schedule du level
                                        creeSchedule2(v, gparent, false);

                                        // On créé le sous-niveau Left
                                        int masourceSub = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, gparent.compteur, "LEFT",
                                            masl.paramSL, masl.masterLevel);

                                        // on modifie les options
                                        if (masourceSub != 0)
                                        {
                                            // LEFT's parameters file and schedule come first,
                                            // before var5 is assigned.
                                            List<ScheduleLevels> lsctest = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, masourceSub, 0, "");
                                            if ((lsctest != null) && (lsctest.Count == 1))
                                            {
                                                ScheduleLevels gp1 = lsctest[0];
                                                gp1.putArgument();
                                                gp1.masterMode = masl.masterMode;
                                                gp1.tvtcond = masl.tvtcond;
                                                gp1.publishMode = masl.publishMode;
                                                gp1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gp1, v.tvtUser.Compteur);

                                                TVTDeviceParameters tdp = null;

                                                tdp = new TVTDeviceParameters();
                                                tdp.levelID = gp1.compteur;
                                                tdp.setParam = true;
                                                tdp.androidParams = new TVTDeviceParametersForAndroid();
                                                tdp.androidParams.screenOrientation = 2;

                                                String tdppath1 = "prive\\devicesParameters\\" + gp1.compteur + ".xml";
                                                TVTDevicesParameters tdps = new TVTDevicesParameters();
                                                tdps.parameters.Add(tdp);
                                                String sertdps = v.myTVTHelper.TVT.SerializeObject(tdps);
                                                creeTousDirectory(tdppath1);
                                                v.myTVTHelper.saveFile(tdppath1, 0, sertdps, 1);

                                                specialCommand.command4 = videowallRecipientName + "_GENERIQUE";
                                                creeSchedule2(v, gp1, false, 4, 0, specialCommand);
                                            }
                                        }

                                        masourceSub = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, gparent.compteur, "MIDDLE",
                                            masl.paramSL, masl.masterLevel);
                                        // on modifie les options
                                        if (masourceSub != 0)
                                        {
                                            List<ScheduleLevels> lsctest = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, masourceSub, 0, "");
                                            if ((lsctest != null) && (lsctest.Count == 1))
                                            {
                                                ScheduleLevels gp1 = lsctest[0];
                                                gp1.putArgument();
                                                gp1.masterMode = masl.masterMode;
                                                gp1.tvtcond = masl.tvtcond;
                                                gp1.publishMode = masl.publishMode;
                                                gp1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gp1, v.tvtUser.Compteur);

                                                TVTDeviceParameters tdp = null;

                                                tdp = new TVTDeviceParameters();
                                                tdp.levelID = gp1.compteur;
                                                tdp.setParam = true;
                                                tdp.androidParams = new TVTDeviceParametersForAndroid();
                                                tdp.androidParams.screenOrientation = 2;

                                                String tdppath1 = "prive\\devicesParameters\\" + gp1.compteur + ".xml";
                                                TVTDevicesParameters tdps = new TVTDevicesParameters();
                                                tdps.parameters.Add(tdp);
                                                String sertdps = v.myTVTHelper.TVT.SerializeObject(tdps);
                                                creeTousDirectory(tdppath1);
                                                v.myTVTHelper.saveFile(tdppath1, 0, sertdps, 1);
                                                // MIDDLE is second: orientation file first, then
                                                // var5 = 1, then the schedule.
                                                specialCommand.var5 = 1;
                                                specialCommand.command4 = videowallRecipientName + "_GENERIQUE";
                                                creeSchedule2(v, gp1, false, 4, 0, specialCommand);
                                            }
                                        }

                                        masourceSub = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, gparent.compteur, "RIGHT",
                                            masl.paramSL, masl.masterLevel);
                                        // on modifie les options
                                        if (masourceSub != 0)
                                        {
                                            List<ScheduleLevels> lsctest = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, masourceSub, 0, "");
                                            if ((lsctest != null) && (lsctest.Count == 1))
                                            {
                                                ScheduleLevels gp1 = lsctest[0];
                                                gp1.putArgument();
                                                gp1.masterMode = masl.masterMode;
                                                gp1.tvtcond = masl.tvtcond;
                                                gp1.publishMode = masl.publishMode;
                                                gp1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gp1, v.tvtUser.Compteur);

                                                TVTDeviceParameters tdp = null;

                                                tdp = new TVTDeviceParameters();
                                                tdp.levelID = gp1.compteur;
                                                tdp.setParam = true;
                                                tdp.androidParams = new TVTDeviceParametersForAndroid();
                                                tdp.androidParams.screenOrientation = 2;

                                                String tdppath1 = "prive\\devicesParameters\\" + gp1.compteur + ".xml";
                                                TVTDevicesParameters tdps = new TVTDevicesParameters();
                                                tdps.parameters.Add(tdp);
                                                String sertdps = v.myTVTHelper.TVT.SerializeObject(tdps);
                                                creeTousDirectory(tdppath1);
                                                v.myTVTHelper.saveFile(tdppath1, 0, sertdps, 1);
                                                // RIGHT is third and takes var5 = 2.
                                                specialCommand.var5 = 2;
                                                specialCommand.command4 = videowallRecipientName + "_GENERIQUE";
                                                creeSchedule2(v, gp1, false, 4, 0, specialCommand);
                                            }
                                        }

                                    }

                                    // portrait3
                                    if (tvtParams.command2 == "Wall Portrait 3 1")
                                    {
                                        // Stacked three-screen portrait wall: as "Wall Landscape 3
                                        // 1", with the same BOTTOM, TOP, MIDDLE sublevel order and
                                        // the same var5 indexes, plus forced fidelity and a
                                        // screenOrientation 2 file for each sublevel.
                                        doitNormal1 = false;
                                        doitSchedule = false;

                                        // Mise a jour des flags masterMode,tvtcond,publishMode originaux
                                        gparent.masterMode = masl.masterMode;
                                        gparent.tvtcond = masl.tvtcond;
                                        gparent.publishMode = masl.publishMode;
                                        gparent.faitArgument();
                                        v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gparent, v.tvtUser.Compteur);

                                        // On regarde le nom du destinataire de la videowall
                                        String videowallRecipientName = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, gparent.compteur);
                                        // On supprime les 10 premiers caractères
                                        videowallRecipientName = videowallRecipientName.Substring(10);
                                        // 2. On remplace les "\" par des _
                                        videowallRecipientName = videowallRecipientName.Replace("\\", "_");
                                        // 3. On remplace les "/" par des _
                                        videowallRecipientName = videowallRecipientName.Replace("/", "_");

                                        // créé ALL playlist
                                        MediaItems m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "ALL", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }

                                            specialCommand.command4 = videowallRecipientName + "_ALL";
                                            m1 = creePlayListForNorvanix(v, m1.compteur, true, "ALL", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                specialCommand.var1 = m1.compteur;
                                            }
                                        }

                                        // créé Top playlist
                                        m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "TOP", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }

                                            // créé un fichier xml pour savoir si la videowall est servie par une sous-vitrine ou une sélecton de sous-vitrines
                                            specialCommand.command4 = videowallRecipientName + "_SEPARE";
                                            m1 = creePlayListForNorvanix(v, m1.compteur, true, "TOP", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                specialCommand.var2 = m1.compteur;
                                            }
                                        }

                                        // créé Middle playlist
                                        m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "MIDDLE", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }
                                            specialCommand.command4 = videowallRecipientName + "_SEPARE";
                                            m1 = creePlayListForNorvanix(v, m1.compteur, true, "MIDDLE", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                specialCommand.var3 = m1.compteur;
                                            }
                                        }

                                        m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "BOTTOM", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }
                                            specialCommand.command4 = videowallRecipientName + "_SEPARE";
                                            m1 = creePlayListForNorvanix(v, m1.compteur, true, "BOTTOM", 1, specialCommand);
                                            if (m1 != null)
                                            {
                                                specialCommand.var4 = m1.compteur;
                                            }
                                        }


                                        // schedule du level
                                        creeSchedule2(v, gparent, false);

                                        // On créé le sous-niveau Bottom
                                        int masourceSub = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, gparent.compteur, "BOTTOM",
                                            masl.paramSL, masl.masterLevel);

                                        // on modifie les options
                                        if (masourceSub != 0)
                                        {
                                            // BOTTOM is created first, so it is scheduled before
                                            // var5 is assigned, while TOP and MIDDLE get 1 and 2.
                                            List<ScheduleLevels> lsctest = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, masourceSub, 0, "");
                                            if ((lsctest != null) && (lsctest.Count == 1))
                                            {
                                                ScheduleLevels gp1 = lsctest[0];
                                                gp1.putArgument();
                                                gp1.masterMode = masl.masterMode;
                                                gp1.tvtcond = masl.tvtcond;
                                                gp1.publishMode = masl.publishMode;
                                                gp1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gp1, v.tvtUser.Compteur);

                                                TVTDeviceParameters tdp = null;

                                                tdp = new TVTDeviceParameters();
                                                tdp.levelID = gp1.compteur;
                                                tdp.setParam = true;
                                                tdp.androidParams = new TVTDeviceParametersForAndroid();
                                                tdp.androidParams.screenOrientation = 2;

                                                String tdppath1 = "prive\\devicesParameters\\" + gp1.compteur + ".xml";
                                                TVTDevicesParameters tdps = new TVTDevicesParameters();
                                                tdps.parameters.Add(tdp);
                                                String sertdps = v.myTVTHelper.TVT.SerializeObject(tdps);
                                                creeTousDirectory(tdppath1);
                                                v.myTVTHelper.saveFile(tdppath1, 0, sertdps, 1);

                                                specialCommand.command4 = videowallRecipientName + "_GENERIQUE";
                                                creeSchedule2(v, gp1, false, 4, 0, specialCommand);
                                            }
                                        }

                                        masourceSub = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, gparent.compteur, "TOP",
                                            masl.paramSL, masl.masterLevel);
                                        // on modifie les options
                                        if (masourceSub != 0)
                                        {
                                            List<ScheduleLevels> lsctest = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, masourceSub, 0, "");
                                            if ((lsctest != null) && (lsctest.Count == 1))
                                            {
                                                ScheduleLevels gp1 = lsctest[0];
                                                gp1.putArgument();
                                                gp1.masterMode = masl.masterMode;
                                                gp1.tvtcond = masl.tvtcond;
                                                gp1.publishMode = masl.publishMode;
                                                gp1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gp1, v.tvtUser.Compteur);

                                                TVTDeviceParameters tdp = null;

                                                tdp = new TVTDeviceParameters();
                                                tdp.levelID = gp1.compteur;
                                                tdp.setParam = true;
                                                tdp.androidParams = new TVTDeviceParametersForAndroid();
                                                tdp.androidParams.screenOrientation = 2;

                                                String tdppath1 = "prive\\devicesParameters\\" + gp1.compteur + ".xml";
                                                TVTDevicesParameters tdps = new TVTDevicesParameters();
                                                tdps.parameters.Add(tdp);
                                                String sertdps = v.myTVTHelper.TVT.SerializeObject(tdps);
                                                creeTousDirectory(tdppath1);
                                                v.myTVTHelper.saveFile(tdppath1, 0, sertdps, 1);
                                                // TOP, the second sublevel created, takes var5 = 1.
                                                specialCommand.var5 = 1;
                                                specialCommand.command4 = videowallRecipientName + "_GENERIQUE";
                                                creeSchedule2(v, gp1, false, 4, 0, specialCommand);
                                            }
                                        }
                                        masourceSub = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, gparent.compteur, "MIDDLE",
                                            masl.paramSL, masl.masterLevel);
                                        // on modifie les options
                                        if (masourceSub != 0)
                                        {
                                            List<ScheduleLevels> lsctest = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, masourceSub, 0, "");
                                            if ((lsctest != null) && (lsctest.Count == 1))
                                            {
                                                ScheduleLevels gp1 = lsctest[0];
                                                gp1.putArgument();
                                                gp1.masterMode = masl.masterMode;
                                                gp1.tvtcond = masl.tvtcond;
                                                gp1.publishMode = masl.publishMode;
                                                gp1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gp1, v.tvtUser.Compteur);

                                                TVTDeviceParameters tdp = null;

                                                tdp = new TVTDeviceParameters();
                                                tdp.levelID = gp1.compteur;
                                                tdp.setParam = true;
                                                tdp.androidParams = new TVTDeviceParametersForAndroid();
                                                tdp.androidParams.screenOrientation = 2;

                                                String tdppath1 = "prive\\devicesParameters\\" + gp1.compteur + ".xml";
                                                TVTDevicesParameters tdps = new TVTDevicesParameters();
                                                tdps.parameters.Add(tdp);
                                                String sertdps = v.myTVTHelper.TVT.SerializeObject(tdps);
                                                creeTousDirectory(tdppath1);
                                                v.myTVTHelper.saveFile(tdppath1, 0, sertdps, 1);
                                                // MIDDLE, the last sublevel created, takes var5 = 2.
                                                specialCommand.var5 = 2;
                                                specialCommand.command4 = videowallRecipientName + "_GENERIQUE";
                                                creeSchedule2(v, gp1, false, 4, 0, specialCommand);
                                            }
                                        }
                                    }

                                    // Chiffres Magasin
                                    if (tvtParams.command2 == "Chiffres Magasin")
                                    {
                                        // Copies a template folder into gp, points command3 at its
                                        // Chiffres.xml and adds one "Playlist" child. doitSchedule
                                        // stays on, so the default schedule runs at the end, along
                                        // with a parameters file that carries command3.
                                        doitNormal1 = false;
                                        AjouteDebug("createNORVANIXScheduleLevel Chiffres Magasin: p1");

                                        // on recup le media gabarit
                                        int gabaritMediaId = 435460;
                                        // pasteDirectoryTVT copies the fixed template under gp
                                        // with the name "Chiffres_Magasin", the exact name
                                        // searched for next.
                                        pasteDirectoryTVT(gp.compteur, gabaritMediaId, 5, "Chiffres_Magasin", true);

                                        // gp's children are listed after the paste so the copy can
                                        // be found by name; the first exact match wins.
                                        List<MediaItems> lmc = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, gp.compteur, null, "", false, "", false);
                                        if ((lmc != null) && (lmc.Count > 0))
                                        {
                                            for (int j = 0; j < lmc.Count; j++)
                                            {
                                                if (lmc[j].name == "Chiffres_Magasin")
                                                {
                                                    // Builds a cloud address from the copy's full name.
                                                    // Example: "Shop\Rayon A\Chiffres_Magasin\" is
                                                    // trimmed to "Shop\Rayon A\Chiffres_Magasin" and
                                                    // gives
                                                    // "TVTCloud:/Medias/misc/databases/Shop/Rayon%20A/Chiffres_Magasin/Chiffres.xml".
                                                    // A null full name would throw here and end the call
                                                    // with "error".
                                                    String dirname = getFullMediaItemName1(v, lmc[j].compteur, "");
                                                    // Only trailing backslashes are removed, so the file
                                                    // name is joined with exactly one separator.
                                                    dirname = dirname.TrimEnd('\\');
                                                    
                                                    // Only backslashes and spaces are rewritten; any
                                                    // other character goes into the address unchanged.
                                                    specialCommand.command3 = "TVTCloud:/Medias/misc/databases/" + dirname + "/Chiffres.xml";
                                                    specialCommand.command3 = specialCommand.command3.Replace("\\", "/");
                                                    specialCommand.command3 = specialCommand.command3.Replace(" ", "%20");  
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // If gp has no children, or the copy is not found by
                                            // name, command3 is never assigned in this method, and
                                            // that value is what the parameters file and the
                                            // schedule receive.
                                            AjouteDebug("createNORVANIXScheduleLevel Chiffres Magasin: no mil4");
                                        }

                                        // A single playlist child named "Playlist" is created
                                        // under gp.
                                        MediaItems m1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(gp.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", "Playlist", 0, 0, v.tvtUser.email);
                                        if (m1 != null)
                                        {
                                            // var8 is overwritten with this child's id, replacing
                                            // gp's id stored earlier.
                                            tvtParams.var8 = m1.compteur;

                                            m1.putArgument();
                                            if ((m1.var1 & 32768) != 32768)
                                            {
                                                m1.var1 += 32768;
                                                m1.faitArgument();
                                                v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(m1, v.tvtUser.Compteur);
                                            }
                                            // var7 and specialCommand.var1 take the id of the item
                                            // returned by creePlayListForNorvanix.
                                            m1 = creePlayListForNorvanix(v, m1.compteur, doitFidelite, "Playlist", 0, null);
                                            if (m1 != null)
                                            {
                                                specialCommand.var1 = m1.compteur;
                                                tvtParams.var7 = m1.compteur;
                                            }
                                        }
                                    }

                                    // Roulette
                                    if (tvtParams.command2 == "Roulette")
                                    {
                                        // Copies two templates into gp, points command3 at the
                                        // configuration's Roulette.xml, and writes the new level's
                                        // id into the configuration's Parametres.xml on disk.
                                        // doitSchedule stays on, but a parameters file is written
                                        // only if fidelity is set.
                                        doitNormal1 = false;
                                        AjouteDebug("createNORVANIXScheduleLevel Roulette: p1");

                                        // on recup le media gabarit configuration roulette
                                        int gabaritMediaId = 457769;
                                        // Both pastes run before gp's children are listed; only
                                        // "Configuration_Roulette" is looked for afterwards.
                                        pasteDirectoryTVT(gp.compteur, gabaritMediaId, 5, "Configuration_Roulette", true);

                                        // on recup le media gabarit tableau des gains
                                        gabaritMediaId = 457771;
                                        // The second template is pasted under its own name, and
                                        // this method does not touch it again.
                                        pasteDirectoryTVT(gp.compteur, gabaritMediaId, 5, "Tableau_des_gains", true);


                                        // Listed after both pastes, so the configuration copy is
                                        // present when the loop runs.
                                        List<MediaItems> lmc = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, gp.compteur, null, "", false, "", false);
                                        if ((lmc != null) && (lmc.Count > 0))
                                        {
                                            for (int j = 0; j < lmc.Count; j++)
                                            {
                                                if (lmc[j].name == "Configuration_Roulette")
                                                {
                                                    // Same full-name and trim steps as Chiffres Magasin,
                                                    // giving the folder's path relative to the database
                                                    // root.
                                                    String dirname = getFullMediaItemName1(v, lmc[j].compteur, "");
                                                    dirname = dirname.TrimEnd('\\');

                                                    // The cloud address ends in Roulette.xml, with
                                                    // backslashes and spaces rewritten as for Chiffres
                                                    // Magasin.
                                                    specialCommand.command3 = "TVTCloud:/Medias/misc/databases/" + dirname + "/Roulette.xml";
                                                    specialCommand.command3 = specialCommand.command3.Replace("\\", "/");
                                                    specialCommand.command3 = specialCommand.command3.Replace(" ", "%20");

                                                    // The on-disk path is built from mediasDir and the
                                                    // same folder name; the cloud address and the file
                                                    // path point at different files in that folder.
                                                    String roulettepath = mediasDir + "\\misc\\Databases\\" + dirname + "\\Parametres.xml";
                                                    // A missing file is only logged. The call continues
                                                    // and the level is still scheduled.
                                                    if (!System.IO.File.Exists(roulettepath))
                                                    {
                                                        AjouteDebug("createNORVANIXScheduleLevel Roulette cannot load " + roulettepath);
                                                    }
                                                    else
                                                    {
                                                        // loadMyXML returns the loaded object, which
                                                        // replaces the empty one created on the line above.
                                                        QuaviZo.sources.myXML myxml = new QuaviZo.sources.myXML();
                                                        myxml = myxml.loadMyXML(roulettepath);
                                                        // At least 7 fields are required, because index 6 is
                                                        // written next. An empty records list in that field
                                                        // would throw and end the call with "error".
                                                        if ((myxml == null) || (myxml.fields == null) || (myxml.fields.Count < 7))
                                                        {
                                                            AjouteDebug("createNORVANIXScheduleLevel Roulette cannot load resSous");
                                                        }
                                                        else
                                                        {
                                                            // The first record of field index 6 gets gparent's
                                                            // id as text, so the configuration names the new
                                                            // level.
                                                            myxml.fields[6].records[0].val = gparent.compteur.ToString();

                                                            // Written back to the same path with both flags
                                                            // false.
                                                            myxml.saveMyXML(roulettepath, false, false);
                                                        }
                                                    }

                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            AjouteDebug("createNORVANIXScheduleLevel Roulette: no mil4");
                                        }
                                    }
                                }

                                // Default playlist: kinds that did not build their own children
                                // fill gp itself under the level's name. The resulting id goes to
                                // specialCommand.var1 and var7.
                                if (doitNormal1)
                                {
                                    AjouteDebug("createNORVANIXScheduleLevel doitNormal=true");
                                    // gplId is gp's id, so the content goes into the item created
                                    // under founddir and not into a new child.
                                    MediaItems m1 = creePlayListForNorvanix(v, gplId, doitFidelite, tvtParams.command1, 0, null);
                                    if (m1 != null)
                                    {
                                        AjouteDebug("createNORVANIXScheduleLevel gp.var1=" + m1.compteur);
                                        specialCommand.var1 = m1.compteur;
                                        tvtParams.var7 = m1.compteur;
                                    }
                                }

                                // Default schedule for every kind except the video walls. The
                                // parent's mode flags are copied into gparent, a parameters file
                                // is written when needed, and then gparent is saved and scheduled.
                                if (doitSchedule)
                                {
                                    // Mise a jour des flags masterMode,tvtcond,publishMode originaux
                                    gparent.masterMode = masl.masterMode;
                                    // These assignments come before faitArgument below, so they
                                    // are part of the save.
                                    gparent.tvtcond = masl.tvtcond;
                                    gparent.publishMode = masl.publishMode;

                                    // A parameters file for the new level is written only for
                                    // fidelity or Chiffres Magasin. Fidelity adds setParam with
                                    // screenOrientation 2. Chiffres Magasin sets only slot 1, with
                                    // setVar1 = 2 and var1 = the command3 address, and clears
                                    // slots 0 and 2 to 9. With both, a single entry carries both
                                    // settings.
                                    if ((doitFidelite) || (tvtParams.command2 == "Chiffres Magasin"))
                                    {
                                        TVTDeviceParameters tdp = null;
                                        tdp = new TVTDeviceParameters();
                                        tdp.levelID = gparent.compteur; 
                                        // Only fidelity sets the orientation; Chiffres Magasin
                                        // alone leaves setParam and androidParams as the new
                                        // object has them.
                                        if (doitFidelite)
                                        {
                                            tdp.setParam = true;
                                            tdp.androidParams = new TVTDeviceParametersForAndroid();
                                            tdp.androidParams.screenOrientation = 2;
                                        }

                                        // The other slots are written as 0 with empty text, so
                                        // only slot 1 carries a value.
                                        if (tvtParams.command2 == "Chiffres Magasin")
                                        {
                                            tdp.setVar0 = 0;
                                            tdp.var0 = "";
                                            tdp.setVar1 = 2;
                                            tdp.var1 = specialCommand.command3;
                                            tdp.setVar2 = 0;
                                            tdp.var2 = "";
                                            tdp.setVar3 = 0;
                                            tdp.var3 = "";
                                            tdp.setVar4 = 0;
                                            tdp.var4 = "";
                                            tdp.setVar5 = 0;
                                            tdp.var5 = "";
                                            tdp.setVar6 = 0;
                                            tdp.var6 = "";
                                            tdp.setVar7 = 0;
                                            tdp.var7 = "";
                                            tdp.setVar8 = 0;
                                            tdp.var8 = "";
                                            tdp.setVar9 = 0;
                                            tdp.var9 = "";
                                        }

                                        // Same path scheme as the wall sublevels:
                                        // prive\devicesParameters\<new level id>.xml, holding one
                                        // entry.
                                        String tdppath = "prive\\devicesParameters\\" + gparent.compteur + ".xml";
                                        TVTDevicesParameters tdps = new TVTDevicesParameters();
                                        tdps.parameters.Add(tdp);
                                        String sertdps = v.myTVTHelper.TVT.SerializeObject(tdps);
                                        creeTousDirectory(tdppath);
                                        v.myTVTHelper.saveFile(tdppath, 0, sertdps, 1);
                                    }

                                    // Saved after the flags and the optional file, and before
                                    // creeSchedule2, so the schedule is built for the updated
                                    // level.
                                    gparent.faitArgument();
                                    v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(gparent, v.tvtUser.Compteur);

                                    AjouteDebug("createNORVANIXScheduleLevel A3");
                                    // specialCommand carries the child ids, the kind in command2
                                    // and any address in command3 into the schedule.
                                    creeSchedule2(v, gparent, false, 4, 0, specialCommand);
                                }
                            }

                        }
                    }
                }
                // var2 held the optional input folder id. It is reset so it can report the mini
                // item's gp.level below, or 0 when no mini item is made.
                tvtParams.var2 = 0;

                // var4 == 1 asks for a second media item with the same name, created as type 1 and
                // placed by the same folder search under a different head.
                if ((tvtParams.var4 == 1))
                {
                    // mini identique au parent
                    headm = 55459; // bureaum identique au parent
                    // Alternate head chosen by the same marker test as the playlist head and the
                    // root.
                    if (fullMediaName.Contains("norvanix-danemark"))
                        headm = 422989;
                    // A missing head skips the mini item quietly; var2 stays 0 and the call still
                    // ends with "OK".
                    MediaItems head2 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, headm);
                    if ((head2 != null) && (namel.Count > 0))
                    {
                        AjouteDebug("createNORVANIXScheduleLevel trouve head media");
                        MediaItems founddir = null;

                        // A var3 above 1 names the target folder directly. var3 is read here,
                        // before it is overwritten at the end.
                        if (tvtParams.var3 > 1)
                        {
                            founddir = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, tvtParams.var3);
                        }
                        else
                        { 
                            // Top-level match against the head's direct folders, as in the
                            // playlist search; the first match wins.
                            List<MediaItems> gpls = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, headm, null, "", false, "", false);
                            if ((gpls != null) && (gpls.Count > 0))
                            {
                                for (int i = 0; i < gpls.Count; i++)
                                {
                                    if (gpls[i].dirType == 1)
                                    {
                                        if (norvanixChercheSiNomCorrespond(namel[namel.Count-1], gpls[i].name, gpls[i].title))
                                        {
                                            founddir = gpls[i];
                                            break;
                                        }
                                    }
                                }
                            }

                            // The descent below follows the playlist search: exact comparison
                            // after normalisation, stopping at the first name without a matching
                            // child.
                            if (founddir != null)
                            {
                                AjouteDebug("createNORVANIXScheduleLevel mim trouve2 " + founddir.name);
                                
                                int nextlevel = founddir.compteur;
                                string subname = founddir.name.ToLower();

                                bool found = false;
                                int i2 = 0;
                                // With more than one name, founddir is cleared and then holds the
                                // deepest matched folder, or null if the first step fails.
                                if (namel.Count > 1)
                                {
                                    founddir = null;
                                    i2 = namel.Count - 2;
                                    for (; i2 >= 0; i2--)
                                    {
                                        found = false;
                                        List<MediaItems> gpls1 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, nextlevel, null, "", false, "", false);
                                        if ((gpls1 != null) && (gpls1.Count > 0))
                                        {
                                            subname = namel[i2].ToLower();
                                            subname = subname.Replace('_', ' ');

                                            AjouteDebug("createNORVANIXScheduleLevel sub2=" + subname + " count=" + gpls1.Count);

                                            for (int j = 0; j < gpls1.Count; j++)
                                            {
                                                if (gpls1[j].dirType == 1)
                                                {
                                                    AjouteDebug("createNORVANIXScheduleLevel sub compare2=" + gpls1[j].name.ToLower());

                                                    string comp = gpls1[j].name.ToLower();
                                                    comp = comp.Replace('_', ' ');
                                                    if (comp == subname)
                                                    {
                                                        found = true;
                                                        nextlevel = gpls1[j].compteur;
                                                        subname = gpls1[j].name.ToLower();
                                                        founddir = gpls1[j];
                                                        AjouteDebug("createNORVANIXScheduleLevel trouvé2");
                                                        break;
                                                    }
                                                }
                                            }

                                            // Stopping keeps the deepest folder found so far as
                                            // the target.
                                            if (found == false)
                                                break;
                                        }
                                    }
                                }
                                else
                                {
                                    // With a single name, the top folder itself is the target.
                                    AjouteDebug("createNORVANIXScheduleLevel racine1");
                                    found = true;
                                    i2 = -1;
                                }

                                AjouteDebug("createNORVANIXScheduleLevel i2=" + i2 + " found=" + found + " name=" + subname);
                            }
                        }

                        // The mini item goes into whichever folder came from var3, the top match
                        // or the descent.
                        if (founddir != null)
                        {
                            AjouteDebug("createNORVANIXScheduleLevel found media level " + founddir.name);
                            // Created as type 1 rather than 5, under the found folder, with the
                            // trimmed name.
                            MediaItems gp = v.myTVTHelper.TVT.tvtEVW.createMediaItems(founddir.compteur, 1, 1, v.myTVTHelper.TVT.myCompanyID, "", tvtParams.command1, 0, 0,
                                               v.tvtUser.email);
                            if (gp != null)
                            {
                                // var2 reports the mini item's gp.level. A null result leaves var2
                                // at 0.
                                tvtParams.var2 = gp.level;
                            }
                        }
                    }

                }

                // var3 returns var6, the playlist item's level set earlier. If no playlist item
                // was made, var6 still holds whatever the caller sent.
                tvtParams.var3 = tvtParams.var6;

                // Reached even when no playlist or mini item was made, so "OK" confirms only the
                // new level. var6, var8 and var2 show what else was created.
                tvtParams.command1 = "OK";
                return tvtParams;
            }
            catch (Exception e)
            {
                // Any exception lands here: a database call, a short recipient name in Substring,
                // a null name, or a missing XML record or rights slot. The level and items already
                // created are left in place.
                AjouteDebug("createNORVANIXScheduleLevel Exception error:" + e.Message);
            }

            // Exceptions end here with the plain "error" text; only the debug log shows which step
            // failed.
            tvtParams.command1 = "error";
           
            return tvtParams;
        }
    }
}
