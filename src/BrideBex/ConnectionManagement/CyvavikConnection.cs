/*
 * Describes one SQL Server database by server and database name and builds a Windows
 * integrated-security connection string from them, which both TestConnection and
 * LoadRoleMembershipsText open. TestConnection maps the outcome of one open attempt to a
 * ConnectionTestResult and records success in IsValid. LoadRoleMembershipsText replaces Roles with
 * a grouper built from the role names the server returns. Changing Server or Database does not
 * reset IsValid or Roles; they reflect the names in use when those methods last ran. Only Server
 * and Database take part in XML serialization.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml.Serialization;

namespace BrideBex.ConnectionManagement
{
    /// <summary>
    /// A SQL Server database reached with Windows integrated security.
    /// </summary>
    public class CyvavikConnection
    {
        public string Server { get; set; }
        public string Database { get; set; }

        /// <summary>
        /// Null until TestConnection has run.
        /// </summary>
        [XmlIgnore]
        public bool? IsValid { get; private set; }

        /// <summary>
        /// Starts as an all-false grouper built from an empty list, so it can be read before any
        /// roles are loaded.
        /// </summary>
        [XmlIgnore]
        public CyvavikRoleGrouper Roles { get; private set; } = new CyvavikRoleGrouper(new string[0]);

        public string BuildConnectionString()
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = Server;
            builder.InitialCatalog = Database;
            builder.IntegratedSecurity = true;
            return builder.ConnectionString;
        }

        /// <summary>
        /// Opens the database once and sets IsValid from the outcome.
        /// </summary>
        public ConnectionTestResult TestConnection()
        {
            ConnectionTestResult result;

            // If either name is missing, the result is NotSet without any network call, and
            // IsValid still becomes false below.
            if (string.IsNullOrWhiteSpace(Server) || string.IsNullOrWhiteSpace(Database))
            {
                result = ConnectionTestResult.NotSet;
            }
            else
            {
                try
                {
                    // The connection is opened and disposed at once; only whether Open throws
                    // matters.
                    using (SqlConnection conn = new SqlConnection(BuildConnectionString()))
                    {
                        conn.Open();
                    }
                    result = ConnectionTestResult.Success;
                }
                catch (SqlException ex)
                {
                    // 18456: login failed; 4060: the login cannot open the database.
                    if (ex.Number == 18456)
                        result = ConnectionTestResult.DoesNotHaveLogin;
                    else if (ex.Number == 4060)
                        result = ConnectionTestResult.NoDatabaseAccess;
                    else
                        result = ConnectionTestResult.CouldNotConnect;
                }
                catch (Exception)
                {
                    result = ConnectionTestResult.UnspecifiedFailure;
                }
            }

            // Every path assigns this, so IsValid is never null once TestConnection has returned.
            IsValid = result == ConnectionTestResult.Success;
            return result;
        }

        /// <summary>
        /// Reads the database roles the current login belongs to, directly or through a group.
        /// </summary>
        public void LoadRoleMembershipsText()
        {
            List<string> roleNames = new List<string>();

            using (SqlConnection conn = new SqlConnection(BuildConnectionString()))
            {
                conn.Open();
                SqlCommand command = conn.CreateCommand();
                command.CommandText = "SELECT name FROM sys.database_principals WHERE type = 'R' AND IS_ROLEMEMBER(name) = 1";

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        roleNames.Add(reader.GetString(0));
                }
            }

            // Assigned only after every row is read, so an exception from Open or the query leaves
            // the previous Roles in place.
            Roles = new CyvavikRoleGrouper(roleNames);
        }

        public override string ToString()
        {
            // Server SQL01 and Database Research give SQL01\Research; a null part contributes an
            // empty string.
            return Server + "\\" + Database;
        }
    }
}
