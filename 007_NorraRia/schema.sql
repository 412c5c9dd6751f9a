-- NorraRia's tables, in their plainest form (the columns its queries and its own
-- UpdateDatabaseStructure/UpdateDatabaseDevicesStructure code use). Loaded by the SQL Server stand-in.
-- One table a batch (GO): a table another part's schema made already stays as it is.

CREATE TABLE databaseVersion (compteur INT IDENTITY(1,1) PRIMARY KEY, [version] INT);
GO

CREATE TABLE users (
    Compteur INT IDENTITY(1,1) PRIMARY KEY,
    Name NVARCHAR(50),
    param1 NVARCHAR(4000),
    param2 NVARCHAR(4000),
    email NVARCHAR(50),
    info NVARCHAR(512),
    company_ID INT,
    Admin INT,
    userType INT,
    param3 NVARCHAR(4000),
    AIApiKey NVARCHAR(255),
    NameForSearch NVARCHAR(255),
    fullName NVARCHAR(255)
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
