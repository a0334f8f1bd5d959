using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	/// <summary>
	/// A computed value together with the generations in which it may be read.
	/// </summary>
	[DoNotUseOutsideAssembly]
	interface IRuntimePropertyValue : IRuntimePropertyValueBase, ILimitationSource, ISharedComponent
	{
		/// <summary>
		/// The property is valid in live (ignoring streaming).
		/// </summary>
		bool IsValidInLive { get; }

		/// <summary>
		/// The first generation that must be read with synchronization.
		/// </summary>
		int FirstGenerationWithoutSynchronization { get; }

		/// <summary>
		/// Generation when this value was computed.
		/// </summary>
		int ComputedInGeneration { get; }

		/// <summary>
		/// The last generation that must be read with synchronization.
		/// </summary>
		int LastGenerationWithoutSynchronization { get; }

		/// <summary>
		/// Returns true if this value has an own value and not an invalidation error.
		/// </summary>
		bool HasValue { get; }
	}
}
