/*
 * Dialog window whose buttons open the vendor web page and a support mail message through the
 * shell, and one closes the window.
 */
using System;
using System.Windows;
using System.Diagnostics;

namespace R525P_Interface
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
        }

        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("www.vendor.example");
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The mailto scheme makes the shell hand the address to the default mail client.
            String url = "mailto:" + "support@vendor.example";
            Process.Start(url);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
