/*
 * A custom series that draws every point of the current render pass as a 10-pixel light-blue
 * ellipse with a blue outline, on top of whatever the base series draws. The constructor sets the
 * marker. Draw maps each point's data values to pixels and places the marker there.
 */
using BrideBex.CaseViewerV2.Model;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using SciChart.Drawing.Common;
using System;
using System.Windows.Media;

namespace BrideBex.CaseViewerV2.View.Charting
{
    /// <summary>
    /// Defines a RenderableSeries which has a custom Draw method. 
    /// </summary>
    public class NoteSeries : CustomRenderableSeries
    {
        public NoteSeries()
        {
            EllipsePointMarker marker = new EllipsePointMarker()
            {
                Width = 10,
                Height = 10,
                StrokeThickness = 1,
                Fill = Colors.LightBlue,
                Stroke = Colors.Blue,
                AntiAliasing = true,
                Opacity = 1.0
            };
            this.PointMarker = marker;
        }

        protected override void Draw(IRenderContext2D renderContext, IRenderPassData renderPassData)
        {
            base.Draw(renderContext, renderPassData);
            IPointMarker pointMarker = this.GetPointMarker();
            // With no point marker, nothing is drawn beyond the base drawing.
            if (pointMarker != null)
            {
                IPointSeries pointSeries = renderPassData.PointSeries;
                ICoordinateCalculator<double> xCalc = renderPassData.XCoordinateCalculator;
                ICoordinateCalculator<double> yCalc = renderPassData.YCoordinateCalculator;

                // The MoveTo calls sit between BeginBatch and EndBatch so that all markers are
                // drawn as one batch.
                pointMarker.BeginBatch(renderContext, pointMarker.Stroke, pointMarker.Fill);

                double prevX = Double.MinValue;
                for (int i = 0; i < pointSeries.Count; i++)
                {
                    double x = xCalc.GetCoordinate(pointSeries.XValues[i]);
                    double y = yCalc.GetCoordinate(pointSeries.YValues[i]);
                    // Indexes maps the render-pass point back to its index in the full data
                    // series. The marker receives that index along with the pixel position.
                    int index = pointSeries.Indexes[i];
                    pointMarker.MoveTo(renderContext, x, y, index);
                    prevX = x;
                }

                pointMarker.EndBatch(renderContext);
            }
        }
    }
}
