/*
 * Keeps the STS import window's choices and shows the import status and log of the selected
 * registry. Each property setter raises PropertyChanged only when the value actually changes.
 * Setting RegistryType reloads Status and LogStatus through a new DBAccessor. The constructor
 * assigns Thoracic through the property, so that reload runs whenever the value changes.
 * StartProcess checks the file paths and site ID, showing a message box for the first failure, and
 * then hands every choice to a new ProgressWindow.
 */
using BrideBex.ConnectionManagement;
using BrideBex.RegistryImport;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;

namespace BrideBex.STS
{
    /// <summary>
    /// Holds the import choices and the status and log lists of the selected registry.
    /// </summary>
    class STS_MainWindow_ViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The connection is used both for the status queries and for the ProgressWindow that runs
        /// the import.
        /// </summary>
        private readonly CyvavikConnection connection;

        private MatchingIdentiferType matchingType;
        public MatchingIdentiferType MatchingType
        {
            get { return matchingType; }
            set
            {
                if (matchingType != value)
                {
                    matchingType = value;
                    RaisePropertyChanged("MatchingType");
                }
            }
        }

        private RegistryType registryType;
        /// <summary>
        /// Changing the registry reloads its status and log.
        /// </summary>
        public RegistryType RegistryType
        {
            get { return registryType; }
            set
            {
                if (registryType != value)
                {
                    registryType = value;
                    RaisePropertyChanged("RegistryType");
                    // Runs after the change notification, so the new registry is already shown
                    // when its status and log are replaced.
                    GetStatus();
                }
            }
        }

        private string filePath;
        public string FilePath
        {
            get { return filePath; }
            set
            {
                if (filePath != value)
                {
                    filePath = value;
                    RaisePropertyChanged("FilePath");
                }
            }
        }

        private bool useExternalFile;
        public bool UseExternalFile
        {
            get { return useExternalFile; }
            set
            {
                if (useExternalFile != value)
                {
                    useExternalFile = value;
                    RaisePropertyChanged("UseExternalFile");
                }
            }
        }

        private string externalFilePath;
        public string ExternalFilePath
        {
            get { return externalFilePath; }
            set
            {
                if (externalFilePath != value)
                {
                    externalFilePath = value;
                    RaisePropertyChanged("ExternalFilePath");
                }
            }
        }

        private string siteId;
        public string SiteId
        {
            get { return siteId; }
            set
            {
                if (siteId != value)
                {
                    siteId = value;
                    RaisePropertyChanged("SiteId");
                }
            }
        }

        private ObservableCollection<StsStatus> status;
        public ObservableCollection<StsStatus> Status
        {
            get { return status; }
            set
            {
                if (status != value)
                {
                    status = value;
                    RaisePropertyChanged("Status");
                }
            }
        }

        private ObservableCollection<ImportLogStatus> logStatus;
        public ObservableCollection<ImportLogStatus> LogStatus
        {
            get { return logStatus; }
            set
            {
                if (logStatus != value)
                {
                    logStatus = value;
                    RaisePropertyChanged("LogStatus");
                }
            }
        }

        public STS_MainWindow_ViewModel(CyvavikConnection connection)
        {
            this.connection = connection;
            // Goes through the property rather than the field, so the change check and the status
            // reload apply.
            RegistryType = RegistryType.Thoracic;
        }

        private void GetStatus()
        {
            // Passes the registry as its integer value, together with the connection string and
            // two static values taken from ProgressWindow_ViewModel.
            var accessor = new RegistryImport.DBAccessor((int)RegistryType, connection.BuildConnectionString(), ProgressWindow_ViewModel.MainDocument, ProgressWindow_ViewModel.DateOfServiceColumn);
            // Thoracic uses the plain status and log queries, and every other registry type uses
            // the _C variants.
            if (RegistryType == RegistryType.Thoracic)
            {
                // Assigning new collections replaces the old ones outright and raises Status and
                // LogStatus for the bound lists.
                Status = accessor.GetImportStatus();
                LogStatus = accessor.GetImportLog();
            }
            else
            {
                Status = accessor.GetImportStatus_C();
                LogStatus = accessor.GetImportLog_C();
            }
        }

        /// <summary>
        /// Checks the choices, then opens the progress window. False keeps this window open.
        /// </summary>
        public bool StartProcess()
        {
            // The checks run in order and the first failure returns at once, so a click shows at
            // most one message.
            if (string.IsNullOrEmpty(FilePath) || !File.Exists(FilePath))
            {
                MessageBox.Show("Please choose an existing file", "Error");
                return false;
            }
            // The external path is checked only when UseExternalFile is set; otherwise it is
            // passed on unchecked, possibly null.
            if (UseExternalFile && (string.IsNullOrEmpty(ExternalFilePath) || !File.Exists(ExternalFilePath)))
            {
                MessageBox.Show("Please choose an existing external file", "Error");
                return false;
            }
            // A site ID of only spaces is rejected here, and the one passed on is trimmed, so " 42
            // " becomes "42".
            if (string.IsNullOrWhiteSpace(SiteId))
            {
                MessageBox.Show("Please enter the site ID", "Error");
                return false;
            }

            var progressWindow = new ProgressWindow(FilePath, connection, MatchingType, UseExternalFile, ExternalFilePath, RegistryType, SiteId.Trim());
            // Show does not wait, so true comes back at once and the caller closes this window
            // while the progress window stays open.
            progressWindow.Show();
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
