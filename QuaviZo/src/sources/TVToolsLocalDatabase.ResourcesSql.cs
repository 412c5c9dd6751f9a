/*
 * Reads and writes four SQL Server tables through parameterized ADO.NET commands: ressourcesMess,
 * databaseValidation, ressourcesTELREVEX and logs. Many operations come in pairs. The overload
 * without a connection opens a new SqlConnection, using myConnectionStringRead for reads and
 * myConnectionString for writes, calls the overload that takes an open connection, and closes and
 * disposes it in a finally block. Callers that run several statements can pass one open connection
 * to the second overload instead. Where a catch exists it copies the message into the shared error
 * field and passes a labelled text to AjouteDebugSQL, so failures surface there rather than as
 * exceptions. The insert methods that take a connection, databaseValidationUpdateSQL and
 * ressourcesUpdateSQL let exceptions reach their caller. Inserts return the new row's identity,
 * and ressourcesUpdateAllSQL uses that id to tell stored resources from new ones.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.SqlTypes;

namespace QuaviZo.sources {
    // Outil SQL local pour TELREVEXSchudler
    public partial class TVToolsLocalDatabase {
        ///  Ressource MESS
        public int ressourceMessInsertSQL(SqlConnection myConnection, ressourceMess user) {
            // Inserts one ressourcesMess row on a connection the caller has already opened, and
            // returns the identity of the new row. The method never opens or closes that
            // connection. There is no catch, so a failing insert or identity read throws to the
            // caller. The dt column is always stamped with the local DateTime.Now, whatever the
            // object carries.
            int resultat;
            // Name is sized at 255 characters, while Param1 to Param5 use size -1, which SqlClient
            // sends as nvarchar(max).
            string quer = "INSERT INTO ressourcesMess([idRoom],[idBat],[idBElt],[categorie],[Type],[dt],[Name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (@idRoom,@idBat,@idBElt,@categorie,@Type,@dt,@Name,@Param1,@Param2,@Param3,@Param4,@Param5);";
            SqlCommand myCommand = new SqlCommand(quer);
            myCommand.Parameters.Add("@idRoom", System.Data.SqlDbType.Int).Value = user.idRoom;
            myCommand.Parameters.Add("@idBat", System.Data.SqlDbType.Int).Value = user.idBat;
            myCommand.Parameters.Add("@idBElt", System.Data.SqlDbType.Int).Value = user.idBElt;
            myCommand.Parameters.Add("@categorie", System.Data.SqlDbType.Int).Value = user.categorie;
            myCommand.Parameters.Add("@Type", System.Data.SqlDbType.Int).Value = user.Type;
            myCommand.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
            // Each string parameter is added exactly once under its name on either branch. A null
            // value is sent as an empty string, so these columns receive '' rather than NULL, and
            // a later read gets "" back instead of null.
            if (user.Name == null) myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = ""; else myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name;
            if (user.Param1 == null) myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = ""; else myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = user.Param1;
            if (user.Param2 == null) myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1).Value = ""; else myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1).Value = user.Param2;
            if (user.Param3 == null) myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, -1).Value = ""; else myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, -1).Value = user.Param3;
            if (user.Param4 == null) myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, -1).Value = ""; else myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, -1).Value = user.Param4;
            if (user.Param5 == null) myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, -1).Value = ""; else myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, -1).Value = user.Param5;

            // The connection is attached only after all parameters are built. It must already be
            // open, or ExecuteNonQuery throws straight to the caller.
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();

            // Getting last id
            quer = "Select @@Identity";
            // @@Identity gives the last identity value generated in the current session. It
            // therefore has to run on the same connection right after the insert. Reusing
            // myCommand keeps that connection, and only the text is swapped.
            myCommand.CommandText = quer;
            // The identity comes back as a numeric object and Convert.ToInt32 narrows it. For
            // example, a new row numbered 42 makes the method return 42.
            resultat = Convert.ToInt32(myCommand.ExecuteScalar());
            myCommand.Dispose();

            return resultat;
        }
        /* delete */
        public void ressourcesMessDeleteSQL(int id) {
            // Opens a fresh write connection, deletes one ressourcesMess row by compteur through
            // the overload below, and then releases the connection. Errors from the delete itself
            // are already caught inside that overload, so this catch mostly sees failures to open
            // the connection.
            SqlConnection myConnection = null;
            try {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    ressourcesMessDeleteSQL(myConnection, id);
                }
            } catch (Exception e) {
                // error holds only the latest message. Each later failure anywhere in the class
                // overwrites it, so read it right after the call.
                error = e.Message;
                AjouteDebugSQL("ressourcesMessDeleteSQL: error:" + error);
            } finally {
                if (myConnection != null) {
                    // Close runs only if Open succeeded. Dispose runs whenever the connection
                    // object was created, including when Open threw.
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        /* delete public */
        public void ressourcesMessDeleteSQL(SqlConnection myConnection, int id) {
            // Deletes the ressourcesMess row whose compteur equals id. If no row matches, the
            // statement affects nothing and no error is raised. Exceptions are caught and logged,
            // not thrown, so a caller can tell failure from success only through error.
            try {
                string quer = "DELETE FROM ressourcesMess WHERE (((ressourcesMess.compteur)=@id));";
                SqlCommand myCommand = new SqlCommand(quer);
                myCommand.Connection = myConnection;

                myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;

                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            } catch (Exception e) {
                error = e.Message;
                AjouteDebugSQL("ressourcesMessDeleteSQL: duration of SQL: " + e.Message);
            }
        }
        /* delete all */
        public void ressourcesMessDeleteAllSQL(SqlConnection myConnection, int id, int type) {
            // Deletes every ressourcesMess row whose idRoom equals id; for example, id 7 clears
            // all rows with idRoom 7. Like the single delete, it logs failures instead of throwing
            // them.
            try {
                string quer = "DELETE FROM ressourcesMess WHERE ((ressourcesMess.idRoom)=@id);";
                SqlCommand myCommand = new SqlCommand(quer);
                myCommand.Connection = myConnection;

                myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;

                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            } catch (Exception e) {
                error = e.Message;
                AjouteDebugSQL("ressourcesMessDeleteAllSQL error:" + e.Message);
            }
        }

        ///  database validation
        public List<databaseValidation> getDatabaseValidationSQL(int id, int id1, int mode) {

            // Starts with an empty list, so the caller gets an empty list rather than null when
            // opening the read connection fails.
            List<databaseValidation> liste = new List<databaseValidation>();

            SqlConnection myConnection = null;
            try {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null) {
                    myConnection.Open();
                    // The list built by the connection overload replaces the empty one, including
                    // a partial list left by a failure during reading.
                    liste = getDatabaseValidationSQL(myConnection, id, id1, mode);
                }
            } catch (Exception e) {
                error = e.Message;
                AjouteDebugSQL("getDatabaseValidationSQL: error=" + error);
            } finally {
                if (myConnection != null) {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return liste;
        }

        public List<databaseValidation> getDatabaseValidationSQL(SqlConnection myConnection, int id, int id1, int mode) {

            // Selects databaseValidation rows according to mode. Mode 1 matches compteur = id.
            // Mode 2 matches databaseId = id together with recordId = id1. Any other value returns
            // the whole table and ignores both ids. The same numbers mean different filters in
            // databaseValidationDeleteSQL, where mode 1 is the databaseId/recordId pair.
            List<databaseValidation> liste = new List<databaseValidation>();
            try {
                string quer;
                switch (mode) {
                    case 1:
                        quer = "SELECT * FROM databaseValidation WHERE ((databaseValidation.compteur)=@id);";
                        break;
                    case 2:
                        quer = "SELECT * FROM databaseValidation WHERE ((databaseValidation.databaseId)=@id AND (databaseValidation.recordId)=@id1);";
                        break;
                    default:
                        quer = "SELECT * FROM databaseValidation;";
                        break;
                }
                SqlCommand oCommand = new SqlCommand(quer);
                oCommand.Connection = myConnection;
                // Parameters are added only for the placeholders that the chosen text contains, so
                // the default full-table query is sent with none.
                if (mode == 1) {
                    oCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                } else if (mode == 2) {
                    oCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    oCommand.Parameters.Add("@id1", System.Data.SqlDbType.Int).Value = id1;
                }
                SqlDataReader reader = oCommand.ExecuteReader();
                while (reader.Read()) {
                    // SELECT * forces reading by ordinal, so this mapping relies on the table's
                    // column order. Ordinal 0 fills id, which the update and the default delete
                    // match against compteur. Ordinals 1 to 8 follow the column order named in the
                    // insert: databaseId, databaseLevelId, type, databaseName, dt, Param1, Param2,
                    // recordId.
                    databaseValidation record = new databaseValidation();
                    // Each IsDBNull check leaves the field at the value a new databaseValidation
                    // already holds when the column is NULL, instead of letting the typed getter
                    // throw.
                    if (!reader.IsDBNull(0)) record.id = reader.GetInt32(0);
                    if (!reader.IsDBNull(1)) record.databaseId = reader.GetInt32(1);
                    if (!reader.IsDBNull(2)) record.databaseLevelId = reader.GetInt32(2);
                    if (!reader.IsDBNull(3)) record.type = reader.GetInt32(3);
                    if (!reader.IsDBNull(4)) record.databaseName = reader.GetString(4);
                    if (!reader.IsDBNull(5)) record.dt = reader.GetDateTime(5);
                    if (!reader.IsDBNull(6)) record.Param1 = reader.GetString(6);
                    if (!reader.IsDBNull(7)) record.Param2 = reader.GetString(7);
                    if (!reader.IsDBNull(8)) record.recordId = reader.GetInt32(8);
                    liste.Add(record);
                }
                reader.Close();
                reader.Dispose();
                oCommand.Dispose();
            } catch (Exception e) {
                error = e.Message;
                AjouteDebugSQL("getDatabaseValidationSQL: error=" + error);
            }
            return liste;
        }
        /* insert */
        public void databaseValidationInsertSQL(databaseValidation user) {
            // Opens a write connection and inserts one databaseValidation row. The identity
            // returned by the connection overload is discarded here, so a caller that needs the
            // new id must use that overload directly.
            SqlConnection myConnection = null;
            try {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    databaseValidationInsertSQL(myConnection, user);
                }
            } catch (Exception e) {
                error = e.Message;
                AjouteDebugSQL("databaseValidationInsertSQL: error:" + error);
            } finally {
                if (myConnection != null) {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        /* insert public */
        public int databaseValidationInsertSQL(SqlConnection myConnection, databaseValidation user) {
            // Inserts one databaseValidation row and returns its identity through the same
            // @@Identity step used by the other inserts. The @Name placeholder feeds the
            // databaseName column, which, unlike the ressource names, is sent as nvarchar(max). dt
            // is stamped with DateTime.Now, and there is no catch.
            string quer = "INSERT INTO databaseValidation([databaseId],[databaseLevelId],[type],[databaseName],[dt],[Param1],[Param2],[recordId]) VALUES (@databaseId,@databaseLevelId,@type,@Name,@dt,@Param1,@Param2,@recordId);";
            SqlCommand myCommand = new SqlCommand(quer);
            myCommand.Parameters.Add("@databaseId", System.Data.SqlDbType.Int).Value = user.databaseId;
            myCommand.Parameters.Add("@databaseLevelId", System.Data.SqlDbType.Int).Value = user.databaseLevelId;
            myCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = user.type;
            // A null databaseName is stored as an empty string, following the same rule as the
            // Param columns below.
            if (user.databaseName == null) myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, -1).Value = ""; else myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, -1).Value = user.databaseName;
            myCommand.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
            if (user.Param1 == null) myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = ""; else myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = user.Param1;
            if (user.Param2 == null) myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1).Value = ""; else myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1).Value = user.Param2;
            myCommand.Parameters.Add("@recordId", System.Data.SqlDbType.Int).Value = user.recordId;
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();

            // Getting last id
            quer = "Select @@Identity";
            myCommand.CommandText = quer;
            int resultat = Convert.ToInt32(myCommand.ExecuteScalar());
            myCommand.Dispose();

            return resultat;
        }
        /* update */
        public void databaseValidationUpdateSQL(databaseValidation user) {
            // Opens a write connection and applies the update. Because the connection overload has
            // no catch, its exceptions end up in this catch and its log label.
            SqlConnection myConnection = null;
            try {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    databaseValidationUpdateSQL(myConnection, user);
                }
            } catch (Exception e) {
                error = e.Message;
                AjouteDebugSQL("databaseValidationUpdateSQL: error:" + error);
            } finally {
                if (myConnection != null) {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        /* update public */
        public void databaseValidationUpdateSQL(SqlConnection myConnection, databaseValidation user) {
            // Rewrites only type, dt and Param1 of the row whose compteur equals user.id.
            // databaseId, databaseLevelId, databaseName, Param2 and recordId keep their stored
            // values. If user.id matches no row, nothing changes and nothing signals it.
            string quer = "UPDATE databaseValidation SET databaseValidation.[type]=@type,databaseValidation.[dt]=@dt,databaseValidation.[Param1]=@Param1 WHERE ((databaseValidation.compteur)=@compteur);";
            SqlCommand myCommand = new SqlCommand(quer);
            myCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = user.type;
            // dt is set to the time of the update, not to user.dt, so it always records the last
            // write.
            myCommand.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
            if (user.Param1 == null) myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = ""; else myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = user.Param1;
            myCommand.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = user.id;
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }
        /* delete */
        public void databaseValidationDeleteSQL(int id, int id1, int mode) {
            // Opens a write connection and removes rows with the filter that mode selects in the
            // overload below. Delete errors are logged inside that overload, so this catch mainly
            // covers connection failures.
            SqlConnection myConnection = null;
            try {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    databaseValidationDeleteSQL(myConnection, id, id1, mode);
                }
            } catch (Exception e) {
                error = e.Message;
                AjouteDebugSQL("databaseValidationDeleteSQL: error:" + error);
            } finally {
                if (myConnection != null) {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        /* delete public */
        public void databaseValidationDeleteSQL(SqlConnection myConnection, int id, int id1, int mode) {
            // Mode 1 deletes the rows matching databaseId = id and recordId = id1. Mode 2 deletes
            // every row whose databaseLevelId equals id; for example, mode 2 with id 4 empties
            // level 4. Any other mode deletes the single row with compteur = id. These numbers
            // differ from the ones getDatabaseValidationSQL uses.
            try {
                string quer;
                switch (mode) {
                    case 1:
                        quer = "DELETE FROM databaseValidation WHERE ((databaseValidation.databaseId)=@id AND (databaseValidation.recordId)=@id1);";
                        break;
                    case 2:
                        quer = "DELETE FROM databaseValidation WHERE (databaseValidation.databaseLevelId)=@id;";
                        break;
                    default:
                        quer = "DELETE FROM databaseValidation WHERE (((databaseValidation.compteur)=@id));";
                        break;
                }
                SqlCommand myCommand = new SqlCommand(quer);
                myCommand.Connection = myConnection;
                // Only the mode 1 text references @id1. Every other text needs just @id, which the
                // else branch supplies.
                if (mode == 1) {
                    myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    myCommand.Parameters.Add("@id1", System.Data.SqlDbType.Int).Value = id1;
                } else {
                    myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                }

                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            } catch (Exception e) {
                error = e.Message;
                AjouteDebugSQL("databaseValidationDeleteSQL: duration of SQL: " + e.Message);
            }
        }

        ///  Ressource
        public List<ressource> getressourcesSQL(int ownerId, int ownerType, int mode) {

            // Read wrapper for ressourcesTELREVEX. An empty list comes back when the connection
            // cannot be opened.
            List<ressource> liste = new List<ressource>();

            SqlConnection myConnection = null;
            try {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null) {
                    myConnection.Open();
                    liste = getressourcesSQL(myConnection, ownerId, ownerType, mode);
                }
            } catch (Exception e) {
                error = e.Message;
                AjouteDebugSQL("getressourcesSQL: error=" + error);
            } finally {
                if (myConnection != null) {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return liste;
        }

        public List<ressource> getressourcesSQL(SqlConnection myConnection, int ownerId, int ownerType, int mode) {

            // Mode 0 lists every resource of one owner, matching the ownerId and ownerType pair.
            // Any other mode returns at most the single row whose compteur equals ownerId, and
            // ownerType is ignored. For example, mode 0 with (12, 2) lists what
            // ressourcesUpdateAllSQL saved for Batiment 12, while mode 1 with 12 fetches the row
            // with compteur 12.
            List<ressource> liste = new List<ressource>();
            try {
                string quer;
                if (mode == 0) quer = "SELECT * FROM ressourcesTELREVEX WHERE (ressourcesTELREVEX.ownerId=@ownerId) AND (ressourcesTELREVEX.ownerType=@ownerType);";
                else quer = "SELECT * FROM ressourcesTELREVEX WHERE ((ressourcesTELREVEX.compteur)=@ownerId);";
                SqlCommand oCommand = new SqlCommand(quer);
                oCommand.Connection = myConnection;
                if (mode == 0) {
                    oCommand.Parameters.Add("@ownerId", System.Data.SqlDbType.Int).Value = ownerId;
                    oCommand.Parameters.Add("@ownerType", System.Data.SqlDbType.Int).Value = ownerType;
                } else {
                    oCommand.Parameters.Add("@ownerId", System.Data.SqlDbType.Int).Value = ownerId;
                }

                SqlDataReader reader = oCommand.ExecuteReader();
                while (reader.Read()) {
                    ressource record = new ressource();
                    // Columns are read by position: ordinal 0 is the id later matched as compteur,
                    // then ownerId, ownerType, Type, Name, Param1 to Param5, and Flags at ordinal
                    // 10. The insert names its columns, so its different list order does not
                    // affect this mapping.
                    if (!reader.IsDBNull(0)) record.id = reader.GetInt32(0);
                    if (!reader.IsDBNull(1)) record.ownerId = reader.GetInt32(1);
                    if (!reader.IsDBNull(2)) record.ownerType = reader.GetInt32(2);
                    if (!reader.IsDBNull(3)) record.Type = reader.GetInt32(3);
                    if (!reader.IsDBNull(4)) record.Name = reader.GetString(4);
                    if (!reader.IsDBNull(5)) record.Param1 = reader.GetString(5);
                    if (!reader.IsDBNull(6)) record.Param2 = reader.GetString(6);
                    if (!reader.IsDBNull(7)) record.Param3 = reader.GetString(7);
                    if (!reader.IsDBNull(8)) record.Param4 = reader.GetString(8);
                    if (!reader.IsDBNull(9)) record.Param5 = reader.GetString(9);
                    if (!reader.IsDBNull(10)) record.Flags = reader.GetInt32(10);
                    liste.Add(record);
                }
                reader.Close();
                reader.Dispose();
                oCommand.Dispose();
            } catch (Exception e) {
                error = e.Message;
                AjouteDebugSQL("getressourcesSQL: error=" + error);
            }
            return liste;
        }

        /* update */
        public void ressourcesUpdateSQL(ressource user) {
            // Opens a write connection and updates one resource. The connection overload logs its
            // own failure and then rethrows, so a failed update is logged twice: once under its
            // own label and again here under the FloorUpdateSQL label. The exception stops at this
            // catch.
            SqlConnection myConnection = null;
            try {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    ressourcesUpdateSQL(myConnection, user);
                }
            } catch (Exception e) {
                error = e.Message;
                AjouteDebugSQL("FloorUpdateSQL: error:" + error);
            } finally {
                if (myConnection != null) {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        /* insert */
        public void ressourcesInsertSQL(ressource user) {
            // Opens a write connection and inserts one resource unless its Name is empty. The
            // identity is not returned to the caller.
            SqlConnection myConnection = null;
            try {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    // The check runs after Open, so an empty Name still opens a connection, and
                    // returning inside try still runs the finally block that closes it. Only "" is
                    // skipped: a null Name passes this test and is stored as "" by the overload.
                    if (user.Name == "") { return; }
                    ressourcesInsertSQL(myConnection, user);
                }
            } catch (Exception e) {
                error = e.Message;
                AjouteDebugSQL("ressourcesInsertSQL: error:" + error);
            } finally {
                if (myConnection != null) {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        /* insert public */
        public int ressourcesInsertSQL(SqlConnection myConnection, ressource user) {
            // Inserts one ressourcesTELREVEX row using the ownerId and ownerType already set on
            // the object, and returns its identity. There is no catch, so ressourcesUpdateAllSQL's
            // catch or the wrapper's catch receives any failure.
            string quer = "INSERT INTO ressourcesTELREVEX([ownerId],[ownerType],[Flags],[Type],[Name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (@ownerId,@ownerType,@Flags,@Type,@Name,@Param1,@Param2,@Param3,@Param4,@Param5);";
            SqlCommand myCommand = new SqlCommand(quer);
            myCommand.Parameters.Add("@ownerId", System.Data.SqlDbType.Int).Value = user.ownerId;
            myCommand.Parameters.Add("@ownerType", System.Data.SqlDbType.Int).Value = user.ownerType;
            myCommand.Parameters.Add("@Flags", System.Data.SqlDbType.Int).Value = user.Flags;
            myCommand.Parameters.Add("@Type", System.Data.SqlDbType.Int).Value = user.Type;
            if (user.Name == null) myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = ""; else myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name;
            if (user.Param1 == null) myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = ""; else myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = user.Param1;
            if (user.Param2 == null) myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1).Value = ""; else myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1).Value = user.Param2;
            if (user.Param3 == null) myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, -1).Value = ""; else myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, -1).Value = user.Param3;
            if (user.Param4 == null) myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, -1).Value = ""; else myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, -1).Value = user.Param4;
            if (user.Param5 == null) myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, -1).Value = ""; else myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, -1).Value = user.Param5;
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();

            // Getting last id
            quer = "Select @@Identity";
            // The same identity step as the other inserts. The returned value is the compteur that
            // getressourcesSQL, ressourcesUpdateSQL and ressourcesDeleteSQL later use as id.
            myCommand.CommandText = quer;
            int resultat = Convert.ToInt32(myCommand.ExecuteScalar());
            myCommand.Dispose();

            return resultat;
        }
        /* update public */
        public void ressourcesUpdateSQL(SqlConnection myConnection, ressource user) {
            // Overwrites all ten data columns of the row whose compteur equals user.id. Every
            // field of user must therefore hold its intended value, not only the changed ones, and
            // null strings become "". The logged text is the statement with placeholders, not the
            // values.
            try {
                string quer = "UPDATE ressourcesTELREVEX SET ressourcesTELREVEX.[Name]=@Name,ressourcesTELREVEX.[ownerId]=@ownerId,ressourcesTELREVEX.[ownerType]=@ownerType,ressourcesTELREVEX.[Flags]=@Flags,ressourcesTELREVEX.[Type]=@Type,ressourcesTELREVEX.[Param1]=@Param1,ressourcesTELREVEX.[Param2]=@Param2,ressourcesTELREVEX.[Param3]=@Param3,ressourcesTELREVEX.[Param4]=@Param4,ressourcesTELREVEX.[Param5]=@Param5 WHERE ((ressourcesTELREVEX.compteur)=@id);";
                AjouteDebugSQL("ressourcesUpdateSQL:" + quer);
                SqlCommand myCommand = new SqlCommand(quer);
                if (user.Name == null) myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = ""; else myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name;
                myCommand.Parameters.Add("@ownerId", System.Data.SqlDbType.Int).Value = user.ownerId;
                myCommand.Parameters.Add("@ownerType", System.Data.SqlDbType.Int).Value = user.ownerType;
                myCommand.Parameters.Add("@Flags", System.Data.SqlDbType.Int).Value = user.Flags;
                myCommand.Parameters.Add("@Type", System.Data.SqlDbType.Int).Value = user.Type;
                if (user.Param1 == null) myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = ""; else myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = user.Param1;
                if (user.Param2 == null) myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1).Value = ""; else myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1).Value = user.Param2;
                if (user.Param3 == null) myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, -1).Value = ""; else myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, -1).Value = user.Param3;
                if (user.Param4 == null) myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, -1).Value = ""; else myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, -1).Value = user.Param4;
                if (user.Param5 == null) myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, -1).Value = ""; else myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, -1).Value = user.Param5;
                myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = user.id;
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            } catch (Exception e) {
                error = e.Message;
                AjouteDebugSQL("ressourcesUpdateSQL error:" + error);
                // The bare throw rethrows the original exception with its stack trace after
                // logging. The caller decides what happens next, and in ressourcesUpdateAllSQL
                // this ends the loop.
                throw;
            }
        }
        /*update all */
        public bool ressourcesUpdateAllSQL(SqlConnection myConnection, Room site) {
            // Saves every resource of a Room on the caller's open connection. An id of 0 means the
            // record is not stored yet, so it is inserted under the owner pair (site.id, 1) and
            // receives its new identity. A stored record is rewritten only when modifs is set. A
            // null or empty list returns false without touching the database.
            bool ajout = false;
            try {
                if (site.ressources != null && site.ressources.Count > 0) {
                    // An exception from an insert or an update stops the loop, so the failing
                    // record keeps its modifs flag and the records after it are neither inserted
                    // nor updated on this call. The result tells only whether
                    // an insert happened before that point. This path does not apply the
                    // empty-Name check of the connection-less ressourcesInsertSQL.
                    for (int i = 0; i < site.ressources.Count; i++) {
                        ressource record = site.ressources[i];
                        if (record.id == 0) {
                            // ownerType 1 marks a Room owner and the Batiment overload uses 2.
                            // getressourcesSQL mode 0 and ressourcesDeleteAllSQL filter on this
                            // same pair.
                            record.ownerId = site.id;
                            record.ownerType = 1;
                            // Writing the identity back into record.id makes the next call treat
                            // the record as stored. modifs is not touched on this branch, so a
                            // record inserted with modifs set is also updated on the following
                            // call.
                            record.id = (ressourcesInsertSQL(myConnection, record));
                            ajout = true;
                        }
                        else {
                            if (record.modifs) {
                                ressourcesUpdateSQL(myConnection, record);
                                // modifs is cleared only after the update returns, because a
                                // throwing update jumps to the catch and skips this line.
                                record.modifs = false;
                            }
                        }
                    }
                }
            } catch (Exception e) {
                error = e.Message;
                AjouteDebugSQL("FloorUpdateAllSQL error:" + error);
            }
            return ajout;
        }
        /*update all */
        public bool ressourcesUpdateAllSQL(SqlConnection myConnection, Batiment site) {
            // Behaves like the Room overload, with ownerType 2 marking a Batiment owner. It has
            // the same stop-at-first-exception behaviour, the same lack of an empty-Name check,
            // and the same log label.
            bool ajout = false;
            try {
                if (site.ressources != null && site.ressources.Count > 0) {
                    for (int i = 0; i < site.ressources.Count; i++) {
                        ressource record = site.ressources[i];
                        if (record.id == 0) {
                            record.ownerId = site.id;
                            record.ownerType = 2;
                            record.id = (ressourcesInsertSQL(myConnection, record));
                            ajout = true;
                        }
                        else {
                            if (record.modifs) {
                                ressourcesUpdateSQL(myConnection, record);
                                record.modifs = false;
                            }
                        }
                    }
                }
            } catch (Exception e) {
                error = e.Message;
                AjouteDebugSQL("FloorUpdateAllSQL error:" + error);
            }
            return ajout;
        }
        /* delete */
        public void ressourcesDeleteSQL(int id) {
            // Opens a write connection and deletes one resource by compteur. The overload catches
            // its own delete errors, so this catch, logged under the FloorUpdateSQL label, sees
            // only connection failures.
            SqlConnection myConnection = null;
            try {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    ressourcesDeleteSQL(myConnection, id);
                }
            } catch (Exception e) {
                error = e.Message;
                AjouteDebugSQL("FloorUpdateSQL: error:" + error);
            } finally {
                if (myConnection != null) {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        /* delete public */
        public void ressourcesDeleteSQL(SqlConnection myConnection, int id) {
            // Deletes the ressourcesTELREVEX row whose compteur equals id. A missing row is not an
            // error, and exceptions are logged rather than thrown.
            try {
                string quer = "DELETE FROM ressourcesTELREVEX WHERE (((ressourcesTELREVEX.compteur)=@id));";
                SqlCommand myCommand = new SqlCommand(quer);
                myCommand.Connection = myConnection;

                myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;

                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            } catch (Exception e) {
                error = e.Message;
                AjouteDebugSQL("ressourcesDeleteSQL: duration of SQL: " + e.Message);
            }
        }
        /* delete all */
        public void ressourcesDeleteAllSQL(SqlConnection myConnection, int id, int type) {
            // Deletes every resource of one owner pair. For example, id 12 with type 2 removes
            // everything ressourcesUpdateAllSQL saved for Batiment 12, and type 1 would target a
            // Room with that id.
            try {
                string quer = "DELETE FROM ressourcesTELREVEX WHERE (((ressourcesTELREVEX.ownerId)=@id) AND ((ressourcesTELREVEX.ownerType)=@type));";
                SqlCommand myCommand = new SqlCommand(quer);
                myCommand.Connection = myConnection;

                myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                myCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;

                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            } catch (Exception e) {
                error = e.Message;
                AjouteDebugSQL("ressourcesDeleteAllSQL error:" + e.Message);
            }
        }

        ///  log
        public List<logs> getlogsSQL(int id, int type, int mode, DateTime dt, DateTime dtEnd, string InList) {

            // Read wrapper for logs. It passes every argument through unchanged, and the mode
            // decides which of them the query uses.
            List<logs> liste = new List<logs>();

            SqlConnection myConnection = null;
            try {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null) {
                    myConnection.Open();
                    liste = getlogsSQL(myConnection, id, type, mode, dt, dtEnd, InList);
                }
            } catch (Exception e) {
                error = e.Message;
                AjouteDebugSQL("getlogsSQL: error=" + error);
            } finally {
                if (myConnection != null) {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return liste;
        }

        public List<logs> getlogsSQL(SqlConnection myConnection, int id, int type, int mode, DateTime dt, DateTime dtEnd, string InList) {
            // Builds one of ten queries from mode: 0, 1, 2, 3, 4, 5, 6, 10, 11 or 12. Any other
            // mode leaves quer empty, so executing the command fails, the catch logs it, and an
            // empty list is returned.
            List<logs> liste = new List<logs>();
            try {
                string quer = "";
                switch (mode) {
                    case 0:
                        // Mode 0 returns every log of one user. It is the only mode with an ORDER
                        // BY, so the newest rows come first.
                        quer = "SELECT * FROM logs WHERE logs.idUser=@id ORDER BY logs.dt DESC;";
                        break;
                    case 1:
                        // Modes 1 and 11 match logs.idElt together with the type column, and modes
                        // 10 and 11 keep only rows at or after dt.
                        quer = "SELECT * FROM logs WHERE (((logs.idElt)=@id) AND ((logs.type)=@type));";
                        break;
                    case 2:
                        // Mode 2 returns all logs tied to a user, since idUser 0 rows are left
                        // out. Mode 12 applies the same filter from dt onward.
                        quer = "SELECT * FROM logs WHERE (logs.idUser<>0);";
                        break;
                    case 3:
                        // Modes 3 and 5 return only the distinct idUser values, one column per
                        // row, not full log rows.
                        quer = "SELECT DISTINCT idUser FROM logs WHERE logs.dt>=@maDate;";
                        break;
                    case 4:
                        // BETWEEN includes both dt and dtEnd. InList is a comma-separated string
                        // of user ids that STRING_SPLIT breaks up on the server and CAST turns
                        // into integers. For example, "3,7,12" keeps users 3, 7 and 12, and an
                        // entry that is not a number makes the whole query fail.
                        quer = "SELECT * FROM logs WHERE (logs.dt BETWEEN @maDate AND @maDateEnd) AND (logs.idUser IN (SELECT CAST(value AS INT) FROM STRING_SPLIT(@InList, ',')));";
                        break;
                    case 5:
                        quer = "SELECT DISTINCT idUser FROM logs WHERE (logs.dt BETWEEN @maDate AND @maDateEnd) AND (logs.idUser IN (SELECT CAST(value AS INT) FROM STRING_SPLIT(@InList, ',')));";
                        break;
                    case 6:
                        // Mode 6 applies the same user list with no date limit.
                        quer = "SELECT * FROM logs WHERE logs.idUser IN (SELECT CAST(value AS INT) FROM STRING_SPLIT(@InList, ','));";
                        break;

                    case 10:
                        quer = "SELECT * FROM logs WHERE (((logs.idUser)=@id) AND ((logs.dt)>=@maDate));";
                        break;
                    case 11:
                        quer = "SELECT * FROM logs WHERE (((logs.idElt)=@id)  AND ((logs.dt)>=@maDate) AND ((logs.type)=@type));";
                        break;
                    case 12:
                        quer = "SELECT * FROM logs WHERE (logs.idUser<>0  AND ((logs.dt)>=@maDate));";
                        break;
                }
                SqlCommand oCommand = new SqlCommand(quer);
                oCommand.Connection = myConnection;
                // Each condition lists exactly the modes whose text uses that placeholder. A new
                // mode needs both a case above and matching entries in these checks, or the
                // command lacks a parameter its text declares.
                if (mode == 0 || mode == 1 || mode == 10 || mode == 11) {
                    oCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                }
                if (mode == 1 || mode == 11) {
                    oCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;
                }
                if (mode == 3 || mode == 10 || mode == 11 || mode == 12 || mode == 4 || mode == 5) {
                    oCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = dt;
                }
                if (mode == 4 || mode == 5) {
                    oCommand.Parameters.Add("@maDateEnd", System.Data.SqlDbType.DateTime).Value = dtEnd;
                }
                if (mode == 4 || mode == 5 || mode == 6) {
                    // A null InList is sent as an empty string rather than as a NULL parameter.
                    oCommand.Parameters.Add("@InList", System.Data.SqlDbType.NVarChar, -1).Value = InList ?? "";
                }

                SqlDataReader reader = oCommand.ExecuteReader();
                while (reader.Read()) {
                    logs record = new logs();
                    // The distinct-id queries of modes 3 and 5 return a single column, so only
                    // idUser is filled. Each record's other fields keep their defaults.
                    if (mode == 3 || mode == 5) {
                        if (!reader.IsDBNull(0)) record.idUser = reader.GetInt32(0);
                    } else {
                        // Full rows are read by position: id, type, idElt, idUser, dt, Param1,
                        // Param2. A NULL column leaves the matching field at its default.
                        if (!reader.IsDBNull(0)) record.id = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) record.type = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) record.idElt = reader.GetInt32(2);
                        if (!reader.IsDBNull(3)) record.idUser = reader.GetInt32(3);
                        if (!reader.IsDBNull(4)) record.dt = reader.GetDateTime(4);
                        if (!reader.IsDBNull(5)) record.Param1 = reader.GetString(5);
                        if (!reader.IsDBNull(6)) record.Param2 = reader.GetString(6);
                    }
                    liste.Add(record);
                }
                reader.Close();
                reader.Dispose();
                oCommand.Dispose();
            } catch (Exception e) {
                error = e.Message;
                AjouteDebugSQL("getlogsSQL: error=" + error);
            }
            return liste;
        }
        /* insert */
        public void logsInsertSQL(logs user) {
            // Opens a write connection, passes the log entry to the overload that takes a
            // connection, and closes it in the finally block. Failures are logged under the
            // logsInsertSQL label and not thrown.
            SqlConnection myConnection = null;
            try {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    logsInsertSQL(myConnection, user);
                }
            } catch (Exception e) {
                error = e.Message;
                AjouteDebugSQL("logsInsertSQL: error:" + error);
            } finally {
                if (myConnection != null) {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
    }
}
