using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BrideBex.ConnectionManagement;
using DeID_App;

namespace BrideBex.Radar
{
    /// <summary>
    /// The outcome of one Filter call. ruleTriggered holds one rule per token of cleanString,
    /// split the way the sample test splits it.
    /// </summary>
    public class PhiResult
    {
        public bool hasPhi;
        public string cleanString;
        public List<WordRules> ruleTriggered;
    }

    /// <summary>
    /// Scrubs PHI from text. Every word is ruled by the patient's identifiers and the CYVAVIK and
    /// AIMS PHI dictionaries; a word that no rule keeps is PHI. Each run of PHI words becomes one
    /// [UNOS], while delimiters and kept words stay in place. The dictionaries are loaded once by
    /// the constructor and only read afterwards, so one filter serves parallel cases.
    /// </summary>
    public class PhiFilter
    {
        const string Placeholder = "[UNOS]";

        // The sample test's delimiters. Split keeps each delimiter as a token, so words (possibly
        // empty) sit at even indices and delimiters at odd ones.
        static readonly Regex s_splitter = new Regex(@"(\s+)|(')|(,)|(\.)|(\/)|(\()|(\))|(:)|(-)|(\{)|(})|(\?)|(\<)|(\>)|(;)|(\|)|(\+)|(~)|(`)", RegexOptions.Compiled);

        // When a word has several dictionary types, the later type here wins: staff lists beat
        // common and medical words, which beat known names.
        static readonly WordRules[] s_strength = { WordRules.KnownName, WordRules.CommonWord, WordRules.MedicalNoteCommonWOrd, WordRules.SnomedDictionary,
            WordRules.StaffFirstName, WordRules.StaffLastName, WordRules.StaffIdentifier };

        Dictionary<string, WordRules> m_words;
        // Person names (19005-19015), for first/last name pairs.
        HashSet<string> m_names;
        // Dictionary entries of several tokens, by their first token.
        Dictionary<string, List<KeyValuePair<string[], WordRules>>> m_phrases;

        public PhiFilter(CyvavikConnection connection)
        {
            m_words = new Dictionary<string, WordRules>(StringComparer.OrdinalIgnoreCase);
            m_names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            m_phrases = new Dictionary<string, List<KeyValuePair<string[], WordRules>>>(StringComparer.OrdinalIgnoreCase);

            using (SqlConnection conn = new SqlConnection(connection.BuildConnectionString()))
            {
                conn.Open();
                LoadWords(conn, "select ltrim(rtrim(CYVAVIK_DictionaryWord)), CYVAVIK_DictionaryType_Concept_ID from CYVAVIK_PhiDictionary");
                LoadWords(conn, "select ltrim(rtrim(AIMS_DictionaryWord)), CYVAVIK_DictionaryType_Concept_ID from AIMS_PhiDictionary");
            }
        }

        void LoadWords(SqlConnection conn, string query)
        {
            using (SqlCommand command = conn.CreateCommand())
            {
                command.CommandText = query;
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (!reader.IsDBNull(0) && !reader.IsDBNull(1))
                            AddWord(reader.GetString(0), Convert.ToInt32(reader.GetValue(1)));
                    }
                }
            }
        }

        void AddWord(string word, int concept)
        {
            WordRules rule;
            if (concept >= 19005 && concept <= 19015)
            {
                rule = WordRules.KnownName;
                m_names.Add(word);
            }
            else if (concept == 19000 || concept == 19001 || concept == 19016)
                rule = WordRules.CommonWord;
            else if (concept == 19002 || concept == 19003)
                rule = WordRules.MedicalNoteCommonWOrd;
            else if (concept == 19004)
                rule = WordRules.SnomedDictionary;
            else if (concept == 19017)
                rule = WordRules.StaffFirstName;
            else if (concept == 19018)
                rule = WordRules.StaffLastName;
            else if (concept == 19019 || concept == 19020)
                rule = WordRules.StaffIdentifier;
            else
                return;

            string[] tokens = s_splitter.Split(word);
            if (tokens.Length > 1)
            {
                AddPhrase(m_phrases, tokens, KeepWord(rule) ? WordRules.MedicalPhrase : rule);
                return;
            }

            WordRules current;
            if (word.Length > 0 && (!m_words.TryGetValue(word, out current) || Array.IndexOf(s_strength, rule) > Array.IndexOf(s_strength, current)))
                m_words[word] = rule;
        }

        static void AddPhrase(Dictionary<string, List<KeyValuePair<string[], WordRules>>> phrases, string[] tokens, WordRules rule)
        {
            List<KeyValuePair<string[], WordRules>> list;
            if (!phrases.TryGetValue(tokens[0], out list))
                phrases[tokens[0]] = list = new List<KeyValuePair<string[], WordRules>>();
            list.Add(new KeyValuePair<string[], WordRules>(tokens, rule));
        }

        public static bool KeepWord(WordRules rule)
        {
            switch (rule)
            {
                case WordRules.Whitespace:
                case WordRules.SnomedDictionary:
                case WordRules.MedicalNoteCommonWOrd:
                case WordRules.MedicalPhrase:
                case WordRules.CommonWord:
                case WordRules.UnosCode:
                case WordRules.ShortWord:
                case WordRules.CommonReallyShortWord:
                    return true;
                default:
                    return false;
            }
        }

        public PhiResult Filter(string text, HashSet<string> patientIDs)
        {
            string[] tokens = s_splitter.Split(text);
            WordRules?[] rules = new WordRules?[tokens.Length];

            // Identifiers are matched as whole token runs, so dates, phones and cities of several
            // tokens match too. Identifiers with no word in them ("" or "-") are left out.
            Dictionary<string, List<KeyValuePair<string[], WordRules>>> ids = new Dictionary<string, List<KeyValuePair<string[], WordRules>>>(StringComparer.OrdinalIgnoreCase);
            foreach (string id in patientIDs)
            {
                string[] idTokens = s_splitter.Split(id);
                if (idTokens.Where((t, k) => k % 2 == 0 && t.Length > 0).Any())
                    AddPhrase(ids, idTokens, WordRules.PatientIdentifier);
            }
            MarkPhrases(tokens, rules, ids);
            MarkPhrases(tokens, rules, m_phrases);
            MarkNamePairs(tokens, rules);

            bool[] scrub = new bool[tokens.Length];
            for (int i = 0; i < tokens.Length; i++)
            {
                if (rules[i] == null)
                    rules[i] = (i % 2 == 1 || tokens[i].Length == 0) ? WordRules.Whitespace : DetermineRule(tokens[i]);
                scrub[i] = !KeepWord(rules[i].Value);
            }
            // A single delimiter between two PHI words goes with them, so a scrubbed identifier or
            // name loses its inner delimiters, "John Smith visited" gives "[UNOS] visited", and a
            // kept word always follows a [UNOS] two tokens on.
            for (int i = 1; i + 1 < tokens.Length; i += 2)
            {
                if (scrub[i - 1] && scrub[i + 1])
                    scrub[i] = true;
            }

            PhiResult result = new PhiResult();
            result.ruleTriggered = new List<WordRules>();
            StringBuilder clean = new StringBuilder();
            for (int i = 0; i < tokens.Length; i++)
            {
                result.ruleTriggered.Add(rules[i].Value);
                if (scrub[i])
                {
                    clean.Append(Placeholder);
                    result.hasPhi = true;
                    while (i + 1 < tokens.Length && scrub[i + 1])
                        i++;
                }
                else
                    clean.Append(tokens[i]);
            }
            result.cleanString = clean.ToString();
            return result;
        }

        /// <summary>
        /// Gives the words of the longest phrase that starts at each word, and meets no word already
        /// ruled, its rule; the delimiters between them stay Whitespace. Case is ignored, and any
        /// whitespace matches any whitespace.
        /// </summary>
        static void MarkPhrases(string[] tokens, WordRules?[] rules, Dictionary<string, List<KeyValuePair<string[], WordRules>>> phrases)
        {
            for (int p = 0; p < tokens.Length; p += 2)
            {
                List<KeyValuePair<string[], WordRules>> candidates;
                if (rules[p] != null || !phrases.TryGetValue(tokens[p], out candidates))
                    continue;

                KeyValuePair<string[], WordRules> best = default(KeyValuePair<string[], WordRules>);
                foreach (KeyValuePair<string[], WordRules> phrase in candidates)
                {
                    if ((best.Key == null || phrase.Key.Length > best.Key.Length) && Matches(tokens, rules, p, phrase.Key))
                        best = phrase;
                }
                if (best.Key == null)
                    continue;

                for (int k = 0; k < best.Key.Length; k += 2)
                    rules[p + k] = best.Value;
                p += best.Key.Length - 1;
            }
        }

        static bool Matches(string[] tokens, WordRules?[] rules, int p, string[] phrase)
        {
            if (p + phrase.Length > tokens.Length)
                return false;
            for (int k = 0; k < phrase.Length; k++)
            {
                if (rules[p + k] != null)
                    return false;
                if (!string.Equals(tokens[p + k], phrase[k], StringComparison.OrdinalIgnoreCase)
                    && !(k % 2 == 1 && char.IsWhiteSpace(tokens[p + k][0]) && char.IsWhiteSpace(phrase[k][0])))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Two known names side by side, "JOHN SMITH" or "SMITH, JOHN", are one name unless both
        /// are also kept words.
        /// </summary>
        void MarkNamePairs(string[] tokens, WordRules?[] rules)
        {
            for (int i = 0; i + 2 < tokens.Length; i += 2)
            {
                int last;
                WordRules pair;
                if (tokens[i + 1] == "," && i + 4 < tokens.Length && tokens[i + 2].Length == 0 && char.IsWhiteSpace(tokens[i + 3][0]))
                {
                    last = i + 4;
                    pair = WordRules.LastNameFirstName;
                }
                else if (char.IsWhiteSpace(tokens[i + 1][0]))
                {
                    last = i + 2;
                    pair = WordRules.FirstNameLastName;
                }
                else
                    continue;

                bool free = true;
                for (int k = i; k <= last; k++)
                    free &= rules[k] == null;
                if (!free || !m_names.Contains(tokens[i]) || !m_names.Contains(tokens[last]) || (IsKept(tokens[i]) && IsKept(tokens[last])))
                    continue;

                for (int k = i; k <= last; k += 2)
                    rules[k] = pair;
                i = last - 2;
            }
        }

        bool IsKept(string word)
        {
            WordRules rule;
            return m_words.TryGetValue(word, out rule) && KeepWord(rule);
        }

        /// <summary>
        /// Rules one non-empty word that no identifier or phrase took. Numbers of up to four
        /// digits (lab values, times) and words of one or two characters are kept.
        /// </summary>
        WordRules DetermineRule(string word)
        {
            WordRules rule;
            if (word == Placeholder)
                return WordRules.UnosCode;
            if (m_words.TryGetValue(word, out rule))
                return rule;
            if (word.All(char.IsDigit))
                return word.Length <= 4 ? WordRules.ShortWord : WordRules.Unknown;
            if (word.Length <= 2)
                return WordRules.CommonReallyShortWord;
            return WordRules.Unknown;
        }
    }
}
