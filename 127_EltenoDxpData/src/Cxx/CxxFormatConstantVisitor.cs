/*
 * Turns one boxed constant into a tagged text form, picking the branch by data type through the
 * visitor interface. Each Visit method casts the stored constant to the CLR type it handles and
 * prefixes a "%{Type}" marker to its text. Numbers and ticks are written with the invariant
 * culture, so output does not depend on the current locale. An undefined value cannot be
 * formatted, and a constant whose runtime type does not match the visited type fails at the cast.
 */
using System;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Cxx {
	internal class CxxFormatConstantVisitor : IDataTypeVisitor<string> {
		private readonly object constant;

		public CxxFormatConstantVisitor(object constant) {
			this.constant = constant;
		}

		public string VisitUndefined() {
			throw ExceptionHelper.InvalidOperation("Cannot format an undefined value.");
		}

		public string VisitString() {
			return "%{String}" + ExpressionUtilities.EscapeStringLiteralWithoutPreprocessor((string) constant);
		}

		public string VisitInteger() {
			return "%{Integer}" + ((int) constant).ToString(Localization.InvariantCulture);
		}

		public string VisitReal() {
			// The real value is written as the 64-bit integer holding its IEEE bit pattern, so the
			// exact double, including NaN and signed zero, survives the round trip through text.
			var longRepr = BitConverter.DoubleToInt64Bits((double) constant);
			return "%{RealAsLong}" + longRepr;
		}

		/// <summary>
		/// Date, DateTime and Time all write the DateTime's tick count and differ only in the tag.
		/// </summary>
		public string VisitDate() {
			return "%{Date}" + ((DateTime) constant).Ticks.ToString(Localization.InvariantCulture);
		}

		public string VisitDateTime() {
			return "%{DateTime}" + ((DateTime) constant).Ticks.ToString(Localization.InvariantCulture);
		}

		public string VisitTime() {
			return "%{Time}" + ((DateTime) constant).Ticks.ToString(Localization.InvariantCulture);
		}

		public string VisitCurrency() {
			return "%{Currency}" + ((decimal) constant).ToString(Localization.InvariantCulture);
		}

		/// <summary>
		/// Bytes are written as decimal numbers separated by commas inside parentheses: bytes 1 and
		/// 255 give "%{Binary}(1,255)", and an empty object gives "%{Binary}()".
		/// </summary>
		public string VisitBinary() {
			var val = (BinaryLargeObject) constant;
			var sb = new System.Text.StringBuilder();
			sb.Append("%{Binary}(");
			var comma = "";
			// The separator is empty before the first byte and a comma for every byte after it, so
			// no trailing comma is produced.
			foreach (byte x in val.GetBytes()) {
				sb.Append(comma);
				comma = ",";
				sb.Append(x.ToString(Localization.InvariantCulture));
			}

			sb.Append(')');
			return sb.ToString();
		}

		public string VisitBoolean() {
			return "%{Boolean}" + ((bool) constant).ToString(Localization.InvariantCulture);
		}

		public string VisitLongInteger() {
			return "%{LongInteger}" + ((long) constant).ToString(Localization.InvariantCulture);
		}

		public string VisitTimeSpan() {
			return "%{TimeSpan}" + ((TimeSpan) constant).Ticks.ToString(Localization.InvariantCulture);
		}

		public string VisitSingleReal() {
			var intRepr = FloatingPoint.FloatToInt32Bits((float) constant);
			return "%{SingleAsInt}" + intRepr;
		}
	}
}
