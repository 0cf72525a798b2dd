using System.Data.SqlClient;
using System.ComponentModel;
using System.ServiceModel;

using BrideBex.ConnectionManagement;
using BrideBex.CyvavikWebService;
using SqlTableLibrary;

namespace BrideBex.RegistryImport
{
    /// <summary>
    /// The ViewModel for the Registry Suite.
    /// </summary>
    /// <remarks>
    /// Tracks the progress of a registry import: it synchronizes the registry definitions
    /// and then runs the file processor.
    /// </remarks>
    internal abstract class Progress_ViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Not set by this class. It must be assigned before ContentSync runs, because
        /// contentSync_DoWork builds its connection string from it on the worker thread.
        /// </summary>
        protected CyvavikConnection connection;
        protected readonly int CyvavikRegistryID;
        protected BackgroundWorker FileProcessor;
        protected string logName;
        /// <summary>
        /// Set by CancelImport even when the file processor is idle, so a cancel during
        /// synchronization stops contentSync_RunWorkerCompleted from starting the processor.
        /// </summary>
        protected bool cancel;

        #region CurrentRow
        private int currentRow = 0;

        /// <summary>
        /// How far along in the current stage of the operation are we?
        /// 
        /// This number is used in displaying the progress of the operation - if
        /// CurrentRow == TotalRows, the application shows 100% complete.
        /// </summary>
        public int CurrentRow
        {
            get
            {
                return this.currentRow;
            }
            set
            {
                // The equality guard means bound views are notified only on a real change, not on
                // every progress report that sets the same value.
                if (this.currentRow != value)
                {
                    this.currentRow = value;
                    this.RaisePropertyChanged("CurrentRow");
                }
            }
        }
        #endregion

        #region TotalRows
        private int totalRows = 0;

        /// <summary>
        /// How many total items are there in the current stage of the operation?
        /// 
        /// This number is used in displaying the progress of the operation - if
        /// CurrentRow == TotalRows, the application shows 100% complete.
        /// </summary>
        public int TotalRows
        {
            get
            {
                return this.totalRows;
            }
            set
            {
                if (this.totalRows != value)
                {
                    this.totalRows = value;
                    this.RaisePropertyChanged("TotalRows");
                }
            }
        }
        #endregion

        #region Currentstep
        private string currentStep;

        /// <summary>
        /// This string represents the current task of the operation.
        /// </summary>
        public string CurrentStep
        {
            get
            {
                return this.currentStep;
            }
            set
            {
                if (this.currentStep != value)
                {
                    this.currentStep = value;
                    this.RaisePropertyChanged("CurrentStep");
                }
            }
        }
        #endregion

        #region CurrentlyProcessing
        private bool currentlyProcessing;

        /// <summary>
        /// Is the suite currently performing an operation?
        /// </summary>
        public bool CurrentlyProcessing
        {
            get
            {
                return this.currentlyProcessing;
            }
            set
            {
                if (this.currentlyProcessing != value)
                {
                    this.currentlyProcessing = value;
                    this.RaisePropertyChanged("CurrentlyProcessing");
                    // ProcessingFinished is computed from currentlyProcessing and has no setter of
                    // its own, so its change must be raised here as well.
                    this.RaisePropertyChanged("ProcessingFinished");
                }
            }
        }
        #endregion

        #region ProcessingFinished
        /// <summary>
        /// Property is the opposite of CurrentlyProcessing.
        /// 
        /// This is useful for binding to a controls "IsEnabled" property - the user
        /// shouldn't be able to perform any actions when CurrentlyProcessing is true.
        /// </summary>
        public bool ProcessingFinished
        {
            get
            {
                return !this.currentlyProcessing;
            }
        }
        #endregion

        #region IsSynchronizing
        private bool isSynchronizing;

        /// <summary>
        /// Are we currently synchronizing the CYVAVIK registry definitions from CYVAVIK?
        /// </summary>
        public bool IsSynchronizing
        {
            get
            {
                return this.isSynchronizing;
            }
            set
            {
                if (this.isSynchronizing != value)
                {
                    this.isSynchronizing = value;
                    this.RaisePropertyChanged("IsSynchronizing");
                }
            }
        }
        #endregion

        /// <summary>
        /// The work performed by the file processor.
        /// </summary>
        protected abstract void FileProcessor_DoWork(object sender, DoWorkEventArgs e);

        /// <summary>
        /// The view model counts as busy from construction. CurrentlyProcessing goes back to false
        /// when the file processor completes, or when synchronization fails or is cancelled.
        /// </summary>
        protected Progress_ViewModel(int cyvavikRegistryID, string logName)
        {
            CyvavikRegistryID = cyvavikRegistryID;
            this.logName = logName;
            cancel = false;

            this.FileProcessor = new BackgroundWorker();
            this.FileProcessor.WorkerReportsProgress = true;
            this.FileProcessor.WorkerSupportsCancellation = true;
            this.FileProcessor.DoWork += new DoWorkEventHandler(this.FileProcessor_DoWork);
            this.FileProcessor.ProgressChanged += new ProgressChangedEventHandler(this.FileProcessor_ProgressChanged);
            this.FileProcessor.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.FileProcessor_RunWorkerCompleted);
            this.CurrentlyProcessing = true;
        }

        /// <summary>
        /// Download the CYVAVIK registry definitions from CYVAVIK.
        /// </summary>
        protected void ContentSync()
        {
            // A new worker is made on each call and no reference is kept, so CancelImport cannot
            // cancel the synchronization itself. It can only prevent the processor from starting
            // afterwards.
            BackgroundWorker syncronizer = new BackgroundWorker();
            syncronizer.DoWork += new DoWorkEventHandler(this.contentSync_DoWork);
            syncronizer.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(this.contentSync_RunWorkerCompleted);

            CurrentStep = "Synchronizing document and column definitions";
            IsSynchronizing = true;
            syncronizer.RunWorkerAsync();
        }

        /// <summary>
        /// Perform the work to download the CYVAVIK registry definitions from CYVAVIK.
        /// </summary>
        private void contentSync_DoWork(object sender, DoWorkEventArgs e)
        {
            // This runs on the worker thread. Any exception, including one from the web service
            // call, reaches contentSync_RunWorkerCompleted as e.Error.
            using (SqlConnection conn = new SqlConnection(connection.BuildConnectionString()))
            {
                SqlLink destination = new SqlLink(conn);
                RecordServiceClient source = new RecordServiceClient();
                CyvavikRegistryContent content = source.RetrieveRegistryContent();

                // The three merges share no transaction. If one fails, the tables merged before it
                // keep their new contents.
                destination.MergeTable(content.cyvavikRegistries, false);
                destination.MergeTable(content.cyvavikRegistryDocuments, false);
                destination.MergeTable(content.cyvavikRegistryColumns, false);
            }
        }

        /// <summary>
        /// Handles errors from the CYVAVIK registry definition download.
        /// </summary>
        /// <remarks>
        /// Without this, there is little info to users if the download fails.
        /// </remarks>
        protected virtual void contentSync_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // On failure the file processor is not started, and IsSynchronizing and
            // CurrentlyProcessing are reset.
            if (e.Error != null)
            {
                CurrentStep = "Content synchronization failed - Check log file";
                ErrorReportRequest.AlertUser("Content synchronization failed.", LogEventSeverity.Error, e.Error, logName);
                IsSynchronizing = false;
                CurrentlyProcessing = false;
            }
            else
            {
                // This is checked only when synchronization succeeded. A cancel then returns
                // before the processor starts, so the processor's completion handler never runs.
                if (cancel)
                {
                    IsSynchronizing = false;
                    CurrentlyProcessing = false;
                    return;
                }

                IsSynchronizing = false;
                CurrentRow = 0;
                // A total of 1 instead of 0 keeps the ratio defined: the display shows 0 of 1 (0%)
                // until rows are counted.
                TotalRows = 1;
                CurrentStep = "Processing file(s)";
                // RunWorkerAsync throws InvalidOperationException if the processor is already
                // busy, for example if a second synchronization finishes while it runs.
                FileProcessor.RunWorkerAsync();
            }
        }

        /// <summary>
        /// This event occurs on the LOCAL THREAD.
        /// 
        /// A report without user state advances CurrentRow by the reported amount;
        /// a report with a string as user state replaces CurrentStep.
        /// </summary>
        protected virtual void FileProcessor_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The worker's protocol is as follows. ReportProgress(n) with no state adds n rows.
            // ReportProgress(x, "text") changes only the step text.
            if (e.UserState == null)
            {
                // ProgressPercentage is used as a row increment, not a percentage. Three reports
                // of 50 give CurrentRow 150.
                CurrentRow += e.ProgressPercentage;
            }
            else
            {
                // A user state that is not a string throws InvalidCastException here, on the UI
                // thread.
                CurrentStep = (string)e.UserState;
            }
        }

        /// <summary>
        /// When the import finishes, update the status text and set CurrentlyProcessing to false.
        /// </summary>
        protected virtual void FileProcessor_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Only a run that neither failed nor was cancelled shows as finished at 100%.
            if (e.Error != null)
            {
                CurrentStep = "File processing failed - Check log file";
                ErrorReportRequest.AlertUser("File processing failed.", LogEventSeverity.Error, e.Error, logName);
            }
            else if (e.Cancelled)
            {
                CurrentStep = "Cancelled";
            }
            else
            {
                CurrentStep = "Finished";
                CurrentRow = TotalRows;
            }
            CurrentlyProcessing = false;
        }

        /// <summary>
        /// Cancel the file processor (with this helper method).
        /// </summary>
        public void CancelImport()
        {
            // Set first, so a cancel during synchronization still takes effect after the IsBusy
            // check below finds the processor idle.
            cancel = true;
            if (FileProcessor != null && FileProcessor.IsBusy)
            {
                // CancelAsync only sets CancellationPending. The work stops only where
                // FileProcessor_DoWork checks that flag.
                FileProcessor.CancelAsync();
            }
        }

        #region INotifyPropertyChanged
        /// <summary>
        /// Represents the method that will handle the <see cref="INotifyPropertyChanged.PropertyChanged">PropertyChanged</see> event raised when a property is changed on a component.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raise a property changed event.
        /// 
        /// This typically tells bound UI items that a variable is changed (and
        /// may need to be updated).
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
