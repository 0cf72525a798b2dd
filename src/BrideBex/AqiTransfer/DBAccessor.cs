/*
 * Reads extract data through two stored procedures. Each call opens and disposes its own
 * SqlConnection built from the connection's BuildConnectionString, so no connection is shared
 * between calls. GetCaseList collects the GUID in the first column of every row. GetAqiCaseData
 * returns the first column of the first row as SqlXml, or null when no row comes back.
 */
using BrideBex.ConnectionManagement;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace BrideBex.AqiTransfer
{
    class DBAccessor
    {
        private CyvavikConnection Connection;

        public DBAccessor(CyvavikConnection connection)
        {
            Connection = connection;
        }

        public List<Guid> GetCaseList(DateTime StartDate, DateTime EndDate)
        {
            List<Guid> result = new List<Guid>();

            using (var connection = new SqlConnection(Connection.BuildConnectionString()))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "AQI_GetCaseList";
                command.Parameters.AddWithValue("@startDate", StartDate);
                command.Parameters.AddWithValue("@endDate", EndDate);
                // The procedure is always called with this flag set to false.
                command.Parameters.AddWithValue("@GetUnsentOnly", false);
                var dataReader = command.ExecuteReader();
                while (dataReader.Read())
                {
                    result.Add(dataReader.GetGuid(0));
                }
            }

            return result;
        }

        public SqlXml GetAqiCaseData(Guid caseId)
        {
            using (var connection = new SqlConnection(Connection.BuildConnectionString()))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "AQI_Extract";
                command.Parameters.AddWithValue("@caseId", caseId);
                var dataReader = command.ExecuteReader();
                // Only the first row is read; any further rows are ignored.
                if (dataReader.Read())
                {
                    return dataReader.GetSqlXml(0);
                }
            }

            return null;
        }
    }
}
