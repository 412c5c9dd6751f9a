/*
 * Data models for licences, orders, schedules, display tables, media, devices, uploads, rooms and
 * bookings, meant to be serialized to and from XML or JSON. LLicence1 and LCommande each have a
 * converting constructor that copies a Licence1 or Commande1 record. In that copy, nullable
 * numbers become 0, text is trimmed, and dates become dd/MM/yyyy strings. Most other classes only
 * set defaults in their constructors. Lists are usually created empty, but a few are left null.
 * Several types implement IComparable so lists of them can be sorted by name or title, and
 * TelrevexAngMediaItem puts a number at the start of a title ahead of plain text order.
 */
using System;
using System.Collections.Generic;
using QuaviZo.sources;
using Newtonsoft.Json;

namespace DorvoMex.Models
{
    // Modèle LLicence1
    public class LLicence1
    {
        /// <summary>
        /// Key of the licence, copied as is from the source record with no null handling, so the
        /// source key is a plain int.
        /// </summary>
        public int LicenceId { get; set; }
        public string Code { get; set; }
        public int CommandeId { get; set; }
        public string ScheduleLevel { get; set; }
        public string Nom_Cloud { get; set; }
        public int Type { get; set; }
        /// <summary>
        /// Text form of the expiry date. The converting constructor leaves it as "" when the source
        /// has no date. Date_ExpirationD holds the same date as a DateTime for comparisons.
        /// </summary>
        public string Date_Expiration { get; set; }
        public int Nb_Licences { get; set; }
        public int ClientBraraLinId { get; set; }
        /// <summary>
        /// Alias with no storage of its own: reading or writing it reads or writes
        /// ClientBraraLinId. Serializers see two properties holding one value, and if a payload
        /// carries both names, whichever the deserializer sets last wins.
        /// </summary>
        public int ClientTVToolsId { get { return ClientBraraLinId; } set { ClientBraraLinId = value; } }
        public int DistributeurId { get; set; }
        public int InstallateurId { get; set; }
        public int ScheduleLevelId { get; set; }
        public string Ref_Client { get; set; }

        /// <summary>
        /// Neither sType nor sStatus is set by either constructor, so they stay null until
        /// something assigns them.
        /// </summary>
        public string sType { get; set; }
        public string sStatus { get; set; }
        public string Date_Achat { get; set; }
        /// <summary>
        /// XmlSerializer skips the members marked XmlIgnore. The attribute on its own does not hide
        /// them from Json.NET, which still writes them.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int ScheduleLevelId2 { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public int Type2 { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public DateTime Date_ExpirationD { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public string commandName = "";
        public string Commentaires { get; set; }
        public string error { get; set; }
        /// <summary>
        /// Parameterless constructor for deserializers. Unlike the converting constructor, it
        /// leaves strings null and Date_ExpirationD at DateTime.MinValue rather than 1 January
        /// 1900.
        /// </summary>
        public LLicence1() { }
        /// <summary>
        /// Builds a licence from a Licence1 record. Defaults are written first and then overwritten
        /// only by the source values that are present, so a missing value ends as "" or 0.
        /// Commentaires, Date_Achat and Ref_Client get no default and stay null when the source
        /// lacks them.
        /// </summary>
        public LLicence1(Licence1 com)
        {
            // These defaults must run before the copies below. Otherwise every absent nullable
            // field would keep the language default, which is null for strings.
            Code = "";
            ScheduleLevel = "";
            Type = 0;
            Nom_Cloud = "";
            Date_Expiration = "";
            Nb_Licences = 0;
            ClientBraraLinId = 0;
            DistributeurId = 0;
            InstallateurId = 0;
            ScheduleLevelId = 0;
            error = "";
            LicenceId = com.LicenceId;
            // Text values are trimmed on copy, so "ABC  " from the source becomes "ABC". A null
            // source leaves the "" set above.
            if (com.Code != null)
                Code = com.Code.Trim();
            if (com.CommandeId.HasValue)
                CommandeId = com.CommandeId.Value;
            if (com.ScheduleLevel != null)
                ScheduleLevel = com.ScheduleLevel.Trim();
            if (com.Nom_Cloud != null)
                Nom_Cloud = com.Nom_Cloud.Trim();
            if (com.Type.HasValue)
                Type = com.Type.Value;
            if (com.Date_Expiration.HasValue)
            {
                // In a .NET custom format, "/" is the current culture's date separator. So 5 March
                // 2024 becomes "05/03/2024" under a culture using "/", but "05.03.2024" under one
                // using ".".
                Date_Expiration = com.Date_Expiration.Value.ToString("dd/MM/yyyy");
                Date_ExpirationD = com.Date_Expiration.Value;
            }
            else
            {
                // A missing expiry becomes 1 January 1900, so comparisons treat it as earlier than
                // any real date, while Date_Expiration stays "".
                Date_ExpirationD = new DateTime(1900, 1, 1);
            }
            if (com.Nb_Licences.HasValue)
                Nb_Licences = com.Nb_Licences.Value;
            if (com.ClientBraraLinId.HasValue)
                ClientBraraLinId = com.ClientBraraLinId.Value;
            if (com.DistributeurId.HasValue)
                DistributeurId = com.DistributeurId.Value;
            if (com.InstallateurId.HasValue)
                InstallateurId = com.InstallateurId.Value;
            if (com.ScheduleLevelId.HasValue)
                ScheduleLevelId = com.ScheduleLevelId.Value;
            // param1 and param2 are copied as trimmed text into Commentaires and Date_Achat.
            // Date_Achat is not parsed or reformatted, unlike Date_Expiration.
            if (com.param1 != null)
                Commentaires = com.param1.Trim();
            if (com.param2 != null)
                Date_Achat = com.param2.Trim();

            // Runs after the copy, so a source Type of 0 and a missing Type both end as 2067. A
            // record built by this constructor never reports Type 0.
            if (Type == 0)
            {
                Type = 2067;
            }
        }
    }
    /// <summary>
    /// Order model with its licences in lics. Dates are held as dd/MM/yyyy strings instead of
    /// DateTime values.
    /// </summary>
    public class LCommande
    {
        public int CommandeId { get; set; }
        public string Ref_Client { get; set; }
        public int DistributeurId { get; set; }
        public int InstallateurId { get; set; }
        public int ClientFinalId { get; set; }
        public string Date_Achat_Licences { get; set; }
        public string Demarrage_Abonnement { get; set; }
        public string Fin_Abonnement { get; set; }
        public string Commentaires { get; set; }
        public string Date_Facturation { get; set; }
        public string Date_Payment { get; set; }
        public int Nb_diffuseurs { get; set; }
        /// <summary>
        /// statut is not copied by the converting constructor and stays 0 unless set later.
        /// </summary>
        public int statut { get; set; }
        public int var1 { get; set; }
        public int var2 { get; set; }
        public int var3 { get; set; }
        public string param1 { get; set; }
        public string param2 { get; set; }
        public string param3 { get; set; }
        /// <summary>
        /// The licence list is created empty by both constructors. Neither constructor fills it
        /// from the source record.
        /// </summary>
        public List<LLicence1> lics { get; set; }
        public string message { get; set; }
        public LCommande()
        {
            lics = new List<LLicence1>();
            message = "";
        }
        /// <summary>
        /// Copies a Commande1 record. Unlike LLicence1, strings get no "" defaults here, so a
        /// missing date or Ref_Client stays null, not "".
        /// </summary>
        public LCommande(Commande1 com)
        {
            lics = new List<LLicence1>();
            message = "";
            CommandeId = com.CommandeId;
            if (com.Ref_Client != null)
                Ref_Client = com.Ref_Client.Trim();
            if (com.DistributeurId.HasValue)
                DistributeurId = com.DistributeurId.Value;
            if (com.InstallateurId.HasValue)
                InstallateurId = com.InstallateurId.Value;
            if (com.ClientFinalId.HasValue)
                ClientFinalId = com.ClientFinalId.Value;
            if (com.Date_Achat_Licences.HasValue)
                Date_Achat_Licences = com.Date_Achat_Licences.Value.ToString("dd/MM/yyyy");
            if (com.Demarrage_Abonnement.HasValue)
                Demarrage_Abonnement = com.Demarrage_Abonnement.Value.ToString("dd/MM/yyyy");
            if (com.Fin_Abonnement.HasValue)
                Fin_Abonnement = com.Fin_Abonnement.Value.ToString("dd/MM/yyyy");
            if (com.Commentaires != null)
                Commentaires = com.Commentaires.Trim();
            if (com.Date_Facturation.HasValue)
                Date_Facturation = com.Date_Facturation.Value.ToString("dd/MM/yyyy");
            // The source member Date_Payement feeds the property Date_Payment.
            if (com.Date_Payement.HasValue)
                Date_Payment = com.Date_Payement.Value.ToString("dd/MM/yyyy");
            if (com.Nb_diffuseurs.HasValue)
                Nb_diffuseurs = com.Nb_diffuseurs.Value;
            if (com.var1.HasValue)
                var1 = com.var1.Value;
            if (com.var2.HasValue)
                var2 = com.var2.Value;
            if (com.var3.HasValue)
                var3 = com.var3.Value;
            // The three param strings are copied untrimmed and may be null, unlike the text fields
            // above, which are trimmed.
            param1 = com.param1;
            param2 = com.param2;
            param3 = com.param3;
        }
    }

    /// <summary>
    /// Licence summary with public fields. dtStart and dtEnd have no initializer, so they start at
    /// DateTime.MinValue, while counters start at 0 and strings at "".
    /// </summary>
    public class TelrevexLicence
    {
        public DateTime dtStart;
        public DateTime dtEnd;
        public int compteur = 0;
        public int level = 0;
        public string name = "";
        public int nbreDiffs = 0;
        public string ltype = "";
        public string message = "";
    }
    public class TelrevexTimeBlock
    {
        public int id { get; set; }
        public int scheduleLevel { get; set; }
        public int scheduleId { get; set; }
        public DateTime startTime { get; set; }
        public DateTime endTime { get; set; }
        public string lastModified { get; set; }
        /// <summary>
        /// Both times default to 1 January 1900, not DateTime.MinValue. lastModified gets no
        /// default and starts as null.
        /// </summary>
        public TelrevexTimeBlock()
        {
            id = 0;
            scheduleLevel = 0;
            scheduleId = 0;
            startTime = new DateTime(1900, 1, 1);
            endTime = new DateTime(1900, 1, 1);
        }
    }
    public class TelrevexSchedule
    {
        public int id { get; set; }
        public int scheduleLevel { get; set; }
        /// <summary>
        /// The time blocks of one schedule. The list starts empty, never null.
        /// </summary>
        public List<TelrevexTimeBlock> timeblocks { get; set; }
        public int day { get; set; }
        public string lastModified { get; set; }
        public TelrevexSchedule()
        {
            id = 0;
            scheduleLevel = 0;
            timeblocks = new List<TelrevexTimeBlock>();
            day = 0;
            lastModified = "";
        }
    }
    /// <summary>
    /// Like TelrevexSchedule, with extra string fields for a date and start and end hours. The code
    /// does not parse any of them.
    /// </summary>
    public class TelrevexDateSchedule
    {
        public int id { get; set; }
        public int scheduleLevel { get; set; }
        public List<TelrevexTimeBlock> timeblocks { get; set; }
        public int day { get; set; }
        public string lastModified { get; set; }
        /// <summary>
        /// The date is kept as free text and defaults to "". Nothing here checks its format.
        /// </summary>
        public string sDate { get; set; }
        public int param { get; set; }
        public string startHour { get; set; }
        public string endHour { get; set; }
        public TelrevexDateSchedule()
        {
            id = 0;
            scheduleLevel = 0;
            timeblocks = new List<TelrevexTimeBlock>();
            day = 0;
            lastModified = "";
            sDate = "";
            param = 0;
            startHour = "";
            endHour = "";
        }
    }
    /// <summary>
    /// Pair of public fields, with val defaulting to "" and setVal to 0.
    /// </summary>
    public class TelrevexUserVar
    {
        public string val = "";
        public int setVal = 0;
    }
    public class TelrevexScheduleParameters
    {
        public int scheduleLevel { get; set; }
        public int scheduleId { get; set; }
        public string tvtcond { get; set; }
        public string tvtcond2 { get; set; }
        public int deviceType { get; set; }
        public int deviceOrientation { get; set; }
        public int deviceInternalWidth { get; set; }
        public int deviceInternalHeight { get; set; }
        public string error { get; set; }
        public bool cannotEdit { get; set; }
        public bool advancedMode { get; set; }
        /// <summary>
        /// Null until assigned, as the constructor notes, unlike the other lists in this file,
        /// which start empty.
        /// </summary>
        public List<TelrevexDateSchedule> dateSchedules { get; set; }
        public bool timeCannotBeChanged { get; set; }
        public bool notConcernedByEcowattSignals { get; set; }
        public bool mustChangeAllSubLevels { get; set; }
        public int Kasa { get; set; }
        public string Kasa1 { get; set; }
        public string Kasa2 { get; set; }
        public string Kasa3 { get; set; }
        public List<TelrevexUserVar> telrevexUserVars { get; set; }
        /// <summary>
        /// Alias of telrevexUserVars: both names read and write the same list. Json.NET therefore
        /// writes that list twice, once under each name.
        /// </summary>
        public List<TelrevexUserVar> tvtUserVars { get { return telrevexUserVars; } set { telrevexUserVars = value; } }
        public string timeZone { get; set; }
        public string message { get; set; }
        /// <summary>
        /// dateSchedules and telrevexUserVars start as null, not as empty lists. Code that reads
        /// them must check for null, and a null value can be told apart from a list that was sent
        /// empty.
        /// </summary>
        public TelrevexScheduleParameters()
        {
            scheduleLevel = 0;
            scheduleId = 0;
            tvtcond = "";
            tvtcond2 = "";
            deviceType = 0;
            deviceOrientation = 0;
            deviceInternalWidth = 0;
            deviceInternalHeight = 0;
            error = "";
            cannotEdit = false;
            advancedMode = false;
            dateSchedules = null;
            timeCannotBeChanged = false;
            notConcernedByEcowattSignals = false;
            mustChangeAllSubLevels = false;
            telrevexUserVars = null;
            Kasa = 0;
            Kasa1 = "";
            Kasa2 = "";
            Kasa3 = "";
            timeZone = "";
            message = "";
        }
    }
    /// <summary>
    /// Rename request for a schedule level: the target id and its new name, defaulting to 0 and "".
    /// </summary>
    public class TelrevexScheduleLevelRenameParameters
    {
        public int id { get; set; }
        public string newName { get; set; }
        public TelrevexScheduleLevelRenameParameters()
        {
            id = 0;
            newName = "";
        }
    }

    public partial class TelrevexAngTable
    {
        /// <summary>
        /// Display table settings. The constructor sets most members to false, 0 or "", and fields
        /// to an empty list.
        /// </summary>
        public int typeVue { get; set; }
        public bool mustUpdateRubriques { get; set; }
        public int previewDesignID { get; set; }
        public int Flags { get; set; }
        public int recordsCount { get; set; }
        public string lastModified { get; set; }
        public List<TelrevexAngField> fields { get; set; }
        public string title { get; set; }
        public bool thumbnail { get; set; }
        public int rowHeight { get; set; }
        public int maxWidth { get; set; }
        public string design { get; set; }
        public int duration { get; set; }
        public bool randomP { get; set; }
        public string param { get; set; }
        public bool multicast { get; set; }
        public bool newEditionMode { get; set; }
        public int screenType { get; set; }
        public int screenWidth { get; set; }
        public int screenHeight { get; set; }
        public int canvaType { get; set; }
        public bool keepRatio { get; set; }
        public bool autoSave { get; set; }
        public bool bigThumbnails { get; set; }
        public bool stats { get; set; }
        public bool publicAccess { get; set; }
        public bool checkout { get; set; }
        public string backgroundColor { get; set; }
        public string weightList { get; set; }
        public string tvtcond { get; set; }
        public string theme {  get; set; }
        public int themeId {  get; set; }
        public int specialType {  get; set; }
        public string specialTypeParameter { get; set; }
        public string selectedRubriques { get; set; }
        public string rubriqueLevels { get; set; }
        public bool highResThumbnail { get; set; }
        public bool mustUpdateModels { get; set; }
        public bool plv { get; set; }
        public bool lockedMode { get; set; }
        public bool fastModel { get; set; }
        public bool setSoundLevel { get; set; }
        public int soundLevel { get; set; }
        public bool setSynchro { get; set; }
        public string synchroParams { get; set; }
        public bool doNotShowDefaultModel { get; set; }
        public bool downloadNonDisplayedElement { get; set; }
        public bool multipleCells { get; set; }
        /// <summary>
        /// screenType, screenWidth, screenHeight, canvaType, autoSave and mustUpdateModels are not
        /// set here. They keep the language defaults of 0 or false, so the effect is the same.
        /// </summary>
        public TelrevexAngTable()
        {
            mustUpdateRubriques = false;
            thumbnail = false;
            previewDesignID = 0;
            typeVue = 0;
            fields = new List<TelrevexAngField>();
            Flags = 0;
            recordsCount = 0;
            lastModified = "";
            title = "";
            rowHeight = 0;
            maxWidth = 0;
            design = "";
            duration = 0;
            randomP = false;
            multicast = false;
            param = "";
            newEditionMode = false;
            keepRatio = false;
            backgroundColor = "";
            weightList = "";
            tvtcond = "";
            theme = "";
            themeId = 0;
            bigThumbnails = false;
            stats = false;
            checkout = false;
            publicAccess = false;
            specialType = 0;
            specialTypeParameter = "";
            selectedRubriques = "";
            rubriqueLevels = "";
            lockedMode = false;
            fastModel = false;
            setSoundLevel = false;
            soundLevel = 0;
            highResThumbnail = false;
            plv = false;
            synchroParams = "";
            setSynchro = false;
            doNotShowDefaultModel = false;
            downloadNonDisplayedElement = false;
            multipleCells = false;
        }
    }
        public class TelrevexAngUserTable : IComparable
    {
        public string name { get; set; }
        public string title { get; set; }
        public int type { get; set; }
        public TelrevexAngUserTable()
        {
            name = "";
            title = "";
            type = 0;
        }
        /// <summary>
        /// Sorts by title using string.Compare, which is culture-sensitive and puts a null title
        /// first. The cast throws InvalidCastException for other types, and a null obj gives a
        /// NullReferenceException when c.title is read.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            TelrevexAngUserTable c = (TelrevexAngUserTable)obj;
            return string.Compare(title, c.title);
        }
    }
    public class userSearchResult : IComparable
    {
        public int id { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string rights { get; set; }
        public string level { get; set; }

        public userSearchResult()
        {
            id = 0;
            email = "";
            name = "";
            level = "";
            rights = "";
        }
        int IComparable.CompareTo(object obj)
        {
            // Same pattern as TelrevexAngUserTable, sorting by name with culture-sensitive
            // comparison. A null obj or a different type throws.
            userSearchResult c = (userSearchResult)obj;
            return string.Compare(name, c.name);
        }
    }
    public class TelrevexAngMediaItem2
    {
        public string id { get; set; }
        public string name { get; set; }
        public int parent { get; set; }
        /// <summary>
        /// Child media items of this group. The constructor starts the list empty.
        /// </summary>
        public List<TelrevexAngMediaItem> mil { get; set; }
        public TelrevexAngMediaItem2()
        {
            mil = new List<TelrevexAngMediaItem>();
            id = "";
            parent = 0;
            id = ""; name = "";
        }
    }
    /// <summary>
    /// Wraps media groups with an ids string and an error text. Both strings default to "" and the
    /// list to empty.
    /// </summary>
    public class TelrevexAngMediaItemList
    {
        public string ids { get; set; }
        public List<TelrevexAngMediaItem2> mils { get; set; }

        public string error { get; set; }
        public TelrevexAngMediaItemList()
        {
            ids = "";
            mils = new List<TelrevexAngMediaItem2>();
            error = "";
        }
    }
    /// <summary>
    /// One user's right on an element, as public fields with no defaults: 0 for the numbers and
    /// null for userName.
    /// </summary>
    public class TelrevexSElementRights
    {
        public int userID;
        public int right;
        public string userName;
    }
    public class TelrevexMediaProperties
    {
        public int id { get; set; }
        /// <summary>
        /// Starts as a fresh TelrevexAngMediaItem, so ang is never null right after construction.
        /// </summary>
        public TelrevexAngMediaItem ang { get; set; }
        public string description { get; set; }
        public string tvtcond { get; set; }
        public bool copyWebAccess { get; set; }
        public bool allowAttachedWebAccess { get; set; }
        public bool visibleWebAccess { get; set; }
        public bool visibleWebAccess2 { get; set; }
        public bool legalDoc { get; set; }
        public bool licence { get; set; }
        public bool val1 { get; set; }
        public bool val2 { get; set; }
        public bool val3 { get; set; }
        public bool val4 { get; set; }
        public bool val5 { get; set; }
        public bool val6 { get; set; }
        public bool val7 { get; set; }
        public bool val8 { get; set; }
        public bool val9 { get; set; }
        public bool val10 { get; set; }
        public bool val11 { get; set; }
        public bool val12 { get; set; }
        public bool val14 { get; set; }
        public bool val15 { get; set; }
        public string mediaAccess { get; set; }
        public string title { get; set; }
        public string color1 { get; set; }
        public string color2 { get; set; }
        public string color3 { get; set; }
        public int thumbnailType { get; set; }
        public int excelExport { get; set; }
        public string excelSheet { get; set; }
        public string excelName { get; set; }
        public string excelS1 { get; set; }
        public string excelS2 { get; set; }
        public string background { get; set; }
        public string Param6 { get; set; }
        public int soundLevel { get; set; }
        /// <summary>
        /// Starts as null rather than as an empty list, so readers must check for null before
        /// iterating.
        /// </summary>
        public List<TelrevexSElementRights> slRightL { get; set; }
        public int valn1 { get; set; }
        public TelrevexMediaProperties()
        {
            title = "";
            slRightL = null;
            ang = new TelrevexAngMediaItem();
            description = "";
            id = 0;
            tvtcond = "";
            copyWebAccess = false;
            allowAttachedWebAccess = false;
            visibleWebAccess = false;
            visibleWebAccess2 = false;
            legalDoc = false;
            licence = false;
            val1 = false;
            val2 = false;
            val3 = false;
            val4 = false;
            val5 = false;
            val6 = false;
            val7 = false;
            val8 = false;
            val9 = false;
            val10 = false;
            val11 = false;
            val12 = false;
            val14 = false;
            val15 = false;
            mediaAccess = "";
            color1 = "";
            color2 = "";
            color3 = "";
            thumbnailType = 0;
            excelExport = 0;
            excelSheet = "";
            excelName = "";
            excelS1 = "";
            excelS2 = "";
            background = "";
            Param6 = "";
            soundLevel = 0;
            valn1 = 0;
        }
    }
    public class TelrevexMediaPropertiesSave
    {
        public int id { get; set; }
        public string description { get; set; }
        public string title { get; set; }
        public string tvtcond { get; set; }
        public bool copyWebAccess { get; set; }
        public bool allowAttachedWebAccess { get; set; }
        public bool visibleWebAccess { get; set; }
        public bool visibleWebAccess2 { get; set; }
        public bool legalDoc { get; set; }
        public bool licence { get; set; }
        public bool val1 { get; set; }
        public bool val2 { get; set; }
        public bool val3 { get; set; }
        public bool val4 { get; set; }
        public bool val5 { get; set; }
        public bool val6 { get; set; }
        public bool val7 { get; set; }
        public bool val8 { get; set; }
        public bool val9 { get; set; }
        public bool val10 { get; set; }
        public bool val11 { get; set; }
        public bool val14 { get; set; }
        public int version { get; set; }
        /// <summary>
        /// slRightChange starts false and slRightL starts null. The code here does not link the
        /// two.
        /// </summary>
        public bool slRightChange { get; set; }
        public List<TelrevexSElementRights> slRightL { get; set; }
        public int duration { get; set; }
        public bool setDuration { get; set; }
        public string color1 { get; set; }
        public string color2 { get; set; }
        public string color3 { get; set; }
        public int thumbnailType { get; set; }
        public int excelExport { get; set; }
        public string excelSheet { get; set; }
        public string excelName { get; set; }
        public string excelS1 { get; set; }
        public string excelS2 { get; set; }
        public string background { get; set; }
        public string Param6 { get; set; }
        public int soundLevel { get; set; }
        public TelrevexMediaPropertiesSave()
        {
            slRightL = null;
            slRightChange = false;
            description = "";
            id = 0;
            title = "";
            tvtcond = "";
            copyWebAccess = false;
            allowAttachedWebAccess = false;
            visibleWebAccess = false;
            visibleWebAccess2 = false;
            legalDoc = false;
            version = 0;
            licence = false;
            val1 = false;
            val2 = false;
            val3 = false;
            val4 = false;
            val5 = false;
            val6 = false;
            val7 = false;
            val8 = false;
            val9 = false;
            val10 = false;
            val11 = false;
            val14 = false;
            setDuration = false;
            duration = 0;
            color1 = "";
            color2 = "";
            color3 = "";
            thumbnailType = 0;
            excelExport = 0;
            excelSheet = "";
            excelName = "";
            excelS1 = "";
            excelS2 = "";
            background = "";
            Param6 = "";
            soundLevel = 0;
        }
    }

    /// <summary>
    /// Device record as public fields. Description is the only string with no initializer, so it
    /// starts null while the others start "". present defaults to true, and the numbers and other
    /// flags start at 0 or false.
    /// </summary>
    public class deviceProperties
    {
        public int counterID = 0;
        public string PCName = "";
        public string machineCode = "";
        public int type = 0;
        public int company_ID = 0;
        public string Description;
        public int MaintenanceType = 0;
        public string MaintenanceLogin = "";
        public string MaintenancePassword = "";
        public string MaintenanceName = "";
        public string S1 = "";
        public string S2 = "";
        public string S3 = "";
        public string S4 = "";
        public string S5 = "";
        public string S6 = "";
        public int level = 0;
        public string levelName = "";
        public bool present = true;
        public int doNotSendAlarm = 0;
        public int picture = 0;
        public int flag1 = 0;
        public string IP = "";
        public string infoIP = "";
        public string lat = "";
        public string lon = "";
        public string var0 = "";
        public string var1 = "";
        public string var2 = "";
        public int dureeMedia = 0;
        public string listeMedia = "";
        public bool mustIncludePauseEmi = false;
        public int heure1 = 0;
        public int heure2 = 0;
        public int heure3 = 0;
        public int heure4 = 0;
        public int heure5 = 0;
        public int heure6 = 0;
        public string MAC = "";
        public int freeSpace = 0;
        public bool alarm = false;
        public string ipLocal = "";
        public int RDPWidth = 0;
        public int RDPHeight = 0;
        /// <summary>
        /// Plain integer with default 0. The code here gives its values no meaning.
        /// </summary>
        public int licencePb = 0;

        public string Kasa1 = "";
        public string Kasa2 = "";
        public string Kasa3 = "";

        public string infos = "";
        public bool checkboxMessageFlag = false;
        public bool checkboxState1 = false;
        public bool checkboxState2 = false;
        public bool checkboxState3 = false;
        public bool checkboxState4 = false;
        public string selectedDevices = "";
    }
    public class TelrevexAngMediaItem : IComparable
    {
        public int id { get; set; }
        public string text { get; set; }
        public int parent { get; set; }
        public int type { get; set; }
        public string subtype { get; set; }
        public int dirType { get; set; }
        public bool hasItems { get; set; }
        public string root { get; set; }
        public string base64 { get; set; }
        public string fileUrl { get; set; }
        public int sizex { get; set; }
        public int sizey { get; set; }
        public int duration { get; set; }
        public string title { get; set; }
        public bool doNotCopy { get; set; }
        public bool allowAll { get; set; }

        public bool googleSync { get; set; }
        public bool doNotRename { get; set; }

        public bool legal { get; set; }
        public bool licence { get; set; }
        public bool warn { get; set; }
        public bool warnM { get; set; }
        public bool hasVign { get; set; }
        public string lastModified { get; set; }
        public string canvaId { get; set; }
        public string description { get; set; }
        public int encoded { get; set; }
        public int sp { get; set; }
        public bool attached { get; set; }
        public string Param6 { get; set; }
        public int thumbnailType { get; set; }
        public string color1 { get; set; }
        public string color2 { get; set; }
        public bool archived { get; set; }
        public string archivedDate { get; set; }
        /// <summary>
        /// base64, fileUrl, description, color1 and color2 are not set here and start as null.
        /// archivedDate is set to null explicitly.
        /// </summary>
        public TelrevexAngMediaItem()
        {
            text = "";
            id = 0;
            sp = 0;
            type = 0;
            subtype = "";
            parent = 0;
            dirType = 0;
            root = "";
            hasItems = false;
            sizex = 0;
            sizey = 0;
            lastModified = "";
            title = "";
            doNotCopy = false;
            allowAll = false;
            googleSync = false;
            canvaId = "";
            doNotRename = false;
            warn = false;
            warnM = false;
            licence = false;
            legal = false;
            encoded = 0;
            attached = false;
            hasVign = false;
            Param6 = "";
            archived = false;
            archivedDate = null;
        }
        /// <summary>
        /// Sorts media items by the number that starts their display name, then by the name without
        /// regard to case. So "2 Clip" comes before "10 Clip", where a plain text sort would put
        /// "10" first. Throws InvalidCastException if obj is not a TelrevexAngMediaItem.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            // Only the cast is checked. A null obj passes the cast and then throws
            // NullReferenceException on c.title.
            TelrevexAngMediaItem c = (TelrevexAngMediaItem)obj;

            // A non-blank title is trimmed and used. Otherwise the untrimmed text is used, which
            // may itself be null or start with spaces.
            string a = !string.IsNullOrWhiteSpace(title) ? title.Trim() : text;
            string b = !string.IsNullOrWhiteSpace(c.title) ? c.title.Trim() : c.text;

            int ia = ExtractLeadingNumber(a);
            int ib = ExtractLeadingNumber(b);

            // The numbers are compared only when both names start with one. If either lacks a
            // leading number, the order comes from the text comparison below. For example, "2
            // Clip" against "Clip" compares '2' with 'C' ordinally, which puts "2 Clip" first.
            if (ia != int.MaxValue && ib != int.MaxValue)
            {
                int numeric = ia.CompareTo(ib);
                // Equal leading numbers fall through to the text comparison. For example, "007 b"
                // and "7 a" both give 7, and "007 b" sorts first because '0' comes before '7'.
                if (numeric != 0)
                    return numeric;
            }
            // Ordinal, case-insensitive comparison, so "apple" and "APPLE" compare equal
            // regardless of culture. A null name sorts before any string.
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Returns the integer formed by the digits at the start of value, or int.MaxValue when
        /// there are none. A name that starts with 2147483647 also returns int.MaxValue and is then
        /// handled as if it had no number.
        /// </summary>
        static int ExtractLeadingNumber(string value)
        {
            if (string.IsNullOrEmpty(value))
                return int.MaxValue;

            int i = 0;
            // char.IsDigit accepts any Unicode decimal digit, but int.TryParse reads only ASCII
            // digits. A name that starts with other digit scripts therefore fails the parse and
            // returns int.MaxValue.
            while (i < value.Length && char.IsDigit(value[i]))
            {
                i++;
            }
            // Digit runs too long for an int, such as "99999999999 x", make TryParse fail, so the
            // name is treated as having no number. A leading space gives i = 0 and the same
            // result.
            if (i > 0 && int.TryParse(value.Substring(0, i), out int num))
            {
                return num;
            }
            // pas de nombre → va à la fin
            return int.MaxValue;
        }
    }
    /// <summary>
    /// Describes one piece of a file sent in chunks, tying the piece to a file through FileGuid.
    /// Because FileSize is an int, it cannot hold sizes above 2,147,483,647 bytes.
    /// </summary>
    public class ChunkMetadata
    {
        public int Index { get; set; }
        public int TotalCount { get; set; }
        public int FileSize { get; set; }
        public string FileName { get; set; }
        public string FileType { get; set; }
        public string FileGuid { get; set; }
    }
    /// <summary>
    /// Three identifiers for a Facebook page and app, held as plain strings with no defaults.
    /// </summary>
    public class FacebookData
    {
        public string pageID { get; set; }
        public string appID { get; set; }
        public string appsecretID { get; set; }
    }
    public class meteoSearchResult : IComparable
    {
        public string Name { get; set; }
        public string Region { get; set; }
        public string Country { get; set; }
        public string Link { get; set; }
        /// <summary>
        /// Sorts by Name using culture-sensitive string.Compare, with a null Name first. A null or
        /// different-typed obj throws.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            meteoSearchResult c = (meteoSearchResult)obj;
            return string.Compare(Name, c.Name);
        }
    }

    public class uploadElement
    {
        public string canvaId { get; set; }
        public string title { get; set; }
        public uploadElement()
        {
            canvaId = "";
            title = "";
        }
    }

    /// <summary>
    /// Upload batch: the items to upload plus two target ids, defaulting to an empty list and 0.
    /// </summary>
    public class uploadExchangeClass
    {
        public List<uploadElement> elts { get; set; }
        public int dirID { get; set; }
        public int databaseID { get; set; }
        public uploadExchangeClass()
        {
            elts = new List<uploadElement>();
            dirID = 0;
            databaseID = 0;
        }
    }

    public class roomExchange
    {
        public string name { get; set; }
        public string id { get; set; }
        public bool check { get; set; }
        public roomExchange()
        {
            name = "";
            id = "";
            check = false;
        }
    }
    /// <summary>
    /// A named room list with an email, a selection flag and its rooms. The rooms list starts
    /// empty, never null.
    /// </summary>
    public class roomListExchange
    {
        public string name { get; set; }
        public string email { get; set; }
        public bool selected { get; set; }
        public List<roomExchange> rooms { get; set; }
        public roomListExchange()
        {
            name = "";
            email = "";
            rooms = new List<roomExchange>();
            selected = false;
        }
    }

    /// <summary>
    /// Top-level wrapper holding the room lists. It starts with an empty list so it can be filled
    /// or serialized at once.
    /// </summary>
    public class roomListExchangeClass
    {
        public List<roomListExchange> elts { get; set; }
        public roomListExchangeClass()
        {
            elts = new List<roomListExchange>();
        }
    }

    public class bookingRoomState
    {
        public int id { get; set; }
        public bool occupied { get; set; }
        public string lastModified { get; set; }
        public string name { get; set; }
        public int ledState { get; set; }
        public int motionState { get; set; }
        public string infos { get; set; }
        /// <summary>
        /// Only ledState, motionState and infos get defaults. id is 0, occupied is false, and name
        /// and lastModified stay null.
        /// </summary>
        public bookingRoomState()
        {
            ledState = 0;
            motionState = 0;
            infos = "";
        }
    }

    public class bookingState
    {
        public List<bookingRoomState> states
        {
            get; set;
        }
        public int id { get; set; }
        public string lastModified { get; set; }
        public bool sensors { get; set; }
        /// <summary>
        /// The states list starts empty. lastModified is not set and stays null.
        /// </summary>
        public bookingState()
        {
            states = new List<bookingRoomState>();
        }
    }

    public class bookingDatas
    {
        public List<Product> products { get; set; }
        public string lastModified { get; set; }
        public string error { get; set; }
        public int timezone { get; set; }
        /// <summary>
        /// products starts empty and timezone defaults to 120 when no value is supplied.
        /// </summary>
        public bookingDatas()
        {
            products = new List<Product>();
            lastModified = "";
            error = "";
            timezone = 120;
        }
    }
    public class bookingDatas2
    {
        public List<PEvents2> products { get; set; }
        public string error { get; set; }
        public int timezone { get; set; }
        /// <summary>
        /// Same defaults as bookingDatas, but with PEvents2 items and no lastModified member.
        /// </summary>
        public bookingDatas2()
        {
            products = new List<PEvents2>();
            error = "";
            timezone = 120;
        }
    }
}
