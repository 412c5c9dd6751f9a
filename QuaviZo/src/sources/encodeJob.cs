/*
 * Holds one job record for display: a counter, a job type, a done state, an id, eight integer and
 * eight string slots, a user, an error text, and creation and effective dates. Every property sets
 * its underscore field and raises PropertyChanged with its own name. XmlSerializer writes the
 * public underscore fields and skips the XmlIgnore properties. Code that assigns the fields
 * directly therefore changes the stored data without notifying any subscriber.
 */
using System;

using System.ComponentModel;

namespace QuaviZo.sources
{
  [System.Reflection.Obfuscation(Exclude = true)]
  public class encodeJob : INotifyPropertyChanged
  {
    public int _compteur = 0;
    public int _typeJob = 0;
    public int _doneJob = 0;
    public int _numID = 0;
    public int _v1 = 0;
    public int _v2 = 0;
    public int _v3 = 0;
    public int _v4 = 0;
    public int _v5 = 0;
    public int _v6 = 0;
    public int _v7 = 0;
    public int _v8 = 0;
    /// <summary>
    /// Starts empty rather than null, so it can be shown without a null check.
    /// </summary>
    public string _errorJob = "";
    public string _user = "";
    /// <summary>
    /// Both dates start at a fixed placeholder rather than DateTime.MinValue or the current time.
    /// It is the same value RecherchePourDataGrid uses for empty date columns.
    /// </summary>
    public DateTime _creationDate = new DateTime(1900, 1, 1);
    public DateTime _effectiveDate = new DateTime(1900, 1, 1);
    /// <summary>
    /// The string slots start empty and the integer slots start at zero.
    /// </summary>
    public string _s1="";
    public string _s2 = "";
    public string _s3 = "";
    public string _s4 = "";
    public string _s5 = "";
    public string _s6 = "";
    public string _s7 = "";
    public string _s8 = "";

    /// <summary>
    /// Setters raise PropertyChanged on every assignment, even when the new value equals the old
    /// one, so subscribers are called each time.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public int compteur
    {
      get { return _compteur; }
      set
      {
        _compteur = value;
        OnPropertyChanged("compteur");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public int typeJob
    {
      get { return _typeJob; }
      set
      {
        _typeJob = value;
        OnPropertyChanged("typeJob");
      }
    }
    /// <summary>
    /// Only stored here: no range or meaning is checked, so any int is accepted.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public int doneJob
    {
      get { return _doneJob; }
      set
      {
        _doneJob = value;
        OnPropertyChanged("doneJob");
      }
    }                
    [System.Xml.Serialization.XmlIgnore]
    public int numID
    {
      get { return _numID; }
      set
      {
        _numID = value;
        OnPropertyChanged("numID");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public string user
    {
      get { return _user; }
      set
      {
        _user = value;
        OnPropertyChanged("user");
      }
    }

    [System.Xml.Serialization.XmlIgnore]
    public string errorJob
    {
      get { return _errorJob; }
      set
      {
        _errorJob = value;
        OnPropertyChanged("errorJob");
      }
    }
    /// <summary>
    /// v1 to v8 and s1 to s8 are slots this class gives no meaning; each behaves like the other
    /// notifying properties.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public int v1
    {
      get { return _v1; }
      set
      {
        _v1 = value;
        OnPropertyChanged("v1");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public int v2
    {
      get { return _v2; }
      set
      {
        _v2 = value;
        OnPropertyChanged("v2");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public int v3
    {
      get { return _v3; }
      set
      {
        _v3 = value;
        OnPropertyChanged("v3");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public int v4
    {
      get { return _v4; }
      set
      {
        _v4 = value;
        OnPropertyChanged("v4");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public int v5
    {
      get { return _v5; }
      set
      {
        _v5 = value;
        OnPropertyChanged("v5");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public int v6
    {
      get { return _v6; }
      set
      {
        _v6 = value;
        OnPropertyChanged("v6");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public int v7
    {
      get { return _v7; }
      set
      {
        _v7 = value;
        OnPropertyChanged("v7");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public int v8
    {
      get { return _v8; }
      set
      {
        _v8 = value;
        OnPropertyChanged("v8");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public string s1
    {
      get { return _s1; }
      set
      {
        _s1 = value;
        OnPropertyChanged("s1");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public string s2
    {
      get { return _s2; }
      set
      {
        _s2 = value;
        OnPropertyChanged("s2");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public string s3
    {
      get { return _s3; }
      set
      {
        _s3 = value;
        OnPropertyChanged("s3");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public string s4
    {
      get { return _s4; }
      set
      {
        _s4 = value;
        OnPropertyChanged("s4");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public string s5
    {
      get { return _s5; }
      set
      {
        _s5 = value;
        OnPropertyChanged("s5");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public string s6
    {
      get { return _s6; }
      set
      {
        _s6 = value;
        OnPropertyChanged("s6");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public string s7
    {
      get { return _s7; }
      set
      {
        _s7 = value;
        OnPropertyChanged("s7");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public string s8
    {
      get { return _s8; }
      set
      {
        _s8 = value;
        OnPropertyChanged("s8");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public DateTime creationDate
    {
      get { return _creationDate; }
      set
      {
        _creationDate = value;
        OnPropertyChanged("creationDate");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public DateTime effectiveDate
    {
      get { return _effectiveDate; }
      set
      {
        _effectiveDate = value;
        OnPropertyChanged("effectiveDate");
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// The null check skips raising when nothing is subscribed, since invoking a null event would
    /// throw NullReferenceException.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

  }

}
