namespace Elteno.Dxp.Web.HtmlControls
{
	/// <summary>
	/// Typed keys of a <see cref="CssStyleCollection"/>; each maps to one CSS property name.
	/// </summary>
	internal enum HtmlTextWriterStyle
	{
		BackgroundColor,
		BackgroundImage,
		BorderCollapse,
		BorderColor,
		BorderStyle,
		BorderWidth,
		Color,
		Cursor,
		Direction,
		Display,
		Filter,
		FontFamily,
		FontSize,
		FontStyle,
		FontVariant,
		FontWeight,
		Height,
		Left,
		ListStyleImage,
		ListStyleType,
		Margin,
		MarginBottom,
		MarginLeft,
		MarginRight,
		MarginTop,
		Overflow,
		OverflowX,
		OverflowY,
		Padding,
		PaddingBottom,
		PaddingLeft,
		PaddingRight,
		PaddingTop,
		Position,
		TextAlign,
		TextDecoration,
		TextOverflow,
		Top,
		VerticalAlign,
		Visibility,
		Width,
		ZIndex
	}
}
