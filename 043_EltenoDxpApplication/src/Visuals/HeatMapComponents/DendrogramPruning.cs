namespace Elteno.Dxp.Application.Visuals.HeatMapComponents
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Cxx;
	using Elteno.Dxp.Data.DataProperties;
    using Elteno.Dxp.Data.DataOverview;
	using Elteno.Dxp.Data.Hierarchies;
	using Elteno.Dxp.Data.Persistence;
	using Elteno.Dxp.Data.Producers;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Utilities.Collections;
	using Elteno.Dxp.Application.Properties;
	using Elteno.Dxp.Application.Filters;

	/// <summary>
	/// The Dendrogram Pruning object holds a <see cref="ExternalColumnProducer"/> pruning the dendrogram data.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[PersistenceVersion(6, 0)]
	[Serializable]
	internal class DendrogramPruning : DocumentNode, IExternalColumnProducerUpdater
	{
		#region PropertyNames

		/// <summary>
		/// Contains the names of all public undoable properties of this <see cref="DendrogramPruning"/> object.
		/// </summary>
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
            #region Constructors
            /// <summary>
            /// Prevents instantiation.
            /// </summary>
            protected PropertyNames() { }
            #endregion
		}

		#endregion

        #region Variables

        private readonly UndoableProperty<Guid> owningGuid;
        private readonly UndoableCrossReferenceProperty<Dendrogram> dendrogram;
		private readonly UndoableCrossReferenceProperty<ExternalColumnProducer> producer;
		private readonly UndoableProperty<bool> isPruneColumnInitialized;
		#endregion
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="DendrogramPruning"/> class with the specified owning guid and dendrogram node.
		/// </summary>
		/// <param name="owningGuid">The owning guid.</param>
		/// <param name="dendogram">The dendrogram node.</param>
		public DendrogramPruning(Guid owningGuid, Dendrogram dendogram)
		{
			CreateProperty(PrivatePropertyNames.Dendrogram, out this.dendrogram, dendogram);
			CreateProperty(PrivatePropertyNames.OwningGuid, out this.owningGuid, owningGuid);
			CreateProperty(PrivatePropertyNames.Producer, out this.producer, null);
			CreateProperty(PrivatePropertyNames.IsPruneColumnInitialized, out this.isPruneColumnInitialized, false);
		}

		#endregion

        #region Private property names

        /// <summary>
		/// Contains the names of all potentially private undoable properties of this <see cref="DendrogramPruning"/> object.
        /// Private in this context means properties that can only be set internally from this DLL and are therefore not visible in API help.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            #region Constructors
            /// <summary>
            /// Prevents instantiation.
            /// </summary>
            protected PrivatePropertyNames() { }
            #endregion

            #region Public Properties

            /// <summary>
            /// Gets the <see cref="Dendrogram"/> property.
            /// </summary>
            public static readonly PropertyName Dendrogram = CreatePropertyName("Dendrogram");

			/// <summary>
			/// Gets the <see cref="OwningGuid"/> property.
			/// </summary>
			public static readonly PropertyName OwningGuid = CreatePropertyName("OwningGuid");

		    /// <summary>
            /// Gets the <see cref="Producer"/> property.
            /// </summary>
            public static readonly PropertyName Producer = CreatePropertyName("Producer");

            /// <summary>
            /// Gets the <see cref="IsPruneColumnInitialized"/> property.
            /// </summary>
            public static readonly PropertyName IsPruneColumnInitialized = CreatePropertyName("IsPruneColumnInitialized");

            #endregion
        }

        #endregion

		#region <serialization>

		/// <summary>
		/// Initializes a new instance of the <see cref="DendrogramPruning"/> class from a serialization stream.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		protected DendrogramPruning(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PrivatePropertyNames.Dendrogram, out this.dendrogram);
			DeserializeProperty(info, context, PrivatePropertyNames.OwningGuid, out this.owningGuid);
			DeserializeProperty(info, context, PrivatePropertyNames.Producer, out this.producer);
            DeserializeProperty(info, context, PrivatePropertyNames.IsPruneColumnInitialized,
								out this.isPruneColumnInitialized);
		}
        #endregion

		#region IExternalColumnProducerUpdater

		/// <summary>
		/// Gets the data pool reference type of this updater.
		/// </summary>
		public DataPoolReferenceType DataPoolReferenceType
		{
			// Identifies this updater as the dendrogram pruning kind when the data pool resolves
			// references.
			get { return DataPoolReferenceType.DendrogramPruning; }
		}

        /// <summary>
        /// Gets or sets the guid of the owning object.
        /// </summary>
        public Guid OwningGuid 
		{
            get { return this.owningGuid.Value; }
            set { this.owningGuid.Value = value; }
        }

		/// <summary>
		/// Gets the prune column, if initialized.
		/// </summary>
		public DataColumn PruneColumn
		{
			get
			{
				// With no producer or no result columns there is no prune column, so null is
				// returned.
				ExternalColumnProducer pru = this.producer.Value;
				if (pru == null)
					return null;

				var columns = pru.GetResultColumns();
				if (columns.Count == 0)
					return null;

				return columns[0];
			}
		}

		/// <summary>
		/// Gets or sets whether the pruning column has been initialized yet or not.
		/// </summary>
		public bool IsPruneColumnInitialized 
		{
			get { return this.isPruneColumnInitialized.Value; }
			set { this.isPruneColumnInitialized.Value = value; }
		}

		bool IDependentComponent.ShouldBePresentInCycleDescriptions
		{
			get { return true; }
		}

		string IDependentComponent.DisplayName
		{
			get 
            {
                // Once the pruning is detached from its heat map, a separate display name is shown
                // because there is no title to format.
                var heatmap = this.Context.GetAncestor<HeatMap>();
                if (heatmap == null)
                    return Resources.DependentComponentDisplayNameDendrogramPurningHeatmapRemoved;

                return Localization.Format(Resources.DependentComponentDisplayNameDendrogramPruning, heatmap.Title);
            }
		}

		bool IExternalColumnProducerUpdater.IsEditable
		{
			get { return false; }
		}

		bool IExternalColumnProducerUpdater.NeedsRefresh
		{
			get { return false; }
		}

		bool IExternalColumnProducerUpdater.IsRefreshableByNeed
		{
			get { return false; }
		}

		bool IExternalColumnProducerUpdater.CanUpdate
		{
			get { return true; }
		}

		ColumnProducerContext IExternalColumnProducerUpdater.Context
		{
			get { return new ColumnProducerContext(); }
		}

		bool IExternalColumnProducerUpdater.RemoveOutputWhenUpdaterIsRemoved
		{
			get { return false; }
		}

		bool IExternalColumnProducerUpdater.HasImmutableTransformations
		{
			get { return false; }
		}

		bool IExternalColumnProducerUpdater.IsValid
		{
			get { return true; }
		}

		ColumnsChangedBehavior IExternalColumnProducerUpdater.ColumnsChangedBehavior
		{
			// When input columns change, the output columns are renamed and reordered to match the producer.
			get { return ColumnsChangedBehavior.RenameColumnsToMatchProducer | ColumnsChangedBehavior.ReorderColumnsToMatchProducer; }
		}

		Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<DataTransformation> IExternalColumnProducerUpdater.GetImmutableTransformations(ExternalColumnProducer outputProducer)
		{
			throw new NotImplementedException("Not implemented for this type.");
		}

		System.Collections.Generic.IDictionary<Guid, DataExecutionInfo> IExternalColumnProducerUpdater.GetTransformationNotifications(ExternalColumnProducer outputProducer)
		{
			throw new NotImplementedException("Not implemented for this type.");
		}

		void IExternalColumnProducerUpdater.ReplaceTransformations(ExternalColumnProducer outputProducer, System.Collections.Generic.IEnumerable<DataTransformation> transformations, bool copyNotifications)
		{
			throw new NotImplementedException("Not implemented for this type.");
		}

		DataSourceNode IExternalColumnProducerUpdater.GetDataOverviewDataSourceNode()
		{
			throw ExceptionHelper.NotSupported("Not supported.");
		}

		bool IExternalColumnProducerUpdater.Edit()
		{
			return false;
		}

        System.Collections.Generic.IList<DataSelection> IExternalColumnProducerUpdater.GetUsedSelections()
        {
            return new System.Collections.Generic.List<DataSelection>();
        }

        /// <summary>
        /// Adds no prompts of its own and only passes on those from the continuation.
        /// </summary>
        System.Collections.Generic.IEnumerable<PromptRequest> IExternalColumnProducerUpdater.Execute(Func<System.Collections.Generic.IEnumerable<PromptRequest>> continuation)
		{
			foreach (var promptRequest in continuation())
			{
				yield return promptRequest;
			}
		}

		DataHistoryBuilder IExternalColumnProducerUpdater.GenerateDataHistory()
		{
			var builder = DataHistoryBuilder.Create(Elteno.Dxp.Data.Properties.Resources.DataTableHistory_Type,
													Resources.HeatMapClusteringClusterColumnHistoryDescription);
            if (this.dendrogram.Value != null)
            {
                builder.AddNextEntry(
						DataHistoryBuilder.Create(Resources.DataTableHistory_PruneLevel, 
												  Localization.Format("{0}", this.dendrogram.Value.PruningLevel + 1)));
            }
			return builder;
		}

		Trigger IExternalColumnProducerUpdater.GetNeedsRefreshTrigger()
		{
			return Trigger.NeverTrigger;
		}

		Trigger IExternalColumnProducerUpdater.GetIsRefreshableByNeedTrigger()
		{
			return Trigger.NeverTrigger;
		}

		#endregion
		#region IExternalColumnProducerUpdater Implementation

		/// <summary>
		/// Gets a collection of all data connection prompt requests that have to be handled before the data-related operation can be performed.
		/// </summary>
		/// <param name="tableName">The name of the table to import to.</param>
		/// <param name="tableId">The id of the table to import to.</param>
		/// <param name="loadSettings">The settings for loading the data. The parameter is null when only data source is loaded.</param>
		/// <returns>Returns all prompt requests associated with the provided list of data sources.</returns>
		public System.Collections.Generic.IEnumerable<PromptRequest> GetAllDataConnectionPromptRequests(string tableName, Guid? tableId, Data.Import.DataLoadSettings loadSettings)
		{
			yield break;
		}

		/// <summary>
		/// Subscribes to streaming data for this data source.
		/// </summary>
		/// <returns>Returns the handle for the streaming subscription, or null if there is no way to subscribe oneself to streaming data.</returns>
		public StreamingSubscriptionHandle SubscribeToStreamingData()
		{
			return new DummyStreamingSubscriptionHandle();
		}

		/// <summary>
		/// Gets the trigger that indicates if the data source needs to update streaming data.
		/// </summary>
		/// <returns>Returns a trigger that signals when the streaming data for this data source is outdated.</returns>
		public Trigger GetStreamingDataTrigger()
		{
			return Trigger.NeverTrigger;
		}

		/// <summary>
		/// Checks if the data source is awaiting new streaming data
		/// </summary>
		/// <returns>True if the data source is awaiting new data</returns>
		public bool IsAwaitingStreamingData()
		{
			return false;
		}

		/// <summary>
		/// Gets the trigger that indicates if the host needs to update any settings because of changes in this data source.
		/// Should return <code>Trigger.NeverTrigger</code> if no settings regarding the flow is needed.
		/// </summary>
		/// <returns>A trigger similar to the one returned by <see cref="DataOrigin.GetDataDefinitionsTrigger"/>.</returns>
		public Trigger GetSettingsTrigger()
		{
			return Trigger.NeverTrigger;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Updates the prune column.
		/// </summary>
		public void Update()
		{
			var pru = producer.Value;
			// Nothing is recalculated without a producer, without a result column, or when the
			// column takes part in a dependency cycle.
			if (pru == null || pru.GetResultColumns().Count == 0 || this.IsCyclic())
				return;

			// Registers this object as the refresh computer before the producer is set.
			pru.NeedsRefreshComputer = this;
            var table = pru.Context.GetAncestor<DataTable>();
            using (var value = this.CalculateColumn(table.RowCount, pru.GetResultColumns()[0].Properties.Name))
            {
                // The hashes of the old and new row values are compared, and when they match the
                // producer is left unchanged, so unchanged cuts cause no data update.
                var equal = pru.GetResultColumns()[0].RowValues.GetHashValue().Equals(
                            value.Columns[0].RowValues.GetHashValue());
                if (equal)
                    return;

                pru.Set(value);
            }
		}

		/// <summary>
		/// Updates the prune column to invalid.
		/// </summary>
		public void UpdateInvalid()
		{
			var pru = producer.Value;
			if (pru == null || pru.GetResultColumns().Count == 0 || this.IsCyclic())
				return;

			// The column keeps its current name and the table's row count but gets only nulls,
			// typed as string.
			pru.NeedsRefreshComputer = this;
			string prunename = pru.GetResultColumns()[0].Properties.Name;
			int rowCount = pru.Context.GetAncestor<DataTable>().RowCount;

			using (var result = ColumnFactory.CreateConstantNullColumn(this.Context.GetService<CxxSession>(), 
																		this.Context.GetService<Elteno.Dxp.Data.Computations.GlobalMethodRegistry>(),
																		DataType.String, rowCount, prunename))
				pru.Set(result);
		}

		/// <summary>
		/// Creates the prune column.
		/// </summary>
		/// <param name="dataTable">The data table.</param>
		/// <param name="pruneColumnName">The name of the pruning column to be.</param>
		public void CreatePruneColumn(DataTable dataTable, string pruneColumnName)
		{
			Robustness.ValidateArgumentNotNull("dataTable", dataTable);
            Robustness.ValidateArgumentNotNullOrEmptyString("pruneColumnName", pruneColumnName);

			// Creating the producer, adding it to the table and storing it happen in one
			// transaction so they succeed or fail together.
			Transactions.ExecuteTransaction(() => 
			{
			    using (var pruneColumn = this.CalculateColumn(dataTable.RowCount, pruneColumnName))
			    {
                    var pcp = new ExternalColumnProducer(pruneColumn, this, dataTable);
                    // If the updater is removed later, the embedded column is renamed using this
                    // pattern.
                    pcp.EnableRenameColumnsWhenUpdaterIsRemoved(Resources.DendrogramPruningColumn_EmbeddedColumnNamePattern);
                    dataTable.AddAdditionalProducer(pcp);

                    this.producer.Value = pcp;
                    this.IsPruneColumnInitialized = true;
                }
			});
		}
		/// <summary>
		/// Checks whether the prune column takes part in a cyclic dependency.
		/// </summary>
		/// <returns>A boolean indicating if we have cyclic dependencies.</returns>
		public bool IsCyclic()
		{
            // Without a producer there is nothing that can take part in a cycle.
            if (this.producer.Value == null)
                return false;

		    string reason;
		    return DataManager.IsCyclic(this, this.producer.Value, out reason);
		}

		/// <summary>
		/// Embed the prunecolumn into this dcp, ie the prune column will not be changed anymore.
		/// </summary>
		public void EmbedColumn()
		{
			if (producer.Value != null)
			{
				// After embedding, the producer reference is cleared so later Update calls return
				// early and the column stays fixed.
				producer.Value.Embed();
				producer.Value = null;
			}
		}

		ICollection<IDependentComponent> IDependentComponent.GetHardDependencies()
		{
		    // No hard dependencies; all inputs are reported as soft dependencies.
		    return new Elteno.Dxp.Internal.Utilities.Collections.Set<IDependentComponent>();
		}

		ICollection<IDependentComponent> IDependentComponent.GetSoftDependencies()
		{
		    var heatmap = this.Context.GetAncestor<HeatMap>();
		    if (heatmap == null)
		    {
		        return new List<IDependentComponent>();
		    }

		    // Reference equality is used so each column object is counted once, even when it
		    // appears on more than one axis.
		    var retVal = new Elteno.Dxp.Internal.Utilities.Collections.Set<IDependentComponent>(ReferenceEqualityComparer<IDependentComponent>.Default);

		    foreach (var reference in heatmap.YAxis.QualifiedNameMapper.GetColumnAndHierarchyReferences())
		    {
		        if (reference.Reference != null)
		        {
		            retVal.Add(reference.Reference);
		        }
		    }

            foreach (var reference in heatmap.XAxis.QualifiedNameMapper.GetColumnAndHierarchyReferences())
            {
                if (reference.Reference != null)
                {
                    retVal.Add(reference.Reference);
                }
            }

            foreach (var reference in heatmap.MeasureAxis.QualifiedNameMapper.GetColumnAndHierarchyReferences())
            {
                // Measure columns count only when the heat map would include them in clustering.
                if (reference.Reference != null && HeatMap.ShouldIncludeColumnInClustering(reference.Reference.Properties))
                {
                    retVal.Add(reference.Reference);
                }
            }

            //If any of the rows are filtered out, add this as a soft dependency. (We rely only on SelectedRowsAsIndexSet, so it contains zeros if filtered out.)
		    var activeFilteringDataFilteringSelection = heatmap.Data.ActiveFiltering as DataFilteringSelection;
		    var associatedDataTable = heatmap.Data.DataTableReference;
            if (activeFilteringDataFilteringSelection != null && associatedDataTable != null)
            {
                List<DataTable> filterablesTables = new List<DataTable>();
                filterablesTables.AddRange(activeFilteringDataFilteringSelection.GetTablesThatAffectFilteringForTable(associatedDataTable));
                // The heat map's own table is added after the tables whose filtering affects it,
                // so its own filters are included too.
                filterablesTables.Add(associatedDataTable);
                FilteringSchemeCollection filteringSchemeColleciton = this.Context.GetService<FilteringSchemeCollection>();
                if (filteringSchemeColleciton != null)
                {
                    FilteringScheme filteringScheme = filteringSchemeColleciton[activeFilteringDataFilteringSelection];
                    foreach (var filteringTable in filterablesTables)
                    {
                        foreach (Filter filter in filteringScheme[filteringTable])
                        {
                            // Only filters marked as modified add their column as a dependency.
                            if (filter.ModifiedSymbols)
                            {
                                ColumnFilter columnFilter = filter.FilterBase as ColumnFilter;
                                if (columnFilter != null)
                                {
                                    retVal.Add(columnFilter.DataColumnReference);
                                }
                                HierarchyFilter hierarchyFilter = filter.FilterBase as HierarchyFilter;
                                if (hierarchyFilter != null)
                                {
                                    retVal.Add(hierarchyFilter.DataColumnReference);
                                }
                            }
                        }
                    }
                }
            }

		    return retVal;
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"/> with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> to populate with data. </param>
		/// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext"/>) for this serialization.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.owningGuid);
            SerializeProperty(info, context, this.dendrogram);
            SerializeProperty(info, context, this.producer);
            SerializeProperty(info, context, this.isPruneColumnInitialized);
		}

		#endregion

		#region Methods

		private CxxViewResult CalculateColumn(int rowCount, string columnName)
		{
			var api = this.Context.GetService<CxxSession>();
			var tam = this.Context.GetService<Elteno.Dxp.Data.Computations.GlobalMethodRegistry>();

            // Each early return gives an all-null string column of the full row count, so the
            // column shape stays stable whatever the dendrogram state.
            if (this.dendrogram.Value == null)
            {
                return ColumnFactory.CreateConstantNullColumn(api, tam, DataType.String, rowCount, columnName);
            }
            else if (this.dendrogram.Value.Orientation.Equals(Elteno.Dxp.Application.Layout.Orientation.Horizontal))
            {
                //We have to add this special cased check for the column dendrograms, since the pruning for column dendrograms is performed as from the maximum 
                //y axis coordinate, instead of as usual for row dendrograms.
                var heatmap = this.dendrogram.Value.Context.GetAncestor<HeatMap>();

                // If not in a mode that renders the column dendrogram, do not add the prune column.  We need to keep track of this still because the 
                // prune column might be re-added when we switch back from xlsx or html export.
                if (!heatmap.InTallSkinnyMode())
                {
                    return ColumnFactory.CreateConstantNullColumn(api, tam, DataType.String, rowCount, columnName);
                }
                
                // If using multiple measures, the column dendrogram never gets rendered.  Instead the heatmap computes a tooltip telling the user to select 
                // a single measure.  If multiple measures, the prune column should contain only nulls.
                if (heatmap.MeasureAxis.PlotExpression.AxisExpressions.Count > 1)
                {
                    return ColumnFactory.CreateConstantNullColumn(api, tam, DataType.String, rowCount, columnName);
                }
            }

            if (!this.dendrogram.Value.DendrogramData.IsValid)
            {
                return ColumnFactory.CreateConstantNullColumn(api, tam, DataType.String, rowCount, columnName);
            }

            var vdh = this.dendrogram.Value.DendrogramData.ValidHierarchy;

		    // The earlier null return makes this check always true here; pruneLevel stays -1 only
		    // in that case.
		    int pruneLevel = -1;
		    if (this.dendrogram.Value != null)
		    {
		        pruneLevel = this.dendrogram.Value.PruningLevel;
		    }

			// A level outside 0 to LevelCount - 1 cannot cut the tree, so the column is all null;
			// for example with 4 levels, levels 0 to 3 are valid.
			if (pruneLevel >= vdh.LevelCount || pruneLevel < 0)
            {
                return ColumnFactory.CreateConstantNullColumn(api, tam, DataType.String, rowCount, columnName);
            }

			WrappedPropertyContainer pnc = new WrappedPropertyContainer(DataType.String.DefaultProperties);
			pnc.SetProperty("Name",columnName);

			// Objects added to purge during the build are disposed when the block ends; the
			// returned result is not part of it and belongs to the caller.
			using (var purge = new DisposableCollection())
            {
                var builder = vdh.CreatePruneColumn(pnc, purge, pruneLevel);
			    var built = builder.Build();
			    var cxx = new CxxCreateViewResult(built);
			    var retVal = new CxxViewResult(cxx, new ResultProperties(), api, tam, false, null, null);
			    return retVal;
            }
		}

		#endregion
	}
}
