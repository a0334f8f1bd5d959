using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// This class represents a readable column of data in a <see cref="DataRowReader">DataRowReader</see>.
    /// </summary>
    [ApiVersion("2.1.0")]
    public sealed class DataRowReaderColumn : IExpressionTransformationInputColumn, INamable
    {
        private readonly DataColumnProperties properties;
        private readonly DataValueCursor cursor;
        private ColumnOrigin origin;

        /// <summary>
        /// Instantiates a new <see cref="DataRowReaderColumn">DataRowReaderColumn</see>.
        /// </summary>
        /// <param name="name">The column name.</param>
        /// <param name="dataType">The column data type.</param>
        /// <param name="properties">The column properties.</param>
        /// <param name="cursor">The column data.</param>
        [ApiVersion("2.1.0")]
        public DataRowReaderColumn(string name, DataType dataType, DataColumnProperties properties, DataValueCursor cursor)
            : this(name, dataType, properties, cursor, true, CustomOrigin(name, properties))
        {
        }

        /// <summary>
        /// The public constructors mark the origin as a source column that keeps the given name,
        /// any external id found in the properties, and the API row-reader-column data origin.
        /// </summary>
        private static ColumnOrigin CustomOrigin(string name, DataColumnProperties properties)
        {
            return ColumnOrigin.SourceColumn(name, ColumnOrigin.TryGetExternalId(properties), DataOrigin.ApiDataRowReaderColumn);
        }


        internal DataRowReaderColumn(string name, DataType dataType, DataColumnProperties properties, DataValueCursor cursor, ColumnOrigin origin)
            : this(name, dataType, properties, cursor, true, origin)
        {
        }

        internal DataRowReaderColumn(string name, DataType dataType, DataColumnProperties properties, DataValueCursor cursor, bool setDefaultsIfMissing, ColumnOrigin origin)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
            Robustness.ValidateArgumentNotNull("dataType", dataType);
            Robustness.ValidateArgumentNotNull("cursor", cursor);

            // Only the container is taken from the caller's properties, into a writable copy, so
            // defaults can be added here. The copy is locked again before the constructor returns.
            this.properties = new DataColumnProperties(properties.Container, false);
            // The type's formatter is added only when the caller supplied none and defaults are
            // wanted. An explicit formatter is never replaced.
            if (!properties.HasPropertyValue("Formatter") && setDefaultsIfMissing)
            {
                this.properties.SetProperty("Formatter", dataType.Formatter);
            }
            // A missing comparer gets the type's default only when defaults are wanted. A supplied
            // comparer must pass the data type's validation, or construction fails.
            if (!properties.HasPropertyValue("Comparer"))
            {
                if (setDefaultsIfMissing)
                {
                    this.properties.SetProperty("Comparer", dataType.DefaultComparer);
                }
            }
            else
            {
                dataType.ValidateComparer(this.properties.GetProperty("Comparer"));
            }

            // Name and data type always come from the arguments, overriding whatever the supplied
            // properties held.
            this.properties.Name = name;
            this.properties.DataType = dataType;

            // ContentType is copied only when the source defines it, so an absent content type
            // stays absent.
            if (properties.PropertyExists("ContentType"))
            {
                this.properties.ContentType = properties.ContentType;
            }

            // From here on the properties are read-only. SetName is the only member shown that
            // unlocks them.
            this.properties.SetReadOnly(true);
            this.cursor = cursor;
            this.origin = origin;
        }

        /// <summary>
        /// Instantiates a new <see cref="DataRowReaderColumn">DataRowReaderColumn</see>.
        /// </summary>
        /// <param name="name">The column name.</param>
        /// <param name="dataType">The column data type.</param>
        /// <param name="cursor">The column data.</param>
        [ApiVersion("2.1.0")]
        public DataRowReaderColumn(string name, DataType dataType, DataValueCursor cursor)
            : this(name, dataType, new DataColumnProperties(), cursor)
        {
        }

        /// <summary>
        /// Gets the name of the column.
        /// </summary>
        public string Name
        {
            [ApiVersion("2.1.0")]
            get { return properties.Name; }
        }

        /// <summary>
        /// Gets the data type of the column.
        /// </summary>
        public DataType DataType
        {
            [ApiVersion("2.1.0")]
            get { return properties.DataType; }
        }

        /// <summary>
        /// Gets the column properties.
        /// </summary>
        public DataColumnProperties Properties
        {
            [ApiVersion("2.1.0")]
            get { return properties; }
        }

        /// <summary>
        /// The interface view returns the same properties instance, so both views always agree.
        /// </summary>
        Elteno.Dxp.Data.DataProperties.IDataColumnPropertiesAccessor Transformations.IExpressionTransformationInputColumn.Properties
        {
            get { return properties; }
        }

        /// <summary>
        /// Gets the cursor for accessing the column data.
        /// </summary>
        public DataValueCursor Cursor
        {
            [ApiVersion("2.1.0")]
            get { return cursor; }
        }

        internal ColumnOrigin ColumnOrigin
        {
            get
            {
                return origin;
            }
        }

        /// <summary>
        /// The origin is the only state that can be swapped after construction. Name and data type
        /// live in the locked properties.
        /// </summary>
        internal void ReplaceColumnOrigin(ColumnOrigin columnOrigin)
        {
            origin = columnOrigin;
        }

        /// <summary>
        /// Gets the formatted data for this column. The cursor will format its data with the formatter accessible through
        /// the Properties property or the data type formatter. If no formatter is explicitly set, the data type formatter
        /// is used.
        /// </summary>
        /// <returns>A <see cref="DataValueCursor{T}">DataValueCursor</see> that will return formatted values for its value when
        /// the <see cref="DataValueCursor.MoveNext()">DataValueCursor.MoveNext()</see> method is called.</returns>
        [ApiVersion("2.1.0")]
        public DataValueCursor<string> GetFormattedCursor()
        {
            // A null Formatter property falls back to the data type's formatter, so this overload
            // always has a formatter to use.
            IDataFormatter formatter = Properties.Formatter ?? DataType.Formatter;
            return GetFormattedCursor(formatter);
        }

        /// <summary>
        /// Gets the formatted data for this column using the supplied formatter.
        /// </summary>
        /// <param name="formatter">The formatter to format the column data with.</param>
        /// <returns>A <see cref="DataValueCursor{T}">DataValueCursor</see> that will return its formatted values when
        /// the <see cref="DataValueCursor.MoveNext">DataValueCursor.MoveNext</see> method is called.</returns>
        [ApiVersion("2.1.0")]
        public DataValueCursor<string> GetFormattedCursor(IDataFormatter formatter)
        {
            Robustness.ValidateArgumentNotNull("formatter", formatter);
            // The wrapper reads from this column's own cursor, so advancing that cursor also moves
            // the formatted view. Nothing is formatted until a value is read.
            return new FormatterCursor(formatter, Cursor);
        }

        DataColumnSignature Elteno.Dxp.Data.Transformations.IExpressionTransformationInputColumn.GetSignature()
        {
            return new DataColumnSignature(this);
        }

        [DoNotUseOutsideAssembly]
        internal void SetName(string name)
        {
            // The properties are unlocked only around the rename and locked again right after.
            properties.SetReadOnly(false);
            properties.Name = name;
            properties.SetReadOnly(true);
        }

        /// <summary>
        /// Presents another cursor's current value as a formatted string. One result instance is
        /// reused, so every read overwrites the value returned by the previous read.
        /// </summary>
        private class FormatterCursor : DataValueCursor<string>
        {
            private readonly IDataFormatter formatter;
            private readonly DataValueCursor cursor;
            private readonly DataValue<string> result;

            public FormatterCursor(IDataFormatter formatter, DataValueCursor cursor)
            {
                this.formatter = formatter;
                this.cursor = cursor;
                this.result = DataValue.Create<string>();
            }

            public override string CurrentValue
            {
                // Each read goes through CurrentDataValue, so the source value is formatted again
                // every time.
                get { return ((DataValue<string>)CurrentDataValue).ValidValue; }
            }

            internal override DataType DataType
            {
                get
                {
                    return DataType.String;
                }
            }

            /// <summary>
            /// This is always true because an invalid source value is still turned into a string by
            /// FormatInvalid.
            /// </summary>
            public override bool IsCurrentValueValid
            {
                get { return true; }
            }

            public override DataValue CurrentDataValue
            {
                get
                {
                    var data = cursor.CurrentDataValue;
                    this.result.ValidValue = data.HasValidValue ? formatter.Format(data.ValidValue) : formatter.FormatInvalid(null);
                    return this.result;
                }
            }
        }
    }
}
