/*
 * Keeps layer items keyed by document node id, plus a separately settable default of another type.
 * Adding for a node that already has an item replaces it. A lookup succeeds only when the stored
 * item is of the requested subtype.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.MapComponents
{
	internal class LayerItemCollection<TLayer, TDefault> where TLayer : class
	{
		private readonly Dictionary<Guid, TLayer> items;
		private TDefault defaultItem;

		internal LayerItemCollection()
		{
			items = new Dictionary<Guid, TLayer>();
		}

		internal TDefault Default
		{
			get { return defaultItem; }
			set { defaultItem = value; }
		}

		internal IEnumerable<TLayer> Values
		{
			get { return items.Values; }
		}

		internal void Add(DocumentNode documentNode, TLayer item)
		{
			Robustness.ValidateArgumentNotNull("documentNode", documentNode);
			Robustness.ValidateArgumentNotNull("item", item);

			// The indexer assignment overwrites an existing entry for the same id instead of
			// throwing.
			items[documentNode.DocumentNodeId] = item;
		}

		internal bool TryGetItem<TActual>(DocumentNode documentNode, out TActual item) where TActual : class, TLayer
		{
			Robustness.ValidateArgumentNotNull("documentNode", documentNode);
			
			TLayer tempItem;
			if (items.TryGetValue(documentNode.DocumentNodeId, out tempItem))
			{
				// An item stored under this node but of another type gives false and null, the
				// same result as a missing key.
				item = tempItem as TActual;
				if (item != null)
				{
					return true;
				}
			}

			item = null;
			return false;
		}
	}
}
