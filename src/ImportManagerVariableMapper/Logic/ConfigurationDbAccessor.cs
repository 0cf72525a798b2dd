/*
 * Implements the accessor against the Import Manager database: each method opens a new
 * SqlConnection, calls Client stored procedures and maps the rows onto shared data objects.
 * Instances, organizations, mapping types and concepts are cached, so the organizations from
 * GetAvailableOrganizations are the same objects that ReadVariable and FindOrganization attach to
 * each variable from GetSourceVariables and LoadPremappingConflicts. PersistMappings expands
 * merged variables and then writes one row per organization's variable. StartSession returns the
 * id that the other three session methods pass as @Session_ID.
 */
using ImportManagerVariableMapper.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace ImportManagerVariableMapper.Logic
{
    /// <summary>
    /// Reads and stores the mapping configuration in the Import Manager database, and keeps a mapper
    /// session there so that users can see who else is mapping.
    /// </summary>
    public class ConfigurationDbAccessor : BaseConfigurationAccessor
    {
        // One object per instance id, kept across calls.
        private Dictionary<int, SourceInstance> _instanceCache = new Dictionary<int, SourceInstance>();

        public ConfigurationDbAccessor(string dbConnectionString) : base(dbConnectionString)
        {
            // The base class leaves this cache unset, and FindOrganization relies on it being
            // created here.
            _organizationCache = new Dictionary<string, SourceOrganization>();
        }

        #region Sessions
        /// <summary>
        /// Records the current OS user name and machine name, and returns the new session id from
        /// the first column of the first row. Convert.ToInt32 accepts any numeric type the
        /// procedure returns, and a null result (no rows) becomes 0.
        /// </summary>
        public int StartSession()
        {
            using (var connection = new SqlConnection(_dbConnectionString))
            {
                connection.Open();
                SqlCommand command = CreateProcedure(connection, "Client.StartMapperSession");
                command.Parameters.AddWithValue("@User_Name", Environment.UserName);
                command.Parameters.AddWithValue("@Machine_Name", Environment.MachineName);
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Heartbeat: marks the session as still active.
        /// </summary>
        public void UpdateSession(int sessionId)
        {
            ExecuteSessionProcedure("Client.UpdateMapperSession", sessionId);
        }

        /// <summary>
        /// A message naming the other active sessions, or null when there are none.
        /// </summary>
        public string CheckForOtherSessions(int sessionId)
        {
            // Each row for another session adds one line giving its user, its machine and its last
            // heartbeat, formatted as the reader returns them.
            var message = new StringBuilder();
            using (var connection = new SqlConnection(_dbConnectionString))
            {
                connection.Open();
                SqlCommand command = CreateProcedure(connection, "Client.GetOtherMapperSessions");
                command.Parameters.AddWithValue("@Session_ID", sessionId);
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        message.AppendLine(string.Format("{0} on {1} (last active {2})", reader["User_Name"], reader["Machine_Name"], reader["Last_Heartbeat"]));
                    }
                }
            }
            // No rows means there are no other sessions, which is signalled by null rather than by
            // an empty string.
            if (message.Length == 0)
                return null;
            // AppendLine already ended the last session line, so the warning starts on its own
            // line. Example: two other sessions give the heading, two session lines and the
            // warning, four lines in all.
            return "Other mapping sessions are active:" + Environment.NewLine + message +
                "Mappings saved in one session may overwrite those of another.";
        }

        public void EndSession(int sessionId)
        {
            ExecuteSessionProcedure("Client.EndMapperSession", sessionId);
        }

        /// <summary>
        /// Shared by the heartbeat and end calls, which differ only in the procedure name and
        /// return nothing.
        /// </summary>
        private void ExecuteSessionProcedure(string name, int sessionId)
        {
            using (var connection = new SqlConnection(_dbConnectionString))
            {
                connection.Open();
                SqlCommand command = CreateProcedure(connection, name);
                command.Parameters.AddWithValue("@Session_ID", sessionId);
                command.ExecuteNonQuery();
            }
        }
        #endregion Sessions

        /// <summary>
        /// Instances come from Client.GetInstances. Each organization is cached under its instance
        /// and id, so that variables loaded later share the organization objects.
        /// </summary>
        public override List<SourceOrganization> GetAvailableOrganizations()
        {
            // Instances are read before organizations so that FindOrganization finds each instance
            // already named; an organization whose instance is not yet cached gets a placeholder
            // instance instead.
            var organizations = new List<SourceOrganization>();
            using (var connection = new SqlConnection(_dbConnectionString))
            {
                connection.Open();
                SqlCommand command = CreateProcedure(connection, "Client.GetInstances");
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int id = (int)reader["Instance_ID"];
                        // Existing instance objects are updated in place, so a placeholder created
                        // earlier by FindOrganization takes its real name here.
                        if (!_instanceCache.TryGetValue(id, out SourceInstance instance))
                        {
                            instance = new SourceInstance { Id = id };
                            _instanceCache.Add(id, instance);
                        }
                        instance.Name = (string)reader["Instance_Name"];
                    }
                }

                // The instance reader is disposed before this command runs, because the connection
                // allows only one open reader at a time.
                command = CreateProcedure(connection, "Client.GetMapperOrganizations");
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // An organization seen before keeps its object, and only its name is
                        // refreshed.
                        organizations.Add(FindOrganization((int)reader["Instance_ID"], (string)reader["Organization_ID"], (string)reader["Organization_Name"]));
                    }
                }
            }
            return organizations;
        }

        public override List<SourceVariable> GetSourceVariables()
        {
            var variables = new List<SourceVariable>();
            using (var connection = new SqlConnection(_dbConnectionString))
            {
                connection.Open();
                SqlCommand command = CreateProcedure(connection, "Client.GetSourceVariables");
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Each row makes a new variable object; only its type, organization and
                        // concept are shared with other objects.
                        var variable = new SourceVariable();
                        ReadVariable(reader, variable);
                        variables.Add(variable);
                    }
                }
            }
            return variables;
        }

        /// <summary>
        /// Stores each variable's concept, merged variables member by member. Variables are keyed by
        /// mapping type, instance, source system, organization name and variable id, as in the
        /// workbook, so variables imported from a workbook are stored too.
        /// </summary>
        public override void PersistMappings(List<SourceVariable> variables)
        {
            // Merged variables are replaced by their members first, so each organization's
            // variable gets its own SaveMapping call.
            List<SourceVariable> expanded = ExpandMergedVariables(variables);
            using (var connection = new SqlConnection(_dbConnectionString))
            {
                connection.Open();
                // All saves share one open connection and each call executes as it comes, so an
                // exception part-way leaves the earlier saves already run.
                foreach (SourceVariable variable in expanded)
                {
                    // A new command for each variable avoids adding the same parameter names twice
                    // to one command.
                    SqlCommand command = CreateProcedure(connection, "Client.SaveMapping");
                    command.Parameters.AddWithValue("@Mapping_Type_ID", variable.Type.Id);
                    command.Parameters.AddWithValue("@Instance_ID", variable.Organization.Instance.Id);
                    // A null SourceSystem is sent as DBNull.Value so that the procedure receives
                    // SQL NULL; a parameter whose value is null would not be sent with the call at
                    // all.
                    command.Parameters.AddWithValue("@Source_System", (object)variable.SourceSystem ?? DBNull.Value);
                    command.Parameters.AddWithValue("@Organization_Name", variable.Organization.Name);
                    command.Parameters.AddWithValue("@Variable_ID", variable.Id);
                    // Sentinel mappings are stored by their ids: 0 for Unmapped, -1 for Excluded
                    // and -2 for Skipped.
                    command.Parameters.AddWithValue("@CYVAVIK_Concept_ID", variable.MappedAs.Id);
                    command.Parameters.AddWithValue("@User_Name", Environment.UserName);
                    command.ExecuteNonQuery();
                }
            }
        }

        public override List<SourceVariablePremappingConflict> LoadPremappingConflicts()
        {
            var conflicts = new List<SourceVariablePremappingConflict>();
            using (var connection = new SqlConnection(_dbConnectionString))
            {
                connection.Open();
                SqlCommand command = CreateProcedure(connection, "Client.GetPremappingConflicts");
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var conflict = new SourceVariablePremappingConflict();
                        ReadVariable(reader, conflict);
                        // The recommended concept goes through FindConcept, so it is the same
                        // object as that of any variable mapped to the id, and ids 0, -1 and -2
                        // become the sentinels.
                        conflict.RecommendedMapping = FindConcept((int)reader["Recommended_Concept_ID"], reader["Recommended_Concept_Name"] as string);
                        conflicts.Add(conflict);
                    }
                }
            }
            return conflicts;
        }

        /// <summary>
        /// Rows the source holds for the variable; fast mode asks for a smaller sample.
        /// </summary>
        public override DataTable LoadSampleData(SourceVariable input, bool fastMode)
        {
            using (var connection = new SqlConnection(_dbConnectionString))
            {
                // The connection is never opened here, because SqlDataAdapter.Fill opens a closed
                // connection itself and closes it again when done.
                SqlCommand command = CreateProcedure(connection, "Client.GetSampleData");
                command.Parameters.AddWithValue("@Mapping_Type_ID", input.Type.Id);
                command.Parameters.AddWithValue("@Instance_ID", input.Organization.Instance.Id);
                command.Parameters.AddWithValue("@Source_System", (object)input.SourceSystem ?? DBNull.Value);
                command.Parameters.AddWithValue("@Variable_ID", input.Id);
                command.Parameters.AddWithValue("@Fast_Mode", fastMode);
                // The table is filled completely before the using block disposes the connection,
                // so the returned DataTable stays usable.
                return Fill(command);
            }
        }

        public override DataTable LoadMappingHistory(SourceInstance instance)
        {
            using (var connection = new SqlConnection(_dbConnectionString))
            {
                SqlCommand command = CreateProcedure(connection, "Client.GetMappingHistory");
                command.Parameters.AddWithValue("@Instance_ID", instance.Id);
                return Fill(command);
            }
        }

        /// <summary>
        /// Loads every result row into a new DataTable whose columns come from the result set, so
        /// the columns are whatever the procedure returns.
        /// </summary>
        private static DataTable Fill(SqlCommand command)
        {
            var table = new DataTable();
            using (var adapter = new SqlDataAdapter(command))
            {
                adapter.Fill(table);
            }
            return table;
        }

        /// <summary>
        /// Fills a variable from a row of Client.GetSourceVariables or Client.GetPremappingConflicts,
        /// reusing the cached organization, mapping type and concept objects.
        /// </summary>
        private void ReadVariable(SqlDataReader reader, SourceVariable variable)
        {
            int typeId = (int)reader["Mapping_Type_ID"];
            // GetMappingTypes queries the database only on its first call; Find returns null when
            // the type id is not among the loaded types.
            variable.Type = GetMappingTypes().Find(x => x.Id == typeId);
            variable.Organization = FindOrganization((int)reader["Instance_ID"], (string)reader["Organization_ID"], (string)reader["Organization_Name"]);
            variable.SourceSystem = reader["Source_System"] as string;
            variable.Id = (string)reader["Variable_ID"];
            variable.Name = reader["Variable_Name"] as string;
            variable.Count = (int)reader["Row_Count"];
            // A NULL concept id arrives as DBNull, which fails the int pattern, so the variable
            // counts as Unmapped; ids 0, -1 and -2 map to the sentinels through FindConcept.
            variable.MappedAs = reader["CYVAVIK_Concept_ID"] is int conceptId ? FindConcept(conceptId, reader["Concept_Name"] as string) : UnmappedConcept;
            variable.IsPremapped = (bool)reader["Is_Premapped"];
            variable.FirstSeen = (DateTime)reader["First_Seen"];
            variable.LastSeen = (DateTime)reader["Last_Seen"];
        }

        private SourceOrganization FindOrganization(int instanceId, string organizationId, string name)
        {
            // The key combines instance id and organization id, so the same organization id under
            // two instances yields two objects. Example: instance 3 with organization A7 gives the
            // key "3|A7".
            string key = instanceId + "|" + organizationId;
            if (!_organizationCache.TryGetValue(key, out SourceOrganization organization))
            {
                if (!_instanceCache.TryGetValue(instanceId, out SourceInstance instance))
                {
                    // The placeholder is named after its id, so instance 3 is named "3" until
                    // GetAvailableOrganizations reads the real name into this same object.
                    instance = new SourceInstance { Id = instanceId, Name = instanceId.ToString() };
                    _instanceCache.Add(instanceId, instance);
                }
                organization = new SourceOrganization { Instance = instance, Id = organizationId };
                _organizationCache.Add(key, organization);
            }
            // The name is overwritten on each lookup, so the row read most recently decides it for
            // every holder of this object.
            organization.Name = name;
            return organization;
        }
    }
}
