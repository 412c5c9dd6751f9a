/*
 * Handles an authorized POST that decodes a base64 parameter blob and checks a feed source: mode 7
 * for an RSS URL or name, and modes 8 and 20 for a handle checked with testTwitter. It returns the
 * blob re-encoded, with command3 pointing at that source's cached recordset. Each branch reads
 * misc\rssDefinitionFile.xml and looks for an existing entry, first by URL and then by name. Only
 * when both searches fail does it validate the name, probe the source, schedule a type 7 job and
 * append the new entry before saving the file back. The RSS probe goes through test_rss, which
 * downloads the feed, builds the cache by launching TVTSchedulerCommand.exe through genereCache,
 * and then rewrites escaped quote entities with transformeRSS. isMediaSourceName is the gate every
 * new name must pass before file paths are built from it.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.SessionState;
using System.Web.UI;
using System.Xml.XPath;
using System.Xml.Xsl;
using QuaviZo.sources;
using System.Text;
using System.IO.Compression;
using System.Web.Security;
using Google.Authenticator;
using DorvoMex.Models;
using Google.Apis.Util;
using System.Security.Cryptography;
using QRCoder;
using System.Drawing.Imaging;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController   : ApiController
    {
        /// <summary>
        /// Returns null when there is no view bag, no input, an undecodable payload, a null entry
        /// list or an exception. It returns a response with only error set when validation fails.
        /// On success, response.base64 holds the updated parameters, serialized and base64-encoded.
        /// </summary>
        [System.Web.Http.AuthorizeAttribute]
        [HttpPost]
        public imageForWidget validateRSSParameters(imageForWidget im)
        {
            try
            {

                imageForWidget response = new imageForWidget();
                // A null view bag ends the call with null before the payload is touched.
                myViewBag v = getViewBag(true);
                if (v == null) return null;
                if (im == null) return null;

                // The payload is base64 of UTF-8 text; malformed base64 throws FormatException,
                // which the outer catch turns into a null result.
                byte[] dataBase64s = Convert.FromBase64String(im.base64);
                string s1 = System.Text.Encoding.UTF8.GetString(dataBase64s);
                AjouteDebug("validateRSSParametersreceived s1=" + s1);

                TVTAwesomiumParams gpa = new TVTAwesomiumParams();
            
                // The parsed result comes back as gpa2; when it is null, the logged error text is
                // read from gpa, the object loadFromString was called on.
                TVTAwesomiumParams gpa2 = gpa.loadFromString(s1);
                if (gpa2 == null)
                {
                    response.error = "validateRSSParameters cannot get TVTAwesomiumParams";
                    AjouteDebug("validateRSSParameters cannot get TVTAwesomiumParams error= " + gpa.error);
                    return response;
                }
            
                gpa = gpa2;
                // A non-empty error on the parsed object is only logged, and processing continues.
                if (gpa.error != "") AjouteDebug("validateRSSParametersreceived error=" + gpa.error);
                // command10 is cleared on every request, so whatever the client sent in it is
                // never echoed back in the returned payload.
                gpa.command10 = "";
                if (gpa == null)
                {
                    AjouteDebug("validateRSSParameters cannot deserialize TVTAwesomiumParams");
                    return null;
                }

                // Only three modes are accepted: 7 looks up RSS entries (typeFlux below 4), while
                // 8 and 20 both look up typeFlux 4 entries. Any other value returns an error
                // response.
                if (gpa.var1 != 7 && gpa.var1 != 8 && gpa.var1 != 20)
                {
                    response.error = "validateRSSParameters gpa.var1 must be 7 or 8 or 20";
                    AjouteDebug("validateRSSParameters gpa.var1 must be 7 or 8 or 20("+gpa.var1+")");
                    return response;
                }

                if(gpa.var1==7)
                {
                    try
                    {
                        // In this branch command2 carries the feed URL, and an empty one leaves
                        // nothing to look up.
                        if (gpa.command2 == "")
                        {
                            response.error = "empty url!";
                            AjouteDebug("validateRSSParameters empty url!");
                            return response;
                        }


                        //load tvtRss
                        string dd = v.myTVTHelper.loadFile("misc\\rssDefinitionFile.xml", 0, false, 1);
                        QuaviZo.sources.TVTRSS tvtRss = new QuaviZo.sources.TVTRSS();

                        // If deserialization yields null, an empty TVTRSS is used instead; if its
                        // elts list is null, the else branch below logs and the call returns null.
                        tvtRss =(QuaviZo.sources.TVTRSS) v.myTVTHelper.TVT.DeserializeObjectString(dd,tvtRss);
                        if (tvtRss == null)
                        {
                            tvtRss = new QuaviZo.sources.TVTRSS();
                        }

                        if (tvtRss != null && tvtRss.elts != null)
                        {
                            //first search first by url
                            TVTRSSElt foundElt = null;
                            int foundIndex = -1;
                            // Pass one matches the URL exactly (ordinal, case-sensitive), only
                            // among entries with typeFlux below 4. A hit also overwrites command4
                            // with the stored name, so the client receives the canonical name.
                            for (int h = 0; h < tvtRss.elts.Count; h++)
                            {
                                if (tvtRss.elts[h].url == gpa.command2 && tvtRss.elts[h].typeFlux<4)
                                {
                                    foundIndex = h;
                                    foundElt = tvtRss.elts[h];
                                    gpa.command4 = tvtRss.elts[h].name;
                                    AjouteDebug("validateRSSParameters found for name:" + gpa.command4);
                                    break;
                                }
                            }

                            if (foundIndex == -1)
                            {
                                AjouteDebug("validateRSSParameters cannot find rss:" + gpa.command2);
                                //oh ther is no rss url!, maybe we have a name
                               
                                foundIndex = -1;
                                // Pass two matches command4 against stored names ignoring case,
                                // again only for typeFlux below 4. A hit replaces command2 with
                                // the stored URL, so the returned payload carries the registered
                                // URL.
                                for (int h = 0; h < tvtRss.elts.Count; h++)
                                {
                                    if (String.Compare(tvtRss.elts[h].name, gpa.command4, StringComparison.OrdinalIgnoreCase) == 0 && tvtRss.elts[h].typeFlux < 4)
                                    {
                                        foundIndex = h;
                                        foundElt = tvtRss.elts[h];
                                        gpa.command2 = tvtRss.elts[h].url;
                                        break;
                                    }
                                }
                                if (foundIndex == -1)
                                {
                                    // Neither pass matched, so a new RSS entry will be built from
                                    // the client's name and URL.
                                    AjouteDebug("validateRSSParameters create new entry with " + gpa.command4 + " and " + gpa.command2);

                                    foundElt = new TVTRSSElt();
                                    foundElt.type = 0;
                                    // The name gets a webaccess_ prefix only when missing: news
                                    // becomes webaccess_news, and webaccess_news stays as is. A
                                    // null command4 throws here, and the inner catch returns null.
                                    if (!gpa.command4.StartsWith("webaccess_"))
                                    {
                                        gpa.command4 = "webaccess_" + gpa.command4;
                                    }
                                    // The prefixed name must pass isMediaSourceName before
                                    // test_rss and the cache path below build file paths from it.
                                    if (!isMediaSourceName(gpa.command4))
                                    {
                                        response.error = "invalid name";
                                        AjouteDebug("validateRSSParameters invalid name:" + gpa.command4);
                                        return response;
                                    }
                                    //test
                                    test_rss(v, gpa.command4, gpa.command2);

                                    // test_rss returns nothing, so the entry is built and saved
                                    // whatever the probe produced.
                                    foundElt.name = gpa.command4;
                                    foundElt.url = gpa.command2;

                                    // Each new source gets its own scheduled job of type 7 named
                                    // after the source, with the same fixed heure1, heure2, heure3
                                    // and recurType values for every source. faitArgument is
                                    // called after those fields are set and before the job is
                                    // added.
                                    ScheduledJobs newSj = new ScheduledJobs();
                                    newSj.type = 7;
                                    newSj.name = gpa.command4;
                                    newSj.heure1 = 5;
                                    newSj.heure2 = 240;
                                    newSj.heure3 = 1320;
                                    newSj.recurType = 1;
                                    newSj.faitArgument();
                                    v.myTVTHelper.TVT.tvtEVW.ScheduledJobsdAdd(newSj, v.myTVTHelper.TVT.selectedCompaniesLevel);

                                    // jobID is read from compteur only after ScheduledJobsdAdd, so
                                    // the entry keeps the counter value the job holds once added.
                                    foundElt.jobID = newSj.compteur;

                                    tvtRss.elts.Add(foundElt);
                                    // The list, now including the new entry, is reserialized and
                                    // written over the same file it was read from.
                                    string mm = v.myTVTHelper.TVT.SerializeObject( tvtRss);
                                    AjouteDebug("validateRSSParameters save file="+dd+" content="+mm);
                                    v.myTVTHelper.saveFile("misc\\rssDefinitionFile.xml",0, mm, 1);
                                }
                                else
                                {
                                    AjouteDebug("validateRSSParameters second chance found same name=" + gpa.command4 + " for rss=" + foundElt.url);
                                }
                            }
                           
                            // foundElt is set on every path that reaches this line. A name of
                            // webaccess_news.xml gives
                            // TVTCloud:/Medias/misc/cache/rss/webaccess_news/recordset.xml, and a
                            // name without .xml is used unchanged.
                            gpa.command3 = "TVTCloud:/Medias/misc/cache/rss/" + foundElt.name.Replace(".xml","") + "/recordset.xml";
    
                            // gpa, with any replaced command2 or command4 and the new command3, is
                            // serialized, UTF-8 encoded and base64 encoded, the reverse of how the
                            // request was decoded.
                            byte[] dataBase64b = System.Text.Encoding.UTF8.GetBytes(SerializeObject(gpa));
                            response.base64 = Convert.ToBase64String(dataBase64b);
                            return response;
                        }
                        else
                        {
                            AjouteDebug("validateRSSParameters tvtRss = null!");
                        }
                        // Reached only when the entry list is null.
                        return null;

                    }
                    catch (Exception ex1)
                    {
                        // Exceptions in this branch are logged here and produce null without
                        // reaching the outer catch.
                        if (ex1.Message != null) AjouteDebug("validateRSSParameters error1:" + ex1.Message);
                        return null;
                    }
                }
                else 
                    if (gpa.var1 == 8)
                    {
                    try
                    {
                        // In this branch command2 is a site handle rather than a feed URL.
                        if (gpa.command2 == "")
                        {
                            response.error = "empty Twitter Site!";
                            AjouteDebug("validateRSSParameters empty Twitter Site!");
                            return response;
                        }
                        AjouteDebug("validateRSSParameters P1");
                        //load tvtRss
                        string dd = v.myTVTHelper.loadFile("misc\\rssDefinitionFile.xml", 0, false, 1);
                        QuaviZo.sources.TVTRSS tvtRss = new QuaviZo.sources.TVTRSS();

                        tvtRss = (QuaviZo.sources.TVTRSS)v.myTVTHelper.TVT.DeserializeObjectString(dd, tvtRss);
                        if (tvtRss == null)
                        {
                            tvtRss = new QuaviZo.sources.TVTRSS();
                        }
                        AjouteDebug("validateRSSParameters P2");

                        // A leading @ is stripped, so @example becomes example before both the
                        // lookup and any new entry use it.
                        if (gpa.command2.StartsWith("@"))
                        {
                            gpa.command2 = gpa.command2.Substring(1);
                        }
                        if (tvtRss != null && tvtRss.elts != null)
                        {
                            //first search first by url
                            AjouteDebug("validateRSSParameters P2a"+ gpa.command2);
                            TVTRSSElt foundElt = null;
                            int foundIndex = -1;
                            // Unlike the RSS branch, the URL match ignores case and considers only
                            // entries with typeFlux exactly 4, so RSS entries and handle entries
                            // never match across branches.
                            for (int h = 0; h < tvtRss.elts.Count; h++)
                            {
                                if (String.Compare(tvtRss.elts[h].url, gpa.command2, StringComparison.OrdinalIgnoreCase) == 0 && tvtRss.elts[h].typeFlux == 4)
                                {
                                    foundIndex = h;
                                    foundElt = tvtRss.elts[h];
                                    gpa.command4 = tvtRss.elts[h].name;
                                    AjouteDebug("validateRSSParameters for twitter found for name:" + gpa.command4);
                                    break;
                                }
                            }

                            AjouteDebug("validateRSSParameters P3");
                            if (foundIndex == -1)
                            {
                                    AjouteDebug("validateRSSParameters cannot find twitter site:" + gpa.command2);
                                //oh ther is no twitter site in list
                                foundIndex = -1;
                                // The name fallback also ignores case and is limited to typeFlux
                                // 4; a hit swaps in the stored handle as command2.
                                for (int h = 0; h < tvtRss.elts.Count; h++)
                                {
                                    if (String.Compare(tvtRss.elts[h].name, gpa.command4, StringComparison.OrdinalIgnoreCase) == 0 && tvtRss.elts[h].typeFlux == 4)
                                    {
                                        foundIndex = h;
                                        foundElt = tvtRss.elts[h];
                                        gpa.command2 = tvtRss.elts[h].url;
                                        break;
                                    }
                                }
                                AjouteDebug("validateRSSParameters P4");
                                if (foundIndex == -1)
                                {
                                    // An empty command4 borrows the handle, giving
                                    // webaccess_example for @example; otherwise the prefix is
                                    // added only when missing.
                                    if (gpa.command4 == "")
                                    {
                                        gpa.command4 = "webaccess_" + gpa.command2;
                                    }
                                    else
                                    {
                                        if (!gpa.command4.StartsWith("webaccess_"))
                                        {
                                            gpa.command4 = "webaccess_" + gpa.command4;
                                        }
                                    }

                                    // The same name gate as the RSS branch, applied before
                                    // testTwitter uses the name.
                                    if (!isMediaSourceName(gpa.command4))
                                    {
                                        response.error = "invalid name";
                                        AjouteDebug("validateRSSParameters invalid name:" + gpa.command4);
                                        return response;
                                    }

                                    // The probe gets the name without .xml and two fixed numeric
                                    // arguments. Only when it returns true are a typeFlux 4 entry
                                    // and its scheduled job created; otherwise an error response
                                    // is returned and nothing is saved.
                                    bool r1oo = testTwitter(gpa.command4.Replace(".xml", ""), gpa.command2,90,10);
                                    if (r1oo)
                                    {

                                        AjouteDebug("validateRSSParameters create new twitter entry with " + gpa.command4 + " and " + gpa.command2);

                                        foundElt = new TVTRSSElt();
                                        foundElt.type = 0;

                                        foundElt.name = gpa.command4;
                                        foundElt.url = gpa.command2;
                                        foundElt.typeFlux = 4;


                                        // The job setup matches the RSS branch value for value,
                                        // including type 7 and the fixed hour fields.
                                        ScheduledJobs newSj = new ScheduledJobs();
                                        newSj.type = 7;
                                        newSj.name = gpa.command4;
                                        newSj.heure1 = 5;
                                        newSj.heure2 = 240;
                                        newSj.heure3 = 1320;
                                        newSj.recurType = 1;
                                        newSj.faitArgument();
                                        v.myTVTHelper.TVT.tvtEVW.ScheduledJobsdAdd(newSj, v.myTVTHelper.TVT.selectedCompaniesLevel);
                                        // As in the RSS branch, the counter is read after the job
                                        // has been added.
                                        foundElt.jobID = newSj.compteur;

                                        tvtRss.elts.Add(foundElt);
                                        // The updated list replaces the definition file, so the
                                        // new handle is found by URL on the next request.
                                        string mm = v.myTVTHelper.TVT.SerializeObject(tvtRss);
                                        AjouteDebug("validateRSSParameters for twitter save file=" + dd + " content=" + mm);
                                        v.myTVTHelper.saveFile("misc\\rssDefinitionFile.xml", 0, mm, 1);
                                    }
                                    else
                                    {
                                        response.error = "no tweet found";
                                        AjouteDebug("validateRSSParameters no tweet found");
                                        return response;

                                    }
                                }
                                else
                                {
                                    AjouteDebug("validateRSSParameters second chance for twitter found same name=" + gpa.command4 + " for rss=" + foundElt.url);
                                }
                            }

                            // Same cache path format as the RSS branch, derived from the stored or
                            // newly created name.
                            gpa.command3 = "TVTCloud:/Medias/misc/cache/rss/" + foundElt.name.Replace(".xml", "") + "/recordset.xml";

                            byte[] dataBase64b = System.Text.Encoding.UTF8.GetBytes(SerializeObject(gpa));
                            response.base64 = Convert.ToBase64String(dataBase64b);
                            return response;
                        }
                        else
                        {
                            AjouteDebug("validateRSSParameters tvtRss = null!");
                        }
                        // Reached only when the entry list is null.
                        return null;

                    }
                    catch (Exception ex1)
                    {
                        // Branch failures are logged and turned into a null result here.
                        if (ex1.Message != null) AjouteDebug("validateRSSParameters error1:" + ex1.Message);
                        return null;
                    }
                }
                else if (gpa.var1 == 20)
                {
                    try
                    {
                        // This branch repeats the mode 8 logic step for step, including
                        // testTwitter and typeFlux 4 entries; only the empty-input message
                        // differs.
                        if (gpa.command2 == "")
                        {
                            response.error = "empty for LinkedIn!";
                            AjouteDebug("validateRSSParameters empty for LinkedIn!");
                            return response;
                        }
                        AjouteDebug("validateRSSParameters P1");
                        //load tvtRss
                        string dd = v.myTVTHelper.loadFile("misc\\rssDefinitionFile.xml", 0, false, 1);
                        QuaviZo.sources.TVTRSS tvtRss = new QuaviZo.sources.TVTRSS();

                        tvtRss = (QuaviZo.sources.TVTRSS)v.myTVTHelper.TVT.DeserializeObjectString(dd, tvtRss);
                        if (tvtRss == null)
                        {
                            tvtRss = new QuaviZo.sources.TVTRSS();
                        }
                        AjouteDebug("validateRSSParameters P2");

                        // The leading @ is removed here too, so a handle is stored and compared
                        // the same way as in mode 8.
                        if (gpa.command2.StartsWith("@"))
                        {
                            gpa.command2 = gpa.command2.Substring(1);
                        }
                        if (tvtRss != null && tvtRss.elts != null)
                        {
                            //first search first by url
                            AjouteDebug("validateRSSParameters P2a" + gpa.command2);
                            TVTRSSElt foundElt = null;
                            int foundIndex = -1;
                            for (int h = 0; h < tvtRss.elts.Count; h++)
                            {
                                // Because the filter is typeFlux 4 as in mode 8, a handle stored
                                // from either mode is found here, ignoring case.
                                if (String.Compare(tvtRss.elts[h].url, gpa.command2, StringComparison.OrdinalIgnoreCase) == 0 && tvtRss.elts[h].typeFlux == 4)
                                {
                                    foundIndex = h;
                                    foundElt = tvtRss.elts[h];
                                    gpa.command4 = tvtRss.elts[h].name;
                                    AjouteDebug("validateRSSParameters for twitter found for name:" + gpa.command4);
                                    break;
                                }
                            }

                            AjouteDebug("validateRSSParameters P3");
                            if (foundIndex == -1)
                            {
                                AjouteDebug("validateRSSParameters cannot find twitter site:" + gpa.command2);
                                //oh ther is no twitter site in list
                                foundIndex = -1;
                                for (int h = 0; h < tvtRss.elts.Count; h++)
                                {
                                    // The name fallback likewise shares entries with mode 8 and
                                    // returns the stored handle in command2.
                                    if (String.Compare(tvtRss.elts[h].name, gpa.command4, StringComparison.OrdinalIgnoreCase) == 0 && tvtRss.elts[h].typeFlux == 4)
                                    {
                                        foundIndex = h;
                                        foundElt = tvtRss.elts[h];
                                        gpa.command2 = tvtRss.elts[h].url;
                                        break;
                                    }
                                }
                                AjouteDebug("validateRSSParameters P4");
                                if (foundIndex == -1)
                                {
                                    // An empty command4 becomes webaccess_ plus the handle; a
                                    // given name is prefixed only when it lacks the prefix.
                                    if (gpa.command4 == "")
                                    {
                                        gpa.command4 = "webaccess_" + gpa.command2;
                                    }
                                    else
                                    {
                                        if (!gpa.command4.StartsWith("webaccess_"))
                                        {
                                            gpa.command4 = "webaccess_" + gpa.command4;
                                        }
                                    }

                                    // The derived name must pass isMediaSourceName before any
                                    // probe or save.
                                    if (!isMediaSourceName(gpa.command4))
                                    {
                                        response.error = "invalid name";
                                        AjouteDebug("validateRSSParameters invalid name:" + gpa.command4);
                                        return response;
                                    }

                                    // A false probe result returns no tweet found and leaves both
                                    // the definition file and the job list unchanged.
                                    bool r1oo = testTwitter(gpa.command4.Replace(".xml", ""), gpa.command2, 90, 10);
                                    if (r1oo)
                                    {

                                        AjouteDebug("validateRSSParameters create new twitter entry with " + gpa.command4 + " and " + gpa.command2);

                                        foundElt = new TVTRSSElt();
                                        foundElt.type = 0;

                                        foundElt.name = gpa.command4;
                                        foundElt.url = gpa.command2;
                                        foundElt.typeFlux = 4;


                                        // Same fixed job parameters as the other two branches.
                                        ScheduledJobs newSj = new ScheduledJobs();
                                        newSj.type = 7;
                                        newSj.name = gpa.command4;
                                        newSj.heure1 = 5;
                                        newSj.heure2 = 240;
                                        newSj.heure3 = 1320;
                                        newSj.recurType = 1;
                                        newSj.faitArgument();
                                        v.myTVTHelper.TVT.tvtEVW.ScheduledJobsdAdd(newSj, v.myTVTHelper.TVT.selectedCompaniesLevel);
                                        foundElt.jobID = newSj.compteur;

                                        tvtRss.elts.Add(foundElt);
                                        string mm = v.myTVTHelper.TVT.SerializeObject(tvtRss);
                                        AjouteDebug("validateRSSParameters for twitter save file=" + dd + " content=" + mm);
                                        // The definition file is rewritten with the new entry
                                        // appended.
                                        v.myTVTHelper.saveFile("misc\\rssDefinitionFile.xml", 0, mm, 1);
                                    }
                                    else
                                    {
                                        response.error = "no tweet found";
                                        AjouteDebug("validateRSSParameters no tweet found");
                                        return response;

                                    }
                                }
                                else
                                {
                                    AjouteDebug("validateRSSParameters second chance for twitter found same name=" + gpa.command4 + " for rss=" + foundElt.url);
                                }
                            }

                            // The returned command3 points at the cache recordset named after the
                            // entry, with any .xml suffix removed.
                            gpa.command3 = "TVTCloud:/Medias/misc/cache/rss/" + foundElt.name.Replace(".xml", "") + "/recordset.xml";

                            byte[] dataBase64b = System.Text.Encoding.UTF8.GetBytes(SerializeObject(gpa));
                            response.base64 = Convert.ToBase64String(dataBase64b);
                            return response;
                        }
                        else
                        {
                            AjouteDebug("validateRSSParameters tvtRss = null!");
                        }
                        // Reached only when the entry list is null.
                        return null;

                    }
                    catch (Exception ex1)
                    {
                        // Branch failures are logged and produce a null result.
                        if (ex1.Message != null) AjouteDebug("validateRSSParameters error1:" + ex1.Message);
                        return null;
                    }
                }                
            }
            catch (Exception ex)
            {
                // Failures outside the branch try blocks, such as decoding or parsing, are logged
                // and fall through to the final null.
                AjouteDebug("validateRSSParameters error:" + ex.Message.ToString());
            }
            return null;
        }

        /// <summary>
        /// Probes an RSS source by downloading url once and building its cache. Every failure is
        /// logged or swallowed, and nothing is reported to the caller.
        /// </summary>
        private void test_rss(myViewBag v, string name, string url)
        {
            try
            {
                AjouteDebug("test_rss name=" + name+" url="+url);
                // The name is checked again because this method builds file paths from it
                // directly.
                if (!isMediaSourceName(name))
                {
                    AjouteDebug("test_rss invalid name=" + name);
                    return;
                }
                try
                {
                    // The rss.emi design template is copied from the scanner directory into the
                    // media designs only when it is missing there. Any copy error is ignored, so
                    // genereCache later uses whatever template is already present.
                    string fichierRSS = TVToolsDir + "\\prive\\dotnet\\TVTSchedulerScanner\\rss.emi";
                    string fichierRSSMedia = mediasDir + "\\designs\\rss.emi";
                    if (!File.Exists(fichierRSSMedia))
                    {
                        File.Copy(fichierRSS, fichierRSSMedia, true);
                    }
                }
                catch
                {

                }
                // Every probe downloads into the same misc\recordset.xml, overwriting the previous
                // download; creeTousDirectory is called with that file path before the download
                // writes it.
                string temp1 = mediasDir + "\\misc\\recordset.xml";
                creeTousDirectory(temp1);
                // downloadFile signals success with an empty string; any other return skips cache
                // generation.
                if (downloadFile(v, url, temp1, false) == "")
                {
                    AjouteDebug("test_rss file downloaded");
                    if (File.Exists(temp1))
                    {
                        // The cache recordset path uses the validated name as its folder, matching
                        // the path isMediaSourceName checked.
                        string name1 = mediasDir + "\\misc\\cache\\rss\\" + name + "\\recordset.xml";
                        AjouteDebug("gereFiles RSS temp1=" + name1);
                        // genereCache receives the rss.emi template, a design path named after the
                        // source, and the downloaded file in its url slot. newMode is false, so
                        // command type 45 is used.
                        genereCache(v, mediasDir + "\\Designs\\rss.emi", mediasDir +@"\Designs\" + name + ".emi", temp1,false);
                        AjouteDebug("gereFiles après genereCache");
                        // Runs after the external command has exited or been killed, and does
                        // nothing if no file exists at name1.
                        transformeRSS(name1);

                    }
                }
            }
            catch(Exception e1)
            {
                AjouteDebug("test_rss error:" + e1.Message.ToString());
            }
        }

        /// <summary>
        /// Accepts a name only if, both as given and with .xml removed, its cache recordset path
        /// lies inside misc\cache\rss and its .emi path lies inside Designs according to
        /// isInsideFolder. A null name throws inside the try and returns false.
        /// </summary>
        private bool isMediaSourceName(string name)
        {
            try
            {
                string rssCacheDir = mediasDir + "\\misc\\cache\\rss";
                string designsDir = mediasDir + "\\Designs";
                // For webaccess_news.xml the checks run on webaccess_news.xml and then on
                // webaccess_news; for a name without .xml, the same name is checked twice.
                foreach (string n in new string[] { name, name.Replace(".xml", "") })
                {
                    if (!isInsideFolder(rssCacheDir, rssCacheDir + "\\" + n + "\\recordset.xml")) return false;
                    if (!isInsideFolder(designsDir, designsDir + "\\" + n + ".emi")) return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Rewrites a cached feed file in place, turning double-escaped apostrophe entities into a
        /// plain apostrophe and deleting double-escaped quote entities. A missing or empty file is
        /// left as is.
        /// </summary>
        private void transformeRSS(string name)
        {
            try
            {
                if (!File.Exists(name)) return;
                // The reader is closed before File.CreateText reopens the same path, which
                // truncates the file before the new text is written.
                StreamReader sr = new StreamReader(name, System.Text.Encoding.UTF8);
                string w = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();
                if (w != "")
                {
                    w = w.Replace("&amp;#039;", "'");
                    w = w.Replace("&amp;#034;","");
                    // File.CreateText writes UTF-8 without a byte order mark, so a BOM in the
                    // original file is not kept.
                    StreamWriter y1 = File.CreateText(name);
                    y1.Write(w);
                    y1.Flush();
                    y1.Close();
                }
            }
            catch (Exception e0)
            {
                // Read and write errors are only logged, and a file that failed mid-write is left
                // as it stands.
                AjouteDebug("transformeRSS for " + name + " error:" + e0.Message);
            }

        }


        /// <summary>
        /// cree cache
        /// </summary>
        private void genereCache(myViewBag v, string designName, string name,string url,  bool newMode)
        {
            try
            {
                // The work is handed to TVTSchedulerCommand.exe through a parameter file.
                // typeCommande is 46 in newMode and 45 otherwise; command carries the design
                // template, nomGrille the target design and nomDiffuseur the source file.
                EcranCommandParams p = new EcranCommandParams();
                if (newMode)
                    p.typeCommande = 46;
                else
                    p.typeCommande = 45;
                p.hwnd = 0;
                p.command = designName;
                p.nomGrille = name;
                p.nomDiffuseur = url;
                // scheduleLevel is slot 10 of bufSX with its last path segment removed, so a/b/c
                // becomes a/b. A value without a slash is kept whole, and an empty one stays
                // empty.
                p.scheduleLevel = v.myTVTHelper.TVT.tvt.tvto.bufSX[10];
                if (p.scheduleLevel != "")
                {
                    int z = p.scheduleLevel.LastIndexOf('/');
                    if (z != -1)
                    {
                        p.scheduleLevel = p.scheduleLevel.Substring(0, z);
                    }
                }

                // The parameters are written to a fixed file under prive\temp, and that path is
                // the process's only argument.
                string fichermdp = TVToolsDir + "\\prive\\temp\\ecranCommand1.xml";
                p.write(fichermdp);
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = "TVTSchedulerCommand.exe";
                psi.Arguments = fichermdp;
                string wdir = TVToolsDir + "\\prive";
                // The executable is named without a path and runs with TVToolsDir\prive as its
                // working directory.
                psi.WorkingDirectory = wdir;
                Process procLaunched = null;
                procLaunched= Process.Start(psi);
                if (procLaunched != null)
                {
                    // Polls every 100 ms for up to 3000 rounds, about five minutes of sleeping.
                    // total reaching totalMax means the process was still running at the last
                    // check.
                    int total = 0;
                    int totalMax = 3000;

                    while (total < totalMax)
                    {
                        if (procLaunched.HasExited)
                        {
                            break;
                        }
                        Thread.Sleep(100);
                        total++;
                    }
                    if (!(total < totalMax))
                        AjouteDebug("TVTSchedulerCommand.exe: too many delays!");
                } 
                // A process still running after the wait is killed, and in every case the Process
                // object is closed and disposed so its handle is released.
                if (procLaunched != null)
                {
                    if (!(procLaunched.HasExited))
                    {
                        AjouteDebug("must kill TVTSchedulerCommand.exe!");
                        procLaunched.Kill();
                    }
                    else
                    {

                    }
                    procLaunched.Close();
                    procLaunched.Dispose();
                    procLaunched = null;
                }
            }
            catch (Exception e5)
            {
                // Start or kill failures are only logged, so callers continue as if the cache had
                // been generated.
                if (e5.Message != null) AjouteDebug("genereCache error:" + e5.Message);
            }
        }
    }
}
