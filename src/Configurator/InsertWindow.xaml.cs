using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using BrideBex;

namespace Configurator
{
    /// <summary>
    /// Asks for the values of a new row of the selected mapping group and inserts it into that group.
    /// One field is offered per column the group shows (not Hidden), labelled with its display name.
    /// </summary>
    public partial class InsertWindow : Window
    {
        private Model _model;
        private DataRow _row;
        private Dictionary<string, Control> _inputs = new Dictionary<string, Control>();

        /// <summary>
        /// False when the group's table has not been loaded, so there is nothing to insert into.
        /// </summary>
        public bool isReady;

        public InsertWindow(GroupType? group, Model model, MappingWindow owner)
        {
            InitializeComponent();
            _model = model;
            Owner = owner;

            MappingGroupInfo info = _model.MappingGroups[group];
            isReady = info.Table != null;
            if (!isReady) return;

            // A new row starts unmapped (concept 0).
            _row = info.Table.NewRow();
            _row["CYVAVIK_Concept_ID"] = 0m;

            foreach (DataColumn column in info.Table.Columns)
            {
                if (!info.TableColumns.ContainsKey(column.ColumnName) || info.TableColumns[column.ColumnName].Visibility == ColumnVisibility.Hidden)
                    continue;

                Control input;
                if (column.DataType == typeof(bool))
                    input = new CheckBox { IsChecked = _row[column] as bool? };
                else
                    input = new TextBox { Text = _row[column].ToString() };
                input.Margin = new Thickness(0, 0, 0, 5);

                TextBlock label = new TextBlock { Text = info.TableColumns[column.ColumnName].DisplayName, Margin = new Thickness(0, 0, 5, 5) };
                FieldGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Grid.SetRow(label, _inputs.Count);
                Grid.SetRow(input, _inputs.Count);
                Grid.SetColumn(input, 1);
                FieldGrid.Children.Add(label);
                FieldGrid.Children.Add(input);
                _inputs.Add(column.ColumnName, input);
            }
        }

        private void Insert_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Text is converted to the column's type by the row; an empty box leaves the column null.
                foreach (KeyValuePair<string, Control> input in _inputs)
                {
                    if (input.Value is CheckBox)
                        _row[input.Key] = ((CheckBox)input.Value).IsChecked.GetValueOrDefault();
                    else if (String.IsNullOrEmpty(((TextBox)input.Value).Text))
                        _row[input.Key] = DBNull.Value;
                    else
                        _row[input.Key] = ((TextBox)input.Value).Text;
                }

                _model.InsertIntoCurrentMapping(_row);
            }
            catch (Exception ex)
            {
                // Bad values, an unknown concept ID or a duplicate key leave the window open to correct them.
                ErrorReportRequest.AlertUser("The new row could not be inserted.", LogEventSeverity.Error, ex, "ConceptMapping");
                return;
            }

            Close();
        }
    }
}
