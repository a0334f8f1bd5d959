using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree.Adapter.Json.NET;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema.Immutable;

namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema
{
    /// <summary>
    /// A node of a tree model.
    /// </summary>
    internal abstract class TreeNode
    {
        /// <summary>
        /// The display name separator token.
        /// </summary>
        public const string DisplayNameSeparator = " - ";

        /// <summary>
        /// The name separator token.
        /// </summary>
        public const string NameSeparator = "¤";

        /// <summary>
        /// Sets the given node as the current context and returns an object to reset the context upon disposing.
        /// </summary>
        public TreeContext SetAsContext()
        {
            // Pushes this node onto the per-thread context stack; disposing pops it, so contexts
            // must be disposed in reverse order of creation.
            return new(this);
        }

        /// <summary>
        /// Evaluates and sets the join context for the given node.
        /// </summary>
        /// <param name="joinNode">The node to join to the current node.</param>
        /// <returns>An object to reset the context upon disposing.</returns>
        public TreeContext ComputeAndSetJoinContext(TreeNode joinNode)
        {
            // A throwaway parentless node is pushed so no context cuts off the ancestor walk while
            // checking the relation.
            using (SetEmptyContext())
            {
                // A join table that is this node or below it needs no relative path; the caller's
                // using statement accepts the null return.
                if (joinNode.AncestorsAndSelf.Contains(this))
                {
                    return null;
                }
            }
            // Ancestors are listed nearest first, so the first shared one is the closest common
            // ancestor.
            var commonAncestor = joinNode.AncestorsAndSelf.Intersect(AncestorsAndSelf).FirstOrDefault();
            // One ".." per level from this node up to, but not including, the common ancestor; for
            // example, two levels below gives "..", "..".
            var relation = AncestorsAndSelf.TakeWhile(n => !n.Equals(commonAncestor)).Select(n => "..");
            return new TreeContext(commonAncestor, relation);
        }

        /// <summary>
        /// Sets an empty context and returns an object to reset the context upon disposing.
        /// </summary>
        /// <returns>An object to reset the context upon disposing.</returns>
        private static TreeContext SetEmptyContext()
        {
            // The new node has no parent, so while it is the context, ancestor walks from any
            // other node run to the tree root.
            return new ValueNode().SetAsContext();
        }

        /// <summary>
        /// Create columns representing the fields in the tree.
        /// </summary>
        /// <param name="columns">The target of the produced columns.</param>
        /// <param name="useFullyQualifiedDisplayName">True to include all ancestors names in the col names, otherwise false to include only the local name.</param>
        /// <param name="orderByDisplayName">True to order retrieved columns by display name, otherwise false (default).</param>
        /// <no-doc />
        public abstract void CreateTableColumns(MutableDataColumnSchemaCollection columns, bool useFullyQualifiedDisplayName, bool orderByDisplayName = false);

        /// <summary>
        /// Gets the name of the node.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the display name of the node.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets the parent of this node.
        /// </summary>
        public TreeNode Parent { get; internal set; }

        /// <summary>
        /// Gets whether this node represents a context node.
        /// </summary>
        public bool IsContext { get; private set; }

        /// <summary>
        /// Set only while this node is the context; null otherwise.
        /// </summary>
        private IEnumerable<string> RelativeContextPathTokens { get; set; }

        /// <summary>
        /// Gets the full name of the node.
        /// </summary>
        public virtual string FullyQualifiedName =>
            string.Join(NameSeparator,
                (Context?.RelativeContextPathTokens ?? Array.Empty<string>())
                .Concat(IsContext ? Array.Empty<string>() : AncestorsAndSelf.Reverse().Select(a => a.Name))
            );

        /// <summary>
        /// Gets the full display name of the node.
        /// </summary>
        public virtual string FullyQualifiedDisplayName =>
            string.Join(DisplayNameSeparator,
                (Context?.RelativeContextPathTokens ?? Array.Empty<string>())
                .Concat(IsContext ? Array.Empty<string>() : AncestorsAndSelf.Reverse().Select(a => a.DisplayName))
            );

        /// <summary>
        /// Gets the table name of this node if the node would be treated as a table by itself. Configured context will be applied.
        /// </summary>
        public virtual DataTreePath Path
        {
            get
            {
                var contextTokens = Context?.RelativeContextPathTokens ?? Array.Empty<string>();
                // The ".." tokens are placed before the local path so the path is resolved from
                // the context node up to the join target.
                return PathFromRelativeContext.PrependPath(new JsonPath(contextTokens));
            }
        }

        /// <summary>
        /// Gets the table name of the node. Configured context will not be applied.
        /// </summary>
        /// <no-doc />
        public virtual DataTreePath PathFromRelativeContext =>
            new JsonPath(AncestorsAndSelf.Reverse().SelectMany(a => a.PathToken));

        /// <summary>
        /// Gets the lastly, in the hierarchy, set context node. Returns null if no context is set.
        /// </summary>
        public virtual TreeNode Context
        {
            get
            {
                if (IsContext)
                {
                    return this;
                }
                else
                {
                    return Parent?.Context;
                }
            }
        }

        /// <summary>
        /// Gets an ordered list of the ancestors of the current node.
        /// </summary>
        public virtual IEnumerable<TreeNode> Ancestors
        {
            get
            {
                var parent = Parent;
                while (parent != null)
                {
                    // A list is skipped over by a node whose parent is a list, so the list and its
                    // items node count as a single level.
                    if (parent.Parent is ListNode)
                    {
                        parent = parent.Parent;
                    }

                    // The walk stops at the context node, which is why relative names and paths
                    // omit it and everything above it.
                    if (parent.IsContext)
                    {
                        yield break;
                    }
                    else
                    {
                        yield return parent;

                        parent = parent.Parent;
                    }
                }
            }
        }

        /// <summary>
        /// Gets an ordered list of the ancestors including the current node.
        /// </summary>
        public virtual IEnumerable<TreeNode> AncestorsAndSelf => new[] { this }.Concat(Ancestors);

        /// <summary>
        /// Gets the right part of the table name.
        /// </summary>
        protected virtual IEnumerable<string> PathToken => new[] { (Parent != null) ? Name : "$" };

        public abstract ImmutableTreeNode ToImmutable();

        /// <summary>
        /// Represents a context change in a tree of data.
        /// </summary>
        public class TreeContext : IDisposable
        {
            /// <summary>
            /// Each thread has its own stack, so concurrent reads on different threads do not share
            /// a context, though they do share the IsContext flags on shared nodes.
            /// </summary>
            [ThreadStatic]
            private static Stack<TreeNode> contextStack;

            public TreeContext(TreeNode contextNode, IEnumerable<string> relativeContextPathTokens = null)
            {
                contextStack ??= new Stack<TreeNode>();

                // Only the top of the stack is marked as the context; the previous top is restored
                // on Dispose.
                if (contextStack.Count > 0)
                {
                    contextStack.Peek().IsContext = false;
                }
                contextStack.Push(contextNode);
                contextNode.IsContext = true;

                contextNode.RelativeContextPathTokens = relativeContextPathTokens;
            }

            public void Dispose()
            {
                // Assumes a matching earlier push on this thread; an unbalanced Dispose throws
                // because the stack is empty.
                var node = contextStack.Pop();
                node.IsContext = false;
                node.RelativeContextPathTokens = null;

                if (contextStack.Count > 0)
                {
                    contextStack.Peek().IsContext = true;
                }
            }
        }
    }
}
