namespace Elteno.Dxp.Data.Import
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Data.Access;
	using Elteno.Dxp.Data.Access.Modeling;
	using Elteno.Dxp.Data.Access.Adapters;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Framework.ImmutableCollections;
	using Elteno.Dxp.Framework.Licenses;
	using Elteno.Dxp.Data.DataOverview;
	using Elteno.Dxp.Framework.License;

	/// <summary>
	/// A dynamic datasource providing the shape of an existing datasource (but with no values in any column)
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[NotPersisted]
	internal class EmptyColumnsDataSource : DataSource
	{
		/// <summary>
		/// Column properties, result properties and column origins are kept for the reader, so the
		/// source can reproduce the schema without holding any row values.
		/// </summary>
		private readonly ImmutableList<DataColumnProperties> columns;
		private readonly ResultProperties resultProperties;
		private readonly ImmutableList<ColumnOrigin> columnOrigins;

		/// <summary>
		/// Initializes a new instance of the EmptyColumnsDataSource class.
		/// </summary>
		/// <param name="info">SerializationInfo to populate with data.</param>
		/// <param name="context">The destination (see System.Runtime.Serialization.StreamingContext) for this serialization (cannot be null).</param>
		public EmptyColumnsDataSource(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The keys read here must match the ones written in GetObjectData, or a saved instance
			// cannot be restored.
			this.columns = (ImmutableList<DataColumnProperties>)info.GetValue("DataColumnProperties", typeof(ImmutableList<DataColumnProperties>));
			this.resultProperties = (ResultProperties)info.GetValue("ResultProperties", typeof(ResultProperties));
			this.columnOrigins = (ImmutableList<ColumnOrigin>)info.GetValue("ColumnOrigins", typeof(ImmutableList<ColumnOrigin>));
		}

		/// <summary>
		/// Only Create and Clone build instances, so the column and origin counts have already been
		/// checked against each other.
		/// </summary>
		private EmptyColumnsDataSource(ResultProperties resultProperties, IEnumerable<DataColumnProperties> columnProperties, ImmutableList<ColumnOrigin> columnOrigins)
		{
			this.resultProperties = resultProperties;
			this.columns = new ImmutableList<DataColumnProperties>(columnProperties);
			this.columnOrigins = columnOrigins;
		}

		/// <summary>
		/// Gets whether the DataSource is linkable.
		/// </summary>
		public override bool IsLinkable { get { return true; } }

		public static EmptyColumnsDataSource Create(DataTableSchema schema, ManagedDataConnection dataConnection)
		{
			var columnPropertiesBuilder = new ImmutableListBuilder<DataColumnProperties>(Array.Empty<DataColumnProperties>());
			// One generator is shared across all columns, so duplicate column names in the schema
			// still come out as distinct names.
			var uniqueNameGenerator = new UniqueNameGenerator(null);
			foreach (DataColumnSchema column in schema.Columns)
			{
				DataColumnProperties dataColumnProperties = DataColumnProperties.Create(column, uniqueNameGenerator, false);
				columnPropertiesBuilder.Add(dataColumnProperties);
			}

			ImmutableList<DataColumnProperties> columnProperties = columnPropertiesBuilder.Build();
			// Origins are resolved through the connection's own data source link and extended
			// schema, so they refer back to the table the shape was taken from.
			ImmutableList<ColumnOrigin> columnOrigins = ColumnOrigin.Create(dataConnection.Context.GetService<GlobalDataAdapterRegistry>(),
				new DataAdapterExecutionContext(dataConnection),
				dataConnection.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink,
				dataConnection.ManagedDataConnectionLink.ExtendedDataSchema,
				schema);

			// Columns and origins are later paired by position, so they must be the same length;
			// an empty schema gives zero of each and passes.
			Robustness.Validate(columnProperties.Count == columnOrigins.Count, "Column count mismatch");

			// Result properties are taken from the same schema, so table-level properties carry
			// over along with the column layout.
			return new EmptyColumnsDataSource(ResultProperties.Create(schema), columnProperties, columnOrigins);
		}

		#region Overridden from DataSource

		/// <summary>
		/// When overridden in a derived class, sets a <see cref="SerializationInfo"/> with all the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> object to store the serialized data as <see cref="KeyValuePair{TKey,TValue}"/>'s. Cannot be <c>null</c>.</param>
		/// <param name="context">The destination (see <see cref="StreamingContext"/>) for this serialization (cannot be null).</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Base state has to be written first, mirroring the base constructor call in the
			// deserializing constructor.
			base.GetObjectData(info, context);
			info.AddValue("DataColumnProperties", this.columns);
			info.AddValue("ResultProperties", this.resultProperties);
			info.AddValue("ColumnOrigins", this.columnOrigins);
		}

		/// <summary>
		/// When overridden in a derived class, creates a deep copy of this data source.
		/// </summary>
		/// <returns> A deep copy of this data source.</returns>
		internal override DataSource Clone()
		{
			// All three fields are immutable lists or are shared by reference, so the copy reuses
			// them instead of copying them.
			return new EmptyColumnsDataSource(resultProperties, this.columns, columnOrigins);
		}

		internal override bool ProducerIsEditable(DataColumnProducer producer)
		{
			// Producers are editable only when on-demand loading is licensed; without that license
			// every producer is reported read-only.
			if (!producer.Context.GetService<LicenseManager>().IsEnabled(LicensedFeatures.LoadDataOnDemand))
			{
				return false;
			}

			return true;
		}

		internal override DataSourceNode GetDataOverviewDataSourceNode()
		{
			return DataSourceNode.TodoGeneralDataSource(this.DocumentTitle);
		}

		/// <summary>
		/// Performs the work of connecting to the data source.
		/// </summary>
		/// <param name="serviceProvider">The service provider to use when connecting</param>
		/// <param name="promptMode">Whether to allow showing UI to complete the connection</param>
		/// <returns>DataSourceConnection if successful; null if no connection could be created</returns>
		protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
		{
			// Each query builds a new reader from the stored shape, so it returns the columns but
			// never any rows.
			return DataSourceConnection.CreateConnection2(this, new QueryExecutor2(this.CreateReader), serviceProvider);
		}

		#endregion

		/// <summary>
		/// Adds properties related to this data source to the provided <see cref="DataHistoryBuilder"/>.
		/// </summary>
		/// <param name="builder">An instance of <see cref="DataHistoryBuilder"/> to use when building the history.</param>
		protected override void GenerateDataHistoryCore(DataHistoryBuilder builder)
		{
		}

		/// <inheritdoc />
		internal override DataOrigin CreateOrigin()
		{
			// A CreateOrigin call on this type always throws, so callers have to find the origin
			// some other way.
			throw new InvalidOperationException("Unexpected call to CreateOrigin");
		}

		private DataRowReader CreateReader(IServiceProvider serviceProvider)
		{
			return new DataRowReaderWrapper(new ColumnPropertiesReader(this.columns, this.resultProperties, this.columnOrigins));
		}
	}
}
