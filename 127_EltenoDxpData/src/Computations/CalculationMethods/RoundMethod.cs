using System;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
    /// <summary>
    /// Rounding for reals, with the number first and the digit count second. The row path always
    /// throws, and queries do the work under the name "Round".
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class RoundMethod : RowMethod<double>
    {
        /// <exclude></exclude>
        public RoundMethod()
            : base("Round", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Real, DataType.Real))
        { }

        /// <exclude></exclude>
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result)
        {
            throw ExceptionHelper.InvalidOperation("Round has a C++ implementation - use queries instead");
        }


        /// <summary>
        /// A step-by-step documentation of what the method does. The description should contain enough information for advanced users to understand what the method does. See also <see cref="DataMethod.ResultType"/>.
        /// </summary>
        /// <exclude></exclude>
        public override string Description
        {
            get { return Properties.Resources.RoundMethod_Description; }
        }

        /// <exclude></exclude>
        public override string Section
        {
            get { return Sections.MathFunctions; }
        }

        /// <summary>
        /// A string containing the name of the method as it should be shown to the end user. See also <see cref="Elteno.Dxp.Data.Computations.MethodDescription.ShortName"/> and <see cref="DataMethod.Name"/>.
        /// </summary>
        public override string DisplayName
        {
            get { return Properties.Resources.RoundMethod_DisplayName; }
        }
        internal override string QueryOperatorName { get { return Name; } }
    }

    /// <exclude></exclude>
    [DoNotUseOutsideAssembly]
    internal class RoundDecimalMethod : RowMethod<decimal>
    {
        /// <exclude></exclude>
        public RoundDecimalMethod()
            : base("Round", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Currency, DataType.Currency))
        { }

        /// <exclude></exclude>
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<decimal> result)
        {
            // The digit count arrives as a currency value and is cast to int further down, so 2.7
            // becomes 2 and -1.9 becomes -1.
            DataValue<decimal> dataValue = (DataValue<decimal>)arguments[0]; //Number to round
            DataValue<decimal> dataValue2 = (DataValue<decimal>)arguments[1]; //Decimals to round to

            // Digit counts outside ±15 give null and never throw.
            if (dataValue2.ValidValue < -15 || dataValue2.ValidValue > 15)
            {
                result.SetNullValue();
                return;
            }

            // MidpointRounding is important. Check exceptional values like 41.5 and -41.5.
            // Assume that someone wants -41.5 to work as 41.5 only with the sign changed.

            if (dataValue2.ValidValue < 0)
            {
                // A negative count rounds to the left of the point, so -2 rounds 1234.5 to 1200.
                int digitsToRoundOff = (int)dataValue2.ValidValue;

                try
                {
                    // We cannot use Math.Round directly because we want to round off digits in front.
                    // Begin by stripping away enough digits that we can use Math.Round to round off the digit after the dot.
                    decimal valueWithAdjustedDigits = dataValue.ValidValue;
                    for (int i = 0; i < -digitsToRoundOff; i++)
                    {
                        // Dividing by 10 repeatedly moves the target digit to just before the
                        // point: 1250 with -2 becomes 12.50.
                        valueWithAdjustedDigits = valueWithAdjustedDigits / 10;
                    }

                    // Round off the digit after the dot.
                    valueWithAdjustedDigits = Math.Round(valueWithAdjustedDigits, 0, MidpointRounding.AwayFromZero);

                    // Compensate for the 10-divisions we made above.
                    for (int i = 0; i < -digitsToRoundOff; i++)
                    {
                        // Multiplying back restores the scale, so 13 becomes 1300. This step can
                        // overflow near the decimal limits, and the catch below covers that.
                        valueWithAdjustedDigits = valueWithAdjustedDigits * 10;
                    }

                    result.ValidValue = valueWithAdjustedDigits;
                }
                catch (OverflowException)
                {
                    result.SetNullValue();
                }
            }
            else
            {
                int digitsAfterDotToRoundTo = (int)dataValue2.ValidValue;

                try
                {
                    // Rounding to digits after the point uses AwayFromZero as well, so 2.345 with
                    // 2 digits becomes 2.35.
                    result.ValidValue = Math.Round(dataValue.ValidValue, digitsAfterDotToRoundTo, MidpointRounding.AwayFromZero);
                }
                catch (OverflowException)
                {
                    // Remember that rounding a number with many digits after the dot might push it outside the range of the datatype. Overflow, in other words.
                    result.SetNullValue();
                }
            }
        }

        /// <summary>
        /// A step-by-step documentation of what the method does. The description should contain enough information for advanced users to understand what the method does. See also <see cref="DataMethod.ResultType"/>.
        /// </summary>
        /// <exclude></exclude>
        public override string Description
        {
            get { return Properties.Resources.RoundMethod_Description; }
        }

        /// <exclude></exclude>
        public override string Section
        {
            get { return Sections.MathFunctions; }
        }

        /// <summary>
        /// A string containing the name of the method as it should be shown to the end user. See also <see cref="Elteno.Dxp.Data.Computations.MethodDescription.ShortName"/> and <see cref="DataMethod.Name"/>.
        /// </summary>
        public override string DisplayName
        {
            get { return Properties.Resources.RoundMethod_DisplayName; }
        }
        internal override string QueryOperatorName { get { return Name; } }
    }

    /// <summary>
    /// Row-based internal method for any one data type. Its query operator is "Round", the same
    /// native rounding that the public Round uses.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class InternalRoundMethod : Elteno.Dxp.Data.Computations.Internals.NcfeMethodBase
    {
        public InternalRoundMethod(DataType d) : base("_InternalRound", d, CalculationType.Columns(d, d)) { }
        internal override string QueryOperatorName { get { return "Round"; } }
        public override bool RowBased => true;
    }
}
