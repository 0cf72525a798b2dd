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
    internal class NsqipStatus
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
        /// How many Adult cases for /nsqip have been imported.
        /// </summary>
        public int AdultCases { get; set; }

        /// <summary>
        /// How many Ped cases for /nsqip have been imported.
        /// </summary>
        public int PedCases { get; set; }

        /// <summary>
        /// How many Unknown cases for /nsqip have been imported.
        /// </summary>
        public int UnknownCases { get; set; }

        /// <summary>
        /// When were cases uploaded for this month?
        /// </summary>
        public DateTime LastUploaded { get; set; }

        /// <summary>
        /// All values are set through setters. Month is the only nullable one. The case counts
        /// default to 0, and LastImported and LastUploaded default to DateTime.MinValue until
        /// assigned.
        /// </summary>
        public NsqipStatus()
        {
        }
    }
}
