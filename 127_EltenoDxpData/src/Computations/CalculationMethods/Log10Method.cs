using System;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
    /// <summary>
    /// A method representing the "Log10" function.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class Log10Method : RowMethod<double>
    {
        /// <summary>
        /// Registers "Log10" with one Real column argument; rows where that argument is null are
        /// removed before the calculation runs.
        /// </summary>
        public Log10Method() :
            base("Log10", "Elteno", MethodProperties.RemoveNullValues,
                CalculationType.Columns(DataType.Real))
        {
        }

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result)
        {
            // The cast holds because the only accepted argument type is Real, so the value always
            // arrives as a double.
            DataValue<double> value = (DataValue<double>) arguments[0];

            // Math.Log10 gives NaN for negative input and negative infinity for zero, and that
            // value is stored as the result.
            result.ValidValue = Math.Log10(value.ValidValue);
        }

        #region INamedObject Members

        /// <summary>
        /// Gets the full description of this data expression.
        /// </summary>
        public override string Description { get { return Properties.Resources.Log10Method_Description; } }

        #endregion INamedObject Members

        #region IMethod Members

        /// <summary>
        /// Gets the section in which this method should appear (for instance, in a tool-tip).
        /// </summary>
        public override string Section { get { return Sections.MathFunctions; } }

        #endregion IMethod Members

        #region IDataMethod Members

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public override string DisplayName { get { return Properties.Resources.Log10Method_DisplayName; } }

        #endregion IDataMethod Members

        #region ICalculationMethod Members

        /// <summary>
        /// The query operator name is the plain method name, with no "$row" suffix.
        /// </summary>
        internal override string QueryOperatorName
        {
            get { return Name; }
        }

        #endregion
    }
}
