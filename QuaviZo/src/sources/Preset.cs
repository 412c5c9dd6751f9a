/*
 * Converts saved search criteria to and from comma-separated text. Each
 * RechercheElementInfoPresetElt writes ten values in a fixed order with faitArgument and reads
 * them back in the same order with metArgument, using basicParametersClass to count and fetch the
 * fields. RechercheElementInfoPreset wraps a named list of elements: the name goes in slot 1, the
 * count in slot 2 and each element's own text from slot 3 on. Parse failures inside an element are
 * recorded in its error field rather than thrown.
 */
using System;
using System.Collections.Generic;

using System.Xml.Serialization;


using System.Globalization;

using System.Reflection;

namespace QuaviZo.sources
{
  [System.Reflection.Obfuscation(Exclude = true)]
  public class RechercheElementInfoPresetElt : basicParametersClass
  {
    public DateTime _dt = DateTime.Now;
    public int _CompteurNomsChamps = 0;
    public int _critere = 0;
    public int _type = 0;
    public int _categorie = 0;
    public int _compteurRens = 0;
    public string _textToSearch = "";
    public int _numToSearch = 0;
    public int _sort = 0;
    public int _andOr = 0;
    public string presetName = "";
    public string error = "";


    /// <summary>
    /// Builds the ten fields in the order metArgument expects: field counter, criterion, type,
    /// category, rens counter, text, date, number, sort and and/or. With all defaults and the text
    /// abc, the result is 0,0,0,0,0,abc, then the date, then 0,0,0. Commas inside the text are
    /// written as they are, and metArgument regroups them.
    /// </summary>
    public string faitArgument()
    {
      string toReturn = "";

      try
      {
        toReturn = _CompteurNomsChamps.ToString();
        toReturn = toReturn + "," + _critere.ToString();
        toReturn = toReturn + "," + _type.ToString();
        toReturn = toReturn + "," + _categorie.ToString();
        toReturn = toReturn + "," + _compteurRens.ToString();

        toReturn = toReturn + "," + _textToSearch;
        // The date is written as day/month/year without zero padding, which matches the d/M/yyyy
        // pattern metArgument parses.
        toReturn = toReturn + "," + _dt.Day.ToString() + "/" + _dt.Month.ToString() + "/" + _dt.Year.ToString();
        toReturn = toReturn + "," + _numToSearch.ToString();
        toReturn = toReturn + "," + _sort.ToString();
        toReturn = toReturn + "," + _andOr.ToString();

      }
      catch (Exception ex)
      {
        error = ex.Message;
      }

      return toReturn;
    }
    /// <summary>
    /// Reads a field only while co is below the field count, so a shorter string fills the leading
    /// fields and leaves the rest as they were. An empty param changes nothing. In the first five
    /// fields an empty value is skipped, but a non-numeric one throws to the outer catch, which
    /// records the message and abandons every later field.
    /// </summary>
    public void metArgument(string param)
    {
      if (param != "")
      {
        try
        {
          int nbArg = basicParametersClass.getNumberOfArgument(param);
          if (nbArg > 0)
          {
            int co = 0;
            if (co < nbArg)
            {
              string a = basicParametersClass.getSubArgument(param, co, nbArg);
              co++;
              if (a != "")
              {
                _CompteurNomsChamps = int.Parse(a);
              }
            }
            
            if (co < nbArg)
            {
              string b = basicParametersClass.getSubArgument(param, co, nbArg);
              co++;
              if (b != "")
              {
                _critere = int.Parse(b);
              }
            }

            if (co < nbArg)
            {
              string c = basicParametersClass.getSubArgument(param, co, nbArg);
              co++;
              if (c != "")
              {
                _type = int.Parse(c);
              }
            }

            if (co < nbArg)
            {
              string d = basicParametersClass.getSubArgument(param, co, nbArg);
              co++;
              if (d != "")
              {
                _categorie = int.Parse(d);
              }
            }

            if (co < nbArg)
            {
              string e = basicParametersClass.getSubArgument(param, co, nbArg);
              co++;
              if (e != "")
              {
                _compteurRens = int.Parse(e);
              }
            }

            if (co < nbArg)
            {
              string f = basicParametersClass.getSubArgument(param, co, nbArg);
              co++;
              // More than ten fields means the text itself contained commas; the last four fields
              // always follow the text, so everything before them belongs to it.
              while (nbArg > 10 && co < nbArg - 4)
              {
                f = f + "," + basicParametersClass.getSubArgument(param, co, nbArg);
                co++;
              }
              // Example: the text a,b yields eleven fields. After field 5 is read, co is 6; the
              // loop appends field 6 and stops at co 7, giving a,b. Fields 7 to 10 are then read
              // as date, number, sort and and/or.
              _textToSearch = f;
            }

            if (co < nbArg)
            {
              string g = basicParametersClass.getSubArgument(param, co, nbArg);
              co++;
              if (g != "")
              {
                try
                {
                  // A value that does not match d/M/yyyy leaves _dt unchanged and records the
                  // message, and parsing goes on to the next field.
                  System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
                  _dt = DateTime.ParseExact(g, "d/M/yyyy", provider);
                }
                catch (Exception ex)
                {
                  error = ex.Message;
                }
              }
            }

            if (co < nbArg)
            {
              string h = basicParametersClass.getSubArgument(param, co, nbArg);
              co++;
              // Unlike the first five fields, an empty value is not skipped here. int.Parse
              // throws, the message goes to error and the field keeps its value, while later
              // fields are still read.
              try
              {
                _numToSearch = int.Parse(h);
              }
              catch (Exception ex)
              {
                error = ex.Message;
              }
            }

            if (co < nbArg)
            {
              string i = basicParametersClass.getSubArgument(param, co, nbArg);
              co++;
              try
              {
                _sort = int.Parse(i);
              }
              catch (Exception ex)
              {
                error = ex.Message;
              }
            }

            if (co < nbArg)
            {
              string j = basicParametersClass.getSubArgument(param, co, nbArg);
              co++;
              try
              {
                _andOr = int.Parse(j);
              }
              catch (Exception ex)
              {
                error = ex.Message;
              }
            }
          }

        }
        catch (Exception ex)
        {
          error = ex.Message;
        }
      }
    }
  }

  [System.Reflection.Obfuscation(Exclude = true)]
  public class RechercheElementInfoPreset : basicParametersClass
  {
    public List<RechercheElementInfoPresetElt> elt = new List<RechercheElementInfoPresetElt>();
    public string presetName = "";


    /// <summary>
    /// Example: a preset with two elements fills slots 1 to 4 with the name, the count 2 and each
    /// element's text. Any exception is swallowed and the text built so far is returned.
    /// </summary>
    public string faitArgument()
    {
      string toReturn = "";

      try
      {
        toReturn = basicParametersClass.addArgument(toReturn, 1, presetName);
        toReturn = basicParametersClass.addArgument(toReturn, 2, elt.Count.ToString());


        for (int i = 0; i < elt.Count; i++)
        {
          toReturn = basicParametersClass.addArgument(toReturn, 3 + i, elt[i].faitArgument());
        }

      }
      catch
      {
      }

      return toReturn;
    }

    /// <summary>
    /// The element list is replaced only after the name and count are read, so a non-numeric count
    /// leaves the old list in place. Empty slots are skipped, which can leave fewer elements than
    /// the count. Exceptions are swallowed and keep whatever was already read.
    /// </summary>
    public void metArgument(string param)
    {
      try
      {
        if (param != "")
        {
          string v = "";
          v = basicParametersClass.getArgument(param, 1);
          if (v != "")
          {
            presetName = v;
          }
          int nbElt = 0;
          v = basicParametersClass.getArgument(param, 2);
          if (v != "")
          {
            nbElt = int.Parse(v);
          }
          elt = new List<RechercheElementInfoPresetElt>();
          for (int i = 0; i < nbElt; i++)
          {
            v = basicParametersClass.getArgument(param, 3 + i);
            if (v != "")
            {
              RechercheElementInfoPresetElt newElt = new RechercheElementInfoPresetElt();
              newElt.metArgument(v);
              elt.Add(newElt);
            }
          }
        }

      }
      catch
      {
      }

    }
  }
}
