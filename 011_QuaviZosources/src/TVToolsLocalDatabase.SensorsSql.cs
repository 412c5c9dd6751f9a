/*
 * Reads and writes rows of two SQL Server tables, capteurs and IPX800, and maps them to capteur
 * and IPX800 objects. Each table has a list query, an update, a single-row delete, a delete by
 * building, and an insert that reads back the new identity. The update and insert overloads
 * without a connection open one from myConnectionString, hand it to the overload that takes a
 * connection, and close it in finally. Reads use myConnectionStringRead instead.
 * gereCapteurCommande patches one group of capteurs columns, chosen by a command number. Each
 * method catches its own exceptions, stores the message in the shared error field and logs it
 * through AjouteDebugSQL, so callers get an empty list, 0, or nothing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace QuaviZo.sources
{
	public partial class TVToolsLocalDatabase
	{
		//#########################################################
		// LECTURE TABLE CAPTEURS
		//#########################################################
		public List<capteur> getCapteursSQL(int site, int mode)
		{
			SqlConnection myConnection = null;
			// The list is returned even when the query fails, so a caller sees an empty list, or
			// the rows already read if the error came partway through the loop.
			List<capteur> usersList = new List<capteur>();

			try
			{
				myConnection = new SqlConnection(myConnectionStringRead);
				if (myConnection != null)
				{
					string req;

					myConnection.Open();
					// With mode 0, site is a building id and every sensor with that batID comes
					// back sorted by name. With any other mode, site is matched against compteur,
					// so mode 1 with site 42 returns the row whose compteur is 42.
					if (mode == 0)
					{
						req = "SELECT * FROM capteurs WHERE ((capteurs.batID)=" + site + ") ORDER BY capteurs.name;";
					}
					else
					{
						req = "SELECT * FROM capteurs WHERE ((capteurs.compteur)=" + site + ");";
					}
					SqlCommand query = new SqlCommand(req, myConnection);

					SqlDataReader reader = query.ExecuteReader();
					while (reader.Read())
					{
						capteur user = new capteur();

						// Columns are read by position from SELECT *, so the capteurs table must
						// keep this order, from column 0 for id through column 18 for ipx800Port.
						// A NULL column leaves the field at its capteur default. A column whose
						// type does not match the Get call throws, which ends up in the catch
						// below.
						if (!reader.IsDBNull(0)) user.id = (int)reader.GetInt32(0);
						if (!reader.IsDBNull(1)) user.IEEE = reader.GetString(1);
						if (!reader.IsDBNull(2)) user.name = reader.GetString(2);
						if (!reader.IsDBNull(3)) user.batID = (int)reader.GetInt32(3);
						if (!reader.IsDBNull(4)) user.roomID = (int)reader.GetInt32(4);
						if (!reader.IsDBNull(5)) user.bat = (int)reader.GetInt32(5);
						if (!reader.IsDBNull(6)) user.batDate = reader.GetDateTime(6);
						if (!reader.IsDBNull(7)) user.occupancy = (int)reader.GetInt32(7);
						if (!reader.IsDBNull(8)) user.occupancyDate = reader.GetDateTime(8);
						if (!reader.IsDBNull(9)) user.lastMessage = reader.GetDateTime(9);
						if (!reader.IsDBNull(10)) user.Param1 = reader.GetString(10);
						if (!reader.IsDBNull(11)) user.Param2 = reader.GetString(11);
						if (!reader.IsDBNull(12)) user.Param3 = reader.GetString(12);
						if (!reader.IsDBNull(13)) user.Param4 = reader.GetString(13);
						if (!reader.IsDBNull(14)) user.Param5 = reader.GetString(14);
						if (!reader.IsDBNull(15)) user.Flags = (int)reader.GetInt32(15);
						if (!reader.IsDBNull(16)) user.ctype = (int)reader.GetInt32(16);
						if (!reader.IsDBNull(17)) user.ipx800ID = (int)reader.GetInt32(17);
						if (!reader.IsDBNull(18)) user.ipx800Port = (int)reader.GetInt32(18);

						usersList.Add(user);
					}
					reader.Close();
					reader.Dispose();
				}
			}
			catch (Exception e)
			{
				error = e.Message;
				AjouteDebugSQL("getcapteursSQL: error=" + error);
			}
			finally
			{
				if (myConnection != null)
				{
					// The connection is closed here on success and on failure, after the reader
					// has been closed in the normal path.
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}
			return usersList;
		}

		public void capteurUpdateSQL(capteur user)
		{
			SqlConnection myConnection = null;

			try
			{
				// Writes go through myConnectionString, not the read string used by
				// getCapteursSQL.
				myConnection = new SqlConnection(this.myConnectionString);

				if (myConnection != null)
				{
					myConnection.Open();

					// The overload that takes a connection catches its own errors, so this
					// method's catch only sees failures to create or open the connection.
					capteurUpdateSQL(myConnection, user);

				}
			}
			catch (Exception e)
			{
				error = e.Message;
				AjouteDebugSQL("capteurUpdateSQL: error:" + error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}
		}

		/// <summary>
		/// The caller must pass an open connection; the command borrows it and does not close it.
		/// Text fields go through parameters, while the integer fields are placed in the SQL text
		/// as quoted literals.
		/// </summary>
		public void capteurUpdateSQL(SqlConnection myConnection, capteur user)
		{
			try
			{

				string req = "UPDATE capteurs SET capteurs.[IEEE]=@IEEE";
				req += ",capteurs.[name]=@name";
				req += ",capteurs.[batID]='" + user.batID + "'";
				req += ",capteurs.[roomID]='" + user.roomID + "'";
				req += ",capteurs.[Param1]=@Param1";
				req += ",capteurs.[Param2]=@Param2";
				req += ",capteurs.[Param3]=@Param3";
				req += ",capteurs.[Param4]=@Param4";
				req += ",capteurs.[Param5]=@Param5";
				req += ",capteurs.[flags]='" + user.Flags + "'";
				req += ",capteurs.[ctype]='" + user.ctype + "'";
				req += ",capteurs.[ipx800ID]='" + user.ipx800ID + "'";
				req += ",capteurs.[ipx800Port]='" + user.ipx800Port + "'";

				// The row is chosen by compteur = user.id, so the object needs the key filled in
				// by getCapteursSQL or capteurAddSQL. bat, batDate, occupancy, occupancyDate and
				// lastMessage are not in the SET list, so this update leaves them as they are.
				req += " WHERE ((capteurs.compteur)=" + user.id + ");";
				// The logged text shows the @ placeholders, not the values bound below.
				AjouteDebugSQL("capteurUpdateCE:" + req);

				SqlCommand command = new SqlCommand(req);

				// IEEE and name are bound as NVarChar(255); the five Param fields as
				// NVarChar(4000).
				command.Parameters.Add("@IEEE", SqlDbType.NVarChar, 255).Value = user.IEEE;
				command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
				command.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
				command.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
				command.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
				command.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
				command.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;

				command.Connection = myConnection;
				command.ExecuteNonQuery();
				command.Dispose();
			}
			catch (Exception e)
			{
				error = e.Message;
				AjouteDebugSQL("capteurUpdateCE error:" + error);
			}
		}

		/// <summary>
		/// Removes the one row whose compteur equals id, on a connection the caller has already
		/// opened.
		/// </summary>
		public void capteurDeleteSQL(SqlConnection myConnection, int id)
		{
			try
			{
				SqlCommand command = new SqlCommand("DELETE FROM capteurs WHERE (((capteurs.compteur)=" + id + "));");
				command.Connection = myConnection;
				command.ExecuteNonQuery();
				command.Dispose();
			}
			catch (Exception e)
			{
				error = e.Message;
				AjouteDebugSQL("capteurDeleteSQL: duration of SQL: " + e.Message);
			}
		}

		/// <summary>
		/// Here id is a building id, and every sensor with that batID is removed in one statement.
		/// </summary>
		public void capteurDeleteAllSQL(SqlConnection myConnection, int id)
		{
			try
			{
				SqlCommand command = new SqlCommand("DELETE FROM capteurs WHERE (((capteurs.batID)=" + id + "));");
				command.Connection = myConnection;
				command.ExecuteNonQuery();
				command.Dispose();
			}
			catch (Exception e)
			{
				error = e.Message;
				AjouteDebugSQL("capteurDeleteAllSQL error:" + e.Message);
			}
		}

		public int capteurAddSQL(capteur user)
		{
			// Stays 0 if the connection cannot be opened, so 0 means no row was added.
			int retValue = 0;
			SqlConnection myConnection = null;

			try
			{
				myConnection = new SqlConnection(myConnectionString);

				if (myConnection != null)
				{
					myConnection.Open();

					retValue=capteurAddSQL(myConnection, user);

				}
			}
			catch (Exception e)
			{
				error = e.Message;
				AjouteDebugSQL("capteurUpdateSQL: error:" + error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}

			return retValue;
		}

		public int capteurAddSQL(SqlConnection myConnection, capteur user)
		{
			try
			{
				// The insert is skipped only when both fields are exactly empty strings. Null
				// values do not compare equal to "", so they go on to the insert.
				if ((user.IEEE == "") && (user.name == "")) return 0;
				string req;
				req = "INSERT INTO capteurs([IEEE],[name],[batID],[roomID],[flags],[ctype],[ipx800ID],[ipx800Port],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
				req += "@IEEE,";
				req += "@name,";
				req += "'" + user.batID + "',";
				req += "'" + user.roomID + "',";
				req += "'" + user.Flags + "',";
				req += "'" + user.ctype + "',";
				req += "'" + user.ipx800ID + "',";
				req += "'" + user.ipx800Port + "',";
				req += "@Param1,";
				req += "@Param2,";
				req += "@Param3,";
				req += "@Param4,";
				req += "@Param5);";

				AjouteDebugSQL("capteurAddSql:" + req);

				SqlCommand command = new SqlCommand(req);

				command.Parameters.Add("@IEEE", SqlDbType.NVarChar, 255).Value = user.IEEE;
				command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
				command.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
				command.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
				command.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
				command.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
				command.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;

				command.Connection = myConnection;
				command.ExecuteNonQuery();

				// @@Identity is read on the same command, and so in the same connection session,
				// right after the insert, giving the key that insert generated. If the new row
				// gets compteur 57, then user.id becomes 57 and 57 is returned, so the caller's
				// object can later be passed to capteurUpdateSQL.
				req = "Select @@Identity";
				command.CommandText = req;
				user.id = Convert.ToInt32(command.ExecuteScalar());

				command.Dispose();

				return user.id;

			}
			catch (Exception e)
			{
				error = e.Message;
				AjouteDebugSQL("capteurAddSql: error:" + error);
			}

			// Reached only after an exception, so failure returns 0, the same value as a skipped
			// insert.
			return 0;
		}

		//#########################################################
		// GERE COMMANDE CAPTEURS
		//#########################################################
		public void gereCapteurCommande(int idCapteur, int numCom, int numParam, DateTime dt, string Param1)
		{
			// Each call writes one kind of sensor report to the row whose compteur equals
			// idCapteur. numParam is the value written for commands 1 to 3, dt is used only by 2
			// and 3, and Param1 only by 4.
			SqlConnection myConnection = null;
			string req;

			try
			{
				myConnection = new SqlConnection(this.myConnectionString);
				if (myConnection != null)
				{
					myConnection.Open();

					// 1 sets ctype; 2 sets bat and batDate; 3 sets occupancy, occupancyDate and
					// batDate; 4 sets Param1. Any other numCom opens and closes the connection
					// without running a statement.
					switch (numCom)
					{
						case 1: //type du capteur
							req = "UPDATE capteurs SET " + "capteurs.[ctype]='" + numParam + "'";

							req += " WHERE ((capteurs.compteur)=" + idCapteur + ");";

							// Switch sections share one scope, so the command variable declared
							// here is reassigned by the later cases rather than declared again.
							SqlCommand command = new SqlCommand(req);
							command.Connection = myConnection;
							command.ExecuteNonQuery();
							command.Dispose();

							break;
						case 2: //niveau de batterie
							req = "UPDATE capteurs SET " + "capteurs.[bat]='" + numParam + "',";
							req += "capteurs.[batDate]=@batDate";

							req += " WHERE ((capteurs.compteur)=" + idCapteur + ");";

							command = new SqlCommand(req);
							command.Parameters.Add("@batDate", SqlDbType.DateTime).Value = dt;
							command.Connection = myConnection;
							command.ExecuteNonQuery();
							command.Dispose();

							break;
						case 3: // occupancy
							req = "UPDATE capteurs SET " + "capteurs.[occupancy]='" + numParam + "',";
							req += "capteurs.[occupancyDate]=@occupancyDate,";
							// Occupancy reports also refresh batDate with the same dt. For
							// example, numCom 3 with numParam 1 and dt 10:00 stores occupancy 1
							// and sets both occupancyDate and batDate to 10:00.
							req += "capteurs.[batDate]=@batDate";

							req += " WHERE ((capteurs.compteur)=" + idCapteur + ");";

							command = new SqlCommand(req);
							command.Parameters.Add("@occupancyDate", SqlDbType.DateTime).Value = dt;
							command.Parameters.Add("@batDate", SqlDbType.DateTime).Value = dt;
							command.Connection = myConnection;
							command.ExecuteNonQuery();
							command.Dispose();

							AjouteDebugSQL("gereCapteurCommande: id=" + idCapteur + " occupancy=" + numParam);

							break;
						case 4: // parametre
							req = "UPDATE capteurs SET " + "capteurs.[Param1]=@param1";

							req += " WHERE ((capteurs.compteur)=" + idCapteur + ");";

							command = new SqlCommand(req);
							command.Parameters.Add("@param1", SqlDbType.NVarChar, 4000).Value = Param1;
							command.Connection = myConnection;
							command.ExecuteNonQuery();
							command.Dispose();
							break;
					}

				}
			}
			catch (Exception e)
			{
				error = e.Message;
				AjouteDebugSQL("gereCapteurCommande: error:" + error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}
		}

		//#########################################################
		// LECTURE TABLE IPX800
		//#########################################################
		public List<IPX800> getIPX800SQL(int site, int mode)
		{
			SqlConnection myConnection = null;
			// As with sensors, the list is returned even after an error and may then be empty or
			// partial.
			List<IPX800> usersList = new List<IPX800>();
			try
			{
				myConnection = new SqlConnection(myConnectionStringRead);

				if (myConnection != null)
				{

					string req;

					myConnection.Open();
					// Mode 0 returns every IPX800 of building site, sorted by name; any other mode
					// returns the row whose compteur equals site.
					if (mode == 0)
					{
						req = "SELECT * FROM IPX800 WHERE ((IPX800.batimentId)=" + site + ") ORDER BY IPX800.name;";
					}
					else
					{
						req = "SELECT * FROM IPX800 WHERE ((IPX800.compteur)=" + site + ");";
					}
					SqlCommand query = new SqlCommand(req, myConnection);

					SqlDataReader reader = query.ExecuteReader();
					while (reader.Read())
					{
						IPX800 user = new IPX800();

						// Positional reads again: IPX800 columns 0 to 17 must stay in this order,
						// from id and batimentId through valsLastModified.
						if (!reader.IsDBNull(0)) user.id = (int)reader.GetInt32(0);
						if (!reader.IsDBNull(1)) user.batimentId = (int)reader.GetInt32(1);
						if (!reader.IsDBNull(2)) user.name = reader.GetString(2);
						if (!reader.IsDBNull(3)) user.description = reader.GetString(3);
						if (!reader.IsDBNull(4)) user.Flags1 = (int)reader.GetInt32(4);
						if (!reader.IsDBNull(5)) user.Flags2 = (int)reader.GetInt32(5);

						if (!reader.IsDBNull(6)) user.Param1 = reader.GetString(6);
						if (!reader.IsDBNull(7)) user.Param2 = reader.GetString(7);
						if (!reader.IsDBNull(8)) user.Param3 = reader.GetString(8);
						if (!reader.IsDBNull(9)) user.Param4 = reader.GetString(9);
						if (!reader.IsDBNull(10)) user.Param5 = reader.GetString(10);

						if (!reader.IsDBNull(11)) user.state = (int)reader.GetInt32(11);
						if (!reader.IsDBNull(12)) user.stateLastModified = reader.GetDateTime(12);
						if (!reader.IsDBNull(13)) user.output1 = (int)reader.GetInt32(13);
						if (!reader.IsDBNull(14)) user.output2 = (int)reader.GetInt32(14);
						if (!reader.IsDBNull(15)) user.input1 = (int)reader.GetInt32(15);
						if (!reader.IsDBNull(16)) user.input2 = (int)reader.GetInt32(16);
						if (!reader.IsDBNull(17)) user.valsLastModified = reader.GetDateTime(17);

						usersList.Add(user);
					}
					reader.Close();
					reader.Dispose();
				}
			}
			catch (Exception e)
			{
				error = e.Message;
				AjouteDebugSQL("getIPX800SQL: error=" + error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}
			return usersList;
		}

		public void IPX800UpdateSQL(IPX800 user)
		{
			SqlConnection myConnection = null;

			try
			{
				myConnection = new SqlConnection(this.myConnectionString);

				if (myConnection != null)
				{
					myConnection.Open();

					// Errors in the SQL itself are caught inside the called overload; this catch
					// only covers opening the connection.
					IPX800UpdateSQL(myConnection, user);

				}
			}
			catch (Exception e)
			{
				error = e.Message;
				AjouteDebugSQL("IPX800UpdateSQL: error:" + error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}
		}

		/// <summary>
		/// Only name, Description, Flags1, Flags2 and Param1 to Param5 are written. batimentId,
		/// state, the outputs, the inputs and their timestamps are left unchanged.
		/// </summary>
		public void IPX800UpdateSQL(SqlConnection myConnection, IPX800 user)
		{
			try
			{

				string req = "UPDATE IPX800 SET IPX800.[name]=@name";
				req += ",IPX800.[Description]=@Description";

				req += ",IPX800.[Flags1]='" + user.Flags1 + "'";
				req += ",IPX800.[Flags2]='" + user.Flags2 + "'";
				req += ",IPX800.[Param1]=@Param1";
				req += ",IPX800.[Param2]=@Param2";
				req += ",IPX800.[Param3]=@Param3";
				req += ",IPX800.[Param4]=@Param4";
				req += ",IPX800.[Param5]=@Param5";

				req += " WHERE ((IPX800.compteur)=" + user.id + ");";
				AjouteDebugSQL("IPX800UpdateSQL:" + req);
				// Param1 is logged separately because the query text above shows only its
				// placeholder.
				AjouteDebugSQL("IPX800UpdateSQL Param1:" + user.Param1);

				SqlCommand command = new SqlCommand(req);

				command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
				command.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.description;
				command.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
				command.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
				command.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
				command.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
				command.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;

				command.Connection = myConnection;
				command.ExecuteNonQuery();
				command.Dispose();
			}
			catch (Exception e)
			{
				error = e.Message;
				AjouteDebugSQL("IPX800UpdateSQL error:" + error);
			}
		}

		public void IPX800DeleteSQL(SqlConnection myConnection, int id)
		{
			try
			{
				// Removes the single IPX800 row whose compteur equals id, on a connection the
				// caller has already opened.
				SqlCommand command = new SqlCommand("DELETE FROM IPX800 WHERE (((IPX800.compteur)=" + id + "));");
				command.Connection = myConnection;
				command.ExecuteNonQuery();
				command.Dispose();
			}
			catch (Exception e)
			{
				error = e.Message;
				AjouteDebugSQL("IPX800DeleteSQL: duration of SQL: " + e.Message);
			}
		}

		public void IPX800DeleteAllSQL(SqlConnection myConnection, int id)
		{
			try
			{
				// id is a building id here, and every IPX800 row with that batimentId is deleted.
				SqlCommand command = new SqlCommand("DELETE FROM IPX800 WHERE (((IPX800.batimentId)=" + id + "));");
				command.Connection = myConnection;
				command.ExecuteNonQuery();
				command.Dispose();
			}
			catch (Exception e)
			{
				error = e.Message;
				AjouteDebugSQL("IPX800DeleteAllSQL error:" + e.Message);
			}
		}

		public int IPX800AddSQL(IPX800 user)
		{
			// Stays 0 when the connection cannot be opened; otherwise it holds the result of the
			// inner insert.
			int retValue = 0;
			SqlConnection myConnection = null;

			try
			{
				myConnection = new SqlConnection(myConnectionString);

				if (myConnection != null)
				{
					myConnection.Open();

					retValue=IPX800AddSQL(myConnection, user);

				}
			}
			catch (Exception e)
			{
				error = e.Message;
				AjouteDebugSQL("IPX800UpdateSQL: error:" + error);
			}
			finally
			{
				if (myConnection != null)
				{
					if (myConnection.State == ConnectionState.Open) myConnection.Close();
					myConnection.Dispose();
				}
			}
			return retValue;
		}

		public int IPX800AddSQL(SqlConnection myConnection, IPX800 user)
		{
			string req;
			try
			{
				// Unlike capteurAddSQL, there is no empty-name check. state, outputs, inputs and
				// their dates are not listed, so the database fills those columns.
				req = "INSERT INTO IPX800([name],[batimentId],[Description],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
				req += "@name,";
				req += "'" + user.batimentId + "',";
				req += "@description,";
				req += "'" + user.Flags1 + "',";
				req += "'" + user.Flags2 + "',";
				req += "@Param1,";
				req += "@Param2,";
				req += "@Param3,";
				req += "@Param4,";
				req += "@Param5);";

				AjouteDebugSQL("IPX800AddSql:" + req);

				SqlCommand command = new SqlCommand(req);

				command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
				command.Parameters.Add("@description", SqlDbType.NVarChar, 255).Value = user.description;
				command.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
				command.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
				command.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
				command.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
				command.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;

				command.Connection = myConnection;
				command.ExecuteNonQuery();

				req = "Select @@Identity";
				command.CommandText = req;
				// The same command and connection run Select @@Identity straight after the insert,
				// so the new compteur value is copied into user.id.
				user.id = Convert.ToInt32(command.ExecuteScalar());

				command.Dispose();

			}
			catch (Exception e)
			{
				error = e.Message;
				AjouteDebugSQL("IPX800AddSql: error:" + error);
				// On failure, 0 is returned and user.id keeps whatever value it had before the
				// call.
				return 0;
			}
			// On success, the new key is returned and is also stored in the caller's object.
			return user.id;
		}
	}
}
