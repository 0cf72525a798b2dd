/*
 * View model behind the main window's tabs. Its constructor points DBAccessor at the given
 * connection, creates the log and overview view models, and loads modules, instances and handoff
 * settings, all through that shared accessor. The column check runs synchronously on the UI
 * thread. File parsing runs on one reusable BackgroundWorker, and its state is mirrored in
 * ParseFileDataInProgress and its negation for binding. Each settable property notifies bindings
 * only when it is assigned a different value, compared by reference for collections and instances.
 */
using BrideBex.ConnectionManagement;
using BrideBex.ImportManagerDashboard.LogViewer;
using System.Windows;
using System;
using System.Data;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;

namespace BrideBex.ImportManagerDashboard;

internal class MainWindow_ViewModel : INotifyPropertyChanged {
    public event PropertyChangedEventHandler PropertyChanged;

    #region BackingFields

    LogViewer_ViewModel logViewer_ViewModel;
    Overview_ViewModel overview_ViewModel;
    List<string> modules;
    ObservableCollection<HandoffConfiguration> handoffSettings;
    ObservableCollection<Instance> instances;
    Instance columnCheckerInstance;
    string columnCheckerFileName;
    ObservableCollection<CheckColumnResults> checkColumnResults;
    Instance parseFileDataInstance;
    string parseFileDataFileName;
    DataTable parseFileDataResults;
    /// <summary>
    /// Created once by InitializeParseFileWorker and reused for every parse. It is also handed to
    /// DBAccessor.ParseFileData so the parse can see cancellation requests.
    /// </summary>
    BackgroundWorker ParseFileWorker;
    bool parseFileDataInProgress;

    #endregion

    #region Properties

    public LogViewer_ViewModel LogViewer_ViewModel { 
        get { return logViewer_ViewModel; }
        set {
            if (logViewer_ViewModel != value) {
                logViewer_ViewModel = value;
                RaisePropertyChanged("LogViewer_ViewModel");
            }
        }
    }

    public Overview_ViewModel Overview_ViewModel {
        get { return overview_ViewModel; }
        set {
            if (overview_ViewModel != value) {
                overview_ViewModel = value;
                RaisePropertyChanged("Overview_ViewModel");
            }
        }
    }

    public List<string> Modules {
        get { return modules; }
        set {
            if (modules != value) {
                modules = value;
                RaisePropertyChanged("Modules");
            }
        }
    }

    public ObservableCollection<HandoffConfiguration> HandoffSettings {
        get { return handoffSettings; }
        set {
            if (handoffSettings != value) {
                handoffSettings = value;
                RaisePropertyChanged("Configurations");
            }
        }
    }

    public ObservableCollection<Instance> Instances {
        get { return instances; }
        set {
            if (instances != value) {
                instances = value;
                RaisePropertyChanged("Instances");
            }
        }
    }

    public Instance ColumnCheckerInstance {
        get { return columnCheckerInstance; }
        set {
            if (columnCheckerInstance != value) {
                columnCheckerInstance = value;
                RaisePropertyChanged("ColumnCheckerInstance");
            }
        }
    }

    public string ColumnCheckerFileName {
        get { return columnCheckerFileName; }
        set {
            if (columnCheckerFileName != value) {
                columnCheckerFileName = value;
                RaisePropertyChanged("ColumnCheckerFileName");
            }
        }
    }

    public ObservableCollection<CheckColumnResults> CheckColumnResults {
        get { return checkColumnResults; }
        set {
            if (checkColumnResults != value) {
                checkColumnResults = value;
                RaisePropertyChanged("CheckColumnResults");
            }
        }
    }

    public Instance ParseFileDataInstance {
        get { return parseFileDataInstance; }
        set {
            if (parseFileDataInstance != value) {
                parseFileDataInstance = value;
                RaisePropertyChanged("ParseFileDataInstance");
            }
        }
    }

    public string ParseFileDataFileName {
        get { return parseFileDataFileName; }
        set {
            if (parseFileDataFileName != value) {
                parseFileDataFileName = value;
                RaisePropertyChanged("ParseFileDataFileName");
            }
        }
    }

    public DataTable ParseFileDataResults {
        get { return parseFileDataResults; }
        set {
            if (parseFileDataResults != value) {
                parseFileDataResults = value;
                RaisePropertyChanged("ParseFileDataResults");
            }
        }
    }

    /// <summary>
    /// ParseFileDataNotInProgress has no field or setter of its own, so its change is announced
    /// here. Without the second notification, bindings to it would keep showing the old value.
    /// </summary>
    public bool ParseFileDataInProgress {
        get { return parseFileDataInProgress; }
        set {
            if (parseFileDataInProgress != value) {
                parseFileDataInProgress = value;
                RaisePropertyChanged("ParseFileDataInProgress");
                RaisePropertyChanged("ParseFileDataNotInProgress");
            }   
        }
    }

    public bool ParseFileDataNotInProgress {
        get { return !ParseFileDataInProgress; }
    }

    #endregion

    /// <summary>
    /// SetConnectionString must come first. Every DBAccessor call below uses that connection
    /// string, and so does the query that the Overview_ViewModel constructor starts on its worker.
    /// </summary>
    public MainWindow_ViewModel(CyvavikConnection connection, MainWindow parent) {
        ParseFileDataInProgress = false;
        DBAccessor.SetConnectionString(connection.BuildConnectionString());

        LogViewer_ViewModel = new LogViewer_ViewModel();
        Overview_ViewModel = new Overview_ViewModel(parent);

        Modules = DBAccessor.GetModules();
        Instances = DBAccessor.GetInstances();
        // Both instance pickers start on the first instance returned. If the list is empty they
        // are left unset.
        if(Instances.Count > 0) {
            ColumnCheckerInstance = Instances[0];
            ParseFileDataInstance = Instances[0];
        }

        // The worker must exist before ParseFileData or CancelParseFileData can be called.
        InitializeParseFileWorker();

        HandoffSettings = DBAccessor.GetHandoffSettings();

    }

    #region OrganizationsTab

    public DataTable GetOrganizationMetadata() {
        return DBAccessor.GetOrganizationMetadata();
    }

    #endregion

    #region EnsembleSettingsTab

    /// <summary>
    /// If the file check fails, the previous results stay. An empty result collection means every
    /// row passed, and this is reported in a message box. Otherwise the new collection replaces the
    /// old one and the bound view shows it.
    /// </summary>
    public void CheckColumns() {
        if (CheckFileName(ColumnCheckerInstance.ID, ColumnCheckerFileName)) {
            CheckColumnResults = DBAccessor.CheckColumns(ColumnCheckerInstance.ID, ColumnCheckerFileName);

            if (CheckColumnResults.Count == 0) {
                MessageBox.Show("All rows in " + ColumnCheckerFileName + " have the correct number of columns.");
            }
        }
    }

    /// <summary>
    /// Shows a message and returns false for a null or empty name, or when DBAccessor reports that
    /// the file does not exist for the given instance. A name made only of spaces is not empty, so
    /// it goes on to the existence check.
    /// </summary>
    public bool CheckFileName(int instanceID, string fileName) {
        if (fileName == null || fileName.Length == 0) {
            MessageBox.Show("Please enter a file name.");
            return false;
        }

        if (!DBAccessor.FileExists(instanceID, fileName)) {
            MessageBox.Show("File " + fileName +" does not exist.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// The instance ID and file name are captured together for validation and as the worker
    /// argument. If a parse is already running and the name validates, the call requests
    /// cancellation and returns instead of starting a second run, because a BackgroundWorker cannot
    /// run twice at once.
    /// </summary>
    public void ParseFileData() {
        Tuple<int, string> inputParameters = new Tuple<int, string>(ParseFileDataInstance.ID, ParseFileDataFileName);
        if (CheckFileName(inputParameters.Item1, inputParameters.Item2)) {

            if (ParseFileWorker.IsBusy) {
                ParseFileWorker.CancelAsync();
                return;
            }

            // Set before starting so the busy state shows at once. RunWorkerCompleted clears it.
            ParseFileDataInProgress = true;
            ParseFileWorker.RunWorkerAsync(inputParameters);
        }
    }

    private void InitializeParseFileWorker() {
        ParseFileWorker = new BackgroundWorker();
        ParseFileWorker.WorkerSupportsCancellation = true;
        ParseFileWorker.DoWork += ParseFileWorker_DoWork;
        ParseFileWorker.RunWorkerCompleted += ParseFileWorker_RunWorkerCompleted;
    }

    /// <summary>
    /// Runs on a thread-pool thread. If cancellation was requested while the parse ran, its result
    /// is dropped and the run is marked cancelled, so the completion handler leaves the previous
    /// results in place.
    /// </summary>
    private void ParseFileWorker_DoWork(object sender, DoWorkEventArgs e) {
        DataTable result = DBAccessor.ParseFileData(ParseFileDataInstance.ID, ParseFileDataFileName, ParseFileWorker);
        if (!((BackgroundWorker)sender).CancellationPending) {
            e.Result = result;
        } else { 
            e.Cancel = true;
        }
    }

    /// <summary>
    /// Only sets a request flag. The run stops when DBAccessor.ParseFileData, or the check after
    /// it, notices the flag. Called while idle, it just sets the flag, and the next RunWorkerAsync
    /// clears it.
    /// </summary>
    public void CancelParseFileData() {
        ParseFileWorker.CancelAsync();
    }

    /// <summary>
    /// Runs on the UI thread. An error is shown in a message box and a cancelled run is ignored;
    /// both leave the last results in place. Only a completed run replaces them, and the
    /// in-progress flag is cleared in every case.
    /// </summary>
    private void ParseFileWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
        if (e.Error != null) {
            MessageBox.Show("Parsing file data failed: " + e.Error.Message);
        } else if (!e.Cancelled) {
            ParseFileDataResults = e.Result as DataTable;
        }
        ParseFileDataInProgress = false;
    }


    #endregion

    #region ViewModel

    /// <summary>
    /// The event is raised only when something is subscribed.
    /// </summary>
    private void RaisePropertyChanged(string propertyName) {
        if (PropertyChanged != null) {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    #endregion

}
