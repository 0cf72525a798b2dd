using System;

namespace BrideBex.CaseViewerV2.Model
{
    /// <summary>
    /// Maps a property to a column. SetName is the loaded data set the column belongs to (null for
    /// rows read straight from a reader). Several on one property: the first non-null column wins.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class ColumnMappingAttribute : Attribute
    {
        public ColumnMappingAttribute(string name, string setName = null)
        {
            Name = name;
            SetName = setName;
        }

        public string Name { get; set; }

        public string SetName { get; set; }
    }

    /// <summary>
    /// Names the columns of one mapped concept in a data set: the CYVAVIK concept id (decimal) and
    /// the source system's variable id and name. Each one adds a ConceptMetadata to the record.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class ConceptColumnAttribute : Attribute
    {
        public ConceptColumnAttribute(string setName, string cyvavikConceptId, string aimsVariableId, string aimsVariableName, string typeLabel = null)
        {
            SetName = setName;
            CyvavikConceptId = cyvavikConceptId;
            AimsVariableId = aimsVariableId;
            AimsVariableName = aimsVariableName;
            TypeLabel = typeLabel;
        }

        public string SetName { get; set; }

        public string CyvavikConceptId { get; set; }

        public string AimsVariableId { get; set; }

        public string AimsVariableName { get; set; }

        public string TypeLabel { get; set; }
    }
}
