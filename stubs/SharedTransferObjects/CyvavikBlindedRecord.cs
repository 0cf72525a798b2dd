// Replacement for the SharedTransferObjects BRI transfer types (not the original assembly): serialised
// with BinaryFormatter by TransferApp/ProgressWindow.xaml.cs. The lists exist from construction,
// since callers only Add to them.
using System;
using System.Collections.Generic;

namespace SharedTransferObjects
{
	[Serializable]
	public class CyvavikBlindedRecord
	{
		public List<CyvavikBlindedIdentifier> Identifiers { get; set; }

		public CyvavikBlindedRecord()
		{
			Identifiers = new List<CyvavikBlindedIdentifier>();
		}
	}

	[Serializable]
	public class CyvavikBlindedIdentifier
	{
		public string Type { get; set; }
		public string Hash { get; set; }
		public List<CyvavikPermutation> Permutations { get; set; }

		public CyvavikBlindedIdentifier()
		{
			Permutations = new List<CyvavikPermutation>();
		}
	}

	[Serializable]
	public class CyvavikPermutation
	{
		public string Hash { get; set; }
		public double Similarity { get; set; }
	}
}
