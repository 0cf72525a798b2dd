/*
 * Exposes a case's raw tables as a list with one selected table, notifying on changes to either.
 */
using BrideBex.CaseViewerV2.Model;
using BrideBex.Helpers;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BrideBex.CaseViewerV2.View
{
    public class TableViewControlViewModel : NotificationObject
    {
        private List<DataTable> _tables;
        public List<DataTable> Tables
        {
            get { return _tables; }
            set { _tables = value; RaisePropertyChanged("Tables"); }
        }


        private DataTable _selectedTable;
        public DataTable SelectedTable
        {
            get { return _selectedTable; }
            set { _selectedTable = value; RaisePropertyChanged("SelectedTable"); }
        }
        public TableViewControlViewModel(CaseModel input) {

            // ToList copies the table references into a new list, and SelectedTable stays null
            // until something sets it.
            Tables = input.RawTables.Values.ToList();
            
        }
    }
}
