using System;
using System.Data.SqlClient;
using System.IO;

namespace BrideBex
{
    // Convenience logging class to open the file and dispose (flush) automatically.
    // For use with "using(logname.LogEvent(...)){...}" statements. 
    // Note: ONLY use this in a using statement! When logging only a few events, it is advisable
    // to static call the LogEvent to avoid keeping the file stream open.
    public class CyvavikLogging : IDisposable
    {
        /// <summary>
        /// Stays open for the instance's lifetime and is released in Dispose.
        /// </summary>
        StreamWriter logStream;

        public CyvavikLogging(string logName)
        {
            logStream = SetupLogFile(logName);
        }

        // Setup the log filestream, creating a directory if needed.
        // A using statement should be used with the returned stream.
        public static StreamWriter SetupLogFile(string logName)
        {
            // Log files live at the roaming application data folder under CYVAVIK\Logs, named
            // logName.txt.
            string cyvavikFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CYVAVIK\\Logs";

            if (!Directory.Exists(cyvavikFolder))
                Directory.CreateDirectory(cyvavikFolder);

            // Open the file in append mode (true)
            return new StreamWriter(cyvavikFolder + "\\" + logName + ".txt", true);
        }

        public void LogEvent(string message, LogEventSeverity severity, Exception ex)
        {
            // Writes to the stream opened in the constructor rather than opening a file per call.
            LogEvent(message, severity, ex, logStream);
        }

        // Static method for logging that is exception safe so as not to crash the app.
        public static void LogEvent(string message, LogEventSeverity severity, Exception ex, string logName)
        {
            // Every exception is swallowed so logging from an error handler cannot throw again.
            try
            {
                using (StreamWriter sw = SetupLogFile(logName))
                {
                    LogEvent(message, severity, ex, sw);
                }
            }
            catch(Exception)
            {
                // Fail silently just in case it was due to a file issue (but maybe something else?)
            }
        }

        // Main logging method that does the dirty work.
        static void LogEvent(string message, LogEventSeverity severity, Exception ex, StreamWriter stream)
        {
            stream.WriteLine("-------------------------------------------------------------------");
            stream.WriteLine("Log Severity: " + severity.ToString());
            stream.WriteLine(DateTime.Now.ToString());
            stream.WriteLine(message);

            Exception exception = ex;
            string indentLevel = "";

            // Walks the inner exception chain, one more tab per level: outer at no indent, its
            // inner at one tab, the next at two.
            while (exception != null)
            {
                stream.WriteLine(indentLevel + exception.GetType().ToString());
                stream.WriteLine(indentLevel + exception.Message);
                stream.WriteLine(indentLevel + exception.Source);
                stream.WriteLine(indentLevel + exception.StackTrace);

                indentLevel += "\t";
                exception = exception.InnerException;
            }

            // Flushed per entry so it reaches disk even while an instance keeps the stream open.
            stream.Flush();
        }

        public void Dispose()
        {
            // Flushed before disposal so buffered entries are written.
            logStream.Flush();
            logStream.Dispose();
        }
    }
}
