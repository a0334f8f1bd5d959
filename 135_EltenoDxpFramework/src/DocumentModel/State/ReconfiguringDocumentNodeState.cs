using System;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    /// <summary>
    /// The reconfiguring document node state.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ReconfiguringDocumentNodeState : ReconfiguringNodeState
    {
        #region Main Members
        /// <summary>
        /// Treated as immutable: adding or removing a child replaces the array, so an array already
        /// handed to ForEachChild or to a successor state is not changed underneath it.
        /// </summary>
        IDocumentNodeChild[] children;

        /// <summary>
        /// Constructs a new reconfiguring document node state where the given owner owns the node.
        /// </summary>
        /// <param name="owner">The owner of the node.</param>
        /// <param name="children">The children of this node.</param>
        /// <param name="eventTriggers">The event triggers.</param>
        /// <param name="crossReferencesThatReferenceMe">Cross references that references this node.</param>
        public ReconfiguringDocumentNodeState(
            IDocumentNodeOwner owner,
            IDocumentNodeChild[] children,
            EventTriggers eventTriggers,
            List<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe) : base(owner)
        {
            // The array, triggers and list are kept by reference and passed on unchanged to the
            // attached or detached state, so the successor shares them with this state.
            this.children = children;
            this.eventTriggers = eventTriggers;
            this.crossReferencesThatReferenceMe = crossReferencesThatReferenceMe;
        }

        #endregion

        #region NodeState Members
        #region AsSomething

        /// <summary>
        /// Gets itself.
        /// </summary>
        public override ReconfiguringDocumentNodeState AsReconfiguringDocumentNodeState => this;

        #endregion

        #region NodeType
        /// <summary>
        /// Gets the type of the node for which this is the node state or the most basic type if all node states
        /// have the same type.
        /// </summary>
        public override Type NodeType => typeof(DocumentNode);
        #endregion

        #region StateHandling

        /// <summary>
        /// Creates a node state that represents this node state when its node is attached.
        /// </summary>
        /// <returns>A node state that represents this node state when its node is attached.</returns>
        public override NodeState CreateAttachedNodeState() =>
            new AttachedDocumentNodeState(
                Owner,
                children,
                eventTriggers,
                crossReferencesThatReferenceMe);

        /// <summary>
        /// Creates a node state that represents this node state when its node is detached.
        /// </summary>
        public override NodeState CreateDetachedNodeState() =>
            new DetachedDocumentNodeState(
                Owner,
                children,
                eventTriggers,
                crossReferencesThatReferenceMe);

        #endregion

        #region ForEachChild

        /// <summary>
        /// Iterates over the children of this node.
        /// </summary>
        public override void ForEachChild(Action<IDocumentNodeChild> action)
        {
            ForEachChild(children, action);
        }

        #endregion

        #region AddChild/RemoveChild

        /// <summary>
        /// Adds a child to this node.
        /// </summary>
        public override void AddChild(IDocumentNodeChild child)
        {
            // Copies the array for each add, O(n) per call; adding the same child twice stores it
            // twice.
            var childList = new List<IDocumentNodeChild>(children);
            childList.Add(child);
            children = childList.ToArray();
        }

        /// <summary>
        /// Removes a child from this node.
        /// </summary>
        public override void RemoveChild(IDocumentNodeChild child)
        {
            // Removes every occurrence, by reference comparison; removing a child that is not
            // present leaves the contents unchanged but still replaces the array.
            var newChildren = ((IEnumerable<IDocumentNodeChild>) children).Where(c => child != c).ToArray();
            children = newChildren;
        }
        #endregion

        #region EventTriggers
        /// <summary>
        /// Gets the event triggers in the node.
        /// </summary>
        public override EventTriggers EventTriggers
        {
            get
            {
                // Created on first read, so the successor state is given null unless something
                // asked for the triggers during reconfiguration.
                if (eventTriggers == null)
                {
                    eventTriggers = new EventTriggers();
                }
                return eventTriggers;
            }
        }
        #endregion
        #region CrossReferenceHandling

        List<IUndoableNodeBaseCrossReference> crossReferencesThatReferenceMe;
        EventTriggers eventTriggers;

        /// <summary>
        /// Gets the list of cross references that point at this node. If <c>create</c> is 
        /// <c>true</c> the list will be created if needed.
        /// </summary>
        protected override IList<IUndoableNodeBaseCrossReference> GetCrossReferenceList(bool create)
        {
            // Allocated only when asked to create; a read with create false leaves it null, which
            // the successor states also receive.
            if (create && crossReferencesThatReferenceMe == null)
            {
                crossReferencesThatReferenceMe = new List<IUndoableNodeBaseCrossReference>();
            }
            return crossReferencesThatReferenceMe;
        }

        /// <summary>
        /// Setting the field back to null is what makes
        /// ValidateNoBackwardsPointersToCrossReferences pass once every pointer has been removed.
        /// </summary>
        protected override void ClearCrossReferenceList() => crossReferencesThatReferenceMe = null;

        #endregion
        #endregion
    }
}
