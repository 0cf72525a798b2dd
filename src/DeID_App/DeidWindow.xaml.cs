/*
 * Turns a list of words into one string in which some words are replaced by "[PHI]".
 * DetermineExclusions pairs each word with a rule number from DetermineRuleForWord.
 * BuildScrubbedString then joins the pairs with single spaces, and KeepWord decides from each rule
 * number whether the word is kept or masked.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DeID_App
{
    public class WordRulePair
    {
        public string Word { get; set; }
        public int RuleTriggered { get; set; }
        public int Score { get; set; }

    }

    public partial class DeidProcessing
    {
        /// <summary>
        /// Identifiers collected for the current case. AddIdentifier appends to this list without
        /// checking for duplicates or null.
        /// </summary>
        List<string> _caseIdentifiers = new List<string>();

        public void AddIdentifier(string value)
        {
            _caseIdentifiers.Add(value);

        }

        /// <summary>
        /// Returns one pair per input word, in input order, so the result can be passed straight to
        /// BuildScrubbedString. Score is never set here and stays 0.
        /// </summary>
        public List<WordRulePair> DetermineExclusions(List<string> wordList)
        {
            List<WordRulePair> output = new List<WordRulePair>();
            foreach(string target in wordList)
            {
                WordRulePair pair = new WordRulePair();
                pair.Word = target;
                pair.RuleTriggered = DetermineRuleForWord(target);
                output.Add(pair);
            }

            return output;
        }

        /// <summary>
        /// Builds the result by appending one token per pair: either the original word or "[PHI]",
        /// depending on KeepWord for that pair's rule.
        /// </summary>
        public string BuildScrubbedString(List<WordRulePair> wordRulingList)
        {
            string ret = "";

            foreach(WordRulePair target in wordRulingList)
            {
                // A space is added only once something has been appended, so the text has no
                // leading space. For "John","went" with the first word masked, the result is
                // "[PHI] went".
                if (ret != "")
                {
                    ret += " ";
                }
                if (KeepWord(target.RuleTriggered))
                {
                    ret += target.Word;
                }
                else
                {
                    ret += "[PHI]";
                }
            }

            return ret;
        }

    }
}
