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
    internal class StsStatus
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
        /// When were cases uploaded for this month?
        /// </summary>
        public DateTime LastUploaded { get; set; }

        /// <summary>
        /// This is filled through setters by ReadStsStatus. LastUploaded is not nullable, so it
        /// stays DateTime.MinValue when the database value is NULL, while Month stays null.
        /// </summary>
        public StsStatus()
        {
        }
    }
}
