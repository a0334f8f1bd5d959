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
	internal class DenseRankMethod : ColumnMethod<int>
	{
		/// <summary>
		/// The input type is kept so that QueryOperatorName can pick the overload for that type.
		/// </summary>
		private readonly DataType inputType;
		/// <summary>
		/// Initializes a new instance of <see cref="DenseRankMethod"/>.
		/// </summary>
		public DenseRankMethod(DataType inputType)
			: base("DenseRank", "Elteno", DataType.Integer, false, Elteno.Dxp.Data.DataProperties.ImmutableDataColumnProperties.Create(DataType.Integer), new Framework.ImmutableCollections.ImmutableList<CalculationType>(inputType.CalculationType, DataType.Undefined.MultipleArgumentsCalculationType))
		{
			this.inputType = inputType;
		}

		internal override IList<string> ColumnPropertiesUsed
		{
			get { return new List<string> { DataColumnProperties.DefaultProperties.Comparer }; }
		}

		/// <summary>
		/// This method is implemented in C++ for performance reasons.
		/// </summary>
		/// <param name="columnBuilder">The column builder to use when building the resulting column.</param>
		/// <param name="rowCount">The number of rows in the resulting column.</param>
		/// <param name="arguments">The arguments to this method. 0..n-1: the n columns being ranked, n the column providing the comparer.</param>
		protected override void CalculateColumnCore(ColumnBuilder<int> columnBuilder, int rowCount, IList<IDataColumn> arguments)
		{
			// This method is only evaluated through a query; a direct call always throws.
			throw ExceptionHelper.InvalidOperation("Implemented in C++ use a query");
		}

		/// <summary>
		/// Gets the plain English description of this method.
		/// </summary>
		public override string Description
		{
			get
			{
				return Properties.Resources.DenseRankMethod_Description;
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
			get { return "DenseRank"; }
		}

		internal override string QueryOperatorName
		{
			get
			{
				// The result has the form "DenseRank$" followed by the input type name, so each
				// typed overload maps to its own query operator.
				return Name + "$" + inputType.Name;
			}
		}
	}
}
