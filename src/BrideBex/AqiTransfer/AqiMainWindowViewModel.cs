/*
 * Holds the AQI transfer form's state and checks it before an extract starts. ValidateParameters
 * must pass before StartExtract runs, because StartExtract reads StartDate.Value and EndDate.Value
 * and parses PracticeID without checks. For an AQI submission, validation also stores the password
 * and tries an SFTP login with it. StartExtract then hands every field, including the stored
 * password, to a new progress window.
 */
using System;
using System.ComponentModel;
using BrideBex.ConnectionManagement;
using BrideBex.Properties;
using Rebex.Net;
using System.Windows;
using BrideBex;
using System.Text.RegularExpressions;
using System.IO;

namespace BrideBex.AqiTransfer
{
    class AqiMainWindowViewModel : INotifyPropertyChanged
    {
        private DateTime? startDate;
        public DateTime? StartDate
        {
            get
            {
                return (startDate);
            }
            set
            {
                // Only a real change raises PropertyChanged, so setting the same date again does
                // not notify the view.
                if (startDate != value)
                {
                    startDate = value;
                    RaisePropertyChanged("StartDate");
                }
            }
        }

        private DateTime? endDate;
        public DateTime? EndDate
        {
            get
            {
                return (endDate);
            }
            set
            {
                endDate = value;
                RaisePropertyChanged("EndDate");
            }
        }

        public string PracticeID { get; set; }

        public string PracticeName { get; set; }

        public string NotifyFirstName { get; set; }

        public string NotifyLastName { get; set; }

        public string NotifyEmail { get; set; }

        public bool InitialSubmission { get; set; }

        public bool Resubmission { get; set; }

        public bool SubmitToAqi { get; set; }

        public bool GenerateFileOnly { get; set; }

        public bool SubmitToProduction { get; set; }

        public bool SubmitToTest { get; set; }

        public string Username { get; set; }
        /// <summary>
        /// Not bound to the form. ValidateParameters sets it only when SubmitToAqi is chosen;
        /// otherwise it keeps its earlier value, which is null at first.
        /// </summary>
        private string Password;
        
        private string folderPath;
        public string FolderPath
        {
            get
            {
                return (folderPath);
            }
            set
            {
                if (folderPath != value)
                {
                    folderPath = value;
                    RaisePropertyChanged("FolderPath");
                }
            }
        }
        
        private CyvavikConnection Connection;
        private const string LogFileName = "AqiTransfer";

        public AqiMainWindowViewModel(CyvavikConnection connection)
        {
            Connection = connection;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Runs the checks in a fixed order and stops at the first failure, showing one message and
        /// returning false. Only one of the AQI branch or the local-file branch runs; when both
        /// options are set, only the AQI branch runs and the folder is not checked.
        /// </summary>
        public bool ValidateParameters(string password)
        {
            int tmp;

            if (StartDate == null || EndDate == null)
            {
                MessageBox.Show("Please select a date range", "Error");
                return false;
            }

            // Both dates have values here, so this is a plain comparison. Equal dates pass, which
            // gives a one-day range.
            if (StartDate > EndDate)
            {
                MessageBox.Show("Please select an end date that occurs on or after the start date", "Error");
                return false;
            }

            if (!Int32.TryParse(PracticeID, out tmp))
            {
                MessageBox.Show("Please enter an integer for the practice ID", "Error");
                return false;
            }

            if (!Regex.IsMatch(NotifyEmail ?? "", ".+@.+\\..+"))
            {
                MessageBox.Show("Please use valid email addresses for email notifications", "Error");
                return false;
            }

            if (!InitialSubmission && !Resubmission)
            {
                MessageBox.Show("Please select either initial submission or resubmission", "Error");
                return false;
            }

            if (!SubmitToAqi && !GenerateFileOnly)
            {
                MessageBox.Show("Please select either submission to AQI or generation of a local file", "Error");
                return false;
            }            

            if (SubmitToAqi)
            {
                if (!SubmitToProduction && !SubmitToTest)
                {
                    MessageBox.Show("Please select either submission to production or submission to test", "Error");
                    return false;
                }

                // Stored before the connection test, because TestSftpConnection reads this field
                // rather than taking a parameter.
                Password = password;

                if (!TestSftpConnection())
                {
                    MessageBox.Show("The given credentials do not work. Please try a different username and password combination.", "Error");
                    return false;
                }
            }
            else if (GenerateFileOnly)
            {
                if (!Directory.Exists(FolderPath))
                {
                    MessageBox.Show("Please select an existing directory in which to generate the local file", "Error");
                    return false;
                }
            }

            //true indicates all validation passes
            return true;
        }

        /// <summary>
        /// Connects to the configured AQI server address, logs in with Username and Password, and
        /// disconnects. Any exception along the way is logged to the AqiTransfer log and returned
        /// as false, so a bad address and bad credentials look the same to the caller.
        /// </summary>
        private bool TestSftpConnection()
        {
            try
            {
                Sftp sftp = new Sftp();
                sftp.Connect(Settings.Default.AqiServerAddress);
                sftp.Login(Username, Password);
                sftp.Disconnect();
            }
            catch (Exception e)
            {
                CyvavikLogging.LogEvent("AQI Connection Test Failed", LogEventSeverity.Error, e, LogFileName);

                return false;
            }

            return true;
        }

        public void StartExtract()
        {
            Window extractWindow = new AqiProgressWindow(Connection, 
                StartDate.Value, 
                EndDate.Value, 
                int.Parse(PracticeID), 
                PracticeName, 
                NotifyFirstName, 
                NotifyLastName, 
                NotifyEmail, 
                Resubmission, 
                SubmitToAqi, 
                GenerateFileOnly,
                SubmitToProduction,
                SubmitToTest,
                Username,
                Password,
                FolderPath);

            // Show returns at once, and the calling form closes right after, which leaves the
            // progress window open on its own.
            extractWindow.Show();
        }
    }
}
