/*
 * Persistable document node that records whether one hierarchy node is expanded, together with a
 * read-only ExpandedHierarchyNodeCollection for its children.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Filters
{
	[Serializable]
	[PersistenceVersion(2, 0)]
	internal sealed class ExpandedHierarchyNode : DocumentNode
	{
		/// <summary>
		/// Undoable property behind Expanded, written and read by the serialization members.
		/// </summary>
		private readonly UndoableProperty<bool> expanded;
		/// <summary>
		/// Created once in the constructor as a read-only property and never replaced. Only its
		/// contents can change.
		/// </summary>
		private readonly ExpandedHierarchyNodeCollection expandedChildren;

		public abstract new class PropertyNames : DocumentNode.PropertyNames
		{
			protected PropertyNames() : base() { }

			public static readonly PropertyName Expanded = CreatePropertyName("Expanded");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames() : base() { }

			/// <summary>
			/// Kept in a private names class, so the child collection is not exposed among the
			/// public property names but is still serialized.
			/// </summary>
			public static readonly PropertyName ExpandedChildren = CreatePropertyName("ExpandedChildren");
		}

		public ExpandedHierarchyNode(bool expanded)
		{
			CreateProperty(PropertyNames.Expanded, out this.expanded, expanded);
			CreateReadOnlyProperty(PrivatePropertyNames.ExpandedChildren, new ExpandedHierarchyNodeCollection(), out expandedChildren);
		}

		private ExpandedHierarchyNode (SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Reads the same two names that GetObjectData writes, so renaming either one stops
			// saved nodes from loading.
			DeserializeProperty(info, context, PropertyNames.Expanded , out expanded);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ExpandedChildren, out expandedChildren);
		}

		internal bool Expanded
		{
			get { return expanded.Value; }
			set { expanded.Value = value; }
		}

		internal ExpandedHierarchyNodeCollection ExpandedChildren
		{
			get { return expandedChildren; }
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, expanded);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ExpandedChildren, expandedChildren);
		}
	}
}
