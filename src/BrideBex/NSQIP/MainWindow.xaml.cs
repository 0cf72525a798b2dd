/*
 * Code-behind for the main window. It creates the view model from the given connection, lets the
 * user pick an .xlsx file, and closes the window once the view model has started the import.
 */
using BrideBex.ConnectionManagement;
using System.Windows;
using System.Windows.Controls;
using BrideBex.RegistryImport;

namespace BrideBex.NSQIP
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        MainWindow_ViewModel viewModel;

        public MainWindow(CyvavikConnection connection)
        {
            viewModel = new MainWindow_ViewModel(connection);
            this.DataContext = viewModel;
            InitializeComponent();
        }

        private void BrowseForFile(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "XLSX Files|*.xlsx";
            // Only a confirmed dialog updates FileLocation; cancelling keeps the previous path.
            if (dialog.ShowDialog().Value)
            {
                viewModel.FileLocation = dialog.FileName;
            }
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            // The window stays open when StartProcess rejects the file, so the user can pick
            // another one.
            if(viewModel.StartProcess())
                this.Close();
        }
    }
}
