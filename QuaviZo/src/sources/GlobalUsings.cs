// One type under the TVT/TVTools name; the TELREVEX/BraraLin spellings the callers use name the same type.
// Other projects that use the other spellings <Compile Include> this file.
global using HeadTELREVEXLangue = QuaviZo.sources.HeadTVTLangue;
global using TELREVEXBookingElt = QuaviZo.sources.TVTBookingElt;
global using TELREVEXComputer = QuaviZo.sources.TVTComputer;
global using TELREVEXComputerProblem = QuaviZo.sources.TVTComputerProblem;
global using TELREVEXComputerState = QuaviZo.sources.TVTComputerState;
global using TELREVEXDashboard = QuaviZo.sources.TVTDashboard;
global using TELREVEXDashboardItem = QuaviZo.sources.TVTDashboardItem;
global using TELREVEXFloor = QuaviZo.sources.Floor;
global using TELREVEXLangue = QuaviZo.sources.TVTLangue;
global using TELREVEXLicence = QuaviZo.sources.TVTLicence;
global using TELREVEXLicenceItem = QuaviZo.sources.TVTLicenceItem;
global using TELREVEXMediasDatabase = QuaviZo.sources.TVTMediasDatabase;
global using TELREVEXMessage = QuaviZo.sources.TVTMessage;
global using TELREVEXMessageItem = QuaviZo.sources.TVTMessageItem;
global using TELREVEXOptionsEVW = everyWhereDatabase.TVTOptionsEVW;
global using TELREVEXRoomBraraLinEventBDD = QuaviZo.sources.TVTRoomTVToolsEventBDD;
global using TELREVEXRoomBraraLinEventRecurBDD = QuaviZo.sources.TVTRoomTVToolsEventRecurBDD;
global using TELREVEXRoomEventBDD = QuaviZo.sources.TVTRoomEventBDD;
global using TELREVEXUser = QuaviZo.sources.TVTUser;
global using TELREVEXUserGroup = QuaviZo.sources.TVTUserGroup;
global using TELREVEXUserOptions = QuaviZo.sources.TVTUserOptions;
global using TELREVEXUserProfilePersonalise = QuaviZo.sources.TVTUserProfilePersonalise;
global using masterTELREVEXClass = QuaviZo.sources.masterTVTClass;
global using TVTOptionsEVW = everyWhereDatabase.TVTOptionsEVW;
global using TELREVEXRoomEvent = QuaviZo.sources.TVTRoomEvent;
global using TELREVEXRoomInfo = QuaviZo.sources.TVTRoomInfo;
global using typeLog = QuaviZo.sources.logs.typeLog;
// DorvoMex's names of the core's types (DorvoMex compiles this file too)
global using tvtClass = QuaviZo.sources.tvtOptionsClass;
global using statsDiffs = everyWhereDatabase.statsDiffs;
global using TELREVEXMediaItem = QuaviZo.sources.MediaItems;
global using WindowsThumbnailProvider = QuaviZo.Helper.WindowsThumbnailProvider;
global using StoredResponse = QuaviZo.booking.StoredResponse;
global using SavedDataStore = QuaviZo.booking.SavedDataStore;
