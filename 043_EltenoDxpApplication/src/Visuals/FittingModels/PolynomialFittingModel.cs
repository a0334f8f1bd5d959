using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations.CurveFit;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// Determines how an additional curve in a <see cref="Elteno.Dxp.Application.Visuals.ScatterPlot"/> is modeled using regression.
    /// The curve is added as a <see cref="ReferenceCurve"/> to the scatter plot.
    /// </summary>
    [Serializable]
    [ApiVersion("2.1.0")]
    [PersistenceVersion(3, 0)]
    public sealed class PolynomialFittingModel : FittingModel
    {
        /// <summary>
        /// Stored degree is persisted; it defaults to 2, and through the setter it is limited to 2
        /// to 5.
        /// </summary>
        private readonly UndoableProperty<int> degree;

        [DoNotUseOutsideAssemblyAttribute]
        internal PolynomialFittingModel()
            : base()
        {
            this.CreateProperty(PropertyNames.Degree, out degree, 2);

            // The initial curve expression is built from the default degree; ConfigureModelCore
            // rebuilds it whenever Degree changes.
            PolynomialCurveFitModel c = new PolynomialCurveFitModel(this.degree.Value);
            this.CreateCurve("curve", Elteno.Dxp.Application.Properties.Resources.CurvePolynomialName, c.Expression);
        }

        /// <summary>
        /// The curve in the scatter plot
        /// </summary>
        public ReferenceCurve Curve
        {
            [ApiVersion("2.1.0")]
            get { return this.GetCurve("curve"); }
        }

        /// <summary>
        /// The degree of the polynomial
        /// </summary>
        public Int32 Degree
        {
            [ApiVersion("2.1.0")]
            get { return this.degree.Value; }
            [ApiVersion("2.1.0")]
            set
            {
                // Rejects values outside 2 to 5 before storing, for example 6 throws; the
                // deserialized value does not pass through this check.
                Robustness.ValidateArgumentRange("Degree", 2d, 5d, (double)value);
                this.degree.Value = value;
            }
        }

        /// <summary>
        /// Gets the trigger for re-configuring the model.
        /// </summary>
        protected override Trigger GetConfigureModelTriggerCore()
        {
            // A change of degree changes the set of coefficients, so the variables and the
            // expression must be re-registered.
            return Trigger.CreatePropertyTrigger(this, PropertyNames.Degree);
        }

        /// <summary>
        /// Called when the model need to be re-configured. Should update any custom result variables, <see cref="ReferencePoint"/>s and <see cref="ReferenceCurve"/>s that the fitting model uses.
        /// </summary>
        /// <param name="configurator">Object that can be used to configure this model</param>
        protected override void ConfigureModelCore(FittingModelConfigurator configurator)
        {
            var c = new PolynomialCurveFitModel(this.Degree);

            // One result variable per coefficient, for example three for degree 2, registered
            // under the curve fit model's own names.
            foreach (CurveFitVariable curveFitVariable in c.CurveFitVariables)
            {
                if (curveFitVariable.Name == "a0")
                {
                    // Name is language-neutral so that generated custom expressions can refer to it.
                    configurator.RegisterResultVariable(curveFitVariable.Name, DataType.Real, curveFitVariable.Name, curveFitVariable.Description);
                }
                else
                {
                    configurator.RegisterResultVariable(curveFitVariable.Name, DataType.Real, curveFitVariable.Name, curveFitVariable.Description);
                }
            }

            configurator.SetCurveExpression(this.Curve, c.Expression);
            configurator.AddDefaultDetails(this.Curve);
        }

        /// <summary>
        /// Performs the calculation, reporting its result to the given output object.
        /// </summary>
        protected override void Fit(FittingModelData data, FittingModelOutput output)
        {
            // Uses the base helper without extra values; on failure it reports the polynomial
            // error message.
            FittingModel.FitAndHandleResult(new PolynomialCurveFitModel(this.Degree), data, output, Elteno.Dxp.Application.Properties.Resources.PolynomialFitErrorMessage);
        }

        /// <summary>
        /// Gets the trigger for updating fittings.
        /// </summary>
        protected override Trigger GetResultTriggerCore()
        {   
            // The fit depends only on the degree besides the data itself.
            return Trigger.CreatePropertyTrigger(this, PropertyNames.Degree);
        }

        #region Persistence

        PolynomialFittingModel(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Must use the same property name that GetObjectData writes.
            DeserializeProperty(info, context, PropertyNames.Degree, out this.degree);
        }

        /// <summary>
        /// Called by <see cref="ISerializable.GetObjectData"/> when this node is being serialized.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, this.degree);
        }

        #endregion

        /// <summary>
        /// Contains the well known property names for the objects of this type.
        /// </summary>
        [ApiVersion("2.1.0")]
        public new abstract class PropertyNames : FittingModel.PropertyNames
        {
            /// <summary>
            /// Constructor for deriving classes to use.
            /// </summary>
            protected PropertyNames()
            { }

            [ApiVersion("2.1.0")]
            public static readonly PropertyName Degree = DocumentNode.PropertyNames.CreatePropertyName("Degree");
        }

    }
}
