using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
    /// <summary>
    /// Wrapper class for filter TypeIdentifiers.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal static class EltenoFilterTypeIdentifiersWrapper
    {
        /// <summary>
        /// Gets TypeIdentifier for ItemFilter.
        /// </summary>
        public static IEltenoTypeIdentifier ItemFilter { get; private set; }

        /// <summary>
        /// Gets TypeIdentifier for CheckBoxHierarchyFilter.
        /// </summary>
        public static IEltenoTypeIdentifier CheckBoxHierarchyFilter { get; private set; }

        /// <summary>
        /// Initializes wrapper identifiers.
        /// </summary>
        /// <param name="itemFilter">ItemFilter type identifier.</param>
        /// <param name="checkBoxHierarchyFilter">CheckBoxHierarchyFilter type identifier.</param>
        public static void InitializeIdentifiers(IEltenoTypeIdentifier itemFilter, IEltenoTypeIdentifier checkBoxHierarchyFilter)
        {
            // These static identifiers stay null until InitializeIdentifiers runs, so it must be
            // called before any comparison that uses them.
            ItemFilter = itemFilter;
            CheckBoxHierarchyFilter = checkBoxHierarchyFilter;
        }
    }
}
