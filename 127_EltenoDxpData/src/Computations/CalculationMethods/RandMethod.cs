using System.Collections.Generic;

using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// The rand method
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class RandMethod : ColumnMethod<double>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RandMethod"/> class.
		/// </summary>
		public RandMethod()
			: base("Rand", "Elteno", false, CalculationType.Columns(DataType.Integer))
		{
		}

		/// <summary>
		/// The display name of this method.
		/// </summary>
		public override string DisplayName
		{
			get
			{
				return Properties.Resources.RandMethod_DisplayName;
			}
		}

		/// <summary>
		/// The description of this method.
		/// </summary>
		public override string Description
		{
			get
			{
				return Properties.Resources.RandMethod_Description;
			}
		}

		/// <summary>
		/// The section of this method.
		/// </summary>
		public override string Section
		{
			get { return Sections.MathFunctions; }
		}

		internal override string QueryOperatorName
		{
			get
			{
				return this.Name;
			}
		}

		/// <summary>
		/// Main calculation code for the Rand method.
		/// </summary>
		/// <param name="columnBuilder">Column builder to use when building the resulting column.</param>
		/// <param name="rowCount">Number of rows in resulting column.</param>
		/// <param name="arguments">Column with seed values</param>
		protected override void CalculateColumnCore(ColumnBuilder<double> columnBuilder, int rowCount, IList<IDataColumn> arguments)
		{
			if (rowCount == 0)
			{
				return;
			}

			CachedDataColumn seedColumn = arguments[0] as CachedDataColumn;

			// The seed column must hold exactly one distinct value; otherwise every row is
			// invalid.
			if (seedColumn.ImplementationColumn.DistinctValues.Count != 1)
			{
				for (int i = 0; i < rowCount; i++)
				{
					columnBuilder.AddInvalidItem();
				}
				return;
			}

			int seedValue = (int)seedColumn.ImplementationColumn.DistinctValues[0];
			MersenneTwister random = new MersenneTwister(seedValue);

			// One value is drawn per row in row order, so a given seed and row count always give
			// the same column.
			for (int i = 0; i < rowCount; i++)
			{
				columnBuilder.AddItem(random.NextDouble());
			}
		}
	}
}
