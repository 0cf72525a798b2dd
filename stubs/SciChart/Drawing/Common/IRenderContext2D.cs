// Stand-in for the SciChart charting library (not the original).
// The stand-in has no renderer: these are the drawing calls custom series make, with no implementation here.
using System.Windows;
using System.Windows.Media;

namespace SciChart.Drawing.Common
{
    /// <summary>
    /// A brush made by a render context.
    /// </summary>
    public interface IBrush2D
    {
    }

    /// <summary>
    /// The surface a series draws on during a render pass.
    /// </summary>
    public interface IRenderContext2D
    {
        IBrush2D CreateBrush(Color color, double opacity, bool? alphaBlend);

        void FillRectangle(IBrush2D brush, Point pt1, Point pt2);

        void DrawText(Rect dstBoundingRect, Color foreColor, float fontSize, string text, FontFamily fontFamily, FontWeight fontWeight, FontStyle fontStyle);
    }
}
