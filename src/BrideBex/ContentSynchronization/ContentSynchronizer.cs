using BrideBex.ConnectionManagement;
using BrideBex.CyvavikWebService;
using SqlTableLibrary;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace BrideBex.ContentSynchronization
{
    /// <summary>
    /// Compares the concepts the record service publishes with those of the main database (dbo.CYVAVIK_Concepts)
    /// and of an Import Manager database (CYVAVIK.CYVAVIK_Concepts), and merges them in.
    /// </summary>
    public class ContentSynchronizer
    {
        readonly CyvavikConnection main;
        readonly CyvavikConnection importManager;

        public ContentSynchronizer(CyvavikConnection main, CyvavikConnection importManager)
        {
            this.main = main;
            this.importManager = importManager;
        }

        public DataTable RetrievePublishedConcepts()
        {
            RecordServiceClient client = new RecordServiceClient();
            try
            {
                return client.RetrieveContent(false, true, false, false, false, false).cyvavikConcepts;
            }
            finally
            {
                client.Close();
            }
        }

        /// <summary>
        /// The number of published concepts missing from the main database, and from the Import Manager database (null without one).
        /// </summary>
        public (int Main, int? ImportManager) CountMissing(DataTable published)
        {
            HashSet<int> publishedIds = new HashSet<int>(published.Rows.Cast<DataRow>().Select(r => (int)(decimal)r["CYVAVIK_Concept_ID"]));
            int missingMain = publishedIds.Except(ReadIds(main, "dbo.CYVAVIK_Concepts")).Count();
            int? missingImportManager = null;
            if (importManager != null)
                missingImportManager = publishedIds.Except(ReadIds(importManager, "CYVAVIK.CYVAVIK_Concepts")).Count();
            return (missingMain, missingImportManager);
        }

        static HashSet<int> ReadIds(CyvavikConnection connection, string table)
        {
            HashSet<int> ids = new HashSet<int>();
            using (SqlConnection conn = new SqlConnection(connection.BuildConnectionString()))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT CYVAVIK_Concept_ID FROM " + table;
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        ids.Add(System.Convert.ToInt32(reader[0]));
                }
            }
            return ids;
        }

        /// <summary>
        /// Merges the published concepts into the main database and, when given, the Import Manager database.
        /// </summary>
        public void Synchronize(DataTable published)
        {
            Merge(main, ForTable(published, "dbo.CYVAVIK_Concepts", typeof(decimal)));
            if (importManager != null)
                Merge(importManager, ForTable(published, "CYVAVIK.CYVAVIK_Concepts", typeof(int)));
        }

        /// <summary>
        /// A copy of the published concepts named after the target table, with the concept id in that table's type.
        /// </summary>
        public static DataTable ForTable(DataTable published, string tableName, System.Type idType)
        {
            DataTable copy = published.Clone();
            copy.TableName = tableName;
            copy.Columns["CYVAVIK_Concept_ID"].DataType = idType;
            foreach (DataRow row in published.Rows)
                copy.ImportRow(row);
            return copy;
        }

        static void Merge(CyvavikConnection connection, DataTable table)
        {
            using (SqlConnection conn = new SqlConnection(connection.BuildConnectionString()))
            {
                new SqlLink(conn).MergeTable(table, false);
            }
        }
    }
}
