/*
 * Provides the two-argument logarithm as a row method over Real columns. The constructor declares
 * the name "Log" with two Real column arguments, and CalculateRowValueCore turns each row's pair
 * into one double.
 */
using System;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
    [DoNotUseOutsideAssembly]
    internal class LogMethod : RowMethod<double>
    {
        public LogMethod() :
            base("Log", "Elteno", MethodProperties.RemoveNullValues,
                CalculationType.Columns(DataType.Real, DataType.Real))
        {
        }

        /// <summary>
        /// Math.Log treats the second argument as the base, so Log(8, 2) gives 3. Out-of-domain
        /// input, such as a value of 0 or a base of 1, comes back from Math.Log as infinity or NaN
        /// rather than as an exception.
        /// </summary>
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result)
        {
            DataValue<double> x1 = (DataValue<double>) arguments[0];
            DataValue<double> x2 = (DataValue<double>) arguments[1];
            result.ValidValue = Math.Log(x1.ValidValue, x2.ValidValue);
        }

        #region IDataMethod Members

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public override string DisplayName { get { return Properties.Resources.LogMethod_DisplayName; } }

        #endregion IDataMethod Members

        #region INamedObject Members

        /// <summary>
        /// Gets the full description of this data expression.
        /// </summary>
        public override string Description { get { return Properties.Resources.LogMethod_Description; } }

        #endregion INamedObject Members

        #region IMethod Members

        /// <summary>
        /// Gets the section in which this method should appear (for instance, in a tool-tip).
        /// </summary>
        public override string Section { get { return Sections.MathFunctions; } }

        #endregion IMethod Members

        #region ICalculationMethod Members

        /// <summary>
        /// Passes the plain name "Log" to queries, without the "$row" suffix that the row
        /// aggregations in this namespace append.
        /// </summary>
        internal override string QueryOperatorName
        {
            get { return Name; }
        }

        #endregion
    }
}
