/*
 * Runs one extract in the background: it collects case IDs for a date range, writes each case's
 * XML from the database into a single local XML file, and can then upload that file over SFTP,
 * while exposing progress properties for binding. The constructor stores the options and starts
 * the BackgroundWorker at once. DoWork then runs its steps in a fixed order: path setup, header,
 * cases in parallel, footer, and upload. The parallel iterations share FilePath, and a lock on
 * aqiDataFile stops their appends from interleaving. ExtractionStatus drives ProgressMessage, and
 * RunWorkerCompleted sets Complete unless FatalError was recorded or an exception escaped DoWork.
 */
using Microsoft.Win32;
using BrideBex.ConnectionManagement;
using Rebex.Net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;

namespace BrideBex.AqiTransfer
{
    class AqiProgressViewModel : INotifyPropertyChanged
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        public int PracticeID { get; set; }
        public string PracticeName { get; set; }

        private string Username { get; set; }
        private string Password { get; set; }
        private string FolderPath { get; set; }

        private bool Resubmission { get; set; }

        private bool SubmitToAqi { get; set; }
        private bool GenerateFileOnly { get; set; }

        private bool SubmitToProduction { get; set; }
        private bool SubmitToTest { get; set; }

        private string FilePath { get; set; }

        private string NotifyFirstName { get; set; }
        private string NotifyLastName { get; set; }
        private string NotifyEmail { get; set; }

        private CyvavikConnection Connection;

        private const string LogFileName = "AqiTransfer";

        private enum AqiExtractionStatus
        {
            ExtractingData,
            SubmittingData,
            Complete,
            Cancelled,
            FatalError
        }

        private AqiExtractionStatus extractionStatus;

        /// <summary>
        /// Changing the status raises a change only for ProgressMessage, because the message text
        /// is derived from the status. Assigning the current value raises nothing.
        /// </summary>
        private AqiExtractionStatus ExtractionStatus
        {
            get { return extractionStatus; }
            set 
            { 
                if(extractionStatus != value)
                {
                    extractionStatus = value;
                    RaisePropertyChanged("ProgressMessage");
                }
            }
        }

        public string NotificationEmails
        {
            get
            {
                return NotifyEmail;
            }
        }

        /// <summary>
        /// GenerateFileOnly is checked first and wins over SubmitToAqi, so if both are true the
        /// result is "Generate local file". SubmitToAqi with neither the production flag nor the
        /// test flag falls through to "Unknown".
        /// </summary>
        public string SubmissionMethod
        {
            get
            {
                if(GenerateFileOnly)
                {
                    return "Generate local file";
                }
                else if(SubmitToAqi)
                {
                    if(SubmitToProduction)
                    {
                        return "Submit to AQI (production)";
                    }
                    else if(SubmitToTest)
                    {
                        return "Submit to AQI (test)";
                    }
                }

                return "Unknown";
            }
        }

        private int casesCompleted;

        /// <summary>
        /// Also raises ProgressMessage, because the extracting message embeds this count.
        /// </summary>
        public int CasesCompleted
        {
            get { return casesCompleted; }
            set 
            { 
                if(casesCompleted != value)
                {
                    casesCompleted = value;
                    RaisePropertyChanged("CasesCompleted");
                    RaisePropertyChanged("ProgressMessage");
                }
            }
        }

        private int casesTotal;

        /// <summary>
        /// Raises no ProgressMessage change, so the message shows a new total only on the next
        /// CasesCompleted change.
        /// </summary>
        public int CasesTotal
        {
            get { return casesTotal; }
            set 
            { 
                if(casesTotal != value)
                {
                    casesTotal = value;
                    RaisePropertyChanged("CasesTotal");
                }
            }
        }


        public string ProgressMessage
        {
            get
            {
                switch (ExtractionStatus)
                {
                    case AqiExtractionStatus.ExtractingData:
                      // For example, 3 completed out of 10 gives "3 / 10 cases extracted".
                      return CasesCompleted.ToString() + " / " + CasesTotal.ToString() + " cases extracted";
                    case AqiExtractionStatus.SubmittingData:
                      return "Submitting data to AQI";
                    case AqiExtractionStatus.Complete:
                      return "AQI extract complete";
                    case AqiExtractionStatus.Cancelled:
                      return "AQI extract cancelled";
                    case AqiExtractionStatus.FatalError:
                      return "A fatal error has occurred. Please check the AQI log.";
                    default:
                      return "Unknown status";
                }
            }
        }

        BackgroundWorker AqiExtraction;

        /// <summary>
        /// True while DoWork is still running. The window uses it to decide whether closing needs
        /// confirmation.
        /// </summary>
        public bool CurrentlyProcessing
        {
            get { return AqiExtraction.IsBusy; }
        }

        /// <summary>
        /// Held around ReportProgress calls made from the parallel loop iterations.
        /// </summary>
        private object casesCompletedLock = new object();

        /// <summary>
        /// Lock object that serialises appends from parallel iterations to the single extract file.
        /// </summary>
        private object aqiDataFile = new object();

        public AqiProgressViewModel(CyvavikConnection connection, DateTime startDate, DateTime endDate, int practiceID, string practiceName, string notifyFirstName, string notifyLastName, string notifyEmail, bool resubmission, bool submitToAqi, bool generateFileOnly, bool submitToProduction, bool submitToTest, string username, string password, string folderPath)
        {
            StartDate = startDate;
            EndDate = endDate;
            PracticeID = practiceID;
            PracticeName = practiceName;
            Username = username;
            Password = password;
            FolderPath = folderPath;
            Resubmission = resubmission;
            SubmitToAqi = submitToAqi;
            GenerateFileOnly = generateFileOnly;
            SubmitToProduction = submitToProduction;
            SubmitToTest = submitToTest;
            NotifyFirstName = notifyFirstName;
            NotifyLastName = notifyLastName;
            NotifyEmail = notifyEmail;

            // CasesTotal starts at 1, so the message reads "0 / 1" until DoWork sets the real
            // count.
            CasesCompleted = 0;
            CasesTotal = 1;

            Connection = connection;

            ExtractionStatus = AqiExtractionStatus.ExtractingData;

            // Every handler is attached before RunWorkerAsync, so no progress or completion event
            // can be missed.
            AqiExtraction = new BackgroundWorker();
            AqiExtraction.DoWork += AqiExtraction_DoWork;
            AqiExtraction.WorkerReportsProgress = true;
            AqiExtraction.WorkerSupportsCancellation = true;
            AqiExtraction.ProgressChanged += AqiExtraction_ProgressChanged;
            AqiExtraction.RunWorkerCompleted += AqiExtraction_RunWorkerCompleted;

            // The extract starts as soon as the object is built; there is no separate start call.
            AqiExtraction.RunWorkerAsync();
        }

        private void AqiExtraction_DoWork(object sender, DoWorkEventArgs e)
        {
            DBAccessor dbAccessor = new DBAccessor(Connection);

            // An exception thrown here is outside the try block, so it escapes DoWork and reaches
            // RunWorkerCompleted as e.Error.
            List<Guid> guidList = dbAccessor.GetCaseList(StartDate, EndDate);
            // With no cases, DoWork returns before any file is created, and RunWorkerCompleted
            // still marks the run Complete.
            if (guidList.Count == 0)
            {
                MessageBox.Show("No cases fit the criteria for this extract (within the date range and PHI-scrubbed)", "Error");
                return;
            }
            CasesTotal = guidList.Count;

            ParallelOptions po = new System.Threading.Tasks.ParallelOptions();
            // The number of cases processed at once comes from application settings.
            po.MaxDegreeOfParallelism = Properties.Settings.Default.AqiThreadCount;

            try
            {
                // SetupNewFile must run first because it sets FilePath. WriteHeader creates or
                // overwrites the file, so it must come before any case is appended.
                SetupNewFile();
                WriteHeader();

                // Cases are appended in the order they finish, not in list order.
                Parallel.ForEach(guidList, po, (caseID, loopState) =>
                {
                    //if no cancel is pending..., otherwise stop the loop statement.
                    if (!AqiExtraction.CancellationPending)
                    {
                        AddCaseToFile(dbAccessor, caseID);
                        // The progress handler ignores the percentage and adds one to
                        // CasesCompleted per call. As an example, with CasesCompleted 4 and
                        // CasesTotal 10 the value passed is (4+1)*100/10 = 50.
                        lock (casesCompletedLock)
                        {
                            (sender as BackgroundWorker).ReportProgress(((CasesCompleted + 1) * 100) / CasesTotal);
                        }
                    }
                    else
                    {
                        // Stop prevents new iterations from starting; iterations already running
                        // still finish their case.
                        loopState.Stop();
                    }
                });

                // A cancelled run deletes the partial file and skips both the footer and the
                // upload.
                if(AqiExtraction.CancellationPending)
                {
                    File.Delete(FilePath);
                    return;
                }

                // Parallel.ForEach returns only after every iteration ends, so the closing tag is
                // written after the last case.
                WriteFooter();

                if (SubmitToAqi)
                {
                    // The status changes before the upload so the message reflects submission
                    // while it runs.
                    ExtractionStatus = AqiExtractionStatus.SubmittingData;
                    SubmitFileToAqi();
                }
            }
            catch(Exception ex)
            {
                // Exceptions are logged and not rethrown here, so RunWorkerCompleted sees no
                // Error; the status marks the failure instead.
                CyvavikLogging.LogEvent("AQI Transfer encountered catastrophic failure", LogEventSeverity.Error, ex, LogFileName);
                ExtractionStatus = AqiExtractionStatus.FatalError;
            }          
        }

        private void AqiExtraction_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Raised through the synchronization context captured by RunWorkerAsync, not on the
            // parallel worker threads.
            CasesCompleted++;
        }

        private void AqiExtraction_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Error is set only for exceptions that escape DoWork, such as a database failure in
            // GetCaseList. Failures caught inside DoWork arrive here with FatalError already set
            // and are left unchanged.
            if (e.Error == null && ExtractionStatus != AqiExtractionStatus.FatalError)
            {
                ExtractionStatus = AqiExtractionStatus.Complete;
            }
            else if (e.Error != null)
            {
                ExtractionStatus = AqiExtractionStatus.FatalError;
                CyvavikLogging.LogEvent("AQI extract encountered a fatal error", LogEventSeverity.Error, e.Error, LogFileName);
            }
        }

        /// <summary>
        /// Creates the directory and unique file name for the AQI extract. 
        /// </summary>
        private void SetupNewFile()
        {
            // Unless the run only generates a file, the folder given by the caller is replaced
            // with a fixed subfolder under the user's application data folder.
            if(!GenerateFileOnly)
            {
                FolderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CYVAVIK\\AQI\\";
            }
            DirectoryInfo dir = new DirectoryInfo(FolderPath);

            if (!dir.Exists)
                dir.Create();

            //Create unique file name
            FilePath = FolderPath + "\\" + PracticeName + "_PID(" + PracticeID.ToString() + ")_DOSSTART(" + StartDate.ToString("yyyyMMdd") + ")_DOSEND(" + EndDate.ToString("yyyyMMdd") + ")";
            // The test marker is added only when the file is submitted to the test target.
            if(SubmitToAqi && SubmitToTest)
            {
                FilePath += "_TEST(Y)";
            }
            FilePath += ".xml";
        }

        private void WriteHeader()
        {
            // CreateDate uses local time with millisecond precision.
            string header = "<RecordHeader><PracticeID>" + PracticeID.ToString() + "</PracticeID><CreatedBy>CYVAVIK</CreatedBy><CreateDate>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff") + "</CreateDate>";

            header += "<EmailSet>" +
                        "<EmailNotificationSet>" +
                          "<EmailNotificationFirstName>" + NotifyFirstName + "</EmailNotificationFirstName>" +
                          "<EmailNotificationLastName>" + NotifyLastName + "</EmailNotificationLastName>" +
                          "<EmailNotificationAddress>" + NotifyEmail + "</EmailNotificationAddress>" +
                        "</EmailNotificationSet>" +
                      "</EmailSet>";

            // A resubmission appends "R" to the version value.
            header += "<AQIXMLVersion>2017V1.0";
            if (Resubmission)
                header += "R";
            header += "</AQIXMLVersion></RecordHeader>";


            // Writes the XML declaration, opens the root element and adds the indented header. The
            // root element is closed later by WriteFooter.
            File.WriteAllBytes(FilePath, Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" + "<AnesthesiaRecords xmlns=\"https://www.aqihq.org/AQIXMLResources/AQISchema.xsd\">\r\n" + FormatXml(header)));
        }

        /// <summary>
        /// Retrieves the case data from the database and writes it to the end of the existing file.
        /// </summary>
        private void AddCaseToFile(DBAccessor dbAccessor, Guid caseID)
        {
            SqlXml content = dbAccessor.GetAqiCaseData(caseID);
            // When the procedure returns no row, the case is skipped but still counted as progress
            // by the caller.
            if (content != null)
            {
                lock (aqiDataFile)
                {
                    using (StreamWriter sw = File.AppendText(FilePath))
                    {
                        sw.Write("\r\n" + FormatXml(content.Value.Replace("nil=\"true\"", "xmlns:nil=\"true\"")));
                    }
                }
            }
        }

        /// <summary>
        /// No lock is taken because this runs only after the parallel loop has finished.
        /// </summary>
        private void WriteFooter()
        {
            using (StreamWriter sw = File.AppendText(FilePath))
            {
                sw.Write("\r\n" + "</AnesthesiaRecords>");
            }
        }

        /// <summary>
        /// XDocument.ToString returns indented XML without a declaration. If the text does not
        /// parse, it is returned unchanged, so malformed case data is still written rather than
        /// stopping the extract.
        /// </summary>
        private string FormatXml(string xml)
        {
            try
            {
                XDocument doc = XDocument.Parse(xml);
                return doc.ToString();
            }
            catch (Exception)
            {
                return xml;
            }
        }

        /// <summary>
        /// Connect and Login run outside the try, so their failures reach the catch in DoWork.
        /// Upload failures are logged here and mark the extract as failed.
        /// </summary>
        private void SubmitFileToAqi()
        {
            Sftp client = new Sftp();
            client.Connect(Properties.Settings.Default.AqiServerAddress);
            client.Login(Username, Password);

            try
            {
                if (!client.IsConnected)
                {
                    client.Connect(Properties.Settings.Default.AqiServerAddress);
                    client.Login(Username, Password);
                }
                // The remote file name is the part of FilePath after the last backslash.
                client.PutFile(FilePath, FilePath.Substring(FilePath.LastIndexOf('\\') + 1));
                // The local file is deleted only once the upload succeeded.
                File.Delete(FilePath);
            }
            catch (Exception ex)
            {
                CyvavikLogging.LogEvent("The following file failed to transfer to AQI's SFTP server: " + FilePath, LogEventSeverity.Error, ex, LogFileName);
                ExtractionStatus = AqiExtractionStatus.FatalError;
            }
            finally
            {
                // Runs after both a successful and a failed upload.
                client.Disconnect();
            }
        }

        /// <summary>
        /// CancelAsync only sets a flag, which each loop iteration checks before starting its case.
        /// The status is set at once so the message changes immediately.
        /// </summary>
        public void CancelProcess()
        {
            AqiExtraction.CancelAsync();
            ExtractionStatus = AqiExtractionStatus.Cancelled;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every caller in this class passes the property name explicitly, so the CallerMemberName
        /// default goes unused.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
