/*
 * Defines the closed set of column data types as static singleton DataType instances. Each
 * instance bundles a validator, a converter, a localized formatter, an invariant formatter and the
 * list of types it can widen to without losing range. Static dictionaries and switch chains
 * translate between these instances and .NET types, reader columns, names, StdfValueType,
 * DataValueType and CxxDataType. Helpers convert values to and from double, estimate byte sizes,
 * create lists and choose a common type for several inputs. Identity is by reference: the
 * constructor is private, and GetRealObject maps each deserialized copy back to its static
 * instance. InitializeDefaultMetadata fills the default comparers and default column properties
 * later, so DefaultComparer and DefaultProperties return null until it has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// Represents a data type. Value types that are supported internally in this API are treated as general data types, so once
    /// new types are added, then the graphical user interface need to be updated to take care of the new types as well.
    /// </summary>
    /// <remarks>
    /// <para>
    /// When working with DataType, it's important to remember that this is an ImmutableType. If it's created once then the definitions is immutable and can be shared for increased performance.
    /// It's not possible to mimic this types storage or behavior completely since some of the logic is implemented deep within the kernel.
    /// </para>
    /// <para>
    /// The pre-existing DataTypes are more then a static enumeration since they return default settings which don't rely on the current implementation, factory implementation for IDataTypeRegistry.
    /// This way they can be shared in many callstacks without worries of being out of sync with regard to IDataTypeRegistry. This means that all formatters are not the same as the ones in DataPropertyClass.Format for that respective type.
    /// </para>
    /// <para>
    /// This class contains methods for converting to and from .NET types, operating on binary data and comparisons of values.
    /// </para>
    /// </remarks>
    [Serializable]
    [ApiVersion("2.0")]
    [PersistenceVersion(6, 0)]
    [Immutable]
    public sealed class DataType : IObjectReference
    {
        /// <summary>
        /// Maps another type to the common type that both it and this type can be cast to without
        /// losing range, and holds only pairs that have one.
        /// CreateDataTypeToCommonWithoutLossOfRange builds it on first use, after every static
        /// instance exists.
        /// </summary>
        [NonSerialized] private readonly Lazy<Dictionary<DataType, DataType>> datatypeToCommonWithoutLossOfRange;
        /// <summary>
        /// Holds this type first, then the constructor's castsWithoutLossOfRange in the given
        /// order. FindCombinedDataTypeWithoutLossOfRange walks it front to back, so earlier entries
        /// are preferred as the combined type; for Integer it reads Integer, LongInteger, Currency,
        /// SingleReal, Real.
        /// </summary>
        [NonSerialized] private readonly List<DataType> orderedCastsWithoutLossOfRange = new List<DataType>();
        /// <summary>
        /// Has the same members as the ordered list, kept as a set so that the membership tests in
        /// FindCombinedDataTypeWithoutLossOfRange are hash lookups.
        /// </summary>
        [NonSerialized] private readonly HashSet<DataType> allowedCastsWithoutLossOfRange = new HashSet<DataType>();

        /// <summary>
        /// The undefined data type.
        /// </summary>
        [ApiVersion("2.0")] public static readonly DataType Undefined = new DataType("Undefined", null, null, UndefinedFormatter.CreateDefault(), UndefinedFormatter.CreateDefaultInvariant());

        /// <summary>
        /// The stored type is <see cref="string"/>.
        /// </summary>
        [ApiVersion("2.0")] public readonly static DataType String = new DataType("String", new DefaultValidator<string>(), new StringConverter(), StringFormatter.CreateDefault(), StringFormatter.CreateDefaultInvariant());

        /// <summary>
        /// The stored type is <see cref="Double"/> with <see cref="CultureInfo.InvariantCulture"/> formatting.
        /// </summary>
        [ApiVersion("2.0")] public static readonly DataType Real = new DataType("Real", new DoubleValidator(), new DoubleConverter(), RealNumberFormatter.CreateDefault(), RealNumberFormatter.CreateDefaultInvariant());

        /// <summary>
        /// The stored <see cref="DateTime"/> type includes both date and time information.
        /// </summary>
        [ApiVersion("2.0")] public static readonly DataType DateTime = new DataType("DateTime", new DefaultValidator<System.DateTime>(), new DateTimeConverter(), Elteno.Dxp.Data.Formatters.DateTimeFormatter.CreateDefault("G"), Elteno.Dxp.Data.Formatters.DateTimeFormatter.CreateDefaultInvariant("G"));

        /// <summary>
        /// The stored type is <see cref="DateTime"/>, but only its date portion is stored.
        /// </summary>
        [ApiVersion("2.0")] public static readonly DataType Date = new DataType("Date", new DefaultValidator<System.DateTime>(), new DateTimeConverter(), Elteno.Dxp.Data.Formatters.DateTimeFormatter.CreateDefault("d"), Elteno.Dxp.Data.Formatters.DateTimeFormatter.CreateDefaultInvariant("d"), DataType.DateTime);

        /// <summary>
        /// The stored type is <see cref="DateTime"/>, but only its time portion is stored.
        /// </summary>
        [ApiVersion("2.0")] public static readonly DataType Time = new DataType("Time", new DefaultValidator<System.DateTime>(), new DateTimeConverter(), Elteno.Dxp.Data.Formatters.DateTimeFormatter.CreateDefault("T"), Elteno.Dxp.Data.Formatters.DateTimeFormatter.CreateDefaultInvariant("T"), DataType.DateTime);

        /// <summary>
        /// The stored type is <see cref="Decimal"/>.
        /// </summary>
        [ApiVersion("2.0")] public static readonly DataType Currency = new DataType("Currency", new DecimalValidator(), new DecimalConverter(), DecimalNumberFormatter.CreateDefault(), DecimalNumberFormatter.CreateDefaultInvariant(), DataType.Real);

        /// <summary>
        /// The stored type is class <see cref="BinaryLargeObject"/>.
        /// </summary>
        [ApiVersion("2.2.0")] public static readonly DataType Binary = new DataType("Binary", new DefaultValidator<BinaryLargeObject>(), new BinaryConverter(), BinaryFormatter.CreateDefault(), BinaryFormatter.CreateDefaultInvariant());
       
        /// <summary>
        /// The stored type is <see cref="Boolean"/>.
        /// </summary>
        [ApiVersion("3.1.0")] public static readonly DataType Boolean = new DataType("Boolean", new DefaultValidator<bool>(), new BoolConverter(), BooleanFormatter.CreateDefault(), BooleanFormatter.CreateDefaultInvariant());
      
        /// <summary>
        /// The stored type is <see cref="TimeSpan"/>. It holds a time that can be interpreted as a duration or difference between two times.
        /// </summary>
        [ApiVersion("3.1.0")] public static readonly DataType TimeSpan = new DataType("TimeSpan", new DefaultValidator<System.TimeSpan>(), new TimeSpanConverter(), Elteno.Dxp.Data.Formatters.TimeSpanFormatter.CreateDefault(), Elteno.Dxp.Data.Formatters.TimeSpanFormatter.CreateDefaultInvariant());

        /// <summary>
        /// The stored type is 32 bit/single precision <see cref="Single"/>.
        /// </summary>
        [ApiVersion("3.1.0")] public static readonly DataType SingleReal = new DataType("SingleReal", new FloatValidator(), new FloatConverter(), FloatNumberFormatter.CreateDefault(), FloatNumberFormatter.CreateDefaultInvariant(), DataType.Real);

        /// <summary>
        /// The stored type is 64 bit <see cref="Int64"/>.
        /// </summary>
        [ApiVersion("3.1.0")] public static readonly DataType LongInteger = new DataType("LongInteger", new DefaultValidator<long>(), new LongConverter(), LongIntNumberFormatter.CreateDefault(), LongIntNumberFormatter.CreateDefaultInvariant(), DataType.Currency, DataType.SingleReal, DataType.Real);

        /// <summary>
        /// The stored type is <see cref="Int32"/>.
        /// </summary>
        [ApiVersion("2.0")] public static readonly DataType Integer = new DataType("Integer", new DefaultValidator<int>(), new IntConverter(), IntNumberFormatter.CreateDefault(), IntNumberFormatter.CreateDefaultInvariant(), DataType.LongInteger, DataType.Currency, DataType.SingleReal, DataType.Real);

        /// <summary>
        /// Cached Type objects used by the lookups and size estimates below. Static initializers
        /// run in textual order, so these must stay above importTypesConversion, which uses them as
        /// keys; below it they would still be null, and adding a null key throws during type
        /// initialization.
        /// </summary>
        private static readonly Type stringType = typeof(string);
        private static readonly Type doubleType = typeof(double);
        private static readonly Type intType = typeof(int);
        private static readonly Type dateTimeType = typeof(DateTime);
        private static readonly Type binaryLargeObjectType = typeof(BinaryLargeObject);
        private static readonly Type longType = typeof(long);
        private static readonly Type timeSpanType = typeof(TimeSpan);
        private static readonly Type floatType = typeof(float);
        private static readonly Type decimalType = typeof(decimal);
        private static readonly Type boolType = typeof(bool);

        /// <summary>
        /// The only serialized instance field. GetRealObject uses it to pick the matching static
        /// instance after deserialization, because the NonSerialized fields below come back empty.
        /// </summary>
        private readonly string name;
        /// <summary>
        /// Deferred: the value is created on the first read of CalculationType, not while the
        /// static instances are being constructed.
        /// </summary>
        [NonSerialized] private readonly Lazy<CalculationType> calculationType;
        [NonSerialized] private readonly Lazy<CalculationType> multipleArgumentsCalculationType;
        /// <summary>
        /// Not readonly because InitializeDefaultMetadata assigns it after construction;
        /// DefaultComparer returns null until that call.
        /// </summary>
        [NonSerialized] private IComparer defaultComparer;
        /// <summary>
        /// Undefined passes null for both the validator and the converter; every other static
        /// instance passes real objects.
        /// </summary>
        [NonSerialized] private readonly IValidator validator;
        [NonSerialized] private readonly IConverter converter;
        /// <summary>
        /// Both formatters are shared by every user of this instance; the Create...Formatter
        /// methods hand out clones instead.
        /// </summary>
        [NonSerialized] private readonly DataFormatterBase formatter;
        [NonSerialized] private readonly DataFormatterBase invariantFormatter;

        /// <summary>
        /// These static maps are initialized after every static DataType field above, so their keys
        /// and values are the finished instances; declared above them, the entries would be null.
        /// </summary>
        private static readonly Dictionary<Type, DataType> importTypesConversion = CreateImportTypesConversionDictionary();
        private static readonly Dictionary<DataType, StdfValueType> toStdfTypesConversion = CreateToStdfTypesConversionDictionary();
        private static readonly Dictionary<StdfValueType, DataType> fromStdfTypesConversion = CreateFromStdfTypesConversionDictionary();
        private static readonly Dictionary<DataType, DataValueType> toDataValueTypesConversion = CreateToDataValueTypesConversionDictionary();
        /// <summary>
        /// Inverse of toDataValueTypesConversion. ToDictionary throws on a duplicate key, so each
        /// DataValueType may appear only once in the source map or type initialization fails.
        /// </summary>
        private static readonly Dictionary<DataValueType, DataType> fromDataValueTypesConversion = toDataValueTypesConversion.ToDictionary(pair => pair.Value, pair => pair.Key);
        private static readonly Dictionary<DataType, CxxDataType> toCxxTypesConversion = CreateCxxTypesConversionDictionary();
        /// <summary>
        /// Set by InitializeDefaultMetadata for every instance, Undefined included; null before
        /// that call.
        /// </summary>
        [NonSerialized] private ImmutableDataColumnProperties defaultProperties;

        /// <summary>
        /// Backs AvailableDataTypesInParseOrder and is returned without copying.
        /// </summary>
        private static readonly List<DataType> parseOrder = CreateParseOrderList();

        /// <summary>
        /// Maps each defined type to the CxxDataType returned by the CxxDataType property.
        /// Undefined has no entry, which is why that property checks it first.
        /// ToDataType(CxxDataType) is the hand-written inverse, so a new entry here needs a
        /// matching case there.
        /// </summary>
        private static Dictionary<DataType, CxxDataType> CreateCxxTypesConversionDictionary()
        {
            return new Dictionary<DataType, CxxDataType>
                       {
                           {Binary, CxxDataType.Binary},
                           {Boolean, CxxDataType.Boolean},
                           {Currency, CxxDataType.Currency},
                           {Date, CxxDataType.Date},
                           {DateTime, CxxDataType.DateTime},
                           {Integer, CxxDataType.Integer},
                           {LongInteger, CxxDataType.LongInteger},
                           {Real, CxxDataType.Real},
                           {SingleReal, CxxDataType.SingleReal},
                           {String, CxxDataType.String},
                           {Time, CxxDataType.Time},
                           {TimeSpan, CxxDataType.TimeSpan}
                       };
        }

        /// <summary>
        /// Narrower types come before wider ones: Integer before LongInteger, SingleReal before
        /// Real, Time and Date before DateTime, with String and Binary last. Undefined is not
        /// included.
        /// </summary>
        private static List<DataType> CreateParseOrderList()
        {
            return new List<DataType>
                       {
                           DataType.Integer,
                           DataType.LongInteger,
                           DataType.SingleReal,
                           DataType.Real,
                           DataType.Currency,
                           DataType.Time,
                           DataType.Date,
                           DataType.DateTime,
                           DataType.TimeSpan,
                           DataType.Boolean,
                           DataType.String,
                           DataType.Binary
                       };
        }

        /// <summary>
        /// Feeds the DataValueType property directly and, once inverted into
        /// fromDataValueTypesConversion, ToDataType(DataValueType).
        /// </summary>
        private static Dictionary<DataType, DataValueType> CreateToDataValueTypesConversionDictionary()
        {
            return new Dictionary<DataType, DataValueType>
                       {
                           {Binary, DataValueType.Binary},
                           {Boolean, DataValueType.Bool},
                           {Currency, DataValueType.Decimal},
                           {Date, DataValueType.Date},
                           {DateTime, DataValueType.DateTime},
                           {Integer, DataValueType.Int},
                           {LongInteger, DataValueType.Long},
                           {Real, DataValueType.Double},
                           {SingleReal, DataValueType.Float},
                           {String, DataValueType.String},
                           {Time, DataValueType.Time},
                           {TimeSpan, DataValueType.TimeSpan}
                       };
        }

        /// <summary>
        /// Hand-written inverse of toStdfTypesConversion. From(StdfValueType) indexes it directly,
        /// so a StdfValueType missing here makes that call throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<StdfValueType, DataType> CreateFromStdfTypesConversionDictionary()
        {
            return new Dictionary<StdfValueType, DataType>
                       {
                           {StdfValueType.Binary, DataType.Binary},
                           {StdfValueType.Bool, DataType.Boolean},
                           {StdfValueType.Decimal, DataType.Currency},
                           {StdfValueType.Date, DataType.Date},
                           {StdfValueType.DateTime, DataType.DateTime},
                           {StdfValueType.Int, DataType.Integer},
                           {StdfValueType.Long, DataType.LongInteger},
                           {StdfValueType.Double, DataType.Real},
                           {StdfValueType.Float, DataType.SingleReal},
                           {StdfValueType.String, DataType.String},
                           {StdfValueType.Time, DataType.Time},
                           {StdfValueType.TimeSpan, DataType.TimeSpan},
                       };
        }

        /// <summary>
        /// Read by the StdfValueType property; it must stay in step with the reverse map above.
        /// </summary>
        private static Dictionary<DataType, StdfValueType> CreateToStdfTypesConversionDictionary()
        {
            return new Dictionary<DataType, StdfValueType>
                       {
                           {Binary, StdfValueType.Binary},
                           {Boolean, StdfValueType.Bool},
                           {Currency, StdfValueType.Decimal},
                           {Date, StdfValueType.Date},
                           {DateTime, StdfValueType.DateTime},
                           {Integer, StdfValueType.Int},
                           {LongInteger, StdfValueType.Long},
                           {Real, StdfValueType.Double},
                           {SingleReal, StdfValueType.Float},
                           {String, StdfValueType.String},
                           {Time, StdfValueType.Time},
                           {TimeSpan, StdfValueType.TimeSpan}
                       };
        }

        /// <summary>
        /// Broader than ToDataType(Type): short and byte map to Integer, Guid to String and byte[]
        /// to Binary. DateTime always maps to DateTime; only FromImportReaderColumn refines it to
        /// Date or Time, using the column's type name.
        /// </summary>
        private static Dictionary<Type, DataType> CreateImportTypesConversionDictionary()
        {
            return new Dictionary<Type, DataType>
                       {
                           {intType, DataType.Integer},
                           {typeof (short), DataType.Integer},
                           {longType, DataType.LongInteger},
                           {floatType, DataType.SingleReal},
                           {doubleType, DataType.Real},
                           {boolType, DataType.Boolean},
                           {stringType, DataType.String},
                           {dateTimeType, DataType.DateTime},
                           {decimalType, DataType.Currency},
                           {typeof (byte), DataType.Integer},
                           {typeof (Guid), DataType.String},
                           {binaryLargeObjectType, DataType.Binary},
                           {typeof (byte[]), DataType.Binary},
                           {timeSpanType, DataType.TimeSpan}
                       };
        }

        /// <summary>
        /// Private, so only the static fields create instances, and reference equality (== is not
        /// overloaded here) identifies a type. Each entry in castsWithoutLossOfRange must already
        /// exist: static fields initialize in textual order, so a type can list only types declared
        /// above it, otherwise a null would be stored.
        /// </summary>
        private DataType(string name, IValidator validator, IConverter converter, DataFormatterBase formatter, DataFormatterBase invariantFormatter, params DataType[] castsWithoutLossOfRange)
        {
            this.name = name;
            this.validator = validator;
            this.converter = converter;
            this.formatter = formatter;
            this.invariantFormatter = invariantFormatter;
            // The lambdas capture this but run only when CalculationType or
            // MultipleArgumentsCalculationType is first read.
            this.calculationType = new Lazy<CalculationType>(() => CalculationType.CreateColumnTypeInternal(this));
            this.multipleArgumentsCalculationType = new Lazy<CalculationType>(() => CalculationType.CreateMultipleArgumentsColumnTypeInternal(this));

            // This type is added first, so a single input combines to itself, and when combining,
            // the last input's own type is tried before any wider one.
            orderedCastsWithoutLossOfRange.Add(this);
            allowedCastsWithoutLossOfRange.Add(this);
            foreach (DataType cast in castsWithoutLossOfRange)
            {
                orderedCastsWithoutLossOfRange.Add(cast);
                allowedCastsWithoutLossOfRange.Add(cast);
            }

            // Built lazily because it reads AvailableDataTypes and other instances' cast sets. Run
            // here, during static initialization, it would see null for the fields not yet
            // created.
            datatypeToCommonWithoutLossOfRange = new Lazy<Dictionary<DataType, DataType>>(CreateDataTypeToCommonWithoutLossOfRange);
        }

        /// <summary>
        /// Tries every type in AvailableDataTypes as a partner and keeps the combination result
        /// when one exists. Undefined is never a partner, and for Undefined itself no pair succeeds
        /// because its allowed set holds only itself, so its map stays empty. For Integer, the
        /// partner Currency maps to Currency and String maps to nothing.
        /// </summary>
        private Dictionary<DataType, DataType> CreateDataTypeToCommonWithoutLossOfRange()
        {
            Dictionary<DataType, DataType> resultMap = new Dictionary<DataType, DataType>();
            for (int index = 0; index < AvailableDataTypes.Count; index++)
            {
                DataType otherDataType = AvailableDataTypes[index];
                // this is first and otherDataType last, so the candidate types come from
                // otherDataType's ordered list.
                DataType commonResult = FindCombinedDataTypeWithoutLossOfRange(new DataType[] { this, otherDataType });
                if (commonResult != DataType.Undefined)
                {
                    resultMap.Add(otherDataType, commonResult);
                }
            }
            return resultMap;
        }

        /// <summary>
        /// Gets a list of DataType specifying the order in which types should
        /// be displayed in the UI, typically in visible lists.
        /// </summary>
        [ApiVersion("2.0")]
        public static IList<DataType> AvailableDataTypes
        {
            get
            {
                // Returns a new list on every call, so callers may change it without affecting
                // anyone else; Undefined is not included.
                return new List<DataType> { DataType.String, DataType.Integer, DataType.Real, DataType.Currency, DataType.Date, DataType.Time, DataType.DateTime, DataType.TimeSpan, DataType.LongInteger, DataType.SingleReal, DataType.Boolean, DataType.Binary };
            }
        }

        /// <summary>
        /// The name of the data type.
        /// </summary>
        /// <seealso cref="FromName"/>
        [ApiVersion("2.0")]
        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// The default comparer of this DataType. See the other parameters for more alternative comparers.
        /// </summary>
        [ApiVersion("2.0")]
        public IComparer DefaultComparer
        {
            // Null until InitializeDefaultMetadata has run.
            get { return this.defaultComparer; }
        }

        /// <summary>
        /// The active formatter of this DataType.
        /// </summary>
        [ApiVersion("2.0")]
        public IDataFormatter Formatter
        {
            get { return this.formatter; }
        }

        /// <summary>
        /// The invariant formatter of this DataType.
        /// </summary>
        public DataFormatterBase InvariantFormatter
        {
            [ApiVersion("12.0.0")]
            get { return this.invariantFormatter; }
        }

        /// <summary>
        /// True if this type contains a numeric value (integer, floating point, decimal etc). If false, this data type represent non-numeric values.
        /// Boolean and DateTime values are not considered as numeric.
        /// </summary>
        [ApiVersion("2.0")]
        public bool IsNumeric
        {
            // Boolean, the time types and TimeSpan are excluded, although TryConvertToNumeric does
            // turn them into doubles.
            get { return this == DataType.Integer || this == DataType.Currency || this == DataType.Real || this == DataType.LongInteger || this == DataType.SingleReal; }
        }

        /// <summary>
        /// True if this type contains a time value, e.g. DateTime, Date, or Time. False for all other data types.
        /// </summary>
        [ApiVersion("2.0")]
        public bool IsTime
        {
            // TimeSpan is not included. TryConvertFromNumeric and ValidateFormatter use this
            // property to treat Date, Time and DateTime alike.
            get { return this == DataType.Date || this == DataType.Time || this == DataType.DateTime; }
        }

        /// <summary>
        /// True if the type are easily parsable by both Cxx and external code and GUI. Doesn't require special HandlerFactory to determine internal type or comparison presentation to user.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Undefined and Binary returns false.
        /// </para>
        /// </remarks>
        [ApiVersion("2.2.0")]
        public bool IsSimple
        {
            get { return this != DataType.Binary && this != DataType.Undefined; }
        }

        /// <summary>
        /// The maximum number of unique values that should be automatically indexed
        /// in the heat map when a new column of this type is created.
        /// </summary>
        [ApiVersion("2.0")]
        public int AutoIndexUniqueValueCount
        {
            // Returns -1 for String and Boolean and 1000 for every other type, Binary and
            // Undefined included.
            get
            {
                if (this == DataType.String || this == DataType.Boolean)
                {
                    return -1;
                }
                else
                {
                    return 1000;
                }
            }
        }

        /// <summary>
        /// Gets a default value that represent this types default value. Don't modify this object since it's immutable and only one instance exists per AppDomain
        /// </summary>
        [ApiVersion("2.0")]
        public object DefaultValue
        {
            // Delegates to NullValue, so a value type is boxed afresh on every read.
            get { return this.NullValue; }
        }

        /// <summary>
        /// NullValue
        /// </summary>
        [ApiVersion("2.0")]
        public object NullValue
        {
            // Checks run by reference: numeric types give zero of their own type, Boolean gives
            // false, and the three time types give zero ticks (DateTime.MinValue). TimeSpan gives
            // a zero TimeSpan, while String, Binary and Undefined give null.
            get
            {
                if (this == DataType.String)
                {
                    return null;
                }
                if (this == DataType.Real)
                {
                    return 0.0;
                }
                if (this == DataType.Integer)
                {
                    return (int)0;
                }
                if (this == DataType.DateTime)
                {
                    return new DateTime(0);
                }
                if (this == DataType.Date)
                {
                    return new DateTime(0);
                }
                if (this == DataType.Time)
                {
                    return new DateTime(0);
                }
                if (this == DataType.Currency)
                {
                    return 0.0m;
                }
                if (this == DataType.Boolean)
                {
                    return false;
                }
                if (this == DataType.Binary)
                {
                    return null;
                }
                if (this == DataType.LongInteger)
                {
                    return (long)0;
                }
                if (this == DataType.TimeSpan)
                {
                    return new TimeSpan(0);
                }
                if (this == DataType.SingleReal)
                {
                    return (float)0;
                }
                return null;
            }
        }

        /// <summary>
        /// Corresponding .NET type for all DataValue instances of this type.
        /// </summary>
        [ApiVersion("2.0")]
        public Type RepresentationType
        {
            // Date and Time share System.DateTime with DateTime, so this alone cannot tell them
            // apart. Undefined reaches the throw, which also makes Validate throw for Undefined.
            get
            {
                if (this == DataType.String)
                {
                    return typeof(string);
                }
                if (this == DataType.Real)
                {
                    return typeof(double);
                }
                if (this == DataType.Integer)
                {
                    return typeof(int);
                }
                if (this == DataType.DateTime)
                {
                    return typeof(System.DateTime);
                }
                if (this == DataType.Date)
                {
                    return typeof(System.DateTime);
                }
                if (this == DataType.Time)
                {
                    return typeof(System.DateTime);
                }
                if (this == DataType.Currency)
                {
                    return typeof(decimal);
                }
                if (this == DataType.Boolean)
                {
                    return typeof(bool);
                }
                if (this == DataType.Binary)
                {
                    return typeof(BinaryLargeObject);
                }
                if (this == DataType.LongInteger)
                {
                    return typeof(long);
                }
                if (this == DataType.TimeSpan)
                {
                    return typeof(TimeSpan);
                }
                if (this == DataType.SingleReal)
                {
                    return typeof(float);
                }
                throw new InvalidOperationException("Invalid data type.");
            }
        }

        internal static IList<DataType> AvailableDataTypesInDisplayOrder
        {
            get
            {
                // Differs from AvailableDataTypes: Boolean first, then the numeric types narrowest
                // first, then the time types, with Binary last. A new list is built on each call.
                return new List<DataType> { DataType.Boolean, DataType.String, DataType.Integer, DataType.LongInteger, DataType.SingleReal, DataType.Real, DataType.Currency, DataType.Date, DataType.Time, DataType.DateTime, DataType.TimeSpan, DataType.Binary};
            }
        }

        internal bool IsInteger
        {
            // Only the two whole-number types; Currency and the floating-point types are excluded.
            get { return this == DataType.Integer || this == DataType.LongInteger; }
        }

        /// <summary>
        /// Lookup the corresponding <see cref="DataType"/> from a <see cref="Type"/>.
        /// </summary>
        /// <param name="type">The type to search for. Same type as the return from the <see cref="DataType.RepresentationType"/>.</param>
        /// <returns>Type found or <see cref="Undefined"/>.</returns>
        [ApiVersion("2.0")]
        public static DataType FromImportType(System.Type type)
        {
            // Exact Type lookup with no base types or interfaces tried, so an unmapped type such
            // as uint returns Undefined. A null type makes the dictionary lookup throw
            // ArgumentNullException.
            DataType result;
            if (!ImportTypesConversion.TryGetValue(type, out result))
                return DataType.Undefined;
            else
                return result;
        }

        /// <summary>
        /// Converts from the External <see cref="ExternalDataType"/> to the internal <see cref="DataType"/>.
        /// </summary>
        /// <param name="type">the <see cref="ExternalDataType"/> to convert from.</param>
        /// <returns>The converted result as <see cref="DataType"/>.</returns>
        [ApiVersion("3.1.0")]
        public static DataType FromExternalDataType(ExternalDataType type)
        {
            return DataTypes.ToDataType(type);
        }

        /// <summary>
        /// Lookup the corresponding <see cref="DataType"/> from the given column in the <see cref="IDataReader"/> object. This method does consider if the column contains <see cref="DateTime"/> instead
        /// of the regular lookup who will return <see cref="DateTime"/> regardless of the contained data type.
        /// </summary>
        /// <param name="reader">A <see cref="IDataReader"/> object.</param>
        /// <param name="columnIndex">Column index to look on.</param>
        /// <returns>Return any of the internal value types as DataType or null if reader is closed.</returns>
        [ApiVersion("2.0")]
        public static DataType FromImportReaderColumn(IDataReader reader, int columnIndex)
        {
            // A closed reader gives null, not Undefined, so callers must handle both results.
            Robustness.ValidateArgumentNotNull("reader", reader);
            if (reader.IsClosed)
                return null;

            // The field type gives the first answer; the provider's type name is consulted only
            // when that type is mapped.
            DataType result = DataType.FromImportType(reader.GetFieldType(columnIndex));
            if (result != DataType.Undefined)
            {
                // For any mapped field type, a type name of exactly "Date" or "Time" (ordinal,
                // case-sensitive) replaces the result, and any other name keeps it. For example, a
                // DateTime field reported as "Time" returns Time.
                string columnName = reader.GetDataTypeName(columnIndex);
                if (columnName != null)
                {
                    // check if the column type is some specific DateTime column type.
                    // Use the GetDataTypeName() to get a string that represents the column type name (same as the engine). Then
                    // we don't have to care about the actual type (SqlDateTime, Timestamp etc.)
                    if (columnName.EqualsOrdinal("Date"))
                    {
                        result = DataType.Date;
                    }
                    else if (columnName.EqualsOrdinal("Time"))
                    {
                        result = DataType.Time;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the data type from its name.
        /// </summary>
        /// <param name="name">The name.</param>
        [ApiVersion("2.0")]
        public static DataType FromName(string name)
        {
            // Matches exact, case-sensitive names and includes "Undefined"; GetDataType is the
            // case-insensitive lookup.
            DataType result;
            if (TryGetFromName(name, out result))
                return result;
            // Reached only after the lookup fails, so the argument check costs nothing on the
            // success path; any name it lets through is reported as unrecognized.
            Robustness.ValidateArgumentNotNullOrEmptyStringAfterContractBlock("name", name);
            throw new ArgumentException("Unrecognized type name: " + name);
        }

        /// <summary>
        /// Attempts to convert the value into a double.
        /// </summary>
        /// Note that a round trip can be done using the ConvertFrom method.
        /// <param name="value">The value to convert.</param>
        /// <param name="numericValue">The numeric value of provided value.</param>
        [ApiVersion("2.0")]
        public static bool TryConvertToNumeric(object value, out double numericValue)
        {
            // Type tests run in order, and only the listed types convert; anything else, including
            // null and strings, ends with false and 0.0. A bool becomes 1.0 or 0.0, and DateTime
            // and TimeSpan become their tick counts, so one second is 10,000,000.
            try
            {
                if (value is double)
                {
                    numericValue = (double)value;
                    return true;
                }

                if (value is int || value is decimal || value is bool || value is long || value is float)
                {
                    // Long and decimal values beyond double precision are rounded to the nearest
                    // double here.
                    numericValue = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    return true;
                }

                if (value is System.DateTime)
                {
                    numericValue = Convert.ToDouble(((System.DateTime)value).Ticks, CultureInfo.InvariantCulture);
                    return true;
                }

                if (value is System.TimeSpan)
                {
                    numericValue = Convert.ToDouble(((System.TimeSpan)value).Ticks, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (InvalidCastException)
            {
            }

            numericValue = 0.0;
            return false;
        }

        /// <summary>
        /// Attempts to convert a double value into the specified type.
        /// </summary>
        /// Note that a round trip can be done using the ConvertTo method.
        /// <param name="numericValue">The numeric value of provided value.</param>
        /// <param name="value">The results of the conversion.</param>
        /// <param name="dataType">The type to convert to. Cannot be <see cref="Undefined"/>.</param>
        [ApiVersion("2.0")]
        public static bool TryConvertFromNumeric(double numericValue, out object value, DataType dataType)
        {
            // dataType must not be null. The checks below run in order, so Boolean, Currency and
            // the time types are decided before Real.
            Robustness.ValidateArgumentNotNull("dataType", dataType);
            try
            {
                if (dataType == Boolean)
                {
                    value = numericValue != 0.0;
                    return true;
                }
                if (dataType == DataType.Currency)
                {
                    value = Convert.ToDecimal(numericValue);
                    return true;
                }
                // All three time types build a full DateTime from the rounded tick count.
                // Convert.ToInt64 rounds to nearest with ties to even, so 2.5 ticks becomes 2. A
                // tick count outside the DateTime range throws ArgumentOutOfRangeException, which
                // the ArgumentException handler turns into false.
                if (dataType.IsTime)
                {
                    long ticks = Convert.ToInt64(numericValue);
                    value = new DateTime(ticks);
                    return true;
                }
                if (dataType == DataType.Real)
                {
                    value = numericValue;
                    return true;
                }
                else if (dataType == DataType.Integer)
                {
                    // Rounds like the tick conversion, so 2.5 gives 2 and 3.5 gives 4. NaN or
                    // values outside the int range raise OverflowException, and the method returns
                    // false.
                    value = Convert.ToInt32(numericValue);
                    return true;
                }
                else if (dataType == DataType.String)
                {
                    // Uses the current culture's double formatting, unlike the invariant
                    // conversions in TryConvertToNumeric, so 2.5 may come out as "2,5".
                    value = string.Empty + numericValue.ToString();
                    return true;
                }
                if (dataType == Binary)
                {
                    // Real's converter is asked to turn the double into a Binary value, and the
                    // method returns true with whatever it produces.
                    value = Real.Converter.ConvertValue(numericValue, null, null, Real, Binary);
                    return true;
                }
                if (dataType == DataType.LongInteger)
                {
                    value = Convert.ToInt64(numericValue);
                    return true;
                }
                if (dataType == DataType.TimeSpan)
                {
                    long ticks = Convert.ToInt64(numericValue);
                    value = new TimeSpan(ticks);
                    return true;
                }
                if (dataType == DataType.SingleReal)
                {
                    // A narrowing cast that does not throw: values beyond the float range become
                    // infinity.
                    value = (float)numericValue;
                    return true;
                }
            }
            catch (InvalidCastException)
            {
            }
            catch (ArgumentException)
            {
            }
            catch (OverflowException)
            {
            }
            catch (FormatException)
            {
            }

            // Undefined, and any conversion that throws one of the caught exceptions, end here
            // with null and false.
            value = null;
            return false;
        }

        /// <summary>
        /// Gets the data type whose name matches the given name, ignoring case.
        /// </summary>
        /// <param name="name">The name of the data type.</param>
        /// <returns>The matching data type or <see cref="Undefined"/>.</returns>
        [ApiVersion("2.0")]
        public static DataType GetDataType(string name)
        {
            // Case-insensitive, and never matches "Undefined" by name; any unmatched name, null
            // included, leaves Undefined. Names are compared whole, so the order of the tests
            // affects only speed.
            DataType result = DataType.Undefined;

            //Check most common importtypes conversion first
            if (DataType.Date.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                result = DataType.Date;
            }
            else if (DataType.DateTime.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                result = DataType.DateTime;
            }
            else if (DataType.Currency.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                result = DataType.Currency;
            }
            else if (DataType.Integer.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                result = DataType.Integer;
            }
            else if (DataType.Real.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                result = DataType.Real;
            }
            else if (DataType.String.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                result = DataType.String;
            }
            else if (DataType.Time.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                result = DataType.Time;
            }
            else if (DataType.Binary.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                result = DataType.Binary;
            }
            else if (DataType.LongInteger.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                result = DataType.LongInteger;
            }
            else if (DataType.Boolean.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                result = DataType.Boolean;
            }
            else if (DataType.TimeSpan.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                result = DataType.TimeSpan;
            }
            else if (DataType.SingleReal.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                result = DataType.SingleReal;
            }
            return result;
        }

        /// <summary>
        /// Creates a list of the data type. The list is IPageableList if the type is pageable, otherwise the list is List{DataType}(size).
        /// Primitive items are default initialized as new List{DataType}(size).
        /// </summary>
        /// <param name="size">Size/Count of the List.</param>
        /// <returns>The list.</returns>
        [ApiVersion("2.0")]
        [Obsolete("Use PageableList instead")]
        public IList CreateList(int size)
        {
            // Each defined type gets a buffer builder of its representation type, with Date and
            // Time sharing DateTime's. String is the only one given an explicit null default, and
            // Undefined reaches the throw.
            if (this == DataType.String)
            {
                return new DataBufferBuilder<string>(size, (string)null, true);
            }

            if (this == DataType.Real)
            {
                return new DataBufferBuilder<double>(size);
            }

            if (this == DataType.Integer)
            {
                return new DataBufferBuilder<int>(size);
            }

            if (this == DataType.DateTime || this == Date || this == Time)
            {
                return new DataBufferBuilder<DateTime>(size);
            }

            if (this == DataType.Currency)
            {
                return new DataBufferBuilder<decimal>(size);
            }

            if (this == DataType.Boolean)
            {
                return new DataBufferBuilder<bool>(size);
            }

            if (this == DataType.Binary)
            {
                return new DataBufferBuilder<BinaryLargeObject>(size);
            }

            if (this == DataType.LongInteger)
            {
                return new DataBufferBuilder<long>(size);
            }

            if (this == DataType.SingleReal)
            {
                return new DataBufferBuilder<float>(size);
            }

            if (this == DataType.TimeSpan)
            {
                return new DataBufferBuilder<System.TimeSpan>(size);
            }

            throw new InvalidOperationException("Invalid data type.");
        }

        /// <summary>
        /// Validate if the type can be converted to null or 0 from type 'this'.
        /// Use case: Converting strings to numeric, trying to convert DateTime to null or having an invalid value.
        /// This does not tell if the value is a valid type since it can still not be able to convert to a type regardless if it's null or not.
        /// Only support major most logical overloads no strange reversed combinations like 'String' from 'DateTime'.
        /// </summary>
        /// <param name="value">The value of type 'this' as <see cref="RepresentationType"/>.</param>
        /// <param name="error">OUT: The error string that explains the failure.</param>
        /// <returns>True if null == ConvertFrom(value, this, this)</returns>
        [ApiVersion("2.0")]
        public bool Validate(object value, out string error)
        {
            // value must not be null, and its runtime type must equal RepresentationType exactly.
            // So an int given to Real never reaches the validator, and for Undefined the
            // RepresentationType read throws.
            Robustness.ValidateArgumentNotNull("value", value);

            if (value.GetType() != this.RepresentationType)
            {
                // A type mismatch fails with an empty error text rather than a message.
                error = string.Empty;
                return false;
            }

            return this.validator.Validate(value, out error);
        }

        /// <summary>
        /// Create a formatter which is the canonical default formatting for the active user's user interface culture. Use this method if only
        /// want to create a new formatter who doesn't reflect future changes to UserInterfaceCulture setting.
        /// </summary>
        /// <returns>A new instance of <see cref="DataFormatterBase"/>.</returns>
        /// <remarks>
        /// <para>
        /// Please note that the formatter is not necessarily the correct formatter to use for any specific column.
        /// Use <see cref="DataType.CreateCultureSpecificFormatter(string)"/> to get a formatter with a specified culture.
        /// Use the <see cref="DataColumnProperties.Format"/> that can be retrieved from a <see cref="DataPropertyClass.Format"/>
        /// to get a correct formatter on column level.</para>
        /// </remarks>
        [ApiVersion("3.0.0")]
        public IDataFormatter CreateLocalizedFormatter()
        {
            // Hands out a clone rather than the shared formatter this instance holds.
            return (IDataFormatter)this.formatter.Clone();
        }

        /// <summary>
        /// Create a formatter with a specified culture.
        /// </summary>
        /// <param name="cultureInfo">The CultureInfo.</param>
        /// <returns>A new instance of <see cref="DataFormatterBase"/>.</returns>
        [ApiVersion("3.0.0")]
        [Obsolete("Use CreateCultureSpecificFormatter(string) instead.")]
        public IDataFormatter CreateCultureSpecificFormatter(CultureInfo cultureInfo)
        {
            // A null cultureInfo passes a null name through.
            return CreateCultureSpecificFormatter(cultureInfo?.Name);
        }

        /// <summary>
        /// Create a formatter with a specified culture name.
        /// </summary>
        /// <param name="cultureName">The culture name or empty string/null for invariant culture like CultureInfo.InvariantCulture.</param>
        /// <returns>A new instance of <see cref="DataFormatterBase"/>.</returns>
        [ApiVersion("12.0.0")]
        public DataFormatterBase CreateCultureSpecificFormatter(string cultureName)
        {
            // The culture is set on the clone, not on the formatter held by this DataType.
            var returnValue = (DataFormatterBase)((DataFormatterBase)Formatter).Clone();
            returnValue.CultureName = cultureName;
            return returnValue;
        }

        [ApiVersion("2.0")]
        public object GetRealObject(StreamingContext context)
        {
            // .NET serialization calls this after deserializing a DataType and substitutes the
            // returned object, so callers only ever see the static instances and reference
            // comparisons keep working. The deserialized copy carries only name, since every other
            // instance field is NonSerialized; an unknown name yields Undefined.
            if (this.name == DataType.String.name)
            {
                return DataType.String;
            }
            if (this.name == DataType.Real.name)
            {
                return DataType.Real;
            }
            if (this.name == DataType.Integer.name)
            {
                return DataType.Integer;
            }
            if (this.name == DataType.DateTime.name)
            {
                return DataType.DateTime;
            }
            if (this.name == DataType.Date.name)
            {
                return DataType.Date;
            }
            if (this.name == DataType.Time.name)
            {
                return DataType.Time;
            }
            if (this.name == DataType.Currency.name)
            {
                return DataType.Currency;
            }
            if (this.name == DataType.Boolean.name)
            {
                return DataType.Boolean;
            }
            if (this.name == DataType.Binary.name)
            {
                return DataType.Binary;
            }
            if (this.name == DataType.LongInteger.name)
            {
                return DataType.LongInteger;
            }
            if (this.name == DataType.TimeSpan.name)
            {
                return DataType.TimeSpan;
            }
            if (this.name == DataType.SingleReal.name)
            {
                return DataType.SingleReal;
            }

            return DataType.Undefined;
        }

        /// <summary>
        /// Create a formatter which is the canonical default formatting for the active user's user interface culture. Use this method if only
        /// want to create a new formatter who doesn't reflect future changes to UserInterfaceCulture setting.
        /// </summary>
        /// <returns>A new instance of <see cref="DataFormatterBase"/>.</returns>
        /// <remarks>
        /// Please note that the formatter is not necessarily the correct formatter to use for any specific column. Use the <see cref="DataPropertyClass.Format"/>
        /// on column level to get a correct formatter.
        /// </remarks>
        [ApiVersion("2.0")]
        [Obsolete("Use CreateLocalizedFormatter() instead.")]
        public IDataFormatter CreateFormatter()
        {
            return CreateLocalizedFormatter();
        }

        /// <summary>
        /// Create a formatter with a specified culture.
        /// </summary>
        /// <param name="cultureInfo">The CultureInfo.</param>
        /// <returns>A new instance of <see cref="DataFormatterBase"/>.</returns>
        [ApiVersion("2.0")]
        [Obsolete("Use CreateCultureSpecificFormatter(string) instead.")]
        public IDataFormatter CreateFormatter(CultureInfo cultureInfo)
        {
            // Unlike CreateCultureSpecificFormatter, this sets CultureInfo rather than CultureName
            // on the clone.
            var returnValue = (DataFormatterBase)((DataFormatterBase)Formatter).Clone();
            returnValue.CultureInfo = cultureInfo;
            return returnValue;
        }

        /// <summary>
        /// Converts this data type to a human readable string.
        /// </summary>
        /// <returns>The data type converted to a human readable string</returns>
        [ApiVersion("2.0")]
        public override string ToString()
        {
            // Returns Name, so the text round-trips through FromName and TryGetFromName.
            return this.Name;
        }

        /// <summary>
        /// Converts from the Stdf to <see cref="DataType"/>
        /// </summary>
        /// <param name="stdfValueType">the <see cref="StdfValueType"/></param>
        /// <returns>A <see cref="DataType"/></returns>
        internal static DataType From(StdfValueType stdfValueType)
        {
            // Direct indexer: an unmapped value throws KeyNotFoundException instead of returning
            // Undefined.
            return fromStdfTypesConversion[stdfValueType];
        }

        /// <summary>
        /// Converts from a DataValueType to <see cref="DataType"/>
        /// </summary>
        /// <param name="dataValueType">the <see cref="DataValueType"/></param>
        /// <returns>A <see cref="DataType"/></returns>
        internal static DataType ToDataType(DataValueType dataValueType)
        {
            // Looks the value up in the inverted map; an unmapped value throws ArgumentException
            // naming its TypeId.
            Robustness.ValidateArgumentNotNull("dataValueType", dataValueType);
            DataType dataType;
            if (!fromDataValueTypesConversion.TryGetValue(dataValueType, out dataType))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Unknown type {0}", dataValueType.TypeId));
            }
            return dataType;
        }

        /// <summary>
        /// Find the smallest common paging type (unpivotation logic).
        /// </summary>
        /// <param name="inputTypes">The input types (can contain duplicates).</param>
        /// <returns>A DataType value.</returns>
        internal static DataType GetUnpivotResultType(IList<DataType> inputTypes)
        {
            // Intersects the CastsWithoutLossOfRange lists of all inputs and returns the first
            // survivor. For Integer then Currency, the lists are Integer, LongInteger, Currency,
            // SingleReal, Real and then Currency, Real, so the result is Currency. An empty input,
            // or inputs with no common type, give String, and duplicates leave the result
            // unchanged.
            IList<DataType> castResults = null;
            foreach (DataType inputType in inputTypes)
            {
                if (castResults == null)
                {
                    castResults = inputType.CastsWithoutLossOfRange;
                }
                else
                {
                    // Walks the current input's list and keeps entries already in castResults, so
                    // the survivors follow this input's order.
                    IList<DataType> intersectedList = new List<DataType>();
                    foreach (DataType type in inputType.CastsWithoutLossOfRange)
                    {
                        if (castResults.Contains(type))
                        {
                            intersectedList.Add(type);
                        }
                    }
                    castResults = intersectedList;
                }
            }
            if (castResults != null && castResults.Count > 0)
            {
                return castResults[0];
            }
            return DataType.String;
        }

        /// <summary>
        /// Find the smallest common paging type (older unpivotation logic).
        /// </summary>
        /// <param name="inputTypes">The input types (can contain duplicates).</param>
        /// <returns>A DataType value.</returns>
        internal static DataType GetPre50UnpivotResultType(IList<DataType> inputTypes)
        {
            // The same intersection over CastsWithoutPrecisionLoss, whose lists differ. Integer
            // with Real meets first at Real, while Real with LongInteger meets only at Currency.
            IList<DataType> castResults = null;
            foreach (DataType inputType in inputTypes)
            {
                if (castResults == null)
                {
                    castResults = inputType.CastsWithoutPrecisionLoss;
                }
                else
                {
                    IList<DataType> intersectedList = new List<DataType>();
                    foreach (DataType type in inputType.CastsWithoutPrecisionLoss)
                    {
                        if (castResults.Contains(type))
                        {
                            intersectedList.Add(type);
                        }
                    }
                    castResults = intersectedList;
                }
            }
            if (castResults != null && castResults.Count > 0)
            {
                return castResults[0];
            }
            return DataType.String;
        }

        /// <summary>
        /// Convert a <see cref="CxxDataType"/> value to a <see cref="DataType"/> value.
        /// </summary>
        /// <param name="valueType">The <see cref="CxxDataType"/> value to convert from.</param>
        /// <returns>A <see cref="DataType"/> value.</returns>
        internal static DataType ToDataType(CxxDataType valueType)
        {
            // Hand-written inverse of toCxxTypesConversion; any other CxxDataType value throws.
            switch (valueType)
            {
                case CxxDataType.Integer:
                    return DataType.Integer;
                case CxxDataType.Real:
                    return DataType.Real;
                case CxxDataType.String:
                    return DataType.String;
                case CxxDataType.Boolean:
                    return DataType.Boolean;
                case CxxDataType.LongInteger:
                    return DataType.LongInteger;
                case CxxDataType.SingleReal:
                    return DataType.SingleReal;
                case CxxDataType.Binary:
                    return DataType.Binary;
                case CxxDataType.Currency:
                    return DataType.Currency;
                case CxxDataType.Time:
                    return DataType.Time;
                case CxxDataType.DateTime:
                    return DataType.DateTime;
                case CxxDataType.Date:
                    return DataType.Date;
                case CxxDataType.TimeSpan:
                    return DataType.TimeSpan;
                default:
                    throw ExceptionHelper.InvalidOperation("Could not convert value type '{0}'.", valueType);
            }
        }

        /// <summary>
        /// Picks the first type in the last input's ordered cast list that every other input
        /// allows. A rejected candidate moves on to the next entry, and the scan restarts from the
        /// first input, because inputs already passed may not allow the new candidate. For Currency
        /// and SingleReal the list is SingleReal, Real; Currency rejects SingleReal and accepts
        /// Real. String with Integer exhausts Integer's list and returns Undefined.
        /// </summary>
        internal static DataType FindCombinedDataTypeWithoutLossOfRange(IList<DataType> dataTypes)
        {
            // An empty input returns Undefined; a single input returns itself, because the loop
            // body never runs.
            if (dataTypes.Count == 0)
            {
                return DataType.Undefined;
            }
            // Candidates come only from the last input's list, so that input's own type wins
            // whenever every other input allows it; Integer then Currency yields Currency.
            List<DataType> castList = dataTypes[dataTypes.Count - 1].orderedCastsWithoutLossOfRange;
            int castIndex = 0;
            DataType result = castList[castIndex];

            for (int index = 0; index < dataTypes.Count - 1; index++)
            {
                if (!dataTypes[index].allowedCastsWithoutLossOfRange.Contains(result))
                {
                    castIndex++;
                    if (castIndex >= castList.Count)
                    {
                        return DataType.Undefined;
                    }
                    result = castList[castIndex];
                    // Set to -1 so that the loop increment restarts the check at the first input.
                    index = -1;
                }
            }
            return result;
        }

        /// <summary>
        /// Exact, case-sensitive names via switch. A null name matches no case and returns false
        /// with null, whereas the overload below returns Undefined.
        /// </summary>
        internal static bool TryGetFromName(string name, out DataType dataType)
        {
            switch (name)
            {
                case "Real":
                    dataType = DataType.Real;
                    return true;
                case "Integer":
                    dataType = DataType.Integer;
                    return true;
                case "String":
                    dataType = DataType.String;
                    return true;
                case "Date":
                    dataType = DataType.Date;
                    return true;
                case "Time":
                    dataType = DataType.Time;
                    return true;
                case "DateTime":
                    dataType = DataType.DateTime;
                    return true;
                case "Currency":
                    dataType = DataType.Currency;
                    return true;
                case "Binary":
                    dataType = DataType.Binary;
                    return true;
                case "Boolean":
                    dataType = DataType.Boolean;
                    return true;
                case "LongInteger":
                    dataType = DataType.LongInteger;
                    return true;
                case "TimeSpan":
                    dataType = DataType.TimeSpan;
                    return true;
                case "SingleReal":
                    dataType = DataType.SingleReal;
                    return true;
                case "Undefined":
                    dataType = DataType.Undefined;
                    return true;
            }
            dataType = null;
            return false;
        }

        /// <summary>
        /// Covers the same names as GetDataType, but with the caller's comparison and a success
        /// flag. "Undefined" is not matched, so it returns false with Undefined.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static bool TryGetFromName(string name, StringComparison stringComparison, out DataType dataType)
        {
            //Check most common importtypes conversion first
            if (DataType.Date.Name.Equals(name, stringComparison))
            {
                dataType = DataType.Date;
            }
            else if (DataType.DateTime.Name.Equals(name, stringComparison))
            {
                dataType = DataType.DateTime;
            }
            else if (DataType.Currency.Name.Equals(name, stringComparison))
            {
                dataType = DataType.Currency;
            }
            else if (DataType.Integer.Name.Equals(name, stringComparison))
            {
                dataType = DataType.Integer;
            }
            else if (DataType.Real.Name.Equals(name, stringComparison))
            {
                dataType = DataType.Real;
            }
            else if (DataType.String.Name.Equals(name, stringComparison))
            {
                dataType = DataType.String;
            }
            else if (DataType.Time.Name.Equals(name, stringComparison))
            {
                dataType = DataType.Time;
            }
            else if (DataType.Binary.Name.Equals(name, stringComparison))
            {
                dataType = DataType.Binary;
            }
            else if (DataType.Boolean.Name.Equals(name, stringComparison))
            {
                dataType = DataType.Boolean;
            }
            else if (DataType.LongInteger.Name.Equals(name, stringComparison))
            {
                dataType = DataType.LongInteger;
            }
            else if (DataType.TimeSpan.Name.Equals(name, stringComparison))
            {
                dataType = DataType.TimeSpan;
            }
            else if (DataType.SingleReal.Name.Equals(name, stringComparison))
            {
                dataType = DataType.SingleReal;
            }
            else
            {
                dataType = DataType.Undefined;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Exact match over the ten representation types only. short, byte, Guid and byte[], which
        /// importTypesConversion maps, return Undefined here, as does null.
        /// </summary>
        internal static DataType ToDataType(Type type)
        {
            if (type == intType)
            {
                return DataType.Integer;
            }
            if (type == dateTimeType)
            {
                return DataType.DateTime;
            }
            if (type == doubleType)
            {
                return DataType.Real;
            }
            if (type == stringType)
            {
                return DataType.String;
            }
            if (type == decimalType)
            {
                return DataType.Currency;
            }
            if (type == boolType)
            {
                return DataType.Boolean;
            }
            if (type == binaryLargeObjectType)
            {
                return DataType.Binary;
            }
            if (type == longType)
            {
                return DataType.LongInteger;
            }
            if (type == timeSpanType)
            {
                return DataType.TimeSpan;
            }
            if (type == floatType)
            {
                return DataType.SingleReal;
            }
            return DataType.Undefined; 
        }

        /// <summary>
        /// A rough byte size chosen by the static type T, not the runtime value, so calling it with
        /// T as object throws. A string counts 4 plus 2 per character, so "abc" is 10; a null
        /// string or array counts 4.
        /// </summary>
        internal static int SizeOf<T>(T item)
        {
            Type type = typeof(T);
            if (type == stringType)
            {
                // Approximate the size of the string
                string itemString = item as string;
                return itemString == null ? 4 : 4 + (2 * (itemString.Length));
            }
            if (type == typeof(byte[]))
            {
                // Approximate the size of the array
                byte[] itemByteArray = item as byte[];
                // A byte array counts 4 plus one per element, so 100 bytes give 104.
                return itemByteArray == null ? 4 : 4 + itemByteArray.Length;
            }
            if (type == intType || type == typeof(uint))
            {
                return 4;
            }
            if (type == typeof(short))
            {
                return 2;
            }
            if (type == typeof(ushort))
            {
                return 2;
            }
            if (type == typeof(byte))
            {
                return 1;
            }
            // DateTime and TimeSpan both count as 8, as in SizeOfItems.
            if (type == typeof(DateTime) || type == timeSpanType)
            {
                return 8;
            }
            if (type == doubleType)
            {
                return 8;
            }
            if (type == decimalType)
            {
                return 16;
            }
            if (type == longType)
            {
                return 8;
            }
            if (type == boolType)
            {
                return 1;
            }
            if (type == binaryLargeObjectType)
            {
                // A fixed per-object figure taken from BinaryLargeObject, whatever the content
                // length.
                return BinaryLargeObject.SizeInMemory;
            }
            if (type == floatType)
            {
                return 4;
            }

            throw new InvalidOperationException("Invalid data type.");
        }

        /// <summary>
        /// Dispatches on the runtime type and calls the generic overload with the concrete type, so
        /// the table above applies. Null is tested last and counts 4; any unlisted type, a byte[]
        /// passed as object included, throws.
        /// </summary>
        internal static int SizeOf(object item)
        {
            string itemString = item as string;
            if (itemString != null)
            {
                // Overload resolution picks SizeOf<string>, since an exact generic match beats the
                // object parameter, so this call does not recurse into itself.
                return SizeOf(itemString);
            }
            if (item is int)
            {
                return SizeOf((int)item);
            }
            if (item is uint)
            {
                return SizeOf((uint)item);
            }
            if (item is short)
            {
                return SizeOf((short)item);
            }
            if (item is ushort)
            {
                return SizeOf((ushort)item);
            }
            if (item is byte)
            {
                return SizeOf((byte)item);
            }
            if (item is System.DateTime)
            {
                return SizeOf((System.DateTime)item);
            }
            if (item is System.TimeSpan)
            {
                return SizeOf((System.TimeSpan)item);
            }
            if (item is double)
            {
                return SizeOf((double)item);
            }
            if (item is decimal)
            {
                return SizeOf((decimal)item);
            }
            if (item is long)
            {
                return SizeOf((long)item);
            }
            if (item is bool)
            {
                return SizeOf((bool)item);
            }
            if (item is float)
            {
                return SizeOf((float)item);
            }

            BinaryLargeObject itemBinary = item as BinaryLargeObject;
            if (itemBinary != null)
            {
                return SizeOf(itemBinary);
            }
            if (item == null)
            {
                return 4;
            }

            throw new InvalidOperationException("Invalid data type.");
        }

        [DoNotUseOutsideAssembly]
        internal static int SizeOfItems<T>(ICollection<T> items)
        {
            // Sums per-item sizes for string and byte[], whose sizes vary, and otherwise
            // multiplies the count by a fixed size; three ints give 12. The figures match
            // SizeOf<T> for each type.
            Type type = typeof(T);

            if (type == stringType)
            {
                int byteSize = 0;
                foreach (T item in items)
                {
                    // Approximate the size of the string
                    string itemString = item as string;
                    byteSize += (itemString == null) ? 4 : (4 + (2 * (itemString.Length)));
                }
                return byteSize;
            }

            if (type == typeof(byte[]))
            {
                int byteSize = 0;
                foreach (T item in items)
                {

                    // Approximate the size of the array
                    byte[] itemByteArray = item as byte[];
                    byteSize += itemByteArray == null ? 4 : 4 + itemByteArray.Length;
                }
                return byteSize;
            }
            if (type == intType || type == typeof(uint))
                return 4 * items.Count;
            if (type == typeof(short))
                return 2 * items.Count;
            if (type == typeof(ushort))
                return 2 * items.Count;
            if (type == typeof(byte))
                return items.Count;
            if (type == dateTimeType || type == timeSpanType)
                return 8 * items.Count;
            if (type == doubleType)
                return 8 * items.Count;
            if (type == decimalType)
                return 16 * items.Count;
            if (type == longType)
                return 8 * items.Count;
            if (type == boolType)
                return items.Count;
            if (type == floatType)
                return 4 * items.Count;
            if (type == binaryLargeObjectType)
                return (items.Count * BinaryLargeObject.SizeInMemory);

            throw ExceptionHelper.InvalidOperation("Invalid data type.");
        }

        [DoNotUseOutsideAssembly]
        internal static bool HasFixedSize(Type type)
        {
            Robustness.ValidateArgumentNotNull("type", type);
            // True for value types and for BinaryLargeObject, whose size SizeOf counts as a
            // constant; strings and arrays vary in size.
            return type.IsValueType || type == binaryLargeObjectType;
        }

        internal static bool IsPageable(Type type)
        {
            Robustness.ValidateArgumentNotNull("type", type);

            // Currently the only Nonpageable type is BinaryLargeObject type. All other types are either primitive (pageable) value types or reference string types (pageable).
            if (type == binaryLargeObjectType)
            {
                return false;
            }
            return true;
        }

        [DoNotUseOutsideAssembly]
        internal static void InitializeDefaultMetadata(CxxSession session, IDataPropertyRegistry propertyRegistry)
        {
            // Fills the comparers that DefaultComparer returns. Each type gets a comparer over its
            // representation type, Date and Time included.
            String.defaultComparer = StringDataComparer.CreateDefault();
            DataType.Real.defaultComparer = new InlineDataComparer<double>(DataType.Real);
            DataType.Integer.defaultComparer = new InlineDataComparer<int>(DataType.Integer);
            DataType.DateTime.defaultComparer = new InlineDataComparer<System.DateTime>(DataType.DateTime);
            DataType.Date.defaultComparer = new InlineDataComparer<System.DateTime>(DataType.Date);
            DataType.Time.defaultComparer = new InlineDataComparer<System.DateTime>(DataType.Time);
            DataType.Currency.defaultComparer = new InlineDataComparer<decimal>(DataType.Currency);
            DataType.Boolean.defaultComparer = new InlineDataComparer<bool>(DataType.Boolean);
            DataType.Binary.defaultComparer = new InlineDataComparer<BinaryLargeObject>(DataType.Binary);
            DataType.LongInteger.defaultComparer = new InlineDataComparer<long>(DataType.LongInteger);
            DataType.TimeSpan.defaultComparer = new InlineDataComparer<System.TimeSpan>(DataType.TimeSpan);
            DataType.SingleReal.defaultComparer = new InlineDataComparer<float>(DataType.SingleReal);
            // Undefined gets the non-generic Comparer.Default, which orders values through their
            // own IComparable.
            DataType.Undefined.defaultComparer = Comparer.Default;

            ((MetadataStorage)session.MetaDataStorage).InitDefaults(propertyRegistry);
            // Every parse-order type, plus Undefined, which is not in that list, receives default
            // properties. So after this call DefaultProperties is set on all thirteen static
            // instances.
            foreach (DataType type in DataType.AvailableDataTypesInParseOrder)
            {
                type.defaultProperties = new ImmutableDataColumnProperties(DataColumnProperties.Create(type));
            }
            DataType.Undefined.defaultProperties = new ImmutableDataColumnProperties(DataColumnProperties.Create(DataType.Undefined));
        }

        internal void Accept(IDataTypeVisitor dataTypeVisitor)
        {
            // Dispatches by reference identity to the visitor method for this instance. All
            // thirteen static instances are covered, so the throw is reached only by an instance
            // that is none of them.
            if (this == DataType.String)
            {
                dataTypeVisitor.VisitString();
            }
            else if (this == DataType.Real)
            {
                dataTypeVisitor.VisitReal();
            }
            else if (this == DataType.Integer)
            {
                dataTypeVisitor.VisitInteger();
            }
            else if (this == DataType.DateTime)
            {
                dataTypeVisitor.VisitDateTime();
            }
            else if (this == DataType.Date)
            {
                dataTypeVisitor.VisitDate();
            }
            else if (this == DataType.Time)
            {
                dataTypeVisitor.VisitTime();
            }
            else if (this == DataType.Currency)
            {
                dataTypeVisitor.VisitCurrency();
            }
            else if (this == DataType.Boolean)
            {
                dataTypeVisitor.VisitBoolean();
            }
            else if (this == DataType.Binary)
            {
                dataTypeVisitor.VisitBinary();
            }
            else if (this == DataType.LongInteger)
            {
                dataTypeVisitor.VisitLongInteger();
            }
            else if (this == DataType.SingleReal)
            {
                dataTypeVisitor.VisitSingleReal();
            }
            else if (this == DataType.TimeSpan)
            {
                dataTypeVisitor.VisitTimeSpan();
            }
            else if (this == DataType.Undefined)
            {
                dataTypeVisitor.VisitUndefined();
            }
            else
            {
                throw ExceptionHelper.InvalidOperation("Invalid data type.");
            }
        }

        /// <summary>
        /// Default error message to be used on failing to parse from this type.
        /// </summary>
        internal string GetParseErrorMessage()
        {
            return GetParseErrorMessage(formatter);
        }

        /// <summary>
        /// Default error message to be used on failing to parse from this type.
        /// </summary>
        internal string GetParseErrorMessage(IDataFormatter formatter)
        {
            // Picks a sample value of this type, formats it with the given formatter, and inserts
            // it with the type name into the localized resource message. Binary and Undefined have
            // no sample and get an empty string. The time types use the current time, so their
            // message changes between calls.
            object exampleData = null;

            if (this.Equals(DataType.String))
            {
                exampleData = "Column1";
            }
            else if (this.Equals(DataType.Integer))
            {
                exampleData = 2;
            }
            else if (this.Equals(DataType.Real))
            {
                exampleData = 2.5;
            }
            else if (this.Equals(DataType.DateTime) || this.Equals(DataType.Date) || this.Equals(DataType.Time))
            {
                exampleData = System.DateTime.Now;
            }
            else if (this.Equals(DataType.Currency))
            {
                exampleData = (decimal)5;
            }
            else if (this.Equals(DataType.Boolean))
            {
                exampleData = true;
            }
            else if (this.Equals(DataType.TimeSpan))
            {
                // 5 days, 6 hours, 25 minutes, 10 seconds and 7 milliseconds.
                exampleData = new TimeSpan(5, 6, 25, 10, 7);
            }
            else if (this.Equals(DataType.SingleReal))
            {
                exampleData = 2.5f;
            }
            else if (this.Equals(DataType.LongInteger))
            {
                exampleData = (long)5;
            }

            return exampleData == null ? string.Empty : Localization.FormatInvariant(Properties.Resources.DataTypeParseErrorMessage, Name, formatter.Format(exampleData));
        }

        /// <summary>
        /// Specific types are checked first. IsNumeric then covers Integer, LongInteger,
        /// SingleReal, Real and Currency, and Binary and Undefined get null.
        /// </summary>
        internal FormattingTypes? GetFormattingType()
        {
            if (this == DataType.Date)
            {
                return FormattingTypes.Date;
            }

            if (this == DataType.Time)
            {
                return FormattingTypes.Time;
            }

            if (this == DataType.DateTime)
            {
                return FormattingTypes.DateTime;
            }

            if (this == DataType.String)
            {
                return FormattingTypes.Text;
            }

            if (this == DataType.TimeSpan)
            {
                return FormattingTypes.TimeSpan;
            }

            if (this == DataType.Boolean)
            {
                return FormattingTypes.Boolean;
            }

            if (this.IsNumeric)
            {
                return FormattingTypes.Number;
            }

            return null;
        }

        /// <summary>
        /// Same dispatch as Accept, returning the visitor's result.
        /// </summary>
        internal T Accept<T>(IDataTypeVisitor<T> dataTypeVisitor)
        {
            if (this == DataType.String)
            {
                return dataTypeVisitor.VisitString();
            }
            else if (this == DataType.Real)
            {
                return dataTypeVisitor.VisitReal();
            }
            else if (this == DataType.Integer)
            {
                return dataTypeVisitor.VisitInteger();
            }
            else if (this == DataType.DateTime)
            {
                return dataTypeVisitor.VisitDateTime();
            }
            else if (this == DataType.Date)
            {
                return dataTypeVisitor.VisitDate();
            }
            else if (this == DataType.Time)
            {
                return dataTypeVisitor.VisitTime();
            }
            else if (this == DataType.Currency)
            {
                return dataTypeVisitor.VisitCurrency();
            }
            else if (this == DataType.Boolean)
            {
                return dataTypeVisitor.VisitBoolean();
            }
            else if (this == DataType.Binary)
            {
                return dataTypeVisitor.VisitBinary();
            }
            else if (this == DataType.LongInteger)
            {
                return dataTypeVisitor.VisitLongInteger();
            }
            else if (this == DataType.SingleReal)
            {
                return dataTypeVisitor.VisitSingleReal();
            }
            else if (this == DataType.TimeSpan)
            {
                return dataTypeVisitor.VisitTimeSpan();
            }
            else if (this == DataType.Undefined)
            {
                return dataTypeVisitor.VisitUndefined();
            }
            throw ExceptionHelper.InvalidOperation("Invalid data type.");
        }

        /// <summary>
        /// Null always counts as convertible. Otherwise ToDataType maps the value's runtime type,
        /// and this type's converter is tried with both invariant formatters, with a null result
        /// meaning failure. A runtime type unknown to ToDataType, such as short, is passed in as
        /// Undefined.
        /// </summary>
        internal bool CanConvertValue(object value)
        {
            if (value == null)
            {
                return true;
            }

            var valueType = DataType.ToDataType(value.GetType());
            return Converter.ConvertValue(value, valueType.InvariantFormatter, this.InvariantFormatter) != null;
        }

        internal bool TryConvertValue(object value, out object convertedValue)
        {
            if (value == null)
            {
                convertedValue = null;
                return true;
            }

            var valueType = DataType.ToDataType(value.GetType());
            // The target type's converter does the work; convertedValue is null whenever false is
            // returned.
            convertedValue = Converter.ConvertValue(value, valueType.InvariantFormatter, this.InvariantFormatter);
            return convertedValue != null;
        }

        /// <summary>
        /// Unlike CreateList, returns a plain List holding exactly size elements, each set to
        /// DefaultValue, so Count equals size. Integer with size 3 gives 0, 0, 0, and String or
        /// Binary gives nulls. A negative size throws from the List constructor.
        /// </summary>
        internal IList CreateNonPagableList(int size)
        {
            IList result;

            if (this == DataType.String)
            {
                result = new List<string>(size);
            }
            else if (this == DataType.Real)
            {
                result = new List<double>(size);
            }
            else if (this == DataType.Integer)
            {
                result = new List<int>(size);
            }
            else if (this == DataType.DateTime || this == Date || this == Time)
            {
                result = new List<System.DateTime>(size);
            }
            else if (this == DataType.Currency)
            {
                result = new List<decimal>(size);
            }
            else if (this == DataType.Boolean)
            {
                result = new List<bool>(size);
            }
            else if (this == DataType.Binary)
            {
                result = new List<BinaryLargeObject>(size);
            }
            else if (this == DataType.LongInteger)
            {
                result = new List<long>(size);
            }
            else if (this == DataType.SingleReal)
            {
                result = new List<float>(size);
            }
            else if (this == DataType.TimeSpan)
            {
                result = new List<TimeSpan>(size);
            }
            else
            {
                throw new InvalidOperationException("Invalid data type.");
            }

            // The List constructor's argument is only a capacity, so this loop adds the elements.
            for (int i = 0; i < size; i++)
            {
                result.Add(this.DefaultValue);
            }
            return result;
        }

        [DoNotUseOutsideAssembly]
        internal void ValidateComparer(object comparer)
        {
            // The casts are the check: a comparer of the wrong element type throws
            // InvalidCastException, while null passes because casting null succeeds. Undefined
            // accepts any comparer.
            if (this == DataType.String)
            {
                IComparer<string> stringComparer = (IComparer<string>)comparer;
            }
            else if (this == DataType.Boolean)
            {
                IComparer<bool> booleanComparer = (IComparer<bool>)comparer;
            }
            else if (this == DataType.Real)
            {
                IComparer<double> doubleComparer = (IComparer<double>)comparer;
            }
            else if (this == DataType.Integer)
            {
                IComparer<int> intComparer = (IComparer<int>)comparer;
            }
            else if (this == DataType.DateTime || this == DataType.Date || this == DataType.Time)
            {
                IComparer<DateTime> dateTimeComparer = (IComparer<DateTime>)comparer;
            }
            else if (this == DataType.Currency)
            {
                IComparer<decimal> decimalComparer = (IComparer<decimal>)comparer;
            }
            else if (this == DataType.Binary)
            {
                IComparer<BinaryLargeObject> binaryComparer = (IComparer<BinaryLargeObject>)comparer;
            }
            else if (this == DataType.LongInteger)
            {
                IComparer<long> longComparer = (IComparer<long>)comparer;
            }
            else if (this == DataType.TimeSpan)
            {
                IComparer<System.TimeSpan> timeSpanComparer = (IComparer<System.TimeSpan>)comparer;
            }
            else if (this == DataType.SingleReal)
            {
                IComparer<float> singleComparer = (IComparer<float>)comparer;
            }
            else if (this != DataType.Undefined)
            {
                throw new InvalidOperationException("Invalid data type.");
            }
        }

        internal bool ValidateFormatter(IDataFormatter formatter)
        {
            // Tests run in order and the first match decides, so the specific formatter classes
            // come before the general NumberFormatter, which any numeric type accepts.
            // DatePartFormatter is accepted only for Integer and the time formatter for all three
            // time types; a formatter of any unlisted class is accepted for every type.
            if (formatter is StringFormatter)
            {
                return this == DataType.String;
            }
            if (formatter is BooleanFormatter)
            {
                return this == DataType.Boolean;
            }
            if (formatter is DatePartFormatter)
            {
                return this == DataType.Integer;
            }
            if (formatter is BinaryFormatter)
            {
                return this == DataType.Binary;
            }
            if (formatter is Elteno.Dxp.Data.Formatters.DateTimeFormatter)
            {
                return this.IsTime;
            }
            if (formatter is FloatNumberFormatter)
            {
                return this == DataType.SingleReal;
            }
            if (formatter is IntNumberFormatter)
            {
                return this == DataType.Integer;
            }
            if (formatter is LongIntNumberFormatter)
            {
                return this == DataType.LongInteger;
            }
            if (formatter is RealNumberFormatter)
            {
                return this == DataType.Real;
            }
            if (formatter is DecimalNumberFormatter)
            {
                return this == DataType.Currency;
            }
            if (formatter is Elteno.Dxp.Data.Formatters.NumberFormatter)
            {
                return this.IsNumeric;
            }
            if (formatter is TimeSpanFormatter)
            {
                return this == DataType.TimeSpan;
            }
            return true;
        }

        internal bool HasCommonDataTypeWithoutLossOfRange(DataType otherDataType)
        {
            // The first call on an instance builds its whole map.
            return datatypeToCommonWithoutLossOfRange.Value.ContainsKey(otherDataType);
        }

        internal bool TryGetCommonDataTypeWithoutLossOfRange(DataType otherDataType, out DataType common)
        {
            // common receives the cached FindCombinedDataTypeWithoutLossOfRange result; for
            // Integer and Currency it is Currency.
            return datatypeToCommonWithoutLossOfRange.Value.TryGetValue(otherDataType, out common);
        }

        internal IList<DataType> CastsWithoutLossOfRange
        {
            get
            {
                // Builds a fresh list on each call: this type (unless Undefined), then its
                // range-preserving targets. For every defined type the order matches the
                // constructor arguments used by FindCombinedDataTypeWithoutLossOfRange, so
                // changing one list without the other makes GetUnpivotResultType disagree with the
                // combination map.
                IList<DataType> cast = new List<DataType>(12);
                if (this != DataType.Undefined)
                {
                    cast.Add(this);
                }
                this.AddCastsWithoutRangeLossExceptSelf(cast);
                return cast;
            }
        }

        internal IList<DataType> CastsWithoutPrecisionLoss
        {
            get
            {
                // Same shape with the precision-based targets; GetPre50UnpivotResultType
                // intersects these lists.
                IList<DataType> cast = new List<DataType>(12);
                if (this != DataType.Undefined)
                {
                    cast.Add(this);
                }
                this.AddCastsWithoutPrecisionLossExceptSelf(cast);
                return cast;
            }
        }

        [DoNotUseOutsideAssembly]
        internal IList<DataType> CastsWithoutPrecisionLossExceptSelf
        {
            get
            {
                List<DataType> cast = new List<DataType>(12);
                this.AddCastsWithoutPrecisionLossExceptSelf(cast);
                return cast;
            }
        }

        internal IList<DataType> ConvertsToWithoutPrecisionLoss
        {
            get
            {
                // Lists the types this one converts to, rather than widens to: Real gives Real,
                // Integer, SingleReal, and String gives every defined type.
                IList<DataType> cast = new List<DataType>(12);
                if (this != DataType.Undefined)
                {
                    cast.Add(this);
                }
                this.AddConvertsToWithoutPrecisionLoss(cast);
                return cast;
            }
        }

        internal StdfValueType StdfValueType
        {
            get
            {
                // Undefined is not a key in the map, so it is rejected with its own message
                // instead of a KeyNotFoundException.
                if (this == DataType.Undefined)
                {
                    throw ExceptionHelper.Argument("Cannot map DataType.Undefined to a StdfValueType");
                }

                return toStdfTypesConversion[this];
            }
        }

        [DoNotUseOutsideAssembly]
        internal DataValueType DataValueType
        {
            get
            {
                // Same guard as StdfValueType, here for the DataValueType map.
                if (this == DataType.Undefined)
                {
                    throw ExceptionHelper.Argument("Cannot map DataType.Undefined to a DataValueType");
                }

                return toDataValueTypesConversion[this];
            }
        }

        [DoNotUseOutsideAssembly]
        internal CxxDataType CxxDataType
        {
            get
            {
                // Same guard, for the CxxDataType map.
                if (this == DataType.Undefined)
                {
                    throw ExceptionHelper.Argument("Cannot map DataType.Undefined to a CxxDataType");
                }

                return toCxxTypesConversion[this];
            }
        }

        internal CalculationType CalculationType
        {
            get
            {
                // The first read creates the value through
                // CalculationType.CreateColumnTypeInternal. Lazy's default mode creates it once
                // even under concurrent reads, and later reads return the same object.
                return this.calculationType.Value;
            }
        }

        internal CalculationType MultipleArgumentsCalculationType
        {
            get
            {
                return this.multipleArgumentsCalculationType.Value;
            }
        }

        [DoNotUseOutsideAssembly]
        internal IValidator<T> GetNonDefaultValidator<T>()
        {
            // Returns null when this type uses the plain DefaultValidator<T>, and for Undefined,
            // whose validator is null. Otherwise it casts, which throws InvalidCastException if T
            // does not match the validator.
            if (this.validator is DefaultValidator<T>) 
                return null;
            else
                return (IValidator<T>)this.validator;
        }

        internal IConverter Converter
        {
            get
            {
                return this.converter;
            }
        }

        [DoNotUseOutsideAssembly]
        internal static Dictionary<Type, DataType> ImportTypesConversion
        {
            get
            {
                // Returns the shared dictionary itself, not a copy.
                return importTypesConversion;
            }
        }

        internal ImmutableDataColumnProperties DefaultProperties
        {
            get { return this.defaultProperties; }
        }

        internal static IList<DataType> AvailableDataTypesInParseOrder
        {
            get
            {
                // Returns the shared static list, not a copy, unlike AvailableDataTypes, so
                // changes made through it affect every caller.
                return parseOrder;
            }
        }

        internal bool EqualsDefaultFormatter(IDataFormatter formatter)
        {
            // A reference match short-circuits. Otherwise the static object.Equals is used, which
            // returns false without throwing when only one side is null.
            return (object.ReferenceEquals(formatter, this.Formatter) ||
                    object.Equals(formatter, this.Formatter));
        }

        private void AddCastsWithoutPrecisionLossExceptSelf(IList<DataType> cast)
        {
            // String widens to nothing beyond itself. Undefined lists every defined type except
            // itself, so in an intersection it removes no defined type.
            if (this != DataType.String)
            {
                if (this == DataType.Real)
                {
                    cast.Add(DataType.Currency);
                }
                else if (this == DataType.Integer)
                {
                    // Integer lists Real before LongInteger here, while the range-based list puts
                    // LongInteger first; this order decides the result of
                    // GetPre50UnpivotResultType.
                    cast.Add(DataType.Real);
                    cast.Add(DataType.LongInteger);
                    cast.Add(DataType.Currency);
                }
                else if (this == DataType.DateTime)
                {
                    // legal list empty
                }
                else if (this == DataType.Date)
                {
                    cast.Add(DataType.DateTime);
                }
                else if (this == DataType.Time)
                {
                    cast.Add(DataType.DateTime);
                }
                else if (this == DataType.Currency)
                {
                    // legal list empty
                }
                else if (this == DataType.Boolean)
                {
                    // legal list empty
                }
                else if (this == DataType.Binary)
                {
                    // legal list empty
                }
                else if (this == DataType.LongInteger)
                {
                    cast.Add(DataType.Currency);
                }
                else if (this == DataType.TimeSpan)
                {
                    // legal list empty
                }
                else if (this == DataType.SingleReal)
                {
                    cast.Add(DataType.Real);
                    cast.Add(DataType.Currency);
                }
                else if (this == DataType.Undefined)
                {
                    cast.Add(DataType.Integer);
                    cast.Add(DataType.Real);
                    cast.Add(DataType.String);
                    cast.Add(DataType.Currency);
                    cast.Add(DataType.DateTime);
                    cast.Add(DataType.Date);
                    cast.Add(DataType.Time);
                    cast.Add(DataType.Boolean);
                    cast.Add(DataType.Binary);
                    cast.Add(DataType.LongInteger);
                    cast.Add(DataType.TimeSpan);
                    cast.Add(DataType.SingleReal);
                }
            }
        }

        private void AddCastsWithoutRangeLossExceptSelf(IList<DataType> cast)
        {
            // Real and String get no extra targets. Integer's list runs LongInteger, Currency,
            // SingleReal, Real, so the narrowest range-preserving target comes first.
            if (this != DataType.String)
            {
                if (this != DataType.Real)
                {
                    if (this == DataType.Integer)
                    {
                        cast.Add(DataType.LongInteger);
                        cast.Add(DataType.Currency);
                        cast.Add(DataType.SingleReal);
                        cast.Add(DataType.Real);
                    }
                    else if (this == DataType.DateTime)
                    {
                        // legal list empty
                    }
                    else if (this == DataType.Date)
                    {
                        cast.Add(DataType.DateTime);
                    }
                    else if (this == DataType.Time)
                    {
                        cast.Add(DataType.DateTime);
                    }
                    else if (this == DataType.Currency)
                    {
                        cast.Add(DataType.Real);
                    }
                    else if (this == DataType.Boolean)
                    {
                        // legal list empty
                    }
                    else if (this == DataType.Binary)
                    {
                        // legal list empty
                    }
                    else if (this == DataType.LongInteger)
                    {
                        cast.Add(DataType.Currency);
                        cast.Add(DataType.SingleReal);
                        cast.Add(DataType.Real);
                    }
                    else if (this == DataType.TimeSpan)
                    {
                        // legal list empty
                    }
                    else if (this == DataType.SingleReal)
                    {
                        cast.Add(DataType.Real);
                    }
                    else if (this == DataType.Undefined)
                    {
                        cast.Add(DataType.Integer);
                        cast.Add(DataType.Real);
                        cast.Add(DataType.String);
                        cast.Add(DataType.Currency);
                        cast.Add(DataType.DateTime);
                        cast.Add(DataType.Date);
                        cast.Add(DataType.Time);
                        cast.Add(DataType.Boolean);
                        cast.Add(DataType.Binary);
                        cast.Add(DataType.LongInteger);
                        cast.Add(DataType.TimeSpan);
                        cast.Add(DataType.SingleReal);
                    }
                }
            }
        }

        private void AddConvertsToWithoutPrecisionLoss(IList<DataType> cast)
        {
            // String is listed as converting to every other defined type, Real to Integer and
            // SingleReal, and DateTime to Date and Time. Currency converts to Real, Integer,
            // LongInteger and SingleReal, LongInteger to Integer, and the remaining types to
            // nothing extra.
            if (this == DataType.String)
            {
                cast.Add(DataType.Integer);
                cast.Add(DataType.Real);
                cast.Add(DataType.Currency);
                cast.Add(DataType.DateTime);
                cast.Add(DataType.Date);
                cast.Add(DataType.Time);
                cast.Add(DataType.Boolean);
                cast.Add(DataType.Binary);
                cast.Add(DataType.LongInteger);
                cast.Add(DataType.TimeSpan);
                cast.Add(DataType.SingleReal);
            }
            else if (this == DataType.Real)
            {
                cast.Add(DataType.Integer);
                cast.Add(DataType.SingleReal);
            }
            else if (this == DataType.Integer)
            {
                // legal list empty
            }
            else if (this == DataType.DateTime)
            {
                cast.Add(DataType.Date);
                cast.Add(DataType.Time);
            }
            else if (this == DataType.Date)
            {
                // legal list empty
            }
            else if (this == DataType.Time)
            {
                // legal list empty
            }
            else if (this == DataType.Currency)
            {
                cast.Add(DataType.Real);
                cast.Add(DataType.Integer);
                cast.Add(DataType.LongInteger);
                cast.Add(DataType.SingleReal);
            }
            else if (this == DataType.Boolean)
            {
                // legal list empty
            }
            else if (this == DataType.Binary)
            {
                // legal list empty
            }
            else if (this == DataType.LongInteger)
            {
                cast.Add(DataType.Integer);
            }
            else if (this == DataType.TimeSpan)
            {
                // legal list empty
            }
            else if (this == DataType.SingleReal)
            {
                // legal list empty
            }
            else if (this == DataType.Undefined)
            {
                // legal list empty
            }
        }
    }
}
