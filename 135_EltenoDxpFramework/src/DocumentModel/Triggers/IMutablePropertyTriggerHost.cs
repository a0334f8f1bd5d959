/*
 * Shared component holding triggers of a mutable reference property, registered as target and
 * declarer pairs in three kinds: internal event handlers, external event handlers and thread-safe
 * invalidation targets. Each Add has a matching Remove taking the same pair.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel.State;

namespace Elteno.Dxp.Framework.DocumentModel.Triggers
{
	[DoNotUseOutsideAssembly]
	interface IMutablePropertyTriggerHost<T> : ISharedComponent
	{
		void AddInternal(InternalEventHandlerConnection target, ReferenceTriggerDeclarer<T> declarer);

		void RemoveInternal(InternalEventHandlerConnection target, ReferenceTriggerDeclarer<T> declarer);

		void AddExternal(ExternalEventHandlerConnection target, ReferenceTriggerDeclarer<T> declarer);

		void RemoveExternal(ExternalEventHandlerConnection target, ReferenceTriggerDeclarer<T> declarer);

		void AddInvalidation(IThreadSafeInvalidationTarget target, ReferenceTriggerDeclarer<T> declarer);

		void RemoveInvalidation(IThreadSafeInvalidationTarget target, ReferenceTriggerDeclarer<T> declarer);
	}
}
