/*
 * Lets the user pick a research column and then opens the matching editor, handing it both
 * connections this window was given. The view model built from the research connection lists the
 * tables and columns. OK and double-click both lead to OpenMappingWindow, which loads the selected
 * column's data. It then opens a MappingWindow for column cleaning or a ManualReviewWindow for
 * manual review, and closes this window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data.SqlClient;
using BrideBex.ConnectionManagement;

namespace ResearchUtility
{
    /// <summary>
    /// Interaction logic for TableSelectionWindow.xaml
    /// </summary>
    public partial class TableSelectionWindow : Window
    {
        TableSelectionWindow_ViewModel m_vm;
        CyvavikConnection m_researchConnection;
        CyvavikConnection m_mainConnection;
        public TableSelectionWindow(CyvavikConnection researchConnection, CyvavikConnection mainConnection)
        {
            // The view model is created and set as DataContext before InitializeComponent, so
            // bindings have data from the start; its constructor queries the database and throws
            // when no usable columns exist.
            m_vm = new TableSelectionWindow_ViewModel(researchConnection);            
            this.DataContext = m_vm;
            m_researchConnection = researchConnection;
            m_mainConnection = mainConnection;
            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            OpenMappingWindow();
        }

        private void ListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenMappingWindow();
        }

        private void OpenMappingWindow()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            Window editorWindow = null;
            // Column cleaning first loads the category list of the target column's lookup table;
            // the same list resolves each value's current category and is handed to the editor.
            if (m_vm.SelectedColumn.DisplayType == "Column Cleaning")
            {
                List<MappingCategory> categories = m_vm.GetEnumerations(((ColumnCleaningTableInfo)m_vm.SelectedColumn).TargetColumn.Table);
                List<ResearchValue> values = m_vm.GetResearchData(categories);

                // With no distinct values there is nothing to map, so the wait cursor is reset and
                // this window stays open for another choice.
                if (values.Count == 0)
                {
                    MessageBox.Show("This column does not appear to have any data. Canceling operation.");
                    Mouse.OverrideCursor = null;
                    return;
                }

                editorWindow = new MappingWindow(m_mainConnection, m_researchConnection, values, categories, (ColumnCleaningTableInfo)m_vm.SelectedColumn);
                
            }
            else if (m_vm.SelectedColumn.DisplayType == "Manual Review")
            {
                List<CaseReviewItem> items = m_vm.GetCaseReviewData();
                if (items.Count == 0)
                {
                    MessageBox.Show("This column does not appear to have any data. Canceling operation.");
                    Mouse.OverrideCursor = null;
                    return;
                }
                ManualReviewWindow_ViewModel vm = new ManualReviewWindow_ViewModel(m_researchConnection, m_mainConnection, items,  (CaseReviewTableInfo)m_vm.SelectedColumn);
                
                editorWindow = new ManualReviewWindow(vm);
            }
            else
            {
                throw new InvalidOperationException("Invalid category column type specified");
            }
            editorWindow.Show();
            Mouse.OverrideCursor = null;
            Close();
        }
    }
}
