using System;
using System.Text;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// A repeat method. Concatenates a given string a number of times to produce a new string.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal sealed class RepeatMethod : RowMethod<string>
	{
		/// <summary>
		/// Create a new instance of the RepeatMethod.
		/// </summary>
		public RepeatMethod()
			: base("Repeat", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.String, DataType.Integer))
		{
		}

		/// <summary>
		/// The description of this method.
		/// </summary>
		public override string Description
		{
			get { return Properties.Resources.RepeatMethod_Description; }
		}

		/// <summary>
		/// The section of this method.
		/// </summary>
		public override string Section
		{
			get { return Sections.TextFunctions; }
		}

		/// <summary>
		/// The display name of this method.
		/// </summary>
		public override string DisplayName
		{
			get { return Properties.Resources.RepeatMethod_DisplayName; }
		}

		internal override string QueryOperatorName
		{
			get
			{
				return this.Name;
			}
		}


		/// <summary>
		/// Repeats the input string inputString a given number of times numberOfTimes.
		/// </summary>
		/// <param name="arguments">A <see cref="DataValue[]"/> of the arguments to the method.</param>
		/// <param name="result">A <see cref="DataValue{string}"/> containing the result of the calculation.</param>
		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<string> result)
		{
			DataValue<string> input = (DataValue<string>)arguments[0];
			DataValue<int> repeats = (DataValue<int>)arguments[1];
			StringBuilder builder = new StringBuilder();
			// A count of zero or less gives an empty string, not null.
			if (repeats.ValidValue > 0)
			{
				// The result length is the input length times the count, so large counts build a
				// string of that full size.
				for (int i = 0; i < repeats.ValidValue; i++)
				{
					builder.Append(input.ValidValue);
				}
			}
			result.ValidValue = builder.ToString();
		}
	}
}
