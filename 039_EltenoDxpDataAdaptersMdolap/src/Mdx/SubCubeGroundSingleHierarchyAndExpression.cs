using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;
using static Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query.Identifier;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx {
    using HierarchyDefinition = Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment.HierarchyDefinition;
    /// <summary>
    /// This class represents a conjunction of <see cref="InHierarchyLevelMembersExpression"/>s on one hierarchy.
    /// These <see cref="InHierarchyLevelMembersExpression"/> are unique by the left part, i.e. there is a 
    /// one to one mapping from every LevelReference to an InHierarchyLevelMembersExpression.
    /// </summary>
    /// <remarks>
    /// This class does not have children but it could be seen as a subclass of <see cref="SubCubeExpressionNary"/> 
    /// so that all operations on operands are inherited from that class. 
    /// </remarks>
    internal class SubCubeGroundSingleHierarchyAndExpression : SubCubeExpression {
        /// <summary>
        /// This is a dictionary for easy inspection of the unique left levels 
        /// and their corresponding right sets of members. It is a sorted dictionary on the levels.
        /// </summary>
        private readonly SortedDictionary<LevelReference, InHierarchyLevelMembersExpression> operandsDict =
            new SortedDictionary<LevelReference, InHierarchyLevelMembersExpression>(new LevelReference.LevelNumberComparer());

        /// <summary>
        /// The constructor of SubCubeGroundSingleHierarchyAndExpression.
        /// </summary>
        /// <param name="inHierarchyLevelMembersExpression">
        /// A hierarchy level expression that this and expression is based on.
        /// </param>
        internal SubCubeGroundSingleHierarchyAndExpression(InHierarchyLevelMembersExpression inHierarchyLevelMembersExpression) :
            base(new SubCubeExpressionType(inHierarchyLevelMembersExpression.Left.UnderlyingLevel.ParentHierarchy)) {
            // The dictionary is keyed by the expression's Left level. This is how the one-to-one
            // mapping from level to expression is kept.
            operandsDict[inHierarchyLevelMembersExpression.Left] = inHierarchyLevelMembersExpression;
        }

        /// <summary>
        /// The constructor that only specifies the type of the subcube expression.
        /// </summary>
        /// <param name="type">The type.</param>
        private SubCubeGroundSingleHierarchyAndExpression(SubCubeExpressionType type) : base(type) {
        }

        /// <summary>
        /// The operands of this hierarchy conjunction.
        /// </summary>
        public SortedDictionary<LevelReference, InHierarchyLevelMembersExpression> Operands {
            get {
                return operandsDict;
            }
        }

        /// <summary>
        /// Visitor pattern.
        /// Accepts a subcube expression visitor.
        /// This method is part of the visitor design pattern.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(SubCubeExpressionVisitor visitor) {
            visitor.Visit(this);
        }

        /// <summary>
        /// Adds the ground expression(s) needed for this expression to become a valid
        /// expression of the specified type. The result is a SubCubeSimpleMultiHierarchyAndExpression
        /// with this ground expression together with one true subcube expression per hierarchy
        /// of the result type that is not included in this type.
        /// </summary>
        /// <param name="resultType">The result type.</param>
        /// <returns>The ground expression extended by true for a given type</returns>
        internal override SubCubeExpression InjectTrue(SubCubeExpressionType resultType) {
            List<SubCubeExpression> operands = new List<SubCubeExpression> { this };
            // Each hierarchy of the result type that is missing from this type gets a true
            // expression, which leaves that hierarchy unrestricted. The set of rows selected is
            // therefore unchanged.
            foreach (HierarchyDefinition unit in resultType.Except(Type)) {
                operands.Add(new SubCubeTrueExpression(unit));
            }
            return SubCubeSimpleMultiHierarchyAndExpression.Create(resultType, operands);
        }

        /// <summary>
        /// A ground expression is never known to be false.
        /// </summary>
        /// <returns>Always false.</returns>
        internal override bool IsFalse() {
            // A ground expression always holds at least one level restriction. This class never
            // reports it as constant false, even when its member set is empty.
            return false;
        }

        /// <summary>
        /// A ground expression is never known to be true.
        /// </summary>
        /// <returns>Always false.</returns>
        internal override bool IsTrue() {
            return false;
        }

        #region Logical operators
        /// <summary>
        /// Not : boolean --> boolean. 
        /// Logical "not", unary operator where the right operator is not specified in the command. 
        /// This method is part of the design pattern "multiple dispatch".
        /// </summary>
        /// <returns>An expression representing "not" in front of this expression.</returns>
        internal override SubCubeExpression Not() {
            // Only a conjunction on a single level can be negated in place, by flipping the
            // Negated flag of its one expression. The negation of a conjunction over several
            // levels is not a single In expression, so it is wrapped in a not expression.
            if (operandsDict.Count != 1) {
                return new SubCubeNotExpression(this);
            }
            // We known there is one element in the collection of operands
            // Get the level and the corresponding expression.
            LevelReference level = operandsDict.Keys.First();
            InHierarchyLevelMembersExpression inHierarchyExpression = operandsDict[level];
            // Create copy of the subcube expression and override the operand with
            // a new expression with the negated flag inverted.
            SubCubeGroundSingleHierarchyAndExpression result = new SubCubeGroundSingleHierarchyAndExpression(Type) {
                operandsDict = {
                    [level] = new InHierarchyLevelMembersExpression(inHierarchyExpression.Left,
                                               inHierarchyExpression.NamingLevel,
                                               inHierarchyExpression.Right, !inHierarchyExpression.Negated)
                }
            };
            return result;
        }


        /// <summary>
        /// A conjunction.
        /// Intersection of all, i.e. and.
        /// This method is part of the design pattern "multiple dispatch",
        /// but part of the process is delegated to the right operand.
        /// </summary>
        /// <param name="right">The right operand.</param>
        /// <returns>The new subcube expression type when after the operator is applied.</returns>
        internal override SubCubeExpression And(SubCubeExpression right) {
            // The call is passed to the right operand. Its runtime type then chooses the overload
            // that takes this class, which completes the double dispatch.
            return right.And(this);
        }

        /// <summary>
        /// The disjunction operator <code>this OR right</code>, where right is 
        /// a boolean subcube expression.
        /// This method is part of the design pattern "multiple dispatch",
        /// but part of the process is delegated to the right operand.
        /// </summary>
        /// <param name="right">The right operand</param>
        /// <returns>The resulting boolean subcube expression type.</returns>
        internal override SubCubeExpression Or(SubCubeExpression right) {
            // The call is passed to the right operand, which completes the double dispatch for Or
            // in the same way as for And.
            return right.Or(this);
        }

        /// <summary>
        /// The conjunction operator this AND right, where right is 
        /// a SubCubeGroundSingleHierarchyAndExpression.
        /// </summary>
        /// <param name="right">The right operand</param>
        /// <returns>The new subcube expression type when after the operator is applied.</returns>
        internal override SubCubeExpression And(SubCubeGroundSingleHierarchyAndExpression right) {
            if (!Type.IsSameTypeAs(right.Type)) {
                return SubCubeSimpleMultiHierarchyAndExpression.Create(this, right);
            }
            // Both hierarchy traversal sets are defined in the same multidimensional space.
            SubCubeGroundSingleHierarchyAndExpression result =
                new SubCubeGroundSingleHierarchyAndExpression(new SubCubeExpressionType(Type));
            // First loop over this expression
            foreach (KeyValuePair<LevelReference, InHierarchyLevelMembersExpression> leftKeyValuePair in operandsDict) {
                // Look for common level
                LevelReference leftLevel = leftKeyValuePair.Key;
                InHierarchyLevelMembersExpression leftInHierarchyLevelMembersExpression = leftKeyValuePair.Value;
                // Look for a right element with the same key
                InHierarchyLevelMembersExpression rightInHierarchyLevelMembersExpression;
                // Levels present on both sides are merged into one expression on that level. This
                // keeps the rule that each level appears at most once in operandsDict.
                if (right.operandsDict.TryGetValue(leftLevel, out rightInHierarchyLevelMembersExpression)) {
                    // The result is an expression on one level.
                    InHierarchyLevelMembersExpression trans = AndTransform(leftInHierarchyLevelMembersExpression, rightInHierarchyLevelMembersExpression);
                    // A positive selection with no members selects nothing, so the whole
                    // conjunction is false and the remaining levels need not be looked at. A
                    // negated empty set excludes nothing and is kept as an operand.
                    if (!trans.Negated && trans.Right.Count == 0) {
                        // Non negated, empty so this is is a singleHierarchyFalse expression
                        return new SubCubeFalseExpression(new SubCubeExpressionType(Type));
                    }
                    result.operandsDict[leftLevel] = trans;
                }
                else {
                    // This level is not restricted by the other operand, so it is kept as it is.
                    result.operandsDict[leftLevel] = leftInHierarchyLevelMembersExpression;
                }
            }
            // Add the levels from the other operand right, which are missing in this expression's operandsDict
            foreach (KeyValuePair<LevelReference, InHierarchyLevelMembersExpression> rightKeyValuePair in right.operandsDict) {
                LevelReference rightLevel = rightKeyValuePair.Key;
                InHierarchyLevelMembersExpression rightInHierarchyLevelMembersExpression = rightKeyValuePair.Value;
                InHierarchyLevelMembersExpression ignoreThis;
                // Only levels that the first loop did not see are added. Without this check, the
                // merged expression for a shared level would be overwritten by the plain right
                // operand.
                if (!operandsDict.TryGetValue(rightLevel, out ignoreThis)) {
                    result.operandsDict[rightLevel] = rightInHierarchyLevelMembersExpression;
                }
            }
            return result;
        }

        /// <summary>
        /// The conjunction operator this AND right, where right is 
        /// a SubCubeSingleHierarchyAndExpression.
        /// </summary>
        /// <param name="right">The right operand</param>
        /// <returns>The new subcube expression type when after the operator is applied.</returns>
        internal override SubCubeExpression And(SubCubeSingleHierarchyAndExpression right) {
            return right.And(this);
        }

        /// <summary>
        /// The conjunction operator this AND right, where right is 
        /// a SubCubeSimpleMultiHierarchyAndExpression.
        /// </summary>
        /// <param name="right">The right operand</param>
        /// <returns>The new subcube expression type when after the operator is applied.</returns>
        internal override SubCubeExpression And(SubCubeSimpleMultiHierarchyAndExpression right) {
            return right.And(this);
        }

        /// <summary>
        /// The conjunction operator this AND right, where right is 
        /// a SubCubeMultiHierarchyAndExpression.
        /// </summary>
        /// <param name="right">The right operand.</param>
        /// <returns>The new subcube expression type when after the operator is applied.</returns>
        internal override SubCubeExpression And(SubCubeMultiHierarchyAndExpression right) {
            return right.And(this);
        }

        /// <summary>
        /// The conjunction operator this AND right, where right is 
        /// a SubCubeSingleHierarchyOrExpression.
        /// </summary>
        /// <param name="right">The right operand.</param>
        /// <returns>The new subcube expression type when after the operator is applied.</returns>
        internal override SubCubeExpression And(SubCubeSingleHierarchyOrExpression right) {
            if (!Type.IsSameTypeAs(right.Type)) {
                return SubCubeSimpleMultiHierarchyAndExpression.Create(this, right);
            }
            // Both hierarchy traversal sets are defined in the same multidimensional space.
            List<SubCubeExpression> listOfOperands = new List<SubCubeExpression>();
            foreach (SubCubeExpression operand in right.Operands) {
                // If an operand of the disjunction equals this expression, then this expression
                // implies that disjunction, so A and (A or B) gives A.
                if (CompareTo(operand) == 0) {
                    // Optimization: this subcube expression is part of the right operand, AND with this
                    // results in this one.
                    return this;
                }
                // Each operand of the disjunction is combined with this expression, using the
                // distributive law: A and (B or C) gives (A and B) or (A and C).
                SubCubeExpression anded = And(operand);
                // Nested disjunctions on the same hierarchy are flattened into the one operand
                // list.
                if (anded is SubCubeSingleHierarchyOrExpression) {
                    // ((A1 OR A2) OR (A1 OR A3)) becomes (A1 OR A2 OR A3)
                    listOfOperands.AddRange(((SubCubeSingleHierarchyOrExpression)anded).Operands);
                }
                else if (!anded.IsFalse()) {
                    listOfOperands.Add(anded);
                }
                else if (anded.IsTrue()) {
                    return anded;
                }
            }
            // Now when all operands are ANDed.
            if (listOfOperands.Count == 0) { // false,
                return new SubCubeFalseExpression(new SubCubeExpressionType(Type));
            }
            // A disjunction with a single operand is just that operand.
            if (listOfOperands.Count == 1) { // one operand
                return listOfOperands.First();
            }
            // More than one operand
            return new SubCubeSingleHierarchyOrExpression(new SubCubeExpressionType(Type), listOfOperands);
        }

        /// <summary>
        /// The conjunction operator this AND right, where right is 
        /// a SubCubeMultiHierarchyOrExpression.
        /// </summary>
        /// <param name="right">The right operand</param>
        /// <returns>The new subcube expression type when after the operator is applied.</returns>
        internal override SubCubeExpression And(SubCubeMultiHierarchyOrExpression right) {
            // The multi-hierarchy disjunction handles the combination with an expression on a
            // single hierarchy.
            return right.AndSingleHierarchyExpression(this);
        }

        /// <summary>
        /// The conjunction operator this AND right, where right is 
        /// a SubCubeNotExpression.
        /// </summary>
        /// <param name="right">The right operand</param>
        /// <returns>The new subcube expression type when after the operator is applied.</returns>
        internal override SubCubeExpression And(SubCubeNotExpression right) {
            if (Type.IsSameTypeAs(right.Type)) {
                // Both hierarchy traversal sets are defined in the same multidimensional space.
                if (CompareTo(right.Operand) == 0) {
                    return new SubCubeFalseExpression(new SubCubeExpressionType(Type));
                }
                return new SubCubeSingleHierarchyAndExpression(this, right);
            }
            // Both hierarchy traversal sets are defined in a different multidimensional space
            if (right.Type.IsSingleHierarchy) {
                return SubCubeSimpleMultiHierarchyAndExpression.Create(this, right);
            }
            return AndTheExpression(right);
        }

        /// <summary>
        /// The conjunction operator this AND right, where right is 
        /// a SubCubeTrueExpression.
        /// </summary>
        /// <param name="right">The right operand</param>
        /// <returns>The new subcube expression type when after the operator is applied.</returns>
        internal override SubCubeExpression And(SubCubeTrueExpression right) {
            // True on the same type is the identity for conjunction.
            if (Type.CompareTo(right.Type) == 0) {
                // True is the identity element for conjunction.
                return this;
            }
            // True on another single hierarchy becomes one operand of a simple multi-hierarchy
            // conjunction.
            if (right.Type.IsSingleHierarchy) {
                return SubCubeSimpleMultiHierarchyAndExpression.Create(this, right);
            }
            // In the remaining case the type of the true operand covers several hierarchies. This
            // expression is extended by true on each hierarchy that it lacks.
            return InjectTrue(Type.ExtendedBy(right.Type));
        }

        /// <summary>
        /// The conjunction operator this AND right, where right is 
        /// a SubCubeFalseExpression.
        /// </summary>
        /// <param name="right">The right operand</param>
        /// <returns>The new subcube expression type when after the operator is applied.</returns>
        internal override SubCubeExpression And(SubCubeFalseExpression right) {
            // False is the zero element for conjunction.
            return right;
        }

        /// <summary>
        /// The disjunction operator this OR right, where right is 
        /// a SubCubeGroundSingleHierarchyAndExpression.
        /// </summary>
        /// <param name="right">The right operand</param>
        /// <returns>The new subcube expression type when after the operator is applied.</returns>
        internal override SubCubeExpression Or(SubCubeGroundSingleHierarchyAndExpression right) {
            if (!Type.IsSameTypeAs(right.Type)) {
                return OrTheExpression(right);
            }
            // Both hierarchy traversal sets are defined in the same multidimensional space.
            // Optimize
            if (CompareExpressionTo(right) == 0) {
                return this;
            }
            // If both expressions restrict the same single level, the disjunction
            // can be expressed as one expression on that level.
            // Example, (City=1,negated) Or (City=1) becomes (City Not In())
            SubCubeGroundSingleHierarchyAndExpression leftSubCubeExpression;
            SubCubeGroundSingleHierarchyAndExpression rightSubCubeExpression;
            // A single expression can only stand for the disjunction when both sides restrict the
            // same one level. If several levels are involved, the disjunction of the conjunctions
            // cannot be written as one conjunction.
            if (operandsDict.Count == 1 && right.operandsDict.Count == 1) {
                // Now we know there is one element in dict and one in right
                foreach (KeyValuePair<LevelReference, InHierarchyLevelMembersExpression> leftKeyValuePair in operandsDict) {
                    LevelReference leftLevel = leftKeyValuePair.Key;
                    InHierarchyLevelMembersExpression leftInHierarchyLevelMembersExpression = leftKeyValuePair.Value;
                    // Look for a right element with the same key
                    InHierarchyLevelMembersExpression rightInHierarchyLevelMembersExpression;
                    if (right.operandsDict.TryGetValue(leftLevel, out rightInHierarchyLevelMembersExpression)) {
                        SubCubeGroundSingleHierarchyAndExpression returnThis = new SubCubeGroundSingleHierarchyAndExpression(new SubCubeExpressionType(Type));
                        returnThis.operandsDict[leftLevel] = OrTransform(leftInHierarchyLevelMembersExpression, rightInHierarchyLevelMembersExpression);
                        return returnThis;
                    }
                }
            }
            // Find the smaller and the larger one and
            // denote the reordered expressions small and large
            if (operandsDict.Count <= right.operandsDict.Count) {
                leftSubCubeExpression = this;
                rightSubCubeExpression = right;
            }
            else {
                leftSubCubeExpression = right;
                rightSubCubeExpression = this;
            }
            // Find the common levels with structurally equal member selections.
            SortedDictionary<LevelReference, InHierarchyLevelMembersExpression> tempOperandsDict =
                new SortedDictionary<LevelReference, InHierarchyLevelMembersExpression>(new LevelReference.LevelNumberComparer());
            foreach (KeyValuePair<LevelReference, InHierarchyLevelMembersExpression> leftKeyValuePair in leftSubCubeExpression.operandsDict) {
                LevelReference leftLevel = leftKeyValuePair.Key;
                InHierarchyLevelMembersExpression leftInHierarchyLevelMembersExpression = leftKeyValuePair.Value;
                // Look for a right element with the same key
                InHierarchyLevelMembersExpression rightInHierarchyLevelMembersExpression;
                // Levels are matched by the LevelNumberComparer of the dictionary. Member sets are
                // then compared with StructuralCompareTo, so a level counts as common only if its
                // selection and negation are equal on both sides.
                if (rightSubCubeExpression.operandsDict.TryGetValue(leftLevel, out rightInHierarchyLevelMembersExpression) &&
                    leftInHierarchyLevelMembersExpression.StructuralCompareTo(rightInHierarchyLevelMembersExpression) == 0)
                    tempOperandsDict[leftLevel] = leftInHierarchyLevelMembersExpression;
            }
            // For example, (City In{1}) or (City In{1} and Street In{5}) gives (City In{1}). Every
            // level of the smaller expression has the same selection in the larger one, so the
            // larger expression adds restrictions and is included in the smaller one.
            if (tempOperandsDict.Count == leftSubCubeExpression.operandsDict.Count) {
                // All levels of the smaller expression have the same member sets in the larger one,
                // so the smaller expression contains the larger one and is returned.
                return leftSubCubeExpression;
            }
            // No simplification was found, so both operands are kept in a disjunction on this
            // hierarchy.
            return new SubCubeSingleHierarchyOrExpression(this, right);
        }

        /// <summary>
        /// The disjunction operator this OR right, where right is 
        /// a SubCubeSingleHierarchyAndExpression.
        /// </summary>
        /// <param name="right">The right operand</param>
        /// <returns>The new subcube expression type when after the operator is applied.</returns>
        internal override SubCubeExpression Or(SubCubeSingleHierarchyAndExpression right) {
            return right.Or(this);
        }

        /// <summary>
        /// The disjunction operator this OR right, where right is 
        /// a SubCubeSimpleMultiHierarchyAndExpression.
        /// </summary>
        /// <param name="right">The right operand</param>
        /// <returns>The new subcube expression type when after the operator is applied.</returns>
        internal override SubCubeExpression Or(SubCubeSimpleMultiHierarchyAndExpression right) {
            return right.Or(this);
        }

        /// <summary>
        /// The disjunction operator this OR right, where right is 
        /// a SubCubeMultiHierarchyAndExpression.
        /// </summary>
        /// <param name="right">The right operand</param>
        /// <returns>The new subcube expression type when after the operator is applied.</returns>
        internal override SubCubeExpression Or(SubCubeMultiHierarchyAndExpression right) {
            return right.Or(this);
        }

        /// <summary>
        /// The disjunction operator this OR right, where right is 
        /// a SubCubeSingleHierarchyOrExpression.
        /// </summary>
        /// <param name="right">The right operand</param>
        /// <returns>The new subcube expression type when after the operator is applied.</returns>
        internal override SubCubeExpression Or(SubCubeSingleHierarchyOrExpression right) {
            return right.Or(this);
        }

        /// <summary>
        /// The disjunction operator this OR right, where right is 
        /// a SubCubeMultiHierarchyOrExpression.
        /// </summary>
        /// <param name="right">The right operand</param>
        /// <returns>The new subcube expression type when after the operator is applied.</returns>
        internal override SubCubeExpression Or(SubCubeMultiHierarchyOrExpression right) {
            return right.Or(this);
        }

        /// <summary>
        /// The disjunction operator this OR right, where right is 
        /// a SubCubeNotExpression.
        /// </summary>
        /// <param name="right">The right operand</param>
        /// <returns>The new subcube expression type when after the operator is applied.</returns>
        internal override SubCubeExpression Or(SubCubeNotExpression right) {
            if (Type.IsSameTypeAs(right.Type)) {
                // If both are defined in the same multidimensional space and they are opposites
                // the result is true, else an OR expression
                if (CompareTo(right.Operand) == 0) {
                    return new SubCubeTrueExpression(new SubCubeExpressionType(Type));
                }
                return new SubCubeSingleHierarchyOrExpression(this, right);
            }
            return OrTheExpression(right);
        }

        /// <summary>
        /// The disjunction operator this OR right, where right is 
        /// a SubCubeFalseExpression.
        /// </summary>
        /// <param name="right">The right operand</param>
        /// <returns>The new subcube expression type when after the operator is applied.</returns>
        internal override SubCubeExpression Or(SubCubeFalseExpression right) {
            // False is the identity for disjunction.
            return this;
        }

        /// <summary>
        /// The disjunction operator this OR right, where right is 
        /// a SubCubeTrueExpression.
        /// </summary>
        /// <param name="right">The right operand</param>
        /// <returns>The new subcube expression type when after the operator is applied.</returns>
        internal override SubCubeExpression Or(SubCubeTrueExpression right) {
            // True absorbs any operand in a disjunction.
            return right;
        }
        #endregion

        /// <summary>
        /// CompareExpressionTo(right)
        /// Note: Mainly for internal use in the logical operators
        /// to be able to optimize away equal expressions.
        /// </summary>
        /// <param name="right">The right operand.</param>
        /// <returns>0 for equal subcube expressions.</returns>
        protected override int CompareExpressionTo(SubCubeExpression right) {
            // Check on type first
            int returnThis = LexicalCompareTypeWith(right);
            // The type check comes first, so the cast that follows only runs when right is of this
            // class.
            if (returnThis != 0) {
                return returnThis;
            }
            // Types match, assume right is an element of correctly typed class:
            return CompareExpressionTo((SubCubeGroundSingleHierarchyAndExpression)right);
        }

        /// <summary>
        /// Transform conjunction of two In expressions:
        /// Possible since both left and right are on the same level.
        /// </summary>
        /// <param name="leftInHierarchyLevelMembersExpression">
        /// The left In hierarchy level members expression.
        /// </param>
        /// <param name="rightInHierarchyLevelMembersExpression">
        /// The right In hierarchy level members expression.
        /// </param>
        private static InHierarchyLevelMembersExpression AndTransform(InHierarchyLevelMembersExpression leftInHierarchyLevelMembersExpression,
                                                                      InHierarchyLevelMembersExpression rightInHierarchyLevelMembersExpression) {
            // Worked example of the three cases, on members of one level. Both positive: In{A,B,C}
            // and In{B,C,D} gives In{B,C}. Both negated: NotIn{A} and NotIn{B} gives NotIn{A,B}.
            // Mixed: NotIn{A} and In{A,B} gives In{B}. A mixed pair always yields a positive
            // expression, because the excluded members are simply removed from the included ones.
            if (leftInHierarchyLevelMembersExpression.Negated == rightInHierarchyLevelMembersExpression.Negated) {
                // Both left and right are either positive or negative
                SortedSet<HierarchyMemberReference> operands = new SortedSet<HierarchyMemberReference>(leftInHierarchyLevelMembersExpression.Right, new NameSorter());
                if (leftInHierarchyLevelMembersExpression.Negated) {
                    // Both are negated, i.e (-A1 * -A2) then they should be OR:ed (applying de morgans law):
                    // -(A1 + A2) = -A1 * -A2
                    operands.UnionWith(rightInHierarchyLevelMembersExpression.Right);
                }
                else {
                    // Both are positive, i.e (A1 * A2) then they should be intersected:
                    operands.IntersectWith(rightInHierarchyLevelMembersExpression.Right);
                }
                return new InHierarchyLevelMembersExpression(leftInHierarchyLevelMembersExpression.Left,
                                         leftInHierarchyLevelMembersExpression.NamingLevel, operands,
                                         leftInHierarchyLevelMembersExpression.Negated);
            }
            if (leftInHierarchyLevelMembersExpression.Negated) {
                // The right expression is the positive one: right subtract left
                SortedSet<HierarchyMemberReference> operands = leftInHierarchyLevelMembersExpression.Right;
                // Only the copy of the positive side is modified. The negated side's set is used
                // just as the argument to ExceptWith.
                SortedSet<HierarchyMemberReference> subtractOperands =
                    new SortedSet<HierarchyMemberReference>(rightInHierarchyLevelMembersExpression.Right, new NameSorter());
                subtractOperands.ExceptWith(operands);
                return new InHierarchyLevelMembersExpression(leftInHierarchyLevelMembersExpression.Left,
                                         leftInHierarchyLevelMembersExpression.NamingLevel, subtractOperands, false);
            }
            // Here the left side is the positive one and the right side is negated. For example,
            // In{A,B} and NotIn{B} gives In{A}.
            SortedSet<HierarchyMemberReference> operand = rightInHierarchyLevelMembersExpression.Right;
            SortedSet<HierarchyMemberReference> subtractOperand =
                new SortedSet<HierarchyMemberReference>(leftInHierarchyLevelMembersExpression.Right, new NameSorter());
            subtractOperand.ExceptWith(operand);
            return new InHierarchyLevelMembersExpression(leftInHierarchyLevelMembersExpression.Left,
                                     leftInHierarchyLevelMembersExpression.NamingLevel, subtractOperand, false);
        }


        /// <summary>
        /// Transform disjunction of two In expressions:
        /// Possible since both left and right are on the same level.
        /// </summary>
        /// <param name="leftInHierarchyLevelMembersExpression">
        /// The left In hierarchy level members expression.
        /// </param>
        /// <param name="rightInHierarchyLevelMembersExpression">
        /// The right In hierarchy level members expression.
        /// </param>
        private static InHierarchyLevelMembersExpression OrTransform(InHierarchyLevelMembersExpression leftInHierarchyLevelMembersExpression,
                                                                     InHierarchyLevelMembersExpression rightInHierarchyLevelMembersExpression) {
            // Worked example of the three cases. Both positive: In{A} or In{B} gives In{A,B}. Both
            // negated: NotIn{A,B} or NotIn{B,C} gives NotIn{B}. Mixed: NotIn{A,B} or In{B} gives
            // NotIn{A}. A mixed pair always yields a negated expression, because the members the
            // positive side includes are no longer excluded.
            if (leftInHierarchyLevelMembersExpression.Negated == rightInHierarchyLevelMembersExpression.Negated) {
                // Both left and right are either positive or negative
                SortedSet<HierarchyMemberReference> operands = new SortedSet<HierarchyMemberReference>(leftInHierarchyLevelMembersExpression.Right, new NameSorter());
                if (leftInHierarchyLevelMembersExpression.Negated) {
                    // Both are negated, i.e (-A1 + -A2) then they should be intersected (applying de morgans law):
                    // -(A1 * A2) = -A1 + -A2
                    operands.IntersectWith(rightInHierarchyLevelMembersExpression.Right);
                }
                else {
                    // Both are positive, i.e (A1 + A2) then they should be OR:ed:
                    operands.UnionWith(rightInHierarchyLevelMembersExpression.Right);
                }
                return new InHierarchyLevelMembersExpression(leftInHierarchyLevelMembersExpression.Left,
                                         leftInHierarchyLevelMembersExpression.NamingLevel, operands,
                                         leftInHierarchyLevelMembersExpression.Negated);
            }
            // Only a copy of the negated side's set is modified, so the input expressions keep
            // their member sets.
            if (leftInHierarchyLevelMembersExpression.Negated) {
                // left subtract right
                SortedSet<HierarchyMemberReference> subtractOperand = new SortedSet<HierarchyMemberReference>(leftInHierarchyLevelMembersExpression.Right, new NameSorter());
                SortedSet<HierarchyMemberReference> operand = rightInHierarchyLevelMembersExpression.Right;
                subtractOperand.ExceptWith(operand);
                return new InHierarchyLevelMembersExpression(leftInHierarchyLevelMembersExpression.Left,
                                         leftInHierarchyLevelMembersExpression.NamingLevel, subtractOperand, true);
            }
            else {
                // Right subtract left
                SortedSet<HierarchyMemberReference> subtractOperand = new SortedSet<HierarchyMemberReference>(rightInHierarchyLevelMembersExpression.Right, new NameSorter());
                SortedSet<HierarchyMemberReference> operand = leftInHierarchyLevelMembersExpression.Right;
                subtractOperand.ExceptWith(operand);
                return new InHierarchyLevelMembersExpression(leftInHierarchyLevelMembersExpression.Left,
                                         leftInHierarchyLevelMembersExpression.NamingLevel, subtractOperand, true);
            }

        }


        /// <summary>
        /// Comparison of the expression (not the operator)
        /// </summary>
        /// <param name="right">The right expression.</param>
        /// <returns>0 for equal subcube expressions.</returns>
        private int CompareExpressionTo(SubCubeGroundSingleHierarchyAndExpression right) {
            // Check the size is not the same.
            int comparison = operandsDict.Count - right.operandsDict.Count;
            // Expressions with fewer levels sort first, so expressions of different size are never
            // equal.
            if (comparison != 0) {
                return comparison;
            }
            // Checking number of elements is equal, therefore do one loop in parallell.
            SortedDictionary<LevelReference, InHierarchyLevelMembersExpression>.Enumerator leftEnumerator = operandsDict.GetEnumerator();
            SortedDictionary<LevelReference, InHierarchyLevelMembersExpression>.Enumerator rightEnumerator = right.operandsDict.GetEnumerator();
            // The counts are already equal, so both enumerators end together. Both dictionaries
            // use LevelNumberComparer, so their entries come in the same level order and can be
            // compared pairwise.
            while (leftEnumerator.MoveNext() && rightEnumerator.MoveNext()) {
                comparison = leftEnumerator.Current.Key.StructuralCompareTo(rightEnumerator.Current.Key);
                if (comparison != 0) {
                    // Return first difference return.
                    return comparison;
                }
                comparison = leftEnumerator.Current.Value.StructuralCompareTo(rightEnumerator.Current.Value);
                if (comparison != 0) {
                    return comparison;
                }
            }
            return 0;
        }

        /// <summary>
        /// This is an internal algorithm which performs an AND between two expressions coming in from
        /// opposite sides in an And expression.
        /// </summary>
        /// <param name="right">
        /// The right expression. The left subexpression is this expression, see
        /// <see cref="SubCubeExpressionVisitor"/> for further reading on multiple dispatch
        /// in subcubes.
        /// </param>
        /// <returns>A new subcube expression</returns>
        private SubCubeMultiHierarchyAndExpression AndTheExpression(SubCubeExpression right) {
            // Extend the type by the union of the operands
            SubCubeExpressionType leftRightType = Type.ExtendedBy(right.Type);
            // Both operands are extended to the same combined type before they are combined, so
            // the multi-hierarchy conjunction receives operands of equal type.
            SubCubeExpression left = InjectTrue(leftRightType);
            SubCubeExpression rightExpression = right.InjectTrue(leftRightType);
            return SubCubeMultiHierarchyAndExpression.Create(leftRightType, left, rightExpression);
        }

        /// <summary>
        /// This is an internal algorithm which performs an OR between two expressions coming in from
        /// opposite sides in an OR expression.
        /// </summary>
        /// <param name="right">
        /// The right expression. The left subexpression is this expression, see
        /// <see cref="SubCubeExpressionVisitor"/> for further reading on multiple dispatch
        /// in subcubes.
        /// </param>
        /// <returns>A new subcube expression</returns>
        private SubCubeMultiHierarchyOrExpression OrTheExpression(SubCubeExpression right) {
            // Extend the type by the union of the operands
            SubCubeExpressionType leftRightType = Type.ExtendedBy(right.Type);
            // Both operands are extended to the same combined type. The true parts added on the
            // missing hierarchies keep each side's meaning inside the disjunction.
            SubCubeExpression left = InjectTrue(leftRightType);
            SubCubeExpression rightExpression = right.InjectTrue(leftRightType);
            return SubCubeMultiHierarchyOrExpression.Create(leftRightType, left, rightExpression);
        }
    }
}
