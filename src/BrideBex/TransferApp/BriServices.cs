/*
 * Builds a WCF client for the blinded index service and gathers one patient's identifying fields
 * to send to it. GetBriFields runs the BRI_GetIdentifiers procedure, maps the first row into a
 * BriAcceptedFields, turns blank strings into nulls, and packs the remaining values into a Field
 * array of exactly the right size. MakeFieldsArray then checks that array before returning it.
 * DBAccessor builds its connection string once and opens a fresh connection for each call. It
 * reads monthly status and upload log rows from stored procedures and flags a case as sent.
 */
using BrideBex.BRINS;
using BrideBex.ConnectionManagement;
using SqlTableLibrary;
using Spicy.Primitives;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.Text;
using Field = BrideBex.BRINS.Field;

namespace BrideBex.TransferApp {
    public static class BriServiceConfiguration {
      /// <summary>
      /// The scheme of the address decides the security mode: an https address gets transport
      /// security with Windows credentials, and any other scheme gets none.
      /// </summary>
      public static BlindedIndexRequestClient ConfigureClient(string address) {

           var uri = new Uri(address);

           var endpoint = new EndpointAddress(uri);

    //Manual http or https binding configuration.
      var binding = new WSHttpBinding() {
        Name = "BindingName",
        CloseTimeout = TimeSpan.FromMinutes(3.0),
        OpenTimeout = TimeSpan.FromMinutes(3.0),
        ReceiveTimeout = TimeSpan.FromMinutes(10.0),
        SendTimeout = TimeSpan.FromMinutes(3.0),
        BypassProxyOnLocal = false,
        TransactionFlow = false,
        HostNameComparisonMode = HostNameComparisonMode.StrongWildcard,
        MaxBufferPoolSize = ((long) 524288),
        MaxReceivedMessageSize = ((long) 65536),
        MessageEncoding = WSMessageEncoding.Text,
        TextEncoding = System.Text.Encoding.UTF8,
        UseDefaultWebProxy = true,
        AllowCookies = false
      };
      // These reader quotas cap each incoming message. For example, string content over 8192
      // characters or arrays over 16384 elements cannot be read. Raise them together with
      // MaxReceivedMessageSize (65536 bytes) if responses grow.
      binding.ReaderQuotas.MaxDepth = 32;
      binding.ReaderQuotas.MaxArrayLength = 16384;
      binding.ReaderQuotas.MaxStringContentLength = 8192;
      binding.ReaderQuotas.MaxBytesPerRead = 4096;
      binding.ReaderQuotas.MaxNameTableCharCount = 16384;
      // Reliable sessions are turned off below, so the Ordered and InactivityTimeout settings here
      // take no effect unless Enabled is set to true.
      binding.ReliableSession.Ordered = true;
      binding.ReliableSession.InactivityTimeout = TimeSpan.FromMinutes(10.0);
      binding.ReliableSession.Enabled = false;
      binding.Security.Mode = uri.Scheme == Uri.UriSchemeHttps ? SecurityMode.Transport : SecurityMode.None;
      binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Windows;
      binding.Security.Transport.ProxyCredentialType = HttpProxyCredentialType.None;
      binding.Security.Transport.Realm = "";
      binding.Security.Message.NegotiateServiceCredential = true;
      binding.Security.Message.ClientCredentialType = MessageCredentialType.Windows;
      binding.Security.Message.AlgorithmSuite = SecurityAlgorithmSuite.Basic256;            return new BlindedIndexRequestClient(binding, endpoint);
    }
    }

    /// <summary>
    /// Holds one patient's identifying values as read from the database. A null member means "no
    /// value" and is left out of the Field array that is sent.
    /// </summary>
    public class BriAcceptedFields{
        
          public Guid cyvavik_patient_id;
          public string City, FirstName, LastName, MiddleName, Gender, MedicaidID, PhoneNumber, PostalCode, Race, SSN, State, ZipCode, ZipCodeExtension;
          /// <summary>
          /// DOB is nullable so that a missing date can be skipped the same way as a null string.
          /// </summary>
          public DateTime? DOB;
    }
        public static class BriProcessing {       
          
            /// <summary>
            /// The reader must already be positioned on a row, meaning Read returned true. The
            /// patient id is cast directly, so a DBNull there throws. All other columns go through
            /// SqlNullable, which is what lets them come back empty.
            /// </summary>
            public static BriAcceptedFields ReadPhiIntoObject(SqlDataReader reader) {
     
                var item = new BriAcceptedFields();
                item.cyvavik_patient_id = (Guid)reader["CYVAVIK_Patient_ID"];         

                // ZipCode and ZipCodeExtension are not set by this method, so on this path they
                // stay null.
                item.City = SqlNullable.GetNullableString(reader, "AIMS_Address_City");
                item.DOB = SqlNullable.GetNullableDateTime(reader, "AIMS_DOB");
                item.FirstName = SqlNullable.GetNullableString(reader, "AIMS_First_Name");
                item.LastName = SqlNullable.GetNullableString(reader, "AIMS_Last_Name");
                item.MiddleName = SqlNullable.GetNullableString(reader, "AIMS_Middle_Name");
                item.Gender = SqlNullable.GetNullableString(reader, "AIMS_Sex");
                item.MedicaidID = SqlNullable.GetNullableString(reader, "AIMS_Medicaid_Identifier");
                item.PhoneNumber = SqlNullable.GetNullableString(reader, "AIMS_Phone_Number");
                item.PostalCode = SqlNullable.GetNullableString(reader, "AIMS_Address_Postal_Code");
                item.Race = SqlNullable.GetNullableString(reader, "AIMS_Race_Text");
                item.SSN = SqlNullable.GetNullableString(reader, "AIMS_SSN");
                item.State = SqlNullable.GetNullableString(reader, "AIMS_Address_State_Province");
                
            return item;
          }
            /// <summary>
            /// Mutates the record in place. Whitespace-only values such as "" or "  " become null,
            /// so they are neither counted nor added by MakeFieldsArray. Without this, an empty
            /// string would be counted and added, and CheckFields would then reject the whole
            /// array.
            /// </summary>
            public static void RemoveEmptyStrings(BriAcceptedFields record) {
                if (string.IsNullOrWhiteSpace(record.City)) record.City = null;
                if (string.IsNullOrWhiteSpace(record.FirstName)) record.FirstName = null;
                if (string.IsNullOrWhiteSpace(record.Gender)) record.Gender = null;
                if (string.IsNullOrWhiteSpace(record.LastName)) record.LastName = null;
                if (string.IsNullOrWhiteSpace(record.MedicaidID)) record.MedicaidID = null;
                if (string.IsNullOrWhiteSpace(record.MiddleName)) record.MiddleName = null;
                if (string.IsNullOrWhiteSpace(record.PhoneNumber)) record.PhoneNumber = null;
                if (string.IsNullOrWhiteSpace(record.PostalCode)) record.PostalCode = null;
                if (string.IsNullOrWhiteSpace(record.Race)) record.Race = null;
                if (string.IsNullOrWhiteSpace(record.SSN)) record.SSN = null;
                if (string.IsNullOrWhiteSpace(record.State)) record.State = null;
                if (string.IsNullOrWhiteSpace(record.ZipCode)) record.ZipCode = null;
                if (string.IsNullOrWhiteSpace(record.ZipCodeExtension)) record.ZipCodeExtension = null;
            }

            /// <summary>
            /// Returns null when the procedure yields no row, so callers must check for null before
            /// using the array. Otherwise the record is cleaned and converted, and that conversion
            /// throws if the array fails CheckFields.
            /// </summary>
            public static Field[] GetBriFields(CyvavikConnection connection, Guid cyvavikPatientId) {
                BriAcceptedFields item = GetBriFromDatabase(connection, cyvavikPatientId);
                if(item != null) RemoveEmptyStrings(item);
                if(item != null) {
                    return MakeFieldsArray(item);
                }
                return null;
            }

            /// <summary>
            /// Only the first row of the result is used, and any further rows are ignored.
            /// Returning from inside the using block still disposes the connection.
            /// </summary>
            private static BriAcceptedFields GetBriFromDatabase(CyvavikConnection connection, Guid cyvavikPatientId) {
             var briItems = new BriAcceptedFields();
            using(SqlConnection sqlConnection = new SqlConnection(connection.BuildConnectionString())) {
                sqlConnection.Open();
                    
                SqlCommand command = new SqlCommand();
                command.Connection = sqlConnection;
                command.CommandType = CommandType.StoredProcedure;
                // The stored procedure receives the patient id as @patientId. CommandText is set
                // before ExecuteReader, which is all the command needs to run.
                command.Parameters.AddWithValue("@patientId", cyvavikPatientId);
                    
                    command.CommandText = "BRI_GetIdentifiers";
                    SqlDataReader reader = command.ExecuteReader();

                    if(reader.Read()) {
                        briItems = ReadPhiIntoObject(reader);
                        return briItems; 
                    }
                }
            
            return null; 
            }

        /// <summary>
        /// The count sets the length of the Field array. Every member counted here must also be
        /// added in MakeFieldsArray; otherwise a slot stays null and CheckFields fails.
        /// </summary>
        private static int GetNonNullCount(BriAcceptedFields briItem) {
            int nonNullCount = 0;
            if (briItem.City != null) nonNullCount++; 
            // A DateTime? without a value compares equal to null, so a missing DOB is not counted.
            if (briItem.DOB != null) nonNullCount++;
            if (briItem.FirstName != null) nonNullCount++;
            if (briItem.LastName != null) nonNullCount++;
            if (briItem.MiddleName != null) nonNullCount++;
            if (briItem.Gender != null) nonNullCount++;
            if (briItem.MedicaidID != null) nonNullCount++;
            if (briItem.PhoneNumber != null) nonNullCount++;
            if (briItem.PostalCode != null) nonNullCount++;
            if (briItem.Race != null) nonNullCount++;
            if (briItem.SSN != null) nonNullCount++;
            if (briItem.State != null) nonNullCount++;
            if (briItem.ZipCode != null) nonNullCount++;
            if (briItem.ZipCodeExtension != null) nonNullCount++;
            return nonNullCount;
        }

        /// <summary>
        /// Writes the next free slot and advances the shared counter only for non-null values. A
        /// DateTime? with no value boxes to null, so it is skipped like a null string. The caller's
        /// array must have room, or the index throws.
        /// </summary>
        private static void TryAddToFields(ref Field[] field, string name, object value, ref int counter) {
            if(value != null) {
                field[counter] = new Field();
                field[counter].Name = name;
                field[counter].Value = value;
                counter++;
            }            
        }

        /// <summary>
        /// The array is sized first, then filled in the fixed call order below. For example, if
        /// only City, DOB and LastName are set, the size is 3 and the counter runs from 0 to 3,
        /// giving City, DOB, LastName in that order. Field names sent are the literal strings
        /// passed here.
        /// </summary>
        public static Field[] MakeFieldsArray(BriAcceptedFields briItem) {
            int counter = 0;
            var fields = new Field[GetNonNullCount(briItem)];
            TryAddToFields(ref fields, "City", briItem.City, ref counter);
            TryAddToFields(ref fields, "DOB", briItem.DOB, ref counter);
            TryAddToFields(ref fields, "FirstName", briItem.FirstName, ref counter);
            TryAddToFields(ref fields, "LastName", briItem.LastName, ref counter);
            TryAddToFields(ref fields, "MiddleName", briItem.MiddleName, ref counter);
            TryAddToFields(ref fields, "MedicaidID", briItem.MedicaidID, ref counter);
            TryAddToFields(ref fields, "Gender", briItem.Gender, ref counter);
            TryAddToFields(ref fields, "PhoneNumber", briItem.PhoneNumber, ref counter);
            TryAddToFields(ref fields, "PostalCode", briItem.PostalCode, ref counter);
            TryAddToFields(ref fields, "Race", briItem.Race, ref counter);
            TryAddToFields(ref fields, "SSN", briItem.SSN, ref counter);
            TryAddToFields(ref fields, "State", briItem.State, ref counter);
            
            // Catches any mismatch between the count and the fields actually added (a slot left
            // null) or an added empty value, and stops before the array is returned.
            if(!CheckFields(fields)) throw new InvalidOperationException("There was an issue with the data!");

            return fields;
        }

         /// <summary>
         /// Returns false on the first null slot, blank name, null value, or value whose text is
         /// empty. A DateTime value always has non-empty text, so only string values can fail that
         /// last test. An empty array passes.
         /// </summary>
         public static bool CheckFields(Field[] fields) {
            for(int i = 0; i < fields.Count(); i++) {
                if(fields[i] == null) return false;
                if(string.IsNullOrWhiteSpace(fields[i].Name)) return false;
                if(fields[i].Value == null) return false;
                if(fields[i].Value.ToString().ToArray().Count() == 0) return false;
            }
            return true;
        
        }
    }
    /// <summary>
    /// Each method opens and closes its own SqlConnection, so calls are independent and share only
    /// the connection string.
    /// </summary>
    internal class DBAccessor
    {
        string ConnectionString { get; }
        public DBAccessor(CyvavikConnection connection)
        {
            // The connection string is built once here and reused by every method. Changes to the
            // connection object after construction are not seen.
            ConnectionString = connection.BuildConnectionString();
        }
        /// <summary>
        /// Returns one entry per row, in the order the procedure returns them. The casts throw if a
        /// column is DBNull or not exactly an int or a DateTime.
        /// </summary>
        public List<Models.CyvavikMonthStatus> GetStatus()
        {
            var months = new List<Models.CyvavikMonthStatus>();
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "TransferApp_GetStatus";
                var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    months.Add(new Models.CyvavikMonthStatus(
                                   (DateTime)reader["Month"],
                                   (int)reader["Total"],
                                   (int)reader["ToScrub"],
                                   (int)reader["NeverSent"],
                                   (int)reader["ToResend"]
                                   ));
                }
            }
            return months;
        }
        /// <summary>
        /// Same pattern as GetStatus, but reads the columns of the blinded index status (Total,
        /// NotSent, Sent) into BriMonthStatus.
        /// </summary>
        public List<Models.BriMonthStatus> GetBriStatus()
        {
            var months = new List<Models.BriMonthStatus>();
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "TransferApp_GetBriStatus";
                var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    months.Add(new Models.BriMonthStatus(
                                   (DateTime)reader["Month"],
                                   (int)reader["Total"],
                                   (int)reader["NotSent"],
                                   (int)reader["Sent"]
                                   ));
                }
            }
            return months;
        }
        public List<Models.UploadLogItem> GetLog()
        {
            var entries = new List<Models.UploadLogItem>();
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "TransferApp_GetLogData";
                // The timeout is raised to 600 seconds, ten minutes, for this procedure only; the
                // other commands keep the default.
                command.CommandTimeout = 600;
                var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    entries.Add(new Models.UploadLogItem
                    {
                        TransferDate = (DateTime)reader["Date_of_Upload"],
                        RangeStart = (DateTime)reader["Earliest_Case"],
                        RangeEnd = (DateTime)reader["Latest_Case"],
                        Count = (int)reader["Total_Cases"],
                        Username = (string)reader["UserName"]
                    });
                }
            }
            return entries;
        }

        public void MarkBriAsSent(Guid cyvavikCaseID)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "TransferApp_MarkBriAsSent";
                command.Parameters.AddWithValue("@CYVAVIK_Case_ID", cyvavikCaseID);
                command.ExecuteNonQuery();
            }
        }

    }
    }
