using Elteno.Dxp.Internal;
using System;

namespace Elteno.Dxp.Data.Import
{
	/// <summary>
	/// For internal use.
	/// </summary>
	internal interface ISbdfLibraryCacheConfigurationSettings
	{
		/// <summary>
		/// Whether the SBDF cache should be used.
		/// </summary>
		bool Enabled { get; }

		/// <summary>
		/// How long between executions of the cache cleaning operation.
		/// </summary>
		TimeSpan CleanerThreadInterval { get; }

		/// <summary>
		/// The time a SBDF reference is kept in the cache after it is last used.  Cached references are eligeable to be cleaned out
		/// of the cache on cleaner thread executions if they haven't been used in <seealso cref="CacheTimeout"/> amount of time.
		/// </summary>
		TimeSpan CacheTimeout { get; }
	}
}
