/*
 * Renders a tr row whose Cells are its child controls.
 */
namespace Elteno.Dxp.Web.HtmlControls
{
	internal sealed class HtmlTableRow : HtmlTagControl
	{
		public HtmlTableRow() : base("tr")
		{}

		public HtmlControlCollection Cells
		{
			get
			{
				return this.Controls;
			}
		}
	}
}
