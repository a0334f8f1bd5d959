using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
	/// <summary>
	/// Factory class for reference curve fitting.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ReferenceCurveFittingModelFactory
		: FittingModelFactory<ReferenceCurveFittingModel>
	{

		/// <summary>
		/// Registers the drawn reference curve under its own type identifier and gates it on the
		/// CurveDraw license feature.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ReferenceCurveFittingModelFactory()
			: base(FittingModelTypeIdentifiers.ReferenceCurveFittingModel, LicensedFeatures.CurveDraw)
		{
		}

		#region ModelsFactory Members
		/// <summary>
		/// Get model name used in context menus.
		/// </summary>
		/// <returns>The context menu name.</returns>
		protected override string GetContextMenuName()
		{
			return Resources.ReferenceCurveFittingModelContextMenuTitle;
		}

		/// <summary>
		/// Create Model.
		/// </summary>
		protected override ReferenceCurveFittingModel CreateCore()
		{
			// Passing false selects the drawn variant; the from-table factory passes true to the
			// same model type.
			return new ReferenceCurveFittingModel(false);
		}

		#endregion

	}

	/// <summary>
	/// Factory class for reference curve fitting.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ReferenceCurveFromTableFittingModelFactory
		: FittingModelFactory<ReferenceCurveFittingModel>
	{

		/// <summary>
		/// Shares the model type with the drawn factory but has a separate identifier and license,
		/// so each menu entry can be licensed and found on its own.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ReferenceCurveFromTableFittingModelFactory()
			: base(FittingModelTypeIdentifiers.ReferenceCurveFromTableFittingModel, LicensedFeatures.CurveFromDataTable)
		{
		}

		#region ModelsFactory Members
		/// <summary>
		/// Get model name used in context menus.
		/// </summary>
		/// <returns>The context menu name.</returns>
		protected override string GetContextMenuName()
		{
			return Resources.ReferenceCurveFromTableFittingModelContextMenuTitle;
		}

		/// <summary>
		/// Create Model.
		/// </summary>
		protected override ReferenceCurveFittingModel CreateCore()
		{
			// Passing true marks the model as taking its curve from a data table.
			return new ReferenceCurveFittingModel(true);
		}

		#endregion

	}
}
