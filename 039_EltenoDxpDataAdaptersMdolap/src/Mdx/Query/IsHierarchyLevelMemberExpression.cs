/*
 * Models a test of a level's member against one hierarchy member reference, possibly negated, and
 * merges it into a parent level-member test. It is the child side of the same double dispatch used
 * by InHierarchyLevelMembersExpression: a parent's OptimizePath calls the overload here that
 * matches the parent's type. Key references merge by choosing one key, name references by joining
 * the name paths, and any other mix yields null. Comparison orders by type, then negation, then
 * Left, then Right.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
    internal class IsHierarchyLevelMemberExpression : AbstractHierarchyLevelMembersExpression
    {
        /// <summary>
        /// namingLevel is kept apart from left; the merge code passes the parent's naming level on
        /// to new name references.
        /// </summary>
        public IsHierarchyLevelMemberExpression(LevelReference left, LevelReference namingLevel, HierarchyMemberReference right, bool negated)
            : base(left, negated, namingLevel)
        {
            Right = right;
        }

        public HierarchyMemberReference Right
        {
            get;
            private set;
        }

        internal override AbstractHierarchyLevelMembersExpression DeepCopy()
        {
            return DeepCopyVisitor.Copy(this);
        }

        internal override AbstractHierarchyLevelMembersExpression OptimizePath(AbstractHierarchyLevelMembersExpression child)
        {
            return child.OptimizePathWhenParentIs(this);
        }

        internal override AbstractHierarchyLevelMembersExpression OptimizePathWhenParentIs(IsHierarchyLevelMemberExpression parent)
        {
            // Reached when this node is the child of a parent single-member test; this branch
            // needs key references on both sides.
            var parentRightAsKey = parent.Right as HierarchyMemberKeyReference;
            var childRightAsKey = Right as HierarchyMemberKeyReference;
            if (parentRightAsKey != null && childRightAsKey != null)
            {
                // To avoid having to do multilevel stuffs we assume that the hierarchy matches. The user can't actually construct
                // a query with multi level hierarchies and key refrences, but if the optimizer does we should still just rewrite
                // it to something that at least will work for now.

                if (string.IsNullOrWhiteSpace(Right.UniqueName))
                {
                    // If we don't have a valid child we just copy the path from the parent
                    return new IsHierarchyLevelMemberExpression(parent.Left, parent.NamingLevel, new HierarchyMemberKeyReference(parent.Right.Hierarchy, parent.Right.OwnerLevel, parent.Right.UniqueName), Negated);
                }

                // If we have a valid child, then we just use the child and don't bother with the parent
                return new IsHierarchyLevelMemberExpression(Left, parent.NamingLevel, new HierarchyMemberKeyReference(Right.Hierarchy, Left, Right.UniqueName), Negated);
            }

            var parentRightAsName = parent.Right as HierarchyMemberNameReference;
            var childRightAsName = Right as HierarchyMemberNameReference;
            if (parentRightAsName != null && childRightAsName != null)
            {
                // Parent names come first: parent ["2020"] and child ["Q1"] give the path
                // ["2020","Q1"].
                var path = new List<string>(parentRightAsName.MemberNames.Count + childRightAsName.MemberNames.Count);
                path.AddRange(parentRightAsName.MemberNames);
                path.AddRange(childRightAsName.MemberNames);

                // The merged reference is owned by the child's level Left but named at the
                // parent's naming level.
                return new IsHierarchyLevelMemberExpression(Left, parent.NamingLevel, new HierarchyMemberNameReference(Right.Hierarchy, Left, parent.NamingLevel, path), Negated);
            }

            // no other combinations are currently supported
            return null;
        }

        internal override AbstractHierarchyLevelMembersExpression OptimizePathWhenParentIs(InHierarchyLevelMembersExpression parent)
        {
            // Only a single-member parent gives one path to prefix; zero or several members return
            // null.
            if (parent.Right.Count != 1)
            {
                return null;
            }

            var parentRight = parent.Right.Min;

            var parentRightAsKey = parentRight as HierarchyMemberKeyReference;
            var childRightAsKey = Right as HierarchyMemberKeyReference;
            if (parentRightAsKey != null && childRightAsKey != null)
            {
                // The child's own Right object is reused as is, with only the parent's naming
                // level taken over.
                return new IsHierarchyLevelMemberExpression(Left, parent.NamingLevel, Right, Negated);
            }

            var parentRightAsName = parentRight as HierarchyMemberNameReference;
            var childRightAsName = Right as HierarchyMemberNameReference;
            if (parentRightAsName != null && childRightAsName != null)
            {
                var path = new List<string>(parentRightAsName.MemberNames.Count + childRightAsName.MemberNames.Count);
                path.AddRange(parentRightAsName.MemberNames);
                path.AddRange(childRightAsName.MemberNames);

                return new IsHierarchyLevelMemberExpression(Left, parent.NamingLevel, new HierarchyMemberNameReference(Right.Hierarchy, Left, parent.NamingLevel, path), Negated);
            }

            // no other combinations are currently supported
            return null;
        }

        protected override void AcceptCore(QueryVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected override int StructuralCompareToCore(AbstractSyntaxTreeNode right)
        {
            int lexicalCompare = LexicalCompareTypeWith(right);
            if (lexicalCompare != 0)
            {
                return lexicalCompare;
            }

            return StructuralCompareTo((IsHierarchyLevelMemberExpression)right);
        }

        private int StructuralCompareTo(IsHierarchyLevelMemberExpression right)
        {
            // Non-negated tests sort before negated ones; with equal flags Left decides, and Right
            // breaks remaining ties.
            if (Negated)
            {
                if (!right.Negated)
                {
                    return 1;
                }
            }
            else
            {
                if (right.Negated)
                {
                    return -1;
                }
            }

            int result = Left.StructuralCompareTo(right.Left);
            if (result == 0)
            {
                return Right.StructuralCompareTo(right.Right);
            }

            return result;
        }
    }
}
