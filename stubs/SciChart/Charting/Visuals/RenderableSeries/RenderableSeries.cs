// Stand-in for the SciChart charting library (not the original).
// Renderable series are plain WPF controls that hold their data series and settings. The
// stand-in has no renderer: it never draws a series, so a hit test finds no point.
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Data.Model;
using SciChart.Drawing.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SciChart.Charting.Visuals.RenderableSeries
{
    /// <summary>
    /// The result of a hit test on a series: whether a point was hit, and which one.
    /// </summary>
    public class HitTestInfo
    {
        public bool IsHit { get; set; }

        public bool IsVerticalHit { get; set; }

        public int DataSeriesIndex { get; set; }
    }

    /// <summary>
    /// What a series gets to draw one render pass.
    /// </summary>
    public interface IRenderPassData
    {
        IPointSeries PointSeries { get; }

        ICoordinateCalculator<double> XCoordinateCalculator { get; }

        ICoordinateCalculator<double> YCoordinateCalculator { get; }
    }

    /// <summary>
    /// A series shown on a surface.
    /// </summary>
    public interface IRenderableSeries
    {
        Color Stroke { get; set; }

        IDataSeries DataSeries { get; set; }

        HitTestInfo HitTest(Point rawPoint, bool interpolate);

        HitTestInfo VerticalSliceHitTest(Point rawPoint, bool interpolate);

        SeriesInfo GetSeriesInfo(HitTestInfo hitTestInfo);
    }

    /// <summary>
    /// The members shared by all series. Stroke and DataSeries are dependency properties, so they
    /// can be bound.
    /// </summary>
    public abstract class BaseRenderableSeries : Control, IRenderableSeries
    {
        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Color), typeof(BaseRenderableSeries), new PropertyMetadata(default(Color)));

        public static readonly DependencyProperty DataSeriesProperty =
            DependencyProperty.Register("DataSeries", typeof(IDataSeries), typeof(BaseRenderableSeries), new PropertyMetadata(null));

        public Color Stroke
        {
            get { return (Color)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public IDataSeries DataSeries
        {
            get { return (IDataSeries)GetValue(DataSeriesProperty); }
            set { SetValue(DataSeriesProperty, value); }
        }

        /// <summary>
        /// The Id of the Y axis this series is drawn against.
        /// </summary>
        public string YAxisId { get; set; }

        public IPointMarker PointMarker { get; set; }

        public IPointMarker GetPointMarker()
        {
            return PointMarker;
        }

        /// <summary>
        /// Nothing is drawn, so no point is under the given position.
        /// </summary>
        public HitTestInfo HitTest(Point rawPoint, bool interpolate)
        {
            return new HitTestInfo();
        }

        /// <summary>
        /// Nothing is drawn, so no point is in the vertical slice at the given position.
        /// </summary>
        public HitTestInfo VerticalSliceHitTest(Point rawPoint, bool interpolate)
        {
            return new HitTestInfo();
        }

        /// <summary>
        /// Describes the point a hit test found in this series' data: its X and Y values and
        /// metadata at the hit index.
        /// </summary>
        public SeriesInfo GetSeriesInfo(HitTestInfo hitTestInfo)
        {
            SeriesInfo info = new SeriesInfo();
            info.RenderableSeries = this;
            info.DataSeriesIndex = hitTestInfo.DataSeriesIndex;
            if ((hitTestInfo.IsHit || hitTestInfo.IsVerticalHit) && DataSeries != null)
            {
                int i = hitTestInfo.DataSeriesIndex;
                info.XValue = (IComparable)DataSeries.XValues[i];
                info.YValue = (IComparable)DataSeries.YValues[i];
                info.PointMetadata = DataSeries.Metadata[i];
            }
            return info;
        }

        /// <summary>
        /// Draws one render pass. The stand-in has no renderer and never calls it; subclasses that
        /// override it call it first.
        /// </summary>
        protected virtual void Draw(IRenderContext2D renderContext, IRenderPassData renderPassData)
        {
        }
    }

    /// <summary>
    /// A series whose subclasses draw it themselves by overriding Draw.
    /// </summary>
    public class CustomRenderableSeries : BaseRenderableSeries
    {
    }

    /// <summary>
    /// A line series.
    /// </summary>
    public class FastLineRenderableSeries : BaseRenderableSeries
    {
    }

    /// <summary>
    /// A column (bar) series.
    /// </summary>
    public class FastColumnRenderableSeries : BaseRenderableSeries
    {
    }
}
