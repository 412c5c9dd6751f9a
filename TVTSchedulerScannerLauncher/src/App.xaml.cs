/*
 * Stops a second copy of the application from running in the same Windows session: at startup it
 * counts processes sharing this process's name and session, and shuts down with exit code 1 if
 * there is more than one.
 */
using System.Diagnostics;
using System.Windows;

namespace TVTSchedulerScannerLauncher
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            if (this.IsAlreadyRunning() == true)
            {
                this.Shutdown(1);
                return;
            }
        }

        private bool IsAlreadyRunning()
        {
            string processName = Process.GetCurrentProcess().ProcessName;
            int sessionId = Process.GetCurrentProcess().SessionId;

            Process[] proceses = Process.GetProcessesByName(processName);

            // The list includes this process, so a single entry means no other copy exists.
            if (proceses.Length > 1)
            {
                int count = 0;
                for (int i = 0; i < proceses.Length; i++)
                {
                    // Copies in other sessions, such as another logged-in user's, are not counted.
                    if (proceses[i].SessionId == sessionId)
                    {
                        count++;
                    }
                }

                //2件以上のプロセスがあった場合は多重起動とする
                if (count > 1)
                {
                    return true;
                }

                return false;
            }

            return false;
        }
    }
}
