namespace Elteno.Dxp.Data.Access
{
	using System;
	using System.Globalization;

	/// <summary>
	/// Parses formatted values back to objects using the invariant format.
	/// </summary>
	internal sealed class InvariantPromptValueParser : IDataValueTypeVisitor<object>
	{
		/// <summary>
		/// These flags were used by the 6.0 client. When newer servers send this kind of serialized values to old clients
		/// we must just avoid changing behavior, otherwise imports through scripts could stop.
		/// </summary>
		public const DateTimeStyles DateTimeParseFlags = DateTimeStyles.NoCurrentDateDefault | DateTimeStyles.AssumeLocal;

		/// <summary>
		/// This is the exact format used by the XamlWriter class to serialize a DateTime with high precision in the Wpf variable editors.
		/// </summary>
		public const string ExactDateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fffffff";

		private readonly string value;

		public InvariantPromptValueParser(string value)
		{
			this.value = value;
		}
		
		/// <summary>
		/// Exact parsing with DateTimeParseFlags; a string missing the seven fractional digits
		/// fails here and falls back in VisitDateTime.
		/// </summary>
		public static bool TryParseDateTime(string str, out DateTime dateTime)
		{
			return DateTime.TryParseExact(str, ExactDateTimeFormat, CultureInfo.InvariantCulture, DateTimeParseFlags, out dateTime);
		}

		public object VisitBinary()
		{
			return Convert.FromBase64String(this.value);
		}

		public object VisitBool()
		{
			// Case-insensitive, accepts surrounding white space; null or other text throws.
			return bool.Parse(this.value);
		}

		public object VisitDate()
		{
			// Date and Time share the DateTime format.
			return this.VisitDateTime();
		}

		public object VisitTime()
		{
			return this.VisitDateTime();
		}
		
		public object VisitDateTime()
		{
			// Expect this string to pass if it has been serialized with XamlWriter.
			if (TryParseDateTime(this.value, out DateTime dateTime))
			{
				return dateTime;
			}

			// If we can't parse the DateTime as serialized by XamlWriter, we are dealing with 
			// a situation where the user has reset the default value to the system default and 
			// then stored the variable via a python script. Then this library should (in theory) 
			// receive the serialized DateTime by calling ToString on the datetime instance. 
			// This string will use the current regional settings.
			return DateTime.Parse(this.value, CultureInfo.CurrentCulture);
		}

		public object VisitDecimal()
		{
			return decimal.Parse(this.value, CultureInfo.InvariantCulture);
		}

		public object VisitDouble()
		{
			return double.Parse(this.value, CultureInfo.InvariantCulture);
		}

		public object VisitFloat()
		{
			return float.Parse(this.value, CultureInfo.InvariantCulture);
		}

		public object VisitInt()
		{
			return int.Parse(this.value, CultureInfo.InvariantCulture);
		}

		public object VisitLong()
		{
			return long.Parse(this.value, CultureInfo.InvariantCulture);
		}

		public object VisitString()
		{
			// Returned unchanged, including null.
			return this.value;
		}

		public object VisitTimeSpan()
		{
			return TimeSpan.Parse(this.value, CultureInfo.InvariantCulture);
		}
	}
}
