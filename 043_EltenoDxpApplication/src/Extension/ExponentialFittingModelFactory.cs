using System.Security.Permissions;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Extension
{
	/// <summary>
	/// Represents the exponential curve fit model factory.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ExponentialFittingModelFactory : FittingModelFactory<ExponentialFittingModel>
	{
		/// <summary>
		/// Initializes the exponential curve fit model factory.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ExponentialFittingModelFactory()
			: base(FittingModelTypeIdentifiers.ExponentialFittingModel, LicensedFeatures.ExponentialCurve)
		{
		}

		/// <summary>
		/// Creates the exponential curve fit model.
		/// </summary>
		/// <returns>The created exponential curve fit model.</returns>
		protected override ExponentialFittingModel CreateCore()
		{
			// Each call returns a new model with default settings, and its constructor creates the
			// exponential curve.
			return new ExponentialFittingModel();
		}

		/// <summary>
		/// Gets the name display in the context menu to create an exponential curve fit model instance.
		/// </summary>
		/// <returns>The context menu name.</returns>
		protected override string GetContextMenuName()
		{
			// This is the context menu text for adding the model. Which type and license feature
			// it belongs to comes from the identifiers that the constructor passes to the base
			// factory.
			return Resources.ExponentialFittingModelContextMenuTitle;
		}
	}
}
