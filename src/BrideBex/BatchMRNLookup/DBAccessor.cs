using BrideBex.ConnectionManagement;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace BrideBex.BatchMRNLookup
{
    /// <summary>
    /// Reads the MRN (AIMS_Patients.AIMS_reg_num) of each case's patient.
    /// </summary>
    internal class DBAccessor
    {
        private readonly CyvavikConnection connection;

        public DBAccessor(CyvavikConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// One (case ID, MRN) pair for each ID of the table's "ID" column; the MRN is null when no case matches or its MRN is NULL.
        /// </summary>
        public List<Tuple<Guid, string>> GetMRNs(DataTable ids)
        {
            List<Tuple<Guid, string>> mrns = new List<Tuple<Guid, string>>();

            using (SqlConnection conn = new SqlConnection(connection.BuildConnectionString()))
            {
                conn.Open();
                foreach (DataRow row in ids.Rows)
                {
                    SqlCommand command = conn.CreateCommand();
                    command.CommandText = @"SELECT TOP 1 p.AIMS_reg_num FROM AIMS_IntraopCaseInfo c
JOIN AIMS_Patients p ON p.CYVAVIK_Patient_ID = c.CYVAVIK_Patient_ID
WHERE c.CYVAVIK_Case_ID = @caseId";
                    command.Parameters.AddWithValue("@caseId", (Guid)row["ID"]);

                    object mrn = command.ExecuteScalar();
                    mrns.Add(Tuple.Create((Guid)row["ID"], mrn == null || mrn == DBNull.Value ? null : mrn.ToString()));
                }
            }

            return mrns;
        }
    }
}
