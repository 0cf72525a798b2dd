/*
 * Runs a de-identification pass over surgical case records in a SQL Server database, driven from a
 * BackgroundWorker through ExecuteDeID. MainProgram first picks the case ids for a date range,
 * setting their status flag to 0 unless it is resuming. It then scrubs the cases in parallel, each
 * case on its own connection. For each case it gathers the patient's identifying values into a
 * set, loads the free-text columns of many related tables into DataTables, and runs each cell
 * through FilterDataTableRow. Only rows that changed are written back through per-table
 * SqlDataAdapters. A case's status becomes 1 only after all its tables are written, while failures
 * are logged and counted, and that count becomes the worker's result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Configuration;
using BrideBex;
using BrideBex.ConnectionManagement;
using BrideBex.Radar;

namespace DeID_App
{
    /// <summary>
    /// Holds public static progress fields, which MainProgram writes while it runs on the worker
    /// thread, and the instance methods that do the scrubbing.
    /// </summary>
    class Program
    {
        public static int caseCount;//Number of cases selected for processing.
        public static bool isReady; // Flag used by main thread to check if the worker thread can update the progress properly.
        /// <summary>
        /// Number of cases finished so far in the current run. It is reset to 0 at the start of
        /// MainProgram and raised with Interlocked from the parallel iterations, so every worker
        /// thread shares it. A case that throws does not raise it.
        /// </summary>
        public static int casesCompleted;

        /// <summary>
        /// Runs one cell through the PHI filter and, when the filter reports PHI, writes the
        /// cleaned text back into the row; the return value is that PHI flag. A null cell is
        /// skipped and returns false. SetField marks the row Modified, which is what later makes
        /// GetChanges include it, while a row the filter never touched stays Unchanged and is not
        /// sent to the database. The column index must point at a string column because the cell is
        /// read with Field&lt;string&gt;.
        /// </summary>
        bool FilterDataTableRow(ref PhiFilter filter, ref DataTable table, int row, int column, HashSet<string> patientIDs)
        {
            if (table.Rows[row].Field<string>(column) != null)
            {
                // The filter receives the set of this patient's names, numbers and date-of-birth
                // texts together with the cell text.
                PhiResult result = filter.Filter(table.Rows[row].Field<string>(column), patientIDs);
                if (result.hasPhi)
                {
                    // MaxLength stays at its default of -1 when the column has no limit, so only a
                    // positive limit triggers truncation. Example: with MaxLength 255 and a
                    // cleaned string of 300 characters, the first 255 are kept. Without this step
                    // SetField would reject a value longer than the column allows.
                    if (table.Columns[column].MaxLength > 0 && table.Columns[column].MaxLength < result.cleanString.Length)
                    {
                        result.cleanString = result.cleanString.Substring(0, table.Columns[column].MaxLength);
                    }
                    table.Rows[row].SetField(column, result.cleanString);
                }
                return result.hasPhi;
            }
            else return false;
        }

        /// <summary>
        /// Entry point for the background worker. Every argument is passed unchanged to
        /// MainProgram. The worker carries progress reports and the cancel request, and the DoWork
        /// event args let MainProgram store the number of failed cases in e.Result.
        /// </summary>
        public void ExecuteDeID(CyvavikConnection connection, DateTime? dateFrom, DateTime? dateTo, int caseSelection, string cyvavikCaseID, BackgroundWorker backgroundWorker, DoWorkEventArgs e)
        {
            MainProgram(connection, dateFrom, dateTo, caseSelection, cyvavikCaseID, backgroundWorker, e);
        }

        /// <summary>
        /// Works in two phases. Phase one uses a single connection to choose the case ids and
        /// publish their count through caseCount and isReady. Phase two scrubs those cases with
        /// Parallel.ForEach: each iteration opens its own connection, filters every related table
        /// and then marks the case done. Exceptions inside a case are caught and logged, so one bad
        /// case does not stop the others. Exceptions in phase one, such as a failed connection or
        /// query, are not caught here and escape to the caller.
        /// </summary>
        void MainProgram(CyvavikConnection connection, DateTime? dateFrom, DateTime? dateTo, int caseSelection, string cyvavikCaseID, BackgroundWorker backgroundWorker, DoWorkEventArgs e)
        {
            // The token is cancelled only from inside the loop body, after a case has finished. A
            // cancel request is therefore noticed between cases and never interrupts a case
            // part-way through.
            var cts = new CancellationTokenSource();// used for cancel button
            int totalCases = 0;
            casesCompleted = 0;
            // Shared by all iterations and recomputed from casesCompleted each time a case
            // finishes, just before progress is reported.
            double percentCompleted=0;

            // Cleared before any query runs, so progress code cannot see the flag set while
            // caseCount still holds a previous run's value. It is set again once the id list has
            // been read.
            isReady = false;

            // One filter instance is built from the connection settings and handed to every
            // parallel iteration below.
            PhiFilter filter = new PhiFilter(connection);

            // Ids of the cases to process. Because it is a set, an id the selection query returns
            // twice is still scrubbed only once. Its size becomes totalCases.
            HashSet<Guid> data = new HashSet<Guid>();

            // Phase-one connection, used only to pick the ids and closed before the parallel loop
            // starts.
            using (SqlConnection conn = new SqlConnection(connection.BuildConnectionString()))
            {
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    // Missing bounds widen the range. With no start date the range begins on the
                    // first day of 1990, and with no end date it runs up to the moment of the
                    // call. Because the end is exclusive, a case scheduled later than now is not
                    // picked.
                    if (dateFrom == null)
                        dateFrom = new DateTime(1990, 01, 01);
                    if (dateTo == null)
                        dateTo = DateTime.Now;

                    // caseSelection 0 resets every case in the date range to status 0 and
                    // processes them all. caseSelection 1 resumes, taking only the cases in the
                    // range still at status 0. Any other value resets and returns just
                    // cyvavikCaseID, and only if that case's scheduled date falls in the range.
                    // The range is half-open: from is inclusive, to is exclusive.
                    if (caseSelection == 0)
                    {
                        // Here we are setting the status for all cases in the date range, and returning those ids.
                        cmd.CommandText = "UPDATE AIMS_IntraopCaseInfo SET CYVAVIK_Deid_Status_CD = 0 " +
                                               "where aims_scheduled_DT >= @date_from and aims_scheduled_DT < @date_to; " +
                                               "select CYVAVIK_Case_ID from AIMS_IntraopCaseInfo where aims_scheduled_DT >= @date_from and aims_scheduled_DT < @date_to";
                    }
                    else if (caseSelection == 1)
                    {
                        // Here we are grabbing all the cases with a status in the target range.
                        cmd.CommandText = "select CYVAVIK_Case_ID from AIMS_IntraopCaseInfo where aims_scheduled_DT >= @date_from and aims_scheduled_DT < @date_to and cyvavik_deid_status_CD = 0";
                    }
                    else
                    {
                        // Here we are setting the status of a single target provided, and returning that one id.  
                        cmd.CommandText = "UPDATE AIMS_IntraopCaseInfo SET CYVAVIK_Deid_Status_CD = 0 " +
                                               "where aims_scheduled_DT >= @date_from and aims_scheduled_DT < @date_to and cyvavik_case_id = @case_id; " +
                                               "select CYVAVIK_Case_ID from AIMS_IntraopCaseInfo where aims_scheduled_DT >= @date_from and aims_scheduled_DT < @date_to and cyvavik_case_id = @case_id";
                        // Only the single-case branch adds this parameter, because the other two
                        // queries have no @case_id. If no row has that id inside the date range,
                        // nothing is reset, the id set stays empty and the parallel loop does no
                        // work.
                        cmd.Parameters.AddWithValue("case_id", cyvavikCaseID);
                    }
                    cmd.CommandType = CommandType.Text;
                    // Both date parameters are added after the branch so that every variant of the
                    // query gets them. Value cannot be null here because of the defaults set
                    // above.
                    cmd.Parameters.AddWithValue("date_from", dateFrom.Value);
                    cmd.Parameters.AddWithValue("date_to", dateTo.Value);

                    // In the reset variants the UPDATE and the select run as one batch. The UPDATE
                    // yields no result set, so the rows the reader returns are the selected ids.
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The first column must be a uniqueidentifier, because GetGuid throws
                            // on any other type.
                            data.Add(reader.GetGuid(0));
                        }
                        // caseCount is written before isReady is set, so code that waits for
                        // isReady reads a finished count. With zero ids totalCases is 0 and the
                        // loop runs no iterations, so the progress division further down never
                        // runs with a zero divisor.
                        totalCases = data.Count;
                        caseCount = totalCases;
                        isReady = true;
                    }
                }
            }


            ParallelOptions options = new ParallelOptions();
            // The thread count comes from the DeidThreads app setting. int.Parse throws if the
            // setting is missing or not a number, and by then the status reset above has already
            // run. ParallelOptions accepts -1 to mean no limit and rejects 0.
            options.MaxDegreeOfParallelism = int.Parse(ConfigurationManager.AppSettings["DeidThreads"]);
            options.CancellationToken = cts.Token;//stops the loop when cancel is pressed

            // Failures are counted here. It is raised only inside the lock on scrubbingLog, so
            // failures on several threads are each counted, and it becomes e.Result at the end.
            int casesFailed = 0;

            // The log is opened before the loop and disposed only after Parallel.ForEach returns
            // or is cancelled, so it is still open whenever an iteration writes a failure entry.
            using (CyvavikLogging scrubbingLog = new CyvavikLogging("PHI_Scrubbing"))
            {

                try
                {
                    // Each id in data is handled by one iteration, with at most DeidThreads
                    // iterations running at once. The patient set, connection, adapters and tables
                    // are all created inside the body. Iterations therefore share only filter, the
                    // progress counters, percentCompleted, cts and the log.
                    Parallel.ForEach(data, options, (caseId) =>
                    {
                        // The try covers the whole case. Any exception, from a timeout to a
                        // missing case row, skips the rest of that case, including the status
                        // update to 1, and is logged below. A case whose tables were partly
                        // written but which was not marked done keeps status 0, so a resume run
                        // picks it up again.
                        try
                        {
                            // The character stripped from the front of the record number below.
                            char[] trimChar = new char[1] { '0' };
                            // Holds the strings that identify this patient. It is filled from the
                            // patient query and passed to every FilterDataTableRow call for the
                            // case. Because it is a set, a value produced by two different
                            // expressions, such as the same date text, is stored once.
                            HashSet<string> patientIDs = new HashSet<string>();

                            // Each case opens its own connection. Every adapter and command below
                            // is bound to conn, so iterations running in parallel never use the
                            // same connection.
                            using (SqlConnection conn = new SqlConnection(connection.BuildConnectionString()))
                            {
                                conn.Open();

                                // Grabbing all identifying data including name, mrn, ssn, etc to build a hash before begin the scrub process
                                using (SqlCommand patient_cmd = conn.CreateCommand())
                                {
                                    // Besides the plain CONVERT output, each date style appears
                                    // with its slashes removed or replaced by a space, dot or
                                    // hyphen, and also in a form with leading zeros stripped. That
                                    // form adds a leading slash, replaces every '/0' with '/', and
                                    // then STUFF drops the added first character. Example:
                                    // '03/07/1985' becomes '/03/07/1985', then '/3/7/1985', then
                                    // '3/7/1985'. Every column from index 3 on is read with
                                    // GetString below, which is why the date is converted to
                                    // VARCHAR in SQL.
                                    patient_cmd.CommandText = "select AP.AIMS_first_name, AP.AIMS_last_name, AP.AIMS_middle_name, AP.AIMS_reg_num, AP.AIMS_ssn, AP.AIMS_Address_City, AP.AIMS_Address_Postal_Code, AP.AIMS_Phone_Number,CONVERT(VARCHAR, AP.AIMS_dob, 101),REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 101), '/', ''),REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 101), '/', ' '),REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 101), '/', '.'),REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 101), '/', '-'),REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 101), '/', ''),STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,101),'/0','/'),1,1,''),REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,101),'/0','/'),1,1,''), '/', ''),REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,101),'/0','/'),1,1,''), '/', ' '),REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,101),'/0','/'),1,1,''), '/', '.'),REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,101),'/0','/'),1,1,''), '/', '-'),REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,101),'/0','/'),1,1,''), '/', ''),CONVERT(VARCHAR, AP.AIMS_dob, 111),REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 111), '/', ''),REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 111), '/', ' '),REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 111), '/', '.'),REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 111), '/', '-'),REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 111), '/', ''),STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,111),'/0','/'),1,1,''),REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,111),'/0','/'),1,1,''), '/', ''),REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,111),'/0','/'),1,1,''), '/', ' '),REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,111),'/0','/'),1,1,''), '/', '.'),REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,111),'/0','/'),1,1,''), '/', '-'),REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,111),'/0','/'),1,1,''), '/', ''),CONVERT(VARCHAR, AP.AIMS_dob, 103),REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 103), '/', ''),REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 103), '/', ' '),REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 103), '/', '.'),REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 103), '/', '-'),REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 103), '/', ''),STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,103),'/0','/'),1,1,''),REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,103),'/0','/'),1,1,''), '/', ''),REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,103),'/0','/'),1,1,''), '/', ' '),REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,103),'/0','/'),1,1,''), '/', '.'),REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,103),'/0','/'),1,1,''), '/', '-'),REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,103),'/0','/'),1,1,''), '/', ''),CONVERT(VARCHAR, AP.AIMS_dob, 1),REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 1), '/', ''),REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 1), '/', ' '),REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 1), '/', '.'),REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 1), '/', '-'),REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 1), '/', ''),STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,1),'/0','/'),1,1,''),REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,1),'/0','/'),1,1,''), '/', ''),REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,1),'/0','/'),1,1,''), '/', ' '),REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,1),'/0','/'),1,1,''), '/', '.'),REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,1),'/0','/'),1,1,''), '/', '-'),REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,1),'/0','/'),1,1,''), '/', ''),CONVERT(VARCHAR, AP.AIMS_dob, 106),CONVERT(VARCHAR, AP.AIMS_dob, 107)from AIMS_Patients AP join AIMS_IntraopCaseInfo AIC on AP.cyvavik_patient_ID = AIC.cyvavik_patient_id where AIC.cyvavik_case_id = @case_id";
                                    patient_cmd.CommandType = CommandType.Text;
                                    patient_cmd.Parameters.AddWithValue("case_id", caseId);
                                    using (SqlDataReader patient_reader = patient_cmd.ExecuteReader())
                                    {
                                        // Column layout: 0 to 2 are the first, last and middle
                                        // name, 3 is the reg num, 4 the ssn, 5 the city, 6 the
                                        // postal code and 7 the phone number, and the
                                        // date-of-birth texts follow. Every row the join returns
                                        // adds its values to the same set.
                                        while (patient_reader.Read())
                                        {
                                            // Names are split on apostrophe, hyphen and space, and
                                            // each part is stored in upper case. Example:
                                            // 'Mary-Ann' adds 'MARY' and 'ANN'. The name columns
                                            // get only this split form, because the loop below
                                            // starts at column 3.
                                            char[] nameSeparators = new char[] { '\'', '-', ' ' };
                                            if (!patient_reader.IsDBNull(0))
                                            {
                                                foreach (string namePart in patient_reader.GetString(0).Split(nameSeparators))
                                                {
                                                    patientIDs.Add(namePart.ToUpper());
                                                }
                                            }
                                            if (!patient_reader.IsDBNull(1))
                                            {
                                                foreach (string namePart in patient_reader.GetString(1).Split(nameSeparators))
                                                {
                                                    patientIDs.Add(namePart.ToUpper());
                                                }
                                            }
                                            if (!patient_reader.IsDBNull(2))
                                            {
                                                foreach (string namePart in patient_reader.GetString(2).Split(nameSeparators))
                                                {
                                                    patientIDs.Add(namePart.ToUpper());
                                                }
                                            }
                                            // The record number is stored here with its leading
                                            // zeros removed and again unchanged by the loop below.
                                            // Example: '000123' adds both '123' and '000123'.
                                            if (!patient_reader.IsDBNull(3))
                                                patientIDs.Add(patient_reader.GetString(3).TrimStart(trimChar));
                                            // The city is stored in upper case here and again as
                                            // read by the loop below. When the two spellings are
                                            // identical, the set keeps one copy.
                                            if (!patient_reader.IsDBNull(5))
                                                patientIDs.Add(patient_reader.GetString(5).ToUpper());
                                            // Adds every column from 3 to the end exactly as read,
                                            // skipping NULLs. A NULL date of birth therefore adds
                                            // none of its text variants.
                                            for (int col = 3; col < patient_reader.FieldCount; col++)
                                            {
                                                if (!patient_reader.IsDBNull(col))
                                                    patientIDs.Add(patient_reader.GetString(col));
                                            }
                                        }
                                    }
                                }

                                // Each table gets an adapter with only an UpdateCommand, because
                                // rows are loaded with plain readers and only edits are sent back.
                                // Parameters take their values from each changed row through
                                // SourceColumn, so those names must match the column names
                                // returned by the matching select further down. The SQL LEFT calls
                                // cap the text at the stored widths. Example: a cleaned diagnosis
                                // of 300 characters keeps its first 255.
                                SqlDataAdapter aims_IC = new SqlDataAdapter()
                                {
                                    UpdateCommand = new SqlCommand("UPDATE AIMS_IntraopCaseInfo SET AIMS_preoperative_diagnosis_text =left( @preopdx, 255), aims_scheduled_procedure_text= left(@schproc ,1024), aims_actual_procedure_text= left(@actproc ,1024) WHERE CYVAVIK_Case_ID = @caseid", conn),
                                    UpdateBatchSize = 1000
                                };
                                // @caseid binds to the unchanged case id in the row, which locates
                                // the database row being updated.
                                aims_IC.UpdateCommand.Parameters.Add("@caseid", SqlDbType.UniqueIdentifier).SourceColumn = "CYVAVIK_Case_ID";
                                aims_IC.UpdateCommand.Parameters.Add("@preopdx", SqlDbType.VarChar).SourceColumn = "AIMS_preoperative_diagnosis_text";
                                aims_IC.UpdateCommand.Parameters.Add("@schproc", SqlDbType.VarChar).SourceColumn = "aims_scheduled_procedure_text";
                                aims_IC.UpdateCommand.Parameters.Add("@actproc", SqlDbType.VarChar).SourceColumn = "aims_actual_procedure_text";
                                // No values are read back into the row after each update.
                                // SqlDataAdapter requires this (or output parameters only) when
                                // UpdateBatchSize is greater than 1.
                                aims_IC.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;
                                // Each update batch may run for 60 seconds. A timeout throws into
                                // the per-case catch and leaves the case at status 0.
                                aims_IC.UpdateCommand.CommandTimeout = 60;

                                // Updating Intraop Notes
                                SqlDataAdapter aims_NOTES = new SqlDataAdapter();
                                // The WHERE uses the note id together with the case id, both taken
                                // from the changed row, so the notes select must return both
                                // columns.
                                aims_NOTES.UpdateCommand = new SqlCommand("UPDATE AIMS_IntraopNotes SET AIMS_Value_Text=@valtext, AIMS_User_Comment=@comment WHERE CYVAVIK_Note_ID=@noteid and CYVAVIK_Case_ID = @caseid;", conn);
                                aims_NOTES.UpdateCommand.Parameters.Add("@noteid", SqlDbType.UniqueIdentifier).SourceColumn = "CYVAVIK_Note_ID";
                                aims_NOTES.UpdateCommand.Parameters.Add("@caseid", SqlDbType.UniqueIdentifier).SourceColumn = "CYVAVIK_Case_ID";
                                aims_NOTES.UpdateCommand.Parameters.Add("@comment", SqlDbType.VarChar).SourceColumn = "AIMS_User_Comment";
                                aims_NOTES.UpdateCommand.Parameters.Add("@valtext", SqlDbType.VarChar).SourceColumn = "AIMS_Value_Text";
                                aims_NOTES.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;
                                aims_NOTES.UpdateBatchSize = 1000;
                                aims_NOTES.UpdateCommand.CommandTimeout = 60;

                                // Updating Intraop I/O
                                SqlDataAdapter aims_IO = new SqlDataAdapter();
                                // Input/output rows are located by their IO id alone, so the
                                // select below must return CYVAVIK_IO_ID next to the comment.
                                aims_IO.UpdateCommand = new SqlCommand("UPDATE AIMS_IntraopInputOutputs SET AIMS_IO_Comment=@comment WHERE CYVAVIK_IO_ID=@noteid;", conn);
                                aims_IO.UpdateCommand.Parameters.Add("@noteid", SqlDbType.UniqueIdentifier).SourceColumn = "CYVAVIK_IO_ID";
                                aims_IO.UpdateCommand.Parameters.Add("@comment", SqlDbType.VarChar).SourceColumn = "AIMS_IO_Comment";
                                aims_IO.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;
                                aims_IO.UpdateBatchSize = 1000;
                                aims_IO.UpdateCommand.CommandTimeout = 60;

                                // Updating Intraop Meds
                                SqlDataAdapter aims_MEDS = new SqlDataAdapter();
                                // Medication comments are located by dose id alone, which the
                                // medications select returns at index 0.
                                aims_MEDS.UpdateCommand = new SqlCommand("UPDATE AIMS_IntraopMedications SET AIMS_Med_Comment=@comment WHERE CYVAVIK_Dose_ID=@noteid;", conn);
                                aims_MEDS.UpdateCommand.Parameters.Add("@noteid", SqlDbType.UniqueIdentifier).SourceColumn = "CYVAVIK_Dose_ID";
                                aims_MEDS.UpdateCommand.Parameters.Add("@comment", SqlDbType.VarChar).SourceColumn = "AIMS_Med_Comment";
                                aims_MEDS.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;
                                aims_MEDS.UpdateBatchSize = 1000;
                                aims_MEDS.UpdateCommand.CommandTimeout = 60;

                                // Updating Intraop Nots Details
                                SqlDataAdapter aims_IND = new SqlDataAdapter();
                                // Note-detail rows are matched by note id, concept id and the
                                // first 255 characters of their current text, because the select
                                // returns no single-column key. The select fills
                                // AIMS_Value_Text_Orig with left(AIMS_Value_Text,255), and the
                                // filter never touches that column. It therefore still holds the
                                // text from before scrubbing when the update runs.
                                aims_IND.UpdateCommand = new SqlCommand("UPDATE AIMS_IntraopNoteDetails SET AIMS_Value_Text=@text WHERE CYVAVIK_Note_ID=@noteid and AIMS_Component_Concept_ID=@conceptid and left(AIMS_Value_Text, 255) = @textorig", conn);
                                aims_IND.UpdateCommand.Parameters.Add("@noteid", SqlDbType.UniqueIdentifier).SourceColumn = "CYVAVIK_Note_ID";
                                aims_IND.UpdateCommand.Parameters.Add("@conceptid", SqlDbType.VarChar).SourceColumn = "AIMS_Component_Concept_ID";
                                aims_IND.UpdateCommand.Parameters.Add("@textorig", SqlDbType.VarChar).SourceColumn = "AIMS_Value_Text_Orig";
                                aims_IND.UpdateCommand.Parameters.Add("@text", SqlDbType.VarChar).SourceColumn = "AIMS_Value_Text";
                                aims_IND.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;
                                aims_IND.UpdateBatchSize = 1000;
                                // With this set, a row whose update fails gets a row error and the
                                // adapter moves on instead of throwing. That includes a row that
                                // matches no database row and would otherwise raise
                                // DBConcurrencyException. The other adapters leave this off, so
                                // for them such a row ends the case in the catch block.
                                aims_IND.ContinueUpdateOnError = true;
                                aims_IND.UpdateCommand.CommandTimeout = 60;


                                // Updating Intraop Physiologic
                                SqlDataAdapter aims_IT = new SqlDataAdapter();
                                // Physiologic rows are matched by case, concept, observation time
                                // and original value. The coalesce on both sides lets a row with
                                // no text match on its numeric value instead. Example: for a row
                                // with NULL text and numeric 37, the database side uses
                                // cast(AIMS_Value_Numeric as varchar) and the parameter side uses
                                // cast(@num as varchar), where @num is the AIMS_Value_Numeric
                                // value that was loaded.
                                aims_IT.UpdateCommand = new SqlCommand("UPDATE AIMS_IntraopPhysiologic SET AIMS_Value_Text = left(@text,255), AIMS_User_Comment=@comment WHERE CYVAVIK_Case_ID=@noteid and AIMS_Physiologic_Concept_ID=@conceptid and AIMS_Value_Observation_DT=@date and left(coalesce(AIMS_Value_Text, cast(AIMS_Value_Numeric as varchar)), 255) = coalesce(@textorig, cast(@num as varchar));", conn);
                                aims_IT.UpdateCommand.Parameters.Add("@noteid", SqlDbType.UniqueIdentifier).SourceColumn = "CYVAVIK_Case_ID";
                                aims_IT.UpdateCommand.Parameters.Add("@conceptid", SqlDbType.VarChar).SourceColumn = "AIMS_Physiologic_Concept_ID";
                                aims_IT.UpdateCommand.Parameters.Add("@date", SqlDbType.DateTime).SourceColumn = "AIMS_Value_Observation_DT";
                                aims_IT.UpdateCommand.Parameters.Add("@textorig", SqlDbType.VarChar).SourceColumn = "AIMS_Value_Text_Orig";
                                aims_IT.UpdateCommand.Parameters.Add("@num", SqlDbType.Decimal).SourceColumn = "AIMS_Value_Numeric";
                                aims_IT.UpdateCommand.Parameters.Add("@text", SqlDbType.VarChar).SourceColumn = "AIMS_Value_Text";
                                aims_IT.UpdateCommand.Parameters.Add("@comment", SqlDbType.VarChar).SourceColumn = "AIMS_User_Comment";
                                aims_IT.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;
                                aims_IT.UpdateBatchSize = 1000;
                                aims_IT.UpdateCommand.CommandTimeout = 60;


                                // Updating Labs
                                SqlDataAdapter aims_LABS = new SqlDataAdapter();
                                // Lab rows are keyed by patient rather than by case, matching the
                                // lab select, which uses patientId. The same coalesce match as in
                                // the physiologic update applies, and SQL cuts the comment to 1024
                                // characters.
                                aims_LABS.UpdateCommand = new SqlCommand("UPDATE AIMS_LabValues SET AIMS_Value_Text = left(@text,255), AIMS_Comment=left(@comment,1024) WHERE CYVAVIK_Patient_ID=@patientid and AIMS_Lab_Concept_ID=@conceptid and AIMS_Lab_Observation_DT=@date and left(coalesce(AIMS_Value_Text, cast(AIMS_Value_Numeric as varchar)), 255) = coalesce(@textorig, cast(@num as varchar));", conn);
                                aims_LABS.UpdateCommand.Parameters.Add("@patientid", SqlDbType.UniqueIdentifier).SourceColumn = "CYVAVIK_Patient_ID";
                                aims_LABS.UpdateCommand.Parameters.Add("@conceptid", SqlDbType.VarChar).SourceColumn = "AIMS_Lab_Concept_ID";
                                aims_LABS.UpdateCommand.Parameters.Add("@date", SqlDbType.DateTime).SourceColumn = "AIMS_Lab_Observation_DT";
                                aims_LABS.UpdateCommand.Parameters.Add("@textorig", SqlDbType.VarChar).SourceColumn = "AIMS_Value_Text_Orig";
                                aims_LABS.UpdateCommand.Parameters.Add("@num", SqlDbType.Decimal).SourceColumn = "AIMS_Value_Numeric";
                                aims_LABS.UpdateCommand.Parameters.Add("@text", SqlDbType.VarChar).SourceColumn = "AIMS_Value_Text";
                                aims_LABS.UpdateCommand.Parameters.Add("@comment", SqlDbType.VarChar).SourceColumn = "AIMS_Comment";
                                aims_LABS.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;
                                aims_LABS.UpdateBatchSize = 1000;
                                aims_LABS.UpdateCommand.CommandTimeout = 60;

                                // Updating Intraop Outcomes
                                SqlDataAdapter aims_OUT = new SqlDataAdapter();
                                // Outcome rows are located by outcome note id alone, and both the
                                // value text and the user comment are written back.
                                aims_OUT.UpdateCommand = new SqlCommand("UPDATE AIMS_Outcomes SET AIMS_Value_Text=@valtext, AIMS_User_Comment=@comment WHERE CYVAVIK_Outcome_Note_ID=@noteid;", conn);
                                aims_OUT.UpdateCommand.Parameters.Add("@noteid", SqlDbType.UniqueIdentifier).SourceColumn = "CYVAVIK_Outcome_Note_ID";
                                aims_OUT.UpdateCommand.Parameters.Add("@valtext", SqlDbType.VarChar).SourceColumn = "AIMS_Value_Text";
                                aims_OUT.UpdateCommand.Parameters.Add("@comment", SqlDbType.VarChar).SourceColumn = "AIMS_User_Comment";
                                aims_OUT.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;
                                aims_OUT.UpdateBatchSize = 1000;
                                aims_OUT.UpdateCommand.CommandTimeout = 60;

                                // Updating Preops
                                SqlDataAdapter aims_PREOP = new SqlDataAdapter();
                                // Preop rows are matched on note id and case id, so the preop
                                // select must return both along with the two text columns.
                                aims_PREOP.UpdateCommand = new SqlCommand("UPDATE AIMS_Preop SET AIMS_Value_Text=@valtext, AIMS_User_Comment=@comment WHERE CYVAVIK_Preop_Note_ID=@noteid and CYVAVIK_Case_ID = @caseid;", conn);
                                aims_PREOP.UpdateCommand.Parameters.Add("@noteid", SqlDbType.UniqueIdentifier).SourceColumn = "CYVAVIK_Preop_Note_ID";
                                aims_PREOP.UpdateCommand.Parameters.Add("@caseid", SqlDbType.UniqueIdentifier).SourceColumn = "CYVAVIK_Case_ID";
                                aims_PREOP.UpdateCommand.Parameters.Add("@valtext", SqlDbType.VarChar).SourceColumn = "AIMS_Value_Text";
                                aims_PREOP.UpdateCommand.Parameters.Add("@comment", SqlDbType.VarChar).SourceColumn = "AIMS_User_Comment";
                                aims_PREOP.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;
                                aims_PREOP.UpdateBatchSize = 1000;
                                aims_PREOP.UpdateCommand.CommandTimeout = 60;

                                // Updating Preop Details
                                SqlDataAdapter aims_PREOP_DEETS = new SqlDataAdapter();
                                // Like the note-details update, rows are matched by note id,
                                // concept id and the original prefix in AIMS_Value_Text_Orig. The
                                // preop-details select returns every SourceColumn named here.
                                aims_PREOP_DEETS.UpdateCommand = new SqlCommand("UPDATE AIMS_PreopDetails SET AIMS_Value_Text = @text WHERE CYVAVIK_Preop_Note_ID=@noteid and AIMS_Preop_Detail_Concept_ID=@conceptid and left(AIMS_Value_Text, 255) = @textorig;", conn);
                                aims_PREOP_DEETS.UpdateCommand.Parameters.Add("@noteid", SqlDbType.UniqueIdentifier).SourceColumn = "CYVAVIK_Preop_Note_ID";
                                aims_PREOP_DEETS.UpdateCommand.Parameters.Add("@conceptid", SqlDbType.VarChar).SourceColumn = "AIMS_Preop_Detail_Concept_ID";
                                aims_PREOP_DEETS.UpdateCommand.Parameters.Add("@textorig", SqlDbType.VarChar).SourceColumn = "AIMS_Value_Text_Orig";
                                aims_PREOP_DEETS.UpdateCommand.Parameters.Add("@num", SqlDbType.Decimal).SourceColumn = "AIMS_Value_Numeric";
                                aims_PREOP_DEETS.UpdateCommand.Parameters.Add("@text", SqlDbType.VarChar).SourceColumn = "AIMS_Value_Text"; 
                                aims_PREOP_DEETS.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;
                                aims_PREOP_DEETS.UpdateBatchSize = 1000;
                                aims_PREOP_DEETS.UpdateCommand.CommandTimeout = 60;

                                // Updating Site Info (Aliases)
                                SqlDataAdapter aims_Sites = new SqlDataAdapter();
                                // Site comments are written back by site id only; the AIMS_Sites
                                // select below limits them to this case.
                                aims_Sites.UpdateCommand = new SqlCommand("UPDATE AIMS_Sites SET AIMS_Site_Comment=@comment WHERE CYVAVIK_Site_ID=@siteID;", conn);
                                aims_Sites.UpdateCommand.Parameters.Add("@siteID", SqlDbType.UniqueIdentifier).SourceColumn = "CYVAVIK_Site_ID";
                                aims_Sites.UpdateCommand.Parameters.Add("@comment", SqlDbType.VarChar).SourceColumn = "AIMS_Site_Comment";
                                aims_Sites.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;
                                aims_Sites.UpdateBatchSize = 1000;
                                aims_Sites.UpdateCommand.CommandTimeout = 60;

                                // Updating Nsqip Case Info
                                SqlDataAdapter nsqip_CF = new SqlDataAdapter();
                                // Every column in the NSQIP_Case_Form select below is written back, including
                                // values the filter left unchanged in a modified row. Each @
                                // parameter's SourceColumn must name a column present in that
                                // select.
                                nsqip_CF.UpdateCommand = new SqlCommand("UPDATE NSQIP_Case_Form SET readmission_related=@readmit,readmission_unplanned=@readmitunplanned,comments=@comments,contactmethod_1=@contactmethod1,contactmethod_2=@contactmethod2,contactmethod_3=@contactmethod3,contactmethod_4=@contactmethod4,pat_contact=@patcontact,custom_text1=@customtext1,custom_text2=@customtext2,custom_text3=@customtext3,custom_text4=@customtext4,custom_text5=@customtext5,custom_text6=@customtext6,custom_text7=@customtext7,custom_text8=@customtext8,custom_text9=@customtext9,custom_text10=@customtext10,custom_text11=@customtext11,custom_text12=@customtext12,custom_text13=@customtext13,custom_text14=@customtext14,custom_text15=@customtext15,custom_text16=@customtext16,custom_text17=@customtext17,custom_text18=@customtext18,custom_text19=@customtext19,custom_text20=@customtext20,custom_text21=@customtext21,custom_text22=@customtext22,custom_text23=@customtext23,custom_text24=@customtext24,custom_text25=@customtext25 WHERE CYVAVIK_NSQIP_Case_ID=@caseID;", conn);
                                // The form row is located by its NSQIP case id. This is the first
                                // column of the case-form select and is never filtered.
                                nsqip_CF.UpdateCommand.Parameters.Add("@caseID", SqlDbType.UniqueIdentifier).SourceColumn = "CYVAVIK_NSQIP_Case_ID";
                                nsqip_CF.UpdateCommand.Parameters.Add("@readmit", SqlDbType.VarChar).SourceColumn = "readmission_related";
                                nsqip_CF.UpdateCommand.Parameters.Add("@readmitunplanned", SqlDbType.VarChar).SourceColumn = "readmission_unplanned";
                                nsqip_CF.UpdateCommand.Parameters.Add("@comments", SqlDbType.VarChar).SourceColumn = "comments";
                                nsqip_CF.UpdateCommand.Parameters.Add("@contactmethod1", SqlDbType.VarChar).SourceColumn = "contactmethod_1";
                                nsqip_CF.UpdateCommand.Parameters.Add("@contactmethod2", SqlDbType.VarChar).SourceColumn = "contactmethod_2";
                                nsqip_CF.UpdateCommand.Parameters.Add("@contactmethod3", SqlDbType.VarChar).SourceColumn = "contactmethod_3";
                                nsqip_CF.UpdateCommand.Parameters.Add("@contactmethod4", SqlDbType.VarChar).SourceColumn = "contactmethod_4";
                                nsqip_CF.UpdateCommand.Parameters.Add("@patcontact", SqlDbType.VarChar).SourceColumn = "pat_contact";
                                nsqip_CF.UpdateCommand.Parameters.Add("@customtext1", SqlDbType.VarChar).SourceColumn = "custom_text1";
                                nsqip_CF.UpdateCommand.Parameters.Add("@customtext2", SqlDbType.VarChar).SourceColumn = "custom_text2";
                                nsqip_CF.UpdateCommand.Parameters.Add("@customtext3", SqlDbType.VarChar).SourceColumn = "custom_text3";
                                nsqip_CF.UpdateCommand.Parameters.Add("@customtext4", SqlDbType.VarChar).SourceColumn = "custom_text4";
                                nsqip_CF.UpdateCommand.Parameters.Add("@customtext5", SqlDbType.VarChar).SourceColumn = "custom_text5";
                                nsqip_CF.UpdateCommand.Parameters.Add("@customtext6", SqlDbType.VarChar).SourceColumn = "custom_text6";
                                nsqip_CF.UpdateCommand.Parameters.Add("@customtext7", SqlDbType.VarChar).SourceColumn = "custom_text7";
                                nsqip_CF.UpdateCommand.Parameters.Add("@customtext8", SqlDbType.VarChar).SourceColumn = "custom_text8";
                                nsqip_CF.UpdateCommand.Parameters.Add("@customtext9", SqlDbType.VarChar).SourceColumn = "custom_text9";
                                nsqip_CF.UpdateCommand.Parameters.Add("@customtext10", SqlDbType.VarChar).SourceColumn = "custom_text10";
                                nsqip_CF.UpdateCommand.Parameters.Add("@customtext11", SqlDbType.VarChar).SourceColumn = "custom_text11";
                                nsqip_CF.UpdateCommand.Parameters.Add("@customtext12", SqlDbType.VarChar).SourceColumn = "custom_text12";
                                nsqip_CF.UpdateCommand.Parameters.Add("@customtext13", SqlDbType.VarChar).SourceColumn = "custom_text13";
                                nsqip_CF.UpdateCommand.Parameters.Add("@customtext14", SqlDbType.VarChar).SourceColumn = "custom_text14";
                                nsqip_CF.UpdateCommand.Parameters.Add("@customtext15", SqlDbType.VarChar).SourceColumn = "custom_text15";
                                nsqip_CF.UpdateCommand.Parameters.Add("@customtext16", SqlDbType.VarChar).SourceColumn = "custom_text16";
                                nsqip_CF.UpdateCommand.Parameters.Add("@customtext17", SqlDbType.VarChar).SourceColumn = "custom_text17";
                                nsqip_CF.UpdateCommand.Parameters.Add("@customtext18", SqlDbType.VarChar).SourceColumn = "custom_text18";
                                nsqip_CF.UpdateCommand.Parameters.Add("@customtext19", SqlDbType.VarChar).SourceColumn = "custom_text19";
                                nsqip_CF.UpdateCommand.Parameters.Add("@customtext20", SqlDbType.VarChar).SourceColumn = "custom_text20";
                                nsqip_CF.UpdateCommand.Parameters.Add("@customtext21", SqlDbType.VarChar).SourceColumn = "custom_text21";
                                nsqip_CF.UpdateCommand.Parameters.Add("@customtext22", SqlDbType.VarChar).SourceColumn = "custom_text22";
                                nsqip_CF.UpdateCommand.Parameters.Add("@customtext23", SqlDbType.VarChar).SourceColumn = "custom_text23";
                                nsqip_CF.UpdateCommand.Parameters.Add("@customtext24", SqlDbType.VarChar).SourceColumn = "custom_text24";
                                nsqip_CF.UpdateCommand.Parameters.Add("@customtext25", SqlDbType.VarChar).SourceColumn = "custom_text25";
                                nsqip_CF.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;
                                nsqip_CF.UpdateBatchSize = 1000;
                                nsqip_CF.UpdateCommand.CommandTimeout = 60;

                                // Updating NSQIP Intraop Case Info
                                SqlDataAdapter nsqip_IO = new SqlDataAdapter();
                                // Occurrence rows are written back through the NSQIP case id only.
                                // The select below gets that id from the case form it joins to.
                                nsqip_IO.UpdateCommand = new SqlCommand("UPDATE NSQIP_Intraop_Occurrences SET comments_intra=@commentsIntra WHERE CYVAVIK_NSQIP_Case_ID=@caseID;", conn);
                                nsqip_IO.UpdateCommand.Parameters.Add("@caseID", SqlDbType.UniqueIdentifier).SourceColumn = "CYVAVIK_NSQIP_Case_ID";
                                nsqip_IO.UpdateCommand.Parameters.Add("@commentsIntra", SqlDbType.VarChar).SourceColumn = "comments_intra";
                                nsqip_IO.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;
                                nsqip_IO.UpdateBatchSize = 1000;
                                nsqip_IO.UpdateCommand.CommandTimeout = 60;

                                // Updating NSQIP Postop Case Info
                                SqlDataAdapter nsqip_PP = new SqlDataAdapter();
                                nsqip_PP.UpdateCommand = new SqlCommand("UPDATE NSQIP_Postop_Occurrences SET comments_post=@commentsPost WHERE CYVAVIK_NSQIP_Case_ID=@caseID;", conn);
                                nsqip_PP.UpdateCommand.Parameters.Add("@caseID", SqlDbType.UniqueIdentifier).SourceColumn = "CYVAVIK_NSQIP_Case_ID";
                                nsqip_PP.UpdateCommand.Parameters.Add("@commentsPost", SqlDbType.VarChar).SourceColumn = "comments_post";
                                nsqip_PP.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;
                                nsqip_PP.UpdateBatchSize = 1000;
                                nsqip_PP.UpdateCommand.CommandTimeout = 60;

                                // Updating Registry Case Info
                                SqlDataAdapter registry_CI = new SqlDataAdapter();
                                // A registry value is identified by registry id, registry case id,
                                // document name and column name. Value_Scrubbed is the only column
                                // written. @regid is sent as Decimal.
                                registry_CI.UpdateCommand = new SqlCommand("UPDATE Registry_CaseInfo SET Value_Scrubbed=@valtext WHERE CYVAVIK_Registry_ID = @regid and Registry_Case_ID = @regcaseid and Document_Base_Name = @docname and Column_Name = @colname;", conn);
                                registry_CI.UpdateCommand.Parameters.Add("@regid", SqlDbType.Decimal).SourceColumn = "CYVAVIK_Registry_ID";
                                registry_CI.UpdateCommand.Parameters.Add("@regcaseid", SqlDbType.VarChar).SourceColumn = "Registry_Case_ID";
                                registry_CI.UpdateCommand.Parameters.Add("@docname", SqlDbType.VarChar).SourceColumn = "Document_Base_Name";
                                registry_CI.UpdateCommand.Parameters.Add("@colname", SqlDbType.VarChar).SourceColumn = "Column_Name";
                                registry_CI.UpdateCommand.Parameters.Add("@valtext", SqlDbType.VarChar).SourceColumn = "Value_Scrubbed";
                                registry_CI.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;
                                registry_CI.UpdateBatchSize = 1000;
                                registry_CI.UpdateCommand.CommandTimeout = 60;

                                // Updating Registry Detail Info
                                SqlDataAdapter registry_RD = new SqlDataAdapter();
                                // This key adds Row_Num to the key used for case-info values, so
                                // each changed detail row is written against its own row number.
                                registry_RD.UpdateCommand = new SqlCommand("UPDATE Registry_CaseInfoDetails SET Value_Scrubbed=@valtext WHERE CYVAVIK_Registry_ID = @regid and Registry_Case_ID = @regcaseid and Document_Base_Name = @docname and Row_Num = @rownum and Column_Name = @colname;", conn);
                                registry_RD.UpdateCommand.Parameters.Add("@regid", SqlDbType.Decimal).SourceColumn = "CYVAVIK_Registry_ID";
                                registry_RD.UpdateCommand.Parameters.Add("@regcaseid", SqlDbType.VarChar).SourceColumn = "Registry_Case_ID";
                                registry_RD.UpdateCommand.Parameters.Add("@docname", SqlDbType.VarChar).SourceColumn = "Document_Base_Name";
                                registry_RD.UpdateCommand.Parameters.Add("@rownum", SqlDbType.Int).SourceColumn = "Row_Num";
                                registry_RD.UpdateCommand.Parameters.Add("@colname", SqlDbType.VarChar).SourceColumn = "Column_Name";
                                registry_RD.UpdateCommand.Parameters.Add("@valtext", SqlDbType.VarChar).SourceColumn = "Value_Scrubbed";
                                registry_RD.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;
                                registry_RD.UpdateBatchSize = 1000;
                                registry_RD.UpdateCommand.CommandTimeout = 60;


                                // get this case
                                DataTable aims_IntraopCaseInfo = new DataTable();
                                aims_IntraopCaseInfo.TableName = "AIMS_IntraopCaseInfo";
                                using (SqlCommand inner_cmd = conn.CreateCommand())
                                {
                                    // The case row supplies three text columns to filter (indexes
                                    // 1 to 3). The case id at index 0 feeds @caseid in the update,
                                    // and the patient id at index 4 is used later for labs.
                                    inner_cmd.CommandText = "select CYVAVIK_Case_ID, AIMS_preoperative_diagnosis_text, aims_scheduled_procedure_text, aims_actual_procedure_text, CYVAVIK_Patient_ID from AIMS_IntraopCaseInfo where CYVAVIK_Case_ID = @case_id";
                                    inner_cmd.CommandType = CommandType.Text;
                                    inner_cmd.Parameters.AddWithValue("case_id", caseId);
                                    using (SqlDataReader inner_reader = inner_cmd.ExecuteReader())
                                    {
                                        aims_IntraopCaseInfo.Load(inner_reader);
                                    }
                                }

                                // Marks every loaded row Unchanged, so that only rows whose cells
                                // FilterDataTableRow rewrites appear in GetChanges. Each table
                                // below repeats this sequence: load, accept, filter, update,
                                // dispose.
                                aims_IntraopCaseInfo.AcceptChanges();
                                // Column 4 is CYVAVIK_Patient_ID, which the lab query needs
                                // because lab rows are selected by patient. If the case row no
                                // longer exists, Rows[0] throws and the case is logged as failed.
                                Guid patientId = aims_IntraopCaseInfo.Rows[0].Field<Guid>(4);

                                // Filters the diagnosis text and both procedure texts. The id
                                // columns are left alone because they locate the row in the
                                // update.
                                for (int i = 0; i < aims_IntraopCaseInfo.Rows.Count; i++)
                                {
                                    FilterDataTableRow(ref filter, ref aims_IntraopCaseInfo, i, 1, patientIDs);
                                    FilterDataTableRow(ref filter, ref aims_IntraopCaseInfo, i, 2, patientIDs);
                                    FilterDataTableRow(ref filter, ref aims_IntraopCaseInfo, i, 3, patientIDs);
                                }
                                // GetChanges returns null when no row changed, so a case with
                                // nothing to scrub sends no update. Otherwise it returns a copy
                                // that holds only the modified rows, and the adapter sends that
                                // copy.
                                if(aims_IntraopCaseInfo.GetChanges() != null)
                                {
                                    aims_IC.Update(aims_IntraopCaseInfo.GetChanges());
                                }
                                // Disposed once its changes have been sent, because the case does
                                // not use these rows again.
                                aims_IntraopCaseInfo.Dispose();

                                // Intraop Notes
                                DataTable aims_NotesData = new DataTable();
                                aims_NotesData.TableName = "AIMS_IntraopNotes";
                                using (SqlCommand inner_cmd = conn.CreateCommand())
                                {
                                    // Rows whose text and comment are both NULL are left out,
                                    // because there is nothing to filter in them. Index 2 is the
                                    // value text and index 3 the user comment.
                                    inner_cmd.CommandText = "select CYVAVIK_Case_ID, CYVAVIK_Note_ID, AIMS_Value_Text, AIMS_User_Comment from AIMS_IntraopNotes where (AIMS_Value_Text is not null or AIMS_User_Comment is not null) and CYVAVIK_Case_ID = @case_id";
                                    inner_cmd.CommandType = CommandType.Text;
                                    inner_cmd.Parameters.AddWithValue("case_id", caseId);
                                    using (SqlDataReader inner_reader = inner_cmd.ExecuteReader())
                                    {
                                        aims_NotesData.Load(inner_reader);
                                    }
                                }
                                aims_NotesData.AcceptChanges();

                                for (int i = 0; i < aims_NotesData.Rows.Count; i++)
                                {
                                    FilterDataTableRow(ref filter, ref aims_NotesData, i, 2, patientIDs);
                                    FilterDataTableRow(ref filter, ref aims_NotesData, i, 3, patientIDs);
                                }
                                if (aims_NotesData.GetChanges() != null)
                                {
                                    aims_NOTES.Update(aims_NotesData.GetChanges());
                                }
                                aims_NotesData.Dispose();

                                // Intraop I/O
                                DataTable aims_IO_DT = new DataTable();
                                aims_IO_DT.TableName = "AIMS_IntraopInputOutputs";
                                using (SqlCommand inner_cmd = conn.CreateCommand())
                                {
                                    // Only rows with a comment are loaded. Index 1 is the comment,
                                    // the only column filtered.
                                    inner_cmd.CommandText = "select CYVAVIK_IO_ID, AIMS_IO_Comment from AIMS_IntraopInputOutputs where AIMS_IO_Comment is not null and CYVAVIK_Case_ID = @case_id";
                                    inner_cmd.CommandType = CommandType.Text;
                                    inner_cmd.Parameters.AddWithValue("case_id", caseId);
                                    using (SqlDataReader inner_reader = inner_cmd.ExecuteReader())
                                    {
                                        aims_IO_DT.Load(inner_reader);
                                    }
                                }
                                aims_IO_DT.AcceptChanges();

                                for (int i = 0; i < aims_IO_DT.Rows.Count; i++)
                                {
                                    FilterDataTableRow(ref filter, ref aims_IO_DT, i, 1, patientIDs);
                                }
                                if (aims_IO_DT.GetChanges() != null)
                                {
                                    aims_IO.Update(aims_IO_DT.GetChanges());
                                }
                                aims_IO_DT.Dispose();

                                // Intraop MEDS
                                DataTable aims_MEDS_DT = new DataTable();
                                aims_MEDS_DT.TableName = "AIMS_IntraopMedications";
                                using (SqlCommand inner_cmd = conn.CreateCommand())
                                {
                                    // Only doses with a comment are loaded. Index 1 is that
                                    // comment, and the dose id at index 0 locates the row in the
                                    // update.
                                    inner_cmd.CommandText = "select CYVAVIK_Dose_ID, AIMS_Med_Comment from AIMS_IntraopMedications where AIMS_Med_Comment is not null and CYVAVIK_Case_ID = @case_id";
                                    inner_cmd.CommandType = CommandType.Text;
                                    inner_cmd.Parameters.AddWithValue("case_id", caseId);
                                    using (SqlDataReader inner_reader = inner_cmd.ExecuteReader())
                                    {
                                        aims_MEDS_DT.Load(inner_reader);
                                    }
                                }
                                aims_MEDS_DT.AcceptChanges();

                                for (int i = 0; i < aims_MEDS_DT.Rows.Count; i++)
                                {
                                    FilterDataTableRow(ref filter, ref aims_MEDS_DT, i, 1, patientIDs);
                                }
                                if (aims_MEDS_DT.GetChanges() != null)
                                {
                                    aims_MEDS.Update(aims_MEDS_DT.GetChanges());
                                }
                                aims_MEDS_DT.Dispose();

                                // Intraop Note Details
                                DataTable aims_DTILS_DT = new DataTable();
                                aims_DTILS_DT.TableName = "AIMS_IntraopNoteDetails";
                                using (SqlCommand inner_cmd = conn.CreateCommand())
                                {
                                    // Details are reached through the case id of their note. Index
                                    // 2 is the text that is filtered. Index 3 is the 255-character
                                    // prefix copied before filtering and used in the update's
                                    // WHERE.
                                    inner_cmd.CommandText = "select d.CYVAVIK_Note_ID, d.AIMS_Component_Concept_ID, d.AIMS_Value_Text, left(d.AIMS_Value_Text,255) as AIMS_Value_Text_Orig from AIMS_IntraopNoteDetails d inner join AIMS_IntraopNotes n on d.CYVAVIK_Note_ID = n.CYVAVIK_Note_ID where d.AIMS_Value_Text is not null and n.CYVAVIK_Case_ID = @case_id";
                                    inner_cmd.CommandType = CommandType.Text;
                                    inner_cmd.Parameters.AddWithValue("case_id", caseId);
                                    using (SqlDataReader inner_reader = inner_cmd.ExecuteReader())
                                    {
                                        aims_DTILS_DT.Load(inner_reader);
                                    }
                                }
                                aims_DTILS_DT.AcceptChanges();

                                for (int i = 0; i < aims_DTILS_DT.Rows.Count; i++)
                                {
                                    FilterDataTableRow(ref filter, ref aims_DTILS_DT, i, 2, patientIDs);
                                }
                                if (aims_DTILS_DT.GetChanges() != null)
                                {
                                    aims_IND.Update(aims_DTILS_DT.GetChanges());
                                }
                                aims_DTILS_DT.Dispose();

                                // Intraop physiology
                                DataTable aims_IT_DT = new DataTable();
                                aims_IT_DT.TableName = "AIMS_IntraopPhysiologic";
                                using (SqlCommand inner_cmd = conn.CreateCommand())
                                {
                                    // Only rows with a user comment are loaded, but both the value
                                    // text (index 4) and the comment (index 5) are filtered. Index
                                    // 6 keeps the original text prefix for the match, and indexes
                                    // 0 to 3 feed the other WHERE parameters.
                                    inner_cmd.CommandText = "select CYVAVIK_Case_ID, AIMS_Physiologic_Concept_ID, AIMS_Value_Observation_DT, AIMS_Value_Numeric, AIMS_Value_Text, AIMS_User_Comment, left(AIMS_Value_Text,255) as AIMS_Value_Text_Orig from AIMS_IntraopPhysiologic where (AIMS_User_Comment is not null) and CYVAVIK_Case_ID = @case_id";
                                    inner_cmd.CommandType = CommandType.Text;
                                    inner_cmd.Parameters.AddWithValue("case_id", caseId);
                                    using (SqlDataReader inner_reader = inner_cmd.ExecuteReader())
                                    {
                                        aims_IT_DT.Load(inner_reader);
                                    }
                                }
                                aims_IT_DT.AcceptChanges();

                                for (int i = 0; i < aims_IT_DT.Rows.Count; i++)
                                {
                                    FilterDataTableRow(ref filter, ref aims_IT_DT, i, 4, patientIDs);
                                    FilterDataTableRow(ref filter, ref aims_IT_DT, i, 5, patientIDs);
                                }
                                if (aims_IT_DT.GetChanges() != null)
                                {
                                    aims_IT.Update(aims_IT_DT.GetChanges());
                                }
                                aims_IT_DT.Dispose();

                                // Labs
                                DataTable aims_Labs_DT = new DataTable();
                                aims_Labs_DT.TableName = "AIMS_LabValues";
                                using (SqlCommand inner_cmd = conn.CreateCommand())
                                {
                                    // Labs are selected by patient id, so every lab of the patient
                                    // is filtered with each of that patient's cases, not only labs
                                    // linked to this case. Index 4 is the value text and index 5
                                    // the comment.
                                    inner_cmd.CommandText = "select CYVAVIK_Patient_ID, AIMS_Lab_Concept_ID, AIMS_Lab_Observation_DT, AIMS_Value_Numeric, AIMS_Value_Text, AIMS_Comment, left(AIMS_Value_Text,255) as AIMS_Value_Text_Orig from AIMS_LabValues where (AIMS_Comment is not null or AIMS_Value_Text is not null) and CYVAVIK_Patient_ID = @patient_id";
                                    inner_cmd.CommandType = CommandType.Text;
                                    inner_cmd.Parameters.AddWithValue("patient_id", patientId);
                                    using (SqlDataReader inner_reader = inner_cmd.ExecuteReader())
                                    {
                                        aims_Labs_DT.Load(inner_reader);
                                    }
                                }
                                aims_Labs_DT.AcceptChanges();

                                for (int i = 0; i < aims_Labs_DT.Rows.Count; i++)
                                {
                                    FilterDataTableRow(ref filter, ref aims_Labs_DT, i, 4, patientIDs);
                                    FilterDataTableRow(ref filter, ref aims_Labs_DT, i, 5, patientIDs);
                                }
                                if (aims_Labs_DT.GetChanges() != null)
                                {
                                    aims_LABS.Update(aims_Labs_DT.GetChanges());
                                }
                                aims_Labs_DT.Dispose();

                                // Outcomes
                                DataTable aims_Out_DT = new DataTable();
                                aims_Out_DT.TableName = "AIMS_Outcomes";
                                using (SqlCommand inner_cmd = conn.CreateCommand())
                                {
                                    // Index 1 is the value text and index 2 the comment. The
                                    // outcome note id at index 0 alone locates the row in the
                                    // update.
                                    inner_cmd.CommandText = "select CYVAVIK_Outcome_Note_ID, AIMS_Value_Text, AIMS_User_Comment from AIMS_Outcomes where (AIMS_Value_Text is not null or AIMS_User_Comment is not null) and CYVAVIK_Case_ID = @case_id";
                                    inner_cmd.CommandType = CommandType.Text;
                                    inner_cmd.Parameters.AddWithValue("case_id", caseId);
                                    using (SqlDataReader inner_reader = inner_cmd.ExecuteReader())
                                    {
                                        aims_Out_DT.Load(inner_reader);
                                    }
                                }
                                aims_Out_DT.AcceptChanges();

                                for (int i = 0; i < aims_Out_DT.Rows.Count; i++)
                                {
                                    FilterDataTableRow(ref filter, ref aims_Out_DT, i, 1, patientIDs);
                                    FilterDataTableRow(ref filter, ref aims_Out_DT, i, 2, patientIDs);
                                }
                                if (aims_Out_DT.GetChanges() != null)
                                {
                                    aims_OUT.Update(aims_Out_DT.GetChanges());
                                }
                                aims_Out_DT.Dispose();

                                // preops
                                DataTable aims_PreOp_DT = new DataTable();
                                aims_PreOp_DT.TableName = "AIMS_Preop";
                                using (SqlCommand inner_cmd = conn.CreateCommand())
                                {
                                    // Index 2 is the value text and index 3 the comment. Indexes 0
                                    // and 1 supply the case id and note id that the preop update
                                    // matches on.
                                    inner_cmd.CommandText = "select CYVAVIK_Case_ID, CYVAVIK_Preop_Note_ID, AIMS_Value_Text, AIMS_User_Comment from AIMS_Preop where (AIMS_Value_Text is not null or AIMS_User_Comment is not null) and CYVAVIK_Case_ID = @case_id";
                                    inner_cmd.CommandType = CommandType.Text;
                                    inner_cmd.Parameters.AddWithValue("case_id", caseId);
                                    using (SqlDataReader inner_reader = inner_cmd.ExecuteReader())
                                    {
                                        aims_PreOp_DT.Load(inner_reader);
                                    }
                                }
                                aims_PreOp_DT.AcceptChanges();

                                for (int i = 0; i < aims_PreOp_DT.Rows.Count; i++)
                                {
                                    FilterDataTableRow(ref filter, ref aims_PreOp_DT, i, 2, patientIDs);
                                    FilterDataTableRow(ref filter, ref aims_PreOp_DT, i, 3, patientIDs);
                                }
                                if (aims_PreOp_DT.GetChanges() != null)
                                {
                                    aims_PREOP.Update(aims_PreOp_DT.GetChanges());
                                }
                                aims_PreOp_DT.Dispose();

                                // Preop details
                                DataTable aims_PreOp_DEETS_DT = new DataTable();
                                aims_PreOp_DEETS_DT.TableName = "AIMS_PreopDetails";
                                using (SqlCommand inner_cmd = conn.CreateCommand())
                                {
                                    // Details are reached through AIMS_Preop's case id. Index 3 is
                                    // the text that is filtered, and index 4 is its untouched
                                    // prefix for the update's WHERE.
                                    inner_cmd.CommandText = "select d.CYVAVIK_Preop_Note_ID, d.AIMS_Preop_Detail_Concept_ID, d.AIMS_Value_Numeric, d.AIMS_Value_Text, left(d.AIMS_Value_Text,255) as AIMS_Value_Text_Orig from AIMS_PreopDetails d inner join AIMS_Preop p on d.CYVAVIK_Preop_Note_ID = p.CYVAVIK_Preop_Note_ID where d.AIMS_Value_Text is not null and p.CYVAVIK_Case_ID = @case_id";
                                    inner_cmd.CommandType = CommandType.Text;
                                    inner_cmd.Parameters.AddWithValue("case_id", caseId);
                                    using (SqlDataReader inner_reader = inner_cmd.ExecuteReader())
                                    {
                                        aims_PreOp_DEETS_DT.Load(inner_reader);
                                    }
                                }
                                aims_PreOp_DEETS_DT.AcceptChanges();

                                for (int i = 0; i < aims_PreOp_DEETS_DT.Rows.Count; i++)
                                {
                                    FilterDataTableRow(ref filter, ref aims_PreOp_DEETS_DT, i, 3, patientIDs);
                                }
                                if (aims_PreOp_DEETS_DT.GetChanges() != null)
                                {
                                    aims_PREOP_DEETS.Update(aims_PreOp_DEETS_DT.GetChanges());
                                }
                                aims_PreOp_DEETS_DT.Dispose();

                                DataTable aims_Sites_DT = new DataTable();
                                aims_Sites_DT.TableName = "AIMS_Sites";
                                using (SqlCommand inner_cmd = conn.CreateCommand())
                                {
                                    // Only sites of this case are loaded. Index 1, the site
                                    // comment, is filtered, and the site id at index 0 locates the
                                    // row in the update.
                                    inner_cmd.CommandText = "select s.CYVAVIK_Site_ID, s.AIMS_Site_Comment " +
                                                           "from AIMS_Sites s where s.CYVAVIK_Case_ID = @case_id";
                                    inner_cmd.CommandType = CommandType.Text;
                                    inner_cmd.Parameters.AddWithValue("case_id", caseId);
                                    using (SqlDataReader inner_reader = inner_cmd.ExecuteReader())
                                    {
                                        aims_Sites_DT.Load(inner_reader);
                                    }
                                }
                                aims_Sites_DT.AcceptChanges();

                                for (int i = 0; i < aims_Sites_DT.Rows.Count; i++)
                                {
                                    FilterDataTableRow(ref filter, ref aims_Sites_DT, i, 1, patientIDs);
                                }
                                if (aims_Sites_DT.GetChanges() != null)
                                {
                                    aims_Sites.Update(aims_Sites_DT.GetChanges());
                                }
                                aims_Sites_DT.Dispose();

                                DataTable nsqip_CF_DT = new DataTable();
                                nsqip_CF_DT.TableName = "NSQIP_Case_Form";
                                using (SqlCommand inner_cmd = conn.CreateCommand())
                                {
                                    // The column order here fixes the indexes used in the filter
                                    // loop below. Index 0 is the key, and 1 to 33 are the text
                                    // columns, in the same order as the update's parameters.
                                    inner_cmd.CommandText = "select CYVAVIK_NSQIP_Case_ID,readmission_related,readmission_unplanned,comments,contactmethod_1,contactmethod_2,contactmethod_3,contactmethod_4,pat_contact,custom_text1,custom_text2,custom_text3,custom_text4,custom_text5,custom_text6,custom_text7,custom_text8,custom_text9,custom_text10,custom_text11,custom_text12,custom_text13,custom_text14,custom_text15,custom_text16,custom_text17,custom_text18,custom_text19,custom_text20,custom_text21,custom_text22,custom_text23,custom_text24,custom_text25 from NSQIP_Case_Form where CYVAVIK_Case_ID = @case_id";
                                    inner_cmd.CommandType = CommandType.Text;
                                    inner_cmd.Parameters.AddWithValue("case_id", caseId);
                                    using (SqlDataReader inner_reader = inner_cmd.ExecuteReader())
                                    {
                                        nsqip_CF_DT.Load(inner_reader);
                                    }
                                }
                                nsqip_CF_DT.AcceptChanges();

                                // Indices 1 to 33 are every column after CYVAVIK_NSQIP_Case_ID, in
                                // the order of the NSQIP_Case_Form select. A column added to that select
                                // needs a matching call here and a matching parameter in nsqip_CF's UpdateCommand.
                                for (int i = 0; i < nsqip_CF_DT.Rows.Count; i++)
                                {
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 1, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 2, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 3, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 4, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 5, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 6, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 7, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 8, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 9, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 10, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 11, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 12, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 13, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 14, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 15, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 16, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 17, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 18, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 19, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 20, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 21, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 22, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 23, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 24, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 25, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 26, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 27, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 28, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 29, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 30, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 31, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 32, patientIDs);
                                    FilterDataTableRow(ref filter, ref nsqip_CF_DT, i, 33, patientIDs);                                }
                                if (nsqip_CF_DT.GetChanges() != null)
                                {
                                    nsqip_CF.Update(nsqip_CF_DT.GetChanges());
                                }
                                nsqip_CF_DT.Dispose();

                                DataTable nsqip_IO_DT = new DataTable();
                                nsqip_IO_DT.TableName = "NSQIP_Intraop_Occurrences";
                                using (SqlCommand inner_cmd = conn.CreateCommand())
                                {
                                    // The case form links these occurrence rows to this case. Its
                                    // NSQIP case id is returned as index 0 for the update, and the
                                    // comment is at index 1.
                                    inner_cmd.CommandText = "select NCF.CYVAVIK_NSQIP_Case_ID,N.comments_intra " +
                                                           "from NSQIP_Intraop_Occurrences N inner join NSQIP_Case_Form NCF " +
                                                           "on N.CYVAVIK_NSQIP_Case_ID = NCF.CYVAVIK_NSQIP_Case_ID where NCF.CYVAVIK_Case_ID = @case_id";
                                    inner_cmd.CommandType = CommandType.Text;
                                    inner_cmd.Parameters.AddWithValue("case_id", caseId);
                                    using (SqlDataReader inner_reader = inner_cmd.ExecuteReader())
                                    {
                                        nsqip_IO_DT.Load(inner_reader);
                                    }
                                }
                                nsqip_IO_DT.AcceptChanges();

                                for (int i = 0; i < nsqip_IO_DT.Rows.Count; i++)
                                {
                                    FilterDataTableRow(ref filter, ref nsqip_IO_DT, i, 1, patientIDs);
                                }
                                if (nsqip_IO_DT.GetChanges() != null)
                                {
                                    nsqip_IO.Update(nsqip_IO_DT.GetChanges());
                                }
                                nsqip_IO_DT.Dispose();

                                DataTable nsqip_PP_DT = new DataTable();
                                nsqip_PP_DT.TableName = "NSQIP_Postop_Occurrences";
                                using (SqlCommand inner_cmd = conn.CreateCommand())
                                {
                                    // Same join as the intraop occurrences: the case form supplies
                                    // index 0 for the update, and the postop comment at index 1 is
                                    // filtered.
                                    inner_cmd.CommandText = "select NCF.CYVAVIK_NSQIP_Case_ID,N.comments_post " +
                                                           "from NSQIP_Postop_Occurrences N inner join NSQIP_Case_Form NCF " +
                                                           "on N.CYVAVIK_NSQIP_Case_ID = NCF.CYVAVIK_NSQIP_Case_ID where NCF.CYVAVIK_Case_ID = @case_id";
                                    inner_cmd.CommandType = CommandType.Text;
                                    inner_cmd.Parameters.AddWithValue("case_id", caseId);
                                    using (SqlDataReader inner_reader = inner_cmd.ExecuteReader())
                                    {
                                        nsqip_PP_DT.Load(inner_reader);
                                    }
                                }
                                nsqip_PP_DT.AcceptChanges();

                                for (int i = 0; i < nsqip_PP_DT.Rows.Count; i++)
                                {
                                    FilterDataTableRow(ref filter, ref nsqip_PP_DT, i, 1, patientIDs);
                                }
                                if (nsqip_PP_DT.GetChanges() != null)
                                {
                                    nsqip_PP.Update(nsqip_PP_DT.GetChanges());
                                }
                                nsqip_PP_DT.Dispose();



                                // Registry stuff
                                bool isRegistryCase = false;
                                using (SqlCommand inner_cmd = conn.CreateCommand())
                                {
                                    // Counts the registry cases for the patient of this case.
                                    // COUNT(*) returns exactly one row, so a single Read is
                                    // enough, and any count above zero turns on the two registry
                                    // passes below.
                                    inner_cmd.CommandText = "SELECT COUNT(*) FROM Registry_Cases JOIN AIMS_IntraopCaseInfo ON AIMS_IntraopCaseInfo.CYVAVIK_Patient_ID = Registry_Cases.CYVAVIK_Patient_ID WHERE CYVAVIK_Case_ID = @case_id";
                                    inner_cmd.CommandType = CommandType.Text;
                                    inner_cmd.Parameters.AddWithValue("case_id", caseId);
                                    SqlDataReader inner_reader = inner_cmd.ExecuteReader();
                                    inner_reader.Read();
                                    isRegistryCase = inner_reader.GetInt32(0) > 0;
                                    inner_reader.Close();
                                }

                                if (isRegistryCase)
                                {
                                    DataTable registry_CI_DT = new DataTable();
                                    registry_CI_DT.TableName = "Registry_CaseInfo";
                                    using (SqlCommand inner_cmd = conn.CreateCommand())
                                    {
                                        // Registry values are linked to this case through the
                                        // patient, so every registry case of that patient is
                                        // included. The column and document tables are left-joined
                                        // only to read Trusted. Rows whose column has Trusted = 1
                                        // are skipped, while rows with no matching metadata get
                                        // NULL and are kept. Index 4, Value_Scrubbed, is filtered
                                        // in place and written back to the same column.
                                        inner_cmd.CommandText = "SELECT Registry_CaseInfo.CYVAVIK_Registry_ID, Registry_CaseInfo.Registry_Case_ID, Registry_CaseInfo.Document_Base_Name, Registry_CaseInfo.Column_Name, Value_Scrubbed FROM Registry_CaseInfo JOIN Registry_Cases ON Registry_Cases.CYVAVIK_Registry_ID = Registry_CaseInfo.CYVAVIK_Registry_ID AND Registry_Cases.Registry_Case_ID = Registry_CaseInfo.Registry_Case_ID JOIN AIMS_IntraopCaseInfo ON AIMS_IntraopCaseInfo.CYVAVIK_Patient_ID = Registry_Cases.CYVAVIK_Patient_ID LEFT JOIN CYVAVIK_Registry_Columns ON CYVAVIK_Registry_Columns.Column_Name = Registry_CaseInfo.Column_Name LEFT JOIN CYVAVIK_Registry_Documents ON CYVAVIK_Registry_Documents.CYVAVIK_Registry_Document_ID = CYVAVIK_Registry_Columns.CYVAVIK_Registry_Document_ID AND CYVAVIK_Registry_Documents.Document_Base_Name = Registry_CaseInfo.Document_Base_Name WHERE CYVAVIK_Case_ID = @case_id AND (Trusted <> 1 OR Trusted IS NULL)";
                                        inner_cmd.CommandType = CommandType.Text;
                                        inner_cmd.Parameters.AddWithValue("case_id", caseId);
                                        using (SqlDataReader inner_reader = inner_cmd.ExecuteReader())
                                        {
                                            registry_CI_DT.Load(inner_reader);
                                        }
                                    }
                                    registry_CI_DT.AcceptChanges();

                                    for (int i = 0; i < registry_CI_DT.Rows.Count; i++)
                                    {
                                        FilterDataTableRow(ref filter, ref registry_CI_DT, i, 4, patientIDs);
                                    }
                                    if (registry_CI_DT.GetChanges() != null)
                                    {
                                        registry_CI.Update(registry_CI_DT.GetChanges());
                                    }
                                    registry_CI_DT.Dispose();

                                    DataTable registry_RD_DT = new DataTable();
                                    registry_RD_DT.TableName = "Registry_CaseInfo";
                                    using (SqlCommand inner_cmd = conn.CreateCommand())
                                    {
                                        // Uses the same patient link and the same Trusted rule as
                                        // the case-info select, applied to the detail table. Index
                                        // 5 is Value_Scrubbed, and Row_Num at index 3 feeds the
                                        // update's key.
                                        inner_cmd.CommandText = "SELECT Registry_CaseInfoDetails.CYVAVIK_Registry_ID, Registry_CaseInfoDetails.Registry_Case_ID, Registry_CaseInfoDetails.Document_Base_Name, Row_Num, Registry_CaseInfoDetails.Column_Name, Value_Scrubbed FROM Registry_CaseInfoDetails JOIN Registry_Cases ON Registry_Cases.CYVAVIK_Registry_ID = Registry_CaseInfoDetails.CYVAVIK_Registry_ID AND Registry_Cases.Registry_Case_ID = Registry_CaseInfoDetails.Registry_Case_ID JOIN AIMS_IntraopCaseInfo ON AIMS_IntraopCaseInfo.CYVAVIK_Patient_ID = Registry_Cases.CYVAVIK_Patient_ID LEFT JOIN CYVAVIK_Registry_Columns ON CYVAVIK_Registry_Columns.Column_Name = Registry_CaseInfoDetails.Column_Name LEFT JOIN CYVAVIK_Registry_Documents ON CYVAVIK_Registry_Documents.CYVAVIK_Registry_Document_ID = CYVAVIK_Registry_Columns.CYVAVIK_Registry_Document_ID AND CYVAVIK_Registry_Documents.Document_Base_Name = Registry_CaseInfoDetails.Document_Base_Name WHERE CYVAVIK_Case_ID = @case_id AND (Trusted <> 1 OR Trusted IS NULL)";
                                        inner_cmd.CommandType = CommandType.Text;
                                        inner_cmd.Parameters.AddWithValue("case_id", caseId);
                                        using (SqlDataReader inner_reader = inner_cmd.ExecuteReader())
                                        {
                                            registry_RD_DT.Load(inner_reader);
                                        }
                                    }
                                    registry_RD_DT.AcceptChanges();

                                    for (int i = 0; i < registry_RD_DT.Rows.Count; i++)
                                    {
                                        FilterDataTableRow(ref filter, ref registry_RD_DT, i, 5, patientIDs);
                                    }
                                    if (registry_RD_DT.GetChanges() != null)
                                    {
                                        registry_RD.Update(registry_RD_DT.GetChanges());
                                    }
                                    registry_RD_DT.Dispose();
                                }

                                // Update the case only after completion, in case of failure
                                using (SqlCommand inner_cmd = conn.CreateCommand())
                                {
                                    // Setting status 1 is the last database step of a case. A case
                                    // that threw earlier keeps status 0, so a resume run with
                                    // caseSelection 1 selects it again.
                                    inner_cmd.CommandText = "UPDATE AIMS_IntraopCaseInfo SET CYVAVIK_Deid_Status_CD = 1 WHERE CYVAVIK_Case_ID = @case_id";
                                    inner_cmd.CommandType = CommandType.Text;
                                    inner_cmd.Parameters.AddWithValue("case_id", caseId);
                                    inner_cmd.ExecuteNonQuery();
                                }

                                // Counted only after the status write succeeds, so the progress
                                // count includes finished cases only.
                                Interlocked.Increment(ref casesCompleted);
                                // Checked after each finished case. Cancelling the token makes
                                // Parallel.ForEach stop starting new cases and throw
                                // OperationCanceledException once the running ones end.
                                if (backgroundWorker.CancellationPending)
                                    cts.Cancel();//stop execution if cancel button pressed

                                // Example: with 3 of 8 cases done the fraction is 0.375, which is
                                // reported as 37 percent together with the pair (3, 8), so the
                                // receiver can show both the counts and the percentage.
                                percentCompleted = ((double)casesCompleted / (double)totalCases);
                                backgroundWorker.ReportProgress((int)(100 * percentCompleted), new KeyValuePair<int, int>(casesCompleted, totalCases));
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures from parallel iterations are serialized on the log object,
                            // so log writes and the casesFailed increment do not interleave.
                            lock (scrubbingLog)
                            {
                                scrubbingLog.LogEvent("The following case failed scrubbing: " + caseId.ToString(), LogEventSeverity.Error, ex);
                                casesFailed++;
                            }
                        }
                    });
                }
                catch (OperationCanceledException ex)//thrown from cts.Cancel();
                {
                    // Reached only when a cancel request stopped the loop. Finished cases keep
                    // status 1 and cases never started keep status 0, so a later resume run
                    // carries on from that point.
                    scrubbingLog.LogEvent("Processing Cancelled", LogEventSeverity.Information, ex);
                }
            }

            // The worker's result is the failure count. A cancelled run still returns the failures
            // counted before it stopped.
            e.Result = casesFailed;
        }
    }
}
