/*
 * Builds the per-request user context (myViewBag) for the preparation API from token claims, and
 * supplies checks shared by the controller's actions: input string validation, email uniqueness,
 * CORS headers, and whether one user can reach another through the chain of Admin parent ids.
 * getViewBag looks first in the ASP.NET session, then in a JSON copy in the database keyed by the
 * token's jti claim, and only then loads the user by email. On that fresh build it applies
 * family-account inheritance through updateFamillyInfos and adjusts right bits, then writes the
 * result back to both stores. The directory fields are filled from the application's
 * "Configuration" object whenever they are still empty. The public actions return a profile name,
 * encrypted configured API keys and a cached value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.IO.Compression;
using System.Xml;
using System.Net.Http.Headers;
using System.Text;
using System.Configuration;
using System.Security.Claims;
using DorvoMex.Controllers;
using DorvoMex.Models;
using QuaviZo.sources;
using QuaviZo.Helper;
using Newtonsoft.Json;

using System.Threading.Tasks;
using System.ServiceProcess;

using System.Dynamic;
using System.DirectoryServices.AccountManagement;
using System.Data.SqlServerCe;
using System.Data;

using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using System.Net.Mail;
using Microsoft.Identity.Client;
using DDay.iCal;
using System.Net.Http.Formatting;
using Newtonsoft.Json.Linq;
using System.IdentityModel.Tokens.Jwt;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Caching;
using System.IO;
using DX = DevExpress.Spreadsheet;
using System.Web.SessionState;
using System.Net.NetworkInformation;
using Google.Authenticator;
using System.Xml.Serialization;
using Task = System.Threading.Tasks.Task;

namespace DorvoMex.Controllers
{
	public partial class PreparationApiController : ApiController
	{
		/// <summary>
		/// Requires a current HttpContext whose Application["Configuration"] holds a configuration
		/// object; each group of fields is loaded only while mediasDir or localDir is still the
		/// empty string.
		/// </summary>
		public PreparationApiController()
		{
			if (mediasDir == "")
			{
				configuration config = System.Web.HttpContext.Current.Application["Configuration"] as configuration;
				mediasDir = config.mediasDir;
				mediasURL = config.mediasURL;
				tvtslideDir = config.tvslideDir;
				tvtslideURL = config.tvtslideURL;
			}
			if (localDir == "")
			{
				configuration config = System.Web.HttpContext.Current.Application["Configuration"] as configuration;
				localDir = config.applicationDir;
				// BraraLinDir is the parent of applicationDir: for example C:\app\site gives
				// C:\app, while a trailing separator such as C:\app\site\ gives C:\app\site.
				BraraLinDir = System.IO.Path.GetDirectoryName(localDir);
			}
		}

		/// <summary>
		/// Returns false when newmail is already used by a conflicting user. For userType 0, a
		/// conflict is another userType-0 entry with that email and a different Compteur. For types
		/// 1 and 2, a conflict is any other Compteur with that email and the same Admin parent,
		/// whatever its type. Any other userType, or a null or empty list, gives true. The email
		/// comparison is exact and case-sensitive.
		/// </summary>
		bool verifieSiMailExiste(TVTUser u, List<TVTUser> userl, string newmail)
		{
			bool ok = true;
			switch (u.userType)
			{
				case 0:
					ok = true;
					if (userl != null && userl.Count > 0)
					{
						for (int i = 0; i < userl.Count; i++)
						{
							if (userl[i].email == newmail)
							{
								if (userl[i].Compteur != u.Compteur && userl[i].userType == 0)
								{
									ok = false;
									break;
								}
							}
						}
					}
					break;
				case 1:
				case 2:
					ok = true;
					if (userl != null && userl.Count > 0)
					{
						for (int i = 0; i < userl.Count; i++)
						{
							if (userl[i].Compteur == u.Compteur)
								continue;
							if (userl[i].email == newmail && userl[i].Admin == u.Admin)
							{
								ok = false;
								break;
							}
						}
					}
					break;
			}
			return ok;
		}

		/// <summary>
		/// Returns 0 to accept and -1 to reject. Null or empty is accepted only when
		/// canbeNullOrEmpty is true, and any one of the listed characters rejects the string: "Hall
		/// A" gives 0, while "A&amp;B" gives -1.
		/// </summary>
		int validateString(string name, bool canbeNullOrEmpty)
		{
			if (name == null || name == "")
			{
				if (canbeNullOrEmpty) return 0;
				return -1;
			}
			if (name.IndexOfAny(new char[] { '>', '<', '%', '&', '\'', '/', '"', '#', '¤' }) >= 0)
				return -1;
			return 0;
		}

		/// <summary>
		/// Stricter name check. It rejects null or empty, any '/', and any dot left after the last
		/// extension is removed, then allows only ASCII letters, digits, underscore and space. For
		/// example, "my file.png" gives 0, "a.b.png" gives -1 because "a.b" still has a dot, and
		/// ".png" gives -1 because the base name is empty.
		/// </summary>
		int validateString1(string name)
		{
			if (name == null || name == "")
				return -1;
			if (name.IndexOf('/') >= 0)
				return -1;
			name = System.IO.Path.GetFileNameWithoutExtension(name);
			if (name.IndexOf('.') >= 0)
				return -1;
			int len = name.Length;
			if (len == 0)
				return -1;
			for (int i = 0; i < len; i++)
			{
				bool valid = false;
				char c = name[i];
				if (c >= '0' && c <= '9') valid = true;
				if (c >= 'a' && c <= 'z') valid = true;
				if (c >= 'A' && c <= 'Z') valid = true;
				if (c == '_' || c == ' ') valid = true;
				if (!valid) return -1;
			}
			return 0;
		}

		/// <summary>
		/// Echoes the request Origin into Access-Control-Allow-Origin, with credentials allowed,
		/// only when it matches an entry of the comma-separated corsOrigin app setting,
		/// case-insensitively after trimming. Headers already present are left alone, so repeated
		/// calls add nothing, and every exception is swallowed so this step cannot fail the
		/// response.
		/// </summary>
		private void AddCorsHeaders(HttpResponseMessage response)
		{
			try
			{
				string origin = System.Web.HttpContext.Current?.Request?.Headers["Origin"];
				if (!string.IsNullOrEmpty(origin))
				{
					string corsOrigin = ConfigurationManager.AppSettings["corsOrigin"] ?? "";
					// For example, the setting "a, b" yields the entries "a" and "b". A missing
					// setting yields one empty entry, which no non-empty origin can match.
					List<string> allowedOrigins = corsOrigin.Split(',').Select(o => o.Trim()).ToList();
					if (allowedOrigins.Contains(origin, StringComparer.OrdinalIgnoreCase))
					{
						if (!response.Headers.Contains("Access-Control-Allow-Origin"))
						{
							response.Headers.Add("Access-Control-Allow-Origin", origin);
						}
						if (!response.Headers.Contains("Access-Control-Allow-Credentials"))
						{
							response.Headers.Add("Access-Control-Allow-Credentials", "true");
						}
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Same origin check as AddCorsHeaders, but the headers go on HttpContext.Current.Response
		/// rather than on an HttpResponseMessage. Without a current context it does nothing.
		/// </summary>
		private void AddCorsHeadersToHttpContext()
		{
			try
			{
				string origin = System.Web.HttpContext.Current?.Request?.Headers["Origin"];
				if (!string.IsNullOrEmpty(origin))
				{
					string corsOrigin = ConfigurationManager.AppSettings["corsOrigin"] ?? "";
					List<string> allowedOrigins = corsOrigin.Split(',').Select(o => o.Trim()).ToList();
					if (allowedOrigins.Contains(origin, StringComparer.OrdinalIgnoreCase))
					{
						HttpResponse response = System.Web.HttpContext.Current?.Response;
						if (response != null)
						{
							if (string.IsNullOrEmpty(response.Headers["Access-Control-Allow-Origin"]))
							{
								response.Headers.Add("Access-Control-Allow-Origin", origin);
							}
							if (string.IsNullOrEmpty(response.Headers["Access-Control-Allow-Credentials"]))
							{
								response.Headers.Add("Access-Control-Allow-Credentials", "true");
							}
						}
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Returns the myViewBag for the caller named by the token. It returns null when there is
		/// no context, user, claims, Name claim or jti claim, or when the user cannot be loaded.
		/// With loadHelper true, a bag that has no helper gets one from getDatabaseHelper, and null
		/// is returned if that also fails.
		/// </summary>
		private DorvoMex.Models.myViewBag getViewBag(bool loadHelper = true)
		{
			Models.myViewBag v1 = null;
			try
			{
				string identifier = "";

				string email = "";
				string userEmail = "";
				string userName = "";
				int asAdmin = 0;
				int asCountry = 0;
				string gender = "";

				if (System.Web.HttpContext.Current == null)
				{
					AjouteDebug("getViewBag no context!!");
					return null;
				}
				if (System.Web.HttpContext.Current.User == null)
				{
					AjouteDebug("getViewBag no context!!");
					return null;
				}

				// The cast throws if the identity is not a ClaimsIdentity; the outer catch then
				// logs the error and returns the still-null v1.
				ClaimsIdentity claimsIdentity = (ClaimsIdentity)System.Web.HttpContext.Current.User.Identity;
				if (claimsIdentity != null && claimsIdentity.Claims!=null)
				{
					var claims = claimsIdentity.Claims;
					Claim claim = ((ClaimsIdentity)System.Web.HttpContext.Current.User.Identity).FindFirst(ClaimTypes.Name);
					if (claim != null && claim.Value!=null)
					{
						email = claim.Value;
					}
					else
					{
						AjouteDebug("!!!! no email in token");
					}

					// The jti value keys both the session entry and the database copy, so each
					// token has its own cached bag.
					claim = ((ClaimsIdentity)System.Web.HttpContext.Current.User.Identity).FindFirst("jti");
					if (claim != null && claim.Value != null)
					{
						identifier = claim.Value;
					}
					else
					{
						AjouteDebug("!!!! no email in token");
					}
					// The GivenName value is stored as logasEmail, and only on a fresh build.
					claim = ((ClaimsIdentity)System.Web.HttpContext.Current.User.Identity).FindFirst(ClaimTypes.GivenName);
					if (claim != null && claim.Value!=null)
					{
						userEmail = claim.Value;
					}

					// A numeric NameIdentifier selects the Admin-scoped user lookup below; an
					// unparsable value leaves asAdmin at 0. Country value 2 later enables the
					// technician path, and Gender supplies the number that path uses.
					claim = ((ClaimsIdentity)System.Web.HttpContext.Current.User.Identity).FindFirst(ClaimTypes.NameIdentifier);
					if (claim != null && claim.Value!=null)
					{
						try
						{
							asAdmin = int.Parse(claim.Value);
						}
						catch {};
					}
					claim = ((ClaimsIdentity)System.Web.HttpContext.Current.User.Identity).FindFirst(ClaimTypes.Country);
					if (claim != null && claim.Value!=null)
					{
						try
						{
							asCountry = int.Parse(claim.Value);
						}
						catch { };
					}
					claim = ((ClaimsIdentity)System.Web.HttpContext.Current.User.Identity).FindFirst(ClaimTypes.Gender);
					if (claim != null && claim.Value != null)
					{
						try
						{
							gender = claim.Value.ToString();
						}
						catch { };
					}
				}
				else
				{
					AjouteDebug("!!!! getViewBag viewbag is null !!! identity.Claims=null");
					return null;
				}

				QuaviZo.Helper.helper helper = null;
				// Both values are needed: email identifies the user row, and identifier keys the
				// caches.
				if (email == "" || identifier=="")
				{
					return null;
				}
				if (System.Web.HttpContext.Current.Session != null)
				{
					if (System.Web.HttpContext.Current.Session["myViewBag" + identifier] != null)
					{
						v1 = System.Web.HttpContext.Current.Session["myViewBag" + identifier] as Models.myViewBag;

					}
				}
				// Session miss, so try the JSON copy in the database; a successful deserialisation
				// gets the newly created helper attached. A bag that comes from here skips every
				// rights adjustment below and is not put back into the session.
				if (v1 == null)
				{
					helper = getDatabaseHelper();
					string s = helper.TVT.tvtEVW.ViewbagGetFromDatabaseSQL(identifier);
					if(string.IsNullOrEmpty(s))
					{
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
							v1 = JsonConvert.DeserializeObject<Models.myViewBag>(s, settings);
							if (v1 == null)
							{
								AjouteDebug("getViewBag SQL v=null due to serialization problems");
							}
							else
							{
								v1.myTVTHelper = helper;
							}
						}
						catch (Exception ex)
						{
							AjouteDebug("getViewBag exception SQL: " + ex.Message);
							v1 = null;
						}
					}
				}
				if (v1 == null)
				{
					v1 = new Models.myViewBag();
					v1.userEmail = email;
					v1.logasEmail = userEmail;
					v1.ipAddress = GetClientIpAddress();

					// The helper created for the database attempt is reused when it exists.
					if (helper == null) helper = getDatabaseHelper();
					if (helper != null)
					{
						v1.myTVTHelper = helper;
						try
						{
							AjouteDebug("getViewBag looking for "+v1.userEmail + " admin=" + asAdmin);
							// A non-zero Admin claim looks the user up with type 2 under that
							// Admin; otherwise the lookup uses type 0 and Admin 0, so the same
							// email can resolve to different accounts.
							if (asAdmin != 0)
							{
								v1.tvtUser = v1.myTVTHelper.TVT.tvtEVW.getTVTUserSQL(v1.userEmail, 2, asAdmin);
							}
							else
							{
								v1.tvtUser = v1.myTVTHelper.TVT.tvtEVW.getTVTUserSQL(v1.userEmail, 0, 0);
							}

							if (v1.tvtUser == null)
							{
								AjouteDebug("getViewBag cannot get BraraLin user "+v1.userEmail);
								return null;
							}
							if (v1.tvtUser != null)
							{
								v1.tvtUser.putArgument();
								// When bit 30 is clear and the user has an Admin parent, the
								// parent is loaded. If the parent's bit 30 is set, it is logged as
								// a family account and its settings are copied into this user
								// through updateFamillyInfos, which also saves them.
								bool didit = v1.myTVTHelper.getBitFromValue(v1.tvtUser.webAccessRights, 30);
								if (!didit)
								{
									if (v1.tvtUser.Admin != 0)
									{
										TVTUser famillyUser = v1.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(v1.tvtUser.Admin);
										if (famillyUser != null)
										{
											famillyUser.putArgument();
											didit = v1.myTVTHelper.getBitFromValue(famillyUser.webAccessRights, 30);
											if (didit)
											{
												AjouteDebug("getViewBag familly account found for user "+famillyUser.Name+ " email="+famillyUser.email+" id="+famillyUser.Compteur+" for user="+v1.tvtUser.email);
												updateFamillyInfos(v1, famillyUser, v1.tvtUser, null);
											}
										}
									}
								}
								
								// ajouté le 09/10/25 car avant les comptes existants n'avaient pas le droit biblio pour que les familles ne le transmettent pas mais apres ça bloque la lecture des bibliothéques, du coup là on active le droit biblio si pas fait et pas Admin
								bool mediaLibraryCanUse = v1.myTVTHelper.getBitFromValue(v1.tvtUser.webAccessRights, 20);

								// The low nibble of webAccessval1 is the database user type. For
								// every type except 5, bit 20 (mediaLibraryCanUse) is switched on
								// and the user is saved. For example, 0x23 gives type 3, so the
								// bit is set, while 0x15 gives type 5 and is left unchanged.
								int databaseUserType = (v1.tvtUser.webAccessval1 & 0xF);
								if (databaseUserType != 5)
								{
									if (!mediaLibraryCanUse)
									{
										v1.tvtUser.webAccessRights = v1.myTVTHelper.setValueFromBit(v1.tvtUser.webAccessRights, 20, true);
										// faitArgument runs before TVTUserUpdate here, in the same
										// order updateFamillyInfos uses.
										v1.tvtUser.faitArgument();
										v1.myTVTHelper.TVT.tvtEVW.TVTUserUpdate(v1.tvtUser);
									}
								}
								// A non-zero everyWhereLimitedUserSL makes the user a limited
								// everywhere user that starts at that level, sets bit 2 and sets
								// cannotSaveRights. Unlike the bit 20 change, none of this is
								// saved with TVTUserUpdate here.
								if (v1.tvtUser.everyWhereLimitedUserSL != 0)
								{
									v1.tvtUser.everyWhereLimitedUser = true;
									v1.tvtUser.everyWhereLimitedUserLevel = v1.tvtUser.everyWhereLimitedUserSL;
									v1.tvtUser.webAccessRights = v1.myTVTHelper.setValueFromBit(v1.tvtUser.webAccessRights, 2, true);
									v1.tvtUser.everywhereUserType = 1;
									v1.tvtUser.startingLevel = v1.tvtUser.everyWhereLimitedUserSL;  // important ne pas supprimer ca permet de travailler dans la bonne section
									v1.tvtUser.cannotSaveRights = true;
								}

								// particular case here to manage EVW access for technicians for analytics section
								if (asCountry == 2)
								{
									// The Gender value is parsed as an id and passed to
									// getEveryWhereTechnicienSQL with "" and 4. If any returned
									// entry has userLevelId equal to this user's Compteur, the bag
									// receives the extra rights below. A parse failure or a lookup
									// exception leaves doit false.
									bool doit = false;
									int gender1 = 0;
									try
									{
										gender1 = int.Parse(gender);
										List<EveryWhereTechnicien> l = v1.myTVTHelper.TVT.tvtEVW.getEveryWhereTechnicienSQL(gender1, "", 4);

										if (l != null)
										{
											if (l.Count > 0)
											{
												for (int i = 0; i < l.Count; i++)
												{
													if (l[i].userLevelId == v1.tvtUser.Compteur)
													{
														doit = true;
													}
												}
											}
										}
									}
									catch { };
									AjouteDebug("getViewBag specialMode=2 for user " + v1.tvtUser.email + " doitt=" + doit);
									if (doit)
									{
										// specfic privileges here for 
										v1.tvtUser.webAccessRights = v1.myTVTHelper.setValueFromBit(v1.tvtUser.webAccessRights, 2, true);
										v1.tvtUser.webAccessRights = v1.myTVTHelper.setValueFromBit(v1.tvtUser.webAccessRights, 24, true);
										v1.tvtUser.everywhereUserType = 0; // Admin
										v1.tvtUser.cannotSaveRights=true;	
										v1.tvtUser.R.rights[41] = 1;
										// Keeps the low nibble, adds 1 and drops every higher bit.
										// For example, 0x25 becomes 0x5 + 1 = 0x6, so the type
										// nibble changes as well.
										v1.tvtUser.webAccessval1 = (v1.tvtUser.webAccessval1 & 0xF) + 1;

									}
								}
							}
						}
						catch(Exception e)
						{
							AjouteDebug("getViewBag exception: " + e.Message);
							// An exception after the user has loaded still returns the partly
							// adjusted bag, and that bag is cached below.
							if (v1.tvtUser == null) return null;
						}
					}
					else
					{
						AjouteDebug("getViewBag cannot load datas from database");
						return null;
					}
					// The database copy expires after 8 hours and is skipped for one service
					// account. Because the email is lowercased before the comparison, case
					// variants of that account are skipped too.
					if (System.Web.HttpContext.Current.Session != null) System.Web.HttpContext.Current.Session["myViewBag"+identifier] = v1;
					if (v1.tvtUser.email.ToLower() != "service@mailhost.example")
					{
						// we don't store in sql viewbag for service@mailhost.example
						var settings = new JsonSerializerSettings
						{
							ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
							NullValueHandling = NullValueHandling.Ignore
						};

						var expiry = TimeSpan.FromHours(8);
						string v1s = JsonConvert.SerializeObject(v1, Newtonsoft.Json.Formatting.None, settings);
						v1.myTVTHelper.TVT.tvtEVW.ViewbagStoreInDatabaseSQL(identifier, v1.userEmail, v1.tvtUser.Compteur, v1s, expiry);
					}

				}

				if (v1 != null)
				{
					if (loadHelper)
					{
						if (v1.myTVTHelper == null)
						{
							v1.myTVTHelper = getDatabaseHelper();
							if (v1.myTVTHelper == null)
							{
								AjouteDebug("getViewBag cannot get helper. return null");
								return null;
							}
						}
					}
				}
				else
				{
					AjouteDebug("getViewBag == null !!!");
				}

				return v1;
			}
			catch (Exception e1)
			{
				AjouteDebug("getViewBag exception: " + e1.Message);
			}
			return v1;
		}

		/// <summary>
		/// Returns the first X-Forwarded-For entry, trimmed, when that header is present. Otherwise
		/// it returns REMOTE_ADDR, falling back to UserHostAddress. For example, a header listing
		/// client then proxy gives the client entry. The result is the empty string when there is
		/// no context or an error occurs.
		/// </summary>
		private string GetClientIpAddress()
		{
			try
			{
				var ctx = System.Web.HttpContext.Current;
				if (ctx != null)
				{
					// Prioritize X-Forwarded-For if behind a proxy
					var xff = ctx.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
					if (!string.IsNullOrEmpty(xff))
					{
						var first = xff.Split(',')[0];
						if (first != null) return first.Trim();
					}
					return ctx.Request.ServerVariables["REMOTE_ADDR"] ?? ctx.Request.UserHostAddress;
				}
			}
			catch (Exception ex)
			{
				AjouteDebug("GetClientIpAddress exception: " + ex.Message);
			}
			return string.Empty;
		}

		/// <summary>
		/// Sets familyCounter on every call, but copies and saves the family account's settings
		/// only when the family's lastModified differs from user.lastModifiedFamily, so an
		/// unchanged family causes no write. After copying it saves the user, runs putArgument
		/// again and records a reason through saveNorvanixReason with clientName.
		/// </summary>
		void updateFamillyInfos(myViewBag v, TVTUser famillyUser, TVTUser user, string clientName)
		{
			//updates user informations if familly user account lastmodified <>user lastModify
			user.familyCounter = famillyUser.Compteur;

			if (famillyUser.lastModified != user.lastModifiedFamily)
			{
				user.lastModifiedFamily = famillyUser.lastModified;
				user.lastModified = DateTime.Now;
				AjouteDebug("updateFamillyInfos: for user " + user.email + " from family account " + famillyUser.Name);

				user.flag = famillyUser.flag;
				user.startingLevel = famillyUser.startingLevel;
				user.rightString = famillyUser.rightString;
				user.startingLevelDesigns = famillyUser.startingLevelDesigns;
				user.startingLevelVideos = famillyUser.startingLevelVideos;
				user.startingLevelGroups = famillyUser.startingLevelGroups;
				user.startingLevelTemplates = famillyUser.startingLevelTemplates;
				user.startingLevelTemplates1b = famillyUser.startingLevelTemplates1b;
				user.startingLevelTemplates1 = famillyUser.startingLevelTemplates1;
				user.startingLevelDatabase = famillyUser.startingLevelDatabase;
				user.startingLevelMD = famillyUser.startingLevelMD;
				user.startingLevelApplication = famillyUser.startingLevelApplication;
				user.startingLevelCommands = famillyUser.startingLevelCommands;
				user.referencedUser = famillyUser.referencedUser;
				user.dashboardNum = famillyUser.dashboardNum;
				user.startingLevelDashboard = famillyUser.startingLevelDashboard;
				user.startingLevelMessage = famillyUser.startingLevelMessage;
				user.bookingConfigurationNum = famillyUser.bookingConfigurationNum;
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
				user.webAccessFlag = famillyUser.webAccessFlag;
				user.webAccessRights = famillyUser.webAccessRights;
				// Clearing bit 30 on the member means getViewBag finds it clear and consults the
				// family account again on later fresh builds.
				user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 30, false);

				// s1 is read before webAccessRights2 is overwritten; if the copy changes bit 3,
				// the user's previous value is restored.
				bool s1 = v.myTVTHelper.getBitFromValue(user.webAccessRights2, 3);
				user.webAccessRights2 = famillyUser.webAccessRights2;
				bool s2 = v.myTVTHelper.getBitFromValue(user.webAccessRights2, 3);
				// we keep the auto setting
				if (s2 != s1)
				{
					user.webAccessRights2 = v.myTVTHelper.setValueFromBit(user.webAccessRights2, 3, s1);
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
				user.authorizeMediasDirectoryId1 = famillyUser.authorizeMediasDirectoryId1;
				user.authorizeMediasDirectoryId2 = famillyUser.authorizeMediasDirectoryId2;
				user.authorizeMediasDirectoryId3 = famillyUser.authorizeMediasDirectoryId3;
				// The list is rebuilt from new SElementRights objects, so later edits to the
				// user's list leave the family user's entries untouched.
				user.slRightL1 = new List<SElementRights>();
				if (famillyUser.slRightL1 != null && famillyUser.slRightL1.Count > 0)
				{
					for (int i = 0; i < famillyUser.slRightL1.Count; i++)
					{
						SElementRights esr = new SElementRights();
						esr._right = famillyUser.slRightL1[i]._right;
						esr._userID = famillyUser.slRightL1[i]._userID;
						user.slRightL1.Add(esr);
					}
				}

				// Same rule as in getViewBag: bit 20 is forced on unless the copied type nibble is
				// 5.
				bool bs = v.myTVTHelper.getBitFromValue(user.webAccessRights, 20);
				int val = (user.webAccessval1 & 0xF);
				AjouteDebug("updateFamillyInfos mediaLibraryCanUse="+bs+" databaseUserType=" + val);
				if(val != 5)
				{
					if (!bs)
					{
						AjouteDebug("update databaseUserType=true for user " + user.Name);
						user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 20, true);  // modif 23/04/2024 car sinon on bloque l'accés à addons réservés admin biblio
					}
				}
				user.faitArgument();
				v.myTVTHelper.TVT.tvtEVW.TVTUserUpdate(user);
				user.putArgument();
				string s = "update family info for " + user.email + " from " + famillyUser.email;
				saveNorvanixReason(s, clientName);
			}
		}

		/// <summary>
		/// Returns the caller's non-empty webAccessS2. Failing that, it returns the first non-empty
		/// webAccessS2 found while walking up Admin parents, at most 20 steps. Otherwise, including
		/// when there is no bag, it returns "default". A missing parent ends the walk.
		/// </summary>
		[System.Web.Http.AuthorizeAttribute]
		[System.Web.Http.HttpGetAttribute]
		public string getUserProfile()
		{
			DorvoMex.Models.myViewBag v = getViewBag();
			if (v == null)
			{
				return "default";
			}

			if (v.tvtUser.webAccessS2 != "")
				return v.tvtUser.webAccessS2;

			// gestion famille (au 1er niveau on a pas de profil pour recuperer (le profil subtile ne marche que pour les comptes hérités)
			int nb = 0;
			int admin = v.tvtUser.Admin;
			while (admin != 0 && nb < 20)
			{
				TVTUser p = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(admin);
				if (p != null)
				{
					p.putArgument();
					if (p.webAccessS2 != "")
					{
						return p.webAccessS2;
					}
					admin = p.Admin;
				}
				else
				{
					admin = 0;
				}
				nb++;
			}
			return "default";
		}

		/// <summary>
		/// Decides whether the caller in v may act on user u; the caller itself always qualifies.
		/// With bit 16 and no Admin of its own, the caller reaches anyone. With bit 16 and an
		/// Admin, u is reachable when the caller's parent is one of u's ancestors. Without bit 16,
		/// the caller must itself be one of u's ancestors. A null u, a missing ancestor, the
		/// 20-level cap or an exception gives false.
		/// </summary>
		bool verifieSiUserEstAccessible(myViewBag v, TVTUser u)
		{
			try
			{
				if (u == null) return false;
				string s = u.email;
				if (u.Compteur == v.tvtUser.Compteur)
					return true;
				// fix pour que les comptes evw plus limité puissent créer des comptes limités
				bool right = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, 16);

				if (right)
				{
					// partie subtile il faut partir sur u (s'il est spécialement hérité) montant dans ses parents
					// si on trouve cet utilisateur alors on a le droit d'y acceder
					if (v.tvtUser.Admin == 0)
					{
						// cet utilisateur a le droit car il n'a pas de level d'héritage ca rarissime...
						return true;
					}
					int nb = 0;
					int admin = u.Admin;
					while (admin != 0 && nb < 20)
					{
						TVTUser p = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(admin);
						if (p != null)
						{
							if (p.Compteur == v.tvtUser.Admin)
							{
								return true;
							}
							admin = p.Admin;
						}
						else
						{
							return false;
						}
						nb++;
					}
				}
				else
				{
					// partie simple on recupere l'ascendance de l'utilisateur s'il est supérieur ou egale a u alors on autorise
					if (u.Admin == 0)
					{
						AjouteDebug("loagAs no admin for user id=" + u.Compteur);
						return false;
					}
					// For example, take caller 5, u with Admin 8, and user 8 with Admin 5. The
					// first lookup returns 8, which does not match; the second returns 5, so the
					// result is true.
					int nb = 0;
					int admin = u.Admin;
					while (admin != 0 && nb < 20)
					{
						TVTUser p = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(admin);
						if (p != null)
						{
							if (p.Compteur == v.tvtUser.Compteur)
							{
								return true;
							}
							admin = p.Admin;
						}
						else
						{
							return false;
						}
						nb++;
					}

				}

			}
			catch (Exception e)
			{
				AjouteDebug("verifieSiUserEstAccessible Exception error:" + e.Message.ToString());

			}
			return false;
		}

		/// <summary>
		/// Puts val in the first empty slot of the three inherited directory slots, unless a slot
		/// already holds it; when all three hold other values, val is dropped.
		/// </summary>
		void ajouteAuthorizeMediasDirectoryIdHerited(myViewBag v, TVTUser u, int val)
		{
			if (u.authorizeMediasDirectoryId1Herited == val) return;
			if (u.authorizeMediasDirectoryId2Herited == val) return;
			if (u.authorizeMediasDirectoryId3Herited == val) return;

			if (u.authorizeMediasDirectoryId1Herited == 0)
			{
				u.authorizeMediasDirectoryId1Herited = val;
			}
			else if (u.authorizeMediasDirectoryId2Herited == 0)
			{
				u.authorizeMediasDirectoryId2Herited = val;
			}
			else if (u.authorizeMediasDirectoryId3Herited == 0)
			{
				u.authorizeMediasDirectoryId3Herited = val;
			}
		}

		/// <summary>
		/// Builds a search result for user and appends it to source unless an entry with the same
		/// id already exists. A null source becomes a new list, so callers must use the returned
		/// list. putArgument and chargeRights run first so that R reflects rightString.
		/// </summary>
		static List<userSearchResult> ajouteAListeUser(myViewBag v, TVTUser user, List<userSearchResult> source, string fullname)
		{
			// si le user existe pas on l'ajoute dans la liste

			userSearchResult r = new userSearchResult();
			r.id = user.Compteur;
			r.name = user.Name;
			r.email = user.email;
			r.level = fullname;

			user.putArgument();
			user.R.chargeRights(user.rightString);

			// A set R.rights[41] gives "r_admin" alone; otherwise the labels for bits 24, 2, 4 and
			// 3 are joined with '|'.
			if (user.R.rights[41] != 0)
			{
				r.rights = "r_admin";
				
			}
			else
			{
				bool right = v.myTVTHelper.getBitFromValue(user.webAccessRights, 24);
				if (right)
				{
					if (user.scheduleUserType == 0 || user.scheduleUserType == 1)
					{
						r.rights = "r_schedule";
					}
				}
				right = v.myTVTHelper.getBitFromValue(user.webAccessRights, 2);
				if (right)
				{
					if (user.everywhereUserType == 0 || user.everywhereUserType == 1)
					{
						if (r.rights != "") r.rights += "|";
						r.rights += "r_everyw";

					}
				}
				right = v.myTVTHelper.getBitFromValue(user.webAccessRights, 4);
				if (right)
				{
					if (r.rights != "") r.rights += "|";
					r.rights += "r_userm";
				}

				right = v.myTVTHelper.getBitFromValue(user.webAccessRights, 3);
				if (right)
				{
					// The second nibble of webAccessval1 selects the booking label: 0x12 gives 1
					// (r_bookingAdmin), 0x25 gives 2 (r_bookingModer), and other values add
					// nothing.
					int appointmentsUserType = (user.webAccessval1 & 0xF0) / 0x10;
					if (appointmentsUserType == 1)
					{
						if (r.rights != "") r.rights += "|";
						r.rights += "r_bookingAdmin";

					}
					else if (appointmentsUserType == 2)
					{
						if (r.rights != "") r.rights += "|";
						r.rights += "r_bookingModer";
					}
				}
			}
			if (source == null)
			{
				source = new List<userSearchResult>();
				source.Add(r);
			}
			else
			{
				bool exists = source.Any(cus => cus .id == user.Compteur);
				if (!exists)
				{
					source.Add(r);
				}
			}
			return source;
		}

		/// <summary>
		/// Only names in AllowedKeys are served. The app setting value is encrypted with
		/// EncryptStringToBytes using the key and IV bytes built below, then returned as Base64.
		/// The result is "Error" for a name that is not allowed or not set, and null if encryption
		/// returns null.
		/// </summary>
		[System.Web.Http.AuthorizeAttribute]
		[System.Web.Http.HttpPostAttribute]
		public string GetApiKey(string keyName)
		{

			if (!AllowedKeys.Contains(keyName))
				return "Error";

			string s = ConfigurationManager.AppSettings[keyName];
			if (string.IsNullOrEmpty(s))
				return "Error";
			// Clé de cryptage
			byte[] passe = Encoding.UTF8.GetBytes("KEY_PLACEHOLDER_");
			byte[] iv = Encoding.UTF8.GetBytes("IV_PLACEHOLDER__");
			byte[] encryptedClear = EncryptStringToBytes(s, passe, iv);
			if (encryptedClear == null) return null;
			s = Convert.ToBase64String(encryptedClear);
			return s;

		}

		/// <summary>
		/// Collects every allowed key that has a non-empty setting into a dictionary, serialises it
		/// with SerializeObject and encrypts it the same way as GetApiKey. Keys that are not set
		/// are left out rather than reported.
		/// </summary>
		[System.Web.Http.AuthorizeAttribute]
		[System.Web.Http.HttpPostAttribute]
		public string GetAllApiKeys()
		{
			Dictionary<string, string> d = new Dictionary<string, string>();
			foreach (string keyName in AllowedKeys)
			{
				string s = ConfigurationManager.AppSettings[keyName];
				if (!string.IsNullOrEmpty(s))
				{
					d.Add(keyName, s);
				}
			}
			string dictionaryString = SerializeObject(d);
			// On crypte le résultat
			byte[] passe = Encoding.UTF8.GetBytes("KEY_PLACEHOLDER_");
			byte[] iv = Encoding.UTF8.GetBytes("IV_PLACEHOLDER__");
			byte[] encryptedClear = EncryptStringToBytes(dictionaryString, passe, iv);
			if (encryptedClear == null) return null;
			dictionaryString = Convert.ToBase64String(encryptedClear);
			return dictionaryString;
		}

		/// <summary>
		/// Returns the string stored in Cache under CacheKey. The result is null when the entry is
		/// absent or not a string, and "Error" only when the lookup throws.
		/// </summary>
		[System.Web.Http.AuthorizeAttribute]
		[System.Web.Http.HttpPostAttribute]
		public string CheckUpdatedDatas(string CacheKey)
		{
			try
			{
				string val = Cache.Get(CacheKey) as string;
				AjouteDebug("CheckUpdatedDatas string=" + CacheKey + " value" + val);
				return val;
			}
			catch (Exception ex)
			{
				AjouteDebug("CheckUpdatedDatas error=" + ex.Message);
			}
			return "Error";
		}
	}
}
