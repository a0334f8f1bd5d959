/*
 * Parses the smaller pieces of the SQL query grammar: CASE WHEN and ELSE clauses, optional type
 * annotations, qualified column names, table names, truth literals and built-in type names. Each
 * rule reads tokens from `input` with `Match` and returns a node built by `SqlQueryFactory`. Every
 * rule shares two pieces of parser state. `state.failed` stops a rule at the first mismatch, and
 * `state.backtracking` suppresses node construction during speculative parsing.
 * `EvaluatePredicate` runs a token fragment speculatively, then rewinds the input so the real
 * parse can follow. `Parse` is the public entry point and starts at the query rule.
 */
using System;
using Antlr.Runtime;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query
{
	internal partial class SqlQueryParser : Parser
	{
		/// <summary>
		/// The position of each name is its token type number. The first four slots are the
		/// runtime's reserved types, so error messages name the wrong token if entries are
		/// reordered or one is inserted out of place.
		/// </summary>
		internal static readonly string[] tokenNames = new string[] {
			"<invalid>", "<EOR>", "<DOWN>", "<UP>", "ALL", "AND", "AS", "ASC",
			"AVG", "BETWEEN", "BIGINT", "BIT", "BY", "CASE", "CAST", "CHAR",
			"COALESCE", "CORRESPONDING", "COUNT", "CROSS", "DATE", "DATETIME", "DECIMAL",
			"DEFAULT", "DESC", "DIGIT", "DISTINCT", "DOUBLE", "ELSE", "END", "ESCAPE",
			"EXPONENT", "FALSE", "FIRST", "FLOAT", "FLOAT_LITERAL", "FOR", "FROM",
			"FULL", "GROUP_BY", "HAVING", "HEX_DIGIT", "ID", "IN", "INNER", "INT",
			"INT_LITERAL", "IS", "JOIN", "LAST", "LEFT", "LETTER", "LIKE", "LONG_LITERAL",
			"MAX", "MIN", "NOT", "NULL", "NULLIF", "NUMERIC", "ON", "OR", "ORDER",
			"OUTER", "PRECISION", "RIGHT", "SELECT", "SQLTYPE", "STRING_LITERAL",
			"SUM", "THEN", "TIME", "TIMESTAMP", "TOP", "TRUE", "UNION", "UNIQUECONCAT",
			"UNKNOWN", "UNPIVOT", "VARCHAR", "WHEN", "WHERE", "WS", "'%'", "'('",
			"')'", "'*'", "'+'", "','", "'-'", "'.'", "'/'", "':'", "'<'", "'<='",
			"'<>'", "'='", "'>'", "'>='", "'^'", "'||'"
		};

		/// <summary>
		/// Holds a single bool that is set only by the constructor and cannot be changed
		/// afterwards.
		/// </summary>
		private class BoolWrapper
		{
			internal bool Value { get; private set; }

			internal BoolWrapper(bool value)
			{
				this.Value = value;
			}
		}

		/// <summary>
		/// Derives from RecognitionException and captures the current token stream position. The
		/// catch blocks in the rule methods therefore report it and recover from it like any other
		/// syntax error.
		/// </summary>
		private class NumberOverflowException : RecognitionException
		{
			internal NumberOverflowException(ITokenStream input) : base(input)
			{
			}
		}

		/// <summary>
		/// Carries the result of an optional type annotation: a data value type plus an optional
		/// external type name. The parameterless constructor means "no annotation", and the rules
		/// return it in place of null so callers can read its properties directly.
		/// </summary>
		private class TypeAnnotation
		{
			internal TypeAnnotation()
			{
			}

			internal TypeAnnotation(DataValueType dataValueType, string externalType)
			{
				this.DataValueType = dataValueType;
				this.ExternalType = externalType;
			}

			internal DataValueType DataValueType { get; private set; }

			internal string ExternalType { get; private set; }

			/// <summary>
			/// Returns null when ExternalType is null, empty or whitespace. Otherwise it wraps the
			/// name with both nullable size arguments left null. For example, ExternalType "  "
			/// yields null, and "nvarchar" yields an info holding just that name.
			/// </summary>
			internal ExternalTypeInfo CreateExternalTypeInfo()
			{
				if (!string.IsNullOrWhiteSpace(this.ExternalType))
				{
					return new ExternalTypeInfo(this.ExternalType, default(int?), default(int?));
				}

				return null;
			}
		}

		/// <summary>
		/// Parses WHEN followed by a condition expression, THEN, and a result expression, producing
		/// one branch of a CASE expression. It returns null if any step fails.
		/// </summary>
		[GrammarRule("when_clause")]
		private SqlWhenClause when_clause()
		{
			SqlWhenClause when_clauseReturn = null;

			SqlExpression condition = default(SqlExpression);
			SqlExpression result = default(SqlExpression);

			try
			{
				// SqlQueryGrammar.g:1191:2: ( WHEN condition= expression THEN result= expression )
				// SqlQueryGrammar.g:1191:5: WHEN condition= expression THEN result= expression
				{
				// While backtracking, `Match` records a mismatch in `state.failed` instead of
				// throwing. Checking it after every step ends the rule at the first bad token.
				Match(input, WHEN, Follow._WHEN_in_when_clause3703); if (state.failed) return when_clauseReturn;
				// `PushFollow` records which tokens may follow the nested expression so error
				// recovery inside it knows where to resynchronise. Each push must be paired with
				// the `PopFollow` after the call.
				PushFollow(Follow._expression_in_when_clause3709);
				condition = expression();
				PopFollow();
				if (state.failed) return when_clauseReturn;
				Match(input, THEN, Follow._THEN_in_when_clause3711); if (state.failed) return when_clauseReturn;
				PushFollow(Follow._expression_in_when_clause3717);
				result = expression();
				PopFollow();
				if (state.failed) return when_clauseReturn;
				// Nodes are built only when no speculative parse is running, so predicate
				// evaluation never creates or leaks factory objects.
				if ((state.backtracking == 0))
				{

					when_clauseReturn = SqlQueryFactory.CreateWhenClause(condition, result);
				}

				}

			}
			catch (RecognitionException exception)
			{
				// The error is reported, then tokens are skipped to resynchronise so parsing can
				// continue. The return value stays null for this clause.
				ReportError(exception);
				Recover(input, exception);
			}
			finally
			{
			}
			return when_clauseReturn;
		}

		/// <summary>
		/// Parses ELSE followed by an expression and returns that expression itself, without
		/// wrapping it in a clause node.
		/// </summary>
		[GrammarRule("else_clause")]
		private SqlExpression else_clause()
		{
			SqlExpression else_clauseReturn = null;

			SqlExpression elseExpression = default(SqlExpression);

			try
			{
				// SqlQueryGrammar.g:1197:2: ( ELSE elseExpression= expression )
				// SqlQueryGrammar.g:1197:5: ELSE elseExpression= expression
				{
				Match(input, ELSE, Follow._ELSE_in_else_clause3736); if (state.failed) return else_clauseReturn;
				PushFollow(Follow._expression_in_else_clause3738);
				elseExpression = expression();
				PopFollow();
				if (state.failed) return else_clauseReturn;
				if ((state.backtracking == 0))
				{

					else_clauseReturn = elseExpression;
				}

				}

			}
			catch (RecognitionException exception)
			{
				ReportError(exception);
				Recover(input, exception);
			}
			finally
			{
			}
			return else_clauseReturn;
		}

		/// <summary>
		/// Parses an optional annotation made of a T__92 token followed by a single ID, and maps
		/// the ID text through `ToDataValueType`. ExternalType is always null here. When the next
		/// token is not T__92, nothing is consumed.
		/// </summary>
		[GrammarRule("expected_type_annotation")]
		private TypeAnnotation expected_type_annotation()
		{
			TypeAnnotation expected_type_annotationReturn = null;

			IToken ID20 = null;

			try
			{
				// SqlQueryGrammar.g:1203:2: ( (| '~' ID ) )
				// SqlQueryGrammar.g:1203:4: (| '~' ID )
				{
				// SqlQueryGrammar.g:1203:4: (| '~' ID )
				int alt23 = 2;
				try
				{
				// A single token of lookahead decides the branch: only T__92 selects the annotated
				// alternative, and any other token selects the empty one.
				int LA23_0 = input.LA(1);

				if ( (LA23_0 == T__92) )
				{
					alt23 = 1;
				}

				}
				finally
				{
				}
				switch (alt23)
				{
				case 1:
					// SqlQueryGrammar.g:1204:3: '~' ID
					{
					Match(input, T__92, Follow._92_in_expected_type_annotation3763); if (state.failed) return expected_type_annotationReturn;
					ID20 = (IToken)Match(input, ID, Follow._ID_in_expected_type_annotation3769); if (state.failed) return expected_type_annotationReturn;
					if ((state.backtracking == 0))
					{

						expected_type_annotationReturn = new TypeAnnotation(ToDataValueType((ID20 != null) ? ID20.Text : null), null);
					}

					}
					break;

				}

				if ((state.backtracking == 0))
				{

					// On the normal path with backtracking off, the result is never null: a
					// missing annotation becomes an empty TypeAnnotation. If a recognition error
					// was caught, this line is skipped and null is returned.
					expected_type_annotationReturn = expected_type_annotationReturn ?? new TypeAnnotation();
				}

				}

			}
			catch (RecognitionException exception)
			{
				ReportError(exception);
				Recover(input, exception);
			}
			finally
			{
			}
			return expected_type_annotationReturn;
		}

		/// <summary>
		/// Parses the same optional T__92 prefix as `expected_type_annotation`, but delegates the
		/// body to `type_annotation_choice`. This form can also carry a SQLTYPE external type name.
		/// </summary>
		[GrammarRule("type_annotation")]
		private TypeAnnotation type_annotation()
		{
			TypeAnnotation type_annotationReturn = null;

			TypeAnnotation tac = null;

			try
			{
				// SqlQueryGrammar.g:1208:2: ( (| '~' tac= type_annotation_choice ) )
				// SqlQueryGrammar.g:1208:4: (| '~' tac= type_annotation_choice )
				{
				// SqlQueryGrammar.g:1208:4: (| '~' tac= type_annotation_choice )
				int alt24 = 2;
				try
				{
				int LA24_0 = input.LA(1);

				if ( (LA24_0 == T__92) )
				{
					alt24 = 1;
				}

				}
				finally
				{
				}
				switch (alt24)
				{
				case 1:
					// SqlQueryGrammar.g:1209:3: '~' tac= type_annotation_choice
					{
					Match(input, T__92, Follow._92_in_type_annotation3796); if (state.failed) return type_annotationReturn;
					PushFollow(Follow._type_annotation_choice_in_type_annotation3798);
					// The choice rule supplies both fields. This method only forwards its result,
					// or substitutes an empty annotation when the prefix is absent.
					tac = type_annotation_choice();
					PopFollow();
					if (state.failed) return type_annotationReturn;
					if ((state.backtracking == 0))
					{

						type_annotationReturn = tac;
					}

					}
					break;

				}

				if ((state.backtracking == 0))
				{

					// An absent annotation becomes an empty TypeAnnotation, so callers such as
					// `column_name` and `truth_value` can read DataValueType without a null check.
					type_annotationReturn = type_annotationReturn ?? new TypeAnnotation();
				}

				}

			}
			catch (RecognitionException exception)
			{
				ReportError(exception);
				Recover(input, exception);
			}
			finally
			{
			}
			return type_annotationReturn;
		}

		/// <summary>
		/// Accepts the two parts in either order: ID optionally followed by SQLTYPE ID, or SQLTYPE
		/// ID optionally followed by ID. The first ID becomes the data value type, and the ID after
		/// SQLTYPE becomes the external type name.
		/// </summary>
		[GrammarRule("type_annotation_choice")]
		private TypeAnnotation type_annotation_choice()
		{
			TypeAnnotation type_annotation_choiceReturn = null;

			IToken ID21 = null;
			IToken type22 = null;
			IToken type23 = null;

			try
			{
				// SqlQueryGrammar.g:1213:2: ( ID (| SQLTYPE type= ID ) | SQLTYPE type= ID (| ID ) )
				int alt27 = 2;
				try
				{
				int LA27_0 = input.LA(1);

				if ( (LA27_0 == ID) )
				{
					alt27 = 1;
				}
				else if ( (LA27_0 == SQLTYPE) )
				{
					alt27 = 2;
				}
				else
				{
					// During speculation the rule fails quietly, so the enclosing predicate simply
					// evaluates to false. Outside speculation a NoViableAltException is thrown and
					// handled by the catch below.
					if (state.backtracking > 0) {state.failed = true; return type_annotation_choiceReturn;}
					NoViableAltException nvae_d27s0 =
						new NoViableAltException("", 75, 0, input, 1);

					throw nvae_d27s0;
				}
				}
				finally
				{
				}
				switch (alt27)
				{
				case 1:
					// SqlQueryGrammar.g:1214:3: ID (| SQLTYPE type= ID )
					{
					ID21 = (IToken)Match(input, ID, Follow._ID_in_type_annotation_choice3823); if (state.failed) return type_annotation_choiceReturn;
					// SqlQueryGrammar.g:1214:12: (| SQLTYPE type= ID )
					int alt25 = 2;
					try
					{
					int LA25_0 = input.LA(1);

					// The SQLTYPE part is optional. If it is absent, type22 stays null and the
					// annotation gets a null external type.
					if ( (LA25_0 == SQLTYPE) )
					{
						alt25 = 1;
					}
					}
					finally
					{
					}
					switch (alt25)
					{
					case 1:
						// SqlQueryGrammar.g:1215:4: SQLTYPE type= ID
						{
						Match(input, SQLTYPE, Follow._SQLTYPE_in_type_annotation_choice3826); if (state.failed) return type_annotation_choiceReturn;
						type22 = (IToken)Match(input, ID, Follow._ID_in_type_annotation_choice3830); if (state.failed) return type_annotation_choiceReturn;
						}
						break;

					}

					if ((state.backtracking == 0))
					{

						// For example, "x SQLTYPE y" gives ToDataValueType("x") with external type
						// "y", while a lone "x" gives ToDataValueType("x") with a null external
						// type. In the lone case, `CreateExternalTypeInfo` later returns null.
						type_annotation_choiceReturn = new TypeAnnotation(ToDataValueType((ID21 != null) ? ID21.Text : null), (type22 != null) ? type22.Text : null);
					}

					}
					break;
				case 2:
					// SqlQueryGrammar.g:1216:3: SQLTYPE type= ID (| ID )
					{
					Match(input, SQLTYPE, Follow._SQLTYPE_in_type_annotation_choice3839); if (state.failed) return type_annotation_choiceReturn;
					type23 = (IToken)Match(input, ID, Follow._ID_in_type_annotation_choice3843); if (state.failed) return type_annotation_choiceReturn;
					// SqlQueryGrammar.g:1216:20: (| ID )
					int alt26 = 2;
					try
					{
					int LA26_0 = input.LA(1);

					// The trailing ID is optional. Reusing ID21 lets the build step below reuse
					// the first-form check on it.
					if ( (LA26_0 == ID) )
					{
						alt26 = 1;
					}
					}
					finally
					{
					}
					switch (alt26)
					{
					case 1:
						// SqlQueryGrammar.g:1217:4: ID
						{
						ID21 = (IToken)Match(input, ID, Follow._ID_in_type_annotation_choice3850); if (state.failed) return type_annotation_choiceReturn;
						}
						break;

					}

					if ((state.backtracking == 0))
					{

						// When the trailing ID is absent, the data value type is null and only the
						// external type name is set. `ToDataValueType` is not called in that case.
						type_annotation_choiceReturn = new TypeAnnotation((ID21 != null) ? ToDataValueType((ID21 != null) ? ID21.Text : null) : null, (type23 != null) ? type23.Text : null);
					}

					}
					break;

				}
			}
			catch (RecognitionException exception)
			{
				ReportError(exception);
				Recover(input, exception);
			}
			finally
			{
			}
			return type_annotation_choiceReturn;
		}

		/// <summary>
		/// Requires the qualified form ID, T__90, ID, followed by an optional type annotation. An
		/// unqualified column name does not match this rule.
		/// </summary>
		[GrammarRule("column_name")]
		private SqlColumnName column_name()
		{
			SqlColumnName column_nameReturn = null;

			IToken catalogName = null;
			IToken columnName = null;
			TypeAnnotation type_annotation24 = default(TypeAnnotation);

			try
			{
				// SqlQueryGrammar.g:1221:2: (catalogName= ID '.' columnName= ID type_annotation )
				// SqlQueryGrammar.g:1221:4: catalogName= ID '.' columnName= ID type_annotation
				{
				catalogName = (IToken)Match(input, ID, Follow._ID_in_column_name3877); if (state.failed) return column_nameReturn;
				Match(input, T__90, Follow._90_in_column_name3879); if (state.failed) return column_nameReturn;
				columnName = (IToken)Match(input, ID, Follow._ID_in_column_name3885); if (state.failed) return column_nameReturn;
				PushFollow(Follow._type_annotation_in_column_name3891);
				type_annotation24 = type_annotation();
				PopFollow();
				if (state.failed) return column_nameReturn;
				if ((state.backtracking == 0))
				{

					// The factory receives unescaped catalog and column names.
					// `CreateDataColumnSchema`, by contrast, receives the raw token texts together
					// with the whole annotation.
					column_nameReturn = SqlQueryFactory.CreateQualifiedColumnName(UnescapeIdentifier((catalogName != null) ? catalogName.Text : null), UnescapeIdentifier((columnName != null) ? columnName.Text : null), type_annotation24.DataValueType, CreateDataColumnSchema((catalogName != null) ? catalogName.Text : null, (columnName != null) ? columnName.Text : null, type_annotation24));
				}

				}

			}
			catch (RecognitionException exception)
			{
				ReportError(exception);
				Recover(input, exception);
			}
			finally
			{
			}
			return column_nameReturn;
		}

		/// <summary>
		/// Matches a single ID and passes its unescaped text to the factory as a table name.
		/// </summary>
		[GrammarRule("table_name")]
		private SqlTableName table_name()
		{
			SqlTableName table_nameReturn = null;

			IToken tableName = null;

			try
			{
				// SqlQueryGrammar.g:1233:2: (tableName= ID )
				// SqlQueryGrammar.g:1233:4: tableName= ID
				{
				tableName = (IToken)Match(input, ID, Follow._ID_in_table_name3910); if (state.failed) return table_nameReturn;
				if ((state.backtracking == 0))
				{

					table_nameReturn = SqlQueryFactory.CreateTableName(UnescapeIdentifier((tableName != null) ? tableName.Text : null));
				}

				}

			}
			catch (RecognitionException exception)
			{
				ReportError(exception);
				Recover(input, exception);
			}
			finally
			{
			}
			return table_nameReturn;
		}

		/// <summary>
		/// Parses TRUE, FALSE or UNKNOWN, each optionally followed by a type annotation. The
		/// annotation's data value type and external type info are passed to the factory with the
		/// literal.
		/// </summary>
		[GrammarRule("truth_value")]
		private SqlTruthValue truth_value()
		{
			SqlTruthValue truth_valueReturn = null;

			TypeAnnotation trueAnnotation = default(TypeAnnotation);
			TypeAnnotation falseAnnotation = default(TypeAnnotation);
			TypeAnnotation unknownAnnotation = default(TypeAnnotation);

			try
			{
				// SqlQueryGrammar.g:1262:2: ( TRUE trueAnnotation= type_annotation | FALSE falseAnnotation= type_annotation | UNKNOWN unknownAnnotation= type_annotation )
				int alt28 = 3;
				try
				{
				// The first token alone chooses among the three alternatives. Any other token
				// means no alternative fits.
				switch ( input.LA(1) )
				{
				case TRUE:
					{
					alt28 = 1;
					}
					break;
				case FALSE:
					{
					alt28 = 2;
					}
					break;
				case UNKNOWN:
					{
					alt28 = 3;
					}
					break;
				default:
					{
						if (state.backtracking > 0) {state.failed = true; return truth_valueReturn;}
						NoViableAltException nvae_d28s0 =
							new NoViableAltException("", 76, 0, input, 1);

						throw nvae_d28s0;
					}
				}

				}
				finally
				{
				}
				switch (alt28)
				{
				case 1:
					// SqlQueryGrammar.g:1263:3: TRUE trueAnnotation= type_annotation
					{
					Match(input, TRUE, Follow._TRUE_in_truth_value3928); if (state.failed) return truth_valueReturn;
					PushFollow(Follow._type_annotation_in_truth_value3930);
					trueAnnotation = type_annotation();
					PopFollow();
					if (state.failed) return truth_valueReturn;
					if ((state.backtracking == 0))
					{

						truth_valueReturn = SqlQueryFactory.CreateTruthValue(true, trueAnnotation.DataValueType, trueAnnotation.CreateExternalTypeInfo());
					}

					}
					break;
				case 2:
					// SqlQueryGrammar.g:1264:5: FALSE falseAnnotation= type_annotation
					{
					Match(input, FALSE, Follow._FALSE_in_truth_value3939); if (state.failed) return truth_valueReturn;
					PushFollow(Follow._type_annotation_in_truth_value3941);
					falseAnnotation = type_annotation();
					PopFollow();
					if (state.failed) return truth_valueReturn;
					if ((state.backtracking == 0))
					{

						truth_valueReturn = SqlQueryFactory.CreateTruthValue(false, falseAnnotation.DataValueType, falseAnnotation.CreateExternalTypeInfo());
					}

					}
					break;
				case 3:
					// SqlQueryGrammar.g:1265:5: UNKNOWN unknownAnnotation= type_annotation
					{
					Match(input, UNKNOWN, Follow._UNKNOWN_in_truth_value3949); if (state.failed) return truth_valueReturn;
					PushFollow(Follow._type_annotation_in_truth_value3951);
					unknownAnnotation = type_annotation();
					PopFollow();
					if (state.failed) return truth_valueReturn;
					if ((state.backtracking == 0))
					{

						// UNKNOWN has its own factory method, because it carries no bool value,
						// only the annotation.
						truth_valueReturn = SqlQueryFactory.CreateUnknownTruthValue(unknownAnnotation.DataValueType, unknownAnnotation.CreateExternalTypeInfo());
					}

					}
					break;

				}
			}
			catch (RecognitionException exception)
			{
				ReportError(exception);
				Recover(input, exception);
			}
			finally
			{
			}
			return truth_valueReturn;
		}

		/// <summary>
		/// Maps one built-in type keyword to a SqlDataType from the factory. DOUBLE is accepted
		/// only when PRECISION follows it.
		/// </summary>
		[GrammarRule("type_name")]
		private SqlDataType type_name()
		{
			SqlDataType type_nameReturn = null;

			try
			{
				// SqlQueryGrammar.g:1276:2: ( BIT | CHAR | VARCHAR | INT | BIGINT | FLOAT | DOUBLE PRECISION | NUMERIC | DECIMAL | DATE | TIME | DATETIME | TIMESTAMP )
				int alt29 = 13;
				try
				{
				// Every alternative starts with a distinct keyword, so one token of lookahead is
				// enough to choose. An unlisted keyword means no alternative fits.
				switch ( input.LA(1) )
				{
				case BIT:
					{
					alt29 = 1;
					}
					break;
				case CHAR:
					{
					alt29 = 2;
					}
					break;
				case VARCHAR:
					{
					alt29 = 3;
					}
					break;
				case INT:
					{
					alt29 = 4;
					}
					break;
				case BIGINT:
					{
					alt29 = 5;
					}
					break;
				case FLOAT:
					{
					alt29 = 6;
					}
					break;
				case DOUBLE:
					{
					alt29 = 7;
					}
					break;
				case NUMERIC:
					{
					alt29 = 8;
					}
					break;
				case DECIMAL:
					{
					alt29 = 9;
					}
					break;
				case DATE:
					{
					alt29 = 10;
					}
					break;
				case TIME:
					{
					alt29 = 11;
					}
					break;
				case DATETIME:
					{
					alt29 = 12;
					}
					break;
				case TIMESTAMP:
					{
					alt29 = 13;
					}
					break;
				default:
					{
						if (state.backtracking > 0) {state.failed = true; return type_nameReturn;}
						NoViableAltException nvae_d29s0 =
							new NoViableAltException("", 77, 0, input, 1);

						throw nvae_d29s0;
					}
				}

				}
				finally
				{
				}
				switch (alt29)
				{
				case 1:
					// SqlQueryGrammar.g:1277:3: BIT
					{
					Match(input, BIT, Follow._BIT_in_type_name3971); if (state.failed) return type_nameReturn;
					if ((state.backtracking == 0))
					{

						type_nameReturn = SqlQueryFactory.CreateBitType();
					}

					}
					break;
				case 2:
					// SqlQueryGrammar.g:1278:3: CHAR
					{
					Match(input, CHAR, Follow._CHAR_in_type_name3980); if (state.failed) return type_nameReturn;
					if ((state.backtracking == 0))
					{

						type_nameReturn = SqlQueryFactory.CreateCharacterType();
					}

					}
					break;
				case 3:
					// SqlQueryGrammar.g:1279:3: VARCHAR
					{
					Match(input, VARCHAR, Follow._VARCHAR_in_type_name3989); if (state.failed) return type_nameReturn;
					if ((state.backtracking == 0))
					{

						type_nameReturn = SqlQueryFactory.CreateVarcharType();
					}

					}
					break;
				case 4:
					// SqlQueryGrammar.g:1280:3: INT
					{
					Match(input, INT, Follow._INT_in_type_name3998); if (state.failed) return type_nameReturn;
					if ((state.backtracking == 0))
					{

						type_nameReturn = SqlQueryFactory.CreateIntegerType();
					}

					}
					break;
				case 5:
					// SqlQueryGrammar.g:1281:3: BIGINT
					{
					Match(input, BIGINT, Follow._BIGINT_in_type_name4007); if (state.failed) return type_nameReturn;
					if ((state.backtracking == 0))
					{

						type_nameReturn = SqlQueryFactory.CreateLongType();
					}

					}
					break;
				case 6:
					// SqlQueryGrammar.g:1282:3: FLOAT
					{
					Match(input, FLOAT, Follow._FLOAT_in_type_name4016); if (state.failed) return type_nameReturn;
					if ((state.backtracking == 0))
					{

						type_nameReturn = SqlQueryFactory.CreateFloatType();
					}

					}
					break;
				case 7:
					// SqlQueryGrammar.g:1283:3: DOUBLE PRECISION
					{
					Match(input, DOUBLE, Follow._DOUBLE_in_type_name4025); if (state.failed) return type_nameReturn;
					// If PRECISION is missing after DOUBLE, the match fails, and outside
					// speculation that becomes a reported error with a null result.
					Match(input, PRECISION, Follow._PRECISION_in_type_name4027); if (state.failed) return type_nameReturn;
					if ((state.backtracking == 0))
					{

						type_nameReturn = SqlQueryFactory.CreateDoubleType();
					}

					}
					break;
				case 8:
					// SqlQueryGrammar.g:1284:3: NUMERIC
					{
					Match(input, NUMERIC, Follow._NUMERIC_in_type_name4034); if (state.failed) return type_nameReturn;
					if ((state.backtracking == 0))
					{

						type_nameReturn = SqlQueryFactory.CreateNumericType();
					}

					}
					break;
				case 9:
					// SqlQueryGrammar.g:1285:3: DECIMAL
					{
					Match(input, DECIMAL, Follow._DECIMAL_in_type_name4043); if (state.failed) return type_nameReturn;
					if ((state.backtracking == 0))
					{

						type_nameReturn = SqlQueryFactory.CreateDecimalType();
					}

					}
					break;
				case 10:
					// SqlQueryGrammar.g:1286:3: DATE
					{
					Match(input, DATE, Follow._DATE_in_type_name4052); if (state.failed) return type_nameReturn;
					if ((state.backtracking == 0))
					{

						type_nameReturn = SqlQueryFactory.CreateDateType();
					}

					}
					break;
				case 11:
					// SqlQueryGrammar.g:1287:3: TIME
					{
					Match(input, TIME, Follow._TIME_in_type_name4061); if (state.failed) return type_nameReturn;
					if ((state.backtracking == 0))
					{

						type_nameReturn = SqlQueryFactory.CreateTimeType();
					}

					}
					break;
				case 12:
					// SqlQueryGrammar.g:1288:3: DATETIME
					{
					Match(input, DATETIME, Follow._DATETIME_in_type_name4070); if (state.failed) return type_nameReturn;
					if ((state.backtracking == 0))
					{

						type_nameReturn = SqlQueryFactory.CreateDateTimeType();
					}

					}
					break;
				case 13:
					// SqlQueryGrammar.g:1289:3: TIMESTAMP
					{
					Match(input, TIMESTAMP, Follow._TIMESTAMP_in_type_name4078); if (state.failed) return type_nameReturn;
					if ((state.backtracking == 0))
					{

						// TIMESTAMP maps to `CreateTimeSpanType`, not to the date-time factory
						// used for DATETIME.
						type_nameReturn = SqlQueryFactory.CreateTimeSpanType();
					}

					}
					break;

				}
			}
			catch (RecognitionException exception)
			{
				ReportError(exception);
				Recover(input, exception);
			}
			finally
			{
			}
			return type_nameReturn;
		}

		// $ANTLR start synpred1_SqlQuery
		private void synpred1_SqlQuery_fragment()
		{
			// SqlQueryGrammar.g:606:5: ( COUNT '(' '*' ')' )
			// SqlQueryGrammar.g:606:5: COUNT '(' '*' ')'
			{
			// Matches COUNT followed by the three tokens T__84, T__86 and T__85, with no node
			// construction. It stops at the first mismatch and leaves `state.failed` set for
			// `EvaluatePredicate` to read.
			Match(input, COUNT, Follow._COUNT_in_synpred1_SqlQuery3255); if (state.failed) return;
			Match(input, T__84, Follow._84_in_synpred1_SqlQuery3257); if (state.failed) return;
			Match(input, T__86, Follow._86_in_synpred1_SqlQuery3259); if (state.failed) return;
			Match(input, T__85, Follow._85_in_synpred1_SqlQuery3262); if (state.failed) return;
			}
		}
		// $ANTLR end synpred1_SqlQuery

		#region Synpreds

		private bool EvaluatePredicate(System.Action fragment)
		{
			// Runs a token fragment speculatively and reports whether it would match from the
			// current position, without consuming any input.
			bool result = false;
			// Raising the backtracking level makes `Match` signal failure through `state.failed`
			// instead of throwing, and turns off every node-building block guarded by backtracking
			// == 0.
			state.backtracking++;
			try
			{
				// The marked position is rewound after the attempt, so the input is restored
				// whether the fragment matched or failed.
				int start = input.Mark();
				try
				{
					fragment();
				}
				catch (RecognitionException re)
				{
					// A recognition exception escaping the fragment is written to standard error.
					// The result then still depends only on `state.failed`.
					System.Console.Error.WriteLine("impossible: " + re);
				}
				result = !state.failed;
				input.Rewind(start);
			}
			finally { }
			// The level is decremented rather than reset to zero, so a predicate evaluated inside
			// another speculative parse keeps the outer level intact.
			state.backtracking--;
			// The failure flag is cleared so the caller's real parse starts without a leftover
			// failure from the trial.
			state.failed = false;
			return result;
		}

		#endregion Synpreds

		/// <summary>
		/// Starts parsing at the query rule and returns the node it produces.
		/// </summary>
		public SqlQuery Parse()
		{
			return query();
		}
	}
}
