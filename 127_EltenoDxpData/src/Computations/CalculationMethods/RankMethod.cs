using System.Collections.Generic;
using Elteno.Dxp.Data.Columns;

using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// Calculate the rank of a set of values.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class RankMethod : ColumnMethod<int>
	{
		/// <summary>
		/// Initializes a new instance of <see cref="RankMethod"/>.
		/// </summary>
		public RankMethod()
			: base("Rank", "Elteno", DataType.Integer, false, Elteno.Dxp.Data.DataProperties.ImmutableDataColumnProperties.Create(DataType.Integer), new Framework.ImmutableCollections.ImmutableList<CalculationType>(DataType.Undefined.CalculationType, DataType.Undefined.MultipleArgumentsCalculationType))
		{
		}

		/// <summary>
		/// This method is implemented in C++ for performance reasons.
		/// </summary>
		/// <param name="columnBuilder">The column builder to use when building the resulting column.</param>
		/// <param name="rowCount">The number of rows in the resulting column.</param>
		/// <param name="arguments">The arguments to this method. 0..n-1: the n columns being ranked, n the column providing the comparer.</param>
		protected override void CalculateColumnCore(ColumnBuilder<int> columnBuilder, int rowCount, IList<IDataColumn> arguments)
		{
			// Ranking is evaluated by the query engine; calling this directly always throws.
			throw ExceptionHelper.InvalidOperation("Implemented in C++ use a query");
		}

		internal override IList<string> ColumnPropertiesUsed
		{
			// The Comparer column property is required, because the last argument supplies the
			// comparer that sets the ranking order.
			get { return new List<string>() { DataColumnProperties.DefaultProperties.Comparer }; }
		}

		/// <summary>
		/// Gets the plain English description of this method.
		/// </summary>
		public override string Description
		{
			get
			{
				return Properties.Resources.RankMethod_Description;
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
			get { return "Rank"; }
		}

		internal override string QueryOperatorName
		{
			get
			{
				return this.Name;
			}
		}

		internal enum TiesMethods
		{
			Average,
			First,
			Maximum,
			Minimum
		}
	}
}
