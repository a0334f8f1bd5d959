using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.LibraryXmlSerialization;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
    /// <summary>
    /// A Condition Value is the punch line of the conditional coloring rule. It describes what is
    /// going to be used to calculate the threshold value(s). It can for example be a static value or a value that is going
    /// to be calculated from the data being colored, as for instance average value, max value etc.
    /// </summary>
    [Immutable]
    [Serializable]
    [ApiVersion("3.1.0")]
    [PersistenceVersion(6, 0)]
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Elteno Extended API")]
    public struct ConditionValue : ISerializable, ILibraryXmlSerializable
    {
        /// <summary>
        /// Gets an empty value.
        /// </summary>
        [ApiVersion("3.1.0")]
        public static readonly ConditionValue Empty = new ConditionValue();

        /// <summary>
        /// Gets the max value.
        /// </summary>
        [ApiVersion("3.1.0")]
        public static readonly ConditionValue MaxValue = new ConditionValue(ConditionValueType.MaxValue, null);

        /// <summary>
        /// Gets the min value.
        /// </summary>
        [ApiVersion("3.1.0")]
        public static readonly ConditionValue MinValue = new ConditionValue(ConditionValueType.MinValue, null);

        /// <summary>
        /// Gets the avgerage value.
        /// </summary>
        [ApiVersion("3.1.0")]
        public static readonly ConditionValue AverageValue = new ConditionValue(ConditionValueType.AverageValue, null);

        /// <summary>
        /// Gets the median value.
        /// </summary>
        [ApiVersion("3.1.0")]
        public static readonly ConditionValue MedianValue = new ConditionValue(ConditionValueType.MedianValue, null);

        /// <summary>
        /// The data type is stored even when it could be derived from value, so a literal built
        /// with an explicit DataType (for example Date over a DateTime value) keeps that type
        /// through formatting, expression generation and persistence.
        /// </summary>
        readonly DataType dataType;
        readonly object value;
        readonly ConditionValueType valueType;

        /// <summary>
        /// The data type is inferred from the exact runtime type of value; a null value is accepted
        /// and gets DataType.Undefined, while any type no available DataType represents throws.
        /// </summary>
        internal ConditionValue(ConditionValueType valueType, object value)
        {
            DataType dataType;
            if (!TryGetDataType(value, out dataType))
            {
                throw ExceptionHelper.Argument("Invalid type of condition value: '{0}'.", value);
            }

            this.valueType = valueType;
            this.value = value;
            this.dataType = dataType;
        }

        /// <summary>
        /// The explicit data type must accept the value, otherwise this throws; no inference is
        /// done here, so callers decide the type.
        /// </summary>
        internal ConditionValue(ConditionValueType valueType, object value, DataType dataType)
        {
            this.valueType = valueType;
            this.value = value;
            string errorMessage;
            if (!dataType.Validate(value, out errorMessage))
            {
                throw ExceptionHelper.Argument("Invalid type of condition value: '{0}', expected the type {1}.", value,
                                               dataType.Name);
            }
            this.dataType = dataType;
        }

        internal ConditionValue(ConditionValue other)
        {
            valueType = other.valueType;
            value = other.value;
            dataType = other.dataType;
        }

        internal ConditionValue(LibraryXmlDeserializationNode node)
        {
            // The accepted strings must stay in step with the names written by
            // ILibraryXmlSerializable.Serialize, or saved documents will not load.
            var valueTypeString = node.DeserializeString("Type");
            if (valueTypeString == "MinValue")
            {
                valueType = ConditionValueType.MinValue;
            }
            else if (valueTypeString == "MaxValue")
            {
                valueType = ConditionValueType.MaxValue;
            }
            else if (valueTypeString == "AverageValue")
            {
                valueType = ConditionValueType.AverageValue;
            }
            else if (valueTypeString == "MedianValue")
            {
                valueType = ConditionValueType.MedianValue;
            }
            else if (valueTypeString == "Literal")
            {
                valueType = ConditionValueType.Literal;
            }
            else if (valueTypeString == "Percent")
            {
                valueType = ConditionValueType.Percent;
            }
            else if (valueTypeString == "Percentile")
            {
                valueType = ConditionValueType.Percentile;
            }
            else if (valueTypeString == "Expression")
            {
                valueType = ConditionValueType.Expression;
            }
            else
            {
                throw LibraryXmlDeserializationNode.CreateSerializationException("{0} is not a valid enum member",
                                                                                 valueTypeString);
            }

            // An Undefined data type means no typed value was written (Serialize then stores an
            // empty string), so Value is not read and stays null.
            dataType = LibraryXmlDeserializer.GetDataType(node.DeserializeString("DataType"));

            if (dataType != DataType.Undefined)
            {
                value = node.Deserialize("Value", dataType);
            }
            else
            {
                value = null;
            }
        }

        /// <summary>
        /// Compares the two value objects, and returns a <see cref="Boolean"/> value that indicates whether the first ConditionValue object 
        /// is equal to the second ConditionValue object.
        /// </summary>
        /// <param name="value1">First value to compare</param>
        /// <param name="value2">Second value to compare</param>
        /// <returns>True if they are the same</returns>
        [ApiVersion("3.1.0")]
        public static bool operator ==(ConditionValue value1, ConditionValue value2)
        {
            // Equality looks only at value and valueType; dataType is ignored, so two literals
            // with the same value but different declared data types compare equal. GetHashCode
            // must stay consistent with this.
            return
                Equals(value1.value, value2.value) &&
                Equals(value1.valueType, value2.valueType);
        }

        /// <summary>
        /// Compares the two value objects, and returns a <see cref="Boolean"/> value that indicates whether the first ConditionValue object 
        /// is not equal to the second ConditionValue object.
        /// </summary>
        /// <param name="value1">First value to compare</param>
        /// <param name="value2">Second value to compare</param>
        /// <returns>True if they are not the same</returns>
        [ApiVersion("3.1.0")]
        public static bool operator !=(ConditionValue value1, ConditionValue value2)
        {
            return !(value1 == value2);
        }

        /// <summary>
        /// Gets the type of this condition value.
        /// </summary>
        public ConditionValueType Type
        {
            [ApiVersion("3.1.0")]
            get { return valueType; }
        }

        /// <summary>
        /// Gets the value of this condition value. Can be null if the condition value doesn't have a value.
        /// </summary>
        public object Value
        {
            [ApiVersion("3.1.0")]
            get { return value; }
        }

        #region Static Methods

        /// <summary>
        /// Create a condition value that is an expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>A ConditionValue which is the result of given expression</returns>
        [ApiVersion("3.1.0")]
        public static ConditionValue CreateExpression(string expression)
        {
            return new ConditionValue(ConditionValueType.Expression, expression);
        }

        /// <summary>
        /// Create a condition value that is a literal. Guesses the type of the literal from the type of the object sent in.
        /// </summary>
        /// <param name="literal">The literal.</param>
        /// <returns>A literal ConditionValue</returns>
        [ApiVersion("3.1.0")]
        public static ConditionValue CreateLiteral(object literal)
        {
            return new ConditionValue(ConditionValueType.Literal, literal);
        }

        /// <summary>
        /// Create a condtion value that is a literal.
        /// </summary>
        /// <param name="literal">The literal to create a ConditionValue from</param>
        /// <param name="dataType">The datatype of the literal</param>
        /// <returns>A literal ConditionValue</returns>
        [ApiVersion("3.1.0")]
        public static ConditionValue CreateLiteral(object literal, DataType dataType)
        {
            return new ConditionValue(ConditionValueType.Literal, literal, dataType);
        }

        /// <summary>
        /// Create a condition value that is a percentage. A percentage is a value relative to the range, where 0 % is min and
        /// 100 % is max.
        /// </summary>
        /// <param name="percent">The percent.</param>
        /// <returns>A percentual condition value</returns>
        [ApiVersion("3.1.0")]
        public static ConditionValue CreatePercentValue(double percent)
        {
            return new ConditionValue(ConditionValueType.Percent, percent);
        }

        /// <summary>
        /// Create a condition value that is a percentile. A percentile is a value relative to all the sorted values.
        /// 0% being the smallest value and 100% being the greatest value.
        /// </summary>
        /// <param name="percentile">The percentile</param>
        /// <returns>A percentile condition value</returns>
        [ApiVersion("3.1.0")]
        public static ConditionValue CreatePercentileValue(double percentile)
        {
            return new ConditionValue(ConditionValueType.Percentile, percentile);
        }        

        #endregion Static Methods

        /// <summary>
        /// Indicates whether this condition value is equal to another object.
        /// </summary>
        /// <param name="obj">The object to compare with this condition value.</param>
        /// <returns><see langword="true"/> if the condition value and the object are equal; otherwise <see langword="false"/>.</returns>
        [ApiVersion("3.1.0")]
        public override bool Equals(object obj)
        {
            return obj != null && obj is ConditionValue && this == (ConditionValue)obj;
        }

        /// <summary>
        /// Gets the hash code for this condition value.
        /// </summary>
        /// <returns>The hash code for this condition value.</returns>
        [ApiVersion("3.1.0")]
        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the value hash and the value type hash with the same fields used by the
                // equality operator; a null value contributes 0.
                return ((23 * 37) + (value != null ? value.GetHashCode() : 0)) * 37 + valueType.GetHashCode();
            }
        }

        #region Internal Members

        #region Serialization

        /// <summary>
        /// Serialization constructor. A missing or "undefined" data type name (compared
        /// case-insensitively) maps to DataType.Undefined instead of calling DataType.FromName.
        /// </summary>
        ConditionValue(SerializationInfo info, StreamingContext context)
        {
            value = info.GetValue("Value", typeof (object));
            valueType = (ConditionValueType) info.GetValue("ValueType", typeof (ConditionValueType));
            var typeName = info.GetString("DataType");
            if (typeName != null && !string.Equals("undefined", typeName, StringComparison.OrdinalIgnoreCase))
            {
                dataType = DataType.FromName(typeName);
            }
            else
            {
                dataType = DataType.Undefined;
            }
        }

        string ILibraryXmlSerializable.TypeName
        {
            get { return "ConditionValue"; }
        }

        void ILibraryXmlSerializable.Serialize(LibraryXmlSerializationElement nodeToSerializeTo)
        {
            string valueTypeString = null;
            switch (Type)
            {
                case ConditionValueType.MinValue:
                    valueTypeString = "MinValue";
                    break;
                case ConditionValueType.MaxValue:
                    valueTypeString = "MaxValue";
                    break;
                case ConditionValueType.AverageValue:
                    valueTypeString = "AverageValue";
                    break;
                case ConditionValueType.MedianValue:
                    valueTypeString = "MedianValue";
                    break;
                case ConditionValueType.Literal:
                    valueTypeString = "Literal";
                    break;
                case ConditionValueType.Percent:
                    valueTypeString = "Percent";
                    break;
                case ConditionValueType.Percentile:
                    valueTypeString = "Percentile";
                    break;
                case ConditionValueType.Expression:
                    valueTypeString = "Expression";
                    break;
                default:
                    throw new EnumNotImplementedException<ConditionValueType>(Type);
            }
            nodeToSerializeTo.Add("Type", valueTypeString);
            nodeToSerializeTo.Add("DataType", DataType.Name);

            // Only typed values are written with their data type; values without one are saved as
            // an empty string, which the XML constructor skips when reading.
            if (DataType != DataType.Undefined)
            {
                nodeToSerializeTo.Add("Value", DataType, Value);
            }
            else
            {
                nodeToSerializeTo.Add("Value", string.Empty);
            }
        }

        [ApiVersion("3.1.0")]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The key names "Value", "ValueType" and "DataType" must match those read in the
            // serialization constructor.
            info.AddValue("Value", value);
            info.AddValue("ValueType", valueType);
            if (dataType == null)
            {
                info.AddValue("DataType", DataType.Undefined);
            }
            else
            {
                info.AddValue("DataType", dataType.ToString());
            }
        }

        #endregion Serialization

        internal DataType DataType
        {
            get
            {
                return dataType;
            }
        }

        /// <summary>
        /// Uses the localized formatter for display. With no stored data type the type is inferred
        /// from the value; a null value, an unrecognised value type or an InvalidCastException all
        /// give an empty string.
        /// </summary>
        internal string FormattedDisplayValue
        {
            get
            {
                try
                {
                    if (dataType == null || dataType == DataType.Undefined)
                    {
                        if (value != null)
                        {
                            DataType dt;
                            if (TryGetDataType(value, out dt))
                            {
                                return dt.CreateLocalizedFormatter().Format(value);
                            }
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }
                    else
                    {
                        return dataType.Formatter.Format(value);
                    }
                }
                catch (InvalidCastException)
                {
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Culture-invariant text used when building expressions. Unlike FormattedDisplayValue, a
        /// null value without a data type gives "0", so Percent and Percentile expressions still
        /// get a numeric argument.
        /// </summary>
        internal string InvariantFormattedValue
        {
            get
            {
                try
                {
                    if (dataType == null || dataType == DataType.Undefined)
                    {
                        if (value != null)
                        {
                            DataType dt;
                            if (TryGetDataType(value, out dt))
                            {
                                return dt.InvariantFormatter.Format(value);
                            }
                        }
                        else
                        {
                            return "0";
                        }
                    }
                    else
                    {
                        return dataType.InvariantFormatter.Format(value);
                    }
                }
                catch (InvalidCastException)
                {
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Only literals have a rule type; every statistic, percent, percentile and expression
        /// value gives ColorRuleType.None, as does a literal whose type cannot be inferred.
        /// </summary>
        internal ColorRuleType RuleType
        {
            get
            {
                if (valueType == ConditionValueType.Literal)
                {
                    var valueDataType = dataType;
                    if (valueDataType == null || valueDataType == DataType.Undefined)
                    {
                        if (!TryGetDataType(value, out valueDataType))
                        {
                            return ColorRuleType.None;
                        }
                    }

                    if (valueDataType.IsNumeric)
                    {
                        return ColorRuleType.Numeric;
                    }
                    if (valueDataType == DataType.Date)
                    {
                        return ColorRuleType.Date;
                    }
                    if (valueDataType == DataType.Time)
                    {
                        return ColorRuleType.Time;
                    }
                    if (valueDataType == DataType.DateTime)
                    {
                        return ColorRuleType.DateTime;
                    }
                    if (valueDataType == DataType.String)
                    {
                        return ColorRuleType.String;
                    }
                    if (valueDataType == DataType.TimeSpan)
                    {
                        return ColorRuleType.TimeSpan;
                    }
                    if (valueDataType == DataType.Boolean)
                    {
                        return ColorRuleType.Boolean;
                    }
                }
                return ColorRuleType.None;
            }
        }

        /// <summary>
        /// Parses user text into a literal of the expected data type. The supplied formatter is
        /// tried first, and its cast or format exceptions are swallowed so the data type's own
        /// formatter can be tried next.
        /// </summary>
        internal static bool TryCreateLiteralConditionValueFromString(string valueString, DataType expectedDataType, IDataFormatter formatter, out ConditionValue value)
        {
            object v = null;

            var ok = false;
            if (formatter != null)
            {
                try
                {
                    ok = formatter.TryParse(valueString, out v);
                }
                catch (InvalidCastException)
                {
                }
                catch (FormatException)
                {
                }
            }
            if (!ok)
            {
                ok = expectedDataType.Formatter.TryParse(valueString, out v);
            }
            // A parse that succeeds but yields null is treated as a failure, so the result always
            // has a non-null value.
            if (!ok || v == null)
            {
                value = Empty;
                return false;
            }

            // A value of the wrong type, such as an integer parsed for a real column, is converted
            // to the expected type rather than rejected; only a failed conversion fails.
            string errorMessage;
            if (!expectedDataType.Validate(v, out errorMessage))
            {
                // we can try to convert
                if (!expectedDataType.TryConvertValue(v, out v))
                {
                    value = Empty;
                    return false;
                }
            }

            // Don't accept infinite or NaN
            if (v.GetType() == typeof (Double))
            {
                if (Double.IsInfinity((Double) v) || Double.IsNaN((Double) v))
                {
                    value = Empty;
                    return false;
                }
            }

            // Date literals drop the time of day, so for example 2 March at 14:30 is stored as 2
            // March at midnight.
            if (expectedDataType == DataType.Date)
            {
                var dateTimeValue = (DateTime) v;
                value = CreateLiteral(new DateTime(dateTimeValue.Year, dateTimeValue.Month, dateTimeValue.Day), DataType.Date);
                return true;
            }

            value = CreateLiteral(v, expectedDataType);
            return true;
        }

        /// <summary>
        /// Builds the expression text for the threshold from the colored column's expression. For a
        /// column expression "[Sales]", MaxValue gives "Max([Sales])" and a Percent of 25 gives
        /// "Percent([Sales],25)".
        /// </summary>
        internal string CreateValueExpression(PlaceHolderColumn placeHolderColumn)
        {
            switch (valueType)
            {
                case ConditionValueType.MinValue:
                    return "Min(" + placeHolderColumn.Expression + ")";
                case ConditionValueType.MaxValue:
                    return "Max(" + placeHolderColumn.Expression + ")";
                case ConditionValueType.AverageValue:
                    return "Avg(" + placeHolderColumn.Expression + ")";
                case ConditionValueType.MedianValue:
                    return "Median(" + placeHolderColumn.Expression + ")";
                case ConditionValueType.Literal:
                    var invariantFormattedValue = InvariantFormattedValue;
                    // An empty formatted literal becomes an empty string literal so the generated
                    // expression stays well formed.
                    if (string.IsNullOrEmpty(invariantFormattedValue))
                    {
                        return "\"\"";
                    }
                    // Temporal literals are wrapped in conversion functions with quoted invariant
                    // text; numeric and other literals are emitted as their invariant text
                    // unchanged.
                    if (RuleType == ColorRuleType.TimeSpan)
                    {
                        return "Timespan(" + "\"" + (invariantFormattedValue)
                               + "\"" + ")";
                    }
                    if (RuleType == ColorRuleType.Date)
                    {
                        return "Date(" + "\"" + invariantFormattedValue + "\"" + ")";
                    }
                    if (RuleType == ColorRuleType.Time)
                    {
                        return "Time(" + "\"" + (invariantFormattedValue)
                               + "\"" + ")";
                    }
                    if (RuleType == ColorRuleType.DateTime)
                    {
                        return "DateTime(" + "\"" + (invariantFormattedValue)
                               + "\"" + ")";
                    }
                    return invariantFormattedValue;
                case ConditionValueType.Percent:
                   return "Percent(" + placeHolderColumn.Expression + "," + InvariantFormattedValue + ")";
                case ConditionValueType.Percentile:
                    return "Percentile(" + placeHolderColumn.Expression + "," + InvariantFormattedValue + ")";
                case ConditionValueType.Expression:
                    // Expression values are returned as-is; a value that is not a string yields an
                    // empty expression.
                    return (value as string) ?? string.Empty;
                default:
                    throw new EnumNotImplementedException<ConditionValueType>(valueType);
            }
        }

        /// <summary>
        /// Matching is by exact runtime type against each DataType's RepresentationType, so derived
        /// or boxed-compatible types are not matched and the first matching candidate wins. Null
        /// returns true with Undefined; no match returns false with Undefined.
        /// </summary>
        private static bool TryGetDataType(object value, out DataType dataType)
        {
            var dt = DataType.Undefined;
            if (value == null)
            {
                dataType = dt;
                return true;
            }

            foreach (var candidate in DataType.AvailableDataTypes)
            {
                if (value.GetType().Equals(candidate.RepresentationType))
                {
                    dt = candidate;
                    dataType = dt;
                    return true;
                }
            }

            dataType = dt;
            return false;
        }

        #endregion Internal Members
    }
}
