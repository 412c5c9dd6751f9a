/*
 * Serves three jobs for a web API controller: it turns a schedule group's items into rows for an
 * Angular client, routes numbered generic commands to handler methods, and writes license orders
 * into a spreadsheet built from a template. genericCommand is the entry point. It rejects a
 * missing request, a null view bag or an empty user email, trims command1 to command4, then
 * switches on com; most cases hand the view bag and the request object to a handler and return its
 * result. loadGroupForAngular reads the group's items and their media records through the view
 * bag's helper and emits each item as an Employee with positional fields and, when a thumbnail
 * file exists, an inline base64 image. generePDFCommandes fills two sheets of a template workbook,
 * saves the result under mediasDir and returns the matching address under mediasURL. The static
 * mediasURL and BraraLinDir fields hold one value for every request in the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Drawing.Imaging;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using System.Security.Cryptography;
using System.Web.Security;
using System.Data.SqlServerCe;
using System.Data.SqlTypes;
using System.Security.Claims;
using System.Security.Principal;
using System.Xml.Serialization;

using QuaviZo.sources;
using Microsoft.Exchange.WebServices.Data;
using QuaviZo.Helper;
using System.Net.Http.Headers;
using DorvoMex.Models;
using DDay.iCal;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using System.Security.Policy;
using DevExpress.Pdf;
using ServiceProcess = System.ServiceProcess;
using DorvoMex.Helper;
using System.Xml.Serialization;

namespace DorvoMex.Controllers
{
    using TimeKey = System.Tuple<int, int>;

    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Prefix for the address generePDFCommandes returns; "bis/" and the file name are appended
        /// directly to it. Because the field is static, one value serves every controller instance,
        /// and nothing in this code assigns it.
        /// </summary>
        private static string mediasURL;
        /// <summary>
        /// Root folder under which command 91 writes numbered job files into the jobs and jobs2
        /// subfolders; it is static and not assigned in this code.
        /// </summary>
        private static string BraraLinDir;


        /// <summary>
        /// Returns null when id is 0 or the group is not found, and otherwise a list that may be
        /// empty. Each entry takes its EmpId from the item's CompteurSEI. Its fields are read by
        /// position: index 0 is the renumbered order, 1 the media item id, 2 the item type, then
        /// one media field for video or template items, and last the display name. Entries whose
        /// media record is missing keep only the first three fields.
        /// </summary>
        private List<Employee> loadGroupForAngular(myViewBag v, int id, int curId, bool mustBase64)
        {
            AjouteDebug("loadGroupForAngular id=" + id);
            // An id of 0 returns null before any query, so callers must treat null (no group)
            // differently from an empty list (a group with no items).
            if (id == 0) return null;
            TelrevexAngTable mytvttable = new TelrevexAngTable();
            List<Employee> l = new List<Employee>();
            try
            {
                ScheduleGroups res;
                // The group record only serves as an existence check; the items are then read
                // separately by the same id.
                res = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleGroupsSQL(id);
                if (res == null)
                {
                    AjouteDebug("loadDefinitionsGroup cannot found group id=" + id);
                    return null;
                }

                List<SEItem> seil;
                seil = v.myTELREVEXHelper.TELREVEX.telrevexEVW.readAllSEItemOfScheduleGroupSQL(id);


                // Order comes from SEItem's own comparison. The renumbering below turns each
                // item's sorted position into its order value.
                seil.Sort();
                // id2 holds the item count for the loop bound, and id3 is the order number
                // expected at the current position, starting at 0.
                int id2 = 0;
                int id3 = 0;
                if (seil != null && seil.Count > 0)
                {
                    id2 = seil.Count;
                    for (int i = 0; i < id2; i++)
                    {
                        Employee tmpEmp = new Employee();
                        tmpEmp.EmpId = seil[i].CompteurSEI.ToString();


                        TELREVEXField fl = new TELREVEXField();

                        // Rewrites order to the item's position so the values sent are always 0,
                        // 1, 2 and so on; for example stored orders 0, 2, 5 go out as 0, 1, 2.
                        // Only the in-memory item is changed here.
                        if (seil[i].order != id3)
                        {/* pas normal */
                            seil[i].order = id3;
                        }
                        id3++;

                        // Fields carry no names, so the client depends on this exact order of Add
                        // calls; inserting a field shifts every index after it.
                        fl.val = seil[i].order.ToString();
                        tmpEmp.fields.Add(fl);

                        fl = new TELREVEXField();
                        fl.val = seil[i].MediaItemID.ToString();
                        tmpEmp.fields.Add(fl);

                        fl = new TELREVEXField();
                        fl.val = seil[i].typeSEI.ToString();
                        tmpEmp.fields.Add(fl);
                        string eName = "";
                        string myPath = "";
                        MediaItems tmed;
                        // The media record is looked up with the helper's company id and the
                        // item's MediaItemID; when it is null only the three fields above are sent
                        // and the entry has no display name.
                        tmed = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, seil[i].MediaItemID);
                        if (tmed == null)
                        {
                            AjouteDebug("loadGroupForAngular mi=null!");
                        }
                        else
                        {
                            AjouteDebug("loadGroupForAngular mi name=" + tmed.name + " type=" + seil[i].typeSEI);
                            // Prefers a non-empty title and otherwise uses the stored name; for
                            // example title "" and name "clip.mp4" give the display name
                            // "clip.mp4".
                            if (tmed.title != "")
                                eName = tmed.title;
                            else
                                eName = tmed.name;


                            string tempRes = "";

                            // Only video and template items get a media field with an address and
                            // a thumbnail; any other type skips that step.
                            switch (seil[i].typeSEI)
                            {
                                case (int)typeSE.MEDIA_VIDEO:
                                    // An empty result leaves myPath empty, and the thumbnail name
                                    // is then built from an empty path.
                                    tempRes = getFullMediaItemName1(v, tmed.level, tmed.name);
                                    if (tempRes != "")
                                    {
                                        myPath = mediasDir + "\\videos\\" + tempRes;
                                    }
                                    // The thumbnail's location is derived from the local media
                                    // path, not from the client address built below.
                                    string vignettePath = DorvoMex.Helper.WindowsThumbnailProvider.getVignetteVideoTempName(myPath);
                                    AjouteDebug("loadGroupForAngular thumb=" + vignettePath);
                                    fl = new TELREVEXField();
                                    // The client address uses forward slashes and escapes spaces
                                    // only; for example a relative name "a\b c.mp4" becomes
                                    // "TELREVEXCloud:/Medias/videos/a/b%20c.mp4". Other characters
                                    // pass through unchanged.
                                    fl.val = "TELREVEXCloud:/Medias/videos/" + tempRes;
                                    fl.val = fl.val.Replace("\\", "/");
                                    fl.val = fl.val.Replace(" ", "%20");
                                    // The media record's counter goes in id, so the client can
                                    // refer back to the media item as well as the schedule item.
                                    fl.id = tmed.Compteur.ToString();
                                    // Without a thumbnail file the field still goes out, carrying
                                    // only the address and the id, with no size and no image data.
                                    if (System.IO.File.Exists(vignettePath))
                                    {
                                        telrevexMediaInfos infos = new telrevexMediaInfos();
                                        // Unlike the template branch, fillInfos sits outside the
                                        // inner try here, so an exception from it reaches the
                                        // outer handler and ends the whole list.
                                        infos.fillInfos(vignettePath);
                                        fl.sizex = (int)infos.width;
                                        fl.sizey = (int)infos.height;
                                        try
                                        {
                                            byte[] imageArray = System.IO.File.ReadAllBytes(vignettePath);
                                            // The bytes are embedded whole as a data URI that
                                            // always declares image/png; a large thumbnail makes
                                            // the response grow by about a third more than the
                                            // file size.
                                            fl.base64 = "data:image/png;base64," + Convert.ToBase64String(imageArray);
                                            AjouteDebug("loadGroupForAngular file exist length=" + fl.base64.Length);
                                        }
                                        catch (Exception ex)
                                        {
                                            AjouteDebug("loadGroupForAngular ImageToBase64 error: " + ex.Message);
                                        }
                                    }
                                    // This media field is added whether or not the thumbnail was
                                    // found or read, so it always sits at index 3 for video items.
                                    tmpEmp.fields.Add(fl);
                                    break;
                                // Same steps as the video case, but with the templates folder, the
                                // template thumbnail name and a fillInfos call that is covered by
                                // the inner try.
                                case (int)typeSE.EDESIGN_TEMPLATE:
                                    tempRes = getFullMediaItemName1(v, tmed.level, tmed.name);
                                    if (tempRes != "")
                                    {
                                        myPath = mediasDir + "\\templates\\" + tempRes;
                                    }
                                    vignettePath = DorvoMex.Helper.WindowsThumbnailProvider.getVignetteEDesignTempName(myPath);
                                    AjouteDebug("loadGroupForAngular eDesign thumb=" + vignettePath);
                                    fl = new TELREVEXField();
                                    fl.val = "TELREVEXCloud:/Medias/templates/" + tempRes;
                                    fl.val = fl.val.Replace("\\", "/");
                                    fl.val = fl.val.Replace(" ", "%20");
                                    fl.id = tmed.Compteur.ToString();
                                    if (System.IO.File.Exists(vignettePath))
                                    {
                                        try
                                        {
                                            // Inside the try, a failure in fillInfos or in the
                                            // read only loses the size and the image data, and the
                                            // field is still added below.
                                            telrevexMediaInfos infos = new telrevexMediaInfos();
                                            infos.fillInfos(vignettePath);
                                            fl.sizex = (int)infos.width;
                                            fl.sizey = (int)infos.height;
                                            byte[] imageArray = System.IO.File.ReadAllBytes(vignettePath);
                                            fl.base64 = "data:image/png;base64," + Convert.ToBase64String(imageArray);
                                            AjouteDebug("loadGroupForAngular file exist length=" + fl.base64.Length);
                                        }
                                        catch(Exception ex)
                                        {
                                            AjouteDebug("loadGroupForAngular ImageToBase64 error: " + ex.Message);
                                        }
                                    }
                                    tmpEmp.fields.Add(fl);
                                    break;
                                // Other item types add no media field, so their display name ends
                                // up at index 3 instead of index 4.
                                default:
                                    fl = new TELREVEXField();
                                    fl.val = tmed.name;
                                    break;
                            }
                            // The display name is always the last field of an entry that has a
                            // media record.
                            fl = new TELREVEXField();
                            fl.val = eName;
                            tmpEmp.fields.Add(fl);
                        }
                        // The entry is added even when its media record was missing, so the list
                        // length always matches the number of items read.
                        l.Add(tmpEmp);

                    } /* endfor i */
                } /* end seil not null || 0 */
                else
                {
                    AjouteDebug("seil null or count=0");
                }
            }
            catch { }
            // Any exception above is swallowed, and the entries built up to that point are
            // returned as if the list were complete.
            return l;
        } /*loadGroupForAngular*/

        /// <summary>
        /// Only authenticated requests reach this action, through the Authorize attribute. It
        /// returns null when the request or view bag is missing, when the user email is empty, for
        /// any com value not handled below (13, 15 to 19, 44, 73, 97 and 113), for com 98, and when
        /// the nested switches in 91, 94 and 109 match nothing and break out. Handlers whose
        /// results are awaited make the action async.
        /// </summary>
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpPost]
        public async Task<TELREVEXAwesomiumParams> genericCommand(TELREVEXAwesomiumParams telrevexParams)
        {
            // A request body that cannot be bound arrives as null, and is logged and answered with
            // null.
            if (telrevexParams == null)
            {
                AjouteDebug("genericCommand no telrevexParams!");
                return null;
            }
            // Every command depends on this view bag; when it cannot be built, or has an empty
            // user email, null is returned without logging.
            myViewBag v = getViewBag(true);
            if (v == null)
            {
                return null;
            }
            if (v.userEmail == "")
            {
                return null;
            }
            if (telrevexParams == null)
            {
                AjouteDebug("genericCommand: telrevexParam=null");
                return null;
            }
            // Only command1 to command4 are trimmed, and command5 to command7 reach the handlers
            // as sent. The null checks matter because Trim on a null string throws.
            if (telrevexParams.command1 != null && telrevexParams.command1 != "")
                telrevexParams.command1 = telrevexParams.command1.Trim();
            if (telrevexParams.command2 != null && telrevexParams.command2 != "")
                telrevexParams.command2 = telrevexParams.command2.Trim();
            if (telrevexParams.command3 != null && telrevexParams.command3 != "")
                telrevexParams.command3 = telrevexParams.command3.Trim();
            if (telrevexParams.command4 != null && telrevexParams.command4 != "")
                telrevexParams.command4 = telrevexParams.command4.Trim();
            // Each case either returns a handler's result or edits the request object and returns
            // it. Only the nested switches use break, and break leads to the null return at the
            // end.
            switch (telrevexParams.com)
            {
                case 1: /* add mediaitems to playlist */
                    return AddMediasToPlayList(v, telrevexParams);
                case 2: /* generate signed certificate */
                    return getImportCertificate(v, telrevexParams);
                case 3: /* generate consent */
                    return gereConsent(v, telrevexParams);
                case 4: /* create Playlist from user */
                    return createPlaylistFromUser(v, telrevexParams);
                case 5: /* get all levels from id */
                    return getLevelsFromId(v, telrevexParams);
                case 6: /* set user right and hostable */
                    return setUserRights2(v, telrevexParams);
                case 7: /* add sub group under a level */
                    return scheduleLevelsAddSubLevel(v, telrevexParams);
                case 8: /* rename level */
                    return scheduleLevelsRenameLevel(v, telrevexParams);
                case 9: /* delete level */
                    return scheduleLevelsDeleteLevel(v, telrevexParams);
                case 11: /* Clean and publish */
                    return scheduleCleanPublish(v, telrevexParams);
                // Codes 12 and 10 run the same reset handler, and code 11 is the separate clean
                // and publish command.
                case 12: /* RAZ */
                case 10:
                    return scheduleRaz(v, telrevexParams);
                case 14:
                    // Codes 14 and 76 act only through a side effect and return the request
                    // unchanged.
                    addNewTownInWantedMeteo(v, telrevexParams.command1);
                    return telrevexParams;
                case 20: /* add new bookingsite request */
                    return addNewBookingSite(v, telrevexParams.var1, telrevexParams.command1);
                case 21:
                    return pasteBookingSite(v, telrevexParams.var1, telrevexParams.var2, telrevexParams.command1);
                case 22:
                    return deleteBookingSite(v, telrevexParams.var1, telrevexParams.var2);
                case 23:
                    return addBookingRoom(v, telrevexParams);
                case 24:
                    return pasteBookingRoom(v, telrevexParams.var1, telrevexParams.var2, telrevexParams.var3, telrevexParams.command1);
                case 25:
                    return deleteBookingRoom(v, telrevexParams.var1, telrevexParams.var2, telrevexParams.var3);
                case 26:
                    return getBookingParameters1(v, telrevexParams.var1);
                case 27:
                    return saveBookingParameters1(v, telrevexParams);
                case 28:
                    return changeBookingPassword(v, telrevexParams);
                case 29:
                    return saveBookingToken(v, telrevexParams);
                case 30:
                    // Awaited cases wait for their handler's task to finish before returning, so
                    // any exception it throws reaches the caller of this action.
                    return await testBookingRoom(v, telrevexParams.var1, telrevexParams.var2, telrevexParams.var3);
                case 31:
                    return getBookingDatasRoom(v, telrevexParams.var1, telrevexParams.var2, telrevexParams.var3);
                case 32:
                    return getlonglifeToken(v, telrevexParams.var1, telrevexParams.command1);
                case 33:
                    // Code 33 returns a new object in which only command1, the handler's string
                    // result, is set; none of the request's other values are echoed back.
                    TELREVEXAwesomiumParams res = new TELREVEXAwesomiumParams();
                    res.command1 = pasteTimeBlockContent(v, telrevexParams.var1, telrevexParams.var2, telrevexParams.var3, telrevexParams.var4);
                    return res;
                case 34: /* create model from existing record */
                    return saveRecordAsModel(v, telrevexParams);
                case 35: /* find database id */
                    return findDatabaseID(v, telrevexParams);
                case 36: /* create new model */
                    return createNewModel(v, telrevexParams);
                case 37:
                    // The two fixed flags true and false are passed on every call, so the client
                    // cannot change them.
                    return await deleteBookingEvent(v, telrevexParams.var3, telrevexParams.command1, telrevexParams.command2, true, false);
                case 38:
                    return googleAuthenticator(v, telrevexParams);
                case 39:
                    return googleAuthenticator2(v, telrevexParams);
                case 40:
                    return googleAuthenticator3(v, telrevexParams);
                case 41:
                    return googleAuthenticator4(v, telrevexParams);
                case 42:
                    return saveUserProfile(v, telrevexParams);
                case 43:/* find if playlist is used by player*/
                    return findIfScheduleLevelIsUsedByPlayer(v, telrevexParams);
                case 45:/* verify if a google secreKey exists for a user */
                    return googleAuthenticator5(v, telrevexParams);
                case 46:
                    return changeUserParents(v, telrevexParams);
                case 47: /* getOffDaysDatabaseName */
                    return getOffDaysDatabaseName(v, telrevexParams);
                case 48: /* createOffDaysDatabaseFromDefault */
                    return createOffDaysDatabaseFromDefault(v, telrevexParams);
                case 49:
                    return deleteOffDaysDatabase(v, telrevexParams);
                case 50:
                    return moveScheduleLevel(v, telrevexParams);
                case 51:
                    return movePlaylist(v, telrevexParams);
                case 52:
                    return verifyLicence(v, telrevexParams);
                case 53:
                    return getSSOList(v, telrevexParams);
                case 54:
                    return generalSwitchOn(v, telrevexParams);
                case 55:
                    // Code 55 only echoes the signed-in user's own counter back in var1.
                    telrevexParams.var1 = v.telrevexUser.Compteur;
                    return telrevexParams;
                case 56: /* Return legal solutions */
                    return returnLegalSolutionNames(v, telrevexParams);
                case 57: /* createLegalSolution */
                    return createLegalSolution(v, telrevexParams, false); // pas de print screen pour le moment! ne me rappelle plus pourquoi!
                case 58: /* paste scheduleLevel */
                    return pasteScheduleLevel(v, telrevexParams);
                case 59: /* create zenbetec store */
                    return createZenbetecStore(v, telrevexParams);
                case 60: /* delete Zenbetec Store */
                    return deleteZenbetecStore(v, telrevexParams);
                case 61: /* get Zenbetec customer datas */
                    return getZenbetecCustomerDatas(v, telrevexParams);
                case 62: /* paste Schedule */
                    return pasteSchedule(v, telrevexParams);
                case 63: /* get Zenbetec store datas */
                    return getZenbetecStoreDatas(v, telrevexParams);
                case 64: /* handle Zenbetec licences */
                    return await handleZenbetecLicence(v, telrevexParams);
                case 65: /* handle deletion of records that are not selected anymore on multicast NORVANIX */
                    return deleteMulticastRecordsNotSelectedAnymore(v, telrevexParams);
                case 66: /* getLicenceTypes*/
                    return getLicenceTypes(v, telrevexParams);
                case 67: /* deleteDevices */
                    return deleteDevices(v, telrevexParams);
                case 68:
                    return saveDateConditionsForMediaInLegalDir(v, telrevexParams);
                case 69:
                    return getBookingEventList(v, telrevexParams);
                case 70:
                    return returnNORVANIXSpecificProject(v, telrevexParams);
                case 71: /* createOrModifyNORVANIXProjectFromUserfile */
                    return createNORVANIXSpecificProject(v, telrevexParams, false); // pas de print screen pour le moment! ne me rappelle plus pourquoi!
                case 72: /* configureDeviceFromDatabase */
                    return configureDeviceFromDatabase(v, telrevexParams);
                case 74: /* sendSwitchONOff*/
                    return await sendSwitchONOff(v, telrevexParams);
                case 75: /* createNORVANIXScheduleLevel */
                    return createNORVANIXScheduleLevel(v, telrevexParams);
                case 76:
                    addNewTownInWantedTrain(v, telrevexParams.command1);
                    return telrevexParams;
                case 77:
                    return searchLevel(v, telrevexParams);
                case 78: /* getFTPFileList*/
                    return getFTPFileList(v, telrevexParams);
                case 79: /* get infos from clouds telrevexParam.var1=mediaid*/
                    return getInfosFromClouds(v, telrevexParams);
                case 80: /* import users from V3 */
                    return importeUtilisateurs(v, telrevexParams);
                case 81: /* returnNORVANIXUserType */
                    return returnNORVANIXUserType(v, telrevexParams);
                case 82: /* createNORVANIXUserType*/
                    return createNORVANIXUserType(v, telrevexParams);
                case 83: /* handleSelectedLevelsForVS */
                    return handleSelectedLevelsForVS(v, telrevexParams);
                case 84: /* return NORVANIX Level */
                    return returnNORVANIXLevels(v, telrevexParams);
                case 85: /* norvanixExportDatas */
                    return norvanixExportDatas(v, telrevexParams);
                case 86: /* getFBPageStats */
                    // Code 86 takes its input from command1 and returns its result in command2,
                    // leaving the other fields as sent.
                    telrevexParams.command2 = getFacebookDatas(telrevexParams.command1, null, false);
                    return telrevexParams;
                case 87: /* read PSW in other computer BraraLinDatabase */
                    // Code 87 reports its status in command1 as "OK" or "error"; var2 receives the
                    // computer's level only on success.
                    BraraLinResponseComputersEVW temp = v.myTELREVEXHelper.getComputer(telrevexParams.var1);
                    if (temp != null)
                    {
                        telrevexParams.command1 = "OK";
                        telrevexParams.var2 = temp.level;
                    }
                    else
                    {
                        telrevexParams.command1 = "error";
                    }
                    return telrevexParams;
                case 88: /* send Datas */
                    string body = "";
                    // The mail subject starts with "BraraLin" unless the helper's scheduler name
                    // is non-empty.
                    string cloudName = "BraraLin";
                    if (helper.TELREVEXSchedulerName != "")
                        cloudName = helper.TELREVEXSchedulerName;
                    string subject = cloudName + ": UpdateOrder4 problem";
                    body = "Bonjour,<br/>";
                    // Each caller string is HTML-encoded before it goes into the HTML body, so
                    // markup sent by the client appears as text, not as formatting.
                    body += HttpUtility.HtmlEncode(telrevexParams.command1) + "<br/>";
                    body += HttpUtility.HtmlEncode(telrevexParams.command2) + "<br/>";
                    body += HttpUtility.HtmlEncode(telrevexParams.command3) + "<br/>";
                    // The recipients are fixed; command1 is set to "OK" once the send returns, and
                    // any exception it throws propagates out of this action.
                    await mySendMail(v.myTELREVEXHelper.BraraLinOptionsDir, "admin@company.example;manager@company.example", subject, body, "", "", false, (int)FlagEmail.FLAG_SEND_EMAIL_SENDMESSAGE);
                    telrevexParams.command1 = "OK";
                    return telrevexParams;
                case 89: /* searchLevel2 */
                    return searchLevel2(v, telrevexParams);
                case 90: /* replaceMedia */
                    return replaceMedia(v, telrevexParams);
                case 91:/* commandFromOtherCloud */
                    // Logs the user's admin right and email before the account check, so each call
                    // to code 91 leaves a log line even when it is refused.
                    AjouteDebug("genericCommand91: " + v.telrevexUser.R.rights[(int)TELREVEXRights.right_admin] + " email=" + v.telrevexUser.email);
                    // Only two fixed account emails may run code 91; for any other user the case
                    // breaks and the action returns null.
                    if (v.telrevexUser.email == "admin@company.example" || v.telrevexUser.email == "service@company.example")
                    {
                        AjouteDebug("genericCommand91:ici1");
                        switch (telrevexParams.var1)
                        {
                            // Sub-code 101 is only logged, and then breaks out to the null return.
                            case 101: /* add playlist */
                                AjouteDebug("case 101 received!" + SerializeObject(telrevexParams));
                                break;
                            default:
                                string configFile = "";
                                // Finds the lowest unused sequence number starting at 1; for
                                // example if files _1 and _2 exist, j becomes 3. The check and the
                                // later write are separate steps.
                                int j = 1;
                                while (true)
                                {
                                    configFile = BraraLinDir + "\\prive\\dotNET\\TELREVEXSchedulerScanner\\jobs\\commandFromOtherCloud_" + j + ".xml";
                                    if (System.IO.File.Exists(configFile) == false)
                                    {
                                        break;
                                    }
                                    j++;
                                }
                                // The answer file shares the job's number. Any leftover answer
                                // with that number is deleted first, so an old reply cannot be
                                // taken for the answer to this job.
                                string answerFile = BraraLinDir + "\\prive\\dotNET\\TELREVEXSchedulerScanner\\jobs\\answerFromOtherCloud_" + j + ".xml";
                                if (System.IO.File.Exists(answerFile))
                                {
                                    System.IO.File.Delete(answerFile);
                                }
                                // All request values are copied across, except command6, which is
                                // replaced by the answer file path so the job knows where to write
                                // its reply.
                                GeneralParams gp = new GeneralParams();
                                gp.var1 = telrevexParams.var1;
                                gp.var2 = telrevexParams.var2;
                                gp.var3 = telrevexParams.var3;
                                gp.var4 = telrevexParams.var4;
                                gp.var5 = telrevexParams.var5;
                                gp.command1 = telrevexParams.command1;
                                gp.command2 = telrevexParams.command2;
                                gp.command3 = telrevexParams.command3;
                                gp.command4 = telrevexParams.command4;
                                gp.command5 = telrevexParams.command5;
                                gp.command6 = answerFile;
                                gp.command7 = telrevexParams.command7;
                                // Called with the file path before the first write; the jobs2 copy
                                // below gets no such call.
                                creeTousDirectory(configFile);
                                gp.write(configFile);
                                // The same job content is written a second time, with the same
                                // number, under jobs2.
                                configFile = BraraLinDir + "\\prive\\dotNET\\TELREVEXSchedulerScanner\\jobs2\\commandFromOtherCloud_" + j + ".xml";
                                gp.write(configFile);
                                // command1 returns the answer file path so the caller learns where
                                // the reply will appear; the job's result is not waited for here.
                                telrevexParams.command1 = answerFile;
                                AjouteDebug("genericCommand91:ici2");

                                return telrevexParams;
                        }
                    }
                    break;
                case 92: /* getDistributors */
                    // Code 92 shifts var1 into var2 and sets var1 to the distributors LDAP type
                    // before calling the same handler as code 93, which receives the request
                    // unchanged; var3 stays as sent.
                    telrevexParams.var3 = telrevexParams.var3;
                    telrevexParams.var2 = telrevexParams.var1;
                    telrevexParams.var1 = (int)LDAPTypes.distributors;
                    return await ADGetDistributors(v, telrevexParams);
                case 93: /* getDistributors */
                    return await ADGetDistributors(v, telrevexParams);
                case 94: /* doADCommand */
                    // Each var2 sub-code is turned into a com value before getLCommandes runs; for
                    // example var2 = 1 sets com to 26. The changed com stays on the returned
                    // object, and var2 = 5 or any unlisted value breaks out to the null return.
                    switch (telrevexParams.var2)
                    {
                        case 1:
                            /* create schedule group */
                            telrevexParams.com = 26;
                            getLCommandes(telrevexParams);
                            telrevexParams.command1 = "OK";
                            return telrevexParams;
                        case 2:
                            /* publish playlist */
                            telrevexParams.com = 29;
                            getLCommandes(telrevexParams);
                            telrevexParams.command1 = "OK";
                            return telrevexParams;
                        case 3:
                            /* remote action on player */
                            telrevexParams.com = 32;
                            getLCommandes(telrevexParams);
                            telrevexParams.command1 = "OK";
                            return telrevexParams;
                        case 4:
                            /* remote action on player (clean) */
                            telrevexParams.com = 33;
                            getLCommandes(telrevexParams);
                            telrevexParams.command1 = "OK";
                            return telrevexParams;
                        case 6:
                            /* create database */
                            telrevexParams.com = 28;
                            getLCommandes(telrevexParams);
                            telrevexParams.command1 = "OK";
                            return telrevexParams;
                        case 7: /* create user */
                            telrevexParams.com = 27;
                            getLCommandes(telrevexParams);
                            telrevexParams.command1 = "OK";
                            return telrevexParams;
                        case 8: /* create ad user if not exist! */
                            // Sub-code 8 calls no command routine and only runs the check on the
                            // user.
                            verifieADUser(v);
                            telrevexParams.command1 = "OK";
                            return telrevexParams;
                    }
                    break;
                case 95: /* check if playlist is used*/
                    return playlistUsedBy(v, telrevexParams);
                case 96:
                    return saveMultizoneCommand(v, telrevexParams);
                case 98: /* ScanAccess http GET request! */
                    // Code 98 is accepted but always answered with null.
                    return null;
                case 99: /* SendThumbnailForReglette */
                    return sendThumbnailForReglette(v, telrevexParams);
                case 100: /* get Petitions from other cloud */
                    return await commandFromOtherCloud(v, telrevexParams);
                case 101: /* legalDoc verifie si doit mettre a jour un fichier */
                    legalDocVerifeSiDoitMettreAJourFichier(v, telrevexParams.var1);
                    telrevexParams.command1 = "OK";
                    return telrevexParams;
                case 102: /* handle command Special Type 16 : license Zenbetec*/
                    telrevexParams.command1 = handleCommandSpecialType16(v, telrevexParams.var1, telrevexParams.var2);
                    return telrevexParams;
                case 103: /* AdPublishLog */
                    return AdPublishLogs(v, telrevexParams);
                case 104: /* RedmineReport */
                    // Code 104 clears command2 to command5 so the response carries only the report
                    // in command1.
                    telrevexParams.command1 = redmineReport(v, telrevexParams);
                    telrevexParams.command2 = "";
                    telrevexParams.command3 = "";
                    telrevexParams.command4 = "";
                    telrevexParams.command5 = "";
                    return telrevexParams;
                case 105: /* Verifie si un user redmine existe! */
                    telrevexParams.command1 = verifieRedmineUser(v, telrevexParams);
                    return telrevexParams;
                case 106: /* Crée un user redmine */
                    telrevexParams.command1 = await creeRedmineUser(v, telrevexParams);
                    return telrevexParams;
                case 107: /* handleCustomFonts : extract fonts from DB in windows! */
                    return handleCustomFonts(v, telrevexParams);
                case 108:/* get all medias from level and offspring */
                    return getAllMediasFromLevel(v, telrevexParams);
                case 109:
                    // Code 109 runs only when the cloud name equals one fixed host name. var1 from
                    // 1 to 6 picks the output: 1 HTML, 2 executable, 4 MP4, 5 MP4 and HTML, 6 all
                    // three, and 3 imports an Excel file. Other values break out to null.
                    string nomCloudR109 = getNomCloud(v);
                    if (nomCloudR109 == "prod12.company.example")
                    {
                        switch (telrevexParams.var1)
                        {
                            case 1:
                                return fentavanPublishPlaylist(v, telrevexParams, (int)generateMP4.generateHTML);
                            case 2:
                                return fentavanPublishPlaylist(v, telrevexParams, (int)generateMP4.generateExe);
                            case 3:
                                return fentavanImportExcelFile(v, telrevexParams);
                            case 4:
                                return fentavanPublishPlaylist(v, telrevexParams, (int)generateMP4.generateMP4);
                            case 5:
                                return fentavanPublishPlaylist(v, telrevexParams, (int)generateMP4.generateMP4ANDHTML);
                            case 6:
                                return fentavanPublishPlaylist(v, telrevexParams, (int)generateMP4.generateExeANDMP4ANDHTML);
                        }
                    }
                    break;
                case 110:
                    return zenbetecPlaylistPieChart(v, telrevexParams);
                    
                case 111:
                    return await zenbetecDemand(v, telrevexParams);
                case 112:
                    return getUserMediaDirectoryID(v, telrevexParams);
                case 114:
                    return saveBase64AsFile(v, telrevexParams);
                case 115:
                    return zenbetecTechniciens(v, telrevexParams);
                case 116:
                    return importZipFile(v, telrevexParams);
                case 117:
                    return storeAPIKey(v, telrevexParams);
                case 118: /* handle pasteScheduleStartAndEndHours */
                    return pasteScheduleStartAndEndHours_SnapshotRebuild(v, telrevexParams);
                case 119: /* save media properties from id in schedulegroup */
                    return saveMediaPropertiesFromIdPartial(v, telrevexParams);
                case 120: /* copy Attached Directories */
                    return copyAttachedDirectories(v, telrevexParams);
                case 121: /* gereBioGroup */
                    return gereBioGroup(v, telrevexParams);
            }

            // The null return is reached by unlisted codes and by breaks out of the nested
            // switches.
            return null;
        }//genericCommand

        /// <summary>
        /// Writes an .xlsx workbook, not a PDF, from the template excelCommandes.xlsx and returns
        /// the saved file's address, or the string "Error" on any exception, so callers must check
        /// for that value. The first sheet groups license rows under their order; the second lists
        /// one flat row per license.
        /// </summary>
        private string generePDFCommandes(myViewBag v, List<LCommande> res, List<Produit1> lp)
        {
            try
            {
                using (DevExpress.Spreadsheet.Workbook workbook = new DevExpress.Spreadsheet.Workbook())
                {
                    // The template path comes from the configuration object kept in application
                    // state, so this requires a live HttpContext.
                    configuration config = (configuration)HttpContext.Current.Application["Configuration"];
                    string fileTrame = config.applicationDir + "\\excelCommandes.xlsx";
                    workbook.LoadDocument(fileTrame, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
                    DevExpress.Spreadsheet.Worksheet worksheet = workbook.Worksheets[0];
                    workbook.Worksheets.ActiveWorksheet = workbook.Worksheets[0];
                    workbook.Unit = DevExpress.Office.DocumentUnit.Document;
                    // BeginUpdate and EndUpdate bracket each batch of cell writes, and each call
                    // is matched by one to close it.
                    workbook.BeginUpdate();
                    int i;
                    string targ = "";
                    i = 2;
                    for (int nb = 0; nb < res.Count; nb++)
                    {
                        targ = "A" + i.ToString();
                        DevExpress.Spreadsheet.Cell cl = worksheet.Cells[targ];
                        cl.Value = "P";
                        targ = "B" + i.ToString();
                        cl = worksheet.Cells[targ];
                        cl.Value = res[nb].Date_Achat_Licences;
                        targ = "C" + i.ToString();
                        cl = worksheet.Cells[targ];
                        cl.Value = res[nb].Ref_Client;
                        targ = "I" + i.ToString();
                        cl = worksheet.Cells[targ];
                        cl.Value = res[nb].Commentaires;
                        i++;
                        if (res[nb].lics != null && res[nb].lics.Count > 0)
                        {
                            for (int nb2 = 0; nb2 < res[nb].lics.Count; nb2++)
                            {
                                targ = "D" + i.ToString();
                                cl = worksheet.Cells[targ];
                                // The license's type is shown as a label looked up in the product
                                // list lp, not as the raw stored value.
                                cl.Value = getTypeSFromType(lp, res[nb].lics[nb2].Type);
                                targ = "E" + i.ToString();
                                cl = worksheet.Cells[targ];
                                cl.Value = res[nb].lics[nb2].Code;
                                targ = "F" + i.ToString();
                                cl = worksheet.Cells[targ];
                                cl.Value = res[nb].lics[nb2].Date_Expiration;
                                targ = "G" + i.ToString();
                                cl = worksheet.Cells[targ];
                                cl.Value = res[nb].lics[nb2].Nb_Licences;
                                targ = "H" + i.ToString();
                                cl = worksheet.Cells[targ];
                                cl.Value = res[nb].lics[nb2].ScheduleLevelId;
                                targ = "I" + i.ToString();
                                cl = worksheet.Cells[targ];
                                cl.Value = res[nb].lics[nb2].Commentaires;
                                targ = "J" + i.ToString();
                                cl = worksheet.Cells[targ];
                                cl.Value = res[nb].lics[nb2].ScheduleLevel;
                                i++;
                            }
                        }
                    }
                    workbook.EndUpdate();

                    // Sheet 1 has one row per license, starting again at row 2, with the order's
                    // date and client reference repeated on each row; orders without licenses
                    // produce no row here.
                    worksheet = workbook.Worksheets[1];
                    workbook.BeginUpdate();
                    i = 2;
                    for (int nb = 0; nb < res.Count; nb++)
                    {
                        if (res[nb].lics != null && res[nb].lics.Count > 0)
                        {
                            for (int nb2 = 0; nb2 < res[nb].lics.Count; nb2++)
                            {
                                targ = "A" + i.ToString();
                                DevExpress.Spreadsheet.Cell cl = worksheet.Cells[targ];
                                cl.Value = "P";
                                targ = "B" + i.ToString();
                                cl = worksheet.Cells[targ];
                                cl.Value = res[nb].Date_Achat_Licences;
                                targ = "C" + i.ToString();
                                cl = worksheet.Cells[targ];
                                cl.Value = res[nb].lics[nb2].Date_Expiration;
                                targ = "D" + i.ToString();
                                cl = worksheet.Cells[targ];
                                cl.Value = getTypeSFromType(lp, res[nb].lics[nb2].Type);
                                targ = "E" + i.ToString();
                                cl = worksheet.Cells[targ];
                                cl.Value = res[nb].lics[nb2].Nb_Licences;
                                targ = "F" + i.ToString();
                                cl = worksheet.Cells[targ];
                                cl.Value = res[nb].lics[nb2].Code;
                                targ = "G" + i.ToString();
                                cl = worksheet.Cells[targ];
                                cl.Value = res[nb].Ref_Client;
                                targ = "H" + i.ToString();
                                cl = worksheet.Cells[targ];
                                cl.Value = res[nb].lics[nb2].Commentaires;
                                targ = "I" + i.ToString();
                                cl = worksheet.Cells[targ];
                                if (res[nb].lics[nb2].ScheduleLevel!="")
                                {
                                    cl.Value = res[nb].lics[nb2].ScheduleLevel;
                                }
                                else
                                {
                                    cl.Value = res[nb].Commentaires;
                                }
                                i++;
                            }
                        }
                    }
                    workbook.EndUpdate();

                    CultureInfo culture = new CultureInfo("fr-FR");
                    // The last group of a new GUID, its final 12 hex digits, makes the file name
                    // unique; for example a GUID ending in "-0a1b2c3d4e5f" gives
                    // "export_0a1b2c3d4e5f.xlsx".
                    System.Guid myGuid = System.Guid.NewGuid();
                    string myGuidString = myGuid.ToString();
                    int index = myGuidString.LastIndexOf('-');
                    if (index != -1)
                    {
                        myGuidString = myGuidString.Substring(index + 1);
                    }
                    string fileName = "export_" + myGuidString + ".xlsx";
                    // The same file name is appended to mediasDir + "bis\\" here and to mediasURL
                    // + "bis/" below, so the returned address points to the saved file only when
                    // the two roots correspond.
                    string destFileName = mediasDir + "bis\\" + fileName;
                    AjouteDebug("generePDFCommandes destFilename=" + destFileName);
                    creeTousDirectory(destFileName);
                    // Saving as OpenXml keeps the .xlsx extension consistent with the file's
                    // format.
                    workbook.SaveDocument(destFileName, DevExpress.Spreadsheet.DocumentFormat.OpenXml);
                    fileName = mediasURL + "bis/" + fileName;
                    AjouteDebug("generePDFCommandes dest=" + fileName);
                    return fileName;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing template or an unwritable folder, is logged
                // here, and the method then returns "Error" instead of throwing.
                AjouteDebug("generePDFCommandes Exception error:" + ex.Message.ToString());
            }
            return "Error";
        }
    }//PreparationApiController

    
}/*EOF*/
