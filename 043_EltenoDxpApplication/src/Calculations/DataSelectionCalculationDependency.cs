using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Calculations
{
	/// <summary>
	/// Represents a data selection dependency within a calculation.
	/// </summary>
	[Serializable]
	[ PersistenceVersion ( 2, 0 ) ]
	[ApiVersion("2.0")]
	public
	class
	DataSelectionCalculationDependency : CalculationDependency<DataSelection>
	{
		/// <summary>
		/// Internal calculation dependency.
		/// </summary>
		internal
		DataSelectionCalculationDependency ( CalculationDependencyIdentifier id, DataSelection selection )
			: base ( id, selection )
		{
			// Relays are rebuilt in both constructors because deserialization bypasses this one.
			this.InitRuntimeProperties ();
		}
		
		private
		void
		InitRuntimeProperties ()
		{
			this.CreateEventRelay ( PropertyNames.Selection, SelectionTrigger );
		}

		private
		static
		readonly
		StatelessDependencyDeclarer SelectionTrigger = SelectionTrigger_;

		private
		static
		Trigger
		SelectionTrigger_ ( DocumentNode node )
		{
			// Follows DependencyReference so a repointed dependency starts relaying the new
			// selection's Selection changes.
			return Trigger.CreateMutablePropertyTrigger ( node, PropertyNames.DependencyReference, SelectionReferenceTrigger );
		}

		private
		static
		readonly
		ReferenceTriggerDeclarer<DataSelection> SelectionReferenceTrigger = SelectionReferenceTrigger_;

		private
		static
		Trigger
		SelectionReferenceTrigger_ ( DataSelection dataSelection )
		{
			return Trigger.CreatePropertyTrigger ( dataSelection, DataSelection.PropertyNames.Selection );
		}

		/// <summary>
		/// Gets the data selection.
		/// </summary>
		/// <value>The data selection.</value>
		public
		DataSelection
		DataSelection
		{
			// May be null when the referenced selection no longer exists.
			[ ApiVersion ( "2.0" ) ] get { return this.DependencyNodeReference; }
		}

		/// <summary>
		/// Names of all properties defined by this class.
		/// </summary>
		[ ApiVersion ( "2.0" ) ]
		public new abstract class PropertyNames : CalculationDependency<DataSelection>.PropertyNames
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="PropertyNames"/> class.
			/// </summary>
			protected PropertyNames () {}

			/// <summary>
			/// Represents: <see cref="Selection"/> property name
			/// </summary>
			internal static readonly PropertyName Selection = DocumentNode.PropertyNames.CreatePropertyName ( "Selection" );
		}

		// serialization support
		/// <summary>
		/// Deserialization Constructor for a DataSelectionCalculationDependency instance.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/>.</param>
		/// <param name="context">The <see cref="StreamingContext"/>.</param>
		protected
		DataSelectionCalculationDependency (
										SerializationInfo info,
										StreamingContext context
										)
			: base ( info, context )
		{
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
