using static Elteno.Dxp.Framework.Styles.ContainmentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Xml;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Application.Visuals.Styles
{
    /// <summary>
    /// A styled ContainerBox with an assumption that children are laid out in a sequence.
    /// This is a private class for the Elteno Platform. Use at own risk!
    /// </summary>
    internal abstract class SequenceContainerBox : ContainerBox
    {
        /// <summary>
        /// Order matters: a child's index here sets its first, last, odd and even pseudo classes
        /// and its place in the bundle.
        /// </summary>
        private readonly List<Box> children = new List<Box>();

        /// <summary>
        /// Creates a new SequenceContainerBox.
        /// </summary>
        /// <param name="styleNode">The style node.</param>
        /// <param name="parent">The parent.</param>
        protected SequenceContainerBox(INode styleNode, Box parent)
            : base(styleNode, parent)
        {
        }

        /// <summary>
        /// Creates a new SequenceContainerBox.
        /// </summary>
        /// <param name="styleNode">The style node.</param>
        /// <param name="parent">The parent.</param>
        protected SequenceContainerBox(IIndexedNode styleNode, Box parent)
            : base(styleNode, parent)
        {
        }

        /// <summary>
        /// Gets a list of children
        /// </summary>
        public List<Box> Children
        {
            get { return children; }
        }

        /// <summary>
        /// Add a child.
        /// </summary>
        /// <param name="box">The child.</param>
        public void AddChild(Box box)
        {
            // Fails unless the box was made with this container as its parent, so the style tree
            // and the child list stay in step.
            Robustness.Validate(this == box.Parent, "Attempt to add child with wrong parent.");
            Children.Add(box);
        }

        /// <summary>
        /// Adds a set of children.
        /// </summary>
        /// <param name="boxes">The children.</param>
        public void AddChildren(IEnumerable<Box> boxes)
        {
            foreach (var box in boxes)
            {
                AddChild(box);
            }
        }

        /// <summary>
        /// Assigns a set of pseudo classes in the subtree rooted in this styled element,
        /// including the styled element itself. The method should clear away any existing
        /// pseudo class assignment.
        /// </summary>
        public override void AssignPseudoClassesInSubtree()
        {
            // The base call runs first, then the sequence classes are added on top of what it
            // assigned.
            base.AssignPseudoClassesInSubtree();
            for (int i = 0; i < Children.Count; i++)
            {
                // Count is read on every pass; with 3 children, index 2 gets last and odd.
                Children[i].AddPseudoClasses(PseudoClasses.ForSequenceElement(i, Children.Count));
            }
        }

        /// <summary>
        /// Enumerate the children of this styled element in the rendering tree.
        /// </summary>
        public override IEnumerable<Box> EnumerateChildren()
        {
            return Children;
        }

        /// <summary>
        /// Appends this box and all its descendants to the bundle.
        /// </summary>
        /// <param name="bundle">The bundle.</param>
        /// <param name="includeClasses">if classes should be included in the bundle.</param>
        protected override void AppendToBundle(JsonBundle bundle, bool includeClasses)
        {
            base.AppendToBundle(bundle, includeClasses);
            // Children are written in list order, each with the same includeClasses flag as this
            // box.
            bundle["children"] = Children.Select(c => c.ToBundle(includeClasses)).ToArray();
        }
    }
}
