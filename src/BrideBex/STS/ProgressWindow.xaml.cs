/*
 * Runs the import progress dialog. The constructor passes every import setting to a
 * ProgressWindow_ViewModel, binds the window to it and closes the window when the view model
 * raises CloseRequest. Cancel_Import asks for confirmation only while the view model reports that
 * it is processing.
 */
using BrideBex.ConnectionManagement;
using System.Windows;

namespace BrideBex.STS
{
    public partial class ProgressWindow : Window
    {
        ProgressWindow_ViewModel viewModel;

        public ProgressWindow(string FilePath, CyvavikConnection connection, MatchingIdentiferType matchingType, bool useExternalFile, string externalFilePath, RegistryType registryType, string siteId)
        {
            this.viewModel = new ProgressWindow_ViewModel(FilePath, connection, matchingType, useExternalFile, externalFilePath, registryType, siteId);
            this.DataContext = viewModel;
            viewModel.CloseRequest += (s, e) => this.Close();
            InitializeComponent();
        }

        private void Cancel_Import(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.viewModel.CurrentlyProcessing)
            {
                var result = MessageBox.Show("The file(s) are still being processed. Are you sure you would like to cancel this operation?",
                    "Confirm Cancellation",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);
                if (result == MessageBoxResult.Yes)
                {
                    viewModel.CancelImport();
                }
                else
                {
                    // Answering No sets e.Cancel, which stops the operation that raised this event
                    // and leaves processing running.
                    e.Cancel = true;
                }
            }
        }

        private void Cancel_Done_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
