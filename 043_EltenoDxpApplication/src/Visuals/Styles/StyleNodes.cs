/*
 * Lays out display boxes for style nodes in two ways: side by side as a text-then-button pair, or
 * stacked top to bottom in a sequence. Each container asks its children for preferred outer sizes
 * against the space still left. It places each child at a running offset that starts at the
 * padding, then reduces the remaining space through the SafeSubtract helpers by what that child
 * took. The pair box and the text box also write their parts into a JSON bundle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Styles;
using static Elteno.Dxp.Framework.Styles.ContainmentModel;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Visuals.Styles
{
    /// <summary>
    /// A display item corresponding to a style node with a text child and a button child.
    /// </summary>
    internal class TextButtonBox : ContainerBox
    {
        private readonly Box textBox;
        private readonly Box buttonBox;

        /// <summary>
        /// The factories receive this box as the parent. Both must be non-null, or validation fails
        /// before any child is built.
        /// </summary>
        public TextButtonBox(INode styleNode, Box parent, Func<Box, Box> createText, Func<Box, Box> createButton)
            : base(styleNode, parent)
        {
            Robustness.ValidateArgumentNotNull("createText", createText);
            Robustness.ValidateArgumentNotNull("createButton", createButton);

            // Text is created before the button, which matches the order EnumerateChildren yields
            // them and therefore the left-to-right layout order.
            textBox = createText(this);
            buttonBox = createButton(this);
        }

        public override IEnumerable<Box> EnumerateChildren()
        {
            yield return textBox;
            yield return buttonBox;
        }

        public override System.Drawing.Size GetPreferredInnerSize(System.Drawing.Size proposedInnerSize)
        {
            // The text takes its preferred width from the full proposal and the button is offered
            // the rest; for example, a 200-wide proposal with 150-wide text offers the button 50.
            var textSize = textBox.GetPreferredOuterSize(proposedInnerSize);
            var innerSize = proposedInnerSize.SafeSubtractWidth(textSize.Width);
            var buttonSize = buttonBox.GetPreferredOuterSize(innerSize);

            // Widths add because the children sit side by side, and the taller child sets the
            // height.
            System.Drawing.Size preferredInnerSize = new System.Drawing.Size(textSize.Width + buttonSize.Width, Math.Max(textSize.Height, buttonSize.Height));
            return preferredInnerSize;

        }

        public override void LayoutSubtree(System.Drawing.Size outerSize)
        {
            System.Drawing.Size borderPaddingMarginSize = this.GetPaddingBorderMargin();
            // Children are placed within the outer size minus padding, border and margin.
            System.Drawing.Size innerSize = outerSize.SafeSubtract(borderPaddingMarginSize);

            // The first child starts at the left and top padding offsets.
            System.Drawing.Point position = new System.Drawing.Point(this.PaddingLeft, this.PaddingTop);
            System.Drawing.Size size = innerSize;
            foreach (Box child in EnumerateChildren())
            {
                System.Drawing.Size proposedChildOuterSize = child.GetPreferredOuterSize(size);

                child.Position = position;
                child.OuterSize = proposedChildOuterSize;

                // Each child shifts the next one right by its width and narrows the space left;
                // for example, with 150-wide text, the button starts at x = PaddingLeft + 150.
                position = position.OffsetX(proposedChildOuterSize.Width);
                size = size.SafeSubtractWidth(proposedChildOuterSize.Width);
            }
        }

        protected override void AppendToBundle(JsonBundle bundle, bool includeClasses)
        {
            base.AppendToBundle(bundle, includeClasses);
            // Both children are written under the fixed keys "text" and "button", after the base
            // entries.
            bundle["text"] = this.textBox.ToBundle(includeClasses);
            bundle["button"] = this.buttonBox.ToBundle(includeClasses);
        }
    }

    /// <summary>
    /// A display item corresponding to a style node with a text value.
    /// </summary>
    internal class TextValueBox : Box
    {
        private readonly string value;

        /// <summary>
        /// Uses the containment model's TextBox node as the style node.
        /// </summary>
        public TextValueBox(Box parent, string value)
            : this(ContainmentModel.TextBox, parent, value)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextValueBox"/> class.
        /// </summary>
        public TextValueBox(INode styleNode, Box parent, string value)
            : base(styleNode, parent)
        {
            // The value must not be null, because it is written directly into the bundle.
            Robustness.ValidateArgumentNotNull("value", value);

            this.value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextValueBox"/> class.
        /// </summary>
        public TextValueBox(IIndexedNode indexedStyleNode, Box parent, string value)
            : base(indexedStyleNode, parent)
        {
            Robustness.ValidateArgumentNotNull("value", value);

            this.value = value;
        }

        public string Value
        {
            get
            {
                return value;
            }
        }

        public override System.Drawing.Size GetPreferredInnerSize(System.Drawing.Size proposedInnerSize)
        {
            // Takes the whole proposed width and a height of one font line.
            return new System.Drawing.Size(proposedInnerSize.Width, this.GetFontHeight());
        }

        protected override void AppendToBundle(JsonBundle bundle, bool includeClasses)
        {
            base.AppendToBundle(bundle, includeClasses);
            bundle["value"] = value;
        }
    }

    /// <summary>
    /// A display item corresponding to a style node with multiple stacked children.
    /// </summary>
    internal class VerticalSequenceContainerBox : SequenceContainerBox
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VerticalSequenceContainerBox"/> class.
        /// </summary>
        public VerticalSequenceContainerBox(INode styleNode, Box parent)
            : base(styleNode, parent)
        {

        }

        public override System.Drawing.Size GetPreferredInnerSize(System.Drawing.Size proposedInnerSize)
        {
            // Height is the sum of every child's preferred height, each measured against the full
            // proposal rather than the space left; width is the full proposed width.
            int height = EnumerateChildren().Sum(child => child.GetPreferredOuterSize(proposedInnerSize).Height);

            System.Drawing.Size preferredInnerSize = new System.Drawing.Size(proposedInnerSize.Width, height);
            return preferredInnerSize;
        }

        public override void LayoutSubtree(System.Drawing.Size outerSize)
        {
            System.Drawing.Size borderPaddingMarginSize = this.GetPaddingBorderMargin();
            System.Drawing.Size innerSize = outerSize.SafeSubtract(borderPaddingMarginSize);

            System.Drawing.Point position = new System.Drawing.Point(this.PaddingLeft, this.PaddingTop);
            System.Drawing.Size size = innerSize;
            foreach (Box child in EnumerateChildren())
            {
                System.Drawing.Size proposedChildOuterSize = child.GetPreferredOuterSize(size);

                child.Position = position;
                child.OuterSize = proposedChildOuterSize;

                // Each child pushes the next one down and reduces the remaining height; for
                // example, children 20 and 30 high are placed at y = PaddingTop and y = PaddingTop
                // + 20.
                position = position.OffsetY(proposedChildOuterSize.Height);
                size = size.SafeSubtractHeight(proposedChildOuterSize.Height);
            }
        }
    }
}
