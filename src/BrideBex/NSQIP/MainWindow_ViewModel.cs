/*
 * Bindable state for the main window: the chosen file path, the status rows and the import log. It
 * sets DBAccessor's connection string, loads both lists once at construction, and checks the file
 * before opening a ProgressWindow to process it.
 */
using BrideBex.ConnectionManagement;
using BrideBex.RegistryImport;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;

namespace BrideBex.NSQIP
{
    class MainWindow_ViewModel : INotifyPropertyChanged
    {
        private string fileLocation;
        public string FileLocation
        {
            get
            {
                return fileLocation;
            }
            set
            {
                // Raises PropertyChanged only on a real change, so assigning the same value again
                // does not refresh the bindings.
                if (fileLocation != value)
                {
                    fileLocation = value;
                    RaisePropertyChanged("FileLocation");
                }
            }
        }

        private ObservableCollection<NsqipStatus> status;
        public ObservableCollection<NsqipStatus> Status {
            get
            {
                return status;
            }
            set
            {
                if(status != value)
                {
                    status = value;
                    RaisePropertyChanged("Status");
                }
            }
        }
        private ObservableCollection<ImportLogStatus> logStatus;
        public ObservableCollection<ImportLogStatus> LogStatus
        {
            get
            {
                return logStatus;
            }
            set
            {
                if (logStatus != value)
                {
                    logStatus = value;
                    RaisePropertyChanged("LogStatus");
                }
            }
        }

        /// <summary>
        /// The connection string must be assigned before GetStatus, because both DBAccessor reads
        /// use it.
        /// </summary>
        public MainWindow_ViewModel(CyvavikConnection connection)
        {
            DBAccessor.ConnectionString = connection.BuildConnectionString();
            GetStatus();
        }

        /// <summary>
        /// Replaces both collections with new ones; the setters raise the change notifications for
        /// the bindings.
        /// </summary>
        private void GetStatus()
        {
            Status = DBAccessor.GetImportStatus();
            LogStatus = DBAccessor.GetImportLog();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false, after showing a message, for a path that is empty, null or missing on
        /// disk. Otherwise it opens a non-modal ProgressWindow and returns true.
        /// </summary>
        public bool StartProcess()
        {
            if(FileLocation == "" || FileLocation == null)
            {
                MessageBox.Show("Please choose a file", "Error");
                return false;
            }
            if (!File.Exists(FileLocation))
            {
                MessageBox.Show("The selected file does not exist", "Error");
                return false;
            }

            var progressWindow = new ProgressWindow(FileLocation);
            progressWindow.Show();

            return true;
        }

    }
}
