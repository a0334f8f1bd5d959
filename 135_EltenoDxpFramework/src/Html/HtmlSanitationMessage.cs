using System.Globalization;
using HtmlAgilityPack;

namespace Elteno.Dxp.Framework.Html
{
	/// <summary>
	/// One thing that HTML sanitation removed or found wrong, with where it was in the source.
	/// </summary>
	internal sealed class HtmlSanitationMessage
	{
		private HtmlSanitationMessage(string text, int line, int linePosition)
		{
			Text = text;
			Line = line;
			LinePosition = linePosition;
		}

		/// <summary>
		/// Gets the description of the issue.
		/// </summary>
		public string Text { get; }

		/// <summary>
		/// Gets the source line of the issue, from 1, or 0 when unknown.
		/// </summary>
		public int Line { get; }

		/// <summary>
		/// Gets the position in the source line of the issue, or 0 when unknown.
		/// </summary>
		public int LinePosition { get; }

		/// <summary>
		/// Gets the description of the issue (the same as <see cref="Text"/>).
		/// </summary>
		public string Message => Text;

		/// <summary>
		/// Gets the source line of the issue counted from 0; the first line when it is unknown.
		/// </summary>
		public int LineIndex => Line > 0 ? Line - 1 : 0;

		/// <summary>
		/// Gets the position of the issue in its line, or -1 when its place is unknown.
		/// </summary>
		public int IndexInLine => Line > 0 ? LinePosition : -1;

		/// <summary>
		/// Gets the number of characters marked at <see cref="IndexInLine"/>: the one at the place of the issue.
		/// </summary>
		public int Length => 1;

		/// <summary>
		/// The HTML kept changing through every sanitation pass and was refused as a whole.
		/// </summary>
		public static HtmlSanitationMessage MalformedHtml()
		{
			return new HtmlSanitationMessage("The HTML is malformed and was removed.", 0, 0);
		}

		/// <summary>
		/// The HTML parser reported an error.
		/// </summary>
		public static HtmlSanitationMessage ParseError(HtmlParseError error)
		{
			return new HtmlSanitationMessage(error.Reason, error.Line, error.LinePosition);
		}

		/// <summary>
		/// An element that is not allowed was removed.
		/// </summary>
		public static HtmlSanitationMessage InvalidElement(HtmlNode node)
		{
			return new HtmlSanitationMessage(string.Format(CultureInfo.InvariantCulture, "The element '{0}' is not allowed and was removed.", node.Name), node.Line, node.LinePosition);
		}

		/// <summary>
		/// An attribute that is not allowed, or has a value that is not allowed, was removed.
		/// </summary>
		/// <param name="attribute">The attribute.</param>
		/// <param name="format">The description, with places for the arguments.</param>
		/// <param name="args">The arguments of the description.</param>
		public static HtmlSanitationMessage InvalidAttribute(HtmlAttribute attribute, string format, params object[] args)
		{
			return new HtmlSanitationMessage(string.Format(CultureInfo.CurrentCulture, format, args), attribute.Line, attribute.LinePosition);
		}

		public override string ToString()
		{
			return Line > 0 ? string.Format(CultureInfo.InvariantCulture, "({0},{1}): {2}", Line, LinePosition, Text) : Text;
		}
	}
}
