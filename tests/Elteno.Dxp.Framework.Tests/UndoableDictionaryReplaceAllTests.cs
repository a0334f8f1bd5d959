using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// ReplaceAll on an undoable dictionary of an opened document, with the same keys and values
	/// as before but the values given to other keys.
	/// </summary>
	public class UndoableDictionaryReplaceAllTests
	{
		[Serializable]
		[PersistenceVersion(1, 0)]
		public sealed class Item : DocumentNode
		{
			public Item() { }

			private Item(SerializationInfo info, StreamingContext context) : base(info, context) { }
		}

		[Serializable]
		[PersistenceVersion(1, 0)]
		public sealed class Sheet : DocumentNode
		{
			public new abstract class PropertyNames : DocumentNode.PropertyNames
			{
				protected PropertyNames() : base() { }

				public static readonly PropertyName Items = CreatePropertyName("Items");
				public static readonly PropertyName Widths = CreatePropertyName("Widths");
			}

			public Sheet()
			{
				CreateProperty(PropertyNames.Items, out Items);
				CreateProperty(PropertyNames.Widths, out Widths);
			}

			private Sheet(SerializationInfo info, StreamingContext context) : base(info, context)
			{
				DeserializeProperty(info, context, PropertyNames.Items, out Items);
				DeserializeProperty(info, context, PropertyNames.Widths, out Widths);
			}

			protected override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
				SerializeProperty(info, context, Items);
				SerializeProperty(info, context, Widths);
			}

			internal readonly UndoableDictionary<string, Item> Items;
			internal readonly UndoableDictionary<string, int> Widths;
		}

		[Fact]
		public void SwappingTwoValuesBetweenTheirKeysTakesEffect()
		{
			AttachedDocument.Run(new Sheet(), manager =>
			{
				var sheet = manager.Document;
				var first = new Item();
				var second = new Item();
				sheet.Transactions.ExecuteTransaction(() =>
				{
					sheet.Items.Add("a", first);
					sheet.Items.Add("b", second);
					sheet.Widths.Add("a", 10);
					sheet.Widths.Add("b", 20);
				});

				sheet.Transactions.ExecuteTransaction(() =>
				{
					sheet.Items.ReplaceAll(new[] { new KeyValuePair<string, Item>("a", second), new KeyValuePair<string, Item>("b", first) });
					sheet.Widths.ReplaceAll(new[] { new KeyValuePair<string, int>("a", 20), new KeyValuePair<string, int>("b", 10) });
				});

				Assert.Same(second, sheet.Items["a"]);
				Assert.Same(first, sheet.Items["b"]);
				Assert.Equal(20, sheet.Widths["a"]);
				Assert.Equal(10, sheet.Widths["b"]);
			});
		}
	}
}
