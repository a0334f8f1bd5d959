/*
 * Adds an enum-keyed indexer over the inherited string-keyed store by translating each style value
 * to its CSS property name. Both indexers land on the same entries, so
 * Style[HtmlTextWriterStyle.Width] and Style["width"] read and write one value, and HtmlTagControl
 * renders them as name:value pairs.
 */
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Web.HtmlControls
{
	internal sealed class CssStyleCollection : HtmlTagAttributeCollection
	{
		/// <summary>
		/// Get and set both go through TransformKey, so an unmapped value throws on reads as well
		/// as on writes. A key that was never set reads as an empty string from the base indexer.
		/// </summary>
		internal string this[HtmlTextWriterStyle key]
		{
			get
			{
				return this[TransformKey(key)];
			}
			set
			{
				this[TransformKey(key)] = value;
			}
		}

		/// <summary>
		/// Maps each case onto a lowercase hyphenated CSS name, for example MarginLeft to
		/// "margin-left". Supporting another style value needs a new case here.
		/// </summary>
		private static string TransformKey(HtmlTextWriterStyle style)
		{
			switch (style)
			{
				case HtmlTextWriterStyle.BackgroundColor:
					return "background-color";
				case HtmlTextWriterStyle.BackgroundImage:
					return "background-image";
				case HtmlTextWriterStyle.BorderCollapse:
					return "border-collapse";
				case HtmlTextWriterStyle.BorderColor:
					return "border-color";
				case HtmlTextWriterStyle.BorderStyle:
					return "border-style";
				case HtmlTextWriterStyle.BorderWidth:
					return "border-width";
				case HtmlTextWriterStyle.Color:
					return "color";
				case HtmlTextWriterStyle.Cursor:
					return "cursor";
				case HtmlTextWriterStyle.Direction:
					return "direction";
				case HtmlTextWriterStyle.Display:
					return "display";
				case HtmlTextWriterStyle.Filter:
					return "filter";
				case HtmlTextWriterStyle.FontFamily:
					return "font-family";
				case HtmlTextWriterStyle.FontSize:
					return "font-size";
				case HtmlTextWriterStyle.FontStyle:
					return "font-style";
				case HtmlTextWriterStyle.FontVariant:
					return "font-variant";
				case HtmlTextWriterStyle.FontWeight:
					return "font-weight";
				case HtmlTextWriterStyle.Height:
					return "height";
				case HtmlTextWriterStyle.Left:
					return "left";
				case HtmlTextWriterStyle.ListStyleImage:
					return "list-style-image";
				case HtmlTextWriterStyle.ListStyleType:
					return "list-style-type";
				case HtmlTextWriterStyle.Margin:
					return "margin";
				case HtmlTextWriterStyle.MarginBottom:
					return "margin-bottom";
				case HtmlTextWriterStyle.MarginLeft:
					return "margin-left";
				case HtmlTextWriterStyle.MarginRight:
					return "margin-right";
				case HtmlTextWriterStyle.MarginTop:
					return "margin-top";
				case HtmlTextWriterStyle.Overflow:
					return "overflow";
				case HtmlTextWriterStyle.OverflowX:
					return "overflow-x";
				case HtmlTextWriterStyle.OverflowY:
					return "overflow-y";
				case HtmlTextWriterStyle.Padding:
					return "padding";
				case HtmlTextWriterStyle.PaddingBottom:
					return "padding-bottom";
				case HtmlTextWriterStyle.PaddingLeft:
					return "padding-left";
				case HtmlTextWriterStyle.PaddingRight:
					return "padding-right";
				case HtmlTextWriterStyle.PaddingTop:
					return "padding-top";
				case HtmlTextWriterStyle.Position:
					return "position";
				case HtmlTextWriterStyle.TextAlign:
					return "text-align";
				case HtmlTextWriterStyle.TextDecoration:
					return "text-decoration";
				case HtmlTextWriterStyle.TextOverflow:
					return "text-overflow";
				case HtmlTextWriterStyle.Top:
					return "top";
				case HtmlTextWriterStyle.VerticalAlign:
					return "vertical-align";
				case HtmlTextWriterStyle.Visibility:
					return "visibility";
				case HtmlTextWriterStyle.Width:
					return "width";
				case HtmlTextWriterStyle.ZIndex:
					return "z-index";
				// Any value without a case, including a cast of an undefined number, throws here
				// instead of writing an unknown property name.
				default:
					throw ExceptionHelper.NotImplemented("The style key '{0}' is not implemented.", new object[] { style.ToString() });
			}
		}
	}
}
