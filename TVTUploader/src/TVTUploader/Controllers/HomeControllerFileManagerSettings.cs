using System.Web;
using System.Web.UI;
using DevExpress.Web.Mvc;

namespace TVTUploader.Controllers {
    public class HomeControllerFileManagerSettings {
        public string RootFolder { get; set; }
        public string httpFolder { get; set; }

        /// <summary>
        /// Each call returns a new settings object. Only downloading is switched on; other editing
        /// options keep their defaults.
        /// </summary>
        public static FileManagerSettings CreateFileManagerDownloadSettings() {
            FileManagerSettings settings = new FileManagerSettings();
            settings.Name = "FileManager";
            settings.SettingsEditing.AllowDownload = true;
            return settings;
        }
    }
}
