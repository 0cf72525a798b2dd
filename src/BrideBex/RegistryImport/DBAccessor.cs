/*
 * Buffers registry import rows in memory, bulk-copies them into SQL Server, and runs the status,
 * log, patient-matching and settings queries. Cases from AddRecord and values from InsertData
 * collect in three DataTables. They are written when a value buffer passes 10,000 rows or when
 * Flush is called, and buffered cases are written and merged before any values. Every other method
 * opens, uses and disposes its own connection. Most queries filter on the registry ID given at
 * construction, but the cardiac status and log queries and the case merge do not pass it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;

namespace BrideBex.RegistryImport
{
    /// <summary>
    /// Reads and writes registry import data in the local database.
    /// </summary>
    internal class DBAccessor
    {
        /// <summary>
        /// Passed to each SqlConnection this class creates; no connection is held between calls.
        /// </summary>
        protected string connectionString;
        protected int cyvavikRegistryID;
        /// <summary>
        /// Set once at construction and used only as stored procedure arguments by the status
        /// queries.
        /// </summary>
        protected readonly string dateOfServiceDocument;
        protected readonly string dateOfServiceColumn;
        /// <summary>
        /// Buffer of values without a row number, filled by InsertData; its TableName doubles as
        /// the bulk copy destination.
        /// </summary>
        protected DataTable dataToInsert;
        /// <summary>
        /// Buffer of values that carry a row number; same rules as dataToInsert plus a Row_Num
        /// column.
        /// </summary>
        protected DataTable dataDetailsToInsert;
        /// <summary>
        /// Buffer of cases from AddRecord, bulk-copied into the working table and then merged by a
        /// stored procedure.
        /// </summary>
        protected DataTable casesToInsert;

        public DBAccessor(int cyvavikRegistryID, string connectionString, string dateOfServiceDocument, string dateOfServiceColumn)
        {
            this.cyvavikRegistryID = cyvavikRegistryID;
            this.connectionString = connectionString;
            this.dateOfServiceDocument = dateOfServiceDocument;
            this.dateOfServiceColumn = dateOfServiceColumn;

            // SqlBulkCopy is given no column mappings, so it matches columns by position. The
            // order in which columns are added here must therefore match the column order of each
            // destination table, and TableName is used as the destination name.
            this.dataToInsert = new DataTable("dbo.Registry_CaseInfo");
            this.dataToInsert.Columns.Add("CYVAVIK_Registry_ID", typeof(decimal));
            this.dataToInsert.Columns.Add("Registry_Case_ID", typeof(string));
            this.dataToInsert.Columns.Add("Document_Base_Name", typeof(string));
            this.dataToInsert.Columns.Add("Column_Name", typeof(string));
            this.dataToInsert.Columns.Add("Column_Description", typeof(string));
            this.dataToInsert.Columns.Add("Value_Original", typeof(string));
            this.dataToInsert.Columns.Add("Value_Scrubbed", typeof(string));
            this.dataToInsert.Columns.Add("Value_Description", typeof(string));

            this.dataDetailsToInsert = new DataTable("dbo.Registry_CaseInfoDetails");
            this.dataDetailsToInsert.Columns.Add("CYVAVIK_Registry_ID", typeof(decimal));
            this.dataDetailsToInsert.Columns.Add("Registry_Case_ID", typeof(string));
            this.dataDetailsToInsert.Columns.Add("Document_Base_Name", typeof(string));
            // Row_Num is a string column; the int given to InsertData is converted when assigned.
            this.dataDetailsToInsert.Columns.Add("Row_Num", typeof(string));
            this.dataDetailsToInsert.Columns.Add("Column_Name", typeof(string));
            this.dataDetailsToInsert.Columns.Add("Column_Description", typeof(string));
            this.dataDetailsToInsert.Columns.Add("Value_Original", typeof(string));
            this.dataDetailsToInsert.Columns.Add("Value_Scrubbed", typeof(string));
            this.dataDetailsToInsert.Columns.Add("Value_Description", typeof(string));

            this.casesToInsert = new DataTable("dbo.Registry_WorkingTable");
            this.casesToInsert.Columns.Add("CYVAVIK_Registry_ID", typeof(decimal));
            this.casesToInsert.Columns.Add("Registry_Patient_ID", typeof(string));
            this.casesToInsert.Columns.Add("Registry_Case_ID", typeof(string));
            this.casesToInsert.Columns.Add("CYVAVIK_Registry_Identifier_Type", typeof(int));
        }

        /// <summary>
        /// Write all buffered rows to the database.
        /// </summary>
        public void Flush()
        {
            // Cases go first and are merged before any values are written, the same order
            // InsertData uses when a buffer overflows. Each step is skipped when its buffer is
            // empty, so a Flush with nothing buffered opens no connection.
            if (this.casesToInsert.Rows.Count > 0)
            {
                this.CommitDataToDatabase(this.casesToInsert);
                this.MergeCaseWorktable();
            }

            if (this.dataToInsert.Rows.Count > 0)
            {
                this.CommitDataToDatabase(this.dataToInsert);
            }

            if (this.dataDetailsToInsert.Rows.Count > 0)
            {
                this.CommitDataToDatabase(this.dataDetailsToInsert);
            }
        }

        /// <summary>
        /// Monthly import status for the thoracic registry.
        /// </summary>
        public virtual ObservableCollection<StsStatus> GetImportStatus()
        {
            // The reader is consumed inside the using block because it needs the connection open;
            // the returned collection is fully built before the connection is disposed.
            using (SqlConnection conn = new SqlConnection(this.connectionString))
            {
                conn.Open();
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "dbo.Registry_StsThoracicGetStatus";
                // The thoracic procedure takes the registry ID plus the date-of-service document
                // and column set at construction.
                command.Parameters.AddWithValue("CYVAVIK_Registry_ID", this.cyvavikRegistryID);
                command.Parameters.AddWithValue("DateOfServiceDocument", this.dateOfServiceDocument);
                command.Parameters.AddWithValue("DateOfServiceColumn", this.dateOfServiceColumn);

                return ReadStsStatus(command.ExecuteReader());
            }
        }

        /// <summary>
        /// Monthly import status for the cardiac registry.
        /// </summary>
        public virtual ObservableCollection<StsStatus> GetImportStatus_C()
        {
            using (SqlConnection conn = new SqlConnection(this.connectionString))
            {
                conn.Open();
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "dbo.Registry_StsCardiacGetStatus";
                // Unlike the thoracic query, only the date-of-service column is passed.
                command.Parameters.AddWithValue("DateOfServiceColumn", this.dateOfServiceColumn);

                return ReadStsStatus(command.ExecuteReader());
            }
        }

        /// <summary>
        /// Builds one StsStatus per result row, in the order the procedure returns them; an empty
        /// result yields an empty collection.
        /// </summary>
        private static ObservableCollection<StsStatus> ReadStsStatus(SqlDataReader reader)
        {
            ObservableCollection<StsStatus> statuses = new ObservableCollection<StsStatus>();
            while (reader.Read())
            {
                StsStatus status = new StsStatus();
                // Month stays null when the column is NULL. PercentPatientMatched, Count and
                // LastImported are cast directly, so they must be non-NULL or the cast throws.
                if (!reader.IsDBNull(reader.GetOrdinal("Month")))
                    status.Month = (DateTime)reader["Month"];

                status.PercentMatched = (decimal)reader["PercentPatientMatched"];
                status.Count = (int)reader["Count"];
                status.LastImported = (DateTime)reader["LastImported"];

                // A NULL LastUploaded leaves the property at default(DateTime), since that
                // property is not nullable.
                if (!reader.IsDBNull(reader.GetOrdinal("LastUploaded")))
                    status.LastUploaded = (DateTime)reader["LastUploaded"];

                statuses.Add(status);
            }
            return statuses;
        }

        /// <summary>
        /// All import log rows for this registry, newest first.
        /// </summary>
        public virtual ObservableCollection<ImportLogStatus> GetImportLog()
        {
            using (SqlConnection conn = new SqlConnection(this.connectionString))
            {
                conn.Open();
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.Text;
                // ISNULL turns a missing message into an empty string so ReadImportLog can cast
                // Message to string; rows arrive newest first by Start_DT.
                command.CommandText = "SELECT Start_DT, Document_Location, Error, ISNULL(Message, '') Message FROM Registry_Log WHERE CYVAVIK_Registry_ID = @CYVAVIK_Registry_ID ORDER BY Start_DT DESC";
                command.Parameters.AddWithValue("CYVAVIK_Registry_ID", this.cyvavikRegistryID);

                // The log rows are read while the connection is still open.
                return ReadImportLog(command.ExecuteReader());
            }
        }

        /// <summary>
        /// All import log rows for the cardiac registry, newest first.
        /// </summary>
        public virtual ObservableCollection<ImportLogStatus> GetImportLog_C()
        {
            using (SqlConnection conn = new SqlConnection(this.connectionString))
            {
                conn.Open();
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.Text;
                // This filters on a fixed registry ID instead of this instance's
                // cyvavikRegistryID.
                command.CommandText = "SELECT Start_DT, Document_Location, Error, ISNULL(Message, '') Message FROM Registry_Log WHERE CYVAVIK_Registry_ID = 3 ORDER BY Start_DT DESC";

                return ReadImportLog(command.ExecuteReader());
            }
        }

        private static ObservableCollection<ImportLogStatus> ReadImportLog(SqlDataReader reader)
        {
            ObservableCollection<ImportLogStatus> log = new ObservableCollection<ImportLogStatus>();
            while (reader.Read())
            {
                // A NULL or false Error counts as "Success"; only true is shown as "Error".
                string status = reader.IsDBNull(reader.GetOrdinal("Error")) || !(bool)reader["Error"] ? "Success" : "Error";
                // Start_DT and Document_Location are cast directly and must not be NULL.
                log.Add(new ImportLogStatus((DateTime)reader["Start_DT"], (string)reader["Document_Location"], status, (string)reader["Message"]));
            }
            return log;
        }

        /// <summary>
        /// Buffer a case for insertion into the working table.
        /// </summary>
        public virtual void AddRecord(string caseID, string patientID, int identifierType)
        {
            // Nothing is written here; the row waits until Flush runs or until a value buffer
            // passes 10,000 rows.
            DataRow row = this.casesToInsert.NewRow();
            row["CYVAVIK_Registry_ID"] = this.cyvavikRegistryID;
            row["Registry_Patient_ID"] = patientID;
            row["Registry_Case_ID"] = caseID;
            row["CYVAVIK_Registry_Identifier_Type"] = identifierType;
            this.casesToInsert.Rows.Add(row);
        }

        /// <summary>
        /// Runs the stored procedure with no parameters, so it acts on whatever the working table
        /// holds. It must follow the bulk copy of casesToInsert, as both callers do.
        /// </summary>
        private void MergeCaseWorktable()
        {
            using (SqlConnection conn = new SqlConnection(this.connectionString))
            {
                conn.Open();
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "Registry_AddNewCaseBatched";
                command.ExecuteNonQuery();
            }
        }

        private void RunCaseInsert()
        {
            // Returns early on an empty buffer, so no bulk copy or merge runs when there are no
            // new cases.
            if (this.casesToInsert.Rows.Count == 0)
                return;

            this.CommitDataToDatabase(this.casesToInsert);
            this.MergeCaseWorktable();
        }

        /// <summary>
        /// Buffer a value of a case; values with a row number go to the details table.
        /// </summary>
        public virtual void InsertData(string caseID, string documentName, string columnName, string columnDescription, string value, string valueDescription, int? rowNum = null)
        {
            // A null rowNum sends the value to the case-level buffer; any number sends it to the
            // details buffer.
            if (!rowNum.HasValue)
            {
                DataRow row = this.dataToInsert.NewRow();
                row["CYVAVIK_Registry_ID"] = this.cyvavikRegistryID;
                row["Registry_Case_Id"] = caseID;
                row["Document_Base_Name"] = documentName;
                row["Column_Name"] = columnName;
                row["Column_Description"] = columnDescription;
                row["Value_Original"] = value;
                // Both the original and the scrubbed column receive the same input value.
                row["Value_Scrubbed"] = value;
                row["Value_Description"] = valueDescription;
                this.dataToInsert.Rows.Add(row);

                // The test is strictly greater, so the 10,001st row triggers the write. Pending
                // cases are written and merged first, so values never reach the database ahead of
                // the cases buffered with them. The commit then empties this buffer.
                if (this.dataToInsert.Rows.Count > 10000)
                {
                    this.RunCaseInsert();
                    this.CommitDataToDatabase(this.dataToInsert);
                }
            }
            else
            {
                DataRow row = this.dataDetailsToInsert.NewRow();
                row["CYVAVIK_Registry_ID"] = this.cyvavikRegistryID;
                row["Registry_Case_Id"] = caseID;
                row["Document_Base_Name"] = documentName;
                // Only this branch sets Row_Num, since rowNum has a value here.
                row["Row_Num"] = rowNum;
                row["Column_Name"] = columnName;
                row["Column_Description"] = columnDescription;
                row["Value_Original"] = value;
                row["Value_Scrubbed"] = value;
                row["Value_Description"] = valueDescription;
                this.dataDetailsToInsert.Rows.Add(row);

                if (this.dataDetailsToInsert.Rows.Count > 10000)
                {
                    // Same order as the case-level branch: cases first, then the details buffer.
                    this.RunCaseInsert();
                    this.CommitDataToDatabase(this.dataDetailsToInsert);
                }
            }
        }

        /// <summary>
        /// Bulk-copies every row of the given buffer into the table named by its TableName, then
        /// empties the buffer so the next batch starts from zero rows.
        /// </summary>
        private void CommitDataToDatabase(DataTable input)
        {
            using (SqlConnection conn = new SqlConnection(this.connectionString))
            {
                conn.Open();
                // With no ColumnMappings, source columns are matched to destination columns by
                // ordinal position.
                SqlBulkCopy bulkCopy = new SqlBulkCopy(conn);
                bulkCopy.DestinationTableName = input.TableName;
                bulkCopy.WriteToServer(input);
                bulkCopy.Close();
            }
            // Clear runs only after WriteToServer returns. If the copy throws, the rows stay
            // buffered and are sent again by the next commit of this table.
            input.Clear();
        }

        /// <summary>
        /// Add a value to every case matched to the given registry patient.
        /// </summary>
        public virtual void InsertPatientData(string patientID, string documentName, string columnName, string columnDescription, string value, string valueDescription, int? rowNum = null)
        {
            // Unlike InsertData, this writes straight to the database with one stored procedure
            // call per matched case, and Flush has no effect on it.
            using (SqlConnection conn = new SqlConnection(this.connectionString))
            {
                conn.Open();
                SqlCommand select = conn.CreateCommand();
                select.CommandType = CommandType.Text;
                select.CommandText = "SELECT Registry_Case_ID FROM Registry_Matching WHERE Registry_Patient_ID = @Registry_Patient_ID AND CYVAVIK_Registry_ID = @CYVAVIK_Registry_ID";
                select.Parameters.AddWithValue("Registry_Patient_ID", patientID);
                select.Parameters.AddWithValue("CYVAVIK_Registry_ID", this.cyvavikRegistryID);

                // Case IDs are collected into a list and the reader is closed before the inserts
                // run, because without MARS a connection allows only one open reader at a time.
                SqlDataReader reader = select.ExecuteReader();
                List<string> caseIDs = new List<string>();
                while (reader.Read())
                {
                    caseIDs.Add((string)reader["Registry_Case_ID"]);
                }
                reader.Close();

                SqlCommand insert = conn.CreateCommand();
                insert.CommandType = CommandType.StoredProcedure;
                insert.CommandText = "Registry_AddData";
                // A patient with no rows in Registry_Matching yields an empty list, so nothing is
                // inserted. Two matched cases give two calls with the same values and different
                // Registry_Case_ID.
                foreach (string caseID in caseIDs)
                {
                    insert.Parameters.AddWithValue("CYVAVIK_Registry_ID", this.cyvavikRegistryID);
                    insert.Parameters.AddWithValue("Registry_Case_ID", caseID);
                    insert.Parameters.AddWithValue("Document_Base_Name", documentName);
                    insert.Parameters.AddWithValue("Column_Name", columnName);
                    insert.Parameters.AddWithValue("Value", value);
                    // A null rowNum, columnDescription or valueDescription is sent as DBNull.
                    insert.Parameters.AddWithValue("Row_Num", (object)rowNum ?? DBNull.Value);
                    insert.Parameters.AddWithValue("Column_Description", (object)columnDescription ?? DBNull.Value);
                    insert.Parameters.AddWithValue("Value_Description", (object)valueDescription ?? DBNull.Value);
                    insert.ExecuteNonQuery();
                    // Parameters are cleared after each call so the next iteration can add the
                    // same names again.
                    insert.Parameters.Clear();
                }
            }
        }

        /// <summary>
        /// Match registry patients to local patients by registration number or SSN, and flag
        /// the affected cases for de-identification and re-upload.
        /// </summary>
        public virtual void PerformPatientMatching()
        {
            // The batch runs in a fixed order. The two updates of AIMS_IntraopCaseInfo come first
            // because their filter keeps only Registry_Cases rows whose stored patient ID differs
            // from the matched one or is NULL. Once the later updates write the new patient IDs,
            // that filter would match nothing.
            using (SqlConnection conn = new SqlConnection(this.connectionString))
            {
                conn.Open();
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.Text;
                // Type 0 identifiers are compared after left-padding with zeros to 40 characters,
                // so '123' matches '000123'. For type 1, dashes are removed from the registry ID
                // and the local SSN is padded to 9 digits, so '012-34-5678' matches '12345678'.
                // The OUTPUT clauses collect each newly assigned patient ID. The final update ORs
                // 256 into ReUpload_CD, with NULL counting as 0 (NULL becomes 256, 1 becomes 257),
                // and sets upload status 2, only for cases whose status is 1 or 2.
                command.CommandText =
                    "UPDATE AIMS_IntraopCaseInfo SET CYVAVIK_Deid_Status_CD = 0 WHERE CYVAVIK_Case_ID IN  (SELECT CYVAVIK_Case_ID FROM Registry_Cases  JOIN Registry_Matching ON Registry_Matching.CYVAVIK_Registry_ID = Registry_Cases.CYVAVIK_Registry_ID \t\tAND Registry_Matching.Registry_Case_ID = Registry_Cases.Registry_Case_ID  JOIN AIMS_Patients ON CYVAVIK_Registry_Identifier_Type = 0 \t\tAND RIGHT('0000000000000000000000000000000000000000' + Registry_Patient_ID, 40) = RIGHT('0000000000000000000000000000000000000000' + AIMS_reg_num, 40)  JOIN AIMS_IntraopCaseInfo ON AIMS_IntraopCaseInfo.CYVAVIK_Patient_ID = AIMS_Patients.CYVAVIK_Patient_ID  WHERE (AIMS_Patients.CYVAVIK_Patient_ID <> Registry_Cases.CYVAVIK_Patient_ID OR Registry_Cases.CYVAVIK_Patient_ID IS NULL) \t\tAND Registry_Cases.CYVAVIK_Registry_ID = @CYVAVIK_Registry_ID);  " +
                    "UPDATE AIMS_IntraopCaseInfo SET CYVAVIK_Deid_Status_CD = 0 WHERE CYVAVIK_Case_ID IN  (SELECT CYVAVIK_Case_ID FROM Registry_Cases  JOIN Registry_Matching ON Registry_Matching.CYVAVIK_Registry_ID = Registry_Cases.CYVAVIK_Registry_ID \t\tAND Registry_Matching.Registry_Case_ID = Registry_Cases.Registry_Case_ID  JOIN AIMS_Patients ON CYVAVIK_Registry_Identifier_Type = 1  \tAND REPLACE(Registry_Patient_ID, '-', '') = RIGHT('000000000' + AIMS_ssn, 9)  JOIN AIMS_IntraopCaseInfo ON AIMS_IntraopCaseInfo.CYVAVIK_Patient_ID = AIMS_Patients.CYVAVIK_Patient_ID  WHERE (AIMS_Patients.CYVAVIK_Patient_ID <> Registry_Cases.CYVAVIK_Patient_ID OR Registry_Cases.CYVAVIK_Patient_ID IS NULL)  \tAND Registry_Cases.CYVAVIK_Registry_ID = @CYVAVIK_Registry_ID);  " +
                    "DECLARE\t@NewlyMatchedPatientIDs TABLE (CYVAVIK_Patient_ID UNIQUEIDENTIFIER);  " +
                    "UPDATE Registry_Cases SET CYVAVIK_Patient_ID = AIMS_Patients.CYVAVIK_Patient_ID OUTPUT Inserted.CYVAVIK_Patient_ID INTO @NewlyMatchedPatientIDs  FROM Registry_Cases  JOIN Registry_Matching ON Registry_Matching.CYVAVIK_Registry_ID = Registry_Cases.CYVAVIK_Registry_ID  \tAND Registry_Matching.Registry_Case_ID = Registry_Cases.Registry_Case_ID  JOIN AIMS_Patients ON CYVAVIK_Registry_Identifier_Type = 0  \tAND RIGHT('0000000000000000000000000000000000000000' + Registry_Patient_ID, 40) = RIGHT('0000000000000000000000000000000000000000' + AIMS_reg_num, 40)  WHERE (AIMS_Patients.CYVAVIK_Patient_ID <> Registry_Cases.CYVAVIK_Patient_ID OR Registry_Cases.CYVAVIK_Patient_ID IS NULL)  \tAND Registry_Cases.CYVAVIK_Registry_ID = @CYVAVIK_Registry_ID;  " +
                    "UPDATE Registry_Cases SET CYVAVIK_Patient_ID = AIMS_Patients.CYVAVIK_Patient_ID OUTPUT Inserted.CYVAVIK_Patient_ID INTO @NewlyMatchedPatientIDs  FROM Registry_Cases  JOIN Registry_Matching ON Registry_Matching.CYVAVIK_Registry_ID = Registry_Cases.CYVAVIK_Registry_ID  \tAND Registry_Matching.Registry_Case_ID = Registry_Cases.Registry_Case_ID  JOIN AIMS_Patients ON CYVAVIK_Registry_Identifier_Type = 1 AND REPLACE(Registry_Patient_ID, '-', '') = RIGHT('000000000' + AIMS_ssn, 9)  WHERE (AIMS_Patients.CYVAVIK_Patient_ID <> Registry_Cases.CYVAVIK_Patient_ID OR Registry_Cases.CYVAVIK_Patient_ID IS NULL)  \tAND Registry_Cases.CYVAVIK_Registry_ID = @CYVAVIK_Registry_ID;  " +
                    "UPDATE AIMS_IntraopCaseInfo SET CYVAVIK_ReUpload_CD = ISNULL(CYVAVIK_ReUpload_CD, 0) | 256, CYVAVIK_Upload_Status_CD = 2  WHERE CYVAVIK_Patient_ID IN (SELECT CYVAVIK_Patient_ID FROM @NewlyMatchedPatientIDs) AND CYVAVIK_Upload_Status_CD IN (1, 2);";
                // This one parameter value feeds every statement in the batch.
                command.Parameters.AddWithValue("CYVAVIK_Registry_ID", this.cyvavikRegistryID);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Load the document and column extraction settings of this registry, keyed by document name.
        /// </summary>
        public Dictionary<string, RegistryMetadata> GetMetadata()
        {
            using (SqlConnection conn = new SqlConnection(this.connectionString))
            {
                conn.Open();
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.Text;
                command.CommandText = "SELECT CYVAVIK_Registry_Document_ID, Document_Base_Name, Send_Any, Send_Unknown FROM CYVAVIK_Registry_Documents WHERE CYVAVIK_Registry_ID = @CYVAVIK_Registry_ID";
                command.Parameters.AddWithValue("CYVAVIK_Registry_ID", this.cyvavikRegistryID);

                SqlDataReader reader = command.ExecuteReader();
                Dictionary<string, RegistryMetadata> metadata = new Dictionary<string, RegistryMetadata>();
                while (reader.Read())
                {
                    // Dictionary.Add throws on a repeated Document_Base_Name, so document names
                    // must be unique within the registry.
                    metadata.Add((string)reader["Document_Base_Name"],
                        new RegistryMetadata((decimal)reader["CYVAVIK_Registry_Document_ID"], (string)reader["Document_Base_Name"], (bool)reader["Send_Any"], (bool)reader["Send_Unknown"]));
                }
                reader.Close();

                // The same command and its @CYVAVIK_Registry_ID parameter are reused, which works
                // only because the first reader has been closed.
                command.CommandText = "SELECT Document_Base_Name, Column_Name, [Send] FROM CYVAVIK_Registry_Columns JOIN CYVAVIK_Registry_Documents ON CYVAVIK_Registry_Documents.CYVAVIK_Registry_Document_ID = CYVAVIK_Registry_Columns.CYVAVIK_Registry_Document_ID WHERE CYVAVIK_Registry_ID = @CYVAVIK_Registry_ID";
                reader = command.ExecuteReader();
                while (reader.Read())
                {
                    // The indexer throws if a column's document was not loaded by the first query,
                    // and AddColumn throws on a repeated column name within one document.
                    metadata[(string)reader["Document_Base_Name"]].AddColumn((string)reader["Column_Name"], (bool)reader["Send"]);
                }
                return metadata;
            }
        }

        /// <summary>
        /// Add a row to the import log.
        /// </summary>
        public void Log(string filePath, decimal? CyvavikRegistryDocumentID, Guid logID, bool? error, string message)
        {
            using (SqlConnection conn = new SqlConnection(this.connectionString))
            {
                conn.Open();
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "Registry_AddLogRow";
                command.Parameters.AddWithValue("Log_ID", logID);
                command.Parameters.AddWithValue("CyvavikRegistryID", this.cyvavikRegistryID);
                command.Parameters.AddWithValue("DocumentLocation", filePath);
                // A missing document ID, error flag or message is sent as DBNull.
                command.Parameters.AddWithValue("CyvavikRegistryDocumentID", CyvavikRegistryDocumentID.HasValue ? (object)CyvavikRegistryDocumentID.Value : DBNull.Value);
                command.Parameters.AddWithValue("Error", error.HasValue ? (object)error.Value : DBNull.Value);
                command.Parameters.AddWithValue("Message", (object)message ?? DBNull.Value);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Complete a row of the import log.
        /// </summary>
        public void UpdateLog(string filePath, decimal? CyvavikRegistryDocumentID, Guid logID, bool error, string message)
        {
            using (SqlConnection conn = new SqlConnection(this.connectionString))
            {
                conn.Open();
                SqlCommand command = conn.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "Registry_UpdateLog";
                // The row is identified by the Guid given to Log. EndDT is the local clock at this
                // call, and Error is required here, unlike in Log.
                command.Parameters.AddWithValue("LogID", logID);
                command.Parameters.AddWithValue("CyvavikRegistryID", this.cyvavikRegistryID);
                command.Parameters.AddWithValue("EndDT", DateTime.Now);
                command.Parameters.AddWithValue("DocumentLocation", filePath);
                command.Parameters.AddWithValue("CyvavikRegistryDocumentID", CyvavikRegistryDocumentID.HasValue ? (object)CyvavikRegistryDocumentID.Value : DBNull.Value);
                command.Parameters.AddWithValue("Error", error);
                command.Parameters.AddWithValue("Message", (object)message ?? DBNull.Value);
                command.ExecuteNonQuery();
            }
        }
    }
}
