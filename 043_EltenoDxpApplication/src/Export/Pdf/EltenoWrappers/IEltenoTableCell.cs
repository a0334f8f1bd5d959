/*
 * Read-only view of one table cell for export: text, link, font, text, background and border
 * colors, alignment, wrapping, border style, kind, an optional image and integer bounds. Range
 * gives the cell range the cell belongs to, and IsUpperLeftInRange is a flag about the cell's
 * position in that range. The underlying TableCell is also exposed.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal;

using System.Drawing;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	/// <summary>
	/// Wrapper for Elteno.Dxp.Application.Visuals.TableCell
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IEltenoTableCell
	{
		SfStringAlignment HorizontalAlignment
		{
			get;
		}

		Rectangle Bounds
		{
			get;
		}

		bool CanHaveImage
		{
			get;
		}

		string Text
		{
			get;
		}

		bool WordWrap
		{
			get;
		}

		EltenoTableCellType CellType
		{
			get;
		}

		Color TextColor
		{ 
			get; 
		}

		string Link
		{
			get;
		}

		SfFont Font
		{
			get;
		}

		EltenoTableCellBorderStyle BorderStyle
		{
			get;
		}

		Color BackgroundColor
		{ get; }

		Color BorderColor
		{ get; }

		bool IsUpperLeftInRange
		{
			get;
		}

		IEltenoCellRange Range
		{
			get;
		}

		SfImage Image
		{
			get;
		}

		TableCell TableCell
		{
			get;
		}

	}
}
