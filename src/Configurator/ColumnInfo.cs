/*
 * Pairs a column's display name with its ColumnVisibility; both are set by the constructor and
 * stay settable.
 */
namespace Configurator
{
    public class ColumnInfo
    {
        public string DisplayName { get; set; }
        public ColumnVisibility Visibility { get; set; }

        public ColumnInfo(string displayName, ColumnVisibility visibility)
        {
            this.DisplayName = displayName;
            this.Visibility = visibility;
        }
    }
}
