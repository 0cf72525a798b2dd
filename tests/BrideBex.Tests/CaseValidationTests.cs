/*
 * Exercises the case validation view models without running their constructors.
 * FormatterServices.GetUninitializedObject makes empty instances, and their private fields are
 * then set by reflection. The connection names a localhost server, and the tests expect a
 * SqlException wherever a call reaches the database, which shows that path was taken. Covered are
 * the order in which case-selection modes take precedence, which questions count toward the
 * answered checks, discarding answers, a commit that fails, and the wording of module time ranges.
 */
using BrideBex.CaseValidator;
using BrideBex.ConnectionManagement;
using CaseValidationTool;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Xunit;

namespace BrideBex.Tests
{
    public class CaseValidationTests
    {
        static readonly CyvavikConnection NoServer = new CyvavikConnection { Server = "localhost", Database = "CYVAVIK" };

        /// <summary>
        /// GetField returns null for an unknown name, so a misspelt field name fails here with a
        /// NullReferenceException.
        /// </summary>
        static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        static QuestionModule Module(params Question[] questions)
        {
            return new QuestionModule { Name = "Module", Questions = new List<Question>(questions) };
        }

        // The constructor audits and loads questions from the database, so the view model is built
        // empty and handed its modules.
        static QuestionWindow_ViewModel Questions(params QuestionModule[] modules)
        {
            QuestionWindow_ViewModel vm = (QuestionWindow_ViewModel)FormatterServices.GetUninitializedObject(typeof(QuestionWindow_ViewModel));
            vm.QuestionModules = new ObservableCollection<QuestionModule>(modules);
            // Commit needs a connection, and this one lets it reach its database call and fail
            // there.
            Set(vm, "m_connection", NoServer);
            return vm;
        }

        static CaseSelectionWindow_ViewModel Selection()
        {
            CaseSelectionWindow_ViewModel vm = (CaseSelectionWindow_ViewModel)FormatterServices.GetUninitializedObject(typeof(CaseSelectionWindow_ViewModel));
            // The MRN mode needs an accessor for its lookup, and without this field it would fail
            // before any SqlException could be raised.
            Set(vm, "dbAccess", new ValidationDbAccessor(NoServer));
            return vm;
        }

        [Fact]
        public void CaseIsPickedByTheFirstModeSet()
        {
            CaseSelectionWindow_ViewModel vm = Selection();
            // With no mode chosen, ReviewCase returns null rather than an empty result.
            Assert.Null(vm.ReviewCase());

            CaseMatch reviewed = new CaseMatch { CyvavikCaseId = Guid.NewGuid(), PatientMrn = "123" };
            vm.UseReviewedCase = true;
            // In reviewed-case mode with nothing selected, the result is a single-element array
            // that holds null.
            Assert.Equal(new[] { (CaseMatch)null }, vm.ReviewCase());
            vm.SelectedReviewedCase = reviewed;
            Assert.Same(reviewed, Assert.Single(vm.ReviewCase()));

            // MRN outranks the reviewed case and goes to the database.
            vm.UseMRN = true;
            vm.PatientMrn = "123";
            Assert.ThrowsAny<SqlException>(() => vm.ReviewCase());

            // Case ID outranks both; with no ID entered it fails before any lookup.
            vm.UseCaseId = true;
            Assert.Throws<InvalidOperationException>(() => vm.ReviewCase());
        }

        [Fact]
        public void AllAnsweredCountsOnlyAnswerableQuestionsAnyAnsweredCountsAll()
        {
            Question open = new Question();
            // A question marked QuestionFailed and a placeholder are the unanswerable kinds, so
            // only open counts toward AllQuestionsAnswered.
            Question skipped = new Question { QuestionFailed = true };
            Question placeholder = new Question { IsPlaceholder = true };
            QuestionWindow_ViewModel vm = Questions(Module(open, skipped), Module(placeholder));

            Assert.False(vm.AllQuestionsAnswered());
            Assert.False(vm.AnyQuestionsAnswered());

            // A negated answer counts as an answer, so answering the single answerable question
            // satisfies both checks.
            open.NegatedAnswer = true;
            Assert.True(vm.AllQuestionsAnswered());
            Assert.True(vm.AnyQuestionsAnswered());

            // An answer left on an unanswerable question still counts as answered.
            open.Answer = false;
            skipped.Answer = true;
            // After Answer is set to false, open no longer counts as answered, while skipped's
            // answer still makes AnyQuestionsAnswered true.
            Assert.False(vm.AllQuestionsAnswered());
            Assert.True(vm.AnyQuestionsAnswered());

            // With no modules, All holds vacuously and Any finds nothing.
            Assert.True(Questions().AllQuestionsAnswered());
            Assert.False(Questions().AnyQuestionsAnswered());
        }

        [Fact]
        public void CancelDiscardsEveryAnswer()
        {
            Question yes = new Question { Answer = true };
            Question no = new Question { NegatedAnswer = true };
            QuestionWindow_ViewModel vm = Questions(Module(yes), Module(no, new Question()));

            // Both answer kinds, a positive Answer and a NegatedAnswer, are cleared across every
            // module.
            vm.DiscardAnswers();

            Assert.False(vm.AnyQuestionsAnswered());
            Assert.False(yes.Answered || no.Answered);
        }

        [Fact]
        public void SubmitThatFailsLeavesTheFormUncommitted()
        {
            // The question is filled in completely so that Commit gets as far as the database.
            QuestionWindow_ViewModel vm = Questions(Module(new Question { QuestionName = "Q", QuestionText = "T", Answer = true }));

            Assert.ThrowsAny<SqlException>(() => vm.Commit());
            // A commit that throws must leave IsCommitted false, so the form can still be
            // submitted again.
            Assert.False(vm.IsCommitted);
        }

        [Fact]
        public void ModuleRangeLabelsNameTheBoundsAndTooltipsTheirTimes()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Under the invariant culture, dates print as MM/dd/yyyy HH:mm, which keeps the
            // expected tooltip text independent of the machine's culture.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                DateTime start = new DateTime(2016, 3, 5, 7, 30, 0), end = new DateTime(2016, 3, 5, 9, 0, 0);
                QuestionModule m = new QuestionModule { RangeStartType = "Anesthesia Start", RangeEndType = "Anesthesia End" };
                // When neither bound is set, both texts fall back to No Time Restriction, even
                // though the range types are named.
                Assert.Equal("No Time Restriction", m.RangeDisplayLabel);
                Assert.Equal("No Time Restriction", m.RangeTooltip);

                m.RangeStart = start;
                // The label uses the range type names, while the tooltip shows the actual times.
                Assert.Equal("Anytime after Anesthesia Start", m.RangeDisplayLabel);
                Assert.Equal("Anytime after 03/05/2016 07:30", m.RangeTooltip);

                m.RangeEnd = end;
                Assert.Equal("From Anesthesia Start to Anesthesia End", m.RangeDisplayLabel);
                Assert.Equal("From 03/05/2016 07:30 to 03/05/2016 09:00", m.RangeTooltip);

                m.RangeStart = null;
                Assert.Equal("Anytime before Anesthesia End", m.RangeDisplayLabel);
                Assert.Equal("Anytime before 03/05/2016 09:00", m.RangeTooltip);
            }
            finally
            {
                // Restoring the culture keeps the change from leaking into other tests that run on
                // this thread.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
