/*
 * Menu entry that only shows text: Enabled is fixed to false and every instance shares the id
 * Disabled.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
	[DoNotUseOutsideAssembly]
	internal class DisabledDropDownMenuItem : DropDownMenuItem
	{
		public DisabledDropDownMenuItem(string text)
			: base("Disabled", text)
		{
		}

		public override bool Enabled => false;
	}
}
