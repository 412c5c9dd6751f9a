/*
 * Holds one element placed in a zone: an id, a type number, a text, a zone number and name, a
 * position and maximum coordinates. Only mid, typed, text and nomZone have properties that raise
 * PropertyChanged. The position, maximum coordinates and zone number are plain fields, so changing
 * them updates no binding. XmlSerializer writes the public underscore fields and skips the
 * XmlIgnore properties.
 */
using System.Xml;
using System.Xml.Serialization;

using System.ComponentModel;

using System.Reflection;

namespace QuaviZo.sources
{
  [System.Reflection.Obfuscation(Exclude = true)]
  public class MZElementInfo : INotifyPropertyChanged
  {
    public int _mid = 0;
    public int _typed = 0;
    public string _text = "";
    public int _numeroZone = 0;
    public int _tx = 0;
    public int _ty = 0;
    public int _maxx = 0;
    public int _maxy = 0;
    public string _nomZone = "";

    /// <summary>
    /// Excluded from XML and raises no event, so it lives only in memory.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public bool modeSpecial = false;

    [System.Xml.Serialization.XmlIgnore]
    public int mid
    {
      get { return _mid; }
      set
      {
        _mid = value;
        OnPropertyChanged("mid");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public int typed
    {
      get { return _typed; }
      set
      {
        _typed = value;
        OnPropertyChanged("typed");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public string text
    {
      get { return _text; }
      set
      {
        _text = value;
        OnPropertyChanged("text");
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public string nomZone
    {
      get { return _nomZone; }
      set
      {
        _nomZone = value;
        OnPropertyChanged("nomZone");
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
