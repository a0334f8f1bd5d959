/*
 * Mutable set of rule attributes: color, marker shape, font style, the hide-matched-items and
 * per-trellis evaluation flags, and a display name, each read and written through plain properties
 * with no validation.
 */
using System.Drawing;
using Elteno.Dxp.Drawing.Enums;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	internal class RuleAttributes
	{
		private Color color;
		private MarkerShape shape;
		private SfFontStyle fontStyle;
		private bool hideMatchedItems;
		private bool evaluatePerTrellis;

		public RuleAttributes()
		{
			// Defaults are no color (Color.Empty), no shape (null), regular font and both flags
			// off; DisplayName stays null until set.
			this.color = Color.Empty;
			this.shape = null;
			this.fontStyle = SfFontStyle.Regular;
			this.hideMatchedItems = false;
			this.evaluatePerTrellis = false;
		}

		public MarkerShape Shape
		{
			get { return shape; }
			set { shape = value; }
		}

		public SfFontStyle FontStyle
		{
			get { return fontStyle; }
			set { fontStyle = value; }
		}

		public Color Color
		{
			get { return color; }
			set { color = value; }
		}

		public bool HideMatchedItems
		{
			get { return hideMatchedItems; }
			set { this.hideMatchedItems = value; }
		}

		public bool EvaluatePerTrellis
		{
			get { return this.evaluatePerTrellis; }
			set { this.evaluatePerTrellis = value; }
		}

		public string DisplayName { get; set; }
	}
}
