using ImportManagerVariableMapper.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ImportManagerVariableMapper.Logic
{
    /// <summary>
    /// A static class that collects all text search information in one easy-to-access place.
    /// This handles converting SearchStrings into lists of terms to include and exclude,
    /// calculating scores, and autosearch preprocessing.
    /// </summary>
    public static class GenericSearch
    {
        private static HashSet<string> _globalSearchExclusions;

        static GenericSearch()
        {
            // Filler words dropped when scrubbing autosearch text. They are lower case and the set
            // compares case-sensitively, so input must be lowered before lookup.
            _globalSearchExclusions = new HashSet<string>();
            _globalSearchExclusions.Add("for");
            _globalSearchExclusions.Add("the");
            _globalSearchExclusions.Add("not");
            _globalSearchExclusions.Add("nor");
            _globalSearchExclusions.Add("or");
            _globalSearchExclusions.Add("an");
            _globalSearchExclusions.Add("and");
            _globalSearchExclusions.Add("but");
            _globalSearchExclusions.Add("of");
            _globalSearchExclusions.Add("with");
        }

        /// <summary>
        /// Filters and orders rows by the search pattern. A blank pattern or null list returns
        /// inputList itself, not a copy. Scored mode ranks rows by matched terms. Boolean mode
        /// requires every include term and no exclude term.
        /// </summary>
        public static List<ISearchable> Search(List<ISearchable> inputList, string searchPattern, bool scoredSearch = true)
        {
            if (string.IsNullOrWhiteSpace(searchPattern) || inputList == null)
            {
                return inputList;
            }

            // searches aren't case sensitive, make things easier by just lowering the pattern
            searchPattern = searchPattern.ToLower();
            // The pattern is already lower case here, so every parsed term is lower case too,
            // matching the lowered fields they are tested against.
            ParseSearchString(searchPattern, out List<string> includeKeys, out List<string> excludeKeys 
                , out List<string> includeIds, out List<string> excludeIds, out List<string> includeMapped);

            if (scoredSearch) // calculate search scores and sort the results accordingly
            {
                var scoredResults = new List<KeyValuePair<int, ISearchable>>();

                foreach (var row in inputList)
                {
                    int keyScore = 0, idScore = 0, mappedScore = 0;

                    // Each category is scored on its own, so an exclude term only zeroes its own
                    // category. A row can still be returned through a match in another category.
                    if (includeKeys.Count + excludeKeys.Count > 0)
                        keyScore = ScoreSearchTerm(row.GetSearchField().ToLower(), includeKeys, excludeKeys);

                    if (includeIds.Count + excludeIds.Count > 0)
                        idScore = ScoreSearchTerm(row.GetSearchId().ToLower(), includeIds, excludeIds);

                    // Each mapped term is tried against both the mapped name and the mapped id, so
                    // one term found in both adds 2.
                    if (includeMapped.Count > 0)
                        mappedScore = ScoreSearchTerm(row.GetSearchField("MappedAs").ToLower(), includeMapped, new List<string>()) +
                            ScoreSearchTerm(row.GetSearchId("MappedAs").ToLower(), includeMapped, new List<string>());


                    int score = keyScore + idScore + mappedScore;
                    // Rows scoring zero are dropped, so a pattern made only of exclude terms
                    // returns an empty list.
                    if (score > 0)
                    {
                        scoredResults.Add(new KeyValuePair<int, ISearchable>(score, row));
                    }
                }

                // OrderByDescending is stable, so rows with equal scores keep their input order.
                return scoredResults.OrderByDescending(row => row.Key).Select(row => row.Value).ToList();
            }
            else // simple boolean search
            {
                var results = new List<ISearchable>();

                foreach (var row in inputList)
                {
                    bool keyMatch = ContainsAllSubstrings(row.GetSearchField().ToLower(), includeKeys, excludeKeys);
                    if (keyMatch)
                    {
                        // && binds tighter than ||, so with no id terms every key match passes.
                        // Mapped terms play no part in this mode.
                        bool idMatch = includeIds.Count == 0 && excludeIds.Count == 0 || ContainsAllSubstrings(row.GetSearchId().ToLower(), includeIds, excludeIds);
                        if (idMatch)
                        {
                            results.Add(row);
                        }
                    }
                }

                return results;
            }
        }
        
        /// <summary>
        /// Parses the input string into runs of letters/digits and runs of other characters, dropping whitespace-only runs.
        /// Sample output: "Lab's CallMyField23,do222re" => "Lab" "'" "s" "CallMyField23" "," "do222re"
        /// </summary>
        public static List<string> ParseStringIntoPieces(string input)
        {
            var words = new List<string>();
            if (string.IsNullOrEmpty(input)) return words;

            StringBuilder sb = new StringBuilder();
            bool status = char.IsLetterOrDigit(input[0]); // space, standard characters, letters.digits, punctuation
            for (int i = 0; i < input.Length; i++)
            {
                if (char.IsLetterOrDigit(input[i]) != status)
                {
                    status = !status;
                    if (sb.Length > 0)
                    {
                        // Runs made only of whitespace are discarded. A run such as ", " that
                        // mixes punctuation and space is kept whole.
                        if (!string.IsNullOrWhiteSpace(sb.ToString()))
                        {
                            words.Add(sb.ToString());
                        }
                        sb.Clear();
                    }
                }

                sb.Append(input[i]);
            }

            if (sb.Length > 0)
            {
                words.Add(sb.ToString());
            }

            return words;
        }

        /// <summary>
        ///  generates all subsets of the (up to) five longest usable words of the input list, preserving their ordering
        /// </summary>
        private static List<List<string>> GenerateWordSubsets(List<string> wordsToMatch)
        {
            List<string> wordsToUseInPermutations = GetFiveLargestStrings(wordsToMatch);

            if (wordsToUseInPermutations.Count == 0) return null;

            string initialWord = wordsToUseInPermutations[0];
            wordsToUseInPermutations.RemoveAt(0);
            return GeneratePermutationsHelper(initialWord, wordsToUseInPermutations);
        }

        private static string ConstructSingleString(List<string> input)
        {
            string returnValue = "";
            foreach (string s in input)
            {
                returnValue += s + " ";
            }

            return returnValue.Substring(0, returnValue.Length - 1);
        }

        private static bool SearchHasAnyResults(List<ISearchable> inputList, List<string> wordsToMatch, List<string> wordsToNotMatch)
        {
            foreach (var row in inputList)
            {
                bool match = ContainsAllSubstrings(row.GetSearchField().ToLower(), wordsToMatch, wordsToNotMatch);
                if (match) return true;
            }

            return false;
        }

        private static List<List<string>> GeneratePermutationsHelper(string firstWord, List<string> remainingStrings)
        {
            List<List<string>> subsets = new List<List<string>>();
            if (remainingStrings.Count == 0)
            {
                List<string> firstOnly = new List<string>();
                firstOnly.Add(firstWord);
                subsets.Add(firstOnly);
                subsets.Add(new List<string>());
                return subsets; // empty list + firstWord itself
            }

            string first = remainingStrings[0];
            List<string> rest = new List<string>(remainingStrings);
            rest.RemoveAt(0);

            subsets = GeneratePermutationsHelper(first, rest);
            for (int i = subsets.Count - 1; i >= 0; i--)
            {
                List<string> newSubset = new List<string>();
                newSubset.Add(firstWord);
                newSubset = new List<string>(newSubset.Union(subsets[i]));
                subsets.Add(newSubset);
            }

            return subsets;
        }

        private static List<string> GetFiveLargestStrings(List<string> words)
        {
            var sortedWords = new List<string>(words);
            sortedWords.Sort((a, b) => -(a.Length - b.Length));
            List<string> returnValue = new List<string>();
            
            for (int i = 0; i < Math.Min(5, sortedWords.Count); i++)
            {
                if (sortedWords[i].Length > 1 && !_globalSearchExclusions.Contains(sortedWords[i])) returnValue.Add(sortedWords[i]);
            }

            return returnValue;
        }

        
        /// <summary>
        /// Lowercases the input, splits it into words of letters and digits, drops common filler words
        /// and joins the remaining words with single spaces. Returns null for empty input.
        /// </summary>
        /// <param name="input"></param>
        public static string ScrubAutoSearchString(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return null;
            }

            input = input.ToLower();
            StringBuilder sb = new StringBuilder();

            List<string> returnValue = new List<string>();

            int maxLength = 0;
            for (int i = 0; i < input.Length; i++)
            {
                // A run of letters and digits ends at any other character, so "Blood-Pressure"
                // gives "blood" and "pressure".
                if (char.IsLetterOrDigit(input[i])) // space, standard characters, letters.digits, punctuation
                {
                    if (sb.Length == 0 || char.IsLetterOrDigit(input[i]) && char.IsLetterOrDigit(input[i - 1]))
                    {
                        sb.Append(input[i]);
                    }
                    else
                    {
                        returnValue.Add(sb.ToString());
                        maxLength = Math.Max(maxLength, sb.Length);
                        sb.Clear();
                    }
                }
                else
                {
                    if (sb.Length > 0)
                    {
                        returnValue.Add(sb.ToString());
                        maxLength = Math.Max(maxLength, sb.Length);
                        sb.Clear();
                    }
                }
            }

            if (sb.Length > 0)
            {
                returnValue.Add(sb.ToString());
                maxLength = Math.Max(maxLength, sb.Length);
            }

            sb.Clear();
            // Example: "The Blood-Pressure for Adults" becomes "blood pressure adults".
            foreach (string s in returnValue)
            {
                if (_globalSearchExclusions == null || !_globalSearchExclusions.Contains(s))
                {
                    sb.Append(s);
                    sb.Append(" ");
                }
            }

            if (sb.Length > 1) sb.Remove(sb.Length - 1, 1); // remove trailing space
            return sb.ToString();
        }

        /// <summary>
        /// Used to reduce the input searchString to a set of keys and values. Strips whitespace tokens, and
        /// looks for keywords added by users ("-" to exclude a string, "id:" to limit to searches against
        /// the variable's id, "mapped:" to limit to searches against the variables's map status / mapped field.)
        /// </summary>
        /// <param name="searchString"></param>
        /// <param name="includeKeys"></param>
        /// <param name="excludeKeys"></param>
        /// <param name="includeIds"></param>
        /// <param name="excludeIds"></param>
        /// <param name="includeMapped"></param>
        private static void ParseSearchString(string searchString, out List<string> includeKeys, out List<string> excludeKeys,
            out List<string> includeIds, out List<string> excludeIds, out List<string> includeMapped)
        {
            // Example: -id:42 "blood pressure" mapped:yes gives excludeIds [42], includeKeys
            // [blood pressure] and includeMapped [yes].
            includeKeys = new List<string>();
            excludeKeys = new List<string>();
            includeIds = new List<string>();
            excludeIds = new List<string>();
            includeMapped = new List<string>();

            StringBuilder sb = new StringBuilder();
            bool exclude = false;
            bool phrase = false;
            bool id = false;
            bool mapped = false; // this is to search against MappedAs and MapStatus and IsMapRequired

            for (int i = 0; i < searchString.Length; i++)
            {
                // A dash counts as exclusion only before any character of the term, so a hyphen
                // inside a word stays part of it.
                if (searchString[i] == '-' && sb.Length == 0)
                {
                    exclude = true;
                }
                else if (searchString.Length >= (i + 3) && searchString.Substring(i, 3).ToLower() == "id:")
                {
                    id = true;
                    i += 2; // skip ahead to the last character of the "id:" prefix, so the loop continues after it.
                }
                else if (searchString.Length >= (i + 7) && searchString.Substring(i, 7).ToLower() == "mapped:")
                {
                    mapped = true;
                    i += 6; // skip ahead to the last character of the "mapped:" prefix, so the loop continues after it.
                }
                else if (searchString[i] == '"')
                {
                    // Quote marks are never added to the term. While a phrase is open, whitespace
                    // is kept instead of ending the term.
                    phrase = !phrase;
                }
                else if (char.IsWhiteSpace(searchString[i]) && !phrase)
                {
                    // next word
                    if (sb.Length > 0)
                    {
                        if (exclude)
                        {
                            if (id)
                            {
                                excludeIds.Add(sb.ToString());
                            }
                            else
                            {
                                excludeKeys.Add(sb.ToString());
                            }
                        }
                        else
                        {
                            if (id)
                            {
                                includeIds.Add(sb.ToString());
                            }
                            else if (mapped)
                            {
                                includeMapped.Add(sb.ToString());
                            }
                            else
                            {
                                includeKeys.Add(sb.ToString());
                            }
                        }
                    }
                    // Whitespace outside a phrase ends the term and resets every flag, so a prefix
                    // or dash applies to one term only.
                    sb.Clear();
                    exclude = false;
                    phrase = false;
                    id = false;
                    mapped = false;
                }
                else
                {
                    sb.Append(char.ToLower(searchString[i]));
                }
            }

            if (sb.Length > 0) // left over value from the last word
            {
                if (exclude)
                {
                    if (id)
                    {
                        excludeIds.Add(sb.ToString());
                    }
                    else
                    {
                        excludeKeys.Add(sb.ToString());
                    }
                }
                else
                {
                    if (id)
                    {
                        includeIds.Add(sb.ToString());
                    }
                    else if (mapped)
                    {
                        includeMapped.Add(sb.ToString());
                    }
                    else
                    {
                        includeKeys.Add(sb.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if the given string contains only characters 0-9.
        /// This does not accept decimals, or negative signs, because if we're autosearching for a number,
        /// there is no need to match against those characters.)
        /// </summary>
        private static bool IsNumber(string input)
        {
            for (int i = 0; i < input.Length; i++)
            {
                if (!char.IsDigit(input[i])) return false;
            }

            return true;
        }

        /// <summary>
        /// Exclusions are checked first, so a text holding both an include and an exclude term
        /// fails. Matching is ordinal and case-sensitive, so callers lower both sides.
        /// </summary>
        private static bool ContainsAllSubstrings(string textToSearch, List<string> includeKeys, List<string> excludeKeys)
        {
            // check if the textToSearch contains any of the value in excludeKeys, and return false if it does
            // check if the textToSearch contains all of the values in includeKeys, and return false if it doesn't
            // return true if no exclusions or inclusions

            if (excludeKeys != null)
            {
                foreach (string keyToExclude in excludeKeys)
                {
                    if (textToSearch.Contains(keyToExclude))
                    {
                        return false;
                    }
                }

            }

            if (includeKeys != null)
            {
                foreach (string keyToInclude in includeKeys)
                {
                    if (!textToSearch.Contains(keyToInclude))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Example: the text "systolic blood pressure" with include [blood, heart] scores 1. Adding
        /// exclude [systolic] makes it 0.
        /// </summary>
        private static int ScoreSearchTerm(string textToSearch, List<string> includeKeys, List<string> excludeKeys)
        {
            // check that no excluded keys are present, then count how many include keys are present and return that number
            int score = 0;

            if (excludeKeys != null)
            {
                foreach (string keyToExclude in excludeKeys)
                {
                    if (textToSearch.Contains(keyToExclude))
                    {
                        return 0;
                    }
                }

            }

            if (includeKeys != null)
            {
                foreach (string keyToInclude in includeKeys)
                {
                    if (textToSearch.Contains(keyToInclude))
                    {
                        score++;
                    }
                }
            }

            return score;
        }

        private static bool ContainsAnySubstring(string textToSearch, List<string> includeKeys, List<string> excludeKeys)
        {
            foreach (string keyToExclude in excludeKeys)
            {
                if (textToSearch.Contains(keyToExclude))
                {
                    return false;
                }
            }

            foreach (string keyToInclude in includeKeys)
            {
                if (textToSearch.Contains(keyToInclude))
                {
                    return true;
                }
            }

            return false;
        }

    }
}
