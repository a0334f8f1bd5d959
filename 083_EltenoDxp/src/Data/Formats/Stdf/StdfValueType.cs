namespace Elteno.Dxp.Data.Formats.Stdf
{
    using System;
    using Elteno.Dxp.Data.Formats.Stdf.Private;
    using Elteno.Dxp.Shared;

    /// <summary>
    /// Represents value types available in the STDF format.
    /// </summary>
    [ApiVersion("3.1.0")]
    public sealed class StdfValueType
    {
        #region Fields

        /// <summary>
        /// Represents the Bool value type.
        /// </summary>
        [ApiVersion("3.1.0")]
        public static readonly StdfValueType Bool;

        /// <summary>
        /// Represents the Int value type.
        /// </summary>
        [ApiVersion("3.1.0")]
        public static readonly StdfValueType Int;

        /// <summary>
        /// Represents the Long value type.
        /// </summary>
        [ApiVersion("3.1.0")]
        public static readonly StdfValueType Long;

        /// <summary>
        /// Represents the Float value type.
        /// </summary>
        [ApiVersion("3.1.0")]
        public static readonly StdfValueType Float;

        /// <summary>
        /// Represents the Double value type.
        /// </summary>
        [ApiVersion("3.1.0")]
        public static readonly StdfValueType Double;

        /// <summary>
        /// Represents the DateTime value type.
        /// </summary>
        [ApiVersion("3.1.0")]
        public static readonly StdfValueType DateTime;

        /// <summary>
        /// Represents the Date value type.
        /// </summary>
        [ApiVersion("3.1.0")]
        public static readonly StdfValueType Date;

        /// <summary>
        /// Represents the Time value type.
        /// </summary>
        [ApiVersion("3.1.0")]
        public static readonly StdfValueType Time;

        /// <summary>
        /// Represents the TimeSpan value type.
        /// </summary>
        [ApiVersion("3.1.0")]
        public static readonly StdfValueType TimeSpan;

        /// <summary>
        /// Represents the String value type.
        /// </summary>
        [ApiVersion("3.1.0")]
        public static readonly StdfValueType String;

        /// <summary>
        /// Represents the Binary value type.
        /// </summary>
        [ApiVersion("3.1.0")]
        public static readonly StdfValueType Binary;

        /// <summary>
        /// Represents the Decimal value type.
        /// </summary>
        [ApiVersion("3.1.0")]
        public static readonly StdfValueType Decimal;

        #endregion

        #region Private fields

        /// <summary>
        /// The arrays below are indexed by the type id cast to int. This relies on DecimalType
        /// being the highest id used in them. A new type id above it needs this bound changed, or
        /// the lookups will go out of range.
        /// </summary>
        private const int MaxTypeId = (int)StdfValueTypeId.DecimalType;

        private static readonly object[] defaults = new object[MaxTypeId + 1];
        private static readonly bool[] sinceVersionOne = new bool[MaxTypeId + 1];

        /// <summary>
        /// This field is written only in the constructor, and Equals and GetHashCode depend on it.
        /// Instances are compared by type id alone.
        /// </summary>
        private StdfValueTypeId typeId;
        private readonly string typeNameVersion1;
        private readonly string typeNameVersion2;
        private readonly FormattingDelegate valueFormatter;
        private readonly ParsingDelegate valueParser;

        /// <summary>
        /// Sentinel type returned by FromRuntimeType when no supported runtime type matches. Its
        /// formatter and parser are null, so FormatValue throws for it and TryParseValue fails with
        /// a null reference unless the input starts with the null/error marker. It is not one of
        /// the public fields and GetValueTypeFromId never returns it.
        /// </summary>
        private static readonly StdfValueType unknownType = new StdfValueType(StdfValueTypeId.UnknownType, "Unknown", "Unknown", null, null);

        #endregion

        #region Static constructors

        /// <summary>
        /// Class constructor which initializes static class data.
        /// </summary>
        static StdfValueType()
        {
            // Initialize default values

            Array.Clear(defaults, 0, defaults.Length);

            // No default when a default doesn't make sense (set to null)

            // StdfValueTypeId.NullType
            defaults[(int)StdfValueTypeId.BoolType] = false;
            defaults[(int)StdfValueTypeId.IntType] = default(int);
            defaults[(int)StdfValueTypeId.LongType] = default(long);
            defaults[(int)StdfValueTypeId.FloatType] = default(float);
            defaults[(int)StdfValueTypeId.DoubleType] = default(double);
            defaults[(int)StdfValueTypeId.DateTimeType] = default(DateTime);
            // Date and Time are stored as DateTime, so their default is the DateTime default. The
            // Date or Time meaning comes only from the formatter and parser.
            defaults[(int)StdfValueTypeId.DateType] = default(DateTime);
            defaults[(int)StdfValueTypeId.TimeType] = default(DateTime);
            defaults[(int)StdfValueTypeId.TimeSpanType] = default(TimeSpan);
            defaults[(int)StdfValueTypeId.StringType] = string.Empty;
            // The same empty array instance is shared by every caller of DefaultValue, so callers
            // must not rely on getting a fresh array.
            defaults[(int)StdfValueTypeId.BinaryType] = Array.Empty<byte>();
            defaults[(int)StdfValueTypeId.DecimalType] = default(decimal);
        
            // Initialize which types are supported in version one

            Array.Clear(sinceVersionOne, 0, sinceVersionOne.Length);

            // StdfValueTypeId.NullType,
            sinceVersionOne[(int)StdfValueTypeId.BoolType] =        false; // Boolean
            sinceVersionOne[(int)StdfValueTypeId.IntType] =         true;  // Integer
            sinceVersionOne[(int)StdfValueTypeId.LongType] =        false; // 8-byte whole number
            sinceVersionOne[(int)StdfValueTypeId.FloatType] =       false; // 4-byte float
            sinceVersionOne[(int)StdfValueTypeId.DoubleType] =      true;  // 8-byte float
            sinceVersionOne[(int)StdfValueTypeId.DateTimeType] =    true;  // C# DateTime structure
            sinceVersionOne[(int)StdfValueTypeId.DateType] =        true;  // C# DateTime structure with only date component
            sinceVersionOne[(int)StdfValueTypeId.TimeType] =        true;  // C# DateTime structure with only time component
            sinceVersionOne[(int)StdfValueTypeId.TimeSpanType] =    false; // C# TimeSpan structure
            sinceVersionOne[(int)StdfValueTypeId.StringType] =      true;  // C# unicode string
            sinceVersionOne[(int)StdfValueTypeId.BinaryType] =      true;  // Binary array
            sinceVersionOne[(int)StdfValueTypeId.DecimalType] =     true;  // C# decimal type

            // Initialize value types
            Bool        = new StdfValueType(StdfValueTypeId.BoolType,       "String", "Bool",       value => ValueFormatter.FormatBool((bool)value),         (string s, out object value) => { bool v; bool r = ValueFormatter.TryParseBool(s, out v); value = v; return r; });
            Int         = new StdfValueType(StdfValueTypeId.IntType,        "Integer", "Int",       value => ValueFormatter.FormatInt((int)value),           (string s, out object value) => { int v;  bool r = ValueFormatter.TryParseInt(s, out v); value = v; return r;  });
            // Long and Int share the version one name "Integer", and Float and Double share
            // "Real". GetValueType resolves these shared names to Int and Double.
            Long        = new StdfValueType(StdfValueTypeId.LongType,       "Integer", "Long",      value => ValueFormatter.FormatLong((long)value),         (string s, out object value) => { long v; bool r = ValueFormatter.TryParseLong(s, out v); value = v; return r; });
            Float       = new StdfValueType(StdfValueTypeId.FloatType,      "Real", "Float",        value => ValueFormatter.FormatFloat((float)value),       (string s, out object value) => { float v; bool r = ValueFormatter.TryParseFloat(s, out v); value = v; return r; });
            Double      = new StdfValueType(StdfValueTypeId.DoubleType,     "Real", "Double",       value => ValueFormatter.FormatDouble((double)value),     (string s, out object value) => { double v; bool r = ValueFormatter.TryParseDouble(s, out v); value = v; return r; });
            DateTime    = new StdfValueType(StdfValueTypeId.DateTimeType,   "DateTime", "DateTime", value => ValueFormatter.FormatDateTime((DateTime)value), (string s, out object value) => { DateTime v; bool r = ValueFormatter.TryParseDateTime(s, out v); value = v; return r; });        
            Date        = new StdfValueType(StdfValueTypeId.DateType,       "Date", "Date",         value => ValueFormatter.FormatDate((DateTime)value),     (string s, out object value) => { DateTime v; bool r = ValueFormatter.TryParseDate(s, out v); value = v; return r; });        
            Time        = new StdfValueType(StdfValueTypeId.TimeType,       "Time", "Time",         value => ValueFormatter.FormatTime((DateTime)value),     (string s, out object value) => { DateTime v; bool r = ValueFormatter.TryParseTime(s, out v); value = v; return r;  });        
            // TimeSpan also uses "String" as its version one name. The same caveat as Bool applies
            // when going from name back to type.
            TimeSpan    = new StdfValueType(StdfValueTypeId.TimeSpanType,   "String", "TimeSpan",   value => ValueFormatter.FormatTimeSpan((TimeSpan)value), (string s, out object value) => { TimeSpan v; bool r = ValueFormatter.TryParseTimeSpan(s, out v); value = v; return r; });        
            String      = new StdfValueType(StdfValueTypeId.StringType,     "String", "String",     value => ValueFormatter.FormatString((string)value),     (string s, out object value) => { string v; bool r = ValueFormatter.TryParseString(s, out v); value = v; return r; });        
            Binary      = new StdfValueType(StdfValueTypeId.BinaryType,     "Blob", "Binary",       value => ValueFormatter.FormatBinary((byte[])value),     (string s, out object value) => { byte[] v; bool r = ValueFormatter.TryParseBinary(s, out v); value = v; return r; });        
            Decimal     = new StdfValueType(StdfValueTypeId.DecimalType,    "Currency", "Decimal",  value => ValueFormatter.FormatDecimal((decimal)value),   (string s, out object value) => { decimal v; bool r = ValueFormatter.TryParseDecimal(s, out v); value = v; return r; });    
        
        }

        #endregion

        #region Constructors

        private StdfValueType(StdfValueTypeId typeId, string typeName1, string typeName2, FormattingDelegate valueFormatter, ParsingDelegate valueParser)
        {
            this.typeId = typeId;
            this.typeNameVersion1 = typeName1;
            this.typeNameVersion2 = typeName2;
            this.valueFormatter = valueFormatter;
            this.valueParser = valueParser;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the type nameId of this type identifier.
        /// </summary>
        public StdfValueTypeId TypeId
        {
            [ApiVersion("3.1.0")]
            get
            {
                return this.typeId;
            }
        }

        /// <summary>
        /// Gets the name that represents this value type in STDF v2.
        /// </summary>
        public string TypeName
        {
            [ApiVersion("3.1.0")]
            get
            {
                return this.typeNameVersion2;
            }
        }

        /// <summary>
        /// Gets the name that represents this value type in STDF v1. This value
        /// will only have a meaningful value if the value type is supported in
        /// STDF v1. Value types not supported in STDF v1 will return a string
        /// that is similar to the value type name in STDF v2.
        /// </summary>
        public string TypeNameInStdfVersionOne
        {
            [ApiVersion("3.1.0")]
            get
            {
                return this.typeNameVersion1;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this value type is a simple type.
        /// </summary>
        public bool IsSimpleType
        {
            [ApiVersion("3.1.0")]
            get
            {
                return IsSimpleTypeId(this.typeId);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this value type is an array type.
        /// </summary>
        public bool IsArrayType
        {
            [ApiVersion("3.1.0")]
            get
            {
                return IsArrayTypeId(this.typeId);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this value type is supported in STDF v1.
        /// </summary>
        public bool IsSupportedInStdfVersionOne
        {
            [ApiVersion("3.1.0")]
            get
            {
                // This throws IndexOutOfRangeException for an id outside 0..MaxTypeId. That
                // includes the unknown sentinel if its id lies outside that range.
                return sinceVersionOne[(int)this.TypeId];
            }
        }

        /// <summary>
        /// Gets the default value for this value type.
        /// </summary>
        public object DefaultValue
        {
            [ApiVersion("3.1.0")]
            get
            {
                // The index must fall within 0..MaxTypeId, the same range rule as
                // IsSupportedInStdfVersionOne.
                return defaults[(int)this.typeId];
            }
        }

        /// <summary>
        /// Gets the representation of a null value for this value type. Value types
        /// do not have an internal null representation, so this object is used
        /// to represent nulls.
        /// </summary>
        public object NullValue
        {
            [ApiVersion("3.1.0")]
            get
            {
                // All value types share one null sentinel. NullValue is therefore the same object
                // whatever the type.
                return NullValueHolder.Instance;
            }
        }

        /// <summary>
        /// Gets the value that stands for a missing (invalid) value of this value type. It is the
        /// same object as <see cref="NullValue"/>, shared by all value types, so it can be written
        /// to a column of any type.
        /// </summary>
        public object InvalidValue
        {
            get
            {
                return NullValueHolder.Instance;
            }
        }

        /// <summary>
        /// Gets the runtime type that represents this value type.
        /// </summary>
        public Type RuntimeType
        {
            [ApiVersion("3.1.0")]
            get
            {
                // For the unknown sentinel this throws ArgumentException, because its id is not in
                // the switch.
                return GetRuntimeType(this);
            }
        }

        #endregion

        #region Public member functions

        /// <summary>
        /// Determines whether a type id returns a simple type.
        /// </summary>
        /// <param name="typeId">Represents the type id to check.</param>
        /// <returns>Returns a value indicating whether the function returns a simple type. Simple types are those that does not use an array.</returns>
        [ApiVersion("3.1.0")]
        public static bool IsSimpleTypeId(StdfValueTypeId typeId)
        {
            // Simple types are the fixed-size ones. String and Binary are excluded here and
            // counted as array types below. Every other id is neither.
            switch (typeId)
            {
                default:
                    return false;

                case StdfValueTypeId.BoolType:
                case StdfValueTypeId.IntType:
                case StdfValueTypeId.LongType:
                case StdfValueTypeId.FloatType:
                case StdfValueTypeId.DoubleType:
                case StdfValueTypeId.DateTimeType:
                case StdfValueTypeId.DateType:
                case StdfValueTypeId.TimeType:
                case StdfValueTypeId.TimeSpanType:
                case StdfValueTypeId.DecimalType:
                    return true;
            }
        }

        /// <summary>
        /// Determines whether a type id returns an array type.
        /// </summary>
        /// <param name="typeId">Represents the type id to check.</param>
        /// <returns>Returns a value indicating whether the function returns an array type.</returns>
        [ApiVersion("3.1.0")]
        public static bool IsArrayTypeId(StdfValueTypeId typeId)
        {
            switch (typeId)
            {
                default:
                    return false;

                case StdfValueTypeId.StringType:
                case StdfValueTypeId.BinaryType:
                    return true;
            }
        }

        /// <summary>
        /// Gets the value type that represents the specified type id.
        /// </summary>
        /// <param name="typeId">Represents the type id.</param>
        /// <returns>Returns the value type that represents the specified type id.</returns>
        [ApiVersion("3.1.0")]
        public static StdfValueType GetValueTypeFromId(StdfValueTypeId typeId)
        {
            switch (typeId)
            {
                case StdfValueTypeId.BoolType: return StdfValueType.Bool;
                case StdfValueTypeId.IntType: return StdfValueType.Int;
                case StdfValueTypeId.LongType: return StdfValueType.Long;
                case StdfValueTypeId.FloatType: return StdfValueType.Float;
                case StdfValueTypeId.DoubleType: return StdfValueType.Double;
                case StdfValueTypeId.DateTimeType: return StdfValueType.DateTime;
                case StdfValueTypeId.DateType: return StdfValueType.Date;
                case StdfValueTypeId.TimeType: return StdfValueType.Time;
                case StdfValueTypeId.TimeSpanType: return StdfValueType.TimeSpan;
                case StdfValueTypeId.StringType: return StdfValueType.String;
                case StdfValueTypeId.BinaryType: return StdfValueType.Binary;
                case StdfValueTypeId.DecimalType: return StdfValueType.Decimal;
                default:
                    // UnknownType and any undefined id end up here. Use FromRuntimeType if a
                    // sentinel is wanted instead of an exception.
                    throw Robustness.ArgumentException("Unrecognized type id: {0}", typeId);
            }
        }

        /// <summary>
        /// Gets the value type that represents the specified value type.
        /// </summary>
        /// <param name="type">Represents the value type.</param>
        /// <returns>Returns the value type that represents the specified value type.</returns>
        [ApiVersion("3.1.0")]
        public static StdfValueType FromRuntimeType(Type type)
        {
            Robustness.ValidateNotNull("type", type);

            if (type.Equals(typeof(bool)))
            {
                return StdfValueType.Bool;
            }
            if (type.Equals(typeof(int)))
            {
                return StdfValueType.Int;
            }
            if (type.Equals(typeof(long)))
            {
                return StdfValueType.Long;
            }
            if (type.Equals(typeof(float)))
            {
                return StdfValueType.Float;
            }
            if (type.Equals(typeof(double)))
            {
                return StdfValueType.Double;
            }
            // A DateTime runtime type always maps to DateTime, never to Date or Time. The reverse
            // trip through GetRuntimeType is therefore lossy for those two types.
            if (type.Equals(typeof(DateTime)))
            {
                return StdfValueType.DateTime;
            }
            if (type.Equals(typeof(TimeSpan)))
            {
                return StdfValueType.TimeSpan;
            }
            if (type.Equals(typeof(String)))
            {
                return StdfValueType.String;
            }
            if (type.Equals(typeof(byte[])))
            {
                return StdfValueType.Binary;
            }
            if (type.Equals(typeof(decimal)))
            {
                return StdfValueType.Decimal;
            }

            // No supported value type matched, so just return the unknown value type
            return unknownType;
        }

        /// <summary>
        /// Gets a value type from its type name.
        /// </summary>
        /// <param name="typeName">Represents the type name.</param>
        /// <returns>Returns the value type that the type name represents.</returns>
        [ApiVersion("3.1.0")]
        public static StdfValueType GetValueType(string typeName)
        {
            Robustness.ValidateNotNull("typeName", typeName);

            StdfValueType type = null;
            // Lookup is case-sensitive. Both the version two names and the older or alternative
            // names are accepted.
            switch (typeName)
            {
                case "Bool":
                case "Boolean": type = StdfValueType.Bool; break;

                case "Integer":
                case "Int": type = StdfValueType.Int; break;

                case "Long":
                case "LongInteger": type = StdfValueType.Long; break;

                case "Float":
                case "SingleReal": type = StdfValueType.Float; break;
 
                case "Real":
                case "Double": type = StdfValueType.Double; break;
                
                case "DateTime": type = StdfValueType.DateTime; break;

                case "Date": type = StdfValueType.Date; break;
                
                case "Time": type = StdfValueType.Time; break;

                case "TimeSpan": type = StdfValueType.TimeSpan; break;

                case "String": type = StdfValueType.String; break;

                case "Blob":
                case "Binary": type = StdfValueType.Binary; break;

                case "Decimal":
                case "Currency": type = StdfValueType.Decimal; break;
            }

            if (type == null)
            {
                throw Robustness.ArgumentException("The type '{0}' is not recognized.", typeName);
            }

            return type;
        }

        /// <summary>
        /// Creates a new error value that belongs to this value type.
        /// </summary>
        /// <param name="error">Represents a human readable error description for the error value.</param>
        /// <returns>Returns a value that represents the provided error.</returns>
        [ApiVersion("3.1.0")]
        public object ErrorValue(string error)
        {
            // Passing null or an empty string throws from the ErrorValueHolder constructor.
            return new ErrorValueHolder(error);
        }

        /// <summary>
        /// Returns whether the value is the internal null value.
        /// </summary>
        /// <param name="value">Represents a value to test.</param>
        /// <returns>Returns true if the provided value is the internal null value.</returns>
        [ApiVersion("3.1.0")]
        public bool IsNullValue(object value)
        {
            // NullValueHolder equality is by type alone, so this type test agrees with its Equals.
            return value is NullValueHolder;
        }

        /// <summary>
        /// Returns whether the value is an error value.
        /// </summary>
        /// <param name="value">Represents a value to test.</param>
        /// <returns>Returns true if the provided value is an error value.</returns>
        [ApiVersion("3.1.0")]
        public bool IsErrorValue(object value)
        {
            return value is ErrorValueHolder;
        }

        /// <summary>
        /// Returns whether the value is invalid. An invalid value is one which won't contain a value
        /// but only information about why the value is not valid.
        /// </summary>
        /// <param name="value">Represents a value to test.</param>
        /// <returns>Returns true if the provided value is invalid.</returns>
        [ApiVersion("3.1.0")]
        public bool IsInvalidValue(object value)
        {
            return value is NullValueHolder || value is ErrorValueHolder;
        }

        /// <summary>
        /// Returns a human readable error message for an error value.
        /// </summary>
        /// <param name="value">Represents a value to get the error string from.</param>
        /// <returns>Returns the error message if the provided value is an error value.</returns>
        [ApiVersion("3.1.0")]
        public string GetErrorString(object value)
        {
            ErrorValueHolder holder = value as ErrorValueHolder;
            if (holder == null)
            {
                throw Robustness.ArgumentException("The passed value is not an error value.");
            }

            // The constructor rejects null, so the null fallback is never used for holders created
            // there.
            return holder.Error ?? string.Empty;
        }

        /// <summary>
        /// Gets a string that represents this object.
        /// </summary>
        /// <returns>Returns a string that represents this object.</returns>
        [ApiVersion("3.1.0")]
        public override string ToString()
        {
            // For an id that is not defined in the enum, GetName returns null.
            return Enum.GetName(typeof(StdfValueTypeId), this.typeId);
        }

        /// <summary>
        /// Returns a string that represents the value that has this value type.
        /// </summary>
        /// <param name="value">Represents the value to format.</param>
        /// <returns>Returns a string that represents the value.</returns>
        [ApiVersion("3.1.0")]
        public string FormatValue(object value)
        {
            // Both a plain null and the NullValueHolder sentinel are written as the bare marker,
            // so a plain null reads back as NullValue, not as null.
            if (value == null || IsNullValue(value))
            {
                // Null values are represented as '\?'
                return "\\?";
            }

            if (IsErrorValue(value))
            {
                // Error values are represented as '\?' followed by the formatted error description
                return "\\?" + ValueFormatter.FormatString(this.GetErrorString(value));
            }

            if (valueFormatter != null)
            {
                // Validate assignability
                StdfValueType.ValidateAssignment(this, value);
                
                // Return the string
                return valueFormatter(value);
            }

            // This is reached only for the unknown sentinel, the one instance without a formatter.
            throw Robustness.InvalidOperationException("The {0} value type does not support formatting.", this.ToString());               
        }

        /// <summary>
        /// Tries to parse a value.
        /// </summary>
        /// <param name="s">The string to parse.</param>
        /// <param name="value">The resulting value.</param>
        /// <returns>Returns true if the parsing succeeded.</returns>
        [ApiVersion("3.1.0")]
        public bool TryParseValue(string s, out object value)
        {
            if (s == null)
            {
                value = null;
                return false;
            }
            // A leading backslash-question-mark marks a missing or error value for every type, so
            // these markers are checked before the type's own parser runs. For example, "\?" on
            // its own parses to NullValue and "\?" followed by an encoded message parses to an
            // error value. FormatValue writes these same prefixes, so the two methods must stay in
            // step.
            if (s.StartsWith("\\?", StringComparison.Ordinal))
            {
                // Special treatment of null and error cases
                string errorBase64String = s.Substring(2);
                // Nothing after the marker means null. An error value always has a non-empty
                // message, because ErrorValueHolder rejects empty text, so the two cases cannot be
                // confused.
                if (errorBase64String.Length == 0)
                {
                    // Null value
                    value = this.NullValue;
                    return true;
                }

                // Error value
                string errorMessage;
                // The message is decoded with the same string parser that FormatValue uses with
                // FormatString to encode it. If decoding fails, the whole parse fails rather than
                // producing an error value with garbled text.
                if (ValueFormatter.TryParseString(errorBase64String, out errorMessage))
                {
                    // Successfully parsed error message
                    value = this.ErrorValue(errorMessage);
                    return true;
                }

                // Failed parsing error message
                value = null;
                return false;
            }

            // Only types created with a parser reach here. For the unknown type, valueParser is
            // null and this call throws instead of returning false.
            return valueParser(s, out value);
        }

        /// <summary>
        /// Converts a value read from a data source to the runtime type of this value type. A
        /// null or DBNull value, or one that cannot be converted, gives <see cref="InvalidValue"/>.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>Returns the converted value, or <see cref="InvalidValue"/>.</returns>
        public object ConvertValue(object value)
        {
            if (value == null || value is DBNull)
            {
                return this.InvalidValue;
            }

            Type runtimeType = this.RuntimeType;
            if (runtimeType.IsInstanceOfType(value))
            {
                return value;
            }

            // A string is parsed in the invariant form that FormatValue writes.
            string text = value as string;
            object parsed;
            if (text != null && runtimeType != typeof(string))
            {
                return this.TryParseValue(text, out parsed) ? parsed : this.InvalidValue;
            }

            if (runtimeType == typeof(string))
            {
                return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }

            try
            {
                return Convert.ChangeType(value, runtimeType, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (InvalidCastException)
            {
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }

            return this.InvalidValue;
        }

        #endregion

        #region Public overrides

        /// <summary>
        /// Determines whether the specified object is equal to this object.
        /// </summary>
        /// <param name="obj">Represents the object to compare to this object.</param>
        /// <returns>Returns a value indicating whether the object is equal to this.</returns>
        [ApiVersion("3.1.0")]
        public override bool Equals(object obj)
        {
            // Equal type ids make two instances equal even if they are different objects.
            StdfValueType type = obj as StdfValueType;
            return type != null && this.typeId == type.typeId;
        }

        /// <summary>
        /// Returns a hash code for this object.
        /// </summary>
        /// <returns>Returns a hash code for this object.</returns>
        [ApiVersion("3.1.0")]
        public override int GetHashCode()
        {
            return this.typeId.GetHashCode();
        }

        #endregion

        #region Internal Static functions

        internal static Type GetRuntimeType(StdfValueType valueType)
        {
            switch (valueType.TypeId)
            {
                case StdfValueTypeId.BoolType: return typeof(bool);
                case StdfValueTypeId.IntType: return typeof(int);
                case StdfValueTypeId.LongType: return typeof(long);
                case StdfValueTypeId.FloatType: return typeof(float);
                case StdfValueTypeId.DoubleType: return typeof(double);
                case StdfValueTypeId.DateTimeType: return typeof(DateTime);
                case StdfValueTypeId.DateType: return typeof(DateTime);
                case StdfValueTypeId.TimeType: return typeof(DateTime);
                case StdfValueTypeId.TimeSpanType: return typeof(TimeSpan);
                case StdfValueTypeId.StringType: return typeof(string);
                case StdfValueTypeId.BinaryType: return typeof(byte[]);
                case StdfValueTypeId.DecimalType: return typeof(decimal);
                default:
                    throw Robustness.ArgumentException("Unrecognized type id: {0}", valueType.TypeId);
            }
        }

        /// <summary>
        /// This compares arrays element by element and recursively, so two byte arrays with equal
        /// contents count as equal. Any other value falls back to its own Equals. Two nulls are
        /// equal, while null against a non-null value is not.
        /// </summary>
        internal static bool ObjectsEqual(object first, object second)
        {
            if (first == second) return true;
            if (first == null || second == null) return false;

            // Check if both objects are arrays
            Array firstArray = first as Array;
            Array secondArray = second as Array;
            // An array compared with a non-array, or arrays of different element types with equal
            // boxed elements, falls through to the element comparison or to Equals as the case may
            // be.
            if (firstArray != null && secondArray != null)
            {
                // Arrays are equal if all elements are equal
                if (firstArray.Length != secondArray.Length)
                {
                    return false;
                }

                for (int i = 0; i < firstArray.Length; i++)
                {
                    if (!ObjectsEqual(firstArray.GetValue(i), secondArray.GetValue(i)))
                    {
                        return false;
                    }
                }

                return true;
            }

            // Compare the two objects
            return first.Equals(second);
        }

        /// <summary>
        /// For an unrecognized runtime type, this returns the unknown sentinel's id instead of
        /// throwing. A null type throws from FromRuntimeType.
        /// </summary>
        internal static StdfValueTypeId GetValueTypeId(Type type)
        {
            return FromRuntimeType(type).TypeId;
        }

        internal static void ValidateAssignment(StdfValueType type, object value)
        {
            // A null value always passes this check, even for value-type runtime types such as
            // int.
            if (value != null && !GetRuntimeType(type).IsAssignableFrom(value.GetType()))
            {
                throw Robustness.ArgumentException("Cannot assign {0} to an object of type {1}.", value, type);
            }
        }

        #endregion

        #region ErrorValueHolder class

        /// <summary>
        /// Wraps a non-empty error message. Equality is by ordinal message comparison, so two error
        /// values with the same text are equal.
        /// </summary>
        private class ErrorValueHolder
        {
            private string error;

            public ErrorValueHolder(string error)
            {
                Robustness.ValidateNotNullOrEmpty("error", error);
                this.error = error;
            }

            public string Error
            {
                get
                {
                    return this.error;
                }
            }

            public override bool Equals(object obj)
            {
                ErrorValueHolder holder = obj as ErrorValueHolder;
                return holder != null && this.error.Equals(holder.error, StringComparison.Ordinal);
            }

            public override int GetHashCode()
            {
                return this.error.GetHashCodeOrdinal();
            }
        }

        #endregion

        #region NullValue class

        /// <summary>
        /// Marker object for a missing value. All instances are equal, and Instance is the one
        /// handed out.
        /// </summary>
        private class NullValueHolder
        {
            private static readonly NullValueHolder instance = new NullValueHolder();

            public NullValueHolder()
            {
            }

            public static NullValueHolder Instance
            {
                get
                {
                    return instance;
                }
            }

            public override bool Equals(object obj)
            {
                return obj is NullValueHolder;
            }

            public override int GetHashCode()
            {
                // The base hash differs between instances even though all instances are equal.
                // Only the single shared Instance keeps hashing consistent with Equals.
                return base.GetHashCode();
            }
        }

        #endregion

        #region Delegates

        /// <summary>
        /// A function that converts a value to its string representation.
        /// </summary>
        /// <param name="value">An instance of a .NET type that corresponds to the type of the StdfValueType that this delegate belongs to.</param>
        /// <returns>Returns a string that represents the value as it would appear in a working file.</returns>
        [ApiVersion("3.3.0")]
        public delegate string FormattingDelegate(object value);

        /// <summary>
        /// A function that attempts to parse a passed string to a value of the StdfValueType that this delegate belongs to.
        /// </summary>
        /// <param name="s">A string representation of the value as it would appear in a working file.</param>
        /// <param name="value">If the parsing succeeded, the parsed value. This will be an instance of a .NET type that corresponds to the type of the StdfValueType that this delegate belongs to.</param>
        /// <returns>Returns true if the parsing succeeded and the out parameter is set to the parsed value; otherwise false.</returns>
        [ApiVersion("3.3.0")]
        public delegate bool ParsingDelegate(string s, out object value);

        #endregion
    }
}
