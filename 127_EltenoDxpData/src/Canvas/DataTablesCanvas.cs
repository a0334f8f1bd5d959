/*
 * Holds the undoable view state of the data tables canvas: the active table, the column chosen for
 * property editing, the current tab, search strings, the pane height and, for each table, the
 * selected group and node, keyed by table Id. Each property is created in the constructor,
 * restored by the serialization constructor and written in GetObjectData, and every setter goes
 * through an invisible transaction. Changing ActiveTable fires an internal handler that resets the
 * edit column to the first non-hidden column of the new table. The selection maps feed
 * CanShowPreviewForSelected, which decides whether a preview is possible and why not. Triggers
 * signal when navigation items or settings must be recomputed.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Canvas {
	/// <summary>
	/// Represents the information and state of the data tables canvas.
	/// </summary>
    [Serializable]
    [NotPersisted]
	internal sealed class DataTablesCanvas : DataCanvasView {
		#region PropertyNames sub-class
		/// <summary>
		/// The public property names of the <see cref="DataTablesCanvas"/> class.
		/// </summary>
		public abstract new class PropertyNames : DataCanvasView.PropertyNames {
			protected PropertyNames() { }

			/// <summary>
			/// The ActiveTable property.
			/// </summary>
			public static readonly PropertyName ActiveTable = CreatePropertyName("ActiveTable");

			/// <summary>
			/// The SelectedColumnForEditProperties property.
			/// </summary>
			public static readonly PropertyName SelectedColumnForEditProperties = CreatePropertyName("SelectedColumnForEditProperties");

			/// <summary>
			/// The CurrentTab property.
			/// </summary>
			public static readonly PropertyName CurrentTab = CreatePropertyName("CurrentTab");

			/// <summary>
			/// These six names are used to create, deserialize and trigger on the matching
			/// properties, and all of them appear in GetSettingsTrigger.
			/// </summary>
			public static readonly PropertyName IsInEditPropertiesMode = CreatePropertyName("IsInEditPropertiesMode");
            public static readonly PropertyName ColumnsSearchString = CreatePropertyName("ColumnsSearchString");
            public static readonly PropertyName ColumnPropertySearchString = CreatePropertyName("ColumnPropertySearchString");
            public static readonly PropertyName TablePropertySearchString = CreatePropertyName("TablePropertySearchString");
            /// <summary>
            /// Names the per-table map from a table Id to the selected group Id.
            /// TryGetSelectedColumn and TryGetSelectedProducer resolve that group Id as a column or
            /// as a producer.
            /// </summary>
            public static readonly PropertyName TableToSelectedGroup = CreatePropertyName("TableToSelectedGroup");
            public static readonly PropertyName TableToSelectedNode = CreatePropertyName("TableToSelectedNode");
        }
        /// <summary>
		/// The private properties of the <see cref="DataTablesCanvas"/> class.
		/// </summary>
		private abstract new class PrivatePropertyNames : DocumentNode.PropertyNames {
			protected PrivatePropertyNames() { }

			/// <summary>
			/// Property name for the upper pane height.
			/// </summary>
			public static readonly PropertyName UpperPaneHeightPercentage = CreatePropertyName("UpperPaneHeightPercentage");
		}
		#endregion

		#region Undoable properties
		/// <summary>
		/// The View Property for the Active Table.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<DataTable> activeTable;
        /// <summary>
        /// Column whose properties are being edited; it is reset whenever ActiveTable changes.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<DataColumn> selectedColumnForEditProperties;
        private readonly UndoableProperty<TabMode> currentTab;
        private readonly UndoableProperty<bool> isInEditPropertiesMode;
        private readonly UndoableProperty<string> columnsSearchString;
        private readonly UndoableProperty<string> columnPropertySearchString;
        private readonly UndoableProperty<string> tablePropertySearchString;
        
        /// <summary>
        /// Maps a table's Id to the Guid of its selected group. The value is looked up both as a
        /// column key and as a producer's DocumentNodeId.
        /// </summary>
        private readonly UndoableDictionary<Guid, Guid> tableToSelectedGroup;
        /// <summary>
        /// Maps a table's Id to the Guid of its selected node. A table without an entry counts as
        /// having itself selected in GetSelectedNodeId.
        /// </summary>
        private readonly UndoableDictionary<Guid, Guid> tableToSelectedNode;

        /// <summary>
        /// Starts at 0.6 and is named from PrivatePropertyNames, so it has no entry among the
        /// public property names.
        /// </summary>
        private readonly UndoableViewProperty<double> upperPaneHeightPercentage;

        #endregion

        /// <summary>
        /// The edit column is computed from the activeTable argument. A null table, or one whose
        /// columns are all hidden, gives a null column.
        /// </summary>
        public DataTablesCanvas(DataTable activeTable)
        {
            CreateProperty(PropertyNames.SelectedColumnForEditProperties, out selectedColumnForEditProperties, GetSuitableInitialColumn(activeTable));
            CreateProperty(PropertyNames.CurrentTab, out currentTab, TabMode.Data);
            CreateProperty(PropertyNames.IsInEditPropertiesMode, out isInEditPropertiesMode, false);
            CreateProperty(PropertyNames.ColumnsSearchString, out columnsSearchString, string.Empty);
            CreateProperty(PropertyNames.ColumnPropertySearchString, out columnPropertySearchString, string.Empty);
            CreateProperty(PropertyNames.TablePropertySearchString, out tablePropertySearchString, string.Empty);
            CreateProperty(PropertyNames.TableToSelectedNode, out tableToSelectedNode);
            CreateProperty(PropertyNames.TableToSelectedGroup, out tableToSelectedGroup);
            CreateProperty(PropertyNames.ActiveTable, out this.activeTable, activeTable);
            CreateProperty(PrivatePropertyNames.UpperPaneHeightPercentage, out upperPaneHeightPercentage, 0.6);
        }

        /// <summary>
        /// Creates the data canvas view
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Serialization context.</param>
        private DataTablesCanvas(SerializationInfo info, StreamingContext context) : base(info, context) {
            // Reads back every property that GetObjectData writes, matching each one by its
            // property name.
            DeserializeProperty(info, context, PropertyNames.SelectedColumnForEditProperties, out this.selectedColumnForEditProperties);
            DeserializeProperty(info, context, PropertyNames.CurrentTab, out this.currentTab);
            DeserializeProperty(info, context, PropertyNames.IsInEditPropertiesMode, out this.isInEditPropertiesMode);
            DeserializeProperty(info, context, PropertyNames.ColumnsSearchString, out this.columnsSearchString);
            DeserializeProperty(info, context, PropertyNames.ColumnPropertySearchString, out this.columnPropertySearchString);
            DeserializeProperty(info, context, PropertyNames.TablePropertySearchString, out this.tablePropertySearchString);
            DeserializeProperty(info, context, PropertyNames.TableToSelectedNode, out this.tableToSelectedNode);
            DeserializeProperty(info, context, PropertyNames.TableToSelectedGroup, out this.tableToSelectedGroup);
            DeserializeProperty(info, context, PropertyNames.ActiveTable, out this.activeTable);
            DeserializeProperty(info, context, PrivatePropertyNames.UpperPaneHeightPercentage, out this.upperPaneHeightPercentage);
        }

        /// <summary>
        /// First column that is not hidden.
        /// </summary>
        private DataColumn GetSuitableInitialColumn(DataTable activeTable)
        {
            // Null-conditional access returns null for a null table or a null Columns collection.
            // FirstOrDefault returns null when every column is explicitly hidden.
            return activeTable?.Columns?.Where(c => !c.ExplicitlyHidden).FirstOrDefault();
        }

        /// <summary>
        /// Declares internal event handlers.
        /// </summary>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);
            // Runs in the current view whenever ActiveTable changes. Any table switch, including
            // one made through SetSelectedDataTableGroup or SetSelectedDataTableNode, replaces
            // SelectedColumnForEditProperties with the new table's first visible column.
            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, 
                (DocumentNode changeNode, PropertyName propertyName) =>
                {
                    // Update SelectedColumn when active table changes
                    SelectedColumnForEditProperties = GetSuitableInitialColumn(ActiveTable);
                },
             Trigger.CreatePropertyTrigger(this, PropertyNames.ActiveTable));
        }

		#region Properties
		/// <summary>
		/// Gets or sets the table that is currently the target of user actions.
		/// </summary>
		public DataTable ActiveTable {
			get { return this.activeTable.Value; }
            set {
				// The assignment runs inside an invisible transaction, and so do all the property
				// setters below.
				this.Transactions.ExecuteInvisibleTransaction(() => {
					this.activeTable.Value = value;
				});
			}
		}

		/// <summary>
		/// Gets or sets the selected column for edit properties.
		/// </summary>
		public DataColumn SelectedColumnForEditProperties {
			get { return this.selectedColumnForEditProperties.Value; }
			set {
				this.Transactions.ExecuteInvisibleTransaction(() => {
					this.selectedColumnForEditProperties.Value = value;
				});
			}
		}

        public double UpperPaneHeightPercentage
        {
            get { return this.upperPaneHeightPercentage.Value; }
            set {
                this.Transactions.ExecuteInvisibleTransaction(() => {
                    this.upperPaneHeightPercentage.Value = value;
                });
            }
        }

        /// <summary>
        /// The tab affects CanShowPreviewForSelected in two ways: counts are filled only on
        /// TabMode.Data, and external tables can be previewed only on the two properties tabs.
        /// </summary>
        public TabMode CurrentTab
        {
            get { return this.currentTab.Value; }
            set {
                this.Transactions.ExecuteInvisibleTransaction(() => {
                    this.currentTab.Value = value;
                });
            }
        }

        public bool IsInEditPropertiesMode
        {
            get { return this.isInEditPropertiesMode.Value; }
            set {
                this.Transactions.ExecuteInvisibleTransaction(() => {
                    this.isInEditPropertiesMode.Value = value;
                });
            }
        }

        public string ColumnsSearchString
        {
            get { return this.columnsSearchString.Value; }
            set {
                this.Transactions.ExecuteInvisibleTransaction(() => {
                    this.columnsSearchString.Value = value;
                });
            }
        }

        public string ColumnPropertySearchString
        {
            get { return this.columnPropertySearchString.Value; }
            set {
                this.Transactions.ExecuteInvisibleTransaction(() => {
                    this.columnPropertySearchString.Value = value;
                });
            }
        }

        public string TablePropertySearchString
        {
            get { return this.tablePropertySearchString.Value; }
            set {
                this.Transactions.ExecuteInvisibleTransaction(() => {
                    this.tablePropertySearchString.Value = value;
                });
            }
        }

        #endregion

        #region Table triggers

        /// <summary>
        /// Gets a trigger that is signaled when tables are added or removed or causes property changes.
        /// </summary>
        public Trigger TablesTrigger {
			get {
                // Requires a DataManager ancestor in Context. A new composite trigger is built on
                // every get.
                var manager = Context.GetAncestor<DataManager>();

                Trigger tablesTrigger = Trigger.CreatePropertyTrigger(manager.Tables, DataTableCollection.PropertyNames.Items);
                // Also fires when any DataTable under the collection changes
                // IncludeInAxisControls, Properties or Name.
                Trigger subTreeTrigger = Trigger.CreateSubTreeTrigger(manager.Tables, typeof(DataTable),
                    DataTable.PropertyNames.IncludeInAxisControls, DataTable.PropertyNames.Properties, DataTable.PropertyNames.Name);

                return Trigger.CreateCompositeTrigger(tablesTrigger, subTreeTrigger);
			}
		}
		#endregion

		public override DataCanvasItemType CanvasType => DataCanvasItemType.DataTable;


        /// <summary>
        /// Decides whether a preview can be shown for the active table and the selected node.
        /// rowCount and columnCount stay -1 unless a preview is possible on the Data tab.
        /// noPreviewReason is null on success, empty when there is no active table, and a resource
        /// text otherwise.
        /// </summary>
        public bool CanShowPreviewForSelected(out string noPreviewReason, out int rowCount, out int columnCount)
        {
            DataTable table = ActiveTable;
            rowCount = -1;
            columnCount = -1;
            if (table == null)
            {
                noPreviewReason = string.Empty;
                return false;
            }

            if (table.IsExternal)
            {
                if (this.CurrentTab == TabMode.ColumnProperties || this.CurrentTab == TabMode.TableProperties)
                {
                    noPreviewReason = null;
                    return true;
                }

                noPreviewReason = Resources.NoPreviewDueToExternalData;
                return false;
            }

            // With no node entry, GetSelectedNodeId returns the table Id. A table with nothing
            // selected therefore takes this branch and reports the table's own counts.
            if (this.GetSelectedNodeId() == table.Id)
            {
                noPreviewReason = null;
                if (this.CurrentTab == TabMode.Data)
                {
                    rowCount = table.RowCount;
                    columnCount = table.Columns.Count;
                }

                return true;
            }

            // Having no group entry, or a group Id that matches no producer, also counts as
            // previewing the final table.
            if (!this.TryGetSelectedProducer(table, out DataColumnProducer dataColumnProducer))
            {
                noPreviewReason = null;
                if (this.CurrentTab == TabMode.Data)
                {
                    rowCount = table.RowCount;
                    columnCount = table.Columns.Count;
                }

                return true;
            }

            // A producer without data gives a failure. Its reason is chosen in this order: all
            // source data is embedded, the producer is missing from
            // AllProducersExcludingFrozenChildren, the table is empty, and otherwise the
            // switching-to-linked reason.
            if (!dataColumnProducer.HasData)
            {
                if (table.EmbedAllSourceData())
                {
                    noPreviewReason = Resources.NoPreviewDueToEmbeddedData;
                    return false;
                }

                if (!table.AllProducersExcludingFrozenChildren.Contains(dataColumnProducer))
                {
                    noPreviewReason = Resources.NoPreviewDueToFrozenParent;
                    return false;
                }

                if (table.RowCount == 0)
                {
                    noPreviewReason = Resources.NoPreviewPossiblyDueToEmptyAtTop;
                    return false;
                }

                noPreviewReason = Resources.NoPreviewPossiblyDueToSwitchingToLinked;
                return false;

            }

            // When the producer has data, the counts come from its own view result rather than
            // from the table.
            var cxxViewResult = dataColumnProducer.GetViewResult();
            if (this.CurrentTab == TabMode.Data)
            {
                rowCount = cxxViewResult.RowCount;
                columnCount = cxxViewResult.Columns.Count;
            }

            noPreviewReason = null;
            return true;
        }


        internal Guid GetSelectedGroupId()
        {
            // Returns Guid.Empty when the active table has no group entry. ActiveTable must be
            // non-null, since its Id is read.
            if (!this.tableToSelectedGroup.TryGetValue(this.ActiveTable.Id, out Guid id))
            {
                return Guid.Empty;
            }
            return id;
        }

        internal Guid GetSelectedNodeId()
        {
            // Falls back to the active table's own Id, so the final table node is the default
            // selection. ActiveTable must be non-null.
            if (!this.tableToSelectedNode.TryGetValue(this.ActiveTable.Id, out Guid id))
            {
                return this.ActiveTable.Id;
            }
            return id;
        }

        /// <summary>
        /// False without an active table. Otherwise true when no producer is selected, when there
        /// is no node entry, or when the selected node Id equals the table Id.
        /// </summary>
        internal bool SelectedNodeIsFinalDataTableNode()
        {
            DataTable table = this.ActiveTable;
            if (table == null)
            {
                return false;
            }

            if (!this.TryGetSelectedProducer(table, out DataColumnProducer columnProducer))
            {
                return true;
            }

            if (!this.tableToSelectedNode.TryGetValue(table.Id, out Guid selectedNodeId))
            {
                return true;
            }

            return selectedNodeId == table.Id;
        }

        internal void SetSelectedDataTableGroup(DataTable dataTable, Guid id)
        {
            // Switching the table first fires the ActiveTable handler, which resets
            // SelectedColumnForEditProperties before the group entry is written.
            if (this.ActiveTable != dataTable)
            {
                this.ActiveTable = dataTable;
            }

            // Overwrites any earlier group for this table only. Entries for other tables are kept,
            // so each table keeps its own selection.
            this.Transactions.ExecuteInvisibleTransaction(() =>
            {
                this.tableToSelectedGroup[dataTable.Id] = id;
            });
        }

        internal void SetSelectedDataTableNode(DataTable dataTable, Guid id, Guid groupId)
        {
            if (this.ActiveTable != dataTable)
            {
                this.ActiveTable = dataTable;
            }

            // Node and group are written in one invisible transaction. The nested
            // SetSelectedDataTableGroup finds ActiveTable already set and only stores groupId.
            this.Transactions.ExecuteInvisibleTransaction(() =>
            {
                this.tableToSelectedNode[dataTable.Id] = id;
                this.SetSelectedDataTableGroup(dataTable, groupId);
            });
        }

        internal bool TryGetSelectedColumn(DataTable dataTable, out DataColumn dataColumn)
        {
            // Uses the selected group Id as a column key. Returns false when the table has no
            // group entry or when no column has that Id.
            if (!this.tableToSelectedGroup.TryGetValue(dataTable.Id, out Guid selectedGroupId))
            {
                dataColumn = null;
                return false;
            }

            return dataTable.Columns.TryGetValue(selectedGroupId, out dataColumn);
        }

        internal bool TryGetSelectedProducer(DataTable dataTable, out DataColumnProducer columnProducer)
        {
            if (!this.tableToSelectedGroup.TryGetValue(dataTable.Id, out Guid selectedProducerId))
            {
                columnProducer = null;
                return false;
            }

            // The same group Id is matched against each producer's DocumentNodeId. The first match
            // is returned; with no match, the producer is null and the method returns false.
            columnProducer = dataTable.Producers.FirstOrDefault(producer => producer.DocumentNodeId == selectedProducerId);

            return columnProducer != null;
        }


        /// <summary>
        /// Gets object data for serialization
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Serialization context.</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes, after the base data, each property created in the constructor; the
            // deserialization constructor reads them back.
            base.GetObjectData(info, context);

            SerializeProperty(info, context, this.currentTab);
            SerializeProperty(info, context, this.isInEditPropertiesMode);
            SerializeProperty(info, context, this.columnsSearchString);
            SerializeProperty(info, context, this.columnPropertySearchString);
            SerializeProperty(info, context, this.tablePropertySearchString);

            SerializeProperty(info, context, this.tableToSelectedGroup);
            SerializeProperty(info, context, this.tableToSelectedNode);

            SerializeProperty(info, context, this.activeTable);
            SerializeProperty(info, context, this.selectedColumnForEditProperties);

            SerializeProperty(info, context, this.upperPaneHeightPercentage);
        }

        /// <summary>
        /// Gets the Items trigger of the SideNavBar. It will be signaled whenever the navigation bar 
        /// items need to be recalculated.
        /// </summary>
        /// <returns>The trigger for recalculation of the side nav items.</returns>
        protected override Trigger GetSideNavItemsTrigger() {
			// When tables (or their properties) change we need to update the ActiveTable, 
			// so it is necessary to include TablesTrigger.
			return Trigger.CreateCompositeTrigger(TablesTrigger, 
												  Trigger.CreatePropertyTrigger(this, PropertyNames.ActiveTable));
		}

		protected override Trigger GetSettingsTrigger() {
			// Fires on changes to the selection, tab, mode and search properties. ActiveTable and
			// UpperPaneHeightPercentage are not among them.
			return Trigger.CreatePropertyTrigger(this, PropertyNames.SelectedColumnForEditProperties,
				PropertyNames.CurrentTab, PropertyNames.TableToSelectedNode,
                PropertyNames.TableToSelectedGroup, PropertyNames.IsInEditPropertiesMode, PropertyNames.ColumnsSearchString,
                PropertyNames.ColumnPropertySearchString, PropertyNames.TablePropertySearchString);
		}
	}
}
