using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations.CurveFit;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Extension;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
	/// <summary>
	/// A class representing the exponential fitting model.
	/// </summary>
	[Serializable]
	[PersistenceVersion(3, 0)]
	[ApiVersion("2.1.0")]
	public sealed class ExponentialFittingModel : FittingModel
	{
		/// <summary>
		/// Creates an Exponential fitting model with default settings.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ExponentialFittingModel()
		{
			// The "curve" key must match the one that Curve reads, or the property will not find
			// this curve.
			CreateCurve("curve", Resources.CurveExponentialName, string.Empty);
		}

		/// <summary>
		/// Gets the fitted curve, representing some exponential curve.
		/// </summary>
		public ReferenceCurve Curve
		{
			[ApiVersion("2.1.0")]
			get
			{
				// This uses the same key that the constructor created the curve under.
				return GetCurve("curve");
			}
		}


		/// <summary>
		/// The curve expression and the result variables come from a fresh
		/// ExponentialCurveFitModel, so they always match the model that Fit uses.
		/// </summary>
		override protected void ConfigureModelCore(FittingModelConfigurator configurator)
		{
			ExponentialCurveFitModel model = new ExponentialCurveFitModel();
			configurator.SetCurveExpression(Curve, model.Expression);

			// Each fit variable is registered as a real-valued result under its own name, with its
			// description.
			for (int i = 0; i < model.CurveFitVariables.Length; i++)
			{
				CurveFitVariable variable = model.CurveFitVariables[i];
				if (variable.Name == "a")
				{
					configurator.RegisterResultVariable(variable.Name, DataType.Real, variable.Name, variable.Description);
				}
				else
				{
					configurator.RegisterResultVariable(variable.Name, DataType.Real, variable.Name, variable.Description);
				}
			}

			// Default details are added after the expression and variables are registered.
			configurator.AddDefaultDetails(this.Curve);
		}


		/// <summary>
		/// Fit the model against the actual data.
		/// </summary>
		protected override void Fit(FittingModelData data, FittingModelOutput output)
		{
			// Each fit uses a new ExponentialCurveFitModel. If the fit fails, the shared handler
			// reports the exponential fit error message.
			FitAndHandleResult(new ExponentialCurveFitModel(), data, output, Resources.ExponentialFitErrorMessage);
		}
	
		#region Serialization
		// Note for people extending the fitting model; the following must be preserved in order for serialization to work:
		// 1) The constructor that takes SerializationInfo
		// 2) The implementation of the GetObjectData method
		// 3) The PersistenceVersionAttribute

		private ExponentialFittingModel(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "GetObjectData is sealed in FittingModel.")]
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Only base state is serialized, because this model holds no fields of its own.
			base.GetObjectData(info, context);
		}

		#endregion

		/// <remarks>Needed for documentation build, would otherwise be translated to ".#ctor()" in console-visible documentation.</remarks>
		[ApiVersion("2.1.0")]
		public new abstract class PropertyNames : FittingModel.PropertyNames
		{
			/// <summary>
			/// Initializes property names constant.
			/// </summary>
			protected PropertyNames()
			{
			}
		}

	}
}
