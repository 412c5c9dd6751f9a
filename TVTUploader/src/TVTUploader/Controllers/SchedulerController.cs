/*
 * Serves a scheduler page and its partial views from one TVTClass instance kept in session under
 * "TVTClassObject". Index1 always builds a fresh instance and loads its schedule. The partial
 * actions reuse it, and only SchedulerPartial rebuilds it when the session has none. The detail
 * and edit-form lookups scan mySchedule.tbl in order and return null when the session object or
 * the match is missing.
 */
using System.Web;
using System.Web.Mvc;
using System.ComponentModel.DataAnnotations;

using TVTUploader.Models;
using System.Web.UI;

namespace TVTUploader.Controllers {
    public class SchedulerController : Controller {
        public ActionResult Index1() {
            TVTClass m = new TVTClass();
            // Stored before afficheSchedule runs, so the session holds the same object the
            // schedule is loaded into.
            Session["TVTClassObject"] = m;
            m.afficheSchedule();
            return View(m.mySchedule.tbl);
        }

        [ValidateInput(false)]
        public ActionResult SchedulerPartial() {
            TVTClass m = Session["TVTClassObject"] as TVTClass;
            if (m == null) {
                m = new TVTClass();
                Session["TVTClassObject"] = m;
                m.afficheSchedule();
            }
            return PartialView("_SchedulerPartial", m.mySchedule.tbl);
        }

        [ValidateInput(false)]
        public ActionResult SchedulerPartialDetail(int ID) {
            ViewData["TBL_ID"] = ID;
            TVTClass m = Session["TVTClassObject"] as TVTClass;
            if (m == null)
                return (null);
            // Returns the eltl list of the first block whose id equals ID; for example, ID 7 with
            // no block 7 falls through to null.
            for (int i = 0; i < m.mySchedule.tbl.Count; i++) {
                if (m.mySchedule.tbl[i].id == ID) 
                    return PartialView("_SchedulerPartialDetail", m.mySchedule.tbl[i].eltl);

            }
            return (null);
        }

        [HttpGet]
        public ActionResult ExternalEditFormEdit(int tid) {
            TVTClass m = Session["TVTClassObject"] as TVTClass;
            if (m == null)
                return (null);
            for (int i = 0; i < m.mySchedule.tbl.Count; i++) {
                // The ?. operator skips blocks whose eltl is null, and the first block containing
                // an element with a matching tid wins.
                ASPTVTTimeBlockElt dataItem = m.mySchedule.tbl[i].eltl?.Find(e => e.tid == tid);
                if (dataItem != null)
                    return PartialView("_EditingForm", dataItem);
            }
            return (null);
        }
        [HttpPost, ValidateInput(false)]
        public ActionResult ExternalEditFormEdit(ASPTVTTimeBlockElt product) {
                // The posted element is not read here; control returns to SchedulerPartial.
                return RedirectToAction("SchedulerPartial");
        }
        public ActionResult ExternalEditFormDelete(int productID) {
            return RedirectToAction("SchedulerPartial");
        }

        [HttpPost]
        public ActionResult CallbacksPartial(int tID) {
            tID = tID + 1;
            // Returns the rightPaneParamVideo partial with no model.
            return PartialView("rightPaneParamVideo");
        }
    }
}
