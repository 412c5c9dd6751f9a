/*
 * Holds one search criterion for editing: field, criterion, type, category, rens list, date, text,
 * number, sort and and/or. Each property sets its underscore field and raises PropertyChanged with
 * its own name; XmlSerializer writes the fields and skips the properties. The three check-box
 * properties store their state inside integer fields, using -1 for true and 0 for false.
 */
using System;

using System.ComponentModel;

using System.Xml;
using System.Xml.Serialization;


using System.Reflection;

namespace QuaviZo.sources
{
  [System.Reflection.Obfuscation(Exclude = true)]
  public class RechercheElementInfo : INotifyPropertyChanged
  {
    public Champs _mChamps = null;
    public int _critere = 0;
    public int _type = 0;
    public int _categorie = 0;
    public RensListe _rens = null;
    /// <summary>
    /// Defaults to the time the object is created.
    /// </summary>
    public DateTime _dt = DateTime.Now;
    public string _textToSearch = "";
    /// <summary>
    /// Exposed only through myBool, so a binding sees just whether it is -1.
    /// </summary>
    public int _numToSearch = 0;
    public int _sort = 0;
    public int _andOr = 0;

    [System.Xml.Serialization.XmlIgnore]
    public int critere
    {
      get { return _critere; }
      set
      {
        _critere = value;
        OnPropertyChanged("critere");
      }
    }

    /// <summary>
    /// Reads true only when _numToSearch is exactly -1. Any write replaces the number: writing
    /// false stores 0, so a stored 5 becomes 0 even though the getter already reported false.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public bool myBool
    {
      get
      {
        bool b = false;
        if (_numToSearch == -1) { b = true; };
        return b;
      }
      set
      {
        _numToSearch = 0;
        try
        {
          if (value)
          {
            _numToSearch = -1;
          }
        }
        catch
        {
        }
        OnPropertyChanged("myBool");
      }
    }

    /// <summary>
    /// Uses the same -1/0 encoding as myBool, applied to _sort.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public bool mySort
    {
      get
      {
        bool b = false;
        if (_sort == -1) { b = true; };
        return b;
      }
      set
      {
        _sort = 0;
        try
        {
          if (value)
          {
            _sort = -1;
          }
        }
        catch
        {
        }
        OnPropertyChanged("mySort");
      }
    }

    /// <summary>
    /// Uses the same encoding on _andOr; any value other than -1 reads as false.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public bool myAndOr
    {
      get
      {
        bool b = false;
        if (_andOr == -1) { b = true; };
        return b;
      }
      set
      {
        _andOr = 0;
        try
        {
          if (value)
          {
            _andOr = -1;
          }
        }
        catch
        {
        }
        OnPropertyChanged("myAndOr");
      }
    }

    [System.Xml.Serialization.XmlIgnore]
    public int categorie
    {
      get { return _categorie; }
      set
      {
        _categorie = value;
        OnPropertyChanged("categorie");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public int type
    {
      get { return _type; }
      set
      {
        _type = value;
        OnPropertyChanged("type");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public Champs mChamps
    {
      get { return _mChamps; }
      set
      {
        _mChamps = value;
        OnPropertyChanged("mChamps");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public RensListe rens
    {
      get { return _rens; }
      set
      {
        _rens = value;
        OnPropertyChanged("rens");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public DateTime dt
    {
      get { return _dt; }
      set
      {
        _dt = value;
        OnPropertyChanged("dt");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public string textToSearch
    {
      get { return _textToSearch; }
      set
      {
        _textToSearch = value;
        OnPropertyChanged("textToSearch");
      }
    }
    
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
