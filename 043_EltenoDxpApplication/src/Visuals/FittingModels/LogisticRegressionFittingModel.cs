/*
 * Builds a logistic regression curve and its inflection point for a scatter plot. Five undoable
 * properties hold the fixed bounds and the assumed x transform. The transform picks one of two
 * curve fit models: either plain x or log10 x. ConfigureModelCore registers that model's
 * variables, the curve expression and the point coordinates as result variables. Fit runs the same
 * model with the bounds and appends y50 and r2 to what the fit returns. The transform has to map
 * to the same model in each of these steps, or the point and curve expressions name variables that
 * were never registered.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Computations.CurveFit;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// Determines how an additional curve in a <see cref="Elteno.Dxp.Application.Visuals.ScatterPlot"/> is modeled using regression. The curve is added as a <see cref="ReferenceCurve"/> to the scatter plot. 
    /// </summary>
    [Serializable]
    [ApiVersion("2.1.0")]
    [PersistenceVersion(3, 0)]
    public sealed class LogisticRegressionFittingModel : FittingModel
    {
        /// <summary>
        /// Each of the five undoable properties is assigned once, through an out parameter, either
        /// by the parameterless constructor with its defaults or by the deserialization
        /// constructor.
        /// </summary>
        private readonly UndoableProperty<bool> hasFixedMin;
        private readonly UndoableProperty<bool> hasFixedMax;
        private readonly UndoableProperty<double> fixedMin;
        private readonly UndoableProperty<double> fixedMax;
        private readonly UndoableProperty<AxisTransformType> assumedXTransformType;

        /// <summary>
        /// These names are shared by result variable registration, the inflection point's y
        /// expression, the Fit output and the description lookup, so they must stay identical in
        /// all four places.
        /// </summary>
        internal const string Y50VariableName = "y50";
        internal const string RSquaredVariableName = "r2";
        /// <summary>
        /// The defaults are no fixed bounds, stored bounds of 0 and 100, and a Log10 transform. A
        /// fresh model therefore starts with the logged x curve expression and a point at
        /// (LoggedX50, y50).
        /// </summary>
        [DoNotUseOutsideAssemblyAttribute]
        internal LogisticRegressionFittingModel()
            : base()
        {
            // Properties are created before the curve and point, because both expressions below
            // read AssumedXTransformType.
            this.CreateProperty(PropertyNames.HasFixedMin, out hasFixedMin, false);
            this.CreateProperty(PropertyNames.HasFixedMax, out hasFixedMax, false);
            this.CreateProperty(PropertyNames.FixedMin, out fixedMin, 0.0);
            this.CreateProperty(PropertyNames.FixedMax, out fixedMax, 100.0);
            this.CreateProperty(PropertyNames.AssumedXTransformType, out assumedXTransformType, AxisTransformType.Log10);

            // The curve expression is taken from the curve fit model that matches the current
            // transform.
            CreateCurve("curve", Elteno.Dxp.Application.Properties.Resources.CurveLogisticRegesssionName, GetExpressionFromTransform(AssumedXTransformType));
            
            // The point's x expression is a variable name that depends on the transform, and its y
            // expression is the y50 result variable.
            CreatePoint("point", Elteno.Dxp.Application.Properties.Resources.LogisticRegressionInflectionPointName, GetXVariableNameFromTransform(AssumedXTransformType), Y50VariableName);
            // The inflection point is not marked as background and is drawn with a circle marker.
            InflectionPoint.IsBackground = false;
            InflectionPoint.MarkerShape = new MarkerShape(MarkerType.Circle);
        }

        /// <summary>
        /// Maps None to "X50" and Log10 to "LoggedX50". Any other transform throws, which stops
        /// configuration or construction.
        /// </summary>
        static private string GetXVariableNameFromTransform(AxisTransformType axisTransformType)
        {
            if (axisTransformType.Equals(AxisTransformType.None))
            {
                return "X50";
            }
            else if (axisTransformType.Equals(AxisTransformType.Log10))
            {
                return "LoggedX50";
            }
            else
            {
                throw ExceptionHelper.InvalidOperation("Unknown transform type.");
            }
        }

        /// <summary>
        /// Builds a throwaway curve fit model only to read its Expression. It throws for the same
        /// transforms as GetXVariableNameFromTransform, so the curve and the point always agree on
        /// which model they use.
        /// </summary>
        static private string GetExpressionFromTransform(AxisTransformType axisTransformType)
        {
            CurveFitModel curveFitModel;
            if (axisTransformType.Equals(AxisTransformType.None))
            {
                curveFitModel = new LogisticRegressionCurveFitModel();
            }
            else if (axisTransformType.Equals(AxisTransformType.Log10))
            {
                curveFitModel = new LogisticRegressionLoggedXCurveFitModel();
            }
            else
            {
                throw ExceptionHelper.InvalidOperation("Unknown transform type.");
            }
            return curveFitModel.Expression;
        }

        /// <summary>
        /// The curve in the scatter plot
        /// </summary>
        public ReferenceCurve Curve
        {
            [ApiVersion("2.1.0")]
            get { return GetCurve("curve"); }
        }

        /// <summary>
        /// The inflection point where the 50% transition in the curves y-direction occurs
        /// </summary>
        public ReferencePoint InflectionPoint
        {
            [ApiVersion("2.1.0")]
            get { return GetPoint("point"); }
        }

        /// <summary>
        /// True if curve has a fixed minimum y-value
        /// </summary>
        public bool HasFixedMin
        {
            [ApiVersion("2.1.0")]
            get { return hasFixedMin.Value; }
            [ApiVersion("2.1.0")]
            set { hasFixedMin.Value = value; }
        }

        /// <summary>
        /// True if curve has a fixed maximum y-value
        /// </summary>
        public bool HasFixedMax
        {
            [ApiVersion("2.1.0")]
            get { return hasFixedMax.Value; }
            [ApiVersion("2.1.0")]
            set { hasFixedMax.Value = value; }
        }

        /// <summary>
        /// Fixed minimum y-value if <see cref="HasFixedMin"/> is true
        /// </summary>
        public double FixedMin
        {
            [ApiVersion("2.1.0")]
            get { return fixedMin.Value; }
            [ApiVersion("2.1.0")]
            set { fixedMin.Value = value; }
        }

        /// <summary>
        /// Fixed maximum y-value if <see cref="HasFixedMax"/> is true
        /// </summary>
        public double FixedMax
        {
            [ApiVersion("2.1.0")]
            get { return fixedMax.Value; }
            [ApiVersion("2.1.0")]
            set { fixedMax.Value = value; }
        }

        /// <summary>
        /// The transform assumed for the x values when fitting the curve
        /// </summary>
        public AxisTransformType AssumedXTransformType
        {
            [ApiVersion("2.1.0")]
            get { return assumedXTransformType.Value; }
            [ApiVersion("2.1.0")]
            set { assumedXTransformType.Value = value; }
        }

        /// <summary>
        /// Gets the trigger for re-configuring the model.
        /// </summary>
        protected override Trigger GetConfigureModelTriggerCore()
        {
            // Reconfiguration (variables, curve expression, point expressions) runs on changes to
            // the stored bounds or the transform. The HasFixed flags are not in this trigger, so
            // toggling them alone refits without reconfiguring.
            return Trigger.CreatePropertyTrigger(this, PropertyNames.FixedMin, PropertyNames.FixedMax, PropertyNames.AssumedXTransformType);
        }

        /// <summary>
        /// Called when the model need to be re-configured. Should update any custom result variables, <see cref="ReferencePoint"/>s and <see cref="ReferenceCurve"/>s that the fitting model uses.
        /// </summary>
        /// <param name="configurator">Object that can be used to configure this model</param>
        protected override void ConfigureModelCore(FittingModelConfigurator configurator)
        {
            CurveFitModel curveFitModel;

            // Any transform other than None selects the logged model here. An unsupported value
            // still throws at the GetExpressionFromTransform call further down.
            if (!AssumedXTransformType.Equals(AxisTransformType.None))
            {
                curveFitModel = new LogisticRegressionLoggedXCurveFitModel();
            }
            else
            {
                curveFitModel = new LogisticRegressionCurveFitModel();
            }
            
            // Each variable of the chosen model becomes a real-valued result variable under its
            // own name. That is how "X50" or "LoggedX50", used as the point's x expression,
            // resolves to a fitted value.
            foreach (CurveFitVariable curveFitVariable in curveFitModel.CurveFitVariables)
            {
                if (curveFitVariable.Name == "X50" || curveFitVariable.Name == "LoggedX50")
                {
                    // column should not allow localization of the name part, since it's just a constant influencing evaluateof the custom expressions
                    configurator.RegisterResultVariable(curveFitVariable.Name, DataType.Real, curveFitVariable.Name, curveFitVariable.Description);
                }
                else
                {
                    configurator.RegisterResultVariable(curveFitVariable.Name, DataType.Real, curveFitVariable.Name, curveFitVariable.Description);
                }
            }

            // Reset on every reconfiguration, so switching the transform swaps the curve between
            // the plain and logged x formulas.
            configurator.SetCurveExpression(Curve, GetExpressionFromTransform(AssumedXTransformType));

            // Keeps the point's x expression in step with the variable set registered above. For
            // example, switching to None makes it "X50".
            configurator.SetPointExpressions(InflectionPoint, GetXVariableNameFromTransform(AssumedXTransformType), Y50VariableName);
            
            // y50 and r2 are not variables of the curve fit model. They are registered here and
            // filled in by Fit.
            configurator.RegisterResultVariable(Y50VariableName, DataType.Real, Y50VariableName, Elteno.Dxp.Application.Properties.Resources.LogisticRegressionVariableY50Description);
            // The internal name stays "r2" to match RSquaredVariableName in Fit, while the display
            // name is "r²".
            configurator.RegisterResultVariable(RSquaredVariableName, DataType.Real, "r²", Elteno.Dxp.Application.Properties.Resources.LogisticRegressionVariableR2Description);

            // Adds the default tooltip details to the curve and to the point.
            configurator.AddDefaultDetails(Curve);
            configurator.AddDefaultDetails(InflectionPoint);
        }

        /// <summary>
        /// Compares names ordinally, so only the exact names "y50" and "r2" get these localized
        /// descriptions. Every other name goes to the base lookup.
        /// </summary>
        internal override string GetLocalizedDescriptionFromName(ResultVariable resultVariable)
        {
            if (Y50VariableName.EqualsOrdinal(resultVariable.Name))
            {
                return Elteno.Dxp.Application.Properties.Resources.LogisticRegressionVariableY50Description;
            }
            if (RSquaredVariableName.EqualsOrdinal(resultVariable.Name))
            {
                return Elteno.Dxp.Application.Properties.Resources.LogisticRegressionVariableR2Description;
            }
            return base.GetLocalizedDescriptionFromName(resultVariable);
        }

        /// <summary>
        /// Gets the trigger for updating fittings.
        /// </summary>
        protected override Trigger GetResultTriggerCore()
        {
            // Refitting runs on changes to any of the five properties, and also when any
            // ReferencePoint under this model changes its XExpression.
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(this, PropertyNames.FixedMin, PropertyNames.FixedMax, PropertyNames.HasFixedMin, PropertyNames.HasFixedMax, PropertyNames.AssumedXTransformType),
                Trigger.CreateSubTreeTrigger(this, typeof(ReferencePoint), ReferencePoint.PropertyNames.XExpression));
        }

        /// <summary>
        /// Performs the calculation, reporting its result to the given output object.
        /// </summary>
        protected override void Fit(FittingModelData data, FittingModelOutput output)
        {
            // Each branch creates a fresh curve fit model for the transform. A bound is passed
            // only when its HasFixed flag is set, otherwise it is null. With HasFixedMin false and
            // FixedMin 0, the minimum is left free rather than held at 0.
            CurveFitModel curveFitModel;

            if (AssumedXTransformType.Equals(AxisTransformType.None))
            {
                // The initializer values are overwritten just below by the flag checks. What is
                // passed on is decided by HasFixedMin and HasFixedMax alone.
                LogisticRegressionCurveFitModel logisticCurveFitModel = new LogisticRegressionCurveFitModel()
                {
                    FixedMin = FixedMin,
                    FixedMax = FixedMax,
                };

                curveFitModel = logisticCurveFitModel;

                if (HasFixedMin)
                {
                    logisticCurveFitModel.FixedMin = FixedMin;
                }
                else
                {
                    logisticCurveFitModel.FixedMin = null;
                }

                if (HasFixedMax)
                {
                    logisticCurveFitModel.FixedMax = FixedMax;
                }
                else
                {
                    logisticCurveFitModel.FixedMax = null;
                }
            }
            else if (AssumedXTransformType.Equals(AxisTransformType.Log10))
            {
                // The logged x model gets the same bound rules as the plain model.
                LogisticRegressionLoggedXCurveFitModel logisticLoggedXCurveFitModel = new LogisticRegressionLoggedXCurveFitModel();

                curveFitModel = logisticLoggedXCurveFitModel;

                if (HasFixedMin)
                {
                    logisticLoggedXCurveFitModel.FixedMin = FixedMin;
                }
                else
                {
                    logisticLoggedXCurveFitModel.FixedMin = null;
                }

                if (HasFixedMax)
                {
                    logisticLoggedXCurveFitModel.FixedMax = FixedMax;
                }
                else
                {
                    logisticLoggedXCurveFitModel.FixedMax = null;
                }
            }
            else
            {
                // Unlike ConfigureModelCore, Fit accepts only None and Log10 and throws for any
                // other transform.
                throw ExceptionHelper.InvalidOperation("Unknown transform type.");
            }

            List<ResultValue> resultValues;
            List<string> curveNames;
            // Extra values are appended only when FitAndHandleResult returns true. On false this
            // method adds no result of its own.
            if (FitAndHandleResult(curveFitModel, data, output, Elteno.Dxp.Application.Properties.Resources.LogisticRegressionFitErrorMessage, out resultValues, out curveNames))
            {
                // RSquared is read from the model after fitting and published under the registered
                // "r2" name.
                resultValues.Add(new ResultValue(RSquaredVariableName, curveFitModel.RSquared));
                // y50 is the midpoint of the first two fitted variable values, whatever their
                // names. For example, values 2 and 98 give (2 + 98) / 2 = 50.
                resultValues.Add(new ResultValue(Y50VariableName, (curveFitModel.CurveFitVariables[0].Value + curveFitModel.CurveFitVariables[1].Value) / 2.0d));
                // Published together with the curve names returned by FitAndHandleResult, so the
                // added y50 and r2 are reported with the same curves.
                output.AddResult(curveNames, resultValues.ToArray());
            }
        }

        #region Persistence

        /// <summary>
        /// Reads the same five property names that GetObjectData writes. Each undoable field gets
        /// its value here instead of from the constructor defaults, so the curve and point are not
        /// created again.
        /// </summary>
        LogisticRegressionFittingModel(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.HasFixedMin, out hasFixedMin);
            DeserializeProperty(info, context, PropertyNames.HasFixedMax, out hasFixedMax);
            DeserializeProperty(info, context, PropertyNames.FixedMin, out fixedMin);
            DeserializeProperty(info, context, PropertyNames.FixedMax, out fixedMax);
            DeserializeProperty(info, context, PropertyNames.AssumedXTransformType, out assumedXTransformType);
        }

        /// <summary>
        /// Called by <see cref="ISerializable.GetObjectData"/> when this node is being serialized.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base state is written first, then the five properties are written under their
            // names.
            base.GetObjectData(info, context);
            SerializeProperty(info, context, this.hasFixedMin);
            SerializeProperty(info, context, this.hasFixedMax);
            SerializeProperty(info, context, this.fixedMin);
            SerializeProperty(info, context, this.fixedMax);
            SerializeProperty(info, context, this.assumedXTransformType);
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

            /// <summary>
            /// These names are the keys used when creating, triggering and serializing the
            /// properties. Renaming one breaks the link between those uses.
            /// </summary>
            [ApiVersion("2.1.0")]
            public static readonly PropertyName HasFixedMin = DocumentNode.PropertyNames.CreatePropertyName("HasFixedMin");

            [ApiVersion("2.1.0")]
            public static readonly PropertyName HasFixedMax = DocumentNode.PropertyNames.CreatePropertyName("HasFixedMax");

            [ApiVersion("2.1.0")]
            public static readonly PropertyName FixedMin = DocumentNode.PropertyNames.CreatePropertyName("FixedMin");

            [ApiVersion("2.1.0")]
            public static readonly PropertyName FixedMax = DocumentNode.PropertyNames.CreatePropertyName("FixedMax");

            [ApiVersion("2.1.0")]
            public static readonly PropertyName AssumedXTransformType = DocumentNode.PropertyNames.CreatePropertyName("AssumedXTransformType");
        }

    }
}
