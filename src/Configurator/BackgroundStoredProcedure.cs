/*
 * Runs one stored procedure on a BackgroundWorker thread over its own connection and reports the
 * end through the caller's handler. The constructor wires the work and completion events, and
 * BeginExec starts the run.
 */
using System.ComponentModel;
using System.Data.SqlClient;

namespace Configurator
{
    public class BackgroundStoredProcedure
    {
        private string _connectionString;
        private string _storedProcedure;
        private BackgroundWorker _worker;

        public BackgroundStoredProcedure(string connectionString, string storedProcedure, CompletionHandler runCompleted)
        {
            _connectionString = connectionString;
            _storedProcedure = storedProcedure;
            _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(BackgroundWork);
            // The handler's Invoke is adapted to RunWorkerCompleted, so an exception thrown by the
            // procedure arrives in the completion arguments' Error.
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(runCompleted.Invoke);
            _worker.WorkerSupportsCancellation = false;
        }

        public void BeginExec()
        {
            _worker.RunWorkerAsync();
        }

        private void BackgroundWork(object sender, DoWorkEventArgs e)
        {
            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                var cmd = conn.CreateCommand();
                cmd.CommandText = _storedProcedure;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                // 0 removes the time limit, so a long procedure is not cut off.
                cmd.CommandTimeout = 0;

                cmd.ExecuteNonQuery();
            }
        }
    }
}
