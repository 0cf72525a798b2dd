/*
 * Runs a ContentSynchronizer for a main database and an optional Import Manager database on a
 * BackgroundWorker, keeping the UI responsive. Opening the window starts a counting pass; the
 * Synchronize button starts a pass that merges first and then counts. Each pass retrieves the
 * published concepts anew. It then writes the resulting counts, or reports the failure, back into
 * the window.
 */
using BrideBex.ConnectionManagement;
using System;
using System.ComponentModel;
using System.Windows;

namespace BrideBex.ContentSynchronization
{
    /// <summary>
    /// Shows how many published concepts each database lacks, and synchronizes them.
    /// </summary>
    public partial class MainWindow : Window
    {
        readonly ContentSynchronizer synchronizer;
        readonly CyvavikConnection main;
        readonly CyvavikConnection importManager;

        public MainWindow(CyvavikConnection main, CyvavikConnection importManager)
        {
            InitializeComponent();
            this.main = main;
            this.importManager = importManager;
            synchronizer = new ContentSynchronizer(main, importManager);
            Run(false);
        }

        private void Synchronize_Click(object sender, RoutedEventArgs e)
        {
            Run(true);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Retrieves the published content, merges it when asked, then counts what each database still lacks.
        /// </summary>
        void Run(bool synchronize)
        {
            // Disabled so that a second pass cannot start while one runs; it is re-enabled on
            // completion whether or not the pass failed.
            SynchronizeButton.IsEnabled = false;
            Progress.IsIndeterminate = true;
            CurrentStep.Text = synchronize ? "Synchronizing content..." : "Counting new content...";

            BackgroundWorker worker = new BackgroundWorker();
            // Runs off the UI thread, so it must not touch controls; an exception here arrives as
            // e.Error instead of being thrown.
            worker.DoWork += (s, e) =>
            {
                var published = synchronizer.RetrievePublishedConcepts();
                if (synchronize)
                    synchronizer.Synchronize(published);
                // Counting after the merge shows what is still missing once the merge has run.
                e.Result = synchronizer.CountMissing(published);
            };
            // Raised on the UI thread because the worker was started from it, so controls can be
            // updated here.
            worker.RunWorkerCompleted += (s, e) =>
            {
                Progress.IsIndeterminate = false;
                SynchronizeButton.IsEnabled = true;
                if (e.Error != null)
                {
                    CurrentStep.Text = "";
                    ErrorReportRequest.AlertUser(synchronize ? "Content synchronization failed." : "Could not count the new content.", LogEventSeverity.Error, e.Error, "ContentSync");
                    return;
                }

                // The cast unboxes the tuple that DoWork stored, so its element types must stay
                // int and int?.
                var missing = ((int Main, int? ImportManager))e.Result;
                MainCount.Text = missing.Main + " new concepts for " + main.Database;
                // Without an Import Manager the count is null, and ImportManagerCount is left as
                // it was.
                if (missing.ImportManager.HasValue)
                {
                    ImportManagerCount.Text = missing.ImportManager + " new concepts for " + importManager.Database;
                    ImportManagerCount.Visibility = Visibility.Visible;
                }
                CurrentStep.Text = synchronize ? "Synchronization complete." : "";
            };
            worker.RunWorkerAsync();
        }
    }
}
