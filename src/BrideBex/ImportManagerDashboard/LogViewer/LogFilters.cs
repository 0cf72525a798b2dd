using System;

namespace BrideBex.ImportManagerDashboard.LogViewer
{
    /// <summary>
    /// Filters for the log queries. "All" leaves the module filter off, and a null filter is not
    /// sent.
    /// </summary>
    class LogFilters
    {
        public string Module { get; set; } = "All";
        public DateTime? TargetDateStart { get; set; }
        public DateTime? TargetDateEnd { get; set; }
        public bool? ErrorEncountered { get; set; }
        public DateTime? ExecutionDateStart { get; set; }
        public DateTime? ExecutionDateEnd { get; set; }
    }
}
