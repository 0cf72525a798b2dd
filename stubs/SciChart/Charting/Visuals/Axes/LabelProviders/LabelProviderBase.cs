// Stand-in for the SciChart charting library (not the original).
using System;

namespace SciChart.Charting.Visuals.Axes.LabelProviders
{
    /// <summary>
    /// Formats axis values as text. Subclasses override the formatting.
    /// </summary>
    public abstract class LabelProviderBase
    {
        /// <summary>
        /// The text of an axis label.
        /// </summary>
        public virtual string FormatLabel(IComparable dataValue)
        {
            return dataValue == null ? null : dataValue.ToString();
        }

        /// <summary>
        /// The text of a cursor label.
        /// </summary>
        public virtual string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }
    }
}
