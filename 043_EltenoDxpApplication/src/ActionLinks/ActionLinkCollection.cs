/*
 * Keeps a document's action links as a persisted list node. New links are created and appended
 * through AddNew. Lookup by ID scans the list in order and returns the first match. Removal by ID
 * resolves the link through that lookup; if nothing matches, it logs an error and returns false
 * instead of throwing. Adding and removing both go through the base list's InternalAdd and
 * InternalRemove.
 */
using System;
using System.Runtime.Serialization;

using log4net;

using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.ActionLinks
{
    [Serializable]
    [PersistenceVersion(2, 0)]
    internal class ActionLinkCollection : DocumentNodeListBase<ActionLink>
    {
        [DoNotUseOutsideAssembly]
        internal ActionLinkCollection()
        {
        }

        /// <summary>
        /// Deserialization constructor; the base list restores the stored links.
        /// </summary>
        protected ActionLinkCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public ActionLink AddNew()
        {
            var newLink = new ActionLink();
            Add(newLink);
            return newLink;
        }

        public bool Remove(string actionLinkId)
        {
            // A duplicate ID removes only the first link the indexer finds.
            var match = this[actionLinkId];
            if (match != null)
            {
                return Remove(match);
            }
            // The logger is fetched only on this failure path and is named after the runtime type.
            ILog logger = LogManager.GetLogger(GetType());
            logger?.Error("Cannot remove action link since it cannot be found.");

            return false;
        }

        public bool Remove(ActionLink actionLink)
        {
            return InternalRemove(actionLink);
        }

        /// <summary>
        /// Gets the ActionLink object with the specified ID, or <code>null</code> if this collection has no such ActionLink.
        /// </summary>
        /// <param name="id">The ID of the ActionLink object to get from the collection.</param>
        public ActionLink this[string id]
        {
            get
            {
                // Linear scan in list order, so lookup cost grows with the number of links.
                foreach (ActionLink item in this)
                {
                    if (item.Id == id)
                    {
                        return item;
                    }
                }

                return null;
            }
        }

        internal void Add(ActionLink link)
        {
            // Null is rejected here before it reaches the base list.
            Robustness.ValidateArgumentNotNull("link", link);
            InternalAdd(link);
        }

        [DoNotUseOutsideAssembly]
        public new abstract class PropertyNames : DocumentNodeListBase<ActionLink>.PropertyNames
        {
            protected PropertyNames()
            {
            }
        }
    }
}
