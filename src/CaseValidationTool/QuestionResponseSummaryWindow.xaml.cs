/*
 * Shows a month's question summaries from the view model it is given. A double-clicked response
 * opens the case viewer, using the view model's connection and that response's case ID.
 */
using System.Windows;
using System.Windows.Input;

namespace BrideBex.CaseValidator
{
    /// <summary>
    /// Interaction logic for QuestionResponseSummaryWindow.xaml
    /// </summary>
    public partial class QuestionResponseSummaryWindow : Window
    {
        QuestionResponseSummaryWindow_ViewModel m_vm;

        public QuestionResponseSummaryWindow(QuestionResponseSummaryWindow_ViewModel viewModel)
        {
            m_vm = viewModel;
            this.DataContext = m_vm;
            InitializeComponent();
        }

        // Opens the double-clicked response's case in the case viewer.
        private void CaseQuestion_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // When no response is selected, a double-click opens nothing.
            if (m_vm.SelectedCaseQuestion == null)
                return;
            new BrideBex.CaseViewerV2.View.MainWindow(m_vm.Connection, m_vm.SelectedCaseQuestion.CyvavikCaseId).Show();
        }
    }
}
