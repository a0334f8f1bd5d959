/*
 * Disposed state of an undoable view property, one shared instance per T, which holds no values or
 * map. GetValue, RawGetValue and SetValue all throw an exception naming the Disposed state.
 */
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class DisposedUndoableViewPropertyNodeState<T> : DisposedNodeState, IUndoableViewPropertyNodeState<T>
	{
		private static readonly DisposedUndoableViewPropertyNodeState<T> Singleton = new DisposedUndoableViewPropertyNodeState<T>();

		/// <summary>
		/// Protected, with Create returning the single instance kept in Singleton.
		/// </summary>
		protected DisposedUndoableViewPropertyNodeState()
		{
		}

		public static DisposedUndoableViewPropertyNodeState<T> Create()
		{
			return Singleton;
		}

		public T GetValue()
		{
			throw UndoableViewPropertyExceptionCreator.AttemptToGetValue(InternalNodeState);
		}

		public T RawGetValue()
		{
			throw UndoableViewPropertyExceptionCreator.AttemptToGetValue(InternalNodeState);
		}

		public void SetValue(UndoableViewProperty<T> node, T value, DocumentViewKey documentViewKey)
		{
			throw UndoableViewPropertyExceptionCreator.AttemptToSetValue(InternalNodeState);
		}
	}
}
