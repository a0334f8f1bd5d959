/*
 * Shared trigger target that is told when an invalidation trigger fires, with the level, the
 * reason and the changed property.
 */
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.Triggers
{
	[DoNotUseOutsideAssembly]
	interface IThreadSafeInvalidationTarget: ITriggerTarget, ISharedComponent
	{
		void OnInvalidationTriggerFired(InvalidationLevel invalidationLevel, InvalidationReason invalidationReason, ChangedProperty changedProperty);
	}
}
