/*
 * Stands in for an object by a numeric id during serialization. On deserialization, GetRealObject
 * asks the DeserializationContext for the T bound to that id. GetObjectData writes only the id
 * under "Id", which the protected constructor reads back.
 */
using Elteno.Dxp.Internal;
using System.Runtime.Serialization;
using System.Security;

namespace Elteno.Dxp.Framework.Persistence
{
    /// <summary>
    /// See <see cref="ISerializable"/> for coding your own constructor.
    /// </summary>
    [System.Serializable]
    [PersistenceVersion(2, 0)]
    [DoNotUseOutsideAssembly]
    internal class ObjectReference<T> : ISerializable, IObjectReference
    {
        private const string MemberNameId = "Id";
  
        private long holeId;

        internal long Id
        {
            get { return holeId; }
        }

        internal ObjectReference(long id)
        {
            this.holeId = id;
        }

        [SecurityCritical]
        public object GetRealObject(StreamingContext context)
        {
            // Requires context.Context to be a DeserializationContext.
            return (context.Context as DeserializationContext).GetBoundObject<T>(Id);
        }

        protected ObjectReference(SerializationInfo info, StreamingContext context)
        {
            holeId = info.GetInt64(MemberNameId);
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Records the runtime type, so that a derived reference is recreated as itself.
            info.SetType(GetType());
            info.AddValue(MemberNameId, this.Id);
        }
    }
}
