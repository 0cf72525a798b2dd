// Stand-in for the SciChart charting library (not the original).
using System;

namespace SciChart.Charting.Numerics.CoordinateCalculators
{
    /// <summary>
    /// Turns a data value into a screen coordinate during a render pass. Dates are taken as well.
    /// </summary>
    public interface ICoordinateCalculator<T>
    {
        double GetCoordinate(T dataValue);

        double GetCoordinate(DateTime dataValue);
    }
}
