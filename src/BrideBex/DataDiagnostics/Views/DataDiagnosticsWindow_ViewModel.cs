/*
 * Backs a diagnostics window: it filters a shared list of diagnostics into DisplayedDiagnostics by
 * module, search text and priority, result and attestation toggles, tallying per-category counts
 * as it goes, and sets the SciChart axis ranges for the selected diagnostic. Choosing an
 * institution clears every result and reloads them one diagnostic at a time on background tasks
 * through the DiagnosticDbAccessor, widening the shared EarliestValue/LatestValue date limits and
 * adding to the counts as each result arrives. Choosing a diagnostic first commits the attestation
 * of the outgoing one, then swaps the chart control, recomputes ranges and lazily loads subsets
 * and attestations. Attestation comments and search text are debounced by one-shot timers that
 * restart on every change.
 */
using BrideBex.DataDiagnostics.Data;
using BrideBex.DataDiagnostics.Helpers;
using BrideBex.DataDiagnostics.Logic;
using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace BrideBex.DataDiagnostics.Views
{
    /// <summary>
    /// View model bound by the window; every setter raises change notifications by name, and
    /// several setters also trigger work (reloads, filtering, attestation commits), so assigning a
    /// property here is rarely a plain store.
    /// </summary>
    public class DataDiagnosticsWindow_ViewModel : NotificationObject
    {
        private bool _institutionLoading = false;

        private DiagnosticDbAccessor _dbAccessor;
        private ObservableCollection<Diagnostic> _diagnostics;
        /// <summary>
        /// One-shot debounce for attestation commits: restarted by each DisplayedComment change, so
        /// a commit happens 1000 ms after the last edit rather than on every keystroke.
        /// </summary>
        private System.Timers.Timer _updateCommentTimer;
        /// <summary>
        /// One-shot debounce for searching: restarted by each SearchString change, so Filter runs
        /// 500 ms after typing stops.
        /// </summary>
        private System.Timers.Timer _searchTimer;
        /// <summary>
        /// Both chart controls are built once in the constructor and reused; SelectedDiagnostic
        /// switches DisplayedControl between these two instances instead of creating new controls.
        /// </summary>
        public LineChartDiagnosticControl _lineChart;
        private BarChartDiagnosticControl _barChart;

        //Constructors
        public DataDiagnosticsWindow_ViewModel(DiagnosticDbAccessor accessor)
        {
            _dbAccessor = accessor;
            // All filter toggles start on except ShowExtraneous, so priority id 5 diagnostics are
            // hidden until the user asks for them.
            _showRequired = true;
            _showHighPriority = true;
            _showMediumPriority = true;
            _showLowPriority = true;
            _showExtraneous = false;
            _showFailed = true;
            _showNoResult = true;
            _showWarning = true;
            _showPassed = true;
            _showMissingAttestation = true;
            _showAccurateAttestation = true;
            _showNotContributingAttestation = true;
            _showNotAccurateAttestation = true;
            // Export stays off until ChangeInstitution has finished loading results for an
            // institution.
            _exportEnabled = false;

            // These titles double as the stored attestation values: the counters and Filter
            // compare CurrentAttestation.Attestation to them by string equality, and
            // UpdateDisplayedAttestation finds the option by Title, so option titles and these
            // fields must stay identical.
            _accurateAttestation = "Data Accurately Represented";
            _notAccurateAttestation = "Data Not Accurately Represented";
            _notContributingAttestation = "Not Contributing Data";

            _lineChart = new LineChartDiagnosticControl();
            _barChart = new BarChartDiagnosticControl();

            _attestationOptions = new List<DiagnosticAttestationOption>();
            _attestationOptions.Add(new DiagnosticAttestationOption(_accurateAttestation, "The results of this diagnostic accurately represents the data from our documentation systems."));
            _attestationOptions.Add(new DiagnosticAttestationOption(_notAccurateAttestation, "The results of this diagnostic are not representative of documentation and needs to be corrected."));
            _attestationOptions.Add(new DiagnosticAttestationOption(_notContributingAttestation, "We are unable to contribute data for this content area."));

            // AutoReset is false so each Start gives exactly one Elapsed; the handlers also Stop
            // the timer before acting.
            _updateCommentTimer = new System.Timers.Timer(1000);
            _updateCommentTimer.Elapsed += UpdateCommentTimer_Elapsed;
            _updateCommentTimer.AutoReset = false;

            _searchTimer = new System.Timers.Timer(500);
            _searchTimer.Elapsed += SearchTimer_Elapsed;
            _searchTimer.AutoReset = false;

            // Zero-width placeholder range at the current time until UpdateRangeLimits widens it
            // from loaded line-chart diagnostics.
            ChartXRange = new DateRange(DateTime.Now, DateTime.Now);

            LabelProvider = new CategoryLabelProvider();
        }

        //Properties
        public DateTime? EarliestValue { get; set; }
        /// <summary>
        /// EarliestValue (above) and LatestValue hold the smallest FirstValue and largest LastValue
        /// of line-chart diagnostics seen so far; within this class they are never reset, so
        /// switching institutions only widens them.
        /// </summary>
        public DateTime? LatestValue { get; set; }
        public CategoryLabelProvider LabelProvider
        {
            get { return _labelProvider; }
            set { _labelProvider = value; }
        }
        public DiagnosticDbAccessor DbAccessor
        {
            get { return _dbAccessor; }
            set { _dbAccessor = value; }
        }
        /// <summary>
        /// Also raises InstitutionsEnabled because that computed getter reads this list.
        /// </summary>
        public List<Institution> Institutions
        {
            get { return _institutions; }
            set
            {
                _institutions = value;
                RaisePropertyChanged("Institutions");
                RaisePropertyChanged("InstitutionsEnabled");
            }
        }
        public List<CyvavikLocation> Hospitals
        {
            get { return _hospitals; }
            set
            {
                _hospitals = value;
                RaisePropertyChanged("Hospitals");
            }
        }
        public List<Module> Modules
        {
            get { return _modules; }
            set
            {
                _modules = value;
                RaisePropertyChanged("Modules");
            }
        }
        public UserControl DisplayedControl
        {
            get { return _displayedControl; }
            set
            {
                _displayedControl = value;
                RaisePropertyChanged("DisplayedControl");
            }
        }
        public List<DiagnosticAttestationOption> AttestationOptions
        {
            get { return _attestationOptions; }
            set
            {
                _attestationOptions = value;
                RaisePropertyChanged("AttestationOptions");
            }
        }
        /// <summary>
        /// Also raises DefinitionsLoaded, which is true as soon as this collection is non-null.
        /// </summary>
        public ObservableCollection<Diagnostic> Diagnostics
        {
            get { return _diagnostics; }
            set
            {
                _diagnostics = value;
                RaisePropertyChanged("Diagnostics");
                RaisePropertyChanged("DefinitionsLoaded");
            }
        }
        public ObservableCollection<Diagnostic> DisplayedDiagnostics
        {
            get { return _displayedDiagnostics; }
            set
            {
                _displayedDiagnostics = value;
                RaisePropertyChanged("DisplayedDiagnostics");
            }
        }
        /// <summary>
        /// Every assignment runs ChangeInstitution, which wipes all loaded results and reloads
        /// them; QuietSetSelectedInstitution sets the value without that reload or any
        /// notification.
        /// </summary>
        public Institution SelectedInstitution
        {
            get { return _selectedInstitution; }
            set
            {
                _selectedInstitution = value;
                RaisePropertyChanged("SelectedInstitution");
                ChangeInstitution();
            }
        }
        public CyvavikLocation SelectedHospital
        {
            get { return _selectedHospital; }
            set
            {
                _selectedHospital = value;
                RaisePropertyChanged("SelectedHospital");
            }
        }
        /// <summary>
        /// Each assignment writes straight through to the database via CommitAttestation;
        /// UpdateDisplayedAttestation sets the backing field instead so showing a stored
        /// attestation does not save it again.
        /// </summary>
        public DiagnosticAttestationOption SelectedAttestationOption
        {
            get { return _selectedAttestationOption; }
            set
            {
                _selectedAttestationOption = value;
                RaisePropertyChanged("SelectedAttestationOption");

                CommitAttestation();
            }
        }
        public IRange ChartXRange
        {
            get { return _chartXRange; }
            set
            {
                _chartXRange = value;
                RaisePropertyChanged("ChartXRange");
            }
        }
        public DoubleRange ChartBarXRange
        {
            get { return _chartBarXRange; }
            set
            {
                _chartBarXRange = value;
                RaisePropertyChanged("ChartBarXRange");
            }
        }
        public IRange ChartYRange
        {
            get { return _chartYRange; }
            set
            {
                _chartYRange = value;
                RaisePropertyChanged("ChartYRange");
            }
        }
        /// <summary>
        /// Order matters here: the pending attestation is committed and the comment timer stopped
        /// while the old diagnostic is still selected, so an edit in progress is saved against the
        /// diagnostic it was made on and a later timer tick cannot write it onto the new one.
        /// </summary>
        public Diagnostic SelectedDiagnostic
        {
            get { return _selectedDiagnostic; }
            set
            {
                CommitAttestation();
                _updateCommentTimer.Stop();

                _selectedDiagnostic = value;
                // Exact type comparison: a null selection or any other type leaves
                // DisplayedControl as it was.
                if (_selectedDiagnostic != null && _selectedDiagnostic.GetType() == typeof(LineChartDiagnostic))
                {
                    DisplayedControl = _lineChart;
                }
                else if (_selectedDiagnostic != null && _selectedDiagnostic.GetType() == typeof(BarChartDiagnostic))
                {
                    DisplayedControl = _barChart;
                }
                // A chart point belongs to the previous diagnostic's chart, so it is cleared; that
                // also refreshes the case-list header and enable state.
                SelectedPoint = null;
                DisplayedResult = _selectedDiagnostic?.CurrentResult;
                UpdateXRange();
                UpdateYRange();
                // LoadDiagnosticSubset and UpdateDisplayedAttestation are async void and return at
                // their first await, so the notifications below run before their loads finish;
                // each raises SelectedDiagnostic again when its data arrives.
                LoadDiagnosticSubset();
                UpdateDisplayedAttestation();
                RaisePropertyChanged("DisplayedControl");
                RaisePropertyChanged("LineChartVisible");
                RaisePropertyChanged("BarChartVisible");

                RaisePropertyChanged("SelectedDiagnostic");
                RaisePropertyChanged("DisplayNumerator");
                RaisePropertyChanged("DisplayDenominator");
                RaisePropertyChanged("DisplayedResult");
            }
        }
        public bool InstitutionLoading
        {
            get { return _institutionLoading; }
            set
            {
                _institutionLoading = value;
                RaisePropertyChanged("InstitutionLoading");
            }
        }
        /// <summary>
        /// Held as object because it comes from the chart; loadCaseWorker_DoWork casts it to
        /// DateTime, so for line charts it must be the point's date.
        /// </summary>
        public object SelectedPoint
        {
            get { return _selectedPoint; }
            set
            {
                _selectedPoint = value;
                RaisePropertyChanged("SelectedPoint");
                RaisePropertyChanged("OpenCaseListHeader");
                RaisePropertyChanged("OpenCaseListIsEnabled");
            }
        }
        /// <summary>
        /// Restarting the timer on each change means CommitAttestation runs 1 s after the last
        /// edit; code that sets this only to display a stored comment stops the timer right
        /// afterwards.
        /// </summary>
        public string DisplayedComment
        {
            get { return _displayedComment; }
            set
            {
                _displayedComment = value;
                RaisePropertyChanged("DisplayedComment");

                _updateCommentTimer.Stop();
                _updateCommentTimer.Start();
            }
        }
        public int RequiredCount
        {
            get { return _requiredCount; }
            set
            {
                _requiredCount = value;
                RaisePropertyChanged("RequiredCount");
            }
        }
        public int HighPriorityCount
        {
            get { return _highPriorityCount; }
            set
            {
                _highPriorityCount = value;
                RaisePropertyChanged("HighPriorityCount");
            }
        }
        public int MediumPriorityCount
        {
            get { return _mediumPriorityCount; }
            set
            {
                _mediumPriorityCount = value;
                RaisePropertyChanged("MediumPriorityCount");
            }
        }
        public int LowPriorityCount
        {
            get { return _lowPriorityCount; }
            set
            {
                _lowPriorityCount = value;
                RaisePropertyChanged("LowPriorityCount");
            }
        }
        public int ExtraneousCount
        {
            get { return _extraneousCount; }
            set
            {
                _extraneousCount = value;
                RaisePropertyChanged("ExtraneousCount");
            }
        }
        public int FailedCount
        {
            get { return _failedCount; }
            set
            {
                _failedCount = value;
                RaisePropertyChanged("FailedCount");
            }
        }
        public int WarningCount
        {
            get { return _warningCount; }
            set
            {
                _warningCount = value;
                RaisePropertyChanged("WarningCount");
            }
        }
        public int PassedCount
        {
            get { return _passedCount; }
            set
            {
                _passedCount = value;
                RaisePropertyChanged("PassedCount");
            }
        }
        public int NoResultCount
        {
            get { return _noResultCount; }
            set
            {
                _noResultCount = value;
                RaisePropertyChanged("NoResultCount");
            }
        }
        public int AccurateAttestationCount
        {
            get { return _accurateAttestationCount; }
            set
            {
                _accurateAttestationCount = value;
                RaisePropertyChanged("AccurateAttestationCount");
            }
        }
        public int NotAccurateAttestationCount
        {
            get { return _notAccurateAttestationCount; }
            set
            {
                _notAccurateAttestationCount = value;
                RaisePropertyChanged("NotAccurateAttestationCount");
            }
        }
        public int NotContributingAttestationCount
        {
            get { return _notContributingAttestationCount; }
            set
            {
                _notContributingAttestationCount = value;
                RaisePropertyChanged("NotContributingAttestationCount");
            }
        }
        public int MissingAttestationCount
        {
            get { return _missingAttestationCount; }
            set
            {
                _missingAttestationCount = value;
                RaisePropertyChanged("MissingAttestationCount");
            }
        }
        /// <summary>
        /// A non-null list is what makes ShowCaseSelection true, hence the second notification.
        /// </summary>
        public List<CaseResult> CaseSelectionList
        {
            get { return _caseSelectionList; }
            set
            {
                _caseSelectionList = value;
                RaisePropertyChanged("CaseSelectionList");
                RaisePropertyChanged("ShowCaseSelection");
            }
        }
        public int CaseSelectionPassCount
        {
            get { return _caseSelectionPassCount; }
            set
            {
                _caseSelectionPassCount = value;
                RaisePropertyChanged("CaseSelectionPassCount");
            }
        }
        public CaseResult SelectedCase
        {
            get { return _selectedCase; }
            set
            {
                _selectedCase = value;
                RaisePropertyChanged("SelectedCase");
                RaisePropertyChanged("OpenCaseEnabled");
            }
        }
        public bool ShowCaseSelectionBox
        {
            get { return _showCaseSelectionBox; }
            set
            {
                _showCaseSelectionBox = value;
                RaisePropertyChanged("ShowCaseSelectionBox");
            }
        }
        /// <summary>
        /// Refilters immediately; QuietSetSelectedModule sets the value without filtering.
        /// </summary>
        public Module SelectedModule
        {
            get { return _selectedModule; }
            set
            {
                _selectedModule = value;
                RaisePropertyChanged("SelectedModule");
                Filter();
            }
        }
        /// <summary>
        /// Each Show* toggle below refilters immediately so the list and the staged counts follow
        /// the checkboxes.
        /// </summary>
        public bool ShowRequired
        {
            get { return _showRequired; }
            set
            {
                _showRequired = value;
                RaisePropertyChanged("ShowRequired");
                Filter();
            }
        }
        public bool ShowHighPriority
        {
            get { return _showHighPriority; }
            set
            {
                _showHighPriority = value;
                RaisePropertyChanged("ShowHighPriority");
                Filter();
            }
        }
        public bool ShowMediumPriority
        {
            get { return _showMediumPriority; }
            set
            {
                _showMediumPriority = value;
                RaisePropertyChanged("ShowMediumPriority");
                Filter();
            }
        }
        public bool ShowLowPriority
        {
            get { return _showLowPriority; }
            set
            {
                _showLowPriority = value;
                RaisePropertyChanged("ShowLowPriority");
                Filter();
            }
        }
        public bool ShowExtraneous
        {
            get { return _showExtraneous; }
            set
            {
                _showExtraneous = value;
                RaisePropertyChanged("ShowExtraneous");
                Filter();
            }
        }
        public bool ShowPassed
        {
            get { return _showPassed; }
            set
            {
                _showPassed = value;
                RaisePropertyChanged("ShowPassed");
                Filter();
            }
        }
        public bool ShowWarning
        {
            get { return _showWarning; }
            set
            {
                _showWarning = value;
                RaisePropertyChanged("ShowWarning");
                Filter();
            }
        }
        public bool ShowFailed
        {
            get { return _showFailed; }
            set
            {
                _showFailed = value;
                RaisePropertyChanged("ShowFailed");
                Filter();
            }
        }
        public bool ShowNoResult
        {
            get { return _showNoResult; }
            set
            {
                _showNoResult = value;
                RaisePropertyChanged("ShowNoResult");
                Filter();
            }
        }
        public bool ShowAccurateAttestation
        {
            get { return _showAccurateAttestation; }
            set
            {
                _showAccurateAttestation = value;
                RaisePropertyChanged("ShowAccurateAttestation");
                Filter();
            }
        }
        public bool ShowNotAccurateAttestation
        {
            get { return _showNotAccurateAttestation; }
            set
            {
                _showNotAccurateAttestation = value;
                RaisePropertyChanged("ShowNotAccurateAttestation");
                Filter();
            }
        }
        public bool ShowNotContributingAttestation
        {
            get { return _showNotContributingAttestation; }
            set
            {
                _showNotContributingAttestation = value;
                RaisePropertyChanged("ShowNotContributingAttestation");
                Filter();
            }
        }
        public bool ShowMissingAttestation
        {
            get { return _showMissingAttestation; }
            set
            {
                _showMissingAttestation = value;
                RaisePropertyChanged("ShowMissingAttestation");
                Filter();
            }
        }
        public bool ExportEnabled
        {
            get { return _exportEnabled; }
            set
            {
                _exportEnabled = value;
                RaisePropertyChanged("ExportEnabled");
            }
        }
        /// <summary>
        /// Filtering is deferred to SearchTimer_Elapsed, 500 ms after the last change.
        /// </summary>
        public string SearchString
        {
            get { return _searchString; }
            set
            {
                _searchString = value;
                RaisePropertyChanged("SearchString");

                _searchTimer.Stop();
                _searchTimer.Start();
            }
        }
        public DiagnosticResult DisplayedResult
        {
            get { return _displayedResult; }
            set
            {
                _displayedResult = value;
                RaisePropertyChanged("DisplayedResult");
            }
        }

        //Computed and other general UI bindings
        public bool DefinitionsLoaded
        {
            get { return _diagnostics != null; }
        }
        public bool InstitutionsEnabled
        {
            get
            {
                // More than one institution is needed before the selector is enabled; with one or
                // none there is nothing to choose.
                return Institutions != null && Institutions.Count > 1;
            }
        }
        public bool DisplayNumerator
        {
            get
            {
                // True only for a line-chart diagnostic with a non-blank numerator label; bar
                // charts and no selection give false.
                return (SelectedDiagnostic is LineChartDiagnostic ? !String.IsNullOrWhiteSpace(((LineChartDiagnostic)SelectedDiagnostic).NumeratorLabel) : false);
            }
        }
        public bool DisplayDenominator
        {
            get
            {
                return (SelectedDiagnostic is LineChartDiagnostic ? !String.IsNullOrWhiteSpace(((LineChartDiagnostic)SelectedDiagnostic).DenominatorLabel) : false);
            }
        }
        public bool OpenCaseListIsEnabled
        {
            get
            {
                // Requires a chosen point on a line-chart diagnostic whose case drill-down is
                // switched on.
                if (SelectedPoint != null && SelectedDiagnostic != null && SelectedDiagnostic.GetType() == typeof(LineChartDiagnostic) && ((LineChartDiagnostic)SelectedDiagnostic).CaseDrillDownEnabled)
                {
                    return true;
                }
                return false;
            }
        }
        public string OpenCaseListHeader
        {
            get
            {
                // Checks run in this order so the reason shown is the most basic one: e.g. a
                // bar-chart diagnostic with a point selected still reads "not available", and a
                // drill-down line chart with no point asks for a point.
                if (SelectedDiagnostic != null && SelectedDiagnostic.GetType() == typeof(LineChartDiagnostic) && !((LineChartDiagnostic)SelectedDiagnostic).CaseDrillDownEnabled)
                {
                    return "Case drill-down is not available";
                }
                else if (SelectedDiagnostic != null && SelectedDiagnostic.GetType() != typeof(LineChartDiagnostic))
                {
                    return "Case drill-down is not available";
                }
                else if (SelectedPoint == null)
                {
                    return "Open case list for selected month\n(Select a point to enable case listing)";
                }
                return "Open case list for selected month";
            }
        }
        public bool ShowCaseSelection
        {
            get { return CaseSelectionList != null; }
        }
        public bool OpenCaseEnabled
        {
            // A case whose CyvavikCaseId is Guid.Empty cannot be opened even when selected.
            get { return SelectedCase != null && SelectedCase.CyvavikCaseId != Guid.Empty; }
        }

        //Filtered counts
        public void ResetDiagnosticCounts()
        {
            // Goes through the properties, not the fields, so the filter panel sees each count
            // return to zero.
            RequiredCount = 0;
            HighPriorityCount = 0;
            MediumPriorityCount = 0;
            LowPriorityCount = 0;
            ExtraneousCount = 0;
            FailedCount = 0;
            WarningCount = 0;
            PassedCount = 0;
            NoResultCount = 0;
            MissingAttestationCount = 0;
            AccurateAttestationCount = 0;
            NotAccurateAttestationCount = 0;
            NotContributingAttestationCount = 0;
        }
        public void PriorityCounts_Add(Diagnostic d)
        {
            // Priority ids 1 to 5 map to Required, High, Medium, Low and Extraneous; any other id
            // is left uncounted.
            switch (d.Priority.Id)
            {
                case 1: RequiredCount++;
                    break;
                case 2:
                    HighPriorityCount++;
                    break;
                case 3:
                    MediumPriorityCount++;
                    break;
                case 4:
                    LowPriorityCount++;
                    break;
                case 5:
                    ExtraneousCount++;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Exact inverse of PriorityCounts_Add, so an add and a subtract for the same unchanged
        /// diagnostic cancel.
        /// </summary>
        public void PriorityCounts_Subtract(Diagnostic d)
        {
            switch (d.Priority.Id)
            {
                case 1:
                    RequiredCount--;
                    break;
                case 2:
                    HighPriorityCount--;
                    break;
                case 3:
                    MediumPriorityCount--;
                    break;
                case 4:
                    LowPriorityCount--;
                    break;
                case 5:
                    ExtraneousCount--;
                    break;
                default:
                    break;
            }
        }

        public void ResultCounts_Add(Diagnostic d)
        {
            // A diagnostic with no result falls into no result bucket at all.
            if (d.CurrentResult == null)
                return;

            switch (d.CurrentResult.ResultSummary)
            {
                case ResultType.Failed:
                    FailedCount++;
                    break;
                case ResultType.Warning:
                    WarningCount++;
                    break;
                case ResultType.Passed:
                    PassedCount++;
                    break;
                // Info, NotLoaded and NotRun all count as "no result", matching the single
                // ShowNoResult toggle that Filter applies to all three.
                case ResultType.Info:
                    NoResultCount++;
                    break;
                case ResultType.NotLoaded:
                    NoResultCount++;
                    break;
                case ResultType.NotRun:
                    NoResultCount++;
                    break;
                default:
                    break;
            }
        }

        public void ResultCounts_Subtract(Diagnostic d)
        {
            if (d.CurrentResult == null)
                return;

            switch (d.CurrentResult.ResultSummary)
            {
                case ResultType.Failed:
                    FailedCount--;
                    break;
                case ResultType.Warning:
                    WarningCount--;
                    break;
                case ResultType.Passed:
                    PassedCount--;
                    break;
                case ResultType.Info:
                    NoResultCount--;
                    break;
                case ResultType.NotLoaded:
                    NoResultCount--;
                    break;
                case ResultType.NotRun:
                    NoResultCount--;
                    break;
                default:
                    break;
            }
        }

        public void AttestationCounts_Add(Diagnostic d)
        {
            // No result or no attestation counts as missing, and so does an attestation whose text
            // matches none of the three known titles.
            if (d.CurrentResult == null || d.CurrentResult.CurrentAttestation == null)
            {
                MissingAttestationCount++;
                return;
            }

            if (d.CurrentResult.CurrentAttestation.Attestation == _accurateAttestation)
            {
                AccurateAttestationCount++;
            }
            else if (d.CurrentResult.CurrentAttestation.Attestation == _notAccurateAttestation)
            {
                NotAccurateAttestationCount++;
            }
            else if (d.CurrentResult.CurrentAttestation.Attestation == _notContributingAttestation)
            {
                NotContributingAttestationCount++;
            }
            else
                MissingAttestationCount++;
        }

        /// <summary>
        /// Exact inverse of AttestationCounts_Add, using the same title comparisons and the same
        /// missing fallback.
        /// </summary>
        public void AttestationCounts_Subtract(Diagnostic d)
        {
            if (d.CurrentResult == null || d.CurrentResult.CurrentAttestation == null)
            {
                MissingAttestationCount--;
                return;
            }

            if (d.CurrentResult.CurrentAttestation.Attestation == _accurateAttestation)
            {
                AccurateAttestationCount--;
            }
            else if (d.CurrentResult.CurrentAttestation.Attestation == _notAccurateAttestation)
            {
                NotAccurateAttestationCount--;
            }
            else if (d.CurrentResult.CurrentAttestation.Attestation == _notContributingAttestation)
            {
                NotContributingAttestationCount--;
            }
            else
                MissingAttestationCount--;
        }

        public void Filter()
        {
            // Nothing is filtered until a module is chosen; DisplayedDiagnostics and the counts
            // are left as they were.
            if (SelectedModule == null)
                return;

            var result = new System.Collections.Generic.List<Diagnostic>();
            ResetDiagnosticCounts();

            foreach (var d in Diagnostics)
            {
                // The module named "(All)" bypasses the module match; any other module keeps only
                // diagnostics with its Id.
                if ((SelectedModule != null && d.Module.Id != SelectedModule.Id) && SelectedModule.Name != "(All)")
                    continue;

                // Case-insensitive substring search across module name, display name and short
                // name; a blank search keeps everything.
                if (!String.IsNullOrWhiteSpace(SearchString))
                {
                    string toSearch = SearchString.ToLower();
                    if (!d.Module.Name.ToLower().Contains(toSearch) && !d.DisplayName.ToLower().Contains(toSearch) && !d.ShortName.ToLower().Contains(toSearch))
                    {
                        continue;
                    }
                }

                // Counting is staged between the filters: each category counts only diagnostics
                // that passed the earlier stages. For example a priority 2 Failed diagnostic with
                // ShowHighPriority off adds to HighPriorityCount but not to FailedCount or any
                // attestation count.
                PriorityCounts_Add(d);

                if (d.Priority.Id == 1 && !_showRequired) { continue; }
                if (d.Priority.Id == 2 && !_showHighPriority) { continue; }
                if (d.Priority.Id == 3 && !_showMediumPriority) { continue; }
                if (d.Priority.Id == 4 && !_showLowPriority) { continue; }
                if (d.Priority.Id == 5 && !_showExtraneous) { continue; }

                ResultCounts_Add(d);

                // A diagnostic with no CurrentResult passes every result check.
                if (d.CurrentResult != null && d.CurrentResult.ResultSummary == ResultType.Failed && !_showFailed) { continue; }
                if (d.CurrentResult != null && d.CurrentResult.ResultSummary == ResultType.Warning && !_showWarning) { continue; }
                if (d.CurrentResult != null && d.CurrentResult.ResultSummary == ResultType.Passed && !_showPassed) { continue; }
                if (d.CurrentResult != null && (d.CurrentResult.ResultSummary == ResultType.Info || d.CurrentResult.ResultSummary == ResultType.NotLoaded || d.CurrentResult.ResultSummary == ResultType.NotRun) && !_showNoResult) { continue; }

                AttestationCounts_Add(d);

                // Attestation filters compare the same title strings the counters use.
                if (d.CurrentResult != null && d.CurrentResult.CurrentAttestation != null && d.CurrentResult.CurrentAttestation.Attestation == _accurateAttestation && !_showAccurateAttestation) { continue; }
                if (d.CurrentResult != null && d.CurrentResult.CurrentAttestation != null && d.CurrentResult.CurrentAttestation.Attestation == _notAccurateAttestation && !_showNotAccurateAttestation) { continue; }
                if (d.CurrentResult != null && d.CurrentResult.CurrentAttestation != null && d.CurrentResult.CurrentAttestation.Attestation == _notContributingAttestation && !_showNotContributingAttestation) { continue; }
                if (d.CurrentResult != null && d.CurrentResult.CurrentAttestation == null && !_showMissingAttestation) { continue; }

                result.Add(d);
            }

            // Sorts with Diagnostic's default comparison; the list is then replaced as a whole
            // rather than edited in place.
            result.Sort();
            DisplayedDiagnostics = new ObservableCollection<Diagnostic>(result);
        }

        //Data-assisted UI components
        private async void ChangeInstitution()
        {
            // Async void, so the SelectedInstitution setter returns at the first await while
            // loading continues; InstitutionLoading and ExportEnabled bracket the whole load.
            InstitutionLoading = true;
            ExportEnabled = false;
            DisplayedResult = null;
            ResetDiagnosticCounts();
            // Results from the previous institution are dropped up front so none are shown or
            // counted while the new ones arrive.
            foreach (var d in Diagnostics)
            {
                d.CurrentResult = null;
            }
            DisplayedResult = null;

            // The visible diagnostic is loaded first so its chart fills before the long
            // per-diagnostic loop starts.
            if (SelectedDiagnostic != null)
            {
                Diagnostic d = SelectedDiagnostic;
                var result = await Task.Run(() =>
                {
                    return _dbAccessor.LoadResults(d, SelectedInstitution);
                });
                SelectedDiagnostic.CurrentResult = result;
                UpdateXRange(result);
                UpdateYRange();
                DisplayedResult = result;
            }

            //Load diagnostic results for the chosen institution, one at a time on a background task.
            foreach (var d in Diagnostics)
            {
                // Each load is awaited before the next starts, so results arrive in Diagnostics
                // order, one background call at a time, and the UI thread updates counts between
                // them.
                var result = await Task.Run(() =>
                {
                    return _dbAccessor.LoadResults(d, SelectedInstitution);
                });
                UpdateRangeLimits(d);
                d.CurrentResult = result;
                // Reference comparison; if the user selects this diagnostic mid-load, its result
                // is shown the moment it arrives.
                if (SelectedDiagnostic == d)
                {
                    DisplayedResult = result;
                    UpdateXRange(result);
                    UpdateYRange();
                }

                //Update the counts within the diagnostic filter panel
                PriorityCounts_Add(d);
                // Counts are added for every diagnostic with no module, search or toggle checks,
                // so until the next Filter they cover the whole list.
                ResultCounts_Add(d);
                AttestationCounts_Add(d);
            }
            // When all data falls on one date the range would have zero width; it is padded two
            // months each way, e.g. a single March value gives January to May.
            if (EarliestValue != null && EarliestValue == LatestValue)
            {
                EarliestValue = EarliestValue.Value.AddMonths(-2);
                LatestValue = LatestValue.Value.AddMonths(2);
                ChartXRange = new DateRange(EarliestValue.Value, LatestValue.Value);
                RaisePropertyChanged("ChartXRange");
            }

            // Re-sorts the already displayed diagnostics now that results are loaded; which
            // diagnostics are shown is unchanged.
            var temp = new List<Diagnostic>(DisplayedDiagnostics); //Updates the sorting of the diagnostics list
            temp.Sort();
            DisplayedDiagnostics = new ObservableCollection<Diagnostic>(temp);

            InstitutionLoading = false;
            ExportEnabled = true;
        }

        private void UpdateRangeLimits(Diagnostic input)
        {
            // Only line-chart diagnostics carry dates; other types leave the limits untouched.
            if (input is LineChartDiagnostic)
            {
                LineChartDiagnostic toAdd = (LineChartDiagnostic)input;

                bool updated = false;
                // Lifted nullable comparisons: a null limit always takes the new value, otherwise
                // it only moves earlier (or later for LatestValue).
                if (EarliestValue == null || toAdd.FirstValue < EarliestValue)
                {
                    EarliestValue = toAdd.FirstValue;
                    updated = true;
                }
                if (LatestValue == null || toAdd.LastValue > LatestValue)
                {
                    LatestValue = toAdd.LastValue;
                    updated = true;
                }
                if (updated)
                {
                    // The range is rebuilt only when a limit actually moved.
                    ChartXRange = new DateRange((DateTime)EarliestValue, (DateTime)LatestValue);
                    RaisePropertyChanged("ChartXRange");
                }
            }
        }

        public void CommitAttestation()
        {
            // Nothing is saved without a result that has a non-empty BuildId, a chosen option and
            // an institution; a comment typed with no option chosen therefore stays unsaved.
            if (SelectedDiagnostic == null || SelectedDiagnostic.CurrentResult == null || SelectedDiagnostic.CurrentResult.BuildId == Guid.Empty || SelectedAttestationOption == null || SelectedInstitution == null)
                return;

            //Update the attestation in the ViewModel
            if (SelectedDiagnostic.GetType() == typeof(LineChartDiagnostic))
            {
                // The in-memory attestation is replaced first so counts and filters see it at
                // once, then the same title and comment are written through the accessor for the
                // matching chart type.
                SelectedDiagnostic.CurrentResult.CurrentAttestation = new DiagnosticAttestation(SelectedDiagnostic.CurrentResult.BuildId, SelectedAttestationOption.Title, "current", DateTime.Now, DisplayedComment);
                _dbAccessor.UpdateLineChartAttestation(SelectedInstitution, SelectedDiagnostic.CurrentResult, SelectedAttestationOption.Title, DisplayedComment);
            }
            else if (SelectedDiagnostic.GetType() == typeof(BarChartDiagnostic))
            {
                SelectedDiagnostic.CurrentResult.CurrentAttestation = new DiagnosticAttestation(SelectedDiagnostic.CurrentResult.BuildId, SelectedAttestationOption.Title, "current", DateTime.Now, DisplayedComment);
                _dbAccessor.UpdateBarChartAttestation(SelectedInstitution, SelectedDiagnostic.CurrentResult, SelectedAttestationOption.Title, DisplayedComment);
            }
        }

        /// <summary>
        /// System.Timers raises Elapsed on a thread-pool thread, so the commit and its database
        /// call run off the UI thread.
        /// </summary>
        private void UpdateCommentTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _updateCommentTimer.Stop();
            CommitAttestation();
        }
        /// <summary>
        /// Like the comment timer, this runs on a thread-pool thread and then refilters with the
        /// current SearchString.
        /// </summary>
        private void SearchTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _searchTimer.Stop();
            Filter();
        }

        private async void LoadDiagnosticSubset()
        {
            // Null ConceptSubsets means not yet parsed; once set they are kept, so each
            // diagnostic's query text is parsed at most once.
            if (SelectedDiagnostic != null && SelectedDiagnostic.ConceptSubsets == null)
            {
                SelectedDiagnostic.ConceptSubsets = await Task.Run(() =>
                    {
                        return DbAccessor.ParseQueryTextForSubsets(SelectedDiagnostic.QueryText);
                    }
                );
                RaisePropertyChanged("SelectedDiagnostic");
            }
        }
        public async void UpdateDisplayedAttestation()
        {
            // Attestation history is loaded lazily, only when PreviousAttestations is still null
            // for the current result.
            if (SelectedDiagnostic?.CurrentResult != null && SelectedDiagnostic.CurrentResult.PreviousAttestations == null)
            {
                await Task.Run(() => { DbAccessor.LoadAttestations(SelectedDiagnostic, SelectedInstitution); });
                RaisePropertyChanged("SelectedDiagnostic");
            }

            if (SelectedDiagnostic == null || SelectedDiagnostic.CurrentResult == null || SelectedDiagnostic.CurrentResult.CurrentAttestation == null)
            {
                // The backing field is set directly so CommitAttestation is not triggered; the
                // DisplayedComment setter starts the timer, which is stopped right after so
                // clearing the display does not save anything.
                _selectedAttestationOption = null;
                RaisePropertyChanged("SelectedAttestationOption");
                DisplayedComment = null;
                _updateCommentTimer.Stop();
                return;
            }
            else
            {
                // Find returns null when the stored text matches no option title, leaving no
                // option selected.
                _selectedAttestationOption = _attestationOptions.Find(x => x.Title == SelectedDiagnostic.CurrentResult.CurrentAttestation.Attestation);
                RaisePropertyChanged("SelectedAttestationOption");
                DisplayedComment = SelectedDiagnostic.CurrentResult.CurrentAttestation.Comment;
                _updateCommentTimer.Stop();
            }
        }

        //Data drilldown
        public void LoadAvailableCases()
        {
            if (SelectedDiagnostic == null || SelectedPoint == null)
                return;

            // The case selection box is shown before loading begins so the user sees the load in
            // progress.
            ShowCaseSelectionBox = true;

            // BackgroundWorker runs DoWork off the UI thread and raises RunWorkerCompleted on the
            // thread that started it, so the completion handler can set bound properties.
            BackgroundWorker loadCaseWorker = new BackgroundWorker();
            loadCaseWorker.DoWork += loadCaseWorker_DoWork;
            loadCaseWorker.RunWorkerCompleted += loadCaseWorker_RunWorkerCompleted;
            loadCaseWorker.RunWorkerAsync();
        }
        void loadCaseWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Only line-chart diagnostics produce cases; for other types e.Result stays unset.
            if (SelectedDiagnostic.GetType() == typeof(LineChartDiagnostic))
            {
                // SelectedPoint is unboxed as the DateTime of the clicked month.
                e.Result = _dbAccessor.LoadLineChartCases((LineChartDiagnostic)SelectedDiagnostic, SelectedInstitution, (DateTime)SelectedPoint);
            }
        }
        void loadCaseWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // On failure the error is logged and the previous case list is left in place.
            if (e.Error != null)
            {
                string message = "The application encountered an error while running diagnostics for the selected value.";
                CyvavikLogging.LogEvent(message, LogEventSeverity.Error, e.Error, "Diagnostics");
                return;
            }

            CaseSelectionList = (List<CaseResult>)e.Result;
            int pass = 0;
            // CaseSelectionPassCount is the number of cases whose IsMatch is true, e.g. 3 matching
            // cases out of 10 gives 3.
            foreach (var c in CaseSelectionList)
            {
                if (c.IsMatch == true)
                {
                    pass++;
                }
            }
            CaseSelectionPassCount = pass;
        }

        //Range manager
        private void UpdateXRange(DiagnosticResult r = null)
        {
            // With no argument the selected diagnostic's current result is used; ChangeInstitution
            // passes the freshly loaded result explicitly.
            if (r == null)
                r = SelectedDiagnostic?.CurrentResult;
            if (r != null && SelectedDiagnostic is LineChartDiagnostic)
            {
                var d = SelectedDiagnostic as LineChartDiagnostic;
                // The background series spans the shared date limits, not just this diagnostic's
                // dates, with LargestValue falling back to 1 when unknown.
                DbAccessor.GenerateLineChartBackgroundSeries(d, d.CurrentResult as LineChartDiagnosticResult, (DateTime)EarliestValue, (DateTime)LatestValue, d.LargestValue ?? 1);

                RaisePropertyChanged("DisplayedResult");
            }
            if (r != null && SelectedDiagnostic is BarChartDiagnostic)
            {
                var d = SelectedDiagnostic as BarChartDiagnostic;

                // Bar charts label their categories from the result, so the shared label provider
                // is handed this result's labels before the range is set.
                LabelProvider.LabelProviderDictionary = (r as BarChartDiagnosticResult).Labels;

                // X runs from 0 to the diagnostic's LastValue as a category index.
                ChartBarXRange = new DoubleRange(0, d.LastValue);
                RaisePropertyChanged("DisplayedResult");
            }
        }

        private void UpdateYRange()
        {
            // Line charts use the first available rule: explicit bounds padded by 0.01 (0 and 100
            // give -0.01 to 100.01), percentages -0.01 to 1.01, LargestValue plus 1% (40 gives 0
            // to 40.4), otherwise 0 to 5.
            if (SelectedDiagnostic?.CurrentResult != null && SelectedDiagnostic is LineChartDiagnostic)
            {
                var d = SelectedDiagnostic as LineChartDiagnostic;
                if (d.LowerYBound != null && d.UpperYBound != null)
                    ChartYRange = new DoubleRange((double)d.LowerYBound - 0.01, (double)d.UpperYBound + 0.01);
                else if (d.IsPercentage)
                    ChartYRange = new DoubleRange(-0.01, 1.01);
                else if (d.LargestValue != null)
                    ChartYRange = new DoubleRange(0, (double)d.LargestValue * 1.01);
                else
                    ChartYRange = new DoubleRange(0, 5);
            }
            // Bar charts always use a fixed 0 to 1 Y range, whether or not a result is loaded.
            if (SelectedDiagnostic is BarChartDiagnostic)
            {
                ChartYRange = new DoubleRange(0, 1);
            }
        }

        /// <summary>
        /// Sets the institution with no notification and without ChangeInstitution, so no reload
        /// happens.
        /// </summary>
        internal void QuietSetSelectedInstitution(Institution input)
        {
            _selectedInstitution = input;
        }

        /// <summary>
        /// Sets the module with no notification and without running Filter.
        /// </summary>
        internal void QuietSetSelectedModule(Module input)
        {
            _selectedModule = input;
        }

        /// <summary>
        /// The copy shares the same Diagnostics, DisplayedDiagnostics and other references, so
        /// changes to those objects show in both; filter toggles and counts return to constructor
        /// defaults.
        /// </summary>
        public DataDiagnosticsWindow_ViewModel MakeCopy()
        {
            var result = new DataDiagnosticsWindow_ViewModel(this.DbAccessor);
            result.Diagnostics = this.Diagnostics;
            result.DisplayedControl = this.DisplayedControl;
            result.DisplayedDiagnostics = this.DisplayedDiagnostics;
            result.DisplayedResult = this.DisplayedResult;
            result.ExportEnabled = this.ExportEnabled;
            result.Institutions = this.Institutions;
            result.EarliestValue = this.EarliestValue;
            result.LatestValue = this.LatestValue;
            result.ChartXRange = this.ChartXRange;
            result.ChartYRange = this.ChartYRange;
            result.LabelProvider = this.LabelProvider;
            result.Modules = this.Modules;
            // Institution and module are set quietly before SelectedDiagnostic so the copy reloads
            // and refilters nothing, yet the diagnostic setter's attestation and subset loading
            // already sees the institution.
            result.QuietSetSelectedInstitution(this.SelectedInstitution);
            result.QuietSetSelectedModule(this.SelectedModule);
            // Assigned last because its setter swaps DisplayedControl to this copy's own chart
            // control for line and bar charts and recomputes ranges from the copied date limits.
            result.SelectedDiagnostic = this.SelectedDiagnostic;
            return result;
        }

        //Private variables for the property binding flags
        private UserControl _displayedControl;
        /// <summary>
        /// Attestation titles set once in the constructor and shared by the option list, counters
        /// and filter.
        /// </summary>
        private string _accurateAttestation;
        private string _notAccurateAttestation;
        private string _notContributingAttestation;

        private List<Institution> _institutions;
        private Institution _selectedInstitution;
        private List<CyvavikLocation> _hospitals;
        private CyvavikLocation _selectedHospital;
        private List<Module> _modules;
        private Module _selectedModule;
        private string _displayedComment;

        /// <summary>
        /// Priority toggles and counts; the counts are written through their properties so each
        /// change reaches the UI.
        /// </summary>
        private bool _showRequired;
        private bool _showHighPriority;
        private bool _showMediumPriority;
        private bool _showLowPriority;
        private bool _showExtraneous;
        private int _requiredCount;
        private int _highPriorityCount;
        private int _mediumPriorityCount;
        private int _lowPriorityCount;
        private int _extraneousCount;

        /// <summary>
        /// Result toggles and counts; NoResult covers Info, NotLoaded and NotRun.
        /// </summary>
        private bool _showPassed;
        private bool _showWarning;
        private bool _showFailed;
        private bool _showNoResult;
        private int _failedCount;
        private int _warningCount;
        private int _passedCount;
        private int _noResultCount;

        /// <summary>
        /// Attestation toggles and counts; missing covers no attestation and unrecognised titles.
        /// </summary>
        private bool _showAccurateAttestation;
        private bool _showNotAccurateAttestation;
        private bool _showNotContributingAttestation;
        private bool _showMissingAttestation;
        private int _accurateAttestationCount;
        private int _notAccurateAttestationCount;
        private int _notContributingAttestationCount;
        private int _missingAttestationCount;

        private bool _exportEnabled;

        private ObservableCollection<Diagnostic> _displayedDiagnostics;
        private Diagnostic _selectedDiagnostic;
        private List<DiagnosticAttestationOption> _attestationOptions;
        private DiagnosticAttestationOption _selectedAttestationOption;
        /// <summary>
        /// Set from the chart; holds a DateTime when a line-chart point is chosen.
        /// </summary>
        private object _selectedPoint;

        private bool _showCaseSelectionBox;
        private int _caseSelectionPassCount;
        /// <summary>
        /// Null until a case load completes, which keeps the case selection hidden.
        /// </summary>
        private List<CaseResult> _caseSelectionList;
        private CaseResult _selectedCase;

        private string _searchString;

        private CategoryLabelProvider _labelProvider;
        private IRange _chartXRange;
        private DoubleRange _chartBarXRange;
        private IRange _chartYRange;

        private DiagnosticResult _displayedResult;
    }
}
