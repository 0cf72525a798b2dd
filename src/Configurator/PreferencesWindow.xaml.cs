/*
 * Shows the Config_Extraction_Preferences table in a grid, with each concept's description looked
 * up from the model and added as a second column. New rows are added only in memory, choosing
 * among concepts of type ID 18. When the window closes, it offers to save all pending changes back
 * to the server through a SqlDataAdapter whose insert, update and delete commands are built by a
 * SqlCommandBuilder.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrideBex;
using BrideBex.ConnectionManagement;

namespace Configurator
{
    /// <summary>
    /// Interaction logic for PreferencesWindow.xaml
    /// </summary>
    public partial class PreferencesWindow : Window
    {
        private DataTable _prefTable = new DataTable();
        private Model _model;
        private CyvavikConnection m_configConnection;
        public PreferencesWindow( CyvavikConnection configConnection, Model model)
        {
            InitializeComponent();
            _model = model;
            m_configConnection = configConnection;

            //Some concepts are available for use
            foreach (DataRow row in _model.CyvavikConcepts.Rows)
            {
                // Only concepts with type ID 18 are offered for new preferences.
                if (row.Field<decimal>("CYVAVIK Type ID") == new decimal(18))
                    ConceptCombo.Items.Add(row["CYVAVIK Desc"]);
            }

            //Fill our extraction preference table
            using (SqlConnection conn = new SqlConnection(configConnection.BuildConnectionString()))
            {
                conn.Open();
                using (SqlDataAdapter sda = new SqlDataAdapter("SELECT CYVAVIK_Concept_ID, Preference_Value FROM Config_Extraction_Preferences", conn))
                {
                    // AddWithKey loads the table's key information along with the data, so rows in
                    // _prefTable are keyed.
                    sda.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                    sda.Fill(_prefTable);
                }
            }
            _prefTable.Columns.Add("CYVAVIK Desc", typeof(string));
            // Moved to position 1, so the description sits between the concept ID and the value in
            // the grid.
            _prefTable.Columns["CYVAVIK Desc"].SetOrdinal(1);
            foreach (DataRow row in _prefTable.Rows)
            {
                row["CYVAVIK Desc"] = _model.GetCyvavikDesc(row.Field<decimal>("CYVAVIK_Concept_ID"));
            }
            // Filling the descriptions marked every row modified; accepting here makes the closing
            // check see only the user's own changes.
            _prefTable.AcceptChanges();
            PrefGrid.ItemsSource = _prefTable.DefaultView;
        }

        //Add a preference by concept and value
        private void AddPref()
        {
            //Make sure we have valid concept and values
            if (ConceptCombo.SelectedItem == null)
                throw new InvalidOperationException("Please select a concept.");

            if (string.IsNullOrEmpty(ValueBox.Text))
                throw new InvalidOperationException("Please enter a value.");

            DataRow newRow = _prefTable.NewRow();
            // Looks up the concept ID by its description, doubling single quotes so the text is a
            // valid DataTable.Select literal; the first matching row is used.
            newRow["CYVAVIK_Concept_ID"] = _model.CyvavikConcepts.Select("[CYVAVIK Desc] = '" + ConceptCombo.SelectedItem.ToString().Replace("'", "''") + "'")[0]["CYVAVIK ID"];
            newRow["CYVAVIK Desc"] = ConceptCombo.SelectedItem;
            newRow["Preference_Value"] = ValueBox.Text;

            //Add this record to our in-memory datatable
            _prefTable.Rows.Add(newRow);
            ValueBox.Text = null;
        }

        //Triggered by Add button being pressed or the enter key in the value textbox
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AddPref();
            }
            catch (Exception exc)
            {
                // Errors from AddPref, including its missing-input messages, reach the user
                // through this alert.
                ErrorReportRequest.AlertUser("There was an issue adding the preference.", LogEventSeverity.Error, exc, "ConceptMapping");
            }
        }
        private void Enter_Pressed(object sender, KeyEventArgs e)
        {
            // Only the Return key adds a preference; other keys pass through to the text box.
            if (e.Key != Key.Return)
                return;

            try
            {
                AddPref();
            }
            catch (Exception exc)
            {
                ErrorReportRequest.AlertUser("Thtoere was an issue adding the preference.", LogEventSeverity.Error, exc, "ConceptMapping");
            }
        }

        //Trigered when the window is closing
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Commits any row still being edited in the grid, so those edits count in the change
            // check below.
            PrefGrid.CommitEdit(DataGridEditingUnit.Row, true);

            //If nothing has changed, just close the window
            if (_prefTable.GetChanges() == null)
                return;

            // Yes saves, No closes without saving, and Cancel keeps the window open.
            MessageBoxResult mbr = MessageBox.Show("You made changes to the extraction preferences. Would you like to save them?", "Save Changes?", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            if (mbr == MessageBoxResult.No)
                return;

            if (mbr == MessageBoxResult.Cancel)
            {
                e.Cancel = true;
                return;
            }

            //Save our extraction preference changes to the server
            using (SqlConnection conn = new SqlConnection(m_configConnection.BuildConnectionString()))
            {
                // TOP 0 gives the command builder the table schema without reading any rows.
                using (SqlDataAdapter sda = new SqlDataAdapter("SELECT TOP 0 * FROM Config_Extraction_Preferences", conn))
                {
                    sda.MissingSchemaAction = MissingSchemaAction.AddWithKey;

                    using (SqlCommandBuilder cmdBuilder = new SqlCommandBuilder(sda))
                    {
                        // The commands are cloned so that they stay on the adapter after the
                        // builder is disposed, before Update runs.
                        sda.InsertCommand = cmdBuilder.GetInsertCommand().Clone();
                        sda.UpdateCommand = cmdBuilder.GetUpdateCommand().Clone();
                        sda.DeleteCommand = cmdBuilder.GetDeleteCommand().Clone();

                    }
                    // Sends every added, modified and deleted row of _prefTable to the server in
                    // one Update call.
                    sda.Update(_prefTable);
                }
            }
        }




    }
}
