-- Tables that DorvoMex's login job reads and writes on the SQL Server stand-in (typeDB 2).
-- users keeps the column order that TVToolsLocalDatabase reads by position (param3 holds the
-- password hash); logs, RefreshTokens and UserSessionCache as updateDatabaseDefinitionSQL makes them.
USE TVTools;
CREATE TABLE users (
  Compteur INT IDENTITY(1,1) PRIMARY KEY,
  Name NVARCHAR(50), Password NVARCHAR(50), Groupe INT, email NVARCHAR(50), info NVARCHAR(512),
  company_ID INT, startingLevel INT, rightString NVARCHAR(4000), startingLevelDesigns INT,
  startingLevelVideos INT, startingLevelGroups INT, startingLevelTemplates INT, flag INT,
  startingLevelTemplates1 NVARCHAR(255), Admin INT, referencedUser INT, startingLevelDatabase INT,
  startingLevelTemplates1b INT, dashboardNum INT, startingLevelDashboard INT, startingLevelMessage INT,
  param1 NVARCHAR(MAX), param2 NVARCHAR(MAX), param3 NVARCHAR(MAX), param4 NVARCHAR(MAX), param5 NVARCHAR(MAX),
  headLevelDesigns INT, headLevelVideos INT, headLevelTemplates INT, headLevelDatabase INT,
  headLevelTemplates1b INT, headLevel INT, bookingConfigurationNum INT, startingLevelCommands INT,
  startingLevelMD INT, param6 NVARCHAR(MAX), param7 NVARCHAR(MAX), param8 NVARCHAR(MAX), userType INT,
  var1 INT, var2 INT, NameForSearch NVARCHAR(255), fullName NVARCHAR(255), AIApiKey NVARCHAR(255)
);
CREATE TABLE logs (
  compteur INT IDENTITY(1,1) PRIMARY KEY,
  type INT, idElt INT, idUser INT, dt DATETIME, Param1 NVARCHAR(512), Param2 NVARCHAR(512)
);
CREATE TABLE RefreshTokens (
  id INT IDENTITY(1,1) PRIMARY KEY,
  token NVARCHAR(255), user_id INT, username NVARCHAR(255), issued_at DATETIME, expires_at DATETIME,
  is_revoked BIT, device_info NVARCHAR(1000), ip_address NVARCHAR(50), jwt_id NVARCHAR(255),
  is_trustedDevice BIT, logasEmail NVARCHAR(255)
);
CREATE TABLE UserSessionCache (
  compteur INT IDENTITY(1,1) PRIMARY KEY,
  GuidId NVARCHAR(50) NOT NULL, UserEmail NVARCHAR(255) NOT NULL, UserId INT NOT NULL,
  UserData NVARCHAR(MAX) NOT NULL, LastAccess DATETIME NOT NULL, ExpiresAt DATETIME NOT NULL
);
-- The schedule level tree (the columns in the order getScheduleLevelsListSQL reads them by position);
-- the core's updateDatabaseDefinitionSQL adds columns to it but does not create it.
CREATE TABLE ScheduleLevels (
  compteur INT IDENTITY(1,1) PRIMARY KEY,
  level INT, name NVARCHAR(255), description NVARCHAR(255), company_ID INT, paramSL NVARCHAR(MAX),
  ParamSL1 NVARCHAR(4000), masterLevel INT, FlagsWA INT
);
