/*
 * Defines the boolean operators and comparison operators offered in calculated-column expressions.
 * And, Or, Not and Xor evaluate one row at a time in CalculateRowValueCore; And and Or apply
 * three-valued logic in which a deciding operand wins over a null. The comparisons derive from
 * CompareMethodBase, which gives each overload two arguments of one type, a Boolean result and a
 * type-suffixed operator name; their static AddMethods register one overload per available data
 * type. Is Null and Is Not Null are registered under a current and an obsolete name and throw if
 * evaluated row by row. NotEqual2Method is a UI-only "!=" entry whose operator name throws.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
    /// <summary>
    /// And method that can be used in calculated columns.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class AndMethod : RowMethod<bool>, IInsertExpression, IPublicMethod
    {
        /// <summary>
        /// Takes two Boolean columns, returns Boolean, and is built with MethodProperties.None,
        /// unlike Not and Xor; CalculateRowValueCore checks each operand for null itself.
        /// </summary>
        public AndMethod()
            : base("And", "Elteno", DataType.Boolean, MethodProperties.None, CalculationType.Columns(DataType.Boolean, DataType.Boolean))
        { }

        /// <summary>
        /// Three-valued And: false dominates null. Traced: false And null gives false, null And
        /// false gives false, true And null gives null, null And null gives null, true And true
        /// gives true.
        /// </summary>
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<bool> result)
        {
            // The casts rely on both arguments being Boolean values, as declared in the
            // constructor's calculation types.
            DataValue<bool> argument1 = (DataValue<bool>)arguments[0];
            DataValue<bool> argument2 = (DataValue<bool>)arguments[1];

            if (argument1.HasValidValue)
            {
                // A false first operand decides the result without looking at the second operand,
                // even if it is null.
                if (!argument1.ValidValue)
                {
                    result.ValidValue = false;
                }
                else if (argument2.HasValidValue)
                {
                    // First operand is true, so the result is simply the second operand's value.
                    result.ValidValue = argument2.ValidValue;
                }
                else
                {
                    result.SetNullValue();
                }
            }
            else if (argument2.HasValidValue && !argument2.ValidValue)
            {
                result.ValidValue = false;
            }
            else
            {
                // Reached when the first operand is null and the second is true or null, e.g. null
                // And true gives null.
                result.SetNullValue();
            }
        }

        #region IPublicMethod Members

        public override string Description
        {
            get { return Properties.Resources.AndMethod_Description; }
        }

        public override string Section
        {
            get { return Sections.Operators; }
        }

        public override string DisplayName
        {
            get { return Properties.Resources.AndMethod_DisplayName; }
        }

        #endregion

        #region IInsertExpression Members

        /// <summary>
        /// The name plus a trailing space, e.g. "And ", so text typed after the inserted operator
        /// is separated from it.
        /// </summary>
        public string ExpressionString => Name + " ";

        public int InsertionPoint => 0;

        #endregion

        internal override string QueryOperatorName => Name;
    }

    /// <summary>
    /// Base class for compare methods that can be used in calculated columns.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal abstract class CompareMethodBase : NcfeMethodBase
    {
        /// <summary>
        /// Kept for QueryOperatorName and exposed to subclasses through InputType.
        /// </summary>
        readonly DataType inputType;
        /// <summary>
        /// Both arguments have the same input type and the result is always Boolean, so comparing
        /// two different types needs a conversion first.
        /// </summary>
        protected CompareMethodBase(string name, DataType inputType)
            : base(name, DataType.Boolean, CalculationType.Columns(inputType, inputType))
        {
            this.inputType = inputType;
        }

        protected DataType InputType
        {
            get { return inputType; }
        }

        internal override IList<string> ColumnPropertiesUsed
        {
            // Comparisons read only the Comparer column property, unlike the binners, which also
            // read the Formatter.
            get { return new List<string> { DataColumnProperties.DefaultProperties.Comparer }; }
        }

        public override bool RowBased => true;

        /// <summary>
        /// CompareMethodBase does not declare IInsertExpression itself; these two members satisfy
        /// it for each subclass. The symbol is inserted with no trailing space, unlike And, Or, Not
        /// and Xor.
        /// </summary>
        public string ExpressionString => Name;

        public int InsertionPoint => 0;

        /// <summary>
        /// The operator symbol and the input type joined by '$'. If inputType were null, the
        /// null-conditional yields the symbol followed by a bare '$' instead of throwing.
        /// </summary>
        internal override string QueryOperatorName => $"{Name}${inputType?.ToString()}";
    }

    /// <summary>
    /// Null-aware equal method that can be used in calculated columns.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class NullEqualMethod : CompareMethodBase, IInsertExpression, IPublicMethod
    {
        /// <summary>
        /// Its constructor is public, whereas the other comparison constructors are internal.
        /// </summary>
        public NullEqualMethod(DataType inputType) : base("<=>", inputType) { }

        /// <summary>
        /// Add this method to the list
        /// </summary>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            // Unlike the binners, no type is excluded, so Boolean and Binary also get an overload;
            // the same pattern is used by every comparison below.
            foreach (DataType dataType in DataType.AvailableDataTypes)
            {
                dataMethods.Add(new NullEqualMethod(dataType));
            }
        }

        #region IPublicMethod Members

        public string Description
        {
            get { return Properties.Resources.NullEqualMethod_Description; }
        }

        public string Section
        {
            get { return Sections.Operators; }
        }

        public string DisplayName
        {
            get { return Properties.Resources.NullEqualMethod_DisplayName; }
        }
        #endregion

    }

    /// <summary>
    /// Less than method that can be used in calculated columns.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class LessThanMethod : CompareMethodBase, IInsertExpression, IPublicMethod
    {
        internal LessThanMethod(DataType inputType) : base("<", inputType) { }

        /// <summary>
        /// Add this method to the list
        /// </summary>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            foreach (DataType dataType in DataType.AvailableDataTypes)
            {
                dataMethods.Add(new LessThanMethod(dataType));
            }
        }

        #region IPublicMethod Members

        public string Description
        {
            get { return Properties.Resources.LessThanMethod_Description; }
        }

        public string Section
        {
            get { return Sections.Operators; }
        }

        public string DisplayName
        {
            get { return Properties.Resources.LessThanMethod_DisplayName; }
        }
        #endregion

    }

    /// <summary>
    /// Less than or equal method that can be used in calculated columns.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class LessThanOrEqualMethod : CompareMethodBase, IInsertExpression, IPublicMethod
    {
        internal LessThanOrEqualMethod(DataType inputType) : base("<=", inputType) { }

        /// <summary>
        /// Add this method to the list
        /// </summary>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            foreach (DataType dataType in DataType.AvailableDataTypes)
            {
                dataMethods.Add(new LessThanOrEqualMethod(dataType));
            }
        }

        #region IPublicMethod Members

        public string Description
        {
            get { return Properties.Resources.LessThanOrEqualMethod_Description; }
        }

        public string Section
        {
            get { return Sections.Operators; }
        }

        public string DisplayName
        {
            get { return Properties.Resources.LessThanOrEqualMethod_DisplayName; }
        }
        #endregion

    }

    /// <summary>
    /// Not equal method that can be used in calculated columns.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class NotEqual2Method : DataMethod, IInsertExpression, IPublicMethod
    {
        /// <summary>
        /// Derives directly from DataMethod, not from CompareMethodBase, so it has no input type,
        /// and one instance serves all types.
        /// </summary>
        public NotEqual2Method()
            : base("!=", "Elteno")
        { }

        #region IPublicMethod Members

        public string Description
        {
            get { return Properties.Resources.NotEqual2Method_Description; }
        }

        public string Section
        {
            get { return Sections.Operators; }
        }
        #endregion

        public override DataMethodCategory MethodCategory => DataMethodCategory.ColumnMethod;

        #region IInsertExpression Members

        /// <summary>
        /// Display name and inserted text are both the literal "!=", not resource strings.
        /// </summary>
        public string DisplayName => "!=";

        public string ExpressionString => "!=";

        public int InsertionPoint => 0;

        #endregion

        /// <summary>
        /// Marked as UI support only; together with the throwing QueryOperatorName below, "!=" must
        /// be rewritten to "&lt;&gt;" before a query operator name is requested.
        /// </summary>
        internal override bool IsUISupportOnly => true;

        /// <summary>
        /// Throws on every read, so any code that asks this entry for an operator name fails with
        /// InvalidOperation.
        /// </summary>
        internal override string QueryOperatorName => throw ExceptionHelper.InvalidOperation("!= should have been replaced by <>");
    }

    /// <summary>
    /// Not equal method that can be used in calculated columns.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class NotEqualMethod : CompareMethodBase, IInsertExpression, IPublicMethod
    {
        /// <summary>
        /// "&lt;&gt;" is the symbol that the "!=" entry's error message refers to.
        /// </summary>
        internal NotEqualMethod(DataType inputType) : base("<>", inputType) { }

        /// <summary>
        /// Add this method to the list
        /// </summary>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            foreach (DataType dataType in DataType.AvailableDataTypes)
            {
                dataMethods.Add(new NotEqualMethod(dataType));
            }
        }

        #region IPublicMethod Members

        public string Description
        {
            get { return Properties.Resources.NotEqualMethod_Description; }
        }

        public string Section
        {
            get { return Sections.Operators; }
        }

        public string DisplayName
        {
            get { return Properties.Resources.NotEqualMethod_DisplayName; }
        }
        #endregion

    }

    /// <summary>
    /// Equal method that can be used in calculated columns.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class EqualMethod : CompareMethodBase, IInsertExpression, IPublicMethod
    {
        internal EqualMethod(DataType inputType) : base("=", inputType) { }

        /// <summary>
        /// Add this method to the list
        /// </summary>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            foreach (DataType dataType in DataType.AvailableDataTypes)
            {
                dataMethods.Add(new EqualMethod(dataType));
            }
        }

        #region IPublicMethod Members

        public string Description
        {
            get { return Properties.Resources.EqualMethod_Description; }
        }

        public string Section
        {
            get { return Sections.Operators; }
        }

        public string DisplayName
        {
            get { return Properties.Resources.EqualMethod_DisplayName; }
        }
        #endregion
    }

    /// <summary>
    /// Greater than comparison that can be used in calculated columns.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class GreaterThanMethod : CompareMethodBase, IInsertExpression, IPublicMethod
    {
        internal GreaterThanMethod(DataType inputType) : base(">", inputType) { }

        /// <summary>
        /// Add this method to the list
        /// </summary>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            foreach (DataType dataType in DataType.AvailableDataTypes)
            {
                dataMethods.Add(new GreaterThanMethod(dataType));
            }
        }

        #region IPublicMethod Members

        public string Description
        {
            get { return Properties.Resources.GreaterThanMethod_Description; }
        }

        public string Section
        {
            get { return Sections.Operators; }
        }

        public string DisplayName
        {
            get { return Properties.Resources.GreaterThanMethod_DisplayName; }
        }
        #endregion
    }

    /// <summary>
    /// Greater than or equal comparison that can be used in calculated columns.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class GreaterThanOrEqualMethod : CompareMethodBase, IInsertExpression, IPublicMethod
    {
        internal GreaterThanOrEqualMethod(DataType inputType) : base(">=", inputType) { }

        /// <summary>
        /// Add this method to the list
        /// </summary>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            foreach (DataType dataType in DataType.AvailableDataTypes)
            {
                dataMethods.Add(new GreaterThanOrEqualMethod(dataType));
            }
        }

        #region IPublicMethod Members

        public string Description
        {
            get { return Properties.Resources.GreaterThanOrEqualMethod_Description; }
        }

        public string Section
        {
            get { return Sections.Operators; }
        }

        public string DisplayName
        {
            get { return Properties.Resources.GreaterThanOrEqualMethod_DisplayName; }
        }
        #endregion
    }

    /// <summary>
    /// Is Not Null method that can be used in calculated columns.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class IsNotNullMethod : RowMethod<bool>, IInsertExpression, IPublicMethod
    {
        /// <summary>
        /// Stored only for QueryOperatorName.
        /// </summary>
        private readonly DataType argumentType;
        /// <summary>
        /// The name is a parameter so that one class can be registered under both the current and
        /// the obsolete name; it takes a single argument of argType.
        /// </summary>
        public IsNotNullMethod(string methodName, DataType argType)
            : base(methodName, "Elteno", DataType.Boolean, MethodProperties.None, CalculationType.Columns(argType))
        {
            argumentType = argType;
        }

        /// <summary>
        /// Add this method to the list
        /// </summary>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            foreach (DataType dataType in DataType.AvailableDataTypes)
            {
                // Two entries per available type, so the list grows by twice the number of types;
                // the second is flagged through IsObsolete.
                dataMethods.Add(new IsNotNullMethod("Is Not Null", dataType));
                dataMethods.Add(new IsNotNullMethod("Is Not Error", dataType)); //obsolete name
            }
        }

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<bool> result)
        {
            // Row-by-row evaluation always throws, so this method works only through query
            // evaluation.
            throw ExceptionHelper.InvalidOperation("This is implemented in the new C++ data engine - use queries.");
        }

        /// <summary>
        /// A case-sensitive exact match on the registered name, so only the "Is Not Error"
        /// instances report obsolete.
        /// </summary>
        internal override bool IsObsolete => Name.Equals("Is Not Error");

        #region IPublicMethod Members

        public override string Description
        {
            get { return Properties.Resources.IsNotNullMethod_Description; }
        }

        public override string DisplayName
        {
            // A fixed literal, not a resource and not the registered name, so the obsolete
            // instance also displays as "Is Not Null".
            get { return "Is Not Null"; }
        }

        public override string Section
        {
            get { return Sections.LogicalFunctions; }
        }
        #endregion

        #region IInsertExpression Members

        public string ExpressionString => DisplayName;

        /// <summary>
        /// Minus the display text length: "Is Not Null" has 11 characters, giving -11.
        /// </summary>
        public int InsertionPoint => -DisplayName.Length;

        #endregion

        /// <summary>
        /// Always uses the "Is Not Null" prefix and the argument type's Name, so the obsolete "Is
        /// Not Error" instance produces the same operator name as the current one.
        /// </summary>
        internal override string QueryOperatorName => "Is Not Null$" + argumentType.Name;
    }

    /// <summary>
    /// Is Null method that can be used in calculated columns.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class IsNullMethod : RowMethod<bool>, IInsertExpression, IPublicMethod
    {
        private readonly DataType argumentType;
        public IsNullMethod(string methodName, DataType argType)
            : base(methodName, "Elteno", DataType.Boolean, MethodProperties.None, CalculationType.Columns(argType))
        {
            argumentType = argType;
        }

        /// <summary>
        /// Add this method to the list
        /// </summary>
        public static void AddMethods(List<DataMethod> dataMethods)
        {
            foreach (DataType dataType in DataType.AvailableDataTypes)
            {
                dataMethods.Add(new IsNullMethod("Is Null", dataType));
                // As with Is Not Null, each type gets a current and an obsolete entry.
                dataMethods.Add(new IsNullMethod("Is Error", dataType)); // obsolete name
            }
        }

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<bool> result)
        {
            // Throws on every call; this method is usable only through queries.
            throw ExceptionHelper.InvalidOperation("This is implemented in the new C++ data engine - use queries.");
        }

        #region IPublicMethod Members

        public override string Description
        {
            get { return Properties.Resources.IsNullMethod_Description; }
        }

        public override string DisplayName
        {
            // A fixed literal, so the obsolete "Is Error" instance also displays as "Is Null".
            get { return "Is Null"; }
        }

        public override string Section
        {
            get { return Sections.LogicalFunctions; }
        }

        internal override bool IsObsolete
        {
            // Exact, case-sensitive comparison against the registered name.
            get { return Name.Equals("Is Error"); }
        }
        #endregion

        #region IInsertExpression Members

        public string ExpressionString => DisplayName;

        /// <summary>
        /// "Is Null" has 7 characters, so this is -7.
        /// </summary>
        public int InsertionPoint => -DisplayName.Length;

        #endregion

        /// <summary>
        /// Interpolates the DataType object itself, while IsNotNullMethod uses argumentType.Name.
        /// The prefix is fixed, so "Is Error" maps to the same name as "Is Null".
        /// </summary>
        internal override string QueryOperatorName => $"Is Null${argumentType}";
    }

    /// <summary>
    /// Not method that can be used in calculated columns.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class NotMethod : RowMethod<bool>, IInsertExpression, IPublicMethod
    {
        /// <summary>
        /// Built with MethodProperties.RemoveNullValues, unlike And and Or, which use None.
        /// </summary>
        public NotMethod()
            : base("Not", "Elteno", DataType.Boolean, MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Boolean))
        { }

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<bool> result)
        {
            // Reads ValidValue without checking HasValidValue, unlike And and Or.
            result.ValidValue = !((DataValue<bool>)arguments[0]).ValidValue;
        }

        #region IPublicMethod Members

        public override string Description
        {
            get { return Properties.Resources.NotMethod_Description; }
        }

        public override string Section
        {
            get { return Sections.Operators; }
        }

        public override string DisplayName
        {
            get { return Properties.Resources.NotMethod_DisplayName; }
        }

        #endregion

        #region IInsertExpression Members

        public string ExpressionString => Name + " ";

        public int InsertionPoint => 0;

        #endregion

        internal override string QueryOperatorName => Name;
    }

    /// <summary>
    /// Or method that can be used in calculated columns.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class OrMethod : RowMethod<bool>, IInsertExpression, IPublicMethod
    {
        /// <summary>
        /// Like And, built with MethodProperties.None and checks for null operands itself.
        /// </summary>
        public OrMethod()
            : base("Or", "Elteno", DataType.Boolean, MethodProperties.None, CalculationType.Columns(DataType.Boolean, DataType.Boolean))
        { }

        /// <summary>
        /// Three-valued Or, the mirror of And: true dominates null. Traced: true Or null gives
        /// true, null Or true gives true, false Or null gives null, null Or null gives null, false
        /// Or false gives false.
        /// </summary>
        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<bool> result)
        {
            DataValue<bool> argument1 = (DataValue<bool>)arguments[0];
            DataValue<bool> argument2 = (DataValue<bool>)arguments[1];

            if (argument1.HasValidValue)
            {
                // A true first operand decides the result without looking at the second, even if
                // it is null.
                if (argument1.ValidValue)
                {
                    result.ValidValue = true;
                }
                else if (argument2.HasValidValue)
                {
                    result.ValidValue = argument2.ValidValue;
                }
                else
                {
                    result.SetNullValue();
                }
            }
            else if (argument2.HasValidValue && argument2.ValidValue)
            {
                result.ValidValue = true;
            }
            else
            {
                result.SetNullValue();
            }
        }

        #region IPublicMethod Members

        public override string Description
        {
            get { return Properties.Resources.OrMethod_Description; }
        }

        public override string Section
        {
            get { return Sections.Operators; }
        }

        public override string DisplayName
        {
            get { return Properties.Resources.OrMethod_DisplayName; }
        }

        #endregion

        #region IInsertExpression Members

        public string ExpressionString => Name + " ";

        public int InsertionPoint => 0;
        #endregion

        internal override string QueryOperatorName => Name;
    }

    /// <summary>
    /// Xor method that can be used in calculated columns.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class XorMethod : RowMethod<bool>, IInsertExpression, IPublicMethod
    {
        /// <summary>
        /// Built with RemoveNullValues; a single operand can never decide Xor, so there is no
        /// short-circuit case as in And and Or.
        /// </summary>
        public XorMethod()
            : base("Xor", "Elteno", DataType.Boolean, MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Boolean, DataType.Boolean))
        { }

        #region IPublicMethod Members

        public override string Description
        {
            get { return Properties.Resources.XorMethod_Description; }
        }

        public override string Section
        {
            get { return Sections.Operators; }
        }

        public override string DisplayName
        {
            get { return Properties.Resources.XorMethod_DisplayName; }
        }
        #endregion

        #region IInsertExpression Members

        public string ExpressionString => Name + " ";

        public int InsertionPoint => 0;

        #endregion

        internal override string QueryOperatorName => Name;

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<bool> result)
        {
            DataValue<bool> argument1 = (DataValue<bool>)arguments[0];
            DataValue<bool> argument2 = (DataValue<bool>)arguments[1];

            // Boolean exclusive or: true only when exactly one operand is true, e.g. true with
            // false gives true, true with true gives false.
            result.ValidValue = argument1.ValidValue ^ argument2.ValidValue;
        }
    }
}
