/*
 * Debug console window that forwards typed commands, upper-cased, to its owner's sendCommand.
 * Every handler casts Owner to MainInterface, so the window must be shown with such an owner set.
 * The console TextBox scrolls to its end on every text change to keep the newest output visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace R525P_Interface
{
    public partial class DebugWindow : Window
    {
        public DebugWindow()
        {
            InitializeComponent();
        }

        private void textBoxConsole_TextChanged(object sender, TextChangedEventArgs e)
        {
            (sender as TextBox).ScrollToEnd();
        }

        private void buttonClear_Click(object sender, RoutedEventArgs e)
        {
            ((MainInterface)Owner).myDataProperty.clearDebug();
        }

        private void buttonConnect_Click(object sender, RoutedEventArgs e)
        {
            ((MainInterface)Owner).myDataProperty.debugDialog = "";
        }

        private void buttonExecute_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag must reference the command TextBox, or this cast throws.
            TextBox currentTextBox = (TextBox)((Button)sender).Tag;
            // Input of one character or less is ignored, the same rule as the Enter key path
            // below.
            if (currentTextBox.Text.Length > 1)
            {
                string commandText = currentTextBox.Text;
                ((MainInterface)Owner).sendCommand(commandText.ToUpper());
            }

        }

        private void buttonRead_Click(object sender, RoutedEventArgs e)
        {
            ((MainInterface)Owner).updateValues();
        }

        private void onExecuteKeyDown(object sender, KeyEventArgs e)
        {

            if (e.Key == Key.Enter)
            {
                // Length of at least 2 matches the button's greater-than-1 check, so both paths
                // accept the same commands.
                if ((sender as TextBox).Text.Length >= 2)
                {
                    TextBox textInput = (TextBox)sender;
                    string commandText = textInput.Text;
                    ((MainInterface)Owner).sendCommand(commandText.ToUpper());

                }
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
