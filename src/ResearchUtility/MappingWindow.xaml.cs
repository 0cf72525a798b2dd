/*
 * Hosts the mapping screen: it builds a MappingWindow_ViewModel from the connections, values and
 * categories it is given, and passes the grid's selected rows to it when a row is double-clicked
 * or a category button is pressed. Saving runs through the view model's BackgroundWorker. This
 * window shows a progress window and stays disabled until the worker completes, and falls back to
 * a database or local backup if the save throws. Closing asks about unsaved changes unless an
 * emergency save already happened, then reopens a TableSelectionWindow with the same two
 * connections.
 */
using BrideBex;
using BrideBex.ConnectionManagement;
using ResearchApp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ResearchUtility {
    /// <summary>
    /// Interaction logic for MappingWindow.xaml
    /// </summary>
    public partial class MappingWindow : Window {
        /// <summary>
        /// Created in the constructor and shared as DataContext by this window and the word
        /// statistics window.
        /// </summary>
        private MappingWindow_ViewModel m_vm;
        /// <summary>
        /// Null whenever no statistics window is open; m_statsWin_Closed resets it.
        /// </summary>
        private WordStatisticsWindow m_statsWin = null;
        private CyvavikConnection m_mainConnection;
        private CyvavikConnection m_researchConnection;
        /// <summary>
        /// saveWin and saveWin_vm are replaced on every save and used by the worker callbacks until
        /// completion closes saveWin.
        /// </summary>
        private SaveProgressWindow saveWin;
        private SaveProgressWindow_ViewModel saveWin_vm;
        /// <summary>
        /// Set only after an emergency save, so Window_Closing skips the unsaved-changes prompt.
        /// </summary>
        private bool m_bypassSaveWarning = false;

        public MappingWindow(CyvavikConnection mainConnection, CyvavikConnection researchConnection, List<ResearchValue> researchValues, List<MappingCategory> targetValues, ColumnCleaningTableInfo tableInfo) {
            this.m_mainConnection = mainConnection;
            this.m_researchConnection = researchConnection;

            // The view model flags inconsistent values while it is constructed, so
            // DisplayStateWarning can be checked right after this line.
            m_vm = new MappingWindow_ViewModel(researchConnection, researchValues, targetValues, tableInfo);
            this.DataContext = m_vm;

            // The warning appears before InitializeComponent, so it shows before the window's
            // controls exist.
            if (m_vm.DisplayStateWarning) {
                MessageBox.Show("The application found inconsistencies with the stored mappings. This is often caused when the data is changed outside of this application. " +
                    "Values with non-uniform mappings have been reverted to unmapped status. " +
                    "These changes will be propagated the next time 'Save Mappings' is used.", "Inconsistent State Found",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            InitializeComponent();
        }
        private void Control_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            // Copies the grid's selected rows into a typed list; the view model ignores the call
            // if no target category is selected or no row is chosen.
            List<ResearchValue> list = new List<ResearchValue>();
            foreach (ResearchValue item in MappingGrid.SelectedItems)
                list.Add(item);

            m_vm.MapSourceRowsToTarget(list);
        }

        private void WordStats_Click(object sender, RoutedEventArgs e) {
            // Only one statistics window exists at a time; a second click reuses the open one.
            if (m_statsWin != null) {
                m_statsWin.BringIntoView();
            } else {
                m_statsWin = new WordStatisticsWindow();
                m_statsWin.DataContext = m_vm;
                m_statsWin.Owner = this;
                // Clearing the field on close lets the next click create a fresh window.
                m_statsWin.Closed += m_statsWin_Closed;
                m_statsWin.Show();
            }
        }

        void m_statsWin_Closed(object sender, EventArgs e) {
            m_statsWin = null;
        }

        private void SaveMappings_Click(object sender, RoutedEventArgs e) {
            // The wait cursor and the disabled window stay in place until
            // worker_RunWorkerCompleted undoes them.
            Mouse.OverrideCursor = Cursors.Wait;

            saveWin = new SaveProgressWindow();
            saveWin_vm = new SaveProgressWindow_ViewModel();
            saveWin.DataContext = saveWin_vm;
            saveWin.Show();

            this.IsEnabled = false;
            // Returns at once; the save runs on a BackgroundWorker and reports back through the
            // two handlers below.
            m_vm.SaveToDatabase(worker_ProgressChanged, worker_RunWorkerCompleted);
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e) {
            // UserState is the (values saved so far, values to save) pair the view model's worker
            // reports after each UPDATE, e.g. (3, 10) after the third of ten changed values.
            KeyValuePair<int, int> pair = (KeyValuePair<int, int>)e.UserState;
            saveWin_vm.SaveProgressUpdated(pair.Key, pair.Value);
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            saveWin.Close();
            this.IsEnabled = true;

            // e.Error holds any exception thrown during the save; without one the window simply
            // stays open.
            if (e.Error != null) {
                //Attempt an emergency save of the results to the database.
                bool savedResults = m_vm.EmergencySaveResults();
                String message = "The application encountered an error and failed to save your results normally. ";
                // The local file is tried only when the database backup fails; if both fail, the
                // message keeps just its first sentence.
                if (savedResults) {
                    message += "A backup of your work has been saved to the database. Please contact CYVAVIK to recover your work. ";
                } else if (m_vm.EmergencySaveResultsLocal()) {
                    message += "A backup of your work has been saved to your computer. Please contact CYVAVIK to recover your work. ";
                }
                CyvavikLogging.LogEvent("Emergency save occurred", LogEventSeverity.Error, e.Error, "ResearchUtility");
                MessageBox.Show(message);
                // Stops Window_Closing from asking about unsaved changes, which are still flagged
                // because the failed save never cleared them.
                m_bypassSaveWarning = true;
                this.Close();
            }

            // Runs on both success and failure, after Close in the error case.
            Mouse.OverrideCursor = null;
        }

        private void Window_Closing(object sender, CancelEventArgs e) {
            MessageBoxResult result = MessageBoxResult.OK;
            // No prompt when nothing changed or after an emergency save; result stays OK so
            // closing goes ahead.
            if (m_vm.UnsavedChangesPresent && !m_bypassSaveWarning) {
                result = MessageBox.Show("There are currently unsaved changes made to this data set. Do you want to close without saving?", "Unsaved Changes", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
            }

            if (result == MessageBoxResult.Cancel) {
                e.Cancel = true;
            } else {
                // Any close that isn't cancelled, including the one after an emergency save,
                // reopens the table selection screen with the same connections.
                TableSelectionWindow win = new TableSelectionWindow(m_researchConnection, m_mainConnection);
                win.Show();
            }
        }

        private void MappingGrid_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Keeps the row chosen by the view model, such as the next unmapped value after a
            // mapping, visible in the grid.
            if (m_vm.SelectedResearchValue != null)
                MappingGrid.ScrollIntoView(m_vm.SelectedResearchValue);
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            // Each category button is bound to a MappingCategory, so the clicked button's
            // DataContext becomes the selected target before the selected rows are mapped to it.
            Button btn = (Button)sender;
            MappingCategory value = (MappingCategory)btn.DataContext;
            m_vm.SelectedTargetValue = value;

            List<ResearchValue> list = new List<ResearchValue>();
            foreach (ResearchValue item in MappingGrid.SelectedItems)
                list.Add(item);

            m_vm.MapSourceRowsToTarget(list);
        }
    }
}
