/*
 * Reads, updates and deletes rows of the CCFUniteNotables table, whose rows are keyed by the
 * compteur column. Each method opens its own SqlConnection, runs one statement, and closes and
 * disposes the connection in finally. Reads use myConnectionStringRead and writes use
 * myConnectionString. Exceptions are caught, their message kept in the shared error field and
 * passed to AjouteDebugSQL. As a result, the read returns whatever list it had built and the
 * writes return silently.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {


    public List<CCFUniteNotable> getCCFUniteNotablesSQL(int id,int nbreJours)
    {
        // Stays empty on a failure before reading; rows already read remain if reading fails part
        // way.
        List<CCFUniteNotable> myResult = new List<CCFUniteNotable>();
        SqlConnection myConnection = null;
        try
        {
            myConnection = new SqlConnection(myConnectionStringRead);
            if (myConnection != null)
            {
                myConnection.Open();
                SqlCommand myCommand;
                // With id 0 and nbreJours 0, every row is returned, newest first. With id 0 and a
                // non-zero nbreJours, rows from a day cutoff onward are returned, newest first. A
                // non-zero id returns the row whose compteur equals it, ignores nbreJours and sets
                // no order.
                if (id == 0)
                {
                    if (nbreJours == 0)
                    {
                        myCommand = new SqlCommand("SELECT * FROM CCFUniteNotables ORDER BY CCFUniteNotables.dt DESC;");
                        myCommand.Connection = myConnection;
                    }
                    else
                    {
                        DateTime dt = DateTime.Now;
                        // Truncating to midnight makes the cutoff a whole day. With nbreJours 3, a
                        // call at any hour returns rows from midnight three days before today
                        // onward. A negative nbreJours moves the cutoff into the future.
                        dt = new DateTime(dt.Year, dt.Month, dt.Day);
                        dt = dt.AddDays(-nbreJours);
                        myCommand = new SqlCommand("SELECT * FROM CCFUniteNotables  WHERE (CCFUniteNotables.dt>=@maDate)  ORDER BY CCFUniteNotables.dt DESC;");
                        myCommand.Connection = myConnection;
                        myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dt;
                    }
                }
                else
                {
                    myCommand = new SqlCommand("SELECT * FROM CCFUniteNotables WHERE (((CCFUniteNotables.compteur)=" + id.ToString() + "));");
                    myCommand.Connection = myConnection;
                }



                {
                    SqlDataReader resultat = myCommand.ExecuteReader();
                    while (resultat.Read())
                    {
                        CCFUniteNotable myConsigne = new CCFUniteNotable();

                            // Read by ordinal, so SELECT * must give compteur, Name, dt, unite,
                            // Objet, Color and styleText in that order. A NULL column leaves the
                            // field as a new CCFUniteNotable has it.
                            if (resultat.IsDBNull(0) == false) { myConsigne.compteur = resultat.GetInt32(0); }
                            if (resultat.IsDBNull(1) == false) { myConsigne.Name = resultat.GetString(1); }
                            if (resultat.IsDBNull(2) == false) { myConsigne.dt = resultat.GetDateTime(2); }
                            if (resultat.IsDBNull(3) == false) { myConsigne.unite = resultat.GetString(3); }
                            if (resultat.IsDBNull(4) == false) { myConsigne.Objet = resultat.GetString(4); }
                            if (resultat.IsDBNull(5) == false) { myConsigne.Color = resultat.GetInt32(5); }
                            if (resultat.IsDBNull(6) == false) { myConsigne.styleText = resultat.GetInt32(6); }

                            myResult.Add(myConsigne);
                    }
                    resultat.Close();
                    resultat.Dispose();
                }

            }
        }
        catch (Exception e)
        {
            error = e.Message;
            AjouteDebugSQL("getCCFUniteNotablesSQL: error=" + error);
        }
        finally
        {
            if (myConnection != null)
            {
                if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                myConnection.Dispose();
            }
        }
        return myResult;
    }




    public void CCFUniteNotableUpdateSQL(CCFUniteNotable user)
    {
        SqlConnection myConnection = null;
        try
        {
            myConnection = new SqlConnection(myConnectionString);
            if (myConnection != null)
            {
                myConnection.Open();

                String query;
                // Name, dt, unite and Objet are typed parameters, with string lengths of 255, 512
                // and 4000. Color and styleText are written inline. A compteur that matches no row
                // updates nothing and raises no error.
                query = "UPDATE CCFUniteNotables SET CCFUniteNotables.[Name]=@Name";

                query += ",CCFUniteNotables.[dt]=@dt";
                query += ",CCFUniteNotables.[unite]=@unite";
                query += ",CCFUniteNotables.[Objet]=@objet";
                query += ",CCFUniteNotables.[Color]='" + user.Color.ToString() + "'";
                query += ",CCFUniteNotables.[styleText]='" + user.styleText.ToString() + "'";



                query += " WHERE ((CCFUniteNotables.compteur)=" + user.compteur.ToString() + ");";
                // Logs the built text, which shows parameter names rather than their values,
                // before it runs.
                AjouteDebugSQL("FloorsUpdateSQL:" + query);

                SqlCommand myCommand = new SqlCommand(query);
                myCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 255).Value = user.Name;
                myCommand.Parameters.Add("@dt", SqlDbType.DateTime).Value = user.dt;
                myCommand.Parameters.Add("@unite", SqlDbType.NVarChar, 512).Value = user.unite;
                myCommand.Parameters.Add("@Objet", SqlDbType.NVarChar,4000).Value = user.Objet;

                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
        }
        catch (Exception e)
        {
            error = e.Message;
            this.AjouteDebugSQL("CCFUniteNotableUpdateSQL: error:" + error);
        }
        finally
        {
            if (myConnection != null)
            {
                if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                myConnection.Dispose();
            }
        }
    }



    /// @brief Supprimer toutes les unités notables
    public void CCFUniteNotableDeleteAllSQL()
    {
        SqlConnection myConnection = null;
        try
        {
            myConnection = new SqlConnection(myConnectionString);
            if (myConnection != null)
            {
                myConnection.Open();

                string query;

                // No WHERE clause, so every row of the table is removed.
                query = "DELETE FROM CCFUniteNotables;";

                SqlCommand myCommand = new SqlCommand(query);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

            }
        }
        catch (Exception e)
        {
            error = e.Message;
            this.AjouteDebugSQL(" CCFUniteNotableDeleteAllSQL: error:" + error);
        }
        finally
        {
            if (myConnection != null)
            {
                if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                myConnection.Dispose();
            }
        }
    }

    public void CCFUniteNotableDeleteSQL(int id)
    {
        SqlConnection myConnection = null;
        try
        {
            myConnection = new SqlConnection(myConnectionString);
            if (myConnection != null)
            {
                myConnection.Open();

                string query;

                // Removes the row whose compteur equals id; an id with no row deletes nothing and
                // raises no error.
                query = "DELETE FROM CCFUniteNotables WHERE (((CCFUniteNotables.compteur)=" + id.ToString() + "));";

                SqlCommand myCommand = new SqlCommand(query);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

            }
        }
        catch (Exception e)
        {
            error = e.Message;
            this.AjouteDebugSQL(" CCFUniteNotableDeleteSQ: error:" + error);
        }
        finally
        {
            if (myConnection != null)
            {
                if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                myConnection.Dispose();
            }
        }
    }




    }
}
