using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.TreemapComponents
{
	[DoNotUseOutsideAssembly]
	internal class TreemapCompositeHeaderLabel
	{
		#region Private members

		List<TreemapHeaderLabel> labels;
		RectangleF bounds;
		bool layoutValid;
		SizeF separatorSize;

		#endregion

		#region Constructor

		/// <summary>
		/// There is one label per zoom level. The level's Value is preferred and its Name is used
		/// when Value is empty. The level itself is kept in Tag so that a click can recover its
		/// path.
		/// </summary>
		public TreemapCompositeHeaderLabel(IList<TreemapZoomLevel> levels, SfFont font, ColorInfo textColor)
		{
			labels = new List<TreemapHeaderLabel>();

			// Build the list of headers
			foreach (var l in levels)
			{
				var label = new TreemapHeaderLabel(!String.IsNullOrEmpty(l.Value) ? l.Value : l.Name, font, textColor);
				label.Tag = l;
				labels.Add(label);
			}
		}

		#endregion

		#region Properties

		public RectangleF Bounds
		{
			get
			{
				return bounds;
			}

			set
			{
				bounds = value;
				// Any change of bounds forces a new measure and layout on the next render or hit
				// test.
				layoutValid = false;
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// This assumes there is at least one label, since labels[0] supplies the font used to
		/// measure the separator.
		/// </summary>
		private void Layout(RenderContext ctx)
		{
			if (layoutValid)
				return;

			using (ctx.UseFont(labels[0].Font))
			{
				using (ctx.UseStringFormat(labels[0].StringFormat))
				{
					separatorSize = ctx.MeasureString(Resources.LevelDelimiterDisplayString, 0);
				}
			}

			if (labels.Count == 1)
			{
				// A single header label will occupy all space available in the bound.
				labels[0].GetPreferredSize(ctx);
				labels[0].Bounds = Bounds;
			}
			else if (labels.Count > 1)
			{
				// Multiple labels, will layout horizontally with width equal to preferred size
				// as long as space is left in the bounds.
				int left = 0;
				foreach (var l in labels)
				{
					var s = l.GetPreferredSize(ctx);
					var b = new RectangleF(bounds.Left + left, bounds.Top, s.Width, bounds.Height);
					l.Bounds = b;

					// The running x position is rounded to whole pixels, and the separator width
					// is reserved after every label.
					left += (int)(b.Width + separatorSize.Width + 0.5f);
				}

				float overflow = Bounds.Right - labels[labels.Count - 1].Bounds.Right;

				if (overflow > 0)
				{
					// Everything fits with room left over
					int emptySpace = Math.Max(0, (int)(overflow / 2));
					foreach (var l in labels)
					{
						var b = l.Bounds;
						b.Offset(emptySpace, 0);
						l.Bounds = b;
					}
				}
				else if (overflow < 0)
				{
					// The labels do not fit completely. Need to shrink them. Use the same algorithm
					// as the header buttons do.
					int border = 20; // all labels are bordered, make sure the label can maintain a decent width
					int[] sizes = new int[labels.Count];
					// A size of zero means the root label gives up no width; every other label may
					// shrink down to a 20 pixel reserve.
					sizes[0] = 0; // Root label is never shrinked.
					for (int i = 1; i < labels.Count; i++)
					{
						sizes[i] = (int)labels[i].Bounds.Width - border;
					}

					// Asks for enough total shrink to absorb the overflow; deltaLayout[i] is how
					// much label i loses.
					int[] deltaLayout = ButtonShrinkAlgorithm.ShrinkLayout(sizes, (int)-overflow);

					// Now create the labels with the shrinked size
					left = 0;
					for (int i = 0; i < labels.Count; i++)
					{
						float width = labels[i].Bounds.Width - deltaLayout[i];
						var b = new RectangleF(bounds.Left + left, bounds.Top, width, bounds.Height);
						labels[i].Bounds = b;
						left += (int)(b.Width + separatorSize.Width + 0.5f);
					}
				}
			}
			layoutValid = true;
		}

		public void Render(RenderContext ctx)
		{
			Render(ctx, null);
		}

		public void Render(RenderContext ctx, TreemapHeaderLabel highlightLabel)
		{
			Layout(ctx);

			using (ctx.UseClip(bounds))
			{
				for (int i = 0; i < labels.Count; i++)
				{
					var l = labels[i];
					if (l == highlightLabel)
					{
						l.RenderHighlight(ctx);
					}
					else
					{
						l.Render(ctx);
					}
					if (i < labels.Count - 1)
					{
						using (ctx.UseFont(l.Font))
						{
							using (ctx.UseNewStringFormat(false))
							{
								// Always start with 'Near' alignment when rendering the separator labels
								ctx.DrawString(l.TextColor, Resources.LevelDelimiterDisplayString, new RectangleF(l.Bounds.Right, l.Bounds.Top, separatorSize.Width, bounds.Height));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Lays the labels out first, so hits match what was last drawn at the current bounds.
		/// </summary>
		public TreemapHeaderLabel HitTest(RenderContext ctx, PointF p)
		{
			Layout(ctx);
			foreach (var l in labels)
			{
				if (l.Bounds.Contains(p))
					return l;
			}
			return null;
		}
		#endregion
	}
}
