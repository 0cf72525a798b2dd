/*
 * Plain data holder for one handoff log row, filled by DBAccessor.GetHandoffLog. Only HandoffEnd
 * and ErrorEncountered receive nulls from the reader, and the constructor takes its arguments in
 * the reader's column order.
 */
using System;

namespace BrideBex.ImportManagerDashboard
{
    class HandoffLogEntry
    {
        public int HandoffLogID { get; set; }
        public string DestinationDatabase { get; set; }
        public string Module { get; set; }
        public DateTime TargetDate { get; set; }
        public DateTime HandoffStart { get; set; }
        public DateTime? HandoffEnd { get; set; }
        public string ErrorEncountered { get; set; }

        public HandoffLogEntry(int handoffLogID, string destinationDatabase, string module, DateTime targetDate, DateTime handoffStart, DateTime? handoffEnd, string errorEncountered)
        {
            this.HandoffLogID = handoffLogID;
            this.DestinationDatabase = destinationDatabase;
            this.Module = module;
            this.TargetDate = targetDate;
            this.HandoffStart = handoffStart;
            this.HandoffEnd = handoffEnd;
            this.ErrorEncountered = errorEncountered;
        }
    }
}
