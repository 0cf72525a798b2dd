/*
 * Declares display filters and a mapping direction, plus a search interface whose two methods each
 * take an optional field name that defaults to null.
 */
namespace ImportManagerVariableMapper.Data
{
   public enum DisplayMode
   {
      All,
      UnmappedOnly,
      MappedOnly,
      ExcludedOnly,
      PremappedOnly,
      SkippedOnly
   }

   public enum MappingDirection 
   { 
      Normal, 
      Reverse 
   }

   public interface ISearchable
   {
      string GetSearchField(string field = null);
      string GetSearchId(string field = null);
   }
}
