/*
 * Main navigation window that logs an empty debug line and an entry message, then loads its XAML
 * on construction, and logs again before closing when quitPropre is called.
 */
using System;
using System.Windows;
using Microsoft.Win32;
using System.Xml.XPath;
using System.Windows.Controls;
using System.IO.Compression;
using System.Windows.Threading;
using System.Runtime.Versioning;
using System.ServiceProcess;
using System.Windows.Navigation;
using System.Configuration.Install;




namespace TVTSchedulerServiceParam
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : NavigationWindow
    {
        /// <summary>
        /// Running App instance, set once in the constructor and used for every debug message this
        /// window writes.
        /// </summary>
        public App myApp;

        public MainWindow()
        {
            myApp = Application.Current as App;
            myApp.AjouteDebug(0, "");
            myApp.AjouteDebug(0, "Enter application");
            // Entry is logged before the XAML markup is loaded.
            InitializeComponent();
        }

        public void quitPropre()
        {
            // Logged before Close so the message is written while the window is still open.
            myApp.AjouteDebug(0, "quit application");
            this.Close();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
        }
    }
}
