/*
 * Lets the user pick one case for validation, and also opens a month's question-response summary.
 * The view model holds four mode flags: case id, patient MRN plus operation date, a previously
 * reviewed case, or a random case of a service type that can be limited to a location. The window
 * reads these through the bound DataContext when a button is clicked, then opens a question window
 * for the chosen case. All lookups go through a ValidationDbAccessor built on the connection
 * passed in. Setting SelectedTimePeriod reloads the service types and locations for that month, so
 * a caller's period can only be applied after the view model exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using BrideBex;
using BrideBex.CaseValidator;
using BrideBex.ConnectionManagement;

namespace CaseValidationTool
{
    /// <summary>
    /// Interaction logic for CaseSelectionWindow.xaml
    /// </summary>
    public partial class CaseSelectionWindow : Window
    {
        /// <summary>
        /// View model shared with the XAML bindings; its properties are read directly by both click
        /// handlers.
        /// </summary>
        CaseSelectionWindow_ViewModel m_csvm;
        /// <summary>
        /// Passed on to the view model, the question window and the summary view model, so all of
        /// them use the same connection.
        /// </summary>
        CyvavikConnection m_connection;
        public CaseSelectionWindow(CyvavikConnection connection)
        {
            m_connection = connection;
            InitializeComponent();
            m_csvm = new CaseSelectionWindow_ViewModel(m_connection);
            // DataContext is assigned only after the view model has finished its database loading,
            // so the first binding pass sees filled lists.
            this.DataContext = m_csvm;
        }

        /// <summary>
        /// Opens on a given month instead of the first period returned from the database.
        /// </summary>
        public CaseSelectionWindow(CyvavikConnection connection, DateTime selectedTimePeriod)
        {
            m_connection = connection;
            InitializeComponent();
            m_csvm = new CaseSelectionWindow_ViewModel(m_connection);
            // Replaces the period chosen by the view model constructor; the setter reloads service
            // types and locations and resets SelectedServiceType to -1.
            m_csvm.SelectedTimePeriod = selectedTimePeriod;
            this.DataContext = m_csvm;
        }

        private void GetCase_Click(object sender, RoutedEventArgs e)
        {
            // Make sure needed variables are populated.
            try
            {
                // Function when review button is clicked
                if (m_csvm.UseMRN && string.IsNullOrWhiteSpace(m_csvm.PatientMrn))
                {
                    // Only the MRN mode is checked for empty input here; case id mode relies on
                    // ReviewCase, where an empty id throws into the catch below.
                    MessageBox.Show("Please enter a patient MRN");
                    return;
                }
                CaseMatch selectedCase = null;
                List<CaseMatch> matches = m_csvm.ReviewCase();
                if (matches.Count == 0)
                {
                    MessageBox.Show("The application could not find a case with the specified parameters. Please try again.","No case found", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
               
                // Two or more matches are resolved by a modal dialog; if no choice is made there,
                // selectedCase stays null and the check below ends the click.
                if (matches.Count >= 2)
                {
                    MultipleResultsWindow mrw = new MultipleResultsWindow(matches);
                    mrw.ShowDialog();
                    selectedCase = mrw.SelectedCaseMatch;
                }
                else
                    selectedCase = matches[0];

                // Also catches the reviewed-case mode with nothing selected, because ReviewCase
                // adds SelectedReviewedCase to the list even when it is null.
                if (selectedCase == null)
                    return;
                // The wait cursor covers building the question view model; the finally block
                // restores it on every path, including the early returns.
                Mouse.OverrideCursor = Cursors.Wait;
                QuestionWindow_ViewModel qsvm = new QuestionWindow_ViewModel(m_connection, selectedCase.CyvavikCaseId, m_csvm.SelectedTimePeriod, selectedCase.PatientMrn, selectedCase.OperationDate);
                QuestionWindow qsw = new QuestionWindow(m_connection, qsvm);
                qsw.Show();
            }
            catch (Exception exc)
            {
                // The failure is logged and shown, and the window then closes through the Close
                // call after the finally block.
                CyvavikLogging.LogEvent("Application failed to open a case.", LogEventSeverity.Warning, exc, "CaseValidation");
                MessageBox.Show("The application failed to open a case. The following error was encountered:\n\n" + exc.Message,"Error",MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
            // Reached after success or a caught exception, but not after the early returns, so the
            // window stays open for the user to correct input or retry.
            Close();
        }

        /// <summary>
        /// Opens the question-response summary for the month picked in SelectedReviewTimePeriod;
        /// this window stays open afterward.
        /// </summary>
        private void GetMonth_Click(object sender, RoutedEventArgs e)
        {
            // Function when review month is clicked
            if (m_csvm.SelectedReviewTimePeriod == null)
            {
                // The check must come first, because LoadSummaries and the view model arguments
                // below read SelectedReviewTimePeriod.Month.
                MessageBox.Show("Please select a month to review.");
                return;
            }
            QuestionResponseSummaryWindow_ViewModel qsvm = new QuestionResponseSummaryWindow_ViewModel(m_csvm.LoadSummaries(), m_csvm.SelectedReviewTimePeriod.Month,m_connection);
            QuestionResponseSummaryWindow qsw = new QuestionResponseSummaryWindow(qsvm);
            qsw.Show();
        }
    }

    public class CaseSelectionWindow_ViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        List<ServiceTypeMonthlyCount> m_serviceTypes;
        /// <summary>
        /// The setter raises no notification; the SelectedTimePeriod setter raises "ServiceTypes"
        /// itself after reloading.
        /// </summary>
        public List<ServiceTypeMonthlyCount> ServiceTypes
        {
            get { return m_serviceTypes; }
            set
            {
                m_serviceTypes = value;
            }
        }
        int m_selectedServiceType;
        public int SelectedServiceType
        {
            get { return m_selectedServiceType; }
            set
            {
                m_selectedServiceType = value;
                RaisePropertyChanged("SelectedServiceType");
            }
        }
        List<LocationMonthlyCount> m_locations;
        public List<LocationMonthlyCount> Locations
        {
            get { return m_locations; }
            set
            {
                m_locations = value;
            }
        }
        Guid? m_selectedLocation;
        public Guid? SelectedLocation
        {
            get { return m_selectedLocation; }
            set
            {
                m_selectedLocation = value;
                RaisePropertyChanged("SelectedLocation");
            }
        }
        /// <summary>
        /// Filled once in the constructor and never notified, so the list shown is the one present
        /// when DataContext is set.
        /// </summary>
        List<ValidationTimePeriod> m_timePeriods;
        public List<ValidationTimePeriod> TimePeriods
        {
            get { return m_timePeriods; }
            set { m_timePeriods = value; }
        }
        ValidationTimePeriod _selectedReviewTimePeriod;
        public ValidationTimePeriod SelectedReviewTimePeriod
        {
            get { return _selectedReviewTimePeriod; }
            set
            {
                _selectedReviewTimePeriod = value;
                RaisePropertyChanged("SelectedReviewTimePeriod");
            }
        }
        DateTime m_selectedTimePeriod;
        /// <summary>
        /// Each change reloads the service types and locations for the new month and clears the
        /// chosen service type, so a choice made for another month is not carried over.
        /// </summary>
        public DateTime SelectedTimePeriod
        {
            get { return m_selectedTimePeriod; }
            set
            {
                m_selectedTimePeriod = value;
                ServiceTypes = dbAccess.GetServiceTypes(SelectedTimePeriod);
                RaisePropertyChanged("ServiceTypes");
                Locations = dbAccess.GetLocations(SelectedTimePeriod);
                RaisePropertyChanged("Locations");
                SelectedServiceType = -1;
            }
        }

        /// <summary>
        /// Raises no notification; ReviewCase reads it with .Value in case id mode.
        /// </summary>
        Guid? m_cyvavikCaseId;
        public Guid? CyvavikCaseId
        {
            get { return m_cyvavikCaseId; }
            set
            {
                m_cyvavikCaseId = value;
            }
        }
        bool m_useMRN;
        public bool UseMRN
        {
            get { return m_useMRN; }
            set
            {
                m_useMRN = value;
                RaisePropertyChanged("UseMRN");
            }
        }
        bool m_useCaseId;
        public bool UseCaseId
        {
            get { return m_useCaseId; }
            set
            {
                m_useCaseId = value;
                RaisePropertyChanged("UseCaseId");
            }
        }
        bool m_useReviewedCase;
        public bool UseReviewedCase
        {
            get { return m_useReviewedCase; }
            set
            {
                m_useReviewedCase = value;
                RaisePropertyChanged("UseReviewedCase");
            }
        }
        bool m_useServiceType;
        public bool UseServiceType
        {
            get { return m_useServiceType; }
            set
            {
                m_useServiceType = value;
                RaisePropertyChanged("UseServiceType");
            }
        }
        bool m_useLocation;
        public bool UseLocation
        {
            get { return m_useLocation; }
            set
            {
                m_useLocation = value;
                RaisePropertyChanged("UseLocation");
            }
        }
        string m_patientMrn;
        public string PatientMrn
        {
            get { return m_patientMrn; }
            set
            {
                m_patientMrn = value;
                RaisePropertyChanged("PatientMrn");
            }
        }
        DateTime m_operationDate;
        public DateTime OperationDate
        {
            get { return m_operationDate; }
            set
            {
                m_operationDate = value;
                RaisePropertyChanged("OperationDate");
            }
        }
        List<CaseMatch> m_reviewedCases;
        public List<CaseMatch> ReviewedCases
        {
            get { return m_reviewedCases; }
            set
            {
                m_reviewedCases = value;
            }
        }
        CaseMatch m_selectedReviewedCase;
        public CaseMatch SelectedReviewedCase
        {
            get { return m_selectedReviewedCase; }
            set
            {
                m_selectedReviewedCase = value;
            }
        }
        ValidationDbAccessor dbAccess;
        /// <summary>
        /// Loads the time periods, then selects the first one. If there are none it returns at
        /// once, leaving ServiceTypes, Locations and ReviewedCases null, UseMRN false and
        /// OperationDate at DateTime's default.
        /// </summary>
        public CaseSelectionWindow_ViewModel(CyvavikConnection connection)
        {
            dbAccess = new ValidationDbAccessor(connection);
            TimePeriods = dbAccess.GetTimePeriods();
            if (TimePeriods.Count == 0)
                return;
            SelectedTimePeriod = TimePeriods.First().Month;
            ServiceTypes = dbAccess.GetServiceTypes(SelectedTimePeriod);
            SelectedServiceType = -1;
            ReviewedCases = dbAccess.GetReviewedCases();
            // Fields are set directly, so no PropertyChanged is raised; the window sets
            // DataContext only after this constructor returns, so bindings still read these
            // values.
            m_useMRN = true;
            m_operationDate = DateTime.Today;

        }

        /// <summary>
        /// The mode flags are tested in the order case id, MRN, reviewed case, service type, and
        /// the first one set decides. If none is set, matches stays null and null is returned.
        /// </summary>
        public List<CaseMatch> ReviewCase()
        {
            // Based off of what information user has provided, try to collect a random case
            List<CaseMatch> matches = null;
            if (UseCaseId)
            {
                // If we are reviewing by CYVAVIK case id, just pull a specific case
                matches = new List<CaseMatch>();
                // CyvavikCaseId must have a value in this mode; .Value throws
                // InvalidOperationException when it is empty.
                CaseMatch match = dbAccess.GetSpecificCase(CyvavikCaseId.Value);
                if (match != null) matches.Add(match);
            }
            else if (UseMRN)
            {
                // If the user is providing subject's MRN and operation date, try to find matching cases
                matches = dbAccess.LookupCaseId(PatientMrn, OperationDate);
            }
            else if (UseReviewedCase)
            {
                matches = new List<CaseMatch>();
                // The selected reviewed case is added without a null check; GetCase_Click stops on
                // a null single match.
                matches.Add(SelectedReviewedCase);
            }
            else if (UseServiceType)
            {

                matches = new List<CaseMatch>();
                // The location is sent only when UseLocation is set.
                CaseMatch match = dbAccess.GetRandomCase(SelectedServiceType, SelectedTimePeriod, UseLocation ? SelectedLocation : null);
                // No random case found leaves the list empty, which the caller reports as no case
                // found.
                if (match != null)
                {
                    matches.Add(match);

                }
            }
            return matches;
        }

        /// <summary>
        /// Requires SelectedReviewTimePeriod to be set; GetMonth_Click checks this before calling.
        /// </summary>
        public List<QuestionSummary> LoadSummaries()
        {
            return dbAccess.LoadQuestionResponseSummary(SelectedReviewTimePeriod.Month);
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            // The handler is copied to a local before the null check, so a listener unsubscribing
            // in between cannot cause a null call.
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

    }
}
