using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Filters
{
    /// <summary>
    /// Contains type identifiers for the filters.
    /// </summary>
    [ApiVersion("2.0")]
    public abstract class FilterTypeIdentifiers : TypeIdentifiers
    {
        /// <summary>
        /// The private constructor together with abstract means the class holds only static
        /// members.
        /// </summary>
        private FilterTypeIdentifiers() { }

        /// <summary>
        /// The type identifier for <see cref="RangeFilter"/>.
        /// </summary>
        [ApiVersion("2.0")]
        public static readonly TypeIdentifier RangeFilter = CreateEltenoTypeIdentifier("Elteno.RangeFilter",
                                                                                                  Resources.RangeFilterDisplayName);

        /// <summary>
        /// The type identifier for <see cref="ItemFilter"/>.
        /// </summary>
        [ApiVersion("2.0")]
        public static readonly TypeIdentifier ItemFilter = CreateEltenoTypeIdentifier("Elteno.ItemFilter",
                                                                                                  Resources.ItemFilterDisplayName);

        /// <summary>
        /// The type identifier for <see cref="RadioButtonFilter"/>.
        /// </summary>
        [ApiVersion("2.0")]
        public static readonly TypeIdentifier RadioButtonFilter =
            CreateEltenoTypeIdentifier("Elteno.RadioButtonFilter", Resources.RadioButtonFilterDisplayName);

        /// <summary>
        /// The type identifier for <see cref="CheckBoxFilter"/>.
        /// </summary>
        [ApiVersion("2.0")]
        public static readonly TypeIdentifier CheckBoxFilter = CreateEltenoTypeIdentifier("Elteno.CheckBoxFilter",
                                                                                                 Resources.CheckBoxFilterDisplayName);

        /// <summary>
        /// The type identifier for <see cref="TextFilter"/>.
        /// </summary>
        [ApiVersion("2.0")]
        public static readonly TypeIdentifier TextFilter = CreateEltenoTypeIdentifier("Elteno.TextFilter",
                                                                                              Resources.TextFilterDisplayName);

        /// <summary>
        /// The type identifier for <see cref="CheckBoxHierarchyFilter"/>.
        /// </summary>
        [ApiVersion("2.0")]
        public static readonly TypeIdentifier CheckBoxHierarchyFilter =
            CreateEltenoTypeIdentifier("Elteno.CheckBoxHierarchyFilter", Resources.HierarchyFilterDisplayName);

        /// <summary>
        /// The type identifier for <see cref="ListBoxFilter"/>.
        /// </summary>
        [ApiVersion("2.1.0")]
        public static readonly TypeIdentifier ListBoxFilter =
            CreateEltenoTypeIdentifier("Elteno.ListBoxFilter", Resources.ListBoxFilterDisplayName);

        /// <summary>
        /// Gets the corresponding filter type identifier for the specified filter type.
        /// </summary>
        /// <param name="filterClass">A filter type. The type must be a subclass of <see cref="FilterBase"/>.
        /// For example <see cref="ListBoxFilter"/>.<see cref="IDocumentNode.GetType">GetType</see>().</param>
        /// <returns>The filter type identifier.</returns>
        [ApiVersion("2.0")]
        public static TypeIdentifier TypeToIdentifier(System.Type filterClass)
        {
            // Only exact types match. A subclass of one of these filters is not matched and falls
            // through to the exception.
            Robustness.ValidateArgumentNotNull("filterClass", filterClass);

            if (filterClass.Equals(typeof(RangeFilter)))
                return RangeFilter;
            if (filterClass.Equals(typeof(ItemFilter)))
                return ItemFilter;
            if (filterClass.Equals(typeof(RadioButtonFilter)))
                return RadioButtonFilter;
            if (filterClass.Equals(typeof(CheckBoxFilter)))
                return CheckBoxFilter;
            if (filterClass.Equals(typeof(TextFilter)))
                return TextFilter;
            if (filterClass.Equals(typeof(CheckBoxHierarchyFilter)))
                return CheckBoxHierarchyFilter;
            if (filterClass.Equals(typeof(ListBoxFilter)))
                return ListBoxFilter;

            // Any type not listed above lands here, including FilterBase subclasses that are not
            // listed.
            throw new System.ArgumentException("The supplied type does not have a corresponding filter identifier.");
        }
    }
}
