/*
 * Holds two integers, an id and a document view key id, and round-trips them through ISerializable
 * under fixed names.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Commands
{
    /// <summary>
    /// A PersistedDocumentView instance holds serialization state for an instance of DocumentView
    /// </summary>
    [Serializable]
    [NotPersisted]
    [DoNotUseOutsideAssembly]
    internal class PersistedDocumentView : ISerializable
    {
        private readonly int documentViewKeyId;

        private readonly int id;

        public PersistedDocumentView(int id, int documentViewKeyId)
        {
            this.id = id;
            this.documentViewKeyId = documentViewKeyId;
        }

        /// <summary>
        /// The names read here must match those written by GetObjectData; renaming only one side
        /// breaks reading of data that is already saved.
        /// </summary>
        public PersistedDocumentView(SerializationInfo info, StreamingContext context)
        {
            this.id = info.GetInt32("Id");
            this.documentViewKeyId = info.GetInt32("DocumentViewKeyId");
        }

        public int DocumentViewKeyId
        {
            get { return this.documentViewKeyId; }
        }

        public int Id
        {
            get { return this.id; }
        }

        /// <summary>
        /// Writes the id before the key id; order does not matter for reading, since values are
        /// looked up by name.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Id", this.id);
            info.AddValue("DocumentViewKeyId", this.documentViewKeyId);
        }
    }
}
