using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;

using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using System.Resources;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataProperties
{
	/// <summary>
	/// A class capable of formatting data property values.
	/// </summary>
	internal class DataPropertyUtility
	{
		/// <summary>
		/// Gets a value corresponding to the value returned by the PropertyValue property of a data property grid item.
		/// </summary>
		/// <param name="property">A property.</param>
		/// <returns>A value corresponding to the value returned by the PropertyValue property of a data property grid item.</returns>
		internal static string FormatDefaultPropertyValue(IDataProperty property)
		{
			// Formatted as an analysis-class value with no container, so the column inherited-type
			// path is never taken.
			return FormatPropertyValue(property.DataType, property.IsListValued, property.Value, DataPropertyClass.Analysis, null, false);
		}

		/// <summary>
		/// Gets a value corresponding to the value returned by the PropertyValue property of a data property grid item.
		/// </summary>
		/// <param name="registeredPropertyName">A property name.</param>
		/// <param name="propertyValue">A property.</param>
		/// <param name="propertyClass">A data property class.</param>
		/// <param name="container">A data property container.</param>
		/// <param name="registry">A data property registry.</param>
		/// <returns>A value corresponding to the value returned by the PropertyValue property of a data property grid item.</returns>
		internal static string FormatExistingPropertyValue(string registeredPropertyName, object propertyValue, DataPropertyClass propertyClass, IDataPropertyContainer container, IDataPropertyRegistry registry)
		{
			IDataProperty property;
			if (!registry.TryGetProperty(propertyClass, registeredPropertyName, out property))
			{
				// Formatting an existing value needs the registered data type and list flag.
				throw ExceptionHelper.InvalidOperation("You need to have a registered property");
			}
			return FormatPropertyValue(property.DataType, property.IsListValued, propertyValue, propertyClass, container, property.HasInheritedType);
		}

		/// <summary>
		/// Gets a value corresponding to the value returned by the PropertyValue property of a data property grid item.
		/// </summary>
		/// <param name="suggestedDataType">A suggested data type.</param>
		/// <param name="propertyValue">A property.</param>
		/// <param name="propertyClass">A data property class.</param>
		/// <param name="container">A data property container.</param>
		/// <returns>A value corresponding to the value returned by the PropertyValue property of a data property grid item.</returns>
		internal static string FormatNewPropertyValue(DataType suggestedDataType, object propertyValue, DataPropertyClass propertyClass, IDataPropertyContainer container)
		{
			return FormatPropertyValue(suggestedDataType, false, propertyValue, propertyClass, container, false);
		}

		/// <summary>
		/// Gets the default value for a data property of the given data type.
		/// </summary>
		internal static string GetDefaultValue(DataType type)
		{
			// numbers
			if (type.Equals(DataType.Integer) || type.Equals(DataType.Real) || type.Equals(DataType.SingleReal)
				|| type.Equals(DataType.LongInteger) || type.Equals(DataType.Currency))
			{
				return type.Formatter.Format(0);
			}
			if (type.Equals(DataType.Date) || type.Equals(DataType.Time) || type.Equals(DataType.DateTime))
			{
				// Date types default to the current time, so the result differs on every call.
				return type.Formatter.Format(DateTime.Now);
			}
			if (type.Equals(DataType.TimeSpan))
			{
				return type.Formatter.Format(new TimeSpan(0, 0, 0, 0, 0));
			}
			if (type.Equals(DataType.Boolean))
			{
				return type.Formatter.Format(false);
			}
			// Any type not listed, such as strings, gets an empty default.
			return string.Empty;
		}

		/// <summary>
		/// Gets a value corresponding to the value returned by the PropertyValue property of a data property grid item.
		/// </summary>
		/// <param name="propertyValue">A property.</param>
		/// <param name="dataType">A data type.</param>
		/// <param name="isListValued">A flag that indicates the property contains a list.</param>
		/// <param name="propertyClass">A data property class.</param>
		/// <param name="container">A data property container.</param>
		/// <param name="hasInheritedType">A flag that indicates the property takes its type from the column.</param>
		/// <returns>A value corresponding to the value returned by the PropertyValue property of a data property grid item.</returns>
		private static string FormatPropertyValue(DataType dataType, bool isListValued, object propertyValue, DataPropertyClass propertyClass, IDataPropertyContainer container, bool hasInheritedType)
		{
			string propertyValueString = string.Empty;

			// A column property that inherits its type is formatted with the column's own
			// Formatter, so a non-null container is required here.
			if ((propertyClass == DataPropertyClass.Column) && hasInheritedType)
			{
				IDataFormatter formatter = (IDataFormatter)container.GetProperty("Formatter");
				if (propertyValue != null)
				{
					propertyValueString = formatter.Format(propertyValue);
				}
				else
				{
					propertyValueString = string.Empty;
				}
			}
			else if (propertyValue != null)
			{
				if (isListValued)
				{
					// List values are joined with ", ". For example, the list 1, 2, 3 becomes "1,
					// 2, 3".
					IEnumerable enumerable = propertyValue as IEnumerable;
					StringBuilder builder = new StringBuilder();
					bool first = true;
					foreach (Object o in enumerable)
					{
						if (!first)
						{
							builder.Append(", ");
						}
						first = false;
						builder.Append(FormatSingleValue(dataType, o));
					}
					propertyValueString = builder.ToString();
				}
				else
				{
					propertyValueString = FormatSingleValue(dataType, propertyValue);
				}
			}
			return propertyValueString;
		}

		private static string FormatSingleValue(DataType dataType, object propertyValue)
		{
			// With no data type, the value's own ToString is used.
			if (dataType == null)
			{
				return propertyValue.ToString();
			}
			else
			{
				IDataFormatter formatter = PropertiesFormatterFactory.CreateFormatter(dataType);
				return formatter.Format(propertyValue);
			}
		}

		/// <summary>
		/// Returns a localized display name for the specified data property class.
		/// </summary>
		/// <param name="dataPropertyClass">A data property class.</param>
		/// <returns>A localized display name.</returns>
		internal static string DataPropertyClassDisplayName(DataPropertyClass dataPropertyClass)
		{
			switch (dataPropertyClass)
			{
				case DataPropertyClass.Analysis:
					return Resources.DocumentPropertyClassDisplayName;
				case DataPropertyClass.Column:
					return Resources.ColumnPropertyClassDisplayName;
				case DataPropertyClass.Table:
					return Resources.TablePropertyClassDisplayName;
				default:
					// Only the three known classes have display names, and any other member
					// throws.
					throw new NotImplementedException(dataPropertyClass.ToString() + " is not a supported DataPropertyClass member");
			}
		}
	}
}
