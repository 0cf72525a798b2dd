/*
 * Plain data holder for one import log row, built by DBAccessor.GetImportLog. InstanceName,
 * ImportEnd, ErrorEncountered, FileSize and IsMultiDate may be null because the reader maps
 * database NULLs to null for them.
 */
using System;

namespace BrideBex.ImportManagerDashboard
{
    class ImportLogEntry
    {
        public int ImportLogID { get; set; }
        public string InstanceName { get; set; }
        public string ImportedFileName { get; set; }
        public DateTime ImportStart { get; set; }
        public DateTime? ImportEnd { get; set; }
        public string ErrorEncountered { get; set; }
        public int? FileSize { get; set; }
        public bool? IsMultiDate { get; set; }

        public ImportLogEntry(int importLogID, string instanceName, string importedFileName, DateTime importStart, DateTime? importEnd, string errorEncountered, int? fileSize, bool? isMultiDate)
        {
            this.ImportLogID = importLogID;
            this.InstanceName = instanceName;
            this.ImportedFileName = importedFileName;
            this.ImportStart = importStart;
            this.ImportEnd = importEnd;
            this.ErrorEncountered = errorEncountered;
            this.FileSize = fileSize;
            this.IsMultiDate = isMultiDate;
        }
    }
}
