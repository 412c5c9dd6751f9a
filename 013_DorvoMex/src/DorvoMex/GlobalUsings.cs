// The other spellings DorvoMex's files use for the core's names (PLAN section 2): the
// TELREVEXScheduler namespace is QuaviZo, TELREVEX/Telrevex/BraraLin types are the TVT/TVTools ones.
global using TELREVEXScheduler = QuaviZo;
global using TELREVEXAwesomiumParams = QuaviZo.sources.TVTAwesomiumParams;
global using TvtAngMediaItem = DorvoMex.Models.TelrevexAngMediaItem;
global using TvtAngTable = DorvoMex.Models.TelrevexAngTable;
global using TvtTimeBlock = DorvoMex.Models.TelrevexTimeBlock;
global using TvtSchedule = DorvoMex.Models.TelrevexSchedule;
global using TvtDateSchedule = DorvoMex.Models.TelrevexDateSchedule;
global using TvtScheduleParameters = DorvoMex.Models.TelrevexScheduleParameters;
global using TvtScheduleLevelRenameParameters = DorvoMex.Models.TelrevexScheduleLevelRenameParameters;
global using TvtMediaProperties = DorvoMex.Models.TelrevexMediaProperties;
global using TvtMediaPropertiesSave = DorvoMex.Models.TelrevexMediaPropertiesSave;
global using TvtLicence = DorvoMex.Models.TelrevexLicence;
global using TelrevexAngField = DorvoMex.Models.TvtAngField;
global using TELREVEXThumbnail = DorvoMex.Models.TVTThumbnail;
global using TELREVEXRoomTVToolsEventBDD = QuaviZo.sources.TVTRoomTVToolsEventBDD;
global using BraraLinDemande = QuaviZo.sources.TVToolsDemande;
global using TELREVEXField = DorvoMex.Models.TVTField;
global using TELREVEXDeviceParameters = QuaviZo.sources.TVTDeviceParameters;
global using TELREVEXDevicesParameters = QuaviZo.sources.TVTDevicesParameters;
global using TELREVEXDeviceParametersForAndroid = QuaviZo.sources.TVTDeviceParametersForAndroid;
global using TELREVEXTemplateDef = DorvoMex.Models.TVTTemplateDef;
global using TELREVEXTemplateDefField = DorvoMex.Models.TVTTemplateDefField;
global using TVTRoomBraraLinEventBDD = QuaviZo.sources.TVTRoomTVToolsEventBDD;
global using TVTRoomBraraLinEventRecurBDD = QuaviZo.sources.TVTRoomTVToolsEventRecurBDD;
global using TVToolsResponseComputersEVW = everyWhereDatabase.TVToolsResponseComputersEVW;
global using BraraLinResponseComputersEVW = everyWhereDatabase.TVToolsResponseComputersEVW;
