/*
 * Holds one member of a hierarchy in flat form: its id, caption, parent id and whether it has
 * children. BuildHierarchy rebuilds a tree from a flat list through caller-supplied callbacks:
 * createNode builds a node from a member and its parent node, and addChild links a child node to
 * its parent. Equality and hashing look only at UniqueIdentifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Adapters.SapBw.Properties;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
    internal class MemberInfo
    {
        internal MemberInfo(string uniqueIdentifier, string caption, string parentUniqueIdentifier, bool hasChildren)
        {
            UniqueIdentifier = uniqueIdentifier;
            Caption = caption;
            ParentUniqueIdentifier = parentUniqueIdentifier;
            HasChildren = hasChildren;
        }

        public string UniqueIdentifier { get; private set; }
        public string Caption { get; private set; }
        public string ParentUniqueIdentifier { get; private set; }
        public bool HasChildren { get; private set; }

        /// <summary>
        /// Shared placeholder member with empty id and parent id, a resource caption and no
        /// children.
        /// </summary>
        public static readonly MemberInfo Empty = new MemberInfo(String.Empty, Resources.NoneMemberCaption, String.Empty, false);

        public static T BuildHierarchy<T>(IList<MemberInfo> hierarchyMembers, Func<MemberInfo, T, T> createNode, Action<T, T> addChild)
            where T : class
        {
            // A member counts as a root when its parent id is not the id of any member flagged
            // HasChildren. This covers a parent that is missing from the list and a parent that is
            // present but not flagged. For example, A(parent "", has children) and B(parent A)
            // give A as the only root, with B reached under A.
            var allUniqueIdsWithChildren = new HashSet<string>(hierarchyMembers.Where(hm => hm.HasChildren).Select(hm => hm.UniqueIdentifier));
            var roots = hierarchyMembers.Where(hm => !allUniqueIdsWithChildren.Contains(hm.ParentUniqueIdentifier)).ToList();
            var lookup = hierarchyMembers.ToLookup(hm => hm.ParentUniqueIdentifier);

            // The top of the tree is a synthetic node made with a null member and a null parent,
            // so createNode must accept both being null.
            T tree = createNode(null, null);
            foreach (MemberInfo root in roots)
            {
                T node = BuildBranchRecursively(root, tree, createNode, addChild, lookup);
                addChild(tree, node);
            }

            return tree;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as MemberInfo);
        }

        public bool Equals(MemberInfo info)
        {
            // string.Equals compares ordinally, and a null argument, or any object that is not a
            // MemberInfo, compares unequal.
            return info == null ? false : string.Equals(this.UniqueIdentifier, info.UniqueIdentifier);
        }

        public override int GetHashCode()
        {
            return this.UniqueIdentifier.GetHashCode();
        }

        public override string ToString()
        {
            return this.Caption;
        }

        private static T BuildBranchRecursively<T>(MemberInfo hierarchyMember, T parent, Func<MemberInfo, T, T> createNode, Action<T, T> addChild, ILookup<string, MemberInfo> siblingGroups)
        {
            // Children are only looked up for members flagged HasChildren. A lookup on a key with
            // no entries returns an empty sequence, so a flagged member with no listed children
            // simply becomes a leaf. Recursion depth equals tree depth.
            T node = createNode(hierarchyMember, parent);

            if (hierarchyMember.HasChildren)
            {
                foreach (MemberInfo child in siblingGroups[hierarchyMember.UniqueIdentifier])
                {
                    T childNode = BuildBranchRecursively(child, node, createNode, addChild, siblingGroups);
                    addChild(node, childNode);
                }
            }

            return node;
        }
    }
}
