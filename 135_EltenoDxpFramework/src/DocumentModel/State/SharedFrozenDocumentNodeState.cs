namespace Elteno.Dxp.Framework.DocumentModel.State
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;

	using Elteno.Dxp.Internal;

	/// <summary>
	/// Describes a shared frozen document node state. Contains no data that can not be shared
	/// between different document instances.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SharedFrozenDocumentNodeState : SharedFrozenNodeState
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SharedFrozenDocumentNodeState"/> class.
		/// </summary>
		/// <param name="frozenDocumentNodeState">State to wrap</param>
		/// <param name="crossReferencesThatReferenceMe"> A list over cross references that points to this node.
		///	This parameter is used to make sure that all cross-refs referred to by the frozen
		/// document node state are also shared. </param>
		public SharedFrozenDocumentNodeState(FrozenDocumentNodeState frozenDocumentNodeState, List<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe, SharedComponentFactory sharedComponentFactory)
			: base(frozenDocumentNodeState)
		{
			// Get all the children from the node and replace every child that is a 
			// sharable component with its shared version.
			var children = new List<IDocumentNodeChild>();

			// The children are copied into a new array, so the shared state never aliases the
			// frozen state's array.
			frozenDocumentNodeState.ForEachChild(children.Add);
			this.children = children.ToArray();

			// Each shareable child is replaced, by index, with what the factory provides. The
			// setter captures a copy of the index so each callback writes its own slot. The
			// callback may run later than this loop.
			for (int i = 0; i < this.children.Length; i++)
			{
				var child = this.children[i] as ISharedComponent;
				if (child != null)
				{
					int index = i;
					sharedComponentFactory.Get(
						child,
						value => this.children[index] = (IDocumentNodeChild)value);
				}
			}

			if (crossReferencesThatReferenceMe != null)
			{
				// The list is wrapped read-only but not copied, so changes to the source list
				// remain visible through it. Per-session changes go to the session overrides.
				this.crossReferencesThatReferenceMe = new ReadOnlyCollection<IUndoableNodeBaseCrossReference>(crossReferencesThatReferenceMe);
			}
			else
			{
				this.crossReferencesThatReferenceMe = null;
			}
		}

		public override Type NodeType
		{
			get { return typeof(Elteno.Dxp.Framework.DocumentModel.DocumentNode); }
		}

		public override NodeState CreateDetachedNodeState()
		{
			IList<IUndoableNodeBaseCrossReference> crossRefs;

			// A session override takes precedence and is consumed here, so it does not outlive the
			// detach.
			if (SessionOverrides.CurrentOverrides.TryGetCrossReferencesThatReferenceMe(this, out crossRefs))
			{
				SessionOverrides.CurrentOverrides.RemoveCrossReferencesThatReferenceMe(this);
			}
			else
			{
				crossRefs = this.crossReferencesThatReferenceMe;
			}

			List<IUndoableNodeBaseCrossReference> crossRefDest = null;
			if (crossRefs != null)
			{
				// The detached state gets its own mutable copy, and a null list stays null.
				crossRefDest = new List<IUndoableNodeBaseCrossReference>(crossRefs);
			}

			return new DetachedDocumentNodeState(this.Owner, this.children, null, crossRefDest);
		}

		/// <summary>
		/// Creates frozen node state.
		/// </summary>
		/// <returns>The frozen node state.</returns>
		public override NodeState CreateFrozenNodeState(SharedComponentFactory sharedComponentFactory)
		{
			// Passes the session override when there is one, so changes made in this
			// session are carried into the unshared state.
			return new FrozenDocumentNodeState(this, this.GetCrossReferenceList(false), sharedComponentFactory);
		}

		public override void ForEachChild(Action<IDocumentNodeChild> action)
		{
			NodeState.ForEachChild(children, action);
		}

		/// <summary>
		/// With no shared list, removing the override is enough to make the lookup return null.
		/// With a shared list, an explicit null override is needed to hide it.
		/// </summary>
		protected override void ClearCrossReferenceList()
		{
			if (this.crossReferencesThatReferenceMe == null)
			{
				SessionOverrides.CurrentOverrides.RemoveCrossReferencesThatReferenceMe(this);
			}
			else
			{
				SessionOverrides.CurrentOverrides.SetCrossReferencesThatReferenceMe(this, null);
			}
		}

		protected override IList<IUndoableNodeBaseCrossReference> GetCrossReferenceList(bool create)
		{
			IList<IUndoableNodeBaseCrossReference> links;
			
			// The session override wins even when it is null. That is how ClearCrossReferenceList
			// hides the shared list.
			if (SessionOverrides.CurrentOverrides.TryGetCrossReferencesThatReferenceMe(this, out links))
			{
				if (create && links == null)
				{
					links = new List<IUndoableNodeBaseCrossReference>();
					SessionOverrides.CurrentOverrides.SetCrossReferencesThatReferenceMe(this, links);
				}

				return links;
			}
			else
			{
				if (create)
				{
					// Copy-on-write: the first request with create set copies the shared
					// references into a new list that belongs to the session, leaving the shared
					// list untouched.
					links = new List<IUndoableNodeBaseCrossReference>();
					SessionOverrides.CurrentOverrides.SetCrossReferencesThatReferenceMe(this, links);

					if (this.crossReferencesThatReferenceMe != null)
					{
						foreach (var reference in this.crossReferencesThatReferenceMe)
						{
							links.Add(reference);
						}
					}
					return links;
				}
				
				return this.crossReferencesThatReferenceMe;
			}
		}

		/// <summary>
		/// Removes both the owner override and the cross-reference override.
		/// </summary>
		public override void RemoveSessionOverrides()
		{
			base.RemoveSessionOverrides();

			SessionOverrides.CurrentOverrides.RemoveCrossReferencesThatReferenceMe(this);
		}

		private readonly IDocumentNodeChild[] children;
		private IList<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe;
	}
}
