using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Internal.Exceptions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Expressions
{
	/// <summary>
	/// This class handles the mapping of table names and the mapping from table instances to table names.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	[Internal.DoNotUseOutsideAssembly]
	internal class TableMapper : DocumentNode
	{
		/// <summary>
		/// Maps each table name to a reference to its table; names are the keys, so every name is
		/// unique.
		/// </summary>
		readonly UndoableDictionary<string, DataTableReference> items;

		/// <summary>
		/// Constructs a new TableMapper.
		/// </summary>
		public TableMapper()
		{
			CreateProperty(PropertyNames.Items, out items);
		}

		/// <summary>
		/// Deserialization constructor. Called when the object need to be deserialized.
		/// </summary>
		/// <param name="info">The information. </param>
		/// <param name="context">The context. </param>
		protected TableMapper(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Items, out items);
		}

		/// <summary>
		/// Returns <c>true</c> if the mapper doesn't contain any table name mappings.
		/// </summary>
		public bool IsEmpty { get { return items.Count == 0; } }

		/// <summary>
		/// Indexer. Returns the DataTable with the specified name or null if no table was found.
		/// </summary>
		/// <param name="name">The name of the table.</param>
		/// <returns>The instance of the table, or <c>null</c> if no table was found.</returns>
		public DataTable this[string name]
		{
			get
			{
				DataTableReference reference;
				// An unknown name gives null instead of throwing.
				if (!items.TryGetValue(name, out reference))
				{
					return null;
				}
				return reference.Table;
			}
		}

		/// <summary>
		/// Adds a new table with the specified name.
		/// </summary>
		/// <param name="name">The name of the table.</param>
		/// <param name="table">The table to add.</param>
		public void Add(string name, DataTable table)
		{
			// Throws if the name is already mapped, following the usual dictionary Add behaviour.
			items.Add(name, DataTableReference.Create(table));
		}

		/// <summary>
		/// Clears the complete mapper. Removes all tables in this instance.
		/// </summary>
		public void Clear()
		{
			items.Clear();
		}

		/// <summary>
		/// Gets a dictionary that has tables as keys and names as values.
		/// </summary>
		/// <returns>Returns a dictionary that has tables as keys and names as values.</returns>
		public Dictionary<DataTable, string> GetReverseDictionary()
		{
			// Two names that refer to the same table make Add throw, so each table must appear
			// under only one name.
			Dictionary<DataTable, string> reversed = new Dictionary<DataTable, string>();
			foreach (KeyValuePair<string, DataTableReference> entry in items)
			{
				reversed.Add(entry.Value.Table, entry.Key);
			}
			return reversed;
		}

		/// <summary>
		/// Serialization method. Called when the object needs to be serialized.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			SerializeProperty(info, context, items);
		}

		/// <summary>
		/// Property names for this class.
		/// </summary>
		public new abstract class PropertyNames : DocumentNode.PropertyNames		// Must be declared public in order to be found through reflection.
		{
			/// <summary>
			/// Constructs a new instance of the PropertyNames class.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// Gets the property name for the <see cref="TableMapper.items">items</see> property.
			/// </summary>
			public static readonly PropertyName Items = CreatePropertyName("Items");
		}
	}
}
