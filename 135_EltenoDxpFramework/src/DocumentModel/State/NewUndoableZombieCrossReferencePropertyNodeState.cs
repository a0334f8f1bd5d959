using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	/// <summary>
	/// Node state for IUndoableZombieCrossReferencePropertyNode in a new state.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class NewUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie> : NewUndoableCrossReferencePropertyNodeState<TNode>, IUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>
		where TNode : DocumentNode
	{
		/// <summary>
		/// Initializes an instance of the NewUndoableZombieCrossReferencePropertyNodeState class.
		/// </summary>
		public NewUndoableZombieCrossReferencePropertyNodeState()
		{
		}

		/// <summary>
		/// Should not have valid value.
		/// </summary>
		public TZombie SnapshotZombie
		{
			// Like the other configuring states, this one keeps the zombie only in ZombieHolder;
			// SnapshotZombie always throws.
			get { throw ExceptionHelper.InvalidOperation("Attempt to get SnapshotZombie from node in state {0}.", InternalNodeState); }
			set { throw ExceptionHelper.InvalidOperation("Attempt to set SnapshotZombie from node in state {0}.", InternalNodeState); }
		}

		/// <summary>
		/// Starts as null and stays null until a caller assigns a holder; the next state copies it
		/// as is.
		/// </summary>
		public ZombieHolder<TNode, TZombie> ZombieHolder { get; set; }

		/// <summary>
		/// Creates an attached node state for this node state.
		/// </summary>
		public override NodeState CreateAttachedNodeState()
		{
			return new AttachedUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>(Owner, this);
		}

		/// <summary>
		/// Creates an ConfiguringForRuntimeAttach node state for this node state.
		/// </summary>
		public override NodeState CreateConfiguringForRuntimeAttachNodeState()
		{
			return new ConfiguringForRuntimeAttachUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>(Owner, this);
		}
		
		/// <summary>
		/// Creates an Configuring node state for this node state.
		/// </summary>
		public override NodeState CreateConfiguringNodeState()
		{
			return new ConfiguringUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>(Owner, this);
		}

		/// <summary>
		/// Creates a new detached node state for this node state.
		/// </summary>
		/// <returns></returns>
		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>(Owner, this);
		}

		/// <summary>
		/// Creates a new frozen node state for this node state.
		/// </summary>
		public override NodeState CreateFrozenNodeState()
		{
			return new FrozenUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>(Owner, this);
		}

		/// <summary>
		/// Creates a ReconfiguringNodeState
		/// </summary>
		public override NodeState CreateReconfiguringNodeState()
		{
			return new ReconfiguringUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>(Owner, this);
		}
	}
}
