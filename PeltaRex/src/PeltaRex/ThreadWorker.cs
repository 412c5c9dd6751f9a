using System;
using System.Collections.Generic;
using System.Linq;

namespace PeltaRex
{
    /// <summary>
    /// One instance for the whole hub: the connected players (diffuseurs), their sync groups with
    /// one master each, and the log. Every MyWebSocketHandler goes through it; _syncLock guards the
    /// lists.
    /// </summary>
    public class ThreadWorker
    {
        public static readonly object _syncLock = new object();
        private static ThreadWorker instance;

        private List<diffuseur> listDiffs = new List<diffuseur>();
        private Dictionary<string, diffusionGroup> groups = new Dictionary<string, diffusionGroup>();
        private Logger logger = new Logger();

        public static ThreadWorker Instance
        {
            get
            {
                lock (_syncLock)
                {
                    if (instance == null)
                    {
                        instance = new ThreadWorker();
                    }
                    return instance;
                }
            }
        }

        public void AjouteDebug(int type, string mes)
        {
            if (type == 0)
            {
                logger.WriteLine(mes);
            }
            else
            {
                logger.WriteError(mes);
            }
        }

        /// <summary>
        /// A connection that gave its ID in the query string; a player known by that ID keeps its
        /// entry and takes the new connection.
        /// </summary>
        public void AddClient(MyWebSocketHandler wsh, int ID)
        {
            lock (_syncLock)
            {
                diffuseur diff = getDiffuseurFromID(ID);
                if (diff == null)
                {
                    diff = new diffuseur();
                    diff.ID = ID;
                    diff.first = true;
                    listDiffs.Add(diff);
                }
                diff.wsh = wsh;
            }
        }

        public diffuseur getDiffuseur(MyWebSocketHandler wsh)
        {
            lock (_syncLock)
            {
                return listDiffs.FirstOrDefault(d => d.wsh == wsh);
            }
        }

        public diffuseur getDiffuseurFromID(int ID)
        {
            lock (_syncLock)
            {
                return listDiffs.FirstOrDefault(d => d.ID == ID);
            }
        }

        /// <summary>
        /// Players showing the room; null when none does.
        /// </summary>
        public List<diffuseur> getDiffuseurFromRoomID(int roomID)
        {
            lock (_syncLock)
            {
                List<diffuseur> diffs = listDiffs.Where(d => d.roomID == roomID).ToList();
                if (diffs.Count == 0)
                {
                    return null;
                }
                return diffs;
            }
        }

        /// <summary>
        /// Login: puts the player into its group (made on first use, with the player's timeout) and
        /// returns 1 when it is the group's master (the first one in), 0 for a slave.
        /// </summary>
        public int verifieSiDiffDejaLa(int ID, MyWebSocketHandler conn, string group, int timeout)
        {
            lock (_syncLock)
            {
                diffuseur diff = getDiffuseur(conn);
                if (diff == null)
                {
                    diff = getDiffuseurFromID(ID);
                }
                if (diff == null)
                {
                    diff = new diffuseur();
                    diff.first = true;
                    listDiffs.Add(diff);
                }
                diff.ID = ID;
                diff.wsh = conn;
                if (diff.group != group)
                {
                    quitteGroup(diff);
                    diff.group = group;
                }
                diffusionGroup g;
                if (!groups.TryGetValue(group, out g))
                {
                    g = new diffusionGroup();
                    g.nomGroup = group;
                    groups[group] = g;
                }
                g.gr.TimeOut = timeout;
                g.lastCom = DateTime.Now;
                if (!g.listDiffs.Contains(diff))
                {
                    g.listDiffs.Add(diff);
                }
                if (getMaitre(group) == null)
                {
                    diff.maitre = true;
                }
                return diff.maitre ? 1 : 0;
            }
        }

        private diffusionGroup getGroup(string group)
        {
            diffusionGroup g = null;
            if (group != null)
            {
                groups.TryGetValue(group, out g);
            }
            return g;
        }

        /// <summary>
        /// Takes the player out of its group; the next player of the group becomes master.
        /// </summary>
        private void quitteGroup(diffuseur diff)
        {
            diffusionGroup g = getGroup(diff.group);
            if (g != null)
            {
                g.listDiffs.Remove(diff);
                g.clientSynchro.Remove(diff.wsh);
                if (diff.maitre && g.listDiffs.Count > 0)
                {
                    g.listDiffs[0].maitre = true;
                    AjouteDebug(0, "Client #" + g.listDiffs[0].ID + " is now master of group " + g.nomGroup);
                }
                if (g.listDiffs.Count == 0)
                {
                    g.threadInterrupt();
                    groups.Remove(g.nomGroup);
                }
            }
            diff.maitre = false;
            diff.group = "";
        }

        /// <summary>
        /// The connection is closed: the player is forgotten.
        /// </summary>
        public void RemoveClient(MyWebSocketHandler wsh)
        {
            lock (_syncLock)
            {
                diffuseur diff = getDiffuseur(wsh);
                if (diff != null)
                {
                    quitteGroup(diff);
                    listDiffs.Remove(diff);
                }
            }
        }

        /// <summary>
        /// The player asked to leave its group; it stays known by its ID.
        /// </summary>
        public void LeaveGroup(MyWebSocketHandler wsh)
        {
            lock (_syncLock)
            {
                diffuseur diff = getDiffuseur(wsh);
                if (diff != null)
                {
                    quitteGroup(diff);
                }
            }
        }

        public int getNbreDiffuseursConnectesPourGroup(string group)
        {
            lock (_syncLock)
            {
                diffusionGroup g = getGroup(group);
                return g == null ? 0 : g.listDiffs.Count;
            }
        }

        public diffuseur getMaitre(string group)
        {
            lock (_syncLock)
            {
                diffusionGroup g = getGroup(group);
                return g == null ? null : g.listDiffs.FirstOrDefault(d => d.maitre);
            }
        }

        /// <summary>
        /// "ID:1" for the master, "ID:0" for a slave, one per player of the group, separated by ';'.
        /// </summary>
        public string getInfosDiffuseursConnectesPourGroup(string group)
        {
            lock (_syncLock)
            {
                diffusionGroup g = getGroup(group);
                if (g == null)
                {
                    return "";
                }
                return string.Join(";", g.listDiffs.Select(d => d.ID + ":" + (d.maitre ? 1 : 0)));
            }
        }

        /// <summary>
        /// The player ID becomes the group's master.
        /// </summary>
        public string changeSynchroDiffuseursConnectesPourGroup(string group, int ID)
        {
            lock (_syncLock)
            {
                diffusionGroup g = getGroup(group);
                if (g != null && g.listDiffs.Any(d => d.ID == ID))
                {
                    foreach (diffuseur d in g.listDiffs)
                    {
                        d.maitre = d.ID == ID;
                    }
                }
                return getInfosDiffuseursConnectesPourGroup(group);
            }
        }

        /// <summary>
        /// Stops the group's sync round: timer stopped, ready players dropped, counters reset.
        /// </summary>
        public void resetGroup(string group)
        {
            lock (_syncLock)
            {
                diffusionGroup g = getGroup(group);
                if (g != null)
                {
                    g.threadInterrupt();
                    g.clientSynchro.Clear();
                    int timeout = g.gr.TimeOut;
                    g.gr = new groupInfo();
                    g.gr.TimeOut = timeout;
                }
            }
        }

        /// <summary>
        /// 1 when the connection is its group's master, else 0.
        /// </summary>
        public int getMaitreEsclave(MyWebSocketHandler conn, int ID, string group, int type)
        {
            lock (_syncLock)
            {
                diffuseur diff = getDiffuseur(conn);
                AjouteDebug(0, "getMaitreEsclave ID=" + ID + " group=" + group + " type=" + type);
                return diff != null && diff.maitre ? 1 : 0;
            }
        }

        /// <summary>
        /// The player answered (pong): it is alive, and gets the server's ping back.
        /// </summary>
        public void gerePing(MyWebSocketHandler wsh)
        {
            diffuseur diff = getDiffuseur(wsh);
            if (diff != null)
            {
                diff.ping = true;
                diff.pingCount = 0;
            }
            wsh.Send("{\"cmd\":" + MyWebSocketHandler.CMD_PING + "}");
        }

        /// <summary>
        /// The player is ready to sync. The first ready player starts the group's timer; when every
        /// player of the group is ready, all get the sync order at once and the timer is stopped.
        /// </summary>
        public void syncReady(MyWebSocketHandler wsh, int msReady)
        {
            lock (_syncLock)
            {
                diffuseur diff = getDiffuseur(wsh);
                diffusionGroup g = diff == null ? null : getGroup(diff.group);
                if (g == null)
                {
                    AjouteDebug(1, "syncReady from a client in no group");
                    return;
                }
                AjouteDebug(0, "syncReady Client #" + diff.ID + " group=" + g.nomGroup + " ms=" + msReady);
                diff.first = false;
                g.lastCom = DateTime.Now;
                if (!g.clientSynchro.Contains(wsh))
                {
                    g.clientSynchro.Add(wsh);
                }
                if (g.clientSynchro.Count == 1)
                {
                    g.gr.firstAskSynchro = DateTime.Now;
                    g.threadStart();
                }
                if (g.clientSynchro.Count >= g.listDiffs.Count)
                {
                    g.threadInterrupt();
                    g.gr.NbSynchro++;
                    g.clientSynchro.Broadcast("{\"cmd\":" + MyWebSocketHandler.CMD_SYNCNOW + ",\"msg\":\"" + g.gr.NbSynchro + "\"}");
                    g.clientSynchro.Clear();
                    g.gr.lastSynchro = DateTime.Now;
                    g.gr.lastSynchroTime = (int)(g.gr.lastSynchro - g.gr.firstAskSynchro).TotalMilliseconds;
                    AjouteDebug(0, "Server : Sync in group " + g.nomGroup + ", courant=" + g.gr.NbSynchro);
                }
            }
        }

        /// <summary>
        /// Sends the command to the other players of the sender's group.
        /// </summary>
        public void sendCommande(MyWebSocketHandler wsh, string msg)
        {
            envoieAuGroup(wsh, MyWebSocketHandler.CMD_RCVCommande, msg);
        }

        public void sendCommande1(MyWebSocketHandler wsh, string msg)
        {
            envoieAuGroup(wsh, MyWebSocketHandler.CMD_SendCommande1 + 1, msg);
        }

        private void envoieAuGroup(MyWebSocketHandler wsh, int cmd, string msg)
        {
            lock (_syncLock)
            {
                diffuseur diff = getDiffuseur(wsh);
                diffusionGroup g = diff == null ? null : getGroup(diff.group);
                if (g == null)
                {
                    AjouteDebug(1, "sendCommande from a client in no group");
                    return;
                }
                foreach (diffuseur d in g.listDiffs.Where(d => d.wsh != wsh).ToList())
                {
                    try
                    {
                        d.wsh.Send("{\"cmd\":" + cmd + ",\"msg\":\"" + msg + "\"}");
                    }
                    catch (Exception ex)
                    {
                        AjouteDebug(1, "sendCommande to " + d.ID + " error:" + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Number of players connected to the hub.
        /// </summary>
        public void askCount(MyWebSocketHandler wsh)
        {
            int nb;
            lock (_syncLock)
            {
                nb = listDiffs.Count;
            }
            wsh.Send("{\"cmd\":" + (MyWebSocketHandler.CMD_AskCount + 1) + ",\"msg\":\"" + nb + "\"}");
        }
    }
}
