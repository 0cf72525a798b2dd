/*
 * A user control whose code only loads its XAML-defined visuals.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrideBex.DataDiagnostics.Views
{
    public partial class WaitSpinner : UserControl
    {
        public WaitSpinner()
        {
            InitializeComponent();
        }
    }
}
