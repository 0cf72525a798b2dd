/*
 * Design-time data for the main window: two fixed tab labels and SlotsAvailable set to true, with
 * none of the connection or database setup of MainWindowViewModel.
 */
using BrideBex.CaseViewerV2.Model;
using BrideBex.CaseViewerV2.View.ContentAreas;
using System.Collections.ObjectModel;

namespace BrideBex.CaseViewerV2.View
{
    public class MainWindowViewModelDesign
    {

        public ObservableCollection<string> CaseTabs { get; set; }

        public bool SlotsAvailable { get; set; }

        public MainWindowViewModelDesign() {

            CaseTabs = new ObservableCollection<string>();
            CaseTabs.Add("test case 1");
            CaseTabs.Add("test case 2");

            SlotsAvailable = true;
        }
    }
}
