/*
 * Code-behind for a case tab that turns Return presses and button clicks into calls on the tab's
 * view model: fast id search, stepping through the imported case list, jumping to a typed list
 * index and refreshing the case. Button and search-box handlers take the view model from the
 * sender's DataContext, while the index box handler uses the control's own DataContext. After any
 * list move, the index box's Text binding is rebuilt so it shows the view model's
 * ImportedListIndex again instead of what the user typed.
 */
using BrideBex.CaseViewerV2.Logic;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace BrideBex.CaseViewerV2.View
{
    /// <summary>
    /// Interaction logic for CaseTabContentsControl.xaml
    /// </summary>
    public partial class CaseTabContentsControl : UserControl
    {
        public CaseTabContentsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only Return triggers the search, so typing the id key by key sends no query.
        /// </summary>
        private void WatermarkedTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                CaseTabContentsControlViewModel vm = (sender as TextBox).DataContext as CaseTabContentsControlViewModel;
                vm.PerformFastIdSearch();
            }
        }

        private void ListPreviousButton_Click(object sender, RoutedEventArgs e)
        {
            CaseTabContentsControlViewModel vm = (sender as Button).DataContext as CaseTabContentsControlViewModel;
            vm.PreviousCaseInList();
            // The move changes ImportedListIndex in the view model, and rebinding makes the index
            // box show that new value even if the user had typed over it.
            ReestablishIndexBinding();
        }

        private void ListNextButton_Click(object sender, RoutedEventArgs e)
        {
            CaseTabContentsControlViewModel vm = (sender as Button).DataContext as CaseTabContentsControlViewModel;
            vm.NextCaseInList();
            ReestablishIndexBinding();
        }

        private void CaseListIndex_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                CaseTabContentsControlViewModel vm = this.DataContext as CaseTabContentsControlViewModel;
                string indexTextContents = CaseListIndexBox.Text;

                int intIndex;

                // Text that is not a whole number, such as "12a", only shows a message and leaves
                // the view model untouched, while "7" passes 7 to UpdateCaseListIndex.
                if (Int32.TryParse(indexTextContents, out intIndex))
                {
                    try
                    {
                        // Any exception thrown by UpdateCaseListIndex becomes one generic message
                        // box, and the exception itself is discarded.
                        vm.UpdateCaseListIndex(intIndex);
                    }
                    catch {
                        MessageBox.Show("There was an issue with the case specified.");
                    }
                }
                else
                {
                    MessageBox.Show("Case number given is not a number");
                }

                // Runs after success and after both failure paths, so the typed text is always
                // replaced by the bound index.
                ReestablishIndexBinding();
            }
        }

        /// <summary>
        /// Re-establising the index binding overwrites the bad values the
        /// user typed into the 'current index' box before some known value. 
        /// </summary>
        private void ReestablishIndexBinding() {

            // The path resolves against the DataContext that CaseListIndexBox inherits.
            Binding indexBinding = new Binding("ImportedListIndex");
            // One-way, so edits in the box never write back, and the index changes only through
            // UpdateCaseListIndex.
            indexBinding.Mode = BindingMode.OneWay;

            CaseListIndexBox.SetBinding(TextBox.TextProperty, indexBinding);
        }
        

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            CaseTabContentsControlViewModel vm = (sender as Button).DataContext as CaseTabContentsControlViewModel;
            vm.RefreshCase();
        }
    }
}
