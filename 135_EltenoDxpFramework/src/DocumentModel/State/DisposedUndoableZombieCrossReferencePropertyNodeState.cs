/*
 * Disposed state for a zombie cross-reference property, held as one shared instance per pair of
 * type arguments. It keeps no data of its own, so reading or writing the snapshot zombie or the
 * zombie holder always throws.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class DisposedUndoableZombieCrossReferencePropertyNodeState<TNode,TZombie> : DisposedUndoableCrossReferencePropertyNodeState<TNode>, IUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>
		where TNode : DocumentNode
	{
		//
		// shared instances
		//
		static readonly DisposedUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie> Singleton = new DisposedUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>();

		//
		// constructor
		//
		private DisposedUndoableZombieCrossReferencePropertyNodeState()
		{
		}


		public TZombie SnapshotZombie
		{
			get
			{
				throw InvalidOperation("SnapshotZombie");
			}
			set
			{
				throw InvalidOperation("SnapshotZombie");
			}
		}
		public ZombieHolder<TNode, TZombie> ZombieHolder
		{
			get
			{
				throw InvalidOperation("ZombieHolder");
			}
			set
			{
				throw InvalidOperation("ZombieHolder");
			}
		}

		/// <summary>
		/// Hides the base Create so callers get the zombie-typed singleton; the private constructor
		/// keeps it the only instance.
		/// </summary>
		public new static DisposedUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie> Create()
		{
			return Singleton;
		}
	}
}
