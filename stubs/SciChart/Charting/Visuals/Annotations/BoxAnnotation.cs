// Stand-in for the SciChart charting library (not the original).
// Annotations are plain WPF controls that hold their bounds; the stand-in draws nothing.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SciChart.Charting.Visuals.Annotations
{
    /// <summary>
    /// A box over the chart from (X1, Y1) to (X2, Y2), in data values. The bounds are dependency
    /// properties, so they can be bound.
    /// </summary>
    public class BoxAnnotation : Control
    {
        public static readonly DependencyProperty X1Property =
            DependencyProperty.Register("X1", typeof(object), typeof(BoxAnnotation), new PropertyMetadata(null));

        public static readonly DependencyProperty X2Property =
            DependencyProperty.Register("X2", typeof(object), typeof(BoxAnnotation), new PropertyMetadata(null));

        public static readonly DependencyProperty Y1Property =
            DependencyProperty.Register("Y1", typeof(object), typeof(BoxAnnotation), new PropertyMetadata(null));

        public static readonly DependencyProperty Y2Property =
            DependencyProperty.Register("Y2", typeof(object), typeof(BoxAnnotation), new PropertyMetadata(null));

        public object X1
        {
            get { return GetValue(X1Property); }
            set { SetValue(X1Property, value); }
        }

        public object X2
        {
            get { return GetValue(X2Property); }
            set { SetValue(X2Property, value); }
        }

        public object Y1
        {
            get { return GetValue(Y1Property); }
            set { SetValue(Y1Property, value); }
        }

        public object Y2
        {
            get { return GetValue(Y2Property); }
            set { SetValue(Y2Property, value); }
        }
    }

    /// <summary>
    /// The annotations of a surface.
    /// </summary>
    public class AnnotationCollection : ObservableCollection<BoxAnnotation>
    {
    }
}
