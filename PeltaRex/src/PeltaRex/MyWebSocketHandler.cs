/*
 * Serves one WebSocket connection per instance for display clients that log in to named groups,
 * synchronise under a master, relay commands and upload files. Text frames go to onMessage. Frames
 * prefixed "FromNV:" are handed to onMessageNV as XML commandWS routing envelopes; all other text
 * frames are read as JSON Commande objects and dispatched on their cmd code. Most replies are
 * hand-built JSON strings sent back on the calling socket. Group state, master choice and lookups
 * of other connections by ID or room live in the shared ThreadWorker object, whose _syncLock
 * guards login handling. Binary frames carry a file that is stored under the MediasDir setting,
 * and booking requests build an XML answer wrapped in a commandWS envelope.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Security.Policy;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using System.Net.WebSockets;
using Microsoft.Web.WebSockets;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Configuration;
using QuaviZo.sources;
using QuaviZo.booking;

namespace PeltaRex
{
    /// <summary>
    /// Each open socket gets its own handler instance. ThreadWorker looks clients up by that
    /// instance, so OnClose and OnError find the client's diffuseur through this, and other
    /// handlers write to a client through diffuseur.wsh.
    /// </summary>
    public class MyWebSocketHandler : WebSocketHandler
    {

        /// <summary>
        /// Counts open sockets across all handlers and is only read in log lines. OnOpen adds one
        /// for every connection, with or without a valid ID, and OnClose removes one.
        /// </summary>
        public static int sessionNumber = 0;
        /// <summary>
        /// ID parsed from the ID query parameter in OnOpen. It stays 0 when the parameter is
        /// missing, "0" or not a number, and is then only used in the OnClose log line.
        /// </summary>
        public int numID;

        /// <summary>
        /// Values of the JSON "cmd" field. Codes with a case in onMessage are requests; replies are
        /// written with literal numbers such as 5, 101, 103, 106, 109, 112, 121, 122 and 255. Codes
        /// that have no case there, such as CMD_PING or CMD_LOGINB, are ignored when a client sends
        /// them.
        /// </summary>
        public const int CMD_LOGIN = 0;
        public const int CMD_PING = 1;
        public const int CMD_PONG = 2;
        public const int CMD_SYNCNOW = 3;
        public const int CMD_SYNCREADY = 4;
        public const int CMD_SYNCANSWER = 5;
        public const int CMD_NEWTIMEOUT = 6;
        public const int CMD_GROUPCHANGE = 8;
        public const int CMD_FORCESYNC = 12;
        public const int CMD_ASKConnexionNumber = 100;
        public const int CMD_RCVConnexionNumber = 101;
        public const int CMD_ASKMaitreEsclave = 102;
        public const int CMD_RCVMaitreEsclave = 103;
        public const int CMD_SendCommande = 104;
        public const int CMD_RCVCommande = 105;
        public const int CMD_RCVMaitreEsclave1 = 106;
        public const int CMD_ASKMaitreEsclave1 = 107;
        public const int CMD_ASKInfo = 108;
        public const int CMD_RCVInfo = 109;
        public const int CMD_Reset = 110;
        public const int CMD_Change = 111;
        public const int CMD_RCVMaitreEsclave2 = 112;
        public const int CMD_ASKPosBandeau = 120;
        public const int CMD_RCVPosBandeau = 121;
        public const int CMD_ASKMaitrePosBandeau = 122;
        public const int CMD_SendCommande1 = 130;
        public const int CMD_AskCount = 132;
        public const int CMD_AskRemove = 134;
        public const int CMD_COMRBK = 200;
        public const int CMD_COMRBKC = 201;
        public const int CMD_LOGINB = 202;
        public const int CMD_ERROR = 255;

        private static WebSocketCollection clients = new WebSocketCollection();
        /// <summary>
        /// Read from ThreadWorker.Instance when each handler is created, so every handler works on
        /// the same client list, group state and debug log.
        /// </summary>
        private ThreadWorker threadworker = ThreadWorker.Instance;
        /// <summary>
        /// Target folder for uploaded files. It stays empty until this connection's first upload,
        /// when OnMessage(byte[]) fills it from the MediasDir app setting. traiteBookingMessage
        /// reads that setting into a local of the same name instead.
        /// </summary>
        public string MediasDir = "";

        /// <summary>
        /// JSON shape of a client request, read by DataContractJsonSerializer in onMessage. A value
        /// of -1 for ints or null for strings means the member was absent, which has() relies on.
        /// options reuses the same type, so a login can carry nested settings such as timeout.
        /// </summary>
        [DataContract]
        internal class Commande
        {
            [DataMember]
            internal int cmd = -1;
            [DataMember]
            internal int id = -1;
            [DataMember]
            internal int timeout = -1;
            [DataMember]
            internal string groupName;
            [DataMember]
            internal int groupDevices = -1;
            [DataMember]
            internal int ms = -1;
            [DataMember]
            internal String msg;
            [DataMember]
            internal int failed = -1;
            [DataMember]
            internal int size = -1;
            [DataMember]
            internal int offset = -1;
            [DataMember]
            internal String filePath;
            [DataMember]
            internal String fileID;
            [DataMember]
            internal Commande options;

            // The serializer does not run the field initializers: without this a missing member
            // would read 0, and "cmd":0 (login) would count as no command at all.
            [OnDeserializing]
            private void initDefaults(StreamingContext c)
            {
                cmd = id = timeout = groupDevices = ms = failed = size = offset = -1;
            }

            /// <summary>
            /// Reports whether a member was supplied by comparing it with its absent marker. An
            /// explicit -1 from the client therefore reads as missing, and any name without a
            /// branch here returns false.
            /// </summary>
            internal bool has(String propertie)
            {
                if (propertie.Equals("cmd"))
                {
                    if (this.cmd != -1) return true;
                }
                else if (propertie.Equals("id"))
                {
                    if (this.id != -1) return true;
                }
                else if (propertie.Equals("timeout"))
                {
                    if (this.timeout != -1) return true;
                }
                else if (propertie.Equals("groupName"))
                {
                    if (this.groupName != null) return true;
                }
                else if (propertie.Equals("groupDevices"))
                {
                    if (this.groupDevices != -1) return true;
                }
                else if (propertie.Equals("ms"))
                {
                    if (this.ms != -1) return true;
                }
                else if (propertie.Equals("failed"))
                {
                    if (this.failed != -1) return true;
                }
                else if (propertie.Equals("size"))
                {
                    if (this.size != -1) return true;
                }
                else if (propertie.Equals("offset"))
                {
                    if (this.offset != -1) return true;
                }
                else if (propertie.Equals("filePath"))
                {
                    if (this.filePath != null) return true;
                }
                else if (propertie.Equals("fileID"))
                {
                    if (this.fileID != null) return true;
                }
                else if (propertie.Equals("options"))
                {
                    if (this.options != null) return true;
                }
                return false;
            }

          
        }
        //Websocket return
        /// <summary>
        /// Called when web socket is open.
        /// </summary>
        public override void OnOpen()
        {
            // The client identifies itself with the ID query parameter; for example, ?ID=42
            // registers this handler in ThreadWorker under 42. Without a usable ID the socket
            // stays open, but it is not added to ThreadWorker here.
            try
            {

                AjouteDebug(0, "OnOpen");
                // Incremented before the ID is checked, so anonymous or rejected sockets are
                // counted too and OnClose's decrement stays balanced.
                sessionNumber++;

                String id = WebSocketContext.QueryString["ID"];
                if (id != null && id != "" && id != "0")
                {
                    // A non-numeric ID makes int.Parse throw. The empty catch swallows that, or
                    // any exception from AddClient, without a log line, leaving numID at 0.
                    try
                    {
                        numID = int.Parse(id);
                        threadworker.AddClient(this, numID);
                        AjouteDebug(0, "OnOpen from " + numID);
                    }
                    catch {  }
                }
                else
                {
                    AjouteDebug(1, "NO Name has connected!");
               }   
            }
            catch (Exception e)
            {
                AjouteDebug(1, "OnOpen exception: " + e.Message);
            }

          }

        /// <summary>
        /// Binary upload frame: bytes 0-2 are the marker, byte 3 is the command and byte 4 is the
        /// file-name length (0-255). The name starts at offset 10 and the file content at offset
        /// 255. Only command 1 is acted on, and frames of 10 bytes or fewer are ignored without a
        /// log line.
        /// </summary>
        public override void OnMessage(byte[] fileBytes)
        {
            try
            {             
                if (fileBytes != null && fileBytes.Length > 10)
                {
                    if (fileBytes[0] == 'T' && fileBytes[1] == 'V' && fileBytes[2] == 'T')//TVT
                    {
                        int command = fileBytes[3];
                        int lenString = fileBytes[4];
                       
                        AjouteDebug(0, "OnMessage bytes com=" + command+ " len="+lenString);

                        if (command == 1)
                        {
                            //file Name + file data
                            byte[] fn=new byte[lenString];
                            // If byte 4 claims a name longer than the frame holds, the copy runs
                            // past the array. The exception lands in the outer catch and nothing
                            // is written.
                            for (int i = 0; i < lenString; i++)
                            {
                                fn[i] = fileBytes[i + 10];
                            }

                            string filename = System.Text.Encoding.ASCII.GetString(fn);
 
                            // Read once from the app setting and kept in the field for later
                            // uploads on this connection.
                            if (MediasDir == "") MediasDir = ConfigurationManager.AppSettings["MediasDir"];
                            filename = MediasDir + "\\" + filename;
                            AjouteDebug(0, "OnMessage bytes filename=" + filename + " mediasDir="+ MediasDir);
                            // The name is joined with a backslash, so a name such as ..\x.png
                            // would point outside MediasDir. IsInsideFolder resolves the full path
                            // first, and the frame is dropped before anything touches the disk.
                            if (!IsInsideFolder(MediasDir, filename))
                            {
                                AjouteDebug(1, "OnMessage bytes filename outside mediasDir: " + filename);
                                return;
                            }
                            // For a.png the temp and backup names are a_temp.png and a_old.png;
                            // names without .png get _temp and _old appended, e.g. a.mp4_temp.
                            // Replace changes every ".png" in the whole path, not only the
                            // extension.
                            String tempFileName = filename.Contains(".png") ? filename.Replace(".png", "_temp.png") : filename + "_temp";
                            String oldFileName = filename.Contains(".png") ? filename.Replace(".png", "_old.png") : filename + "_old";

                            // Content goes to the temp name first and is swapped in only
                            // afterwards. A frame shorter than 255 bytes gives Write a negative
                            // count, which throws; the outer catch logs it before any rename
                            // happens.
                            using (var stream = System.IO.File.OpenWrite(tempFileName))
                            {
                                stream.Write(fileBytes, 255, fileBytes.Length - 255);
                            }

                            // Swap order: drop the previous backup, move the current file to the
                            // backup name, then move the temp file into place. File.Move throws
                            // when the target exists, so the backup must go first and the current
                            // file must be moved away before the temp file can take its name. On a
                            // first upload there is no current file: the move to the backup name
                            // fails and is logged, and the last move still runs.
                            try
                            {
                                File.Delete(oldFileName);
                            } catch(Exception e)
                            {
                                AjouteDebug(0, "cannot succeed to delete" + oldFileName + " error=" + e.Message);
                            }

                            try
                            {
                                File.Move(filename, oldFileName);
                            }
                            catch(Exception e)
                            {
                                AjouteDebug(0, "cannot succeed to Move" + filename + " error=" + e.Message);
                            }
                            try
                            {
                                File.Move(tempFileName, filename);
                            }
                            catch (Exception e)
                            {
                                AjouteDebug(0, "cannot succeed to Move (1)" + tempFileName + " error=" + e.Message);
                            }
                        }
                    }
                    else  AjouteDebug(0,"OnMessage bytes unknown command "+ (char)fileBytes[0] + ((char)fileBytes[1])+ ((char)fileBytes[2]));
                }
            }
            catch (Exception ex)
            {
                AjouteDebug(1, "Connection Exception error:" + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Text frames go through onMessage, which takes the handler as an explicit argument.
        /// </summary>
        public override void OnMessage(String message)
        {
          onMessage(this, message);
        }

        /// <summary>
        /// Called when web socket connection is closed
        /// </summary>
        public override void OnClose()
        {
            // Decremented for every close, including sockets that never registered an ID.
            sessionNumber--;

            // Only a handler known to ThreadWorker is removed from it. An unknown one is just
            // logged with the numID it carried.
            diffuseur diff = threadworker.getDiffuseur(this);
            if (diff != null)
            {
                AjouteDebug(0,"Client #" + diff.ID+ " has quit. sessions="+ sessionNumber);
                threadworker.RemoveClient(this);
            }
            else
            {
                AjouteDebug(1, "unknown Client has quit. But ID=" + numID+". sessions=" + sessionNumber);
            }
        }

        /// <summary>
        /// Called when web socket connection state is error
        /// </summary>
        public override void OnError()
        {
            // Only logs the error; the client is removed from ThreadWorker in OnClose.
            diffuseur diff = threadworker.getDiffuseur(this);
            if (diff != null)
            {
                AjouteDebug(0,"Client #" + diff.ID+ " ERROR.");
            }
            else
            {
                AjouteDebug(1, "unknown Client ERROR.");
            }
        }

        /// <summary>
        /// Callers in this class pass 0 or 1 as type; ThreadWorker decides what each value means.
        /// </summary>
        public void AjouteDebug(int type,string mes)
        {
          threadworker.AjouteDebug(type, mes);
        }

        /// <summary>
        /// Handles a validated login. While holding ThreadWorker._syncLock, verifieSiDiffDejaLa
        /// works out the client's status in the group; a result of 1 is logged as master. That
        /// number goes back to the client as a cmd 5 reply, e.g. {"cmd":5,"msg":"1"}. Other code
        /// that takes the same lock cannot run between the status check and the reply.
        /// </summary>
        private void Connection(MyWebSocketHandler conn, int ID, String group, int groupSynchro, int timeout,bool recon)
        {
            AjouteDebug(0, "Connection ID=" + afficheID(ID)+ " group=" + group+ " timeout="+ timeout);

          try
           {
              lock (ThreadWorker._syncLock)
              {
                int numMasterSynchro = threadworker.verifieSiDiffDejaLa(ID, conn, group, timeout);
                if (numMasterSynchro == 1) AjouteDebug(0,"Master Client #" + ID + " OPENED for group " + group);
                else AjouteDebug(0,"Client #" + ID + " OPENED for group " + group);
                conn.Send("{\"cmd\":5,\"msg\":\"" + numMasterSynchro + "\"}");
              }

            }
            catch (Exception ex)
            {
                AjouteDebug(1, "Connection Exception error:" + ex.Message.ToString());
            }
           
        }

        /// <summary>
        /// Replies cmd 101 with the count ThreadWorker reports for the group, sent as a string in
        /// msg, e.g. {"cmd":101,"msg":"3"}.
        /// </summary>
        private void connectionNumber(MyWebSocketHandler conn, int ID,  String group)
        {
            AjouteDebug(0,"connectionNumber ID=" + afficheID(ID)+ " group=" + group);
            try
            {
                int num = threadworker.getNbreDiffuseursConnectesPourGroup(group);
                conn.Send("{\"cmd\":101,\"msg\":\"" + num + "\"}");
            }
            catch (Exception ex)
            {
                AjouteDebug(1, "connectionNumber error:" + ex.Message.ToString());
            }

        }

        /// <summary>
        /// Two-hop request. The group's master receives {"cmd":122,"id":ID} naming the requester.
        /// Its cmd 121 answer, carrying that id, comes back through onMessage to
        /// sendPositionBandeau, which relays it to the requester. With no master, the requester
        /// gets "0" at once.
        /// </summary>
        private void askPositionBandeau(MyWebSocketHandler conn,int ID, String group)
        {
            AjouteDebug(0,"askPositionBandeau ID=" + afficheID(ID)+ " group=" + group);
            try
            {
                diffuseur diffMaitre=threadworker.getMaitre(group);
                if (diffMaitre != null)
                {
                    AjouteDebug(0,"askPositionBandeau send command to diff " + diffMaitre.ID);
                    diffMaitre.wsh.Send("{\"cmd\":122,\"id\":" +ID + "}");
                }
                else
                {
                    AjouteDebug(0,"askPositionBandeau cannot find master diff");
                    conn.Send("{\"cmd\":121,\"msg\":\"0\"}");
                }
            }
            catch (Exception ex)
            {
                AjouteDebug(1, "connectionNumber error:" + ex.Message.ToString());
            }

        }

        /// <summary>
        /// Relays the master's position to the client with this ID. If that client is gone, the
        /// answer is dropped with a log line and the master gets no reply.
        /// </summary>
        private void sendPositionBandeau(MyWebSocketHandler conn, int ID, String pos)
        {
            AjouteDebug(0,"sendPositionBandeau to ID=" + afficheID(ID)+ " pos=" + pos);
            try
            {
                diffuseur diff=threadworker.getDiffuseurFromID(ID);
                if (diff != null)
                {
                    diff.wsh.Send("{\"cmd\":121,\"msg\":\"" + pos + "\"}");
                }
                else
                {
                    AjouteDebug(0,"sendPositionBandeau cannot find diff ID="+ID);
                }
            }
            catch (Exception ex)
            {
                AjouteDebug(1, "connectionNumber error:" + ex.Message.ToString());
            }

        }

        /// <summary>
        /// Replies cmd 109 with the info text ThreadWorker builds for the group.
        /// </summary>
        private void connectionInfos(MyWebSocketHandler conn, int ID,  String group)
        {
            AjouteDebug(0,"connectionInfos ID=" + afficheID(ID)+" group="+group);
            try
            {
                String infos = threadworker.getInfosDiffuseursConnectesPourGroup(group);
                conn.Send("{\"cmd\":109,\"msg\":\"" + infos + "\"}");
            }
            catch (Exception ex)
            {
                AjouteDebug(1, "connectionNumber error:" + ex.Message.ToString());
            }
        }
        /// <summary>
        /// Hands the group and requester ID to
        /// ThreadWorker.changeSynchroDiffuseursConnectesPourGroup and sends its returned text back
        /// as cmd 109, the same reply code used by connectionInfos and resetGroup.
        /// </summary>
        private void changeSynchroDiffuseursConnectesPourGroup(MyWebSocketHandler conn, int ID, String group)
        {
            AjouteDebug(0,"changeSynchroDiffuseursConnectesPourGroup ID=" + afficheID(ID)+" group="+group);
            try
            {
                String infos = threadworker.changeSynchroDiffuseursConnectesPourGroup(group, ID);
                conn.Send("{\"cmd\":109,\"msg\":\"" + infos + "\"}");
            } catch (Exception ex)
            {
                AjouteDebug(1, "connectionNumber error:" + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Resets the group in ThreadWorker and confirms with a fixed cmd 109 text. If resetGroup
        /// throws, the client gets no reply.
        /// </summary>
        private void resetGroup(MyWebSocketHandler conn, int ID, String group)
        {
            AjouteDebug(0,"resetGroup ID=" + afficheID(ID)+" group="+group);
            try
            {
                threadworker.resetGroup(group);
                conn.Send("{\"cmd\":109,\"msg\":\"reset done\"}");
            } catch (Exception ex)
            {
                AjouteDebug(1, "connectionNumber error:" + ex.Message.ToString());
            }
        }


        /// <summary>
        /// The three askMaitreEsclave variants differ only in the mode passed to getMaitreEsclave
        /// (0, 1, 2) and the reply code (103, 106, 112). In each, the status integer goes back as a
        /// string in msg.
        /// </summary>
        private void askMaitreEsclave(MyWebSocketHandler conn, int ID,  String group)//demande d'etat du maitre ou de l'esclave
        {
            AjouteDebug(0, "askMaitreEsclave ID="+ID+" group=" + group); 
            try
            {
                int statut = threadworker.getMaitreEsclave(conn, ID, group, 0);
                conn.Send("{\"cmd\":103,\"msg\":\"" + statut + "\"}");
            }
            catch (Exception ex)
            {
                AjouteDebug(1, "askMaitreEsclave error:" + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Splits a combined ID for log lines: the low 15 bits are the client number and id / 32768
        /// is the source number. For 65541 this gives 5 and 2, printed as "5:2".
        /// </summary>
        public string afficheID(Int32 id)
        {
            Int32 sourceID = id / 32768;
            id &= 32767;
            return id + ":" + sourceID;
        }

        /// <summary>
        /// Unlike the other two variants, this one writes no trace line before asking.
        /// </summary>
        private void askMaitreEsclave1(MyWebSocketHandler conn, int ID, String group)
        {
                try
                {
                    int statut = threadworker.getMaitreEsclave(conn, ID, group, 1);
                conn.Send("{\"cmd\":106,\"msg\":\"" + statut + "\"}");
                }
                catch (Exception ex)
                {
                    AjouteDebug(1, "demande état esclav error:" + ex.Message.ToString());
                }
        }

        /// <summary>
        /// Also runs after every CMD_SendCommande, so the sender learns its status right after the
        /// broadcast.
        /// </summary>
        private void askMaitreEsclave2(MyWebSocketHandler conn, int ID, String group)
        {
            AjouteDebug(0,"demande état maître ID=" + afficheID(ID)+" group=" + group);
            try
            {
                int statut = threadworker.getMaitreEsclave(conn, ID, group, 2);
                conn.Send("{\"cmd\":112,\"msg\":\"" + statut + "\"}");
            }
            catch (Exception ex)
            {
                AjouteDebug(1, "demande état maître error:" + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Handles "FromNV:" frames whose remainder is an XML commandWS envelope. com selects the
        /// routing: 1 forwards to the listed client IDs, 2 echoes to the sender, and 4 forwards to
        /// every client in the listed rooms; other values are ignored. Forwarded frames are the
        /// received XML with the prefix put back, so receivers see what the sender wrote.
        /// </summary>
        public void onMessageNV(MyWebSocketHandler wsh, String message)//message from server
        {
            try
            {
                AjouteDebug(0, "onMessageNV:" + message);
                commandWS wWS = new commandWS();
                // On a parse failure, DeserializeObjectString returns the empty instance passed
                // in. Its com is 0 and matches no case, so the null check below only covers a null
                // result from Deserialize itself.
                wWS = (commandWS)DeserializeObjectString(message, wWS);
                if (wWS == null)
                {
                    AjouteDebug(1, "onMessageNV: wWS is null!");
                    return;
                }

                int command = wWS.com;
                switch (command)
                {
                    case 1://send simple
                        if (wWS.destID != null && wWS.destID.Count > 0)
                        {
                            AjouteDebug(0, "onMessageNV1: wWS.destID.Count=" + wWS.destID.Count);
                            for (int i = 0; i < wWS.destID.Count; i++)
                            {
                                // An ID of 0 is skipped. Each missing ID sends its own NOTFOUND
                                // reply to the sender, as a re-serialized copy of the envelope
                                // with s1 replaced, so three missing IDs give three replies.
                                if (wWS.destID[i] != 0)
                                {
                                    diffuseur diff = threadworker.getDiffuseurFromID(wWS.destID[i]);
                                    if (diff != null)
                                    {
                                        diff.wsh.Send("FromNV:" + message);
                                        AjouteDebug(0, wWS.destID[i] + " commande envoyée");
                                    }
                                    else
                                    {
                                        AjouteDebug(1, wWS.destID[i] + " pas trouvé! for command " + message);
                                        wWS.s1 = "NOTFOUND";//we could send that we cannnot find the client
                                        String s = SerializeObject(wWS);
                                        wsh.Send("FromNV:" + s);
                                    }
                                }
                                else
                                {
                                    AjouteDebug(1, "rien a envoyer1");
                                }
                            }
                        }
                        break;
                    case 2://echo - SendBack
                        // Returns the frame to the sender unchanged, with the prefix put back.
                        wsh.Send("FromNV:" + message);

                        break;
                    case 4://Simple to Group
                        if (wWS.destID != null && wWS.destID.Count > 0)
                        {
                            // Here destID holds room IDs. Devices of all listed rooms are gathered
                            // first and sent to afterwards. The sender gets a single NOTFOUND
                            // reply only when no room yields any device.
                            List<diffuseur> alldevices = new List<diffuseur>();
                            AjouteDebug(0, "onMessageNV4: wWS.destID.Count=" + wWS.destID.Count);
                            for (int i = 0; i < wWS.destID.Count; i++)
                            {
                                if (wWS.destID[i] != 0)
                                {
                                    List<diffuseur> diffs = threadworker.getDiffuseurFromRoomID((int)wWS.destID[i]);
                                    if (diffs != null)
                                    {
                                        for (int j = 0; j < diffs.Count; j++)
                                        {
                                            alldevices.Add(diffs[j]);
                                        }
                                    }
                                    else
                                    {
                                        AjouteDebug(1, wWS.destID[i] + " pas trouvé! for command " + message);

                                    }

                                }
                                else
                                {
                                    AjouteDebug(1, "rien a envoyer4");
                                }
                            }
                            if (alldevices.Count > 0)
                            {
                                for (int i = 0; i < alldevices.Count; i++)
                                {
                                    alldevices[i].wsh.Send("FromNV:" + message);
                                }
                                AjouteDebug(0, "commande envoyée for " + alldevices.Count + " devices");
                            } else
                            {
                                wWS.s1 = "NOTFOUND";//we could send that we cannnot find the client
                                String s = SerializeObject(wWS);
                                wsh.Send("FromNV:" + s);
                            }

                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                AjouteDebug(1, "onMessageNV error:" + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Dispatches text frames. A "FromNV:" prefix, 7 characters, selects the XML path;
        /// everything else must be JSON for Commande. A frame without cmd, or with a code that has
        /// no case, does nothing. A parse error is logged together with the full message.
        /// </summary>
        public void onMessage(MyWebSocketHandler wsh, String message)
        {
            try
            {
                if (message.StartsWith("FromNV:"))
                {
                    onMessageNV(wsh, message.Substring(7));
                    return;
                }

                MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(message));
                // Uses the handler's own DataContractJsonSerializer field, which is created
                // together with the handler.
                Commande cmd = (Commande)JsonSerializer.ReadObject(ms);
                if (cmd.has("cmd"))
                {
                    switch (cmd.cmd)
                    {
                        case MyWebSocketHandler.CMD_LOGIN: //on récupère les infos concernant le login : nom et timeout
                            // A login needs both groupName and id; if either is missing, the
                            // client gets a cmd 255 error and the socket is closed. Example:
                            // {"cmd":0,"id":7,"groupName":"hall","options":{"timeout":60000}} logs
                            // in client 7 to group hall with timeout 60000 instead of the default
                            // 30000.
                            if (!cmd.has("groupName")) //LOGIN
                            {
                                AjouteDebug(1, "groupName is Missing");
                                wsh.Send("{\"cmd\":" + CMD_ERROR + ",\"failed\":" + 0 + ",\"msg\":\"groupName is Missing\"}");
                                wsh.Close();
                            }
                            else if (!cmd.has("id"))
                            {
                                AjouteDebug(1, "id is Missing");
                                wsh.Send("{\"cmd\":" + CMD_ERROR + ",\"failed\":" + 0 + ",\"msg\":\"ID is Missing\"}");
                                wsh.Close();
                            }
                            else
                            {
                                String groupName = cmd.groupName;
                                int messageIdTest = cmd.id;
                                int timeout = 30000;
                                bool recon = false;
                                if (cmd.has("options"))
                                {
                                    Commande options = cmd.options;
                                    if (options.has("timeout")) timeout = options.timeout;
                                    if (options.has("recon")) recon = true;
                                }

                                Connection(wsh, messageIdTest, groupName, 0, timeout,recon);
                                AjouteDebug(0,"Server : Client #" + messageIdTest + " has connected in group " + groupName+ " timeout="+ timeout);
                            }
                            break;
                        case MyWebSocketHandler.CMD_PONG: 
                            {
                                //l'utilisateur aimerait qu'on lui répond
                                threadworker.gerePing(wsh); 
                            }
                            break;
                        case MyWebSocketHandler.CMD_SYNCREADY:
                            {
                                //l'utilisateur est prêt pour une synchro. Il précise le temps au bout duquel il estaime etre prêt.
                                int msReady = 0;
                                // msg carries the ready delay as text; a null or non-numeric msg
                                // leaves 0.
                                if (cmd.msg != null) {
                                    try
                                    {
                                        msReady = int.Parse(cmd.msg);
                                    }catch { }
                                }
                                threadworker.syncReady(wsh, msReady);
                            }
                            break;
                        case MyWebSocketHandler.CMD_ASKConnexionNumber: //connectionNumber
                            connectionNumber(wsh, cmd.id, cmd.groupName);
                            break;

                        case MyWebSocketHandler.CMD_ASKMaitreEsclave: //askMaitreEsclave
                            askMaitreEsclave(wsh, cmd.id, cmd.groupName);
                            break;

                        case MyWebSocketHandler.CMD_SendCommande://Envoi une commande à tous
                            // Broadcast goes through ThreadWorker, then the sender gets its
                            // master/slave status as a cmd 112 reply.
                            threadworker.sendCommande(wsh, cmd.msg);
                            askMaitreEsclave2(wsh, cmd.id, cmd.groupName);
                            break;


                        case MyWebSocketHandler.CMD_ASKMaitreEsclave1://Demande l'etat maitre/esclave
                            askMaitreEsclave1(wsh, cmd.id, cmd.groupName);
                            break;

                        case MyWebSocketHandler.CMD_ASKInfo: //connectionInfos
                            connectionInfos(wsh, cmd.id, cmd.groupName);
                            break;


                        case MyWebSocketHandler.CMD_Reset: //demande de reset du group
                            resetGroup(wsh, cmd.id, cmd.groupName);
                            break;

                        case MyWebSocketHandler.CMD_Change://demande de change du master du group
                            changeSynchroDiffuseursConnectesPourGroup(wsh, cmd.id, cmd.groupName);
                            break;
                        case MyWebSocketHandler.CMD_ASKPosBandeau:
                            askPositionBandeau(wsh, cmd.id, cmd.groupName);
                            break;
                        case MyWebSocketHandler.CMD_RCVPosBandeau:
                            sendPositionBandeau(wsh, cmd.id, cmd.msg);
                            break;

                        // Booking requests: 200 and 201 both go to traiteBookingMessage, with
                        // crypted false for 200 and true for 201. The reply comes back as a
                        // "FromNV:" XML envelope, not as JSON.
                        case MyWebSocketHandler.CMD_COMRBK:
                            traiteBookingMessage(wsh, cmd.id, cmd.msg, false);
                            break;
                        case MyWebSocketHandler.CMD_COMRBKC:
                            traiteBookingMessage(wsh, cmd.id, cmd.msg, true);
                            break;
                        case MyWebSocketHandler.CMD_SendCommande1:
                            // Broadcasts through ThreadWorker like CMD_SendCommande, but sends no
                            // status reply from here.
                            threadworker.sendCommande1(wsh, cmd.msg);
                            break;
                        case MyWebSocketHandler.CMD_AskCount:
                            threadworker.askCount(wsh);
                            break;
                        case MyWebSocketHandler.CMD_AskRemove:
                            // Takes the client out of its group in ThreadWorker; cmd.id is only
                            // written to the log.
                            AjouteDebug(1, "Ask Remove diff:" + cmd.id);
                            threadworker.LeaveGroup(wsh);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug(1, "Exception error1:" + ex.Message.ToString());
                AjouteDebug(1, "Exception for message:" + message);

            }

        }

        /// <summary>
        /// Records attendance in misc\booking\&lt;roomID&gt;_confirmed.xml under mediasDir. An
        /// entry whose id equals appointmentID is marked confirmed with the current time; otherwise
        /// a new confirmed entry is appended. The whole list is then written back. A repeated
        /// confirmation of an already confirmed appointment returns early without writing. Any
        /// exception is logged, and the method still returns "OK".
        /// </summary>
        public String ajouteConfirmation(int roomID,String appointmentID,String mediasDir)
        {
            try {
                String filename = mediasDir + "\\misc\\booking\\" + roomID + "_confirmed.xml";
                AjouteDebug(1,"ajouteConfirmation roomID=" + roomID + " appointmentID=" + appointmentID + " file=" + filename);
                QuaviZo.sources.TVTBookingConfirmations tvtbcs = new QuaviZo.sources.TVTBookingConfirmations();
                // trouve stays true only when no entry matched, and that triggers the append
                // below.
                bool trouve = true;
                tvtbcs = tvtbcs.load(filename);
                // A null result from load is replaced by a new list, so the code below has an
                // object to work on.
                if (tvtbcs == null) tvtbcs = new TVTBookingConfirmations();
                if (tvtbcs.Elts != null && tvtbcs.Elts.Count > 0)
                {
                    for (int i = 0; i < tvtbcs.Elts.Count; i++)
                    {
                        if (tvtbcs.Elts[i].id == appointmentID)
                        {
                            if (tvtbcs.Elts[i].confirmed)
                            {
                                AjouteDebug(1,"ajouteConfirmation confirmation déjà existante");
                                return "confirmation déjà existante";
                            }
                            tvtbcs.Elts[i].confirmed = true;
                            tvtbcs.Elts[i].dt = DateTime.Now;
                            trouve = false;
                            break;
                        }
                    }
                }
                if (trouve)
                {
                    QuaviZo.sources.TVTBookingConfirmation tvtbc = new TVTBookingConfirmation();
                    tvtbc.id = appointmentID;
                    tvtbc.confirmed = true;
                    tvtbc.dt = System.DateTime.Now;
                    tvtbcs.Elts.Add(tvtbc);
                }
                tvtbcs.write(filename);

            }
            catch (Exception ex)
            {
                AjouteDebug(1, "ajouteConfirmation Exception: " + ex.Message);
            }
            return "OK";
        }
        /// <summary>
        /// Handles a booking request whose msg holds up to seven fields separated by '¤': a
        /// command, then s1 to s6. Only command 1 is known. s1 is the room ID and s3 a channel ID;
        /// when the channel is 7, s4 is an appointment ID. The outcome is a GeneralParams answer
        /// with com 10, sent back to the caller; on errors var1 is 1 and command1 holds a text.
        /// </summary>
        public void traiteBookingMessage(MyWebSocketHandler wsh,int sessionID, String mes, bool crypted)
        {
            QuaviZo.sources.GeneralParams wWS = null;
         
            try
            {
                AjouteDebug(1,"traiteBookingMessage id="+sessionID+" mes="+mes);
                String TVToolsDir = ConfigurationManager.AppSettings["TVToolsDir"];
                String MediasDir = ConfigurationManager.AppSettings["MediasDir"];
                String logFile = TVToolsDir + "\\wsNew";
                String coms = "", s1 = "", s2 = "", s3 = "", s4 = "", s5 = "", s6 = "";

                // Fields are peeled off one separator at a time, and the last one keeps any
                // further '¤'. Example: "1¤12¤x¤0¤abc" gives coms 1, s1 12, s2 x, s3 0 and s4 abc,
                // while s5 and s6 stay empty. A message with no separator leaves coms empty, so
                // com becomes 0 and the unknown-command answer is sent.
                int pos = mes.IndexOf('¤');
                if (pos != -1)
                {
                    coms = mes.Substring(0, pos);
                    mes = mes.Substring(pos + 1);
                    pos = mes.IndexOf('¤');
                    if (pos != -1)
                    {
                        s1 = mes.Substring(0, pos);
                        mes = mes.Substring(pos + 1);
                        pos = mes.IndexOf('¤');
                        if (pos != -1)
                        {
                            s2 = mes.Substring(0, pos);
                            mes = mes.Substring(pos + 1);
                            pos = mes.IndexOf('¤');
                            if (pos != -1)
                            {
                                s3 = mes.Substring(0, pos);
                                mes = mes.Substring(pos + 1);
                                pos = mes.IndexOf('¤');
                                if (pos != -1)
                                {
                                    s4 = mes.Substring(0, pos);
                                    mes = mes.Substring(pos + 1);
                                    pos = mes.IndexOf('¤');
                                    if (pos != -1)
                                    {
                                        s5 = mes.Substring(0, pos);
                                        s6 = mes.Substring(pos + 1);
                                    }
                                    else s5 = mes;
                                }
                                else s4 = mes;
                            }
                            else s3 = mes;
                        }
                        else s2 = mes;
                    }
                    else s1 = mes;
                }
                AjouteDebug(1, "traiteBookingMessage actionCommand coms: " + coms);
                AjouteDebug(1, "traiteBookingMessage actionCommand vars1: " + s1);
                AjouteDebug(1, "traiteBookingMessage actionCommand vars2: " + s2);
                AjouteDebug(1, "traiteBookingMessage actionCommand vars3: " + s3);
                AjouteDebug(1, "traiteBookingMessage! actionCommand vars4: " + s4);
                AjouteDebug(1, "traiteBookingMessage actionCommand vars5: " + s5);
                AjouteDebug(1,"traiteBookingMessage actionCommand vars5: " + s6);
                int com = 0; try { com = int.Parse(coms); } catch { };
                if (com == 1)
                {
                    int roomID = 0; try { roomID = int.Parse(s1); } catch { }
                    bool tryagain = true;
                    int channelID = 0; try { channelID = int.Parse(s3); } catch { }
                    // A missing or non-numeric channel parses to 0. Channel 0 needs no database:
                    // the answer only says whether misc\booking\<s1>.xml exists, with var1 0 if it
                    // does or 1 and a message if not. On success, the client's diffuseur gets this
                    // roomID. Setting tryagain to false skips the bookingSystem lookup below.
                    if (channelID == 0)
                    {
                        tryagain = false;
                        String fileName = MediasDir + "\\misc\\booking\\" + s1 + ".xml";
                        // IsInsideFolder stops s1 from naming a file outside the booking folder,
                        // such as ..\x; such a name gets the not-found answer.
                        if (IsInsideFolder(MediasDir + "\\misc\\booking", fileName) && System.IO.File.Exists(fileName))
                        {

                            wWS = new QuaviZo.sources.GeneralParams();
                            wWS.com = 10;
                            wWS.var1 = 0;

                            diffuseur diff = threadworker.getDiffuseurFromID(sessionID);
                            if (diff != null)
                            {
                                diff.roomID = roomID;
                            }
                            else
                            {
                                AjouteDebug(0,"cannot find id "+sessionID+" in diffs list!");
                            }

                        }
                        else
                        {
                            wWS = new QuaviZo.sources.GeneralParams();
                            wWS.com = 10;
                            wWS.var1 = 1;
                            wWS.command1 = "traiteBookingMessage: file " + fileName + " not found on server";
                            AjouteDebug(1, wWS.command1);
                        }
                    }
                    // Channel 7 first stores the confirmation for appointment s4, then runs the
                    // normal lookup below with "0" in command3.
                    if (channelID == 7)//message "confirmation présence à la reunion"
                    {
                        s3 = "0";
                        this.ajouteConfirmation(roomID,s4, MediasDir);
                    }
                    // Reached for every nonzero channel. bookingSystem is opened with TVToolsDir
                    // and a log path under it. On success, findRoom builds the answer from the six
                    // fields and the crypted flag, and the diffuseur registered under sessionID
                    // records this roomID.
                    if (tryagain)
                    {
                        var commands = new GeneralParams();
                        commands.command1 = s1;
                        commands.command2 = s2;
                        commands.command3 = s3;
                        commands.command4 = s4;
                        commands.command5 = s5;
                        commands.command6 = s6;
                        bookingSystem bsys = new bookingSystem(TVToolsDir, logFile, 1);
                        if (bsys.success)
                        {
                            AjouteDebug(1, "traiteBookingMessage success");
                            wWS = bsys.findRoom(commands, crypted);
                            diffuseur diff = threadworker.getDiffuseurFromID(sessionID);
                            if (diff != null)
                            {
                                diff.roomID = roomID;
                            }
                            else
                            {
                                AjouteDebug(0,"cannot find id "+sessionID+" in diffs list!");
                            }
                        }
                        else
                        {
                            wWS = new QuaviZo.sources.GeneralParams();
                            wWS.com = 10;
                            wWS.var1 = 1;
                            wWS.command1 = "traiteBookingMessage: cannot connect to database or cannot find room error=" + bsys.error;
                            AjouteDebug(1, wWS.command1);
                        }
                    }
                }
                else
                {
                    wWS = new QuaviZo.sources.GeneralParams();
                    wWS.com = 10;
                    wWS.var1 = 1;
                    wWS.command1 = "traiteBookingMessage: unknown command";
                }

            }
            catch (Exception ex)
            {
                AjouteDebug(1,"traiteBookingMessage error:" + ex.Message.ToString());
                wWS = new QuaviZo.sources.GeneralParams();
                wWS.com = 10;
                wWS.var1 = 1;
                wWS.command1 = "traiteBookingMessage: exception error= " + ex.Message.ToString();
            }

            // The answer is XML-serialized, UTF-8 encoded and Base64-encoded into s1 of a
            // commandWS envelope with com 1 and destID holding only sessionID; this is the same
            // envelope shape onMessageNV reads. It is sent straight to the calling socket, not
            // looked up by ID. ticks is the current local time.
            try
            {
                AjouteDebug(1,"traiteBookingMessage send command");
                commandWS wsnew = new commandWS();
                wsnew.destID = new List<int>();
                wsnew.destID.Add(sessionID);
                wsnew.com = 1;
                wsnew.v2 = 1;
                wsnew.module = 1;
                byte[] wsnewb = Encoding.UTF8.GetBytes(SerializeObject(wWS));
                wsnew.s1 = Convert.ToBase64String(wsnewb);
                wsnew.sourceID = 0; ;
                wsnew.v1 = 0;
                wsnew.ticks = DateTime.Now.Ticks;

                String message2 = SerializeObject(wsnew);

                wsh.Send("FromNV:" + message2);
                AjouteDebug(1,"traiteBookingMessage sent");
            }
            catch (Exception ex)
            {
                AjouteDebug(1,"traiteBookingMessage1 error:" + ex.Message.ToString());
            }


        }
        /// <summary>
        /// GetFullPath resolves .. and relative parts before the prefix test, and the trailing
        /// backslash keeps a sibling folder from matching. With folder C:\M, C:\M\a.png passes,
        /// while C:\M\..\a.png (which resolves to C:\a.png) and C:\M2\a.png fail. The comparison
        /// ignores case.
        /// </summary>
        private static bool IsInsideFolder(String folder, String path)
        {
            String root = Path.GetFullPath(folder + "\\");
            String full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// new UTF8Encoding() replaces invalid byte sequences instead of throwing.
        /// </summary>
        public String UTF8ByteArrayToString(byte[] characters)
        {

            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetString(characters, 0, characters.Length);
        }

        public byte[] StringToUTF8ByteArray(String pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetBytes(pXmlString);
        }

        /// <summary>
        /// Serialize an object into an XML string
        /// </summary>
        public String SerializeObject(Object pObject)
        {
            // Writes the object with XmlSerializer through an indented UTF-8 XmlTextWriter into
            // memory, then decodes the bytes back to a string. Any failure, including a null
            // argument, is logged and gives an empty string, so callers end up sending an empty
            // payload instead of throwing.
            String s = "";
            try
            {
                MemoryStream memoryStream = new MemoryStream();
                XmlSerializer xs = new XmlSerializer(pObject.GetType());
                XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
                xmlTextWriter.Formatting = System.Xml.Formatting.Indented;
                xs.Serialize(xmlTextWriter, pObject);
                memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
                s = UTF8ByteArrayToString(memoryStream.ToArray());
            }
            catch (Exception ex)
            {
                AjouteDebug(1,"ERROR2:" + ex.Message.ToString());
            }
            return s;
        }

        /// <summary>
        /// The first parameter is the XML text, not a file name, and pObject only supplies the
        /// target type. On failure pObject is returned as is, so callers get an object either way
        /// and the error shows only in the log.
        /// </summary>
        public Object DeserializeObjectString(String filename, Object pObject)
        {
            try
            {

                XmlSerializer xs = new XmlSerializer(pObject.GetType());

                MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(filename));
                return xs.Deserialize(memoryStream);
            }
            catch (Exception ex)
            {
                AjouteDebug(1,"ERROR3:" + ex.Message.ToString());
                return pObject;
            }
        }
        /// <summary>
        /// Created with each handler instance for the Commande type, and used by onMessage for
        /// every JSON frame.
        /// </summary>
        DataContractJsonSerializer JsonSerializer = new DataContractJsonSerializer(typeof(Commande));
    }
}
