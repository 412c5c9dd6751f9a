/*
 * Collects Exchange Web Services trace output in memory. Each Trace call, under a lock on the
 * instance, appends a type header line and then the raw message to the public report string.
 */
using System;
using Microsoft.Exchange.WebServices.Data;

namespace QuaviZo.sources
{
    public class EWSTraceListener : ITraceListener, IDisposable
    {
        public string report = ""; // save debug message

        public EWSTraceListener()
        {

        }
        public void Dispose()
        {
            try
            {

            }
            catch { }
        }

        public void Trace(string traceType, string traceMessage)
        {
            lock (this)
            {
                try
                {
                    report += "EWS Trace type:" + traceType + "\r\n";
                    report += traceMessage;
                }
                catch { }
            }
        }
    }
}
