/*
 * Converts a Range to and from text of the form "low;high", parsing and formatting both numbers
 * with the given culture. All other source and target types go to the base converter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// A TypeConverter for the Range type, used for
	/// reading and writing.
	/// </summary>
	[DoNotUseOutsideAssembly]
	sealed class RangeConverter : ExpandableObjectConverter {
		/// <inheritdoc/>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
			if (sourceType == typeof(string)) {
				return true;
			}
			return base.CanConvertFrom(context, sourceType);
		}
		
		/// <inheritdoc/>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
			Robustness.ValidateArgumentNotNull("value", value);
			var text = value as String;
			if (null != text) {
				try {
					// With the invariant culture, "0.5;2" parses to Range(0.5, 2). Any parts after
					// the second are ignored.
					string[] s = text.Split(';');
					double low = double.Parse(s[0], culture);
					double high = double.Parse(s[1], culture);
					return new Range(low, high);
				} catch (ArgumentException) { } 
				  catch (FormatException) { }
				  catch (OverflowException) { }
				// A format, overflow or argument failure from either parse ends up here as a
				// single ArgumentException, without the original exception.
				throw new ArgumentException("The arguments are not valid");
			} else {
				return base.ConvertFrom(context, culture, value);
			}
		}

		/// <inheritdoc/>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
			// Only Range-to-string is handled here. Writing Low and High in the same culture used
			// for reading makes the output parse back to the same bounds.
			if (value is Range && destinationType == typeof(string)) {
				var r1 = (Range)value;
				// Writes the same low;high layout, formatted with the given culture.
				return r1.Low.ToString(culture) + ";" + r1.High.ToString(culture);
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
