/*
 * Shows import candidates for confirmation and reports the choice through ImportConfirmed, which
 * starts false and becomes true only when Confirm closes the window; Cancel leaves it false.
 */
using System.Windows;
using System.Windows.Controls;

namespace ImportManagerVariableMapper.Views
{
    /// <summary>
    /// Interaction logic for ImportConfirmationWindow.xaml
    /// </summary>
    public partial class ImportConfirmationWindow : Window
    {
        public bool ImportConfirmed { get; set; }

        public ImportConfirmationWindow()
        {
            InitializeComponent();
            ImportConfirmed = false;
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            ImportConfirmed = true;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // A checkbox click copies its new state to every selected SourceVariable row, so one
            // click toggles import for a whole selection; an indeterminate state counts as
            // checked.
            bool isChecked = (sender as CheckBox).IsChecked ?? true;
            foreach (object item in ImportDataGrid.SelectedItems)
            {
                if (item == sender)
                    continue;
                (item as ImportManagerVariableMapper.Data.SourceVariable).ImportEnabled = isChecked;
            }
        }
    }
}
