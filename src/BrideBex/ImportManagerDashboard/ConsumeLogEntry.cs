/*
 * Carries one consume log row as settable properties, filled through a constructor that copies
 * each of its ten arguments unchanged into the property of the same name, with no checks or
 * conversions.
 */
using System;

namespace BrideBex.ImportManagerDashboard
{
    /// <summary>
    /// One consume log row. Every member but ConsumeLogID, ConsumedFileName and ProcessingStart is
    /// null when the database column was NULL.
    /// </summary>
    class ConsumeLogEntry
    {
        public int ConsumeLogID { get; set; }
        public string InstanceName { get; set; }
        public string ConsumedFileName { get; set; }
        public DateTime ProcessingStart { get; set; }
        public DateTime? ProcessingEnd { get; set; }
        public string Module { get; set; }
        public DateTime? TargetDate { get; set; }
        public DateTime? PullDate { get; set; }
        public string ErrorEncountered { get; set; }
        /// <summary>
        /// FileSize is an int?, so it can hold sizes only up to int.MaxValue.
        /// </summary>
        public int? FileSize { get; set; }

        /// <summary>
        /// Arguments follow the property order above; since instanceName, consumedFileName, module
        /// and errorEncountered are all strings, a swapped string argument still compiles and is
        /// stored as given.
        /// </summary>
        public ConsumeLogEntry(int consumeLogID, string instanceName, string consumedFileName, DateTime processingStart, DateTime? processingEnd, string module, DateTime? targetDate, DateTime? pullDate, string errorEncountered, int? fileSize)
        {
            this.ConsumeLogID = consumeLogID;
            this.InstanceName = instanceName;
            this.ConsumedFileName = consumedFileName;
            this.ProcessingStart = processingStart;
            this.ProcessingEnd = processingEnd;
            this.Module = module;
            this.TargetDate = targetDate;
            this.PullDate = pullDate;
            this.ErrorEncountered = errorEncountered;
            this.FileSize = fileSize;
        }
    }
}
