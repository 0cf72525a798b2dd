/*
 * Holds dashboard data for one instance and destination database, or for the aggregate of all of
 * them. The first part is a DataTable grid with one row per Module and Source System and one
 * Status column per month. The second is a dictionary from (module, source system, first of month)
 * to that month's TargetDateLevel objects. DBAccessor.GetOverviewTable adds the rows, month
 * columns and dictionary entries. UpdateStatuses then fills every grid cell from the dictionary
 * and rebuilds OldSources, the rows whose trailing month cells are empty or Complete back to a
 * month more than twelve months old. MonthDetailsView wraps the same table, so it shows these
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Collections.ObjectModel;

namespace BrideBex.ImportManagerDashboard
{
    class InstanceDatabaseLevel
    {
        public string InstanceName { get; set; }
        public string DestinationDatabase { get; set; }
        public DataTable MonthDetails { get; set; }
        public DataView MonthDetailsView { get; set; }
        /// <summary>
        /// Keys use the first day of the month so they match month headers once parsed back; each
        /// value lists the distinct target dates within that month.
        /// </summary>
        public Dictionary<Tuple<string, string, DateTime>, ObservableCollection<TargetDateLevel>> TargetDateDetails { get; set; }
        public List<Tuple<string, string>> OldSources { get; set; }

        public InstanceDatabaseLevel(string instanceName, string destinationDatabase)
        {
            this.InstanceName = instanceName;
            this.DestinationDatabase = destinationDatabase;
            MonthDetails = new DataTable();
            DataColumn ModuleColumn = new DataColumn("Module");
            DataColumn SourceSystemColumn = new DataColumn("Source System");
            MonthDetails.Columns.Add(ModuleColumn);
            MonthDetails.Columns.Add(SourceSystemColumn);
            // The composite key lets DBAccessor find a row with Rows.Find. Columns 0 and 1 must
            // stay Module and Source System, because UpdateStatuses reads them by index and treats
            // index 2 onward as months.
            MonthDetails.PrimaryKey = new DataColumn[] { ModuleColumn, SourceSystemColumn };
            TargetDateDetails = new Dictionary<Tuple<string, string, DateTime>, ObservableCollection<TargetDateLevel>>();
            MonthDetailsView = new DataView(MonthDetails);
            OldSources = new List<Tuple<string, string>>();
        }

        public void UpdateStatuses()
        {
            foreach (DataColumn c in MonthDetails.Columns)
            {
                if (c.ColumnName == "Module" || c.ColumnName == "Source System") { continue; }
                foreach (DataRow r in MonthDetails.Rows)
                {
                    string module = (string)r[0];
                    string sourceSystem = (string)r[1];
                    // Parsing "MM-yy" yields the first of that month, so the key built in
                    // GetStatus matches the one GetOverviewTable stored.
                    DateTime month = DateTime.ParseExact(c.ColumnName, "MM-yy", null);
                    // A null status is stored as DBNull.Value, since a DataRow cell holds DBNull
                    // rather than a C# null.
                    r[c.ColumnName] = (object)GetStatus(module, sourceSystem, month) ?? DBNull.Value;
                }
            }

            OldSources.Clear();
            foreach (DataRow r in MonthDetails.Rows)
            {
                // Walks month columns from the last one added back to index 2, in column order,
                // not date order. A cell with any other status stops the walk and keeps the row
                // out of the list. An empty or Complete cell whose month is more than twelve
                // months before today adds the row and stops. Example: a last column that is
                // Complete for a month fourteen months back adds the row at once.
                for (int i = MonthDetails.Columns.Count - 1; i >= 2; i--)
                {
                    bool stopFlag;
                    if (r[i] == DBNull.Value) { stopFlag = false; }
                    else if ((int)r[i] == (int)Status.Complete) { stopFlag = false; }
                    else { stopFlag = true; }
                    if (stopFlag) { break; }
                    if (!stopFlag && DateTime.ParseExact(MonthDetails.Columns[i].ColumnName, "MM-yy", null) < DateTime.Today.AddMonths(-12))
                    {
                        OldSources.Add(new Tuple<string, string>(r[0].ToString(), r[1].ToString()));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Combines one month's target dates. An empty collection gives AwaitingImport; otherwise
        /// the lowest WorstStatus value wins. When that result is AwaitingImport but at least one
        /// target date is Complete, CompleteAndAwaitingImport is returned instead.
        /// </summary>
        Status? GetStatus(string module, string sourceSystem, DateTime month)
        {
            ObservableCollection<TargetDateLevel> targetDateDetailsEntry = TargetDateDetails[new Tuple<string, string, DateTime>(module, sourceSystem, month)];
            Status? output = null;
            if (targetDateDetailsEntry.Count() == 0) { return Status.AwaitingImport; }
            bool stillLoaded = false;
            foreach (TargetDateLevel tDate in targetDateDetailsEntry)
            {
                if (output == null) { output = tDate.WorstStatus; }
                else if (tDate.WorstStatus < output) { output = tDate.WorstStatus; }
                if (tDate.WorstStatus == Status.Complete) { stillLoaded = true; }
            }
            if (output == Status.AwaitingImport && stillLoaded) { return Status.CompleteAndAwaitingImport; }
            else { return output; }
        }

    }
}
