/*
 * Menu entry whose click tells the given fitting model to update and then reports the click as
 * handled; every instance shares the id CurveFit.
 */
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
	[DoNotUseOutsideAssembly]
	internal class CurveFitDropDownMenuItem : DropDownMenuItem
	{
		private readonly FittingModel model;

		public CurveFitDropDownMenuItem(FittingModel model, string text)
			: base("CurveFit", text)
		{
			this.model = model;
		}

		public override bool OnClicked()
		{
			PerformUpdateCurveFit();
			return true;
		}

		private void PerformUpdateCurveFit()
		{
			model.Update();
		}
	}
}
