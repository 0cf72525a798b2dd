/*
 * Carries one handoff queue row as settable properties, set by a constructor that copies its six
 * arguments unchanged.
 */
using System;

namespace BrideBex.ImportManagerDashboard
{
    /// <summary>
    /// One row of the handoff queue.
    /// </summary>
    class HandoffQueueEntry
    {
        public int HandoffQueueID { get; set; }
        public string DestinationDatabase { get; set; }
        public string Module { get; set; }
        /// <summary>
        /// Both dates and Priority are non-nullable, so a missing value can't be represented here
        /// and has to be resolved before construction.
        /// </summary>
        public DateTime TargetDate { get; set; }
        public DateTime DateQueued { get; set; }
        public int Priority { get; set; }

        public HandoffQueueEntry(int handoffQueueID, string destinationDatabase, string module, DateTime targetDate, DateTime dateQueued, int priority)
        {
            this.HandoffQueueID = handoffQueueID;
            this.DestinationDatabase = destinationDatabase;
            this.Module = module;
            this.TargetDate = targetDate;
            this.DateQueued = dateQueued;
            this.Priority = priority;
        }
    }
}
