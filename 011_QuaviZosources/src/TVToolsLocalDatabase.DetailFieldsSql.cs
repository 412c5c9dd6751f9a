/*
 * Reads and writes per-record detail fields and configurable pick lists in a SQL Server database
 * through ADO.NET. The read methods open a connection with myConnectionStringRead, run SELECT
 * statements, copy each row's columns by position into objects, and close the connection in
 * finally. Exceptions are caught and their message is stored in the error field rather than
 * rethrown. effectueModifsIDSQL opens one connection with myConnectionString and hands each change
 * line to a per-table helper chosen by field type. The helpers run on that shared open connection,
 * and after an insert they read the new key back with SELECT @@Identity on the same connection.
 */
namespace QuaviZo.sources
{
	using System;
	using System.Collections.Generic;
	using System.Data.SqlClient;
	using System.Text;

	public partial class TVToolsLocalDatabase
	{
		/// <summary>
		/// Loads every list definition in RensListeDef, then runs one more query per definition to
		/// fill its item list from RensListeTable, all on one connection. On an exception it
		/// returns whatever was gathered so far, and error holds the message.
		/// </summary>
		public List<RensListeDef> chercheListesSQL()
		{
			List<RensListeDef> l = new List<RensListeDef>();
			SqlConnection myConnection = null;
			// Clearing the sign bit keeps the stored tick non-negative; the same mask is applied
			// at the end before subtracting to get elapsed milliseconds.
			int tick = Environment.TickCount & Int32.MaxValue;
			try
			{
				myConnection = new SqlConnection(myConnectionStringRead);
				if (myConnection != null)
				{
					myConnection.Open();
					// Because the query uses SELECT *, the ordinal reads below depend on the
					// table's column order: 0 key, 1 categorie, 2 type, 3 classement, 4
					// designation, 5 defaultValue.
					string Commande = "SELECT RensListeDef.* FROM RensListeDef;";
					SqlCommand myCommand = new SqlCommand(Commande);
					myCommand.Connection = myConnection;
					SqlDataReader myReader = myCommand.ExecuteReader();
					while (myReader.Read())
					{
						RensListeDef rid = new RensListeDef();
						// A NULL column is skipped, so that field keeps the value a new
						// RensListeDef starts with.
						if (!myReader.IsDBNull(0))
						{
							rid._compteurLRD = myReader.GetInt32(0);
						}
						if (!myReader.IsDBNull(1))
						{
							rid._categorie = myReader.GetInt32(1);
						}
						if (!myReader.IsDBNull(2))
						{
							rid._type = myReader.GetInt32(2);
						}
						if (!myReader.IsDBNull(3))
						{
							rid._classement = myReader.GetInt32(3);
						}
						if (!myReader.IsDBNull(4))
						{
							rid._designation = myReader.GetString(4);
						}
						if (!myReader.IsDBNull(5))
						{
							rid._defaultValue = myReader.GetInt32(5);
						}
						l.Add(rid);
					}
					// The reader is closed before any other command runs, because a SqlConnection
					// allows only one open data reader by default.
					myReader.Close();
					myReader.Dispose();
				}
				// Items are fetched only after all definitions are read, so the first reader is
				// already closed when these per-list readers open on the same connection.
				for( int i = 0; i < l.Count; i++)
				{
					RensListeDef rid = l[i];
					int lrd = rid._compteurLRD;
					string Commande2;
					// Ordering rule: a type 2 list with a non-zero classement is sorted by ordre;
					// every other case, including type 2 with classement 0, is sorted by Nom.
					// reloadListeSQL applies the same rule.
					if (rid._type == 2)
					{
						if( rid._classement != 0)
						{
							Commande2 = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + lrd.ToString() + ")) ORDER BY RensListeTable.ordre;";
						}
						else
						{
							Commande2 = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + lrd.ToString() + ")) ORDER BY RensListeTable.Nom;";
						}
					}
					else
					{
						Commande2 = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + lrd.ToString() + ")) ORDER BY RensListeTable.Nom;";
					}
					SqlCommand myCommand2 = new SqlCommand(Commande2);
					myCommand2.Connection = myConnection;
					SqlDataReader myReader2 = myCommand2.ExecuteReader();
					while (myReader2.Read())
					{
						// Columns by position: 0 item key, 1 owning list number, 2 ordre, 3 Nom;
						// NULL columns are skipped.
						RensListe rl = new RensListe();
						if (!myReader2.IsDBNull(0))
						{
							rl._compteur = myReader2.GetInt32(0);
						}
						if (!myReader2.IsDBNull(1))
						{
							rl._numeroListe = myReader2.GetInt32(1);
						}
						if (!myReader2.IsDBNull(2))
						{
							rl._ordre = myReader2.GetInt32(2);
						}
						if (!myReader2.IsDBNull(3))
						{
							rl._Nom = myReader2.GetString(3);
						}
						// Each item is appended to the list of the definition whose key was used
						// in the WHERE clause.
						rid._m_RensListe.Add(rl);
					}
					// Closed before the next iteration opens a new reader on this connection.
					myReader2.Close();
					myReader2.Dispose();

				}
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == System.Data.ConnectionState.Open)
					{
						myConnection.Close();
					}
					myConnection.Dispose();
				}
			}
			// Timing is logged only when TVT.traceDuration is set; the connection is already
			// closed at this point.
			if( TVT.traceDuration)
			{
				int duration = (Environment.TickCount & Int32.MaxValue) - tick;
				TVT.AjouteDebug("chercheListes: duration of SQL: " + duration + "ms");
			}
			return l;
		}

		/// <summary>
		/// Reloads the items of one list, using the same ordering rule as chercheListesSQL. The
		/// result is null, not an empty list, when the query returns no rows or when an exception
		/// occurs before the first row is read, so callers must test for null.
		/// </summary>
		public List<RensListe> reloadListeSQL(int compteurLRD, int type, int classement)
		{
			List<RensListe> l = null;
			SqlConnection myConnection = null;
			int tick = Environment.TickCount & Int32.MaxValue;
			string Commande;
			// Only the list key goes into the WHERE clause; type and classement just choose the
			// ORDER BY column.
			int lrd = compteurLRD;
			try
			{
				myConnection = new SqlConnection(myConnectionStringRead);
				if (myConnection != null)
				{
					myConnection.Open();
					if (type == 2)
					{
						if (classement != 0)
						{
							Commande = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + lrd.ToString() + ")) ORDER BY RensListeTable.ordre;";
						}
						else
						{
							Commande = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + lrd.ToString() + ")) ORDER BY RensListeTable.Nom;";
						}
					}
					else
					{
						Commande = "SELECT RensListeTable.* FROM RensListeTable WHERE (((RensListeTable.numeroListe)=" + lrd.ToString() + ")) ORDER BY RensListeTable.Nom;";
					}
					SqlCommand myCommand2 = new SqlCommand(Commande);
					myCommand2.Connection = myConnection;
					SqlDataReader myReader2 = myCommand2.ExecuteReader();
					while (myReader2.Read())
					{
						RensListe rid = new RensListe();
						if (!myReader2.IsDBNull(0))
						{
							rid._compteur = myReader2.GetInt32(0);
						}
						if (!myReader2.IsDBNull(1))
						{
							rid._numeroListe = myReader2.GetInt32(1);
						}
						if (!myReader2.IsDBNull(2))
						{
							rid._ordre = myReader2.GetInt32(2);
						}
						if (!myReader2.IsDBNull(3))
						{
							rid._Nom = myReader2.GetString(3);
						}
						// The list is created lazily on the first row; this is why zero rows
						// yields null.
						if (l == null)
						{
							l = new List<RensListe>();
						}
						l.Add(rid);
					}
					myReader2.Close();
					myReader2.Dispose();
				}
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == System.Data.ConnectionState.Open)
					{
						myConnection.Close();
					}
					myConnection.Dispose();
				}
			}
			if (TVT.traceDuration)
			{
				int duration = (Environment.TickCount & Int32.MaxValue) - tick;
				TVT.AjouteDebug("chercheListes: duration of SQL: " + duration.ToString() + "ms");
			}
			return l;
		}
		/// <summary>
		/// Builds an IDRens for one record by collecting its field values from four tables,
		/// RensString, RensMemo, RensNum and RensDate, in that order, into the single _lid list.
		/// Text and memo values both go to _rensString, numbers to _rensNum and dates to _rensDate.
		/// The IDRens is returned even on error, holding the items read before the failure.
		/// </summary>
		public IDRens chargeIDSQL(int numIDRens, string realName)
		{
			IDRens l = new IDRens();
			l._numIDRens = numIDRens;
			l._realName = realName;
			SqlConnection myConnection = null;
			int tick = Environment.TickCount & Int32.MaxValue;
			try
			{
				myConnection = new SqlConnection(myConnectionStringRead);
				if (myConnection != null)
				{
					myConnection.Open();
					// All four tables share the same leading column layout: 0 item key, 1 record
					// number, 2 field number, 3 value.
					string Commande = "SELECT RensString.* FROM RensString WHERE (RensString.numID=" + numIDRens.ToString() + ");";
					SqlCommand myCommand = new SqlCommand(Commande);
					myCommand.Connection = myConnection;
					SqlDataReader myReader = myCommand.ExecuteReader();
					while (myReader.Read())
					{
						IDRensItem rid = new IDRensItem();
						if (!myReader.IsDBNull(0))
						{
							rid._numIDRensItem = myReader.GetInt32(0);
						}
						if (!myReader.IsDBNull(1))
						{
							rid._numIDRens = myReader.GetInt32(1);
						}
						if (!myReader.IsDBNull(2))
						{
							rid._numeroChamp = myReader.GetInt32(2);
						}
						if (!myReader.IsDBNull(3))
						{
							rid._rensString = myReader.GetString(3);
						}
						// Every item loaded from the database gets _mode 1, whichever table it
						// came from.
						rid._mode = 1;
						l._lid.Add(rid);
					}
					// Closed so the next command can open its own reader on this connection.
					myReader.Close();
					Commande = "SELECT RensMemo.* FROM RensMemo WHERE (RensMemo.numID=" + numIDRens.ToString() + ");";
					myCommand = new SqlCommand(Commande);
					myCommand.Connection = myConnection;
					myReader = myCommand.ExecuteReader();
					while (myReader.Read())
					{
						IDRensItem rid = new IDRensItem();
						if (!myReader.IsDBNull(0))
						{
							rid._numIDRensItem = myReader.GetInt32(0);
						}
						if (!myReader.IsDBNull(1))
						{
							rid._numIDRens = myReader.GetInt32(1);
						}
						if (!myReader.IsDBNull(2))
						{
							rid._numeroChamp = myReader.GetInt32(2);
						}
						if (!myReader.IsDBNull(3))
						{
							rid._rensString = myReader.GetString(3);
						}
						rid._mode = 1;
						l._lid.Add(rid);
					}
					myReader.Close();
					Commande = "SELECT RensNum.* FROM RensNum WHERE (RensNum.numID=" + numIDRens.ToString() + ");";
					myCommand = new SqlCommand(Commande);
					myCommand.Connection = myConnection;
					myReader = myCommand.ExecuteReader();
					while (myReader.Read())
					{
						IDRensItem rid = new IDRensItem();
						if (!myReader.IsDBNull(0))
						{
							rid._numIDRensItem = myReader.GetInt32(0);
						}
						if (!myReader.IsDBNull(1))
						{
							rid._numIDRens = myReader.GetInt32(1);
						}
						if (!myReader.IsDBNull(2))
						{
							rid._numeroChamp = myReader.GetInt32(2);
						}
						if (!myReader.IsDBNull(3))
						{
							// In RensNum the value column is read as a 32-bit integer.
							rid._rensNum = myReader.GetInt32(3);
						}
						rid._mode = 1;
						l._lid.Add(rid);
					}
					myReader.Close();
					myReader.Dispose();
					Commande = "SELECT RensDate.* FROM RensDate WHERE (RensDate.numID=" + numIDRens.ToString() + ");";
					myCommand = new SqlCommand(Commande);
					myCommand.Connection = myConnection;
					myReader = myCommand.ExecuteReader();
					while (myReader.Read())
					{
						IDRensItem rid = new IDRensItem();
						if (!myReader.IsDBNull(0))
						{
							rid._numIDRensItem = myReader.GetInt32(0);
						}
						if (!myReader.IsDBNull(1))
						{
							rid._numIDRens = myReader.GetInt32(1);
						}
						if (!myReader.IsDBNull(2))
						{
							rid._numeroChamp = myReader.GetInt32(2);
						}
						if (!myReader.IsDBNull(3))
						{
							// In RensDate the value column is read as a DateTime.
							rid._rensDate = myReader.GetDateTime(3);
						}
						rid._mode = 1;
						l._lid.Add(rid);
					}
					myReader.Close();
					myReader.Dispose();
					// Runs only after all four queries succeed; an exception in any of them skips
					// this call.
					chargeIDInfosFile(l, realName);
				}
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == System.Data.ConnectionState.Open)
					{
						myConnection.Close();
					}
					myConnection.Dispose();
				}
			}
			if (TVT.traceDuration)
			{
				int duration = (Environment.TickCount & Int32.MaxValue) - tick;
				TVT.AjouteDebug("chargeID: duration of SQL: " + duration.ToString() + "ms");
			}
			return l;
		}
		/// <summary>
		/// Applies one change line to RensString: commande 1 deletes by CompteurRens, 2 updates
		/// datas, 3 inserts and reports the new key in res. Any other value does nothing. It runs
		/// on the caller's open connection and does not catch exceptions, so failures reach
		/// effectueModifsIDSQL.
		/// </summary>
		public void effectueModifsIDStringSQL(ref SqlConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
		{
			int commande = vl.commande;
			string Commande;
			switch (commande)
			{
				default: break;
				case 1:
					Commande = "DELETE FROM RensString WHERE ((CompteurRens)=" + vl.numIDRensItem.ToString() + ");";
					SqlCommand myCommand0 = new SqlCommand(Commande);
					myCommand0.Connection = myConnection;
					int del = myCommand0.ExecuteNonQuery();
					break;
				case 2:
					Commande = "UPDATE RensString SET [datas]=@datas";
					Commande += " WHERE (([CompteurRens])=" + vl.numIDRensItem.ToString() + ");";
					TVT.AjouteDebug("update effectueModifsIDString:" + Commande);
					SqlCommand myCommand = new SqlCommand(Commande);
					// A null or empty string is sent as an empty string with size 255. Otherwise
					// the size is (Length + 1) * 2; for "abc" that gives (3 + 1) * 2 = 8, which is
					// always above the string length, so the value is never truncated.
					if (vl.str == null || vl.str == "")
					{
						myCommand.Parameters.Add("@datas", System.Data.SqlDbType.NVarChar, 255).Value = "";
					}
					else
					{
						int lng = vl.str.Length;
						lng += 1;
						myCommand.Parameters.Add("@datas", System.Data.SqlDbType.NVarChar, lng * 2).Value = vl.str;
					}
					myCommand.Connection = myConnection;
					int upd = myCommand.ExecuteNonQuery();
					break;
				case 3:
					Commande = "INSERT INTO RensString([datas],[numId],[numeroChamp]) VALUES (@datas,";
					Commande += "'" + vl.numID.ToString() + "',";
					Commande += "'" + vl.numeroChamp.ToString() + "');";
					TVT.AjouteDebug("ajoute effectueModifsIDString:" + Commande);
					SqlCommand myCommand2 = new SqlCommand(Commande);
					if (vl.str == null || vl.str == "")
					{
						myCommand2.Parameters.Add("@datas", System.Data.SqlDbType.NVarChar, 255).Value = "";
					}
					else
					{
						int lng = vl.str.Length;
						lng += 1;
						myCommand2.Parameters.Add("@datas", System.Data.SqlDbType.NVarChar, lng * 2).Value = vl.str;
					}
					myCommand2.Connection = myConnection;
					int ins = myCommand2.ExecuteNonQuery();
					// Reusing the same command and connection makes @@Identity return the identity
					// value produced by the insert just executed in this session.
					Commande = "Select @@Identity";
					myCommand2.CommandText = Commande;
					int CompteurRens = Convert.ToInt32(myCommand2.ExecuteScalar());
					// Pairs the caller's position (placeDansLID) with the new key, adding one
					// result line per insert; deletes and updates add nothing.
					valiseAModifResLigne v = new valiseAModifResLigne();
					v.placeDansLID = vl.placeDansLID;
					v.compteur = CompteurRens;
					res.ligne.Add(v);
					break;
			}
		}
		/// <summary>
		/// Same three commands and parameter sizing as the RensString helper, applied to RensMemo,
		/// whose key column is compteur and whose value column is val.
		/// </summary>
		public void effectueModifsIDMemoSQL(ref SqlConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
		{
			int commande = vl.commande;
			string Commande;
			switch (commande)
			{
				default: break;
				case 1:
					Commande = "DELETE FROM RensMemo WHERE ((compteur)=" + vl.numIDRensItem.ToString() + ");";
					SqlCommand myCommand0 = new SqlCommand(Commande);
					myCommand0.Connection = myConnection;
					int del = myCommand0.ExecuteNonQuery();
					break;
				case 2:
					Commande = "UPDATE RensMemo SET [val]=@val";
					Commande += " WHERE (([compteur])=" + vl.numIDRensItem.ToString() + ");";
					TVT.AjouteDebug("update effectueModifsIDString:" + Commande);
					SqlCommand myCommand = new SqlCommand(Commande);
					if (vl.str == null || vl.str == "")
					{
						myCommand.Parameters.Add("@val", System.Data.SqlDbType.NVarChar, 255).Value = "";
					}
					else
					{
						int lng = vl.str.Length;
						lng += 1;
						myCommand.Parameters.Add("@val", System.Data.SqlDbType.NVarChar, lng * 2).Value = vl.str;
					}
					myCommand.Connection = myConnection;
					int upd = myCommand.ExecuteNonQuery();
					break;
				case 3:
					Commande = "INSERT INTO RensMemo([val],[numId],[numeroChamp]) VALUES (@val,";
					Commande += "'" + vl.numID.ToString() + "',";
					Commande += "'" + vl.numeroChamp.ToString() + "');";
					TVT.AjouteDebug("ajoute effectueModifsIDString:" + Commande);
					SqlCommand myCommand2 = new SqlCommand(Commande);
					if (vl.str == null || vl.str == "")
					{
						myCommand2.Parameters.Add("@val", System.Data.SqlDbType.NVarChar, 255).Value = "";
					}
					else
					{
						int lng = vl.str.Length;
						lng += 1;
						myCommand2.Parameters.Add("@val", System.Data.SqlDbType.NVarChar, lng * 2).Value = vl.str;
					}
					myCommand2.Connection = myConnection;
					int ins = myCommand2.ExecuteNonQuery();
					Commande = "Select @@Identity";
					myCommand2.CommandText = Commande;
					int somme = Convert.ToInt32(myCommand2.ExecuteScalar());
					valiseAModifResLigne v = new valiseAModifResLigne();
					v.placeDansLID = vl.placeDansLID;
					v.compteur = somme;
					res.ligne.Add(v);
					break;
			}
		}
		/// <summary>
		/// Same commands for RensNum, keyed by CompteurRensNum; the integer value is written as a
		/// quoted literal instead of a parameter.
		/// </summary>
		public void effectueModifsIDNumSQL(ref SqlConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
		{
			int commande = vl.commande;
			string Commande;
			switch (commande)
			{
				default: break;
				case 1:
					Commande = "DELETE FROM RensNum WHERE ((CompteurRensNum)=" + vl.numIDRensItem.ToString() + ");";
					SqlCommand myCommand0 = new SqlCommand(Commande);
					myCommand0.Connection = myConnection;
					int del = myCommand0.ExecuteNonQuery();
					break;
				case 2:
					// Only val changes; the record and field numbers of the row stay as they were.
					Commande = "UPDATE RensNum SET [val]='" + vl.num.ToString() + "'";
					Commande += " WHERE (([CompteurRensNum])=" + vl.numIDRensItem.ToString() + ");";
					TVT.AjouteDebug("update effectueModifsIDNum:" + Commande);
					SqlCommand myCommand = new SqlCommand(Commande);
					myCommand.Connection = myConnection;
					int upd = myCommand.ExecuteNonQuery();
					break;
				case 3:
					Commande = "INSERT INTO RensNum([val],[numId],[numeroChamp]) VALUES (";
					Commande += "'" + vl.num.ToString() + "',";
					Commande += "'" + vl.numID.ToString() + "',";
					Commande += "'" + vl.numeroChamp.ToString() + "');";
					TVT.AjouteDebug("ajoute effectueModifsIDNum:" + Commande);
					SqlCommand myCommand2 = new SqlCommand(Commande);
					myCommand2.Connection = myConnection;
					int ins = myCommand2.ExecuteNonQuery();
					Commande = "Select @@Identity";
					myCommand2.CommandText = Commande;
					int numR = Convert.ToInt32(myCommand2.ExecuteScalar());
					valiseAModifResLigne v = new valiseAModifResLigne();
					v.placeDansLID = vl.placeDansLID;
					v.compteur = numR;
					res.ligne.Add(v);
					break;
			}
		}
		/// <summary>
		/// Same commands for RensDate, keyed by CompteurRensDate. The date is written in invariant
		/// culture as yyyy-MM-ddTHH:mm:00, so seconds are always stored as zero: a time of 14:35:47
		/// is saved as 14:35:00.
		/// </summary>
		public void effectueModifsIDDateSQL(ref SqlConnection myConnection, valiseAModifIDLigne vl, ref valiseAModifRes res)
		{
			int commande = vl.commande;
			string Commande;
			switch (commande)
			{
				default: break;
				case 1:
					Commande = "DELETE FROM RensDate WHERE ((CompteurRensDate)=" + vl.numIDRensItem.ToString() + ");";
					SqlCommand myCommand0 = new SqlCommand(Commande);
					myCommand0.Connection = myConnection;
					int del = myCommand0.ExecuteNonQuery();
					break;
				case 2:
					string date = vl.date.ToString("yyyy-MM-ddTHH:mm:00", System.Globalization.CultureInfo.InvariantCulture);
					Commande = "UPDATE RensDate SET [val]='" + date + "'";
					Commande += " WHERE (([CompteurRensDate])=" + vl.numIDRensItem.ToString() + ");";
					TVT.AjouteDebug("update effectueModifsIDDate:" + Commande);
					SqlCommand myCommand = new SqlCommand(Commande);
					myCommand.Connection = myConnection;
					int upd = myCommand.ExecuteNonQuery();
					break;
				case 3:
					// The variable date declared in the case 2 section is in scope here because
					// all switch sections share one scope; it has to be assigned again because
					// case 2 did not run.
					date = vl.date.ToString("yyyy-MM-ddTHH:mm:00", System.Globalization.CultureInfo.InvariantCulture);
					Commande = "INSERT INTO RensDate([val],[numId],[numeroChamp]) VALUES (";
					Commande += "'" + date +"',";
					Commande += "'" + vl.numID.ToString() + "',";
					Commande += "'" + vl.numeroChamp.ToString() + "');";
					TVT.AjouteDebug("ajoute effectueModifsIDDate:" + Commande);
					SqlCommand myCommand2 = new SqlCommand(Commande);
					myCommand2.Connection = myConnection;
					int ins = myCommand2.ExecuteNonQuery();
					Commande = "Select @@Identity";
					myCommand2.CommandText = Commande;
					int numR = Convert.ToInt32(myCommand2.ExecuteScalar());
					valiseAModifResLigne v = new valiseAModifResLigne();
					v.placeDansLID = vl.placeDansLID;
					v.compteur = numR;
					res.ligne.Add(v);
					break;
			}
		}
		/// <summary>
		/// Applies a batch of field changes and returns the keys of inserted rows. Null, missing or
		/// empty input returns null without opening a connection. Lines run in list order on one
		/// connection without a transaction, so when one throws, the later lines are skipped and
		/// statements already executed stay applied.
		/// </summary>
		public valiseAModifRes effectueModifsIDSQL(valiseAModifID vAM)
		{
			valiseAModifRes res = new valiseAModifRes();
			TVT.AjouteDebug("effectueModifsID");
			if ((vAM == null) || (vAM.val == null) || (vAM.val.Count == 0))
			{
				return null;
			}
			SqlConnection myConnection = null;
			int tick = Environment.TickCount & Int32.MaxValue;
			try
			{
				myConnection = new SqlConnection(myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();
					for (int i = 0; i < vAM.val.Count; i++)
					{
						valiseAModifIDLigne vl = vAM.val[i];
						// typeChamp selects the table: 1 RensString, 2 RensNum, 3 RensMemo, 5
						// RensDate; any other value is skipped without an error.
						switch (vl.typeChamp)
						{
							case 1:
								effectueModifsIDStringSQL(ref myConnection, vl, ref res);
								break;
							case 2:
								effectueModifsIDNumSQL(ref myConnection, vl, ref res);
								break;
							case 3:
								effectueModifsIDMemoSQL(ref myConnection, vl, ref res);
								break;
							case 5:
								effectueModifsIDDateSQL(ref myConnection, vl, ref res);
								break;
						}
					}
				}
			}
			catch (Exception e)
			{
				// The message is logged, and res is still returned holding the result lines added
				// before the failure.
				error = e.Message;
				TVT.AjouteDebug(error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == System.Data.ConnectionState.Open)
					{
						myConnection.Close();
					}
					myConnection.Dispose();
				}
			}
			if (TVT.traceDuration)
			{
				int duration = (Environment.TickCount & Int32.MaxValue) - tick;
				TVT.AjouteDebug("effectueModifsID: duration of SQL: " + duration.ToString() + "ms");
			}
			TVT.AjouteDebug("effectueModifsID fin");
			return res;
		}
		/// <summary>
		/// Applies one change to a list item in RensListeTable. The Action codes here differ from
		/// the field helpers: 0 updates Nom and ordre, 1 inserts, 2 deletes by CompteurLR. After an
		/// insert the new key is written back into vl.CompteurLR, so the caller's object is
		/// changed.
		/// </summary>
		public void effectueModifsIDListesWindowSQL(ref SqlConnection myConnection, valiseAModifIDListe1 vl)
		{
			int commande = vl.Action;
			string Commande;
			switch (commande)
			{
				default: break;
				case 2:
					Commande = "DELETE FROM RensListeTable WHERE ((CompteurLR)=" + vl.CompteurLR.ToString() + ");";
					SqlCommand myCommand0 = new SqlCommand(Commande);
					myCommand0.Connection = myConnection;
					int del = myCommand0.ExecuteNonQuery();
					break;
				case 0:
					Commande = "UPDATE RensListeTable SET [Nom]=@Nom,[ordre]='" + vl.ordre.ToString() + "'";
					Commande += " WHERE (([CompteurLR])=" + vl.CompteurLR.ToString() + ");";
					TVT.AjouteDebug("update effectueModifsIDString:" + Commande);
					SqlCommand myCommand = new SqlCommand(Commande);
					// Nom uses the same sizing as the field helpers: 255 when null or empty,
					// otherwise (Length + 1) * 2.
					if (vl.Nom == null || vl.Nom == "")
					{
						myCommand.Parameters.Add("@Nom", System.Data.SqlDbType.NVarChar, 255).Value = "";
					}
					else
					{
						int lng = vl.Nom.Length;
						lng += 1;
						myCommand.Parameters.Add("@Nom", System.Data.SqlDbType.NVarChar, lng * 2).Value = vl.Nom;
					}
					myCommand.Connection = myConnection;
					int upd = myCommand.ExecuteNonQuery();
					break;
				case 1:
					// numeroListe must already hold the owning definition's key;
					// effectueModifsIDDefWindowSQL sets it before calling this for new
					// definitions.
					Commande = "INSERT INTO RensListeTable([Nom],[numeroListe],[ordre]) VALUES (@Nom,";
					Commande += "'" + vl.numeroListe.ToString() + "',";
					Commande += "'" + vl.ordre.ToString() + "');";
					TVT.AjouteDebug("ajoute effectueModifsIDString:" + Commande);
					SqlCommand myCommand2 = new SqlCommand(Commande);
					if (vl.Nom == null || vl.Nom == "")
					{
						myCommand2.Parameters.Add("@Nom", System.Data.SqlDbType.NVarChar, 255).Value = "";
					}
					else
					{
						int lng = vl.Nom.Length;
						lng += 1;
						myCommand2.Parameters.Add("@Nom", System.Data.SqlDbType.NVarChar, lng * 2).Value = vl.Nom;
					}
					myCommand2.Connection = myConnection;
					int ins = myCommand2.ExecuteNonQuery();
					Commande = "Select @@Identity";
					myCommand2.CommandText = Commande;
					vl.CompteurLR = Convert.ToInt32(myCommand2.ExecuteScalar());
					break;
			}
		}
		/// <summary>
		/// Applies one change to a list definition in RensListeDef with the same Action codes: 0
		/// updates designation, type, defaultValue and classement, 1 inserts, 2 deletes by
		/// CompteurLRD. An insert writes the new key into vl.CompteurLRD and then processes the
		/// attached items in vAL_vAL1.
		/// </summary>
		public void effectueModifsIDDefWindowSQL(ref SqlConnection myConnection, valiseAModifIDListe vl)
		{
			int commande = vl.Action;
			string Commande;
			switch (commande)
			{
				default: break;
				case 2:
					Commande = "DELETE FROM RensListeDef WHERE ((CompteurLRD)=" + vl.CompteurLRD.ToString() + ");";
					SqlCommand myCommand0 = new SqlCommand(Commande);
					myCommand0.Connection = myConnection;
					int del = myCommand0.ExecuteNonQuery();
					break;
				case 0:
					Commande = "UPDATE RensListeDef SET [designation]=@designation,[type]='" + vl.type.ToString() + "',[defaultValue]='" + vl.defaultValue.ToString() + "',[classement]='" + vl.classement.ToString() + "'";
					Commande += " WHERE (([CompteurLRD])=" + vl.CompteurLRD.ToString() + ");";
					TVT.AjouteDebug("update effectueModifsIDString:" + Commande);
					SqlCommand myCommand = new SqlCommand(Commande);
					if (vl.designation == null || vl.designation == "")
					{
						myCommand.Parameters.Add("@designation", System.Data.SqlDbType.NVarChar, 255).Value = "";
					}
					else
					{
						int lng = vl.designation.Length;
						lng += 1;
						myCommand.Parameters.Add("@designation", System.Data.SqlDbType.NVarChar, lng * 2).Value = vl.designation;
					}
					myCommand.Connection = myConnection;
					int upd = myCommand.ExecuteNonQuery();
					break;
				case 1:
					Commande = "INSERT INTO RensListeDef([designation],[numeroListe],[type],[defaultValue],[classement]) VALUES (@designation,";
					Commande += "'" + vl.numeroListe.ToString() + "',";
					Commande += "'" + vl.type.ToString() + "',";
					Commande += "'" + vl.defaultValue.ToString() + "',";
					Commande += "'" + vl.classement.ToString() + "');";
					TVT.AjouteDebug("ajoute effectueModifsIDString:" + Commande);
					SqlCommand myCommand2 = new SqlCommand(Commande);
					if (vl.designation == null || vl.designation == "")
					{
						myCommand2.Parameters.Add("@designation", System.Data.SqlDbType.NVarChar, 255).Value = "";
					}
					else
					{
						int lng = vl.designation.Length;
						lng += 1;
						myCommand2.Parameters.Add("@designation", System.Data.SqlDbType.NVarChar, lng * 2).Value = vl.designation;
					}
					myCommand2.Connection = myConnection;
					int ins = myCommand2.ExecuteNonQuery();
					Commande = "Select @@Identity";
					myCommand2.CommandText = Commande;
					// The new definition key has to be known before the child items are processed,
					// since each child is linked to it.
					vl.CompteurLRD= Convert.ToInt32(myCommand2.ExecuteScalar());
					// Each child's numeroListe is overwritten with the new key, then the child
					// runs with its own Action code on the same connection; a child whose Action
					// is not 0, 1 or 2 does nothing.
					if((vl.vAL_vAL1 != null) && (vl.vAL_vAL1.Count > 0))
					{
						for( int i = 0; i< vl.vAL_vAL1.Count; i++)
						{
							valiseAModifIDListe1 vAL = vl.vAL_vAL1[i];
							vAL.numeroListe = vl.CompteurLRD;
							effectueModifsIDListesWindowSQL(ref myConnection, vAL); 
						}
					}
					break;
			}
		}
	}
}
