/*
 * Fits a straight line, a + b*x, to the points of a cross plot. The constructor creates one curve
 * under the key "line", which the Line getter reads back. ConfigureModelCore registers three
 * real-valued result variables (slope, intercept and r²) and attaches a detail for each to that
 * curve. Fit runs a linear curve fit, appends R² to the fitted values and passes them to the
 * output with any warnings. When a loaded model has no result variables, compatibility resolution
 * configures it again.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Properties;

using Elteno.Dxp.Data.Computations.CurveFit;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// A fitting model visual using the cross plot area used for fitting a regression line to the points of a cross plot.
    /// </summary>
    /// <since>2.1</since>
    [Serializable]
    [ApiVersion("2.1.0")]
    [PersistenceVersion(3, 0)]
    public sealed class StraightLineFittingModel : FittingModel
    {
        #region result variables
        /// <summary>
        /// These names tie together registration, the ResultValue entries that Fit produces and the
        /// description lookup, so a change must keep all three in step.
        /// </summary>
        internal const string SlopeVariableName = "b";
        internal const string YInterceptVariableName = "a";
        internal const string RSquaredVariableName = "r2";

        #endregion

        /// <summary>
        /// Base PropertyNames class for properties belonging to <see cref="StraightLineFittingModel"/> and its ancestors.
        /// Used for event listeners in macro actions.
        /// </summary>
        [ApiVersion("2.1.0")]
        public new abstract class PropertyNames : FittingModel.PropertyNames { }

        /// <exclude/>
        [DoNotUseOutsideAssembly]
        internal StraightLineFittingModel()
        {
            // The key "line" must match the key that Line passes to GetCurve.
            CreateCurve("line", Properties.Resources.CurveStraightLineName, "a + b*x");
        }

        /// <summary>
        /// Defines the straight line fit, can be used to set an external reference column for the result
        /// </summary>
        [ApiVersion("2.1.0")]
        public ReferenceCurve Line
        {
            [ApiVersion("2.1.0")]
            get { return GetCurve("line"); }
        }

        #region FittingModel Members

        /// <exclude/>
        protected override void ConfigureModelCore(FittingModelConfigurator configurator)
        {
            configurator.RegisterResultVariable(StraightLineFittingModel.SlopeVariableName, DataType.Real, "b", Properties.Resources.CurveStraightLineVariableSlopeDescription);
            configurator.RegisterResultVariable(StraightLineFittingModel.YInterceptVariableName, DataType.Real, "a", Properties.Resources.CurveStraightLineVariableYInterceptDescription);
            configurator.RegisterResultVariable(StraightLineFittingModel.RSquaredVariableName, DataType.Real, "r²", Properties.Resources.CurveStraightLineVariableRSquaredDescription);

            // The r² detail gets its own number formatter with 3 decimal digits, so 0.98765 shows
            // as 0.988.
            var rSquaredFormatter = DataType.Real.CreateLocalizedFormatter() as NumberFormatter;
            rSquaredFormatter.DecimalDigits = 3;

            // Details are added in the order intercept, slope, r². A null formatter gives the
            // intercept and slope details no formatter of their own.
            configurator.AddDetail(this.Line, StraightLineFittingModel.YInterceptVariableName, null);
            configurator.AddDetail(this.Line, StraightLineFittingModel.SlopeVariableName, null);
            configurator.AddDetail(this.Line, StraightLineFittingModel.RSquaredVariableName, rSquaredFormatter);
        }

        /// <exclude/>
        protected override void Fit(FittingModelData data, FittingModelOutput output)
        {
            List<ResultValue> models;
            List<string> warnings;
            CurveFitModel linearModel = new LinearCurveFitModel();
            // Results are added only when FitAndHandleResult returns true; otherwise this method
            // adds nothing to the output.
            if (FitAndHandleResult(linearModel, data, output, Properties.Resources.PolynomialFitErrorMessage, out models, out warnings))
            {
                // R² is read from linearModel, so this must run after the fit.
                models.Add(new ResultValue(StraightLineFittingModel.RSquaredVariableName, linearModel.RSquared));
                output.AddResult(warnings, models.ToArray());
            }
        }

        #endregion

        /// <exclude/>
        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
        {
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);

            // Runs after base resolution. It fills in result variables only for models that have
            // none, so models that already have variables are not registered twice.
            if (this.ResultVariables.Count == 0)
            {
                ConfigureModel();
            }
        }
        #region ISerializable Members

        private StraightLineFittingModel(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <exclude/>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        #endregion

        internal override string GetLocalizedDescriptionFromName(ResultVariable resultVariable)
        {
            // Comparisons are ordinal and so case-sensitive: "B" does not match "b" and falls
            // through to the base lookup.
            if (StraightLineFittingModel.SlopeVariableName.EqualsOrdinal(resultVariable.Name))
            {
                return Properties.Resources.CurveStraightLineVariableSlopeDescription;
            }
            else if (StraightLineFittingModel.YInterceptVariableName.EqualsOrdinal(resultVariable.Name))
            {
                return Properties.Resources.CurveStraightLineVariableYInterceptDescription;
            }
            else if (StraightLineFittingModel.RSquaredVariableName.EqualsOrdinal(resultVariable.Name))
            {
                return Properties.Resources.CurveStraightLineVariableRSquaredDescription;
            }

            return base.GetLocalizedDescriptionFromName(resultVariable);
        }
    }
}
