using System;
using System.Collections.ObjectModel;

namespace BrideBex.ImportManagerDashboard
{
    /// <summary>
    /// One target date within a module-month, holding the import details of each instance-database
    /// pair that loaded it.
    /// </summary>
    class TargetDateLevel
    {
        public DateTime TargetDate { get; set; }
        public string SourceSystem { get; set; }
        public ObservableCollection<SourceSystemDetail> SourceSystemDetails { get; set; }

        /// <summary>
        /// The lowest CurrentStatus of the details, lower Status values counting as worse; a null
        /// status is passed over while another is found. With no details nothing was imported.
        /// </summary>
        public Status? WorstStatus
        {
            get
            {
                if (SourceSystemDetails.Count == 0) { return Status.AwaitingImport; }
                Status? output = null;
                foreach (SourceSystemDetail detail in SourceSystemDetails)
                {
                    Status? status = detail.CurrentStatus;
                    if (status != null && (output == null || status < output)) { output = status; }
                }
                return output;
            }
        }

        public TargetDateLevel(DateTime targetDate, string sourceSystem)
        {
            this.TargetDate = targetDate;
            this.SourceSystem = sourceSystem;
            this.SourceSystemDetails = new ObservableCollection<SourceSystemDetail>();
        }
    }
}
