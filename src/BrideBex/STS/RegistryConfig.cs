/*
 * Adapts the RegistryImport base classes to one site. DBAccessor puts the site ID in front of
 * every case ID before the base class sees it, and keeps the raw IDs it has recorded. It also
 * loads the registry's documents and their per-column send flags from two tables into
 * RegistryMetadata objects keyed by document base name.
 */
using BrideBex.ConnectionManagement;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace BrideBex.STS
{
    class RegistryMetadata : RegistryImport.RegistryMetadata
    {
        public RegistryMetadata(decimal id, string name, bool sendAny, bool sendUnknown)
            : base(id, name, sendAny, sendUnknown)
        {
            // Replaces the base column map with one that ignores case, so a column name matches
            // however it is capitalised.
            ColumnsToExtract = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        }
    }

    class DBAccessor : RegistryImport.DBAccessor
    {
        private readonly string siteID;
        private HashSet<string> cases;

        public DBAccessor(int cyvavikRegistryID, string connectionString, string dateOfServiceDocument, string dateOfServiceColumn, string siteID)
            : base(cyvavikRegistryID, connectionString, dateOfServiceDocument, dateOfServiceColumn)
        {
            this.siteID = siteID;
            this.cases = new HashSet<string>();
        }

        /// <summary>
        /// Example: with siteID "S1" and caseID "42", the base class stores "S1.42" while cases
        /// keeps "42". ContainsCase must therefore be given the unprefixed ID.
        /// </summary>
        public override void AddRecord(string caseID, string patientID, int identifierType)
        {
            base.AddRecord(siteID + "." + caseID, patientID, identifierType);
            this.cases.Add(caseID);
        }

        public override void InsertData(string caseID, string documentName, string columnName, string columnDescription, string value, string valueDescription, int? rowNum = null)
        {
            base.InsertData(siteID + "." + caseID, documentName, columnName, columnDescription, value, valueDescription, rowNum);
        }

        /// <summary>
        /// Runs two queries on one connection. The first reads the documents; the second reads the
        /// columns joined back to their documents and adds each column to its document's entry.
        /// Dictionary.Add throws if two documents of the registry share a base name.
        /// </summary>
        public Dictionary<string, RegistryMetadata> GetMetadata()
        {
            using (var dbConn = new SqlConnection(connectionString))
            {
                dbConn.Open();
                var command = dbConn.CreateCommand();

                command.CommandType = CommandType.Text;
                command.CommandText = "SELECT CYVAVIK_Registry_Document_ID, Document_Base_Name, Send_Any, Send_Unknown "
                                    + "FROM CYVAVIK_Registry_Documents "
                                    + "WHERE CYVAVIK_Registry_ID = @cyvavikRegistryID";
                command.Parameters.AddWithValue("@cyvavikRegistryID", this.cyvavikRegistryID);
                var reader = command.ExecuteReader();

                var registryMetadata = new Dictionary<string, RegistryMetadata>();
                while (reader.Read())
                {
                    registryMetadata.Add((string)reader["Document_Base_Name"], 
                        new RegistryMetadata((decimal)reader["CYVAVIK_Registry_Document_ID"], 
                                            (string)reader["Document_Base_Name"],
                                            (bool)reader["Send_Any"],
                                            (bool)reader["Send_Unknown"]));
                }

                // The first reader is closed before the second ExecuteReader because the
                // connection accepts only one open reader at a time unless multiple active result
                // sets are enabled.
                reader.Close();

                command.CommandText = "SELECT Document_Base_Name, Column_Name, [Send] "
                                    + "FROM CYVAVIK_Registry_Columns "
                                    + "JOIN CYVAVIK_Registry_Documents ON CYVAVIK_Registry_Documents.CYVAVIK_Registry_Document_ID = CYVAVIK_Registry_Columns.CYVAVIK_Registry_Document_ID "
                                    + "WHERE CYVAVIK_Registry_ID = @cyvavikRegistryID";
                reader = command.ExecuteReader();

                while (reader.Read())
                {
                    // Both queries filter on the same registry ID, so the first loop has already
                    // added each column's document name to the dictionary.
                    registryMetadata[(string)reader["Document_Base_Name"]].AddColumn((string)reader["Column_Name"], (bool)reader["Send"]);
                }

                return registryMetadata;
            }
        }

        public bool ContainsCase(string caseId)
        {
            return this.cases.Contains(caseId);
        }
    }
}
