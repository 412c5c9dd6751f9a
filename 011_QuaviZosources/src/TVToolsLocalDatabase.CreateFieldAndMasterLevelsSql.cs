/*
 * Adds a column to a SQL Server table when it is missing, and sets the masterLevel column of one
 * row in ScheduleLevels or MediaItems, chosen by its compteur value. The column helper works on a
 * connection the caller opens and owns. The two update methods each open their own connection from
 * myConnectionString and close and dispose it in finally. No method rethrows: each stores the
 * message in the shared error field and passes it to AjouteDebugSQL.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Chilkat;
using System.Net;
using System.Xml.Serialization;
using System.Net.Http;
using static System.Net.WebRequestMethods;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        public void createFieldSQL(ref SqlConnection myConnection, string tableName, string fieldName, string fieldType)
        {
            try
            {
                // Checking first means a repeated call leaves the table unchanged instead of
                // failing on a duplicate column.
                if (DoesFieldExistSQL(ref myConnection, tableName, fieldName) == false)
                {
                    // Doubling each ] keeps the bracketed name whole, so a]b becomes [a]]b];
                    // tableName and fieldType go into the text as given.
                    var myCommand = new SqlCommand("ALTER TABLE " + tableName + " ADD [" + fieldName?.Replace("]", "]]") + "] " + fieldType + ";", myConnection);
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The caller learns of a failure only through error and the debug log.
                error = ex.Message;
                AjouteDebugSQL(error);
            }
        }

        public void updateSLLEltSQL(int compteur, int level)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);

	            if (myConnection != null)
		        {
                    myConnection.Open();

                    // level is written as a quoted literal, so 3 becomes '3', while compteur stays
                    // unquoted.
                    var myCommand = new SqlCommand("UPDATE ScheduleLevels SET ScheduleLevels.[masterLevel]='" + level.ToString() + "' WHERE ((ScheduleLevels.[compteur])=" + compteur.ToString() + ");", myConnection);
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();
		        }
	        }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    AjouteDebugSQL("updateSLLEltSQL error:" + ex.Message);
                }
                error = ex.Message;
	        }
	        finally
	        {
                // Runs whether Open or the update threw or not, so the connection is released on
                // failure too.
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

        public void updateMILEltSQL(int compteur, int level)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // Same update as updateSLLEltSQL, but on MediaItems.
                    var myCommand = new SqlCommand("UPDATE MediaItems SET MediaItems.[masterLevel]='" + level.ToString() + "' WHERE ((MediaItems.[compteur])=" + compteur.ToString() + ");", myConnection);
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    AjouteDebugSQL("updateMILEltSQL error:" + ex.Message);
                }
                error = ex.Message;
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
}
