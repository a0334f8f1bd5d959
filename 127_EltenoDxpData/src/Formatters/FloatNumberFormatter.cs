using System;
using System.Globalization;
using System.Runtime.Serialization;

using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Formatters
{
	/// <summary>
	/// Formatter for SingleReal values. It reuses the decimal formatter's percent and short-suffix
	/// logic with float arithmetic and float limits.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal sealed class FloatNumberFormatter : RealNumberFormatter
	{
		[DoNotUseOutsideAssembly]
		internal FloatNumberFormatter()
			: base()
		{
		}

		[DoNotUseOutsideAssembly]
		internal FloatNumberFormatter(NumberFormatter numberFormatter)
			: base(numberFormatter)
		{
		}

		private FloatNumberFormatter(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Checks if this object is identical to the specified object.
		/// </summary>
		/// <param name="obj">The object to compare with.</param>
		/// <returns>True if this object is equal to <paramref name="obj"/>; False otherwise.</returns>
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

			// The type test fails for any other RealNumberFormatter, so this never equals a base
			// real-number formatter.
			var other = obj as FloatNumberFormatter;
			if (other == null)
			{
				return false;
			}

			if (!ReferenceEquals(this.ValidDataType(), other.ValidDataType())) // Explicit call to ValidDataType() is needed to avoid recursion.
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
		/// Returns the hash code for this object.
		/// </summary>
		/// <returns>The hash code for this object.</returns>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Populates a SerializationInfo with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The SerializationInfo to populate with data.</param>
		/// <param name="context">The destination (see StreamingContext) for this serialization.</param>
		/// <seealso cref="ISerializable.GetObjectData"/>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		/// <summary>
		/// Formats the value of a number object to a string.
		/// </summary>
		/// <param name="obj">An object to format.</param>
		/// <returns>The formatted string representing the value of the number object.</returns>
		/// <exception cref="FormatException">The object is of a wrong datatype.</exception>
		public override string Format(object obj)
		{
			// Convert.ToSingle uses the current culture for string input, unlike the decimal
			// formatter, which uses the invariant culture.
			float number = Convert.ToSingle(obj);
			return NumberFormatter.TruncateValue(this.Format(number));
		}

		/// <summary>
		/// Formats the number.
		/// </summary>
		/// <param name="value">The value to format.</param>
		/// <returns>A formatted string representing the number.</returns>
		private string Format(float value)
		{
			if (this.ShortFormattingEnabled && this.SupportsShortFormatting)
			{
				string returnString = this.FormatWithShortFormatting(value);
				if (value < 0)
				{
					returnString = this.RemoveLeadingNegativeSign(returnString);
				}
				return Localization.FormatInvariant(this.GetPattern(value < 0), returnString);
			}

			if (this.DecimalDigitsMode == DecimalDigitsMode.Auto && this.SupportsAutoDecimals)
			{
				if (this.Category == NumberFormatCategory.Percentage)
				{
					// Comparing a float with the decimal bounds converts the float to decimal. NaN
					// and infinity make that conversion throw OverflowException.
					if (value < this.PercentageMin || value > this.PercentageMax)
					{
						return Localization.FormatInvariant(this.GetPercentagePattern(value < 0), this.FormatInvalid("NA"));
					}
					// The bounds are float.MaxValue / 100, so this multiply stays finite.
					value *= 100;
				}
				string returnString = this.FormatWithAutoDecimals(value);
				if (value < 0)
				{
					returnString = this.RemoveLeadingNegativeSign(returnString);
				}
				return Localization.FormatInvariant(this.GetPattern(value < 0), returnString);
			}

			return value.ToString(this.FormatString, this.FormatInfo);
		}

		/// <summary>
		/// Parses a string representing a number and returns the value.
		/// </summary>
		/// <param name="str">A string containing the number.</param>
		/// <returns>A single precision floating point number.</returns>
		/// <exception cref="FormatException">The string is not a valid number.</exception>
		public override object Parse(string str)
		{
			try
			{
				if (this.ExactParse)
				{
					return float.Parse(str, this.NumberStyles, this.FormatInfo);
				}

				bool isPercent = false;
				ParsedShortFormatting split = null;
				if (this.IsPercentFormatter)
				{
					isPercent = this.TrimPercentSymbol(ref str);
				}
				else if (this.ParseShortFormatting(str, out split))
				{
					str = split.TrimmedValue;
				}
				float value = float.Parse(str, this.NumberStyles, this.FormatInfo);
				if (isPercent)
				{
					value /= 100;
				}
				else if (split != null)
				{
					value *= (float)Math.Pow(10, split.Exponent);
				}
				return value;
			}
			catch (OverflowException e)
			{
				throw new FormatException(e.Message, e);
			}
		}

		/// <summary>
		/// Parses a string representing a number and returns the value.
		/// </summary>
		/// <param name="str">A string containing the number.</param>
		/// <param name="result">Upon success, the parsed single precision floating point number; null otherwise.</param>
		/// <returns>true if parse succeeded; false otherwise.</returns>
		public override bool TryParse(string str, out object result)
		{
			float number;

			if (this.ExactParse)
			{
				// NaN and infinity texts are rejected even though float parsing accepts them.
				if (float.TryParse(str, this.NumberStyles, this.FormatInfo, out number) && !float.IsNaN(number) && !float.IsInfinity(number))
				{
					result = number;
					return true;
				}
				else
				{
					result = null;
					return false;
				}
			}

			bool isPercent = false;
			ParsedShortFormatting split = null;

			if (this.IsPercentFormatter)
			{
				isPercent = this.TrimPercentSymbol(ref str);
			}
			else if (this.ParseShortFormatting(str, out split))
			{
				str = split.TrimmedValue;
			}

			// The scaling below can still give infinity, for example with a large short-suffix
			// exponent.
			if (float.TryParse(str, this.NumberStyles, this.FormatInfo, out number) && !float.IsNaN(number) && !float.IsInfinity(number))
			{
				if (isPercent)
				{
					number /= 100;
				}
				else if (split != null)
				{
					number *= (float)Math.Pow(10, split.Exponent);
				}
				result = number;
				return true;
			}
			result = null;
			return false;
		}

		/// <summary>
		/// Returns the data type that this formatter formats.
		/// </summary>
		/// <returns>The supported data type.</returns>
		internal override DataType ValidDataType()
		{
			return DataType.SingleReal;
		}

		/// <summary>
		/// Creates the CxxFormatter counterpart of this floating point number formatter.
		/// </summary>
		/// <returns>A CxxFormatter.</returns>
		internal override CxxFormatter CreateCxxFormatter()
		{
			return this.CreateCxxNumberFormatter();
		}

		/// <summary>
		/// Returns the generic format for this formatter.
		/// </summary>
		/// <returns>A string containing the generic format.</returns>
		internal override string GetGeneralFormat()
		{
			// We need to cap the general format of float so it doesn't overflow.
			// Capping this at 7 so it's within the precision of a float.
			// Also is the same as the number we use for float's DecimalPrecision.
			// Prettier output would be attained with the dynamic format string "G" + Math.Max(1, (int)(7 - Math.Max(0, Math.Floor(Math.Log10(Math.Abs(floatValue)))) - 1))
			// but it takes great care to parse such a string and would produce inconsistent results since the purpose of
			// the 'G' general format would no longer be true.
			// This is fine since the point of generic is to choose the most fitting format and that might not always be the most pretty.
			// Most humans do not pay much attention to how an imported external source data is formatted in the table format.
			return "G7";
		}

		/// <summary>
		/// Sets formatter properties.
		/// </summary>
		protected override void SetProperties()
		{
			this.DecimalPrecision = 7;
			// These are converted to decimal, which is about 3.4e36 and within decimal range.
			this.PercentageMax = float.MaxValue / 100;
			this.PercentageMin = float.MinValue / 100;
		}

		/// <summary>
		/// Special-cases the formatting of automatic decimal mode of float numbers to address formatting faults in .Net for high
		/// and low precision numbers.
		/// </summary>
		/// <param name="value">The value to format with automatic decimals.</param>
		/// <returns>The value formatted with automatic decimals.</returns>
		private string FormatWithAutoDecimals(float value)
		{
			NumberFormatInfo nf = this.GetPlainNumberFormat(this.DecimalPrecision);
			
			string returnString = value.ToString(this.AutoDecimalFormatString, nf);
			try
			{
				// Will throw if we have too high or too low value to fit in a float
				if (!FloatingPoint.AlmostEqual(float.Parse(returnString, nf), value))
				{
					returnString = value.ToString(@"G" + this.DecimalPrecision.ToString(CultureInfo.InvariantCulture), nf);
				}
			}
			catch (OverflowException)
			{
			}
			return returnString;
		}

		/// <summary>
		/// Formats the number with short formatting.
		/// </summary>
		/// <param name="value">The value to format.</param>
		/// <returns>A short-formatted string representing the number.</returns>
		private string FormatWithShortFormatting(float value)
		{
			int digits;
			if (value == 0)
			{
				digits = 0;
			}
			else
			{
				// For a float magnitude of at most about 3.4e38, digits is at most 38.
				digits = (int)Math.Floor(Math.Log10(Math.Abs(value)));
			}
			var symbolString = string.Empty;
			ShortFormattingSymbol decimalSymbol = null;

			bool valueIsBigger = digits >= 0;

			// The symbol choice works the same way as in the decimal formatter. The first symbol
			// whose exponent is at or below the magnitude wins, and small values fall back to the
			// smallest fractional symbol.
			foreach (ShortFormattingSymbol symbol in this.ShortFormattingSymbolScheme.Symbols)
			{
				if (symbol.Exponent < 0)
				{
					if (valueIsBigger)
					{
						symbolString = string.Empty;
						break;
					}
					decimalSymbol = symbol;
				}
				if (digits >= symbol.Exponent)
				{
					var factor = Math.Pow(10, symbol.Exponent);
					value /= (float)factor;
					symbolString = symbol.Symbol;
					decimalSymbol = null;
					break;
				}
			}
			if (decimalSymbol != null)
			{
				var factor = Math.Pow(10, decimalSymbol.Exponent);
				value /= (float)factor;
				symbolString = decimalSymbol.Symbol;
			}

			string returnString;
			if (this.DecimalDigitsMode == DecimalDigitsMode.Auto)
			{
				returnString = this.FormatWithAutoDecimals(value) + symbolString;
			}
			else
			{
				returnString = value.ToString("N", this.GetPlainNumberFormat()) + symbolString;
			}
			return returnString;
		}

		/// <summary>
		/// Creates a floating point number formatter with default settings.
		/// </summary>
		/// <returns>The default floating point number formatter.</returns>
		internal static FloatNumberFormatter CreateDefault()
		{
			// Unlike the decimal default, DecimalDigits keeps the base default here.
			var numberFormatter = new FloatNumberFormatter { Category = NumberFormatCategory.Number };

			numberFormatter.SetReadOnly();
			return numberFormatter;
		}

		/// <summary>
		/// Creates an invariant culture floating point number formatter with default settings.
		/// </summary>
		/// <returns>The default floating point number formatter.</returns>
		internal static FloatNumberFormatter CreateDefaultInvariant()
		{
			var numberFormatter = new FloatNumberFormatter { CultureName = string.Empty };

			numberFormatter.SetReadOnly();
			return numberFormatter;
		}
	}
}
