/*
 * Startup splash screen. On load it starts a BackgroundWorker that pauses briefly and makes sure
 * the app directory exists. The worker then loads the current connection profile and tests its
 * main, config and research connections off the UI thread. The tested connections return as a
 * dictionary keyed by connection type in the worker's Result. On completion, if any of them is not
 * valid, the user goes to the connection profile manager. Otherwise the suite main window opens
 * with the dictionary, profile name and config connection type. The splash closes either way.
 */
using BrideBex.ConnectionManagement;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace BrideBex
{
    /// <summary>
    /// Interaction logic for SplashWindow.xaml
    /// </summary>
    public partial class SplashWindow : Window
    {
        public SplashWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            System.ComponentModel.BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            // RunWorkerCompleted is raised on the UI thread's dispatcher context here, which is
            // why the completion handler can create and show windows directly.
            worker.RunWorkerAsync();
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // A fixed one-second pause before any work keeps the splash visible at least that
            // long, even when there is no profile.
            System.Threading.Thread.Sleep(1000);

            CyvavikConnectionProfileAccessor.CreateCyvavikDirectoryIfNotExists();

            CyvavikConnection mainConnection = null;
            CyvavikConnection configConnection = null;
            CyvavikConnection researchConnection = null;

            // A null profile leaves all three connections null, so the dictionary comes back
            // empty.
            CyvavikConnectionProfile currentProfile = CyvavikConnectionProfileAccessor.LoadCurrentProfile();

            if (currentProfile != null)
            {
                mainConnection = currentProfile.MainConnection;
                configConnection = currentProfile.ConfigConnection;
                researchConnection = currentProfile.ResearchConnection;
            }

            Dictionary<CyvavikConnectionType, CyvavikConnection> testedConnections = new Dictionary<CyvavikConnectionType, CyvavikConnection>();

            // Test each connection and set its valid status
            // (Long blocking operation)
            if (mainConnection != null)
            {
                mainConnection.TestConnection();
                // Comparing IsValid to true treats null the same as false; role memberships are
                // loaded only for connections that passed the test.
                if (mainConnection.IsValid == true)
                    mainConnection.LoadRoleMembershipsText();

                // Only connections present in the profile are added; a missing one is absent from
                // the dictionary rather than stored as null.
                testedConnections.Add(CyvavikConnectionType.Main, mainConnection);
            }

            if (configConnection != null)
            {
                configConnection.TestConnection();
                if (configConnection.IsValid == true)
                    configConnection.LoadRoleMembershipsText();
                
                testedConnections.Add(CyvavikConnectionType.Config, configConnection);
            }

            if (researchConnection != null)
            {
                researchConnection.TestConnection();
                if (researchConnection.IsValid == true)
                    researchConnection.LoadRoleMembershipsText();
                
                testedConnections.Add(CyvavikConnectionType.Research, researchConnection);
            }

            e.Result = testedConnections;
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Dictionary<CyvavikConnectionType, CyvavikConnection> testedConnections;
            
            try
            {
                // If DoWork threw, reading e.Result rethrows that error wrapped in a
                // TargetInvocationException, so this catch covers worker failures as well as a bad
                // cast, falling back to an empty dictionary.
                testedConnections = (Dictionary<CyvavikConnectionType, CyvavikConnection>)e.Result;
            }
            catch(Exception cast_ex)
            {
                testedConnections = new Dictionary<CyvavikConnectionType, CyvavikConnection>();
                CyvavikLogging.LogEvent("Could not cast CYVAVIK connection dictionary properly", LogEventSeverity.Warning, cast_ex, "Startup");
            }

            // Open Connection Profile Manager indicating the error to the user if connections failed,
            // else open the Suite Main Menu.
            if (testedConnections != null && testedConnections.Where(x => x.Value.IsValid != true).Count() > 0)
            {
                // Reached when at least one tested connection's IsValid is not true; an empty
                // dictionary, from no profile or a failed worker, skips this branch and opens the
                // main window.
                MessageBox.Show("One or more of your connections failed. Please check your connections.", "Failed Connection Detected");
                ConnectionManagement.ConnectionProfileManager cpm = new ConnectionManagement.ConnectionProfileManager();
                cpm.ViewModel = new ConnectionManagement.ConnectionProfileManager_ViewModel();
                cpm.Show();
            }
            else
            {
                // The profile is loaded again here only for its name and config connection type;
                // with no profile the window receives "[NONE]" and
                // CyvavikConfigConnectionType.None.
                CyvavikConnectionProfile currentProfile = CyvavikConnectionProfileAccessor.LoadCurrentProfile();

                string profileName = null;
                CyvavikConfigConnectionType configType = CyvavikConfigConnectionType.None;

                if (currentProfile != null)
                {
                    profileName = currentProfile.Name;
                    configType = currentProfile.ConfigConnectionType;
                }

                new SuiteMainWindow(testedConnections, profileName == null ? "[NONE]" : profileName, configType).Show();
            }

            this.Close();
        }

        private enum StartupResult
        {
            Ready,
            NoConnection,
            ConnectionFailed
        }
    }
}
