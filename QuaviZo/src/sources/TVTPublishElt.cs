/*
 * Holds one publish record in public fields and exposes read-only string views of it for display.
 * The setters of those views discard any value, and the views are marked XmlIgnore, so XML
 * serialization writes only the fields.
 */
using System;
using System.ComponentModel;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class TVTPublishElt : INotifyPropertyChanged
    {
        public int id = 0;
        public string name = "";
        public DateTime dt;
        public int masterMode = 0; // batch process result master & slave
        public string publishResult = "";
        public bool forceChangeFlag = false; // Used to change vs last one without changing date time time

        [XmlIgnore]
        public string date1
        {
            get
            {
                // The French culture gives a fixed day/month/year layout whatever the machine's
                // culture is, so the fifth day of the third month shows as 05/03 followed by the
                // four-digit year.
                CultureInfo provider = new CultureInfo("fr-FR");
                return dt.ToString("dd/MM/yyyy", provider);
            }
            set { }
        }

        [XmlIgnore]
        public string date2
        {
            get
            {
                // Unlike date1, this uses the current thread culture for the time format.
                return dt.ToShortTimeString();
            }
            set { }
        }

        [XmlIgnore]
        public string Name
        {
            get
            {
                return name;
            }
            set { }
        }

        [XmlIgnore]
        public string PublishResult
        {
            get
            {
                return publishResult;
            }
            set { }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // The null check means nothing is raised when no handler is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public TVTPublishElt copie()
        {
            // Copies each field by value; handlers attached to PropertyChanged are not carried
            // over to the copy.
            TVTPublishElt newOne = new TVTPublishElt();
            newOne.id = this.id;
            newOne.name = this.name;
            newOne.dt = this.dt;
            newOne.masterMode = this.masterMode;
            newOne.publishResult = this.publishResult;
            newOne.forceChangeFlag = this.forceChangeFlag;
            return newOne;
        }

    }
}
