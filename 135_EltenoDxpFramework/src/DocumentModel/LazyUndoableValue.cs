/*
 * Document node that exposes a lazily computed value by delegating to a
 * LazyUndoableValueContainer, which is also what gets persisted for it.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [Serializable]
    [PersistenceVersion(11, 10)]
    internal sealed class LazyUndoableValue<T> : LazyUndoableValueBase
    {
        #region Non-Serialized data members.

        private readonly LazyUndoableValueContainer<T> valueContainer;

        #endregion

        #region Constructors and destructor.

        public LazyUndoableValue(LazyUndoableComputer<T> computer)
        {
            this.valueContainer = new LazyUndoableValueContainer<T>(computer);
        }

        public LazyUndoableValue(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Restores the container from the key that GetObjectData writes; a deserialized
            // container already counts as computed.
            this.valueContainer = (LazyUndoableValueContainer<T>)info.GetValue("ValueContainer", typeof(LazyUndoableValueContainer<T>));
        }

        #endregion

        #region Serialization methods.

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ValueContainer", this.valueContainer, typeof(LazyUndoableValueContainer<T>));
        }

        #endregion

        public T Value => this.valueContainer.Value;
        /// <summary>
        /// Exposes the container without its type argument, so callers can force or inspect it
        /// through the base class.
        /// </summary>
        internal override LazyUndoableValueContainerBase ValueContainer => this.valueContainer;
    }
}
