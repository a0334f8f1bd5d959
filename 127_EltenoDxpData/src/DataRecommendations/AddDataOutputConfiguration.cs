/*
 * Holds an immutable set of add-data steps, with one ConfigurationItem per input pairing that
 * input, its loading view and metadata with the output action that applies it. Items share inputs
 * and loading views through reference counts: CloneFromMutable takes a reference and clones the
 * metadata views, and Dispose gives them back. An input that was never marked as used is removed
 * when releasing its count returns true. Validation chains the items so each is checked against
 * the hard dependencies of the one before it, the first against the target table, and disposing
 * the configuration disposes every item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataRecommendations;

internal abstract class AddDataOutputConfiguration : IDisposable {
    internal class ConfigurationItem : IDisposable {
        private readonly ReferenceCounted<AddDataInput> input;
        private readonly ReferenceCounted<LoadingView> loadingView;
        private readonly CxxViewResult inputMetadata;
        private readonly CxxViewResult metadata;
        private readonly DataExecutionInfo configurationIssues;

        private bool used;

        /// <summary>
        /// Takes the reference-counted values as given without raising their counts;
        /// CloneFromMutable raises them before calling it.
        /// </summary>
        private ConfigurationItem(ReferenceCounted<AddDataInput> input, ReferenceCounted<LoadingView> loadingView, AddDataOutputAction outputAction, ICollection<IDependentComponent> hardDependencies,
          CxxViewResult inputMetadata, CxxViewResult metadata, DataExecutionInfo configurationIssues) {
            this.input = input;
            this.loadingView = loadingView;
            OutputAction = outputAction;
            HardDependencies = hardDependencies;
            this.inputMetadata = inputMetadata;
            this.metadata = metadata;
            this.configurationIssues = configurationIssues;
        }

        public DataExecutionInfo ConfigurationIssues => configurationIssues;

        public LoadingView LoadingView => loadingView.Value;

        public AddDataOutputAction OutputAction { get; }

        public AddDataInput Input => input.Value;

        public ICollection<IDependentComponent> HardDependencies { get; }

        public MutableAddDataOutputConfiguration.MutableConfigurationItem CreateMutableClone() {
            return MutableAddDataOutputConfiguration.MutableConfigurationItem.CloneFromImmutable(input, loadingView, OutputAction, HardDependencies, inputMetadata, metadata, configurationIssues);
        }

        /// <summary>
        /// Takes an extra reference on the shared input and loading view and clones both metadata
        /// views, so this item holds its own share, which Dispose later releases.
        /// </summary>
        public static ConfigurationItem CloneFromMutable(ReferenceCounted<AddDataInput> input, ReferenceCounted<LoadingView> loadingView, AddDataOutputAction outputAction, ICollection<IDependentComponent> hardDependencies,
            CxxViewResult inputMetadata, CxxViewResult metadata, DataExecutionInfo configurationIssues) {
            input.IncreaseReferenceCount();
            loadingView.IncreaseReferenceCount();
            inputMetadata?.CloneUnderlyingView();
            metadata?.CloneUnderlyingView();
            return new(input, loadingView, outputAction, hardDependencies, inputMetadata, metadata, configurationIssues);
        }

        /// <summary>
        /// The input value is read before its count is decreased so RemoveUnused can still be
        /// called on it. Removal happens only when the decrease returns true and MarkAsUsed was
        /// never called.
        /// </summary>
        private void DisposeInput() {
            var i = Input;
            if (input.DecreaseReferenceCount() && !used) {
                i.RemoveUnused();
            }
        }

        /// <summary>
        /// Once this is called, disposal keeps the input instead of removing it as unused.
        /// </summary>
        internal void MarkAsUsed() {
            used = true;
        }

        public void Dispose() {
            DisposeInput();

            loadingView.DecreaseReferenceCount();
            inputMetadata?.Dispose();
            metadata?.Dispose();
        }
    }

    public abstract string ConfigurationName { get; }

    public abstract string ProgressName { get; }

    protected AddDataOutputConfiguration(List<ConfigurationItem> items, bool isExcluded, bool canAddInput, bool createsNewTable, bool isRecommended) {
        ConfigurationItems = new(items);
        IsExcluded = isExcluded;
        CanAddInput = canAddInput;
        CreatesNewTable = createsNewTable;
        IsRecommended = isRecommended;
    }

    public virtual bool ShowInUI => true;

    /// <summary>
    /// True only for the first input, and only when it adds columns or rows and the configuration
    /// does not create a new table. Any index other than zero, or an empty item list, gives false.
    /// </summary>
    public bool CanSwitchToReplace(int inputIndex) {
        if (inputIndex != 0 || ConfigurationItems.Count == 0) {
            return false;
        }

        var type = ConfigurationItems[inputIndex].OutputAction.AddDataOutputType;
        if (type != AddDataOutputType.Columns && type != AddDataOutputType.Rows) {
            return false;
        }

        if (CreatesNewTable) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Unlike CanSwitchToReplace, this reads the item at inputIndex with no range check, so the
    /// index must be valid. Replace also qualifies here, and the subclass has the final say through
    /// SupportsRowsOrColumns.
    /// </summary>
    public bool CanSwitchToAddRowsOrColumns(int inputIndex) {
        var type = ConfigurationItems[inputIndex].OutputAction.AddDataOutputType;

        if (type != AddDataOutputType.Columns && type != AddDataOutputType.Rows && type != AddDataOutputType.Replace) {
            return false;
        }

        if (!SupportsRowsOrColumns(inputIndex)) {
            return false;
        }

        return true;
    }

    public bool IsExcluded { get; }

    public bool CanAddInput { get; }

    public bool CreatesNewTable { get; }

    public bool IsRecommended { get; }

    public bool IsEmpty => ConfigurationItems.Count == 0;

    public ImmutableList<ConfigurationItem> ConfigurationItems { get; }

    public bool HasAddedRowsOrColumns() {
        return ConfigurationItems.Any(item => item.OutputAction.AddDataOutputType == AddDataOutputType.Rows || item.OutputAction.AddDataOutputType == AddDataOutputType.Columns);
    }

    /// <summary>
    /// Only the last item's view is materialized, and the list must not be empty because Last
    /// throws otherwise. If that input imports in-database, a finished invisible sub-operation is
    /// returned instead of loading a full view.
    /// </summary>
    public AsyncTree.AsyncResult MaterializeFullViews(AsyncTree currentSubTree) {
        var configurationItem = ConfigurationItems.Last();
        if (configurationItem.Input.CurrentImportMode == AddDataInput.ImportMode.InDb) {
            return currentSubTree.CreateFinishedInvisibleSubOperation();
        }

        return configurationItem.LoadingView.GetFullView(currentSubTree);
    }

    public abstract AddDataOutputExecutionResult CreateAndAttachToDocument(bool autoCreateFilters, DataFunctionContextProvider dataFunctionContextProvider);

    protected abstract bool SupportsRowsOrColumns(int inputIndex);

    /// <summary>
    /// Example with three items: item 0 is checked against the target producer's hard dependencies,
    /// or an empty list when this is not an ExistingTableOutputConfiguration. Item 1 is checked
    /// against item 0's hard dependencies and item 2 against item 1's. The same target producer is
    /// passed to every item, and all results are merged into one.
    /// </summary>
    public AddDataValidation Validate(DataManager dataManager) {
        var result = new AddDataValidation();
        for (int i = 0; i < ConfigurationItems.Count; i++) {
            ICollection<IDependentComponent> targetHardDependencies = new List<IDependentComponent>(0);
            DataColumnProducer targetProducer = (this as ExistingTableOutputConfiguration)?.TargetProducer;
            if (i == 0) {
                if (targetProducer != null) {
                    targetHardDependencies = ((IDependentComponent)targetProducer).GetHardDependencies();
                }
            }
            else {
                targetHardDependencies = ConfigurationItems[i - 1].HardDependencies;
            }
            var configurationItem = ConfigurationItems[i];
            result.Merge(configurationItem.OutputAction.Validate(configurationItem.Input, targetHardDependencies, targetProducer, dataManager));
        }
        return result;
    }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public abstract MutableAddDataOutputConfiguration CreateMutableClone();

    /// <summary>
    /// Items are disposed only when disposing is true, which is the path taken by Dispose().
    /// </summary>
    protected virtual void Dispose(bool disposing) {
        if (disposing) {
            foreach (var c in ConfigurationItems) {
                c.Dispose();
            }
        }
    }
}
