using System;
using System.Web;

using QuaviZo.sources;
using System.IO;
using System.Configuration;
using everyWhereDatabase;
using System.Reflection;
using Chilkat;


namespace TVTUploader.Models {
    public sealed class Singleton {
        /// <summary>
        /// Volatile makes the double-checked lock below hand other threads only a fully built
        /// instance.
        /// </summary>
        private static volatile Singleton instance;
        private static object syncRoot = new Object();
        public masterTVTClass TVT;  // singleton class
        public QuaviZo.sources.TVTOptions myTVTOptions;
        public int IDMachine;
        /// <summary>
        /// Read from AppSettings as field initializers, before the constructor body runs.
        /// </summary>
        public string path = ConfigurationManager.AppSettings["TVToolsDir"];
        public string URLpath = ConfigurationManager.AppSettings["TVToolsURL"];


        private Singleton() {
            AjouteDebug("Singleton P1");
            TVT = new masterTVTClass(path, 0,true);
            myTVTOptions = new QuaviZo.sources.TVTOptions();

            string optionsFile = TVT.TVToolsLocalDirectory + @"\prive\" + "TVTSchedulerOptions.xml";
            AjouteDebug("Options=" + optionsFile);
            try
            {
                if (TVT.isFileExist(optionsFile))
                {
                    // A null result or any exception falls back to fresh defaults, so myTVTOptions
                    // is never null past this block.
                    myTVTOptions = (QuaviZo.sources.TVTOptions)TVT.DeserializeObject(optionsFile, myTVTOptions);

                    if (myTVTOptions != null)
                    {
                        AjouteDebug("OK for loading options");
                    }
                }
                else
                {
                        AjouteDebug("Singleton Pas d'options!");

                    }
                if( myTVTOptions == null)
                {
                    AjouteDebug("Singleton Options is null!");
                    myTVTOptions = new QuaviZo.sources.TVTOptions();
                }

            }
            catch(Exception ee)
            {
                AjouteDebug("Singleton catch error" + ee.Message);
                myTVTOptions = new QuaviZo.sources.TVTOptions();
                }
            // typeBase 1 means sdf and 2 means mdf; any other value means mdb with typeDB 0.
            switch (myTVTOptions.typeBase) {
                case 1:
                    {
                        TVT.typeDB = 1; // sdf
                        TVT.extDB = "sdf";
                    }
                    break;
                case 2:
                    {
                        TVT.typeDB = 2; // mdf
                        TVT.extDB = "mdf";
                    }
                    break;
                default:
                    {
                        TVT.typeDB = 0;   // mdb
                        TVT.extDB = "mdb";
                    }
                    break;
            }
            
            string filename;
            // For type 2 the filename is the decrypted sqlName. Other types use TVTScheduler.<ext>
            // in the prive folder.
            if (myTVTOptions.typeBase == 2) {
                filename = decryptString(myTVTOptions.sqlName);
                TVT.typeDB = 2;
                TVT.sqlOptions = decryptString(myTVTOptions.sqlOptions);
            }
            else {
                filename = TVT.TVToolsLocalDirectory + @"\prive\" + "TVTScheduler." + TVT.extDB;
            }
            TVT.tvtEVW = new QuaviZo.sources.TVToolsLocalDatabase(TVT, filename, "TVTUploader");
            string pc;
            int pe;

            pc = "";
            pe = 0;
            AjouteDebug("company:" + myTVTOptions.serverPassword + " password:***");
            AjouteDebug("company:" + decryptString(myTVTOptions.serverPassword) + " password:***");

                // The decrypted serverPassword goes first and serverCompany second; IDMachine is
                // filled through ref.
                string retConnect = TVT.tvtEVW.Connect(decryptString(myTVTOptions.serverPassword), decryptString(myTVTOptions.serverCompany)
               , ref IDMachine, "ASP", ref pc, ref pe);

            // On error, or when the connection answers "0", no company ID is set and no data is
            // loaded.
            if (TVT.tvtEVW.error != null) {
                AjouteDebug(TVT.tvtEVW.info);
            }
            else {
                if (retConnect == "0") {
                        AjouteDebug("Singleton pas OK 0!");
                    }
                    else {
                        AjouteDebug("Singleton OK");
                        // A non-numeric answer throws out of the constructor. The instance then
                        // stays null and the next Instance call builds again.
                        TVT.myCompanyID = int.Parse(retConnect);
                        TVT.loadDatasASP();
                    }
            }
            TVT.AjouteDebug("Singleton P4");
            switch (myTVTOptions.langue)
            {
                case 0:
                    optionsFile = TVT.TVToolsLocalDirectory + @"\TVTScheduler\languages\" + "english.xml";
                    break;
                case 1:
                    optionsFile = TVT.TVToolsLocalDirectory + @"\TVTScheduler\languages\" + "french.xml";
                    break;
                case 2:
                    optionsFile = TVT.TVToolsLocalDirectory + @"\TVTScheduler\languages\" + "german.xml";
                    break;
            }
            TVT.chargeMessage(optionsFile);
            AjouteDebug("Singleton P5");
        }

        public static Singleton Instance {
            get {
                // Checked again inside the lock so two threads arriving together build only one
                // instance.
                if (instance == null) {
                    lock (syncRoot) {
                        if (instance == null)
                            instance = new Singleton();
                    }
                }

                return instance;
            }
        }
        [Obfuscation(Exclude = false), Obfuscation(Feature = "encrypt symbol names", Exclude = false), Obfuscation(Feature = "virtualization", Exclude = false)]
        public string decryptString(string source) {
            string res = "";
            try {
                //  Note: Do not refactor this indenpendently. This code is obfuscated.
                //  Any changes made must be re-obfuscated.
                Chilkat.Rsa unlocker = new Chilkat.Rsa();
                bool unlocked = unlocker.UnlockComponent("CHILKAT_UNLOCK_CODE");

                if (!unlocked) {
                    return "";
                }
                Chilkat.Rsa rsa = new Chilkat.Rsa {
                    Charset = "utf-8",
                    EncodingMode = "hex"
                };
                string     keyxml = "RSA_PRIVATE_KEY_XML";
                rsa.ImportPrivateKey(keyxml);
                bool usePrivateKey = true;
                res = rsa.DecryptStringENC(source, usePrivateKey);
            }
            catch(Exception e) {

            }

            return res;
        }

        void AjouteDebug(string mes) {
            try {
                // A separate log from the controller's log.txt, written the same way.
                string fileName = @"C:\tvtools\TVTUploader\log1.txt";
                StreamWriter sw;

                if (System.IO.File.Exists(fileName)) {
                    sw = System.IO.File.AppendText(fileName);
                }
                else {
                    sw = System.IO.File.CreateText(fileName);
                }

                // Write the message
                sw.WriteLine(System.DateTime.Now.ToString() + ":" + mes);

                // Close the file
                sw.Flush();
                sw.Close();
            }
            catch {

            }

        }
   }
}
