using System.Linq;
using System.Linq.Expressions;

namespace ResearchUtility
{
    /// <summary>
    /// Represents a category of data that needs to be reviewed.
    /// The definition from the case review and the data cleaning repositories are as follows:
    /// --Data Cleaning classes--
    /// A Category_Table stores the values before column cleaning. Each element in the source column (will have a lot of
    ///     elements with the exact same value) gets its own row. The Category_Data table holds all of this same information.
    /// A Category_Column holds the names of 1 or more columns in the Category_Data table, which correspond to the columns that
    ///     should be cleaned. There are 3 columns in the Category_Column table, one which holds the source table, one which holds
    ///     the source column, and the last of which holds each target column. The source table and source column are foreign keys to the 
    ///     Category_Table. The target column is the source table and source column and target column concatenated together.
    /// --Manual Review classes--
    /// Category_Data represents the original column that needs to be populated. When records are stored in this column, they are stored as the 
    ///     encoded numeric value of the result they were mapped to (i.e. General Status: None = 1).
    ///     The Category_Column table holds the primary key(s) of this table. All of the primary key columns get concatenated together to
    ///     form the Target_Column table, which holds the pairings of keys so that the application knows how to find every column that needs
    ///     cleaning.
    /// Category_Table represents the table to store the values to display in the software. Each value is associated with an explicitly
    ///     encoded number, which is stored in the Category_Data table. The Category_Data table encoded values references back to
    ///     the encoded Integer field in the Category_Table. The mapping of IDs to Text is one-to-one-to-many, meaning that a single
    ///     Category_Data column can hold any of many Category_Tables. 
    /// </summary>
    public class MappingCategory
    {
        /// <summary>
        /// This is the encoded value written to a single select or enabler column. An enabler
        /// answer with Id 0 makes its case count as complete.
        /// </summary>
        public int Id { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// When true, choosing this answer requires free text. Both the completeness check and the
        /// save read this flag.
        /// </summary>
        public bool HasFreeText { get; set; }
        /// <summary>
        /// Instances are shared by reference between questions and compared only through Id and
        /// HasFreeText in the shown code.
        /// </summary>
        public MappingCategory(int id, string description, bool hasFreeText)
        {
            this.Id = id;
            this.Description = description;
            this.HasFreeText = hasFreeText;
        }
    }
}
