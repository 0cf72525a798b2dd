/*
 * Lets an item report a type identifier and the text it is searched by.
 */
namespace BrideBex.EpicMappingUtility.Data
{
    public interface ISearchable
    {
        int GetTypeId();
        string GetSearchField();
    }
}
