using System;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// Returns all uppercase text string in lowercase.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal class LowerMethod : RowMethod<string>
	{
		/// <summary>
		/// Initializes a new instance of <see cref="LowerMethod"/>.
		/// </summary>
		public LowerMethod()
			: base("Lower", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.String))
		{
		}

		/// <summary>
		/// Gets the display name of this method.
		/// </summary>
		public override string DisplayName
		{
			get { return Properties.Resources.LowerMethod_DisplayName; }
		}

		/// <inheritdoc/>
		public override string Description
		{
			get
			{
				return Properties.Resources.LowerMethod_Description;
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
		/// Returns all uppercase text string in lowercase.
		/// </summary>
		/// <param name="arguments">A one-item <see cref="DataValue[]"/> with the a text string.</param>
		/// <param name="result">A <see cref="DataValue{string}"/> with the lowercase version of the string from argument 0.</param>
		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<string> result)
		{
			DataValue<string> firstArgument = (DataValue<string>)arguments[0];
			// The result is lowercased using the current culture, so it can differ between
			// locales.
			result.ValidValue = firstArgument.ValidValue.ToLower(Localization.CurrentCulture);
		}
	}
}
