namespace Elteno.Dxp.Data.Access.Query.Visitors.Typing
{
    using System;
    using System.Collections.Generic;

    using Elteno.Dxp.Internal;

    /// <summary>
    /// Class declaring mappings between external data types and Elteno data value types.
    /// </summary>
    [DataAccessApi]
    public abstract class ExternalTypeMappings
    {
        /// <summary>
        /// Each entry is a deferred getter so the abstract properties are read on lookup, not in
        /// the base constructor, where a derived class's fields would not yet be set.
        /// </summary>
        private readonly Dictionary<DataValueType, Func<ExternalTypeInfo>> dataValueTypeMappings = new Dictionary<DataValueType, Func<ExternalTypeInfo>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalTypeMappings"/> class.
        /// </summary>
        protected ExternalTypeMappings()
        {
            // Calling the virtual properties here directly would run derived overrides before the
            // derived constructor body, so only lambdas capturing this are stored.
            dataValueTypeMappings[DataValueType.Binary] = () => this.BinaryDataValueTypeMapping;
            dataValueTypeMappings[DataValueType.Bool] = () => this.BoolDataValueTypeMapping;
            dataValueTypeMappings[DataValueType.Date] = () => this.DateDataValueTypeMapping;
            dataValueTypeMappings[DataValueType.DateTime] = () => this.DateTimeDataValueTypeMapping;
            dataValueTypeMappings[DataValueType.Decimal] = () => this.DecimalDataValueTypeMapping;
            dataValueTypeMappings[DataValueType.Double] = () => this.DoubleDataValueTypeMapping;
            dataValueTypeMappings[DataValueType.Float] = () => this.FloatDataValueTypeMapping;
            dataValueTypeMappings[DataValueType.Int] = () => this.IntDataValueTypeMapping;
            dataValueTypeMappings[DataValueType.Long] = () => this.LongDataValueTypeMapping;
            dataValueTypeMappings[DataValueType.String] = () => this.StringDataValueTypeMapping;
            dataValueTypeMappings[DataValueType.Time] = () => this.TimeDataValueTypeMapping;
            dataValueTypeMappings[DataValueType.TimeSpan] = () => this.TimeSpanDataValueTypeMapping;
        }

        /// <summary>
        ///  Gets the default external type mapping for a data type of <code>Binary</code>.
        /// </summary>
        public abstract ExternalTypeInfo BinaryDataValueTypeMapping
        {
            get;
        }

        /// <summary>
        ///  Gets the default external type mapping for a data type of <code>Bool</code>.
        /// </summary>
        public abstract ExternalTypeInfo BoolDataValueTypeMapping
        {
            get;
        }

        /// <summary>
        ///  Gets the default external type mapping for a data type of <code>Date</code>.
        /// </summary>
        public abstract ExternalTypeInfo DateDataValueTypeMapping
        {
            get;
        }

        /// <summary>
        ///  Gets the default external type mapping for a data type of <code>DateTime</code>.
        /// </summary>
        public abstract ExternalTypeInfo DateTimeDataValueTypeMapping
        {
            get;
        }

        /// <summary>
        ///  Gets the default external type mapping for a data type of <code>Decimal</code>.
        /// </summary>
        public abstract ExternalTypeInfo DecimalDataValueTypeMapping
        {
            get;
        }

        /// <summary>
        ///  Gets the default external type mapping for a data type of <code>Double</code>.
        /// </summary>
        public abstract ExternalTypeInfo DoubleDataValueTypeMapping
        {
            get;
        }

        /// <summary>
        ///  Gets the default external type mapping for a data type of <code>Float</code>.
        /// </summary>
        public abstract ExternalTypeInfo FloatDataValueTypeMapping
        {
            get;
        }

        /// <summary>
        ///  Gets the default external type mapping for a data type of <code>Int</code>.
        /// </summary>
        public abstract ExternalTypeInfo IntDataValueTypeMapping
        {
            get;
        }

        /// <summary>
        ///  Gets the default external type mapping for a data type of <code>Long</code>.
        /// </summary>
        public abstract ExternalTypeInfo LongDataValueTypeMapping
        {
            get;
        }

        /// <summary>
        ///  Gets the default external type mapping for a data type of <code>String</code>.
        /// </summary>
        public abstract ExternalTypeInfo StringDataValueTypeMapping
        {
            get;
        }

        /// <summary>
        ///  Gets the default external type mapping for a data type of <code>Time</code>.
        /// </summary>
        public abstract ExternalTypeInfo TimeDataValueTypeMapping
        {
            get;
        }

        /// <summary>
        ///  Gets the default external type mapping for a data type of <code>TimeSpan</code>.
        /// </summary>
        public abstract ExternalTypeInfo TimeSpanDataValueTypeMapping
        {
            get;
        }

        /// <summary>
        /// Map a general sql type to a data store specific sql type.
        /// </summary>
        /// <param name="dataType">The data type to convert.</param>
        /// <returns>Returns the resulting sql data type.</returns>
        public abstract ExternalTypeInfo ExternalTypeFor(SqlBitType dataType);

        /// <summary>
        /// Map a general sql type to a data store specific sql type.
        /// </summary>
        /// <param name="dataType">The data type to convert.</param>
        /// <returns>Returns the resulting sql data type.</returns>
        public abstract ExternalTypeInfo ExternalTypeFor(SqlCharType dataType);

        /// <summary>
        /// Map a general sql type to a data store specific sql type.
        /// </summary>
        /// <param name="dataType">The data type to convert.</param>
        /// <returns>Returns the resulting sql data type.</returns>
        public abstract ExternalTypeInfo ExternalTypeFor(SqlDateTimeType dataType);

        /// <summary>
        /// Map a general sql type to a data store specific sql type.
        /// </summary>
        /// <param name="dataType">The data type to convert.</param>
        /// <returns>Returns the resulting sql data type.</returns>
        public abstract ExternalTypeInfo ExternalTypeFor(SqlDateType dataType);

        /// <summary>
        /// Map a general sql type to a data store specific sql type.
        /// </summary>
        /// <param name="dataType">The data type to convert.</param>
        /// <returns>Returns the resulting sql data type.</returns>
        public abstract ExternalTypeInfo ExternalTypeFor(SqlDecimalType dataType);

        /// <summary>
        /// Map a general sql type to a data store specific sql type.
        /// </summary>
        /// <param name="dataType">The data type to convert.</param>
        /// <returns>Returns the resulting sql data type.</returns>
        public abstract ExternalTypeInfo ExternalTypeFor(SqlDoubleType dataType);

        /// <summary>
        /// Map a general sql type to a data store specific sql type.
        /// </summary>
        /// <param name="dataType">The data type to convert.</param>
        /// <returns>Returns the resulting sql data type.</returns>
        public abstract ExternalTypeInfo ExternalTypeFor(SqlFloatType dataType);

        /// <summary>
        /// Map a general sql type to a data store specific sql type.
        /// </summary>
        /// <param name="dataType">The data type to convert.</param>
        /// <returns>Returns the resulting sql data type.</returns>
        public abstract ExternalTypeInfo ExternalTypeFor(SqlIntegerType dataType);
        
        /// <summary>
        /// Map a general sql type to a data store specific sql type.
        /// </summary>
        /// <param name="dataType">The data type to convert.</param>
        /// <returns>Returns the resulting sql data type.</returns>
        public abstract ExternalTypeInfo ExternalTypeFor(SqlLongType dataType);

        /// <summary>
        /// Map a general sql type to a data store specific sql type.
        /// </summary>
        /// <param name="dataType">The data type to convert.</param>
        /// <returns>Returns the resulting sql data type.</returns>
        public abstract ExternalTypeInfo ExternalTypeFor(SqlNumericType dataType);

        /// <summary>
        /// Map a general sql type to a data store specific sql type.
        /// </summary>
        /// <param name="dataType">The data type to convert.</param>
        /// <returns>Returns the resulting sql data type.</returns>
        public abstract ExternalTypeInfo ExternalTypeFor(SqlTimeSpanType dataType);

        /// <summary>
        /// Map a general sql type to a data store specific sql type.
        /// </summary>
        /// <param name="dataType">The data type to convert.</param>
        /// <returns>Returns the resulting sql data type.</returns>
        public abstract ExternalTypeInfo ExternalTypeFor(SqlTimeType dataType);

        /// <summary>
        /// Map a general sql type to a data store specific sql type.
        /// </summary>
        /// <param name="dataType">The data type to convert.</param>
        /// <returns>Returns the resulting sql data type.</returns>
        public abstract ExternalTypeInfo ExternalTypeFor(SqlVarcharType dataType);

        /// <summary>
        /// Gets the best efforts default external type for the provided <see cref="DataValueType"/>.
        /// </summary>
        /// <param name="dataValueType">The data type to get the external type for.</param>
        /// <returns>A valid <see cref="ExternalTypeInfo"/> instance.</returns>
        public virtual ExternalTypeInfo ProvideDefaultTypeFor(DataValueType dataValueType)
        {
            // A DataValueType with no entry in the constructor throws KeyNotFoundException; the
            // result is whatever the derived property returns at call time, null included.
            return dataValueTypeMappings[dataValueType].Invoke();
        }

        /// <summary>
        /// Gets the external type for the provided <paramref name="systemSpecificDataType"/>.
        /// </summary>
        /// <param name="systemSpecificDataType">The connector specific data type name to get the external type for.</param>
        /// <returns>A valid <see cref="ExternalTypeInfo"/> instance.</returns>
        public virtual ExternalTypeInfo ProvideTypeFor(string systemSpecificDataType)
        {
            // Always throws unless a derived mapping overrides it, so any connector that emits a
            // system-specific cast must supply this override.
            throw new NotImplementedException("A connector specific transformation has added a SqlSystemSpecificCastExpression (SqlQueryFactory.CreateCast(....))");
        }
    }
}
