namespace Elteno.Dxp.Data.VirtualColumns {
	using System.Collections.Generic;
	using Int32 = System.Int32;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Utilities.Collections;

	/// <summary>
	/// Provides a class for specifying the contents of the virtual columns producer.
	/// </summary>
	[ApiVersion("2.2.0")]
	public sealed class VirtualColumnsConfigurator {
		/// <summary>
		/// Set to null by Apply; AddColumn checks this to reject calls after the configuration has
		/// been applied.
		/// </summary>
		private List<Pair<DataColumnProperties, VirtualColumnInputIdentifier>> addedColumns;
		/// <summary>
		/// External ids seen so far, used to reject duplicates within one producer.
		/// </summary>
		private readonly HashSet<string> externalIds;

		/// <exclude/>
		[DoNotUseOutsideAssembly]
		internal VirtualColumnsConfigurator() {
			this.addedColumns = new List<Pair<DataColumnProperties, VirtualColumnInputIdentifier>>();
			this.externalIds = new HashSet<string>();
		}

		/// <summary>
		/// Adds a new column to the producer.
		/// </summary>
		/// <remarks>
		/// Do not call this method from outside the <see cref="VirtualColumnProducer.ConfigureColumnsCore"/> method. 
		/// Doing that can cause serious problems such as crashing Elteno.
		/// </remarks>
		/// <param name="name">The unique name for this column. The column can be identified by this name in the column manager of S.A.</param>
		/// <param name="dataType">The data type for this column.</param>
		/// <param name="contentType">The column content type. This setting is for information only and defines the semantics for the content of the column.
		/// One or more properties (such as individual format) control the actual visual representation of the column data.</param>
		/// <param name="externalId">
		/// 	<para>An external id that is unique for this <see cref="VirtualColumnProducer"/>. The external id is used to identify the column across 
		/// sessions so it is important that the id is persisted in the visualization. The external id is required if the dxp file is to be 
		/// used as a library from the Elteno Server..</para>
		/// 	<para>When <see cref="VirtualColumnProducer"/>s are developed for the Elteno Server library the external id is used to uniquely 
		/// find the producer. See also
		/// <see cref="Elteno.Dxp.Data.IDataTableExternalIdFactory"/> the external id for the virtual column may be used to uniquely identify
		/// the data source - this is required for the caching of results from third parties.</para>
		/// </param>
		/// <param name="inputIdentifier">
		///		<para>An identifier working as a definition of what the <see cref="VirtualColumnProducer"/> expects to get as 
		///		<see cref="DataValue"/> inputs per row in the getValues call.</para>
		///		<para>If a single input is selcted the usage will be automatically checked and version compatible exceptions will be issued by the Elteno.Dxp.Data
		///		framework. For more advanced usage of inputs please contaqct Elteno TS, see also <see cref="VirtualColumnInputIdentifier"/>.
		///		</para>
		/// </param>
		/// <param name="properties">The default formatting options for this column. The property ExternalId is overwritten in this process.</param>
		[ApiVersion("2.2.0")]
		public void AddColumn(string name, DataType dataType, string contentType, string externalId, VirtualColumnInputIdentifier inputIdentifier, DataColumnProperties properties) {
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
			Robustness.ValidateArgumentNotNull("dataType", dataType);
			Robustness.ValidateArgumentNotNullOrEmptyString("externalId", externalId);
			Robustness.ValidateArgumentNotNull("inputIdentifier", inputIdentifier);
			Robustness.ValidateArgumentNotNull("properties", properties);
			// Duplicate external ids are rejected because the external id identifies the column
			// across sessions.
			Robustness.Validate(!this.externalIds.Contains(externalId), "The externalId must be unique among all columns in this producer");
			// Checked after the argument checks, so a call after Apply with bad arguments reports
			// the argument error first.
			Robustness.Validate(this.addedColumns != null, "The configurator can only be called from ConfigureColumnsCore");

			// These overwrite any values already set on the passed properties object, including
			// ExternalId.
			properties.Name = name;
			properties.DataType = dataType;
			properties.ContentType = contentType;
			properties.ExternalId = externalId;

			// Columns keep the order in which they were added.
			this.addedColumns.Add(new Pair<DataColumnProperties, VirtualColumnInputIdentifier>(properties, inputIdentifier));
			this.externalIds.Add(externalId);
		}

		/// <summary>
		/// Adds a new column to the producer.
		/// </summary>
		/// <remarks>
		/// Do not call this method from outside the <see cref="VirtualColumnProducer.ConfigureColumnsCore"/> method.
		/// Doing that can cause serious problems such as crashing Elteno. 
		/// </remarks>
		/// <param name="name">The unique name for this column. The column can be identified by this name in the column manager of S.A.</param>
		/// <param name="dataType">The data type for this column.</param>
		/// <param name="contentType">The column content type. This setting is for information only and defines the semantics for the content of the column.
		/// One or more properties (such as individual format) control the active visual representation of the column data. </param>
		/// <param name="externalId">
		/// 	<para>An external id that is unique for this <see cref="VirtualColumnProducer"/>. It is important that the id is persisted in the visualization e.g.
		/// if the external id is changed the visualization and column may not be resolveable. The external id is used to identify the column across 
		/// session so it is important that the id is persisted in the visualization. The external id is required if the visualization is to be 
		/// used as a library from the Elteno Server.</para>
		/// 	<para>When <see cref="VirtualColumnProducer"/>s are developed for the Elteno Server library the external id is used to uniquely 
		/// find the producer. See also
		/// <see cref="Elteno.Dxp.Data.IDataTableExternalIdFactory"/> the external id for the virtual column may be used to uniquely identify
		/// the data source - this is required for the caching of results from third parties.</para>
		/// </param>
		/// <param name="inputIdentifier">
		///		<para>An identifier working as a definition of what the <see cref="VirtualColumnProducer"/> expects to get as 
		///		<see cref="DataValue"/> inputs per row in the getValues call.</para>
		///		<para>If a single input is selcted the usage will be automatically checked and version compatible exceptions will be issued by the Elteno.Dxp.Data
		///		framework. For more advanced usage of inputs please contaqct Elteno TS, see also <see cref="VirtualColumnInputIdentifier"/>.
		///		</para>
		/// </param>
		[ApiVersion("2.2.0")]
		public void AddColumn(string name, DataType dataType, string contentType, string externalId, VirtualColumnInputIdentifier inputIdentifier) {
			// Uses fresh default properties, so only the name, type, content type and external id
			// are set.
			AddColumn(name, dataType, contentType, externalId, inputIdentifier, new DataColumnProperties());
		}

		/// <exclude/>
		[DoNotUseOutsideAssembly]
		internal void Apply(VirtualColumnProducer producer) {
			// Hands all collected columns to the producer in one update.
			producer.Columns.UpdateColumns(this.addedColumns);
			// Makes this configurator single use; any later AddColumn fails its validation.
			this.addedColumns = null;
		}
	}
}
