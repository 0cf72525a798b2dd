/*
 * Hosts the progress display for one extract. The constructor builds the view model, which starts
 * the extract straight away, and assigns it as DataContext before InitializeComponent so bindings
 * resolve against it. If the window is closed while the worker is busy, it asks for confirmation:
 * Yes requests cancellation and lets the close go ahead, and No keeps the window open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace BrideBex.AqiTransfer
{
    /// <summary>
    /// Interaction logic for AqiProgressWindow.xaml
    /// </summary>
    public partial class AqiProgressWindow : Window
    {
        AqiProgressViewModel ViewModel;

        public AqiProgressWindow(ConnectionManagement.CyvavikConnection connection, DateTime startDate, DateTime endDate, int practiceID, string practiceName, string notifyFirstName, string notifyLastName, string notifyEmail, bool resubmission, bool submitToAqi, bool generateFileOnly, bool submitToProduction, bool submitToTest, string username, string password, string folderPath)
        {
            ViewModel = new AqiProgressViewModel(connection, startDate, endDate, practiceID, practiceName, notifyFirstName, notifyLastName, notifyEmail, resubmission, submitToAqi, generateFileOnly, submitToProduction, submitToTest, username, password, folderPath);
            this.DataContext = ViewModel;
            InitializeComponent();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if(ViewModel.CurrentlyProcessing)
            {
                MessageBoxResult dialogResult = MessageBox.Show("The AQI extract is still processing. Are you sure you would like to cancel?", "Confirm Cancellation", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (dialogResult == MessageBoxResult.Yes)
                {
                    ViewModel.CancelProcess();
                }
                else
                {
                    // Setting Cancel stops the close, so the extract keeps running with the window
                    // still shown.
                    e.Cancel = true;
                }
            }
        }
    }
}
