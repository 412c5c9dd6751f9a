/*
 * Stores and loads notable-unit records (tables CCFUniteNotables3 and CCFUniteNotables4), one
 * last-modified timestamp (table CCF), GCMSites records and GCMSiteUsers links in SQL Server, as
 * one part of the partial class TVToolsLocalDatabase. Every public method except
 * getGCMSitesOnlyOneSQL opens its own SqlConnection and closes it in finally. Reads use
 * myConnectionStringRead and writes use myConnectionString. getGCMSitesOnlyOneSQL instead borrows
 * an already open connection, which getGCMSites1SQL passes in while it walks a user's site links.
 * Exceptions raised inside the try blocks never reach callers: each catch copies the message into
 * the shared error field and logs it through TVT.AjouteDebug, so callers must check error or the
 * returned data. The Add methods write the newly generated key back into the passed object's
 * compteur.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        // Items Group3 access functions (sqlserver localhost)
        public void CCFUniteNotable3DeleteAllSQL()
        {
            // Declared before the try block so that finally can see it; it stays null if the
            // constructor throws, and the null check in finally covers that case.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                // A constructor cannot return null, so this test always passes; failures show up
                // as exceptions from the constructor or from Open, and those go to the catch
                // below.
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The statement has no WHERE clause, so one call removes every row of
                    // CCFUniteNotables3; an empty table simply reports zero affected rows.
                    string ssql = "DELETE FROM CCFUniteNotables3;";
                    SqlCommand myCommand = new SqlCommand(ssql);
                    myCommand.Connection = myConnection;

                    int numberOfRowsAffected = myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Exceptions from constructing, opening or executing all land here. The message
                // overwrites the shared error field, which any later failing call in this class
                // overwrites again, and nothing is rethrown, so the caller only learns of the
                // failure through error or the log.
                error = ex.Message;
                TVT.AjouteDebug(" CCFUniteNotable3DeleteAllSQL: error:" + error);
            }
            finally
            {
                // Runs after success, failure and early return alike; Close is called only when
                // Open had succeeded, and Dispose then releases the connection object in every
                // case where one was created.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }




        /// <summary>
        /// Deletes the CCFUniteNotables3 row whose compteur equals id; an id that matches no row
        /// deletes nothing and raises no error.
        /// </summary>
        public void CCFUniteNotable3DeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The integer is formatted straight into the statement text, e.g. id 42 gives
                    // WHERE (((CCFUniteNotables3.compteur)=42)); a negative id becomes -42 and
                    // matches nothing unless such a key exists.
                    string ssql = "DELETE FROM CCFUniteNotables3 WHERE (((CCFUniteNotables3.compteur)=" + id.ToString() + "));";
                    SqlCommand myCommand = new SqlCommand(ssql);
                    myCommand.Connection = myConnection;

                    int numberOfRowsAffected = myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug(" CCFUniteNotable3DeleteSQ: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts user into CCFUniteNotables3, then stores the generated key back into
        /// user.compteur, so the caller's object gains its database id. An empty Name skips the
        /// insert. On any failure compteur keeps whatever value it had before the call.
        /// </summary>
        public void CCFUniteNotable3AddSQL(CCFUniteNotable user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The check comes after Open, so an empty name still opens a connection, which
                    // finally then closes. A null Name is not equal to "" and goes on to the
                    // insert.
                    if (user.Name == "")
                    {
                        return;
                    }
                    string ssql = "INSERT INTO CCFUniteNotables3([Name],[Color],[styleText],[myorder],[dt],[unite],[Objet]) VALUES (";
                    ssql += "@name,";
                    // Color, styleText and order are written as quoted text literals, e.g. Color
                    // 255 becomes '255', which the server converts to the column type. Name, dt,
                    // unite and Objet are sent as typed parameters instead.
                    ssql += "'" + user.Color.ToString() + "',";
                    ssql += "'" + user.styleText.ToString() + "',";
                    ssql += "'" + user.order.ToString() + "',";
                    ssql += "@dt,";
                    ssql += "@unite,";
                    ssql += "@Objet);";

                    SqlCommand myCommand = new SqlCommand(ssql);

                    // Name and unite are bound as NVarChar of size 255 and 512, and Objet as
                    // NVarChar of size 4000. dt is bound as DateTime, so its value goes to the
                    // server as a date rather than as formatted text.
                    myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name;
                    myCommand.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = user.dt;
                    myCommand.Parameters.Add("@unite", System.Data.SqlDbType.NVarChar, 512).Value = user.unite;
                    myCommand.Parameters.Add("@Objet", System.Data.SqlDbType.NVarChar, 4000).Value = user.Objet;

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // @@Identity returns the last identity value generated on this connection, so
                    // it has to run on the same open connection straight after the insert. Reusing
                    // myCommand keeps that connection, and the new text references none of the
                    // parameters still attached to the command.
                    ssql = "Select @@Identity";
                    myCommand.CommandText = ssql;

                    // @@Identity comes back as a numeric value (a decimal in .NET), and
                    // Convert.ToInt32 narrows it to the int key held in compteur.
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }

            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug(" CCFUniteNotable3AddSQL: error:" + error);

            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

        }



        // Items Group4 access functions (sqlserver localhost)
        public List<CCFUniteNotable> getCCFUniteNotables4SQL(int id)
        {
            // With id 0, returns every CCFUniteNotables4 row ordered by myorder; with any other
            // id, returns at most the row whose compteur matches. After a failure the list holds
            // whatever rows were read before the exception, possibly none.
            List<CCFUniteNotable> result = new List<CCFUniteNotable>(); // donne la liste des unites notables
            SqlConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit, so the tick count stays
            // non-negative after Environment.TickCount turns negative. The later subtraction gives
            // elapsed milliseconds, e.g. a start of 5000 and an end of 5120 log 120ms.
            int startCount = Environment.TickCount & Int32.MaxValue;
            try
            {
                // This read goes through myConnectionStringRead, while the insert, update and
                // delete methods in this class use myConnectionString.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string ssql;
                    if (id == 0)
                    {
                        ssql = "SELECT * FROM CCFUniteNotables4 ORDER BY CCFUniteNotables4.myorder;";
                    }
                    else
                    {
                        ssql = "SELECT * FROM CCFUniteNotables4 WHERE (((CCFUniteNotables4.compteur)=" + id.ToString() + "));";
                    }
                    SqlCommand myCommand = new SqlCommand(ssql);
                    myCommand.Connection = myConnection;

                    // Columns are read by position, so the table's column order must be compteur,
                    // Name, dt, unite, Objet, Color, styleText, myorder. The INSERT statements
                    // name their columns and so do not depend on this order, but these reads do.
                    SqlDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        CCFUniteNotable user = new CCFUniteNotable();
                        // Each column is checked for null first; a null column leaves that
                        // property at the value the CCFUniteNotable constructor gives it.
                        if (!reader.IsDBNull(0))
                        {
                            user.compteur = reader.GetInt32(0);
                        }
                        if (!reader.IsDBNull(1))
                        {
                            user.Name = reader.GetString(1);
                        }
                        if (!reader.IsDBNull(2))
                        {
                            user.dt = reader.GetDateTime(2);
                        }
                        if (!reader.IsDBNull(3))
                        {
                            user.unite = reader.GetString(3);
                        }
                        if (!reader.IsDBNull(4))
                        {
                            user.Objet = reader.GetString(4);
                        }

                        if (!reader.IsDBNull(5))
                        {
                            user.Color = reader.GetInt32(5);
                        }
                        if (!reader.IsDBNull(6))
                        {
                            user.styleText = reader.GetInt32(6);
                        }
                        if (!reader.IsDBNull(7))
                        {
                            user.order = reader.GetInt32(7);
                        }
                        result.Add(user);
                    }
                    // The reader is closed before finally closes the connection, so the connection
                    // is not closed with a reader still open on it.
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("getCCFUniteNotables4SQL: error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            // Timing is logged only when TVT.traceDuration is on. It covers opening the
            // connection, running the query and mapping the rows, and it is logged for failed runs
            // too.
            if (TVT.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - startCount;
                TVT.AjouteDebug("getCCFUniteNotables4SQL: duration of SQL: " + duration + "ms");
            }
            return (result);
        }  // end 


        /// <summary>
        /// Rewrites every stored column of the CCFUniteNotables4 row whose compteur equals
        /// user.compteur; a compteur that matches no row updates nothing and raises no error.
        /// </summary>
        public void CCFUniteNotable4UpdateSQL(CCFUniteNotable user)
        {
            SqlConnection myConnection = null;
            int startCount = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Name, dt, unite and Objet are bound as parameters. Color, styleText and
                    // order are written into the text as quoted literals, e.g. order 3 gives
                    // [myorder]='3', and the key is written in unquoted, e.g. compteur 7 gives =7.
                    string ssql = "UPDATE CCFUniteNotables4 SET CCFUniteNotables4.[Name]=@Name";
                    ssql += ",CCFUniteNotables4.[dt]=@dt";
                    ssql += ",CCFUniteNotables4.[unite]=@unite";
                    ssql += ",CCFUniteNotables4.[Objet]=@objet";
                    ssql += ",CCFUniteNotables4.[Color]='" + user.Color.ToString() + "'";
                    ssql += ",CCFUniteNotables4.[styleText]='" + user.styleText.ToString() + "'";
                    ssql += ",CCFUniteNotables4.[myorder]='" + user.order.ToString() + "'";
                    ssql += " WHERE ((CCFUniteNotables4.compteur)=" + user.compteur.ToString() + ");";

                    // The full statement text is logged on every call. It shows the parameter
                    // placeholders, not their values, next to the inlined numbers.
                    TVT.AjouteDebug("FloorsUpdateSQL:" + ssql);

                    // The four parameters below must be attached before ExecuteNonQuery, because
                    // the statement text refers to them by name.
                    SqlCommand myCommand = new SqlCommand(ssql);
                    myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name;
                    myCommand.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = user.dt;
                    myCommand.Parameters.Add("@unite", System.Data.SqlDbType.NVarChar, 512).Value = user.unite;
                    myCommand.Parameters.Add("@Objet", System.Data.SqlDbType.NVarChar, 4000).Value = user.Objet;

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("CCFUniteNotable4UpdateSQL: error:" + error);

            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - startCount;
                TVT.AjouteDebug("CCFUniteNotable4UpdateSQL: duration of SQL: " + duration + "ms");
            }
        }

        /// <summary>
        /// Empties CCFUniteNotables4 with one unconditional DELETE, so every key previously handed
        /// out by CCFUniteNotable4AddSQL stops matching any row.
        /// </summary>
        public void CCFUniteNotable4DeleteAllSQL()
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string ssql = "DELETE FROM CCFUniteNotables4;";
                    SqlCommand myCommand = new SqlCommand(ssql);
                    myCommand.Connection = myConnection;

                    int numberOfRowsAffected = myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug(" CCFUniteNotable4DeleteAllSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }

            }
        }




        /// <summary>
        /// Deletes the single CCFUniteNotables4 row keyed by id; an id that matches no row is
        /// ignored without error.
        /// </summary>
        public void CCFUniteNotable4DeleteSQL(int id)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string ssql = "DELETE FROM CCFUniteNotables4 WHERE (((CCFUniteNotables4.compteur)=" + id.ToString() + "));";
                    SqlCommand myCommand = new SqlCommand(ssql);
                    myCommand.Connection = myConnection;

                    int numberOfRowsAffected = myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug(" CCFUniteNotable4DeleteSQ: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Does the same insert as CCFUniteNotable3AddSQL but into CCFUniteNotables4.
        /// getCCFUniteNotables4SQL, CCFUniteNotable4UpdateSQL and CCFUniteNotable4DeleteSQL later
        /// find the row through the compteur assigned here.
        /// </summary>
        public void CCFUniteNotable4AddSQL(CCFUniteNotable user)
        {
            SqlConnection myConnection = null;
            {
                try
                {
                    myConnection = new SqlConnection(myConnectionString);
                    if (myConnection != null)
                    {
                        myConnection.Open();
                        // An empty Name ends the call before any SQL runs; finally still closes
                        // the connection that was just opened.
                        if (user.Name == "")
                        {
                            return;
                        }
                        string ssql = "INSERT INTO CCFUniteNotables4([Name],[Color],[styleText],[myorder],[dt],[unite],[Objet]) VALUES (";
                        ssql += "@name,";
                        ssql += "'" + user.Color.ToString() + "',";
                        ssql += "'" + user.styleText.ToString() + "',";
                        ssql += "'" + user.order.ToString() + "',";
                        ssql += "@dt,";
                        ssql += "@unite,";
                        ssql += "@Objet);";

                        SqlCommand myCommand = new SqlCommand(ssql);

                        myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name;
                        myCommand.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = user.dt;
                        myCommand.Parameters.Add("@unite", System.Data.SqlDbType.NVarChar, 512).Value = user.unite;
                        myCommand.Parameters.Add("@Objet", System.Data.SqlDbType.NVarChar, 4000).Value = user.Objet;

                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();

                        // The identity is fetched on the same connection straight after the
                        // insert, before finally closes the connection; fetching it on a new
                        // connection would not return this insert's key.
                        ssql = "Select @@Identity";
                        myCommand.CommandText = ssql;

                        user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                        myCommand.Dispose();
                    }

                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    TVT.AjouteDebug(" CCFUniteNotable4AddSQL: error:" + error);

                }
                finally
                {
                    if (myConnection != null)
                    {
                        if (myConnection.State == ConnectionState.Open)
                        {
                            myConnection.Close();
                        }
                        myConnection.Dispose();
                    }

                }
            }
        }


        // donne la date de derniere modif (sqlserver)
        public DateTime CCFgetModifiedTimeSQL()
        {
            // Returns the newest dt in CCF, or 1 January 1900 when the table is empty, the dt
            // column is null, or any step fails, because myDate is overwritten only by a
            // successful read.
            DateTime myDate = new DateTime(1900, 1, 1); // valeur par defaut
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Sorting by dt in descending order makes the first row the latest, and only
                    // that row is read. Column 1 is taken as dt, matching the column order
                    // CCFsetModifiedTimeSQL relies on, where column 0 is compteur.
                    string ssql = "SELECT * FROM CCF ORDER BY CCF.dt DESC;";

                    SqlCommand myCommand = new SqlCommand(ssql);
                    myCommand.Connection = myConnection;

                    SqlDataReader reader = myCommand.ExecuteReader();
                    if (reader.Read())
                    {
                        myDate = reader.GetDateTime(1); // dt
                    }

                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("CCFgetModifiedTimeSQL: error=" + error);
            }

            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return (myDate);
        }

        /// <summary>
        /// Stamps CCF with the current local time. It updates the row that currently holds the
        /// latest dt, or inserts a first row when the table is empty, so repeated calls that start
        /// from an empty table keep exactly one row.
        /// </summary>
        public void CCFsetModifiedTimeSQL()
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // bZero stays true only when the SELECT returns no row; that decides between
                    // the INSERT and UPDATE branches below.
                    bool bZero = true; // vaut true s il n y a pas d'enregistrement
                    int compteur = 0;
                    string ssql = "SELECT * FROM CCF ORDER BY CCF.dt DESC;";
                    SqlCommand myCommand = new SqlCommand(ssql);
                    myCommand.Connection = myConnection;

                    // The reader must be closed before the next command runs on this connection,
                    // because a connection carries only one open reader at a time unless multiple
                    // active result sets are enabled.
                    SqlDataReader reader = myCommand.ExecuteReader();
                    if (reader.Read())
                    {
                        bZero = false; // il y a deja un enregistrement
                        // If the key column is null, compteur stays 0 and the later UPDATE targets
                        // compteur 0.
                        if (!reader.IsDBNull(0))
                        {
                            compteur = reader.GetInt32(0);
                        }
                    }
                    reader.Close();
                    reader.Dispose();
                    // The insert supplies only dt, so the server fills the row key itself; later
                    // calls then take the update branch with that key.
                    if (bZero)
                    {
                        ssql = "INSERT INTO CCF([dt]) VALUES (";
                        ssql += "@dt);";
                        myCommand = new SqlCommand(ssql);

                        // DateTime.Now is the machine's local clock; CCFgetModifiedTimeSQL later
                        // returns this same value unchanged.
                        myCommand.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = DateTime.Now;

                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                    }
                    else
                    {
                        ssql = "UPDATE CCF SET CCF.[dt]=@dt";
                        ssql += " WHERE ((CCF.compteur)=" + compteur.ToString() + ");";

                        myCommand = new SqlCommand(ssql);

                        myCommand.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = DateTime.Now;

                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                }

            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug(" CCFsetModifiedTimeSQL: error:" + error);

            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }


        #region GCMSite

        /// <summary>
        /// With id 0, lists every GCMSites row ordered by Name; with any other id, returns at most
        /// the row with that compteur. After a failure the list holds only the rows read before it.
        /// </summary>
        public List<GCMSite> getGCMSitesSQL(int id)
        {
            List<GCMSite> result = new List<GCMSite>(); // donne la liste des sites
            SqlConnection myConnection = null;

            int startCount = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlCommand myCommand;
                    if (id == 0)
                    {
                        myCommand = new SqlCommand("SELECT * FROM GCMSites ORDER BY GCMSites.Name;");
                        myCommand.Connection = myConnection;
                    }
                    else
                    {
                        myCommand = new SqlCommand("SELECT * FROM GCMSites WHERE (((GCMSites.compteur)=" + id.ToString() + "));");
                        myCommand.Connection = myConnection;
                    }

                    // Ten columns are read by position: compteur as an int, then Name, Centre,
                    // Designation, Centre1, fermetures, jour, specialite, horaire and telephone as
                    // strings. A null column leaves the matching property at its default.
                    SqlDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        GCMSite user = new GCMSite();
                        if (!reader.IsDBNull(0))
                        {
                            user.compteur = reader.GetInt32(0);
                        }
                        if (!reader.IsDBNull(1))
                        {
                            user.Name = reader.GetString(1);
                        }
                        if (!reader.IsDBNull(2))
                        {
                            user.Centre = reader.GetString(2);
                        }
                        if (!reader.IsDBNull(3))
                        {
                            user.Designation = reader.GetString(3);
                        }
                        if (!reader.IsDBNull(4))
                        {
                            user.Centre1 = reader.GetString(4);
                        }
                        if (!reader.IsDBNull(5))
                        {
                            user.fermetures = reader.GetString(5);
                        }
                        if (!reader.IsDBNull(6))
                        {
                            user.jour = reader.GetString(6);
                        }
                        if (!reader.IsDBNull(7))
                        {
                            user.specialite = reader.GetString(7);
                        }
                        if (!reader.IsDBNull(8))
                        {
                            user.horaire = reader.GetString(8);
                        }
                        if (!reader.IsDBNull(9))
                        {
                            user.telephone = reader.GetString(9);
                        }
                        result.Add(user);
                    }
                    // The reader is closed here; the connection is closed later, in finally.
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("getCCFUniteNotablesSQL: error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            // Logged only when TVT.traceDuration is on; the elapsed time includes the read and the
            // mapping of all the rows.
            if (TVT.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - startCount;
                TVT.AjouteDebug("getCCFUniteNotablesSQL: duration of SQL: " + duration + "ms");
            }

            return (result);
        }  // end 



        /// <summary>
        /// Reads one site through a connection that the caller has already opened and still owns;
        /// this method neither opens nor closes it. It returns null when no row matches or on
        /// error. If several rows matched, the last one read would win, because user is replaced on
        /// each pass.
        /// </summary>
        public GCMSite getGCMSitesOnlyOneSQL(SqlConnection myConnection, int id)
        {
            GCMSite user = null;
            try
            {
                SqlCommand myCommand;
                myCommand = new SqlCommand("SELECT * FROM GCMSites WHERE (((GCMSites.compteur)=" + id.ToString() + "));");
                myCommand.Connection = myConnection;

                // The reader is closed before returning, so the caller can run its next command on
                // the same connection.
                SqlDataReader reader = myCommand.ExecuteReader();
                while (reader.Read())
                {
                    user = new GCMSite();
                    if (!reader.IsDBNull(0))
                    {
                        user.compteur = reader.GetInt32(0);
                    }
                    if (!reader.IsDBNull(1))
                    {
                        user.Name = reader.GetString(1);
                    }
                    if (!reader.IsDBNull(2))
                    {
                        user.Centre = reader.GetString(2);
                    }
                    if (!reader.IsDBNull(3))
                    {
                        user.Designation = reader.GetString(3);
                    }
                    if (!reader.IsDBNull(4))
                    {
                        user.Centre1 = reader.GetString(4);
                    }
                    if (!reader.IsDBNull(5))
                    {
                        user.fermetures = reader.GetString(5);
                    }
                    if (!reader.IsDBNull(6))
                    {
                        user.jour = reader.GetString(6);
                    }
                    if (!reader.IsDBNull(7))
                    {
                        user.specialite = reader.GetString(7);
                    }
                    if (!reader.IsDBNull(8))
                    {
                        user.horaire = reader.GetString(8);
                    }
                    if (!reader.IsDBNull(9))
                    {
                        user.telephone = reader.GetString(9);
                    }
                }
                reader.Close();
                reader.Dispose();


            }
            catch (Exception ex)
            {
                // A failure here does not close the caller's connection; the caller still gets
                // null back and decides what to do next.
                error = ex.Message;
                TVT.AjouteDebug("getCCFUniteNotablesSQL: error=" + error);
            }

            return (user);
        }  // end 


        /// <summary>
        /// Lists the sites linked to user id. It first gathers column 1 of each GCMSiteUsers row
        /// whose idUser equals id (column 1 is idSite in getGCMSiteUsersSQL's mapping), then loads
        /// each of those sites with getGCMSitesOnlyOneSQL over this same connection.
        /// </summary>
        public List<GCMSite> getGCMSites1SQL(int id)
        {
            List<GCMSite> result = new List<GCMSite>(); // donne la liste des sites de l'utilisateur
            SqlConnection myConnection = null;

            int startCount = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Holds site keys, not user keys, despite the local names used below; rows
                    // whose column 1 is null are left out.
                    List<Int32> myTeamId = new List<Int32>(); // contient les Id des sites de l'utilisateur
                    SqlCommand myCommand;
                    myCommand = new SqlCommand("SELECT * FROM GCMSiteUsers WHERE (((GCMSiteUsers.idUser)=" + id.ToString() + "));");
                    myCommand.Connection = myConnection;

                    SqlDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        if (!reader.IsDBNull(1))
                        {
                            Int32 userId = reader.GetInt32(1);
                            myTeamId.Add(userId);
                        }
                    }
                    // This close is required before getGCMSitesOnlyOneSQL issues commands on
                    // myConnection; with the reader still open, those commands would fail.
                    reader.Close();
                    reader.Dispose();
                    if (myTeamId.Count > 0)
                    {
                        // now loop each site number to get its name ,... 
                        for (Int32 x = 0; x < myTeamId.Count; x++)
                        {
                            // One query runs per link, e.g. three links cost four queries in all.
                            // A site missing from GCMSites comes back null and is skipped, and two
                            // links to the same site add that site twice.
                            GCMSite team = getGCMSitesOnlyOneSQL(myConnection, myTeamId[x]);
                            if (team != null)
                            {
                                result.Add(team);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("getGCMSiteUsersSQL: error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return (result);
        }  // end 

        /// <summary>
        /// Overwrites all nine data columns of the GCMSites row keyed by user.compteur. Every value
        /// is bound as a parameter, and only the key is written into the text.
        /// </summary>
        public void GCMSiteUpdateSQL(GCMSite user)
        {
            SqlConnection myConnection = null;
            int startCount = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string ssql = "UPDATE GCMSites SET GCMSites.[Name]=@Name";
                    ssql += ",GCMSites.[Centre]=@Centre";
                    ssql += ",GCMSites.[Designation]=@Designation";
                    ssql += ",GCMSites.[Centre1]=@Centre1";
                    ssql += ",GCMSites.[fermetures]=@fermetures";
                    ssql += ",GCMSites.[jour]=@jour";
                    ssql += ",GCMSites.[specialite]=@specialite";
                    ssql += ",GCMSites.[horaire]=@horaire";
                    ssql += ",GCMSites.[telephone]=@telephone";
                    ssql += " WHERE ((GCMSites.compteur)=" + user.compteur.ToString() + ");";

                    SqlCommand myCommand = new SqlCommand(ssql);
                    myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name;
                    myCommand.Parameters.Add("@Centre", System.Data.SqlDbType.NVarChar, 255).Value = user.Centre;
                    myCommand.Parameters.Add("@Designation", System.Data.SqlDbType.NVarChar, 255).Value = user.Designation;
                    // The six optional text fields are changed from null to empty strings on the
                    // caller's object itself, so after the call user holds "" instead of null.
                    // Name, Centre and Designation are bound as they are.
                    if (user.Centre1 == null)
                    {
                        user.Centre1 = "";
                    }
                    if (user.fermetures == null)
                    {
                        user.fermetures = "";
                    }
                    if (user.jour == null)
                    {
                        user.jour = "";
                    }
                    if (user.horaire == null)
                    {
                        user.horaire = "";
                    }
                    if (user.specialite == null)
                    {
                        user.specialite = "";
                    }
                    if (user.telephone == null)
                    {
                        user.telephone = "";
                    }
                    myCommand.Parameters.Add("@Centre1", System.Data.SqlDbType.NVarChar, 255).Value = user.Centre1;
                    // fermetures and horaire are declared with size 4000 and the other text
                    // parameters with size 255; the same sizes are used in GCMSiteAddSQL.
                    myCommand.Parameters.Add("@fermetures", System.Data.SqlDbType.NVarChar, 4000).Value = user.fermetures;
                    myCommand.Parameters.Add("@jour", System.Data.SqlDbType.NVarChar, 255).Value = user.jour;
                    myCommand.Parameters.Add("@horaire", System.Data.SqlDbType.NVarChar, 4000).Value = user.horaire;
                    myCommand.Parameters.Add("@specialite", System.Data.SqlDbType.NVarChar, 255).Value = user.specialite;
                    myCommand.Parameters.Add("@telephone", System.Data.SqlDbType.NVarChar, 255).Value = user.telephone;



                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("GCMSiteUpdateSQL: error:" + error);

            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            // Logged only when TVT.traceDuration is on; the elapsed time covers the whole update,
            // failed runs included.
            if (TVT.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - startCount;
                TVT.AjouteDebug("GCMSiteUpdateSQL: duration of SQL: " + duration + "ms");
            }
        }

        /// <summary>
        /// Empties GCMSites with one DELETE; this method issues no statement against GCMSiteUsers.
        /// </summary>
        public void GCMSiteDeleteAllSQL()
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string ssql = "DELETE FROM GCMSites;";
                    SqlCommand myCommand = new SqlCommand(ssql);
                    myCommand.Connection = myConnection;

                    int numberOfRowsAffected = myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug(" GCMSiteDeleteAllSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }

            }
        }




        /// <summary>
        /// Deletes one GCMSites row by compteur; this method issues no statement against
        /// GCMSiteUsers, and getGCMSites1SQL skips any link whose site lookup returns null.
        /// </summary>
        public void GCMSiteDeleteSQL(int id)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string ssql = "DELETE FROM GCMSites WHERE (((GCMSites.compteur)=" + id.ToString() + "));";
                    SqlCommand myCommand = new SqlCommand(ssql);
                    myCommand.Connection = myConnection;

                    int numberOfRowsAffected = myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug(" GCMSiteDeleteSQ: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Inserts a site, turning the same six optional fields from null into "" as
        /// GCMSiteUpdateSQL does, and writes the new identity into user.compteur. An empty Name
        /// skips the insert, and a failure leaves compteur unchanged.
        /// </summary>
        public void GCMSiteAddSQL(GCMSite user)
        {
            SqlConnection myConnection = null;
            {
                try
                {
                    myConnection = new SqlConnection(myConnectionString);
                    if (myConnection != null)
                    {
                        myConnection.Open();
                        // An empty Name ends the call before the null-to-empty changes below, so
                        // the caller's object is left exactly as it was passed.
                        if (user.Name == "")
                        {
                            return;
                        }
                        string ssql = "INSERT INTO GCMSites([Name],[Centre],[Designation],[Centre1],[fermetures],[jour],[specialite],[horaire],[telephone]) VALUES (";
                        ssql += "@Name,";
                        ssql += "@Centre,";
                        ssql += "@Designation,";
                        ssql += "@Centre1,";
                        ssql += "@fermetures,";
                        ssql += "@jour,";
                        ssql += "@specialite,";
                        ssql += "@horaire,";
                        ssql += "@telephone);";

                        SqlCommand myCommand = new SqlCommand(ssql);

                        myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name;
                        myCommand.Parameters.Add("@Centre", System.Data.SqlDbType.NVarChar, 255).Value = user.Centre;
                        myCommand.Parameters.Add("@Designation", System.Data.SqlDbType.NVarChar, 255).Value = user.Designation;
                        if (user.Centre1 == null)
                        {
                            user.Centre1 = "";
                        }
                        if (user.fermetures == null)
                        {
                            user.fermetures = "";
                        }
                        if (user.jour == null)
                        {
                            user.jour = "";
                        }
                        if (user.horaire == null)
                        {
                            user.horaire = "";
                        }
                        if (user.specialite == null)
                        {
                            user.specialite = "";
                        }
                        if (user.telephone == null)
                        {
                            user.telephone = "";
                        }
                        myCommand.Parameters.Add("@Centre1", System.Data.SqlDbType.NVarChar, 255).Value = user.Centre1;
                        myCommand.Parameters.Add("@fermetures", System.Data.SqlDbType.NVarChar, 4000).Value = user.fermetures;
                        myCommand.Parameters.Add("@jour", System.Data.SqlDbType.NVarChar, 255).Value = user.jour;
                        myCommand.Parameters.Add("@horaire", System.Data.SqlDbType.NVarChar, 4000).Value = user.horaire;
                        myCommand.Parameters.Add("@specialite", System.Data.SqlDbType.NVarChar, 255).Value = user.specialite;
                        myCommand.Parameters.Add("@telephone", System.Data.SqlDbType.NVarChar, 255).Value = user.telephone;

                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();

                        // Runs on the same connection straight after the insert, so @@Identity
                        // yields the key of the site just added.
                        ssql = "Select @@Identity";
                        myCommand.CommandText = ssql;

                        user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                        myCommand.Dispose();
                    }

                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    TVT.AjouteDebug(" GCMSiteAddSQL: error:" + error);

                }
                finally
                {
                    if (myConnection != null)
                    {
                        if (myConnection.State == ConnectionState.Open)
                        {
                            myConnection.Close();
                        }
                        myConnection.Dispose();
                    }

                }
            }
        }
        #endregion

        #region GCMSiteUsers
        /// <summary>
        /// When id is 0, returns every link for idSite; otherwise idSite is ignored and only the
        /// link whose compteur equals id comes back. Example: (5, 0) lists all links of site 5,
        /// while (5, 12) returns just link 12, whatever its site.
        /// </summary>
        public List<GCMSiteUser> getGCMSiteUsersSQL(int idSite, int id)
        {
            List<GCMSiteUser> result = new List<GCMSiteUser>(); // donne la liste des liens site-utilisateur
            SqlConnection myConnection = null;

            int startCount = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlCommand myCommand;
                    if (id == 0)
                    {
                        myCommand = new SqlCommand("SELECT * FROM GCMSiteUsers WHERE (((GCMSiteUsers.idSite)=" + idSite.ToString() + "));");
                        myCommand.Connection = myConnection;
                    }
                    else
                    {
                        myCommand = new SqlCommand("SELECT * FROM GCMSiteUsers WHERE (((GCMSiteUsers.compteur)=" + id.ToString() + "));");
                        myCommand.Connection = myConnection;
                    }

                    // Columns are read by position as compteur, idSite, idUser; getGCMSites1SQL
                    // relies on the same position 1 for idSite.
                    SqlDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        GCMSiteUser user = new GCMSiteUser();
                        if (!reader.IsDBNull(0))
                        {
                            user.compteur = reader.GetInt32(0);
                        }
                        if (!reader.IsDBNull(1))
                        {
                            user.idSite = reader.GetInt32(1);
                        }
                        if (!reader.IsDBNull(2))
                        {
                            user.idUser = reader.GetInt32(2);
                        }
                        // A link is added even when some of its columns were null; those
                        // properties keep the defaults that the GCMSiteUser constructor gives
                        // them.
                        result.Add(user);
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("getGCMSiteUsersSQL: error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            // Logged only when TVT.traceDuration is on; the log line carries the same label as
            // getGCMSitesSQL.
            if (TVT.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - startCount;
                TVT.AjouteDebug("getCCFUniteNotablesSQL: duration of SQL: " + duration + "ms");
            }

            return (result);
        }  // end 
        #endregion
    }
}
