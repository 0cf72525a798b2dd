// Stand-in for the SciChart charting library (not the original).
using System.Windows;

namespace SciChart.Core.Extensions
{
    /// <summary>
    /// Helpers over WPF elements.
    /// </summary>
    public static class ElementExtensions
    {
        /// <summary>
        /// Measures the element with unlimited room and arranges it at its desired size, so
        /// DesiredSize and ActualWidth/ActualHeight are set without the element being shown.
        /// </summary>
        public static void MeasureArrange(this UIElement element)
        {
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            element.Arrange(new Rect(element.DesiredSize));
        }
    }
}
