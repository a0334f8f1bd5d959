/*
 * Non-generic base for lazy value containers that lets callers force or check computation without
 * the element type. GetObjectData is virtual and writes nothing, so each derived container adds
 * its own fields.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [Serializable]
    [Immutable]
    [PersistenceVersion(11, 10)]
    internal abstract class LazyUndoableValueContainerBase : ISerializable
    {
        protected LazyUndoableValueContainerBase()
        {
        }

        protected LazyUndoableValueContainerBase(SerializationInfo info, StreamingContext context)
        {
        }

        #region Serialization methods.

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }

        #endregion

        internal abstract void Force();

        internal abstract bool IsComputed();
    }
}
