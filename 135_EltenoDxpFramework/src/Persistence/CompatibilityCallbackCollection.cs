using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Persistence
{
	/// <summary>
	/// Holds the registered callbacks. The <see cref="DocumentNode"/> is the registered node, then
	/// directly following with the registered callback and at the end of the tuple whether the
	/// callback is "itemVersionDependent" (and therefore depends on the item version and should be
	/// executed again each time the item version changes).
	/// </summary>
	internal class CompatibilityCallbackCollection
	{
		/// <summary>
		/// Each tuple holds the node, the callback, and the runOnAllVersions flag. The flag is what
		/// ClearVersionDependentCallbacks and the invoke predicate test.
		/// </summary>
		private readonly List<Tuple<DocumentNode, Action<CompatibilityItemCollection, DocumentNode>, bool>> compatibilityConfigureCallbacks;

		public CompatibilityCallbackCollection()
		{
			compatibilityConfigureCallbacks = new List<Tuple<DocumentNode, Action<CompatibilityItemCollection, DocumentNode>, bool>>();
		}

		/// <summary>
		/// Makes a copy for the <paramref name="newDocument"/>.
		/// </summary>
		/// <param name="newDocument">The document for which to create this copy.</param>
		public CompatibilityCallbackCollection Clone(DocumentNode newDocument)
		{
			var copy = new CompatibilityCallbackCollection();

			if (compatibilityConfigureCallbacks.Count == 0)
			{
				return copy;
			}

			var requestedIdentifiers = new HashSet<Guid>();
			foreach (var entry in compatibilityConfigureCallbacks)
			{
				requestedIdentifiers.Add(entry.Item1.DocumentNodeId);
			}
			var mapping = new Dictionary<Guid, DocumentNode>();

			newDocument.ForEachNodeInSubTree(node =>
			{
				if (node is DocumentNode documentNode)
				{
					var identifier = documentNode.DocumentNodeId;
					if (requestedIdentifiers.Contains(identifier))
					{
						mapping[identifier] = documentNode;
					}
				}
			});

			foreach (var entry in compatibilityConfigureCallbacks)
			{
				if (mapping.TryGetValue(entry.Item1.DocumentNodeId, out var mappedNode))
				{
					copy.AddCompatibilityConfigureCallback(mappedNode, entry.Item2, entry.Item3);
				}
			}
			return copy;
		}

		/// <summary>
		/// Adds a callback for the compatibility configure stage of the open/save process. The passed Node instance's
		/// DocumentNodeID must get resolved to a DocumentNode instance within <see cref="DocumentNode.OnCompatiblityConfigure(CompatibilityItemCollection)"/> call in order to reset an outdated entry in the collection.
		/// While Nodes may not be deleted after open this method must be called for each new Node added.
		/// </summary>
		public void AddCompatibilityConfigureCallback(DocumentNode node, Action<CompatibilityItemCollection, DocumentNode> callback, bool runOnAllVersions = false)
		{
			compatibilityConfigureCallbacks.Add(new Tuple<DocumentNode, Action<CompatibilityItemCollection, DocumentNode>, bool>(node, callback, runOnAllVersions));
		}

		/// <summary>
		/// Performs the registered callbacks and passes the compatibility item collection as callback data.
		/// </summary>
		/// <param name="compatibilityItemCollection">The currently populated compatibility item collection.</param>
		public void InvokeCompatibilityConfigureCallbacks(CompatibilityItemCollection compatibilityItemCollection)
		{
			InvokeCompatibilityConfigureCallbacks(compatibilityItemCollection, _ => true);
		}

		/// <summary>
		/// Performs the registered callbacks and passes the compatibility item collection as callback data.
		/// </summary>
		/// <param name="compatibilityItemCollection">The currently populated compatibility item collection.</param>
		/// <param name="shouldRunCallback">A predicate to filter the complete set of callbacks to only process a subset.</param>
		public void InvokeCompatibilityConfigureCallbacks(CompatibilityItemCollection compatibilityItemCollection, Predicate<bool> shouldRunCallback)
		{
			foreach (var compatibilityConfigureCallback in compatibilityConfigureCallbacks)
			{
				var documentNode = compatibilityConfigureCallback.Item1;
				var callback = compatibilityConfigureCallback.Item2;
				bool runOnAllVersions = compatibilityConfigureCallback.Item3;

				if (documentNode.IsAttached && shouldRunCallback(runOnAllVersions))
				{
					callback(compatibilityItemCollection, documentNode);
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal void ClearVersionDependentCallbacks()
		{
			compatibilityConfigureCallbacks.RemoveAll(t => !t.Item3);
		}
	}
}
