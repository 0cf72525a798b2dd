// Stand-in for the SciChart charting library (not the original).
// Axes are plain WPF controls that hold their settings; they draw nothing.
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;
using System.Windows;
using System.Windows.Controls;

namespace SciChart.Charting.Visuals.Axes
{
    /// <summary>
    /// The side of the chart an axis sits on.
    /// </summary>
    public enum AxisAlignment
    {
        Default,
        Left
    }

    /// <summary>
    /// When an axis fits its range to the data.
    /// </summary>
    public enum AutoRange
    {
        Default,
        Never
    }

    /// <summary>
    /// An axis of a chart.
    /// </summary>
    public interface IAxis
    {
    }

    /// <summary>
    /// The settings shared by all axes. VisibleRange and LabelProvider are dependency properties,
    /// so they can be bound.
    /// </summary>
    public abstract class AxisBase : Control, IAxis
    {
        public static readonly DependencyProperty VisibleRangeProperty =
            DependencyProperty.Register("VisibleRange", typeof(IRange), typeof(AxisBase), new PropertyMetadata(null));

        public static readonly DependencyProperty LabelProviderProperty =
            DependencyProperty.Register("LabelProvider", typeof(LabelProviderBase), typeof(AxisBase), new PropertyMetadata(null));

        public IRange VisibleRange
        {
            get { return (IRange)GetValue(VisibleRangeProperty); }
            set { SetValue(VisibleRangeProperty, value); }
        }

        public LabelProviderBase LabelProvider
        {
            get { return (LabelProviderBase)GetValue(LabelProviderProperty); }
            set { SetValue(LabelProviderProperty, value); }
        }

        /// <summary>
        /// The fractions of the range added below (Min) and above (Max) the data.
        /// </summary>
        public IRange<double> GrowBy { get; set; }

        public AutoRange AutoRange { get; set; }

        public AxisAlignment AxisAlignment { get; set; }

        public string AxisTitle { get; set; }

        public string Id { get; set; }

        public bool DrawMajorBands { get; set; }

        public bool DrawMajorGridLines { get; set; }

        public bool DrawMajorTicks { get; set; }

        public bool DrawMinorGridLines { get; set; }

        public bool DrawMinorTicks { get; set; }

        public bool DrawLabels { get; set; }

        public bool ShowMajorGridLines { get; set; }
    }

    /// <summary>
    /// An axis of numbers.
    /// </summary>
    public class NumericAxis : AxisBase
    {
    }

    /// <summary>
    /// An axis of dates and times.
    /// </summary>
    public class DateTimeAxis : AxisBase
    {
    }
}
