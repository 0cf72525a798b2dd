// Stand-in for the SciChart charting library (not the original).
// A plain WPF control that holds the chart's parts; it draws no chart.
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SciChart.Charting.Visuals
{
    /// <summary>
    /// A chart surface as seen by its modifiers.
    /// </summary>
    public interface ISciChartSurface
    {
        ObservableCollection<IRenderableSeries> RenderableSeries { get; }
    }

    /// <summary>
    /// Holds the series, axes, modifier and annotations of one chart. Its content is an empty
    /// panel that stands for the plot area.
    /// </summary>
    public class SciChartSurface : ContentControl, ISciChartSurface
    {
        public static readonly DependencyProperty RenderableSeriesProperty =
            DependencyProperty.Register("RenderableSeries", typeof(ObservableCollection<IRenderableSeries>), typeof(SciChartSurface), new PropertyMetadata(null));

        public static readonly DependencyProperty ViewportManagerProperty =
            DependencyProperty.Register("ViewportManager", typeof(IViewportManager), typeof(SciChartSurface), new PropertyMetadata(null));

        private ChartModifierBase _chartModifier;

        /// <summary>
        /// The runtime licence key the application set. The stand-in only keeps it.
        /// </summary>
        internal static string RuntimeLicenseKey { get; private set; }

        /// <summary>
        /// Keeps the given licence key. The stand-in has no licence checks.
        /// </summary>
        public static void SetRuntimeLicenseKey(string key)
        {
            RuntimeLicenseKey = key;
        }

        public SciChartSurface()
        {
            RenderableSeries = new ObservableCollection<IRenderableSeries>();
            YAxes = new AxisCollection();
            Annotations = new AnnotationCollection();
            GridLinesPanel = new Grid();
            Content = GridLinesPanel;
        }

        public ObservableCollection<IRenderableSeries> RenderableSeries
        {
            get { return (ObservableCollection<IRenderableSeries>)GetValue(RenderableSeriesProperty); }
            set { SetValue(RenderableSeriesProperty, value); }
        }

        public IViewportManager ViewportManager
        {
            get { return (IViewportManager)GetValue(ViewportManagerProperty); }
            set { SetValue(ViewportManagerProperty, value); }
        }

        public IAxis XAxis { get; set; }

        public IAxis YAxis { get; set; }

        public AxisCollection YAxes { get; set; }

        public AnnotationCollection Annotations { get; set; }

        /// <summary>
        /// The modifier attached to this surface. Attaching it makes this surface its parent.
        /// </summary>
        public ChartModifierBase ChartModifier
        {
            get { return _chartModifier; }
            set
            {
                _chartModifier = value;
                if (value != null)
                {
                    value.ParentSurface = this;
                }
            }
        }

        /// <summary>
        /// The plot area, in whose coordinates hit tests are made.
        /// </summary>
        public Panel GridLinesPanel { get; private set; }
    }
}
