/*
 * Drives one case tab of a WPF case viewer. It loads a single case from a DbAccessor on a
 * background task, builds a view model for each content area from the loaded CaseModel, and tracks
 * which areas are enabled and which one is selected, all for data binding. A case arrives in one
 * of three ways: a typed ID, a single pick from the embedded find-cases view model, or stepping
 * through an imported list of case ids. The selection flags exclude each other, and all of them
 * route through one method that clears the others. Chart and lab view models are built during a
 * load but held back until a dispatcher timer fires after their area is selected. An app setting
 * read in the constructor can blank the identifying details of each loaded case.
 */
using BrideBex.CaseViewerV2.Logic;
using BrideBex.CaseViewerV2.Model;
using BrideBex.CaseViewerV2.View.ContentAreas;
using BrideBex.Helpers;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BrideBex.CaseViewerV2.View
{
    /// <summary>
    /// Most properties raise a change notification on each set. The selection flags raise one only
    /// when the value actually changes, and ShowDeletedRecords raises none.
    /// </summary>
    public class CaseTabContentsControlViewModel : NotificationObject
    {
        /// <summary>
        /// Null until the first successful LoadCase, then replaced as a whole by each later
        /// successful load rather than updated in place.
        /// </summary>
        private CaseModel _caseData = null;
        public CaseModel CaseData
        {
            get
            {
                return _caseData;
            }
            set
            {
                _caseData = value;
                RaisePropertyChanged(nameof(CaseData));
            }
        }

        private FindCasesControlViewModel _findCasesViewModel = null;
        public FindCasesControlViewModel FindCasesViewModel
        {
            get
            {
                return _findCasesViewModel;
            }
            set
            {
                _findCasesViewModel = value;
                RaisePropertyChanged(nameof(FindCasesViewModel));
            }
        }

        /// <summary>
        /// Rebuilt on each load, with its SearchString carried over from the previous instance so a
        /// search survives moving between cases.
        /// </summary>
        private GlobalSearchViewModel _allObsViewModel = null;
        public GlobalSearchViewModel AllObsViewModel
        {
            get
            {
                return _allObsViewModel;
            }
            set
            {
                _allObsViewModel = value;
                RaisePropertyChanged(nameof(AllObsViewModel));
            }
        }

        /// <summary>
        /// Chart view model that LoadCase built for the current case but has not shown yet. The
        /// chart timer tick copies it into ChartViewModel, but only while ChartViewModel is null.
        /// </summary>
        private CaseChartControlViewModel _chartViewModelHolder;

        /// <summary>
        /// Set to null during each load, so the view shows no chart until the timer promotes the
        /// held instance.
        /// </summary>
        private CaseChartControlViewModel _chartViewModel = null;
        public CaseChartControlViewModel ChartViewModel
        {
            get
            {
                return _chartViewModel;
            }
            set
            {
                _chartViewModel = value;
                RaisePropertyChanged(nameof(ChartViewModel));
            }
        }

        private PreopControlViewModel _preopViewModel = null;
        public PreopControlViewModel PreopViewModel
        {
            get
            {
                return _preopViewModel;
            }
            set
            {
                _preopViewModel = value;
                RaisePropertyChanged(nameof(PreopViewModel));
            }
        }

        /// <summary>
        /// Outcomes reuse the preop view model type, fed with the case's outcome categories instead
        /// of its preop categories.
        /// </summary>
        private PreopControlViewModel _outcomesViewModel = null;
        public PreopControlViewModel OutcomesViewModel
        {
            get
            {
                return _outcomesViewModel;
            }
            set
            {
                _outcomesViewModel = value;
                RaisePropertyChanged(nameof(OutcomesViewModel));
            }
        }

        /// <summary>
        /// Lab counterpart of the held chart view model, promoted into LabViewModel by the lab
        /// timer tick.
        /// </summary>
        private LabControlViewmodel _labViewModelHolder;

        private LabControlViewmodel _labViewModel = null;
        public LabControlViewmodel LabViewModel
        {
            get
            {
                return _labViewModel;
            }
            set
            {
                _labViewModel = value;
                RaisePropertyChanged(nameof(LabViewModel));
            }
        }

        private TableViewControlViewModel _tableViewModel = null;
        public TableViewControlViewModel TableViewModel
        {
            get
            {
                return _tableViewModel;
            }
            set
            {
                _tableViewModel = value;
                RaisePropertyChanged(nameof(TableViewModel));
            }
        }

        private int _selectedContentArea = -1;
        public int SelectedContentArea
        {
            get
            {
                return _selectedContentArea;
            }
            set
            {
                _selectedContentArea = value;
                RaisePropertyChanged(nameof(SelectedContentArea));
            }
        }

        private string _tabLabel = String.Empty;
        public string TabLabel
        {
            get
            {
                return _tabLabel;
            }
            set
            {
                _tabLabel = value;
                RaisePropertyChanged(nameof(TabLabel));
            }
        }

        /// <summary>
        /// True from the start of LoadCase until it finishes, including when loading fails, because
        /// the reset runs after the catch block.
        /// </summary>
        private bool _loadingInProgress = false;
        public bool LoadingInProgress
        {
            get
            {
                return _loadingInProgress;
            }
            set
            {
                _loadingInProgress = value;
                RaisePropertyChanged(nameof(LoadingInProgress));
            }
        }

        /// <summary>
        /// Fed by the accessor's progress event with the event's CurrentElement text.
        /// </summary>
        private string _loadingMessage = String.Empty;
        public string LoadingMessage
        {
            get
            {
                return _loadingMessage;
            }
            set
            {
                _loadingMessage = value;
                RaisePropertyChanged(nameof(LoadingMessage));
            }
        }

        #region Enabled
        #region Holding
        /// <summary>
        /// Turned on in the constructor when the accessor reports more than one institution. It
        /// then adds the institution short name to the tab label, unless identifiers are
        /// force-hidden.
        /// </summary>
        private bool _multiInstitutionDisplayEnabled = false;
        public bool MultiInstitutionDisplayEnabled
        {
            get
            {
                return _multiInstitutionDisplayEnabled;
            }
            set
            {
                _multiInstitutionDisplayEnabled = value;
                RaisePropertyChanged(nameof(MultiInstitutionDisplayEnabled));
            }
        }

        private bool _administrativeContentEnabled = false;
        public bool AdministrativeContentEnabled
        {
            get
            {
                return _administrativeContentEnabled;
            }
            set
            {
                _administrativeContentEnabled = value;
                RaisePropertyChanged(nameof(AdministrativeContentEnabled));
                // ShowPatientIdsEnabled is derived from this flag, so its bindings must be told to
                // refresh as well.
                RaisePropertyChanged(nameof(ShowPatientIdsEnabled));
            }
        }
        /// <summary>
        /// The content-enabled flags start false and are switched on by LoadCase. Nothing in this
        /// class turns them off again.
        /// </summary>
        private bool _allObsContentEnabled = false;
        public bool AllObsContentEnabled
        {
            get
            {
                return _allObsContentEnabled;
            }
            set
            {
                _allObsContentEnabled = value;
                RaisePropertyChanged(nameof(AllObsContentEnabled));
            }
        }
        private bool _preopContentEnabled = false;
        public bool PreopContentEnabled
        {
            get
            {
                return _preopContentEnabled;
            }
            set
            {
                _preopContentEnabled = value;
                RaisePropertyChanged(nameof(PreopContentEnabled));
            }
        }
        private bool _outcomesContentEnabled = false;
        public bool OutcomesContentEnabled
        {
            get
            {
                return _outcomesContentEnabled;
            }
            set
            {
                _outcomesContentEnabled = value;
                RaisePropertyChanged(nameof(OutcomesContentEnabled));
            }
        }
        private bool _labContentEnabled = false;
        public bool LabContentEnabled
        {
            get
            {
                return _labContentEnabled;
            }
            set
            {
                _labContentEnabled = value;
                RaisePropertyChanged(nameof(LabContentEnabled));
            }
        }
        private bool _microContentEnabled = false;
        public bool MicroContentEnabled
        {
            get
            {
                return _microContentEnabled;
            }
            set
            {
                _microContentEnabled = value;
                RaisePropertyChanged(nameof(MicroContentEnabled));
            }
        }
        private bool _chartContentEnabled = false;
        public bool ChartContentEnabled
        {
            get
            {
                return _chartContentEnabled;
            }
            set
            {
                _chartContentEnabled = value;
                RaisePropertyChanged(nameof(ChartContentEnabled));
            }
        }
        private bool _tableContentEnabled = false;
        public bool TableContentEnabled
        {
            get
            {
                return _tableContentEnabled;
            }
            set
            {
                _tableContentEnabled = value;
                RaisePropertyChanged(nameof(TableContentEnabled));
            }
        }
        #endregion
        #endregion

        #region Selected
        #region Holding
        /// <summary>
        /// Each selection flag ignores a set to its current value. A change to true calls
        /// UpdateContentAreaSelection with this property's name as caller, which clears every other
        /// area. The equality check is what keeps that clearing from re-entering this setter
        /// without end.
        /// </summary>
        private bool _findCasesContentSelected = false;
        public bool FindCasesContentSelected
        {
            get
            {
                return _findCasesContentSelected;
            }
            set
            {
                if (_findCasesContentSelected != value)
                {
                    _findCasesContentSelected = value;
                    RaisePropertyChanged(nameof(FindCasesContentSelected));
                    if (value)
                    {
                        UpdateContentAreaSelection();
                    }
                }
            }
        }
        private bool _preferencesContentSelected = false;
        public bool PreferencesContentSelected
        {
            get
            {
                return _preferencesContentSelected;
            }
            set
            {
                if (_preferencesContentSelected != value)
                {
                    _preferencesContentSelected = value;
                    RaisePropertyChanged(nameof(PreferencesContentSelected));
                    if (value)
                    {
                        UpdateContentAreaSelection();
                    }
                }
            }
        }

        private bool _administrativeContentSelected = false;
        public bool AdministrativeContentSelected
        {
            get
            {
                return _administrativeContentSelected;
            }
            set
            {
                if (_administrativeContentSelected != value)
                {
                    _administrativeContentSelected = value;
                    RaisePropertyChanged(nameof(AdministrativeContentSelected));
                    if (value)
                    {
                        UpdateContentAreaSelection();
                    }
                }
            }
        }
        private bool _allObsContentSelected = false;
        public bool AllObsContentSelected
        {
            get
            {
                return _allObsContentSelected;
            }
            set
            {
                if (_allObsContentSelected != value)
                {
                    _allObsContentSelected = value;
                    RaisePropertyChanged(nameof(AllObsContentSelected));
                    if (value)
                        UpdateContentAreaSelection();
                }
            }
        }
        private bool _preopContentSelected = false;
        public bool PreopContentSelected
        {
            get
            {
                return _preopContentSelected;
            }
            set
            {
                if (_preopContentSelected != value)
                {
                    _preopContentSelected = value;
                    RaisePropertyChanged(nameof(PreopContentSelected));
                    if (value)
                        UpdateContentAreaSelection();
                }
            }
        }
        private bool _outcomesContentSelected = false;
        public bool OutcomesContentSelected
        {
            get
            {
                return _outcomesContentSelected;
            }
            set
            {
                if (_outcomesContentSelected != value)
                {
                    _outcomesContentSelected = value;
                    RaisePropertyChanged(nameof(OutcomesContentSelected));
                    if (value)
                        UpdateContentAreaSelection();
                }
            }
        }
        /// <summary>
        /// Unlike most flags, a set to true also starts the lab timer, even when the flag is
        /// already true. The lab view model only reaches the view through that timer's tick.
        /// </summary>
        private bool _labContentSelected = false;
        public bool LabContentSelected
        {
            get
            {
                return _labContentSelected;
            }
            set
            {
                if (_labContentSelected != value)
                {
                    _labContentSelected = value;
                    RaisePropertyChanged(nameof(LabContentSelected));
                    if (value)
                    {
                        UpdateContentAreaSelection();
                        // Start timer to load lab data. If the user switches tabs before the timer completes, don't bother loading.
                        _loadLabsDelayTimer.Start();
                    }

                }
                else if (value) // If it's already selected, restart the load timer
                {
                    // Start timer to load lab data. If the user switches tabs before the timer completes, don't bother loading.
                    _loadLabsDelayTimer.Start();
                }
            }
        }
        private bool _microContentSelected = false;
        public bool MicroContentSelected
        {
            get
            {
                return _microContentSelected;
            }
            set
            {
                if (_microContentSelected != value)
                {
                    _microContentSelected = value;
                    RaisePropertyChanged(nameof(MicroContentSelected));
                    if (value)
                        UpdateContentAreaSelection();
                }
            }
        }
        /// <summary>
        /// Same timer pattern as the lab flag. LoadCase relies on the already-true branch: after a
        /// load nulls ChartViewModel and sets this flag to true while it is already true, that
        /// branch is what starts the chart timer.
        /// </summary>
        private bool _chartContentSelected = false;
        public bool ChartContentSelected
        {
            get
            {
                return _chartContentSelected;
            }
            set
            {
                if (_chartContentSelected != value)
                {
                    _chartContentSelected = value;
                    RaisePropertyChanged(nameof(ChartContentSelected));
                    if (value)
                    {
                        UpdateContentAreaSelection();
                        // Start timer to load chart data. If the user switches tabs before the timer completes, don't bother loading.
                        _loadChartDelayTimer.Start();
                    }
                }
                else if (value) // If it's already selected, restart the load timer
                {
                    // Start timer to load chart data. If the user switches tabs before the timer completes, don't bother loading.
                    _loadChartDelayTimer.Start();
                }
            }
        }
        private bool _tableContentSelected = false;
        public bool TableContentSelected
        {
            get
            {
                return _tableContentSelected;
            }
            set
            {
                if (_tableContentSelected != value)
                {
                    _tableContentSelected = value;
                    RaisePropertyChanged(nameof(TableContentSelected));
                    if (value)
                        UpdateContentAreaSelection();
                }
            }
        }
        #endregion
        #endregion

        #region Import-Related Properties
        /// <summary>
        /// Bound text for the quick ID search. It is set back to null after each search and at the
        /// end of every LoadCase run.
        /// </summary>
        private string _fastId = null;
        public string FastId
        {
            get
            {
                return _fastId;
            }
            set
            {
                _fastId = value;
                RaisePropertyChanged(nameof(FastId));
            }
        }

        /// <summary>
        /// 1-based position in CaseList, -1 until a list is imported. The loaded case is
        /// CaseList[ImportedListIndex - 1].
        /// </summary>
        private int _importedListIndex = -1;
        public int ImportedListIndex
        {
            get
            {
                return _importedListIndex;
            }
            set
            {
                _importedListIndex = value;
                RaisePropertyChanged(nameof(ImportedListIndex));
            }
        }

        /// <summary>
        /// -1 until a list is imported, then the number of ids in it.
        /// </summary>
        private int _importedListCount = -1;
        public int ImportedListCount
        {
            get
            {
                return _importedListCount;
            }
            set
            {
                _importedListCount = value;
                RaisePropertyChanged(nameof(ImportedListCount));
            }
        }

        /// <summary>
        /// Recomputed from index and count whenever the list position changes.
        /// </summary>
        private bool _previousListEnabled = false;
        public bool PreviousListEnabled
        {
            get
            {
                return _previousListEnabled;
            }
            set
            {
                _previousListEnabled = value;
                RaisePropertyChanged(nameof(PreviousListEnabled));
            }
        }

        private bool _nextListEnabled = false;
        public bool NextListEnabled
        {
            get
            {
                return _nextListEnabled;
            }
            set
            {
                _nextListEnabled = value;
                RaisePropertyChanged(nameof(NextListEnabled));
            }
        }

        /// <summary>
        /// True only while the tab is stepping through an imported list. Picking a single case
        /// clears it together with CaseList.
        /// </summary>
        private bool _caseListLoaded = false;
        public bool CaseListLoaded
        {
            get
            {
                return _caseListLoaded;
            }
            set
            {
                _caseListLoaded = value;
                RaisePropertyChanged(nameof(CaseListLoaded));
            }
        }

        private List<Guid> _caseList = null;
        public List<Guid> CaseList
        {
            get
            {
                return _caseList;
            }
            set
            {
                _caseList = value;
                RaisePropertyChanged(nameof(CaseList));
            }
        }
        #endregion

        #region Miscellaneous
        private bool _isSelected = false;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Raises no change notification and triggers no reload. It only takes effect when the next
        /// LoadCase passes it to LoadCaseData.
        /// </summary>
        private bool _ShowDeletedRecords = false;
        public bool ShowDeletedRecords
        {
            get { return _ShowDeletedRecords; }
            set
            {
                _ShowDeletedRecords = value;
            }
        }

        
        /// <summary>
        /// Has no setter. The constructor fixes it from the app setting for the life of the tab.
        /// </summary>
        private bool _forceHideIdentifiers = false;
        public bool ForceHideIdentifiers
        {
            get
            {
                return _forceHideIdentifiers;
            }
        }

        // The "Show patient identifiers" checkbox can't turn identifiers on while they are force-hidden.
        public bool ShowPatientIdsEnabled => AdministrativeContentEnabled && !ForceHideIdentifiers;
        #endregion

        /// <summary>
        /// Passed on to the find-cases and lab view models as well. This class subscribes to its
        /// progress event in the constructor.
        /// </summary>
        private DbAccessor _accessor = null;

        /// <summary>
        /// Delay before a selected chart or lab area receives its view model: 500 ms for the chart
        /// and 100 ms for labs, set in the constructor.
        /// </summary>
        private DispatcherTimer _loadChartDelayTimer;
        private DispatcherTimer _loadLabsDelayTimer;

        /// <summary>
        /// Name of the selection property chosen last, recorded by UpdateContentAreaSelection. List
        /// navigation passes it to LoadCase so the next case opens on the same area.
        /// </summary>
        private string _lastSelectedContentArea = null;

        /// <summary>
        /// Supplies ShowIdSettingChanged, which each loaded case with identifiers shown is hooked
        /// to. It is also handed to the find-cases view model.
        /// </summary>
        private MainWindowViewModel _parentModel = null;

        public CaseTabContentsControlViewModel(DbAccessor accessor, MainWindowViewModel parentModel)
        {
            // Disable patient ID's by default
            _forceHideIdentifiers = false;
            _forceHideIdentifiers = false;
            // Any casing of "true" turns hiding on because the setting is lowercased first; any
            // other value leaves it off.
            if (ConfigurationManager.AppSettings["ForceHideIdentifiers"].ToLower() == "true")
            {
                _forceHideIdentifiers = true;
            }

            _accessor = accessor;
            
            // Subscribed before any load, so progress from LoadCaseData reaches LoadingMessage.
            _accessor.LoadProgressUpdated += Accessor_LoadProgressUpdated;

            // Get parent context so the tab can pull some user info (e.g. Admin status)
            _parentModel = parentModel;

            // Actions depending on other config
            if (_accessor.InstitutionCount > 1)
                MultiInstitutionDisplayEnabled = true;

            // Runs before the timers below are created. It works because all other selection flags
            // are still false, so none of their setters reaches a timer. Setting the chart or lab
            // flag to true at this point would reach a null timer.
            FindCasesContentSelected = true; // Opening a new tab will select the "Find Cases" content area by default.
            TabLabel = "(No case loaded)";

            // The find-cases view model is how single cases and imported lists come in. Its two
            // events lead to the handlers further down.
            FindCasesViewModel = new FindCasesControlViewModel(accessor, parentModel);
            FindCasesViewModel.CaseRequested += FindCasesViewModel_CaseRequested;
            FindCasesViewModel.CaseListRequested += FindCasesViewModel_CaseListRequested;

            _loadChartDelayTimer = new DispatcherTimer();
            _loadChartDelayTimer.Interval = TimeSpan.FromMilliseconds(500);
            _loadChartDelayTimer.Tick += _loadChartDelayTimer_Tick;

            _loadLabsDelayTimer = new DispatcherTimer();
            _loadLabsDelayTimer.Interval = TimeSpan.FromMilliseconds(100);
            _loadLabsDelayTimer.Tick += _loadLabsDelayTimer_Tick;
        }

        /// <summary>
        /// Stops itself first, so it fires once per start. It promotes the held lab view model only
        /// if none is shown yet, so further ticks after the same load keep the same instance.
        /// </summary>
        private void _loadLabsDelayTimer_Tick(object sender, EventArgs e)
        {
            _loadLabsDelayTimer.Stop();

            if (LabViewModel == null && _labViewModelHolder != null)
            {
                LabViewModel = _labViewModelHolder;
            }
        }

        /// <summary>
        /// Chart counterpart of the lab tick: one firing per start, and promotion only while
        /// ChartViewModel is null.
        /// </summary>
        private void _loadChartDelayTimer_Tick(object sender, EventArgs e)
        {
            _loadChartDelayTimer.Stop();

            if (ChartViewModel == null && _chartViewModelHolder != null)
            {
                ChartViewModel = _chartViewModelHolder;
            }
        }

        /// <summary>
        /// Exactly one hit loads that case. Zero or several hits show a message and load nothing.
        /// FastId is cleared in each of these cases; only the null early return leaves it
        /// untouched.
        /// </summary>
        public void PerformFastIdSearch()
        {
            if (FastId == null) return;

            var results = _accessor.SearchCasesById(FastId);
            if (results.Count == 1)
            {
                LoadCase(results[0].CyvavikCaseId);
            }
            else if (results.Count > 1)
            {
                MessageBox.Show("Multiple results found with the given ID.");
            }
            else if (results.Count == 0)
            {
                MessageBox.Show("No cases found with given ID.");
            }
            FastId = null; // Clears the contents of the textbox
        }

        /// <summary>
        /// LoadCaseData runs inside Task.Run in LoadCase, so progress can be raised off the UI
        /// thread. Dispatcher.Invoke moves the bound property update onto the UI thread and blocks
        /// the raising thread until the update is done.
        /// </summary>
        private void Accessor_LoadProgressUpdated(object sender, LoadProgressUpdatedEventArgs e)
        {
            // Set page content on the UI thread
            System.Windows.Application.Current.Dispatcher.Invoke(
                new System.Threading.ThreadStart(() =>
                {
                    LoadingMessage = e.CurrentElement;
                }), null);
        }

        /// <summary>
        /// Async void, so callers cannot await it and each call returns to them at the first await.
        /// Any exception inside the try is caught here and never reaches the caller.
        /// </summary>
        public async void LoadCase(Guid input, string contentArea = null, List<string> expandedMeasureGroups = null, List<string> closedGroups = null)
        {
            LoadingInProgress = true;
            try
            {
                // With no earlier case the patient-ID setting defaults to true. Otherwise the
                // previous case's choice carries over to the new one.
                bool previousPatientSetting = CaseData?.ShowPatientIds ?? true;

                CaseModel _caseDataTemp;
                // Database work runs on the thread pool. The code after the await continues on the
                // calling context, which for a UI-thread caller lets it set bound properties
                // directly.
                _caseDataTemp = await Task.Run<CaseModel>(() =>
                {
                    return _accessor.LoadCaseData(input, ShowDeletedRecords);
                });
                
                // If configured to hide identifiers, do it here
                if (_forceHideIdentifiers)
                {
                    // Every identifying field on the new case is replaced before it is published
                    // to CaseData, and the case is not hooked to the parent's ID-setting event.
                    _caseDataTemp.ShowPatientIds = false;
                    _caseDataTemp.RoomName = "(Room Name Hidden)";

                    // The institution is replaced by a new object with ID -10 whose names only say
                    // that it is hidden.
                    _caseDataTemp.Institution = new CyvavikInstitution()
                    {
                        ID = -10,
                        Name = "(Institution Name Hidden)",
                        ShortName = "N/A"
                    };

                    // Hide Locations
                    _caseDataTemp.Locations = new List<Location>();
                    _caseDataTemp.Locations.Add(new Location() { LocationName = "(Locations Hidden)" });

                    // Hide service names for items that use them for dispay name generation
                    _caseDataTemp.AimsSurgicalService = "(Original Service Name Hidden)";
                }
                else
                {
                    // Copy the ShowPatientIds setting across cases, and attach the case data to the ShowIdSettingChanged event
                    _caseDataTemp.ShowPatientIds = previousPatientSetting;
                    // Only cases that show identifiers report ShowPatientIds toggles to the parent
                    // view model.
                    _caseDataTemp.ShowPatientIdsChanged += _parentModel.ShowIdSettingChanged;
                }

                // Published only after the identifying fields are set, so bindings never see the
                // unhidden case.
                CaseData = _caseDataTemp;

                // Set table label; include institution short name if we're displaying multi-institution data
                if (MultiInstitutionDisplayEnabled && !ForceHideIdentifiers)
                {
                    // The format 0.## keeps up to two decimals and drops trailing zeros: an
                    // AgeInYears of 2.456 shows as 2.46, and 3 shows as 3.
                    TabLabel = String.Format("{0:0.##} years, {1}, {2}", CaseData.AgeInYears, CaseData.Sex, CaseData.Institution.ShortName);
                }
                else
                {
                    TabLabel = String.Format("{0:0.##} years, {1}", CaseData.AgeInYears, CaseData.Sex);
                }
                
                AdministrativeContentEnabled = true;

                // Hold on to search results if any
                string searchTerm = AllObsViewModel?.SearchString;
                // The previous search text is read before the view model is replaced, then applied
                // to the new one, which searches this case's records.
                AllObsViewModel = new GlobalSearchViewModel(CaseData.CaseRecords, CaseData.CaseTime);
                AllObsViewModel.SearchString = searchTerm;

                AllObsContentEnabled = true;

                PreopViewModel = new PreopControlViewModel(CaseData.PreopCategories);
                PreopContentEnabled = true;

                OutcomesViewModel = new PreopControlViewModel(CaseData.OutcomeCategories);
                OutcomesContentEnabled = true;

                // Set defaults for which chart groups are open, and which are closed
                if (expandedMeasureGroups == null) expandedMeasureGroups = new List<string>();
                // Applied when no groups are passed, as on a direct load or during list navigation
                // while ChartViewModel was still null. In that case All Staff, Notes and Labs
                // start closed.
                if (closedGroups == null) closedGroups = new List<string>() { "All Staff", "Notes", "Labs" };

                // The chart is built now against the accessor's chart config cache, but hidden by
                // nulling ChartViewModel. The chart timer shows it once the chart area is
                // selected.
                _chartViewModelHolder = new CaseChartControlViewModel(CaseData, _accessor.ChartConfigCache, expandedMeasureGroups, closedGroups);
                ChartViewModel = null;
                ChartContentEnabled = true;

                // Same deferral for labs: built here, hidden here, and shown by the lab timer.
                _labViewModelHolder = new LabControlViewmodel(_accessor, CaseData);
                LabViewModel = null;
                LabContentEnabled = true;

                MicroContentEnabled = true;

                TableViewModel = new TableViewControlViewModel(CaseData);
                // TableViewModel is always built, but the table area is only enabled when
                // identifiers are shown. When they are force-hidden, the flag stays at its initial
                // false.
                if (!ForceHideIdentifiers)
                {
                    TableContentEnabled = true;
                }                

                // A passed area name goes straight to UpdateContentAreaSelection, selecting that
                // property's area. A chart or lab name that is already selected still starts its
                // timer through the setter's already-true branch.
                if (contentArea != null)
                {
                    UpdateContentAreaSelection(contentArea);
                }
                else
                {
                    // If the chart was already selected, this set takes the setter's already-true
                    // branch, and that is what starts the timer for the new chart.
                    ChartContentSelected = true;
                }

            }
            catch (Exception ex)
            {
                // Any failure in loading or building view models ends here: the user sees a
                // generic message and the exception is logged. Properties set before the failure
                // keep their new values.
                MessageBox.Show("An error occurred while trying to load case data.");
                CyvavikLogging.LogEvent("Error while loading case data into viewer", LogEventSeverity.Error, ex, "CaseViewerV2");
            }
            // Runs whether or not the load failed.
            LoadingInProgress = false;
            FastId = null;
        }

        /// <summary>
        /// Picking one case leaves list mode, so the imported list is dropped before loading.
        /// </summary>
        private void FindCasesViewModel_CaseRequested(object sender, CaseRequestedEventArgs e)
        {
            CaseList = null;
            CaseListLoaded = false;
            LoadCase(e.Case.CyvavikCaseId);
        }

        /// <summary>
        /// Reloads the current case by id, so CaseData must already be set. It uses the default
        /// content area and chart groups, so the chart area is selected afterwards.
        /// </summary>
        public void RefreshCase()
        {
            LoadCase(CaseData.CyvavikCaseId);
        }

        /// <summary>
        /// Enters list mode at position 1. With three ids the count is 3, Next is enabled (1 &lt;
        /// 3), Previous is disabled, and CaseList[0] loads. With an empty list Next stays disabled
        /// and the CaseList[0] lookup throws.
        /// </summary>
        private void FindCasesViewModel_CaseListRequested(object sender, CaseListRequestedEventArgs e)
        {
            CaseList = e.CaseList;

            CaseListLoaded = true;
            ImportedListCount = e.CaseList.Count();
            ImportedListIndex = 1;
            PreviousListEnabled = false;
            NextListEnabled = ImportedListIndex < ImportedListCount;

            LoadCase(CaseList[ImportedListIndex - 1]);
        }
        /// <summary>
        /// Bounds are checked by UpdateCaseListIndex, which throws past either end. NextListEnabled
        /// and PreviousListEnabled mark when these calls are in range.
        /// </summary>
        public void NextCaseInList()
        {
            UpdateCaseListIndex(ImportedListIndex + 1);
        }

        public void PreviousCaseInList()
        {
            UpdateCaseListIndex(ImportedListIndex - 1);
        }

        public void UpdateCaseListIndex (int index)
        {
            // The index is 1-based and must lie in 1..ImportedListCount. Before any list is
            // imported the count is -1, so every index throws.
            if(index < 1 || index > ImportedListCount)
                throw new InvalidOperationException("Case list number out of range");

            // Chart group state is read from the case being left, so the next case opens with the
            // same groups. Both values are null if no chart was shown, and LoadCase then uses its
            // defaults.
            List<string> expanded = ChartViewModel?.GetVisibleMeasureGroups();
            List<string> closed = ChartViewModel?.GetClosedGroups();

            // With a count of 3, moving to 3 disables Next (3 < 3 is false) and enables Previous
            // (3 > 1).
            ImportedListIndex = index;
            NextListEnabled = ImportedListIndex < ImportedListCount;
            PreviousListEnabled = ImportedListIndex > 1;

            LoadCase(CaseList[ImportedListIndex - 1], _lastSelectedContentArea, expanded, closed);
        }

        /// <summary>
        /// CallerMemberName fills propertyName with the calling selection property's name, making
        /// that the one flag left true; LoadCase passes a name explicitly instead. A name that
        /// matches none of the ten flags clears them all.
        /// </summary>
        private void UpdateContentAreaSelection([CallerMemberName] string propertyName = null)
        {
            // Clear any other content area that may have been selected
            FindCasesContentSelected = propertyName == nameof(FindCasesContentSelected);
            // When the chart or lab flag is the one named, its setter sees true again and takes
            // its already-selected branch, which starts that area's timer.
            ChartContentSelected = propertyName == nameof(ChartContentSelected);
            AdministrativeContentSelected = propertyName == nameof(AdministrativeContentSelected);
            AllObsContentSelected = propertyName == nameof(AllObsContentSelected);
            PreopContentSelected = propertyName == nameof(PreopContentSelected);
            OutcomesContentSelected = propertyName == nameof(OutcomesContentSelected);
            LabContentSelected = propertyName == nameof(LabContentSelected);
            MicroContentSelected = propertyName == nameof(MicroContentSelected);
            TableContentSelected = propertyName == nameof(TableContentSelected);
            PreferencesContentSelected = propertyName == nameof(PreferencesContentSelected);

            // Recorded after all flags are set, even for a name that matches no flag.
            _lastSelectedContentArea = propertyName;
        }
    }
}
