using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Library
{
    /// <summary>
    /// Represents a conceptual item in the library, combining a path for human
    /// readability with a unique identifier.
    /// </summary>
    [Immutable]
    [NotPersisted]
    [ApiVersion("3.0.0")]
    public sealed class LibraryItem
    {
        private readonly LibraryItemSignature itemSignature;
        private readonly string formatVersion;
        private readonly long contentSize;
        private readonly DateTime created;
        private readonly DateTime modified;
        private readonly DateTime accessed;
        private readonly LibraryItemPropertyCollection properties;

        /// <summary>
        /// Copies the entry's values at construction, so later changes to the entry do not show
        /// through this item.
        /// </summary>
        internal LibraryItem(LibraryEntry entry)
        {
            itemSignature = new LibraryItemSignature(entry);
            // A missing format version is stored as an empty string, so FormatVersion never
            // returns null.
            formatVersion = entry.FormatVersion ?? string.Empty;
            contentSize = entry.Size;
            created = entry.CreatedDate;
            modified = entry.ModifiedDate;
            accessed = entry.AccessedDate;

            // Properties stays null unless the entry was fetched with the Properties field, for
            // example through LibraryItemRetrievalOption.IncludeProperties. Callers must check for
            // null, because an empty collection would mean "fetched, none set".
            if (entry.HasField(LibraryEntry.Fields.Properties))
                properties = new LibraryItemPropertyCollection(entry);
            else
                properties = null;
        }

        /// <summary>
        /// Gets the signature identifying this item.
        /// </summary>
        /// <since>3.0.0</since>
        public LibraryItemSignature Signature => itemSignature;

        /// <summary>
        /// Gets the unique identifier of this item.
        /// </summary>
        /// <since>3.0.0</since>
        public Guid Id => Signature.Id;

        /// <summary>
        /// Gets the title of this item.
        /// </summary>
        /// <since>3.0.0</since>
        public string Title => Signature.Title;

        /// <summary>
        /// Gets the description of this item.
        /// </summary>
        /// <since>3.0.0</since>
        public string Description => Signature.Description;

        /// <summary>
        /// Gets the full path of this item.
        /// </summary>
        /// <since>3.0.0</since>
        public string Path => Signature.Path;

        /// <summary>
        /// Gets the properties of this item.
        /// </summary>
        /// <since>3.0.0</since>
        public LibraryItemPropertyCollection Properties => properties;

        /// <summary>
        /// Gets the type of this item.
        /// </summary>
        /// <since>3.0.0</since>
        public LibraryItemType ItemType => Signature.ItemType;

        /// <summary>
        /// Gets ID of the parent of this item. <see cref="System.Guid.Empty"/> if
        /// the item has no parent.
        /// </summary>
        /// <since>3.0.0</since>
        public Guid ParentId => Signature.ParentId;

        /// <summary>
        /// Internal only; empty when the entry had no format version.
        /// </summary>
        internal string FormatVersion => formatVersion;

        /// <summary>
        /// Gets the total approximated size in bytes of the item, including
        /// attachment size. The size is platform-specific and not necessarily
        /// equal between platforms.
        /// </summary>
        /// <since>3.0.0</since>
        public long ContentSize => contentSize;

        /// <summary>
        /// Gets the time this item was created.
        /// </summary>
        /// <since>3.0.0</since>
        public DateTime Created => created;

        /// <summary>
        /// Gets the time this item was last modified.
        /// </summary>
        /// <since>3.0.0</since>
        public DateTime LastModified => modified;

        /// <summary>
        /// Gets the time of last access of this item or <see cref="DateTime.MinValue"/>
        /// if it hasn't been accessed yet.
        /// </summary>
        /// <since>3.0.0</since>
        public DateTime LastAccess => accessed;

        /// <summary>
        /// Gets a value indicating if this library item item has been accessed since created.
        /// </summary>
        /// <since>3.0.0</since>
        public bool HasBeenAccessed => accessed != DateTime.MinValue;
    }
}
