using System.ComponentModel;
using System.Windows;
using BrideBex;

namespace Configurator
{
    /// <summary>
    /// Shown while an extract procedure runs; its completion handler reports the outcome and closes it.
    /// </summary>
    public partial class ExtractProgressWindow : Window
    {
        public ExtractProgressWindow()
        {
            InitializeComponent();
        }

        public CompletionHandler GetCompletionHandler()
        {
            return ExtractCompleted;
        }

        // Raised by the BackgroundWorker on the thread that started it (the UI thread).
        private void ExtractCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                ErrorReportRequest.AlertUser("The concept extract failed.", LogEventSeverity.Error, e.Error, "ConceptMapping");
            else
                MessageBox.Show("Extract complete", "Extract Concepts");

            Close();
        }
    }
}
