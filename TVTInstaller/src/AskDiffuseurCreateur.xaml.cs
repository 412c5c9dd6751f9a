/*
 * Modal choice dialog that records the user's pick in the public field com and then closes, so the
 * caller reads com after ShowDialog returns.
 */
using System.Windows;
using System.Windows.Controls;

namespace TVTInstaller
{
    /// <summary>
    /// Logique d'interaction pour AskDiffuseurCreateur.xaml
    /// </summary>
    public partial class AskDiffuseurCreateur : Window
    {
        /// <summary>
        /// Stays 0 when the window closes by Escape or fermer; clientLourdClick sets 1 and
        /// diffuseurClick sets 2. MainWindow treats 0 as cancel and 2 as diffuseur mode.
        /// </summary>
        public int com = 0;
        public string res = null;

        public AskDiffuseurCreateur(string windowTitle, string title, string defaultText)
        {
            InitializeComponent();
            this.Title = windowTitle;
        }

        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // Escape closes without touching com, so it counts as a cancel.
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                Close();
            }

        }

        void fermer(object sender, RoutedEventArgs e)
        {
            Close();
        }


        void clientLourdClick(object sender, RoutedEventArgs e)
        {
            com = 1;
            Close();
        }

        void diffuseurClick(object sender, RoutedEventArgs e)
        {
            com = 2;
            Close();
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateLayout();
        }

    }
}
