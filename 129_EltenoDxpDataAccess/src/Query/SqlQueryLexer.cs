using System.Collections.Generic;
using Antlr.Runtime;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// Lexer for the (implementation specific) SQL query that <see cref="SqlQueryParser"/> parses. It
	/// produces the token types that the parser declares. Keywords are matched in any letter case,
	/// because the input stream hands upper-cased characters to the lexer.
	/// </summary>
	/// <remarks>
	/// Tokens: whitespace (hidden); identifiers, plain or quoted in square brackets or double quotes
	/// (a doubled closing quote stands for the quote itself); keywords, with "GROUP BY" as one token;
	/// integer literals, long literals (an integer with the suffix L), floating point literals (with
	/// a fraction and/or an exponent); string literals in single quotes (a doubled quote stands for
	/// the quote itself); and the operators and punctuation % ( ) * + , - . / : &lt; &lt;= &lt;&gt; = &gt; &gt;= ^ ||.
	/// </remarks>
	[DoNotUseOutsideAssembly]
	internal sealed class SqlQueryLexer : Lexer
	{
		private static readonly Dictionary<string, int> Keywords = CreateKeywords();

		public SqlQueryLexer(ICharStream input)
			: base(input, new RecognizerSharedState())
		{
		}

		public override string GrammarFileName
		{
			get { return "SqlQuery.g"; }
		}

		/// <summary>
		/// A malformed query is an error, so lexing stops at the first character that starts no token.
		/// </summary>
		public override void ReportError(RecognitionException e)
		{
			throw e;
		}

		public override void mTokens()
		{
			int c = input.LA(1);
			int type;

			if (IsWhiteSpace(c))
			{
				while (IsWhiteSpace(input.LA(1)))
				{
					input.Consume();
				}

				state.type = SqlQueryParser.WS;
				state.channel = TokenChannels.Hidden;
				return;
			}

			if (IsLetter(c))
			{
				type = MatchWord();
			}
			else if (c == '[')
			{
				MatchQuoted(']');
				type = SqlQueryParser.ID;
			}
			else if (c == '"')
			{
				MatchQuoted('"');
				type = SqlQueryParser.ID;
			}
			else if (c == '\'')
			{
				MatchQuoted('\'');
				type = SqlQueryParser.STRING_LITERAL;
			}
			else if (IsDigit(c) || (c == '.' && IsDigit(input.LA(2))))
			{
				type = MatchNumber();
			}
			else
			{
				type = MatchOperator(c);
			}

			state.type = type;
			state.channel = TokenChannels.Default;
		}

		private int MatchWord()
		{
			var builder = new System.Text.StringBuilder();
			while (IsLetter(input.LA(1)) || IsDigit(input.LA(1)))
			{
				builder.Append((char)input.LA(1));
				input.Consume();
			}

			string word = builder.ToString();
			if (word == "GROUP")
			{
				// "GROUP" followed by whitespace and "BY" (as a whole word) is the GROUP BY token.
				int i = 1;
				while (IsWhiteSpace(input.LA(i)))
				{
					i++;
				}

				if (i > 1 && input.LA(i) == 'B' && input.LA(i + 1) == 'Y' && !IsLetter(input.LA(i + 2)) && !IsDigit(input.LA(i + 2)))
				{
					for (int j = 0; j < i + 1; j++)
					{
						input.Consume();
					}

					return SqlQueryParser.GROUP_BY;
				}
			}

			return Keywords.TryGetValue(word, out int keyword) ? keyword : SqlQueryParser.ID;
		}

		private void MatchQuoted(char closingQuote)
		{
			input.Consume();
			while (true)
			{
				int c = input.LA(1);
				if (c == CharStreamConstants.EndOfFile)
				{
					throw new MismatchedTokenException(closingQuote, input);
				}

				input.Consume();
				if (c == closingQuote)
				{
					if (input.LA(1) != closingQuote)
					{
						return;
					}

					input.Consume();
				}
			}
		}

		private int MatchNumber()
		{
			bool isFloat = false;
			MatchDigits();
			if (input.LA(1) == '.' && IsDigit(input.LA(2)))
			{
				input.Consume();
				MatchDigits();
				isFloat = true;
			}

			int sign = input.LA(2);
			if (input.LA(1) == 'E' && (IsDigit(sign) || ((sign == '+' || sign == '-') && IsDigit(input.LA(3)))))
			{
				input.Consume();
				if (!IsDigit(input.LA(1)))
				{
					input.Consume();
				}

				MatchDigits();
				isFloat = true;
			}

			if (isFloat)
			{
				return SqlQueryParser.FLOAT_LITERAL;
			}

			if (input.LA(1) == 'L')
			{
				input.Consume();
				return SqlQueryParser.LONG_LITERAL;
			}

			return SqlQueryParser.INT_LITERAL;
		}

		private void MatchDigits()
		{
			while (IsDigit(input.LA(1)))
			{
				input.Consume();
			}
		}

		private int MatchOperator(int c)
		{
			int next = input.LA(2);
			int type;
			int length = 1;
			switch (c)
			{
				case '%': type = SqlQueryParser.T__83; break;
				case '(': type = SqlQueryParser.T__84; break;
				case ')': type = SqlQueryParser.T__85; break;
				case '*': type = SqlQueryParser.T__86; break;
				case '+': type = SqlQueryParser.T__87; break;
				case ',': type = SqlQueryParser.T__88; break;
				case '-': type = SqlQueryParser.T__89; break;
				case '.': type = SqlQueryParser.T__90; break;
				case '/': type = SqlQueryParser.T__91; break;
				case ':': type = SqlQueryParser.T__92; break;
				case '<':
					if (next == '=')
					{
						type = SqlQueryParser.T__94;
						length = 2;
					}
					else if (next == '>')
					{
						type = SqlQueryParser.T__95;
						length = 2;
					}
					else
					{
						type = SqlQueryParser.T__93;
					}

					break;
				case '=': type = SqlQueryParser.T__96; break;
				case '>':
					if (next == '=')
					{
						type = SqlQueryParser.T__98;
						length = 2;
					}
					else
					{
						type = SqlQueryParser.T__97;
					}

					break;
				case '^': type = SqlQueryParser.T__99; break;
				case '|':
					if (next != '|')
					{
						throw new MismatchedTokenException('|', input);
					}

					type = SqlQueryParser.T__100;
					length = 2;
					break;
				default:
					throw new NoViableAltException(string.Empty, 0, 0, input);
			}

			for (int i = 0; i < length; i++)
			{
				input.Consume();
			}

			return type;
		}

		private static bool IsWhiteSpace(int c)
		{
			return c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '\f';
		}

		private static bool IsDigit(int c)
		{
			return c >= '0' && c <= '9';
		}

		private static bool IsLetter(int c)
		{
			return c == '_' || (c > 0 && char.IsLetter((char)c));
		}

		private static Dictionary<string, int> CreateKeywords()
		{
			var keywords = new Dictionary<string, int>();
			var notKeywords = new HashSet<string> { "DIGIT", "EXPONENT", "FLOAT_LITERAL", "GROUP_BY", "HEX_DIGIT", "ID", "INT_LITERAL", "LETTER", "LONG_LITERAL", "STRING_LITERAL", "WS" };
			for (int type = SqlQueryParser.ALL; type <= SqlQueryParser.WS; type++)
			{
				string name = SqlQueryParser.tokenNames[type];
				if (!notKeywords.Contains(name))
				{
					keywords.Add(name, type);
				}
			}

			return keywords;
		}
	}
}
