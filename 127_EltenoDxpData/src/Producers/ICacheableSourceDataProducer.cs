using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Producers
{
	/// <summary>
	/// Interface for Data Library based producers that implements some additional features.
	/// </summary>
	internal interface ICacheableSourceDataProducer : ISourceDataProducer
	{
		/// <summary>
		/// The DataCachingMode.
		/// </summary>
		DataCachingBehavior CachingBehavior { get; set; }

		/// <summary>
		/// Determines whether we can set a certain caching behavior.
		/// </summary>
		/// <param name="cachingBehavior">The submitted caching mode.</param>
		/// <returns>True if the mode can be set.</returns>
		bool CanSetCachingBehavior(DataCachingBehavior cachingBehavior);
	}
}
