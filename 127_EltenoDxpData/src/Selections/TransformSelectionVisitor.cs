namespace Elteno.Dxp.Data.Selections 
{
    using System.Collections.Generic;

    /// <summary>
    /// A base class for selection transformation visitors.
    /// </summary>
    internal abstract class TransformSelectionVisitor : SelectionVisitor
    {
        /// <summary>
        /// Each Visit call pushes exactly one rebuilt node. A parent pops its children's results
        /// after visiting them.
        /// </summary>
        private readonly Stack<Selection> leafs = new Stack<Selection>();

        /// <summary>
        /// Returns the transformed selection.
        /// </summary>
        /// <returns>The transformed selection.</returns>
        public virtual Selection GetTransformedSelection()
        {
            // Call this once, after the root has accepted the visitor; the stack then holds
            // exactly the rebuilt root.
            return this.leafs.Pop();
        }

        /// <inheritdoc/>
        public override void Visit(IndexSetSelection selection)
        {
            this.CommitTranslate(selection);
        }

        /// <inheritdoc/>
        public override void Visit(EmptySelection selection)
        {
            this.CommitTranslate(selection);
        }

        /// <inheritdoc/>
        public override void Visit(FullSelection selection)
        {
            this.CommitTranslate(selection);
        }

        /// <inheritdoc/>
        public override void Visit(IntersectSelection selection)
        {
            // The base visit recurses into the children, and each child leaves one result on the
            // stack.
            base.Visit(selection); // Handle subsets

            // GetChildren hands the results back in their original child order.
            IEnumerable<Selection> children = this.GetChildren(selection.ChildCount);

            this.CommitTranslate(new IntersectSelection(children));
        }

        /// <inheritdoc/>
        public override void Visit(NotSelection selection)
        {
            base.Visit(selection); // Handle subsets

            this.CommitTranslate(new NotSelection(this.GetSingleChild()));
        }

        /// <inheritdoc/>
        public override void Visit(GhostSelection selection)
        {
            base.Visit(selection); // Handle subsets

            this.CommitTranslate(new GhostSelection(this.GetSingleChild()));
        }

        /// <inheritdoc/>
        public override void Visit(SubtractSelection selection)
        {
            base.Visit(selection); // Handle subsets

            // Second was pushed last, so it must be popped first.
            Selection second = this.GetSingleChild();
            Selection first = this.GetSingleChild();

            this.CommitTranslate(new SubtractSelection(first, second));
        }

        /// <inheritdoc/>
        public override void Visit(XorSelection selection)
        {
            base.Visit(selection); // Handle subsets

            // Same pop order as SubtractSelection: second, then first.
            Selection second = this.GetSingleChild();
            Selection first = this.GetSingleChild();

            this.CommitTranslate(new XorSelection(first, second));
        }

        /// <inheritdoc/>
        public override void Visit(CombineSelection selection)
        {
            base.Visit(selection); // Handle subsets

            IEnumerable<Selection> children = this.GetChildren(selection.ChildCount);

            this.CommitTranslate(new CombineSelection(children));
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
            // This relies on ChildCount equalling the number of named selections, in the same
            // order, so each rebuilt child pairs with its key.
            int counter = 0;
            foreach (Selection selection1 in this.GetChildren(selection.ChildCount))
            {
                newNamedSelections.Add(namedSelections[counter].Key, selection1);
                counter++;
            }

            this.CommitTranslate(selection.ReplaceNamedSelections(newNamedSelections));
        }

        /// <summary>
        /// Commit the translated selection to be the current top node.
        /// </summary>
        /// <param name="selection">The selection to commit.</param>
        protected void CommitTranslate(Selection selection)
        {
            this.leafs.Push(selection);
        }

        /// <summary>
        /// Retrieve the translated selection that is the current in top of the tree.
        /// </summary>
        /// <returns>The top selection node.</returns>
        protected Selection GetSingleChild()
        {
            return this.leafs.Pop();
        }

        /// <summary>
        /// Get a collection of the current top N selections in the tree, with [Bottom, Middle, Top Top] order.
        /// </summary>
        /// <param name="numberOfLeafs">The number of leafs to get.</param>
        /// <returns>A list of the current top N selections.</returns>
        protected IEnumerable<Selection> GetChildren(int numberOfLeafs)
        {
            // For example, with A, B, C pushed in that order, popping gives C, B, A. Pushing those
            // onto a new stack and enumerating it yields A, B, C.
            var children = new Stack<Selection>(numberOfLeafs);
            for (int i = 0; i < numberOfLeafs; i++)
            {
                children.Push(this.leafs.Pop());
            }

            return children;
        }
    }
}
