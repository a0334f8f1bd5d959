using System;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Components
{
    /// <summary>
    /// Parses and formats values using the formatting defined for a specific axis
    /// </summary>
    /// <remarks>If no formatting is defined for the axis, the default formatter of the value's data type is used, and
    /// <see cref="object.ToString()"/> if that fails.</remarks>
    internal class ValueParser
    {
        private readonly ScaleAxisBase axis;

        /// <summary>
        /// Construct a new value parser instance using the formatter and layer of the given axis.
        /// </summary>
        public ValueParser(ScaleAxisBase axis)
        {
            this.axis = axis;
        }

        /// <summary>
        /// Returns true if value parsing can be performed, false otherwise.
        /// </summary>
        public bool CanParse
        {
            // Looks the column properties up again on every call.
            get { return Formatter != null; }
        }

        private IDataFormatter Formatter
        {
            get
            {
                ColumnOrigin origin;
                ImmutableDataColumnProperties columnProperties = axis.View.GetColumnProperties(axis.Name, out origin);
                if (columnProperties == null)
                {
                    // If the axis has no column under its own name, the "_Min" column's formatter
                    // is used instead.
                    columnProperties = axis.View.GetColumnProperties(axis.Name + "_Min", out origin);
                    if (columnProperties == null)
                        return null;
                }
                return columnProperties.Formatter;
            }
        }

        /// <summary>
        /// Formats a value into a text string. If a formatter is defined, that formatter is used. Otherwise,
        /// the default formatter of the value's data type is tried before the regular ToString() method.
        /// </summary>
        /// <returns>A formatted string value.</returns>
        public string Format(object obj)
        {
            Robustness.ValidateArgumentNotNull("obj", obj);

            IDataFormatter formatter = Formatter;
            if (formatter == null)
            {
                // No formatter has been defined, so use the default format for the underlying data type
                formatter = DataType.ToDataType(obj.GetType()).CreateLocalizedFormatter();
            }

            if (formatter != null)
            {
                // Every exception from formatting is swallowed and ToString is used instead.
                try
                {
                    return formatter.Format(obj);
                }
                // if the non-formatter-specified object had different type, we'll just format with ToString
                catch (Exception) { }
            }
            return obj.ToString();
        }

        /// <summary>
        /// Parses a text value into an object using the formatter defined for the axis.
        /// </summary>
        /// <returns>True if the value could be parsed.</returns>
        public bool TryParseValue(string stringValue, out object value)
        {
            value = null;

            if (!CanParse)
                return false;

            // The formatter is looked up a second time here, after CanParse.
            return Formatter.TryParse(stringValue, out value);
        }
    }
}
