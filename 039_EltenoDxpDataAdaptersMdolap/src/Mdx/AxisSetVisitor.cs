/*
 * Translates a SubCube condition tree into one MDX set expression. The tree is a boolean
 * combination of member-in-level tests per hierarchy, and the output is built from INTERSECT,
 * EXCEPT, UNION, CROSSJOIN, DESCENDANTS, ANCESTORS or ASCENDANTS, FILTER and COUNT calls.
 * GenerateExpression stores the selected hierarchies and their levels, wraps each selected
 * hierarchy's base set, then lets the tree accept the visitor. Every Visit overload pushes exactly
 * one Expression on a shared stack, and parents pop their children's results. TruthValue results
 * act as markers: true means no restriction and false means an empty result, and the combinators
 * skip them or stop early on them. Two final walks count set aliases and rewrite the tree so each
 * alias is inlined, defined once, or referenced.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx {
    using HierarchyDefinition = Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment.HierarchyDefinition;
    /// <summary>
    /// Holds state: GenerateExpression replaces SelectedHierarchiesWithLevels on each call, but the
    /// stack and the set definitions map live as long as the instance.
    /// </summary>
    internal class AxisSetVisitor : SubCubeExpressionVisitor {
        /// <summary>
        /// When true, ancestors are built with ASCENDANTS(member) instead of ANCESTORS(member,
        /// level); see CreateAncestorsExpression.
        /// </summary>
        private readonly bool useAscendantsInsteadOfAncestorsFunction;
        /// <summary>
        /// Result stack shared by all Visit overloads: each overload pushes one Expression, and the
        /// code that called Accept pops it right after.
        /// </summary>
        private readonly Stack<Expression> stack = new Stack<Expression>();
        /// <summary>
        /// Base set per selected hierarchy, filled by InitializeSetDefinitions and used as the
        /// starting set whenever a negated or deep-level test has no earlier result to narrow.
        /// </summary>
        private readonly IDictionary<HierarchyDefinition, Expression> selectedSetDefinitionExpressions = new Dictionary<HierarchyDefinition, Expression>();

        public AxisSetVisitor(bool useAscendantsInsteadOfAncestorsFunction) {
            this.useAscendantsInsteadOfAncestorsFunction = useAscendantsInsteadOfAncestorsFunction;
        }

        protected Stack<Expression> Stack {
            get { return this.stack; }
        }

        /// <summary>
        /// Levels chosen for each selected hierarchy; First() is used as the min level and Last()
        /// as the max level. Single-hierarchy nodes whose hierarchy is missing here evaluate to
        /// TruthValue(true).
        /// </summary>
        protected IDictionary<HierarchyDefinition, OrderedHierarchyLevelDefinitionsCollection> SelectedHierarchiesWithLevels { get; private set; }

        protected IDictionary<HierarchyDefinition, Expression> SelectedSetDefinitionExpressions {
            get { return this.selectedSetDefinitionExpressions; }
        }

        /// <summary>
        /// Order matters: SelectedHierarchiesWithLevels must be set before
        /// InitializeSetDefinitions, which looks up each hierarchy's level count in it. The popped
        /// result can be a TruthValue when the whole tree reduces to true or false.
        /// </summary>
        public virtual Expression GenerateExpression(SubCubeExpression expression, IDictionary<HierarchyDefinition, OrderedHierarchyLevelDefinitionsCollection> selectedHierarchiesWithLevels, IDictionary<HierarchyDefinition, Expression> selectedHierarchiesExpressions) {
            this.SelectedHierarchiesWithLevels = selectedHierarchiesWithLevels;
            this.InitializeSetDefinitions(selectedHierarchiesExpressions);
            expression.Accept(this);
            Expression mdxExpression = this.Stack.Pop();

            // Counts how often each SetDefinitionExpression alias occurs in the generated tree.
            CountSetAliases countSetAliasVisitor = new CountSetAliases();
            mdxExpression.Accept(countSetAliasVisitor);
            // With no aliases there is nothing to rewrite, so the tree is returned without
            // copying.
            if (countSetAliasVisitor.CountMap.Count == 0) {
                return mdxExpression;
            } else {
                // Copies the tree, inlining aliases used once and turning repeats into references
                // to the first definition.
                FixSetAliasesVisitor fixSetAliasesVisitor
                    = new FixSetAliasesVisitor(countSetAliasVisitor.CountMap);
                mdxExpression.Accept(fixSetAliasesVisitor);
                return (Expression)fixSetAliasesVisitor.Result;
            }
        }

        /// <summary>
        /// Builds the set for a conjunction of level tests on one hierarchy by intersecting or
        /// subtracting each operand into a running result. Each test is mapped onto the selected
        /// levels: a level deeper than the max goes up through ancestors, a shallower one goes down
        /// to leaves at the max level, and an equal one uses the members directly.
        /// </summary>
        public override void Visit(SubCubeGroundSingleHierarchyAndExpression node) {
            HierarchyDefinition hierarchy = node.Type.First();
            OrderedHierarchyLevelDefinitionsCollection levels;
            // A hierarchy that is not selected puts no restriction on the axis.
            if (!this.SelectedHierarchiesWithLevels.TryGetValue(hierarchy, out levels)) {
                this.Stack.Push(new TruthValue(true));
                return;
            }
            HierarchyLevelDefinition minLevel = levels.First();
            HierarchyLevelDefinition maxLevel = levels.Last();
            Expression currentResultExpression = null;
            foreach (KeyValuePair<LevelReference, InHierarchyLevelMembersExpression> operand in node.Operands) {
                InHierarchyLevelMembersExpression groundExpression = operand.Value;
                bool negated = groundExpression.Negated;
                SortedSet<HierarchyMemberReference> groundMemberReferences = groundExpression.Right;
                // A positive test against an empty member list matches nothing, so the whole
                // conjunction is false.
                if (!negated && !groundMemberReferences.Any()) {
                    this.Stack.Push(new TruthValue(false));
                    return;
                }
                int levelNumber = groundExpression.Left.LevelNumber;
                // The test level lies below the deepest selected level, so its members cannot be
                // listed on the axis directly.
                if (levelNumber > maxLevel.LevelNumber) {
                    if (negated) {
                        // A selected member survives a negated deep test only when at least one of
                        // its leaf descendants at the test level is outside the excluded list:
                        // FILTER keeps rows where COUNT(EXCEPT(DESCENDANTS(CURRENTMEMBER, level,
                        // LEAVES), {excluded})) <> 0. For example, a year whose months are all
                        // excluded gets a count of 0 and is dropped.
                        Expression leftExpression
                            = this.CreatesLeavesExpressionForCurrentMember(
                                hierarchy, groundExpression.Left);
                        Expression rightExpression
                            = this.CreateSetLiteral(
                                new List<Expression>(groundMemberReferences));
                        Expression resultExpression
                            = this.CreateCountExpression(
                                this.CreateDifferenceExpressionWithOptimization(
                                    leftExpression, rightExpression));
                        Expression condition = this.CreateNotZeroTest(resultExpression);
                        currentResultExpression
                            = this.CreateFilterExpression(
                                currentResultExpression
                                    ?? this.SelectedSetDefinitionExpressions[hierarchy],
                                condition);
                    } else {
                        // Positive deep test: each member is mapped to its ancestors at the min
                        // level (or all ascendants), and the running set is intersected with them.
                        var ancestorsexpr = new List<Expression>(groundMemberReferences.Count);

                        ancestorsexpr.AddRange(groundMemberReferences.Select(
                            memberRef => this.CreateAncestorsExpression(
                                memberRef, minLevel)));

                        Expression rightExpression = this.CreateSetLiteral(ancestorsexpr);

                        currentResultExpression
                            = this.CreateIntersectionExpression(
                                currentResultExpression
                                    ?? this.SelectedSetDefinitionExpressions[hierarchy],
                                rightExpression);
                    }
                } else if (levelNumber < maxLevel.LevelNumber) {
                    var listexp = new List<Expression>(groundMemberReferences.Count);

                    listexp.AddRange(groundMemberReferences.Select(
                        memberRef => this.CreatesLeavesExpression(
                            memberRef, maxLevel)));

                    Expression rightExpression = this.CreateSetLiteral(listexp);
                    // Negated: those leaves are subtracted from the running set, or from the base
                    // set if there is none yet; the optimized difference folds into an existing
                    // EXCEPT.
                    if (negated) {
                        currentResultExpression
                            = this.CreateDifferenceExpressionWithOptimization(
                                currentResultExpression
                                    ?? this.SelectedSetDefinitionExpressions[hierarchy],
                                rightExpression);
                    } else {
                        // The first positive operand is used as is, without intersecting it with
                        // the base set; later ones are intersected.
                        currentResultExpression
                            = currentResultExpression == null
                                  ? rightExpression
                                  : this.CreateIntersectionExpression(
                                      currentResultExpression, rightExpression);
                    }
                } else {
                    // The test is on the deepest selected level, so the members form the set
                    // directly.
                    Expression rightExpression
                        = this.CreateSetLiteral(
                            new List<Expression>(groundMemberReferences));
                    if (negated) {
                        currentResultExpression
                            = this.CreateDifferenceExpressionWithOptimization(
                                currentResultExpression
                                    ?? this.SelectedSetDefinitionExpressions[hierarchy],
                                rightExpression);
                    } else {
                        currentResultExpression
                            = currentResultExpression == null
                                  ? rightExpression
                                  : this.CreateIntersectionExpression(
                                      currentResultExpression, rightExpression);
                    }
                }
            }
            this.Stack.Push(currentResultExpression);
        }

        /// <summary>
        /// AND over one hierarchy goes through the same CreateAndExpression as the multi-hierarchy
        /// case.
        /// </summary>
        public override void Visit(SubCubeSingleHierarchyAndExpression node) {
            this.Stack.Push(this.CreateAndExpression(node));
        }

        /// <summary>
        /// Each operand covers its own hierarchy, so the results are combined with CROSSJOIN in
        /// operand order. A false operand makes the whole result false. A true operand is replaced
        /// by all leaves of the node's hierarchy, which the asserts require to be the only one.
        /// </summary>
        public override void Visit(SubCubeSimpleMultiHierarchyAndExpression node) {
            Expression currentResultExpression = null;
            foreach (SubCubeExpression operand in node.Operands) {
                operand.Accept(this);
                Expression leftExpression = this.Stack.Pop();
                TruthValue truthValueExpression = leftExpression as TruthValue;
                if (truthValueExpression != null) {
                    Debug.Assert(node.Type.Degree == 1);
                    if (truthValueExpression.Value == false) {
                        this.Stack.Push(truthValueExpression);
                        return;
                    } else {
                        Debug.Assert(node.Type.Degree == 1);
                        HierarchyDefinition hierarchy = node.Type.First();
                        leftExpression = this.CreatesLeavesExpression(hierarchy);
                    }
                }

                currentResultExpression = currentResultExpression == null
                                              ? leftExpression
                                              : this.CreateCrossJoinExpression(
                                                  currentResultExpression, leftExpression);
            }
            this.Stack.Push(currentResultExpression);
        }

        public override void Visit(SubCubeMultiHierarchyAndExpression node) {
            this.Stack.Push(this.CreateAndExpression(node));
        }

        /// <summary>
        /// An unselected hierarchy gives true here, as in the ground case, and the operands are not
        /// visited.
        /// </summary>
        public override void Visit(SubCubeSingleHierarchyOrExpression node) {
            HierarchyDefinition hierarchy = node.Type.First();
            OrderedHierarchyLevelDefinitionsCollection levels;
            if (!this.SelectedHierarchiesWithLevels.TryGetValue(hierarchy, out levels)) {
                this.Stack.Push(new TruthValue(true));
                return;
            }

            this.Stack.Push(this.CreateOrExpression(node.Operands));
        }

        public override void Visit(SubCubeMultiHierarchyOrExpression node) {
            this.Stack.Push(this.CreateOrExpression(node.Operands));
        }

        /// <summary>
        /// NOT is built as the universe minus the operand: the leaf sets of every hierarchy in the
        /// node type are cross-joined in order, then the operand's set is removed with EXCEPT.
        /// Example: type {Time, Product} gives EXCEPT(CROSSJOIN(leaves(Time), leaves(Product)),
        /// operand).
        /// </summary>
        public override void Visit(SubCubeNotExpression node) {
            List<Expression> leavesExpressions = new List<Expression>(node.Type.Degree);
            leavesExpressions.AddRange(from hierarchy in node.Type select this.CreatesLeavesExpression(hierarchy));

            Expression leavesSetExpression = leavesExpressions.Aggregate<Expression, Expression>(
                null, (current, expr) => current == null ? expr : this.CreateCrossJoinExpression(current, expr));

            node.Operand.Accept(this);
            Expression operandExpression = this.Stack.Pop();
            this.Stack.Push(this.CreateDifferenceExpression(leavesSetExpression, operandExpression));
        }

        public override void Visit(SubCubeTrueExpression node) {
            this.Stack.Push(new TruthValue(true));
        }

        public override void Visit(SubCubeFalseExpression node) {
            this.Stack.Push(new TruthValue(false));
        }

        /// <summary>
        /// The alias is the hierarchy identifier with '[' and ']' turned into '-', wrapped so it
        /// stays one bracketed name. Example: "[Time]" becomes "-Time-", giving
        /// "[__---Time--axisset--__]".
        /// </summary>
        protected virtual string GenerateSetAliasName(HierarchyDefinition hierarchy) {
            return string.Format(CultureInfo.InvariantCulture,
                                 "[__--{0}-axisset--__]",
                                 new StringBuilder(hierarchy.UniqueIdentifier).Replace('[', '-').Replace(']', '-'));
        }

        /// <summary>
        /// Rewrites an OR of ground conjunctions on one hierarchy as one INTERSECT of the base set
        /// with a single set literal holding every branch's mapped members, using (S ∩ A) ∪ (S ∩ B)
        /// = S ∩ (A ∪ B). Members are mapped as in the positive branches of the ground visitor, and
        /// the Negated flag is not read.
        /// </summary>
        protected virtual Expression ApplyIntersectionDistributiveLaw(
            IEnumerable<SubCubeGroundSingleHierarchyAndExpression> groundAndExpressions, HierarchyDefinition hierarchyDefinition) {
            // Re-sorts the selected levels by LevelNumber, so First() and Last() are the min and
            // max whatever the stored order; levels with equal numbers collapse to one.
            SortedSet<HierarchyLevelDefinition> levels
                = new SortedSet<HierarchyLevelDefinition>(
                    this.SelectedHierarchiesWithLevels[hierarchyDefinition], new SortedLevelComparer());
            // The structural comparer drops duplicate mapped expressions across branches.
            SortedSet<Expression> unionExpression = new SortedSet<Expression>(new ExpressionStructuralComparer());
            foreach (SubCubeGroundSingleHierarchyAndExpression groundAndExpression in groundAndExpressions) {
                HierarchyLevelDefinition minLevel = levels.First();
                HierarchyLevelDefinition maxLevel = levels.Last();
                foreach (KeyValuePair<LevelReference, InHierarchyLevelMembersExpression> operand in groundAndExpression.Operands) {
                    InHierarchyLevelMembersExpression groundExpression = operand.Value;
                    SortedSet<HierarchyMemberReference> groundMemberReferences = groundExpression.Right;
                    int levelNumber = groundExpression.Left.LevelNumber;
                    if (levelNumber > maxLevel.LevelNumber) {
                        unionExpression.UnionWith(from memberRef in groundMemberReferences
                                                  select this.CreateAncestorsExpression(memberRef, minLevel));
                    } else if (levelNumber < maxLevel.LevelNumber) {
                        unionExpression.UnionWith(from memberRef in groundMemberReferences
                                                  select this.CreatesLeavesExpression(memberRef, maxLevel));
                    } else {
                        unionExpression.UnionWith(new List<Expression>(groundMemberReferences));
                    }
                }
            }
            return this.CreateIntersectionExpression(this.SelectedSetDefinitionExpressions[hierarchyDefinition],
                                                     this.CreateSetLiteral(new List<Expression>(unionExpression)));
        }

        /// <summary>
        /// Intersects the positive operands and subtracts each negated operand (a NOT node), giving
        /// EXCEPT(...EXCEPT(INTERSECT(p1, p2), n1)..., nk). Example: A AND NOT B AND C gives
        /// EXCEPT(INTERSECT(A, C), B); the order inside INTERSECT comes from the structural
        /// comparer, not from operand order.
        /// </summary>
        protected virtual Expression CreateAndExpression(SubCubeCompositeExpression<SubCubeExpression> node) {
            List<SubCubeExpression> trueExpressions = new List<SubCubeExpression>();
            List<SubCubeExpression> falseExpressions = new List<SubCubeExpression>();
            foreach (SubCubeExpression operand in node.Operands) {
                SubCubeNotExpression notExpression = operand as SubCubeNotExpression;
                if (notExpression == null) {
                    trueExpressions.Add(operand);
                } else {
                    falseExpressions.Add(notExpression.Operand);
                }
            }
            // If every operand is a NOT, the first one is kept whole as the positive part and is
            // visited as universe minus its operand. It is also removed from the subtrahends; both
            // lists follow operand order, so index 0 is that same NOT.
            if (trueExpressions.Count == 0) {
                trueExpressions.Add(node.Operands.First());
                falseExpressions.RemoveAt(0);
            }
            SortedSet<Expression> trueExpressionSet = new SortedSet<Expression>(new ExpressionStructuralComparer());
            foreach (SubCubeExpression trueExpression in trueExpressions) {
                trueExpression.Accept(this);
                Expression result = this.Stack.Pop();
                TruthValue resultTruthValue = result as TruthValue;
                // A true operand adds no restriction and is skipped; a false one makes the
                // conjunction false.
                if (resultTruthValue != null) {
                    if (resultTruthValue.Value) {
                        continue;
                    } else {
                        return resultTruthValue;
                    }
                }
                trueExpressionSet.Add(result);
            }

            SortedSet<Expression> falseExpressionSet = new SortedSet<Expression>(new ExpressionStructuralComparer());
            foreach (SubCubeExpression falseExpression in falseExpressions) {
                falseExpression.Accept(this);
                Expression result = this.Stack.Pop();
                TruthValue resultTruthValue = result as TruthValue;
                // NOT false is true and is skipped; NOT true makes the whole conjunction false.
                if (resultTruthValue != null) {
                    if (!resultTruthValue.Value) {
                        continue;
                    } else {
                        return new TruthValue(false);
                    }
                }
                falseExpressionSet.Add(result);
            }

            Expression initialExpression;
            // All positive operands were true, so the starting set is the cross join of the leaves
            // of every hierarchy in the node type.
            if (trueExpressionSet.Count == 0) {
                List<Expression> emptySetExpressions = new List<Expression>(node.Type.Degree);
                emptySetExpressions.AddRange(from hierarchy in node.Type select this.CreatesLeavesExpression(hierarchy));

                initialExpression = emptySetExpressions.Aggregate<Expression, Expression>(
                    null, (current, expr) => current == null ? expr : this.CreateCrossJoinExpression(current, expr));
            } else {
                initialExpression
                    = trueExpressionSet.Aggregate<Expression, Expression>(
                        null,
                        (current, mdxExpression) => current == null
                                                        ? mdxExpression
                                                        : this.CreateIntersectionExpression(
                                                            current, mdxExpression));
            }
            // Applies EXCEPT to the starting set once per negated operand's set; with no negated
            // operands the starting set is returned.
            return falseExpressionSet.Aggregate(initialExpression, this.CreateDifferenceExpression);
        }

        /// <summary>
        /// Unions the operand sets in order. False operands are skipped, a true operand makes the
        /// whole OR true, and when no operand remains the result is false.
        /// </summary>
        protected virtual Expression CreateOrExpression(IEnumerable<SubCubeExpression> operands) {
            Expression currentResult = null;
            foreach (SubCubeExpression operand in operands) {
                operand.Accept(this);
                Expression result = this.Stack.Pop();
                TruthValue resultTruthValue = result as TruthValue;
                if (resultTruthValue != null) {
                    if (!resultTruthValue.Value) {
                        continue;
                    } else {
                        return resultTruthValue;
                    }
                }
                currentResult = currentResult == null ? result : this.CreateUnionExpression(currentResult, result);
            }
            return currentResult ?? new TruthValue(false);
        }

        /// <summary>
        /// Avoids nesting EXCEPTs: when left is EXCEPT(a, b), this returns EXCEPT(a, UNION(b,
        /// right)) instead of EXCEPT(EXCEPT(a, b), right). Any other left gets a plain EXCEPT.
        /// </summary>
        protected virtual Expression CreateDifferenceExpressionWithOptimization(Expression left, Expression right) {
            FunctionCall functionCall = left as FunctionCall;
            if (functionCall == null || !functionCall.Name.Equals("EXCEPT", StringComparison.Ordinal)) {
                return this.CreateDifferenceExpression(left, right);
            }
            return this.CreateDifferenceExpression(
                functionCall.Parameters[0], this.CreateUnionExpression(functionCall.Parameters[1], right));
        }

        /// <summary>
        /// ANCESTORS takes the target level; ASCENDANTS takes no level and returns the member
        /// together with all its ancestors.
        /// </summary>
        protected virtual Expression CreateAncestorsExpression(HierarchyMemberReference member, HierarchyLevelDefinition level) {
            if (!this.useAscendantsInsteadOfAncestorsFunction) {
                return new FunctionCall("ANCESTORS", new List<Expression>(2) { member, new LevelReference(level) });
            } else {
                return new FunctionCall("ASCENDANTS", new List<Expression>() { member });
            }
        }

        /// <summary>
        /// Leaves under the member, down to the given level.
        /// </summary>
        protected virtual Expression CreatesLeavesExpression(HierarchyMemberReference member, HierarchyLevelDefinition level) {
            return new FunctionCall("DESCENDANTS", new List<Expression>(3) { member, new LevelReference(level), Flag.Leaves });
        }

        /// <summary>
        /// All leaves of the hierarchy, taken from the hierarchy reference down to its last level;
        /// used as the whole hierarchy wherever a true or NOT operand needs a universe.
        /// </summary>
        protected virtual Expression CreatesLeavesExpression(HierarchyDefinition hierarchy) {
            return new FunctionCall(
                "DESCENDANTS",
                new HierarchyReference(hierarchy), new LevelReference(hierarchy.Levels.Last()), Flag.Leaves);
        }

        /// <summary>
        /// CURRENTMEMBER makes the set evaluate per tuple inside FILTER instead of for a fixed
        /// member.
        /// </summary>
        protected virtual Expression CreatesLeavesExpressionForCurrentMember(HierarchyDefinition hierarchy, LevelReference level) {
            return new FunctionCall(
                "DESCENDANTS",
                new List<Expression>(3)
                    { new DotExpression(new HierarchyReference(hierarchy), new Property("CURRENTMEMBER")), level, Flag.Leaves });
        }

        protected virtual Expression CreateIntersectionExpression(Expression left, Expression right) {
            return new FunctionCall("INTERSECT", new List<Expression>(2) { left, right });
        }

        protected virtual Expression CreateDifferenceExpression(Expression left, Expression right) {
            return new FunctionCall("EXCEPT", new List<Expression> { left, right });
        }

        protected virtual Expression CreateCrossJoinExpression(Expression left, Expression right) {
            return new FunctionCall("CROSSJOIN", new List<Expression>(2) { left, right });
        }

        protected virtual Expression CreateUnionExpression(Expression left, Expression right) {
            return new FunctionCall("UNION", new List<Expression>(2) { left, right });
        }

        protected virtual Expression CreateCountExpression(Expression setExpression) {
            return new FunctionCall("COUNT", new List<Expression> { setExpression });
        }

        protected virtual Expression CreateFilterExpression(Expression setExpression, Expression condition) {
            return new FunctionCall("FILTER", new List<Expression>(2) { setExpression, condition });
        }

        /// <summary>
        /// Builds "expression &lt;&gt; 0"; combined with COUNT it keeps tuples whose counted set is
        /// not empty.
        /// </summary>
        protected virtual Expression CreateNotZeroTest(Expression expression) {
            return new NotEqualsExpression(expression, new IntegerValue(0));
        }

        protected virtual Expression CreateSetLiteral(IList<Expression> elements) {
            return new SetLiteral(elements);
        }

        /// <summary>
        /// Hierarchies with one selected level use their expression directly. Others get a named
        /// SetDefinitionExpression so that repeated uses can share one definition after the alias
        /// rewrite. Entries left from earlier calls are not cleared, only overwritten per key.
        /// </summary>
        protected void InitializeSetDefinitions(IEnumerable<KeyValuePair<HierarchyDefinition, Expression>> selectedHierarchiesExpressions) {
            foreach (var hierarchyExpressionPair in selectedHierarchiesExpressions) {
                OrderedHierarchyLevelDefinitionsCollection levels = this.SelectedHierarchiesWithLevels[hierarchyExpressionPair.Key];
                this.SelectedSetDefinitionExpressions[hierarchyExpressionPair.Key]
                    = levels.Count == 1
                          ? hierarchyExpressionPair.Value
                          : new SetDefinitionExpression(
                                hierarchyExpressionPair.Value, this.GenerateSetAliasName(hierarchyExpressionPair.Key));
            }
        }

        /// <summary>
        /// Orders levels ascending by LevelNumber; levels with equal numbers compare as the same
        /// level.
        /// </summary>
        private sealed class SortedLevelComparer : IComparer<HierarchyLevelDefinition> {
            #region IComparer<HierarchyLevelDefinition> Members

            public int Compare(HierarchyLevelDefinition x, HierarchyLevelDefinition y) {
                return x.LevelNumber - y.LevelNumber;
            }

            #endregion
        }

        /// <summary>
        /// Walks the generated tree and counts the occurrences of each alias name.
        /// </summary>
        private class CountSetAliases : QueryWalker {
            private readonly Dictionary<string, int> countMap = new Dictionary<string, int>();

            internal Dictionary<string, int> CountMap {
                get { return this.countMap; }
            }

            public override void Visit(SetDefinitionExpression node) {
                string aliasName = node.AliasName;
                int currentCount;
                if (!this.countMap.TryGetValue(aliasName, out currentCount)) {
                    currentCount = 0;
                }
                // The first occurrence stores 1, and each later one adds 1.
                this.countMap[aliasName] = currentCount + 1;
            }
        }

        /// <summary>
        /// Copy pass that decides, from the counts gathered earlier, how each
        /// SetDefinitionExpression occurrence is emitted; it updates the shared count map as it
        /// goes.
        /// </summary>
        private class FixSetAliasesVisitor : CopyVisitorBase {
            private readonly Dictionary<string, int> countMap;

            internal FixSetAliasesVisitor(Dictionary<string, int> countMap)
                : base(false) {
                this.countMap = countMap;
            }

            public override void Visit(SetDefinitionExpression node) {
                // Example: an alias counted 3 times is kept as a definition at the first
                // occurrence visited, and its count is set to 0. The next two occurrences then
                // become SetReference nodes.
                switch (this.countMap[node.AliasName]) {
                    case 0:
                        // Already defined, refer to it
                        this.Stack.Push(new SetReference(node.AliasName));
                        break;
                    case 1:
                        // Used once, inline it
                        this.Stack.Push(node.Expression);
                        break;
                    default:
                        // Used more than once, keep it
                        this.Stack.Push(node);
                        // ... but mark it as visited
                        this.countMap[node.AliasName] = 0;
                        break;
                }
            }
        }
    }
}
