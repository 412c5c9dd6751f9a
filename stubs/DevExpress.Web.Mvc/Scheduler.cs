// Stand-in for DevExpress's MVC scheduler, which no registry serves. Only the members that
// TVTUploader's views call: the settings (Name, callback address, the appointment field mappings,
// a template for each appointment), Bind (applies the insert, update or delete posted to the
// callback to the bound list of appointments) and GetHtml (shows the list with its edit forms).
using System;
using System.Collections;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace DevExpress.Web.Mvc {
    public class AppointmentMappingInfo {
        public string AppointmentId { get; set; }
        public string Start { get; set; }
        public string End { get; set; }
    }

    public class AppointmentStorage {
        public AppointmentMappingInfo Mappings { get; private set; }

        public AppointmentStorage() {
            Mappings = new AppointmentMappingInfo();
        }
    }

    public class SchedulerStorage {
        public AppointmentStorage Appointments { get; private set; }

        public SchedulerStorage() {
            Appointments = new AppointmentStorage();
        }
    }

    public class SchedulerSettings {
        public string Name { get; set; }
        public object CallbackRouteValues { get; set; }
        public SchedulerStorage Storage { get; private set; }
        public Func<object, IHtmlString> AppointmentTemplate { get; set; }

        public SchedulerSettings() {
            Name = "Scheduler";
            Storage = new SchedulerStorage();
        }
    }

    public class SchedulerExtension {
        SchedulerSettings settings;
        ViewContext viewContext;
        IList appointments;

        public SchedulerExtension(SchedulerSettings settings, ViewContext viewContext) {
            this.settings = settings;
            this.viewContext = viewContext;
        }

        // Binds the list and applies to it the command posted to the callback:
        // <Name>_cmd = insert | update | delete, with <Name>_id, <Name>_start, <Name>_end.
        public SchedulerExtension Bind(object appointmentDataObject) {
            appointments = appointmentDataObject as IList;
            HttpRequestBase request = viewContext.HttpContext.Request;
            string cmd = request.Form[settings.Name + "_cmd"];
            if (appointments == null || request.HttpMethod != "POST" || cmd == null)
                return this;
            AppointmentMappingInfo map = settings.Storage.Appointments.Mappings;
            string start = request.Form[settings.Name + "_start"];
            string end = request.Form[settings.Name + "_end"];
            object item = null;
            foreach (object a in appointments) {
                if (Convert.ToString(GetValue(a, map.AppointmentId)) == request.Form[settings.Name + "_id"])
                    item = a;
            }
            switch (cmd) {
                case "insert":
                    Type itemType = appointments.GetType().IsGenericType ? appointments.GetType().GetGenericArguments()[0] : typeof(object);
                    item = Activator.CreateInstance(itemType);
                    int max = 0;
                    foreach (object a in appointments)
                        max = Math.Max(max, Convert.ToInt32(GetValue(a, map.AppointmentId)));
                    SetValue(item, map.AppointmentId, (max + 1).ToString());
                    SetValue(item, map.Start, start);
                    SetValue(item, map.End, end);
                    appointments.Add(item);
                    break;
                case "update":
                    if (item != null) {
                        SetValue(item, map.Start, start);
                        SetValue(item, map.End, end);
                    }
                    break;
                case "delete":
                    if (item != null)
                        appointments.Remove(item);
                    break;
            }
            return this;
        }

        public MvcHtmlString GetHtml() {
            AppointmentMappingInfo map = settings.Storage.Appointments.Mappings;
            string callbackUrl = HttpUtility.HtmlAttributeEncode(new UrlHelper(viewContext.RequestContext).RouteUrl(new RouteValueDictionary(settings.CallbackRouteValues)));
            string name = HttpUtility.HtmlAttributeEncode(settings.Name);
            StringBuilder sb = new StringBuilder();
            sb.Append("<div id=\"" + name + "\" class=\"dxsc\"><table class=\"dxsc-appointments\"><tr><th>Start</th><th>End</th><th></th><th></th></tr>");
            if (appointments != null) {
                foreach (object a in appointments) {
                    string id = HttpUtility.HtmlAttributeEncode(Convert.ToString(GetValue(a, map.AppointmentId)));
                    sb.Append("<tr><td colspan=\"2\"><form method=\"post\" action=\"" + callbackUrl + "\" data-dx-callback=\"" + name + "\">"
                        + Field(name, "cmd", "update", "hidden") + Field(name, "id", id, "hidden")
                        + Field(name, "start", Convert.ToString(GetValue(a, map.Start)), "text") + Field(name, "end", Convert.ToString(GetValue(a, map.End)), "text")
                        + " <button type=\"submit\">Save</button></form></td><td>");
                    if (settings.AppointmentTemplate != null)
                        sb.Append(settings.AppointmentTemplate(a));
                    sb.Append("</td><td><form method=\"post\" action=\"" + callbackUrl + "\" data-dx-callback=\"" + name + "\">"
                        + Field(name, "cmd", "delete", "hidden") + Field(name, "id", id, "hidden") + "<button type=\"submit\">Delete</button></form></td></tr>");
                }
            }
            sb.Append("</table><form method=\"post\" action=\"" + callbackUrl + "\" data-dx-callback=\"" + name + "\">"
                + Field(name, "cmd", "insert", "hidden") + Field(name, "start", "", "text") + Field(name, "end", "", "text")
                + " <button type=\"submit\">New</button></form></div>").Append(CallbackScript.Html);
            return MvcHtmlString.Create(sb.ToString());
        }

        static string Field(string name, string field, string value, string type) {
            return "<input type=\"" + type + "\" name=\"" + name + "_" + field + "\" value=\"" + HttpUtility.HtmlAttributeEncode(value) + "\" />";
        }

        static object GetValue(object item, string member) {
            PropertyInfo p = item.GetType().GetProperty(member);
            if (p != null)
                return p.GetValue(item, null);
            FieldInfo f = item.GetType().GetField(member);
            return f == null ? null : f.GetValue(item);
        }

        // Sets a mapped member from the posted text, converted to the member's type.
        static void SetValue(object item, string member, string value) {
            PropertyInfo p = item.GetType().GetProperty(member);
            FieldInfo f = p == null ? item.GetType().GetField(member) : null;
            Type t = p != null ? p.PropertyType : f != null ? f.FieldType : null;
            if (t == null)
                return;
            object v = t == typeof(string) ? value : Convert.ChangeType(value, t);
            if (p != null)
                p.SetValue(item, v, null);
            else
                f.SetValue(item, v);
        }
    }
}
