/*
 * Reads salon rows from a spreadsheet and, for each row, builds or checks a per-salon tree of
 * media folders, schedule levels and user accounts, then republishes the head schedule level.
 * gereFentavan loads the workbook, fills one fentavanExchange per row and sends it to
 * fentavanCreeSalon, fentavanMigreDiffuseur or fentavanDeleteSalon according to var1. A single
 * fentavanInfo supplies the root ids that every row shares. gereFentavanTest walks a
 * schedule-level tree depth first, and gereFentavanTest1 repoints schedule items that have no
 * media onto the matching salon playlist database, then republishes. creeRedmineUser finds or
 * creates a ticket-system account, mails its temporary password and records the login on the
 * current user, while getNomCloud reduces a configured URL to its host part.
 */
using System;
using System.Web;
using System.Web.Http;
using System.Collections.Generic;
using System.Threading.Tasks;
using DorvoMex.Models;
using QuaviZo.sources;
using QuaviZo.Helper;
using System.Runtime.Remoting.Messaging;

using System.Net.Http;
using System.Xml.Linq;
using DevExpress.Spreadsheet;


using Newtonsoft.Json;
using System.Security.Policy;
using System.IO;
using System.Data.SqlServerCe;
using Google;

namespace DorvoMex.Controllers
{
	public partial class PreparationApiController : ApiController
	{
		/*************************************** functions for fentavan ****************************/
		//mode=0 : create new tree 
		//mode=1 : verification
		//mode=2 : delete tree
		private string fentavanCreeSalon(myViewBag v, fentavanInfo pi, fentavanExchange pe, int mode)
		{
			// res stays empty on success and only the catch block fills it; each lookup failure
			// returns its own error code at once instead.
			string res = "";
			// Verification is handed off before the try block, so exceptions thrown by
			// fentavanVerifieSalon are not caught here.
			if (mode == 1)
				return fentavanVerifieSalon(v, pi, pe);
			try
			{
				AjouteDebug("fentavanCreeSalon " + pe.playlistName);

				//search playlist : 
				//look for playlistLevel into playlistSalonId
				int id;
				// Brand names are matched in two spellings: the lowered level and the same text
				// with spaces turned into underscores, e.g. "Salon Nord" matches a child named
				// "salon nord" or "salon_nord".
				string s1 = pe.playlistLevel.ToLower();
				string s2 = s1.Replace(' ', '_');
				int playlistId = 0;

				// The first child of playlistSalonId whose lowered name matches gives playlistId;
				// if none matches it stays 0 and is rejected later with error4.
				List<MediaItems> mil = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID,
					pi.playlistSalonId, null, "", false, "", false);
				if (mil == null || mil.Count == 0)
				{
					AjouteDebug("fentavanCreeSalon error1");
					return "fentavanCreeSalon error1";
				}
				//looking for name
				for (id = 0; id < mil.Count; id++)
				{
					string s = mil[id].name.ToLower();
					AjouteDebug("compare " + s + " avec " + s1 + " ou " + s2);
					if (s== s1 || s==s2)
					{
						playlistId = mil[id].compteur;
						break;
					}
				}
				AjouteDebug("fentavanCreeSalon playlistId=" + playlistId);
				//search head media : look for playlistLevel into mediaSalonId
				mil = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID,
				pi.mediaSalonId, null, "", false, "", false);
				if (mil == null || mil.Count == 0)
				{
					AjouteDebug("fentavanCreeSalon error2");
					return "fentavanCreeSalon error2";
				}
				// The same two-spelling match, run over the children of mediaSalonId, finds the
				// head media folder for the brand.
				int headMediaId = 0;
				for (id = 0; id < mil.Count; id++)
				{
					string s = mil[id].name.ToLower();
					if (s == s1 || s == s2)
					{
						headMediaId = mil[id].compteur;
						break;
					}
				}
				AjouteDebug("fentavanCreeSalon headMediaId=" + headMediaId);
				//search sl head :
				int scheduleLevelHeadId = pi.gallevioSalonScheduleLevelId;
				// scheduleLevelId and ssl come from the same matching child; ssl later supplies
				// paramSL, masterLevel and tvtcond to the salon's new sub-level.
				int scheduleLevelId = 0;
				// Suppliers other than "FID" fall back to the gallevio schedule-level head.
				if (pe.fournisseur == "FID")
				{
					scheduleLevelHeadId = pi.fiducialSalonScheduleLevelId;
				}
				ScheduleLevels ssl = null;
				// Called with 1 here to list the levels under scheduleLevelHeadId; calls with 0 in
				// this file fetch a single level by its own id.
				List<ScheduleLevels> vsl = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID,
					v.tvtUser, scheduleLevelHeadId, 1, "");
				if (vsl == null || vsl.Count == 0)
				{
					AjouteDebug("fentavanCreeSalon error3");
					return "fentavanCreeSalon error3";
				}
				for (id = 0; id < vsl.Count; id++)
				{
					string s = vsl[id].name.ToLower();
					if (s == s1 || s == s2)
					{
						scheduleLevelId = vsl[id].compteur;
						ssl = vsl[id];
						break;
					}
				}
				AjouteDebug("fentavanCreeSalon scheduleId=" + scheduleLevelId);
				// All three brand lookups must succeed before anything is created, so a missing
				// brand leaves no partial salon tree. This check also guarantees ssl is non-null
				// further down.
				if (headMediaId == 0 || scheduleLevelId == 0 || playlistId == 0)
				{
					AjouteDebug("fentavanCreeSalon error4");
					return "fentavanCreeSalon error4";
				}

				//create playlist with databases
				//look if level pe.PlaylistName already exist
				int playlistIdPl = 0;
				// The playlist, OP and Local database ids are resolved only when the playlist is
				// freshly copied. If the playlist already exists, playlistIdPlPl stays 0 and is
				// looked up again before the schedule is built.
				int playlistIdPlOp = 0;
				int playlistIdPlLocal = 0;
				int playlistIdHM = 0;
				int playlistIdPlPl = 0;
				mil = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID,
					playlistId, null, "", false, "", false);
				if (mil != null && mil.Count > 0)
				{
					for (id = 0; id < mil.Count; id++)
					{
						// Salon names are compared exactly and case-sensitively, unlike the
						// lowered brand matching above.
						if (mil[id].name == pe.playlistName)
						{
							AjouteDebug("fentavanCreeSalon A2");
							playlistIdPl = mil[id].compteur;
							break;
						}
					}
				}
				// With no existing playlist, pasteDirectoryTVT copies the generic salon playlist
				// under playlistId with the salon name. The folder is then listed again, because
				// the new item's id is only known by finding it by name.
				if (playlistIdPl == 0)
				{
					//create j = "playlist"
					pasteDirectoryTVT(playlistId, pi.genericPlaylistSalonId, 5, pe.playlistName, false, false, false);

                    mil = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID,
					playlistId, null, "", false, "", false);
					if (mil == null || mil.Count == 0)
					{
						AjouteDebug("fentavanCreeSalon error5");
						return "fentavanCreeSalon error5";
					}
					AjouteDebug("fentavanCreeSalon A1 count=" + mil.Count);
					for (id = 0; id < mil.Count; id++)
					{
						if (mil[id].name == pe.playlistName)
						{
							AjouteDebug("fentavanCreeSalon A2");
							playlistIdPl = mil[id].compteur;
							break;
						}
					}
					if (playlistIdPl == 0)
					{
						AjouteDebug("fentavanCreeSalon error6 ");
						return "fentavanCreeSalon error6 pour pe.playlistName";
					}
					//si j="playlist" folderLevel=[playlist]\mediatheque\sites\playlist
					string folderLevel = getFullMediaItemName1(v, playlistIdPl, "");
					// The trailing backslash is removed so folderLevel can be spliced into the
					// database URLs below without a doubled separator.
					folderLevel = folderLevel.TrimEnd(new char[] { '\\' });

					AjouteDebug("fentavanCreeSalon rootNameHead =" + folderLevel);
					mil = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, playlistIdPl
						, null, "", false, "", false);
					if (mil != null && mil.Count > 0)
					{
						AjouteDebug("createPlaylistFromUser A3");
						for (int i = 0; i < mil.Count; i++)
						{
							AjouteDebug("createPlaylistFromUser name=" + mil[i].name);
							// Children named playlist, op and local, in any case, are each turned
							// into their master database id; all three are required, otherwise
							// error7 is returned.
							if (mil[i].name.ToLower() == "playlist")
							{
								playlistIdPlPl = getmasterDbId(v, mil[i].compteur);
							}
							if (mil[i].name.ToLower() == "op")
							{
								playlistIdPlOp = getmasterDbId(v, mil[i].compteur);
							}
							if (mil[i].name.ToLower() == "local")
							{
								playlistIdPlLocal = getmasterDbId(v, mil[i].compteur);
							}
						}
					}
					if (playlistIdPlPl == 0 || playlistIdPlOp == 0 || playlistIdPlLocal == 0)
					{
						AjouteDebug("fentavanCreeSalon error7");
						return "fentavanCreeSalon error7";
					}


					//adaptation playlist.xml
					string folderNamePl = getFullMediaItemName1(v, playlistIdPlPl, "");
					// The playlist database file sits under mediasDir\misc\Databases at the
					// folder's full path, with the trailing backslash removed.
					string masterDb = mediasDir + "\\misc\\Databases\\" + folderNamePl;
					masterDb = masterDb.TrimEnd(new char[] { '\\' });

					myXML mx = new myXML();
					mx = mx.loadMyXML(masterDb);
					// A missing file, or a load that yields fewer than two fields, stops the
					// creation with error8.
					if (mx == null || mx.fields == null || mx.fields.Count < 2)
					{
						AjouteDebug("fentavanCreeSalon  cannot load " + masterDb);
						return "fentavanCreeSalon error8";
					}
					AjouteDebug("createPlaylistFromUser loaded " + masterDb);
					mx.specialType = 0;
					mx.specialTypeParameter = "";
					// Rows are counted from field 0. Field 10 labels each row, and for the OP and
					// Local rows field 9 receives the matching sub-database id and URL.
					if (mx.fields[0].records != null && mx.fields[0].records.Count > 0)
					{
						for (int u = 0; u < mx.fields[0].records.Count; u++)
						{
							if (mx.fields[10].records[u].val == "Playlist : OP")
							{
								//url TVTCloud:/medias/misc/databases/Petit Test 1/OP/masterDb.xml
								mx.fields[9].records[u].id = playlistIdPlOp;
								// Example: folderLevel "Brand\Salon A" gives
								// "TVTCloud:/medias/misc/databases/Brand/Salon%20A/OP/masterDb.xml"
								// once backslashes become slashes and spaces become %20; no other
								// characters are escaped.
								string url = "TVTCloud:/medias/misc/databases/" + folderLevel + "/OP/masterDb.xml";
								url = url.Replace("\\", "/");
								url = url.Replace(" ", "%20");
								mx.fields[9].records[u].val = url;
								AjouteDebug("ADPublish Playlist : OP found " + url);
							}
							if (mx.fields[10].records[u].val == "Playlist : Local")
							{
								//url TVTCloud:/medias/misc/databases/Petit Test 1/Local/masterDb.xml
								mx.fields[9].records[u].id = playlistIdPlLocal;
								string url = "TVTCloud:/medias/misc/databases/" + folderLevel + "/Local/masterDb.xml";
								url = url.Replace("\\", "/");
								url = url.Replace(" ", "%20");
								mx.fields[9].records[u].val = url;
								AjouteDebug("ADPublish Playlist : Local found " + url);
							}


						}
					}
					// The edited XML is written back to the same path, and only on the creation
					// path, so the XML of an existing playlist is left untouched.
					mx.saveMyXML(masterDb, false, false);
				}
				//create media
				//look if directory pe.playlistName already exist
				mil = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID,
					headMediaId, null, "", false, "", false);
				if (mil != null && mil.Count > 0)
				{
					for (id = 0; id < mil.Count; id++)
					{
						if (mil[id].name == pe.playlistName)
						{
							AjouteDebug("fentavanCreeSalon A2");
							playlistIdHM = mil[id].compteur;
							break;
						}
					}
				}
				// The salon's media folder is created under headMediaId only when no child there
				// is named exactly pe.playlistName. The id returned by the creation call is used
				// as playlistIdHM.
				if (playlistIdHM == 0)
				{
					playlistIdHM = v.myTVTHelper.createMediaItemsDirectory(headMediaId, MediaItemType.Folder, pe.playlistName,true);
				}

				int scheduleLevelPlayHMId = 0;
				List<ScheduleLevels> lsl = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser,
					scheduleLevelId, 1, "");
				if (lsl != null && lsl.Count > 0)
				{
					for (int i = 0; i < lsl.Count; i++)
					{
						if (lsl[i].name == pe.playlistName)
						{
							scheduleLevelPlayHMId = lsl[i].compteur;
							break;
						}
					}
				}
				AjouteDebug("fentavanCreeSalon scheduleLevelId=" + scheduleLevelPlayHMId);
				// A missing salon sub-level is added under scheduleLevelId with ssl's paramSL and
				// masterLevel. It is then read back with 0 so its modes can be edited, and it
				// receives a schedule. An existing sub-level is left as it is.
				if (scheduleLevelPlayHMId == 0)
				{
					//create scheduleLevelPlayHM
					scheduleLevelPlayHMId = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(
						v.myTVTHelper.TVT.myCompanyID, scheduleLevelId, pe.playlistName, ssl.paramSL,ssl.masterLevel);
					AjouteDebug("fentavanCreeSalon scheduleLevelId2=" + scheduleLevelPlayHMId);
					//change masterMode=1 et publishMode=2
					lsl = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser,
						scheduleLevelPlayHMId, 0, "");
					if (lsl != null && lsl.Count > 0)
					{
						AjouteDebug("fentavanCreeSalon scheduleLevel ici .masterMode=" + ssl.masterMode + " name=" + ssl.name);
						ScheduleLevels sl = lsl[0];
						// As with other objects edited in this file, changes are bracketed by
						// putArgument and faitArgument before the update call saves them.
						sl.putArgument();
						sl.masterMode = 1;
						sl.publishMode = 2;
						sl.tvtcond = ssl.tvtcond;
						sl.faitArgument();
						v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(sl, v.tvtUser.Compteur);


						//appliquer la playlist
						if (playlistIdPlPl == 0)
						{
							mil = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, playlistIdPl,
								null, "", false, "", false);
							if (mil != null)
							{
								for (id = 0; id < mil.Count; id++)
								{
									if (mil[id].name.ToLower() == "playlist")
										playlistIdPlPl = getmasterDbId(v, mil[id].compteur);
								}
							}
						}
						// var1 passes the playlist database id to creeSchedule2 for the new
						// sub-level's schedule.
						TVTAwesomiumParams tvtParams = new TVTAwesomiumParams();
						tvtParams.var1 = playlistIdPlPl;
						AjouteDebug("fentavanCreeSalon creeSchedule2 avec " + playlistIdPlPl);
						creeSchedule2(v, sl,false, 6, 0,tvtParams);
					}
				}


				//Create TVTUser
				int id2 = pi.gallevioMarquesUserId;
				if (pe.fournisseur == "FID")
				{
					id2 = pi.fiducialMarquesUserId;
					s1 = s1 + " f";
					s2 = s2 + " f";
				}
				var tu = v.tvtUser;
				TVTUser tu2 = null;
				var vtu = v.myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(v.myTVTHelper.TVT.myCompanyID, false
					, id2, 1, "");
				if (vtu != null && vtu.Count > 0)
				{
					for (id = 0; id < vtu.Count; id++)
					{
						string s = vtu[id].Name.ToLower();
						if (s == s1 ||s==s2)
						{
							tu2 = vtu[id];
							break;
						}
					}
				}
				if (tu2 == null)
				{
					AjouteDebug("fentavanCreeSalon error9");
					return "fentavanCreeSalon error9";
				}
				else
					tu = tu2;
				// Look for a user called pe.playlistName and admin=tu
				string login = pe.playlistName;
				TVTUser tuNew = null;
				vtu = v.myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(v.myTVTHelper.TVT.myCompanyID, false, tu.Compteur
					, 1, "");
				if (vtu != null && vtu.Count > 0)
				{
					for (id = 0; id < vtu.Count; id++)
					{
						string s = vtu[id].Name.ToLower();
						if (vtu[id].Name == login)
						{
							tuNew = vtu[id];
							break;
						}
					}
				}

				if (tuNew == null)
				{
					// The new user starts as a copy of the parent and is then attached to it
					// through Admin set to the parent's Compteur.
					tuNew = tu.copyUser();
					tuNew.putArgument();
					tuNew.Admin = tu.Compteur;
					string email = pe.codeSalon + "@salons-network.example";
					if (pe.fournisseur == "FID")
					{
						email = pe.codeSalon + "@salons-partner.example";
					}
					tuNew.email = email;
					tuNew.Name = pe.playlistName;
					// Generate session password
					string pswhash = v.myTVTHelper.generatePassword();
					tuNew.info = ",webaccess_info:password:" + pswhash;
					tuNew.Password = v.myTVTHelper.passwordHash(pswhash);
					tuNew.phone = pe.telephone;
					DateTime dt = System.DateTime.Now;
					// Contact data is added to info as CRLF-separated lines. Coordinateur is added
					// when non-empty; Animateur and Sage are also skipped when equal to "0".
					tuNew.info += "\r\nemail:" + pe.email + "\r\nUrl:" + pe.url + "\r\nDomaine:" + pe.domaine + "\r\n";
					if (pe.coordinateur != "")
					{
						tuNew.info += "Coordinateur:" + pe.coordinateur + "\r\n";
					}
					if (pe.animateur != "" && pe.animateur != "0")
					{
						tuNew.info += "Animateur:" + pe.animateur + "\r\n";
					}
					if (pe.sage != "" && pe.sage != "0")
					{
						tuNew.info += "Sage:" + pe.sage + "\r\n";
					}
					// The user's three starting points are the schedule sub-level, the playlist
					// folder and the media folder found or created above.
					tuNew.startingLevel = scheduleLevelPlayHMId;
					tuNew.startingLevelDatabase = playlistIdPl;
					tuNew.startingLevelVideos = playlistIdHM;
					// The rights copied from the parent are loaded, entry 41 is set to 0, and the
					// result is written back into rightString.
					tuNew.R.chargeRights(tuNew.rightString);
					tuNew.R.rights[41] = 0;
					tuNew.rightString = tuNew.R.saveRights();

					tuNew.faitArgument();
					v.myTVTHelper.TVT.tvtEVW.TVTUserAdd(tuNew, v.myTVTHelper.TVT.myCompanyID);
				}
			}
			catch (Exception ex)
			{
				// Steps completed before the failure are not undone; the exception message is
				// logged and returned as the row's result.
				AjouteDebug("fentavanCreeSalon Exception error:" + ex.Message.ToString());
				res += "fentavanCreeSalon Exception error:" + ex.Message.ToString();
			}
			return res;
		}
		/// <summary>
		/// A negative id names a schedule element by -id, whose scheduleLevel is filled from its
		/// schedule; a non-negative id is passed to getScheduleContent. Only items whose
		/// MediaItemID is 0 are processed, and each is resolved by the schedule level's name.
		/// </summary>
		private void gereFentavanTest1( myViewBag v, int id)
		{
			SElement se = null;
			if (id < 0)
			{
				se = v.myTVTHelper.TVT.tvtEVW.getSElementSQL(-id);
				if (se != null)
				{
					Schedule s = v.myTVTHelper.TVT.tvtEVW.getScheduleSQL(se.ScheduleID, 1);
					if (s != null)
					{
						se.scheduleLevel = s.SLevel;
					}
				}
			}
			else
			{
				se = getScheduleContent(v, id);
			}
			if (se != null && se._seil != null && se._seil.Count != 0)
			{
				List<SEItem> sl = se._seil;
				int n = sl.Count;
				for (int i = 0; i < n; i++)
				{

					int mediaItemId = sl[i].MediaItemID;
					if (mediaItemId == 0)
					{
						// The last path segment of the level's full name is used as the salon
						// name, e.g. "Root\Brand\Salon Nord" gives "Salon Nord"; it is matched in
						// the same two spellings as in fentavanCreeSalon.
						string name = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, id);
						
						AjouteDebug("gereFentavanTest1 id=0 for " + name);
						name = Path.GetFileNameWithoutExtension(name);
						AjouteDebug("gereFentavanTest1 name=" + name);
						//look for the media Id corresponding in playlistSalonId
						fentavanInfo pi = new fentavanInfo();

						string s1 = name.ToLower();
						string s2 = s1.Replace(' ', '_');


						// Unlike fentavanCreeSalon, this search covers every descendant of
						// playlistSalonId, not just its direct children, and stops at the first
						// match.
						MediaItems mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(
										 v.myTVTHelper.TVT.myCompanyID, pi.playlistSalonId);

						List<MediaItems> vmi = v.myTVTHelper.getAllChildMedias(mi, null);
						for (int k = 0; k < vmi.Count; k++)
						{
							string lnm = vmi[k].name.ToLower();
							if (lnm == s1 || lnm==s2)
							{
								AjouteDebug("gereFentavanTest1 trouvé!! "
									+ getFullMediaItemName1(v, vmi[k].compteur, ""));

								int scheduleLevelPlayHMId = vmi[k].compteur;
								int playlistIdPl = 0;
								List<MediaItems> mil = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID,
									scheduleLevelPlayHMId, null, "", false, "", false);
								if (mil != null && mil.Count > 0)
								{
									AjouteDebug("gereFentavanTest1 mil.Count="+mil.Count);
									for (int j = 0; j < mil.Count; j++)
									{
										AjouteDebug("gereFentavanTest1 compare " + mil[j].name);
										if (mil[j].name.ToLower() == "playlist")
										{
											AjouteDebug("gereFentavanTest1 ici");
											// The master database id comes from the "playlist"
											// child, and the last such child wins.
											playlistIdPl = getmasterDbId(v, mil[j].compteur);

											AjouteDebug("gereFentavanTest1 masterdb trouvée!! "
												+ getFullMediaItemName1(v, playlistIdPl, ""));
										}
									}
								}
								else
									AjouteDebug("gereFentavanTest1 nothing");

								//update head schedule
								if (playlistIdPl != 0)
								{
									//actualise l'assoc actuel
									AjouteDebug("gereFentavanTest1 update se");
									// The item is repointed to the database with typeSEI 5 and
									// saved. The schedule's last-modified time is stamped, and the
									// level is republished so the change takes effect.
									SEItem insel = sl[i];
									insel.MediaItemID = playlistIdPl;
									insel.typeSEI = 5;
									DateTime dt = System.DateTime.Now;
									v.myTVTHelper.TVT.tvtEVW.updateSEItemSQL(ref insel, v.tvtUser.Compteur);
									v.myTVTHelper.TVT.tvtEVW.updateScheduleLastModifiedSQL(id, dt);
									//appliquer la playlist
									var vsl = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID,
													v.tvtUser, id, 0, "");
									if (vsl == null || vsl.Count==0)
									{
										AjouteDebug("gereFentavanTest1 cannot find sll");
									}
									else
									{
										ScheduleLevels schLevel = vsl[0];
										schLevel.putArgument();
										publishSchedule(v, 0, id, 0, schLevel, 0, 1,
											"", "", "", "");
									}
								}
								// The search ends at the first matching salon whether or not a
								// database was found, so a later descendant with the same name is
								// never tried.
								break;
							}
						}
					}


				}
			}
			else
				AjouteDebug("gereFentavanTest1 no se");
		
		}
		/// <summary>
		/// Recursion is depth first: the level itself is handled, then each child returned by the
		/// list call with 1, down to the leaves.
		/// </summary>
		private void gereFentavanTest(myViewBag v, int headSlId)
		{
			gereFentavanTest1(v, headSlId);

			var l = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID,
							v.tvtUser, headSlId, 1,"");
			if (l != null && l.Count > 0)
			{
				for (int j = 0; j < l.Count; j++)
				{
					gereFentavanTest(v, l[j].compteur);
				}
			}

		}

		/// <summary>
		/// var1 chooses the action; var2 is the first sheet row read. It defaults to 2, meaning the
		/// whole sheet; any other value processes just that one row.
		/// </summary>
		private Task<string> gereFentavan(myViewBag v, TVTAwesomiumParams tvtParams)
		{
			string res = "";
			try
			{
				// var1 picks the action; mode 1 reaches fentavanCreeSalon, which hands it straight
				// to verification.
				int var1 = tvtParams.var1; //0 creation, 1 verification, 2 suppression, 3 migration
				int var2= tvtParams.var2; //première ligne lue (2 par défaut : toute la feuille, sinon une seule ligne)
				if (var2 == 0)
					var2 = 2;
				configuration config = System.Web.HttpContext.Current.Application["Configuration"] as configuration;
				
				var appDir = config.applicationDir;
				string fileName = appDir + "\\fentavan.xlsx";

				Workbook workbook = new Workbook();
				// The workbook is fentavan.xlsx in the application directory, and only the sheet
				// at index 2 is read.
				workbook.LoadDocument(fileName);

				Worksheet ws = workbook.Worksheets[2]; //en théorie devrait être la feuille fentavan
				workbook.Worksheets.ActiveWorksheet = workbook.Worksheets[2];

				// The same fentavanInfo instance supplies the root ids for every row.
				fentavanInfo pi = new fentavanInfo();

				// Deletion works on the whole tree from pi and returns before any row is read.
				if (var1 == 2)
				{
					//delete whole tree
					return Task.FromResult(fentavanDeleteSalon(v, pi));
				}
				List<everyWhereDatas> deb = null;
				//if var1 ==3, migrate from codeSalon to redmineKey
				if (var1 == 3)
				{
					// The list for migration is fetched once and reused for every row.
					deb = getEtatDiffuseurs(v);
				}
				var j = var2;
				Cell c;
				string res1 = "";
				// Rows 2 to 869 are read; an empty cell gives an empty string after ToString and
				// Trim.
				for (j=var2; j < 870; j++)
				{
					fentavanExchange pe = new fentavanExchange();
					res1 = "B" + j;
					c = ws.Cells[res1];
					pe.fournisseur = c.Value.ToString();
					pe.fournisseur = pe.fournisseur.Trim();
					res1 = "C" + j;
					c = ws.Cells[res1];
					pe.marque = c.Value.ToString();
					pe.marque = pe.marque.Trim();
					res1 = "D" + j;
					c = ws.Cells[res1];
					pe.playlistLevel = c.Value.ToString();
					pe.playlistLevel = pe.playlistLevel.Trim();
					// Only the part after the first backslash is kept, e.g. "Marques\Brand A\"
					// becomes "Brand A" once the trailing backslash is trimmed.
					pe.playlistLevel = pe.playlistLevel.TrimEnd(new char[] { '\\' });
					int index = pe.playlistLevel.IndexOf('\\');
					if (index != -1)
					{
						pe.playlistLevel = pe.playlistLevel.Substring(index + 1);
					}
					res1 = "E" + j;
					c = ws.Cells[res1];
					pe.playlistName = c.Value.ToString();
					pe.playlistName = pe.playlistName.Trim();
					res1 = "F" + j;
					c = ws.Cells[res1];
					pe.nomDiffuseur = c.Value.ToString();
					pe.nomDiffuseur = pe.nomDiffuseur.Trim();
					res1 = "H" + j;
					c = ws.Cells[res1];
					pe.codeSalon = c.Value.ToString();
					pe.codeSalon = pe.codeSalon.Trim();
					res1 = "T" + j;
					c = ws.Cells[res1];
					pe.email = c.Value.ToString();
					pe.email = pe.email.Trim();
					res1 = "U" + j;
					c = ws.Cells[res1];
					pe.telephone = c.Value.ToString();
					pe.telephone = pe.telephone.Trim();
					res1 = "V" + j;
					c = ws.Cells[res1];
					pe.url = c.Value.ToString();
					pe.url = pe.url.Trim();
					res1 = "W" + j;
					c = ws.Cells[res1];
					pe.domaine = c.Value.ToString();
					pe.domaine = pe.domaine.Trim();
					res1 = "X" + j;
					c = ws.Cells[res1];
					pe.coordinateur = c.Value.ToString();
					pe.coordinateur = pe.coordinateur.Trim();
					res1 = "Y" + j;
					c = ws.Cells[res1];
					pe.animateur = c.Value.ToString();
					pe.animateur = pe.animateur.Trim();
					res1 = "AA" + j;
					c = ws.Cells[res1];
					pe.sage = c.Value.ToString();
					pe.sage = pe.sage.Trim();
					string res2 = "";
					if (var1 == 3)
						res2 = fentavanMigreDiffuseur(v, deb, pi, pe);
					else
						res2 = fentavanCreeSalon(v, pi, pe, var1);
					// Non-empty row results are joined with CRLF into res.
					if (res2 != "")
					{
						res += res2 + "\r\n";
					}
					if (var2 != 2) //pour faire juste une ligne de tests
						break;

				}
				// After a creation run, the head schedule level is read with 0 and published once
				// for the whole batch; if it cannot be found, that message is returned instead.
				if (var1 == 0) //update root and master only if we create
				{
					List<ScheduleLevels> vvsl = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID,
						v.tvtUser, pi.headScheduleLevelId, 0, "");

					if (vvsl == null || vvsl.Count == 0)
					{
						AjouteDebug("gereFentavan cannot find scheduleLevel " + pi.headScheduleLevelId);
						return Task.FromResult("gereFentavan cannot find scheduleLevel " + pi.headScheduleLevelId);
					}
					//publier
					ScheduleLevels sl = vvsl[0];
					sl.putArgument();
					publishSchedule(v, 0, pi.headScheduleLevelId, 0, sl, 0, 1,
					"", "", "", "");
				}
			}
			catch (Exception ex)
			{
				AjouteDebug("gereFentavan Exception error:" + ex.Message.ToString());
				res += "Error: exception " + ex.Message;
			}
			// The collected row results reach only the debug log; the task completes with an empty
			// string.
			AjouteDebug("gereFentavan res=" + res);

			return Task.FromResult("");
		}
		/// <summary>
		/// command1 is used as the account login and as the address for the mail, and command1,
		/// command3 and command4 must all be non-empty. An account that already exists is reused
		/// without sending a mail.
		/// </summary>
		private async Task<string> creeRedmineUser(myViewBag v, TVTAwesomiumParams tvtParams)
		{
			try
			{
				AjouteDebug("creeRedmineUser "+tvtParams.command1+" "+tvtParams.command2+ " " + tvtParams.command3);
				if (tvtParams.command1 == "" || tvtParams.command3 == "" || tvtParams.command4=="")
				{
					AjouteDebug("creeRedmineUser nothing in command1!");
					return "Error: nothing!";
				}
				redmineDatas rd = getRedmineDatas();
				if (rd == null)
				{
					AjouteDebug("verifieRedmineUser cannot get redmineDatas");
					return "Error: cannot get redmineDatas";
				}

				Redmine.User ruser = rd.getUser(tvtParams.command1);
				if (ruser != null)
				{
					AjouteDebug("verifieRedmineUser user "+ tvtParams.command1+" already exists");
				}
				else
				{
					if (tvtParams.command2 == null || tvtParams.command2=="")
						tvtParams.command2 = "A renseigner";
					string tempPassword = v.myTVTHelper.generatePassword();
					Redmine.NewUser myUser = new Redmine.NewUser(tvtParams.command1, tvtParams.command3, tvtParams.command2, 
						tempPassword, tvtParams.command1);
					// A new account is added to a group, and its login and temporary password are
					// mailed to the login address.
					ruser = rd.r.createUser(myUser);
					if (ruser != null)
					{
						string ret = rd.r.associateUser(24, ruser.id); //Clients et partenaires group =24
						AjouteDebug("verifieRedmineUser associateUser=" + ret);
						string body = "";
						string cloudName = "TVTools";
						if (helper.TVTSchedulerName != "")
							cloudName = helper.TVTSchedulerName;

						string subject = "Création d'un compte pour le système de ticket de TVTools";
						body = "Bonjour,<br/><br/>Merci de trouver ci-dessous les informations de connexion:<br/>";
						body += "Compte: " + myUser.login + "<br/>";
						body += "Mot de passe temporaire:" + tempPassword + "<br/>";

						body += "<br/>";
						body += "adresse de connexion: https://support.example/login <br/>";
						body += "<br/>";
						body += "Pour des informations complémentaires, merci de consulter https://support.example/my/account";
						await mySendMail(v.myTVTHelper.TVToolsOptionsDir, myUser.login, subject, body, "", "", false, 0);

					}
					else
					{
						AjouteDebug("creeRedmineUser cannot create user!");
					}
				}
				// Whether the account was found or just created, it is recorded on the current
				// user. The save happens only when the stored login differs, and lastModified is
				// stamped with it.
				if (ruser != null)
				{
					AjouteDebug("creeRedmineUser " + tvtParams.command1+" found for command1");

					//update tvtUser

					if (v.tvtUser.redmineUser != tvtParams.command1)
					{
						AjouteDebug("creeRedmineUser cree vraiment");
						v.tvtUser.putArgument();
						v.tvtUser.lastModified = DateTime.Now;
						v.tvtUser.redmineUser = tvtParams.command1;
						v.tvtUser.faitArgument();
						v.myTVTHelper.TVT.tvtEVW.TVTUserUpdate(v.tvtUser);
					}
					return "OK: " + v.tvtUser.redmineUser;
				}
				AjouteDebug("creeRedmineUser cannot create " + tvtParams.command1);
				return "Error: cannot create " + tvtParams.command1;
			}
			catch (Exception ex)
			{
				AjouteDebug("creRedmineUser Exception error:" + ex.Message.ToString());
				return "Error: exception";
				
			}
		}

		private string getNomCloud(myViewBag v)
		{
            string url = v.myTVTHelper.TVT.tvt.tvto.bufSX[10];
			url = url.ToLower();
			url = url.Replace("http://", "");
			url = url.Replace("https://", "");
			int i = url.IndexOf('/');
            if (i != -1)
			{
				url = url.Substring(0, i);
			}
			return url;
		}
	}
}
