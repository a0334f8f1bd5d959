/*
 * Dialog that edits a ClusterFromTableToolContext in place: the user picks a supported data table,
 * chooses the measure columns, and turns on row and/or column dendrograms, each with its own
 * clustering settings. Control handlers write straight into the context, and the form keeps no
 * copy to restore on Cancel. ToggleOkButton decides the OK state from the context. It runs when a
 * dendrogram checkbox changes, and the event manager also runs it when the context's Measures
 * property changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals.HeatMapComponents;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.SelectColumns;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    /// <summary>
    /// Class for cluster tool form.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal partial class ClusterFromTableForm : Form
    {
        #region Fields

        /// <summary>
        /// Set once in the constructor; every handler reads from and writes to this instance.
        /// </summary>
        private readonly ClusterFromTableToolContext clusterFromTableToolContext;
        /// <summary>
        /// Holds the subscription that reruns ToggleOkButton on Measures changes; it is registered
        /// with components, so it is disposed with the form.
        /// </summary>
        private ExternalEventManager eventManager;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for the Cluster Tool form.
        /// </summary>
        /// <param name="clusterFromTableToolContext">Context object for this form</param>
        public ClusterFromTableForm(ClusterFromTableToolContext clusterFromTableToolContext)
        {
            // Required to initialize variables
            InitializeComponent();

            // InitializeComponent never assigns components, so the container is created here for
            // the event manager below.
            if (components == null)
            {
                components = new Container();
            }

            // Validation runs after InitializeComponent, so a null context throws only once the
            // controls have been built.
            Robustness.ValidateArgumentNotNull("clusterFromTableToolContext", clusterFromTableToolContext);
            this.clusterFromTableToolContext = clusterFromTableToolContext;

            InitDataTableComboBox(this.clusterFromTableToolContext);
            // Both settings buttons start disabled. The checkbox assignments below enable one only
            // if they actually change Checked, because CheckedChanged fires only on a change.
            rowSettingsButton.Enabled = false;
            columnSettingsButton.Enabled = false;

            eventManager = new ExternalEventManager(components);
            eventManager.AddEventHandler(ToggleOkButton, Trigger.CreatePropertyTrigger(
                                                             this.clusterFromTableToolContext, ClusterFromTableToolContext.PropertyNames.Measures));
            computeRowCheckBox.Checked = this.clusterFromTableToolContext.ShowRowDendrogram;
            computeColumnCheckBox.Checked = this.clusterFromTableToolContext.ShowColumnDendrogram;
            // Needed when both dendrogram flags are false: no CheckedChanged fires then, so
            // nothing else would set the initial OK state.
            ToggleOkButton();
        }

        /// <summary>
        /// This constructor is only intended for the Visual Studio form designer. Do no call this constructor
        /// 
        /// </summary>
        public ClusterFromTableForm()
        {
            // Required to initialize variables
            InitializeComponent();
        }
        #endregion

        #region Protected Internal Methods

        /// <summary>
        /// Initializes the forms accessibility.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            AccessKeyHelper.HandleDuplicateAndMissingAccessKeysExceptSpecified(this);
            base.OnLoad(e);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Hides columns that are already chosen. If the expressions name columns A and B, only
        /// columns with other names stay listable. Only the unqualified Name is compared, so
        /// same-named columns from different tables are treated as one.
        /// </summary>
        private static void SetupExcludedColumns(SelectColumnsDialog dialog)
        {
            Set<string> columnNames = new Set<string>();
            foreach (QualifiedName columnName in dialog.Expressions.ColumnNamesQualified)
            {
                columnNames.Add(columnName.Name);
            }

            dialog.ColumnIncludePredicate = delegate(IDataColumn column) { return !columnNames.Contains(column.Properties.Name); };
        }

        /// <summary>
        /// Lists only tables that pass SupportedTable. If the DataManager service is missing, the
        /// combo stays empty. It is enabled only when there are at least two choices.
        /// </summary>
        private void InitDataTableComboBox(ClusterFromTableToolContext context)
        {
            var dataManager = ((DocumentNode)context).Context.GetService<DataManager>();
            dataTableComboBox.DisplayMember = "Name";
            if (dataManager != null)
            {
                dataTableComboBox.BeginUpdate();
                foreach (var table in dataManager.Tables.Where(ClusterFromTableToolContext.SupportedTable))
                {
                    dataTableComboBox.Items.Add(table);
                }

                // If we've already configured a table, set that to be the one to be the selected option. Otherwise select
                // the default.
                if (clusterFromTableToolContext.DataTableReference != null)
                {
                    // A previously configured table takes precedence over the default table.
                    dataTableComboBox.SelectedItem = clusterFromTableToolContext.DataTableReference;
                }
                else
                {
                    dataTableComboBox.SelectedItem = dataManager.Tables.DefaultTableReference;
                }

                dataTableComboBox.EndUpdate();
            }

            dataTableComboBox.Enabled = dataTableComboBox.Items.Count > 1;
        }

        private void DataTableComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The as-cast gives null when nothing is selected, which clears the context's table
            // reference.
            clusterFromTableToolContext.DataTableReference = dataTableComboBox.SelectedItem as DataTable;
        }

        private void RowSettingsButton_Click(object sender, EventArgs e)
        {
            // The context is updated only when the settings form returns OK, so Cancel leaves the
            // row settings unchanged; the using block disposes the form in both cases.
            using (EditClusteringSettingsForm form = new EditClusteringSettingsForm(clusterFromTableToolContext.RowClusteringSettings))
            {
                form.Init(clusterFromTableToolContext.RowEmptyValueReplacement, clusterFromTableToolContext.RowNormalization);
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    clusterFromTableToolContext.RowClusteringSettings = form.Settings;
                    clusterFromTableToolContext.RowEmptyValueReplacement = form.EmptyValueReplacement;
                    clusterFromTableToolContext.RowNormalization = form.Normalization;
                }
            }
        }

        private void ColumnSettingsButton_Click(object sender, EventArgs e)
        {
            // Same flow as the row settings, applied to the column-side properties of the context.
            using (EditClusteringSettingsForm form = new EditClusteringSettingsForm(clusterFromTableToolContext.ColumnClusteringSettings))
            {
                form.Init(clusterFromTableToolContext.ColumnEmptyValueReplacement, clusterFromTableToolContext.ColumnNormalization);
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    clusterFromTableToolContext.ColumnClusteringSettings = form.Settings;
                    clusterFromTableToolContext.ColumnEmptyValueReplacement = form.EmptyValueReplacement;
                    clusterFromTableToolContext.ColumnNormalization = form.Normalization;
                }
            }
        }

        private void ComputeRowCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The settings button follows the checkbox, and the choice goes into the context right
            // away, before the OK state is recomputed.
            rowSettingsButton.Enabled = computeRowCheckBox.Checked;
            clusterFromTableToolContext.ShowRowDendrogram = computeRowCheckBox.Checked;
            ToggleOkButton();
        }

        private void ComputeColumnCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            columnSettingsButton.Enabled = computeColumnCheckBox.Checked;
            clusterFromTableToolContext.ShowColumnDendrogram = computeColumnCheckBox.Checked;
            ToggleOkButton();
        }

        /// <summary>
        /// Example: ShowRowDendrogram true, ShowColumnDendrogram false and Measures.Count 0 leave
        /// OK disabled; selecting two columns enables it.
        /// </summary>
        private void ToggleOkButton()
        {
            // Enable ok button only if either dendrogram checkbox is checked and there are any columns selected for the computation
            okButton.Enabled = (clusterFromTableToolContext.ShowRowDendrogram || clusterFromTableToolContext.ShowColumnDendrogram) && clusterFromTableToolContext.Measures.Count > 0;
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            // Opens the help topic keyed by the form's own help keyword in the provider's
            // namespace.
            Help.ShowHelp(this, dxpHelpProvider.HelpNamespace, HelpNavigator.TopicId, dxpHelpProvider.GetHelpKeyword(this));
        }

        private void SelectColumnsButton_Click(object sender, EventArgs e)
        {
            SelectColumnsDialog dialog = new SelectColumnsDialog();
            // Rebuilds the exclusion predicate each time the expressions change, so newly chosen
            // columns drop out of the available list.
            dialog.ExpressionsChanged += SelectColumnsDialog_ExpressionsChanged;
            // The current measures are passed in as continuous expressions, together with an empty
            // extra table list.
            dialog.Init(clusterFromTableToolContext.DataTableReference, PlotExpressionParsed.Continuous(clusterFromTableToolContext.Measures),
                false, SelectColumnsAdapter.AggregationTypeSupport.Specific, true, true, new List<DataTable>());

            // The exclusion set is built from the current measures before the dialog first
            // appears.
            SetupExcludedColumns(dialog);

            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                // On OK, Measures is replaced as a whole with the validated column form of each
                // axis expression. The assignment reaches ToggleOkButton through the event
                // manager.
                ImmutableListBuilder<ColumnExpressionParsed> list = new ImmutableListBuilder<ColumnExpressionParsed>(Array.Empty<ColumnExpressionParsed>());
                foreach (AxisExpressionParsed axisExpressionParsed in dialog.Expressions.AxisExpressions)
                {
                    list.Add(axisExpressionParsed.AsValidatedColumnExpression);
                }

                clusterFromTableToolContext.Measures = list.Build();
            }
        }

        private void SelectColumnsDialog_ExpressionsChanged(object sender, SelectColumnsControl.UseHeuristicsEventArgs e)
        {
            // Senders that are not a SelectColumnsDialog are ignored.
            if (sender is SelectColumnsDialog dialog)
            {
                SetupExcludedColumns(dialog);
            }
        }
        #endregion
    }
}
