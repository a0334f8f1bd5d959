/*
 * Keeps the state of an undoable node that is shared from a master document. The master validity
 * span sits in a field, but the ValiditySpan getter first asks the current session's overrides,
 * and its setter writes only there, so a change in one session never touches the master copy.
 * Changed is true just while such an override exists, and RestoreValiditySpan removes the override
 * again when the master instance is handed back.
 */
using System;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    using Elteno.Dxp.Framework.DocumentModel.Snapshots;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Diagnostics;

    [DoNotUseOutsideAssembly]
    internal class SharedUndoableNodeState : SharedNodeState
    {
        private ValiditySpan validitySpan;

        public SharedUndoableNodeState(AttachedUndoableNodeState attachedUndoableNodeState, SharedComponentFactory sharedComponentFactory) : base(attachedUndoableNodeState, sharedComponentFactory)
        {
            // The factory passes the shared counterpart of the attached state's span to the
            // callback, which stores it as the master span; no other line here writes the field.
            sharedComponentFactory.Get(attachedUndoableNodeState.ValiditySpan, delegate(ValiditySpan value)
            {
                validitySpan = value;
            });
        }

        public override SharedUndoableNodeState AsSharedUndoableNodeState
        {
            get { return this; }
        }

        public override bool Changed
        {
            get
            {
                // Only the presence of an override entry for this node counts, and the overridden
                // span itself is discarded; the setter ignores any assignment.
                if (SessionOverrides.CurrentOverrides.TryGetValiditySpan(this, out _))
                {
                    return true;
                }
                
                return false;
            }
            set { }
        }

        public override Type NodeType
        {
            get { return typeof(UndoableNode); }
        }

        public ValiditySpan MasterDocumentValiditySpan
        {
            get { return validitySpan; }
        }

        public override ValiditySpan ValiditySpan
        {
            get
            {
                if (SessionOverrides.CurrentOverrides.TryGetValiditySpan(this, out var overriddenValiditySpan))
                {
                    return overriddenValiditySpan;
                }
                return validitySpan;
            }

            set => SessionOverrides.CurrentOverrides.SetValiditySpan(this, value);
        }

        public override void RestoreValiditySpan(ValiditySpan validitySpan)
        {
            // Compared by reference: handing back the master instance drops the override, so
            // Changed turns false. Any other span, even an equal copy, is stored as an override.
            if (ReferenceEquals(this.validitySpan, validitySpan))
            {
                SessionOverrides.CurrentOverrides.RemoveValiditySpanEntry(this);
            }
            else
            {
                SessionOverrides.CurrentOverrides.SetValiditySpan(this, validitySpan);
            }
        }

        public override NodeState CreateDetachedNodeState()
        {
            return new DetachedUndoableNodeState(Owner);
        }

        public override NodeState CreateAttachedNodeState(SharedComponentFactory sharedComponentFactory)
        {
            CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromShared();
            return new AttachedUndoableNodeState(this, sharedComponentFactory);
        }

        public override void LimitGenerationUsedByRuntimeProperty()
        {
            // The thread check runs first. The limit then applies to the effective span, which is
            // the session override if there is one, else the master span.
            SessionOverrides.CurrentOverrides.CommandHistory.ValidateCurrentThreadMayStartTransaction();
            ValiditySpan.LimitGenerationsUsedByRuntimeProperty();
        }
    }
}
