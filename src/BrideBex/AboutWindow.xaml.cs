/*
 * Shows the application's version and build date in the About window and lets the user open the
 * local logs folder. The version comes from the ClickOnce deployment when the app was
 * network-deployed, otherwise from the executing assembly's version. The date is the assembly
 * file's last write time. The logs button opens the roaming application data Logs folder in the
 * shell. It shows a message if that folder is missing or cannot be opened.
 */
using System;
using System.Deployment.Application;
using System.IO;
using System.Windows;

namespace BrideBex
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();

            if (ApplicationDeployment.IsNetworkDeployed)
            {
                VersionInfoText.Text = "Version " + ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
            }
            else
            {
                VersionInfoText.Text = "Version " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }

            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            FileInfo fi = new FileInfo(assembly.Location);
            // The date shown is when the assembly file was last written on disk, not a value
            // stored in the assembly, so copying or rewriting the file changes it.
            DateTime lastModified = fi.LastWriteTime;

            // Only the short date part is appended, on a second line beneath the version.
            VersionInfoText.Text += "\n" + lastModified.ToShortDateString();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                String appdata = Environment.GetEnvironmentVariable("appdata");
                // Same folder CyvavikLogging writes to under the roaming application data path.
                appdata += "\\CYVAVIK\\Logs";

                if (System.IO.Directory.Exists(appdata))
                {
                    // Passing a folder path to Process.Start opens it in the shell's file browser;
                    // any exception here is caught below and reported with a generic message.
                    System.Diagnostics.Process.Start(appdata);
                }
                else
                {
                    MessageBox.Show("Log folder does not exist.");
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show("Couldn't open the CYVAVIK logs folder.", "Error");
            }
        }
    }
}
