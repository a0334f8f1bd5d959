/*
 * Defines a closed set of fourteen shared parameter-type instances. Three wrap document objects
 * (visualization, page, data table) and have no data type. The other eleven each wrap one DataType
 * and take their name and display name from it. The public static properties hand out these
 * singletons, so instances can be compared by reference. GetAllInstances enumerates them, and two
 * tables built from it at type initialization map a type name to its instance and record which CLR
 * types represent supported data types. GetInstancesSupportedFor narrows the set per script
 * language.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Scripting
{
    /// <summary>
    /// Represents the type of a <see cref="ScriptParameter"/>.
    /// </summary>
    [NotPersisted]
    [ApiVersion("3.3.0")]
    public sealed class ScriptParameterType
    {
        /// <summary>
        /// Null for the three object-wrapping types; set only by the DataType constructor.
        /// </summary>
        private readonly DataType dataType;
        private readonly string name;
        private readonly string displayName;

        /// <summary>
        /// Used directly only for the three object-wrapping types; their dataType stays null, which
        /// is how BuildSupportedDataTypeParameterTypes and readers of DataType tell them apart.
        /// </summary>
        private ScriptParameterType(string name, string displayName)
        {
            this.name = name;
            this.displayName = displayName;
        }

        /// <summary>
        /// Name and display name both take the data type's Name, and that name is also the key
        /// under which GetInstance finds this instance.
        /// </summary>
        private ScriptParameterType(DataType dataType)
            : this(dataType.Name, dataType.Name)
        {
            this.dataType = dataType;
        }

        /// <summary>
        /// True or false.
        /// </summary>
        [ApiVersion("3.3.0")]
        public static ScriptParameterType Boolean => BooleanSingleton;

        /// <summary>
        /// Number with arbitrary number of decimals, locale-specific format.
        /// </summary>
        [ApiVersion("3.3.0")]
        public static ScriptParameterType Currency => CurrencySingleton;

        /// <summary>
        /// Wraps a single data table.
        /// </summary>
        [ApiVersion("3.3.0")]
        public static ScriptParameterType DataTable => DataTableSingleton;

        /// <summary>
        /// A date, in <code>yyyy-MM-dd</code> format.
        /// </summary>
        [ApiVersion("3.3.0")]
        // ReSharper disable once InconsistentNaming
        public static ScriptParameterType Date => DateSingleton;

        /// <summary>
        /// A date and time, in <code>yyyy-MM-ddTHH:mm:ss:.SSS</code> format.
        /// </summary>
        [ApiVersion("3.3.0")]
        public static ScriptParameterType DateTime => DateTimeSingleton;

        /// <summary>
        /// Integer.
        /// </summary>
        [ApiVersion("3.3.0")]
        public static ScriptParameterType Integer => IntegerSingleton;

        /// <summary>
        /// Integer (64-bit).
        /// </summary>
        [ApiVersion("3.3.0")]
        public static ScriptParameterType LongInteger => LongIntegerSingleton;

        /// <summary>
        /// Wraps a analysis page.
        /// </summary>
        [ApiVersion("3.3.0")]
        public static ScriptParameterType Page => PageSingleton;

        /// <summary>
        /// Number with arbitrary number of decimals.
        /// </summary>
        [ApiVersion("3.3.0")]
        public static ScriptParameterType Real => RealSingleton;

        /// <summary>
        /// Number with arbitrary number of decimals (single precision).
        /// </summary>
        [ApiVersion("3.3.0")]
        public static ScriptParameterType SingleReal => SingleRealSingleton;

        /// <summary>
        /// Text.
        /// </summary>
        [ApiVersion("3.3.0")]
        public static ScriptParameterType String => StringSingleton;

        /// <summary>
        /// A time, in <code>HH:mm:ss.SSS</code> format.
        /// </summary>
        [ApiVersion("3.3.0")]
        public static ScriptParameterType Time => TimeSingleton;

        /// <summary>
        /// A time-span, in <code>dd.HH:mm:ss.SSS</code> format. The <code>dd</code> is optional. There
        /// must be single leading character prefix, <code>-</code> if the time-span is negative.
        /// </summary>
        [ApiVersion("3.3.0")]
        public static ScriptParameterType TimeSpan => TimeSpanSingleton;

        /// <summary>
        /// Wraps a visualization.
        /// </summary>
        [ApiVersion("3.3.0")]
        public static ScriptParameterType Visualization => VisualizationSingleton;

        #region Public properties.

        /// <summary>
        /// Gets the data type. This is only valid for parameters of types defined in <see cref="DataType.AvailableDataTypes"/>,
        /// for other types null will be returned.
        /// </summary>
        [ApiVersion("3.3.0")]
        public DataType DataType => dataType;

        /// <summary>
        /// The name of the parameter type.
        /// </summary>
        [ApiVersion("3.3.0")]
        public string Name => name;

        /// <summary>
        /// The display name of this parameter type.
        /// </summary>
        [UsedImplicitly]
        public string DisplayName
        {
            [ApiVersion("5.5.0")]
            get { return displayName; }
        }

        #endregion Public properties.

        /// <summary>
        /// Yields the three object-wrapping types first, then one singleton per entry of
        /// DataType.AvailableDataTypes, in that list's order and matched by reference. An available
        /// data type with no matching singleton is skipped, and a singleton whose data type is not
        /// available is never yielded.
        /// </summary>
        internal static IEnumerable<ScriptParameterType> GetAllInstances()
        {
            yield return VisualizationSingleton;
            yield return PageSingleton;
            yield return DataTableSingleton;

            // AvailableDataTypes is read on every enumeration, but the two lookup tables capture
            // what it held only once, at type initialization.
            foreach (DataType dataType in DataType.AvailableDataTypes)
            {
                if (ReferenceEquals(dataType, StringSingleton.DataType))
                {
                    yield return StringSingleton;
                }
                else if (ReferenceEquals(dataType, IntegerSingleton.DataType))
                {
                    yield return IntegerSingleton;
                }
                else if (ReferenceEquals(dataType, LongIntegerSingleton.DataType))
                {
                    yield return LongIntegerSingleton;
                }
                else if (ReferenceEquals(dataType, RealSingleton.DataType))
                {
                    yield return RealSingleton;
                }
                else if (ReferenceEquals(dataType, SingleRealSingleton.DataType))
                {
                    yield return SingleRealSingleton;
                }
                else if (ReferenceEquals(dataType, CurrencySingleton.DataType))
                {
                    yield return CurrencySingleton;
                }
                else if (ReferenceEquals(dataType, TimeSingleton.DataType))
                {
                    yield return TimeSingleton;
                }
                else if (ReferenceEquals(dataType, TimeSpanSingleton.DataType))
                {
                    yield return TimeSpanSingleton;
                }
                else if (ReferenceEquals(dataType, DateSingleton.DataType))
                {
                    yield return DateSingleton;
                }
                else if (ReferenceEquals(dataType, DateTimeSingleton.DataType))
                {
                    yield return DateTimeSingleton;
                }
                else if (ReferenceEquals(dataType, BooleanSingleton.DataType))
                {
                    yield return BooleanSingleton;
                }
            }
        }

        internal static IEnumerable<ScriptParameterType> GetInstancesSupportedFor(ScriptLanguage scriptLanguage)
        {
            // JavaScript gets only String; every other language gets the full GetAllInstances set.
            if (scriptLanguage.Equals(ScriptLanguage.JavaScript))
            {
                // The public String property returns the same instance as StringSingleton.
                yield return String;
            }
            else
            {
                foreach (ScriptParameterType scriptParameterType in GetAllInstances())
                {
                    yield return scriptParameterType;
                }
            }
        }

        [DoNotUseOutsideAssembly]
        internal static ScriptParameterType GetInstance(string typeName)
        {
            // Unknown names, including the name of a data type that was not available at
            // initialization, fall back to String rather than failing; a null typeName makes
            // Dictionary.TryGetValue throw.
            if (typeNameToSingletonInstance.TryGetValue(typeName, out var instance))
            {
                return instance;
            }

            return ScriptParameterType.StringSingleton;
        }

        [DoNotUseOutsideAssembly]
        internal static bool IsSupported(Type type)
        {
            // Checks against the representation types gathered once at initialization, so a type
            // counts as supported only if it represents one of the data-type-backed singletons.
            return supportedDataTypeParameterTypes.Contains(type);
        }

        #region Singletons.

        /// <summary>
        /// These fields must stay above supportedDataTypeParameterTypes and
        /// typeNameToSingletonInstance. Static initializers run in textual order, and the builders
        /// below call GetAllInstances, which would see null singletons if these fields were
        /// declared after them.
        /// </summary>
        private static readonly ScriptParameterType BooleanSingleton = new ScriptParameterType(DataType.Boolean);

        private static readonly ScriptParameterType CurrencySingleton = new ScriptParameterType(DataType.Currency);

        private static readonly ScriptParameterType DataTableSingleton = new ScriptParameterType("DataTable", Resources.ScriptParameterTypeDataTable);

        // ReSharper disable once InconsistentNaming
        private static readonly ScriptParameterType DateSingleton = new ScriptParameterType(DataType.Date);

        private static readonly ScriptParameterType DateTimeSingleton = new ScriptParameterType(DataType.DateTime);

        private static readonly ScriptParameterType IntegerSingleton = new ScriptParameterType(DataType.Integer);

        private static readonly ScriptParameterType LongIntegerSingleton = new ScriptParameterType(DataType.LongInteger);

        private static readonly ScriptParameterType PageSingleton = new ScriptParameterType("Page", Resources.ScriptParameterTypePage);

        private static readonly ScriptParameterType RealSingleton = new ScriptParameterType(DataType.Real);

        private static readonly ScriptParameterType SingleRealSingleton = new ScriptParameterType(DataType.SingleReal);

        private static readonly ScriptParameterType StringSingleton = new ScriptParameterType(DataType.String);

        private static readonly ScriptParameterType TimeSingleton = new ScriptParameterType(DataType.Time);

        private static readonly ScriptParameterType TimeSpanSingleton = new ScriptParameterType(DataType.TimeSpan);

        private static readonly ScriptParameterType VisualizationSingleton = new ScriptParameterType("Visualization", Resources.ScriptParameterTypeVisualization);

        #endregion Singletons.

        #region Supported Data Types.

        /// <summary>
        /// Built once when the type initializes, from the data-type-backed instances only; the
        /// three object-wrapping types add nothing because their DataType is null.
        /// </summary>
        private static readonly Set<Type> supportedDataTypeParameterTypes = BuildSupportedDataTypeParameterTypes();

        #endregion Supported Data Types.

        #region Singleton map.

        /// <summary>
        /// Keyed by Name with the default case-sensitive string comparer, so GetInstance needs the
        /// exact spelling of a name.
        /// </summary>
        private static readonly Dictionary<string, ScriptParameterType> typeNameToSingletonInstance = BuildSingletonMap();

        private static Dictionary<string, ScriptParameterType> BuildSingletonMap()
        {
            var map = new Dictionary<string, ScriptParameterType>();

            foreach (ScriptParameterType parameterType in GetAllInstances())
            {
                // Add throws on a repeated Name, which would make type initialization fail, so
                // every instance yielded by GetAllInstances must have a distinct name.
                map.Add(parameterType.Name, parameterType);
            }

            return map;
        }

        private static Set<Type> BuildSupportedDataTypeParameterTypes()
        {
            Set<Type> supportTypes = new Set<Type>();
            foreach (ScriptParameterType parameterType in GetAllInstances())
            {
                if (parameterType.DataType != null)
                {
                    supportTypes.Add(parameterType.DataType.RepresentationType);
                }
            }

            return supportTypes;
        }

        #endregion
    }
}
