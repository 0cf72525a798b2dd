/*
 * A user control whose code does nothing but load its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrideBex.DataDiagnostics.Views
{
    public partial class DummyDiagnosticControl : UserControl
    {
        public DummyDiagnosticControl()
        {
            InitializeComponent();
        }
    }
}
