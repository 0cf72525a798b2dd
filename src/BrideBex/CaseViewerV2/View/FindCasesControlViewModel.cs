/*
 * Holds the case search filters, turns them into named parameters for the accessor's filtered
 * search, and offers the hits for opening. Each filter pairs an on/off flag with its value, and
 * BuildSearchParameters reads both. ForceImmediateSearch passes the parameters to
 * SearchCasesByFilters and replaces Results along with the selection. A hit opens in one of three
 * ways: by raising CaseRequested with the selected hit, by asking the parent window for a new tab,
 * or by reading a file of case IDs and raising CaseListRequested. The pick lists are taken from
 * the accessor's caches at construction.
 */
using BrideBex.CaseViewerV2.Logic;
using BrideBex.CaseViewerV2.Model;
using BrideBex.Helpers;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace BrideBex.CaseViewerV2.View
{
    /// <summary>
    /// The Find Cases area: filters sent to dbo.CaseViewerV2_CaseSearchByFilters, the results, and
    /// opening a result or an imported case list.
    /// </summary>
    public class FindCasesControlViewModel : NotificationObject
    {
        /// <summary>
        /// Supplies both the pick-list caches and the search itself.
        /// </summary>
        private DbAccessor _accessor;
        /// <summary>
        /// Used only to make a new tab and load a case into it.
        /// </summary>
        private MainWindowViewModel _parent;

        /// <summary>
        /// Raised with the selected hit. With no handler attached, nothing opens.
        /// </summary>
        public event EventHandler<CaseRequestedEventArgs> CaseRequested;
        /// <summary>
        /// Raised only with a list that ReadCaseList has checked is non-empty.
        /// </summary>
        public event EventHandler<CaseListRequestedEventArgs> CaseListRequested;

        public FindCasesControlViewModel(DbAccessor accessor, MainWindowViewModel parent)
        {
            _accessor = accessor;
            _parent = parent;

            // These properties refer to the same list objects as the accessor's caches.
            Institutions = accessor.InstitutionCache;
            Locations = accessor.LocationCache;
            LocationTags = accessor.LocationTagCache;
            Registries = accessor.RegistryCache;

            // The first day of the current month and of the two months before it, fixed at
            // construction. AddMonths crosses years, so in January the other two fall in November
            // and December of the year before.
            ThisMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            PreviousMonth = ThisMonth.AddMonths(-1);
            TwoMonthsAgo = ThisMonth.AddMonths(-2);
        }

        public DateTime ThisMonth { get; }
        public DateTime PreviousMonth { get; }
        public DateTime TwoMonthsAgo { get; }

        public List<CyvavikInstitution> Institutions { get; }
        public List<CyvavikLocation> Locations { get; }
        public List<CyvavikLocationTag> LocationTags { get; }
        public List<CyvavikRegistry> Registries { get; }

        private bool _procedureTextFilterEnabled;
        public bool ProcedureTextFilterEnabled
        {
            get { return _procedureTextFilterEnabled; }
            set { _procedureTextFilterEnabled = value; RaisePropertyChanged(nameof(ProcedureTextFilterEnabled)); }
        }

        private string _procedureSearchTerm;
        public string ProcedureSearchTerm
        {
            get { return _procedureSearchTerm; }
            set { _procedureSearchTerm = value; RaisePropertyChanged(nameof(ProcedureSearchTerm)); }
        }

        private bool _ageFilterEnabled;
        public bool AgeFilterEnabled
        {
            get { return _ageFilterEnabled; }
            set { _ageFilterEnabled = value; RaisePropertyChanged(nameof(AgeFilterEnabled)); }
        }

        private int _ageSearchStart;
        public int AgeSearchStart
        {
            get { return _ageSearchStart; }
            set { _ageSearchStart = value; RaisePropertyChanged(nameof(AgeSearchStart)); }
        }

        /// <summary>
        /// The age range starts at 0 through 90 and is sent only while AgeFilterEnabled is on.
        /// </summary>
        private int _ageSearchEnd = 90;
        public int AgeSearchEnd
        {
            get { return _ageSearchEnd; }
            set { _ageSearchEnd = value; RaisePropertyChanged(nameof(AgeSearchEnd)); }
        }

        private bool _surgeryDateFilterEnabled;
        public bool SurgeryDateFilterEnabled
        {
            get { return _surgeryDateFilterEnabled; }
            set { _surgeryDateFilterEnabled = value; RaisePropertyChanged(nameof(SurgeryDateFilterEnabled)); }
        }

        /// <summary>
        /// Either bound of a date range may be null, and it is then sent as DBNull even while its
        /// filter is on.
        /// </summary>
        private DateTime? _surgeryDateSearchStart;
        public DateTime? SurgeryDateSearchStart
        {
            get { return _surgeryDateSearchStart; }
            set { _surgeryDateSearchStart = value; RaisePropertyChanged(nameof(SurgeryDateSearchStart)); }
        }

        private DateTime? _surgeryDateSearchEnd;
        public DateTime? SurgeryDateSearchEnd
        {
            get { return _surgeryDateSearchEnd; }
            set { _surgeryDateSearchEnd = value; RaisePropertyChanged(nameof(SurgeryDateSearchEnd)); }
        }

        private bool _openedDateFilterEnabled;
        public bool OpenedDateFilterEnabled
        {
            get { return _openedDateFilterEnabled; }
            set { _openedDateFilterEnabled = value; RaisePropertyChanged(nameof(OpenedDateFilterEnabled)); }
        }

        private DateTime? _openedDateSearchStart;
        public DateTime? OpenedDateSearchStart
        {
            get { return _openedDateSearchStart; }
            set { _openedDateSearchStart = value; RaisePropertyChanged(nameof(OpenedDateSearchStart)); }
        }

        private DateTime? _openedDateSearchEnd;
        public DateTime? OpenedDateSearchEnd
        {
            get { return _openedDateSearchEnd; }
            set { _openedDateSearchEnd = value; RaisePropertyChanged(nameof(OpenedDateSearchEnd)); }
        }

        private bool _institutionFilterEnabled;
        public bool InstitutionFilterEnabled
        {
            get { return _institutionFilterEnabled; }
            set { _institutionFilterEnabled = value; RaisePropertyChanged(nameof(InstitutionFilterEnabled)); }
        }

        private CyvavikInstitution _selectedInstitution;
        public CyvavikInstitution SelectedInstitution
        {
            get { return _selectedInstitution; }
            set { _selectedInstitution = value; RaisePropertyChanged(nameof(SelectedInstitution)); }
        }

        private bool _locationFilterEnabled;
        public bool LocationFilterEnabled
        {
            get { return _locationFilterEnabled; }
            set { _locationFilterEnabled = value; RaisePropertyChanged(nameof(LocationFilterEnabled)); }
        }

        private CyvavikLocation _selectedLocation;
        public CyvavikLocation SelectedLocation
        {
            get { return _selectedLocation; }
            set { _selectedLocation = value; RaisePropertyChanged(nameof(SelectedLocation)); }
        }

        private bool _locationTagFilterEnabled;
        public bool LocationTagFilterEnabled
        {
            get { return _locationTagFilterEnabled; }
            set { _locationTagFilterEnabled = value; RaisePropertyChanged(nameof(LocationTagFilterEnabled)); }
        }

        private CyvavikLocationTag _selectedLocationTag;
        public CyvavikLocationTag SelectedLocationTag
        {
            get { return _selectedLocationTag; }
            set { _selectedLocationTag = value; RaisePropertyChanged(nameof(SelectedLocationTag)); }
        }

        private bool _registryFilterEnabled;
        public bool RegistryFilterEnabled
        {
            get { return _registryFilterEnabled; }
            set { _registryFilterEnabled = value; RaisePropertyChanged(nameof(RegistryFilterEnabled)); }
        }

        private CyvavikRegistry _selectedRegistry;
        public CyvavikRegistry SelectedRegistry
        {
            get { return _selectedRegistry; }
            set { _selectedRegistry = value; RaisePropertyChanged(nameof(SelectedRegistry)); }
        }

        /// <summary>
        /// Each search replaces the whole list, so the change notice fires.
        /// </summary>
        private List<CaseSearchResult> _results;
        public List<CaseSearchResult> Results
        {
            get { return _results; }
            set { _results = value; RaisePropertyChanged(nameof(Results)); }
        }

        /// <summary>
        /// Set true by a successful search and never set false in this class.
        /// </summary>
        private bool _displayResults;
        public bool DisplayResults
        {
            get { return _displayResults; }
            set { _displayResults = value; RaisePropertyChanged(nameof(DisplayResults)); }
        }

        /// <summary>
        /// Cleared by each search. OpenSelectedCase needs it set.
        /// </summary>
        private CaseSearchResult _selectedCase;
        public CaseSearchResult SelectedCase
        {
            get { return _selectedCase; }
            set { _selectedCase = value; RaisePropertyChanged(nameof(SelectedCase)); }
        }

        /// <summary>
        /// One parameter per filter of the search procedure. A filter that is off, or has nothing
        /// chosen, is sent as DBNull so the procedure ignores it. Date ranges end at the end of
        /// their last day.
        /// </summary>
        public List<KeyValuePair<string, object>> BuildSearchParameters()
        {
            // With the surgery filter on, bounds of the 3rd and 5th of a month send the 3rd at
            // 00:00:00 and the 5th at 23:59:59.9999999, by adding a day and stepping back one
            // tick. A blank or whitespace procedure term is sent as DBNull, the term is trimmed
            // otherwise, and ages go as boxed ints.
            return new List<KeyValuePair<string, object>>
            {
                Parameter("@ProcedureText", ProcedureTextFilterEnabled && !string.IsNullOrWhiteSpace(ProcedureSearchTerm) ? ProcedureSearchTerm.Trim() : null),
                Parameter("@AgeStart", AgeFilterEnabled ? (object)AgeSearchStart : null),
                Parameter("@AgeEnd", AgeFilterEnabled ? (object)AgeSearchEnd : null),
                Parameter("@SurgeryDateStart", SurgeryDateFilterEnabled ? SurgeryDateSearchStart?.Date : null),
                Parameter("@SurgeryDateEnd", SurgeryDateFilterEnabled ? SurgeryDateSearchEnd?.Date.AddDays(1).AddTicks(-1) : null),
                Parameter("@OpenedDateStart", OpenedDateFilterEnabled ? OpenedDateSearchStart?.Date : null),
                Parameter("@OpenedDateEnd", OpenedDateFilterEnabled ? OpenedDateSearchEnd?.Date.AddDays(1).AddTicks(-1) : null),
                Parameter("@CYVAVIK_Institution_ID", InstitutionFilterEnabled ? SelectedInstitution?.ID : null),
                Parameter("@CYVAVIK_Location_ID", LocationFilterEnabled ? SelectedLocation?.CyvavikLocationId : null),
                Parameter("@CYVAVIK_Location_Tag_ID", LocationTagFilterEnabled ? SelectedLocationTag?.Id : null),
                Parameter("@Registry_Name", RegistryFilterEnabled ? SelectedRegistry?.RegistryName : null)
            };
        }

        private static KeyValuePair<string, object> Parameter(string name, object value)
        {
            // Turns null, including a null from an unset selection or date, into DBNull.Value, so
            // all eleven names are always in the list.
            return new KeyValuePair<string, object>(name, value ?? DBNull.Value);
        }

        /// <summary>
        /// Runs the search with the current filters and shows the results.
        /// </summary>
        public void ForceImmediateSearch()
        {
            // A failed search leaves the earlier Results, selection and DisplayResults unchanged.
            // The user sees a short message, and the exception goes to the log.
            try
            {
                Results = _accessor.SearchCasesByFilters(BuildSearchParameters());
                SelectedCase = null;
                DisplayResults = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred while searching for cases.");
                CyvavikLogging.LogEvent("Error while searching cases in viewer", LogEventSeverity.Error, ex, "CaseViewerV2");
            }
        }

        public void OpenSelectedCase()
        {
            // Nothing is raised without a selection.
            if (SelectedCase == null) return;
            CaseRequested?.Invoke(this, new CaseRequestedEventArgs { Case = SelectedCase });
        }

        /// <summary>
        /// false when no tab can be added (four are open).
        /// </summary>
        public bool OpenSelectedCaseInNewTab()
        {
            // Returns before making a tab when the parent has no free slot.
            if (!_parent.SlotsAvailable) return false;

            // The index from CreateTab tells LoadNewCase which tab receives the case.
            var index = _parent.CreateTab();
            _parent.LoadNewCase(SelectedCase.CyvavikCaseId, index);
            return true;
        }

        /// <summary>
        /// Asks for a text file of CYVAVIK case IDs and opens them as a case list. A cancelled
        /// dialog does nothing; a bad line or an empty file throws.
        /// </summary>
        public void ImportCaseList()
        {
            // Text files are offered first and all files second.
            var dialog = new OpenFileDialog { Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*" };
            // ShowDialog returns a nullable bool, and only true counts, so a closed or cancelled
            // dialog returns here.
            if (dialog.ShowDialog() != true) return;

            // Errors from reading the file reach the caller, and the event is raised only after
            // the list is read in full.
            var caseList = ReadCaseList(dialog.FileName);
            CaseListRequested?.Invoke(this, new CaseListRequestedEventArgs { CaseList = caseList });
        }

        /// <summary>
        /// One case ID per line; blank lines are skipped.
        /// </summary>
        public static List<Guid> ReadCaseList(string fileName)
        {
            // Each non-blank line is trimmed and parsed. Guid.Parse throws on any other text, so
            // one bad line rejects the whole file. Duplicate IDs are kept.
            var caseList = File.ReadAllLines(fileName)
                               .Where(line => !string.IsNullOrWhiteSpace(line))
                               .Select(line => Guid.Parse(line.Trim()))
                               .ToList();
            // A file of only blank lines also counts as empty.
            if (caseList.Count == 0) throw new InvalidDataException("The case list is empty.");
            return caseList;
        }
    }
}
