using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ResearchUtility
{
    /// <summary>
    /// Interaction logic for IncompleteQuestionsWarning.xaml
    /// </summary>
    public partial class IncompleteQuestionsWarning : Window
    {
        public List<string> IncompleteQuestions { get; set; }
        public IncompleteQuestionsWarning(List<string> incompleteQuestions)
        {
            // This property raises no change notification, so it must be assigned before
            // InitializeComponent creates the bindings.
            this.IncompleteQuestions = incompleteQuestions;
            this.DataContext = this;
            InitializeComponent();

        }

        #region Event Handlers
        /// <summary>
        /// Setting DialogResult on a modal window also closes it.
        /// </summary>
        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            // We must set DialogResult so that its returned by the ShowDialog() call in ManualReviewWindow (OK = true)
            this.DialogResult = true;
        }
        /// <summary>
        /// False makes IgnoreIncompleteCase refuse the move, so the user stays on the current case.
        /// </summary>
        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            // We must set DialogResult so that its returned by the ShowDialog() call in ManualReviewWindow (OK = true)
            this.DialogResult = false;
        }
        #endregion
    }
}
