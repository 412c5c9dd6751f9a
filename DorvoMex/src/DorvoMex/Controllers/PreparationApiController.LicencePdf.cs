/*
 * Builds a licence contract PDF from a Word template, and reads end clients, orders and licences
 * from a remote XML service over HTTP POST. generePDFForLicence fills the template's placeholder
 * tags with the level name, company details and a licence table, then exports the PDF under the
 * media folder. For a short list of user accounts it also mails that PDF, adding invoice details
 * fetched per licence. getLCommandes2 lists end clients and, for those with neither installer nor
 * distributor, calls getLCommandes1 to fetch and check their orders and licences. getLCommandes1
 * can also pass its orders to generePDFCommandes, depending on its mode number.
 */
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.XtraPrinting;
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Text;
using System.Security;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Threading.Tasks;
using System.Collections.Specialized;
using System.Data.SqlServerCe;
using System.Collections.Generic;
using QuaviZo.sources;
using DorvoMex.Models;
using System.Globalization;
using System.Xml.Serialization;
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Admin.Directory.directory_v1.Data;
using CalendarService = Google.Apis.Calendar.v3.CalendarService;
using UserCredential = Google.Apis.Auth.OAuth2.UserCredential;
using Google.Apis.Auth.OAuth2;
using System.Web.Http.Results;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
		/// <summary>
		/// Returns the PDF's disk path when returnFilename is true, otherwise its URL. Returns ""
		/// if the template does not load or any step throws, since the outer catch only logs the
		/// error.
		/// </summary>
		async Task<string> generePDFForLicence(myViewBag v, TVTUser user, List<TVTLicenceItem> lics, string scheduleLevelName, ScheduleLevels sl, List<Produit1> lp, bool returnFilename)
		{
			try
			{
				string origName = scheduleLevelName;
				// Turns the level path into a flat file name. For example "A\B\" is trimmed to
				// "A\B", then becomes "A_B", giving "Licence_A_B.pdf" in the "bis" subfolder.
				origName = origName.TrimEnd('\\');
				origName = origName.Replace('\\', '_');
				string PdfFilenameSave = mediasDir + @"bis\" + "Licence_" + origName + ".pdf";
				string PdfFilenameSaveURL = mediasURL + @"bis/" + "Licence_" + origName + ".pdf";
				AjouteDebug("generePDFForLicence filename=" + PdfFilenameSave);
				string WordFilename = TVToolsDir + @"\TVTSchedulerFlat\" + "_Licence2.docx";

				using (RichEditDocumentServer srv = new RichEditDocumentServer())
				{
					// If loading fails, the whole block is skipped and execution falls through to
					// the final return of "".
					bool res1 = srv.LoadDocument(WordFilename, DocumentFormat.OpenXml);
					if (res1 == true)
					{
						Document doc = srv.Document;
						string strFind = "#TVTLEVEL";
						// Every "#TVTLEVEL" tag becomes two lines: the level name, then "A la date
						// du" followed by today's short date in the server culture.
						string strReplace = scheduleLevelName + "\r\nA la date du " + DateTime.Now.ToShortDateString();
						DocumentRange[] ranges = doc.FindAll(strFind, SearchOptions.None, doc.Range);
						if (ranges != null)
						{
							for (int i = 0; i < ranges.Length; i++)
							{
								doc.Replace(ranges[i], strReplace);
							}
						}
						strFind = "#TVTNOM";
						strReplace = sl.Societe;
						// The address and postal lines are appended only when address, town and
						// postal code are all non-empty. Otherwise the company name appears alone.
						if (sl.adresse != "" && sl.ville != "" && sl.codePostal != "")
						{
							strReplace += "\r\n" + sl.adresse + "\r\n" + sl.codePostal + " " + sl.ville;
						}
						ranges = doc.FindAll(strFind, SearchOptions.None, doc.Range);
						if (ranges != null)
						{
							for (int i = 0; i < ranges.Length; i++)
							{
								doc.Replace(ranges[i], strReplace);
							}
						}
						strFind = "#TVTNEWLICENCES";
						strReplace = "";
						ranges = doc.FindAll(strFind, SearchOptions.None, doc.Range);
						// Only the first "#TVTNEWLICENCES" tag is replaced. The table is created
						// at that tag's start, and any later occurrences stay in the text.
						if (ranges != null && ranges.Length > 0)
						{
							doc.Replace(ranges[0], strReplace);
							// One header row plus one row per licence, with five columns. Rows for
							// licences filtered out below are left empty rather than removed.
							Table tElement = doc.Tables.Create(ranges[0].Start, lics.Count + 1, 5, AutoFitBehaviorType.AutoFitToWindow);
							doc.InsertText(tElement[0, 0].Range.Start, "Type");
							doc.InsertText(tElement[0, 1].Range.Start, "Code");
							doc.InsertText(tElement[0, 2].Range.Start, "Date Achat");
							doc.InsertText(tElement[0, 3].Range.Start, "Date Expiration");
							doc.InsertText(tElement[0, 4].Range.Start, "Nombre Licences");
							try
							{
								// BeginUpdate is paired with EndUpdate in the finally block, so
								// the table is closed even if filling a row throws.
								tElement.BeginUpdate();
								DateTime dtn = DateTime.Now;
								// The cutoff is the first day of the month two months back. For
								// example, any day in May gives 1 March, and licences starting on
								// or after that date count as recent.
								dtn = new DateTime(dtn.Year, dtn.Month, 1);
								dtn = dtn.AddMonths(-2);
								for (int i = 0; i < lics.Count; i++)
								{
									lics[i].putArgument();
									bool doit = false;
									// For the three listed accounts, only recent licences are
									// written. Every other user gets every licence.
									if (v.tvtUser.email == "manager@vendor.example" || v.tvtUser.email == "sales@vendor.example" || v.tvtUser.email == "admin@vendor.example")
									{
										if (lics[i].dtStart >= dtn)
											doit = true;
									}
									else
									{
										doit = true;
									}
									if (doit == true)
									{
										// A missing type label is derived from the product list
										// through getTypeSFromType before the row is written.
										if (lics[i].types == "" || lics[i].types == null)
										{
											lics[i].types = getTypeSFromType(lp, lics[i].type);
											AjouteDebug("generePDFForLicence lics[k].types=" + lics[i].types + " lics[k].type=" + lics[i].type);
										}
										doc.InsertText(tElement[i + 1, 0].Range.Start, lics[i].types);
										doc.InsertText(tElement[i + 1, 1].Range.Start, lics[i].name);
										doc.InsertText(tElement[i + 1, 2].Range.Start, lics[i].dtStart.ToString("dd/MM/yyyy"));
										doc.InsertText(tElement[i + 1, 3].Range.Start, lics[i].dtEnd.ToString("dd/MM/yyyy"));
										doc.InsertText(tElement[i + 1, 4].Range.Start, lics[i].nbreDiffs.ToString());
									}
								}
								// Centres the header row's paragraphs after all cells have been
								// filled.
								foreach (var paragraph in doc.Paragraphs.Get(tElement.FirstRow.Range))
									paragraph.Alignment = ParagraphAlignment.Center;
							}
							finally
							{
								tElement.EndUpdate();
							}

						}
						PdfExportOptions options = new PdfExportOptions();
						options.DocumentOptions.Author = "TVTools - Dorrera 2023";
						options.DocumentOptions.Title = "Contrat Licence TVTools";
						options.Compressed = false;
						options.ImageQuality = PdfJpegImageQuality.Highest;
						
						// Creates the folders on the target path first. FileMode.Create then
						// overwrites any earlier PDF for the same level.
						v.myTVTHelper.creeTousDirectory(PdfFilenameSave);
						using (FileStream pdfFileStream = new FileStream(PdfFilenameSave, FileMode.Create))
						{
                            srv.ExportToPdf(pdfFileStream, options);
						}
						// The mail is sent only when the current user is one of four listed
						// accounts. The recipient list used later is fixed and does not depend on
						// this user.
						if (v.tvtUser.email == "manager@vendor.example" || v.tvtUser.email == "contact@reseller.example" || v.tvtUser.email == "sales@vendor.example" || v.tvtUser.email == "admin@vendor.example")
						{
							string subject = "Commande de Licence Zenbetec";
							string body = "Bonjour,<br/><br/>";
							body += "Votre commande a été traitée.<br/><br/>";
							body += "pour le niveau " + scheduleLevelName + ".<br/>";
							sl.putArgument();
							// Company and address lines are added only when jjID is neither 2399
							// nor 0. Fields that are empty, or still hold "A renseigner", are
							// skipped one by one.
							if (sl.jjID != 2399 && sl.jjID != 0)
							{
								if (sl.Societe != "")
								{
									body += "Société: " + sl.Societe + "<br/>";
									subject = subject + ": " + sl.Societe;
								}
								if (sl.adresse != "" && sl.adresse != "A renseigner")
								{
									body += "Adresse: " + sl.adresse + "<br/>";
								}
								if (sl.codePostal != "" && sl.ville != "" && sl.ville != "A renseigner")
								{
									body += "         " + sl.codePostal + " " + sl.ville + "<br/>";
								}
							}
								body += "<br/>";
							DateTime dtn = DateTime.Now;
							dtn = new DateTime(dtn.Year, dtn.Month, 1);
							dtn = dtn.AddMonths(-2);
							// Unlike the table, the mail lists only recent licences, whoever the
							// user is, using the same two-months-back cutoff.
							for (int i = 0; i < lics.Count; i++)
							{
								lics[i].putArgument();
								if (lics[i].dtStart >= dtn)
								{
									string numeroFacture = "";
									string commentaire = "";
									try
									{
										// One request per licence asks the service for its record,
										// and the record's param1 is read as the order reference.
										// Any failure is only logged and leaves the reference
										// empty.
										using (WebClient client = new WebClient())
										{
											var vals = new NameValueCollection();
											vals.Add("idlicence", lics[i].licId.ToString());
											var ret = client.UploadValues("http://ns1.vendor.example/basetvt/ClientFinals/LitLicence", vals);
											String sret = System.Text.Encoding.UTF8.GetString(ret);
											AjouteDebug("generePDFForLicence sret=" + sret);
											MemoryStream memStream = new MemoryStream(ret);
											XmlSerializer serializer = new XmlSerializer(typeof(List<Licence1>));
											List<Licence1> rl = (List<Licence1>)serializer.Deserialize(memStream);
											if (rl != null && rl.Count > 0)
											{
												AjouteDebug("generePDFForLicence trouvée licence");
												numeroFacture = rl[0].param1;
											}
											else
											{
												if (rl == null)
												{
													AjouteDebug("generePDFForLicence pas trouvée licence");
												}
												else
												{
													AjouteDebug("generePDFForLicence pas trouvée licence1");
												}
											}
										}
									}
									catch (Exception e)
									{
										AjouteDebug("generePDFForLicence Exception error1:" + e.Message);
									}
									if (numeroFacture != "")
									{
										// The text after the first ';' becomes the comment. For
										// example "F123;urgent" gives the reference "F123" and the
										// comment "urgent"; without a ';' the whole value is the
										// reference.
										int ni = numeroFacture.IndexOf(';');
										if (ni != -1)
										{
											commentaire = numeroFacture.Substring(ni + 1);
											numeroFacture = numeroFacture.Substring(0, ni);
										}
									}
									if (numeroFacture != "")
										body += "Ref Commande:" + numeroFacture + "<br/>";
									body += "Type:" + lics[i].types + "<br/>";
									body += "Code:" + lics[i].name + " <br/> ";
									body += "Date d'activation:" + lics[i].dtStart.ToString("dd/MM/yyyy") + " <br/> ";
									body += "Date d'expiration:" + lics[i].dtEnd.ToString("dd/MM/yyyy") + " <br/> ";
									body += "Nbre diffuseurs:" + lics[i].nbreDiffs.ToString() + " <br/> ";
									if (commentaire != "")
										body += "Commentaires:" + commentaire + "<br/>";
									body += "<br/>";
								}
							}
							if (user.info != "" && user.info != null)
							{
							 	if (v.tvtUser.email == "manager@vendor.example" || v.tvtUser.email == "sales@vendor.example" || v.tvtUser.email == "admin@vendor.example" || v.logasEmail == "pm@vendor.example")
							 	{
							 		string password = "";
							 		// If the info holds ",webaccess_info:", the text after that
							 		// 16-character marker is taken, and a leading "password=" (9
							 		// characters, any case) is dropped. Otherwise the whole info
							 		// string is used.
							 		int li = user.info.IndexOf(",webaccess_info:");
							 		if (li != -1)
							 		{
							 			password = user.info.Substring(li + 16);
							 			if (password.ToLower().StartsWith("password="))
							 			{
							 				password = password.Substring(9);
							 			}
							 		}
							 		else
							 		{
							 			password = user.info;
							 		}
							 		body += "Identifiants de connexion: " + user.email + " / " + password + "<br/>";
							 		body += "<br/>";
							 	}
							}
							body += "Vous en souhaitant une bonne réception.<br/><br/>";
							// The generated PDF is attached. The mail call is awaited, so a
							// failure lands in the outer catch and makes the method return "".
							await mySendMail(v.myTVTHelper.TVToolsOptionsDir, "sales@vendor.example;admin@vendor.example;pm@vendor.example;manager@vendor.example", subject, body, PdfFilenameSave, "");
						}

						if (returnFilename)
						{
							return PdfFilenameSave;
						}
						else
						{
							return PdfFilenameSaveURL;
						}
					}
				}
			}
			catch (Exception e)
			{
				AjouteDebug("generePDFForLicence Exception error:" + e.Message.ToString());
			}
			return "";
		}

		/// <summary>
		/// Walks every end client returned by the service and logs orders with no licences, or
		/// licences with an empty schedule level. It builds no result.
		/// </summary>
		private void getLCommandes2(myViewBag v)
		{
			using (WebClient client = new WebClient())
			{
				var vals = new NameValueCollection();
				var ret = client.UploadValues("http://ns1.vendor.example/basetvt/ClientFinals/LitClients", vals);
				MemoryStream memStream = new MemoryStream(ret);
				XmlSerializer serializer = new XmlSerializer(typeof(List<ClientFinal1>));
				List<ClientFinal1> r = (List<ClientFinal1>)serializer.Deserialize(memStream);
				if (r == null || r.Count == 0)
				{
					AjouteDebug("getLCommandes2 nothing");
				}
				List<Produit1> lp = null;
				try
				{
					// If chercheLicenses throws, the error is swallowed and lp stays null. It is
					// still passed on to getLCommandes1.
					lp = chercheLicenses(true).ToList();
				}
				catch { }
				if (lp == null) { AjouteDebug("getLCommandes2 lp=null!!"); }
				int licCount = 0;
				int licCountN = 0;
				AjouteDebug("getLCommandes2 r.Count=" + r.Count);
				for (int i = 0; i < r.Count; i++)
				{
					// Each client is wrapped in its own try, so one failing client is logged and
					// the loop continues with the next.
					try {
						AjouteDebug($"!!!!! getLCommandes2 id={r[i].ClientFinalId} nom={r[i].Societe}");
						// Only clients attached to neither an installer nor a distributor are
						// examined. They are fetched in mode 2, which loads licences but builds no
						// PDF.
						if (r[i].InstallateurId.HasValue == false && r[i].DistributeurId.HasValue==false)
						{
							AjouteDebug($"oui");
							List<LCommande> commandes = getLCommandes1(v, lp, 2, r[i].ClientFinalId);
							if (commandes != null && commandes.Count > 0)
							{
								AjouteDebug("getLCommandes2 LCommands=" + SerializeObject(commandes));
								AjouteDebug("getLCommandes2 A1 commandes.Count=" + commandes.Count);
								for (int j = 0; j < commandes.Count; j++)
								{
									LCommande cc = commandes[j];
									if (cc.lics != null && cc.lics.Count > 0)
									{
										for (int k = 0; k < cc.lics.Count; k++)
										{
											// Lower-casing does not change the empty test. It only
											// guards against a null level, which would throw into
											// the per-client catch.
											string sl = cc.lics[k].ScheduleLevel.ToLower();
											if (sl == "")
											{
												AjouteDebug($"!!!norvanixExportDatas not normal for command id={cc.CommandeId} date achat={cc.Date_Achat_Licences} commentaire={cc.Commentaires}");
												AjouteDebug("!!!norvanixExportDatas no schedule level name");
											}
										}
									}
									else
									{
										AjouteDebug($"!!!norvanixExportDatas no licence for command id={cc.CommandeId} date achat={cc.Date_Achat_Licences} commentaire={cc.Commentaires}");
									}
								}
								AjouteDebug("!!!norvanixExportDatas licCount=" + licCount + " licCountN=" + licCountN);
							}
						}
					}
					catch(Exception e)
					{
						AjouteDebug("getLCommandes2 Exception error:" + e.Message.ToString());
					}
				}
			}
		}

		/// <summary>
		/// Fetches a client's orders, and in some modes their licences too. Returns the list in
		/// reversed service order, or null when the service returns no orders.
		/// </summary>
		private List<LCommande> getLCommandes1(myViewBag v, List<Produit1> lp, int com, int clientId)
		{
            AjouteDebug("getLCommandes1 com=" + com + " id=" + clientId);
            using (WebClient client = new WebClient())
			{
				var vals = new NameValueCollection();
				vals.Add("idinstallateur", clientId.ToString());
				var ret = client.UploadValues("http://ns1.vendor.example/basetvt/Commandes/LitCommandes", vals);
				String sret = System.Text.Encoding.UTF8.GetString(ret);
				// Renames the XML root element so the reply deserialises into RetourLCommandes2
				// instead of the name the service sends.
				sret = sret.Replace("RetourLCommandes1", "RetourLCommandes2");
				MemoryStream memStream = new MemoryStream(StringToUTF8ByteArray(sret));
				XmlSerializer serializer = new XmlSerializer(typeof(RetourLCommandes2));
				RetourLCommandes2 d = (RetourLCommandes2)serializer.Deserialize(memStream);
				List<Commande1> commandes=d.liste_commandes;
				if (commandes != null && commandes.Count > 0)
				{
					List<LCommande> ret1 = new List<LCommande>();
					for (int j = 0; j < commandes.Count; j++)
					{
						LCommande l = new LCommande(commandes[j]);
						// Modes 2, 4, 6 and 16 issue one extra request per order to load its
						// licences. Each licence code is trimmed of surrounding whitespace.
						if (com == 2 || com == 4 || com == 6 || com == 16)
						{
							using (WebClient client1 = new WebClient())
							{
								var vals1 = new NameValueCollection();
								vals1.Add("idcommande", commandes[j].CommandeId.ToString());
								ret = client1.UploadValues("http://ns1.vendor.example/basetvt/Commandes/LitLicences", vals1);
								memStream = new MemoryStream(ret);
								serializer = new XmlSerializer(typeof(List<Licence1>));
								List<Licence1> r=(List<Licence1>)serializer.Deserialize(memStream);
								if (r != null && r.Count > 0)
								{
									l.lics = new List<LLicence1>();
									for (int k = 0; k < r.Count; k++)
									{
										LLicence1 ll = new LLicence1(r[k]);
										ll.Code = ll.Code.Trim();
										l.lics.Add(ll);
									}
								}
							}
						}
						ret1.Add(l);
					}
					// Reverses the service order, so the element at index 0 is the last order the
					// service listed.
					ret1.Reverse();
					// In modes 4, 6 and 16 a PDF is built from all orders, and its result is
					// stored on the first order's message.
					if (com == 4 || com == 6 || com == 16)
                    {
						if (ret1 != null && ret1.Count > 0)
						{
							ret1[0].message = generePDFCommandes(v, ret1, lp);
						}
                    }
					return ret1;
				}
				else
				{
					AjouteDebug("getLCommandes1 r=null");
				}
			}
			return null;
		}

	}
}
