using System;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// Extracts a specific amount of data from a text string, beginning with a character on any position in the text string.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal class MidMethod : RowMethod<string>
	{
		/// <summary>
		/// Initializes a new instance of <see cref="MidMethod"/>.
		/// </summary>
		public MidMethod()
			: this("Mid")
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref="MidMethod"/>.
		/// </summary>
		/// <param name="methodName">Name of method</param>
		protected MidMethod(string methodName)
			: base(methodName, "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.String, DataType.Real, DataType.Real))
		{
		}

		/// <summary>
		/// Gets the display name of this method.
		/// </summary>
		public override string DisplayName
		{
			get { return Properties.Resources.MidMethod_DisplayName; }
		}

		/// <inheritdoc/>
		public override string Description
		{
			get
			{
				return Properties.Resources.MidMethod_Description;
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
				// The name is fixed as "Mid", so that Substring, which derives from this class,
				// maps to the same query operator.
				return "Mid";
			}
		}

		/// <summary>
		/// Returns a character string beginning with a specific position and containing a specific number of characters.
		/// </summary>
		/// <param name="arguments">A three-item <see cref="DataValue[]"/> with a text string, a character position and a length.</param>
		/// <param name="result">A <see cref="DataValue{string}"/>.</param>
		/// <remarks>
		/// This method considers the result a valid string if the character position is valid but the whole length is not valid.
		/// </remarks>
		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<string> result)
		{
			string inputString = ((DataValue<string>)arguments[0]).ValidValue;
			// The start position is 1-based and truncated toward zero, so a value below 1 means
			// there is no valid start.
			int start = (int)((DataValue<double>)arguments[1]).ValidValue;
			int numberOfCharacters = (int)((DataValue<double>)arguments[2]).ValidValue;
			int stringLength = inputString.Length;
			//invalid input check
			if (start <= 0
				|| numberOfCharacters < 0)
			{
				result.SetNullValue();
				return;
			}
			//string outside limits
			if (start + numberOfCharacters > stringLength)
				numberOfCharacters = 1 + stringLength - start;
			// This check must come after the clipping. When start is past the end, the clipped
			// count is zero or negative, so an empty string is returned instead of calling
			// Substring.
			if (start > stringLength)
			{
				result.ValidValue = String.Empty;
				return;
			}

			// Subtracting one converts the 1-based start into the 0-based index that Substring
			// expects.
			result.ValidValue = inputString.Substring(start - 1, numberOfCharacters);
		}
	}
}
