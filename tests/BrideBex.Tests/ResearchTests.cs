/*
 * Checks the research mapping window's view model, its save-progress view model and case review
 * completeness, with no database. NewMapping builds four raw values with row counts, one already
 * mapped, and a view model whose counts, selection, search results and word statistics are read
 * back after values are mapped. Saving runs in the background against a server the test expects to
 * fail, after which the local emergency save writes the mappings to a file. Question, Single,
 * Multi and Enabler build review questions without their constructors, and CaseReviewItem reports
 * which ones remain unanswered.
 */
using BrideBex.ConnectionManagement;
using ResearchApp;
using ResearchUtility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using Xunit;

namespace BrideBex.Tests
{
    public class ResearchTests
    {
        /// <summary>
        /// The third argument marks a category that takes free text, as Multi shows; neither of
        /// these does.
        /// </summary>
        static readonly MappingCategory Alpha = new MappingCategory(1, "Alpha", false);
        static readonly MappingCategory Beta = new MappingCategory(2, "Beta", false);

        // red car (5 rows, mapped), blue car (3), red bike (1), NULL (1)
        static MappingWindow_ViewModel NewMapping(out List<ResearchValue> values)
        {
            values = new List<ResearchValue>
            {
                new ResearchValue("red car", 5, Alpha),
                new ResearchValue("blue car", 3),
                new ResearchValue("red bike", 1),
                new ResearchValue(null, 1),
            };
            return new MappingWindow_ViewModel(new CyvavikConnection { Server = "localhost", Database = "Research" }, values,
                new List<MappingCategory> { Alpha, Beta }, new ColumnCleaningTableInfo("ID", "Cleaning", "Raw_Value", "Categories", "Raw_Value_Category"));
        }

        [Fact]
        public void MappingRawValuesToACategory_UpdatesCountsAndMovesToTheNextUnmappedValue()
        {
            MappingWindow_ViewModel vm = NewMapping(out List<ResearchValue> v);
            // Remaining counts unmapped values (3), while PercentMapped weighs rows: 5 of 10 rows
            // are mapped, giving 50.
            Assert.Equal(3, vm.Remaining);
            Assert.Equal(50.0, vm.PercentMapped);
            Assert.False(vm.DisplayStateWarning);

            vm.SelectedResearchValue = v[1];
            vm.SelectedTargetValue = Beta;
            // Mapping blue car's 3 rows brings mapped rows to 8 of 10, 80 percent, and selection
            // moves to red bike, the next unmapped value after it.
            vm.MapSourceRowsToTarget(new List<ResearchValue> { v[1] });
            Assert.Same(Beta, v[1].CategoricalValue);
            Assert.Same(v[2], vm.SelectedResearchValue);
            Assert.Equal(2, vm.Remaining);
            Assert.Equal(80.0, vm.PercentMapped);
            Assert.True(vm.UnsavedChangesPresent);
            Assert.True(v[1].ValueChanged);

            // Remapping a mapped value changes it but not the counts.
            vm.MapSourceRowsToTarget(new List<ResearchValue> { v[0] });
            Assert.True(v[0].ValueChanged);
            Assert.Equal(2, vm.Remaining);
            Assert.Equal(80.0, vm.PercentMapped);

            // The search for the next unmapped value wraps round the list.
            vm.SelectedResearchValue = v[3];
            vm.MapSourceRowsToTarget(new List<ResearchValue> { v[3] });
            Assert.Same(v[2], vm.SelectedResearchValue);
            vm.MapSourceRowsToTarget(new List<ResearchValue> { v[2] });
            // Once no value is unmapped the selection is cleared.
            Assert.Null(vm.SelectedResearchValue);
            Assert.Equal(0, vm.Remaining);
            Assert.Equal(100.0, vm.PercentMapped);

            // Without a category nothing is mapped or unmapped.
            vm.SelectedTargetValue = null;
            vm.MapSourceRowsToTarget(new List<ResearchValue> { v[2] });
            Assert.Same(Beta, v[2].CategoricalValue);
        }

        [Fact]
        public void InconsistentStoredMappings_StartUnmappedAndCountAsChangesUntilAccepted()
        {
            // The fourth argument marks the stored mapping inconsistent: the category is kept, but
            // the value counts as unmapped and changed, which turns on the state warning.
            ResearchValue value = new ResearchValue("mixed", 4, Alpha, true);
            Assert.False(value.IsMapped);
            Assert.True(value.ValueChanged);
            MappingWindow_ViewModel vm = new MappingWindow_ViewModel(null, new List<ResearchValue> { value }, new List<MappingCategory> { Alpha },
                new ColumnCleaningTableInfo("ID", "Cleaning", "Raw", "Categories", "Raw_Category"));
            Assert.True(vm.DisplayStateWarning);
            Assert.Equal(1, vm.Remaining);

            // AcceptChanges clears the change flag, and setting a category raises it again.
            value.AcceptChanges();
            Assert.False(value.ValueChanged);
            value.CategoricalValue = Alpha;
            Assert.True(value.ValueChanged);
            value.AcceptChanges();
            Assert.False(value.ValueChanged);
        }

        [Fact]
        public void SearchFilter_KeepsValuesMatchingEveryTerm_WithNegatedAndQuotedTermsAndHiding()
        {
            MappingWindow_ViewModel vm = NewMapping(out List<ResearchValue> v);
            // Sets the search text and returns Filter's result, which keeps the original order.
            Func<string, List<ResearchValue>> search = s => { vm.SearchString = s; return vm.Filter(); };

            Assert.Equal(v, search(""));
            // A term matches anywhere in the raw value, ignoring case, and every term has to
            // match.
            Assert.Equal(new[] { v[0], v[1] }, search("CAR"));
            // A leading minus drops values that contain the term; NULL has no text, so it passes
            // -car.
            Assert.Equal(new[] { v[1] }, search("car -red"));
            // Quotes keep the space inside one term, so "red c" matches red car alone.
            Assert.Equal(new[] { v[0] }, search("\"red c\""));
            Assert.Equal(new[] { v[2], v[3] }, search("-car"));
            // A comma separates terms as a space does, so both red and car must appear.
            Assert.Equal(new[] { v[0] }, search("red,car"));

            vm.SearchString = "car";
            vm.HideMappedValues = true;
            // Hiding mapped values removes red car from the car matches, leaving blue car.
            Assert.Equal(new[] { v[1] }, vm.DisplayedResearchValues);
        }

        [Fact]
        public void WordStatistics_CountEachWordOncePerValue_WithShareAndMappingBreakdown()
        {
            List<ResearchValue> values = new List<ResearchValue>
            {
                new ResearchValue("abc def", 7, Alpha),
                new ResearchValue("ABC", 1),
                new ResearchValue("x-ray 5mg", 1),
            };
            MappingWindow_ViewModel vm = new MappingWindow_ViewModel(null, values, new List<MappingCategory> { Alpha },
                new ColumnCleaningTableInfo("ID", "Cleaning", "Raw", "Categories", "Raw_Category"));

            // Words: abc def | abc | x ray mg x-ray 5mg; "x" and "mg" count in the total of 8 but are not listed.
            Dictionary<string, WordStatistic> stats = vm.WordStats.ToDictionary(s => s.Word);
            // Occurrences count values, not rows: abc is in two values, 2 of 8 words or 25
            // percent, even though the first value has 7 rows; x-ray is 1 of 8, 12.5 percent; ABC
            // counts as abc.
            Assert.Equal(new[] { "abc", "def", "ray", "x-ray", "5mg" }.OrderBy(w => w), stats.Keys.OrderBy(w => w));
            // abc, the only word found twice, comes first.
            Assert.Equal("abc", vm.WordStats[0].Word);
            Assert.Equal(2, stats["abc"].TotalOccurrence);
            Assert.Equal(25.0, stats["abc"].TotalOccurrencePercentage);
            Assert.Equal(12.5, stats["x-ray"].TotalOccurrencePercentage);
            // The breakdown counts values too: of abc's two values one maps to Alpha and one is
            // unmapped, 50 percent each.
            Assert.Equal("Alpha (50.00%); Not Mapped (50.00%)", stats["abc"].MappedAs);
            Assert.Equal("Alpha (100.00%)", stats["def"].MappedAs);

            // The statistics follow the displayed values; a NULL value is the word "null".
            vm.HideMappedValues = true;
            // Hiding mapped values removes abc def, and with it def.
            Assert.DoesNotContain(vm.WordStats, s => s.Word == "def");
            MappingWindow_ViewModel nulls = new MappingWindow_ViewModel(null, new List<ResearchValue> { new ResearchValue(null, 3) },
                new List<MappingCategory>(), new ColumnCleaningTableInfo("ID", "Cleaning", "Raw", "Categories", "Raw_Category"));
            Assert.Equal(new[] { "null" }, nulls.WordStats.Select(s => s.Word));
            Assert.Equal(100.0, nulls.WordStats[0].TotalOccurrencePercentage);
        }

        [Fact]
        public void FailedSave_KeepsTheChangesAndTheEmergencySaveFallsBackToALocalFile()
        {
            MappingWindow_ViewModel vm = NewMapping(out List<ResearchValue> v);
            // Blue car mapped to Beta leaves one pending change.
            vm.SelectedTargetValue = Beta;
            vm.MapSourceRowsToTarget(new List<ResearchValue> { v[1] });

            Exception error = null;
            int progressReports = 0;
            ManualResetEvent done = new ManualResetEvent(false);
            // The save runs in the background, reporting progress through the first handler and
            // ending through the second; the wait allows 60 seconds for it to end.
            vm.SaveToDatabase((s, e) => progressReports++, (s, e) => { error = e.Error; done.Set(); });
            Assert.True(done.WaitOne(60000));
            Assert.IsType<SqlException>(error);
            // The save fails before any progress report, and the pending change is kept.
            Assert.Equal(0, progressReports);
            Assert.True(vm.UnsavedChangesPresent);
            Assert.True(v[1].ValueChanged);

            // The emergency save to the database fails too; the local one writes a file under the
            // roaming application data folder.
            Assert.False(vm.EmergencySaveResults());
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Two seconds of slack allow for coarse file timestamps, and the newest matching file
            // is taken.
            DateTime before = DateTime.Now.AddSeconds(-2);
            Assert.True(vm.EmergencySaveResultsLocal());
            string file = Directory.GetFiles(appData, "*ResearchAppAutoSave_*.txt", SearchOption.AllDirectories)
                .Where(f => File.GetLastWriteTime(f) >= before).OrderBy(File.GetLastWriteTime).Last();
            // Each line is a raw value, a tab and a category id; only mapped values appear, red
            // car under Alpha (1) and blue car under Beta (2).
            Assert.Equal(new[] { "red car\t1", "blue car\t2" }, File.ReadAllLines(file));

            SaveProgressWindow_ViewModel progress = new SaveProgressWindow_ViewModel();
            Assert.Equal(0.0, progress.ProgressCompleted);
            progress.SaveProgressUpdated(3, 12);
            // 3 of 12 gives 3 / 12 × 100 = 25 percent.
            Assert.Equal(25.0, progress.ProgressCompleted);
        }

        /// <summary>
        /// Builds a question without its constructor, setting only the column name and the display
        /// text.
        /// </summary>
        static T Question<T>(string column, string display) where T : ReviewQuestion
        {
            T q = (T)FormatterServices.GetUninitializedObject(typeof(T));
            q.Question = column;
            q.DisplayQuestion = display;
            return q;
        }

        static ReviewQuestionSingleSelect Single(string column, string display, MappingCategory answer, string freeText = null)
        {
            ReviewQuestionSingleSelect q = Question<ReviewQuestionSingleSelect>(column, display);
            q.SelectedAnswer = answer;
            q.FreeTextAnswer = freeText;
            return q;
        }

        static ReviewQuestionMultiSelect Multi(string column, string display, bool isTrue, bool hasFreeText = false, string freeText = null)
        {
            ReviewQuestionMultiSelect q = Question<ReviewQuestionMultiSelect>(column, display);
            // Each multi-select entry offers a single answer with id 0, named after its column,
            // which takes free text when asked to.
            q.AvailableAnswer = new MappingCategory(0, column, hasFreeText);
            q.AnswerIsTrue = isTrue;
            q.FreeTextAnswer = freeText;
            return q;
        }

        static ReviewEnabler Enabler(MappingCategory answer)
        {
            ReviewEnabler q = Question<ReviewEnabler>("T->Review_ReviewCase_yn", "Review this case");
            q.SelectedAnswer = answer;
            return q;
        }

        [Fact]
        public void IncompleteQuestions_ListUnansweredQuestionsAndGroups_OncePerDisplayText()
        {
            MappingCategory withText = new MappingCategory(3, "Other", true);
            // Blood has no answer in either of its entries, and Asa picks a free-text category but
            // gives empty text; Color and Extra are answered. Site has no true answer and Route
            // has one; one Side entry is true but lacks its free text.
            List<object> questions = new List<object>
            {
                Single("T->B_Q", "Blood", null),
                Single("T->A_Q", "Asa", withText, ""),
                Single("T->C_Q", "Color", Alpha),
                Single("T->E_Q", "Extra", withText, "typed"),
                Single("T->D_Q", "Blood", null),
                Multi("T->Site_Multiselect_Arm_ab", "Site", false),
                Multi("T->Site_Multiselect_Leg_ab", "Site", false),
                Multi("T->Side2_Multiselect_Left_ab", "Side", true, true, null),
                Multi("T->Side_Multiselect_Right_ab", "Side", false),
                Multi("T->Route_Multiselect_Iv_ab", "Route", true),
                Multi("T->Route_Multiselect_Po_ab", "Route", false),
            };
            CaseReviewItem item = new CaseReviewItem(Guid.NewGuid(), "P1", "Case 1", questions);
            // Each display text is listed once, and the list comes back sorted.
            Assert.Equal(new[] { "Asa", "Blood", "Side", "Site" }, item.IncompleteQuestions);
            Assert.False(item.IsCompleted);

            // An unanswered enabler is listed; answered "Yes" the other questions still count.
            questions.Add(Enabler(null));
            // The item reads the same list it was given, so changes to questions show in later
            // calls.
            Assert.Contains("Review this case", item.IncompleteQuestions);
            questions[questions.Count - 1] = Enabler(new MappingCategory(1, "Yes", false));
            // With the enabler answered, the four earlier questions remain.
            Assert.Equal(4, item.IncompleteQuestions.Count);
            // Answered "No" (id 0) the case is complete whatever else is unanswered.
            questions[questions.Count - 1] = Enabler(new MappingCategory(0, "No", false));
            Assert.Empty(item.IncompleteQuestions);
            Assert.True(item.IsCompleted);

            // A case built without a question list counts as complete.
            Assert.True(new CaseReviewItem(Guid.NewGuid(), "P1", "Empty").IsCompleted);
            // Assert.Throws wants exactly Exception, so a list entry that is not a question must
            // fail with that type when completeness is read.
            Assert.Throws<Exception>(() => new CaseReviewItem(Guid.NewGuid(), "P1", "Bad", new List<object> { "not a question" }).IsCompleted);
        }
    }
}
