/*
 * Holds one case's answer to a validation question, with the case time, procedure, question,
 * review date, response, comment and user. The summary window opens the case viewer by
 * CyvavikCaseId.
 */
using System;

namespace BrideBex.CaseValidator
{
    /// <summary>
    /// One case's response to a validation question.
    /// </summary>
    public class CaseQuestion
    {
        public Guid CyvavikCaseId { get; set; }
        public DateTime CaseTime { get; set; }
        public string ProcedureName { get; set; }
        public string QuestionText { get; set; }
        public DateTime ReviewDate { get; set; }
        public string Response { get; set; }
        public string Comment { get; set; }
        public string User { get; set; }
    }
}
