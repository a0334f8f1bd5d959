using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Access.Modeling.Olap
{
	/// <summary>
	/// Represents a node in the data hierarchy.
	/// </summary>
	internal sealed class DataHierarchyNode: MutableNode<DataHierarchyNode>, IWhereExpressionItem
	{
		/// <summary>
		/// Creates a new DataHierarchyNode object.
		/// </summary>
		public DataHierarchyNode()
		{
		}

		/// <summary>
		/// Creates one instance of the DataHierarchyNode object with the properties of another node.
		/// </summary>
		private DataHierarchyNode(DataHierarchyNode node)
		{
			// Copies the node's own state only; parent and child links from the base node are not
			// carried over, so the copy starts detached.
			MetadataNode = node.MetadataNode;
			HasMoreChildren = node.HasMoreChildren;
			DataValue = node.DataValue;
			IsSelected = node.IsSelected;
			IsLimited = node.IsLimited;
			IsExpanded = node.IsExpanded;
			// The view index is reset to -1 instead of copied because the copy is not yet placed
			// in any view.
			ViewIndex = -1;
			IsMoreChildrenSelected = node.IsMoreChildrenSelected;
			Text = node.Text;
			InvariantText = node.InvariantText;
		}

		#region State

		/// <summary>
		/// Gets or sets the data value of the node.
		/// </summary>
		public KeyValuePair<DataValueType, object> DataValue { get; set; }

		/// <summary>
		/// Gets or sets the metadata hierarchy node of the node.
		/// </summary>
		public HierarchyNode MetadataNode { get; set; } = null!;

		/// <summary>
		/// Gets or sets whether the node is selected.
		/// </summary>
		public bool IsSelected { get; set; }

		/// <summary>
		/// Gets or sets whether the node only has a limited set of children.
		/// </summary>
		public bool IsLimited { get; set; }

		/// <summary>
		/// Gets or sets whether the node is expanded.
		/// </summary>
		public bool IsExpanded { get; set; }

		/// <summary>
		/// Gets or sets the current view index for the node.
		/// </summary>
		public int ViewIndex { get; set; }

		/// <summary>
		/// Gets or sets whether the more children node is selected.
		/// </summary>
		public bool IsMoreChildrenSelected { get; set; }

		/// <summary>
		/// Gets or sets whether the node has more children to read.
		/// </summary>
		public bool HasMoreChildren { get; set; }

		/// <summary>
		/// Gets or sets the text that is presented to the user.
		/// </summary>
		public override string Text { get; set; } = null!;

		/// <summary>
		/// Gets or sets the invariant text representing the data value.
		/// </summary>
		public string InvariantText { get; set; } = null!;

		#endregion

		#region Accessors

		/// <summary>
		/// Gets the current node.
		/// </summary>
		public override DataHierarchyNode Content
		{
			// The node is its own content, so base-class code reading Content sees this same
			// instance.
			get { return this; }
		}

		/// <summary>
		/// Creates a shallow copy of the data node.
		/// </summary>
		public DataHierarchyNode CreateShallowDataCopy()
		{
			// Shares MetadataNode and the boxed DataValue object with the source; changing either
			// through one node shows through the other.
			return new DataHierarchyNode(this);
		}

		#endregion

		#region IWhereExpressionItem Implementation

		public SqlExpression CreateWhereExpression(WhereExpressionFactory factory)
		{
			// The filter for a hierarchy node is built by the factory as a branch condition from
			// this node's state.
			return factory.CreateBranchExpression(this);
		}

		#endregion
	}
}
