// INTERIM (lead, 2026-12-13): empty counting dummies for the declaration-level names still missing, so that
// `-p:WithController=true` shows the method-body errors. Each line goes when the real type is written; this
// file is deleted before the controller joins the default build.
namespace QuaviZo.sources { public class TVTXML{} public class TVTDeviceParametersForAndroid{} public class TVTDeviceParametersForWindows{} }
namespace DorvoMex.Models { public class TVTComputerWA{} public class multicastPublication{} public class tvtoolsSeLogerItem{} public class immoListElt{} public class wantedGroup{} }
