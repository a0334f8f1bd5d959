using System.Collections.Generic;
using static Elteno.Dxp.Data.ColumnOrigin;

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// Helper class containing sets of column origins relevant to information flow analysis. Sets by itself.
	/// </summary>
	internal class ColumnOriginSets
	{
		/// <summary>
		/// Each set holds one kind of origin; comparing kinds separately avoids mixing types in one
		/// set.
		/// </summary>
		private readonly HashSet<SourceColumnOrigin> sourceColumnOriginSet;

		private readonly HashSet<DataFunctionPropertyOutputColumnOrigin> dataFunctionPropertyOutputOriginSet;

		private readonly HashSet<ExpressionFunctionOrigin> expressionFunctionOriginSet;

		/// <summary>
		/// Constructor for ColumnOriginSets.
		/// </summary>
		public ColumnOriginSets()
		{
			sourceColumnOriginSet = new HashSet<SourceColumnOrigin>();
			dataFunctionPropertyOutputOriginSet = new HashSet<DataFunctionPropertyOutputColumnOrigin>();
			expressionFunctionOriginSet = new HashSet<ExpressionFunctionOrigin>();
		}

		/// <summary>
		/// The SourceColumn set.
		/// </summary>
		public HashSet<SourceColumnOrigin> SourceColumnOriginSet
		{
			get { return sourceColumnOriginSet; }
		}

		/// <summary>
		/// The DataFunctionPropertyOutputOrigin set.
		/// </summary>
		public HashSet<DataFunctionPropertyOutputColumnOrigin> DataFunctionPropertyOutputOriginSet
		{
			get { return dataFunctionPropertyOutputOriginSet; }
		}

		/// <summary>
		/// The ExpressionFunctionOrigin set.
		/// </summary>
		public HashSet<ExpressionFunctionOrigin> ExpressionFunctionOriginSet
		{
			get { return expressionFunctionOriginSet; }
		}

		/// <summary>
		/// Checks whether all sets contain the same elements.
		/// </summary>
		/// <param name="other">The ColumnOriginSets that this object is compared to.</param>
		/// <returns>Boolean value whether all the sets contain the same elements or not.</returns>
		public bool SetEquals(ColumnOriginSets other)
		{
			// All three sets must match; the check stops at the first that differs, and other must
			// not be null.
			return sourceColumnOriginSet.SetEquals(other.sourceColumnOriginSet) &&
					dataFunctionPropertyOutputOriginSet.SetEquals(other.dataFunctionPropertyOutputOriginSet) &&
					expressionFunctionOriginSet.SetEquals(other.expressionFunctionOriginSet);
		}
	}
}
