using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters.Hierarchy
{
	/// <summary>
	/// Mutable node for building a tree.
	/// </summary>
	[DataAccessApi]
	public sealed class MutableHierarchyNode : MutableNode<MutableHierarchyNode>
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public MutableHierarchyNode()
		{
			// Groups is created once and has only a private setter, so callers add to it rather
			// than replace it.
			Groups = new Collection<string>();
			IsHierarchy = false;
		}

		/// <summary>
		/// Display text.
		/// </summary>
		public override string Text { get; set; }

		/// <summary>
		/// Value.
		/// </summary>
		public string Value { get; set; }

		/// <summary>
		/// Type of icon.
		/// </summary>
		public CubeViewHierarchyLoader.Icon IconId { get; set; }

		/// <summary>
		/// Optional data objects.
		/// </summary>
		public Collection<string> Groups
		{
			get; private set; }

		/// <summary>
		/// Indicates it the node can be selected by the user.
		/// </summary>
		public bool IsSelectable { get; set; }

		/// <summary>
		/// Indicates it the node can be filtered by the user.
		/// </summary>
		public bool IsFilterable { get; set; }

		/// <summary>
		/// Indicates wether it represents a hierarchy.
		/// </summary>
		public bool IsHierarchy { get; set; }

		/// <summary>
		/// Additional string identifier.
		/// </summary>
		public string NodeType { get; set; }

		/// <summary>
		/// Supports overriding the hierarchy level coming from CubeMetaData.
		/// </summary>
		public int HierarchyLevel { get; set; }

		/// <summary>
		/// Cast.
		/// </summary>
		public override MutableHierarchyNode Content => this;

		/// <summary>
		/// Creates a shallow copy of the node. I.e all properties are copied (except parent, children).
		/// </summary>
		/// <returns></returns>
		public MutableHierarchyNode CreateShallowCopy()
		{
			// Copy properties, not children
			return new MutableHierarchyNode
			{
				Value = Value,
				IconId = IconId,
				IsFilterable = IsFilterable,
				IsSelectable = IsSelectable,
				Text = Text,
				IsMarked = IsMarked,
				IsHierarchy = IsHierarchy,
				HierarchyLevel = HierarchyLevel,
				NodeType = NodeType,
				IsAlwaysExpanded = IsAlwaysExpanded,
				Groups = new Collection<string>(new List<string>(Groups)),
			};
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

		/// <summary>
		/// Equality check.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			return Equals(obj as MutableHierarchyNode);
		}

		/// <summary>
		/// Equality check.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public bool Equals(MutableHierarchyNode obj)
		{
			// Equality uses Value only, so two nodes with different text and the same Value are
			// equal. List operations such as Contains, IndexOf and Remove on children depend on
			// this.
			if (obj == null)
			{
				return false;
			}
			return Value == obj.Value;
		}

		/// <summary>
		/// Hash is value based.
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// Consistent with Equals, which compares Value only. A node whose Value is null may
			// fail here, depending on GetHashCodeOrdinal.
			return Value.GetHashCodeOrdinal();
		}
	}
}
