/*
 * Turns a boxed value into an invariant-culture string, with the format chosen by whichever Visit
 * method the caller's DataValueType dispatches to through Accept<string>.
 */
namespace Elteno.Dxp.Data.Access
{
	using System;
	using System.Globalization;

	/// <summary>
	/// Formats a value to a string using the invariant format. 
	/// </summary>
	internal sealed class InvariantPromptValueFormatter : IDataValueTypeVisitor<string>
	{
		private readonly object value;

		public InvariantPromptValueFormatter(object value)
		{
			this.value = value;
		}
		
		public string VisitBinary()
		{
			// The direct cast means a value that is not a byte array throws InvalidCastException.
			return Convert.ToBase64String((byte[])this.value);
		}

		public string VisitBool()
		{
			return FormatInvariant(this.value);
		}

		public string VisitDate()
		{
			return this.VisitDateTime();
		}

		public string VisitTime()
		{
			return this.VisitDateTime();
		}

		public string VisitDateTime()
		{
			// Date and Time share this format, which is the one
			// InvariantPromptValueParser.TryParseDateTime expects, so the string parses back
			// exactly.
			return ((DateTime)this.value).ToString(InvariantPromptValueParser.ExactDateTimeFormat, CultureInfo.InvariantCulture);
		}

		public string VisitDecimal()
		{
			return FormatInvariant(this.value);
		}

		public string VisitDouble()
		{
			return FormatInvariant(this.value);
		}

		public string VisitFloat()
		{
			return FormatInvariant(this.value);
		}

		public string VisitInt()
		{
			return FormatInvariant(this.value);
		}

		public string VisitLong()
		{
			return FormatInvariant(this.value);
		}

		public string VisitString()
		{
			return FormatInvariant(this.value);
		}

		public string VisitTimeSpan()
		{
			return FormatInvariant(this.value);
		}

		private static string FormatInvariant(object value)
		{
			// The invariant culture keeps 1.5 as "1.5" rather than "1,5" under a comma-decimal
			// locale.
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}
}
