/*
 * A container with exactly two children, an icon box and a text box, each built by a factory
 * delegate with this box as its parent. Sizing and layout work in one of two modes, chosen by
 * SizeIconByText: natural icon size with each child centred vertically, or a square icon whose
 * side is the text height. The layout value only chooses the bundle key for the icon.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.Styles;
using static Elteno.Dxp.Framework.Styles.ContainmentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Visuals.Styles
{
	/// <summary>
	/// Creates two children from the given creation delegates, one is normally a textbox and the other an image or button.
	///
	/// Normally only an icon, the layout enum allows it to be sort of subimg.
	///
	/// <see cref="SizeIconByText"/> will create a geometrically sound icon, which precisely matched the size of the text both horizontally and vertically.
	/// </summary>
	internal sealed class IconTextBox : ContainerBox
	{
		private readonly Box iconBox;
		private readonly Layout layout;
		private readonly Box textBox;

		public IconTextBox(INode styleNode, Box parent, Func<Box, Box> createIcon, Func<Box, Box> createText, Layout layout = Layout.Icon)
			: base(styleNode, parent)
		{
			Robustness.ValidateArgumentNotNull(nameof(createIcon), createIcon);
			Robustness.ValidateArgumentNotNull(nameof(createText), createText);

			// The icon factory runs before the text factory, and both delegates must be non-null.
			iconBox = createIcon(this);
			textBox = createText(this);
			this.layout = layout;
		}

		public Box IconBox
		{
			get { return iconBox; }
		}

		public Box TextBox
		{
			get { return textBox; }
		}

		/// <summary>
		/// Chooses between the natural icon size and a square icon sized to the text height; it is
		/// read on every sizing and layout call.
		/// </summary>
		public bool SizeIconByText { get; set; }

		public override IEnumerable<Box> EnumerateChildren()
		{
			yield return IconBox;
			yield return TextBox;
		}

		public override Size GetPreferredInnerSize(Size proposedInnerSize)
		{
			if (!SizeIconByText)
			{
				// The icon is measured first and the text gets the rest; an icon of 16x16 and text
				// of 80x20 give 96x20.
				Size iconSize = IconBox.GetPreferredOuterSize(proposedInnerSize);
				Size remaining = proposedInnerSize.SafeSubtract(iconSize);
				Size textSize = TextBox.GetPreferredOuterSize(remaining);
				return new Size(iconSize.Width + textSize.Width, Math.Max(iconSize.Height, textSize.Height));
			}
			else
			{
				// The text is measured once to get its height and again in the width left after
				// the square icon; with a text height of 20 and a width of 200, the text is
				// remeasured with 180.
				var textSize = textBox.GetPreferredOuterSize(proposedInnerSize);
				var iconSize = new Size(textSize.Height, textSize.Height);
				var remaining = proposedInnerSize.SafeSubtract(iconSize);
				textSize = textBox.GetPreferredOuterSize(remaining);
				return new Size(iconSize.Width + textSize.Width, textSize.Height);
			}
		}

		public override void LayoutSubtree(Size outerSize)
		{
			var borders = this.GetPaddingBorderMargin();
			var borderBoxSize = outerSize.SafeSubtract(borders);
			var position = new Point(PaddingLeft, PaddingTop);
			var remainingSize = borderBoxSize;
			if (!SizeIconByText)
			{
				foreach (Box child in EnumerateChildren())
				{
					Size outerChildSize = child.GetPreferredOuterSize(remainingSize);
					// Centres the child vertically: a height of 30 with a 20 px child gives a top
					// of 5, and a taller child is clamped to 0.
					int top = Math.Max(0, (borderBoxSize.Height - outerChildSize.Height) / 2);
					child.Position = new Point(position.X, position.Y + top);
					child.OuterSize = outerChildSize;

					position = position.OffsetX(outerChildSize.Width);
					remainingSize = remainingSize.SafeSubtractWidth(outerChildSize.Width);
				}
			}
			else
			{
				// Uses the same square rule as GetPreferredInnerSize, placing the icon at the
				// padding corner and the text to its right.
				var height = textBox.GetPreferredOuterSize(remainingSize).Height;
				var imgSize = new Size(height, height);
				iconBox.Position = position;
				iconBox.OuterSize = imgSize;

				position = position.OffsetX(imgSize.Width);
				remainingSize = remainingSize.SafeSubtractWidth(imgSize.Width);

				textBox.Position = position;
				textBox.OuterSize = textBox.GetPreferredOuterSize(remainingSize);
			}
		}

		protected override void AppendToBundle(JsonBundle bundle, bool includeClasses)
		{
			base.AppendToBundle(bundle, includeClasses);
			// The layout value decides whether the icon is stored under "icon" or "subImg".
			bundle[layout == Layout.Icon ? "icon" : "subImg"] = IconBox.ToBundle(includeClasses);
			bundle["text"] = TextBox.ToBundle(includeClasses);
		}

		public enum Layout
		{
			Icon,
			SubImg
		}
	}
}
