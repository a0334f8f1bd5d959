using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// Curve evaluator for drawing reference line for 2-dimensional fitting.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ReferenceLineEvaluator : ICurveEvaluator
    {
        #region Data Members

        private ContinuousRowMapper rowMapper;
        private DeviceMapper deviceMapper;
        private string variableName;
        private RectangleF deviceBounds;
        private bool isHorizontal;
        private ReferenceCurve curve;

        #endregion

        #region Public methods

        /// <summary>
        /// Creates a new ReferenceLineEvaluator instance.
        /// </summary>
        /// <param name="curve">The curve that this instance evaluates.</param>
        /// <param name="rowMapper">The row mapper that describes how to map the referenceline.</param>
        /// <param name="deviceMapper">The device mapper.</param>
        /// <param name="variableName">The name of the result variable that desribes the value of the referenceline.</param>
        /// <param name="deviceBounds">The bound of the plot on the device.</param>
        /// <param name="isHorizontal">True if the referenceline is horizontal, false if it is vertical.</param>
        public ReferenceLineEvaluator(ReferenceCurve curve, ContinuousRowMapper rowMapper, DeviceMapper deviceMapper, string variableName, RectangleF deviceBounds, bool isHorizontal)
        {
            this.curve = curve;
            this.rowMapper = rowMapper;
            this.deviceMapper = deviceMapper;
            this.variableName = variableName;
            this.deviceBounds = deviceBounds;
            this.isHorizontal = isHorizontal;
        }

        /// <summary>
        /// Evaluates the curve for the specified result values.
        /// </summary>
        /// <param name="resultValues">The result values.</param>
        /// <param name="context">The context.</param>
        /// <param name="panel">The Plot2dPanel.</param>
        /// <returns>Points describing the curve.</returns>
        public IList<IList<PointF>> Evaluate(ResultValueCollection resultValues, Plot2dViewContext context, Plot2dPanel panel)
        {
            List<PointF> points = new List<PointF>(2);
            IList<IList<PointF>> result = new List<IList<PointF>>(1);

            double val;
            // A value that cannot be converted or transformed yields an empty list with no
            // reported issue, so the line is simply not drawn.
            if (!TryEvaluateToNumeric(resultValues, this.variableName, this.rowMapper.Transformer, out val))
            {
                return result;
            }
            // A value that converts but is not a drawable number is reported to the user as a
            // notification, then the curve is skipped.
            if (!ReferenceLineFittingModel.IsNumber(val))
            {
                context.PlotIssues.Report(Localization.Format(Properties.Resources.ReferenceLineEvaluationErrorTitle, this.curve.DisplayName), Properties.Resources.ReferenceLineEvaluationValueOutOfBounds, SeverityRank.Notification);
                return result;
            }

            // The transformed value is mapped, so a log-scaled axis places the line at the log of
            // the raw value.
            float coord = this.deviceMapper.MapToDevice(val);
            // One coordinate comes from the mapped value and the other spans the plot bounds, so
            // the line always crosses the whole plot.
            if (this.isHorizontal)
            {
                // Horizontal line
                points.Add(new PointF(this.deviceBounds.Left, coord));
                points.Add(new PointF(this.deviceBounds.Right, coord));
            }
            else
            {
                // Vertical line
                points.Add(new PointF(coord, this.deviceBounds.Top));
                points.Add(new PointF(coord, this.deviceBounds.Bottom));
            }

            // The result holds at most one polyline of exactly two points; callers get either that
            // or an empty list.
            result.Add(points);
            return result;
        }
        #endregion

        #region Static methods

        /// <summary>
        /// Evaluates the result. The evaluation can fail even if it has been sent through type check so watch out!!!
        /// </summary>
        /// <param name="resultValues">The resultValueCollection.</param>
        /// <param name="resultVariableName">The name of the result variable to evaluate.</param>
        /// <param name="transformer">Value transformer to be used before returning the result.</param>
        /// <param name="val">The returned value, good for log-transformed referencelines etc.</param>
        /// <returns>True if the evaluation succeeded.</returns>
        [DoNotUseOutsideAssembly]
        internal static bool TryEvaluateToNumeric(ResultValueCollection resultValues, string resultVariableName, IValueTransformer transformer, out double val)
        {
            // Initialize out parameter.
            val = 0;

            double value;
            // Conversion can fail even when the column passed a type check, which is why this
            // returns false instead of throwing.
            if (!DataType.TryConvertToNumeric(resultValues.GetResult(resultVariableName).Value, out value))
            {
                return false;
            }

            double transformed = value;
            // A null transformer leaves the value unchanged; a failed transform, such as one
            // outside the transformer's domain, rejects the value.
            if ((transformer != null) && (!transformer.TryTransform(value, out transformed)))
            {
                return false;
            }
            // The out value stays 0 on every failure path and is set only once both steps succeed.
            val = transformed;

            return true;
        }
        #endregion
    }
}
