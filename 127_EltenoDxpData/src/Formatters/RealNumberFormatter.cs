using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Formatters
{
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal class RealNumberFormatter : NumberFormatter
	{
		#region data members

		/// <summary>
		/// Instance variables
		/// </summary>
		private short decimalPrecision;

		private string autoDecimalFormatString;

		private double percentageMax;
		private double percentageMin;

		#endregion

		#region constructors

		/// <summary>
		/// Constructor. The default category is Number. 
		/// </summary>
		internal RealNumberFormatter()
		{
			SetProperties();
		}

		/// <summary>
		/// Constructor. Creates a new object and copies all property values from the specified NumberFormatter.
		/// </summary>
		/// <param name="numberFormatter">The formatter to copy from.</param>
		[DoNotUseOutsideAssembly]
		internal RealNumberFormatter(NumberFormatter numberFormatter) : base(numberFormatter)
		{
			SetProperties();
		}

		protected RealNumberFormatter(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			SetProperties();
		}

		#endregion

		#region properties

		/// <summary>
		/// Gets the decimal precision value.
		/// </summary>
		protected short DecimalPrecision
		{
			get
			{
				return decimalPrecision;
			}
			set
			{
				decimalPrecision = value;
				// Keeps the auto format string in step with the precision; 15 gives "#,0."
				// followed by 15 '#' characters.
				this.autoDecimalFormatString ="#,0." + new string('#', decimalPrecision);
			}
		}

		/// <summary>
		/// Gets the auto decimal format string.
		/// </summary>
		protected string AutoDecimalFormatString
		{
			get
			{
				return autoDecimalFormatString;
			}
		}

		/// <summary>
		/// Gets or sets the Percentage max number value.
		/// </summary>
		protected double PercentageMax
		{
			get
			{
				return percentageMax;
			}
			set
			{
				percentageMax = value;
			}
		}

		/// <summary>
		/// Gets or sets the Percentage min number value.
		/// </summary>
		protected double PercentageMin
		{
			get
			{
				return percentageMin;
			}
			set
			{
				percentageMin = value;
			}
		}
		#endregion

		#region object overriden methods

		/// <summary>
		/// Checks if the current object is equal to the other object.
		/// </summary>
		/// <param name="obj">The object to compare with.</param>
		/// <returns>True or false.</returns>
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

			RealNumberFormatter other = obj as RealNumberFormatter;
			if (other == null)
			{
				return false;
			}

			// Formatters that share the base state but target different data types are not equal.
			if (!ReferenceEquals(this.ValidDataType(), other.ValidDataType()))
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
		/// Gets the hash code for the object.
		/// </summary>
		/// <returns>The hash code of the current object.</returns>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		#endregion

		#region member functions

		/// <summary>
		/// Formats the specified object to a string depending on the current category.
		/// </summary>
		/// <param name="obj">The object to format.</param>
		/// <remarks>Can only be applied to data values of type Real.</remarks>
		public override string Format(object obj)
		{
			double value = Convert.ToDouble(obj);
            var result = FormatDouble(value);
			return TruncateValue(result);
		}

		/// <summary>
		/// Parses the specified string and return value.
		/// </summary>
		/// <param name="str">The string to parse.</param>
		/// <returns>The parsed value. Generic object for possibling for easy trial and error parsing.</returns>
		public override object Parse(string str)
		{
			try
			{
				if (ExactParse)
				{
					// Exact parsing uses the formatter's style and culture only, without percent
					// or short-scale handling or the invariant fallback.
					return double.Parse(str, this.NumberStyles, FormatInfo);
				}

				bool percent = false;
				ParsedShortFormatting prefix = null;
				if (this.IsPercentFormatter)
				{
					// Percent and short-scale suffixes are mutually exclusive; a percent formatter
					// never tries symbol parsing.
					percent = TrimPercentSymbol(ref str);
				}
				else if (ParseShortFormatting(str, out prefix))
				{
					str = prefix.TrimmedValue;
				}
				double returnvalue;

				if (!double.TryParse(str, this.NumberStyles, FormatInfo, out returnvalue))
				{
					//For backward compatability, ex. "1E+2" and "infinity"
					returnvalue = double.Parse(str, this.NumberStyles, NumberFormatInfo.InvariantInfo);
				}

				if (percent)
				{
					returnvalue /= 100;
				}
				else if (prefix != null)
				{
					// Undoes the symbol scaling, e.g. "1.5" with exponent 6 becomes 1500000.
					returnvalue *= Math.Pow(10d, prefix.Exponent);
				}

				return returnvalue;
			}
			catch (OverflowException e)
			{
				throw new FormatException(e.Message, e);
			}
		}

        public override bool TryParse(string str, out object result)
        {
            if (ExactParse)
            {
                double value;
                bool success = double.TryParse(str, this.NumberStyles, FormatInfo, out value);
                // Unlike Parse, TryParse rejects NaN and infinities as failures.
                if (success && !(double.IsNaN(value) || double.IsInfinity(value)))
                {
                    result = value;
                    return true;
                }

                result = null;
                return false;
            }

            bool percent = false;
            ParsedShortFormatting prefix = null;
            if (this.IsPercentFormatter)
            {
                percent = TrimPercentSymbol(ref str);
            }
            else if (ParseShortFormatting(str, out prefix))
            {
                str = prefix.TrimmedValue;
            }
            double returnvalue;

            if (double.TryParse(str, this.NumberStyles, FormatInfo, out returnvalue) && !(double.IsNaN(returnvalue) || double.IsInfinity(returnvalue)))
            {
                if (percent)
                {
                    returnvalue /= 100;
                }
                else if (prefix != null)
                {
                    returnvalue *= Math.Pow(10d, prefix.Exponent);
                }

                result = returnvalue;
                return true;
            }

            result = null;
            return false;
        }

		/// <summary>
		/// Gets the valid data type to format for this formatter.
		/// </summary>
		/// <returns>The data type.</returns>
		internal override DataType ValidDataType()
		{
			return DataType.Real;
		}

		internal override CxxFormatter CreateCxxFormatter()
		{
			return CreateCxxNumberFormatter();
		}

		/// <summary>
		/// Set greneral format for the RealNumberFormatter
		/// </summary>
		protected virtual void SetProperties()
		{
			DecimalPrecision = 15;
			// Values outside this range give an NA text; within it, multiplying by 100 stays
			// inside double's maximum.
			PercentageMax = 1.7976931348623156e+306;
			PercentageMin = -1.7976931348623156e+306;
		}

		internal override string GetGeneralFormat()
		{
			return "G15";
		}

		/// <summary>
		/// Formats the value as an integer.
		/// </summary>
		/// <param name="obj">The object to format</param>
		/// <returns>The formatted string.</returns>
		protected string FormatWithoutDecimals(object obj)
		{
			double value = Math.Truncate(Convert.ToDouble(obj, CultureInfo.InvariantCulture));
			string result = FormatDouble(value);
			return TruncateValue(result);
		}

        private string FormatDouble(double value)
        {
            if (ShortFormattingEnabled && SupportsShortFormatting)
            {
                var formattedValue = FormatWithShortFormatting(value);
                // The sign is removed here and put back by the negative pattern, so it is not
                // shown twice.
                if (value < 0)
                {
                    formattedValue = RemoveLeadingNegativeSign(formattedValue);
                }

                return Localization.FormatInvariant(GetPattern(value < 0), formattedValue);
            }
            if (DecimalDigitsMode == DecimalDigitsMode.Auto && this.SupportsAutoDecimals)
            {
                if (Category == NumberFormatCategory.Percentage)
                {
                    if (value < this.PercentageMin || value > this.PercentageMax)
                    {
                        return Localization.FormatInvariant(GetPercentagePattern(value < 0), FormatInvalid("NA"));
                    }
                    // The range check uses the unscaled value; 0.254 is formatted as 25.4.
                    value = value * 100;   // multiply by 100 before formating percentage strings
                }
                var formattedValue = FormatWithAutoDecimals(value);
                if (value < 0)
                {
                    formattedValue = RemoveLeadingNegativeSign(formattedValue);
                }
                return Localization.FormatInvariant(GetPattern(value < 0), formattedValue);
            }

            // Fixed-digit and custom formats go straight to the .NET format string and the
            // formatter's culture.
            return value.ToString(FormatString, FormatInfo);
        }

		/// <summary>
		/// Formats the specified value if the decimal digits mode is set to Auto.
		/// </summary>
		/// <param name="value">The number to format.</param>
		/// <returns>The formatted number.</returns>
		private string FormatWithAutoDecimals(double value)
		{

			NumberFormatInfo plainNumberFormat = this.GetPlainNumberFormat(this.DecimalPrecision);

			string formattedValue = value.ToString(this.AutoDecimalFormatString, plainNumberFormat);

			try
			{
				// If the "#,0.###…" output does not round-trip to about the same value, e.g. for
				// very large or very small magnitudes, G with the same precision is used instead.
				if (!FloatingPoint.AlmostEqual(double.Parse(formattedValue, plainNumberFormat), value))
				{
					formattedValue = value.ToString("G" + this.DecimalPrecision.ToString(CultureInfo.InvariantCulture), plainNumberFormat);
				}
			}
			catch (OverflowException)
			{
				// catch overflow exception and return value.
			}
			catch (FormatException)
			{
				// if unable to parse string, return format.
			}

			return formattedValue;
		}

		/// <summary>
		/// Formats the specified number to a string depending on the current ShortSymbols setting.
		/// </summary>
		/// <param name="value">The number to format.</param>
		private string FormatWithShortFormatting(double value)
		{
			int exponent;
			if (value == 0)
			{
				exponent = 0;
			}
			else
			{
				// Decimal exponent of the magnitude, e.g. 1234.1 gives 3 and 0.05 gives -2.
				exponent = (int)(Math.Floor(Math.Log10(Math.Abs(value))));
			}

			string symbol = string.Empty;
			bool positiveOrZero = exponent >= 0;
			ShortFormattingSymbol minSymbol = null;

			// Symbols are sorted from largest exponent down, so the first symbol not above the
			// value's exponent wins.
			foreach (ShortFormattingSymbol s in this.ShortFormattingSymbolScheme.Symbols)
			{
				if (s.Exponent < 0)
				{
					// Positive exponents never use a negative-exponent symbol; with no larger
					// match the value keeps no symbol.
					if (positiveOrZero)
					{
						symbol = string.Empty;
						break;
					}
					// Keeps the last, smallest negative symbol seen, so values below every symbol
					// still get scaled by the smallest one.
					minSymbol = s;
				}

				if (exponent >= s.Exponent)
				{
					// Example with symbols 6 and 3: 1234.1 has exponent 3, so it becomes 1.2341
					// with the exponent-3 symbol.
					double d = Math.Pow(10, s.Exponent);
					value /= d;
					symbol = s.Symbol;
					minSymbol = null;
					break;
				}
			}

			if (minSymbol != null)
			{
				double d = Math.Pow(10, minSymbol.Exponent);
				value /= d;
				symbol = minSymbol.Symbol;
			}

			string s2;
			if (this.DecimalDigitsMode == DecimalDigitsMode.Auto)
			{
				s2 = FormatWithAutoDecimals(value) + symbol;
			}
			else
			{
				s2 = value.ToString("N", this.GetPlainNumberFormat()) + symbol;
			}

			return s2;
		}

		/// <summary>
		/// Creates the default number double formatter
		/// </summary>
		/// <returns>Thre real number formatter instance</returns>
		[SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]
		internal static RealNumberFormatter CreateDefault()
		{
			RealNumberFormatter formatter =
				new RealNumberFormatter
					{
						Category = NumberFormatCategory.Number
					};

			// Shared default instances are read-only so callers cannot change them.
			formatter.SetReadOnly();
			return formatter;
		}

		/// <summary>
		/// Creates the default number double formatter using invariant culture neutral numbers formats.
		/// </summary>
		/// <returns>Thre real number formatter instance.</returns>
		[SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]
		internal static RealNumberFormatter CreateDefaultInvariant()
		{
			RealNumberFormatter formatter =
				new RealNumberFormatter
					{
						CultureName = string.Empty
					};

			formatter.SetReadOnly();
			return formatter;
		}

		#endregion
	}
}
