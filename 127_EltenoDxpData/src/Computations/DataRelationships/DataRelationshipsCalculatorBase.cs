/*
 * Base for data relationship calculators, with set helpers that use reference identity and a
 * helper that records the input columns' origins for the result.
 */
using System.Collections.Generic;

using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Computations.DataRelationships
{
	internal abstract class DataRelationshipsCalculatorBase
	{
		public abstract IList<ColumnBuilder> Execute(DataManager dataManager, DataTable dataTable, IEnumerable<DataColumn> dependentColumns, IEnumerable<DataColumn> independentColumns, Selection mask, DisposableCollection disposable);

		/// <summary>
		/// Returns a new set and leaves both inputs unchanged.
		/// </summary>
		protected static HashSet<DataColumn> Subtract(HashSet<DataColumn> left, HashSet<DataColumn> right)
		{
			var result = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
			result.AddRange(left);
			foreach (DataColumn rightColumn in right)
			{
				result.Remove(rightColumn);
			}
			return result;
		}

		/// <summary>
		/// Origins of x come before those of y, combined into one indirect origin of the data
		/// relationships kind.
		/// </summary>
		protected static ColumnOrigin ComputeOrigin(IEnumerable<DataColumn> x, IEnumerable<DataColumn> y)
		{
			var x1 = new ImmutableListBuilder<ColumnOrigin>();
			foreach (var col in x)
			{
				x1.Add(col.ImplementationColumn.ColumnOrigin);
			}
			foreach (var col in y)
			{
				x1.Add(col.ImplementationColumn.ColumnOrigin);
			}
			return ColumnOrigin.Indirect(OriginCalculationType.DataRelationships, x1.Build());
		}

		/// <summary>
		/// Iterates right and tests membership in left, so the cost follows the size of right.
		/// </summary>
		protected static HashSet<DataColumn> Intersect(HashSet<DataColumn> left, HashSet<DataColumn> right)
		{
			var result = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
			foreach (DataColumn rightColumn in right)
			{
				if (left.Contains(rightColumn))
				{
					result.Add(rightColumn);
				}
			}
			return result;
		}

		/// <summary>
		/// Gives the same count as Intersect without building a set.
		/// </summary>
		protected static int IntersectCount(HashSet<DataColumn> left, HashSet<DataColumn> right)
		{
			int result = 0;
			foreach (DataColumn rightColumn in right)
			{
				if (left.Contains(rightColumn))
				{
					++result;
				}
			}
			return result;
		}
	}
}
