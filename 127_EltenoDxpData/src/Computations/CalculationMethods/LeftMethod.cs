using System;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// Extracts a specified amount of data from a text string, beginning with the leftmost character.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal class LeftMethod : RowMethod<string>
	{
		/// <summary>
		/// Initializes a new instance of <see cref="LeftMethod"/>.
		/// </summary>
		public LeftMethod()
			: base("Left", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.String, DataType.Real))
		{
		}

		/// <summary>
		/// Gets the display name of this method.
		/// </summary>
		public override string DisplayName
		{
			get { return Properties.Resources.LeftMethod_DisplayName; }
		}

		/// <inheritdoc/>
		public override string Description
		{
			get
			{
				return Properties.Resources.LeftMethod_Description;
			}
		}

		/// <inheritdoc/>
		public override string Section
		{
			get
			{
				return Sections.TextFunctions;
			}
		}

		/// <summary>
		/// Extracts a specific amount of data from a text string, beginning with the leftmost character.
		/// </summary>
		/// <param name="arguments">A <see cref="DataValue[]"/> of the arguments to the method.</param>
		/// <param name="result">A <see cref="DataValue{string}"/> containing the result of the calculation.</param>
		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<string> result)
		{
			string inputString = ((DataValue<string>)arguments[0]).ValidValue;
			// The Real count is truncated toward zero, so 2.9 takes 2 characters and -0.5 becomes
			// 0.
			int numberOfCharacters = (int)((DataValue<double>)arguments[1]).ValidValue;
			// A negative count gives null instead of throwing from Substring.
			if (numberOfCharacters < 0)
			{
				result.SetNullValue();
				return;
			}
			// A count larger than the string returns the whole string, so "abc" with 10 gives
			// "abc".
			if (numberOfCharacters > inputString.Length)
				result.ValidValue = inputString;
			else
				result.ValidValue = inputString.Substring(0, numberOfCharacters);
		}

		internal override string QueryOperatorName
		{
			get
			{
				return this.Name;
			}
		}
	}
}
