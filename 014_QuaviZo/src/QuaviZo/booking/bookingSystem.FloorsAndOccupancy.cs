/*
 * Runs one polling task per building. chercheEvenementsBatiment sets taskStates[delay] to 1 and
 * waits delay seconds. It then does a full first pass through chercheEvenementsBatimentHead, and
 * after that calls chercheEvenementsBatimentChange about once a second for as long as
 * taskStates[delay] stays 1. Each change pass can apply sensor-based release or reserve decisions
 * to rooms (regardeSiDoitLiberer), re-read events for rooms whose change code asks for it, and
 * rewrite per-floor XML files when room data is newer than the floor's last save. Room and floor
 * ids to notify are either queued in t.avertirID or written straight away as empty job files,
 * depending on bit 9 of t.Flags1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using QuaviZo.Helper;
using QuaviZo.sources;

namespace QuaviZo.booking
{ 
	partial class bookingSystem
	{
		/// <summary>
		/// Appends one timestamped line to LogGoogleSync.txt in a subfolder of TVToolsDir, creating
		/// the file when it is absent. Any exception is swallowed, including one from a missing
		/// directory, so the caller never sees a logging failure.
		/// </summary>
		public void AjouteDebugGoogleSync(string mes)
		{
			try
			{
				StreamWriter w;
				string strDir = TVToolsDir + @"\prive\dotnet\TVTBooking\";
				string file = strDir + @"LogGoogleSync.txt";
				if (File.Exists(file))
				{
					w = File.AppendText(file);
				}
				else
				{
					w = File.CreateText(file);
				}
				// The line format is DateTime.Now.ToString() in the current culture, then ":",
				// then the message.
				w.WriteLine(DateTime.Now.ToString() + ":" + mes);
				w.Flush();
				w.Close();
				w.Dispose();
			}
			catch (Exception)
			{
			}

		}

		/// <summary>
		/// One polling pass for a building, called roughly once a second by
		/// chercheEvenementsBatiment. Each room's change code drives what happens to it. Floors are
		/// rebuilt only when at least one room was re-read, and then only the floors whose rooms
		/// hold newer data.
		/// </summary>
		public void chercheEvenementsBatimentChange(TVTBookingElt t, Batiment bat, int delay)
		{
			try
			{
				// With bit 9 of Flags1 set, avertirID is null, so avertirRoom writes a job file
				// immediately. Otherwise ids are collected in the list and reported together by
				// avertiNV at the end of the pass.
				if (getBitFromValue(t.Flags1, 9))
				{
					t.avertirID = null;
				}
				else
				{
					t.avertirID = new List<int>();
				}
				// mustCleode comes from chercheSiDoitTraiterCapteurs when the building is loaded
				// or reloaded. Sensor decisions run before the room loop, so a change = 1 they set
				// is acted on in this same pass.
				if (bat.mustCleode)
				{
					regardeSiDoitLiberer(bat);
				}
				getMeetingJobsV2(t);
				bool refait = false;
				if (bat.Rooms != null && bat.Rooms.Count > 0)
				{
					for (int i = 0; i < bat.Rooms.Count; i++)
					{
						// Rooms whose calendarName starts with "Ids=" are left out of the change
						// pass entirely.
						if (!bat.Rooms[i].calendarName.StartsWith("Ids="))
						{ 
							List<GeneralParams> joblist = null;
							// Pending V2 job files force change = 1, which sends the room into the
							// default branch below. joblist stays null when bit 9 is set.
							if (!getBitFromValue(t.Flags1, 9))
							{
								joblist = getJobFilesListV2(bat.Rooms[i].id);
								if (joblist != null && joblist.Count > 0)
								{
									AjouteDebug("Room= " + bat.Rooms[i].name + " jobsV2 found");
									bat.Rooms[i].change = 1;
								}
							}
							try
							{
								switch (bat.Rooms[i].change)
								{
									// Code 3 stamps lastError both in memory and in SQL, then
									// resets change to 0. This starts the 10-minute hold-off
									// applied in the default branch.
									case 3:
										AjouteDebug("Room= " + bat.Rooms[i].name + " set last Error.");
										bat.Rooms[i].lastError = DateTime.Now;
										myTVTHelper.TVT.tvtEVW.RoomUpdateErrorSQL(bat.Rooms[i].id, bat.Rooms[i].lastError);
										bat.Rooms[i].change = 0;
										break;
									// Notifications count as finished once more than 4 seconds
									// have passed since lastChangeNotify. Example: last
									// notification at 10:00:00 and a pass at 10:00:05 gives 5 s,
									// so the connection is closed and change is reset to 0.
									case 4:
										DateTime now = DateTime.Now;
										TimeSpan ts = now.Subtract(bat.Rooms[i].lastChangeNotify);
										if (ts.TotalSeconds > 4.0)
										{
											AjouteDebug("Room= " + bat.Rooms[i].name + " receive end of notifications");
											bat.Rooms[i].change = 0;
											bat.Rooms[i].closeConnection();
											bat.Rooms[i].lastChangeNotify = now;
										}
										break;
									default:
										now = DateTime.Now;
										// lastError throttles retries. A room stamped at 10:00 is
										// not checked again before 10:10.
										// chercheEvenementsBatiment1 sets lastError to 1900, so
										// freshly loaded rooms pass this check at once.
										ts = now.Subtract(bat.Rooms[i].lastError);
										if (ts.TotalMinutes >= 10.0)
										{
											verifieNotifications(t, bat, bat.Rooms[i]);
											if (bat.Rooms[i].change != 0)
											{
												bool go = true;
												// Code 2 is debounced. If lastChange is less than 6
												// seconds old, the room is left for a later pass and
												// keeps change = 2.
												if (bat.Rooms[i].change == 2)
												{
													now = DateTime.Now;
													ts = now.Subtract(bat.Rooms[i].lastChange);
													if (ts.TotalSeconds < 6.0)
													{
														go = false;
													}
												}
												if (go)
												{
													if (p.modeDebug)
													{
														AjouteDebug("testeExchangeNotif détecté pour room=" + bat.Rooms[i].name);
													}
													// A stop has been requested (taskStates[delay] is no
													// longer 1). The pass returns immediately, which
													// also skips this pass's floor rebuild and
													// notification step.
													if (taskStates[delay] != 1)
													{
														return;
													}
													chercheEvenementsRoom(t, bat, bat.Rooms[i], force: false, 0, joblist, dontUseCache: false);
													refait = true;
												}
											}
										}
										break;
								}
							}
							catch (Exception e)
							{
								AjouteDebug("chercheEvenementsBatimentChange Exception1: " + e.Message);
							}
						}
					}
				}
				if (bat.domoticServerID != 0)
				{
					gereBatimentLum(t, bat);
				}
				// refait is true only if at least one room was re-read. mode: true limits the
				// rebuild to floors for which regardeSiDoitRefaireEvenementFloor returns true.
				if (refait)
				{
					refaitEvenementsFloors(t, bat, mode: true);
				}
				if (!getBitFromValue(t.Flags1, 9)&& t.avertirID != null && t.avertirID.Count > 0)
				{
					avertiNV(t.avertirID);
				}
			}
			catch (Exception e)
			{
				AjouteDebug("chercheEvenementsBatimentChange Exception: " + e.Message);
			}
		}



		/// <summary>
		/// Only writes the comma-joined ids to the debug log; for example, ids 3 and 7 produce
		/// "avertiNV:3,7".
		/// </summary>
		public void avertiNV(List<int> roomIds)
		{
			string val = string.Join(",", roomIds);
			AjouteDebug("avertiNV:" + val);
		}

		/// <summary>
		/// When avertirID is null, creates an empty job_&lt;id&gt;.txt in the wsNew\jobs folder
		/// under the options directory, creating the folders first. An existing file is truncated
		/// and write errors are ignored. Otherwise the id is queued in avertirID.
		/// </summary>
		private void avertirRoom(TVTBookingElt t, int id)
		{
			if (t.avertirID == null)
			{
				string fn = myTVTHelper.TVToolsOptionsDir + "\\wsNew\\jobs\\job_" + id.ToString() + ".txt";
				AjouteDebug("avertirRoom WS file=" + fn);
				myTVTHelper.creeTousDirectory(fn);
				try
				{
					StreamWriter f2 = File.CreateText(fn);
					f2.Close();
					f2.Dispose();
				}
				catch
				{
				}
			}
			else
			{
				t.avertirID.Add(id);
			}

		}


		/// <summary>
		/// Returns true as soon as any room on floor f has a lastSaved later than f.lastSaved.
		/// Returns false when no room does, and also on any exception, such as null Rooms.
		/// </summary>
		public bool regardeSiDoitRefaireEvenementFloor(TVTBookingElt t, Batiment bat, Floor f)
		{
			try
			{
				int floorID = f.id;
				for (int i = 0; i < bat.Rooms.Count; i++)
				{
					if (bat.Rooms[i].floorID == floorID)
					{
						Room r = bat.Rooms[i];
						if (r.lastSaved > f.lastSaved)
						{
							AjouteDebug("regardeSiDoitRefaireEvenementFloor floor=" + f.name + " room=" + r.name + " date=" + r.lastEWSDate.ToShortDateString() + " " + r.lastEWSDate.ToShortTimeString() + " lastSaved=" + f.lastSaved.ToShortDateString() + " " + f.lastSaved.ToShortTimeString());
							return true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				AjouteDebug("regardeSiDoitRefaireEvenementFloor Exception: " + ex.Message);
			}
			return false;
		}

		/// <summary>
		/// Builds one TVTBooking for the floor. It holds the room infos and events of the rooms on
		/// that floor plus copies of every floor of the building. The result is written to
		/// misc\booking\&lt;floor id + 100000&gt;.xml and that id is then notified. f.lastSaved is
		/// updated even when building or writing the file failed.
		/// </summary>
		public void refaitEvenementsFloor(TVTBookingElt t, Batiment bat, Floor f)
		{
			int floorID = f.id;
			AjouteDebug("refaitEvenementsFloor for " + t.filename + " id=" + floorID);
			try
			{
				TVTBooking test = new TVTBooking();
				DateTime n = DateTime.Now;
				// The window starts at today's midnight and is at least 2 days long. nbreJours2
				// moves the start back when it lies between 1 and nbreJours - 1. Example:
				// nbreJours 7 and nbreJours2 2 on the 10th give a window from the 8th 00:00 to the
				// 15th 00:00.
				test.startDate = new DateTime(n.Year, n.Month, n.Day, 0, 0, 0, 0);
				int nbreJours = t.nbreJours;
				if (nbreJours < 2)
				{
					nbreJours = 2;
				}
				int nbj = t.nbreJours2;
				if (nbj > 0 && nbj < nbreJours)
				{
					test.startDate = test.startDate.AddDays(-nbj);
				}
				test.endDate = test.startDate.AddDays(nbreJours);
				test.rlu = t.rlu;
				int nbre = 0;
				int ii = 0;


				for (ii = 0; ii < bat.Rooms.Count; ii++)
				{
					if (bat.Rooms[ii].floorID == floorID)
					{
						nbre++;
						Room r = bat.Rooms[ii];
						TVTRoomInfo ri = r.copieRI(0);
						// A plan named "Plan A.png" gets the media-folder prefix, its backslashes
						// turned into forward slashes and its space turned into %20. Empty names
						// are left empty.
						if (f.planName != "")
						{
							ri.floorPlan = "TVTCloud:\\Medias\\videos\\" + f.planName;
							ri.floorPlan = ri.floorPlan.Replace('\\', '/');
							ri.floorPlan = ri.floorPlan.Replace(" ", "%20");
						}
						if (f.planName2 != "")
						{
							ri.floorPlan2 = "TVTCloud:\\Medias\\videos\\" + f.planName2;
							ri.floorPlan2 = ri.floorPlan2.Replace('\\', '/');
							ri.floorPlan2 = ri.floorPlan2.Replace(" ", "%20");
						}

						test.TVTRoomInfos.Add(ri);
						if (r.tvtr.Count > 0)
						{
							AjouteDebug("refaitEvenementsFloor event for room=" + bat.Rooms[ii].name + " count=" + r.tvtr.Count);
							// test.lastModified ends up as the latest lastModified among the rooms
							// that have events.
							if (test.lastModified < r.lastModified)
							{
								test.lastModified = r.lastModified;
							}
							// Each room also gets its own cutoff: the same shifted midnight plus
							// the room's nbreJour. Only events starting before it are copied.
							// Example: nbreJour 3 counted from the 8th keeps only events that
							// start before the 11th.
							n = DateTime.Now;
							n = new DateTime(n.Year, n.Month, n.Day, 0, 0, 0);
							if (nbj > 0 && nbj < nbreJours)
							{
								n = n.AddDays(-nbj);
							}
							n = n.AddDays(r.nbreJour);
							for (int j = 0; j < r.tvtr.Count; j++)
							{
								if (r.tvtr[j].startTime < n)
								{
									test.TVTRoomEvents.Add(r.tvtr[j]);
								}
							}
						}
						else
						{
							AjouteDebug("refaitEvenementsFloor no event for room " + bat.Rooms[ii].name);
						}
					}
				}

				test.floors = new List<TVTFloor>();
				ii = 0;
				for (ii = 0; ii < bat.Floors.Count; ii++)
				{
					TVTFloor fn = bat.Floors[ii].copie();
					if (fn.planName != "")
					{
						fn.planName = "TVTCloud:\\Medias\\videos\\" + fn.planName;
						fn.planName = fn.planName.Replace('\\', '/');
						fn.planName = fn.planName.Replace(" ", "%20");
					}
					if (fn.planName2 != "")
					{
						fn.planName2 = "TVTCloud:\\Medias\\videos\\" + fn.planName2;
						fn.planName2 = fn.planName2.Replace('\\', '/');
						fn.planName2 = fn.planName2.Replace(" ", "%20");
					}
					if (fn.planMask != "")
					{
						fn.planMask = "TVTCloud:\\Medias\\videos\\" + fn.planMask;
						fn.planMask = fn.planMask.Replace('\\', '/');
						fn.planMask = fn.planMask.Replace(" ", "%20");
					}

					test.floors.Add(fn);
				}
				// Example: floor 12 is written as 100012.xml, and the same 100012 is passed to
				// avertirRoom.
				floorID += 100000;
				string fnn = floorID.ToString() + ".xml";
				test.logo = t.logo;
				test.flags = t.flags;
				test.calendarNum = t.calendarNum;
				// The IPX800 URL, user and password are copied only when the URL is non-empty, and
				// each passes through encryptStringAndroid.
				if (bat.IPX800URL != "")
				{
					test.IPX800URL = encryptStringAndroid(bat.IPX800URL);
					test.IPX800User = encryptStringAndroid(bat.IPX800User);
					test.IPX800Password = encryptStringAndroid(bat.IPX800Password);
				}
				string fpfn = myTVTHelper.TVT.TVToolsDir + "\\misc\\booking\\" + fnn;
				myTVTHelper.creeTousDirectory(fpfn);
				test.write(fpfn);
				avertirRoom(t, floorID);
			}
			catch (Exception ex)
			{
				AjouteDebug("refaitEvenementsFloor Exception: " + ex.Message);
			}
			f.lastSaved = DateTime.Now;
		}

		/// <summary>
		/// mode false rebuilds every floor, which is how chercheEvenementsBatimentHead calls it.
		/// mode true rebuilds only the floors flagged by regardeSiDoitRefaireEvenementFloor. Null
		/// or empty Floors does nothing.
		/// </summary>
		public void refaitEvenementsFloors(TVTBookingElt t, Batiment bat, bool mode)
		{
			try
			{
				if (bat.Floors != null && bat.Floors.Count > 0)
				{
					for (int i = 0; i < bat.Floors.Count; i++)
					{
						
						bool refait = true;
						if (mode)
						{
							refait = regardeSiDoitRefaireEvenementFloor(t, bat, bat.Floors[i]);
						}
						if (refait)
						{
							refaitEvenementsFloor(t, bat, bat.Floors[i]);
						}
					}
				}
			}
			catch (Exception ex)
			{
				AjouteDebug("refaitEvenementsFloors Exception: " + ex.Message);
			}
		}


		/// <summary>
		/// Re-reads every room with the given force flag. It resets lastError to 1900 so the change
		/// pass will not throttle the room, and it stops at the next room once a stop is requested.
		/// Unlike the change pass, it does not skip "Ids=" rooms.
		/// </summary>
		public void chercheEvenementsBatiment1(TVTBookingElt t, Batiment bat, int delay, bool force)
		{
			try
			{
				AjouteDebug("chercheEvenementsBatiment1 " + t.filename);
				if (bat.Rooms != null && bat.Rooms.Count > 0)
				{
					for (int i = 0; i < bat.Rooms.Count; i++)
					{
						List<GeneralParams> joblist = null;
						if (!getBitFromValue(t.Flags1, 9))
						{
							joblist = getJobFilesListV2(bat.Rooms[i].id);
							if (joblist != null && joblist.Count > 0)
							{
								AjouteDebug("Room= " + bat.Rooms[i].name + " jobsV2 found");
								bat.Rooms[i].change = 1;
							}
						}

						bat.Rooms[i].metArgument();
						bat.Rooms[i].lastError = new DateTime(1900, 1, 1);
						if (taskStates[delay] != 1)
						{
							break;
						}
						chercheEvenementsRoom(t, bat, bat.Rooms[i], force, 0,joblist, dontUseCache: false);
					}
				}
			}
			catch (Exception ex)
			{
				AjouteDebug("chercheEvenementsBatiment1 Exception: " + ex.Message);
			}
		}

		/// <summary>
		/// Returns true only when the building has at least one capteur and at least one room with
		/// a non-zero idCapteur. In every other case it logs "NO capteur" and returns false.
		/// </summary>
		public bool chercheSiDoitTraiterCapteurs(Batiment bat)
		{
			if (bat.capteurs != null && bat.capteurs.Count > 0)
			{
				AjouteDebug("capteur pour Batiment " + bat.name);
				if (bat.Rooms != null && bat.Rooms.Count > 0)
				{
					for (int i = 0; i < bat.Rooms.Count; i++)
					{
						if (bat.Rooms[i].idCapteur != 0)
						{
							AjouteDebug("OUI il faut traiter les capteurs");
							return true;
						}
					}
				}
			}
			AjouteDebug("NO capteur pour Batiment " + bat.name);
			return false;
		}

		/// <summary>
		/// Decides whether a room inside a running event should be released. Its sensors come from
		/// findCapteurFromRoom, or from the call with argument 21 when that returns null. Only
		/// sensors with bit 1 of Flags set are counted, and the first lookup also requires a
		/// batDate within the last two hours. With bit 1 of cleodeFlags set, occupancy 0 votes for
		/// release and occupancy 1 blocks it. Any blocking reading wins.
		/// </summary>
		public bool regardeSiDoitLibererSalle(Room r, Batiment bat, DateTime startTime, ref bool occupied)
		{
			int occupe = 0;
			int libre = 0;
			DateTime now = DateTime.Now;
			DateTime occ;
			// licenceDate holds the newest occupancyDate among the sensors reporting 0. It starts
			// at 1900, so the first such sensor always replaces it.
			DateTime licenceDate = new DateTime(1900, 1, 1);
			if (r.idCapteur != 0)
			{
				if (idDebug == r.id)
				{
					AjouteDebug("regardeSiDoitLibererSalle for room=" + r.name + " idcapteur=" + r.idCapteur);
				}
				var localcapteurs = findCapteurFromRoom(bat, r);
				if (localcapteurs != null)
				{
					for (int l = 0; l < localcapteurs.Count; l++)
					{
						capteur t = localcapteurs[l];
						if (getBitFromValue(t.Flags, 1))
						{
							TimeSpan ts = new TimeSpan(2, 0, 0);
							// now is set to 2 hours before the current time for each sensor, so
							// every sensor compares batDate with the same cutoff.
							now = DateTime.Now.Subtract(ts);
							if (t.batDate > now)
							{
								r.batteryTooOldMessage = false;
								if (idDebug == r.id)
								{
									AjouteDebug("regardeSiDoitLibererSalle ici1");
								}
								bool mode = getBitFromValue(bat.cleodeFlags, 1);

								if (idDebug == r.id)
								{
									AjouteDebug("regardeSiDoitLibererSalle mode=false occupancy=" + t.occupancy + " flag=" + mode);
								}
								if (t.occupancy == 0 && mode != false)
								{
									occupe = 1;
									if (licenceDate < t.occupancyDate)
									{
										licenceDate = t.occupancyDate;
									}
								}
								else
								{
									if (t.occupancy == 1)
									{
										if (mode)
										{
											libre = 1;
										}
									}
								}
							}
							else
							{
								// batteryTooOldMessage makes the stale-battery line be logged
								// once, until a fresh reading clears the flag again.
								if (!r.batteryTooOldMessage)
								{
									r.batteryTooOldMessage = true;
									if (r.id == idDebug)
									{
										AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle for room=" + r.name + " date for battery too old! " + t.batDate.ToShortDateString() + " " + t.batDate.ToShortTimeString());
									}
									AjouteDebug("regardeSiDoitLibererSalle for room=" + r.name + " date for battery too old! " + t.batDate.ToShortDateString() + " " + t.batDate.ToShortTimeString());
								}
							}
						}
						else
						{
							if (r.id == idDebug)
							{
								AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle pas normal");
							}
						}
					}
				}
				else
				{
					// Sensors found by this second lookup skip the battery-age check.
					localcapteurs = findCapteurFromRoom(bat, r, 21);
					if (localcapteurs != null)
					{
						for (int l = 0; l < localcapteurs.Count; l++)
						{
							capteur t = localcapteurs[l];
							if (getBitFromValue(t.Flags, 1))
							{
								bool mode = getBitFromValue(bat.cleodeFlags, 1);

								if (idDebug == r.id)
								{
									AjouteDebug("regardeSiDoitLibererSalleIPX mode=false occupancy=" + t.occupancy + " flag=" + mode);
								}
								if (t.occupancy == 0 && mode != false)
								{
									
									occupe = 1;
									if (licenceDate < t.occupancyDate)
									{
										licenceDate = t.occupancyDate;
									}
								}
								else
								{
									if (t.occupancy == 1)
									{
										if (mode)
										{
											libre = 1;
										}
									}
								}
							}
							else
							{
								if (r.id == idDebug)
								{
									AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalleIPX pas normal");
								}
							}
						}

					}
					else
					{
						if (r.id == idDebug)
						{
							AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle cannot find capteur for this room!");
						}
					}
				}
			}
			else
			{
				if (r.id == idDebug)
				{
					AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle capteur id=0!");
				}
			}
			// Example: startTime 09:00, newest zero reading 09:20 and cleodeLiberation 15. occ
			// becomes 09:20, and at 09:36 the elapsed 16 minutes exceed 15, so the method returns
			// true. With cleodeLiberation 0 it returns true at once, without looking at the
			// elapsed time.
			if (occupe == 1 && libre == 0)
			{
				if (startTime > licenceDate)
				{
					occ = startTime;
				}
				else
				{
					occ = licenceDate;
				}
				if (idDebug == r.id)
				{
					AjouteDebug("regardeSiDoitLibererSalle startTime=" + startTime.ToShortDateString() + " " + startTime.ToShortTimeString() + " occupancyDate=" + licenceDate.ToShortDateString() + " " + licenceDate.ToShortTimeString() + " duree=" + bat.cleodeLiberation);
				}
				now = DateTime.Now;
				TimeSpan ts2 = now.Subtract(occ);
				int numMin = bat.cleodeLiberation;
				if (numMin == 0)
				{
					AjouteDebug("regardeSiDoitLibererSalle for room=" + r.name + " doit libérer la salle immédiatement!");
					string mess10 = "Room:" + r.name + ". Doit libérer la salle immédiatement suite à une détection d'inactivité!";
					AjouteDebugCleode(bat.id, mess10);
					return true;
				}
				else
				{
					if (ts2.TotalMinutes > numMin)
					{
						AjouteDebug("regardeSiDoitLibererSalle for room=" + r.name + " doit libérer la salle!");
						string mess11 = "Room:" + r.name + ". Doit libérer la salle après une inactivé de " + ts2.TotalMinutes + " mn.";
						AjouteDebugCleode(bat.id, mess11);
						return true;
					}
				}
			}
			// occupied is only ever set to true here and is never cleared, so the caller's initial
			// false stands when no sensor blocked release.
			if (libre == 1)
			{
				occupied = true;
			}
			return false;
		}

		/// <summary>
		/// Counterpart used when no event is running. Any counted sensor reporting occupancy 1,
		/// with bit 1 of cleodeFlags set, marks activity. Returns true when cleodeReservation is 0,
		/// or when the activity has lasted longer than that many minutes. startTime and occupied
		/// are not read or written.
		/// </summary>
		public bool regardeSiDoitReserverSalle(Room r, Batiment bat, DateTime startTime, ref bool occupied)
		{
			int occupe = 0;
			DateTime now = DateTime.Now;
			// occ starts at now and drops to the earliest active occupancyDate. Example: readings
			// from 09:50 and 09:55 give occ = 09:50. With cleodeReservation 5, the method returns
			// true from 09:56 on (6 minutes > 5).
			DateTime occ = DateTime.Now;
			if (r.idCapteur != 0)
			{
				var localcapteurs = findCapteurFromRoom(bat, r);
				if (localcapteurs != null)
				{
					for (int l = 0; l < localcapteurs.Count; l++)
					{
						capteur t = localcapteurs[l];
						if (getBitFromValue(t.Flags, 1))
						{
							TimeSpan ts = new TimeSpan(2, 0, 0);
							now = DateTime.Now.Subtract(ts);
							if (t.batDate > now)
							{
								r.batteryTooOldMessage = false;
								bool mode = getBitFromValue(bat.cleodeFlags, 1);
								if (r.id == idDebug)
								{
									AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle mode=false occupancy=" + t.occupancy + " flag=" + mode + " occupancyDate=" + t.occupancyDate.ToLongDateString() + " " + t.occupancyDate.ToLongTimeString());
								}
								if (t.occupancy == 1)
								{
									if (mode)
									{
										occupe = 1;
										if (occ > t.occupancyDate)
										{
											occ = t.occupancyDate;
										}
									}
								}
							}
							else
							{
								if (!r.batteryTooOldMessage)
								{
									r.batteryTooOldMessage = true;
									if (r.id == idDebug)
									{
										AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle for room=" + r.name + " date for battery too old! " + t.batDate.ToShortDateString() + " " + t.batDate.ToShortTimeString());
									}
								}
							}
						}
						else
						{
							if (r.id == idDebug)
							{
								AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle pas normal");
							}
						}
					}
				}
				else
				{
					localcapteurs = findCapteurFromRoom(bat, r, 21);
					if (localcapteurs != null)
					{
						for (int l = 0; l < localcapteurs.Count; l++)
						{
							capteur t = localcapteurs[l];
							if (getBitFromValue(t.Flags, 1))
							{
								bool mode = getBitFromValue(bat.cleodeFlags, 1);

								if (r.id == idDebug)
								{
									AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle mode=false occupancy=" + t.occupancy + " flag=" + mode + " occupancyDate=" + t.occupancyDate.ToLongDateString() + " " + t.occupancyDate.ToLongTimeString());
								}
								if (t.occupancy == 1)
								{
									if (mode)
									{
										occupe = 1;
										if (occ > t.occupancyDate)
										{
											occ = t.occupancyDate;
										}
									}
								}
							}
							else
							{
								if (r.id == idDebug)
								{
									AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle pas normal");
								}
							}
						}

					}
					else
					{
						if (r.id == idDebug)
						{
							AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle cannot find capteur for this room!");
						}
					}
				}
			}
			else
			{
				if (r.id == idDebug)
				{
					AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle capteur id=0!");
				}
			}
			if (r.id == idDebug)
			{
				AjouteDebugCleode(bat.id, "regardeSiDoitReserverSalle for room=" + r.name + " occupe" + occupe + " idcapteur=" + r.idCapteur);
			}
			if (occupe == 1)
			{
				now = DateTime.Now;
				TimeSpan ts2 = now.Subtract(occ);
				if (r.id == idDebug)
				{
					AjouteDebugCleode(bat.id, "regardeSiDoitReserverSalle for room=" + r.name + " salle occupée depuis " + (ts2.TotalMinutes).ToString() + " minutes!");
				}
				int numMin = bat.cleodeReservation;
				if (numMin == 0)
				{
					if (r.id == idDebug)
					{
						AjouteDebugCleode(bat.id, "regardeSiDoitReserverSalle for room=" + r.name + " doit réserver la salle immédiatement!");
					}
					string mess10 = "Room:" + r.name + ". Doit réserver la salle immédiatement suite à une détection d'activité";
					AjouteDebugCleode(bat.id, mess10);
					return true;
				}
				else
				{
					if (ts2.TotalMinutes > numMin)
					{
						string mess11 = "Room:" + r.name + ". Doit réserver la salle suite à une activité détectée depuis " + (ts2.TotalMinutes).ToString() + " mn.";
						if (r.id == idDebug)
						{
							AjouteDebugCleode(bat.id, mess11);
						}
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Sensor-driven pass over every room. A room's events are scanned in list order, and the
		/// scan stops at the first event starting after now. A running event with real dates asks
		/// regardeSiDoitLibererSalle whether to release; if no event runs,
		/// regardeSiDoitReserverSalle may request a new booking through addEv. Every request is
		/// signalled with change = 1 for the change pass. Exceptions are caught per room, so one
		/// failing room does not stop the others.
		/// </summary>
		public void regardeSiDoitLiberer(Batiment bat)
		{
			// zeroDate marks unset times. An event with either time equal to it still counts
			// toward occupied, but it never triggers the sensor checks.
			DateTime zeroDate = new DateTime(2000, 1, 1);
			DateTime now = DateTime.Now;
			if (bat.Rooms != null && bat.Rooms.Count > 0)
			{
				for (int i = 0; i < bat.Rooms.Count; i++)
				{
					try
					{
						bool pasDEv = true;
						Room r = bat.Rooms[i];
						bool occupied = false;
						if (r.tvtr != null && r.tvtr.Count > 0)
						{
							for (int i2 = 0; i2 < r.tvtr.Count; i2++)
							{
								TVTRoomEvent tr = r.tvtr[i2];
								if (tr.startTime <= now && tr.endTime > now)
								{
									occupied = true;
								}
								if (tr.startTime > now)
								{
									break;
								}
								if (tr.endTime != zeroDate && tr.startTime != zeroDate && now >= tr.startTime && now <= tr.endTime)
								{
									pasDEv = false;
									bool occupe = false;
									if (regardeSiDoitLibererSalle(r, bat, tr.startTime, ref occupe))
									{
										AjouteDebug("regardeSiDoitLiberer (bat): doit libérer room=" + r.name);
										// change = 1 makes the change pass re-read the room.
										// occupied is forced to false even if this event set it a
										// moment earlier.
										r.change = 1;
										occupied = false;
									}
									else
									{
										if (occupe)
										{
											occupied = true;
											// Only events carrying exactly this description text
											// are eligible for the 5-minute extension.
											if (tr.description == "automatic reservation by TVTools due to sensor activity")
											{
												//on peut peut-être rallonger de 5 mn la reservation
												DateTime now22 = DateTime.Now;
												TimeSpan tsaa = tr.endTime.Subtract(now22);
												// A sensor-made booking with under 3 minutes left is
												// extended by 5 minutes, when it is the last event
												// or the next event starts no earlier than the end
												// of the extension.
												if ((tsaa.TotalMinutes < 3.0))
												{
													//regarde qu'il n'y a pasde resa juste après
													bool go = false;
													int nbmin = 5;
													if (i2 < r.tvtr.Count - 1)
													{
														//regarde le temps restant dans la resa qui est juste après
														now22 = now22.AddMinutes(-nbmin);
														// Example: the event ends at 10:30. A next event at
														// 10:40 satisfies 10:40 >= 10:35, so the event is
														// extended. A next event at 10:32 blocks the
														// extension.
														if (r.tvtr[i2 + 1].startTime != zeroDate && r.tvtr[i2 + 1].startTime >= tr.endTime.AddMinutes(nbmin))
														{
															go = true;
														}
													}
													else
													{
														go = true;
													}
													if (go)
													{
														AjouteDebug("on peut rallonger1");

														string mess66 = "Room:" + r.name + ". Etend l'événement en cours de " + nbmin + " mn.";
														AjouteDebugCleode(bat.id, mess66);
														r.change = 1;
														// addEv1 carries the id and the 5-minute duration of
														// the event to extend; it is separate from addEv,
														// which describes a new booking.
														r.addEv1 = new addEventClass();
														r.addEv1.duree = nbmin;
														r.addEv1.ID = tr.idEvent;
													}
												}
											}
										}
									}
								}
							}
						}
						if (pasDEv)
						{
							bool occupe = false;
							if (regardeSiDoitReserverSalle(r, bat, new DateTime(1900, 1, 1), ref occupe))
							{
								bool dr = true;
								if (r.id == idDebug)
								{
									AjouteDebugCleode(bat.id, "regardeSiDoitLiberer (bat): doit réserver room=" + r.name);
								}
								AjouteDebug("regardeSiDoitLiberer (bat): doit réserver room=" + r.name);
								// A cleodeEventDuration1 below 2 is replaced by 15 and stored back
								// on the building. Only the first event starting at or after now
								// is checked. Example: with a duration of 15, a next event in 10
								// minutes blocks the booking, while a next event in 40 minutes
								// allows a 15-minute one.
								if (bat.cleodeEventDuration1 < 2)
								{
									bat.cleodeEventDuration1 = 15;
								}
								int newDuration = bat.cleodeEventDuration1;

								if (r.tvtr != null && r.tvtr.Count > 0)
								{
									for (int i2 = 0; i2 < r.tvtr.Count; i2++)
									{
										TVTRoomEvent tr = r.tvtr[i2];
										if (tr.startTime >= now)
										{
											TimeSpan ts = tr.startTime.Subtract(now);
											if ((ts.TotalMinutes) < bat.cleodeEventDuration1)
											{
												dr = false;
												AjouteDebug("regardeSiDoitLiberer (bat): pas de place pour réserver");
												string mess10 = "Room:" + r.name + ". Pas de plage disponible pour créer un événement de " + bat.cleodeEventDuration1 + " mn.";
												AjouteDebugCleode(bat.id, mess10);
												break;
											}
											AjouteDebug("regardeSiDoitLiberer (bat): oui place pour réserver");
											if (((int)ts.TotalMinutes) < newDuration)
											{
												newDuration = (int)ts.TotalMinutes;
											}
											string mess11 = "Room:" + r.name + ". Plage disponible pour créer un événement de " + newDuration + " mn.";
											AjouteDebugCleode(bat.id, mess11);
											break;
										}
									}
								}
								if (dr)
								{
									AjouteDebug("!!!doitGererReservation must create event, duration=" + newDuration);
									AjouteDebugCleode(bat.id, "Room:" + r.name + " must create event, duration=" + newDuration);
									r.change = 1;
									r.addEv = new addEventClass();
									r.addEv.duree = newDuration;
									occupied = true;
								}
							}
							else
							{
								if (r.id == idDebug)
								{
									AjouteDebugCleode(bat.id, "regardeSiDoitLiberer (bat): false");
								}
							}
						}
						// The SQL update and the AjouteDebugLum line happen only on a state
						// change, so a steady room causes no writes.
						if (r.occupied != occupied)
						{
							string etat = "libre";
							if (occupied)
							{
								etat = "occupée";
							}
							AjouteDebugLum("room " + r.name + " state changed to " + etat);
							r.occupied = occupied;
							myTVTHelper.TVT.tvtEVW.RoomUpdateOccupiedSQL(r.id, r.occupied);
						}
					}
					catch (Exception ex)
					{
						AjouteDebug("regardeSiDoitLiberer Exception: " + ex.Message);
					}
				}
			}
		}


		/// <summary>
		/// Full refresh used at start and after a reload. It resets avertirID according to bit 9,
		/// loads V2 meeting jobs, re-reads every room with force, rebuilds every floor and then
		/// reports the queued ids.
		/// </summary>
		public void chercheEvenementsBatimentHead(TVTBookingElt t, Batiment bat, int delay)
		{
			if (getBitFromValue(t.Flags1, 9))
			{
				t.avertirID = null;
			}
			else
			{
				t.avertirID = new List<int>();
			}
			getMeetingJobsV2(t);
			chercheEvenementsBatiment1(t, bat, delay, force: true);
			refaitEvenementsFloors(t, bat, mode: false);
			if (!getBitFromValue(t.Flags1, 9) && t.avertirID != null && t.avertirID.Count > 0)
			{
				avertiNV(t.avertirID);
			}
		}



		/// <summary>
		/// Thread body for building j of booking element i. delay both indexes taskStates and sets
		/// the start delay in seconds. The loop runs while taskStates[delay] is 1, and the method
		/// writes 2 on exit, including after an exception.
		/// </summary>
		public void chercheEvenementsBatiment(int mi, int mj, int mdelay)
		{
			int i = mi;
			int j = mj;
			int delay = mdelay;
			try
			{
				taskStates[delay] = 1;
				AjouteDebug("chercheEvenementsBatiment " + i + " " + j + " " + delay);
				
				TVTBookingElt t = p.TVTBookingElts[i];
				t.metArgument();
				Batiment b = t.Batiments[j];
				b.metArgument();
				// Waits delay seconds before the first pass, so tasks with different delays start
				// at different times.
				Thread.Sleep(delay * 1000);
				b.mustCleode = chercheSiDoitTraiterCapteurs(b);
				//On cherche les evenements pour la première fois.
				chercheEvenementsBatimentHead(t, b, delay);


				// cmpt counts loop passes; every 61st pass checks stats and may reload the
				// building from SQL. A reload closes the old rooms' connections, replaces the
				// building in t.Batiments, recomputes mustCleode and repeats the full head pass.
				int cmpt = 0;
				while (taskStates[delay] == 1)
				{
					cmpt++;
					if (cmpt > 60)
					{
						cmpt = 0;
						regardeSiDoitFaireStats(t, b);
						if (regardeSiDoitRechargerBat(t, b))
						{
							List<Batiment> lb3 = myTVTHelper.TVT.tvtEVW.getBatimentSQL(b.id, 2);

							if (lb3 != null && lb3.Count > 0)
							{
								closeConnections(b);
								b = lb3[0];
								t.Batiments[j] = b;
								AjouteDebug("chercheEvenementsBatiment must reload " + b.name);
								b.metArgument();
								b.mustCleode = chercheSiDoitTraiterCapteurs(b);
								chercheEvenementsBatimentHead(t, b, delay);
							}
						}
					}

					Thread.Sleep(1000);
					chercheEvenementsBatimentChange(t, b, delay);
				}
				// Reached only after a stop request. Room connections are closed before the task
				// reports state 2.
				closeConnections(b);
				AjouteDebug("chercheEvenementsBatiment END " + i + " " + j + " " + delay);
			}
			catch (Exception ex)
			{
				AjouteDebug("chercheEvenementsBatiment Exception: " + ex.Message);
			}
			taskStates[delay] = 2;
		}

		/// <summary>
		/// Closes each room's connection in turn. An exception stops the remaining rooms but is
		/// logged, and the method does not rethrow.
		/// </summary>
		public void closeConnections(Batiment bat)
		{

			AjouteDebug("closeConnections");
			try
			{
				if (bat.Rooms != null && bat.Rooms.Count > 0)
				{
					for (int i = 0; i < bat.Rooms.Count; i++)
					{
						bat.Rooms[i].closeConnection();
					}
				}
			}
			catch (Exception ex)
			{
				AjouteDebug("closeConnections exception=" + ex.Message);
			}
			AjouteDebug("closeConnections fin");
		}




		/// <summary>
		/// Clears bit numByte, which is a bit index, then sets it when bit is true. Examples:
		/// setValueFromBit(5, 1, true) returns 7, and setValueFromBit(7, 2, false) returns 3.
		/// </summary>
		public int setValueFromBit(int val, int numByte, bool bit)
		{
			int masque = 1 << numByte;
			if ((val & masque) != 0)
			{
				val -= masque;
			}
			if (bit)
			{
				val += masque;
			}
			return val;
		}

		/// <summary>
		/// Tests bit numByte as a bit index. Example: getBitFromValue(512, 9) is true because 1
		/// &lt;&lt; 9 is 512. C# masks int shift counts to their low 5 bits, so an index of 32
		/// tests bit 0.
		/// </summary>
		public bool getBitFromValue(int val, int numByte)
		{
			int masque = 1 << numByte;
			if ((val & masque) != 0)
			{
				return true;
			}
			return false;
		}


	}
}
