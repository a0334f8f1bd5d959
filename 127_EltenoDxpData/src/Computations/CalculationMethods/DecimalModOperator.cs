using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
    /// <summary>
    /// Remainder whose sign follows the divisor on two currency (decimal) columns; null inputs are
    /// dropped before the row calculation runs.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class DecimalModOperator : RowMethod<decimal>, IInsertExpression
    {
        public DecimalModOperator()
            : this("%")
        {
        }

        protected DecimalModOperator(string name)
            : base(name, "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Currency, DataType.Currency))
        {
        }

        /// <summary>
        /// Floored modulus: the result takes the sign of b, so Modulus(-7, 3) is 2 and Modulus(7,
        /// -3) is -2, where plain % gives -1 and 1.
        /// </summary>
        public static decimal Modulus(decimal a, decimal b)
        {
            // With b equal to zero, decimal % throws DivideByZeroException, so this line is
            // reached before the zero checks below, and CalculateRowValueCore turns that into
            // null.
            decimal moduloPart = a % b;

            // The % operator returns a negative number if a is negative.
            // This is why we have an extra step that figures out what sign the result should have.

            // If a is zero, then return zero.
            if (a == new decimal(0, 0, 0, false, 1))
            {
                return new decimal(0, 0, 0, false, 1);
            }
            // If b is zero then return the modulo part.
            if (b == new decimal(0, 0, 0, false, 1))
            {
                return moduloPart;
            }
            // If moduloPart is zero, then the sign cannot be changed anyway. Check here to avoid a call to Math.Sign.
            if (moduloPart == 0)
            {
                // A zero remainder needs no sign fix, and adding b here would turn 6 % 3 into 3
                // instead of 0.
                return moduloPart;
            }

            // If the sign has become something unwanted, then add b. Otherwise keep the modulo part.
            if (Math.Sign(moduloPart) != Math.Sign(b))
            {
                // Moving the remainder by one period of b flips its sign while keeping it
                // congruent: -1 + 3 = 2 for -7 mod 3.
                return moduloPart + b;
            }
            return moduloPart;
        }

        /// <summary>
        /// Division by zero or an overflowing decimal gives a null cell instead of failing the
        /// whole calculation.
        /// </summary>
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<decimal> result)
        {
            decimal a = ((DataValue<decimal>)arguments[0]).ValidValue;
            decimal b = ((DataValue<decimal>)arguments[1]).ValidValue;

            try
            {
                result.ValidValue = Modulus(a, b);
            }
            catch (DivideByZeroException)
            {
                result.SetNullValue();
            }
            catch (OverflowException)
            {
                result.SetNullValue();
            }
        }

        /// <summary>
        /// A string containing the name of the method as it should be shown to the end user. See also <see cref="Elteno.Dxp.Data.Computations.MethodDescription.ShortName"/> and <see cref="DataMethod.Name"/>.
        /// </summary>
        public override string DisplayName
        {
            get { return Properties.Resources.ModOperator_DisplayName; }
        }

        /// <summary>
        /// A step-by-step documentation of what the method does. The description should contain enough information for advanced users to understand what the method does. See also <see cref="CalculationType.Method"/>.
        /// </summary>
        public override string Description
        {
            get { return Properties.Resources.ModOperator_Description; }
        }

        /// <summary>
        /// The name of the section where the method should be presented in the calculation expression builder.
        /// </summary>
        public override string Section
        {
            get { return Sections.Operators; }
        }

        /// <summary>
        /// The query name matches the user-facing operator, so queries resolve this method by the
        /// same "%" symbol.
        /// </summary>
        internal override string QueryOperatorName
        {
            get { return "%"; }
        }

        #region IInsertExpression Members

        /// <summary>
        /// The string that should be used when inserting the method into an expression. Contains {0} where the arguments of the method are to be inserted. if the method is an infix operator, e g * or +, this string will contain {0} several times.
        /// </summary>
        public virtual string ExpressionString
        {
            get
            {
                return Name;
            }
        }

        /// <summary>
        /// The zero based index of the string in <see cref="ExpressionString"/> that should select in the text "0" when the method is inserted into the calculation expression. An index value of zero or higher inside ExpressionString means that the string reading "0" is selected. A negative value means no selection.
        /// </summary>
        public virtual int InsertionPoint
        {
            get
            {
                return 0;
            }
        }

        #endregion

    }
}
