using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;
using System.Collections.Generic;

namespace BrideBex.DataDiagnostics.Helpers
{
    /// <summary>
    /// Labels a bar chart's X axis with each bar's category text; values without a category get
    /// no label.
    /// </summary>
    public class CategoryLabelProvider : LabelProviderBase
    {
        public Dictionary<double, string> LabelProviderDictionary { get; set; }

        public override string FormatLabel(IComparable dataValue)
        {
            string label;
            if (LabelProviderDictionary != null && dataValue != null && LabelProviderDictionary.TryGetValue(Convert.ToDouble(dataValue), out label))
                return label;
            return "";
        }
    }
}
