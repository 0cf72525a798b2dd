/*
 * Gives filter choices for showing mappings by whether they are mapped, plus a two-value direction
 * flag.
 */
namespace BrideBex.EpicMappingUtility {
    public enum DisplayMode {
        All,
        UnmappedOnly,
        MappedOnly
    }

    public enum MappingDirection {
        Normal,
        Reversed
    }
}
