/*
 * Pairs one property name with its style expression and expands shorthand properties into several
 * such pairs. Create chooses a case by comparing the property name without regard to case.
 * Four-sided shorthands are filled out to four values in top, right, bottom, left order. Radius
 * shorthands wrap the whole expression list in a BorderRadius function call for each affected
 * corner. A few other properties wrap their values in their own function calls, and any other
 * property keeps only its first expression. Create is an iterator, so none of its work, including
 * appending to the caller's list, happens until the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Styles
{
  [ImmutableObject(true)]
  [DebuggerDisplay("{propertyName}:")]
  internal class StyleDeclaration
  {
    readonly StyleExpression expr;
    readonly string propertyName;

    /// <summary>
    /// Both arguments are checked for null before they are stored.
    /// </summary>
    public StyleDeclaration(string propertyName, StyleExpression expression)
    {
      Robustness.ValidateArgumentNotNull("propertyName", propertyName);
      Robustness.ValidateArgumentNotNull("expression", expression);
      this.propertyName = propertyName;
      this.expr = expression;
    }

    public StyleExpression Expr
    {
      get { return expr; }
    }

    public string PropertyName
    {
      get { return propertyName; }
    }

    /// <summary>
    /// Appends to the given list in several branches, so the caller's list grows. Property names
    /// chosen here take the casing of the patterns and literals. The fallback branch passes the
    /// caller's name through unchanged.
    /// </summary>
    public static IEnumerable<StyleDeclaration> Create(string propertyName, IList<StyleExpression> expressions)
    {
      string pattern;
      if ("padding".Equals(propertyName, StringComparison.OrdinalIgnoreCase)) {
        pattern = "padding-{0}";
      } else if ("margin".Equals(propertyName, StringComparison.OrdinalIgnoreCase)) {
        pattern = "margin-{0}";
      } else if ("border-width".Equals(propertyName, StringComparison.OrdinalIgnoreCase)) {
        pattern = "border-{0}-width";
      } else if ("border-color".Equals(propertyName, StringComparison.OrdinalIgnoreCase)) {
        pattern = "border-{0}-color";
      } else {
        pattern = null;
      }
      var cornerParts = new[] { "border-top-left-radius", "border-top-right-radius", "border-bottom-left-radius", "border-bottom-right-radius" };
      // Yields the canonical corner name when propertyName names a single corner, otherwise null.
      // This value is only used once the four-sided and two-value color branches have been ruled
      // out.
      string cornerPart = Array.Find(cornerParts, p => p.Equals(propertyName, StringComparison.OrdinalIgnoreCase));
      if (pattern != null) {
        var propertyParts = new[] { "top", "right", "bottom", "left" };
        // Repeats values in the order top, right, bottom, left. One value [a] becomes [a,a,a,a].
        // Two values [a,b] become [a,b,a,b], so bottom copies top and left copies right. Three
        // values [a,b,c] become [a,b,c,b]. Four or more values are left as they are, and only the
        // first four are read.
        if (expressions.Count == 1) {
          expressions.Add(expressions[0]);
          expressions.Add(expressions[0]);
          expressions.Add(expressions[0]);
        } else if (expressions.Count == 2) {
          expressions.Add(expressions[0]);
          expressions.Add(expressions[1]);
        } else if (expressions.Count == 3) {
          expressions.Add(expressions[1]);
        }
        for (int i = 0; i < propertyParts.Length; i++) {
          yield return new StyleDeclaration(Localization.FormatInvariant(pattern, propertyParts[i]), expressions[i]);
        }
      } else if ("color".Equals(propertyName, StringComparison.OrdinalIgnoreCase) && expressions.Count == 2) {
        yield return new StyleDeclaration("color", expressions[0]);
        yield return new StyleDeclaration("secondary-color", expressions[1]);
      } else if (cornerPart != null) {
        // Emits the canonical lower-case corner name, whatever casing the input used.
        yield return new StyleDeclaration(cornerPart, new FunctionCallExpression("BorderRadius", expressions));
      } else if ("border-radius".Equals(propertyName, StringComparison.OrdinalIgnoreCase)) {
        // Each corner gets its own FunctionCallExpression, but all of them wrap the same
        // expressions list.
        foreach (var propertyPart in cornerParts) {
          yield return new StyleDeclaration(propertyPart, new FunctionCallExpression("BorderRadius", expressions));
        }
      } else if ("border-left-radius".Equals(propertyName, StringComparison.OrdinalIgnoreCase)) {
        foreach (var propertyPart in new[] {"border-top-left-radius", "border-bottom-left-radius"}) {
          yield return new StyleDeclaration(propertyPart, new FunctionCallExpression("BorderRadius", expressions));
        }
      } else if ("border-right-radius".Equals(propertyName, StringComparison.OrdinalIgnoreCase)) {
        foreach (var propertyPart in new[] { "border-top-right-radius", "border-bottom-right-radius" }) {
          yield return new StyleDeclaration(propertyPart, new FunctionCallExpression("BorderRadius", expressions));
        }
      } else if ("border-top-radius".Equals(propertyName, StringComparison.OrdinalIgnoreCase)) {
        foreach (var propertyPart in new[] { "border-top-left-radius", "border-top-right-radius" }) {
          yield return new StyleDeclaration(propertyPart, new FunctionCallExpression("BorderRadius", expressions));
        }
      } else if ("border-bottom-radius".Equals(propertyName, StringComparison.OrdinalIgnoreCase)) {
        foreach (var propertyPart in new[] { "border-bottom-left-radius", "border-bottom-right-radius" }) {
          yield return new StyleDeclaration(propertyPart, new FunctionCallExpression("BorderRadius", expressions));
        }
      } else if ("background-repeat".Equals(propertyName, StringComparison.OrdinalIgnoreCase)) {
        // A single value is repeated so that BackgroundRepeat gets two arguments. Any other count
        // is passed through unchanged.
        if (expressions.Count == 1) {
          expressions.Add(expressions[0]);
        }
        yield return new StyleDeclaration("background-repeat", new FunctionCallExpression("BackgroundRepeat", expressions));
      } else if ("background-size".Equals(propertyName, StringComparison.OrdinalIgnoreCase)) {
        if (expressions.Count == 1) {
          expressions.Add(expressions[0]);
        }
        yield return new StyleDeclaration("background-size", new FunctionCallExpression("BackgroundSize", expressions));
      } else if ("line-height".Equals(propertyName, StringComparison.OrdinalIgnoreCase)) {
        yield return new StyleDeclaration("line-height", new FunctionCallExpression("LineHeight", expressions));
      } else {
        // Any expressions after the first are dropped.
        yield return new StyleDeclaration(propertyName, expressions[0]);
      }
    }
  }
}
