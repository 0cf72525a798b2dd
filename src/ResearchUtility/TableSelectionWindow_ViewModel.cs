/*
 * Loads from the research database the columns this utility can work on, and the data behind the
 * chosen one. On construction it calls the AvailableCategoryColumns procedure, groups the results
 * by source table and selects a table, which in turn selects that table's first column. The window
 * then uses GetEnumerations and GetResearchData for column cleaning, or GetCaseReviewData for
 * manual review; each reads SelectedColumn and opens its own connection. The chosen table is held
 * in a static field, so it carries over to the next instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using BrideBex.ConnectionManagement;

namespace ResearchUtility
{
    public class TableSelectionWindow_ViewModel : BrideBex.Helpers.ViewModel
    {
        private List<string> m_tables;       
        /// <summary>
        /// Static, so a table picked in one window is offered again the next time a view model is
        /// built in the same process.
        /// </summary>
        private static string m_selectedTable;
        /// <summary>
        /// Maps each source table name to its columns; while loading, every list gets at least one
        /// entry, which ChangeTables relies on.
        /// </summary>
        private Dictionary<string, List<ResearchTableInfo>> m_availableColumns;
        private ResearchTableInfo m_selectedColumn;
        CyvavikConnection m_researchConnection;
        public List<string> Tables
        {
            get { return m_tables; }
            set { m_tables = value; }
        }
        public string SelectedTable
        {
            get { return m_selectedTable; }
            set 
            { 
                m_selectedTable = value;
                ChangeTables();
            }
        }
        public Dictionary<string, List<ResearchTableInfo>> AvailableColumns
        {
            get { return m_availableColumns; }
            set { m_availableColumns = value; }
        }
        /// <summary>
        /// Reads and writes the list for SelectedTable directly, so SelectedTable has to be one of
        /// the loaded table names or the key lookup throws.
        /// </summary>
        public List<ResearchTableInfo> SelectedTableColumns
        {
            get { return m_availableColumns[SelectedTable]; }
            set { m_availableColumns[SelectedTable] = value; }
        }
        public ResearchTableInfo SelectedColumn
        {
            get { return m_selectedColumn; }
            set 
            { 
                m_selectedColumn = value;
                RaisePropertyChanged("SelectedColumn");
            }
        }

        public TableSelectionWindow_ViewModel(CyvavikConnection researchConnection)
        {
            m_researchConnection = researchConnection;
            GetAvailableCategoryColumns();
            // An empty result leaves nothing to select, so construction stops with
            // NoColumnsAvailableException.
            if (m_tables.Count == 0)
                throw new NoColumnsAvailableException("There are no columns compatiable with this utility in the given database.");
            
            // The remembered table is reused only if the new load still contains it; otherwise the
            // first table is taken. Both branches go through the setter, so ChangeTables runs and
            // a column gets selected.
            if (m_selectedTable == null || !m_availableColumns.ContainsKey(m_selectedTable))
                SelectedTable = m_tables[0];
            else
                SelectedTable = m_selectedTable;
            
        }

        private void ChangeTables()
        {
            // Announces both the table and its column list, then picks the list's first entry, so
            // SelectedColumn belongs to the current table.
            RaisePropertyChanged("SelectedTable");
            RaisePropertyChanged("SelectedTableColumns");
            SelectedColumn = SelectedTableColumns[0];

        }

        private void GetAvailableCategoryColumns()
        {
            // Starts with empty collections; each row of the AvailableCategoryColumns result then
            // adds or extends one column entry.
            m_tables = new List<string>();
            m_availableColumns = new Dictionary<string, List<ResearchTableInfo>>();
            using (SqlConnection connection = new SqlConnection(m_researchConnection.BuildConnectionString()))
            {
                connection.Open();
                SqlCommand sqlcmd = connection.CreateCommand();
                sqlcmd.CommandType = CommandType.StoredProcedure;
                sqlcmd.CommandText = "dbo.AvailableCategoryColumns";
                
                SqlDataReader reader = sqlcmd.ExecuteReader();

                while (reader.Read())
                {
                    string primaryKey = reader["Primary_Key_Name"].ToString();
                    string sourceTable = reader["Source_Table_Name"].ToString();
                    string categoricalTable = null;
                    // A NULL lookup table stays null; GetCaseReviewData treats a null table as a
                    // question without a lookup table.
                    if (!reader.IsDBNull(reader.GetOrdinal("Categorical_Table")))
                    {
                        categoricalTable = reader["Categorical_Table"].ToString();
                    }
                    string originalColumn = reader["Original_Column"].ToString();
                    string categoryColumn = reader["Categorical_Column"].ToString();
                    string columnType = reader["Categorical_Column_Type"].ToString();
                    
                    // A table name seen for the first time gets its entry in both Tables and
                    // AvailableColumns, which keeps the two in step.
                    if (!Tables.Contains(sourceTable))
                    {
                        Tables.Add(sourceTable);
                        AvailableColumns.Add(sourceTable, new List<ResearchTableInfo>());
                    }

                    // Rows whose original column name contains _manualreview, in any letter case,
                    // describe review questions. All rows that share one source column are merged
                    // into a single CaseReviewTableInfo, whose TargetColumns gather one
                    // CategoryColumn per row. Every other row becomes its own
                    // ColumnCleaningTableInfo.
                    if (originalColumn.ToLower().Contains("_manualreview"))
                    {
                        bool found = false;
                        // The exact type check stops a column-cleaning entry with the same source
                        // column from being extended.
                        foreach (ResearchTableInfo column in AvailableColumns[sourceTable])
                        {
                            if (column.SourceColumn == originalColumn && column.GetType() == typeof(CaseReviewTableInfo))
                            {
                                ((CaseReviewTableInfo)column).TargetColumns.Add(new CategoryColumn(categoryColumn, categoricalTable));
                                found = true;
                            }
                        }
                        if (!found)
                        {
                            List<CategoryColumn> targetColumns = new List<CategoryColumn>();
                            targetColumns.Add(new CategoryColumn(categoryColumn, categoricalTable));
                            AvailableColumns[sourceTable].Add(new CaseReviewTableInfo(primaryKey, sourceTable, originalColumn, targetColumns));
                        }
                    }
                    else
                    {
                        AvailableColumns[sourceTable].Add(new ColumnCleaningTableInfo(primaryKey, sourceTable, originalColumn, categoricalTable, categoryColumn));
                    }

                }
            }

            // Each table's list is sorted by the ordering ResearchTableInfo defines, which also
            // decides the column ChangeTables selects first.
            foreach (List<ResearchTableInfo> columns in AvailableColumns.Values)
            {
                columns.Sort();
            }
        }

        private static string QuoteIdentifier(string name)
        {
            // Doubles every closing bracket so a name can sit inside [ ]; for example a]b becomes
            // a]]b. A null name passes through as null.
            return name == null ? null : name.Replace("]", "]]");
        }

        public List<ResearchValue> GetResearchData(List<MappingCategory> categories)
        {
            // Only valid while a column-cleaning entry is selected; for a manual-review entry the
            // cast throws InvalidCastException.
            ColumnCleaningTableInfo selectedTable = (ColumnCleaningTableInfo)SelectedColumn;
            
            List<ResearchValue> values = new List<ResearchValue>();
            using (SqlConnection connection = new SqlConnection(m_researchConnection.BuildConnectionString()))
            {
                connection.Open();

                SqlCommand cmd = connection.CreateCommand();
                cmd.CommandType = CommandType.Text;
                // The grouping query scans the whole source table, so it gets 180 seconds instead
                // of the default 30.
                cmd.CommandTimeout = 180;
                // Returns one row per distinct source value, most frequent first. Count is all
                // rows with that value, categoryCount the rows whose category column is filled,
                // and categoryMin and categoryMax the lowest and highest category id among them.
                cmd.CommandText = "SELECT [" + QuoteIdentifier(selectedTable.SourceColumn) + "] as SourceColumn, count(*) as [Count], "
                    + "count([" + QuoteIdentifier(selectedTable.TargetColumn.Column) + "]) as categoryCount, "
                    + "min([" + QuoteIdentifier(selectedTable.TargetColumn.Column) + "]) as categoryMin, "
                    + "max([" + QuoteIdentifier(selectedTable.TargetColumn.Column) + "]) as categoryMax "
                    + " FROM " + selectedTable.SourceTable + " group by [" + QuoteIdentifier(selectedTable.SourceColumn) + "] order by count(*) desc";

                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    string rawValue = null;
                    // NULL source values form one group of their own, which is kept with a null
                    // RawValue.
                    if (!reader.IsDBNull(reader.GetOrdinal("SourceColumn")))
                        rawValue = reader["SourceColumn"].ToString();
                    int count = (int)reader["Count"];
                    int categoryItems = (int)reader["categoryCount"];
                    int? categoryMin = null;
                    if (!reader.IsDBNull(reader.GetOrdinal("categoryMin")))
                        categoryMin = (int)reader["categoryMin"];
                    int? categoryMax = null;
                    if (!reader.IsDBNull(reader.GetOrdinal("categoryMax")))
                        categoryMax = (int)reader["categoryMax"];;

                    
                    bool isInconsistent = false;
                    // A value is inconsistent when some of its rows are categorized but not all,
                    // or when they disagree. Example: Count 10, categoryCount 10 and min 4 = max 4
                    // is consistent and maps to category 4. A categoryCount of 7, or min 4 with
                    // max 6, is inconsistent. A categoryCount of 0 is consistent and unmapped.
                    if (categoryItems > 0 && (count != categoryItems || categoryMin != categoryMax))
                        isInconsistent = true;

                    // categoryMin selects the existing category; an id missing from the list
                    // yields null, and ResearchValue drops the category anyway when the value is
                    // inconsistent.
                    ResearchValue value = new ResearchValue(rawValue, count, GetMappingCategory(categories, categoryMin), isInconsistent);
                    values.Add(value);
                }
            }
            return values;
        }
        public List<CaseReviewItem> GetCaseReviewData()
        {
            CaseReviewTableInfo selectedTable = (CaseReviewTableInfo)SelectedColumn;

            // allCategories keys each category by its question (the lookup table, or the column
            // name when there is none) plus its id; questionCategories keeps each question's full
            // list for building the question objects.
            Dictionary<KeyValuePair<string, int>, MappingCategory> allCategories = new Dictionary<KeyValuePair<string, int>, MappingCategory>();
            Dictionary<string, List<MappingCategory>> questionCategories = new Dictionary<string, List<MappingCategory>>();
            foreach (CategoryColumn column in selectedTable.TargetColumns)
            {
                List<MappingCategory> mappingCategories;
                // A target column with a lookup table takes its categories from that table.
                if (column.Table != null)
                {
                    mappingCategories = GetEnumerations(column.Table);
                }
                else if (column.Column.Contains("_Multiselect_"))
                {
                    mappingCategories = new List<MappingCategory>();
                    // Without a lookup table, a _Multiselect_ column gets a single category with
                    // id 0. Its default text comes from the column name: the part after the first
                    // _Multiselect_ that follows ->, minus the last three characters, with
                    // underscores read as spaces. Example: X->Y_Multiselect_Left_Arm_yn gives Left
                    // Arm. The name is expected to contain -> before the marker.
                    string answer = column.Column.Substring(column.Column.IndexOf("_Multiselect_", column.Column.IndexOf("->")) + "_Multiselect_".Length);
                    answer = answer.Substring(0, answer.Length - 3);
                    answer = answer.Replace('_', ' ');
                    using (SqlConnection connection = new SqlConnection(m_researchConnection.BuildConnectionString()))
                    {
                        connection.Open();

                        SqlCommand cmd = connection.CreateCommand();
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "ManualReview_GetMultiselectAnswer";
                        cmd.Parameters.AddWithValue("@tableName", selectedTable.SourceTable);
                        cmd.Parameters.AddWithValue("@columnName", column.Column);

                        SqlDataReader reader = cmd.ExecuteReader();
                        // A non-null answer text stored for this column replaces the default built
                        // from its name.
                        if (reader.Read() && !reader.IsDBNull(0))
                        {
                            answer = (string)reader[0];
                        }
                    }
                    bool hasFreeText;
                    using (SqlConnection connection = new SqlConnection(m_researchConnection.BuildConnectionString()))
                    {
                        connection.Open();

                        SqlCommand cmd = connection.CreateCommand();
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "HasFreeText";
                        cmd.Parameters.AddWithValue("@tableName", selectedTable.SourceTable);
                        cmd.Parameters.AddWithValue("@columnName", column.Column);

                        SqlDataReader reader = cmd.ExecuteReader();
                        // HasFreeText is expected to return a non-null bit in its first row; that
                        // value decides whether the category offers free text.
                        reader.Read();
                        hasFreeText = (bool)reader[0];
                    }
                    mappingCategories.Add(new MappingCategory(0, answer, hasFreeText));
                }
                else if (column.Column.EndsWith("ReviewCase_yn"))
                {
                    // Yes/no review columns get fixed categories, No as 0 and Yes as 1, and the
                    // bit answers further down are looked up by these ids.
                    mappingCategories = new List<MappingCategory>();
                    mappingCategories.Add(new MappingCategory(0, "No", false));
                    mappingCategories.Add(new MappingCategory(1, "Yes", false));
                }
                else
                {
                    throw new Exception("Unknown question type for column " + column.Column + " in table " + selectedTable.SourceTable);
                }
                // When several target columns share a key, the first column's list and categories
                // are kept and later duplicates are skipped.
                if (!questionCategories.ContainsKey(column.Table ?? column.Column))
                    questionCategories.Add(column.Table ?? column.Column, mappingCategories);
                foreach (MappingCategory category in mappingCategories)
                {
                    if (!allCategories.ContainsKey(new KeyValuePair<string, int>(column.Table ?? column.Column, category.Id)))
                    {
                        allCategories.Add(new KeyValuePair<string, int>(column.Table ?? column.Column, category.Id), category);
                    }
                }
            }

            // items holds one CaseReviewItem per case id, which collects a question from every
            // target column; headerMappings supplies each case's header text.
            Dictionary<Guid, CaseReviewItem> items = new Dictionary<Guid, CaseReviewItem>();
            Dictionary<Guid, String> headerMappings = new Dictionary<Guid, String>();
            using (SqlConnection connection = new SqlConnection(m_researchConnection.BuildConnectionString()))
            {
                connection.Open();

                SqlCommand cmd = connection.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "ManualReview_GetHeader";
                cmd.Parameters.AddWithValue("@tableName", selectedTable.SourceTable);
                cmd.Parameters.AddWithValue("@sourceColumn", selectedTable.SourceColumn);

                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Each case id may appear only once in the header result, since Dictionary.Add
                    // throws on a repeated key.
                    headerMappings.Add((Guid)reader["CYVAVIK_Case_ID"], (string)reader["Header"]);
                }
            }
            using (SqlConnection connection = new SqlConnection(m_researchConnection.BuildConnectionString()))
            {
                connection.Open();
                    
                // One connection and command serve every target column. The parameters are cleared
                // and set again on each pass, and the reader is closed after each pass, because a
                // connection holds only one open reader unless multiple active result sets are
                // enabled.
                SqlCommand cmd = connection.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                for (int i = 0; i < selectedTable.TargetColumns.Count; i++)
                {
                    cmd.CommandText = "GetManualReviewAnswers";
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@tableName", selectedTable.SourceTable);
                    cmd.Parameters.AddWithValue("@partition", selectedTable.SourceColumn);
                    cmd.Parameters.AddWithValue("@columnName", selectedTable.TargetColumns[i].Column);
                   
                    SqlDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        Guid id = (Guid)reader["CYVAVIK_Case_ID"];
                        string partition = null;
                        // Rows with no Partition value are skipped and add nothing for that case.
                        if (!reader.IsDBNull(reader.GetOrdinal("Partition")))
                            partition = reader["Partition"].ToString();
                        else
                            continue;

                        int? answer = null;
                        bool? answerBit = null;
                        if (!reader.IsDBNull(reader.GetOrdinal("answer")))
                        {
                            // The answer arrives either as an int category id or as a bit; any
                            // other type stops the whole load.
                            if (Type.GetTypeCode(reader["answer"].GetType()) == TypeCode.Int32)
                            {
                                answer = (int)reader["answer"];
                            }
                            else if (Type.GetTypeCode(reader["answer"].GetType()) == TypeCode.Boolean)
                            {
                                answerBit = (bool)reader["answer"];
                            }
                            else
                            {
                                throw new Exception("Unknown answer data type");
                            }
                        }
                        // A case is created from the first row seen for it, in any target column,
                        // with its header when one exists; later rows only add questions.
                        if (!items.ContainsKey(id))
                        {
                            if (headerMappings.ContainsKey(id))
                            {
                                items.Add(id, new CaseReviewItem(id, partition, headerMappings[id], null));
                            }
                            else
                            {
                                items.Add(id, new CaseReviewItem(id, partition, null, null));
                            }

                        }

                        string targetColumn = selectedTable.TargetColumns[i].Column;
                        List<MappingCategory> mappingCategories = questionCategories[selectedTable.TargetColumns[i].Table ?? selectedTable.TargetColumns[i].Column];

                        MappingCategory mappedCategory = null;
                        if (answer != null)
                        {
                            // An int answer is resolved under the column's lookup table key, so
                            // the id must be among that table's categories or the lookup throws
                            // KeyNotFoundException.
                            mappedCategory = allCategories[new KeyValuePair<string,int>(selectedTable.TargetColumns[i].Table, (int)answer)];
                        }
                        
                        // A bit on a yes/no column selects Yes (1) or No (0); for a multiselect
                        // column the bit goes straight to the question instead.
                        if (answerBit != null && targetColumn.EndsWith("ReviewCase_yn"))
                        {
                             if ((bool)answerBit)
                                {
                                    mappedCategory = allCategories[new KeyValuePair<string, int>(targetColumn, 1)];
                                }
                                else
                                {
                                    mappedCategory = allCategories[new KeyValuePair<string, int>(targetColumn, 0)];
                                }    
                        }

                        string freeTextAnswer = null;
                        if (!reader.IsDBNull(reader.GetOrdinal("freeTextAnswer")))
                        {
                            freeTextAnswer = (string)reader["freeTextAnswer"];
                        }

                        // The question class is chosen by the same rules used to build the
                        // categories: lookup table first, then _Multiselect_, then a ReviewCase_yn
                        // suffix.
                        if (selectedTable.TargetColumns[i].Table != null)
                        {
                            items[id].Questions.Add(new ReviewQuestionSingleSelect(m_researchConnection, selectedTable.SourceTable, targetColumn, mappingCategories, mappedCategory, freeTextAnswer));
                        }
                        else if (selectedTable.TargetColumns[i].Column.Contains("_Multiselect_"))
                        {
                            // A multiselect question gets its single category and a checked state,
                            // with a NULL answer read as unchecked.
                            items[id].Questions.Add(new ReviewQuestionMultiSelect(m_researchConnection, selectedTable.SourceTable, targetColumn, mappingCategories[0], answerBit ?? false, freeTextAnswer));
                        }
                        else if (selectedTable.TargetColumns[i].Column.EndsWith("ReviewCase_yn"))
                        {
                            items[id].Questions.Add(new ReviewEnabler(m_researchConnection, selectedTable.SourceTable, targetColumn, mappingCategories, mappedCategory));

                        }
                        else
                        {
                            throw new Exception("Unknown question type found in table " + selectedTable.SourceTable + ", column " + selectedTable.TargetColumns[i].Column);
                        }

                    }
                    reader.Close();
                }
            }

            List<CaseReviewItem> itemList = new List<CaseReviewItem>(items.Values);
            foreach (CaseReviewItem item in itemList)
            {
                // Questions are sorted, then any DisplayQuestion equal to the one before it is
                // hidden, so repeated text shows once. Example: texts A, A, B show A once, then B.
                item.Questions.Sort();
                for (int i = 1; i < item.Questions.Count; i++)
                {
                    if (((ReviewQuestion)item.Questions[i]).DisplayQuestion == ((ReviewQuestion)item.Questions[i-1]).DisplayQuestion)
                    {
                        ((ReviewQuestion)item.Questions[i]).ShowDisplayQuestion = false;
                    }
                }
            }
            return itemList;
        }


        private MappingCategory GetMappingCategory(List<MappingCategory> categories, int? id)
        {
            // Searches the list for the id; a null id, or an id missing from the list, returns
            // null and leaves the value unmapped.
            if (id == null)
                return null;
            foreach (MappingCategory category in categories)
            {
                if (category.Id == id)
                    return category;
            }
            return null;
        }

        public List<MappingCategory> GetEnumerations(string categoryTable)
        {
            List<MappingCategory> categories = new List<MappingCategory>(); 

            using (SqlConnection connection = new SqlConnection(m_researchConnection.BuildConnectionString()))
            {
                //get types
                connection.Open();
                
                SqlCommand typeCommand = connection.CreateCommand();
                typeCommand.CommandType = CommandType.StoredProcedure;
                typeCommand.CommandText = "GetMappingCategories";

                typeCommand.Parameters.Add("@tableName", SqlDbType.NVarChar);
                typeCommand.Parameters["@tableName"].Value = categoryTable;
                

                SqlDataReader typeReader = typeCommand.ExecuteReader();

                while (typeReader.Read())
                {
                    int id = (int)typeReader["ID"];
                    string desc = (string)typeReader["Description"];
                    bool hasFreeText;
                    // A NULL HasFreeText reads as false, while ID and Description are cast
                    // directly and so must be non-null.
                    if (typeReader.IsDBNull(typeReader.GetOrdinal("HasFreeText")))
                    {
                        hasFreeText = false;
                    }
                    else
                    {
                        hasFreeText = (bool)typeReader["HasFreeText"];
                    }

                    categories.Add(new MappingCategory(id, desc, hasFreeText));

                }
            }
            return categories;           
        }
    }
}
