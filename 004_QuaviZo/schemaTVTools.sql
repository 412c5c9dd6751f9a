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
