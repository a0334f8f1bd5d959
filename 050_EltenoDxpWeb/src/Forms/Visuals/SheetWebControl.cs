/*
 * Forms the sheet level of a chain of controls: Create nests a new visualization area inside a
 * sheet content control, which sits inside this sheet. AttachChildren docks the content control to
 * fill the sheet after the base children are attached, and the layout box comes from
 * SheetWebControlBase.
 */
namespace Elteno.Dxp.Web.Forms.Visuals
{
	using Elteno.Dxp.Application.Visuals.Styles;
	using Elteno.Dxp.Framework.Styles;
	using Elteno.Dxp.Internal;

	[DoNotUseOutsideAssembly]
	internal sealed class SheetWebControl : SheetWebControlBase
	{
		private readonly SheetContentWebControl sheetContentWebControl;

		internal SheetWebControl(SheetContentWebControl sheetContentWebControl)
		{
			this.sheetContentWebControl = sheetContentWebControl;
		}

		public static SheetWebControl Create(VisualPageWebControl visualPageWebControl)
		{
			return new SheetWebControl(new SheetContentWebControl(new VisualizationAreaWebControl(visualPageWebControl)));
		}

		internal override void AttachChildren()
		{
			base.AttachChildren();
			AddControl(this.sheetContentWebControl, DockStyle.Fill);
		}
	}
}
