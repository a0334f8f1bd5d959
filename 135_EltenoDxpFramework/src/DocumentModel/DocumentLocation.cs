using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.IO;

namespace Elteno.Dxp.Framework.DocumentModel
{
    internal sealed class DocumentLocation
    {
        /// <summary>
        /// the default/unspecified/not-set DocumentLocation.
        /// </summary>
        internal static readonly DocumentLocation Unspecified = new DocumentLocation(DocumentLocationType.None, "?");

        private readonly LibraryEntry entry;
        private readonly Guid id;
        private readonly DocumentLocationType originType;
        private readonly string path;

        internal DocumentLocation(DocumentLocationType originType, string path)
        {
            // A Library location must come from a LibraryEntry so that the Id and the entry are
            // filled in. This constructor leaves Id as Guid.Empty.
            if (originType == DocumentLocationType.Library)
            {
                throw ExceptionHelper.InvalidOperation("Create DocumentLocation from a LibraryEntry.");
            }

            this.originType = originType;
            this.path = path;
        }

        internal DocumentLocation(LibraryEntry entry)
        {
            Robustness.ValidateArgumentNotNull("entry", entry);
            // The path is required because Path and DerivedDocumentTitle both depend on it.
            Robustness.Validate(entry.HasField(LibraryEntry.Fields.Path),
                                "No path information was supplied in the LibraryEntry.".FormatInvariant());
            this.entry = entry;
            this.originType = DocumentLocationType.Library;
            this.id = entry.Id;
            this.path = entry.Path;
        }

        /// <summary>
        /// Gets a Title for the location, derived from the basic path information of the location type.
        /// This does not represent the actual Titles of the documents.
        /// </summary>
        internal string DerivedDocumentTitle
        {
            get
            {
                if (string.IsNullOrEmpty(this.Path))
                {
                    return string.Empty;
                }

                if (this.OriginType == DocumentLocationType.FileSystem)
                {
                    return System.IO.Path.GetFileNameWithoutExtension(this.Path);
                }

                if (this.OriginType == DocumentLocationType.Library)
                {
                    // String.Split never returns an empty array, so the Length check never
                    // returns. For example, "/a/b/Report" gives "Report", and a trailing slash
                    // gives an empty title.
                    var parts = this.Path.Split(new[] { '/' });
                    if (parts.Length == 0)
                    {
                        return string.Empty;
                    }
                    return parts[parts.Length - 1]; // last segment of library path is the last filename, which we will use as the title.
                }

                if (this.OriginType == DocumentLocationType.Url)
                {
                    // The whole URL is used as the title, without shortening it.
                    return this.Path; // Url.
                }

                // None and any other origin type give an empty title, even when a path is set. For
                // example, Unspecified has the path "?" but its title is empty.
                return string.Empty;
            }
        }

        internal Guid Id => this.id;

        /// <summary>
        /// Gets the associated LibraryEntry, if the OriginType is Library.
        /// </summary>
        internal LibraryEntry LibraryEntry => this.entry;

        /// <summary>
        /// the type of data source where the Path is derived from.
        /// </summary>
        internal DocumentLocationType OriginType => this.originType;

        /// <summary>
        /// The string path/Uri to data.
        /// </summary>
        internal string Path => this.path;

        /// <summary>
        /// Gets the path and doctype/origintype.
        /// </summary>
        public override string ToString() => this.Path + " (" + this.OriginType + ")";
    }
}
