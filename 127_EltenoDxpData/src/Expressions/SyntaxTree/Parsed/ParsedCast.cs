/*
 * Represents a parsed "cast (expression as type)" node that holds the inner expression, the target
 * data type and the layout of the "as" keyword. Type names are resolved without regard to case,
 * and an unknown name throws a parse exception that carries a localized user message. Equality
 * covers only the target type and the inner expression. Printing writes the type's canonical Name,
 * not the spelling used in the source.
 */
using System;
using System.Globalization;
using System.Text;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Framework.Persistence;


namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	[Serializable, DoNotUseOutsideAssembly, NotPersisted]
	internal sealed class ParsedCast : ParsedSelectItem
	{
		private readonly DataType resultingDataType;
		private readonly ASTLayoutInformation asLayout;
		private readonly ParsedSelectItem expression;

		/// <summary>
		/// Resolves the type name before the main constructor runs, so an invalid name throws
		/// before any node is created.
		/// </summary>
		public ParsedCast(ParsedSelectItem expression, string dataType, ParsedAlias alias, ASTLayoutInformation astLayout, ASTLayoutInformation asLayout)
			: this(expression, GetDataType(dataType), alias, astLayout, asLayout)
		{
		}

		public ParsedCast(ParsedSelectItem expression, DataType dataType, ParsedAlias alias, ASTLayoutInformation astLayout, ASTLayoutInformation asLayout)
			: base(alias, astLayout, 1 + expression.Height)
		{
			Robustness.ValidateArgumentNotNull("expression", expression);
			Robustness.ValidateArgumentNotNull("dataType", dataType);

			this.expression = expression;
			resultingDataType = dataType;
			this.asLayout = asLayout;
		}

		public DataType ResultingDataType { get { return resultingDataType; } }

		public ParsedSelectItem Expression
		{
			get { return expression; }
		}

		public ASTLayoutInformation AsLayout
		{
			get { return asLayout; }
		}

		/// <summary>
		/// The printed form brings its own parentheses, so a surrounding binary operator treats a
		/// cast like a leaf and does not wrap it.
		/// </summary>
		public override bool Composite
		{
			get
			{
				return false;
			}
		}

		public override T Accept<T>(IParsedSelectItemVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}

		/// <summary>
		/// Alias and layout are ignored, so two casts of equal expressions to the same type are
		/// equal however they were written.
		/// </summary>
		public override bool Equals(object obj)
		{
			ParsedCast pc = obj as ParsedCast;
			if (pc == null)
				return false;

			return pc.resultingDataType.Equals(resultingDataType) && pc.expression.Equals(expression);
		}

		public override int GetHashCode()
		{
			return (unchecked(23 * 37) + resultingDataType.GetHashCode()) * 37 + expression.GetHashCode();
		}

		//// ParsedSqlAst implementation ////
		protected override void AcceptCore(IParsedSqlAstVisitor visitor)
		{
			visitor.Visit(this);
		}

		protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}

		/// <summary>
		/// For example, an inner item "x" cast to Real prints as "cast (x as Real)", with keyword
		/// text supplied through the node's layouts.
		/// </summary>
		protected override void PrettyPrintCore(PrettyPrintContext context, StringBuilder resultStringBuilder)
		{
			AddLineBreaks(context, resultStringBuilder);
			resultStringBuilder.Append(GetKeyword(LayoutInformation, "cast"));
			resultStringBuilder.Append(" (");

			Expression.PrettyPrint(context, resultStringBuilder);
			resultStringBuilder.Append(' ');
			resultStringBuilder.Append(GetKeyword(AsLayout, "as"));
			resultStringBuilder.Append(' ');
			resultStringBuilder.Append(ResultingDataType.Name);

			resultStringBuilder.Append(')');
		}

		//// Helper methods ////

		private static DataType GetDataType(string name)
		{
			DataType dataType;
			// StringComparison.OrdinalIgnoreCase lets "REAL" and "real" resolve to the same type.
			if (!DataType.TryGetFromName(name, StringComparison.OrdinalIgnoreCase, out dataType))
			{
				ExpressionParseException ex = new ExpressionParseException(string.Format(CultureInfo.InvariantCulture, "'{0}' is not a valid castable type.", name));
				ExceptionHelper.SetUserMessage(ex, Localization.Format(Resources.Expression_InvalidType, name), true);
				throw ex;
			}

			return dataType;
		}
	}
}
