/*
 * Holds one directory entry for a bindable list: a name, a checked flag, a can-save flag, two text
 * fields and a numeric id. The public underscore fields carry the data that XmlSerializer writes.
 * The notifying properties are marked XmlIgnore, so each value is written only once. Setting
 * dirName, myBool or myBool1 raises PropertyChanged with that property's name. Sorting goes
 * through the explicit IComparable implementation, which orders entries by name.
 */
using System;

using System.ComponentModel;

using System.Xml;


using System.Reflection;


namespace QuaviZo.sources
{
  [System.Reflection.Obfuscation(Exclude = true)]
  public class CommonDirInfo : INotifyPropertyChanged, System.IComparable
  {
    public string _dirName="";
    public bool _checked = false;
    public bool _canSave = true;
    public string _idt = "";
    public string _rens = "";
    public int _id = 0;

    /// <summary>
    /// done and r are kept out of XML and raise no event, so they exist only in memory.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public Boolean done = false;

    [System.Xml.Serialization.XmlIgnore]
    public Room r = null;

    [System.Xml.Serialization.XmlIgnore]
    public bool myBool
    {
      get { return _checked; }
      set
      {
        _checked = false;
        try
        {
          _checked = value;
        }
        catch
        {
        }
        this.OnPropertyChanged("myBool");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public bool myBool1
    {
      get { return _canSave; }
      set
      {
        _canSave = false;
        try
        {
          _canSave = value;
        }
        catch
        {
        }
        this.OnPropertyChanged("myBool1");
      }
    }

    [System.Xml.Serialization.XmlIgnore]
    public string dirName
    {
      get { return _dirName; }
      set
      {
        _dirName = value;
        this.OnPropertyChanged("dirName");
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

    /// <summary>
    /// Compares by _dirName using the current culture, and a null name sorts before any text. An
    /// argument that is not a CommonDirInfo throws InvalidCastException. A null argument throws
    /// NullReferenceException when its name is read.
    /// </summary>
    int System.IComparable.CompareTo(object obj)
    {
      CommonDirInfo b = ((CommonDirInfo)obj);
      return String.Compare(_dirName, b._dirName);
    }

  }
}
