using System;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
    /// <summary>
    /// Adds currency values. The same class serves the "+" operator and, through a subclass, the
    /// Sum function.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class DecimalPlusOperator : RowMethod<decimal>, IInsertExpression
    {
        private readonly bool isOperator;

        public DecimalPlusOperator()
            : this(MethodProperties.RemoveNullValues, "+", true)
        {
        }

        /// <summary>
        /// isOperator selects the argument shape and the insertion text. The Sum subclass passes
        /// false together with MethodProperties.None, so null arguments reach the row calculation.
        /// </summary>
        protected DecimalPlusOperator(MethodProperties methodProperties, string name, bool isOperator)
            : base(name, "Elteno", DataType.Currency, methodProperties, SpecifyArgumentTypes(isOperator))
        {
            this.isOperator = isOperator;
        }

        /// <summary>
        /// The operator takes one fixed argument followed by repeated ones. The function form asks
        /// for two fixed arguments before the repeated ones.
        /// </summary>
        private static ImmutableList<CalculationType> SpecifyArgumentTypes(bool isOperator)
        {
            ImmutableListBuilder<CalculationType> types = new ImmutableListBuilder<CalculationType>(DataType.Currency.CalculationType);
            if (!isOperator)
            {
                types.Add(DataType.Currency.CalculationType);
            }
            types.Add(DataType.Currency.MultipleArgumentsCalculationType);
            return types.Build();
        }

        /// <summary>
        /// Null arguments are skipped, so Sum(null, 5) is 5. Only when every argument is null is
        /// the result null.
        /// </summary>
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<decimal> result)
        {
            decimal n;
            n = 0;
            try
            {
                bool hasValidArgument = false;
                for (int i = 0; i < arguments.Length; i++)
                {
                    if (arguments[i].HasValidValue)
                    {
                        hasValidArgument = true;
                        decimal val = ((DataValue<decimal>)arguments[i]).ValidValue;
                        // Decimal addition throws OverflowException when the sum goes past the
                        // decimal range, and the handler turns that into a null result.
                        n += val;
                    }
                }
                if (hasValidArgument)
                {
                    result.ValidValue = n;
                }
                else
                {
                    result.SetNullValue();
                }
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
            get { return Properties.Resources.PlusOperator_DisplayName; }
        }

        /// <summary>
        /// A step-by-step documentation of what the method does. The description should contain enough information for advanced users to understand what the method does. See also <see cref="CalculationType.Method"/>.
        /// </summary>
        public override string Description
        {
            get { return Properties.Resources.PlusOperator_Description; }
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
                // The operator inserts the bare symbol. The function form inserts "Name()", and
                // InsertionPoint below returns -1 for it so nothing is selected.
                if (isOperator)
                {
                    return Name;
                }
                return Name + "()";
            }
        }

        /// <summary>
        /// The zero based index of the string in <see cref="ExpressionString"/> that should select in the text "0" when the method is inserted into the calculation expression. An index value of zero or higher inside ExpressionString means that the string reading "0" is selected. A negative value means no selection.
        /// </summary>
        public int InsertionPoint
        {
            get
            {
                if (isOperator)
                {
                    return 0;
                }
                return -1;
            }
        }

        #endregion


        internal override string QueryOperatorName
        {
            // "$2" marks the two-operand form in the query name, as in "+$2".
            get { return Name + "$2"; }
        }
    }
}
