using System;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// Calculates the length of a text string.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal class LenMethod : RowMethod<int>
	{
		/// <summary>
		/// Initializes a new instance of <see cref="LenMethod"/>.
		/// </summary>
		public LenMethod()
			: base("Len", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.String))
		{
		}

		/// <inheritdoc/>
		public override string DisplayName
		{
			get { return Properties.Resources.LenMethod_DisplayName; }
		}

		/// <inheritdoc/>
		public override string Description
		{
			get
			{
				return Properties.Resources.LenMethod_Description;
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
		/// Calculate the length of a text string.
		/// </summary>
		/// <param name="arguments">A one-item <see cref="DataValue[]"/> with the text string.</param>
		/// <param name="result">A <see cref="DataValue{int}"/> with the length of the string from argument 0.</param>
		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<int> result)
		{
			// A null input never reaches this point because of RemoveNullValues. The length counts
			// UTF-16 code units.
			result.ValidValue = ((DataValue<string>)arguments[0]).ValidValue.Length;
		}
	}
}
