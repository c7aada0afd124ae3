using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using OxyPlot;
using OxyPlot.Wpf;

using System.Threading;

namespace R525P_Interface
{
    /// <summary>
    /// Interaction logic for GraphForce.xaml
    /// </summary>
    public partial class GraphForce : Window
    {
        /// <summary>
        /// Null until the first Start click creates it. The closing handler checks for null before
        /// stopping and disposing it.
        /// </summary>
        public System.Threading.Timer myTimerCF;
        public List<DataPoint> itemSourceForce = new List<DataPoint>();
        public bool graphOn = false;
        public bool clickedOneTime = false;
        /// <summary>
        /// Start at opposite extremes so the first CF sample sets both bounds. Stop_Graphing
        /// restores these values.
        /// </summary>
        private int yAxisMaximum = int.MinValue;
        private int yAxisMinimum = int.MaxValue;

        /// <summary>
        /// Class Constructor
        /// </summary>
        public GraphForce()
        {
            InitializeComponent();

            lineSeriesForce.ItemsSource = itemSourceForce;
        }

        /// <summary>
        /// Empties the OxyPlot Graph.
        /// </summary>
        private void Stop_Graphing(object sender, RoutedEventArgs e)
        {
            itemSourceForce.Clear();
            linearAxisBottomForce.Maximum = 100;
            linearAxisBottomForce.Minimum = 0;
            yAxis.Minimum = 0;
            yAxis.Maximum = 100;
            yAxis.MajorStep = 50;
            yAxisMaximum = int.MinValue;
            yAxisMinimum = int.MaxValue;
            buttonStart.Content = "Start";
            graphOn = false;
        }

        /// <summary>
        /// Calls the Stop_Graphing function when the graphing window is closed.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // The timer is halted separately in winForceGraph_Closing, which runs before this.
            Stop_Graphing(null, null);
            base.OnClosed(e);
        }

        /// <summary>
        /// Not used.
        /// </summary>
        public void updateValues(string command, int value)
        {
            
        }



        /// <summary>
        /// This function occurs from clicking the "Start" button in the Force window. The function uses a mutlithreaded timer to continuously update the OxyPlot Graph. The graph updates chronologically as denoted by the axes.
        /// </summary>
        private void Start_Graphing(object sender, RoutedEventArgs e)
        {
            // Only the first click builds the timer. Later clicks just toggle graphOn and restart
            // the period, so while paused the timer still fires and each tick returns without
            // adding a point.
            if (clickedOneTime == false)
            {
                myTimerCF = new System.Threading.Timer((_) =>
                {
                    // The callback arrives on a thread-pool thread, so every list and axis access
                    // is marshalled to the UI thread.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (graphOn == true)
                        {
                            int cf = ((MainInterface)Owner).myDataProperty.CF; // Get CF.
                            itemSourceForce.Add(new DataPoint(itemSourceForce.Count, cf)); // Put CF on the graph.

                            // Here are lots of conditional checks to make sure that the graphing axes are appropriate for the plots (i.e range from 1 - 100, 2 - 200, 3 - 300, etc).
                            if (cf > yAxisMaximum)
                            {
                                yAxisMaximum = cf;
                            }
                            if (cf < yAxisMinimum)
                            {
                                yAxisMinimum = cf;
                            }
                            // Adds 20% headroom away from zero for positive values and toward zero
                            // for negative ones. A maximum of 200 gives 240, and -200 gives -160.
                            if (yAxisMaximum >= 0)
                                yAxis.Maximum = yAxisMaximum + .2 * yAxisMaximum;
                            else
                                yAxis.Maximum = yAxisMaximum - .2 * yAxisMaximum;

                            // Applies the same 20% outward margin below: a minimum of 50 gives 40,
                            // and -50 gives -60.
                            if (yAxisMinimum >= 0)
                                yAxis.Minimum = yAxisMinimum - .2 * yAxisMinimum;
                            else
                                yAxis.Minimum = yAxisMinimum + .2 * yAxisMinimum;

                            // After more than 100 points, we will want to make the graph "move" so that it follows the Force Channel.
                            // NOTE: If this section is left out, OxyPlot will slow down execution after the 600th point is placed because the x-axis will be too dense.
                            if (itemSourceForce.Count > 100)
                            {
                                // Keeps a 100-sample window ending at the newest point, e.g. 250
                                // points show 150 to 250.
                                linearAxisBottomForce.Minimum = itemSourceForce.Count - 100;
                                linearAxisBottomForce.Maximum = Math.Max(10, itemSourceForce.Count);
                            }
                            // Want to round the y-axis maxmum and minmum so that we get a step size that is a multiple of 10 int values.
                            int steps = (int)Math.Round(Math.Abs(yAxis.Maximum - yAxis.Minimum));
                            // Skipped when the padded range rounds to 0, as when every sample is
                            // 0, leaving the last step. Otherwise the step is range / 3 rounded to
                            // 10, 100 or 1000: 300 gives 100, 900 gives 300 and 30000 gives 10000.
                            // A range of 12 rounds to 0, so the step falls back to 1.
                            if (steps != 0)
                            {
                                if (steps < 500)
                                {
                                    if(Math.Round((steps / 3.0 / 10.0), 0) * 10 > 0)
                                        yAxis.MajorStep = Math.Round((steps / 3.0 / 10.0), 0) * 10;
                                    else
                                        yAxis.MajorStep = 1;
                                }
                                if (steps >= 500 && steps < 10000)
                                {
                                    if (Math.Round((steps / 3.0 / 100.0), 0) * 100 > 0)
                                        yAxis.MajorStep = Math.Round((steps / 3.0 / 100.0), 0) * 100;
                                    else
                                        yAxis.MajorStep = 1;
                                }
                                if (steps >= 10000)
                                {
                                    if (Math.Round((steps / 3.0 / 1000.0), 0) * 1000 > 0)
                                        yAxis.MajorStep = Math.Round((steps / 3.0 / 1000.0), 0) * 1000;
                                    else
                                        yAxis.MajorStep = 1;
                                }
                            }
                            // Do not remove below. Though redundant, a refresh needs to be called.
                            // NOTE: This next line refreshes the OxyPlot Graph for every item change. 
                            myForcePlot.RefreshPlot(true);
                        }
                    }));
                });
            }
            // The user input which changes the text of the "Start" button and the current functionality of the button.
            if ((string)buttonStart.Content == "Pause")
            {
                // "Pause" on the button means graphing is running, so this branch pauses it.
                buttonStart.Content = "Start";
                graphOn = false;
            }
            else
            {

                // The timer starts immediately. The "450" means the refresh rate is 450 milliseconds.
                myTimerCF.Change(0, 450);
                buttonStart.Content = "Pause";
                graphOn = true;
            }
            clickedOneTime = true;

        }
        /// <summary>
        /// Not used.
        /// </summary>
        private void scrollBarForce_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Shows a 10-sample window starting at the scroll value, e.g. 35 gives 35 to 45.
            double i = ((ScrollBar)sender).Value;
            linearAxisBottomForce.Minimum = i;
            linearAxisBottomForce.Maximum = i + 10;
        }

        private void winForceGraph_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Setting both times to Infinite halts further ticks before the timer is disposed.
            if (myTimerCF != null)
            {
                myTimerCF.Change(Timeout.Infinite, Timeout.Infinite);
                myTimerCF.Dispose();
            }
        }
    }
}
