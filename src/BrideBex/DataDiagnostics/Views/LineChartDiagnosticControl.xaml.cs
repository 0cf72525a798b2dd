/*
 * A user control that only loads its XAML, paired with a view-model class that has no state or
 * behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrideBex.DataDiagnostics.Views
{
    public partial class LineChartDiagnosticControl : UserControl
    {
        public LineChartDiagnosticControl()
        {
            InitializeComponent();
        }
    }
    public class LineChartDiagnosticControl_ViewModel
    {
        public LineChartDiagnosticControl_ViewModel()
        {
        }
    }
}
