/*
 * Handles a controller's distributor-management requests and publishes a head database into the
 * "Diffusion" playlist of each listed target. ADGetDistributors first checks the caller's cloud
 * name and email, then dispatches on tvtParams.var1. Most of its branches reload the distributor
 * data through ADGetDatasFromExcel and report success by setting command1 to "OK". ADPublish loads
 * the head masterDb XML and decodes the base64 list of targets stored in it; with ten or more
 * targets it writes a command file for TVTSchedulerScanner, and with fewer it rebuilds each
 * target's Diffusion masterDb inline. testLicenceAD posts a licence code to a web service, then
 * looks up the order that licence belongs to, and only logs the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using DorvoMex.Models;
using QuaviZo.sources;
using System.IO;
using System.Collections.Specialized;
using System.Resources;
using Google.Apis.Drive.v2;
using System.Xml.Serialization;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
 
		/// <summary>
		/// Publish database
		/// </summary>
		/// <param name="v">the view bag</param>
		/// <param name="databaseId">the id of the head database</param>
		/// <param name="modeDelete">the delete mode passed to the queued task</param>
		/// <returns></returns>
		private string ADPublish(myViewBag v,int databaseId,int modeDelete)
        {
			// Returns "" when the head cannot be resolved or loaded, an "error:" or "not
			// supported" string for configuration problems, "OK:put in queue" when the work is
			// deferred, and "OK" after inline processing. It returns null only when an exception
			// reaches the outer catch.
			try
			{
				string res = "";
				// This culture is used to parse the op start and end dates and to format
				// publishedDate. Its date separator is "/", so the "/" in the custom formats
				// matches literally.
				System.Globalization.CultureInfo frFR = new System.Globalization.CultureInfo("fr-FR");

				AjouteDebug("ADPublish databaseId=" + databaseId);
				// Resolves the head database id to its relative media path. A null or empty path
				// stops the publish with "".
				string rootName = getFullMediaItemName1(v, databaseId, "");
				if (rootName == null || rootName == "")
				{
					AjouteDebug("ADPublish rootname emty for id=" + databaseId);
					return "";
				}
				// rootNameHead drops the first 11 characters of the path when it is longer than
				// 10, then drops the last segment with Path.GetDirectoryName. It is used only as
				// command1 of the queued task.
				string rootNameHead = rootName;
				if (rootNameHead.Length > 10) rootNameHead = rootNameHead.Substring(11);
				rootNameHead = Path.GetDirectoryName(rootNameHead); // on enleve le .tvt
				// Absolute path of the head database file. Trailing backslashes are trimmed so
				// that loadMyXML and saveMyXML receive a file path.
				string origName = mediasDir + "\\misc\\Databases\\" + rootName;
				origName = origName.TrimEnd('\\');
				AjouteDebug("ADPublish origName=" + origName + " rootName=" + rootName);

				myXML xml = new myXML();
				xml = xml.loadMyXML(origName);
				// The head needs at least two fields to continue. Later steps read fields 0 and 9
				// of the head, and fields 5, 8, 9, 10 and 14 of the target, by position.
				if (xml == null || xml.fields == null || xml.fields.Count < 2)
				{
					AjouteDebug("ADPublish cannot load masterdb.xml");
					return "";
				}
				// Types 12 and 14 pass this check, but type 12 is turned away below with "not
				// supported", so only type 14 is published.
				if (xml.specialType != 12 && xml.specialType != 14)
				{
					AjouteDebug("ADPublish only for specialType=12 or 14");
					return "";
				}
				if (xml.specialTypeParameter == "")
				{
					AjouteDebug("ADPublish cannot load masterdb1.xml");
					return "error: no level is configured";
				}
				AjouteDebug("ADPublish xml.specialTypeParameter=" + xml.specialTypeParameter);
				// metArgument runs after the specialTypeParameter check and before playListIds is
				// read. faitArgument runs just before the head is saved at the end.
				xml.metArgument();
				if (xml.playListIds == "")
				{
					AjouteDebug("ADPublish cannot load masterdb2.xml");
					return "error: no level is configured1";
				}
				if (xml.specialType == 12)
				{
					return "not supported";

				}
				// playListIds is base64 of UTF-8 text holding ';'-separated entries of the form
				// "id,name". For example, "42,North;57,South" yields two targets with ids 42 and
				// 57.
				byte[] bArray = Convert.FromBase64String(xml.playListIds);
				string pids = System.Text.Encoding.UTF8.GetString(bArray);
                AjouteDebug("ADPublish pids=" + pids);
                List<String> paths = pids.Split(';').ToList();
                // string.Split never returns null and always returns at least one element, so this
                // branch runs for any decoded text.
                if (paths != null && paths.Count > 0)
				{
					// Ten or more targets are deferred. A command file is dropped for
					// TVTSchedulerScanner and the request returns at once without touching any
					// playlist.
					if(paths.Count>=10)
                    {
						AjouteDebug("ADPublish count=" + paths.Count + " send command to TVTSchedulerScanner");

                        // The file name is the current tick count, so successive requests write
                        // separate command files.
                        string pt = BraraLinDir + "\\prive\\dotnet\\TVTSchedulerScanner\\mustExecuteTasks\\" + DateTime.Now.Ticks
                            + ".xml";
                        creeTousDirectory(pt);

                        QuaviZo.sources.GeneralParams p = new QuaviZo.sources.GeneralParams();
                        // var1 is fixed at 4. var2, var3 and command1 carry this request's head
                        // id, delete mode and rootNameHead. modeDelete reaches only this queued
                        // task, and the inline path below does not use it.
                        p.var1 = 4;
                        p.var2 = databaseId;
                        p.var3 = modeDelete;
                        p.command1 = rootNameHead;
                        p.write(pt);
                        return "OK:put in queue";
                    }
                    else
                    {
                        AjouteDebug("ADPublish files.Count=" + paths.Count);
                        // Fewer than ten targets are processed one by one here. A skipped target
                        // moves on to the next, but any exception ends the whole loop through the
                        // outer catch, which returns null.
                        for (int fi = 0; fi < paths.Count; fi++)
                        {
                            AjouteDebug("ADPublish files[fi]=" + paths[fi]);
                            List<String> sp = paths[fi].Split(',').ToList();
                            int spId = 0;
                            // A non-numeric id leaves spId at 0, and 0 is then resolved like any
                            // other id. The log line below reads sp[1], so an entry without a
                            // comma throws there.
                            try
                            {
                                spId = int.Parse(sp[0]);
                            }
                            catch
                            {
                            }
                            string spRootName = getFullMediaItemName1(v, spId, "");
                            // The null-conditional keeps a null name null, so the empty check
                            // below skips that target.
                            spRootName = spRootName?.TrimEnd('\\');
                            AjouteDebug("ADPublish files[fi]=" + paths[fi] + " id=" + spId + " name=" + sp[1] + " rootNameHead=" + spRootName);
                            if (spRootName == null || spRootName == "")
                            {
                                AjouteDebug("ADPublish rootname1 empty for id=" + spId);
                                continue;
                            }
                            // Created fresh for each target and handed to ADPublishOpMDB_find for
                            // every schedule record of that target.
                            List<ADPublishOpMDB> publishOps = new List<ADPublishOpMDB>();

                            // Lists the children of the target's level. The child named Diffusion
                            // is kept as the item itself. The children named Local, OP, Infos and
                            // Meteo are mapped to master database ids through
                            // trouveMasterDbIdFromLevel. If two children share a name, the later
                            // one wins.
                            List<MediaItems> subdatas = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID,

                                spId, null, "", false, "", false);
                            if (subdatas != null && subdatas.Count > 0)
                            {
                                MediaItems subdata = null;
                                int diffusionId = 0;
                                int opId = 0;
								int infoId = 0;
								int meteoId = 0;
								int localId = 0;
								for (int l = 0; l < subdatas.Count; l++)
                                {
                                    if (subdatas[l].name == "Diffusion")
                                    {
                                        subdata = subdatas[l];
                                        diffusionId = subdata.compteur;
                                    }
									if (subdatas[l].name == "Local")
									{
										localId = trouveMasterDbIdFromLevel(v, subdatas[l].compteur);
									}
									if (subdatas[l].name == "OP")
                                    {
                                        opId = trouveMasterDbIdFromLevel(v, subdatas[l].compteur);
                                    }
									if (subdatas[l].name == "Infos")
									{
										infoId = trouveMasterDbIdFromLevel(v, subdatas[l].compteur);
									}
									if (subdatas[l].name == "Meteo")
									{
										meteoId = trouveMasterDbIdFromLevel(v, subdatas[l].compteur);
									}
									
								}
                                // Missing OP, Infos and Meteo playlists are created from the
                                // defaults of a new distribData. Local is never created here, so
                                // localId can stay 0 and is written as such into Local rows.
                                if (opId == 0)
                                {
                                    AjouteDebug("ADPublish il faut créer playlist OP");
                                    distribData p = new distribData();

									opId = createPlaylistFromOtherPlaylist(v, p.defaultInfoId, spId, "OP");
                                }
                                if (infoId == 0)
                                {
									AjouteDebug("ADPublish il faut créer playlist Info");
									distribData p = new distribData();

									infoId = createPlaylistFromOtherPlaylist(v, p.defaultInfoIdR, spId, "Infos");
								}
								if (meteoId == 0)
								{
									AjouteDebug("ADPublish il faut créer playlist Meteo");
									distribData p = new distribData();

									meteoId = createPlaylistFromOtherPlaylist(v, p.defaultMeteoId, spId, "Meteo");
								}
                                AjouteDebug("ADPublish localId=" + localId+" OP=" + opId+" Info="+ infoId+" Meteo="+meteoId);
                                // Without a Diffusion child nothing is rebuilt for this target,
                                // and the head is not stamped or saved on its behalf.
                                if (subdata != null)
                                {
                                    // The target's Diffusion masterDb.xml. It is both the source
                                    // of the previous enabled flags and the file the rebuilt
                                    // playlist is saved to.
                                    string dr = mediasDir + "\\misc\\Databases\\" + spRootName + "\\Diffusion" + "\\masterDb.xml";
                                    dr = dr.TrimEnd('\\');
                                    AjouteDebug("ADPublish origName1=" + dr + " rootNameHead=" + rootName);

                                    myXML subxml = new myXML();
                                    subxml = subxml.loadMyXML(dr);
                                    if (subxml == null || subxml.fields == null || subxml.fields.Count < 2)
                                    {
                                        AjouteDebug("ADPublish cannot load masterdb sub.xml");
                                    }
                                    else
                                    {
                                        // The temp folder beside the Diffusion file is removed
                                        // recursively. A missing folder raises
                                        // DirectoryNotFoundException, which derives from
                                        // IOException and is ignored.
                                        string ds = Path.GetDirectoryName(dr) + "\\temp";
                                        try
                                        {
                                            Directory.Delete(ds, true);
                                        }
                                        catch (IOException) { }
                                        /// on efface tout
                                        subdatas = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID,
                                            subdata.compteur, null, "", false, "", false);
                                        // Lists the Diffusion level's own items and deletes every
                                        // file item (dirType 0) except masterDb.xml, then deletes
                                        // the Diffusion database rows. first is false only for the
                                        // first deleteMediaTVT1 call.
                                        AjouteDebug("ADPublish delete sub database id=" + subdata.compteur+" count="+subdatas.Count);
                                        List<ADPublishCheckedElt> checkedElts;
                                        if (subdatas != null && subdatas.Count > 0)
                                        {
                                            bool first = false;
                                            for (int k = 0; k < subdatas.Count; k++)
                                            {
                                                if (subdatas[k].dirType == 0 && subdatas[k].name!= "masterDb.xml")
                                                {
                                                    AjouteDebug("ADPublish delete database id=" + subdatas[k].compteur + " name=" + subdatas[k].name);
                                                    deleteMediaTVT1(v, subdatas[k].compteur, 5, true, first, false);
                                                    first = true;
                                                    v.myTVTHelper.TVT.tvtEVW.TVTMediasDatabase2DeleteSQL(0, 3, subdatas[k].compteur);
                                                }
                                            }
                                            v.myTVTHelper.TVT.tvtEVW.TVTMediasDatabaseDeleteSQL(0, 3, diffusionId);
                                        }
                                        /// on construit la nouvelle base
                                        /// on recupere enabled from subxml
                                        checkedElts = new List<ADPublishCheckedElt>();
                                        if (subxml.fields[0].records.Count > 0)
                                        {
                                            for (int j2 = 0; j2 < subxml.fields[0].records.Count; j2++)
                                            {
                                                ADPublishCheckedElt ap = new ADPublishCheckedElt();
                                                ap.id = subxml.fields[9].records[j2].id;
                                                if (subxml.fields[8].records[j2].val.ToLower() == "true")
                                                {
                                                    ap.enabled = true;
                                                }
                                                ajouteAListeADPublishCheckedElt(ap, checkedElts);
                                            }
                                            for (int j = 0; j < subxml.fields.Count; j++)
                                            {
                                                subxml.fields[j].records = new List<myRecord>();
                                            }
                                        }
                                        // k4 counts the rows appended so far. Each paste gets k4 +
                                        // 1 as a one-based position, and k4++ then yields the
                                        // zero-based index of the new row. For example, the first
                                        // paste passes 1, currenId becomes 0 and k4 becomes 1.
                                        int k4 = 0;
                                        List<Employee> lems = null;
                                        int currentId = 0;
                                        // Walks the head records. Field 9 holds each record's
                                        // path. Records under the promotions or prestations folder
                                        // are expanded from an op database, and every other record
                                        // is copied one-for-one.
                                        for (int i = 0; i < xml.fields[0].records.Count; i++)
                                        {
											bool doitpubSchedule = false;
											string name = xml.fields[9].records[i].val;
											name = name.ToLower();
											// Both sides are lowered, so the prefix match ignores
											// case. The second prefix is built by replacing
											// "promotions" with "prestations" in the already
											// lowered first prefix.
											string namein = "TVTCloud:/medias/misc/databases/OBNOTEC/AD/INSTALLATION/promotions";
											namein = namein.ToLower();
											if (name.StartsWith(namein))
											{
												doitpubSchedule = true;
											}
											namein = namein.Replace("promotions", "prestations");
                                            if (name.StartsWith(namein))
                                            {
                                                doitpubSchedule = true;
                                            }
                                            if (doitpubSchedule)
                                            {
												int initialId = xml.fields[9].records[i].id;
                                                // The op database is looked up by the record's
                                                // field-9 id. A missing or empty op is logged and
                                                // the record adds no rows.
                                                ADPublishOpMDB op = ADPublishOpMDB_find(v, publishOps, initialId);
                                                if(op==null || op.xml==null || op.xml.fields[0].records.Count==0)
                                                {
                                                    AjouteDebug("!!! ADPublish op=null!!");

													continue;
												}
                                                AjouteDebug("ADPublish op=ok");
                                                doitpubSchedule = false;
                                                // The op's rows are copied only if the op's id list
                                                // contains this target's spId. Otherwise the record
                                                // contributes nothing to this target.
                                                if (op.ids.Count>0)
                                                {
                                                    for (int j = 0; j < op.ids.Count; j++)
                                                    {
                                                        if (op.ids[j]==spId)
                                                        {
                                                            doitpubSchedule = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                                if (doitpubSchedule)
                                                {
                                                    AjouteDebug("ADPublish doitOp==true!!");
													// Every op row becomes a new target row. The row
													// then gets its old enabled flag back, takes field
													// 14 from the op row, and has its time conditions
													// read from field 5 with trailing commas trimmed.
													for (int j = 0; j < op.xml.fields[0].records.Count;j++)
                                                    {
														lems = masterDbPasteOtherTVT1(v, dr, op.databaseName, subxml, op.xml, j, k4 + 1, -1, k4 + 1, lems, currentId,true);
                                                        /// on reupere enabled
														bool modiSchedule = false;
                                                        int currenId = k4++;
														AjouteDebug("ADPublish curId1=" + currenId);
														subxml.fields[8].records[currenId].val = ADPublishCheckedElt_getValidate(checkedElts, subxml.fields[9].records[currenId].id);
                                                        subxml.fields[14].records[currenId].val = op.xml.fields[14].records[j].val;
														timeConditions tc = prendConditions(v, subxml.fields[5].records[currenId].val.TrimEnd(','));
                                                        // The op start date is parsed as "yyyy/MM/dd". If
                                                        // parsing fails, the fallback of 1 January 2000 is
                                                        // still written into the conditions.
                                                        if (op.xml.startDate != "")
                                                        {
                                                            System.DateTime std = new System.DateTime(2000, 1, 1);
                                                            try
                                                            {

                                                                std = System.DateTime.ParseExact(op.xml.startDate, "yyyy/MM/dd", frFR);
                                                            }
                                                            catch (Exception e)
                                                            {
                                                                AjouteDebug("ADPublishOP for startDate " + xml.startDate + " Exception error in date parse:" + e.Message.ToString());
                                                            }
                                                            tc.sd = std;
                                                            modiSchedule = true;
                                                        }
                                                        // The end date is handled the same way as the start
                                                        // date, including the same fallback on a parse
                                                        // failure.
                                                        if (op.xml.endDate != "")
                                                        {
                                                            System.DateTime std = new System.DateTime(2000, 1, 1);
                                                            try
                                                            {

                                                                std = System.DateTime.ParseExact(op.xml.endDate, "yyyy/MM/dd", frFR);
                                                            }
                                                            catch (Exception e)
                                                            {
                                                                AjouteDebug("ADPublishOP for endDate " + xml.endDate + " Exception error in date parse:" + e.Message.ToString());
                                                            }
                                                            tc.ed = std;
                                                            modiSchedule = true;
                                                        }
                                                        // Field 5 is rewritten through metConditions only
                                                        // when at least one date was set. Otherwise it keeps
                                                        // what the paste wrote.
                                                        if (modiSchedule) { 
                                                            subxml.fields[5].records[currenId].val=metConditions(v, tc);
                                                            AjouteDebug("ADPublishOP metDate=" + subxml.fields[5].records[currenId].val);
                                                        }
													}
												}
											}
                                            else
                                            {
												// A non-schedule record i is pasted from the head
												// file itself, and its previous enabled flag is
												// restored by id.
												lems = masterDbPasteOtherTVT1(v, dr, origName, subxml, xml, i, k4 + 1, -1, k4 + 1, lems, currentId);
                                                int currenId = k4++;
												subxml.fields[8].records[currenId].val = ADPublishCheckedElt_getValidate(checkedElts, subxml.fields[9].records[currenId].id);
											}
										}
										// The Diffusion file is rewritten only when lems is
										// non-null after the pastes. It stays null when no row was
										// pasted at all.
										if (lems != null)
										{
											// Rows whose field 10 label is "Playlist : Infos",
											// "Playlist : Meteo" or "Playlist : Local" are
											// repointed to this target's own sub-playlist. Field 9
											// gets the sub-playlist id and a TVTCloud path with
											// backslashes turned into slashes and spaces into %20.
											// For example, "Shop A\Site" gives
											// ".../databases/Shop%20A/Site/Infos/masterDb.xml".
											for (int i = 0; i < subxml.fields[0].records.Count; i++)
                                            {
												if (subxml.fields[10].records[i].val == "Playlist : Infos")
												{
													subxml.fields[9].records[i].id = infoId;
													string subname = "TVTCloud:/medias/misc/databases/"+spRootName+"/Infos/masterDb.xml";
													subname = subname.Replace("\\", "/");
													subname = subname.Replace(" ", "%20");
													subxml.fields[9].records[i].val = subname;
                                                    AjouteDebug("ADPublish Playlist : Infos found "+ subname);
												}

                                                if (subxml.fields[10].records[i].val == "Playlist : Meteo")
                                                {
                                                    subxml.fields[9].records[i].id = meteoId;
													string subname = "TVTCloud:/medias/misc/databases/" + spRootName + "/Meteo/masterDb.xml";
													subname = subname.Replace("\\", "/");
													subname = subname.Replace(" ", "%20");
													subxml.fields[9].records[i].val = subname;
													AjouteDebug("ADPublish Playlist : Infos found " + subname);
												}

                                                if (subxml.fields[10].records[i].val == "Playlist : Local")
                                                {
                                                    subxml.fields[9].records[i].id = localId;
													string subname = "TVTCloud:/medias/misc/databases/" + spRootName + "/Local/masterDb.xml";
													subname = subname.Replace("\\", "/");
													subname = subname.Replace(" ", "%20");
													subxml.fields[9].records[i].val = subname;
													AjouteDebug("ADPublish Playlist : Local found " + subname);
												}
											}
                                            // The row count is stored as text in var1 before the
                                            // file is saved.
                                            subxml.var1 = subxml.fields[0].records.Count.ToString();
											subxml.saveMyXML(dr, true);
										}
                                        // The head is stamped and saved once per successfully
                                        // loaded Diffusion file, so with several targets it is
                                        // saved several times.
                                        xml.publishedDate = System.DateTime.Now.ToString("dd/MM/yyyy HH:mm", frFR);
                                        xml.faitArgument();
                                        xml.saveMyXML(origName,false);
                                        AjouteDebug("ADPublish res=" + res);
                                    }
                                }
                                else
                                {
                                    AjouteDebug("ADPublish pas pu trouver Diffusion Playlist");
                                }
                            }
                        }
                    }
					// Reached after the loop even if every target was skipped.
					return "OK";

                }
				
			}
			catch (Exception e)
			{
				AjouteDebug("ADPublish Exception error1:" + e.Message);
			}
			return null;
		}

		/// <summary>
		/// Returns null without a user or email, or when the cloud name contains neither accepted
		/// host. On the test cloud only one specific account passes. On the production cloud two
		/// specific accounts pass, and any other user needs an Admin value of 2150.
		/// </summary>
		private async Task<TVTAwesomiumParams> ADGetDistributors(myViewBag v, TVTAwesomiumParams tvtParams)
		{
			if (v == null || v.tvtUser == null)
			{
				return null;
			}
			if (v.userEmail == "")
			{
				return null;
			}
			/// on a acces si l'utilisateur est distributor@mail.example
			string nomCloud = getNomCloud(v);
			AjouteDebug("ADGetDistributors nomCloud=" + nomCloud + " v.tvtUser.email=" + v.userEmail);
			if (!nomCloud.Contains("test-cloud.example") && !nomCloud.Contains("prod-cloud.example")) {
                return null;
            }
			if (nomCloud.Contains("test-cloud.example"))
			{
				if (v.userEmail != "tester@mail.example")
				{
					return null;

				}
			}
			if (nomCloud.Contains("prod-cloud.example"))
			{
				if (v.userEmail != "distributor@mail.example" && v.userEmail != "tester@mail.example" )
				{

					if (v.tvtUser.Admin != 2150)
					{
						return null;

					}
				}
			}
			AjouteDebug("ADGetDistributors A3");
			try
			{
				// Dispatches on var1. A successful case sets command1 to "OK" and returns
				// tvtParams with its results in the var fields. A failed case breaks out and the
				// method returns null.
				switch (tvtParams.var1)
				{
					case 2:
						/// ajoute une distribution
						AjouteDebug("ADGetDistributors new distrib=" + tvtParams.command2);
						/// on reprend la base de données
						distribData dD = ADGetDatasFromExcel(v, nomCloud, true);
						if(dD!= null)
						{
							// On success, var1 gets the new user's Compteur and var2 to var4 get
							// the head playlist, media and schedule-level ids.
							TVTUser asub = await ADCreateDistributor(v, dD, tvtParams.command2);
							if (asub != null)
							{
								tvtParams.command1 = "OK";
								tvtParams.var1 = asub.Compteur;
								tvtParams.var2 = dD.headPlaylistId;
								tvtParams.var3 = dD.headMediaId;
								tvtParams.var4 = dD.headScheduleLevelId;
								return tvtParams;
							}
						}
						break;
					case 3:
						/// envoie la liste des garages
						TVTUser au1 = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(tvtParams.var2);
						if (au1 == null)
						{
							AjouteDebug("ADGetDistributors selDistrib=null");
						}
						else
						{
							/// on reprend la base de données
							dD = ADGetDatasFromExcel(v, nomCloud, true);
							if (dD != null)
							{
								/// ici on va trouver les garages
								string nameo = au1.Name.ToLower();
								for (int i = 0; i < dD.distribs.Count; i++)
								{
									string name = getDistriName(dD.distribs[i].name, dD.distribs[i].refe);
									name = name.ToLower();
									if (name == nameo)
									{
										// The first match that has garages returns them sorted and
										// serialized as UTF-8 base64 in command2. A match without
										// garages lets the loop go on, and the case ends with
										// null.
										if (dD.distribs[i].garages.Count > 0)
										{
											/// on sort la liste des garages
											dD.distribs[i].garages.Sort();
											string temp = SerializeObject(dD.distribs[i].garages);
											byte[] toEncodeAsBytes = System.Text.Encoding.UTF8.GetBytes(temp);
											tvtParams.command2 = System.Convert.ToBase64String(toEncodeAsBytes);
											tvtParams.command1 = "OK";
											return tvtParams;
										}
									}
								}
							}
						}
						break;
					case 4:
						/// ajoute un garage
						AjouteDebug("ADGetDistributors new garage=" + tvtParams.command2);
						AjouteDebug("ADGetDistributors new distrib=" + tvtParams.command2);

						/// on reprend la base de données
						dD = ADGetDatasFromExcel(v, nomCloud, true);
						if (dD != null)
						{
							// Creates a garage under distributor var2, with command2 as its name
							// and var4 passed through. On success the distributor-level playlist,
							// media and schedule ids are returned.
							TVTUser asub = await ADCreateGarage(v, dD, tvtParams.var2,tvtParams.command2, tvtParams.var4);
							if (asub != null)
							{
								tvtParams.command1 = "OK";
								tvtParams.var1 = asub.Compteur;
                                tvtParams.var2 = dD.distribPlaylistId; 
                                tvtParams.var3 = dD.distribMediaId;
								tvtParams.var4 = dD.distribScheduleLevelId;
								return tvtParams;
							}
						}
						break;
					case 5:
						/// on efface un garage id=tvtParams.var2
						dD = ADGetDatasFromExcel(v, nomCloud,false);
						if (dD != null)
						{
							TVTUser asub = await ADDeleteGarage(v, dD, tvtParams.var2);
							if (asub != null)
							{
								tvtParams.command1 = "OK";
								return tvtParams;
							}
						}
						break;
					case 6:
						/// ajoute CSV
						/// on reprend la base de données
						dD = ADGetDatasFromExcel(v, nomCloud, true);
						if (dD != null)
						{
							// Success depends on ADImportCSV returning exactly "OK". Any other
							// text falls through to null.
							string res = ADImportCSV(v, dD, tvtParams.var2, tvtParams.command2);
							if (res == "OK")
							{
								tvtParams.command1 = "OK";
								return tvtParams;
							}
						}
						break;
					case 7:
						/// publish Distrib
						string resPublish = ADPublish(v, tvtParams.var2,tvtParams.var3);
						tvtParams.command1 = resPublish;
						return tvtParams;
					case 8:
						/// renvoie les ids de la tete
						dD = ADGetDatasFromExcel(v, nomCloud, false);
						if (dD != null)
						{
							// Returns the head playlist, media, schedule-level and user ids
							// without checking any distributor.
							tvtParams.var1 = dD.headPlaylistId;
							tvtParams.var2 = dD.headMediaId;
							tvtParams.var3 = dD.headScheduleLevelId;
							tvtParams.var4 = dD.headUserId;
							tvtParams.command1 = "OK";
							return tvtParams;
						}

						break;

					case 9:
						/// test license
						testLicenceAD(v, "XXXX-XXXX-XXXX");

						break;

						default:
						/// lit les distributeurs
						/// on reprend la base de données
						dD = ADGetDatasFromExcel(v, nomCloud, true);
						if (dD != null)
						{
							if (dD.distribs.Count > 0)
							{
								dD.distribs.Sort();
								tvtParams.command2 = "";
								for (int i = 0; i < dD.distribs.Count; i++)
								{
									if(tvtParams.command2!="") tvtParams.command2 += ";";
									tvtParams.command2 += dD.distribs[i].name;
								}
								tvtParams.command1 = "OK";
								return tvtParams;
							}
						}
						break;
				}
			}
			catch (Exception e)
			{
				AjouteDebug("ADGetDistributors Exception error:" + e.Message);
			}
			return null;
		}

		private void testLicenceAD(myViewBag v, string licenceH)
		{
			try
			{
				// Trims the code and removes every dash, so "ABCD-EFGH-IJKL" becomes the 12
				// characters "ABCDEFGHIJKL". Any other length is rejected after logging.
				AjouteDebug("testLicenceAD licence=" + licenceH);
				/// supprime tous les -
				string xxxx = licenceH;
				xxxx=xxxx.Trim();
				string xxxx1 = xxxx.Replace("-", "");

				// Check the input is the right length.
				if (xxxx1.Length != 12)
				{

					AjouteDebug("testLicenceAD licence should have 14 characters");
					return;

				}
				else
				{

					TVTLicenceItem licence = new TVTLicenceItem();
					// The code is posted as the form field "codelicence", and the reply is read as
					// an XML list of Licence1. XmlSerializer throws on XML it cannot map, and the
					// outer catch logs that.
					using (WebClient wb = new WebClient())
					{
						// Set up the data to POST to the validation webservice.
						var data = new NameValueCollection();
						data.Add("codelicence", xxxx1);
						// Make the POST
						var response = wb.UploadValues("http://licensing.example/basetvt/ClientFinals/LitLicence2", data);
						// Convert the response in a MemoryStream to give to the XMLSerializer
						string responseString = Encoding.UTF8.GetString(response);

						AjouteDebug("testLicenceAD licence for " + xxxx1 + " res=" + responseString);

						var stream = new MemoryStream(response);
						var serializer = new XmlSerializer(typeof(List<Licence1>));
						// Deserialize the raw XML returned from the webservice to a LicenceItem object.
						List<Licence1> litem = (List<Licence1>)serializer.Deserialize(stream);
						AjouteDebug("testLicenceAD A1");
						if (litem != null && litem.Count > 0)
						{
							AjouteDebug("testLicenceAD A2");
							// The first licence's CommandeId is posted as "idcommande" and the
							// reply is read as a list of Commande1. This inner try keeps an
							// order-lookup failure from reaching the outer handler.
							try
							{
								List<Commande1> commands = null;
								using (WebClient wb1 = new WebClient())
								{

									// Set up the data to POST to the validation webservice.
									AjouteDebug("getLCommandes com=3 id=" + litem[0].CommandeId.ToString());
									data = new NameValueCollection();
									data.Add("idcommande", litem[0].CommandeId.ToString());
									// Make the POST
									response = wb1.UploadValues("http://licensing.example/basetvt/Commandes/LitCommande", data);
									// Convert the response in a MemoryStream to give to the XMLSerializer
									responseString = Encoding.UTF8.GetString(response);
									AjouteDebug("command for " + xxxx1 + " res=" + responseString);
									stream = new MemoryStream(response);
									serializer = new XmlSerializer(typeof(List<Commande1>));

									// Deserialize the raw XML returned from the webservice to a LicenceItem object.
									commands = (List<Commande1>)serializer.Deserialize(stream);


								}
								// Exactly one order counts as found. Nothing is returned either
								// way, and the outcome exists only in the debug log.
								if (commands != null && commands.Count==1)
								{
									AjouteDebug("command trouvée pour licence");
								}
							}
							catch (Exception e)
							{
								AjouteDebug("testLicenceAD Exception1 error1:" + e.Message);
							}
						}

						else
						{
							AjouteDebug("testLicenceAD serialization error");
						}
					}
					licence.name = xxxx;
				}
			}
			catch (Exception e)
			{
				AjouteDebug("testLicenceAD Exception error1:" + e.Message);
			}
		}

	}


	
}
