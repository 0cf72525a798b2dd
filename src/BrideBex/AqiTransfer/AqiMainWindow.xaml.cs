/*
 * Hosts the AQI transfer form. The constructor builds the view model from the given connection and
 * sets it as the data context before the XAML loads, so bindings resolve against it. The folder
 * button fills FolderPath from a folder dialog.
 */
using System.Windows;
using System.Windows.Controls;
using BrideBex.ConnectionManagement;

using Microsoft.Win32;

using System.Windows.Forms;

namespace BrideBex.AqiTransfer
{
    ///<summary>Interaction logic for AqiMainWindow.xaml</summary>

    public partial class AqiMainWindow : Window
    {
        private AqiMainWindowViewModel ViewModel;
        
        //constructor
        public AqiMainWindow(CyvavikConnection connection)
        {
            ViewModel = new AqiMainWindowViewModel(connection);
            DataContext = ViewModel;
            InitializeComponent();
        }

        private void BrowseForFolder(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            DialogResult result = folderDialog.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                ViewModel.FolderPath = folderDialog.SelectedPath;
            }
        }

        private void StartAqiExtract(object sender, RoutedEventArgs e)
        {
            // The password box is read here rather than bound. Validation must pass before the
            // extract starts and the form closes.
            if(ViewModel.ValidateParameters(PasswordBox.Password))
            {
                ViewModel.StartExtract();
                this.Close();
            }
        }
    }
}
