/*
 * Represents a column given as a raw low-level expression string together with the data type it
 * yields. The builder holds the expression text and a type name, resolves the name to a DataType
 * when Build runs and creates the node with the alias and layout it carries. The node is a leaf of
 * height one and prints as the escaped text between hash signs followed by the type name.
 */
using System;
using System.Text;
using antlr.collections;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	[Serializable, NotPersisted]
	[DoNotUseOutsideAssembly]
	internal class ParsedLowLevelColumnExpression : ParsedSelectItem
	{
		private readonly String lowLevelExpression;
		private readonly DataType returnType;

		/// <summary>
		/// Height is fixed at 1 because the raw text has no parsed children.
		/// </summary>
		public ParsedLowLevelColumnExpression(String expression, DataType returnType, ParsedAlias alias, ASTLayoutInformation layout)
			: base(alias, layout, 1)
		{
			lowLevelExpression = expression;
			this.returnType = returnType;
		}


		public String LowLevelExpression
		{
			get { return lowLevelExpression; }
		}


		public DataType ReturnType
		{
			get { return returnType; }
		}


		public override Boolean Composite
		{
			get { return false; }
		}


		public override T Accept<T>(IParsedSelectItemVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}


		public override Boolean Equals(Object obj)
		{
			var other = obj as ParsedLowLevelColumnExpression;
			if (other == null)
			{
				return false;
			}
			// The alias is not compared, and the return type is compared by reference, so both
			// sides must hold the same DataType instance.
			return lowLevelExpression == other.lowLevelExpression && ReferenceEquals(returnType, other.returnType);
		}


		public override Int32 GetHashCode()
		{
			int hash = 23;
			hash = hash*37 + lowLevelExpression.GetHashCodeOrdinal();
			hash = hash*37 + returnType.GetHashCode();
			return hash;
		}


		protected override void AcceptCore(IParsedSqlAstVisitor visitor)
		{
			visitor.Visit(this);
		}


		protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}


		protected override void PrettyPrintCore(PrettyPrintContext context, StringBuilder resultStringBuilder)
		{
			// For expression text x and a type whose Name is T the output is #x#T, with x first
			// passed through EscapeStringLiteral.
			resultStringBuilder.Append('#');
			resultStringBuilder.Append(ExpressionUtilities.EscapeStringLiteral(lowLevelExpression));
			resultStringBuilder.Append('#');
			resultStringBuilder.Append(returnType.Name);
		}
	}

	[DoNotUseOutsideAssembly]
	internal class ParsedLowLevelColumnExpressionBuilder : ParsedSelectItemBuilder
	{
		private readonly String expression;
		private readonly String returnType;

		public ParsedLowLevelColumnExpressionBuilder(String expression, String returnType, AST ast) : base(ast)
		{
			this.expression = expression;
			this.returnType = returnType;
		}

		public override ParsedSelectItem Build()
		{
			DataType type;
			// The type name is matched without regard to case; an unknown name throws a parse
			// error that carries invariant text as its message and the localized resource text as
			// its user message.
			if (!DataType.TryGetFromName(returnType, StringComparison.OrdinalIgnoreCase, out type))
			{
				var ex = new ExpressionParseException(Localization.FormatInvariant("'{0}' is not a valid type.",
				                                                                   returnType));
				ExceptionHelper.SetUserMessage(ex,
				                               Localization.Format(Properties.Resources.Expression_InvalidType,
				                                                   returnType));
				throw ex;
			}
			return new ParsedLowLevelColumnExpression(expression, type, Alias, Layout);
		}
	}
}
