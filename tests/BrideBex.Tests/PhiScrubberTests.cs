/*
 * Checks the PHI scrubber's Filter and the row filter that writes its output back into a
 * DataTable, with no database. NewFilter builds a PhiFilter without running its constructor and
 * fills its word collections through AddWord; the shared Dictionaries instance serves most calls.
 * The tests read back the scrubbed text, the hasPhi flag and the per-piece rule list, which
 * AssertRulesAligned and RuleOf line up with cleanString by cutting it with Splitter.
 */
using BrideBex.Radar;
using DeID_App;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Xunit;

namespace BrideBex.Tests
{
    public class PhiScrubberTests
    {
        /// <summary>
        /// Each separator has its own capture group, so Split keeps it. The pieces alternate word,
        /// separator, word, with an empty word between two adjacent separators: "[UNOS], call"
        /// gives "[UNOS]", ",", "", " ", "call". Brackets are not separators, so the placeholder
        /// stays one piece.
        /// </summary>
        static readonly Regex Splitter = new Regex(@"(\s+)|(')|(,)|(\.)|(\/)|(\()|(\))|(:)|(-)|(\{)|(})|(\?)|(\<)|(\>)|(;)|(\|)|(\+)|(~)|(`)");
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        // The constructor loads the dictionaries from the database; here they are filled through
        // the same AddWord the loader calls.
        static PhiFilter NewFilter(params (string word, int concept)[] words)
        {
            // GetUninitializedObject leaves every field at its default, so the three collections
            // are created here before AddWord runs, with OrdinalIgnoreCase comparers so their
            // lookups ignore case.
            PhiFilter filter = (PhiFilter)FormatterServices.GetUninitializedObject(typeof(PhiFilter));
            typeof(PhiFilter).GetField("m_words", Private).SetValue(filter, new Dictionary<string, WordRules>(StringComparer.OrdinalIgnoreCase));
            typeof(PhiFilter).GetField("m_names", Private).SetValue(filter, new HashSet<string>(StringComparer.OrdinalIgnoreCase));
            typeof(PhiFilter).GetField("m_phrases", Private).SetValue(filter, new Dictionary<string, List<KeyValuePair<string[], WordRules>>>(StringComparer.OrdinalIgnoreCase));
            MethodInfo addWord = typeof(PhiFilter).GetMethod("AddWord", Private);
            foreach (var w in words)
                addWord.Invoke(filter, new object[] { w.word, w.concept });
            return filter;
        }

        /// <summary>
        /// Rose and Will are each added twice under two concepts; Parkinson is both a single word
        /// and the start of a two-word phrase.
        /// </summary>
        static readonly PhiFilter Dictionaries = NewFilter(
            ("seen", 19000), ("in", 19001), ("on", 19001), ("call", 19000), ("mrn", 19002), ("not", 19001), ("the", 19001),
            ("patient", 19002), ("tolerated", 19004), ("well", 19000), ("per", 19000), ("visited", 19002),
            ("Parkinson disease", 19004), ("Parkinson", 19007),
            ("Rose", 19000), ("Rose", 19017), ("Will", 19000), ("Will", 19005), ("Smith", 19006), ("John", 19005));

        /// <summary>
        /// Checks that ruleTriggered lines up index by index with the Splitter pieces: one rule per
        /// piece, and Whitespace for each separator at an odd index and for each empty piece.
        /// </summary>
        static void AssertRulesAligned(PhiResult result)
        {
            string[] tokens = Splitter.Split(result.cleanString);
            Assert.Equal(tokens.Length, result.ruleTriggered.Count);
            for (int i = 0; i < tokens.Length; i++)
            {
                if (i % 2 == 1 || tokens[i] == "")
                    Assert.Equal(WordRules.Whitespace, result.ruleTriggered[i]);
            }
        }

        /// <summary>
        /// Takes the first piece equal to token; a missing token gives index -1, and the list
        /// indexer then throws ArgumentOutOfRangeException.
        /// </summary>
        static WordRules RuleOf(PhiResult result, string token)
        {
            return result.ruleTriggered[Array.IndexOf(Splitter.Split(result.cleanString), token)];
        }

        [Fact]
        public void PatientIdentifiersAreScrubbedAsWholeTokenRuns_IgnoringCase()
        {
            // Identifiers match case-insensitively as runs of whole pieces: San Diego matches SAN
            // DIEGO, and the phone number takes its parentheses with it, while 482 does not match
            // inside 1482.
            HashSet<string> ids = new HashSet<string> { "SMITH", "482", "", "03/02/1985", "Mar 02, 1985", "SAN DIEGO", "(555) 123-4567" };

            PhiResult result = Dictionaries.Filter("Seen in San Diego on 03/02/1985, call (555) 123-4567. MRN 482 not 1482, mar 02, 1985 smith", ids);

            Assert.True(result.hasPhi);
            // Adjacent matches merge: "mar 02, 1985 smith" holds two identifiers and becomes one
            // placeholder.
            Assert.Equal("Seen in [UNOS] on [UNOS], call [UNOS]. MRN [UNOS] not 1482, [UNOS]", result.cleanString);
            AssertRulesAligned(result);
            string[] tokens = Splitter.Split(result.cleanString);
            for (int i = 0; i < tokens.Length; i++)
            {
                if (tokens[i] == "[UNOS]")
                    Assert.Equal(WordRules.PatientIdentifier, result.ruleTriggered[i]);
            }
            Assert.Equal(WordRules.ShortWord, RuleOf(result, "1482"));

            // The empty identifier matches nothing: without PHI the text comes back unchanged.
            PhiResult clean = Dictionaries.Filter("Seen in  the  patient", ids);
            Assert.False(clean.hasPhi);
            Assert.Equal("Seen in  the  patient", clean.cleanString);
        }

        [Fact]
        public void DictionaryWordsAreKept_NamesStaffAndUnknownWordsScrubbed()
        {
            // Zzyzx is in no dictionary, Will Smith and Smith, John are name pairs in both orders,
            // and the text already holds a placeholder.
            PhiResult result = Dictionaries.Filter("The patient tolerated Zzyzx well, per Rose. Will Smith 7.5 mg; Parkinson disease. Smith, John, the [UNOS] patient", new HashSet<string>());

            Assert.True(result.hasPhi);
            // Each name pair becomes one placeholder, including the comma between Smith and John;
            // 7.5 and mg are not in the dictionaries and stay.
            Assert.Equal("The patient tolerated [UNOS] well, per [UNOS]. [UNOS] 7.5 mg; Parkinson disease. [UNOS], the [UNOS] patient", result.cleanString);
            AssertRulesAligned(result);
            WordRules[] unos = Splitter.Split(result.cleanString).Select((t, i) => new { t, i }).Where(x => x.t == "[UNOS]").Select(x => result.ruleTriggered[x.i]).ToArray();
            // The five rules are in text order, one for each placeholder.
            Assert.Equal(new[] { WordRules.Unknown, WordRules.StaffFirstName, WordRules.FirstNameLastName, WordRules.LastNameFirstName, WordRules.UnosCode }, unos);
            Assert.Equal(WordRules.CommonWord, RuleOf(result, "The"));
            Assert.Equal(WordRules.MedicalNoteCommonWOrd, RuleOf(result, "patient"));
            Assert.Equal(WordRules.SnomedDictionary, RuleOf(result, "tolerated"));
            // Parkinson takes the rule of the phrase it starts, not that of its single-word entry.
            Assert.Equal(WordRules.MedicalPhrase, RuleOf(result, "Parkinson"));
            Assert.Equal(WordRules.ShortWord, RuleOf(result, "7"));
            Assert.Equal(WordRules.CommonReallyShortWord, RuleOf(result, "mg"));

            // Two names that are both kept words are not a name pair; a [UNOS] already there is no new PHI.
            PhiResult kept = NewFilter(("Will", 19000), ("Will", 19005), ("May", 19000), ("May", 19008)).Filter("Will May [UNOS]", new HashSet<string>());
            Assert.False(kept.hasPhi);
            Assert.Equal("Will May [UNOS]", kept.cleanString);
        }

        [Fact]
        public void FilterDataTableRow_WritesOnlyCellsWithPhi_CutToColumnLength()
        {
            DataTable table = new DataTable("AIMS_IntraopNotes");
            table.Columns.Add("id", typeof(int));
            // The note column holds 10 characters; row 1 has an identifier, row 2 only kept words,
            // row 3 a null.
            table.Columns.Add("note", typeof(string)).MaxLength = 10;
            table.Rows.Add(1, "Jo the the");
            table.Rows.Add(2, "the the");
            table.Rows.Add(3, DBNull.Value);
            // Every row starts Unchanged, so a Modified state later shows exactly which cells the
            // filter wrote.
            table.AcceptChanges();

            Type programType = typeof(PhiFilter).Assembly.GetType("DeID_App.Program");
            object program = Activator.CreateInstance(programType, true);
            MethodInfo filterRow = programType.GetMethod("FilterDataTableRow", Private);
            HashSet<string> ids = new HashSet<string> { "JO" };
            bool[] found = new bool[3];
            for (int row = 0; row < 3; row++)
                found[row] = (bool)filterRow.Invoke(program, new object[] { Dictionaries, table, row, 1, ids });

            Assert.Equal(new[] { true, false, false }, found);
            // "[UNOS] the the" has 14 characters and is cut to the column's 10.
            Assert.Equal("[UNOS] the", table.Rows[0]["note"]);
            Assert.Equal(DataRowState.Modified, table.Rows[0].RowState);
            Assert.Equal(DataRowState.Unchanged, table.Rows[1].RowState);
            Assert.Equal(DataRowState.Unchanged, table.Rows[2].RowState);
            Assert.Single(table.GetChanges().Rows.Cast<DataRow>());
        }
    }
}
