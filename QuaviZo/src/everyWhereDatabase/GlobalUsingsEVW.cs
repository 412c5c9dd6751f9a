// The registry's response types under their BraraLin spelling name the TVTools classes of
// everyWhereDatabaseSyncro.cs (one class each).
global using BraraLinResponseComputersEVW = everyWhereDatabase.TVToolsResponseComputersEVW;
global using BraraLinResponseGetCompaniesEVW = everyWhereDatabase.TVToolsResponseGetCompaniesEVW;
