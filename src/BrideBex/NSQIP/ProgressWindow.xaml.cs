/*
 * Code-behind for the import progress window. It asks for confirmation before closing while the
 * view model is still processing, and cancels the import if the user agrees.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrideBex.NSQIP
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window
    {
        private ProgressWindow_ViewModel viewModel;

        public ProgressWindow(string fileLocation)
        {
            viewModel = new ProgressWindow_ViewModel(fileLocation);
            this.DataContext = viewModel;
            InitializeComponent();
        }

        /// <summary>
        /// Setting e.Cancel keeps the window open when the user answers No. When nothing is
        /// processing, the close goes ahead without a prompt.
        /// </summary>
        private void Cancel_Import(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (viewModel.CurrentlyProcessing)
            {
                var result = MessageBox.Show("The NSQIP file is still being processed. Are you sure you would like to cancel?", "Confirm Cancellation", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result == MessageBoxResult.Yes)
                    viewModel.CancelImport();
                else
                    e.Cancel = true;
            }
        }

        /// <summary>
        /// Only requests the close, so any Closing handler on this window, such as a confirmation,
        /// still runs.
        /// </summary>
        private void Cancel_Done_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
