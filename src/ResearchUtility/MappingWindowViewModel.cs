/*
 * Holds the state behind the mapping screen: raw source values, the categories they can be mapped
 * to, a filtered display list and word statistics for that list. Filtering runs when
 * HideMappedValues changes, after each mapping, and 250 ms after the last change to SearchString;
 * each run rebuilds DisplayedResearchValues and then WordStats from it. MapSourceRowsToTarget
 * assigns the selected category, moves the selection to the next unmapped value and updates
 * Remaining and PercentMapped. SaveToDatabase writes changed values back with one UPDATE per value
 * on a BackgroundWorker, and the two emergency methods dump mapped values to a new table or a
 * local text file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BrideBex.Helpers;
using System.Timers;
using BrideBex.ConnectionManagement;
using System.Data.SqlClient;
using System.Data;

namespace ResearchUtility
{
    public class MappingWindow_ViewModel : ViewModel {
        private List<ResearchValue> m_researchValues;
        private List<MappingCategory> m_targetValues;
        private MappingCategory m_selectedTargetValue;
        private ResearchValue m_selectedResearchValue;
        private string m_searchString;
        private bool m_hideMappedValues;
        /// <summary>
        /// Number of distinct values still unmapped, while the two fields below count underlying
        /// rows weighted by each value's Count.
        /// </summary>
        private int m_remaining;
        private int m_totalOriginalRows;
        private int m_mappedOriginalRows;
        private ColumnCleaningTableInfo m_tableInfo;
        /// <summary>
        /// Debounce timer for SearchString, created in the constructor and stopped and restarted on
        /// each change.
        /// </summary>
        private System.Timers.Timer m_timer;
        private List<ResearchValue> m_DisplayedResearchValues;
        private List<WordStatistic> m_wordStats;
        /// <summary>
        /// Set by MapSourceRowsToTarget and cleared only when worker_DoWork finishes every UPDATE.
        /// </summary>
        private bool m_unsavedChangesPresent;
        private bool m_displayStateWarning;
        private CyvavikConnection m_researchConnection;

        public List<ResearchValue> ResearchValues{
            get{
                return m_researchValues;
            }
        }

        public List<MappingCategory> TargetValues{
            get{
                return m_targetValues;
            }
        }

        public MappingCategory SelectedTargetValue{
            get{
                return m_selectedTargetValue;
            }
            set{
                m_selectedTargetValue = value;
                RaisePropertyChanged("SelectedTargetValue");
            }
        }

        public ResearchValue SelectedResearchValue{
            get{
                return m_selectedResearchValue;
            }
            set{
                m_selectedResearchValue = value;
                RaisePropertyChanged("SelectedResearchValue");
            }
        }

        public String SearchString{
            get{
                return m_searchString;
            }
            set{
                m_searchString = value;
                RaisePropertyChanged("SearchString");
                // Restarting pushes filtering back 250 ms with each change, so quick successive
                // edits trigger a single refilter.
                m_timer.Stop();
                m_timer.Start();
            }
        }

        public Boolean HideMappedValues{
            get{
                return m_hideMappedValues;
            }
            set{
                m_hideMappedValues = value;
                RaisePropertyChanged("HideMappedValues");
                // Refilters immediately, unlike SearchString, which waits for the timer.
                UpdateDisplayList();
            }
        }

        public int Remaining
        {
            get
            {
                return m_remaining;
            }
            set
            {
                m_remaining = value;
                RaisePropertyChanged("Remaining");
            }
        }

        public double PercentMapped{
            get{
                // Row-weighted: with values of Count 3 (mapped) and 1 (unmapped) this gives 3 / 4
                // * 100 = 75.0, rounded to three decimals.
                return Math.Round((double)m_mappedOriginalRows / (double)m_totalOriginalRows * 100.0, 3);
            }
        }

        public String DataSourceName {
            get {
                return m_tableInfo.SourceColumn.Replace("_", " ");
            }
        }

        public String TargetName {
            get {
                // Underscores become spaces and '->' gets spaces around it, e.g. 'a_b->c' shows as
                // 'a b -> c'.
                return m_tableInfo.TargetColumn.Column.Replace("_", " ").Replace("->", " -> ");
            }
        }

        public List<ResearchValue> DisplayedResearchValues{
            get{
                return m_DisplayedResearchValues;
            }
            set{
                m_DisplayedResearchValues = value;
                RaisePropertyChanged("DisplayedResearchValues");
            }
        }

        public List<WordStatistic> WordStats{
            get { return m_wordStats; }
            set {
                m_wordStats = value;
                RaisePropertyChanged("WordStats"); 
            }
        }

        /// <summary>
        /// Plain property with no change notification; the window reads it when closing.
        /// </summary>
        public bool UnsavedChangesPresent{
            get{ return m_unsavedChangesPresent; }
            set { m_unsavedChangesPresent = value; }
        }

        public Boolean DisplayStateWarning {
            get { return m_displayStateWarning; }
            set { m_displayStateWarning = value; }
        }

        public MappingWindow_ViewModel(CyvavikConnection researchConnection, List<ResearchValue> researchValues, List<MappingCategory> targetValues, ColumnCleaningTableInfo tableInfo){
            this.m_researchConnection = researchConnection;
            this.m_hideMappedValues = false;
            this.m_unsavedChangesPresent = false;

            this.m_researchValues = researchValues;
            this.m_targetValues = targetValues;
            this.m_searchString = String.Empty;
            this.m_tableInfo = tableInfo;
            this.m_remaining = 0;
            this.m_totalOriginalRows = 0;
            this.m_mappedOriginalRows = 0;
            this.DisplayStateWarning = false;
            // A single pass sets the counters: every value adds its Count to the total, mapped
            // ones also add it to the mapped count, and each unmapped one adds one to Remaining.
            for (int i = 0; i < this.ResearchValues.Count; i++)
            {
                this.m_totalOriginalRows += ResearchValues[i].Count;
                if (ResearchValues[i].IsMapped)
                    this.m_mappedOriginalRows += ResearchValues[i].Count;
                else
                    this.m_remaining++;

                // Any single inconsistent value is enough to trigger the window's warning.
                if (ResearchValues[i].IsInconsistent)
                    DisplayStateWarning = true;
            }
            // The display starts as the full list itself, since the search is empty and mapped
            // values are shown.
            this.m_DisplayedResearchValues = ResearchValues;
            this.m_wordStats = RecalcWordStats(m_DisplayedResearchValues);

            // 250 ms interval; Elapsed stops the timer, so it fires once per restart.
            this.m_timer = new Timer(250);
            this.m_timer.Elapsed += this.m_timer_Elapsed;
        }

        void m_timer_Elapsed(object sender, ElapsedEventArgs e){
            this.m_timer.Stop();
            UpdateDisplayList();
        }

        public void UpdateDisplayList(){
            DisplayedResearchValues = Filter();
            // Statistics are computed from the new display list, so they describe what the grid
            // shows.
            WordStats = RecalcWordStats(m_DisplayedResearchValues);
        }

        /// <summary>
        /// Counts how many values contain each word and which categories those values are mapped
        /// to. SplitIntoWords removes duplicates, so a word counts at most once per value, and
        /// Count is not used as a weight. total includes every occurrence, even words of two or
        /// fewer characters that are left out of the output. Example: values 'red car' and 'red'
        /// give red 2 and car 1 with total 3, so red shows 66.667%.
        /// </summary>
        private static List<WordStatistic> RecalcWordStats(List<ResearchValue> values){
            Dictionary<string, int> stats = new Dictionary<string, int>();
            Dictionary<string, Dictionary<string, int>> WordMapping = new Dictionary<string, Dictionary<string, int>>();
            int total = 0;

            foreach(ResearchValue value in values){
                List<String> words = SplitIntoWords(value.RawValue);
                foreach (string word in words){
                    if (!stats.ContainsKey(word)){
                        stats.Add(word, 0);
                    }
                    stats[word]++;
                    total++;

                    // Values without a category are grouped under 'Not Mapped' in the breakdown.
                    String mappingBucket = "Not Mapped";
                    if (value.CategoricalValue != null)
                        mappingBucket = value.CategoricalValue.Description;

                    if (!WordMapping.ContainsKey(word))
                        WordMapping.Add(word, new Dictionary<string, int>());
                    if (!WordMapping[word].ContainsKey(mappingBucket))
                        WordMapping[word].Add(mappingBucket, 0);

                    WordMapping[word][mappingBucket] += 1;
                }
            }

            List<WordStatistic> statsList = new List<WordStatistic>(stats.Count);
            foreach (string word in stats.Keys){
                // Words of one or two characters are dropped here but were still counted in total.
                if (word.Length > 2){
                    string words = BuildMappingString(WordMapping[word]);
                    statsList.Add(new WordStatistic(word, stats[word], Math.Round((double)stats[word] / (double)total * 100, 3), words));
                }
            }

            // The order comes from WordStatistic's own comparison.
            statsList.Sort();

            return statsList;
        }

        /// <summary>
        /// Turns a category-to-count table into 'Category (percent%)' entries sorted by category
        /// name and joined with '; '. Example: {High: 3, Not Mapped: 1} gives 'High (75.00%); Not
        /// Mapped (25.00%)'.
        /// </summary>
        private static string BuildMappingString(Dictionary<string, int> input) {
            string retVal = "";
            int total = 0;
            foreach (KeyValuePair<string, int> pair in input) {
                total += pair.Value;
            }
            var items = from pair in input
                        orderby pair.Key
                        select pair;
            foreach (KeyValuePair<string, int> pair in items) {
                if (retVal != "")
                    retVal += "; ";

                double percent = 0;
                // Guards against dividing by zero when all counts are zero.
                if (total > 0)
                    percent = (double)pair.Value * 100 / total;
                retVal += pair.Key + " (" + percent.ToString("0.00") + "%)";
            }

            return retVal;
        }

        /// <summary>
        /// Produces two tokenisations of the lowercased input, runs of letters and runs of
        /// non-whitespace, and merges them. Example: 'Blood-Pressure high' yields blood, pressure,
        /// high and blood-pressure. A null input is treated as the text 'null'.
        /// </summary>
        private static List<String> SplitIntoWords(string input) {
            //Use a hash set to remove duplicates.
            HashSet<string> wordSet = new HashSet<string>();

            input = (input ?? "NULL").ToLower();
            StringBuilder wordBuilder = new StringBuilder();

            //First split on non-letter characters. Ignore the other splitting behaviors.
            for (int i = 0; i < input.Length; i++){
                // Digits and punctuation end a letter run, so 'a1b' gives a and b here.
                if (Char.IsLetter(input[i])){ 
                    wordBuilder.Append(input[i]);
                }else{
                    //Add the current word
                    string newWord = wordBuilder.ToString();
                    if (!String.IsNullOrWhiteSpace(newWord))
                        wordSet.Add(newWord);

                    //Clear the current word
                    wordBuilder.Clear();
                }
            }
            //Add the remaining word
            {
                string newWord = wordBuilder.ToString();
                if (!String.IsNullOrWhiteSpace(newWord))
                    wordSet.Add(newWord);
            }

            //Now split on whitespace characters
            wordBuilder.Clear();
            // This second pass keeps punctuation and digits inside tokens, so 'a1b' also
            // contributes 'a1b'.
            for (int i = 0; i < input.Length; i++){
                if (!Char.IsWhiteSpace(input[i])){
                    wordBuilder.Append(input[i]);
                }else{
                    //Add the current word
                    string newWord = wordBuilder.ToString();
                    if (!String.IsNullOrWhiteSpace(newWord))
                        wordSet.Add(newWord);

                    //Clear the current word
                    wordBuilder.Clear();
                }
            }
            //Add the remaining word
            {
                string newWord = wordBuilder.ToString();
                if (!String.IsNullOrWhiteSpace(newWord))
                    wordSet.Add(newWord);
            }

            return new List<String>(wordSet.ToArray());
        }

        /// <summary>
        /// Returns the values that pass both filters. When HideMappedValues is set, mapped values
        /// are dropped before keywords are checked. Each keyword carries a negation flag: a value
        /// is hidden when its lowercased text lacks a plain keyword or contains a negated one, so
        /// 'cat -dog' keeps 'cat toy' but drops 'cat dog' and 'bird'.
        /// </summary>
        public List<ResearchValue> Filter(){
            List<ResearchValue> list = new List<ResearchValue>();

            var keywords = ParseSearchStringForKeywords(SearchString);

            foreach (var list_item in ResearchValues){
                bool show = true;
                // A null raw value is matched as empty text, so any plain keyword hides it.
                var value = (list_item.RawValue ?? string.Empty).ToLower();

                if (HideMappedValues && list_item.IsMapped)
                    show = false;
                else{
                    foreach (var keyword in keywords){
                        // Contains matching the flag means the value fails: false/false for a
                        // missing plain keyword, true/true for a present negated one.
                        if (value.Contains(keyword.Key) == keyword.Value){
                            show = false;
                            break;
                        }
                    }
                }

                if (show)
                    list.Add(list_item);
            }

            return list;
        }

        /// <summary>
        /// Splits the lowercased search text into (keyword, negated) pairs. Letters and digits
        /// build a keyword and any other character ends it, while double quotes toggle a mode that
        /// keeps every character, spaces included. An unquoted '-' is dropped and marks the keyword
        /// being built as negated. Example: 'cat -"big dog"' gives (cat, false) and (big dog,
        /// true).
        /// </summary>
        private List<KeyValuePair<string, bool>> ParseSearchStringForKeywords(string searchString) {
            var input = searchString.ToLower();
            List<KeyValuePair<string, bool>> retVal = new List<KeyValuePair<string, bool>>();

            bool isNotWordPoint = false;
            bool quoted = false;
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < input.Count(); i++) {
                if (input[i] == '\"') {
                    quoted = !quoted;
                    continue;
                }

                if (input[i] == '-' && !quoted) {
                    isNotWordPoint = true;
                    continue;
                }

                if (Char.IsLetterOrDigit(input[i]) || quoted) {
                    builder.Append(input[i]);
                }else {
                    // A separator with nothing built yet leaves the negation flag set, so '- cat'
                    // still negates cat.
                    if (!String.IsNullOrWhiteSpace(builder.ToString())) {
                        retVal.Add(new KeyValuePair<string, bool>(builder.ToString(), isNotWordPoint));
                        builder.Clear();
                        isNotWordPoint = false;
                    }
                }
            }
            if (!String.IsNullOrWhiteSpace(builder.ToString())) {
                retVal.Add(new KeyValuePair<string, bool>(builder.ToString(), isNotWordPoint));
                builder.Clear();
            }

            return retVal;
        }

        /// <summary>
        /// Assigns SelectedTargetValue to every given value; nothing happens without a selected
        /// target or with a null or empty list.
        /// </summary>
        public void MapSourceRowsToTarget(List<ResearchValue> rows){
            if (SelectedTargetValue == null || rows == null || rows.Count == 0)
                return;

            int totalRows = 0;
            int numRowsMapped = 0;
            // Only values that were unmapped count toward the counters, so remapping a mapped
            // value changes only its category. Example: values with Count 2 (unmapped) and 5
            // (mapped) give numRowsMapped 1 and totalRows 2.
            foreach(ResearchValue value in rows) {
                if (!value.IsMapped) {
                    totalRows += value.Count;
                    numRowsMapped++;
                }
                value.CategoricalValue = SelectedTargetValue;
            }

            //Get out value ready before we change the view, otherwise we could get caught in an infinite loop
            ResearchValue nextValue = GetNextUnmappedValue();

            // Refiltering after the category change lets HideMappedValues drop the newly mapped
            // values from view.
            UpdateDisplayList();
            // Becomes null when no other unmapped value is displayed.
            SelectedResearchValue = nextValue;
            UnsavedChangesPresent = true;
            Remaining -= numRowsMapped;

            m_mappedOriginalRows += totalRows;
            RaisePropertyChanged("PercentMapped");
        }

        /// <summary>
        /// Walks the displayed list in a circle, starting just after the selected value, and
        /// returns the first unmapped one. If the selection is not displayed, the walk starts after
        /// index 0. Example: with four items and the selection at index 2, it checks 3, 0 and 1 and
        /// stops before reaching 2 again. With a single item the loop ends at once, so the result
        /// is null.
        /// </summary>
        private ResearchValue GetNextUnmappedValue(){
            if (DisplayedResearchValues.Count > 0) {
                int idx = 0;
                for (int i = 0; i < DisplayedResearchValues.Count; i++) {
                    if (DisplayedResearchValues[i] == SelectedResearchValue) {
                        idx = i;
                        break;
                    }
                }
                for (int i = idx + 1; (i % DisplayedResearchValues.Count) != idx; i++) {
                    if (!DisplayedResearchValues[i % DisplayedResearchValues.Count].IsMapped) {
                        return DisplayedResearchValues[i % DisplayedResearchValues.Count];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Runs worker_DoWork on a BackgroundWorker with the caller's handlers attached; an
        /// exception thrown in DoWork reaches the completed handler through its Error property,
        /// which the window checks.
        /// </summary>
        public void SaveToDatabase(System.ComponentModel.ProgressChangedEventHandler changedHandler, System.ComponentModel.RunWorkerCompletedEventHandler completedHandler){
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.ProgressChanged += changedHandler;
            worker.RunWorkerCompleted += completedHandler;
            worker.DoWork += worker_DoWork;
            worker.RunWorkerAsync();
        }

        private static string QuoteName(string name) {
            // Brackets a SQL identifier and doubles any ']' inside it, e.g. 'a]b' becomes
            // '[a]]b]'; null becomes '[]'.
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        private void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e){
            System.ComponentModel.BackgroundWorker worker = (System.ComponentModel.BackgroundWorker)sender;
            using (SqlConnection conn = new SqlConnection(m_researchConnection.BuildConnectionString()))
            {
                conn.Open();

                SqlCommand mainJoinCommand = conn.CreateCommand();

                // One parameterised UPDATE is reused: every row whose source column equals the raw
                // value gets the category id, and the IS NULL branch covers null raw values, which
                // '=' never matches in SQL.
                mainJoinCommand.CommandText = "UPDATE " + QuoteName(this.m_tableInfo.SourceTable) + " set " + QuoteName(this.m_tableInfo.TargetColumn.Column)
                + "= @categoryValue where " + QuoteName(this.m_tableInfo.SourceColumn) + " = @sourceValue OR (@sourceValue IS NULL AND " + QuoteName(this.m_tableInfo.SourceColumn) + " IS NULL)";

                //Find out how many changes need to be made
                int progressTotal = 0;
                // Counted first so each progress report can give the total.
                foreach (ResearchValue value in ResearchValues) {
                    if (value.ValueChanged)
                        progressTotal++;
                }

                int counter = 0;
                foreach (ResearchValue value in ResearchValues){
                    if (!value.ValueChanged)
                        continue;

                    mainJoinCommand.Parameters.Clear();

                    // A value with no category writes NULL, clearing that column for its rows.
                    if (value.CategoricalValue == null)
                        mainJoinCommand.Parameters.AddWithValue("@categoryValue", DBNull.Value);
                    else
                        mainJoinCommand.Parameters.AddWithValue("@categoryValue", value.CategoricalValue.Id);


                    if (value.RawValue == null)
                        mainJoinCommand.Parameters.AddWithValue("@sourceValue", DBNull.Value);
                    else
                        mainJoinCommand.Parameters.AddWithValue("@sourceValue", value.RawValue);

                    mainJoinCommand.ExecuteNonQuery();
                    // Runs right after each UPDATE, so if a later one throws, the earlier values
                    // have already been accepted.
                    value.AcceptChanges();

                    counter++;
                    // The percent argument is 0; the window reads the (counter, total) pair from
                    // UserState instead.
                    worker.ReportProgress(0, new KeyValuePair<int, int>(counter, progressTotal));
                }

            }

            // Reached only when every UPDATE succeeds; an exception leaves the flag set.
            UnsavedChangesPresent = false;
        }

        /// <summary>
        /// Copies every mapped value and its category id into a new table named after the current
        /// time, returning false on any exception. The name is DateTime.Now.ToString with '/', ':'
        /// and spaces removed, so it follows the current culture's format, and two calls producing
        /// the same text fail at CREATE TABLE. Null raw values are stored as empty strings.
        /// </summary>
        public Boolean EmergencySaveResults() {
            try {
                string newTableName = DateTime.Now.ToString();
                newTableName = newTableName.Replace("/", "").Replace(":", "").Replace(" ", "");
                string tableName = "ResearchAppAutoSave_" + newTableName;

                using (SqlConnection conn = new SqlConnection(m_researchConnection.BuildConnectionString())) {
                    conn.Open();

                    SqlCommand command = conn.CreateCommand();
                    command.CommandType = CommandType.Text;
                    command.CommandText = "CREATE TABLE " + QuoteName(tableName) + " (SourceColumn varchar(8000), TargetColumn int)";
                    command.ExecuteNonQuery();

                    command = conn.CreateCommand();
                    command.CommandType = CommandType.Text;
                    command.CommandText = "INSERT INTO " + QuoteName(tableName) + " (SourceColumn, TargetColumn) VALUES (@SourceColumn, @TargetColumn)";

                    foreach (ResearchValue rowVal in ResearchValues) {
                        if (rowVal.CategoricalValue == null)
                            continue;
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@SourceColumn", rowVal.RawValue ?? string.Empty);
                        command.Parameters.AddWithValue("@TargetColumn", rowVal.CategoricalValue.Id);
                        command.ExecuteNonQuery();
                    }
                }

            }catch {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the same mapped pairs to a tab-separated text file in an AutoSave folder under
        /// the user's application data folder, creating the folder when missing, and returns false
        /// on any exception. Each line holds the raw value, a tab and the category id; a null raw
        /// value writes an empty field. An existing file with the same name is overwritten.
        /// </summary>
        public Boolean EmergencySaveResultsLocal() {
            try {
                string newTableName = DateTime.Now.ToString();
                newTableName = newTableName.Replace("/", "").Replace(":", "").Replace(" ", "");
                string tableName = "ResearchAppAutoSave_" + newTableName + ".txt";

                String savePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                savePath += @"\CYVAVIK\AutoSave";
                if (!System.IO.Directory.Exists(savePath))
                    System.IO.Directory.CreateDirectory(savePath);

                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(savePath + @"\" + tableName, false)) {
                    foreach (ResearchValue rowVal in ResearchValues) {
                        if (rowVal.CategoricalValue != null)
                            writer.WriteLine(rowVal.RawValue + "\t" + rowVal.CategoricalValue.Id.ToString());
                    }
                    writer.Flush();
                }
            } catch {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Maps a column's CLR type to a SqlDbType for string, Guid, int and long; any other type
        /// throws ArgumentException.
        /// </summary>
        private SqlDbType GetDbTypeFromColumn(DataColumn col) {
            if (col.DataType == typeof(string))
                return SqlDbType.VarChar;
            else if (col.DataType == typeof(Guid))
                return SqlDbType.UniqueIdentifier;
            else if (col.DataType == typeof(int))
                return SqlDbType.Int;
            else if (col.DataType == typeof(long))
                return SqlDbType.BigInt;
            else
                throw new ArgumentException("Error converting DataType to DbDataType");
        }
    }

    /// <summary>
    /// Exception type that only passes its message to the base class.
    /// </summary>
    public class NoColumnsAvailableException : Exception {
        public NoColumnsAvailableException(string message) : base(message) { }
    }
}
