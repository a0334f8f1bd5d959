/*
 * Builds the tree nodes for the table side of a query: joins and their ON conditions, UNPIVOT
 * chains, table names with aliases, subqueries wrapped in T__84 and T__85 tokens, and UNION
 * chains. Each rule peeks at the next token with input.LA(1) to pick a branch, consumes tokens
 * with Match, and brackets each call to a sub-rule with PushFollow and PopFollow. It then hands
 * the parts to SqlQueryFactory. All rules share the parser's input stream and state. While
 * state.backtracking is above zero, factory calls and list additions are skipped, and failures are
 * flagged through state.failed instead of thrown. Repeated UNPIVOT and UNION clauses are folded in
 * loops that pass the node built so far back in as the left operand.
 */
using System.Collections.Generic;
using Antlr.Runtime;
using Antlr.Runtime.Tree;
using Antlr.Runtime.Debug;
using IToken = Antlr.Runtime.IToken;
using Elteno.Dxp.Internal;

namespace  Elteno.Dxp.Data.Access.Query 
{

/// <summary>
/// ANTLR parser for converting an SQL query string into an abstract syntax tree.
/// </summary>
internal partial class SqlQueryParser : Parser {

	/// <summary>
	/// Parses one join that follows an already-parsed left operand lhs and returns the join node.
	/// The first token alone selects one of six join kinds. OUTER is optional after LEFT, RIGHT and
	/// FULL. Each kind takes an optional ON condition, and joinCondition stays null when ON is
	/// absent. Example: both LEFT JOIN t ON e and LEFT OUTER JOIN t ON e reach
	/// CreateLeftOuterJoin(lhs, t, e).
	/// </summary>
	[GrammarRule("qualified_join")]
	private SqlJoinOperation qualified_join(SqlTableReference lhs) {
		SqlJoinOperation node = null;
		SqlTableReference rhs = null;
		SqlExpression joinCondition = null;

		try {
			// One token of lookahead is enough because each join kind starts with a different
			// keyword. LA(1) only peeks, so the chosen branch still has to match that keyword
			// itself.
			int alt6 = 6;
			int input1 = input.LA(1);
			switch ( input1 ) {
			case JOIN:
				{
				alt6 = 1;
				}
				break;
			case INNER:
				{
				alt6 = 2;
				}
				break;
			case LEFT:
				{
				alt6 = 3;
				}
				break;
			case RIGHT:
				{
				alt6 = 4;
				}
				break;
			case FULL:
				{
				alt6 = 5;
				}
				break;
			case CROSS:
				{
				alt6 = 6;
				}
				break;
			default:
				// While backtracking, a mismatch is signalled through state.failed so the
				// enclosing speculative attempt can try another path. Otherwise the
				// NoViableAltException is thrown and lands in this method's own catch block.
				if (state.backtracking > 0) {state.failed = true; return node;}
				var nvae_d6s0 =
					new NoViableAltException("", 22, 0, input, 1);

				throw nvae_d6s0;
			}

			switch (alt6) 
			{
			case 1:
				{
				// A plain JOIN builds the same inner join as INNER JOIN in the next branch.
				Match(input,JOIN,Follow._JOIN_in_qualified_join1483); if (state.failed) return node;

				// PushFollow records what may follow the right operand, so error recovery inside
				// table_reference knows where to resynchronise. PopFollow must run after the call
				// to keep that stack balanced.
				PushFollow(Follow._table_reference_in_qualified_join1498);
				rhs = table_reference();
				PopFollow();
				if (state.failed) return node;

				// Only an ON token as the next input enters join_condition. Otherwise
				// joinCondition stays null and the factory receives null.
				int alt3 = 2;
				int input2 = input.LA(1);

				if ((input2 == ON))
				{
				    alt3 = 1;
				}
				switch (alt3) 
				{
				case 1:
					{
					PushFollow(Follow._join_condition_in_qualified_join1512);
					joinCondition = join_condition();
					PopFollow();
					if (state.failed) return node;
					}
					break;

				}


				// Nodes are built only when not backtracking, so a speculative pass consumes
				// tokens without creating any tree.
				if ( (state.backtracking==0) ) {
					node = SqlQueryFactory.CreateInnerJoin(lhs, rhs, (joinCondition == null) ? null : joinCondition);
				}
				}
				break;
			case 2:
				{
				Match(input,INNER,Follow._INNER_in_qualified_join1522); if (state.failed) return node;

				Match(input,JOIN,Follow._JOIN_in_qualified_join1524); if (state.failed) return node;

				PushFollow(Follow._table_reference_in_qualified_join1537);
				rhs = table_reference();
				PopFollow();
				if (state.failed) return node;

				int alt4 = 2;
				int input3 = input.LA(1);

				if ((input3 == ON))
				{
				    alt4 = 1;
				}
				switch (alt4) 
				{
				case 1:
					{
					PushFollow(Follow._join_condition_in_qualified_join1551);
					joinCondition = join_condition();
					PopFollow();
					if (state.failed) return node;
					}
					break;

				}


				if ( (state.backtracking==0) ) {
					node = SqlQueryFactory.CreateInnerJoin(lhs, rhs, (joinCondition == null) ? null : joinCondition);
				}
				}
				break;
			case 3:
				{
				Match(input,LEFT,Follow._LEFT_in_qualified_join1562); if (state.failed) return node;

				// OUTER is optional, so LEFT JOIN and LEFT OUTER JOIN produce the same node.
				int alt5 = 2;
				int input4 = input.LA(1);

				if ((input4 == OUTER))
				{
				    alt5 = 1;
				}
				switch (alt5) 
				{
				case 1:
					{
					Match(input,OUTER,Follow._OUTER_in_qualified_join1564); if (state.failed) return node;
					}
					break;

				}


				Match(input,JOIN,Follow._JOIN_in_qualified_join1567); if (state.failed) return node;

				PushFollow(Follow._table_reference_in_qualified_join1574);
				rhs = table_reference();
				PopFollow();
				if (state.failed) return node;

				int alt6_1 = 2;
				int input5 = input.LA(1);

				if ((input5 == ON))
				{
				    alt6_1 = 1;
				}
				switch (alt6_1) 
				{
				case 1:
					{
					PushFollow(Follow._join_condition_in_qualified_join1588);
					joinCondition = join_condition();
					PopFollow();
					if (state.failed) return node;
					}
					break;

				}


				if ( (state.backtracking==0) ) {
					node = SqlQueryFactory.CreateLeftOuterJoin(lhs, rhs, (joinCondition == null) ? null : joinCondition);
				}
				}
				break;
			case 4:
				{
				// Same shape as the LEFT branch, ending in CreateRightOuterJoin.
				Match(input,RIGHT,Follow._RIGHT_in_qualified_join1598); if (state.failed) return node;

				int alt7 = 2;
				int input6 = input.LA(1);

				if ((input6 == OUTER))
				{
				    alt7 = 1;
				}
				switch (alt7) 
				{
				case 1:
					{
					Match(input,OUTER,Follow._OUTER_in_qualified_join1600); if (state.failed) return node;
					}
					break;

				}


				Match(input,JOIN,Follow._JOIN_in_qualified_join1603); if (state.failed) return node;

				PushFollow(Follow._table_reference_in_qualified_join1609);
				rhs = table_reference();
				PopFollow();
				if (state.failed) return node;

				int alt8 = 2;
				int input7 = input.LA(1);

				if ((input7 == ON))
				{
				    alt8 = 1;
				}
				switch (alt8) 
				{
				case 1:
					{
					PushFollow(Follow._join_condition_in_qualified_join1623);
					joinCondition = join_condition();
					PopFollow();
					if (state.failed) return node;
					}
					break;

				}


				if ( (state.backtracking==0) ) {
					node = SqlQueryFactory.CreateRightOuterJoin(lhs, rhs, (joinCondition == null) ? null : joinCondition);
				}
				}
				break;
			case 5:
				{
				// Same shape again, ending in CreateFullOuterJoin.
				Match(input,FULL,Follow._FULL_in_qualified_join1633); if (state.failed) return node;

				int alt9 = 2;
				int input8 = input.LA(1);

				if ((input8 == OUTER))
				{
				    alt9 = 1;
				}
				switch (alt9) 
				{
				case 1:
					{
					Match(input,OUTER,Follow._OUTER_in_qualified_join1635); if (state.failed) return node;
					}
					break;

				}


				Match(input,JOIN,Follow._JOIN_in_qualified_join1638); if (state.failed) return node;

				PushFollow(Follow._table_reference_in_qualified_join1645);
				rhs = table_reference();
				PopFollow();
				if (state.failed) return node;

				int alt10 = 2;
				int input9 = input.LA(1);

				if ((input9 == ON))
				{
				    alt10 = 1;
				}
				switch (alt10) 
				{
				case 1:
					{
					PushFollow(Follow._join_condition_in_qualified_join1659);
					joinCondition = join_condition();
					PopFollow();
					if (state.failed) return node;
					}
					break;

				}


				if ( (state.backtracking==0) ) {
					node = SqlQueryFactory.CreateFullOuterJoin(lhs, rhs, (joinCondition == null) ? null : joinCondition);
				}
				}
				break;
			case 6:
				{
				// CROSS must be followed by JOIN. An ON condition is still parsed if present and
				// passed on to CreateCrossJoin like in the other branches.
				Match(input,CROSS,Follow._CROSS_in_qualified_join1668); if (state.failed) return node;

				Match(input,JOIN,Follow._JOIN_in_qualified_join1670); if (state.failed) return node;

				PushFollow(Follow._table_reference_in_qualified_join1683);
				rhs = table_reference();
				PopFollow();
				if (state.failed) return node;

				int alt11 = 2;
				int input10 = input.LA(1);

				if ((input10 == ON))
				{
				    alt11 = 1;
				}
				switch (alt11) 
				{
				case 1:
					{
					PushFollow(Follow._join_condition_in_qualified_join1697);
					joinCondition = join_condition();
					PopFollow();
					if (state.failed) return node;
					}
					break;

				}


				if ( (state.backtracking==0) ) {
					node = SqlQueryFactory.CreateCrossJoin(lhs, rhs, (joinCondition == null) ? null : joinCondition);
				}
				}
				break;
			}
		}

		catch (RecognitionException re) {
			// ReportError records the problem and Recover skips ahead to a token that can follow
			// this rule, so parsing continues after a bad join instead of stopping.
			ReportError(re);
			Recover(input, re);
		}

		finally {
		}
		// A null result means the parse failed, or that this was a backtracking pass where no node
		// is built.
		return node;
	}


	/// <summary>
	/// The caller has only peeked at ON, so this rule consumes it before parsing the expression.
	/// The returned node is that expression itself, with no wrapper.
	/// </summary>
	[GrammarRule("join_condition")]
	private SqlExpression join_condition() {
		SqlExpression node = null;
		SqlExpression expr = null;

		try {
			{
			Match(input,ON,Follow._ON_in_join_condition1716); if (state.failed) return node;

			PushFollow(Follow._expression_in_join_condition1718);
			expr = expression();
			PopFollow();
			if (state.failed) return node;

			if ( (state.backtracking==0) ) {
				node = expr;
			}
			}
		}

		catch (RecognitionException re) {
			ReportError(re);
			Recover(input, re);
		}

		finally {
		}
		return node;
	}


	/// <summary>
	/// Parses a primary table reference followed by zero or more UNPIVOT clauses, each wrapping the
	/// result so far. Example: t UNPIVOT ... UNPIVOT ... yields Unpivot(Unpivot(t, ...), ...), with
	/// the first clause innermost.
	/// </summary>
	[GrammarRule("table_reference_pivot")]
	private SqlTableReference table_reference_pivot() {
		SqlTableReference node = null;
		SqlTableReference input1 = null;
		SqlTableReference tableExpr = null;

		try {
			{
			PushFollow(Follow._table_reference_primary_in_table_reference_pivot1740);
			input1 = table_reference_primary();
			PopFollow();
			if (state.failed) return node;

			if ( state.backtracking == 0 ) {
				node = input1;
			}

			try {
				// The loop stops as soon as the next token is not UNPIVOT, so a reference without
				// UNPIVOT returns the primary node unchanged.
				while ( true ) {
					int alt12 = 2;
					int input2 = input.LA(1);

					if ((input2 == UNPIVOT))
					{
					    alt12 = 1;
					}

					if (alt12 != 1)
						break;

					PushFollow(Follow._table_reference_pivot_prime_in_table_reference_pivot1749);
					// Passing node rather than input1 is what chains each clause onto the previous
					// result.
					tableExpr = table_reference_pivot_prime(node);
					PopFollow();
					if (state.failed) return node;

					if ( state.backtracking == 0 ) {
					  node = tableExpr;
					}
				}
			} finally {
			}
			}
		}

		catch (RecognitionException re) {
			ReportError(re);
			Recover(input, re);
		}

		finally {
		}
		return node;
	}


	/// <summary>
	/// Consumes a whole UNPIVOT clause in a fixed order. After UNPIVOT and a T__84 token come
	/// aggregateColumn, FOR and columnToTurnToColumns. Then come IN, another T__84 token, the
	/// aliased column list, and two T__85 tokens. An optional alias follows; without it,
	/// string.Empty reaches CreateUnpivotExpression, never null.
	/// </summary>
	[GrammarRule("table_reference_pivot_prime")]
	private SqlTableReference table_reference_pivot_prime(SqlTableReference lhs) {
		SqlTableReference node = null;
		SqlColumnName aggregateColumn = null;
		SqlColumnName columnToTurnToColumns = null;
		string asclause = null;
		IList<SqlColumnReference> nameList = null;

		try {
			{
			Match(input,UNPIVOT,Follow._UNPIVOT_in_table_reference_pivot_prime1772); if (state.failed) return node;

			Match(input,T__84,Follow._84_in_table_reference_pivot_prime1774); if (state.failed) return node;

			PushFollow(Follow._column_name_in_table_reference_pivot_prime1780);
			aggregateColumn = column_name();
			PopFollow();
			if (state.failed) return node;

			Match(input,FOR,Follow._FOR_in_table_reference_pivot_prime1782); if (state.failed) return node;

			PushFollow(Follow._column_name_in_table_reference_pivot_prime1788);
			columnToTurnToColumns = column_name();
			PopFollow();
			if (state.failed) return node;

			Match(input,IN,Follow._IN_in_table_reference_pivot_prime1790); if (state.failed) return node;

			Match(input,T__84,Follow._84_in_table_reference_pivot_prime1792); if (state.failed) return node;

			PushFollow(Follow._aliased_column_name_list_in_table_reference_pivot_prime1794);
			nameList = aliased_column_name_list();
			PopFollow();
			if (state.failed) return node;

			// Two T__85 tokens are required in a row, equal in number to the two T__84 tokens
			// matched earlier in this clause. A single one makes the second Match fail.
			Match(input,T__85,Follow._85_in_table_reference_pivot_prime1796); if (state.failed) return node;

			Match(input,T__85,Follow._85_in_table_reference_pivot_prime1798); if (state.failed) return node;

			int alt13 = 2;
			int input1 = input.LA(1);

			if ((input1 == AS))
			{
			    alt13 = 1;
			}
			switch (alt13) 
			{
			case 1:
				{
				PushFollow(Follow._as_clause_in_table_reference_pivot_prime1805);
				asclause = as_clause();
				PopFollow();
				if (state.failed) return node;
				}
				break;

			}


			if ( (state.backtracking==0) ) {
				node = SqlQueryFactory.CreateUnpivotExpression(lhs, aggregateColumn, columnToTurnToColumns, nameList, ((asclause == null)?string.Empty:asclause));
			}
			}
		}

		catch (RecognitionException re) {
			ReportError(re);
			Recover(input, re);
		}

		finally {
		}
		return node;
	}


	/// <summary>
	/// Reads one or more aliased column names separated by T__88 tokens and returns them in source
	/// order. At least one entry is required, and a T__88 not followed by a column name fails
	/// inside aliased_column_name.
	/// </summary>
	[GrammarRule("aliased_column_name_list")]
	private IList<SqlColumnReference> aliased_column_name_list () {
		IList<SqlColumnReference> node = null;

		// The list is created up front so the loop can append to it. It becomes the result only at
		// the end, and only when not backtracking.
		List<SqlColumnReference> list = new List<SqlColumnReference>();;
		SqlColumnReference name = null;
		SqlColumnReference name2 = null;

		try {
			{
			PushFollow(Follow._aliased_column_name_in_aliased_column_name_list1845);
			name = aliased_column_name();
			PopFollow();
			if (state.failed) return node;

			if ( state.backtracking == 0 ) {
			   list.Add(name);
			}

			try {
				while ( true ) {
					int alt14 = 2;
					int input1 = input.LA(1);

					if ((input1 == T__88))
					{
					    alt14 = 1;
					}

					if (alt14 != 1)
						break;

					Match(input,T__88,Follow._88_in_aliased_column_name_list1850); if (state.failed) return node;

					PushFollow(Follow._aliased_column_name_in_aliased_column_name_list1857);
					name2 = aliased_column_name();
					PopFollow();
					if (state.failed) return node;

					if ( state.backtracking == 0 ) {
						list.Add(name2);
					}
				}
			} finally {
			}

			// Assigned after the loop, so a failure midway returns null rather than a partial
			// list.
			if ( state.backtracking == 0 ) {
				node = list;
			}
			}
		}

		catch (RecognitionException re) {
			ReportError(re);
			Recover(input, re);
		}

		finally {
		}
		return node;
	}


	/// <summary>
	/// Parses a column name with an optional AS alias and wraps both in a column reference. A
	/// missing alias is passed as string.Empty. Unlike table_reference_primary, a bare identifier
	/// after the column is not read as an alias here.
	/// </summary>
	[GrammarRule("aliased_column_name")]
	private SqlColumnReference aliased_column_name () {
		SqlColumnReference node = null;


		string asClause = null;
		SqlColumnName cname = null;

		try {
			{
			PushFollow(Follow._column_name_in_aliased_column_name1877);
			cname = column_name();
			PopFollow();
			if (state.failed) return node;

			int alt15 = 2;
			int input1 = input.LA(1);

			if ((input1 == AS))
			{
			    alt15 = 1;
			}
			switch (alt15) 
			{
			case 1:
				{
				PushFollow(Follow._as_clause_in_aliased_column_name1884);
				asClause = as_clause();
				PopFollow();
				if (state.failed) return node;
				}
				break;

			}


			if ( state.backtracking == 0 ) {
			  node = SqlQueryFactory.CreateAliasColumnReference(cname, (asClause == null) ? string.Empty : asClause);
			}
			}
		}

		catch (RecognitionException re) {
			ReportError(re);
			Recover(input, re);
		}

		finally {
		}
		return node;
	}


	/// <summary>
	/// Chooses by the first token: ID starts a table name, T__84 starts a subquery, and anything
	/// else is a syntax error. A table name may carry an alias given with AS, a bare ID alias, or
	/// none, which becomes string.Empty. A subquery is always followed by a call to as_clause.
	/// </summary>
	[GrammarRule("table_reference_primary")]
	private SqlTableReference table_reference_primary() {
		SqlTableReference node = null;
		string asClause = null;
		SqlTableName tableName = null;
		SqlTableReference source = null;
		string identifier = null;

		try {
			int alt17 = 2;
			int input1 = input.LA(1);

			if ((input1 == ID))
			{
			    alt17 = 1;
			}
			else if ((input1 == T__84))
			{
			    alt17 = 2;
			}
			else {
				if (state.backtracking > 0) {state.failed = true; return node;}
				var nvae_d17s0 =
					new NoViableAltException("", 28, 0, input, 1);

				throw nvae_d17s0;
			}
			switch (alt17) 
			{
			case 1:
				{
				PushFollow(Follow._table_name_in_table_reference_primary1905);
				tableName = table_name();
				PopFollow();
				if (state.failed) return node;

				// alt16 stays 2 when neither AS nor ID follows. No case handles 2, so the table
				// gets no alias.
				int alt16 = 2;
				int input2 = input.LA(1);

				if ((input2 == AS))
				{
				    alt16 = 1;
				}
				else if ((input2 == ID))
				{
				    // An alias written without AS; else it and the rest of the query, its WHERE
				    // clause among them, would be left unread.
				    alt16 = 3;
				}
				switch (alt16) 
				{
				case 1:
					{
					PushFollow(Follow._as_clause_in_table_reference_primary1909);
					asClause = as_clause();
					PopFollow();
					if (state.failed) return node;
					}
					break;
				case 3:
					{
					// Match consumes the ID token and returns it. Its text goes through
					// UnescapeIdentifier before being used as the alias.
					IToken alias = (IToken)Match(input, ID, Follow._ID_in_as_clause1422);
					if (state.failed) return node;
					asClause = UnescapeIdentifier(alias.Text);
					}
					break;

				}


				if ( (state.backtracking==0) ) {
					node = SqlQueryFactory.CreateTableNameReference(tableName, (asClause == null) ? string.Empty : asClause);
				}
				}
				break;
			case 2:
				{
				PushFollow(Follow._subquery_in_table_reference_primary1918);
				source = subquery();
				PopFollow();
				if (state.failed) return node;

				// as_clause is called here unconditionally, whatever the next token, so the
				// subquery's alias is parsed by that rule rather than checked first.
				PushFollow(Follow._as_clause_in_table_reference_primary1920);
				identifier = as_clause();
				PopFollow();
				if (state.failed) return node;

				if ( (state.backtracking==0) ) {
					node = SqlQueryFactory.CreateSubqueryTableReference(source, identifier);
				}
				}
				break;
			}
		}

		catch (RecognitionException re) {
			ReportError(re);
			Recover(input, re);
		}

		finally {
		}
		return node;
	}


	/// <summary>
	/// Requires a T__84 token, a subquery expression and a T__85 token, in that order. It returns
	/// the inner expression's node itself, with no wrapper.
	/// </summary>
	[GrammarRule("subquery")]
	private SqlTableReference subquery() {
		SqlTableReference node = null;
		SqlTableReference tableRef = null;

		try {
			{
			Match(input,T__84,Follow._84_in_subquery1941); if (state.failed) return node;

			PushFollow(Follow._subquery_expression_in_subquery1943);
			tableRef = subquery_expression();
			PopFollow();
			if (state.failed) return node;

			Match(input,T__85,Follow._85_in_subquery1945); if (state.failed) return node;

			if ( (state.backtracking==0) ) {
			  node = tableRef;
			}
			}
		}

		catch (RecognitionException re) {
			ReportError(re);
			Recover(input, re);
		}

		finally {
		}
		return node;
	}


	/// <summary>
	/// Parses a query term followed by any number of UNION clauses, folding to the left. Example: A
	/// UNION B UNION ALL C becomes Union(Union(A, B, true), C, false), where the boolean is true
	/// when ALL is absent.
	/// </summary>
	[GrammarRule("subquery_expression")]
	private SqlTableReference subquery_expression() {
		SqlTableReference node = null;
		SqlTableReference lhs = null;
		SqlTableReference result = null;

		try {
			{
			PushFollow(Follow._query_term_in_subquery_expression1967);
			lhs = query_term();
			PopFollow();
			if (state.failed) return node;

			if ( state.backtracking == 0 ) {
			  node = lhs;
			}

			// The loop stops when the next token is not UNION, so a single query term is returned
			// as is.
			try {
				while ( true ) {
					int alt18 = 2;
					int input1 = input.LA(1);

					if ((input1 == UNION))
					{
					    alt18 = 1;
					}

					if (alt18 != 1)
						break;

					PushFollow(Follow._subquery_expression_prime_in_subquery_expression1977);
					result = subquery_expression_prime(node);
					PopFollow();
					if (state.failed) return node;

					if ( state.backtracking == 0 ) {
					  node = result;
					}
				}
			} finally {
			}
			}
		}

		catch (RecognitionException re) {
			ReportError(re);
			Recover(input, re);
		}

		finally {
		}
		return node;
	}


	/// <summary>
	/// Consumes UNION, then an optional ALL, then an optional CORRESPONDING specification, then the
	/// right query term. The order is fixed, so ALL must come before CORRESPONDING.
	/// </summary>
	[GrammarRule("subquery_expression_prime")]
	private SqlTableReference subquery_expression_prime(SqlTableReference lhs) {
		SqlTableReference node = null;
		IToken all = null;
		SqlCorrespondingOnSpecification corresponding = null;
		SqlTableReference rhs = null;

		try {
			{
			Match(input,UNION,Follow._UNION_in_subquery_expression_prime2000); if (state.failed) return node;

			int alt19 = 2;
			int input1 = input.LA(1);

			if ((input1 == ALL))
			{
			    alt19 = 1;
			}
			switch (alt19) 
			{
			case 1:
				{
				// Only the presence of the ALL token matters; its text is never read.
				all = (IToken)Match(input,ALL,Follow._ALL_in_subquery_expression_prime2007); if (state.failed) return node;

				}
				break;

			}


			int alt20 = 2;
			int input2 = input.LA(1);

			if ((input2 == CORRESPONDING))
			{
			    alt20 = 1;
			}
			switch (alt20) 
			{
			case 1:
				{
				PushFollow(Follow._corresponding_spec_in_subquery_expression_prime2016);
				corresponding = corresponding_spec();
				PopFollow();
				if (state.failed) return node;
				}
				break;

			}


			PushFollow(Follow._query_term_in_subquery_expression_prime2024);
			rhs = query_term();
			PopFollow();
			if (state.failed) return node;

			if ( (state.backtracking==0) ) {
			  // all == null turns the optional token into a flag that is true when ALL was not
			  // written.
			  node = SqlQueryFactory.CreateUnion(lhs, rhs, all == null, (corresponding == null) ? null : corresponding);
			}
			}
		}

		catch (RecognitionException re) {
			ReportError(re);
			Recover(input, re);
		}

		finally {
		}
		return node;
	}


	/// <summary>
	/// ID or T__84 starts a table reference, and SELECT starts a query specification.
	/// CreateSelectTableReference wraps the query specification, so both branches return a
	/// SqlTableReference.
	/// </summary>
	[GrammarRule("query_term")]
	private SqlTableReference query_term() {
		SqlTableReference node = null;
		SqlTableReference tableRef = null;
		SqlQuery select = null;

		try {
			int alt21 = 2;
			int input1 = input.LA(1);

			if ((input1 == ID || input1 == T__84))
			{
			    alt21 = 1;
			}
			else if ((input1 == SELECT))
			{
			    alt21 = 2;
			}
			else {
				// Any other first token fails silently while backtracking, and otherwise throws
				// into this rule's catch block.
				if (state.backtracking > 0) {state.failed = true; return node;}
				var nvae_d21s0 =
					new NoViableAltException("", 32, 0, input, 1);

				throw nvae_d21s0;
			}
			switch (alt21) 
			{
			case 1:
				{
				PushFollow(Follow._table_reference_in_query_term2043);
				tableRef = table_reference();
				PopFollow();
				if (state.failed) return node;

				if ( (state.backtracking==0) ) {
					node = tableRef;
				}
				}
				break;
			case 2:
				{
				PushFollow(Follow._query_specification_in_query_term2052);
				select = query_specification();
				PopFollow();
				if (state.failed) return node;

				if ( (state.backtracking==0) ) {
					node = SqlQueryFactory.CreateSelectTableReference(select);
				}
				}
				break;
			}
		}

		catch (RecognitionException re) {
			ReportError(re);
			Recover(input, re);
		}

		finally {
		}
		return node;
	}


	/// <summary>
	/// Requires CORRESPONDING ON, a T__84 token, one or more column specifications and a T__85
	/// token, then builds the specification from that list.
	/// </summary>
	[GrammarRule("corresponding_spec")]
	private SqlCorrespondingOnSpecification corresponding_spec() {
		SqlCorrespondingOnSpecification node = null;
		IList<SqlCorrespondingColumnSpecification> colList = null;

		try {
			{
			Match(input,CORRESPONDING,Follow._CORRESPONDING_in_corresponding_spec2070); if (state.failed) return node;

			Match(input,ON,Follow._ON_in_corresponding_spec2072); if (state.failed) return node;

			Match(input,T__84,Follow._84_in_corresponding_spec2074); if (state.failed) return node;

			PushFollow(Follow._corresponding_columns_list_in_corresponding_spec2076);
			colList = corresponding_columns_list();
			PopFollow();
			if (state.failed) return node;

			Match(input,T__85,Follow._85_in_corresponding_spec2078); if (state.failed) return node;

			if ( state.backtracking==0 ) {
			   node = SqlQueryFactory.CreateCorrespondingOnSpecification(colList);
			}
			}
		}

		catch (RecognitionException re) {
			ReportError(re);
			Recover(input, re);
		}

		finally {
		}
		return node;
	}


	/// <summary>
	/// Same loop as aliased_column_name_list: at least one entry, each further entry preceded by a
	/// T__88 token, and entries returned in source order.
	/// </summary>
	[GrammarRule("corresponding_columns_list")]
	private IList<SqlCorrespondingColumnSpecification> corresponding_columns_list () {
		IList<SqlCorrespondingColumnSpecification> node = null;

		List<SqlCorrespondingColumnSpecification> list = new List<SqlCorrespondingColumnSpecification>();;
		SqlCorrespondingColumnSpecification col = null;
		SqlCorrespondingColumnSpecification col2 = null;

		try {
			{
			PushFollow(Follow._corresponding_column_spec_in_corresponding_columns_list2111);
			col = corresponding_column_spec();
			PopFollow();
			if (state.failed) return node;

			if ( state.backtracking == 0 ) {
			   list.Add(col);
			}

			try {
				while ( true ) {
					int alt22 = 2;
					int input1 = input.LA(1);

					if ((input1 == T__88))
					{
					    alt22 = 1;
					}

					if (alt22 != 1)
						break;

					Match(input,T__88,Follow._88_in_corresponding_columns_list2117); if (state.failed) return node;

					PushFollow(Follow._corresponding_column_spec_in_corresponding_columns_list2123);
					col2 = corresponding_column_spec();
					PopFollow();
					if (state.failed) return node;

					if ( state.backtracking == 0 ) {
						list.Add(col2);
					}
				}
			} finally {
			}

			// As in aliased_column_name_list, null comes back while backtracking or when a later
			// entry fails.
			if ( state.backtracking == 0 ) {
				node = list;
			}
			}
		}

		catch (RecognitionException re) {
			ReportError(re);
			Recover(input, re);
		}

		finally {
		}
		return node;
	}
}
}
