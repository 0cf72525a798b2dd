using System;

namespace BrideBex.RegistryImport
{
    /// <summary>
    /// Represents the monthly import status of text files for a registry.
    /// </summary>
    /// <remarks>
    /// Most registrys are blocked by date of service (e.g. /STS).  We display a list to users
    /// which allows them to see import status, including the last time a case was imported for
    /// every month.
    /// </remarks>
    internal class Status
    {
        /// <summary>
        /// What month is this import from?
        /// </summary>
        public DateTime? Month { get; set; }

        /// <summary>
        /// How many patients were imported for this month?
        /// </summary>
        public Int32 Count { get; set; }

        /// <summary>
        /// What percentage of patients found in EHR records were matched?
        /// </summary>
        public Decimal PercentMatched { get; set; }

        /// <summary>
        /// When were cases imported for this month?
        /// </summary>
        public DateTime LastImported { get; set; }

        /// <summary>
        /// Month is the only optional value and defaults to null, matching the nullable property.
        /// Count, percentage and import time are required.
        /// </summary>
        public Status(int count, decimal percentMatched, DateTime lastImported, DateTime? month = null)
        {
            this.Month = month;
            this.Count = count;
            this.PercentMatched = percentMatched;
            this.LastImported = lastImported;
        }
    }
}
