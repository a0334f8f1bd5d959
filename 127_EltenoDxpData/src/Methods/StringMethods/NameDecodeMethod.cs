/*
 * Declares the row method "NameDecode", which passes each valid string through
 * NameEncoderDecoder.Decode and returns null for an invalid input.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Methods.StringMethods
{
	[DoNotUseOutsideAssembly]
	internal class NameDecodeMethod : RowMethod<string>
	{
		public NameDecodeMethod()
			: base("NameDecode", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.String))
		{
		}

		public override string DisplayName
		{
			get
			{
				return Properties.Resources.NameDecodeMethod_DisplayName;
			}
		}

		public override string Description
		{
			get
			{
				return Properties.Resources.NameDecodeMethod_Description;
			}
		}

		public override string Section
		{
			get { return Sections.TextFunctions; }
		}

		internal override string QueryOperatorName
		{
			get { return Name; }
		}

		/// <summary>
		/// The single argument is declared as a String column, so the cast to
		/// DataValue&lt;string&gt; matches the declared signature.
		/// </summary>
		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<string> result)
		{
			DataValue<string> value = (DataValue<string>)arguments[0];
			// An input without a valid value is never passed to the decoder and yields a null
			// result.
			if (value.HasValidValue)
			{
				result.ValidValue = NameEncoderDecoder.Decode(value.ValidValue);
			}
			else
			{
				result.SetNullValue();
			}
		}
	}
}
