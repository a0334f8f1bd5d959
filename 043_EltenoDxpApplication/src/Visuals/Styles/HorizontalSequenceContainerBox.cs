/*
 * A container that lines its children up left to right. Sizing sums the children's widths and
 * takes the tallest height. Layout places each child after the previous one and gives it its
 * preferred size against the width still left.
 */
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.Styles;
using static Elteno.Dxp.Framework.Styles.ContainmentModel;

namespace Elteno.Dxp.Application.Visuals.Styles
{
	internal class HorizontalSequenceContainerBox : SequenceContainerBox
	{

		public HorizontalSequenceContainerBox(INode styleNode, Box parent) : base(styleNode, parent)
		{
		}

		public HorizontalSequenceContainerBox(IIndexedNode styleNode, Box parent) : base(styleNode, parent)
		{
		}

		public override Size GetPreferredInnerSize(Size proposedInnerSize)
		{
			// Without this check, Max over no children would throw InvalidOperationException.
			if (!HasChildren)
				return Size.Empty;

			// Each child is measured against the full proposed size, once for the sum and once for
			// the maximum.
			int totalWidth = EnumerateChildren().Sum(child => child.GetPreferredOuterSize(proposedInnerSize).Width);
			int maxHeight = EnumerateChildren().Max(child => child.GetPreferredOuterSize(proposedInnerSize).Height);

			return new Size(totalWidth, maxHeight);
		}

		public override void LayoutSubtree(Size outerSize)
		{
			var borders = this.GetPaddingBorderMargin();
			// For example, with 100 px available and children 30 and 50 wide, the first sits at
			// PaddingLeft, the second at PaddingLeft+30, and 20 px remain.
			var borderBoxSize = outerSize.SafeSubtract(borders);
			var position = new Point(PaddingLeft, PaddingTop);
			var remainingSize = borderBoxSize;
			int biggestHeight = 0;

			foreach (Box child in EnumerateChildren())
			{
				Size outerChildSize = child.GetPreferredOuterSize(remainingSize);
				child.Position = position;
				child.OuterSize = outerChildSize;

				position = position.OffsetX(outerChildSize.Width);
				remainingSize = remainingSize.SafeSubtractWidth(outerChildSize.Width);
				biggestHeight = System.Math.Max(biggestHeight, outerChildSize.Height); // Child heights
			}
			// The inner size keeps the available width but takes the tallest child's height.
			borderBoxSize.Height = biggestHeight; // Max child height
			InnerSize = borderBoxSize;
		}
	}
}
