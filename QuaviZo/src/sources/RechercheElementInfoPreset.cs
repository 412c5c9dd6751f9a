/*
 * Turns search presets into flat strings and reads them back. A RechercheElementInfoPresetElt
 * joins its ten fields with commas in a fixed order and parses them by position, coping with
 * commas inside the search text. A RechercheElementInfoPreset stores its name, the element count
 * and each element's string as numbered arguments through addArgument and getArgument, and it
 * rebuilds a fresh element list on load. Failures are caught: an element keeps the last message in
 * its error field, while the preset ignores them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace QuaviZo.sources
{

    [Obfuscation(Exclude = true)]
    public class RechercheElementInfoPresetElt:basicParametersClass
    {
        public int _CompteurNomsChamps=0;

        public int _critere=0;
        public int _type=0;
        public int _categorie = 0;
        public int _compteurRens=0;
        /// <summary>
        /// _dt starts at construction time, and only its day, month and year survive faitArgument.
        /// </summary>
        public DateTime _dt = DateTime.Now;
       
        public  string _textToSearch = "";
        public int _numToSearch = 0;
        public int _sort = 0;
        public int _andOr = 0;

        public string presetName = "";

        public string error = "";

        /// <summary>
        /// Writes the fields in the order metArgument reads them: _CompteurNomsChamps, _critere,
        /// _type, _categorie, _compteurRens, the text, the date, then _numToSearch, _sort and
        /// _andOr. The text goes in unescaped, so each comma inside it adds a field. For example,
        /// empty text with every number at 0 gives ten fields with an empty sixth.
        /// </summary>
        public string faitArgument()
        {
            string param = "";

           

            try
            {
                param = _CompteurNomsChamps.ToString();


                param = param + "," + _critere.ToString();
                param = param + "," + _type.ToString();
                param = param + "," + _categorie.ToString();
                param = param + "," + _compteurRens.ToString();
                param = param + "," + _textToSearch;
                // Day, month and year are written as plain integers without leading zeros, which
                // the d/M/yyyy pattern in metArgument accepts.
                param = param + "," + _dt.Day.ToString() + "/" + _dt.Month.ToString() + "/" + _dt.Year.ToString();
                
                param = param + "," + _numToSearch.ToString();
                param = param + "," + _sort.ToString();
                param = param + "," + _andOr.ToString();

            }

            catch (Exception ex)
            {
                error = ex.Message;
            }

            return param;

        }

        /// <summary>
        /// Reads fields back in the order faitArgument writes them, one position per field except the
        /// text, which takes every position before the last four when it held commas. Fields
        /// beyond n keep their current values, so shorter strings from older presets still load.
        /// </summary>
        public void metArgument(string param)
        {
           
            if (param != "")
            {

                try
                {

                    //faitArgument ajoute --> _CompteurNomsChamps,_critere,_type,_categorie,_textToSearch,_dt.Day/_dt.Month/_dt.Year,..
                    int n = getNumberOfArgument(param);

                    if (n > 0)
                    {
                        int j = 0;

                        // The first five fields skip int.Parse when empty. A non-numeric value
                        // throws to the outer catch, which stops reading, so later fields keep
                        // their values and error holds the message.
                        if (j < n)
                        {
                            string argTester = getSubArgument(param, j, n);

                            j++;

                            if (argTester != "")
                            {
                                _CompteurNomsChamps = int.Parse(argTester);

                            }
                        }

                        if (j < n)
                        {
                            string argTester = getSubArgument(param, j, n);

                            j++;

                            if (argTester != "")
                            {
                                _critere = int.Parse(argTester);

                            }
                        }


                        if (j < n)
                        {
                            string argTester = getSubArgument(param, j, n);

                            j++;

                            if (argTester != "")
                            {
                                _type = int.Parse(argTester);

                            }
                        }



                        if (j < n)
                        {
                            string argTester = getSubArgument(param, j, n);

                            j++;

                            if (argTester != "")
                            {
                                _categorie = int.Parse(argTester);

                            }
                        }




                        if (j < n)
                        {
                            string argTester = getSubArgument(param, j, n);

                            j++;

                            if (argTester != "")
                            {
                                _compteurRens = int.Parse(argTester);

                            }
                        }



                        if (j < n)
                        {
                            string argTester = getSubArgument(param, j, n);

                            j++;

                            // More than ten fields means the text itself held commas; the last
                            // four fields always follow the text, so everything before them is text.
                            while (n > 10 && j < n - 4)
                            {
                                // With the text a,b the string has 11 fields. The text starts at
                                // index 5 and n - 4 is 7, so index 6 is appended and the date is
                                // read from index 7.
                                argTester = argTester + "," + getSubArgument(param, j, n);
                                j++;
                            }

                            // The text field has no empty check, so an empty text replaces any
                            // previous value.
                            _textToSearch = argTester;


                        }


                        if (j < n)
                        {
                            string argTester = getSubArgument(param, j, n);

                            j++;

                            if (argTester != "")
                            {
                                //_dt doit etre le format d/m/y
                                //PB. 2.80 the system format can be d/m/y if system format is fr ; or other if system en-GB...


                                try
                                {
                                    // The backslashes make each slash literal, so parsing does not
                                    // depend on a culture's date separator. A failed parse keeps
                                    // _dt, records error and lets reading go on.
                                    System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");

                                    _dt = DateTime.ParseExact(argTester, "d\\/M\\/yyyy",culture);
                                }
                                catch (Exception ex) {

                                    error = ex.Message;
                                }

                               

                            }

                        }


                        // The last three fields each have their own try, so a bad value only
                        // leaves that field unchanged. Unlike the first five fields, an empty
                        // value here still reaches int.Parse and sets error.
                        if (j < n)
                        {
                            string argTester = getSubArgument(param, j, n);

                            j++;

                            try
                            {
                                _numToSearch = int.Parse(argTester);
                            }
                            catch(Exception ex)
                            {
                                error = ex.Message;
                            }

                        }

                        if (j < n)
                        {
                            string argTester = getSubArgument(param, j, n);

                            j++;

                            try
                            {
                                _sort = int.Parse(argTester);
                            }
                            catch (Exception ex)
                            {
                                error = ex.Message;
                            }

                        }


                        if (j < n)
                        {
                            string argTester = getSubArgument(param, j, n);

                            j++;

                            try
                            {
                                _andOr = int.Parse(argTester);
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

   


    [Obfuscation(Exclude = true)]
    public class RechercheElementInfoPreset:basicParametersClass
    {
        public List<RechercheElementInfoPresetElt> elt= new List<RechercheElementInfoPresetElt>();

        public string presetName = "";

        public string faitArgument()
        {
            string param = "";

           
            try
            {
                // Element i sits at position 3 + i, so a preset with two elements fills positions
                // 1 to 4.
                param = addArgument(param, 1, presetName);
                param = addArgument(param, 2, elt.Count.ToString());
                for (int i = 0; i < elt.Count; i++)
                {
                    param = addArgument(param, 3 + i, elt[i].faitArgument());


                }
               

            }

            catch 
            {
            }

            return param;

        }

        public void metArgument(string param)
        {
            try
            {
                if (param != "" )
                {

                    string argTester = "";


                    // presetName is replaced only when argument 1 is non-empty.
                    argTester = getArgument(param, 1);//just for compatibility

                    if (argTester != "")
                    {
                        presetName = argTester;

                    }

                    int nbelt = 0;
                    argTester = getArgument(param, 2);
                    if (argTester != "")
                    {
                        // A non-numeric count throws before the list is reset, so the old list
                        // stays and the catch hides the failure.
                        nbelt = int.Parse(argTester);

                    }

                    // The old list is dropped even when nbelt is 0. An empty element argument is
                    // skipped, so the list can end shorter than nbelt.
                    elt = new List<RechercheElementInfoPresetElt>();//empty list

                    for (int i = 0; i < nbelt; i++)
                    {
                        argTester = getArgument(param, 3 + i);
                        if (argTester != "")
                        {
                            RechercheElementInfoPresetElt e = new RechercheElementInfoPresetElt();

                            e.metArgument(argTester);

                            elt.Add(e);

                        }

                    }


                }
            }
            catch {

            }
        }
    }


}
