// A stand-in for WiX DTF's Microsoft.Deployment.Compression.CompressionLevel, written from its callers.
namespace Microsoft.Deployment.Compression
{
	/// <summary>
	/// How hard to compress. None stores the data; every other level compresses it with MSZIP.
	/// </summary>
	public enum CompressionLevel
	{
		None = 0,
		Min = 1,
		Normal = 6,
		Max = 10
	}
}
