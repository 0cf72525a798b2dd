/*
 * Shows a crash dialog for an exception and collects an optional name, email and comments through
 * a plain view model set as the DataContext. One button just closes the window. The other sends
 * the exception's type, message and stack trace, plus the user's entries, to the error-reporting
 * service. It then writes a Crash log entry and closes, whether or not sending worked.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace BrideBex
{
    /// <summary>
    /// Interaction logic for CrashWindow.xaml
    /// </summary>
    public partial class CrashWindow : Window
    {
        Exception _ex;
        CrashWindow_ViewModel _vm;

        public CrashWindow(Exception ex)
        {
            InitializeComponent();
            _ex = ex;
            _vm = new CrashWindow_ViewModel();
            this.DataContext = _vm;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                CyvavikErrorReportingService.CyvavikErrorServiceClient client = new CyvavikErrorReportingService.CyvavikErrorServiceClient();
                client.ReportError(_ex.GetType().ToString(), _ex.Message, _ex.StackTrace, _vm.Name, _vm.Email, _vm.Comments);
            }
            catch (Exception ex)
            {
                // The wait cursor is cleared before the message box so the box does not show a
                // busy cursor.
                Mouse.OverrideCursor = null;
                MessageBox.Show("Could not connect to the CYVAVIK Error Reporting service. Thanks for trying.");
            }

            // Logging runs on both the success and failure paths, into the "Crash" log file; the
            // static LogEvent catches its own errors.
            CyvavikLogging.LogEvent("Unhandled Exception", LogEventSeverity.Crash, _ex, "Crash");

            Mouse.OverrideCursor = null;
            Close();
        }
    }

    class CrashWindow_ViewModel
    {
        public string Email { get; set; }
        public string Name { get; set; }
        public string Comments { get; set; }
    }
}
