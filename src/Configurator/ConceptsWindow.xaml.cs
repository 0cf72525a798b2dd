/*
 * Shows the model's concept list with search and sorting, in one of two modes chosen by the
 * constructor. Given a MappingWindow, it works as that window's companion and passes
 * double-clicks, closing and closed events to it. Given a CyvavikConnection, it is a standalone
 * browser, and it shows add and edit buttons only for a fixed set of logins on one specific
 * database and server. Those buttons open a NewConceptWindow dialog, send the result to a stored
 * procedure, then reload the model's concepts and rebind the grid. isConceptBrowser records the
 * mode, and each mode leaves the other mode's field null.
 */
using BrideBex;
using BrideBex.ConnectionManagement;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Configurator
{
    /// <summary>
    /// Interaction logic for ConceptsWindow.xaml
    /// </summary>
    public partial class ConceptsWindow : Window
    {
        private Model _model;
        private MappingWindow _mapWin;
        /// <summary>
        /// Every handler that uses _mapWin checks this first, since _mapWin is null in browser
        /// mode.
        /// </summary>
        private Boolean isConceptBrowser;
        /// <summary>
        /// Null in mapping mode; the add and edit handlers build their connections from it.
        /// </summary>
        private CyvavikConnection m_connection;

        public ConceptsWindow(MappingWindow mapWin, Model model)
        {
            _mapWin = mapWin;
            _model = model;
            
            InitializeComponent();
            this.DataContext = _model;

            isConceptBrowser = false;

        }

        public ConceptsWindow(CyvavikConnection connection, Model model)
        {

            m_connection = connection;
            _model = model;

            InitializeComponent();
            this.DataContext = _model;
            isConceptBrowser = true;
            // Browser mode fixes the mapping group, turns the default filter off and hides
            // radioDefault, AutoSelect, AutoSelectNext and doubleClickLabel.
            _model.MappingGroup_Selected = GroupType.IntraopNoteDetails;
            radioDefault.Visibility = Visibility.Collapsed;
            AutoSelect.Visibility = Visibility.Collapsed;
            AutoSelectNext.Visibility = Visibility.Collapsed;
            doubleClickLabel.Visibility = Visibility.Collapsed;
            _model.UseDefaultFilter = false;

            // SYSTEM_USER returns the session's login name, which is read only for the check
            // below.
            string sysUser = null;
            using (var conn = new SqlConnection(m_connection.BuildConnectionString()))
            {
                conn.Open();
                var cmd = conn.CreateCommand();
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.CommandText = "SELECT SYSTEM_USER";
                sysUser = (string)cmd.ExecuteScalar();
            }

            // Database and server are compared lower-cased, so their case does not matter, while
            // login names must match exactly. When all conditions hold, the edit buttons appear
            // and the top row gets 180 star units against 541, about a quarter of the height
            // (180/721); otherwise it gets 120, about 18% (120/661).
            if ((m_connection.Database.ToLower() == "cyvavik" &&
                (m_connection.Server.ToLower() == "dbserver1.example" || m_connection.Server.ToLower() == "dbserver1")) &&
                (sysUser == @"CORP\user1" || sysUser == @"CORP\user2" || sysUser == @"CORP\user3"))
            {
                addConceptButton.Visibility = Visibility.Visible;
                editConceptButton.Visibility = Visibility.Visible;

                conceptBrowserGrid.RowDefinitions[0].Height = new GridLength(180, GridUnitType.Star);
                conceptBrowserGrid.RowDefinitions[1].Height = new GridLength(541, GridUnitType.Star);
            }
            else
            {
                conceptBrowserGrid.RowDefinitions[0].Height = new GridLength(120, GridUnitType.Star);
                conceptBrowserGrid.RowDefinitions[1].Height = new GridLength(541, GridUnitType.Star);
            }
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Left = 670;
            Top = 5;
        }

        private void SearchButton_Clicked(object sender, RoutedEventArgs e)
        {
            _model.UpdateConceptFilter();
        }

        private void SearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                _model.UpdateConceptFilter();
        }

        private void ConceptsGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!isConceptBrowser)
                _mapWin.Grid_DoubleClick(sender, e);
        }

        private void ConceptsGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Runs once per generated column: the two type columns are hidden, though the edit
            // handler still reads their row values, and the description column is widened to 300.
            if (e.Column.Header.ToString() == "CYVAVIK Type Desc" || e.Column.Header.ToString() == "CYVAVIK Type ID")
            {
                e.Column.Visibility = Visibility.Hidden;
            }
            else if (e.Column.Header.ToString() == "CYVAVIK Desc")
            {
                e.Column.Width = 300;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // In mapping mode the close, with its cancel arguments, goes to the mapping window's
            // change check.
            if (!isConceptBrowser)
                _mapWin.CheckForChanges(this, e);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (!isConceptBrowser)
            {
                // Closing this window also closes the mapping window, but only while that window
                // is still loaded.
                if (_mapWin.IsLoaded)
                {
                    _mapWin.Close();
                }
            }
        }

        private void ShowAll_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the search string before refiltering shows the whole list. The sort then
            // orders it by description, with brackets because the column name contains spaces.
            _model.SearchString = null;
            _model.UpdateConceptFilter();
            _model.CyvavikConcepts_View.Sort = "[CYVAVIK Desc]";
        }

        private void addConceptButton_Click(object sender, RoutedEventArgs e)
        {
            CyvavikConcept c = new CyvavikConcept();
            // A new concept is sent with ID -1. The dialog receives c and the selected concept
            // type, and c's fields are what the procedure gets.
            c.ConceptId = -1;
            NewConceptWindow win = new NewConceptWindow(_model, c, _model.CyvavikConceptTypes_Selected);
            win.ShowDialog();

            // Only an applied dialog reaches the database; a SqlException is shown to the user
            // instead of being thrown.
            if (win.ApplyChanges)
            {
                try
                {
                    using (var conn = new SqlConnection(m_connection.BuildConnectionString()))
                    {
                        conn.Open();
                        using (var cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = "Custom.CyvavikConcept_Add";
                            cmd.CommandType = System.Data.CommandType.StoredProcedure;

                            cmd.Parameters.AddWithValue("@cyvavik_concept_id", c.ConceptId);
                            cmd.Parameters.AddWithValue("@cyvavik_concept_type_id", c.TypeId);
                            cmd.Parameters.AddWithValue("@cyvavik_concept_description", c.Description);

                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (SqlException ex)
                {
                    ErrorReportRequest.AlertUser("There was an issue adding the new concept to the database", BrideBex.LogEventSeverity.Error, ex, "ConceptBrowser");
                }
            }

            // This reload runs whether the dialog was applied, cancelled or failed. Reassigning
            // ItemsSource and calling Items.Refresh make the grid show the reloaded view.
            _model.RefreshCyvavikConcepts();
            _model.UpdateConceptFilter();
            ConceptsGrid.ItemsSource = _model.CyvavikConcepts_View;
            ConceptsGrid.Items.Refresh();
        }

        private void editConceptButton_Click(object sender, RoutedEventArgs e)
        {
            // Editing needs a selected row; without one the user is told and nothing else runs.
            if(_model.CyvavikConcepts_Selected == null)
            {
                MessageBox.Show("Please select a row to edit.");
                return;
            }

            CyvavikConcept c = new CyvavikConcept();
            // The ID and type ID columns must hold non-null decimal values, or Field<decimal>
            // throws.
            c.ConceptId = _model.CyvavikConcepts_Selected.Row.Field<decimal>("CYVAVIK ID");
            c.Description = _model.CyvavikConcepts_Selected.Row.Field<string>("CYVAVIK Desc");
            c.TypeId = _model.CyvavikConcepts_Selected.Row.Field<decimal>("CYVAVIK Type ID");
            NewConceptWindow win = new NewConceptWindow(_model, c, _model.CyvavikConcepts_Selected.Row.Field<string>("CYVAVIK Type Desc"));
            win.ShowDialog();

            if (win.ApplyChanges)
            {
                try
                {
                    using (var conn = new SqlConnection(m_connection.BuildConnectionString()))
                    {
                        conn.Open();
                        using (var cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = "Custom.CyvavikConcept_Edit";
                            cmd.CommandType = System.Data.CommandType.StoredProcedure;

                            cmd.Parameters.AddWithValue("@cyvavik_concept_id", c.ConceptId);
                            cmd.Parameters.AddWithValue("@cyvavik_concept_type_id", c.TypeId);
                            cmd.Parameters.AddWithValue("@cyvavik_concept_description", c.Description);

                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (SqlException ex)
                {
                    ErrorReportRequest.AlertUser("There was an issue updating the concept to the database", BrideBex.LogEventSeverity.Error, ex, "ConceptBrowser");
                }
            }
            _model.RefreshCyvavikConcepts();
            _model.UpdateConceptFilter();
            ConceptsGrid.ItemsSource = _model.CyvavikConcepts_View;
            ConceptsGrid.Items.Refresh();
        }
    }
}
