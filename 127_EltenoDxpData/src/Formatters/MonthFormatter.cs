using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Formatters
{
	/// <summary>
	/// A formatter for the month of a year, given as a number from 1 (January) to 12.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	internal class MonthFormatter : DatePartFormatter
	{
		/// <summary>
		/// Creates a new instance that shows abbreviated month names.
		/// </summary>
		public MonthFormatter() : base(DatePartFormatCategory.Abbreviated)
		{
		}

		/// <summary>
		/// Serialization constructor for this class.
		/// </summary>
		protected MonthFormatter(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Gets the date part for the formatter.
		/// </summary>
		public override TimeHierarchyLevel TimeLevel
		{
			get { return TimeHierarchyLevel.Month; }
		}

		/// <summary>
		/// Converts the month number (1 to 12) to its number, abbreviated name or full name,
		/// by the category.
		/// </summary>
		/// <param name="obj">An integer containing the month number.</param>
		/// <returns>The month as text.</returns>
		public override string Format(object obj)
		{
			int value = (int)obj;
			if (value < 1 || value > 12) return FormatInvalid(null);

			if (Category == DatePartFormatCategory.Numeric)
			{
				return value.ToString(CultureInfo);
			}

			var list = Category == DatePartFormatCategory.Abbreviated ?
				CultureInfo.DateTimeFormat.AbbreviatedMonthNames : CultureInfo.DateTimeFormat.MonthNames;

			return list[value - 1];
		}

		/// <summary>
		/// Converts a month name (abbreviated or full) or a month number to the month number.
		/// </summary>
		/// <param name="str">A string containing a month name or number.</param>
		/// <returns>The month number, 1 to 12.</returns>
		/// <exception cref="System.FormatException">The text is neither a month name nor a number.</exception>
		public override object Parse(string str)
		{
			int index = Array.IndexOf(CultureInfo.DateTimeFormat.AbbreviatedMonthNames, str);
			if (index == -1)
			{
				index = Array.IndexOf(CultureInfo.DateTimeFormat.MonthNames, str);
			}

			if (index == -1)
			{
				return int.Parse(str, CultureInfo);
			}

			return index + 1;
		}

		/// <summary>
		/// Determines whether the specified formatter is a month formatter with equal settings.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
				return true;

			if (!(obj is MonthFormatter))
				return false;

			return base.Equals(obj);
		}

		/// <summary>
		/// Serves as a hash function for a <see cref="MonthFormatter"/> object.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode() + 983;
		}

		/// <summary>
		/// Serializes this <see cref="MonthFormatter"/> for the <see cref="ISerializable" /> system.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}
	}
}
