/*
 * Lets the user pick an import file, an optional external file and the other import choices bound
 * to STS_MainWindow_ViewModel, and closes once that view model starts the import. The view model
 * is built from the connection and set as the data context before InitializeComponent, so the XAML
 * bindings find it as they load.
 */
using BrideBex.ConnectionManagement;
using System.Windows;

namespace BrideBex.STS
{
    /// <summary>
    /// Interaction logic for STS_MainWindow.xaml
    /// </summary>
    public partial class STS_MainWindow : Window
    {
        STS_MainWindow_ViewModel viewModel;

        public STS_MainWindow(CyvavikConnection connection)
        {
            viewModel = new STS_MainWindow_ViewModel(connection);
            this.DataContext = viewModel;
            InitializeComponent();
        }

        private string BrowseForFile()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Text Files|*.txt;*.tsv|All Files|*.*";
            // The same dialog serves both browse buttons, and a cancelled dialog gives null.
            return dialog.ShowDialog().Value ? dialog.FileName : null;
        }

        private void BrowseForFile(object sender, RoutedEventArgs e)
        {
            string file = BrowseForFile();
            // On null, a cancelled browse keeps the path already chosen.
            if (file != null)
                viewModel.FilePath = file;
        }

        private void BrowseForExternalFile(object sender, RoutedEventArgs e)
        {
            string file = BrowseForFile();
            if (file != null)
                viewModel.ExternalFilePath = file;
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            // When a check fails, the window stays open so the user can correct the choices.
            if (viewModel.StartProcess())
                this.Close();
        }
    }
}
