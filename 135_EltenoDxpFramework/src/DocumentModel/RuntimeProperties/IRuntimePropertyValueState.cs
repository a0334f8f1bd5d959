/*
 * State of one runtime property value, tied to its multiplexor and value.
 */
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	[DoNotUseOutsideAssembly]
	interface IRuntimePropertyValueState<T>
	{
		/// <summary>
		/// Results come back only through out parameters: triggers to tear down, any
		/// runtime-attached subtree, the first valid generation and both invalidation flags.
		/// </summary>
		void CloseValiditySpanDueToModificationInLive(
			InvalidationLevel invalidationLevel,
			RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor,
			int currentGeneration,
			bool isStreaming,
			out TriggersToTearDown<IThreadSafeInvalidationTarget> triggersToTearDown,
			out IDocumentNode runtimeAttachedSubTree,
			out int firstValidGeneration,
			out bool invalidated,
			out bool invalidatedIfStreamingIsIgnored);

		RuntimePropertyMultiplexor<T> Mux { get; }
		RuntimePropertyValue<T> RuntimePropertyValue { get; }
	}
}
