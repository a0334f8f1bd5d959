/*
 * Non-generic base for lazy values that lets code reach the container of any LazyUndoableValue
 * without knowing its element type; its serialization members only forward to DocumentNode.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [Serializable]
    [PersistenceVersion(11, 10)]
    internal abstract partial class LazyUndoableValueBase : DocumentNode
    {
        #region Constructors.

        protected LazyUndoableValueBase()
        {
        }
        protected LazyUndoableValueBase(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion

        #region Serialization methods.
        /// <summary>
        /// Adds no fields of its own; derived types append theirs after this call.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        #endregion


        internal abstract LazyUndoableValueContainerBase ValueContainer { get; }
    }
}
