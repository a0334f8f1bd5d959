/*
 * Represents a column reference in a parsed select list, either a bare column or a table-qualified
 * one. It keeps layout information for the first part, the dot and the second part, so pretty
 * printing can reproduce the source's line breaks. Rename builds a new node and carries the
 * layouts over to the renamed parts. Equality rests on the qualified name alone.
 */
using System;
using System.Text;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	[Serializable]
	[NotPersisted]
	[DoNotUseOutsideAssembly]
	internal sealed class ParsedColumnObject : ParsedSelectItem
	{
		private readonly QualifiedName name;

		/// <summary>
		/// Set together with second for two-part names; the constructor requires second whenever
		/// this is non-null.
		/// </summary>
		private readonly ASTLayoutInformation dot;

		private readonly ASTLayoutInformation second;

		public QualifiedName QualifiedColumnName => name;

		public ASTLayoutInformation DotLayout => dot;

		public ASTLayoutInformation SecondPartLayout => second;

		public override bool Composite => false;

		internal ParsedColumnObject(QualifiedName name, ParsedAlias alias, ASTLayoutInformation ast, ASTLayoutInformation dot, ASTLayoutInformation second)
			: base(alias, ast, name.Name, 1)
		{
			// A dot layout without a layout for the part after it cannot be printed, so second is
			// required whenever dot is given.
			if (dot != null)
			{
				Robustness.ValidateArgumentNotNull("second", second);
			}
			this.name = name;
			this.dot = dot;
			this.second = second;
		}

		public ParsedColumnObject Rename(QualifiedName newName)
		{
			// For a two-part target, the whole-node layout is reused for the table part. The
			// column part takes the old second-part layout, or the whole layout when the old name
			// had one part. For example, renaming A to T.B gives both parts layouts derived from
			// A's layout and no dot layout.
			if (newName.HasTableName)
			{
				ASTLayoutInformation tableLayout = LayoutInformation?.WithNewName(newName.TableName);
				ASTLayoutInformation columnLayout = (SecondPartLayout ?? LayoutInformation)?.WithNewName(newName.Name);
				return new ParsedColumnObject(newName, Alias, tableLayout, DotLayout, columnLayout);
			}
			// For a single-part target, the dot and second-part layouts are dropped, which keeps
			// the constructor's rule satisfied.
			ASTLayoutInformation ast = LayoutInformation?.WithNewName(newName.Name);
			return new ParsedColumnObject(newName, Alias, ast, null, null);
		}

		public override T Accept<T>(IParsedSelectItemVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}

		public override bool Equals(object obj)
		{
			// Alias and layouts are ignored, so two references to the same column with different
			// aliases are equal; GetHashCode matches this by hashing the name only.
			ParsedColumnObject other = obj as ParsedColumnObject;
			if (other == null)
			{
				return false;
			}
			return other.name.Equals(name);
		}

		public override int GetHashCode()
		{
			return name.GetHashCode();
		}

		protected override void PrettyPrintCore(PrettyPrintContext context, StringBuilder resultStringBuilder)
		{
			// The layout-aware path needs a layout and, for a two-part name, a second-part layout;
			// otherwise QualifiedName prints itself without source line breaks.
			if (context.WillAddNewLines && LayoutInformation != null && (!QualifiedColumnName.HasTableName || SecondPartLayout != null))
			{
				if (QualifiedColumnName.HasTableName)
				{
					context.AddNewLines(LayoutInformation, resultStringBuilder);
					// A table listed in ExcludedQualifiedTableNames is dropped together with its
					// dot and their line breaks, leaving only the column identifier.
					if (context.ExcludedQualifiedTableNames == null || !context.ExcludedQualifiedTableNames.Contains(QualifiedColumnName.TableName))
					{
						context.AppendIdentifier(resultStringBuilder, QualifiedColumnName.TableName, LayoutInformation);
						context.AddNewLines(DotLayout, resultStringBuilder);
						resultStringBuilder.Append('.');
						context.AddNewLines(SecondPartLayout, resultStringBuilder);
					}
					context.AppendIdentifier(resultStringBuilder, QualifiedColumnName.Name, SecondPartLayout);
				}
				else
				{
					context.AddNewLines(LayoutInformation, resultStringBuilder);
					context.AppendIdentifier(resultStringBuilder, QualifiedColumnName.Name, LayoutInformation);
				}
			}
			else
			{
				QualifiedColumnName.PrettyPrint(context, resultStringBuilder);
			}
		}

		protected override void AcceptCore(IParsedSqlAstVisitor visitor)
		{
			visitor.Visit(this);
		}

		protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}
	}
}
