/*
 * Lets the user review a grid of SourceVariablePremappingConflict rows, tick which ones to apply,
 * and close with a dialog result: true from Apply and false from Cancel, so a caller of ShowDialog
 * learns which button ended it. Select all and unselect all set ApplyChange on every row in the
 * grid; each grid item is cast to that conflict type, so the grid must hold only such rows.
 */
using ImportManagerVariableMapper.Data;
using System.Windows;
using System.Windows.Controls;

namespace ImportManagerVariableMapper.Views
{
    /// <summary>
    /// Interaction logic for CheckPremappingsWindow.xaml
    /// </summary>
    public partial class CheckPremappingsWindow : Window
    {
        public CheckPremappingsWindow()
        {
            InitializeComponent();
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (object item in PremappingGrid.Items)
            {
                (item as SourceVariablePremappingConflict).ApplyChange = true;
            }
        }

        private void UnselectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (object item in PremappingGrid.Items)
            {
                (item as SourceVariablePremappingConflict).ApplyChange = false;
            }
        }
    }
}
