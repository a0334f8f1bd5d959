/*
 * A persisted document dictionary keyed by Guid, each entry mapping strings to
 * ConnectionPromptValue nodes; it adds only constructors.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Access.Modeling.Prompting
{
    [Serializable]
    [PersistenceVersion(21, 0)]
    [PersistenceCompatibilityTypeAdded(21, 0)]
    sealed class ConnectionPromptValuesDictionary : DocumentNodeDictionary<Guid, ImmutableDictionary<string, ConnectionPromptValue>>
    {
        public ConnectionPromptValuesDictionary()
        {
        }

        /// <summary>
        /// This constructor is used for deserialization; loading is left entirely to the base
        /// dictionary.
        /// </summary>
        public ConnectionPromptValuesDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
