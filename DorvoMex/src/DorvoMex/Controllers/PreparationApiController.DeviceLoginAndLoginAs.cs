/*
 * Handles device and session logins, switching into another user's account ("loagAs"), and issuing
 * a new API key for a target user. LoginDevice and LoginS trim the three command fields and pass
 * them to Login0 as username, password and second factor. storeAPIKey and loagAs both check the
 * caller's rights, load the target user by id and confirm it is reachable through
 * verifieSiUserEstAccessible. loagAs then clears the cached session view bag, writes a log entry
 * and returns a token response for the target. waitSomeTime pads an elapsed time with a sleep.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Security;
using System.DirectoryServices.AccountManagement;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using DorvoMex.Models;

using System.Net.Http.Formatting;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
		/// <summary>
		/// Reports its result through the returned tvtParams rather than by throwing: var1 carries
		/// the target user id, and command1 carries either "OK" or an error text.
		/// </summary>
		private QuaviZo.sources.TVTAwesomiumParams storeAPIKey(myViewBag v, QuaviZo.sources.TVTAwesomiumParams tvtParams)
		{
			try
			{
				//tvtParams is well defined here
				int idToConnect = tvtParams.var1;

				// A caller whose right 41 is zero is refused before the target is even looked up.
				if (v.tvtUser.R.rights[41] == 0)
				{
					AjouteDebug("storeAPIKey error1");
					tvtParams.command1 = "Error : not Authorized";
					return tvtParams;
				}

				QuaviZo.sources.TVTUser connectedUser = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(idToConnect);
				if (connectedUser == null)
				{
					AjouteDebug("storeAPIK error cannot get TVTools user for id=" + idToConnect);
					tvtParams.command1 = "Error : not Authorized";
					return tvtParams;
				}

				//ON VERIFIE QUE LE USER EST  BIEN DANS NOTRE STRUCTURE
				AjouteDebug("storeAPIK for user=" + connectedUser.email);
				// The target's arguments and rights are loaded from its rightString before the
				// accessibility check below.
				connectedUser.putArgument();
				connectedUser.R.chargeRights(connectedUser.rightString);

				AjouteDebug("storeAPIK get rightString=" + connectedUser.rightString);
				bool diffuseurAccessible = verifieSiUserEstAccessible(v, connectedUser);
				if (diffuseurAccessible == false)
				{
					AjouteDebug("storeAPIKey not authorized for user " + connectedUser.email);
					tvtParams.command1 = "Error : not Authorized";
					return tvtParams;
				}

				// command1 is set to "OK" before the key is generated and stored, so if either
				// step throws, the catch block overwrites it with the exception message.
				tvtParams.command1 = "OK";

				string apiKey = GenerateApiKey(64, false);

				// on stock le nouvel APIKey
				v.myTVTHelper.TVT.tvtEVW.TVTUserUpdateAPIKeySQL(connectedUser.Compteur,apiKey);

				tvtParams.command2 = apiKey;
				// Only a short prefix goes back for display: a 64-character key starting "abcd"
				// becomes "abcd...", while a key of four characters or fewer is shown whole.
				tvtParams.command3 = apiKey.Length <= 4 ? apiKey : apiKey.Substring(0, 4) + "...";
				AjouteDebug("storeAPIKey command3=" + tvtParams.command3);
				return tvtParams;
			}
			catch (System.Exception e1)
			{
				AjouteDebug("storeAPIKey Exception error:" + e1.Message.ToString());
				tvtParams.command1 = "Error: " + e1.Message.ToString();
			}
			return tvtParams;
		}

		[HttpPost]
		public async Task<IHttpActionResult> LoginDevice(QuaviZo.sources.TVTAwesomiumParams tvtParams)
		{
			// A missing body yields null instead of an action result.
			if (tvtParams == null) return null;
			// Only non-empty fields are trimmed, so null values stay null.
			if (tvtParams.command1 != null && tvtParams.command1 != "")
				tvtParams.command1 = tvtParams.command1.Trim();
			if (tvtParams.command2 != null && tvtParams.command2 != "")
				tvtParams.command2 = tvtParams.command2.Trim();
			if (tvtParams.command3 != null && tvtParams.command3 != "")
				tvtParams.command3 = tvtParams.command3.Trim();
			string username = tvtParams.command1;
			string password = tvtParams.command2;
			string twoFactor = tvtParams.command3;
			// A device login always passes 0 as the last argument to Login0, whereas LoginS takes
			// that value from var1.
			return await Login0(username, password, twoFactor, 0);
		}

		[HttpPost]
		public async Task<IHttpActionResult> LoginS(QuaviZo.sources.TVTAwesomiumParams tvtParams)
		{
			if (tvtParams == null) return null;
			if (tvtParams.command1 != null && tvtParams.command1 != "")
				tvtParams.command1 = tvtParams.command1.Trim();
			if (tvtParams.command2 != null && tvtParams.command2 != "")
				tvtParams.command2 = tvtParams.command2.Trim();
			if (tvtParams.command3 != null && tvtParams.command3 != "")
				tvtParams.command3 = tvtParams.command3.Trim();

			string username = tvtParams.command1;
			string password = tvtParams.command2;
			string twoFactor = tvtParams.command3;
			int admin = tvtParams.var1;
			return await Login0(username, password, twoFactor, admin);
		}

		[Authorize]
		[HttpGet]
		public IHttpActionResult loagAs(int id)
		{
			try
			{
				AjouteDebug("loagAs id=" + id);
				if (id == 0)
					return Unauthorized();
				var v = getViewBag(true);

				if (v == null)
					return Unauthorized();

				// isIn selects the path below: 0 means no special route, 1 means the caller's
				// email is in the demo account list, and 2 means the target appears in the
				// caller's technician records. If both apply, 2 overwrites 1.
				int isIn = 0;
				//ici teste si super diffuseur ne critique pas l'acces a une socièté
				if (v.tvtUser.Compteur == id)
				{
					AjouteDebug("loagAs return A1");
					return Unauthorized();
				}

				AjouteDebug("loagAs v.tvtUser.email=" + v.tvtUser.email);
				if (v.tvtUser.email.Contains("@partner.example"))
				{
					AjouteDebug("loagAs zenbetec trouvé");
					QuaviZo.sources.configuration conf = System.Web.HttpContext.Current.Application["Configuration"] as QuaviZo.sources.configuration;
					string mediasURL = conf.mediasURL.ToLower();
					// The demo list is checked only for partner-domain callers on one of two
					// servers. It is loaded lazily when still null and compared
					// case-insensitively.
					if (mediasURL.Contains("main-server.example") || mediasURL.Contains("demo-server.example"))
					{
						AjouteDebug("loagAs P1");
						if (comptesDemoZenbetecL == null)
						{
							comptesDemoZenbetec();
						}
						if (comptesDemoZenbetecL != null)
						{
							AjouteDebug("loagAs P2");
							if (comptesDemoZenbetecL.Count > 0)
							{
								for (int i = 0; i < comptesDemoZenbetecL.Count; i++)
								{
									if (comptesDemoZenbetecL[i].ToLower() == v.tvtUser.email.ToLower())
									{
										AjouteDebug("loagAs: comptesDemoZenbetecL trouvé id=" + id);
										isIn = 1;
										break;
									}
								}
							}
						}
					}
				}

				// Without right 41, the target id must match a userLevelId in the caller's level-4
				// technician records; otherwise the request is refused unless isIn is already 1.
				if (v.tvtUser.R.rights[41] == 0)
				{
					List<QuaviZo.sources.EveryWhereTechnicien> lt = v.myTVTHelper.TVT.tvtEVW.getEveryWhereTechnicienSQL(v.tvtUser.Compteur, "", 4);

					if (lt != null)
					{
						if (lt.Count > 0)
						{
							for (int i = 0; i < lt.Count; i++)
							{
								if (lt[i].userLevelId == id)
								{
									isIn = 2;
								}
							}
						}
					}

					if (isIn == 0)
					{
						return Unauthorized();
					}
				}

				QuaviZo.sources.TVTUser connectedUser = null;
				string serveur = mediasURL.ToLower();

				if (isIn == 0)
                {
					if (serveur.Contains("main-server.example") || serveur.Contains("store-server.example"))
					{
						AjouteDebug("loagAs: all admin can logas on norvanix server");

						if (serveur.Contains("store-server.example"))
						{
							//ON VERIFIE QUE LE LOGAS DES ADMIN DE NORVANIX_TEST2 SE FAST QUE SOUS UN ADMIN
							int cpt = v.tvtUser.Compteur;
							int max = 0;
							// Walks up the caller's Admin chain for at most 20 steps, starting
							// with the caller itself. Any user on it with Compteur 9176 causes a
							// refusal; for example, caller 100 with Admin 50, whose Admin is 9176,
							// is refused on the third step. The walk ends when Admin is 0 or a
							// lookup returns null.
							while (cpt != 0 && max < 20)
							{
								connectedUser = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(cpt);
								if (connectedUser != null)
								{
									if (connectedUser.Compteur == 9176)
									{
										AjouteDebug("loagAs: but found sub user of NORVANIX_TEST2");
										return Unauthorized();
									}
									cpt = connectedUser.Admin;
								}
								else
									cpt = 0;
								max++;
							}
						}
					}
					else
					{
						//ON VERIFIE LE DROIT D'ACCES
						bool b = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, 18);
						if (b == false)
						{
							AjouteDebug("loagAs user hasn't got this right!!");
							return Unauthorized();
						}
					}
				}
                else
                { 
					// Demo-list callers may reach only the listed ids freely. For any other id,
					// isIn drops back to 0, so right 41 is required and the accessibility check
					// below applies.
					if (isIn == 1)
					{
						isIn = 0;
						switch (id)
                        {
							case 555:
							case 5806:
							case 5706:
							case 5808:
							case 5807:
							case 6804:
							case 6805:
							case 6862:
							case 6863:
							case 6831:
								isIn = 1;
								break;
						}
						if (isIn == 0)
						{
							if (v.tvtUser.R.rights[41] == 0)
							{
								return Unauthorized();
							}
						}
					}
				}
				connectedUser = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(id);
				if (connectedUser == null)
				{
					AjouteDebug("loagAs cannot get TVTools user id=" + id);
					return Unauthorized();
				}
				connectedUser.putArgument();
					
				
				string email = connectedUser.email;
				AjouteDebug("loagAs email=" + email);

				// The accessibility check runs only on the isIn 0 path; on the two named servers a
				// failure is logged but tolerated.
				if (isIn == 0)
				{
					bool diffuseurAccessible = verifieSiUserEstAccessible(v, connectedUser);
					if (diffuseurAccessible == false)
					{
						serveur = mediasURL.ToLower();
						if (serveur.Contains("main-server.example") || serveur.Contains("store-server.example"))
						{
							AjouteDebug("loagAs: all admin can logas on norvanix server");
						}
						else
						{
							return Unauthorized();
						}
					}					
				}
				try
				{
					// Removes the cached view bag so it is not reused for the new identity; any
					// exception here is ignored.
					System.Web.HttpContext.Current.Session["myViewBag"] = null;
				}
				catch(Exception)
				{ }

				AjouteDebug("loagAs: Login succeeded for " + email);

				// If the caller is already switched into another account (logasEmail non-empty),
				// the earlier original email is kept, so a chained switch still records the first
				// user.
				string norvanixEmail = v.tvtUser.email;
	
				//possibilité de faire un LOGAS sur un compte different de l'utilisateur originel
				QuaviZo.sources.logs l = new QuaviZo.sources.logs();
				l.dt = DateTime.Now;
				l.idElt = 1;
				l.idUser = connectedUser.Compteur;
				l.type = 20;
				l.Param1 = "login: " + connectedUser.Name + " from user ";
				if (v.logasEmail != "")
                {
					l.Param1 += v.logasEmail;
                }
                else
                {
					l.Param1 += v.tvtUser.Name;
				}
					
				v.myTVTHelper.TVT.tvtEVW.sauveLogs(l, connectedUser.Compteur);
				if (v.logasEmail != "")
				{
					norvanixEmail = v.logasEmail;
				}
				AjouteDebug("loagAs u.userType=" + connectedUser.userType);
				QuaviZo.sources.TokenCreation t1;
				// A non-zero userType passes the target's Admin to createToken, and zero passes 0.
				// On the technician path (isIn 2), "2" and the caller's Compteur are added as
				// extra parameters.
				if (connectedUser.userType != 0)
				{
					if (isIn == 2)
					{
						string param1= "2";
						string param2 = v.tvtUser.Compteur.ToString();
						t1 = createToken(email, false, norvanixEmail, connectedUser.Admin, param1, param2);
					}
					else
						t1 = createToken(email, false, norvanixEmail, connectedUser.Admin,"","");
				}
				else
				{
					if(isIn == 2) 
                    {
						string param1 = "2";
						string param2 = v.tvtUser.Compteur.ToString();
						t1 = createToken(email, false, norvanixEmail, 0, param1, param2);
					}
					else
						t1 = createToken(email, false, norvanixEmail, 0,"","");
				}
				QuaviZo.sources.TokenResponse t = GenerateRefreshTokenHead(v.myTVTHelper, connectedUser.Compteur, email, t1, v.logasEmail, false);
				return Ok(t);
			}
			catch (System.Exception e)
			{
				AjouteDebug("loagAs Exception error:" + e.Message.ToString());
			}
			return Unauthorized();
		}

		/// <summary>
		/// Pads a short elapsed time up to 200 ms: 150 ms elapsed sleeps 50 ms. At 200 ms or more
		/// it instead sleeps a random 200 to 399 ms, since Next excludes its upper bound.
		/// </summary>
		private void waitSomeTime(TimeSpan ts)
		{
			int ms = (int)ts.TotalMilliseconds;
			if (ms < 200)
			{
				int t = 200 - ms;
				System.Threading.Thread.Sleep(t);
				AjouteDebug("waitSomeTime Sleep:" + t);
			}
			else
			{
				AjouteDebug("waitSomeTime too long:" + ms);
				Random r = new Random();
				int t = r.Next(200, 400);
				System.Threading.Thread.Sleep(t);
			}
		}
	}
}
