using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

namespace ResearchUtility
{
    /// <summary>
    /// This class represents a Manual Review question, which can be either a Single Select, Multi Select, or Enabler question.
    /// Single Select questions apply to the actual column itself (i.e. Before, during, or after Procedure)
    /// Multi Select questions apply to a specific section of the column (i.e. One case can have anesthesia AND surgery on the same day)
    /// Enabler questions apply to an area of the DataBase that is a Multi Select question itself, forcing it to default to Not Applicable.
    ///     Some questions will have both, with the AvailableAnswer for the Multi Select being forced to Not Applicable, and the Single Select
    ///     also having to be forced to Not Applicable
    /// 
    /// In general, a Multi Select is giving multiple True or False options (each is its own Multi Select question) to mark, where a Single Select
    /// is a multiple choice question, where the user will select exactly 1 of the possible answers to give their response.
    /// </summary>
    public class ReviewQuestion : IComparable
    {
        /// <summary>
        /// The DataBase column name
        /// </summary>
        public string Question { get; set; }
        /// <summary>
        /// The human readable column name
        /// </summary>
        public string DisplayQuestion { get; set; }
        /// <summary>
        /// Needed to override this in certain cases. CYVAVIK_Transfusion has this as false
        /// </summary>
        public bool ShowDisplayQuestion { get; set; }
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="researchConnection">The connection to the data source for this table</param>
        /// <param name="tableName">The exact table name of this question</param>
        /// <param name="question">The exact column name for this question</param>
        public ReviewQuestion(BrideBex.ConnectionManagement.CyvavikConnection researchConnection, string tableName, string question)
        {
            // Every question of any kind makes one database round trip here, so loading many
            // questions means many connections.
            this.Question = question;
            this.ShowDisplayQuestion = true;
            using (SqlConnection sqlConnection = new SqlConnection(researchConnection.BuildConnectionString()))
            {
                sqlConnection.Open();
                SqlCommand sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = "ManualReview_GetQuestion";
                // 128 characters is SQL Server's identifier length, and SqlClient truncates longer
                // input values to that size.
                sqlCommand.Parameters.Add("@tablename", SqlDbType.NVarChar, 128);
                sqlCommand.Parameters.Add("@columnname", SqlDbType.NVarChar, 128);
                sqlCommand.Parameters["@tablename"].Value = tableName;
                sqlCommand.Parameters["@columnname"].Value = question;
                SqlDataReader reader = sqlCommand.ExecuteReader();
                // Only the first row is read, and a stored question text takes priority over the
                // derived one.
                if (reader.Read())
                {
                    // A NULL Question value converts to an empty display text.
                    this.DisplayQuestion = reader["Question"].ToString();
                }
                else
                {
                    //The table dictates that it should be displayed, and its from the dares database
                    //So we can use the default databaseQuestion from the map parse. In other words
                    //its the text right of the "->" in the database question
                    int startIndex = this.Question.IndexOf("->");
                    // The display text falls back to the text after "->", e.g. "Tbl->Blood_Type"
                    // gives index 3, then start 5, then "Blood Type". Without "->", or with "->"
                    // at the very end, the whole column name is used.
                    if (startIndex >= 0)
                        startIndex += 2;
                    if (startIndex < 0 || !(startIndex < this.Question.Length))
                        startIndex = 0;
                    this.DisplayQuestion = this.Question.Substring(startIndex);
                    this.DisplayQuestion = this.DisplayQuestion.Replace('_', ' ');
                }
                sqlConnection.Close();
            }
        }
        public int CompareTo(object obj)
        {
            // Null and other types return -1, so this question orders before them.
            ReviewQuestion temp = obj as ReviewQuestion;
            if (temp == null)
                return -1;
            // Questions are ordered by column name using culture-sensitive string comparison.
            return this.Question.CompareTo(temp.Question);
        }
    }
    /// <summary>
    /// Represents a Single Select question, that is, a multiple choice type question, where the user can select exactly 1 
    /// of the possible answers.
    /// </summary>
    public class ReviewQuestionSingleSelect : ReviewQuestion
    {
        /// <summary>
        /// The possible answers this Single Select question can be
        /// </summary>
        public List<MappingCategory> AvailableAnswers { get; set; }
        /// <summary>
        /// The selected answer for this Single Select question. A selected answer of null means that the Case did not have enoguh data to determine the answer
        /// </summary>
        public MappingCategory SelectedAnswer { get; set; }
        /// <summary>
        /// The answer to the free text section, only valid when the SelectedAnswer has free text. Should be ignored otherwise.
        /// </summary>
        public string FreeTextAnswer { get; set; }
        public ReviewQuestionSingleSelect(BrideBex.ConnectionManagement.CyvavikConnection researchConnection,  
            string tableName, string question, List<MappingCategory> availableAnswers, MappingCategory answer = null, string freeTextAnswer = null)
            : base(researchConnection, tableName, question)
        {
            this.AvailableAnswers = availableAnswers;
            // A null answer means unanswered: the completeness check lists it, and the save writes
            // NULL.
            this.SelectedAnswer = answer;
            // Free text is stored even when the answer has none; in that case saving sends "NULL"
            // instead.
            this.FreeTextAnswer = freeTextAnswer;
        }
    }
    /// <summary>
    /// Represents a Multi Select question, that is, a True or False add on type question, where the user can select 0 or more
    /// of the possible answers to this question
    /// </summary>
    public class ReviewQuestionMultiSelect : ReviewQuestion
    {
        /// <summary>
        /// The possible answer that this True/False map is representing
        /// </summary>
        public MappingCategory AvailableAnswer { get; set; }
        /// <summary>
        /// Whether or not the True or False map is True or False
        /// </summary>
        public bool AnswerIsTrue { get; set; }
        /// <summary>
        /// The user inputed text of the free text section, which should only be referenced if AnswerIsTrue is true
        /// </summary>
        public string FreeTextAnswer { get; set; }
        public ReviewQuestionMultiSelect(BrideBex.ConnectionManagement.CyvavikConnection researchConnection,  
            string tableName, string question, MappingCategory availableAnswer, bool answerIsTrue, string freeTextAnswer)
            : base(researchConnection, tableName, question)
        {
            this.AvailableAnswer = availableAnswer;
            // Each instance is one true/false answer. CaseReviewItem groups instances into one
            // question by their column name.
            this.AnswerIsTrue = answerIsTrue;
            this.FreeTextAnswer = freeTextAnswer;
        }
    }
    /// <summary>
    /// An Enabler question is the same as a Single Select question, because it has multiple options to assign to a column,
    /// (but no free text section).
    /// This exists as its own class so that the AvailableAnswers is private, so it can never be set to anything from the GUI.
    /// This is because they do not relate to actual possible answers, and were just to preserve data integrity.
    /// </summary>
    public class ReviewEnabler : ReviewQuestion
    {
        /// <summary>
        /// Not settable from the GUI, because the question itself does not require applicable multiple answers, but this was to preserve
        /// data integrity based on how the database was designed
        /// </summary>
        public List<MappingCategory> AvailableAnswers { get; private set; }
        /// <summary>
        /// The selected answer
        /// </summary>
        public MappingCategory SelectedAnswer { get; set; }
        public ReviewEnabler(BrideBex.ConnectionManagement.CyvavikConnection researchConnection,  
            string tableName, string question, List<MappingCategory> availableAnswers, MappingCategory answer)
            : base(researchConnection, tableName, question)
        {
            this.AvailableAnswers = availableAnswers;
            // Enablers are kept alongside the other questions of a case. An answer with Id 0 makes
            // the whole case complete, and a null answer is reported as unanswered.
            this.SelectedAnswer = answer;
        }
    }
}
