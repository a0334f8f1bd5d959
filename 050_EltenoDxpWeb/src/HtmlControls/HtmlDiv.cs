/*
 * Renders a div element, optionally with its id set at construction.
 */
namespace Elteno.Dxp.Web.HtmlControls
{
	internal sealed class HtmlDiv : HtmlTagControl
	{
		public HtmlDiv() : base("div")
		{}

		public HtmlDiv(string id) : this()
		{
			this.Id = id;
		}
	}
}
