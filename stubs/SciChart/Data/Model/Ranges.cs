// Stand-in for the SciChart charting library (not the original).
// Axis ranges: plain data that keep the bounds they are given.
using System;

namespace SciChart.Data.Model
{
    /// <summary>
    /// A range that an axis can show.
    /// </summary>
    public interface IRange
    {
    }

    /// <summary>
    /// A range with typed bounds.
    /// </summary>
    public interface IRange<T> : IRange
    {
        T Min { get; set; }

        T Max { get; set; }
    }

    /// <summary>
    /// A range of doubles. Settable from XAML through the parameterless constructor.
    /// </summary>
    public class DoubleRange : IRange<double>
    {
        public DoubleRange()
        {
        }

        public DoubleRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; set; }

        public double Max { get; set; }
    }

    /// <summary>
    /// A range of dates.
    /// </summary>
    public class DateRange : IRange<DateTime>
    {
        public DateRange(DateTime min, DateTime max)
        {
            Min = min;
            Max = max;
        }

        public DateTime Min { get; set; }

        public DateTime Max { get; set; }
    }
}
