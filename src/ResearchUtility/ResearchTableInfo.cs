using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace ResearchUtility
{
    /// <summary>
    /// Represents the Category_Tables from the definition in the MappingCategory file
    /// Stores information about each Research Category Table.
    /// Provides the mechanism for comparing two Categories, to sort alphabetically.
    /// </summary>
    public abstract class ResearchTableInfo : IComparable
    {
        /// <summary>
        /// This is the primary key of the table holding the categories that need cleaning
        /// </summary>
        public string PrimaryKey { get; set; }
        /// <summary>
        /// The exact name of the table holding the categories that need cleaning
        /// </summary>
        public string SourceTable { get; set; }
        /// <summary>
        /// The exact name of the column holding the categories that need cleaning
        /// </summary>
        public string SourceColumn { get; set; }
        /// <summary>
        /// The human readable version of the SourceColumn name
        /// </summary>
        public virtual string DisplayName { get; protected set; }
        /// <summary>
        /// The abstract string that represents the user input type (i.e Data Cleaning, Case Review, etc.)
        /// </summary>
        public virtual string DisplayType { get; protected set; }
        
        /// <summary>
        /// Compares one ResearchTableInfo to another alphabetically, by their DisplayName
        /// Needed so that lists of ResearchTableInfo can be sorted behind the scenes for a nice GUI
        /// </summary>
        /// <param name="obj">Then un-casted object to compare to, which must be another ResearchTableInfo</param>
        /// <returns>IComparable conformation, 1 if object could not be cast to ResearchTableInfo, the result of its CompareTo otherwise</returns>
        public int CompareTo(object obj)
        {
            // Null and other types return 1, so this instance orders after them.
            ResearchTableInfo other = obj as ResearchTableInfo;
            if (other == null) return 1;
            // DisplayName must be non-null on this instance. The comparison uses string.CompareTo,
            // which is culture-sensitive.
            return this.DisplayName.CompareTo(other.DisplayName);
        }
    }
    /// <summary>
    /// Represents a single target column for data cleaning. Exists so that multiple target columns can be easily added to
    /// the Data Cleaning GUI/stored procedures
    /// </summary>
    public class CategoryColumn
    {
        /// <summary>
        /// The exact name of the table the column belongs to
        /// </summary>
        public string Table { get; set; }
        /// <summary>
        /// The exact name of the column
        /// </summary>
        public string Column { get; set; }
        /// <summary>
        /// The parameters are column then table, the reverse of the property order above.
        /// </summary>
        public CategoryColumn(string columnName, string primaryKeyTable)
        {
            this.Column = columnName;
            this.Table = primaryKeyTable;
        }
    }
    /// <summary>
    /// Holds all of the data for a row of the Category_Table table from the Data Cleaning definition.
    /// </summary>
    public class ColumnCleaningTableInfo : ResearchTableInfo
    {
        private string m_displayName;
        /// <summary>
        /// The single target column
        /// </summary>
        public CategoryColumn TargetColumn { get; set; }
        /// <summary>
        /// Always Column Cleaning
        /// </summary>
        public override string DisplayType
        {
            get { return "Column Cleaning"; }
        }
        public override string DisplayName
        {
            get { return m_displayName; }
        }

        /// <summary>
        /// categoryColumn and categoryTable are handed on in CategoryColumn's order, column first.
        /// </summary>
        public ColumnCleaningTableInfo(string primaryKey, string sourceTable, string sourceColumn, string categoryTable, string categoryColumn)
        {
            this.PrimaryKey = primaryKey;
            this.SourceTable = sourceTable;
            this.SourceColumn = sourceColumn;
            this.TargetColumn = new CategoryColumn(categoryColumn, categoryTable);
            // "->" becomes ": " and then underscores become spaces, e.g. "Tbl->Blood_Type" gives
            // "Tbl: Blood Type".
            this.m_displayName = this.TargetColumn.Column.Replace("->", ": ");
            this.m_displayName = this.m_displayName.Replace('_', ' ');
        }
    }
    /// <summary>
    /// Holds all of the data for a row of the Category_Table table from the Manual Review definition.
    /// </summary>
    public class CaseReviewTableInfo : ResearchTableInfo
    {
        private string m_displayName;
        /// <summary>
        /// The list of target columns for the cases to review
        /// </summary>
        public List<CategoryColumn> TargetColumns { get; set; }
        /// <summary>
        /// Always Manual Review
        /// </summary>
        public override string DisplayType
        {
            get { return "Manual Review"; }
        }
        public override string DisplayName
        {
            get { return m_displayName; }
        }

        public CaseReviewTableInfo(string primaryKey, string sourceTable, string sourceColumn, List<CategoryColumn> targetColumns = null)
        {
            this.PrimaryKey = primaryKey;
            this.SourceTable = sourceTable;
            this.SourceColumn = sourceColumn;
            // After construction TargetColumns is never null, since a null argument becomes an
            // empty list.
            if (targetColumns != null)
                this.TargetColumns = targetColumns;
            else
                this.TargetColumns = new List<CategoryColumn>();
            // SourceColumn must be non-null; underscores become spaces, e.g. "Case_Type" gives
            // "Case Type".
            this.m_displayName = SourceColumn.Replace('_', ' ');
        }
    }
}
