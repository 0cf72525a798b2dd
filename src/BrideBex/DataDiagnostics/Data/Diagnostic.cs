using BrideBex.DataDiagnostics.Helpers;
using System;
using System.Collections.Generic;

namespace BrideBex.DataDiagnostics.Data
{
    /// <summary>
    /// A diagnostic definition with its results per institution. Diagnostics sort worst result
    /// first (no result last), then by priority, then by display name.
    /// </summary>
    public abstract class Diagnostic : NotificationObject, IComparable
    {
        private DiagnosticResult _currentResult;

        public int Id { get; set; }
        public Module Module { get; set; }
        public DiagnosticPriority Priority { get; set; }
        public string ShortName { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string QueryText { get; set; }

        /// <summary>
        /// Null until the query text has been parsed.
        /// </summary>
        public List<CyvavikConceptSubset> ConceptSubsets { get; set; }

        public Dictionary<Institution, DiagnosticResult> Results { get; } = new Dictionary<Institution, DiagnosticResult>();

        /// <summary>
        /// The result for the selected institution; the list items show its summary.
        /// </summary>
        public DiagnosticResult CurrentResult
        {
            get { return _currentResult; }
            set
            {
                _currentResult = value;
                RaisePropertyChanged("CurrentResult");
            }
        }

        public int CompareTo(object obj)
        {
            Diagnostic other = (Diagnostic)obj;
            int byResult = (CurrentResult == null ? int.MaxValue : (int)CurrentResult.ResultSummary).CompareTo(other.CurrentResult == null ? int.MaxValue : (int)other.CurrentResult.ResultSummary);
            if (byResult != 0)
                return byResult;
            int byPriority = Priority.Id.CompareTo(other.Priority.Id);
            if (byPriority != 0)
                return byPriority;
            return string.Compare(DisplayName, other.DisplayName, StringComparison.CurrentCulture);
        }
    }

    public class LineChartDiagnostic : Diagnostic
    {
        public bool IsPercentage { get; set; }
        public double? LowerYBound { get; set; }
        public double? UpperYBound { get; set; }
        public double? FailThreshold { get; set; }
        public double? PassThreshold { get; set; }
        public double? OverFailThreshold { get; set; }
        public double? OverPassThreshold { get; set; }
        public int? Grace_Months { get; set; }
        public bool CaseDrillDownEnabled { get; set; }
        public bool MatchHighlightingEnabled { get; set; }
        public string NumeratorLabel { get; set; }
        public string DenominatorLabel { get; set; }

        /// <summary>
        /// The span and top of every result computed so far; they only widen.
        /// </summary>
        public DateTime? FirstValue { get; set; }
        public DateTime? LastValue { get; set; }
        public double? LargestValue { get; set; }
    }

    public class BarChartDiagnostic : Diagnostic
    {
        /// <summary>
        /// The largest bar count of any result loaded so far.
        /// </summary>
        public int LastValue { get; set; }
    }
}
