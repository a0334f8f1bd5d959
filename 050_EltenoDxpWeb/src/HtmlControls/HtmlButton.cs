/*
 * Renders a button tag typed "button", so clicking it does not submit a form.
 */
namespace Elteno.Dxp.Web.HtmlControls
{
	internal sealed class HtmlButton : HtmlTagControl
	{
		public HtmlButton() : base("button")
		{
			this.Attributes["type"] = "button";
		}
	}
}
