using System;
using System.Runtime.Serialization;
using System.Security;

namespace Elteno.Dxp.Framework.Persistence
{
    /// <summary>
    /// Represents all data belonging to an object that expose <see cref="ISerializable"/>. The
    /// state of an object is represented through two concepts, name and value pairs.
    /// </summary>
    [Serializable]
    [Obsolete]
    internal class ObjectState : ISerializable
    {
        /// <summary>
        /// The wrapped SerializationInfo is kept by reference, and its entries are written out
        /// again in GetObjectData.
        /// </summary>
        private SerializationInfo sInfo;

        public SerializationInfo Info
        {
            get
            {
                return sInfo;
            }
        }

        public ObjectState(SerializationInfo serializationInfo)
        {
            this.sInfo = serializationInfo;
        }

        public ObjectState(SerializationInfo serializationInfo, StreamingContext context)
        {
            this.sInfo = serializationInfo;
        }

        [SecurityCritical]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            var enumerator = sInfo.GetEnumerator();
            while (enumerator.MoveNext())
            {
                // Passes the original ObjectType so that each value keeps its declared type when
                // written again.
                info.AddValue(enumerator.Name, enumerator.Value, enumerator.ObjectType);
            }
        }
    }
}
