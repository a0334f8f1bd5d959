using System;
using System.Windows.Forms;

using SR = Elteno.Dxp.Forms.Properties.Resources;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    /// <summary>
    /// Contains the column property page for the <see cref="Elteno.Dxp.Application.Visuals.ParallelCoordinatePlot"/>.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    [Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
    class ParallelCoordinatePlotColumnsPropertyPage : PropertyPage
    {
        Elteno.Dxp.Application.Visuals.ParallelCoordinatePlot plot;
        bool suppressUpdateFlag;

        /// <summary>
        /// For designer support only.
        /// </summary>
        ParallelCoordinatePlotColumnsPropertyPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates a new property page.
        /// </summary>
        /// <param name="parallelCoordinatePlot">The plot to edit.</param>
        /// <param name="topicId">The topicId to get help on.</param>
        public ParallelCoordinatePlotColumnsPropertyPage(Elteno.Dxp.Application.Visuals.ParallelCoordinatePlot parallelCoordinatePlot, string topicId)
            : base(topicId)
        {
            InitializeComponent();
            if (parallelCoordinatePlot == null)
                return;

            selectColumns.ColumnIncludePredicate = delegate(Elteno.Dxp.Data.IDataColumn dataColumn) { return dataColumn.Properties.DataType.IsSimple; };

            plot = parallelCoordinatePlot;

            // Add trigger to listen for changes affecting dialog controls.
            EventManager.AddEventHandler(UpdateControls,
                Trigger.CreateCompositeTrigger(new Trigger[] {
                        Elteno.Dxp.Framework.DocumentModel.Trigger.CreatePropertyTrigger(plot.Columns, new PropertyName[] {
                                Elteno.Dxp.Application.Visuals.ParallelCoordinatePlotColumnCollection.PropertyNames.Items,
                            }),
                        Elteno.Dxp.Framework.DocumentModel.Trigger.CreateMutablePropertyTrigger<Elteno.Dxp.Data.DataTable>(plot.Data, Elteno.Dxp.Application.Visuals.VisualizationData.PropertyNames.DataTableReference,
                            delegate(Elteno.Dxp.Data.DataTable dataTable) {
                                return Elteno.Dxp.Framework.DocumentModel.Trigger.CreateCompositeTrigger(
                                    Elteno.Dxp.Framework.DocumentModel.Trigger.CreateSubTreeTrigger(dataTable.Columns, typeof(Elteno.Dxp.Data.DataColumn), new PropertyName[] {
                                            Elteno.Dxp.Data.DataColumn.PropertyNames.Name,
                                        }),
                                    Elteno.Dxp.Framework.DocumentModel.Trigger.CreatePropertyTrigger(dataTable.Columns, new PropertyName[] {
                                            Elteno.Dxp.Data.DataColumnCollection.PropertyNames.Items,
                                        }));
                            })
                    }
                ));

            UpdateControls();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
		protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                    components = null;
                }
                this.plot = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Updates the dialog based on the document and its state.
        /// </summary>
        protected override void OnUpdateControls()
        {
            UpdateAvailableColumns();
            this.selectColumns.Enabled = plot.Data.DataTableReference != null;
        }

        private void UpdateAvailableColumns()
        {
            if (plot != null)
            {
                Elteno.Dxp.Data.DataTable dataTable = plot.Data.DataTableReference;

                if (suppressUpdateFlag == false && dataTable != null)
                {
                    selectColumns.Init(dataTable, PlotExpressions, false, true, plot.IsAggregationEnabled(), false,
                        true, true, Elteno.Dxp.Application.Visuals.SelectColumns.SelectColumnsAdapter.AggregationTypeSupport.Specific, true);
                }
            }
        }

        private Elteno.Dxp.Data.Expressions.PlotExpressionParsed PlotExpressions
        {
            get
            {
                Elteno.Dxp.Data.Expressions.PlotExpressionParsed plotExpressionsParsed = Elteno.Dxp.Data.Expressions.PlotExpressionParsed.EmptyContinuous;

                foreach (Elteno.Dxp.Application.Visuals.ParallelCoordinatePlotColumn column in plot.Columns)
                {
                    plotExpressionsParsed = plotExpressionsParsed.Add(column.PlotExpressionParsed);
                }
                return plotExpressionsParsed;
            }
        }

        void selectColumns_ExpressionsChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;

            plot.Columns.Transactions.ExecuteTransaction(delegate()
                {
                    Elteno.Dxp.Application.Visuals.ParallelCoordinatePlotColumn activeColumn = plot.Columns.ActivePlotColumnReference;
                    string activeColumnName = string.Empty;
                    if (activeColumn != null)
                    {
                        activeColumnName = activeColumn.InternalExpression.FirstColumnNameQualified.Name;
                    }

                    plot.Columns.Clear();
                    foreach (Elteno.Dxp.Data.Expressions.AxisExpressionParsed axisExpressionParsed in selectColumns.Expressions.AxisExpressions)
                    {
                        Elteno.Dxp.Application.Visuals.ParallelCoordinatePlotColumn column = new Elteno.Dxp.Application.Visuals.ParallelCoordinatePlotColumn(axisExpressionParsed);
                        plot.Columns.Add(column);
                        Elteno.Dxp.Application.Visuals.PlotHeuristics.ChangeColumnExpression(column, axisExpressionParsed);
                        if (axisExpressionParsed.FirstColumnNameQualified.Name == activeColumnName)
                        {
                            plot.Columns.ActivePlotColumnReference = column;
                        }
                    }
                });

            this.UpdateAvailableColumns();
        }

        void selectColumns_ExpressionsAdded(object sender, SelectColumnsControl.ExpressionListEventArgs e)
        {
            if (IsUpdating)
                return;

            using (new SupressUpdate(this))
            {
                plot.Columns.Transactions.ExecuteTransaction(delegate()
                    {
                        foreach (Elteno.Dxp.Data.Expressions.AxisExpressionParsed axisExpressionParsed in e.Expressions.AxisExpressions)
                        {
                            Elteno.Dxp.Application.Visuals.ParallelCoordinatePlotColumn column = new Elteno.Dxp.Application.Visuals.ParallelCoordinatePlotColumn(axisExpressionParsed);
                            plot.Columns.Add(column);
                            Elteno.Dxp.Application.Visuals.PlotHeuristics.ChangeColumnExpression(column, axisExpressionParsed);
                        }
                    });
            }
        }

        void selectColumns_ExpressionsAllRemoved(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;

            using (new SupressUpdate(this))
            {
                plot.Columns.Transactions.ExecuteTransaction(delegate()
                    {
                        plot.Columns.Clear();
                    });
            }
        }

        void selectColumns_ExpressionsMovedDown(object sender, SelectColumnsControl.IndexListEventArgs e)
        {
            if (IsUpdating)
                return;

            using (new SupressUpdate(this))
            {
                plot.Columns.Transactions.ExecuteTransaction(delegate()
                    {
                        plot.Columns.MoveDown(e.Indices);
                    });
            }
        }

        void selectColumns_ExpressionsMovedUp(object sender, SelectColumnsControl.IndexListEventArgs e)
        {
            if (IsUpdating)
                return;

            using (new SupressUpdate(this))
            {
                plot.Columns.Transactions.ExecuteTransaction(delegate()
                    {
                        plot.Columns.MoveUp(e.Indices);
                    });
            }
        }

        void selectColumns_ExpressionsRemoved(object sender, SelectColumnsControl.IndexListEventArgs e)
        {
            if (IsUpdating)
                return;

            using (new SupressUpdate(this))
            {
                plot.Columns.Transactions.ExecuteTransaction(delegate()
                    {
                        plot.Columns.RemoveSubset(e.Indices);
                    });
            }
        }

        class SupressUpdate : IDisposable
        {
            ParallelCoordinatePlotColumnsPropertyPage page;
            bool previousSuppressValue;

            public SupressUpdate(ParallelCoordinatePlotColumnsPropertyPage page)
            {
                this.page = page;
                previousSuppressValue = this.page.suppressUpdateFlag;
                this.page.suppressUpdateFlag = true;
            }

            public void Dispose()
            {
                page.suppressUpdateFlag = previousSuppressValue;
            }
        }

        void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ParallelCoordinatePlotColumnsPropertyPage));
            selectColumns = new Elteno.Dxp.Forms.Visuals.SelectColumnsControl();
            this.SuspendLayout();
            // 
            // selectColumns
            // 
            resources.ApplyResources(selectColumns, "selectColumns");
            this.selectColumns.MinimumSize = new System.Drawing.Size(350, 280);
            this.selectColumns.Name = "selectColumns";
            this.selectColumns.ShowDateParts = false;
            this.selectColumns.ShowHierarchies = false;
            this.selectColumns.ShowMoveUpDown = true;
            this.selectColumns.UseFilter = true;
            this.selectColumns.ExpressionsMovedDown += new System.EventHandler<SelectColumnsControl.IndexListEventArgs>(this.selectColumns_ExpressionsMovedDown);
            this.selectColumns.ExpressionsChanged += new System.EventHandler<SelectColumnsControl.UseHeuristicsEventArgs>(this.selectColumns_ExpressionsChanged);
            this.selectColumns.ExpressionsAdded += new System.EventHandler<SelectColumnsControl.ExpressionListEventArgs>(this.selectColumns_ExpressionsAdded);
            this.selectColumns.ExpressionsMovedUp += new System.EventHandler<SelectColumnsControl.IndexListEventArgs>(this.selectColumns_ExpressionsMovedUp);
            this.selectColumns.ExpressionsRemoved += new System.EventHandler<SelectColumnsControl.IndexListEventArgs>(this.selectColumns_ExpressionsRemoved);
            this.selectColumns.ExpressionsAllRemoved += new System.EventHandler(this.selectColumns_ExpressionsAllRemoved);
            // 
            // ParallelCoordinatePlotColumnsPropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.selectColumns);
            this.MinimumSize = new System.Drawing.Size(350, 280);
            this.Name = "ParallelCoordinatePlotColumnsPropertyPage";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #region Controls

        private System.ComponentModel.IContainer components;
        private SelectColumnsControl selectColumns;

        #endregion

    }
}
