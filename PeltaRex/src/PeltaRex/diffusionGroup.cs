/*
 * Keeps a group of WebSocket clients and, after a delay, forces them all to synchronize with one
 * broadcast. threadStart launches SynchroThread, which sleeps for the group's timeout, copies
 * every diffuseur's handler into clientSynchro, and sends a cmd 3 message carrying gr.NbSynchro.
 * It then empties clientSynchro and drops groupThread so that a later threadStart builds a fresh
 * thread. threadInterrupt wakes that sleep early, which ends the thread without broadcasting.
 * Diagnostics are appended to a log file under the TVToolsDir app setting, directly by AjouteDebug
 * or through Logger's background queue.
 */
using Microsoft.Web.WebSockets;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace PeltaRex
{
    /// <summary>
    /// One client entry in a group; wsh is what ajouteTousLesClients puts into the broadcast
    /// collection, and first is counted by trouveNombreFirst and reset on a forced sync.
    /// </summary>
    public class diffuseur
    {
        public MyWebSocketHandler wsh;
        public string group = "";
        public int ID;
        public int pingCount;
        public bool first;
        public bool maitre;
        public bool ping = true;
        public int roomID;
    }
    public class diffusionGroup 
    {
        /// <summary>
        /// Filled just before the timeout broadcast and cleared right after it, so outside
        /// SynchroThread it is normally empty.
        /// </summary>
        public WebSocketCollection clientSynchro = new WebSocketCollection();
        public List<diffuseur> listDiffs = new List<diffuseur>();
        public groupInfo gr = new groupInfo();
        public string nomGroup = "";
        public DateTime lastCom = new DateTime(1900, 1, 1);
        public Thread groupThread;
        public bool modeDebug;
        private static string debugFileName = System.Configuration.ConfigurationManager.AppSettings["TVToolsDir"] + "\\wsNew\\logG.txt";

        /// <summary>
        /// Counts entries whose first flag is set; an empty list gives 0.
        /// </summary>
        public int trouveNombreFirst()
        {
            int nb = 0;
            if (listDiffs.Count > 0)
            {
                for (int i = 0; i < this.listDiffs.Count; i++)
                {
                    if (listDiffs[i].first)
                    {
                        nb++;
                    }
                }
            }
            return (nb);
        }
        /// <summary>
        /// Clears every first flag and adds each handler at most once, so two entries sharing one
        /// handler still get a single broadcast message.
        /// </summary>
        public void ajouteTousLesClients()
        {
            if (listDiffs.Count > 0)
            {
                for (int i = 0; i < this.listDiffs.Count; i++)
                {
                    if (listDiffs[i].first)
                    {
                        listDiffs[i].first = false;
                    }
                    if (!clientSynchro.Contains(listDiffs[i].wsh))
                    {
                        clientSynchro.Add(listDiffs[i].wsh);
                    }
                }
            }
        }

        /// <summary>
        /// Interrupts only a running or sleeping thread; an interrupt landing in SynchroThread's
        /// Sleep skips the broadcast entirely.
        /// </summary>
        public string threadInterrupt()
        {
            string s = "";

            try
            { 
                if (groupThread != null)
                {
                    if (groupThread.ThreadState == ThreadState.Running || groupThread.ThreadState == ThreadState.WaitSleepJoin)
                    {
                        groupThread.Interrupt();
                    }
                }
            }
            catch(Exception ex)
            {
                AjouteDebug(1, "threadInterrupt Exception error:" + ex.Message.ToString());

            }
            if (s != "")
            {
                AjouteDebug(1, s);
            }
            return (s);
        }
        /// <summary>
        /// A Stopped thread cannot be started again, so that case builds a new Thread, whereas an
        /// Unstarted one is started in place. Any ThreadStateException is logged rather than
        /// thrown.
        /// </summary>
        public string threadStart()
        {
            string s = "";
            try {
                if (groupThread != null)
                {
                    AjouteDebug(0, "restarting state:" + groupThread.ThreadState.ToString());
                    if (groupThread.ThreadState == ThreadState.Stopped)
                    {
                        AjouteDebug(0, "start thread (1):");
                        groupThread = new Thread(new ThreadStart(SynchroThread));
                        groupThread.Start();
                    }
                    else
                    {
                        if (groupThread.ThreadState != ThreadState.Running && groupThread.ThreadState != ThreadState.WaitSleepJoin)
                        {
                            AjouteDebug(0, "restarting thread");
                            groupThread.Start();
                        }
                        else
                        {
                            AjouteDebug(0, "thread allready started");
                        }

                    }
                }
                else
                {
                    AjouteDebug(0, "start thread:");
                    groupThread = new Thread(new ThreadStart(SynchroThread));
                    groupThread.Start();
                }
            }
            catch (Exception ex)
            {
                AjouteDebug(1, "threadStart Exception error:" + ex.Message.ToString());

            }
            if (s != "")
            {
                AjouteDebug(1, s);
            }
            return (s);
        }
        /// <summary>
        /// Example: TimeOut 0 or negative waits 30000 ms; the groupInfo default waits 15000 ms.
        /// </summary>
        private void SynchroThread()
        {
            try
            {
                string n = this.nomGroup;
                // Read once at start, so changing TimeOut afterwards does not alter a wait already
                // under way.
                int t = this.gr.TimeOut;
                if (t <= 0)
                {
                    t = 30000;
                }
                AjouteDebug(0, "Server : Synchro in group " + n + " started. timeout=" + t.ToString());

                Thread.Sleep(t);
                try
                {
                    // The counter is taken when the timeout fires; with NbSynchro 4 the clients
                    // receive {"cmd":3,"msg":"4"}.
                    int lc = this.gr.NbSynchro;
                    ajouteTousLesClients();
                    this.clientSynchro.Broadcast("{\"cmd\":3,\"msg\":\"" + lc + "\"}");
                    AjouteDebug(0, "Server : Sync Forced in group " + n + ", courant=" + lc.ToString() + " (on Timeout).");
                    // Emptying the collection and nulling the thread reference let the next
                    // threadStart take its null branch and collect clients from listDiffs again.
                    this.clientSynchro.Clear();
                    this.groupThread = null;
                }
                catch(Exception ex)
                {
                    AjouteDebug(1, "SynchroThread Exception error:" + ex.Message.ToString());
                }
            }
            catch
            {
            }
            AjouteDebug(0, "SynchroThread quit thread");
        }
        public bool isFileExist(string filename)
        {
            if (!new FileInfo(filename).Exists)
            {
                return false;
            }
            else
            {
                return true;
            }

        }

        /// <summary>
        /// Opens, writes one HH:mm:ss.fff-stamped line and closes the file on each call; any I/O
        /// error is swallowed so logging cannot throw into callers.
        /// </summary>
        public static void AjouteDebug(int type, string mes)
        {
            try
            {
                StreamWriter sw= default(StreamWriter);
                if (File.Exists(debugFileName))
                {
                    sw = File.AppendText(debugFileName);
                }
                else
                {
                    sw = File.CreateText(debugFileName);
                }
                sw.WriteLine(string.Format("{0:HH:mm:ss.fff}", DateTime.Now) + ":" + mes);
                sw.Flush();
                sw.Close();
            }
            catch
            {
                
            }
        }
}
    /// <summary>
    /// Producer–consumer logger: the Write methods enqueue a Param and one task started in the
    /// constructor appends each Msg to logW.txt in queue order; type, action and object are not
    /// written.
    /// </summary>
    public class Logger : PeltaRex.ILogger
    {
        //collection of messages to buffer
        private BlockingCollection<Param> bc = new BlockingCollection<Param>();
        public string debugFileName = System.Configuration.ConfigurationManager.AppSettings["TVToolsDir"] + "\\wsNew\\logW.txt";

        public Logger()
        {
            //automatically start a Task to process the logging
            Task.Factory.StartNew(() =>
            {
                //Take will wait until an item is in the queue
                foreach (Param p in bc.GetConsumingEnumerable())
                {
                    try
                    {
                        StreamWriter sw = default(StreamWriter);
                        if (File.Exists(debugFileName))
                        {
                            sw = File.AppendText(debugFileName);
                        }
                        else
                        {
                            sw = File.CreateText(debugFileName);
                        }
                        sw.WriteLine(string.Format("{0:HH:mm:ss.fff}", DateTime.Now) + ":" + p.Msg);
                        sw.Flush();
                        sw.Close();
                    }
                    catch
                    {
                    }
                }
            });
        }
        /// <summary>
        /// Runs at finalization; marking the queue complete lets the consuming loop exit.
        /// </summary>
        ~Logger()
        {
            //notify collection it's time to finish
            bc.CompleteAdding();
        }
        public void WriteLine(string msg)
        {
            Param p = new Param(Param.LogType.Info, msg);
            //put into the queue for the processing task to
            //pick up
            bc.Add(p);
        }
        public void WriteError(string errorMsg)
        {
            Param p = new Param(Param.LogType.SimpleError, errorMsg);
            bc.Add(p);
        }
        public void WriteError(string errorObject, string errorAction, string errorMsg)
        {
            Param p = new Param(Param.LogType.Error, errorMsg, errorAction, errorObject);
            bc.Add(p);
        }
        public void WriteWarning(string errorObject, string errorAction, string errorMsg)
        {
            Param p = new Param(Param.LogType.Warning, errorMsg, errorAction, errorObject);
            bc.Add(p);
        }
        private string LogTimeStamp()
        {
            return DateTime.Now.ToShortTimeString() ;
        }
    }
    /// <summary>
    /// Queue item for Logger; the two-argument constructor leaves Action and Obj null.
    /// </summary>
    class Param
    {
        internal enum LogType { Info, Warning, Error, SimpleError };
        internal LogType Ltype { get; set; }
        internal string Msg { get; set; }
        internal string Action { get; set; }
        internal string Obj { get; set; }
        internal Param()
        {
            Ltype = LogType.Info;
            Msg = "";
        }
        internal Param(LogType logType, string logMsg)
        {
            Ltype = logType;
            Msg = logMsg;
        }
        internal Param(LogType logType, string logMsg, string logAction, string logObj)
        {
            Ltype = logType;
            Msg = logMsg;
            Action = logAction;
            Obj = logObj;
        }
    }
}
