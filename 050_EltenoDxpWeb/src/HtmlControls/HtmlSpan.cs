/*
 * Renders a span with Text appended inside it without HTML encoding, so the text must already be
 * valid HTML.
 */
using System.Text;

namespace Elteno.Dxp.Web.HtmlControls
{
	internal sealed class HtmlSpan : HtmlTagControl
	{
		private string text;

		public HtmlSpan() : base("span")
		{ }

		public string Text
		{
			get
			{
				return this.text;
			}
			set
			{
				this.text = value;
			}
		}


		internal override void RenderInnerHtmlCore(StringBuilder builder)
		{
			if (!string.IsNullOrEmpty(this.text))
			{
				builder.Append(this.text);
			}
		}
	}
}
