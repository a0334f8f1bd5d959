using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.Persistence
{
	/// <summary>
	/// Serves as a central store of compatibility items that are loaded from documents that are older than the current framework.
	/// </summary>
	internal class CompatibilityItemCollection
	{
		/// <summary>
		/// Keys are compared by reference, so two equal but distinct objects get separate entries.
		/// </summary>
		private readonly Dictionary<object, Dictionary<string, object>> compatibilityMap;

		/// <summary>
		/// Initializes a new instance of the <see cref="CompatibilityItemCollection"/> class.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal CompatibilityItemCollection()
		{
			compatibilityMap =
				new Dictionary<object, Dictionary<string, object>>(ReferenceEqualityComparer<object>.Default);
		}

		/// <summary>
		/// Makes a copy for the <paramref name="newDocument"/>.
		/// </summary>
		/// <param name="newDocument">The document for which to create this copy.</param>
		public CompatibilityItemCollection Clone(DocumentNode newDocument)
		{
			var copy = new CompatibilityItemCollection();

			if (compatibilityMap.Count == 0)
			{
				return copy;
			}

			var requestedIdentifiers = new HashSet<Guid>();
			foreach (var map in compatibilityMap)
			{
				if (map.Key is DocumentNode documentNode)
				{
					requestedIdentifiers.Add(documentNode.DocumentNodeId);
				}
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

			foreach (var map in compatibilityMap)
			{
				if (map.Key is DocumentNode documentNode)
				{
					if (mapping.TryGetValue(documentNode.DocumentNodeId, out var value))
					{
						copy.compatibilityMap.Add(value, map.Value);
					}
				}
				else
				{
					copy.compatibilityMap.Add(map.Key, map.Value);
				}
			}
			return copy;
		}

		/// <summary>
		/// Used for protecting properties on older framework versions (loaded analyses) either from being written while the
		/// analysis is opened in an older framework version or to reset them correspondingly before the document is saved.
		/// Prefer overriding <see cref="DocumentNode.OnCompatiblityConfigure(CompatibilityItemCollection)"/> to protect
		/// properties.
		/// <example>
		/// <code>
		/// protected override void OnCompatiblityConfigure(CompatibilityItemCollection compatibilityItemCollection)
		/// {
		///    // protect the property while the analysis is handled in the older framework version (and call base.OnCompatibilityConfigure (...)
		///    // to cascade the call
		///
		///    if (this.compatibilityItemCollection.Get(this, "protected_test_property") == null)
		///    {
		///      this.compatibilityItemCollection.Add(this, "protected_test_property", "foo");
		///    }
		///
		///    // before the analysis is saved, set the item to the assumed state of the (older) framework version
		///    if (this.compatibilityItemCollection.Get(this, "protected_test_property") != null)
		///    {
		///      DataManager.SetData("protected_test_property", "foo");
		///    }
		///  }
		/// </code>
		/// </example>
		/// </summary>
		public void Add(object key, string name, object value)
		{
			if (!compatibilityMap.TryGetValue(key, out var dictionary))
			{
				dictionary = new Dictionary<string, object>();
				compatibilityMap.Add(key, dictionary);
			}

			dictionary[name] = value;
		}

		/// <summary>
		/// Retrieves protected items from the collection.
		/// </summary>
		public object Get(object key, string name)
		{
			if (compatibilityMap.TryGetValue(key, out var dictionary) && dictionary.TryGetValue(name, out object value))
			{
				return value;
			}

			return null;
		}
	}
}
