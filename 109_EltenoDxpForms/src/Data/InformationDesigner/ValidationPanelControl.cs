/*
 * A designer panel that lists validation issues grouped by model element. Initiate groups the
 * results by element id, loads the matching cached elements through the controller's cache, and
 * replaces the element collection. The grid is rebuilt in elements_ItemsChanged, which is
 * subscribed to that collection, and double-clicking a row opens its element through
 * Controller.EditNode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
    /// <summary>
    /// Both constructors share Initialize so that the designer path and the runtime path build the
    /// same fields.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ValidationPanelControl : DesignerPanelControl
    {
        /// <summary>
        /// The cached elements that have issues; the grid is rebuilt from this collection.
        /// </summary>
        private readonly CachedItemCollection<CachedModelElement> elements;
        /// <summary>
        /// Validation results keyed by element id, with one list per element and the results kept
        /// in input order.
        /// </summary>
        private readonly Dictionary<Guid, List<ValidationResult>> validationResults;
        /// <summary>
        /// The label's designer text, kept as a format string for the issue count.
        /// </summary>
        private string issuesGridLabelFormat;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel contentPanel;
        private System.Windows.Forms.DataGridView issuesGrid;
        private System.Windows.Forms.Label issuesGridLabel;
        private System.Windows.Forms.DataGridViewTextBoxColumn rowColumn;
        private System.Windows.Forms.DataGridViewImageColumn imageColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn elementColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn pathColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn descriptionColumn;

        public ValidationPanelControl(DesignerForm controller, IEnumerable<ValidationResult> validationResults)
            : base(controller)
        {
            // The readonly fields are passed as out arguments, which the language allows only from
            // a constructor, so Initialize can assign them.
            Initialize(out elements, out this.validationResults);
            Initiate(validationResults);
        }

        private ValidationPanelControl()
        {
            // Used by the designer!
            Initialize(out elements, out validationResults);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) components.Dispose();
                // Unhooks the grid rebuild before the collection is disposed.
                elements.ItemsChanged -= elements_ItemsChanged;
                ((IDisposable)elements).Dispose();
            }
            base.Dispose(disposing);
        }

        public void Initiate(IEnumerable<ValidationResult> validationResults)
        {            
            this.validationResults.Clear();
            // The distinct element ids in the order they first appear, used to ask the cache for
            // each element once.
            List<Guid> validationIds = new List<Guid>();
            foreach (ValidationResult validationResult in validationResults)
            {
                // For results on elements A, B, A this gives the id list [A, B] and the dictionary
                // A:[r1, r3], B:[r2].
                if (!this.validationResults.ContainsKey(validationResult.ElementId))
                {
                    validationIds.Add(validationResult.ElementId);
                }
                List<ValidationResult> list = null;
                if (!this.validationResults.TryGetValue(validationResult.ElementId, out list))
                {
                    list = new List<ValidationResult>();
                    this.validationResults.Add(validationResult.ElementId, list);
                }

                list.Add(validationResult);
            }

            // Starts as an empty list, so if loading fails and the exception is caught, Replace
            // empties the collection. Other exception types propagate.
            IList<CachedModelElement> newElements = new List<CachedModelElement>();
            try
            {
                newElements = Controller.Cache.GetCachedElements(validationIds);
            }
            catch (InformationModelException ex)
            {
                // A lost connection gets its own message; every other fault code is reported as a
                // recoverable failure to load the elements.
                if (ex.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
                {
                    DesignerForm.ShowConnectionLostMessage(ex);
                }
                else
                {
                    DesignerForm.ShowRecoverableExceptionMessage(ex, null, true, Forms.Properties.Resources.IsFailedToLoadElementsWithValidationErrors);
                }
            }
            elements.Replace(newElements);
        }
        
        private void Initialize(out CachedItemCollection<CachedModelElement> elements, out Dictionary<Guid, List<ValidationResult>> validationResults)
        {
            InitializeComponent();
            // Read before the label is ever reformatted; later reads of issuesGridLabel.Text would
            // return the count text instead.
            issuesGridLabelFormat = issuesGridLabel.Text;
            // The collection calls these two methods to hook the handler it supplies to each
            // item's Refreshed and PathChanged events and to unhook it.
            elements = new CachedItemCollection<CachedModelElement>(RegisterTriggersItem, DeRegisterTriggersItem);
            elements.ItemsChanged += new EventHandler(elements_ItemsChanged);
            validationResults = new Dictionary<Guid, List<ValidationResult>>();            
        }

        private static void RegisterTriggersItem(CachedModelElement item, EventHandler handler)
        {
            item.Refreshed += handler;
            item.PathChanged += handler;
        }

        private static void DeRegisterTriggersItem(CachedModelElement item, EventHandler handler)
        {
            item.Refreshed -= handler;
            item.PathChanged -= handler;
        }

        void elements_ItemsChanged(object sender, EventArgs e)
        {
            issuesGrid.SuspendLayout();

            issuesGrid.Rows.Clear();

            foreach (CachedModelElement element in elements)
            {
                // Each element in the collection must have an entry in validationResults, because
                // the indexer throws on a missing key. This holds for elements loaded from the ids
                // collected in Initiate.
                foreach (ValidationResult validationResult in validationResults[element.Id])
                {
                    // The row number is the count before the add plus one, so element A with two
                    // issues and B with one get rows 1, 2 and 3. The element column holds the
                    // element object itself.
                    issuesGrid.Rows.Add(new object[]
                                        {
                                            issuesGrid.Rows.Count + 1,
                                            element.Icon,
                                            element,
                                            element.Path,
                                            validationResult.LocalizedDescription
                                        });
                }
            }

            issuesGrid.ResumeLayout();

            // The label shows the total number of issue rows, not the number of elements.
            issuesGridLabel.Text = Localization.Format(issuesGridLabelFormat, issuesGrid.Rows.Count);
        }

        private void issuesGrid_CellDoubleClick(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
        {
            // A RowIndex of -1 means the header was clicked.
            if (e.RowIndex >= 0)
            {
                // Casts the element column's cell value back to the CachedModelElement that was
                // stored there when the row was added.
                Controller.EditNode((CachedModelElement)issuesGrid[elementColumn.Index, e.RowIndex].Value);
            }
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ValidationPanelControl));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            this.contentPanel = new System.Windows.Forms.Panel();
            this.issuesGrid = new System.Windows.Forms.DataGridView();
            this.rowColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.imageColumn = new System.Windows.Forms.DataGridViewImageColumn();
            this.elementColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pathColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.descriptionColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.issuesGridLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.generalErrorProvider)).BeginInit();
            this.contentPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.issuesGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            resources.ApplyResources(this.contentPanel, "contentPanel");
            this.contentPanel.Controls.Add(this.issuesGrid);
            this.contentPanel.Controls.Add(this.issuesGridLabel);
            this.contentPanel.Name = "contentPanel";
            // 
            // issuesGrid
            // 
            this.issuesGrid.AllowUserToAddRows = false;
            this.issuesGrid.AllowUserToDeleteRows = false;
            this.issuesGrid.AllowUserToResizeColumns = false;
            this.issuesGrid.AllowUserToResizeRows = false;
            resources.ApplyResources(this.issuesGrid, "issuesGrid");
            this.issuesGrid.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.DisplayedCellsExceptHeaders;
            this.issuesGrid.BackgroundColor = System.Drawing.SystemColors.Window;
            this.issuesGrid.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.issuesGrid.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.issuesGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.issuesGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.issuesGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.rowColumn,
            this.imageColumn,
            this.elementColumn,
            this.pathColumn,
            this.descriptionColumn});
            this.issuesGrid.MultiSelect = false;
            this.issuesGrid.Name = "issuesGrid";
            this.issuesGrid.ReadOnly = true;
            this.issuesGrid.RowHeadersVisible = false;
            this.issuesGrid.RowTemplate.Height = 16;
            this.issuesGrid.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.issuesGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.issuesGrid.StandardTab = true;
            this.issuesGrid.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.issuesGrid_CellDoubleClick);
            // 
            // rowColumn
            // 
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.TopCenter;
            this.rowColumn.DefaultCellStyle = dataGridViewCellStyle2;
            resources.ApplyResources(this.rowColumn, "rowColumn");
            this.rowColumn.Name = "rowColumn";
            this.rowColumn.ReadOnly = true;
            // 
            // imageColumn
            // 
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.TopCenter;
            dataGridViewCellStyle3.NullValue = resources.GetObject("dataGridViewCellStyle3.NullValue");
            this.imageColumn.DefaultCellStyle = dataGridViewCellStyle3;
            resources.ApplyResources(this.imageColumn, "imageColumn");
            this.imageColumn.Name = "imageColumn";
            this.imageColumn.ReadOnly = true;
            // 
            // elementColumn
            // 
            this.elementColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.TopLeft;
            this.elementColumn.DefaultCellStyle = dataGridViewCellStyle4;
            this.elementColumn.FillWeight = 20F;
            resources.ApplyResources(this.elementColumn, "elementColumn");
            this.elementColumn.Name = "elementColumn";
            this.elementColumn.ReadOnly = true;
            this.elementColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // pathColumn
            // 
            this.pathColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.TopLeft;
            this.pathColumn.DefaultCellStyle = dataGridViewCellStyle5;
            this.pathColumn.FillWeight = 20F;
            resources.ApplyResources(this.pathColumn, "pathColumn");
            this.pathColumn.Name = "pathColumn";
            this.pathColumn.ReadOnly = true;
            this.pathColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // descriptionColumn
            // 
            this.descriptionColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.TopLeft;
            dataGridViewCellStyle6.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.descriptionColumn.DefaultCellStyle = dataGridViewCellStyle6;
            this.descriptionColumn.FillWeight = 60F;
            resources.ApplyResources(this.descriptionColumn, "descriptionColumn");
            this.descriptionColumn.Name = "descriptionColumn";
            this.descriptionColumn.ReadOnly = true;
            this.descriptionColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // issuesGridLabel
            // 
            resources.ApplyResources(this.issuesGridLabel, "issuesGridLabel");
            this.issuesGridLabel.Name = "issuesGridLabel";
            // 
            // ValidationPanelControl
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.contentPanel);
            this.Name = "ValidationPanelControl";
            this.Controls.SetChildIndex(this.contentPanel, 0);
            ((System.ComponentModel.ISupportInitialize)(this.generalErrorProvider)).EndInit();
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.issuesGrid)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
