/*
 * Formats and parses week-of-year numbers, optionally prefixed by a localized week symbol chosen
 * from the formatter's category. Both symbols come from resources rather than from serialized
 * data, and they are reassigned on deserialization. Equality and hashing include the symbols along
 * with the base formatter state.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
namespace Elteno.Dxp.Data.Formatters
{
	[Serializable]
	[PersistenceVersion(2, 0)]
	internal class WeekFormatter : DatePartFormatter
	{
		private readonly string weekSymbol = Resources.DatePartFormatter_WeekSymbol;
		private readonly string weekSymbolAbbreviated = Resources.DatePartFormatter_WeekSymbolAbbreviated;
		public WeekFormatter()
			: base(DatePartFormatCategory.Numeric)
		{
		}
		protected WeekFormatter(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.weekSymbol = Resources.DatePartFormatter_WeekSymbol;
			this.weekSymbolAbbreviated = Resources.DatePartFormatter_WeekSymbolAbbreviated;
		}
		public override TimeHierarchyLevel TimeLevel
		{
			get
			{
				return TimeHierarchyLevel.Week;
			}
		}
		public override string Format(object obj)
		{
			// The cast throws for anything but a boxed int, and values outside 1 to 53 go to
			// FormatInvalid. For example, 7 gets the abbreviated symbol in Abbreviated category
			// and no symbol in Numeric category.
			int week = (int)obj;
			if (week < 1 || week > 53)
			{
				return base.FormatInvalid(null);
			}
			string symbol = string.Empty;
			if (base.Category == DatePartFormatCategory.Abbreviated)
			{
				symbol = this.weekSymbolAbbreviated;
			}
			else if (base.Category == DatePartFormatCategory.Full)
			{
				symbol = this.weekSymbol;
			}
			return symbol + week.ToString();
		}
		public override object Parse(string str)
		{
			Robustness.ValidateArgumentNotNull("str", str);
			string numberText = str;
			// The full symbol is checked first, and text with neither prefix is parsed whole. The
			// parse uses the formatter's culture, does no range check, and throws on non-numeric
			// text.
			if (str.StartsWithOrdinal(this.weekSymbol))
			{
				numberText = str.Substring(this.weekSymbol.Length);
			}
			else if (str.StartsWithOrdinal(this.weekSymbolAbbreviated))
			{
				numberText = str.Substring(this.weekSymbolAbbreviated.Length);
			}
			return int.Parse(numberText, this.CultureInfo);
		}
		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			WeekFormatter weekFormatter = obj as WeekFormatter;
			if (weekFormatter == null)
			{
				return false;
			}
			return base.Equals(obj) && this.weekSymbol.EqualsOrdinal(weekFormatter.weekSymbol) && this.weekSymbolAbbreviated.EqualsOrdinal(weekFormatter.weekSymbolAbbreviated);
		}
		public override int GetHashCode()
		{
			// Seeds with 347 and folds in the base hash and both symbol hashes with multiplier 37,
			// matching the fields that Equals compares.
			return ((347 * 37 + base.GetHashCode()) * 37 + this.weekSymbol.GetHashCodeOrdinal()) * 37 + this.weekSymbolAbbreviated.GetHashCodeOrdinal();
		}
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}
	}
}
