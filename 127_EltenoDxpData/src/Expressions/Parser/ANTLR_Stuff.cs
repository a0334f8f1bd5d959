/*
 * Supports the expression parser with token positions, dotted-name grouping and literal
 * conversion. AnnotatedAST stamps each node with the line, column and text of its token, and
 * ASTLayoutInformation.Create reads that back, returning null for plain nodes. DbObject gathers an
 * identifier's segments, from which ParserUtilities builds a column, hierarchy, special names list
 * or chain of navigation calls. Numeric helpers turn overflow into an ExpressionParseException
 * carrying a localized message that names the constant.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Expressions.Parser
{
	internal class AnnotatedAST : antlr.CommonASTWithHiddenTokens
	{
		private ASTLayoutInformation layout;
		public ASTLayoutInformation Layout
		{
			get { return layout; }
		}

		/// <summary>
		/// Runs the base first, then snapshots position and text, so Layout is unaffected by later
		/// changes to the node's text.
		/// </summary>
		public override void initialize(antlr.IToken tok)
		{
			base.initialize(tok);
			this.layout = new ASTLayoutInformation(tok.getLine(), tok.getColumn(), tok.getText());
		}
	}

	/// <summary>
	/// Immutable record; the With methods return new instances, so a layout shared by several nodes
	/// is never altered through one of them.
	/// </summary>
	[Serializable, NotPersisted]
	[DoNotUseOutsideAssembly]
	internal sealed class ASTLayoutInformation
	{
		readonly int line, column;
		readonly string text;

		public ASTLayoutInformation(int line, int column, string text)
		{
			this.line = line;
			this.column = column;
			this.text = text;
		}

		public int Line
		{
			get { return line; }
		}

		public int Column
		{
			get { return column; }
		}

		public string Text
		{
			get { return text; }
		}

		public static ASTLayoutInformation Create(antlr.collections.AST ast)
		{
			return (ast as AnnotatedAST)?.Layout;
		}

		/// <summary>
		/// Keeps line and column but sets Text to null, which WithNewName treats as a reason to
		/// escape the new name.
		/// </summary>
		public ASTLayoutInformation WithoutText()
		{
			return WithText(null);
		}

		public ASTLayoutInformation WithText(string newText)
		{
			return new ASTLayoutInformation(line, column, newText);
		}

		/// <summary>
		/// The rewrite rule for ids is <span class="code">text:id_kind!</span>. Everytime <span class="code">id_kind</span> is
		/// introduced the information associated with <span class="code">text</span> is cloned. When renaming this causes a
		/// problem, for example causing <span class="code">id1</span> to be renamed to <span class="code">alpha</span> will
		/// unintentionally rename <span class="code">id2</span> to <span class="code">alpha</span>. To get log line number
		/// information pointing to this id but still be able to change the name use this method to mask part of the longtext
		/// information by associating the new text with the renamed id.
		/// </summary>
		public ASTLayoutInformation WithNewName(string newName)
		{
			// Escapes when there is no original text, when the original was written escaped
			// (keeping that style even for a name that would not need it), or when the new name
			// itself needs escaping.
			if (Text == null || ExpressionUtilities.IsEscapedIdentifier(Text) || ExpressionParser.IdentifierNeedsEscaping(newName))
			{
				return WithText(ExpressionUtilities.EscapeIdentifier(newName));
			}
			return WithText(newName);
		}
	}

	/// <summary>
	/// InitialToken is the first segment; DotTokens and ExtraTokens are parallel lists where index
	/// i holds the separator and name of each later segment.
	/// </summary>
	internal class DbObject
	{
		public List<antlr.collections.AST> DotTokens { get; } = new List<antlr.collections.AST>();

		public List<antlr.collections.AST> ExtraTokens { get; } = new List<antlr.collections.AST>();

		public DbObject(antlr.collections.AST initialToken)
		{
			this.InitialToken = initialToken;
		}

		public antlr.collections.AST InitialToken { get; }

		/// <summary>
		/// Adding to both lists together keeps them the same length, which RewriteNavigationObject
		/// relies on when pairing DotTokens[0] with ExtraTokens[0].
		/// </summary>
		public void AddToken(antlr.collections.AST dotToken, antlr.collections.AST secondToken)
		{
			this.DotTokens.Add(dotToken);
			this.ExtraTokens.Add(secondToken);
		}
	}

	[DoNotUseOutsideAssembly]
	internal static class ParserUtilities
	{
		/// <summary>
		/// Drops the last character before parsing, so "12L" yields 12; an empty string is passed
		/// on unchanged. Only overflow is rewrapped, other parse errors propagate.
		/// </summary>
		internal static long ParseLong(string integerString)
		{
			if (integerString.Length > 0)
			{
				integerString = integerString.Substring(0, integerString.Length - 1);
			}

			try
			{
				return long.Parse(integerString, CultureInfo.InvariantCulture);
			}
			catch (OverflowException e)
			{
				var ee = new ExpressionParseException(string.Format(CultureInfo.InvariantCulture, "The constant '{0}' is too large.", integerString), e);
				ExceptionHelper.SetUserMessage(ee, Localization.Format(Resources.Expression_ConstantTooLarge, integerString));
				throw ee;
			}
		}

		/// <summary>
		/// Strips no suffix; on overflow it returns false with -1, while format errors still throw.
		/// </summary>
		internal static bool TryParseLong(string integerString, out long value)
		{
			try
			{
				value = long.Parse(integerString, CultureInfo.InvariantCulture);
				return true;
			}
			catch (OverflowException)
			{
				value = -1;
				return false;
			}
		}

		internal static bool TryParseInteger(string integerString, out int value)
		{
			try
			{
				value = int.Parse(integerString, CultureInfo.InvariantCulture);
				return true;
			}
			catch (OverflowException)
			{
				value = -1;
				return false;
			}
		}

		internal static double ParseReal(string realString)
		{
			try
			{
				return double.Parse(realString, NumberStyles.Any, CultureInfo.InvariantCulture);
			}
			catch (OverflowException e)
			{
				var ee = new ExpressionParseException(string.Format(CultureInfo.InvariantCulture, "The constant '{0}' is too large.", realString), e);
				ExceptionHelper.SetUserMessage(ee, Localization.Format(Resources.Expression_ConstantTooLarge, realString));
				throw ee;
			}
		}

		internal static float ParseFloat(string floatString)
		{
			try
			{
				// Removes a trailing "f" or "F" only when present, so "2.5f" and "2.5" both give
				// 2.5; overflow and format errors are both rewrapped.
				if (floatString.EndsWith("f", StringComparison.InvariantCultureIgnoreCase))
				{
					floatString = floatString.Substring(0, floatString.Length - 1);
				}

				return float.Parse(floatString, NumberStyles.Any, CultureInfo.InvariantCulture);
			}
			catch (OverflowException e)
			{
				var ee = new ExpressionParseException(string.Format(CultureInfo.InvariantCulture, "The constant '{0}' is too large.", floatString), e);
				ExceptionHelper.SetUserMessage(ee, Localization.Format(Resources.Expression_ConstantTooLarge, floatString));
				throw ee;
			}
			catch (FormatException e)
			{
				var ee = new ExpressionParseException(string.Format(CultureInfo.InvariantCulture, "The constant '{0}' is too large.", floatString), e);
				ExceptionHelper.SetUserMessage(ee, Localization.Format(Resources.Expression_ConstantTooLarge, floatString));
				throw ee;
			}
		}

		internal static decimal ParseDecimal(string decimalString)
		{
			if (decimalString.Length > 0)
			{
				decimalString = decimalString.Substring(0, decimalString.Length - 1);
			}

			try
			{
				return decimal.Parse(decimalString, NumberStyles.Any, CultureInfo.InvariantCulture);
			}
			catch (OverflowException e)
			{
				var ee = new ExpressionParseException(string.Format(CultureInfo.InvariantCulture, "The constant '{0}' is too large.", decimalString), e);
				ExceptionHelper.SetUserMessage(ee, Localization.Format(Resources.Expression_ConstantTooLarge, decimalString));
				throw ee;
			}
		}

		/// <summary>
		/// Strips the first two characters when longer than two, so "0xFF" parses "FF" to 255; the
		/// message uses the untouched text in full.
		/// </summary>
		internal static int ParseHexadecimal(string hexadecimalString)
		{
			string full = hexadecimalString;
			if (hexadecimalString.Length > 2)
			{
				hexadecimalString = hexadecimalString.Substring(2);
			}

			try
			{
				// Parses as unsigned, then the checked cast rejects anything above int.MaxValue:
				// "0x7FFFFFFF" gives 2147483647, but "0x80000000" gives 2147483648 and the cast
				// throws OverflowException.
				return checked((int)uint.Parse(hexadecimalString, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
			}
			catch (OverflowException e)
			{
				var ee = new ExpressionParseException(string.Format(CultureInfo.InvariantCulture, "The constant '{0}' is too large.", full), e);
				ExceptionHelper.SetUserMessage(ee, Localization.Format(Resources.Expression_ConstantTooLarge, full));
				throw ee;
			}
		}

		/// <summary>
		/// A hierarchy is looked for in the first or second segment; each later segment wraps the
		/// current result in a NavigationMethod call of that name, so "Axis.X" followed by A and B
		/// builds B(A(hierarchy)). Otherwise the whole name is a column.
		/// </summary>
		internal static ParsedSelectItem RewriteNavigationObject(DbObject navDbObject)
		{
			ParsedSelectItemBuilder builder;
			int tokenStart = 0;

			if (IsHierarchy(ExpressionUtilities.GetUnescapedIdentifier(navDbObject.InitialToken.getText())))
			{
				builder = new ParsedHierarchyObjectBuilder(new DbObject(navDbObject.InitialToken));
			}
			else if (navDbObject.ExtraTokens.Count > 0 && IsHierarchy(ExpressionUtilities.GetUnescapedIdentifier(navDbObject.ExtraTokens[0].getText())))
			{
				// The first two segments together form the hierarchy, so navigation starts at the
				// second extra token.
				tokenStart = 1;
				var db = new DbObject(navDbObject.InitialToken);
				db.AddToken(navDbObject.DotTokens[0], navDbObject.ExtraTokens[0]);
				builder = new ParsedHierarchyObjectBuilder(db);
			}
			else
			{
				return new ParsedColumnObjectBuilder(navDbObject).Build();
			}

			for (int i = tokenStart; i < navDbObject.ExtraTokens.Count; i++)
			{
				builder = ParsedFunctionCallBuilder.NavigationMethod(ExpressionUtilities.GetUnescapedIdentifier(navDbObject.ExtraTokens[i].getText()), builder.Build(), null);
			}

			return builder.Build();
		}

		/// <summary>
		/// Removes the case-insensitive prefix: "axis.Color" gives "Color" (5 chars),
		/// "Hierarchy.Year" gives "Year" (10 chars); other text throws.
		/// </summary>
		internal static string GetHierarchyName(string expression)
		{
			if (expression.StartsWith("axis.", true, CultureInfo.InvariantCulture))
			{
				return expression.Substring(5);
			}
			else if (expression.StartsWith("hierarchy.", true, CultureInfo.InvariantCulture))
			{
				return expression.Substring(10);
			}

			var e = new ExpressionParseException("Invalid hierarchy name.");
			ExceptionHelper.SetUserMessage(e, Localization.Format(Resources.Expression_InvalidHierarchyName, expression));
			throw e;
		}

		internal static string GetHierarchyNamespace(string expression)
		{
			if (expression.StartsWith("axis.", true, CultureInfo.InvariantCulture))
			{
				return "Axis";
			}
			else if (expression.StartsWith("hierarchy.", true, CultureInfo.InvariantCulture))
			{
				return "Hierarchy";
			}

			var e = new ExpressionParseException("Invalid hierarchy name.");
			ExceptionHelper.SetUserMessage(e, Localization.Format(Resources.Expression_InvalidHierarchyName, expression));
			throw e;
		}

		internal static bool IsHierarchy(string expression)
		{
			return expression.StartsWith("axis.", true, CultureInfo.InvariantCulture) || expression.StartsWith("hierarchy.", true, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// With two parts only the second is tested; three or more parts are never a hierarchy.
		/// </summary>
		internal static bool IsHierarchy(IList<string> nameParts)
		{
			switch (nameParts.Count)
			{
				case 1:
					return IsHierarchy(nameParts[0]);
				case 2:
					return IsHierarchy(nameParts[1]);
				default:
					return false;
			}
		}

		internal static bool IsHierarchy(DbObject dbObject)
		{
			if (dbObject.ExtraTokens.Count == 0)
			{
				return IsHierarchy(ExpressionUtilities.GetUnescapedIdentifier(dbObject.InitialToken.getText()));
			}

			if (dbObject.ExtraTokens.Count == 1)
			{
				return IsHierarchy(ExpressionUtilities.GetUnescapedIdentifier(dbObject.ExtraTokens[0].getText()));
			}

			return false;
		}

		/// <summary>
		/// The special names are checked before IsHierarchy, which would otherwise claim them
		/// because they begin with "Axis."; columns are the fallback.
		/// </summary>
		internal static ParsedSelectItemBuilder CreateColumnOrHierarchy(DbObject dbObject)
		{
			if (dbObject.ExtraTokens.Count == 0)
			{
				string tableReference = ExpressionUtilities.GetUnescapedIdentifier(dbObject.InitialToken.getText());
				if (tableReference.Equals("Axis.Default.Names", StringComparison.OrdinalIgnoreCase))
				{
					return new ParsedColumnNamesBuilder(dbObject.InitialToken);
				}
				if (tableReference.Equals("Axis.Subsets.Names", StringComparison.OrdinalIgnoreCase))
				{
					return new ParsedSubsetsBuilder(dbObject.InitialToken);
				}
			}

			if (IsHierarchy(dbObject))
			{
				return new ParsedHierarchyObjectBuilder(dbObject);
			}

			return new ParsedColumnObjectBuilder(dbObject);
		}

		/// <summary>
		/// Handles unary operator expressions by evaluating them immediately if they are applied to a literal
		/// else constructing an abstract syntax tree.
		/// </summary>
		internal static ParsedSelectItemBuilder HandleUnaryOperator(string unaryOperator, ParsedSelectItemBuilder argBuilder, antlr.collections.AST token)
		{
			// Only minus on a numeric constant is folded; any other operator, or a non-constant
			// argument, becomes an operator node.
			NumericConstantBuilder argAsNumConstBuilder = argBuilder as NumericConstantBuilder;
			if (argAsNumConstBuilder != null)
			{
				if (unaryOperator == "-")
				{
					return argAsNumConstBuilder.Negate(token);
				}
			}

			return new ParsedUnaryOperatorBuilder(unaryOperator, argBuilder.Build(), token);
		}

	}

}
