using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data.Collections;

namespace Elteno.Dxp.Data.Formatters
{
	/// <summary>
	/// A formatter for the day of week
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
    internal class DayOfWeekFormatter : DatePartFormatter
	{
		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public DayOfWeekFormatter() : base(DatePartFormatCategory.Abbreviated)
		{
		}

		/// <summary>
		/// Serialization constructor for this class.
		/// </summary>
		protected DayOfWeekFormatter(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Gets the date part for the formatter
		/// </summary>
		public override TimeHierarchyLevel TimeLevel
		{
			get { return TimeHierarchyLevel.DayOfWeek; }
		}

		/// <summary>
		/// Converts the specified number representation to a day of week.
		/// </summary>
		/// <param name="obj">An integer containing the number to convert.</param>
		/// <returns>A string representation of the integer input</returns>
		public override string Format(object obj)
		{
			// A non-integer or boxed non-int value throws InvalidCastException here.
			int value = (int) obj;
			// Values 0 to 6 index the culture's day name arrays; anything outside that range shows
			// as the empty-value text.
			if (value < 0 || value > 6) return FormatInvalid(null);

			if (Category == DatePartFormatCategory.Numeric)
			{
				// Numeric numbering counts from 1, so 0 shows as "1".
				return string.Empty + (value + 1);
			}

			var list = Category == DatePartFormatCategory.Abbreviated ?
				CultureInfo.DateTimeFormat.AbbreviatedDayNames : CultureInfo.DateTimeFormat.DayNames;

			return list[value];
		}

		/// <summary>
		/// Converts the specified string representation of a day (abbreviated or long form) to the corresponding day of week.
		/// If the conversion fails, a <c>FormatException</c> is thrown.
		/// </summary>
		/// <param name="str">A string containing a value to convert.</param>
		/// <returns>An integer containing the day of week represented by the string.</returns>
		/// <exception cref="System.FormatException">The <i>str</i> parameter does not contain a day name or an integer that is in the appropriate format.</exception>
		public override object Parse(string str)
		{
			// The exact, case-sensitive abbreviated name is tried first, then the full name, then
			// a number.
			int index = Array.IndexOf(CultureInfo.DateTimeFormat.AbbreviatedDayNames, str);
			if (index == -1)
			{
				index = Array.IndexOf(CultureInfo.DateTimeFormat.DayNames, str);
			}
			if (index == -1)
			{
				// A number is read as 1-based, the inverse of the Numeric format: "1" gives 0.
				// The result is not range-checked.
				return int.Parse(str, CultureInfo) - 1;
			}
			return index;
		}

		/// <summary>
		/// Determines whether the specified <see cref="DayOfWeekFormatter"/> is equal
		/// with the current <c>DayOfWeekFormatter</c>
		/// </summary>
		/// <param name="obj">
		/// The <see cref="DayOfWeekFormatter"/> object to compare with the current <see cref="DayOfWeekFormatter"/>
		/// </param>
		/// <returns>
		/// <c>true</c> if the specified <c>DayOfWeekFormatter</c> is equal
		/// to the current <c>DayOfWeekFormatter</c>; otherwise, false.
		/// </returns>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
				return true;

			if (obj == null)
				return false;

			DayOfWeekFormatter other = obj as DayOfWeekFormatter;
			if (ReferenceEquals(other, null))
				return false;

			if (!base.Equals(obj))
				return false;

			return true;
		}

		/// <summary>
		/// Serves as a hash function for a <see cref="DayOfWeekFormatter"/> object
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="DayOfWeekFormatter"/>
		/// </returns>
		public override int GetHashCode()
		{
			// Offsets the base hash so a DayOfWeekFormatter hashes apart from other date part
			// formatters with equal settings.
			int hash = base.GetHashCode() + 977;

			return hash;
		}

		/// <summary>
		/// Serializes this <see cref="DayOfWeekFormatter"/> for the <see cref="ISerializable" /> system
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}
	}
}
