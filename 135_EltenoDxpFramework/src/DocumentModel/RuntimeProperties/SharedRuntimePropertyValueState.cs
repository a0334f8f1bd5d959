/*
 * Pairs one shared runtime property value with the override that the current session keeps for it,
 * so that code holding an IRuntimePropertyValueState can close the value's validity span without
 * knowing which override belongs to it.
 */
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	[DoNotUseOutsideAssembly]
	internal class SharedRuntimePropertyValueState<T> : IRuntimePropertyValueState<T>
	{
		private RuntimePropertyValueOverride runtimePropertyValueOverride;
		private SharedRuntimePropertyValue<T> sharedRuntimePropertyValue;
		public SharedRuntimePropertyValueState(RuntimePropertyValueOverride runtimePropertyValueOverride, SharedRuntimePropertyValue<T> runtimePropertyValue)
		{
			this.runtimePropertyValueOverride = runtimePropertyValueOverride;
			this.sharedRuntimePropertyValue = runtimePropertyValue;
		}

		/// <summary>
		/// Read through the value on every call rather than copied here, because the value's
		/// multiplexor reference is reassigned by the shared component factory and a cached copy
		/// could go stale.
		/// </summary>
		public RuntimePropertyMultiplexor<T> Mux
		{
			get { return this.sharedRuntimePropertyValue.Mux; }
		}

		public RuntimePropertyValue<T> RuntimePropertyValue
		{
			get { return sharedRuntimePropertyValue; }
		}

		/// <summary>
		/// Forwards to the shared value together with the stored override; the value reports its
		/// own first generation as the first valid generation and lets the override do the
		/// invalidation and fill the other outputs.
		/// </summary>
		public void CloseValiditySpanDueToModificationInLive(InvalidationLevel invalidationLevel, RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor, int currentGeneration, bool isStreaming, out TriggersToTearDown<IThreadSafeInvalidationTarget> triggersToTearDown, out IDocumentNode runtimeAttachedSubTree, out int firstValidGeneration, out bool invalidated, out bool invalidatedIfStreamingIsIgnored)
		{
			sharedRuntimePropertyValue.CloseValiditySpanDueToModificationInLive(invalidationLevel, runtimePropertyMultiplexor, currentGeneration, isStreaming,
																				runtimePropertyValueOverride, out triggersToTearDown, out runtimeAttachedSubTree, 
																				out firstValidGeneration, out invalidated, out invalidatedIfStreamingIsIgnored);
		}
	}
}
