using System;
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Utilities = Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Calculations
{
	/// <summary>
	/// Represents calculation settings, that are calculation specific properties used to produce data that
	/// meets a certain requirement of a <see cref="Calculation"/>.
	/// </summary>
	[Serializable]
#pragma warning disable 618
	[ApiVersion("2.0")]
#pragma warning restore 618
	[ApiExtendable]
	[PersistenceVersion(3, 0)]
	[ExtensionBase(typeof(CalculationSettingsStandIn))]
	public abstract class CalculationSettings : DocumentNode
	{
		#region Persistent Property Names

		/// <summary>
		/// Property names for all persistent properties in this class.
		/// </summary>
#pragma warning disable 618
		[ApiVersion("2.0")]
#pragma warning restore 618
		[ApiExtendable]
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Do not inherit this class.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// Internal PropertyName used for identifying the property named IsValid
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName IsValid =
				CreatePropertyName("IsValid");

			/// <summary>
			/// Internal PropertyName used for identifying the property named NeedsUpdating
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName NeedsUpdating =
				CreatePropertyName("NeedsUpdating");

			/// <summary>
			/// Internal PropertyName used for identifying the property named IsNew
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName IsNew =
				CreatePropertyName("IsNew");

			/// <summary>
			/// Internal PropertyName used for identifying the property named UpdateBehavior
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName UpdateBehavior =
				CreatePropertyName("UpdateBehavior");

			/// <summary>
			/// Internal PropertyName used for identifying the property named ColumnDependencies
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName ColumnDependencies =
				CreatePropertyName("ColumnDependencies");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}

			public static readonly PropertyName DataSelectionDependencies = CreatePropertyName("DataSelectionDependencies");
			public static readonly PropertyName FilterDependencies = CreatePropertyName("FilterDependencies");
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName TableDependencies = CreatePropertyName("TableDependencies");
		}

		#endregion Persistent Property Names

		/// <summary>
		/// Update behavior
		/// </summary>
		public abstract CalculationUpdateBehavior UpdateBehavior
		{
#pragma warning disable 618
			[ApiVersion("2.0")]
#pragma warning restore 618
			get;
		}

	    #region private properties

		private readonly UndoableProperty<TableFilterSetCalculationDependencyCollection> filterDependencies;

		/// <summary>
		/// The column dependencies this calculation has. The keys are the Identifiers for the dependencyScopes and the values
		/// contains the nodereferece and the columns the settings has selected for each Identifier.
		/// </summary>
		private readonly UndoableDictionary<CalculationDependencyIdentifier, DataColumnCalculationDependencyCollection> columnDependencies;

		/// <summary>
		/// The dataselection dependencies this calculation has. The keys are the Identifiers for the dependencyScopes and the values
		/// contain the nodereferece and the current value of the selection.
		/// </summary>
		private readonly UndoableDictionary<CalculationDependencyIdentifier, DataSelectionCalculationDependency> dataSelectionDependencies;

		private readonly UndoableProperty<bool> isValid;

		private readonly UndoableProperty<bool> needsUpdating;

		#endregion private properties

		#region protected properties

		/// <summary>
		/// Internal Helper property if the settings are newly created (not synced with the backend, ie.
		/// not using persisted property values to drive the setting).
		/// </summary>
		public bool IsNew
        {
#pragma warning disable 618
	        [ApiVersion("2.0")]
#pragma warning restore 618
	        get
	        {
		        // Reads the ancestor Calculation, so this throws or misbehaves while the settings
		        // are not yet attached under one.
		        return !Context.GetAncestor<Calculation>().HasBeenExecuted;
            }
        }

		#region Internal properties

		/// <summary>
		/// Gets or sets a value indicating whether the settings are valid, that is, they represent an executable calculation.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal bool IsValid
		{
			get
			{
				return isValid.Value;
			}
			set
			{
				isValid.Value = value;
			}
		}

	    /// <summary>
		/// Triggers updating behavior, by default never triggers.
		/// </summary>
#pragma warning disable 618
		[ApiVersion("3.0.0")]
#pragma warning restore 618
		protected virtual Trigger GetUpdateBehaviorTriggerCore()
	    {
			return Trigger.NeverTrigger;
	    }

		/// <summary>
		/// Gets or sets a value to indicate if the settings needs updating or not.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal bool NeedsUpdating
		{
			get
			{
				return needsUpdating.Value;
			}
			set
			{
				needsUpdating.Value = value;
			}
		}

		[DoNotUseOutsideAssembly]
		internal virtual bool UsesTableFilterSetInvalidation
		{
			get { return true; }
		}

		#endregion

		#endregion protected properties

		#region protected methods

		#region Constructors

		/// <summary>
		/// Do not inherit this class.
		/// </summary>
#pragma warning disable 618
		[ApiVersion("2.0")]
#pragma warning restore 618
		protected CalculationSettings()
		{
			CreateProperty(PropertyNames.IsValid, out isValid, false);
			CreateProperty(PropertyNames.ColumnDependencies, out columnDependencies);
			CreateProperty(PrivatePropertyNames.DataSelectionDependencies, out dataSelectionDependencies);
			CreateProperty(PropertyNames.NeedsUpdating, out needsUpdating, false);
			CreateProperty(PrivatePropertyNames.FilterDependencies, out filterDependencies,
				new TableFilterSetCalculationDependencyCollection(
					CalculationDependencyIdentifiers.TableFilterSetCollection,
					new List<FilterCollection>()));

			InitRuntimeProperties();
		}

		private void InitRuntimeProperties()
		{
			CreateEventRelay(PropertyNames.IsNew, IsNewTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			// Relays change notifications for the computed TableDependencies property whenever the
			// column dependency dictionary or any collection's Dependencies changes, since the
			// value itself is recomputed on read and stores nothing.
			CreateEventRelay(PrivatePropertyNames.TableDependencies, TableDependenciesTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			// The trigger comes from the virtual GetUpdateBehaviorTriggerCore. Subclasses must
			// therefore be able to answer it while the base constructor runs.
			CreateEventRelay(PropertyNames.UpdateBehavior, UpdateBehaviorTrigger, EventRelayMode.PropagateEventsInAffectedViews);
		}

		private static readonly StatelessDependencyDeclarer IsNewTrigger = IsNewTrigger_;

		private static Trigger IsNewTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger
				(node.Context.GetAncestor<Calculation>(), Calculation.PropertyNames.HasBeenExecuted);
		}

		private static readonly StatelessDependencyDeclarer TableDependenciesTrigger = TableDependenciesTrigger_;

		private static Trigger TableDependenciesTrigger_(DocumentNode node)
		{
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(node, PropertyNames.ColumnDependencies),
				Trigger.CreateSubTreeTrigger(node, typeof(DataColumnCalculationDependencyCollection), CalculationDependencyCollection<DataColumnCalculationDependency>.PropertyNames.Dependencies)
			);
		}

		/// <summary>
		/// Distinct non-null tables across all column dependencies, in first-seen order.
		/// </summary>
		private List<DataTable> TableDependenciesCompute()
		{
			var tables = new List<DataTable>();
			foreach (var cd in columnDependencies.Values)
			{
				var table = cd.DataTable;
				if (table != null)
				{
					if (!tables.Contains(table))
						tables.Add(table);
				}
			}
			return tables;
		}


		private static readonly StatelessDependencyDeclarer UpdateBehaviorTrigger = UpdateBehaviorTrigger_;

		private static Trigger UpdateBehaviorTrigger_(DocumentNode node)
		{
			return ((CalculationSettings)node).GetUpdateBehaviorTriggerCore();
		}

		#endregion

		/// <summary>
		/// Configures the instance (may also contain event registrations etc
		/// </summary>
#pragma warning disable 618
		[ApiVersion("2.0")]
#pragma warning restore 618
		protected override void OnConfigure()
		{
			base.OnConfigure();
		}

        #endregion protected methods

        #region Internal Methods

        internal List<DataTable> TableDependencies
        {
            get
            {
                return TableDependenciesCompute();
            }
        }

        #endregion Internal Methods

        #region public methods

        /// <summary>
        /// Adds a new unresolved (not set to specific columns) dependency to the setting with the given id.
        /// This signifies to the calculation framework that the calculation settings is dependent on the selected datatable(s)
        /// and must be refreshed (and a new validation, which will not be done until then) if the data tables selected changes.
        /// </summary>
        /// <param name="identifier">The settings identifier with is the scope of the parameter</param>
        /// <param name="selection">The dataselection that is the source of the tables that the setting the identified scope is dependent on.</param>

#pragma warning disable 618
        [ApiVersion("2.0")]
#pragma warning restore 618
        protected void AddDependency(CalculationDependencyIdentifier identifier, DataSelection selection)
        {
            Utilities.Robustness.ValidateArgumentNotNull("identifier", identifier);
            Utilities.Robustness.ValidateArgumentNotNull("selection", selection);

            // we don't store the time of selection any more (but the time of server status)
            // because it seems silly to compute when this time stamp would be in db time zone etc
            // instead just check that there is a dependency. Since "this" gets marked as needing
            // update as soon as the selected dependencies change, we know, that if there is a valid
            // dependency then we are up to date. 

            if (!dataSelectionDependencies.ContainsKey(identifier))
            {
                dataSelectionDependencies.Add(identifier, new DataSelectionCalculationDependency(identifier, selection));
            }
            else
            {
                dataSelectionDependencies[identifier].DependencyNodeReference = selection;
            }
        }

        /// <summary>
        /// Adds a new dependency to the setting with the given id. The dependency provided is to a a set of datacolumns.
        /// The set cannot change size in the setting
        /// </summary>
        /// <param name="identifier">The settings identifier with is the scope of the parameter</param>
        /// <param name="dataColumns">The datacolumn set the argument setting scoped by the given identifier is a columns setting.</param>

#pragma warning disable 618
        [ApiVersion("2.0")]
#pragma warning restore 618
        protected void AddDependency(CalculationDependencyIdentifier identifier, IEnumerable<DataColumn> dataColumns)
        {
            Utilities.Robustness.ValidateArgumentNotNull("identifier", identifier);
            Utilities.Robustness.ValidateArgumentNotNull("dataColumns", dataColumns);

            if (!columnDependencies.ContainsKey(identifier))
            {
                columnDependencies.Add(identifier, new DataColumnCalculationDependencyCollection(identifier, dataColumns));
            }
            else
            {
                // The input is copied once so that a lazily built sequence is enumerated only a
                // single time, both for the comparison and for CreateDependencies.
                var objs = new List<DataColumn>(dataColumns);

                // Columns are compared by reference. Null references in the stored set are
                // dropped.
                var list = new HashSet<DataColumn>(Elteno.Dxp.Internal.Utilities.Collections.ReferenceEqualityComparer<DataColumn>.Default);
                foreach (var ccc in columnDependencies[identifier].Dependencies)
                {
                    if (ccc.DependencyNodeReference != null)
                    {
                        list.Add(ccc.DependencyNodeReference);
                    }
                }

                // The dependencies are replaced only when the set really differs. Rewriting them
                // on every call would fire the Dependencies trigger and invalidate the calculation
                // even though nothing changed. For example, stored {A,B} and given {B,A} leaves
                // them unchanged; given {A,null} or {A,A} replaces them.
                bool updateColumns = true;
                if (list.Count == objs.Count)
                {
                    updateColumns = false;
                    var seen = new HashSet<DataColumn>(Elteno.Dxp.Internal.Utilities.Collections.ReferenceEqualityComparer<DataColumn>.Default);
                    foreach (var column in objs)
                    {
                        if (column == null || !list.Contains(column) || !seen.Add(column))
                        {
                            updateColumns = true;
                            break;
                        }
                    }
                }

                if (updateColumns)
                {
                    columnDependencies[identifier].Dependencies = DataColumnCalculationDependencyCollection.CreateDependencies(identifier, objs);
                }
            }
        }

        /// <summary>
        /// Adds a new dependency to the setting with the given id. The dependency provided is to a a set of datacolumns.
        /// The set cannot change size in the setting
        /// </summary>
        /// <param name="identifier">The settings identifier with is the scope of the parameter</param>
        /// <param name="column">a datacolumn, de dependency is on this column in the calculation setting</param>

#pragma warning disable 618
        [ApiVersion("2.0")]
#pragma warning restore 618
        protected void AddDependency(CalculationDependencyIdentifier identifier, DataColumn column)
        {
            // Wraps the single column in a one-element list. A null column is then stored and, on
            // a repeat call, always counts as a change.
            List<DataColumn> cols = new List<DataColumn>();
            cols.Add(column);
            AddDependency(identifier, cols);
        }

        /// <summary>
        /// Utility method for a given identifier to get the added set of datacolumns for this identifier of setting in this run of the calculation.
        /// </summary>
        /// <param name="id">the identifier (scope) to fetch the column dependency object for</param>
        /// <returns>the resulting column dependency object</returns>

#pragma warning disable 618
        [ApiVersion("2.0")]
#pragma warning restore 618
        protected DataColumnCalculationDependencyCollection GetColumnDependencies(CalculationDependencyIdentifier id)
        {
            DataColumnCalculationDependencyCollection depends = null;

            if (columnDependencies.TryGetValue(id, out depends))
            {
                return depends;
            }
            return null;
        }

        /// <summary>
        /// Helper method to get the dependency for a dataselection/filter dependency with a given identifier / scope.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>

#pragma warning disable 618
        [ApiVersion("2.0")]
#pragma warning restore 618
        protected DataSelectionCalculationDependency GetDataSelectionDependency(CalculationDependencyIdentifier id)
        {
            DataSelectionCalculationDependency sel = null;

            if (dataSelectionDependencies.TryGetValue(id, out sel))
            {
                return sel;
            }
            return null;
        }

        /// <summary>
        /// Utility method for setting, shows the rows (as an indexset) selected by the dependency with the given id in the given datatable. Should be called during hard calculateoperation.
        /// </summary>
        /// <param name="id">the id (scope) for the selection to use for this operation</param>
        /// <returns>the indexset of rows selected in the given table by the selection identified</returns>
#pragma warning disable 618
        [ApiVersion("2.0")]
#pragma warning restore 618
        [Obsolete("Not supported utility method, use DataSelection directly instead.")]
        protected IndexSet GetSelectedRows(CalculationDependencyIdentifier id, DataTable dt)
        {
            DataSelectionCalculationDependency sel = null;
            if (!dataSelectionDependencies.TryGetValue(id, out sel))
                throw new ArgumentException(id + " is not a valid filter or dataselection calculation dependency identifier");

            return sel.DependencyNodeReference.GetSelection2(dt).GetIndexSet(dt);
        }

        /// <summary>
        /// Internal, indicates if the dependencies collected for this calculation settings should also includes the (transitive or reflexive) relations between the tables depended on, or not. 
        /// False by default, but might be overridden.
        /// </summary>
        /// <returns>a boolean, indicating if relations through table relations counts as valid table dependencies for this calculationsettings znd its parent calculation</returns>
        internal virtual bool IncludeDependenciesThroughRelations()
        {
            return false;
        }

        /// <summary>
        /// Internal helper method to get all column dependencies as datacolumns
        /// </summary>
        /// <returns></returns>
        internal IEnumerable<T> GetDependencies<T>() where T : DocumentNode
        {
            // Dispatches on exact type, so a derived selection type such as DataFilteringSelection
            // needs its own branch. Any other T gets an empty list. The DataSelection branch keeps
            // null references too.
            if (typeof(T) == typeof(DataColumn))
            {
                Elteno.Dxp.Internal.Utilities.Collections.Set<DataColumn> columns = new Elteno.Dxp.Internal.Utilities.Collections.Set<DataColumn>(Elteno.Dxp.Internal.Utilities.Collections.ReferenceEqualityComparer<DataColumn>.Default);
                foreach (DataColumnCalculationDependencyCollection cs in columnDependencies.Values)
                {
                    foreach (DataColumn c in cs.Columns)
                    {
                        if (!columns.Contains(c))
                        {
                            columns.Add(c);
                        }
                    }
                }

                return (IEnumerable<T>)(object)columns;
            }
            else if (typeof(T) == typeof(DataSelection))
            {
                Elteno.Dxp.Internal.Utilities.Collections.Set<DataSelection> dataSelections = new Elteno.Dxp.Internal.Utilities.Collections.Set<DataSelection>();
                foreach (var dp in dataSelectionDependencies.Values)
                {
                    if (!dataSelections.Contains(dp.DependencyNodeReference))
                    {
                        dataSelections.Add(dp.DependencyNodeReference);
                    }
                }
                return (IEnumerable<T>)(object)dataSelections;
            }
            else if (typeof(T) == typeof(DataFilteringSelection))
            {
                Elteno.Dxp.Internal.Utilities.Collections.Set<DataFilteringSelection> dataSelections = new Elteno.Dxp.Internal.Utilities.Collections.Set<DataFilteringSelection>();
                foreach (var dp in dataSelectionDependencies.Values)
                {
                    var dsel = dp.DependencyNodeReference as DataFilteringSelection;
                    if (dsel != null && !dataSelections.Contains(dsel))
                    {
                        dataSelections.Add(dsel);
                    }
                }
                return (IEnumerable<T>)(object)dataSelections;
            }
            else if (typeof(T) == typeof(DataMarkingSelection))
            {
                Elteno.Dxp.Internal.Utilities.Collections.Set<DataMarkingSelection> dataSelections = new Elteno.Dxp.Internal.Utilities.Collections.Set<DataMarkingSelection>();
                foreach (var dp in dataSelectionDependencies.Values)
                {
                    var dsel = dp.DependencyNodeReference as DataMarkingSelection;
                    if (dsel != null && !dataSelections.Contains(dsel))
                    {
                        dataSelections.Add(dsel);
                    }
                }
                return (IEnumerable<T>)(object)dataSelections;
            }

            return new List<T>();
        }

#pragma warning disable 618
        [ApiVersion("2.1.0")]
#pragma warning restore 618
        protected virtual Trigger[] GetAdditionalNeedsRefreshTriggers()
	    {
		    return new Trigger[0];
	    }

#pragma warning disable 618
        [ApiVersion("2.1.0")]
#pragma warning restore 618
        protected virtual Trigger[] GetAdditionalIsValidTriggers()
	    {
		    return new Trigger[0];
	    }

	    #endregion public methods

		#region Internal methods
		/// <summary>
		/// Looks up column dependencies before selection dependencies, so if an identifier is used
		/// for both, only the column dependency gets the count. The identifier must already have
		/// been added.
		/// </summary>
		internal void SetHowManySubDependenciesNeededForCorrectCalculation(CalculationDependencyIdentifier id, int nbr)
		{
			DataColumnCalculationDependencyCollection cols;
			if (columnDependencies.TryGetValue(id, out cols))
			{
				cols.HowManySubDependenciesNeededForDependencyExists = nbr;
			}
			else
			{
				DataSelectionCalculationDependency dsd;
				if (dataSelectionDependencies.TryGetValue(id, out dsd))
				{
					dsd.HowManySubDependenciesNeededForDependencyExists = nbr;
				}
				else
				{
					throw new ArgumentException("CalculationdependencyId " + id + " could not be found. You need to add the dependency first.");
				}
			}
		}

		internal IList<DataSelection> GetUsedSelections()
		{
			var result = new List<DataSelection>();
			foreach (var cd in dataSelectionDependencies.Values)
			{
				var ds = cd.DataSelection;
				if (ds != null)
					result.Add(ds);
			}
			return result;
		}


		#endregion Internal methods

		#region defined internal event handlers

		/// <summary>
		/// Registers internal event handlers, this is where you start listening on changes and do proper
		/// onchange updating.
		/// </summary>
		/// <param name="eventManager">the internal event manager</param>
#pragma warning disable 618
		[ApiVersion("2.0")]
#pragma warning restore 618
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

            // Loss or return of a dependency target changes NeedsUpdating. Changes to the values
            // or the column set change the validity instead.
            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
                this.SettingsUpdateNeeded,
                Trigger.CreateSubTreeTrigger(this,
                    typeof(DataColumnCalculationDependencyCollection),
                    CalculationDependencyCollection<DataColumnCalculationDependency>.PropertyNames.DependencyExists));

			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
				this.SettingsUpdateNeeded,
				Trigger.CreateSubTreeTrigger(this,
					typeof(DataSelectionCalculationDependency),
					CalculationDependency.PropertyNames.DependencyExists));

			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
				this.DependenciesChanged,
				Trigger.CreateSubTreeTrigger(this,
					typeof(DataColumnCalculationDependencyCollection),
					DataColumnCalculationDependencyCollection.PropertyNames.RowValues, 
					CalculationDependencyCollection<DataColumnCalculationDependency>.PropertyNames.Dependencies)
				);

			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
				SelectionChanged, 
				Trigger.CreateSubTreeTrigger(this,
					typeof(DataSelectionCalculationDependency),
					DataSelectionCalculationDependency.PropertyNames.Selection)
			);

			// TableSetsChanged rebuilds the filter dependencies whenever the set of depended-on
			// tables, the selection dictionary or any selection reference changes, so
			// filterDependencies follows both tables and selections.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
				TableSetsChanged,
				Trigger.CreatePropertyTrigger(this, 
					PrivatePropertyNames.TableDependencies,
					PrivatePropertyNames.DataSelectionDependencies), // <-- forced update needed to implement proper triggering for DataSelectionCalculationDependency changes
				Trigger.CreateSubTreeTrigger(this,
					typeof(DataSelectionCalculationDependency), CalculationDependency<DataSelection>.PropertyNames.DependencyReference));

			// A change in the filtered rows of any tracked filter collection invalidates the
			// settings, unless a subclass turns this off through UsesTableFilterSetInvalidation.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
				this.TableFilterSetDependenciesChanged,
				Trigger.CreateSubTreeTrigger(this,
					typeof(TableFilterSetCalculationDependencyCollection),
					TableFilterSetCalculationDependencyCollection.PropertyNames.FilteredRows)
			);

			// Subclass triggers are registered only when present. Refresh triggers go to
			// DependenciesChanged and validity triggers go to SettingsUpdateNeeded.
			Trigger[] additionalNeedRefreshTriggers = GetAdditionalNeedsRefreshTriggers();
			if (additionalNeedRefreshTriggers.Length > 0)
			{
				eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
					this.DependenciesChanged,
					additionalNeedRefreshTriggers);
			}

			Trigger[] additionalIsValidTriggers = GetAdditionalIsValidTriggers();
            if (additionalIsValidTriggers.Length > 0)
			{
                eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
                    this.SettingsUpdateNeeded,
                    additionalIsValidTriggers);
			}
        }

		/// <summary>
		/// Filtering selections are skipped here because their effect reaches the settings through
		/// the filter dependencies and TableFilterSetDependenciesChanged. Reacting here as well
		/// would invalidate the settings twice.
		/// </summary>
		private void SelectionChanged(DocumentNode changedNode, PropertyName propertyname)
		{
		    var dataSelectionCalculationDependency = changedNode as DataSelectionCalculationDependency;

		    if (dataSelectionCalculationDependency != null && !(dataSelectionCalculationDependency.DataSelection is DataFilteringSelection))
			{
				DependenciesChanged(changedNode, propertyname);
			}
		}

		/// <summary>
		/// Changes that happen while the calculation is executing are ignored, so the calculation's
		/// own output cannot invalidate or re-run it. Manual mode only marks the settings invalid.
		/// Automatic mode re-runs the update at once. Any other value throws.
		/// </summary>
		private void DependenciesChanged(DocumentNode changedNode, PropertyName propertyName)
		{
			Transactions.ExecuteTransaction(delegate()
            {
                Calculation calc = Context.GetAncestor<Calculation>();
                if (!calc.IsExecuting)
                {
                    switch (UpdateBehavior)
	                {
                        case CalculationUpdateBehavior.Invalidate:
                            IsValid = false; // Note: will cause NeedsUpdating to become true
                            break;
                        case CalculationUpdateBehavior.Calculate:
                            calc.Update(true);
                            break;
                        default:
                            throw new NotImplementedException(Utilities.Localization.FormatInvariant("{0} is not a supported updateBehavior", UpdateBehavior));
	                }
                }
			});
		}

		/// <summary>
		/// Rebuilds the filter dependency list from scratch. A filter collection is kept only if
		/// its selection dependency currently exists, its filtering scheme is found, and its table
		/// is one of the tables reached through column dependencies.
		/// </summary>
		private void TableSetsChanged(DocumentNode changedNode, PropertyName propertyName)
		{
			List<FilterCollection> dependencies = new List<FilterCollection>();

			var fs = Context.GetService<Document>().FilteringSchemes;
			foreach (var dep in dataSelectionDependencies.Values)
			{
				if (dep.DependencyExists)
				{
					var filteringScheme = fs[dep.DependencyNodeReference];
					if (filteringScheme != null)
					{
						foreach (FilterCollection filterCollection in filteringScheme)
						{
							// TableDependencies is recomputed on every access, so this scans every
							// column dependency once per filter collection.
							if (TableDependencies.Contains(filterCollection.DataTableReference))
							{
								dependencies.Add(filterCollection);
							}
						}
					}
				}
			}
			// ReplaceAll keeps the same collection node, so the FilteredRows subtree trigger
			// registered on it stays attached.
			filterDependencies.Value.ReplaceAll(dependencies);
		}

		/// <summary>
		/// Skipped during execution, for the same reason as in DependenciesChanged.
		/// </summary>
		private void TableFilterSetDependenciesChanged(DocumentNode changedNode, PropertyName propertyName)
		{
			if (!Context.GetAncestor<Calculation>().IsExecuting && UsesTableFilterSetInvalidation)
			{
				IsValid = false;
			}
		}

		/// <summary>
		/// Validates the settings, that is, checks if the current properties are ok. Checks if the marking dependencies are indirectly
		/// depending on themself through another filterscheme.
		/// </summary>
		/// <returns>the result of the settings validation</returns>
		[DoNotUseOutsideAssembly]
		internal CalculationSettingsValidationResult ValidateSettings()
		{
            CalculationSettingsValidationResult validationResult = new CalculationSettingsValidationResult();
            // Marking selections are left out on purpose, because marking is not meant to affect
            // the calculation result.
            ValidateSettings(validationResult, GetDependencies<DataColumn>(), GetDependencies<DataFilteringSelection>());
		    return validationResult;
		}

        /// <summary>
        /// Validates the settings, that is, checks if the current properties are ok. Checks if the marking dependencies are indirectly
        /// depending on themself through another filterscheme.
        /// </summary>
        /// <param name="dependentColumns">the dependent columns that should be validated.</param>
        /// <param name="dependentFilteringSelections">the dependent filtering selections.</param>
        /// <param name="dependentMarkingSelections">the dependent marking selections.</param>
        /// <returns>the result of the settings validation</returns>
#pragma warning disable 618
        [ApiVersion("2.0")]
#pragma warning restore 618
        public CalculationSettingsValidationResult ValidateSettings(
            IEnumerable<DataColumn> dependentColumns,
            IEnumerable<DataFilteringSelection> dependentFilteringSelections,
            IEnumerable<DataMarkingSelection> dependentMarkingSelections)
        {
            //Don't care about marking selections here since they should not have any effect on the calculation.
            CalculationSettingsValidationResult validationResult = new CalculationSettingsValidationResult();
            ValidateSettings(validationResult, dependentColumns, dependentFilteringSelections);
            return validationResult;
        }

		/// <summary>
		/// The checks stop at the first error, in this order: result columns filtered on directly,
		/// dependency columns that are results, results reached through hard dependencies, results
		/// filtered on through related tables, then recursion through relations.
		/// </summary>
		private void ValidateSettings(CalculationSettingsValidationResult validationResult,
            IEnumerable<DataColumn> dependencyColumns,
			IEnumerable<DataFilteringSelection> dependencyFilteringSelections)
		{
			using (Utilities.Timing.BeginBlock("CalculationSettings.ValidateSettings"))
			{
				var calculation = Context.GetAncestor<Calculation>();
				var resultColumns = calculation.GetAllResultColumns();

				Elteno.Dxp.Internal.Utilities.Collections.Set<DataTable> dependencyTables = new Elteno.Dxp.Internal.Utilities.Collections.Set<DataTable>(Elteno.Dxp.Internal.Utilities.Collections.ReferenceEqualityComparer<DataTable>.Default);
				foreach (DataColumn dc in dependencyColumns)
				{
					var table = dc.Context.GetAncestor<DataTable>();
					dependencyTables.Add(table);
				}

				// Checked without enumerating the whole sequence, so an empty set of filtering
				// selections skips both filter phases.
				if (dependencyFilteringSelections.GetEnumerator().MoveNext())
				{
					using (Utilities.Timing.BeginBlock("CalculationSettings.ValidateSettings First Order Filters"))
					{
						// Groups the calculation's result columns by table, but only for tables
						// that dependency columns belong to. A filter on such a column would make
						// the calculation depend on its own output.
						Dictionary<DataTable, HashSet<DataColumn>> firstOrderFilteredTables = new Dictionary<DataTable, HashSet<DataColumn>>(Elteno.Dxp.Internal.Utilities.Collections.ReferenceEqualityComparer<DataTable>.Default);
						foreach (var rc in resultColumns)
						{
							var table = rc.Context.GetAncestor<DataTable>();
							if (dependencyTables.Contains(table))
							{
								HashSet<DataColumn> cols;
								if (!firstOrderFilteredTables.TryGetValue(table, out cols))
								{
									cols = new HashSet<DataColumn>(Elteno.Dxp.Internal.Utilities.Collections.ReferenceEqualityComparer<DataColumn>.Default);
									firstOrderFilteredTables[table] = cols;
								}

								cols.Add(rc);
							}
						}

						foreach (var kvp in firstOrderFilteredTables)
						{
							if (!ValidateColumnsNotFilteredOn(kvp.Key, kvp.Value, dependencyFilteringSelections, validationResult))
								return;
						}
					}
				}

				using (Utilities.Timing.BeginBlock("CalculationSettings.ValidateSettings First Order Columns"))
				{
					foreach (DataColumn dc in dependencyColumns)
					{
						if (resultColumns.Contains(dc))
						{
							validationResult.AddError(string.Format(System.Globalization.CultureInfo.InvariantCulture, Properties.Resources.CalculationRecursiveColumn, dc.Name));
							return;
						}
					}
				}

				using (Utilities.Timing.BeginBlock("CalculationSettings.ValidateSettings Higher Order Columns"))
				{
					// The visited set is shared across all starting columns, so each node is
					// expanded at most once overall and cycles in the hard-dependency graph cannot
					// loop.
					HashSet<IDependentComponent> visitedDependencyCandidates = new HashSet<IDependentComponent>(Elteno.Dxp.Internal.Utilities.Collections.ReferenceEqualityComparer<IDependentComponent>.Default);
					foreach (DataColumn dc in dependencyColumns)
					{
						Queue<IDependentComponent> dependencyCandidates = new Queue<IDependentComponent>();
						dependencyCandidates.Enqueue(dc);
						while (dependencyCandidates.Count > 0)
						{
							var node = dependencyCandidates.Dequeue();
							var column = node as DataColumn;
							// Starting columns are enqueued without being marked visited, so one
							// reached again as a child is queued a second time.
							if (column != null && resultColumns.Contains(column))
							{
								validationResult.AddError(string.Format(System.Globalization.CultureInfo.InvariantCulture, Properties.Resources.CalculationRecursiveColumn, column.Name));
								return;
							}
							foreach (var childNode in node.GetHardDependencies())
							{
								if (!visitedDependencyCandidates.Contains(childNode))
								{
									visitedDependencyCandidates.Add(childNode);
									dependencyCandidates.Enqueue(childNode);
								}
							}
						}
					}
				}

				if (dependencyFilteringSelections.GetEnumerator().MoveNext())
				{
					using (Utilities.Timing.BeginBlock("CalculationSettings.ValidateSettings Higher Order Filters"))
					{
						HashSet<DataTable> resultTables = new HashSet<DataTable>(Elteno.Dxp.Internal.Utilities.Collections.ReferenceEqualityComparer<DataTable>.Default);
						// Widens the dependency tables with every table whose filtering affects
						// them under any dependent selection.
						foreach (var dt in dependencyTables)
						{
							resultTables.Add(dt);
							foreach (var sel in dependencyFilteringSelections)
							{
								foreach (var relatedDt in sel.GetTablesThatAffectFilteringForTable(dt))
								{
									resultTables.Add(relatedDt);
								}
							}
						}

						HashSet<DataColumn> allResultTableColumns = new HashSet<DataColumn>(Elteno.Dxp.Internal.Utilities.Collections.ReferenceEqualityComparer<DataColumn>.Default);
						foreach (var table in resultTables)
						{
							foreach (var col in table.Columns)
							{
								allResultTableColumns.Add(col);
							}
						}

						// Collects the result columns, plus the columns in those tables that
						// depend on them, because filtering on any of them would also feed back
						// into the calculation.
						var mightNeedToBeRecalculated = Elteno.Dxp.Data.Computations.Internals.Utilities.FindTheseAndDependentsOnThem(resultColumns, allResultTableColumns, true);

						Dictionary<DataTable, HashSet<DataColumn>> secondOrderFilteredTables = new Dictionary<DataTable, HashSet<DataColumn>>(Elteno.Dxp.Internal.Utilities.Collections.ReferenceEqualityComparer<DataTable>.Default);
						foreach (var hoc in mightNeedToBeRecalculated)
						{
							var table = hoc.Context.GetAncestor<DataTable>();
							HashSet<DataColumn> cols;
							if (!secondOrderFilteredTables.TryGetValue(table, out cols))
							{
								cols = new HashSet<DataColumn>(Elteno.Dxp.Internal.Utilities.Collections.ReferenceEqualityComparer<DataColumn>.Default);
								secondOrderFilteredTables[table] = cols;
							}

							cols.Add(hoc);
						}
						foreach (var kvp in secondOrderFilteredTables)
						{
							if (!ValidateColumnsNotFilteredOn(kvp.Key, kvp.Value, dependencyFilteringSelections, validationResult))
								return;
						}
					}
				}

				{
					List<DataColumn> columnList = new List<DataColumn>(dependencyColumns);
					ICollection<DataColumn> deps;
					// This check always runs, so it fires even when the earlier checks passed.
					// Failure both posts a notification listing all result columns and records an
					// error.
					if (!calculation.TryComputeDependenciesThroughRelations(columnList, out deps))
					{
						StringBuilder recursiveColumns = new StringBuilder();
						foreach (DataColumn c in resultColumns)
						{
							recursiveColumns.AppendLine(c.QualifiedName.PrettyPrint());
						}
						Context.GetService<NotificationService>().AddErrorNotification(Properties.Resources.CalculationRecursiveMarkingNotificationTitle, Utilities.Localization.FormatInvariant(Properties.Resources.CalculationRecursiveMarkingNotificationSummary, recursiveColumns.ToString()), Properties.Resources.CalculationRecursiveMarking);
						validationResult.AddError(Properties.Resources.CalculationRecursiveMarking);
					}
				}
			}
		}

		/// <summary>
		/// Returns false after adding an error for the first filter in a dependent selection's
		/// scheme that is on one of the given columns of that table and has ModifiedSymbols set.
		/// Filters without a column are skipped.
		/// </summary>
		private bool ValidateColumnsNotFilteredOn(DataTable table, HashSet<DataColumn> columns,
			IEnumerable<DataFilteringSelection> dependentFilteringSelections,
			CalculationSettingsValidationResult validationResult)
		{
			foreach (var filter in dependentFilteringSelections)
			{
				var fscheme = Context.GetAncestor<Document>().FilteringSchemes[filter];
				if (fscheme != null)
				{
					var filtersForSpecificTable = fscheme[table];
					if (filtersForSpecificTable != null)
					{
						foreach (var firstOrderFilter in filtersForSpecificTable.InternalItems)
						{
							if (firstOrderFilter != null && firstOrderFilter.DataColumnReference != null)
							{
								if (columns.Contains(firstOrderFilter.DataColumnReference) && firstOrderFilter.ModifiedSymbols)
								{
									validationResult.AddError(string.Format(System.Globalization.CultureInfo.InvariantCulture, Properties.Resources.CalculationRecursiveFiltering, firstOrderFilter.DataColumnReference.Name, filter.Name));
									return false;
								}
							}
						}
					}
				}
			}
			return true;
		}

		#endregion

		#region Triggered events methods

		/// <summary>
		/// The settings need updating if any column dependency holds fewer columns than the minimum
		/// set through SetHowManySubDependenciesNeededForCorrectCalculation; for example 1 column
		/// against a minimum of 2. Selection dependencies are not checked here.
		/// </summary>
		internal void ForceCheckNeedsUpdating()
        {
            foreach (var cols in columnDependencies.Values)
            {
                if (cols.Columns.Count < cols.HowManySubDependenciesNeededForDependencyExists)
                {
                    this.NeedsUpdating = true;
                    return;
                }
            }
            this.NeedsUpdating = false;
        }

		/// <summary>
		/// NeedsUpdating mirrors DependencyExists of whichever dependency node changed last. A
		/// collection is checked before a single dependency, and other node types are ignored.
		/// </summary>
		private void SettingsUpdateNeeded(DocumentNode changedNode, PropertyName propertyName)
		{
		    CalculationDependencyCollection calculationDependencyCollection = changedNode as CalculationDependencyCollection;

            if (calculationDependencyCollection != null)
			{
				if (!calculationDependencyCollection.DependencyExists)
				{
					this.NeedsUpdating = true;
				}
				else
				{
					this.NeedsUpdating = false;
				}
				return;
			}

		    CalculationDependency calculationDependency = changedNode as CalculationDependency;
		    if (calculationDependency != null)
			{
				if (!calculationDependency.DependencyExists)
				{
					this.NeedsUpdating = true;
				}
				else
				{
					this.NeedsUpdating = false;
				}
			}
		}

		#endregion

        #region INTERNAL CalculationDependencyIdentifiers
        /// <summary>
        /// Defines predefined identifiers for calculationsettings. You should inherit this class in
        /// your calculation if you want to declare more identifiers
        /// </summary>
#pragma warning disable 618
        [ApiVersion("2.0")]
#pragma warning restore 618
        [ApiExtendable]
        public abstract class CalculationDependencyIdentifiers
        {
            /// <summary>
            /// Private constructor, abstract class
            /// </summary>
#pragma warning disable 618
            [ApiVersion("2.0")]
#pragma warning restore 618
            protected CalculationDependencyIdentifiers()
            {
                // The constructor always throws, so derived classes can only serve as holders for
                // static identifiers.
                throw new InvalidOperationException("This class should never be instantiated.");
            }

            /// <summary>
            /// A static method to create identifiers that workes across the api version border.
            /// </summary>
            /// <param name="identifier"></param>
            /// <returns></returns>
#pragma warning disable 618
            [ApiVersion("2.0")]
#pragma warning restore 618
            protected static CalculationDependencyIdentifier CreateIdentifier(string identifier)
            {
                Utilities.Robustness.ValidateArgumentNotNullOrEmptyString("identifier", identifier);

                return new CalculationDependencyIdentifier(identifier);
            }

            /// <summary>
            /// Uses the filteringschemes for the tables/columns that this setting depends on, if those are updated
            /// the settings is marked for update
            /// </summary>
            internal static CalculationDependencyIdentifier TableFilterSetCollection = CreateIdentifier("TableFilterSetCollection");

            /// <summary>
            /// Indicates that the calculation dependends on the indexset/table set for the operand columns!!
            /// </summary>
            internal static CalculationDependencyIdentifier ColumnCollection = CreateIdentifier("Columns");
        }

        #endregion INTERNAL CalculationDependencyIdentifiers

        #region StandaloneOperation serialization

        /// <summary>
        /// Deserializes a CalculationSettings object.
        /// </summary>
        /// <param name="info">serialization info</param>
        /// <param name="context">serialization context</param>
#pragma warning disable 618
        [ApiVersion("2.0")]
#pragma warning restore 618
        protected CalculationSettings(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
			DeserializeProperty(info, context, PrivatePropertyNames.FilterDependencies, out filterDependencies);
			DeserializeProperty(info, context, PropertyNames.ColumnDependencies, out columnDependencies);
			// Must stay paired with the constructor's CreateProperty calls and with GetObjectData,
			// so every persisted field is restored before InitRuntimeProperties relays on them.
			DeserializeProperty(info, context, PrivatePropertyNames.DataSelectionDependencies, out dataSelectionDependencies);
			DeserializeProperty(info, context, PropertyNames.IsValid, out isValid);
			DeserializeProperty(info, context, PropertyNames.NeedsUpdating, out needsUpdating);

			InitRuntimeProperties();
        }

        /// <summary>
        /// Serializes the CalculationSettings object
        /// Do not subclass this method.
        /// </summary>
        /// <param name="info">serialization info</param>
        /// <param name="context">serialization context</param>
#pragma warning disable 618
        [ApiVersion("2.0")]
#pragma warning restore 618
        protected override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
			SerializeProperty(info, context, filterDependencies);
            SerializeProperty(info, context, columnDependencies);
            SerializeProperty(info, context, dataSelectionDependencies);
			SerializeProperty(info, context, isValid);
			SerializeProperty(info, context, needsUpdating);
        }
        #endregion StandaloneOperation serialization
	}
}
