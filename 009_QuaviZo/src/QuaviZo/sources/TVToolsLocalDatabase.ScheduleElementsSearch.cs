/*
 * Reads, writes and deletes schedules, their elements and the elements' items through OLE DB, and
 * runs multi-query searches over the same database. Each schedule row owns element rows through
 * ScheduleID, and each element owns item rows through SEID. New rows get their autonumber key back
 * through Select @@Identity on the same command. The ...OuCree helpers choose insert or update
 * from that key. effectueModifs drives these helpers on one connection, writing parents before
 * children so fresh keys flow down, and deletes last. The public entry points hand off to CE or
 * SQL variants when TVT.typeDB is 1 or 2; otherwise they open and release their own connection.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;

namespace QuaviZo.sources {
	public partial class TVToolsLocalDatabase {

		#region Ajout & Modif DB Part
		/// <summary>
		/// Inserts s as a new Schedules row and writes the generated key back into s.CompteurS.
		/// Only SName travels as a parameter; the two dates become #...# literals and the other
		/// fields are inlined as quoted text.
		/// </summary>
		public void creeSchedule(ref OleDbConnection myConnection, ref Schedule s)
		{
			string myCommande;
			OleDbCommand myOleCommand;
		
			// The format stops at minutes, so seconds and fractions of SDay and SDValid are not
			// stored and a value read back lands on the whole minute.
			string SDate=s.SDay.ToString("yyyy-MM-dd HH:mm");
			string SDate2=s.SDValid.ToString("yyyy-MM-dd HH:mm");
		
			myCommande  = "INSERT INTO Schedules([SName],[SDay],[SDefaultSchedule],[SType],[SDValid],[SLevel]) VALUES (";
			myCommande += "?,";	
			myCommande += "#"+SDate+"#,";	
			myCommande += "'"+s.SDefaultSchedule.ToString()+"',";
			myCommande += "'"+s.SType.ToString()+"',";
			myCommande += "#"+SDate2+"#,";	
			myCommande += "'"+s.SLevel.ToString()+"');";

			TVT.AjouteDebug("creeSchedule:" + myCommande);
			// Done before binding so the parameter carries an empty string instead of null.
			if (s.SName==null) s.SName="";
			myOleCommand = new OleDbCommand(myCommande);
		
		// OLE DB parameters bind by position, not by name, so this one fills the single ? in the
		// VALUES list.
		myOleCommand.Parameters.Add( "@SName", OleDbType.Char,50).Value = s.SName;
			myOleCommand.Connection = myConnection;
			myOleCommand.ExecuteNonQuery();

			// @@Identity gives the last autonumber created on this connection, so it has to run
			// right after the insert on the same connection; the cast expects an int key.
			myCommande = "Select @@Identity";
			myOleCommand.CommandText = myCommande;
			s.CompteurS = (int)myOleCommand.ExecuteScalar();
			myOleCommand.Dispose();	

		}

		/// <summary>
		/// Rewrites every stored field of the row whose CompteurS matches s; a key with no matching
		/// row changes nothing, and the key itself is never written.
		/// </summary>
		public void updateSchedule(ref OleDbConnection myConnection, ref Schedule s)
		{
			string myCommande;
			
			string SDate=s.SDay.ToString("yyyy-MM-dd HH:mm");
			string SDate2=s.SDValid.ToString("yyyy-MM-dd HH:mm");
		
			myCommande  = "UPDATE Schedules SET Schedules.[SName]=?,";
			myCommande += " Schedules.[SDay]=#"+SDate+"#,";	
			myCommande += " Schedules.[SDefaultSchedule]='"+s.SDefaultSchedule.ToString()+"',";	
			myCommande += " Schedules.[SType]='"+s.SType.ToString()+"',";
			myCommande += " Schedules.[SDValid]=#"+SDate2+"#,";	
			myCommande += " Schedules.[SLevel]='"+s.SLevel.ToString()+"'";
			// The key goes into WHERE as a bare number while the numeric fields in SET are quoted
			// text, as in creeSchedule.
			myCommande += " WHERE ((Schedules.CompteurS)="+s.CompteurS.ToString()+");";

			TVT.AjouteDebug("updateSchedule:" + myCommande);
			if (s.SName==null) s.SName="";
			OleDbCommand myOleCommand = new OleDbCommand(myCommande);
		
		myOleCommand.Parameters.Add( "@SName", OleDbType.Char,50).Value = s.SName;
			myOleCommand.Connection = myConnection;
			myOleCommand.ExecuteNonQuery();
			myOleCommand.Dispose();	

		}

		/// <summary>
		/// A CompteurS of zero marks a schedule not yet stored; any other value is updated without
		/// first checking that the row exists, unlike the element and item variants below.
		/// </summary>
		public void updateScheduleOuCree(ref OleDbConnection myConnection, ref Schedule s)
		{
			if (s.CompteurS==0)
				creeSchedule(ref myConnection, ref s);
					else 
				updateSchedule(ref myConnection, ref s);
		}

		/// <summary>
		/// Deletes a schedule together with all its elements and their items; a key of zero is
		/// treated as never stored and ignored.
		/// </summary>
		public void detruitSchedule(ref OleDbConnection myConnection, int compteurS) {
			if (compteurS==0) return;

			OleDbDataReader myReader;
			
			TVT.AjouteDebug("doit detruire Schedule Compteur:"+compteurS.ToString()); 
		

			// Lecture des SElement
			OleDbCommand MyCommand = new OleDbCommand("SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)="+compteurS.ToString()+"));");
			MyCommand.Connection = myConnection;
			myReader = MyCommand.ExecuteReader();

			// Element keys are gathered first because once the ScheduleElements rows are gone
			// nothing is left to find which item rows belonged to this schedule.
			List<int> l=new List<int>();

			while (myReader.Read()) {	
				SElement se = readSElement(myReader);
				l.Add(se.CompteurSE);
			}
			// The reader must be closed before the delete commands run on the same connection.
			myReader.Close();
			myReader.Dispose();


			// Suppression des EIItems
			if (l.Count > 0) {
				for (int i=0; i<l.Count;i++) {
					// One DELETE per element: a schedule with elements 7 and 9 runs two item
					// deletes, then one element delete, then one schedule delete.
					string myCommande = "DELETE * FROM ScheduleElementItems WHERE ((SEID)="+l[i].ToString()+");";
					OleDbCommand myOleCommandDel = new OleDbCommand(myCommande);
					myOleCommandDel.Connection = myConnection;
    				myOleCommandDel.ExecuteNonQuery();
					myOleCommandDel.Dispose();	
				}
			}
			// Suppression des SElement
			string myCommande2 = "DELETE * FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)="+compteurS.ToString()+"));";
			OleDbCommand myOleCommandDel2 = new OleDbCommand(myCommande2);
			myOleCommandDel2.Connection = myConnection;
    		myOleCommandDel2.ExecuteNonQuery();
			myOleCommandDel2.Dispose();	

			// Suppression des Schedule
			string myCommande3 = "DELETE * FROM Schedules WHERE ((CompteurS)="+compteurS.ToString()+");";
			OleDbCommand myOleCommandDel3 = new OleDbCommand(myCommande3);
			myOleCommandDel3.Connection = myConnection;
    		myOleCommandDel3.ExecuteNonQuery();
			myOleCommandDel3.Dispose();	            	
		}

		/// <summary>
		/// Maps the current row by column position, so it relies on the column order that SELECT
		/// ScheduleElements.* returns; a NULL column leaves that field as new SElement() set it.
		/// </summary>
		public SElement readSElement(OleDbDataReader myReader)
		{
			SElement s = new SElement();

			if (!myReader.IsDBNull(0))  s.CompteurSE = myReader.GetInt32(0);
			if (!myReader.IsDBNull(1))  s.SEName = myReader.GetString(1);			
			if (!myReader.IsDBNull(2))  s._StartTime = myReader.GetDateTime(2);
			if (!myReader.IsDBNull(3))  s._EndTime = myReader.GetDateTime(3);
			if (!myReader.IsDBNull(4))  s.ScheduleID = myReader.GetInt32(4);
			if (!myReader.IsDBNull(5))  s.paramSE = myReader.GetString(5);
			return s;
		}

		/// <summary>
		/// Appends, without clearing, this schedule's elements to s.sel in StartTime order, then
		/// loads each element's items.
		/// </summary>
		public void readAllSElementOfSchedule(ref OleDbConnection myConnection, Schedule s) {
			OleDbDataReader myReader;

			OleDbCommand MyCommand = new OleDbCommand("SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)="+s.CompteurS.ToString()+")) ORDER BY ScheduleElements.StartTime;");
			MyCommand.Connection = myConnection;
			myReader = MyCommand.ExecuteReader();

			while (myReader.Read()) {	

				SElement se = readSElement(myReader);
				s.sel.Add(se);
			}
			myReader.Close();
			myReader.Dispose();
			// for each sel do read all SEitem
			if (s.sel.Count > 0) {
				// Items are fetched only after the element reader is closed, one query per
				// element, because the same connection is reused for each.
				for (int i=0; i<s.sel.Count;i++) {
					readAllSEItemOfSElement(ref myConnection, s.sel[i]);
				}
			}
		}

		/// <summary>
		/// Inserts se under se.ScheduleID and stores its new key in se.CompteurSE; SEName and
		/// paramSE fill the two ? markers in the order they are added.
		/// </summary>
		public void creeSElement(ref OleDbConnection myConnection, ref SElement se)
		{
			string myCommande;
			
			string SDate=se._StartTime.ToString("yyyy-MM-dd HH:mm");
			string SDate2=se._EndTime.ToString("yyyy-MM-dd HH:mm");
		
			myCommande  = "INSERT INTO ScheduleElements([SEName],[StartTime],[EndTime],[ScheduleID],[paramSE]) VALUES (";
			myCommande += "?,";	
			myCommande += "#"+SDate+"#,";	
			myCommande += "#"+SDate2+"#,";	
			myCommande += "'"+se.ScheduleID.ToString()+"',";
			myCommande += "?);";

			TVT.AjouteDebug("creeSElement:" + myCommande);
			if (se.SEName==null) se.SEName="";
			if (se.paramSE==null) se.paramSE="";
			OleDbCommand myOleCommand = new OleDbCommand(myCommande);
		
			myOleCommand.Parameters.Add( "@SEName", OleDbType.Char,50).Value = se.SEName;
			if ((se.paramSE == null) || (se.paramSE == "")) myOleCommand.Parameters.Add( "@paramSE", OleDbType.Char,255).Value = "";
			else {
				 //use Unicode
				 int i=se.paramSE.Length;
				 // The declared size is twice the length plus one, two bytes per character: a
				 // 10-character paramSE gets (10 + 1) * 2 = 22, while an empty one is bound with
				 // size 255.
				 i++;
				 myOleCommand.Parameters.Add( "@paramSE", OleDbType.Char,i*2).Value = se.paramSE;
			}

			myOleCommand.Connection = myConnection;
			myOleCommand.ExecuteNonQuery();

			myCommande = "Select @@Identity";
			myOleCommand.CommandText = myCommande;
			se.CompteurSE = (int)myOleCommand.ExecuteScalar();
			myOleCommand.Dispose();	

		}
		/// <summary>
		/// Updates name, times and paramSE of the row keyed by se.CompteurSE; ScheduleID is not in
		/// the SET list, so the element stays under its current schedule, and a null paramSE is
		/// bound as an empty string.
		/// </summary>
		public void updateSElement(ref OleDbConnection myConnection, ref SElement se)
		{
			string myCommande;
			
			string SDate=se._StartTime.ToString("yyyy-MM-dd HH:mm");
			string SDate2=se._EndTime.ToString("yyyy-MM-dd HH:mm");
		
			myCommande  = "UPDATE ScheduleElements SET [SEName]=?,";
			myCommande += " [StartTime]=#"+SDate+"#,";	
			myCommande += " [EndTime]=#"+SDate2+"#,";
			myCommande += " [paramSE]=?";
			myCommande += " WHERE (([CompteurSE])="+se.CompteurSE.ToString()+");";

			TVT.AjouteDebug("updateSElement:" + myCommande);
			if (se.SEName == null) se.SEName="";
			OleDbCommand myOleCommand = new OleDbCommand(myCommande);
		
			myOleCommand.Parameters.Add( "@SEName", OleDbType.Char,50).Value = se.SEName;
			if ((se.paramSE == null) || (se.paramSE == "")) myOleCommand.Parameters.Add( "@paramSE", OleDbType.Char,255).Value = "";
			else {
				 //use Unicode
				 int i=se.paramSE.Length;
				 i++;
				 myOleCommand.Parameters.Add( "@paramSE", OleDbType.Char,i*2).Value = se.paramSE;
			}
			myOleCommand.Connection = myConnection;
			myOleCommand.ExecuteNonQuery();
			myOleCommand.Dispose();	

		}
		/// <summary>
		/// A zero CompteurSE means a new element, attached to scheduleID before the insert. A
		/// non-zero key is looked up first: an existing row is updated, a missing one is inserted
		/// with se's own ScheduleID rather than scheduleID and a fresh key that replaces
		/// se.CompteurSE.
		/// </summary>
		public void updateSElementOuCree(ref OleDbConnection myConnection, ref SElement se, int scheduleID)
		{
			if (se.CompteurSE==0)
			{
				se.ScheduleID=scheduleID;
				creeSElement(ref myConnection, ref se);
			}
			else 
			{
				// We test if the record exist
				string myCommande;
				myCommande = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.CompteurSE)="+se.CompteurSE.ToString()+"));";
				OleDbCommand myOleCommand = new OleDbCommand(myCommande);
				myOleCommand.Connection = myConnection;
				OleDbDataReader myReader;
				myReader = myOleCommand.ExecuteReader();
					if (myReader.Read()) 
					{
						// Closed on both branches before the next command runs on the same
						// connection.
						myReader.Close();
						myReader.Dispose();
						updateSElement(ref myConnection, ref se);		
					}	
					else
					{
						myReader.Close();
						myReader.Dispose();
						creeSElement(ref myConnection, ref se);
					}
			}
		}

		/// <summary>
		/// Deletes one element row and then its items by SEID; the item delete uses the key
		/// directly instead of reading the element first.
		/// </summary>
		public void detruitSElement(ref OleDbConnection myConnection, int compteurSE) {

			TVT.AjouteDebug("doit detruire SElement Compteur:"+compteurSE.ToString()); 
		
			string myCommande;
			myCommande = "DELETE * FROM ScheduleElements WHERE ((CompteurSE)="+compteurSE.ToString()+");";

			OleDbCommand myOleCommandDel = new OleDbCommand(myCommande);
			myOleCommandDel.Connection = myConnection;
    		myOleCommandDel.ExecuteNonQuery();
			myOleCommandDel.Dispose();	

			myCommande = "DELETE * FROM ScheduleElementItems WHERE ((SEID)="+compteurSE.ToString()+");";
			myOleCommandDel = new OleDbCommand(myCommande);
			myOleCommandDel.Connection = myConnection;
    		myOleCommandDel.ExecuteNonQuery();
			myOleCommandDel.Dispose();	            	
		}

		/// <summary>
		/// Same positional mapping as readSElement, for columns 0 to 7 of an item row.
		/// </summary>
		public SEItem readSEItem(OleDbDataReader myReader)
		{
			SEItem s = new SEItem();

			if (!myReader.IsDBNull(0))  s.CompteurSEI = myReader.GetInt32(0);
			if (!myReader.IsDBNull(1))  s.SEID = myReader.GetInt32(1);			
			if (!myReader.IsDBNull(2))  s.MediaItemID = myReader.GetInt32(2);
			if (!myReader.IsDBNull(3))  s.typeSEI = myReader.GetInt32(3);
			if (!myReader.IsDBNull(4))  s.order = myReader.GetInt32(4);
			if (!myReader.IsDBNull(5))  s._condSEI = myReader.GetString(5);
			if (!myReader.IsDBNull(6))  s._duration = myReader.GetInt32(6);
			if (!myReader.IsDBNull(7))  s._paramSEI = myReader.GetString(7);
			return s;
		}

		/// <summary>
		/// Appends the element's items to se._seil in the order column's order, using the caller's
		/// open connection.
		/// </summary>
		public void readAllSEItemOfSElement(ref OleDbConnection myConnection, SElement se) {
			int id=se.CompteurSE;
			OleDbDataReader myReader;
			string myCommande;
			myCommande = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.SEID)="+id.ToString()+")) ORDER BY ScheduleElementItems.order;";
			
			OleDbCommand MyCommand = new OleDbCommand(myCommande);
			MyCommand.Connection = myConnection;
			myReader = MyCommand.ExecuteReader();

			while (myReader.Read()) {	

				SEItem sei = readSEItem(myReader);
				se._seil.Add(sei);
						
			}
			myReader.Close();
			myReader.Dispose();
		}

		/// <summary>
		/// Standalone variant that opens its own read connection and returns a new list instead of
		/// filling an SElement. On this path a compteur of zero returns null without querying, and
		/// after a failure the list keeps the rows read before it while the message goes to error.
		/// </summary>
		public List<SEItem> readAllSEItemOfSElement(int compteur) {
			switch (TVT.typeDB) {
				case 1:
					return readAllSEItemOfSElementCE(compteur);
				case 2:
					return readAllSEItemOfSElementSQL(compteur);
			}

			List<SEItem> res=null;

			if (compteur == 0) return res;
			res = new List<SEItem>();

			OleDbConnection myConnection = null;
			// Masking with Int32.MaxValue clears the sign bit so the tick value is non-negative;
			// the later difference gives the elapsed milliseconds for the trace.
			int tick=System.Environment.TickCount & Int32.MaxValue;
			try {
				myConnection = new OleDbConnection(myConnectionStringRead);
				if (myConnection!=null) {
					myConnection.Open();

					OleDbDataReader myReader;
					string myCommande;
					int id=compteur;
					myCommande = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.SEID)="+id.ToString()+")) ORDER BY ScheduleElementItems.order;";
			
					OleDbCommand MyCommand = new OleDbCommand(myCommande);
					MyCommand.Connection = myConnection;
					myReader = MyCommand.ExecuteReader();

					while (myReader.Read()) {	
						SEItem sei = readSEItem(myReader);
						res.Add(sei);
					}
					myReader.Close();
					myReader.Dispose();
					

				}
			}
			catch( Exception ex) {
				error = ex.Message;
			}
			finally {
				// The finally block runs after success and failure alike, so the connection is
				// released either way.
				if (myConnection != null) {
					if (myConnection.State==System.Data.ConnectionState.Open)
						myConnection.Close();
					myConnection.Dispose();
				}
			}
			if (TVT.traceDuration) {
				int ticknow=System.Environment.TickCount & Int32.MaxValue;
				int ticklength=ticknow-tick;
				TVT.AjouteDebug("readAllSEItemOfSElement: duration of SQL: "+ticklength.ToString()+"ms");
			}

			return res;
		}
		/// <summary>
		/// Inserts sei under its current SEID and stores the new key in sei.CompteurSEI. The ?
		/// markers are filled by condSEI and then paramSEI in the order the parameters are added,
		/// so the two blocks below must keep that order.
		/// </summary>
		public void creeSEItem(ref OleDbConnection myConnection, ref SEItem sei)
		{
			string myCommande;
			myCommande = "INSERT INTO ScheduleElementItems([SEID],[MediaItemID],[typeSEI],[order],[condSEI],[duration],[paramSEI]) VALUES (";
			myCommande += "'"+sei.SEID.ToString()+"',";
			myCommande += "'"+sei.MediaItemID.ToString()+"',";
			myCommande += "'"+sei.typeSEI.ToString()+"',";
			myCommande += "'"+sei.order.ToString()+"',";
			myCommande += "?,";
			myCommande += "'"+sei._duration.ToString()+"',";
			myCommande += "?);";
			
			TVT.AjouteDebug("creeSEItem:" + myCommande);
			OleDbCommand myOleCommand = new OleDbCommand(myCommande);

			// Null or empty text is bound as an empty string of size 255; other text gets (length
			// + 1) * 2, so a 40-character condition gets 82.
			if ((sei._condSEI == null) || (sei._condSEI == "")) myOleCommand.Parameters.Add( "@condSEI", OleDbType.Char,255).Value = "";
			else {
				 //use Unicode
				 int i=sei._condSEI.Length;
				 i++;
				 myOleCommand.Parameters.Add( "@condSEI", OleDbType.Char,i*2).Value = sei._condSEI;
			}

			if ((sei._paramSEI == null) || (sei._paramSEI == "")) myOleCommand.Parameters.Add( "@paramSEI", OleDbType.Char,255).Value = "";
			else {
				 //use Unicode
				 int i=sei._paramSEI.Length;
				 i++;
				 myOleCommand.Parameters.Add( "@paramSEI", OleDbType.Char,i*2).Value = sei._paramSEI;
			}
	
			myOleCommand.Connection = myConnection;
			myOleCommand.ExecuteNonQuery();

			myCommande = "Select @@Identity";
			myOleCommand.CommandText = myCommande;
			sei.CompteurSEI = (int)myOleCommand.ExecuteScalar();
			myOleCommand.Dispose();	
		}
		/// <summary>
		/// Rewrites every item field except SEID for the row keyed by sei.CompteurSEI; the two ?
		/// markers take condSEI then paramSEI, matching the order of the Parameters.Add calls.
		/// </summary>
		public void updateSEItem(ref OleDbConnection myConnection, ref SEItem sei)
		{
			string myCommande;
			myCommande = "UPDATE ScheduleElementItems SET [MediaItemID]='"+sei.MediaItemID.ToString()+"',";
			myCommande += "[typeSEI]='"+sei.typeSEI.ToString()+"',";	
			myCommande += "[order]='"+sei.order.ToString()+"',";	
			myCommande += "[condSEI]=?,";
			myCommande += "[duration]='"+sei._duration.ToString()+"',";
			myCommande += "[paramSEI]=?";
			myCommande += " WHERE (([CompteurSEI])="+sei.CompteurSEI.ToString()+");";

			TVT.AjouteDebug("updateSEItem:" + myCommande);
			OleDbCommand myOleCommand = new OleDbCommand(myCommande);

			if ((sei._condSEI == null) || (sei._condSEI == "")) myOleCommand.Parameters.Add( "@condSEI", OleDbType.Char,255).Value = "";
			else {
				 //use Unicode
				 int i=sei._condSEI.Length;
				 i++;
				 myOleCommand.Parameters.Add( "@condSEI", OleDbType.Char,i*2).Value = sei._condSEI;
			}

			if ((sei._paramSEI == null) || (sei._paramSEI == "")) myOleCommand.Parameters.Add( "@paramSEI", OleDbType.Char,255).Value = "";
			else {
				 //use Unicode
				 int i=sei._paramSEI.Length;
				 i++;
				 myOleCommand.Parameters.Add( "@paramSEI", OleDbType.Char,i*2).Value = sei._paramSEI;
			}

			myOleCommand.Connection = myConnection;
			myOleCommand.ExecuteNonQuery();
			myOleCommand.Dispose();	

		}
		/// <summary>
		/// Same choice as updateSElementOuCree: a zero key inserts under SEID, an existing row is
		/// updated, and a key with no row inserts with sei's own SEID and a new CompteurSEI.
		/// </summary>
		public void updateSEItemOuCree(ref OleDbConnection myConnection, ref SEItem sei, int SEID)
		{
			if (sei.CompteurSEI==0)
			{
				sei.SEID=SEID;
				creeSEItem(ref myConnection, ref sei);
			}
			else 
			{
				// We test if the record exist
				OleDbCommand myOleCommand;
				string myCommande;

				myCommande = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.CompteurSEI)="+sei.CompteurSEI.ToString()+"));";
				myOleCommand = new OleDbCommand(myCommande);
				myOleCommand.Connection = myConnection;
				OleDbDataReader myReader;
				myReader = myOleCommand.ExecuteReader();
					if (myReader.Read()) 
					{
						myReader.Close();
						myReader.Dispose();
						updateSEItem(ref myConnection, ref sei);		
					}	
					else
					{
						myReader.Close();
						myReader.Dispose();
						creeSEItem(ref myConnection, ref sei);
					}
			}
		}

		/// <summary>
		/// Removes the single item row with this key; no other table is touched.
		/// </summary>
		public void detruitSEItem(ref OleDbConnection myConnection, int compteurSEI) {

			TVT.AjouteDebug("doit detruire SEItem Compteur:"+compteurSEI.ToString()); 
		
			string myCommande;
			myCommande = "DELETE * FROM ScheduleElementItems WHERE ((CompteurSEI)="+compteurSEI.ToString()+");";

			OleDbCommand myOleCommandDel = new OleDbCommand(myCommande);
			myOleCommandDel.Connection = myConnection;
    		myOleCommandDel.ExecuteNonQuery();
			myOleCommandDel.Dispose();	
		}

		/// <summary>
		/// Applies a batch of schedule changes held in vAM. On the default path everything runs on
		/// one write connection in a fixed order: schedules with their elements and items, then
		/// loose elements, then loose items, then deletions. idUser is only passed on to the SQL
		/// variant.
		/// </summary>
		public void effectueModifs(valiseAModif vAM, int idUser) {
			// effectue les modifs de schedule sur le db de l'utilisateur

			switch (TVT.typeDB) {
				case 1:
					effectueModifsCE(vAM);
					break;
				case 2:
					effectueModifsSQL(vAM, idUser);
					break;
				default:
					TVT.AjouteDebug("effectueModifs");
					OleDbConnection myConnection = null;
					int tick=System.Environment.TickCount & Int32.MaxValue;
					try {
						// No transaction is opened here, so an exception keeps the writes already
						// done, skips every later step, and leaves its message logged and kept in
						// error.
						myConnection = new OleDbConnection(myConnectionString);

						if (myConnection!=null) {
							myConnection.Open();		
							// parcours de la vallise
							//SCHEDULES

							List<Schedule> l=vAM.sl;
							if ((l!=null) && (l.Count>0)) {
								for (int i=0;i<l.Count;i++) {
									Schedule s=l[i];
									if (s!=null) {
										// Schedules
										updateScheduleOuCree(ref myConnection, ref s);
										// updateScheduleOuCree has just stored s through ref, so
										// s.CompteurS now holds the key, new or existing, that
										// each element is attached to.
										if ((s.sel!=null) && (s.sel.Count>0)) {
											for (int j=0;j<s.sel.Count;j++) {
												SElement se=s.sel[j];
												// SelementsItems
												updateSElementOuCree(ref myConnection, ref se, s.CompteurS);
												// In the same way se.CompteurSE was set by the call
												// above and becomes the SEID given to the element's
												// items; items with lie set are skipped.
												if ((se._seil!=null) && (se._seil.Count>0)) {
													for (int k=0;k<se._seil.Count;k++) {
														SEItem sei=se._seil[k];
														if (!sei.lie) {
															// ne mets à jour que les SEI nom liés on les maj au switch suivant
															updateSEItemOuCree(ref myConnection, ref sei, se.CompteurSE);
														}
													}
												}
											}
										}
									}
								}
							}

							// SELEMENTS
							List<SElement> sel=vAM.se;
							// Elements sent without their schedule carry their own ScheduleID,
							// which is passed back in as the parent used by an insert.
							if ((sel!=null) && (sel.Count>0)) {
								for (int i=0;i<sel.Count;i++) {
									SElement se=sel[i];
									updateSElementOuCree(ref myConnection, ref se, se.ScheduleID);
									// SelementsItems
									if ((se._seil!=null) && (se._seil.Count>0)) {
										for (int k=0;k<se._seil.Count;k++) {
											SEItem sei=se._seil[k];
											if (!sei.lie) {
												// ne mets à jour que les SEI nom liés
												updateSEItemOuCree(ref myConnection, ref sei, se.CompteurSE);
											}
										}
									}
								}
							}
							// SELEMENTSITEMS
							List<SEItem>seil=vAM.sei;
							// Loose items are written under their own SEID, again leaving out
							// those with lie set.
							if ((seil!=null) && (seil.Count>0)) {
								for (int i=0;i<seil.Count;i++) {
									SEItem sei=seil[i];
									if (!sei.lie) {
										// ne mets à jour que les SEI nom liés on les maj au switch suivant
										updateSEItemOuCree(ref myConnection, ref sei, sei.SEID);
									}
								}
							}

							// A Supprimer : SELEMENTS
							if ((vAM.SElementAVirer!=null) && (vAM.SElementAVirer.Count>0)) {
								// Deletions run after all writes, so an element both updated above
								// and listed here ends up deleted.
								for (int i=0;i<vAM.SElementAVirer.Count;i++) {
									detruitSElement(ref myConnection, vAM.SElementAVirer[i]);
								}
							}
							// A Supprimer : SELEMENTSITEMS
							if ((vAM.SEItemAVirer!=null) && (vAM.SEItemAVirer.Count>0)) {
								for (int i=0;i<vAM.SEItemAVirer.Count;i++) {
									detruitSEItem(ref myConnection, vAM.SEItemAVirer[i]);
								}
							}							
							// A Supprimer : schedule
							// effectuer en fin
							if ((vAM.ScheduleAVirer!=null) && (vAM.ScheduleAVirer.Count>0)) {
								// Schedules go last, since detruitSchedule looks up whatever
								// elements remain under each one and deletes them with their
								// items.
								for (int i=0;i<vAM.ScheduleAVirer.Count;i++) {
									detruitSchedule(ref myConnection, vAM.ScheduleAVirer[i]);
								}
							}
						}
					}
					catch( Exception ex) {
						error = ex.Message;
						TVT.AjouteDebug("localDatabase effectueModifs "+error);
					}
					finally {
						if (myConnection != null) {
							if (myConnection.State==System.Data.ConnectionState.Open)
								myConnection.Close();
							myConnection.Dispose();
						}
					}
					if (TVT.traceDuration) {
						int ticknow=System.Environment.TickCount & Int32.MaxValue;
						int ticklength=ticknow-tick;
						TVT.AjouteDebug("effectueModifs: duration of SQL: "+ticklength.ToString()+"ms");
					}
					TVT.AjouteDebug("effectueModifs fin");
					break;
			}
		}

		/// <summary>
		/// Counts the Companies rows and calls resetDatabase for myCompanyID only when there are at
		/// least two, returning true. With zero or one company it returns false. Any exception is
		/// swallowed, leaving the count where it stopped, so a failure early on gives false.
		/// </summary>
		public bool deleteDatabase(int myCompanyID) {

			switch (TVT.typeDB) {
				case 1:
					return deleteDatabaseCE(myCompanyID);
				case 2:
					return deleteDatabaseSQL(myCompanyID);
			}

			OleDbDataReader myReader=null;
			OleDbConnection myConnection = null;

			int tick=System.Environment.TickCount & Int32.MaxValue;
			int nbCompanies=0;

			try 
			{
				myConnection = new OleDbConnection(myConnectionString);
				if( myConnection != null ) {
					myConnection.Open();
		
					// Testing the size of the database
					// We test if Database Version is ok and not empty
					updateDatabaseDefinition(ref myConnection);
					// Serching the size of Companies
					OleDbCommand MyCommand = new OleDbCommand("SELECT * FROM Companies;");
					MyCommand.Connection = myConnection;
					// CloseConnection makes closing the reader close the connection too, so the
					// finally block finds it already closed and only disposes it.
					myReader = MyCommand.ExecuteReader(CommandBehavior.CloseConnection);

					while (myReader.Read()) {
						nbCompanies++;
					}
					myReader.Close();
					myReader.Dispose();
				}
			}
			catch {}
			finally 
			{
				if (myConnection != null) {
					// Close the database
					if (myConnection.State==System.Data.ConnectionState.Open)
						myConnection.Close();
					myConnection.Dispose();
				}
			}

			if (TVT.traceDuration) {
				int ticknow=System.Environment.TickCount & Int32.MaxValue;
				int ticklength=ticknow-tick;
				TVT.AjouteDebug("deleteDatabase: duration of SQL: "+ticklength.ToString()+"ms");
			}

			// For example one company gives false, while three reset the database for myCompanyID
			// and give true.
			if (nbCompanies<2) {
				// on ne peut pas supprimer, il ne faut pas qu'on suprime le compte qui a fait la maj
				return false;
			}

			resetDatabase(myCompanyID);

			return true;
		}

		#endregion

		#region DoSearch
	    /// <summary>
	    /// Sets column colonne of source to one value for source.id, taken from RensNum for type 1,
	    /// RensString for 2, RensDate for 3 or RensMemo for 6, filtered by numeroChamp. Any other
	    /// type returns source untouched, as does a lookup that finds no row; only the first row is
	    /// read.
	    /// </summary>
	    public RechercheElementRes DoSearchCompleter(ref OleDbConnection myConnection, RechercheElementRes source, RechercheElementInfoT search, int colonne) {
			// completes informations from an RechercheElementRes with information from RechercheElementInfoT if needed
			RechercheElementRes res=source;
			OleDbDataReader myReader;
			string myQuery="";

			switch (search.type) {
				case 1:
					//Integer
					myQuery = "SELECT RensNum.[val] FROM RensNum WHERE (((RensNum.[numeroChamp])="+search.numeroChamp.ToString()+") AND ((RensNum.[numId])="+source.id.ToString()+"))";
					break;
				case 2:
					//String
					myQuery = "SELECT RensString.[datas] FROM RensString WHERE (((RensString.[numeroChamp])="+search.numeroChamp.ToString()+") AND ((RensString.[numId])="+source.id.ToString()+"))";
					break;
				case 6:
					//Memo
					myQuery = "SELECT RensMemo.[val] FROM RensMemo WHERE (((RensMemo.[numeroChamp])="+search.numeroChamp.ToString()+") AND ((RensMemo.[numId])="+source.id.ToString()+"))";
					break;
				case 3:
					//Date
					myQuery = "SELECT RensDate.[val] FROM RensDate WHERE (((RensDate.[numeroChamp])="+search.numeroChamp.ToString()+") AND ((RensDate.[numId])="+source.id.ToString()+"))";
					break;
				default:
					//search.type==0 Inconnu
					return res;
			}
			OleDbCommand MyCommand = new OleDbCommand(myQuery);
			MyCommand.Connection = myConnection;
			myReader = MyCommand.ExecuteReader();
			if (myReader.Read()) {
				RechercheElementResColumn r = new RechercheElementResColumn();
				r.id=res.id;
				// Types 2 and 6 both land in valString; a NULL value still sets the column, with
				// its value field left at the default.
				switch (search.type) {
					case 1:
						if (!myReader.IsDBNull(0))  r.valNum = myReader.GetInt32(0);
						break;
					case 2:
					case 6:
						if (!myReader.IsDBNull(0))  r.valString = myReader.GetString(0);
						break;
					case 3:
						if (!myReader.IsDBNull(0))  r.valDate = myReader.GetDateTime(0);
						break;
				}
				res.columns[colonne]=r;
			}
			myReader.Close();
			myReader.Dispose();
			return res;
		}

		/// <summary>
		/// Runs each non-empty query and combines the ids found in column 0: andOr 0 keeps only ids
		/// this query also returns, any other value adds ids not yet present. For example {1,2,3}
		/// then {2,3,4}, both AND, give {2,3}; a third OR query returning {5} gives {2,3,5}.
		/// Returns one RechercheElementRes per surviving id with one column slot per query, or null
		/// when none survive.
		/// </summary>
		public List<RechercheElementRes> DoSearch(List<RechercheElementInfoT> myQueryL) {
			switch (TVT.typeDB) {
				case 1:
					return DoSearchCE(myQueryL);
				case 2:
					return DoSearchSQL(myQueryL);
			}

		    List<int> res=null;
			// Holds column values for every id a sorting query returned, even ids later dropped by
			// an AND; only ids still in res are copied out.
			Dictionary<int, RechercheElementRes> resInfos=new Dictionary<int, RechercheElementRes>();
			List<RechercheElementRes> res2 = null;

			OleDbConnection myConnection = null;

			int tick=System.Environment.TickCount & Int32.MaxValue;
			try {
	
				myConnection = new OleDbConnection(myConnectionStringRead);
				if (myConnection!=null) {
					myConnection.Open();
	
					for (int i=0;i<myQueryL.Count;i++) {
						// A query with empty text does not filter; if it sorts, its column is
						// filled after the loop.
						if (myQueryL[i].myQuery!="") {
							OleDbCommand MyCommand = new OleDbCommand(myQueryL[i].myQuery);
							MyCommand.Connection = myConnection;
							OleDbDataReader myReader = MyCommand.ExecuteReader();
							List<int>newres=new List<int>();
							while (myReader.Read()) {
								// Test Required Fields
								//  for all fields
								bool testok = false;
								int id=0;
								if (!myReader.IsDBNull(0)) {
									id = myReader.GetInt32(0);
									newres.Add(id);
									testok = true;
								}
								// For a sorting query, column 1 of the row holds the sort value,
								// stored at index i so that slot i belongs to query i.
								if ((testok) && (myQueryL[i].sort!=0)) {
									// On rajoute dans le resInfos 
									int myType = myQueryL[i].type;
									RechercheElementResColumn r = new RechercheElementResColumn();
										r.id = id;
									switch(myType) {
										case 1:
											if (!myReader.IsDBNull(1)) r.valNum = myReader.GetInt32(1);
										break;
										case 2:
										case 6:
											if (!myReader.IsDBNull(1)) r.valString = myReader.GetString(1);
										break;
										case 3:
											if (!myReader.IsDBNull(1)) r.valDate = myReader.GetDateTime(1);
										break;
									}
									if (resInfos.ContainsKey(id)) {
										// id existe deja, on ajoute la colonne
										resInfos[id].columns[i]=r;
										continue;
									}
									else {
										// id nouveau
										RechercheElementRes rer = new RechercheElementRes();
										rer.columns = new RechercheElementResColumn[myQueryL.Count];
										rer.id=id;
										rer.columns[i]=r;
										resInfos.Add(id, rer);
										continue;
									}
								}
							}
							myReader.Close();
							myReader.Dispose();
							// An AND query with no rows breaks out with res null, so the search
							// returns null even if earlier queries matched; an OR query with no
							// rows leaves res as it was. Whichever query first returns rows seeds
							// res.
							if (myQueryL[i].andOr==0) {
								// and
								if (newres.Count==0) {
									// aucun d'enregistrement
									res=null;
									break;
								}
								else {
									// on prend les elements de la query en cours qui appartiennent a l'element precedant aussi
									if (res==null) {
										res = new List<int>();
										res.AddRange(newres);
									}
									else {
										res.RemoveAll(delegate(int elem) {
											return !newres.Contains(elem);
										});
									}
								}
							}
							else {
								// ou
								if  (newres.Count>0) {
									if (res==null) {
										res = new List<int>();
										// on charge les elements q'on a trouvé pour le prochain tour
										res.AddRange(newres);
									}
									else {
										// on rajoute les elements qui n'y sont pas
										foreach (int newone in newres.FindAll(delegate(int elem) {
											return !res.Contains(elem);
										})) {
											res.Add(newone);
										}
									}
								}
							}
						}
					}
	
					if ((res!=null) && (res.Count>0)) {
						// les colonnes vides dans resInfos doivent être completées pour les id en question
						res2 = new List<RechercheElementRes>();
						// res2 follows the order of res, which is the order in which ids first
						// entered it.
						for (int i=0;i<res.Count;i++) {
							if (resInfos.ContainsKey(res[i])) {
								// completed already populated with some information
								res2.Add(resInfos[res[i]]);
							}
							else {
								// No Information, need to populate the id
								RechercheElementRes rer = new RechercheElementRes();
								rer.columns = new RechercheElementResColumn[myQueryL.Count];
								rer.id=res[i];
								res2.Add(rer);
							}
						}
						// on doit y rajouter les colonnes pour lesquelles on a pas encore d'information
						// les informations restantes à recupérer sont les informations de recherche
						for (int i=0; i<myQueryL.Count; i++) {
							// Sorting queries with no SQL of their own get their column looked up
							// per id through DoSearchCompleter on the still open connection; type
							// 0 is excluded because it maps to no table.
							if ((myQueryL[i].myQuery == "") && (myQueryL[i].sort!=0) && (myQueryL[i].type!=0)) {
								// complete col number i to have sorting information
								for (int j=0; j<res2.Count; j++) {
									// completes informations from an RechercheElementRes with informations from  RechercheElementInfoT if needed
									res2[j] = DoSearchCompleter(ref myConnection, res2[j], myQueryL[i], i);
								}
							}
						}
					}
				}
			}
			catch( Exception ex) {
				// After a failure res2 is returned as far as it was built, which may be null.
				error = ex.Message;
				TVT.AjouteDebug(error);
			}
			finally {
				if (myConnection != null) {
					if (myConnection.State==System.Data.ConnectionState.Open)
						myConnection.Close();
					myConnection.Dispose();
				}
			}
			if (TVT.traceDuration) {
				int ticknow=System.Environment.TickCount & Int32.MaxValue;
				int ticklength=ticknow-tick;
				TVT.AjouteDebug("DoSearch: duration of SQL:"+ticklength.ToString()+"ms");
			}

			return res2;
		}
		#endregion
	}
}
