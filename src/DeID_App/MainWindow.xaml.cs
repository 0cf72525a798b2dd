/*
 * Drives a WPF window for three jobs: browsing and editing the AIMS and CYVAVIK PHI dictionary
 * tables, running a PHI scrubbing job on a background worker, and testing a sample string.
 * Dictionary searches turn check boxes into a set of numeric concept IDs and an optional LIKE
 * pattern, pass them to GetAimsDictionaryRows or GetCyvavikDictionaryRows, and bind the returned
 * lists to grids. Add and remove buttons write to AIMS_PhiDictionary, each through its own
 * short-lived SqlConnection built from the shared m_connection. Scrubbing starts in
 * StartDeidClick, which validates the case selection and date range, packs them into
 * DeIdProgramInput and hands them to BackgroundWorkerDoWork; the progress and completion handlers
 * then update the controls. Pause is a cancellation with isPaused left set, so the completion
 * handler keeps the controls locked and a later un-pause re-enters StartDeidClick, while
 * inProgress blocks any start until the worker has finished.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using BrideBex;
using BrideBex.ConnectionManagement;

namespace DeID_App
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Runs the scrubbing job off the UI thread. It is the resource instance looked up in the
        /// constructor, and CancelAsync on it serves both pause and stop.
        /// </summary>
        private BackgroundWorker backgroundWorker;
        /// <summary>
        /// Created and started fresh at the beginning of every DoWork run, so after an un-pause the
        /// time-remaining estimate measures only the resumed run. The progress handler reads it.
        /// </summary>
        private Stopwatch timer;

        /// <summary>
        /// 0 for all cases, 1 for waiting cases, 2 for one specific case, matching the three radio
        /// buttons. It is kept across a pause so the resume path in StartDeidClick can read it.
        /// </summary>
        private int caseSelection;
        /// <summary>
        /// True from a pause click until the resume or stop. The completion handler checks it to
        /// decide whether to show a result and reset the controls.
        /// </summary>
        private bool isPaused;
        /// <summary>
        /// Rows last loaded from CYVAVIK_PhiDictionary. Both the CYVAVIK search and the scrubber
        /// start overwrite this list.
        /// </summary>
        private List<DictionaryRow> cyvavikEntries;
        /// <summary>
        /// Backing list of aimsDataGrid. RemoveSelected deletes rows from it directly and then
        /// refreshes the grid instead of querying again.
        /// </summary>
        private List<DictionaryRow> aimsEntries;
        /// <summary>
        /// Backing list of matchDataGrid, rebuilt from scratch on each provider comparison and
        /// edited in place by RemoveProvider.
        /// </summary>
        private List<MatchDictionaryRow> providerMatches;
        /// <summary>
        /// Rows returned by the sample test and bound to testDataGrid.
        /// </summary>
        private List<TestRow> testRows;

        /// <summary>
        /// Set just before RunWorkerAsync and cleared at the end of the completion handler.
        /// StartDeidClick and the un-pause path return early while it is set, which keeps a second
        /// run off the busy worker, since RunWorkerAsync throws when the worker is busy.
        /// </summary>
        private bool inProgress = false;
        /// <summary>
        /// Chooses which grid the remove button acts on: false for aimsDataGrid, true for
        /// matchDataGrid. The AIMS search and compare buttons set it as they swap the two grids'
        /// visibility.
        /// </summary>
        private bool comparingProviders = false;

        /// <summary>
        /// Used only to build a connection string. Every database step in this window opens and
        /// disposes its own SqlConnection from it.
        /// </summary>
        private CyvavikConnection m_connection;

        /// <summary>
        /// Win32 call, used once when the worker finishes. It is given the window handle so the
        /// window flashes to draw attention to the result message.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32")]
        public static extern int FlashWindow(IntPtr hwnd, bool bInvert);

        /// <summary>
        /// Takes the connection settings that every query in the window uses.
        /// </summary>
        public MainWindow(CyvavikConnection connection)
        {
            m_connection = connection;

            InitializeComponent();

            // The worker comes from the window's resources, so its options and event handlers are
            // whatever the resource declaration sets. FindResource throws if the key is missing.
            backgroundWorker = (BackgroundWorker)this.FindResource("backgroundWorker");

            isPaused = false;

            // flags to prevent user interface corruption
            inProgress = false;
            comparingProviders = false;
        }

        #region GUI input events
        /// <summary>
        /// Nothing loads here. Every grid fills only when its button is pressed.
        /// </summary>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Inverts the date picker's enabled state on every call instead of reading the check box.
        /// Picker and box therefore agree only if they start in agreement and the handler fires
        /// once per change; the three handlers below follow the same pattern.
        /// </summary>
        private void FromDateCheck(object sender, RoutedEventArgs e)
        {
            if (fromDate.IsEnabled == true)
                fromDate.IsEnabled = false;
            else
                fromDate.IsEnabled = true;
        }

        private void ToDateCheck(object sender, RoutedEventArgs e)
        {
            if (toDate.IsEnabled == true)
                toDate.IsEnabled = false;
            else
                toDate.IsEnabled = true;
        }

        private void RadioSpecificCheck(object sender, RoutedEventArgs e)
        {
            if (specificCase.IsEnabled == true)
                specificCase.IsEnabled = false;
            else
                specificCase.IsEnabled = true;
        }

        private void CheckBoxCyvavikCheck(object sender, RoutedEventArgs e)
        {
            if (testCyvavikIdTextbox.IsEnabled == true)
                testCyvavikIdTextbox.IsEnabled = false;
            else
                testCyvavikIdTextbox.IsEnabled = true;
        }

        #endregion

        #region Configuration tab
        /// <summary>
        /// Hides the comparison grid and clears comparingProviders, so a later remove acts on
        /// aimsDataGrid rows.
        /// </summary>
        private void AimsSearchClick(object sender, RoutedEventArgs e)
        {
            comparingProviders = false;

            matchDataGrid.Visibility = Visibility.Hidden;
            aimsDataGrid.Visibility = Visibility.Visible;

            List<int> conceptSet = new List<int>();

            int searchType;
            string searchString;

            // With no box ticked the query would have no concept IDs, so the search is refused.
            if (aimsCheckAll.IsChecked == false && aimsCheckCommonWords.IsChecked == false && aimsCheckFirst.IsChecked == false &&
                aimsCheckLast.IsChecked == false && aimsCheckIdentifiers.IsChecked == false && aimsCheckInitials.IsChecked == false &&
                aimsCheckSearch.IsChecked == false)
            {
                System.Windows.MessageBox.Show(this, "Must select at least one search option", "", MessageBoxButton.OK,
                    MessageBoxImage.Exclamation, MessageBoxResult.Cancel);
            }
            else
            {
                // Search alone means searching every AIMS type: 19016 through 19020, the five IDs
                // that the add/remove dropdown maps to its type names.
                if (aimsCheckSearch.IsChecked == true && aimsCheckAll.IsChecked == false && 
                    aimsCheckCommonWords.IsChecked == false && aimsCheckFirst.IsChecked == false && aimsCheckLast.IsChecked == false &&
                    aimsCheckIdentifiers.IsChecked == false && aimsCheckInitials.IsChecked == false)
                {
                    for (int i = 19016; i <= 19020; i++)
                    {
                        conceptSet.Add(i);
                    }
                }

                // Each box adds one type. The IDs match the dropdown labels used in
                // AddDictionaryClick, for example First Names is 19017.
                if(aimsCheckCommonWords.IsChecked == true)
                {
                    conceptSet.Add(19016);
                }

                if (aimsCheckFirst.IsChecked == true)
                {
                    conceptSet.Add(19017);
                }

                if (aimsCheckLast.IsChecked == true)
                {
                    conceptSet.Add(19018);
                }

                if(aimsCheckInitials.IsChecked == true)
                {
                    conceptSet.Add(19019);
                }

                if (aimsCheckIdentifiers.IsChecked == true)
                {
                    conceptSet.Add(19020);
                }

                // All fills in whatever the single boxes did not, checking Contains so no ID
                // appears twice. For example, First plus All gives 19017, 19016, 19018, 19019,
                // 19020.
                if(aimsCheckAll.IsChecked == true)
                {
                    for(int i = 19016; i <= 19020; i++)
                    {
                        if(!conceptSet.Contains(i))
                        {
                            conceptSet.Add(i);
                        }
                    }
                }

                if(aimsCheckSearch.IsChecked == true)
                {
                    // The check is on the raw text, so a box holding only spaces passes.
                    if(aimsSearchStringBox.Text.Equals(""))
                    {
                        System.Windows.MessageBox.Show(this, "Must enter search string", "", MessageBoxButton.OK,
                            MessageBoxImage.Exclamation, MessageBoxResult.Cancel);
                        return;
                    }

                    // searchType 0 makes the row query add a LIKE filter on the word. A value of 1
                    // omits the filter, and searchString is then ignored.
                    searchType = 0;
                    searchString = aimsSearchStringBox.Text;
                    // '*' is the user's wildcard and '%' is SQL LIKE's, so 'Sm*' becomes 'Sm%' and
                    // matches words beginning with Sm. Other LIKE characters such as '_' pass
                    // through unchanged and keep their SQL meaning.
                    searchString = searchString.Replace('*', '%');
                }
                else
                {
                    searchType = 1;
                    searchString = null;
                }

                // The grid is bound to the same list that RemoveSelected edits, so removals can
                // drop rows without reloading.
                aimsEntries = GetAimsDictionaryRows(conceptSet, searchType, searchString);
                aimsDataGrid.ItemsSource = aimsEntries;
            }             
        }


        /// <summary>
        /// Unlike the AIMS search, this leaves comparingProviders and the grid visibility
        /// untouched, because it fills its own grid.
        /// </summary>
        private void CyvavikSearchClick(object sender, RoutedEventArgs e)
        {
            List<int> conceptSet = new List<int>();

            int searchType;
            string searchString;

            if (cyvavikCheckNames.IsChecked == false && cyvavikCheckMedical.IsChecked == false && cyvavikCheckSearch.IsChecked == false)
            {
                System.Windows.MessageBox.Show(this, "Must select at least one search option", "", MessageBoxButton.OK,
                    MessageBoxImage.Exclamation, MessageBoxResult.Cancel);
            }
            else
            {
                // Names only selects 19005 through 19015.
                if(cyvavikCheckNames.IsChecked == true && cyvavikCheckMedical.IsChecked == false)
                { 
                    for(int i = 19005; i <= 19015; ++i)
                    {
                        conceptSet.Add(i);
                    }
                }
                else if (cyvavikCheckNames.IsChecked == false && cyvavikCheckMedical.IsChecked == true)
                {
                    // Medical only selects 19000 through 19004 plus 19016, the ID that the AIMS
                    // dropdown labels as site common words.
                    for (int i = 19000; i <= 19004; ++i)
                    {
                        conceptSet.Add(i);
                    }

                    conceptSet.Add(19016);
                }
                else if (cyvavikCheckNames.IsChecked == true && cyvavikCheckMedical.IsChecked == true)
                {
                    // Both boxes give the contiguous range 19000 through 19015. This covers both
                    // single-box ranges except 19016.
                    for (int i = 19000; i <= 19015; ++i)
                    {
                        conceptSet.Add(i);
                    }
                }
               

                if(cyvavikCheckSearch.IsChecked == true)
                {
                    if (cyvavikSearchStringBox.Text.Equals(""))
                    {
                        System.Windows.MessageBox.Show(this, "Must enter search string", "", MessageBoxButton.OK,
                            MessageBoxImage.Exclamation, MessageBoxResult.Cancel);
                        return;
                    }

                    // Search with neither box ticked would leave the set empty, so it falls back
                    // to the full 19000 to 19015 range. This runs only when none of the branches
                    // above added IDs, so no ID is added twice.
                    if (cyvavikCheckNames.IsChecked == false && cyvavikCheckMedical.IsChecked == false)
                    {
                        for (int i = 19000; i <= 19015; i++)
                        {
                            conceptSet.Add(i);
                        }
                    }

                    searchType = 0;
                    searchString = cyvavikSearchStringBox.Text;
                    searchString = searchString.Replace('*', '%');
                }
                else
                {
                    searchType = 1;
                    searchString = null;
                }

                cyvavikEntries = GetCyvavikDictionaryRows(conceptSet, searchType, searchString);
                cyvavikDataGrid.ItemsSource = cyvavikEntries;

               
            }
        }


        /// <summary>
        /// Validates the dropdown and search text, then checks for an existing (word, type) pair
        /// before inserting. Each pair is therefore added at most once through this button.
        /// </summary>
        private void AddDictionaryClick(object sender, RoutedEventArgs e)
        {
            // selectTypeItem is the dropdown's placeholder entry. While it is selected, no type ID
            // is known.
            if(selectTypeItem.IsSelected)
            {
                System.Windows.MessageBox.Show(this, "Must specify a string type in order to add to dictionary.", "", MessageBoxButton.OK, 
                    MessageBoxImage.Exclamation, MessageBoxResult.Cancel);
            }
            else if(aimsSearchStringBox.Text.Trim().Equals(""))
            {
                System.Windows.MessageBox.Show(this, "Must enter string in search box in order to add to dictionary", "", MessageBoxButton.OK, 
                    MessageBoxImage.Exclamation, MessageBoxResult.Cancel);
            }
            else if(!(aimsSearchStringBox.Text.Trim().Equals(aimsSearchStringBox.Text)))
            {
                // Untrimmed words are refused rather than trimmed, so the stored word is exactly
                // what the user sees in the box.
                System.Windows.MessageBox.Show(this, "Dictionary strings cannot begin or end with whitespace", "", MessageBoxButton.OK,
                    MessageBoxImage.Exclamation, MessageBoxResult.Cancel);
            }
            else
            {
                // executes the sql command to add the word to the aims_phidictionary table
                // assume there will be no null values present as these cannot be entered by the GUI
                using (SqlConnection connection = new SqlConnection(m_connection.BuildConnectionString()))
                {
                    connection.Open();

                    using (SqlCommand command = connection.CreateCommand())
                    {
                        // first determine whether element already exists in the dictionary
                        command.CommandText = "select aims_dictionaryword from AIMS_PhiDictionary where AIMS_DictionaryWord = @string and CYVAVIK_DictionaryType_Concept_ID = @concept_id";
                        command.Parameters.Clear();
                        // The text is bound as a parameter rather than spliced into the SQL. The
                        // same parameter serves the lookup and the insert that reuses this
                        // command.
                        command.Parameters.AddWithValue("string", aimsSearchStringBox.Text);

                        int dictStringType;

                        // all valid conceptID types that could possibly be sent
                        switch (typeSelectionBox.SelectionBoxItem.ToString())
                        {
                            // The type ID is parsed from the dropdown's display text. Renaming any
                            // item label in the markup sends that item to the default branch and
                            // blocks the add.
                            case "Site Common Words [19016]":
                                dictStringType = 19016;
                                break;
                            case "First Names [19017]":
                                dictStringType = 19017;
                                break;
                            case "Last Names [19018]":
                                dictStringType = 19018;
                                break;
                            case "Initials [19019]":
                                dictStringType = 19019;
                                break;
                            case "Identifiers (provider #, user IDs) [19020]":
                                dictStringType = 19020;
                                break;
                            // Reached only when the label matches none of the cases above. The
                            // method returns before any write.
                            default:
                                System.Windows.MessageBox.Show(this, "Program Bug detected. Word not added to dictionary.", "Error",
                                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Cancel);
                                dictStringType = 0;
                                return;
                        }

                        // Added after the switch so the lookup below and the insert both use the
                        // same @string and @concept_id pair.
                        command.Parameters.AddWithValue("concept_id", dictStringType);
                        int rowCount = 0;

                        using (SqlDataReader datareader = command.ExecuteReader())
                        {
                            // Only whether a first row exists matters. The using closes the reader
                            // before the insert runs on the same connection, which would otherwise
                            // still be busy with the open reader.
                            if (datareader.Read())
                                rowCount++;
                        }

                        // found element already in dictionary
                        if (rowCount != 0)
                        {
                            System.Windows.MessageBox.Show(this, "Word already exists in AIMS Dictionary.", "", MessageBoxButton.OK,
                                MessageBoxImage.Information, MessageBoxResult.Cancel);
                        }
                        else
                        {
                            // The insert names no columns, so it relies on AIMS_PhiDictionary's
                            // column order being word, then type ID. It reuses the parameters
                            // already bound for the lookup.
                            command.CommandText = "insert into AIMS_PhiDictionary values (@string, @concept_id)";

                            // returns the number of rows affected by the insert statement
                            // insert statement would only affect one row
                            int count = command.ExecuteNonQuery();

                            // Any count other than one is reported as a server error, and nothing
                            // is retried.
                            if (count == 1)
                                System.Windows.MessageBox.Show(this, "\"" + aimsSearchStringBox.Text + "\" successfully added to AIMS dictionary.", "", MessageBoxButton.OK,
                                    MessageBoxImage.Information, MessageBoxResult.Cancel);
                            else
                                System.Windows.MessageBox.Show(this, "SQL Server Error. Word not added to dictionary.", "Error",
                                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Cancel);
                        }


                    }
                }
            }
        }


        /// <summary>
        /// Chooses between removing the typed word and removing the grid selection. Text plus a
        /// chosen type goes to RemoveNormal; otherwise the grid currently shown, tracked by
        /// comparingProviders, decides.
        /// </summary>
        private void RemoveDictionaryClick(object sender, RoutedEventArgs e)
        {
            if(aimsSearchStringBox.Text != "" && typeSelectionBox.SelectedIndex != 0) // typeSelectionBox.SelectedIndex != 0 will be selectTypeItem is not selected
            {
               RemoveNormal();
            }
            else
            {
                if (!comparingProviders) // comparingProviders == false --> aims dictionaries
                {
                    if (aimsDataGrid.SelectedItems != null)
                        RemoveSelected();
                }
                else
                {
                    if (matchDataGrid.SelectedItems != null)
                        RemoveProvider();
                }
            }
        }

        // remove from dictionary by specifying search box and word type in dropdown
        private void RemoveNormal()
        {
            // Mirrors AddDictionaryClick: the same validation and type mapping, then a delete only
            // if the lookup finds the (word, type) pair.
            if (selectTypeItem.IsSelected)
            {
                System.Windows.MessageBox.Show(this, "Must specify a string type in order to remove from dictionary.", "", MessageBoxButton.OK,
                    MessageBoxImage.Exclamation, MessageBoxResult.Cancel);
            }
            else if (aimsSearchStringBox.Text.Trim().Equals(""))
            {
                System.Windows.MessageBox.Show(this, "Must enter string in search box in order to remove from dictionary", "", MessageBoxButton.OK,
                    MessageBoxImage.Exclamation, MessageBoxResult.Cancel);
            }
            else if (!(aimsSearchStringBox.Text.Trim().Equals(aimsSearchStringBox.Text)))
            {
                System.Windows.MessageBox.Show(this, "Dictionary strings cannot begin or end with whitespace", "", MessageBoxButton.OK,
                    MessageBoxImage.Exclamation, MessageBoxResult.Cancel);
            }
            else
            {
                // executes the sql command to remove the word from the aims_phidictionary table
                // assume there will be no null values present as these cannot be entered by the GUI
                using (SqlConnection connection = new SqlConnection(m_connection.BuildConnectionString()))
                {
                    connection.Open();

                    using (SqlCommand command = connection.CreateCommand())
                    {
                        // first determine whether element already exists in the dictionary
                        command.CommandText = "select aims_dictionaryword from AIMS_PhiDictionary where AIMS_DictionaryWord = @string and CYVAVIK_DictionaryType_Concept_ID = @concept_id";
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("string", aimsSearchStringBox.Text);

                        int dictStringType;

                        // all valid conceptID types that could possibly be sent
                        switch (typeSelectionBox.SelectionBoxItem.ToString())
                        {
                            // Same label-to-ID mapping as AddDictionaryClick. The two switches
                            // must be changed together.
                            case "Site Common Words [19016]":
                                dictStringType = 19016;
                                break;
                            case "First Names [19017]":
                                dictStringType = 19017;
                                break;
                            case "Last Names [19018]":
                                dictStringType = 19018;
                                break;
                            case "Initials [19019]":
                                dictStringType = 19019;
                                break;
                            case "Identifiers (provider #, user IDs) [19020]":
                                dictStringType = 19020;
                                break;
                            default:
                                System.Windows.MessageBox.Show(this, "Program Bug detected. Word not removed from dictionary.", "Error",
                                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Cancel);
                                dictStringType = 0;
                                return;
                        }

                        command.Parameters.AddWithValue("concept_id", dictStringType);
                        int rowCount = 0;

                        using (SqlDataReader datareader = command.ExecuteReader())
                        {
                            if (datareader.Read())
                                rowCount++;
                        }

                        // didn't find element already in dictionary
                        if (rowCount == 0)
                        {
                            System.Windows.MessageBox.Show(this, "Word not found in AIMS Dictionary.", "", MessageBoxButton.OK,
                                MessageBoxImage.Exclamation, MessageBoxResult.Cancel);
                        }
                        else
                        {
                            // The delete reuses the @string and @concept_id bound for the lookup,
                            // so only the exact pair that was found is removed.
                            command.CommandText = "delete from AIMS_PhiDictionary where AIMS_DictionaryWord = @string and CYVAVIK_DictionaryType_Concept_ID = @concept_id";

                            // returns the number of rows affected by the delete statement
                            // delete statement would only affect one row
                            int count = command.ExecuteNonQuery();

                            // A count of one is the expected result of deleting a single found
                            // pair. Anything else is shown as a server error.
                            if (count == 1)
                                System.Windows.MessageBox.Show(this, "\"" + aimsSearchStringBox.Text + "\" successfully removed from AIMS dictionary.", "", MessageBoxButton.OK,
                                    MessageBoxImage.Information, MessageBoxResult.Cancel);
                            else
                                System.Windows.MessageBox.Show(this, "SQL Server Error. Word not removed from dictionary.", "Error",
                                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Cancel);
                        }


                    }
                }
            }
        }


        // selected items in the AimsDataGrid
        private void RemoveSelected()
        {
            // One selected row gets a confirmation naming the word, and several get one with a
            // count. Declining either returns before any connection opens.
            if (aimsDataGrid.SelectedItems.Count == 1)
            {
                MessageBoxResult result = System.Windows.MessageBox.Show("Are you sure you wish to remove \"" + ((DictionaryRow)aimsDataGrid.SelectedItem).DictString + "\" from AIMS dictionary?", "", MessageBoxButton.YesNo, MessageBoxImage.Information);

                if (result != MessageBoxResult.Yes)
                    return;
            }
            else
            {
                MessageBoxResult result = System.Windows.MessageBox.Show("Are you sure you wish to remove these " + aimsDataGrid.SelectedItems.Count.ToString() + " strings from AIMS dictionary?", "", 
                    MessageBoxButton.YesNo, MessageBoxImage.Information);

                if (result != MessageBoxResult.Yes)
                    return;
            }

            using (SqlConnection connection = new SqlConnection(m_connection.BuildConnectionString()))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    // One command is reused for every selected row. Clearing the parameters on
                    // each pass keeps each delete to a single @word and a single @concept.
                    command.CommandText = "delete from aims_phidictionary where aims_dictionaryword = @word and cyvavik_dictionarytype_concept_id = @concept";

                    foreach (DictionaryRow row in aimsDataGrid.SelectedItems)
                    {
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@word", row.DictString);
                        // Each row is deleted by its word and its StringType value, so the same
                        // word stored under another type stays.
                        command.Parameters.AddWithValue("@concept", row.StringType);

                        command.ExecuteNonQuery();

                        // Removing from aimsEntries, the grid's ItemsSource, does not update the
                        // grid by itself, because a List raises no change notifications. The
                        // Refresh after the loop shows the result.
                        aimsEntries.Remove(row);
                    }
                }
            }

            // refresh grid to reflect changes
            aimsDataGrid.Items.Refresh();
        }

        /// <summary>
        /// Deletes each selected word from all three staff types, whichever of them it matched,
        /// then drops the row from the comparison list. Per GetTypeDescription, 19017 is first
        /// names, 19018 last names and 19019 initials.
        /// </summary>
        private void RemoveProvider()
        {
            if (matchDataGrid.SelectedItems.Count == 1)
            {
                MessageBoxResult result = System.Windows.MessageBox.Show("Are you sure you wish to remove \"" + ((MatchDictionaryRow)matchDataGrid.SelectedItem).DictString + "\" from AIMS dictionary?", "", MessageBoxButton.YesNo, MessageBoxImage.Information);

                if (result != MessageBoxResult.Yes)
                    return;
            }
            else
            {
                MessageBoxResult result = System.Windows.MessageBox.Show("Are you sure you wish to remove these " + matchDataGrid.SelectedItems.Count.ToString() + " strings from AIMS dictionary?", "", 
                    MessageBoxButton.YesNo, MessageBoxImage.Information);

                if (result != MessageBoxResult.Yes)
                    return;
            }

            using (SqlConnection connection = new SqlConnection(m_connection.BuildConnectionString()))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    // No type parameter is needed, because the IN list covers every AIMS type that
                    // the comparison query can return.
                    command.CommandText = "delete from aims_phidictionary where aims_dictionaryword = @word and cyvavik_dictionarytype_concept_id in (19017, 19018, 19019)";

                    foreach (MatchDictionaryRow row in matchDataGrid.SelectedItems)
                    {
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@word", row.DictString);

                        command.ExecuteNonQuery();

                        providerMatches.Remove(row);
                    }
                }
            }

            // refresh grid to reflect changes
            matchDataGrid.Items.Refresh();
        }


        /// <summary>
        /// Sets the AIMS boxes to the three staff types so the check boxes reflect what the
        /// comparison covers. CompareProviderSearch itself does not read the boxes.
        /// </summary>
        private void CompareProviderButtonClick(object sender, RoutedEventArgs e)
        {
            comparingProviders = true;

            // clear selections, only comparing providers
            aimsCheckAll.IsChecked = false;
            aimsCheckCommonWords.IsChecked = false;
            aimsCheckFirst.IsChecked = true;
            aimsCheckLast.IsChecked = true;
            aimsCheckInitials.IsChecked = true;
            aimsCheckIdentifiers.IsChecked = false;
            aimsCheckSearch.IsChecked = false;
            aimsSearchStringBox.Clear();

            aimsDataGrid.Visibility = Visibility.Hidden;
            matchDataGrid.Visibility = Visibility.Visible;


            CompareProviderSearch();
        }

        /// <summary>
        /// Finds words present both as AIMS staff names and as CYVAVIK general words. The grid gets
        /// one row per word, listing every type the word appears under on each side.
        /// </summary>
        private void CompareProviderSearch()
        {
            providerMatches = new List<MatchDictionaryRow>();

            DataTable listTable = new DataTable();

            // Build new datacolumn to add to DataTable
            DataColumn stringColumn = new DataColumn("String", Type.GetType("System.String"));
            DataColumn aimsColumn = new DataColumn("AIMS String Type", Type.GetType("System.String"));
            DataColumn cyvavikColumn = new DataColumn("CYVAVIK String Type", Type.GetType("System.String"));

            // Add columns to new table
            listTable.Columns.Add(stringColumn);
            listTable.Columns.Add(aimsColumn);
            listTable.Columns.Add(cyvavikColumn);

            // Ready for some fast table inserts
            listTable.BeginLoadData();

            // make database connection and building a datatable
            using (SqlConnection connection = new SqlConnection(m_connection.BuildConnectionString()))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    // The join yields one row per (AIMS type, CYVAVIK type) pair for a word, so a
                    // word in two AIMS types and two CYVAVIK types gives four rows. Ordering by
                    // word first keeps all of a word's rows together, which the grouping loop
                    // below depends on.
                    command.CommandText = "select aims.aims_dictionaryword, aims.cyvavik_dictionarytype_concept_id, cyvavik.cyvavik_dictionarytype_concept_id from aims_phidictionary aims join cyvavik_phidictionary cyvavik on aims.aims_dictionaryword = cyvavik.cyvavik_dictionaryword where aims.cyvavik_dictionarytype_concept_id in (19017, 19018, 19019) and cyvavik.cyvavik_dictionarytype_concept_id in (19000, 19001, 19004) order by aims.aims_dictionaryword asc, aims.cyvavik_dictionarytype_concept_id asc, cyvavik.cyvavik_dictionarytype_concept_id asc";

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string[] rowContent = new string[3];

                            rowContent[0] = reader.GetString(0);
                            // The type IDs come back as decimals and are stored as their string
                            // form, which GetTypeDescription then matches against fixed strings.
                            rowContent[1] = reader.GetDecimal(1).ToString();
                            rowContent[2] = reader.GetDecimal(2).ToString();

                            listTable.LoadDataRow(rowContent, true);
                        }
                    }
                }
            }

            listTable.EndLoadData();

            // build entries to go in GUI table.
            for (int i = 0; i < listTable.Rows.Count; ++i)
            {
                // Each pass starts at the first row of a word and consumes the following rows that
                // share it. Example: rows (w,19018,19000) and (w,19018,19004) give the AIMS column
                // 'Staff Last Names' and the CYVAVIK column 'Common Words, UMLS/SNOMED'.
                string dictString = (string)listTable.Rows[i]["String"];

                string aimsTypes = GetTypeDescription((string)listTable.Rows[i]["AIMS String Type"]);
                string cyvavikTypes = GetTypeDescription((string)listTable.Rows[i]["CYVAVIK String Type"]);

                List<string> aimsTypeList = new List<string>();
                List<string> cyvavikTypeList = new List<string>();

                aimsTypeList.Add((string)listTable.Rows[i]["AIMS String Type"]);
                cyvavikTypeList.Add((string)listTable.Rows[i]["CYVAVIK String Type"]);

                int searchAheadCount = i + 1;

                // Comparison is exact C# string equality, so rows merge only when their words
                // match character for character.
                while (searchAheadCount < listTable.Rows.Count && (string)listTable.Rows[searchAheadCount]["String"] == dictString)
                {
                    // The type lists skip repeats, so a type that occurs in several joined rows is
                    // shown once.
                    if (!aimsTypeList.Contains((string)listTable.Rows[searchAheadCount]["AIMS String Type"]))
                    {
                        aimsTypes = aimsTypes + ", " + GetTypeDescription((string)listTable.Rows[searchAheadCount]["AIMS String Type"]);
                        aimsTypeList.Add((string)listTable.Rows[searchAheadCount]["AIMS String Type"]);
                    }

                    if (!cyvavikTypeList.Contains((string)listTable.Rows[searchAheadCount]["CYVAVIK String Type"]))
                    {
                        cyvavikTypes = cyvavikTypes + ", " + GetTypeDescription((string)listTable.Rows[searchAheadCount]["CYVAVIK String Type"]);
                        cyvavikTypeList.Add((string)listTable.Rows[searchAheadCount]["CYVAVIK String Type"]);
                    }

                    ++searchAheadCount;
                }

                // Moves i to the last row consumed. The loop's ++i then lands on the next word's
                // first row.
                i = searchAheadCount - 1;

                MatchDictionaryRow row = new MatchDictionaryRow(dictString, aimsTypes, cyvavikTypes);

                providerMatches.Add(row);
            }

            matchDataGrid.ItemsSource = providerMatches;
        }
        #endregion


        #region PHI Scrubber tab
        //This method is ran when the PHI Scrubber Processing starts button is hit.
        private void StartDeidClick(object sender, RoutedEventArgs e)
        {
            // Returns while a run is in progress, so a second RunWorkerAsync cannot reach the busy
            // worker.
            if (inProgress)
                return;

            // Aborts before anything else unless CYVAVIK has at least one dictionary row for
            // concept 19002. The rows loaded here also replace cyvavikEntries.
            List<int> conceptSet = new List<int>();
            conceptSet.Add(19002);
            cyvavikEntries = GetCyvavikDictionaryRows(conceptSet, 1, null);

            if (cyvavikEntries.Count == 0)
            {
                System.Windows.MessageBox.Show("The CYVAVIK database does not contain any entries in the common dictionary. Please contact CYVAVIK for assistance.", "Dictionary Empty", MessageBoxButton.OK, MessageBoxImage.Error);
                return;        
            } 

            // A null date means no bound. caseDate is filled only on a fresh specific-case start.
            DateTime? fromDateTime = null;
            DateTime? toDateTime = null;
            string cyvavikID = "";
            DateTime? caseDate = null;

            DeIdProgramInput input;

            // check the repeated parameters from being added for each time the process is paused
            if (!isPaused)
            {
                // perform testing on the GUI to prevent some basic sql command errors
                if (radioAll.IsChecked != true && radioWaiting.IsChecked != true && radioSpecific.IsChecked != true)
                {
                    System.Windows.MessageBox.Show(this, "Must select which set of cases to PHI scrub.", "", MessageBoxButton.OK,
                        MessageBoxImage.Exclamation, MessageBoxResult.Cancel);
                    return;
                }

                // Maps the radio buttons to caseSelection 0 (all), 1 (waiting) or 2 (specific).
                if (radioAll.IsChecked == true)
                {
                    caseSelection = 0;
                }
                else if (radioWaiting.IsChecked == true)
                {
                    caseSelection = 1;
                }
                else   //radioSpecific == true
                {
                    caseSelection = 2;
                    // The ID text is kept as given. It is checked only by looking it up, not by
                    // its format.
                    cyvavikID = specificCase.Text;

                    // test that cyvavik case id is valid
                    using (SqlConnection connection = new SqlConnection(m_connection.BuildConnectionString()))
                    {
                        connection.Open();

                        try
                        {
                            using (SqlCommand command = connection.CreateCommand())
                            {
                                // Besides proving that the case exists, the query fetches its
                                // scheduled date for the date-range check below.
                                command.CommandText = "select cyvavik_case_id, aims_scheduled_dt from aims_intraopcaseinfo where cyvavik_case_id = @case_id";
                                command.Parameters.Clear();
                                command.Parameters.AddWithValue("case_id", cyvavikID);
                                int rowCount = 0;

                                using (SqlDataReader datareader = command.ExecuteReader())
                                {
                                    if (datareader.Read())
                                    {
                                        caseDate = datareader.GetDateTime(1);
                                        rowCount++;
                                    }
                                }

                                if (rowCount == 0)
                                {
                                    System.Windows.MessageBox.Show(this, "Specified CYVAVIK Case ID is not valid.", "", MessageBoxButton.OK,
                                        MessageBoxImage.Exclamation, MessageBoxResult.Cancel);
                                    return;
                                }
                            }
                        }

                        catch (SqlException ex)
                        {
                            // A database failure during the lookup cancels the start. No controls
                            // have changed at this point.
                            ErrorReportRequest.AlertUser("Database error. PHI Scrubber process cannot be executed.", LogEventSeverity.Warning, ex, "PhiScrubbing");
                            return;
                        }
                    }
                }
            }
            else
            {
                // Resuming skips validation and reuses the saved selection, except that an
                // all-cases run resumes as a waiting-cases run (1). A specific-case run re-reads
                // the ID from the text box, and caseDate stays null, so the range checks below do
                // not re-test the case.
                if (caseSelection != 2)
                    caseSelection = 1;
                else
                    cyvavikID = specificCase.Text;

                isPaused = false;
            }

            try
            {
                // A date counts only if its box is ticked and a date is picked.
                if (fromDateBox.IsChecked == true && fromDate.SelectedDate != null)
                {
                    fromDateTime = fromDate.SelectedDate;

                    // For a specific case, a scheduled date on or before the from date is refused
                    // before the worker starts.
                    if (caseDate != null && caseDate <= fromDateTime)
                    {
                        System.Windows.MessageBox.Show(this, "Specified CYVAVIK Case ID does not fall within selected date range." +
                            "\nTo PHI scrub case, change/remove date range and try again.", "", MessageBoxButton.OK,
                        MessageBoxImage.Exclamation, MessageBoxResult.Cancel);
                        return;
                    }
                }

                if (toDateBox.IsChecked == true && toDate.SelectedDate != null)
                {
                    toDateTime = toDate.SelectedDate;
                    // Moves the bound to midnight after the chosen day so the whole chosen day is
                    // included. Picking day D sets the bound to D+1 at 00:00, so a case at D 23:00
                    // is inside and one at D+1 00:00 is not.
                    toDateTime = toDateTime.Value.AddDays(1);

                    if (caseDate != null && caseDate >= toDateTime)
                    {
                        System.Windows.MessageBox.Show(this, "Specified CYVAVIK Case ID does not fall within selected date range." +
                        "\nTo PHI scrub case, change/remove date range and try again.", "", MessageBoxButton.OK,
                        MessageBoxImage.Exclamation, MessageBoxResult.Cancel);
                        return;
                    }
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                // AddDays throws ArgumentOutOfRangeException when the result would pass
                // DateTime.MaxValue, which happens when the last possible day is picked.
                System.Windows.MessageBox.Show(this, "Specified date(s) are not valid.", "", MessageBoxButton.OK,
                    MessageBoxImage.Exclamation, MessageBoxResult.Cancel);
               return;
            }

            // The dates, selection and ID travel to the worker in this object, which
            // BackgroundWorkerDoWork reads back from e.Argument.
            input = new DeIdProgramInput(fromDateTime, toDateTime, caseSelection, cyvavikID);

            //start the PHI process with new input variable entries
            try
            {
                //Kick the background worker into action with the values from the gui.
                inProgress = true;
                // inProgress is raised before the call, so the flag is already set whenever the
                // completion handler, which clears it, runs.
                backgroundWorker.RunWorkerAsync(input);
            }
            catch (Exception ex)
            {
                ErrorReportRequest.AlertUser("PHI Scrubbing Process Failed",LogEventSeverity.Error, ex, "PhiScrubbing");
                return;
            }

            //Disable all the controls while we are scrubbing. Enable the Pause/Stop buttons.
            startButton.IsEnabled = false;
            pauseButton.IsEnabled = true;
            stopButton.IsEnabled = true;
            radioAll.IsEnabled = false;
            radioWaiting.IsEnabled = false;
            radioSpecific.IsEnabled = false;
            specificCase.IsEnabled = false;
            fromDateBox.IsEnabled = false;
            toDateBox.IsEnabled = false;
            fromDate.IsEnabled = false;
            toDate.IsEnabled = false;

            // Reset our progress and timer display
            progressBar.Value = 0;
            // The time text keeps this value until the first report whose count is a multiple of
            // 20.
            timeRemainingText.Text = "calculating...";
        }

        //this method is ran when the pause button is hit.
        private void PauseDeidClick(object sender, RoutedEventArgs e)
        {
            // Pausing is a cancellation with isPaused set. The worker stops, and the completion
            // handler sees isPaused and leaves the controls locked.
            if (!isPaused)
            {
                //Prepare program to pause
                pauseButton.Content = "Un-Pause PHI Scrubber Process";
                isPaused = true;
                backgroundWorker.CancelAsync();
            }
            else
            {
                // A resume click that comes before the cancelled worker has finished is ignored.
                // The button keeps its un-pause label so it can be clicked again.
                if (inProgress)
                    return;

                //un-pause the program
                pauseButton.Content = "Pause PHI Scrubber Process";
                // Resuming re-enters StartDeidClick, which sees isPaused and takes its resume
                // path.
                StartDeidClick(sender, e);
            }
        }


        //this method is ran when the stop button is hit.
        private void StopDeidClick(object sender, RoutedEventArgs e)
        {
            // While running, stop only requests cancellation; the completion handler then shows
            // the message and resets the controls. While paused, cancellation was already
            // requested, so this branch resets the controls and isPaused itself.
            if (!isPaused)
            {
                // asynchronously cancels the background scrubbing process
                backgroundWorker.CancelAsync();
            }
            else
            {
                //user cancelled program
                System.Windows.MessageBox.Show(this, "PHI Scrubber Process Cancelled. Updates already made to the database will persist.", "", MessageBoxButton.OK,
                    MessageBoxImage.Error, MessageBoxResult.Cancel);

                //Reset our buttons
                startButton.IsEnabled = true;
                pauseButton.IsEnabled = false;
                pauseButton.Content = "Pause PHI Scrubber Process";
                stopButton.IsEnabled = false;
                radioAll.IsEnabled = true;
                radioWaiting.IsEnabled = true;
                radioSpecific.IsEnabled = true;
                specificCase.IsEnabled = true;
                fromDateBox.IsEnabled = true;
                toDateBox.IsEnabled = true;
                fromDate.IsEnabled = true;
                toDate.IsEnabled = true;

                // Resets the progress texts to the same initial strings the completion handler
                // uses.
                progressBar.Value = 0;
                progressText.Text = "0%   (0";
                caseCountText.Text = " of 0 cases completed)";
                timeRemainingText.Text = "process not started";

                isPaused = false;
            }
        }
        #endregion

        #region Sample Testing
        /// <summary>
        /// Shows a wait cursor during the sample test. Every exit path sets OverrideCursor back to
        /// null.
        /// </summary>
        private void TestClick(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            TestProgram tp = new TestProgram();

            string resultString = "";

            if (testStringBox.Text.Equals(""))
            {
                System.Windows.MessageBox.Show(this, "Must enter test string", "", MessageBoxButton.OK,
                    MessageBoxImage.Exclamation, MessageBoxResult.Cancel);
                Mouse.OverrideCursor = null;
            }
            else
            {
                if (checkBoxCyvavik.IsChecked == true)
                {
                    // With the box ticked, the case ID must exist in aims_intraopcaseinfo before
                    // the test runs. The same ID text is then passed on to the test.
                    string caseId = testCyvavikIdTextbox.Text;

                    // testing to ensure valid cyvavik case id
                    using (SqlConnection connection = new SqlConnection(m_connection.BuildConnectionString()))
                    {
                        connection.Open();

                        try
                        {
                            using (SqlCommand command = connection.CreateCommand())
                            {
                                command.CommandText = "select cyvavik_case_id from aims_intraopcaseinfo where cyvavik_case_id = @case_id";
                                command.Parameters.Clear();
                                command.Parameters.AddWithValue("case_id", caseId);
                                int rowCount = 0;

                                using (SqlDataReader datareader = command.ExecuteReader())
                                {
                                    if (datareader.Read())
                                    {
                                        rowCount++;
                                    }
                                }

                                if (rowCount == 0)
                                {
                                    System.Windows.MessageBox.Show(this, "Specified CYVAVIK Case ID is not valid.", "", MessageBoxButton.OK,
                                        MessageBoxImage.Exclamation, MessageBoxResult.Cancel);
                                    Mouse.OverrideCursor = null;
                                    return;
                                }
                            }
                        }

                        catch (SqlException ex)
                        {
                            ErrorReportRequest.AlertUser("Database error. Sample Testing process could not be completed.", LogEventSeverity.Error, ex, "PhiScrubbing");
                            return;
                        }
                        finally
                        {
                            Mouse.OverrideCursor = null;
                        }
                    }


                    // TestMainProgram returns the rows for the grid and fills resultString through
                    // the ref parameter.
                    testRows = tp.TestMainProgram(m_connection, testStringBox.Text, testCyvavikIdTextbox.Text, ref resultString);
                }
                else
                {
                    // Without a case ID, an empty string is passed in its place.
                    testRows = tp.TestMainProgram(m_connection, testStringBox.Text, "", ref resultString);
                }

                testDataGrid.ItemsSource = testRows;
                resultingStringBox.Text = resultString;

                Mouse.OverrideCursor = null;
            }
        }
        #endregion



        //just calls PROGRAM.cs to run the ExecuteDeId method
        private void BackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread and gets its settings only from the input object built in
            // StartDeidClick. The worker and the event args are passed on to ExecuteDeID.
            DeIdProgramInput input = (DeIdProgramInput)e.Argument;

            Program program = new Program();

            // A new stopwatch for each run. The progress handler reads it on the UI thread.
            timer = new Stopwatch();
            timer.Start();
            program.ExecuteDeID(m_connection, input.DateFrom, input.DateTo, input.CaseSelection, input.CyvavikCaseID, backgroundWorker, e);

            // Marks the run cancelled when a pause or stop was requested. The completion handler
            // reads this as e.Cancelled.
            if (backgroundWorker.CancellationPending)
                e.Cancel = true;
        }

        //Update our GUI whenever the backgroundWorker runs "ReportProgress"
        private void BackgroundWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            //Update progress and case counts.
            progressText.Text = e.ProgressPercentage.ToString() + "%   (" + Program.casesCompleted.ToString();
            // Program.casesCompleted and Program.caseCount are static members, read here on every
            // report.
            caseCountText.Text = " of " + Program.caseCount.ToString() + " cases completed)";

            // UserState carries (completed count, total count) as a KeyValuePair. Both the
            // every-20 test and the time estimate use it.
            int count = ((KeyValuePair<int, int>)e.UserState).Key;
            int totalCount = ((KeyValuePair<int, int>)e.UserState).Value;

            //Only update the timer and progressBar every 20 cases.
            if ((count % 20) != 0)
                return;

            //Update our progressBar
            progressBar.Value = e.ProgressPercentage;

            //Update our time remaining
            long elapsedMilliseconds = timer.ElapsedMilliseconds;
            long remainingMilliseconds = 0;

            // When no cases remain, the estimate stays at 0.
            if ((totalCount - count) > 0)
            {
                // Average time per case so far, multiplied by the cases left, in integer
                // milliseconds. Example: 60,000 ms after 20 of 100 cases gives 60000/20 = 3000 ms
                // per case, and 3000 times 80 = 240,000 ms, which is shown as 4 minutes.
                remainingMilliseconds = (elapsedMilliseconds / (count)) * (totalCount - count);
            }

            TimeSpan remainingTime = TimeSpan.FromMilliseconds(remainingMilliseconds);

            // Only the Hours and Minutes parts are shown and seconds are dropped, so any time
            // under a minute reads '0 minutes'.
            if (remainingTime.Hours > 0)
                timeRemainingText.Text = remainingTime.Hours.ToString() + " hours and " + remainingTime.Minutes.ToString() + " minutes";
            else
                timeRemainingText.Text = remainingTime.Minutes.ToString() + " minutes";
        }

        //Do any cleanup after the background worker is done scrubbing.
        private void BackgroundWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after DoWork ends, whether the run finished, was cancelled for
            // a pause or stop, or threw.
            System.Windows.Interop.WindowInteropHelper wih = new System.Windows.Interop.WindowInteropHelper(this);
            // Flashes the window so a user who has switched away notices that the run ended.
            FlashWindow(wih.Handle, true);

            if (isPaused == false)
            {
                // Order matters here. Cancellation is tested first, then an exception, and only
                // then e.Result, which the remaining branches read as the number of cases that
                // could not be scrubbed.
                if (e.Cancelled == true)
                {
                    System.Windows.MessageBox.Show(this, "PHI Scrubber Process Cancelled. Updates already made to the database will persist.", "", MessageBoxButton.OK,
                        MessageBoxImage.Error, MessageBoxResult.Cancel);
                }
                else if (e.Error != null)
                {
                    // An exception thrown inside DoWork arrives as e.Error. Its message and stack
                    // trace are shown as they are.
                    System.Windows.MessageBox.Show(e.Error.Message + "\n\n" + e.Error.StackTrace, "An Error Occurred");
                }
                else if ((int)e.Result > 0)
                {
                    // Example: a result of 1 gives 'unable to scrub 1 case.' and a result of 3
                    // gives 'unable to scrub 3 cases.'
                    string result = "PHI scrubber was unable to scrub " + e.Result?.ToString() + " case";
                    if ((int)e.Result > 1)
                    {
                        result += "s";
                    }
                    result += ". Please check the PHI scrubber log file.";
                    System.Windows.MessageBox.Show(result, "An Error Occurred");
                }
                else
                {
                    System.Windows.MessageBox.Show(this, "PHI Scrubber Process Successful.", "", MessageBoxButton.OK,
                        MessageBoxImage.None, MessageBoxResult.Cancel);
                }

                // Re-enables the inputs that StartDeidClick disabled and puts the pause button
                // back in its initial state.
                startButton.IsEnabled = true;
                pauseButton.IsEnabled = false;
                pauseButton.Content = "Pause PHI Scrubber Process";
                stopButton.IsEnabled = false;
                radioAll.IsEnabled = true;
                radioWaiting.IsEnabled = true;
                radioSpecific.IsEnabled = true;
                specificCase.IsEnabled = true;
                fromDateBox.IsEnabled = true;
                toDateBox.IsEnabled = true;
                fromDate.IsEnabled = true;
                toDate.IsEnabled = true;

                progressBar.Value = 0;
                progressText.Text = "0%   (0";
                caseCountText.Text = " of 0 cases completed)";
                timeRemainingText.Text = "process not started";
            }
            else
            {
                // In this paused branch the isPaused test is always false, so the message shows
                // only when the run ended without being marked cancelled.
                if (isPaused == false || e.Cancelled == false)
                {
                    System.Windows.MessageBox.Show(this, "Error: Bug in program.", "", MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            }

            // Cleared on every path, including a pause, so that the un-pause click can start the
            // worker again.
            inProgress = false;
        }

        //------------------------------------------------------------------------------------------------
        //------------------------------private class member functions-------------------------------------
        //------------------------------------------------------------------------------------------------

        private List<DictionaryRow> GetCyvavikDictionaryRows(List<int> conceptSet, int searchType, string searchString)
        {
            // Builds an IN list from the concept IDs; for example {19017, 19018} becomes
            // '(19017,19018)'. Removing the last character drops the trailing comma, and every
            // caller in this window passes at least one ID.
            List<DictionaryRow> dictRows = new List<DictionaryRow>();
            using (SqlConnection connection = new SqlConnection(m_connection.BuildConnectionString()))
            {
                connection.Open();
                string conceptSetString = "(";

                foreach (int concept in conceptSet)
                {
                    conceptSetString = conceptSetString + concept.ToString() + ",";
                }
                conceptSetString = conceptSetString.Remove(conceptSetString.Length - 1);
                conceptSetString += ")";

                using (SqlCommand command = connection.CreateCommand())
                {
                    if(searchType == 0)
                    {
                        // Words are trimmed in SQL and sorted by trimmed word, then type ID, and
                        // the join to CYVAVIK_Concepts supplies the description column c. Only the
                        // integer IDs are spliced into the text; the user's pattern is bound as
                        // @search_String.
                        command.CommandText = "select ltrim(rtrim(dict.CYVAVIK_DictionaryWord)) a, dict.CYVAVIK_DictionaryType_Concept_ID b, conc.concept_desc c " +
                            "from CYVAVIK_PhiDictionary dict join CYVAVIK_Concepts conc " +
                            "on dict.CYVAVIK_DictionaryType_Concept_ID=conc.CYVAVIK_Concept_ID where dict.CYVAVIK_DictionaryType_Concept_ID in " + conceptSetString + 
                            " and dict.CYVAVIK_DictionaryWord like @search_String order by a asc, b asc";
                    }
                    else
                    {
                        command.CommandText = "select ltrim(rtrim(dict.CYVAVIK_DictionaryWord)) a, dict.CYVAVIK_DictionaryType_Concept_ID b, conc.concept_desc c " +
                            "from CYVAVIK_PhiDictionary dict join CYVAVIK_Concepts conc " +
                            "on dict.CYVAVIK_DictionaryType_Concept_ID=conc.CYVAVIK_Concept_ID where dict.CYVAVIK_DictionaryType_Concept_ID in " + conceptSetString + " order by a asc, b asc";
                    }


                    command.CommandType = CommandType.Text;

                    if (searchType == 0)
                        command.Parameters.AddWithValue("search_String", searchString);

                    using (SqlDataReader datareader = command.ExecuteReader())
                    {
                        while (datareader.Read())
                        {
                            // Column b is read with GetDecimal, so the type ID column must be a
                            // SQL decimal type. GetString on the word and description requires
                            // both to be non-null in every row.
                            DictionaryRow individualRow = new DictionaryRow(datareader.GetString(0), datareader.GetDecimal(1), datareader.GetString(2));
                            dictRows.Add(individualRow);
                        }
                    }

                    // Returning inside both using blocks still disposes the command and closes the
                    // connection.
                    return dictRows;
                }
            }
        }

        /// <summary>
        /// Same steps as GetCyvavikDictionaryRows, but against AIMS_PhiDictionary. The two methods
        /// must be kept in step.
        /// </summary>
        private List<DictionaryRow> GetAimsDictionaryRows(List<int> conceptSet, int searchType, string searchString)
        {
            List<DictionaryRow> dictRows = new List<DictionaryRow>();
            using (SqlConnection connection = new SqlConnection(m_connection.BuildConnectionString()))
            {
                connection.Open();
                string conceptSetString = "(";

                foreach (int concept in conceptSet)
                {
                    conceptSetString = conceptSetString + concept.ToString() + ",";
                }
                conceptSetString = conceptSetString.Remove(conceptSetString.Length - 1);
                conceptSetString += ")";

                using (SqlCommand command = connection.CreateCommand())
                {
                    if (searchType == 0)
                    {
                        command.CommandText = "select ltrim(rtrim(dict.AIMS_DictionaryWord)) a, dict.CYVAVIK_DictionaryType_Concept_ID b, conc.concept_desc c " +
                            "from AIMS_PhiDictionary dict join CYVAVIK_Concepts conc " +
                            "on dict.CYVAVIK_DictionaryType_Concept_ID=conc.CYVAVIK_Concept_ID where dict.CYVAVIK_DictionaryType_Concept_ID in " + conceptSetString +
                            " and dict.AIMS_DictionaryWord like @search_String order by a asc, b asc";
                    }
                    else
                    {
                        command.CommandText = "select ltrim(rtrim(dict.AIMS_DictionaryWord)) a, dict.CYVAVIK_DictionaryType_Concept_ID b, conc.concept_desc c " +
                            "from AIMS_PhiDictionary dict join CYVAVIK_Concepts conc " +
                            "on dict.CYVAVIK_DictionaryType_Concept_ID=conc.CYVAVIK_Concept_ID where dict.CYVAVIK_DictionaryType_Concept_ID in " + conceptSetString + " order by a asc, b asc";
                    }


                    command.CommandType = CommandType.Text;

                    if (searchType == 0)
                        command.Parameters.AddWithValue("search_String", searchString);

                    using (SqlDataReader datareader = command.ExecuteReader())
                    {
                        while (datareader.Read())
                        {
                            // These rows feed aimsDataGrid, whose removals send DictString and
                            // StringType straight back as delete parameters.
                            DictionaryRow individualRow = new DictionaryRow(datareader.GetString(0), datareader.GetDecimal(1), datareader.GetString(2));
                            dictRows.Add(individualRow);
                        }
                    }

                    return dictRows;
                }
            }
        }

        /// <summary>
        /// Maps only the six IDs that the comparison query can return: three AIMS staff types and
        /// three CYVAVIK types, matched as exact strings.
        /// </summary>
        private string GetTypeDescription(string typeID)
        {
            if (typeID == "19017")
                return "Staff First Names";

            if (typeID == "19018")
                return "Staff Last Names";

            if (typeID == "19019")
                return "Staff Initials";

            if (typeID == "19000")
                return "Common Words";

            if (typeID == "19001")
                return "Commonest Words";

            if (typeID == "19004")
                return "UMLS/SNOMED";

            // Any other ID throws here, and nothing in CompareProviderSearch or the compare click
            // handler catches it.
            throw new Exception();
        }
    }
}
