using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
    /// <summary>
    /// Floored remainder on two real columns, using the same sign rule as the decimal version.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class RealModOperator : RowMethod<double>, IInsertExpression
    {
        public RealModOperator()
            : this("%")
        {
        }

        protected RealModOperator(string name)
            : base(name, "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Real, DataType.Real))
        {
        }

        /// <summary>
        /// Double % does not throw on a zero divisor and yields NaN, so the NaN check comes first
        /// and passes that result straight through.
        /// </summary>
        public static double Modulus(double a, double b)
        {
            double moduloPart = a % b;

            // If the modulo part is NaN or Inf, no adjustment of signs is needed.
            if (double.IsNaN(moduloPart) || double.IsInfinity(moduloPart))
            {
                return moduloPart;
            }
            // If a is 0, no adjustment is required.
            if (FloatingPoint.AlmostEqual(a, 0.0))
            {
                // AlmostEqual treats values close to zero as zero, so a tiny a gives exactly 0.0
                // and not a tiny remainder.
                return 0.0;
            }
            // If b is 0, then return the modulo part.
            if (FloatingPoint.AlmostEqual(b, 0.0))
            {
                return moduloPart;
            }
            // If the modulo part is zero, the sign is correct.
            if (FloatingPoint.AlmostEqual(moduloPart, 0.0))
            {
                // A remainder that is nearly zero is snapped to 0.0, so adding b cannot turn it
                // into almost the full b.
                return 0.0;
            }

            // If the sign has become something unwanted, then add b. Otherwise keep the modulo part.
            if (Math.Sign(moduloPart) != Math.Sign(b))
            {
                // Example: -7.5 % 2 is -1.5, and adding 2 gives 0.5, which has the divisor's sign.
                return moduloPart + b;
            }
            return moduloPart;
        }

        /// <summary>
        /// Double arithmetic does not throw these exceptions here; the handlers mirror the decimal
        /// version.
        /// </summary>
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result)
        {
            double a = ((DataValue<double>)arguments[0]).ValidValue;
            double b = ((DataValue<double>)arguments[1]).ValidValue;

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
