using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
    /// <summary>
    /// Square root of a real column. The row path always throws, and the work goes to the native
    /// "Sqrt" query.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class SqrtMethod : RowMethod<double>
    {
        public SqrtMethod()
            : base("Sqrt", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Real))
        {
        }

        /// <summary>
        /// This always throws, so callers must evaluate through queries.
        /// </summary>
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result)
        {
           throw ExceptionHelper.InvalidOperation("Method implemented in C++ - use queries instead");
        }

        /// <summary>
        /// A step-by-step documentation of what the method does. The description should contain enough information for advanced users to understand what the method does. See also <see cref="DataMethod.ResultType"/>.
        /// </summary>
        public override string Description
        {
            get { return Properties.Resources.SqrtMethod_Description; }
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
            get { return Properties.Resources.SqrtMethod_DisplayName; }
        }
        internal override string QueryOperatorName { get { return Name; } }
    }
}
