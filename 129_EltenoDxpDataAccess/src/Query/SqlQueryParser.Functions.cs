/*
 * Parses the function-like parts of the query grammar (aggregates, generic function calls, CAST
 * and CASE) into SqlExpression trees built by SqlQueryFactory. function_specification picks one of
 * eleven alternatives from up to three tokens of lookahead, then delegates to set_quantifier,
 * function_call and the shared expression and expected_type_annotation rules. cast_expression and
 * case_expression are separate rules that also call expression. Every rule reads the shared input
 * stream and parser state: after each sub-match it checks state.failed and returns at once, and it
 * builds result objects only when state.backtracking is 0, so speculative parses consume tokens
 * without creating anything. A RecognitionException is reported and recovered inside the rule,
 * which then returns its still-unset result.
 */
namespace Elteno.Dxp.Data.Access.Query
{
    using System.Collections.Generic;
    using Antlr.Runtime;

    internal partial class SqlQueryParser : Parser
    {
        #region Rules

        /// <summary>
        /// Recognizes one function form and returns the SqlExpression built for it. The first
        /// switch only chooses an alternative number, and the second switch matches that
        /// alternative's tokens. The COUNT, AVG, MIN, MAX and SUM branches accept an optional set
        /// quantifier. DEFAULT, FIRST, LAST and UNIQUECONCAT take a single expression and no
        /// quantifier. An ID falls through to function_call. Each branch ends with
        /// expected_type_annotation, and its DataValueType is passed to the factory.
        /// </summary>
        [GrammarRule("function_specification")]
        private SqlExpression function_specification()
        {

            // Stays null unless the chosen branch reaches its final action. The early returns and
            // the error path therefore yield null.
            var sqlExpression = default(SqlExpression);

            // These tokens keep the matched keyword, so that its text can be used as the function
            // name for the DEFAULT, FIRST, LAST and UNIQUECONCAT branches.
            IToken funcName = default(IToken);
            IToken funcName4 = default(IToken);
            IToken funcName5 = default(IToken);
            IToken funcName22 = default(IToken);
            TypeAnnotation expected_type_annotation1 = default(TypeAnnotation);

            // Each aggregate branch has its own quantifier slot. A null slot means no quantifier
            // was written, and the factory call then treats it the same as ALL (not distinct).
            BoolWrapper set_quantifier2 = default(BoolWrapper);

            SqlExpression expression3 = default(SqlExpression);

            TypeAnnotation expected_type_annotation6 = default(TypeAnnotation);

            BoolWrapper set_quantifier7 = default(BoolWrapper);

            SqlExpression expression8 = default(SqlExpression);

            TypeAnnotation expected_type_annotation9 = default(TypeAnnotation);

            BoolWrapper set_quantifier10 = default(BoolWrapper);

            SqlExpression expression11 = default(SqlExpression);

            TypeAnnotation expected_type_annotation12 = default(TypeAnnotation);

            BoolWrapper set_quantifier13 = default(BoolWrapper);

            SqlExpression expression14 = default(SqlExpression);

            TypeAnnotation expected_type_annotation15 = default(TypeAnnotation);

            BoolWrapper set_quantifier16 = default(BoolWrapper);

            SqlExpression expression17 = default(SqlExpression);

            TypeAnnotation expected_type_annotation18 = default(TypeAnnotation);

            SqlExpression expression19 = default(SqlExpression);

            TypeAnnotation expected_type_annotation21 = default(TypeAnnotation);

            SqlExpression expression23 = default(SqlExpression);

            TypeAnnotation expected_type_annotation24 = default(TypeAnnotation);

            SqlExpression expression25 = default(SqlExpression);

            TypeAnnotation expected_type_annotation26 = default(TypeAnnotation);

            SqlExpression expression27 = default(SqlExpression);

            TypeAnnotation expected_type_annotation28 = default(TypeAnnotation);

            SqlFunctionCall function_call34 = default(SqlFunctionCall);


            try
            {
                // The starting value 11 is always replaced or abandoned. Every case assigns alt1,
                // and the default case throws or fails.
                int alt1 = 11;
                switch (input.LA(1))
                {
                    case COUNT:
                        {
                            // COUNT has two alternatives that both begin COUNT, 84. Only the third
                            // token can tell the count-all form apart from a counted expression,
                            // so anything other than 84 in second place is rejected here.
                            if (input.LA(2) == 84)
                            {
                                int LA1_18 = input.LA(3);

                                // Token 86 in third place is not enough on its own. The synpred1
                                // fragment is also tried speculatively, and alternative 1 is
                                // chosen only if it matches. If it fails, 86 is not in the next
                                // set either, so the input is rejected.
                                if ((LA1_18 == 86) && (EvaluatePredicate(synpred1_SqlQuery_fragment)))
                                {
                                    alt1 = 1;
                                }
                                else if ((LA1_18 == 4 || LA1_18 == 8 || (LA1_18 >= CASE && LA1_18 <= CAST) || LA1_18 == 16 || LA1_18 == COUNT || LA1_18 == DEFAULT || LA1_18 == DISTINCT || (LA1_18 >= FALSE && LA1_18 <= FIRST) || LA1_18 == 35 || LA1_18 == ID || LA1_18 == 46 || LA1_18 == LAST || (LA1_18 >= LONG_LITERAL && LA1_18 <= NULL) || (LA1_18 >= STRING_LITERAL && LA1_18 <= SUM) || LA1_18 == TRUE || (LA1_18 >= UNIQUECONCAT && LA1_18 <= UNKNOWN) || LA1_18 == 84 || LA1_18 == 89))
                                {
                                    alt1 = 2;
                                }
                                else
                                {
                                    // While backtracking, the rule flags failure and returns
                                    // instead of throwing. This lets the enclosing speculative
                                    // parse try another path cheaply.
                                    if (state.backtracking > 0) { state.failed = true; return sqlExpression; }
                                    // The numbers identify decision 64 and the state inside it, so
                                    // the error report can point at this choice. The last argument
                                    // gives the lookahead depth that was reached.
                                    NoViableAltException nvae_d1s18 =
                                        new NoViableAltException("", 64, 11, input, 3);

                                    throw nvae_d1s18;
                                }
                            }
                            else
                            {
                                if (state.backtracking > 0) { state.failed = true; return sqlExpression; }
                                NoViableAltException nvae_d1s2 =
                                    new NoViableAltException("", 64, 1, input, 2);

                                throw nvae_d1s2;
                            }
                        }
                        break;
                    // Every other alternative starts with a keyword of its own, so one token of
                    // lookahead decides it without further checks.
                    case 8:
                        {
                            alt1 = 3;
                        }
                        break;
                    case MIN:
                        {
                            alt1 = 4;
                        }
                        break;
                    case MAX:
                        {
                            alt1 = 5;
                        }
                        break;
                    case SUM:
                        {
                            alt1 = 6;
                        }
                        break;
                    case DEFAULT:
                        {
                            alt1 = 7;
                        }
                        break;
                    case FIRST:
                        {
                            alt1 = 8;
                        }
                        break;
                    case LAST:
                        {
                            alt1 = 9;
                        }
                        break;
                    case UNIQUECONCAT:
                        {
                            alt1 = 10;
                        }
                        break;
                    // ID leads to a generic call. function_call still requires token 84 after the
                    // name and reports an error if it is missing.
                    case ID:
                        {
                            alt1 = 11;
                        }
                        break;
                    // A token outside the listed starters cannot begin any function form.
                    default:
                        if (state.backtracking > 0) { state.failed = true; return sqlExpression; }
                        NoViableAltException nvae_d1s0 =
                            new NoViableAltException("", 64, 0, input, 1);

                        throw nvae_d1s0;
                }

                switch (alt1)
                {
                    case 1:
                        {
                            // The count-all form has a fixed shape (COUNT, 84, 86, 85) and no
                            // argument expression. Each Match is followed by a failure check, so a
                            // mismatch while backtracking stops the rule before more tokens are
                            // consumed.
                            Match(input, COUNT, Follow._COUNT_in_function_specification3268); if (state.failed) return sqlExpression;
                            Match(input, 84, Follow._84_in_function_specification3270); if (state.failed) return sqlExpression;
                            Match(input, 86, Follow._86_in_function_specification3272); if (state.failed) return sqlExpression;
                            Match(input, 85, Follow._85_in_function_specification3275); if (state.failed) return sqlExpression;
                            PushFollow(Follow._expected_type_annotation_in_function_specification3281);
                            expected_type_annotation1 = expected_type_annotation();
                            PopFollow();
                            if (state.failed) return sqlExpression;
                            if (state.backtracking == 0)
                            {
                                // Only the annotation's type is passed, because this form has no
                                // operand or quantifier.
                                sqlExpression = SqlQueryFactory.CreateCountAllFunction(expected_type_annotation1.DataValueType);
                            }
                        }
                        break;
                    case 2:
                        {
                            Match(input, COUNT, Follow._COUNT_in_function_specification3288); if (state.failed) return sqlExpression;
                            Match(input, 84, Follow._84_in_function_specification3290); if (state.failed) return sqlExpression;
                            // A single token decides the optional quantifier. With anything other
                            // than 4 or DISTINCT, alt2 stays 2 and parsing goes straight on to the
                            // expression.
                            int alt2 = 2;
                            int LA2_0 = input.LA(1);

                            if ((LA2_0 == 4 || LA2_0 == DISTINCT))
                            {
                                alt2 = 1;
                            }

                            switch (alt2)
                            {
                                case 1:
                                    {
                                        PushFollow(Follow._set_quantifier_in_function_specification3296);
                                        set_quantifier2 = set_quantifier();
                                        PopFollow();
                                        if (state.failed) return sqlExpression;

                                    }
                                    break;

                            }

                            PushFollow(Follow._expression_in_function_specification3299);
                            expression3 = expression();
                            PopFollow();
                            if (state.failed) return sqlExpression;
                            Match(input, 85, Follow._85_in_function_specification3301); if (state.failed) return sqlExpression;
                            PushFollow(Follow._expected_type_annotation_in_function_specification3307);
                            expected_type_annotation6 = expected_type_annotation();
                            PopFollow();
                            if (state.failed) return sqlExpression;
                            if (state.backtracking == 0)
                            {
                                // Worked example: for COUNT, 84, DISTINCT, x, 85, set_quantifier
                                // returns true, and CreateCountFunction receives x with distinct
                                // true. Without a quantifier, set_quantifier2 is null and distinct
                                // is false. With token 4, the wrapper holds false and the result
                                // is the same.
                                sqlExpression = SqlQueryFactory.CreateCountFunction(expression3, set_quantifier2 != null && set_quantifier2.Value, expected_type_annotation6.DataValueType);
                            }
                        }
                        break;
                    case 3:
                        {
                            // Token 8 opens this branch, whose follow set is named for AVG. From
                            // this point the steps mirror the COUNT-with-expression branch.
                            Match(input, 8, Follow._AVG_in_function_specification3314); if (state.failed) return sqlExpression;
                            Match(input, 84, Follow._84_in_function_specification3316); if (state.failed) return sqlExpression;
                            int alt3 = 2;
                            int LA3_0 = input.LA(1);

                            if ((LA3_0 == 4 || LA3_0 == DISTINCT))
                            {
                                alt3 = 1;
                            }

                            switch (alt3)
                            {
                                case 1:
                                    {
                                        PushFollow(Follow._set_quantifier_in_function_specification3322);
                                        set_quantifier7 = set_quantifier();
                                        PopFollow();
                                        if (state.failed) return sqlExpression;

                                    }
                                    break;

                            }

                            PushFollow(Follow._expression_in_function_specification3325);
                            expression8 = expression();
                            PopFollow();
                            if (state.failed) return sqlExpression;
                            Match(input, 85, Follow._85_in_function_specification3327); if (state.failed) return sqlExpression;
                            PushFollow(Follow._expected_type_annotation_in_function_specification3333);
                            expected_type_annotation9 = expected_type_annotation();
                            PopFollow();
                            if (state.failed) return sqlExpression;
                            if (state.backtracking == 0)
                            {
                                // The distinct flag is derived the same way as in the COUNT
                                // branch: true only when DISTINCT was matched.
                                sqlExpression = SqlQueryFactory.CreateAvgFunction(expression8, set_quantifier7 != null && set_quantifier7.Value, expected_type_annotation9.DataValueType);
                            }
                        }
                        break;
                    case 4:
                        {
                            // MIN has the same optional quantifier, expression, 85 and annotation
                            // sequence as AVG.
                            Match(input, MIN, Follow._MIN_in_function_specification3340); if (state.failed) return sqlExpression;
                            Match(input, 84, Follow._84_in_function_specification3342); if (state.failed) return sqlExpression;
                            int alt4 = 2;
                            int LA4_0 = input.LA(1);

                            if ((LA4_0 == 4 || LA4_0 == DISTINCT))
                            {
                                alt4 = 1;
                            }

                            switch (alt4)
                            {
                                case 1:
                                    {
                                        PushFollow(Follow._set_quantifier_in_function_specification3348);
                                        set_quantifier10 = set_quantifier();
                                        PopFollow();
                                        if (state.failed) return sqlExpression;

                                    }
                                    break;

                            }

                            PushFollow(Follow._expression_in_function_specification3351);
                            expression11 = expression();
                            PopFollow();
                            if (state.failed) return sqlExpression;
                            Match(input, 85, Follow._85_in_function_specification3353); if (state.failed) return sqlExpression;
                            PushFollow(Follow._expected_type_annotation_in_function_specification3359);
                            expected_type_annotation12 = expected_type_annotation();
                            PopFollow();
                            if (state.failed) return sqlExpression;
                            if (state.backtracking == 0)
                            {
                                sqlExpression = SqlQueryFactory.CreateMinFunction(expression11, set_quantifier10 != null && set_quantifier10.Value, expected_type_annotation12.DataValueType);
                            }
                        }
                        break;
                    case 5:
                        {
                            // MAX follows the same sequence; only the factory method differs.
                            Match(input, MAX, Follow._MAX_in_function_specification3366); if (state.failed) return sqlExpression;
                            Match(input, 84, Follow._84_in_function_specification3368); if (state.failed) return sqlExpression;
                            int alt5 = 2;
                            int LA5_0 = input.LA(1);

                            if ((LA5_0 == 4 || LA5_0 == DISTINCT))
                            {
                                alt5 = 1;
                            }

                            switch (alt5)
                            {
                                case 1:
                                    {
                                        PushFollow(Follow._set_quantifier_in_function_specification3374);
                                        set_quantifier13 = set_quantifier();
                                        PopFollow();
                                        if (state.failed) return sqlExpression;

                                    }
                                    break;

                            }

                            PushFollow(Follow._expression_in_function_specification3377);
                            expression14 = expression();
                            PopFollow();
                            if (state.failed) return sqlExpression;
                            Match(input, 85, Follow._85_in_function_specification3379); if (state.failed) return sqlExpression;
                            PushFollow(Follow._expected_type_annotation_in_function_specification3385);
                            expected_type_annotation15 = expected_type_annotation();
                            PopFollow();
                            if (state.failed) return sqlExpression;
                            if (state.backtracking == 0)
                            {
                                sqlExpression = SqlQueryFactory.CreateMaxFunction(expression14, set_quantifier13 != null && set_quantifier13.Value, expected_type_annotation15.DataValueType);
                            }
                        }
                        break;
                    case 6:
                        {
                            // SUM follows the same sequence; only the factory method differs.
                            Match(input, SUM, Follow._SUM_in_function_specification3392); if (state.failed) return sqlExpression;
                            Match(input, 84, Follow._84_in_function_specification3394); if (state.failed) return sqlExpression;
                            int alt6 = 2;
                            int LA6_0 = input.LA(1);

                            if ((LA6_0 == 4 || LA6_0 == DISTINCT))
                            {
                                alt6 = 1;
                            }

                            switch (alt6)
                            {
                                case 1:
                                    {
                                        PushFollow(Follow._set_quantifier_in_function_specification3400);
                                        set_quantifier16 = set_quantifier();
                                        PopFollow();
                                        if (state.failed) return sqlExpression;

                                    }
                                    break;

                            }

                            PushFollow(Follow._expression_in_function_specification3403);
                            expression17 = expression();
                            PopFollow();
                            if (state.failed) return sqlExpression;
                            Match(input, 85, Follow._85_in_function_specification3405); if (state.failed) return sqlExpression;
                            PushFollow(Follow._expected_type_annotation_in_function_specification3411);
                            expected_type_annotation18 = expected_type_annotation();
                            PopFollow();
                            if (state.failed) return sqlExpression;
                            if (state.backtracking == 0)
                            {
                                sqlExpression = SqlQueryFactory.CreateSumFunction(expression17, set_quantifier16 != null && set_quantifier16.Value, expected_type_annotation18.DataValueType);
                            }
                        }
                        break;
                    case 7:
                        {
                            // The DEFAULT token is kept so its text can become the function name.
                            // No quantifier is looked for, so a 4 or DISTINCT here is left for
                            // expression to handle.
                            funcName = (IToken)Match(input, DEFAULT, Follow._DEFAULT_in_function_specification3418); if (state.failed) return sqlExpression;
                            Match(input, 84, Follow._84_in_function_specification3420); if (state.failed) return sqlExpression;
                            PushFollow(Follow._expression_in_function_specification3422);
                            expression19 = expression();
                            PopFollow();
                            if (state.failed) return sqlExpression;
                            Match(input, 85, Follow._85_in_function_specification3424); if (state.failed) return sqlExpression;
                            PushFollow(Follow._expected_type_annotation_in_function_specification3430);
                            expected_type_annotation21 = expected_type_annotation();
                            PopFollow();
                            if (state.failed) return sqlExpression;
                            if (state.backtracking == 0)
                            {
                                // All four single-argument keyword forms share
                                // CreateSetFunctionCall. It receives the token's text as the name
                                // and a distinct flag that is always false.
                                sqlExpression = SqlQueryFactory.CreateSetFunctionCall((funcName != null ? funcName.Text : null), expression19, false, expected_type_annotation21.DataValueType);
                            }
                        }
                        break;
                    case 8:
                        {
                            // FIRST follows the same token sequence as DEFAULT and keeps its token
                            // for the name.
                            funcName4 = (IToken)Match(input, FIRST, Follow._FIRST_in_function_specification3439); if (state.failed) return sqlExpression;
                            Match(input, 84, Follow._84_in_function_specification3441); if (state.failed) return sqlExpression;
                            PushFollow(Follow._expression_in_function_specification3443);
                            expression23 = expression();
                            PopFollow();
                            if (state.failed) return sqlExpression;
                            Match(input, 85, Follow._85_in_function_specification3445); if (state.failed) return sqlExpression;
                            PushFollow(Follow._expected_type_annotation_in_function_specification3451);
                            expected_type_annotation24 = expected_type_annotation();
                            PopFollow();
                            if (state.failed) return sqlExpression;
                            if (state.backtracking == 0)
                            {
                                sqlExpression = SqlQueryFactory.CreateSetFunctionCall((funcName4 != null ? funcName4.Text : null), expression23, false, expected_type_annotation24.DataValueType);
                            }
                        }
                        break;
                    case 9:
                        {
                            // LAST follows the same token sequence as DEFAULT and keeps its token
                            // for the name.
                            funcName5 = (IToken)Match(input, LAST, Follow._LAST_in_function_specification3461); if (state.failed) return sqlExpression;
                            Match(input, 84, Follow._84_in_function_specification3463); if (state.failed) return sqlExpression;
                            PushFollow(Follow._expression_in_function_specification3465);
                            expression25 = expression();
                            PopFollow();
                            if (state.failed) return sqlExpression;
                            Match(input, 85, Follow._85_in_function_specification3467); if (state.failed) return sqlExpression;
                            PushFollow(Follow._expected_type_annotation_in_function_specification3473);
                            expected_type_annotation26 = expected_type_annotation();
                            PopFollow();
                            if (state.failed) return sqlExpression;
                            if (state.backtracking == 0)
                            {
                                sqlExpression = SqlQueryFactory.CreateSetFunctionCall((funcName5 != null ? funcName5.Text : null), expression25, false, expected_type_annotation26.DataValueType);
                            }
                        }
                        break;
                    case 10:
                        {
                            // UNIQUECONCAT follows the same token sequence as DEFAULT and keeps
                            // its token for the name.
                            funcName22 = (IToken)Match(input, UNIQUECONCAT, Follow._UNIQUECONCAT_in_function_specification3483); if (state.failed) return sqlExpression;
                            Match(input, 84, Follow._84_in_function_specification3485); if (state.failed) return sqlExpression;
                            PushFollow(Follow._expression_in_function_specification3487);
                            expression27 = expression();
                            PopFollow();
                            if (state.failed) return sqlExpression;
                            Match(input, 85, Follow._85_in_function_specification3489); if (state.failed) return sqlExpression;
                            PushFollow(Follow._expected_type_annotation_in_function_specification3495);
                            expected_type_annotation28 = expected_type_annotation();
                            PopFollow();
                            if (state.failed) return sqlExpression;
                            if (state.backtracking == 0)
                            {
                                sqlExpression = SqlQueryFactory.CreateSetFunctionCall((funcName22 != null ? funcName22.Text : null), expression27, false, expected_type_annotation28.DataValueType);
                            }
                        }
                        break;
                    case 11:
                        {
                            // Any identifier-led call is handled by function_call, which applies
                            // its own name unescaping and argument handling.
                            PushFollow(Follow._function_call_in_function_specification3504);
                            function_call34 = function_call();
                            PopFollow();
                            if (state.failed) return sqlExpression;
                            if (state.backtracking == 0)
                            {
                                // The call node is returned as is. It is never wrapped again here.
                                sqlExpression = function_call34;
                            }
                        }
                        break;

                }
            }
            catch (RecognitionException re)
            {
                // Because every branch assigns the result as its final step, a recognition error
                // always leaves sqlExpression null. Recover moves the input past the bad tokens so
                // parsing can continue.
                ReportError(re);
                Recover(input, re);
            }
            finally
            {
            }
            return sqlExpression;
        }

        /// <summary>
        /// Returns a wrapper holding true for DISTINCT and false for token 4, whose follow set is
        /// named for ALL. While backtracking, or after a recovered error, it returns null. Callers
        /// treat null as false.
        /// </summary>
        [GrammarRule("set_quantifier")]
        private BoolWrapper set_quantifier()
            {

            var sqlExpression = default(BoolWrapper);

            try
                {
                int alt11 = 2;
                int LA11_0 = input.LA(1);

                // This rule expects one of its two tokens to be present already.
                // function_specification calls it only after checking for 4 or DISTINCT, so the
                // error branch is reached only when the rule is called from elsewhere.
                if (LA11_0 == DISTINCT)
                    {
                    alt11 = 1;
                    }
                else if (LA11_0 == 4)
                    {
                    alt11 = 2;
                    }
                else
                    {
                    // Failing quietly during backtracking lets a speculative caller back out
                    // without building an exception.
                    if (state.backtracking > 0)
                        {
                        state.failed = true;
                        return sqlExpression;
                        }
                    NoViableAltException nvae_d11s0 =
                        new NoViableAltException("", 65, 0, input, 1);

                    throw nvae_d11s0;
                    }

                switch (alt11)
                    {
                    case 1:
                        {
                        Match(input, DISTINCT, Follow._DISTINCT_in_set_quantifier3529);
                        if (state.failed) return sqlExpression;
                        if (state.backtracking == 0)
                            {
                            sqlExpression = new BoolWrapper(true);
                            }
                        }
                        break;
                    case 2:
                        {
                        Match(input, 4, Follow._ALL_in_set_quantifier3537);
                        if (state.failed) return sqlExpression;
                        if (state.backtracking == 0)
                            {
                            sqlExpression = new BoolWrapper(false);
                            }
                        }
                        break;
                    }
                }

            catch (RecognitionException re)
                {
                ReportError(re);
                Recover(input, re);
                }
            finally
                {
                }
            return sqlExpression;
            }

        /// <summary>
        /// Parses an identifier, token 84, an optional expression list, token 85 and a type
        /// annotation into an SqlFunctionCall. The name is unescaped before it is handed to the
        /// factory.
        /// </summary>
        [GrammarRule("function_call")]
        private SqlFunctionCall function_call()
            {

            var functionCall = default(SqlFunctionCall);

            IToken name = default(IToken);
            IList<SqlExpression> expression_list35 = default(IList<SqlExpression>);

            TypeAnnotation expected_type_annotation36 = default(TypeAnnotation);


            try
                {
                name = (IToken)Match(input, ID, Follow._ID_in_function_call3558);
                if (state.failed) return functionCall;
                Match(input, 84, Follow._84_in_function_call3560);
                if (state.failed) return functionCall;
                int alt13 = 2;
                int LA13_0 = input.LA(1);

                // The argument list is present only when the next token can start an expression.
                // Any other token, such as 85 for an empty call, leaves expression_list35 null.
                // Unlike the COUNT check, 4 and DISTINCT are not in this set, so a generic call
                // accepts no quantifier.
                if ((LA13_0 == 8 || (LA13_0 >= CASE && LA13_0 <= CAST) || LA13_0 == 16 || LA13_0 == COUNT || LA13_0 == DEFAULT || (LA13_0 >= FALSE && LA13_0 <= FIRST) || LA13_0 == 35 || LA13_0 == ID || LA13_0 == 46 || LA13_0 == LAST || (LA13_0 >= LONG_LITERAL && LA13_0 <= NULL) || (LA13_0 >= STRING_LITERAL && LA13_0 <= SUM) || LA13_0 == TRUE || (LA13_0 >= UNIQUECONCAT && LA13_0 <= UNKNOWN) || LA13_0 == 84 || LA13_0 == 89))
                    {
                    alt13 = 1;
                    }

                switch (alt13)
                    {
                    case 1:
                        {
                        PushFollow(Follow._expression_list_in_function_call3567);
                        expression_list35 = expression_list();
                        PopFollow();
                        if (state.failed) return functionCall;
                        }
                        break;
                    }

                // Token 85 is matched whether or not arguments were parsed, so an empty call is
                // just ID, 84, 85.
                Match(input, 85, Follow._85_in_function_call3571);
                if (state.failed) return functionCall;
                PushFollow(Follow._expected_type_annotation_in_function_call3577);
                expected_type_annotation36 = expected_type_annotation();
                PopFollow();
                if (state.failed) return functionCall;
                if (state.backtracking == 0)
                    {
                    // A call with no arguments passes a null list, not an empty one. The ternary
                    // returns the same value in both cases, so the factory sees exactly what
                    // expression_list produced.
                    functionCall = SqlQueryFactory.CreateFunctionCall(UnescapeIdentifier((name != null ? name.Text : null)), ((expression_list35 == null) ? null : expression_list35), expected_type_annotation36.DataValueType);
                    }
                }

            catch (RecognitionException re)
                {
                ReportError(re);
                Recover(input, re);
                }
            finally
                {
                }
            return functionCall;
            }

        /// <summary>
        /// Parses CAST, 84, expression, AS (token 6), a target type, 85 and an annotation. The
        /// target is either a built-in type name or a string literal that names a type. Exactly one
        /// of type_name37 and impl_type_name is filled, and the final action uses that to pick a
        /// factory overload.
        /// </summary>
        [GrammarRule("cast_expression")]
        private SqlExpression cast_expression()
            {

            var sqlExpression = default(SqlExpression);

            IToken impl_type_name = default(IToken);
            SqlDataType type_name37 = default(SqlDataType);

            SqlExpression expression38 = default(SqlExpression);

            TypeAnnotation expected_type_annotation39 = default(TypeAnnotation);

            try
                {
                Match(input, CAST, Follow._CAST_in_cast_expression3597);
                if (state.failed) return sqlExpression;
                Match(input, 84, Follow._84_in_cast_expression3599);
                if (state.failed) return sqlExpression;
                PushFollow(Follow._expression_in_cast_expression3601);
                expression38 = expression();
                PopFollow();
                if (state.failed) return sqlExpression;
                Match(input, 6, Follow._AS_in_cast_expression3603);
                if (state.failed) return sqlExpression;
                int alt14 = 2;
                int LA14_1 = input.LA(1);

                // The type keywords (along with several numbered tokens) send parsing to
                // type_name, and STRING_LITERAL reads the literal token. Anything else after AS is
                // rejected.
                if (((LA14_1 >= BIGINT && LA14_1 <= BIT) || LA14_1 == CHAR || (LA14_1 >= DATE && LA14_1 <= DECIMAL) || LA14_1 == 27 || LA14_1 == 34 || LA14_1 == 45 || LA14_1 == 59 || (LA14_1 >= TIME && LA14_1 <= TIMESTAMP) || LA14_1 == VARCHAR))
                    {
                    alt14 = 1;
                    }
                else if ((LA14_1 == STRING_LITERAL))
                    {
                    alt14 = 2;
                    }
                else
                    {
                    if (state.backtracking > 0) { state.failed = true; return sqlExpression; }
                    NoViableAltException nvae_d14s1 =
                        new NoViableAltException("", 67, 0, input, 1);

                    throw nvae_d14s1;
                    }
                switch (alt14)
                    {
                    case 1:
                        {
                        PushFollow(Follow._type_name_in_cast_expression3611);
                        type_name37 = type_name();
                        PopFollow();
                        if (state.failed) return sqlExpression;
                        }
                        break;
                    case 2:
                        {
                        impl_type_name = (IToken)Match(input, STRING_LITERAL, Follow._STRING_LITERAL_in_cast_expression3619);
                        if (state.failed) return sqlExpression;
                        }
                        break;
                    }

                Match(input, 85, Follow._85_in_cast_expression3623);
                if (state.failed) return sqlExpression;
                PushFollow(Follow._expected_type_annotation_in_cast_expression3625);
                expected_type_annotation39 = expected_type_annotation();
                PopFollow();
                if (state.failed) return sqlExpression;
                if (state.backtracking == 0)
                {
                	// A null type_name37 means the literal branch was taken. In that case the
                	// literal's raw text goes through ParseStringLiteral before it is used as the
                	// type.
                	if (type_name37 == null)
                	{
                		sqlExpression = SqlQueryFactory.CreateCast(expression38, ParseStringLiteral((impl_type_name != null ? impl_type_name.Text : null)), expected_type_annotation39.DataValueType);
                	}
                	else
                	{
                		sqlExpression = SqlQueryFactory.CreateCast(expression38, type_name37, expected_type_annotation39.DataValueType);
                	}
                }
                }

            catch (RecognitionException re)
                {
                ReportError(re);
                Recover(input, re);
                }
            finally
                {
                }
            return sqlExpression;
            }

        /// <summary>
        /// Parses CASE, an optional operand, one or more WHEN clauses, an optional ELSE and END.
        /// With an operand it builds a simple (switched) case, and without one a searched case.
        /// Unlike the other rules, it passes a null DataValueType instead of reading a type
        /// annotation.
        /// </summary>
        [GrammarRule("case_expression")]
        private SqlExpression case_expression()
            {

            var sqlExpression = default(SqlExpression);

            // Holds the operand expression. It stays null when none is written, and that is what
            // later selects the searched form.
            var sqlExpression2 = default(SqlExpression);

            var whenClause = default(SqlWhenClause);

            // A fresh list is created on every call, and clauses are added only outside
            // backtracking. A speculative pass therefore leaves the list empty, but the loop still
            // consumes the clauses.
            var whenClauses = new List<SqlWhenClause>();
            var elseExpr = default(SqlExpression);


            try
                {
                Match(input, CASE, Follow._CASE_in_case_expression3651);
                if (state.failed) return sqlExpression;
                int alt15 = 2;
                int LA15_0 = input.LA(1);

                // The operand is optional. WHEN is not in this starter set, so for CASE, WHEN ...
                // the operand is skipped and the loop begins at once.
                if ((LA15_0 == 8 || (LA15_0 >= CASE && LA15_0 <= CAST) || LA15_0 == 16 || LA15_0 == COUNT || LA15_0 == DEFAULT || (LA15_0 >= FALSE && LA15_0 <= FIRST) || LA15_0 == 35 || LA15_0 == ID || LA15_0 == 46 || LA15_0 == LAST || (LA15_0 >= LONG_LITERAL && LA15_0 <= NULL) || (LA15_0 >= STRING_LITERAL && LA15_0 <= SUM) || LA15_0 == TRUE || (LA15_0 >= UNIQUECONCAT && LA15_0 <= UNKNOWN) || LA15_0 == 84 || LA15_0 == 89))
                    {
                    alt15 = 1;
                    }
                switch (alt15)
                    {
                    case 1:
                        {
                        PushFollow(Follow._expression_in_case_expression3658);
                        sqlExpression2 = expression();
                        PopFollow();
                        if (state.failed) return sqlExpression;
                        }
                        break;
                    }

                // cnt16 counts the clauses matched so far, which enforces the one-or-more rule for
                // WHEN.
                int cnt16 = 0;
                while (true)
                    {
                    int alt16 = 2;
                    if ((input.LA(1) == WHEN))
                        {
                        alt16 = 1;
                        }

                    if (alt16 == 1)
                        {
                        PushFollow(Follow._when_clause_in_case_expression3667);
                        whenClause = when_clause();
                        PopFollow();
                        if (state.failed) return sqlExpression;
                        if (state.backtracking == 0)
                            {
                            whenClauses.Add(whenClause);
                            }
                        }
                    else
                        {
                        // Leaving the loop is allowed only after at least one clause. For CASE
                        // followed directly by ELSE or END, the rule throws EarlyExitException, or
                        // fails quietly while backtracking.
                        if (cnt16 >= 1)
                            break;

                        if (state.backtracking > 0) { state.failed = true; return sqlExpression; }
                        EarlyExitException eee16 =
                            new EarlyExitException(69, input);
                        throw eee16;
                        }
                    cnt16++;
                    }

                int alt17 = 2;
                // ELSE is optional. Without it elseExpr stays null, and the factory receives null
                // for the default branch.
                if ((input.LA(1) == ELSE))
                    {
                    alt17 = 1;
                    }
                switch (alt17)
                    {
                    case 1:
                        {
                        PushFollow(Follow._else_clause_in_case_expression3679);
                        elseExpr = else_clause();
                        PopFollow();
                        if (state.failed) return sqlExpression;
                        }
                        break;
                    }

                // END must close the expression before any node is built. A missing END ends in
                // error recovery with a null result.
                Match(input, END, Follow._END_in_case_expression3683);
                if (state.failed) return sqlExpression;
                if (state.backtracking == 0)
                    {
                    /* If we have a non-null first condition (i.e. valueExpression),
                       we create a switched CaseExpression. */
                    if (sqlExpression2 == null)
                        {
                        // Searched form: each WHEN clause carries its own condition. The explicit
                        // casts pick the overload that takes no operand.
                        sqlExpression = SqlQueryFactory.CreateCaseExpression((IList<SqlWhenClause>)whenClauses, elseExpr == null ? null : elseExpr, (DataValueType)null);
                        }
                    else
                        {
                        // Switched form: the operand is compared against each WHEN clause, and the
                        // list order matches the input order.
                        sqlExpression = SqlQueryFactory.CreateCaseExpression(sqlExpression2, (IList<SqlWhenClause>)whenClauses, elseExpr == null ? null : elseExpr, (DataValueType)null);
                        }
                    }
                }
            catch (RecognitionException re)
                {
                // Since the node is built only after END has matched, the result is still null
                // here when an error is recovered.
                ReportError(re);
                Recover(input, re);
                }
            finally
                {
                }
            return sqlExpression;
            }

        #endregion
    }
}
