using System;
using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using System.ComponentModel;
using System.Drawing;

namespace Elteno.Dxp.Forms.Data.Import
{
    /// <summary>
    /// Control containing preview tables for PreviewTable (Data), ViewResultProperties and Columns. Will fetch data from a specified <see cref="CxxViewResult"/>, a <see cref="DataPropertyRegistry"/> and a <see cref="IServiceProvider"/>.
    /// <remarks><para><b>NOTE:</b> This class is not officially part of the supported API at this time and may or may not see API changes going forward. Use at own risk!</para></remarks>
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class TabbedReaderPreview : UserControl
    {
        private IDataPropertyRegistry propertyRegistry;
        private bool initialized;
        private bool singleTabMode;
        private ReaderPreviewGridControl tab1table;
        private ReaderPreviewGridControl tab2table;
        private ReaderPreviewGridControl tab3table;
        private IServiceProvider serviceProvider;
        private IContainer components;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private TabPage tabPage3;

        /// <summary>
        /// Constructs a <see cref="TabbedReaderPreview"/> object
        /// <remarks>This constructor requires a successive call to <see cref="SetServiceProvider"/> and <see cref="SetData(Elteno.Dxp.Data.Persistence.CxxViewResult)"/> in order to populate the view properly.</remarks>
        /// </summary>
        public TabbedReaderPreview()
        {
            InitializeComponent();
            // Defaults used when the control is built by the designer; the other constructor takes
            // the row limit from its caller.
            MaxRows = 100;
            ColumnWidth = 100;
        }

        /// <summary>
        /// Constructs the preview control without the need for further method calls to populate the table cells.
        /// </summary>
        public TabbedReaderPreview(CxxViewResult view, ulong maxRows, DataPropertyRegistry propertyRegistry, IServiceProvider serviceProvider)
        {
            InitializeComponent();
            MaxRows = maxRows;
            ColumnWidth = 100;
            this.propertyRegistry = propertyRegistry;
            this.serviceProvider = serviceProvider;
            // Populates all tabs right away, so single tab mode can no longer be applied to a
            // control built this way.
            SetData(view);
        }

        /// <summary>
        /// Get or set the maximum number of rows to preview. Depending on the input, reading the preview data from certain data formats can be slow. If so, this property can be used to limit the number of rows to
        /// preview to speed up the responsiveness of the data preview.
        /// </summary>
        public ulong MaxRows { get; set; }

        /// <summary>
        /// Gets or sets the column width.
        /// </summary>
        /// <value>The width of the column.</value>
        public int ColumnWidth { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether data type header text will be disable or not
        /// </summary>
        public bool DisableDataTypeHeader { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the header text will always be alignend at the near edge
        /// </summary>
        public bool HeaderAlignmentAlwaysNear { get; set; }

        /// <summary>
        /// Configures how the control will show its tabs.  This method must be called
        /// before providing any data to the control, because only a single table is
        /// shown when this feature is enabled.
        /// </summary>
        /// <param name="tabText">The label on the tab that will be used.</param>
        public void SetSingleTabMode(string tabText)
        {
            // Removes the two property tabs from the tab control without disposing them, and sets
            // the flag that SetData reads to skip building their tables.
            tabPage1.Text = tabText;
            tabControl1.TabPages.Remove(tabPage2);
            tabControl1.TabPages.Remove(tabPage3);
            singleTabMode = true;
        }

        /// <summary>
        /// Assigns a <see cref="IServiceProvider"/>
        /// </summary>
        public void SetServiceProvider(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
            // The registry is taken from the provider, replacing any registry set earlier, so this
            // call must come before SetData or the property tabs get a null registry.
            propertyRegistry = serviceProvider.GetService<IDataPropertyRegistry>();
        }


        /// <summary>
        /// Assign data to all tabs of the preview control. Can be called repeatedly after the control has been initialized.
        /// </summary>
        public void SetData(CxxViewResult view)
        {
            // The data tab is always built; the result and column property maps are only built
            // when all three tabs are shown, so in single tab mode the property registry is never
            // consulted.
            CxxViewResultTableCellMap dataValues = CxxViewResultTableCellMap.CreateValues(view, new TableCellMapStyling(), DisableDataTypeHeader);
            CxxViewResultTableCellMap viewResultValues = null;
            CxxViewResultTableCellMap columnValues = null;
            if (!singleTabMode)
            {
                viewResultValues = CxxViewResultTableCellMap.CreateResultProperties(view, propertyRegistry);
                columnValues = CxxViewResultTableCellMap.CreateColumnProperties(view, propertyRegistry);
            }
            // The first call creates the grid controls and later calls only swap their cell maps,
            // so ColumnWidth and HeaderAlignmentAlwaysNear take effect only if set before the
            // first call.
            if (initialized)
            {
                tab1table.UpdateCellMap(dataValues);
                if (!singleTabMode)
                {
                    tab2table.UpdateCellMap(viewResultValues);
                    tab3table.UpdateCellMap(columnValues);
                }
            }
            else
            {
                // Single tab mode must already be set here: if it is switched on after this point,
                // tab2table and tab3table stay null while initialized is true, and the property
                // tabs are never filled.
                tab1table = CreateGridControlInTabPage(tabPage1, dataValues);
                if (!singleTabMode)
                {
                    tab2table = CreateGridControlInTabPage(tabPage2, viewResultValues);
                    tab3table = CreateGridControlInTabPage(tabPage3, columnValues);
                }
                initialized = true;
            }
        }

        /// <summary>
        /// Gets or sets the anchor. The value is only stored and is not applied to the layout.
        /// </summary>
        public override AnchorStyles Anchor { get; set; }

        /// <summary>
        /// Builds a grid that fills the tab page and adds it to the page's controls, so the grid is
        /// disposed together with the page.
        /// </summary>
        private ReaderPreviewGridControl CreateGridControlInTabPage(TabPage tabPage, CxxViewResultTableCellMap cellMap)
        {
            var gridControl = new ReaderPreviewGridControl(new ReaderPreviewGridView(cellMap, serviceProvider, ColumnWidth, HeaderAlignmentAlwaysNear, false))
                                  {
                                      Dock = DockStyle.Fill,
                                      BorderStyle = BorderStyle.None,
                                      BackColor = SystemColors.ControlLightLight,
                                      Width = tabPage.ClientSize.Width,
                                      Height = tabPage.ClientSize.Height
                                  };
            tabPage.Controls.Add(gridControl);
            return gridControl;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; the grid controls are released through
            // the tab pages that hold them.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TabbedReaderPreview));
            tabControl1 = new TabControl();
            tabPage1 = new TabPage();
            tabPage2 = new TabPage();
            tabPage3 = new TabPage();
            tabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            resources.ApplyResources(tabControl1, "tabControl1");
            tabControl1.Controls.Add(tabPage1);
            tabControl1.Controls.Add(tabPage2);
            tabControl1.Controls.Add(tabPage3);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            // 
            // tabPage1
            // 
            resources.ApplyResources(tabPage1, "tabPage1");
            tabPage1.Name = "tabPage1";
            tabPage1.UseVisualStyleBackColor = true;
            // 
            // tabPage2
            // 
            resources.ApplyResources(tabPage2, "tabPage2");
            tabPage2.Name = "tabPage2";
            tabPage2.UseVisualStyleBackColor = true;
            // 
            // tabPage3
            // 
            resources.ApplyResources(tabPage3, "tabPage3");
            tabPage3.Name = "tabPage3";
            tabPage3.UseVisualStyleBackColor = true;
            // 
            // TabbedReaderPreview
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(tabControl1);
            this.Name = "TabbedReaderPreview";
            tabControl1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
