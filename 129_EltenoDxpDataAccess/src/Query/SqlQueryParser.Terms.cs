/*
 * Parses the arithmetic layer of SQL expressions with ANTLR 3 recursive-descent rules and builds
 * SqlExpression trees through SqlQueryFactory. Control descends from term to power, then factor,
 * then primary; primary either reads a leaf value or returns into the full expression grammar
 * through sub_expression, expression_list and the other rules it calls. The *_prime rules receive
 * the left operand that is already parsed and return the combined node. Every rule shares the
 * parser's input stream and state. When state.backtracking is above zero a rule only checks the
 * syntax: it builds no nodes, and where no alternative fits it sets state.failed and returns
 * instead of throwing. Outside backtracking, a RecognitionException is reported and recovered from
 * inside the rule, which then returns whatever value it holds, often null.
 */
using Antlr.Runtime;
using System.Collections.Generic;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query
{
	internal partial class SqlQueryParser : Parser
	{
		#region Parser rules

		// $ANTLR start "additive_expression_prime"
		[GrammarRule("additive_expression_prime")]
		private SqlExpression additive_expression_prime(SqlExpression lhs)
		{

			// Stays null unless one of the two alternatives finishes while not backtracking, so
			// callers can get null after an error or during speculation.
			SqlExpression value = default(SqlExpression);
			SqlExpression rhs = null;

			try
			{
				// One token of lookahead picks the alternative: T__87 means addition and T__89
				// means subtraction; any other token is a syntax error.
				int alt50 = 2;
				int LA50_0 = input.LA(1);

				if ((LA50_0 == T__87))
				{
					alt50 = 1;
				}
				else if ((LA50_0 == T__89))
				{
					alt50 = 2;
				}
				else
				{
					// While speculating, failure is signalled through state.failed so the
					// enclosing speculative parse can try another path without unwinding an
					// exception.
					if ( state.backtracking > 0 ) { state.failed = true; return value; }
					NoViableAltException nvae_d50s0 =
						new NoViableAltException("", 50, 0, input, 1);

					throw nvae_d50s0;
				}
				switch (alt50)
				{
				case 1:
					{
					Match(input, T__87, Follow._87_in_additive_expression_prime2817); if (state.failed) return value;
					PushFollow(Follow._additive_expression_in_additive_expression_prime2819);
					// The right operand is a whole additive_expression, not a single term, so
					// everything to the right of the operator is grouped under this one node.
					rhs = additive_expression();
					PopFollow();
					if (state.failed) return value;
					if ( (state.backtracking == 0) )
					{
					 // The trailing null is passed as the last factory argument to every binary
					 // node built in this file.
					 value = SqlQueryFactory.CreateAddExpression(lhs, rhs, null); 
					}

					}
					break;
				case 2:
					{
					Match(input, T__89, Follow._89_in_additive_expression_prime2827); if (state.failed) return value;
					PushFollow(Follow._additive_expression_in_additive_expression_prime2829);
					rhs = additive_expression();
					PopFollow();
					if (state.failed) return value;
					if ( (state.backtracking == 0) )
					{
					 value = SqlQueryFactory.CreateSubtractExpression(lhs, rhs, null); 
					}

					}
					break;

				}
			}
			catch (RecognitionException ex)
			{
					// Recover resynchronises the input using the follow sets pushed by PushFollow,
					// so the rules that called this one can keep parsing after the error.
					ReportError(ex);
					Recover(input,ex);
			}
			finally
			{
			}
			// After a recovered error this is the value held when the exception hit, usually null.
			return value;
		}
		// $ANTLR end "additive_expression_prime"

		// $ANTLR start "term"
		[GrammarRule("term")]
		private SqlExpression term()
		{

			// A term is a power optionally followed by a multiplicative tail handled by
			// term_prime.
			SqlExpression value = default(SqlExpression);
			SqlExpression fa = null;

			try
			{
				{
				// Each PushFollow and PopFollow pair brackets a sub-rule call so that error
				// recovery knows which tokens may legally come next.
				PushFollow(Follow._power_in_term2853);
				fa = power();
				PopFollow();
				if (state.failed) return value;
				if ( (state.backtracking == 0) )
				{
				 // Set first so that a term with no operator returns the power unchanged.
				 value = fa; 
				}
				// Only T__83, T__86 or T__91 start a tail; any other token ends the term here,
				// leaving it to the calling rule to deal with that token.
				int alt51 = 2;
				int LA51_0 = input.LA(1);

				if ((LA51_0 == T__83 || LA51_0 == T__86 || LA51_0 == T__91))
				{
					alt51 = 1;
				}
				switch (alt51)
				{
				case 1:
					{
					PushFollow(Follow._term_prime_in_term2862);
					// The power parsed above becomes the left operand, and the node that
					// term_prime returns replaces value.
					SqlExpression expression2 = term_prime(fa);
					PopFollow();
					if (state.failed) return value;
					if ( (state.backtracking == 0) )
					{
					 value = expression2; 
					}

					}
					break;

				}

				}

			}
			catch (RecognitionException ex)
			{
					ReportError(ex);
					Recover(input,ex);
			}
			finally
			{
			}
			return value;
		}
		// $ANTLR end "term"

		// $ANTLR start "term_prime"
		[GrammarRule("term_prime")]
		private SqlExpression term_prime(SqlExpression lhs)
		{

			// The operator token is kept only for the third alternative, where its text becomes
			// the operator name.
			SqlExpression value = default(SqlExpression);
			IToken inline = null;
			SqlExpression rhs = null;

			try
			{
				// T__86 builds a multiply node, T__91 a divide node and T__83 a generic binary
				// operator node; anything else is a syntax error.
				int alt52 = 3;
				switch ( input.LA(1) )
				{
				case T__86:
					{
					alt52 = 1;
					}
					break;
				case T__91:
					{
					alt52 = 2;
					}
					break;
				case T__83:
					{
					alt52 = 3;
					}
					break;
				default:
					{
						if ( state.backtracking > 0 ) { state.failed = true; return value; }
						NoViableAltException nvae_d52s0 =
							new NoViableAltException("", 52, 0, input, 1);

						throw nvae_d52s0;
					}
				}

				switch (alt52)
				{
				case 1:
					{
					Match(input, T__86, Follow._86_in_term_prime2883); if (state.failed) return value;
					PushFollow(Follow._term_in_term_prime2885);
					// Because the right side is a full term, a chain groups to the right: a T__91
					// b T__91 c becomes Divide(a, Divide(b, c)).
					rhs = term();
					PopFollow();
					if (state.failed) return value;
					if ( (state.backtracking == 0) )
					{
					 value = SqlQueryFactory.CreateMultiplyExpression(lhs, rhs, null); 
					}

					}
					break;
				case 2:
					{
					Match(input, T__91, Follow._91_in_term_prime2896); if (state.failed) return value;
					PushFollow(Follow._term_in_term_prime2898);
					rhs = term();
					PopFollow();
					if (state.failed) return value;
					if ( (state.backtracking == 0) )
					{
					 value = SqlQueryFactory.CreateDivideExpression(lhs, rhs, null); 
					}

					}
					break;
				case 3:
					{
					inline = (IToken)Match(input, T__83, Follow._83_in_term_prime2912); if (state.failed) return value;
					PushFollow(Follow._term_in_term_prime2914);
					rhs = term();
					PopFollow();
					if (state.failed) return value;
					if ( (state.backtracking == 0) )
					{
					 // The operator name is taken from the matched token's text, so one grammar
					 // alternative covers every token the lexer gives type T__83.
					 value = SqlQueryFactory.CreateBinaryOperatorExpression((inline!=null ? ((IToken)inline).Text : default(string)), lhs, rhs, null); 
					}

					}
					break;

				}
			}
			catch (RecognitionException ex)
			{
					ReportError(ex);
					Recover(input,ex);
			}
			finally
			{
			}
			return value;
		}
		// $ANTLR end "term_prime"

		// $ANTLR start "power"
		[GrammarRule("power")]
		private SqlExpression power()
		{

			// op stays null unless the T__99 operator appears, and the final line uses that to
			// choose between a node and the bare factor.
			SqlExpression value = default(SqlExpression);
			IToken op = null;
			SqlExpression aa = null;
			SqlExpression fa = null;

			try
			{
				{
				PushFollow(Follow._factor_in_power2934);
				fa = factor();
				PopFollow();
				if (state.failed) return value;
				// The exponent part is optional: without T__99 after the factor, the power is just
				// that factor.
				int alt53 = 2;
				int LA53_0 = input.LA(1);

				if ((LA53_0 == T__99))
				{
					alt53 = 1;
				}
				switch (alt53)
				{
				case 1:
					{
					op = (IToken)Match(input, T__99, Follow._99_in_power2941); if (state.failed) return value;
					PushFollow(Follow._power_in_power2947);
					// Recursing into power makes exponentiation group to the right: 2 T__99 3
					// T__99 2 yields ^(2, ^(3, 2)).
					aa = power();
					PopFollow();
					if (state.failed) return value;

					}
					break;

				}

				if (state.backtracking == 0) {
				 // Unlike term, the result is built once after the optional part, choosing between
				 // the binary "^" node and the plain factor by whether op was matched.
				 value = op != null ? SqlQueryFactory.CreateBinaryOperatorExpression("^", fa, aa, null) : fa; 
				}

				}

			}
			catch (RecognitionException ex)
			{
					ReportError(ex);
					Recover(input,ex);
			}
			finally
			{
			}
			return value;
		}
		// $ANTLR end "power"

		// $ANTLR start "factor"
		[GrammarRule("factor")]
		private SqlExpression factor()
		{

			// op records whether an optional leading T__89 was seen, which decides between a unary
			// minus node and the bare primary.
			SqlExpression value = default(SqlExpression);
			IToken op = null;
			SqlExpression pa = null;

			try
			{
				{
				// T__89 here is the same token type that additive_expression_prime reads as
				// subtraction; in this position it is a prefix.
				int alt54 = 2;
				int LA54_0 = input.LA(1);

				if ((LA54_0 == T__89))
				{
					alt54 = 1;
				}
				switch (alt54)
				{
				case 1:
					{
					op = (IToken)Match(input, T__89, Follow._89_in_factor2975); if (state.failed) return value;

					}
					break;

				}

				PushFollow(Follow._primary_in_factor2979);
				// Only one prefix is accepted, because primary is called directly and has no
				// alternative starting with T__89, so two prefix tokens in a row fail with
				// NoViableAltException.
				pa = primary();
				PopFollow();
				if (state.failed) return value;
				if ( (state.backtracking == 0) )
				{
				 value = op != null ? SqlQueryFactory.CreateUnaryMinusExpression(pa, null) :  pa; 
				}

				}

			}
			catch (RecognitionException ex)
			{
					ReportError(ex);
					Recover(input,ex);
			}
			finally
			{
			}
			return value;
		}
		// $ANTLR end "factor"

		// $ANTLR start "primary"
		[GrammarRule("primary")]
		private SqlExpression primary()
		{

			// One variable per alternative holds the matched token or sub-rule result; only the
			// chosen alternative assigns its own.
			SqlExpression value = default(SqlExpression);
			IToken INT_LITERAL3 = null;
			IToken LONG_LITERAL4 = null;
			IToken FLOAT_LITERAL5 = null;
			IToken STRING_LITERAL6 = null;
			TypeAnnotation annot = null;
			SqlTruthValue truth_value7 = default(SqlTruthValue);
			SqlColumnName column_name9 = default(SqlColumnName);
			SqlExpression function_specification11 = default(SqlExpression);
			IList<SqlExpression> expression_list13 = default(IList<SqlExpression>);
			SqlExpression cast_expression14 = default(SqlExpression);
			SqlExpression case_expression16 = default(SqlExpression);
			SqlExpression sub_expression18 = default(SqlExpression);

			try
			{
				// Twelve alternatives are chosen by the next token; token 42 alone needs a second
				// token of lookahead.
				int alt55 = 12;
				switch ( input.LA(1) )
				{
				case INT_LITERAL:
					{
					alt55 = 1;
					}
					break;
				case LONG_LITERAL:
					{
					alt55 = 2;
					}
					break;
				case FLOAT_LITERAL:
					{
					alt55 = 3;
					}
					break;
				case STRING_LITERAL:
					{
					alt55 = 4;
					}
					break;
				case NULL:
					{
					alt55 = 5;
					}
					break;
				case FALSE:
				case TRUE:
				case UNKNOWN:
					{
					alt55 = 6;
					}
					break;
				case 42:
					{
					// After token 42, a following T__90 selects column_name and a following T__84
					// selects function_specification; any other second token is an error.
					int LA55_7 = input.LA(2);

					if ((LA55_7 == T__90))
					{
						alt55 = 7;
					}
					else if ((LA55_7 == T__84))
					{
						alt55 = 8;
					}
					else
					{
						if ( state.backtracking > 0 ) { state.failed = true; return value; }
						NoViableAltException nvae_d55s7 =
							new NoViableAltException("", 55, 7, input, 2);

						throw nvae_d55s7;
					}
					}
					break;
				// These token types, and token 42 followed by T__84, all lead to
				// function_specification.
				case 8:
				case 18:
				case 23:
				case FIRST:
				case 49:
				case 54:
				case MIN:
				case SUM:
				case UNIQUECONCAT:
					{
					alt55 = 8;
					}
					break;
				case COALESCE:
					{
					alt55 = 9;
					}
					break;
				case CAST:
					{
					alt55 = 10;
					}
					break;
				case CASE:
					{
					alt55 = 11;
					}
					break;
				case T__84:
					{
					alt55 = 12;
					}
					break;
				default:
					{
						if ( state.backtracking > 0 ) { state.failed = true; return value; }
						NoViableAltException nvae_d55s0 =
							new NoViableAltException("", 55, 0, input, 1);

						throw nvae_d55s0;
					}
				}

				switch (alt55)
				{
				case 1:
					{
					INT_LITERAL3 = (IToken)Match(input, INT_LITERAL, Follow._INT_LITERAL_in_primary2999); if (state.failed) return value;
					PushFollow(Follow._type_annotation_in_primary3001);
					annot = type_annotation();
					PopFollow();
					if (state.failed) return value;
					if ( (state.backtracking == 0) )
					{
					 // Both INT_LITERAL and LONG_LITERAL text go through ParseLong; if the
					 // annotation gives no DataValueType the value is typed Int here and Long in
					 // the next alternative.
					 value = SqlQueryFactory.CreateValue(ParseLong((INT_LITERAL3!=null ? INT_LITERAL3.Text : default(string))), annot.DataValueType ?? DataValueType.Int, annot.CreateExternalTypeInfo()); 
					}

					}
					break;
				case 2:
					{
					LONG_LITERAL4 = (IToken)Match(input, LONG_LITERAL, Follow._LONG_LITERAL_in_primary3009); if (state.failed) return value;
					PushFollow(Follow._type_annotation_in_primary3011);
					annot = type_annotation();
					PopFollow();
					if (state.failed) return value;
					if ( (state.backtracking == 0) )
					{
					 value = SqlQueryFactory.CreateValue(ParseLong((LONG_LITERAL4!=null ? LONG_LITERAL4.Text : default(string))), annot.DataValueType ?? DataValueType.Long, annot.CreateExternalTypeInfo()); 
					}

					}
					break;
				case 3:
					{
					FLOAT_LITERAL5 = (IToken)Match(input, FLOAT_LITERAL, Follow._FLOAT_LITERAL_in_primary3019); if (state.failed) return value;
					PushFollow(Follow._type_annotation_in_primary3021);
					annot = type_annotation();
					PopFollow();
					if (state.failed) return value;
					if ( (state.backtracking == 0) )
					{
					 // Float and string literals have no default type, so annot.DataValueType is
					 // passed as it is, even when null.
					 value = SqlQueryFactory.CreateValue(ParseFloat((FLOAT_LITERAL5!=null ? FLOAT_LITERAL5.Text : default(string))), annot.DataValueType,  annot.CreateExternalTypeInfo()); 
					}

					}
					break;
				case 4:
					{
					STRING_LITERAL6 = (IToken)Match(input, STRING_LITERAL, Follow._STRING_LITERAL_in_primary3029); if (state.failed) return value;
					PushFollow(Follow._type_annotation_in_primary3031);
					annot = type_annotation();
					PopFollow();
					if (state.failed) return value;
					if ( (state.backtracking == 0) )
					{
					 value = SqlQueryFactory.CreateValue(ParseStringLiteral((STRING_LITERAL6!=null ? STRING_LITERAL6.Text : default(string))), annot.DataValueType, annot.CreateExternalTypeInfo()); 
					}

					}
					break;
				case 5:
					{
					Match(input, NULL, Follow._NULL_in_primary3040); if (state.failed) return value;
					if ( (state.backtracking == 0) )
					{
					 // NULL takes no type annotation, unlike the four literal alternatives above.
					 value = SqlQueryFactory.CreateNull(); 
					}

					}
					break;
				case 6:
					{
					PushFollow(Follow._truth_value_in_primary3051);
					truth_value7 = truth_value();
					PopFollow();
					if (state.failed) return value;
					if ( (state.backtracking == 0) )
					{
					 value = truth_value7; 
					}

					}
					break;
				case 7:
					{
					PushFollow(Follow._column_name_in_primary3061);
					column_name9 = column_name();
					PopFollow();
					if (state.failed) return value;
					if ( (state.backtracking == 0) )
					{
					 value = column_name9; 
					}

					}
					break;
				case 8:
					{
					PushFollow(Follow._function_specification_in_primary3072);
					function_specification11 = function_specification();
					PopFollow();
					if (state.failed) return value;
					if ( (state.backtracking == 0) )
					{
					 value = function_specification11; 
					}

					}
					break;
				case 9:
					{
					// COALESCE must be followed by a list of at least one expression between T__84
					// and T__85, which becomes the function's arguments.
					Match(input, COALESCE, Follow._COALESCE_in_primary3081); if (state.failed) return value;
					Match(input, T__84, Follow._84_in_primary3083); if (state.failed) return value;
					PushFollow(Follow._expression_list_in_primary3085);
					expression_list13 = expression_list();
					PopFollow();
					if (state.failed) return value;
					Match(input, T__85, Follow._85_in_primary3087); if (state.failed) return value;
					if ( (state.backtracking == 0) )
					{
					 value = SqlQueryFactory.CreateCoalesceFunction(expression_list13, null); 
					}

					}
					break;
				case 10:
					{
					PushFollow(Follow._cast_expression_in_primary3094);
					cast_expression14 = cast_expression();
					PopFollow();
					if (state.failed) return value;
					if ( (state.backtracking == 0) )
					{
					 value = cast_expression14; 
					}

					}
					break;
				case 11:
					{
					PushFollow(Follow._case_expression_in_primary3104);
					case_expression16 = case_expression();
					PopFollow();
					if (state.failed) return value;
					if ( (state.backtracking == 0) )
					{
					 value = case_expression16; 
					}

					}
					break;
				case 12:
					{
					// A bracketed group goes through sub_expression, which may produce a subquery,
					// a single expression or a row value.
					Match(input, T__84, Follow._84_in_primary3116); if (state.failed) return value;
					PushFollow(Follow._sub_expression_in_primary3118);
					sub_expression18 = sub_expression();
					PopFollow();
					if (state.failed) return value;
					Match(input, T__85, Follow._85_in_primary3120); if (state.failed) return value;
					if ( (state.backtracking == 0) )
					{
					 value = sub_expression18; 
					}

					}
					break;

				}
			}
			catch (RecognitionException ex)
			{
					ReportError(ex);
					Recover(input,ex);
			}
			finally
			{
			}
			return value;
		}
		// $ANTLR end "primary"

		// $ANTLR start "expression_list"
		[GrammarRule("expression_list")]
		private IList<SqlExpression> expression_list()
		{

			// Stays null while backtracking, since the list is only handed out when nodes are
			// being built.
			IList<SqlExpression> value = default(IList<SqlExpression>);
			SqlExpression e1 = null;
			SqlExpression e2 = null;


				// The list is created before the try block, so even during speculation there is a
				// list for the guarded Add calls to target.
				List<SqlExpression> temp = new List<SqlExpression>();

			try
			{
				{
				PushFollow(Follow._expression_in_expression_list3154);
				e1 = expression();
				PopFollow();
				if (state.failed) return value;
				if ( (state.backtracking == 0) )
				{
				 temp.Add(e1); 
				}
				// The Debug* calls only mark sub-rule and decision boundaries for a debugger; they
				// do not affect parsing.
				try { DebugEnterSubRule(56);
				while (true)
				{
					int alt56 = 2;
					try { DebugEnterDecision(56, false);
					int LA56_0 = input.LA(1);

					if ((LA56_0 == T__88))
					{
						alt56 = 1;
					}

					} finally { DebugExitDecision(56); }
					// The loop runs while the next token is the T__88 separator, so a list holds
					// at least one expression and gains one per separator.
					if (alt56 != 1)
						break;

					Match(input, T__88, Follow._88_in_expression_list3160); if (state.failed) return value;
					PushFollow(Follow._expression_in_expression_list3166);
					e2 = expression();
					PopFollow();
					if (state.failed) return value;
					if ( (state.backtracking == 0) )
					{
					 temp.Add(e2); 
					}
				}

				} finally { DebugExitSubRule(56); }

				if ( (state.backtracking == 0) )
				{
				 // If an error occurs partway through the list, the method returns before this
				 // point and value stays null.
				 value = (IList<SqlExpression>) temp; 
				}

				}

			}
			catch (RecognitionException ex)
			{
					ReportError(ex);
					Recover(input,ex);
			}
			finally
			{
			}
			return value;
		}
		// $ANTLR end "expression_list"

		// $ANTLR start "sub_expression"
		[GrammarRule("sub_expression")]
		private SqlExpression sub_expression()
		{

			SqlExpression value = default(SqlExpression);
			SqlExpression e1 = null;
			SqlExpression e2 = null;
			SqlQuery query_specification20 = default(SqlQuery);

				List<SqlExpression> temp = null;

			try
			{
				// SELECT starts a subquery; any other token that can begin an expression starts
				// one or more T__88-separated expressions; anything else is an error.
				int alt58 = 2;
				int LA58_0 = input.LA(1);

				if ((LA58_0 == SELECT))
				{
					alt58 = 1;
				}
				else if ((LA58_0 == 8 || (LA58_0 >= CASE && LA58_0 <= CAST) || LA58_0 == COALESCE || LA58_0 == 18 || LA58_0 == 23 || (LA58_0 >= FALSE && LA58_0 <= FIRST) || LA58_0 == FLOAT_LITERAL || LA58_0 == 42 || LA58_0 == INT_LITERAL || LA58_0 == 49 || (LA58_0 >= LONG_LITERAL && LA58_0 <= NULL) || (LA58_0 >= STRING_LITERAL && LA58_0 <= SUM) || LA58_0 == TRUE || (LA58_0 >= UNIQUECONCAT && LA58_0 <= UNKNOWN) || LA58_0 == T__84 || LA58_0 == T__89))
				{
					alt58 = 2;
				}
				else
				{
					if ( state.backtracking > 0 ) { state.failed = true; return value; }
					NoViableAltException nvae_d58s0 =
						new NoViableAltException("", 58, 0, input, 1);

					throw nvae_d58s0;
				}
				switch (alt58)
				{
				case 1:
					{
					PushFollow(Follow._query_specification_in_sub_expression3194);
					query_specification20 = query_specification();
					PopFollow();
					if (state.failed) return value;

					if ( (state.backtracking == 0) )
					{
					 // The parsed query specification is wrapped as a subquery expression.
					 value = SqlQueryFactory.CreateSubquery(query_specification20); 
					}

					}
					break;
				case 2:
					{
					PushFollow(Follow._expression_in_sub_expression3207);
					e1 = expression();
					PopFollow();
					if (state.failed) return value;
					if ( (state.backtracking == 0) )
					{
					 // temp is only created outside backtracking, which is safe because every
					 // later use of it is behind the same check.
					 temp = new List<SqlExpression>(); temp.Add(e1); 
					}
					try { DebugEnterSubRule(57);
					while (true)
					{
						int alt57 = 2;
						try { DebugEnterDecision(57, false);
						int LA57_0 = input.LA(1);

						if ((LA57_0 == T__88))
						{
							alt57 = 1;
						}

						} finally { DebugExitDecision(57); }
						if (alt57 != 1)
							break;

						Match(input, T__88, Follow._88_in_sub_expression3219); if (state.failed) return value;
						PushFollow(Follow._expression_in_sub_expression3225);
						e2 = expression();
						PopFollow();
						if (state.failed) return value;
						if ( (state.backtracking == 0) )
						{
						 temp.Add(e2); 
						}
					}

					} finally { DebugExitSubRule(57); }

					if ( (state.backtracking == 0) )
					{
					 // A single expression is returned as is, so a bracketed x is just x; two or
					 // more, such as x T__88 y, become one row value expression holding both.
					 value = (temp.Count > 1) ? SqlQueryFactory.CreateRowValueExpression(temp) : e1; 
					}

					}
					break;

				}
			}
			catch (RecognitionException ex)
			{
					ReportError(ex);
					Recover(input,ex);
			}
			finally
			{
			}
			return value;
		}
		// $ANTLR end "sub_expression"
		#endregion Parser rules
	}
}
