/*
 * Attached state for a general undoable node, keeping a ValiditySpan and a Changed flag rather
 * than a typed value. It is built either from an owner with no validity span, or from a shared
 * state, in which case the span is obtained through the SharedComponentFactory. It converts to
 * detached or shared states, counting each transition out of attached.
 */
using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class AttachedUndoableNodeState : AttachedNodeState
    {
        #region constructors

        public AttachedUndoableNodeState(IDocumentNodeOwner owner)
            : base(owner)
        {
            // Starts without a span; it is supplied later through the ValiditySpan setter or
            // RestoreValiditySpan.
            this.validitySpan = null;
        }

        public AttachedUndoableNodeState(SharedUndoableNodeState sharedUndoableNodeState, SharedComponentFactory sharedComponentFactory)
            : base(sharedUndoableNodeState, sharedComponentFactory)
        {
            // The span is assigned inside the callback given to Get along with the master
            // document's span, so the field is set whenever the factory invokes that callback, not
            // by a direct assignment in this constructor.
            sharedComponentFactory.Get<ValiditySpan>(sharedUndoableNodeState.MasterDocumentValiditySpan, value => this.validitySpan = value);
        }
        #endregion

        #region implement IUndoableNodeState

        #region properties
        public override AttachedUndoableNodeState AsAttachedUndoableNodeState
        {
            get { return this; }
        }

        public override Type NodeType
        {
            get { return typeof(UndoableNode); }
        }
        #endregion

        #region methods
        public override NodeState CreateDetachedNodeState()
        {           
            CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromAttached();
            // Only Owner is passed on, so neither the validity span nor the Changed flag is
            // carried into the detached state.
            return new DetachedUndoableNodeState(this.Owner);
        }

        public override NodeState CreateSharedNodeState(SharedComponentFactory sharedComponentFactory)
        {            
            CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromAttached();
            return new SharedUndoableNodeState(this, sharedComponentFactory);
        }

        public override ValiditySpan ValiditySpan
        {
            get { return validitySpan; }
            set { validitySpan = value; }
        }

        /// <summary>
        /// Writes the same field as the ValiditySpan setter.
        /// </summary>
        public override void RestoreValiditySpan(ValiditySpan validitySpan)
        {
            this.validitySpan = validitySpan;
        }

        public override bool Changed
        {
            get { return changed; }
            set { changed = value; }
        }

        public override void LimitGenerationUsedByRuntimeProperty()
        {
            // Checks that the current thread may start a transaction before the span's generations
            // are limited, so the span is only touched after that check has run.
            SessionOverrides.CurrentOverrides.CommandHistory.ValidateCurrentThreadMayStartTransaction();
            ValiditySpan.LimitGenerationsUsedByRuntimeProperty();
        }

        #endregion

        #endregion

        #region fields

        private ValiditySpan validitySpan;
        private bool changed;

        #endregion
    }
}
