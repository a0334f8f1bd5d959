using System;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Data.Access.Modeling
{
    /// <summary>
    /// Mutable builder for <see cref="DataConnectionSyncOptions"/>.
    /// </summary>
    internal class DataConnectionSyncOptionsBuilder
    {
        private readonly IDictionary<Guid, SortedSet<string>> vjvToDataTableNames;
        private readonly List<VirtualJoinView> removedViews;
        private readonly List<VirtualJoinView> addedViews;
        private readonly HashSet<Guid> autoAddTables;

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        /// <param name="dataManager"></param>
        /// <param name="updatedExtendedSchema">Updated extended schema.</param>
        /// <param name="originalViews">Current original views.</param>
        /// <param name="updatedViews">Update views.</param>
        public DataConnectionSyncOptionsBuilder(DataManager dataManager, DataSchema updatedExtendedSchema, IReadOnlyCollection<VirtualJoinView> originalViews, IReadOnlyCollection<VirtualJoinView> updatedViews)
        {
            // Maps each view id to the names of the data tables that depend on it; views without
            // an entry count as having none.
            this.vjvToDataTableNames = VirtualJoinViewDependentTablesFinder.BuildMapping(dataManager);
            this.autoAddTables = new HashSet<Guid>();

            // Removed views that has no sections should not create a dialog.
            // We dont actually need to add name as it will be used to remove the
            // section. Since there are no sections, we dont need to do any actual modification.
            VirtualJoinView.Match(originalViews, updatedViews, out _, out this.removedViews, out this.addedViews);
            // A removed view that no data table depends on needs no user decision, so it is
            // dropped from the list.
            this.removedViews.RemoveAll(vjv => !this.GetDependentTables(vjv.Id).Any());

            // A view thats going to be broken should not create a dialog. The reason for
            // this is that a broken view has not information for its auto con, which means
            // there would be nothing to edit in the dialog.
            this.addedViews.RemoveAll(vjv => vjv.GetStatus(updatedExtendedSchema) == VirtualJoinViewStatus.Broken);
        }

        /// <summary>
        /// Gets or sets if refresh of data should happen after sync.
        /// </summary>
        public bool RefreshData { get; set; }

        /// <summary>
        /// Gets or sets if filters should be created for added tables.
        /// </summary>
        public bool AutoCreateFilters { get; set; }

        /// <summary>
        /// Gets or sets if this update should reuse the settings and bypass any dialogs prompting for settings.
        /// </summary>
        public bool ReuseSettingsWithoutPrompting { get; set; }

        /// <summary>
        /// Gets the tables that should be added after an update.
        /// </summary>
        public HashSet<Guid> AutoAddTables
        {
            get { return this.autoAddTables; }
        }

        /// <summary>
        /// Gets the removed views that would require a selection of auto changes.
        /// </summary>
        public IReadOnlyList<VirtualJoinView> RemovedViews
        {
            get { return this.removedViews; }
        }

        /// <summary>
        /// Gets the added views that would require a selection of auto changes.
        /// </summary>
        public IReadOnlyList<VirtualJoinView> AddedViews
        {
            get { return this.addedViews; }
        }

        /// <summary>
        /// Creates an instance of the <see cref="DataConnectionSyncOptions"/>.
        /// </summary>
        /// <returns>The instance.</returns>
        public DataConnectionSyncOptions Build()
        {
            // AutoAddTables is copied into an immutable set, so later changes to this builder do
            // not affect the built options.
            return new DataConnectionSyncOptions(this.RefreshData, this.AutoAddTables, this.AutoCreateFilters, this.ReuseSettingsWithoutPrompting);
        }

        public IEnumerable<string> GetDependentTables(Guid viewId)
        {
            // An unknown view id gives an empty set instead of throwing.
            return this.vjvToDataTableNames.TryGetValue(viewId, out SortedSet<string>? set)
                ? set
                : new SortedSet<string>();
        }
    }
}
