// Stand-in for the SciChart charting library (not the original).
using SciChart.Charting.Visuals.Axes;
using System.Collections.ObjectModel;

namespace SciChart.Charting.Model
{
    /// <summary>
    /// A list of axes, such as a surface's YAxes.
    /// </summary>
    public class AxisCollection : ObservableCollection<IAxis>
    {
    }
}
