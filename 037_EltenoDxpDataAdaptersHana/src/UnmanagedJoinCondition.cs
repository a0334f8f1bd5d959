/*
 * Parses a join-condition string into a flat set of column pairs. The Tokenizer produces one token
 * at a time, and the recursive-descent methods consume those tokens. Each rule that succeeds
 * pushes exactly one node onto the shared stack, a QualifiedIdentifier, SimpleAssociation or
 * AssociationsSet, and its caller pops that node. Relations joined by AND, including those inside
 * parentheses, are merged into a single AssociationsSet. Empty or whitespace-only input gives an
 * empty set, while a bare path, a chained or grouped comparison, an unrecognised $ keyword or
 * leftover text makes TryParse return false.
 */
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.Hana
{
  /// <summary>
  /// Tiny recursive descent parser for Associations.joinCondition which are created by generateAssociationsXmlForMeasures()
  /// Supports parsing of $source and $target tokens.
  /// Missing from the parser is $test and $access.
  /// </summary>
  internal sealed class UnmanagedJoinCondition
  {
    /// <summary>
    /// Holds the only read position; rules inspect CurrentToken and call Advance only once they
    /// have consumed that token.
    /// </summary>
    private readonly Tokenizer tokenizer;
    /// <summary>
    /// Carries parse results between rules; after a failed parse its contents are left as they were
    /// and are not used again.
    /// </summary>
    private readonly Stack<object> stack = new Stack<object>();

    /// <summary>
    /// Instances are single-use because the tokenizer only moves forward, so parsing always goes
    /// through TryParse.
    /// </summary>
    private UnmanagedJoinCondition(string joinCondition)
    {
      this.tokenizer = new Tokenizer(joinCondition);
    }

    /// <summary>
    /// Succeeds only if the whole text is consumed; for example "$source.A = $target.B )" parses
    /// the relation, then fails at IsEndOfText because of the stray parenthesis, and result is set
    /// to null.
    /// </summary>
    internal static bool TryParse(string joinCondition, out AssociationsSet result)
    {
      var parser = new UnmanagedJoinCondition(joinCondition);

      if (!parser.TryParseJoinCondition()
            || !parser.IsEndOfText())
      {
        result = null;
        return false;
      }

      // On success the stack top is the node pushed by the top-level rule.
      var tmp = parser.stack.Pop();

      if (tmp is SimpleAssociation a)
      {
        result = new AssociationsSet(new List<SimpleAssociation>() { a });
        return true;
      }

      var b = tmp as AssociationsSet;
      if (b != null)
      {
        result = b;
        return true;
      }

      result = null;
      return false;
    }

    /// <summary>
    /// Right-recursive: after the first relation, an AND makes it parse the rest as a complete join
    /// condition and merge that result's components, so "a=b AND c=d AND e=f" ends as one set of
    /// three pairs rather than nested sets.
    /// </summary>
    private bool TryParseJoinCondition()
    {
      // joinCondition ::= relationExpression (AND relationExprssion)*

      if (!this.TryParseRelationExpression())
        return false;

      var associations = new List<SimpleAssociation>();

      {
        // A lone QualifiedIdentifier here, as with the input "$source.A", is not a relation and
        // falls to the else branch, failing the parse.
        var tmp = this.stack.Pop();

        if (tmp is SimpleAssociation a)
          associations.Add(a);
        else if (tmp is AssociationsSet b)
          associations.AddRange(b.Components);
        else
          return false;
      }

      if (this.tokenizer.CurrentToken.Type == Token.TokenType.And)
      {
        this.tokenizer.Advance();

        // A trailing AND with nothing after it is rejected here, so it never reaches the EndOfText
        // case that would otherwise yield an empty set.
        if (this.IsEndOfText()
             || !this.TryParseJoinCondition())
          return false;

        var tmp = this.stack.Pop();

        if (tmp is SimpleAssociation a)
          associations.Add(a);
        else if (tmp is AssociationsSet b)
          associations.AddRange(b.Components);
        else
          return false;
      }

      this.stack.Push(new AssociationsSet(associations));

      return true;
    }

    /// <summary>
    /// The right side is parsed by recursion, so "a = b = c" first builds the pair (b, c); that
    /// pair then fails the QualifiedIdentifier cast below and the chain is rejected.
    /// </summary>
    private bool TryParseRelationExpression()
    {
      // relationExpression ::= (primaryExpression EQUALS primaryExpression) | primaryExpression

      if (!this.TryParsePrimaryExpression())
        return false;

      if (this.tokenizer.CurrentToken.Type == Token.TokenType.Equals)
      {
        this.tokenizer.Advance();

        if (!this.TryParseRelationExpression())
          return false;

        // The right operand was pushed last, so it is popped first; a parenthesised group on
        // either side is an AssociationsSet, fails the cast and rejects the comparison.
        QualifiedIdentifier rightTable;
        QualifiedIdentifier leftTable = (rightTable = this.stack.Pop() as QualifiedIdentifier) != null
                                          && (leftTable = this.stack.Pop() as QualifiedIdentifier) != null
                                          ? leftTable
                                          : null;

        if (leftTable == null
             || rightTable == null)
          return false;

        this.stack.Push(new SimpleAssociation(leftTable, rightTable));
      }

      return true;
    }

    private bool TryParsePrimaryExpression()
    {
      switch (this.tokenizer.CurrentToken.Type)
      {
        // The nested join condition leaves its set on the stack; "()" fails because a RightPar
        // token is not a valid primary expression.
        case Token.TokenType.LeftPar:
          this.tokenizer.Advance();

          if (!this.TryParseJoinCondition()
               || this.tokenizer.CurrentToken.Type != Token.TokenType.RightPar)
            return false;

          this.tokenizer.Advance();

          return true;

        case Token.TokenType.Source:
        case Token.TokenType.Target:
          return this.TryParseQualifiedIdentifier();

        // Besides empty input, this case makes "$source.A =" fail, since the empty set pushed here
        // cannot be cast to an identifier.
        case Token.TokenType.EndOfText:
          this.stack.Push(new AssociationsSet(new List<SimpleAssociation>()));
          return true; // Support processing on empty condition, cause associations with empty condition occur 
      }

      return false;
    }

    /// <summary>
    /// The first component is the keyword as typed, so "$Source.T.COL" gives ["$Source", "T",
    /// "COL"]. An unquoted AND after a period is tokenized as the And keyword and fails the
    /// Identifier check, while a quoted "AND" is accepted.
    /// </summary>
    private bool TryParseQualifiedIdentifier()
    {
      // qualifiedIdentifier ::= (Source|Target) (PERIOD IDENTIFIER)*

      List<string> components = new List<string>();
      switch (this.tokenizer.CurrentToken.Type)
      {
        case Token.TokenType.Source:
        case Token.TokenType.Target:
          break;

        default:
          return false;
      }

      components.Add(this.tokenizer.CurrentToken.Image);

      this.tokenizer.Advance();

      while (this.tokenizer.CurrentToken.Type == Token.TokenType.Period)
      {
        this.tokenizer.Advance();

        if (this.tokenizer.CurrentToken.Type != Token.TokenType.Identifier)
          return false;

        components.Add(this.tokenizer.CurrentToken.Image);

        this.tokenizer.Advance();
      }

      this.stack.Push(new QualifiedIdentifier(components));

      return true;
    }

    private bool IsEndOfText()
    {
      return this.tokenizer.CurrentToken.Type == Token.TokenType.EndOfText;
    }

    internal sealed class AssociationsSet
    {
      internal AssociationsSet(IList<SimpleAssociation> components)
      {
        this.Components = components;
      }

      internal IList<SimpleAssociation> Components { get; }
    }

    internal sealed class SimpleAssociation
    {
      internal SimpleAssociation(QualifiedIdentifier left, QualifiedIdentifier right)
      {
        this.Left = left;
        this.Right = right;
      }

      internal QualifiedIdentifier Left { get; }

      internal QualifiedIdentifier Right { get; }
    }

    internal sealed class QualifiedIdentifier
    {
      internal QualifiedIdentifier(IList<string> components)
      {
        this.Components = components;
      }

      internal IList<string> Components { get; }
    }

    /// <summary>
    /// The constructor's Advance call loads the first token, so CurrentToken is set before any rule
    /// reads it.
    /// </summary>
    private sealed class Tokenizer
    {
      private readonly string joinCondition;

      /// <summary>
      /// Index of the next unread character; it only ever increases.
      /// </summary>
      private int lookahead;

      internal Tokenizer(string joinCondition)
      {
        this.joinCondition = joinCondition;
        this.Advance();
      }

      internal Token CurrentToken { get; private set; }

      internal void Advance()
      {
        // Skip white spaces
        while (this.lookahead < this.joinCondition.Length
               && char.IsWhiteSpace(this.joinCondition, this.lookahead))
        {
          ++this.lookahead;
        }

        if (this.lookahead >= this.joinCondition.Length)
        {
          this.CurrentToken = new Token(Token.TokenType.EndOfText);
          return;
        }

        int startPos = this.lookahead;

        if (char.IsLetter(this.joinCondition, this.lookahead))
        {
          ++this.lookahead;

          while (this.lookahead < this.joinCondition.Length
                 && char.IsLetter(this.joinCondition, this.lookahead))
          {
            ++this.lookahead;
          }

          // Letters followed by a digit, #, $ or _ continue as a single identifier, e.g. "COL1". A
          // word made only of letters is compared with AND ignoring case, so "and" is the keyword
          // and "AND1" is an identifier.
          if (this.lookahead < this.joinCondition.Length
               && IsIdentifierChar(this.joinCondition[this.lookahead]))
          {
            this.CurrentToken = this.TryIdentifier(isEscaped: false, startPos);
          }
          else
          {
            var image = this.joinCondition.Substring(startPos, this.lookahead - startPos);

            this.CurrentToken = "AND".Equals(image, StringComparison.OrdinalIgnoreCase)
              ? new Token(Token.TokenType.And, image)
              : new Token(Token.TokenType.Identifier, image);
          }
        }
        else
        {
          switch (this.joinCondition[this.lookahead])
          {
            case '.':
              ++this.lookahead;
              this.CurrentToken = new Token(Token.TokenType.Period);
              break;

            case '=':
              ++this.lookahead;
              this.CurrentToken = new Token(Token.TokenType.Equals);
              break;

            case '(':
              ++this.lookahead;
              this.CurrentToken = new Token(Token.TokenType.LeftPar);
              break;

            case ')':
              ++this.lookahead;
              this.CurrentToken = new Token(Token.TokenType.RightPar);
              break;

            // Reads the letters after $. Anything other than $SOURCE or $TARGET, in any letter
            // case, becomes Unknown, which no rule accepts.
            case '$':
              ++this.lookahead;
              while (this.lookahead < this.joinCondition.Length
                 && char.IsLetter(this.joinCondition, this.lookahead))
              {
                ++this.lookahead;
              }

              var keyword = this.joinCondition.Substring(startPos, this.lookahead - startPos);
              switch (keyword.ToUpperInvariant())
              {
                case "$SOURCE":
                  this.CurrentToken = new Token(Token.TokenType.Source, keyword);
                  break;

                case "$TARGET":
                  this.CurrentToken = new Token(Token.TokenType.Target, keyword);
                  break;

                default:
                  this.CurrentToken = new Token(Token.TokenType.Unknown, keyword);
                  break;
              }
              break;

            case '_':
              ++this.lookahead;
              this.CurrentToken = this.TryIdentifier(isEscaped: false, startPos);
              break;

            case '"':
              ++this.lookahead;
              this.CurrentToken = this.TryIdentifier(isEscaped: true, startPos);
              break;

            // Leaves lookahead unchanged, so the same Unknown token would come back on another
            // Advance; every rule rejects Unknown, so the parser stops there.
            default:
              this.CurrentToken = new Token(Token.TokenType.Unknown);
              break;
          }
        }
      }

      private static bool IsIdentifierChar(char ch)
      {
        return ch == '#' || ch == '$' || ch == '_' || char.IsLetterOrDigit(ch);
      }

      /// <summary>
      /// Extends the token from startPos over identifier characters only, so a quoted name
      /// containing a space, such as "\"MY COL\"", stops at the space and becomes Unknown. For
      /// quoted names the image begins with the opening quote, which Substring drops: "\"COL_1\""
      /// yields COL_1, and "\"\"" yields an empty identifier.
      /// </summary>
      private Token TryIdentifier(bool isEscaped, int startPos)
      {
        while (this.lookahead < this.joinCondition.Length
               && IsIdentifierChar(this.joinCondition[this.lookahead]))
        {
          ++this.lookahead;
        }

        if (isEscaped)
        {
          var image = this.joinCondition.Substring(startPos, this.lookahead - startPos);

          if (this.lookahead >= this.joinCondition.Length
               || this.joinCondition[this.lookahead] != '"')
          {
            return new Token(Token.TokenType.Unknown, image);
          }

          ++this.lookahead;

          return new Token(Token.TokenType.Identifier, image.Substring(1, image.Length - 1));
        }

        return new Token(Token.TokenType.Identifier, this.joinCondition.Substring(startPos, this.lookahead - startPos));
      }
    }

    private sealed class Token
    {
      internal enum TokenType
      {
        Unknown,
        EndOfText,
        Source,
        Target,
        Identifier,
        Period,
        Equals,
        And,
        LeftPar,
        RightPar,
      }

      internal Token(TokenType tokenType, string image)
      {
        this.Type = tokenType;
        this.Image = image;
      }

      /// <summary>
      /// Punctuation and end-of-text tokens carry an empty Image.
      /// </summary>
      internal Token(TokenType tokenType)
        : this(tokenType, string.Empty)
      {
      }

      internal TokenType Type { get; }

      internal string Image { get; }
    }
  }
}
