using System;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
    /// <summary>
    /// Tangent of a real column, in radians, computed in managed code.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class TanMethod : RowMethod<double>, IPublicMethod
    {
        public TanMethod()
            : base("Tan", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Real))
        {
        }

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result)
        {
            DataValue<double> number = (DataValue<double>)arguments[0];
            // Near odd multiples of pi/2, Math.Tan returns very large finite values instead of
            // infinity, and they are stored as they are.
            result.ValidValue = Math.Tan(number.ValidValue);
        }

        /// <summary>
        /// A step-by-step documentation of what the method does. The description should contain enough information for advanced users to understand what the method does. See also <see cref="DataMethod.ResultType"/>.
        /// </summary>
        public override string Description
        {
            get { return Properties.Resources.TanMethod_Description; }
        }

        /// <summary>
        /// A string containing the name of the method as it should be shown to the end user. See also <see cref="Elteno.Dxp.Data.Computations.MethodDescription.ShortName"/> and <see cref="DataMethod.Name"/>.
        /// </summary>
        public override string DisplayName
        {
            get { return Properties.Resources.TanMethod_DisplayName; }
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
