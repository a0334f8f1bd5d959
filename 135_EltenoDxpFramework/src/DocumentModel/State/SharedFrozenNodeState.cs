namespace Elteno.Dxp.Framework.DocumentModel.State
{
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Represents the state of a shareable document node after freeze and share. This node has an
	/// owner, but that owner might not be the same as the master document owner.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SharedFrozenNodeState : NodeState
	{
		/// <summary>
		/// The owner captured at share time becomes the master document owner, and it never changes
		/// afterwards. Owner changes made later go to the session overrides instead.
		/// </summary>
		public SharedFrozenNodeState(FrozenNodeState frozenNodeState)
		{
			this.owner = frozenNodeState.Owner;
		}
		
		public override InternalNodeState InternalNodeState
		{
			get { return InternalNodeState.SharedFrozen; }
		}

		/// <summary>
		/// Gets this state instance as a <see cref="SharedFrozenNodeState"/>.
		/// </summary>
		/// <wikisummary version="7.9">Gets this state instance as a <see cref="SharedFrozenNodeState"/>.</wikisummary>
		public override SharedFrozenNodeState AsSharedFrozenNodeState
		{
			get { return this; }
		}

		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedNodeState(this.Owner);
		}

		/// <summary>
		/// An owner of a frozen node is the node that should be seen by others as its owner. <para/>
		/// However, the owner may change during the lifetime of a shared frozen node. To handle that,
		/// please use the <see cref="MasterDocumentOwner"/> and <see cref="InternalOwner"/> 
		/// properties instead.
		/// </summary>
		public override IDocumentNodeOwner Owner
		{
			// Returns the session override when one exists, so it can differ from
			// MasterDocumentOwner.
			get { return this.InternalOwner; }
		}

		/// <summary>
		/// Gets the owner of the document node that this document node state describes. <para/>
		///
		/// The document node is the one owning the document node the state describes at document freeze time.
		/// Other operations, such as unshare, could detach it from its owner, but this property will still
		/// return the original owner.
		/// </summary>
		public IDocumentNodeOwner MasterDocumentOwner
		{
			get { return owner; }
		}

		/// <summary>
		/// Gets or sets the owner of the node described by this document node state instance.
		/// </summary>
		public IDocumentNodeOwner InternalOwner
		{
			get
			{
				IDocumentNodeOwner o;
				// The override lookup comes first, and the captured owner is only a fallback. An
				// override may also hold null, which means the node has no owner in this session.
				if (SessionOverrides.CurrentOverrides.TryGetOwner(this, out o))
				{
					return o;
				}

				return this.owner;
			}
			set
			{
				// Writes go only to the current session's overrides and never touch the shared
				// field. This leaves the state untouched for other documents that share it.
				SessionOverrides.CurrentOverrides.SetOwner(this, value);
			}
		}

		public override void AddOwner(IDocumentNodeOwner owner)
		{
			if (owner == null)
			{
				throw AttemptToAddNullOwner();
			}

			// Uses InternalOwner so that the add rules are checked against the owner seen by the
			// current session.
			if (this.InternalOwner == null)
			{
				this.InternalOwner = owner;
			}
			else
			{
				throw AttemptToAddOwnerToOwnedNode();
			}
		}

		public override void RemoveOwner(IDocumentNodeOwner owner)
		{
			if (this.InternalOwner == owner)
			{
				this.InternalOwner = null;
			}
			else
			{
				throw AttemptToRemoveNonOwner();
			}
		}

		public override void RemoveSessionOverrides()
		{
			// Dropping the override makes Owner fall back to MasterDocumentOwner.
			SessionOverrides.CurrentOverrides.RemoveOwner(this);
		}

		public virtual NodeState CreateFrozenNodeState(SharedComponentFactory sharedComponentFactory)
		{
			// Uses Owner, which includes any session override, rather than MasterDocumentOwner.
			return new FrozenNodeState(this.Owner);
		}

		private IDocumentNodeOwner owner;
	}
}
