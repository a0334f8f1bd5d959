/*
 * Keeps the children of a document node inside a snapshot in a fixed-size array. A fresh snapshot
 * allocates one empty slot per expected child and fills the slots through AddChild. The copy built
 * from a shared snapshot state takes over the master children and swaps each shared component for
 * its counterpart from the factory.
 */
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;

    [DoNotUseOutsideAssembly]
    internal class SnapshotDocumentNodeState : SnapshotNodeState
    {
        private IDocumentNodeChild[] children;

        public SnapshotDocumentNodeState(int generation, int childCount) : base(generation)
        {
            children = new IDocumentNodeChild[childCount];
        }

        public SnapshotDocumentNodeState(SharedSnapshotDocumentNodeState sharedSnapshotDocumentNodeState, SharedComponentFactory sharedComponentFactory) : 
            base(sharedSnapshotDocumentNodeState)
        {
            // The children are copied into a new array, so later slot replacements never write
            // into the master children.
            children = new List<IDocumentNodeChild>(sharedSnapshotDocumentNodeState.MasterDocumentChildren).ToArray();

            for (int i = 0; i < children.Length; i++)
            {
                if (children[i] is ISharedComponent sharedComponent)
                {
                    // The loop variable is copied because a for-loop has a single variable for all
                    // iterations; a callback capturing i would see its final value instead of this
                    // slot's index.
                    int index = i;
                    sharedComponentFactory.Get<ISharedComponent>(sharedComponent, delegate(ISharedComponent value)
                    {
                        children[index] = (IDocumentNodeChild)value;
                    });
                }
            }
        }
        
        public override Type NodeType
        {
            get { return typeof(DocumentNode); }
        }

        public override NodeState CreateDisposedNodeState()
        {
            return DisposedDocumentNodeState.Create();
        }

        public override NodeState CreateSharedSnapshotNodeState(SharedComponentFactory sharedComponentFactory)
        {
            return new SharedSnapshotDocumentNodeState(this, sharedComponentFactory);
        }

        public override void ForEachChild(Action<IDocumentNodeChild> action)
        {
            ForEachChild(children, action);
        }

        public override void AddChild(IDocumentNodeChild child)
        {
            for (int i = 0; i < children.Length; i++)
            {
                // Fills the first empty slot. With childCount 2, a third call finds no null slot
                // and throws.
                if (children[i] == null)
                {
                    children[i] = child;
                    return;
                }
            }

            throw ExceptionHelper.InvalidOperation("Child count mismatch when creating snapshot.");
        }

        public override void AddNullValueToChildren(NullableUndoablePropertyNullValue nullValue)
        {
            // The helper may hand back a different array through the out parameter, and that array
            // replaces the field.
            nullValue.AddToChildren(children, out children);
        }
    }
}
