namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// Extracts a specific amount of data from a text string, beginning with a character on any position in the text string.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal class SubstringMethod : MidMethod
	{
		/// <summary>
		/// Initializes a new instance of <see cref="SubstringMethod"/>.
		/// </summary>
		public SubstringMethod()
			: base("Substring")
		{
		}

		/// <inheritdoc/>
		public override string DisplayName
		{
			get { return Properties.Resources.SubstringMethod_DisplayName; }
		}

		/// <inheritdoc/>
		public override string Description
		{
			get
			{
				return Properties.Resources.SubstringMethod_Description;
			}
		}

	}
}
