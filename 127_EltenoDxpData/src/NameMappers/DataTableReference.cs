using System;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.NameMappers
{
	/// <summary>
	/// A mapper reference that can be used in a <see cref="MapperReference"/> to refer to a data table.
	/// Unlike other mapper references the underlying reference property may be reseated if the referenced table is
	/// removed and then re-added.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6)]
	[DoNotUseOutsideAssemblyAttribute]
	internal class DataTableReference : MapperReference
	{
		private static readonly StatelessDependencyDeclarer NameTrigger = NameTrigger_;

		private static readonly StatelessDependencyDeclarer ColumnsTrigger = ColumnsTrigger_;

		/// <summary>
		/// A zombie reference remembers a removed table as a RemovedDataTable, so the reference can
		/// be reseated if the table is added back.
		/// </summary>
		private readonly UndoableZombieCrossReferenceProperty<DataTable, RemovedDataTable> table;

		/// <summary>
		/// Called when deserializing the node.
		/// </summary>
		/// <param name="info">the serialization info.</param>
		/// <param name="context">the streaming context.</param>
		protected DataTableReference(SerializationInfo info, StreamingContext context)
		: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Reference, out table);
			InitEventRelays();
		}

		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		/// <param name="table">the table.</param>
		protected DataTableReference(DataTable table)
		{
			CreateProperty(PropertyNames.Reference, out this.table, table);
			InitEventRelays();
		}

		/// <summary>
		/// Property: the underlying data table.
		/// </summary>
		public DataTable Table
		{
			get
			{
				return table.Value;
			}
			set
			{
				table.Value = value;
			}
		}

		/// <summary>
		/// See base class for info.
		/// </summary>
		public override bool HasReference
		{
			get
			{
				return (Table != null);
			}
		}

		/// <summary>
		/// See base class for info.
		/// </summary>
		public override string Identifier
		{
			get
			{
				if (Table != null)
				{
					// The table id is used so the identifier stays stable when the table is
					// renamed.
					return Table.Id.ToString();
				}
				else
				{
					// With no table, every call returns a new random identifier, so two reads
					// never match one another.
					return Guid.NewGuid().ToString();
				}
			}
		}

		/// <summary>
		/// Property: the name of the (referenced) table.
		/// </summary>
		public string Name
		{
			get
			{
				// Throws if the table is missing; check HasReference first.
				return table.Value.Name;
			}
			set
			{
				table.Value.Name = value;
			}
		}

		/// <summary>
		/// Property: the color of the (referenced) table.
		/// </summary>
		public Color Color
		{
			// Like Name, these assume a table is present.
			get { return table.Value.Properties.Color; }
			set { table.Value.Properties.Color = value; }
		}

		/// <summary>
		/// Creates a new data table reference.
		/// </summary>
		/// <param name="table">the table the reference should reference.</param>
		/// <returns>a new data table reference.</returns>
		public static DataTableReference Create(DataTable table)
		{
			return new DataTableReference(table);
		}

		/// <summary>
		/// Returns a trigger for when the color of the referenced table changes.
		/// </summary>
		public Trigger ColorTrigger()
		{
			// Properties is watched as a whole, so this fires on any table property change and not
			// only on color.
			return Trigger.CreateMutablePropertyTrigger<DataTable>(this, DataTableReference.PropertyNames.Reference, DataTable.PropertyNames.Properties);
		}

		/// <summary>
		/// Computes a hash value for the underlying node.
		/// This can be used instead of the non serializable Table.GetHashCode() method.
		/// </summary>
		/// <returns>a hash value.</returns>
		public override HashValue ComputeHashValue()
		{
			if (Table == null)
			{
				HashValueBuilder hashValueBuilder = HashValueBuilder.CreateHashValueBuilder();
				// A random value makes each hash of an unset reference unique, so it never matches
				// a cached result.
				hashValueBuilder.Add(Guid.NewGuid().ToString());
				return hashValueBuilder.Build();
			}
			else
			{
				return Table.ComputeSimpleHashValue();
			}
		}

		/// <summary>
		/// Called when serializing the node.
		/// </summary>
		/// <param name="info">the serialization info.</param>
		/// <param name="context">the streaming context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Both type arguments are given so a removed table is saved in its zombie form.
			SerializeProperty<DataTable, RemovedDataTable>(info, context, table);
		}

		public SignableDataTableReference CreateSignable()
		{
			var reference = table.CreateSignable();
			return new SignableDataTableReference(reference);
		}

		private static Trigger NameTrigger_(DocumentNode node)
		{
			return Trigger.CreateMutablePropertyTrigger<DataTable>(node,
				Columns.MapperReference.PropertyNames.Reference,
				DataTable.PropertyNames.Name);
		}

		private static Trigger ColumnsTrigger_(DocumentNode node)
		{
			return Trigger.CreateMutablePropertyTrigger(node,
				Columns.MapperReference.PropertyNames.Reference,
				new ReferenceTriggerDeclarer<DataTable>(delegate(DataTable dataTable)
					{
						// Watches only columns being added or removed; column property changes are
						// not reported here.
						return Trigger.CreatePropertyTrigger(dataTable.Columns,
							new PropertyName[] { DataColumnCollection.PropertyNames.Items });
					}));
		}

		private void InitEventRelays()
		{
			CreateEventRelay(Columns.MapperReference.PropertyNames.Name,
				NameTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			// Unlike the name relay, this one is published under this class's own Columns property
			// name.
			CreateEventRelay(PropertyNames.Columns, ColumnsTrigger, EventRelayMode.PropagateEventsInAffectedViews);
		}

		/// <summary>
		/// Provides names of properties available in instances of <see cref="DataTableReference"/>.
		/// </summary>
		public new abstract class PropertyNames : Columns.MapperReference.PropertyNames
		{
			/// <summary>
			/// Don't instantiate these.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// Property name.
			/// </summary>
			public static readonly PropertyName Columns = CreatePropertyName("Columns");
		}
	}
}
