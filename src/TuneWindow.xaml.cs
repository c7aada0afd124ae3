/*
 * Captures a two-phase waveform from the device through the owning MainInterface and plots it. The
 * trigger button clears both point lists and the running min/max, shows a progress window and
 * starts a background worker. The worker sends "SN", waits, then requests samples 0 to 127 for QA
 * and then QB. Each reply that reaches updateValues appends one point and widens the y bounds. On
 * completion the lists are bound to the series, the axes are scaled, and the real-time query
 * thread is restarted.
 */
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using OxyPlot;
using System.Windows.Controls.Primitives;
using System.Threading;

namespace R525P_Interface
{
    public partial class TuneWindow : Window
    {
        private ProgressWindow progressWindow;

        public List<DataPoint> itemSourcePhaseA = new List<DataPoint>();
        public List<DataPoint> itemSourcePhaseB = new List<DataPoint>();

        /// <summary>
        /// The bounds start inverted, so the first sample replaces both of them.
        /// </summary>
        private int yAxisMaximum = -1000000;
        private int yAxisMinimum = 1000000;

        /// <summary>
        /// Runs the sample requests off the UI thread so the progress window stays responsive.
        /// </summary>
        BackgroundWorker bgWorkerGetGraphData = new BackgroundWorker();

        public TuneWindow()
        {
            InitializeComponent();
            // The slider counts steps of 0.05 seconds, so a slider value of 4 shows "0.2".
            txtCaptureEvery.Text = (sliderCaptureEvery.Value * 0.05).ToString();
            bgWorkerGetGraphData.DoWork += bgWorkerGetGraphData_DoWork;
            bgWorkerGetGraphData.RunWorkerCompleted += bgWorkerGetGraphData_RunWorkerCompleted;
        }

        /// <summary>
        /// The TextBox Tag holds the command prefix. Text that is not an integer is ignored and
        /// nothing is sent.
        /// </summary>
        private void textBoxCurrent_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            int value;

            if (int.TryParse(tb.Text, out value))
            {
                String sCommand = (string)tb.Tag + value;
                ((MainInterface)Owner).sendCommand(sCommand);
            }
        }

        /// <summary>
        /// Points are added through Dispatcher.Invoke because txtCaptureEvery must be read on the
        /// UI thread. The x value is the sample index times the interval: with "0.2", the third
        /// sample (Count 2) lands at x 0.4. The min/max updates run on the caller's thread.
        /// </summary>
        public void updateValues(String command, int value)
        {
            if (command == "QA")
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    if(txtCaptureEvery.Text != "0")
                        itemSourcePhaseA.Add(new DataPoint(itemSourcePhaseA.Count * double.Parse(txtCaptureEvery.Text), value));
                    else
                        itemSourcePhaseA.Add(new DataPoint(itemSourcePhaseA.Count, value));
                }));
                if (value > yAxisMaximum)
                {
                    yAxisMaximum = value;
                }

                if (value < yAxisMinimum)
                {
                    yAxisMinimum = value;
                }
            }
            if (command == "QB")
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    if (txtCaptureEvery.Text != "0")
                        itemSourcePhaseB.Add(new DataPoint(itemSourcePhaseB.Count * double.Parse(txtCaptureEvery.Text), value));
                    else
                        itemSourcePhaseB.Add(new DataPoint(itemSourcePhaseB.Count, value));
                }));
                if (value > yAxisMaximum)
                {
                    yAxisMaximum = value;
                }

                if (value < yAxisMinimum)
                {
                    yAxisMinimum = value;
                }
            }
        }

        /// <summary>
        /// Keeps a fixed window 10 units wide: a scroll value of 30 shows 30 to 40.
        /// </summary>
        private void scrollBarPosition_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ScrollBar scrollBar = (ScrollBar)sender;
            double minimum = scrollBar.Value;

            linearAxisBottomPosition.Minimum = minimum;
            linearAxisBottomPosition.Maximum = minimum + 10;
        }

        private void textBoxVx_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            int value;

            // The command is sent only on Return, and only for integer text.
            if (e.Key == System.Windows.Input.Key.Return && int.TryParse(tb.Text, out value))
            {
                String sCommand = tb.Tag.ToString() + value;

                //Send command buffer
                ((MainInterface)Owner).sendCommand(sCommand);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the button stops a second capture from starting while the worker is busy.
            btnTrig.IsEnabled = false;

            itemSourcePhaseA.Clear();
            itemSourcePhaseB.Clear();
            yAxisMaximum = -1000000;
            yAxisMinimum = 1000000;

            myPositionPlot.ResetAllAxes();
            myPositionPlot.RefreshPlot(true);

            progressWindow = new ProgressWindow();
            progressWindow.Owner = this;
            progressWindow.Show();

            // Owner is passed as the argument so the worker thread reaches MainInterface through
            // e.Argument.
            bgWorkerGetGraphData.RunWorkerAsync(Owner);
        }

        /// <summary>
        /// Sending on mouse up sends only the final slider position, as the raw step count rather
        /// than seconds.
        /// </summary>
        private void sliderCaptureEvery_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            Slider slider = (Slider)sender;

            String sCommand = (string)slider.Tag + slider.Value;
            ((MainInterface)Owner).sendCommand(sCommand);
        }

        private void txtCaptureEvery_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Suppresses the hover tooltip, so the error tooltip appears only when
            // parseCaptureEvery opens it.
            e.Handled = true;
        }


        private void txtCaptureEvery_LostFocus(object sender, RoutedEventArgs e)
        {
            parseCaptureEvery((TextBox)sender, 0, 1);
        }

        private void txtCaptureEvery_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                parseCaptureEvery((TextBox)sender, 0, 1);
            }
        }

        /// <summary>
        /// Accepts values from min to max. On bad input it shows the tooltip and rewrites the text
        /// from the slider. Good input is turned into steps: 0.2 / 0.05 = 4 sends "CD4". The slider
        /// itself is not moved.
        /// </summary>
        private void parseCaptureEvery(TextBox tb, double min, double max)
        {
            Double result;
            bool success = Double.TryParse(tb.Text, out result);

            if (success == false || result < min || result > max)
            {
                //  wrong, show the tooltip
                (tb.ToolTip as ToolTip).PlacementTarget = txtCaptureEvery;
                (tb.ToolTip as ToolTip).IsOpen = true;

                //reset the binding, reset the wrong entry
                sliderCaptureEvery_ValueChanged(null, null);
            }
            else
            {
                String sCommand = "CD" + Math.Round(result / 0.05);

                ((MainInterface)Owner).sendCommand(sCommand);
            }
        }

        private void sliderCaptureEvery_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            txtCaptureEvery.Text = (sliderCaptureEvery.Value * 0.05).ToString();
        }

        private void txtCaptureEvery_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // This approach doesn't address the Enter Key Event being called when pressing the enter key.
            if (e.Text == "\r") return;

            // Cause the tooltip to close with every entry made into the textbox
            TextBox tb = (TextBox)sender;
            (tb.ToolTip as ToolTip).IsOpen = false;

            // Allow only numbers and one decimal point, block everything else
            string text = tb.Text;

            // Every non-digit is blocked first, then the checks below allow it back: a '-' only at
            // the start with none already present, and a '.' when none exists. Only the first
            // character of the input is checked.
            if (!char.IsDigit(e.Text[0]))
                e.Handled = true;

            if (e.Text[0] == '-' && tb.CaretIndex == 0 && !text.Contains('-'))
                e.Handled = false;

            if (e.Text[0] == '.' && !text.Contains('.'))
                e.Handled = false;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void bgWorkerGetGraphData_DoWork(object sender, DoWorkEventArgs e)
        {
            ((MainInterface)e.Argument).sendCommand("SN");

            // The 2-second pause separates the "SN" command from the sample queries that follow.
            Thread.Sleep(2000); //2 seconds

            // Requests indexes 0 to 127, 128 samples per phase, all A before any B.
            for (int i = 0; i <= 127; i++)
            {
                ((MainInterface)e.Argument).sendCommand("QA" + i);
            }

            for (int i = 0; i <= 127; i++)
            {
                ((MainInterface)e.Argument).sendCommand("QB" + i);
            }
        }

        /// <summary>
        /// Padding adds 10% of the range at each end. For example, min 100 and max 400 give a range
        /// of 300 and an axis from 40 to 460.
        /// </summary>
        private void bgWorkerGetGraphData_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            phaseA.ItemsSource = itemSourcePhaseA;
            phaseB.ItemsSource = itemSourcePhaseB;

            int yAxisRange = Math.Abs(yAxisMaximum - yAxisMinimum);

            yAxis.Maximum = yAxisMaximum + 0.1 * yAxisRange;
            yAxis.Minimum = yAxisMinimum - 0.1 * yAxisRange;

            // The x extent matches updateValues: index 127 times the interval, or 127 when the
            // interval is "0".
            if(txtCaptureEvery.Text != "0")
                linearAxisBottomPosition.Maximum = 127 * double.Parse(txtCaptureEvery.Text);
            else
                linearAxisBottomPosition.Maximum = 127;


            // A range of 0 leaves MajorStep unchanged.
            if (yAxisRange != 0)
            {
                // MajorStep is about a third of the range, rounded to tens, hundreds or thousands
                // by magnitude. A range of 300 gives 300/3/10 = 10, so a step of 100. A range of
                // 12 rounds to 0, so the step falls back to 1. Math.Round here uses banker's
                // rounding.
                if (yAxisRange < 500)
                {
                    if (Math.Round((yAxisRange / 3.0) / 10.0, 0) * 10 > 0)
                        yAxis.MajorStep = Math.Round((yAxisRange / 3.0) / 10.0, 0) * 10;
                    else
                        yAxis.MajorStep = 1;
                }

                if (yAxisRange >= 500 && yAxisRange < 10000)
                {
                    if (Math.Round((yAxisRange / 3.0) / 100.0, 0) * 100 > 0)
                        yAxis.MajorStep = Math.Round((yAxisRange / 3.0) / 100.0, 0) * 100;
                    else
                        yAxis.MajorStep = 1;
                }

                if (yAxisRange >= 10000)
                {
                    if (Math.Round((yAxisRange / 3.0) / 1000.0, 0) * 1000 > 0)
                        yAxis.MajorStep = Math.Round((yAxisRange / 3.0) / 1000.0, 0) * 1000;
                    else
                        yAxis.MajorStep = 1;
                }
            }

            Console.WriteLine("yAxis.Minimum= " + yAxis.Minimum);
            Console.WriteLine("yAxis.Maximum= " + yAxis.Maximum);

            // Putting the scroll bar at its maximum shows the last 10 units. With interval 0.2 the
            // axis ends at 25.4, so the view is 15.4 to 25.4 through
            // scrollBarPosition_ValueChanged.
            scrollBarPosition.Maximum = linearAxisBottomPosition.Maximum - 10;
            scrollBarPosition.Value = scrollBarPosition.Maximum;

            myPositionPlot.RefreshPlot(true);

            // After the progress window closes, the real-time query thread is restarted before the
            // button is enabled again.
            progressWindow.Close();

            //Reactivate RealTimeQueryThread
            ((MainInterface)Owner).StartRealTimeQueryThread();

            btnTrig.IsEnabled = true;
        }
    }
}
