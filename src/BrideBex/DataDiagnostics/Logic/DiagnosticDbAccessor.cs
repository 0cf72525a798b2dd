/*
 * Reads diagnostic definitions, per-institution results, drill-down cases and attestations from
 * SQL Server stored procedures, and writes attestations back. Every call opens its own connection
 * from the stored connection string. Modules and priorities must be loaded before diagnostic
 * definitions, because each definition row is matched against those two cached lists. Line-chart
 * results go through ComputeResult, which scores monthly points against the diagnostic's
 * thresholds into a summary and widens the diagnostic's shared date and value extents. Instance
 * dictionaries cache concept subsets and latest line-chart builds, and a static flag records
 * whether the line-chart procedure returns the extra threshold columns.
 */
using System;
using BrideBex.DataDiagnostics.Data;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Collections.Generic;
using SciChart.Charting.Model.DataSeries;
using System.Text.RegularExpressions;

namespace BrideBex.DataDiagnostics.Logic
{
    /// <summary>
    /// Holds per-instance caches that are never cleared, so results and subsets stay fixed for the
    /// life of the accessor unless a new one is created.
    /// </summary>
    public class DiagnosticDbAccessor
    {
        /// <summary>
        /// Each method opens, uses and disposes its own SqlConnection built from this string.
        /// </summary>
        string _connectionString;
        /// <summary>
        /// Set to the list most recently returned by LoadInstitutions.
        /// </summary>
        List<Institution> _institutionCache;
        /// <summary>
        /// Read by LoadCommonDiagnosticFields to resolve module ids, so LoadModules must run before
        /// any diagnostic definitions are loaded.
        /// </summary>
        List<Module> _moduleCache;
        /// <summary>
        /// Read by LoadCommonDiagnosticFields to resolve priority ids, so LoadPriorities must run
        /// before any diagnostic definitions are loaded.
        /// </summary>
        List<DiagnosticPriority> _priorityCache;
        /// <summary>
        /// Static, so it is shared by every accessor in the process: the first line-chart row read
        /// decides it, and later readers skip the column probe.
        /// </summary>
        static bool? _newColumnsPresent = null;


        /// <summary>
        /// Keyed by subset name exactly as captured from query text. Entries are added once and
        /// never evicted.
        /// </summary>
        Dictionary<string, CyvavikConceptSubset> _subsetCache = new Dictionary<string, CyvavikConceptSubset>();
        /// <summary>
        /// Maps line-chart diagnostic id to its latest build id and execution start. Filled in bulk
        /// by CacheLineBuilds from the constructor.
        /// </summary>
        Dictionary<int, KeyValuePair<Guid, DateTime>> _lineBuildCache = new Dictionary<int, KeyValuePair<Guid, DateTime>>();
        /// <summary>
        /// First-of-month dates whose points are excluded, both when scoring in ComputeResult and
        /// when flagged in LoadLineChartResultData.
        /// </summary>
        HashSet<DateTime> CovidAffectedMonths = new HashSet<DateTime>();
        /// <summary>
        /// Diagnostic ids whose results are subject to the month exclusions above.
        /// </summary>
        HashSet<int> CovidAffectedDiagnostics = new HashSet<int>();

        /// <summary>
        /// Seeds the exclusion sets, then bulk-loads latest line builds, so constructing an
        /// accessor already makes one database round trip.
        /// </summary>
        public DiagnosticDbAccessor(string connectionString)
        {
            // Entries are first-of-month dates, matching the monthly X values they are compared
            // against.
            CovidAffectedMonths.Add(new DateTime(2020, 3, 1));
            CovidAffectedMonths.Add(new DateTime(2020, 4, 1));
            CovidAffectedMonths.Add(new DateTime(2020, 5, 1));
            CovidAffectedDiagnostics.Add(10);
            CovidAffectedDiagnostics.Add(11);
            CovidAffectedDiagnostics.Add(12);
            CovidAffectedDiagnostics.Add(13);
            CovidAffectedDiagnostics.Add(28);
            CovidAffectedDiagnostics.Add(29);
            CovidAffectedDiagnostics.Add(30);
            CovidAffectedDiagnostics.Add(44);
            CovidAffectedDiagnostics.Add(45);
            CovidAffectedDiagnostics.Add(47);
            CovidAffectedDiagnostics.Add(50);
            CovidAffectedDiagnostics.Add(55);
            CovidAffectedDiagnostics.Add(69);
            CovidAffectedDiagnostics.Add(71);
            CovidAffectedDiagnostics.Add(72);
            CovidAffectedDiagnostics.Add(73);
            CovidAffectedDiagnostics.Add(74);
            CovidAffectedDiagnostics.Add(75);
            CovidAffectedDiagnostics.Add(76);
            CovidAffectedDiagnostics.Add(77);
            CovidAffectedDiagnostics.Add(79);
            CovidAffectedDiagnostics.Add(82);
            CovidAffectedDiagnostics.Add(83);
            CovidAffectedDiagnostics.Add(84);
            CovidAffectedDiagnostics.Add(92);
            CovidAffectedDiagnostics.Add(93);
            CovidAffectedDiagnostics.Add(94);
            CovidAffectedDiagnostics.Add(95);
            CovidAffectedDiagnostics.Add(112);
            CovidAffectedDiagnostics.Add(113);
            CovidAffectedDiagnostics.Add(114);
            CovidAffectedDiagnostics.Add(115);
            CovidAffectedDiagnostics.Add(121);
            CovidAffectedDiagnostics.Add(122);
            CovidAffectedDiagnostics.Add(123);
            CovidAffectedDiagnostics.Add(124);
            CovidAffectedDiagnostics.Add(130);
            CovidAffectedDiagnostics.Add(132);
            CovidAffectedDiagnostics.Add(133);
            CovidAffectedDiagnostics.Add(134);
            CovidAffectedDiagnostics.Add(135);
            CovidAffectedDiagnostics.Add(136);
            CovidAffectedDiagnostics.Add(137);
            CovidAffectedDiagnostics.Add(141);
            CovidAffectedDiagnostics.Add(142);


            // Must be assigned before CacheLineBuilds, which opens a connection with it.
            _connectionString = connectionString;
            CacheLineBuilds();
        }

        /// <summary>
        /// Returns a synthetic "(All)" entry followed by the database modules, and replaces the
        /// module cache with that same list.
        /// </summary>
        public List<Module> LoadModules()
        {
            List<Module> input = new List<Module>();
            
            // This placeholder goes first, so it is the first item of the returned list and of the
            // cache.
            Module _all = new Module();
            _all.Id = -99;
            _all.Name = "(All)";
            input.Add(_all);

            using (SqlConnection con = new SqlConnection(_connectionString))
            {
                con.Open();

                SqlCommand cmd = con.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Eval.Diagnostics_LoadModules";

                // The reader is not disposed on its own; it is released when the using block
                // closes the connection.
                SqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    Module output = new Module();
                    output.Id = (int)reader["Diagnostic_Module_ID"];
                    output.Name = (string)reader["Diagnostic_Module_Name"];

                    input.Add(output);
                }
            }

            // The cached list includes the synthetic entry, so a definition row carrying the same
            // module id would resolve to it.
            _moduleCache = input;
            return input;
        }

        /// <summary>
        /// Returns two synthetic entries, "(All except Informational)" then "(All)", ahead of the
        /// database rows, and caches the full list for LoadCommonDiagnosticFields.
        /// </summary>
        public List<DiagnosticPriority> LoadPriorities()
        {
            List<DiagnosticPriority> input = new List<DiagnosticPriority>();

            DiagnosticPriority allExceptInformational = new DiagnosticPriority();
            allExceptInformational.Id = -99;
            allExceptInformational.Name = "(All except Informational)";
            input.Add(allExceptInformational);

            DiagnosticPriority all = new DiagnosticPriority();
            all.Id = -98;
            all.Name = "(All)";
            input.Add(all);

            using (SqlConnection con = new SqlConnection(_connectionString))
            {
                con.Open();

                SqlCommand cmd = con.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Eval.Diagnostics_LoadPriorities";

                SqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    DiagnosticPriority output = new DiagnosticPriority();
                    output.Id = (int)reader["Diagnostic_Priority_ID"];
                    output.Name = (string)reader["Diagnostic_Priority_Name"];
                    // Direct casts to string throw InvalidCastException if the column is NULL, so
                    // a priority without a description fails the whole load.
                    output.Description = (string)reader["Diagnostic_Priority_Description"];

                    input.Add(output);
                }
            }

            _priorityCache = input;
            return input;
        }
        /// <summary>
        /// Loads institutions through the stored procedure and caches the resulting list.
        /// </summary>
        public List<Institution> LoadInstitutions()
        {
            List<Institution> input = new List<Institution>();
            using (SqlConnection con = new SqlConnection(_connectionString))
            {
                con.Open();

                SqlCommand cmd = con.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "CaseViewer_GetInstitutions";

                SqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    Institution output = new Institution();
                    // The id column comes back as decimal and must be unboxed as decimal before
                    // narrowing to int; casting straight to int would throw.
                    output.Id = (int)((decimal)reader["CYVAVIK_Institution_ID"]);
                    output.Name = (string)reader["Institution_Name"];

                    input.Add(output);
                }
            }

            _institutionCache = input;
            return input;
        }

        /// <summary>
        /// Combines bar-chart definitions first, then line-chart definitions. Both paths call
        /// LoadCommonDiagnosticFields, so LoadModules and LoadPriorities must already have run or
        /// the Find calls hit a null cache.
        /// </summary>
        public List<Diagnostic> LoadDiagnosticDefinitions()
        {
            List<Diagnostic> diagnostics = new List<Diagnostic>();
            var bars = LoadBarChartsDiagnostics();
            var lines = LoadLineChartsDiagnostics();
            diagnostics.AddRange(bars);
            diagnostics.AddRange(lines);

            return diagnostics;
        }

        /// <summary>
        /// Finds each distinct subset named in GetConceptSubset('...') calls within the query text
        /// and returns the subsets in order of first appearance, fetching each through the cache.
        /// </summary>
        public List<CyvavikConceptSubset> ParseQueryTextForSubsets(string queryText)
        {
            List<CyvavikConceptSubset> output = new List<CyvavikConceptSubset>();

            // A diagnostic without query text yields an empty list rather than an error.
            if (queryText == null)
                return output;

            System.Collections.Generic.HashSet<string> set = new System.Collections.Generic.HashSet<string>();


            // The lazy capture stops at the first closing quote-paren, so GetConceptSubset('A') x
            // GetConceptSubset('B') gives "A" and "B" rather than one long match. IgnoreCase
            // applies to the function name only.
            Regex r = new Regex("GetConceptSubset\\('(?<subset>.*?)'\\)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            MatchCollection mc = r.Matches(queryText);
            foreach (Match m in mc)
            {
                string subsetName = m.Groups["subset"].Value;
                // The set uses the default case-sensitive comparer, so 'Foo' and 'foo' are both
                // fetched, while a repeated 'Foo' is skipped.
                if (set.Contains(subsetName))
                    continue;

                set.Add(subsetName);

                CyvavikConceptSubset subset = GetCyvavikConceptSubset(subsetName);

                output.Add(subset);
            }

            return output;
        }
        
        /// <summary>
        /// Returns the cached subset for this name, or queries its concepts and caches the result.
        /// </summary>
        CyvavikConceptSubset GetCyvavikConceptSubset(string name)
        {
            if (_subsetCache.ContainsKey(name))
            {
                return _subsetCache[name];
            }

            CyvavikConceptSubset subset = new CyvavikConceptSubset() { Name = name };
            subset.Concepts = new List<CyvavikConcept>();

            using (SqlConnection con = new SqlConnection(_connectionString))
            {
                con.Open();

                SqlCommand cmd = con.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // The name is passed as a parameter, not spliced into the SQL text, so quotes in a
                // captured subset name cannot alter the statement.
                cmd.CommandText = "SELECT mc.CYVAVIK_Concept_ID, mc.concept_desc AS CYVAVIK_Concept_Name FROM dbo.GetConceptSubset(@SubsetName) gcs JOIN dbo.CYVAVIK_Concepts mc ON mc.CYVAVIK_Concept_ID = gcs.CYVAVIK_Concept_ID";

                cmd.Parameters.AddWithValue("@SubsetName", name);
                SqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    // The concept id arrives as decimal and is narrowed to int the same way
                    // institution ids are.
                    int conceptId = (int)(decimal)reader["CYVAVIK_Concept_ID"];
                    string conceptName = (string)reader["CYVAVIK_Concept_Name"];

                    CyvavikConcept concept = new CyvavikConcept()
                    {
                        ConceptId = conceptId,
                        Name = conceptName
                    };

                    subset.Concepts.Add(concept);
                    
                }
            }

            // Caching happens only after all rows are read, so a failed query leaves nothing
            // cached and the next call retries.
            _subsetCache.Add(name, subset);

            return subset;

        }

        /// <summary>
        /// Splits a diagnostic's attestation history into the one for its current build and all the
        /// others. CurrentResult must already be set, since its BuildId drives the split.
        /// </summary>
        public void LoadAttestations(Diagnostic diagnostic, Institution institution)
        {
            List<DiagnosticAttestation> history = null;
            // Anything that is not a line chart is cast to BarChartDiagnostic with as.
            if (diagnostic is LineChartDiagnostic)
            {
                history = LoadLineChartAttestations(diagnostic as LineChartDiagnostic, institution);
            }
            else
            {
                history = LoadBarChartAttestations(diagnostic as BarChartDiagnostic, institution);
            }
            // Find takes the first attestation whose build matches. If none matches,
            // CurrentAttestation is null.
            diagnostic.CurrentResult.CurrentAttestation = history.Find(x => x.BuildId == diagnostic.CurrentResult.BuildId);

            // Remove drops only that first match, so a second attestation for the same build stays
            // in the previous list.
            if (diagnostic.CurrentResult.CurrentAttestation != null) history.Remove(diagnostic.CurrentResult.CurrentAttestation);

            diagnostic.CurrentResult.PreviousAttestations = history;
        }

        #region Diag Scatters

        /// <summary>
        /// Reads line-chart definitions, including optional axis bounds and thresholds. Threshold
        /// columns with NULL become null properties, and ComputeResult later replaces them with
        /// open-ended defaults.
        /// </summary>
        private List<LineChartDiagnostic> LoadLineChartsDiagnostics()
        {
            List <LineChartDiagnostic> input = new List<LineChartDiagnostic>();
            
            using (SqlConnection con = new SqlConnection(_connectionString))
            {
                con.Open();

                SqlCommand cmd = con.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Eval.Diagnostics_LoadLineCharts";

                SqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    LineChartDiagnostic output = new LineChartDiagnostic();
                    LoadCommonDiagnosticFields(output, reader);
                    output.Id = (int)reader["Diagnostic_LineChart_ID"];
                    output.IsPercentage = (bool)reader["Is_Percentage"];

                    output.LowerYBound = GetNullableDouble(reader, "Y_Min");
                    output.UpperYBound = GetNullableDouble(reader, "Y_Max");
 
                    // Column names are spelled exactly as the stored procedure returns them; a
                    // changed spelling would make the indexer throw.
                    output.FailThreshold = GetNullableDouble(reader, "Failure_Theshold");
                    output.PassThreshold = GetNullableDouble(reader, "Passing_Theshold");

                    // Probed once per process on the first row read, because the procedure may or
                    // may not return the over-threshold and grace columns.
                    if (!_newColumnsPresent.HasValue)
                    {
                        _newColumnsPresent = HasColumn(reader, "Over_Failure_Threshold");
                    }
                    // Without these columns, the over thresholds and Grace_Months stay null. Grace
                    // then counts as zero months, and no upper band is drawn.
                    if (_newColumnsPresent.Value)
                    {
                        output.OverFailThreshold = GetNullableDouble(reader, "Over_Failure_Threshold");
                        output.OverPassThreshold = GetNullableDouble(reader, "Over_Passing_Threshold");
                        output.Grace_Months = GetNullableInt(reader, "Grace_Months");
                    }

                    output.CaseDrillDownEnabled = (bool)reader["Case_Drill_Down_Enabled"];
                    output.MatchHighlightingEnabled = (bool)reader["Match_Highlighting_Enabled"];

                    // Labels are optional, so NULL leaves the property at its default instead of
                    // failing the cast.
                    if (reader["Numerator_Label"] != DBNull.Value)
                        output.NumeratorLabel = (string)reader["Numerator_Label"];
                    if (reader["Denominator_Label"] != DBNull.Value)
                     output.DenominatorLabel = (string)reader["Denominator_Label"];

                    input.Add(output); 
                }
            }

            
            return input;
        }

        /// <summary>
        /// Builds a line-chart result for one institution. With no build id it uses the latest
        /// build and its start time; with an explicit build the execution time is reported as
        /// "Unknown". It then loads the monthly points and scores them.
        /// </summary>
        public LineChartDiagnosticResult LoadLineChartResult(LineChartDiagnostic input, Institution i, Guid? buildId = null)
        {
            LineChartDiagnosticResult output = new LineChartDiagnosticResult();
            // The latest build comes from the constructor's bulk cache when present, otherwise
            // from a per-diagnostic query.
            if (buildId == null)
            {
                var kvp = LoadLineChartLatestBuild(input);
                output.LastExecuted = kvp.Value.ToString("MMM dd, yyyy HH:mm");
                output.BuildId = kvp.Key;
            }
            else
            {
                output.BuildId = buildId.Value;
                output.LastExecuted = "Unknown";
            }

            // Only flags the points for display; ComputeResult applies the same exclusion
            // independently when scoring.
            bool diagnosticIsCovidAffected = CovidAffectedDiagnostics.Contains(input.Id);

            output.Data = LoadLineChartResultData(output.BuildId, i, diagnosticIsCovidAffected);

            // Must follow the data load, since scoring reads result.Data and also widens the
            // shared extents on the diagnostic.
            ComputeResult(input, output);


            return output;
        }

        /// <summary>
        /// Scores each monthly point and picks the worst outcome. With thresholds fail 0.8 and pass
        /// 0.9 and no over thresholds, y=0.75 counts as out of bounds, 0.85 as in progress and 0.95
        /// as in limits. Any out-of-bounds month gives Failed; otherwise any in-progress month
        /// gives Warning, then any in-limits month gives Passed, then any month at all gives Info,
        /// else NotRun.
        /// </summary>
        void ComputeResult(LineChartDiagnostic diagnostic, LineChartDiagnosticResult result)
        {
            // initialize:
            DateTime earliestDate = DateTime.Today;
            // Both extremes start inverted, so the first counted point sets each of them.
            DateTime latestDate = new DateTime(2010, 1, 1);
            double largestValue = 0;
            // Months on or after this date are counted for extents but not scored, so recent
            // months cannot fail a diagnostic.
            DateTime graceTimeStart = GetGraceTimeStart(diagnostic);

            // count up instances in each cateogry
            int monthsPresent = 0;
            int monthsOOB = 0;
            int monthsInProgress = 0;
            int monthsInLimits = 0;

            // Missing thresholds become open-ended: no lower fail limit (MinValue), no upper fail
            // limit (MaxValue), and every value meets a missing pass threshold.
            double failThreshold = diagnostic.FailThreshold ?? double.MinValue;
            double overFailThreshold = diagnostic.OverFailThreshold ?? double.MaxValue;
            double passThreshold = diagnostic.PassThreshold ?? double.MinValue;
            double overPassThreshold = diagnostic.OverPassThreshold ?? double.MaxValue;

            for (int i = 0; i < result.Data.Count; i++)
            {
                var x = result.Data.XValues[i];
                var y = result.Data.YValues[i];

                // NaN marks a month with no value, as appended by LoadLineChartResultData.
                if (Double.IsNaN(y))
                {
                    continue;
                }

                // Excluded months drop out of scoring and extents entirely, not just out of the
                // threshold checks.
                if (CovidAffectedMonths.Contains(x) && CovidAffectedDiagnostics.Contains(diagnostic.Id))
                {
                    continue;
                }

                // Counted even when no thresholds exist, which is what lets the summary fall to
                // Info rather than NotRun.
                monthsPresent++;
                if (x < earliestDate) earliestDate = x;
                if (x > latestDate) latestDate = x;
                if (y > largestValue) largestValue = y;

                // Thresholds apply only when a pass threshold is configured; a fail threshold
                // alone is never scored.
                if (diagnostic.PassThreshold != null)
                {
                    if (x >= graceTimeStart)
                        continue;
                    // The lower fail test includes the threshold itself (y equal to fail is out of
                    // bounds), while the upper one is strict (y equal to overFail is not).
                    if (y <= failThreshold || y > overFailThreshold)
                    {
                        monthsOOB++;
                    }
                    else if (y >= passThreshold && y <= overPassThreshold)
                    {
                        monthsInLimits++;
                    }
                    else
                    {
                        monthsInProgress++;
                    }
                }
            }

            // Order sets precedence, so a single failing month outweighs any number of passing
            // ones.
            if (monthsOOB > 0)
                result.ResultSummary = ResultType.Failed;
            else if (monthsInProgress > 0)
                result.ResultSummary = ResultType.Warning;
            else if (monthsInLimits > 0)
                result.ResultSummary = ResultType.Passed;
            else if (monthsPresent > 0)
                result.ResultSummary = ResultType.Info;
            else
                result.ResultSummary = ResultType.NotRun;

            // Pads one month on each side so the first and last points are not drawn on the axis
            // edge. A single point at month M gives a range of M-1 to M+1.
            earliestDate = earliestDate.AddMonths(-1);
            latestDate = latestDate.AddMonths(1); //consider it inclusive

            // When no month was counted, the untouched initial values are still in place, and
            // after padding the earliest exceeds the latest; the swap puts them back in order.
            if (earliestDate > latestDate) // if we only have one value, need to swap
            {
                var x = latestDate;
                latestDate = earliestDate;
                earliestDate = x;
            }

            // The diagnostic-level values only ever widen, so after several institutions are
            // scored they cover every institution's data.
            if (diagnostic.FirstValue == null || diagnostic.FirstValue > earliestDate)
                diagnostic.FirstValue = earliestDate;
            if (diagnostic.LastValue == null || diagnostic.LastValue < latestDate)
                diagnostic.LastValue = latestDate;
            if (diagnostic.LargestValue == null || diagnostic.LargestValue < largestValue)
                diagnostic.LargestValue = largestValue;
        }
        /// <summary>
        /// Sets the chart's visible range and the vertical extents of the fail, warning, pass and
        /// optional over-warning and over-fail bands. With fail 0.8, pass 0.9 and upper bound 1.0,
        /// the bands are 0–0.8, 0.8–0.9 and 0.9–1.0. Adding over-pass 1.1, over-fail 1.2 and upper
        /// 1.5 ends the pass band at 1.1, with over-warning 1.1–1.2 and over-fail 1.2–1.5.
        /// </summary>
        public void GenerateLineChartBackgroundSeries(LineChartDiagnostic diagnostic, 
            LineChartDiagnosticResult result, DateTime rangeStart, DateTime rangeEnd, double largestValue = 0)
        {
            DateTime graceTimeStart = GetGraceTimeStart(diagnostic);

            // Falls back to the caller's largestValue when no upper Y bound is configured.
            double topLimit = diagnostic.UpperYBound ?? largestValue;
            double failingThreshold = diagnostic.FailThreshold ?? 0;
            double passingThreshold = diagnostic.PassThreshold ?? 0;

            double topSafeLimit = topLimit;
            double? topWarningLimit = null;
            double? topFailLimit = null;
            double? overLimit = null;

            // Upper bands exist only when an over-pass threshold is set. Otherwise the pass band
            // reaches the top limit, and the over bands end up zero through GetValueOrDefault.
            if (diagnostic.OverPassThreshold != null)
            {
                topSafeLimit = (double) diagnostic.OverPassThreshold;
                topWarningLimit = topSafeLimit;

                topFailLimit = diagnostic.OverFailThreshold ?? 0;
                overLimit = topLimit;
            }

            result.RangeLeft = rangeStart;
            result.RangeTop = topLimit;
            result.RangeRight = rangeEnd;

            // The grace band starts at the grace start date and always runs to the right edge of
            // the range.
            result.GraceLeft = graceTimeStart;
            result.GraceRight = rangeEnd;

            // Same condition ComputeResult uses for scoring, so bands appear only for diagnostics
            // that are actually scored.
            if (diagnostic.PassThreshold != null)
            {
                result.FailBottom = 0;
                result.FailTop = failingThreshold;
                result.WarningBottom = failingThreshold;
                result.WarningTop = passingThreshold;
                result.PassBottom = passingThreshold;
                result.PassTop = topSafeLimit;
                result.OverWarningBottom = topWarningLimit.GetValueOrDefault();
                result.OverWarningTop = topFailLimit.GetValueOrDefault();
                result.OverFailBottom = topFailLimit.GetValueOrDefault();
                result.OverFailTop = overLimit.GetValueOrDefault();
            }
            else
            {
                // Zero-height bands draw nothing, leaving only the range and grace area.
                result.FailBottom = 0;
                result.FailTop = 0;
                result.WarningBottom = 0;
                result.WarningTop = 0;
                result.PassBottom = 0;
                result.PassTop = 0;
                result.OverWarningBottom = 0;
                result.OverWarningTop = 0;
                result.OverFailBottom = 0;
                result.OverFailTop = 0;
            }
        }

        /// <summary>
        /// Returns the first day of the current month moved back by Grace_Months, treating null as
        /// zero. With a grace of 2, a date anywhere in month M gives the first day of M-2.
        /// </summary>
        DateTime GetGraceTimeStart(LineChartDiagnostic diagnostic)
        {
            DateTime currentMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            currentMonth.AddDays(-12);
            // The month arithmetic must be reassigned, because DateTime is immutable and AddMonths
            // returns a new value.
            currentMonth = currentMonth.AddMonths(-1 * diagnostic.Grace_Months.GetValueOrDefault());

            return currentMonth;
        }

        /// <summary>
        /// Returns the latest build id and start time for a line chart, preferring the
        /// constructor's bulk cache over a query.
        /// </summary>
        KeyValuePair<Guid, DateTime> LoadLineChartLatestBuild(LineChartDiagnostic input)
        {
            if (_lineBuildCache.ContainsKey(input.Id))
            {
                return _lineBuildCache[input.Id];
            }

            // If the query returns no row, the caller receives this default pair.
            var result = new KeyValuePair<Guid, DateTime>();

            using (SqlConnection con = new SqlConnection(_connectionString))
            {
                con.Open();

                SqlCommand cmd = con.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Eval.Diagnostics_LoadLineChartLatestBuild";

                cmd.Parameters.AddWithValue("@Diagnostic_LineChart_ID", input.Id);
                SqlDataReader reader = cmd.ExecuteReader();

                // Only the first row is read, so the procedure's row order decides which build
                // counts as latest.
                if (reader.Read())
                {
                    Guid buildId = (Guid) reader["Build_Event_ID"];
                    DateTime begunTime = (DateTime) reader["Execution_Start"];
                    result = new KeyValuePair<Guid, DateTime>(buildId, begunTime);
                }
            }

            return result;
        }

        /// <summary>
        /// Bulk-fills the line build cache with one query so later result loads skip per-diagnostic
        /// queries.
        /// </summary>
        void CacheLineBuilds()
        {
            try
            {
                using (SqlConnection con = new SqlConnection(_connectionString))
                {
                    con.Open();

                    SqlCommand cmd = con.CreateCommand();
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "Eval.Diagnostics_CacheLineBuilds";
                    SqlDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        int diagnosticId = (int) reader["Diagnostic_LineChart_ID"];
                        Guid buildId = (Guid) reader["Build_Event_ID"];
                        DateTime begin = (DateTime) reader["Execution_Start"];
                        // Dictionary.Add throws on a repeated diagnostic id; the catch below then
                        // keeps the rows cached so far.
                        _lineBuildCache.Add(diagnosticId, new KeyValuePair<Guid, DateTime>(buildId, begin));
                    }
                }

            }
            catch (Exception e)
            {
                // Any failure is logged and swallowed, so construction still succeeds and latest
                // builds are fetched one by one instead.
                CyvavikLogging.LogEvent("Failed to bulk load diagnostic builds", LogEventSeverity.Information, e, "DataDiagnostics");
            }
        }
        /// <summary>
        /// Loads one build's monthly points for an institution into a DateTime-keyed series. NULL
        /// values become NaN gaps, and points in excluded months are tagged for display when the
        /// diagnostic is affected.
        /// </summary>
        XyDataSeries<DateTime, double> LoadLineChartResultData(Guid buildId, Institution institution, bool isCovidAffectedDiagnostic = false)
        {
            XyDataSeries<DateTime, double> output = new XyDataSeries<DateTime, double>();

            using (SqlConnection con = new SqlConnection(_connectionString))
            {
                con.Open();

                SqlCommand cmd = con.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Eval.Diagnostics_LoadLineChartResults";

                cmd.Parameters.AddWithValue("@Build_Event_ID", buildId);
                cmd.Parameters.AddWithValue("@CYVAVIK_Institution_ID", institution.Id);
                SqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    DateTime x = (DateTime)reader["X_Value"];

                    double? y = null;
                    if (reader["Y_Value"] != DBNull.Value)
                        y = (double)reader["Y_Value"];

                    // Only affected diagnostics tag points, so the same month shows normally for
                    // every other diagnostic.
                    bool isCovidExcluded = false;
                    if (isCovidAffectedDiagnostic && CovidAffectedMonths.Contains(x))
                        isCovidExcluded = true;

                    // NaN keeps the month on the X axis without a value. The exclusion tag is
                    // attached only to real values.
                    if (y == null)
                        output.Append(x, double.NaN, new LineChartLabelPoint());
                    else
                        output.Append(x, (double)y, new LineChartLabelPoint {IsCovidExcluded = isCovidExcluded});

                }
            }

            return output;
        }

        /// <summary>
        /// Reads all attestations for one line chart and institution across builds; the optional
        /// comment is null when the column is NULL.
        /// </summary>
        private List<DiagnosticAttestation> LoadLineChartAttestations(LineChartDiagnostic input, Institution institution)
        {
            List<DiagnosticAttestation> history = new List<DiagnosticAttestation>();
            using (SqlConnection con = new SqlConnection(_connectionString))
            {
                con.Open();

                SqlCommand cmd = con.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Eval.Diagnostics_LoadLineChartAttestations";

                cmd.Parameters.AddWithValue("@Diagnostic_LineChart_ID", input.Id);
                cmd.Parameters.AddWithValue("@CYVAVIK_Institution_ID", institution.Id);

                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    Guid buildId = (Guid)reader["Build_Event_ID"];
                    string attestationValue = (string)reader["Attestation"];
                    string username = (string)reader["Username"];
                    DateTime timeAttested = (DateTime)reader["Time_Attested"];
                    string comment = null;
                    if (reader["Comment"] != DBNull.Value)
                        comment = (string)reader["Comment"];

                    history.Add(new DiagnosticAttestation(buildId, attestationValue, username, timeAttested, comment));
                }
            }

            return history;
        }

        /// <summary>
        /// Records an attestation for the result's build and institution.
        /// </summary>
        public void UpdateLineChartAttestation(Institution institution, DiagnosticResult result, string attestation, string comment)
        {
            using (SqlConnection con = new SqlConnection(_connectionString))
            {
                con.Open();

                SqlCommand cmd = con.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Eval.Diagnostics_UpdateLineChartAttestation";

                cmd.Parameters.AddWithValue("@CYVAVIK_Institution_ID", institution.Id);
                cmd.Parameters.AddWithValue("@Build_Event_ID", result.BuildId);
                cmd.Parameters.AddWithValue("@Attestation", attestation);
                // A null comment is sent as DBNull, because AddWithValue with a null value would
                // leave the parameter without a value.
                cmd.Parameters.AddWithValue("@Comment", comment == null ? (object)DBNull.Value  : comment);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Loads the cases behind one month's point. When every row has a 0 or 1 in at least one of
        /// its counts, numerators are shown as Yes/No instead of numbers.
        /// </summary>
        public List<CaseResult> LoadLineChartCases(LineChartDiagnostic diagnostic, Institution institution, DateTime month)
        {
            List<CaseResult> cases = new List<CaseResult>();
            using (SqlConnection con = new SqlConnection(_connectionString))
            {
                con.Open();

                SqlCommand cmd = con.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Eval.Diagnostics_LoadLineChartCases";
                // Timeout is in seconds, so this drill-down may run far longer than the default.
                cmd.CommandTimeout = 5000;

                cmd.Parameters.AddWithValue("@Diagnostic_LineChart_ID", diagnostic.Id);
                cmd.Parameters.AddWithValue("@CYVAVIK_Institution_ID", institution.Id);
                cmd.Parameters.AddWithValue("@Month_Group", month);

                SqlDataReader reader = cmd.ExecuteReader();

                bool dotFormat = true; // means the numerator or denomintor are x.str
                while (reader.Read())
                {
                    CaseResult result = new CaseResult();
                    result.CyvavikPatientId = (Guid)reader["CYVAVIK_Patient_ID"];
                    result.CyvavikCaseId = (Guid)reader["CYVAVIK_Case_ID"];

                    // Numbers are kept as strings so they can later be swapped for Yes/No text in
                    // place.
                    result.Numerator = ((int) reader["Numerator"]).ToString();
                    result.Denominator = ((int) reader["Denominator"]).ToString();

                    // ToString is used instead of a cast, so a NULL text column does not throw.
                    result.ProcedureText = reader["Procedure_Text"].ToString();
                    result.CaseTime = (DateTime)reader["AIMS_Scheduled_DT"];
                    result.Location = reader["Location_Text"].ToString();

                    // The flag clears only when both numerator and denominator fall outside 0 and
                    // 1. A row with numerator 3 and denominator 1 keeps it set.
                    if (result.Numerator != "0" && result.Numerator != "1" && result.Denominator != "0" && result.Denominator != "1")
                        dotFormat = false;

                    // The match is computed on the raw numbers before any Yes/No rewrite, so
                    // numerator 1 over denominator 1 matches and is then shown as "Yes".
                    if (diagnostic.MatchHighlightingEnabled)
                    {
                        result.IsMatch = (result.Numerator == result.Denominator);
                    }
                    else
                    {
                        // Null means highlighting is off, as distinct from a false non-match.
                        result.IsMatch = null;
                    }

                    cases.Add(result);
                }

                if (dotFormat)
                {
                    foreach (CaseResult result in cases)
                    {
                        // Every value other than "1" becomes "No", including any count above 1 on
                        // a row that kept the flag set through its denominator.
                        if (result.Numerator == "1")
                            result.Numerator = "Yes";
                        else
                            result.Numerator = "No";
                    }
                }
            }

            return cases;
        }

        #endregion
        #region Diag Scatters

        /// <summary>
        /// Reads bar-chart definitions; only the common fields and the bar id are loaded.
        /// </summary>
        private List<BarChartDiagnostic> LoadBarChartsDiagnostics()
        {
            List<BarChartDiagnostic> input = new List<BarChartDiagnostic>();

            using (SqlConnection con = new SqlConnection(_connectionString))
            {
                con.Open();

                SqlCommand cmd = con.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Eval.Diagnostics_LoadBarCharts";

                SqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    BarChartDiagnostic output = new BarChartDiagnostic();
                    LoadCommonDiagnosticFields(output, reader);
                    output.Id = (int)reader["Diagnostic_BarChart_ID"];

                    input.Add(output);
                }
            }


            return input;
        }

        /// <summary>
        /// Returns the latest bar-chart build and start time. Unlike line charts this is always
        /// queried, and the default pair is returned when no row comes back.
        /// </summary>
        KeyValuePair<Guid, DateTime> LoadBarChartLatestBuild(BarChartDiagnostic input)
        {
            var result = new KeyValuePair<Guid, DateTime>();

            using (SqlConnection con = new SqlConnection(_connectionString))
            {
                con.Open();

                SqlCommand cmd = con.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Eval.Diagnostics_LoadBarChartLatestBuild";

                cmd.Parameters.AddWithValue("@Diagnostic_BarChart_ID", input.Id);
                SqlDataReader reader = cmd.ExecuteReader();

                if (reader.Read())
                {
                    Guid buildId = (Guid)reader["Build_Event_ID"];
                    DateTime begunTime = (DateTime)reader["Execution_Start"];
                    result = new KeyValuePair<Guid, DateTime>(buildId, begunTime);
                }
            }

            return result;
        }
        /// <summary>
        /// Loads one build's bars as sequential X positions 0, 1, 2, …, with each bar's text label
        /// stored in the point's metadata. NULL values become NaN.
        /// </summary>
        XyDataSeries<double, double> LoadBarChartResultData(Guid buildId, Institution institution)
        {
            XyDataSeries<double, double> output = new XyDataSeries<double, double>();

            using (SqlConnection con = new SqlConnection(_connectionString))
            {
                con.Open();

                SqlCommand cmd = con.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Eval.Diagnostics_LoadBarChartResults";

                cmd.Parameters.AddWithValue("@Build_Event_ID", buildId);
                cmd.Parameters.AddWithValue("@CYVAVIK_Institution_ID", institution.Id);
                SqlDataReader reader = cmd.ExecuteReader();

                // Bars are positioned by row order, so the procedure's ordering decides
                // left-to-right placement.
                int i = 0;
                while (reader.Read())
                {
                    var x = (string)reader["X_Value"];

                    double? y = null;
                    if (reader["Y_Value"] != DBNull.Value)
                        y = (double)reader["Y_Value"];

                    if (y == null)
                        output.Append(i, double.NaN, new BarChartLabelPoint(x));
                    else
                        output.Append(i, (double)y, new BarChartLabelPoint(x));

                    i++;
                }
            }

            return output;
        }
        /// <summary>
        /// Reads all attestations for one bar chart and institution across builds, in the same
        /// shape as the line-chart version.
        /// </summary>
        private List<DiagnosticAttestation> LoadBarChartAttestations(BarChartDiagnostic
            input, Institution institution)
        {
            List<DiagnosticAttestation> history = new List<DiagnosticAttestation>();
            using (SqlConnection con = new SqlConnection(_connectionString))
            {
                con.Open();

                SqlCommand cmd = con.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Eval.Diagnostics_LoadBarChartAttestations";

                cmd.Parameters.AddWithValue("@Diagnostic_BarChart_ID", input.Id);
                cmd.Parameters.AddWithValue("@CYVAVIK_Institution_ID", institution.Id);

                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    Guid buildId = (Guid)reader["Build_Event_ID"];
                    string attestationValue = (string)reader["Attestation"];
                    string username = (string)reader["Username"];
                    DateTime timeAttested = (DateTime)reader["Time_Attested"];
                    string comment = null;
                    if (reader["Comment"] != DBNull.Value)
                        comment = (string)reader["Comment"];

                    history.Add(new DiagnosticAttestation(buildId, attestationValue, username, timeAttested, comment));
                }
            }

            return history;
        }

        /// <summary>
        /// Returns the result for an institution, loading and storing it in the diagnostic's
        /// Results on first use so later calls reuse it. A diagnostic of neither chart type adds
        /// nothing, and the final lookup then throws KeyNotFoundException.
        /// </summary>
        internal DiagnosticResult LoadResults(Diagnostic d, Institution institution)
        {
            if (!d.Results.ContainsKey(institution))
            {
                if (d is BarChartDiagnostic)
                {
                    BarChartDiagnosticResult result = LoadBarChartResult(d as BarChartDiagnostic, institution);
                    d.Results.Add(institution, result);
                }
                else if (d is LineChartDiagnostic)
                {
                    LineChartDiagnosticResult result = LoadLineChartResult(d as LineChartDiagnostic, institution);
                    d.Results.Add(institution, result);
                }
            }

            return d.Results[institution];
        }

        /// <summary>
        /// Builds a bar-chart result for one institution from the latest or the given build, maps
        /// each bar position to its label, and marks the summary Info when there is data.
        /// </summary>
        public BarChartDiagnosticResult LoadBarChartResult(BarChartDiagnostic d, Institution institution, Guid? buildId = null)
        {
            BarChartDiagnosticResult output = new BarChartDiagnosticResult();

            if (buildId == null)
            {
                var kvp = LoadBarChartLatestBuild(d);
                output.BuildId = kvp.Key;
                // Bar results show only the date of the build, whereas line results include the
                // time.
                output.LastExecuted = kvp.Value.ToShortDateString();
            }
            else
            {
                output.BuildId = buildId.Value;
                output.LastExecuted = "Unknown";
            }

            output.Data = LoadBarChartResultData(output.BuildId, institution);
            // Labels are keyed by the numeric X position assigned in LoadBarChartResultData, so
            // the chart can look up text per bar.
            for (int i = 0; i < output.Data.XValues.Count; i++)
            {
                output.Labels.Add(output.Data.XValues[i], (output.Data.Metadata[i] as BarChartLabelPoint)?.Label);

            }
            if (output.Data.Count > d.LastValue)
                d.LastValue = output.Data.Count;

            // Stops at the first row. With no rows, the summary keeps the result type's default.
            for (int i = 0; i < output.Data.YValues.Count; i++)
            {
                if (output.Data.YValues[i] != null)
                {
                    output.ResultSummary = ResultType.Info;
                    break;
                }
            }

            return output;
        }

        /// <summary>
        /// Records a bar-chart attestation; a null comment becomes DBNull as in the line-chart
        /// version.
        /// </summary>
        public void UpdateBarChartAttestation(Institution institution, DiagnosticResult result, string attestation, string comment)
        {
            using (SqlConnection con = new SqlConnection(_connectionString))
            {
                con.Open();

                SqlCommand cmd = con.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Eval.Diagnostics_UpdateBarChartAttestation";

                cmd.Parameters.AddWithValue("@CYVAVIK_Institution_ID", institution.Id);
                cmd.Parameters.AddWithValue("@Build_Event_ID", result.BuildId);
                cmd.Parameters.AddWithValue("@Attestation", attestation);
                cmd.Parameters.AddWithValue("@Comment", comment == null ? (object)DBNull.Value : comment);

                cmd.ExecuteNonQuery();
            }
        }

        #endregion

        #region Utility

        /// <summary>
        /// Returns null for NULL, otherwise reads through the typed getter, which requires the
        /// column to be a floating-point value on the reader side.
        /// </summary>
        double? GetNullableDouble(SqlDataReader reader, string column)
        {
            if (reader[column] == DBNull.Value)
                return null;
            else return reader.GetDouble(reader.GetOrdinal(column));
        }

        /// <summary>
        /// Returns null for NULL, otherwise reads through GetInt32, which requires an int column.
        /// </summary>
        int? GetNullableInt(SqlDataReader reader, string column)
        {
            if (reader[column] == DBNull.Value)
                return null;
            else return reader.GetInt32(reader.GetOrdinal(column));
        }

        /// <summary>
        /// Fills fields shared by both chart types. Module and priority are resolved against the
        /// cached lists and end up null when no id matches.
        /// </summary>
        void LoadCommonDiagnosticFields(Diagnostic input, SqlDataReader reader)
        {
            var moduleId = (int)reader["Diagnostic_Module_ID"];
            // Find on a null cache throws, which is why modules and priorities must be loaded
            // first.
            input.Module = _moduleCache.Find(m => m.Id == moduleId);

            var priorityId = (int)reader["Diagnostic_Priority_ID"];
            input.Priority = _priorityCache.Find(p => p.Id == priorityId);

            input.ShortName = (string)reader["Short_Display_Name"];
            input.DisplayName = (string)reader["Long_Display_Name"];
            input.Description = (string)reader["Description"];
            // Trimming and replacing newline-plus-four-spaces removes one indent level, so
            // "SELECT\n    a" becomes "SELECT\na".
            if (reader["Query_Text"] != DBNull.Value)
                input.QueryText = ((string)reader["Query_Text"]).Trim().Replace("\n    ", "\n");
        }

        /// <summary>
        /// Case-insensitive scan of the reader's field names, used to detect optional columns
        /// without triggering the indexer's exception.
        /// </summary>
        bool HasColumn(SqlDataReader reader, string column)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                if (reader.GetName(i).Equals(column, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }

            return false;
        }


        #endregion
    }




}
