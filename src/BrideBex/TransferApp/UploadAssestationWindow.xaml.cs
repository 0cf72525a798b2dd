/*
 * Shows a list of months in a grid for the user to confirm before an upload; Submit sets Result to
 * true and closes, while Cancel or any other close leaves it false.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using BrideBex.ConnectionManagement;
using BrideBex.TransferApp.Models;

namespace BrideBex.TransferApp
{
    /// <summary>
    /// Interaction logic for UploadAssestationWindow.xaml
    /// </summary>
    public partial class UploadAssestationWindow : Window
    {
        // True means OK, false means cancel
        public bool Result { get; set; }
        public UploadAssestationWindow(List<PreviewMonth> input)
        {
            // Defaults to cancel, so closing the window any other way counts as declining.
            Result = false;

            InitializeComponent();

            MonthsGrid.ItemsSource = input;

            MonthsGrid.Items.Refresh();
        }

        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
