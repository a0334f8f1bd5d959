using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Describes a line style palette, a collection of line styles.
	/// </summary>
	/// <since>4.1</since>
	[DoNotUseOutsideAssembly]
	internal sealed class LineStylePalette
	{
		private List<LineStyle> lineStyles;

		/// <summary>
		/// Initializes a new instance of the <see cref="LineStylePalette"/> class.
		/// </summary>
		/// <since>4.1</since>
		public LineStylePalette()
		{
			lineStyles = new List<LineStyle>();
		}

		/// <summary>
		/// Gets the line styles in the palette.
		/// </summary>
		/// <since>4.1</since>
		public IList<LineStyle> LineStyles
		{
			get { return lineStyles; }
		}

		/// <summary>
		/// Fills in a default set of line styles into the palette.
		/// </summary>
		/// <since>4.1</since>
		public void SetDefaults()
		{
			// This order fixes which style each successive index gets: Single, Dot, Dash, then
			// Double.
			LineStyle[] defaults = { LineStyle.Single, LineStyle.Dot, LineStyle.Dash, LineStyle.Double };
			// The defaults are appended, so calling this twice produces duplicate entries.
			lineStyles.AddRange(defaults);
		}

		/// <summary>
		/// Gets a default line style palette.
		/// </summary>
		/// <since>4.1</since>
		public static LineStylePalette Default
		{
			get
			{
				// Each call builds a new palette, so callers can change the returned list without
				// affecting anyone else.
				LineStylePalette stylePalette = new LineStylePalette();
				stylePalette.SetDefaults();
				return stylePalette;
			}
		}
	}
}
