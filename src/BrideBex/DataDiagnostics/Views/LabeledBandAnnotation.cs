/*
 * Extends the charting library's box annotation with one string dependency property that templates
 * can bind to as a label.
 */
using SciChart.Charting.Visuals.Annotations;
using System.Windows;

namespace BrideBex.DataDiagnostics.Views
{
    public class LabeledBandAnnotation : BoxAnnotation
    {
        /// <summary>
        /// If the label is never set, reading it returns the text registered as the metadata
        /// default.
        /// </summary>
        public static readonly DependencyProperty BackgroundLabelProperty =
        DependencyProperty.Register("BackgroundLabel", typeof(string), typeof(LabeledBandAnnotation),
                                    new PropertyMetadata("Hello"));

        public string BackgroundLabel
        {
            get { return (string)GetValue(BackgroundLabelProperty); }
            set { SetValue(BackgroundLabelProperty, value); }
        }
    }
}
