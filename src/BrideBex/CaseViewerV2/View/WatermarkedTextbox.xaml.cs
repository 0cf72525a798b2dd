/*
 * A TextBox subclass that adds two dependency properties, Watermark text (default null) and
 * WatermarkColor (default gray brush), so both can be bound or styled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrideBex.CaseViewerV2.View
{
    /// <summary>
    /// Interaction logic for WatermarkedTextbox.xaml
    /// </summary>
    public partial class WatermarkedTextBox : TextBox
    {
        public WatermarkedTextBox()
        {
            InitializeComponent();
        }

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register("Watermark", typeof(string), typeof(WatermarkedTextBox), new UIPropertyMetadata(null));

        public Brush WatermarkColor
        {
            get => (Brush)GetValue(WatermarkColorProperty); set => SetValue(WatermarkColorProperty, value);
        }

        /// <summary>
        /// Brushes.Gray is a frozen, shared brush, so every instance that leaves this property
        /// unset uses the same brush object.
        /// </summary>
        public static readonly DependencyProperty WatermarkColorProperty =
            DependencyProperty.Register("WatermarkColor", typeof(Brush), typeof(WatermarkedTextBox), new UIPropertyMetadata(Brushes.Gray));






    }
}
