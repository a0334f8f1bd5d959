namespace Elteno.Dxp.Application.Configurators
{
	using System;
	using Antlr.Runtime;

	/// <summary>
	/// The lexer of the configuration block language read by <see cref="ConfigurationParser"/>:
	/// identifiers (ID), dotted names (PATH), integers, reals, quoted strings (with backslash
	/// escapes), the punctuation ( ) , ; = { } and white space, which is hidden from the parser.
	/// Token types are those of the parser.
	/// </summary>
	[CLSCompliant(false)]
	internal class ConfigurationLexer : Lexer
	{
		/// <summary>
		/// Creates a lexer reading the characters of <paramref name="input"/>.
		/// </summary>
		public ConfigurationLexer(ICharStream input)
			: base(input, new RecognizerSharedState())
		{
		}

		/// <summary>
		/// Gets the name of the grammar the token types come from.
		/// </summary>
		public override string GrammarFileName
		{
			get { return "Configuration.g"; }
		}

		/// <summary>
		/// Reads the next token.
		/// </summary>
		public override void mTokens()
		{
			int c = input.LA(1);
			int type;
			int channel = TokenChannels.Default;
			if (IsWhitespace(c))
			{
				while (IsWhitespace(input.LA(1)))
				{
					input.Consume();
				}

				type = ConfigurationParser.WHITESPACE;
				channel = TokenChannels.Hidden;
			}
			else if (IsLetter(c))
			{
				MatchIdentifier();
				type = ConfigurationParser.ID;
				while (input.LA(1) == '.' && IsLetter(input.LA(2)))
				{
					input.Consume();
					MatchIdentifier();
					type = ConfigurationParser.PATH;
				}
			}
			else if (IsDigit(c) || (c == '-' && IsDigit(input.LA(2))))
			{
				type = MatchNumber();
			}
			else if (c == '"' || c == '\'')
			{
				MatchString(c);
				type = ConfigurationParser.STRING;
			}
			else
			{
				switch (c)
				{
					case '(':
						type = ConfigurationParser.T__12;
						break;
					case ')':
						type = ConfigurationParser.T__13;
						break;
					case ',':
						type = ConfigurationParser.T__14;
						break;
					case ';':
						type = ConfigurationParser.T__15;
						break;
					case '=':
						type = ConfigurationParser.T__16;
						break;
					case '{':
						type = ConfigurationParser.T__17;
						break;
					case '}':
						type = ConfigurationParser.T__18;
						break;
					default:
						throw new NoViableAltException(string.Empty, 0, 0, input);
				}

				input.Consume();
			}

			state.type = type;
			state.channel = channel;
		}

		private void MatchIdentifier()
		{
			input.Consume();
			while (IsLetter(input.LA(1)) || IsDigit(input.LA(1)))
			{
				input.Consume();
			}
		}

		private int MatchNumber()
		{
			if (input.LA(1) == '-')
			{
				input.Consume();
			}

			MatchDigits();
			if (input.LA(1) != '.' || !IsDigit(input.LA(2)))
			{
				return ConfigurationParser.INTEGER;
			}

			input.Consume();
			MatchDigits();
			int e = input.LA(1);
			if ((e == 'e' || e == 'E') && (IsDigit(input.LA(2)) || ((input.LA(2) == '-' || input.LA(2) == '+') && IsDigit(input.LA(3)))))
			{
				input.Consume();
				if (!IsDigit(input.LA(1)))
				{
					input.Consume();
				}

				MatchDigits();
			}

			return ConfigurationParser.REAL;
		}

		private void MatchDigits()
		{
			while (IsDigit(input.LA(1)))
			{
				input.Consume();
			}
		}

		private void MatchString(int quote)
		{
			input.Consume();
			while (true)
			{
				int c = input.LA(1);
				if (c == CharStreamConstants.EndOfFile)
				{
					throw new MismatchedTokenException(quote, input);
				}

				input.Consume();
				if (c == quote)
				{
					return;
				}

				if (c == '\\')
				{
					if (input.LA(1) == CharStreamConstants.EndOfFile)
					{
						throw new MismatchedTokenException(quote, input);
					}

					input.Consume();
				}
			}
		}

		private static bool IsWhitespace(int c)
		{
			return c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '\f';
		}

		private static bool IsLetter(int c)
		{
			return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '_';
		}

		private static bool IsDigit(int c)
		{
			return c >= '0' && c <= '9';
		}
	}
}
