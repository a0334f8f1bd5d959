/*
 * Wraps a single visualization area control and docks it to fill the whole area when children are
 * attached. Its layout box uses the export sheet-content containment model.
 */
namespace Elteno.Dxp.Web.Forms.Visuals
{
	using Elteno.Dxp.Application.Visuals.Styles;
	using Elteno.Dxp.Framework.Styles;
	using Elteno.Dxp.Internal;

	[DoNotUseOutsideAssembly]
	internal class SheetContentWebControl : WebControlBase
	{
		private readonly VisualizationAreaWebControl child;

		public SheetContentWebControl(VisualizationAreaWebControl child)
		{
			this.child = child;
		}

		internal override void AttachChildren()
		{
			base.AttachChildren();
			AddControl(this.child, DockStyle.Fill);
		}

		protected override Box CreateBoxCore(Box parentBox)
		{
			return new WebControlBox(ContainmentModel.ExportSheetContent, this, parentBox);
		}
	}
}
