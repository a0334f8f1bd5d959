/*
 * Shared form of a runtime-attached document node. It captures the children, the event triggers
 * and the list of cross references that point at this node, and keeps changes made in a session in
 * SessionOverrides.CurrentOverrides. Children and event triggers that are shared components are
 * resolved through factory callbacks. When the shared event triggers or cross-reference list is
 * null, each session gets its own, created only when a caller asks for one. Converting back to
 * runtime-attached passes the master cross references, not the session's.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
    internal class SharedRuntimeAttachedDocumentNodeState : SharedRuntimeAttachedNodeState
    {
        /// <summary>
        /// The length is fixed at construction; factory callbacks may replace individual slots.
        /// </summary>
        private readonly IDocumentNodeChild[] children;
        private readonly IList<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe;
        private EventTriggers eventTriggers;



        public SharedRuntimeAttachedDocumentNodeState(RuntimeAttachedDocumentNodeState runtimeAttachedDocumentNodeState, IList<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe, SharedComponentFactory sharedComponentFactory) : base(runtimeAttachedDocumentNodeState, sharedComponentFactory)
        {
			sharedComponentFactory.Get(runtimeAttachedDocumentNodeState.EventTriggers, value => eventTriggers = value);
			
			List<IDocumentNodeChild> children = new List<IDocumentNodeChild>();
            // Children are kept in the order the source state visits them.
            runtimeAttachedDocumentNodeState.ForEachChild(children.Add);
			this.children = children.ToArray();
            for (int i = 0; i < this.children.Length; i++)
            {
                ISharedComponent sharedChild = this.children[i] as ISharedComponent;

                if (sharedChild != null)
                {
                    // Gives each closure its own copy of the index, as the loop variable is shared
                    // by all iterations.
                    int index = i;

                    sharedComponentFactory.Get(sharedChild, value => this.children[index] = (IDocumentNodeChild)value);
                }
            }

            // Null stays null, so "no shared list" stays distinct from an empty list;
            // GetCrossReferenceList and ClearCrossReferenceList branch on this.
            if (crossReferencesThatReferenceMe == null)
            {
                this.crossReferencesThatReferenceMe = null;
            }
            else
            {
                // ReadOnlyCollection wraps the caller's list without copying it, so later changes
                // to that list show through this field.
                this.crossReferencesThatReferenceMe = new ReadOnlyCollection<IUndoableNodeBaseCrossReference>(crossReferencesThatReferenceMe);
            }
        }



        public IList<IUndoableNodeBaseCrossReference> MasterDocumentCrossReferencesThatReferenceMe
        {
            get { return crossReferencesThatReferenceMe; }
        }



		public override EventTriggers EventTriggers
		{
			get
			{
				// With no shared triggers, each session gets its own EventTriggers, created on the
				// first read and stored as an override.
				if (eventTriggers == null)
				{
                    EventTriggers eventTriggers;

                    if (!SessionOverrides.CurrentOverrides.TryGetEventTriggers(this, out eventTriggers))
                    {
                        eventTriggers = new EventTriggers();
                        SessionOverrides.CurrentOverrides.SetEventTriggers(this, eventTriggers);
                    }
                    return eventTriggers;
				}
				else
				{
					return eventTriggers;
				}
			}
        }
        public override bool HasEventTriggers
        {
            get
            {
                EventTriggers _;

                // Unlike EventTriggers, this check never creates a per-session instance.
                return eventTriggers != null || SessionOverrides.CurrentOverrides.TryGetEventTriggers(this, out _);
            }
        }



		public override Type NodeType
		{
			get { return typeof(DocumentNode); }
		}



        public override NodeState CreateDisposedNodeState()
        {
            IList<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe;

            // Any cross-reference override for the current session is removed before the disposed
            // state is returned.
            if (SessionOverrides.CurrentOverrides.TryGetCrossReferencesThatReferenceMe(this, out crossReferencesThatReferenceMe))
            {
                SessionOverrides.CurrentOverrides.RemoveCrossReferencesThatReferenceMe(this);
            }
            else
            {
                crossReferencesThatReferenceMe = this.crossReferencesThatReferenceMe;
            }
            return DisposedDocumentNodeState.Create();
        }



        public override NodeState CreateRuntimeAttachedNodeState(SharedComponentFactory sharedComponentFactory)
        {
            return new RuntimeAttachedDocumentNodeState(this, MasterDocumentCrossReferencesThatReferenceMe, sharedComponentFactory);
        }



        public override void ForEachChild(Action<IDocumentNodeChild> action)
        {
            ForEachChild(children, action);
        }



        public override void ValidateNoEventTriggers(DocumentNode documentNode)
        {
            // Checks the session's triggers only if it already has some, without creating them.
            if (eventTriggers == null)
			{
                EventTriggers eventTriggers;

                if (SessionOverrides.CurrentOverrides.TryGetEventTriggers(this, out eventTriggers))
                {
                    eventTriggers.ValidateNoEventTriggers(documentNode);
                }
            }
			else
			{
				eventTriggers.ValidateNoEventTriggers(documentNode);
			}
        }



		protected override void ClearCrossReferenceList()
		{
			// With no master list, removing the override is enough; with a master list, an
			// explicit null override is needed to hide it, because removing the entry would fall
			// back to the master list.
			if (this.crossReferencesThatReferenceMe == null)
			{
				SessionOverrides.CurrentOverrides.RemoveCrossReferencesThatReferenceMe(this);
			}
			else
			{
				SessionOverrides.CurrentOverrides.SetCrossReferencesThatReferenceMe(this, null);
			}
		}



		/// <summary>
		/// Example: with master [r1] and no override, create=true stores and returns a new list
		/// [r1] for the session, while create=false returns the read-only master list; after
		/// ClearCrossReferenceList, create=true gives a new empty list.
		/// </summary>
		protected override IList<IUndoableNodeBaseCrossReference> GetCrossReferenceList(bool create)
		{
            IList<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe;

            if (SessionOverrides.CurrentOverrides.TryGetCrossReferencesThatReferenceMe(this, out crossReferencesThatReferenceMe))
            {
                if (create && crossReferencesThatReferenceMe == null)
                {
                    crossReferencesThatReferenceMe = new List<IUndoableNodeBaseCrossReference>();
                    SessionOverrides.CurrentOverrides.SetCrossReferencesThatReferenceMe(this, crossReferencesThatReferenceMe);
                }
                return crossReferencesThatReferenceMe;
            }
            else if (create)
            {
                crossReferencesThatReferenceMe = new List<IUndoableNodeBaseCrossReference>();

                // The new list is registered before it is filled; since it is the same object, the
                // entries added next are visible through the override.
                SessionOverrides.CurrentOverrides.SetCrossReferencesThatReferenceMe(this, crossReferencesThatReferenceMe);
                if (this.crossReferencesThatReferenceMe != null)
                {
                    foreach (var x in this.crossReferencesThatReferenceMe)
                    {
                        crossReferencesThatReferenceMe.Add(x);
                    }
                }
                return crossReferencesThatReferenceMe;
            }
            else
            {
                return this.crossReferencesThatReferenceMe;
            }
		}
	}
}
