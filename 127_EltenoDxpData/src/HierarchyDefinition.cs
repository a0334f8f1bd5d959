/*
 * Holds a hierarchy as a nesting mode, Nested or Cross, plus an ordered list of level expressions,
 * and converts it to and from hierarchy statement text. The public constructor checks that each
 * level parses as a column expression and then copies the list. The internal constructor parses a
 * full statement and pretty-prints each level in the invariant culture. GetHierarchyExpression
 * writes the levels back out in order under a given name, and GetLevelDisplayName derives a label
 * for one level.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
namespace Elteno.Dxp.Data
{
  /// <summary>
  /// Represents a hierarchy definition with an ordered collection of levels.
  /// </summary>
  [ApiVersion("2.0")]
  public sealed class HierarchyDefinition
  {
    private readonly HierarchyNestingMode nestingMode;
    private readonly IList<string> levelExpressions;

    /// <summary>
    /// Creates a new instance of the <see cref="HierarchyDefinition"/> with the specified nesting mode and level expressions.
    /// </summary>
    /// <param name="nestingMode">The nesting mode.</param>
    /// <param name="levelExpressions">A collection of column expressions containing the level expressions.</param>
    /// <exception cref="ArgumentException">The level expressions are not valid.</exception>
    [ApiVersion("2.0")]
    public HierarchyDefinition(HierarchyNestingMode nestingMode, IList<string> levelExpressions)
    {
      // A null list is rejected, but an empty list passes and yields a definition with zero
      // levels. The first level that fails to parse throws, and nothing is stored.
      Robustness.ValidateArgumentNotNull("levelExpressions", levelExpressions);
      foreach (var levelExpression in levelExpressions)
      {
        if (!ColumnExpressionParsed.Create(levelExpression).IsValid)
        {
          throw new ArgumentException(Localization.FormatInvariant("The level expression '{0}' is not valid.", levelExpression));
        }
      }
      this.nestingMode = nestingMode;
      // Copied so later changes to the caller's list cannot alter this definition.
      this.levelExpressions = new List<string>(levelExpressions);
    }

    internal HierarchyDefinition(string hierarchyExpression)
    {
      Robustness.ValidateArgumentNotNullOrEmptyString("hierarchyExpression", hierarchyExpression);
      var parsedHierarchyExpression = HierarchyExpressionParsed.Create(hierarchyExpression);
      // Only Nested and Cross are accepted. Any other parsed type throws
      // InvalidOperationException, not ArgumentException.
      switch (parsedHierarchyExpression.HierarchyType)
      {
        case Elteno.Dxp.Data.NestingMode.Nested:
          nestingMode = HierarchyNestingMode.Nested;
          break;
        case Elteno.Dxp.Data.NestingMode.Cross:
          nestingMode = HierarchyNestingMode.Cross;
          break;
        case Elteno.Dxp.Data.NestingMode.Dot:
        case Elteno.Dxp.Data.NestingMode.Derived:
          throw new InvalidOperationException("Unexpected hierarchy nesting mode.");
        default:
          throw new InvalidOperationException("Unexpected hierarchy nesting mode.");
      }
      levelExpressions = new List<string>();
      foreach (var levelExpression in parsedHierarchyExpression.LevelExpressions)
      {
        // Uses the invariant culture so level text does not vary with the user's locale.
        var context = new PrettyPrintContext(CultureInfo.InvariantCulture, false, null, false);
        levelExpressions.Add(levelExpression.PrettyPrint(context));
      }
    }

    /// <summary>
    /// The nesting mode for levels.
    /// </summary>
    public HierarchyNestingMode NestingMode
    {
      [ApiVersion("2.0")]
      get
      {
        return nestingMode;
      }
    }

    /// <summary>
    /// Returns a collection of column expressions containing the level expressions.
    /// </summary>
    public IList<string> LevelExpressions
    {
      [ApiVersion("2.0")]
      get
      {
        // Returns a fresh copy on each call, so callers cannot change the stored levels.
        return new List<string>(levelExpressions);
      }
    }

    internal int LevelCount
    {
      get
      {
        return levelExpressions.Count;
      }
    }

    /// <summary>
    /// Indexes the list directly; a level outside 0 to LevelCount - 1 throws from the List indexer.
    /// </summary>
    internal string GetLevelExpression(int level)
    {
      return levelExpressions[level];
    }

    /// <summary>
    /// Picks the label in this order: raw text if it does not parse, else the alias, else the
    /// column name for a simple column reference, else the raw text.
    /// </summary>
    internal string GetLevelDisplayName(int level)
    {
      var expression = GetLevelExpression(level);
      var columnExpression = ColumnExpressionParsed.Create(expression);
      if (!columnExpression.IsValid)
        return expression;
      if (columnExpression.Alias != null)
        return columnExpression.Alias;
      if (columnExpression.IsSimpleColumn)
        return columnExpression.FirstColumnName;
      return expression;
    }

    /// <summary>
    /// For example, Nested with name H and levels [A], [B] yields "CREATE  NESTED HIERARCHY " plus
    /// the escaped H and a line break, then "  [A]," and a line break, then "  [B]". There are two
    /// spaces after CREATE, and the last level has no trailing comma.
    /// </summary>
    internal string GetHierarchyExpression(string name)
    {
      var hierarchyExpression = new StringBuilder();
      hierarchyExpression.Append("CREATE ");
      switch (NestingMode)
      {
      case HierarchyNestingMode.Nested:
        hierarchyExpression.Append(" NESTED ");
        break;
      case HierarchyNestingMode.Cross:
        hierarchyExpression.Append(" CROSS ");
        break;
      default:
        throw new InvalidOperationException("Unexpected nesting mode.");
      }
      hierarchyExpression.Append("HIERARCHY ");
      hierarchyExpression.AppendLine(ExpressionUtilities.EscapeIdentifier(name));
      bool first = true;
      foreach (var parentLevel in levelExpressions)
      {
        if (first)
        {
          first = false;
        }
        else
        {
          hierarchyExpression.AppendLine(",");
        }
        hierarchyExpression.Append("  ");
        hierarchyExpression.Append(parentLevel);
      }

      return hierarchyExpression.ToString();
    }
  }
}
