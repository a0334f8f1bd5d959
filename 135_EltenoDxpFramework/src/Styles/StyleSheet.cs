/*
 * Builds a stylesheet from parsed statements and lets stylesheets be stacked so one overrides
 * another. The public constructor splits statements into variables and rules, sorts the rules, and
 * groups them by the element name their selector matches. AddOverride rebuilds an override's chain
 * of parents on top of a base sheet: variables are merged, while each sheet's rules are yielded
 * after its parents' rules. Parse returns either a parsed sheet or an invalid, empty sheet that
 * holds the ANTLR exception.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Framework.Styles
{
    [ImmutableObject(true)]
    internal class StyleSheet
    {
        /// <summary>
        /// Per-instance cache of environments keyed by element path; every new sheet, including
        /// each one built by AddOverride, starts with an empty cache.
        /// </summary>
        private readonly ConcurrentDictionary<StyledElementPath, StyleExpressionEnvironment> styleExpressionEnvironmentCache = new ConcurrentDictionary<StyledElementPath, StyleExpressionEnvironment>();

        private readonly antlr.ANTLRException exception;
        private readonly ImmutableList<RuleStatement> rules;
        /// <summary>
        /// Maps an element name to its own rules plus the universal rules, in sorted order; the key
        /// "*" holds only the universal rules and is the fallback for unlisted names.
        /// </summary>
        private readonly Dictionary<string, List<RuleStatement>> rulesPerElementName;
        private readonly ImmutableDictionary<string, StyleExpression> variables;
        /// <summary>
        /// Null for a standalone sheet; set only by the private constructor that AddOverride uses.
        /// </summary>
        private readonly StyleSheet parentStyleSheet;

        /// <summary>Initialize an instance with a sequence of statements.</summary>
        /// <param name="statements">The statements.</param>
        public StyleSheet(IEnumerable<StyleStatement> statements)
        {
            var rulesList = new List<RuleStatement>();
            // A later assignment to the same name replaces an earlier one.
            var variables = new Dictionary<string, StyleExpression>();
            foreach (StyleStatement statement in statements)
            {
                {
                    if (statement is RuleStatement ruleStatement)
                    {
                        rulesList.Add(ruleStatement);
                    }
                    else if (statement is StyleVariableAssignment variableAssignment)
                    {
                        variables[variableAssignment.Name] = variableAssignment.Expr;
                    }
                }
            }

            // The sort key is the selector's class or pseudo-class count plus its path length; the
            // second tuple item is always 0, so it never breaks ties.
            var sortComparer = new Func<RuleStatement, Tuple<int, int>>(rule =>
            {
                var pathLength = rule.Selector.PathLength;
                return Tuple.Create(rule.Selector.CountClassesOrPseudoClasses + pathLength, 0);
            });

            // OrderBy is a stable sort, so rules with equal keys keep their source order.
            this.rules = new ImmutableList<RuleStatement>(rulesList.OrderBy(sortComparer));
            this.variables = new ImmutableDictionary<string, StyleExpression>(variables);
            this.exception = null;

            // setup statement lists for element names
            // if there are rules for this name, create a new list for this element consisting of the global rules and the element specific rules
            // otherwise consider the list of global rules to be the default for the name
            var globalRules = new List<RuleStatement>();
            this.rulesPerElementName = new Dictionary<string, List<RuleStatement>>();
            foreach (var rule in this.rules)
            {
                var elementName = rule.Selector.MatchedElementName;
                // Example with sorted rules A "*", B "p", C "*": the list for "p" becomes [A, B,
                // C] and the list for "*" becomes [A, C].
                if ("*".Equals(elementName, StringComparison.Ordinal))
                {
                    // The universal rule needs to be inserted into all other lists as that could create an element list already existing
                    globalRules.Add(rule);
                    foreach (var elementRules in this.rulesPerElementName.Values)
                    {
                        elementRules.Add(rule);
                    }
                }
                else
                {
                    List<RuleStatement> rules;
                    if (!this.rulesPerElementName.TryGetValue(elementName, out rules))
                    {
                        // A new element list starts with a copy of the universal rules seen so
                        // far, which keeps it in sort order.
                        rules = new List<RuleStatement>(globalRules);
                        this.rulesPerElementName.Add(elementName, rules);
                    }
                    rules.Add(rule);
                }
            }

            // Add the default element under the key "*"
            this.rulesPerElementName.Add("*", globalRules);
        }

        /// <summary>
        /// Used by Parse on failure: the sheet has no rules, variables or element lists, and
        /// IsValid is false.
        /// </summary>
        private StyleSheet(antlr.ANTLRException exception)
        {
            rules = new ImmutableList<RuleStatement>(Array.Empty<RuleStatement>());
            this.rulesPerElementName = new Dictionary<string, List<RuleStatement>>();
            this.exception = exception;
            this.variables = ImmutableDictionary<string, StyleExpression>.Empty;
        }

        /// <summary>
        /// The lists and dictionaries are shared with the sheet they come from, not copied.
        /// </summary>
        private StyleSheet(
            ImmutableList<RuleStatement> rules,
            Dictionary<string, List<RuleStatement>> rulesPerElementName,
            antlr.ANTLRException exception,
            ImmutableDictionary<string, StyleExpression> variables,
            StyleSheet parentStyleSheet)
        {
            this.rules = rules;
            this.rulesPerElementName = rulesPerElementName;
            this.exception = exception;
            this.variables = variables;
            this.parentStyleSheet = parentStyleSheet;
        }

        public bool IsValid
        {
            get { return Exception == null; }
        }

        public bool IsEmpty
        {
            // Only this sheet's own rules and variables are counted, not those of a parent.
            get { return IsValid && rules.Count == 0 && variables.Count == 0; }
        }

        public Exception Exception
        {
            get { return exception; }
        }

        public IEnumerable<RuleStatement> Rules
        {
            get
            {
                if (parentStyleSheet != null)
                {
                    // Parent rules come first, so a sheet's own rules follow the rules they
                    // override.
                    return parentStyleSheet.Rules.Concat(rules);
                }

                return rules;
            }
        }

        public ImmutableDictionary<string, StyleExpression> Variables
        {
            get { return variables; }
        }

        public IEnumerable<RuleStatement> GetRulesMatchingElement(string elementName)
        {
            if (parentStyleSheet != null)
            {
                foreach (RuleStatement rule in parentStyleSheet.GetRulesMatchingElement(elementName))
                {
                    yield return rule;
                }
            }
            // An element name with no list of its own gets the universal rules only.
            if (rulesPerElementName.TryGetValue(elementName, out var matchingRules))
            {
                foreach (RuleStatement rule in matchingRules)
                {
                    yield return rule;
                }
            }
            else if (rulesPerElementName.TryGetValue("*", out matchingRules))
            {
                // Get the default rules containing the universal tag
                foreach (RuleStatement rule in matchingRules)
                {
                    yield return rule;
                }
            }
        }

        public static StyleSheet Parse(string text)
        {
            try
            {
                var reader = new StringReader(text);
                var lexer = new StyleSheetLexer(reader);
                var parser = new StyleSheetParser(lexer);
                // Only ANTLR exceptions are caught; any other exception from the lexer or parser
                // propagates.
                return parser.styleSheet();
            }
            catch (antlr.ANTLRException ex)
            {
                return new StyleSheet(ex);
            }
        }

        public StyleSheet AddOverride(StyleSheet overrideStyleSheet)
        {
            // Null, empty or invalid overrides leave this sheet unchanged, so the same instance
            // and its cache are returned.
            if (overrideStyleSheet == null || overrideStyleSheet.IsEmpty || !overrideStyleSheet.IsValid)
            {
                // Skip these
                return this;
            }

            // The override's chain is rebuilt with this sheet at its root; the override and its
            // ancestors are not modified.
            return overrideStyleSheet.AddAncestors(this);
        }

        private static StyleSheet AddOverride(StyleSheet styleSheet, StyleSheet overrideStyleSheet)
        {
            // Variable assignments can be overridden.
            var mergedVariables = styleSheet.Variables.ToDictionary(pair => pair.Key, pair => pair.Value);
            foreach (var keyValuePair in overrideStyleSheet.Variables)
            {
                mergedVariables[keyValuePair.Key] = keyValuePair.Value;
            }

            var joinedVariables = new ImmutableDictionary<string, StyleExpression>(mergedVariables);
            // Variables already merged along the base chain are overwritten by the override's
            // variables. The override's rules, element lists and exception are reused, and the
            // base sheet becomes the new parent.
            return new StyleSheet(overrideStyleSheet.rules, overrideStyleSheet.rulesPerElementName, overrideStyleSheet.exception, joinedVariables, styleSheet);
        }

        private StyleSheet AddAncestors(StyleSheet baseSheet)
        {
            // Example: override O with parent P onto base B gives P' (P's rules, parent B,
            // variables B then P), then O' (O's rules, parent P', variables B, P, O, with later
            // ones winning).
            StyleSheet firstAncestorWithData = parentStyleSheet?.AddAncestors(baseSheet);
            return parentStyleSheet == null
                ? AddOverride(baseSheet, this)
                : AddOverride(firstAncestorWithData, this);
        }

        public StyleExpressionEnvironment CreateOrGetCachedEnvironment(StyledElementPath path,
            Func<StyleExpressionEnvironment> createCallback)
        {
            // GetOrAdd may run the callback more than once under concurrent calls for the same
            // path, but only one result is stored and returned.
            return styleExpressionEnvironmentCache.GetOrAdd(path,
                p => createCallback());
        }
    }
}
