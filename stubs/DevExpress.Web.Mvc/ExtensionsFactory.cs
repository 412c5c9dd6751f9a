// Stand-in for DevExpress's ASP.NET MVC extensions, which no registry serves. It holds only what
// TVTUploader's controllers and views call: Html.DevExpress().FileManager(...) and .Scheduler(...),
// their settings, and FileManagerExtension.DownloadFiles. Written from those callers.
using System;
using System.Web.Mvc;

namespace DevExpress.Web.Mvc.UI {
    public static class HtmlHelperExtension {
        public static ExtensionsFactory DevExpress(this HtmlHelper helper) {
            return new ExtensionsFactory(helper);
        }
    }

    public class ExtensionsFactory {
        HtmlHelper helper;

        public ExtensionsFactory(HtmlHelper helper) {
            this.helper = helper;
        }

        public FileManagerExtension FileManager(Action<FileManagerSettings> method) {
            FileManagerSettings settings = new FileManagerSettings();
            method(settings);
            return new FileManagerExtension(settings, helper.ViewContext);
        }

        public SchedulerExtension Scheduler(Action<SchedulerSettings> method) {
            SchedulerSettings settings = new SchedulerSettings();
            method(settings);
            return new SchedulerExtension(settings, helper.ViewContext);
        }
    }
}

namespace DevExpress.Web.Mvc {
    // The client side of both extensions: forms and links marked data-dx-callback post (or get) to
    // their callback address and the answer replaces the extension's box, as DevExpress callbacks do.
    static class CallbackScript {
        public const string Html = "<script>if(!window.dxStandIn){window.dxStandIn=1;"
            + "function dxSwap(id,p){p.then(function(r){return r.text();}).then(function(h){document.getElementById(id).outerHTML=h;});}"
            + "document.addEventListener('submit',function(e){var f=e.target,id=f.getAttribute('data-dx-callback');if(!id)return;e.preventDefault();"
            + "dxSwap(id,fetch(f.action,{method:'POST',body:new FormData(f),credentials:'same-origin'}));});"
            + "document.addEventListener('click',function(e){var a=e.target.closest('a[data-dx-callback]');if(!a)return;e.preventDefault();"
            + "dxSwap(a.getAttribute('data-dx-callback'),fetch(a.href,{credentials:'same-origin'}));});}</script>";
    }
}
