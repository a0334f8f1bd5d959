/*
 * Represents a union of two table definitions in the parsed syntax tree, along with a builder for
 * such nodes. The node keeps both tables, the union kind and three parallel lists, where entry i
 * of leftMatches and rightMatches is the item pair for output alias i. Equality, hashing and
 * printing all walk these lists by the same index. Instances are immutable: As returns a copy with
 * a new alias, and ParsedUnionDefinitionBuilder collects the same parts and creates the node in
 * Build with the alias held by its base builder.
 */
using System;
using System.Security.Permissions;
using System.Text;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	/// <summary>
	/// Represents a union of tables
	/// </summary>
    [Serializable]
    [NotPersisted]
    [DoNotUseOutsideAssembly]
    internal sealed class ParsedUnionDefinition : ParsedTableDefinition
	{
		private readonly ParsedTableDefinition left;
		private readonly ParsedTableDefinition right;
		private readonly InternalUnionType unionType;
		/// <summary>
		/// Its count sets the loop length for equality, hashing and printing; rightMatches and
		/// aliases are read at the same indices, so they must hold at least as many entries.
		/// </summary>
		private readonly ImmutableList<ParsedSelectItem> leftMatches;
		private readonly ImmutableList<ParsedSelectItem> rightMatches;
		private readonly ImmutableList<ParsedAlias> aliases;

		/// <summary>
		/// Initializes a new instance of the ParsedUnionDefinition class.
		/// </summary>
		public ParsedUnionDefinition(ParsedTableDefinition left,ParsedTableDefinition right,InternalUnionType unionType,ImmutableList<ParsedSelectItem> leftMatches,ImmutableList<ParsedSelectItem> rightMatches,ImmutableList<ParsedAlias> aliases,ParsedAlias alias = null)
			: base(alias, 1 + Math.Max(left.Height, right.Height))
		{
			Robustness.ValidateArgumentNotNull("left", left);
			Robustness.ValidateArgumentNotNull("right", right);
			this.left = left;
			this.unionType = unionType;
			this.leftMatches = leftMatches;
			this.rightMatches = rightMatches;
			this.aliases = aliases;
			this.right = right;
		}
		
		public InternalUnionType UnionType
		{
			get { return unionType; }
		}

		public ParsedTableDefinition Left
		{
			get { return left; }
		}

		public ParsedTableDefinition Right
		{
			get { return right; }
		}

		public ImmutableList<ParsedSelectItem> LeftMatches
		{
			get { return leftMatches; }
		}

		public ImmutableList<ParsedSelectItem> RightMatches
		{
			get { return rightMatches; }
		}
		
		public ImmutableList<ParsedAlias> Aliases
		{
			get { return aliases; }
		}
		
		/// <inheritdoc />
		public override ParsedTableDefinition As(string alias)
		{
			// The new alias replaces any existing one, and the copy receives the same list
			// instances as this node.
			return new ParsedUnionDefinition(left, right, unionType, leftMatches, rightMatches, aliases, new ParsedAlias(alias));
		}
		
		public override bool Equals(object obj)
		{
			var that = obj as ParsedUnionDefinition;
			if (that == null)
			{
				return false;
			}
			// Child tables are compared by Equals, so two structurally equal unions built from
			// different child instances are equal.
			if (!this.left.Equals(that.left) ||
				!this.right.Equals(that.right) ||
				this.unionType != that.unionType ||
				this.leftMatches.Count != that.leftMatches.Count)
			{
				return false;
			}
			
			// Matches are compared position by position, so the same pairs in another order make
			// two unions unequal.
			for (int i=0; i < leftMatches.Count; i++)
			{
				if (!leftMatches[i].Equals(that.leftMatches[i]))
				{
					return false;
				}
				if (!rightMatches[i].Equals(that.rightMatches[i]))
				{
					return false;
				}
				if (!aliases[i].Equals(that.aliases[i]))
				{
					return false;
				}
			}

			return true;
		}
		
		public override int GetHashCode()
		{
			// Mixes in the fields that Equals compares, in the same order, so equal unions hash
			// alike.
			var h = 23;
			h = h * 37 + left.GetHashCode();
			h = h * 37 + right.GetHashCode();
			h = h * 37 + unionType.GetHashCode();
			for (int i = 0; i < leftMatches.Count; i++)
			{
				h = h * 37 + leftMatches[i].GetHashCode();
				h = h * 37 + rightMatches[i].GetHashCode();
				h = h * 37 + aliases[i].GetHashCode();
			}
			return h;
		}

		/// <inheritdoc />
		protected override void PrettyPrintCore(PrettyPrintContext context, StringBuilder resultStringBuilder)
		{
			// Prints left, the union keyword, right and then the ON list, for example A unionall B
			// ON (a.x,b.y) AS z, (a.p,b.q) AS w. An unknown union type throws after the left side
			// has already been written to the builder.
			left.PrettyPrint(context, resultStringBuilder);
			
			switch (this.UnionType)
			{
				case InternalUnionType.UnionAll:
					resultStringBuilder.Append(" unionall ");
					break;
				case InternalUnionType.Union:
					resultStringBuilder.Append(" union ");
					break;
				default:
					throw new EnumNotImplementedException<InternalUnionType>(this.UnionType);
			}
			
			right.PrettyPrint(context, resultStringBuilder);
			resultStringBuilder.Append(" ON ");
			
			// The separator is empty for the first pair, so commas appear only between pairs; with
			// no matches the text ends right after ON.
			string separator = string.Empty;
			for (int i=0; i < leftMatches.Count; i++)
			{
				resultStringBuilder.Append(separator);
				resultStringBuilder.Append('(');
				leftMatches[i].PrettyPrint(context, resultStringBuilder);
				resultStringBuilder.Append(',');
				rightMatches[i].PrettyPrint(context, resultStringBuilder);
				resultStringBuilder.Append(") AS ");
				aliases[i].PrettyPrint(context, resultStringBuilder);
				separator = ", ";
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

	/// <summary>
	/// Builds instances of the ParsedUnionDefinition class.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ParsedUnionDefinitionBuilder : ParsedTableDefinitionBuilder
	{
		private readonly ParsedTableDefinition left;
		private readonly ParsedTableDefinition right;
		private readonly InternalUnionType unionType;
		private readonly ImmutableList<ParsedSelectItem> leftMatches;
		private readonly ImmutableList<ParsedSelectItem> rightMatches;
		private readonly ImmutableList<ParsedAlias> aliases;

		/// <summary>
		/// Initializes a new instance of the ParsedUnionDefinitionBuilder class.
		/// </summary>
		public ParsedUnionDefinitionBuilder(ParsedTableDefinition left,ParsedTableDefinition right,InternalUnionType unionType,ImmutableList<ParsedSelectItem> leftMatches,ImmutableList<ParsedSelectItem> rightMatches,ImmutableList<ParsedAlias> aliases)
		{
			this.left = left;
			this.unionType = unionType;
			this.leftMatches = leftMatches;
			this.rightMatches = rightMatches;
			this.aliases = aliases;
			this.right = right;
		}

		/// <summary>
		/// The node constructor runs here, so its null checks on left and right take effect at
		/// build time, since the builder constructor stores its arguments unchecked.
		/// </summary>
		public override ParsedTableDefinition Build()
		{
			return new ParsedUnionDefinition(left, right, unionType, leftMatches, rightMatches, aliases, Alias);
		}
	}
}
