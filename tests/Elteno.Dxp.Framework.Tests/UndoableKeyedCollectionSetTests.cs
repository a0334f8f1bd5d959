/*
 * Defines a Column node that holds a Name property and a Table whose Columns collection is keyed
 * on that property. Two columns, "A" and "B", are added. Replacing index 1 with a new column whose
 * key "A" already belongs to index 0 must throw ArgumentException and leave both positional and
 * keyed lookups unchanged.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.DocumentModel;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// Setting an element of an UndoableKeyedCollection to a node whose key another element holds.
	/// </summary>
	public class UndoableKeyedCollectionSetTests
	{
		[Serializable]
		[PersistenceVersion(1, 0)]
		public sealed class Column : DocumentNode
		{
			private readonly UndoableProperty<string> name;

			public new abstract class PropertyNames : DocumentNode.PropertyNames
			{
				protected PropertyNames() : base() { }

				public static readonly PropertyName Name = CreatePropertyName("Name");
			}

			public Column(string name)
			{
				// The given name becomes the initial value of the Name property, which the Table's
				// collection reads as the key.
				CreateProperty(PropertyNames.Name, out this.name, name);
			}

			private Column(SerializationInfo info, StreamingContext context) : base(info, context)
			{
				DeserializeProperty(info, context, PropertyNames.Name, out this.name);
			}

			protected override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
				SerializeProperty(info, context, this.name);
			}
		}

		[Serializable]
		[PersistenceVersion(1, 0)]
		public sealed class Table : DocumentNode
		{
			public new abstract class PropertyNames : DocumentNode.PropertyNames
			{
				protected PropertyNames() : base() { }

				public static readonly PropertyName Columns = CreatePropertyName("Columns");
			}

			public Table()
			{
				// Column.PropertyNames.Name tells the collection which property of each element is
				// its key. The serialization constructor passes the same name so a loaded table
				// keys the same way.
				CreateProperty(PropertyNames.Columns, Column.PropertyNames.Name, out Columns);
			}

			private Table(SerializationInfo info, StreamingContext context) : base(info, context)
			{
				DeserializeProperty(info, context, PropertyNames.Columns, Column.PropertyNames.Name, out Columns);
			}

			protected override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
				SerializeProperty(info, context, Columns);
			}

			public readonly UndoableKeyedCollection<string, Column> Columns;
		}

		[Fact]
		public void SettingADuplicateKeyIsRefusedAndLeavesTheCollectionAsItWas()
		{
			var table = new Table();
			var a = new Column("A");
			var b = new Column("B");
			// The table is used on its own, with no transaction around the adds or the refused
			// set.
			table.Columns.Add(a);
			table.Columns.Add(b);

			Assert.Throws<ArgumentException>(() => table.Columns[1] = new Column("A"));

			// Index 1 still holds b and both keys resolve to their original columns, so neither
			// the list nor the key lookup changed.
			Assert.Same(b, table.Columns[1]);
			Assert.Same(a, table.Columns["A"]);
			Assert.Same(b, table.Columns["B"]);
		}
	}
}
