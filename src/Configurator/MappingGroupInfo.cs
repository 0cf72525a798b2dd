/*
 * Settings for one mapping group: its name, source table, default filter IDs, per-column display
 * info and a DataTable. The constructor starts with empty collections, no table and
 * AimsIdIsNumeric true.
 */
using System.Collections.Generic;
using System.Data;

namespace Configurator
{
    public class MappingGroupInfo
    {
        public string Name { get; set; }
        public string SourceTableName { get; set; }
        public List<int> DefaultFilter { get; set; }
        public DataTable Table { get; set; }
        public bool AimsIdIsNumeric { get; set; }
        public Dictionary<string, ColumnInfo> TableColumns { get; set; }

        public MappingGroupInfo()
        {
            DefaultFilter = new List<int>();
            Table = null; // Leave this NULL until needed
            AimsIdIsNumeric = true;
            TableColumns = new Dictionary<string, ColumnInfo>();
        }
    }
}
