/*
 * Stores CCFUniteNotable records in four SQL Server tables. CCFUniteNotables only receives inserts
 * here. CCFUniteNotables2 and CCFUniteNotables3 are inserted, read, updated and deleted, and
 * CCFUniteNotables4 is read, updated and deleted. Each method opens its own connection, runs its
 * command (an insert is followed by an identity read), and closes and disposes the connection in
 * finally, so calls share no connection state. Reads use myConnectionStringRead and writes use
 * myConnectionString. No exception reaches the caller: the message goes into the shared error
 * field and AjouteDebugSQL, so callers must check error or the returned data. The add methods
 * write the generated key back into compteur, which the update and single-row select and delete
 * methods then use.
 */
namespace QuaviZo.sources {
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Net.NetworkInformation;

    public partial class TVToolsLocalDatabase {

        //========================CCFUniteNotables============================================
        public void CCFUniteNotableAddSQL(CCFUniteNotable user) {
            // Inserts one row into CCFUniteNotables and stores the server-generated identity in
            // user.compteur. The finally block below closes and disposes the connection on every
            // path, including the early return for an empty name.
            SqlConnection cnn = null;
            try {
                cnn = new SqlConnection(myConnectionString);
                if (cnn != null) {
                    cnn.Open();
                    // An empty Name ends the call before any SQL runs, so nothing is inserted and
                    // user.compteur keeps its previous value. The check comes after Open, so a
                    // connection failure is still reported first.
                    if (user.Name == "") return;
                    // The column order here is Name, Color, styleText, dt, unite, Objet, and the
                    // values appended below must follow exactly that order.
                    var sql = "INSERT INTO CCFUniteNotables([Name],[Color],[styleText],[dt],[unite],[Objet]) VALUES (";
                    sql += "@name,";
                    // Color and styleText are written into the SQL as the quoted text of their
                    // integers and the server converts them to the column type. For example, Color
                    // 255 becomes '255'. The other four fields are sent as typed parameters.
                    sql += ("'" + user.Color.ToString() + "',");
                    sql += ("'" + user.styleText.ToString() + "',");
                    sql += "@dt,";
                    sql += "@unite,";
                    sql += "@Objet);";

                    SqlCommand cmd = new SqlCommand(sql);
                    // The parameter sizes limit the text to 255 characters for Name, 512 for unite
                    // and 4000 for Objet. The SQL says @name, and SQL Server matches parameter
                    // names without regard to case.
                    cmd.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name;
                    cmd.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = user.dt;
                    cmd.Parameters.Add("@unite", System.Data.SqlDbType.NVarChar, 512).Value = user.unite;
                    cmd.Parameters.Add("@Objet", System.Data.SqlDbType.NVarChar, 4000).Value = user.Objet;


                    cmd.Connection = cnn;
                    cmd.ExecuteNonQuery();
                    // read the last id inserted
                    sql = "Select @@Identity";
                    // The same command is reused on the same open connection because @@Identity
                    // returns the last identity generated on this connection, which another
                    // connection would not see. The parameters stay attached, and the SELECT
                    // ignores them.
                    cmd.CommandText = sql;
                    // Converts the scalar result to the int key. A returned 42 becomes compteur
                    // 42, which later update and delete calls put in their WHERE clause.
                    user.compteur = Convert.ToInt32(cmd.ExecuteScalar());


                    cmd.Dispose();
                }
            } catch (Exception err) {
                // The failure is swallowed at this point. A failed insert leaves compteur
                // unchanged, and the caller learns of it only through the error field or the debug
                // log.
                error = err.Message;
                AjouteDebugSQL(" CCFUniteNotableAddSQL: error:" + error);
            } finally {
                if (cnn != null) {
                    // Close runs only if Open succeeded, while Dispose runs whenever the
                    // connection object was created.
                    if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                    cnn.Dispose();
                }
            }
        }


        /// <summary>
        /// Reads rows of CCFUniteNotables2 into new CCFUniteNotable objects. With id 0 it returns
        /// all rows, newest dt first, optionally limited to the last nbreJours days. Any other id
        /// returns only the rows whose compteur equals it. It uses the read connection string.
        /// </summary>
        public List<CCFUniteNotable> getCCFUniteNotables2SQL(int id, int nbreJours = 0) {
            SqlConnection cnn = null;
            // The list is created before the try so it can be returned even after a failure. In
            // that case it holds only the rows read before the exception, possibly none.
            var users = new List<CCFUniteNotable>();
            try {
                cnn = new SqlConnection(myConnectionStringRead);
                if (cnn != null) {
                    cnn.Open();
                    SqlCommand cmd;
                    if (id == 0) {
                        // nbreJours 0, the default, means no date filter at all.
                        if (nbreJours == 0) {
                            cmd = new SqlCommand("SELECT * FROM CCFUniteNotables2 ORDER BY CCFUniteNotables2.dt DESC;");
                            cmd.Connection = cnn;
                        } else {
                            var maDate = DateTime.Now;
                            // Cuts the current local time back to midnight so the cutoff covers
                            // whole days. Called at 15:30 with nbreJours 7, maDate becomes
                            // midnight seven days earlier, and every row dated from that midnight
                            // onward is returned. A negative nbreJours moves the cutoff into the
                            // future.
                            maDate = new DateTime(maDate.Year, maDate.Month, maDate.Day);
                            maDate = maDate.AddDays(-nbreJours);
                            cmd = new SqlCommand("SELECT * FROM CCFUniteNotables2"
                             + "  WHERE (CCFUniteNotables2.dt>=@maDate)"
                             + "  ORDER BY CCFUniteNotables2.dt DESC;");
                            cmd.Connection = cnn;
                            cmd.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = maDate;
                        }
                    } else {
                        // When id is non-zero, the integer is formatted into the SQL text as
                        // digits rather than passed as a parameter. The date filter is the only
                        // parameter in this method.
                        cmd = new SqlCommand("SELECT * FROM CCFUniteNotables2 WHERE (((CCFUniteNotables2.compteur)=" + id.ToString()
                        + "));");
                        cmd.Connection = cnn;
                    }
                    var dr = cmd.ExecuteReader();

                    // Columns are read by position from SELECT *, so this mapping relies on the
                    // table order 0 compteur, 1 Name, 2 dt, 3 unite, 4 Objet, 5 Color, 6
                    // styleText. If the table columns are reordered, fields get the wrong values
                    // or the typed getters throw. A NULL column leaves that field at its
                    // CCFUniteNotable default.
                    while (dr.Read()) {
                        var user = new CCFUniteNotable();
                        if (!dr.IsDBNull(0)) user.compteur = dr.GetInt32(0);
                        if (!dr.IsDBNull(1)) user.Name = dr.GetString(1);
                        if (!dr.IsDBNull(2)) user.dt = dr.GetDateTime(2);
                        if (!dr.IsDBNull(3)) user.unite = dr.GetString(3);
                        if (!dr.IsDBNull(4)) user.Objet = dr.GetString(4);
                        if (!dr.IsDBNull(5)) user.Color = dr.GetInt32(5);
                        if (!dr.IsDBNull(6)) user.styleText = dr.GetInt32(6);
                        users.Add(user);
                    }
                    // The reader is closed before the finally block closes its connection.
                    dr.Close();
                    dr.Dispose();
                }
            } catch (Exception err) {
                error = err.Message;
                AjouteDebugSQL("getCCFUniteNotables2SQL: error=" + error);
            } finally {
                if (cnn != null) {
                    if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                    cnn.Dispose();
                }
            }
            return (users);
        }


        /// <summary>
        /// Overwrites Name, dt, unite, Objet, Color and styleText of the CCFUniteNotables2 row
        /// whose compteur equals user.compteur. The object should therefore come from an add or a
        /// read. If no row has that key, the statement changes nothing and raises no error.
        /// </summary>
        public void CCFUniteNotable2UpdateSQL(CCFUniteNotable user) {
            SqlConnection cnn = null;
            try {
                cnn = new SqlConnection(myConnectionString);
                if (cnn != null) {
                    cnn.Open();
                    var sql = "UPDATE CCFUniteNotables2 SET CCFUniteNotables2.[Name]=@Name";
                    sql += ",CCFUniteNotables2.[dt]=@dt";
                    sql += ",CCFUniteNotables2.[unite]=@unite";
                    sql += ",CCFUniteNotables2.[Objet]=@objet";
                    // Color and styleText are embedded as quoted integer text, as in the insert,
                    // for example styleText 2 becomes '2'.
                    sql += (",CCFUniteNotables2.[Color]='" + user.Color.ToString() + "'");
                    sql += (",CCFUniteNotables2.[styleText]='" + user.styleText.ToString() + "'");


                    // The key is written in as digits, so compteur 42 gives WHERE
                    // ((CCFUniteNotables2.compteur)=42);
                    sql += " WHERE ((CCFUniteNotables2.compteur)=" + user.compteur.ToString() + ");";

                    // Logs the SQL text before it runs. The log shows the literal Color, styleText
                    // and key values, but only placeholders for the four parameters.
                    AjouteDebugSQL("FloorsUpdateSQL:" + sql);
                    var cmd = new SqlCommand(sql);
                    // The SQL says @objet, which matches the @Objet parameter added below because
                    // the names are compared without regard to case.
                    cmd.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name;
                    cmd.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = user.dt;
                    cmd.Parameters.Add("@unite", System.Data.SqlDbType.NVarChar, 512).Value = user.unite;
                    cmd.Parameters.Add("@Objet", System.Data.SqlDbType.NVarChar, 4000).Value = user.Objet;

                    cmd.Connection = cnn;
                    cmd.ExecuteNonQuery();

                    cmd.Dispose();
                }
            } catch (Exception err) {
                error = err.Message;
                AjouteDebugSQL("CCFUniteNotable2UpdateSQL: error:" + error);
            } finally {
                if (cnn != null) {
                    if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                    cnn.Dispose();
                }
            }
        }


        /// <summary>
        /// Removes every row of CCFUniteNotables2 with no filter. DELETE keeps the identity seed,
        /// so later inserts continue numbering after the highest key already issued.
        /// </summary>
        public void CCFUniteNotable2DeleteAllSQL() {
            SqlConnection cnn = null;
            try {
                cnn = new SqlConnection(myConnectionString);
                if (cnn != null) {
                    cnn.Open();
                    var sql = "DELETE FROM CCFUniteNotables2;";

                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Connection = cnn;
                    cmd.ExecuteNonQuery();

                    cmd.Dispose();
                }
            } catch (Exception err) {
                error = err.Message;
                AjouteDebugSQL(" CCFUniteNotable2DeleteAllSQL: error:" + error);
            } finally {
                if (cnn != null) {
                    if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                    cnn.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes the CCFUniteNotables2 rows whose compteur equals id. An id that matches nothing
        /// deletes nothing and reports no error.
        /// </summary>
        public void CCFUniteNotable2DeleteSQL(int id) {
            SqlConnection cnn = null;
            try {
                cnn = new SqlConnection(myConnectionString);
                if (cnn != null) {
                    cnn.Open();
                    var sql = "DELETE FROM CCFUniteNotables2 WHERE (((CCFUniteNotables2.compteur)=" + id.ToString() + "));";
                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Connection = cnn;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            } catch (Exception err) {
                error = err.Message;
                AjouteDebugSQL(" CCFUniteNotable2DeleteSQ: error:" + error);
            } finally {
                if (cnn != null) {
                    if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                    cnn.Dispose();
                }
            }
        }

        /// <summary>
        /// Does the same work as the CCFUniteNotables insert but targets CCFUniteNotables2. The
        /// compteur it sets is the key used by getCCFUniteNotables2SQL, CCFUniteNotable2UpdateSQL
        /// and CCFUniteNotable2DeleteSQL.
        /// </summary>
        public void CCFUniteNotable2AddSQL(CCFUniteNotable user) {
            SqlConnection cnn = null;
            try {
                cnn = new SqlConnection(myConnectionString);
                if (cnn != null) {
                    cnn.Open();
                    // An empty Name returns without inserting, and the finally block still closes
                    // the already opened connection.
                    if (user.Name == "") return;

                    var sql = "INSERT INTO CCFUniteNotables2([Name],[Color],[styleText],[dt],[unite],[Objet]) VALUES (";
                    sql += "@name,";
                    sql += ("'" + user.Color.ToString() + "',");
                    sql += ("'" + user.styleText.ToString() + "',");
                    sql += "@dt,";
                    sql += "@unite,";
                    sql += "@Objet);";

                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name;
                    cmd.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = user.dt;
                    cmd.Parameters.Add("@unite", System.Data.SqlDbType.NVarChar, 512).Value = user.unite;
                    cmd.Parameters.Add("@Objet", System.Data.SqlDbType.NVarChar, 4000).Value = user.Objet;

                    cmd.Connection = cnn;
                    cmd.ExecuteNonQuery();
                    // read the last id inserted
                    sql = "Select @@Identity";
                    // The identity query must run on this same connection to see the row just
                    // inserted.
                    cmd.CommandText = sql;
                    user.compteur = Convert.ToInt32(cmd.ExecuteScalar());


                    cmd.Dispose();
                }
            } catch (Exception err) {
                error = err.Message;
                AjouteDebugSQL(" CCFUniteNotable2AddSQL: error:" + error);
            } finally {
                if (cnn != null) {
                    if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                    cnn.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads CCFUniteNotables3. With id 0 it returns all rows sorted by myorder ascending
        /// instead of by date, and there is no day filter. Any other id returns the rows whose
        /// compteur equals it. Like the other readers, it returns a partial or empty list after a
        /// failure.
        /// </summary>
        public List<CCFUniteNotable> getCCFUniteNotables3SQL(int id) {
            SqlConnection cnn = null;
            var users = new List<CCFUniteNotable>();
            try {
                cnn = new SqlConnection(myConnectionStringRead);
                if (cnn != null) {
                    cnn.Open();
                    var sql = "";
                    if (id == 0) {
                        sql = "SELECT * FROM CCFUniteNotables3 ORDER BY CCFUniteNotables3.myorder;";
                    } else {
                        sql = "SELECT * FROM CCFUniteNotables3 WHERE (((CCFUniteNotables3.compteur)=" + id.ToString()
                        + "));";
                    }
                    // The command has no parameters because the only variable part, id, is already
                    // formatted into the text.
                    var cmd = new SqlCommand(sql);
                    cmd.Connection = cnn;
                    var dr = cmd.ExecuteReader();

                    while (dr.Read()) {
                        var user = new CCFUniteNotable();
                        // Mapping is by column position again: 0 to 6 as in CCFUniteNotables2,
                        // plus position 7 for myorder, which feeds the order field.
                        if (!dr.IsDBNull(0)) user.compteur = dr.GetInt32(0);
                        if (!dr.IsDBNull(1)) user.Name = dr.GetString(1);
                        if (!dr.IsDBNull(2)) user.dt = dr.GetDateTime(2);
                        if (!dr.IsDBNull(3)) user.unite = dr.GetString(3);
                        if (!dr.IsDBNull(4)) user.Objet = dr.GetString(4);
                        if (!dr.IsDBNull(5)) user.Color = dr.GetInt32(5);
                        if (!dr.IsDBNull(6)) user.styleText = dr.GetInt32(6);
                        if (!dr.IsDBNull(7)) user.order = dr.GetInt32(7);

                        users.Add(user);
                    }
                    dr.Close();
                    dr.Dispose();
                }
            } catch (Exception err) {
                error = err.Message;
                AjouteDebugSQL("getCCFUniteNotables3SQL: error=" + error);
            } finally {
                if (cnn != null) {
                    if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                    cnn.Dispose();
                }
            }
            return (users);
        }

        /// <summary>
        /// Overwrites the editable columns of the CCFUniteNotables3 row keyed by user.compteur,
        /// including myorder. Callers that reorder items must pass every changed object here for
        /// the new sequence to persist.
        /// </summary>
        public void CCFUniteNotable3UpdateSQL(CCFUniteNotable user) {
            SqlConnection cnn = null;
            try {
                cnn = new SqlConnection(myConnectionString);
                if (cnn != null) {
                    cnn.Open();
                    var sql = "UPDATE CCFUniteNotables3 SET CCFUniteNotables3.[Name]=@Name";
                    sql += ",CCFUniteNotables3.[dt]=@dt";
                    sql += ",CCFUniteNotables3.[unite]=@unite";
                    sql += ",CCFUniteNotables3.[Objet]=@objet";
                    sql += (",CCFUniteNotables3.[Color]='" + user.Color.ToString() + "'");
                    sql += (",CCFUniteNotables3.[styleText]='" + user.styleText.ToString() + "'");
                    // order is written as quoted text. For example, order 3 becomes '3', so
                    // getCCFUniteNotables3SQL with id 0 lists this row after rows with myorder 1
                    // and 2.
                    sql += (",CCFUniteNotables3.[myorder]='" + user.order.ToString() + "'");

                    // No matching compteur means zero rows change and no error is raised.
                    sql += " WHERE ((CCFUniteNotables3.compteur)=" + user.compteur.ToString() + ");";

                    // Logs the statement text with its literal values before it runs, just as the
                    // CCFUniteNotables2 update does.
                    AjouteDebugSQL("FloorsUpdateSQL:" + sql);
                    var cmd = new SqlCommand(sql);
                    cmd.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name;
                    cmd.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = user.dt;
                    cmd.Parameters.Add("@unite", System.Data.SqlDbType.NVarChar, 512).Value = user.unite;
                    cmd.Parameters.Add("@Objet", System.Data.SqlDbType.NVarChar, 4000).Value = user.Objet;

                    cmd.Connection = cnn;
                    cmd.ExecuteNonQuery();

                    cmd.Dispose();
                }
            } catch (Exception err) {
                error = err.Message;
                AjouteDebugSQL("CCFUniteNotableUpdate3SQL: error:" + error);
            } finally {
                if (cnn != null) {
                    if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                    cnn.Dispose();
                }
            }
        }


        /// <summary>
        /// Empties CCFUniteNotables3 entirely. Existing objects keep their old compteur values, and
        /// later updates or deletes with those keys affect nothing.
        /// </summary>
        public void CCFUniteNotable3DeleteAllSQL() {
            SqlConnection cnn = null;
            try {
                cnn = new SqlConnection(myConnectionString);
                if (cnn != null) {
                    cnn.Open();
                    var sql = "DELETE FROM CCFUniteNotables3;";

                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Connection = cnn;
                    cmd.ExecuteNonQuery();

                    cmd.Dispose();
                }
            } catch (Exception err) {
                error = err.Message;
                AjouteDebugSQL(" CCFUniteNotable3DeleteAllSQL: error:" + error);
            } finally {
                if (cnn != null) {
                    if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                    cnn.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes the CCFUniteNotables3 rows whose compteur equals id, with the integer formatted
        /// into the SQL text.
        /// </summary>
        public void CCFUniteNotable3DeleteSQL(int id) {
            SqlConnection cnn = null;
            try {
                cnn = new SqlConnection(myConnectionString);
                if (cnn != null) {
                    cnn.Open();
                    var sql = "DELETE FROM CCFUniteNotables3 WHERE (((CCFUniteNotables3.compteur)=" + id.ToString() + "));";
                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Connection = cnn;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            } catch (Exception err) {
                error = err.Message;
                AjouteDebugSQL(" CCFUniteNotable3DeleteSQ: error:" + error);
            } finally {
                if (cnn != null) {
                    if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                    cnn.Dispose();
                }
            }
        }

        public void CCFUniteNotable3AddSQL(CCFUniteNotable user) {
            SqlConnection cnn = null;
            try {
                cnn = new SqlConnection(myConnectionString);
                if (cnn != null) {
                    cnn.Open();
                    // An empty Name skips the insert, and compteur keeps its prior value.
                    if (user.Name == "") return;
                    // This table has an extra myorder column, placed fourth in the column list, so
                    // the values appended below follow the same sequence.
                    var sql = "INSERT INTO CCFUniteNotables3([Name],[Color],[styleText],[myorder],[dt],[unite],[Objet]) VALUES (";
                    sql += "@name,";
                    sql += ("'" + user.Color.ToString() + "',");
                    sql += ("'" + user.styleText.ToString() + "',");
                    // order is stored as quoted integer text, for example 0 becomes '0', and it
                    // decides this row's position in the id 0 read.
                    sql += ("'" + user.order.ToString() + "',");
                    sql += "@dt,";
                    sql += "@unite,";
                    sql += "@Objet);";

                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name;
                    cmd.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = user.dt;
                    cmd.Parameters.Add("@unite", System.Data.SqlDbType.NVarChar, 512).Value = user.unite;
                    cmd.Parameters.Add("@Objet", System.Data.SqlDbType.NVarChar, 4000).Value = user.Objet;


                    cmd.Connection = cnn;
                    cmd.ExecuteNonQuery();
                    // read the last id inserted
                    sql = "Select @@Identity";
                    cmd.CommandText = sql;
                    // The identity is read on the same connection right after the insert and
                    // converted to int.
                    user.compteur = Convert.ToInt32(cmd.ExecuteScalar());


                    cmd.Dispose();
                }
            } catch (Exception err) {
                error = err.Message;
                AjouteDebugSQL(" CCFUniteNotable3AddSQL: error:" + error);
            } finally {
                if (cnn != null) {
                    if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                    cnn.Dispose();
                }
            }
        }


        /// <summary>
        /// Reads CCFUniteNotables4 the same way as getCCFUniteNotables3SQL. With id 0 it returns
        /// all rows ordered by myorder, and any other id selects by compteur.
        /// </summary>
        public List<CCFUniteNotable> getCCFUniteNotables4SQL(int id) {
            SqlConnection cnn = null;
            var users = new List<CCFUniteNotable>();
            try {
                cnn = new SqlConnection(myConnectionStringRead);
                if (cnn != null) {
                    cnn.Open();
                    var sql = "";
                    if (id == 0) {
                        sql = "SELECT * FROM CCFUniteNotables4 ORDER BY CCFUniteNotables4.myorder;";
                    } else {
                        sql = "SELECT * FROM CCFUniteNotables4 WHERE (((CCFUniteNotables4.compteur)=" + id.ToString()
                        + "));";
                    }
                    var cmd = new SqlCommand(sql);
                    cmd.Connection = cnn;
                    var dr = cmd.ExecuteReader();

                    while (dr.Read()) {
                        var user = new CCFUniteNotable();
                        // Positions 0 to 7 map to compteur, Name, dt, unite, Objet, Color,
                        // styleText and order. A NULL leaves that field at its default.
                        if (!dr.IsDBNull(0)) user.compteur = dr.GetInt32(0);
                        if (!dr.IsDBNull(1)) user.Name = dr.GetString(1);
                        if (!dr.IsDBNull(2)) user.dt = dr.GetDateTime(2);
                        if (!dr.IsDBNull(3)) user.unite = dr.GetString(3);
                        if (!dr.IsDBNull(4)) user.Objet = dr.GetString(4);
                        if (!dr.IsDBNull(5)) user.Color = dr.GetInt32(5);
                        if (!dr.IsDBNull(6)) user.styleText = dr.GetInt32(6);
                        if (!dr.IsDBNull(7)) user.order = dr.GetInt32(7);
                        users.Add(user);
                    }
                    // The reader is closed here, and the connection is closed in finally.
                    dr.Close();
                    dr.Dispose();
                }
            } catch (Exception err) {
                error = err.Message;
                AjouteDebugSQL("getCCFUniteNotables4SQL: error=" + error);
            } finally {
                if (cnn != null) {
                    if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                    cnn.Dispose();
                }
            }
            return (users);
        }

        /// <summary>
        /// Overwrites every editable column, including myorder, of the CCFUniteNotables4 row whose
        /// compteur equals user.compteur. If no row matches, nothing changes.
        /// </summary>
        public void CCFUniteNotable4UpdateSQL(CCFUniteNotable user) {
            SqlConnection cnn = null;
            try {
                cnn = new SqlConnection(myConnectionString);
                if (cnn != null) {
                    cnn.Open();
                    var sql = "UPDATE CCFUniteNotables4 SET CCFUniteNotables4.[Name]=@Name";
                    sql += ",CCFUniteNotables4.[dt]=@dt";
                    sql += ",CCFUniteNotables4.[unite]=@unite";
                    sql += ",CCFUniteNotables4.[Objet]=@objet";
                    sql += (",CCFUniteNotables4.[Color]='" + user.Color.ToString() + "'");
                    sql += (",CCFUniteNotables4.[styleText]='" + user.styleText.ToString() + "'");
                    // Color, styleText and order all go in as quoted integer text. For example,
                    // order 5 becomes '5'.
                    sql += (",CCFUniteNotables4.[myorder]='" + user.order.ToString() + "'");

                    sql += " WHERE ((CCFUniteNotables4.compteur)=" + user.compteur.ToString() + ");";

                    // Logs the statement text before running it, with placeholders for Name, dt,
                    // unite and Objet.
                    AjouteDebugSQL("FloorsUpdateSQL:" + sql);
                    var cmd = new SqlCommand(sql);
                    cmd.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name;
                    cmd.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = user.dt;
                    cmd.Parameters.Add("@unite", System.Data.SqlDbType.NVarChar, 512).Value = user.unite;
                    cmd.Parameters.Add("@Objet", System.Data.SqlDbType.NVarChar, 4000).Value = user.Objet;

                    cmd.Connection = cnn;
                    cmd.ExecuteNonQuery();

                    cmd.Dispose();
                }
            } catch (Exception err) {
                error = err.Message;
                // The error is recorded and logged instead of thrown, so the caller must check
                // error to know whether the row changed.
                AjouteDebugSQL("CCFUniteNotable4UpdateSQL: error:" + error);
            } finally {
                if (cnn != null) {
                    if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                    cnn.Dispose();
                }
            }
        }


        /// <summary>
        /// Deletes all rows of CCFUniteNotables4 without a filter.
        /// </summary>
        public void CCFUniteNotable4DeleteAllSQL() {
            SqlConnection cnn = null;
            try {
                cnn = new SqlConnection(myConnectionString);
                if (cnn != null) {
                    cnn.Open();
                    var sql = "DELETE FROM CCFUniteNotables4;";

                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Connection = cnn;
                    cmd.ExecuteNonQuery();

                    cmd.Dispose();
                }
            } catch (Exception err) {
                error = err.Message;
                AjouteDebugSQL(" CCFUniteNotable4DeleteAllSQL: error:" + error);
            } finally {
                if (cnn != null) {
                    if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                    cnn.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes the CCFUniteNotables4 rows whose compteur equals id. An unknown id leaves the
        /// table as it is and raises no error.
        /// </summary>
        public void CCFUniteNotable4DeleteSQL(int id) {
            SqlConnection cnn = null;
            try {
                cnn = new SqlConnection(myConnectionString);
                if (cnn != null) {
                    cnn.Open();
                    var sql = "DELETE FROM CCFUniteNotables4 WHERE (((CCFUniteNotables4.compteur)=" + id.ToString() + "));";
                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Connection = cnn;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            } catch (Exception err) {
                error = err.Message;
                AjouteDebugSQL(" CCFUniteNotable4DeleteSQ: error:" + error);
            } finally {
                if (cnn != null) {
                    if (cnn.State == System.Data.ConnectionState.Open) cnn.Close();
                    cnn.Dispose();
                }
            }
        }
    }
}
