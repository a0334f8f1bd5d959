using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
    /// <summary>
    /// Implements calculations on decimals for the SUM function.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class DecimalSumMethod : DecimalPlusOperator
    {
        /// <summary>
        /// Create a new instance of DecimalSumMethod for use as an aggregation only.
        /// </summary>
        public DecimalSumMethod()
            : base(MethodProperties.None, "Sum", false)
        {
        }

        /// <summary>
        /// The name of the section where the method should be presented in the calculation expression builder.
        /// </summary>
        public override string Section
        {
            get { return Sections.MathFunctions; }
        }

        /// <summary>
        /// A string containing the name of the method as it should be shown to the end user. See also <see cref="Elteno.Dxp.Data.Computations.MethodDescription.ShortName"/> and <see cref="DataMethod.Name"/>.
        /// </summary>
        public override string DisplayName
        {
            get { return Properties.Resources.SumMethod_DisplayName; }
        }

        /// <summary>
        /// A step-by-step documentation of what the method does. The description should contain enough information for advanced users to understand what the method does. See also <see cref="CalculationType.Method"/>.
        /// </summary>
        public override string Description
        {
            get { return Properties.Resources.SumAggregation_Description; }
        }

        /// <summary>
        /// The name carries the result type and a row marker, for example "Sum$Currency$row" if
        /// ResultType.Name is "Currency", so the row sum resolves separately from the "+$2"
        /// operator.
        /// </summary>
        internal override string QueryOperatorName
        {
            get { return Name + "$" + ResultType.Name + "$row"; }
        }
    }

    /// <summary>
    /// Implements calculations on integers for the SUM function.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class IntSumMethod : IntPlusOperator
    {
        /// <summary>
        /// Create a new instance of IntSumMethod for use as an aggregation only.
        /// </summary>
        public IntSumMethod()
            : base(MethodProperties.None, "Sum", false)
        {
        }

        /// <summary>
        /// The name of the section where the method should be presented in the calculation expression builder.
        /// </summary>
        public override string Section
        {
            get { return Sections.MathFunctions; }
        }

        /// <summary>
        /// A string containing the name of the method as it should be shown to the end user. See also <see cref="Elteno.Dxp.Data.Computations.MethodDescription.ShortName"/> and <see cref="DataMethod.Name"/>.
        /// </summary>
        public override string DisplayName
        {
            get { return Properties.Resources.SumMethod_DisplayName; }
        }

        /// <summary>
        /// A step-by-step documentation of what the method does. The description should contain enough information for advanced users to understand what the method does. See also <see cref="CalculationType.Method"/>.
        /// </summary>
        public override string Description
        {
            get { return Properties.Resources.SumAggregation_Description; }
        }

        /// <summary>
        /// This is the same naming scheme as the decimal Sum, and it differs only by
        /// ResultType.Name.
        /// </summary>
        internal override string QueryOperatorName
        {
            get { return Name + "$" + ResultType.Name + "$row"; }
        }
    }

    /// <summary>
    /// Implements calculations on reals for the SUM function.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class RealSumMethod : RealPlusOperator
    {
        /// <summary>
        /// Create a new instance of RealSumMethod for use as an aggregation only.
        /// </summary>
        public RealSumMethod()
            : base(MethodProperties.None, "Sum", false)
        {
        }

        /// <summary>
        /// The name of the section where the method should be presented in the calculation expression builder.
        /// </summary>
        public override string Section
        {
            get { return Sections.MathFunctions; }
        }

        /// <summary>
        /// A string containing the name of the method as it should be shown to the end user. See also <see cref="Elteno.Dxp.Data.Computations.MethodDescription.ShortName"/> and <see cref="DataMethod.Name"/>.
        /// </summary>
        public override string DisplayName
        {
            get { return Properties.Resources.SumMethod_DisplayName; }
        }

        /// <summary>
        /// A step-by-step documentation of what the method does. The description should contain enough information for advanced users to understand what the method does. See also <see cref="CalculationType.Method"/>.
        /// </summary>
        public override string Description
        {
            get { return Properties.Resources.SumAggregation_Description; }
        }

        /// <summary>
        /// This is the same naming scheme as the decimal Sum, and it differs only by
        /// ResultType.Name.
        /// </summary>
        internal override string QueryOperatorName
        {
            get { return Name + "$" + ResultType.Name + "$row"; }
        }
    }
}
