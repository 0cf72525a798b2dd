/*
 * Two static helpers that log an exception to a log file named by the source argument. They then
 * pass its type, message and stack trace to the error-reporting service under the name
 * "Self-Report". AlertUser logs first, asks the user with a Yes/No box and sends only on Yes,
 * showing a message if the send throws. AutoSend sends without asking and reports the outcome as a
 * bool.
 */
using System;
using System.Windows;

namespace BrideBex
{
    public static class ErrorReportRequest
    {
        public static void AlertUser(string message, LogEventSeverity severity, Exception ex, string source)
        {
            // The source argument becomes the log file name, such as "Auditing" giving
            // Auditing.txt; this static call catches its own errors, so it does not stop the
            // prompt.
            CyvavikLogging.LogEvent(message, severity, ex, source);

            MessageBoxResult result = MessageBox.Show(message + "\n\n Would you like to send an error report to CYVAVIK?", "Error Encountered", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

            if (result == MessageBoxResult.Yes)
            {
                try
                {
                    // Send the error on.
                    CyvavikErrorReportingService.CyvavikErrorServiceClient client = new CyvavikErrorReportingService.CyvavikErrorServiceClient();
                    // Any exception from creating the client or from the call lands in the catch
                    // below, so the user sees a message instead of an error escaping AlertUser.
                    client.ReportError(ex.GetType().ToString(), ex.Message, ex.StackTrace, "Self-Report", null, null);
                }
                catch
                {
                    MessageBox.Show("The application was unable to send the error report. Please contact CYVAVIK for further assistance.", "Thank you for trying");
                }
                finally
                {        
                }
            }
        }

        // Send an error automatically and return true on success, false on failure
        public static bool AutoSend(string message, LogEventSeverity severity, Exception ex, string source)
        {
            try
            {
                // Logging cannot produce the false result because the static logger catches its
                // own errors; false comes from the send or from reading ex, so a null ex also
                // returns false.
                CyvavikLogging.LogEvent(message, severity, ex, source);

                // Send the error on.
                CyvavikErrorReportingService.CyvavikErrorServiceClient client = new CyvavikErrorReportingService.CyvavikErrorServiceClient();
                client.ReportError(ex.GetType().ToString(), ex.Message, ex.StackTrace, "Self-Report", null, null);
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
