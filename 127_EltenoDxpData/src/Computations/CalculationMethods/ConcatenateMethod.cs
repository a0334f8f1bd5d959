namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// Joins together two or more data values. Unlike the Concat function (and its & operator alias), it does not remove/ignore nulls
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal class ConcatenateMethod : ConcatOperator
	{
		/// <summary>
		/// Initializes an instance of <see cref="ConcatenateMethod"/>.
		/// </summary>
		public ConcatenateMethod()
			: base(MethodProperties.None, "Concatenate")
		{
		}

		/// <summary>
		/// Gets the display name of this method.
		/// </summary>
		public override string DisplayName { get { return Properties.Resources.ConcatenateMethod_DisplayName; } }

		/// <summary>
		/// Gets the plain English description of this method.
		/// </summary>
		public override string Description { get { return Properties.Resources.ConcatenateMethod_Description; } }

		/// <summary>
		/// Gets the section of this method.
		/// </summary>
		public override string Section { get { return Sections.TextFunctions; } }
	}
}
