/*
 * Represents a table written inline in an expression, as a list of named columns that each hold
 * one parsed select item per row. The builder is constructed with the columns and checks that
 * every column holds the same number of values. Its Build combines them with the alias it carries
 * into the definition, whose constructor rejects a missing or empty alias. Equality, hashing and
 * printing all walk the columns in order and then each column's values in order.
 */
using System;
using System.Linq;
using System.Text;
using antlr.collections;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	[Serializable, NotPersisted]
	[DoNotUseOutsideAssembly]
	internal sealed class ParsedInlineTableDefinition: ParsedTableDefinition
	{
		private readonly ImmutableList<Column> columns;


		/// <summary>
		/// Height is one more than the tallest column, and a column's height is the tallest of its
		/// values; columns of heights 1 and 3 give 4.
		/// </summary>
		public ParsedInlineTableDefinition(ImmutableList<Column> columns, ParsedAlias alias)
			: base(alias, 1 + columns.Aggregate(0, (h, node) => Math.Max(h, node.Height)))
		{
			// As also goes through this constructor, so renaming to a null or empty alias throws
			// here too.
			if (alias == null || String.IsNullOrEmpty(alias.Name))
				throw new ExpressionParseException("An inline table must have an alias.");
			this.columns = columns;
		}


		public ImmutableList<Column> Columns
		{
			get { return columns; }
		}


		public override ParsedTableDefinition As(String alias)
		{
			return new ParsedInlineTableDefinition(columns, new ParsedAlias(alias));
		}


		/// <summary>
		/// Columns and their values are compared position by position, so the same columns in
		/// another order are not equal; the table alias is compared last.
		/// </summary>
		public override bool Equals(Object obj)
		{
			var other = obj as ParsedInlineTableDefinition;
			if (other == null)
				return false;
			int columnCount = Columns.Count;
			if (columnCount != other.Columns.Count)
				return false;
			for (int index1 = 0; index1 < columnCount; index1++)
			{
				Column leftCol = Columns[index1];
				Column rightCol = other.Columns[index1];
				if (!leftCol.Alias.Equals(rightCol.Alias))
					return false;
				int rowCount = leftCol.Values.Count;
				if (rowCount != rightCol.Values.Count)
					return false;
				for (int index2 = 0; index2 < rowCount; index2++)
				{
					if (!leftCol.Values[index2].Equals(rightCol.Values[index2]))
						return false;
				}
			}

			if (!Alias.Equals(other.Alias))
				return false;
			return true;
		}


		public override int GetHashCode()
		{
			// Each column contributes its values in row order and then its alias, and the table
			// alias is mixed in at the end, the same parts that Equals compares.
			int hash = 23;
			foreach (Column col in Columns)
			{
				foreach (ParsedSelectItem item in col.Values)
				{
					hash = hash*37 + item.GetHashCode();
				}
				hash = hash*37 + col.Alias.GetHashCode();
			}
			hash = hash*37 + Alias.GetHashCode();
			return hash;
		}


		protected override void PrettyPrintCore(PrettyPrintContext context, StringBuilder resultStringBuilder)
		{
			// Writes each column as its braced, comma-separated values followed directly by its
			// alias, with columns separated by commas inside INLINETABLE( ).
			resultStringBuilder.Append("INLINETABLE(");
			string firstComma = String.Empty;
			foreach (Column col in Columns)
			{
				resultStringBuilder.Append(firstComma);
				resultStringBuilder.Append('{');
				string commaString = String.Empty;
				foreach (ParsedSelectItem item in col.Values)
				{
					resultStringBuilder.Append(commaString);
					item.PrettyPrint(context, resultStringBuilder);
					commaString = ", ";
				}
				resultStringBuilder.Append('}');
				col.Alias.PrettyPrint(context, resultStringBuilder);
				firstComma = ", ";
			}

			resultStringBuilder.Append(')');
		}


		protected override void AcceptCore(IParsedSqlAstVisitor visitor)
		{
			visitor.Visit(this);
		}


		protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}


		[Serializable, NotPersisted]
		[DoNotUseOutsideAssembly]
		public sealed class Column
		{
			private readonly ImmutableList<ParsedSelectItem> values;
			private readonly ParsedAlias alias;


			public Column(ImmutableList<ParsedSelectItem> values, ParsedAlias alias)
			{
				// Only the alias is checked here; the values list is stored as given.
				Robustness.ValidateArgumentNotNull("alias", alias);
				this.values = values;
				this.alias = alias;
			}


			public Int32 Height
			{
				get { return ParsedSqlAst.MaxHeight(values); }
			}


			public ImmutableList<ParsedSelectItem> Values
			{
				get { return values; }
			}


			public ParsedAlias Alias
			{
				get { return alias; }
			}
		}
	}

	[DoNotUseOutsideAssembly]
	internal sealed class ParsedInlineTableDefinitionBuilder: ParsedTableDefinitionBuilder
	{
		private readonly ImmutableList<ParsedInlineTableDefinition.Column> columns;


		public ParsedInlineTableDefinitionBuilder(ImmutableList<ParsedInlineTableDefinition.Column> columns)
		{
			this.columns = columns;
			// The first column's row count is the reference that every later column must match, so
			// the loop starts at index 1.
			int count = columns[0].Values.Count;
			int countTablesCurrently = this.columns.Count;
			for (int index = 1; index < countTablesCurrently; index++)
			{
				if (count != columns[index].Values.Count)
					throw new ExpressionParseException("All columns must have the same row count.");
			}
		}


		public override ParsedTableDefinition Build()
		{
			return new ParsedInlineTableDefinition(columns, Alias);
		}
	}
}
