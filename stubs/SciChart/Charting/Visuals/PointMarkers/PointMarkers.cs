// Stand-in for the SciChart charting library (not the original).
// Point markers hold their look; the stand-in has no renderer, so their drawing calls draw nothing.
using SciChart.Drawing.Common;
using System.Windows;
using System.Windows.Media;

namespace SciChart.Charting.Visuals.PointMarkers
{
    /// <summary>
    /// Draws a marker at each point of a batch.
    /// </summary>
    public interface IPointMarker
    {
        Color Stroke { get; set; }

        Color Fill { get; set; }

        void BeginBatch(IRenderContext2D context, Color? strokeColor, Color? fillColor);

        void MoveTo(IRenderContext2D context, double x, double y, int index);

        void EndBatch(IRenderContext2D context);
    }

    /// <summary>
    /// A round marker. Its size and opacity are the element's Width, Height and Opacity.
    /// </summary>
    public class EllipsePointMarker : FrameworkElement, IPointMarker
    {
        public Color Stroke { get; set; }

        public Color Fill { get; set; }

        public double StrokeThickness { get; set; }

        public bool AntiAliasing { get; set; }

        public void BeginBatch(IRenderContext2D context, Color? strokeColor, Color? fillColor)
        {
        }

        public void MoveTo(IRenderContext2D context, double x, double y, int index)
        {
        }

        public void EndBatch(IRenderContext2D context)
        {
        }
    }
}
