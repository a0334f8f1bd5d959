/*
 * Holds a document's external actions in an undoable list, keeps their names unique when actions
 * are added, and exposes them for enumeration. When the document is rewritten for an older file
 * version, actions whose endpoint that version does not support are removed.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
namespace Elteno.Dxp.Application.Actions
{
	[Serializable]
	[PersistenceVersion(56, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	internal class ExternalActionCollection : DocumentNode, IEnumerable<ExternalAction>, IEnumerable, PersistenceManager.IRewriteForOlderFileVersion
	{
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName Items = DocumentNode.PropertyNames.CreatePropertyName("Items");
		}

		private readonly UndoableList<ExternalAction> items;

		public void Add(ExternalAction action)
		{
			// Renames the incoming action to a name no existing item uses before inserting it, so
			// adding never creates a duplicate name.
			action.Name = CreateUniqueName(action.Name);
			items.Add(action);
		}

		[DoNotUseOutsideAssembly]
		internal string CreateUniqueName(string suggestedName)
		{
			// The generator is seeded with every current item's name, including the caller's own
			// name if the caller is already in the list.
			return new UniqueNameGenerator(items.Select((ExternalAction a) => a.Name)).CreateUniqueName(suggestedName);
		}

		public IEnumerator<ExternalAction> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		void PersistenceManager.IRewriteForOlderFileVersion.Rewrite(PersistenceVersionAttribute olderVersion, string fileFormatVersion, PersistenceManager.RewriteContext rewriteContext)
		{
			// Removal is judged per endpoint against the older persistence version, so unsupported
			// actions are left out of the rewritten document.
			items.RemoveAll((ExternalAction item) => !item.EndPoint.IsSupported(olderVersion));
		}

		[DoNotUseOutsideAssembly]
		internal ExternalActionCollection()
		{
			CreateProperty(PropertyNames.Items, out this.items);
		}

		private ExternalActionCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Items, out items);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, items);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Remove(ExternalAction action)
		{
			items.Remove(action);
		}
	}
}
