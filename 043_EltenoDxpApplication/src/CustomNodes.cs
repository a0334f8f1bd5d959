using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Application.Extension;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Represents a collection of custom nodes.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	[ApiVersion("2.0")]
	public sealed class CustomNodes : DocumentNode
	{
		/// <summary>
		/// Property names for the persisted node list and the runtime map that indexes it by node
		/// type.
		/// </summary>
		private abstract class PrivatePropertyNames : PropertyNames
		{
			public static new readonly PropertyName Nodes = CreatePropertyName("Nodes");
			public static readonly PropertyName TypeToNodeIndexMap = CreatePropertyName("TypeToNodeIndexMap");
		}

		private readonly UndoableList<CustomNode> nodes;
		/// <summary>
		/// Rebuilt by TypeToNodeIndexMapCompute whenever the node list changes, as the trigger on
		/// Nodes declares.
		/// </summary>
		[NonSerialized] private readonly RuntimeProperty<IDictionary<Type, int>> typeToNodeIndexMap;	// Maps Type -> index in node list. Assumes that node list is immutable, and thus the index will not change once assigned.

		/// <summary>
		/// Initializes a new instance of the CustomNodes class.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal CustomNodes()
		{
			CreateProperty(PrivatePropertyNames.Nodes, out nodes);
			InitRuntimeProperties(out typeToNodeIndexMap);
		}

		private void InitRuntimeProperties(out RuntimeProperty<IDictionary<Type, int>> typeToNodeIndexMap)
		{
			// The map depends only on the Nodes property, so any add, remove or replace recomputes
			// it.
			CreateRuntimeProperty(PrivatePropertyNames.TypeToNodeIndexMap, out typeToNodeIndexMap, TypeToNodeIndexMapTrigger, TypeToNodeIndexMapCompute);
		}

		private static Trigger TypeToNodeIndexMapTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.Nodes);
		}

		/// <summary>
		/// Returns true if this collection contains a node of the specified type.
		/// </summary>
		[ApiVersion("2.0")]
		public bool Contains<T>() where T : CustomNode
		{
			return Contains(typeof(T));
		}

		/// <summary>
		/// Returns true if this collection contains a node of the specified type.
		/// </summary>
		[ApiVersion("2.0")]
		public bool Contains(Type nodeType)
		{
			Robustness.ValidateArgumentNotNull("nodeType", nodeType);

			return TypeToNodeIndexMap.ContainsKey(nodeType);
		}

		/// <summary>
		/// Returns true if this collection contains the specified node.
		/// </summary>
		[ApiVersion("2.0")]
		public bool Contains(CustomNode node)
		{
			Robustness.ValidateArgumentNotNull("node", node);

			// Matches by type only, so a different node of the same type also returns true.
			return TypeToNodeIndexMap.ContainsKey(node.GetType());
		}

		/// <summary>
		/// Gets the node of the specified type.
		/// </summary>
		/// <param name="nodeType">The node type.</param>
		/// <param name="node">The node instance.</param>
		/// <returns>True on success, false on failure.</returns>
		[ApiVersion("2.0")]
		public bool TryGetNode(Type nodeType, out CustomNode node)
		{
			Robustness.ValidateArgumentNotNull("nodeType", nodeType);

			int index;
			if (!TypeToNodeIndexMap.TryGetValue(nodeType, out index))
			{
				node = null;
				return false;
			}

			// The index is valid because the map is recomputed from the current list.
			node = nodes[index];
			return true;
		}

		/// <summary>
		/// Gets the node of the specified type.
		/// </summary>
		/// <typeparam name="T">The node type.</typeparam>
		/// <param name="node">The node instance.</param>
		/// <returns>True on success, false on failure.</returns>
		[ApiVersion("2.0")]
		public bool TryGetNode<T>(out T node) where T : CustomNode
		{
			int index;
			if (TypeToNodeIndexMap.TryGetValue(typeof(T), out index))
			{
				// The cast holds because the map key is the node's exact runtime type.
				node = (T)nodes[index];
				return true;
			}
			node = default(T);
			return false;
		}

		/// <summary>
		/// Add a new node (if node of that type is already present, a new node is not added).
		/// </summary>
		/// <typeparam name="T">The node type.</typeparam>
		/// <returns>The node instance, either this is the new instance or a previously added one of the requested type.</returns>
		[ApiVersion("2.0")]
		public T AddNewIfNeeded<T>() where T : CustomNode, new()
		{
			T customNode;

			if (!TryGetNode(out customNode))
			{
				customNode = new T();

				Add(customNode);
			}

			return customNode;
		}

		/// <summary>
		/// Add a new node.
		/// </summary>
		/// <param name="node">The node to add.</param>
		[ApiVersion("2.0")]
		public void Add(Extension.CustomNode node)
		{
			Robustness.ValidateArgumentNotNull("node", node);

			// Enforces one node per exact type; the map's Dictionary.Add would otherwise throw on
			// recompute.
			foreach (var existingNode in nodes)
			{
				if (existingNode.GetType() == node.GetType())
				{
					throw new ArgumentException("A node with the same type is already present in the collection.");
				}
			}

			nodes.Add(node);
		}

		/// <summary>
		/// Remove an existing node.
		/// </summary>
		/// <param name="node">The node to remove.</param>
        /// <returns>True if the <paramref name="node"/> was found and removed, false otherwise.</returns>
        [ApiVersion("2.1.0")]
		public bool Remove(Extension.CustomNode node)
        {
            Robustness.ValidateArgumentNotNull("node", node);

            return nodes.Remove(node);
		}

		/// <summary>
		/// Removes all custom node stand-ins and placeholders.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void RemoveStandIns()
		{
			// Collected first because removing while enumerating the list would invalidate the
			// enumeration.
			var remove = new List<CustomNode>();

			foreach (var customNode in nodes)
			{
				if (customNode is CustomNodeStandIn)
				{
					remove.Add(customNode);
				}
			}

			foreach (var standIn in remove)
			{
				nodes.Remove(standIn);
			}
		}

		private IDictionary<Type, int> TypeToNodeIndexMap
		{
			get { return typeToNodeIndexMap.Value; }
		}

		#region Persistence

		private CustomNodes(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PrivatePropertyNames.Nodes, out nodes);

			// Only documents loaded from persisted data can carry duplicates, so only they
			// schedule the cleanup.
			if (context.IsPersistenceSerialization())
			{
				DeserializationContext.AddPostDeserializationCallback(context, RemoveDuplicates);
			}

			InitRuntimeProperties(out typeToNodeIndexMap);
		}

		// Since custom nodes are added by the application code (see for example DocumentBinaryDataPages),
		// we need to make sure there isn't any duplicates after deserialization.
		private void RemoveDuplicates()
		{
			// An empty list cannot hold duplicates.
			if (nodes.Count < 1)
			{
				return;	// Nothing to remove.
			}

			var types = new Set<Type>();
			var list = nodes.ToArray(); // Capture array for speed since we are accessing it a bunch of times.

			var hasDuplicates = false;
			for (var i = 0; i < list.Length; i++)
			{
				var node = list[i];
				var type = node.GetType();

				if (typeof(CustomNodeStandIn).IsAssignableFrom(type))
				{
					continue;	// Ignore duplicates of stand-ins.
				}

				if (types.Contains(type))
				{
					hasDuplicates = true;
					break;
				}

				types.Add(type);
			}

			if (hasDuplicates)
			{
				// NOTE: We cannot simply remove nodes from nodes property since the nodes property is currently deserializing (iterating over the collection) and methods such as RemoveAt cannot be called
				var newNodes = new List<CustomNode>();
				// The set is reused for the second pass, so it must start empty.
				types.Clear();

				// NOTE: We iterate over the list backwards since we always want to keep the newest of the duplicates.
				for (var i = list.Length - 1; i >= 0; i--)
				{
					var node = list[i];
					var type = node.GetType();

					// We are overly cautious here and unconditionally keep stand-ins since we currently don't have a way to nicely detect duplicates when the underlying type is missing
					if (typeof(CustomNodeStandIn).IsAssignableFrom(type))
					{
						newNodes.Add(node);
						continue;
					}

					if (!types.Contains(type))
					{
						newNodes.Add(node);
						types.Add(type);
					}
				}

				// Restores the original order, so A2 and B become B, A2.
				newNodes.Reverse();

				// One replace rather than many removals, so the Nodes trigger fires once.
				nodes.ReplaceAll(newNodes);
			}
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, nodes);
		}

		#endregion

		#region PropertyComputers / PropertyTriggers

		private static readonly StatelessPropertyComputer<IDictionary<Type, int>> TypeToNodeIndexMapCompute = node =>
			{
				var self = (CustomNodes)node;

				var map = new Dictionary<Type, int>();

				var count = self.nodes.Count;
				for (var i = 0; i < count; i++)
				{
					var customNode = self.nodes[i];

					if (customNode is CustomNodeStandIn)
					{
						continue;
					}

					// Throws on a duplicate type, which Add and RemoveDuplicates are there to
					// prevent.
					map.Add(customNode.GetType(), i);
				}

				return map;
			};

		private static readonly StatelessDependencyDeclarer TypeToNodeIndexMapTrigger = TypeToNodeIndexMapTrigger_;

		#endregion
	}
}
