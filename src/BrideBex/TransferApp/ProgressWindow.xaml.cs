/*
 * Uploads reference reports and case records to a remote record service on a background worker
 * while this window shows progress. The constructor loads the case list; StartUpload starts a log
 * worker and the upload worker, whose DoWork sends location, validation, staff and manifest
 * reports, then case snapshots and optional blinded records in parallel loops. Worker threads
 * reach the UI only through ReportProgress codes (-1 status text, -2 failure, otherwise a count)
 * and reach the logger only through the logList queue. RunWorkerCompleted then picks failure,
 * stop, pause, a retry run or completion from flags set by the buttons and handlers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Controls;
using BrideBex.ConnectionManagement;
using BrideBex.CyvavikWebService;
using BrideBex.TransferApp.Models;
using SharedTransferObjects;

namespace BrideBex.TransferApp
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window
    {
        /// <summary>
        /// Win32 FlashWindow, called with the window's native handle when the worker finishes so a
        /// window left in the background signals the end of a run.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "FlashWindow")]
        public static extern int FlashWindow(IntPtr hwnd, bool bInvert);

        // Control variables
        volatile bool isPaused;
        /// <summary>
        /// Set only when a run ends with no retries left; together with isStopped and hasFailed it
        /// tells ProgressWindow_Closing that no upload is still running.
        /// </summary>
        volatile bool isCompleted;
        /// <summary>
        /// Set by the Stop button after confirmation; RunWorkerCompleted checks it after hasFailed
        /// to show the halted summary.
        /// </summary>
        volatile bool isStopped;
        /// <summary>
        /// Set on the UI thread by a -2 progress report, by an exception escaping the worker, or
        /// when there is nothing to upload; it takes precedence over stop and pause when the worker
        /// completes.
        /// </summary>
        volatile bool hasFailed;
        /// <summary>
        /// Count of the case list at construction; it stays fixed through pauses and retry runs and
        /// is the denominator for the percentage, the time estimate and the failure counts.
        /// </summary>
        int casesTotal;
        /// <summary>
        /// Set once in the constructor, so elapsed time, the remaining-time estimate and the final
        /// rate all cover the whole session, pauses and retry runs included.
        /// </summary>
        DateTime startTime;

        // Background worker to handle uploading
        BackgroundWorker bgWorker;
        /// <summary>
        /// Runs logWorker_DoWork, which drains logList into the logging sink until AddFinalLogEntry
        /// completes the queue.
        /// </summary>
        BackgroundWorker logWorker;

        /// <summary>
        /// Serializes the ReportProgress, CancelAsync and RunWorkerAsync calls that the parallel
        /// loop threads and the UI thread make on the shared bgWorker.
        /// </summary>
        object workerMutex;

        // Holds the input from the options window
        UploadOptions options;

        // Lists of cases
        BlockingCollection<Guid> workingCaseList;
        /// <summary>
        /// Ids whose snapshot was sent and marked as sent; kept across pauses and retries so later
        /// runs skip them, and its count drives progress and the summaries.
        /// </summary>
        BlockingCollection<Guid> completedCaseList;
        /// <summary>
        /// Ids that hit a transient error (deadlock, timeout, communication); one id can be added
        /// by both passes, and when a run completes this list becomes the next working list.
        /// </summary>
        BlockingCollection<Guid> retryCaseList;
        /// <summary>
        /// Producer-consumer queue: any thread adds entries and logWorker_DoWork takes them; once
        /// AddFinalLogEntry calls CompleteAdding it accepts no more items.
        /// </summary>
        BlockingCollection<logItem> logList;

        /// <summary>
        /// Ids whose blinded record was sent; plays the same role for the BRI pass that
        /// completedCaseList plays for the case pass.
        /// </summary>
        BlockingCollection<Guid> completedBriList;

        // Database settings
        CyvavikConnection m_connnection;

        /// <summary>
        /// Used only for MarkBriAsSent in the BRI pass.
        /// </summary>
        DBAccessor dbAccessor;

        // Log item
        private class logItem
        {
            public String message;
            public LogEventSeverity severity;
            public logItem(String message, LogEventSeverity severity)
            {
                this.message = message;
                this.severity = severity;
            }
        }

        // Constructor
        public ProgressWindow(CyvavikConnection connection, UploadOptions options)
        {
            m_connnection = connection;

            // Standard initialization
            this.InitializeComponent();

            isPaused = false;
            isCompleted = false;
            hasFailed = false;

            workerMutex = new object();

            this.options = options;

            completedCaseList = new BlockingCollection<Guid>();
            logList = new BlockingCollection<logItem>();

            retryCaseList = new BlockingCollection<Guid>();
            completedBriList = new BlockingCollection<Guid>();


            // Setup the case uploader
            bgWorker = new BackgroundWorker();
            bgWorker.WorkerReportsProgress = true;
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.DoWork += new DoWorkEventHandler(bgWorker_DoWork);
            bgWorker.ProgressChanged += new ProgressChangedEventHandler(bgWorker_ProgressChanged);
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);

            // Setup the logger
            logWorker = new BackgroundWorker();
            logWorker.WorkerReportsProgress = false;
            logWorker.WorkerSupportsCancellation = false;
            logWorker.DoWork += new DoWorkEventHandler(logWorker_DoWork);

            // Generate case file list
            bgWorker.ReportProgress(-1, "Generating case file list");
            // The query runs synchronously in the constructor, so creating the window waits for
            // it; the list's size fixes casesTotal.
            workingCaseList = UploadSQL.GetCaseList(connection, options);
            casesTotal = workingCaseList.Count();

            // Get start time
            startTime = DateTime.Now;


            dbAccessor = new DBAccessor(connection);
        }

        // Start uploading cases
        public void StartUpload()
        {
            // Immediately fail if there are no cases to upload
            if (casesTotal == 0)
            {
                MessageBox.Show("There were no cases to upload. Terminating upload.");
                // Setting hasFailed before Close makes ProgressWindow_Closing skip its
                // still-uploading prompt.
                hasFailed = true;
                this.Close();
            }
            else
            {
                // Start the loggers and the worker
                logWorker.RunWorkerAsync();
                // The logger is already running before the upload worker can queue anything; the
                // lock keeps this start from interleaving with progress or cancel calls from other
                // threads.
                lock (workerMutex)
                {
                    bgWorker.RunWorkerAsync();
                }
            }
        }

        // The function that runs on the worker thread
        private void bgWorker_DoWork(object sender, DoWorkEventArgs EventArgs)
        {

            #region Locations

            // Each setup stage below is all-or-nothing: an exception logs a critical entry,
            // reports -2 so hasFailed is set, and returns before the case loops. These stages run
            // again on every RunWorkerAsync, including resumes and retry runs.
            try
            {
                lock (workerMutex)
                {
                    bgWorker.ReportProgress(-1, "Uploading location hierarchy data");
                }

                // Report text is built from the local database, zipped and sent; location tags
                // follow the same path with a second client.
                string LocationReport = UploadSQL.GenerateLocationReport(m_connnection);

                byte[] zippedLocationReport = CompressionLibrary.SimpleCompression.Zip(LocationReport);

                RecordServiceClient locationClient = new RecordServiceClient();
                locationClient.SubmitLocations(zippedLocationReport);

                string LocationTagReport = UploadSQL.GenerateLocationTagReport(m_connnection);
                byte[] zippedLocationTagReport = CompressionLibrary.SimpleCompression.Zip(LocationTagReport);

                RecordServiceClient locationTagClient = new RecordServiceClient();
                locationTagClient.SubmitLocationTags(zippedLocationTagReport);
            }
            catch (Exception Ex)
             {
                logList.Add(new logItem(
                    "Error Type: Critical Error (Locations)\n"
                    + Ex.Message + "\n" + Ex.ToString() + "\n" + Ex.StackTrace, LogEventSeverity.Error
                ));

                // -2 sets hasFailed on the UI thread; the return skips every later stage of this
                // run.
                lock (workerMutex)
                {
                    bgWorker.ReportProgress(-2);
                    bgWorker.CancelAsync();
                }

                return;
            }
            #endregion

            #region Validation

            try
            {
                lock (workerMutex)
                {
                    bgWorker.ReportProgress(-1, "Uploading case validation");
                }

                // Validation follows the same build, zip and send path as the location reports.
                string validationReport = UploadSQL.GenerateValidationReport(m_connnection);
                
                byte[] zippedValidationReport = CompressionLibrary.SimpleCompression.Zip(validationReport);

                RecordServiceClient validationClient = new RecordServiceClient();
                validationClient.SubmitValidation(zippedValidationReport);               
            }
            catch (Exception Ex)
            {
                logList.Add(new logItem(
                    "Error Type: Critical Error (Validation)\n"
                    + Ex.Message + "\n" + Ex.ToString() + "\n" + Ex.StackTrace, LogEventSeverity.Error
                ));

                lock (workerMutex)
                {
                    bgWorker.ReportProgress(-2);
                    bgWorker.CancelAsync();
                }

                return;
            }
            #endregion

            #region Staff

            try
            {
                lock (workerMutex)
                {
                    bgWorker.ReportProgress(-1, "Uploading staff");
                }

                string StaffReport = UploadSQL.GenerateStaffReport(m_connnection);

                // A result that is only the bare empty document element is treated as no staff, so
                // nothing is sent.
                if (StaffReport != null && StaffReport != "<DocumentElement />")
                {
                    byte[] zippedStaffReport = CompressionLibrary.SimpleCompression.Zip(StaffReport);

                    RecordServiceClient staffClient = new RecordServiceClient();
                    // Raises this client's accepted fault size to 1024000 bytes so a large fault
                    // from SubmitStaff can be read rather than rejected for its size.
                    staffClient.Endpoint.EndpointBehaviors.Add(new MaxFaultSizeBehavior(1024000));
                    staffClient.SubmitStaff(zippedStaffReport);
                }

            }
            catch (Exception Ex)
            {
                logList.Add(new logItem(
                    "Error Type: Critical Error (Staff)\n"
                    + Ex.Message + "\n" + Ex.ToString() + "\n" + Ex.StackTrace, LogEventSeverity.Error
                ));

                lock (workerMutex)
                {
                    bgWorker.ReportProgress(-2);
                    bgWorker.CancelAsync();
                }

                return;
            }

            #endregion

            #region Manifest

            try
            {
                lock (workerMutex)
                {
                    bgWorker.ReportProgress(-1, "Uploading case manifest");
                }

                // The manifest is passed as returned, without the zip step used for the reports
                // above.
                var manifest = UploadSQL.GenerateCaseManifest(m_connnection);

                RecordServiceClient manifestClient = new RecordServiceClient();
                manifestClient.SubmitCaseManifest(manifest);
            }
            catch (Exception Ex)
            {
                logList.Add(new logItem(
                    "Error Type: Critical Error (Manifest)\n"
                    + Ex.Message + "\n" + Ex.ToString() + "\n" + Ex.StackTrace, LogEventSeverity.Error
                ));

                lock (workerMutex)
                {
                    bgWorker.ReportProgress(-2);
                    bgWorker.CancelAsync();
                }

                return;
            }

            #endregion

            lock (workerMutex)
            {
                bgWorker.ReportProgress(-1, "Uploading cases to staging area");
            }

            // Setup the record builder for blinded record if desired
            CyvavikBlindedRecordBuilder briBuilder = null;
            // Blinded-record setup sits outside any try block, so a failure here escapes DoWork
            // and reaches RunWorkerCompleted as e.Error, which treats it as a failure.
            if (options.updateBri)
            {
                var credential = UploadSQL.LoadExportCredential(m_connnection);

                var tempClient = new RecordServiceClient();
                // The stored credential pair is exchanged for a key from the service; the one
                // builder made from it is shared by every BRI iteration.
                var key = tempClient.RequestKey(credential.Key, credential.Value);
                tempClient.Close();

                briBuilder = new CyvavikBlindedRecordBuilder(key);
            }

            // Setup the parallel options and start the case transfer
            var parallelOptions = new System.Threading.Tasks.ParallelOptions();
            // Parallel width comes from application settings.
            parallelOptions.MaxDegreeOfParallelism = BrideBex.Properties.Settings.Default.UploaderThreadCount;

            // With updateBriOnly the snapshot pass is skipped and only the BRI pass below runs.
            if (!this.options.updateBriOnly) {
                // Each iteration handles one case id; iterations share the thread-safe collections
                // above and report through bgWorker under workerMutex.
                Parallel.ForEach<Guid>(workingCaseList, parallelOptions, (caseID) =>
            {
                // currentTask names the step in progress so timeout and communication log entries
                // say where the case stopped.
                String currentTask = "Outside";
                string date = null;

                try
                {
                    // Quite if the worker says to quit
                    if (bgWorker.CancellationPending) return;
                    // Cancellation is checked per case, so iterations already running finish their
                    // case. Ids completed in an earlier run of this session are skipped, which is
                    // how resume and retry runs send only unfinished cases.
                    if (completedCaseList.Contains(caseID)) return;

                    #region Getting the case from DB
                    // Get XML
                    // This update version expects the database to perform compression & encoding
                    currentTask = "CYVAVIK_MAS, Retrieval for case data";
                    // The snapshot already holds compressed case XML produced by the database; its
                    // case date is kept for the progress report.
                    UploadSnapshot snapshot = UploadSQL.GetCaseXml(m_connnection, caseID);
                    date = snapshot.CaseTime.ToShortDateString();
                    #endregion

                    if (bgWorker.CancellationPending) return;
                    currentTask = "MAS_Central";

                    // Send to web service
                    RecordServiceClient client = new RecordServiceClient();
                    client.SubmitCaseSnapshot(
                        snapshot.CyvavikInstitutionId,
                        snapshot.CyvavikCaseId.ToString(),
                        snapshot.CyvavikPatientId.ToString(),
                        snapshot.CaseTime,
                        snapshot.UploadDocCreateTime,
                        snapshot.UploaderUsername,
                        snapshot.CompressedCaseXml);
                    client.Close();

                    #region Mark this case as complete
                    // The case is marked in the database only after the service call returns, and
                    // only then counted as completed; an exception before this point leaves it
                    // unmarked.
                    UploadSQL.MarkAsSent(m_connnection, caseID);

                    completedCaseList.Add(caseID);
                    #endregion
                }
                catch (FaultException<DeadlockFault> ex)
                {
                    // Catch order matters: the typed FaultException<T> clauses must come before
                    // CommunicationException, from which FaultException derives, or they would
                    // never be reached.
                    logList.Add(new logItem("Case: " + caseID.ToString() + "\nError Type: Deadlock Fault\n"
                        + ex.Reason, LogEventSeverity.Warning));

                    // Deadlocks, timeout faults, client timeouts, communication errors and SQL
                    // timeouts go to retryCaseList for another run. SQL, uncategorized and
                    // modularity faults are only logged, so the case is neither completed nor
                    // retried. Reupload faults, other SQL errors and anything else fail the whole
                    // run.
                    retryCaseList.Add(caseID);

                }
                catch (FaultException<SqlFault> ex)
                {
                    logList.Add(new logItem("Case: " + caseID.ToString() + "\nError Type: SQL Fault\n"
                        + ex.Reason, LogEventSeverity.Error));

                }
                catch (FaultException<TimeoutFault> ex)
                {
                    logList.Add(new logItem("Case: " + caseID.ToString() + "\nError Type: Timeout Fault\n"
                        + ex.Reason, LogEventSeverity.Warning));

                    retryCaseList.Add(caseID);

                }
                catch (FaultException<ReuploadFault> ex)
                {
                    logList.Add(new logItem("Case: " + caseID.ToString() + "\nError Type: Reupload Fault\n"
                        + ex.Message, LogEventSeverity.Error));

                    // A reupload fault stops the whole run, not just this case.
                    lock (workerMutex)
                    {
                        bgWorker.ReportProgress(-2);
                        bgWorker.CancelAsync();
                    }

                }
                catch (FaultException<UnknownFault> ex)
                {
                    logList.Add(new logItem("Case: " + caseID.ToString() + "\nError Type: Uncategorized Fault\n"
                        + ex.Reason, LogEventSeverity.Error));

                }
                catch (ModularityException)
                {
                    logList.Add(new logItem("Case: " + caseID.ToString() + "\nError Type: Modularity Exception", LogEventSeverity.Error));

                }
                catch (TimeoutException ex)
                {
                    logList.Add(new logItem("Case: " + caseID.ToString() + "\nError Type: TimeoutException Exception ("
                        + currentTask + ")\n" + ex.Message, LogEventSeverity.Warning));

                    retryCaseList.Add(caseID);

                }
                catch (CommunicationException ex)
                {
                    logList.Add(new logItem("Case: " + caseID.ToString() + "\nError Type: Communication Exception ("
                        + currentTask + ")\n" + ex.Message, LogEventSeverity.Warning));

                    retryCaseList.Add(caseID);

                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    // -2 is the .NET error code for a SQL timeout
                    // 11 is the SQL Server error code for a timeout, which is used in the stored procedures
                    if (ex.Number == -2 || ex.Number == 11)
                    {
                        logList.Add(new logItem("Case: " + caseID.ToString() + "\nError Type: SQL Timeout Exception ("
                            + currentTask + ")\n" + ex.Message, LogEventSeverity.Warning));

                        retryCaseList.Add(caseID);

                    }
                    else
                    {
                        // Should be a critical error
                        logList.Add(new logItem("Case: " + caseID.ToString() + "\nError Type: Critical Error (SQL Exception)\n"
                            + ex.Message + "\n" + ex.ToString() + "\n" + ex.StackTrace, LogEventSeverity.Error));

                        lock (workerMutex)
                        {
                            bgWorker.ReportProgress(-2);
                            bgWorker.CancelAsync();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Should be a critical error
                    logList.Add(new logItem("Case: " + caseID.ToString() + "\nError Type: Critical Error\n"
                        + ex.Message + "\n" + ex.ToString() + "\n" + ex.StackTrace, LogEventSeverity.Error));

                    lock (workerMutex)
                    {
                        bgWorker.ReportProgress(-2);
                        bgWorker.CancelAsync();
                    }
                }

                // Reported after every case whatever the outcome, with its date, or null if
                // retrieval failed, in which case the date label keeps its old text. Iterations
                // that return early on cancellation or an already finished case skip this report.
                lock (workerMutex)
                {
                    bgWorker.ReportProgress(completedCaseList.Count(), date);
                }
            });
            }
            

            // BRI upload if the user wants
            if (this.options.updateBri)
            {
                // Resets the bar to zero for the BRI pass; a zero count also skips the time
                // estimate.
                bgWorker.ReportProgress(0);
                bgWorker.ReportProgress(-1, "Uploading BRI");

                // Walks the same working list as the case pass, so a case whose snapshot failed
                // still gets a BRI attempt.
                Parallel.ForEach<Guid>(workingCaseList, parallelOptions, (caseID) =>
                {
                    Tuple<Guid, int> briInfo = null;
                    String currentTask = "Outside";
                    try
                    {
                        // Quite if the worker says to quit
                        if (bgWorker.CancellationPending) return;
                        // Skips ids already sent in an earlier run of this session.
                        if (completedBriList.Contains(caseID)) return;


                        #region Getting BRI data from DB
                        currentTask = "CYVAVIK_MAS, Retrieval for BRI";
                        // Item1 of the metadata selects the identifier fields and is sent as a
                        // string; Item2 is passed through to the service.
                        briInfo = UploadSQL.GetBriMetadata(m_connnection, caseID);
                        #endregion

                        #region Assemble the BRI
                        currentTask = "Getting BRI fields";

                        // Get the fields
                        Spicy.Primitives.Field[] fields = UploadSQL.GetPatientIdentifiers(m_connnection, briInfo.Item1);

                        // Assemble the record
                        CyvavikBlindedRecord record = null;
                        // The builder is shared across parallel iterations, so Build calls are
                        // serialized.
                        lock (briBuilder)
                        {
                            record = briBuilder.Build(fields);
                        }

                        // Compress
                        IFormatter formatter = new BinaryFormatter();
                        MemoryStream tempStream = new MemoryStream();

                        // The record is binary-serialized to memory and zipped as bytes before
                        // sending.
                        formatter.Serialize(tempStream, record);

                        byte[] compressedRecord = CompressionLibrary.SimpleCompression.ZipBytes(tempStream.ToArray());
                        #endregion

                        #region Upload the BRI
                        RecordServiceClient client = new RecordServiceClient();
                        client.SubmitBriRecord(compressedRecord, briInfo.Item1.ToString(), briInfo.Item2);
                        client.Close();
                        #endregion

                        #region Mark as being completed

                        // Marked through DBAccessor only after the send succeeds, then counted.
                        dbAccessor.MarkBriAsSent(caseID);

                        // Add to completed cases list
                        completedBriList.Add(caseID);
                        #endregion

                        lock (workerMutex)
                        {
                            // Progress here is the BRI count, shown against casesTotal and without
                            // a date.
                            bgWorker.ReportProgress(completedBriList.Count());
                        }

                    }
                    catch (FaultException<DeadlockFault> ex)
                    {
                        // Same error classification as the case pass: transient errors are queued
                        // for retry, logged-only faults leave the case pending, and critical
                        // errors fail the run.
                        logList.Add(new logItem("Case: " + caseID.ToString() + "\nError Type: Deadlock Fault\n"
                            + ex.Reason, LogEventSeverity.Warning));

                        retryCaseList.Add(caseID);

                    }
                    catch (FaultException<SqlFault> ex)
                    {
                        logList.Add(new logItem("Case: " + caseID.ToString() + "\nError Type: SQL Fault\n"
                            + ex.Reason, LogEventSeverity.Error));

                    }
                    catch (FaultException<TimeoutFault> ex)
                    {
                        logList.Add(new logItem("Case: " + caseID.ToString() + "\nError Type: Timeout Fault\n"
                            + ex.Reason, LogEventSeverity.Warning));

                        retryCaseList.Add(caseID);

                    }
                    catch (FaultException<ReuploadFault> ex)
                    {
                        logList.Add(new logItem("Case: " + caseID.ToString() + "\nError Type: Reupload Fault\n"
                            + ex.Message, LogEventSeverity.Error));

                        lock (workerMutex)
                        {
                            bgWorker.ReportProgress(-2);
                            bgWorker.CancelAsync();
                        }

                    }
                    catch (FaultException<UnknownFault> ex)
                    {
                        logList.Add(new logItem("Case: " + caseID.ToString() + "\nError Type: Uncategorized Fault\n"
                            + ex.Reason, LogEventSeverity.Error));

                    }
                    catch (ModularityException)
                    {
                        logList.Add(new logItem("Case: " + caseID.ToString() + "\nError Type: Modularity Exception", LogEventSeverity.Error));

                    }
                    catch (TimeoutException ex)
                    {
                        logList.Add(new logItem("Case: " + caseID.ToString() + "\nError Type: TimeoutException Exception ("
                            + currentTask + ")\n" + ex.Message, LogEventSeverity.Warning));

                        retryCaseList.Add(caseID);

                    }
                    catch (CommunicationException ex)
                    {
                        logList.Add(new logItem("Case: " + caseID.ToString() + "\nError Type: Communication Exception ("
                            + currentTask + ")\n" + ex.Message, LogEventSeverity.Warning));

                        retryCaseList.Add(caseID);

                    }
                    catch (System.Data.SqlClient.SqlException ex)
                    {
                        // -2 is the .NET error code for a SQL timeout
                        // 11 is the SQL Server error code for a timeout, which is used in the stored procedures
                        if (ex.Number == -2 || ex.Number == 11)
                        {
                            logList.Add(new logItem("Case: " + caseID.ToString() + "\nError Type: SQL Timeout Exception ("
                                + currentTask + ")\n" + ex.Message, LogEventSeverity.Warning));

                            retryCaseList.Add(caseID);

                        }
                        else
                        {
                            // Should be a critical error
                            logList.Add(new logItem("Case: " + caseID.ToString() + "\nError Type: Critical Error (SQL Exception)\n"
                                + ex.Message + "\n" + ex.ToString() + "\n" + ex.StackTrace, LogEventSeverity.Error));

                            lock (workerMutex)
                            {
                                bgWorker.ReportProgress(-2);
                                bgWorker.CancelAsync();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Should be a critical error
                        logList.Add(new logItem("Case: " + caseID.ToString() + "\nError Type: Critical Error\n"
                            + ex.Message + "\n" + ex.ToString() + "\n" + ex.StackTrace, LogEventSeverity.Error));

                        lock (workerMutex)
                        {
                            bgWorker.ReportProgress(-2);
                            bgWorker.CancelAsync();
                        }
                    }
                });
            }

            // Marks the result as cancelled when cancellation was requested during the loops;
            // RunWorkerCompleted decides by the isStopped, isPaused and hasFailed flags rather
            // than by this.
            if (bgWorker.CancellationPending)
            {
                EventArgs.Cancel = true;
            }
        }

        // The function that runs when the background worker calls ReportProgress
        private void bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs eventArgs)
        {
            // Runs on the UI thread. -1 carries status text, -2 marks failure, and any other value
            // is a completed count.
            if (eventArgs.ProgressPercentage == -1)
            {
                Label_Status.Content = eventArgs.UserState.ToString();
            }
            else if (eventArgs.ProgressPercentage == -2)
            {
                hasFailed = true;
            }
            else
            {
                int convertedProgress = eventArgs.ProgressPercentage;
                // Example: 50 of 200 cases gives 50*100/200 = 25%. Counts arrive only after
                // StartUpload has found casesTotal above zero.
                int percentage = (convertedProgress * 100) / casesTotal;
                if (eventArgs.UserState != null)
                {
                    Label_Date.Content = (string)eventArgs.UserState;
                }

                ProgressBar.Value = percentage;
                ProgressString.Content = percentage.ToString() + "%";

                TimeSpan elapsedTime = DateTime.Now - startTime;

                if (convertedProgress > 0)
                {
                    // Average time per finished item times the items left: 50 done in 10 minutes
                    // is 12 s each, so 150 left gives 30 minutes.
                    TimeSpan estimatedTimeLeft = new TimeSpan((casesTotal - convertedProgress) * (elapsedTime.Ticks / convertedProgress));
                    DisplayTimeRemaining(estimatedTimeLeft);
                }

                // The retry figure is the raw size of retryCaseList, which can include an id more
                // than once.
                Label_Transfered.Content = convertedProgress.ToString() + " of " + casesTotal.ToString() + " (" + retryCaseList.Count.ToString() + " to retry)";
            }
        }

        // The function that runs when the background worker finishes.
        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Flash the window
            var helper = new WindowInteropHelper(this);
            FlashWindow(helper.Handle, true);

            // An exception thrown out of the worker also counts as a failure
            if (e.Error != null)
            {
                logList.Add(new logItem("Error Type: Critical Error\n" + e.Error.ToString(), LogEventSeverity.Error));
                hasFailed = true;
            }

            // Stopped due to an error
            if (hasFailed)
            {
                // Failure wins over stop and pause; both buttons are disabled so the run cannot be
                // resumed, and the log is closed.
                this.Background = new SolidColorBrush(Colors.DarkRed);
                Button_Pause.IsEnabled = false;
                Button_Stop.IsEnabled = false;
                Label_Status.Content = "A serious error was encountered and the upload was aborted.";

                Label_Time.Content = "N/A";

                AddFinalLogEntry();
            }

            // Stopped
            else if (isStopped)
            {
                // Every case not completed counts as failed here, including ones never attempted.
                Label_Status.Content = "Upload Halted ("
                    + completedCaseList.Count.ToString() + " cases transferred, "
                    + (casesTotal - completedCaseList.Count).ToString() + " cases failed)";
                Label_Time.Content = "N/A";

                AddFinalLogEntry();
            }

            // Paused
            else if (isPaused)
            {
                // Get a list of all uncompleted cases
                List<Guid> uncompletedList = workingCaseList.ToList<Guid>();
                // Cases finished in every pass that applies are removed, so continuing resends only
                // unfinished ones. Cases waiting in retryCaseList were never completed, so they stay in the
                // list.
                foreach (Guid currentCase in workingCaseList)
                {
                    // A case is finished when its snapshot pass is done or skipped (updateBriOnly)
                    // and its BRI pass is done or not requested. Example: with updateBri on, a
                    // case sent but not yet blinded stays, and the next run skips its snapshot
                    // through completedCaseList.
                    if ((options.updateBriOnly || completedCaseList.Contains(currentCase))
                        && (!options.updateBri || completedBriList.Contains(currentCase)))
                        uncompletedList.Remove(currentCase);
                }

                // Clear out the uncompleted cases
                workingCaseList = new BlockingCollection<Guid>();

                // Load the case list with those cases that now remain
                foreach (Guid currentCase in uncompletedList)
                {
                    // The rebuilt collection replaces the one the finished loops enumerated; the
                    // log stays open for the resumed run.
                    workingCaseList.Add(currentCase);
                }

                // Active the pause button and update the status
                Button_Pause.IsEnabled = true;
                // Pause is re-enabled only here, after the worker has finished, so Continue cannot
                // start a second run while one is active.
                Label_Status.Content = "Upload Paused";

                Label_Time.Content = "N/A";
            }

            // Completed
            else
            {
                // Retry cases that failed psuedo-due-to-deadlock
                if (retryCaseList.Count > 0)
                {
                    // The retry list without duplicates becomes the working list and a fresh list
                    // collects new failures; the next run repeats the setup stages and skips ids
                    // already completed.
                    workingCaseList = new BlockingCollection<Guid>(new ConcurrentQueue<Guid>(retryCaseList.Distinct()));
                    retryCaseList = new BlockingCollection<Guid>();

                    lock (workerMutex)
                    {
                        bgWorker.RunWorkerAsync();
                    }
                }

                else
                {
                    // casesTotal minus the completed count is reported as failed for each pass
                    // that ran; a pass that did not run reports 0.
                    Label_Time.Content = "Upload Completed (uploaded data may take a few days to be processed)";
                    Label_Status.Content = completedCaseList.Count.ToString() + " cases transferred, ";
                    if (options.updateBriOnly)
                        Label_Status.Content += "0";
                    else
                        Label_Status.Content += (casesTotal - completedCaseList.Count).ToString();
                    Label_Status.Content += " cases failed transfer";

                    Label_Status.Content += "\r\n" + completedBriList.Count.ToString() + " cases sent to BRI, ";
                    if (options.updateBri)
                        Label_Status.Content += (casesTotal - completedBriList.Count).ToString();
                    else
                        Label_Status.Content += "0";
                    Label_Status.Content += " cases failed BRI";

                    Button_Pause.IsEnabled = false;
                    Button_Stop.IsEnabled = false;

                    // Lets the window close without the in-progress prompt.
                    isCompleted = true;

                    AddFinalLogEntry();
                }
            }
        }

        // Add the final log entry
        private void AddFinalLogEntry()
        {
            TimeSpan time = DateTime.Now - startTime;

            int rate = -1;

            // Over ten whole minutes the rate is cases per whole minute; otherwise it is cases*60
            // over seconds+1, so a run under one second never divides by zero. Example: 120 cases
            // in 119 s gives 120*60/120 = 60.
            if ((int)time.TotalMinutes > 10)
                rate = completedCaseList.Count() / (int)time.TotalMinutes;
            else
                rate = (completedCaseList.Count() * 60) / (int)(time.TotalSeconds + 1.0);

            string finalMessage = "End of Session"
                + "\nCases Transferred: " + completedCaseList.Count().ToString()
                + "\nCases Failed: " + (casesTotal - completedCaseList.Count()).ToString()
                + "\nTime Started: " + startTime.ToShortDateString() + " " + startTime.ToLongTimeString()
                + "\nTime Finished: " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString()
                + "\nAverage Rate (cases per minute): " + rate.ToString();

            // Completing the queue after this entry lets the log worker write it and then leave
            // its loop.
            logList.Add(new logItem(finalMessage, LogEventSeverity.Information));

            // End the log collecting
            logList.CompleteAdding();
        }

        private void logWorker_DoWork(object sender, DoWorkEventArgs EventArgs)
        {
            // The logger is disposed once the loop ends.
            using (CyvavikLogging Logger = new CyvavikLogging("Transfer"))
            {
                // Loops until the queue is both completed and empty. Take blocks while the queue
                // is empty; if the queue completes during the wait it throws
                // InvalidOperationException, which is swallowed, and the next check ends the loop.
                while (!logList.IsCompleted)
                {
                    try
                    {
                        logItem currentItem = logList.Take();
                        Logger.LogEvent(currentItem.message, currentItem.severity, null);
                    }
                    catch (InvalidOperationException)
                    {
                        // This just means the list has been completed, do nothing
                    }
                }
            }
        }



        /// <summary>
        /// Shows only the largest units: 45 s as "45 sec", 90 s as "1 min", 3725 s as "1 hours, 2
        /// min".
        /// </summary>
        private void DisplayTimeRemaining(TimeSpan timeLeft)
        {
            // Less than one minute
            if (timeLeft.TotalSeconds < 60)
            {
                Label_Time.Content = timeLeft.Seconds.ToString() + " sec";
                return;
            }
            // Less than one hour
            else if (timeLeft.TotalMinutes < 60)
            {
                Label_Time.Content = timeLeft.Minutes.ToString() + " min";
                return;
            }

            // More than an hour
            else
            {
                Label_Time.Content = ((int)timeLeft.TotalHours).ToString() + " hours, " + timeLeft.Minutes.ToString() + " min";
                return;
            }
        }

        private void Button_Stop_Click(object sender, RoutedEventArgs e)
        {
            // After confirmation, sets isStopped and cancels; running iterations finish their
            // case, then RunWorkerCompleted shows the halted summary and closes the log.
            MessageBoxResult result = MessageBox.Show("Are you sure you want to stop this upload?", "Warning", MessageBoxButton.YesNo);

            if (result == MessageBoxResult.Yes)
            {
                Button_Stop.IsEnabled = false;
                Button_Pause.IsEnabled = false;
                Label_Status.Content = "Halting (Please wait for already running threads to finish)";

                isStopped = true;

                lock (workerMutex)
                {
                    bgWorker.CancelAsync();
                }
            }
        }

        private void Button_Pause_Click(object sender, RoutedEventArgs e)
        {
            // First click requests cancellation and disables both buttons until RunWorkerCompleted
            // rebuilds the list and re-enables Pause; a later click restarts the worker on that
            // list.
            if (!isPaused)
            {
                isPaused = true;

                Button_Pause.IsEnabled = false;
                Button_Stop.IsEnabled = false;

                lock (workerMutex)
                {
                    bgWorker.CancelAsync();
                }

                Button_Pause.Content = "Continue Transfer";
                Label_Status.Content = "Waiting for threads to finish";

            }
            else
            {
                // Anticipate pause being cliked before the background worker finishes
                if (!bgWorker.CancellationPending)
                {
                    // Restarts only when the worker shows no pending cancellation; clearing the
                    // flag makes the next completion count as a normal end or a retry.
                    isPaused = false;

                    Button_Stop.IsEnabled = true;

                    lock (workerMutex)
                    {
                        bgWorker.RunWorkerAsync();
                    }
                    Button_Pause.Content = "Pause Transfer";

                }
            }
        }

        private void ProgressWindow_Closing(object sender, CancelEventArgs e)
        {
            // Asks only while an upload is still running; Cancel keeps the window open, OK lets it
            // close.
            if (!isCompleted && !isStopped && !hasFailed)
            {
                MessageBoxResult result = MessageBox.Show("You are attempting to close this window while an upload is still in progress. Stop the upload and close this application?", "Warning", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);

                if (result == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
        }
    }

    // Sets the maximum fault size on WCF clients to avoid FaultExceptions
    public class MaxFaultSizeBehavior : IEndpointBehavior
    {
        /// <summary>
        /// Fault size in bytes, applied to the client runtime when the behavior is attached to an
        /// endpoint.
        /// </summary>
        private readonly int _size;

        public MaxFaultSizeBehavior(int size)
        {
            _size = size;
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }

        public void AddBindingParameters(ServiceEndpoint endpoint,
            BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint,
            EndpointDispatcher endpointDispatcher)
        {
        }

        /// <summary>
        /// Only the client side is affected; the other IEndpointBehavior members do nothing.
        /// </summary>
        public void ApplyClientBehavior(ServiceEndpoint endpoint,
            ClientRuntime clientRuntime)
        {
            clientRuntime.MaxFaultSize = _size;
        }
    }
}
