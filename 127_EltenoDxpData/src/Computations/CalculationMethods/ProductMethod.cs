using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
    /// <summary>
    /// Implements calculations on reals for the Product function.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class RealProductMethod : RealTimesOperator
    {
        /// <summary>
        /// Creates a new instance of RealProductMethod for the Product aggregation.
        /// </summary>
        public RealProductMethod()
            : base(MethodProperties.None, "Product")
        {
        }

        /// <summary>
        /// A string containing the name of the method as it should be shown to the end user. See also <see cref="Elteno.Dxp.Data.Computations.MethodDescription.ShortName"/> and <see cref="DataMethod.Name"/>.
        /// </summary>
        public override string DisplayName
        {
            get { return Properties.Resources.ProductMethod_DisplayName; }
        }

        /// <summary>
        /// A step-by-step documentation of what the method does. The description should contain enough information for advanced users to understand what the method does. See also <see cref="CalculationType.Method"/>.
        /// </summary>
        public override string Description
        {
            get { return Properties.Resources.ProductMethod_Description; }
        }

        /// <summary>
        /// The name of the section where the method should be presented in the calculation expression builder.
        /// </summary>
        public override string Section
        {
            get { return Sections.MathFunctions; }
        }

        /// <summary>
        /// The name includes the result type and a row marker, such as "Product$Real$row" if
        /// ResultType.Name is "Real", which sets it apart from the times operator.
        /// </summary>
        internal override string QueryOperatorName
        {
            get { return Name + "$" + ResultType.Name + "$row"; }
        }
    }

    /// <summary>
    /// Implements calculations on decimals for the Product function.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class DecimalProductMethod : DecimalTimesOperator
    {
        /// <summary>
        /// Creates a new instance of DecimalProductMethod for the Product aggregation.
        /// </summary>
        public DecimalProductMethod()
            : base(MethodProperties.None, "Product")
        {
        }

        /// <summary>
        /// A string containing the name of the method as it should be shown to the end user. See also <see cref="Elteno.Dxp.Data.Computations.MethodDescription.ShortName"/> and <see cref="DataMethod.Name"/>.
        /// </summary>
        public override string DisplayName
        {
            get { return Properties.Resources.ProductMethod_DisplayName; }
        }

        /// <summary>
        /// A step-by-step documentation of what the method does. The description should contain enough information for advanced users to understand what the method does. See also <see cref="CalculationType.Method"/>.
        /// </summary>
        public override string Description
        {
            get { return Properties.Resources.ProductMethod_Description; }
        }

        /// <summary>
        /// The name of the section where the method should be presented in the calculation expression builder.
        /// </summary>
        public override string Section
        {
            get { return Sections.MathFunctions; }
        }

        /// <summary>
        /// This uses the same scheme as the real version and differs only by ResultType.Name.
        /// </summary>
        internal override string QueryOperatorName
        {
            get { return Name + "$" + ResultType.Name + "$row"; }
        }
    }
}
