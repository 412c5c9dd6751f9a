using System;
using System.IO;
using System.Windows;

namespace TVTSchedulerServiceParam
{
    /// <summary>
    /// Logique d'interaction pour App.xaml
    /// </summary>
    public partial class App : Application
    {
        private string debugFileName = "c:\\tvtools\\prive\\logServiceParam.txt";

        /// <summary>
        /// Appends one timestamped line to the log file and creates the file on first use. Any
        /// I/O error is swallowed. The type argument does not change the output.
        /// </summary>
        public void AjouteDebug(int type, string mes)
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
                sw.WriteLine(string.Format("{0:HH:mm:ss.fff}", DateTime.Now) + ":" + mes);
                sw.Flush();
                sw.Close();
            }
            catch
            {
            }
        }
    }
}
