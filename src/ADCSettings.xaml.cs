/*
 * Dialog whose sliders send commands through the owning MainInterface window. Releasing the mouse
 * on the offset slider first recomputes a "range from" label on the owner, then sends the slider's
 * Tag followed by its value. The dead-band slider only sends. Owner must be a MainInterface before
 * any handler runs, because each handler casts it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace R525P_Interface
{
    /// <summary>
    /// Interaction logic for ADCSettings.xaml
    /// </summary>
    public partial class ADCSettings : Window
    {
        public ADCSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This fires on mouse release, so a drag sends one command rather than one per step, and
        /// keyboard changes to the slider send nothing. graphAnalog runs first, so the owner's
        /// label already shows the new offset when the command goes out.
        /// </summary>
        private void sliderOffset_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            graphAnalog();
            Slider slider = sender as Slider;
            // The command is the Tag's text followed by Value as formatted by ToString, so a Tag
            // of "X" with value 40 gives "X40".
            string command = slider.Tag + slider.Value.ToString();
            ((MainInterface)Owner).sendCommand(command);
        }

        /// <summary>
        /// Unlike the offset slider, this sends without touching any label on the owner.
        /// </summary>
        private void sliderADCDeadBand_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            Slider slider = sender as Slider;
            string command = slider.Tag + slider.Value.ToString();
            ((MainInterface)Owner).sendCommand(command);
        }

        /// <summary>
        /// Updates at most one of five labels on the owner, picked by viewableMode 0 to 4; any
        /// other mode changes nothing. Each case needs its owner text box to parse as a double and
        /// txtADCOffset to hold text. The label gets maxvalue - 1023 * maxvalue / (1023 - offset),
        /// rounded: a max of 100 with offset 23 gives 100 - 102.3 = -2.3, shown as -2.
        /// </summary>
        void graphAnalog()
        {
            double maxvalue, adcoffset;
            if (Double.TryParse(((MainInterface)Owner).textBoxMaxTorqueCurrent.Text, out maxvalue) && txtADCOffset.Text != "" && ((MainInterface)Owner).myDataProperty.viewableMode == 2)
            {
                adcoffset = sliderOffset.Value;
                ((MainInterface)Owner).lblCLTorqueRangeFrom.Content = Math.Round(maxvalue - 1023 * (maxvalue / (float)(1023 - adcoffset))).ToString();
            }
            if (Double.TryParse(((MainInterface)Owner).textBoxMaxCLVelocity.Text, out maxvalue) && txtADCOffset.Text != "" && ((MainInterface)Owner).myDataProperty.viewableMode == 3)
            {
                adcoffset = sliderOffset.Value;
                ((MainInterface)Owner).lblCLVelocityRangeFrom.Content = Math.Round(maxvalue - 1023 * (maxvalue / (float)(1023 - adcoffset))).ToString();
            }
            if (Double.TryParse(((MainInterface)Owner).textBoxMaxOLVelocity.Text, out maxvalue) && txtADCOffset.Text != "" && ((MainInterface)Owner).myDataProperty.viewableMode == 0)
            {
                adcoffset = sliderOffset.Value;
                ((MainInterface)Owner).lblOLVelocityRangeFrom.Content = Math.Round(maxvalue - 1023 * (maxvalue / (float)(1023 - adcoffset))).ToString();
            }
            if (Double.TryParse(((MainInterface)Owner).textBoxOLPosition.Text, out maxvalue) && txtADCOffset.Text != "" && ((MainInterface)Owner).myDataProperty.viewableMode == 1)
            {
                adcoffset = sliderOffset.Value;
                ((MainInterface)Owner).lblOLPositionRangeFrom.Content = Math.Round(maxvalue - 1023 * (maxvalue / (float)(1023 - adcoffset))).ToString();
            }
            if (Double.TryParse(((MainInterface)Owner).textBoxCLPosition.Text, out maxvalue) && txtADCOffset.Text != "" && ((MainInterface)Owner).myDataProperty.viewableMode == 4)
            {
                adcoffset = sliderOffset.Value;
                ((MainInterface)Owner).lblCLPositionRangeFrom.Content = Math.Round(maxvalue - 1023 * (maxvalue / (float)(1023 - adcoffset))).ToString();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnClose_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
