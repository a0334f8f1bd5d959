/*
 * Builds a parsed numeric constant from a token's text and the numeric data type chosen for it.
 * The text is parsed only when Build or Negate runs, by dispatching on the data type through a
 * nested visitor that returns a typed constant builder. Negate puts a minus sign in front of the
 * text before parsing, so a negative literal is parsed as one signed number rather than as a
 * negated positive one. The alias set on this builder is copied onto the builder that is produced.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Expressions.Parser;
using antlr.collections;


namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	[DoNotUseOutsideAssembly]
	internal sealed class NumericConstantBuilder : ParsedSelectItemBuilder
	{
		private readonly string token;
		private readonly DataType dataType;
		private readonly ASTLayoutInformation layout;

		/// <summary>
		/// A data type that is not numeric is rejected here, so a bad type fails at construction
		/// instead of at Build.
		/// </summary>
		public NumericConstantBuilder(string token, DataType dataType, AST ast) : base(ast)
		{
			Robustness.Validate(dataType.IsNumeric, "NumericConstantBuilder can only be used with numeric data types.");

			this.token = token;
			this.dataType = dataType;
			layout = ASTLayoutInformation.Create(ast);
		}

		/// <summary>
		/// Returns an unbuilt builder whose layout text and parsed text both carry the leading "-".
		/// Because parsing runs on the signed text, the value -2147483648 fits an int, whereas the
		/// unsigned text 2147483648 does not.
		/// </summary>
		public ParsedSelectItemBuilder Negate(AST newAst)
		{
			ASTLayoutInformation newLayout = ASTLayoutInformation.Create(newAst).WithText("-" + token);
			BuildNumericConstantVisitor buildVisitor = new BuildNumericConstantVisitor("-" + token, newLayout);
			ParsedSelectItemBuilder negatedBuilder = dataType.Accept(buildVisitor);
			negatedBuilder.Alias = Alias;
			return negatedBuilder;
		}

		/// <summary>
		/// Parsing happens here, so a malformed token throws at Build rather than at construction.
		/// </summary>
		public override ParsedSelectItem Build()
		{
			BuildNumericConstantVisitor buildVisitor = new BuildNumericConstantVisitor(token, layout);
			ParsedSelectItemBuilder builder = dataType.Accept(buildVisitor);
			builder.Alias = Alias;
			return builder.Build();
		}

		private sealed class BuildNumericConstantVisitor : IDataTypeVisitor<ParsedSelectItemBuilder>
		{
			private readonly string numberToken;
			private readonly ASTLayoutInformation layout;

			public BuildNumericConstantVisitor(string numberToken, ASTLayoutInformation layout)
			{
				this.numberToken = numberToken;
				this.layout = layout;
			}

			/// <summary>
			/// For example, "42" becomes an Integer constant. "3000000000" does not fit an int but
			/// fits a long, so it becomes a LongInteger. Text that neither integer parse accepts
			/// falls through to ParseReal and becomes a Real.
			/// </summary>
			public ParsedSelectItemBuilder VisitInteger()
			{
				// Since integer constants can become any of the other integer types, start with the most common

				// First, try to parse as an int
				int value;
				if (ParserUtilities.TryParseInteger(numberToken, out value))
				{
					return new ParsedConstantBuilder<int>(value, DataType.Integer, layout);
				}
				// If that did not work, try parsing as long...
				long longval;
				if (ParserUtilities.TryParseLong(numberToken, out longval))
				{
					return new ParsedConstantBuilder<long>(longval, DataType.LongInteger, layout);
				}
				// If all else fails, parse as a real.
				return new ParsedConstantBuilder<double>(ParserUtilities.ParseReal(numberToken), DataType.Real, layout);
			}

			public ParsedSelectItemBuilder VisitReal()
			{
				return new ParsedConstantBuilder<double>(ParserUtilities.ParseReal(numberToken), DataType.Real, layout);
			}

			public ParsedSelectItemBuilder VisitCurrency()
			{
				return new ParsedConstantBuilder<decimal>(ParserUtilities.ParseDecimal(numberToken), DataType.Currency, layout);
			}

			public ParsedSelectItemBuilder VisitLongInteger()
			{
				return new ParsedConstantBuilder<long>(ParserUtilities.ParseLong(numberToken), DataType.LongInteger, layout);
			}

			public ParsedSelectItemBuilder VisitSingleReal()
			{
				return new ParsedConstantBuilder<float>(ParserUtilities.ParseFloat(numberToken), DataType.SingleReal, layout);
			}

			/// <summary>
			/// Non-numeric types have no constant form here, so this method and the ones below all
			/// throw InvalidOperation.
			/// </summary>
			public ParsedSelectItemBuilder VisitUndefined()
			{
				throw ExceptionHelper.InvalidOperation("Not a numeric constant");
			}

			public ParsedSelectItemBuilder VisitString()
			{
				throw ExceptionHelper.InvalidOperation("Not a numeric constant");
			}

			public ParsedSelectItemBuilder VisitDate()
			{
				throw ExceptionHelper.InvalidOperation("Not a numeric constant");
			}

			public ParsedSelectItemBuilder VisitDateTime()
			{
				throw ExceptionHelper.InvalidOperation("Not a numeric constant");
			}

			public ParsedSelectItemBuilder VisitTime()
			{
				throw ExceptionHelper.InvalidOperation("Not a numeric constant");
			}

			public ParsedSelectItemBuilder VisitBinary()
			{
				throw ExceptionHelper.InvalidOperation("Not a numeric constant");
			}

			public ParsedSelectItemBuilder VisitBoolean()
			{
				throw ExceptionHelper.InvalidOperation("Not a numeric constant");
			}

			public ParsedSelectItemBuilder VisitTimeSpan()
			{
				throw ExceptionHelper.InvalidOperation("Not a numeric constant");
			}
		}
	}
}
