/*
 * Per-group synchronization state: counter, timestamps starting at an early sentinel, and a 15000
 * ms default timeout read by SynchroThread.
 */
using Microsoft.Web.WebSockets;
using System;
using System.Web;

namespace PeltaRex
{
    public class groupInfo
    {
        public DateTime lastSynchro = new DateTime(1900, 1, 1);
        public int lastSynchroTime;
        public int NbSynchro;
        public DateTime firstAskSynchro = new DateTime(1900, 1, 1);
        public int TimeOut = 15000;
    }
}
