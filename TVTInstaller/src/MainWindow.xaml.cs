/*
 * Drives the installer in two background stages after asking for an install kind and a folder.
 * Window_Loaded picks diffuseur or client lourd mode from the first command-line argument or a
 * dialog. It reduces the chosen folder to the parent of tvtools and starts bgwDownloader with
 * curTask 0, which runs 7za to unpack miseajour.zip. RunWorkerCompleted then moves curTask to 1
 * and reruns the worker, which makes shortcuts and marker files and runs the VC redistributables,
 * before launching Options.exe or TVTScheduler.exe and closing. The worker and UI threads share
 * error, enCours and defaultDir, and a non-empty error or a cleared enCours ends the run at the
 * next completion.
 */
using System;
using System.IO;
using System.Windows;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics;

namespace TVTInstaller
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        BackgroundWorker bgwDownloader = new BackgroundWorker();
        /// <summary>
        /// Only decompresseZip uses these two fields; startVCRedist and startTVTScheduler declare
        /// locals of the same names.
        /// </summary>
        ProcessStartInfo myInfo;
        Process myProcess;

        /// <summary>
        /// Cleared only when the user confirms cancel in fermer. decompresseZip polls it each
        /// second, and RunWorkerCompleted checks it before starting the next stage.
        /// </summary>
        bool enCours = true;
        string defaultDir = "c:\\tvtools";
        /// <summary>
        /// Empty means no failure so far. Each failing step overwrites it, so only the last message
        /// is shown.
        /// </summary>
        string error = "";
        string title = "";
        /// <summary>
        /// Stage index: 0 unpacks the zip, 1 makes shortcuts and runs the redistributables.
        /// </summary>
        int curTask = 0;
        /// <summary>
        /// 1 selects diffuseur mode (files under tvtools\prive); 0 selects client lourd mode
        /// (tvtools\TVTSchedulerFlat).
        /// </summary>
        int modeInstal = 0;

        public MainWindow()
        {
            InitializeComponent();
            this.Title = "Installation TVTools";
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            title = "Installation Client lourd TVTools";
            // équivalent 'argv'
            string[] args = Environment.GetCommandLineArgs();
            // With no argument the user picks the mode. With an argument, only "-diffuseur" in any
            // case switches to diffuseur, and any other value keeps client lourd.
            if (args == null || args.Length < 2)
            {
                title = "Installation TVTools";
                AskDiffuseurCreateur w = new AskDiffuseurCreateur(title, "installation de TVTools", defaultDir);
                w.Owner = Application.Current.MainWindow;
                w.ShowDialog();
                if (w.com == 0)
                {
                    Close();
                    return;
                }
                if (w.com == 2)
                {
                    modeInstal = 1;
                    title = "Installation Diffuseur TVTools";
                }
                else
                {
                    title = "Installation Client lourd TVTools";
                }
            }
            else
            {
                if (args[1].Equals("-diffuseur", StringComparison.InvariantCultureIgnoreCase))
                {
                    modeInstal = 1;
                    title = "Installation Diffuseur TVTools";
                }
            }


            AskOneString w2 = new AskOneString(title, "Directory d'installation de TVTools", defaultDir);
            w2.Owner = Application.Current.MainWindow;
            w2.ShowDialog();
            // Anything but OK or Return in the prompt leaves com at 0 and ends the installer.
            if (w2.com != 1)
            {
                Close();
                return;
            }
            defaultDir = w2.res;
            defaultDir = defaultDir.ToLower();
            defaultDir = defaultDir.Trim('\\');
            // Example: "D:\Apps\" becomes "d:\apps", gets "\tvtools" appended, and needs a Yes
            // before the run goes on.
            if (!defaultDir.Contains("tvtools"))
            {
                defaultDir += "\\tvtools";
                if (MessageBox.Show("TVTools va être installé dans " + defaultDir, title, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    Close();
                    return;
                }
            }
            int l = 0;
            // Cuts the path back to the folder above tvtools. "d:\apps\tvtools" becomes "d:\apps".
            // "c:\mytvtools" holds the word but not "\tvtools", so it is kept whole.
            l = defaultDir.IndexOf("\\tvtools");
            if (l != -1)
                defaultDir = defaultDir.Substring(0, l);
            defaultDir = defaultDir.Trim('\\');
            l = defaultDir.Length;
            // A bare drive such as "c:" becomes "c:\" so 7za gets a root path. Later stages trim
            // the backslash again before appending "\tvtools\...".
            if (l > 1 && defaultDir.Substring(l - 1) == ":")
                defaultDir += "\\";

            TitleBox.Text = "Etat installation";
            TextBox.Text = "Décompression miseAJour.zip";
            // The fresh worker replaces the one from the field initializer, and its handlers are
            // attached only here, once.
            bgwDownloader = new BackgroundWorker();

            bgwDownloader.WorkerReportsProgress = true;
            bgwDownloader.WorkerSupportsCancellation = true;
            bgwDownloader.DoWork += new DoWorkEventHandler(bgwDownloader_DoUpload);
            bgwDownloader.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgwDownloader_RunWorkerCompleted);
            bgwDownloader.ProgressChanged += new ProgressChangedEventHandler(bgwDownloader_ProgressChanged);

            // Start the asynchronous operation.
            bgwDownloader.RunWorkerAsync();

        }

        void fermer(object sender, RoutedEventArgs e)
        {
            // Closing is left to the worker flow. A confirmed cancel only clears enCours, which
            // stops the extraction loop or ends the run at the next completion.
            if (enCours)
            {
                if (MessageBox.Show("Voulez-vous annuler la procédure d'installation?", "Installation TVTools", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    enCours = false;
            }
        }


        #region bgw things
        void bgwDownloader_DoUpload(object sender, DoWorkEventArgs e)
        {
            switch (curTask)
            {
                case 0:
                    // Extracts into the folder above tvtools, so the later paths assume the
                    // archive unpacks to a tvtools folder there.
                    decompresseZip("miseajour.zip", defaultDir);
                    break;
                case 1:
                    string xdir = "";
                    // CreateShortcut and CreateShortcut2 swallow their own errors, so this catch
                    // mostly sees File.CreateText failures. Its break skips the redistributables.
                    try
                    {
                        if (modeInstal == 1)
                        {
                            xdir = defaultDir.Trim('\\');
                            xdir += "\\tvtools\\prive";
                            CreateShortcut("Options", xdir + "\\options.exe", xdir, "Configuration des options de TVTools");
                            CreateShortcut("Diffusion", xdir + "\\player.exe", xdir, "Programme de diffusion TVTools");
                            CreateShortcut2("Lancer", xdir + "\\lancer.exe", xdir, "Lanceur diffusion TVTools");
                            // Creates empty marker files; Close releases the returned writer at
                            // once. newDiff.txt is deleted again once Options.exe has run in
                            // RunWorkerCompleted.
                            File.CreateText(xdir + "\\newDiff.txt").Close();
                            File.CreateText(xdir + "\\doitMPVC.txt").Close();
                        }
                        else
                        {
                            xdir = defaultDir.Trim('\\');
                            xdir += "\\tvtools\\TVTSchedulerFlat";
                            CreateShortcut("TVTScheduler", xdir + "\\TVTScheduler.exe", xdir, "Client lourd pour solution TVTools");
                        }
                    }
                    catch (Exception x)
                    {
                        if (x.Message != null)
                        {
                            error = "error=" + x.Message;
                        }
                        break;
                    }
                    // The redistributables run in both modes, always from tvtools\prive, one after
                    // another, each waited for by startVCRedist.
                    xdir = defaultDir.Trim('\\');
                    xdir += "\\tvtools\\prive";
                    startVCRedist("vcredist_x86.exe", xdir, "/qb");
                    startVCRedist("VC_redist.x64.exe", xdir, "/install /passive /norestart");
                    startVCRedist("VC_redist.x86.exe", xdir, "/install /passive /norestart");

                    break;
            }
        }

        void bgwDownloader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Errors are checked before the cancel flag, so a failed stage shows its message even
            // if the user also cancelled.
            if (error != "")
            {
                MessageBox.Show(error);
                Close();
                return;
            }
            if (!enCours)
            {
                Close();
                return;
            }


            switch (curTask)
            {
                case 0:
                    // Starting the worker again here runs DoWork a second time, now with curTask
                    // 1.
                    error = "";
                    curTask++;
                    TextBox.Text = "Installation VC redists en cours";
                    bgwDownloader.RunWorkerAsync();
                    break;
                case 1:
                    string xdir = "";
                    if (modeInstal == 1)
                    {
                        xdir = defaultDir.Trim('\\');
                        xdir += "\\tvtools\\prive";
                        // Runs Options.exe from the prive folder twice, the second time with
                        // argument 102, each waited for before going on.
                        startVCRedist("Options.exe", xdir, "");
                        startVCRedist("Options.exe", xdir, "102");
                        string dn = xdir + "\\newDiff.txt";
                        try
                        {
                            // A missing or locked marker file is ignored so the window still
                            // closes.
                            File.Delete(dn);
                        }
                        catch { }
                        Close();
                        break;
                    }
                    xdir = defaultDir.Trim('\\');
                    xdir += "\\tvtools\\TVTSchedulerFlat";
                    // Started without waiting, so the installer closes while TVTScheduler keeps
                    // running.
                    startTVTScheduler("TVTScheduler.exe", xdir, "");
                    Close();
                    break;
            }
        }

        void bgwDownloader_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            int p = 0;
            // p is the count of one-second waits done so far by decompresseZip, shown against a
            // 300 s figure while curTask is 0.
            if (e != null)
                p = e.ProgressPercentage;
            if (curTask == 0)
                TextBox.Text = "Décompression miseAJour.zip " + p.ToString() + "s/300s";
        }

        void decompresseZip(string filename, string destDir)
        {
            try
            {
                bgwDownloader.ReportProgress(0, "uploading...");
                myInfo = new ProcessStartInfo();
                myInfo.FileName = "7za.exe";
                // x extracts with paths, -aoa overwrites existing files and -y answers yes to
                // prompts. Quotes are removed from destDir so they cannot end the quoted -o
                // argument early.
                myInfo.Arguments = "x " + filename + " -aoa -y \"-o" + (destDir ?? "").Replace("\"", "") + "\"";
                myProcess = Process.Start(myInfo);
                Thread.Sleep(200);
                // Ici la variable myProcess représente le processus lancé.
                if (myProcess != null)
                {
                    // On va attendre la fermeture du processus 7zip qui signifie la fin du process.
                    for (int i = 0; i < 10 * 60; i++)
                    {
                        // Waits up to 600 one-second steps for 7za to end, reporting elapsed
                        // seconds after each step.
                        if (myProcess.HasExited)
                            break;
                        Thread.Sleep(1000);	// On le fait patienter une seconde
                        bgwDownloader.ReportProgress(i + 1, "uploading...");
                        // On cancel the 7za process is killed and the method returns without
                        // setting error, so RunWorkerCompleted closes through the enCours check.
                        if (!enCours)
                        {
                            myProcess.Kill();
                            myProcess.Close();
                            myProcess.Dispose();
                            myProcess = null;
                            return;
                        }
                    }
                }
                if (myProcess != null)
                {
                    // A process still running after the 600 s limit is killed without setting
                    // error. An exit code other than 0 becomes the error shown at completion.
                    if (!myProcess.HasExited)
                    {
                        myProcess.Kill();
                    }
                    else if (myProcess.ExitCode != 0)
                    {
                        error = "decompresseZip for " + filename + " error=exit code " + myProcess.ExitCode.ToString();
                    }
                    myProcess.Close();
                    myProcess.Dispose();
                    myProcess = null;
                }
            }
            catch (Exception e)
            {
                // A failed start, such as 7za.exe not being found, is turned into the message
                // shown by RunWorkerCompleted.
                if (e.Message != null)
                {
                    error = "decompresseZip for " + filename + " error=" + e.Message;
                }
            }
        }

        /// <summary>
        /// Runs a program from the given folder and polls for about 20.5 seconds (500 ms, then
        /// 100 checks of 200 ms). A process still running after that is waited for until it ends,
        /// and its exit code is never checked.
        /// </summary>
        public void startVCRedist(string name, string path, string param)
        {
            try
            {
                ProcessStartInfo myInfo = new ProcessStartInfo();
                myInfo.FileName = name;
                // An empty param leaves Arguments unset, so the program starts with no arguments.
                if (param != "")
                {
                    myInfo.Arguments = param;
                }
                // The working directory is set to the tvtools folder the program is run from.
                myInfo.WorkingDirectory = path;
                Process myProcess = null;
                myProcess = Process.Start(myInfo);
                // Ici la variable myProcess représente le processus lancé.
                if (myProcess != null)
                {
                    // On va attendre la fermeture du processus qui signifie la fin du process.
                    Thread.Sleep(500);
                    for (int i = 0; i < 100; i++)
                    {
                        if (myProcess.HasExited)
                            break;
                        Thread.Sleep(200);	// On le fait patienter un cinquième de seconde
                    }
                    myProcess.WaitForExit();
                }
                if (myProcess != null)
                {
                    myProcess.Close();
                    myProcess.Dispose();
                    myProcess = null;
                }
            }
            catch (Exception e)
            {
                // Overwrites any earlier message, so when several installers fail only the last
                // failure is reported.
                error = "error to install " + name + " error=" + e.Message;
            }
        }

        /// <summary>
        /// Starts a program from the given folder and returns at once; a start failure is stored in
        /// error.
        /// </summary>
        public void startTVTScheduler(string name, string path, string param)
        {
            try
            {
                ProcessStartInfo myInfo = new ProcessStartInfo();
                myInfo.FileName = name;
                if (param != "")
                {
                    myInfo.Arguments = param;
                }
                myInfo.WorkingDirectory = path;
                Process.Start(myInfo);
            }
            catch (Exception e)
            {
                error = "error to install " + name + " error=" + e.Message;
            }
        }


        #endregion

        /// <summary>
        /// Puts a shortcut named name.lnk on the user's desktop through the WScript shell COM
        /// object. An existing shortcut of that name is left as it is and not retargeted, and all
        /// failures are swallowed.
        /// </summary>
        void CreateShortcut(string name, string exeName, string path, string Description)
        {
            try
            {
                if (!System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\" + name + ".lnk"))
                {

                    object shDesktop = (object)"Desktop";
                    IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                    string shortcutAddress = (string)shell.SpecialFolders.Item(ref shDesktop) + "\\" + name + ".lnk";
                    IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutAddress);
                    shortcut.Description = Description;
                    shortcut.TargetPath = exeName;
                    shortcut.WorkingDirectory = path;
                    shortcut.Save();
                }
            }
            catch
            {

            }
        }

        void CreateShortcut2(string name, string exeName, string path, string Description)
        {
            try
            {
                // The file is always lancer.lnk, whatever name is passed. It goes in the Startup
                // folder, whose shortcuts Windows runs at logon. An existing lancer.lnk is kept,
                // and errors are swallowed.
                if (!System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Startup) + "\\lancer.lnk"))
                {

                    object shDesktop = (object)"Startup";
                    IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                    string shortcutAddress = (string)shell.SpecialFolders.Item(ref shDesktop) + "\\lancer.lnk";
                    IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutAddress);
                    shortcut.Description = Description;
                    shortcut.TargetPath = exeName;
                    shortcut.WorkingDirectory = path;
                    shortcut.Save();
                }
            }
            catch
            {

            }
        }

    }
}
