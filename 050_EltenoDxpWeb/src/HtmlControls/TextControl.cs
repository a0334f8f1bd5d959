/*
 * Holds raw HTML that is rendered verbatim. Text encodes on set and decodes on get, so setting
 * Text to "a<b" stores "a&lt;b".
 */
using System.Text;
using System.Web;

namespace Elteno.Dxp.Web.HtmlControls
{
	internal sealed class TextControl : HtmlControl
	{
        private string html;

		public string Html
		{
			get
			{
				return html;
			}
			set
			{
				html = value;
			}
		}

		public string Text
		{
			get
			{
			    return HttpUtility.HtmlDecode(html);
			}
			set
			{
                html = HttpUtility.HtmlEncode(value);
			}
		}

		internal override void RenderCore(StringBuilder builder)
		{
		    builder.Append(html);
		}
	}
}
