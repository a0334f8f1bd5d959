/*
 * Reads rows from another in-memory table held by the same data manager, which it tracks by Guid
 * rather than by reference. ConnectCore may prompt for the source table by walking the
 * EditSettings iterator; code after its yield writes the user's choices back into this instance.
 * CreateReader then builds a DataTableDataSourceReader, which calls
 * GetIncludedColumnsAndProperties to decide which columns and table properties it exposes. Fields
 * persist through GetObjectData and the matching serialization constructor, with version checks
 * for older data. DataTableDataSourcePromptModel carries the choices between EditSettings and the
 * prompt.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security;

using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.AsyncImport;
using System.Linq;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Computations.Internals;
using System.Text;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Import;

/// <summary>
/// A data source that represents an in-memory <see cref="DataTable"/>.
/// </summary>
/// <since>2.1</since>
[Serializable]
[PersistenceVersion(17)]
[ApiVersion("2.1.0")]
public sealed class DataTableDataSource : DataSource
{
	/// <summary>
	/// When false, GetIncludedColumnsAndProperties drops every hierarchy column before any
	/// signature matching.
	/// </summary>
	private readonly bool includeHierarchies;

	/// <summary>
	/// Empty means every eligible table column is read; otherwise only table columns matched by
	/// signature are read.
	/// </summary>
	private readonly List<DataColumnSignature> includedColumns;

	private DataTableDataSourceUpdateBehavior updateBehavior;

	/// <summary>
	/// Guid.Empty means no source table has been chosen yet, and ConnectCore then prompts unless
	/// prompting is not allowed.
	/// </summary>
	private Guid dataTableId;

	private string documentTitle;

	/// <summary>
	/// True only when the source was built without a selection; Embed clears it, and data history
	/// uses it to choose how automatic updates are reported.
	/// </summary>
	private bool isLinkable;

	/// <summary>
	/// Not persisted, so after deserialization this is null and the reader applies no row filter.
	/// </summary>
	[NonSerialized]
	private Selection selection;

	/// <summary>
	/// Initializes a new instance of the <see cref="DataTableDataSource"/> class from an existing data table.
	/// </summary>
	/// <param name="dataTable">The <see cref="DataTable"/> to source.</param>
	/// <since>2.1</since>
	[ApiVersion("2.1.0")]
	public DataTableDataSource(DataTable dataTable)
		: this(dataTable, null)
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="DataTableDataSource"/> class from an existing data table.
	/// </summary>
	/// <param name="dataTable">The <see cref="DataTable"/> to source.</param>
	/// <param name="updateBehavior">The update behavior to use.</param>
	/// <since>7.0</since>
	[ApiVersion("7.0.0")]
	public DataTableDataSource(DataTable dataTable, DataTableDataSourceUpdateBehavior updateBehavior)
		: this(dataTable, null, false, updateBehavior)
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="DataTableDataSource"/> class from an existing
	/// data table using a specified selection.
	/// </summary>
	/// <param name="dataTable">The <see cref="DataTable"/> to source.</param>
	/// <param name="dataSelection">The <see cref="DataSelection"/> to use.</param>
	/// <since>2.1</since>
	[ApiVersion("2.1.0")]
	public DataTableDataSource(DataTable dataTable, DataSelection dataSelection)
		: this(dataTable, dataSelection, false, DataTableDataSourceUpdateBehavior.Manual)
	{
	}

	/// <summary>
	/// A null table leaves the id empty and the title blank, so a later connect prompts for a
	/// table. A selection is resolved once, against this table, at construction.
	/// </summary>
	internal DataTableDataSource(DataTable dataTable, DataSelection dataSelection, bool includeHierarchies, DataTableDataSourceUpdateBehavior updateBehavior)
	{
		UpdateBehavior = updateBehavior;

		if (dataTable == null)
		{
			dataTableId = Guid.Empty;
			documentTitle = string.Empty;
		}
		else
		{
			dataTableId = dataTable.Id;
			documentTitle = dataTable.Name;

			if (dataSelection != null)
			{
				this.selection = dataSelection.GetSelection2(dataTable);
			}
		}

		// A filtered source is not linkable; with no selection it starts linkable.
		isLinkable = selection == null;
		this.includeHierarchies = includeHierarchies;
		includedColumns = new List<DataColumnSignature>();
	}

	/// <summary>
	/// Both arguments are null, which picks the DataSelection overload: empty id, blank title,
	/// Manual updates and linkable.
	/// </summary>
	internal DataTableDataSource()
		: this(null, null)
	{
	}

	/// <summary>
	/// Reads the same keys that GetObjectData writes; keys added in later persistence versions get
	/// defaults when reading older data.
	/// </summary>
	private DataTableDataSource(SerializationInfo info, StreamingContext context)
		: base(info, context)
	{
		var persistedVersion = context.GetPersistedVersion(info, typeof(DataTableDataSource));

		includedColumns = (List<DataColumnSignature>)info.GetValue("IncludedColumns", typeof(List<DataColumnSignature>));

		// Data persisted before version 13 has no IncludeHierarchies entry, so hierarchy columns
		// stay excluded.
		if (persistedVersion.IsLessThan(13))
		{
			this.includeHierarchies = false;
		}
		else
		{
			this.includeHierarchies = info.GetBoolean("IncludeHierarchies");
		}

		// Data persisted before version 17 has no update behavior entry, so it defaults to Manual.
		if (persistedVersion.IsLessThan(17))
		{
			UpdateBehavior = DataTableDataSourceUpdateBehavior.Manual;
		}
		else
		{
			UpdateBehavior = info.GetValue<DataTableDataSourceUpdateBehavior>("updateBehavior");
		}

		dataTableId = (Guid)info.GetValue("DataTableId", typeof(Guid));
		documentTitle = info.GetString("DocumentTitle");
		isLinkable = info.GetBoolean("IsLinkable");
	}

	/// <summary>
	/// Gets the document title for the data table.
	/// </summary>
	/// <since>2.1</since>
	public override string DocumentTitle
	{
		get { return documentTitle; }
	}

	/// <summary>
	/// Gets a value indicating whether the title is linkable or embedded.
	/// </summary>
	/// <since>2.1</since>
	public override bool IsLinkable
	{
		get { return isLinkable; }
	}

	internal bool IncludeHierarchies
	{
		get { return this.includeHierarchies; }
	}

	internal Guid DataTableId
	{
		get { return dataTableId; }
	}

	/// <summary>
	/// Returns the live list, so adding to it changes which columns the next reader includes.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal IList<DataColumnSignature> ExplicitlyIncludedColumns
	{
		get { return this.includedColumns; }
	}

	[DoNotUseOutsideAssembly]
	internal Selection Selection
	{
		get { return this.selection; }
	}

	internal DataTableDataSourceUpdateBehavior UpdateBehavior {
		get {
			return updateBehavior;
		}
		set {
			updateBehavior = value;
		}
	}

	/// <inheritdoc/>
	[ApiVersion("2.1.0")]
	public override void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		// These keys must match the serialization constructor; the selection is not written.
		base.GetObjectData(info, context);
		info.AddValue("DataTableId", dataTableId);
		info.AddValue("DocumentTitle", documentTitle);
		info.AddValue("IsLinkable", isLinkable);
		info.AddValue("IncludedColumns", this.includedColumns);
		info.AddValue("IncludeHierarchies", this.includeHierarchies);
		info.AddValue("updateBehavior", UpdateBehavior);
	}

	internal override DataSource Clone()
	{
		// The resolved selection is shared by reference with the clone.
		var clone = (DataTableDataSource)base.Clone();
		clone.selection = this.selection;
		return clone;
	}

	internal override DataOrigin CreateOrigin()
	{
		// This data source does not look up the origin in the data origin look up so no need to create
		// a new data origin
		throw ExceptionHelper.InvalidOperation("Does not create new column origins so no new dataorigin needed or possible");
	}

	internal override DataSourceNode GetDataOverviewDataSourceNode()
	{
		// Falls back to Name when the title is null, empty or whitespace.
		var name = string.IsNullOrWhiteSpace(DocumentTitle) ? Name : DocumentTitle;
		return DataSourceNode.Create("DataTableDataSource.svg", name);
	}

	[DoNotUseOutsideAssembly]
	internal void Embed()
	{
		this.isLinkable = false;
	}

	internal void AddDataHistory(DataHistoryBuilder builder,
		DataTableDataSourceColumnProducer columnProducer)
	{
		var cachingBehavior = columnProducer.CachingBehavior;
		var sourceTable = columnProducer.SourceTable;
		string sourceTableName =
			sourceTable != null ? sourceTable.Name : Resources.DataTableHistory_DataTableSourceTableRemoved;

		// Assumes the producer sits under a DataTable; that table's embed-all setting feeds the
		// update behavior text.
		bool owningTableIsEmbedded = columnProducer.Context.GetAncestor<DataTable>().EmbedAllSourceData();
		AddDataHistory(builder, cachingBehavior, sourceTableName, owningTableIsEmbedded);
	}

	private void AddDataHistory(DataHistoryBuilder builder,
		DataCachingBehavior cachingBehavior, string sourceTableName, bool owningTableIsEmbedded)
	{
		builder.AddDetail(Resources.DataTableHistory_Source, Resources.DataTableHistory_DataTableSourceDescription);
		builder.AddDetail(Resources.DataTableHistory_DataTable, sourceTableName);

		// Automatic is reported plainly only if the source is linkable and either the owning table
		// embeds all source data or caching is not Embedded; for example linkable, caching
		// Embedded and an owning table not embedding gives AutomaticButEmbedded.
		if (this.updateBehavior == DataTableDataSourceUpdateBehavior.Automatic)
		{
			if (this.IsLinkable && (owningTableIsEmbedded || cachingBehavior != DataCachingBehavior.Embedded))
			{
				builder.AddDetail(Resources.DataTableHistory_UpdateBehavior,
								Resources.DataTableHistory_Automatic);
			}
			else
			{
				builder.AddDetail(Resources.DataTableHistory_UpdateBehavior,
								Resources.DataTableHistory_AutomaticButEmbedded);
			}
		}
		else
		{
			builder.AddDetail(Resources.DataTableHistory_UpdateBehavior,
								Resources.DataTableHistory_Manual);
		}
	}

	/// <summary>
	/// The prompt mode argument is ignored; the PromptService mode decides. It prompts when no
	/// table is chosen and prompting is allowed, or whenever the mode is Always.
	/// </summary>
	protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode ignoredPromptMode)
	{
		var service = serviceProvider.GetService<PromptService>();
		var pauseMode = service.PromptMode;

		if ((dataTableId == Guid.Empty && PromptMode.NotAllowed != pauseMode) || pauseMode == PromptMode.Always)
		{
			var promptUserService = serviceProvider.GetService<IPromptUserService>();
			var manager = serviceProvider.GetService<DataManager>();
			if (promptUserService.CanPrompt(typeof(DataTableDataSourcePromptModel)))
			{
				// Null when the provider is not the column producer; WillCauseCircularReference
				// then returns false for every table.
				var columnProducer = serviceProvider as DataTableDataSourceColumnProducer;
				// Each loop step resumes EditSettings after the previous prompt, so the user's
				// choices are copied into this source. A canceled prompt throws before that
				// write-back runs.
				foreach (var request in this.EditSettings(manager, columnProducer))
				{
					if (PromptResult.Ok != service.Prompt(request.PromptModel))
					{
						throw new PromptCanceledException();
					}
				}
			}
		}

		// The reader is created later through the CreateReader delegate.
		return DataSourceConnection.CreateConnection2(this, CreateReader, serviceProvider);
	}

	internal ImmutableList<DataColumn> GetIncludedColumnsAndProperties(DataPropertyRegistry propertyRegistry, DataTable dataTable, out ResultProperties resultProperties)
	{
		var tableColumns = new List<DataColumn>();
		// Hierarchy columns pass only when IncludeHierarchies is set.
		tableColumns.AddRange(dataTable.Columns.FindAll(column => IncludeHierarchies || !column.IsHierarchyColumn));

		var builder = new ImmutableListBuilder<DataColumn>();
		if (this.ExplicitlyIncludedColumns.Count == 0)
		{
			builder.AddRange(tableColumns);
		}
		else
		{
			var tableColumnSignatures = new List<DataColumnSignature>();
			foreach (var column in tableColumns)
			{
				tableColumnSignatures.Add(new DataColumnSignature(column));
			}

			// Only the matched table-side signatures are used; explicit signatures with no match
			// drop silently, and columns are then fetched by matched name.
			DataColumnSignature.Match(this.ExplicitlyIncludedColumns,
							tableColumnSignatures,
							DataColumnSignature.MatchBehavior.Default,
							out var matchedSignaturesMap);
			foreach (var signature in matchedSignaturesMap.Values)
			{
				var column = dataTable.Columns[signature.Name];
				builder.Add(column);
			}
		}

		var tableProperties = dataTable.Properties;
		resultProperties = new ResultProperties();
		// Only table properties marked as propagated are copied into the result properties.
		foreach (var property in propertyRegistry.GetProperties(DataPropertyClass.Table))
		{
			if (property.IsPropagated)
			{
				resultProperties.SetProperty(property.Name, tableProperties.GetProperty(property.Name));
			}
		}

		return builder.Build();
	}

	internal override LoadingView CreateLoadingViewWithAutomaticStart(DataManager dataManager, CxxSession session, GlobalMethodRegistry globalMethodRegistry, string displayName, ApplicationThreadSettings applicationThreadSettings)
	{
		// Fails fast when the stored id is empty or no longer in the manager.
		if (!dataManager.Tables.TryGetValue(this.dataTableId, out var inputTable))
		{
			throw new System.InvalidOperationException("The data table was not found");
		}

		return DataTableDataSourceLoadingView.CreateWithAutomaticStart(inputTable, this, session, globalMethodRegistry, dataManager.Context.GetService<IPendingViewRequestsTrackerService>(), displayName, applicationThreadSettings);
	}

	/// <summary>
	/// An iterator: nothing runs until it is enumerated, and the lines after the yield run only
	/// when the caller asks for the next item, after the prompt returns. External tables and tables
	/// that would form a dependency cycle are not offered.
	/// </summary>
	internal IEnumerable<PromptRequest> EditSettings(DataManager dataManager, DataTableDataSourceColumnProducer producer)
	{
		var table = this.dataTableId == Guid.Empty ? null : dataManager.Tables[this.dataTableId];
		var selectableTables = new ImmutableList<DataTable>(dataManager.Tables.Where(dt => !dt.IsExternal && !WillCauseCircularReference(producer, dt)));
		var promptModel = new DataTableDataSourcePromptModel(updateBehavior, selectableTables, table);
		var request = new PromptRequest(promptModel);

		yield return request;

		// Assumes the prompt left InputDataTable set; the producer's source table is updated too
		// so it follows the new choice.
		this.dataTableId = promptModel.InputDataTable.Id;
		if (producer != null)
			producer.SourceTable = promptModel.InputDataTable;

		this.documentTitle = promptModel.InputDataTable.Name;
		this.updateBehavior = promptModel.UpdateBehavior;
	}

	protected override void GenerateDataHistoryCore(DataHistoryBuilder builder)
	{
		// Passes Linked caching and a non-embedded owner, so an Automatic, linkable source reports
		// plain Automatic.
		AddDataHistory(builder, DataCachingBehavior.Linked, DocumentTitle, false);
	}

	/// <summary>
	/// Returns false with no producer or when the input table's producer is not refreshable.
	/// Otherwise it checks for a cycle while pretending the producer already depends on every
	/// column of the input table.
	/// </summary>
	private static bool WillCauseCircularReference(DataTableDataSourceColumnProducer producer, DataTable inputTable)
	{
		if (producer == null)
		{
			return false;
		}

		if (!inputTable.Producer.IsRefreshable(true))
		{
			return false;
		}

		var newDependencies = new List<IDependentComponent>(inputTable.Columns);
		return TopologicalSort.CircularReferenceExists(new List<IDependentComponent> { producer },
			dcp => dcp.Equals(producer) ? newDependencies : dcp.GetHardDependencies());
	}

	private DataRowReader CreateReader(IServiceProvider serviceProvider)
	{
		// Reuses the provider when it is already an ImportContext, otherwise wraps it.
		return new DataTableDataSourceReader(this, serviceProvider as ImportContext ?? new ImportContext(serviceProvider));
	}
}

/// <summary>
/// Mutable holder passed to the prompt: the prompt sets InputDataTable and UpdateBehavior, and
/// EditSettings reads them back once the prompt returns.
/// </summary>
internal sealed class DataTableDataSourcePromptModel
{
	private readonly ImmutableList<DataTable> selectableTables;

	private DataTableDataSourceUpdateBehavior updateBehavior;

	private DataTable inputDataTable;

	public DataTableDataSourcePromptModel(DataTableDataSourceUpdateBehavior updateBehavior, ImmutableList<DataTable> selectableTables, DataTable inputDataTable)
	{
		this.updateBehavior = updateBehavior;
		this.selectableTables = selectableTables;
		this.inputDataTable = inputDataTable;
	}

	public DataTableDataSourceUpdateBehavior UpdateBehavior
	{
		get { return updateBehavior; }
		set { updateBehavior = value; }
	}

	public ImmutableList<DataTable> SelectableTables
	{
		get { return selectableTables; }
	}

	public DataTable InputDataTable
	{
		get { return inputDataTable; }
		set { inputDataTable = value; }
	}
}
