/*
 * Disposed state of an undoable property, one instance per T. Reading or writing the value or the
 * trigger manager throws, and so does asking for a keyed collection listener.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class DisposedUndoablePropertyNodeState<T> : DisposedUndoableNodeState, IUndoablePropertyNodeState<T>
	{
		private static readonly DisposedUndoablePropertyNodeState<T> Singleton = new DisposedUndoablePropertyNodeState<T>();

		private DisposedUndoablePropertyNodeState()
		{
		}

		public MutablePropertyTriggerManager<T> MutablePropertyTriggerManager
		{
			// Both accessors throw, so even assigning a value to a disposed property fails.
			get { throw InvalidOperation("MutablePropertyTriggerManager"); }
			set { throw InvalidOperation("MutablePropertyTriggerManager"); }
		}

		public T Value
		{
			get { throw InvalidOperation("Value"); }
			set { throw InvalidOperation("Value"); }
		}

		public static DisposedUndoablePropertyNodeState<T> Create()
		{
			return Singleton;
		}

		public IKeyedCollectionEntry<T> GetKeyedCollectionListener(UndoableProperty<T> undoableProperty)
		{
			// Throws the exception built by InvalidOperation for the given member name.
			throw InvalidOperation("KeyedCollectionListener");
		}
	}
}
