using System;
namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// Extracts a specified amount of data from a text string, beginning with the rightmost character.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal class RightMethod : RowMethod<string>
	{
		/// <summary>
		/// Initializes a new instance of <see cref="RightMethod"/>.
		/// </summary>
		public RightMethod()
			: base("Right", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.String, DataType.Real))
		{
		}

		/// <summary>
		/// Gets the display name of this method.
		/// </summary>
		public override string DisplayName
		{
			get { return Properties.Resources.RightMethod_DisplayName; }
		}

		/// <inheritdoc/>
		public override string Description
		{
			get
			{
				return Properties.Resources.RightMethod_Description;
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

		internal override string QueryOperatorName
		{
			get
			{
				return this.Name;
			}
		}

		/// <summary>
		/// Extracts a specific amount of data from a text string, beginning with the rightmost character.
		/// </summary>
		/// <param name="arguments">A <see cref="DataValue[]"/> of the arguments to the method.</param>
		/// <param name="result">A <see cref="DataValue{string}"/> containing the result of the calculation.</param>
		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<string> result)
		{
			string inputString = ((DataValue<string>)arguments[0]).ValidValue;
			// The count is truncated toward zero; a negative count gives null.
			int numberOfCharacters = (int)((DataValue<double>)arguments[1]).ValidValue;
			if (numberOfCharacters < 0)
			{
				result.SetNullValue();
				return;
			}
			if (numberOfCharacters > inputString.Length)
				result.ValidValue = inputString;
			else
				result.ValidValue = inputString.Substring(inputString.Length - numberOfCharacters);
		}
	}
}
