using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Class representing a column in a summary table.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	public sealed class SummaryTableVisibleColumn : DocumentNode
	{
		/// <summary>
		/// Base class for all properties used by <see cref="SummaryTableVisibleColumn"/> in event handlers, bindings and
		/// undo/redo descriptions. <seealso cref="DocumentNode.PropertyNames"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// The name of the datacolumn.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName DataColumnName = CreatePropertyName("DataColumnName");

			/// <summary>
			/// Internal property names; DataColumnValues is never stored, it only names the relay
			/// event raised from the referenced column.
			/// </summary>
			internal static readonly PropertyName DataColumnReference = CreatePropertyName("DataColumnReference");
			internal static readonly PropertyName DataColumnValues = CreatePropertyName("DataColumnValues");

			/// <summary>
			/// Base constructor for implicitly derived classes.
			/// </summary>
			protected PropertyNames()
			{
			}
		}

		/// <summary>
		/// The name is kept as its own undoable value so the column still has a name, and a key in
		/// its collection, when the reference is null.
		/// </summary>
		private readonly UndoableProperty<string> dataColumnName;
		private readonly UndoableCrossReferenceProperty<DataColumn> dataColumnReference;

		internal SummaryTableVisibleColumn(DataColumn dataColumn)
		{
			// The name is captured from the data column at creation; afterwards it follows renames
			// through the handler declared below.
			CreateProperty(PropertyNames.DataColumnName, out dataColumnName, dataColumn.Name);
			CreateProperty(PropertyNames.DataColumnReference, out dataColumnReference, dataColumn);
			InitRuntimeProperties();
		}

		/// <summary>
		/// Runs from both constructors, because event relays are not persisted and must be rebuilt
		/// after deserialization.
		/// </summary>
		private void InitRuntimeProperties()
		{
			// Support for DataColumnValues.
			CreateEventRelay(PropertyNames.DataColumnValues, DataColumnValuesTrigger, EventRelayMode.DoNotPropagateViewEvents);
		}

		private static readonly StatelessDependencyDeclarer DataColumnValuesTrigger = DataColumnValuesTrigger_;

		private static Trigger DataColumnValuesTrigger_(DocumentNode node)
		{
			// Mutable trigger: when the reference switches to another data column, the inner
			// trigger is re-declared against the new target.
			return Trigger.CreateMutablePropertyTrigger(node, PropertyNames.DataColumnReference,
			                                            DataColumnValuesReferenceTrigger);
		}

		private static readonly ReferenceTriggerDeclarer<DataColumn> DataColumnValuesReferenceTrigger =
			DataColumnValuesReferenceTrigger_;

		private static Trigger DataColumnValuesReferenceTrigger_(DataColumn dataColumn)
		{
			// Values are reported as changed when either the column's properties or its row values
			// change.
			return Trigger.CreatePropertyTrigger(dataColumn, DataColumn.PropertyNames.Properties, DataColumn.PropertyNames.RowValues);
		}

		/// <summary>
		/// Gets or sets the name of the column.
		/// </summary>
		public string DataColumnName
		{
			[ApiVersion("2.0")]
			get { return dataColumnName.Value; }
			[DoNotUseOutsideAssembly]
			internal set { dataColumnName.Value = value; }
		}

		/// <summary>
		/// Gets or sets the data column refered to by the current column.
		/// </summary>
		internal DataColumn DataColumn
		{
			get { return dataColumnReference.Value; }
			set { dataColumnReference.Value = value; }
		}

		/// <summary>
		/// A method for the declaration of the event handlers in this node.
		/// </summary>
		/// <param name="eventManager">InternalEventManager used to maintain the event handlers.</param>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

			// When the cross-reference to the DataColumn is changed, update the name of the column.
			Trigger columnNameReferenceTrigger = Trigger.CreateMutablePropertyTrigger(this, PropertyNames.DataColumnReference,
			                                                                          ColumnNameReferenceTrigger);
			// The name is left unchanged when the reference becomes null, so the last known name
			// stays as the key.
			InternalEventHandler updateColumnName = delegate
			                                        {
			                                        	if (DataColumn != null)
			                                        		DataColumnName = DataColumn.Name;
			                                        };
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, updateColumnName, columnNameReferenceTrigger);
		}

		private static readonly ReferenceTriggerDeclarer<DataColumn> ColumnNameReferenceTrigger = ColumnNameReferenceTrigger_;

		private static Trigger ColumnNameReferenceTrigger_(DataColumn dataColumn)
		{
			// Only a rename of the referenced column raises the name update, not changes to its
			// values.
			return Trigger.CreatePropertyTrigger(dataColumn, DataColumn.PropertyNames.Name);
		}

		///<summary>
		/// This constructor is used during deserialization to restore an object graph.
		///</summary>
		///<param name="info">Serialization information.</param>
		///<param name="context">Streaming context.</param>
		private SummaryTableVisibleColumn(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Read in the same property order that GetObjectData writes them.
			DeserializeProperty(info, context, PropertyNames.DataColumnName, out dataColumnName);
			DeserializeProperty(info, context, PropertyNames.DataColumnReference, out dataColumnReference);

			InitRuntimeProperties();
		}

		/// <summary>
		/// Called when objects are being constructed during serialization.
		/// </summary>
		/// <param name="info">Serialization information.</param>
		/// <param name="context">Streaming context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, dataColumnName);
			SerializeProperty(info, context, dataColumnReference);
		}
	}
}
