/*
 * Loads the import overviews on a background worker as soon as it is constructed, then selects the
 * first one. Selecting an overview clears the current module and target date, makes the window
 * rebuild its month columns, and rebuilds the module and source-system filter lists, which
 * reapplies the DataView row filter. A click on a month cell sets module, source system and month,
 * which together key the target-date list in CurrentModuleMonth. A click on one of those dates
 * sets CurrentTargetDate. Anything that changes which rows are visible clears this selection
 * chain.
 */
using System;
using System.Windows;
using System.Data;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;

namespace BrideBex.ImportManagerDashboard; 

internal class Overview_ViewModel : INotifyPropertyChanged {
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Each entry supplies the month table, its filtered view, the target-date details and the list
    /// of old sources used below.
    /// </summary>
    ObservableCollection<InstanceDatabaseLevel> instanceDatabaseOverviews;
    InstanceDatabaseLevel currentInstanceDatabaseOverview;

    BackgroundWorker OverviewWorker;
    bool workerInProgress;

    string currentModule;
    string currentSourceSystem;
    DateTime currentMonth;
    bool _hideOldSources;
    TargetDateLevel currentTargetDate;

    public ObservableCollection<InstanceDatabaseLevel> InstanceDatabaseOverviews {
        get { return instanceDatabaseOverviews; }
        set {
            if (instanceDatabaseOverviews != value) {
                instanceDatabaseOverviews = value;
                RaisePropertyChanged("InstanceDatabaseOverviews");
            }
        }
    }

    /// <summary>
    /// The order matters here. Module and target date are cleared before CurrentModuleMonth is
    /// announced, so that list resolves to null instead of looking up the old selection in the new
    /// overview. The grid columns are rebuilt for the new table before bindings learn of the
    /// switch, and the filter lists are rebuilt last.
    /// </summary>
    public InstanceDatabaseLevel CurrentInstanceDatabaseOverview {
        get { return currentInstanceDatabaseOverview; }
        set {
            if (currentInstanceDatabaseOverview != value) {
                currentInstanceDatabaseOverview = value;

                CurrentModule = null;
                CurrentTargetDate = null;

                RaisePropertyChanged("CurrentModuleMonth");

                Parent.UpdateOverviewGridStyle(currentInstanceDatabaseOverview.MonthDetails);

                RaisePropertyChanged("CurrentInstanceDatabaseOverview");

                UpdateModuleSourceSystemLists();
            }
        }
    }

    public bool WorkerInProgress {
        get { return workerInProgress; }
        set {
            if (workerInProgress != value) {
                workerInProgress = value;
                RaisePropertyChanged("WorkerInProgress");
            }
        }
    }

    public string CurrentModule {
        get { return currentModule; }
        set {
            if (currentModule != value) {
                currentModule = value;
                RaisePropertyChanged("CurrentModule");
            }
        }
    }

    public string CurrentSourceSystem {
        get { return currentSourceSystem; }
        set {
            if (currentSourceSystem != value) {
                currentSourceSystem = value;
                RaisePropertyChanged("CurrentSourceSystem");
            }
        }
    }

    public DateTime CurrentMonth {
        get { return currentMonth; }
        set {
            if (currentMonth != value) {
                currentMonth = value;
                RaisePropertyChanged("CurrentMonth");
            }
        }
    }

    /// <summary>
    /// Unlike the other setters there is no equality check, so assigning the same value still
    /// reapplies the filters.
    /// </summary>
    public bool HideOldSources {
        get { return _hideOldSources; }
        set {
            _hideOldSources = value;
            RaisePropertyChanged("HideOldSources");
            ApplyFilters();
        }
    }

    /// <summary>
    /// Computed on each read, and null until a module and source system are chosen. The three
    /// selections form a tuple key, and tuples compare by value. For example, a new tuple ("M1",
    /// "S1", 1 March 2024) finds the entry stored under those same values.
    /// </summary>
    public ObservableCollection<TargetDateLevel> CurrentModuleMonth {
        get {
            if (CurrentModule != null && CurrentSourceSystem != null && CurrentMonth != null) {
                return CurrentInstanceDatabaseOverview.TargetDateDetails[new Tuple<string, string, DateTime>(CurrentModule, CurrentSourceSystem, CurrentMonth)];
            }
            else return null;
        }
    }

    public TargetDateLevel CurrentTargetDate {
        get { return currentTargetDate; }
        set {
            if (currentTargetDate != value) {
                currentTargetDate = value;
                RaisePropertyChanged("CurrentTargetDate");
            }
        }
    }

    /// <summary>
    /// Used only to ask the window to rebuild the overview grid columns.
    /// </summary>
    MainWindow Parent { get; }

    /// <summary>
    /// The lists must exist before the worker finishes, because UpdateModuleSourceSystemLists
    /// clears and refills them.
    /// </summary>
    public Overview_ViewModel(MainWindow parent) {
        Parent = parent;

        ModuleList = new ObservableCollection<string>();
        SourceSystemList = new ObservableCollection<string>();

        InitializeOverviewWorker();
        OverviewWorker.RunWorkerAsync();
    }

    #region Worker

    private void InitializeOverviewWorker() {
        OverviewWorker = new BackgroundWorker();
        OverviewWorker.DoWork += OverviewWorker_DoWork;
        OverviewWorker.RunWorkerCompleted += OverviewWorker_RunWorkerCompleted;
    }

    /// <summary>
    /// Runs off the UI thread. Both the database read and every status calculation happen here, so
    /// the completion handler only has to pick the first overview.
    /// </summary>
    private void OverviewWorker_DoWork(object sender, DoWorkEventArgs e) {
        WorkerInProgress = true;
        InstanceDatabaseOverviews = DBAccessor.GetOverviewTable();

        foreach (var instance in InstanceDatabaseOverviews) {
            instance.UpdateStatuses();
        }
    }

    /// <summary>
    /// Runs on the UI thread. On failure the overviews are dropped and the message is shown. On
    /// success the first overview is selected, which starts the grid rebuild and filter reset in
    /// CurrentInstanceDatabaseOverview.
    /// </summary>
    private void OverviewWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
        if (e.Error != null) {
            InstanceDatabaseOverviews = null;
            WorkerInProgress = false;
            MessageBox.Show("Loading the overview failed: " + e.Error.Message);
            return;
        }
        CurrentInstanceDatabaseOverview = InstanceDatabaseOverviews[0];
        WorkerInProgress = false;
    }

    #endregion

    #region Lists

    ObservableCollection<string> moduleList;
    string filteredModule;
    ObservableCollection<string> sourceSystemList;
    string filteredSourceSystem;

    public ObservableCollection<string> ModuleList {
        get { return moduleList; }
        set {
            if (moduleList != value) {
                moduleList = value;
                RaisePropertyChanged("ModuleList");
            }
        }
    }

    /// <summary>
    /// Every real change rebuilds the row filter at once, before the change is announced.
    /// </summary>
    public string FilteredModule {
        get { return filteredModule; }
        set {
            if (filteredModule != value) {
                filteredModule = value;
                ApplyFilters();
                RaisePropertyChanged("FilteredModule");
            }
        }
    }

    public ObservableCollection<string> SourceSystemList {
        get { return sourceSystemList; }
        set {
            if (sourceSystemList != value) {
                sourceSystemList = value;
                RaisePropertyChanged("SourceSystemList");
            }
        }
    }

    public string FilteredSourceSystem {
        get { return filteredSourceSystem; }
        set {
            if (filteredSourceSystem != value) {
                filteredSourceSystem = value;
                ApplyFilters();
                RaisePropertyChanged("FilteredSourceSystem");
            }
        }
    }

    /// <summary>
    /// Both filters are set to null first so that the final assignments of "(All)" always count as
    /// changes and reapply the filters to the new overview's view. If the filters were still
    /// "(All)" from the previous overview, the setters would skip ApplyFilters.
    /// </summary>
    private void UpdateModuleSourceSystemLists() {
        FilteredModule = null;
        FilteredSourceSystem = null;
        ModuleList.Clear();
        SourceSystemList.Clear();

        ModuleList.Add("(All)");
        SourceSystemList.Add("(All)");

        foreach(DataRow row in CurrentInstanceDatabaseOverview.MonthDetails.Rows) {
            // Duplicates are dropped ignoring case, so if "Sales" and "SALES" both occur, only the
            // first spelling is listed.
            if(!ModuleList.Contains(row["Module"].ToString(), StringComparer.OrdinalIgnoreCase)) {
                ModuleList.Add(row["Module"].ToString());
            }

            if (!SourceSystemList.Contains(row["Source System"].ToString(), StringComparer.OrdinalIgnoreCase)) {
                SourceSystemList.Add(row["Source System"].ToString());
            }
        }

        // The sorted copies replace the collections rather than reordering them, so the property
        // setters notify bindings of new lists.
        ModuleList = new ObservableCollection<string>(from x in ModuleList
                                                       orderby x
                                                       select x);

        SourceSystemList = new ObservableCollection<string>(from x in SourceSystemList
                                                             orderby x
                                                             select x);

        FilteredModule = "(All)";
        FilteredSourceSystem = "(All)";
    }

    /// <summary>
    /// Builds one DataView RowFilter expression with its clauses joined by AND. With no clauses the
    /// filter is empty and every row shows. Single quotes are doubled for the expression's string
    /// literals; for example, a module A'B becomes Module = 'A''B'. "Source System" is bracketed
    /// because it contains a space.
    /// </summary>
    private void ApplyFilters() {
        var filters = new List<string>();

        if (FilteredModule != null && FilteredModule != "(All)") {
            filters.Add("Module = '" + FilteredModule.Replace("'", "''") + "'");
        }

        if (FilteredSourceSystem != null && FilteredSourceSystem != "(All)") {
            filters.Add("[Source System] = '" + FilteredSourceSystem.Replace("'", "''") + "'");
        }

        // Each old source adds a clause that hides only rows matching both its module and its
        // source system. For example, ("M1", "S1") gives ([Module] <> 'M1' OR [Source System] <>
        // 'S1'). A null part becomes an empty literal ''.
        if (HideOldSources) {
            foreach (var source in currentInstanceDatabaseOverview.OldSources) {
                filters.Add("([Module] <> '" + source.Item1?.Replace("'", "''") + "' OR [Source System] <> '" + source.Item2?.Replace("'", "''") + "')");
            }
        }

        CurrentInstanceDatabaseOverview.MonthDetailsView.RowFilter = string.Join(" AND ", filters);

        // The selected cell may now be filtered out, so the module and target-date selection is
        // cleared and the detail list resolves to null.
        CurrentModule = null;
        CurrentTargetDate = null;
        RaisePropertyChanged("CurrentModuleMonth");
    }

    #endregion

    /// <summary>
    /// Re-selecting the same cell changes nothing, so a chosen target date survives it.
    /// CurrentModuleMonth is announced only after all three parts are set, so the lookup sees a
    /// complete key. The old target date is then cleared because it belongs to another list.
    /// </summary>
    public void ChangeModuleMonth(string module, string sourceSystem, DateTime month) {
        if (CurrentModule != module || CurrentSourceSystem != sourceSystem || CurrentMonth != month) {

            CurrentModule = module;
            CurrentSourceSystem = sourceSystem;
            CurrentMonth = month;
            RaisePropertyChanged("CurrentModuleMonth");

            CurrentTargetDate = null;
        }
    }

    public void ChangeTargetDate(TargetDateLevel targetDate) {
        CurrentTargetDate = targetDate;
    }

    private void RaisePropertyChanged(string propertyName) {
        if (PropertyChanged != null) {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
