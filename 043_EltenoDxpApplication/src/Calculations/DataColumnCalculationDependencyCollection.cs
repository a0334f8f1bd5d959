using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Calculations
{
	/// <summary>
	/// Represents a collection of dependencies on data column.
	/// </summary>
	[Serializable]
	[ PersistenceVersion ( 2, 1 ) ]
	[ApiVersion ( "2.0" )]
	public
	sealed
	class
	DataColumnCalculationDependencyCollection : CalculationDependencyCollection<DataColumnCalculationDependency>
	{
		private
		readonly
		UndoableCrossReferenceProperty<DataTable>
		dataTable;

		/// <summary>
		/// Data columns to target.
		/// </summary>
		public
		ReadOnlyCollection<DataColumn>
		Columns
		{
			[ApiVersion ( "2.0" )] get { return this.ColumnsCompute(); }
		}

		/// <summary>
		/// Data table to indicates at what data table this dependency collection belongs.
		/// </summary>
		public
		DataTable
		DataTable
		{
			[ApiVersion ( "2.0" )] get { return this.dataTable.Value; }
		}

		internal
		DataColumnCalculationDependencyCollection (
												CalculationDependencyIdentifier id,
												IEnumerable<DataColumn> cols
												)
			: base ( id, CreateDependencies ( id, cols ) )
		{
			// Takes the table of the first column whose context has a DataTable ancestor; if none
			// has one, or cols is empty, the table starts as null.
			DataTable firstDataTable = null;
			foreach ( DataColumn c in cols )
			{
				firstDataTable = c.Context.GetAncestor<DataTable> ();
				if ( firstDataTable != null )
					break;
			}

			// The table is stored as an undoable cross-reference so it is saved and undone with
			// the document; the deserialization constructor reads it under the same private name.
			this.CreateProperty ( PrivatePropertyNames.DataTable, out this.dataTable, firstDataTable );

			this.InitRuntimeProperties ();
		}

		internal
		static
		IList<DataColumnCalculationDependency>
		CreateDependencies (
						CalculationDependencyIdentifier id,
						IEnumerable<DataColumn> cols
						)
		{
			var dependencies = new List<DataColumnCalculationDependency> ();
			foreach ( DataColumn col in cols )
			{
				dependencies.Add ( new DataColumnCalculationDependency ( id, col ) );
			}
			return dependencies;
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
			// A subtree trigger fires on RowValues of any child dependency, so a change to any one
			// column's values is relayed as one collection-level RowValues event.
			return Trigger.CreateSubTreeTrigger ( node, typeof ( DataColumnCalculationDependency ), DataColumnCalculationDependency.PropertyNames.RowValues );
		}

		private
		static
		readonly
		StatelessDependencyDeclarer ColumnsTrigger = ColumnsTrigger_;
		private
		static
		Trigger
		ColumnsTrigger_ ( DocumentNode node )
		{
			// Columns is computed, not stored, so its change event is derived from changes to the
			// Dependencies property.
			return Trigger.CreatePropertyTrigger ( node, PropertyNames.Dependencies );
		}

		/// <summary>
		/// Names of all properties defined by this class.
		/// </summary>
		[ ApiVersion ( "2.0" ) ]
		public new abstract class PropertyNames : CalculationDependencyCollection<DataColumnCalculationDependency>.PropertyNames
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="PropertyNames" /> class.
			/// </summary>
			protected PropertyNames ()
			{
				// Empty.
			}

			/// <summary>
			/// Represents: <see cref="RowValues"/> property name
			/// </summary>
			internal static readonly PropertyName RowValues = DocumentNode.PropertyNames.CreatePropertyName ( "RowValues" );
		}

		private
		abstract
		class
		PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames () {}

			/// <summary>
			/// Represents: <see cref="Columns"/> property name
			/// </summary>
            internal static readonly PropertyName Columns = DocumentNode.PropertyNames.CreatePropertyName("Columns");

			/// <summary>
			/// Represents <see cref="DataTable" /> property name.
			/// </summary>
            internal static readonly PropertyName DataTable = DocumentNode.PropertyNames.CreatePropertyName("DataTable");
		}

		private
		void
		InitRuntimeProperties ()
		{
			// Relays must be recreated on both construction paths; the deserialization constructor
			// calls this too.
			this.CreateEventRelay ( PropertyNames.RowValues, RowValuesTrigger );
			this.CreateEventRelay ( PrivatePropertyNames.Columns, ColumnsTrigger );
		}

		/// <summary>
		/// Called if the collection of dependencies has changed, need to update local variables.
		/// </summary>
		internal
		override
		void
		OnDependenciesChanged ()
		{
			base.OnDependenciesChanged ();

			//Update the data table from columns.
			DataTable thisTable = null;
			// The first dependency still holding a column decides the table; removed columns have
			// a null reference and are skipped.
			foreach ( DataColumnCalculationDependency d in this.Dependencies )
			{
				if ( d.DependencyNodeReference != null )
				{
					thisTable = d.DependencyNodeReference.Context.GetAncestor<DataTable> ();
					break;
				}
			}

			//Only change this data table if not null to endure we always have a data table (even when all columns been removed).
			if ( thisTable != null )
				this.dataTable.Value = thisTable;
		}

		/// <summary>
		/// Builds a new list on each call, skipping dependencies whose column reference is null, so
		/// the result can be shorter than Dependencies.
		/// </summary>
		private ReadOnlyCollection<DataColumn> ColumnsCompute ()
		{
			var cols = new List<DataColumn> ();
			foreach ( DataColumnCalculationDependency d in this.Dependencies )
			{
				if ( d.DependencyNodeReference != null )
				{
					cols.Add ( d.DependencyNodeReference );
				}
			}

			return new ReadOnlyCollection<DataColumn> ( cols );
		}

		// serialization support
		/// <summary>
		/// Deserialization Constructor for a DataColumnCalculationDependencyCollection instance.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/>.</param>
		/// <param name="context">The <see cref="StreamingContext"/>.</param>
		private
		DataColumnCalculationDependencyCollection (
										SerializationInfo info,
										StreamingContext context
										)
			: base ( info, context )
		{
			// Must read the same property name GetObjectData writes through SerializeProperty
			// below, or the table is lost on load.
			this.DeserializeProperty ( info, context, PrivatePropertyNames.DataTable, out this.dataTable );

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
			this.SerializeProperty ( info, context, this.dataTable );

			// No other internal/private/hidden properties to serialize
		}
	}
}
