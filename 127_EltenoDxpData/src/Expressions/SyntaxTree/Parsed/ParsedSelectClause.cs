using System;
using System.Text;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	/// <summary>
	/// A parsed node representing a select clause of a select statement. The select clause contains column expressions
	/// that determine which columns are included in the resultset.
	/// </summary>
	[NotPersisted]
	[Serializable]
	[DoNotUseOutsideAssembly]
	internal sealed class ParsedSelectClause : ParsedSqlAst
	{
		private readonly ImmutableList<ParsedSelectItem> columns;
		private readonly bool notAggregated;
		private readonly bool distinct;
		private readonly bool cached;
		private readonly int? topClause;

		/// <summary>
		/// Creates an instance of ParsedSelectClause.
		/// </summary>
		/// <param name="columns">The columns.</param>
        /// <param name="cached">Are caching hints present?</param>
		/// <param name="notAggregated">Are the notAggregated hints present?</param>
		/// <param name="distinct">Has the distinct hint been specified?</param>
		/// <param name="topClause">The top clause value, or null of the select clause is not top-constrained.</param>
		public ParsedSelectClause(ImmutableList<ParsedSelectItem> columns, bool cached = false, bool notAggregated = false, bool distinct = false, int? topClause = null)
		{
			// Hierarchy objects are rejected even when they are aliased top-level columns. The
			// check runs before any field is set.
			foreach (var si in columns)
			{
				if (si is ParsedHierarchyObject)
					throw new ExpressionParseException("Hierarchy columns are not allowed as top-level column expressions.");
			}

			this.columns = columns;
			this.cached = cached;
			this.distinct = distinct;
			this.notAggregated = notAggregated;
			this.topClause = topClause;
		}

		/// <summary>
		/// Gets the height of this node.
		/// </summary>
		public override int Height
		{
			// Height is computed on every read, not stored. With no columns it depends on what
			// MaxHeight returns for an empty list.
			get { return 1 + MaxHeight(columns); }
		}

		/// <summary>
		/// Gets whether caching hints are present.
		/// </summary>
		public bool Cached
		{
			get { return cached; }
		}

		/// <summary>
		/// Gets the column expressions.
		/// </summary>
		public ImmutableList<ParsedSelectItem> Columns
		{
			get { return columns; }
		}

		/// <summary>
		/// Gets whether the clause is distint.
		/// </summary>
		public bool Distinct
		{
			get { return distinct; }
		}

		/// <summary>
		/// Gets whether the clause is notAggregated.
		/// </summary>
		public bool NotAggregated
		{
			get { return notAggregated; }
		}

		/// <summary>
		/// Gets the top clause, or null if the select clause is not top-constrained.
		/// </summary>
		public int? TopClause
		{
			get { return topClause; }
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			var psc = obj as ParsedSelectClause;
			if (psc == null)
				return false;

			if (psc.cached != cached)
				return false;

			if (psc.notAggregated != notAggregated)
				return false;

			if (psc.distinct != distinct)
				return false;

			// Nullable Equals treats two nulls as equal, and treats null and a value as different.
			if (!psc.topClause.Equals(topClause))
				return false;

			if (psc.columns.Count != columns.Count)
				return false;

			// Column order matters. The same columns in a different order give a different clause.
			for (int i = 0; i < columns.Count; i++)
			{
				if (!psc.columns[i].Equals(columns[i]))
					return false;
			}

			return true;
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			int hash = 23;

			hash = hash * 37 + notAggregated.GetHashCode();
			hash = hash * 37 + distinct.GetHashCode();
			hash = hash * 37 + cached.GetHashCode();
			hash = hash * 37 + topClause.GetHashCode();
			for (int i = 0; i < columns.Count; i++)
				hash = hash * 37 + columns[i].GetHashCode();

			return hash;
		}

		/// <inheritdoc />
		public override void PrettyPrint(PrettyPrintContext context, StringBuilder resultStringBuilder)
		{
			// The keywords are printed in a fixed order: CACHED, NOTAGGREGATED, distinct, then
			// TOP. The original layout is not used here.
			resultStringBuilder.Append("SELECT"); // SELECT
			resultStringBuilder.Append(' ');

			if (cached)
			{
				resultStringBuilder.Append("CACHED"); // CACHED
				resultStringBuilder.Append(' ');
			}

			if (notAggregated)
			{
				resultStringBuilder.Append("NOTAGGREGATED"); // NOTAGGREGATED
				resultStringBuilder.Append(' ');
			}

			if (distinct)
			{
				resultStringBuilder.Append("distinct"); // DISTINCT
				resultStringBuilder.Append(' ');
			}

			if (topClause.HasValue)
				resultStringBuilder.Append(Localization.FormatInvariant("TOP({0}) ", topClause.Value));

			// The separator starts empty, so the first column gets no leading comma. Three columns
			// print as "a, b, c".
			string seperator = string.Empty;
			foreach (var col in columns)
			{
				resultStringBuilder.Append(seperator);
				seperator = ", ";
				col.PrettyPrint(context, resultStringBuilder);
			}
		}

		/// <inheritdoc />
		protected override void AcceptCore(IParsedSqlAstVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <inheritdoc />
		protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}
	}
}
