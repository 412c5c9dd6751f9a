/*
 * Modal one-line text prompt. The constructor fills the label and the box with the default text,
 * and OK or Return stores the trimmed text in res with com set to 1. Any other way of closing
 * leaves com at 0 and res null, which the caller treats as cancel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TVTInstaller
{
    /// <summary>
    /// Logique d'interaction pour AskOneString.xaml
    /// </summary>
    public partial class AskOneString : Window
    {
        public int com = 0;
        public string res = null;

        public AskOneString(string windowTitle, string title, string defaultText)
        {
            InitializeComponent();
            TitleBox.Text = title;
            TextBox.Text = defaultText;
            this.Title = windowTitle;
            // Selecting the whole default lets the first keystroke replace it rather than append
            // to it.
            TextBox.SelectAll();
            TextBox.Focus();
        }

        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            if (e.Key == System.Windows.Input.Key.Escape)
            {
                Close();
            }

        }

        void fermer(object sender, RoutedEventArgs e)
        {
            Close();
        }

        void fermerOK(object sender, RoutedEventArgs e)
        {
            // Trim drops outer spaces, so "  d:\apps  " is stored as "d:\apps".
            res = TextBox.Text.Trim();
            com = 1;
            Close();
        }

        void textboxKeyDown(object sender, KeyEventArgs e)
        {
            // Return confirms exactly like the OK handler, so one typed line can be accepted
            // without the mouse.
            if (e.Key == Key.Return)
            {
                res = TextBox.Text.Trim();
                com = 1;
                Close();
            }
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateLayout();
        }

    }
}
