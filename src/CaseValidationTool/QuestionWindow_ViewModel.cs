/*
 * Holds one case's validation questionnaire. The constructor stores the case id, selection time,
 * MRN and operation date, writes an audit entry for the access, then loads the case's question
 * modules. The window uses AllQuestionsAnswered and AnyQuestionsAnswered to decide on prompts,
 * DiscardAnswers to clear answers, and Commit to save. Commit makes one stored procedure call per
 * question and then sets IsCommitted. AuditAccess and Commit each open their own SqlConnection
 * from the shared connection's connection string.
 */
using BrideBex.ConnectionManagement;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;

namespace CaseValidationTool
{
    public class QuestionWindow_ViewModel
    {
        public Guid CyvavikCaseId { get; set; }
        public bool IsCommitted { get; set; }
        public string Mrn { get; set; }
        DateTime m_startTime;
        /// <summary>
        /// StartTime has no setter and is filled from the dateOfOperation constructor argument.
        /// </summary>
        public DateTime StartTime { get { return m_startTime; } }
        public ObservableCollection<QuestionModule> QuestionModules { get; set; }
        CyvavikConnection m_connection;

        // The time the case was picked, to pass into the CaseSelectionWindow upon completion
        public DateTime CaseSelectionTime { get; set; }

        public QuestionWindow_ViewModel(CyvavikConnection connection, Guid cyvavikCaseId, DateTime caseSelectionTime, string patientMRN, DateTime dateOfOperation)
        {
            m_connection = connection;
            CyvavikCaseId = cyvavikCaseId;
            CaseSelectionTime = caseSelectionTime;
            Mrn = patientMRN;
            m_startTime = dateOfOperation;

            IsCommitted = false;

            // Auditing runs before the questions load; a SqlException from it is reported to the
            // user without stopping construction, while other exception types propagate out of the
            // constructor.
            AuditAccess(cyvavikCaseId);
            LoadAllQuestions();
        }

        private void AuditAccess(Guid cyvavikCaseId)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(m_connection.BuildConnectionString()))
                {
                    connection.Open();
                    using (SqlCommand cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = "CaseViewer_AddAuditEntry";
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@CYVAVIK_Case_ID", cyvavikCaseId);
                        cmd.Parameters.AddWithValue("@app", "CaseValidator");
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                // Logged to the "Auditing" log file, after which the user is offered the Yes/No
                // prompt to send a report.
                BrideBex.ErrorReportRequest.AlertUser("There was an issue auditing this access.", BrideBex.LogEventSeverity.Error, ex, "Auditing");
            }
        }

        private void LoadAllQuestions()
        {
            ValidationDbAccessor accessor = new ValidationDbAccessor(m_connection);
            List<QuestionModule> questions = accessor.LoadQuestionModules(CyvavikCaseId);

            // The collection is replaced rather than filled, and the class raises no change
            // notifications, so this must finish before a view binds to it; doing it in the
            // constructor ensures that.
            QuestionModules = new ObservableCollection<QuestionModule>(questions);
        }

        // Used for client-side validation of completion.
        public bool AllQuestionsAnswered()
        {
            foreach(QuestionModule module in QuestionModules)
            {
                foreach(Question q in module.Questions)
                {
                    // Questions whose Answerable is false are skipped, so a module holding only
                    // unanswerable questions counts as complete, and an empty QuestionModules
                    // returns true.
                    if (!q.Answered && q.Answerable)
                        return false;
                }
            }

            return true;
        }

        // Whether any questions have been answered.
        public bool AnyQuestionsAnswered()
        {
            foreach (QuestionModule module in QuestionModules)
            {
                foreach (Question q in module.Questions)
                {
                    // Unlike AllQuestionsAnswered this ignores Answerable and returns on the first
                    // answered question; an empty collection returns false.
                    if (q.Answered)
                        return true;
                }
            }

            return false;
        }

        public void DiscardAnswers()
        {
            foreach (QuestionModule module in QuestionModules)
            {
                foreach (Question q in module.Questions)
                {
                    // DiscardAnswer is called only on questions currently marked answered.
                    if(q.Answered)
                        q.DiscardAnswer();
                }
            }
        }

        // Method go tell database to enter this as a 
        // legitamate response to this case
        public void Commit()
        {
            using (SqlConnection connection = new SqlConnection(m_connection.BuildConnectionString()))
            {
                connection.Open();

                // One command object serves every question: its parameters are cleared and
                // re-added each pass, so no value from the previous question carries over.
                SqlCommand cmd = connection.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Eval.CommitValidationResponse";

                // A single timestamp is taken before the loop, so every row from one commit shares
                // the same submitted time.
                DateTime timeCommitted = DateTime.Now;

                foreach (QuestionModule module in QuestionModules)
                {
                    foreach(Question question in module.Questions)
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@CYVAVIK_Case_ID", CyvavikCaseId);
                        cmd.Parameters.AddWithValue("@Question_Name", question.QuestionName);
                        cmd.Parameters.AddWithValue("@Question_Text", question.QuestionText);
                        // A null comment is sent as DBNull.Value because AddWithValue with a plain
                        // null leaves the parameter unsupplied.
                        cmd.Parameters.AddWithValue("@Comments", (object)question.Comments ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@Question_Failed", question.QuestionFailed);
                        cmd.Parameters.AddWithValue("@Time_Submitted", timeCommitted);

                        // Unanswered questions are still written, only without an @Answer
                        // parameter.
                        if(question.Answered)
                            cmd.Parameters.AddWithValue("@Answer", question.Answer);

                        // Calls run one at a time with no transaction, so an exception partway
                        // leaves earlier questions written and IsCommitted still false.
                        cmd.ExecuteNonQuery();
                    }
                }
            }

            // Set only after every question's call has succeeded; QuestionWindow's closing handler
            // reads it to decide whether to close without prompting.
            IsCommitted = true;
        }
    }
}
