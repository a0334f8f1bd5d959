namespace Elteno.Dxp.Data.Persistence
{
    using System;
    using System.Collections;
    using System.Runtime.Serialization;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;

    /// <summary>
    /// A reference to a data buffer.
    /// </summary>
    [Serializable, PersistenceVersion(3, 0), ExcludeSubtreeFromState]
    internal class DataBufferReference : DocumentNode
    {
        /// <summary>
        /// Holds the id used to look the buffer up in the DataManager's DataBufferCache; the buffer
        /// itself is not stored in this node.
        /// </summary>
        private readonly UndoableProperty<string> identifier;
        
        /// <summary>
        /// Initializes a new instance of the DataBufferReference class.
        /// </summary>
        public DataBufferReference()
        {
            // Starts with a null identifier; a lookup before it is set passes null to GetBuffer.
            this.CreateProperty(PrivatePropertyNames.Identifier, out this.identifier, null);
        }

        /// <summary>
        /// Initializes a new instance of the DataBufferReference class.
        /// For internal use, required by serialization.
        /// </summary>
        public DataBufferReference(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Must read the same property name that GetObjectData writes, or the identifier is
            // lost on load.
            this.DeserializeProperty(info, context, PrivatePropertyNames.Identifier, out this.identifier);
        }

        #region PropertyNames

        /// <summary>
        /// Provides access to property names of DataBufferReference
        /// </summary>
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Prevents a default instance of the PropertyNames class from being created.
            /// </summary>
            protected PropertyNames()
            {
            }
        }

        /// <summary>
        /// Provides access to property names of DataBufferReference
        /// </summary>
        private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Prevents a default instance of the PropertyNames class from being created.
            /// </summary>
            protected PrivatePropertyNames()
            {
            }

            public static readonly PropertyName Identifier = CreatePropertyName("Identifier");
        }
        #endregion

        public IList DataBuffer
        {
            get
            {
                // Returns null when no DataManager service or cache is available, but GetBuffer
                // throws when the cache lacks the id, so callers see both outcomes.
                var manager = this.Context.GetService<DataManager>();
                if (manager == null)
                {
                    return null;
                }

                if (manager.DataBufferCache == null)
                {
                    return null;
                }

                return manager.DataBufferCache.GetBuffer(this.Identifier);
            }
        }

        [DoNotUseOutsideAssembly]
        internal string Identifier
        {
            get { return this.identifier.Value; }
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Pairs with the DeserializeProperty call in the serialization constructor.
            this.SerializeProperty(info, context, this.identifier);
        }
    }
}
