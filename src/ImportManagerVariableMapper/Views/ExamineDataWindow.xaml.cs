/*
 * Code-behind for the sample data window; the constructor only loads the window's XAML-defined
 * controls.
 */
using System.Windows;
using System.Windows.Controls;

namespace ImportManagerVariableMapper.Views
{
    /// <summary>
    /// Interaction logic for SampleDataWindow.xaml
    /// </summary>
    public partial class SampleDataWindow : Window
    {
        public SampleDataWindow()
        {
            InitializeComponent();
        }
    }
}
