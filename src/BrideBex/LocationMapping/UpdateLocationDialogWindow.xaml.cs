/*
 * A modal dialog for editing an existing location's name and type, bound to the view model passed
 * in. It applies the same checks as the add dialog: a non-blank name and a selected type are
 * needed before DialogResult becomes true, and Cancel closes it with false.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrideBex.LocationMapping
{
  /// <summary>
  /// Interaction logic for UpdateLocationDialogWindow.xaml
  /// </summary>
  public partial class UpdateLocationDialogWindow : Window
  {

    UpdateLocationDialogWindow_Viewmodel _vm;
    public UpdateLocationDialogWindow(UpdateLocationDialogWindow_Viewmodel vm)
    {
      _vm = vm;
      this.DataContext = _vm;
      InitializeComponent();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = false;
      this.Close();
    }

    private void OK_Click(object sender, RoutedEventArgs e)
    {
      if (string.IsNullOrWhiteSpace(_vm.Name))
      {
        MessageBox.Show("Location names cannot be blank.", "Invalid name", MessageBoxButton.OK);
        return;
      }
      if (_vm.SelectedLocationType == null)
      {
        MessageBox.Show("Please select a location type.", "Invalid name", MessageBoxButton.OK);
        return;
      }
      // The caller reads this true from ShowDialog and then takes the edited values from the view
      // model.
      this.DialogResult = true;
      this.Close();
    }

  }
}
