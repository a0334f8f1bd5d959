/*
 * Marks a private producer context whose identity is a random id string made at construction. Two
 * separately created instances are never equal, but a serialized copy keeps the id and so stays
 * equal to its source.
 */
namespace Elteno.Dxp.Data
{
    using System;
    using System.Runtime.Serialization;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;
    
    /// <summary>
    /// Id to use when private embedded data stream is saved in the analysis file.
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 0)] // Added in 7.0.
    [DoNotUseOutsideAssembly]
    internal class PrivateEmbeddedDataContext : ColumnProducerContext
    {
        private readonly string uniqueId;

        public PrivateEmbeddedDataContext()
        {
            // Each new instance gets a fresh GUID, so identity starts out unique.
            this.uniqueId = Guid.NewGuid().ToString();
        }

        protected PrivateEmbeddedDataContext(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Restores the id written under the same "Id" key in GetObjectData.
            this.uniqueId = info.GetString("Id");
        }

        public override bool IsPrivate
        {
            get { return true; }
        }

        public override bool Equals(ColumnProducerContext other)
        {
            // Requires the exact type as well as the same id, so a derived type with a matching id
            // still differs.
            return (other != null) && (other.GetType() == typeof(PrivateEmbeddedDataContext)) && ((PrivateEmbeddedDataContext)other).uniqueId == this.uniqueId;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ColumnProducerContext);
        }

        public override int GetHashCode()
        {
            return this.uniqueId.GetHashCodeOrdinal();
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The base data goes first, and the key must stay "Id" to match the deserialization
            // constructor.
            info.AddValue("Id", this.uniqueId);
        }
    }
}
