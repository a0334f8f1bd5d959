/*
 * Holds a key id and its parent id, and round-trips both through ISerializable under the names Id
 * and ParentId.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Commands
{
    /// <summary>
    /// A PersistedDocumentViewKey instance holds serialization state for an instance of DocumentViewKey
    /// </summary>
    [Serializable]
    [NotPersisted]
    [DoNotUseOutsideAssembly]
    internal class PersistedDocumentViewKey : ISerializable
    {
        private readonly int id;
        /// <summary>
        /// Refers to the parent by id rather than by object, so only integers are written.
        /// </summary>
        private readonly int parentId;

        public PersistedDocumentViewKey(int id, int parentId)
        {
            this.id = id;
            this.parentId = parentId;
        }

        /// <summary>
        /// Reads the same names that GetObjectData writes; a missing name makes GetInt32 throw.
        /// </summary>
        public PersistedDocumentViewKey(SerializationInfo info, StreamingContext context)
        {
            this.id = info.GetInt32("Id");
            this.parentId = info.GetInt32("ParentId");
        }

        public int Id
        {
            get { return this.id; }
        }

        public int ParentId
        {
            get { return this.parentId; }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Id", this.id);
            info.AddValue("ParentId", this.parentId);
        }
    }
}
