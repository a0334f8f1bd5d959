/*
 * Declares the row method "Split". It splits a text at every occurrence of a separator string and
 * returns the part at a 1-based index, where negative indexes count back from the end.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Methods.StringMethods
{
	[DoNotUseOutsideAssembly]
	internal class SplitMethod : RowMethod<string>
	{
		public SplitMethod()
			: base("Split", "Elteno", DataType.String, MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.String, DataType.String, DataType.Integer))
		{
		}

		public override string Description
		{
			get
			{
				return Properties.Resources.SplitMethod_Description;
			}
		}

		public override string Section
		{
			get { return Sections.TextFunctions; }
		}

		public override string DisplayName
		{
			get
			{
				return Properties.Resources.SplitMethod_DisplayName;
			}
		}

		internal override string QueryOperatorName
		{
			get { return Name; }
		}

		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<string> result)
		{
			string text = ((DataValue<string>)arguments[0]).ValidValue;
			string str = ((DataValue<string>)arguments[1]).ValidValue;
			int index = ((DataValue<int>)arguments[2]).ValidValue;
			// StringSplitOptions.None keeps empty parts, so "a,,b" split at "," gives three parts.
			string[] list = text.Split(new[] { str }, System.StringSplitOptions.None);
			// With "a,b,c" split at ",", index 2 gives "b", -1 gives "c" and -3 gives "a". Index
			// 0, 4 or -4 falls through to null.
			if (index > 0 && index - 1 < list.Length)
			{
				result.ValidValue = list[index - 1]; // 1-based
			}
			else if (index < 0 && list.Length + index >= 0)
			{
				result.ValidValue = list[list.Length + index];
			}
			else
			{
				result.SetNullValue();
			}
		}
	}
}
