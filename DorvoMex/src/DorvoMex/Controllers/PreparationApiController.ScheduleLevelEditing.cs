/*
 * Handles schedule levels, media trees and databases for the preparation API: renaming, deleting,
 * clearing and republishing schedule levels, finding level paths, building user name chains,
 * applying consent choices, finding an inherited logo, copying missing media item fields from a
 * copy database, logging condSEI values and removing unreferenced database files. Most request
 * handlers take a TELREVEXAwesomiumParams, read the ids from var1 and var2, and return the same or
 * a new object with text results in command1 or command2. A null return marks a failed access
 * check, lookup or exception. Paths on disk are built from the shared roots mediasDir, BraraLinDir
 * and tvtslideDir plus a level's full name. Every file or directory change is paired with a
 * matching call through telrevexEVW, so disk and database stay in step.
 */
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.Web.Http;
using System.Web.Http.Controllers;

namespace DorvoMex.Controllers
{
	public partial class PreparationApiController : ApiController
	{
		/// <summary>
		/// Takes the level id from var1 and the new name from command1. It returns null if access
		/// fails, if the lookup does not give exactly one row, if the level is the root, or if an
		/// exception occurs. An invalid name returns the params with an error text in command2.
		/// When the new name equals the current one, nothing changes and the params come back with
		/// command2 empty.
		/// </summary>
		private TELREVEXAwesomiumParams scheduleLevelsRenameLevel(DorvoMex.Models.myViewBag v, TELREVEXAwesomiumParams telrevexParams)
		{
			try
			{
				int id = telrevexParams.var1;
				string name = telrevexParams.command1;
				telrevexParams.command2 = "";
				AjouteDebug("scheduleLevelsRenameLevel level="+id+" name="+name);
				if (!verifieSiScheduleLevelEstAccessible(v, id, 2))
				{
					AjouteDebug("scheduleLevelsRenameLevel id=" + id + " not accessible for user " + v.userEmail);
					return null;
				}
				List<TELREVEXScheduler.sources.ScheduleLevels> sl = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, id, 0, "");
				// Exactly one row is required, so both zero rows and several rows end the request.
				if (sl == null || sl.Count != 1)
				{
					AjouteDebug("scheduleLevelsRenameLevel cannot find level=" + id);
					return null;
				}
				TELREVEXScheduler.sources.ScheduleLevels s = sl[0];
				// Fields are read after putArgument. The rename path calls faitArgument before
				// ScheduleLevelsUpdate, so the two calls are paired around the edit.
				s.putArgument();
				if (s.level == 0)
				{
					AjouteDebug("scheduleLevelsRenameLevel cannot rename from root for level=" + id);
					return null;
				}
				if (s.name != name)
				{
					bool valide = v.myTELREVEXHelper.valideNomDirectory(name);
					if (!valide)
					{
						AjouteDebug("scheduleLevelsRenameLevel error:please use only valid characters " + name);
						telrevexParams.command2 = "error:please use only valid characters";
						return telrevexParams;
					}
					// The old full name is read before ScheduleLevelsRename. It is needed both for
					// the source directory of the move and for the log text.
					string oldName = v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, id);
					v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsRename(id, name);
					s.name = name;
					// fullName is recomputed after the rename so the stored record and the target
					// directory use the new path.
					s.fullName = v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, id);
					s.faitArgument();
					v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsUpdate(s, v.telrevexUser.Compteur);
					// The move is skipped when either name is empty, so neither path is ever the
					// bare schedules root.
					if (oldName != "" && s.fullName != "")
					{
						string dir = mediasDir + "\\schedules\\" + oldName;
						string star = mediasDir + "\\schedules\\" + s.fullName;
						AjouteDebug("scheduleLevelsRenameLevel rename "+dir + " en " + star);
						v.myTELREVEXHelper.TELREVEX.renameDirectory(star, dir);
					}
					// The updated level is republished so the output under its new path is
					// regenerated.
					publishSchedule(v, 0, id, 0, s, 0, 1, "", "", "", "");
					// An audit entry of type 44 records the old and new full names under the
					// current user's Compteur.
					TELREVEXScheduler.sources.logs l = new TELREVEXScheduler.sources.logs();
					l.dt = DateTime.Now;
					l.idElt = id;
					l.idUser = v.telrevexUser.Compteur;
					l.type = 44;
					l.Param1 = "rename schedule level from " + oldName + " to " + s.fullName;
					v.myTELREVEXHelper.TELREVEX.telrevexEVW.sauveLogs(l, l.idUser);
				}
			}
			catch (System.Exception ex)
			{
				AjouteDebug("scheduleLevelsRenameLevel Exception error:" + ex.Message);
				return null;
			}
			return telrevexParams;
		}


		/// <summary>
		/// Clears the generated output of the level in var1 and publishes it again. Failed access
		/// or an empty lookup returns null, and the first row is used when several come back. An
		/// exception is only logged, and the params are still returned.
		/// </summary>
		private TELREVEXAwesomiumParams scheduleCleanPublish(DorvoMex.Models.myViewBag v, TELREVEXAwesomiumParams telrevexParams)
		{
			try
			{
				int id = telrevexParams.var1;
				telrevexParams.command2 = "";
				AjouteDebug("scheduleCleanPublish level=" + id );
				if (!verifieSiScheduleLevelEstAccessible(v, id, 1))
				{
					AjouteDebug("scheduleCleanPublish id=" + id + " not accessible for user " + v.userEmail);
					return null;
				}

				List<TELREVEXScheduler.sources.ScheduleLevels> sl = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, id, 0, "");
				if (sl == null || sl.Count == 0)
				{
					AjouteDebug("scheduleCleanPublish cannot find scheduleLevel " + id);
					return null;
				}
				TELREVEXScheduler.sources.ScheduleLevels sL = sl[0];
				sL.putArgument();
				// The full name is computed again from the current hierarchy, so the deleted paths
				// match the level's present position.
				sL.fullName = v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, id);
				v.myTELREVEXHelper.TELREVEX.deleteContentDirectory(mediasDir + "\\schedules\\" + sL.fullName);
				v.myTELREVEXHelper.TELREVEX.deleteContentDirectory(BraraLinDir + "\\trans\\schedules\\" + sL.fullName);
				v.myTELREVEXHelper.TELREVEX.deleteContentDirectory(mediasDir + "\\trans\\schedules\\" + sL.fullName);
				// An empty tvtslideDir means that output tree is not in use, so it is not touched.
				if(tvtslideDir!="")
				{
					v.myTELREVEXHelper.TELREVEX.deleteContentDirectory(tvtslideDir + "\\" + sL.fullName);
				}
				
				// Publishing runs after the deletions, so the new output is written into
				// directories that were just emptied.
				publishSchedule(v, 0, id, 0, sL, 0, 1, "", "", "", "");
			}
			catch (System.Exception ex)
			{
				AjouteDebug("scheduleCleanPublish Exception error:" + ex.Message);
			}
			return telrevexParams;
		}

		/// <summary>
		/// Empties the level's directories in the media, trans and optional tvtslide trees, then
		/// deletes the level's schedule rows, passing except through. An empty full name skips the
		/// disk step but still deletes the rows. An exception in the disk step is caught here and
		/// skips the row deletion.
		/// </summary>
		private void resetSchedule(DorvoMex.Models.myViewBag v, int scheduleLevelId, int except)
		{
			try
			{
				string oldName = v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, scheduleLevelId);
				if (oldName != "")
				{
					AjouteDebug("resetSchedule delete " + mediasDir + "\\schedules\\" + oldName);
					v.myTELREVEXHelper.TELREVEX.deleteContentDirectory(mediasDir + "\\schedules\\" + oldName);
					AjouteDebug("resetSchedule delete " + BraraLinDir + "\\trans\\schedules\\" + oldName);
					v.myTELREVEXHelper.TELREVEX.deleteContentDirectory(BraraLinDir + "\\trans\\schedules\\" + oldName);
					v.myTELREVEXHelper.TELREVEX.deleteContentDirectory(mediasDir + "\\trans\\schedules\\" + oldName);
					if (tvtslideDir != "")
					{
						AjouteDebug("resetSchedule delete " + tvtslideDir + "\\" + oldName);
						v.myTELREVEXHelper.TELREVEX.deleteContentDirectory(tvtslideDir + "\\" + oldName);
					}
				}
				v.myTELREVEXHelper.TELREVEX.telrevexEVW.deleteAllSchedulesForLevelSQL(scheduleLevelId, except);
			}
			catch (System.Exception ex)
			{
				AjouteDebug("resetSchedule Exception error:" + ex.Message);
			}

		}
        /// <summary>
        /// Runs the same steps as resetSchedule, but removes the rows through
        /// deleteAllSchedulesForLevel2SQL.
        /// </summary>
        private void resetSchedule2(DorvoMex.Models.myViewBag v, int scheduleLevelId, int except)
        {
            try
            {
                string oldName = v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, scheduleLevelId);
                if (oldName != "")
                {
                    AjouteDebug("resetSchedule delete " + mediasDir + "\\schedules\\" + oldName);
                    v.myTELREVEXHelper.TELREVEX.deleteContentDirectory(mediasDir + "\\schedules\\" + oldName);
                    AjouteDebug("resetSchedule delete " + BraraLinDir + "\\trans\\schedules\\" + oldName);
                    v.myTELREVEXHelper.TELREVEX.deleteContentDirectory(BraraLinDir + "\\trans\\schedules\\" + oldName);
                    v.myTELREVEXHelper.TELREVEX.deleteContentDirectory(mediasDir + "\\trans\\schedules\\" + oldName);
                    if (tvtslideDir != "")
                    {
                        AjouteDebug("resetSchedule delete " + tvtslideDir + "\\" + oldName);
                        v.myTELREVEXHelper.TELREVEX.deleteContentDirectory(tvtslideDir + "\\" + oldName);
                    }
                }
                v.myTELREVEXHelper.TELREVEX.telrevexEVW.deleteAllSchedulesForLevel2SQL(scheduleLevelId, except);
            }
            catch (System.Exception ex)
            {
                AjouteDebug("resetSchedule Exception error:" + ex.Message);
            }

        }

        /// <summary>
        /// Rebuilds the schedule of the level in var1. The level's output and schedule rows are
        /// cleared first, so creeSchedule2 starts from an emptied level. Exceptions are logged, and
        /// the params are still returned.
        /// </summary>
        private TELREVEXAwesomiumParams scheduleRaz(DorvoMex.Models.myViewBag v, TELREVEXAwesomiumParams telrevexParams)
		{
			try
			{
				
				int id = telrevexParams.var1;
				telrevexParams.command2 = "";
				AjouteDebug("scheduleRaz level=" + id);
				if (!verifieSiScheduleLevelEstAccessible(v, id, 1))
				{
					AjouteDebug("scheduleRaz id=" + id + " not accessible for user " + v.userEmail);
					return null;
				}

				List<TELREVEXScheduler.sources.ScheduleLevels> sl = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, id, 0, "");
				if (sl == null || sl.Count == 0)
				{
					AjouteDebug("scheduleRaz cannot find scheduleLevel " + id);
					return null;
				}
				TELREVEXScheduler.sources.ScheduleLevels s = sl[0];
				s.putArgument();
				
				resetSchedule(v, id, 0);
				creeSchedule2(v, s, true, 0, 0, null);
			}
			catch (System.Exception ex)
			{
				AjouteDebug("scheduleRaz Exception error:" + ex.Message);
			}
			return telrevexParams;
		}

		/// <summary>
		/// Deletes the level in var1. It needs access, exactly one matching row and a level other
		/// than the root. Disk content goes first, then the schedule rows through resetSchedule,
		/// then the level row, then an audit entry of type 43. An exception is logged, and the
		/// params are still returned.
		/// </summary>
		private TELREVEXAwesomiumParams scheduleLevelsDeleteLevel(DorvoMex.Models.myViewBag v, TELREVEXAwesomiumParams telrevexParams)
		{
			try
			{
				int id = telrevexParams.var1;
				telrevexParams.command2 = "";
				AjouteDebug("scheduleLevelsDeleteLevel level=" + id );
				if (!verifieSiScheduleLevelEstAccessible(v, id, 2))
				{
					AjouteDebug("scheduleLevelsDeleteLevel id=" + id + " not accessible for user " + v.userEmail);
					return null;
				}
				AjouteDebug("scheduleLevelsDeleteLevel A1");
				List<TELREVEXScheduler.sources.ScheduleLevels> sl = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, id, 0, "");
				if (sl == null || sl.Count != 1)
				{
					AjouteDebug("scheduleLevelsDeleteLevel cannot find level=" + id);
					return null;
				}
				AjouteDebug("scheduleLevelsDeleteLevel A2");
				TELREVEXScheduler.sources.ScheduleLevels s = sl[0];
				s.putArgument();
				if (s.level == 0)
				{
					AjouteDebug("scheduleLevelsDeleteLevel cannot delete master level!");
					return null;
				}
				AjouteDebug("scheduleLevelsDeleteLevel A3");
				// Only one fixed account skips the device check. Any other user cannot delete a
				// level while getPlayerPCList2 returns devices for it.
				if (v.telrevexUser.email != "superuser@vendor.example")
				{
					AjouteDebug("scheduleLevelsDeleteLevel A41");
					List<BraraLinResponseComputersEVW> playerPCList = getPlayerPCList2("", id, true);
					if (playerPCList != null && playerPCList.Count > 0)
					{
						AjouteDebug("scheduleLevelsDeleteLevel A42");
						AjouteDebug("scheduleLevelsDeleteLevel devices are set to this level or one of its sub levels!");
						return null;
					}
					AjouteDebug("scheduleLevelsDeleteLevel A43");
				}
				// The name is read while the level row still exists, and it is reused in the log
				// text.
				string oldName = v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, id);
				AjouteDebug("scheduleLevelsDeleteLevel A4 oldName="+oldName);
				// An empty name skips deleteDirectory, so the schedules root itself is never
				// targeted.
				if (oldName != "")
				{
					string maDirectory =mediasDir + "\\schedules\\" + oldName;
					AjouteDebug("scheduleLevelsDeleteLevel delete directory "+ maDirectory);
					v.myTELREVEXHelper.TELREVEX.deleteDirectory(maDirectory, false);
				}
				// The level still exists at this point, so resetSchedule can resolve its name and
				// clear the trans and tvtslide trees and the schedule rows.
				resetSchedule(v, id, 0);
				v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsDelete(id);
				TELREVEXScheduler.sources.logs l = new TELREVEXScheduler.sources.logs();
				l.dt = DateTime.Now;
				l.idElt = id;
				l.idUser = v.telrevexUser.Compteur;
				l.type = 43;
				l.Param1 = "delete schedule level " + oldName;
				v.myTELREVEXHelper.TELREVEX.telrevexEVW.sauveLogs(l, l.idUser);
				AjouteDebug("scheduleLevelsDeleteLevel fin");
			}
			catch (System.Exception ex)
			{
				AjouteDebug("scheduleLevelsRenameLevel Exception error:" + ex.Message);
			}
			return telrevexParams;
		}

		/// <summary>
		/// var1 picks the tree and var2 is the item id. An id of 0 returns null. The media,
		/// database and video manager cases resolve the item's full name, check access, and build
		/// the path text from the user's starting level for that tree. The schedule case checks the
		/// user's starting level instead of the item. An unknown type returns an object with
		/// command1 left unset.
		/// </summary>
		private TELREVEXAwesomiumParams getLevelsFromId(DorvoMex.Models.myViewBag v, TELREVEXAwesomiumParams telrevexParams)
		{
			try
			{
				TELREVEXAwesomiumParams t = new TELREVEXAwesomiumParams();
				int type = telrevexParams.var1;
				int id = telrevexParams.var2;
				if (id == 0) return null;
				AjouteDebug("getLevelsFromId type=" + type + " id=" + id);
				switch (type)
				{
					case 0: //media
						int tmpid0 = v.telrevexUser.startingLevelVideos;
						string name0 = getFullMediaItemName1(v, id, "");
						// Any trailing backslash is trimmed before the access check. For example,
						// "Videos\Clips\" becomes "Videos\Clips".
						name0 = name0.TrimEnd(new char[] { '\\' });
						if (verifyIfUserCanAccessMedia(v, name0, 0, true, null, true) == null) return null;
						t.command1 = getLevelsFromIdMedias(v, tmpid0, id, "");
						break;
					case 5://database
						int tmpid5 = v.telrevexUser.startingLevelDatabase;
						string name5 = getFullMediaItemName1(v, id, "");
						name5 = name5.TrimEnd(new char[] { '\\' });
						if (verifyIfUserCanAccessMedia(v, name5, 5, false, null, true) == null) return null;
						t.command1 = getLevelsFromIdMedias(v, tmpid5, id,"");
						break;
					case 15://video manager
						int tmpid15 = v.telrevexUser.startingLevelMD;
						string name15 = getFullMediaItemName1(v, id, "");
						name15 = name15.TrimEnd(new char[] { '\\' });
						if (verifyIfUserCanAccessMedia(v, name15, 5, false, null, true) == null) return null;
						t.command1 = getLevelsFromIdMedias(v, tmpid15, id, "");
						break;
					case 8://schedule
						int tmpid8 = v.telrevexUser.startingLevel;
						// A user with no starting schedule level gets null.
						if (tmpid8 == 0) return null;
						if (!verifieSiScheduleLevelEstAccessible(v, tmpid8, 0))
						{
							AjouteDebug("getLevelsFromId id=" + tmpid8 + " not accessible for user " + v.userEmail);
							return null;
						}
						List<TELREVEXScheduler.sources.ScheduleLevels> sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsList(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser);
						// An empty list leaves command1 unset, but t is still returned.
						if (sll != null && sll.Count > 0)
						{
							AjouteDebug("getLevelsFromId sll count=" + sll.Count);
							t.command1 = getScheduleLevelsFromId(v, sll, tmpid8, id, "");
							AjouteDebug("getLevelsFromId schedule get:" + t.command1);
						}
						break;
				}
				return t;

			}
			catch (System.Exception ex)
			{
				AjouteDebug("getLevelsFromId Exception error:" + ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Collects names from u upward through each Admin link, so the list runs from the user to
		/// the top. A null source starts a new list. The walk ends at Admin 0, at a user who is
		/// their own admin, or at an admin id that cannot be loaded.
		/// </summary>
		private List<string> getFullUserName(DorvoMex.Models.myViewBag v, TELREVEXUser u, List<string> source)
		{
			if (source == null)
				source = new List<string>();
			source.Add(u.Name);
			if (u.Admin != 0 && u.Admin != u.Compteur)
			{
				TELREVEXUser u1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(u.Admin);
				if (u1 != null)
				{
					return getFullUserName(v, u1, source);
				}
			}
			return source;
		}

		/// <summary>
		/// Builds a backslash-separated path from the top admin down to u, looking admins up in
		/// source instead of the database. Example: C has admin B, B has admin A, and A has admin
		/// 0. Calling with "" gives "C", then "B\C", then "A\B\C". The walk stops at admin 0, at a
		/// self-admin, or at an admin id not found in source.
		/// </summary>
		private string getFullUserName2(DorvoMex.Models.myViewBag v,TELREVEXUser u, List<TELREVEXUser> source, string fullname)
		{
			string retour = "";
			if (fullname == "")
				retour = u.Name;
			else
				retour=u.Name + "\\" + fullname;
			if (u.Admin != 0 && u.Admin!=u.Compteur)
			{
				for (int i = 0; i < source.Count; i++)
				{
					if (source[i].Compteur == u.Admin)
					{
						return getFullUserName2(v, source[i], source, retour);
					}
				}
			}
			return retour;
		}

		/// <summary>
		/// Applies a consent choice to the database item in var1. var2 values 0 and 2 validate all
		/// databases and then clear the flags. A value of 1 only clears the flags. Any other value
		/// changes nothing but still answers "OK". A bad id or failed access gives an error text in
		/// command1, and an exception returns null.
		/// </summary>
		private TELREVEXAwesomiumParams gereConsent(DorvoMex.Models.myViewBag v, TELREVEXAwesomiumParams telrevexParams)
		{
			try
			{
				TELREVEXAwesomiumParams t = new TELREVEXAwesomiumParams();
				int id = telrevexParams.var1;
				if (id<=0)
				{
					t.command1 = "Error:bad level";
					return t;
				}
				string name = getFullMediaItemName1(v, id, "");
				name = name.TrimEnd(new char[] { '\\' });
				if (verifyIfUserCanAccessMedia(v, name, 5, true, null, true) == null)
				{
					t.command1 = "Error:not authorized";
					return t;
				}
				switch (telrevexParams.var2)
				{
					case 0://validate all 
					case 2://validate progressively
						databaseValidationValidateAllDatabases(v,id);
						databaseValidationClearAllFlags(v, id);
						break;
					case 1://refuse
						databaseValidationClearAllFlags(v, id);
						break;
				}
				t.command1 = "OK";
				return t;
			}
			catch (System.Exception ex)
			{
				AjouteDebug("gereConsent Exception error:" + ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Walks from id up through each item's level parent. The first item with bit 32768 set in
		/// var1 and a non-empty description returns that description. A flagged item with an empty
		/// description does not stop the walk. Example: item 50 has the bit clear and level 12, and
		/// item 12 has the bit set and a description, so item 12's description is returned. Level 0
		/// or a missing item gives "".
		/// </summary>
		private string chercheLogoForLegal(DorvoMex.Models.myViewBag v, int id)
		{
			TELREVEXScheduler.sources.MediaItems m=v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, id);
			if (m != null)
			{
				m.putArgument();
				if ((m.var1 & 32768) == 32768)
				{
					if (m.description != "") return m.description;
				}
				if (m.level != 0)
				{
					return chercheLogoForLegal(v, m.level);
				}
			}
			else AjouteDebug("chercheLogoForLegal cannot find id=" + id);
			return "";
		}



		public void restoreMediaItems(DorvoMex.Models.myViewBag v, int startIdo, int startId)
		{
			try
			{
				// The connection string points at the decrypted server name with catalog
				// MyTempCopy. When sqlOptions is empty it uses a trusted connection, otherwise it
				// appends sqlOptions.
				string sqlName = v.myTELREVEXHelper.decryptString(v.myTELREVEXHelper.mySingletonForTELREVEX.myTELREVEXOptions.sqlName);
				string nameConnect = "Data Source = " + sqlName;
				if (v.myTELREVEXHelper.TELREVEX.sqlOptions == "")
				{
					nameConnect = nameConnect + "; Trusted_Connection = true; Initial Catalog = MyTempCopy";
				}
				else
					nameConnect = nameConnect + ";" + v.myTELREVEXHelper.TELREVEX.sqlOptions + "; Initial Catalog = MyTempCopy";

				// The children of startIdo come from the copy catalog, and the children of startId
				// from the default connection, which is called with an empty connection string.
				List<TELREVEXScheduler.sources.MediaItems> mio=v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, startIdo,null,"",false, nameConnect, false);
				if (mio != null && mio.Count > 0)
				{
					List<TELREVEXScheduler.sources.MediaItems> mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, startId,null,"",false,"",false);
					AjouteDebug("restoreMediaItems counto="+mio.Count);
					for (int i = 0; i < mio.Count; i++)
					{
						AjouteDebug("restoreMediaItems level=" + mio[i].level + " name=" + mio[i].name);
						if (mi != null && mi.Count > 0)
						{
							int found = -1;
							// The loop has no break, so with duplicate names the last match is
							// used.
							for (int j = 0; j < mi.Count; j++)
							{
								if (mi[j].name == mio[i].name)
								{
									found = j;
								}
							}
							// Items in the copy with no live match are only logged.
							if (found == -1)
							{
								AjouteDebug("restoreMediaItems no new media1 for " + mio[i].name +" dirtype="+mio[i].dirType);
							}
							else
							{
								AjouteDebug("restoreMediaItems found " + mio[i].name+" title="+mio[i].title);
								if (mio[i].dirType == 1)
								{
									// Directories are matched by name and compared level by level.
									// Each recursive call has its own catch, so a failure in one
									// subtree does not stop the parent loop.
									restoreMediaItems(v, mio[i].compteur, mi[found].compteur);
								}
								else
								{
									TELREVEXScheduler.sources.MediaItems mn = mio[i];
									TELREVEXScheduler.sources.MediaItems cm = mi[found];
									mn.putArgument();
									cm.putArgument();
									bool mettreAJour = false;
									// Only empty live values are filled from the copy. Fields that
									// already have a value are never overwritten.
									if (cm.title == "")
									{
										cm.title = mn.title; mettreAJour = true;
									}
									if (cm.condSEI == "")
									{
										cm.condSEI = mn.condSEI; mettreAJour = true;
									}
									// The update runs only if at least one field was copied.
									if(mettreAJour)
                                    {
										cm.faitArgument();
										v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateModifsMediaItems(cm, v.telrevexUser.Compteur);
										AjouteDebug("restoreMediaItems update");
									}
								}
							}
						}
						else
						{
							AjouteDebug("restoreMediaItems no new media for " + mio[i].name + " dirtype=" + mio[i].dirType);
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				AjouteDebug("restoreMediaItems Exception error:" + ex.Message);
			}
		}




		/// <summary>
		/// Walks every directory under startId and logs those with a non-empty condSEI.
		/// Non-directory items are skipped, and nothing is modified. The first directory whose name
		/// starts with either Diffusions prefix hands its subtree to checkMediaItems1.
		/// </summary>
		private void checkMediaItems(DorvoMex.Models.myViewBag v, int startId)
		{
			try
			{
				List<TELREVEXScheduler.sources.MediaItems> mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, startId, null, "", false, "", false);
				if (mi != null && mi.Count > 0)
				{
					for(int i=0;i<mi.Count;i++)
                    {
						if (mi[i].dirType == 1)
						{
							// The null test comes after the != "" test. A null value still gives
							// false, because null != null is false, and no exception is thrown.
							if (mi[i].condSEI != "" && mi[i].condSEI != "" && mi[i].condSEI!=null)
								AjouteDebug("checkMediaItems milo[i].condSEI: " + mi[i].condSEI + " for " + getFullMediaItemName1(v, mi[i].compteur, ""));
							if (mi[i].name.StartsWith("_Diffusions Automatiques") || mi[i].name.StartsWith("_Diffusions_Automatiques"))
							{
								checkMediaItems1(v, mi[i].compteur);
							}
							else
                            {
								checkMediaItems(v, mi[i].compteur);
							}
						}
					}							
				}
			}
			catch (System.Exception ex)
			{
				AjouteDebug("restoreMediaItems Exception error:" + ex.Message);
			}
		}

		/// <summary>
		/// Does the same directory walk without the prefix test, marking its log lines with "!!!".
		/// It stays in this method for all descendants.
		/// </summary>
		private void checkMediaItems1(DorvoMex.Models.myViewBag v, int startId)
		{
			try
			{
				List<TELREVEXScheduler.sources.MediaItems> mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, startId, null, "", false, "", false);
				if (mi != null && mi.Count > 0)
				{
					for (int i = 0; i < mi.Count; i++)
					{
						if (mi[i].dirType == 1)
						{
							if (mi[i].condSEI != "" && mi[i].condSEI!=null)
							{
								AjouteDebug("!!!checkMediaItems1 milo[i].condSEI: " + mi[i].condSEI + " for " + getFullMediaItemName1(v, mi[i].compteur, ""));
							}
							checkMediaItems1(v, mi[i].compteur);
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				AjouteDebug("restoreMediaItems Exception error:" + ex.Message);
			}
		}




		/// <summary>
		/// Removes files in a database directory that masterdb.xml no longer references. It returns
		/// null on a missing view bag, an empty email, an id of 0 or less, failed access, a missing
		/// master file, or a master file with fewer than two fields. On success it returns "ok".
		/// </summary>
		[System.Web.Http.Authorize]
		[System.Web.Http.HttpPost]
		public string cleanMasterDBHistory(int databaseID)
		{
			DorvoMex.Models.myViewBag v = this.getViewBag(true);
			if (v == null) return null;
			if (v.userEmail == "") return null;
			if (databaseID <= 0) return null;
			
			try
			{
				int databaseId = databaseID;
				string name = getFullMediaItemName1(v, databaseId, "");
				name = name.TrimEnd(new char[] { '\\' });
				if (verifyIfUserCanAccessMedia(v, name, 5, true, null,false) == null)
				{
					AjouteDebug("cleanMasterDBHistory not authorized for databaseID=" + databaseId + " name=" + name);
					return null;
				}
				string masterDBNAME = mediasDir + "\\misc\\Databases\\" + name + "\\masterdb.xml";
				AjouteDebug("cleanMasterDBHistory name=" + masterDBNAME);
				if (!System.IO.File.Exists(masterDBNAME))
				{
					AjouteDebug("cleanMasterDBHistory database doesn't exist " + masterDBNAME);
					return null;
				}
				TELREVEXScheduler.sources.myXML xp = new TELREVEXScheduler.sources.myXML();
				xp = xp.loadMyXML(masterDBNAME);
				if (xp == null || xp.fields == null || xp.fields.Count < 2)
				{
					AjouteDebug("cleanMasterDBHistory cannot load " + masterDBNAME);
					return null;					
				}
				List<string> used = new List<string>();
				// If the first field has no records, used stays empty, so every file other than
				// the master file is deleted below.
				if (xp.fields[0].records == null || xp.fields[0].records.Count==0)
                {
				}
                else
                {
                    // Records start at index 1, so record 0 is never read. The record count comes
                    // from fields[0] and is used to index every field named tvtdb.
                    for (int i = 1; i < xp.fields[0].records.Count; i++)
					{
						for (int j = 1; j < xp.fields.Count; j++)
						{
							if (xp.fields[j].name == "tvtdb")
							{
								string ele = xp.fields[j].records[i].val;
								if(ele != "")
								{
									// Each referenced name gets ".xml" appended. For example, a
									// value of "db7" keeps the file "db7.xml".
									ajouteAListeString(ele + ".xml", ref used);
								}
							}
						}
					}
				}
				AjouteDebug("cleanMasterDBHistory liste des databases utilisées " + String.Join(";", used));
				List<TELREVEXScheduler.sources.MediaItems> mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, databaseId, null, "", false, "", false);
				if (mi != null && mi.Count > 0)
				{
					for (int i = 0; i < mi.Count; i++)
					{
						// Only files are considered. The master file is excluded whatever its
						// letter case.
						if (mi[i].dirType == 0 && String.Compare(mi[i].name, "masterDb.xml", StringComparison.OrdinalIgnoreCase) != 0)
						{
							bool found = false;
							if (used.Count > 0)
							{
								for (int j = 0; j < used.Count; j++)
								{

									if (String.Compare(used[j], mi[i].name, StringComparison.OrdinalIgnoreCase) == 0)
									{
										found = true;
										break;
									}
								}
							}
							if (!found)
							{
								AjouteDebug("cleanMasterDBHistory doit détruire=" + mi[i].name);

								// The file is deleted from disk before its media item row is
								// removed.
								string fic = mediasDir + "\\misc\\Databases\\" + name + "\\" + mi[i].name;
								v.myTELREVEXHelper.deleteFile(fic);
								v.myTELREVEXHelper.TELREVEX.telrevexEVW.MediaItemsDelete(mi[i].compteur, 0, v.telrevexUser.Compteur, fic);
							}

						}
					}
				}
				return "ok";
			}
			catch (System.Exception ex)
			{
				AjouteDebug("cleanMasterDBHistory Exception error:" + ex.Message);
			}

			return null;
		}





	}
	
}
