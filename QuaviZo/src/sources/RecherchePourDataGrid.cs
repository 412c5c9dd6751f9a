/*
 * Presents one search result row to a data grid. initialiseDatas sizes four parallel arrays of
 * numbers, flags, texts and dates to numCols. Fixed properties num0 to num9, bool0 to bool9,
 * datas0 to datas9 and mdate0 to mdate9 read positions 0 to 9 of those arrays, returning a
 * fallback at or past numCols. Columns past position 9 are stored but have no property. Only mi
 * raises PropertyChanged, and the column setters discard what they receive.
 */
using System;
using System.ComponentModel;
using System.Reflection;



namespace QuaviZo.sources
{
  [System.Reflection.Obfuscation(Exclude = true)]
  public class RecherchePourDataGrid : INotifyPropertyChanged
  {
    public MediaItems _mi = null;
    /// <summary>
    /// num, mybool, datas and mdate are parallel: index i in each belongs to column i, and after
    /// initialiseDatas all four have length numCols.
    /// </summary>
    public int[] num = null;
    public Boolean[] mybool = null;
    public string[] datas = null;
    public DateTime[] mdate = null;
    /// <summary>
    /// Every column getter checks this count before indexing, so it must never exceed the array
    /// lengths. With the default of 0, the getters return fallbacks even while the arrays are null.
    /// </summary>
    public int numCols = 0;

    [System.Xml.Serialization.XmlIgnore]
    public MediaItems mi
    {
      get { return _mi; }
      set
      {
        _mi = value;
        OnPropertyChanged("mi");
      }
    }

    /// <summary>
    /// Example: after initialiseDatas(3), num0 to num2 return array values and num3 to num9 return
    /// 0.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public int num0
    {
      get { return (numCols > 0 ?  num[0] : 0); }
      // The setter discards the value and raises no event, so edits made through the grid are not
      // kept.
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public int num1
    {
      get { return (numCols > 1 ? num[1] : 0); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public int num2
    {
      get { return (numCols > 2 ? num[2] : 0); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public int num3
    {
      get { return (numCols > 3 ? num[3] : 0); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public int num4
    {
      get { return (numCols > 4 ? num[4] : 0); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public int num5
    {
      get { return (numCols > 5 ? num[5] : 0); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public int num6
    {
      get { return (numCols > 6 ? num[6] : 0); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public int num7
    {
      get { return (numCols > 7 ? num[7] : 0); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public int num8
    {
      get { return (numCols > 8 ? num[8] : 0); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public int num9
    {
      get { return (numCols > 9 ? num[9] : 0); }
      set
      {
      }
    }
    /// <summary>
    /// Flags fall back to false past numCols.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public Boolean bool0
    {
      get { return (numCols > 0 ?  mybool[0] : false); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public bool bool1
    {
      get { return (numCols > 1 ? mybool[1] : false); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public bool bool2
    {
      get { return (numCols > 2 ? mybool[2] : false); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public bool bool3
    {
      get { return (numCols > 3 ? mybool[3] : false); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public bool bool4
    {
      get { return (numCols > 4 ? mybool[4] : false); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public bool bool5
    {
      get { return (numCols > 5 ? mybool[5] : false); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public bool bool6
    {
      get { return (numCols > 6 ? mybool[6] : false); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public bool bool7
    {
      get { return (numCols > 7 ? mybool[7] : false); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public bool bool8
    {
      get { return (numCols > 8 ? mybool[8] : false); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public bool bool9
    {
      get { return (numCols > 9 ? mybool[9] : false); }
      set
      {
      }
    }
    /// <summary>
    /// Texts fall back to an empty string past numCols, the same value initialiseDatas stores in
    /// each slot.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public string datas0
    {
      get { return (numCols > 0 ? datas[0] : ""); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public string datas1
    {
      get { return (numCols > 1 ? datas[1] : ""); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public string datas2
    {
      get { return (numCols > 2 ? datas[2] : ""); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public string datas3
    {
      get { return (numCols > 3 ? datas[3] : ""); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public string datas4
    {
      get { return (numCols > 4 ? datas[4] : ""); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public string datas5
    {
      get { return (numCols > 5 ? datas[5] : ""); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public string datas6
    {
      get { return (numCols > 6 ? datas[6] : ""); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public string datas7
    {
      get { return (numCols > 7 ? datas[7] : ""); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public string datas8
    {
      get { return (numCols > 8 ? datas[8] : ""); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public string datas9
    {
      get { return (numCols > 9 ? datas[9] : ""); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public DateTime mdate0
    {
      // Date columns fall back to the same 1900-01-01 placeholder past numCols.
      get { return (numCols > 0 ? mdate[0] : new DateTime(1900, 1, 1)); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public DateTime mdate1
    {
      get { return (numCols > 1 ? mdate[1] : new DateTime(1900, 1, 1)); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public DateTime mdate2
    {
      get { return (numCols > 2 ? mdate[2] : new DateTime(1900, 1, 1)); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public DateTime mdate3
    {
      get { return (numCols > 3 ? mdate[3] : new DateTime(1900, 1, 1)); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public DateTime mdate4
    {
      get { return (numCols > 4 ? mdate[4] : new DateTime(1900, 1, 1)); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public DateTime mdate5
    {
      get { return (numCols > 5 ? mdate[5] : new DateTime(1900, 1, 1)); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public DateTime mdate6
    {
      get { return (numCols > 6 ? mdate[6] : new DateTime(1900, 1, 1)); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public DateTime mdate7
    {
      get { return (numCols > 7 ? mdate[7] : new DateTime(1900, 1, 1)); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public DateTime mdate8
    {
      get { return (numCols > 8 ? mdate[8] : new DateTime(1900, 1, 1)); }
      set
      {
      }
    }
    [System.Xml.Serialization.XmlIgnore]
    public DateTime mdate9
    {
      get { return (numCols > 9 ? mdate[9] : new DateTime(1900, 1, 1)); }
      set
      {
      }
    }
    /// <summary>
    /// Raised only by the mi setter. Changing array contents or calling initialiseDatas notifies
    /// nobody, so subscribers see new column values only when they read the properties again.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    /// <summary>
    /// Replaces all four arrays with col entries, so any earlier values are lost. A col of zero
    /// gives empty arrays and every getter returns its fallback. A negative col
    /// throws.
    /// </summary>
    public void initialiseDatas(int col)
    {
      // numCols is set before the arrays are created. A negative col therefore leaves it negative
      // when the allocation throws, the old arrays stay, and every getter returns its fallback
      // because the count is not above any index.
      numCols = col;
      num = new int[col];
      mybool = new bool[col];
      datas = new string[col];
      mdate = new DateTime[col];
      // New int and bool arrays already hold 0 and false. String slots, however, start null and
      // DateTime slots start at DateTime.MinValue, so this loop is what gives texts and dates
      // their fallback values.
      for (int i = 0; i < col; i++)
      {
        num[i] = 0;
        mybool[i] = false;
        datas[i] = "";
        mdate[i] = new DateTime(1900, 1, 1);
      }
    }
    
  }

}
