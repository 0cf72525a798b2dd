using System.Collections.Generic;

namespace BrideBex.CaseValidator
{
    /// <summary>
    /// One question's problem and comment counts for a month, with the responses behind them.
    /// </summary>
    public class QuestionSummary
    {
        public string QuestionName { get; set; }
        public int FailureCount { get; set; }
        public int CommentCount { get; set; }
        public List<CaseQuestion> Questions { get; set; }
    }
}
