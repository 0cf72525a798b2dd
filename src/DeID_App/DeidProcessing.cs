using BrideBex.Radar;

namespace DeID_App
{
    /// <summary>
    /// The classifier half of DeidProcessing: each word is ruled by PhiFilter.
    /// </summary>
    public partial class DeidProcessing
    {
        PhiFilter _filter;

        public DeidProcessing(PhiFilter filter)
        {
            _filter = filter;
        }

        public int DetermineRuleForWord(string word)
        {
            return (int)_filter.Filter(word, new System.Collections.Generic.HashSet<string>(_caseIdentifiers)).ruleTriggered[0];
        }

        public bool KeepWord(int rule)
        {
            return PhiFilter.KeepWord((WordRules)rule);
        }
    }
}
