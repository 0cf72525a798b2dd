using System;
using System.Windows;

namespace BrideBex.ConnectionManagement
{
    /// <summary>
    /// Interaction logic for ConnectionProfileManager.xaml
    /// </summary>
    public partial class ConnectionProfileManager : Window
    {
        ConnectionProfileManager_ViewModel _viewModel;

        public ConnectionProfileManager_ViewModel ViewModel
        {
            get { return _viewModel; }
            set { _viewModel = value; DataContext = value; }
        }

        public ConnectionProfileManager()
        {
            InitializeComponent();
        }

        private void TestMain_Click(object sender, RoutedEventArgs e) { ViewModel.Test(CyvavikConnectionType.Main); }
        private void TestConfig_Click(object sender, RoutedEventArgs e) { ViewModel.Test(CyvavikConnectionType.Config); }
        private void TestResearch_Click(object sender, RoutedEventArgs e) { ViewModel.Test(CyvavikConnectionType.Research); }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ViewModel.Save();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Could not save the profile");
            }
        }

        private void Delete_Click(object sender, RoutedEventArgs e) { ViewModel.Delete(); }
        private void SetCurrent_Click(object sender, RoutedEventArgs e) { ViewModel.SetCurrent(); }
        private void Close_Click(object sender, RoutedEventArgs e) { Close(); }

        /// <summary>
        /// Opened by the splash after a failed connection test (no owner), it is the last window: when the profiles were
        /// changed, start again with them; otherwise the suite ends.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (Owner == null && ViewModel.ProfilesChanged)
                new SplashWindow().Show();
        }
    }
}
