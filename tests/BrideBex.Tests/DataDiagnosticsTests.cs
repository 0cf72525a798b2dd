/*
 * Tests the diagnostics layer's line-chart rating, value range, background bands, subset parsing
 * and sort order without a reachable server. NewAccessor builds an accessor on an empty connection
 * string. Line and Months build a diagnostic with fixed thresholds and a series of monthly values,
 * and Rate calls the private ComputeResult through reflection and returns the summary it wrote.
 * ComputeResult also widens the diagnostic's FirstValue, LastValue and LargestValue, so tests that
 * reuse one diagnostic see these values build up across calls.
 */
using BrideBex.DataDiagnostics.Data;
using BrideBex.DataDiagnostics.Logic;
using SciChart.Charting.Model.DataSeries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

namespace BrideBex.Tests
{
    public class DataDiagnosticsTests
    {
        /// <summary>
        /// The first day of the current month, read once. Grace-period expectations are counted
        /// back from it.
        /// </summary>
        static readonly DateTime ThisMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

        // The constructor's build cache fails on the empty connection string; the failure is logged
        // and swallowed, as it is when no server answers.
        static DiagnosticDbAccessor NewAccessor()
        {
            return new DiagnosticDbAccessor("");
        }

        // Fail 0.8, Pass 0.9, OverPass 0.98, OverFail 1.0: the example the rating's comment gives.
        static LineChartDiagnostic Line(int id = 1, int? graceMonths = null)
        {
            return new LineChartDiagnostic { Id = id, FailThreshold = 0.8, PassThreshold = 0.9, OverPassThreshold = 0.98, OverFailThreshold = 1.0, Grace_Months = graceMonths };
        }

        /// <summary>
        /// Takes alternating DateTime and double arguments; a wrong type or an odd count throws at
        /// the cast or the index. Each point gets an empty label point.
        /// </summary>
        static LineChartDiagnosticResult Months(params object[] monthValuePairs)
        {
            var data = new XyDataSeries<DateTime, double>();
            for (int i = 0; i < monthValuePairs.Length; i += 2)
                data.Append((DateTime)monthValuePairs[i], (double)monthValuePairs[i + 1], new LineChartLabelPoint());
            return new LineChartDiagnosticResult { Data = data };
        }

        static ResultType Rate(LineChartDiagnostic diagnostic, LineChartDiagnosticResult result)
        {
            // ComputeResult is private, so it is invoked by reflection, which wraps anything it
            // throws in TargetInvocationException. It writes ResultSummary onto the result passed
            // in.
            typeof(DiagnosticDbAccessor).GetMethod("ComputeResult", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(NewAccessor(), new object[] { diagnostic, result });
            return result.ResultSummary;
        }

        static ResultType RateOne(double value)
        {
            // June 2019 lies before the default grace period of the current month, so the single
            // month is rated.
            return Rate(Line(), Months(new DateTime(2019, 6, 1), value));
        }

        [Fact]
        public void LineChartMonthsAreRatedAgainstUnderAndOverThresholdsWorstMonthWinning()
        {
            // Taken together, these asserts set the bands: at or below 0.8 fails, below 0.9 warns,
            // 0.9 through 0.98 passes, above 0.98 through 1.0 warns, and above 1.0 fails.
            Assert.Equal(ResultType.Failed, RateOne(0.75));
            Assert.Equal(ResultType.Failed, RateOne(0.8));
            Assert.Equal(ResultType.Warning, RateOne(0.85));
            Assert.Equal(ResultType.Passed, RateOne(0.9));
            Assert.Equal(ResultType.Passed, RateOne(0.98));
            Assert.Equal(ResultType.Warning, RateOne(0.99));
            Assert.Equal(ResultType.Warning, RateOne(1.0));
            Assert.Equal(ResultType.Failed, RateOne(1.01));

            DateTime jan = new DateTime(2019, 1, 1), feb = new DateTime(2019, 2, 1), mar = new DateTime(2019, 3, 1);
            // The summary is the worst month: one warning among passes gives Warning, and any
            // failing month gives Failed.
            Assert.Equal(ResultType.Warning, Rate(Line(), Months(jan, 0.95, feb, 0.85, mar, 0.95)));
            Assert.Equal(ResultType.Failed, Rate(Line(), Months(jan, 0.95, feb, 0.85, mar, 0.5)));

            // Null months (NaN) are not counted; with nothing counted the result did not run.
            Assert.Equal(ResultType.Passed, Rate(Line(), Months(jan, double.NaN, feb, 0.95)));
            Assert.Equal(ResultType.NotRun, Rate(Line(), Months(jan, double.NaN)));

            // Without a pass threshold nothing is rated.
            Assert.Equal(ResultType.Info, Rate(new LineChartDiagnostic { Id = 1, FailThreshold = 0.8 }, Months(jan, 0.1)));
        }

        [Fact]
        public void CovidMonthsAreSkippedOnlyForCovidAffectedDiagnostics()
        {
            DateTime feb2020 = new DateTime(2020, 2, 1), apr2020 = new DateTime(2020, 4, 1), jun2020 = new DateTime(2020, 6, 1);

            // Diagnostic 10 is covid affected: the failing April is neither rated nor counted.
            LineChartDiagnostic affected = Line(10);
            Assert.Equal(ResultType.Passed, Rate(affected, Months(feb2020, 0.95, apr2020, 0.1)));
            // Only February widens the range, padded a month each way to January through March,
            // and 0.95 stays the largest value.
            Assert.Equal(new DateTime(2020, 1, 1), affected.FirstValue);
            Assert.Equal(new DateTime(2020, 3, 1), affected.LastValue);
            Assert.Equal(0.95, affected.LargestValue);

            // Diagnostic 1 is not covid affected, so April counts and fails. June 2020 is rated
            // even for diagnostic 10.
            Assert.Equal(ResultType.Failed, Rate(Line(1), Months(feb2020, 0.95, apr2020, 0.1)));
            Assert.Equal(ResultType.Failed, Rate(Line(10), Months(feb2020, 0.95, jun2020, 0.1)));
        }

        [Fact]
        public void GraceMonthsAreCountedInTheRangeButNeverRated()
        {
            // Grace of 2 months starts at the first of the month two months back.
            DateTime graceStart = ThisMonth.AddMonths(-2);
            DateTime old = ThisMonth.AddMonths(-12);

            LineChartDiagnostic diagnostic = Line(1, 2);
            // Only the old 0.95 month is rated and it passes. The grace months still count: 5.0
            // becomes LargestValue, and LastValue reaches a month past ThisMonth.
            Assert.Equal(ResultType.Passed, Rate(diagnostic, Months(old, 0.95, graceStart, 0.1, ThisMonth, 5.0)));
            Assert.Equal(ThisMonth.AddMonths(1), diagnostic.LastValue);
            Assert.Equal(5.0, diagnostic.LargestValue);

            // A month just before the grace start is rated, so 0.1 fails.
            Assert.Equal(ResultType.Failed, Rate(Line(1, 2), Months(old, 0.95, graceStart.AddMonths(-1), 0.1)));
            // Only recent months: present, but none rated.
            Assert.Equal(ResultType.Info, Rate(Line(1, 2), Months(graceStart, 0.1)));
            // No grace months: the grace period is the current month.
            Assert.Equal(ResultType.Failed, Rate(Line(), Months(ThisMonth.AddMonths(-1), 0.1)));
            Assert.Equal(ResultType.Info, Rate(Line(), Months(ThisMonth, 0.1)));
        }

        [Fact]
        public void RangeIsPaddedByAMonthAndOnlyWidensAcrossResults()
        {
            LineChartDiagnostic diagnostic = Line();
            Rate(diagnostic, Months(new DateTime(2019, 3, 1), 0.95));
            // One month in March 2019 gives a range of February to April.
            Assert.Equal(new DateTime(2019, 2, 1), diagnostic.FirstValue);
            Assert.Equal(new DateTime(2019, 4, 1), diagnostic.LastValue);

            // The second result reaches back to June 2018, so FirstValue moves to May 2018.
            // LastValue stays April 2019 and LargestValue stays 0.95 because the new values are
            // lower.
            Rate(diagnostic, Months(new DateTime(2018, 6, 1), 0.5, new DateTime(2018, 7, 1), 0.91));
            Assert.Equal(new DateTime(2018, 5, 1), diagnostic.FirstValue);
            Assert.Equal(new DateTime(2019, 4, 1), diagnostic.LastValue);
            Assert.Equal(0.95, diagnostic.LargestValue);
        }

        [Fact]
        public void BackgroundBandsStackFromZeroThroughTheThresholds()
        {
            DiagnosticDbAccessor accessor = NewAccessor();
            DateTime left = new DateTime(2018, 1, 1), right = new DateTime(2020, 1, 1);

            var plain = new LineChartDiagnostic { FailThreshold = 0.8, PassThreshold = 0.9, Grace_Months = 3 };
            var r = new LineChartDiagnosticResult();
            // Bands stack: fail 0 to 0.8, warning 0.8 to 0.9, pass 0.9 up to the passed maximum
            // 1.0. With no over thresholds the over bands stay 0. A grace of 3 puts GraceLeft
            // three months back.
            accessor.GenerateLineChartBackgroundSeries(plain, r, left, right, 1.0);
            Assert.Equal(new[] { 0, 0.8, 0.8, 0.9, 0.9, 1.0, 0, 0, 0, 0 },
                new[] { r.FailBottom, r.FailTop, r.WarningBottom, r.WarningTop, r.PassBottom, r.PassTop, r.OverWarningBottom, r.OverWarningTop, r.OverFailBottom, r.OverFailTop });
            Assert.Equal(left, r.RangeLeft);
            Assert.Equal(right, r.RangeRight);
            Assert.Equal(1.0, r.RangeTop);
            Assert.Equal(ThisMonth.AddMonths(-3), r.GraceLeft);
            Assert.Equal(right, r.GraceRight);

            // An upper bound tops the chart; over limits split the top into pass, warning and fail.
            var over = new LineChartDiagnostic { FailThreshold = 0.8, PassThreshold = 0.9, OverPassThreshold = 0.98, OverFailThreshold = 1.0, UpperYBound = 1.1 };
            r = new LineChartDiagnosticResult();
            // RangeTop follows the upper bound 1.1 rather than the maximum 5. With no grace
            // months, GraceLeft is the current month.
            accessor.GenerateLineChartBackgroundSeries(over, r, left, right, 5);
            Assert.Equal(new[] { 0, 0.8, 0.8, 0.9, 0.9, 0.98, 0.98, 1.0, 1.0, 1.1 },
                new[] { r.FailBottom, r.FailTop, r.WarningBottom, r.WarningTop, r.PassBottom, r.PassTop, r.OverWarningBottom, r.OverWarningTop, r.OverFailBottom, r.OverFailTop });
            Assert.Equal(1.1, r.RangeTop);
            Assert.Equal(ThisMonth, r.GraceLeft);

            // Without a pass threshold there are no bands.
            r = new LineChartDiagnosticResult { FailTop = 7, PassTop = 7 };
            accessor.GenerateLineChartBackgroundSeries(new LineChartDiagnostic { FailThreshold = 0.8 }, r, left, right, 2);
            Assert.True(new[] { r.FailTop, r.WarningTop, r.PassTop, r.OverWarningTop, r.OverFailTop }.All(v => v == 0));
            Assert.Equal(2, r.RangeTop);
        }

        [Fact]
        public void QueryTextYieldsEachNamedConceptSubsetOnceInOrder()
        {
            DiagnosticDbAccessor accessor = NewAccessor();
            // Null text and text without a subset call both give an empty list.
            Assert.Empty(accessor.ParseQueryTextForSubsets(null));
            Assert.Empty(accessor.ParseQueryTextForSubsets("SELECT * FROM dbo.Cases"));

            // Known subsets come from the accessor's cache; an unknown one is read from the server.
            var cache = (Dictionary<string, CyvavikConceptSubset>)typeof(DiagnosticDbAccessor).GetField("_subsetCache", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(accessor);
            var pressors = new CyvavikConceptSubset { Name = "Pressors", Concepts = new List<CyvavikConcept> { new CyvavikConcept { ConceptId = 5, Name = "Epinephrine" } } };
            var fluids = new CyvavikConceptSubset { Name = "Crystalloid Fluids", Concepts = new List<CyvavikConcept>() };
            cache.Add(pressors.Name, pressors);
            cache.Add(fluids.Name, fluids);

            // Matching ignores case (getconceptsubset). A name used twice is listed once, in
            // first-appearance order: fluids, then pressors.
            string query = "SELECT * FROM dbo.GetConceptSubset('Crystalloid Fluids') f\n" +
                           "JOIN dbo.getconceptsubset('Pressors') p ON 1=1 WHERE x IN (SELECT id FROM GetConceptSubset('Crystalloid Fluids'))";
            List<CyvavikConceptSubset> subsets = accessor.ParseQueryTextForSubsets(query);
            Assert.Equal(new[] { fluids, pressors }, subsets);

            // The unknown name needs the server, which the empty connection string cannot reach,
            // so the call throws and nothing is cached.
            Assert.ThrowsAny<Exception>(() => accessor.ParseQueryTextForSubsets("GetConceptSubset('Unknown')"));
            Assert.False(cache.ContainsKey("Unknown"));
        }

        [Fact]
        public void DiagnosticsSortWorstResultFirstThenPriorityThenName()
        {
            DiagnosticPriority required = new DiagnosticPriority { Id = 1 }, low = new DiagnosticPriority { Id = 4 };
            Func<string, DiagnosticPriority, ResultType?, Diagnostic> make = (name, priority, summary) =>
            {
                Diagnostic d = new BarChartDiagnostic { DisplayName = name, Priority = priority };
                if (summary != null)
                    d.CurrentResult = new DiagnosticResult { ResultSummary = summary.Value };
                return d;
            };
            var list = new List<Diagnostic>
            {
                make("Unloaded", required, null),
                make("Info", required, ResultType.Info),
                make("Passed", required, ResultType.Passed),
                make("Low warning", low, ResultType.Warning),
                make("B failed", low, ResultType.Failed),
                make("Required warning", required, ResultType.Warning),
                make("A failed", low, ResultType.Failed),
            };
            // List.Sort uses Diagnostic's comparison. Failed comes first, then Warning, Passed,
            // Info and no result. Ties go to the lower priority Id, then to the name, so A failed
            // precedes B failed.
            list.Sort();
            Assert.Equal(new[] { "A failed", "B failed", "Required warning", "Low warning", "Passed", "Info", "Unloaded" }, list.Select(d => d.DisplayName));
        }
    }
}
