-- NorraRia's tables, in their plainest form (the columns its queries and its own
-- UpdateDatabaseStructure/UpdateDatabaseDevicesStructure code use). Loaded by the SQL Server stand-in.
-- One table a batch (GO): a table another part's schema made already stays as it is.

USE NorraRia;
CREATE TABLE databaseVersion (compteur INT IDENTITY(1,1) PRIMARY KEY, [version] INT);
GO

-- column order as TVTUserRepository reads SELECT * (by position)
CREATE TABLE users (
    [Compteur] INT IDENTITY(1,1) PRIMARY KEY,
    [Name] NVARCHAR(50),
    [Password] NVARCHAR(255),
    [Groupe] INT,
    [email] NVARCHAR(50),
    [info] NVARCHAR(512),
    [company_ID] INT,
    [startingLevel] INT,
    [rightString] NVARCHAR(4000),
    [startingLevelDesigns] INT,
    [startingLevelVideos] INT,
    [startingLevelGroups] INT,
    [startingLevelTemplates] INT,
    [flag] INT,
    [startingLevelTemplates1] NVARCHAR(255),
    [Admin] INT,
    [referencedUser] INT,
    [startingLevelDatabase] INT,
    [startingLevelTemplates1b] INT,
    [dashboardNum] INT,
    [startingLevelDashboard] INT,
    [startingLevelMessage] INT,
    [param1] NVARCHAR(4000),
    [param2] NVARCHAR(4000),
    [param3] NVARCHAR(4000),
    [param4] NVARCHAR(4000),
    [param5] NVARCHAR(4000),
    [headLevelDesigns] INT,
    [headLevelVideos] INT,
    [headLevelTemplates] INT,
    [headLevelDatabase] INT,
    [headLevelTemplates1b] INT,
    [headLevel] INT,
    [bookingConfigurationNum] INT,
    [startingLevelCommands] INT,
    [startingLevelMD] INT,
    [param6] NVARCHAR(4000),
    [param7] NVARCHAR(4000),
    [param8] NVARCHAR(4000),
    [userType] INT,
    [var1] INT,
    [var2] INT,
    [NameForSearch] NVARCHAR(255),
    [fullName] NVARCHAR(255),
    [AIApiKey] NVARCHAR(255)
);
GO

CREATE TABLE Computers (
    compteur INT IDENTITY(1,1) PRIMARY KEY,
    company_ID INT,
    PCName NVARCHAR(255),
    type INT,
    machineCode NVARCHAR(255),
    MAC NVARCHAR(255),
    Level INT,
    Param1 NVARCHAR(MAX),
    Param2 NVARCHAR(MAX),
    Param3 NVARCHAR(MAX),
    Param4 NVARCHAR(MAX),
    Param5 NVARCHAR(MAX),
    lastModified DATETIME,
    compteurEVW INT,
    dateCommande DATETIME,
    dateFinGarantie DATETIME,
    numeroSerie NVARCHAR(255),
    numeroCommande NVARCHAR(255),
    site NVARCHAR(255),
    state INT,
    CustomField6 NVARCHAR(255),
    ScheduleLevelFullPath NVARCHAR(500)
);
GO

CREATE TABLE DeviceStates (
    DeviceId INT PRIMARY KEY,
    LastUpdateTime DATETIME NOT NULL,
    CompanyId INT NOT NULL,
    CurrentState NVARCHAR(MAX),
    ErrorState NVARCHAR(MAX),
    DownloadState NVARCHAR(MAX),
    StartTime DATETIME,
    StateData XML
);
GO

CREATE TABLE PPCCommands (
    PPCID INT PRIMARY KEY,
    EndFlag INT NOT NULL DEFAULT 0,
    CreatedTime DATETIME NOT NULL,
    StateData XML
);
GO

CREATE TABLE MasterDBVersions (
    VersionId INT PRIMARY KEY,
    Count INT NOT NULL,
    CurrentValue INT NOT NULL,
    LastUpdateTime DATETIME NOT NULL
);
GO

CREATE TABLE statsDiffs (
    compteur INT IDENTITY(1,1) PRIMARY KEY,
    diffId INT,
    mdbId INT,
    mdbType INT,
    lastModified DATETIME
);
GO

CREATE TABLE RefreshTokens (
    id INT IDENTITY(1,1) PRIMARY KEY,
    token NVARCHAR(255),
    user_id INT,
    username NVARCHAR(255),
    issued_at DATETIME,
    expires_at DATETIME,
    is_revoked BIT,
    device_info NVARCHAR(1000),
    ip_address NVARCHAR(50),
    jwt_id NVARCHAR(255),
    is_trustedDevice BIT,
    logasEmail NVARCHAR(255)
);
GO

-- NorraRia keeps a player's licence flag in Computers.CustomField6 (when Computers came from another schema).
ALTER TABLE Computers ADD CustomField6 NVARCHAR(255);
GO
ALTER TABLE Computers ADD ScheduleLevelFullPath NVARCHAR(500);
GO

CREATE TABLE logs (
    id INT IDENTITY(1,1) PRIMARY KEY,
    [type] INT,
    idElt INT,
    idUser INT,
    dt DATETIME,
    Param1 NVARCHAR(4000),
    Param2 NVARCHAR(4000)
);
GO

CREATE TABLE JournalModif (
    compteur INT IDENTITY(1,1) PRIMARY KEY,
    IDMachine INT,
    [type] INT,
    numID INT,
    lockDate DATETIME,
    unlockDate DATETIME,
    done INT,
    [user] INT
);
GO

CREATE TABLE jobs (
    compteur INT IDENTITY(1,1) PRIMARY KEY,
    typeJob INT,
    doneJob INT,
    numID INT,
    v2 INT,
    v3 NVARCHAR(4000),
    creationDate DATETIME,
    s1 NVARCHAR(4000),
    s2 NVARCHAR(4000)
);
GO

CREATE TABLE UserSessionCache (
    compteur INT IDENTITY(1,1) PRIMARY KEY,
    GuidId NVARCHAR(50),
    UserEmail NVARCHAR(255),
    UserId INT,
    UserData NVARCHAR(MAX),
    LastAccess DATETIME,
    ExpiresAt DATETIME
);
GO

CREATE TABLE userProfiles (
    compteur INT IDENTITY(1,1) PRIMARY KEY,
    profile NVARCHAR(MAX),
    profileName NVARCHAR(255)
);
GO

CREATE TABLE RecordSetCache (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    SourceUrl NVARCHAR(2000) NOT NULL,
    UrlHash NVARCHAR(64),
    CachePath NVARCHAR(500),
    LastFetch DATETIME2,
    LastAccess DATETIME2,
    RefCount INT NOT NULL DEFAULT 0,
    ExpiresAt DATETIME2,
    SourceType VARCHAR(50),
    UpdateFrequency INT,
    Title NVARCHAR(500),
    IsPrivate BIT DEFAULT 0,
    MediaRootId INT,
    MediaRootPath NVARCHAR(500),
    CreatorUserId INT,
    IsActive BIT DEFAULT 1,
    LastDeviceAccess DATETIME2,
    DeactivatedDate DATETIME2,
    DeactivationReason NVARCHAR(500),
    ScheduledDeletionDate DATETIME2,
    ConsecutiveFailures INT DEFAULT 0,
    LastErrorMessage NVARCHAR(MAX),
    LastErrorDate DATETIME2,
    DeactivationType NVARCHAR(50),
    IsFeatured BIT DEFAULT 0,
    FeaturedOrder INT,
    FeaturedDate DATETIME2,
    FeaturedByUserId INT
);
GO

-- buildings: column order as BatimentRepository, FloorRepository and RessourceRepository read SELECT *
CREATE TABLE Site (
    compteur INT IDENTITY(1,1) PRIMARY KEY,
    bookingElt INT,
    name NVARCHAR(255),
    Description NVARCHAR(4000),
    Flags1 INT,
    Flags2 INT,
    Param1 NVARCHAR(4000),
    Param2 NVARCHAR(4000),
    Param3 NVARCHAR(4000),
    Param4 NVARCHAR(4000),
    Param5 NVARCHAR(4000),
    capteurLastModified DATETIME,
    ubeeState INT,
    ubeeStateLastModified DATETIME,
    lastModifiedEvent DATETIME
);
GO

CREATE TABLE Floors (
    compteur INT IDENTITY(1,1) PRIMARY KEY,
    idBat INT,
    name NVARCHAR(255),
    description NVARCHAR(4000),
    [order] INT,
    planID INT,
    planName NVARCHAR(255),
    Param1 NVARCHAR(4000),
    Param2 NVARCHAR(4000),
    Param3 NVARCHAR(4000),
    Param4 NVARCHAR(4000),
    Param5 NVARCHAR(4000),
    planName2 NVARCHAR(255),
    planID2 INT,
    planMask NVARCHAR(255),
    planID3 INT,
    lastModified DATETIME
);
GO

CREATE TABLE ressourcesTVT (
    compteur INT IDENTITY(1,1) PRIMARY KEY,
    ownerId INT,
    ownerType INT,
    [Type] INT,
    Name NVARCHAR(255),
    Param1 NVARCHAR(4000),
    Param2 NVARCHAR(4000),
    Param3 NVARCHAR(4000),
    Param4 NVARCHAR(4000),
    Param5 NVARCHAR(4000),
    Flags INT
);
GO

CREATE TABLE Room (
    compteur INT IDENTITY(1,1) PRIMARY KEY,
    site INT,
    name NVARCHAR(255),
    Description NVARCHAR(4000),
    calendarName NVARCHAR(255),
    calendarID NVARCHAR(255),
    [user] NVARCHAR(255),
    [password] NVARCHAR(255),
    [type] INT,
    capacity INT,
    Flags1 INT,
    Flags2 INT,
    logoID INT,
    logo NVARCHAR(255),
    mid INT,
    [order] INT,
    Param1 NVARCHAR(4000),
    Param2 NVARCHAR(4000),
    Param3 NVARCHAR(4000),
    Param4 NVARCHAR(4000),
    Param5 NVARCHAR(4000)
);
GO

CREATE TABLE IPX800 (
    compteur INT IDENTITY(1,1) PRIMARY KEY,
    batimentId INT,
    name NVARCHAR(255),
    description NVARCHAR(4000),
    Flags1 INT,
    Flags2 INT,
    Param1 NVARCHAR(4000),
    Param2 NVARCHAR(4000),
    Param3 NVARCHAR(4000),
    Param4 NVARCHAR(4000),
    Param5 NVARCHAR(4000),
    state INT,
    stateLastModified DATETIME,
    output1 INT,
    output2 INT,
    input1 INT,
    input2 INT,
    valsLastModified DATETIME
);
GO

CREATE TABLE capteurs (
    compteur INT IDENTITY(1,1) PRIMARY KEY,
    IEEE NVARCHAR(255),
    name NVARCHAR(255),
    batID INT,
    roomID INT,
    bat INT,
    batDate DATETIME,
    occupancy INT,
    occupancyDate DATETIME,
    lastMessage DATETIME,
    Param1 NVARCHAR(4000),
    Param2 NVARCHAR(4000),
    Param3 NVARCHAR(4000),
    Param4 NVARCHAR(4000),
    Param5 NVARCHAR(4000),
    Flags INT,
    ctype INT,
    ipx800ID INT,
    ipx800Port INT
);
GO

-- faults reported on rooms (TelsaRa's notifications)
CREATE TABLE PageFaults (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    BookingElt INT NOT NULL,
    RoomId INT NOT NULL,
    Description NVARCHAR(4000),
    ReportedBy NVARCHAR(255),
    Status INT NOT NULL DEFAULT 0,
    HandledBy NVARCHAR(255),
    Created DATETIME NOT NULL,
    Updated DATETIME
);
GO

-- UpdateDatabaseDevicesStructure's and UpdateDatabaseStructure's tables and columns
CREATE TABLE Customers (
    [compteur] INT IDENTITY(1,1) PRIMARY KEY,
    [Title] INT,
    [FirstName] NVARCHAR(255),
    [LastName] NVARCHAR(255),
    [Address1] NVARCHAR(255),
    [Address2] NVARCHAR(255),
    [Town] NVARCHAR(255),
    [ZIP] NVARCHAR(255),
    [State] NVARCHAR(255),
    [Country] INT,
    [Language] INT,
    [Location] INT,
    [Tariff] INT,
    [Status] INT,
    [PIN] NVARCHAR(255),
    [RightStart] DATETIME,
    [RightEnd] DATETIME,
    [LocationName] NVARCHAR(255),
    [TariffName] NVARCHAR(255),
    [customerGroup] INT,
    [customerGroupName] NVARCHAR(255),
    [company] INT,
    [companyName] NVARCHAR(255),
    [kodiLanguage] INT
);
GO

CREATE TABLE MediasI (
    [compteur] INT IDENTITY(1,1) PRIMARY KEY,
    [idTVT] INT,
    [Title] NVARCHAR(255),
    [filename] NVARCHAR(255),
    [startD] DATETIME,
    [endD] DATETIME,
    [maxCount] INT,
    [param1] NVARCHAR(4000),
    [param2] NVARCHAR(4000),
    [param3] NVARCHAR(4000),
    [param4] NVARCHAR(4000)
);
GO

CREATE TABLE subMediasI (
    [compteur] INT IDENTITY(1,1) PRIMARY KEY,
    [idMediasI] INT,
    [idComputer] INT,
    [startD] DATETIME,
    [endD] DATETIME,
    [maxCount] INT,
    [curCount] INT,
    [param1] NVARCHAR(4000),
    [param2] NVARCHAR(4000),
    [param3] NVARCHAR(4000),
    [param4] NVARCHAR(4000)
);
GO

CREATE TABLE statsMDB (
    [compteur] INT IDENTITY(1,1) PRIMARY KEY,
    [mdbId] INT,
    [mdbName] NVARCHAR(512),
    [mdbRecordId] INT,
    [Title] NVARCHAR(4000),
    [lastModified] DATETIME
);
GO

CREATE TABLE statsMDBSub (
    [compteur] INT IDENTITY(1,1) PRIMARY KEY,
    [statsMDBId] INT,
    [idComputer] INT,
    [startD] DATETIME,
    [version] INT
);
GO

CREATE TABLE Besat (
    [compteur] INT IDENTITY(1,1) PRIMARY KEY,
    [idMEI] INT,
    [idSEI] INT,
    [nbreP] INT,
    [nbreR] INT
);
GO

CREATE TABLE BesatLogs (
    [compteur] INT IDENTITY(1,1) PRIMARY KEY,
    [idMEI] INT,
    [idSEI] INT,
    [dateDiff] DATETIME,
    [mode] INT
);
GO

CREATE TABLE MapBox (
    [compteur] INT IDENTITY(1,1) PRIMARY KEY,
    [type] INT,
    [param1] NVARCHAR(4000),
    [param2] NVARCHAR(4000),
    [param3] NVARCHAR(4000),
    [param4] NVARCHAR(4000),
    [asked] DATETIME,
    [last] DATETIME
);
GO

CREATE TABLE MapBoxMT (
    [compteur] INT IDENTITY(1,1) PRIMARY KEY,
    [type] INT,
    [param1] NVARCHAR(4000),
    [param2] NVARCHAR(4000),
    [param3] NVARCHAR(4000),
    [param4] NVARCHAR(4000),
    [asked] DATETIME,
    [last] DATETIME,
    [authorized] INT,
    [refreshEvery] INT,
    [maxCallsPerDay] INT,
    [iparam1] INT,
    [iparam2] INT,
    [iparam3] INT,
    [iparam4] INT
);
GO

CREATE TABLE MediasInfo (
    [compteur] INT IDENTITY(1,1) PRIMARY KEY,
    [idTVT] INT,
    [Title] NVARCHAR(255),
    [filename] NVARCHAR(255),
    [startD] DATETIME,
    [endD] DATETIME,
    [maxCount] INT,
    [param1] NVARCHAR(4000),
    [param2] NVARCHAR(4000),
    [param3] NVARCHAR(4000),
    [param4] NVARCHAR(4000)
);
GO

CREATE TABLE DeviceSessionCache (
    [compteur] INT IDENTITY(1,1) PRIMARY KEY,
    [GuidId] NVARCHAR(50) NOT NULL,
    [DeviceId] NVARCHAR(255) NOT NULL,
    [UserId] INT NOT NULL,
    [DeviceData] NVARCHAR(MAX) NOT NULL,
    [LastAccess] DATETIME NOT NULL,
    [ExpiresAt] DATETIME NOT NULL
);
GO

CREATE TABLE DeviceRegistrationCodes (
    [Id] INT IDENTITY(1,1) PRIMARY KEY,
    [RegistrationCode] NVARCHAR(10) NOT NULL,
    [DeviceId] INT NULL,
    [MachineCode] NVARCHAR(255) NULL,
    [IPAddress] NVARCHAR(50) NULL,
    [CreatedAt] DATETIME NOT NULL,
    [ExpiresAt] DATETIME NOT NULL,
    [ValidatedAt] DATETIME NULL,
    [CompanyId] INT NOT NULL,
    [Status] INT NOT NULL DEFAULT 0,
    [DeviceType] INT NULL,
    [DeviceName] NVARCHAR(255) NULL,
    [ScheduleLevelId] INT NULL,
    [ScheduleLevelName] NVARCHAR(255) NULL
);
GO

CREATE TABLE AIUsageMetrics (
    [Id] INT IDENTITY(1,1) PRIMARY KEY,
    [Provider] NVARCHAR(50),
    [Application] NVARCHAR(100),
    [Model] NVARCHAR(100),
    [RecordSetId] INT,
    [UserId] INT,
    [RequestId] UNIQUEIDENTIFIER,
    [InputTokens] INT,
    [OutputTokens] INT,
    [TotalTokens] INT,
    [InputCostCents] DECIMAL(10,4),
    [OutputCostCents] DECIMAL(10,4),
    [TotalCostCents] DECIMAL(10,4),
    [ResponseTimeMs] INT,
    [IsSuccess] BIT,
    [ErrorMessage] NVARCHAR(MAX),
    [RequestType] NVARCHAR(50),
    [SourceLanguage] NVARCHAR(10),
    [TargetLanguage] NVARCHAR(10),
    [ContentLength] INT,
    [CreatedAt] DATETIME2,
    [CreatedDate] DATE,
    [CreatedMonth] INT
);
GO

CREATE TABLE AIModelPricing (
    [Id] INT IDENTITY(1,1) PRIMARY KEY,
    [Provider] NVARCHAR(50),
    [Model] NVARCHAR(100),
    [InputPricePerMillion] DECIMAL(10,2),
    [OutputPricePerMillion] DECIMAL(10,2),
    [Currency] NVARCHAR(10),
    [EffectiveDate] DATE,
    [ExpiryDate] DATE,
    [IsActive] BIT
);
GO

CREATE TABLE AIBudgetAlerts (
    [Id] INT IDENTITY(1,1) PRIMARY KEY,
    [Provider] NVARCHAR(50),
    [Application] NVARCHAR(100),
    [Period] NVARCHAR(20),
    [BudgetEuros] DECIMAL(10,2),
    [AlertThresholdPercent] INT,
    [EmailRecipients] NVARCHAR(MAX),
    [IsActive] BIT,
    [CreatedDate] DATETIME2,
    [LastAlertDate] DATETIME2
);
GO

ALTER TABLE Computers ADD [Brand] NVARCHAR(100);
GO

ALTER TABLE Computers ADD [Hardware] NVARCHAR(100);
GO

ALTER TABLE Computers ADD [DisplayFirmware] NVARCHAR(100);
GO

ALTER TABLE Computers ADD [BraraLinVersion] NVARCHAR(50);
GO

ALTER TABLE Computers ADD [ScheduleLevelFullPath] NVARCHAR(500);
GO

ALTER TABLE Computers ADD [AssignedDeploymentRing] INT;
GO

ALTER TABLE Computers ADD [DeploymentStatus] NVARCHAR(20);
GO

ALTER TABLE Computers ADD [ActiveDeploymentConfigId] INT;
GO

ALTER TABLE Computers ADD [DeploymentLastUpdate] DATETIME2;
GO

ALTER TABLE Computers ADD [IsOtaEligible] BIT NULL;
GO

ALTER TABLE Computers ADD [CanIncludeInReports] BIT NULL;
GO

ALTER TABLE Computers ADD [CanSendAlarms] BIT NULL;
GO

-- media library (MediaItemRepository reads SELECT * by position: this column order)
CREATE TABLE MediaItems (
    [compteur] INT IDENTITY(1,1) PRIMARY KEY,
    [type] INT,
    [level] INT,
    [name] NVARCHAR(255),
    [dirType] INT,
    [title] NVARCHAR(255),
    [description] NVARCHAR(255),
    [subtype] NVARCHAR(255),
    [sizex] INT,
    [sizey] INT,
    [lastModified] DATETIME,
    [company_ID] INT,
    [flag] BIT,
    [Duration] INT,
    [paramSEI] NTEXT,
    [condSEI] NTEXT,
    [descriptionRTF] NTEXT,
    [typeIDRens] INT,
    [realName] NVARCHAR(255),
    [created] DATETIME,
    [encoded] INT,
    [masterLevel] INT,
    [Param6] NVARCHAR(4000),
    [canvaId] NVARCHAR(255),
    [createdBy] NVARCHAR(255),
    [lastModifiedBy] NVARCHAR(255),
    [nameForSearch] NVARCHAR(255),
    [archived] BIT,
    [archivedDate] DATETIME,
    [archiveType] INT,
    [archivedBy] INT,
    [archivedByEmail] NVARCHAR(255)
);
GO

-- schedules (ScheduleRepository/ScheduleElementRepository read SELECT * by position)
CREATE TABLE Schedules (
    [CompteurS] INT IDENTITY(1,1) PRIMARY KEY,
    [SName] NVARCHAR(255),
    [SDay] DATETIME,
    [SDefaultSchedule] INT,
    [SType] INT,
    [SDValid] DATETIME,
    [SLevel] INT,
    [lastModifiedDate] DATETIME
);
GO

CREATE TABLE ScheduleElements (
    [CompteurSE] INT IDENTITY(1,1) PRIMARY KEY,
    [SEName] NVARCHAR(255),
    [StartTime] DATETIME,
    [EndTime] DATETIME,
    [ScheduleID] INT,
    [paramSE] NVARCHAR(4000),
    [SLevel] INT
);
GO

CREATE TABLE ScheduleElementItems (
    [CompteurSEI] INT IDENTITY(1,1) PRIMARY KEY,
    [SEID] INT,
    [MediaItemID] INT,
    [typeSEI] INT,
    [order1] INT,
    [condSEI] NVARCHAR(4000),
    [duration] INT,
    [paramSEI] NVARCHAR(4000),
    [FlagsWA] INT
);
GO

-- task scheduler (UpdateDatabaseStructure's default tasks and stored procedures name these columns)
CREATE TABLE ScheduledTasks (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    TaskName NVARCHAR(255),
    TaskType INT,
    [Description] NVARCHAR(1000),
    IsEnabled BIT,
    RecurrenceType INT,
    StartTime TIME,
    EndTime TIME,
    IntervalMinutes INT,
    OriginalIntervalMinutes INT,
    CustomParameters NVARCHAR(MAX),
    CreatedDate DATETIME,
    LastExecutionDate DATETIME,
    NextExecutionDate DATETIME,
    ConsecutiveFailures INT
);
GO

CREATE TABLE TaskExecutions (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    ScheduledTaskId INT,
    StartTime DATETIME,
    EndTime DATETIME,
    [Status] INT,
    InstanceId NVARCHAR(255),
    LastHeartbeat DATETIME,
    ErrorMessage NVARCHAR(MAX),
    ItemsProcessed INT,
    ExecutionDetails NVARCHAR(MAX),
    ExecutionTimeMs BIGINT
);
GO

CREATE TABLE TaskLocks (
    TaskId INT PRIMARY KEY,
    LockedBy NVARCHAR(255),
    LockedAt DATETIME,
    ExpiresAt DATETIME
);
GO

-- ESL cloud (Solum repositories, columns read by name)
CREATE TABLE SolumCompanies (
    compteur INT IDENTITY(1,1) PRIMARY KEY,
    companyCode NVARCHAR(50),
    storeCode NVARCHAR(50),
    companyName NVARCHAR(255),
    storeName NVARCHAR(255),
    isActive BIT,
    createdAt DATETIME,
    lastSyncAt DATETIME
);
GO

CREATE TABLE SolumGateways (
    compteur INT IDENTITY(1,1) PRIMARY KEY,
    gatewayCode NVARCHAR(100),
    companyCompteur INT,
    gatewayName NVARCHAR(255),
    ipAddress NVARCHAR(50),
    isOnline BIT,
    lastSeenAt DATETIME,
    lastConnectionDate DATETIME,
    createdAt DATETIME
);
GO

CREATE TABLE SolumLabelHistory (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    LabelCode NVARCHAR(100),
    OperationDate DATETIME,
    OperationType INT,
    UserEmail NVARCHAR(255),
    Success BIT,
    ErrorMessage NVARCHAR(MAX),
    CurrentImagePath NVARCHAR(500),
    NextImagePath NVARCHAR(500),
    ScheduleStartTime DATETIME,
    ScheduleEndTime DATETIME,
    CustomBatchId NVARCHAR(100),
    DetailedLogs NVARCHAR(MAX),
    ExecutionTimeMs INT
);
GO

-- ESL cloud labels (SolumLabelRepository)
CREATE TABLE SolumLabels (
    compteur INT IDENTITY(1,1) PRIMARY KEY,
    labelCode NVARCHAR(100),
    companyCompteur INT,
    gatewayCompteur INT,
    labelName NVARCHAR(255),
    modelType NVARCHAR(100),
    firmwareVersion NVARCHAR(100),
    imageWidth INT,
    imageHeight INT,
    isColor BIT,
    colorDepth NVARCHAR(20),
    maxPages INT,
    supportsDithering BIT,
    networkStatus BIT,
    updateStatus NVARCHAR(100),
    battery NVARCHAR(50),
    batteryLevel NVARCHAR(50),
    signal NVARCHAR(50),
    dataChannelRssi INT,
    temperature INT,
    lastResponseTime DATETIME,
    articleId NVARCHAR(255),
    articleName NVARCHAR(255),
    templateName NVARCHAR(255),
    floor NVARCHAR(100),
    shelfId NVARCHAR(100),
    shelfFloor INT,
    displayOrder INT,
    isRailTag BIT,
    isWifiTag BIT,
    ssid NVARCHAR(100),
    additionalBattery NVARCHAR(50),
    additionalBatteryLevel NVARCHAR(50),
    errorStatus NVARCHAR(255),
    isActive BIT,
    createdAt DATETIME,
    lastSyncAt DATETIME
);
GO

-- booking elements (TVTBookingEltRepository reads SELECT * by position: this column order)
CREATE TABLE bookingElt (
    [compteur] INT IDENTITY(1,1) PRIMARY KEY,
    [company_ID] INT,
    [filename] NVARCHAR(255),
    [mode] INT,
    [mode1] INT,
    [Description] NVARCHAR(4000),
    [nbreJours] INT,
    [nbreJours1] INT,
    [url] NVARCHAR(255),
    [user] NVARCHAR(255),
    [password] NVARCHAR(255),
    [logoID] INT,
    [logo] NVARCHAR(255),
    [calendarNum] INT,
    [TVTKeyID] NVARCHAR(255),
    [TVTKeyRoomListG] NVARCHAR(255),
    [Flags1] INT,
    [Flags2] INT,
    [Param1] NVARCHAR(4000),
    [Param2] NVARCHAR(4000),
    [Param3] NVARCHAR(4000),
    [Param4] NVARCHAR(4000),
    [Param5] NVARCHAR(4000),
    [Param6] NTEXT
);
GO

-- schedule levels (ScheduleLevelRepository reads SELECT * by position, as the core does)
CREATE TABLE ScheduleLevels (
    [compteur] INT IDENTITY(1,1) PRIMARY KEY,
    [level] INT,
    [name] NVARCHAR(255),
    [description] NVARCHAR(255),
    [company_ID] INT,
    [paramSL] NVARCHAR(4000),
    [paramSL1] NVARCHAR(4000),
    [masterLevel] INT,
    [FlagsWA] INT
);
GO
