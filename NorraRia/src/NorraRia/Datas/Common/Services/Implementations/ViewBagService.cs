/*
 * Builds the view bag for the current HTTP request: the user record, directories, media and slide
 * URLs, and rights flags. GetViewBagAsync first looks in HttpContext.Items for a user or view bag
 * put there earlier in the request. Next it tries an "ApiKey" identity with a numeric
 * NameIdentifier claim. Otherwise it reads cookie claims and uses the jti value as the key for a
 * JSON view bag in the session repository. On a miss it loads the user, builds the bag through
 * CreateViewBag, which may pull rights from a family account through UpdateFamillyInfosAsync and
 * save the user, and stores the JSON for eight hours.
 */
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Models.Users;
using NorraRia.Models.ViewBag;
using NorraRia.Datas.Databases.Users.Interfaces;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Plans.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Http;

using Newtonsoft.Json;
using System.Security.Claims;
using Microsoft.Extensions.Logging;

namespace NorraRia.Datas.Common.Services.Implementations
{

    /// <summary>
    /// Resolves a myViewBag per request, from a request item, an API key identity, a cached session
    /// entry or a fresh build, and writes rights changes back through the user repository.
    /// </summary>
    public class ViewBagService : IViewBagService
    {
        /// <summary>
        /// Session cache keyed by the jti claim; holds the serialized view bag between requests.
        /// </summary>
        private readonly IUserSessionCacheRepository _userSessionRepo;
        /// <summary>
        /// User lookups by id or by email, and user saves when rights bits or family data change.
        /// </summary>
        private readonly ITVTUserRepository _userRepo;
        private readonly IHttpContextAccessor _httpContextAccessor; // For HttpContext access only
        /// <summary>
        /// Supplies the BraraLin, medias and local directories copied into each new view bag; the
        /// media and slide URLs come from the static AppConfig.Configuration instead.
        /// </summary>
        public IBraraLinConfiguration Configuration { get; }
        public IConfiguration AppConfiguration { get; }
        private readonly ILogger<ViewBagService> _logger;

        public ViewBagService(IUserSessionCacheRepository userSessionRepo,
            ITVTUserRepository userRepo,
            IHttpContextAccessor httpContextAccessor, IBraraLinConfiguration configuration, IConfiguration appConfiguration, ILogger<ViewBagService> logger)
        {
            _userSessionRepo = userSessionRepo;
            _userRepo = userRepo;



            _httpContextAccessor = httpContextAccessor;
            Configuration = configuration;
            AppConfiguration = appConfiguration;
            _logger = logger;
        }

        /// <summary>
        /// Returns null when there is no context or user, when the identity has no claims, when the
        /// email or jti claim is missing, or when no user is found. An exception inside the main
        /// try block is logged and whatever v holds at that moment is returned, so a bag built just
        /// before a failed session store is still returned.
        /// </summary>
        public async Task<myViewBag> GetViewBagAsync()
        {
            var context = _httpContextAccessor.HttpContext;
            // Without a request there are no Items or claims to work from, so nothing can be
            // resolved.
            if (context == null || context.User == null)
            {

                AjouteDebug("getViewBag no context!!");
                return null;
            }

            AjouteDebug("Context.Items contains keys: " + string.Join(", ", context.Items.Keys));

            // Checked before the "ViewBag" item, so when both items exist a new bag is built each
            // call from the stored user, with IAAccess true and no log-as email. This bag is not
            // saved back into Items, and CreateViewBag may write to the database again on every
            // call.
            if (context.Items.ContainsKey("TVTUser"))
            {
                // API key authentication succeeded, create custom viewbag

                if (context.Items["TVTUser"] is TVTUser user)
                {
                    AjouteDebug("getViewBag from API key authentication");
                    var viewbag = await CreateViewBag(user, "", true);
                    return viewbag;
                }
            }

            // Returns a bag cached earlier in the same request, for example the one stored by the
            // ApiKey branch below.
            if (context.Items.ContainsKey("ViewBag"))
            {
                // API key authentication succeeded, viewbag already created
                if (context.Items["ViewBag"] is myViewBag viewbag)
                {
                    AjouteDebug("getViewBag from API key authentication allready created");
                    return viewbag;
                }
            }
            // Stays null unless a cached or newly built bag is assigned; it is the value returned
            // after the try block.
            myViewBag v = null;

            try
            {
                string guiId = "";
                string useremail = "";
                string logasEmail = "";
                int admin = 0;
                // The explicit cast throws if Identity is some other identity type; the outer
                // catch then returns null because v is still null.
                var identity = (ClaimsIdentity)context.User.Identity;
                if (identity == null || identity.Claims == null)
                {
                    AjouteDebug("!!!! getViewBag viewbag is null !!! identity.Claims=null");
                    return null;
                }

                AjouteDebug("getViewBag identity.AuthenticationType=" + identity.AuthenticationType);

                // Check for API key authentication
                if (identity.AuthenticationType == "ApiKey")
                {
                    AjouteDebug("getViewBag API key authentication detected");
                    // The ApiKey path needs a NameIdentifier that parses as an int. A non-numeric
                    // id or an unknown user falls through silently to the cookie path below.
                    var userIdClaim = identity.FindFirst(ClaimTypes.NameIdentifier);
                    if (userIdClaim != null && !string.IsNullOrEmpty(userIdClaim.Value))
                    {
                        if (int.TryParse(userIdClaim.Value, out int userId))
                        {
                            AjouteDebug("getViewBag API key userId=" + userId);
                            var user = await _userRepo.GetUserByIdAsync(userId);
                            if (user != null)
                            {
                                AjouteDebug("getViewBag user found");
                                v = await CreateViewBag(user, "", true);
                                // Storing the bag in Items lets later calls in the same request
                                // return it at the "ViewBag" check without another database read.
                                context.Items["ViewBag"] = v;
                                return v;
                            }
                        }
                    }
                    else if (userIdClaim == null)
                    {
                        AjouteDebug("getViewBag userIdClaim is null");
                    }
                    else
                    {
                        AjouteDebug("getViewBag userIdClaim not null but userIdClaim.Value null");
                    }
                }
                // No API key authentication detected collect data from cookies
                AjouteDebug("getViewBag no API Key");
                var claims = identity.Claims;
                // Claim mapping for the cookie path: Name gives the user email, jti the session
                // cache key, GivenName the log-as email, and NameIdentifier a numeric id kept in
                // admin.
                var emailClaim = identity.FindFirst(ClaimTypes.Name);
                if (emailClaim != null && emailClaim.Value != null)
                {
                    useremail = emailClaim.Value;                    
                }
                else
                {
                    AjouteDebug("!!!! no email in token");
                }
                emailClaim = identity.FindFirst("jti");
                if (emailClaim != null && emailClaim.Value != null)
                {
                    guiId = emailClaim.Value;
                }
                else
                {
                    AjouteDebug("!!!! no email in token");
                }

                emailClaim = identity.FindFirst(ClaimTypes.GivenName);
                if (emailClaim != null && emailClaim.Value != null)
                {
                    logasEmail = emailClaim.Value;
                }
                emailClaim = identity.FindFirst(ClaimTypes.NameIdentifier);
                if (emailClaim != null && emailClaim.Value != null)
                {
                    try
                    {
                        // Any parse failure is swallowed and admin stays 0, so a value such as
                        // "abc" leads to the lookup that passes 0 and 0.
                        admin = int.Parse(emailClaim.Value);
                    }
                    catch
                    {
                    }
                }

                string serializedData = "";

                AjouteDebug("useremail =" + useremail + " guid=" + guiId);
                // Both values are required: the email identifies the user and the jti is the only
                // key into the session cache.
                if (useremail == "" || guiId == "")
                {
                    AjouteDebug("getViewBag cannot useremail return null");

                    return null;
                }

                // A null or empty result counts as a cache miss and leads to a fresh build below.
                serializedData = await _userSessionRepo.GetSessionDataAsync(guiId);

                // Deserialize the JSON string into the object
                if (string.IsNullOrEmpty(serializedData))
                {
                    AjouteDebug("getViewBag no SQL viewbag");
                }
                else
                {
                    try
                    {
                        var settings = new JsonSerializerSettings
                        {
                            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                            NullValueHandling = NullValueHandling.Ignore
                        };

                        // Ignoring reference loops and nulls matches the settings used when the
                        // bag is stored. A failed or null deserialization also counts as a miss,
                        // so the bag is rebuilt and overwrites the bad entry.
                        v = JsonConvert.DeserializeObject<myViewBag>(serializedData, settings);
                        if (v == null)
                        {
                            AjouteDebug("getViewBag SQL v=null due to serialization problems");
                        }
                        else
                        {
                            AjouteDebug("getViewBag SQL found");
                        }
                    }
                    catch (Exception ex)
                    {

                        AjouteDebug("getViewBag exception SQL: " + ex.Message);
                        v = null;
                    }
                }

                if (v == null)
                {
                    TVTUser? user = null;
                    // With a nonzero parsed NameIdentifier the lookup passes 2 and that id along
                    // with the email; otherwise it passes 0 and 0.
                    if (admin != 0)
                    {
                        user = await _userRepo.GetUserAsync(useremail, 2, admin);
                    }
                    else
                    {
                        user = await _userRepo.GetUserAsync(useremail, 0, 0);
                    }

                    if (user == null)
                    {
                        AjouteDebug("getViewBag cannot get BraraLin user " + useremail);
                        return null;
                    }

                    AjouteDebug("!!!! init viewbag create a new one for user " + useremail + " guid=" + guiId);
                    // Cookie sessions get IAAccess false and carry the GivenName claim as the
                    // log-as email.
                    v = await CreateViewBag(user, logasEmail, false);

                    // Serialize the object to a JSON string

                    var settings = new JsonSerializerSettings
                    {
                        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                        NullValueHandling = NullValueHandling.Ignore
                    };

                    // Lifetime handed to the session store for the serialized bag.
                    TimeSpan ts = TimeSpan.FromHours(8);
                    // Serialize the object to a JSON string
                    serializedData = JsonConvert.SerializeObject(v, Formatting.None, settings);
                    // Store data in a Data Table.
                    AjouteDebug("getViewBag serializedData length =" + serializedData.Length);

                    // v.tvtUser is the user just loaded, so Compteur is that user's counter. The
                    // stored JSON reflects any rights changes CreateViewBag made, so later
                    // requests with the same jti skip the rebuild.
                    await _userSessionRepo.StoreSessionDataAsync(guiId, v.userEmail, v.tvtUser.Compteur, serializedData, ts);
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("getViewBag exception: " + ex.Message);
            }
            return v;
        }

        /// <summary>
        /// Builds a bag around the given user and may change and save that user. IAAccess is true
        /// on both API key paths and false on the cookie path.
        /// </summary>
        private async Task<myViewBag> CreateViewBag(TVTUser user, string logasEmail, bool IAAccess)
        {
            myViewBag v = new myViewBag();

            v.userEmail = user.email;
            v.logasEmail = logasEmail;

            v.BraraLinDir = Configuration.BraraLinDir;
            v.MediasDir = Configuration.MediasDir;
            v.applicationDir = Configuration.LocalDir;
            v.MediasURL = AppConfig.Configuration.mediasURL;
            v.tvtslideDir = AppConfig.Configuration.tvslideDir;
            v.tvtslideURL = AppConfig.Configuration.tvtslideURL;            
            v.IsAIAccess = IAAccess;


            v.tvtUser = user;
            // putArgument is called before any rights bits are read from the user, and
            // faitArgument before each save; the family account is handled the same way.
            v.tvtUser.putArgument();

            // check if familly member one has right to write
            bool lrhasRightToWrite = Utilities.BitUtils.getBitFromValue(v.tvtUser.webAccessRights, 30);
            // Bit 30 of webAccessRights decides who has write rights. If it is clear and Admin
            // holds a nonzero id, the user with that id is loaded. If that account has bit 30 set,
            // its settings are copied onto this user by UpdateFamillyInfosAsync.
            if (!lrhasRightToWrite)
            {
                if (v.tvtUser.Admin != 0)
                {

                    TVTUser? ltvtuser = await _userRepo.GetUserByIdAsync(v.tvtUser.Admin);

                    if (ltvtuser != null)
                    {
                        ltvtuser.putArgument();
                        lrhasRightToWrite = Utilities.BitUtils.getBitFromValue(ltvtuser.webAccessRights, 30);
                        // if family member has right update the user familly infos

                        if (lrhasRightToWrite)
                        {
                            // The returned bag is the same object; the copy changes v.tvtUser in
                            // place.
                            v = await UpdateFamillyInfosAsync(v, ltvtuser, v.tvtUser, null);
                        }
                    }
                }
            }

            // upate databaseUserType and tvtUser.webAccessRights if needed
            bool mediaLibraryCanUse = Utilities.BitUtils.getBitFromValue(v.tvtUser.webAccessRights, 20);
            // The low four bits give a value from 0 to 15; for example webAccessval1 = 37 gives 37
            // & 15 = 5, which skips the update. Any other value with bit 20 clear sets bit 20 and
            // saves the user.
            int databaseUserType = v.tvtUser.webAccessval1 & 15;
            if (databaseUserType != 5 && !mediaLibraryCanUse)
            {
                v.tvtUser.webAccessRights = Utilities.BitUtils.setValueFromBit(v.tvtUser.webAccessRights, 20, true);
                v.tvtUser.faitArgument();
                await _userRepo.UpdateUserAsync(v.tvtUser);
            }

            // if user is everywhere limited update user rights
            if (v.tvtUser.everyWhereLimitedUserSL != 0)
            {
                // These limited-user settings are applied after any save above and are not saved
                // here, so they only reach the session cache when the bag is serialized on the
                // cookie path.
                v.tvtUser.everyWhereLimitedUser = true;
                v.tvtUser.everyWhereLimitedUserLevel = v.tvtUser.everyWhereLimitedUserSL;
                v.tvtUser.webAccessRights = Utilities.BitUtils.setValueFromBit(v.tvtUser.webAccessRights, 2, true);
                v.tvtUser.everywhereUserType = 1;
                v.tvtUser.startingLevel = v.tvtUser.everyWhereLimitedUserSL;
                v.tvtUser.cannotSaveRights = true;
            }

            return v;
        }

        /// <summary>
        /// Copies the family account's settings onto user only when famillyUser.lastModified
        /// differs from user.lastModifiedFamily. Recording that timestamp makes later calls do
        /// nothing until the family account changes again. The bag v is returned unchanged; only
        /// user is changed.
        /// </summary>
        private async Task<myViewBag> UpdateFamillyInfosAsync(myViewBag v, TVTUser famillyUser, TVTUser user, string clientName)
        {
            // Set on every call, even when the timestamps match and nothing else is copied.
            user.familyCounter = famillyUser.Compteur;

            // if admin user has been modified
            if (famillyUser.lastModified != user.lastModifiedFamily)
            {
                user.lastModifiedFamily = famillyUser.lastModified;
                // Marks the member as changed at local time when the family data is applied.
                user.lastModified = DateTime.Now;
                AjouteDebug("updateFamillyInfos: for user " + user.email + " from family account " + famillyUser.Name);
                user.flag = famillyUser.flag;

                user.startingLevel = famillyUser.startingLevel;

                user.rightString = famillyUser.rightString;


                user.startingLevelDesigns = famillyUser.startingLevelDesigns;
                user.startingLevelVideos = famillyUser.startingLevelVideos;
                user.startingLevelGroups = famillyUser.startingLevelGroups;
                user.startingLevelTemplates = famillyUser.startingLevelTemplates;

                user.startingLevelTemplates1b = famillyUser.startingLevelTemplates1b;    // level for designer temaplates ('find for device')
                user.startingLevelTemplates1 = famillyUser.startingLevelTemplates1;

                user.startingLevelDatabase = famillyUser.startingLevelDatabase;        // level for database
                user.startingLevelMD = famillyUser.startingLevelMD;            // level for multi device
                user.startingLevelApplication = famillyUser.startingLevelApplication;     // level for application selection (tvtouchmenu)
                user.startingLevelCommands = famillyUser.startingLevelCommands;        // level for commands/apllications
                user.referencedUser = famillyUser.referencedUser;            // reference user own by the "real signage"
                user.dashboardNum = famillyUser.dashboardNum;
                user.startingLevelDashboard = famillyUser.startingLevelDashboard;
                user.startingLevelMessage = famillyUser.startingLevelMessage;

                // for scheduler
                user.bookingConfigurationNum = famillyUser.bookingConfigurationNum; // link to database froupment user reference

                // headlevel
                user.headLevel = famillyUser.headLevel;
                user.headLevelDesigns = famillyUser.headLevelDesigns;
                user.headLevelVideos = famillyUser.headLevelVideos;
                user.headLevelTemplates = famillyUser.headLevelTemplates;
                user.headLevelTemplates1b = famillyUser.headLevelTemplates1b;
                user.headLevelDatabase = famillyUser.headLevelDatabase;


                user.userType = famillyUser.userType;

                user.var1 = famillyUser.var1;
                user.var2 = famillyUser.var2;
                user.profilSignage = famillyUser.profilSignage;
                user.profilMessage = famillyUser.profilMessage;
                user.separateur = famillyUser.separateur;

                user.startingLevelmz = famillyUser.startingLevelmz;
                user.statsConfig = famillyUser.statsConfig;
                user.jobStats = famillyUser.jobStats;

                //Diagnostic
                user.webAccessFlag = famillyUser.webAccessFlag;

                // copy rights from family user
                user.webAccessRights = famillyUser.webAccessRights;
                // set bit 30 at false
                user.webAccessRights = Utilities.BitUtils.setValueFromBit(user.webAccessRights, 30, false);

                // let filterOnProductType independant from family user
                bool lv1 = Utilities.BitUtils.getBitFromValue(user.webAccessRights2, 3);
                // Bit 3 of webAccessRights2 is read before the overwrite and restored after it.
                // For example, a user bit of 1 and a family bit of 0 give 0 after the copy, and it
                // is set back to 1.
                user.webAccessRights2 = famillyUser.webAccessRights2;
                bool lv2 = Utilities.BitUtils.getBitFromValue(user.webAccessRights2, 3);
                if (lv2 != lv1)
                {
                    user.webAccessRights2 = Utilities.BitUtils.setValueFromBit(user.webAccessRights2, 3, lv1);
                }


                user.webAccessval1 = famillyUser.webAccessval1;
                user.webAccessS1 = famillyUser.webAccessS1;
                user.webAccessval2 = famillyUser.webAccessval2;
                user.webAccessS2 = famillyUser.webAccessS2;
                user.webAccessval3 = famillyUser.webAccessval3;
                user.webAccessS3 = famillyUser.webAccessS3;
                user.webAccessval4 = famillyUser.webAccessval4;
                user.webAccessS4 = famillyUser.webAccessS4;
                user.webAccessS5 = famillyUser.webAccessS5;
                user.webAccessS6 = famillyUser.webAccessS6;
                user.webAccessS7 = famillyUser.webAccessS7;
                user.webAccessS7i = famillyUser.webAccessS7i;
                user.webAccessS8 = famillyUser.webAccessS8;
                user.webAccessS8i = famillyUser.webAccessS8i;
                user.webAccessS8v = famillyUser.webAccessS8v;

                user.everywhereUserType = famillyUser.everywhereUserType;
                user.scheduleUserType = famillyUser.scheduleUserType;
                user.scheduleAdvancedMode = famillyUser.scheduleAdvancedMode;

                user.bookingEMail = famillyUser.bookingEMail;

                user.MicrosoftTenant = famillyUser.MicrosoftTenant;
                user.MicrosoftAppId = famillyUser.MicrosoftAppId;
                user.MicrosoftAppSecret = famillyUser.MicrosoftAppSecret;
                user.MicrosoftAuthority = famillyUser.MicrosoftAuthority;

                // filters for medias
                user.authorizeMediasDirectoryId1 = famillyUser.authorizeMediasDirectoryId1;
                user.authorizeMediasDirectoryId2 = famillyUser.authorizeMediasDirectoryId2;
                user.authorizeMediasDirectoryId3 = famillyUser.authorizeMediasDirectoryId3;

                // Scheduling
                user.slRightL1 = new List<QuaviZo.sources.SElementRights>();
                // Each entry is copied into a new SElementRights, so the user's list shares no
                // element objects with the family list. A null or empty family list leaves the
                // user with an empty list.
                if (famillyUser.slRightL1 != null && famillyUser.slRightL1.Count > 0)
                {
                    for (int i1 = 0; i1 < famillyUser.slRightL1.Count; i1++)
                    {
                        QuaviZo.sources.SElementRights raux = new QuaviZo.sources.SElementRights();
                        raux._right = famillyUser.slRightL1[i1]._right;
                        raux._userID = famillyUser.slRightL1[i1]._userID;
                        user.slRightL1.Add(raux);
                    }
                }

                // The same media-library rule as in CreateViewBag, applied to the copied rights
                // before saving. Copying from the family resets bit 20, so it has to be checked
                // again here.
                bool mediaLibraryCanUse = Utilities.BitUtils.getBitFromValue(user.webAccessRights, 20);
                int databaseUserType = user.webAccessval1 & 15;
                AjouteDebug("updateFamillyInfos mediaLibraryCanUse=" + mediaLibraryCanUse.ToString() + " databaseUserType=" + databaseUserType.ToString());
                if (databaseUserType != 5 && !mediaLibraryCanUse)
                {
                    AjouteDebug("update databaseUserType=true for user " + user.Name);
                    user.webAccessRights = Utilities.BitUtils.setValueFromBit(user.webAccessRights, 20, true);

                }
                // Prepares the user with faitArgument, saves it, then calls putArgument again so
                // the caller keeps reading its rights bits the same way as before the save.
                user.faitArgument();
                await _userRepo.UpdateUserAsync(user);
                user.putArgument();
            }
            return v;
        }

        
        /// <summary>
        /// Logs at Information level with a "ViewbagService:" prefix; every log line in this class
        /// goes through it.
        /// </summary>
        private void AjouteDebug(string msg)
        {
            _logger.LogInformation("ViewbagService:" + msg);
        }
    }
}
