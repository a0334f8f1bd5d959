using System;
using System.Globalization;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Formatters
{
	/// <summary>
	/// Formats integer data with formatting that is configurable by the user. 
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	[DoNotUseOutsideAssembly]
	internal sealed class IntNumberFormatter : RealNumberFormatter
	{
		#region Construction

		/// <summary>
		/// Creates an IntNumberFormatter
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal IntNumberFormatter()
		{
		}

		/// <summary>
		/// Builds an IntNumberFormatter based on another NumberFormatter
		/// </summary>
		/// <param name="numberFormatter"></param>
		[DoNotUseOutsideAssembly]
		internal IntNumberFormatter(NumberFormatter numberFormatter)
			: base(numberFormatter)
		{
		}

		/// <summary>
		/// Deserialization constructor for ISerializable. It can stay private because the runtime
		/// finds it by reflection. This class adds no fields, so all state comes from the base.
		/// </summary>
		private IntNumberFormatter(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		#endregion

		#region DataTransferObject methods

		/// <summary>
		/// Equals
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			if (obj == null)
			{
				return false;
			}
			// The type check matters here because the base Equals alone would also match a
			// LongIntNumberFormatter holding the same settings.
			IntNumberFormatter intNumberFormatter = obj as IntNumberFormatter;
			if (intNumberFormatter == null)
			{
				return false;
			}
			// The data types are compared by reference, so both formatters must return the same
			// DataType instance.
			if (!ReferenceEquals(ValidDataType(), intNumberFormatter.ValidDataType()))
			{
				return false;
			}
			if (!base.Equals(obj))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// GetHashCode()
		/// </summary>
		/// <returns>a hash code</returns>
		public override int GetHashCode()
		{
			// Equals only adds type checks on top of base.Equals, so the base hash keeps equal
			// formatters hashing equally.
			return base.GetHashCode();
		}

		/// <summary>
		/// GetObjectData
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// No state of its own is written, so this must stay in step with the deserialization
			// constructor, which also reads only base state.
			base.GetObjectData(info, context);
		}

		#endregion

		#region INumberFormatter members

		/// <summary>
		/// Format
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override string Format(object obj)
		{
			// Integers are always shown without a fractional part, whatever DecimalPrecision is
			// set to.
			return FormatWithoutDecimals(obj);
		}

		/// <summary>
		/// Parse
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public override object Parse(string str)
		{
			try
			{
				if (ExactParse)
				{
					// Exact mode rejects shorthand suffixes and fractions. Out-of-range input
					// raises OverflowException, which the catch below turns into a
					// FormatException.
					return int.Parse(str, NumberStyles, FormatInfo);
				}
				ParsedShortFormatting shortForm = null;
				// The suffix must be stripped before decimal.Parse, or the trailing letter makes
				// the text unparsable.
				if (ParseShortFormatting(str, out shortForm))
				{
					str = shortForm.TrimmedValue;
				}
				// The text is parsed as decimal, not int, so a fractional mantissa such as "1.5"
				// in "1.5k" survives until the suffix is applied.
				decimal value = decimal.Parse(str, NumberStyles, FormatInfo);
				if (shortForm != null)
				{
					// Math.Pow returns a double. Converting it to decimal is exact for whole
					// powers of ten, e.g. an exponent of 3 gives 1000, so 1.5 becomes 1500.
					value *= (decimal)Math.Pow(10, shortForm.Exponent);
				}
				// The decimal-to-int cast truncates toward zero, e.g. 1234.5 becomes 1234. It
				// throws OverflowException outside the int range, which is reported as
				// FormatException.
				return (int)value;
			}
			catch (OverflowException ex)
			{
				// decimal.Parse returns OverflowException, but we should return FormatException to
				// be consistent.
				throw new FormatException(ex.Message, ex);
			}
		}

		/// <summary>
		/// TryParse() with type of object.
		/// </summary>
		/// <param name="str"></param>
		/// <param name="result"></param>
		/// <returns></returns>
		public override bool TryParse(string str, out object result)
		{
			// Overflow can still come from the decimal multiply or the int cast, so the whole body
			// is guarded to keep TryParse from throwing.
			try
			{
				if (ExactParse)
				{
					int valueInt;
					if (!int.TryParse(str, NumberStyles, FormatInfo, out valueInt))
					{
						result = null;
						return false;
					}
					result = valueInt;
					return true;
				}

				ParsedShortFormatting shortForm = null;
				if (ParseShortFormatting(str, out shortForm))
				{
					str = shortForm.TrimmedValue;
				}
				decimal value;
				if (decimal.TryParse(str, NumberStyles, FormatInfo, out value))
				{
					// short formatting k/K/m/M/g/G parsed as larger number.
					if (shortForm != null)
					{
						value *= (decimal)Math.Pow(10, shortForm.Exponent);
					}
					result = (int)value;
					return true;
				}
				result = null;
				return false;
			}
			catch (OverflowException)
			{
				// Out-of-range values are reported as a failed parse, the same way as malformed
				// text.
				result = null;
				return false;
			}
		}
		#endregion

		#region INternalNumberFormatter members

		/// <summary>
		/// ValidDataType()
		/// </summary>
		/// <returns></returns>
		internal override DataType ValidDataType()
		{
			return DataType.Integer;
		}

		/// <summary>
		/// Creates an C++ formatter defined by this data formatter.
		/// </summary>
		/// <returns>a C++ formatter</returns>
		internal override CxxFormatter CreateCxxFormatter()
		{
			return CreateCxxNumberFormatter();
		}

		/// <summary>
		/// Sets the property values to defaults. 
		/// </summary>
		protected override void SetProperties()
		{
			// A precision of 15 digits is set for the integer formatter.
			DecimalPrecision = 15;
			// Percent display multiplies by 100, so these limits keep value times 100 inside the
			// int range. int.MaxValue / 100 is about 21474836.47. Float arithmetic makes the bound
			// approximate.
			PercentageMax = int.MaxValue / 100f;
			PercentageMin = int.MinValue / 100f;
		}

		/// <summary>
		/// Returns default format based on general numerical categories.
		/// </summary>
		/// <returns></returns>
		internal override string GetGeneralFormat()
		{
			return "G";
		}
		#endregion

		#region Static defaults

		/// <summary>
		/// Creates a new IntNumberFormatter using the default category and the current culture.
		/// The new instance is read-only.
		/// </summary>
		/// <returns>the formatter created.</returns>
		internal static IntNumberFormatter CreateDefault()
		{
			// This instance is read-only, so callers must copy it before changing any setting.
			var result = new IntNumberFormatter { Category = NumberFormatCategory.General };
			result.SetReadOnly();
			return result;
		}

		internal static IntNumberFormatter CreateDefaultInvariant()
		{
			// Unlike CreateDefault, the Category is left at its constructor default here.
			var result = new IntNumberFormatter { CultureName = string.Empty };
			result.SetReadOnly();
			return result;
		}
		#endregion
	}
}
