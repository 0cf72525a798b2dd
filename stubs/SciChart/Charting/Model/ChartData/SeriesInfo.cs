// Stand-in for the SciChart charting library (not the original).
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.RenderableSeries;
using System;

namespace SciChart.Charting.Model.ChartData
{
    /// <summary>
    /// The data point a hit test found: its values, its metadata, the series it belongs to and
    /// its index in that series' data.
    /// </summary>
    public class SeriesInfo
    {
        public IComparable XValue { get; set; }

        public IComparable YValue { get; set; }

        public IPointMetadata PointMetadata { get; set; }

        public IRenderableSeries RenderableSeries { get; set; }

        public int DataSeriesIndex { get; set; }
    }
}
