using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
    /// <summary>
    /// Infix "^" on two real columns. The row path always throws, and the work goes to the native
    /// "Power" query.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class PowerOperator : RowMethod<double>, IInsertExpression
    {
        public PowerOperator()
            : base("^", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Real, DataType.Real))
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
        /// A string containing the name of the method as it should be shown to the end user. See also <see cref="Elteno.Dxp.Data.Computations.MethodDescription.ShortName"/> and <see cref="DataMethod.Name"/>.
        /// </summary>
        public override string DisplayName
        {
            // The display name is the literal symbol and is not localised, unlike the other
            // operators.
            get { return "^"; }
        }

        /// <summary>
        /// A step-by-step documentation of what the method does. The description should contain enough information for advanced users to understand what the method does. See also <see cref="DataMethod.ResultType"/>.
        /// </summary>
        public override string Description
        {
            get { return Properties.Resources.PowerOperator_Description; }
        }

        /// <summary>
        /// The name of the section where the method should be presented in the calculation expression builder.
        /// </summary>
        public override string Section
        {
            get { return Sections.Operators; }
        }

        #region IInsertExpression Members

        /// <summary>
        /// The string that should be used when inserting the method into an expression. Contains {0} where the arguments of the method are to be inserted. if the method is an infix operator, e g * or +, this string will contain {0} several times.
        /// </summary>
        public string ExpressionString
        {
            get
            {
                return Name;
            }
        }

        /// <summary>
        /// The zero based index of the string in <see cref="ExpressionString"/> that should select in the text "0" when the method is inserted into the calculation expression. An index value of zero or higher inside ExpressionString means that the string reading "0" is selected. A negative value means no selection.
        /// </summary>
        public int InsertionPoint
        {
            get
            {
                return 0;
            }
        }

        #endregion
        /// <summary>
        /// "^" and the Power function share the same query operator, so both evaluate in the same
        /// way.
        /// </summary>
        internal override string QueryOperatorName { get { return "Power"; } }
    }
}
