/*
 * Holds the main window's open case tabs, all sharing one DbAccessor built from the connection's
 * connection string. It starts with one selected tab, keeps at least one tab after any close, and
 * recomputes SlotsAvailable after creating or closing tabs so the UI can tell when four tabs are
 * open. It also passes a patient-id display change from one tab's case data on to the others.
 */
using BrideBex.CaseViewerV2.Logic;
using BrideBex.CaseViewerV2.Model;
using BrideBex.ConnectionManagement;
using BrideBex.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;



namespace BrideBex.CaseViewerV2.View
{
    public class MainWindowViewModel : NotificationObject
    {

        public CyvavikConnection MainConnection { get; set; }

        public DbAccessor Accessor { get; set; }

        private ObservableCollection<CaseTabContentsControlViewModel> _caseTabs;
        public ObservableCollection<CaseTabContentsControlViewModel> CaseTabs
        {
            get { return _caseTabs; }
            set { _caseTabs = value; RaisePropertyChanged("CaseTabs"); }
        }

        private CaseTabContentsControlViewModel _selectedCaseTab;
        public CaseTabContentsControlViewModel SelectedCaseTab
        {
            get { return _selectedCaseTab; }
            set { _selectedCaseTab = value; RaisePropertyChanged("SelectedCaseTab"); }
        }


        private bool _slotsAvailable;
        public bool SlotsAvailable
        {
            get { return _slotsAvailable; }
            set { _slotsAvailable = value; RaisePropertyChanged("SlotsAvailable"); }
        }

        public MainWindowViewModel(CyvavikConnection connection, Guid? CaseId = null)
        {
            MainConnection = connection;
            // One accessor, created here, is handed to every tab this class creates.
            Accessor = new DbAccessor(MainConnection.BuildConnectionString());

            CaseTabs = new ObservableCollection<CaseTabContentsControlViewModel>
                {
                    new CaseTabContentsControlViewModel(Accessor, this)
                };

            SelectedCaseTab = CaseTabs[0];

            // MainWindow builds this view model without a case id and calls LoadNewCase later
            // instead.
            if (CaseId != null) {

                SelectedCaseTab.LoadCase(CaseId.Value);
            }

            CheckTabAvailability();
        }

        public void LoadNewCase(Guid caseId, int tabIndex = 0)
        {
            // tabIndex must point into CaseTabs, and the chosen tab is selected before the case
            // loads into it.
            SelectedCaseTab = CaseTabs[tabIndex];
            SelectedCaseTab.LoadCase(caseId);
        }

        /// <summary>
        /// The new tab is always appended, so with two tabs open it becomes index 2 and 2 is
        /// returned.
        /// </summary>
        public int CreateTab()
        {
            CaseTabs.Add(new CaseTabContentsControlViewModel(Accessor, this));

            SelectedCaseTab = CaseTabs[CaseTabs.Count - 1];

            CheckTabAvailability();
            return (CaseTabs.Count - 1);
        }

        public void CloseTab(CaseTabContentsControlViewModel tab)
        {
            CaseTabs.Remove(tab);

            // Closing the only tab creates a fresh empty one, and CreateTab also selects it and
            // rechecks availability.
            if (CaseTabs.Count == 0)
            {
                CreateTab();
            }
            else
            {
                // The last tab is selected whichever tab was closed.
                SelectedCaseTab = CaseTabs[CaseTabs.Count - 1];
                CheckTabAvailability();
            }
        }

        private void CheckTabAvailability()
        {
            // Three tabs leave SlotsAvailable true and four or more set it false, but CreateTab
            // itself does not check this flag.
            if (CaseTabs.Count >= 4)
            {
                SlotsAvailable = false;
            }
            else
            {
                SlotsAvailable = true;
            }
        }

        /// <summary>
        /// Tabs without loaded case data are skipped, as is the case data that raised the change,
        /// since it already holds the new setting.
        /// </summary>
        public void ShowIdSettingChanged(object sender, ShowPatientIdsChangedArgs args) {

            bool newSetting = args.ShowIds;

            foreach (var tab in CaseTabs) {

                if (tab.CaseData == null) { continue; }
                if (tab.CaseData == sender) { continue; }

                tab.CaseData.ShowPatientIds = newSetting;

            }
        }
    }
}
