namespace Elteno.Dxp.Application.Calculations
{
	using Elteno.Dxp.Data.Columns;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// This class pairs a results identifier with the builder for its columns. Both are fixed at
	/// construction and neither is checked for null.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed partial class CalculationColumnBuilderContext
	{
		private readonly CalculationResultsIdentifier id;
		private readonly ColumnBuilder builder;

		/// <summary>
		/// Initializes a new instance of the <see cref="CalculationColumnBuilderContext"/> class.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="builder">The builder.</param>
		public CalculationColumnBuilderContext(CalculationResultsIdentifier id, ColumnBuilder builder)
		{
			this.id = id;
			this.builder = builder;
		}

		internal CalculationResultsIdentifier Id
		{
			get { return this.id; }
		}

		internal ColumnBuilder ColumnBuilder
		{
			get { return this.builder; }
		}
	}
}
