using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// The base class of the undoable collections (lists, sets, dictionaries and keyed
	/// collections). A collection keeps its elements in a tree of <see cref="AvlNode"/>s; the root
	/// and the element count are read and written through the session overrides, so a shared
	/// live collection can hold other values for each session.
	/// </summary>
	[NotPersisted]
	[EltenoInternal]
	[Serializable]
	public abstract class UndoableCollectionNode : UndoableNode
	{
		[DoNotUseOutsideAssembly]
		internal UndoableCollectionNode(PropertyName propertyName)
			: base(propertyName)
		{
		}

		/// <summary>
		/// Secondary constructor. For use in serialization.
		/// </summary>
		/// <param name="info">Serialization information.</param>
		/// <param name="context">Streaming context.</param>
		protected UndoableCollectionNode(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#region Session overrides

		/// <summary>
		/// Gets the element count of this collection in the current session: the session's own
		/// count for a shared live collection that has one, else <paramref name="defaultValue"/>.
		/// </summary>
		internal int GetAvlCountSessionOverride(int defaultValue)
		{
			int count;
			if (NodeInternals.IsSharedLiveNode && SessionOverrides.CurrentOverrides.TryGetAvlCount(this, out count))
			{
				return count;
			}

			return defaultValue;
		}

		/// <summary>
		/// Stores the element count for the current session. Returns false, storing nothing, when
		/// the collection is not shared and live; the caller then keeps the value itself.
		/// </summary>
		internal bool SetAvlCountSessionOverride(int count)
		{
			if (NodeInternals.IsSharedLiveNode)
			{
				SessionOverrides.CurrentOverrides.SetAvlCount(this, count);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Gets the root of the element tree in the current session.
		/// </summary>
		internal TNode GetAvlRootSessionOverride<TNode>(TNode defaultRoot) where TNode : AvlNode
		{
			AvlNode root;
			if (NodeInternals.IsSharedLiveNode && SessionOverrides.CurrentOverrides.TryGetAvlRoot(this, out root))
			{
				return (TNode)root;
			}

			return defaultRoot;
		}

		/// <summary>
		/// Stores the root of the element tree for the current session, when the collection is
		/// shared and live.
		/// </summary>
		internal bool SetAvlRootSessionOverride<TNode>(TNode root) where TNode : AvlNode
		{
			if (NodeInternals.IsSharedLiveNode)
			{
				SessionOverrides.CurrentOverrides.SetAvlRoot(this, root);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Gets the root of the second element tree (of collections that keep two) in the
		/// current session.
		/// </summary>
		internal TNode GetAvlRoot2SessionOverride<TNode>(TNode defaultRoot) where TNode : AvlNode
		{
			AvlNode root;
			if (NodeInternals.IsSharedLiveNode && SessionOverrides.CurrentOverrides.TryGetAvlRoot2(this, out root))
			{
				return (TNode)root;
			}

			return defaultRoot;
		}

		/// <summary>
		/// Stores the root of the second element tree for the current session, when the
		/// collection is shared and live.
		/// </summary>
		internal bool SetAvlRoot2SessionOverride<TNode>(TNode root) where TNode : AvlNode
		{
			if (NodeInternals.IsSharedLiveNode)
			{
				SessionOverrides.CurrentOverrides.SetAvlRoot2(this, root);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Gets a value of the node structure (such as an extra dictionary kept beside the tree)
		/// in the current session: the session's own value for a shared live collection that has
		/// one, else <paramref name="defaultValue"/>.
		/// </summary>
		internal T GetNodeStructureSessionOverride<T>(T defaultValue)
		{
			T value;
			if (NodeInternals.IsSharedLiveNode && SessionOverrides.CurrentOverrides.TryGetNodeStructureOverride(this, out value))
			{
				return value;
			}

			return defaultValue;
		}

		/// <summary>
		/// Stores a value of the node structure for the current session, when the collection is
		/// shared and live.
		/// </summary>
		internal bool SetNodeStructureSessionOverride<T>(T value)
		{
			if (NodeInternals.IsSharedLiveNode)
			{
				SessionOverrides.CurrentOverrides.SetNodeStructureOverride(this, value);
				return true;
			}

			return false;
		}

		#endregion
	}
}
