// Replacement for GemBox.Spreadsheet's enumerations (not the original library): the values BrideBex uses.
namespace GemBox.Spreadsheet
{
    /// <summary>Kind of value a cell holds; Null for an empty cell.</summary>
    public enum CellValueType
    {
        Null,
        Int,
        Double,
        String,
        DateTime,
        Bool,
        Other
    }

    public enum PanesState
    {
        Frozen
    }

    public enum PanePosition
    {
        TopRight
    }

    [System.Flags]
    public enum MultipleBorders
    {
        Bottom = 1
    }

    public enum LineStyle
    {
        Thin
    }
}
