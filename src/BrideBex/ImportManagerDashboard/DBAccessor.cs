/*
 * Reads and writes the import-manager database through stored procedures, opening a fresh
 * connection for each call from the one static connection string that SetConnectionString sets.
 * GetOverviewTable is the heaviest path. It turns one flat result set into a list of
 * InstanceDatabaseLevel objects, the first an "All" level that collects every instance. Each level
 * holds a Module/Source System by month grid plus a map of monthly TargetDateLevel collections.
 * The log and queue readers map rows to entry objects and send each filter as a parameter only
 * when that filter is set. GetNullableColumn is shared by the readers to turn database NULLs into
 * default values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;

using BrideBex.ImportManagerDashboard.LogViewer;
using System.ComponentModel;

namespace BrideBex.ImportManagerDashboard
{
    static class DBAccessor
    {
        /// <summary>
        /// Shared by every method and null until SetConnectionString runs, so it must be set before
        /// any query opens a connection.
        /// </summary>
        static string ConnectionString;

        public static void SetConnectionString(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Builds the result in one pass over Client.GetOverview. For each result row it creates
        /// any missing instance level, month column, Module/Source System row and target-date
        /// entry, at both the aggregate and the instance level. It then adds a log detail to both
        /// levels when one exists. The grid cells stay empty here;
        /// InstanceDatabaseLevel.UpdateStatuses computes them from TargetDateDetails.
        /// </summary>
        public static ObservableCollection<InstanceDatabaseLevel> GetOverviewTable()
        {
            //Construct an overview data set for display on the main window.

            ObservableCollection<InstanceDatabaseLevel> output = new ObservableCollection<InstanceDatabaseLevel>();
            // Index 0 is the aggregate level, which later code reaches only as output[0], so it
            // must stay first in the list.
            InstanceDatabaseLevel overviewRow = new InstanceDatabaseLevel("All", "");
            output.Add(overviewRow);

            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                SqlCommand importManagerCommand = connection.CreateCommand();
                importManagerCommand.CommandType = CommandType.StoredProcedure;
                importManagerCommand.CommandText = "Client.GetOverview";
                // Ten minutes; the other commands here keep the default timeout.
                importManagerCommand.CommandTimeout = 600; //seconds
                SqlDataReader reader = importManagerCommand.ExecuteReader();
                while (reader.Read()) //through the SPROC result set
                {
                    //Create a new instance-database row if needed.
                    string instanceName = (string)reader["Instance_Name"];
                    string destinationDatabase = (string)reader["Destination_Database"];
                    // Instance levels are keyed by instance name plus destination database; the
                    // linear search keeps them in first-seen order.
                    InstanceDatabaseLevel instanceRow = output.Where(x => x.InstanceName == instanceName &&
                        x.DestinationDatabase == destinationDatabase).FirstOrDefault();
                    if (instanceRow == null)
                    {
                        instanceRow = new InstanceDatabaseLevel(instanceName, destinationDatabase);
                        output.Add(instanceRow);
                    }

                    //Add status levels and required table columns to the data tables if needed.
                    string rowModule = (string)reader["Module"];
                    DateTime rowTargetDate = (DateTime)reader["Target_Date"];
                    // Month and two-digit year, so all target dates in one calendar month share
                    // one grid column.
                    string rowMonthHeader = rowTargetDate.ToString("MM-yy");
                    // Both the aggregate grid and this instance's grid gain the column, so the
                    // aggregate ends up with the union of every instance's months.
                    if (!output[0].MonthDetails.Columns.Contains(rowMonthHeader))
                    {
                        output[0].MonthDetails.Columns.Add(new DataColumn(rowMonthHeader, typeof(Status)));
                    }
                    if (!instanceRow.MonthDetails.Columns.Contains(rowMonthHeader))
                    {
                        instanceRow.MonthDetails.Columns.Add(new DataColumn(rowMonthHeader, typeof(Status)));
                    }

                    //Create a module-source row if needed.
                    string rowSourceSystem = GetNullableColumn<string>(reader, "Source_System") ?? string.Empty;
                    // Find works because InstanceDatabaseLevel declares Module and then Source
                    // System as the primary key; the values must be passed in that order.
                    DataRow targetRow = output[0].MonthDetails.Rows.Find(new object[] { rowModule, rowSourceSystem });
                    if (targetRow == null)
                    {
                        // Month columns added after this row exists still appear in it as empty
                        // cells, since a DataTable gives existing rows every new column.
                        targetRow = output[0].MonthDetails.NewRow();
                        targetRow["Module"] = rowModule;
                        targetRow["Source System"] = rowSourceSystem;
                        output[0].MonthDetails.Rows.Add(targetRow);
                    }
                    DataRow instanceTargetRow = instanceRow.MonthDetails.Rows.Find(new object[] { rowModule, rowSourceSystem });
                    if (instanceTargetRow == null)
                    {
                        instanceTargetRow = instanceRow.MonthDetails.NewRow();
                        instanceTargetRow["Module"] = rowModule;
                        instanceTargetRow["Source System"] = rowSourceSystem;
                        instanceRow.MonthDetails.Rows.Add(instanceTargetRow);
                    }

                    //Create a target date if needed.
                    Tuple<string, string, DateTime> tableEntry = new Tuple<string, string, DateTime>(
                        rowModule, rowSourceSystem, new DateTime(rowTargetDate.Year, rowTargetDate.Month, 1));

                    // The key uses the first of the month, which is what UpdateStatuses gets back
                    // when it parses a column header. Target dates on the 5th and the 20th of one
                    // month therefore share one key and one collection.
                    if (!output[0].TargetDateDetails.ContainsKey(tableEntry))
                    {
                        output[0].TargetDateDetails.Add(tableEntry, new ObservableCollection<TargetDateLevel>());
                    }
                    if (!instanceRow.TargetDateDetails.ContainsKey(tableEntry))
                    {
                        instanceRow.TargetDateDetails.Add(tableEntry, new ObservableCollection<TargetDateLevel>());
                    }

                    // Within a month there is one TargetDateLevel per exact target date, found by
                    // a linear scan; the aggregate and the instance level each get their own
                    // object.
                    TargetDateLevel overviewTargetDate = output[0].TargetDateDetails[tableEntry].Where(x => x.TargetDate == rowTargetDate).FirstOrDefault();
                    if (overviewTargetDate == null)
                    {
                        overviewTargetDate = new TargetDateLevel(rowTargetDate, rowSourceSystem);
                        output[0].TargetDateDetails[tableEntry].Add(overviewTargetDate);
                    }
                    TargetDateLevel targetDateRow = instanceRow.TargetDateDetails[tableEntry].Where(x => x.TargetDate == rowTargetDate).FirstOrDefault();
                    if (targetDateRow == null)
                    {
                        targetDateRow = new TargetDateLevel(rowTargetDate, rowSourceSystem);
                        instanceRow.TargetDateDetails[tableEntry].Add(targetDateRow);
                    }

                    //Finally, add the import log info if a log record was found.
                    //Returns nulls (all columns #2 onward) if no record found or above commands created for addtl grouping levels.

                    if (GetNullableColumn<DateTime?>(reader, "Import_End").HasValue)
                    {
                        // A null Import_End means the row carries no log record, only the grouping
                        // levels built above, so nothing is added then. Otherwise the same values
                        // go to both the aggregate and the instance target date as two separate
                        // objects.
                        overviewTargetDate.SourceSystemDetails.Add(new SourceSystemDetail(
                            instanceName,
                            destinationDatabase,
                            GetNullableColumn<DateTime?>(reader, "Import_End"),
                            GetNullableColumn<DateTime?>(reader, "Consume_End"),
                            GetNullableColumn<DateTime?>(reader, "Handoff_End"),
                            GetNullableColumn<DateTime?>(reader, "Date_Queued"),
                            GetNullableColumn<string>(reader, "Import_Error"),
                            GetNullableColumn<string>(reader, "Consume_Error"),
                            GetNullableColumn<string>(reader, "Handoff_Error")));
                        targetDateRow.SourceSystemDetails.Add(new SourceSystemDetail(
                            instanceName,
                            destinationDatabase,
                            GetNullableColumn<DateTime?>(reader, "Import_End"),
                            GetNullableColumn<DateTime?>(reader, "Consume_End"),
                            GetNullableColumn<DateTime?>(reader, "Handoff_End"),
                            GetNullableColumn<DateTime?>(reader, "Date_Queued"),
                            GetNullableColumn<string>(reader, "Import_Error"),
                            GetNullableColumn<string>(reader, "Consume_Error"),
                            GetNullableColumn<string>(reader, "Handoff_Error")));
                    }
                }
            }

            return output;
        }

        public static List<string> GetModules()
        {
            List<string> output = new List<string>();
            // The "All" entry comes first; the log readers treat a Module filter equal to "All" as
            // no module filter and send no @Module parameter.
            output.Add("All");

            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                SqlCommand moduleCommand = connection.CreateCommand();
                moduleCommand.CommandType = CommandType.StoredProcedure;
                moduleCommand.CommandText = "Client.GetModules";
                SqlDataReader reader = moduleCommand.ExecuteReader();
                while (reader.Read())
                {
                    output.Add((string)reader["Module"]);
                }
            }

            return output;
        }

        public static DataTable GetOrganizationMetadata()
        {
            //Load into DataTable and return.

            DataTable output = new DataTable();
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                SqlCommand importManagerCommand = connection.CreateCommand();
                importManagerCommand.CommandType = CommandType.StoredProcedure;
                importManagerCommand.CommandText = "Client.GetOrganizationMetadata";
                SqlDataReader reader = importManagerCommand.ExecuteReader();
                // DataTable.Load takes its columns from whatever the procedure returns, so the
                // table's shape is set by the database.
                output.Load(reader);
            }
            return output;
        }

        public static ObservableCollection<ImportLogEntry> GetImportLog(BrideBex.ImportManagerDashboard.LogViewer.LogFilters filters, bool getSampleOnly)
        {
            //Parse data into an ObservableCollection of objects representing rows in the log table.

            ObservableCollection<ImportLogEntry> output = new ObservableCollection<ImportLogEntry>();
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                SqlCommand logSummaryCommand = connection.CreateCommand();
                logSummaryCommand.CommandType = CommandType.StoredProcedure;
                logSummaryCommand.CommandText = "Client.GetImportLog";
                // Each optional filter becomes a parameter only when it is set, so an unset filter
                // sends no parameter at all; @Sample is always sent.
                if (filters.Module != "All") { logSummaryCommand.Parameters.AddWithValue("@Module", filters.Module); }
                if (filters.TargetDateStart.HasValue) { logSummaryCommand.Parameters.AddWithValue("@TargetDateStart", filters.TargetDateStart); }
                if (filters.TargetDateEnd.HasValue) { logSummaryCommand.Parameters.AddWithValue("@TargetDateEnd", filters.TargetDateEnd); }
                if (filters.ErrorEncountered.HasValue) { logSummaryCommand.Parameters.AddWithValue("@ErrorEncountered", filters.ErrorEncountered); }
                if (filters.ExecutionDateStart.HasValue) { logSummaryCommand.Parameters.AddWithValue("@ExecutionDateStart", filters.ExecutionDateStart); }
                if (filters.ExecutionDateEnd.HasValue) { logSummaryCommand.Parameters.AddWithValue("@ExecutionDateEnd", filters.ExecutionDateEnd); }
                logSummaryCommand.Parameters.AddWithValue("@Sample", getSampleOnly);
                SqlDataReader reader = logSummaryCommand.ExecuteReader();

                while (reader.Read())
                {
                    // Import_Log_ID, Imported_File_Name and Import_Start are cast directly and
                    // must not be NULL, because a DBNull value makes the cast throw. The other
                    // columns go through GetNullableColumn.
                    output.Add(new ImportLogEntry(
                        (int)reader["Import_Log_ID"],
                        GetNullableColumn<string>(reader, "Instance_Name"),
                        (string)reader["Imported_File_Name"],
                        (DateTime)reader["Import_Start"],
                        GetNullableColumn<DateTime?>(reader, "Import_End"),
                        GetNullableColumn<string>(reader, "Error_Encountered"),
                        GetNullableColumn<int?>(reader, "File_Size"),
                        GetNullableColumn<bool?>(reader, "Is_Multi_Date")));
                }
            }
            return output;
        }

        public static ObservableCollection<ConsumeLogEntry> GetConsumeLog(BrideBex.ImportManagerDashboard.LogViewer.LogFilters filters, bool getSampleOnly)
        {
            //Parse data into an ObservableCollection of objects representing rows in the log table.

            ObservableCollection<ConsumeLogEntry> output = new ObservableCollection<ConsumeLogEntry>();
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                SqlCommand logSummaryCommand = connection.CreateCommand();
                logSummaryCommand.CommandType = CommandType.StoredProcedure;
                logSummaryCommand.CommandText = "Client.GetConsumeLog";
                // The same optional-parameter rule as GetImportLog; only @Sample is sent
                // unconditionally.
                if (filters.Module != "All") { logSummaryCommand.Parameters.AddWithValue("@Module", filters.Module); }
                if (filters.TargetDateStart.HasValue) { logSummaryCommand.Parameters.AddWithValue("@TargetDateStart", filters.TargetDateStart); }
                if (filters.TargetDateEnd.HasValue) { logSummaryCommand.Parameters.AddWithValue("@TargetDateEnd", filters.TargetDateEnd); }
                if (filters.ErrorEncountered.HasValue) { logSummaryCommand.Parameters.AddWithValue("@ErrorEncountered", filters.ErrorEncountered); }
                if (filters.ExecutionDateStart.HasValue) { logSummaryCommand.Parameters.AddWithValue("@ExecutionDateStart", filters.ExecutionDateStart); }
                if (filters.ExecutionDateEnd.HasValue) { logSummaryCommand.Parameters.AddWithValue("@ExecutionDateEnd", filters.ExecutionDateEnd); }
                logSummaryCommand.Parameters.AddWithValue("@Sample", getSampleOnly);
                SqlDataReader reader = logSummaryCommand.ExecuteReader();

                while (reader.Read())
                {
                    // Consume_Log_ID, Consumed_File_Name and Processing_Start must be non-NULL;
                    // the remaining columns may be NULL.
                    output.Add(new ConsumeLogEntry(
                        (int)reader["Consume_Log_ID"],
                        GetNullableColumn<string>(reader, "Instance_Name"),
                        (string)reader["Consumed_File_Name"],
                        (DateTime)reader["Processing_Start"],
                        GetNullableColumn<DateTime?>(reader, "Processing_End"),
                        GetNullableColumn<string>(reader, "Module"),
                        GetNullableColumn<DateTime?>(reader, "Target_Date"),
                        GetNullableColumn<DateTime?>(reader, "Pull_Date"),
                        GetNullableColumn<string>(reader, "Error_Encountered"),
                        GetNullableColumn<int?>(reader, "File_Size")));
                }
            }
            return output;
        }

        public static ObservableCollection<HandoffLogEntry> GetHandoffLog(BrideBex.ImportManagerDashboard.LogViewer.LogFilters filters, bool getSampleOnly)
        {
            //Parse data into an ObservableCollection of objects representing rows in the log table.

            ObservableCollection<HandoffLogEntry> output = new ObservableCollection<HandoffLogEntry>();
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                SqlCommand logSummaryCommand = connection.CreateCommand();
                logSummaryCommand.CommandType = CommandType.StoredProcedure;
                logSummaryCommand.CommandText = "Client.GetHandoffLog";
                if (filters.Module != "All") { logSummaryCommand.Parameters.AddWithValue("@Module", filters.Module); }
                if (filters.TargetDateStart.HasValue) { logSummaryCommand.Parameters.AddWithValue("@TargetDateStart", filters.TargetDateStart); }
                if (filters.TargetDateEnd.HasValue) { logSummaryCommand.Parameters.AddWithValue("@TargetDateEnd", filters.TargetDateEnd); }
                if (filters.ErrorEncountered.HasValue) { logSummaryCommand.Parameters.AddWithValue("@ErrorEncountered", filters.ErrorEncountered); }
                if (filters.ExecutionDateStart.HasValue) { logSummaryCommand.Parameters.AddWithValue("@ExecutionDateStart", filters.ExecutionDateStart); }
                if (filters.ExecutionDateEnd.HasValue) { logSummaryCommand.Parameters.AddWithValue("@ExecutionDateEnd", filters.ExecutionDateEnd); }
                logSummaryCommand.Parameters.AddWithValue("@Sample", getSampleOnly);
                SqlDataReader reader = logSummaryCommand.ExecuteReader();

                while (reader.Read())
                {
                    // Every column except Handoff_End and Error_Encountered is cast directly and
                    // must be non-NULL.
                    output.Add(new HandoffLogEntry(
                        (int)reader["Handoff_Log_ID"],
                        (string)reader["Destination_Database"],
                        (string)reader["Module"],
                        (DateTime)reader["Target_Date"],
                        (DateTime)reader["Handoff_Start"],
                        GetNullableColumn<DateTime?>(reader, "Handoff_End"),
                        GetNullableColumn<string>(reader, "Error_Encountered")));
                }
            }
            return output;
        }

        public static ObservableCollection<HandoffQueueEntry> GetHandoffQueue(BrideBex.ImportManagerDashboard.LogViewer.LogFilters filters, bool getSampleOnly)
        {
            //Parse data into an ObservableCollection of objects representing rows in the log table.

            ObservableCollection<HandoffQueueEntry> output = new ObservableCollection<HandoffQueueEntry>();
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                SqlCommand logSummaryCommand = connection.CreateCommand();
                logSummaryCommand.CommandType = CommandType.StoredProcedure;
                logSummaryCommand.CommandText = "Client.GetHandoffQueue";
                // Only the module and target-date filters are sent for the queue; the error and
                // execution-date filters on the same object are ignored here.
                if (filters.Module != "All") { logSummaryCommand.Parameters.AddWithValue("@Module", filters.Module); }
                if (filters.TargetDateStart.HasValue) { logSummaryCommand.Parameters.AddWithValue("@TargetDateStart", filters.TargetDateStart); }
                if (filters.TargetDateEnd.HasValue) { logSummaryCommand.Parameters.AddWithValue("@TargetDateEnd", filters.TargetDateEnd); }
                logSummaryCommand.Parameters.AddWithValue("@Sample", getSampleOnly);
                SqlDataReader reader = logSummaryCommand.ExecuteReader();

                while (reader.Read())
                {
                    // Every column is cast directly, so none may be NULL.
                    output.Add(new HandoffQueueEntry(
                        (int)reader["Handoff_Queue_ID"],
                        (string)reader["Destination_Database"],
                        (string)reader["Module"],
                        (DateTime)reader["Target_Date"],
                        (DateTime)reader["Date_Queued"],
                        (int)reader["Priority"]));
                }
            }
            return output;
        }

        public static ObservableCollection<Instance> GetInstances()
        {
            //Parse data into an ObservableCollection of Instance objects for use in the Column Checker.

            ObservableCollection<Instance> output = new ObservableCollection<Instance>();
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                SqlCommand instanceCommand = connection.CreateCommand();
                instanceCommand.CommandType = CommandType.StoredProcedure;
                instanceCommand.CommandText = "Client.GetInstances";
                SqlDataReader reader = instanceCommand.ExecuteReader();

                while (reader.Read())
                {
                    output.Add(new Instance((int)reader["Instance_ID"], (string)reader["Instance_Name"]));
                }
            }
            return output;
        }

        public static ObservableCollection<HandoffConfiguration> GetHandoffSettings()
        {
            //Parse data into an ObservableCollection of objects representing rows in the Handoff Setting table.

            ObservableCollection<HandoffConfiguration> output = new ObservableCollection<HandoffConfiguration>();
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                SqlCommand handoffConfigCommand = connection.CreateCommand();
                handoffConfigCommand.CommandType = CommandType.StoredProcedure;
                handoffConfigCommand.CommandText = "Client.GetHandoffSettings";
                SqlDataReader reader = handoffConfigCommand.ExecuteReader();

                while (reader.Read())
                {
                    // A NULL LabLinking reads as false through GetNullableColumn<bool>, which
                    // HandoffConfiguration turns into DateLinked.
                    output.Add(new HandoffConfiguration(
                        (string)reader["Destination_Database"],
                        GetNullableColumn<bool>(reader, "LabLinking"),
                        GetNullableColumn<int?>(reader, "BillingTolerance")));
                }
            }
            return output;
        }

        public static bool FileExists(int instanceID, string fileName)
        {
            //Checks for an existing log entry for the parameterized file.

            int check;
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                SqlCommand checkFileExistsCommand = connection.CreateCommand();
                checkFileExistsCommand.CommandType = CommandType.StoredProcedure;
                checkFileExistsCommand.CommandText = "Client.CheckFileExists";
                checkFileExistsCommand.Parameters.AddWithValue("@InstanceID", instanceID);
                checkFileExistsCommand.Parameters.AddWithValue("@FileName", fileName);

                // ExecuteScalar returns the first column of the first row, which must be an int
                // count; any positive count means a log entry exists.
                check = (int)checkFileExistsCommand.ExecuteScalar();
            }
            
            if (check > 0) { return true; }
            else { return false; }
        }

        public static ObservableCollection<CheckColumnResults> CheckColumns(int columnCheckerInstanceID, string columnCheckerFileName)
        {
            //Execute column checker stored procedure; return only lines that contain unexpected column counts.

            ObservableCollection<CheckColumnResults> output = new ObservableCollection<CheckColumnResults>();
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                SqlCommand columnCheckerCommand = connection.CreateCommand();
                columnCheckerCommand.CommandType = CommandType.StoredProcedure;
                columnCheckerCommand.CommandText = "Core.CheckFileColumns";
                columnCheckerCommand.Parameters.AddWithValue("@instance_ID", columnCheckerInstanceID);
                columnCheckerCommand.Parameters.AddWithValue("@file_path", columnCheckerFileName);
                columnCheckerCommand.Parameters.AddWithValue("@verbose", 1);
                SqlDataReader reader = columnCheckerCommand.ExecuteReader();

                while (reader.Read())
                {
                    // Actual_Columns is read as a 64-bit integer and narrowed to int, while
                    // Expected_Columns is read as 32-bit, so the procedure's column types must
                    // match these getters.
                    output.Add(new CheckColumnResults((string)reader["Line"],
                        (int)reader.GetInt64(reader.GetOrdinal("Actual_Columns")),
                        reader.GetInt32(reader.GetOrdinal("Expected_Columns"))));
                }
            }
            return output;
        }

        /// <summary>
        /// Called from a BackgroundWorker; worker is read during the wait, so it must be supplied.
        /// </summary>
        public static DataTable ParseFileData(int parseFileDataInstanceID, string parseFileDataFileName, BackgroundWorker worker)
        {
            //Executes the parser and returns a DataTable.
            DataTable output = new DataTable();
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                SqlCommand parseFileDataCommand = connection.CreateCommand();
                parseFileDataCommand.CommandType = CommandType.StoredProcedure;
                parseFileDataCommand.CommandText = "Core.ParseFileData";
                parseFileDataCommand.Parameters.AddWithValue("@instance_ID", parseFileDataInstanceID);
                parseFileDataCommand.Parameters.AddWithValue("@file_name", parseFileDataFileName);

                //Allow the sproc to run asynchronously so that it can be cancelled by the user.
                var command = parseFileDataCommand.BeginExecuteReader();
                // Polls every 100 ms until the reader is ready. If the worker is cancelled first,
                // the method returns null rather than an empty table, and leaving the using block
                // closes the connection. Once the query has completed, cancellation is no longer
                // checked while the rows load.
                while (!command.IsCompleted)
                {
                    if (worker.CancellationPending) { return null; }
                    Thread.Sleep(100);
                }
                var reader = parseFileDataCommand.EndExecuteReader(command);
                output.Load(reader);
            }
            return output;
        }

        /// <summary>
        /// Every setting goes through one procedure, selected by settingName; value is sent as
        /// given, so HandoffConfiguration passes a "True"/"False" string for one setting and a
        /// nullable int for the other.
        /// </summary>
        public static void UpdateHandoffSetting(string destinationDatabase, string settingName, object value)
        {
            //Pass new handoff setting value to the SQL config retainer.  Used in the parameter flyout.

            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                SqlCommand handoffConfigCommand = connection.CreateCommand();
                handoffConfigCommand.CommandType = CommandType.StoredProcedure;
                handoffConfigCommand.CommandText = "Client.SetHandoffSettings";
                handoffConfigCommand.Parameters.AddWithValue("@DestinationDatabase", destinationDatabase);
                handoffConfigCommand.Parameters.AddWithValue("@SettingName", settingName);
                handoffConfigCommand.Parameters.AddWithValue("@SettingValue", value);
                handoffConfigCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Looks up the column's ordinal, and on DBNull returns default(T): null for reference and
        /// nullable types, false for bool, 0 for int. Otherwise it unboxes the value, so T must
        /// match the column's type, e.g. int? for an int column, not long.
        /// </summary>
        static T GetNullableColumn<T>(SqlDataReader reader, string columnName)
        {
            return reader.IsDBNull(reader.GetOrdinal(columnName)) ? default(T) : (T)reader[columnName];
        }
    }
}
