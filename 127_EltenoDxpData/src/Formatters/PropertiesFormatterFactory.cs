/*
 * Chooses the formatter for a data property from its DataType. DateTime, Real, Binary, LongInteger
 * and SingleReal each get a new formatter built here. Every other type falls back to the Formatter
 * its DataType carries. The nested binary formatter shows a single fixed text for every value and
 * cannot parse.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Formatters
{
	internal static class PropertiesFormatterFactory
	{
		/// <summary>
		/// Creates a formatter for the data property. All DataTypes do not
		/// have an associated default formatter and this method is used to
		/// identify those types and create a formatter for it.
		/// </summary>
		/// <param name="dataType"></param>
		public static IDataFormatter CreateFormatter(DataType dataType)
		{
			// A null type is rejected with an argument exception before any comparison.
			if (dataType == null)
			{
				throw ExceptionHelper.Argument("Unsupported data type");
			}
			if (dataType == DataType.DateTime)
			{
				return new DateTimeFormatter();
			}
			else if (dataType == DataType.Real)
			{
				// With the Number category and Auto digits mode, RealNumberFormatter.FormatDouble
				// sends values through FormatWithAutoDecimals, where auto decimals are supported.
				// With default settings that means up to 15 decimal places rather than the
				// FormatString.
				RealNumberFormatter realFormatter = new RealNumberFormatter();
				realFormatter.Category = NumberFormatCategory.Number;
				realFormatter.DecimalDigitsMode = DecimalDigitsMode.Auto;
				return realFormatter;
			}
			else if(dataType == DataType.Binary)
			{
				return new PropertyBinaryFormatter();
			}
			else if(dataType == DataType.LongInteger)
			{
				return new LongIntNumberFormatter();
			}
			else if (dataType == DataType.SingleReal)
			{
				return new FloatNumberFormatter();
			}

			// Any type not matched above, including ones with no special case, uses its own
			// DataType's formatter.
			return dataType.Formatter;
		}

		/// <summary>
		/// This formatter has no fields of its own. Equals therefore only adds a type check to the
		/// base comparison, and GetHashCode adds a constant to the base hash.
		/// </summary>
		[Serializable]
		[PersistenceVersion(4, 20)]
		class PropertyBinaryFormatter : DataFormatterBase
		{
			internal PropertyBinaryFormatter()
			{
			}

			/// <summary>
			/// Serialization constructor that restores the base state; this class adds no fields to
			/// read.
			/// </summary>
			protected PropertyBinaryFormatter(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
			}

			/// <summary>
			/// Returns the same resource text for any input, null included, without reading the
			/// value.
			/// </summary>
			public override string Format(object obj)
			{
				return Data.Properties.Resources.DataProperties_BinaryValueDisplay;
			}

			public override object Parse(string str)
			{
				throw new NotSupportedException();
			}

			public override bool Equals(object obj)
			{
				if (ReferenceEquals(this, obj))
				{
					return true;
				}
				if (null == obj)
				{
					return false;
				}
				if (!(obj is PropertyBinaryFormatter))
				{
					return false;
				}
				if (!base.Equals(obj))
				{
					return false;
				}
				return true;
			}

			public override int GetHashCode()
			{
				// The offset of 593 separates this type's hash from the bare base hash for the
				// same base state.
				const int hashcodeInitializer = 593;

				return hashcodeInitializer + base.GetHashCode();
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
			}
		}
	}
}
