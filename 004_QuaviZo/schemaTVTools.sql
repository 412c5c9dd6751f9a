-- The core database (catalog TVTools) on the SQL Server stand-in: the tables that
-- TVToolsLocalDatabase.updateDatabaseDefinition() (typeDB 2) updates before its own schema pass,
-- which then creates every other table and column itself.
USE TVTools;
CREATE TABLE MediaItems ([compteur] INTEGER IDENTITY(1,1) PRIMARY KEY, [name] NVARCHAR(255), [type] INT, [dirType] INT, [level] INT);
CREATE TABLE databaseVersion ([compteur] INTEGER IDENTITY(1,1) PRIMARY KEY, [version] INT);
CREATE TABLE mainOptions ([compteur] INTEGER IDENTITY(1,1) PRIMARY KEY, [bufMemo1] NVARCHAR(255));
CREATE TABLE usersOptions ([compteur] INTEGER IDENTITY(1,1) PRIMARY KEY, [bufMemo1] NVARCHAR(255));
