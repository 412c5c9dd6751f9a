/*
 * Checks a remote-command request from the current user, rewrites several command forms into the
 * text actually sent to devices, sends it through an EveryWhere session and, when asked, polls
 * until the devices report back. The single method works in a fixed order: session and rights
 * checks, a check of the selected ids against the user's allowed ids, the republish special case,
 * prefix checks that need no connection (gp:, 075¤, 066¤), then configureEVW and further prefix
 * rewriting (10000¤, 022¤, 075¤, specific projects, 059¤, 150¤, 151¤). Each rewrite replaces
 * com.commande, so later StartsWith tests see the rewritten text and the order of the blocks
 * decides which handlers run. Most failures come back as a status starting with "Error". Some
 * validation messages come back with status "OK" and their text in res.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using QuaviZo.sources;
using DorvoMex.Models;
using DorvoMex.nvService;
namespace DorvoMex.Controllers
{
	public partial class PreparationApiController : ApiController
	{

		#region sendCommandEveryWhere

		/// <summary>
		/// Returns an everyWhereResult that is filled step by step. guid is passed on to
		/// everyWhereIdsListGet and getPlayerPCList2 to find the devices this user may address.
		/// </summary>
		everyWhereResult sendCommandEveryWhere(everyWhereCommand com,string guid)
		{
			everyWhereResult res = new everyWhereResult();
			// getViewBag(true) gives the session context (user, helper, email). Without it nothing
			// can be checked, so the method stops at once.
			myViewBag e = getViewBag(true);
			
			if (e == null) { res.status = "Error: no viewbag"; AjouteDebug("sendCommandEveryWhere " + res.status); return res; }
			if (com == null) { res.status = "Error: everyWhereCommand is null!"; AjouteDebug("sendCommandEveryWhere " + res.status); return res; }
			// The bit at index 2 of webAccessRights, as read by getBitFromValue, must be set. On
			// top of that, only users whose everywhereUserType is 1 or less get past the next
			// check.
			bool sendCommandBool= e.myTVTHelper.getBitFromValue(e.tvtUser.webAccessRights, 2);
			if (!sendCommandBool) { res.status = "Error: everyWhereCommand no right!"; AjouteDebug("sendCommandEveryWhere " + res.status); return res; }
			if (e.tvtUser.everywhereUserType > 1) { res.status = "Error: everyWhereCommand no right1!"; AjouteDebug("sendCommandEveryWhere " + res.status); return res; }

			AjouteDebug("sendCommandEveryWhere commande="+ com.commande + " wait="+ com.mywait.ToString()+" type="+ com.typeCommande);
			// Selected ids are logged with their types only when both lists exist and have the
			// same length. A length mismatch is not rejected here.
			if (com.ids != null && com.ids.Count > 0 && com.types != null && com.types.Count ==com.ids.Count){
				for(int i=0;i< com.types.Count; i++)
					AjouteDebug("sendCommandEveryWhere selected["+i+"]=" +com.ids[i]+" type:"+com.types[i]);
			}

			//vérifier que le fichier ini n'est pas corrompu
			if (com.commande.StartsWith("058¤"))
			{
				// Counts literal occurrences of "SynchronizationDelay" in the whole command text.
				// For example, text that contains the key twice gives count 2 and is refused,
				// while zero or one occurrence passes.
				int count= System.Text.RegularExpressions.Regex.Matches(com.commande, "SynchronizationDelay").Count;
				if (count>1)
				{
					AjouteDebug("sendCommandEveryWhere Error: incorrect .ini file! count=" + count);
					res.status = "Error: incorrect .ini file!";
					return res;
				}
			}

			try
			{
				// An empty selection is refused before any lookup, so every later block may index
				// com.ids[0].
				if (com.ids == null || com.ids.Count==0) { AjouteDebug("sendCommandEveryWhere idSel null!"); res.status = "Error: no sel id"; return res; }

				// Loads the ids this user may address. If that list is empty,
				// getPlayerPCList2(guid,0,true) is called and the lookup is repeated exactly once
				// before giving up.
				List <int> Ids = everyWhereIdsListGet(e.userEmail,guid);
				if (Ids == null || Ids.Count==0)
				{
					AjouteDebug("sendCommandEveryWhere everyWhereIdsListGet return null!");
					getPlayerPCList2(guid,0,true);
					Ids = everyWhereIdsListGet(e.userEmail, guid);
					if (Ids == null || Ids.Count == 0)
					{
						AjouteDebug("sendCommandEveryWhere everyWhereIdsListGet return null second try!");
						res.status = "Error: no everyWhereIds";
						return res;
					}
				}
				List<int> ids2 = new List<int>();
				// Keeps the selected ids that appear in the allowed list and demands that none
				// were dropped. Example: selection {5,7} with allowed {5,9} gives {5}, whose count
				// 1 differs from 2, so the request is refused. Duplicates survive Where, so {5,5}
				// against {5} passes.
				ids2 = com.ids.Where(a => Ids.Any(b => a == b)).ToList();
				if (ids2 == null || ids2.Count != com.ids.Count) { AjouteDebug("sendCommandEveryWhere ids2.Count!=com.ids.Count!"); res.status = "Error: Id problems"; return res; }

				//attention specialCom est choisi en premier

				if (com.commande== "specialCom:republish")
				{
					AjouteDebug("specialCom:republish found");
					//cette manipulation spéciale force la republication des magasins dont les rayons sont selectionnés
					string resString = "";
					List<int> levelMDBs = new List<int>();
					// Each selected device that getComputer finds adds its level through
					// ajouteAListeMDB. Devices that are not found are skipped without an error.
					for (int i=0;i<com.ids.Count;i++)
					{
						TVToolsResponseComputersEVW computer = e.myTVTHelper.getComputer(com.ids[i]);
						if (computer != null)
						{
							ajouteAListeMDB(computer.level, ref levelMDBs);
						}
					}
					//levelMDB contient la liste des niveaux materiels (magasins)

					if (levelMDBs.Count >0)
					{
						// With more than one collected level, only levelMDBs[0] is used. It is
						// resolved to a schedule level, that record's level field is looked up
						// again, and the record from that second lookup is published. The other
						// collected entries are not published.
						if(levelMDBs.Count>1)
						{
							List<ScheduleLevels> levels = e.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(e.myTVTHelper.TVT.myCompanyID, e.tvtUser, levelMDBs[0],0,"");
							if (levels != null && levels.Count > 0)
							{
								string full = e.myTVTHelper.getFullScheduleLevelName(e.tvtUser, levels[0].level);
								if (resString !="") resString += "\r\n";
								resString += "republie tout le magasin:" + full;
								levels = e.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(e.myTVTHelper.TVT.myCompanyID, e.tvtUser, levels[0].level,0,"");
								if (levels != null && levels.Count > 0)
								{						
									levels[0].putArgument();
									publishSchedule(e, 0, levels[0].compteur, 0, levels[0], 0, 1, "", "", "", "");
								}
								else
								{
									resString += "Mais magasin non trouvé!!";
								}
							}
							else
							{
								if (resString != "") resString += "\r\n";
								resString += "Error: cannot fin Schedule Level id=" + levelMDBs[0];
							}
						}
						else
						{
							// With exactly one collected level, that level's record is published
							// directly and the line reports the level's full name.
							List<ScheduleLevels> levels = e.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(e.myTVTHelper.TVT.myCompanyID, e.tvtUser, levelMDBs[0],0,"");
							if (levels != null && levels.Count > 0)
							{
								string full = e.myTVTHelper.getFullScheduleLevelName(e.tvtUser, levelMDBs[0]);
								if (resString != "") resString += "\r\n";
								resString += "republie rayon:" + full;
								levels[0].putArgument();
								publishSchedule(e, 0, levels[0].compteur, 0, levels[0], 0, 1, "", "", "", "");
							}
							else
							{
								if (resString != "") resString += "\r\n";
								resString += "Error: cannot fin Schedule Level id=" + levelMDBs[0];
							}
						}
					}
					AjouteDebug("EveryWhere republish:" + resString);
					res.status = "OK";
					// The status is "OK" even when resString holds an error line, or is empty
					// because no device was found. The text is returned after a "0!0!" prefix.
					res.res.Add("0!0!" + resString);
					return res;
				}

				AjouteDebug("sendCommandEveryWhere P1=" + com.commande);
			
				// The text after "gp:" is split on ';': the first part is a sub-command and the
				// second an item id. Example "gp:1;42" gives tempCom 1 and tempId 42. A part that
				// is missing or not a number leaves 0, because the empty catch also swallows the
				// index error.
				if (com.commande.StartsWith("gp:"))
				{
					string tempC = com.commande.Substring(3);
					AjouteDebug("sendCommandEveryWhere P2=" + tempC);
					List<string> tempCs = tempC.Split(';').ToList();
					if (tempCs != null && tempCs.Count>0)
					{
					
						int tempCom = 0;
						try { tempCom=int.Parse(tempCs[0]); } catch { }
						int tempId = 0;
						try { tempId = int.Parse(tempCs[1]); } catch { }
						if (tempCom == 1)
						{
							// Sub-command 1 rewrites the command only when the media file exists
							// under mediasDir\videos. Otherwise com.commande keeps its "gp:..."
							// text and is sent unchanged later.
							string filename = getFullMediaItemName1(e, tempId,"");
							filename = filename.TrimEnd('\\');
							AjouteDebug("sendCommandEveryWhere comv=" + tempCom+" id="+tempId+ " filename=" + filename);
							if (filename != "")
							{
								string filename1 = mediasDir + "\\videos\\" + filename;
								AjouteDebug("sendCommandEveryWhere filename1=" + filename1);
								if (System.IO.File.Exists(filename1))
								{
									AjouteDebug("sendCommandEveryWhere exist");
									System.IO.FileInfo file1 = new System.IO.FileInfo(filename1);
									if (file1 != null)
									{
										AjouteDebug("sendCommandEveryWhere exist1");
										// Builds the public URL from the relative name:
										// backslashes become slashes and spaces become %20.
										// Example: "a b\c.mp4" becomes mediasURL +
										// "/videos/a%20b/c.mp4". The date part uses fr-FR
										// day/month/year, followed by the current culture's long
										// time.
										filename1 = filename.Replace('\\', '/');
										filename1 = filename1.Replace(" ", "%20");
										filename1 = mediasURL + "/videos/" + filename1;
										var fr = new System.Globalization.CultureInfo("fr-FR");
										string datetime = file1.LastWriteTime.ToString("dd/MM/yyyy", fr) + " " + file1.LastWriteTime.ToLongTimeString();
										GeneralParams g = new GeneralParams();
										g.command1 = filename1;
										g.command2 = filename;
										g.command3 = datetime;
										g.com = 1;
										AjouteDebug("sendCommandEveryWhere gp"+e.myTVTHelper.TVT.SerializeObject(g));
										// The GeneralParams object is serialized, encoded as
										// UTF-8, then Base64, and the result replaces the whole
										// command behind the "068¤" prefix.
										byte[] bytes = System.Text.Encoding.UTF8.GetBytes(e.myTVTHelper.TVT.SerializeObject(g));
										AjouteDebug("sendCommandEveryWhere gp1");               
										string asBase64 = System.Convert.ToBase64String(bytes);
										AjouteDebug("sendCommandEveryWhere gp2");
										com.commande = "068¤" + asBase64;
										AjouteDebug("sendCommandEveryWhere gp3");
									}
								}
							}
						}
						else
						{
							// Sub-commands 2, 3 and 4 set com to 2 and a fixed keyword in
							// command1. Any other value, including the 0 left by a failed parse,
							// still produces a 068¤ command built from an untouched GeneralParams.
							GeneralParams g = new GeneralParams();
							if (tempCom == 2)
							{
								g.com = 2;
								g.command1 = "QUIT";
							}
							if (tempCom == 3)
							{
								g.com = 2;
								g.command1 = "PPTPREVIOUS";
							}
							if (tempCom == 4)
							{
								g.com = 2;
								g.command1 = "PPTNEXT";
							}

							AjouteDebug("sendCommandEveryWhere gp" + e.myTVTHelper.TVT.SerializeObject(g));
							byte[] bytes = System.Text.Encoding.UTF8.GetBytes(e.myTVTHelper.TVT.SerializeObject(g));
							string asBase64 = System.Convert.ToBase64String(bytes);
							com.commande = "068¤" + asBase64;
						}
					}
				}
				// Commands 075¤ and 066¤ are refused for multi-device selections here, before a
				// connection is opened.
				if (com.commande.StartsWith("075¤"))
				{
					AjouteDebug("EveryWhere Change name P0");
					if (com.ids.Count>1)
					{
						AjouteDebug("sendCommandEveryWhere idSel null!"); res.status = "Error: please select only one device!";
						return res;
					}
				}
				if (com.commande.StartsWith("066¤"))
				{
					AjouteDebug("EveryWhere Change name P0");
					if (com.ids.Count > 1)
					{
						AjouteDebug("sendCommandEveryWhere idSel null!"); res.status = "Error: please select only one device!";
						return res;
					}
				}

				// Joins the selected ids with commas, for example {3,8} gives "3,8". The list is
				// used for logging and is appended to some outgoing messages.
				string devicesList = "";
				for (int i=0;i< com.ids.Count;i++)
				{
					if (devicesList == "") devicesList =com.ids[i].ToString();
					else devicesList += ","+ com.ids[i].ToString();
				}
				AjouteDebug("sendCommandEveryWhere gp4");
				// From here on, every return inside the successful-connection block first calls
				// StopSession1 with myNumID. The same call is made once at the end of the normal
				// path.
				everyWhereConnection everyWhereConn = configureEVW(e, true);
				AjouteDebug("sendCommandEveryWhere gp4bis");
				if (everyWhereConn.status == true)
				{
					AjouteDebug("sendCommandEveryWhere gp5");
					// The form 10000¤building¤room must split into exactly 3 parts. The user needs
					// a nonzero bookingConfigurationNum, both ids must be positive, and
					// verifyIfBatimentIsAccessible must accept the building.
					if (com.commande.StartsWith("10000¤"))
					{
						//special commande
						//10000¤bookingSalleId¤id
						//cette commande chargera des données comme  le nom de la salle, son id, son batiment et son étage
						bool isOk=false;
						List<string> tempRes=com.commande.Split('¤').ToList();
						AjouteDebug("commande de changement de salle reçue:"+ com.commande+" count="+ tempRes.Count);
						if (tempRes!=null && tempRes.Count == 3)
						{							
							if (e.tvtUser.bookingConfigurationNum == 0)
							{
								res.status = "Error: bad booking command1!";
								everyWhereConn.oserviceEVW.StopSession1(everyWhereConn.myNumID);
								return res;
							}

							int batId = 0;
							int roomId = 0;
							try { batId = int.Parse(tempRes[1]); } catch { }
							try { roomId = int.Parse(tempRes[2]); } catch { }
							AjouteDebug("commande batId=" + batId + " roomId="+ roomId);

							if (batId <= 0 || roomId <= 0)
							{ 
								res.status = "Error: bad booking command2!"; 
								everyWhereConn.oserviceEVW.StopSession1(everyWhereConn.myNumID);
								return res; 
							}

							if (!verifyIfBatimentIsAccessible(e,batId))
							{
								res.status = "Error: bad booking command2!";
								everyWhereConn.oserviceEVW.StopSession1(everyWhereConn.myNumID);
								return res;
							}

							// Building ids must give exactly one building. Every room with a
							// matching id restarts the command from "108¤", so if ids repeat, the
							// last matching room wins.
							List <Batiment> batiments=e.myTVTHelper.TVT.tvtEVW.getBatiments(batId,1);
							if (batiments != null && batiments.Count==1)
							{
								if (batiments[0].Rooms != null && batiments[0].Rooms.Count>0)
								{
									AjouteDebug("commande room count:"+ batiments[0].Rooms.Count);
									for (int i = 0; i < batiments[0].Rooms.Count; i++)
									{
										if (batiments[0].Rooms[i].id== roomId)
										{
											Room room= batiments[0].Rooms[i];
											room.metArgument();
											com.commande = "108¤";
											if (room.signageName=="")
											{
												// When signageName is empty, the room name fills
												// both name fields. Example: name "A", no signage
												// name, id 12, floorID 3, building 4 gives
												// "108¤A¤A¤12¤100003¤4". A floorID of 0 gives floor
												// field 0.
												com.commande = com.commande + room.name + "¤"+ room.name+ "¤"+room.id;
											}
											else
												com.commande = com.commande + room.name + "¤" + room.signageName + "¤" + room.id;
											
											int etage = 0;
											if (room.floorID != 0)
												etage = 100000 + room.floorID;
											com.commande = com.commande + "¤" + etage + "¤" + batId;
											isOk = true;
											AjouteDebug("commande room trouvée, commande="+ com.commande);
										}
									}
								}
							}
						}
						// isOk stays false when the parts count is wrong, the building lookup does
						// not return exactly one entry, or no room matches.
						if (isOk == false)
						{
							res.status = "Error: bad booking command4!";
							everyWhereConn.oserviceEVW.StopSession1(everyWhereConn.myNumID);
							return res;
						}
					}
					if (com.commande.StartsWith("022¤"))
					{
						com.commande = "039¤RAZ";
					}
					//Change Name
					if (com.commande.StartsWith("075¤"))
					{
						//tester si nouveau nom n'est pas déja utilisé dans la salle
						AjouteDebug("EveryWhere Change name P1");
						// Before a rename, the database is asked with "8!" plus the new name. The
						// reply "com:8!found" means the name is taken. A null reply also aborts.
						// The name itself is only stored after the devices confirm the command.
						string tempCom = "8!"+com.commande.Substring(4);

						TVToolsResponse tempRes= everyWhereConn.oserviceEVW.sendCommandDatabase(tempCom);
						if (tempRes==null || tempRes.res==null)
						{
							AjouteDebug("Error: result from sendCommandDatabase nul for command " +tempCom+"!");
							everyWhereConn.oserviceEVW.StopSession1(everyWhereConn.myNumID);
							res.status = "Error: result from sendCommandDatabase nul for command " + tempCom + " !";
							return res;
						}
						if (tempRes.res== "com:8!found")
						{
							AjouteDebug("Error: new name allready exists in database, please choose another name.");
							everyWhereConn.oserviceEVW.StopSession1(everyWhereConn.myNumID);
							res.status = "Error: new name allready exists in database, please choose another name.";
							return res;
						}
					}
					//092¤specificProject:Wall Landscape 1 2

					//092¤specificProject:Tableau
					string specialProject = "092¤specificProject:";
					
					// The text after the prefix is split on ';': the first part is the project
					// name and the optional second part a schedule level id. Example
					// "092¤specificProject:Wall Landscape 1 2;17" gives tempCom "Wall Landscape 1
					// 2" and ScS 17.
					if (com.commande.StartsWith(specialProject))
					{
						
						//on est dans un mur

						string tempCom = com.commande.Substring(specialProject.Length);
						int ScS = 0;
						List<string> tempCom1 = tempCom.Split(';').ToList();
						if (tempCom1 != null)
						{
							tempCom = tempCom1[0];
							if (tempCom1.Count>1)
								try { ScS = int.Parse(tempCom1[1]); } catch { }
						}

						string levelSParam = e.myTVTHelper.getFullScheduleLevelName(e.tvtUser, ScS);

						AjouteDebug("EveryWhereSendCom SpecificProject P1=" + tempCom+ " levelS="+ ScS +" levelName="+ levelSParam);
						
						string tempRes1 = "";
						// messageRes stays true unless a case builds a command. If it is still
						// true, the method returns the message text without sending anything.
						bool messageRes = true;

						switch (tempCom)
						{
							case "Wall Landscape 1 2":
							case "Wall Landscape 2 1":
							case "Wall Portrait 1 2":
							case "Wall Portrait 2 1":
								// A two-screen wall needs exactly two selected devices whose names
								// end in "01" and "02". screen1 and screen2 hold positions in
								// com.ids. Example: ids {40,41} named Wall_02 and Wall_01 give
								// screen1=1, so device 41 becomes the master. A later error
								// message overwrites an earlier one.
								if (com.ids.Count != 2)
								{
									tempRes1 = "Please select the two devices of your Wall";
								}
								else
								{
									//je prends le premier élément de la liste, quel qu'il soit
									//trouver deux maisons dont le nom se termine par 01 et 02
									int screen1 = -1;
									int screen2 = -1;
									for (int i = 0; i < com.ids.Count; i++)
									{
										AjouteDebug("sendCommandEveryWhere ii=" + i);
										TVToolsResponseComputersEVW tempRes = e.myTVTHelper.getComputer(com.ids[i]);
										if (tempRes == null)
										{
											tempRes1 = "Cannot find device id=" + com.ids[i] + " in database!";
										}
										else
										{
											AjouteDebug("sendCommandEveryWhere tempRes.PCName=" + tempRes.PCName);
											int temp1 = -1;
											int temp2 = -1;
											if (tempRes.PCName.EndsWith("01"))
											{
												AjouteDebug("sendCommandEveryWhere H1");
												temp1 = i;
												screen1 = i;
											}
											if (tempRes.PCName.EndsWith("02"))
											{
												AjouteDebug("sendCommandEveryWhere H2");
												temp2 = i;
												screen2 = i;
											}
											if (temp1 == -1 && temp2 == -1)
											{
												tempRes1 = "The name of your devices " + tempRes.PCName + " must end by 01 or 02. Example: Wall_01 and Wall_02. Please Rename your device";
											}
										}
									}
									if (screen1 == -1 || screen2== -1)
									{
										tempRes1 = "The name of your devices must end by 01 and 02. Example: Wall_01 and Wall_02. Please Rename your device";										
									}
									if (tempRes1 == "")
									{
										// Landscape names map to screenorientation 1 and Portrait
										// names to 2. A "1 2" layout name sends "autowall 2 1" and
										// "2 1" sends "autowall 1 2". The device at screen1 is
										// always named as master.
										switch (tempCom)
										{
											case "Wall Landscape 1 2":
												com.commande = "092¤screenorientation 1;websocketconfig PLAYER:" + com.ids[screen1] + " master;autowall 2 1";
												break;
											case "Wall Landscape 2 1":
												com.commande = "092¤screenorientation 1;websocketconfig PLAYER:" + com.ids[screen1] + " master;autowall 1 2";
												break;
											case "Wall Portrait 1 2":
												com.commande = "092¤screenorientation 2;websocketconfig PLAYER:" + com.ids[screen1] + " master;autowall 2 1";
												break;
											case "Wall Portrait 2 1":
												com.commande = "092¤screenorientation 2;websocketconfig PLAYER:" + com.ids[screen1] + " master;autowall 1 2";
												break;
											default:
												break;
										}
										AjouteDebug("sendCommandEveryWhere for " + tempCom + " , send comm=" + com.commande);
										messageRes = false;
									}
								}
								break;
							//-----------------------------------------------------------------------------------------------
							case "Wall Landscape 1 3":
							case "Wall Portrait 1 3":
							case "Wall Portrait 3 1":
							case "Wall Landscape 3 1":
								// The three-screen variant works the same way with suffixes "01",
								// "02" and "03". A "1 3" layout sends "autowall 3 1" and "3 1"
								// sends "autowall 1 3", again with the screen1 device as master.
								if (com.ids.Count != 3)
								{
									tempRes1 = "Please select the 3 devices of your Wall";
								}
								else
								{
									//je prends le premier élément de la liste, quel qu'il soit
									int screen1 = -1;
									int screen2 = -1;
									int screen3 = -1;
									for (int i = 0; i < com.ids.Count; i++)
									{
										AjouteDebug("sendCommandEveryWhere ii=" + i);
										TVToolsResponseComputersEVW tempRes = e.myTVTHelper.getComputer(com.ids[i]);
										if (tempRes == null)
										{
											tempRes1 = "Cannot find device id=" + com.ids[i] + " in database!";
										}
										else
										{
											AjouteDebug("sendCommandEveryWhere tempRes.PCName=" + tempRes.PCName);
											int temp1 = -1;
											int temp2 = -1;
											int temp3 = -1;
											if (tempRes.PCName.EndsWith("01"))
											{
												AjouteDebug("sendCommandEveryWhere H1");
												temp1 = i;
												screen1 = i;
											}
											if (tempRes.PCName.EndsWith("02"))
											{
												AjouteDebug("sendCommandEveryWhere H2");
												temp2 = i;
												screen2 = i;
											}
											if (tempRes.PCName.EndsWith("03"))
											{
												AjouteDebug("sendCommandEveryWhere H3");
												temp3 = i;
												screen3 = i;
											}
											if (temp1 == -1 && temp2 == -1 && temp3 == -1)
											{
												tempRes1 = "The name of your devices " + tempRes.PCName + " must end by 01, 02 or 03. Example: Wall_01 and Wall_02. Please Rename your device";
											}
										}
									}
									if (screen1 == -1 || screen2 == -1 || screen3 == -1)
									{
										tempRes1 = "The name of your devices must end by 01, 02 or 03. Example: Wall_01 and Wall_02. Please Rename your device";
									}
									if (tempRes1 == "")
									{
										switch (tempCom)
										{
											case "Wall Landscape 1 3":
												com.commande = "092¤screenorientation 1;websocketconfig PLAYER:" + com.ids[screen1] + " master;autowall 3 1";
												break;
											case "Wall Portrait 1 3":
												com.commande = "092¤screenorientation 2;websocketconfig PLAYER:" + com.ids[screen1] + " master;autowall 3 1";
												break;
											case "Wall Portrait 3 1":
												com.commande = "092¤screenorientation 2;websocketconfig PLAYER:" + com.ids[screen1] + " master;autowall 1 3";
												break;
											case "Wall Landscape 3 1":
												com.commande = "092¤screenorientation 1;websocketconfig PLAYER:" + com.ids[screen1] + " master;autowall 1 3";
												break;
											default:
												break;
										}
										AjouteDebug("sendCommandEveryWhere for " + tempCom + " , send comm=" + com.commande);
										messageRes = false;
									}
								}
								break;
							//-----------------------------------------------------------------------------------------------
							case "Tableau de PresenceV2":
								// This project needs no device-count or name check and is replaced
								// by a fixed chain of setininode settings.
								com.commande = "092¤setininode WebSocket DisableWebSocket=0;setininode System ServicePollDelay=2500;setininode System MinReloadDelay=0";
								AjouteDebug("sendCommandEveryWhere for " + tempCom + " , send for Tableau de PresenceV2 comm=" + com.commande);
								messageRes = false;
								break;
							default:
								///nothing to do
								break;

						}
						//------------------------------------
						if (messageRes)
						{							
							res.status = "OK";
							if (tempRes1 == "")
								tempRes1 = "Error: unknown error for specific project";
							everyWhereConn.oserviceEVW.StopSession1(everyWhereConn.myNumID);
							res.res.Add("0!0!" + tempRes1);								
							return res;
						}
						// A non-empty level name first triggers changeScheduleLevelForWall and is
						// then appended to the outgoing command, so the devices receive the same
						// level.
						if (levelSParam != "")
						{
							changeScheduleLevelForWall(e, tempCom, com.ids, ScS, levelSParam );							
							com.commande +=";changewallschedulelevel "+ levelSParam;
						}
					}

					// The level id after "059¤" must parse to a nonzero value that
					// getFullScheduleLevelName resolves to a non-empty name. Otherwise the session
					// is closed and an error is returned.
					if (com.commande.StartsWith("059¤"))
					{
						string temp = com.commande.Substring(4);

						int level = 0;
						try { level = int.Parse(temp); } catch { }
						AjouteDebug("command 059 s=" + temp+" level="+level);
						if (level==0)
						{
							AjouteDebug("Error: no level for modifying schedule level");						
							everyWhereConn.oserviceEVW.StopSession1(everyWhereConn.myNumID);
							res.status = "Error: no level for modifying schedule level";
							return res;
						}

						temp = e.myTVTHelper.getFullScheduleLevelName(e.tvtUser, level);
						AjouteDebug("command 059 s1="+temp);
						if (temp == "" )
						{
							AjouteDebug("Error: cannot change to schedule level id=" + level);
							everyWhereConn.oserviceEVW.StopSession1(everyWhereConn.myNumID);
							res.status = "Error: cannot change to schedule level id=" + level;
							return res;
						}

						if (com.types != null)
						{
							
							// Only the first entry of com.types decides the form for all devices.
							// Type 0 gets a chained command that ends in "022¤reboot", and every
							// other type gets "059¤" + name + "$".
							switch (com.types[0])
							{
								case 0:
									com.commande = "041¤" + temp + "§!039¤toto§!022¤reboot";
									break;
								case 2:
								default:
									com.commande = "059¤" + temp+"$";
									break;

							}
						}
						else com.commande = "059¤" + temp + "$";

						// For each selected device, the stored record is fetched with
						// genericMethod1 code 39 (zipped, serialized), S1 and level are set to the
						// new values, and the record is written back with code 1. Devices whose
						// record cannot be read are logged and skipped.
						for(int i=0;i<com.ids.Count ;i++)
						{
							TVToolsResponseComputersEVW tempRes = null;
							TVToolsResponseByte1 parm = new TVToolsResponseByte1();
							initTVToolsResponseByte1(ref parm);
							parm.v1 = com.ids[i];
							parm = everyWhereConn.oserviceEVW.genericMethod1(39, parm);
							if (parm.error == null && parm.res!=null)
							{
								string temp1= e.myTVTHelper.TVT.unzipString(parm.res);
								if (temp1 != null)
								{
									tempRes = new TVToolsResponseComputersEVW();
									tempRes = (TVToolsResponseComputersEVW)e.myTVTHelper.TVT.DeserializeObjectString(temp1, tempRes);
								}
							}

							if (tempRes == null)
							{
								AjouteDebug("sendCommandEveryWhere t==null!");
							}
							else
							{
								AjouteDebug("sendCommandEveryWhere S1 avant:" + tempRes.S1 +" level="+tempRes.level);
								tempRes.S1 = temp;
								tempRes.level = level;								
								
								parm = new TVToolsResponseByte1();
								initTVToolsResponseByte1(ref parm);
								string serl1 = e.myTVTHelper.TVT.SerializeObject(tempRes);
								parm.res = e.myTVTHelper.TVT.zipString(serl1);
								parm = everyWhereConn.oserviceEVW.genericMethod1(1, parm);
							}
						}
					}
					if (com.commande.StartsWith("150¤"))
					{
						// Command 150¤ works for one device only. Its record is loaded by id, and
						// a JWT plus a refresh token are created for its machine code and placed
						// in the outgoing command.
						if (com.ids.Count > 1)
						{
							AjouteDebug("sendCommandEveryWhere idSel should be one for 150 command!"); 
							res.status = "Error: please select only one device!";
							everyWhereConn.oserviceEVW.StopSession1(everyWhereConn.myNumID);
							return res;
						}

						int compteur = e.myTVTHelper.TVT.myCompanyID;
						int deviceId= com.ids[0];
						string deviceName = "";
						TVToolsResponseComputersEVW tempRes = e.myTVTHelper.getPlayerPCSQL(deviceId,ref deviceName);
						if (tempRes == null )
						{ 
							AjouteDebug("sendCommandEveryWhere cannot get tvr for 150 command!");
							res.status = "Error: tvr=null!";
							everyWhereConn.oserviceEVW.StopSession1(everyWhereConn.myNumID);
							return res;
						}
						tempRes.metArgument();
						string machineCode=tempRes.machineCode;
						string devicePCName = tempRes.PCName;
						int levelId = tempRes.level;
						string levelName = e.myTVTHelper.getFullScheduleLevelName(e.tvtUser, levelId);

						QuaviZo.sources.TokenCreation jwtToken= GenerateJwtTokenForDevice(machineCode, devicePCName, tempRes.type);
						QuaviZo.sources.RefreshToken refreshToken=GenerateRefreshTokenForDevice(e,compteur,machineCode,jwtToken.guid,tempRes.IP,"");

						com.commande = "150¤deviceId:"+deviceId+"¤deviceName:"+devicePCName+ "¤machineCode:" + machineCode + "¤scheduleLevelId:" + levelId + "¤scheduleLevelName:"+levelName+
										"¤refreshToken:"+ refreshToken.Token+"¤jwtToken:"+ jwtToken.Token;
					}

					//151¤IdPlayers¤volume
					if (com.commande.StartsWith("151¤"))
					{	
						// Everything after the first four characters becomes the volume value. For
						// example, "151¤60" is sent as "092¤setininode System DefaultVolume=60".
						string temp1 = com.commande.Substring(4);
						com.commande = "092¤setininode System DefaultVolume=" + temp1;						
					}

					// Commands starting with 150¤ are logged as "150¤(hidden)" so the embedded
					// tokens do not reach the debug log. The same substitution is used in the log
					// line for the send at 700.
					string loggedCommande = com.commande.StartsWith("150¤") ? "150¤(hidden)" : com.commande;
					AjouteDebug("sendCommandEveryWhere gp6a");
					AjouteDebug("sendCommandEveryWhere gp6 com.typeCommande=" + com.typeCommande+" com.commande="+loggedCommande);
					AjouteDebug("sendCommandEveryWhere gp6b");
					int sendCommandPPCDebut1R = 0;

					// typeCommande 2 uses sendCommand1 and leaves sendCommandPPCDebut1R at 0, so
					// no polling happens and the status becomes "OK". Type 3 closes the session
					// without sending. Every other value goes through sendCommandPPCDebut1.
					switch (com.typeCommande)
					{
						case 2:
							everyWhereConn.oserviceEVW.sendCommand1(0, com.commande, everyWhereConn.myNumID);
							break;
						case 3:
							everyWhereConn.oserviceEVW.StopSession1(everyWhereConn.myNumID);
							res.status = "OK";
							return res;
						default:
							AjouteDebug("sendCommandEveryWhere gp7");
							// The message has the form type!session!command, for example type 1,
							// session 55 and "092¤x" give "1!55!092¤x". When types[0] is 2 and
							// several devices are selected, "¤" plus the comma id list is
							// appended.
							string tosend = com.typeCommande + "!" + everyWhereConn.myNumID + "!" + com.commande;
							///for sendcommand message if (not gp bacause of photo orientation), add all the ids of selected devices
							if (com.types != null && com.types[0]==2 && com.ids.Count > 1)
							{
								tosend += "¤" + devicesList;
							}
							AjouteDebug("sendCommandEveryWhere send for devices Ids=" + devicesList + " com:" + (com.commande.StartsWith("150¤") ? loggedCommande : tosend));
							sendCommandPPCDebut1R = everyWhereConn.oserviceEVW.sendCommandPPCDebut1(com.ids.ToArray(), tosend, everyWhereConn.myNumID);

							AjouteDebug("sendCommandEveryWhere result=" + sendCommandPPCDebut1R);

							break;
					}

					// Polling runs only when devices were reached (result above 0) and the caller
					// asked to wait. Each round asks sendCommandPPCLoop1 once and sleeps one
					// second if nothing ended. mystop 2 means finished, 3 a reported error and 1
					// an exception.
					if (sendCommandPPCDebut1R > 0 && com.mywait)
					{
						int mystop = 0;
						TVToolsResponseSendCommandPPC tempRes = null;
						int test = 0;
						while (mystop == 0)
						{
							try
							{
								AjouteDebug("sendCommandEveryWhere asking state");
								tempRes = everyWhereConn.oserviceEVW.sendCommandPPCLoop1(everyWhereConn.myNumID);
								if (tempRes != null)
								{
									AjouteDebug("sendCommandEveryWheree mess=" + tempRes.mess);
									AjouteDebug("sendCommandEveryWhere resMess=" + tempRes.resMess);
									if (tempRes.mess == "finished" || tempRes.error != null)
									{
										if (tempRes.mess == "finished")
										{
											mystop = 2;
										}
										else
										{
											res.status = "Error:" + tempRes.error;
											mystop = 3;
										}
									}
								}
							}
							catch (Exception exc)
							{
								res.status = "Error:" + exc.Message.ToString();
								mystop = 1;
							}

							test++;
							// After the 31st poll, breakCommandPPC2 is called and the loop ends
							// with mystop unchanged. That leaves at most about 30 seconds of
							// waiting.
							if (test > 30)
							{
								everyWhereConn.oserviceEVW.breakCommandPPC2(everyWhereConn.myNumID);
								break;
							}
							if (mystop == 0)
								System.Threading.Thread.Sleep(1000);
						}

						if (mystop == 2)
						{
							if (com.typeCommande == 2)
							{
								res.status = "OK";
							}
							else
							{
								if (com.mywait == false)
									res.status = "OK";
								else
								{
									// The state and message arrays must have the same length,
									// because they are copied pairwise into states and res.
									if (tempRes.res.GetLength(0) != tempRes.resMess.GetLength(0))
									{
										res.status = "Error: not the same length!";
									}
									else
									{
										res.status = "OK";
										//possibility to modify result for some commands
										if (com.commande.StartsWith("075¤"))
										{
											AjouteDebug("everyWhere change Name to " + com.commande.Substring(4));
											TVToolsResponseByte1 parm = new TVToolsResponseByte1();
											initTVToolsResponseByte1(ref parm);
											parm.v1 = com.ids[0];
											parm.s1 = com.commande.Substring(4);
											everyWhereConn.oserviceEVW.genericMethod1(7, parm);
										}
										int len = tempRes.res.GetLength(0);
										for (int i = 0; i < len; i++)
										{
											res.states.Add(tempRes.res[i]);
											res.res.Add(tempRes.resMess[i]);
										}
									}
								}
							}
						}
					}
					else
					{
						// Reached when no polling was requested or sendCommandPPCDebut1 returned 0
						// or less. The status is "OK" right after sending.
						res.status = "OK";
					}


					everyWhereConn.oserviceEVW.StopSession1(everyWhereConn.myNumID);

				}
				else
				{
					AjouteDebug("sendCommandEveryWhere cannot connect to everyWhere");
					res.status = "Error: cannot connect to everyWher";
				}

			}
			catch (System.Exception ex)
			{
				AjouteDebug("testEveryWhere  Exception error:" + ex.Message.ToString());
				res.status = "Error: exception=" + ex.Message.ToString();
			}

			return (res);
		}
		#endregion

	}
}
