/*
 * Holds a document node's state shared between sessions. The fields keep the common children,
 * triggers, event manager and cross references, while each session's changes live in
 * SessionOverrides.CurrentOverrides, keyed by this instance. Reads prefer the session's override
 * and fall back to the fields, and writes store replacement arrays or lists in the overrides. The
 * node converts to an attached state through the factory, or to a detached state that carries the
 * session's view. RemoveSessionOverrides drops this node's overrides and passes the call on to its
 * shared event manager, triggers and children.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssembly]
    internal class SharedDocumentNodeState : SharedNodeState
    {
        /// <summary>
        /// Base child array; after construction, session edits are stored as replacement arrays,
        /// see Children.
        /// </summary>
        private readonly IDocumentNodeChild[] children;
        /// <summary>
        /// Read-only view over the list given to the constructor; sessions copy it before changing
        /// it, see GetCrossReferenceList.
        /// </summary>
        private readonly IList<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe;
        /// <summary>
        /// Null when the attached state had no triggers; sessions then get their own through the
        /// EventTriggers getter.
        /// </summary>
        private EventTriggers eventTriggers;
        private InternalEventManager internalEventManager;

        public SharedDocumentNodeState(AttachedDocumentNodeState attachedDocumentNodeState, IList<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe, SharedComponentFactory sharedComponentFactory)
            :base(attachedDocumentNodeState, sharedComponentFactory)
        {
            sharedComponentFactory.Get(attachedDocumentNodeState.InternalEventManager, value => internalEventManager = value);
            // Triggers are requested only when the attached state reports some; otherwise the
            // field stays null.
            if (attachedDocumentNodeState.HasEventTriggers)
            {
                sharedComponentFactory.Get(attachedDocumentNodeState.EventTriggers, value => eventTriggers = value);                
            }
            else
            {
                this.eventTriggers = null;
            }
            List<IDocumentNodeChild> list = new List<IDocumentNodeChild>();
            attachedDocumentNodeState.ForEachChild(list.Add);
            children = list.ToArray();

            for (int i = 0; i < this.Children.Length; i++)
            {
                ISharedComponent childComponent = this.Children[i] as ISharedComponent;
                if (childComponent != null)
                {
                    int index = i;
                    // Element assignment goes through the Children getter, so it writes into the
                    // session's override array if one exists, otherwise into the children field.
                    sharedComponentFactory.Get(childComponent, value => this.Children[index] = (IDocumentNodeChild)value);
                }
            }

            if (crossReferencesThatReferenceMe != null)
            {
                // ReadOnlyCollection wraps the given list rather than copying it.
                this.crossReferencesThatReferenceMe = new ReadOnlyCollection<IUndoableNodeBaseCrossReference>(crossReferencesThatReferenceMe);
            }
            else
            {
                this.crossReferencesThatReferenceMe = null;
            }
        }

        public override EventTriggers EventTriggers
        {
            get
            {
                // Without shared triggers each session gets its own set, created on first read and
                // kept in the overrides, so the result is never null.
                if (this.eventTriggers == null)
                {
                    EventTriggers localEventTriggers;
                    if (SessionOverrides.CurrentOverrides.TryGetEventTriggers(this, out localEventTriggers))
	                {
                        return localEventTriggers;
	                }

                    localEventTriggers = new EventTriggers();
                    SessionOverrides.CurrentOverrides.SetEventTriggers(this, localEventTriggers);
                    return localEventTriggers;
                }

                return this.eventTriggers;
            }
        }

        public override bool HasEventTriggers
        {
            get
            {
                EventTriggers unused;
                // Checks both places without creating triggers.
                return this.eventTriggers != null || SessionOverrides.CurrentOverrides.TryGetEventTriggers(this, out unused);
            }
        }

        public InternalEventManager InternalEventManager
        {
            get { return this.internalEventManager; }
        }

        public override Type NodeType
        {
            get { return typeof(DocumentNode); }
        }

        private IDocumentNodeChild[] Children
        {
            get
            {
                IDocumentNodeChild[] sessionChildren;
                // A session override replaces the whole array.
                if (SessionOverrides.CurrentOverrides.TryGetChildren(this, out sessionChildren))
                {
                    return sessionChildren;
                }

                return this.children;
            }
            set
            {
                // Stores the array only in the session's overrides; the children field keeps the
                // shared array.
                SessionOverrides.CurrentOverrides.SetChildren(this, value);
            }
        }

        public override NodeState CreateAttachedNodeState(SharedComponentFactory sharedComponentFactory)
        {
            CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromShared();
            // Passes the base fields, not the session's overrides, for children, triggers and
            // cross references.
            var state = new AttachedDocumentNodeState(this, this.internalEventManager, this.eventTriggers, children, crossReferencesThatReferenceMe, sharedComponentFactory);
            return state;
        }

        public override NodeState CreateDetachedNodeState()
        {
            IList<IUndoableNodeBaseCrossReference> crossReferences;
            // A session's cross-reference list takes precedence and is removed from the session as
            // it is taken over; otherwise the base list is used.
            if (SessionOverrides.CurrentOverrides.TryGetCrossReferencesThatReferenceMe(this, out crossReferences))
            {
                SessionOverrides.CurrentOverrides.RemoveCrossReferencesThatReferenceMe(this);
            }
            else
            {
                crossReferences = this.crossReferencesThatReferenceMe;
            }

            List<IUndoableNodeBaseCrossReference> list = null;
            if (crossReferences != null)
            {
                // Copied so the detached state owns its list; null stays null.
                list = new List<IUndoableNodeBaseCrossReference>(crossReferences);
            }
            // Children and EventTriggers reflect the current session, and that getter creates
            // triggers if none exist, so the detached state gets a non-null set.
            return new DetachedDocumentNodeState(this.Owner, this.Children, this.EventTriggers, list);
        }

        public override void ForEachChild(Action<IDocumentNodeChild> action)
        {
            ForEachChild(this.Children, action);
        }

        public override void AddChild(IDocumentNodeChild child)
        {
            // Copy-on-write: a new array is built and stored as this session's override, so other
            // sessions keep the old array.
            var children = new List<IDocumentNodeChild>(this.Children);
            children.Add(child);
            this.Children = children.ToArray();
        }

        public override void RemoveChild(IDocumentNodeChild child)
        {
            // Drops every reference-equal occurrence of child; an absent child still stores an
            // unchanged copy as the override.
            IDocumentNodeChild[] children = this.Children.Where(c => !ReferenceEquals(child, c)).ToArray();
            this.Children = children;
        }

        public override InternalEventManager GetInternalEventManager()
        {
            return this.InternalEventManager;
        }

        public override void RemoveSessionOverrides()
        {
            base.RemoveSessionOverrides();
            // Cross references, event manager, triggers and children are cleared after the base
            // overrides.
            SessionOverrides.CurrentOverrides.RemoveCrossReferencesThatReferenceMe(this);
			if (this.internalEventManager != null)
			{
				((ISharedComponent)this.internalEventManager).RemoveSessionOverrides();
			}
            // Shared triggers clear their own overrides; without them the session-created set is
            // dropped.
            if (this.eventTriggers != null)
            {
                ((ISharedComponent)this.eventTriggers).RemoveSessionOverrides();
            }
            else
            {
                SessionOverrides.CurrentOverrides.RemoveEventTriggers(this);
            }
            // Cleared before the loop, so the loop walks the base children, not the session's
            // array.
            SessionOverrides.CurrentOverrides.RemoveChildrenOverrides(this);
            for (var i = 0; i < this.Children.Length; ++i)
            {
                ISharedComponent childComponent = this.Children[i] as ISharedComponent;
                if (childComponent != null)
                {
                    childComponent.RemoveSessionOverrides();
                }
            }
        }

        public override int GetDocumentNodeChildCount()
        {
            return this.Children.Length;
        }

        public override void TearDownEventHandlers()
        {
            if (internalEventManager != null)
      		{
      			internalEventManager.DetachEventHandlers();
      		}
        }

        public override void ValidateNoEventTriggers(DocumentNode documentNode)
        {
            // Validates whichever triggers exist without creating any.
            if (this.eventTriggers == null)
            {
                EventTriggers localEventTriggers;
                if (SessionOverrides.CurrentOverrides.TryGetEventTriggers(this, out localEventTriggers))
                {
                    localEventTriggers.ValidateNoEventTriggers(documentNode);
                }
            }
            else
            {
                this.eventTriggers.ValidateNoEventTriggers(documentNode);
            }
        }

        public override void AttachDocumentView(DocumentView documentView)
        {
			if (internalEventManager != null)
            {
                internalEventManager.AttachDocumentView(documentView);
            }
            // Only children that are ViewEventRelay instances receive the view.
            ForEachChild(child =>
                             {
                                 var viewEventRelay = child as ViewEventRelay;
                                 if (viewEventRelay != null)
                                 {
                                     viewEventRelay.AttachDocumentView(documentView);
                                 }
                             });
        }

        public override void DetachDocumentView(DocumentView documentView)
        {
			if (internalEventManager != null)
            {
                internalEventManager.DetachDocumentView(documentView);
            }
            ForEachChild(child =>
                             {
                                 var viewEventRelay = child as ViewEventRelay;
                                 if (viewEventRelay != null)
                                 {
                                     viewEventRelay.DetachDocumentView(documentView);
                                 }
                             });
        }

        protected override void ClearCrossReferenceList()
        {
            // With no base list, removing the override already yields null; otherwise an explicit
            // null override is needed to hide the base list.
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
            IList<IUndoableNodeBaseCrossReference> crossReferences;
            if (SessionOverrides.CurrentOverrides.TryGetCrossReferencesThatReferenceMe(this, out crossReferences))
            {
                // An existing override, even null, takes precedence; a null override left by a
                // clear gets a fresh empty list, not the base entries.
                if (create && crossReferences == null)
                {
                    crossReferences = new List<IUndoableNodeBaseCrossReference>();
                    SessionOverrides.CurrentOverrides.SetCrossReferencesThatReferenceMe(this, crossReferences);
                }
                return crossReferences;
            }

            if (create)
            {
                // First write in a session: a new list seeded with the base entries is stored as
                // the override, so the read-only base stays unchanged; base [a, b] gives a session
                // list [a, b], and adding c leaves the base at [a, b].
                crossReferences = new List<IUndoableNodeBaseCrossReference>();
                SessionOverrides.CurrentOverrides.SetCrossReferencesThatReferenceMe(this, crossReferences);
                if (this.crossReferencesThatReferenceMe != null)
                {
                    foreach (var item in this.crossReferencesThatReferenceMe)
                    {
                        crossReferences.Add(item);
                    }
                }
                return crossReferences;
            }
            // Without create, a session with no override sees the read-only base list, which may
            // be null.
            return this.crossReferencesThatReferenceMe;
        }
    }
}
