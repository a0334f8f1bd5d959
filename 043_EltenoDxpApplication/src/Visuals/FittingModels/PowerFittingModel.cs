/*
 * Supplies a power-curve fitting model for visuals. The internal constructor registers one
 * reference curve under the key "curve" using a PowerCurveFitModel's expression, and the Curve
 * property reads it back by that same key. Configuration registers the fit variables as
 * real-valued results and adds default details for that curve. Fit hands a new PowerCurveFitModel,
 * the data and the output to the base helper together with a power-specific error message. A
 * companion factory creates instances and ties them to a model type identifier and a licensed
 * feature.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Computations.CurveFit;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
	[Serializable]
	[PersistenceVersion(3, 0)]
	[ApiVersion("2.1.0")]
	public sealed class PowerFittingModel : FittingModel
	{
		/// <exclude/>
		[DoNotUseOutsideAssembly]
		internal PowerFittingModel() : base()
		{
			// The model is created here only to read its Expression, which becomes the curve's
			// formula; the key "curve" must match the one the Curve getter uses.
			PowerCurveFitModel model = new PowerCurveFitModel();
			CreateCurve("curve", Resources.CurvePowerName, model.Expression);
		}

		/// <summary>
		/// Gets the power curve instance.
		/// </summary>
		public ReferenceCurve Curve { [ApiVersion("2.1.0")] get { return GetCurve("curve"); } }


		#region IDocumentObject overrides

		/// <exclude/>
		[DoNotUseOutsideAssembly]
		internal override bool SupportsVisualConfigurationInternalCore(VisualContent visualContent, out string reasonForNotSupporting)
		{
			var fittingModelHost = visualContent as IFittingModelHost;
			if (fittingModelHost != null)
			{
				// Only content that acts as a fitting-model host is checked; a categorical X axis
				// is rejected with its own reason before the base checks run, and any other
				// content falls through to the base.
				if (fittingModelHost.XAxis.AxisMode == AxisMode.Categorical)
				{
					reasonForNotSupporting = Resources.VisualConfigNotSupportedPowerCurveFitCategoricalXAxis;
					return false;
				}
			}

			return base.SupportsVisualConfigurationInternalCore(visualContent, out reasonForNotSupporting);
		}

		#endregion IDocumentObject overrides

		#region FittingModel overrides

		protected override void ConfigureModelCore(FittingModelConfigurator configurator)
		{
			PowerCurveFitModel powerModel = new PowerCurveFitModel();
			// Each variable of the power model is registered as a Real result variable, keeping
			// its own name and description.
			CurveFitVariable[] vars = powerModel.CurveFitVariables;
			for (int i = 0; i < vars.Length; i++)
			{
				CurveFitVariable curveFitVariable = vars[i];
				if (curveFitVariable.Name == "a")
				{
					configurator.RegisterResultVariable(curveFitVariable.Name, DataType.Real,
						curveFitVariable.Name, curveFitVariable.Description);
				}
				else
				{
					configurator.RegisterResultVariable(curveFitVariable.Name, DataType.Real,
						curveFitVariable.Name, curveFitVariable.Description);
				}
			}

			configurator.AddDefaultDetails(Curve);
		}

		protected override void Fit(FittingModelData data, FittingModelOutput output)
		{
			// A new PowerCurveFitModel is used on each call, and the base helper receives the
			// message to use when the fit fails.
			FitAndHandleResult(new PowerCurveFitModel(), data, output, Resources.PowerFitErrorMessage);
		}
		#endregion FittingModel overrides

		#region Serialization constructor and GetObjectData

		/// <summary>
		/// The class adds no fields of its own, so restoring its state is left to the base
		/// constructor, and GetObjectData below only forwards to the base.
		/// </summary>
		private PowerFittingModel(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <exclude/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		#endregion Serialization constructor and GetObjectData

		#region Property Names

		/// <summary>
		/// Contains string constants for property names in the Elteno API. Used for binding and series 
		/// settings mainly.
		/// </summary>
		[ApiVersion("2.1.0")]
		public new abstract class PropertyNames : FittingModel.PropertyNames
		{
			/// <summary>
			/// Constructor.
			/// </summary>
			protected PropertyNames() : base() { }
		}

		#endregion
	}

	/// <exclude/>
	[DoNotUseOutsideAssembly]
	internal class PowerFittingModelFactory : FittingModelFactory<PowerFittingModel>
	{
		/// <exclude/>
		[DoNotUseOutsideAssembly]
		internal PowerFittingModelFactory()
			: base(FittingModelTypeIdentifiers.PowerFittingModel, LicensedFeatures.PowerCurve)
		{
		}

		/// <summary>
		/// This goes through the internal parameterless constructor, so every instance the factory
		/// makes has its curve set up.
		/// </summary>
		protected override PowerFittingModel CreateCore()
		{
			return new PowerFittingModel();
		}

		protected override string GetContextMenuName()
		{
			return Resources.PowerFittingModelContextMenuTitle;
		}
	}
}
