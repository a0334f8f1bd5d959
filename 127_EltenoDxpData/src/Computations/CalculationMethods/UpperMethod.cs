/*
 * Converts a string row to upper case. Because it uses the current culture, the same input can
 * give different output under different cultures.
 */
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	[DoNotUseOutsideAssembly]
	internal class UpperMethod : RowMethod<string>
	{
		public UpperMethod()
			: base("Upper", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.String))
		{
		}

		public override string DisplayName
		{
			get
			{
				return Resources.UpperMethod_DisplayName;
			}
		}

		public override string Description
		{
			get
			{
				return Resources.UpperMethod_Description;
			}
		}

		public override string Section => Sections.TextFunctions;

		internal override string QueryOperatorName => Name;

		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<string> result)
		{
			DataValue<string> dataValue = (DataValue<string>)arguments[0];
			string text = dataValue.ValidValue;
			// Localization.CurrentCulture supplies the casing rules.
			result.ValidValue = text.ToUpper(Localization.CurrentCulture);
		}
	}
}
