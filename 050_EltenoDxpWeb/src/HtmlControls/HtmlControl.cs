/*
 * Base for renderable HTML: GenerateHtml collects RenderCore output into a new string, which is
 * empty by default.
 */
using System.Text;

namespace Elteno.Dxp.Web.HtmlControls
{
	internal abstract class HtmlControl
	{
		internal string GenerateHtml()
		{
			StringBuilder b = new StringBuilder();
			RenderCore(b);
			return b.ToString();
		}

		internal virtual void RenderCore(StringBuilder builder)
		{}
	}
}
