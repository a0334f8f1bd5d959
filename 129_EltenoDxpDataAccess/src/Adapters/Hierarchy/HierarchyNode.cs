using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters.Hierarchy
{
	/// <summary>
	/// Immutable representation of a tree node.
	/// </summary>
	[DataAccessApi]
	[ImmutableObject(true)]
	public sealed class HierarchyNode : IHierarchyTreeNode<HierarchyNode>
	{
		private readonly ReadOnlyCollection<HierarchyNode> children;
		private readonly CubeViewHierarchyLoader.Icon icon;
		private readonly ReadOnlyCollection<string> groups;
		private readonly string text;
		private readonly string value;
		private readonly HierarchyNode parent;
		private readonly bool isSelectable;
		private readonly bool isFilterable;
		private readonly bool isHierarchy;
		private readonly bool isAlwaysExpanded;
		private readonly bool isMarked;
		private readonly string nodeType;
		private readonly int hierarchyLevel;

		/// <summary>
		/// Copies the builder recursively; each child receives this node as its parent before the
		/// constructor finishes. Groups wraps the builder's collection instead of copying it, so
		/// later changes to the builder's Groups still show here.
		/// </summary>
		private HierarchyNode(MutableHierarchyNode builder, HierarchyNode parent)
		{
			groups = new ReadOnlyCollection<string>(builder.Groups);

			icon = builder.IconId;
			isFilterable = builder.IsFilterable;
			isHierarchy = builder.IsHierarchy;
			isSelectable = builder.IsSelectable;
			isAlwaysExpanded = builder.IsAlwaysExpanded;
			value = builder.Value;
			this.parent = parent;
			text = builder.Text;
			isMarked = builder.IsMarked;
			nodeType = builder.NodeType;
			hierarchyLevel = builder.HierarchyLevel;

			List<HierarchyNode> list = new List<HierarchyNode>();
			foreach (var child in builder.Children)
			{
				list.Add(new HierarchyNode(child.Content, this));
			}

			children = new ReadOnlyCollection<HierarchyNode>(list);
		}

		/// <summary>
		/// The text of the node.
		/// </summary>
		public string Text => text;

		/// <summary>
		/// The value of the node, can be <code>null</code>.
		/// </summary>
		public string Value => value;

		/// <summary>
		/// The icon.
		/// </summary>
		public CubeViewHierarchyLoader.Icon IconId => icon;

		/// <summary>
		/// Additional data the can be added to nodes, if needed
		/// by the caller in the JavaScript.
		/// </summary>
		public ReadOnlyCollection<string> Groups => groups;

		/// <summary>
		/// Parent, or <code>null</code> if root.
		/// </summary>
		public HierarchyNode Parent => parent;

		/// <summary>
		/// Return this for the interface.
		/// </summary>
		public HierarchyNode Content => this;

		/// <summary>
		/// Children list.
		/// </summary>
		public ReadOnlyCollection<HierarchyNode> Children => children;

		/// <summary>
		/// Children enumeration.
		/// </summary>
		public IEnumerable<HierarchyNode> ChildrenEnumerable => children;

		/// <summary>
		/// Indicates if the user can check this node.
		/// </summary>
		public bool IsSelectable => isSelectable;

		/// <summary>
		/// Indicates if the user can create criteria with this node.
		/// </summary>
		public bool IsFilterable => isFilterable;

		/// <summary>
		/// Indtates if it represents a hierarchy.
		/// </summary>
		public bool IsHierarchy => isHierarchy;

		/// <summary>
		/// Indicates if the node is marked.
		/// </summary>
		public bool IsMarked => isMarked;

		/// <summary>
		/// Indicates if the node should always be expanded, no matter what the search term is.
		/// </summary>
		public bool IsAlwaysExpanded => isAlwaysExpanded;

		/// <summary>
		/// Supports overriding the node type coming from CubeMetaData.
		/// </summary>
		public string NodeType => nodeType;

		/// <summary>
		/// Supports overriding the hierarchy level coming from CubeMetaData.
		/// </summary>
		public int HierarchyLevel => hierarchyLevel;

		/// <summary>
		/// Returns a new builder each time with the same properties and groups but no parent or
		/// children.
		/// </summary>
		public MutableHierarchyNode ShallowCopy
		{
			get
			{
				// Copy properties, not children
				var builder = new MutableHierarchyNode
				{
					IconId = IconId,
					Value = Value,
					Text = Text,
					IsFilterable = IsFilterable,
					IsHierarchy = IsHierarchy,
					IsSelectable = IsSelectable,
					IsMarked = IsMarked,
					IsAlwaysExpanded = IsAlwaysExpanded,
					NodeType = nodeType,
					HierarchyLevel = hierarchyLevel,
				};

				foreach (var grp in Groups)
				{
					builder.Groups.Add(grp);
				}

				return builder;
			}
		}

		/// <summary>
		/// The depth from the root node. The root has level 0.
		/// </summary>
		public int Level
		{
			// Walks up the parents, so the cost grows with depth: the root is 0 and its child is
			// 1.
			get
			{
				var count = 0;

				var tmp = Parent;
				while (tmp != null)
				{
					count++;
					tmp = tmp.Parent;
				}

				return count;
			}
		}

		/// <summary>
		/// Create immutable tree structure from a mutable builder.
		/// </summary>
		/// <param name="builder"></param>
		/// <returns></returns>
		public static HierarchyNode CreateRoot(MutableHierarchyNode builder)
		{
			return new HierarchyNode(builder, null);
		}

		/// <summary>
		/// Basic format.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(Text);
			sb.Append(' ');
			if (Children.Count > 0)
			{
				sb.Append("has children");
			}

			return sb.ToString();
		}
	}
}
