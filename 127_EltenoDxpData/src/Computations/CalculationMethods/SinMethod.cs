using System;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
    /// <summary>
    /// Sine of a real column, in radians. This is one of the few methods here that computes in
    /// managed code.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class SinMethod : RowMethod<double>
    {
        public SinMethod()
            : base("Sin", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Real))
        {
        }

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result)
        {
            DataValue<double> number = (DataValue<double>)arguments[0];
            // Math.Sin returns NaN for an infinite or NaN input, and that NaN is stored as a valid
            // value, not as null.
            result.ValidValue = Math.Sin(number.ValidValue);
        }

        /// <summary>
        /// A string containing the name of the method as it should be shown to the end user. See also <see cref="Elteno.Dxp.Data.Computations.MethodDescription.ShortName"/> and <see cref="DataMethod.Name"/>.
        /// </summary>
        public override string DisplayName
        {
            get { return Properties.Resources.SinMethod_DisplayName; }
        }

        /// <summary>
        /// A step-by-step documentation of what the method does. The description should contain enough information for advanced users to understand what the method does. See also <see cref="DataMethod.ResultType"/>.
        /// </summary>
        public override string Description
        {
            get { return Properties.Resources.SinMethod_Description; }
        }

        /// <summary>
        /// The name of the section where the method should be presented in the calculation expression builder.
        /// </summary>
        public override string Section
        {
            get { return Sections.MathFunctions; }
        }
        internal override string QueryOperatorName { get { return Name; } }
    }
}
