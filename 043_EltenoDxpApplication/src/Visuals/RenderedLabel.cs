using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// A label drawn in a visualization, remembered after rendering so that it can be picked: its
	/// bounds (and those of an icon beside it), its text, the tooltip shown for it and an optional
	/// tag that the picking code reads (a category key, a sector index, ...).
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class RenderedLabel : IPlotDetails
	{
		/// <summary>
		/// The kind of background a label is drawn on, which decides the text color.
		/// </summary>
		internal enum LabelBackgroundType
		{
			/// <summary>The label lies on a light background.</summary>
			Light,

			/// <summary>The label lies on a dark background.</summary>
			Dark,

			/// <summary>The label lies partly on a light and partly on a dark background.</summary>
			Mixed
		}

		private readonly RectangleF bounds;
		private readonly RectangleF iconBounds;
		private readonly string label;
		private readonly string toolTip;
		private readonly int maxToolTipLength;

		/// <summary>
		/// Creates a label whose tooltip is its own text.
		/// </summary>
		public RenderedLabel(RectangleF bounds, string label)
			: this(bounds, label, label, null, null)
		{
		}

		/// <summary>
		/// Creates a label with an icon beside it; both areas pick the label.
		/// </summary>
		public RenderedLabel(RectangleF textBounds, RectangleF iconBounds, string label)
			: this(textBounds, label, label, null, null)
		{
			this.iconBounds = iconBounds;
		}

		/// <summary>
		/// Creates a label with its own tooltip.
		/// </summary>
		public RenderedLabel(RectangleF bounds, string label, string toolTip)
			: this(bounds, label, toolTip, null, null)
		{
		}

		/// <summary>
		/// Creates a label with its own tooltip. A null <paramref name="id"/> gives the label an id
		/// built from its text and tooltip.
		/// </summary>
		public RenderedLabel(RectangleF bounds, string label, string toolTip, string id, object tag = null)
			: this(bounds, label, toolTip, id, tag, TextPlotDetail.DefaultMaxStringLength)
		{
		}

		private RenderedLabel(RectangleF bounds, string label, string toolTip, string id, object tag, int maxToolTipLength)
		{
			this.bounds = bounds;
			this.label = label;
			this.toolTip = toolTip;
			this.maxToolTipLength = maxToolTipLength;
			this.Id = id ?? HashValueBuilder.CreateHashValueForDataValues(label ?? string.Empty, toolTip ?? string.Empty).AsHexString();
			this.Tag = tag;
			this.Background = LabelBackgroundType.Light;
		}

		/// <summary>
		/// Creates a label whose tooltip may be longer than that of an ordinary label, for labels
		/// that are often cut short on screen.
		/// </summary>
		public static RenderedLabel CreateWithLongTooltip(RectangleF bounds, string label)
		{
			return new RenderedLabel(bounds, label, label, null, null, TextPlotDetail.LongMaxStringLength);
		}

		/// <summary>
		/// Gets the bounds of the label text.
		/// </summary>
		public RectangleF Bounds
		{
			get { return bounds; }
		}

		/// <summary>
		/// Gets the bounds of the icon beside the label, empty when it has none.
		/// </summary>
		public RectangleF IconBounds
		{
			get { return iconBounds; }
		}

		/// <summary>
		/// Gets the text of the label.
		/// </summary>
		public string Label
		{
			get { return label; }
		}

		/// <summary>
		/// Gets the tooltip of the label.
		/// </summary>
		public string ToolTip
		{
			get { return toolTip; }
		}

		/// <summary>
		/// Gets or sets the id of the label.
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		/// Gets or sets an object that the picking code attaches to the label.
		/// </summary>
		public object Tag { get; set; }

		/// <summary>
		/// Gets or sets the data rows the label stands for.
		/// </summary>
		public IndexSet Rows { get; set; }

		/// <summary>
		/// Gets or sets the kind of background the label is drawn on.
		/// </summary>
		public LabelBackgroundType Background { get; set; }

		/// <summary>
		/// Gets the tooltip of the label as plot details; none when the label has no tooltip.
		/// </summary>
		public IList<IPlotDetail> Details
		{
			get
			{
				var details = new List<IPlotDetail>();
				if (!string.IsNullOrEmpty(toolTip))
				{
					details.Add(new TextPlotDetail(toolTip, maxToolTipLength));
				}

				return details;
			}
		}
	}
}
