/*
 * Holds three pieces: a versioned schema upgrade for the SQL Server database, a two-way string
 * cipher, and serializable record classes whose fields match the tables that upgrade creates. The
 * upgrade reads a single version row, writes the target version, and only then issues its full
 * list of table and column creation calls. The cipher pairs Encrypt and Decrypt around one key and
 * one mode, so a value can only be read back with the same useHashing flag. The computer record
 * keeps extra settings packed into its S4 and S5 strings: metArgument unpacks them into fields
 * ignored by XML serialization, and faitArgument and faitArgument1 pack them back.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Data.SqlTypes;
using System.Security.Cryptography;

namespace everyWhereDatabase{
    //------------------------------------------------------------------------
    public partial class TVToolsEveryWhereDatabase{

		/// <summary>
		/// Brings the schema up to version 15, taken from the local theoric. Nothing is thrown to
		/// the caller: on failure the message is logged and returned through errorT. The connection
		/// must already be open, because the commands are bound to it and run directly.
		/// </summary>
		public void updateDatabaseDefinitionSQL(ref SqlConnection myConnection,ref string errorT) {
			try{
				SqlCommand myCommand = new SqlCommand("SELECT * FROM databaseVersion;");
				myCommand.Connection=myConnection;
				// Raising this number makes every older database run the whole creation list below
				// again, including the tables and columns of earlier versions, since that list is
				// not split by version.
				int theoric=15;
				int databaseVersion=0;
				bool toUpdate=false;

				// The reader is closed in both branches before any other command runs, because a
				// SqlConnection normally refuses a second command while a data reader is still
				// open on it.
				SqlDataReader myReader=myCommand.ExecuteReader();

				if(myReader.Read()){
					string tT=myReader["version"].ToString();
					// Column index 1 of the first row is taken as the stored version; a NULL there
					// leaves 0, which counts as older than theoric and triggers the upgrade.
					if(!myReader.IsDBNull(1))databaseVersion=myReader.GetInt32(1);

					myReader.Close();myReader.Dispose();

					// Example: a stored 14 is rewritten as 15 and the schema steps run, while a
					// stored 15 or higher skips everything.
					if(databaseVersion<theoric){
						// The version is written before the schema steps run. If a later creation
						// call throws, the catch only records the message, and the next call sees
						// the new version and does not retry.
						SqlCommand myCommand1 = new SqlCommand("UPDATE databaseVersion SET databaseVersion.[version]="+theoric.ToString()+";");
						myCommand1.Connection=myConnection;
						myCommand1.ExecuteNonQuery();
						myCommand1.Dispose();

						toUpdate=true;
					}
				}else{
					// An empty databaseVersion table is treated as a fresh database: a row holding
					// theoric is inserted and the full schema is created.
					myReader.Close();myReader.Dispose();

					SqlCommand myCommand1 = new SqlCommand("INSERT INTO databaseVersion([version]) VALUES "+
						"('"+theoric.ToString()+"');"
					);
					myCommand1.Connection=myConnection;
					myCommand1.ExecuteNonQuery();
					myCommand1.Dispose();

					toUpdate=true;
				}

				if(toUpdate){
					AjouteDebug("updateDatabaseDefinitionSQL");
					// Each table is created with "compteur" as its named key column, then its
					// columns are added one by one. Errors from the column calls may be reported
					// through the shared errorT reference.
					createTableSQL(ref myConnection,"Customers","compteur");

					createFieldSQL(ref myConnection,"Customers","Title","INT",ref errorT);
					createFieldSQL(ref myConnection,"Customers","FirstName","NVARCHAR(255)",ref errorT);
					createFieldSQL(ref myConnection,"Customers","LastName","NVARCHAR(255)",ref errorT);
					createFieldSQL(ref myConnection,"Customers","Address1","NVARCHAR(255)",ref errorT);
					createFieldSQL(ref myConnection,"Customers","Address2","NVARCHAR(255)",ref errorT);
					createFieldSQL(ref myConnection,"Customers","Town","NVARCHAR(255)",ref errorT);
					createFieldSQL(ref myConnection,"Customers","ZIP","NVARCHAR(255)",ref errorT);
					createFieldSQL(ref myConnection,"Customers","State","NVARCHAR(255)",ref errorT);
					createFieldSQL(ref myConnection,"Customers","Country","INT",ref errorT);
					createFieldSQL(ref myConnection,"Customers","Language","INT",ref errorT);
					createFieldSQL(ref myConnection,"Customers","Location","INT",ref errorT);
					createFieldSQL(ref myConnection,"Customers","Tariff","INT",ref errorT);
					createFieldSQL(ref myConnection,"Customers","Status","INT",ref errorT);
					createFieldSQL(ref myConnection,"Customers","PIN","NVARCHAR(255)",ref errorT);
					createFieldSQL(ref myConnection,"Customers","RightStart","DATETIME",ref errorT);
					createFieldSQL(ref myConnection,"Customers","RightEnd","DATETIME",ref errorT);
					createFieldSQL(ref myConnection,"Customers","LocationName","NVARCHAR(255)",ref errorT);
					createFieldSQL(ref myConnection,"Customers","TariffName","NVARCHAR(255)",ref errorT);
					createFieldSQL(ref myConnection,"Customers","customerGroup","INT",ref errorT);
					createFieldSQL(ref myConnection,"Customers","customerGroupName","NVARCHAR(255)",ref errorT);
					createFieldSQL(ref myConnection,"Customers","company","INT",ref errorT);
					createFieldSQL(ref myConnection,"Customers","companyName","NVARCHAR(255)",ref errorT);
					createFieldSQL(ref myConnection,"Customers","kodiLanguage","INT",ref errorT);

					//MediasI
					createTableSQL(ref myConnection,"MediasI","compteur");

					createFieldSQL(ref myConnection,"MediasI","idTELREVEX","INT",ref errorT);
					createFieldSQL(ref myConnection,"MediasI","Title","NVARCHAR(255)",ref errorT);
					createFieldSQL(ref myConnection,"MediasI","filename","NVARCHAR(255)",ref errorT);
					createFieldSQL(ref myConnection,"MediasI","startD","DATETIME",ref errorT);
					createFieldSQL(ref myConnection,"MediasI","endD","DATETIME",ref errorT);
					createFieldSQL(ref myConnection,"MediasI","maxCount","INT",ref errorT);
					createFieldSQL(ref myConnection,"MediasI","param1","NVARCHAR(4000)",ref errorT);
					createFieldSQL(ref myConnection,"MediasI","param2","NVARCHAR(4000)",ref errorT);
					createFieldSQL(ref myConnection,"MediasI","param3","NVARCHAR(4000)",ref errorT);
					createFieldSQL(ref myConnection,"MediasI","param4","NVARCHAR(4000)",ref errorT);

					//subMediasI
					createTableSQL(ref myConnection,"subMediasI","compteur");

					createFieldSQL(ref myConnection,"subMediasI","idMediasI","INT",ref errorT);
					createFieldSQL(ref myConnection,"subMediasI","idComputer","INT",ref errorT);
					createFieldSQL(ref myConnection,"subMediasI","startD","DATETIME",ref errorT);
					createFieldSQL(ref myConnection,"subMediasI","endD","DATETIME",ref errorT);
					createFieldSQL(ref myConnection,"subMediasI","maxCount","INT",ref errorT);
					createFieldSQL(ref myConnection,"subMediasI","curCount","INT",ref errorT);
					createFieldSQL(ref myConnection,"subMediasI","param1","NVARCHAR(4000)",ref errorT);
					createFieldSQL(ref myConnection,"subMediasI","param2","NVARCHAR(4000)",ref errorT);
					createFieldSQL(ref myConnection,"subMediasI","param3","NVARCHAR(4000)",ref errorT);
					createFieldSQL(ref myConnection,"subMediasI","param4","NVARCHAR(4000)",ref errorT);

					//statsMDB
					createTableSQL(ref myConnection,"statsMDB","compteur");

					createFieldSQL(ref myConnection,"statsMDB","mdbId","INT",ref errorT);
					createFieldSQL(ref myConnection,"statsMDB","mdbName","NVARCHAR(512)",ref errorT);
					createFieldSQL(ref myConnection,"statsMDB","mdbRecordId","INT",ref errorT);
					createFieldSQL(ref myConnection,"statsMDB","Title","NVARCHAR(4000)",ref errorT);
					createFieldSQL(ref myConnection,"statsMDB","lastModified","DATETIME",ref errorT);

					//statsMDBSub
					createTableSQL(ref myConnection,"statsMDBSub","compteur");

					createFieldSQL(ref myConnection,"statsMDBSub","statsMDBId","INT",ref errorT);
					createFieldSQL(ref myConnection,"statsMDBSub","idComputer","INT",ref errorT);
					createFieldSQL(ref myConnection,"statsMDBSub","startD","DATETIME",ref errorT);
					createFieldSQL(ref myConnection,"statsMDBSub","version","INT",ref errorT);

					//Besat
					createTableSQL(ref myConnection,"Besat","compteur");

					createFieldSQL(ref myConnection,"Besat","idMEI","INT",ref errorT);
					createFieldSQL(ref myConnection,"Besat","idSEI","INT",ref errorT);
					createFieldSQL(ref myConnection,"Besat","nbreP","INT",ref errorT);
					createFieldSQL(ref myConnection,"Besat","nbreR","INT",ref errorT);

					//BesatLogs
					createTableSQL(ref myConnection,"BesatLogs","compteur");

					createFieldSQL(ref myConnection,"BesatLogs","idMEI","INT",ref errorT);
					createFieldSQL(ref myConnection,"BesatLogs","idSEI","INT",ref errorT);
					createFieldSQL(ref myConnection,"BesatLogs","dateDiff","DATETIME",ref errorT);
					createFieldSQL(ref myConnection,"BesatLogs","mode","INT",ref errorT);

					//MapBox
					createTableSQL(ref myConnection,"MapBox","compteur");

					createFieldSQL(ref myConnection,"MapBox","type","INT",ref errorT);
					createFieldSQL(ref myConnection,"MapBox","param1","NVARCHAR(4000)",ref errorT);
					createFieldSQL(ref myConnection,"MapBox","param2","NVARCHAR(4000)",ref errorT);
					createFieldSQL(ref myConnection,"MapBox","param3","NVARCHAR(4000)",ref errorT);
					createFieldSQL(ref myConnection,"MapBox","param4","NVARCHAR(4000)",ref errorT);
					createFieldSQL(ref myConnection,"MapBox","asked","DATETIME",ref errorT);
					createFieldSQL(ref myConnection,"MapBox","last","DATETIME",ref errorT);
					//----------------------
					createTableSQL(ref myConnection,"MediasInfo","compteur");

					createFieldSQL(ref myConnection,"MediasInfo","idTELREVEX","INT",ref errorT);
					createFieldSQL(ref myConnection,"MediasInfo","Title","NVARCHAR(255)",ref errorT);
					createFieldSQL(ref myConnection,"MediasInfo","filename","NVARCHAR(255)",ref errorT);
					createFieldSQL(ref myConnection,"MediasInfo","startD","DATETIME",ref errorT);
					createFieldSQL(ref myConnection,"MediasInfo","endD","DATETIME",ref errorT);
					createFieldSQL(ref myConnection,"MediasInfo","maxCount","INT",ref errorT);
					createFieldSQL(ref myConnection,"MediasInfo","param1","NVARCHAR(4000)",ref errorT);
					createFieldSQL(ref myConnection,"MediasInfo","param2","NVARCHAR(4000)",ref errorT);
					createFieldSQL(ref myConnection,"MediasInfo","param3","NVARCHAR(4000)",ref errorT);
					createFieldSQL(ref myConnection,"MediasInfo","param4","NVARCHAR(4000)",ref errorT);

					//statsDiffs
					createTableSQL(ref myConnection,"statsDiffs","compteur");

					createFieldSQL(ref myConnection,"statsDiffs","diffId","INT",ref errorT);
					createFieldSQL(ref myConnection,"statsDiffs","mdbId","INT",ref errorT);
					createFieldSQL(ref myConnection,"statsDiffs","mdbType","INT",ref errorT);
					createFieldSQL(ref myConnection,"statsDiffs","lastModified","DATETIME",ref errorT);

				}
			}catch(Exception ex){
				// Any exception aborts the remaining steps at the point it happened; tables and
				// columns created before it stay in place.
				AjouteDebug("updateDatabaseDefinitionSQL1 error="+ex.Message);
				errorT=ex.Message;
			}
		}
    }
    //-----------------------------------------------------
	public class CryptorEngine {

		/// <summary>
		/// Encrypts the UTF-8 bytes of toEncrypt with TripleDES in ECB mode with PKCS7 padding and
		/// returns Base64 text. With useHashing the key is the 16-byte MD5 digest of the key
		/// string; otherwise the key string's own UTF-8 bytes are used, and the Key setter throws
		/// unless their length is valid for TripleDES. A null input throws from Encoding.GetBytes.
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = false)]
		[System.Reflection.Obfuscation(Exclude = false, Feature = "encrypt symbol names", ApplyToMembers = true)]
		[System.Reflection.Obfuscation(Exclude = false, Feature = "virtualization", ApplyToMembers = true)]
		public static string Encrypt(string toEncrypt, bool useHashing) {
			string key="ENCRYPTION_KEY_PLACEHOLDER";
			byte[] keyArray;
			byte[] toEncryptArray = System.Text.Encoding.UTF8.GetBytes(toEncrypt);
			if(useHashing) {
				MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
				keyArray=hashmd5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(key));
				hashmd5.Clear();
			}else keyArray = System.Text.Encoding.UTF8.GetBytes(key);
			TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider() {Key = keyArray,Mode = CipherMode.ECB,
            Padding = PaddingMode.PKCS7 };
			byte[] resultArray = tdes.CreateEncryptor().TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
			tdes.Clear();
			return Convert.ToBase64String(resultArray, 0, resultArray.Length);
		}

		/// <summary>
		/// Reverses Encrypt: decodes Base64, decrypts with the same key derivation, and returns the
		/// UTF-8 text. It must be called with the same useHashing value used for encryption;
		/// otherwise the padding check fails and an exception is thrown. Text that is not Base64
		/// throws a FormatException.
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = false)]
		[System.Reflection.Obfuscation(Exclude = false, Feature = "encrypt symbol names", ApplyToMembers = true)]
		[System.Reflection.Obfuscation(Exclude = false, Feature = "virtualization", ApplyToMembers = true)]
		public static string Decrypt(string cipherString, bool useHashing) {
			string key="ENCRYPTION_KEY_PLACEHOLDER";
			byte[] keyArray;
			byte[] toEncryptArray = Convert.FromBase64String(cipherString);
			if(useHashing) {
				MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
				keyArray=hashmd5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(key));
				hashmd5.Clear();
			}else keyArray = System.Text.Encoding.UTF8.GetBytes(key);
			TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider() {Key = keyArray,Mode = CipherMode.ECB,
            Padding = PaddingMode.PKCS7 };
			byte[] resultArray = tdes.CreateDecryptor().TransformFinalBlock(toEncryptArray, 0,
            toEncryptArray.Length);
			tdes.Clear();
			return System.Text.Encoding.UTF8.GetString(resultArray);
		}
		/// <summary>
		/// Returns the empty string and one fixed literal unchanged instead of encrypting them, and
		/// always uses the hashed key. TELREVEXDecrypt applies the same two exceptions, so these
		/// values round-trip as plain text.
		/// </summary>
		public static string TELREVEXEncrypt(string toEncrypt) {
			if(toEncrypt=="" || toEncrypt=="melusine")return toEncrypt;
			else return Encrypt(toEncrypt,true).Trim();
		}
		/// <summary>
		/// Because of the matching pass-through, a stored value equal to the fixed literal is never
		/// passed to Decrypt. Any other non-empty value must be valid Base64 cipher text.
		/// </summary>
		public static string TELREVEXDecrypt(string cipherString) {
			if(cipherString=="" || cipherString=="melusine")return cipherString;
			else return Decrypt(cipherString,true);
		}
	}
	//-----------------------------------
	[System.Serializable]
	[System.Reflection.Obfuscation(Exclude = true)]
	public class TVToolsResponseGetCompaniesEVW {
		/// <summary>
		/// The lists start empty rather than null, so a new instance serializes cleanly even when
		/// nothing is added. The error string defaults to "".
		/// </summary>
		public List<int> id=new List<int>();
		public List<int> master=new List<int>();
		public List<string> name=new List<string>();
		public string error="";
	}
	//----------------------------------------------
	[System.Serializable]
	[System.Reflection.Obfuscation(Exclude = true)]
	public partial class TVToolsResponseComputersEVW {
		/// <summary>
		/// The fields without XmlIgnore make up the serialized record, and S4 and S5 also carry the
		/// packed settings. The XmlIgnore fields are only filled from S4 and S5 through metArgument
		/// and are written back by faitArgument and faitArgument1.
		/// </summary>
		public int counterID;
		public string PCName = "";
		public string machineCode = "";
		public int type;
		public int company_ID;
		public string Description;
		public int MaintenanceType;
		public string MaintenanceLogin = "";
		public string MaintenancePassword = "";
		public string MaintenanceName = "";
		public string S1 = "";
		public string S2 = "";
		public string S3 = "";
		public string S4 = "";
		public string S5 = "";
		public string S6 = "";
		public int level;
		public string levelName = "";
		public bool present = true;
		/// <summary>
		/// These fields are skipped by XmlSerializer, so after deserialization they keep their
		/// defaults until metArgument is called.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore] public int doNotSendAlarm  =0;
		[System.Xml.Serialization.XmlIgnore] public int picture = 0;
		[System.Xml.Serialization.XmlIgnore] public int flag1 = 0;
		[System.Xml.Serialization.XmlIgnore] public string IP = "";
		[System.Xml.Serialization.XmlIgnore] public string infoIP = "";
		[System.Xml.Serialization.XmlIgnore] public string lat = "";
		[System.Xml.Serialization.XmlIgnore] public string lon = "";
		[System.Xml.Serialization.XmlIgnore] public string var0 = "";
		[System.Xml.Serialization.XmlIgnore] public string var1 = "";
		[System.Xml.Serialization.XmlIgnore] public string var2 = "";
		[System.Xml.Serialization.XmlIgnore] public int dureeMedia = 0;
		[System.Xml.Serialization.XmlIgnore] public string listeMedia = "";
		[System.Xml.Serialization.XmlIgnore] public bool mustIncludePauseEmi = false;
		[System.Xml.Serialization.XmlIgnore] public string MAC = "";
		[System.Xml.Serialization.XmlIgnore] public int heure1=0;
		[System.Xml.Serialization.XmlIgnore] public int heure2=0;
		[System.Xml.Serialization.XmlIgnore] public int heure3=0;
		[System.Xml.Serialization.XmlIgnore] public int heure4=0;
		[System.Xml.Serialization.XmlIgnore] public int heure5=0;
		[System.Xml.Serialization.XmlIgnore] public int heure6=0;
		[System.Xml.Serialization.XmlIgnore] public int freeSpace=0;
		[System.Xml.Serialization.XmlIgnore] public bool alarm = false;
		[System.Xml.Serialization.XmlIgnore] public int RDPWidth=0,RDPHeight=0;
		[System.Xml.Serialization.XmlIgnore] public string ipLocal="";
		[System.Xml.Serialization.XmlIgnore] public int licencePb = 0;

		/// <summary>
		/// Adds a timestamped line to a fixed log file and creates the file the first time. Any I/O
		/// error is swallowed, so logging never interrupts the caller.
		/// </summary>
		public void AjouteDebug(string mes) {
			try{
				StreamWriter dFile;
				string d="c:\\braralin\\log.txt";

				// This text is always added, making the file longer over time
				// if it is not deleted.
				if(File.Exists(d)) {dFile=File.AppendText(d);} else {dFile=File.CreateText(d);}
				dFile.WriteLine(DateTime.Now.ToString() +":" +mes);
				dFile.Flush();
				dFile.Close();
			}catch{}
		}

		/// <summary>
		/// Copies only the serialized fields into a new BraraLinResponseComputersEVW. None of the
		/// XmlIgnore fields decoded from S4 and S5 are carried over, but S4 and S5 are, so the copy
		/// can decode them again.
		/// </summary>
		public BraraLinResponseComputersEVW copie(){
			BraraLinResponseComputersEVW tv=new BraraLinResponseComputersEVW();
			tv.counterID=counterID;
			tv.PCName = PCName;
			tv.machineCode = machineCode;
			tv.type=type;
			tv.company_ID=company_ID;
			tv.Description = Description;
			tv.MaintenanceType=MaintenanceType;
			tv.MaintenanceLogin = MaintenanceLogin;
			tv.MaintenancePassword = MaintenancePassword;
			tv.MaintenanceName = MaintenanceName;
			tv.S1 = S1;
			tv.S2 = S2;
			tv.S3 = S3;
			tv.S4 = S4;
			tv.S5 = S5;
			tv.S6 = S6;
			tv.level=level;
			tv.levelName = levelName;
			tv.present=present;
			return tv;
		}

		/// <summary>
		/// Every derived field is reset first, so a key missing from S4 or S5 leaves its default
		/// rather than a value from an earlier call. Numeric keys use TryParse, which leaves 0 when
		/// the text is not a number.
		/// </summary>
		public void metArgument(){ //extrait les arguments des champs S4 et S5
			doNotSendAlarm=0;picture=0;flag1=0;IP="";infoIP="";var0="";var1="";var2="";lat="";lon="";MAC="";
			freeSpace=0;ipLocal="";
			alarm = false;
			licencePb = 0;
			RDPWidth=0;RDPHeight=0;
			//Pour S4
			if(S4!=null && S4!=""){
				string mon=getArgument(S4,1);
				if(mon!=""){

					try{
						Int32.TryParse(mon,out doNotSendAlarm);
					}catch{}
				}
				mon=getArgument(S4,2);
				if(mon!=""){
					try{
						Int32.TryParse(mon,out picture);
					}catch{}
				}
				mon=getArgument(S4,3);
				if(mon!=""){
					try{
						Int32.TryParse(mon,out flag1);
					}catch{}
				}
				IP=getArgument(S4,4);
				infoIP=getArgument(S4,5);
				lat = getArgument(S4,6);
				lon = getArgument(S4, 7);
				mon=getArgument(S4,8);
				if(mon!=""){
					try{
						Int32.TryParse(mon,out RDPWidth);
					}catch{}
				}
				mon=getArgument(S4,9);
				if(mon!=""){
					try{
						Int32.TryParse(mon,out RDPHeight);
					}catch{}
				}
			}
			//param provenant de S5
			if(S5!=null && S5!=""){
				// S5 keys: 1 MAC, 2 free space, 3 local IP, 4 licence value, 5 to 7 var0 to var2.
				MAC=getArgument(S5,1);
				string mon=getArgument(S5,2);
				if(mon!=""){
					try{
						// Int32.Parse throws on bad text and the catch leaves freeSpace at 0 with
						// alarm false. A parsed value below 15, including 0 or a negative number,
						// sets alarm.
						freeSpace=Int32.Parse(mon);
						if(freeSpace<15)alarm=true; // alarme si espace disque < 15%
					}catch{}
				}
				ipLocal=getArgument(S5,3);
				mon=getArgument(S5,4);
				if(mon!=""){
					try{
						Int32.TryParse(mon, out licencePb);
					}catch{}
				}
				var0 = getArgument(S5, 5);
				var1 = getArgument(S5, 6);
				var2 = getArgument(S5, 7);
			}
		}

		public string getArgument(string source, int num) {
			int pos1 = -1;
			int pos2 = -1;
			int n=-1;
			try{
				if(source == null || source == "") return "";

				// Each pass reads the key between the previous separator and the next comma. A
				// value may contain commas, because the search restarts after each '¤', but a
				// value containing '¤' would be cut short.
				do{
					pos2=source.IndexOf(',',pos1+1);
					if(pos2==-1) return "";

					n=Int32.Parse(source.Substring(pos1+1, pos2-pos1-1));
					// Keys are assumed to be in ascending order, which addArgument gives when
					// called in the order used by faitArgument. A larger key ends the search
					// early. Example: asking for 2 in "1,5¤4,x" sees key 1, then key 4 > 2, and
					// returns "".
					if(n>num) return "";
					if(n==num) {
						pos1 = source.IndexOf('¤',pos2+1);
						if(pos1==-1)return source.Substring(pos2+1);
						else return source.Substring(pos2+1, pos1-pos2-1);
					}
					// No '¤' after a non-matching entry means it was the last entry, and the loop
					// ends with "".
					pos1 = source.IndexOf('¤',pos2+1);
				}while(pos1!=-1);

				return "";
			}catch{}
			return "";
		}
		/// <summary>
		/// Rebuilds S4 from the derived fields in ascending key order, so getArgument can stop
		/// early. Zero numbers and empty strings are left out, and decoding then gives back the
		/// same 0 or "" default. Example: doNotSendAlarm 1 and IP "x" give "1,1¤4,x".
		/// </summary>
		public void faitArgument(){ //fait le champ  S4 à partir des données
			S4="";
			if(doNotSendAlarm!=0)S4=addArgument(S4, 1,doNotSendAlarm.ToString());
			if(picture!=0)S4=addArgument(S4, 2,picture.ToString());
			if(flag1!=0)S4=addArgument(S4, 3,flag1.ToString());
			if(IP!="")S4=addArgument(S4, 4,IP);
			if(infoIP!="")S4=addArgument(S4, 5,infoIP);
			if(lat!="")S4=addArgument(S4, 6,lat);
			if(lon!="")S4=addArgument(S4, 7,lon);
			if(RDPWidth!=0)S4=addArgument(S4, 8,RDPWidth.ToString());
			if(RDPHeight!=0)S4=addArgument(S4, 9,RDPHeight.ToString());
		}
		/// <summary>
		/// Rebuilds S5 in the same way from MAC, freeSpace, ipLocal, licencePb and var0 to var2.
		/// alarm is not stored, because metArgument derives it again from freeSpace.
		/// </summary>
		public void faitArgument1(){
			S5="";
			if(MAC!="")S5=addArgument(S5, 1,MAC);
			if(freeSpace!=0)S5=addArgument(S5, 2,freeSpace.ToString());
			if(ipLocal!="")S5=addArgument(S5,3,ipLocal);
			if (licencePb != 0) S5=addArgument(S5, 4, licencePb.ToString());
			if(var0 != "") S5=addArgument(S5, 5,var0);
			if(var1 != "") S5 = addArgument(S5, 6, var1);
			if (var2 != "") S5 = addArgument(S5, 7, var2);
		}
		/// <summary>
		/// Adds "num,arg" to source, with '¤' between entries. A null or empty arg leaves source
		/// unchanged, so a key is never written with an empty value. Example: ("1,1", 4, "x")
		/// returns "1,1¤4,x".
		/// </summary>
		public string addArgument(string source, int num, string arg){
			if(source == null) source = "";
			if(arg == null || arg == "") return source;

			if(source == "") return source + num.ToString() + "," + arg;
			else return source + "¤" + num.ToString() + "," + arg; 
		}
	}
	//-----------------------------------
	[System.Serializable]
	[System.Reflection.Obfuscation(Exclude = true)]
	public class statsMDBSub {
		/// <summary>
		/// Has the same field names as the columns created for the statsMDBSub table, with counter
		/// in place of the compteur key column.
		/// </summary>
		public int counter;
		public int statsMDBId;
		public int idComputer;
		public DateTime startD;
		public int version;
	}
	//-----------------------------------
	[System.Serializable]
	[System.Reflection.Obfuscation(Exclude = true)]
	public class statsDiffs{
		/// <summary>
		/// Has the same field names as the statsDiffs table columns; lastModified is a plain
		/// DateTime, so an unset value is DateTime.MinValue, not null.
		/// </summary>
		public int counter;
		public int diffId;
		public int mdbId;
		public int mdbType;
		public DateTime lastModified;
	}
	//-----------------------------------
	[System.Serializable]
	[System.Reflection.Obfuscation(Exclude = true)]
	public class statsMDB{
		/// <summary>
		/// Has the same field names as the statsMDB table columns. The strings start as "" so
		/// serialization never sees null for new instances.
		/// </summary>
		public int counter;
		public int mdbId;
		public string mdbName="";
		public int mdbRecordId;
		public string Title="";
		public DateTime lastModified;
	}
	//-----------------------------------
	[System.Serializable]
	[System.Reflection.Obfuscation(Exclude = true)]
	public class mapBoxItem {
		/// <summary>
		/// Has the same field names as the MapBox table columns. The asked and last fields are
		/// non-nullable and default to DateTime.MinValue.
		/// </summary>
		public int counter;
		public int type;
		public string param1="";
		public string param2="";
		public string param3="";
		public string param4="";
		public DateTime asked;
		public DateTime last;
	}
	//------------------------------
	[System.Serializable]
	[System.Reflection.Obfuscation(Exclude = true)]
	public class TVToolsResponseCustomerEVW {
		/// <summary>
		/// Has the same field names as the Customers table columns, except that Zip differs in case
		/// from the ZIP column.
		/// </summary>
		public int counter;
		public int Title;
		public string FirstName="";
		public string LastName="";
		public string Address1="";
		public string Address2="";
		public string Town="";
		public string Zip="";
		public string State="";
		public int Country;
		public int Language;
		public int Location;
		public int Tariff;
		public int Status;
		public string PIN="";
		/// <summary>
		/// RightStart and RightEnd are nullable, so a record can leave either date unset instead of
		/// holding DateTime.MinValue.
		/// </summary>
		public DateTime? RightStart;
		public DateTime? RightEnd;
		public string LocationName="";
		public string TariffName="";
		public int customerGroup;
		public string customerGroupName="";
		public int company;
		public string companyName="";
		public int kodiLanguage;
	}
	//-----------------------------
	[System.Serializable]
	[System.Reflection.Obfuscation(Exclude = true)]
	public class TVToolsResponseMediasIEVW{
		/// <summary>
		/// Has the same shape as the MediasI table, except that idTVT stands where the table has
		/// idTELREVEX. startD and endD are nullable so a missing date stays null.
		/// </summary>
		public int compteur;
		public int idTVT;
		public string Title="";
		public string filename="";
		public DateTime? startD;
		public DateTime? endD;
		public int maxCount;
		public string param1="";
		public string param2="";
		public string param3="";
		public string param4="";
	}
	//-----------------------------
	[System.Serializable]
	[System.Reflection.Obfuscation(Exclude = true)]
	public class TVToolsResponseMediasInfoEVW{
		/// <summary>
		/// Has exactly the same fields as TVToolsResponseMediasIEVW but matches the MediasInfo
		/// table, which has the same columns as MediasI.
		/// </summary>
		public int compteur;
		public int idTVT;
		public string Title="";
		public string filename="";
		public DateTime? startD;
		public DateTime? endD;
		public int maxCount;
		public string param1="";
		public string param2="";
		public string param3="";
		public string param4="";
	}
	//--------------------------------
	[System.Serializable]
	[System.Reflection.Obfuscation(Exclude = true)]
	public class TVToolsResponseSubMediasIEVW{
		/// <summary>
		/// Has the same field names as the subMediasI table columns, with the row key held in
		/// compteur. The dates are nullable.
		/// </summary>
		public int compteur;
		public int idMediasI;
		public int idComputer;
		public DateTime? startD;
		public DateTime? endD;
		public int maxCount;
		public int curCount;
		public string param1="";
		public string param2="";
		public string param3="";
		public string param4="";
	}
    //-------------------------
    [System.Serializable]
    [System.Reflection.Obfuscation(Exclude = true)]
    public class besatResult{
		/// <summary>
		/// Holds idME with nbreP and nbreR, the two count fields that share their names with
		/// columns of the Besat table.
		/// </summary>
		public int idME;
		public int nbreP;
		public int nbreR;
	}
}
