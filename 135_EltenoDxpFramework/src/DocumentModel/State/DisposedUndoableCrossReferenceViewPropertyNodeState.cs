/*
 * Disposed state of a cross-reference view property, with one shared instance for each T. Every
 * value read or write and every backwards-pointer change throws an exception naming the Disposed
 * state, so a disposed property can be neither used nor relinked.
 */
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class DisposedUndoableCrossReferenceViewPropertyNodeState<T> : DisposedNodeState,
		IUndoableCrossReferenceViewPropertyNodeState<T>
		where T : DocumentNode
	{
		/// <summary>
		/// Static fields of a generic class exist once per closed type, so each T gets its own
		/// instance.
		/// </summary>
		private static readonly DisposedUndoableCrossReferenceViewPropertyNodeState<T> Singleton =
			new DisposedUndoableCrossReferenceViewPropertyNodeState<T>();

		protected DisposedUndoableCrossReferenceViewPropertyNodeState()
		{
		}

		public static DisposedUndoableCrossReferenceViewPropertyNodeState<T> Create()
		{
			return Singleton;
		}

		public void AddBackwardsPointers(UndoableCrossReferenceViewProperty<T> property)
		{
			// The exception creator receives InternalNodeState so its message can report which
			// state refused the call.
			throw UndoableCrossReferenceViewPropertyExceptionCreator.AttemptToAddBackwardsPointers(InternalNodeState);
		}

		public T GetValue()
		{
			throw UndoableCrossReferenceViewPropertyExceptionCreator.AttemptToGetValue(InternalNodeState);
		}

		public T RawGetValue()
		{
			throw UndoableCrossReferenceViewPropertyExceptionCreator.AttemptToGetValue(InternalNodeState);
		}

		public void RemoveBackwardsPointers(UndoableCrossReferenceViewProperty<T> property)
		{
			throw UndoableCrossReferenceViewPropertyExceptionCreator.AttemptToRemoveBackwardsPointers(InternalNodeState);
		}

		public void SetValue(UndoableCrossReferenceViewProperty<T> node, T value, DocumentViewKey documentViewKey)
		{
			throw UndoableCrossReferenceViewPropertyExceptionCreator.AttemptToSetValue(InternalNodeState);
		}
	}
}
