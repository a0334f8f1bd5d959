using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Layout
{
    /// <summary>
    /// Cross-reference list of the SplitterChildNode items a splitter controls. It adds no state of
    /// its own, so serialization defers entirely to the base list.
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 0)]
    internal sealed class SplitterChildNodeCrossReferenceCollection : DocumentNodeCrossReferenceList<SplitterChildNode> 
    {
        /// <summary>
        /// Creates an instance of a <see cref="SplitterChildNodeCrossReferenceCollection"/>
        /// </summary>
        public SplitterChildNodeCrossReferenceCollection()
        {
        }

        /// <summary>
        /// Deserialization constructor. The serializer finds it by its signature, so it must keep
        /// this exact parameter list even though it looks unused.
        /// </summary>
        SplitterChildNodeCrossReferenceCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Handles serialization
        /// </summary>
        /// <param name="info"><see cref="System.Runtime.Serialization.SerializationInfo"/></param>
        /// <param name="context"><see cref="System.Runtime.Serialization.StreamingContext"/></param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Nothing extra is written, since this collection holds no fields beyond those of the
            // base list.
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Contains <see cref="PropertyName"/> objects for all properties
        /// in a <see cref="SplitterChildNodeCrossReferenceCollection"/> class.
        /// </summary>
        public abstract new class PropertyNames : DocumentNodeCrossReferenceList<SplitterChildNode>.PropertyNames
        {
            /// <summary>
            /// Constructor is not allowed to be called by clients.
            /// </summary>
            protected PropertyNames()
            {
            }
        }
    }
}
