using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using static Elteno.Dxp.Framework.Styles.ContainmentModel;
using INode = Elteno.Dxp.Framework.Styles.ContainmentModel.INode;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Elteno.Dxp.Application.Visuals.Styles
{
    /// <summary>
    /// A shape for an element to be styled.
    /// This is a private class for the Elteno Platform. Use at own risk!
    /// </summary>
    [DebuggerDisplay("Shape {Name}")]
    internal class Shape : IStyledElement, IStyleExpressionEnvironmentCache
    {
        /// <summary>
        /// Shared empty list for classes and pseudo classes; a shape never carries any of its own.
        /// </summary>
        private static readonly string[] Empty = new string[] { };
        private readonly Box parent;
        private readonly INode styleNode;
        private readonly StyleSheet styleSheet;
        /// <summary>
        /// Cached path; GetPath keeps it only while the parent's path is still the one it was built
        /// on.
        /// </summary>
        private StyledElementPath path;

        /// <summary>
        /// Creates a new shape.
        /// </summary>
        /// <param name="styleNode">The style node that describes how this shape is related to 
        /// its parent in its parent box in the style mechanism.</param>
        /// <param name="parent">The parent box.</param>
        /// <param name="overrideStyleSheet">An optional style sheet that will override the
        /// default one for this box and all its descendants.</param>
        /// <exception cref="ArgumentNullException">Is <paramref name="styleNode"/> is 
        /// <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">The <see cref="INode.Parent"/> property of 
        /// <paramref name="styleNode"/> is not the same instance as <paramref name="parent"/>.</exception>
        public Shape(INode styleNode, Box parent, StyleSheet overrideStyleSheet = null)
        {
            Robustness.ValidateArgumentNotNull("styleNode", styleNode);
            if (parent != null)
            {
                // The shape's style node must sit under the parent's style node, or the style
                // lookups would not match the element tree.
                Robustness.Validate(styleNode.Parent == parent.StyleNode, "Attempt to create a box with incorrect parent.");
                var parentStyleSheet = parent.StyleSheet;
                if (parentStyleSheet != null)
                {
                    // Any override sheet is layered on the parent's sheet so the parent's rules
                    // still apply below it.
                    this.styleSheet = parentStyleSheet.AddOverride(overrideStyleSheet);
                }
                else
                {
                    // A null parent skips this block, leaving the style sheet null for this
                    // constructor.
                    this.styleSheet = overrideStyleSheet;
                }
            }
            this.styleNode = styleNode;
            this.parent = parent;
        }

        /// <summary>
        /// Creates a new shape.
        /// </summary>
        /// <param name="indexedStyleNode">An Indexed node that can create the Node that describes how this shape is related to 
        /// its parent in its parent box in the style mechanism.</param>
        /// <param name="parent">The parent box.</param>
        /// <param name="overrideStyleSheet">An optional style sheet that will override the
        /// default one for this box and all its descendants.</param>
        /// <exception cref="ArgumentNullException">Is <paramref name="styleNode"/> is 
        /// <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">The <see cref="INode.Parent"/> property of 
        /// <paramref name="styleNode"/> is not the same instance as <paramref name="parent"/>.</exception>
        public Shape(IIndexedNode indexedStyleNode, Box parent, StyleSheet overrideStyleSheet = null)
            : this(indexedStyleNode[parent.StyleNode], parent, overrideStyleSheet)
        { }

        /// <summary>
        /// Creates a root shape.
        /// </summary>
        /// <param name="styleNode">The node that describes how this shape is related to its parent in its parent box in the style mechanism.</param>
        /// <param name="styleSheet">The root style sheet.</param>
        /// <exception cref="ArgumentNullException">Is <paramref name="styleNode"/> is 
        /// <see langword="null"/> or if <paramref name="styleSheet"/> is.</exception>
        /// <exception cref="ArgumentException">The <see cref="INode.Parent"/> property of 
        /// <paramref name="styleNode"/> is not <see langword="null"/> or if 
        /// <paramref name="styleSheet"/> is not a root style sheet, i.e. its 
        /// <see cref="StyleSheet.Parent"/> property is not <see langword="null"/>.</exception>
        public Shape(INode styleNode, StyleSheet styleSheet)
        {
            Robustness.ValidateArgumentNotNull("styleNode", styleNode);
            Robustness.ValidateArgumentNotNull("styleSheet", styleSheet);
            this.styleNode = styleNode;
            this.parent = null;
            this.styleSheet = styleSheet;
        }

        /// <summary>
        /// The environment to use when evaluating the StyleExpressions defined in the StyleSheet.
        /// The environment is often created by the parent <see cref="Box"/>, and then attached to
        /// the <see cref="Shape"/>. This is especially common for <see cref="Shape"/> objects that
        /// are the root element of the visual structure, such as legend shapes and box shapes.
        /// </summary>
        public StyleExpressionEnvironment Environment { get; set; }

        /// <summary>
        /// Gets the fill color to use when rendering this shape.
        /// </summary>
        public Paint Fill
        {
            get { return BoxPropertyNames.Fill.GetValue(StyleSheet, this); }
        }

        /// <summary>
        /// Gets the name of this styled element, which is the name of its style node.
        /// </summary>
        public string Name
        {
            get
            {
                return StyleNode.Name;
            }
        }

        /// <summary>
        /// Gets the parent box.
        /// </summary>
        public Box Parent
        {
            get { return parent; }
        }

        /// <summary>
        /// Gets whether this shape is a root, i.e. the top-most box in the visual structure.
        /// </summary>
        public bool IsStyleRoot
        {
            // A shape is never a style root, even when built with the root constructor.
            get { return false; }
        }

        /// <summary>
        /// Gets the stroke color to use when rendering this shape.
        /// </summary>
        public Paint Stroke
        {
            get { return BoxPropertyNames.Stroke.GetValue(StyleSheet, this); }
        }

        /// <summary>
        /// Gets the stroke width to use when rendering this shape.
        /// </summary>
        public int StrokeWidth
        {
            get { return BoxPropertyNames.StrokeWidth.GetValue(StyleSheet, this); }
        }


        /// <summary>
        /// Gets the style node that describes how this box is related to its parent in its parent box 
        /// in the style mechanism.
        /// </summary>
        public INode StyleNode
        {
            get { return this.styleNode; }
        }

        /// <summary>
        /// Gets the style sheet.
        /// </summary>
        public StyleSheet StyleSheet
        {
            get { return this.styleSheet; }
        }

        /// <summary>
        /// Try to get the computed color of the fill brush.
        /// </summary>
        public ColorInfo? FillColor
        {
            get
            {
                ColorInfo color;
                if (TryGetFillColor(out color))
                {
                    return color;
                }
                return null;
            }
        }

        /// <summary>
        /// Try to get the computed color of the Stroke brush.
        /// </summary>
        public ColorInfo? StrokeColor
        {
            get
            {
                ColorInfo color;
                if (TryGetStrokeColor(out color))
                {
                    return color;
                }
                return null;
            }
        }

        IStyledElement IStyledElement.Parent
        {
            get { return parent; }
        }

        /// <summary>
        /// Creates a path of shapes from a node in the style containment tree using the
        /// specified style sheet.
        /// </summary>
        /// <param name="styleNode">The style node that contributed to the creation of the shape</param>
        /// <param name="styleSheet">The style sheet to set in the path.</param>
        public static Shape CreatePath(INode styleNode, StyleSheet styleSheet)
        {
            Robustness.ValidateArgumentNotNull("styleNode", styleNode);
            if (styleNode.Parent == null)
            {
                return new Shape(styleNode, styleSheet);
            }

            // Builds the parent boxes up to the root first, so the shape always has a full
            // ancestor chain.
            var parent = Box.CreatePath(styleNode.Parent, styleSheet);
            // Note that we create a unique shape per visual element. There is no style override
            // defined for the shape itself, so instead of creating an unique style sheet we
            // use the default one of the parent.
            return new Shape(styleNode, parent, null);
        }

        /// <summary>
        /// Creates a path of shapes from a node in the style containment tree using the
        /// specified style sheet.
        /// </summary>
        /// <param name="styleNode">The style node that contributed to the creation of the shape</param>
        /// <param name="node">The document node to read the <see cref="StyleSheet"/> from.</param>
        public static Shape CreatePath(INode styleNode, DocumentNode node)
        {
            // The style sheet comes from the StyleManager service in the node's context.
            var styleManager = node.Context.GetService<StyleManager>();

            return CreatePath(styleNode, styleManager.StyleSheet);
        }

        /// <summary>
        /// Try to get the computed color of the fill brush.
        /// </summary>
        /// <param name="color">The color or the default value (transparent) if the fill
        /// does not resolve to a color.</param>
        /// <returns>true if fill resolved to a color false otherwise.</returns>
        public bool TryGetFillColor(out ColorInfo color)
        {
            return TryGetColor(Fill, out color);
        }

        /// <summary>
        /// Try to get the computed color of the stroke brush.
        /// </summary>
        /// <param name="color">The color or the default value (transparent) if the stroke
        /// does not resolve to a color.</param>
        /// <returns>true if stroke resolved to a color false otherwise.</returns>
        public bool TryGetStrokeColor(out ColorInfo color)
        {
            return TryGetColor(Stroke, out color);
        }

        /// <summary>
        /// Enumerates a set of class names assigned to a styled element.
        /// </summary>
        /// <returns>The class names.</returns>
        public IEnumerable<string> EnumerateClasses()
        {
            return Empty;
        }

        /// <summary>
        /// Enumerates a set of pseudo class names assigned to this styled element.
        /// </summary>
        /// <returns>The pseudo class names.</returns>
        public IEnumerable<string> EnumeratePseudoClasses()
        {
            return Empty;
        }

        /// <summary>
        /// Gets the styled element path from the root of the style element hierarchy to this element.
        /// </summary>
        public StyledElementPath GetPath()
        {
            if (path != null)
            {
                // Reuses the cached path only when the parent's current path is the same instance
                // it was built under; a rebuilt parent forces a new one.
                if (parent?.GetPath() == path.Parent)
                {
                    return path;
                }
            }
            path = StyledElementPath.Create(this);
            return path;
        }

        private bool TryGetColor(Paint paint, out ColorInfo color)
        {
            // The out value starts transparent so every false return leaves a defined colour.
            color = ColorInfo.Transparent;

            // A paint of none means nothing is drawn, so there is no colour to report.
            if (paint == Paint.None)
            {
                return false;
            }

            if (paint.HasColor)
            {
                color = paint.Color;
                return true;
            }

            // currentColor takes the parent box's colour; a shape with no parent cannot resolve it
            // and reports false.
            if (paint == Paint.CurrentColor && parent != null)
            {
                color = parent.Color;
                return true;
            }

            return false;
        }
    }
}
