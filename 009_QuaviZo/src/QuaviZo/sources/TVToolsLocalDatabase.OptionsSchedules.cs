/*
 * Loads and saves one options row per company in mainOptions and one per user in usersOptions,
 * works out which schedule applies to each day of a requested span, and updates single schedule
 * and media rows. Most public methods first read TVT.typeDB: 1 hands the call to the matching …CE
 * method, 2 to the matching …SQL method, and any other value runs the OleDb code here. Writes use
 * myConnectionString and reads use myConnectionStringRead. Each OleDb path opens its own
 * connection, catches exceptions (usually storing the message in the shared error field and
 * logging it through TVT.AjouteDebug), and closes and disposes the connection in finally. Schedule
 * lookup runs chercheSemaine → trouveSchedule → readSchedule/readAllSElementOfSchedule over one
 * connection passed by ref.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using CommunClassLibrary;
using Microsoft.Win32;
using everyWhereDatabase;
using Chilkat;
using System.Drawing.Drawing2D;
using ICSharpCode.SharpZipLib;

namespace QuaviZo.sources
{
	public partial class TVToolsLocalDatabase
	{
		//---------------------------------------------
		// mainOptions
		//---------------------------------------------

		public TVTOptionsEVW CreateOptions(int company_ID, int masterCompany_ID)
		{
			// Creates the options row for company_ID in three steps: insert a bare row, fill it by
			// saving either the master company's options or a new default TVTOptionsEVW through
			// sauveOptions, then reload it with chargeOptions so the caller gets what the database
			// now holds.
			int typeBD = TVT.typeDB;
			switch (typeBD)
			{
				case 1:
					return CreateOptionsCE(company_ID, masterCompany_ID);
				case 2:
					return CreateOptionsSQL(company_ID, masterCompany_ID);
				default:
					OleDbConnection myConnection = null;
					// Masking with Int32.MaxValue clears the sign bit, so the start stamp is never
					// negative; the same mask is applied when the end stamp is taken for the
					// traced duration.
					int ms = Environment.TickCount & Int32.MaxValue;
					TVTOptionsEVW pr = null;
					try {
						myConnection = new OleDbConnection(myConnectionString);
						if (myConnection != null) {
							myConnection.Open();
							string command_String = "INSERT INTO mainOptions([company_ID]) VALUES (";
							command_String += "'" + company_ID.ToString() + "');";
							OleDbCommand myCommand = new OleDbCommand(command_String);
							myCommand.Connection = myConnection;
							myCommand.ExecuteNonQuery();
							myCommand.Dispose();
						}
					}
					catch (Exception ex) {
						error = ex.Message;
						TVT.AjouteDebug(error.ToString());
					}
					finally {
						if (myConnection != null) {
							if (myConnection.State == ConnectionState.Open) {
								myConnection.Close();
							}
							myConnection.Dispose();
						}
					}
					if (TVT.traceDuration) {
						int dtms = Environment.TickCount & Int32.MaxValue;
						dtms -= ms;
						TVT.AjouteDebug("CreateOptions: duration of SQL: "+dtms.ToString()+"ms");
					}
					
					// special copy from master company
					if (masterCompany_ID != 0) {
						// The master company's options are loaded and written under the new
						// company_ID, so the new row starts as a copy of the master's values.
						pr = chargeOptions(masterCompany_ID, false);
						sauveOptions(pr, company_ID);
					} else {
						pr = new TVTOptionsEVW();
						sauveOptions(pr, company_ID);
					}
					
					// Whatever the branch above did, the result is read back from the table, so a
					// failed insert or save shows up as a null return or stale values.
					pr = chargeOptions(company_ID, false);
					return pr;
			}
		}


		/// <summary>
		/// Returns the company's options, or null when no row matches or the query throws; special
		/// is only passed on to the SQL variant.
		/// </summary>
		public TVTOptionsEVW  chargeOptions(int company_ID, bool special)
		{
			int typeBD = TVT.typeDB;
			switch (typeBD)
			{
				case 1:
					return chargeOptionsCE(company_ID);
				case 2:
					return chargeOptionsSQL(company_ID, special);
				default:
					TVTOptionsEVW pr = null;
					error = null;
					OleDbConnection myConnection = null;
					int ms = Environment.TickCount & Int32.MaxValue;
					try {
						myConnection = new OleDbConnection(myConnectionStringRead);
						if (myConnection != null) {
							myConnection.Open();
							OleDbCommand myCommand = new OleDbCommand("SELECT * FROM mainOptions WHERE ((mainOptions.company_ID)=" + company_ID.ToString() + ");");
							myCommand.Connection = myConnection;
							// CommandBehavior.CloseConnection makes closing the reader close the
							// connection as well, so the finally block usually finds it already
							// closed.
							OleDbDataReader myData = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
							if (myData.Read()) {
								pr = new TVTOptionsEVW();
								if (myData["tvtoolsLocalDir"] != null) {
									pr.tvtoolsLocalDir = myData["tvtoolsLocalDir"].ToString();
								} else {
									pr.tvtoolsLocalDir = null;
								}

								int n = 0;
								// Columns are read by name, bufSX1..bufSXn and bufVX1..bufVXn with
								// n = pr.optionsNumber, filling array slots 0..n-1; bufVX text
								// goes through myIntParse.
								for (n = 0; n < pr.optionsNumber; n++) {
									string sx = "bufSX"+(n+1).ToString();
									if (myData[sx] != null) {
										pr.bufSX[n] = myData[sx].ToString();
									} else {
										pr.bufSX[n] = null;
									}
									string vx = "bufVX"+(n+1).ToString();
									if (myData[vx] != null) {
										string ch = myData[vx].ToString();
										pr.bufVX[n] = myIntParse(ch);
									} else {
										pr.bufVX[n] = 0;
									}
								}
								// When slot 11 (column bufSX12) is empty but slot 10 is set, slot
								// 11 is derived from it: "C:/tv" gives "C:/tv/videos". The value
								// is only filled in memory, not written back.
								if (pr.bufSX[11] == null || pr.bufSX[11] == "") {
									if (pr.bufSX[10] != null && pr.bufSX[10] != "") {
										pr.bufSX[11] = pr.bufSX[10] + "/videos";
									}
								}
								// The memo columns are read in their own try so that a failure
								// here is swallowed and the rest of the loaded options are still
								// returned.
								try {
									string mx = "bufMemo1";
									if (myData[mx] != null) {
										pr.bufMemo1 = myData[mx].ToString();
									} else {
										pr.bufMemo1 = null;
									}
									mx = "bufMemo2";
									if (myData[mx] != null) {
										pr.bufMemo2 = myData[mx].ToString();
									} else {
										pr.bufMemo2 = null;
									}
								}
								catch {
								}
								// ok is set to 1 only when a row was found and read.
								ok = 1;
							}
							myData.Close();
							myData.Dispose();
						}
					}
					catch (Exception ex) {
						error = ex.Message;
						TVT.AjouteDebug(error.ToString());
					}
					finally {
						if (myConnection != null) {
							if (myConnection.State == ConnectionState.Open) {
								myConnection.Close();
							}
							myConnection.Dispose();
						}
					}
					if (TVT.traceDuration) {
						int dtms = Environment.TickCount & Int32.MaxValue;
						dtms -= ms;
						TVT.AjouteDebug("chargeOptions: duration of SQL: "+dtms.ToString()+"ms");
					}
					return pr;
			}
		}

		/// <summary>
		/// Only typeDB 2 stores the credentials; every other value returns without doing anything.
		/// </summary>
		public void sauveAdminCredentials(string user, string password, int company_ID)
		{
			int typeBD = TVT.typeDB;
			switch (typeBD)
			{
				default:
					return;
				case 2:
					sauveAdminCredentialsSQL(user, password, company_ID);
					return;
			}
		}

		//---------------------------------------------
		// sauveOptions
		//---------------------------------------------
		public void sauveOptions(TVTOptionsEVW tvto, int company_ID)
		{
			int n;
			// The CE and SQL variants return at once; only other typeDB values fall through to the
			// OleDb code below.
			switch (TVT.typeDB) {
				case 1:
					sauveOptionsCE(tvto, company_ID);
					return;
				case 2:
					sauveOptionsSQL(tvto, company_ID);
					return;
			}
			
			error = null;
			OleDbConnection myConnection = null;
			int ms = Environment.TickCount & Int32.MaxValue;
			try {
				myConnection = new OleDbConnection(myConnectionString);
				if (myConnection != null) {
					myConnection.Open();
					String commandString = "SELECT * FROM mainOptions WHERE ((mainOptions.company_ID)=" + company_ID.ToString() + ");";
					OleDbCommand myCommand = new OleDbCommand(commandString);
					myCommand.Connection = myConnection;
					OleDbDataReader myData = myCommand.ExecuteReader();
					// If the company has no row yet, a bare row is inserted first so that the
					// UPDATE below has something to change.
					if (!myData.Read()) {
						myData.Close();
						// Est-ce que le record est présent ???
						TVT.AjouteDebug("cannot find Options in mainOptions Table. ReCreate Options for this company");
						commandString = "INSERT INTO mainOptions([company_ID]) VALUES (";
						commandString += "'" + company_ID.ToString() + "');";
						myCommand = new OleDbCommand(commandString);
						myCommand.Connection = myConnection;
						myCommand.ExecuteNonQuery();
						myCommand.Dispose();
					}
					myData.Close();
					myData.Dispose();
					// bufVX values are written into the SQL text as quoted literals, while
					// tvtoolsLocalDir, every bufSX and both memos use ? placeholders. With
					// optionsNumber 2 this gives "tvtoolsLocalDir=?, [bufVX1]='5', [bufVX2]='0',
					// [bufSX1]=?, [bufSX2]=?, [bufMemo1]=?,[bufMemo2]=?".
					commandString = "UPDATE mainOptions SET ";
					commandString += "tvtoolsLocalDir=?,";
					for (n = 0; n < tvto.optionsNumber; n++) {
						commandString += " mainOptions.[bufVX";
						commandString += (n+1).ToString();
						commandString += "]='";
						commandString += tvto.bufVX[n].ToString();
						commandString += "',";
					}
					for (n = 0; n < tvto.optionsNumber; n++) {
						commandString += " mainOptions.[bufSX";
						commandString += (n+1).ToString();
						commandString += "]=?,";
					}
					commandString += " mainOptions.[bufMemo1]=?,mainOptions.[bufMemo2]=? WHERE ((mainOptions.company_ID)=" + company_ID.ToString() + ");";
					myCommand = new OleDbCommand(commandString);
					// OleDb binds ? placeholders by position, not by name, so parameters must be
					// added in exactly the order the placeholders appear: tvtoolsLocalDir,
					// bufSX1..n, bufMemo1, bufMemo2.
					myCommand.Parameters.Add(new OleDbParameter("@tvtoolsLocalDir", OleDbType.Char, 50)).Value = tvto.tvtoolsLocalDir;
					for (n = 0; n < tvto.optionsNumber; n++) {
						string paramName = "@bufSX"+(n+1).ToString();
						// A null bufSX entry is stored as an empty string.
						if (tvto.bufSX[n] == null) {
							myCommand.Parameters.Add(new OleDbParameter(paramName, OleDbType.Char, 255)).Value = "";
						} else {
							myCommand.Parameters.Add(new OleDbParameter(paramName, OleDbType.Char, 255)).Value = tvto.bufSX[n];
						}
					}
					if (tvto.bufMemo1 == null || tvto.bufMemo1 == "") {
						myCommand.Parameters.Add(new OleDbParameter("@bufMemo1", OleDbType.Char, 255)).Value = "";
					} else {
						// The parameter size is (length + 1) × 2, so a 100-character memo is
						// declared with size 202; empty or null memos are sent as "" with size
						// 255.
						int l = tvto.bufMemo1.Length; l += 1;
						myCommand.Parameters.Add(new OleDbParameter("@bufMemo1", OleDbType.Char, l*2)).Value = tvto.bufMemo1;
					}
					if (tvto.bufMemo2 == null || tvto.bufMemo2 == "") {
						myCommand.Parameters.Add(new OleDbParameter("@bufMemo2", OleDbType.Char, 255)).Value = "";
					} else {
						int l = tvto.bufMemo2.Length; l += 1;
						myCommand.Parameters.Add(new OleDbParameter("@bufMemo2", OleDbType.Char, l*2)).Value = tvto.bufMemo2;
					}
					myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					myCommand.Dispose();
				}
			}
			catch (Exception ex) {
				error = ex.Message;
				TVT.AjouteDebug(error.ToString());
			}
			finally {
				if (myConnection != null) {
					if (myConnection.State == ConnectionState.Open) {
						myConnection.Close();
					}
					myConnection.Dispose();
				}
			}
			if (TVT.traceDuration) {
				int dtms = Environment.TickCount & Int32.MaxValue;
				dtms -= ms;
				TVT.AjouteDebug("sauveOptions: duration of SQL: "+dtms.ToString()+"ms");
			}
		}

		//---------------------------------------------
		// usersOptions
		//---------------------------------------------
		public TVTUserOptions chargeUserOptions(int userNum)
		{
			// Same read as chargeOptions but keyed on userNum in usersOptions, with no
			// tvtoolsLocalDir column and no derived bufSX fallback; returns null when no row
			// matches.
			int typeBD = TVT.typeDB;
			switch (typeBD)
			{
				default:
					TVTUserOptions pr = null;
					error = null;
					OleDbConnection myConnection = null;
					int ms = Environment.TickCount & Int32.MaxValue;
					try {
						myConnection = new OleDbConnection(myConnectionStringRead);
						if (myConnection != null) {
							myConnection.Open();
							OleDbCommand myCommand = new OleDbCommand("SELECT * FROM usersOptions WHERE ((usersOptions.userNum)=" + userNum.ToString() + ");");
							myCommand.Connection = myConnection;
							OleDbDataReader myData = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
							if (myData.Read()) {
								pr = new TVTUserOptions();
								int n = 0;
								for (n = 0; n < pr.optionsNumber; n++) {
									string sx = "bufSX"+(n+1).ToString();
									if (myData[sx] != null) {
										pr.bufSX[n] = myData[sx].ToString();
									} else {
										pr.bufSX[n] = null;
									}
									string vx = "bufVX"+(n+1).ToString();
									if (myData[vx] != null) {
										string ch = myData[vx].ToString();
										pr.bufVX[n] = myIntParse(ch);
									} else {
										pr.bufVX[n] = 0;
									}
								}
								try {
									string mx = "bufMemo1";
									if (myData[mx] != null) {
										pr.bufMemo1 = myData[mx].ToString();
									} else {
										pr.bufMemo1 = null;
									}
									mx = "bufMemo2";
									if (myData[mx] != null) {
										pr.bufMemo2 = myData[mx].ToString();
									} else {
										pr.bufMemo2 = null;
									}
								}
								catch {
								}
								ok = 1;
							}
							myData.Close();
							myData.Dispose();
						}
					}
					catch (Exception ex) {
						error = ex.Message;
						TVT.AjouteDebug(error.ToString());
					}
					finally {
						if (myConnection != null) {
							if (myConnection.State == ConnectionState.Open) {
								myConnection.Close();
							}
							myConnection.Dispose();
						}
					}
					if (TVT.traceDuration) {
						int dtms = Environment.TickCount & Int32.MaxValue;
						dtms -= ms;
						TVT.AjouteDebug("chargeUserOptions: duration of SQL: "+dtms.ToString()+"ms");
					}
					return pr;
				case 1:
					return chargeUserOptionsCE(userNum);
				case 2:
					return chargeUserOptionsSQL(userNum);
			}
		}

		//---------------------------------------------
		// sauveUserOptions
		//---------------------------------------------
		public void sauveUserOptions(TVTUserOptions tvto, int userNum, int BDDID)
		{
			// Per-user counterpart of sauveOptions, plus a Journal update after the options are
			// saved.
			switch (TVT.typeDB) {
				case 1:
					sauveUserOptionsCE(tvto, userNum, BDDID);
					return;
				case 2:
					sauveUserOptionsSQL(tvto, userNum, BDDID);
					return;
			}
			
			error = null;
			OleDbConnection myConnection = null;
			int ms = Environment.TickCount & Int32.MaxValue;
			try {
				myConnection = new OleDbConnection(myConnectionString);
				if (myConnection != null) {
					myConnection.Open();
					String commandString;
					OleDbCommand myCommand;
					commandString = "SELECT * FROM usersOptions WHERE ((usersOptions.userNum)=" + userNum.ToString() + ");";
					myCommand = new OleDbCommand(commandString);
					myCommand.Connection = myConnection;
					OleDbDataReader myData = myCommand.ExecuteReader();
					int n = 0;
					if (myData.Read()) {
						n = 1;
					}
					myData.Close();
					myData.Dispose();
					// n is 1 when the SELECT found a row; when it is 0 a bare row is inserted
					// first so the UPDATE has a target.
					if (n == 0) {
						// Est-ce que le record est enregistré pour cet utilisateur ???
						commandString = "INSERT INTO usersOptions([userNum]) VALUES (";
						commandString += "'" + userNum.ToString() + "');";
						myCommand = new OleDbCommand(commandString);
						myCommand.Connection = myConnection;
						myCommand.ExecuteNonQuery();
						myCommand.Dispose();
					}
					// Here each bufSX placeholder is followed by its bufVX literal, but since only
					// bufSX has a ?, the parameters below are still added as bufSX1..n and then
					// the two memos.
					commandString = "UPDATE usersOptions SET";
					for (n = 0; n < tvto.optionsNumber; n++) {
						commandString += " usersOptions.[bufSX";
						commandString += (n+1).ToString();
						commandString += "]=?,";
						commandString += " usersOptions.[bufVX";
						commandString += (n+1).ToString();
						commandString += "]='";
						commandString += tvto.bufVX[n].ToString();
						commandString += "',";
					}
					commandString += " usersOptions.[bufMemo1]=?,usersOptions.[bufMemo2]=? WHERE ((usersOptions.userNum)=" + userNum.ToString() + ");";
					myCommand = new OleDbCommand(commandString);
					for (n = 0; n < tvto.optionsNumber; n++) {
						string paramName = "@bufSX"+(n+1).ToString();
						if (tvto.bufSX[n] == null) {
							myCommand.Parameters.Add(new OleDbParameter(paramName, OleDbType.Char, 255)).Value = "";
						} else {
							myCommand.Parameters.Add(new OleDbParameter(paramName, OleDbType.Char, 255)).Value = tvto.bufSX[n];
						}
					}
					if (tvto.bufMemo1 == null || tvto.bufMemo1 == "") {
						myCommand.Parameters.Add(new OleDbParameter("@bufMemo1", OleDbType.Char, 255)).Value = "";
					} else {
						int l = tvto.bufMemo1.Length; l += 1;
						myCommand.Parameters.Add(new OleDbParameter("@bufMemo1", OleDbType.Char, l*2)).Value = tvto.bufMemo1;
					}
					if (tvto.bufMemo2 == null || tvto.bufMemo2 == "") {
						myCommand.Parameters.Add(new OleDbParameter("@bufMemo2", OleDbType.Char, 255)).Value = "";
					} else {
						int l = tvto.bufMemo2.Length; l += 1;
						myCommand.Parameters.Add(new OleDbParameter("@bufMemo2", OleDbType.Char, l*2)).Value = tvto.bufMemo2;
					}
					myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					myCommand.Dispose();
					// journal
					string time_string = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
					// After saving, exitDate is set to the current local time, written as
					// #yyyy-MM-dd HH:mm:ss#, on every Journal row whose IDMachine equals BDDID.
					commandString = "UPDATE Journal SET";
					commandString += " Journal.[exitDate]=#"+time_string+"#";
					commandString += " WHERE ((Journal.IDMachine)=" + BDDID.ToString() + ");";
					myCommand = new OleDbCommand(commandString);
					myCommand.Connection = myConnection;
					myCommand.ExecuteNonQuery();
					myCommand.Dispose();
				}
			}
			catch (Exception ex) {
				error = ex.Message;
				TVT.AjouteDebug(error.ToString());
			}
			finally {
				if (myConnection != null) {
					if (myConnection.State == ConnectionState.Open) {
						myConnection.Close();
					}
					myConnection.Dispose();
				}
			}
			if (TVT.traceDuration) {
				int dtms = Environment.TickCount & Int32.MaxValue;
				dtms -= ms;
				TVT.AjouteDebug("sauveUserOptions: duration of SQL: "+dtms.ToString()+"ms");
			}
		}

		// Tous les Schedules sont en 1900. 
		// 1900, 1, 1
		// 1900, 2, 1
		// 1900, 2, 2
		// 1900, 2, 3
		// 1900, 2, 4
		// 1900, 2, 5
		// 1900, 2, 6
		// 1900, 2, 7

		public List<Schedule> chercheSemaine(DateTime debutJournee, int levelID, int dayNumber, int mode)
		{
			// Returns one list entry per requested day (mode 0 and 2), each a Schedule or null
			// when nothing applies. Mode 1 returns either one Schedule followed by copies, or a
			// single null. Any other mode returns an empty list.
			int typeBD = TVT.typeDB;
			switch (typeBD)
			{
				case 1:
					return chercheSemaineCE(debutJournee, levelID, dayNumber, mode);
				case 2:
					return chercheSemaineSQL(debutJournee, levelID, dayNumber, mode);
				default:
					OleDbConnection myConnection = null;
					int ms = Environment.TickCount & Int32.MaxValue;
					List<Schedule> list = new List<Schedule>();
					try {
						myConnection = new OleDbConnection(myConnectionStringRead);
						if (myConnection != null) {
							myConnection.Open();
							// The routine schedules are stored under the fixed 1900 dates listed
							// above; only mode 0 looks up real calendar dates.
							switch (mode) {
								case 0:
									for  (int i = 0; i < dayNumber; i++) {
										long ticks = debutJournee.Ticks;
										// One day is 24 × 3600 × 10,000,000 = 864,000,000,000
										// ticks; the cast to long before multiplying keeps the
										// product from overflowing int.
										ticks += (long)i * 24*3600 * 10000000;
										DateTime date = new DateTime(ticks);
										// DayOfWeek numbers Sunday as 0; this remaps so Monday is
										// 0 and Sunday is 6, which trouveSchedule turns into SType
										// 2..8.
										int numeroJour = (int)date.DayOfWeek;
										if (numeroJour == 0) {
											numeroJour = 6;
										} else {
											numeroJour -= 1;
										}
										Schedule pr = trouveSchedule(ref myConnection, date, numeroJour, levelID);
										if (pr != null) {
											// If an earlier day already produced the same
											// CompteurS, the new entry is marked STypeTrouve 4
											// with TrouveCompteurS set to that earlier list index,
											// and its elements are not read again.
											int found = 0;
											if (list.Count > 0) {
												for (int j = 0; j < list.Count; j++) {
													if (list[j] != null && pr.CompteurS == list[j].CompteurS) {
														// schedule déja copié
														pr.STypeTrouve = 4;
														pr.TrouveCompteurS = j;
														found = 1;
														break;
													}
												}
											}
											if (found == 0) {
												readAllSElementOfSchedule(ref myConnection, pr);
											}
											list.Add(pr);
										} else {
											list.Add(null);
										}
									}
									break;
								case 1:
									// copy all day into the week
									DateTime date1 = new DateTime(1900, 1, 1);
									// numeroJour -2 makes trouveSchedule skip its per-day step, so
									// only the 1900-01-01 schedule or the generic type-1 schedule
									// is found.
									Schedule pr1 = trouveSchedule(ref myConnection, date1, -2, levelID);
									if (pr1 != null) {
										readAllSElementOfSchedule(ref myConnection, pr1);
										list.Add(pr1);
										// The other days get copies marked STypeTrouve 4 pointing
										// back to index 0; elements were read once, for the first
										// entry.
										if (dayNumber > 1) {
											for (int i = 1; i < dayNumber; i++) {
												Schedule pr = pr1.copySchedule();
												pr.STypeTrouve = 4;
												pr.TrouveCompteurS = 0;
												list.Add(pr);
											}
										}
									} else {
										// When nothing is found, one null is added whatever
										// dayNumber is.
										list.Add(null);
									}
									break;
								case 2:
									int d = 0;
									// debutJournee 1900-02-01..1900-02-07 maps to d = 0..6
									// (Monday..Sunday per the routine dates); any other date
									// leaves d at 0.
									if (debutJournee == new DateTime(1900, 2, 1)) {
										d = 0;
									}
									if (debutJournee == new DateTime(1900, 2, 2)) {
										d = 1;
									}
									if (debutJournee == new DateTime(1900, 2, 3)) {
										d = 2;
									}
									if (debutJournee == new DateTime(1900, 2, 4)) {
										d = 3;
									}
									if (debutJournee == new DateTime(1900, 2, 5)) {
										d = 4;
									}
									if (debutJournee == new DateTime(1900, 2, 6)) {
										d = 5;
									}
									if (debutJournee == new DateTime(1900, 2, 7)) {
										d = 6;
									}
									for (int i = 0; i < dayNumber; i++) {
										// Days wrap around the week: with d = 5 (Saturday) and i =
										// 2, curd is 0 and the lookup date is 1900-02-01.
										int curd = (d + i) % 7;
										DateTime date2 = new DateTime(1900, 2, curd+1);
										Schedule pr = trouveSchedule(ref myConnection, date2, -2, levelID);
										if (pr != null) {
											int found = 0;
											if (list.Count > 0) {
												for (int j = 0; j < list.Count; j++) {
													if (list[j] != null && pr.CompteurS == list[j].CompteurS) {
														// schedule déja copié
														pr.STypeTrouve = 4;
														pr.TrouveCompteurS = j;
														found = 1;
														break;
													}
												}
											}
											if (found == 0) {
												readAllSElementOfSchedule(ref myConnection, pr);
											}
											list.Add(pr);
										} else {
											list.Add(null);
										}
									}
									break;
							}
						}
					}
					catch (Exception ex) {
						// On an error the list is still returned, holding whatever days were added
						// before it.
						error = ex.Message;
						TVT.AjouteDebug("dans ChercheSemaine Error:"+error);
					}
					finally {
						if (myConnection != null) {
							if (myConnection.State == ConnectionState.Open) {
								myConnection.Close();
							}
							myConnection.Dispose();
						}
					}
					if (TVT.traceDuration) {
						int dtms = Environment.TickCount & Int32.MaxValue;
						dtms -= ms;
						TVT.AjouteDebug("chercheSemaine: duration of SQL: "+dtms.ToString()+"ms");
					}
					return list;
			}
		}

		/// <summary>
		/// Moves schedule id onto the routine date of today's weekday by rewriting its SDay.
		/// </summary>
		public void modifieScheduleDemo(int id)
		{
			int typeBD = TVT.typeDB;
			switch (typeBD)
			{
				default:
					OleDbConnection myConnection = null;
					int ms = Environment.TickCount & Int32.MaxValue;
					try {
						myConnection = new OleDbConnection(myConnectionString);
						if (myConnection != null) {
							myConnection.Open();
							DateTime date = DateTime.Now;
							// Sunday (0) becomes 7, so Monday..Sunday map to
							// 1900-02-01..1900-02-07, the same dates trouveSiScheduleExiste uses.
							int numeroJour = (int)date.DayOfWeek;
							if (numeroJour == 0) {
								numeroJour = 7;
							}
							date = new DateTime(1900, 2, numeroJour);
							string dateStr = date.ToString("yyyy-MM-dd");
							string commandString = "UPDATE Schedules SET";
							commandString += " Schedules.[SDay]=#" + dateStr + "#";
							commandString += " WHERE ((Schedules.CompteurS)=" + id.ToString() + ");";
							OleDbCommand myCommand = new OleDbCommand(commandString);
							myCommand.Connection = myConnection;
							myCommand.ExecuteNonQuery();
							myCommand.Dispose();
						}
					}
					catch (Exception ex) {
						error = ex.Message;
						TVT.AjouteDebug("modifieScheduleDemo:"+error);
					}
					finally {
						if (myConnection != null) {
							if (myConnection.State == ConnectionState.Open) {
								myConnection.Close();
							}
							myConnection.Dispose();
						}
					}
					if (TVT.traceDuration) {
						int dtms = Environment.TickCount & Int32.MaxValue;
						dtms -= ms;
						TVT.AjouteDebug("modifieScheduleDemo: duration of SQL: "+dtms.ToString()+"ms");
					}
					return;
				case 1:
					modifieScheduleDemoCE(id);
					return;
				case 2:
					modifieScheduleDemoSQL(id);
					return;
			}
		}

		/// <summary>
		/// Returns the CompteurS of a schedule stored on the routine date for type and on levelID,
		/// or 0 if none is found or the query fails; with mustDelete, a found schedule is also
		/// deleted through detruitSchedule.
		/// </summary>
		public int trouveSiScheduleExiste(int type, string curDate, int levelID, bool mustDelete)
		{
			DateTime date = new DateTime(1900, 1, 1);	// toujours 1900 for routine schedules
			// Type 1 and any unlisted type use 1900-01-01; types 10..16 pick
			// 1900-02-01..1900-02-07 for Monday..Sunday.
			switch (type) {
				case 1:	// all day 7 jours
					date = new DateTime(1900, 1, 1);
					break;
				case 10:	// monday
					date = new DateTime(1900, 2, 1);
					break;
				case 11:	// tuesday
					date = new DateTime(1900, 2, 2);
					break;
				case 12:	// wednesday
					date = new DateTime(1900, 2, 3);
					break;
				case 13:	// thursday
					date = new DateTime(1900, 2, 4);
					break;
				case 14:	// friday
					date = new DateTime(1900, 2, 5);
					break;
				case 15:	// saturday
					date = new DateTime(1900, 2, 6);
					break;
				case 16:	// sunday
					date = new DateTime(1900, 2, 7);
					break;
			}

			int typeBD = TVT.typeDB;
			switch (typeBD)
			{
				default:
					int scheduleID = 0;
					OleDbConnection myConnection = null;
					try {
						myConnection = new OleDbConnection(myConnectionStringRead);
						if (myConnection != null) {
							myConnection.Open();
							// This query formats the date as yyyy-MM-dd, like trouveSchedule, so
							// the match does not depend on the current culture.
							string query = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)=#"+date.ToString("yyyy-MM-dd")+"#) AND ((Schedules.SLevel)="+levelID.ToString()+") );";
							OleDbCommand myCommand = new OleDbCommand(query);
							myCommand.Connection = myConnection;
							OleDbDataReader myData = myCommand.ExecuteReader();
							if (myData.Read()) {
								Schedule pr =readSchedule(myData);
								if (pr != null) {
									scheduleID = pr.CompteurS;
								}
							}
							myData.Close();
							myData.Dispose();
							// The reader is closed before the delete runs on the same connection.
							if (mustDelete && scheduleID != 0) {
								detruitSchedule(ref myConnection, scheduleID);
							}
						}
					}
					catch (Exception ex) {
						error = ex.Message;
					}
					finally {
						if (myConnection != null) {
							if (myConnection.State == ConnectionState.Open) {
								myConnection.Close();
							}
							myConnection.Dispose();
						}
					}
					return scheduleID;
				case 1:
					return trouveSiScheduleExisteCE(date, levelID, mustDelete);
				case 2:
					return trouveSiScheduleExisteSQL(date, levelID, mustDelete);
			}
		}

		/// <summary>
		/// Resolves the schedule for one date in order: a schedule stored on exactly that date,
		/// then the newest per-day schedule (skipped when numeroJour is -2), then the newest
		/// generic one. STypeTrouve records which step matched. Errors go into error and the
		/// current pr is returned.
		/// </summary>
		public Schedule trouveSchedule(ref OleDbConnection myConnection, DateTime curDate, int numeroJour, int levelID)
		{
			// en premier
			Schedule pr = null;
			try {
				string curDateStr = curDate.ToString("yyyy-MM-dd");
				if (pr == null) {
					// cherche schedule courant
					OleDbDataReader myData = new OleDbCommand("SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)=#"+curDateStr+"#) AND ((Schedules.SLevel)="+levelID.ToString()+") ) ORDER BY Schedules.SDay DESC;"){Connection=myConnection}.ExecuteReader();
					if (myData.Read()) {
						pr = readSchedule(myData);
					}
					myData.Close();
					myData.Dispose();
					// A nonzero SDefaultSchedule points to another schedule that replaces this
					// one; the result is marked STypeTrouve 1 and TrouveCompteurS keeps the id of
					// the pointing row.
					if (pr != null && pr.SDefaultSchedule != 0) {
						// there is an override
						int Compt = pr.CompteurS;
						myData = new OleDbCommand("SELECT Schedules.* FROM Schedules WHERE (((Schedules.CompteurS)="+pr.SDefaultSchedule.ToString()+"));"){Connection=myConnection}.ExecuteReader();
						if (myData.Read()) {
							pr = readSchedule(myData);
							pr.STypeTrouve = 1;
							pr.TrouveCompteurS = Compt;
						} else {
							// If the referenced schedule is missing, pr becomes null, so the
							// per-day and generic steps below still get a chance.
							error = "DB ERROR (trouveScheduleCourant): cannot find schedule id:"+pr.SDefaultSchedule.ToString();
							pr = null; 	// pas trouve
						}
						myData.Close();
						myData.Dispose();
					}
				}
				
				if (pr == null && numeroJour != -2) {
					// cherche schedule jour
					int TTYPE = 2 + numeroJour;
					// TTYPE = 2 + numeroJour, so Monday (0) searches SType 2 and Sunday (6) SType
					// 8; the newest row with SDay on or before curDate wins.
					OleDbDataReader myData = new OleDbCommand("SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)<=#"+curDateStr+"#) AND ((Schedules.SType)="+TTYPE.ToString()+")  AND ((Schedules.SLevel)="+levelID.ToString()+"))ORDER BY Schedules.SDay DESC;"){Connection=myConnection}.ExecuteReader();
					if (myData.Read()) {
						pr = readSchedule(myData);
						if (pr != null) {
							pr.STypeTrouve = 2;
							// A SDValid of 1901-01-01 skips the check; any other SDValid earlier
							// than curDate rejects the row, and no older row is tried.
							DateTime dt = new DateTime(1901, 1, 1);
							// check start date
							if (pr.SDValid != dt && pr.SDValid < curDate) {
								pr = null;
							}
						}
					}
					myData.Close();
					myData.Dispose();
				}
				
				if (pr == null) {
					// cherche schedule generique
					OleDbDataReader myData = new OleDbCommand("SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)<=#"+curDateStr+"#) AND ((Schedules.SType)=1)  AND ((Schedules.SLevel)="+levelID.ToString()+"))ORDER BY Schedules.SDay DESC;"){Connection=myConnection}.ExecuteReader();
					if (myData.Read()) {
						pr = readSchedule(myData);
						if (pr != null) {
							pr.STypeTrouve = 3;
							DateTime dt = new DateTime(1901, 1, 1);
							// check start date
							if (pr.SDValid != dt && pr.SDValid < curDate) {
								pr = null;
							}
						}
					}
					myData.Close();
					myData.Dispose();
				}
			}
			catch (Exception ex) {
				error = ex.Message;
			}
			return pr;
		}
		
		/// <summary>
		/// Sets the encoded column of the MediaItems row with this compteur to level; errors are
		/// only logged and do not set error.
		/// </summary>
		public void updateMediaItemsEncoded(int compteur, int level)
		{
			int typeBD = TVT.typeDB;
			switch (typeBD)
			{
				default:
					OleDbConnection myConnection = null;
					int ms = Environment.TickCount & Int32.MaxValue;
					try {
						myConnection = new OleDbConnection(myConnectionString);
						if (myConnection != null) {
							myConnection.Open();
							String commandString = "UPDATE MediaItems SET MediaItems.[encoded]='"+level.ToString()+"' WHERE ((MediaItems.[compteur])="+compteur.ToString()+");";
							OleDbCommand myCommand = new OleDbCommand(commandString);
							myCommand.Connection = myConnection;
							myCommand.ExecuteNonQuery();
							myCommand.Dispose();
						}
					}
					catch (Exception ex) {
						TVT.AjouteDebug("updateMediaItemsEncoded error: " + ex.Message);
					}
					finally {
						if (myConnection != null) {
							if (myConnection.State == ConnectionState.Open) {
								myConnection.Close();
							}
							myConnection.Dispose();
						}
					}
					return ;
				case 1:
					updateMediaItemsEncodedCE(compteur, level);
					return ;
				case 2:
					updateMediaItemsEncodedSQL(compteur, level);
					return ;
			}
		}

		public void resetThumbnails(string TVToolsDir, string VideosDir)
		{
		}

	}
}
