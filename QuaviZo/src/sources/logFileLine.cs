/*
 * Exposes one log line, made of a title and three DateTime values, through read-only properties.
 * Their setters do nothing and never raise PropertyChanged. The values change only when the public
 * underscore fields are assigned, and those fields are also what XmlSerializer writes.
 */
using System;


using System.Xml;
using System.Xml.Serialization;

using System.ComponentModel;


using System.Reflection;

namespace QuaviZo.sources
{
  [System.Reflection.Obfuscation(Exclude = true)]
  public class logFileLine : INotifyPropertyChanged
  {
    /// <summary>
    /// Unlike the dates, the title has no initializer and is null until assigned.
    /// </summary>
    public string _title;
    /// <summary>
    /// new DateTime() is DateTime.MinValue, so an unset date reads as that minimum.
    /// </summary>
    public DateTime _date = new DateTime();
    public DateTime _time = new DateTime();
    public DateTime _dateTime = new DateTime();

    [System.Xml.Serialization.XmlIgnore]
    public string title
    {
      get { return _title; }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public DateTime date
    {
      get { return _date; }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public DateTime time
    {
      get { return _time; }
      set
      {
      }
    }

    [System.Xml.Serialization.XmlIgnore]
    public DateTime dateTime
    {
      get { return _dateTime; }
      set
      {
      }
    }

      /// <summary>
      /// Never raised by this class, since no setter calls OnPropertyChanged.
      /// </summary>
      public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
  }
}
