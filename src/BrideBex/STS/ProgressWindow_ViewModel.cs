using BrideBex.ConnectionManagement;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace BrideBex.STS
{
    /// <summary>
    /// Imports an STS export: a tab-delimited text file whose first line holds the column names,
    /// one operation per line. RecordID is the case, MedRecN (MRN) or SSN the patient, SurgDt the
    /// date of service. Its values are stored under the document "Main". The optional external
    /// file has the same shape (RecordID required); its values are stored under "External", and
    /// only for cases found in the main file.
    /// </summary>
    class ProgressWindow_ViewModel : RegistryImport.Progress_ViewModel
    {
        public const string MainDocument = "Main";
        public const string ExternalDocument = "External";
        public const string DateOfServiceColumn = "SurgDt";
        private const string CaseIdColumn = "RecordID";

        private readonly string filePath;
        private readonly MatchingIdentiferType matchingType;
        private readonly bool useExternalFile;
        private readonly string externalFilePath;
        private readonly DBAccessor dbAccessor;
        private Dictionary<string, RegistryMetadata> metadata;

        /// <summary>
        /// Raised when the import fails, after the user was told, so the window closes.
        /// </summary>
        public event EventHandler CloseRequest;

        public ProgressWindow_ViewModel(string filePath, CyvavikConnection connection, MatchingIdentiferType matchingType, bool useExternalFile, string externalFilePath, RegistryType registryType, string siteId)
            : base((int)registryType, "STS")
        {
            this.filePath = filePath;
            this.connection = connection;
            this.matchingType = matchingType;
            this.useExternalFile = useExternalFile;
            this.externalFilePath = externalFilePath;
            this.dbAccessor = new DBAccessor((int)registryType, connection.BuildConnectionString(), MainDocument, DateOfServiceColumn, siteId);
            // Keeps the percentage defined while the definitions synchronize.
            TotalRows = 1;
            ContentSync();
        }

        protected override void FileProcessor_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            metadata = dbAccessor.GetMetadata();

            string[] lines = File.ReadAllLines(filePath);
            string[] externalLines = useExternalFile ? File.ReadAllLines(externalFilePath) : new string[0];
            TotalRows = Math.Max(1, lines.Length + externalLines.Length);

            // The external file is read second, so ContainsCase knows every case of the main file.
            if (!ImportFile(worker, e, filePath, lines, MainDocument))
                return;
            if (useExternalFile && !ImportFile(worker, e, externalFilePath, externalLines, ExternalDocument))
                return;

            worker.ReportProgress(0, "Performing patient matching");
            dbAccessor.PerformPatientMatching();
        }

        /// <summary>
        /// Stores one file as one document between a Log and an UpdateLog row. Returns false when
        /// cancelled; a file without its ID columns throws.
        /// </summary>
        private bool ImportFile(BackgroundWorker worker, DoWorkEventArgs e, string path, string[] lines, string documentName)
        {
            Guid logId = Guid.NewGuid();
            decimal? documentId = metadata.ContainsKey(documentName) ? metadata[documentName].ID : (decimal?)null;
            dbAccessor.Log(path, documentId, logId, null, null);
            try
            {
                bool external = documentName == ExternalDocument;
                string[] header = lines.Length > 0 ? lines[0].Split('\t').Select(h => h.Trim()).ToArray() : new string[0];
                int caseColumn = IndexOf(header, CaseIdColumn);
                string patientColumnName = matchingType == MatchingIdentiferType.SSN ? "SSN" : "MedRecN";
                int patientColumn = IndexOf(header, patientColumnName);

                if (caseColumn == -1 || (!external && patientColumn == -1))
                    throw new InvalidDataException("The file " + path + " lacks the column " + (caseColumn == -1 ? CaseIdColumn : patientColumnName) + ".");

                if (metadata.ContainsKey(documentName) && !metadata[documentName].ExtractDocument())
                {
                    worker.ReportProgress(lines.Length);
                    dbAccessor.UpdateLog(path, documentId, logId, false, "The " + documentName + " file was not included as it has been marked for exclusion by CYVAVIK.");
                    return true;
                }

                worker.ReportProgress(1);
                for (int i = 1; i < lines.Length; i++)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        dbAccessor.UpdateLog(path, documentId, logId, false, "Process was cancelled while importing the " + documentName + " file.");
                        return false;
                    }

                    string[] values = lines[i].Split('\t');
                    string caseId = Value(values, caseColumn);
                    string patientId = Value(values, patientColumn);
                    // A row without its IDs, or an external row whose case is not in the main file, is skipped.
                    if (caseId == "" || (external ? !dbAccessor.ContainsCase(caseId) : patientId == ""))
                    {
                        worker.ReportProgress(1);
                        continue;
                    }

                    if (!external)
                        dbAccessor.AddRecord(caseId, patientId, (int)matchingType);

                    for (int column = 0; column < header.Length; column++)
                    {
                        string value = Value(values, column);
                        if (value != "" && (!metadata.ContainsKey(documentName) || metadata[documentName].ExtractColumn(header[column])))
                            dbAccessor.InsertData(caseId, documentName, header[column], null, value, null);
                    }
                    worker.ReportProgress(1);
                }

                dbAccessor.Flush();
                dbAccessor.UpdateLog(path, documentId, logId, false, "The " + documentName + " file was successfully imported.");
                return true;
            }
            catch (Exception ex)
            {
                dbAccessor.UpdateLog(path, documentId, logId, true, ex.Message);
                throw;
            }
        }

        private static int IndexOf(string[] header, string columnName)
        {
            return Array.FindIndex(header, h => string.Equals(h, columnName, StringComparison.OrdinalIgnoreCase));
        }

        private static string Value(string[] values, int column)
        {
            return column >= 0 && column < values.Length ? values[column].Trim() : "";
        }

        /// <summary>
        /// The base class reports a failed import to the user; then the window is asked to close.
        /// </summary>
        protected override void FileProcessor_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            base.FileProcessor_RunWorkerCompleted(sender, e);
            if (e.Error != null && CloseRequest != null)
                CloseRequest(this, EventArgs.Empty);
        }
    }
}
