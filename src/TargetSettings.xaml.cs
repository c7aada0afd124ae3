/*
 * Dialog that sends commands to the owning MainInterface window. Buttons send their Tag text
 * unchanged, and target text boxes send their Tag followed by the typed integer. Keyboard input is
 * filtered as it arrives, and the full text is checked on Enter or when focus leaves. A failed
 * check shows the box's tooltip instead of sending.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace R525P_Interface
{
    /// <summary>
    /// Interaction logic for TargetSettings.xaml
    /// </summary>
    public partial class TargetSettings : Window
    {
        public TargetSettings()
        {
            InitializeComponent();
        }

        private void send_command_on_press(object sender, RoutedEventArgs e)
        {
            string command = ((FrameworkElement)sender).Tag.ToString();

            ((MainInterface)Owner).sendCommand(command);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Lets through Enter and digits, plus a single minus sign typed at the start of a box that
        /// holds none; anything else is marked handled and dropped. Typing also closes any error
        /// tooltip left from the last check.
        /// </summary>
        private void txtSetTarget_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (e.Text == "\r")
                return;
            TextBox tb = (TextBox)sender;
            (tb.ToolTip as ToolTip).IsOpen = false;
            string s = tb.Text;
            if (!char.IsDigit(e.Text[0]))
                e.Handled = true;
            if (e.Text[0] == '-' && tb.CaretIndex == 0 && !s.Contains('-'))
                e.Handled = false;
        }

        /// <summary>
        /// Text that doesn't parse, including out-of-range input like 2147483648, shows the message
        /// and resets the text from its binding source without sending. Otherwise a Tag of "T" with
        /// text "-250" sends "T-250".
        /// </summary>
        void parseSetTarget(TextBox tb)
        {
            int result;
            bool isValid = int.TryParse(tb.Text, out result);

            if (!isValid)
            {
                ((tb.ToolTip as ToolTip).Content as TextBlock).Text = "Invalid Value. Must be between " + int.MinValue + " and " + int.MaxValue;
                (tb.ToolTip as ToolTip).PlacementTarget = tb;
                (tb.ToolTip as ToolTip).IsOpen = true;
                tb.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
                return;
            }
            string command = (tb.Tag as string) + result;
            ((MainInterface)Owner).sendCommand(command);
        }

        private void txtSetTarget_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {

                parseSetTarget((TextBox)sender);
            }
        }

        private void txtSetTarget_LostFocus(object sender, RoutedEventArgs e)
        {
            parseSetTarget((TextBox)sender);
        }

        /// <summary>
        /// Marking the event handled stops the tooltip from opening on hover, so it appears only
        /// when parseSetTarget opens it.
        /// </summary>
        private void txtSetTarget_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            e.Handled = true;
        }
    }
}
