using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Filters
{
    /// <summary>
    /// A collection of FilterGroupItem objects.
    /// </summary>
    [Serializable]
    [ApiVersion("2.0")]
    [PersistenceVersion(2, 0)]
    public sealed class FilterGroupItemCollection : DocumentNodeList<FilterGroupItem>
    {
        /// <summary>
        /// A base class for containing the property names for <see cref="FilterGroupItemCollection"/>.
        /// </summary>
        [ApiVersion("2.0")]
        public new abstract class PropertyNames : DocumentNodeListBase<FilterGroupItem>.PropertyNames
        {
        }
        
        /// <summary>
        /// Only code in this assembly can create the collection; the items are filter group nodes
        /// kept in panel order.
        /// </summary>
        internal FilterGroupItemCollection() { }
        
        /// <summary>
        /// Used internally.
        /// </summary>
        internal FilterGroupItemCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

    }
}
