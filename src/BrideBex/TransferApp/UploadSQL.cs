/*
 * Holds the database side of the transfer app. UploadOptions carries one run's case selection and
 * date range. Each static UploadSQL method opens its own connection from
 * CyvavikConnection.BuildConnectionString, does one job and closes it, so the methods share no
 * state. Five methods export tables or queries as XML strings, one builds a deflate-compressed
 * case manifest and one reads the enabled export credential. GetCaseList rewrites upload and
 * reupload flags before asking getCases for IDs, so it changes data even when it returns nothing.
 * GetCaseXml, GetPatientIdentifiers, GetBriMetadata and MarkAsSent each work on a single case or
 * patient by ID.
 */
using CompressionLibrary;
using BrideBex.ConnectionManagement;
using BrideBex.TransferApp.Models;
using SharedTransferObjects;
using Spicy;
using Spicy.Primitives;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace BrideBex.TransferApp
{
    /// <summary>
    /// Options for one upload run. modularity is OR-ed into cyvavik_reupload_cd, so each bit in it
    /// marks one more reason to resend.
    /// </summary>
    public class UploadOptions
    {
        public SelectionType selectivity;
        public int modularity;
        public bool useDateRange;
        public DateTime? startDate;
        public DateTime? endDate;
        public bool updateBri;
        public bool updateBriOnly;
        public string briAddress;

        /// <summary>
        /// True only when both dates are set and startDate is not after endDate; equal dates count
        /// as a valid one-day range.
        /// </summary>
        public bool IsValidDateRange()
        {
            if (startDate == null || endDate == null || startDate > endDate)
            {
                return false;
            }
            return true;
        }
    }

    class ModularityException : Exception
    {
        public ModularityException(string message) : base(message)
        {
        }
    }

    static class UploadSQL
    {
        /// <summary>
        /// Reads all of Eval.Question_Responses into a DataTable and returns it as XML with the
        /// schema written inline, so the column types travel with the data. The DataTable name
        /// labels each row in the output.
        /// </summary>
        public static string GenerateValidationReport(CyvavikConnection connection)
        {
            DataTable validationTable = new DataTable("Eval.Question_Responses");

            using (SqlConnection dbConnection = new SqlConnection(connection.BuildConnectionString()))
            {
                dbConnection.Open();

                SqlCommand queryCmd = dbConnection.CreateCommand();
                queryCmd.CommandType = CommandType.Text;
                queryCmd.CommandText = "Select * from Eval.Question_Responses";

                SqlDataReader reader = queryCmd.ExecuteReader();
                validationTable.Load(reader);
            }

            // The table already holds every row in memory once the connection is closed, so the
            // XML is written without touching the database.
            StringWriter writer = new StringWriter();
            validationTable.WriteXml(writer, XmlWriteMode.WriteSchema);
            return writer.ToString();
        }

        /// <summary>
        /// Returns the location hierarchy as XML with no inline schema, ordered so that each
        /// location comes after its parent.
        /// </summary>
        public static string GenerateLocationReport(CyvavikConnection connection)
        {
            DataTable locationsTable = new DataTable("dbo.AIMS_Locations");

            using (SqlConnection dbConnection = new SqlConnection(connection.BuildConnectionString()))
            {
                dbConnection.Open();

                SqlCommand queryCmd = dbConnection.CreateCommand();
                queryCmd.CommandType = CommandType.Text;
                // The recursive CTE starts at root locations with no parent (level 0) and adds
                // each child one level below its parent; ordering by Row_Level puts parents first.
                // Example: a room under a floor under a building gets levels 2, 1 and 0. A
                // location whose parent chain never reaches a root is not returned.
                queryCmd.CommandText =
                @";WITH cte AS
                (
	                SELECT CYVAVIK_Location_ID, Location_Name, CYVAVIK_Institution_ID, Is_Procedure_Room, CYVAVIK_Parent_Location_ID, Location_Type, 0 AS Row_Level
	                FROM dbo.AIMS_Locations 
					WHERE CYVAVIK_Parent_Location_ID IS NULL
	                UNION ALL
	                SELECT l.CYVAVIK_Location_ID, l.Location_Name, l.CYVAVIK_Institution_ID, l.Is_Procedure_Room, l.CYVAVIK_Parent_Location_ID, l.Location_Type, cte.Row_Level + 1
	                FROM dbo.AIMS_Locations l
		                JOIN cte 
		                ON cte.CYVAVIK_Location_ID = l.CYVAVIK_Parent_Location_ID
                )

                SELECT CYVAVIK_Location_ID, Location_Name, CYVAVIK_Institution_ID, Is_Procedure_Room, CYVAVIK_Parent_Location_ID, Location_Type
				FROM cte
				ORDER BY Row_Level";

                SqlDataReader reader = queryCmd.ExecuteReader();
                locationsTable.Load(reader);
            }

            StringWriter writer = new StringWriter();
            locationsTable.WriteXml(writer);
            return writer.ToString();
        }

        /// <summary>
        /// Same pattern as GenerateValidationReport, applied to AIMS_CaseLocations, with the schema
        /// written inline.
        /// </summary>
        public static string GenerateCaseLocationReport(CyvavikConnection connection)
        {
            DataTable locationsTable = new DataTable("dbo.AIMS_CaseLocations");

            using (SqlConnection dbConnection = new SqlConnection(connection.BuildConnectionString()))
            {
                dbConnection.Open();

                SqlCommand queryCmd = dbConnection.CreateCommand();
                queryCmd.CommandType = CommandType.Text;
                queryCmd.CommandText = "SELECT * FROM AIMS_CaseLocations";

                SqlDataReader reader = queryCmd.ExecuteReader();
                locationsTable.Load(reader);
            }

            StringWriter writer = new StringWriter();
            locationsTable.WriteXml(writer, XmlWriteMode.WriteSchema);
            return writer.ToString();
        }

        /// <summary>
        /// Exports dbo.AIMS_LocationTagMembers as XML with no schema, so column types are not
        /// carried in the output.
        /// </summary>
        public static string GenerateLocationTagReport(CyvavikConnection connection)
        {
            DataTable tagsTable = new DataTable("dbo.AIMS_LocationTagMembers");

            using (SqlConnection dbConnection = new SqlConnection(connection.BuildConnectionString()))
            {
                dbConnection.Open();

                SqlCommand queryCmd = dbConnection.CreateCommand();
                queryCmd.CommandType = CommandType.Text;
                queryCmd.CommandText = "SELECT * FROM dbo.AIMS_LocationTagMembers";

                SqlDataReader reader = queryCmd.ExecuteReader();
                tagsTable.Load(reader);
            }

            StringWriter writer = new StringWriter();
            tagsTable.WriteXml(writer);
            return writer.ToString();
        }

        public static string GenerateStaffReport(CyvavikConnection connection)
        {
            DataTable staffTable = new DataTable("dbo.AIMS_StaffIdentifiers");

            using (SqlConnection dbConnection = new SqlConnection(connection.BuildConnectionString()))
            {
                dbConnection.Open();

                SqlCommand queryCmd = dbConnection.CreateCommand();
                queryCmd.CommandType = CommandType.Text;
                queryCmd.CommandText = "Select * FROM dbo.AIMS_StaffIdentifiers";

                SqlDataReader reader = queryCmd.ExecuteReader();
                staffTable.Load(reader);
            }

            StringWriter writer = new StringWriter();
            staffTable.WriteXml(writer, XmlWriteMode.WriteSchema);
            return writer.ToString();
        }

        /// <summary>
        /// Builds a deflate-compressed text manifest with one line per row from
        /// dbo.GenerateCaseManifest. Each line has six comma-separated fields: institution, CYVAVIK
        /// patient, converted AIMS patient, CYVAVIK case, converted AIMS case, and database name.
        /// </summary>
        public static byte[] GenerateCaseManifest(CyvavikConnection connection)
        {
            // Writes flow from the StreamWriter into the DeflateStream and then into the
            // MemoryStream. Nothing is complete until the writer is closed and the compressor
            // writes its final block.
            MemoryStream memStream = new MemoryStream();
            DeflateStream zipStream = new DeflateStream(memStream, CompressionMode.Compress);
            StreamWriter writer = new StreamWriter(zipStream);

            using (SqlConnection dbConnection = new SqlConnection(connection.BuildConnectionString()))
            {
                dbConnection.Open();

                SqlCommand queryCmd = dbConnection.CreateCommand();
                queryCmd.CommandType = CommandType.StoredProcedure;
                queryCmd.CommandText = "dbo.GenerateCaseManifest";

                var reader = queryCmd.ExecuteReader();
                while (reader.Read())
                {
                    // Institution and patient IDs are written as their ToString text; the AIMS IDs
                    // go through SimpleCompression.ConvertStringToHex using ASCII encoding.
                    writer.Write(reader["CYVAVIK_Institution_ID"].ToString());
                    writer.Write(",");
                    writer.Write(reader["CYVAVIK_Patient_ID"].ToString());
                    writer.Write(",");
                    writer.Write(SimpleCompression.ConvertStringToHex(reader["AIMS_Patient_ID"].ToString(), Encoding.ASCII));
                    writer.Write(",");

                    // A null case ID leaves the field empty but still writes the comma, so every
                    // line keeps six fields. A patient with no case gives a line shaped like
                    // "inst,patient,hex,,,db".
                    if (reader["CYVAVIK_Case_ID"] != DBNull.Value)
                    {
                        writer.Write(reader["CYVAVIK_Case_ID"].ToString());
                    }
                    writer.Write(",");

                    if (reader["AIMS_Case_ID"] != DBNull.Value)
                    {
                        writer.Write(SimpleCompression.ConvertStringToHex(reader["AIMS_Case_ID"].ToString(), Encoding.ASCII));
                    }

                    writer.Write(",");
                    // The last field is the connection's current database name, which is the same
                    // on every line.
                    writer.WriteLine(dbConnection.Database);
                }
            }

            // Closing the writer also closes the DeflateStream, which writes the remaining
            // compressed data. MemoryStream.ToArray still works after the stream is closed, so
            // Close must come before ToArray.
            writer.Close();
            return memStream.ToArray();
        }

        /// <summary>
        /// Returns the institution ID and credential bytes from the first enabled row of
        /// dbo.CYVAVIK_Export_Credentials. With no enabled row it returns -1 and a null array as
        /// the not-found marker. If several rows are enabled, the first one the server returns
        /// wins.
        /// </summary>
        public static KeyValuePair<int, byte[]> LoadExportCredential(CyvavikConnection connection)
        {
            using (var dbConnection = new SqlConnection(connection.BuildConnectionString()))
            {
                dbConnection.Open();
                SqlCommand queryCmd = dbConnection.CreateCommand();
                queryCmd.CommandType = CommandType.Text;
                queryCmd.CommandText = "SELECT * FROM dbo.CYVAVIK_Export_Credentials WHERE Is_Enabled = 1";

                SqlDataReader reader = queryCmd.ExecuteReader();
                if (reader.Read())
                {
                    // This table's institution ID is read directly as int, unlike the procedures
                    // used by GetCaseXml and GetBriMetadata, whose results are unboxed from
                    // decimal.
                    int cyvavikInstitutionId = (int)reader["CYVAVIK_Institution_ID"];
                    byte[] exportCredential = (byte[])reader["Export_Credential"];

                    return new KeyValuePair<int, byte[]>(cyvavikInstitutionId, exportCredential);
                }
            }

            return new KeyValuePair<int, byte[]>(-1, null);
        }

        /// <summary>
        /// Prepares flags, then lists the case IDs to upload. Unless updateBriOnly is set,
        /// selectivity All first moves cases with upload status 1 to status 2. Any selectivity
        /// other than NewOnly then sets reupload code 1 on status-2 cases that have no code, and
        /// ORs modularity into the code of every status-2 case. The getCases procedure picks the
        /// IDs. Each update runs as its own statement, so earlier updates stay in place if a later
        /// step fails.
        /// </summary>
        public static BlockingCollection<Guid> GetCaseList(CyvavikConnection connection, UploadOptions args)
        {
            BlockingCollection<Guid> uploadSet = new BlockingCollection<Guid>();

            using (var dbConnection = new SqlConnection(connection.BuildConnectionString()))
            {
                dbConnection.Open();

                if (!args.updateBriOnly)
                {
                    if (args.selectivity == SelectionType.All)
                    {
                        using (var resetCmd = dbConnection.CreateCommand())
                        {
                            // Moving status 1 to 2 first brings those cases into the next two
                            // updates, which only touch status 2.
                            resetCmd.CommandText = "UPDATE AIMS_IntraopCaseInfo SET cyvavik_upload_status_cd = 2 WHERE cyvavik_upload_status_cd = 1";

                            // The date filter is added only when both dates are set. DATEADD(day,
                            // 1, @endDate) combined with < makes the end date inclusive: an
                            // endDate at midnight covers every time on that day.
                            if (args.startDate != null && args.endDate != null)
                            {
                                resetCmd.CommandText += " AND AIMS_Scheduled_DT >= @startDate AND AIMS_Scheduled_DT < DATEADD(day, 1, @endDate)";

                                resetCmd.Parameters.AddWithValue("startDate", args.startDate);
                                resetCmd.Parameters.AddWithValue("endDate", args.endDate);
                            }

                            resetCmd.ExecuteNonQuery();
                        }
                    }

                    if (args.selectivity != SelectionType.NewOnly)
                    {
                        using (var clearCmd = dbConnection.CreateCommand())
                        {
                            // Cases that already have a non-zero code keep it; only null or 0
                            // becomes 1, so the OR below always adds to a code of at least 1.
                            clearCmd.CommandText = "UPDATE AIMS_IntraopCaseInfo SET cyvavik_reupload_cd = 1 WHERE cyvavik_upload_status_cd = 2 AND (CYVAVIK_Reupload_CD is null OR CYVAVIK_Reupload_CD = 0)";

                            if (args.startDate != null && args.endDate != null)
                            {
                                clearCmd.CommandText += " AND AIMS_Scheduled_DT >= @startDate AND AIMS_Scheduled_DT < DATEADD(day, 1, @endDate)";

                                clearCmd.Parameters.AddWithValue("startDate", args.startDate);
                                clearCmd.Parameters.AddWithValue("endDate", args.endDate);
                            }

                            clearCmd.ExecuteNonQuery();
                        }

                        using (var markCmd = dbConnection.CreateCommand())
                        {
                            // Example: modularity 4 on a case whose code was 0 gives 1, then 1|4 =
                            // 5; on a case already at 2 it gives 2|4 = 6. This step never clears
                            // bits that are already set.
                            markCmd.CommandText = "UPDATE AIMS_IntraopCaseInfo SET cyvavik_reupload_cd = (@modularity | cyvavik_reupload_cd) WHERE cyvavik_upload_status_cd = 2";

                            if (args.startDate != null && args.endDate != null)
                            {
                                markCmd.CommandText += " AND AIMS_Scheduled_DT >= @startDate AND AIMS_Scheduled_DT < DATEADD(day, 1, @endDate)";

                                markCmd.Parameters.AddWithValue("startDate", args.startDate);
                                markCmd.Parameters.AddWithValue("endDate", args.endDate);
                            }

                            markCmd.Parameters.AddWithValue("modularity", args.modularity);
                            markCmd.ExecuteNonQuery();
                        }
                    }
                }

                using (SqlCommand queryCmd = dbConnection.CreateCommand())
                {
                    queryCmd.CommandText = "getCases";

                    // Selectivity is sent as its integer enum value, and the dates are sent
                    // whether or not the updates above ran.
                    queryCmd.Parameters.AddWithValue("@selectivity", (int)args.selectivity);
                    queryCmd.Parameters.AddWithValue("@startDate", args.startDate);
                    queryCmd.Parameters.AddWithValue("@endDate", args.endDate);

                    queryCmd.CommandType = CommandType.StoredProcedure;
                    using (SqlDataReader reader = queryCmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Only the first column of each row is read, as a Guid case ID.
                            uploadSet.Add(reader.GetGuid(0));
                        }
                    }
                }
            }

            return uploadSet;
        }

        /// <summary>
        /// Calls the markSent procedure for one case on a new connection each time, allowing up to
        /// 180 seconds instead of the 30-second default command timeout.
        /// </summary>
        public static void MarkAsSent(CyvavikConnection connection, Guid caseId)
        {
            using (var dbConnection = new SqlConnection(connection.BuildConnectionString()))
            {
                dbConnection.Open();

                using (var uploadCmd = dbConnection.CreateCommand())
                {
                    uploadCmd.CommandText = "markSent";
                    uploadCmd.CommandType = CommandType.StoredProcedure;
                    uploadCmd.Parameters.AddWithValue("cyvavik_case_id", caseId);
                    uploadCmd.CommandTimeout = 180;

                    uploadCmd.ExecuteNonQuery();
                }
            }

        }

        /// <summary>
        /// Loads one case's upload document through dbo.Uploader_GetCaseDocument and returns null
        /// when the procedure yields no row; only the first row is used.
        /// </summary>
        public static UploadSnapshot GetCaseXml(CyvavikConnection connection, Guid cyvavikCaseId)
        {
            using (var dbConnection = new SqlConnection(connection.BuildConnectionString()))
            {
                using (var snapshotCmd = dbConnection.CreateCommand())
                {
                    dbConnection.Open();

                    snapshotCmd.CommandText = "dbo.Uploader_GetCaseDocument";
                    snapshotCmd.CommandType = CommandType.StoredProcedure;
                    snapshotCmd.Parameters.AddWithValue("@CYVAVIK_Case_ID", cyvavikCaseId);

                    var reader = snapshotCmd.ExecuteReader();
                    if (reader.Read())
                    {
                        UploadSnapshot snapshot = new UploadSnapshot();
                        // The institution ID arrives as a boxed decimal and must be unboxed as
                        // decimal before converting; casting the object straight to int would
                        // throw InvalidCastException.
                        snapshot.CyvavikInstitutionId = (int)(decimal)reader["CYVAVIK_Institution_ID"];
                        snapshot.CyvavikCaseId = (Guid)reader["CYVAVIK_Case_ID"];
                        snapshot.CyvavikPatientId = (Guid)reader["CYVAVIK_Patient_ID"];
                        snapshot.CaseTime = (DateTime)reader["Case_Time"];
                        snapshot.UploadDocCreateTime = (DateTime)reader["Create_Time"];
                        snapshot.UploaderUsername = (string)reader["Username"];
                        // The package bytes are kept exactly as stored; nothing is decompressed
                        // here.
                        snapshot.CompressedCaseXml = (byte[])reader["Compressed_Package"];

                        return snapshot;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the case's patient ID and institution ID, taken from the first row that
        /// TransferApp_GetBriMetadata returns.
        /// </summary>
        public static Tuple<Guid, int> GetBriMetadata(CyvavikConnection connnection, Guid caseID)
        {
            // The reads below overwrite these defaults before they are returned.
            Guid patientID = Guid.Empty;
            int institutionID = -1;

            using (SqlConnection dbConnection = new SqlConnection(connnection.BuildConnectionString()))
            {
                dbConnection.Open();

                SqlCommand queryCmd = dbConnection.CreateCommand();
                queryCmd.CommandType = CommandType.StoredProcedure;
                queryCmd.CommandText = "TransferApp_GetBriMetadata";
                queryCmd.Parameters.AddWithValue("@CYVAVIK_Case_ID", caseID);

                SqlDataReader reader = queryCmd.ExecuteReader();
                reader.Read();
                patientID = (Guid)reader["CYVAVIK_Patient_ID"];
                // Uses the same decimal-then-int unboxing as GetCaseXml.
                institutionID = (int)((decimal)reader["CYVAVIK_Institution_ID"]);
            }

            return new Tuple<Guid, int>(patientID, institutionID);
        }

        /// <summary>
        /// Turns the first AIMS_Patients row for the patient into named Field entries, adding one
        /// only for each column that is not null, so the array may be partial. Values are the raw
        /// column objects, except Street, which is built as a string.
        /// </summary>
        public static Spicy.Primitives.Field[] GetPatientIdentifiers(CyvavikConnection connection, Guid cyvavikPatientId)
        {
            var IDs = new List<Spicy.Primitives.Field>();

            using (var dbConnection = new SqlConnection(connection.BuildConnectionString()))
            {
                dbConnection.Open();

                SqlCommand queryCmd = dbConnection.CreateCommand();
                queryCmd.CommandType = CommandType.Text;
                queryCmd.CommandText = "SELECT * FROM AIMS_Patients WHERE CYVAVIK_Patient_ID = @CYVAVIK_Patient_ID";
                queryCmd.Parameters.AddWithValue("@CYVAVIK_Patient_ID", cyvavikPatientId);

                SqlDataReader reader = queryCmd.ExecuteReader();

                if (reader.Read())
                {
                    if (reader["AIMS_first_name"] != DBNull.Value)
                    {
                        // Field names differ from the column names; for example, AIMS_sex becomes
                        // Gender and AIMS_Address_Postal_Code becomes ZipCode.
                        Field FirstName = new Field { Name = "FirstName", Value = reader["AIMS_first_name"] };
                        IDs.Add(FirstName);
                    }
                    if (reader["AIMS_last_name"] != DBNull.Value)
                    {
                        Field LastName = new Field { Name = "LastName", Value = reader["AIMS_last_name"] };
                        IDs.Add(LastName);
                    }
                    if (reader["AIMS_middle_name"] != DBNull.Value)
                    {
                        Field MiddleName = new Field { Name = "MiddleName", Value = reader["AIMS_middle_name"] };
                        IDs.Add(MiddleName);
                    }
                    if (reader["AIMS_sex"] != DBNull.Value)
                    {
                        Field Gender = new Field { Name = "Gender", Value = reader["AIMS_sex"] };
                        IDs.Add(Gender);
                    }
                    if (reader["AIMS_dob"] != DBNull.Value)
                    {
                        Field DOB = new Field { Name = "DOB", Value = reader["AIMS_dob"] };
                        IDs.Add(DOB);
                    }
                    if (reader["AIMS_ssn"] != DBNull.Value)
                    {
                        Field SSN = new Field { Name = "SSN", Value = reader["AIMS_ssn"] };
                        IDs.Add(SSN);
                    }
                    if (reader["AIMS_Race_Text"] != DBNull.Value)
                    {
                        Field Race = new Field { Name = "Race", Value = reader["AIMS_Race_Text"] };
                        IDs.Add(Race);
                    }
                    // The two street lines merge into one Street field, joined by ", " only when
                    // both exist: lines A and B give "A, B", while B alone gives "B".
                    if ((reader["AIMS_Address_Street_1"] != DBNull.Value) || (reader["AIMS_Address_Street_2"] != DBNull.Value))
                    {
                        string street = "";
                        if (reader["AIMS_Address_Street_1"] != DBNull.Value)
                        {
                            street += reader["AIMS_Address_Street_1"]?.ToString();
                        }
                        if (reader["AIMS_Address_Street_2"] != DBNull.Value)
                        {
                            if (street != "") street += ", ";
                            street += reader["AIMS_Address_Street_2"]?.ToString();
                        }
                        Field Street = new Field { Name = "Street", Value = street };
                        IDs.Add(Street);
                    }
                    if (reader["AIMS_Address_City"] != DBNull.Value)
                    {
                        Field City = new Field { Name = "City", Value = reader["AIMS_Address_City"] };
                        IDs.Add(City);
                    }
                    if (reader["AIMS_Address_State_Province"] != DBNull.Value)
                    {
                        Field State = new Field { Name = "State", Value = reader["AIMS_Address_State_Province"] };
                        IDs.Add(State);
                    }
                    if (reader["AIMS_Address_Postal_Code"] != DBNull.Value)
                    {
                        Field ZipCode = new Field { Name = "ZipCode", Value = reader["AIMS_Address_Postal_Code"] };
                        IDs.Add(ZipCode);
                    }
                    if (reader["AIMS_Phone_Number"] != DBNull.Value)
                    {
                        Field Phone = new Field { Name = "PhoneNumber", Value = reader["AIMS_Phone_Number"] };
                        IDs.Add(Phone);
                    }
                    if (reader["AIMS_Medicaid_Identifier"] != DBNull.Value)
                    {
                        Field Medicaid = new Field { Name = "MedicaidID", Value = reader["AIMS_Medicaid_Identifier"] };
                        IDs.Add(Medicaid);
                    }
                }
            }

            // With no matching patient row, the whole block is skipped and an empty array is
            // returned.
            return IDs.ToArray();
        }

    }
}
