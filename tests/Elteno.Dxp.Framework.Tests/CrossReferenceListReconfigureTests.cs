/*
 * Builds a small document model: a Sheet holding Items and Selections, where each Selection keeps
 * an undoable cross-reference list of Items. The first transaction fills the model and links the
 * selection to the item. The second removes the selection and reinserts it at index 0. The asserts
 * show that OnReconfigure ran during the move and could read the cross-reference list at that
 * moment.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// A node that reads its cross reference list while it is reconfigured, as when it is moved.
	/// </summary>
	public class CrossReferenceListReconfigureTests
	{
		/// <summary>
		/// Every node here follows one persistence pattern. The public constructor creates its
		/// properties. The private serialization constructor reads them back under the same
		/// PropertyName. GetObjectData writes them after the base data.
		/// </summary>
		[Serializable]
		[PersistenceVersion(1, 0)]
		public sealed class Item : DocumentNode
		{
			public Item() { }

			private Item(SerializationInfo info, StreamingContext context) : base(info, context) { }
		}

		[Serializable]
		[PersistenceVersion(1, 0)]
		public sealed class Selection : DocumentNode
		{
			/// <summary>
			/// The nested PropertyNames hides the base one with new and extends it, so the base
			/// names stay reachable. It is abstract and holds only static names.
			/// </summary>
			public new abstract class PropertyNames : DocumentNode.PropertyNames
			{
				protected PropertyNames() : base() { }

				public static readonly PropertyName Picked = CreatePropertyName("Picked");
			}

			public Selection()
			{
				CreateProperty(PropertyNames.Picked, out Picked);
			}

			private Selection(SerializationInfo info, StreamingContext context) : base(info, context)
			{
				DeserializeProperty(info, context, PropertyNames.Picked, out Picked);
			}

			protected override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
				SerializeProperty(info, context, Picked);
			}

			/// <summary>
			/// Records what Picked held at index 0 each time the node is reconfigured, so the
			/// outcome can be checked after the transaction.
			/// </summary>
			protected override void OnReconfigure()
			{
				FirstPickedOnReconfigure = Picked[0];
			}

			internal readonly UndoableCrossReferenceList<Item> Picked;

			/// <summary>
			/// NonSerialized keeps this recorded item out of the persisted state.
			/// </summary>
			[NonSerialized]
			internal Item FirstPickedOnReconfigure;
		}

		[Serializable]
		[PersistenceVersion(1, 0)]
		public sealed class Sheet : DocumentNode
		{
			public new abstract class PropertyNames : DocumentNode.PropertyNames
			{
				protected PropertyNames() : base() { }

				public static readonly PropertyName Items = CreatePropertyName("Items");
				public static readonly PropertyName Selections = CreatePropertyName("Selections");
			}

			public Sheet()
			{
				CreateProperty(PropertyNames.Items, out Items);
				CreateProperty(PropertyNames.Selections, out Selections);
			}

			private Sheet(SerializationInfo info, StreamingContext context) : base(info, context)
			{
				DeserializeProperty(info, context, PropertyNames.Items, out Items);
				DeserializeProperty(info, context, PropertyNames.Selections, out Selections);
			}

			protected override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
				SerializeProperty(info, context, Items);
				SerializeProperty(info, context, Selections);
			}

			internal readonly UndoableList<Item> Items;
			internal readonly UndoableList<Selection> Selections;
		}

		[Fact]
		public void AMovedNodeReadsItsCrossReferenceListWhileReconfigured()
		{
			AttachedDocument.Run(new Sheet(), manager =>
			{
				var sheet = manager.Document;
				var item = new Item();
				var selection = new Selection();
				sheet.Transactions.ExecuteTransaction(() =>
				{
					sheet.Items.Add(item);
					// An empty Selection goes in first, so the moved selection starts at index 1
					// and moving it to index 0 really changes its position.
					sheet.Selections.Add(new Selection());
					sheet.Selections.Add(selection);
					selection.Picked.Add(item);
				});

				// Remove and Insert share one transaction, so the selection leaves and re-enters
				// the sheet as a single change.
				sheet.Transactions.ExecuteTransaction(() =>
				{
					sheet.Selections.Remove(selection);
					sheet.Selections.Insert(0, selection);
				});

				// The item seen during reconfigure is the linked item, and the selection ends at
				// index 0.
				Assert.Same(item, selection.FirstPickedOnReconfigure);
				Assert.Same(selection, sheet.Selections[0]);
			});
		}
	}
}
