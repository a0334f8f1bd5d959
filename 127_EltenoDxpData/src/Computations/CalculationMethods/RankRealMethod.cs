using Elteno.Dxp.Data.Columns;
using System.Collections.Generic;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// Calculate a rank
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class RankRealMethod : ColumnMethod<double>
	{
		/// <summary>
		/// Initializes a new instance of <see cref="RankRealMethod"/>.
		/// </summary>
		public RankRealMethod()
			: base("RankReal", "Elteno", DataType.Real, false, Elteno.Dxp.Data.DataProperties.ImmutableDataColumnProperties.Create(DataType.Real), new Framework.ImmutableCollections.ImmutableList<CalculationType>(DataType.Undefined.CalculationType, DataType.Undefined.MultipleArgumentsCalculationType))
		{
		}

		/// <summary>
		/// Gets the plain English description of this method.
		/// </summary>
		public override string Description
		{
			get
			{
				return Properties.Resources.RankRealMethod_Description;
			}
		}

		/// <summary>
		/// Gets the section of this method.
		/// </summary>
		public override string Section
		{
			get
			{
				return Sections.RankingFunctions;
			}
		}

		/// <summary>
		/// Gets the display name of this method.
		/// </summary>
		public override string DisplayName
		{
			get { return "RankReal"; }
		}

		internal override string QueryOperatorName
		{
			get
			{
				return Name;
			}
		}

		internal override IList<string> ColumnPropertiesUsed
		{
			// The comparer property must be read from the arguments, because it decides the rank
			// order.
			get { return new List<string> { DataColumnProperties.DefaultProperties.Comparer }; }
		}

		/// <summary>
		/// This method is implemented in C++ for performance reasons.
		/// </summary>
		/// <param name="columnBuilder">The column builder to use when building the resulting column.</param>
		/// <param name="rowCount">The number of rows in the resulting column.</param>
		/// <param name="arguments">The arguments to this method. 0..n-1: the n columns being ranked, n the column providing the comparer.</param>
		protected override void CalculateColumnCore(ColumnBuilder<double> columnBuilder, int rowCount, IList<IDataColumn> arguments)
		{
			// This method is only evaluated through a query; a direct call always throws.
			throw ExceptionHelper.InvalidOperation("Implemented in C++ use a query");
		}
	}
}
