using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using ExecutionContext = Elteno.Dxp.Framework.ApplicationModel.ExecutionContext;

namespace Elteno.Dxp.Application.Bookmarks
{
    /// <remarks />
    [Serializable]
    [PersistenceVersion(2, 0)]
    internal sealed class FilterSettingsBookmarkComponent : BookmarkComponent<ApplyFilterBookmarkArgument>
    {
        #region Document properties
        /// <summary>
        /// Contains a snapshot of the current filtering scheme.
        /// </summary>
        private readonly UndoableProperty<FilteringSchemeSnapshot> filterSnapshot;

        /// <summary>
        /// The copy of the current FilteringSchemeSnapshot.
        /// If its null then there is no filterSettings saved.
        /// </summary>
        private readonly UndoableNodeCopy<FilteringSchemeSnapshot> filterCopy;

        /// <summary>
        /// the filteringselection (the marking selection that is created when clicking on a bar etc in the filter)
        /// </summary>
        private readonly UndoableProperty<DataFilteringSelection> filteringSelection;

        /// <summary>
        /// Contains the state if there are any filter settings in the bookmark and if it hasn't been deleted.
        /// Mind that it may happen that there are filter settings containers in the bookmark, but that all of them have been deleted.
        /// This can be since they refer to deleted data tables.
        /// </summary>
        private readonly UndoableProperty<bool> hadFilterSettings;
        #endregion

        #region Runtime properties

        /// <summary>
        /// The display name for this bookmark component.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<string> displayName;

        /// <summary>
        /// True if all referenced Filtering settings have been removed. False otherwise.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<bool> isBroken;

        /// <summary>
        /// The display name depends only on HadFilterSettings, so a component whose filter settings
        /// were never captured, or were cleared, shows the "no filter setting" text instead of the
        /// description.
        /// </summary>
        private static readonly StatelessPropertyComputer<string> DisplayNameCompute =
            node => !((FilterSettingsBookmarkComponent)node).HadFilterSettings ? Resources.BookmarkComponentPropertyErrorNoFilterSetting :
                                                                                  Resources.BookmarkFilterSettingsDescription;
        /// <summary>
        /// Recomputes the display name whenever HadFilterSettings changes, which keeps it
        /// consistent with DisplayNameCompute.
        /// </summary>
        private static readonly StatelessDependencyDeclarer DisplayNameTrigger = DisplayNameTrigger_;
        private static Trigger DisplayNameTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.HadFilterSettings);
        }

        /// <summary>
        /// This component never reports itself as broken: the computer returns false regardless of
        /// state, even though it is triggered by HadFilterSettings.
        /// </summary>
        private static readonly StatelessPropertyComputer<bool> IsBrokenCompute = node => false;

        private static readonly StatelessDependencyDeclarer IsBrokenTrigger = IsBrokenTrigger_;
        private static Trigger IsBrokenTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.HadFilterSettings);
        }

        /// <summary>
        /// Shared by the normal and the deserialization constructors, because runtime properties
        /// are not serialized and must be rebuilt in both paths.
        /// </summary>
        private void InitRuntimeProperties(out RuntimeProperty<bool> isBroken, out RuntimeProperty<string> displayName)
        {
            this.CreateRuntimeProperty(BookmarkComponent.PropertyNames.IsBroken, out isBroken, IsBrokenTrigger, IsBrokenCompute);
            this.CreateRuntimeProperty(BookmarkComponent.PropertyNames.DisplayName, out displayName, DisplayNameTrigger, DisplayNameCompute);
        }
        #endregion

        #region Convenience accessors
        /// <summary>
        /// Gets or sets the snapshot. Null if there is no filter settings in this component.
        /// </summary>
        private FilteringSchemeSnapshot FilterSnapshot
        {
            get { return this.filterSnapshot.Value; }
            set { this.filterSnapshot.Value = value; }
        }

        /// <summary>
        /// Gets or sets the copy. Null if there is no filter settings in this component.
        /// </summary>
        private FilteringSchemeSnapshot FilterCopy
        {
            get { return this.filterCopy.Value; }
            set { this.filterCopy.Value = value; }
        }

        /// <summary>
        /// Gets or sets the selection. Null if there is no filter settings in this component.
        /// </summary>
        private DataFilteringSelection FilteringSelection
        {
            get { return this.filteringSelection.Value; }
            set { this.filteringSelection.Value = value; }
        }        
        #endregion

        #region BookmarkComponent overrides

        public override bool IsBroken
        {
            get
            {
                return this.isBroken.Value;
            }
        }

        internal override BookmarkComponentFlags ComponentFlag
        {
            get { return BookmarkComponentFlags.FilterSettings; }
        }

        /// <summary>
        /// Gets the display name for this component.
        /// </summary>
        /// <value>The display name.</value>
        internal override string DisplayName
        {
            get
            {
                return this.displayName.Value;
            }
        }

        /// <summary>
        /// Gets or sets whether the bookmark has any filter settings at all.
        /// </summary>
        internal bool HadFilterSettings
        {
            get
            {
                return this.hadFilterSettings.Value;
            }
            set
            {
                this.hadFilterSettings.Value = value;
            }
        }

        /// <summary>
        /// Creates an instance of a FilterSettingsBookmarkComponent.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal FilterSettingsBookmarkComponent()
        {
            // Create properties
            this.CreateProperty(PrivatePropertyNames.FilterSnapshot, out this.filterSnapshot, null);
            // FilterCopy starts out null, which every apply path treats as "no filter settings
            // content" and reports as an error.
            this.CreateProperty(PrivatePropertyNames.FilterCopy, out this.filterCopy);
            this.CreateProperty(PrivatePropertyNames.HadFilterSettings, out this.hadFilterSettings, false);
            this.CreateProperty(PrivatePropertyNames.FilteringSelection, out this.filteringSelection, null);            

            this.InitRuntimeProperties(out this.isBroken, out this.displayName);
        }

        /// <summary>
        /// Update the state of this bookmark component so that it reflects the state of the application.
        /// </summary>
        public override void Update()
        {
            if (!this.IsAttached) { throw new InvalidOperationException("Non-attached component cannot be updated."); }

            // Capturing runs in one transaction so that the flag, the copy and the selection
            // change together as one undoable step.
            Transactions.ExecuteTransaction(() =>
                                 {
                                     var page = this.Context.GetService<PageManager>().ActivePage;
                                     if (page == null)
                                     {
                                         // With no active page there is nothing to capture, so the
                                         // flag and the copy are cleared together; a later apply
                                         // then logs the missing content.
                                         this.HadFilterSettings = false;
                                         // set the filterCopy null
                                         this.FilterCopy = null;
                                         return;
                                     }
                                     var filteringScheme = page.FilterPanel.FilteringSchemeReference;
                                     if (filteringScheme == null)
                                     {
                                         this.HadFilterSettings = false;
                                         // set the filterCopy null
                                         this.FilterCopy = null;
                                         return;
                                     }
                                     // FilterSnapshot only holds the new snapshot long enough to
                                     // hand it to FilterCopy; it is cleared again at the end of
                                     // this block.
                                     this.FilterSnapshot = filteringScheme.TakeSnapshot();
                                     this.HadFilterSettings = true;
                                     this.FilterCopy = this.FilterSnapshot;
                                     // The selection is duplicated and its providers cleared so
                                     // that the stored copy does not hold on to live filter
                                     // providers; ApplyMarkRowsFromFilter adds them again from the
                                     // snapshot.
                                     this.FilteringSelection = filteringScheme.FilteringSelectionReference.Duplicate();
                                     this.FilteringSelection.ClearSelectionProviders();
                                     // We are no longer interested in keeping a list to reset the snapshot.
                                     this.FilterSnapshot = null;

                                 });
        }


        /// <summary>
        /// Apply the given terms of this component. Should be used ExecuteTransaction statement to block
        /// other actions during the application.
        /// </summary>
        /// <param name="executionContext">The execution context without the ExecuteInInvisibleTransaction set. </param>
        /// <param name="argument">The argument</param>
        internal override void Apply(ExecutionContext executionContext, ApplyFilterBookmarkArgument argument)
        {
            if (!this.IsAttached) { throw new InvalidOperationException("Non-attached component cannot be applied."); }

            // A null argument, or a method value outside the three cases, does nothing and logs
            // nothing.
            Transactions.ExecuteTransaction(() =>
            {
                if (argument != null)
                {
                    switch (argument.Method)
                    {
                        case FilterBookmarkApplyMethod.SetAllFilters:
                            this.ApplyToFilters(executionContext, true);
                            break;

                        case FilterBookmarkApplyMethod.SetOnlyAdjustedFilters:
                            this.ApplyToFilters(executionContext, false);
                            break;

                        case FilterBookmarkApplyMethod.MarkRowsFromFiltering:
                            this.ApplyMarkRowsFromFilter(executionContext);
                            break;

                    }
                }
            });
        }

        internal override ApplyFilterBookmarkArgument CreateDefaultArgumentOverride()
        {
            return new ApplyFilterBookmarkArgument();
        }

        internal override bool CanExecuteInThinClient
        {
            get { return true; }
        }
        #endregion

        #region internal methods

        /// <summary>
        /// Applies the settings in the filtering scheme, but instead of undoing changes in ranges filters to match
        /// the stored settings, this method will set the range filters to allow any data in the range or to 
        /// allow any data except the given range depending on the current inclusion setting of the filters.
        /// This means that for range filters (number and date time) the adjusted outcome will be almost independent
        /// of the current data in the prodcers.
        /// </summary>
        /// <param name="executionContext">The execution context during the application.</param>
        internal void ApplySetAllFilters(ExecutionContext executionContext)
        {
            this.ApplyToFilters(executionContext, true);
        }

        /// <summary>
        /// Applies the settings in the filtering scheme, except the settings in range filters (number or date time). 
        /// Thios settings are instead kept at their current setting. 
        /// Such filters will instead get a warning that settings are missing.
        /// </summary>
        /// <param name="executionContext">The execution context during the application.</param>
        internal void ApplySetAdjustedFilters(ExecutionContext executionContext)
        {
            this.ApplyToFilters(executionContext, false);
        }

        /// <summary>
        /// resetFirst is passed on to ApplySnapshot: true for SetAllFilters and false for
        /// SetOnlyAdjustedFilters.
        /// </summary>
        private void ApplyToFilters(ExecutionContext executionContext, bool resetFirst)
        {
            Transactions.ExecuteTransaction(() =>
            {
                var page = this.Context.GetService<PageManager>().ActivePage;
                if (page == null)
                {
                    executionContext.LogErrorMessage(Resources.ApplyBookmarkErrorNoActivePage);
                    return;
                }
                var filteringScheme = page.FilterPanel.FilteringSchemeReference;
                if (filteringScheme == null)
                {
                    executionContext.LogErrorMessage(Resources.ApplyBookmarkErrorNoActiveFilterScheme);
                    return;
                }
                // Reads the stored copy, not FilterSnapshot, because FilterSnapshot is null
                // outside an apply or update.
                var filterSnapshot = this.FilterCopy;
                if (filterSnapshot == null)
                {
                    executionContext.LogErrorMessage(Resources.ApplyBookmarkErrorNoFilterSettingsContent);
                    return;
                }
                // The cleanup of the snapshot is made invisible so that it does not appear as a
                // separate undoable step to the user.
                Transactions.ExecuteInvisibleTransaction(() =>
                                                             {
                                                                 filterSnapshot.ForEachNodeInSubTree(node =>
                                                                                                          {
                                                                                                              var hierarchyFilter =
                                                                                                                  node as CheckBoxHierarchyFilter;
                                                                                                              if (hierarchyFilter != null)
                                                                                                              {
                                                                                                                  // Unchecked hierarchy nodes whose type no longer
                                                                                                                  // matches are removed before the snapshot is
                                                                                                                  // applied.
                                                                                                                  hierarchyFilter.RemoveUncheckedNodesWithWrongType();
                                                                                                              }
                                                                                                          });
                                                                 this.FilterSnapshot = filterSnapshot;
                                                             });
                // The saved filtering selection is restored only when ApplySnapshot reports
                // success.
                if (filteringScheme.ApplySnapshot(executionContext, this.FilterSnapshot, resetFirst))
                {
                    // preserve the filteringselection in case a user switches between the conditional marking and filterSettings bookmark apply method and back again.
                    filteringScheme.FilteringSelectionReference.ApplySettingsFromSelection(this.FilteringSelection);
                }
                // We are no longer interested in keeping a list to reset the snapshot.
                Transactions.ExecuteInvisibleTransaction(() =>
                {
                    // FilterSnapshot is reset to null after every apply, so it holds a value only
                    // for the duration of one apply.
                    this.FilterSnapshot = null;
                });
            });
        }

        /// <summary>
        /// Turns the stored filter settings into a marking on the active or default table, using
        /// the active or default marking.
        /// </summary>
        internal void ApplyMarkRowsFromFilter(ExecutionContext executionContext)
        {
            Transactions.ExecuteTransaction(() =>
                                                {
                                                    var filterSnapshot = this.FilterCopy;
                                                    if (filterSnapshot == null)
                                                    {
                                                        executionContext.LogErrorMessage(Resources.ApplyBookmarkErrorNoFilterSettingsContent);
                                                        return;
                                                    }

                                                    var pageManager = this.Context.GetService<PageManager>();
                                                    var dataManager = this.Context.GetService<DataManager>();
                                                    var visual = pageManager.ActiveVisual;
                                                    var marking = pageManager.ActiveMarking;
                                                    // Falls back to the default marking and the default
                                                    // table when nothing is active; an error is logged
                                                    // only if the fallback is also null.
                                                    if (marking == null)
                                                        marking = dataManager.Markings.DefaultMarkingReference;
                                                    var table = pageManager.ActiveTable;
                                                    if (table == null)
                                                        table = dataManager.Tables.DefaultTableReference;

                                                    // An active visualization is required even though it
                                                    // is not used further; without one nothing is
                                                    // marked.
                                                    if (visual != null)
                                                    {
                                                        if (table != null)
                                                        {
                                                            if (marking != null)
                                                            {
                                                                Transactions.ExecuteInvisibleTransaction(() =>
                                                                                                              {
                                                                                                                  this.FilterSnapshot = filterSnapshot;
                                                                                                                  // fix the bad filters
                                                                                                                  foreach (var tfs in this.FilterSnapshot.TableFilterSetSnapshots)
                                                                                                                  {
                                                                                                                      // Table filter sets whose data table has been
                                                                                                                      // deleted are skipped with an error, and they
                                                                                                                      // contribute no selection provider.
                                                                                                                      if (tfs.DataTableReference != null)
                                                                                                                      {
                                                                                                                          foreach (var filter in tfs.Filters.ToList())
                                                                                                                          {
                                                                                                                              DataColumn column = null;
                                                                                                                              var columnFilter = filter as ColumnFilter;
                                                                                                                              if (columnFilter != null)
                                                                                                                                  column = columnFilter.DataColumnReference;
                                                                                                                              var hierarchyFilter = filter as HierarchyFilter;
                                                                                                                              if (hierarchyFilter != null)
                                                                                                                                  column = hierarchyFilter.DataColumnReference;

                                                                                                                              // Filters that are neither column nor hierarchy
                                                                                                                              // filters also end up with a null column and are
                                                                                                                              // removed as well.
                                                                                                                              if (column == null)
                                                                                                                              {
                                                                                                                                  // remove the filter
                                                                                                                                  tfs.Filters.Remove(filter);

                                                                                                                                  executionContext.LogErrorMessage(Resources.FilterReferesToDeletedColumn);
                                                                                                                              }
                                                                                                                          }
                                                                                                                          // Providers are added here and cleared again after
                                                                                                                          // marking, so the stored FilteringSelection keeps no
                                                                                                                          // providers between calls.
                                                                                                                          this.FilteringSelection.AddSelectionProvider(tfs.SelectionProvider, tfs.DataTableReference);
                                                                                                                      }
                                                                                                                      else
                                                                                                                      {
                                                                                                                          executionContext.LogErrorMessage(Resources.ApplyBookmarkErrorFilterRefersDeletedDatatable);
                                                                                                                      }
                                                                                                                  }
                                                                                                              });

                                                                // The selection is computed for the resolved table
                                                                // only and replaces the marking's current selection
                                                                // on that table.
                                                                var selection = this.FilteringSelection.GetSelection2(table);
                                                                marking.SetSelection(selection, table, DataSelectionOperation.Replace);
                                                                Transactions.ExecuteInvisibleTransaction(() =>
                                                                                                              {
                                                                                                                  this.FilteringSelection.ClearSelectionProviders();
                                                                                                                  this.FilterSnapshot = null;
                                                                                                              });
                                                            }
                                                            else
                                                            {
                                                                executionContext.LogErrorMessage(Resources.ApplyBookmarkErrorNoMarking);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            executionContext.LogErrorMessage(Resources.ApplyBookmarkErrorNoDatatable);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        executionContext.LogErrorMessage(Resources.ApplyBookmarkErrorNoActiveVisualization);
                                                    }
                                                });
        }
        #endregion
        #region Protected Properties

        /// <summary>
        /// A snapshot that is still set when the component is configured is moved into FilterCopy,
        /// so FilterSnapshot is left null once configuration is done.
        /// </summary>
        protected override void OnConfigure()
        {
            base.OnConfigure();
            // We should not keep track of filter settings that are reset.
            if (this.FilterSnapshot != null)
            {
                this.FilterCopy = this.FilterSnapshot;
                this.FilterSnapshot = null;
            }
        }

        #endregion
        #region Serializing constructor and GetObjectData et.al.
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters",
            MessageId = "info",
            Justification = "Used for serialization (reflection)")]
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters",
            MessageId = "context",
            Justification = "Used for serialization (reflection)")]
        internal FilterSettingsBookmarkComponent(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // These properties are read by name, so their order does not have to match
            // GetObjectData.
            this.DeserializeProperty(info, context, PrivatePropertyNames.FilterSnapshot, out this.filterSnapshot);
            this.DeserializeProperty(info, context, PrivatePropertyNames.FilterCopy, out this.filterCopy);
            this.DeserializeProperty(info, context, PrivatePropertyNames.FilteringSelection, out this.filteringSelection);
            this.DeserializeProperty(info, context, PrivatePropertyNames.HadFilterSettings, out this.hadFilterSettings);

            // Runtime properties are marked NonSerialized and must be created again after
            // deserialization.
            this.InitRuntimeProperties(out this.isBroken, out this.displayName);
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            this.SerializeProperty(info, context, this.filterSnapshot);
            this.SerializeProperty(info, context, this.filterCopy);
            this.SerializeProperty(info, context, this.filteringSelection);
            this.SerializeProperty(info, context, this.hadFilterSettings);
        }

        /// <summary />
        public abstract new class PropertyNames : BookmarkComponent<ApplyFilterBookmarkArgument>.PropertyNames
        {
            /// <summary />
            protected PropertyNames() { }
        }

        /// <remarks />
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames() { }

            /// <summary>
            /// These names are the persisted keys; renaming one breaks loading of documents saved
            /// earlier.
            /// </summary>
            public static readonly PropertyName FilterSnapshot = CreatePropertyName("FilterSnapshot");
            public static readonly PropertyName FilterCopy = CreatePropertyName("FilterCopy");
            public static readonly PropertyName FilteringSelection = CreatePropertyName("FilteringSelection");
            public static readonly PropertyName HadFilterSettings = CreatePropertyName("HadFilterSettings");

        }
        #endregion

    }

    /// <summary>
    /// Represents a filter settings bookmark component factory.
    /// </summary>
    [Serializable]
    [DoNotUseOutsideAssembly]
    internal sealed class FilterSettingsBookmarkComponentFactory : BookmarkComponentFactory
    {

        /// <remarks />
        internal FilterSettingsBookmarkComponentFactory()
        {
        }

        /// <summary>
        /// Gets the display name of the created bookmark component.
        /// </summary>
        internal override string DisplayName
        {
            get { return Resources.BookmarkFilterSettingsDescription; }
        }


        /// <summary>
        /// Creates the bookmark component.
        /// </summary>
        /// <returns>The bookmark component.</returns>
        internal override BookmarkComponent CreateBookmarkComponent()
        {
            return new FilterSettingsBookmarkComponent();
        }
    }
}
