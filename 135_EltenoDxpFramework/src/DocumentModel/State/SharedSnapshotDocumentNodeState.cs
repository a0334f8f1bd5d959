/*
 * Holds a document node's child list for a snapshot, copied once from a SnapshotDocumentNodeState
 * when the state is built. Children that are ISharedComponent are handed to the
 * SharedComponentFactory, whose callback writes the component it supplies back into the same array
 * slot. Reads go through Children, which prefers an array stored for this instance in the current
 * session overrides and falls back to the constructed array. The Children setter writes only to
 * that override map, so the constructed array keeps what the constructor and factory callbacks put
 * there.
 */
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class SharedSnapshotDocumentNodeState : SharedSnapshotNodeState
    {
        /// <summary>
        /// Built in the constructor; afterwards its slots are replaced only by the factory
        /// callbacks.
        /// </summary>
        private readonly IDocumentNodeChild[] children;

        public SharedSnapshotDocumentNodeState(SnapshotDocumentNodeState snapshotNodeState, SharedComponentFactory sharedComponentFactory)
            : base(snapshotNodeState)
        {
            List<IDocumentNodeChild> childrenList = new List<IDocumentNodeChild>();
            snapshotNodeState.ForEachChild(childrenList.Add);
            children = childrenList.ToArray();

            for (int i = 0; i < children.Length; i++)
            {
                ISharedComponent child = children[i] as ISharedComponent;
                if (child != null)
                {
                    // A for loop has one loop variable for all iterations, so the lambda captures
                    // this per-iteration copy; capturing i would make a callback that runs after
                    // the loop has moved on write to the wrong slot.
                    int index = i;
                    sharedComponentFactory.Get<ISharedComponent>(child, delegate(ISharedComponent value) { children[index] = (IDocumentNodeChild)value; });
                }
            }
        }

        /// <summary>
        /// Returns the constructed array directly and ignores any session override that Children
        /// would return.
        /// </summary>
        public IDocumentNodeChild[] MasterDocumentChildren
        {
            get { return children; }
        }

        public override Type NodeType
        {
            get { return typeof(DocumentNode); }
        }

        private IDocumentNodeChild[] Children
        {
            get
            {
                IDocumentNodeChild[] childrenOverride;
                if (SessionOverrides.CurrentOverrides.SnapshotDocumentNodeStateChildrenMapping.TryGetValue(this, out childrenOverride))
                {
                    return childrenOverride;
                }
                else
                {
                    return children;
                }
            }

            set
            {
                SessionOverrides.CurrentOverrides.SnapshotDocumentNodeStateChildrenMapping[this] = value;
            }
        }

        public override NodeState CreateDisposedNodeState()
        {
            return DisposedDocumentNodeState.Create();
        }

        public override SnapshotNodeState UnshareSnapshotNodeState(SharedComponentFactory sharedComponentFactory)
        {
            return new SnapshotDocumentNodeState(this, sharedComponentFactory);
        }

        public override void ForEachChild(Action<IDocumentNodeChild> action)
        {
            NodeState.ForEachChild(Children, action);
        }

        public override void AddNullValueToChildren(NullableUndoablePropertyNullValue nullValue)
        {
            IDocumentNodeChild[] childrenCopy;
            // AddToChildren hands back a new array instead of changing the one it reads, and the
            // setter stores it in the override map; so the first call copies the constructed array
            // and later calls build on the previous override.
            nullValue.AddToChildren(Children, out childrenCopy);
            Children = childrenCopy;
        }
    }
}
