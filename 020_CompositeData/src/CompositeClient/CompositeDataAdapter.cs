using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;

namespace Composite.Data.CompositeClient
{
	/// <summary>
	/// A DataAdapter used to connect a <see cref="DataSet"/> to the data fetched from a <see cref="CompositeConnection"/>.
	/// </summary>
	[DefaultEvent("RowUpdated")]
	public sealed class CompositeDataAdapter : DbDataAdapter, IDbDataAdapter, IDataAdapter, ICloneable
	{		
		private bool loadingDefaults;

		/// <summary>
		/// Occurs while updating, before the row is written back to the database.
		/// </summary>
		public event CompositeRowUpdatingEventHandler RowUpdating;
		/// <summary>
		/// Occurs while updating, after the row is written back to the database.
		/// </summary>
		public event CompositeRowUpdatedEventHandler RowUpdated;

		/// <summary>
		/// The default constructor leaves the <see cref="CompositeDataAdapter.SelectCommand"/> null.
		/// </summary>
		public CompositeDataAdapter()
		{
			// Every constructor chains here, so each new adapter starts with LoadDefaults true.
			loadingDefaults = true;
		}

		/// <summary>
		/// Initializes a new instance of a <see cref="CompositeDataAdapter"/> with the <see cref="CompositeDataAdapter.SelectCommand"/> set to <paramref name="selectCommand"/>.
		/// </summary>
		/// <param name="selectCommand">The select command.</param>
		public CompositeDataAdapter(CompositeCommand selectCommand) : this()
		{
			SelectCommand = selectCommand;
		}

		/// <summary>
		/// Initializes a new instance of a <see cref="CompositeDataAdapter"/> with the <see cref="CompositeDataAdapter.SelectCommand"/> set to a new <see cref="CompositeCommand">CompositeCommand(<paramref name="selectCommandText"/>, <paramref name="connection"/>)</see>.
		/// </summary>
		/// <param name="selectCommandText">The text to create a new <see cref="CompositeCommand"/> from.</param>
		/// <param name="connection">The <see cref="CompositeConnection"/> to create the new <see cref="CompositeCommand"/> from.</param>
		public CompositeDataAdapter(string selectCommandText, CompositeConnection connection) : this()
		{
			SelectCommand = new CompositeCommand(selectCommandText, connection);
		}

		/// <summary>
		/// Initializes a new instance of a <see cref="CompositeDataAdapter"/> with the <see cref="CompositeDataAdapter.SelectCommand"/> set to a new <see cref="CompositeCommand">CompositeCommand(<paramref name="selectCommandText"/>, new <see cref="CompositeConnection">CompositeConnection(<paramref name="selectConnString"/>)</see>)</see>.
		/// </summary>
		/// <param name="selectCommandText">The text to create a new <see cref="CompositeCommand"/> from.</param>
		/// <param name="selectConnString">The connection string to create a new <see cref="CompositeConnection"/> for the <see cref="CompositeCommand"/>.</param>
		public CompositeDataAdapter(string selectCommandText, string selectConnString) : this()
		{
			// The adapter creates this connection itself from the connection string.
			SelectCommand = new CompositeCommand(selectCommandText	, new CompositeConnection(selectConnString));
		}

		#region Properties
		/// <summary>
		/// Gets or sets the <see cref="CompositeCommand"/> used to delete records from the remote server.
		/// </summary>
		/// <value>The <see cref="CompositeCommand"/> used to delete records from the remote server.</value>
		[DefaultValue((string)null)]
		public new CompositeCommand DeleteCommand
		{
			// The cast through object turns the base DbCommand into a CompositeCommand. If the
			// base holds a command of another type, the getter throws InvalidCastException.
			get { return (CompositeCommand)(object)base.DeleteCommand; }
			set { base.DeleteCommand = value; }
		}

		/// <summary>
		/// Gets or sets the <see cref="CompositeCommand"/> used to insert records into the remote server.
		/// </summary>
		/// <value>The <see cref="CompositeCommand"/> used to insert records into the remote server.</value>
		[DefaultValue((string)null)]
		public new CompositeCommand InsertCommand
		{
			get { return (CompositeCommand)(object)base.InsertCommand; }
			set { base.InsertCommand = value; }
		}

		/// <summary>
		/// Gets or sets the <see cref="CompositeCommand"/> used to fetch records from the remote server.
		/// </summary>
		/// <value>The <see cref="CompositeCommand"/> used to fetch records from the remote server.</value>
		[DefaultValue((string)null)]
		public new CompositeCommand SelectCommand
		{
			get { return (CompositeCommand)(object)base.SelectCommand; }
			set { base.SelectCommand = value; }
		}

		/// <summary>
		/// Gets or sets the <see cref="CompositeCommand"/> used to update records in the remote server.
		/// </summary>
		/// <value>The <see cref="CompositeCommand"/> used to update records in the remote server.</value>
		[DefaultValue((string)null)]
		public new CompositeCommand UpdateCommand
		{
			get { return (CompositeCommand)(object)base.UpdateCommand; }
			set { base.UpdateCommand = value; }
		}

		/// <summary>
		/// Internal switch over loadingDefaults. Nothing in this class reads it beyond this
		/// property.
		/// </summary>
		internal bool LoadDefaults
		{
			get { return loadingDefaults; }
			set { loadingDefaults = value; }
		}
		#endregion

		#region Protected Methods
		/// <summary>
		/// Returns a new <see cref="CompositeRowUpdatedEventArgs"/>.
		/// </summary>
		/// <param name="dataRow">A <see cref="DataRow"/>.</param>
		/// <param name="command">An <see cref="IDbCommand"/>.</param>
		/// <param name="statementType">A <see cref="StatementType"/> to indicate what kind of command where used.</param>
		/// <param name="tableMapping">A <see cref="DataTableMapping"/> that contains the mapping.</param>
		protected override RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
		{
			return new CompositeRowUpdatedEventArgs(dataRow, command, statementType, tableMapping);
		}

		/// <summary>
		/// Returns a new <see cref="CompositeRowUpdatingEventArgs"/>.
		/// </summary>
		/// <param name="dataRow">A <see cref="DataRow"/>.</param>
		/// <param name="command">An <see cref="IDbCommand"/>.</param>
		/// <param name="statementType">A <see cref="StatementType"/> to indicate what kind of command where used.</param>
		/// <param name="tableMapping">A <see cref="DataTableMapping"/> that contains the mapping.</param>
		protected override RowUpdatingEventArgs CreateRowUpdatingEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
		{
			return new CompositeRowUpdatingEventArgs(dataRow, command, statementType, tableMapping);
		}

		/// <summary>
		/// Calls the RowUpdating event.
		/// </summary>
		/// <param name="value">A <see cref="CompositeRowUpdatingEventArgs"/>.</param>
		protected override void OnRowUpdating(RowUpdatingEventArgs value)
		{
			// The event is read twice, once for the check and once for the call. If the last
			// handler is removed between the two reads, the call throws.
			if (RowUpdating != null)
			{
				// Subscribers receive null here if the base passes args not made by
				// CreateRowUpdatingEvent, because the "as" cast fails rather than throwing.
				RowUpdating(this, value as CompositeRowUpdatingEventArgs);
			}
		}

		/// <summary>
		/// Calls the RowUpdated event.
		/// </summary>
		/// <param name="value">A <see cref="CompositeRowUpdatedEventArgs"/>.</param>
		protected override void OnRowUpdated(RowUpdatedEventArgs value)
		{
			if (RowUpdated != null)
			{
				// As with RowUpdating, args of another type reach subscribers as null.
				RowUpdated(this, value as CompositeRowUpdatedEventArgs);
			}
		}
	
		/// <summary>
		/// Updates the data source from the given rows, building a table mapping from the command parameters when none is given.
		/// </summary>
		/// <param name="dataRows">An array of <see cref="DataRow"/> to update from.</param>
		/// <param name="tableMapping">A <see cref="DataTableMapping"/> to get the DataAdapters mapping from.</param>
		/// <returns>The number of <see cref="DataRow"/> updated.</returns>
		protected override int Update(DataRow[] dataRows, DataTableMapping tableMapping)
		{
			// The mapping is swapped before base.Update, so the base always receives a non-null
			// mapping.
			tableMapping = fixTableMapping(dataRows, tableMapping);

			return base.Update (dataRows, tableMapping);
		}
		#endregion

		/// <summary>
		/// Builds the mapping passed to base.Update. A caller's mapping is kept only when it has at
		/// least one column mapping. A null mapping or one with zero column mappings is replaced by
		/// a fresh one that is built from command parameters.
		/// </summary>
		private DataTableMapping fixTableMapping(DataRow[] dataRows, DataTableMapping tableMapping)
		{
			if ((tableMapping != null) && (tableMapping.ColumnMappings != null) && (tableMapping.ColumnMappings.Count > 0))
			{
				return tableMapping;
			}
			
			CompositeParameterCollection parameters = null;
			if ((dataRows != null) && (dataRows.Length > 0))
			{
				// Only the first row's state chooses the command whose parameters become the
				// mapping. Every later row in the same array is mapped with those columns, even if
				// its state differs.
				switch (dataRows[0].RowState)
				{
					case DataRowState.Added:
						parameters = InsertCommand != null ? InsertCommand.Parameters : null;
						break;

					case DataRowState.Deleted:
						parameters = DeleteCommand != null ? DeleteCommand.Parameters : null;
						break;

					case DataRowState.Modified:
						parameters = UpdateCommand != null ? UpdateCommand.Parameters : null;
						break;
				}
			}
			
			// The new mapping is always returned, even when no parameters were found. In that case
			// it has a source table but zero column mappings. This covers null rows, empty rows, a
			// row state that is neither Added, Deleted nor Modified, and a command that is null or
			// has no parameters.
			tableMapping = new DataTableMapping();
			tableMapping.SourceTable = DefaultSourceTableName;
			
			if ((parameters != null) && (parameters.Count > 0))
			{
				foreach (CompositeParameter parameter in parameters)
				{
					// This changes the command's own parameters, so the direction stays set after
					// Update returns. A direction of 0 is not a defined ParameterDirection value,
					// so it becomes Input.
					parameter.Direction = (parameter.Direction == 0) ? ParameterDirection.Input : parameter.Direction;

					// Each column is mapped to itself, source column to the same name in the
					// table. If two parameters share a SourceColumn, that column is mapped only
					// once.
					if (!tableMapping.ColumnMappings.Contains(parameter.SourceColumn))
					{
						tableMapping.ColumnMappings.Add(parameter.SourceColumn, parameter.SourceColumn);
					}
				}
			}

			return tableMapping;
		}

	}
}
