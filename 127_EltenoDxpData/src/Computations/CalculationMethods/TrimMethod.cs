/*
 * Removes leading and trailing white-space characters from a string row, returning null when the
 * argument has no valid value.
 */
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	[DoNotUseOutsideAssembly]
	internal class TrimMethod : RowMethod<string>
	{
		public TrimMethod()
			: base("Trim", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.String))
		{
		}

		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<string> result)
		{
			var dataValue = arguments[0] as DataValue<string>;
			// The argument is checked here even though null values are removed by the method
			// properties, so a missing value yields null rather than an exception.
			if (dataValue.HasValidValue)
			{
				result.ValidValue = dataValue.ValidValue.Trim();
			}
			else
			{
				result.SetNullValue();
			}
		}

		public override string Description
		{
			get
			{
				return Resources.TrimMethod_Description;
			}
		}

		public override string Section => Sections.TextFunctions;

		public override string DisplayName
		{
			get
			{
				return Resources.TrimMethod_DisplayName;
			}
		}

		internal override string QueryOperatorName => Name;
	}
}
