/*
 * Builds demo data for the single-plot chart: two hundred line series of random values, each
 * scaled against its own hidden Y axis. The view binds DisplaySeries and DisplayYAxes to one
 * surface and calls HideSecondarySeries and UnhideSecondarySeries around zoom-pan drags.
 * AddLineSeries fills both collections together, so the series and axis at the same position share
 * one id.
 */
using BrideBex.CaseViewerV2.Model;
using BrideBex.Helpers;
using SciChart.Charting.Model;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;


namespace BrideBex.CaseViewerV2.View.Charting
{
    /// <summary>
    /// A simple viewmodel to set the Simple Chart Viewer Window MVVM Data Source.
    /// </summary>
    public class CaseViewerChartListSinglePlotViewModel : ViewModel
    {
        /// <summary>
        /// Initialized here so the constructor can add to it. Setting the property later replaces
        /// the whole collection and raises a change notification.
        /// </summary>
        private ObservableCollection<IRenderableSeries> _displaySeries = new ObservableCollection<IRenderableSeries>();
        private AxisCollection _displayYAxes = new AxisCollection();

        /// <summary>
        /// A property which references a series colleciton, used to bind to the DataSeries of 
        /// a SciChartSurface
        /// </summary>
        public ObservableCollection<IRenderableSeries> DisplaySeries
        {
            get { return _displaySeries; }
            set
            {
                _displaySeries = value;
                RaisePropertyChanged("DisplaySeries");
            }
        }

        /// <summary>
        /// A property which references a list of axes for different Y units / scales, used to bind
        /// the YAxes collection of a SciChartSurface.
        /// </summary>
        public AxisCollection DisplayYAxes
        {
            get { return _displayYAxes; }
            set
            {
                _displayYAxes = value;
                RaisePropertyChanged("DisplayYAxes");
            }
        }

        public CaseViewerChartListSinglePlotViewModel()
        {

            DateTime start = new DateTime(2019, 1, 1, 12, 0, 0);
            DateTime end = new DateTime(2019, 1, 1, 14, 0, 0);

            // ToString("0000") produces labels "0000" to "0199". Each label is unique, which the
            // per-series axis ids need.
            for (int i = 0; i < 200; i++)
            {
                this.AddLineSeries(0, 10, start, end, i.ToString("0000"));
            }
        }

        /// <summary>
        /// The loop starts at 1, so the first series stays drawn and every later one gets a
        /// transparent stroke.
        /// </summary>
        public void HideSecondarySeries()
        {

            for (int i = 1; i < this.DisplaySeries.Count; i++)
            {
                this.DisplaySeries[i].Stroke = Colors.Transparent;
            }
        }

        /// <summary>
        /// Restores Blue, the same stroke AddLineSeries assigns, so hiding and then unhiding
        /// returns each series to how it was created.
        /// </summary>
        public void UnhideSecondarySeries()
        {
            for (int i = 1; i < this.DisplaySeries.Count; i++)
            {
                this.DisplaySeries[i].Stroke = Colors.Blue;
            }
        }

        private void AddLineSeries(double low, double high, DateTime start, DateTime end, string label)
        {
            XyDataSeries<DateTime, double> dataSeries = new XyDataSeries<DateTime, double>();

            Random rand = new Random(DateTime.Now.Millisecond);



            // resolution is 5 minutes.
            for (int i = 0; i < 50; i++)
            {
                // Fifty points five minutes apart cover 0 to 245 minutes after start. Y values
                // fall in [0, high) because NextDouble returns values in [0, 1).
                dataSeries.Append(start.AddMinutes(5 * i), rand.NextDouble() * high);
            }


            FastLineRenderableSeries lineSeries = new FastLineRenderableSeries()
            {
                DataSeries = dataSeries,
                Stroke = Colors.Blue
            };


            // The axis draws no labels, ticks or grid lines. It only gives this series a Y scale
            // of its own.
            NumericAxis yAxis = new NumericAxis()
            {
                Height = 50,
                AxisAlignment = SciChart.Charting.Visuals.Axes.AxisAlignment.Left,
                DrawMajorBands = false,
                DrawMajorGridLines = false,
                DrawMajorTicks = false,
                DrawMinorGridLines = false,
                DrawMinorTicks = false,
                AxisTitle = label,
                DrawLabels = false,
                Id = label
            };

            // Matching YAxisId to the axis Id makes the series use this axis instead of a default
            // one.
            lineSeries.YAxisId = label;


            this.DisplaySeries.Add(lineSeries);
            this.DisplayYAxes.Add(yAxis);
        }
    }
}
