/*
 * Supplies the context that style expressions are evaluated in: the applicable rules, the length
 * of an em in pixels, and the stylesheet's variables. The public constructor wraps a single rule
 * with an 11-pixel em. The private constructor, reached through Create, collects the rules
 * matching an element and derives the em from that element's font-size, evaluated in the parent's
 * environment. Building the parent's environment recurses up the ancestor chain. Create reuses an
 * environment cached on the element when it was built for the same stylesheet instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Framework.Styles
{
  internal class StyleExpressionEnvironment
  {
    readonly double lengthOfEmInPixels;
    readonly IList<RuleStatement> matchingRules;
    readonly StyleSheet styleSheet;
    readonly NumberExpression evaluatedFontSizeExpression;

    public StyleExpressionEnvironment(StyleSheet styleSheet, RuleStatement rule)
    {
      this.styleSheet = styleSheet;
      // A fixed 11-pixel em, because a lone rule has no element to inherit a font size from.
      lengthOfEmInPixels = 11d;
      matchingRules = new[] { rule };
    }

    private StyleExpressionEnvironment(StyleSheet styleSheet, IStyledElement styledElement)
    {
      this.styleSheet = styleSheet;
      if (styledElement == null) {
        // The root of the parent recursion: no rules and an 11-pixel em.
        lengthOfEmInPixels = 11d;
        matchingRules = null;
        return;
      }
      // Reversed because TryGetExpression returns the first hit, so rules that come later from
      // GetRulesMatchingElement take precedence.
      matchingRules = styleSheet.GetRulesMatchingElement(styledElement.Name).Where(r => r.Match(styledElement)).Reverse().ToList();
      var parentProperties = Create(styleSheet, styledElement.Parent);
      StyleExpression expr;
      double lenOfEm;
      // Evaluating the font-size against the parent's environment means relative sizes resolve
      // against the parent's em. If there is no font-size, or it cannot be evaluated, the parent's
      // em is inherited.
      if (TryGetExpression("font-size", out expr) && expr.TryGetValue(parentProperties, out lenOfEm)) {
        lengthOfEmInPixels = lenOfEm;
        // Later font-size lookups get this fixed pixel number instead of the raw expression, so
        // the value is not evaluated again relative to this element.
        evaluatedFontSizeExpression = new NumberExpression(lengthOfEmInPixels);
      } else {
        lengthOfEmInPixels = parentProperties.LengthOfEmInPixels;
      }
    }

    public double LengthOfEmInPixels
    {
      get { return lengthOfEmInPixels; }
    }

    public static StyleExpressionEnvironment Create(StyleSheet styleSheet, IStyledElement styledElement)
    {
      var cachingElement = styledElement as IStyleExpressionEnvironmentCache;
      StyleExpressionEnvironment env;
      if (cachingElement != null) {
        env = cachingElement.Environment;
        // A cached environment is replaced when it was built for a different stylesheet instance.
        if (env == null || !ReferenceEquals(styleSheet, env.styleSheet)) {
          env = getOrCreateEnvironment();
          cachingElement.Environment = env;
        }
      } else {
        env = getOrCreateEnvironment();
      }
      return env;

      StyleExpressionEnvironment createEnvironment()
      {
        return new StyleExpressionEnvironment(styleSheet, styledElement);
      }

      StyleExpressionEnvironment getOrCreateEnvironment()
      {
        // A null element has no path to key the stylesheet's cache, so a fresh root environment is
        // built each time.
        if (styledElement == null) {
          return createEnvironment();
        }
        return styleSheet.CreateOrGetCachedEnvironment(styledElement.GetPath(), createEnvironment);
      }
    }

    public bool TryGetExpression(string propertyName, out StyleExpression expression)
    {
      if ("font-size".Equals(propertyName, StringComparison.OrdinalIgnoreCase) && evaluatedFontSizeExpression != null) 
      {
        expression = evaluatedFontSizeExpression;
        return true;
      }
      if (matchingRules != null) {
        foreach (var rule in matchingRules) {
          StyleDeclaration declaration;
          if (rule.TryGetDeclaration(propertyName, out declaration)) {
            expression = declaration.Expr;
            return true;
          }
        }
      }
      expression = null;
      return false;
    }

    public bool TryGetVariableExpression(string variableName, out StyleExpression expression)
    {
      return styleSheet.Variables.TryGetValue(variableName, out expression);
    }
  }
}
