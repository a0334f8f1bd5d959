/*
 * A serializable document node list of FilterBase items that adds no state of its own. Its
 * deserialization constructor and GetObjectData only hand off to the base list.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Filters
{
    [DoNotUseOutsideAssembly]
    [Serializable]
    [PersistenceVersion(2, 0)]
    internal sealed class FilterSnapshotCollection : DocumentNodeList<FilterBase>
    {
        internal FilterSnapshotCollection() { }

        internal FilterSnapshotCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Hides the inherited property-name class without adding names. The protected constructor
        /// means only derived classes can create it.
        /// </summary>
        public new abstract class PropertyNames : DocumentNodeList<FilterBase>.PropertyNames
        {
            protected PropertyNames() { }
        }
    }
}
