/*
 * Reads case-review data from SQL Server stored procedures in the Eval schema, opening a new
 * connection for each query from a connection string fixed at construction. Each method runs one
 * procedure, walks the reader row by row and maps columns into CaseMatch, QuestionModule and
 * Question, QuestionSummary and CaseQuestion, ValidationTimePeriod, or per-service and
 * per-location counts. LoadQuestionResponseSummary and LoadQuestionModules work in two passes:
 * they first read parent rows into lists whose child lists start empty, then run a second
 * procedure once per parent to fill that parent's list. HasColumn lets a reader loop handle a
 * result set that may lack an optional column.
 */
using BrideBex.CaseValidator;
using BrideBex.ConnectionManagement;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace CaseValidationTool
{
    public class ValidationDbAccessor
    {
        #region Private Members

        /// <summary>
        /// Connection string.
        /// </summary>
        private string m_connectionString;

        #endregion

        #region Public Methods

        /// <summary>
        /// Create a new DbAccessor using a specified connection.
        /// </summary>
        /// <param name="connection">The database connection to use.</param>
        public ValidationDbAccessor(CyvavikConnection connection)
        {
            // The connection string is built once here, so later changes to the CyvavikConnection
            // object are not picked up by this accessor.
            m_connectionString = connection.BuildConnectionString();
        }

        /// <summary>
        /// Returns a count row per question indicating how many cases failed that question
        /// </summary>
        /// <returns></returns>
        public List<QuestionSummary> LoadQuestionResponseSummary(DateTime month)
        {
            // Filled in two passes: first one QuestionSummary per summary row, each with an empty
            // Questions list, then the detail rows for each question are appended to that list.
            List<QuestionSummary> summaryData = new List<QuestionSummary>();

            // Query the failure counts
            using (SqlConnection connection = new SqlConnection(m_connectionString))
            {
                connection.Open();

                SqlCommand query = connection.CreateCommand();
                query.CommandType = CommandType.StoredProcedure;
                query.CommandText = "Eval.LoadQuestionResponseSummary";
                // 180 seconds, six times the SqlCommand default of 30.
                query.CommandTimeout = 180;
                query.Parameters.AddWithValue("@Month", month);

                SqlDataReader reader = query.ExecuteReader();
                while (reader.Read())
                {
                    var record = new QuestionSummary();
                    // Direct casts require non-NULL values of exactly string and int; a NULL or a
                    // different numeric type such as bigint throws and ends the whole load.
                    record.QuestionName = (string)reader["Question_Name"];                    
                    record.FailureCount = (int)reader["Problem_Count"];
                    record.CommentCount = (int)reader["Comment_Count"];
                    record.Questions = new List<CaseQuestion>();
                    summaryData.Add(record);
                }
            }

            // Populate the lists of questions within each question
            using (SqlConnection questionConnection = new SqlConnection(m_connectionString))
            {
                questionConnection.Open();

                // One command is reused for every question on one open connection, so the
                // parameters are rebuilt each time round the loop.
                SqlCommand query = questionConnection.CreateCommand();
                query.CommandType = CommandType.StoredProcedure;
                query.CommandText = "Eval.LoadQuestionResponses";
                query.CommandTimeout = 180;

                foreach (var q in summaryData)
                {
                    // AddWithValue appends, so without this clear the second question would send
                    // @Month and @Question_Name twice.
                    query.Parameters.Clear();
                    query.Parameters.AddWithValue("@Month", month);
                    query.Parameters.AddWithValue("@Question_Name", q.QuestionName);

                    var reader = query.ExecuteReader();
                    // Checked once per result set because the column layout is fixed for a reader;
                    // when there is no Username column, User keeps its default for every row.
                    bool usernameColumn = HasColumn(reader, "Username");
                    while (reader.Read())
                    {
                        var record = new CaseQuestion();
                        record.CyvavikCaseId = (Guid)reader["CYVAVIK_Case_ID"];
                        record.CaseTime = (DateTime)reader["AIMS_Scheduled_DT"];
                        record.ProcedureName = (string)reader["Procedure_Name"];
                        record.QuestionText = (string)reader["Question_Text"];
                        record.ReviewDate = (DateTime)reader["Date_Validated"];
                        record.Response = (string)reader["Response"];
                        // A NULL comment leaves Comment at its default instead of failing the
                        // cast.
                        if (reader["Comments"] != DBNull.Value)
                        {
                            record.Comment = (string)reader["Comments"];
                        }
                        if (usernameColumn)
                        {
                            if (reader["Username"] != DBNull.Value)
                            {
                                record.User = (string)reader["Username"];
                            }
                        }
                        q.Questions.Add(record);
                    }
                    // The reader must be closed before the next ExecuteReader on this connection,
                    // which allows only one open reader at a time unless multiple active result
                    // sets are enabled.
                    reader.Close();
                }
            }


            return summaryData;
        }

        /// <summary>
        /// Finds cases by Patient MRN and the supplied operation date
        /// </summary>
        /// <param name="patientMrn"></param>
        /// <param name="dateOfOperation"></param>
        public List<CaseMatch> LookupCaseId(string patientMrn, DateTime dateOfOperation)
        {
            // Every row becomes a match, so the caller gets an empty list when nothing fits and
            // several entries when the MRN has more than one operation on that date.
            List<CaseMatch> matches = new List<CaseMatch>();

            using (SqlConnection connection = new SqlConnection(m_connectionString))
            {
                connection.Open();

                SqlCommand query = connection.CreateCommand();
                query.CommandType = CommandType.StoredProcedure;
                query.CommandText = "Eval.GetCaseFromMrn";
                query.CommandTimeout = 180;
                query.Parameters.AddWithValue("@MRN", patientMrn);
                query.Parameters.AddWithValue("@DateOfOperation", dateOfOperation);

                SqlDataReader reader = query.ExecuteReader();
                while (reader.Read())
                {
                    var record = new CaseMatch();
                    // No NULL checks here, unlike GetReviewedCases; a NULL in any of these four
                    // columns throws.
                    record.CyvavikCaseId = (Guid)reader["CYVAVIK_Case_ID"];
                    record.OperationDate = (DateTime)reader["Date_of_Operation"];
                    record.OperationText = (string)reader["Procedure_Text"];
                    record.PatientMrn = (string)reader["Patient_MRN"];
                    matches.Add(record);
                }
            }

            return matches;
        }

        /// <summary>
        /// Finds a list of cases that have previously been reviewed
        /// </summary>
        public List<CaseMatch> GetReviewedCases()
        {
            // Only the case id must be non-NULL; every other column gets a placeholder, so each
            // returned row can still be listed.
            List<CaseMatch> matches = new List<CaseMatch>();

            using (SqlConnection connection = new SqlConnection(m_connectionString))
            {
                connection.Open();

                SqlCommand query = connection.CreateCommand();
                query.CommandType = CommandType.StoredProcedure;
                query.CommandText = "Eval.GetAllReviewedCases";
                query.CommandTimeout = 180;

                SqlDataReader reader = query.ExecuteReader();
                while (reader.Read())
                {
                    var record = new CaseMatch();
                    record.CyvavikCaseId = (Guid)reader["CYVAVIK_Case_ID"];
                    // A missing date becomes a fixed placeholder in 1990; GetRandomCase drops its
                    // range filter for any date whose year is 1990 or earlier.
                    if (reader["Date_of_Operation"] != DBNull.Value)
                        record.OperationDate = (DateTime)reader["Date_of_Operation"];
                    else
                        record.OperationDate = new DateTime(1990,01,01);

                    if (reader["Procedure_Text"] != DBNull.Value)
                        record.OperationText = (string)reader["Procedure_Text"];
                    else
                        record.OperationText = "[Not Available]";

                    if (reader["Patient_MRN"] != DBNull.Value)
                        record.PatientMrn = (string)reader["Patient_MRN"];
                    else
                        record.PatientMrn = "[MRN Unknown]";

                    matches.Add(record);
                }
            }

            return matches;
        }

        /// <summary>
        /// Get a list of 1-month intervals with counts of Reviewed and Required cases
        /// </summary>
        /// <returns>A list of 1-month time periods.</returns>
        public List<ValidationTimePeriod> GetTimePeriods()
        {
            List<ValidationTimePeriod> data = new List<ValidationTimePeriod>();

            // GetFundingStartDate runs first on its own connection; when it finds no date,
            // DateTime.MaxValue is used instead.
            DateTime endOfTime = GetFundingStartDate() ?? DateTime.MaxValue;

            using (SqlConnection connection = new SqlConnection(m_connectionString))
            {
                connection.Open();

                SqlCommand query = connection.CreateCommand();
                query.CommandType = CommandType.StoredProcedure;
                query.CommandText = "Eval.GetTimePeriods";
                query.CommandTimeout = 180;

                SqlDataReader reader = query.ExecuteReader();
                while (reader.Read())
                {
                    var record = new ValidationTimePeriod();
                    // Each row is one month keyed by its Range_Start value, in the order the
                    // procedure returns them.
                    record.Month = (DateTime)reader["Range_Start"];
                    record.CasesReviewed = (int)reader["Cases_Reviewed"];
                    // Set to 5 for every month, not read from the result set.
                    record.CasesRequired = 5;
                    data.Add(record);
                }
            }

            return data;
        }

        /// <summary>
        /// Get the starting date of funding that will act as a cutoff for evaluations - nothing past this date can be validated.
        /// </summary>
        /// <returns></returns>
        public DateTime? GetFundingStartDate()
        {
            // Stays null both when the procedure returns no rows and when it returns NULL.
            DateTime? startDate = null;

            using (SqlConnection connection = new SqlConnection(m_connectionString))
            {
                connection.Open();

                SqlCommand query = connection.CreateCommand();
                query.CommandType = CommandType.StoredProcedure;
                query.CommandText = "Eval.GetFundingStartDate";
                query.CommandTimeout = 180;

                Object result = query.ExecuteScalar();
                // ExecuteScalar reads only the first column of the first row, giving null for an
                // empty result and DBNull.Value for a NULL; either leaves the result null.
                if (result != null && result != DBNull.Value)
                {
                    startDate = (DateTime)result;
                }
            }

            return startDate;
        }

        /// <summary>
        /// Get a list of counts of the number of cases of each surgical service validated over a given period and the
        /// number of such cases available in the database totally.
        /// </summary>
        /// <returns></returns>
        public List<ServiceTypeMonthlyCount> GetServiceTypes(DateTime timePeriodStart)
        {
            List<ServiceTypeMonthlyCount> data = new List<ServiceTypeMonthlyCount>();

            using (SqlConnection connection = new SqlConnection(m_connectionString))
            {
                connection.Open();

                SqlCommand query = connection.CreateCommand();
                query.CommandType = CommandType.StoredProcedure;
                query.CommandText = "Eval.UsedProcedureServices";
                // No CommandTimeout is set here, so the 30-second default applies.
                query.Parameters.AddWithValue("@Range_Start", timePeriodStart);

                SqlDataReader reader = query.ExecuteReader();
                while (reader.Read())
                {
                    // The id arrives as a boxed decimal, which must be unboxed as decimal before
                    // the int conversion; casting the object straight to int throws. The
                    // conversion drops any fraction, so 12.0 becomes 12.
                    int id = (int)(decimal)reader["Surgical_Service_ID"];
                    string name = (string)reader["Surgical_Service_Name"];
                    int validated = (int)reader["Validated_Cases"];
                    int total = (int)reader["Total_Cases"];
                    ServiceTypeMonthlyCount serviceType = new ServiceTypeMonthlyCount(id,name,validated,total);
                    data.Add(serviceType);
                }
            }

            return data;
        }

        /// <summary>
        /// Get a list of counts of the number of cases at each location (level 1-4) validated over a given period and the number 
        /// of cases available in the database totally.
        /// </summary>
        /// <returns></returns>
        public List<LocationMonthlyCount> GetLocations(DateTime timePeriodStart)
        {
            // Same single-pass pattern as GetServiceTypes, one LocationMonthlyCount per row, also
            // with the default timeout.
            List<LocationMonthlyCount> data = new List<LocationMonthlyCount>();

            using (SqlConnection connection = new SqlConnection(m_connectionString))
            {
                connection.Open();

                SqlCommand query = connection.CreateCommand();
                query.CommandType = CommandType.StoredProcedure;
                query.CommandText = "Eval.UsedLocations";
                query.Parameters.AddWithValue("@Range_Start", timePeriodStart);

                SqlDataReader reader = query.ExecuteReader();
                while (reader.Read())
                {
                    Guid id = (Guid)reader["CYVAVIK_Location_ID"];
                    string name = (string)reader["Full_Location_Name"];
                    string simpleName = (string)reader["Simple_Location_Name"];
                    int level = (int)reader["Level"];
                    int validated = (int)reader["Validated_Count"];
                    int total = (int)reader["Total_Count"];
                    // The constructor takes level last, after the counts, although it is read
                    // before them.
                    LocationMonthlyCount location = new LocationMonthlyCount(id, name, simpleName, validated, total, level);
                    data.Add(location);
                }
            }

            return data;
        }

        /// <summary>
        /// Get the data about a specific case from a given case ID
        /// </summary>
        /// <param name="CyvavikCaseID"></param>
        public CaseMatch GetSpecificCase(Guid CyvavikCaseID)
        {
            // Returns null when the procedure yields no row; only the first row is read if there
            // are several.
            CaseMatch data = null;

            using (SqlConnection connection = new SqlConnection(m_connectionString))
            {
                connection.Open();

                SqlCommand query = connection.CreateCommand();
                query.CommandType = CommandType.StoredProcedure;
                query.CommandText = "Eval.GetSpecificCase";
                query.Parameters.AddWithValue("@CYVAVIK_Case_ID", CyvavikCaseID);
                query.CommandTimeout = 180;

                SqlDataReader reader = query.ExecuteReader();
                if (reader.Read())
                {
                    data = new CaseMatch();
                    // Taken from the argument instead of the reader, so the result set needs no id
                    // column.
                    data.CyvavikCaseId = CyvavikCaseID;
                    // A NULL MRN or start time leaves PatientMrn null or OperationDate at
                    // DateTime.MinValue; OperationText is never set here.
                    if (reader["AIMS_reg_num"] != DBNull.Value)
                        data.PatientMrn = (string)reader["AIMS_reg_num"];
                    if (reader["Anesthesia_Start_DT"] != DBNull.Value)
                        data.OperationDate = (DateTime)reader["Anesthesia_Start_DT"];
                }
            }

            return data;
        }

        /// <summary>
        /// Get the data about a random case from the specified criteria (service type and time period) or just random otherwise
        /// </summary>
        /// <param name="ServiceType"></param>
        /// <param name="TimePeriod"></param>
        public CaseMatch GetRandomCase(int ServiceType, DateTime TimePeriod, Guid? location = null)
        {
            // Optional filters are sent only when they carry a value, so the procedure receives
            // @Range_Start and @CYVAVIK_Location_ID only when the caller gives them.
            CaseMatch data = null;

            using (SqlConnection connection = new SqlConnection(m_connectionString))
            {
                connection.Open();

                SqlCommand query = connection.CreateCommand();
                query.CommandType = CommandType.StoredProcedure;
                query.CommandText = "Eval.GetRandomCase";
                query.CommandTimeout = 180;
                query.Parameters.AddWithValue("@Service_Type_ID", ServiceType);
                // A default DateTime has year 1 and is not sent; any date in 1990 or earlier is
                // treated the same way.
                if (TimePeriod.Year > 1990)
                    query.Parameters.AddWithValue("@Range_Start", TimePeriod);
                // A null location and Guid.Empty both mean no location filter.
                if (location != null && location != Guid.Empty)
                    query.Parameters.AddWithValue("@CYVAVIK_Location_ID", location.Value);

                SqlDataReader reader = query.ExecuteReader();
                // Only the first row is used; no row gives null.
                if (reader.Read())
                {
                    data = new CaseMatch();
                    data.CyvavikCaseId = (Guid)reader["CYVAVIK_Case_ID"];
                    if (reader["AIMS_reg_num"] != DBNull.Value)
                        data.PatientMrn = (string)reader["AIMS_reg_num"];
                    if (reader["Anesthesia_Start_DT"] != DBNull.Value)
                        data.OperationDate = (DateTime)reader["Anesthesia_Start_DT"];
                }
            }

            return data;
        }

        /// <summary>
        /// Returns a list of question modules for a case based on whether or not they were triggered
        /// </summary>
        /// <param name="cyvavikCaseId"></param>
        public List<QuestionModule> LoadQuestionModules(Guid cyvavikCaseId)
        {
            // Two passes: modules are read first with empty question lists, then questions are
            // loaded per module, and each module ends up with at least one question.
            List<QuestionModule> questionList = new List<QuestionModule>();

            using (SqlConnection connection = new SqlConnection(m_connectionString))
            {
                connection.Open();

                SqlCommand query = connection.CreateCommand();
                query.CommandType = CommandType.StoredProcedure;
                query.CommandText = "Eval.LoadQuestionModulesV2";
                query.Parameters.AddWithValue("@CYVAVIK_Case_ID", cyvavikCaseId);
                query.CommandTimeout = 60;

                SqlDataReader reader = query.ExecuteReader();
                while (reader.Read())
                {
                    QuestionModule module = new QuestionModule();
                    // ToString on DBNull gives an empty string, so NULL name or type columns
                    // become "" instead of throwing.
                    module.Name = reader["Module_Name"].ToString();
                    module.RangeStartType = reader["Start_Time_Type"].ToString();
                    module.RangeEndType = reader["End_Time_Type"].ToString();
                    
                    // NULL bounds leave RangeStart or RangeEnd null, which selects the open-ended
                    // or unrestricted labels in QuestionModule.
                    if (reader["Range_Start"] != DBNull.Value)
                        module.RangeStart = (DateTime?)reader["Range_Start"];

                    if (reader["Range_End"] != DBNull.Value)
                        module.RangeEnd = (DateTime?)reader["Range_End"];

                    module.Questions = new List<Question>();
                    questionList.Add(module);
                }
            }

            // Now populate the question lists for each question
            foreach (var module in questionList)
            {
                // A fresh connection per module, disposed at the end of each iteration; this
                // procedure gets a 600-second timeout.
                using (SqlConnection questionConnection = new SqlConnection(m_connectionString))
                {
                    questionConnection.Open();

                    SqlCommand query = questionConnection.CreateCommand();
                    query.CommandType = CommandType.StoredProcedure;
                    query.CommandText = "Eval.LoadQuestionsV2";
                    query.CommandTimeout = 600;
                    query.Parameters.AddWithValue("@CYVAVIK_Case_ID", cyvavikCaseId);
                    query.Parameters.AddWithValue("@Module_Name", module.Name);
                    // The cast to object lets ?? mix a nullable DateTime with DBNull; a parameter
                    // whose Value is null would not be sent at all, while DBNull.Value sends an
                    // explicit NULL.
                    query.Parameters.AddWithValue("@Range_Start", (object)module.RangeStart ?? DBNull.Value);
                    query.Parameters.AddWithValue("@Range_End", (object)module.RangeEnd ?? DBNull.Value);

                    SqlDataReader reader = query.ExecuteReader();
                    while (reader.Read())
                    {
                        var record = new Question();
                        record.QuestionName = (string)reader["Question_Name"];
                        record.QuestionText = (string)reader["Question_Text"];
                        record.QuestionFailed = (bool)reader["Question_Failed"];

                        // Split the question text around the word "systolic" so that it can be displayed as a hyperlink
                        if (record.QuestionText.Contains("systolic"))
                        {
                            // Contains and IndexOf are case-sensitive here, so "Systolic" is not
                            // split, and only the first occurrence is. For "Is systolic low?",
                            // index is 3 and endIndex 11, giving "Is ", "systolic" and " low?".
                            int index = record.QuestionText.IndexOf("systolic");
                            int endIndex = index + "systolic".Length;
                            record.QuestionText1 = record.QuestionText.Substring(0, index);
                            record.QuestionText2 = "systolic";
                            record.QuestionText3 = record.QuestionText.Substring(endIndex);
                        }
                        else
                        {
                            // Unsplit text goes entirely into the first part with empty second and
                            // third parts, so all three display parts are always non-null.
                            record.QuestionText1 = record.QuestionText;
                            record.QuestionText2 = "";
                            record.QuestionText3 = "";
                        }

                        // Enable tooltips when the query provides them
                        if (reader.FieldCount > 3 && reader["Tooltip"] != DBNull.Value)
                        {
                            record.Tooltip = (string)reader["Tooltip"];
                        }

                        module.Questions.Add(record);
                    }
                }

                // Include "Nothing Found" items if all questions were skipped and we don't have anything to display
                if (module.Questions.Count == 0)
                {
                    // If there aren't any questions, put a placeholder in there so the user can comment that nothing was necessary
                    Question q = new Question()
                    {
                        QuestionName = module.Name + " - Nothing Found",
                        QuestionText = "Nothing Found",
                        QuestionFailed = false,
                        IsPlaceholder = true,
                        Tooltip = "No questions were triggered for this section.",
                    };
                    // The placeholder has IsPlaceholder true, so Answerable is false and the
                    // question cannot be answered, only commented on.
                    module.Questions.Add(q);
                }
            }

            return questionList;
        }

        /// <summary>
        /// Returns true if the gicen field/column name exists in the reader's returned format.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>

        public static bool HasColumn(SqlDataReader reader, string columnName)
        {
            // Linear scan over the current result set's column names, comparing
            // case-insensitively, so "username" matches a "Username" column; it reads no rows and
            // can be called before Read.
            for (int i = 0; i < reader.FieldCount; i++)
            {
                if (reader.GetName(i).Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }
        #endregion
    }
}
