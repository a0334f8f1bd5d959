using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Formatters
{
	[Serializable]
	[PersistenceVersion(2, 0)]
	internal class QuarterFormatter : DatePartFormatter
	{
		#region data members

		private readonly string quarterSymbol = Data.Properties.Resources.DatePartFormatter_QuarterSymbol;
		private readonly string quarterSymbolAbbreviated = Data.Properties.Resources.DatePartFormatter_QuarterSymbolAbbreviated;

		#endregion

		/// <summary>
		/// Constructor. Sets short format by default.
		/// </summary>
		public QuarterFormatter()
			: base(DatePartFormatCategory.Abbreviated)
		{
		}

		protected QuarterFormatter(SerializationInfo info, StreamingContext context):base(info,context)
		{
			// The symbols are reloaded from resources on deserialization, so labels follow the
			// current UI language rather than the stored one.
			quarterSymbol = Data.Properties.Resources.DatePartFormatter_QuarterSymbol;
			quarterSymbolAbbreviated = Data.Properties.Resources.DatePartFormatter_QuarterSymbolAbbreviated;
		}

		/// <summary>
		/// Gets the associated time these formatter is associated with.
		/// </summary>
		public override TimeHierarchyLevel TimeLevel
		{
			get
			{
				return TimeHierarchyLevel.Quarter;
			}
		}

		/// <summary>
		/// Implements the Format deviation functionality of the Quarter Formatter
		/// </summary>
		/// <param name="obj">>The integer to format as string</param>
		/// <returns>The Formatted string of the integer</returns>
		public override string Format(object obj)
		{
			// The value must be a boxed int; other types throw InvalidCastException. Only 1 to 4
			// count as quarters.
			int i = (int)obj;
			if (i < 1 || i > 4)
			{
				return FormatInvalid(null);
			}

			string s = string.Empty;
			if (Category == DatePartFormatCategory.Abbreviated)
			{
				s = quarterSymbolAbbreviated;
			}
			else if (Category == DatePartFormatCategory.Full)
			{
				s = quarterSymbol;
			}

			// Produces the prefix followed by the number; any category other than Abbreviated or
			// Full gives just the digit, e.g. "3".
			return s + i.ToString();
		}
		/// <summary>
		/// Implementes Parse of data type object from formatted string
		/// </summary>
		/// <param name="str">String to parse</param>
		/// <returns>Returns data type object corresponding to string</returns>
		public override object Parse(string str)
		{
			Robustness.ValidateArgumentNotNull("str", str);

			string numberPart = str;
			// The full symbol is tried first; if the abbreviated symbol were a prefix of it,
			// checking the abbreviation first would leave stray characters.
			if (str.StartsWithOrdinal(quarterSymbol))
			{
				numberPart = str.Substring(quarterSymbol.Length);
			}
			else if (str.StartsWithOrdinal(quarterSymbolAbbreviated))
			{
				numberPart = str.Substring(this.quarterSymbolAbbreviated.Length);
			}

			// Text without a known prefix is parsed as a bare number; values outside 1 to 4 are
			// not rejected here.
			int value = int.Parse(numberPart, CultureInfo);
			return value;
		}

		#region object overrides

		/// <summary>
		/// Compares if this formatter is equal to the other formatter
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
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

			QuarterFormatter quarter = obj as QuarterFormatter;
			if (quarter == null)
			{
				return false;
			}

			if (!base.Equals(obj))
			{
				return false;
			}

			if (!this.quarterSymbol.EqualsOrdinal(quarter.quarterSymbol))
			{
				return false;
			}

			if (!this.quarterSymbolAbbreviated.EqualsOrdinal(quarter.quarterSymbolAbbreviated))
			{
				return false;
			}

			return true;
		}

		public override int GetHashCode()
		{
			// Symbols are included because Equals compares them, keeping equal formatters on equal
			// hashes.
			const int hashcodeInitializer = 479;
			const int hashcodeMultiplier = 37;

			unchecked
			{
				int hash = hashcodeInitializer;
				hash *= hashcodeMultiplier;
				hash += base.GetHashCode();

				hash *= hashcodeMultiplier;
				hash += this.quarterSymbol.GetHashCodeOrdinal();

				hash *= hashcodeMultiplier;
				hash += this.quarterSymbolAbbreviated.GetHashCodeOrdinal();

				return hash;
			}
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		#endregion
	}
}
