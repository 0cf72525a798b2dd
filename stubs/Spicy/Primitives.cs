// Stand-in for the Spicy.Primitives types (not the original Spicy library): the input field and the
// blinded record that TransferApp/CyvavikBlindedRecordBuilder.cs reads.
using System.Collections.Generic;

namespace Spicy.Primitives
{
	public class Field
	{
		public string Name { get; set; }
		public object Value { get; set; }
	}

	public class BlindedRecord
	{
		public IEnumerable<BlindedIdentifier> Identifiers { get; set; }
	}

	public class BlindedIdentifier
	{
		/// <summary>The field name the hash was made from.</summary>
		public string Type { get; set; }
		public string Hash { get; set; }
		public IEnumerable<Permutation> Permutations { get; set; }
	}

	public class Permutation
	{
		public string Hash { get; set; }
		public double Similarity { get; set; }
	}
}
