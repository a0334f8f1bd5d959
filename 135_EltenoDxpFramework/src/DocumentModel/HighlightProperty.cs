/*
 * Holds a value of type T for a document node, with reads and writes governed by the node's
 * InternalNodeState. Unshared nodes keep the value in a wrapper object. Shared nodes read and
 * write per-session entries in SessionOverrides.CurrentOverrides, keyed by a random GUID id, and
 * fall back to the wrapper when no entry exists. Writes on attached or shared nodes run inside
 * CommandHistory.HighlightTransaction and enqueue a highlight event for the owning node.
 * Serialization always keeps the id, but keeps the value only for snapshot serialization.
 */
namespace Elteno.Dxp.Framework.DocumentModel
{
    using System;
    using System.Runtime.Serialization;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal.Utilities;

    [Serializable]
    internal sealed class HighlightProperty<T> : UndoableNode
    {
        /// <summary>
        /// The wrapper lets the node's field stay readonly while the value itself changes, and
        /// gives session overrides a mutable object to store.
        /// </summary>
        [Serializable]
        private class HighlightPropertyValueWrapper
        {
            public HighlightPropertyValueWrapper()
            {
                this.Value = default(T);
            }

            public T Value { get; set; }
        }

        private readonly HighlightPropertyValueWrapper value;
        private readonly string id;

        internal HighlightProperty( PropertyName propertyName )
            : base( propertyName )
        {
            this.value = new HighlightPropertyValueWrapper();
            // The id keys this node's entries in the session overrides. It is serialized, so a
            // deserialized node uses the same key.
            this.id = Guid.NewGuid().ToString();
        }

        private HighlightProperty( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
            // Outside snapshot serialization the value is not stored, so the deserialized node
            // starts at default(T).
            if( context.IsSnapshotSerialization() )
            {
                this.value = (HighlightPropertyValueWrapper)info.GetValue( "Value", typeof( HighlightPropertyValueWrapper ) );
            }
            else
            {
                this.value = new HighlightPropertyValueWrapper();
            }
                
            this.id = info.GetString( "Id" );
        }

        internal T Value
        {
            get
            {
                // Each state runs its checks and then jumps via goto to New, which returns the
                // local wrapper value. Shared and SharedSnapshot first return a session override
                // if one exists.
                switch( this.InternalNodeState )
                {
                    // Snapshot reads only require an open transaction, and unlike Attached,
                    // RuntimeAttached and Shared reads they are not refused during runtime
                    // property evaluation.
                    case InternalNodeState.Snapshot:
                        ThreadTransactionInfo.ValidateTransactionIsOpen();
                        goto case InternalNodeState.New;

                    case InternalNodeState.RuntimeAttached:
                        ThreadTransactionInfo.ValidateTransactionIsOpen();
                        if( ThreadTransactionInfo.HasOpenTransaction && ThreadTransactionInfo.CurrentInfo.IsEvaluatingRuntimeProperty )
                        {
                            throw new InvalidOperationException( "Attempt to read a highlight property in a runtime property evaluation." );
                        }
                        goto case InternalNodeState.New;

                    // Attached reads check that the thread may start a transaction, rather than
                    // requiring one to be open.
                    case InternalNodeState.Attached:
                        CommandHistory.ValidateCurrentThreadMayStartTransaction();
                        if(ThreadTransactionInfo.HasOpenTransaction && ThreadTransactionInfo.CurrentInfo.IsEvaluatingRuntimeProperty)
                        {
                            throw new InvalidOperationException( "Attempt to read a highlight property in a runtime property evaluation." );
                        }
                        goto case InternalNodeState.New;

                    case InternalNodeState.Shared:
                        CommandHistory.ValidateCurrentThreadMayStartTransaction();
                        if(ThreadTransactionInfo.HasOpenTransaction && ThreadTransactionInfo.CurrentInfo.IsEvaluatingRuntimeProperty)
                        {
                            throw new InvalidOperationException( "Attempt to read a highlight property in a runtime property evaluation." );
                        }
                        HighlightPropertyValueWrapper o;
                        if( SessionOverrides.CurrentOverrides.TryGetValueThreadSafe( this.id, out o ) )
                        {
                            return o.Value;
                        }
                        goto case InternalNodeState.New;

                    case InternalNodeState.SharedSnapshot:
                        ThreadTransactionInfo.ValidateTransactionIsOpen();
                        if( SessionOverrides.CurrentOverrides.TryGetValueThreadSafe( this.id, out o ) )
                        {
                            return o.Value;
                        }
                        goto case InternalNodeState.New;

                    // Any state not listed throws, and the message names the state and the type.
                    default:
                        throw new InvalidOperationException( Localization.Format( "Attempt to read from a node that is in state '{0}': {1}.", InternalNodeState, GetType().FullName ) );

                    case InternalNodeState.New:
                    case InternalNodeState.Configuring:
                    case InternalNodeState.Reconfiguring:
                        return this.value.Value;
                }
            }

            set
            {
                // Compares with object.Equals against the value this session sees. Assigning the
                // current value therefore opens no transaction and enqueues no event.
                if( Equals( UnsafeGetValue(), value ) ) return; // Nothing to update

                if( value is IDocumentNode )
                {
                    throw new InvalidOperationException( "Attempt to set a highlight property with a document node." );
                }
                switch( this.InternalNodeState )
                {
                    case InternalNodeState.Attached:
                        CommandHistory.HighlightTransaction( () =>
                        {
                            CommandHistory.EnqueueHighlightEvent( (DocumentNode)NodeInternals.Owner, this.UndoableNodeInternals.PropertyName );
                            this.value.Value = value;
                        } );
                        break;

                    case InternalNodeState.Shared:
                        // For shared nodes the write goes only to the current session's override,
                        // which is created on the first write; the wrapper stays unchanged.
                        CommandHistory.HighlightTransaction( () =>
                        {
                            CommandHistory.EnqueueHighlightEvent( (DocumentNode)NodeInternals.Owner, this.UndoableNodeInternals.PropertyName );
                            HighlightPropertyValueWrapper o;
                            if( !SessionOverrides.CurrentOverrides.TryGetValueThreadSafe( this.id, out o ) )
                            {
                                o = new HighlightPropertyValueWrapper();
                                SessionOverrides.CurrentOverrides.SetValueThreadSafe( this.id, o );
                            }
                            o.Value = value;
                        } );
                        break;

                    // Nodes in these states are written directly, without a transaction or an
                    // event.
                    case InternalNodeState.New:
                    case InternalNodeState.Configuring:
                    case InternalNodeState.Reconfiguring:
                        this.value.Value = value;
                        break;

                    default:
                        throw new InvalidOperationException( Localization.Format( "Attempt to assign to a node that is in state '{0}'.", InternalNodeState ) );
                }
            }
        }

        /// <summary>
        /// This node has no child nodes to visit.
        /// </summary>
        internal override void ForEachChild( Action<Node> action, bool includeFrozen )
        {
            // do nothing
        }


        /// <summary>
        /// Reads without any state, thread or transaction checks. The setter uses it to compare
        /// against the value the current session would see.
        /// </summary>
        internal T UnsafeGetValue()
        {
            HighlightPropertyValueWrapper o;
            if( ((INode)this).IsSharedNode && SessionOverrides.CurrentOverrides.TryGetValueThreadSafe( this.id, out o ) )
            {
                return o.Value;
            }
            return this.value.Value;
        }

        protected override void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            base.GetObjectData( info, context );
            info.AddValue( "Id", this.id );

            // This must match the constructor: the Value entry is written only for snapshot
            // serialization, which is the only case in which it is read back.
            if( context.IsSnapshotSerialization() )
            {
                info.AddValue( "Value", this.value, typeof( HighlightPropertyValueWrapper ) );
            }
        }


        internal override void SetPropertyStateCore( object state )
        {
            // Nothing to do
        }

        /// <summary>
        /// Returns no state, and SetPropertyStateCore likewise ignores what it is given.
        /// </summary>
        internal override object GetPropertyStateCore()
        {
            return null;
        }
    }
}
