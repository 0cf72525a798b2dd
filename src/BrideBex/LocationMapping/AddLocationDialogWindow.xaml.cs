/*
 * A modal dialog that collects a new location's name and type through the view model passed to it.
 * OK closes the window with DialogResult true only when the name is non-blank and a type is
 * selected. Cancel closes it with false.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrideBex.LocationMapping
{
  /// <summary>
  /// Interaction logic for AddLocationDialogWindow.xaml
  /// </summary>
  public partial class AddLocationDialogWindow : Window
  {

    AddLocationDialogWindow_Viewmodel _vm;
    public AddLocationDialogWindow(AddLocationDialogWindow_Viewmodel vm)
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
      // A failed check shows a message and returns without setting DialogResult, so the window
      // stays open for correction.
      if(string.IsNullOrWhiteSpace(_vm.Name))
      {
        MessageBox.Show("Location names cannot be blank.", "Invalid name", MessageBoxButton.OK);
        return;
      }
      if(_vm.SelectedLocationType == null)
      {
        MessageBox.Show("Please select a location type.", "Invalid name", MessageBoxButton.OK);
        return;
      }
      this.DialogResult = true;
      this.Close();
    }
  }
}
