/*
 * Parses SQL predicate and value expressions by recursive descent on the ANTLR 3 runtime, turning
 * the token stream into SqlExpression trees built through SqlQueryFactory, and also parses a
 * parenthesised column pair with an as-clause. Each method handles one precedence level and calls
 * the next tighter one: expression for OR, and_expression for AND, negated_expression for a
 * leading NOT, is_expression for IS with a truth value, comparison_expression, value_expression,
 * additive_expression, and finally term. Comparison operators, BETWEEN, IN and LIKE are parsed by
 * helper methods that receive the already parsed left operand and build the whole node around it.
 * Every method shares the parser's input and state. Tree nodes are built only when
 * state.backtracking is zero, and a failure while backtracking returns early through state.failed.
 * Other recognition errors are reported and recovered from inside the method where they occur.
 */
using System.Collections.Generic;
using Antlr.Runtime;
namespace  Elteno.Dxp.Data.Access.Query 
{
using Elteno.Dxp.Internal;

internal partial class SqlQueryParser : Parser
{

// $ANTLR start "corresponding_column_spec"
// SqlQueryParser.g3:414:1: corresponding_column_spec returns [SqlCorrespondingColumnSpecification correspondingColumnSpec] : '(' cn1= column_name ',' cn2= column_name ')' as= as_clause ;
	[GrammarRule("corresponding_column_spec")]
	private SqlCorrespondingColumnSpecification corresponding_column_spec()
	{
		// Stays null unless every piece matches outside backtracking, so callers get null on
		// failure or during a speculative parse.
		SqlCorrespondingColumnSpecification correspondingColumnSpec = null;

		// The sub-results are gathered in source order and combined only after the as-clause has
		// also matched.
		SqlColumnName cn1 = null;
		SqlColumnName cn2 = null;
		string @as = null;

		try 
    	{
    	    // SqlQueryParser.g3:415:2: ( '(' cn1= column_name ',' cn2= column_name ')' as= as_clause )
    	    // SqlQueryParser.g3:415:4: '(' cn1= column_name ',' cn2= column_name ')' as= as_clause
    	    {
    	    	// Match checks the next token against the expected type. The follow set given to
    	    	// Match and PushFollow tells the runtime which tokens may legally come next if it
    	    	// has to recover. When a mismatch occurs while backtracking, state.failed is set
    	    	// and each step below returns the still-null result.
    	    	Match(input,84,Follow._84_in_corresponding_column_spec2143); if (state.failed) return correspondingColumnSpec;
    	    	PushFollow(Follow._column_name_in_corresponding_column_spec2149);
    	    	cn1 = column_name();
    	    	// Pops the follow set pushed just before the sub-rule call. In this file every
    	    	// PushFollow is paired with one decrement right after the call returns, which
    	    	// keeps the stack balanced.
    	    	state._fsp--;
    	    	if (state.failed) return correspondingColumnSpec;
    	    	Match(input,88,Follow._88_in_corresponding_column_spec2151); if (state.failed) return correspondingColumnSpec;
    	    	PushFollow(Follow._column_name_in_corresponding_column_spec2157);
    	    	cn2 = column_name();
    	    	state._fsp--;
    	    	if (state.failed) return correspondingColumnSpec;
    	    	Match(input,85,Follow._85_in_corresponding_column_spec2159); if (state.failed) return correspondingColumnSpec;
    	    	PushFollow(Follow._as_clause_in_corresponding_column_spec2165);
    	    	@as = as_clause();
    	    	state._fsp--;
    	    	if (state.failed) return correspondingColumnSpec;
    	    	// Actions run only when not backtracking, so a speculative parse creates no
    	    	// factory objects. The two column names and the alias are passed in the order they
    	    	// appear.
    	    	if ( (state.backtracking==0) ) 
    	    	{
    	    	  correspondingColumnSpec = SqlQueryFactory.CreateCorrespondingColumnSpecification(cn1,cn2,@as);
    	    	}


    	    }

        }
		catch (RecognitionException re) 
    	{
    		// ReportError records the problem and Recover skips tokens to resynchronise. The
    		// method then returns null, because the factory call was never reached.
    		ReportError(re);
    		Recover(input,re);
        }
        finally 
    	{
        }
        return correspondingColumnSpec;
    }
    // $ANTLR end "corresponding_column_spec"

    // $ANTLR start "expression"
    // SqlQueryParser.g3:430:1: expression returns [SqlExpression expression] : e1= and_expression ( OR e2= and_expression )* ;
    [GrammarRule("expression")]
    private SqlExpression expression()
    {   
        // Holds the running left operand of the OR chain. It stays null if the first operand fails
        // while backtracking.
        SqlExpression expression = null;

        SqlExpression e1 = null;
        SqlExpression e2 = null;


        try 
    	{
            // SqlQueryParser.g3:431:2: (e1= and_expression ( OR e2= and_expression )* )
            // SqlQueryParser.g3:431:4: e1= and_expression ( OR e2= and_expression )*
            {
            	// Each operand is a complete AND chain, which gives OR the lowest precedence of
            	// these rules.
            	PushFollow(Follow._and_expression_in_expression2186);
            	e1 = and_expression();
            	state._fsp--;
            	if (state.failed) return expression;
            	if ( (state.backtracking==0) ) 
            	{
            	  expression = e1;
            	}
            	// SqlQueryParser.g3:433:2: ( OR e2= and_expression )*
            	do 
            	{
            	    // Loop decision: 1 means another OR follows, 2 means leave the loop. One token
            	    // of lookahead is enough.
            	    int alt16 = 2;
            	    try 
            	    {
            	    int LA16_0 = input.LA(1);

            	    if ( (LA16_0 == OR) )
            	    {
            	        alt16 = 1;
            	    }


            	    }
            		finally 
            		{
            			DebugExitDecision(16);

            		}

            		// Any token other than OR ends the chain and leaves the accumulated expression
            		// as the result.
            		if (alt16 != 1)
            		{
            		    break;
            		}

            		// SqlQueryParser.g3:433:3: OR e2= and_expression
            		Match(input,OR,Follow._OR_in_expression2192); if (state.failed) return expression;
            		PushFollow(Follow._and_expression_in_expression2198);
            		e2 = and_expression();
            		state._fsp--;
            		if (state.failed) return expression;
            		if ( (state.backtracking==0) )
            		{

            		  // Folds to the left. For a OR b OR c the first pass yields Or(a, b) and the
            		  // second yields Or(Or(a, b), c).
            		  expression = SqlQueryFactory.CreateOrExpression(expression, e2);

            		}
            	} while (true);


            }

        }
		catch (RecognitionException re) 
    	{
    		// Sub-rule errors are caught inside the sub-rules themselves. This handler returns
    		// whatever has been folded so far.
    		ReportError(re);
    		Recover(input,re);
        }
        finally 
    	{
        }
        return expression;
    }
    // $ANTLR end "expression"

    // $ANTLR start "and_expression"
    // SqlQueryParser.g3:437:1: and_expression returns [SqlExpression expression] : e1= negated_expression ( AND e2= negated_expression )* ;
    [GrammarRule("and_expression")]
    private SqlExpression and_expression()
    {   
        SqlExpression expression = null;

        SqlExpression e1 = null;
        SqlExpression e2 = null;


        try 
    	{
            // SqlQueryParser.g3:438:2: (e1= negated_expression ( AND e2= negated_expression )* )
            // SqlQueryParser.g3:438:4: e1= negated_expression ( AND e2= negated_expression )*
            {
            	// Operands are negated_expression results, so NOT binds tighter than AND, and AND
            	// binds tighter than OR in expression.
            	PushFollow(Follow._negated_expression_in_and_expression2225);
            	e1 = negated_expression();
            	state._fsp--;
            	if (state.failed) return expression;
            	if ( (state.backtracking==0) ) 
            	{
            	  expression = e1;
            	}
            	// SqlQueryParser.g3:440:2: ( AND e2= negated_expression )*
            	do 
            	{
            	    int alt17 = 2;
            	    try 
            	    {
            	    int LA17_0 = input.LA(1);

            	    // Compares against the same token type that the Match below consumes as AND.
            	    // Any other token ends the loop.
            	    if ( (LA17_0 == 5) )
            	    {
            	        alt17 = 1;
            	    }


            	    }
            		finally 
            		{
            			DebugExitDecision(17);

            		}

            		if (alt17 != 1)
            		{
            		    break;
            		}

            		// SqlQueryParser.g3:440:3: AND e2= negated_expression
            		Match(input,5,Follow._AND_in_and_expression2230); if (state.failed) return expression;
            		PushFollow(Follow._negated_expression_in_and_expression2236);
            		e2 = negated_expression();
            		state._fsp--;
            		if (state.failed) return expression;
            		if ( (state.backtracking==0) )
            		{

            		  // Left fold, as in expression: a AND b AND c becomes And(And(a, b), c).
            		  expression = SqlQueryFactory.CreateAndExpression(expression, e2);

            		}
            	} while (true);


            }

        }
		catch (RecognitionException re) 
    	{
    		// After recovery the partly folded AND chain is returned unchanged.
    		ReportError(re);
    		Recover(input,re);
        }
        finally 
    	{
        }
        return expression;
    }
    // $ANTLR end "and_expression"

    // $ANTLR start "negated_expression"
    // SqlQueryParser.g3:443:1: negated_expression returns [SqlExpression expression] : ( NOT )? e= is_expression ;
    [GrammarRule("negated_expression")]
    private SqlExpression negated_expression()
    {   
        SqlExpression expression = null;
        // Non-null only when a leading NOT was consumed. It serves purely as a flag for the action
        // below.
        IToken NOT1 = null;
        SqlExpression e;

        try 
    	{
            // SqlQueryParser.g3:445:2: ( ( NOT )? e= is_expression )
            // SqlQueryParser.g3:445:4: ( NOT )? e= is_expression
            {
            	// SqlQueryParser.g3:445:4: ( NOT )?
            	int alt18 = 2;
            	try 
            	{
            		int LA18_0 = input.LA(1);

            		// At most one leading NOT is consumed here. A NOT that follows a left operand,
            		// as in NOT IN or NOT LIKE, is handled further down by
            		// comparison_expression_prime and like_predicate.
            		if ( (LA18_0 == NOT) )
            		{
            		    alt18 = 1;
            		}
            	}
            	finally 
            	{
            	    DebugExitDecision(18);

            	}

            	switch (alt18) 
            	{
            	    case 1 :
            	        // SqlQueryParser.g3:445:4: NOT
            	        {
            	        	NOT1 = (IToken)Match(input,NOT,Follow._NOT_in_negated_expression2260); if (state.failed) return expression;

            	        }
            	        break;

            	}

            	PushFollow(Follow._is_expression_in_negated_expression2263);
            	e = is_expression();
            	state._fsp--;
            	if (state.failed) return expression;
            	if ( (state.backtracking==0) ) 
            	{
            	  // Wraps the operand only when NOT was seen. Because is_expression parses the
            	  // whole comparison first, NOT x = 1 gives Not(Equals(x, 1)).
            	  expression = NOT1 == null ? e : SqlQueryFactory.CreateNotExpression(e);
            	}


            }

        }
		catch (RecognitionException re) 
    	{
    		// On error the method returns null, because the action above had not yet run.
    		ReportError(re);
    		Recover(input,re);
        }
        finally 
    	{
        }
        return expression;
    }
    // $ANTLR end "negated_expression"

    // $ANTLR start "is_expression"
    // SqlQueryParser.g3:449:1: is_expression returns [SqlExpression expression] : e2= comparison_expression ( IS ( NOT )? b= truth_value )? ;
    [GrammarRule("is_expression")]
    private SqlExpression is_expression()
    {   
        SqlExpression expression = null;
        // Distinguishes IS NOT from plain IS for the action below.
        IToken NOT2 = null;
        SqlExpression e2 = null;
        SqlTruthValue b = null;


        try 
    	{
            // SqlQueryParser.g3:453:3: (e2= comparison_expression ( IS ( NOT )? b= truth_value )? )
            // SqlQueryParser.g3:453:5: e2= comparison_expression ( IS ( NOT )? b= truth_value )?
            {
            	// The comparison is parsed first, so IS applies to its whole result. For example,
            	// a = b IS followed by a truth value tests Equals(a, b).
            	PushFollow(Follow._comparison_expression_in_is_expression2285);
            	e2 = comparison_expression();
            	state._fsp--;
            	if (state.failed) return expression;
            	if ( (state.backtracking==0) ) 
            	{
            	  expression = e2;
            	}
            	// SqlQueryParser.g3:455:3: ( IS ( NOT )? b= truth_value )?
            	int alt20 = 2;
            	try 
            	{
            		int LA20_0 = input.LA(1);

            		// The IS forms reaching this point are only those comparison_expression left
            		// behind. That rule itself claims IS NULL and IS NOT NULL, so here IS is
            		// followed by some other truth_value.
            		if ( (LA20_0 == IS) )
            		{
            		    alt20 = 1;
            		}
            	}
            	finally 
            	{
            	    DebugExitDecision(20);

            	}

            	switch (alt20) 
            	{
            	    case 1 :
            	        // SqlQueryParser.g3:455:5: IS ( NOT )? b= truth_value
            	        {
            	        	Match(input,IS,Follow._IS_in_is_expression2290); if (state.failed) return expression;
            	        	// SqlQueryParser.g3:456:3: ( NOT )?
            	        	int alt19 = 2;
            	        	try 
            	        	{
            	        		int LA19_0 = input.LA(1);

            	        		if ( (LA19_0 == NOT) )
            	        		{
            	        		    alt19 = 1;
            	        		}
            	        	}
            	        	finally 
            	        	{
            	        	    DebugExitDecision(19);

            	        	}

            	        	switch (alt19) 
            	        	{
            	        	    case 1 :
            	        	        // SqlQueryParser.g3:456:5: NOT
            	        	        {
            	        	        	NOT2 = (IToken)Match(input,NOT,Follow._NOT_in_is_expression2297); if (state.failed) return expression;

            	        	        }
            	        	        break;

            	        	}

            	        	PushFollow(Follow._truth_value_in_is_expression2305);
            	        	b = truth_value();
            	        	state._fsp--;
            	        	if (state.failed) return expression;
            	        	if ( (state.backtracking==0) )
            	        	{

            	        	  // The NOT token only picks the factory method. Both methods receive
            	        	  // the comparison result and the truth value, so x IS NOT b yields
            	        	  // CreateIsNotExpression(x, b).
            	        	  expression = 
            	        	    	NOT2 == null ?
            	        	    	SqlQueryFactory.CreateIsExpression(
            	        	    		e2, 
            	        	    		b) :
            	        	    	SqlQueryFactory.CreateIsNotExpression(
            	        	    		e2, 
            	        	    		b);

            	        	}


            	        }
            	        break;

            	}


            }

        }
		catch (RecognitionException re) 
    	{
    		// Returns the bare comparison if the error occurs after it was parsed.
    		ReportError(re);
    		Recover(input,re);
        }
        finally 
    	{
        }
        return expression;
    }
    // $ANTLR end "is_expression"

    // $ANTLR start "comparison_expression"
    // SqlQueryParser.g3:463:1: comparison_expression returns [SqlExpression expression] : lhs= value_expression ( comparison_expression_prime[$lhs.expression] )? ;
    [GrammarRule("comparison_expression")]
    private SqlExpression comparison_expression()
    {   
        SqlExpression expression = null;
        // The left operand, which is also handed to comparison_expression_prime so that rule can
        // build the whole comparison around it.
        SqlExpression lhs = null;

        SqlExpression comparison_expression_prime3 = null;


        try 
    	{
            // SqlQueryParser.g3:464:2: (lhs= value_expression ( comparison_expression_prime[$lhs.expression] )? )
            // SqlQueryParser.g3:464:4: lhs= value_expression ( comparison_expression_prime[$lhs.expression] )?
            {
            	PushFollow(Follow._value_expression_in_comparison_expression2343);
            	lhs = value_expression();
            	state._fsp--;
            	if (state.failed) return expression;
            	// Without a comparison suffix, the value expression itself is the result.
            	if ( (state.backtracking==0) ) 
            	{
            	  expression = lhs;
            	}
            	// SqlQueryParser.g3:465:2: ( comparison_expression_prime[$lhs.expression] )?
            	int alt21 = 2;
            	try 
            	{
            		int LA21_0 = input.LA(1);

            		// These tokens start a suffix directly. They are the type matched as BETWEEN
            		// in comparison_expression_prime, IN, LIKE, NOT, and the six operator token
            		// types of that rule's first six alternatives.
            		if ( (LA21_0 == 9 || LA21_0 == IN || LA21_0 == LIKE || LA21_0 == NOT || (LA21_0 >= 93 && LA21_0 <= 98)) )
            		{
            		    alt21 = 1;
            		}
            		else if ( (LA21_0 == IS) )
            		{
            		    // IS needs up to three tokens of lookahead, because only IS NULL and IS
            		    // NOT NULL belong to this rule. For x IS NOT followed by a non-NULL token,
            		    // LA(3) is not NULL, alt21 stays 2, and x is returned for is_expression to
            		    // handle.
            		    int LA21_2 = input.LA(2);

            		    if ( (LA21_2 == NOT) )
            		    {
            		        if ( (input.LA(3) == NULL) )
            		        {
            		            alt21 = 1;
            		        }
            		    }
            		    else if ( (LA21_2 == NULL) )
            		    {
            		        alt21 = 1;
            		    }
            		}
            	}
            	finally 
            	{
            	    DebugExitDecision(21);

            	}

            	switch (alt21) 
            	{
            	    case 1 :
            	        // SqlQueryParser.g3:465:4: comparison_expression_prime[$lhs.expression]
            	        {
            	        	PushFollow(Follow._comparison_expression_prime_in_comparison_expression2352);
            	        	// The left operand is passed in rather than combined here, so the
            	        	// suffix rule creates the binary node itself.
            	        	comparison_expression_prime3 = comparison_expression_prime(lhs);
            	        	state._fsp--;
            	        	if (state.failed) return expression;
            	        	if ( (state.backtracking==0) )
            	        	{
            	        	  expression = comparison_expression_prime3;
            	        	}

            	        }
            	        break;

            	}


            }

        }
		catch (RecognitionException re) 
    	{
    		// Errors in this method leave either null or the plain left operand as the result.
    		ReportError(re);
    		Recover(input,re);
        }
        finally 
    	{
        }
        return expression;
    }
    // $ANTLR end "comparison_expression"

    // $ANTLR start "comparison_expression_prime"
    // SqlQueryParser.g3:468:1: comparison_expression_prime[SqlExpression lhs] returns [SqlExpression expression] : ( '=' ex= value_expression | '<>' ex= value_expression | '<' ex= value_expression | '>' ex= value_expression | '<=' ex= value_expression | '>=' ex= value_expression | BETWEEN le= value_expression AND ue= value_expression | ( NOT )? IN '(' r= in_right_hand_side[$lhs, $NOT != null] ')' | IS ( NOT )? NULL | lp= like_predicate[$lhs] );
    [GrammarRule("comparison_expression_prime")]
    private SqlExpression comparison_expression_prime(SqlExpression lhs)
    {   
        SqlExpression expression = null;
        // Set only by the NOT IN and IS NOT NULL alternatives. A call runs exactly one
        // alternative, so the two uses never mix.
        IToken NOT4 = null;
        SqlExpression ex = null;
        SqlExpression le = null;
        SqlExpression ue = null;
        SqlExpression r = null;
        SqlExpression lp = null;

        try 
    	{
            // SqlQueryParser.g3:469:2: ( '=' ex= value_expression | '<>' ex= value_expression | '<' ex= value_expression | '>' ex= value_expression | '<=' ex= value_expression | '>=' ex= value_expression | BETWEEN le= value_expression AND ue= value_expression | ( NOT )? IN '(' r= in_right_hand_side[$lhs, $NOT != null] ')' | IS ( NOT )? NULL | lp= like_predicate[$lhs] )
            	int alt26 = 10;
            	try 
            	{
            	    // Picks one of ten alternatives from a single token, except for NOT, which
            	    // needs the second token to tell NOT IN from NOT LIKE.
            	    switch (input.LA(1))
            	    {
            	        case 96:
            	            alt26 = 1;
            	            break;
            	        case 95:
            	            alt26 = 2;
            	            break;
            	        case 93:
            	            alt26 = 3;
            	            break;
            	        case 97:
            	            alt26 = 4;
            	            break;
            	        case 94:
            	            alt26 = 5;
            	            break;
            	        case 98:
            	            alt26 = 6;
            	            break;
            	        case 9:
            	            alt26 = 7;
            	            break;
            	        case NOT:
            	            {
            	                int LA26_8 = input.LA(2);

            	                // NOT IN goes to alternative 8 and NOT LIKE to alternative 10.
            	                // Only lookahead was inspected here, so the chosen alternative
            	                // consumes the NOT itself.
            	                if ( (LA26_8 == IN) )
            	                {
            	                    alt26 = 8;
            	                }
            	                else if ( (LA26_8 == LIKE) )
            	                {
            	                    alt26 = 10;
            	                }
            	                else
            	                {
            	                    // While backtracking, a dead end is signalled through
            	                    // state.failed instead of an exception. Otherwise a
            	                    // NoViableAltException is thrown and caught by this method's
            	                    // own handler.
            	                    if (state.backtracking > 0) {state.failed=true; return expression;}
            	                    NoViableAltException nvae = new NoViableAltException("", 42, 8, input, 2);
            	                    DebugRecognitionException(nvae);
            	                    throw nvae;
            	                }
            	            }
            	            break;
            	        case IN:
            	            alt26 = 8;
            	            break;
            	        case IS:
            	            alt26 = 9;
            	            break;
            	        case LIKE:
            	            alt26 = 10;
            	            break;
            	        default:
            	            {
            	                // A token that starts no alternative is treated the same way as
            	                // the unmatched NOT case above.
            	                if (state.backtracking > 0) {state.failed=true; return expression;}
            	                NoViableAltException nvae = new NoViableAltException("", 42, 0, input, 1);
            	                DebugRecognitionException(nvae);
            	                throw nvae;
            	            }
            	    }
            	}
            	finally 
            	{
            	    DebugExitDecision(26);

            	}
            	switch (alt26) 
            	{
            	    case 1 :
            	        // SqlQueryParser.g3:469:4: '=' ex= value_expression
            	        {
            	        	// Each operator alternative parses a full value_expression as its
            	        	// right operand. Anything value_expression accepts therefore binds
            	        	// tighter than the comparison.
            	        	Match(input,96,Follow._96_in_comparison_expression_prime2374); if (state.failed) return expression;
            	        	PushFollow(Follow._value_expression_in_comparison_expression_prime2376);
            	        	ex = value_expression();
            	        	state._fsp--;
            	        	if (state.failed) return expression;
            	        	if ( (state.backtracking==0) )
            	        	{
            	        	  // After one operator the method returns, so in a = b = c the second
            	        	  // operator is not consumed here.
            	        	  expression = SqlQueryFactory.CreateEqualsExpression(lhs, ex);
            	        	}

            	        }
            	        break;
            	    case 2 :
            	        // SqlQueryParser.g3:470:4: '<>' ex= value_expression
            	        {
            	        	Match(input,95,Follow._95_in_comparison_expression_prime2389); if (state.failed) return expression;
            	        	PushFollow(Follow._value_expression_in_comparison_expression_prime2391);
            	        	ex = value_expression();
            	        	state._fsp--;
            	        	if (state.failed) return expression;
            	        	if ( (state.backtracking==0) )
            	        	{
            	        	  expression = SqlQueryFactory.CreateNotEqualsExpression(lhs, ex);
            	        	}

            	        }
            	        break;
            	    case 3 :
            	        // SqlQueryParser.g3:471:4: '<' ex= value_expression
            	        {
            	        	Match(input,93,Follow._93_in_comparison_expression_prime2404); if (state.failed) return expression;
            	        	PushFollow(Follow._value_expression_in_comparison_expression_prime2406);
            	        	ex = value_expression();
            	        	state._fsp--;
            	        	if (state.failed) return expression;
            	        	if ( (state.backtracking==0) )
            	        	{
            	        	  expression = SqlQueryFactory.CreateLessThanExpression(lhs, ex);
            	        	}

            	        }
            	        break;
            	    case 4 :
            	        // SqlQueryParser.g3:472:4: '>' ex= value_expression
            	        {
            	        	Match(input,97,Follow._97_in_comparison_expression_prime2418); if (state.failed) return expression;
            	        	PushFollow(Follow._value_expression_in_comparison_expression_prime2420);
            	        	ex = value_expression();
            	        	state._fsp--;
            	        	if (state.failed) return expression;
            	        	if ( (state.backtracking==0) )
            	        	{
            	        	  expression = SqlQueryFactory.CreateGreaterThanExpression(lhs, ex);
            	        	}

            	        }
            	        break;
            	    case 5 :
            	        // SqlQueryParser.g3:473:4: '<=' ex= value_expression
            	        {
            	        	Match(input,94,Follow._94_in_comparison_expression_prime2432); if (state.failed) return expression;
            	        	PushFollow(Follow._value_expression_in_comparison_expression_prime2434);
            	        	ex = value_expression();
            	        	state._fsp--;
            	        	if (state.failed) return expression;
            	        	if ( (state.backtracking==0) )
            	        	{
            	        	  expression = SqlQueryFactory.CreateLessThanOrEqualExpression(lhs, ex);
            	        	}

            	        }
            	        break;
            	    case 6 :
            	        // SqlQueryParser.g3:474:4: '>=' ex= value_expression
            	        {
            	        	Match(input,98,Follow._98_in_comparison_expression_prime2446); if (state.failed) return expression;
            	        	PushFollow(Follow._value_expression_in_comparison_expression_prime2448);
            	        	ex = value_expression();
            	        	state._fsp--;
            	        	if (state.failed) return expression;
            	        	if ( (state.backtracking==0) )
            	        	{
            	        	  expression = SqlQueryFactory.CreateGreaterThanOrEqualExpression(lhs, ex);
            	        	}

            	        }
            	        break;
            	    case 7 :
            	        // SqlQueryParser.g3:475:4: BETWEEN le= value_expression AND ue= value_expression
            	        {
            	        	Match(input,9,Follow._BETWEEN_in_comparison_expression_prime2460); if (state.failed) return expression;
            	        	PushFollow(Follow._value_expression_in_comparison_expression_prime2466);
            	        	le = value_expression();
            	        	state._fsp--;
            	        	if (state.failed) return expression;
            	        	// The AND between the two bounds is matched here as part of BETWEEN,
            	        	// so it is never seen by and_expression as a logical AND.
            	        	Match(input,5,Follow._AND_in_comparison_expression_prime2468); if (state.failed) return expression;
            	        	PushFollow(Follow._value_expression_in_comparison_expression_prime2474);
            	        	ue = value_expression();
            	        	state._fsp--;
            	        	if (state.failed) return expression;
            	        	if ( (state.backtracking==0) )
            	        	{
            	        	  // Arguments are the tested value, then the lower bound, then the
            	        	  // upper bound, in source order.
            	        	  expression = SqlQueryFactory.CreateBetweenExpression(lhs, le, ue);
            	        	}

            	        }
            	        break;
            	    case 8 :
            	        // SqlQueryParser.g3:476:4: ( NOT )? IN '(' r= in_right_hand_side[$lhs, $NOT != null] ')'
            	        {
            	        	// SqlQueryParser.g3:476:4: ( NOT )?
            	        	int alt22 = 2;
            	        	try 
            	        	{
            	        		int LA22_0 = input.LA(1);

            	        		// This alternative is entered with either NOT or IN next. A
            	        		// present NOT is recorded in NOT4.
            	        		if ( (LA22_0 == NOT) )
            	        		{
            	        		    alt22 = 1;
            	        		}
            	        	}
            	        	finally 
            	        	{
            	        	    DebugExitDecision(22);

            	        	}

            	        	switch (alt22) 
            	        	{
            	        	    case 1 :
            	        	        // SqlQueryParser.g3:476:4: NOT
            	        	        {
            	        	        	NOT4 = (IToken)Match(input,NOT,Follow._NOT_in_comparison_expression_prime2488); if (state.failed) return expression;

            	        	        }
            	        	        break;

            	        	}

            	        	Match(input,IN,Follow._IN_in_comparison_expression_prime2491); if (state.failed) return expression;
            	        	// Matches the token the rule comment writes as '('. Its closing
            	        	// counterpart is matched after in_right_hand_side returns, so the list
            	        	// or subquery lies between them.
            	        	Match(input,84,Follow._84_in_comparison_expression_prime2493); if (state.failed) return expression;
            	        	PushFollow(Follow._in_right_hand_side_in_comparison_expression_prime2499);
            	        	// Negation is passed as a flag instead of wrapping the result in a Not
            	        	// node. So x NOT IN (1, 2) gives a single In node with negated set to
            	        	// true.
            	        	r = in_right_hand_side(lhs, NOT4 != null);
            	        	state._fsp--;
            	        	if (state.failed) return expression;
            	        	Match(input,85,Follow._85_in_comparison_expression_prime2502); if (state.failed) return expression;
            	        	if ( (state.backtracking==0) ) 
            	        	{
            	        	  // in_right_hand_side already built the IN node with lhs, so this
            	        	  // alternative only passes it through.
            	        	  expression = r;
            	        	}

            	        }
            	        break;
            	    case 9 :
            	        // SqlQueryParser.g3:477:4: IS ( NOT )? NULL
            	        {
            	        	// Reached only for IS NULL or IS NOT NULL, because
            	        	// comparison_expression calls this rule on IS only after seeing NULL
            	        	// second or third.
            	        	Match(input,IS,Follow._IS_in_comparison_expression_prime2514); if (state.failed) return expression;
            	        	// SqlQueryParser.g3:477:7: ( NOT )?
            	        	int alt23 = 2;
            	        	try 
            	        	{
            	        		int LA23_0 = input.LA(1);

            	        		if ( (LA23_0 == NOT) )
            	        		{
            	        		    alt23 = 1;
            	        		}
            	        	}
            	        	finally 
            	        	{
            	        	    DebugExitDecision(23);

            	        	}

            	        	switch (alt23) 
            	        	{
            	        	    case 1 :
            	        	        // SqlQueryParser.g3:477:7: NOT
            	        	        {
            	        	        	NOT4 = (IToken)Match(input,NOT,Follow._NOT_in_comparison_expression_prime2521); if (state.failed) return expression;

            	        	        }
            	        	        break;

            	        	}

            	        	Match(input,NULL,Follow._NULL_in_comparison_expression_prime2525); if (state.failed) return expression;
            	        	if ( (state.backtracking==0) ) 
            	        	{
            	        	  // x IS NOT NULL gives an IsNotNull node and x IS NULL gives an
            	        	  // IsNull node.
            	        	  expression = 
            	        	      	NOT4 == null ? 
            	        	      	SqlQueryFactory.CreateIsNullExpression(lhs) :
            	        	      	SqlQueryFactory.CreateIsNotNullExpression(lhs);
            	        	}

            	        }
            	        break;
            	    case 10 :
            	        // SqlQueryParser.g3:482:4: lp= like_predicate[$lhs]
            	        {
            	        	// like_predicate consumes its own optional NOT. That is why the
            	        	// lookahead switch routed NOT LIKE here without matching NOT.
            	        	PushFollow(Follow._like_predicate_in_comparison_expression_prime2543);
            	        	lp = like_predicate(lhs);
            	        	state._fsp--;
            	        	if (state.failed) return expression;
            	        	if ( (state.backtracking==0) )
            	        	{
            	        	  expression = lp;
            	        	}

            	        }
            	        break;

            	}

        }
		catch (RecognitionException re) 
    	{
    		// The NoViableAltException thrown above also ends here. The method then returns null
    		// or the node already built.
    		ReportError(re);
    		Recover(input,re);
        }
        finally 
    	{
        }
        return expression;
    }
    // $ANTLR end "comparison_expression_prime"

    // $ANTLR start "in_right_hand_side"
    // SqlQueryParser.g3:485:1: in_right_hand_side[SqlExpression lhs, bool negated] returns [SqlExpression expression] : ( query_specification | (e1= expression ( ',' en= expression )* )? );
    [GrammarRule("in_right_hand_side")]
    private SqlExpression in_right_hand_side(SqlExpression lhs, bool negated)
    {   
        // Stays null while backtracking and after a failure before the factory call.
        SqlExpression inExpression = null;
        SqlExpression e1 = null;
        SqlExpression en = null;
        SqlQuery query_specification5 = null;
        // Created only when a first item is parsed. An empty list therefore reaches the factory as
        // null, not as an empty list.
        List<SqlExpression> literals = null;

        try 
    	{
            // SqlQueryParser.g3:487:3: ( query_specification | (e1= expression ( ',' en= expression )* )? )
            	int alt26 = 2;
            	try 
            	{
            		int LA26_0 = input.LA(1);

            		// A leading SELECT chooses the subquery form. Otherwise the token must be in
            		// the list-branch set below, or the rule fails.
            		if ( (LA26_0 == SELECT) )
            		{
            		    alt26 = 1;
            		}
            		else if ( (LA26_0 == 8 || (LA26_0 >= CASE && LA26_0 <= CAST) || LA26_0 == 16 || LA26_0 == 18 || LA26_0 == 23 || (LA26_0 >= FALSE && LA26_0 <= FIRST) || LA26_0 == 35 || LA26_0 == ID || LA26_0 == 46 || LA26_0 == 49 || (LA26_0 >= LONG_LITERAL && LA26_0 <= NULL) || (LA26_0 >= STRING_LITERAL && LA26_0 <= SUM) || LA26_0 == TRUE || (LA26_0 >= UNIQUECONCAT && LA26_0 <= UNKNOWN) || (LA26_0 >= 84 && LA26_0 <= 85) || LA26_0 == 89) )
            		{
            		    alt26 = 2;
            		}
            		else
            		{
            		    // Same failure signalling as in comparison_expression_prime: a flag while
            		    // backtracking, otherwise an exception caught below.
            		    if (state.backtracking > 0) {state.failed=true; return inExpression;}
            		    NoViableAltException nvae = new NoViableAltException("", 45, 0, input, 1);
            		    DebugRecognitionException(nvae);
            		    throw nvae;
            		}
            	}
            	finally 
            	{
            	    DebugExitDecision(26);

            	}
            	switch (alt26) 
            	{
            	    case 1 :
            	        // SqlQueryParser.g3:487:5: query_specification
            	        {
            	        	PushFollow(Follow._query_specification_in_in_right_hand_side2577);
            	        	query_specification5 = query_specification();
            	        	state._fsp--;
            	        	if (state.failed) return inExpression;
            	        	if ( (state.backtracking==0) ) 
            	        	{
            	        	  // Subquery form. The parsed query takes the place of the item list,
            	        	  // with the same negation flag.
            	        	  inExpression = SqlQueryFactory.CreateInExpression(lhs, query_specification5, negated);
            	        	}

            	        }
            	        break;
            	    case 2 :
            	        // SqlQueryParser.g3:488:5: (e1= expression ( ',' en= expression )* )?
            	        {
            	        	int alt24 = 2;
            	        	try 
            	        	{
            	        		int LA24_0 = input.LA(1);

            	        		// Same token set as the branch choice, minus the closing type 85,
            	        		// so an empty list skips item parsing entirely.
            	        		if ( (LA24_0 == 8 || (LA24_0 >= CASE && LA24_0 <= CAST) || LA24_0 == 16 || LA24_0 == 18 || LA24_0 == 23 || (LA24_0 >= FALSE && LA24_0 <= FIRST) || LA24_0 == 35 || LA24_0 == ID || LA24_0 == 46 || LA24_0 == 49 || (LA24_0 >= LONG_LITERAL && LA24_0 <= NULL) || (LA24_0 >= STRING_LITERAL && LA24_0 <= SUM) || LA24_0 == TRUE || (LA24_0 >= UNIQUECONCAT && LA24_0 <= UNKNOWN) || LA24_0 == 84 || LA24_0 == 89) )
            	        		{
            	        		    alt24 = 1;
            	        		}
            	        	}
            	        	finally 
            	        	{
            	        	    DebugExitDecision(24);

            	        	}

            	        	switch (alt24) 
            	        	{
            	        	    case 1 :
            	        	        // SqlQueryParser.g3:488:6: e1= expression ( ',' en= expression )*
            	        	        {
            	        	        	PushFollow(Follow._expression_in_in_right_hand_side2591);
            	        	        	e1 = expression();
            	        	        	state._fsp--;
            	        	        	if (state.failed) return inExpression;
            	        	        	if ( (state.backtracking==0) ) 
            	        	        	{
            	        	        	  // The list starts with the first item. The separators
            	        	        	  // between items are matched in the loop below.
            	        	        	  literals = new List<SqlExpression>();
            	        	        	  literals.Add(e1);
            	        	        	}
            	        	        	// SqlQueryParser.g3:490:3: ( ',' en= expression )*
            	        	        	do 
            	        	        	{
            	        	        	    int alt25 = 2;
            	        	        	    try 
            	        	        	    {
            	        	        	    int LA25_0 = input.LA(1);

            	        	        	    // A separator means another item follows. Any other
            	        	        	    // token ends the list and is left for the caller to
            	        	        	    // match.
            	        	        	    if ( (LA25_0 == 88) )
            	        	        	    {
            	        	        	        alt25 = 1;
            	        	        	    }


            	        	        	    }
            	        	        		finally 
            	        	        		{
            	        	        			DebugExitDecision(25);

            	        	        		}

            	        	        		if (alt25 != 1)
            	        	        		{
            	        	        		    break;
            	        	        		}

            	        	        		// SqlQueryParser.g3:490:5: ',' en= expression
            	        	        		Match(input,88,Follow._88_in_in_right_hand_side2614); if (state.failed) return inExpression;
            	        	        		PushFollow(Follow._expression_in_in_right_hand_side2620);
            	        	        		en = expression();
            	        	        		state._fsp--;
            	        	        		if (state.failed) return inExpression;
            	        	        		if ( (state.backtracking==0) )
            	        	        		{

            	        	        		  // Items are kept in source order: x IN (1, 2, 3)
            	        	        		  // collects [1, 2, 3]. Each item is a full
            	        	        		  // expression, so it may itself contain OR or a
            	        	        		  // comparison.
            	        	        		  literals.Add(en);

            	        	        		}
            	        	        	} while (true);

            	        	        }
            	        	        break;

            	        	}

            	        	if ( (state.backtracking==0) )
            	        	{

            	        	  // Runs for both list shapes. For x IN () literals is null; for x IN
            	        	  // (1) it holds one item.
            	        	  inExpression = SqlQueryFactory.CreateInExpression(lhs, literals, negated);

            	        	}

            	        }
            	        break;

            	}
        }
		catch (RecognitionException re) 
    	{
    		ReportError(re);
    		Recover(input,re);
        }
        finally 
    	{
        }
        return inExpression;
    }
    // $ANTLR end "in_right_hand_side"

    // $ANTLR start "like_predicate"
    // SqlQueryParser.g3:497:1: like_predicate[SqlExpression match] returns [SqlExpression expression] : ( NOT )? LIKE p= value_expression ( ESCAPE es= value_expression )? ;
    [GrammarRule("like_predicate")]
    private SqlExpression like_predicate(SqlExpression match)
    {   
        SqlExpression expression = null;
        // NOT6 and ESCAPE7 only record which optional parts were present.
        IToken NOT6 = null;
        IToken ESCAPE7 = null;
        SqlExpression p = null;
        SqlExpression es = null;

        try 
    	{
            // SqlQueryParser.g3:498:2: ( ( NOT )? LIKE p= value_expression ( ESCAPE es= value_expression )? )
            // SqlQueryParser.g3:498:4: ( NOT )? LIKE p= value_expression ( ESCAPE es= value_expression )?
            {
            	// SqlQueryParser.g3:498:4: ( NOT )?
            	int alt27 = 2;
            	try 
            	{
            		int LA27_0 = input.LA(1);

            		if ( (LA27_0 == NOT) )
            		{
            		    alt27 = 1;
            		}
            	}
            	finally 
            	{
            	    DebugExitDecision(27);

            	}

            	switch (alt27) 
            	{
            	    case 1 :
            	        // SqlQueryParser.g3:498:4: NOT
            	        {
            	        	// Consumes the NOT that comparison_expression_prime saw only as
            	        	// lookahead.
            	        	NOT6 = (IToken)Match(input,NOT,Follow._NOT_in_like_predicate2657); if (state.failed) return expression;

            	        }
            	        break;

            	}

            	Match(input,LIKE,Follow._LIKE_in_like_predicate2660); if (state.failed) return expression;
            	PushFollow(Follow._value_expression_in_like_predicate2666);
            	// The pattern is a full value_expression, so concatenated or computed patterns are
            	// accepted.
            	p = value_expression();
            	state._fsp--;
            	if (state.failed) return expression;
            	// SqlQueryParser.g3:499:1: ( ESCAPE es= value_expression )?
            	int alt28 = 2;
            	try 
            	{
            		int LA28_0 = input.LA(1);

            		// ESCAPE is optional. Without it es stays null.
            		if ( (LA28_0 == ESCAPE) )
            		{
            		    alt28 = 1;
            		}
            	}
            	finally 
            	{
            	    DebugExitDecision(28);

            	}

            	switch (alt28) 
            	{
            	    case 1 :
            	        // SqlQueryParser.g3:499:3: ESCAPE es= value_expression
            	        {
            	        	ESCAPE7 = (IToken)Match(input,ESCAPE,Follow._ESCAPE_in_like_predicate2674); if (state.failed) return expression;
            	        	PushFollow(Follow._value_expression_in_like_predicate2680);
            	        	es = value_expression();
            	        	state._fsp--;
            	        	if (state.failed) return expression;

            	        }
            	        break;

            	}

            	if ( (state.backtracking==0) ) 
            	{
            	  // es is passed only when ESCAPE was matched, and negation is passed as a flag.
            	  // For example, x NOT LIKE p ESCAPE e gives a Like node with escape e and negated
            	  // set to true.
            	  expression = SqlQueryFactory.CreateLikeExpression(match, p, ESCAPE7 == null ? null : es, NOT6 != null);
            	}

            }

        }
		catch (RecognitionException re) 
    	{
    		ReportError(re);
    		// Errors leave the result null, because the node is built only at the end.
    		Recover(input,re);
        }
        finally 
    	{
        }
        return expression;
    }
    // $ANTLR end "like_predicate"

    // $ANTLR start "value_expression"
    // SqlQueryParser.g3:506:1: value_expression returns [SqlExpression expression] : e1= additive_expression ( value_expression_prime[$e1.expression] )? ;
    [GrammarRule("value_expression")]
    private SqlExpression value_expression()
    {   
        SqlExpression expression = null;
        SqlExpression e1 = null;
        SqlExpression concatenation_expression_prime8 = null;


        try 
    	{
            // SqlQueryParser.g3:507:2: (e1= additive_expression ( value_expression_prime[$e1.expression] )? )
            // SqlQueryParser.g3:507:4: e1= additive_expression ( value_expression_prime[$e1.expression] )?
            {
            	// Additive expressions are parsed first, so they bind tighter than the operator
            	// handled by value_expression_prime.
            	PushFollow(Follow._additive_expression_in_value_expression2715);
            	e1 = additive_expression();
            	state._fsp--;
            	if (state.failed) return expression;
            	if ( (state.backtracking==0) ) 
            	{
            	  expression = e1;
            	}
            	// SqlQueryParser.g3:508:2: ( value_expression_prime[$e1.expression] )?
            	int alt29 = 2;
            	try 
            	{
            		int LA29_0 = input.LA(1);

            		// Only the token type matched by value_expression_prime starts a suffix.
            		// Otherwise the additive result is returned as it is.
            		if ( (LA29_0 == 100) )
            		{
            		    alt29 = 1;
            		}
            	}
            	finally 
            	{
            	    DebugExitDecision(29);

            	}

            	switch (alt29) 
            	{
            	    case 1 :
            	        // SqlQueryParser.g3:508:3: value_expression_prime[$e1.expression]
            	        {
            	        	PushFollow(Follow._value_expression_prime_in_value_expression2724);
            	        	// The left operand is handed over so the suffix rule can build the
            	        	// combined node.
            	        	concatenation_expression_prime8 = value_expression_prime(e1);
            	        	state._fsp--;
            	        	if (state.failed) return expression;
            	        	if ( (state.backtracking==0) ) 
            	        	{
            	        	  expression = concatenation_expression_prime8;
            	        	}

            	        }
            	        break;

            	}


            }

        }
		catch (RecognitionException re) 
    	{
    		ReportError(re);
    		Recover(input,re);
        }
        finally 
    	{
        }
        return expression;
    }
    // $ANTLR end "value_expression"

    // $ANTLR start "value_expression_prime"
    // SqlQueryParser.g3:513:1: value_expression_prime[SqlExpression lhs] returns [SqlExpression expression] : s= T__100 ve= value_expression ;
    [GrammarRule("value_expression_prime")]
    private SqlExpression value_expression_prime(SqlExpression lhs)
    {   
        SqlExpression expression = null;
        IToken s = null;
        SqlExpression ve = null;

        try 
    	{
            // SqlQueryParser.g3:514:2: (s= T__100 ve= value_expression )
            // SqlQueryParser.g3:514:4: s= T__100 ve= value_expression
            {
            	s=(IToken)Match(input,100,Follow._100_in_value_expression_prime2752); if (state.failed) return expression;
            	PushFollow(Follow._value_expression_in_value_expression_prime2754);
            	// Recursing into value_expression makes this operator right-associative. With
            	// operands a, b and c, the inner call consumes b and c first, giving
            	// Concatenation(a, Concatenation(b, c)).
            	ve = value_expression();
            	state._fsp--;
            	if (state.failed) return expression;
            	if ( (state.backtracking==0) ) 
            	{
            	  // lhs is the additive expression parsed by the calling value_expression.
            	  expression = SqlQueryFactory.CreateConcatenationExpression(lhs, ve);
            	}

            }

        }
		catch (RecognitionException re) 
    	{
    		ReportError(re);
    		Recover(input,re);
        }
        finally 
    	{
        }
        return expression;
    }
    // $ANTLR end "value_expression_prime"

    // $ANTLR start "additive_expression"
    // SqlQueryParser.g3:520:1: additive_expression returns [SqlExpression expression] : e1= term ( additive_expression_prime[$e1.expression] )? ;
    [GrammarRule("additive_expression")]
    private SqlExpression additive_expression()
    {   
        SqlExpression expression = null;
        SqlExpression e1 = null;
        SqlExpression additive_expression_prime9 = null;


        try 
    	{
            // SqlQueryParser.g3:521:2: (e1= term ( additive_expression_prime[$e1.expression] )? )
            // SqlQueryParser.g3:521:4: e1= term ( additive_expression_prime[$e1.expression] )?
            {
            	// term binds tighter than the additive operators, and its result becomes the left
            	// operand.
            	PushFollow(Follow._term_in_additive_expression2786);
            	e1 = term();
            	state._fsp--;
            	if (state.failed) return expression;
            	if ( (state.backtracking==0) ) 
            	{
            	  expression = e1;
            	}
            	// SqlQueryParser.g3:522:2: ( additive_expression_prime[$e1.expression] )?
            	int alt30 = 2;
            	try 
            	{
            		int LA30_0 = input.LA(1);

            		// Two token types hand control to the suffix rule. Any other token returns the
            		// term unchanged.
            		if ( (LA30_0 == 87 || LA30_0 == 89) )
            		{
            		    alt30 = 1;
            		}
            	}
            	finally 
            	{
            	    DebugExitDecision(30);

            	}

            	switch (alt30) 
            	{
            	    case 1 :
            	        // SqlQueryParser.g3:522:3: additive_expression_prime[$e1.expression]
            	        {
            	        	PushFollow(Follow._additive_expression_prime_in_additive_expression2795);
            	        	// The term is passed in so the suffix rule builds the combined node.
            	        	// Whether further operators chain is decided inside that rule.
            	        	additive_expression_prime9 = additive_expression_prime(e1);
            	        	state._fsp--;
            	        	if (state.failed) return expression;
            	        	if ( (state.backtracking==0) ) 
            	        	{
            	        	  expression = additive_expression_prime9;
            	        	}

            	        }
            	        break;

            	}


            }

        }
		catch (RecognitionException re) 
    	{
    		ReportError(re);
    		Recover(input,re);
        }
        finally 
    	{
        }
        // Returns the term alone, the combined node, or null after a failure while backtracking.
        return expression;
    }
    // $ANTLR end "additive_expression"
}
}
