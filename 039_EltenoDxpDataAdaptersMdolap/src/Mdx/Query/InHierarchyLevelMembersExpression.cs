/*
 * Models a test of whether a level's member lies in a set of hierarchy member references, possibly
 * negated, and lets nested level-member tests be merged into one. Every public constructor chains
 * to the protected one, which creates Right as a set ordered by HierarchyMembersLexicalSorter, and
 * then fills it. Merging uses double dispatch: a parent's OptimizePath calls
 * child.OptimizePathWhenParentIs(this), so the overload for the parent's concrete type runs on the
 * child, and a null result means the pair is not merged. Structural comparison orders by type,
 * then negation, then Left, then the member sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
    internal class InHierarchyLevelMembersExpression : AbstractHierarchyLevelMembersExpression
    {
        /// <summary>
        /// With no separate naming level, left doubles as the naming level, so member names are
        /// read at the tested level itself.
        /// </summary>
        public InHierarchyLevelMembersExpression(LevelReference left, IEnumerable<HierarchyMemberReference> right, bool negated)
            : this(left, left, right, negated)
        {
        }

        public InHierarchyLevelMembersExpression(LevelReference left, HierarchyMemberReference right, bool negated)
            : this(left, left, right, negated)
        {
        }

        public InHierarchyLevelMembersExpression(LevelReference left, LevelReference namingLevel, IEnumerable<HierarchyMemberReference> right, bool negated)
            : this(left, namingLevel, negated)
        {
            // Right is a SortedSet, so members the sorter treats as equal are stored once; passing
            // the same reference twice leaves a single entry.
            foreach (var member in right)
            {
                Right.Add(member);
            }
        }

        public InHierarchyLevelMembersExpression(LevelReference left, LevelReference namingLevel, HierarchyMemberReference right, bool negated)
            : this(left, namingLevel, negated)
        {
            Right.Add(right);
        }

        protected InHierarchyLevelMembersExpression(LevelReference left, LevelReference namingLevel, bool negated)
            : base(left, negated, namingLevel)
        {
            // The chained constructors run this body before their own, so Right exists before they
            // add to it.
            Right = new SortedSet<HierarchyMemberReference>(new HierarchyMembersLexicalSorter());
        }

        public SortedSet<HierarchyMemberReference> Right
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
            // The kind of the first member in sorter order picks the branch; an empty set gives
            // null here, matches neither branch and so returns null.
            var childRight = Right.Count > 0 ? Right.Min : null;

            var childRightAsKey = childRight as HierarchyMemberKeyReference;
            var parentRightAsKey = parent.Right as HierarchyMemberKeyReference;
            if (childRightAsKey != null && parentRightAsKey != null)
            {
                // Key references are reused unchanged; only the parent's naming level is taken
                // over, while Left and Negated stay the child's.
                return new InHierarchyLevelMembersExpression(Left, parent.NamingLevel, Right, Negated);
            }

            var parentRightAsName = parent.Right as HierarchyMemberNameReference;
            var childRightAsName = childRight as HierarchyMemberNameReference;
            if (parentRightAsName != null && childRightAsName != null)
            {
                // Each child name path is prefixed by the parent's names: parent ["2020"] with
                // child members ["Q1"] and ["Q2"] yields ["2020","Q1"] and ["2020","Q2"], owned by
                // Left and named at the parent's naming level.
                var optimizedMembers = new List<HierarchyMemberReference>();
                foreach (var member in Right.Cast<HierarchyMemberNameReference>())
                {
                    var path = new List<string>(parentRightAsName.MemberNames.Count + member.MemberNames.Count);
                    path.AddRange(parentRightAsName.MemberNames);
                    path.AddRange(member.MemberNames);
                    optimizedMembers.Add(new HierarchyMemberNameReference(member.Hierarchy, Left, parent.NamingLevel, path));
                }

                return new InHierarchyLevelMembersExpression(Left, parent.NamingLevel, optimizedMembers, Negated);
            }

            // no other combinations are currently supported
            return null;
        }

        internal override AbstractHierarchyLevelMembersExpression OptimizePathWhenParentIs(InHierarchyLevelMembersExpression parent)
        {
            // Only a parent holding exactly one member gives a single prefix to merge with; a
            // parent with zero, two or more members yields null and the pair stays as it is.
            if (parent.Right.Count != 1)
            {
                return null;
            }

            var parentRight = parent.Right.Min;
            var childRight = Right.Count > 0 ? Right.Min : null;

            var parentRightAsKey = parentRight as HierarchyMemberKeyReference;
            var childRightAsKey = childRight as HierarchyMemberKeyReference;
            if (childRightAsKey != null && parentRightAsKey != null)
            {
                return new InHierarchyLevelMembersExpression(Left, parent.NamingLevel, Right, Negated);
            }

            var parentRightAsName = parentRight as HierarchyMemberNameReference;
            var childRightAsName = childRight as HierarchyMemberNameReference;
            if (childRightAsName != null && parentRightAsName != null)
            {
                var optimizedMembers = new List<HierarchyMemberReference>();
                foreach (var member in Right.Cast<HierarchyMemberNameReference>())
                {
                    var path = new List<string>(parentRightAsName.MemberNames.Count + member.MemberNames.Count);
                    path.AddRange(parentRightAsName.MemberNames);
                    path.AddRange(member.MemberNames);
                    optimizedMembers.Add(new HierarchyMemberNameReference(member.Hierarchy, Left, parent.NamingLevel, path));
                }

                return new InHierarchyLevelMembersExpression(Left, parent.NamingLevel, optimizedMembers, Negated);
            }

            // no other combinations are currently supported
            return null;
        }

        protected override int StructuralCompareToCore(AbstractSyntaxTreeNode right)
        {
            // Nodes of different types are ordered by type first; only when that gives 0 is right
            // treated as this type.
            int lexicalCompare = LexicalCompareTypeWith(right);
            if (lexicalCompare != 0)
            {
                return lexicalCompare;
            }

            return StructuralCompareTo((InHierarchyLevelMembersExpression)right);
        }

        protected override void AcceptCore(QueryVisitor visitor)
        {
            visitor.Visit(this);
        }

        private int StructuralCompareTo(InHierarchyLevelMembersExpression right)
        {
            // Non-negated tests sort before negated ones: this plain and right negated gives -1,
            // the reverse gives 1, and equal flags fall through to Left.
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
                // With equal levels, the two member sets decide the order.
                return MdxCommons.StructuralCompareTo(Right, right.Right);
            }

            return result;
        }
    }
}
