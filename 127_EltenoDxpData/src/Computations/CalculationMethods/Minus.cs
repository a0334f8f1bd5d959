using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Computations.Internals;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
    /// <summary>
    /// A method implementing the minus operator for decimals.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class DecimalMinusOperator : RowMethod<decimal>, IInsertExpression, IPublicMethod
    {
        /// <summary>
        /// 1 means unary negation and 2 means binary subtraction. The value picks both the argument
        /// list and the query operator name.
        /// </summary>
        private readonly int numArguments;

        /// <summary>
        /// The argument list holds numArguments Currency entries, so the same "-" name is
        /// overloaded by arity.
        /// </summary>
        public DecimalMinusOperator(int numArguments) :
            base("-", "Elteno", MethodProperties.RemoveNullValues,
                SpecifyArgumentTypes(numArguments))
        {
            this.numArguments = numArguments;
        }

        /// <summary>
        /// Registers the unary and binary forms as separate methods.
        /// </summary>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new DecimalMinusOperator(1));
            dataMethods.Add(new DecimalMinusOperator(2));
        }

        #region IDataMethod Members

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public override string DisplayName { get { return Properties.Resources.MinusOperator_DisplayName; } }

        #endregion IDataMethod Members

        /// <summary>
        /// The argument count decides between binary subtraction and negation; there is no other
        /// case.
        /// </summary>
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<decimal> result)
        {
            // Decimal arithmetic always checks for overflow. A result outside the decimal range
            // throws OverflowException, which becomes a null result.
            try
            {
                if (arguments.Length == 2)
                {
                    result.ValidValue = ((DataValue<decimal>) arguments[0]).ValidValue - ((DataValue<decimal>) arguments[1]).ValidValue;
                }
                else
                {
                    result.ValidValue = -((DataValue<decimal>) arguments[0]).ValidValue;
                }
            }
            catch (OverflowException)
            {
                result.SetNullValue();
            }
        }

        #region INamedObject Members

        /// <summary>
        /// Gets the full description of this data expression.
        /// </summary>
        public override string Description { get { return Properties.Resources.MinusOperator_Description; } }

        #endregion INamedObject Members

        #region IMethod Members

        /// <summary>
        /// Gets the section in which this method should appear (for instance, in a tool-tip).
        /// </summary>
        public override string Section { get { return Sections.Operators; } }

        #endregion IMethod Members

        #region IInsertExpression Members

        /// <summary>
        /// Gets the string that will be inserted if this method is chosen by the user in the
        /// expression editor.
        /// </summary>
        public string ExpressionString
        {
            get { return this.Name; }
        }

        /// <summary>
        /// Gets the number of argument separators that should be discarded, at the caret
        /// position in the expression, after inserting the expression text into the expression
        /// editor text.
        /// A positive nuber n means to discard the fist n argument separators after the inserted
        /// text.
        /// A negative number -n means to discard the last n argument separators before the
        /// inserted text.
        /// </summary>
        public int InsertionPoint
        {
            get { return 0; }
        }

        #endregion

        #region ICalculationMethod Members

        internal override string QueryOperatorName
        {
            // Appends the arity, so the operators are "-$1" and "-$2", which keeps negation and
            // subtraction apart in queries.
            get { return Name + "$" + this.numArguments; }
        }

        #endregion
        /// <summary>
        /// Builds a list of numArguments identical Currency calculation types.
        /// </summary>
        private static ImmutableList<CalculationType> SpecifyArgumentTypes(int numArguments)
        {
            ImmutableListBuilder<CalculationType> types = new ImmutableListBuilder<CalculationType>();
            for (int i = 0; i < numArguments; i++)
            {
                types.Add(DataType.Currency.CalculationType);
            }
            return types.Build();
        }
    }

    /// <summary>
    /// A method implementing the minus operator for reals.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class RealMinusOperator : RowMethod<double>, IInsertExpression, IPublicMethod
    {
        /// <summary>
        /// 1 means negation and 2 means subtraction, as with the decimal operator.
        /// </summary>
        private readonly int numArguments;

        public RealMinusOperator(int numArguments) :
            base("-", "Elteno", MethodProperties.RemoveNullValues,
                SpecifyArgumentTypes(numArguments))
        {
            this.numArguments = numArguments;
        }

        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new RealMinusOperator(1));
            dataMethods.Add(new RealMinusOperator(2));
        }

        #region IDataMethod Members

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public override string DisplayName { get { return Properties.Resources.MinusOperator_DisplayName; } }

        #endregion IDataMethod Members

        /// <summary>
        /// Real subtraction is evaluated only through queries; calling this row-level path always
        /// throws.
        /// </summary>
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result)
        {
            throw ExceptionHelper.InvalidOperation("Method implemented in C++ - use queries instead");
        }

        #region INamedObject Members

        /// <summary>
        /// Gets the full description of this data expression.
        /// </summary>
        public override string Description { get { return Properties.Resources.MinusOperator_Description; } }

        #endregion INamedObject Members

        #region IMethod Members

        /// <summary>
        /// Gets the section in which this method should appear (for instance, in a tool-tip).
        /// </summary>
        public override string Section { get { return Sections.Operators; } }

        #endregion IMethod Members

        #region IInsertExpression Members

        /// <summary>
        /// Gets the string that will be inserted if this method is chosen by the user in the
        /// expression editor.
        /// </summary>
        public string ExpressionString
        {
            get { return this.Name; }
        }

        /// <summary>
        /// Gets the number of argument separators that should be discarded, at the caret
        /// position in the expression, after inserting the expression text into the expression
        /// editor text.
        /// A positive nuber n means to discard the fist n argument separators after the inserted
        /// text.
        /// A negative number -n means to discard the last n argument separators before the
        /// inserted text.
        /// </summary>
        public int InsertionPoint
        {
            get { return 0; }
        }

        #endregion

        #region ICalculationMethod Members

        internal override string QueryOperatorName
        {
            // Gives "-$1" or "-$2", matching the other minus operators.
            get { return Name + "$" + this.numArguments; }
        }

        #endregion
        /// <summary>
        /// Builds a list of numArguments identical Real calculation types.
        /// </summary>
        private static ImmutableList<CalculationType> SpecifyArgumentTypes(int numArguments)
        {
            ImmutableListBuilder<CalculationType> types = new ImmutableListBuilder<CalculationType>();
            for (int i = 0; i < numArguments; i++)
            {
                types.Add(DataType.Real.CalculationType);
            }
            return types.Build();
        }
    }

    /// <summary>
    /// A method implementing the minus operator for ints.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class IntMinusOperator : RowMethod<int>, IInsertExpression, IPublicMethod
    {
        /// <summary>
        /// 1 means negation and 2 means subtraction.
        /// </summary>
        private readonly int numArguments;

        public IntMinusOperator(int numArguments) :
            base("-", "Elteno", MethodProperties.RemoveNullValues,
                SpecifyArgumentTypes(numArguments))
        {
            this.numArguments = numArguments;
        }

        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new IntMinusOperator(1));
            dataMethods.Add(new IntMinusOperator(2));
        }

        #region IDataMethod Members

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public override string DisplayName { get { return Properties.Resources.MinusOperator_DisplayName; } }

        #endregion IDataMethod Members

        /// <summary>
        /// Integer subtraction is evaluated only through queries; this row-level path always
        /// throws.
        /// </summary>
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<int> result)
        {
            throw ExceptionHelper.InvalidOperation("Method implemented in C++ - use queries instead");
        }

        #region INamedObject Members

        /// <summary>
        /// Gets the full description of this data expression.
        /// </summary>
        public override string Description { get { return Properties.Resources.MinusOperator_Description; } }

        #endregion INamedObject Members

        #region IMethod Members

        /// <summary>
        /// Gets the section in which this method should appear (for instance, in a tool-tip).
        /// </summary>
        public override string Section { get { return Sections.Operators; } }

        #endregion IMethod Members

        #region IInsertExpression Members

        /// <summary>
        /// Gets the string that will be inserted if this method is chosen by the user in the
        /// expression editor.
        /// </summary>
        public string ExpressionString
        {
            get { return this.Name; }
        }

        /// <summary>
        /// Gets the number of argument separators that should be discarded, at the caret
        /// position in the expression, after inserting the expression text into the expression
        /// editor text.
        /// A positive nuber n means to discard the fist n argument separators after the inserted
        /// text.
        /// A negative number -n means to discard the last n argument separators before the
        /// inserted text.
        /// </summary>
        public int InsertionPoint
        {
            get { return 0; }
        }

        #endregion

        #region ICalculationMethod Members

        internal override string QueryOperatorName
        {
            get { return Name + "$" + this.numArguments; }
        }

        #endregion
        /// <summary>
        /// Builds a list of numArguments identical Integer calculation types.
        /// </summary>
        private static ImmutableList<CalculationType> SpecifyArgumentTypes(int numArguments)
        {
            ImmutableListBuilder<CalculationType> types = new ImmutableListBuilder<CalculationType>();
            for (int i = 0; i < numArguments; i++)
            {
                types.Add(DataType.Integer.CalculationType);
            }
            return types.Build();
        }
    }

    /// <summary>
    /// A method implementing the minus operator for longints.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class LongIntMinusOperator : RowMethod<long>, IInsertExpression, IPublicMethod
    {
        /// <summary>
        /// 1 means negation and 2 means subtraction.
        /// </summary>
        private readonly int numArguments;

        public LongIntMinusOperator(int numArguments) :
            base("-", "Elteno", MethodProperties.RemoveNullValues,
                SpecifyArgumentTypes(numArguments))
        {
            this.numArguments = numArguments;
        }

        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new LongIntMinusOperator(1));
            dataMethods.Add(new LongIntMinusOperator(2));
        }

        #region IDataMethod Members

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public override string DisplayName { get { return Properties.Resources.MinusOperator_DisplayName; } }

        #endregion IDataMethod Members

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<long> result)
        {
            // The checked blocks turn long overflow into OverflowException, which gives a null
            // result instead of a wrapped value.
            try
            {
                if (arguments.Length == 2)
                {
                    // For example, long.MinValue - 1 overflows and yields null.
                    result.ValidValue = checked(((DataValue<long>) arguments[0]).ValidValue - ((DataValue<long>) arguments[1]).ValidValue);
                }
                else
                {
                    // Negation is written as 0 - x inside checked, so negating long.MinValue
                    // overflows and yields null.
                    result.ValidValue = checked(0 - ((DataValue<long>) arguments[0]).ValidValue);
                }
            }
            catch (OverflowException)
            {
                result.SetNullValue();
            }
        }

        #region INamedObject Members

        /// <summary>
        /// Gets the full description of this data expression.
        /// </summary>
        public override string Description { get { return Properties.Resources.MinusOperator_Description; } }

        #endregion INamedObject Members

        #region IMethod Members

        /// <summary>
        /// Gets the section in which this method should appear (for instance, in a tool-tip).
        /// </summary>
        public override string Section { get { return Sections.Operators; } }

        #endregion IMethod Members

        #region IInsertExpression Members

        /// <summary>
        /// Gets the string that will be inserted if this method is chosen by the user in the
        /// expression editor.
        /// </summary>
        public string ExpressionString
        {
            get { return this.Name; }
        }

        /// <summary>
        /// Gets the number of argument separators that should be discarded, at the caret
        /// position in the expression, after inserting the expression text into the expression
        /// editor text.
        /// A positive nuber n means to discard the fist n argument separators after the inserted
        /// text.
        /// A negative number -n means to discard the last n argument separators before the
        /// inserted text.
        /// </summary>
        public int InsertionPoint
        {
            get { return 0; }
        }

        #endregion

        #region ICalculationMethod Members

        internal override string QueryOperatorName
        {
            get { return Name + "$" + this.numArguments; }
        }

        #endregion
        /// <summary>
        /// Builds a list of numArguments identical LongInteger calculation types.
        /// </summary>
        private static ImmutableList<CalculationType> SpecifyArgumentTypes(int numArguments)
        {
            ImmutableListBuilder<CalculationType> types = new ImmutableListBuilder<CalculationType>();
            for (int i = 0; i < numArguments; i++)
            {
                types.Add(DataType.LongInteger.CalculationType);
            }
            return types.Build();
        }
    }

    /// <summary>
    /// A method implementing the minus operator for single reals.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class FloatMinusOperator : RowMethod<float>, IInsertExpression, IPublicMethod
    {
        /// <summary>
        /// 1 means negation and 2 means subtraction.
        /// </summary>
        private readonly int numArguments;

        public FloatMinusOperator(int numArguments) :
            base("-", "Elteno", MethodProperties.RemoveNullValues,
                SpecifyArgumentTypes(numArguments))
        {
            this.numArguments = numArguments;
        }

        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new FloatMinusOperator(1));
            dataMethods.Add(new FloatMinusOperator(2));
        }

        #region IDataMethod Members

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public override string DisplayName { get { return Properties.Resources.MinusOperator_DisplayName; } }

        #endregion IDataMethod Members

        /// <summary>
        /// Same structure as the other arity-based minus operators: two arguments subtract, and one
        /// argument negates.
        /// </summary>
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<float> result)
        {
            try
            {
                if (arguments.Length == 2)
                {
                    result.ValidValue = ((DataValue<float>) arguments[0]).ValidValue - ((DataValue<float>) arguments[1]).ValidValue;
                }
                else
                {
                    result.ValidValue = -((DataValue<float>) arguments[0]).ValidValue;
                }
            }
            catch (OverflowException)
            {
                result.SetNullValue();
            }
        }

        #region INamedObject Members

        /// <summary>
        /// Gets the full description of this data expression.
        /// </summary>
        public override string Description { get { return Properties.Resources.MinusOperator_Description; } }

        #endregion INamedObject Members

        #region IMethod Members

        /// <summary>
        /// Gets the section in which this method should appear (for instance, in a tool-tip).
        /// </summary>
        public override string Section { get { return Sections.Operators; } }

        #endregion IMethod Members

        #region IInsertExpression Members

        /// <summary>
        /// Gets the string that will be inserted if this method is chosen by the user in the
        /// expression editor.
        /// </summary>
        public string ExpressionString
        {
            get { return this.Name; }
        }

        /// <summary>
        /// Gets the number of argument separators that should be discarded, at the caret
        /// position in the expression, after inserting the expression text into the expression
        /// editor text.
        /// A positive nuber n means to discard the fist n argument separators after the inserted
        /// text.
        /// A negative number -n means to discard the last n argument separators before the
        /// inserted text.
        /// </summary>
        public int InsertionPoint
        {
            get { return 0; }
        }

        #endregion

        #region ICalculationMethod Members

        internal override string QueryOperatorName
        {
            get { return Name + "$" + this.numArguments; }
        }

        #endregion
        /// <summary>
        /// Builds a list of numArguments identical SingleReal calculation types.
        /// </summary>
        private static ImmutableList<CalculationType> SpecifyArgumentTypes(int numArguments)
        {
            ImmutableListBuilder<CalculationType> types = new ImmutableListBuilder<CalculationType>();
            for (int i = 0; i < numArguments; i++)
            {
                types.Add(DataType.SingleReal.CalculationType);
            }
            return types.Build();
        }
    }

    /// <summary>
    /// A method implementing the minus operator for TimeSpans.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class TimeSpanMinusOperator : RowMethod<TimeSpan>, IInsertExpression, IPublicMethod
    {
        /// <summary>
        /// 1 means negation and 2 means subtraction.
        /// </summary>
        private readonly int numArguments;

        public TimeSpanMinusOperator(int numArguments) :
            base("-", "Elteno", MethodProperties.RemoveNullValues,
                SpecifyArgumentTypes(numArguments))
        {
            this.numArguments = numArguments;
        }

        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new TimeSpanMinusOperator(1));
            dataMethods.Add(new TimeSpanMinusOperator(2));
        }

        #region IDataMethod Members

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public override string DisplayName { get { return Properties.Resources.MinusOperator_DisplayName; } }

        #endregion IDataMethod Members

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<TimeSpan> result)
        {
            // TimeSpan subtraction and negation throw OverflowException outside the TimeSpan
            // range, and this gives a null result.
            try
            {
                if (arguments.Length == 2)
                {
                    result.ValidValue = ((DataValue<TimeSpan>) arguments[0]).ValidValue - ((DataValue<TimeSpan>) arguments[1]).ValidValue;
                }
                else
                {
                    // Negating TimeSpan.MinValue overflows, because its positive counterpart
                    // cannot be represented.
                    result.ValidValue = -((DataValue<TimeSpan>) arguments[0]).ValidValue;
                }
            }
            catch (OverflowException)
            {
                result.SetNullValue();
            }
        }

        #region INamedObject Members

        /// <summary>
        /// Gets the full description of this data expression.
        /// </summary>
        public override string Description { get { return Properties.Resources.MinusOperator_Description; } }

        #endregion INamedObject Members

        #region IMethod Members

        /// <summary>
        /// Gets the section in which this method should appear (for instance, in a tool-tip).
        /// </summary>
        public override string Section { get { return Sections.Operators; } }

        #endregion IMethod Members

        #region IInsertExpression Members

        /// <summary>
        /// Gets the string that will be inserted if this method is chosen by the user in the
        /// expression editor.
        /// </summary>
        public string ExpressionString
        {
            get { return this.Name; }
        }

        /// <summary>
        /// Gets the number of argument separators that should be discarded, at the caret
        /// position in the expression, after inserting the expression text into the expression
        /// editor text.
        /// A positive nuber n means to discard the fist n argument separators after the inserted
        /// text.
        /// A negative number -n means to discard the last n argument separators before the
        /// inserted text.
        /// </summary>
        public int InsertionPoint
        {
            get { return 0; }
        }

        #endregion

        #region ICalculationMethod Members

        internal override string QueryOperatorName
        {
            get { return Name + "$" + this.numArguments; }
        }

        #endregion
        /// <summary>
        /// Builds a list of numArguments identical TimeSpan calculation types.
        /// </summary>
        private static ImmutableList<CalculationType> SpecifyArgumentTypes(int numArguments)
        {
            ImmutableListBuilder<CalculationType> types = new ImmutableListBuilder<CalculationType>();
            for (int i = 0; i < numArguments; i++)
            {
                types.Add(DataType.TimeSpan.CalculationType);
            }
            return types.Build();
        }
    }

    /// <summary>
    /// A method implementing the minus operator for DateTimes.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class DateTimeMinusOperator : RowMethod<TimeSpan>, IInsertExpression, IPublicMethod
    {
        /// <summary>
        /// Both argument types are kept because they make up the query operator name; the
        /// calculation itself reads both as DateTime.
        /// </summary>
        private readonly DataType firstArgumentType;
        private readonly DataType secondArgumentType;

        public DateTimeMinusOperator(DataType firstArgumentType, DataType secondArgumentType) :
            base("-", "Elteno", MethodProperties.RemoveNullValues,
                CalculationType.Columns(firstArgumentType, secondArgumentType))
        {
            this.firstArgumentType = firstArgumentType;
            this.secondArgumentType = secondArgumentType;
        }

        /// <summary>
        /// Registers every pairing of DateTime, Date and Time, nine overloads in all, each giving a
        /// TimeSpan.
        /// </summary>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new DateTimeMinusOperator(DataType.DateTime, DataType.DateTime));
            dataMethods.Add(new DateTimeMinusOperator(DataType.DateTime, DataType.Date));
            dataMethods.Add(new DateTimeMinusOperator(DataType.DateTime, DataType.Time));
            dataMethods.Add(new DateTimeMinusOperator(DataType.Date, DataType.DateTime));
            dataMethods.Add(new DateTimeMinusOperator(DataType.Date, DataType.Time));
            dataMethods.Add(new DateTimeMinusOperator(DataType.Date, DataType.Date));
            dataMethods.Add(new DateTimeMinusOperator(DataType.Time, DataType.DateTime));
            dataMethods.Add(new DateTimeMinusOperator(DataType.Time, DataType.Time));
            dataMethods.Add(new DateTimeMinusOperator(DataType.Time, DataType.Date));
        }

        #region IDataMethod Members

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public override string DisplayName { get { return Properties.Resources.MinusOperator_DisplayName; } }

        #endregion IDataMethod Members

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<TimeSpan> result)
        {
            // All three types arrive as DataValue<DateTime>, so Date and Time values are
            // subtracted as full DateTime values.
            result.ValidValue = ((DataValue<DateTime>) arguments[0]).ValidValue - ((DataValue<DateTime>) arguments[1]).ValidValue;
        }

        #region INamedObject Members

        /// <summary>
        /// Gets the full description of this data expression.
        /// </summary>
        public override string Description { get { return Properties.Resources.MinusOperator_Description; } }

        #endregion INamedObject Members

        #region IMethod Members

        /// <summary>
        /// Gets the section in which this method should appear (for instance, in a tool-tip).
        /// </summary>
        public override string Section { get { return Sections.Operators; } }

        #endregion IMethod Members

        #region IInsertExpression Members

        /// <summary>
        /// Gets the string that will be inserted if this method is chosen by the user in the
        /// expression editor.
        /// </summary>
        public string ExpressionString
        {
            get { return this.Name; }
        }

        /// <summary>
        /// Gets the number of argument separators that should be discarded, at the caret
        /// position in the expression, after inserting the expression text into the expression
        /// editor text.
        /// A positive nuber n means to discard the fist n argument separators after the inserted
        /// text.
        /// A negative number -n means to discard the last n argument separators before the
        /// inserted text.
        /// </summary>
        public int InsertionPoint
        {
            get { return 0; }
        }

        #endregion

        #region ICalculationMethod Members

        internal override string QueryOperatorName
        {
            // The name includes both argument types, so each of the nine overloads gets its own
            // query operator.
            get { return Name + "$" + this.firstArgumentType + "$" + this.secondArgumentType; }
        }

        #endregion
    }

    /// <summary>
    /// A method implementing the minus operator for DateTimes.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class DateTimeMinusTimeSpanOperator : RowMethod<DateTime>, IInsertExpression, IPublicMethod
    {
        /// <summary>
        /// Both argument types are kept to build the query operator name.
        /// </summary>
        private readonly DataType firstArgumentType;
        private readonly DataType secondArgumentType;

        public DateTimeMinusTimeSpanOperator(DataType firstArgumentType, DataType secondArgumentType) :
            base("-", "Elteno", MethodProperties.RemoveNullValues,
                CalculationType.Columns(firstArgumentType, secondArgumentType))
        {
            this.firstArgumentType = firstArgumentType;
            this.secondArgumentType = secondArgumentType;
        }

        /// <summary>
        /// Registers one overload for each of DateTime, Date and Time minus a TimeSpan. Each
        /// returns a DateTime.
        /// </summary>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            dataMethods.Add(new DateTimeMinusTimeSpanOperator(DataType.DateTime, DataType.TimeSpan));
            dataMethods.Add(new DateTimeMinusTimeSpanOperator(DataType.Date, DataType.TimeSpan));
            dataMethods.Add(new DateTimeMinusTimeSpanOperator(DataType.Time, DataType.TimeSpan));
        }

        #region IDataMethod Members

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public override string DisplayName { get { return Properties.Resources.MinusOperator_DisplayName; } }

        #endregion IDataMethod Members

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<DateTime> result)
        {
            // DateTime minus TimeSpan throws ArgumentOutOfRangeException when the result falls
            // outside the DateTime range. That case gives a null result.
            try
            {
                result.ValidValue = ((DataValue<DateTime>) arguments[0]).ValidValue - ((DataValue<TimeSpan>) arguments[1]).ValidValue;
            }
            catch (ArgumentOutOfRangeException)
            {
                result.SetNullValue();
            }
        }

        #region INamedObject Members

        /// <summary>
        /// Gets the full description of this data expression.
        /// </summary>
        public override string Description { get { return Properties.Resources.MinusOperator_Description; } }

        #endregion INamedObject Members

        #region IMethod Members

        /// <summary>
        /// Gets the section in which this method should appear (for instance, in a tool-tip).
        /// </summary>
        public override string Section { get { return Sections.Operators; } }

        #endregion IMethod Members

        #region IInsertExpression Members

        /// <summary>
        /// Gets the string that will be inserted if this method is chosen by the user in the
        /// expression editor.
        /// </summary>
        public string ExpressionString
        {
            get { return this.Name; }
        }

        /// <summary>
        /// Gets the number of argument separators that should be discarded, at the caret
        /// position in the expression, after inserting the expression text into the expression
        /// editor text.
        /// A positive nuber n means to discard the fist n argument separators after the inserted
        /// text.
        /// A negative number -n means to discard the last n argument separators before the
        /// inserted text.
        /// </summary>
        public int InsertionPoint
        {
            get { return 0; }
        }

        #endregion

        #region ICalculationMethod Members

        internal override string QueryOperatorName
        {
            // The name includes both argument types, so each of the three overloads gets its own
            // query operator.
            get { return Name + "$" + this.firstArgumentType + "$" + this.secondArgumentType; }
        }

        #endregion
    }

    /// <summary>
    /// A method implementing the modulus function for Decimals.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class DecimalModMethod : DecimalModOperator
    {
        #region Construction

        /// <summary>
        /// The function form of the modulus operator. It reuses DecimalModOperator's calculation
        /// under the name "Mod".
        /// </summary>
        public DecimalModMethod()
            : base("Mod")
        {
        }

        #endregion

        #region IDataMethod Members

        /// <summary>
        /// Gets the name used in the user interface to present this method.
        /// </summary>
        public override string DisplayName { get { return Properties.Resources.ModMethod_DisplayName; } }

        #endregion IDataMethod Members

        #region INamedObject Members

        /// <summary>
        /// Gets the full description of this method.
        /// </summary>
        public override string Description { get { return Properties.Resources.ModMethod_Description; } }

        #endregion INamedObject Members

        #region IMethod Members

        /// <summary>
        /// Gets the section in which this method should appear (for instance, in a tool-tip).
        /// </summary>
        public override string Section { get { return Sections.MathFunctions; } }

        #endregion IMethod Members

        #region IInsertExpression Members

        /// <summary>
        /// Gets the string that will be inserted if this method is chosen by the user in the
        /// expression editor.
        /// </summary>
        public override string ExpressionString
        {
            get
            {
                // Inserts "Mod()" rather than the bare name, so the editor places an empty call
                // for the user to fill in.
                return this.Name + "()";
            }
        }

        /// <summary>
        /// Gets the number of argument separators that should be discarded, at the caret
        /// position in the expression, after inserting the expression text into the expression
        /// editor text.
        /// A positive nuber n means to discard the fist n argument separators after the inserted
        /// text.
        /// A negative number -n means to discard the last n argument separators before the
        /// inserted text.
        /// </summary>
        public override int InsertionPoint
        {
            get
            {
                // -1 discards the last argument separator before the inserted text, so the
                // preceding argument can be taken into the call.
                return -1;
            }
        }

        #endregion
    }

    /// <summary>
    /// A method implementing the modulus function for Reals.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class RealModMethod : RealModOperator
    {
        #region Construction

        /// <summary>
        /// The function form of the Real modulus operator. It reuses RealModOperator's calculation
        /// under the name "Mod".
        /// </summary>
        public RealModMethod()
            : base("Mod")
        {
        }

        #endregion

        #region IDataMethod Members

        /// <summary>
        /// Gets the name used in the user interface to present this method.
        /// </summary>
        public override string DisplayName { get { return Properties.Resources.ModMethod_DisplayName; } }

        #endregion IDataMethod Members

        #region INamedObject Members

        /// <summary>
        /// Gets the full description of this method.
        /// </summary>
        public override string Description { get { return Properties.Resources.ModMethod_Description; } }

        #endregion INamedObject Members

        #region IMethod Members

        /// <summary>
        /// Gets the section in which this method should appear (for instance, in a tool-tip).
        /// </summary>
        public override string Section { get { return Sections.MathFunctions; } }

        #endregion IMethod Members

        #region IInsertExpression Members

        /// <summary>
        /// Gets the string that will be inserted if this method is chosen by the user in the
        /// expression editor.
        /// </summary>
        public override string ExpressionString
        {
            get
            {
                // Inserts "Mod()", the same as the decimal form.
                return this.Name + "()";
            }
        }

        /// <summary>
        /// Gets the number of argument separators that should be discarded, at the caret
        /// position in the expression, after inserting the expression text into the expression
        /// editor text.
        /// A positive nuber n means to discard the fist n argument separators after the inserted
        /// text.
        /// A negative number -n means to discard the last n argument separators before the
        /// inserted text.
        /// </summary>
        public override int InsertionPoint
        {
            get
            {
                // -1 discards the last separator before the inserted text, the same as the decimal
                // form.
                return -1;
            }
        }
        #endregion
    }
}
