using System;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx
{
    /// <summary>
    /// Represents an AND-expression containing operands for more than one hierarchy.
    /// </summary>
    /// <remarks>
    /// Example: { { [H1].[p1], [H2].[p2] }, { [H1].[p3], [H2].[p4, *] } }
    /// Currently no checking is done to check if the operands have the
    /// same type or are hierarchies on the same dimension.
    /// </remarks>
    internal class SubCubeMultiHierarchyAndExpression : SubCubeCompositeExpression<SubCubeExpression>
    {
        private SubCubeMultiHierarchyAndExpression(SubCubeExpressionType type, IEnumerable<SubCubeExpression> operands)
            : base(type, operands)
        { }
        public static SubCubeMultiHierarchyAndExpression Create(SubCubeExpressionType type, IEnumerable<SubCubeExpression> operands)
        {
            return new SubCubeMultiHierarchyAndExpression(type, operands);
        }

        public static SubCubeMultiHierarchyAndExpression Create(SubCubeExpressionType type, SubCubeExpression left, SubCubeExpression right)
        {
            // Both operands must share a type. The enumerable overload does no such check.
            if (!left.Type.IsSameTypeAs(right.Type))
            {
                throw new ArgumentException("Create(SubCubeExpressionType, SubCubeExpression, SubCubeExpression): Operands do not have the same type");
            }
            return new SubCubeMultiHierarchyAndExpression(type, new List<SubCubeExpression>(2) { left, right });
        }
        /// <summary>
        /// Double dispatch: the generic And and Or hand off to the right operand, which calls back
        /// into the typed overload.
        /// </summary>
        public override void Accept(SubCubeExpressionVisitor visitor)
        {
            visitor.Visit(this);
        }
        internal override SubCubeExpression InjectTrue(SubCubeExpressionType resultType)
        {
            return new SubCubeMultiHierarchyAndExpression(resultType, SubCubeCommons.InjectTrueInOperands(resultType, this));
        }
        internal override bool IsFalse()
        {
            return false;
        }
        internal override bool IsTrue()
        {
            return false;
        }
        internal override SubCubeExpression Not()
        {
            return new SubCubeNotExpression(this);
        }

        internal override SubCubeExpression And(SubCubeExpression right)
        {
            return right.And(this);
        }
        internal override SubCubeExpression Or(SubCubeExpression right)
        {
            // Defer to right operand
            return right.Or(this);
        }
        internal override SubCubeExpression And(SubCubeGroundSingleHierarchyAndExpression right)
        {
            return AndTheExpression(right);
        }
        internal override SubCubeExpression And(SubCubeSingleHierarchyAndExpression right)
        {
            SubCubeExpressionType type = Type.ExtendedBy(right.Type);
            List<SubCubeExpression> operands = new List<SubCubeExpression>(
                SubCubeCommons.InjectTrueInOperands(type, this));
            operands.AddRange(
                SubCubeCommons.InjectTrueInOperands(type, right));
            return new SubCubeMultiHierarchyAndExpression(type, operands);
        }
        internal override SubCubeExpression And(SubCubeSimpleMultiHierarchyAndExpression right)
        {
            if (Type.IsSameTypeAs(right.Type))
            {
                // Equal expressions AND to themselves; otherwise both are kept without
                // distributing.
                if (CompareExpressionTo(right) != 0)
                {
                    return new SubCubeMultiHierarchyAndExpression(new SubCubeExpressionType(Type), new List<SubCubeExpression> { this, right });
                }
                return this;
            }
            else
            {
                return AndTheExpression(right);
            }
        }
        internal override SubCubeExpression And(SubCubeMultiHierarchyAndExpression right)
        {
            if (Type.IsSameTypeAs(right.Type))
            {
                // SubCube semantics: unions the tuples when we and expressions of same type together
                List<SubCubeExpression> operands = new List<SubCubeExpression>(this.Operands);
                operands.AddRange(right.Operands);
                return new SubCubeMultiHierarchyAndExpression(Type, operands);
            }
            else
            {
                // Different types: both sides are padded to the extended type so that no hierarchy
                // is left unconstrained.
                SubCubeExpressionType type = Type.ExtendedBy(right.Type);
                // We need to add True operands where the other side has operands that is
                // missing, other wise we will get lost in the translation
                List<SubCubeExpression> operands = new List<SubCubeExpression>(
                    SubCubeCommons.InjectTrueInOperands(type, this));
                operands.AddRange(
                    SubCubeCommons.InjectTrueInOperands(type, right));
                return new SubCubeMultiHierarchyAndExpression(type, operands);
            }
        }
        internal override SubCubeExpression And(SubCubeSingleHierarchyOrExpression right)
        {
            return AndTheExpression(right);
        }
        internal override SubCubeExpression And(SubCubeMultiHierarchyOrExpression right)
        {
            if (Type.IsSameTypeAs(right.Type))
            {
                // If this AND equals one of the OR's operands, (X) AND (X OR ...) absorbs to X.
                bool thisConsistsOfRightOperand = right.Operands.Any(rightOperand => CompareTo(rightOperand) == 0);

                if (!thisConsistsOfRightOperand)
                {
                    // SubCube semantics: we do not distribute the ANDs over the ORs, that would balloon into big expressions
                    return new SubCubeMultiHierarchyAndExpression(new SubCubeExpressionType(Type), new List<SubCubeExpression> { this, right });
                }
                else
                {
                    // SubCube semantics: return this
                    return this;
                }
            }
            else
            {
                // We need to extend and pad with True expressions
                return AndTheExpression(right);
            }
        }
        internal override SubCubeExpression And(SubCubeNotExpression right)
        {
            if (Type.IsSameTypeAs(right.Type))
            {
                // SubCube semantics: we assume fully connected cells, so no optimization is possible
                return new SubCubeMultiHierarchyAndExpression(new SubCubeExpressionType(Type), new List<SubCubeExpression> { this, right });
            }
            else
            {
                // We need to extend and pad with True expressions
                return AndTheExpression(right);
            }
        }
        internal override SubCubeExpression And(SubCubeTrueExpression right)
        {
            if (Type.IsSameTypeAs(right.Type))
            {
                // Same-type True is dropped. A different-type True only widens this through
                // padding.
                return this; // SubCube semantics: notice that we do not optimize the "True"
            }
            else
            {
                // We need to extend and pad with True expressions
                SubCubeExpressionType type = Type.ExtendedBy(right.Type);
                // Padding alone carries the True. Its own terms would only add all-members
                // operands.
                return InjectTrue(type); // Ignore the right expression
            }
        }
        internal override SubCubeExpression And(SubCubeFalseExpression right)
        {
            return right;
        }

        internal override SubCubeExpression Or(SubCubeGroundSingleHierarchyAndExpression right)
        {
            // The OR expression is incapable of putting things into the correct order. 
            // there is also not that much to gain by doing this, so we just handle
            // the situation where the expression to the right is empty in the called.
            // Furhtermore missing operands we also handled in the called. 
            return OrTheExpression(right);
        }

        internal override SubCubeExpression Or(SubCubeSingleHierarchyAndExpression right)
        {
            // The OR expression is incapable of putting things into the correct order. 
            // There is also not that much to gain by doing this, so we just handle
            // the situation where the expression to the right is empty in the called.
            // Furhtermore missing operands we also handled in the called. 
            return OrTheExpression(right);
        }

        internal override SubCubeExpression Or(SubCubeSimpleMultiHierarchyAndExpression right)
        {
            // Any of the lexically less operands can absorb the expression 
            // due to the lexical order
            bool madeOptimization = Operands.Any(operand => operand.CompareTo(right) == 0);

            return madeOptimization ? right : OrTheExpression(right);
        }

        internal override SubCubeExpression Or(SubCubeMultiHierarchyAndExpression right)
        {
            if (Type.IsSameTypeAs(right.Type))
            {
                // Identical ANDs of the same type collapse to this.
                bool wasOptimizedAway = CompareExpressionTo(right) == 0;

                // SubCube semantics: remove enclosed
                if (wasOptimizedAway)
                {
                    return this;
                }
                else
                {
                    SubCubeMultiHierarchyAndExpression superSet;
                    // When one side's operands are a subset of the other's, FindOperandSubset
                    // yields the enclosing expression, which replaces the OR.
                    bool isSubset = SubCubeCommons.FindOperandSubset(this, right, out superSet);

                    if (isSubset)
                    {
                        return superSet;
                    }
                    else
                    {
                        // SubCube semantics: we do not distribute the ORs over the ANDs, that would balloon into big expressions
                        return SubCubeMultiHierarchyOrExpression.Create(new SubCubeExpressionType(Type), this, right);
                    }
                }
            }
            else
            {
                return OrTheExpression(right);
            }
        }
        internal override SubCubeExpression Or(SubCubeSingleHierarchyOrExpression right)
        {
            // Call the dispatch method
            return right.Or(this);
        }
        internal override SubCubeExpression Or(SubCubeMultiHierarchyOrExpression right)
        {
            // Call the dispatch method
            return right.Or(this);
        }
        internal override SubCubeExpression Or(SubCubeNotExpression right)
        {
            if (Type.IsSameTypeAs(right.Type))
            {
                // A NOT matching one of this AND's operands absorbs the OR and is returned on its
                // own.
                bool madeOptimization = Operands.Any(operand => operand.CompareTo(right) == 0);

                if (madeOptimization)
                {
                    return right;
                }
                else
                {
                    // SubCube semantics: we do not distribute the ORs over the ANDs, that would balloon into big expressions
                    return SubCubeMultiHierarchyOrExpression.Create(new SubCubeExpressionType(Type), this, right);
                }
            }
            else
            {
                return OrTheExpression(right);
            }
        }
        internal override SubCubeExpression Or(SubCubeTrueExpression right)
        {
            return right;
        }
        internal override SubCubeExpression Or(SubCubeFalseExpression right)
        {
            return this;
        }
        protected override int CompareExpressionTo(SubCubeExpression right)
        {
            int lexComparison = LexicalCompareTypeWith(right);
            if (lexComparison != 0)
            {
                return lexComparison;
            }
            // The cast holds because a zero lexical type comparison is taken here to mean right is
            // the same class.
            return CompareOperands((SubCubeMultiHierarchyAndExpression)right);
        }

        /// <summary>
        /// Pads each of this expression's operands individually, but pads right as one unit. The
        /// result is therefore this operand list plus one extra operand.
        /// </summary>
        private SubCubeMultiHierarchyAndExpression AndTheExpression(SubCubeExpression right)
        {
            SubCubeExpressionType type = Type.ExtendedBy(right.Type);
            List<SubCubeExpression> operands = new List<SubCubeExpression>(
                SubCubeCommons.InjectTrueInOperands(type, this));
            operands.Add(
                right.InjectTrue(type));
            return new SubCubeMultiHierarchyAndExpression(type, operands);
        }
        /// <summary>
        /// Both sides are padded to the extended type before being wrapped in a two-operand OR.
        /// Mixed-type operands are never combined.
        /// </summary>
        private SubCubeMultiHierarchyOrExpression OrTheExpression(SubCubeExpression right)
        {
            // We need to "Extend and Pad" the elements and then apply the OR
            SubCubeExpressionType type = Type.ExtendedBy(right.Type);
            SubCubeExpression left = InjectTrue(type);
            SubCubeExpression rightValue = right.InjectTrue(type);
            return SubCubeMultiHierarchyOrExpression.Create(type, left, rightValue);
        }
    }
    /// <summary>
    /// Any expression with more than one level, n > 1
    /// excluding AND that does not consist of AND Or NOT operands
    /// </summary>
    /// <remarks>
    /// Example: { ... } or { ... } or NOT({...})
    /// </remarks>
    internal class SubCubeMultiHierarchyOrExpression : SubCubeCompositeExpression<SubCubeExpression>
    {
        private SubCubeMultiHierarchyOrExpression(SubCubeExpressionType type, IEnumerable<SubCubeExpression> operands)
            : base(type, operands)
        {
        }

        public static SubCubeMultiHierarchyOrExpression Create(SubCubeExpressionType type, IEnumerable<SubCubeExpression> operands)
        {
            return new SubCubeMultiHierarchyOrExpression(type, operands);
        }

        public static SubCubeMultiHierarchyOrExpression Create(SubCubeExpressionType type, SubCubeExpression left, SubCubeExpression right)
        {
            return new SubCubeMultiHierarchyOrExpression(type, new List<SubCubeExpression>(2) { left, right });
        }

        public override void Accept(SubCubeExpressionVisitor visitor)
        {
            visitor.Visit(this);
        }

        internal override SubCubeExpression InjectTrue(SubCubeExpressionType resultType)
        {
            return new SubCubeMultiHierarchyOrExpression(resultType, SubCubeCommons.InjectTrueInOperands(resultType, this));
        }

        internal override bool IsFalse()
        {
            return false;
        }

        internal override bool IsTrue()
        {
            return false;
        }

        internal override SubCubeExpression And(SubCubeExpression right)
        {
            return right.And(this); // SubCube semantics: always defer to right for double dispatch
        }
        internal override SubCubeExpression Or(SubCubeExpression right)
        {
            return right.Or(this); // SubCube semantics: always defer to right for double dispatch
        }
        internal override SubCubeExpression Not()
        {
            return new SubCubeNotExpression(this);
        }

        #region And

        internal override SubCubeExpression And(SubCubeGroundSingleHierarchyAndExpression right)
        {
            // Just re-dispatch due to symmetry
            return right.And(this);
        }
        internal override SubCubeExpression And(SubCubeSingleHierarchyAndExpression right)
        {
            // Just re-dispatch due to symmetry
            return right.And(this);
        }
        internal override SubCubeExpression And(SubCubeSimpleMultiHierarchyAndExpression right)
        {
            // Just re-dispatch due to symmetry
            return right.And(this);
        }
        internal override SubCubeExpression And(SubCubeMultiHierarchyAndExpression right)
        {
            // Just re-dispatch due to symmetry
            return right.And(this);
        }
        internal override SubCubeExpression And(SubCubeSingleHierarchyOrExpression right)
        {
            return AndTheExpression(right);
        }

        internal override SubCubeExpression And(SubCubeMultiHierarchyOrExpression right)
        {
            if (Type.IsSameTypeAs(right.Type))
            {
                // Identical ORs of the same type AND to themselves.
                bool thisConsistsOfRightOperands = CompareExpressionTo(right) == 0;

                if (thisConsistsOfRightOperands)
                {
                    return this;
                }
                else
                {
                    SubCubeMultiHierarchyOrExpression subset;

                    // A subset relation between the two ORs yields the narrower OR as the AND
                    // result.
                    bool isSubset = SubCubeCommons.FindOperandSubset(this, right, out subset);

                    if (isSubset)
                    {
                        return subset;
                    }
                    else
                    {
                        // SubCube semantics: we do not distribute the OR into an AND, that would result in
                        // massive rising of expression size
                        return SubCubeMultiHierarchyAndExpression.Create(new SubCubeExpressionType(Type), this, right);
                    }
                }
            }
            else
            {
                return AndTheExpression(right);
            }
        }
        internal override SubCubeExpression And(SubCubeNotExpression right)
        {
            // A single-hierarchy NOT is pushed into each operand through
            // AndSingleHierarchyExpression rather than wrapped, which keeps the tree flat.
            if (right.Type.IsSingleHierarchy)
            {
                return AndSingleHierarchyExpression(right);
            }

            if (Type.IsSameTypeAs(right.Type))
            {
                // If the NOT already equals one of the OR operands, the AND of that OR with it
                // reduces to the NOT alone.
                bool hasOptimization = Operands.Any(operand => operand.CompareTo(right) == 0);
                if (hasOptimization)
                {
                    return right;
                }
                else
                {
                    return SubCubeMultiHierarchyAndExpression.Create(new SubCubeExpressionType(Type), this, right);
                }
            }
            else
            {
                return AndTheExpression(right);
            }
        }
        internal override SubCubeExpression And(SubCubeFalseExpression right)
        {
            // SubCube semantics: Any operands are lexically less than False, optimize away
            return right;
        }
        internal override SubCubeExpression And(SubCubeTrueExpression right)
        {
            if (Type.IsSameTypeAs(right.Type))
            {
                // SubCube semantics: no optimization for matching types
                return this;
            }
            else
            {
                // Pad this expression to the extended type; the True operand adds nothing.
                SubCubeExpressionType type = Type.ExtendedBy(right.Type);
                return InjectTrue(type);
            }
        }
        #endregion

        #region Or

        internal override SubCubeExpression Or(SubCubeGroundSingleHierarchyAndExpression right)
        {
            return OrTheExpression(right);
        }
        internal override SubCubeExpression Or(SubCubeSingleHierarchyAndExpression right)
        {
            return OrTheExpression(right);
        }
        internal override SubCubeExpression Or(SubCubeSimpleMultiHierarchyAndExpression right)
        {
            // We can union the ground hierarchies when the types match
            if (Type.IsSameTypeAs(right.Type))
            {
                // Build an or expression with all the operands
                List<SubCubeExpression> operands = new List<SubCubeExpression>(Operands.Count + 1);
                // Check if we have a ground expression to optimize for
                bool wasOptimized = false;
                foreach (SubCubeExpression operand in Operands)
                {
                    // Only the first successful merge with right is taken. Once wasOptimized is
                    // set, later operands are copied unchanged, so right is absorbed at most once.
                    SubCubeSimpleMultiHierarchyAndExpression operandAsGroundExpression = wasOptimized ? null : operand as SubCubeSimpleMultiHierarchyAndExpression;

                    if (operandAsGroundExpression != null)
                    {
                        SubCubeSimpleMultiHierarchyAndExpression optimizedOperand = SubCubeSimpleMultiHierarchyAndExpression.SameTypeOrOptimization(operandAsGroundExpression, right);

                        if (optimizedOperand != null)
                        {
                            operands.Add(optimizedOperand);
                            wasOptimized = true;
                        }
                        else
                        {
                            operands.Add(operand);
                        }
                    }
                    else
                    {
                        operands.Add(operand);
                    }
                }
                
                // Add the operand if there no optimization was made
                if (!wasOptimized)
                {
                    operands.Add(right);
                }
                return new SubCubeMultiHierarchyOrExpression(new SubCubeExpressionType(Type), operands);
            }
            else
            {
                return OrTheExpression(right);
            }
        }
        internal override SubCubeExpression Or(SubCubeMultiHierarchyAndExpression right)
        {
            if (Type.IsSameTypeAs(right.Type))
            {
                // (A OR B) OR (X AND (A OR B) ...) reduces to this OR, because the AND is
                // enclosed.
                bool otherConsistsOfSubset = right.Operands.Any(rightOperand => CompareTo(rightOperand) == 0);

                if (otherConsistsOfSubset)
                {
                    // SubCube semantics: remove enclosed
                    return this;
                }
                else
                {
                    // Unless this OR already appears inside right, right is appended as one more
                    // operand.
                    List<SubCubeExpression> operands = new List<SubCubeExpression>(Operands) { right };
                    return new SubCubeMultiHierarchyOrExpression(new SubCubeExpressionType(Type), operands);
                }
            }
            else
            {
                return OrTheExpression(right);
            }
        }
        /// <summary>
        /// Flattens both ORs' padded operands into one OR of the extended type. This is valid
        /// because OR is associative.
        /// </summary>
        internal override SubCubeExpression Or(SubCubeSingleHierarchyOrExpression right)
        {
            SubCubeExpressionType type = Type.ExtendedBy(right.Type);
            List<SubCubeExpression> operands = new List<SubCubeExpression>(
                SubCubeCommons.InjectTrueInOperands(type, this));
            operands.AddRange(
                SubCubeCommons.InjectTrueInOperands(type, right));
            return new SubCubeMultiHierarchyOrExpression(type, operands);
        }
        internal override SubCubeExpression Or(SubCubeMultiHierarchyOrExpression right)
        {
            if (Type.IsSameTypeAs(right.Type))
            {
                // SubCube semantics: ground hierarchies that is the
                // same can be ORed together

                List<SubCubeExpression> operands2 = new List<SubCubeExpression>(right.Operands);
                List<SubCubeExpression> operands = new List<SubCubeExpression>();

                foreach (SubCubeExpression operand in Operands)
                {
                    SubCubeSimpleMultiHierarchyAndExpression operandAndExpression = operand as SubCubeSimpleMultiHierarchyAndExpression;

                    if (operandAndExpression == null)
                    {
                        operands.Add(operand);
                    }
                    else
                    {
                        bool isOptimized = false;
                        for (int i = 0; i < operands2.Count; i++)
                        {
                            SubCubeSimpleMultiHierarchyAndExpression operandAndExpression2 = operands2[i] as SubCubeSimpleMultiHierarchyAndExpression;

                            if (operandAndExpression2 != null)
                            {
                                SubCubeSimpleMultiHierarchyAndExpression simpleMultiHierarchyAndExpression =
                                    SubCubeSimpleMultiHierarchyAndExpression.SameTypeOrOptimization(operandAndExpression, operandAndExpression2);
                                if (simpleMultiHierarchyAndExpression != null)
                                {
                                    operands.Add(simpleMultiHierarchyAndExpression);
                                    isOptimized = true;
                                    // Removing at i and then breaking right away keeps the loop
                                    // index valid, since the list shrinks under it.
                                    operands2.RemoveAt(i); // Remove the used value, it may not be used again
                                    break;
                                }
                            }
                        }
                        if (!isOptimized)
                        {
                            operands.Add(operandAndExpression);
                        }
                    }
                }

                // Right operands that merged with nothing keep their original relative order.
                operands.AddRange(operands2);

                return new SubCubeMultiHierarchyOrExpression(Type, operands);
            }
            else
            {
                // We always "Extend and Pad" the elements and then apply the OR
                SubCubeExpressionType type = Type.ExtendedBy(right.Type);
                List<SubCubeExpression> operands = new List<SubCubeExpression>(
                    SubCubeCommons.InjectTrueInOperands(type, this));
                operands.AddRange(
                    SubCubeCommons.InjectTrueInOperands(type, right));
                return new SubCubeMultiHierarchyOrExpression(type, operands);
            }
        }
        internal override SubCubeExpression Or(SubCubeNotExpression right)
        {
            if (Type.IsSameTypeAs(right.Type))
            {
                // The NOT is appended as another OR operand. Duplicates are not checked here.
                List<SubCubeExpression> operands = new List<SubCubeExpression>(Operands){ right };
                return new SubCubeMultiHierarchyOrExpression(new SubCubeExpressionType(Type), operands);
            }
            else
            {
                return OrTheExpression(right);
            }
        }
        internal override SubCubeExpression Or(SubCubeFalseExpression right)
        {
            return this; // SubCube semantics: any expression is lexically less than False
        }
        internal override SubCubeExpression Or(SubCubeTrueExpression right)
        {
            return right; // SubCube semantics: no optimization for same type, because this is True
        }

        #endregion
        #region Single hierarchy operand "AND" dispatch.

        internal SubCubeExpression AndSingleHierarchyExpression(SubCubeExpression right)
        {
            if (!right.Type.IsSingleHierarchy)
            {
                throw new ArgumentException("SubCubeMultiHierarchyOrExpression.AndSingleHierarchyExpression: Parameter is not a single hierarchy. Degree="
                    + right.Type.Degree.ToString());
            }

            List<SubCubeExpression> filteredOperands = new List<SubCubeExpression>(Operands.Count);

            SubCubeExpressionType resultType;
            
            
            // Distributes a single-hierarchy term over each OR operand. A True result
            // short-circuits the whole OR to True, and False results are dropped because they add
            // nothing to an OR.
            foreach(SubCubeExpression operand in this.Operands)
            {
                SubCubeExpression tmp = operand.And(right);

                if(tmp.IsTrue())
                {
                    // lexical ordering, when this OR collapses to true return true
                    return tmp;
                }
                
                if (!tmp.IsFalse())
                {
                    filteredOperands.Add(tmp);
                }
            }

            resultType = Type.ExtendedBy(right.Type);

            // If every operand ANDed to False, the result is False of the extended type, never an
            // empty OR.
            if (filteredOperands.Count == 0)
            {
                return new SubCubeFalseExpression(resultType);
            }

            return new SubCubeMultiHierarchyOrExpression(resultType, filteredOperands);
        }
        #endregion

        protected override int CompareExpressionTo(SubCubeExpression right)
        {
            int lexComparison = LexicalCompareTypeWith(right);
            if (lexComparison != 0)
            {
                return lexComparison;
            }
            // The downcast relies on the equal lexical type comparison made just above.
            return CompareOperands((SubCubeMultiHierarchyOrExpression)right);
        }

        /// <summary>
        /// Padding this OR as a whole keeps it as one operand of the AND, so the AND is not
        /// distributed over it.
        /// </summary>
        private SubCubeMultiHierarchyAndExpression AndTheExpression(SubCubeExpression right)
        {
            // We need to "Extend and Pad" the elements and then apply the AND
            SubCubeExpressionType type = Type.ExtendedBy(right.Type);
            SubCubeExpression left = InjectTrue(type);
            SubCubeExpression rightValue = right.InjectTrue(type);
            return SubCubeMultiHierarchyAndExpression.Create(type, left, rightValue);
        }
        /// <summary>
        /// Each operand of this OR is padded and flattened into the new OR, with right added as one
        /// padded operand.
        /// </summary>
        private SubCubeMultiHierarchyOrExpression OrTheExpression(SubCubeExpression right)
        {
            // We need to "Extend and Pad" the elements and then apply the OR
            SubCubeExpressionType type = Type.ExtendedBy(right.Type);
            List<SubCubeExpression> operands = new List<SubCubeExpression>(
                SubCubeCommons.InjectTrueInOperands(type, this));
            operands.Add(
                right.InjectTrue(type));
            return new SubCubeMultiHierarchyOrExpression(type, operands);
        }
    }

    /// <summary>
    /// A Not expression is an expression tree that cuts tuples from
    /// a subcube tuple space. 
    /// </summary>
    internal class SubCubeNotExpression : SubCubeExpression
    {
        readonly SubCubeExpression operand;

        /// <summary>
        /// The type is copied from the operand, so a NOT always has the same hierarchy set as the
        /// expression it negates.
        /// </summary>
        internal SubCubeNotExpression(SubCubeExpression operand)
            : base(new SubCubeExpressionType(operand.Type))
        {
            this.operand = operand;
        }

        public SubCubeExpression Operand
        {
            get { return operand; }
        }

        public override void Accept(SubCubeExpressionVisitor visitor)
        {
            visitor.Visit(this);
        }

        internal override SubCubeExpression InjectTrue(SubCubeExpressionType resultType)
        {
            // Padding is applied inside the NOT. Padding the operand with True terms keeps the
            // negation over the same cells.
            return new SubCubeNotExpression(operand.InjectTrue(resultType));
        }

        /// <returns> True if this is the SubCubeFalseExpression.</returns>
        internal override bool IsFalse()
        {
            return false;
        }

        /// <returns> True if this is the SubCubeTrueExpression.</returns>
        internal override bool IsTrue()
        {
            return false;
        }

        internal override SubCubeExpression And(SubCubeExpression right)
        {
            // Double dispatch to the compile time type
            return right.And(this);
        }
        internal override SubCubeExpression Or(SubCubeExpression right)
        {
            // Double dispatch to the compile time type
            return right.Or(this);
        }
        /// <returns> The operand of this expression.</returns>
        internal override SubCubeExpression Not()
        {
            // Double negation: NOT of a NOT returns the original operand.
            return operand;
        }

        #region And

        internal override SubCubeExpression And(SubCubeGroundSingleHierarchyAndExpression right)
        {
            return right.And(this);
        }
        internal override SubCubeExpression And(SubCubeSingleHierarchyAndExpression right)
        {
            // Dispatch to the more specific types.
            return right.And(this);
        }
        internal override SubCubeExpression And(SubCubeSimpleMultiHierarchyAndExpression right)
        {
            // Due to symmetry dispatch
            return right.And(this);
        }
        internal override SubCubeExpression And(SubCubeMultiHierarchyAndExpression right)
        {
            // Due to symmetry dispatch
            return right.And(this);
        }
        internal override SubCubeExpression And(SubCubeSingleHierarchyOrExpression right)
        {
            // Due to symmetry dispatch
            return right.And(this);
        }
        internal override SubCubeExpression And(SubCubeMultiHierarchyOrExpression right)
        {
            // Due to symmetry dispatch
            return right.And(this);
        }

        internal override SubCubeExpression And(SubCubeNotExpression right)
        {
            // Equal NOTs collapse to one. Same-type NOTs use De Morgan: NOT a AND NOT b becomes
            // NOT(a OR b).
            if (0 == CompareExpressionTo(right))
            {
                // SubCube semantics: Lexically ordered the same so no optimization
                return this;
            }
            else if (Type.IsSameTypeAs(right.Type))
            {
                // SubCube semantics: Make an OR of the operand NOTed
                return operand.Or(right.operand).Not();
            }
            else
            {
                // Otherwise inject true and create a tree with AND
                SubCubeExpressionType type = Type.ExtendedBy(right.Type);

                SubCubeExpression left = this.InjectTrue(type);
                SubCubeExpression rightValue = right.InjectTrue(type);

                return SubCubeMultiHierarchyAndExpression.Create(type, left, rightValue);
            }
        }
        internal override SubCubeExpression And(SubCubeFalseExpression right)
        {
            // SubCube semantics: FALSE is lexically before any other element. Grafting NOT on false would be wrong
            return right;
        }
        internal override SubCubeExpression And(SubCubeTrueExpression right)
        {
            if (Type.IsSameTypeAs(right.Type))
            {
                // SubCube semantics: no optimization for same type
                return this;
            }
            else
            {
                // Otherwise inject true and return
                SubCubeExpressionType type = Type.ExtendedBy(right.Type);

                return this.InjectTrue(type);
            }
        }

        #endregion
        #region Or

        internal override SubCubeExpression Or(SubCubeGroundSingleHierarchyAndExpression right)
        {
            // Due to symmetry dispatch
            return right.Or(this);
        }
        internal override SubCubeExpression Or(SubCubeSingleHierarchyAndExpression right)
        {
            // Due to symmetry dispatch
            return right.Or(this);
        }
        internal override SubCubeExpression Or(SubCubeSimpleMultiHierarchyAndExpression right)
        {
            // Due to symmetry dispatch
            return right.Or(this);
        }
        internal override SubCubeExpression Or(SubCubeMultiHierarchyAndExpression right)
        {
            // Due to symmetry dispatch
            return right.Or(this);
        }
        internal override SubCubeExpression Or(SubCubeSingleHierarchyOrExpression right)
        {
            // Due to symmetry dispatch
            return right.Or(this);
        }
        internal override SubCubeExpression Or(SubCubeMultiHierarchyOrExpression right)
        {
            // Due to symmetry dispatch
            return right.Or(this);
        }

        internal override SubCubeExpression Or(SubCubeNotExpression right)
        {
            if (0 == CompareExpressionTo(right))
            {
                // SubCube semantics: lexically the same: no optimization
                return this;
            }
            else if (Type.IsSameTypeAs(right.Type))
            {
                // SubCube semantics: Lexically they have the same level and are sorted, so create a NOT expression
                return operand.And(right.operand).Not();
            }
            else
            {
                SubCubeExpressionType type = Type.ExtendedBy(right.Type);

                SubCubeExpression left = this.InjectTrue(type);
                SubCubeExpression rightValue = right.InjectTrue(type);

                return SubCubeMultiHierarchyOrExpression.Create(type, left, rightValue);
            }
        }
        internal override SubCubeExpression Or(SubCubeFalseExpression right)
        {
            return this;
        }
        internal override SubCubeExpression Or(SubCubeTrueExpression right)
        {
            return right;
        }

        #endregion
        /// <summary>
        /// Types are compared lexically first. Only same-type NOTs compare their operands, which
        /// makes the downcast safe.
        /// </summary>
        protected override int CompareExpressionTo(SubCubeExpression right)
        {
            int lexComparison = LexicalCompareTypeWith(right);
            if (lexComparison == 0)
            {
                return CompareExpressionTo((SubCubeNotExpression)right);
            }
            else
            {
                return lexComparison;
            }
        }
        private int CompareExpressionTo(SubCubeNotExpression right)
        {
            return operand.CompareTo(right.Operand);
        }
    }
}
