/*
 * Command-line tool that takes the path of a request XML, loads it as TVTAwesomiumParams, and logs
 * it with command3 masked. When com is 1, it reads a horoscope file named by command1, asks the
 * chat model for a short French summary of each sign, and saves the twelve results as XML to the
 * path in command2. The outcome is reported as text in command10, and the whole request object is
 * then written back beside the input as the answer file. All logging appends to one file three
 * directories above the working directory, and verifieDebug trims that file at start-up. An
 * exception in Main is only logged, and no answer file is written.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.ClientModel;
using OpenAI.Chat;

using QuaviZo.sources;
using System.Web;

namespace ZenbeTra
{
    class Program
    {
        

        /// <summary>
        /// args[0] is a request XML; the answer goes beside it with "_answer.xml" in place of
        /// ".xml".
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                // With no argument the program does nothing: it does not trim or write the log and
                // writes no answer file.
                if (args!=null && args.Length >=1)
                {
                    // Runs before the first AjouteDebug so that an oversized log is deleted before
                    // this run starts appending to it.
                    verifieDebug();
                    AjouteDebug("param=" + args[0]);
                    string nfileIn = args[0];
                    // A missing request file ends the run with only a log line and no answer file.
                    if (!File.Exists(nfileIn))
                    {
                        AjouteDebug("cannot find " + nfileIn);
                        return;
                    }
                    //**********************************************************
                    QuaviZo.sources.TVTAwesomiumParams tvtparams = new QuaviZo.sources.TVTAwesomiumParams();
                    // The loaded object replaces the empty one, and a null result goes to the else
                    // branch below, which still writes an answer.
                    tvtparams = tvtparams.load(nfileIn);
                    if (tvtparams != null)
                    {
                        // command3 holds the API key; it is masked only while the request is
                        // logged, then put back.
                        string apiKey = tvtparams.command3;
                        tvtparams.command3 = "***";
                        AjouteDebug("startZenbeTra res=" + SerializeObject(tvtparams));
                        tvtparams.command3 = apiKey;
                        AjouteDebug("res.com=" + tvtparams.com.ToString());
                        if (tvtparams.com == 1) 
                        {
                            AjouteDebug("traiteHoroscopeChat avant");
                            // The method catches its own exceptions and sets command10, so the
                            // answer file below is still written when the API call fails.
                            tvtparams = traiteHoroscopeChatGPT(tvtparams);
                            AjouteDebug("traiteHoroscopeChat après");
                        }
                        else
                        {
                            // command10 carries the status text back to the caller in the answer
                            // file.
                            tvtparams.command10 = "Error : unknown command";
                        }
                    }
                    else
                    {
                        AjouteDebug("startZenbeTra res=null!");
                        // Nothing was loaded, so a fresh object is used only to carry the error
                        // text back.
                        tvtparams = new QuaviZo.sources.TVTAwesomiumParams();
                        tvtparams.command10 = "Error : res=null!";
                    }
                    // Replace is case-sensitive and acts on every occurrence: "in.xml" gives
                    // "in_answer.xml", but "IN.XML" is left unchanged, so the answer would be
                    // written over the request itself.
                    string nfileOut = nfileIn.Replace(".xml", "_answer.xml");
                    tvtparams.write(nfileOut);
                }
            } 
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    AjouteDebugError("Main catch error: " + ex.Message);
                }
            }
        } // main


        /// <summary>
        /// Reads the input path from command1, the output path from command2 and the API key from
        /// command3, and returns the same object with command10 set to "OK" or an "Error…" text.
        /// </summary>
        public static QuaviZo.sources.TVTAwesomiumParams traiteHoroscopeChatGPT(QuaviZo.sources.TVTAwesomiumParams tvtParams)
        {
            AjouteDebug("traiteHoroscopeChat début");
            try
            {
                int count = 0;
                string nfileHoro = tvtParams.command1;
                string nfileOut = tvtParams.command2;
                string apiKey = tvtParams.command3;
                Horoscope2 horo = new Horoscope2();
                horo = horo.load(nfileHoro);
                if (horo != null)
                {
                    // Count() here is the LINQ extension method, so the list of signs is counted
                    // in full.
                    count = horo.signs.Count();
                    // The output is written only when there are exactly twelve signs; any other
                    // count leaves the file untouched.
                    if (count == 12)
                    {
                        XmlDocument doc = new XmlDocument();
                        XmlNode root = doc.CreateElement("Horoscope");
                        XmlNode node;
                        XmlNode sign = doc.CreateElement("Sign");
                        for (int i = 0; i < count; i++)
                        {
                            // The French prompt asks for a summary of the two paragraphs that
                            // follow, at most three lines long and addressed to the reader as
                            // "vous". The sign's text and then the trimmed text1 are appended
                            // after it.
                            string question = "faire une synthèse de moins de 3 lignes, des deux paragraphes ci-dessous, sans faire référence à la notion de paragraphe, en utilisant le 'vous' comme pour s'adresser à un interlocuteur.\r\n";
                            string text1 = horo.signs[i].text1;
                            // Drops everything from ".Citation:" on so the quote is not
                            // summarised.
                            int posCitation = text1.IndexOf(".Citation:");
                            // If the marker is absent, text1 is used whole; if text1 is null,
                            // IndexOf throws and the catch below reports the error in command10.
                            if (posCitation != -1)
                            {
                                text1 = text1.Substring(0, posCitation);
                            }
                            question = question + horo.signs[i].text + "\r\n" + text1;
                            // One request per sign; an API failure aborts the loop and no file is
                            // saved.
                            ChatClient client = new ChatClient("gpt-4o", new ApiKeyCredential(apiKey), new OpenAI.OpenAIClientOptions { Endpoint = new Uri(Environment.GetEnvironmentVariable("OPENAI_BASE_URL") ?? "https://api.openai.com/v1") });
                            ChatMessage[] messages = new ChatMessage[1];
                            messages[0] = new UserChatMessage(question);
                            ChatCompletion completion = client.CompleteChat(messages);
                            // Only the first content part of the reply is used; a reply with no
                            // content throws here and lands in the catch below.
                            string answer = completion.Content[0].Text;
                            AjouteDebug("groTransformeHoroscopeAvecChatGPT answer=" + answer);
                            sign = doc.CreateElement("Sign");
                            node = doc.CreateElement("name");
                            node.InnerText = horo.signs[i].name;
                            sign.AppendChild(node);
                            node = doc.CreateElement("text");
                            node.InnerText = answer;
                            sign.AppendChild(node);
                            root.AppendChild(sign);
                        }
                        // The last sign, already a child, is appended again; since the node is
                        // already there this only moves it to the end, so no duplicate appears.
                        root.AppendChild(sign);
                        // The root is attached to the document only after all twelve answers
                        // exist, so a failure part-way saves nothing.
                        doc.AppendChild(root);
                        // Saving replaces any existing file at the command2 path.
                        doc.Save(nfileOut);
                        AjouteDebug("gtraiteHoroscopeChat fin save " + nfileOut);
                        tvtParams.command10 = "OK";
                    }
                    else
                    {
                        tvtParams.command10 = "Error: count != 12! count = " + count.ToString();
                        AjouteDebug("traiteHoroscopeChat count!=12! count=" + count.ToString());
                    }
                }
                else
                {
                    AjouteDebug("traiteHoroscopeChat horo=null!");
                    tvtParams.command10 = "Error: horo=null!";
                }
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    AjouteDebugError("traiteHoroscopeChat catch error: " + ex.Message);
                    // The exception message goes back to the caller through the answer file as
                    // well as into the log.
                    tvtParams.command10 = "Error: catch error: " + ex.Message;
                }
            }
            AjouteDebug("traiteHoroscopeChat fin");
            return tvtParams;
        }

        public static string UTF8ByteArrayToString(Byte[] characters)
        {
            var encoding = new UTF8Encoding();
            // Decodes the whole array as UTF-8; a null array throws.
            return encoding.GetString(characters, 0, characters.Length);
        }
        public static string SerializeObject(object pObject)
        {
            string XmlizedString = "";
            try
            {
                MemoryStream ms = new MemoryStream();
                // Returns "" on failure; the result is only for the log.
                XmlSerializer xs = new XmlSerializer(pObject.GetType());
                XmlTextWriter xmlTextWriter = new XmlTextWriter(ms, Encoding.UTF8);
                xmlTextWriter.Formatting = Formatting.Indented;
                xs.Serialize(xmlTextWriter, pObject);
                // BaseStream is the MemoryStream passed to the writer above, so the cast always
                // holds.
                if (xmlTextWriter.BaseStream != null)
                    XmlizedString = UTF8ByteArrayToString(((MemoryStream)xmlTextWriter.BaseStream).ToArray());
            }
            catch (Exception ex)
            {
                AjouteDebug("SerializeObjec catch error2:" + ex.Message.ToString());
            }

            return XmlizedString;
        }

        static void verifieDebug()
        {
            // This must be the same relative path as the one AjouteDebug writes to, or the size
            // check would look at a different file.
            string nlog = "..\\..\\..\\logNET8.txt";
            if (File.Exists(nlog))
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(nlog);
                // The log is deleted once it passes 10 MB (10485760 bytes), checked only at
                // start-up.
                if (fi.Length > 10485760)
                {
                    // After the delete, the next AjouteDebug call starts a new log through
                    // File.CreateText.
                    File.Delete(nlog);
                }
            }

        }

        static void AjouteDebugError(string mes)
        {
            // Errors go to the same log as other messages, with no extra marker beyond their own
            // text.
            AjouteDebug(mes);
        }

        static void AjouteDebug(string mes)
        {
            try
            {
                StreamWriter sw;
                // Path is relative to the working directory, three levels up; write errors are
                // ignored so logging never stops the run.
                string lnom = "..\\..\\..\\logNET8.txt";
                if (File.Exists(lnom))
                {
                    sw = File.AppendText(lnom);
                }
                else
                {
                    sw = File.CreateText(lnom);
                }
                // The timestamp uses the current culture's default format, which has whole seconds
                // only.
                sw.WriteLine(DateTime.Now.ToString() + ":" + mes);
                sw.Flush();
                sw.Close();
                sw.Dispose();
            }
            catch
            {
            }
        }
    } // class program
} // namespace
