using System.Windows;
using System.Windows.Controls;

namespace R525P_Interface
{
    /// <summary>
    /// Interaction logic for FirmwareVersion.xaml
    /// </summary>
    public partial class FirmwareVersion : Window
    {
        public FirmwareVersion()
        {
            // Loads the XAML layout; named controls stay null until it runs.
            InitializeComponent();
        }
    }
}
