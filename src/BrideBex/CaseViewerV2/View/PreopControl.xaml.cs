/*
 * Code-behind that keeps PreopControlViewModel.SelectedRecord in step with the UI. Clicking a
 * value button selects its record, the record-info control's close clears the selection and its
 * record click switches to that record. A DataContext change clears the history kept by
 * RecordList.
 */
using BrideBex.CaseViewerV2.Model;
using BrideBex.CaseViewerV2.View.UtilityControls;
using System.Windows;
using System.Windows.Controls;

namespace BrideBex.CaseViewerV2.View
{
    /// <summary>
    /// Interaction logic for PreopControl.xaml
    /// </summary>
    public partial class PreopControl : UserControl
    {

        public PreopControl()
        {
            InitializeComponent();
        }

        private void PreopValue_Click(object sender, RoutedEventArgs e)
        {
            // Each value button's DataContext is the GenericRecord it displays.
            GenericRecord record = (sender as Button).DataContext as GenericRecord;

            PreopControlViewModel vm = this.DataContext as PreopControlViewModel;

            vm.SelectedRecord = record;
        }

        private void RecordInfoControl_CloseClicked(object sender, RoutedEventArgs e)
        {
            PreopControlViewModel vm = this.DataContext as PreopControlViewModel;
            vm.SelectedRecord = null;
        }

        private void RecordInfoControl_RecordClicked(object sender, DataPointClickedEventArgs e)
        {
            (this.DataContext as PreopControlViewModel).SelectedRecord = (GenericRecord)e.RecordClicked;
        }

        /// <summary>
        /// A new view model brings a different record set, so history from the previous one is not
        /// carried over.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RecordList.ResetHistory();
        }
    }
}
