/*
 * A container with three children, icon, text and button, each built by a factory delegate with
 * this box as its parent. Layout sizes the icon and the button as squares whose side is the text
 * height, and gives the text the width between them. The three children are also written to the
 * bundle under "icon", "text" and "button".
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
	internal class IconTextButtonBox : ContainerBox
	{
		private readonly Box iconBox;
		private readonly Box textBox;
		private readonly Box buttonBox;

		public IconTextButtonBox(INode styleNode, Box parent, Func<Box, Box> createIcon, Func<Box, Box> createText, Func<Box, Box> createButton)
			: base(styleNode, parent)
		{
			Robustness.ValidateArgumentNotNull(nameof(createIcon), createIcon);
			Robustness.ValidateArgumentNotNull(nameof(createText), createText);
			Robustness.ValidateArgumentNotNull(nameof(createButton), createButton);

			// The factories run in the order icon, text, button, and all three delegates must be
			// non-null.
			iconBox = createIcon(this);
			textBox = createText(this);
			buttonBox = createButton(this);
		}

		public override IEnumerable<Box> EnumerateChildren()
		{
			yield return iconBox;
			yield return textBox;
			yield return buttonBox;
		}

		public override Size GetPreferredInnerSize(Size proposedInnerSize)
		{
			Size iconSize = iconBox.GetPreferredOuterSize(proposedInnerSize);
			Size remaining = proposedInnerSize.SafeSubtract(iconSize);
			Size textSize = textBox.GetPreferredOuterSize(remaining);
			// The button's space is the proposed size minus the text size only.
			remaining = proposedInnerSize.SafeSubtract(textSize);
			Size buttonSize = buttonBox.GetPreferredOuterSize(remaining);
			// The height comes from the text and the button only.
			return new Size(iconSize.Width + textSize.Width + buttonSize.Width, Math.Max(textSize.Height, buttonSize.Height));
		}

		public override void LayoutSubtree(Size outerSize)
		{
			Size borders = this.GetPaddingBorderMargin();
			Size borderBoxSize = outerSize.SafeSubtract(borders);
			Point position = new Point(PaddingLeft, PaddingTop);
			// With a border box of 200x24 and a text height of 20, the icon is 20x20 at the
			// padding corner, the text is 160x24 at +20, and the button is 20x20 at +180.
			var textSize = textBox.GetPreferredOuterSize(borderBoxSize);
			var iconSize = new Size(textSize.Height, textSize.Height);
			iconBox.Position = position;
			iconBox.OuterSize = iconSize;
			textBox.Position = position.OffsetX(iconSize.Width);
			textBox.OuterSize = borderBoxSize.SafeSubtractWidth(2 * iconSize.Width);
			buttonBox.Position = position.OffsetX(iconSize.Width + textBox.OuterSize.Width);
			buttonBox.OuterSize = iconSize;
		}

		protected override void AppendToBundle(JsonBundle bundle, bool includeClasses)
		{
			base.AppendToBundle(bundle, includeClasses);
			bundle["icon"] = iconBox.ToBundle(includeClasses);
			bundle["text"] = textBox.ToBundle(includeClasses);
			bundle["button"] = buttonBox.ToBundle(includeClasses);
		}

	}
}
