-- The core database (catalog TVTools) on the SQL Server stand-in: the tables that
-- TVToolsLocalDatabase.updateDatabaseDefinition() (typeDB 2) updates before its own schema pass,
-- which then creates every other table and column itself.
USE TVTools;
-- MediaItems in the column order getMediaItemSQL reads by position (0 compteur .. 26 nameForSearch, then the
-- archive columns 27..31 that MediaItemsArchiveSQL writes; the schema pass adds none of these to an existing table).
CREATE TABLE MediaItems ([compteur] INTEGER IDENTITY(1,1) PRIMARY KEY, [type] INT, [level] INT, [name] NVARCHAR(255),
  [dirType] INT, [title] NVARCHAR(255), [description] NVARCHAR(MAX), [subtype] NVARCHAR(255), [sizex] INT, [sizey] INT,
  [lastModified] DATETIME, [company_ID] INT, [flag] BIT, [Duration] INT, [paramSEI] NVARCHAR(MAX), [condSEI] NVARCHAR(MAX),
  [descriptionRTF] NVARCHAR(MAX), [typeIDRens] INT, [realName] NVARCHAR(255), [created] DATETIME, [encoded] INT,
  [masterLevel] INT, [Param6] NVARCHAR(MAX), [canvaId] NVARCHAR(MAX), [createdBy] NVARCHAR(255), [lastModifiedBy] NVARCHAR(255),
  [nameForSearch] NVARCHAR(255), [archived] BIT, [archivedDate] DATETIME, [archiveType] INT, [archivedBy] INT,
  [archivedByEmail] NVARCHAR(255));
CREATE TABLE databaseVersion ([compteur] INTEGER IDENTITY(1,1) PRIMARY KEY, [version] INT);
CREATE TABLE mainOptions ([compteur] INTEGER IDENTITY(1,1) PRIMARY KEY, [bufMemo1] NVARCHAR(255));
CREATE TABLE usersOptions ([compteur] INTEGER IDENTITY(1,1) PRIMARY KEY, [bufMemo1] NVARCHAR(255));
GO
-- The other tables the schema pass extends but never creates, with the columns the layer reads by
-- position under SELECT * (the pass adds the later ones: Companies.key1, Schedules.lastModifiedDate,
-- ScheduleLevels.ParamSL1/masterLevel/FlagsWA, ScheduleElementItems.FlagsWA, ScheduleGroups.lastModified); one batch
-- each (GO), so a table another schema file already made (DorvoMex's ScheduleLevels) does not stop the others.
CREATE TABLE Companies ([companyID] INTEGER IDENTITY(1,1) PRIMARY KEY, [Name] NVARCHAR(255), [password] NVARCHAR(255),
  [master_companyID] INT, [key] NVARCHAR(MAX));
GO
CREATE TABLE jobs ([compteur] INTEGER IDENTITY(1,1) PRIMARY KEY, [typeJob] INT, [doneJob] INT, [errorJob] NVARCHAR(MAX),
  [numID] INT, [user] NVARCHAR(255), [creationDate] DATETIME, [effectiveDate] DATETIME, [s1] NVARCHAR(255), [s2] NVARCHAR(255),
  [s3] NVARCHAR(255), [s4] NVARCHAR(255), [s5] NVARCHAR(255), [s6] NVARCHAR(255), [s7] NVARCHAR(255), [s8] NVARCHAR(255),
  [v1] INT, [v2] INT, [v3] INT, [v4] INT, [v5] INT, [v6] INT, [v7] INT, [v8] INT);
GO
CREATE TABLE ScheduleLevels ([compteur] INTEGER IDENTITY(1,1) PRIMARY KEY, [level] INT, [name] NVARCHAR(255),
  [description] NVARCHAR(255), [company_ID] INT, [paramSL] NVARCHAR(MAX));
GO
CREATE TABLE ScheduleGroups ([compteur] INTEGER IDENTITY(1,1) PRIMARY KEY, [level] INT, [name] NVARCHAR(50), [company_ID] INT,
  [dirType] INT, [Duration] INT, [title] NVARCHAR(255), [description] NVARCHAR(255), [paramSEI] NVARCHAR(MAX), [condSEI] NVARCHAR(MAX));
GO
CREATE TABLE Schedules ([CompteurS] INTEGER IDENTITY(1,1) PRIMARY KEY, [SName] NVARCHAR(255), [SDay] DATETIME,
  [SDefaultSchedule] INT, [SType] INT, [SDValid] DATETIME, [SLevel] INT);
GO
CREATE TABLE ScheduleElements ([CompteurSE] INTEGER IDENTITY(1,1) PRIMARY KEY, [SEName] NVARCHAR(255), [StartTime] DATETIME,
  [EndTime] DATETIME, [ScheduleID] INT, [paramSE] NVARCHAR(MAX));
GO
CREATE TABLE ScheduleElementItems ([CompteurSEI] INTEGER IDENTITY(1,1) PRIMARY KEY, [SEID] INT, [MediaItemID] INT, [typeSEI] INT,
  [order] INT, [condSEI] NVARCHAR(MAX), [duration] INT, [paramSEI] NVARCHAR(MAX));
