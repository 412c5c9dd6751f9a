/*
 * Each public method here writes or reads rows in the Computers, Customers and mainOptions tables
 * over an OleDb connection, after first handing the call to its CE or SQL counterpart when typeDB
 * is 1 or 2. Every method opens its own connection from myConnectionString, runs one statement (or
 * one per company ID), and closes the connection in a finally block. Failures never throw to the
 * caller: the exception message goes into errorT and the method returns false, 0, an empty string
 * or a default object. Most methods do nothing unless the shared field ok equals 1, and in this
 * file only chargeOptions sets it, after it has read an options row, so chargeOptions must succeed
 * before the writers run.
 */
using System;
using System.Data.OleDb;
using System.Data;
using System.Globalization;

namespace everyWhereDatabase {
   public partial class TVToolsEveryWhereDatabase {
   public bool saveComputer(TVToolsResponseComputersEVW computer, ref string errorT) {
      // typeDB selects the back end; only values other than 1 and 2 fall through to the OleDb code
      // below.
      if(typeDB==1)
         return saveComputerCE(computer, ref errorT);
      else if(typeDB==2)
         return saveComputerSQL(computer, ref errorT);
      OleDbConnection objcon=null;
      bool bR=false;
      // ok is set to 1 only by chargeOptions after it reads an options row, so until then this
      // returns false without touching the database.
      if(ok!=1)
         return bR;
      try {
         objcon=new OleDbConnection(myConnectionString);
         if(objcon!=null) {
            objcon.Open();
  
            // MaintenanceType and level are written into the SQL text as quoted literals, while
            // the nine text fields use positional ? markers; OleDb ignores parameter names and
            // binds by order, so the Parameters.Add calls below must stay in the same order as the
            // markers here.
            OleDbCommand cmd=new OleDbCommand("UPDATE Computers SET [MaintenanceType]="+"'"+computer.MaintenanceType.ToString()+"'"+",[Level]="+"'"+computer.level.ToString()+"'"
                             +",[MaintenanceLogin]=?"
                             +",[MaintenancePassword]=?"
                             +",[MaintenanceName]=?"
                             +",[S1]=?"
                             +",[S2]=?"
                             +",[S3]=?"
                             +",[S4]=?"
                             +",[S5]=?"
                             +",[S6]=?"
                             +" WHERE (([counterID])="+computer.counterID.ToString()+");");
            // Each null or empty field is stored as an empty string with size 255; a non-empty
            // field gets a size of (Length + 1) * 2.
            if(computer.MaintenanceLogin==null || computer.MaintenanceLogin=="")
                cmd.Parameters.Add("@MaintenanceLogin",OleDbType.Char,255).Value="";
            else {
                // Worked example: a login of "admin" has Length 5, which becomes 6 after the
                // increment, so the parameter size is 12.
                int i=computer.MaintenanceLogin.Length; ++i; cmd.Parameters.Add("@MaintenanceLogin",OleDbType.Char,i*2).Value=computer.MaintenanceLogin;
            }
            if(computer.MaintenancePassword==null || computer.MaintenancePassword=="")
                cmd.Parameters.Add("@MaintenancePassword",OleDbType.Char,255).Value="";
            else {
                int i=computer.MaintenancePassword.Length; ++i; cmd.Parameters.Add("@MaintenancePassword",OleDbType.Char,i*2).Value=computer.MaintenancePassword;
            }
            if(computer.MaintenanceName==null || computer.MaintenanceName=="")
                cmd.Parameters.Add("@MaintenanceName",OleDbType.Char,255).Value="";
            else {
                int i=computer.MaintenanceName.Length; ++i; cmd.Parameters.Add("@MaintenanceName",OleDbType.Char,i*2).Value=computer.MaintenanceName;
            }
            if(computer.S1==null || computer.S1=="")
                cmd.Parameters.Add("@S1",OleDbType.Char,255).Value="";
            else {
                int i=computer.S1.Length; ++i; cmd.Parameters.Add("@S1",OleDbType.Char,i*2).Value=computer.S1;
            }
            if(computer.S2==null || computer.S2=="")
                cmd.Parameters.Add("@S2",OleDbType.Char,255).Value="";
            else {
                int i=computer.S2.Length; ++i; cmd.Parameters.Add("@S2",OleDbType.Char,i*2).Value=computer.S2;
            }
            if(computer.S3==null || computer.S3=="")
                cmd.Parameters.Add("@S3",OleDbType.Char,255).Value="";
            else {
                int i=computer.S3.Length; ++i; cmd.Parameters.Add("@S3",OleDbType.Char,i*2).Value=computer.S3;
            }
            if(computer.S4==null || computer.S4=="")
                cmd.Parameters.Add("@S4",OleDbType.Char,255).Value="";
            else {
                int i=computer.S4.Length; ++i; cmd.Parameters.Add("@S4",OleDbType.Char,i*2).Value=computer.S4;
            }
            if(computer.S5==null || computer.S5=="")
                cmd.Parameters.Add("@S5",OleDbType.Char,255).Value="";
            else {
                int i=computer.S5.Length; ++i; cmd.Parameters.Add("@S5",OleDbType.Char,i*2).Value=computer.S5;
            }
            if(computer.S6==null || computer.S6=="")
                cmd.Parameters.Add("@S6",OleDbType.Char,255).Value="";
            else {
                int i=computer.S6.Length; ++i; cmd.Parameters.Add("@S6",OleDbType.Char,i*2).Value=computer.S6;
            }
            // The command is built without a connection and attached only here, just before it
            // runs.
            cmd.Connection=objcon;
            cmd.ExecuteNonQuery();
            cmd.Dispose();
               // bR becomes true once the UPDATE has run, whether or not any row matched
               // counterID; a thrown exception leaves it false.
               bR=true;
            }
         }
      catch (Exception e) {
            errorT = e.Message;
         }
      finally {
         // Closing in finally releases the connection on both the success path and the exception
         // path.
         if(objcon!=null && objcon.State==ConnectionState.Open)
            objcon.Close();
         }
      return bR;
      }
   // historique d'activité
   public void metAJourDateDerniereActivite(int idComputer, bool stop, ref string errorT) {
      // This method returns nothing, so callers can only detect a failure through errorT being
      // set.
      if(typeDB==1)
         metAJourDateDerniereActiviteCE(idComputer, stop, ref errorT);
      else if(typeDB==2)
         metAJourDateDerniereActiviteSQL(idComputer, stop, ref errorT);
      else {
         OleDbConnection objcon=null;
         if(ok!=1)
            return;
         try {
            objcon=new OleDbConnection(myConnectionString);
            if(objcon!=null) {
               objcon.Open();
  
               // Only column [S3] of the row whose counterID equals idComputer is changed.
               OleDbCommand cmd=new OleDbCommand("UPDATE Computers SET "+"[S3]=?"
                                +" WHERE (([counterID])="+idComputer.ToString()+");");
               // The value is the local time formatted with a fixed fr-FR culture, so the text
               // does not depend on the machine's regional settings.
               DateTime d=DateTime.Now;
               CultureInfo cf=new CultureInfo("fr-FR");
               String s=d.ToString("dd-MM-yyyy HH:mm", cf);
               // With stop true the marker ", Stop" is appended, for example a 16-character
               // "dd-MM-yyyy HH:mm" stamp becomes 22 characters.
               if(stop) s+=", Stop";
               // For the 22-character stop case the parameter size is (22 + 1) * 2 = 46.
               int i=s.Length; ++i; cmd.Parameters.Add("@S3",OleDbType.Char,i*2).Value=s;

               cmd.Connection=objcon;
               cmd.ExecuteNonQuery();
               cmd.Dispose();
               }
            }
         catch (Exception e) {
            errorT = e.Message;
            }
         finally {
            if(objcon!=null && objcon.State==ConnectionState.Open)
              objcon.Close();
            }
         }
      }
   // sauvegarde le niveau horaire d'un Computer
   public bool saveComputerScheduleLevel(int idComputer, int idLevel, string leveName, ref string errorT) {
      // Same dispatch and ok gate as saveComputer; here only [Level] and [S1] are written.
      if(typeDB==1)
         return saveComputerScheduleLevelCE(idComputer, idLevel, leveName, ref errorT);
      else if(typeDB==2)
         return saveComputerScheduleLevelSQL(idComputer, idLevel, leveName, ref errorT);
      OleDbConnection objcon=null;
      bool bR=false;
      if(ok!=1)
         return bR;
      try {
         objcon=new OleDbConnection(myConnectionString);
         if(objcon!=null) {
            objcon.Open();
  
            // idLevel goes into the SQL text as a quoted literal, while leveName is bound through
            // the single ? marker.
            OleDbCommand cmd=new OleDbCommand("UPDATE Computers SET "+"[Level]="+"'"+idLevel.ToString()+"'"
                             +",[S1]=?"
                             +" WHERE (([counterID])="+idComputer.ToString()+");");
            // A null or empty leveName is stored as an empty string rather than as a database
            // null.
            if(leveName==null || leveName=="")
               cmd.Parameters.Add("@S1",OleDbType.Char,255).Value="";
            else {
               int i=leveName.Length; ++i; cmd.Parameters.Add("@S1",OleDbType.Char,i*2).Value=leveName;
               }
            cmd.Connection=objcon;
            cmd.ExecuteNonQuery();
            cmd.Dispose();
            bR=true;
            }
         }
      catch (Exception e) {
            errorT = e.Message;
         }
      finally {
         if(objcon!=null && objcon.State==ConnectionState.Open)
            objcon.Close();
         }
      return bR;
      }
   // sauvegarde le nom de la machine
   public bool saveComputerName(int idComputer, string PCName, ref string errorT) {
      if(typeDB==1)
         return saveComputerNameCE(idComputer, PCName, ref errorT);
      else if(typeDB==2)
         return saveComputerNameSQL(idComputer, PCName, ref errorT);
      // Unlike the other writers, the ok check comes before the connection variable is declared;
      // the behaviour is the same.
      bool bR=false;
      if(ok!=1)
         return bR;
      OleDbConnection objcon=null;
      try {
         objcon=new OleDbConnection(myConnectionString);
         if(objcon!=null) {
            objcon.Open();
  
            OleDbCommand cmd=new OleDbCommand("UPDATE Computers SET "
                             +"[PCName]=?"
                             +" WHERE (([counterID])="+idComputer.ToString()+");");
            // PCName is not checked for null here: a null name throws inside the try, so the
            // message lands in errorT and false is returned.
            int i=PCName.Length;
            ++i; cmd.Parameters.Add("@PCName",OleDbType.Char,i*2).Value=PCName;
            cmd.Connection=objcon;
            cmd.ExecuteNonQuery();
            cmd.Dispose();
            bR=true;
            }
         }
      catch (Exception e) {
            errorT = e.Message;
         }
      finally {
         if(objcon!=null && objcon.State==ConnectionState.Open)
            objcon.Close();
         }
      return bR;
      }
   // liste des player pc
   public string getPlayerPCList(int[] companyIDs, ref string errorT) {
      // The return value is one string that the caller must split on '!'; its first field is
      // always the wait value, even when no machines are found.
      if(typeDB==1)
         return getPlayerPCListCE(companyIDs, ref errorT);
      else if(typeDB==2)
         return getPlayerPCListSQL(companyIDs, ref errorT);
      String R="";
      OleDbConnection objcon=null;
      // When ok is not 1 the result is an empty string, with no wait value in front.
      if(ok!=1)
         return R;
      // bufVX[8] is a shared option value; a zero is replaced by 60 and kept in the field, so
      // later calls also see 60.
      if(bufVX[8]==0)
         bufVX[8]=60; // délais d'attente
      // Worked example: with bufVX[8] at 60 and one company 3 holding a machine "PC1" with
      // counterID 7, the result is "60!PC1!7!3".
      R=bufVX[8].ToString();
      try {
         objcon=new OleDbConnection(myConnectionString);
         if(objcon!=null) {
            objcon.Open();
  
            // One SELECT runs per company ID on the same open connection, and each reader is
            // closed before the next query; an empty companyIDs array yields just the wait value.
            foreach(int compID in companyIDs) {
               OleDbCommand myCommand=new OleDbCommand("SELECT * FROM Computers WHERE (Computers.company_ID="+compID.ToString()+") ORDER BY Computers.PCName;") {
                           Connection=objcon};
               // lit la base
               OleDbDataReader objdr=myCommand.ExecuteReader();
               while(objdr.Read()) {
                  // Rows whose type column parses to 1 are skipped; every other row adds three
                  // '!'-prefixed fields: name, counterID and company ID.
                  if(myIntParse(objdr["type"].ToString())!=1) {
                     if(objdr["PCName"]!=null && objdr["counterID"]!=null) {
                        R+="!"+objdr["PCName"].ToString();  // machine name, utilisé pour la maintenance
                        R+="!"+objdr["counterID"].ToString()+"!"+compID.ToString(); 
                        }
                     }
                  }
               // The reader must be closed before the next ExecuteReader, because an OleDb
               // connection allows only one open reader at a time.
               objdr.Close();
               }
            }
         }
      catch (Exception e) {
            errorT = e.Message;
         }
      finally {
         if(objcon!=null && objcon.State==ConnectionState.Open)
            objcon.Close();
         }
      return R;
      }
   // charge les options
   public TVTOptionsEVW chargeOptions(int company_ID, ref string errorT) {
      // Unlike the writers, this method does not check ok, because it is the method that sets ok.
      if(typeDB==1)
         return chargeOptionsCE(company_ID, ref errorT);
      else if(typeDB==2)
         return chargeOptionsSQL(company_ID, ref errorT);
      TVTOptionsEVW opt=new TVTOptionsEVW();
      // errorT is cleared first, so a non-null errorT after the call means this call failed.
      errorT=null;
      OleDbConnection objcon=null;
      try {
         objcon=new OleDbConnection(myConnectionString);
         if(objcon!=null) {
            objcon.Open();
  
            OleDbCommand myCommand=new OleDbCommand("SELECT * FROM mainOptions WHERE ((mainOptions.company_ID)="+company_ID.ToString()+");") {
                        Connection=objcon};
            // CommandBehavior.CloseConnection makes objdr.Close also close the connection, so the
            // finally block usually finds it already closed.
            OleDbDataReader objdr=myCommand.ExecuteReader(CommandBehavior.CloseConnection);
            int f=objdr.FieldCount;
            // Only the first row for the company is read; if there is none, opt keeps its default
            // values and ok is left unchanged.
            if(objdr.Read()) {
               if(objdr["tvtoolsLocalDir"]!=null)
                   opt.tvtoolsLocalDir=objdr["tvtoolsLocalDir"].ToString();
               else
                  opt.tvtoolsLocalDir=null;
               // Columns are named bufSX1..bufSXn and bufVXn with n running from 1 to
               // optionsNumber, while the arrays are indexed from 0, so column bufSX1 fills
               // bufSX[0].
               for(int i=0;i<opt.optionsNumber;++i) {
                  String sti="bufSX"+(i+1).ToString();
                  if(objdr[sti]!=null)
                      opt.bufSX[i]=objdr[sti].ToString();
                  else
                     opt.bufSX[i]=null;
                  sti="bufVX"+(i+1).ToString();
                  if(objdr[sti]!=null) {
                     String vax=objdr[sti].ToString();
                     // Each bufVX column is read as text and converted with myIntParse before it
                     // is stored.
                     opt.bufVX[i]=myIntParse(vax);
                  }
                  else
                     opt.bufVX[i]=0;
                  }
               // ok is set only after a full options row was read, which unlocks the methods that
               // check ok.
               ok=1;
               }
            objdr.Close();
            }
         }
      catch (Exception e) {
            errorT = e.Message;
         }
      finally {
         if(objcon!=null && objcon.State==ConnectionState.Open)
            objcon.Close();
         }
      // On an exception the partly filled opt is still returned, with the message in errorT.
      return opt;
      }
   // sauve les options
   public void sauveOptions(TVTOptionsEVW tvto, int company_ID, ref string errorT) {
      // This method does not check ok, so options can be saved before chargeOptions has succeeded.
      if(typeDB==1)
         sauveOptionsCE(tvto, company_ID, ref errorT);
      else if(typeDB==2)
         sauveOptionsSQL(tvto, company_ID, ref errorT);
      else {
         errorT=null;
         OleDbConnection objcon=null;
         int i;
         try {
            objcon=new OleDbConnection(myConnectionString);
            if(objcon!=null) {
               objcon.Open();
               // The SET list holds tvtoolsLocalDir as a marker, then for each option a bufSX
               // marker and a quoted bufVX literal; the WHERE clause closes the statement on the
               // last pass of the loop.
               String strSQL="UPDATE mainOptions SET ";
               strSQL+="tvtoolsLocalDir=?,";
               for(i=0;i<tvto.optionsNumber;++i) {
                  strSQL+=" mainOptions.[bufSX"+(i+1).ToString()+"]=?,";
                  // Worked example with optionsNumber 2 and bufVX {5, 0}: the text becomes "...
                  // [bufSX1]=?, ... [bufVX1]='5', ... [bufSX2]=?, ... [bufVX2]='0' WHERE
                  // ((mainOptions.company_ID)=3);" for company 3.
                  strSQL+=" mainOptions.[bufVX"+(i+1).ToString()+"]="+"'"+tvto.bufVX[i].ToString();
                  if(i!=(tvto.optionsNumber-1))
                     strSQL+="',";
                  else
                     strSQL+="' WHERE ((mainOptions.company_ID)="+company_ID.ToString()+");";
                  }
               OleDbCommand cmd=new OleDbCommand(strSQL);
               // This parameter is bound first because tvtoolsLocalDir=? is the first marker; the
               // bufSX parameters follow in the order of i, so the order of the markers and the
               // order of the adds stay matched.
               cmd.Parameters.Add("@tvtoolsLocalDir",OleDbType.Char, 50).Value=tvto.tvtoolsLocalDir;
               for(i=0;i<tvto.optionsNumber;++i) {
                  String s1="@bufSX"+(i+1).ToString();
                  // Null option strings are written as empty strings, and every bufSX parameter
                  // uses size 255 whatever its length.
                  if(tvto.bufSX[i]==null)
                     cmd.Parameters.Add(s1, OleDbType.Char, 255).Value="";
                  else
                     cmd.Parameters.Add(s1, OleDbType.Char,255).Value=tvto.bufSX[i];
                  }
               cmd.Connection=objcon;
               cmd.ExecuteNonQuery();
               cmd.Dispose();
               }
            }
         catch (Exception e) {
            errorT = e.Message;
            }
         finally {
            if(objcon!=null && objcon.State==ConnectionState.Open)
               objcon.Close();
            }
         }
      }
   // sauvegarde un client
   public bool saveCustomer(TVToolsResponseCustomerEVW computer, ref string errorT) {
      // Same dispatch and ok gate as the other writers; the target row in Customers is chosen by
      // its compteur column equal to computer.counter.
      if(typeDB==1)
         return saveCustomerCE(computer, ref errorT);
      else if(typeDB==2)
         return saveCustomerSQL(computer, ref errorT);
      bool bR=false;
      if(ok!=1)
         return bR;
      OleDbConnection objcon=null;
      try {
         objcon=new OleDbConnection(myConnectionString);
         if(objcon!=null) {
            objcon.Open();
            // Title is quoted in the SQL text, while Country, Language, Tariff and Status are
            // written in unquoted through ToString.
            String strSQL= "UPDATE Customers SET "+" [Title]="+"'"+computer.Title.ToString()+"'"
                         + ",[FirstName]=?"
                         + ",[LastName]=?"
                         + ",[Address1]=?"
                         + ",[Address2]=?"
                         + ",[Town]=?"
                         + ",[Zip]=?"
                         + ",[State]=?"
                         + ",[Country]="+computer.Country.ToString()
                         + ",[Language]="+computer.Language.ToString()
                         + ",[Tariff]="+computer.Tariff.ToString()
                         + ",[Status]="+computer.Status.ToString();
            // The PIN marker sits after Status and before LocationName, and the parameter adds
            // below follow that same position.
            strSQL+=",[PIN]=?";
            // RightStart and RightEnd are nullable; a null value leaves that column out of the SET
            // list, so the stored value stays as it was.
            if(computer.RightStart!=null) {
               DateTime dt=(DateTime)computer.RightStart;
               // The invariant culture and the #...# delimiters give a date literal in a fixed
               // format, for example #yyyy-MM-dd HH:mm:ss#.
               String sdt=dt.ToString("yyyy-MM-dd HH:mm:ss",System.Globalization.CultureInfo.InvariantCulture);
               strSQL+=",[RightStart]="+"#"+sdt+"#";
               }
            if(computer.RightEnd!=null) {
               DateTime dt=(DateTime)computer.RightEnd;
               String sdt=dt.ToString("yyyy-MM-dd HH:mm:ss",System.Globalization.CultureInfo.InvariantCulture);
               strSQL+=",[RightEnd]="+"#"+sdt+"#";
               }
            // The markers here are LocationName, TariffName, customerGroupName and companyName, in
            // that order, and they come last among all the parameter adds below.
            strSQL+=",[Location]="+"'"+computer.Location.ToString()+"'" // utiliser la location de l'employé
                  +",[LocationName]=?"
                  +",[TariffName]=?"
                  +",[customerGroup]="+computer.customerGroup.ToString()
                  +",[customerGroupName]=?"
                  +",[company]="+computer.company.ToString()
                  +",[companyName]=?"
                  +",[kodiLanguage]="+computer.kodiLanguage.ToString()
                  +" WHERE (([compteur])="+computer.counter.ToString()+");";
            // The twelve parameters are added in marker order: FirstName, LastName, Address1,
            // Address2, Town, Zip, State, PIN, LocationName, TariffName, customerGroupName,
            // companyName.
            OleDbCommand cmd=new OleDbCommand(strSQL);
            if(computer.FirstName==null || computer.FirstName=="")
               cmd.Parameters.Add("@FirstName",OleDbType.Char,255).Value="";
            else {
               int i=computer.FirstName.Length;
               ++i; cmd.Parameters.Add("@FirstName",OleDbType.Char,i*2).Value=computer.FirstName;
            }
            if(computer.LastName==null || computer.LastName=="")
               cmd.Parameters.Add("@LastName",OleDbType.Char,255).Value="";
            else {
               int i=computer.LastName.Length;
               ++i; cmd.Parameters.Add("@LastName",OleDbType.Char,i*2).Value=computer.LastName;
            }
            if(computer.Address1==null || computer.Address1=="")
               cmd.Parameters.Add("@Address1",OleDbType.Char,255).Value="";
            else {
               int i=computer.Address1.Length;
               ++i; cmd.Parameters.Add("@Address1",OleDbType.Char,i*2).Value=computer.Address1;
            }
            if(computer.Address2==null || computer.Address2=="")
               cmd.Parameters.Add("@Address2",OleDbType.Char,255).Value="";
            else {
               int i=computer.Address2.Length;
               ++i; cmd.Parameters.Add("@Address2",OleDbType.Char,i*2).Value=computer.Address2;
            }
            if(computer.Town==null || computer.Town=="")
               cmd.Parameters.Add("@Town",OleDbType.Char,255).Value="";
            else {
               int i=computer.Town.Length;
               ++i; cmd.Parameters.Add("@Town",OleDbType.Char,i*2).Value=computer.Town;
            }
            if(computer.Zip==null || computer.Zip=="")
               cmd.Parameters.Add("@Zip",OleDbType.Char,255).Value="";
            else {
               int i=computer.Zip.Length;
               ++i; cmd.Parameters.Add("@Zip",OleDbType.Char,i*2).Value=computer.Zip;
            }
            if(computer.State==null || computer.State=="")
               cmd.Parameters.Add("@State",OleDbType.Char,255).Value="";
            else {
               int i=computer.State.Length;
               ++i; cmd.Parameters.Add("@State",OleDbType.Char,i*2).Value=computer.State;
            }
            if(computer.PIN==null || computer.PIN=="")
               cmd.Parameters.Add("@PIN",OleDbType.Char,255).Value="";
            else {
               int i=computer.PIN.Length;
               ++i; cmd.Parameters.Add("@PIN",OleDbType.Char,i*2).Value=computer.PIN;
            }
            if(computer.LocationName==null || computer.LocationName=="")
               cmd.Parameters.Add("@LocationName",OleDbType.Char,255).Value="";
            else {
               int i=computer.LocationName.Length;
               ++i; cmd.Parameters.Add("@LocationName",OleDbType.Char,i*2).Value=computer.LocationName;
            }
            if(computer.TariffName==null || computer.TariffName=="")
               cmd.Parameters.Add("@TariffName",OleDbType.Char,255).Value="";
            else {
               int i=computer.TariffName.Length;
               ++i; cmd.Parameters.Add("@TariffName",OleDbType.Char,i*2).Value=computer.TariffName;
            }
            if(computer.customerGroupName==null || computer.customerGroupName=="")
               cmd.Parameters.Add("@customerGroupName",OleDbType.Char,255).Value="";
            else {
               int i=computer.customerGroupName.Length;
               ++i; cmd.Parameters.Add("@customerGroupName",OleDbType.Char,i*2).Value=computer.customerGroupName;
            }
            if(computer.companyName==null || computer.companyName=="")
               cmd.Parameters.Add("@companyName",OleDbType.Char,255).Value="";
            else {
               int i=computer.companyName.Length;
               ++i; cmd.Parameters.Add("@companyName",OleDbType.Char,i*2).Value=computer.companyName;
            }
            cmd.Connection=objcon;
            cmd.ExecuteNonQuery();
            cmd.Dispose();
            // As in saveComputer, true means the UPDATE ran, not that a row with that compteur
            // existed.
            bR=true;
            }
         }
      catch (Exception e) {
            errorT = e.Message;
         }
      finally{
         // This method also disposes the connection after closing it.
         if(objcon!=null) {
            if(objcon.State==ConnectionState.Open)
              objcon.Close();
            objcon.Dispose();
            }
         }
      return bR;
      }
   // insère un client
   public int insertCustomer(TVToolsResponseCustomerEVW computer, ref string errorT) {
      // Returns the new row's identity, or 0 when ok is not 1 or when any step fails.
      if(typeDB==1)
         return insertCustomerCE(computer, ref errorT);
      else if(typeDB==2)
         return insertCustomerSQL(computer, ref errorT);
      int iR=0;
      if(ok!=1)
         return 0;
      OleDbConnection objcon=null;
      try {
         objcon=new OleDbConnection(myConnectionString);
         if(objcon!=null) {
            objcon.Open();
            // The column list and the VALUES list are built in parallel, so every column added
            // here needs a matching value at the same position below.
            String strSQL= "INSERT INTO Customers("
                         + "[Title]"
                         + ",[FirstName]"
                         + ",[LastName]"
                         + ",[Address1]"
                         + ",[Address2]"
                         + ",[Town]"
                         + ",[Zip]"
                         + ",[State]"
                         + ",[Country]"
                         + ",[Language]"
                         + ",[Tariff]"
                         + ",[Status]"
                         + ",[PIN]"
                         + ",[Location]"
                         + ",[LocationName]"
                         + ",[TariffName]"
                         + ",[customerGroup]"
                       + ",[customerGroupName]"
                         + ",[company]"
                         + ",[companyName]"
                         + ",[kodiLanguage]";
            // The optional date columns are appended in the order RightStart then RightEnd, which
            // the value part below repeats, so a customer with only RightEnd gets one extra column
            // and one extra value.
            if(computer.RightStart!=null) {
               strSQL+=",[RightStart]";
               }
            if(computer.RightEnd!=null) {
               strSQL+=",[RightEnd]";
               }
            strSQL+=") VALUES (";
            // Here Country, Language, Tariff, Status, Location, customerGroup, company and
            // kodiLanguage are all quoted literals, unlike the unquoted form used in saveCustomer.
            strSQL+= "'"+computer.Title.ToString()+"',"
                      +"?,"
                      +"?,"
                      +"?,"
                      +"?,"
                      + "?,"
                      + "?,"
                      + "?,"
                      + "'"+computer.Country.ToString()+"',"
                      + "'"+computer.Language.ToString()+"',"
                      + "'"+computer.Tariff.ToString()+"',"
                      + "'"+computer.Status.ToString()+"',"+
                      "?,"+
                      "'"+computer.Location.ToString()+"',"+  // utiliser la location employé
                      "?,"+
                      "?,"+
                      "'"+computer.customerGroup.ToString()+"',"
                      +"?,"+
                      "'"+computer.company.ToString()+"',"
                      +"?,"+
                      "'"+computer.kodiLanguage.ToString()+"'";
            if(computer.RightStart!=null) {
               DateTime dt=(DateTime)computer.RightStart;
               // Dates on insert are formatted without seconds, whereas saveCustomer writes them
               // with seconds.
               String sdt=dt.ToString("yyyy-MM-dd HH:mm",System.Globalization.CultureInfo.InvariantCulture);
               strSQL+=",#"+sdt+"#";
               }
            if(computer.RightEnd!=null) {
               DateTime dt=(DateTime)computer.RightEnd;
               String sdt=dt.ToString("yyyy-MM-dd HH:mm",System.Globalization.CultureInfo.InvariantCulture);
               strSQL+=",#"+sdt+"#";
               }
            strSQL+=");";
            // The parameters are added in the same order as the ? markers in VALUES: FirstName
            // through State, then PIN, LocationName, TariffName, customerGroupName and
            // companyName.
            OleDbCommand cmd=new OleDbCommand(strSQL);
            if(computer.FirstName==null || computer.FirstName=="")
               cmd.Parameters.Add("@FirstName",OleDbType.Char,255).Value="";
            else {
               int i=computer.FirstName.Length;
               ++i; cmd.Parameters.Add("@FirstName",OleDbType.Char,i*2).Value=computer.FirstName;
            }
            if(computer.LastName==null || computer.LastName=="")
               cmd.Parameters.Add("@LastName",OleDbType.Char,255).Value="";
            else {
               int i=computer.LastName.Length;
               ++i; cmd.Parameters.Add("@LastName",OleDbType.Char,i*2).Value=computer.LastName;
            }
            if(computer.Address1==null || computer.Address1=="")
               cmd.Parameters.Add("@Address1",OleDbType.Char,255).Value="";
            else {
               int i=computer.Address1.Length;
               ++i; cmd.Parameters.Add("@Address1",OleDbType.Char,i*2).Value=computer.Address1;
            }
            if(computer.Address2==null || computer.Address2=="")
               cmd.Parameters.Add("@Address2",OleDbType.Char,255).Value="";
            else {
               int i=computer.Address2.Length;
               ++i; cmd.Parameters.Add("@Address2",OleDbType.Char,i*2).Value=computer.Address2;
            }
            if(computer.Town==null || computer.Town=="")
               cmd.Parameters.Add("@Town",OleDbType.Char,255).Value="";
            else {
               int i=computer.Town.Length;
               ++i; cmd.Parameters.Add("@Town",OleDbType.Char,i*2).Value=computer.Town;
            }
            if(computer.Zip==null || computer.Zip=="")
               cmd.Parameters.Add("@Zip",OleDbType.Char,255).Value="";
            else {
               int i=computer.Zip.Length;
               ++i; cmd.Parameters.Add("@Zip",OleDbType.Char,i*2).Value=computer.Zip;
            }
            if(computer.State==null || computer.State=="")
               cmd.Parameters.Add("@State",OleDbType.Char,255).Value="";
            else {
               int i=computer.State.Length;
               ++i; cmd.Parameters.Add("@State",OleDbType.Char,i*2).Value=computer.State;
            }
            if(computer.PIN==null || computer.PIN=="")
               cmd.Parameters.Add("@PIN",OleDbType.Char,255).Value="";
            else {
               int i=computer.PIN.Length;
               ++i; cmd.Parameters.Add("@PIN",OleDbType.Char,i*2).Value=computer.PIN;
            }
            if(computer.LocationName==null || computer.LocationName=="")
               cmd.Parameters.Add("@LocationName",OleDbType.Char,255).Value="";
            else {
               int i=computer.LocationName.Length;
               ++i; cmd.Parameters.Add("@LocationName",OleDbType.Char,i*2).Value=computer.LocationName;
            }
            if(computer.TariffName==null || computer.TariffName=="")
               cmd.Parameters.Add("@TariffName",OleDbType.Char,255).Value="";
            else {
               int i=computer.TariffName.Length;
               ++i; cmd.Parameters.Add("@TariffName",OleDbType.Char,i*2).Value=computer.TariffName;
            }
            if(computer.customerGroupName==null || computer.customerGroupName=="")
               cmd.Parameters.Add("@customerGroupName",OleDbType.Char,255).Value="";
            else {
               int i=computer.customerGroupName.Length;
               ++i; cmd.Parameters.Add("@customerGroupName",OleDbType.Char,i*2).Value=computer.customerGroupName;
            }
            if(computer.companyName==null || computer.companyName=="")
               cmd.Parameters.Add("@companyName",OleDbType.Char,255).Value="";
            else {
               int i=computer.companyName.Length;
               ++i; cmd.Parameters.Add("@companyName",OleDbType.Char,i*2).Value=computer.companyName;
            }
            cmd.Connection=objcon;
            cmd.ExecuteNonQuery();
            // @@Identity returns the last autonumber made on this connection, so it has to run on
            // the same open connection straight after the INSERT.
            strSQL="Select @@Identity";
            cmd.CommandText=strSQL;
            // The scalar is cast straight to int, so iR stays 0 unless both the insert and this
            // query succeed.
            iR=(int)cmd.ExecuteScalar();
            cmd.Dispose();
            }
         }
      catch (Exception e) {
            errorT = e.Message;
         }
      finally {
         if(objcon!=null) {
            if(objcon.State==ConnectionState.Open)
              objcon.Close();
            // The connection is closed and disposed here whether the insert succeeded or failed.
            objcon.Dispose();
            }
         }
      return iR;
      }
}
}
