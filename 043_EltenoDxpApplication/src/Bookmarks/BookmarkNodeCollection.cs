/*
 * A serializable document-node list of BookmarkNode items that adds no state or behavior of its
 * own; construction, serialization and property names all come from DocumentNodeListBase.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Bookmarks
{
    /// <remarks />
    [Serializable]
    [PersistenceVersion(2, 0)]
    internal sealed class BookmarkNodeCollection : DocumentNodeListBase<BookmarkNode>
    {
        /// <summary>
        /// For deserialization
        /// </summary>
        internal BookmarkNodeCollection()
        {
        }

        internal BookmarkNodeCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Only the base list state is written, which matches the deserialization constructor
        /// reading nothing extra.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        public abstract new class PropertyNames : DocumentNodeListBase<BookmarkNode>.PropertyNames
        {
            protected PropertyNames()
            {
            }
        }
    }
}
