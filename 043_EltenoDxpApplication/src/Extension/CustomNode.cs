using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// CustomNode is a Node that can be used for extending the application.
    /// </summary>
    [Serializable]
    [ApiExtendable]
    [ApiVersion("2.0")]
    [PersistenceVersion(2, 0)]
    [ExtensionBase(typeof(CustomNodeStandIn))]
    public abstract class CustomNode : DocumentNode
    {
        /// <summary>
        /// Properties for extensions.
        /// </summary>
        [ApiVersion("2.1.0")]
        [ApiExtendable] // When deriving from this class the derived class must (for now) also derive from DocumentNode.PropertyNames.
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Constructor.
            /// </summary>
            protected PropertyNames()
            {
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        [ApiVersion("2.0")]
        protected CustomNode()
        {
        }

        /// <summary>
        /// Deserialization constructor
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        protected CustomNode(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Add the object state of this object to the info parameter, which must be non-null.
        /// This should be overridden in extension sub-classes to add additional data.
        /// The overriding method must call this base method to add the data provided by this class.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        [ApiVersion("2.0")]
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Subclasses must chain to this method. Otherwise the DocumentNode state is not
            // written.
            base.GetObjectData(info, context);
        }
    }
}
