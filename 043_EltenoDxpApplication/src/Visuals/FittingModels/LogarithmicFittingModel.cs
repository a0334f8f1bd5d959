using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations.CurveFit;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// A fitting model that can fit a 2D logarithmic curve. Supported by VisualContent.
    /// 
    /// Secondary and Tertiary axes are not supported.
    /// </summary>
    [PersistenceVersion(3, 0)]
    [ApiVersion("2.1.0")]
    [Serializable]
    public sealed class LogarithmicFittingModel : FittingModel
    {
        /// <summary>
        /// Used to specify the names of properties available on a <see cref="LogarithmicFittingModel"/>.
        /// </summary>
        [ApiVersion("2.1.0")]
        public new abstract class PropertyNames : FittingModel.PropertyNames
        {
        }

        #region .ctor and properties
        /// <summary>
        /// Default constructor.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal LogarithmicFittingModel()
            : base()
        {
            // The curve is registered under the key "curve", which the Curve getter looks up.
            CurveFitModel curveType = new LogarithmicCurveFitModel();
            CreateCurve("curve", Properties.Resources.CurveLogarithmicName, curveType.Expression);
        }

        /// <summary>
        /// Returns reference to the reference curve
        /// </summary>
        /// <returns>The reference curve.</returns>
        public ReferenceCurve Curve
        {
            [ApiVersion("2.1.0")]
            get { return GetCurve("curve"); }
        }
        #endregion

        #region ModelBase Members


        /// <summary>
        /// Configures the model
        /// </summary>
        /// <param name="configurator">The model configurator</param>
        protected override void ConfigureModelCore(FittingModelConfigurator configurator)
        {
            // Each variable of the logarithmic curve model is registered as a real-valued result
            // under its own name and description.
            CurveFitModel curveType = new LogarithmicCurveFitModel();
            for (int i = 0; i < curveType.CurveFitVariables.Length; i++)
            {
                CurveFitVariable curveFitVariable = curveType.CurveFitVariables[i];
                if (curveFitVariable.Name == "a")
                {
                    configurator.RegisterResultVariable(curveFitVariable.Name, DataType.Real, curveFitVariable.Name, curveFitVariable.Description);
                }
                else
                {
                    configurator.RegisterResultVariable(curveFitVariable.Name, DataType.Real, curveFitVariable.Name, curveFitVariable.Description);
                }
            }
            configurator.AddDefaultDetails(Curve);
        }

        /// <summary>
        /// Tests if this model supports the visual content.
        /// </summary>
        /// <param name="visualContent">The visual to configure.</param>
        /// <param name="reasonForNotSupporting">A more detailed explanation of why the configuration failed. Should be KeptInternal.</param>
        /// <returns>true if the visual is supported, otherwise false.</returns>
        [DoNotUseOutsideAssembly]
        internal override bool SupportsVisualConfigurationInternalCore(VisualContent visualContent, out string reasonForNotSupporting)
        {
            // A categorical x-axis is rejected before the base check so that it reports its own
            // reason text. A null XAxis skips this test and goes straight to the base check.
            if (XAxis != null && XAxis.AxisMode == AxisMode.Categorical)
            {
                reasonForNotSupporting = Properties.Resources.CurveLogarithmicCategoricalXAxisInformationText;
                return false;
            }

            return base.SupportsVisualConfigurationInternalCore(visualContent, out reasonForNotSupporting);
        }

        /// <summary>
        /// Handle fitting of the model
        /// </summary>
        protected override void Fit(FittingModelData data, FittingModelOutput output)
        {
            // A fresh curve model is used for each fit, and this model has no settings to pass to
            // it.
            FitAndHandleResult(new LogarithmicCurveFitModel(), data, output, Elteno.Dxp.Application.Properties.Resources.LogarithmicFitErrorMessage);
        }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        /// <param name="info">Serialization data.</param>
        /// <param name="context">Serialization context.</param>
        private LogarithmicFittingModel(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Serializes the object.
        /// </summary>
        /// <param name="info">Serialization data.</param>
        /// <param name="context">Serialization context.</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // There is no local state; everything is held by the base.
            base.GetObjectData(info, context);
        }

        #endregion

    }
}
