using System.Windows.Controls;

namespace BrideBex.DataDiagnostics.Views
{
    /// <summary>
    /// Shows a bar chart diagnostic's result; its bindings come from the hosting view model.
    /// </summary>
    public partial class BarChartDiagnosticControl : UserControl
    {
        public BarChartDiagnosticControl()
        {
            InitializeComponent();
        }
    }
}
