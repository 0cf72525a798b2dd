/*
 * A WPF window for mapping concepts, backed by one shared Model that is both the window's
 * DataContext and the source that the companion ConceptsWindow, InsertWindow and PreferencesWindow
 * are given. A combo box selects the current mapping group. Two grids (unmapped and mapped) show
 * that group's table, with columns configured from its TableColumns. Double-clicks map the
 * selected grid rows to the chosen concept, and other handlers delete, clear, move or insert rows
 * and mark them through a rowStatus column. Commits, group switches and closing check the model's
 * dirty state first. Menu handlers also start background extract procedures and open data
 * inspection windows against the config connection.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Data;
using System.Collections;
using System.Collections.Generic;

using BrideBex;
using System.Configuration;
using BrideBex.ConnectionManagement;

namespace Configurator
{
    public partial class MappingWindow : Window
    {
        /// <summary>
        /// The single model shared by this window, its XAML bindings and every child window opened
        /// from here.
        /// </summary>
        private Model _model;
        /// <summary>
        /// Companion window created in the constructor and closed in Window_Closed if it is still
        /// loaded.
        /// </summary>
        private ConceptsWindow _conceptWindow;
        /// <summary>
        /// Passed only to the Model constructor; the config connection below is the one used
        /// directly for extracts, preferences and data inspection.
        /// </summary>
        private CyvavikConnection m_mainConnection;
        private CyvavikConnection m_configConnection;


        /// <summary>
        /// The order of steps here matters. The model is built and set as DataContext before
        /// InitializeComponent, so XAML bindings find it. The concept window is shown only after
        /// the controls exist. The combo box is wired last.
        /// </summary>
        public MappingWindow(CyvavikConnection mainConnection, CyvavikConnection configConnection)
        {
            m_mainConnection = mainConnection;
            m_configConnection = configConnection;
            _model = new Model(m_mainConnection, configConnection, true);

            this.DataContext = _model;
            InitializeComponent();
            _conceptWindow = new ConceptsWindow(this, _model);
            _conceptWindow.Show();

            // Each item is a key/value pair of the MappingGroups collection: the text shown comes
            // from the value's Name, and the selected value is the pair's Key.
            MappingGroup_ComboBox.ItemsSource = _model.MappingGroups;
            MappingGroup_ComboBox.DisplayMemberPath = "Value.Name";
            MappingGroup_ComboBox.SelectedValuePath = "Key";

            // The binding has no explicit source, so it resolves against the DataContext (the
            // model). Picking an item therefore writes its Key into MappingGroup_Selected.
            Binding selecteditem = new Binding("MappingGroup_Selected");
            MappingGroup_ComboBox.SetBinding(ComboBox.SelectedValueProperty, selecteditem);
        }

        /// <summary>
        /// Columns are generated from the bound table. Exclude_From_Extract becomes a checkbox
        /// column, then every column takes its read-only state, visibility and header from the
        /// selected group's TableColumns. "CYVAVIK Desc" stays visible but read-only, and any other
        /// unconfigured column is hidden.
        /// </summary>
        private void Grid_AutoGeneratingColumn(System.Object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // At this point Header still holds the raw DataTable column name. The TableColumns
            // lookup and the width check below both use this raw name, not the display name that
            // replaces it.
            string cName = e.Column.Header.ToString();

            if (cName == "Exclude_From_Extract")
            {
                DataGridTemplateColumn TemplateColumn = new DataGridTemplateColumn();
                TemplateColumn.Header = cName;
                TemplateColumn.CellTemplate = this.Resources["MyDataTemplate"] as DataTemplate;
                // Replacing e.Column means every later setting in this method applies to the
                // template column rather than the generated one.
                e.Column = TemplateColumn;
            }

            if(_model.MappingGroups[_model.MappingGroup_Selected].TableColumns.ContainsKey(cName))
            {
                switch( _model.MappingGroups[_model.MappingGroup_Selected].TableColumns[cName].Visibility )
                {
                    case ColumnVisibility.Editable:
                        e.Column.IsReadOnly = false;
                        break;
                    case ColumnVisibility.Hidden:
                        e.Column.IsReadOnly = true;
                        e.Column.Visibility = Visibility.Collapsed;
                        break;
                    case ColumnVisibility.Normal:
                        e.Column.IsReadOnly = true;
                        break;
                }

                // Grid_DoubleClick later compares cell headers against DisplayName, so headers
                // must be set from the same TableColumns entry for that match to work.
                e.Column.Header = _model.MappingGroups[_model.MappingGroup_Selected].TableColumns[cName].DisplayName;
            }
            else if (cName == "CYVAVIK Desc")
            {
                e.Column.IsReadOnly = true;
            }
            else
            {
                e.Column.IsReadOnly = true;
                e.Column.Visibility = Visibility.Collapsed;
            }

            // Tested against the raw name, so the width applies even after the header has been
            // renamed.
            if(cName == "AIMS_Concept_Desc" || cName == "CYVAVIK Desc")
                e.Column.Width = 180;
        }

        private void Refresh_Click(System.Object sender, RoutedEventArgs e)
        {
            // RefreshMappingGroup needs a current group, and it discards unsaved edits, so the
            // user confirms first.
            if (_model.MappingGroup_Selected == null)
            {
                MessageBox.Show("Please select a mapping group.");
                return;
            }
            MessageBoxResult result = MessageBox.Show("Are you sure you want to reload the current mapping group? (Any unsaved changes will be lost.)", "Warning", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.OK)
            {
                _model.RefreshMappingGroup();
            }
        }

        private void Commit_Click(System.Object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Are you sure you want to commit these mappings?", "Commit Mappings", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.OK)
            {
                // Passing true forces any cell still being edited to be written into its row.
                // Without this, an unfinished edit would be left out of the commit.
                UnmappedGrid.CommitEdit(DataGridEditingUnit.Row, true);
                MappedGrid.CommitEdit(DataGridEditingUnit.Row, true);

                CommitChanges_Safe();
            }
        }


        public void Grid_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Mapping needs a current group because both the column lookup below and the model
            // work on MappingGroups[MappingGroup_Selected].
            if (_model.MappingGroup_Selected == null)
                return;
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            // iteratively traverse the visual tree
            while ((dep != null) && !(dep is DataGridCell))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            if (dep == null)
                return;

            if (dep is DataGridCell)
            {
                DataGridCell cell = dep as DataGridCell;

                // search table for cell that was double-clicked
                foreach (ColumnInfo currVisible in _model.MappingGroups[_model.MappingGroup_Selected].TableColumns.Values)
                {
                    // Only columns marked Normal lead to a mapping. A double-click on an Editable
                    // or Hidden column returns, so the cell can be edited instead. Columns absent
                    // from TableColumns, such as "CYVAVIK Desc", fall through and do map.
                    if (currVisible.DisplayName == cell.Column.Header.ToString())
                    {
                        if (currVisible.Visibility != ColumnVisibility.Normal)
                            return;

                        break;
                    }
                }
            }

            // Whichever tab is active decides which grid's selected rows get mapped.
            IList grid_SelectedItems;
            if (Tab_Mapped.IsSelected)
                grid_SelectedItems = MappedGrid.SelectedItems;
            else
                grid_SelectedItems = UnmappedGrid.SelectedItems;

            if (grid_SelectedItems.Count == 0)
            {
                MessageBox.Show("Please select a CYVAVIK concept.", "No CYVAVIK Concept Selected", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
 
            // The chosen CYVAVIK concept must exist and not be a deleted row.
            if (_model.CyvavikConcepts_Selected == null || _model.CyvavikConcepts_Selected.Row.RowState == DataRowState.Deleted)
            {
                MessageBox.Show("Please select a CYVAVIK concept.", "No CYVAVIK Concept Selected", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
        
            try
            {
                // UnmappedGrid.SelectedIndex is passed even when the mapped tab is active, as the
                // model's second argument.
                _model.MapConcepts(grid_SelectedItems, UnmappedGrid.SelectedIndex);
            }
            catch (InvalidOperationException ex)
            {
                // Probably means that the mapping row matched() multiple rows in the mapping table. Check configDB
                ErrorReportRequest.AlertUser("An error was encountered attempting to perform the given concept mapping.", LogEventSeverity.Error, ex, "ConceptMapping");
            }

            // Save reminder: if more than 30 minutes have passed since LastSaved, for example 31,
            // the user is offered a save. LastSaved is reset whether they answer Yes or No, so
            // declining silences the prompt for another 30 minutes.
            if (DateTime.Now - _model.LastSaved > TimeSpan.FromMinutes(30))
            {
                MessageBoxResult result = MessageBox.Show("It has been over thirty minutes since you have last saved your changes. To prevent data loss, it is recommended that you save. Save now?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (result == MessageBoxResult.Yes)
                        this.CommitChanges_Safe();
                _model.LastSaved = DateTime.Now;
            }
        }

        /// <summary>
        /// Copy the clicked item text to search string
        /// And update the CYVAVIK concept list with the filtered result
        /// </summary>
        private void Grid_RightClick(object sender, MouseButtonEventArgs e)
        {
            // Acts only when the right-click lands on a TextBlock, i.e. on cell text. The text is
            // stripped by PurgeSpecialCharacters before it becomes the concept search filter.
            if (e.OriginalSource is TextBlock)
            {
                _model.SearchString = _model.PurgeSpecialCharacters(((TextBlock)e.OriginalSource).Text);
                _model.UpdateConceptFilter();
            }
        }


        /// <summary>
        /// Handle new and updated rows
        /// </summary>
        private void Grid_LoadingRow(System.Object sender, DataGridRowEventArgs e)
        {
            // Both bindings read the row's rowStatus column through converters, so a row's font
            // style and background follow the status values set by Grid_CellEditEnding,
            // CheckBox_Click and the delete handler.
            Binding rowBinding = new Binding("rowStatus");
            rowBinding.Converter = new ValueToFontConverter();
            e.Row.SetBinding(Control.FontStyleProperty, rowBinding);
            Binding rowBindingBackground = new Binding("rowStatus");
            rowBindingBackground.Converter = new ValueToBackgroundConverter();
            e.Row.SetBinding(Control.BackgroundProperty, rowBindingBackground);
        }


        /// <remarks>
        /// Not sure further check on add/remove element is necessary
        /// </remarks>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if(e.RemovedItems.Count > 0)
                {
                    // Items are cast as the same key/value pairs the combo box was given. A null
                    // key becomes the default GroupType through GetValueOrDefault.
                    var removed = (KeyValuePair<GroupType?, MappingGroupInfo>)e.RemovedItems[0];
                    GroupType removedType = removed.Key.GetValueOrDefault();

                    if (_model.TableIsDirty(removedType))
                    {
                        // ask the user if they want to save
                        MessageBoxResult result = MessageBox.Show("The current mapping group contains changes. If you leave this group there is a chance of losing uncommitted mappings. Do you want to save before leaving?\nYes = Save mappings and continue\nNo = Don't save mappings and continue\nCancel = Stay on current table", "Warning", MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);

                        // Cancel puts the previous pair back as the selected item and stops before
                        // ChangeMappingGroup, so the model stays on the old group.
                        if (result == MessageBoxResult.Cancel)
                        {
                            (sender as ComboBox).SelectedItem = e.RemovedItems[0];
                            return;
                        }
                        else if (result == MessageBoxResult.Yes)
                        {
                            // put the user back to their previous selection, do the commit, then make the current selection
                            (sender as ComboBox).SelectedItem = e.RemovedItems[0];
                            try
                            {
                                // The commit runs while the old group is selected again;
                                // afterwards the newly chosen pair is selected once more.
                                CommitChanges_Safe();
                            }
                            catch (SqlException ex)
                            {
                                ErrorReportRequest.AlertUser("There was an issue committing your mappings to the config database.", LogEventSeverity.Error, ex, "ConceptMapping");
                            }
                            (sender as ComboBox).SelectedItem = e.AddedItems[0];
                        }
                    }
                }
                
                // Runs for every selection change that was not cancelled, including the first one,
                // when RemovedItems is empty.
                _model.ChangeMappingGroup();

                var added = (KeyValuePair<GroupType?, MappingGroupInfo>)e.AddedItems[0];
                GroupType? type = added.Key;
                // The move targets are the three groups IntraopNotes, Outcomes and Preop. The
                // current group's own choice is disabled, so a row can only move to one of the
                // other two; any other group disables the whole move menu.
                if (type == GroupType.IntraopNotes)
                {
                    MoveChoices.IsEnabled = true;

                    Choice_Intraop.IsEnabled = false;
                    Choice_Outcomes.IsEnabled = true;
                    Choice_Preop.IsEnabled = true;
                }
                else if (type == GroupType.Outcomes)
                {
                    MoveChoices.IsEnabled = true;

                    Choice_Intraop.IsEnabled = true;
                    Choice_Outcomes.IsEnabled = false;
                    Choice_Preop.IsEnabled = true;
                }
                else if(type == GroupType.Preop)
                {
                    MoveChoices.IsEnabled = true;

                    Choice_Intraop.IsEnabled = true;
                    Choice_Outcomes.IsEnabled = true;
                    Choice_Preop.IsEnabled = false;
                }
                else
                    MoveChoices.IsEnabled = false;
            }
            catch (Exception ex)
            {
                // This exception has been grossly generalized. 
                ErrorReportRequest.AlertUser("An error occurred while switching mapping groups.", LogEventSeverity.Error, ex, "ConceptMapping");
            }
        }

        private void MenuClear_Click(System.Object sender, RoutedEventArgs e)
        {
            try
            {
                // The sender is matched against the four menu items. The first three pass a
                // category word to the model; "selected" passes the active tab's selected rows.
                if (sender.Equals(MenuClearAll))
                    _model.ClearMappings("All");
                else if (sender.Equals(MenuClearNew))
                    _model.ClearMappings("New");
                else if (sender.Equals(MenuClearUpdated))
                    _model.ClearMappings("Updated");
                else if (sender.Equals(MenuClearSelected))
                    if (Tab_Mapped.IsSelected)
                        _model.ClearMappings(MappedGrid.SelectedItems);
                    else
                        _model.ClearMappings(UnmappedGrid.SelectedItems);
            }
            catch(Exception ex)
            {
                ErrorReportRequest.AlertUser("An error occurred while attempting to clear mappings.", LogEventSeverity.Error, ex, "ConceptMapping");
            }

            // These run even after a failed clear, so both grids finish edits and redraw from
            // their current rows either way.
            UnmappedGrid.CommitEdit();
            MappedGrid.CommitEdit();

            UnmappedGrid.Items.Refresh(); 
            MappedGrid.Items.Refresh();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Places the window at the top-left of the screen, 5 units in from each edge.
            Left = 5;
            Top = 5;
        }

        private void UnmappedGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting in one grid clears the other, so at most one grid holds a selection. That
            // keeps the AimsMappedConcepts_Selected / AimsUnmappedConcepts_Selected pair
            // unambiguous for MoveRow_Click.
            if (UnmappedGrid.SelectedItem != null)
                MappedGrid.UnselectAll();

            if (UnmappedGrid.SelectedItem != null)
                UnmappedGrid.ScrollIntoView(UnmappedGrid.SelectedItem);
        }

        private void MappedGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (MappedGrid.SelectedItem != null)
                UnmappedGrid.UnselectAll();

            if (MappedGrid.SelectedItem != null)
                MappedGrid.ScrollIntoView(MappedGrid.SelectedItem);
        }

        private void Grid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Marks the edited row Modified in rowStatus, which drives its styling through
            // Grid_LoadingRow. Rows already deleted get a warning instead.
            if ((e.Row.Item as System.Data.DataRowView).Row.RowState != DataRowState.Deleted)
            {
                (e.Row.Item as System.Data.DataRowView).Row["rowStatus"] = DataRowState.Modified;
            }
            else
            {
                System.Windows.MessageBox.Show("You are attempting to modify a deleted row. This is not allowed.");
            }
        }


        private void Grid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // A Delete pressed inside a TextBox is left alone, so text can still be deleted while
            // a cell is being edited. Otherwise the key is marked handled, which stops the grid's
            // own row deletion whatever the user answers.
            if (e.Key == Key.Delete && !(e.OriginalSource is TextBox))
            {
                e.Handled = true;
                MessageBoxResult result = MessageBox.Show("Are you sure you want to delete selected row(s)?", "Warning", MessageBoxButton.OKCancel);

                if (result == MessageBoxResult.OK)
                {
                    IList selectedMappings = null;
                    if (sender == UnmappedGrid)
                    {
                        selectedMappings = UnmappedGrid.SelectedItems;
                    }
                    else
                    {
                        selectedMappings = MappedGrid.SelectedItems;
                    }

                    // Iterates from the end, e.g. i = 2, 1, 0 for three rows, because deleting a
                    // row can drop it from SelectedItems and would shift the indices of rows not
                    // yet visited.
                    for (int i = selectedMappings.Count - 1; i >= 0; i--)
                    {
                        var currentRow = (DataRowView)selectedMappings[i];
                        currentRow.Row.RejectChanges(); // "Update" the row to official state
                        // rowStatus is set after RejectChanges so the reverted values do not undo
                        // it. Delete then marks the row itself as Deleted.
                        currentRow.Row["rowStatus"] = DataRowState.Deleted;
                        currentRow.Delete();
                    }
                }
            }
        }

        private void Exit_Click(System.Object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(System.Object sender, CancelEventArgs e)
        {
            CheckForChanges(sender, e);
        }
        /// <summary>
        /// Public so the same unsaved-changes check can be run from outside; here it runs on
        /// closing, and Cancel keeps the window open.
        /// </summary>
        public void CheckForChanges(System.Object sender, CancelEventArgs e)
        {
            if (_model.NeedToSave())
            {
                MessageBoxResult result = MessageBox.Show("You currently have uncommited changes. Are you sure you want to exit and lose the uncommited changes?", "Closing Program", MessageBoxButton.OKCancel);

                if (result == MessageBoxResult.Cancel)
                    e.Cancel = true;
                else
                {
                    // Choosing to exit anyway accepts every loaded group table, so their pending
                    // changes no longer count as changes. Groups whose Table is null are skipped.
                    foreach(MappingGroupInfo curr in _model.MappingGroups.Values)
                    {
                        if(curr.Table != null)
                            curr.Table.AcceptChanges();
                    }
                }
            }
        }

        private void Window_Closed(System.Object sender, EventArgs e)
        {
            // The user may already have closed the concept window, so it is closed only if it is
            // still loaded.
            if (_conceptWindow.IsLoaded)
                _conceptWindow.Close();
        }


        /// <summary>
        /// Check if a new row is created
        /// and bring up insertWindow 
        /// when an id is entered
        /// </summary>
        private void InsertNewRow_Click(object sender, RoutedEventArgs e)
        {
            if(_model.MappingGroup_Selected == null)
            {
                MessageBox.Show("Please select a mapping group.");
                return;
            }

            // The window gets the current group, the model and this window. It is shown modally
            // only when it reports isReady after construction.
            InsertWindow iWindow = new InsertWindow(_model.MappingGroup_Selected, this._model, this);
            if (iWindow.isReady)
                iWindow.ShowDialog();
        }


        private void MoveRow_Click(System.Object sender, RoutedEventArgs e)
        {
            // Sanity checks
            if (_model.AimsMappedConcepts_Selected == null && _model.AimsUnmappedConcepts_Selected == null)
            {
                MessageBox.Show("Please select a row to move.", "No Row Selected", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            if (Tab_Mapped.IsSelected)
            {
                if (MappedGrid.SelectedItems.Count > 1)
                {
                    MessageBox.Show("You may only move one row at a time.", "Too many rows selected", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
            }
            else
            {
                if (UnmappedGrid.SelectedItems.Count > 1)
                {
                    MessageBox.Show("You may only move one row at a time.", "Too many rows selected", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
            }

            
            try
            {
                if (sender == Choice_Intraop)
                    _model.MoveRow(GroupType.IntraopNotes, null, -1);
                else if (sender == Choice_Outcomes)
                {
                    // Provide sub-selection if we are dealing with the Outcomes mapping group
                    MovingBox moveTarget = new MovingBox();
                    MoveWindow outcomesSelection = new MoveWindow(moveTarget);
                    outcomesSelection.ShowDialog();

                    // A null sourceTable after the dialog closes means no target was chosen, so
                    // nothing is moved.
                    if(moveTarget.sourceTable != null)
                        _model.MoveRow(GroupType.Outcomes, moveTarget.sourceTable, moveTarget.detailConceptID);
                    else
                        return;
                }
                else if (sender == Choice_Preop)
                    _model.MoveRow(GroupType.Preop, null, -1);
            }
            catch (Exception ex)
            {
                ErrorReportRequest.AlertUser("The requested move could not be completed.", LogEventSeverity.Error, ex, "ConceptMapping");
                return;
            }
        }

        /// <summary>
        /// Catches only SqlException; any other exception from CommitChanges reaches the caller.
        /// </summary>
        private void CommitChanges_Safe()
        {
            try
            {
                _model.CommitChanges();
            }
            catch (SqlException ex)
            {
                ErrorReportRequest.AlertUser("There was an issue committing your mappings to the config database.", LogEventSeverity.Error, ex, "ConceptMapping");
            }
        }


        private void StartExtract(object sender, RoutedEventArgs e)
        {
            string message = "This extract will take several minutes. Proceed?";
            // Give a warning on extracts that are known to be lengthy
            string lengthyExtractMessage = "This extract can take several hours to complete. Proceed?";

            // Config database is the source
            string query = "ExtractConcepts_";
            // The Vendor app setting is parsed as an int and cast to VendorType. Its enum name
            // becomes part of the procedure name: a member named X plus the Sites menu item gives
            // "ExtractConcepts_X_Sites".
            VendorType vendorType = (VendorType)int.Parse(ConfigurationManager.AppSettings["Vendor"]);
            query += vendorType.ToString() + "_";
            string connectString = m_configConnection.BuildConnectionString();

            // Stays null unless a lengthy-extract warning was already shown, so the user sees
            // exactly one confirmation.
            MessageBoxResult? choice = null;

            // Each menu item adds its own suffix. The room types item uses "ProcedureRoomTypes",
            // which differs from the menu item's name.
            if (sender == ExtractMenu_IntraopMedication)
                query += "IntraopMedication";
            else if (sender == ExtractMenu_IntraopNoteDetails)
                query += "IntraopNoteDetails";
            else if (sender == ExtractMenu_IntraopNotes)
                query += "IntraopNotes";
            else if (sender == ExtractMenu_MedicationUnits)
                query += "MedicationUnits";
            else if (sender == ExtractMenu_Outcomes)
            {
                query += "Outcomes";
            }
            else if (sender == ExtractMenu_Physiologic)
            {
                choice = MessageBox.Show(lengthyExtractMessage, "Warning", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                query += "Physiologic";
            }
            else if (sender == ExtractMenu_Preop)
            {
                choice = MessageBox.Show(lengthyExtractMessage, "Warning", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                query += "Preop";
            }
            else if (sender == ExtractMenu_ProcedureNotes)
                query += "ProcedureNotes";
            else if (sender == ExtractMenu_RoomTypes)
                query += "ProcedureRoomTypes";
            else if (sender == ExtractMenu_ProcedureServices)
                query += "ProcedureServices";
            else if (sender == ExtractMenu_Races)
                query += "Races";
            else if (sender == ExtractMenu_Routes)
                query += "Routes";
            else if (sender == ExtractMenu_Sites)
                query += "Sites";
            else if (sender == ExtractMenu_Staff)
                query += "Staff";

            if (choice == null)
                choice = MessageBox.Show(message, "Warning", MessageBoxButton.OKCancel, MessageBoxImage.Question);

            // Extracts start only after an OK. Cancel on either confirmation returns.
            if (choice == null || choice == MessageBoxResult.Cancel)
                return;

            // The progress window provides the completion handler before the procedure starts. It
            // is shown after BeginExec, and the procedure runs on the config connection string.
            ExtractProgressWindow progressWindow = new ExtractProgressWindow();
            CompletionHandler comHandler = progressWindow.GetCompletionHandler();

            BackgroundStoredProcedure extractConcepts = new BackgroundStoredProcedure(connectString, query, comHandler);

            extractConcepts.BeginExec();
            progressWindow.Show();
        }

        //load preferencesWindow
        private void LoadPreferencesWindow(object sender, RoutedEventArgs e)
        {
            // Opened modally with the config connection and the shared model.
            PreferencesWindow preferencesWindow = new PreferencesWindow(m_configConnection, _model);
            preferencesWindow.ShowDialog();
        }

        /// <summary>
        /// Allows user to inspect data in either AIMS, temporary or config DB.
        /// If this is a mapping group that has the ability to inspect, then display a prompt. 
        /// This would be accomplished using the ID column
        /// <para>CALLED BY: Examine->Data click menu option</para>
        /// </summary>
        private void ExamineData_Click(object sender, RoutedEventArgs e)
        {
            string queryStr = null;

            // Only Preop has an inspection procedure; any other group, or no group selected, gets
            // a notice and stops.
            switch (_model.MappingGroup_Selected)
            {
                case GroupType.Preop:
                    queryStr = "GetUnderlyingData_Preop";
                    break;
                default:
                    MessageBox.Show("This mapping group currently not supported");
                    return;
            }

            SimpleInputWindow input = new SimpleInputWindow("Enter AIMS ID");
            input.ShowDialog();

            decimal ID;
            try
            {
                // Any parse failure, including empty or null input from a dismissed dialog, is
                // caught below and reported as invalid input.
                ID = decimal.Parse(input.Input);
            }
            catch(Exception)
            {
                MessageBox.Show("Invalid input");
                return;
            }
            
            try
            {
                // The DataWindow gets the config connection, the procedure name and the parsed ID.
                // A SqlException while opening it is reported rather than thrown.
                DataWindow dw = new DataWindow(m_configConnection, queryStr, ID);
                dw.Show();
            }
            catch (SqlException ex)
            {
                ErrorReportRequest.AlertUser("There was a problem connecting to the database.", LogEventSeverity.Error, ex, "ConceptMapping");
            }
        }

        private void UnmappedGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            if(e.Column.Header.ToString() == "Exclude From Extract?")
            {

            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) IsChecked counts as false.
            bool setTo = (sender as CheckBox).IsChecked.GetValueOrDefault();
            
            // The clicked checkbox's state is copied to every row selected in UnmappedGrid, not
            // just the row it sits in. For example, with three rows selected, ticking one box
            // ticks all three and marks each Modified.
            foreach(var curr in UnmappedGrid.SelectedItems)
            {
                (curr as System.Data.DataRowView).Row["Exclude_From_Extract"] = setTo;
                (curr as System.Data.DataRowView).Row["rowStatus"] = DataRowState.Modified;
            }
        }
    }
}
