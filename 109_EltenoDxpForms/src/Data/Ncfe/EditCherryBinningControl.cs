/*
 * Shows named bins of string values taken from one column of a data table, lets the user add, edit
 * and remove them through EditCherryBinDialog, and raises BinsChanged after each accepted change.
 * Initialize stores the caller's dictionary and null category, then Populate fills the list view,
 * UpdateSubscriptions starts watching the column's distinct keys, and UpdateButtons sets the
 * button states. The dictionary is changed in place, so the caller reads the result straight from
 * it. Edit and Remove are enabled only while buttons are not disabled, a row is selected and the
 * snapshot computer has reported distinct keys.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Ncfe
{
    [ToolboxItem(typeof(Forms.Design.ComponentToolboxItem))]
    [DoNotUseOutsideAssembly]
    internal partial class EditCherryBinningControl : UserControl
    {

        /// <summary>
        /// The caller's own dictionary; the Add, Edit and Remove handlers change it directly rather
        /// than a copy.
        /// </summary>
        private Dictionary<string, List<string>> bins;
        private DataTable dataTable;
        private string sourceColumnName;
        /// <summary>
        /// May name a bin that has no entry in bins; Populate then shows it as a row holding only
        /// the marked-null text.
        /// </summary>
        private string nullCategory;
        private bool disabled;

        private VisibilityAwareStreamingSubscriptionHandle subscriptionHandle;
        private StreamingSnapshotComputer<DataColumn, DistinctKeys> valuesComputer;
        /// <summary>
        /// Set by the snapshot callback and reset to false each time the subscriptions are rebuilt,
        /// so Edit and Remove stay off until fresh distinct keys arrive.
        /// </summary>
        private bool hasValues;

        /// <summary>
        /// Creates a new instance of <see cref="EditCherryBinningControl"/>
        /// </summary>
        public EditCherryBinningControl()
        {
            InitializeComponent();

            // Selection changes decide whether Edit and Remove can act, so button state is
            // recomputed on each one.
            binListView.SelectedIndexChanged += (sender, args) =>
            {
                UpdateButtons();
            };

            EnabledChanged += (sender, args) =>
            {
                UpdateButtons();
            };
        }

        /// <summary>
        /// An event that will be triggered when the bins have been changed.
        /// </summary>
        public event EventHandler BinsChanged;

        /// <summary>
        /// If there are any defined bins
        /// </summary>
        public bool HasBins => bins.Count > 0 || NullCategory != null;

        /// <summary>
        /// Disable buttons?
        /// </summary>
        public bool DisabledButtons
        {
            // Setting false rebuilds the subscriptions, which reads dataTable and
            // sourceColumnName, so Initialize must already have run.
            set
            {
                disabled = value;
                UpdateButtons();
                UpdateSubscriptions();
            }
        }

        /// <summary>
        /// Collection of bins
        /// </summary>
        public Dictionary<string, List<string>> Bins => bins;

        /// <summary>
        /// Title of category that marked null values should be joined to.
        /// </summary>
        public string NullCategory => nullCategory;

        /// <summary>
        /// The subscription handle and computer are nulled after disposal so a later call does not
        /// dispose them a second time.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (valuesComputer != null)
                {
                    valuesComputer.Dispose();
                    valuesComputer = null;
                }
                if (subscriptionHandle != null)
                {
                    subscriptionHandle.Dispose();
                    subscriptionHandle = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the control.
        /// </summary>
        internal void Initialize(Dictionary<string, List<string>> bins, DataTable dataTable, string sourceColumnName, string nullCategory)
        {
            this.nullCategory = nullCategory;
            this.bins = bins;
            this.dataTable = dataTable;
            this.sourceColumnName = sourceColumnName;

            // Populate runs before the buttons are updated so the selection count UpdateButtons
            // reads matches the new list.
            Populate();
            UpdateSubscriptions();
            UpdateButtons();
        }

        private void UpdateSubscriptions()
        {
            // Cleared before the old computer goes away, so a stale result cannot keep Edit and
            // Remove enabled.
            hasValues = false;

            subscriptionHandle?.Dispose();
            valuesComputer?.Dispose();
            // When disabled, no new subscription is made and hasValues stays false.
            if (disabled)
            {
                return;
            }

            DataColumn dataColumn = dataTable.Columns[sourceColumnName];
            // Keeps a distinct-key subscription open on the column, tied to the current document
            // view.
            subscriptionHandle = new VisibilityAwareStreamingSubscriptionHandle(() => dataColumn.Values.SubscribeToDistinctKeys(), DocumentView.Current);

            // Recomputes DistinctKeys2 on the application thread whenever the column's Properties
            // or DistinctKeys2 property changes.
            valuesComputer = StreamingSnapshotComputer<DataColumn, DistinctKeys>.Create(dataColumn.Context.GetService<ApplicationThread>(),
                dataColumn,
                Trigger.CreatePropertyTrigger(dataColumn, DataColumn.PropertyNames.Properties, DataColumn.PropertyNames.DistinctKeys2),
                (DataColumn col) => col.Values.DistinctKeys2,
                (StreamingSnapshotResult<DataColumn, DistinctKeys> result) =>
                {
                    // The result is disposed once its value has been checked; only null versus
                    // non-null matters here.
                    using (result)
                    {
                        hasValues = result.Value != null;
                        UpdateButtons();
                    }
                },
                () => { }
            );
        }

        /// <summary>
        /// For bins {"A": ["x", "y"]} and nullCategory "A", one row "A" shows "x, y, " followed by
        /// the marked-null text.
        /// </summary>
        private void Populate()
        {
            binListView.Items.Clear();
            bool added = false;

            foreach (var bin in bins)
            {
                var values = bin.Value;

                if (nullCategory != null && bin.Key.EqualsOrdinal(nullCategory))
                {
                    // Copied so the marked-null text never enters the list stored in bins.
                    values = new List<string>(values);
                    values.Add(Resources.GroupMarkedNullValueText);
                    added = true;
                }

                var item = binListView.Items.Add(bin.Key);

                item.SubItems.Add(string.Join(", ", values));
            }


            // Covers a null category with no values: for nullCategory "N" not in bins, an extra
            // row "N" shows only the marked-null text.
            if (nullCategory != null && !added)
            {
                var item = binListView.Items.Add(nullCategory);
                item.SubItems.Add(Resources.GroupMarkedNullValueText);
            }
        }

        private void UpdateButtons()
        {
            // Add needs only the control to be enabled, while Edit and Remove also need a
            // selection and loaded distinct keys.
            var v = !disabled && binListView.SelectedItems.Count > 0 && hasValues;
            editButton.Enabled = v;
            removeButton.Enabled = v;
            addButton.Enabled = !disabled;
        }

        private void AddButton_Click(object sender, EventArgs e)
        {
            // Every value already placed in any bin; these are left out of the values offered for
            // the new bin, compared by ToString.
            var usedCategories = new HashSet<string>();
            foreach (var bin in bins)
            {
                usedCategories.UnionWith(bin.Value);
            }

            var dataColumn = dataTable.Columns[sourceColumnName];
            List<object> values = null;
            bool hasNull = false;
            var progressService = dataColumn.Context.GetService<ProgressService>();
            try
            {
                // Fetching may be long, so it runs under the progress service; cancelling raises
                // CanceledException and ends the handler without opening the dialog.
                progressService.ExecuteWithProgress(Resources.EditCherryBinningDialog_FetchingValuesProgressTitle, Resources.EditCherryBinningDialog_FetchingValuesProgressDescription,
                    () =>
                    {
                        var distinct = dataColumn.Values.DistinctKeys2;

                        values = distinct?.GetKeys().Where(o => !usedCategories.Contains(o.ToString())).ToList();
                        if (values == null)
                        {
                            values = new List<object>();
                        }

                        // When no distinct keys exist yet, the dialog is told the column may have
                        // empty values.
                        hasNull = distinct?.HasEmptyValues ?? true;
                    });
            }
            catch (CanceledException)
            {
                return;
            }

            var addBinDialog = new EditCherryBinDialog(values, null, null, bins.Keys, hasNull, nullCategory);
            if (addBinDialog.ShowDialog(MainForm.Current) == DialogResult.OK)
            {
                // A bin with no values is not stored, yet its name can still become the null
                // category below.
                if (addBinDialog.BinValues.Count > 0)
                {
                    // Dictionary.Add throws on an existing key; the dialog is given bins.Keys as
                    // the names already in use.
                    bins.Add(addBinDialog.Bin, addBinDialog.BinValues);
                }
                if (addBinDialog.IncludeNull)
                {
                    nullCategory = addBinDialog.Bin;
                }
                Populate();
                UpdateButtons();
                BinsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Removes every selected bin and, if one of them is the null category, clears that too.
        /// </summary>
        private void RemoveButton_Click(object sender, EventArgs e)
        {
            var selectedItems = binListView.SelectedItems;
            if (selectedItems.Count <= 0)
            {
                return;
            }

            // Names are copied out of the selection before bins is changed and Populate rebuilds
            // the list.
            List<string> names = new List<string>();
            foreach (ListViewItem selectedListViewItem in selectedItems)
            {
                names.Add(selectedListViewItem.Text);
            }

            foreach (var key in names)
            {
                bins.Remove(key);
                // A null-only row has no entry in bins, so Remove does nothing for it and only
                // this check takes it away.
                if (key.EqualsOrdinal(nullCategory))
                {
                    nullCategory = null;
                }
            }

            Populate();
            UpdateButtons();
            BinsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void EditButton_Click(object sender, EventArgs e)
        {
            var selectedItems = binListView.SelectedItems;
            // Editing works on exactly one bin; zero or several selected rows do nothing.
            if (selectedItems.Count != 1)
            {
                return;
            }

            ListViewItem selectedListViewItem = null;
            foreach (ListViewItem selectedItem in selectedItems)
            {
                selectedListViewItem = selectedItem;
            }

            var name = selectedListViewItem.Text;
            if (name == null)
            {
                return;
            }

            // Values in other bins are excluded from the offer, while this bin's own values stay
            // available; values remains null when the row is a null-only category.
            var otherBinValues = new HashSet<string>();
            List<string> values = null;
            List<string> otherBinNames = new List<string>();
            foreach (var bin in bins)
            {
                if (name.EqualsOrdinal(bin.Key))
                {
                    values = bin.Value;
                }
                else
                {
                    otherBinNames.Add(bin.Key);
                    otherBinValues.UnionWith(bin.Value);
                }
            }

            var dataColumn = dataTable.Columns[sourceColumnName];
            var progressService = dataColumn.Context.GetService<ProgressService>();
            List<object> availableValues = null;
            bool hasNull = false;
            try
            {
                progressService.ExecuteWithProgress(Resources.EditCherryBinningDialog_FetchingValuesProgressTitle, Resources.EditCherryBinningDialog_FetchingValuesProgressDescription,
                    () =>
                    {
                        var distinct = dataColumn.Values.DistinctKeys2;

                        availableValues = distinct?.GetKeys().Where(o => !otherBinValues.Contains(o.ToString())).ToList();
                        if (availableValues == null)
                        {
                            availableValues = new List<object>();
                        }

                        hasNull = distinct?.HasEmptyValues ?? true;
                    });
            }
            catch (CanceledException)
            {
                return;
            }

            var editBinDialog = new EditCherryBinDialog(availableValues, name, values, otherBinNames, hasNull, nullCategory);
            if (editBinDialog.ShowDialog(MainForm.Current) == DialogResult.OK)
            {
                // The old entry is removed first because the dialog may return a new name; Add
                // would throw if the old key were still there under the same name.
                if (bins.ContainsKey(name))
                {
                    bins.Remove(name);
                }

                // The null category is cleared here and set again below only if the dialog keeps
                // IncludeNull, so renaming "A" to "B" with IncludeNull moves it to "B".
                if (name.EqualsOrdinal(nullCategory))
                {
                    nullCategory = null;
                }

                if (editBinDialog.BinValues.Count > 0)
                {
                    bins.Add(editBinDialog.Bin, editBinDialog.BinValues);
                }
                if (editBinDialog.IncludeNull)
                {
                    nullCategory = editBinDialog.Bin;
                }

                Populate();
                UpdateButtons();
                BinsChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
