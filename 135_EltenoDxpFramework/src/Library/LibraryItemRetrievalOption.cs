/*
 * Lets callers choose extra item metadata to retrieve through two shared instances, IncludePath
 * and IncludeProperties, each wrapping one LibraryEntry.Fields flag. ToLibraryEntryFields ORs the
 * chosen flags onto Fields.Default, and equality and hashing use only the wrapped flags.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Library
{
    /// <summary>
    /// Represents an option for how extended item metadata should be retrieved if available.
    /// </summary>
    [ApiVersion("3.0.0")]
    public sealed class LibraryItemRetrievalOption
    {
        private static readonly LibraryItemRetrievalOption SingletonIncludePath = new LibraryItemRetrievalOption(LibraryEntry.Fields.Path);
        private static readonly LibraryItemRetrievalOption SingletonIncludeProperties = new LibraryItemRetrievalOption(LibraryEntry.Fields.Properties);

        private readonly LibraryEntry.Fields fields;

        /// <summary>
        /// Private, so the two static instances above are the only ones.
        /// </summary>
        private LibraryItemRetrievalOption(LibraryEntry.Fields fields)
        {
            this.fields = fields;
        }

        /// <summary>
        /// Gets options that includes path.
        /// </summary>
        /// <since>3.0.0</since>
        [ApiVersion("3.0.0")]
        public static LibraryItemRetrievalOption IncludePath => SingletonIncludePath;

        /// <summary>
        /// Gets options that includes properties.
        /// </summary>
        /// <since>3.0.0</since>
        [ApiVersion("3.0.0")]
        public static LibraryItemRetrievalOption IncludeProperties => SingletonIncludeProperties;

        /// <summary>
        /// Builds a new array on each read, so a caller changing it does not affect later reads.
        /// </summary>
        internal static LibraryItemRetrievalOption[] IncludeAllMetadata => new[] { IncludePath, IncludeProperties };

        [DoNotUseOutsideAssembly]
        internal static LibraryEntry.Fields ToLibraryEntryFields(params LibraryItemRetrievalOption[] metadataOptions)
        {
            // Null or empty input yields Fields.Default; a null array would otherwise throw in the
            // loop.
            if (metadataOptions == null || metadataOptions.Length == 0)
                return LibraryEntry.Fields.Default;

            LibraryEntry.Fields currentFields = LibraryEntry.Fields.Default;
            // Example: IncludePath plus IncludeProperties gives Default | Path | Properties, and a
            // repeated option adds nothing because OR is idempotent.
            for (int i = 0; i < metadataOptions.Length; i++)
                currentFields |= metadataOptions[i].fields;

            return currentFields;
        }

        public override bool Equals(object obj)
        {
            var other = obj as LibraryItemRetrievalOption;
            if (other == null)
                return false;

            return fields == other.fields;
        }

        public override int GetHashCode()
        {
            return fields.GetHashCode();
        }
    }
}
