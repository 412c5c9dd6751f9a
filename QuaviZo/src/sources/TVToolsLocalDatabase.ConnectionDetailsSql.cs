/*
 * Reads and writes the per-record "Rens" values and their field and list definitions in a SQL
 * Server database through SqlClient. chargeIDSQL loads one record's items from four value tables
 * into an IDRens. effectueModifsIDSQL, sauveIDRensFieldWindowSQL and sauveIDListesWindowSQL each
 * open one connection from myConnectionString and pass it by ref to per-table helpers, which
 * switch on a command or Action code to delete, update or insert rows and, after inserts, read
 * back the new identity value. Failures are not thrown to the caller: each outer method catches
 * the exception, stores its message in error, and always closes and disposes its connection. When
 * TELREVEX.traceDuration is set, each outer method logs its elapsed milliseconds.
 */
using System;
using System.Security.Cryptography;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Globalization;
namespace QuaviZo.sources
{
	public partial class TVToolsLocalDatabase
	{		
		/// <summary>
		/// Used by the save methods. It is built once in the constructor from TELREVEX.typeDB.
		/// </summary>
		public string myConnectionString;
		/// <summary>
		/// Connection string used only by chargeIDSQL for reading. The constructor gives it the
		/// same text as myConnectionString in every branch.
		/// </summary>
		public string myConnectionStringRead;
		/// <summary>
		/// Set to 0 by the constructor; no method in this class changes it.
		/// </summary>
		public int ok=0;
		/// <summary>
		/// Every read and write of TELREVEX goes through the TVT member, so both names refer to one
		/// object.
		/// </summary>
		private masterTVTClass TELREVEX { get => TVT; set => TVT = value; }
		/// <summary>
		/// Holds the message of the last exception caught by a load or save method. Nothing here
		/// clears it after a success, so a message can remain from an earlier failed call. The
		/// constructor sets it to null, replacing this initial empty string.
		/// </summary>
		public string error="";
		/// <summary>
		/// Copied from the constructor's third argument; no method in this class reads it.
		/// </summary>
		public string fromWho="";
        /// <summary>
        /// Builds an IDRens for record numIDRens by reading the RensString, RensMemo, RensNum and
        /// RensDate tables in that order, adding one IDRensItem per row, then calling
        /// chargeIDInfosFile. If any query throws, the items read so far remain in the result, the
        /// later tables and chargeIDInfosFile are skipped, and the message goes to error. The
        /// object is returned in both cases, so callers must check error to tell a full load from a
        /// partial one.
        /// </summary>
        public IDRens chargeIDSQL(int numIDRens,string realName)
		{
            IDRens iLPIDR=new IDRens();
            iLPIDR._numIDRens=numIDRens;
            iLPIDR._realName=realName;
			SqlConnection myConnection = null;

			// Masking with Int32.MaxValue clears the sign bit, so the start time is never
			// negative. For example, start 1000 and end 1350 give a logged duration of 350 ms.
			int startTime=Environment.TickCount & Int32.MaxValue;

			try
			{
				myConnection=new SqlConnection(myConnectionStringRead);
				if(myConnection!=null)
				{
					// All four queries share this one connection. Each reader is closed before the
					// next command runs, because a SqlConnection allows only one open reader
					// unless MARS is enabled.
					myConnection.Open();
					
					string sqlQ;

					// Columns are read by position, so each value table must hold its item
					// counter, record id, field number and value as columns 0 to 3. A NULL column
					// is skipped and leaves the IDRensItem default in place.
					sqlQ="SELECT RensString.* FROM RensString WHERE (RensString.numID="+numIDRens.ToString()+");";
					SqlCommand sqlCommandB = new SqlCommand(sqlQ);
					sqlCommandB.Connection=myConnection;
					SqlDataReader myReaderB;
					myReaderB=sqlCommandB.ExecuteReader();
					while (myReaderB.Read())
					{
						IDRensItem lpdr=new IDRensItem();
						if(!myReaderB.IsDBNull(0)) lpdr._numIDRensItem=myReaderB.GetInt32(0);
						if(!myReaderB.IsDBNull(1)) lpdr._numIDRens=myReaderB.GetInt32(1);
						if(!myReaderB.IsDBNull(2)) lpdr._numeroChamp=myReaderB.GetInt32(2);
						if(!myReaderB.IsDBNull(3)) lpdr._rensString=myReaderB.GetString(3);
						lpdr._mode=1;
                        iLPIDR._lid.Add(lpdr);
					}
					myReaderB.Close();

					// Memo values are read as strings into the same _rensString member that
					// RensString values use.
					sqlQ="SELECT RensMemo.* FROM RensMemo WHERE (RensMemo.numID="+numIDRens.ToString()+");";
					sqlCommandB=new SqlCommand(sqlQ);
					sqlCommandB.Connection=myConnection;
					myReaderB=sqlCommandB.ExecuteReader();
					while (myReaderB.Read())
					{
						IDRensItem lpdr=new IDRensItem();
						if(!myReaderB.IsDBNull(0)) lpdr._numIDRensItem=myReaderB.GetInt32(0);
						if(!myReaderB.IsDBNull(1)) lpdr._numIDRens=myReaderB.GetInt32(1);
						if(!myReaderB.IsDBNull(2)) lpdr._numeroChamp=myReaderB.GetInt32(2);
						if(!myReaderB.IsDBNull(3)) lpdr._rensString=myReaderB.GetString(3);
						lpdr._mode=1;
                        iLPIDR._lid.Add(lpdr);
					}
					myReaderB.Close();

					// The value column is read with GetInt32. If the stored type is not int,
					// GetInt32 throws, and the method skips RensDate and chargeIDInfosFile.
					sqlQ="SELECT RensNum.* FROM RensNum WHERE (RensNum.numID="+numIDRens.ToString()+");";
					sqlCommandB=new SqlCommand(sqlQ);
					sqlCommandB.Connection=myConnection;
					myReaderB=sqlCommandB.ExecuteReader();
					while (myReaderB.Read())
					{
						IDRensItem lpdr=new IDRensItem();
						if(!myReaderB.IsDBNull(0)) lpdr._numIDRensItem=myReaderB.GetInt32(0);
						if(!myReaderB.IsDBNull(1)) lpdr._numIDRens=myReaderB.GetInt32(1);
						if(!myReaderB.IsDBNull(2)) lpdr._numeroChamp=myReaderB.GetInt32(2);
						if(!myReaderB.IsDBNull(3)) lpdr._rensNum=myReaderB.GetInt32(3);
						lpdr._mode=1;
                        iLPIDR._lid.Add(lpdr);
					}
					myReaderB.Close();myReaderB.Dispose();

					sqlQ="SELECT RensDate.* FROM RensDate WHERE (RensDate.numID="+numIDRens.ToString()+");";
					sqlCommandB=new SqlCommand(sqlQ);
					sqlCommandB.Connection=myConnection;
					myReaderB=sqlCommandB.ExecuteReader();
					while (myReaderB.Read())
					{
						IDRensItem lpdr=new IDRensItem();
						if(!myReaderB.IsDBNull(0)) lpdr._numIDRensItem=myReaderB.GetInt32(0);
						if(!myReaderB.IsDBNull(1)) lpdr._numIDRens=myReaderB.GetInt32(1);
						if(!myReaderB.IsDBNull(2)) lpdr._numeroChamp=myReaderB.GetInt32(2);
						if(!myReaderB.IsDBNull(3)) lpdr._rensDate=myReaderB.GetDateTime(3);
						lpdr._mode=1;
                        iLPIDR._lid.Add(lpdr);
					}
					myReaderB.Close();myReaderB.Dispose();

                    // This runs inside the try while the connection is still open. It runs only if
                    // all four reads succeed, and an exception it throws is also stored in error.
                    chargeIDInfosFile(iLPIDR, realName);				
				}
			}
			catch(Exception e)
			{
           	error=e.Message;
			}
			finally
			{
				// The finally block runs on both success and failure. The state check avoids
				// closing a connection whose Open call failed.
				if(myConnection!=null)
				{
					if(myConnection.State==ConnectionState.Open)
						myConnection.Close();
					myConnection.Dispose();
				}
			}

			// The duration covers everything from the start time to here, including
			// chargeIDInfosFile and the connection cleanup.
			if(TELREVEX.traceDuration)
			{
				int nowTime=Environment.TickCount & Int32.MaxValue;
				nowTime-=startTime;
                TELREVEX.AjouteDebug("chargeID: duration of SQL: "+nowTime.ToString()+"ms");
			}

            return iLPIDR;
		}
        /// <summary>
        /// Applies one change line to RensString on a connection the caller has already opened.
        /// commande 1 deletes the row whose CompteurRens equals numIDRensItem, 2 rewrites its datas
        /// column, and 3 inserts a new row. Any other value does nothing. Exceptions are not caught
        /// here and go to effectueModifsIDSQL.
        /// </summary>
        public void effectueModifsIDStringSQL(ref SqlConnection myConnection,valiseAModifIDLigne vl,ref valiseAModifRes res)
        {
            string sqlQ;
            switch (vl.commande)
            {
                case 1:
                    sqlQ="DELETE FROM RensString WHERE ((CompteurRens)="+vl.numIDRensItem.ToString()+");";
                    SqlCommand sqlCommandB = new SqlCommand(sqlQ);
                    sqlCommandB.Connection=myConnection;
                    sqlCommandB.ExecuteNonQuery();
            
                    break;
                case 2:
                    sqlQ="UPDATE RensString SET [datas]=@datas WHERE (([CompteurRens])="+vl.numIDRensItem.ToString()+");";
                    TELREVEX.AjouteDebug("update effectueModifsIDString:"+sqlQ);
                    sqlCommandB = new SqlCommand(sqlQ);
                    // A null or empty string is stored as an empty string, not as a database NULL.
                    if(vl.str==null || vl.str=="")
                    {
                        sqlCommandB.Parameters.Add("@datas", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        // The parameter size is (Length + 1) * 2. For example, "abc" gives (3 + 1)
                        // * 2 = 8.
                        int inputLength = vl.str.Length;
                        inputLength++;
                        sqlCommandB.Parameters.Add("@datas", SqlDbType.NVarChar,inputLength*2).Value = vl.str;
                    }
                    sqlCommandB.Connection=myConnection;
                    sqlCommandB.ExecuteNonQuery();
                    break;
                case 3:
                    // numID and numeroChamp are written as quoted literals, and the server
                    // converts them to the column types.
                    sqlQ = "INSERT INTO RensString([datas],[numId],[numeroChamp]) VALUES (@datas,";
                    sqlQ=sqlQ + "'" + vl.numID.ToString() + "',";
                    sqlQ=sqlQ + "'" + vl.numeroChamp.ToString() + "');";
                    TELREVEX.AjouteDebug("ajoute effectueModifsIDString:"+sqlQ);
                    sqlCommandB = new SqlCommand(sqlQ);
                    if(vl.str==null || vl.str=="")
                    {
                        sqlCommandB.Parameters.Add("@datas", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int inputLength = vl.str.Length;
                        inputLength++;
                        sqlCommandB.Parameters.Add("@datas", SqlDbType.NVarChar,inputLength*2).Value = vl.str;
                    }
                    sqlCommandB.Connection=myConnection;
                    sqlCommandB.ExecuteNonQuery();
                    // The command object is reused with new text on the same connection.
                    // @@Identity returns the last identity value generated on this connection,
                    // which is the row just inserted.
                    sqlQ = "Select @@Identity";
                    sqlCommandB.CommandText = sqlQ;
                    int key = Convert.ToInt32(sqlCommandB.ExecuteScalar());
                    // The new key is paired with placeDansLID, the item's position given by the
                    // caller. This lets the caller match the returned counter to the item that was
                    // inserted.
                    valiseAModifResLigne val=new valiseAModifResLigne();
                    val.placeDansLID=vl.placeDansLID;
                    val.compteur=key;
                    res.ligne.Add(val);

                    break;
            }
        }

        /// <summary>
        /// Same three commands as the RensString helper, applied to RensMemo with the val column
        /// and the compteur key.
        /// </summary>
        public void effectueModifsIDMemoSQL(ref SqlConnection myConnection,valiseAModifIDLigne vl,ref valiseAModifRes res)
        {
            string sqlQ;
            switch (vl.commande)
            {
                case 1:
                    sqlQ="DELETE FROM RensMemo WHERE ((compteur)="+vl.numIDRensItem.ToString()+");";
                    SqlCommand sqlCommandB = new SqlCommand(sqlQ);
                    sqlCommandB.Connection=myConnection;
                    sqlCommandB.ExecuteNonQuery();
            
                    break;
                case 2:
                    // The log prefix is shared with the RensString helper, so log lines from both
                    // tables read alike.
                    sqlQ="UPDATE RensMemo SET [val]=@val WHERE (([compteur])="+vl.numIDRensItem.ToString()+");";
                    TELREVEX.AjouteDebug("update effectueModifsIDString:"+sqlQ);
                    sqlCommandB = new SqlCommand(sqlQ);
                    if(vl.str==null || vl.str=="")
                    {
                        sqlCommandB.Parameters.Add("@val", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int inputLength = vl.str.Length;
                        inputLength++;
                        sqlCommandB.Parameters.Add("@val", SqlDbType.NVarChar,inputLength*2).Value = vl.str;
                    }
                    sqlCommandB.Connection=myConnection;
                    sqlCommandB.ExecuteNonQuery();
                    break;
                case 3:
                    sqlQ = "INSERT INTO RensMemo([val],[numId],[numeroChamp]) VALUES (@val,";
                    sqlQ=sqlQ + "'" + vl.numID.ToString() + "',";
                    sqlQ=sqlQ + "'" + vl.numeroChamp.ToString() + "');";
                    TELREVEX.AjouteDebug("ajoute effectueModifsIDString:"+sqlQ);
                    sqlCommandB = new SqlCommand(sqlQ);
                    if(vl.str==null || vl.str=="")
                    {
                        sqlCommandB.Parameters.Add("@val", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int inputLength = vl.str.Length;
                        inputLength++;
                        sqlCommandB.Parameters.Add("@val", SqlDbType.NVarChar,inputLength*2).Value = vl.str;
                    }
                    sqlCommandB.Connection=myConnection;
                    sqlCommandB.ExecuteNonQuery();
                    sqlQ = "Select @@Identity";
                    sqlCommandB.CommandText = sqlQ;
                    int key = Convert.ToInt32(sqlCommandB.ExecuteScalar());
                    valiseAModifResLigne val=new valiseAModifResLigne();
                    val.placeDansLID=vl.placeDansLID;
                    val.compteur=key;
                    res.ligne.Add(val);

                    break;
            }
        }

        /// <summary>
        /// RensNum version of the change helper. The number is written as its ToString text inside
        /// quotes rather than through a parameter, and the key column is CompteurRensNum.
        /// </summary>
        public void effectueModifsIDNumSQL(ref SqlConnection myConnection,valiseAModifIDLigne vl,ref valiseAModifRes res)
        {
            string sqlQ;
            switch (vl.commande)
            {
                case 1:
                    sqlQ="DELETE FROM RensNum WHERE ((CompteurRensNum)="+vl.numIDRensItem.ToString()+");";
                    SqlCommand sqlCommandB = new SqlCommand(sqlQ);
                    sqlCommandB.Connection=myConnection;
                    sqlCommandB.ExecuteNonQuery();
            
                    break;
                case 2:
                    sqlQ="UPDATE RensNum SET [val]='" + vl.num.ToString() + "' WHERE (([CompteurRensNum])="+vl.numIDRensItem.ToString()+");";
                    TELREVEX.AjouteDebug("update effectueModifsIDNum:"+sqlQ);
                    sqlCommandB = new SqlCommand(sqlQ);
                    sqlCommandB.Connection=myConnection;
                    sqlCommandB.ExecuteNonQuery();
                    break;
                case 3:
                    // The column order here is val, numId, numeroChamp, and the three literals are
                    // appended in that same order.
                    sqlQ = "INSERT INTO RensNum([val],[numId],[numeroChamp]) VALUES (";
                    sqlQ=sqlQ + "'" + vl.num.ToString() + "',";
                    sqlQ=sqlQ + "'" + vl.numID.ToString() + "',";
                    sqlQ=sqlQ + "'" + vl.numeroChamp.ToString() + "');";
                    TELREVEX.AjouteDebug("ajoute effectueModifsIDNum:"+sqlQ);
                    sqlCommandB = new SqlCommand(sqlQ);
                    sqlCommandB.Connection=myConnection;
                    sqlCommandB.ExecuteNonQuery();
                    sqlQ = "Select @@Identity";
                    sqlCommandB.CommandText = sqlQ;
                    int key = Convert.ToInt32(sqlCommandB.ExecuteScalar());
                    valiseAModifResLigne val=new valiseAModifResLigne();
                    val.placeDansLID=vl.placeDansLID;
                    val.compteur=key;
                    res.ligne.Add(val);

                    break;
            }
        }

        /// <summary>
        /// RensDate version of the change helper. Dates are passed as fixed-format literal text,
        /// and the key column is CompteurRensDate.
        /// </summary>
        public void effectueModifsIDDateSQL(ref SqlConnection myConnection,valiseAModifIDLigne vl,ref valiseAModifRes res)
        {
            string sqlQ;
            switch (vl.commande)
            {
                case 1:
                    sqlQ="DELETE FROM RensDate WHERE ((CompteurRensDate)="+vl.numIDRensItem.ToString()+");";
                    SqlCommand sqlCommandB = new SqlCommand(sqlQ);
                    sqlCommandB.Connection=myConnection;
                    sqlCommandB.ExecuteNonQuery();
            
                    break;
                case 2:
                    // The pattern and culture are fixed, and the ISO 8601 form (with T) is read the
                    // same under any server language, so the string does not depend on culture.
                    string dateISO=vl.date.ToString("yyyy-MM-ddTHH:mm:00", CultureInfo.InvariantCulture);
                    sqlQ="UPDATE RensDate SET [val]='" + dateISO + "' WHERE (([CompteurRensDate])="+vl.numIDRensItem.ToString()+");";
                    TELREVEX.AjouteDebug("update effectueModifsIDDate:"+sqlQ);
                    sqlCommandB = new SqlCommand(sqlQ);
                    sqlCommandB.Connection=myConnection;
                    sqlCommandB.ExecuteNonQuery();
                    break;
                case 3:
                    // The insert uses the same format as the update. Seconds are always written as
                    // 00, so a time of 14:35:47 is stored as 14:35:00.
                    dateISO=vl.date.ToString("yyyy-MM-ddTHH:mm:00", CultureInfo.InvariantCulture);
                    sqlQ = "INSERT INTO RensDate([val],[numId],[numeroChamp]) VALUES (";
                    sqlQ=sqlQ + "'" + dateISO + "',";
                    sqlQ=sqlQ + "'" + vl.numID.ToString() + "',";
                    sqlQ=sqlQ + "'" + vl.numeroChamp.ToString() + "');";
                    TELREVEX.AjouteDebug("ajoute effectueModifsIDDate:"+sqlQ);
                    sqlCommandB = new SqlCommand(sqlQ);
                    sqlCommandB.Connection=myConnection;
                    sqlCommandB.ExecuteNonQuery();
                    sqlQ = "Select @@Identity";
                    sqlCommandB.CommandText = sqlQ;
                    int key = Convert.ToInt32(sqlCommandB.ExecuteScalar());
                    valiseAModifResLigne val=new valiseAModifResLigne();
                    val.placeDansLID=vl.placeDansLID;
                    val.compteur=key;
                    res.ligne.Add(val);

                    break;
            }
        }

        /// <summary>
        /// Returns null when vAM, its list, or the list's contents are missing or empty. Otherwise
        /// it returns a result with one line per successful insert. No transaction wraps the loop,
        /// so changes applied before an exception stay in the database, and the result still holds
        /// the keys collected up to that point.
        /// </summary>
        public valiseAModifRes effectueModifsIDSQL(valiseAModifID vAM)
        {
            valiseAModifRes valRes=new valiseAModifRes();
            TELREVEX.AjouteDebug("effectueModifsID");
            if(vAM==null || vAM.val==null || vAM.val.Count==0) return null;
            SqlConnection myConnection = null;
			int startTime=Environment.TickCount & Int32.MaxValue;
            try
			{
				myConnection=new SqlConnection(myConnectionString);
				if(myConnection!=null)
				{
					myConnection.Open();
					
                    // Lines are applied in list order on one connection. The first exception stops
                    // the loop, and the remaining lines are not applied.
                    for(int ti=0;ti<vAM.val.Count;ti++)
                    {
                        valiseAModifIDLigne val=vAM.val[ti];
                        // typeChamp 1 is String, 2 is Num, 3 is Memo and 5 is Date. Any other
                        // value, 4 included, is skipped silently. This numbering differs from the
                        // one used by vireIDRensFieldWindowSQL.
                        switch(val.typeChamp)
                        {
                            case 1:
                                effectueModifsIDStringSQL(ref myConnection,val,ref valRes);
                                break;
                            case 2: // Num
                                effectueModifsIDNumSQL(ref myConnection,val,ref valRes);
                                break;
                            case 3: // Memo
                                effectueModifsIDMemoSQL(ref myConnection,val,ref valRes);
                                break;
                            case 5:// Date
                                effectueModifsIDDateSQL(ref myConnection,val,ref valRes);
                                break;
                        }
                    }
				}
			}
			catch(Exception e)
			{
           		error=e.Message;
                TELREVEX.AjouteDebug(error);
			}
			finally
			{
				if(myConnection!=null)
				{
					if(myConnection.State==ConnectionState.Open)
						myConnection.Close();
					myConnection.Dispose();
				}
			}
			// Elapsed time covers opening the connection, the whole loop and cleanup.
			if(TELREVEX.traceDuration)
			{
				int nowTime=Environment.TickCount & Int32.MaxValue;
				nowTime-=startTime;
                TELREVEX.AjouteDebug("effectueModifsID: duration of SQL: "+nowTime.ToString()+"ms");
			}

            TELREVEX.AjouteDebug("effectueModifsID fin");
            return valRes;
		}

        /// <summary>
        /// Writes one RensListeTable row. Action 2 deletes by CompteurLR, 0 updates Nom and ordre,
        /// and 1 inserts and then stores the new identity back into vl.CompteurLR. Any other Action
        /// does nothing.
        /// </summary>
        public void effectueModifsIDListesWindowSQL(ref SqlConnection myConnection,valiseAModifIDListe1 vl)
        {
            string sqlQ;
            switch (vl.Action)
            {
                case 2:
                    sqlQ="DELETE FROM RensListeTable WHERE ((CompteurLR)="+vl.CompteurLR.ToString()+");";
                    SqlCommand sqlCommandB = new SqlCommand(sqlQ);
                    sqlCommandB.Connection=myConnection;
                    sqlCommandB.ExecuteNonQuery();
                    break;
                case 0:
                    // Nom is passed as a parameter, while ordre is written as quoted literal text.
                    sqlQ="UPDATE RensListeTable SET [Nom]=@Nom,[ordre]='" + vl.ordre.ToString() + "'";;
                    sqlQ=sqlQ + " WHERE (([CompteurLR])="+vl.CompteurLR.ToString()+");";
                    TELREVEX.AjouteDebug("update effectueModifsIDString:"+sqlQ);
                    sqlCommandB = new SqlCommand(sqlQ);

                    if(vl.Nom==null || vl.Nom=="")
                    {
                        sqlCommandB.Parameters.Add("@Nom", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int inputLength = vl.Nom.Length;
                        inputLength++;
                        sqlCommandB.Parameters.Add("@Nom", SqlDbType.NVarChar,inputLength*2).Value = vl.Nom;
                    }
                    sqlCommandB.Connection=myConnection;
                    sqlCommandB.ExecuteNonQuery();
            
                    break;
                case 1:
                    // numeroListe must already hold the key of the owning RensListeDef row.
                    // effectueModifsIDDefWindowSQL sets it for child rows before calling this
                    // helper.
                    sqlQ = "INSERT INTO RensListeTable([Nom],[numeroListe],[ordre]) VALUES (@Nom,";
                    sqlQ=sqlQ + "'" + vl.numeroListe.ToString() + "',";
                    sqlQ=sqlQ + "'" + vl.ordre.ToString() + "');";
                    TELREVEX.AjouteDebug("ajoute effectueModifsIDString:"+sqlQ);
                    sqlCommandB = new SqlCommand(sqlQ);
                    if(vl.Nom==null || vl.Nom=="")
                    {
                        sqlCommandB.Parameters.Add("@Nom", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int inputLength = vl.Nom.Length;
                        inputLength++;
                        sqlCommandB.Parameters.Add("@Nom", SqlDbType.NVarChar,inputLength*2).Value = vl.Nom;
                    }
                    sqlCommandB.Connection=myConnection;
                    sqlCommandB.ExecuteNonQuery();
                    sqlQ = "Select @@Identity";
                    sqlCommandB.CommandText = sqlQ;
                    // The new key goes into vl.CompteurLR, so the caller's object carries the
                    // counter after an insert.
                    vl.CompteurLR=Convert.ToInt32(sqlCommandB.ExecuteScalar());

                    break;
            }
        }

        /// <summary>
        /// Writes one RensListeDef row using the same Action codes: 2 deletes, 0 updates
        /// designation, type, defaultValue and classement, and 1 inserts. On insert, the row's
        /// children are written as well.
        /// </summary>
        public void effectueModifsIDDefWindowSQL(ref SqlConnection myConnection,valiseAModifIDListe vl)
        {
            string sqlQ;
            switch (vl.Action)
            {
                case 2:
                    sqlQ="DELETE FROM RensListeDef WHERE ((CompteurLRD)="+vl.CompteurLRD.ToString()+");";
                    SqlCommand sqlCommandB = new SqlCommand(sqlQ);
                    sqlCommandB.Connection=myConnection;
                    sqlCommandB.ExecuteNonQuery();
                    break;
                case 0:
                    // Only designation goes through a parameter. The other three values are
                    // written as quoted text built with ToString.
                    sqlQ="UPDATE RensListeDef SET [designation]=@designation,[type]='" + vl.type.ToString() + "'";
                    sqlQ=sqlQ+",[defaultValue]='" + vl.defaultValue.ToString() + "',[classement]='" + vl.classement.ToString() + "'";
                    sqlQ=sqlQ + " WHERE (([CompteurLRD])="+vl.CompteurLRD.ToString()+");";
                    TELREVEX.AjouteDebug("update effectueModifsIDString:"+sqlQ);
                    sqlCommandB = new SqlCommand(sqlQ);
                    if(vl.designation==null || vl.designation=="")
                    {
                        sqlCommandB.Parameters.Add("@designation", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int inputLength = vl.designation.Length;
                        inputLength++;
                        sqlCommandB.Parameters.Add("@designation", SqlDbType.NVarChar,inputLength*2).Value = vl.designation;
                    }
                    sqlCommandB.Connection=myConnection;
                    sqlCommandB.ExecuteNonQuery();
            
                    break;
                case 1:
                    sqlQ = "INSERT INTO RensListeDef([designation],[numeroListe],[type],[defaultValue],[classement]) VALUES (@designation,";
                    sqlQ=sqlQ + "'" + vl.numeroListe.ToString() + "',";
                    sqlQ=sqlQ + "'" + vl.type.ToString() + "',";
                    sqlQ=sqlQ + "'" + vl.defaultValue.ToString() + "',";
                    sqlQ=sqlQ + "'" + vl.classement.ToString() + "');";
                    TELREVEX.AjouteDebug("ajoute effectueModifsIDString:"+sqlQ);
                    sqlCommandB = new SqlCommand(sqlQ);
                    if(vl.designation==null || vl.designation=="")
                    {
                        sqlCommandB.Parameters.Add("@designation", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int inputLength = vl.designation.Length;
                        inputLength++;
                        sqlCommandB.Parameters.Add("@designation", SqlDbType.NVarChar,inputLength*2).Value = vl.designation;
                    }
                    sqlCommandB.Connection=myConnection;
                    sqlCommandB.ExecuteNonQuery();
                    sqlQ = "Select @@Identity";
                    sqlCommandB.CommandText = sqlQ;
                    // The new key must be read before the loop below, because every child row uses
                    // it as its numeroListe.
                    vl.CompteurLRD=Convert.ToInt32(sqlCommandB.ExecuteScalar());
                    if(vl.vAL_vAL1!=null && vl.vAL_vAL1.Count>0)
                    {
                        // Each child row is handed to the list helper with the new key. Its own
                        // Action still decides what happens, so a child marked 0 or 2 is updated
                        // or deleted rather than inserted.
                        for(int o=0;o<vl.vAL_vAL1.Count;o++)
                        {
                            valiseAModifIDListe1 val=vl.vAL_vAL1[o];
                            val.numeroListe=vl.CompteurLRD;
                            effectueModifsIDListesWindowSQL(ref myConnection,val);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Deletes every stored value of field number compteur from the value table chosen by tc: 0
        /// is RensString, 1 to 3 are RensNum, 4 is RensMemo and 5 is RensDate. Codes 41 to 79 are
        /// first mapped to 1 and codes 101 to 139 to 0. For example, tc 50 clears RensNum and tc
        /// 120 clears RensString, while tc 40 or 80 match no case and delete nothing.
        /// </summary>
        public void vireIDRensFieldWindowSQL(ref SqlConnection myConnection,int tc,int compteur)
        {
            if(tc>40 && tc<80) tc=1;
            if(tc>100 && tc<140) tc=0;
            string sqlQ;
            switch (tc)
            {
                case 0:
                    sqlQ="DELETE FROM RensString WHERE ((numeroChamp)="+compteur.ToString()+");";
                    SqlCommand sqlCommandB = new SqlCommand(sqlQ);
                    sqlCommandB.Connection=myConnection;
                    sqlCommandB.ExecuteNonQuery();
                    break;
                case 1:
                case 2:
                case 3:
                    
                    sqlQ="DELETE FROM RensNum WHERE ((numeroChamp)="+compteur.ToString()+");";
                    sqlCommandB = new SqlCommand(sqlQ);
                    sqlCommandB.Connection=myConnection;
                    sqlCommandB.ExecuteNonQuery();
                    break;
                case 4:
                    
                    sqlQ="DELETE FROM RensMemo WHERE ((numeroChamp)="+compteur.ToString()+");";
                    sqlCommandB = new SqlCommand(sqlQ);
                    sqlCommandB.Connection=myConnection;
                    sqlCommandB.ExecuteNonQuery();
                    break;
                case 5:
                    
                    sqlQ="DELETE FROM RensDate WHERE ((numeroChamp)="+compteur.ToString()+");";
                    sqlCommandB = new SqlCommand(sqlQ);
                    sqlCommandB.Connection=myConnection;
                    sqlCommandB.ExecuteNonQuery();
                    break;
            }
        }

        /// <summary>
        /// Writes one RensFields definition row. Action 2 deletes it along with all its values, 0
        /// updates it, and 1 inserts it and stores the new identity in vl.CompteurNomsChamps.
        /// </summary>
        public void effectueModifsIDRensFieldWindowSQL(ref SqlConnection myConnection,valiseAModifIDRens vl)
        {
            string sqlQ;
            switch (vl.Action)
            {
                case 2:
                    sqlQ="DELETE FROM RensFields WHERE ((CompteurNomsChamps)="+vl.CompteurNomsChamps.ToString()+");";
                    SqlCommand sqlCommandB = new SqlCommand(sqlQ);
                    sqlCommandB.Connection=myConnection;
                    sqlCommandB.ExecuteNonQuery();

                    // The values are removed after the definition row, using the current typeChamp
                    // to choose the value table.
                    vireIDRensFieldWindowSQL(ref myConnection,vl.typeChamp,vl.CompteurNomsChamps);

                    break;
                case 0:
                    // paramSEI is written on update, as on insert below.
                    sqlQ="UPDATE RensFields SET [nomChamp]=@nomChamp,[paramSEI]=@paramSEI,[typeChamp]='" + vl.typeChamp.ToString() + "'";
                    sqlQ=sqlQ+",[ordreChamp]='" + vl.ordreChamp.ToString() + "',[typeCategorieID]='" + vl.typeCategorieID.ToString() + "'";
                    sqlQ=sqlQ + " WHERE (([CompteurNomsChamps])="+vl.CompteurNomsChamps.ToString()+");";
                    TELREVEX.AjouteDebug("update effectueModifsIDRensField:"+sqlQ);
                    sqlCommandB = new SqlCommand(sqlQ);
                    if(vl.nomsChamp==null || vl.nomsChamp=="")
                    {
                        sqlCommandB.Parameters.Add("@nomChamp", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int inputLength = vl.nomsChamp.Length;
                        inputLength++;
                        sqlCommandB.Parameters.Add("@nomChamp", SqlDbType.NVarChar,inputLength*2).Value = vl.nomsChamp;
                    }
                    if(vl.paramSEI==null || vl.paramSEI=="")
                    {
                        sqlCommandB.Parameters.Add("@paramSEI", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int inputLength = vl.paramSEI.Length;
                        inputLength++;
                        sqlCommandB.Parameters.Add("@paramSEI", SqlDbType.NVarChar,inputLength*2).Value = vl.paramSEI;
                    }

                    sqlCommandB.Connection=myConnection;
                    sqlCommandB.ExecuteNonQuery();

                    // When the field type changes, values stored under the old type are deleted,
                    // not converted. For example, oldTypeChamp 5 with a new typeChamp of 4 clears
                    // this field's RensDate rows, and RensMemo starts empty for it.
                    if(vl.typeChamp!=vl.oldTypeChamp)
                {
                    vireIDRensFieldWindowSQL(ref myConnection,vl.oldTypeChamp,vl.CompteurNomsChamps);
                }
                    
                    break;
                case 1:
                    // nomChamp and paramSEI are passed as parameters. typeChamp, ordreChamp and
                    // typeCategorieID are written as quoted literals.
                    sqlQ = "INSERT INTO RensFields([nomChamp],[paramSEI],[typeChamp],[ordreChamp],[typeCategorieID]) VALUES (@nomChamp,@paramSEI,";
                    sqlQ=sqlQ + "'" + vl.typeChamp.ToString() + "',";
                    sqlQ=sqlQ + "'" + vl.ordreChamp.ToString() + "',";
                    sqlQ=sqlQ + "'" + vl.typeCategorieID.ToString() + "');";
                    TELREVEX.AjouteDebug("ajoute effectueModifsIDString:"+sqlQ);
                    sqlCommandB = new SqlCommand(sqlQ);
                    if(vl.nomsChamp==null || vl.nomsChamp=="")
                    {
                        sqlCommandB.Parameters.Add("@nomChamp", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int inputLength = vl.nomsChamp.Length;
                        inputLength++;
                        sqlCommandB.Parameters.Add("@nomChamp", SqlDbType.NVarChar,inputLength*2).Value = vl.nomsChamp;
                    }
                    if(vl.paramSEI==null || vl.paramSEI=="")
                    {
                        sqlCommandB.Parameters.Add("@paramSEI", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int inputLength = vl.paramSEI.Length;
                        inputLength++;
                        sqlCommandB.Parameters.Add("@paramSEI", SqlDbType.NVarChar,inputLength*2).Value = vl.paramSEI;
                    }
                    sqlCommandB.Connection=myConnection;
                    sqlCommandB.ExecuteNonQuery();
                    sqlQ = "Select @@Identity";
                    sqlCommandB.CommandText = sqlQ;
                    vl.CompteurNomsChamps=Convert.ToInt32(sqlCommandB.ExecuteScalar());

                    break;
            }
        }

        /// <summary>
        /// Applies each field-definition change in va.vAL, in order, on one connection. It returns
        /// without touching the database when the list is null or empty. The first exception stops
        /// the loop and is stored in error, and changes already applied stay in place.
        /// </summary>
        public void sauveIDRensFieldWindowSQL(valiseAModifIDRensDef va)
        {
            if(va==null || va.vAL==null || va.vAL.Count==0) return;
            SqlConnection myConnection = null;
			int startTime=Environment.TickCount & Int32.MaxValue;
            try
			{
				myConnection=new SqlConnection(myConnectionString);
				if(myConnection!=null)
				{
					myConnection.Open();
					
                    for(int ti=0;ti<va.vAL.Count;ti++)
                    {
                        effectueModifsIDRensFieldWindowSQL(ref myConnection,va.vAL[ti]);
                    }
				}
			}
			catch(Exception e)
			{
           		error=e.Message;
                TELREVEX.AjouteDebug(error);
			}
			finally
			{
				if(myConnection!=null)
				{
					if(myConnection.State==ConnectionState.Open)
						myConnection.Close();
					myConnection.Dispose();
				}
			}
			if(TELREVEX.traceDuration)
			{
				int nowTime=Environment.TickCount & Int32.MaxValue;
				nowTime-=startTime;
                TELREVEX.AjouteDebug("sauveIDRensFieldWindow: duration of SQL: "+nowTime.ToString()+"ms");
			}

            TELREVEX.AjouteDebug("effectueModifsID fin");
            
		}

        /// <summary>
        /// Both lists must be non-null, but either may be empty. Definitions in vAL, together with
        /// the children they insert, are written first, followed by the standalone list rows in
        /// vAL1, all on one connection. The first exception stops both loops.
        /// </summary>
        public void sauveIDListesWindowSQL(valiseAModifIDListeDef va)
        {
            if(va==null || va.vAL==null  || va.vAL1==null) return;
            SqlConnection myConnection = null;
			int startTime=Environment.TickCount & Int32.MaxValue;
            try
			{
				myConnection=new SqlConnection(myConnectionString);
				if(myConnection!=null)
				{
					myConnection.Open();
					
                    for(int ti=0;ti<va.vAL.Count;ti++)
                    {
                        effectueModifsIDDefWindowSQL(ref myConnection,va.vAL[ti]);
                    }
                    for(int ti=0;ti<va.vAL1.Count;ti++)
                    {
                        effectueModifsIDListesWindowSQL(ref myConnection,va.vAL1[ti]);
                    }
				}
			}
			catch(Exception e)
			{
           		error=e.Message;
                TELREVEX.AjouteDebug(error);
			}
			finally
			{
				if(myConnection!=null)
				{
					if(myConnection.State==ConnectionState.Open)
						myConnection.Close();
					myConnection.Dispose();
				}
			}
			if(TELREVEX.traceDuration)
			{
				int nowTime=Environment.TickCount & Int32.MaxValue;
				nowTime-=startTime;
                TELREVEX.AjouteDebug("sauveIDListesWindow: duration of SQL: "+nowTime.ToString()+"ms");
			}

            TELREVEX.AjouteDebug("effectueModifsID fin");
            
		}

    /// <summary>
    /// Converts text to int, returning 0 for null, empty or unparsable input. Int32.Parse follows
    /// the current culture and throws on fractions and out-of-range values, and the catch turns
    /// those into 0. For example, "42" gives 42, while "12.5", "abc" and "3000000000" all give 0,
    /// so a stored "0" cannot be told apart from a failure.
    /// </summary>
    public int myIntParse(string source)
        {
            int r;
            if(source==null || source=="") r=0;
            else
            {
                try
                {
                    r=Int32.Parse(source);
                }
                catch
                {
                    r=0;
                }
            }
            return(r);
        }
		#region DB_misc

		/// <summary>
		/// Builds both connection strings from TELREVEX.typeDB: 1 is SQL Server Compact using the
		/// file in dataSource, 2 is SQL Server, and any other value is a Jet OLE DB file.
		/// </summary>
		public TVToolsLocalDatabase(masterTELREVEXClass TELREVEX1,string dataSource,string fromWho1)
		{
			TELREVEX = TELREVEX1;
            fromWho = fromWho1;
            string pr="";
            string pass="<database-password>";

				// typeDB chooses the connection string form. Only the CE and SQLSERVER cases are
				// named, and every other value falls to the Jet OLE DB form.
				switch(TELREVEX.typeDB)
				{
					case TVTACCESS.CE:
				myConnectionString="Data Source="+dataSource+";Persist Security Info=false;password="+pass+";";
				myConnectionStringRead=myConnectionString;
				
						break;
					case TVTACCESS.SQLSERVER:
				myConnectionString = "Data Source = "+dataSource;
						// An empty sqlOptions selects Windows authentication through
						// Trusted_Connection. Otherwise the options text is inserted verbatim in
						// its place. The catalog is sqlPrefix followed by "_TVTools", or "TVTools"
						// when there is no prefix. For example, data source SRV with prefix A and
						// no options gives "Data Source = SRV; Trusted_Connection = true; Initial
						// Catalog = A_TVTools".
						if(TELREVEX.sqlOptions=="")
                {
                    if(TELREVEX.sqlPrefix!="")
                {
                    myConnectionString=myConnectionString+"; Trusted_Connection = true; Initial Catalog = "+TELREVEX.sqlPrefix+"_TVTools";
                }
                    else
                {
                    myConnectionString+="; Trusted_Connection = true; Initial Catalog = TVTools";
                }
                }
                    else
                {
                    if(TELREVEX.sqlPrefix!="")
                {
                    myConnectionString=myConnectionString+";"+TELREVEX.sqlOptions+"; Initial Catalog = "+TELREVEX.sqlPrefix+"_TVTools";
                }
                    else
                {
                    myConnectionString=myConnectionString+";"+TELREVEX.sqlOptions+"; Initial Catalog = TVTools";
                }
                }
				myConnectionStringRead=myConnectionString;
				
						break;
					default: //MS access
        // The read and write strings are built from identical text, so both open the same file
        // with the same provider.
        pr="Microsoft.Jet.OLEDB.4.0";

				myConnectionString="Provider="+pr+";Data Source="+dataSource+";Persist Security Info=false;Jet OLEDB:Database Password="+pass+";";
				myConnectionStringRead="Provider="+pr+";Data Source="+dataSource+";Persist Security Info=false;Jet OLEDB:Database Password="+pass+";";
				
				break;
				}
			
			// After construction, error is null rather than empty until a method stores a failure
			// message.
			error=null;
			ok=0;

		}
		~TVToolsLocalDatabase() {
            
		}
        /// <summary>
        /// Dispatches on typeDB to the CE or SQL Server repair routine and returns its text. Any
        /// other database type returns an empty string without doing any work.
        /// </summary>
        public string repairDatabase(bool mode) {
            switch(TELREVEX.typeDB)
				{
					case TVTACCESS.CE:
						return repairDatabaseCE(mode);
						
					case TVTACCESS.SQLSERVER:
						return repairDatabaseSQL(mode);
						
				}
            return "";
		}
        /// <summary>
        /// Dispatches on typeDB in the same way as repairDatabase. Any type other than CE or
        /// SQLSERVER gets an empty string and no schema update.
        /// </summary>
        public string updateDatabaseDefinition()
        {
            switch(TELREVEX.typeDB)
				{
					case TVTACCESS.CE:
						return updateDatabaseDefinitionCE();
						
					case TVTACCESS.SQLSERVER:
						return updateDatabaseDefinitionSQL();
						
				}
            return "";
        }
    #endregion
    }
}
