// Stand-in for the SciChart charting library (not the original).
using System.Collections.Generic;

namespace SciChart.Data.Model
{
    /// <summary>
    /// The points of one render pass. Indexes maps each point back to its index in the data series.
    /// </summary>
    public interface IPointSeries
    {
        int Count { get; }

        IList<double> XValues { get; }

        IList<double> YValues { get; }

        IList<int> Indexes { get; }
    }
}
