// Stand-in for the CareEvolution hash type enumeration (not the original library).
namespace CareEvolution.Encryption
{
	public enum HashType
	{
		AesSha256
	}
}
