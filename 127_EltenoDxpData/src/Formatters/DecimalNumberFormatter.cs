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
	/// Formatter for Currency values held as System.Decimal. Values that overflow decimal fall back
	/// to RealNumberFormatter when formatting, and become FormatException when parsing.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	[DoNotUseOutsideAssembly]
	internal class DecimalNumberFormatter : NumberFormatter
	{
		/// <summary>
		/// Number of optional fraction digits used in automatic-decimal mode. Set through
		/// DecimalPrecision so the format string stays in step.
		/// </summary>
		private short decimalPrecision;
		private string autoDecimalFormatString;
		private decimal percentageMax;
		private decimal percentageMin;

		[DoNotUseOutsideAssembly]
		internal DecimalNumberFormatter()
		{
			this.SetProperties();
		}

		[DoNotUseOutsideAssembly]
		internal DecimalNumberFormatter(NumberFormatter numberFormatter)
			: base(numberFormatter)
		{
			this.SetProperties();
		}

		protected DecimalNumberFormatter(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.SetProperties();
		}

		/// <summary>
		/// Setting this rebuilds AutoDecimalFormatString. With 15 the string is "#,0." followed by
		/// 15 '#', giving group separators and up to 15 fraction digits with trailing zeros
		/// dropped.
		/// </summary>
		protected short DecimalPrecision
		{
			get
			{
				return this.decimalPrecision;
			}

			set
			{
				this.decimalPrecision = value;
				// A negative precision makes the string constructor throw
				// ArgumentOutOfRangeException.
				this.autoDecimalFormatString = @"#,0." + new string('#', this.decimalPrecision);
			}
		}

		protected string AutoDecimalFormatString
		{
			get { return this.autoDecimalFormatString; }
		}

		protected decimal PercentageMax
		{
			get
			{
				return this.percentageMax;
			}

			set
			{
				this.percentageMax = value;
			}
		}

		protected decimal PercentageMin
		{
			get
			{
				return this.percentageMin;
			}

			set
			{
				this.percentageMin = value;
			}
		}

		/// <summary>
		/// Checks if this object is identical to the specified object.
		/// </summary>
		/// <param name="obj">The object to compare with.</param>
		/// <returns>True if this object is equal to <paramref name="obj"/>; False otherwise.</returns>
		public override bool Equals(object obj)
		{
			if(ReferenceEquals(this, obj))
			{
				return true;
			}

			if(obj == null)
			{
				return false;
			}

			// Subclasses are accepted by the type test here. The ValidDataType check below is what
			// separates them.
			var other = obj as DecimalNumberFormatter;
			if(other == null)
			{
				return false;
			}

			if(!ReferenceEquals(this.ValidDataType(), other.ValidDataType())) // Explicit call to ValidDataType() is needed to avoid recursion.
			{
				return false;
			}

			if (!base.Equals((object)other))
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
			// Offsets the base hash so this type hashes differently from a base formatter with the
			// same settings.
			return 269 + base.GetHashCode();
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
			try
			{
				// Convert can throw OverflowException, for example for a double beyond decimal
				// range. That case is routed to the real-number formatter below.
				var number = Convert.ToDecimal(obj, CultureInfo.InvariantCulture);
				return NumberFormatter.TruncateValue(this.Format(number));
			}
			catch (OverflowException)
			{
				// Fall back on the real number formatter in case this can't hold the number.
				var realFormatter = new RealNumberFormatter(this);
				return realFormatter.Format(obj);
			}
		}

		/// <summary>
		/// Parses a string representing a number and returns the value.
		/// </summary>
		/// <param name="str">A string containing the number.</param>
		/// <returns>A decimal number.</returns>
		/// <exception cref="FormatException">The string is not a valid number.</exception>
		public override object Parse(string str)
		{
			try
			{
				// ExactParse skips the percent and short-suffix handling and takes the text as a
				// plain number.
				if (this.ExactParse)
				{
					return decimal.Parse(str, this.NumberStyles, this.FormatInfo);
				}
				bool isPercent = false;
				ParsedShortFormatting split = null;
				// A percent formatter never looks for short suffixes. Text without a percent sign
				// is left unscaled.
				if (this.IsPercentFormatter)
				{
					isPercent = this.TrimPercentSymbol(ref str);
				}
				else if (this.ParseShortFormatting(str, out split))
				{
					str = split.TrimmedValue;
				}
				decimal value = decimal.Parse(str, this.NumberStyles, this.FormatInfo);
				if (isPercent)
				{
					value /= new decimal(MaxStringLength, 0, 0, false, 1);
				}
				else if (split != null)
				{
					// Math.Pow returns a double, and the cast to decimal throws OverflowException
					// for very large exponents. The catch below turns that into FormatException.
					value *= (decimal)Math.Pow(10, split.Exponent);
				}
				return value;
			}
			catch (OverflowException e)
			{
				// Callers only need to handle FormatException for bad or out-of-range text.
				throw new FormatException(e.Message, e);
			}
		}

		/// <summary>
		/// Parses a string representing a number and returns the value.
		/// </summary>
		/// <param name="str">A string containing the number.</param>
		/// <param name="result">Upon success, the parsed decimal number; null otherwise.</param>
		/// <returns>true if parse succeeded; false otherwise.</returns>
		public override bool TryParse(string str, out object result)
		{
			decimal number;

			// Unlike Parse, nothing here catches OverflowException. The scaling steps below can
			// still throw for extreme values or exponents.
			if (this.ExactParse)
			{
				if (decimal.TryParse(str, this.NumberStyles, this.FormatInfo, out number))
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

			if (decimal.TryParse(str, this.NumberStyles, this.FormatInfo, out number))
			{
				if (isPercent)
				{
					number /= new decimal(MaxStringLength, 0, 0, false, 1);
				}
				else if (split != null)
				{
					number *= (decimal)Math.Pow(10, split.Exponent);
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
			return DataType.Currency;
		}

		/// <summary>
		/// Sets formatter properties.
		/// </summary>
		protected virtual void SetProperties()
		{
			this.DecimalPrecision = 15;
			// All 96 mantissa bits set with scale 2 gives decimal.MaxValue / 100, which is about
			// 7.9e26. Any larger value would overflow when multiplied for percent display.
			this.PercentageMax = new decimal(-1, -1, -1, false, 2);
			// Same magnitude, negative. Together the two bounds keep the percent scaling within
			// decimal range.
			this.PercentageMin = new decimal(-1, -1, -1, true, 2);
		}

		/// <summary>
		/// Formats a number without decimal
		/// </summary>
		protected string FormatWithoutDecimals(object obj)
		{
			// Drops the fraction toward zero, for example 2.7 becomes 2 and -2.7 becomes -2,
			// before normal formatting.
			decimal number = decimal.Truncate(Convert.ToDecimal(obj, CultureInfo.InvariantCulture));
			return NumberFormatter.TruncateValue(this.Format(number));
		}

		/// <summary>
		/// Formats the number.
		/// </summary>
		/// <param name="value">The value to format.</param>
		/// <returns>A formatted string representing the number.</returns>
		private string Format(decimal value)
		{
			// Short formatting takes priority over automatic decimals and over the plain format
			// string.
			if (this.ShortFormattingEnabled && this.SupportsShortFormatting)
			{
				string returnString = this.FormatWithShortFormatting(value);
				if (value < 0)
				{
					// The sign is removed because the pattern chosen for negatives supplies its
					// own sign. Without this the sign would appear twice.
					returnString = this.RemoveLeadingNegativeSign(returnString);
				}
				return Localization.FormatInvariant(this.GetPattern(value < 0), returnString);
			}

			if (this.DecimalDigitsMode == DecimalDigitsMode.Auto && this.SupportsAutoDecimals)
			{
				if (this.Category == NumberFormatCategory.Percentage)
				{
					// Values outside the bounds are shown as NA in the percent pattern instead of
					// overflowing on the multiply below.
					if (value < this.PercentageMin || value > this.PercentageMax)
					{
						return Localization.FormatInvariant(this.GetPercentagePattern(value < 0), this.FormatInvalid("NA"));
					}
					value *= new decimal(MaxStringLength, 0, 0, false, 1);
				}

				string returnString = this.FormatWithAutoDecimals(value);
				if (value < 0)
				{
					returnString = this.RemoveLeadingNegativeSign(returnString);
				}
				return Localization.FormatInvariant(this.GetPattern(value < 0), returnString);
			}

			// Only the fixed-digit path uses FormatString directly with the culture's FormatInfo.
			return value.ToString(this.FormatString, this.FormatInfo);
		}

		/// <summary>
		/// Special-cases the formatting of automatic decimal mode of decimal numbers to address formatting faults in .Net for
		/// high and low precision numbers.
		/// </summary>
		/// <param name="value">The value to format with automatic decimals.</param>
		/// <returns>The value formatted with automatic decimals.</returns>
		private string FormatWithAutoDecimals(decimal value)
		{
			NumberFormatInfo nf = this.GetPlainNumberFormat(this.DecimalPrecision);
			
			// A round trip checks for lost digits. If the 15-digit text does not parse back to the
			// same value, it is reformatted with up to 99 fraction digits so nothing is cut off.
			string returnString = value.ToString(this.AutoDecimalFormatString, nf);
			try
			{
				// Will throw if we have too high or too low value to fit in a decimal
				if (decimal.Parse(returnString, nf) != value)
				{
					returnString = value.ToString(@"#,0." + new string('#', 99), GetPlainNumberFormat(99));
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
		private string FormatWithShortFormatting(decimal value)
		{
			int digits;
			if (value == 0)
			{
				digits = 0;
			}
			else
			{
				// This is the power-of-ten magnitude of the value, for example 12,345 gives 4 and
				// 0.05 gives -2. The double conversion can round the log near exact powers of ten.
				digits = (int)Math.Floor(Math.Log10((double)Math.Abs(value)));
			}
			var symbolString = string.Empty;
			bool valueIsBigger = digits >= 0;

			ShortFormattingSymbol decimalSymbol = null;

			// The scheme's symbols appear to need ordering by descending exponent. The first
			// symbol with an exponent at or below the magnitude wins, for example 12,345 with a
			// 3-exponent symbol gives 12.345 plus that symbol.
			foreach (ShortFormattingSymbol symbol in this.ShortFormattingSymbolScheme.Symbols)
			{
				if (symbol.Exponent < 0)
				{
					// Values of 1 or more never take a fractional symbol. If no non-negative
					// symbol fits, no suffix is added.
					if (valueIsBigger)
					{
						symbolString = string.Empty;
						break;
					}
					// The last negative-exponent symbol passed is remembered, so a small value
					// falls back to the smallest-exponent symbol when none matches.
					decimalSymbol = symbol;
				}
				if (digits >= symbol.Exponent)
				{
					var factor = Math.Pow(10, symbol.Exponent);
					value /= (decimal)factor;
					symbolString = symbol.Symbol;
					decimalSymbol = null;
					break;
				}
			}
			if (decimalSymbol != null)
			{
				var factor = Math.Pow(10, decimalSymbol.Exponent);
				value /= (decimal)factor;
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
		/// Creates a decimal number formatter with default settings.
		/// </summary>
		/// <returns>The default decimal number formatter.</returns>
		internal static DecimalNumberFormatter CreateDefault()
		{
			// Shared default instances are made read-only so that callers cannot change them.
			var numberFormatter = new DecimalNumberFormatter
			{
				Category = NumberFormatCategory.Number,
				DecimalDigits = 2
			};

			numberFormatter.SetReadOnly();
			return numberFormatter;
		}

		/// <summary>
		/// Creates an invariant culture decimal number formatter with default settings.
		/// </summary>
		/// <returns>The default decimal number formatter.</returns>
		internal static DecimalNumberFormatter CreateDefaultInvariant()
		{
			var numberFormatter = new DecimalNumberFormatter
			{
				CultureName = string.Empty,
			};

			numberFormatter.SetReadOnly();
			return numberFormatter;
		}
	}
}
