-- everyWhereDatabase: the registry's tables (TVToolsEveryWhereDatabase, catalog braralinEVW), in their plainest
-- form: the columns its queries read and write and its own CREATE/ALTER code (version 15) makes. Loaded by the
-- SQL Server stand-in (stubs/SqlServer). One table a batch (GO): a table another part's schema made already stays
-- as it is. The databaseVersion row tells the registry's own upgrade that these tables stand.

USE braralinEVW;
CREATE TABLE databaseVersion (compteur INT IDENTITY(1,1) PRIMARY KEY, [version] INT);
GO
INSERT INTO databaseVersion([version]) VALUES (15);
GO

CREATE TABLE Companies (
    companyID INT IDENTITY(1,1) PRIMARY KEY,
    Name NVARCHAR(50),
    password NVARCHAR(50),
    master_companyID INT,
    [key] NVARCHAR(MAX),
    passwordforRegister NVARCHAR(255)
);
GO

-- Read by column position (counterID, PCName, machineCode, type, company_ID, Description, Maintenance*, S1..S6, Level).
CREATE TABLE Computers (
    counterID INT IDENTITY(1,1) PRIMARY KEY,
    PCName NVARCHAR(255),
    machineCode NVARCHAR(255),
    type INT,
    company_ID INT,
    Description NVARCHAR(255),
    MaintenanceType INT,
    MaintenanceLogin NVARCHAR(255),
    MaintenancePassword NVARCHAR(255),
    MaintenanceName NVARCHAR(255),
    S1 NVARCHAR(MAX),
    S2 NVARCHAR(MAX),
    S3 NVARCHAR(MAX),
    S4 NVARCHAR(MAX),
    S5 NVARCHAR(MAX),
    S6 NVARCHAR(MAX),
    Level INT
);
GO

CREATE TABLE mainOptions (
    company_ID INT,
    tvtoolsLocalDir NVARCHAR(50),
    bufSX1 NVARCHAR(255),
    bufVX1 INT,
    bufSX2 NVARCHAR(255),
    bufVX2 INT,
    bufSX3 NVARCHAR(255),
    bufVX3 INT,
    bufSX4 NVARCHAR(255),
    bufVX4 INT,
    bufSX5 NVARCHAR(255),
    bufVX5 INT,
    bufSX6 NVARCHAR(255),
    bufVX6 INT,
    bufSX7 NVARCHAR(255),
    bufVX7 INT,
    bufSX8 NVARCHAR(255),
    bufVX8 INT,
    bufSX9 NVARCHAR(255),
    bufVX9 INT,
    bufSX10 NVARCHAR(255),
    bufVX10 INT,
    bufSX11 NVARCHAR(255),
    bufVX11 INT,
    bufSX12 NVARCHAR(255),
    bufVX12 INT,
    bufSX13 NVARCHAR(255),
    bufVX13 INT,
    bufSX14 NVARCHAR(255),
    bufVX14 INT,
    bufSX15 NVARCHAR(255),
    bufVX15 INT,
    bufSX16 NVARCHAR(255),
    bufVX16 INT,
    bufSX17 NVARCHAR(255),
    bufVX17 INT,
    bufSX18 NVARCHAR(255),
    bufVX18 INT,
    bufSX19 NVARCHAR(255),
    bufVX19 INT,
    bufSX20 NVARCHAR(255),
    bufVX20 INT,
    bufSX21 NVARCHAR(255),
    bufVX21 INT,
    bufSX22 NVARCHAR(255),
    bufVX22 INT,
    bufSX23 NVARCHAR(255),
    bufVX23 INT,
    bufSX24 NVARCHAR(255),
    bufVX24 INT,
    bufSX25 NVARCHAR(255),
    bufVX25 INT,
    bufSX26 NVARCHAR(255),
    bufVX26 INT,
    bufSX27 NVARCHAR(255),
    bufVX27 INT,
    bufSX28 NVARCHAR(255),
    bufVX28 INT,
    bufSX29 NVARCHAR(255),
    bufVX29 INT,
    bufSX30 NVARCHAR(255),
    bufVX30 INT
);
GO

CREATE TABLE Customers (
    compteur INT IDENTITY(1,1) PRIMARY KEY,
    Title INT,
    FirstName NVARCHAR(255),
    LastName NVARCHAR(255),
    Address1 NVARCHAR(255),
    Address2 NVARCHAR(255),
    Town NVARCHAR(255),
    ZIP NVARCHAR(255),
    State NVARCHAR(255),
    Country INT,
    Language INT,
    Location INT,
    Tariff INT,
    Status INT,
    PIN NVARCHAR(255),
    RightStart DATETIME,
    RightEnd DATETIME,
    LocationName NVARCHAR(255),
    TariffName NVARCHAR(255),
    customerGroup INT,
    customerGroupName NVARCHAR(255),
    company INT,
    companyName NVARCHAR(255),
    kodiLanguage INT
);
GO

CREATE TABLE MediasI (
    compteur INT IDENTITY(1,1) PRIMARY KEY,
    idTVT INT,
    Title NVARCHAR(255),
    filename NVARCHAR(255),
    startD DATETIME,
    endD DATETIME,
    maxCount INT,
    param1 NVARCHAR(4000),
    param2 NVARCHAR(4000),
    param3 NVARCHAR(4000),
    param4 NVARCHAR(4000)
);
GO

CREATE TABLE subMediasI (
    compteur INT IDENTITY(1,1) PRIMARY KEY,
    idMediasI INT,
    idComputer INT,
    startD DATETIME,
    endD DATETIME,
    maxCount INT,
    curCount INT,
    param1 NVARCHAR(4000),
    param2 NVARCHAR(4000),
    param3 NVARCHAR(4000),
    param4 NVARCHAR(4000)
);
GO

CREATE TABLE MediasInfo (
    compteur INT IDENTITY(1,1) PRIMARY KEY,
    idTVT INT,
    Title NVARCHAR(255),
    filename NVARCHAR(255),
    startD DATETIME,
    endD DATETIME,
    maxCount INT,
    param1 NVARCHAR(4000),
    param2 NVARCHAR(4000),
    param3 NVARCHAR(4000),
    param4 NVARCHAR(4000)
);
GO

CREATE TABLE statsMDB (
    compteur INT IDENTITY(1,1) PRIMARY KEY,
    mdbId INT,
    mdbName NVARCHAR(512),
    mdbRecordId INT,
    Title NVARCHAR(4000),
    lastModified DATETIME
);
GO

CREATE TABLE statsMDBSub (
    compteur INT IDENTITY(1,1) PRIMARY KEY,
    statsMDBId INT,
    idComputer INT,
    startD DATETIME,
    version INT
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

CREATE TABLE Besat (
    compteur INT IDENTITY(1,1) PRIMARY KEY,
    idMEI INT,
    idSEI INT,
    nbreP INT,
    nbreR INT
);
GO

CREATE TABLE BesatLogs (
    compteur INT IDENTITY(1,1) PRIMARY KEY,
    idMEI INT,
    idSEI INT,
    dateDiff DATETIME,
    mode INT
);
GO

CREATE TABLE MapBox (
    compteur INT IDENTITY(1,1) PRIMARY KEY,
    type INT,
    param1 NVARCHAR(4000),
    param2 NVARCHAR(4000),
    param3 NVARCHAR(4000),
    param4 NVARCHAR(4000),
    asked DATETIME,
    last DATETIME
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
