/*
 * Represents an unpivot clause in the parsed syntax tree: a value column, a pivot column and the
 * ordered list of columns to unpivot. The node is immutable and reports a fixed height. It
 * compares and hashes all three parts in order, and prints itself on a new indented line as
 * unpivot value for pivot in columns.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Text;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	/// <summary>
	/// Represents an unpivot expression
	/// </summary>
	[Serializable]
	[NotPersisted]
    [DoNotUseOutsideAssembly]
    internal sealed class ParsedUnpivotExpression : ParsedSqlAst
	{
		private readonly ParsedColumnObject valueColumn;
		private readonly ParsedColumnObject pivotColumn;
		private readonly ImmutableList<ParsedColumnObject> columns;
		
		/// <summary>
		/// Initializes a new instance of the ParsedUnpivotExpression class.
		/// </summary>
		public ParsedUnpivotExpression(ParsedColumnObject valueColumn, ParsedColumnObject pivotColumn, IEnumerable<ParsedColumnObject> columnList)
		{
			Robustness.ValidateArgumentNotNull("valueColumn", valueColumn);
			Robustness.ValidateArgumentNotNull("pivotColumn", pivotColumn);
			Robustness.ValidateArgumentNotNull("columnList", columnList);

			this.valueColumn = valueColumn;
			this.pivotColumn = pivotColumn;
			// The column sequence must be non-null and is wrapped in an ImmutableList; an empty
			// sequence is accepted.
			this.columns = new ImmutableList<ParsedColumnObject>(columnList);
		}

		/// <inheritdoc />
		public override int Height
		{
			// Fixed at 2 whatever the columns hold, unlike nodes that derive their height from
			// their children.
			get { return 2; }
		}
		
		public ParsedColumnObject ValueColumn
		{
			get { return valueColumn; }
		}
		
		public ParsedColumnObject PivotColumn
		{
			get { return pivotColumn; }
		}
		
		public ImmutableList<ParsedColumnObject> Columns
		{
			get { return columns; }
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			var that = obj as ParsedUnpivotExpression;
			if (that == null)
			{
				return false;
			}
			if (!that.valueColumn.Equals(this.valueColumn))
			{
				return false;
			}
			if (!that.pivotColumn.Equals(this.pivotColumn))
			{
				return false;
			}
			// Column lists must match in length and order, so the same columns reordered compare
			// unequal.
			if (that.columns.Count != this.columns.Count)
			{
				return false;
			}

			for (int i=0; i < this.columns.Count; i++)
			{
				if (!that.columns[i].Equals(this.columns[i]))
				{
					return false;
				}
			}

			return true;
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			// Uses the same seed and multiplier as the other parsed nodes, folding in every part
			// Equals compares so equal nodes hash alike.
			int h = 23;
			h = h * 37 + valueColumn.GetHashCode();
			h = h * 37 + pivotColumn.GetHashCode();
			
			for (int i = 0; i < this.columns.Count; i++)
			{
				h = h * 37 + columns[i].GetHashCode();
			}
			return h;
		}

		/// <inheritdoc />
		public override void PrettyPrint(PrettyPrintContext context, StringBuilder sb)
		{
			// Output looks like unpivot V for P in A, B. The first flag keeps a comma from leading
			// the list, and an empty list leaves the text ending with in and a space.
			context.NewLineAndIndent(sb);
			
			sb.Append("unpivot");
			sb.Append(' ');
			
			valueColumn.PrettyPrint(context, sb);
			sb.Append(' ');
			
			sb.Append("for");
			sb.Append(' ');
			
			pivotColumn.PrettyPrint(context, sb);
			sb.Append(' ');
			
			sb.Append("in");
			sb.Append(' ');
			
			bool first = true;
			foreach (var column in this.columns)
			{
				if (first)
				{
					first = false;
				} 
				else
				{
					sb.Append(", ");
				}
				column.PrettyPrint(context, sb);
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
