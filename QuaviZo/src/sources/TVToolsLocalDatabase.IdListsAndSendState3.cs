using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

// Members of the database layer that only 009 and 011 hold, copied here (their files stay out of the
// build): sanitizeIdList (009 TVToolsLocalDatabase.ResourcesSql.cs), SafeIdList (011 TVToolsLocalDatabase.LogsSql.cs),
// insertSendState3SQL (011 TVToolsLocalDatabase.UniqueIdsAndComputersSql.cs).
namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Keeps only the comma-separated parts that parse as int and rewrites each from the parsed
        /// value, so only digits and a leading minus reach the IN list. For example, " 7, x,12"
        /// gives "7,12". Duplicates are kept, and null input or input with no valid part gives an
        /// empty string.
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
                        ids.Add(value.ToString());
                    }
                }
            }
            return string.Join(",", ids);
        }

        /// @brief Ne garder que les identifiants numériques d'une liste séparée par des virgules
        private static string SafeIdList(string InList)
        {
            // Keeps only the parts that parse as int and writes them back out as int. With " 4,
            // x,12" the result is "4,12". With null or no numeric part the result is empty.
            List<string> ids = new List<string>();
            if (InList != null)
            {
                foreach (string part in InList.Split(','))
                {
                    int value;
                    if (int.TryParse(part.Trim(), out value)) ids.Add(value.ToString());
                }
            }
            return string.Join(",", ids);
        }

        /// <summary>
        /// Appends one send-state log row and writes its generated key back into user.compteur.
        /// error is cleared first, so after the call it holds only this call's failure, if there
        /// was one.
        /// </summary>
        public void insertSendState3SQL(SendState3Elt user)
        {
            error = "";
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);

                if (conn != null)
                {
                    conn.Open();
                    string myQuery = "INSERT INTO SendState3([deviceId],[eventDate],[deviceName],[deviceVersion],[scheduleLevelId],[scheduleLevelName],[scheduleDate],[scheduleName],[eltName],[eltSince]) VALUES (";
                    myQuery += "'" + user.deviceId.ToString() + "',";
                    myQuery += "@eventDate,";
                    myQuery += "@deviceName,";
                    myQuery += "@deviceVersion,";
                    myQuery += "'" + user.scheduleLevelId.ToString() + "',";
                    myQuery += "@scheduleLevelName,";
                    myQuery += "@scheduleDate,";
                    myQuery += "@scheduleName,";
                    myQuery += "@eltName,";
                    // deviceId, scheduleLevelId and eltSince go into the query as text. The
                    // remaining values are sent as typed parameters.
                    myQuery += "'" + user.eltSince.ToString() + "');";

                    SqlCommand cmd = new SqlCommand(myQuery);
                    cmd.Parameters.Add("@deviceName", SqlDbType.NVarChar, 512).Value = user.deviceName;
                    cmd.Parameters.Add("@deviceVersion", SqlDbType.NVarChar, 20).Value = user.deviceVersion;
                    cmd.Parameters.Add("@scheduleLevelName", SqlDbType.NVarChar, 512).Value = user.scheduleLevelName;
                    cmd.Parameters.Add("@scheduleName", SqlDbType.NVarChar, 512).Value = user.scheduleName;
                    cmd.Parameters.Add("@eltName", SqlDbType.NVarChar, 512).Value = user.eltName;
                    cmd.Parameters.Add("@scheduleDate", SqlDbType.DateTime).Value = user.scheduleDate;
                    cmd.Parameters.Add("@eventDate", SqlDbType.DateTime).Value = user.eventDate;
                    cmd.Connection = conn;
                    cmd.ExecuteNonQuery();
                    // As with computers, the identity must be read on the same connection before
                    // it closes.
                    myQuery = "Select @@Identity";
                    cmd.CommandText = myQuery;
                    user.compteur = Convert.ToInt32(cmd.ExecuteScalar());

                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
        }
    }
}
