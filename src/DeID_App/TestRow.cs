namespace DeID_App
{
    /// <summary>
    /// One row of the sample test: an original token, the rule applied and what it became.
    /// </summary>
    public class TestRow
    {
        public string OriginalWord { get; private set; }
        public WordRules RuleTriggered { get; private set; }
        public string ResultWord { get; private set; }

        public TestRow(string originalWord, WordRules ruleTriggered, string resultWord)
        {
            OriginalWord = originalWord;
            RuleTriggered = ruleTriggered;
            ResultWord = resultWord;
        }
    }
}
