using BrideBex.CaseViewerV2.Model;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrideBex.CaseViewerV2.View
{
    /// <summary>
    /// Interaction logic for TableViewControl.xaml
    /// </summary>
    public partial class TableViewControl : UserControl
    {
        public TableViewControl()
        {
            InitializeComponent();
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {

            // Both the query and each cell are lowercased, so the match is case-insensitive.
            string findText = FindBox.Text.ToLower();
            if (e.Key == Key.Return
                && !string.IsNullOrWhiteSpace(FindBox.Text))
            {
                // search down the list, starting from the next row after
                // selected, and continuing to the previously-selected row. 

                // need to wrap around the rows

                var collection = TableViewGrid.Items;
                if (collection == null || collection.Count == 0) return;

                int numColumns = ((IItemProperties)collection).ItemProperties.Count;
                int numRows = collection.Count;
                int startIndex = TableViewGrid.SelectedIndex;
                // With no selection, the walk is anchored before row 0, so every row is examined.
                if (startIndex < 0) startIndex = -1;

                // Rows are visited backwards from the one before the selection, wrapping at the
                // top. The selected row itself is never examined. With 5 rows and row 2 selected:
                // 1, 0, 4, 3, then stop.
                int counter = startIndex - 1; // start 1 less than the current selected index
                while (true)
                {
                    if (counter == startIndex) break;

                    if (counter < 0) {
                        
                        // counter has gone out of bounds
                        // wrap around to the last index
                        counter = numRows - 1;
                    }

                    if (counter == startIndex) break;

                    DataRow row = (collection.GetItemAt(counter) as DataRowView).Row;

                    // check each column for the text
                    for (int i = 0; i < numColumns; i++)
                    {
                        // Field<object> yields null for DBNull, so empty cells are skipped rather
                        // than matched.
                        var fieldValue = row.Field<Object>(i)?.ToString()?.ToLower();

                        if (fieldValue != null)
                        {
                            if (fieldValue.Contains(findText))
                            {
                                TableViewGrid.SelectedIndex = counter;
                                TableViewGrid.ScrollIntoView(TableViewGrid.SelectedItem);
                                return;
                            }
                        }
                    }

                    counter -= 1;
                }
            }
        }
    }
}
