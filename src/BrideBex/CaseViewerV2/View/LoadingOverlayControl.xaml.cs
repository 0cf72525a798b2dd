using System.Windows;
using System.Windows.Controls;

namespace BrideBex.CaseViewerV2.View
{
    /// <summary>
    /// Interaction logic for LoadingOverlayControl.xaml
    /// </summary>
    public partial class LoadingOverlayControl : UserControl
    {
        public LoadingOverlayControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Backed by MessageProperty so it can be bound. It is null until a value is set or bound.
        /// </summary>
        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Message.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(LoadingOverlayControl), new UIPropertyMetadata(null));


    }
}
