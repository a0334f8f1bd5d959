namespace Elteno.Dxp.Data.Access.Query
{
  #region Using directives

  using System;
  using System.CodeDom.Compiler;
  using System.Collections.Generic;
  using System.Globalization;
  using Elteno.Dxp.Internal;
  using Antlr.Runtime;
  using Antlr.Runtime.Tree;

    #region Custom actions

    #endregion Custom actions
  #endregion Using directives

  /// <summary>
  /// Parser for the (implementation specific) SQL query. 
  /// This is a combined parser and lexer.
  /// </summary>
  [GeneratedCode("ANTLR", "3.5.1")]
  [DoNotUseOutsideAssembly]
  internal partial class SqlQueryParser : Parser
  {
    #region Constants	
    #region Generated code

    #region Constants
    public const int EOF = -1;
    public const int ALL = 4;
    public const int AND = 5;
    public const int AS = 6;
    public const int ASC = 7;
    public const int AVG = 8;
    public const int BETWEEN = 9;
    public const int BIGINT = 10;
    public const int BIT = 11;
    public const int BY = 12;
    public const int CASE = 13;
    public const int CAST = 14;
    public const int CHAR = 15;
    public const int COALESCE = 16;
    public const int CORRESPONDING = 17;
    public const int COUNT = 18;
    public const int CROSS = 19;
    public const int DATE = 20;
    public const int DATETIME = 21;
    public const int DECIMAL = 22;
    public const int DEFAULT = 23;
    public const int DESC = 24;
    public const int DIGIT = 25;
    public const int DISTINCT = 26;
    public const int DOUBLE = 27;
    public const int ELSE = 28;
    public const int END = 29;
    public const int ESCAPE = 30;
    public const int EXPONENT = 31;
    public const int FALSE = 32;
    public const int FIRST = 33;
    public const int FLOAT = 34;
    public const int FLOAT_LITERAL = 35;
    public const int FOR = 36;
    public const int FROM = 37;
    public const int FULL = 38;
    public const int GROUP_BY = 39;
    public const int HAVING = 40;
    public const int HEX_DIGIT = 41;
    public const int ID = 42;
    public const int IN = 43;
    public const int INNER = 44;
    public const int INT = 45;
    public const int INT_LITERAL = 46;
    public const int IS = 47;
    public const int JOIN = 48;
    public const int LAST = 49;
    public const int LEFT = 50;
    public const int LETTER = 51;
    public const int LIKE = 52;
    public const int LONG_LITERAL = 53;
    public const int MAX = 54;
    public const int MIN = 55;
    public const int NOT = 56;
    public const int NULL = 57;
    public const int NULLIF = 58;
    public const int NUMERIC = 59;
    public const int ON = 60;
    public const int OR = 61;
    public const int ORDER = 62;
    public const int OUTER = 63;
    public const int PRECISION = 64;
    public const int RIGHT = 65;
    public const int SELECT = 66;
    public const int SQLTYPE = 67;
    public const int STRING_LITERAL = 68;
    public const int SUM = 69;
    public const int THEN = 70;
    public const int TIME = 71;
    public const int TIMESTAMP = 72;
    public const int TOP = 73;
    public const int TRUE = 74;
    public const int UNION = 75;
    public const int UNIQUECONCAT = 76;
    public const int UNKNOWN = 77;
    public const int UNPIVOT = 78;
    public const int VARCHAR = 79;
    public const int WHEN = 80;
    public const int WHERE = 81;
    public const int WS = 82;
    public const int T__83 = 83;
    public const int T__84 = 84;
    public const int T__85 = 85;
    public const int T__86 = 86;
    public const int T__87 = 87;
    public const int T__88 = 88;
    public const int T__89 = 89;
    public const int T__90 = 90;
    public const int T__91 = 91;
    public const int T__92 = 92;
    public const int T__93 = 93;
    public const int T__94 = 94;
    public const int T__95 = 95;
    public const int T__96 = 96;
    public const int T__97 = 97;
    public const int T__98 = 98;
    public const int T__99 = 99;
    public const int T__100 = 100;
    #endregion Constants
    #endregion Generated code
    #endregion Constants

    #region Constructors
    #region Generated code
    public SqlQueryParser(ITokenStream input)
      : this(input, new RecognizerSharedState())
    {
    }

    public SqlQueryParser(ITokenStream input, RecognizerSharedState state)
      : base(input, state)
    {
    }
    #endregion Generated code

    #region Regular constructors
    public override string[] TokenNames
    {
      get { return tokenNames; }
    }

    public override string GrammarFileName
    {
      get { return "SqlQuery.g"; }
    }

    public override void ReportError(RecognitionException e)
    {
      throw e;
    }

    #endregion Regular constructors
    #endregion Constructors
  
    #region Members
    #region Generated code
    // $ANTLR start "query"
    // Antlr.g:111:1: query returns [SqlQuery value] : query_specification ;
    [GrammarRule("query")]
    private SqlQuery query()
    {
      SqlQuery value = null;

      SqlQuery query_specification1 = default(SqlQuery);

      
      try
      {
        // Antlr.g:112:3: ( query_specification )
        // Antlr.g:112:5: query_specification
        {
          PushFollow(Follow._query_specification_in_query1045);
          query_specification1 = query_specification();
          PopFollow();
          if (state.failed) return value;
          if (state.backtracking == 0)
          {
            value = query_specification1;
          }

        }
      }
      catch (RecognitionException re) {
        ReportError(re);
        Recover(input, re);
      }
      finally
      {
      }
      return value;

    }
    // $ANTLR end "query"

    // $ANTLR start "query_specification"
    // Antlr.g:115:1: query_specification returns [SqlQuery value] : 'SELECT' ( set_quantifier )? ( top_clause )? select_list from_clause ( where_clause )? ( group_by_clause )? ( having_clause )? ( order_by_clause )? ;
    [GrammarRule("query_specification")]
    private SqlQuery query_specification()
    {
      SqlQuery value = null;

      SqlQueryParser.BoolWrapper set_quantifier2 = default(SqlQueryParser.BoolWrapper);

      int? top_clause3 = default(int?);

      IList<SqlColumnReference> select_list4 = default(IList<SqlColumnReference>);

      SqlFromClause from_clause5 = default(SqlFromClause);

      SqlWhereClause where_clause6 = null;

      SqlGroupByClause group_by_clause7 = null;

      SqlHavingClause having_clause8 = null;

      SqlOrderByClause order_by_clause9 = null;

      
      try
      {
        // Antlr.g:116:3: ( 'SELECT' ( set_quantifier )? ( top_clause )? select_list from_clause ( where_clause )? ( group_by_clause )? ( having_clause )? ( order_by_clause )? )
        // Antlr.g:116:5: 'SELECT' ( set_quantifier )? ( top_clause )? select_list from_clause ( where_clause )? ( group_by_clause )? ( having_clause )? ( order_by_clause )?
        {
          Match(input, SELECT, Follow._SELECT_in_query_specification1062); if (state.failed) return value;
          // Antlr.g:116:14: ( set_quantifier )?
          int alt1 = 2;
          try
          {
            try {
              int LA1_0 = input.LA(1);

              if (LA1_0 == ALL || LA1_0 == DISTINCT)
              {
                alt1 = 1;
              }


            } finally {
            }
            switch (alt1)
            {
              case 1 :
              {
                PushFollow(Follow._set_quantifier_in_query_specification1069);
                set_quantifier2 = set_quantifier();
                PopFollow();
                if (state.failed) return value;
              }
              break;

            }            
          }
          finally {
          }
          // Antlr.g:116:31: ( top_clause )?
          int alt2 = 2;
          try
          {
            try {
              int LA2_0 = input.LA(1);

              if (LA2_0 == TOP)
              {
                alt2 = 1;
              }
            } finally {
            }
            switch (alt2)
            {
              case 1 :
              {
                PushFollow(Follow._top_clause_in_query_specification1078);
                top_clause3 = top_clause();
                PopFollow();
                if (state.failed) return value;
              }
              break;

            }
            
          }
          finally {
          }

          PushFollow(Follow._select_list_in_query_specification1082);
          select_list4 = select_list();
          PopFollow();
          if (state.failed) return value;
          PushFollow(Follow._from_clause_in_query_specification1084);
          from_clause5 = from_clause();
          PopFollow();
          if (state.failed) return value;
          // Antlr.g:116:84: ( where_clause )?
          int alt3 = 2;
          try
          {
            try
            {
              int LA3_0 = input.LA(1);

              if (LA3_0 == WHERE)
              {
                alt3 = 1;
              }
            } finally {
              }
            switch (alt3)
            {
              case 1 :
              {
                PushFollow(Follow._where_clause_in_query_specification1090);
                where_clause6 = where_clause();
                PopFollow();
                if (state.failed) return value;
              }
              break;

            }
            
          }
          finally {
          }

          // Antlr.g:116:100: ( group_by_clause )?
          int alt4 = 2;
          try
          {
            try
            {
              int LA4_0 = input.LA(1);

              if (LA4_0 == GROUP_BY)
              {
                alt4 = 1;
              }
            } finally {
              }
            switch (alt4)
            {
              case 1 :
              {
                PushFollow(Follow._group_by_clause_in_query_specification1097);
                group_by_clause7 = group_by_clause();
                PopFollow();
                if (state.failed) return value;
              }
              break;

            }
            
          }
          finally {
          }

          // Antlr.g:116:117: ( having_clause )?
          int alt5 = 2;
          try
          {
            try
            {
              int LA5_0 = input.LA(1);

              if (LA5_0 == HAVING)
              {
                alt5 = 1;
              }
            } finally {
            }
            switch (alt5)
            {
              case 1 :
              {
                PushFollow(Follow._having_clause_in_query_specification1104);
                having_clause8 = having_clause();
                PopFollow();
                if (state.failed) return value;
              }
              break;

            }
            
          }
          finally {
          }

          // Antlr.g:116:133: ( order_by_clause )?
          int alt6 = 2;
          try
          {
            try
            {
              int LA6_0 = input.LA(1);

              if (LA6_0 == ORDER)
              {
                alt6 = 1;
              }
            } finally {
              }
            switch (alt6)
            {
              case 1 :
              {
                PushFollow(Follow._order_by_clause_in_query_specification1111);
                order_by_clause9 = order_by_clause();
                PopFollow();
                if (state.failed) return value;
              }
              break;

            }
            
          }
          finally {
          }

          if (state.backtracking == 0)
          {
            value = SqlQueryFactory.CreateQuery(SqlQueryFactory.CreateSelectClause(select_list4, set_quantifier2 != null && set_quantifier2.Value, top_clause3 == null ? null : top_clause3), from_clause5, where_clause6 == null ? null : where_clause6, group_by_clause7 == null ? null : group_by_clause7, having_clause8 == null ? null : having_clause8, order_by_clause9 == null ? null : order_by_clause9, null);
          }

        }

      }
      catch (RecognitionException re) {
        ReportError(re);
        Recover(input, re);
      }
      finally
      {
      }
      return value;
      }
    // $ANTLR end "query_specification"

    // $ANTLR start "top_clause"
    // Antlr.g:118:1: top_clause returns [int? value] : 'TOP' '(' INT_LITERAL ')' ;
    [GrammarRule("top_clause")]
    private int? top_clause()
    {
      int? value = default(int?);

      IToken INT_LITERAL10 = null;

      
      try
      {
        // Antlr.g:119:3: ( 'TOP' '(' INT_LITERAL ')' )
        // Antlr.g:119:5: 'TOP' '(' INT_LITERAL ')'
        {
          Match(input, TOP, Follow._TOP_in_top_clause1132); if (state.failed) return value;
          Match(input, T__84, Follow._84_in_top_clause1134); if (state.failed) return value;
          INT_LITERAL10 = (IToken)Match(input, INT_LITERAL, Follow._INT_LITERAL_in_top_clause1136); if (state.failed) return value;
          Match(input, T__85, Follow._85_in_top_clause1138); if (state.failed) return value;
          if (state.backtracking == 0)
          {
            value = ParseInteger((INT_LITERAL10 != null ? INT_LITERAL10.Text : default(string)));
          }

        }

      }
      catch (RecognitionException re) {
        ReportError(re);
        Recover(input, re);
      }
      finally
      {
      }
      return value;
      }
    // $ANTLR end "top_clause"

    // $ANTLR start "select_list"
    // Antlr.g:120:1: select_list returns [IList<SqlColumnReference> value] : ( '*' | column_reference_list );
    [GrammarRule("select_list")]
    private IList<SqlColumnReference> select_list()
    {
      IList<SqlColumnReference> value = null;

      IList<SqlColumnReference> column_reference_list11 = default(IList<SqlColumnReference>);

      
      try
      {
        // Antlr.g:121:3: ( '*' | column_reference_list )
        int alt7 = 2;
        try
        {
          try {
            int LA7_0 = input.LA(1);

            if (LA7_0 == T__86)
            {
              alt7 = 1;
            }
            else if (LA7_0 == AVG || (LA7_0 >= CASE && LA7_0 <= CAST) || LA7_0 == COALESCE || LA7_0 == COUNT || LA7_0 == DEFAULT || (LA7_0 >= FALSE && LA7_0 <= FIRST) || LA7_0 == FLOAT_LITERAL || LA7_0 == ID || LA7_0 == INT_LITERAL || LA7_0 == LAST || (LA7_0 >= LONG_LITERAL && LA7_0 <= NULL) || (LA7_0 >= STRING_LITERAL && LA7_0 <= SUM) || LA7_0 == TRUE || (LA7_0 >= UNIQUECONCAT && LA7_0 <= UNKNOWN) || LA7_0 == T__84 || LA7_0 == T__89)
            {
              alt7 = 2;
            }
            else
            {
              if (state.backtracking > 0)
              {
                state.failed = true;
                return value;
              }
              NoViableAltException nvae = new NoViableAltException("", 7, 0, input);

              throw nvae;
            }
          } finally {
          }
          switch (alt7)
          {
            case 1 :
            {
              Match(input, T__86, Follow._86_in_select_list1155); if (state.failed) return value;
              if (state.backtracking == 0)
              {
                value = null;
              }

            }
            break;
            case 2 :
            {
              PushFollow(Follow._column_reference_list_in_select_list1165);
              column_reference_list11 = column_reference_list();
              PopFollow();
              if (state.failed) return value;
              if (state.backtracking == 0)
              {
                value = column_reference_list11;
              }

            }
            break;

          }
          
        }
        finally {
        }
      }
      catch (RecognitionException re) {
        ReportError(re);
        Recover(input, re);
      }
      finally
      {
      }
      return value;}
    // $ANTLR end "select_list"

    // $ANTLR start "from_clause"
    // Antlr.g:123:1: from_clause returns [SqlFromClause value] : 'FROM' table_reference ;
    [GrammarRule("from_clause")]
    private SqlFromClause from_clause()
    {
      SqlFromClause value = null;

      SqlTableReference table_reference12 = default(SqlTableReference);

      
      try
      {
        // Antlr.g:124:3: ( 'FROM' table_reference )
        // Antlr.g:124:5: 'FROM' table_reference
        {
          Match(input, FROM, Follow._FROM_in_from_clause1183); if (state.failed) return value;
          PushFollow(Follow._table_reference_in_from_clause1185);
          table_reference12 = table_reference();
          PopFollow();
          if (state.failed) return value;
          if (state.backtracking == 0)
          {
            value = SqlQueryFactory.CreateFromClause(table_reference12);
          }

        }

      }
      catch (RecognitionException re) {
        ReportError(re);
        Recover(input, re);
      }
      finally
      {
      }
      return value;}
    // $ANTLR end "from_clause"

    // $ANTLR start "where_clause"
    // Antlr.g:126:1: where_clause returns [SqlWhereClause value] : 'WHERE' expression ;
    [GrammarRule("where_clause")]
    private SqlWhereClause where_clause()
    {
      SqlWhereClause value = null;

      SqlExpression expression13 = default(SqlExpression);

      
      try
      {
        // Antlr.g:127:3: ( 'WHERE' expression )
        // Antlr.g:127:5: 'WHERE' expression
        {
          Match(input, WHERE, Follow._WHERE_in_where_clause1204); if (state.failed) return value;
          PushFollow(Follow._expression_in_where_clause1206);
          expression13 = expression();
          PopFollow();
          if (state.failed) return value;
          if (state.backtracking == 0)
          {
            value = SqlQueryFactory.CreateWhereClause(expression13);
          }

        }

      }
      catch (RecognitionException re) {
        ReportError(re);
        Recover(input, re);
      }
      finally {
      }
      return value;}
    // $ANTLR end "where_clause"

    // $ANTLR start "having_clause"
    // Antlr.g:129:1: having_clause returns [SqlHavingClause value] : 'HAVING' expression ;
    [GrammarRule("having_clause")]
    private SqlHavingClause having_clause()
    {
      SqlHavingClause value = null;

      SqlExpression expression14 = default(SqlExpression);

      
      try
      {
        // Antlr.g:130:3: ( 'HAVING' expression )
        // Antlr.g:130:5: 'HAVING' expression
        {
          Match(input, HAVING, Follow._HAVING_in_having_clause1224); if (state.failed) return value;
          PushFollow(Follow._expression_in_having_clause1226);
          expression14 = expression();
          PopFollow();
          if (state.failed) return value;
          if (state.backtracking == 0)
          {
            value = SqlQueryFactory.CreateHavingClause(expression14);
          }

        }

      }
      catch (RecognitionException re) {
        ReportError(re);
        Recover(input, re);
      }
      finally
      {
        }
      return value;}
    // $ANTLR end "having_clause"

        
    // $ANTLR start "order_by_clause"
    // Antlr.g:132:1: order_by_clause returns [SqlOrderByClause value] : 'ORDER' 'BY' x= order_by_spec ( ',' y= order_by_spec )* ;
    [GrammarRule("order_by_clause")]
    private SqlOrderByClause order_by_clause()
    {
      SqlOrderByClause value = null;

      SqlOrderBySpecification x = default(SqlOrderBySpecification);

      SqlOrderBySpecification y = default(SqlOrderBySpecification);

      
      List<SqlOrderBySpecification> children = new List<SqlOrderBySpecification>();try
      {
        // Antlr.g:133:3: ( 'ORDER' 'BY' x= order_by_spec ( ',' y= order_by_spec )* )
        // Antlr.g:133:5: 'ORDER' 'BY' x= order_by_spec ( ',' y= order_by_spec )*
        {
          Match(input, ORDER, Follow._ORDER_in_order_by_clause1257); if (state.failed) return value;
          Match(input, BY, Follow._BY_in_order_by_clause1259); if (state.failed) return value;
          PushFollow(Follow._order_by_spec_in_order_by_clause1265);
          x = order_by_spec();
          PopFollow();
          if (state.failed) return value;
          if (state.backtracking == 0)
          {
            children.Add(x);
          }

          // Antlr.g:133:35: ( ',' y= order_by_spec )*
          try
          {
            try
            {
              while (true)
              {
                int alt8 = 2;
                try {
                  int LA8_0 = input.LA(1);

                  if (LA8_0 == T__88)
                  {
                    alt8 = 1;
                  }

                } finally {
                  }
                switch (alt8)
                {
                  case 1 :
                  {
                    Match(input, T__88, Follow._88_in_order_by_clause1271); if (state.failed) return value;
                    PushFollow(Follow._order_by_spec_in_order_by_clause1277);
                    y = order_by_spec();
                    PopFollow();
                    if (state.failed) return value;
                    if (state.backtracking == 0)
                    {
                      children.Add(y);
                    }

                  }
                  break;

                  default:
                    goto loop8_break;
                }
              }
              loop8_break: ;
              
            }
            finally {
              }
          }
          finally {
          }
          if (state.backtracking == 0)
          {
            value = SqlQueryFactory.CreateOrderByClause(children);
          }

        }

      }
      catch (RecognitionException re) {
        ReportError(re);
        Recover(input, re);
      }
      finally
      {
        }
      return value;}
    // $ANTLR end "order_by_clause"

    // $ANTLR start "order_by_spec"
    // Antlr.g:134:1: order_by_spec returns [SqlOrderBySpecification value] : ID ( ASC | DESC )? ;
    [GrammarRule("order_by_spec")]
    private SqlOrderBySpecification order_by_spec()
    {
      SqlOrderBySpecification value = null;

      IToken ID15 = null;
      IToken DESC16 = null;

      
      try
      {
        // Antlr.g:135:3: ( ID ( ASC | DESC )? )
        // Antlr.g:135:5: ID ( ASC | DESC )?
        {
          ID15 = (IToken)Match(input, ID, Follow._ID_in_order_by_spec1297); if (state.failed) return value;
          // Antlr.g:135:9: ( ASC | DESC )?
          int alt9 = 3;
          try
          {
            try
            {
              int LA9_0 = input.LA(1);

              if (LA9_0 == ASC)
              {
                alt9 = 1;
              }
              else if (LA9_0 == DESC)
              {
                alt9 = 2;
              }
            }
            finally {
            }
            switch (alt9)
            {
              case 1 :
              {
                Match(input, ASC, Follow._ASC_in_order_by_spec1300); if (state.failed) return value;
              }

              break;
              case 2 :
              {
                DESC16 = (IToken)Match(input, DESC, Follow._DESC_in_order_by_spec1308); if (state.failed) return value;
              }

              break;

            }           
          }
          finally {
          }

          if (state.backtracking == 0)
          {
            value = SqlQueryFactory.CreateOrderBySpecification(UnescapeIdentifier((ID15 != null ? ID15.Text : default(string))), DESC16 == null ? SqlOrderBySpecification.SortOrdering.Ascending : SqlOrderBySpecification.SortOrdering.Descending);
          }

        }

      }
      catch (RecognitionException re) {
        ReportError(re);
        Recover(input, re);
      }
      finally
      {
        }
      return value;}
    // $ANTLR end "order_by_spec"

    // $ANTLR start "group_by_clause"
    // Antlr.g:137:1: group_by_clause returns [SqlGroupByClause value] : 'GROUP BY' column_reference_list ;
    [GrammarRule("group_by_clause")]
    private SqlGroupByClause group_by_clause()
    {
      SqlGroupByClause value = null;

      IList<SqlColumnReference> column_reference_list17 = default(IList<SqlColumnReference>);

      
      try
      {
        // Antlr.g:138:3: ( 'GROUP BY' column_reference_list )
        // Antlr.g:138:5: 'GROUP BY' column_reference_list
        {
          Match(input, GROUP_BY, Follow._GROUP_BY_in_group_by_clause1329); if (state.failed) return value;
          PushFollow(Follow._column_reference_list_in_group_by_clause1331);
          column_reference_list17 = column_reference_list();
          PopFollow();
          if (state.failed) return value;
          if (state.backtracking == 0)
          {
            value = SqlQueryFactory.CreateGroupByClause(column_reference_list17);
          }

        }

      }
      catch (RecognitionException re) {
        ReportError(re);
        Recover(input, re);
      }
      finally
      {
        }
      return value;}
    // $ANTLR end "group_by_clause"

    // $ANTLR start "column_reference_list"
    // Antlr.g:140:1: column_reference_list returns [IList<SqlColumnReference> value] : x= column_reference ( ',' y= column_reference )* ;
    [GrammarRule("column_reference_list")]
    private IList<SqlColumnReference> column_reference_list()
    {
      IList<SqlColumnReference> value = null;

      SqlColumnReference x = default(SqlColumnReference);

      SqlColumnReference y = default(SqlColumnReference);

      
      List<SqlColumnReference> references = new List<SqlColumnReference>();try
      {
        // Antlr.g:141:3: (x= column_reference ( ',' y= column_reference )* )
        // Antlr.g:141:5: x= column_reference ( ',' y= column_reference )*
        {
          PushFollow(Follow._column_reference_in_column_reference_list1364);
          x = column_reference();
          PopFollow();
          if (state.failed) return value;
          if (state.backtracking == 0)
          {
            references.Add(x);
          }

          // Antlr.g:141:34: ( ',' y= column_reference )*
          try
          {
            try
            {
              while (true)
              {
                int alt10 = 2;
                try {
                  int LA10_0 = input.LA(1);

                  if (LA10_0 == T__88)
                  {
                    alt10 = 1;
                  }

                } finally {
                  }
                switch (alt10)
                {
                  case 1 :
                  {
                    Match(input, T__88, Follow._88_in_column_reference_list1369); if (state.failed) return value;
                    PushFollow(Follow._column_reference_in_column_reference_list1375);
                    y = column_reference();
                    PopFollow();
                    if (state.failed) return value;
                    if (state.backtracking == 0)
                    {
                      references.Add(y);
                    }

                  }
                  break;

                  default:
                    goto loop10_break;
                }
              }
              loop10_break: ;
              
            }
            finally {
              }
          }
          finally {
          }
          if (state.backtracking == 0)
          {
            value = references;
          }

        }

      }
      catch (RecognitionException re) {
        ReportError(re);
        Recover(input, re);
      }
      finally {
      }
      return value;}
    // $ANTLR end "column_reference_list"

    // $ANTLR start "column_reference"
    // Antlr.g:143:1: column_reference returns [SqlColumnReference value] : expression ( as_clause )? ;
    [GrammarRule("column_reference")]
    private SqlColumnReference column_reference()
    {
      SqlColumnReference value = null;

      string as_clause18 = default(string);

      SqlExpression expression19 = default(SqlExpression);

      
      try
      {
        // Antlr.g:144:3: ( expression ( as_clause )? )
        // Antlr.g:144:5: expression ( as_clause )?
        {
          PushFollow(Follow._expression_in_column_reference1396);
          expression19 = expression();
          PopFollow();
          if (state.failed) return value;
          // Antlr.g:144:16: ( as_clause )?
          int alt11 = 2;
          try
          {
            try {
              int LA11_0 = input.LA(1);

              if (LA11_0 == AS)
              {
                alt11 = 1;
              }

            } finally {
            }
            switch (alt11)
            {
              case 1:
              {
                PushFollow(Follow._as_clause_in_column_reference1402);
                as_clause18 = as_clause();
                PopFollow();
                if (state.failed) return value;
              }
              break;

            }
            
          }
          finally {
          }

          if (state.backtracking == 0)
          {
            value = as_clause18 == null ? SqlQueryFactory.CreateColumnReference(expression19) : SqlQueryFactory.CreateAliasColumnReference(expression19, as_clause18);
          }

        }

      }
      catch (RecognitionException re) {
        ReportError(re);
        Recover(input, re);
      }
      finally
      {
        }
      return value;}
    // $ANTLR end "column_reference" 

    // $ANTLR start "as_clause"
    // Antlr.g:145:1: as_clause returns [string value] : 'AS' ID ;
    [GrammarRule("as_clause")]
    private string as_clause()
    {
      string value = null;

      IToken ID20 = null;

      
      try
      {
        // Antlr.g:146:3: ( 'AS' ID )
        // Antlr.g:146:5: 'AS' ID
        {
          Match(input, AS, Follow._AS_in_as_clause1420); if (state.failed) return value;
          ID20 = (IToken)Match(input, ID, Follow._ID_in_as_clause1422); if (state.failed) return value;
          if (state.backtracking == 0)
          {
            value = UnescapeIdentifier((ID20 != null ? ID20.Text : default(string)));
          }

        }

      }
      catch (RecognitionException re) {
        ReportError(re);
        Recover(input, re);
      }
      finally
      {
        }
      return value;}
    // $ANTLR end "as_clause"

    #region Leftnavigation

    // $ANTLR start "table_reference"
    // Antlr.g:147:1: table_reference returns [SqlTableReference value] : left= table_reference_pivot ( qualified_join[value] )* ;
    [GrammarRule("table_reference")]
    private SqlTableReference table_reference()
    {
      SqlTableReference value = null;

      SqlTableReference left = default(SqlTableReference);

      SqlJoinOperation qualified_join21 = null;

      
      try
      {
        // Antlr.g:149:3: (left= table_reference_pivot ( qualified_join[value] )* )
        // Antlr.g:149:5: left= table_reference_pivot ( qualified_join[value] )*
        {
          PushFollow(Follow._table_reference_pivot_in_table_reference1444);
          left = table_reference_pivot();
          PopFollow();
          if (state.failed) return value;
          if (state.backtracking == 0)
          {
            value = left;
          }

          // Antlr.g:150:11: ( qualified_join[value] )*
          try
          {
            try
            {
              while (true)
              {
                int alt12 = 2;
                try {
                  switch (input.LA(1))
                  {
                    case INNER:
                      alt12 = 1;
                      break;
                    case FULL:
                      alt12 = 1;
                      break;
                    case CROSS:
                      alt12 = 1;
                      break;
                    case LEFT:
                      alt12 = 1;
                      break;
                    case RIGHT:
                      alt12 = 1;
                      break;
                    case JOIN:
                      alt12 = 1;
                      break;
                  }
                  
                } finally {
                  }
                switch (alt12)
                {
                  case 1 :
                  {
                    PushFollow(Follow._qualified_join_in_table_reference1460);
                    qualified_join21 = qualified_join(value);
                    PopFollow();
                    if (state.failed) return value;
                    if (state.backtracking == 0)
                    {
                      value = qualified_join21;
                    }

                  }
                  break;

                  default:
                    goto loop12_break;
                }
              }
              loop12_break: ;
              
            }
            finally {
            }
          }
          finally {
          }
        }

      }
      catch (RecognitionException re) {
        ReportError(re);
        Recover(input, re);
      }
      finally {
      }
      return value;}
    #endregion Leftnavigation

    #endregion Generated code

    #region Helper methods
        private static string UnescapeIdentifier(string identifier)
    {
      if (identifier.StartsWith("[", StringComparison.Ordinal))
      {
        return identifier.Substring(1, identifier.Length - 2).Replace("]]", "]");
      }

      if (identifier.StartsWith("\"", StringComparison.Ordinal))
      {
        return identifier.Substring(1, identifier.Length - 2).Replace("\"\"", "\"");
      }

      return identifier;
    }

    private static DataValueType ToDataValueType(string typeName)
    {
      try
      {
        return DataValueType.FromTypeName(typeName);
      }
      catch (ArgumentException argumentException)
      {
        throw new RecognitionException(argumentException.Message);
      }
    }

    private static DataColumnSchema CreateDataColumnSchema(string tableName, string columnName, TypeAnnotation typeAnnotation)
    {
      if (string.IsNullOrWhiteSpace(typeAnnotation.ExternalType))
      {
        return null;
      }

      var customAttributes = new Dictionary<string, string> {{"ExternalDataType", typeAnnotation.ExternalType}};
                                
      string label;
      string name;

      if (columnName.StartsWith("[", StringComparison.Ordinal))
      {
        label = columnName.Substring(1, columnName.Length - 2).Replace("]]", "]");
        name = columnName;
      }
      else if (columnName.StartsWith("\"", StringComparison.Ordinal))
      {
        label = columnName.Substring(1, columnName.Length - 2).Replace("\"\"", "\"");
        name = columnName;
      }
      else
      {
        label = columnName;
        name = "[" + columnName.Replace("]", "]]") + "]";
      }


      string tableLabel;
      string tableName2;
      if (tableName.StartsWith("[", StringComparison.Ordinal))
      {
        tableLabel = tableName.Substring(1, tableName.Length - 2).Replace("]]", "]");
        tableName2 = tableName;
      }
      else if (tableName.StartsWith("\"", StringComparison.Ordinal))
      {
        tableLabel = tableName.Substring(1, tableName.Length - 2).Replace("\"\"", "\"");
        tableName2 = tableName;
      }
      else
      {
        tableLabel = tableName;
        tableName2 = "[" + tableName.Replace("]", "]]") + "]";
      }

      var builder = new MutableDataColumnSchema(name, typeAnnotation.DataValueType)
      { 
        UniqueDisplayName = tableName2 + "." + name, 
        Caption = label, 
        DisplayName = label + "@" + tableLabel
      };
      foreach (var c in customAttributes)
      {
        builder.Attributes.Add(c.Key, c.Value);
      }

      return builder.AsImmutable();

    }

    private static string ParseStringLiteral(string stringLiteral)
    {
      if (!stringLiteral.StartsWith("'", StringComparison.Ordinal) ||
          !stringLiteral.EndsWith("'", StringComparison.Ordinal))
      {
        throw new ArgumentException("String literals are assumed to start and end with a single quote (')");
      }

      return stringLiteral.Substring(1, stringLiteral.Length - 2).Replace("''", "'");
    }

    private int ParseInteger(string image)
    {
      try
      {
        return int.Parse(image, CultureInfo.InvariantCulture);
      }
      catch (OverflowException)
      {
        throw new NumberOverflowException(TokenStream);
      }
    }

    private long ParseLong(string image)
    {
      try
      {
        return long.Parse(image.Replace("l", string.Empty).Replace("L", string.Empty), CultureInfo.InvariantCulture);
      }
      catch (OverflowException)
      {
        throw new NumberOverflowException(TokenStream);
      }
    }

    private double ParseFloat(string image)
    {
      try
      {
        return double.Parse(image, CultureInfo.InvariantCulture.NumberFormat);
      }
      catch (OverflowException)
      {
        throw new NumberOverflowException(TokenStream);
      }
    }
    #endregion
    #endregion Members
  }
}
