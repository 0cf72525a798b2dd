// Stand-in for the CareEvolution hash configuration types (not the original library): the members
// TransferApp/CyvavikBlindedRecordBuilder.cs sets.
namespace CareEvolution.Configuration
{
	public class HashConfiguration
	{
		/// <summary>How many times the keyed hash is applied.</summary>
		public int Iterations { get; set; }
		public CareEvolution.Encryption.HashType Type { get; set; }
		public bool UseKey { get; set; }
		public PrivateKeyConfiguration Key { get; set; }
	}

	public class PrivateKeyConfiguration
	{
		public string Key { get; set; }
		/// <summary>Names the key's certificate; held, not used by the hashing here.</summary>
		public string Thumbprint { get; set; }
	}
}
