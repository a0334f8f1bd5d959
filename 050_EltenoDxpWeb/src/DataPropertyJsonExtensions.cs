/*
 * Extension methods that turn a DataProperty and its value into JsonBundles for two client APIs.
 * The JS API variant formats every value to a string with the data type's formatter. The Mod API
 * variant converts values to typed JSON-friendly forms through Format and also sends the data type
 * name and a list flag. Both send list-valued properties as arrays and leave a null single value
 * as null. The two validity checks accept a property only when its data type is non-null and
 * contained in DataType.AvailableDataTypes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Mods;

namespace Elteno.Dxp.Web
{
    internal static class DataPropertyJsonExtensions
    {
        internal static JsonBundle CreateJsonBundleForJsApi(this DataProperty property, object propertyValue)
        {
            object propertyValueForHtml = null;
            IDataFormatter formatter = property.DataType.Formatter;
            // Each list item is formatted on its own. If the value is not an IList, including
            // null, the result is an empty array rather than null.
            if (property.IsListValued)
            {
                List<string> propertyValuesList = new List<string>();
                IList items = propertyValue as IList;
                if (items != null)
                {
                    foreach (object item in items)
                    {
                        propertyValuesList.Add(formatter.Format(item));
                    }
                }
                propertyValueForHtml = propertyValuesList.ToArray();
            }
            else
            {
                // A null single value is not passed to the formatter and is sent as null.
                if(propertyValue != null)
                    propertyValueForHtml = formatter.Format(propertyValue);
            }

            // "value" is therefore a string, a string array or null.
            return new JsonBundle { { "name", property.Name }, { "value", propertyValueForHtml } };
        }

        internal static bool IsValidDataPropertyDataTypeForJsApi(this DataProperty property)
        {
            return property.DataType != null && DataType.AvailableDataTypes.Contains(property.DataType);
        }

        internal static JsonBundle CreateJsonBundleForModApi(this DataProperty property, object propertyValue)
        {
            object propertyValueForHtml = null;
            bool isListValued = property.IsListValued;
            if (isListValued)
            {
                List<object> propertyValuesList = new List<object>();
                IList items = propertyValue as IList;
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        // Items go through Format with the property's data type, so an Integer
                        // list property yields an array of ints.
                        var itemTransformed = Format(property.DataType, item);
                        propertyValuesList.Add(itemTransformed);
                    }
                }
                propertyValueForHtml = propertyValuesList.ToArray();
            }
            else
            {
                if (propertyValue != null)
                    propertyValueForHtml = Format(property.DataType, propertyValue);
            }

            // "dataTypeName" and "isList" are sent so the client can interpret "value" without
            // knowing the property's definition.
            return new JsonBundle { { "name", property.Name }, { "value", propertyValueForHtml }, {"dataTypeName", property.DataType.Name}, {"isList", isListValued}  };
        }

        private static object Format(DataType dataType, object item)
        {
            // Time and TimeSpan values become milliseconds. For example, 01:30 gives 5,400,000.
            // A null value of any type stays null.
            if (item == null)
            {
                return null;
            }
            // Time is tested before the general IsTime branch and keeps only the time of day:
            // 14:00 on any date gives 50,400,000, and the date part is dropped.
            if (dataType == DataType.Time)
            {
                return ((DateTime) item).TimeOfDay.TotalMilliseconds;
            }
            else if (dataType == DataType.TimeSpan)
            {
                return ((TimeSpan) item).TotalMilliseconds;
            }
            else if (dataType.IsTime)
            {
                // Other time types are cast to DateTime and serialized.
                return ModHierarchyBuilder.SerializeDateTime((DateTime)item);
            }
            else if (item == null)
            {
                return null;
            }
            else if (dataType == DataType.Boolean)
            {
                return Convert.ToBoolean(item);
            }
            else if (dataType == DataType.String)
            {
                return Convert.ToString(item);
            }
            else if (dataType == DataType.Integer)
            {
                // Convert.ToInt32 throws OverflowException when the value falls outside the int
                // range, and the same applies to Int64 below.
                return Convert.ToInt32(item);
            }
            else if (dataType == DataType.LongInteger)
            {
                return Convert.ToInt64(item);
            }
            else if (dataType == DataType.SingleReal)
            {
                // Integer, LongInteger and SingleReal must be tested before IsNumeric, because
                // every other numeric type falls through to double.
                return Convert.ToSingle(item);
            }
            else if (dataType.IsNumeric)
            {
                return Convert.ToDouble(item);
            }
            else if (dataType == DataType.Binary)
            {
                // Binary content is not sent; the client receives only this placeholder text.
                return "[Binary]";
            }
            else
            {
                // Any type not matched above is passed through unchanged.
                return item;
            }
        }

        /// <summary>
        /// Uses the same test as the JS API check.
        /// </summary>
        internal static bool IsValidDataPropertyDataTypeForModApi(this DataProperty property)
        {
            return property.DataType != null && DataType.AvailableDataTypes.Contains(property.DataType);
        }
    }
}
