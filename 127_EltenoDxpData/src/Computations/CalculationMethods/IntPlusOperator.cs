using System;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
    /// <remarks>Note that the expressionString is an actual <see cref="IPublicMethod.Name"/>.</remarks>
    [DoNotUseOutsideAssembly]
    internal class IntPlusOperator : RowMethod<int>, IInsertExpression
    {
        /// <summary>
        /// Selects the operator form or the Sum function form. It drives the argument types,
        /// ExpressionString and InsertionPoint.
        /// </summary>
        private readonly bool isOperator;

        public IntPlusOperator()
            : this(MethodProperties.RemoveNullValues, "+", true)
        {
        }

        /// <summary>
        /// Sum passes false with MethodProperties.None, so null arguments reach
        /// CalculateRowValueCore, where they are skipped.
        /// </summary>
        protected IntPlusOperator(MethodProperties methodProperties, string name, bool isOperator)
            : base(name, "Elteno", DataType.Integer, methodProperties, SpecifyArgumentTypes(isOperator))
        {
            this.isOperator = isOperator;
        }

        /// <summary>
        /// The list always starts with one integer argument and always ends with the
        /// repeated-argument type. A second fixed argument is added only for the function form, so
        /// Sum needs at least two inputs.
        /// </summary>
        private static ImmutableList<CalculationType> SpecifyArgumentTypes(bool isOperator)
        {
            ImmutableListBuilder<CalculationType> types = new ImmutableListBuilder<CalculationType>(DataType.Integer.CalculationType);
            if (!isOperator)
            {
                types.Add(DataType.Integer.CalculationType);
            }
            types.Add(DataType.Integer.MultipleArgumentsCalculationType);
            return types.Build();
        }

        /// <summary>
        /// The sum covers only the valid arguments. If there are none, the result is null. On int
        /// overflow the result is null and never wraps.
        /// </summary>
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<int> result)
        {
            int n = 0;
            try
            {
                bool hasValidArgument = false;
                for (int i = 0; i < arguments.Length; i++)
                {
                    if (arguments[i].HasValidValue)
                    {
                        hasValidArgument = true;
                        int val = ((DataValue<int>)arguments[i]).ValidValue;
                        // checked is needed because int addition otherwise wraps silently, so
                        // int.MaxValue + 1 would become int.MinValue instead of reaching the
                        // overflow handler.
                        n = checked(n + val);
                    }
                }
                // A sum of zero from valid inputs, such as 3 + -3, is still a valid 0. Only the
                // case with no valid input at all gives null.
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
                // The bare "+" symbol is inserted for the operator. Sum gets "Sum()".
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
                // 0 selects the first "0" placeholder in the operator text. -1 means nothing is
                // selected for the "Name()" form.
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
            // "$2" is added to the name, so the query operator becomes "+$2". The Sum subclasses
            // override this with their own row name.
            get { return Name + "$2"; }
        }
    }

    /// <remarks>Note that the expressionString is an actual <see cref="IPublicMethod.Name"/>.</remarks>
    [DoNotUseOutsideAssembly]
    internal class RealPlusOperator : RowMethod<double>, IInsertExpression
    {
        /// <summary>
        /// Selects the operator form or the Sum function form for real numbers.
        /// </summary>
        private readonly bool isOperator;

        public RealPlusOperator()
            : this(MethodProperties.RemoveNullValues, "+", true)
        {
        }

        protected RealPlusOperator(MethodProperties methodProperties, string name, bool isOperator)
            : base(name, "Elteno", DataType.Real, methodProperties, SpecifyArgumentTypes(isOperator))
        {
            this.isOperator = isOperator;
        }

        /// <summary>
        /// The argument shape is the same as the integer version: one fixed real argument for the
        /// operator and two for the function form, followed by repeated real arguments.
        /// </summary>
        private static ImmutableList<CalculationType> SpecifyArgumentTypes(bool isOperator)
        {
            ImmutableListBuilder<CalculationType> types = new ImmutableListBuilder<CalculationType>(DataType.Real.CalculationType);
            if (!isOperator)
            {
                types.Add(DataType.Real.CalculationType);
            }
            types.Add(DataType.Real.MultipleArgumentsCalculationType);
            return types.Build();
        }

        /// <summary>
        /// The row path is not supported and always throws. Real addition runs only through queries
        /// under QueryOperatorName.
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
                // This branch mirrors the integer version, so RealSumMethod inserts "Sum()" and
                // the operator inserts "+".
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
            get { return Name + "$2"; }
        }
    }

    /// <remarks>Note that the expressionString is an actual <see cref="IPublicMethod.Name"/>.</remarks>
    [DoNotUseOutsideAssembly]
    internal sealed class LongIntPlusOperator : RowMethod<long>, IInsertExpression
    {
        /// <summary>
        /// Only the operator form exists here. RemoveNullValues is always set, so the function-form
        /// branches below never run.
        /// </summary>
        public LongIntPlusOperator()
            : base("+", "Elteno", DataType.LongInteger, MethodProperties.RemoveNullValues,
            new ImmutableList<CalculationType>(DataType.LongInteger.CalculationType, DataType.LongInteger.MultipleArgumentsCalculationType))
        {
        }

        /// <summary>
        /// This always throws, so long addition must go through queries.
        /// </summary>
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<long> result)
        {
            throw ExceptionHelper.InvalidOperation("Method implemented in C++ - use queries instead");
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
                // The choice depends on RemoveNullValues instead of a separate flag. The
                // constructor always sets it, so this returns Name.
                if (RemoveNullValues)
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
                if (RemoveNullValues)
                {
                    return 0;
                }
                return -1; 
            }
        }

        #endregion

        internal override string QueryOperatorName
        {
            get { return Name + "$2"; }
        }
    }

    /// <remarks>Note that the expressionString is an actual <see cref="IPublicMethod.Name"/>.</remarks>
    [DoNotUseOutsideAssembly]
    internal sealed class FloatPlusOperator : RowMethod<float>, IInsertExpression
    {
        /// <summary>
        /// Single-precision version of the operator. It always uses RemoveNullValues and exists
        /// only in operator form.
        /// </summary>
        public FloatPlusOperator()
            : base("+", "Elteno", DataType.SingleReal, MethodProperties.RemoveNullValues,
            new ImmutableList<CalculationType>(DataType.SingleReal.CalculationType, DataType.SingleReal.MultipleArgumentsCalculationType))
        {
        }

        /// <summary>
        /// This always throws, so float addition must go through queries.
        /// </summary>
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<float> result)
        {
            throw ExceptionHelper.InvalidOperation("Method implemented in C++ - use queries instead");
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
                // RemoveNullValues is fixed by the constructor, so the result is always the bare
                // "+".
                if (RemoveNullValues)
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
                if (RemoveNullValues)
                {
                    return 0;
                }
                return -1;
            }
        }

        #endregion

        internal override string QueryOperatorName
        {
            get { return Name + "$2"; }
        }
    }

    /// <remarks>Note that the expressionString is an actual <see cref="IPublicMethod.Name"/>.</remarks>
    [DoNotUseOutsideAssembly]
    internal class TimeSpanPlusOperator : RowMethod<TimeSpan>, IInsertExpression
    {
        /// <summary>
        /// Adds two time span columns. Null inputs are removed by the method properties, and
        /// overflow gives a null result.
        /// </summary>
        public TimeSpanPlusOperator()
            : base("+", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.TimeSpan, DataType.TimeSpan))
        {
        }

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<TimeSpan> result)
        {
            TimeSpan n = new TimeSpan();
            try
            {
                bool hasValidArgument = false;
                for (int i = 0; i < arguments.Length; i++)
                {
                    if (arguments[i].HasValidValue)
                    {
                        hasValidArgument = true;
                        TimeSpan val = ((DataValue<TimeSpan>)arguments[i]).ValidValue;
                        // TimeSpan addition throws OverflowException past TimeSpan.MaxValue, and
                        // the handler below catches it.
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
                // RemoveNullValues is set in the constructor, so this always returns the bare
                // symbol.
                if (RemoveNullValues)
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
                if (RemoveNullValues)
                {
                    return 0;
                }
                return -1;
            }
        }

        #endregion
        internal override string QueryOperatorName
        {
            get { return Name + "$2"; }
        }
    }

    /// <summary>
    /// One instance exists per date-like first type. The argument types are stored so that each
    /// instance gets its own query name.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class DateTimePlusTimeSpanOperator : RowMethod<DateTime>, IInsertExpression
    {
        private readonly DataType firstArgumentType;
        private readonly DataType secondArgumentType;

        public DateTimePlusTimeSpanOperator(DataType firstArgumentType, DataType secondArgumentType)
            : base("+", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(firstArgumentType, secondArgumentType))
        {
            this.firstArgumentType = firstArgumentType;
            this.secondArgumentType = secondArgumentType;
        }

        /// <summary>
        /// This registers DateTime, Date and Time, each plus TimeSpan. All three compute in
        /// DateTime and differ only in the declared column types.
        /// </summary>
        public static void AddMethods(System.Collections.Generic.List<DataMethod> dataMethods)
        {
            dataMethods.Add(new DateTimePlusTimeSpanOperator(DataType.DateTime, DataType.TimeSpan));
            dataMethods.Add(new DateTimePlusTimeSpanOperator(DataType.Date, DataType.TimeSpan));
            dataMethods.Add(new DateTimePlusTimeSpanOperator(DataType.Time, DataType.TimeSpan));
        }

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<DateTime> result)
        {
            try
            {
                // DateTime plus TimeSpan throws ArgumentOutOfRangeException when the result falls
                // outside the DateTime range. Such rows become null.
                result.ValidValue = ((DataValue<DateTime>)arguments[0]).ValidValue + ((DataValue<TimeSpan>)arguments[1]).ValidValue;
            }
            catch (ArgumentOutOfRangeException)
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
                if (RemoveNullValues)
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
                if (RemoveNullValues)
                {
                    return 0;
                }
                return -1;
            }
        }

        #endregion

        internal override string QueryOperatorName
        {
            // Both type names go into the query name, such as "+$DateTime$TimeSpan" if the types
            // print as their names, so the three registered overloads stay distinct.
            get { return Name + "$" + firstArgumentType?.ToString() + "$" + secondArgumentType?.ToString(); }
        }
    }
}
