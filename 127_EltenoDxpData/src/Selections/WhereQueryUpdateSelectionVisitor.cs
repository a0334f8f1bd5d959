namespace Elteno.Dxp.Data.Selections 
{
    using System.Collections.Generic;

    using Elteno.Dxp.Data.Expressions;
    using Elteno.Dxp.Internal;

    /// <summary>
    /// A selection transformation visitor used for changing the names referred by <see cref="WhereSelection"/>s.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class WhereQueryUpdateSelectionVisitor : TransformSelectionVisitor 
    {
        private readonly QualifiedNameMapper nameMapper;

        /// <summary>
        /// Constructs a new <see cref="WhereQueryUpdateSelectionVisitor"/> instance.
        /// </summary>
        /// <param name="nameMapper">A mapping of column expressions.</param>
        public WhereQueryUpdateSelectionVisitor(QualifiedNameMapper nameMapper)
        {
            this.nameMapper = nameMapper;
        }

        /// <inheritdoc/>
        public override void Visit(WhereSelection selection)
        {
            List<KeyValuePair<string, Selection>> namedSelections = selection.NamedSelections;

            foreach (KeyValuePair<string, Selection> kvp in namedSelections)
            {
                kvp.Value.Accept(this);
            }

            // Create a new dictionary for preserving order when recursing in tree
            var newNamedSelections = new Dictionary<string, Selection>();
            int counter = 0;
            // Children come back in the same order as namedSelections, so the counter pairs each
            // child with its key.
            foreach (Selection selection1 in this.GetChildren(selection.ChildCount))
            {
                newNamedSelections.Add(namedSelections[counter].Key, selection1);
                counter++;
            }

            // This constructor takes the mapper to rename the referred columns, along with the
            // rebuilt child selections.
            var updated = new WhereSelection(selection, this.nameMapper, newNamedSelections);
            this.CommitTranslate(updated);
        }
    }
}
