// Plain stand-in for the OxyPlot.Wpf plot controls, which no registry here serves.
// It only holds the values that the windows set; it draws nothing.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using OxyPlot.Axes;

[assembly: XmlnsDefinition("http://oxyplot.codeplex.com", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class Plot : Control
    {
        private readonly Collection<LinearAxis> axes = new Collection<LinearAxis>();
        private readonly Collection<LineSeries> series = new Collection<LineSeries>();

        public Collection<LinearAxis> Axes
        {
            get { return axes; }
        }

        public Collection<LineSeries> Series
        {
            get { return series; }
        }

        /// <summary>
        /// Empty in this stub, unlike OxyPlot.Wpf, which redraws the plot and rereads the series
        /// data when updateData is true.
        /// </summary>
        public void RefreshPlot(bool updateData)
        {
        }

        public void ResetAllAxes()
        {
        }
    }

    public class LinearAxis : FrameworkElement
    {
        public AxisPosition Position { get; set; }

        public double Minimum { get; set; }

        public double Maximum { get; set; }

        public double MajorStep { get; set; }
    }

    public class LineSeries : FrameworkElement
    {
        public IEnumerable ItemsSource { get; set; }

        public string Title { get; set; }
    }
}
