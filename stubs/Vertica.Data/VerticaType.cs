// A stand-in for Vertica.Data.VerticaClient.VerticaType, written from its callers in the Vertica
// adapter: the provider types of parameters that the adapter names.
namespace Vertica.Data.VerticaClient
{
	/// <summary>The data types of Vertica parameters.</summary>
	public enum VerticaType
	{
		Boolean = 5,
		Varchar = 9,
		Long_Varbinary = 116
	}
}
