using System.Collections.Generic;
using System.Web.Http;
using DorvoMex.Models;
using QuaviZo.sources;

namespace DorvoMex.Controllers
{
    /// <summary>
    /// The other spellings (TVT/TELREVEX/BraraLin) under which parts of the controller call members
    /// that another part defines: each one hands on to the member that exists.
    /// </summary>
    public partial class PreparationApiController : ApiController
    {
        private void setUserTVTBookingElt(myViewBag v) { setUserTELREVEXBookingElt(v); }

        /// <summary>
        /// The optional flags are passed on explicitly, so the defaults declared here, both false,
        /// are the ones that apply when a caller leaves them out.
        /// </summary>
        private IEnumerable<TelrevexAngMediaItem> pasteDirectoryTVT(int destinationlevel, int copyId, int type, string newname, bool force, bool eraseAll = false, bool pasteContentMode = false)
        {
            return pasteDirectoryTELREVEX(destinationlevel, copyId, type, newname, force, eraseAll, pasteContentMode);
        }

        /// <summary>
        /// This member and the next forward the other way: the TELREVEX spelling calls the TVT
        /// member.
        /// </summary>
        private string renameDirectoryTELREVEX(string dest, int id, int type, string title) { return renameDirectoryTVT(dest, id, type, title); }

        private string deleteDirectoryTELREVEX(int id, int type) { return deleteDirectoryTVT(id, type); }

        private List<Employee> masterDbPasteOtherTVT1(myViewBag v, string name, string originName, myXML res, myXML originXML, int pos, int idMax, int posInsert, int orderMax, List<Employee> le, int databaseID, bool doNotUpdateDate = false)
        {
            return masterDbPasteOtherTELREVEX1(v, name, originName, res, originXML, pos, idMax, posInsert, orderMax, le, databaseID, doNotUpdateDate);
        }

        private string deleteMediaTELREVEX1(myViewBag v, int id, int type, bool force, bool first, bool deleteFromPlaylist) { return deleteMediaTVT1(v, id, type, force, first, deleteFromPlaylist); }

        private int deleteDirectoryPreviewTELREVEX(myViewBag v, int id, int type) { return deleteDirectoryPreviewTVT(v, id, type); }

        private string renameMediaItemTELREVEX(string dest, int id, int type) { return renameMediaItemTVT(dest, id, type); }

        private List<Employee> masterDbPasteTVT(MasterDbPasteList el, string name) { return masterDbPasteTELREVEX(el, name); }

        private string prepareTVToolsAttachment(myViewBag v, string file, string old = "") { return prepareBraraLinAttachment(v, file, old); }

        private void startTELREVEXCore(myViewBag v, int com) { startTVTCore(v, com); }

        private void initBraraLinResponseByte(ref DorvoMex.LorsadexService.BraraLinResponseByte tvtr)
        {
            // Only t is passed by ref, so if initTVToolsResponseByte assigns a new value to t
            // itself, that assignment is not written back to tvtr.
            DorvoMex.LorsadexService.TVToolsResponseByte t = tvtr;
            initTVToolsResponseByte(ref t);
        }
    }
}
