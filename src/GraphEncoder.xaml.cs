/*
 * Plots the QE reading from the owner's data object as a scrolling line chart. The first press of
 * the start button creates a thread-pool timer. Each tick marshals to the UI thread through the
 * dispatcher and, while graphOn is set, appends a point. It then widens the Y axis to the smallest
 * and largest values seen plus a margin, keeps the latest 100 samples in view and picks a rounded
 * major step. Pause only clears graphOn, so ticks keep firing but do nothing. Stopping resets the
 * data and axes, and closing also halts and disposes the timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

namespace R525P_Interface
{
    public partial class GraphEncoder : Window 
    {
        public MainInterface _parentClass;

        /// <summary>
        /// Bound as the series source; each point's X value is its index, so clearing the list
        /// restarts the X axis at zero.
        /// </summary>
        public List<OxyPlot.DataPoint> itemSourceEncoder = new List<OxyPlot.DataPoint>();
        public Timer myTimerQE;
        public bool graphOn = false;
        public bool clickedOneTime = false;

        /// <summary>
        /// These start inverted so the first sample sets both extremes.
        /// </summary>
        private int yAxisMaximum = int.MinValue;
        private int yAxisMinimum = int.MaxValue;

        public GraphEncoder()
        {
            InitializeComponent();

            lineSeriesEncoder.ItemsSource = itemSourceEncoder;
        }

        private void Stop_Graphing(object sender, RoutedEventArgs e)
        {
            itemSourceEncoder.Clear();

            linearAxisBottomEncoder.Maximum = 100;
            linearAxisBottomEncoder.Minimum = 0;
            yAxis.Minimum = 0;
            yAxis.Maximum = 100;
            yAxis.MajorStep = 50;
            // Reset to the sentinels so the next run's first point sets both bounds again; this
            // does not stop the timer.
            yAxisMaximum = int.MinValue;
            yAxisMinimum = int.MaxValue;
            buttonStart.Content = "Start";
            graphOn = false;
        }
        
        protected override void OnClosed(EventArgs e)
        {
            Stop_Graphing(null, null);

            base.OnClosed(e);
        }

        public void updateValues(String command, int value)
        {
        }

        private void Start_Graphing(object sender, RoutedEventArgs e)
        {
            // The timer is built only on the first click; later clicks reuse it through Change.
            if (!clickedOneTime)
            {
                myTimerQE = new Timer((object state) =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (graphOn)
                        {
                            // The owner must be a MainInterface.
                            int value = ((MainInterface)this.Owner).myDataProperty.QE;
                            itemSourceEncoder.Add(new OxyPlot.DataPoint(itemSourceEncoder.Count, value));

                            //support changing range on Y axis
                            if (value > yAxisMaximum) { yAxisMaximum = value; }
                            if (value < yAxisMinimum) { yAxisMinimum = value; }

                            // Each bound moves away from zero by 20 percent of its own value: a
                            // maximum of 50 gives 60, a maximum of -50 gives -40, a minimum of -50
                            // gives -60, and a minimum of 50 gives 40.
                            if (yAxisMaximum >= 0) yAxis.Maximum = yAxisMaximum + (0.2 * yAxisMaximum);

                            if (yAxisMaximum < 0) yAxis.Maximum = yAxisMaximum - (0.2 * yAxisMaximum);

                            if (yAxisMinimum < 0) yAxis.Minimum = yAxisMinimum + (0.2 * yAxisMinimum);

                            if (yAxisMinimum >= 0) yAxis.Minimum = yAxisMinimum - (0.2 * yAxisMinimum);

                            //to 100 for range only to keep overview on the full graph
                            if (itemSourceEncoder.Count > 100)
                            {
                                // Past 100 points, only the latest 100 are shown; for example, 150
                                // points give an X range of 50 to 150.
                                linearAxisBottomEncoder.Minimum = itemSourceEncoder.Count - 100;
                                linearAxisBottomEncoder.Maximum = Math.Max(10, itemSourceEncoder.Count);
                            }

                            //set values of y axis steps according to the magnitude
                            int yAxisRange = (int)Math.Round(Math.Abs(yAxis.Maximum - yAxis.Minimum));

                            if (yAxisRange != 0)
                            {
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

                            myEncoderPlot.RefreshPlot(true);
                        }
                    }));
                });
            }

            // The button text doubles as state: Pause means the graph is currently running.
            if ((String)buttonStart.Content == "Pause")
            {
                buttonStart.Content = "Start"; graphOn = false;
            }
            else
            {
                // Fires the first tick at once and then every 450 ms.
                myTimerQE.Change(0, 450);
                buttonStart.Content = "Pause";
                graphOn = true;
            }

            clickedOneTime = true;
        }

        private void scrollBarEncoder_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (myTimerQE != null)
            {
                // Callbacks are halted before the timer is disposed.
                myTimerQE.Change(Timeout.Infinite, Timeout.Infinite);
                myTimerQE.Dispose();
            }
        }
    }
}
