/*
 * Replaces every occurrence of one substring in a string with another, using the ordinal matching
 * of string.Replace. For example, "banana" with "an" replaced by "AN" gives "bANANa".
 */
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	[DoNotUseOutsideAssembly]
	internal class SubstituteMethod : RowMethod<string>
	{
		public SubstituteMethod()
			: base("Substitute", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.String, DataType.String, DataType.String))
		{
		}

		public override string DisplayName
		{
			get
			{
				return Resources.SubstituteMethod_DisplayName;
			}
		}

		public override string Description
		{
			get
			{
				return Resources.SubsituteMethod_Description;
			}
		}

		public override string Section => Sections.TextFunctions;

		internal override string QueryOperatorName => Name;

		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<string> result)
		{
			var original = ((DataValue<string>)arguments[0]).ValidValue;
			var oldValue = ((DataValue<string>)arguments[1]).ValidValue;
			var newValue = ((DataValue<string>)arguments[2]).ValidValue;

			// string.Replace throws on an empty old value, so an empty search string returns the
			// original text unchanged.
			if (oldValue.Length == 0)
			{
				result.ValidValue = original;
				return;
			}

			result.ValidValue = original.Replace(oldValue, newValue);
		}
	}
}
