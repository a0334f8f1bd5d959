using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Web.Webdav.Client
{
    /// <summary>
    ///     Represents a Webdav resource (item or folder).
    /// </summary>
    /// <remarks>
    ///     This is a non-public API where interfaces and methods are subject to change.
    /// </remarks>
    public interface IDavResource
    {
        /// <summary>
        ///     Gets the creation date of the resource.
        /// </summary>
        DateTime CreatedDate { get; }

        /// <summary>
        ///     Gets a snapshot of the custom properties of the resource.
        /// </summary>
        IReadOnlyDictionary<string, IDavProperty> CustomProperties { get; }

        /// <summary>
        ///     Gets the item identifier for the resource.
        /// </summary>
        string ItemIdentifier { get; }

        /// <summary>
        ///     Gets the last modified date of the resource.
        /// </summary>
        DateTime LastModifiedDate { get; }

        /// <summary>
        ///     Gets the name of the resource.
        /// </summary>
        string Name { get; }

        /// <summary>
        ///     Gets a value indicating whether the resource is in read-only mode.
        /// </summary>
        bool ReadOnly { get; }

        /// <summary>
        ///     Gets the active owner mode of the resource, if any.
        /// </summary>
        ResourceOwnerMode? ResourceOwnerMode { get; }

        /// <summary>
        ///     Gets a value indicating whether the resource is shared or not.
        /// </summary>
        ResourceSharing ResourceSharing { get; }
    }
}
