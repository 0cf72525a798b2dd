// Stand-in for the Spicy garbage value configuration (not the original Spicy library): per field
// name, the regular expressions that mark a value as garbage and, when non-empty, those a value
// must match to be kept.
namespace Spicy.Standardization.Configuration
{
	public class GarbageValueConfiguration
	{
		public IdentifierGarbageConfiguration[] IdentifierGarbageCollections { get; set; }
	}

	public class IdentifierGarbageConfiguration
	{
		/// <summary>The field name the patterns apply to.</summary>
		public string IdentifierType { get; set; }
		public string[] GarbageValues { get; set; }
		/// <summary>Null or empty means no constraint.</summary>
		public string[] ValidValues { get; set; }
	}
}
