using System;

namespace BrideBex.RegistryImport
{
    /// <summary>
    /// Represents a single row in the database import log.
    /// </summary>
    internal class ImportLogStatus
    {
        /// <summary>
        /// When did the import occur?
        /// </summary>
        public DateTime ImportDate { get; set; }

        /// <summary>
        /// Where is the import located?
        /// </summary>
        public string FileLocation { get; set; }

        /// <summary>
        /// Did the import Succeed or Fail?
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Views need the ability to display an error message about certain failures.
        /// 
        /// This property stores that error message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// From ReadImportLog, status is always "Success" or "Error", and message is never null
        /// because the query turns NULL into an empty string.
        /// </summary>
        public ImportLogStatus(DateTime importDate, string filelocation, string status, string message)
        {
            this.ImportDate = importDate;
            this.FileLocation = filelocation;
            this.Status = status;
            this.Message = message;
        }
    }
}
