using System.Windows;
using System.Windows.Controls;

namespace R525P_Interface
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window
    {
        public ProgressWindow()
        {
            // Must run first; named XAML elements stay null until this loads them.
            InitializeComponent();
        }
    }
}
