using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.NameMappers
{
	/// <summary>
	/// A data table reference used by mapper references for column search.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6)]
	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class ColumnSearchTableReference : DataTableReference
	{
		/// <summary>
		/// The base constructor already sets up the table reference and its name and column relays;
		/// this adds only the column-search relay on top.
		/// </summary>
		private ColumnSearchTableReference(DataTable table)
		: base(table)
		{
			InitEventRelays();
		}

		private ColumnSearchTableReference(SerializationInfo info, StreamingContext context)
		: base(info, context)
		{
			// Relays are runtime state that is never serialized, so the deserialization path has
			// to set them up again just like the normal constructor.
			InitEventRelays();
		}

		/// <summary>
		/// Creates a new data table reference.
		/// </summary>
		/// <param name="table">the table the reference should reference.</param>
		/// <returns>a new data table reference.</returns>
		public static ColumnSearchTableReference Create(DataTable table)
		{
			return new ColumnSearchTableReference(table);
		}

		/// <summary>
		/// Called when serializing the node.
		/// </summary>
		/// <param name="info">the serialization info.</param>
		/// <param name="context">the streaming context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		/// <summary>
		/// Kept in a static field so every instance shares one declarer delegate instead of
		/// allocating a new one for each node.
		/// </summary>
		private static readonly StatelessDependencyDeclarer DataColumnChangesTrigger = DataColumnChangesTrigger_;

		private static Trigger DataColumnChangesTrigger_(DocumentNode node)
		{
			ColumnSearchTableReference capturedLocal = (ColumnSearchTableReference)node;
			// The mutable trigger follows the Reference property, so when the reference is
			// reseated to another table the column triggers move to the new table's columns.
			return Trigger.CreateMutablePropertyTrigger(capturedLocal, Columns.MapperReference.PropertyNames.Reference,
				new ReferenceTriggerDeclarer<DataTable>(delegate(DataTable dataTable)
				{
					// Fires when columns are added to or removed from the referenced table.
					Trigger addRemoveTrigger = Trigger.CreatePropertyTrigger(dataTable.Columns,
						new PropertyName[]
					{
						DataColumnCollection.PropertyNames.Items
					});
					// Fires when a property of any column under the collection changes, such as a
					// rename, which adding or removing columns alone would not report.
					Trigger propertiesTrigger = Trigger.CreateSubTreeTrigger(dataTable.Columns,
						typeof(DataColumn),
						new PropertyName[] {
						DataColumn.PropertyNames.Properties
					});
					return Trigger.CreateCompositeTrigger(new Trigger[] {
						addRemoveTrigger,
						propertiesTrigger
					});
				}));
		}

		private void InitEventRelays()
		{
			// Column additions, removals and property changes are all reported as a change to
			// Values.
			CreateEventRelay(Columns.MapperReference.PropertyNames.Values,
				DataColumnChangesTrigger, EventRelayMode.PropagateEventsInAffectedViews);
		}

		/// <summary>
		/// Provides names of properties available in instances of <see cref="ColumnSearchTableReference"/>.
		/// </summary>
		public new abstract class PropertyNames : DataTableReference.PropertyNames
		{
			/// <summary>
			/// Don't instantiate these.
			/// </summary>
			protected PropertyNames()
			{
			}
		}
	}
}
