/*
 * Turns a boxed constant into the text of an expression literal, choosing the layout from the data
 * type that visits it. Each method unboxes the stored constant to that type's storage type, so the
 * constant and the visited type must agree or an InvalidCastException follows. Suffixes mark the
 * literal kind: l for long and tick counts, m for currency, and f for single reals.
 */
using System;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
	internal class FormatConstantVisitor : IDataTypeVisitor<string>
	{
		private readonly object constant;

		public FormatConstantVisitor(object constant)
		{
			this.constant = constant;
		}

		public string VisitUndefined()
		{
			throw Internal.Utilities.ExceptionHelper.InvalidOperation("Cannot format an undefined value.");
		}

		public string VisitString()
		{
			return ExpressionUtilities.EscapeStringLiteral((string) constant);
		}

		public string VisitInteger()
		{
			return ((int) constant).ToString(Localization.InvariantCulture);
		}

		public string VisitReal()
		{
			// Make sure that we got a floating point number if the number
			// would parse as an integer (e.g. "1" -> "1.0")
			string sConstant = ((double) constant).ToString("R", Localization.InvariantCulture);
			if ((!sConstant.ContainsOrdinal(Localization.InvariantCulture.NumberFormat.NumberDecimalSeparator))
				&& (!sConstant.ContainsOrdinal("e"))
				&& (!sConstant.ContainsOrdinal("E")))
			{
				sConstant += Localization.InvariantCulture.NumberFormat.NumberDecimalSeparator + "0";
			}
			return sConstant;
		}

		public string VisitDate()
		{
			// Date, DateTime and Time are written as a call around the tick count with the l
			// suffix, so DateTime.MinValue gives Date(0l).
			return "Date(" + ((DateTime) constant).Ticks.ToString(Localization.InvariantCulture) + "l)";
		}

		public string VisitDateTime()
		{
			return "DateTime(" + ((DateTime) constant).Ticks.ToString(Localization.InvariantCulture) + "l)";
		}

		public string VisitTime()
		{
			return "Time(" + ((DateTime) constant).Ticks.ToString(Localization.InvariantCulture) + "l)";
		}

		public string VisitCurrency()
		{
			// A decimal keeps its scale, so 1.50m is written 1.50m.
			return ((decimal) constant).ToString(Localization.InvariantCulture) + "m";
		}

		public string VisitBinary()
		{
			throw Internal.Utilities.ExceptionHelper.NotImplemented("Cannot format a binary value.");
		}

		public string VisitBoolean()
		{
			// Yields True or False.
			return ((bool) constant).ToString(Localization.InvariantCulture);
		}

		public string VisitLongInteger()
		{
			return ((long) constant).ToString(Localization.InvariantCulture) + "l";
		}

		public string VisitTimeSpan()
		{
			return "TimeSpan(" + ((TimeSpan) constant).Ticks.ToString(Localization.InvariantCulture) + "l)";
		}

		public string VisitSingleReal()
		{
			// Make sure that we got a floating point number if the number
			// would parse as an integer (e.g. "1" -> "1.0")
			string sConstant = ((float) constant).ToString("R", Localization.InvariantCulture);
			if ((!sConstant.ContainsOrdinal(Localization.InvariantCulture.NumberFormat.NumberDecimalSeparator))
				&& (!sConstant.ContainsOrdinal("e"))
				&& (!sConstant.ContainsOrdinal("E")))
			{
				sConstant += Localization.InvariantCulture.NumberFormat.NumberDecimalSeparator + "0";
			}
			// The f is appended after any added .0, so 1 becomes 1.0f while 1E+20 becomes 1E+20f.
			return sConstant + "f";
		}
	}
}
