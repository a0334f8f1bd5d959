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
	internal sealed class LongIntNumberFormatter : DecimalNumberFormatter
	{
		#region Construction

		/// <summary>
		/// Creates an LongIntNumberFormatter
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal LongIntNumberFormatter()
		{
		}

		/// <summary>
		/// Builds an LongIntNumberFormatter based on another NumberFormatter
		/// </summary>
		/// <param name="numberFormatter"></param>
		[DoNotUseOutsideAssembly]
		internal LongIntNumberFormatter(NumberFormatter numberFormatter)
			: base(numberFormatter)
		{
		}

		/// <summary>
		/// Deserialization constructor for ISerializable. No fields are added here, so it only
		/// forwards to the base.
		/// </summary>
		private LongIntNumberFormatter(SerializationInfo info, StreamingContext context) : base(info, context)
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
			// This keeps an IntNumberFormatter with identical base settings from comparing equal
			// to this one.
			LongIntNumberFormatter longIntNumberFormatter = obj as LongIntNumberFormatter;
			if (longIntNumberFormatter == null)
			{
				return false;
			}
			// Equality requires both formatters to return the same DataType instance.
			if (!ReferenceEquals(ValidDataType(), longIntNumberFormatter.ValidDataType()))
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
			// Equal formatters are always equal in base.Equals, so reusing the base hash keeps
			// hashing consistent.
			return base.GetHashCode();
		}

		/// <summary>
		/// GetObjectData
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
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
			// The output never shows fractional digits.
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
					// Exact mode accepts no suffix. Values outside the long range overflow and are
					// reported as FormatException.
					return long.Parse(str, NumberStyles, FormatInfo);
				}
				ParsedShortFormatting shortForm = null;
				if (ParseShortFormatting(str, out shortForm))
				{
					str = shortForm.TrimmedValue;
				}
				// Parsing as decimal keeps a fractional mantissa until the suffix scales it.
				// Decimal holds every long value exactly.
				decimal value = decimal.Parse(str, NumberStyles, FormatInfo);
				if (shortForm != null)
				{
					// The power of ten is a double converted to decimal. For example, an exponent
					// of 6 gives 1000000, so 2.5 becomes 2500000.
					value *= (decimal)Math.Pow(10, shortForm.Exponent);
				}
				// The cast truncates toward zero, e.g. -7.9 becomes -7. It throws
				// OverflowException beyond the long range.
				return (long)value;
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
			// The guard covers overflow from the multiply and from the cast, so TryParse returns
			// false instead of throwing.
			try
			{
				if (ExactParse)
				{
					long valuelong;
					if (!long.TryParse(str, NumberStyles, FormatInfo, out valuelong))
					{
						result = null;
						return false;
					}
					result = valuelong;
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
					result = (long)value;
					return true;
				}
				result = null;
				return false;
			}
			catch (OverflowException)
			{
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
			return DataType.LongInteger;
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
			DecimalPrecision = 15;
			// These are long.MaxValue and long.MinValue divided by 100, written exactly as
			// decimals, so a percent display (value times 100) stays within the long range.
			PercentageMax = 92233720368547758.07m;
			PercentageMin = -92233720368547758.08m;
		}
		#endregion

		#region Static defaults

		/// <summary>
		/// Creates a new LongIntNumberFormatter using the default category and the current culture.
		/// The new instance is read-only.
		/// </summary>
		/// <returns>the formatter created.</returns>
		internal static LongIntNumberFormatter CreateDefault()
		{
			// The returned instance is read-only. Callers must create their own formatter to
			// change settings.
			var result = new LongIntNumberFormatter { Category = NumberFormatCategory.General };
			result.SetReadOnly();
			return result;
		}

		internal static LongIntNumberFormatter CreateDefaultInvariant()
		{
			// Only CultureName is set here. The category keeps its constructor default, unlike
			// CreateDefault.
			var result = new LongIntNumberFormatter { CultureName = string.Empty };
			result.SetReadOnly();
			return result;
		}
		#endregion
	}
}
