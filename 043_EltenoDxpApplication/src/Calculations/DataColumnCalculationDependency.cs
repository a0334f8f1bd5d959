using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Calculations
{
	/// <summary>
	/// Represents a data column dependency within a calculation.
	/// </summary>
	[Serializable]
	[ PersistenceVersion ( 3, 0 ) ]
	[ApiVersion("2.0")]
	public class DataColumnCalculationDependency : CalculationDependency<DataColumn>
	{
		/// <summary>
		/// Internal calculation dependency.
		/// </summary>
		internal
		DataColumnCalculationDependency ( CalculationDependencyIdentifier id, DataColumn col )
			: base ( id, col )
		{
			// Event relays are wired here and again in the deserialization constructor, since a
			// loaded instance never runs this constructor and would otherwise pass on no change
			// events.
			this.InitRuntimeProperties ();
		}

		/// <summary>
		/// Internal CreateDependencyProperty.
		/// </summary>
		internal override
		void
		CreateDependencyProperty ( out UndoableCrossReferenceProperty<DataColumn> dependency, DataColumn initialValue )
		{
			// The column reference is kept as a zombie cross-reference paired with
			// RemovedDataColumn, so the property type must match what the serialize and
			// deserialize overrides cast to and read back.
			UndoableZombieCrossReferenceProperty<DataColumn, RemovedDataColumn> referenceProperty;
			this.CreateProperty ( PropertyNames.DependencyReference, out referenceProperty, initialValue );
			dependency = referenceProperty;
		}

		/// <summary>
		/// Internal SerializeDependencyProperty.
		/// </summary>
		internal override
		void
		SerializeDependencyProperty ( SerializationInfo info, StreamingContext context, UndoableCrossReferenceProperty<DataColumn> dependency )
		{
			// This cast holds only because CreateDependencyProperty and
			// DeserializeDependencyProperty always produce the zombie property type; any other
			// property type passed here throws InvalidCastException.
			var referenceProperty = (UndoableZombieCrossReferenceProperty<DataColumn, RemovedDataColumn>) dependency;
			this.SerializeProperty ( info, context, referenceProperty );
		}

		/// <summary>
		/// Internal DeserializeDependencyProperty.
		/// </summary>
		internal override
		void
		DeserializeDependencyProperty ( SerializationInfo info, StreamingContext context, out UndoableCrossReferenceProperty<DataColumn> dependency )
		{
			UndoableZombieCrossReferenceProperty<DataColumn, RemovedDataColumn> referenceProperty;
			// Reads under DependencyReference, the same name CreateDependencyProperty registers,
			// so a saved document resolves the same column reference.
			this.DeserializeProperty ( info, context, PropertyNames.DependencyReference, out referenceProperty );
			dependency = referenceProperty;
		}

		/// <summary>
		/// Names of all properties defined by this class.
		/// </summary>
		[ ApiVersion ( "2.0" ) ]
		public new abstract class PropertyNames : CalculationDependency<DataColumn>.PropertyNames
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="PropertyNames"/> class.
			/// </summary>
			protected PropertyNames () {}

			/// <summary>
			/// Represents: <see cref="RowValues"/> property name
			/// </summary>
			internal static readonly PropertyName RowValues = DocumentNode.PropertyNames.CreatePropertyName ( "RowValues" );

			/// <summary>
			/// Represents: <see cref="Name"/> property name
			/// </summary>
			internal static readonly PropertyName Name = DocumentNode.PropertyNames.CreatePropertyName ( "Name" );
		}

		private
		abstract
		class
		PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames () {}
		}

		private
		void
		InitRuntimeProperties ()
		{
			// Relays a RowValues event from the referenced column as this node's RowValues, so
			// listeners need not track which column is referenced.
			this.CreateEventRelay ( PropertyNames.RowValues, RowValuesTrigger );
			this.CreateEventRelay ( PropertyNames.Name, NameTrigger );
		}

		private
		static
		readonly
		StatelessDependencyDeclarer NameTrigger = NameTrigger_;

		private
		static
		Trigger
		NameTrigger_ ( DocumentNode node )
		{
			// A mutable-property trigger follows DependencyReference, so when the reference is
			// repointed the Name listening moves to the new column.
			return Trigger.CreateMutablePropertyTrigger ( node, PropertyNames.DependencyReference, NameReferenceTrigger );
		}
		
		private
		static
		readonly
		ReferenceTriggerDeclarer<DataColumn> NameReferenceTrigger = NameReferenceTrigger_;

		private
		static
		Trigger
		NameReferenceTrigger_ ( DataColumn col )
		{
			// Fires when the referenced column is renamed.
			return Trigger.CreatePropertyTrigger ( col, DataColumn.PropertyNames.Name );
		}

		private
		static
		readonly
		StatelessDependencyDeclarer RowValuesTrigger = RowValuesTrigger_;
		private
		static
		Trigger
		RowValuesTrigger_ ( DocumentNode node )
		{
			// Same pattern as the name trigger, but listening to the referenced column's row
			// values instead of its name.
			return Trigger.CreateMutablePropertyTrigger ( node, PropertyNames.DependencyReference, RowValuesColumnReferenceTrigger );
		}

		private
		static
		readonly
		ReferenceTriggerDeclarer<DataColumn> RowValuesColumnReferenceTrigger = RowValuesColumnReferenceTrigger_;
		private
		static
		Trigger
		RowValuesColumnReferenceTrigger_ ( DataColumn dataColumn )
		{
			return Trigger.CreatePropertyTrigger ( dataColumn, DataColumn.PropertyNames.RowValues );
		}

		// serialization support
		/// <summary>
		/// Deserialization Constructor for a DataColumnCalculationDependency instance.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/>.</param>
		/// <param name="context">The <see cref="StreamingContext"/>.</param>
		protected
		DataColumnCalculationDependency (
										SerializationInfo info,
										StreamingContext context
										)
			: base ( info, context )
		{
			// Runtime relays are not serialized; they are rebuilt here after the base restores the
			// reference.
			this.InitRuntimeProperties ();
		}

		/// <summary>
		/// GetObjectData method used by the runtime serialization formatter.
		/// </summary>
		/// <param name="info">Holds the serialized object data.</param>
		/// <param name="context">Describes the source of the serd stream.</param>
		protected
		override
		void 
		GetObjectData (
						SerializationInfo info,
						StreamingContext context
						)
		{
			// serialize version and internal property values
			base.GetObjectData ( info, context );

			// No other internal/private/hidden properties to serialize
		}
	}
}
