/*
 * Reads and writes four SQL Server tables (ressourcesMess, databaseValidation, ressourcesTVT and
 * logs) for this partial database class. Most operations come in pairs: one overload opens its own
 * SqlConnection, calls the overload that takes an open connection, and then closes and disposes
 * that connection in a finally block. Queries use myConnectionStringRead and writes use
 * myConnectionString. Failures are not rethrown: the message is stored in the shared error field
 * and passed to TVT.AjouteDebug, and none of these methods reset error on success. Query results
 * are built row by row, reading SELECT * columns by position, while inserts read back the new key
 * with Select @@Identity on the same connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web;
using System.Xml.Serialization;


namespace QuaviZo.sources
{
	public partial class TVToolsLocalDatabase
	{
		/// <summary>
		/// Builds a comma list that holds only integers, for the IN (...) clauses in getlogsSQL. It
		/// splits on commas, trims each piece and keeps only pieces that int.TryParse accepts. For
		/// example, " 3, x,7 ," becomes "3,7". A null input, or one with no valid numbers, gives
		/// "".
		/// </summary>
		private static string sanitizeIdList(string inList)
		{
			List<string> ids = new List<string>();
			if (inList != null)
			{
				foreach (string part in inList.Split(','))
				{
					int value;
					if (int.TryParse(part.Trim(), out value))
					{
						// The parsed number is written back instead of the original text, so the
						// result holds only digits and minus signs. For example, "+07" comes out
						// as "7".
						ids.Add(value.ToString());
					}
				}
			}
			return string.Join(",", ids);
		}

		/// <summary>
		/// Deletes a single ressourcesMess row, chosen by its compteur key, on a connection the
		/// caller has already opened. An error is logged and stored in error; the caller is not
		/// told.
		/// </summary>
		public void ressourcesMessDeleteSQL(SqlConnection myConnection, int id)
		{
			try
			{
				SqlCommand sqlCommand = new SqlCommand("DELETE FROM ressourcesMess WHERE (((ressourcesMess.compteur)=" + id.ToString() + "));");
				sqlCommand.Connection = myConnection;
				sqlCommand.ExecuteNonQuery();
				sqlCommand.Dispose();
			}
			catch (Exception myError)
			{
				this.error = myError.Message;
				this.TVT.AjouteDebug("ressourcesMessDeleteSQL: duration of SQL: " + myError.Message);
			}
		}

		/// <summary>
		/// Deletes every ressourcesMess row whose idRoom equals id.
		/// </summary>
		public void ressourcesMessDeleteAllSQL(SqlConnection myConnection, int id, int type)
		{
			try
			{
				SqlCommand sqlCommand = new SqlCommand("DELETE FROM ressourcesMess WHERE ((ressourcesMess.idRoom)=" + id.ToString() + ");");
				sqlCommand.Connection = myConnection;
				sqlCommand.ExecuteNonQuery();
				sqlCommand.Dispose();
			}
			catch (Exception myError)
			{
				this.error = myError.Message;
				this.TVT.AjouteDebug("ressourcesMessDeleteAllSQL error:" + myError.Message);
			}
		}

		/// <summary>
		/// Opens a read connection, runs the connection overload and always returns a list. The
		/// list is empty when the connection cannot be opened or the query fails.
		/// </summary>
		public List<databaseValidation> getDatabaseValidationSQL(int id, int id1, int mode)
		{
			List<databaseValidation> list = new List<databaseValidation>();
			SqlConnection sqlConnection = null;
			// The mask clears the sign bit, so the start tick lies in 0..2147483647 even when
			// Environment.TickCount is negative.
			int tickCount = Environment.TickCount & 2147483647;
			try
			{
				sqlConnection = new SqlConnection(this.myConnectionStringRead);
				if (sqlConnection != null)
				{
					sqlConnection.Open();
					list = this.getDatabaseValidationSQL(sqlConnection, id, id1, mode);
				}
			}
			catch (Exception myError)
			{
				this.error = myError.Message;
				this.TVT.AjouteDebug("getDatabaseValidationSQL: error=" + this.error);
			}
			finally
			{
				if (sqlConnection != null)
				{
					if (sqlConnection.State == ConnectionState.Open)
					{
						sqlConnection.Close();
					}
					sqlConnection.Dispose();
				}
			}
			// Both ticks lie in 0..int.MaxValue, so their difference fits in an int and the
			// checked block does not throw here. The duration is logged only when
			// TVT.traceDuration is set.
			checked
			{
				if (this.TVT.traceDuration)
				{
					int num = (Environment.TickCount & 2147483647) - tickCount;
					this.TVT.AjouteDebug("getDatabaseValidationSQL: duration of SQL: " + num.ToString() + "ms");
				}
				return list;
			}
		}

		/// <summary>
		/// The mode selects the filter. Mode 1 matches compteur against id and ignores id1. Mode 2
		/// matches databaseId against id and recordId against id1. Any other mode returns the whole
		/// table.
		/// </summary>
		public List<databaseValidation> getDatabaseValidationSQL(SqlConnection myConnection, int id, int id1, int mode)
		{
			List<databaseValidation> list = new List<databaseValidation>();
			try
			{
				SqlCommand sqlCommand = new SqlCommand();
				string cmdText;
				if (mode == 1)
				{
					cmdText = "SELECT * FROM databaseValidation WHERE ((databaseValidation.compteur)=" + id.ToString() + ");";
				}
				else if (mode == 2)
				{
					cmdText = string.Concat(new string[]
					{
						"SELECT * FROM databaseValidation WHERE ((databaseValidation.databaseId)=",
						id.ToString(),
						" AND (databaseValidation.recordId)=",
						id1.ToString(),
						");"
					});
				}
				else
				{
					// With no WHERE clause, every databaseValidation row is loaded. For example,
					// mode 0 or mode 3 both land here.
					cmdText = "SELECT * FROM databaseValidation;";
				}
				sqlCommand.CommandText = cmdText;
				sqlCommand.Connection = myConnection;
				// Columns are read by ordinal in this order: compteur, databaseId,
				// databaseLevelId, type, databaseName, dt, Param1, Param2, recordId. A NULL column
				// leaves that field at whatever default a new databaseValidation has.
				SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
				while (sqlDataReader.Read())
				{
					databaseValidation databaseValidation = new databaseValidation();
					if (!sqlDataReader.IsDBNull(0))
					{
						databaseValidation.id = sqlDataReader.GetInt32(0);
					}
					if (!sqlDataReader.IsDBNull(1))
					{
						databaseValidation.databaseId = sqlDataReader.GetInt32(1);
					}
					if (!sqlDataReader.IsDBNull(2))
					{
						databaseValidation.databaseLevelId = sqlDataReader.GetInt32(2);
					}
					if (!sqlDataReader.IsDBNull(3))
					{
						databaseValidation.type = sqlDataReader.GetInt32(3);
					}
					if (!sqlDataReader.IsDBNull(4))
					{
						databaseValidation.databaseName = sqlDataReader.GetString(4);
					}
					if (!sqlDataReader.IsDBNull(5))
					{
						databaseValidation.dt = sqlDataReader.GetDateTime(5);
					}
					if (!sqlDataReader.IsDBNull(6))
					{
						databaseValidation.Param1 = sqlDataReader.GetString(6);
					}
					if (!sqlDataReader.IsDBNull(7))
					{
						databaseValidation.Param2 = sqlDataReader.GetString(7);
					}
					if (!sqlDataReader.IsDBNull(8))
					{
						databaseValidation.recordId = sqlDataReader.GetInt32(8);
					}
					list.Add(databaseValidation);
				}
				sqlDataReader.Close();
				sqlDataReader.Dispose();
			}
			catch (Exception myError)
			{
				this.error = myError.Message;
				this.TVT.AjouteDebug("getDatabaseValidationSQL: error=" + this.error);
			}
			// If reading fails partway, the rows added before the failure are still returned.
			return list;
		}

        /// <summary>
        /// Inserts one databaseValidation row on a fresh write connection. The new key returned by
        /// the inner overload is discarded here.
        /// </summary>
        public void databaseValidationInsertSQL(databaseValidation user)
        {
            SqlConnection sqlConnection = null;
            try
            {
                sqlConnection = new SqlConnection(this.myConnectionString);

                if (sqlConnection != null)
                {
                    sqlConnection.Open();
                    databaseValidationInsertSQL(sqlConnection, user);
                }
            }
            catch (Exception myError)
            {
                error = myError.Message;
                TVT.AjouteDebug("databaseValidationInsertSQL: error:" + error);
            }
            finally
            {
                if (sqlConnection != null)
                {
                    if (sqlConnection.State == ConnectionState.Open)
                    {
                        sqlConnection.Close();
                    }
                    sqlConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// This overload has no try/catch, so SQL errors reach the caller. The wrapper above logs
        /// them.
        /// </summary>
        public int databaseValidationInsertSQL(SqlConnection myConnection, databaseValidation user)
		{
			// The integer fields are placed in the text as quoted literals. The name and the two
			// Param strings go through typed parameters; the name is limited to 255 characters and
			// the Params to 4000.
			string text = "INSERT INTO databaseValidation([databaseId],[databaseLevelId],[type],[databaseName],[dt],[Param1],[Param2],[recordId]) VALUES (";
			text = text + "'" + user.databaseId.ToString() + "',";
			text = text + "'" + user.databaseLevelId.ToString() + "',";
			text = text + "'" + user.type.ToString() + "',";
			text += "@Name,";
			text += "@dt,";
			text += "@Param1,";
			text += "@Param2,";
			text = text + "'" + user.recordId.ToString() + "');";
			SqlCommand sqlCommand = new SqlCommand(text);
			sqlCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 255).Value = user.databaseName;
			// The stored dt is the local time of the insert. The dt value carried by user is not
			// written.
			sqlCommand.Parameters.Add("@dt", SqlDbType.DateTime).Value = DateTime.Now;
			sqlCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
			sqlCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
			sqlCommand.Connection = myConnection;
			sqlCommand.ExecuteNonQuery();
			// The same command object is reused on the same connection right after the insert, so
			// @@Identity reports the key that this insert generated. Convert.ToInt32 turns it into
			// the returned id.
			text = "Select @@Identity";
			sqlCommand.CommandText = text;
			int result = Convert.ToInt32(sqlCommand.ExecuteScalar());
			sqlCommand.Dispose();
			return result;
		}

        /// <summary>
        /// Wraps the connection overload below with a write connection. Errors from either step are
        /// logged and stored in error.
        /// </summary>
        public void databaseValidationUpdateSQL(databaseValidation user)
        {
            SqlConnection sqlConnection = null;
            try
            {
                sqlConnection = new SqlConnection(this.myConnectionString);

                if (sqlConnection != null)
                {
                    sqlConnection.Open();
                    databaseValidationUpdateSQL(sqlConnection, user);
                }
            }
            catch (Exception myError)
            {
                error = myError.Message;
                TVT.AjouteDebug("databaseValidationUpdateSQL: error:" + error);
            }
            finally
            {
                if (sqlConnection != null)
                {
                    if (sqlConnection.State == ConnectionState.Open)
                    {
                        sqlConnection.Close();
                    }
                    sqlConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Changes only type, dt (set to the current time) and Param1 on the row whose compteur
        /// equals user.id. databaseId, databaseLevelId, databaseName, Param2 and recordId are left
        /// as they are. Exceptions propagate to the caller.
        /// </summary>
        public void databaseValidationUpdateSQL(SqlConnection myConnection, databaseValidation user)
		{
			string cmdText = "UPDATE databaseValidation SET " +
				"databaseValidation.[type]='" + user.type.ToString() + "'," +
				"databaseValidation.[dt]=@dt," +
				"databaseValidation.[Param1]=@Param1 WHERE ((databaseValidation.compteur)=" + user.id.ToString() + ");";
			SqlCommand sqlCommand = new SqlCommand(cmdText);
			sqlCommand.Parameters.Add("@dt", SqlDbType.DateTime).Value = DateTime.Now;
			sqlCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
			sqlCommand.Connection = myConnection;
			sqlCommand.ExecuteNonQuery();
			sqlCommand.Dispose();
		}

        /// <summary>
        /// Opens a write connection for the delete below and logs any failure instead of throwing.
        /// </summary>
        public void databaseValidationDeleteSQL(int id, int id1, int mode)
        {
            SqlConnection sqlConnection = null;
            try
            {
                sqlConnection = new SqlConnection(this.myConnectionString);

                if (sqlConnection != null)
                {
                    sqlConnection.Open();
                    databaseValidationDeleteSQL(sqlConnection, id, id1, mode);
                }
            }
            catch (Exception myError)
            {
                error = myError.Message;
                TVT.AjouteDebug("databaseValidationDeleteSQL: error:" + error);
            }
            finally
            {
                if (sqlConnection != null)
                {
                    if (sqlConnection.State == ConnectionState.Open)
                    {
                        sqlConnection.Close();
                    }
                    sqlConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// The mode numbers do not match getDatabaseValidationSQL. Here mode 1 deletes by
        /// databaseId and recordId, mode 2 deletes every row with databaseLevelId equal to id, and
        /// any other mode deletes the single row whose compteur equals id (id1 is ignored).
        /// </summary>
        public void databaseValidationDeleteSQL(SqlConnection myConnection, int id, int id1, int mode)
		{
			try
			{
				SqlCommand sqlCommand;
				if (mode == 1)
				{
					sqlCommand = new SqlCommand("DELETE FROM databaseValidation WHERE ((databaseValidation.databaseId)=" + id.ToString() + " AND (databaseValidation.recordId)=" + id1.ToString() + ");");
				}
				else if (mode == 2)
				{
					sqlCommand = new SqlCommand("DELETE FROM databaseValidation WHERE (databaseValidation.databaseLevelId)=" + id.ToString() + ";");
				}
				else
				{
					sqlCommand = new SqlCommand("DELETE FROM databaseValidation WHERE (((databaseValidation.compteur)=" + id.ToString() + "));");
				}
				sqlCommand.Connection = myConnection;
				sqlCommand.ExecuteNonQuery();
				sqlCommand.Dispose();
			}
			catch (Exception myError)
			{
				this.error = myError.Message;
				this.TVT.AjouteDebug("databaseValidationDeleteSQL: duration of SQL: " + myError.Message);
			}
		}

		/// <summary>
		/// L'on récupère les ressources par l'identité du propriétaire :
		/// salle, type = 1
		/// batiment, type = 2
		/// mode 0 = par le propriétaire
		/// autre mode = par l'identifiant
		/// </summary>
		public List<ressource> getressourcesSQL(int ownerId, int ownerType, int mode)
		{
			List<ressource> list = new List<ressource>();
			SqlConnection sqlConnection = null;
			int tickCount = Environment.TickCount & 2147483647;
			checked
			{
				try
				{
					// Queries use the read connection string. Timing works as in
					// getDatabaseValidationSQL: masked ticks, logged only when traceDuration is
					// set.
					sqlConnection = new SqlConnection(this.myConnectionStringRead);
					if (sqlConnection != null)
					{
						sqlConnection.Open();
						list = this.getressourcesSQL(sqlConnection, ownerId, ownerType, mode);
					}
				}
				catch (Exception myError)
				{
					this.error = myError.Message;
					this.TVT.AjouteDebug("getressourcesSQL: error=" + this.error);
				}
				finally
				{
					if (sqlConnection != null)
					{
						if (sqlConnection.State == ConnectionState.Open)
						{
							sqlConnection.Close();
						}
						sqlConnection.Dispose();
					}
				}
				if (this.TVT.traceDuration)
				{
					int num = (Environment.TickCount & 2147483647) - tickCount;
					this.TVT.AjouteDebug("getressourcesSQL: duration of SQL: " + num.ToString() + "ms");
				}
				return list;
			}
		}

        /// <summary>
        /// Mode 0 filters on both ownerId and ownerType. Any other mode treats ownerId as a
        /// compteur key and ignores ownerType, so it returns at most that one row.
        /// </summary>
        public List<ressource> getressourcesSQL(SqlConnection myConnection, int ownerId, int ownerType, int mode)
        {
            List<ressource> list = new List<ressource>();
            checked
            {
                try
                {
                    string cmdText;
                    if (mode == 0)
                    {
                        cmdText = "SELECT * FROM ressourcesTVT WHERE (ressourcesTVT.ownerId=" + ownerId.ToString() + ") AND (ressourcesTVT.ownerType=" + ownerType.ToString() + ");";
                    }
                    else
                    {
                        cmdText = "SELECT * FROM ressourcesTVT WHERE ((ressourcesTVT.compteur)=" + ownerId.ToString() + ");";
                    }
                    SqlCommand sqlCommand = new SqlCommand();
                    sqlCommand.CommandText = cmdText;
                    sqlCommand.Connection = myConnection;
                    // Columns are read by ordinal: compteur, ownerId, ownerType, Type, Name,
                    // Param1 to Param5, then Flags. NULL columns leave the new ressource's
                    // defaults in place.
                    SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
                    while (sqlDataReader.Read())
                    {
                        ressource ressource = new ressource();
                        if (!sqlDataReader.IsDBNull(0))
                        {
                            ressource.id = sqlDataReader.GetInt32(0);
                        }
                        if (!sqlDataReader.IsDBNull(1))
                        {
                            ressource.ownerId = sqlDataReader.GetInt32(1);
                        }
                        if (!sqlDataReader.IsDBNull(2))
                        {
                            ressource.ownerType = sqlDataReader.GetInt32(2);
                        }
                        if (!sqlDataReader.IsDBNull(3))
                        {
                            ressource.Type = sqlDataReader.GetInt32(3);
                        }
                        if (!sqlDataReader.IsDBNull(4))
                        {
                            ressource.Name = sqlDataReader.GetString(4);
                        }
                        if (!sqlDataReader.IsDBNull(5))
                        {
                            ressource.Param1 = sqlDataReader.GetString(5);
                        }
                        if (!sqlDataReader.IsDBNull(6))
                        {
                            ressource.Param2 = sqlDataReader.GetString(6);
                        }
                        if (!sqlDataReader.IsDBNull(7))
                        {
                            ressource.Param3 = sqlDataReader.GetString(7);
                        }
                        if (!sqlDataReader.IsDBNull(8))
                        {
                            ressource.Param4 = sqlDataReader.GetString(8);
                        }
                        if (!sqlDataReader.IsDBNull(9))
                        {
                            ressource.Param5 = sqlDataReader.GetString(9);
                        }
                        if (!sqlDataReader.IsDBNull(10))
                        {
                            ressource.Flags = sqlDataReader.GetInt32(10);
                        }
                        list.Add(ressource);
                    }
                    sqlDataReader.Close();
                    sqlDataReader.Dispose();
                }
                catch (Exception myError)
                {
                    this.error = myError.Message;
                    this.TVT.AjouteDebug("getressourcesSQL: error=" + this.error);
                }
                return list;
            }
        }

        /// <summary>
        /// The connection overload catches its own SQL errors. This catch therefore deals with
        /// failures to create or open the connection, plus the timing log when traceDuration is on.
        /// </summary>
        public void ressourcesUpdateSQL(ressource user)
        {
            SqlConnection sqlConnection = null;
            checked
            {
                int tickCount = Environment.TickCount & 2147483647;
                try
                {
                    sqlConnection = new SqlConnection(this.myConnectionString);

                    if (sqlConnection != null)
                    {
                        sqlConnection.Open();
                        ressourcesUpdateSQL(sqlConnection, user);
                    }
                }
                catch (Exception myError)
                {
                    error = myError.Message;
                    TVT.AjouteDebug("FloorUpdateSQL: error:" + error);
                }
                finally
                {
                    if (sqlConnection != null)
                    {
                        if (sqlConnection.State == ConnectionState.Open)
                        {
                            sqlConnection.Close();
                        }
                        sqlConnection.Dispose();
                    }
                }
                if (TVT.traceDuration)
                {
                    int num = (Environment.TickCount & 2147483647) - tickCount;
                    TVT.AjouteDebug("ressourcesUpdateSQL: duration of SQL: " + num.ToString() + "ms");
                }
            }
        }

        public void ressourcesInsertSQL(ressource user)
        {
            SqlConnection sqlConnection = null;
            try
            {
                sqlConnection = new SqlConnection(this.myConnectionString);

                if (sqlConnection != null)
                {
                    sqlConnection.Open();
                    // A resource whose Name is exactly "" is not inserted. A null Name is not
                    // equal to "", so it still reaches the insert.
                    if (!(user.Name == ""))
                    {
                        ressourcesInsertSQL(sqlConnection, user);
                    }
                }
            }
            catch (Exception myError)
            {
                error = myError.Message;
                TVT.AjouteDebug("ressourcesInsertSQL: error:" + error);
            }
            finally
            {
                if (sqlConnection != null)
                {
                    if (sqlConnection.State == ConnectionState.Open)
                    {
                        sqlConnection.Close();
                    }
                    sqlConnection.Dispose();
                }
            }
        }

        public int ressourcesInsertSQL(SqlConnection myConnection, ressource user)
		{
			// Flags and Type are stored as quoted literals; Name and Param1 to Param5 are
			// parameters.
			string text = "INSERT INTO ressourcesTVT([ownerId],[ownerType],[Flags],[Type],[Name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
			text = text + "'" + user.ownerId.ToString() + "',";
			text = text + "'" + user.ownerType.ToString() + "',";
			text = text + "'" + user.Flags.ToString() + "',";
			text = text + "'" + user.Type.ToString() + "',";
			text += "@Name,";
			text += "@Param1,";
			text += "@Param2,";
			text += "@Param3,";
			text += "@Param4,";
			text += "@Param5);";
			SqlCommand sqlCommand = new SqlCommand(text);
			sqlCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 255).Value = user.Name;
			sqlCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
			sqlCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
			sqlCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
			sqlCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
			sqlCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
			sqlCommand.Connection = myConnection;
			sqlCommand.ExecuteNonQuery();
			text = "Select @@Identity";
			sqlCommand.CommandText = text;
			int result = Convert.ToInt32(sqlCommand.ExecuteScalar());
			sqlCommand.Dispose();
			return result;
		}

		/// <summary>
		/// Rewrites every column except compteur on the row whose compteur equals user.id. If the
		/// update fails, modifs is set back to true so that a later ressourcesUpdateAllSQL pass
		/// tries it again.
		/// </summary>
		public void ressourcesUpdateSQL(SqlConnection myConnection, ressource user)
		{
			try
			{
				string cmdText = "UPDATE ressourcesTVT SET ressourcesTVT.[Name]=@Name";
				cmdText = cmdText + ",ressourcesTVT.[ownerId]='" + user.ownerId.ToString() + "'";
				cmdText = cmdText + ",ressourcesTVT.[ownerType]='" + user.ownerType.ToString() + "'";
				cmdText = cmdText + ",ressourcesTVT.[Flags]='" + user.Flags.ToString() + "'";
				cmdText = cmdText + ",ressourcesTVT.[Type]='" + user.Type.ToString() + "'";
				cmdText += ",ressourcesTVT.[Param1]=@Param1";
				cmdText += ",ressourcesTVT.[Param2]=@Param2";
				cmdText += ",ressourcesTVT.[Param3]=@Param3";
				cmdText += ",ressourcesTVT.[Param4]=@Param4";
				cmdText += ",ressourcesTVT.[Param5]=@Param5";
				cmdText = cmdText + " WHERE ((ressourcesTVT.compteur)=" + user.id.ToString() + ");";
				// The logged text contains the @ placeholders, not the values of Name or the
				// Params.
				this.TVT.AjouteDebug("ressourcesUpdateSQL:" + cmdText);
				SqlCommand sqlCommand = new SqlCommand(cmdText);
				sqlCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 255).Value = user.Name;
				sqlCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
				sqlCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
				sqlCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
				sqlCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
				sqlCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
				sqlCommand.Connection = myConnection;
				sqlCommand.ExecuteNonQuery();
				sqlCommand.Dispose();
			}
			catch (Exception myError)
			{
				this.error = myError.Message;
				user.modifs = true;
				this.TVT.AjouteDebug("ressourcesUpdateSQL error:" + this.error);
			}
		}

		/// <summary>
		/// Saves a Room's resource list on an open connection. An item with id 0 is treated as not
		/// yet stored: it is given the room's id as owner and ownerType 1, then inserted, and the
		/// new key is written back into item.id. An item with modifs set is updated. Any other item
		/// is skipped.
		/// </summary>
		public bool ressourcesUpdateAllSQL(SqlConnection myConnection, Room site)
		{
			bool result = false;
			try
			{
				if (site.ressources != null && site.ressources.Count > 0)
				{
					checked
					{
						int num = site.ressources.Count - 1;
						for (int i = 0; i <= num; i++)
						{
							ressource item = site.ressources[i];
							if (item.id == 0)
							{
                                item.ownerId = site.id;
								item.ownerType = 1;
								item.id = this.ressourcesInsertSQL(myConnection, item);
								// The result reports inserts only. For example, with items of id
								// 0, id 5 with modifs set, and id 7 unchanged, the first is
								// inserted, the second is updated, the third is skipped, and the
								// method returns true. With only updates it returns false.
								result = true;
							}
							else if (item.modifs)
							{
								// The flag is cleared before the update call. Because the update
								// catches its own errors, it sets the flag again when it fails.
								item.modifs = false;
								this.ressourcesUpdateSQL(myConnection, item);
							}
						}
					}
				}
			}
			catch (Exception myError)
			{
				// An insert failure lands here and ends the loop, so later items in the list are
				// not saved in this pass.
				this.error = myError.Message;
				this.TVT.AjouteDebug("FloorUpdateAllSQL error:" + this.error);
			}
			return result;
		}

		/// <summary>
		/// Does the same for a Batiment. Here new items get ownerType 2, which matches the building
		/// owner type that getressourcesSQL uses.
		/// </summary>
		public bool ressourcesUpdateAllSQL(SqlConnection myConnection, Batiment site)
		{
			bool result = false;
			try
			{
				if (site.ressources != null && site.ressources.Count > 0)
				{
					checked
					{
						int num = site.ressources.Count - 1;
						for (int i = 0; i <= num; i++)
						{
							ressource item = site.ressources[i];
							if (item.id == 0)
							{
                                item.ownerId = site.id;
								item.ownerType = 2;
								item.id = this.ressourcesInsertSQL(myConnection, item);
								result = true;
							}
							else if (item.modifs)
							{
								// The flag is cleared before the update for the same reason noted
								// in the Room overload: a failed update sets it back.
								item.modifs = false;
								this.ressourcesUpdateSQL(myConnection, item);
							}
						}
					}
				}
			}
			catch (Exception myError)
			{
				this.error = myError.Message;
				this.TVT.AjouteDebug("FloorUpdateAllSQL error:" + this.error);
			}
			return result;
		}

        /// <summary>
        /// Deletes one resource on a fresh write connection. The connection overload handles its
        /// own SQL errors.
        /// </summary>
        public void ressourcesDeleteSQL(int id)
        {
            SqlConnection sqlConnection = null;
            try
            {
                sqlConnection = new SqlConnection(this.myConnectionString);

                if (sqlConnection != null)
                {
                    sqlConnection.Open();
                    ressourcesDeleteSQL(sqlConnection, id);
                }
            }
            catch (Exception myError)
            {
                error = myError.Message;
                TVT.AjouteDebug("FloorUpdateSQL: error:" + error);
            }
            finally
            {
                if (sqlConnection != null)
                {
                    if (sqlConnection.State == ConnectionState.Open)
                    {
                        sqlConnection.Close();
                    }
                    sqlConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Removes the single ressourcesTVT row whose compteur equals id.
        /// </summary>
        public void ressourcesDeleteSQL(SqlConnection myConnection, int id)
		{
			try
			{
				SqlCommand sqlCommand = new SqlCommand("DELETE FROM ressourcesTVT WHERE (((ressourcesTVT.compteur)=" + id.ToString() + "));");
				sqlCommand.Connection = myConnection;
				sqlCommand.ExecuteNonQuery();
				sqlCommand.Dispose();
			}
			catch (Exception myError)
			{
				this.error = myError.Message;
				this.TVT.AjouteDebug("ressourcesDeleteSQL: duration of SQL: " + myError.Message);
			}
		}

		/// <summary>
		/// Removes every resource of one owner: id is matched to ownerId and type to ownerType, so
		/// 1 is a room and 2 a building.
		/// </summary>
		public void ressourcesDeleteAllSQL(SqlConnection myConnection, int id, int type)
		{
			try
			{
				SqlCommand sqlCommand = new SqlCommand(string.Concat(new string[]
				{
					"DELETE FROM ressourcesTVT WHERE (((ressourcesTVT.ownerId)=",
					id.ToString(),
					") AND ((ressourcesTVT.ownerType)=",
					type.ToString(),
					"));"
				}));
				sqlCommand.Connection = myConnection;
				sqlCommand.ExecuteNonQuery();
				sqlCommand.Dispose();
			}
			catch (Exception myError)
			{
				this.error = myError.Message;
				this.TVT.AjouteDebug("ressourcesDeleteAllSQL error:" + myError.Message);
			}
		}

		/// <summary>
		/// Runs the log query on a read connection. Unlike the other read wrappers, it does not
		/// time the call.
		/// </summary>
		public List<logs> getlogsSQL(int id, int type, int mode, DateTime dt, DateTime dtEnd, string InList)
		{
			List<logs> list = new List<logs>();
			SqlConnection sqlConnection = null;
			checked
			{
				try
				{
					sqlConnection = new SqlConnection(this.myConnectionStringRead);
					if (sqlConnection != null)
					{
						sqlConnection.Open();
						list = this.getlogsSQL(sqlConnection, id, type, mode, dt, dtEnd, InList);
					}
				}
				catch (Exception myError)
				{
					this.error = myError.Message;
					this.TVT.AjouteDebug("getlogsSQL: error=" + this.error);
				}
				finally
				{
					if (sqlConnection != null)
					{
						if (sqlConnection.State == ConnectionState.Open)
						{
							sqlConnection.Close();
						}
						sqlConnection.Dispose();
					}
				}
				return list;
			}
		}

		/// <summary>
		/// Mode 0 returns a user's logs, newest first. Mode 1 matches id and type. Mode 2 returns
		/// every row with a nonzero idUser. Mode 3 returns the distinct idUser values seen since
		/// dt. Modes 4 and 5 restrict to dt..dtEnd and the users in InList (5 returns distinct
		/// idUser only). Mode 6 uses the InList users alone. Modes 10 to 12 repeat 0 to 2 with an
		/// extra condition of dt or later.
		/// </summary>
		public List<logs> getlogsSQL(SqlConnection myConnection, int id, int type, int mode, DateTime dt, DateTime dtEnd, string InList)
		{
			List<logs> list = new List<logs>();
			checked
			{
				try
				{
					string cmdText = "";
					switch (mode)
					{
						case 0:
							cmdText = "SELECT * FROM logs WHERE logs.idUser=" + id.ToString() + " ORDER BY logs.dt DESC;";
							break;

						case 1:
							cmdText = string.Concat(new string[]
							{
								"SELECT * FROM logs WHERE (((logs.id)=",
								id.ToString(),
								") AND ((logs.type)=",
								type.ToString(),
								"));"
							});
							break;

						case 2:
							cmdText = "SELECT * FROM logs WHERE ((logs.idUser<>0));";
							break;

						case 3:
							cmdText = "SELECT DISTINCT idUser FROM logs WHERE logs.dt>=@maDate;";
							break;

						case 4:
							// sanitizeIdList leaves only integers in the IN clause. If nothing
							// valid remains, the clause becomes IN (), the server rejects it, and
							// the catch returns an empty list.
							cmdText = "SELECT * FROM logs WHERE (logs.dt BETWEEN @maDate AND @maDateEnd) AND (logs.idUser IN (" + sanitizeIdList(InList) + "));";
							break;

						case 5:
							cmdText = "SELECT DISTINCT idUser FROM logs WHERE (logs.dt BETWEEN @maDate AND @maDateEnd) AND (logs.idUser IN (" + sanitizeIdList(InList) + "));";
							break;

						case 6:
							cmdText = "SELECT * FROM logs WHERE logs.idUser IN (" + sanitizeIdList(InList) + ");";
							break;

						case 10:
							cmdText = "SELECT * FROM logs WHERE (((logs.idUser)=" + id.ToString() + ") AND ((logs.dt)>=@maDate));";
							break;

						case 11:
							cmdText = string.Concat(new string[]
							{
								"SELECT * FROM logs WHERE (((logs.id)=",
								id.ToString(),
								")  AND ((logs.dt)>=@maDate) AND ((logs.type)=",
								type.ToString(),
								"));"
							});
							break;

						case 12:
							cmdText = "SELECT * FROM logs WHERE (logs.idUser<>0  AND ((logs.dt)>=@maDate));";
							break;
					}
					// A mode that has no case leaves cmdText empty. ExecuteReader then throws, and
					// the catch returns an empty list.
					SqlCommand sqlCommand = new SqlCommand(cmdText);
					sqlCommand.Connection = myConnection;
					// @maDate is added only for modes whose text contains it, and @maDateEnd only
					// for modes 4 and 5. In the other modes the dt and dtEnd arguments are
					// ignored.
					if (mode == 3 || mode == 10 || mode == 11 || mode == 12 || mode == 4 || mode == 5)
					{
						sqlCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dt;
					}
					if (mode == 4 || mode == 5)
					{
						sqlCommand.Parameters.Add("@maDateEnd", SqlDbType.DateTime).Value = dtEnd;
					}
					SqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
					while (sqlDataReader.Read())
					{
						logs logs = new logs();
						// Modes 3 and 5 select only the idUser column, so each returned logs
						// object carries just idUser; its other fields stay at their defaults.
						if (mode == 3 || mode == 5)
						{
							if (!sqlDataReader.IsDBNull(0))
							{
								logs.idUser = sqlDataReader.GetInt32(0);
							}
						}
						else
						{
							// Full rows are read by ordinal: id, type, idElt, idUser, dt, Param1,
							// Param2.
							if (!sqlDataReader.IsDBNull(0))
							{
								logs.id = sqlDataReader.GetInt32(0);
							}
							if (!sqlDataReader.IsDBNull(1))
							{
								logs.type = sqlDataReader.GetInt32(1);
							}
							if (!sqlDataReader.IsDBNull(2))
							{
								logs.idElt = sqlDataReader.GetInt32(2);
							}
							if (!sqlDataReader.IsDBNull(3))
							{
								logs.idUser = sqlDataReader.GetInt32(3);
							}
							if (!sqlDataReader.IsDBNull(4))
							{
								logs.dt = sqlDataReader.GetDateTime(4);
							}
							if (!sqlDataReader.IsDBNull(5))
							{
								logs.Param1 = sqlDataReader.GetString(5);
							}
							if (!sqlDataReader.IsDBNull(6))
							{
								logs.Param2 = sqlDataReader.GetString(6);
							}
						}
						list.Add(logs);
					}
					sqlDataReader.Close();
					sqlDataReader.Dispose();
				}
				catch (Exception myError)
				{
					this.error = myError.Message;
					this.TVT.AjouteDebug("getlogsSQL: error=" + this.error);
				}
				return list;
			}
		}

        /// <summary>
        /// Inserts a log entry on a write connection. The returned id is dropped, and errors are
        /// logged.
        /// </summary>
        public void logsInsertSQL(logs user)
        {
            SqlConnection sqlConnection = null;
            try
            {
                sqlConnection = new SqlConnection(this.myConnectionString);

                if (sqlConnection != null)
                {
                    sqlConnection.Open();
                    logsInsertSQL(sqlConnection, user);
                }
            }
            catch (Exception myError)
            {
                error = myError.Message;
                TVT.AjouteDebug("logsInsertSQL: error:" + error);
            }
            finally
            {
                if (sqlConnection != null)
                {
                    if (sqlConnection.State == ConnectionState.Open)
                    {
                        sqlConnection.Close();
                    }
                    sqlConnection.Dispose();
                }
            }
        }

        public int logsInsertSQL(SqlConnection myConnection, logs user)
		{
			int result;
			if (user == null)
			{
				result = 0;
			}
			else if (user.idElt == user.idUser)
			{
				result = 0;
			}
			else
			{
				string text = "INSERT INTO logs([type],[idElt],[idUser],[dt],[Param1],[Param2]) VALUES (";
				text = text + "'" + user.type.ToString() + "',";
				text = text + "'" + user.idElt.ToString() + "',";
				text = text + "'" + user.idUser.ToString() + "',";
				text += "@dt,";
				text += "@Param1,";
				text += "@Param2);";
				SqlCommand sqlCommand = new SqlCommand(text);
				// dt is set to the time of the insert; user.dt is not stored.
				sqlCommand.Parameters.Add("@dt", SqlDbType.DateTime).Value = DateTime.Now;
				sqlCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
				sqlCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
				sqlCommand.Connection = myConnection;
				sqlCommand.ExecuteNonQuery();
				text = "Select @@Identity";
				sqlCommand.CommandText = text;
				int num = Convert.ToInt32(sqlCommand.ExecuteScalar());
				sqlCommand.Dispose();
                result = num;
			}
			return result;
		}

		/// <summary>
		/// mode
		/// 0 = idUser
		/// 1 = id et type
		/// 2 = all
		/// </summary>
		public void logsDeleteSQL(int id, int type, int mode)
        {
            SqlConnection sqlConnection = null;
            try
            {
                // Deletes use the write connection string.
                sqlConnection = new SqlConnection(this.myConnectionString);

                if (sqlConnection != null)
                {
                    sqlConnection.Open();
                    logsDeleteSQL(sqlConnection, id, type, mode);
                }
            }
            catch (Exception myError)
            {
                error = myError.Message;
                TVT.AjouteDebug("logsDeleteSQL: error:" + error);
            }
            finally
            {
                if (sqlConnection != null)
                {
                    if (sqlConnection.State == ConnectionState.Open)
                    {
                        sqlConnection.Close();
                    }
                    sqlConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// mode
        /// 0 = idUser
        /// 1 = id et type
        /// 2 = all
        /// </summary>
        public void logsDeleteSQL(SqlConnection myConnection, int id, int type, int mode)
		{
			// Mode 0 deletes a user's logs, mode 1 deletes by id and type, and mode 2 empties the
			// table. Any other mode leaves the text empty, so ExecuteNonQuery throws, the error is
			// logged, and nothing is deleted.
			try
			{
				string cmdText = "";
				switch (mode)
				{
					case 0:
						cmdText = "DELETE FROM logs WHERE (((logs.idUser)=" + id.ToString() + "));";
						break;

					case 1:
						cmdText = string.Concat(new string[]
						{
							"DELETE FROM logs WHERE (((logs.id)=",
							id.ToString(),
							") AND ((logs.type)=",
							type.ToString(),
							"));"
						});
						break;

					case 2:
						cmdText = "DELETE FROM logs;";
						break;
				}
				SqlCommand sqlCommand = new SqlCommand(cmdText);
				sqlCommand.Connection = myConnection;
				sqlCommand.ExecuteNonQuery();
				sqlCommand.Dispose();
			}
			catch (Exception myError)
			{
				this.error = myError.Message;
				this.TVT.AjouteDebug("logsDeleteSQL: duration of SQL: " + myError.Message);
			}
		}

		/// <summary>
		/// Deletes every log row for one idUser on the caller's connection, the same rows as
		/// logsDeleteSQL mode 0.
		/// </summary>
		public void logsDeleteAllSQL(SqlConnection myConnection, int user)
		{
			try
			{
				SqlCommand sqlCommand = new SqlCommand("DELETE FROM logs WHERE ((logs.idUser)=" + user.ToString() + ");");
				sqlCommand.Connection = myConnection;
				sqlCommand.ExecuteNonQuery();
				sqlCommand.Dispose();
			}
			catch (Exception myError)
			{
				this.error = myError.Message;
				this.TVT.AjouteDebug("logsDeleteAllSQL error:" + myError.Message);
			}
		}

		/// <summary>
		/// Opens a write connection and passes it to the logsCleanSQL overload that takes a
		/// connection. Any failure is stored in error and logged.
		/// </summary>
		public void logsCleanSQL()
        {
            SqlConnection sqlConnection = null;
            try
            {
                sqlConnection = new SqlConnection(this.myConnectionString);

                if (sqlConnection != null)
                {
                    sqlConnection.Open();
                    logsCleanSQL(sqlConnection);
                }
            }
            catch (Exception myError)
            {
                error = myError.Message;
                TVT.AjouteDebug("logsCleanSQL: error:" + error);
            }
            finally
            {
                if (sqlConnection != null)
                {
                    if (sqlConnection.State == ConnectionState.Open)
                    {
                        sqlConnection.Close();
                    }
                    sqlConnection.Dispose();
                }
            }
        }
	}
}
