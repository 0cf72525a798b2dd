using ResearchUtility;
using System.Windows;

namespace BrideBex.ResearchApp
{
    /// <summary>
    /// Lists the cases of the current partition and opens the chosen one through the view model.
    /// </summary>
    public partial class GoToCaseWindow : Window
    {
        private ManualReviewWindow_ViewModel m_vm;
        public GoToCaseWindow(ManualReviewWindow_ViewModel vm)
        {
            m_vm = vm;
            this.DataContext = m_vm;
            InitializeComponent();
            CaseListBox.SelectedItem = m_vm.CurrentCase;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            CaseReviewItem item = CaseListBox.SelectedItem as CaseReviewItem;
            if (item == null)
                return;
            // The caller has already saved the current case and passed the incomplete warning.
            m_vm.CurrentCaseIndex = m_vm.DisplayedCaseList.IndexOf(item);
            m_vm.OpenCurrentCase();
            Close();
        }
    }
}
