using System;
using System.Text;

using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	/// <summary>
	/// The selection object part of the expression.
	/// </summary>
	[NotPersisted]
	[Serializable]
	[DoNotUseOutsideAssembly]
	internal sealed class ParsedSelectionObject : ParsedSelectItem
	{
		private readonly string selectionName;
		private readonly string tableName;

		/// <summary>
		/// Creates a parsed selection object, i.e. the selection object as a column expression.
		/// </summary>
		/// <param name="selectionName">Name of the selection</param>
		/// <param name="tableName">Name of the table</param>
		/// <param name="alias">alias parts of this part of the expression</param>
		/// <param name="layout">Layout information from the original expression string</param>
		public ParsedSelectionObject(string selectionName, string tableName, ParsedAlias alias, ASTLayoutInformation layout) : base(alias, layout, height: 1)
		{
			// Only the selection name is required. A null or empty table name means the reference
			// has no table part.
			Robustness.ValidateArgumentNotNullOrEmptyString("selectionName", selectionName);
			this.selectionName = selectionName;
			// The class defines no Equals or GetHashCode of its own, so equality follows whatever
			// the base class provides.
			this.tableName = tableName;
		}

		/// <summary>
		/// Gets the name part of a selection reference.
		/// </summary>
		public string Name
		{
			get { return selectionName; }
		}

		/// <summary>
		/// Gets the table name part of a selection reference. Null or empty string if not present.
		/// </summary>
		public string TableName
		{
			get { return tableName; }
		}

		/// <summary>
		/// True if the selection object has a table name, false otherwise.
		/// </summary>
		public bool HasTableName
		{
			get { return !string.IsNullOrEmpty(tableName); }
		}

		/// <inheritdoc />
		public override bool Composite
		{
			get { return false; }
		}

		/// <inheritdoc />
		public override T Accept<T>(IParsedSelectItemVisitor<T> visitor)
		{
			return visitor.Visit(this);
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

		/// <inheritdoc />
		protected override void PrettyPrintCore(PrettyPrintContext context, StringBuilder resultStringBuilder)
		{
			resultStringBuilder.Append("Selection"); // SELECTION
			resultStringBuilder.Append('(');
			// Both names go through the context's identifier formatting, so names with special
			// characters can print in escaped form.
			context.AppendIdentifier(resultStringBuilder, selectionName);

			// When the table name is absent, no trailing separator is printed, so the output is
			// "Selection(name)".
			if (HasTableName)
			{
				resultStringBuilder.Append(", ");
				context.AppendIdentifier(resultStringBuilder, tableName);
			}

			resultStringBuilder.Append(')');
		}
	}
}
