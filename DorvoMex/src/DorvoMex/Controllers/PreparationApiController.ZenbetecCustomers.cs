/*
 * Manages customer stores, each a user account two levels below a fixed parent account.
 * deleteZenbetecStore checks the target and its folder paths, then removes its schedule level,
 * media folders, media records and user rows. getZenbetecCustomerDatas reads the customer's
 * contact record from a remote customer service over HTTP, can merge edits from the request, and
 * writes the result to both the remote service and the local schedule level row; ClientFinal1ToSL
 * and SLToClientFinal1 convert between the remote record and that row. pasteScheduleLevel copies a
 * schedule level under a new parent and publishes the copy. Every entry point reads ids from
 * var1/var2 and strings from command1..6 and writes its results back into the same object.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Xml.Serialization;
using QuaviZo.sources;
using System.Security.Policy;
using System.Net;
using Microsoft.SqlServer.Server;
using static QuaviZo.sources.ScheduleLevels;
using System.Net.Http.Formatting;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{
	public partial class PreparationApiController : ApiController

	{
		/// <summary>
		/// Deletes the customer user whose id is in var1. It returns null when there is no session
		/// or user, the email is empty, or right 41 is zero. Otherwise command1 holds the code of
		/// the first failed check, or "OK" once deletion has run, or "error" if an exception
		/// escapes. The path checks for schedules, databases and videos all run before anything is
		/// deleted.
		/// </summary>
		private TELREVEXAwesomiumParams deleteZenbetecStore(DorvoMex.Models.myViewBag v, TELREVEXAwesomiumParams telrevexParams)
		{

			try
			{
				if ((v == null) || (v.telrevexUser == null))
				{
					return null;
				}

				if (v.userEmail == "")
				{
					return null;
				}
				if (v.telrevexUser.R.rights[41] == 0)
				{
					return null;
				}
				int level = telrevexParams.var1;
				AjouteDebug("deleteZenbetecStore level=" + level);

				// The target's Admin field holds its parent user's id, which is loaded next. Admin
				// == 0 means there is no parent, so the request stops with error1b.
				TELREVEXUser user = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(level);
				if (user == null)
				{
					telrevexParams.command1 = "error1a";
					AjouteDebug(telrevexParams.command1);
					return telrevexParams;
				}

				if (user.Admin == 0)
				{
					telrevexParams.command1 = "error1b";
					AjouteDebug(telrevexParams.command1);
					return telrevexParams;
				}

				var masterUser = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(user.Admin);
				if (masterUser == null)
				{
					telrevexParams.command1 = "error1c";
					AjouteDebug(telrevexParams.command1);
					return telrevexParams;
				}

				// The parent must itself hang under one of three fixed account ids. The target is
				// therefore always exactly two levels below one of those accounts.
				if ((masterUser.Admin == 1216) || (masterUser.Admin == 18) || (masterUser.Admin == 5253))
				{
					AjouteDebug("createZenbetecStore masterUser is a child of GD or Menu Board" );
				}
				else
				{
					telrevexParams.command1 = "error1d";
					AjouteDebug(telrevexParams.command1);
					return telrevexParams;
				}

				AjouteDebug("P2");
				// This is called on the freshly loaded user before the access check and before its
				// starting levels are read. Rows loaded elsewhere in this file get the same call
				// before use.
				user.putArgument();
				if (verifieSiUserEstAccessible(v, user) == false)
				{
					telrevexParams.command1 = "error2";
					AjouteDebug(telrevexParams.command1);
					return telrevexParams;
				}

				AjouteDebug("P3");
				// Only deployments whose configured media URL contains one of two host fragments
				// may delete. ToLower makes this match case-insensitive.
				var c = HttpContext.Current.Application["Configuration"] as configuration;
				var s = c.mediasURL.ToLower();
				if(s.Contains("n6.vendor.example") || s.Contains("portal.partner.example"))
				{

				}
				else
				{
					telrevexParams.command1 = "error2a";
					AjouteDebug(telrevexParams.command1);
					return telrevexParams;
				}

				AjouteDebug("P4");
				// Only four fixed caller emails pass this check. The comparison is exact and
				// case-sensitive.
				if ((v.telrevexUser.email == "ops.lead@maker.example") || (v.telrevexUser.email == "contact@partner.example") || (v.telrevexUser.email == "sales@vendor.example")|| (v.telrevexUser.email == "admin@vendor.example"))
				{ 
					}
				else
				{
					telrevexParams.command1 = "error2b";
					AjouteDebug(telrevexParams.command1);
					return telrevexParams;

				}
				AjouteDebug("P5");

				// Each user has a root id in several trees (schedule levels, databases, videos,
				// designs, groups). The target's roots and its parent's roots are read in pairs so
				// their paths can be compared below.
				int levelScheduleLevels = user.startingLevel;
				int masterScheduleLevels = masterUser.startingLevel;

				int levelMediaItemsDatabase = user.startingLevelDatabase;
				int masterMediaItemsDatabase = masterUser.startingLevelDatabase;

				int levelMediaItemsVideos = user.startingLevelVideos;
				int masterMediaItemsVideos = masterUser.startingLevelVideos;

				int levelMediaItemsDesigns = user.startingLevelDesigns;
				int masterMediaItemsDesigns = masterUser.startingLevelDesigns;

				int levelMediaItemsPerspectives = user.startingLevelGroups;
				int masterMediaItemsPerspectives = masterUser.startingLevelGroups;

				// This guard requires the target's schedule level to sit directly under its
				// parent's, named after the user. Example: parent path "Root\Stores" with user
				// "Shop1" expects "Root\Stores\Shop1". Any other path stops the request with
				// error2c before anything is removed.
				string scheduleLevel= v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, levelScheduleLevels);
				string parentscheduleLevel = v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, masterScheduleLevels);
				parentscheduleLevel = parentscheduleLevel + "\\" + user.Name;

				AjouteDebug("ScheduleLevel to delete:" + scheduleLevel);
				AjouteDebug("ScheduleLevel parent:" + parentscheduleLevel);
				if (parentscheduleLevel != scheduleLevel)
				{
					telrevexParams.command1 = "error2c";
					AjouteDebug(telrevexParams.command1);
					return telrevexParams;
				}


				// Media item names can end with a backslash, so both sides are trimmed before the
				// user name is appended. Example: "Root\Db\" becomes "Root\Db", and the parent
				// side becomes "Root\Db\Shop1".
				string playlistLevel = getFullMediaItemName1(v, levelMediaItemsDatabase, "");
				playlistLevel = playlistLevel.TrimEnd('\\');

				string parentplaylistLevel = getFullMediaItemName1(v, masterMediaItemsDatabase, "");
				parentplaylistLevel = parentplaylistLevel.TrimEnd('\\');
				parentplaylistLevel = parentplaylistLevel + "\\" + user.Name;

				AjouteDebug("playlistLevel to delete:" + playlistLevel);
				AjouteDebug("playlistLevel parent:" + parentplaylistLevel);
				if (parentplaylistLevel != playlistLevel)
				{
					telrevexParams.command1 = "error2bc";
					AjouteDebug(telrevexParams.command1);
					return telrevexParams;
				}

				string mediaLevel = getFullMediaItemName1(v, levelMediaItemsVideos, "");
				mediaLevel = mediaLevel.TrimEnd('\\');

				string parentmediaLevel = getFullMediaItemName1(v, masterMediaItemsVideos, "");
				parentmediaLevel = parentmediaLevel.TrimEnd('\\');
				parentmediaLevel = parentmediaLevel + "\\" + user.Name;

				AjouteDebug("mediaLevel to delete:" + mediaLevel);
				AjouteDebug("mediaLevel parent:" + parentmediaLevel);
				if (parentmediaLevel != mediaLevel)
				{
					telrevexParams.command1 = "error2d";
					AjouteDebug(telrevexParams.command1);
					return telrevexParams;
				}

				// A separate params object passes only the schedule level id to
				// scheduleLevelsDeleteLevel. Whatever that call writes does not touch the response
				// returned here.
				var telrevexParams2 = new TELREVEXAwesomiumParams();
				telrevexParams2.var1 = levelScheduleLevels;

				scheduleLevelsDeleteLevel(v, telrevexParams2);



				// The folder tree is removed recursively. Any failure, such as a folder that is
				// already gone, is ignored so the record deletion below still runs.
				string source = mediasDir + "\\videos\\" + mediaLevel;
				AjouteDebug("delete source=" + source);
				try
				{
					Directory.Delete(source, true);
				}
				catch
				{

				}

				// The record deletion and the change notice follow the folder removal. The same
				// two calls are repeated for databases and designs.
				v.myTELREVEXHelper.TELREVEX.telrevexEVW.MediaItemsDelete(levelMediaItemsVideos, 1, v.telrevexUser.Compteur, source);
				v.myTELREVEXHelper.TELREVEX.telrevexEVW.finChangementPourMediaItem(0, 2, v.myTELREVEXHelper.TELREVEX.IDMachine, levelMediaItemsVideos, 5, v.telrevexUser.email);

				// Of the deleted trees, only the videos tree is passed to
				// legalDocVerifeSiDoitMettreAJourFichier.
				legalDocVerifeSiDoitMettreAJourFichier(v, levelMediaItemsVideos);

				source = mediasDir + "\\misc\\databases\\" + playlistLevel;
				AjouteDebug("delete source=" + source);
				try
				{
					Directory.Delete(source, true);
				}
				catch
				{

				}

				v.myTELREVEXHelper.TELREVEX.telrevexEVW.MediaItemsDelete(levelMediaItemsDatabase, 1, v.telrevexUser.Compteur, source);
				v.myTELREVEXHelper.TELREVEX.telrevexEVW.finChangementPourMediaItem(0, 2, v.myTELREVEXHelper.TELREVEX.IDMachine, levelMediaItemsDatabase, 5, v.telrevexUser.email);


				// The designs path is checked only after videos and databases are already gone. A
				// mismatch here skips the designs and is only logged, and the method still reports
				// OK.
				string designLevel = getFullMediaItemName1(v, levelMediaItemsDesigns, "");
				designLevel = designLevel.TrimEnd('\\');

				string parentDesignLevel = getFullMediaItemName1(v, masterMediaItemsDesigns, "");
				parentDesignLevel = parentDesignLevel.TrimEnd('\\');
				parentDesignLevel = parentDesignLevel + "\\" + user.Name;

				AjouteDebug("designLevel to delete:" + designLevel);
				AjouteDebug("designLevel parent:" + parentDesignLevel);
				if (parentDesignLevel != designLevel)
				{
					AjouteDebug("cannot delete designs");
				}
				else
				{

					source = mediasDir + "\\designs\\" + designLevel;
					AjouteDebug("delete source=" + source);
					try
					{
						Directory.Delete(source, true);
					}
					catch
					{

					}

					v.myTELREVEXHelper.TELREVEX.telrevexEVW.MediaItemsDelete(levelMediaItemsDesigns, 1, v.telrevexUser.Compteur, source);
					v.myTELREVEXHelper.TELREVEX.telrevexEVW.finChangementPourMediaItem(0, 2, v.myTELREVEXHelper.TELREVEX.IDMachine, levelMediaItemsDesigns, 5 , v.telrevexUser.email);

				}


				bool delete = false;

				// All users of the company are loaded. If any user names the target as its Admin,
				// the target has children, and the subtree from getAllChildUsers is deleted
				// instead of the single user.
				var userl = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, false, 0, 0, "");
				if (userl != null && userl.Count > 0)
				{
					for (int i = 0; i < userl.Count; i++)
					{
						if (userl[i].Admin == level)
						{
							delete = true;
							break;

						}
					}

					if (delete == true)
					{
						var l = getAllChildUsers(user,null, userl);
						if ((l != null) && (l.Count > 0))
						{
							// When the subtree has more than 100 users, nobody is deleted, yet
							// command1 still ends as "OK". Entries whose Compteur is 0 are
							// skipped.
							if (l.Count > 100)
							{
								AjouteDebug("deleteUser too dangerous to delete so many users: " + l.Count  );
								
							}
							else
							{
								AjouteDebug("deleteUser must delete " + l.Count + " users");
								for (int i = 0; i < l.Count; i++)
								{
									AjouteDebug("deleteUser name=" + l[i].Name + " email=" + l[i].email);
									if (l[i].Compteur != 0)
									{
										v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXUserDelete(l[i].Compteur);
									}
								}
							}
						}

					}
					else
					{
						v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXUserDelete(level);
					}
				}
				else
				{
					// With an empty or null user list, no user row is removed, but the media and
					// schedule deletions above have already run.
					AjouteDebug("deleteUser userl=null!");
				}

				telrevexParams.command1 = "OK";

				return telrevexParams;
			}
			catch (Exception e)
			{
				AjouteDebug("deleteZenbetecStore Exception error:" + e.Message);
			}
			telrevexParams.command1 = "error";
			return telrevexParams;
		}

		/// <summary>
		/// Copies a remote customer record onto a schedule level row. Every string is trimmed, and
		/// null becomes "", so the row's text fields are never null after a full run. For example,
		/// " Town " becomes "Town". Missing DistributeurId or InstallateurId become 0. An exception
		/// is logged and leaves the row partly updated.
		/// </summary>
		private void ClientFinal1ToSL(DorvoMex.Models.myViewBag v, ClientFinal1 c, ScheduleLevels SL)
		{
			try
			{
				SL.jjID = c.ClientFinalId;
				if (c.Societe != null)
					SL.Societe = c.Societe.Trim();
				else
					SL.Societe = "";

				if (c.Adresse != null)
					SL.adresse = c.Adresse.Trim();
				else
					SL.adresse = "";

				if (c.CP != null)
					SL.codePostal = c.CP.Trim();
				else
					SL.codePostal = "";

				if (c.Ville != null)
					SL.ville = c.Ville.Trim();
				else
					SL.ville = "";

				if (c.Pays != null)
					SL.pays = c.Pays.Trim();
				else
					SL.pays = "";

				if (c.Contact != null)
					SL.clientName = c.Contact.Trim();
				else
					SL.clientName = "";

				if (c.Mail_Contact != null)
					SL.clientMail = c.Mail_Contact.Trim();
				else
					SL.clientMail = "";

				if (c.TelFixe != null)
					SL.clientTel = c.TelFixe.Trim();
				else
					SL.clientTel = "";

				if (c.TelMobile != null)
					SL.clientPortable = c.TelMobile.Trim();
				else
					SL.clientPortable = "";

				if (c.Contact_Administratif != null)
					SL.adminName = c.Contact_Administratif.Trim();
				else
					SL.adminName = "";

				if (c.Mail_Contact_A != null)
					SL.adminMail = c.Mail_Contact_A.Trim();
				else
					SL.adminMail = "";

				if (c.TelFixe_Contact_A != null)
					SL.adminTel = c.TelFixe_Contact_A.Trim();
				else
					SL.adminTel = "";

				if (c.TelMobile_Contact_A != null)
					SL.adminPortable = c.TelMobile_Contact_A.Trim();
				else
					SL.adminPortable = "";

				if (c.Commentaires != null)
					SL.commentaires = c.Commentaires.Trim();
				else
					SL.commentaires = "";

				if(c.DistributeurId.HasValue)
					SL.DistributeurId =c.DistributeurId.Value;
				else SL.DistributeurId = 0;

				if (c.InstallateurId.HasValue)
					SL.InstallateurId = c.InstallateurId.Value;
				else SL.InstallateurId = 0;


			}
			catch (Exception e)
			{
				AjouteDebug("dClientFinal1ToSL Exception error:" + e.Message);
			}


		}
		/// <summary>
		/// Performs the reverse copy, without trimming. DistributeurId and InstallateurId are
		/// copied only when they are nonzero, so a 0 on the row leaves whatever c already holds
		/// (null on a new ClientFinal1).
		/// </summary>
		private void SLToClientFinal1(DorvoMex.Models.myViewBag v, ScheduleLevels SL, ClientFinal1 c )
		{
			try
			{

				c.ClientFinalId = SL.jjID ;
					c.Societe = SL.Societe;
					c.Adresse = SL.adresse;
					c.CP = SL.codePostal;
					c.Ville = SL.ville;
					c.Pays = SL.pays;

					c.Contact = SL.clientName;
					c.Mail_Contact = SL.clientMail;
					c.TelFixe = SL.clientTel;
					c.TelMobile = SL.clientPortable;

					c.Contact_Administratif = SL.adminName;
					c.Mail_Contact_A = SL.adminMail;
					c.TelFixe_Contact_A = SL.adminTel;
					c.TelMobile_Contact_A = SL.adminPortable;
					c.Commentaires = SL.commentaires;

				if(SL.DistributeurId!=0)
					c.DistributeurId = SL.DistributeurId;
				

				if (SL.InstallateurId != 0)
					c.InstallateurId = SL.InstallateurId;
			}
			catch (Exception e)
			{
				AjouteDebug("dClientFinal1ToSL Exception error:" + e.Message);
			}


		}
		/// <summary>
		/// Returns null when the caller or target is rejected. It returns the params with error set
		/// for lookup or input problems, and on success with command1..6 and var1 filled from the
		/// customer's data. When var2 is 1, the command fields are first merged into the record and
		/// saved.
		/// </summary>
		private TELREVEXAwesomiumParams getZenbetecCustomerDatas(DorvoMex.Models.myViewBag v, TELREVEXAwesomiumParams telrevexParams)
		{

			try
			{
				telrevexParams.error = "";
				int level = telrevexParams.var1;
				if (v.userEmail == "")
				{
					return null;
				}
				if (v.telrevexUser.R.rights[41] == 0)
				{
					return null;
				}

				// The mode is chosen from the configured media URL plus the caller's email. Mode 1
				// covers one host fragment and four emails, mode 2 a second fragment and one
				// email, and mode 0 a third fragment and one email. Any other combination returns
				// null.
				int mode = 0;
				var c = HttpContext.Current.Application["Configuration"] as configuration;
				var s = c.mediasURL.ToLower();
				if (s.Contains("portal.partner.example"))
				{
					mode = 1;

					if ((v.telrevexUser.email == "ops.lead@maker.example") || (v.telrevexUser.email == "contact@partner.example") || (v.telrevexUser.email == "sales@vendor.example") || (v.telrevexUser.email == "admin@vendor.example"))
					{
					}
					else
					{
						AjouteDebug("getZenbetecCustomerDatas only ops.lead or gd user");
						return null;
					}

				}
				else
				{
					if (s.Contains("prod8.maker.example") && (v.telrevexUser.email == "reseller@maker.example"))
					{
						mode = 2;

					}
					else
					{
						if (s.Contains("n6.vendor.example"))
						{
							if (v.telrevexUser.email == "ops.lead@maker.example")
							{
								mode = 0;

							}
							else
							{
								return null;
							}
						}
						else
						{
							return null;
						}

					}
				}

				AjouteDebug("getZenbetecCustomerDatas level=" + level+ " mode="+mode);
				// The lookup chain is the target user, then its parent via Admin, then the
				// grandparent via the parent's Admin. Here the grandparent may be null and is only
				// logged.
				TELREVEXUser user = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(level);
				if (user == null)
				{
					AjouteDebug("getZenbetecCustomerDatas no User");
					return null;
				}

				if (user.Admin == 0)
				{
					AjouteDebug("getZenbetecCustomerDatas no admin");
					return null;
				}

				user.putArgument();

				if (verifieSiUserEstAccessible(v, user) == false)
				{
					AjouteDebug("getZenbetecCustomerDatas user no accessible");
					return null;
				}

				var masterUser = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(user.Admin);
				if (masterUser == null)
				{
					AjouteDebug("getZenbetecCustomerDatas cannot admin user");
					return null;
				}
				var headmasterUser = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(masterUser.Admin);
				if (headmasterUser != null)
				{
					AjouteDebug("getZenbetecCustomerDatas user:" + user.Name + " masterUser=" + masterUser.Name + " headMasterUser=" + headmasterUser.Name);
				}
				else
				{
					AjouteDebug("getZenbetecCustomerDatas user:" + user.Name + " masterUser=" + masterUser.Name);
				}

				// Each mode checks a different fixed id. Mode 1 checks the parent's Admin, mode 2
				// the grandparent's Compteur, and mode 0 the grandparent's Admin; a mismatch
				// returns null.
				switch (mode)
				{
					case 1:
						if (masterUser.Admin == 1216)
						{
							AjouteDebug("getZenbetecCustomerDatas masterUser is a child of GD");
						}
						else
						{
							AjouteDebug("getZenbetecCustomerDatas masterUser is NOT a child of GD or Menu Board");
							return null;
						}
						break;

					case 2:
						if (headmasterUser != null)
						{
							if(headmasterUser.Compteur == 2572)
							{
								AjouteDebug("getZenbetecCustomerDatas prod8 headMasterUser is Distributeurs");
							}
							else
							{
								AjouteDebug("getZenbetecCustomerDatas prod8 headMasterUser is NOT Distributeurs");
								return null;

							}
						}
						else
						{
							AjouteDebug("getZenbetecCustomerDatas prod8 headMasterUser=null!");
							return null;
						}
						break;
					case 0:
						if (headmasterUser != null)
						{
							if (headmasterUser.Admin == 989)
							{
								AjouteDebug("getZenbetecCustomerDatas n6 headMasterUser is a child of Distributeurs");
							}
							else
							{
								AjouteDebug("getZenbetecCustomerDatas n6 headMasterUser is NOT a child of Distributeurs");
								return null;

							}
						}
						else
						{
							AjouteDebug("getZenbetecCustomerDatas n6 headMasterUser=null!");
							return null;
						}
						break;
					default:

						return null;

				}


				int levelScheduleLevels = user.startingLevel;
				int masterScheduleLevels = masterUser.startingLevel;

				string scheduleLevel1 = v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, levelScheduleLevels);
				string parentscheduleLevel1 = v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, masterScheduleLevels);
				parentscheduleLevel1 = parentscheduleLevel1 + "\\" + user.Name;

				AjouteDebug("getZenbetecCustomerDatas schedule level" + scheduleLevel1);
				AjouteDebug("getZenbetecCustomerDatas schedule level from parent:" + parentscheduleLevel1);
				// Unlike deleteZenbetecStore, a path mismatch here is only logged, and processing
				// continues.
				if (parentscheduleLevel1 != scheduleLevel1)
				{
					AjouteDebug("getZenbetecCustomerDatas not same schedule level: "+scheduleLevel1 + " and "+ parentscheduleLevel1);


				}

				int level1 = levelScheduleLevels;
				List<ScheduleLevels> SLs = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, level1, 0, "");
				// Exactly one row must come back for the level id; zero rows or several rows give
				// error3.
				if (SLs == null || SLs.Count != 1)
				{
					telrevexParams.error = "error3";
					AjouteDebug(telrevexParams.error);
					return telrevexParams;
				}

				var sl = SLs[0];
				sl.putArgument();

				switch (mode)
				{
					case 1:
						{
							// In mode 1, the row whose id is sl.level must also resolve to exactly
							// one row (else error4). That row's level must be one of two fixed ids
							// (else error5).
							SLs = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, sl.level, 0, "");
							if (SLs == null || SLs.Count != 1)
							{
								telrevexParams.error = "error4";
								AjouteDebug(telrevexParams.error);
								return telrevexParams;
							}
							var p = SLs[0];
							if(p.level == 1803 || p.level == 220)
							{

							}
							else
							{
								telrevexParams.error = "error5";
								AjouteDebug(telrevexParams.error);
								return telrevexParams;
							}
						}
						break;
					default:
						
							break;


				}

				// A nonzero jjID links the row to a remote record. The record is fetched by
				// posting idclient, and the XML reply is read as a list. The first entry
				// overwrites the row, while an empty list only logs the raw reply. A
				// deserialisation failure ends in the outer catch with error "exception".
				if (sl.jjID != 0)
				{
					using (var wb = new WebClient())
					{
						var data = new NameValueCollection();
						string str = sl.jjID.ToString();
						data.Add("idclient", str);
						var response = wb.UploadValues("http://ns1.vendor.example/customerbase/ClientFinals/LitClient", data);
						MemoryStream memoryStream = new MemoryStream(response);
						XmlSerializer xml = new XmlSerializer(typeof(List<ClientFinal1>));
						List<ClientFinal1> newSLs = (List<ClientFinal1>)xml.Deserialize(memoryStream);
						if (newSLs != null && newSLs.Count > 0)
						{
							ClientFinal1ToSL(v, newSLs[0], sl);

						}
						else
						{
							string s1 = System.Text.Encoding.UTF8.GetString(response);
							AjouteDebug("getZenbetecCustomerDatas ERROR! str=" + s1);

						}
					}
				}

				// Edits are never applied to the remote record with this id. Mode 0 keeps the 2399
				// default, the same as mode 1.
				int ConstClientId = 2399;
				switch (mode)
				{
					case 1:
						ConstClientId = 2399;
						break;
					case 2:
						ConstClientId = 4558;
						break;


				}
				// This merge uses the same layout as the reply built at the end: command1 company,
				// command3 mail, command4 address, command6 comments, command2 "name;;tel;mobile",
				// command5 "town;postcode;country". changed tracks whether any field differs from
				// the stored value.
				if ((telrevexParams.var2 == 1) && (sl.jjID != ConstClientId))
				{
					bool changed = false;

					if (sl.Societe != telrevexParams.command1)
					{
						sl.Societe = telrevexParams.command1;
						changed = true;
					}

					if (sl.clientMail != telrevexParams.command3)
					{
						sl.clientMail = telrevexParams.command3;
						changed = true;
					}
					if (sl.adresse != telrevexParams.command4)
					{
						sl.adresse = telrevexParams.command4;
						changed = true;
					}

					if (sl.commentaires != telrevexParams.command6)
					{
						sl.commentaires = telrevexParams.command6;
						changed = true;
					}
					// command2 needs at least three parts, and part 1 is ignored. Example:
					// "Name;;0123;0678" sets name "Name", tel "0123", mobile "0678". "Name;;0123"
					// clears mobile to "". Fewer parts return an error before anything is saved.
					List<string> l2 = System.Linq.Enumerable.ToList(telrevexParams.command2.Split(';'));
					if (l2 != null && l2.Count > 2)
					{
						if (sl.clientName != l2[0])
						{
							sl.clientName = l2[0];
							changed = true;
						}

						if (sl.clientTel != l2[2])
						{
							sl.clientTel = l2[2];
							changed = true;
						}

						if (l2.Count > 3)
						{
							if (sl.clientPortable != l2[3])
							{
								sl.clientPortable = l2[3];
								changed = true;
							}
						}
						else
						{
							if (sl.clientPortable != "")
							{
								sl.clientPortable = "";
								changed = true;
							}
						}
					}
					else
					{
						telrevexParams.error = "not enough datas in command2";
						AjouteDebug(telrevexParams.error);
						return telrevexParams;

					}

					// command5 needs at least two parts, town then postcode. A missing third part
					// clears the country to "".
					l2 = System.Linq.Enumerable.ToList(telrevexParams.command5.Split(';'));
					if (l2 != null && l2.Count > 1)
					{
						if (sl.ville != l2[0])
						{
							sl.ville = l2[0];
							changed = true;
						}

						if (sl.codePostal != l2[1])
						{
							sl.codePostal = l2[1];
							changed = true;
						}

						if (l2.Count > 2)
						{
							if (sl.pays != l2[2])
							{
								sl.pays = l2[2];
								changed = true;
							}
						}
						else
						{
							if (sl.pays != "")
							{
								sl.pays = "";
								changed = true;
							}
						}

					}
					else
					{
						telrevexParams.error = "not enough datas in command5";
						AjouteDebug(telrevexParams.error);
						return telrevexParams;

					}


					// The row is saved only when a field changed or no remote id exists yet, and
					// only if the company name is not empty.
					if (changed == true || sl.jjID == 0)
					{
						if (sl.Societe != "")
						{
							// Without a remote id, the full client list is fetched and matched on
							// company name with an ordinal, case-insensitive comparison. The first
							// match supplies the id, and its stored values replace the fields just
							// merged from the request.
							if (sl.jjID == 0)
							{
								int id = 0;
								using (var wb = new WebClient())
								{
									var data = new NameValueCollection();
									var response = wb.UploadValues("http://ns1.vendor.example/customerbase/ClientFinals/LitClients", data);
									MemoryStream memoryStream = new MemoryStream(response);
									XmlSerializer xml = new XmlSerializer(typeof(List<ClientFinal1>));
									List<ClientFinal1> newSLs = (List<ClientFinal1>)xml.Deserialize(memoryStream);
									if (newSLs != null && newSLs.Count > 0)
									{
										for (int i = 0; i < newSLs.Count; i++)
										{
											if (String.Compare(newSLs[i].Societe, sl.Societe, StringComparison.OrdinalIgnoreCase) == 0)
											{
												id = newSLs[i].ClientFinalId;
												ClientFinal1ToSL(v, newSLs[i], sl);
												break;
											}
										}

									}
									else
									{
										string s1 = System.Text.Encoding.UTF8.GetString(response);
										AjouteDebug("getZenbetecCustomerDatas ERROR! str1=" + s1);

									}
								}
								// When no match is found outside mode 0, a new remote record is
								// created with DistributeurId 9 and a mode-specific
								// InstallateurId. The record's XML is UTF-8 encoded, converted to
								// base64 and posted as objclient.
								if( (id == 0)&&( mode != 0))
								{
									var c2 = new ClientFinal1();
									SLToClientFinal1(v, sl, c2);
									using (var wb = new WebClient())
									{
										c2.DistributeurId = 9;
										if(mode==1)
											c2.InstallateurId = 1083;
										if (mode == 2)
											c2.InstallateurId = 1051;

										var xmlText = c2.saveMyXMLToString();
										var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(xmlText);
										xmlText = System.Convert.ToBase64String(plainTextBytes);
										var data = new NameValueCollection();
										data.Add("objclient", xmlText);
										var response = wb.UploadValues("http://ns1.vendor.example/customerbase/ClientFinals/EnregClient", data);
										string str = System.Text.Encoding.UTF8.GetString(response);
										AjouteDebug("getZenbetecCustomerDatas nouveau client=" + str);
										ResultatJJ3 resultat1 = new ResultatJJ3();
										resultat1 = resultat1.loadFromString(str);
										if (resultat1 != null)
										{
											// A statut of "echec" (case-sensitive) or anything
											// other than "ok" (case-insensitive) leaves the row
											// unchanged.
											if (resultat1.statut != "echec")
											{
												if (resultat1.statut.ToLower() == "ok")
												{
													AjouteDebug("getZenbetecCustomerDatas nouveau client succes!!");
													// When the reply carries id 0, the id is read from
													// the message instead. The text starts three
													// characters past "n°" and ends at the next space.
													// Example: "... n° 4711 ok" yields "4711". With no
													// space after the number, or a parse failure, the id
													// stays 0.
													if (resultat1.client.ClientFinalId == 0)
													{
														AjouteDebug("getZenbetecCustomerDatas id=0 message=" + resultat1.message);
														int index = resultat1.message.IndexOf("n°");
														if (index != -1)
														{
															string s2 = resultat1.message.Substring(index + 3);
															index = s2.IndexOf(" ");
															if (index != -1)
															{
																try
																{
																	resultat1.client.ClientFinalId = int.Parse(s2.Substring(0, index));
																}
																catch
																{

																}
															}
															AjouteDebug("getZenbetecCustomerDatas trouvé " + resultat1.client.ClientFinalId);
														}
													}
													ClientFinal1ToSL(v, resultat1.client, sl);
												}
											}
										}
									}
								}
							}
							else
							{
								// With an existing remote id, the merged row is posted to the same
								// save endpoint. A successful reply's record is copied back onto
								// the row.
								ClientFinal1 c1 = new ClientFinal1();
								SLToClientFinal1(v, sl, c1);
								using (var wb = new WebClient())
								{
									var xmlText = c1.saveMyXMLToString();
									var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(xmlText);
									xmlText = System.Convert.ToBase64String(plainTextBytes);
									var data = new NameValueCollection();
									data.Add("objclient", xmlText);
									var response = wb.UploadValues("http://ns1.vendor.example/customerbase/ClientFinals/EnregClient", data);
									string str = System.Text.Encoding.UTF8.GetString(response);
									AjouteDebug("getZenbetecCustomerDatas nouveau client=" + str);
									ResultatJJ3 resultat1 = new ResultatJJ3();
									resultat1 = resultat1.loadFromString(str);
									if (resultat1 != null)
									{
										if (resultat1.statut != "echec")
										{
											if (resultat1.statut.ToLower() == "ok")
											{
												AjouteDebug("getZenbetecCustomerDatas nouveau client succes!!");
												ClientFinal1ToSL(v, resultat1.client, sl);

											}
										}
									}
								}
							}

							// The local row is written even when the remote save failed or no
							// match was found, so jjID can still be 0.
							sl.faitArgument();
							v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsUpdate(sl, v.telrevexUser.Compteur);
						}
					}
				}

				// The reply uses the same layout the merge reads, so a client can send it back
				// with var2 = 1. var1 now holds the remote id instead of the level id that came
				// in.
				telrevexParams.command1 = sl.Societe;
				telrevexParams.command2 = sl.clientName + ";;" + sl.clientTel + ";" + sl.clientPortable;
				telrevexParams.command3 = sl.clientMail;
				telrevexParams.command4 = sl.adresse;
				telrevexParams.command5 = sl.ville + ";" + sl.codePostal + ";" + sl.pays;
				telrevexParams.command6 = sl.commentaires;
				telrevexParams.var1 = sl.jjID;

			}
			catch (Exception e)
			{
				// After an exception, the params are returned with error "exception" and any
				// fields already set.
				telrevexParams.error = "exception";
				AjouteDebug("deleteZenbetecStore Exception error:" + e.Message);

			}

			return telrevexParams;
		}
		/// <summary>
		/// Copies schedule level var1 under parent var2 with name command1; both levels need access
		/// mode 2. Returns null for rejected callers, "error" when the level list is empty or an
		/// exception occurs, and otherwise "success" with the new level id in var1.
		/// </summary>
		private TELREVEXAwesomiumParams pasteScheduleLevel(DorvoMex.Models.myViewBag v, TELREVEXAwesomiumParams telrevexParams)
		{
			try
			{
				if ((v == null) || (v.telrevexUser == null))
				{
					return null;
				}

				if (v.userEmail == "")
				{
					return null;
				}
				if (v.telrevexUser.R.rights[41] == 0)
				{
					return null;
				}

				int level = telrevexParams.var1;
				int parentLevel = telrevexParams.var2;
				string name = telrevexParams.command1;

				if (verifieSiScheduleLevelEstAccessible(v, level, 2) == false)
				{
					AjouteDebug("pasteScheduleLevel id=" + level + " not accessible for user " + v.userEmail);
					return null;
				}

				if (verifieSiScheduleLevelEstAccessible(v, parentLevel, 2) == false)
				{
					AjouteDebug("pasteScheduleLevel id=" + parentLevel + " not accessible for user " + v.userEmail);
					return null;
				}
				List<ScheduleLevels> lastSLs = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsList(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser);


				if (lastSLs != null && lastSLs.Count > 0)
				{
					// pasteScheduleLevel1 works on the full level list loaded above and returns
					// the new level's id.
					var newLevel = pasteScheduleLevel1(v, lastSLs, level, parentLevel, name, true);
					ScheduleLevels sl99z = null;
					List<ScheduleLevels> SL9s = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, newLevel, 0, "");

					// If the new row cannot be reloaded, the copy is neither stamped nor
					// published, but "success" is still returned.
					if ((SL9s == null) || (SL9s.Count == 0))
					{
						AjouteDebug("createLegalSolution cannot find scheduleLevel " + newLevel);
					}
					else
					{
						sl99z = SL9s[0];
						sl99z.putArgument();

						// UtcNow.ToLocalTime gives the server's local time. That time is stored as
						// the schedule's last change before it is published.
						DateTime LocaldateTime1 = DateTime.UtcNow.ToLocalTime();
						v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateScheduleLastModifiedSQL(newLevel, LocaldateTime1);
						publishSchedule(v, 0, newLevel, 0, sl99z, 0, 1);
					}

				

					telrevexParams.command1 = "success";
					telrevexParams.var1 = newLevel;
					return telrevexParams;
				}
			}
			catch (Exception e)
			{
				AjouteDebug("pasteScheduleLevel Exception error:" + e.Message);

			}
			telrevexParams.command1 = "error";
			return telrevexParams;
		}
	}
}
