/*
 * Static SQL Server data access for the registry import: it reads import status and log rows for
 * display, loads the document and column settings, writes cases and their values, runs patient
 * matching, and records log rows. All of its SQL is scoped to registry ID 1. Every method opens
 * and disposes its own SqlConnection built from the shared static ConnectionString, so that field
 * must be set before any call; MainWindow_ViewModel sets it in its constructor. Case keys are the
 * site ID and case ID joined by a dot, and AddRecord, InsertData and the lookup in
 * InsertPatientData all rely on that format.
 */
using BrideBex.RegistryImport;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BrideBex.NSQIP
{
    static class DBAccessor
    {
        /// <summary>
        /// Shared by every method in this class. It is read at each call rather than cached, so
        /// changing it affects only connections opened after the change.
        /// </summary>
        public static string ConnectionString;

        /// <summary>
        /// Builds one NsqipStatus per row returned by the Registry_NSQIPGetStatus procedure, in the
        /// order the procedure returns them. The result is an ObservableCollection so it can be
        /// bound directly.
        /// </summary>
        public static ObservableCollection<NsqipStatus> GetImportStatus()
        {
            using (var conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
            {
                conn.Open();
                var comm = conn.CreateCommand();
                comm.CommandType = System.Data.CommandType.StoredProcedure;
                comm.CommandText = "dbo.Registry_NSQIPGetStatus";

                var reader = comm.ExecuteReader();
                var returnObject = new ObservableCollection<NsqipStatus>();
                while (reader.Read())
                {
                    var stat = new NsqipStatus();
                    // Month and LastUploaded are the only columns checked for NULL; both are left
                    // unset on the status object when the database has no value.
                    if (!reader.IsDBNull(reader.GetOrdinal("Month")))
                        stat.Month = (DateTime)reader["Month"];
                    stat.PercentMatched = (decimal)reader["PercentPatientMatched"];
                    stat.Count = (int)reader["Count"];
                    stat.AdultCases = (int)reader["Adult_Cases"];
                    stat.PedCases = (int)reader["Ped_Cases"];
                    stat.UnknownCases = (int)reader["Unknown_Cases"];
                    stat.LastImported = (DateTime)reader["LastImported"];
                    if (!reader.IsDBNull(reader.GetOrdinal("LastUploaded")))
                        stat.LastUploaded = (DateTime)reader["LastUploaded"];
                    returnObject.Add(stat);
                }

                return returnObject;
            }
        }

        /// <summary>
        /// Returns every log row for registry 1, newest first by Start_DT, with the Error flag
        /// turned into the text "Success" or "Error".
        /// </summary>
        public static ObservableCollection<ImportLogStatus> GetImportLog()
        {
            using (var conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
            {
                conn.Open();
                var comm = conn.CreateCommand();
                comm.CommandType = System.Data.CommandType.Text;
                // ISNULL turns a missing Message into an empty string, which lets the (string)
                // cast below run on every row.
                comm.CommandText = "SELECT Start_DT, Document_Location, Error, ISNULL(Message, '') Message FROM Registry_Log WHERE CYVAVIK_Registry_ID = @CYVAVIK_Registry_ID ORDER BY Start_DT DESC";
                comm.Parameters.AddWithValue("CYVAVIK_Registry_ID", 1);

                var reader = comm.ExecuteReader();
                var returnObject = new ObservableCollection<ImportLogStatus>();
                while (reader.Read())
                {
                    // A NULL Document_Location shows as an empty string rather than null.
                    var fileLocation = "";
                    if (!reader.IsDBNull(reader.GetOrdinal("Document_Location")))
                        fileLocation = (string)reader["Document_Location"];
                    // A NULL Error counts as success; only an explicit true gives "Error".
                    if (reader.IsDBNull(reader.GetOrdinal("Error")) || !(bool)reader["Error"])
                        returnObject.Add(new ImportLogStatus((DateTime)reader["Start_DT"], fileLocation, "Success", (string)reader["Message"]));
                    else
                        returnObject.Add(new ImportLogStatus((DateTime)reader["Start_DT"], fileLocation, "Error", (string)reader["Message"]));
                }

                return returnObject;
            }
        }

        /// <summary>
        /// Registers one case through Registry_AddNewCase, passing the patient ID and the combined
        /// case key.
        /// </summary>
        public static void AddRecord(string siteID, string patientID, string caseID)
        {
            using (var conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
            {
                conn.Open();
                var comm = conn.CreateCommand();
                comm.CommandType = System.Data.CommandType.StoredProcedure;
                comm.CommandText = "Registry_AddNewCase";
                comm.Parameters.AddWithValue("CYVAVIK_Registry_ID", 1);
                comm.Parameters.AddWithValue("Registry_Patient_ID", patientID);
                // For example, site "12" and case "345" give the key "12.345". InsertPatientData
                // later finds cases by this site prefix.
                comm.Parameters.AddWithValue("Registry_Case_ID", siteID + "." + caseID);
                comm.Parameters.AddWithValue("CYVAVIK_Registry_Identifier_Type", (int)NSQIPAccessor.RegistryPatientIDType.NSQIP);
                comm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes one column value for one case through Registry_AddData. The optional descriptions
        /// and the row number go to the database as NULL when they are not supplied.
        /// </summary>
        public static void InsertData(string siteID, string caseID, string filePath, string columnName, string columnDescription, string value, string valueDescription = null, int? rowNum = null)
        {
            using (var conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
            {
                conn.Open();
                var comm = conn.CreateCommand();
                comm.CommandType = System.Data.CommandType.StoredProcedure;
                comm.CommandText = "Registry_AddData";
                comm.Parameters.AddWithValue("CYVAVIK_Registry_ID", 1);
                comm.Parameters.AddWithValue("Registry_Case_ID", siteID + "." + caseID);
                // Keeps only the text after the last backslash, so "C:\data\file.xlsx" becomes
                // "file.xlsx". When there is no backslash, LastIndexOf returns -1, the start index
                // becomes 0, and the whole string is kept.
                comm.Parameters.AddWithValue("Document_Base_Name", filePath.Substring(filePath.LastIndexOf('\\') + 1));
                comm.Parameters.AddWithValue("Column_Name", columnName);
                comm.Parameters.AddWithValue("Value", value);
                comm.Parameters.AddWithValue("Row_Num", (object)rowNum ?? DBNull.Value);
                if (columnDescription != null)
                    comm.Parameters.AddWithValue("Column_Description", columnDescription);
                else
                    comm.Parameters.AddWithValue("Column_Description", DBNull.Value);
                if (valueDescription != null)
                    comm.Parameters.AddWithValue("Value_Description", valueDescription);
                else
                    comm.Parameters.AddWithValue("Value_Description", DBNull.Value);
                comm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes the same column value to every case of this patient at this site. It first
        /// collects the matching case keys, then calls Registry_AddData once for each key. If no
        /// case matches, nothing is written.
        /// </summary>
        public static void InsertPatientData(string siteID, string patientID, string filePath, string columnName, string columnDescription, string value, string valueDescription, int? rowNum = null)
        {
            using (var conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
            {
                conn.Open();
                var caseComm = conn.CreateCommand();
                caseComm.CommandType = System.Data.CommandType.Text;
                // The LIKE pattern is the site ID followed by ".%", so site "12" matches keys such
                // as "12.345" but not "123.4".
                caseComm.CommandText = "SELECT Registry_Case_ID FROM Registry_Matching " +
                    "WHERE Registry_Patient_ID = @Registry_Patient_ID AND CYVAVIK_Registry_ID = 1" +
                    " AND Registry_Case_ID LIKE @Site_ID + '.%'";
                caseComm.Parameters.AddWithValue("Registry_Patient_ID", patientID);
                caseComm.Parameters.AddWithValue("Site_ID", siteID);
                System.Data.SqlClient.SqlDataReader matchingReader = caseComm.ExecuteReader();
                var caseIDs = new List<string>();
                while (matchingReader.Read())
                {
                    caseIDs.Add((string)matchingReader["Registry_Case_ID"]);
                }
                // The reader is closed before the insert command runs on the same connection,
                // because SqlClient does not allow a second command while a reader is open unless
                // MARS is enabled.
                matchingReader.Close();

                var comm = conn.CreateCommand();
                comm.CommandType = System.Data.CommandType.StoredProcedure;
                comm.CommandText = "Registry_AddData";
                foreach (var caseID in caseIDs)
                {
                    comm.Parameters.AddWithValue("CYVAVIK_Registry_ID", 1);
                    comm.Parameters.AddWithValue("Registry_Case_ID", caseID);
                    comm.Parameters.AddWithValue("Document_Base_Name", filePath.Substring(filePath.LastIndexOf('\\') + 1));
                    comm.Parameters.AddWithValue("Column_Name", columnName);
                    comm.Parameters.AddWithValue("Value", value);
                    comm.Parameters.AddWithValue("Row_Num", rowNum);
                    if (columnDescription != null)
                        comm.Parameters.AddWithValue("Column_Description", columnDescription);
                    else
                        comm.Parameters.AddWithValue("Column_Description", DBNull.Value);
                    if (valueDescription != null)
                        comm.Parameters.AddWithValue("Value_Description", valueDescription);
                    else
                        comm.Parameters.AddWithValue("Value_Description", DBNull.Value);
                    comm.ExecuteNonQuery();
                    // One command object is reused for every case, so its parameters are cleared
                    // after each execution. Without this, the next AddWithValue calls would add
                    // duplicate parameter names.
                    comm.Parameters.Clear();
                }
            }
        }

        /// <summary>
        /// Runs the whole matching batch as a single command for registry 1. It links registry
        /// cases to AIMS_Patients and flags the affected intraop cases.
        /// </summary>
        public static void PerformPatientMatching()
        {
            using (var conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
            {
                conn.Open();
                var comm = conn.CreateCommand();
                comm.CommandType = System.Data.CommandType.Text;
                // The two deid-status resets run first. They select cases whose registry patient
                // is NULL or different from the matched patient, and the Registry_Cases updates
                // below make those rows stop qualifying. Identifier type 0 compares both IDs
                // left-padded with zeros to 40 characters, so "123" and "000123" match. Type 1
                // removes dashes from the registry ID and compares it with AIMS_ssn padded to 9
                // digits. Patient IDs changed by the updates are captured through OUTPUT. The last
                // update ORs 256 into the reupload code, with ISNULL making a NULL code start from
                // 0.
                comm.CommandText = @"UPDATE AIMS_IntraopCaseInfo SET CYVAVIK_Deid_Status_CD = 0 WHERE CYVAVIK_Case_ID IN 
	(SELECT CYVAVIK_Case_ID FROM Registry_Cases 
		JOIN Registry_Matching ON Registry_Matching.CYVAVIK_Registry_ID = Registry_Cases.CYVAVIK_Registry_ID
		AND Registry_Matching.Registry_Case_ID = Registry_Cases.Registry_Case_ID 
		JOIN AIMS_Patients ON CYVAVIK_Registry_Identifier_Type = 0 
		AND RIGHT('0000000000000000000000000000000000000000' + Registry_Patient_ID, 40) = RIGHT('0000000000000000000000000000000000000000' + AIMS_reg_num, 40) 
		JOIN AIMS_IntraopCaseInfo ON AIMS_IntraopCaseInfo.CYVAVIK_Patient_ID = AIMS_Patients.CYVAVIK_Patient_ID 
		WHERE (AIMS_Patients.CYVAVIK_Patient_ID <> Registry_Cases.CYVAVIK_Patient_ID OR Registry_Cases.CYVAVIK_Patient_ID IS NULL) 
		AND Registry_Cases.CYVAVIK_Registry_ID = @CYVAVIK_Registry_ID);

UPDATE AIMS_IntraopCaseInfo SET CYVAVIK_Deid_Status_CD = 0 WHERE CYVAVIK_Case_ID IN 
	(SELECT CYVAVIK_Case_ID FROM Registry_Cases 
		JOIN Registry_Matching ON Registry_Matching.CYVAVIK_Registry_ID = Registry_Cases.CYVAVIK_Registry_ID
		AND Registry_Matching.Registry_Case_ID = Registry_Cases.Registry_Case_ID 
		JOIN AIMS_Patients ON CYVAVIK_Registry_Identifier_Type = 1 
		AND REPLACE(Registry_Patient_ID, '-', '') = RIGHT('000000000' + AIMS_ssn, 9) 
		JOIN AIMS_IntraopCaseInfo ON AIMS_IntraopCaseInfo.CYVAVIK_Patient_ID = AIMS_Patients.CYVAVIK_Patient_ID 
		WHERE (AIMS_Patients.CYVAVIK_Patient_ID <> Registry_Cases.CYVAVIK_Patient_ID OR Registry_Cases.CYVAVIK_Patient_ID IS NULL) 
		AND Registry_Cases.CYVAVIK_Registry_ID = @CYVAVIK_Registry_ID);
		
DECLARE	@NewlyMatchedPatientIDs TABLE (CYVAVIK_Patient_ID UNIQUEIDENTIFIER);

UPDATE Registry_Cases SET CYVAVIK_Patient_ID = AIMS_Patients.CYVAVIK_Patient_ID
OUTPUT Inserted.CYVAVIK_Patient_ID INTO @NewlyMatchedPatientIDs
FROM Registry_Cases
JOIN Registry_Matching ON Registry_Matching.CYVAVIK_Registry_ID = Registry_Cases.CYVAVIK_Registry_ID
	AND Registry_Matching.Registry_Case_ID = Registry_Cases.Registry_Case_ID
JOIN AIMS_Patients ON CYVAVIK_Registry_Identifier_Type = 0 
	AND RIGHT('0000000000000000000000000000000000000000' + Registry_Patient_ID, 40) = RIGHT('0000000000000000000000000000000000000000' + AIMS_reg_num, 40)
WHERE (AIMS_Patients.CYVAVIK_Patient_ID <> Registry_Cases.CYVAVIK_Patient_ID OR Registry_Cases.CYVAVIK_Patient_ID IS NULL)
	AND Registry_Cases.CYVAVIK_Registry_ID = @CYVAVIK_Registry_ID;

UPDATE Registry_Cases SET CYVAVIK_Patient_ID = AIMS_Patients.CYVAVIK_Patient_ID
OUTPUT Inserted.CYVAVIK_Patient_ID INTO @NewlyMatchedPatientIDs
FROM Registry_Cases
JOIN Registry_Matching ON Registry_Matching.CYVAVIK_Registry_ID = Registry_Cases.CYVAVIK_Registry_ID
	AND Registry_Matching.Registry_Case_ID = Registry_Cases.Registry_Case_ID
JOIN AIMS_Patients ON CYVAVIK_Registry_Identifier_Type = 1 AND REPLACE(Registry_Patient_ID, '-', '') = RIGHT('000000000' + AIMS_ssn, 9)
WHERE (AIMS_Patients.CYVAVIK_Patient_ID <> Registry_Cases.CYVAVIK_Patient_ID OR Registry_Cases.CYVAVIK_Patient_ID IS NULL)
	AND Registry_Cases.CYVAVIK_Registry_ID = @CYVAVIK_Registry_ID;
	
UPDATE AIMS_IntraopCaseInfo SET CYVAVIK_ReUpload_CD = ISNULL(CYVAVIK_ReUpload_CD, 0) | 256, CYVAVIK_Upload_Status_CD = 2
WHERE CYVAVIK_Patient_ID IN (SELECT CYVAVIK_Patient_ID FROM @NewlyMatchedPatientIDs) AND CYVAVIK_Upload_Status_CD IN (1, 2);";
                // One parameter feeds all five statements in the batch.
                comm.Parameters.AddWithValue("CYVAVIK_Registry_ID", 1);
                comm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns document settings keyed by Document_Base_Name, with each document's column flags
        /// attached. It needs two queries on one reused command.
        /// </summary>
        public static Dictionary<string, RegistryDocument> GetMetadata()
        {
            using (var conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
            {
                conn.Open();
                var comm = conn.CreateCommand();
                comm.CommandType = System.Data.CommandType.Text;
                comm.CommandText = "SELECT CYVAVIK_Registry_Document_ID, Document_Base_Name, Send_Any, Send_Unknown " +
                    "FROM CYVAVIK_Registry_Documents " +
                    "WHERE CYVAVIK_Registry_ID = 1";
                var reader = comm.ExecuteReader();
                var returnDict = new Dictionary<string, RegistryDocument>();
                while(reader.Read())
                {
                    // Dictionary.Add throws if two documents share a base name.
                    returnDict.Add((string)reader["Document_Base_Name"], new RegistryDocument((decimal)reader["CYVAVIK_Registry_Document_ID"], (string)reader["Document_Base_Name"], (bool)reader["Send_Any"], (bool)reader["Send_Unknown"]));
                }
                // Closed before the second ExecuteReader, because the same connection cannot have
                // two open readers.
                reader.Close();
                comm.CommandText = "SELECT Document_Base_Name, Column_Name, [Send] FROM CYVAVIK_Registry_Columns JOIN CYVAVIK_Registry_Documents ON CYVAVIK_Registry_Documents.CYVAVIK_Registry_Document_ID = CYVAVIK_Registry_Columns.CYVAVIK_Registry_Document_ID " +
                    "WHERE CYVAVIK_Registry_ID = 1";
                reader = comm.ExecuteReader();
                while (reader.Read())
                {
                    // This lookup always finds the document: the join and the registry filter
                    // limit rows to documents already loaded above. A column listed twice for one
                    // document makes AddColumn throw.
                    returnDict[(string)reader["Document_Base_Name"]].AddColumn((string)reader["Column_Name"], (bool)reader["Send"]);
                }
                return returnDict;
            }
        }

        /// <summary>
        /// Adds a log row under the given Guid through Registry_AddLogRow. The nullable document
        /// ID, error flag and message are sent as DBNull when they are absent.
        /// </summary>
        public static void Log(string filePath, decimal? CyvavikRegistryDocumentID, Guid logID, bool? error = null, string message = null)
        {
            using (var conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
            {
                conn.Open();
                var comm = conn.CreateCommand();
                comm.CommandType = System.Data.CommandType.StoredProcedure;
                comm.CommandText = "Registry_AddLogRow";
                comm.Parameters.AddWithValue("Log_ID", logID);
                comm.Parameters.AddWithValue("CyvavikRegistryID", 1);
                comm.Parameters.AddWithValue("DocumentLocation", filePath);
                if (CyvavikRegistryDocumentID.HasValue)
                    comm.Parameters.AddWithValue("CyvavikRegistryDocumentID", CyvavikRegistryDocumentID);
                else
                    comm.Parameters.AddWithValue("CyvavikRegistryDocumentID", DBNull.Value);
                if (error.HasValue)
                    comm.Parameters.AddWithValue("Error", error);
                else
                    comm.Parameters.AddWithValue("Error", DBNull.Value);
                if (message != null)
                    comm.Parameters.AddWithValue("Message", message);
                else
                    comm.Parameters.AddWithValue("Message", DBNull.Value);
                comm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Takes the same Guid as Log and, through Registry_UpdateLog, records the end time, the
        /// file and the required error flag and message.
        /// </summary>
        public static void UpdateLog(string filePath, decimal? CyvavikRegistryDocumentID, Guid logID, bool error, string message)
        {
            using (var conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
            {
                conn.Open();
                var comm = conn.CreateCommand();
                comm.CommandType = System.Data.CommandType.StoredProcedure;
                comm.CommandText = "Registry_UpdateLog";
                comm.Parameters.AddWithValue("LogID", logID);
                comm.Parameters.AddWithValue("CyvavikRegistryID", 1);
                // Uses local machine time, not UTC.
                comm.Parameters.AddWithValue("EndDT", DateTime.Now);
                comm.Parameters.AddWithValue("DocumentLocation", filePath);
                if (CyvavikRegistryDocumentID.HasValue)
                    comm.Parameters.AddWithValue("CyvavikRegistryDocumentID", CyvavikRegistryDocumentID);
                else
                    comm.Parameters.AddWithValue("CyvavikRegistryDocumentID", DBNull.Value);
                comm.Parameters.AddWithValue("Error", error);
                if (message != null)
                    comm.Parameters.AddWithValue("Message", message);
                else
                    comm.Parameters.AddWithValue("Message", DBNull.Value);
                comm.ExecuteNonQuery();
            }
        }
    }
}
