namespace Elteno.Dxp.Data.Selections
{
    using Elteno.Dxp.Data.Expressions;
    using Elteno.Dxp.Internal;

    /// <summary>
    /// Visits the selection tree and adds all columns into a <see cref="QualifiedNameMapper"/>.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class WhereQueryNamesSelectionVisitor : SelectionVisitor
    {
        private readonly QualifiedNameMapper nameMapper;

        /// <summary>
        /// Constructs a new <see cref="WhereQueryNamesSelectionVisitor"/>
        /// </summary>
        /// <param name="nameMapper">The nameMapper to populate.</param>
        public WhereQueryNamesSelectionVisitor(QualifiedNameMapper nameMapper)
        {
            // The mapper is filled in place as the visitor walks the tree.
            this.nameMapper = nameMapper;
        }

        /// <inheritdoc/>
        public override void Visit(WhereSelection selection)
        {
            // The children are visited first, then this selection adds its own column names.
            base.Visit(selection);
            selection.PopulateNameMapper(this.nameMapper);
        }
    }
}
