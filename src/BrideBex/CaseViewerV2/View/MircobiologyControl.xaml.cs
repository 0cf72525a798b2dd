/*
 * Code-behind for the microbiology view, which only loads its XAML and has no handlers of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrideBex.CaseViewerV2.View
{
    /// <summary>
    /// Interaction logic for MicrobiologyControl.xaml
    /// </summary>
    public partial class MicrobiologyControl : UserControl
    {
        public MicrobiologyControl()
        {
            InitializeComponent();
        }
    }
}
