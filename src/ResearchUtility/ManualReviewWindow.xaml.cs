using BrideBex;
using BrideBex.ConnectionManagement;
using BrideBex.ResearchApp;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ResearchUtility
{
    /// <summary>
    /// Interaction logic for ManualReviewWindow.xaml
    /// </summary>
    public partial class ManualReviewWindow : Window
    {
        // Window Properties
        private ManualReviewWindow_ViewModel m_vm;
        /// <summary>
        /// Set only once this window has committed to closing, so the viewer's close is allowed
        /// then and refused at all other times.
        /// </summary>
        private bool WasClosed = false;
        public ManualReviewWindow(ManualReviewWindow_ViewModel vm)
        {
            this.m_vm = vm;
            this.DataContext = this.m_vm;
            // The view model constructor has already created and shown the viewer, so it exists
            // when this subscribes.
            this.m_vm.CaseViewerWindow.Closing += CaseViewerWindow_Closing;
            InitializeComponent();
        }
        // Called if the user tries to close just the CaseViewerWindow window while also reviewing cases from this window
        private void CaseViewerWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!WasClosed)
            {
                // The viewer shows the case being reviewed, so it has to stay open while this
                // window is open.
                e.Cancel = true;
                MessageBox.Show("You cannot close the case viewer window while reviewing cases. If you wish to exit, close the case review window.");
            }
        }

        #region Event Handlers
        private void NextUnreviewedCase_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The save runs first inside the view model. A SqlException therefore stops the
                // prompt and the move, and the user stays on the current case.
                m_vm.FindNextUnmappedCase();
            }
            catch (SqlException exc)
            {
                ErrorReportRequest.AlertUser("There was an issue saving your changes to the database. Please try again.", LogEventSeverity.Error, exc, "ResearchUtility");
            }
        }
        private void Previous_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_vm.PreviousCase();
            }
            catch (SqlException exc)
            {
                ErrorReportRequest.AlertUser("There was an issue saving your changes to the database. Please try again.", LogEventSeverity.Error, exc, "ResearchUtility");
            }
        }
        private void Next_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_vm.NextCase();
            }
            catch (SqlException exc)
            {
                ErrorReportRequest.AlertUser("There was an issue saving your changes to the database. Please try again.", LogEventSeverity.Error, exc, "ResearchUtility");
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Have to save the mappings before asking if they want to continue if its incomplete,
            // In case they load a new case due to the incomplete case, when the case is loaded
            // it deletes all of the current answers from the screen to populate it with the new one.
            // This sequence of method calls ensures this is not the case.
            try
            {
                m_vm.SaveCurrentCaseMappings();
            }
            catch (SqlException exc)
            {
                // The user is told, and the window may still close.
                ErrorReportRequest.AlertUser("There was an issue saving your changes to the database.", LogEventSeverity.Error, exc, "ResearchUtility");
            }
            if (!m_vm.IgnoreIncompleteCase())
            {
                // The user rejected the warning, so the window stays open on the same case.
                e.Cancel = true;
            }
            else
            {
                // Must be set before closing the viewer, or its Closing handler would cancel the
                // close.
                WasClosed = true;
                try
                {
                    // The viewer is closed only if it is still loaded. Failures are logged rather
                    // than shown so this window still closes.
                    if (m_vm.CaseViewerWindow.IsLoaded)
                        m_vm.CaseViewerWindow.Close(); //Close the sub case viewer window
                }
                catch (Exception exc)
                {
                    CyvavikLogging.LogEvent("There was an issue trying to close the child case viewer window.", LogEventSeverity.Error, exc, "ResearchUtility.txt");
                }
            }
        }
        private void GoToCase_Click(object sender, RoutedEventArgs e)
        {
            // Have to save the mappings before asking if they want to continue if its incomplete,
            // In case they load a new case due to the incomplete case, when the case is loaded
            // it deletes all of the current answers from the screen to populate it with the new one.
            // This sequence of method calls ensures this is not the case.
            try
            {
                m_vm.SaveCurrentCaseMappings();
            }
            catch (SqlException exc)
            {
                ErrorReportRequest.AlertUser("There was an issue saving your changes to the database. Please try again.", LogEventSeverity.Error, exc, "ResearchUtility");
                return;
            }
            if (!m_vm.IgnoreIncompleteCase())
            {
                return;
            }
            // This is only reached after the save and the warning have both passed.
            GoToCaseWindow gotoWindow = new GoToCaseWindow(m_vm);
            gotoWindow.Owner = this;
            gotoWindow.ShowDialog();
        }
        #endregion Event Handlers
    }
}
