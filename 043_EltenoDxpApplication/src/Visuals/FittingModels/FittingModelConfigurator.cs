using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// Represents a configurator that can be used when registering the result variables and curve/point expressions.
    /// </summary>
    [ApiVersion("2.1.0")]
    public sealed class FittingModelConfigurator
    {
        /// <summary>
        /// Set to null by Close, which makes every later configuration call throw through
        /// ValidateState.
        /// </summary>
        private FittingModel fittingModel;

        /// <summary>
        /// Tool-tip details for each curve, filled by AddDetail and read back through GetDetails.
        /// </summary>
        private Dictionary<ReferenceCurve, ResultVariableDetailsInfo> curveDetails;
        private Dictionary<ReferencePoint, ResultVariableDetailsInfo> pointDetails;

        [DoNotUseOutsideAssembly]
        internal FittingModelConfigurator(FittingModel fittingModel)
        {
            this.fittingModel = fittingModel;
            curveDetails = new Dictionary<ReferenceCurve, ResultVariableDetailsInfo>();
            pointDetails = new Dictionary<ReferencePoint, ResultVariableDetailsInfo>();
        }

        /// <summary>
        /// Registers a result variable.
        /// </summary>
        /// <param name="name">The variable name, required.</param>
        /// <param name="description">The variable description, optional.</param>
        /// <exception cref="InvalidOperationException">If the configurator instance has been closed.</exception>
        /// <exception cref="ArgumentException">If a variable with the same name has already been registered.</exception>
        [ApiVersion("2.1.0")]
        public void RegisterResultVariable(string name, string description)
        {
            // A null or empty name is rejected before anything else, so a missing description can
            // fall back to the name.
            Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
            // An empty or null description is replaced by the name, so a variable registered as
            // ("Slope", "") gets the description "Slope".
            MakeSureVariableHasValue(ref description, name);

            // Arguments are validated before the open state is checked, so bad arguments on a
            // closed configurator report the argument error.
            ValidateState();

            // Variables registered through the public API are always of type Real.
            fittingModel.ResultVariables.AddNew(name, description, DataType.Real);
        }

        /// <summary>
        /// Sets the expression of the supplied curve.
        /// </summary>
        /// <param name="curve">The curve whose expression is to be set.</param>
        /// <param name="expression">The curve expression.</param>
        [ApiVersion("2.1.0")]
        public void SetCurveExpression(ReferenceCurve curve, string expression)
        {
            Robustness.ValidateArgumentNotNull("curve", curve);
            Robustness.ValidateArgumentNotNull("expression", expression);

            ValidateState();

            // Expressions may only be set on curves owned by the model being configured.
            if (curve.FittingModel != fittingModel)
            {
                throw new ArgumentException("The curve does not belong to this fitting model.");
            }
            curve.Expression = expression;
        }

        /// <summary>
        /// Sets the expression and range expressions of the supplied curve.
        /// </summary>
        /// <param name="curve">The curve whose expressions are to be set.</param>
        /// <param name="expression">The curve expression.</param>
        /// <param name="beginExpression">The expression defining start of drawing of curve, can be empty string.</param>
        /// <param name="endExpression">The expression defining end of drawing of curve, can be empty string.</param>
        [ApiVersion("2.1.0")]
        public void SetCurveExpressions(ReferenceCurve curve, string expression, string beginExpression, string endExpression)
        {
            Robustness.ValidateArgumentNotNull("curve", curve);
            Robustness.ValidateArgumentNotNull("expression", expression);
            // Range expressions may be empty strings but not null.
            Robustness.ValidateArgumentNotNull("beginExpression", beginExpression);
            Robustness.ValidateArgumentNotNull("endExpression", endExpression);

            ValidateState();

            if (curve.FittingModel != fittingModel)
            {
                throw new ArgumentException("The curve does not belong to this fitting model.");
            }
            curve.Expression = expression;
            curve.BeginExpression = beginExpression;
            curve.EndExpression = endExpression;
        }

        /// <summary>
        /// Sets the expressions for X and Y values of the supplied point.
        /// </summary>
        /// <param name="point">The point whose expressions are to be set.</param>
        /// <param name="xExpression">The X value of the point to be displayed.</param>
        /// <param name="yExpression">The Y value of the point to be displayed.</param>
        [ApiVersion("2.1.0")]
        public void SetPointExpressions(ReferencePoint point, string xExpression, string yExpression)
        {
            Robustness.ValidateArgumentNotNull("point", point);
            Robustness.ValidateArgumentNotNull("xExpression", xExpression);
            Robustness.ValidateArgumentNotNull("yExpression", yExpression);

            ValidateState();

            if (point.FittingModel != fittingModel)
            {
                throw new ArgumentException("The point does not belong to this fitting model.");
            }
            point.XExpression = xExpression;
            point.YExpression = yExpression;
        }

        /// <summary>
        /// Configures the visibility of the given curve's result variable details.
        /// </summary>
        /// <param name="curve">The curve.</param>
        [ApiVersion("2.1.0")]
        public void AddDefaultDetails(ReferenceCurve curve)
        {
            Robustness.ValidateArgumentNotNull("curve", curve);

            ValidateState();

            // Adds every result variable registered so far, so variables registered after this
            // call are not included.
            foreach (var resultVariable in fittingModel.ResultVariables)
            {
                AddDetail(curve, resultVariable.Name, null);
            }
        }

        /// <summary>
        /// Configures the visibility of the given point's result variable details.
        /// </summary>
        /// <param name="point">The point.</param>
        [ApiVersion("2.1.0")]
        public void AddDefaultDetails(ReferencePoint point)
        {
            Robustness.ValidateArgumentNotNull("point", point);

            ValidateState();

            foreach (var resultVariable in fittingModel.ResultVariables)
            {
                AddDetail(point, resultVariable.Name, null);
            }
        }

        /// <summary>
        /// Configures the specified result variable to be shown in the curve's tool tip.
        /// </summary>
        /// <param name="curve">The curve whose tool tip result variable is to be configured.</param>
        /// <param name="resultVariableName">The result variable that is to be shown in the tool tip of the supplied curve.</param>
        /// <param name="defaultFormatter">The default formatter of the value of the supplied result variable. If <c>null</c> is supplied the value will be displayed in the default format.</param>
        [ApiVersion("2.1.0")]
        public void AddDetail(ReferenceCurve curve, string resultVariableName, IDataFormatter defaultFormatter)
        {
            Robustness.ValidateArgumentNotNull("curve", curve);
            Robustness.ValidateArgumentNotNull("resultVariableName", resultVariableName);

            ValidateState();

            // A detail can only name a variable that is already registered, so
            // RegisterResultVariable must come first.
            if (!fittingModel.ResultVariables.Contains(resultVariableName))
            {
                throw new ArgumentException("The resultVariableName does not exist.", "resultVariableName");
            }

            // The details entry for a curve is created the first time a detail is added to it.
            if (!curveDetails.ContainsKey(curve))
            {
                curveDetails.Add(curve, new ResultVariableDetailsInfo());
            }
            curveDetails[curve].Add(resultVariableName, defaultFormatter);
        }

        /// <summary>
        /// Configures the specified result variable to be shown in the point's tool tip.
        /// </summary>
        /// <param name="point">The point whose tool tip result variable is to be configured.</param>
        /// <param name="resultVariableName">The result variable that is to be shown in the tool tip of the supplied point.</param>
        /// <param name="defaultFormatter">The default formatter of the value of the supplied result variable. If <c>null</c> is supplied the value will be displayed in the default format.</param>
        [ApiVersion("2.1.0")]
        public void AddDetail(ReferencePoint point, string resultVariableName, IDataFormatter defaultFormatter)
        {
            Robustness.ValidateArgumentNotNull("point", point);
            Robustness.ValidateArgumentNotNull("resultVariableName", resultVariableName);

            ValidateState();

            if (!fittingModel.ResultVariables.Contains(resultVariableName))
            {
                throw new ArgumentException("The resultVariableName does not exist.", "resultVariableName");
            }

            if (!pointDetails.ContainsKey(point))
            {
                pointDetails.Add(point, new ResultVariableDetailsInfo());
            }
            pointDetails[point].Add(resultVariableName, defaultFormatter);
        }

        /// <summary>
        /// A curve with no configured details gets the shared empty details rather than null.
        /// </summary>
        internal ResultVariableDetailsInfo GetDetails(ReferenceCurve curve)
        {
            if (!curveDetails.ContainsKey(curve))
            {
                return ResultVariableDetailsInfo.Empty;
            }
            return curveDetails[curve];
        }

        internal ResultVariableDetailsInfo GetDetails(ReferencePoint point)
        {
            if (!pointDetails.ContainsKey(point))
            {
                return ResultVariableDetailsInfo.Empty;
            }
            return pointDetails[point];
        }

        /// <summary>
        /// Registers a result variable.
        /// </summary>
        /// <param name="name">The variable name, required.</param>
        /// <param name="dataType">The variable data type, required.</param>
        /// <param name="displayName">The variable display name, optional.</param>
        /// <param name="description">The variable description, optional.</param>
        /// <exception cref="InvalidOperationException">If the configurator instance has been closed.</exception>
        /// <exception cref="ArgumentException">If a variable with the same name has already been registered.</exception>
        [DoNotUseOutsideAssembly]
        internal void RegisterResultVariable(string name, DataType dataType, string displayName, string description)
        {
            // Internal overload that lets the data type be chosen instead of always Real.
            Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
            Robustness.ValidateArgumentNotNull("dataType", dataType);
            // An empty display name falls back to the variable name.
            MakeSureVariableHasValue(ref displayName, name);
            MakeSureVariableHasValue(ref description, name);

            ValidateState();

            fittingModel.ResultVariables.AddNew(name, description, dataType);
        }

        /// <summary>
        /// After this call the configurator rejects further changes, which ends the configuration
        /// phase.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void Close()
        {
            fittingModel = null;
        }

        private void ValidateState()
        {
            if (fittingModel == null)
            {
                throw new InvalidOperationException("The registrar is not active.");
            }
        }

        /// <summary>
        /// Null and empty are both treated as missing and replaced with the given fallback.
        /// </summary>
        private static void MakeSureVariableHasValue(ref string variable, string valueIfEmpty)
        {
            if (string.IsNullOrEmpty(variable))
            {
                variable = valueIfEmpty;
            }
        }
    }
}
