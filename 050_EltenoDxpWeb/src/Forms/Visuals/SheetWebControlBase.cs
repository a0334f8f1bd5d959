/*
 * Gives every derived sheet control a layout box tied to the export sheet containment model and to
 * its parent box.
 */
namespace Elteno.Dxp.Web.Forms.Visuals
{
	using Elteno.Dxp.Application.Visuals.Styles;
	using Elteno.Dxp.Framework.Styles;
	using Elteno.Dxp.Internal;

	[DoNotUseOutsideAssembly]
	internal abstract class SheetWebControlBase : WebControlBase
	{
		protected override Box CreateBoxCore(Box parentBox)
		{
			return new WebControlBox(ContainmentModel.ExportSheet, this, parentBox);
		}
	}
}
