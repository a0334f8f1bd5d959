/*
 * Hosts the dialog where users pick source tables and build virtual join views over them, with the
 * views' columns, hierarchies, primary keys, data types and prompted parameters. The public
 * constructor first runs the private one, which sets up controls, fonts, bitmaps and busy
 * indicators. It then binds the model, shares one image list between both tree views and selects
 * the model's current view. Loading source information is deferred to OnLoad, and closing the form
 * cancels both token sources so background work stops. Column and hierarchy list items carry
 * VirtualColumnTag objects that tie each row back to its view builder, relation path and origin
 * name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Components;
using Utilities = Elteno.Dxp.Internal.Utilities;

// ReSharper disable StringLiteralTypo

namespace Elteno.Dxp.Forms.Data.Access
{
    [DoNotUseOutsideAssembly]
    partial class TabularVirtualJoinViewsDialog2 : Form
    {
        #region Image Indexes

        private const int MaxBatchAddViews = 500;

        private const int MaxRelatedColumnsToAdd = 1000;

        // Match image indexes with index of image in the image list initialized in constructor
        private const int GroupImageIndex = 0;

        private const int TableImageIndex = 1;

        private const int CustomQueryImageIndex = 2;

        private const int RelatedTableImageIndex = 3;

        private const int RelatedCustomQueryImageIndex = 4;

        private const int TableWithCustomDefinitionImageIndex = 5;

        private const int ColumnImageIndex = 6;

        private const int HierarchyImageIndex = 7;

        /// <summary>
        /// Sub-item positions of the icon and data-type columns in the columns list, read from the
        /// column headers in the private constructor so sub-item arrays can be filled by position.
        /// </summary>
        private readonly int columnIconsColumnIndex;
        private readonly int columnTypesColumnIndex;

        #endregion

        private readonly Elteno.Dxp.Data.Access.Modeling.VirtualJoinViewsModel model;

        private readonly SourceTablesTreeViewModel sourceTablesTreeViewModel;

        private readonly Font regularFont;
        private readonly Font boldFont;
        private readonly Font italicFont;
        private readonly Color missingColor;

        private readonly Bitmap primaryKeyBitmapEnabled;
        private readonly Bitmap primaryKeyBitmapBroken;
        private readonly Bitmap promptDefinedBitmap;
        private readonly Bitmap promptDefinedRemovedBitmap;

        /// <summary>
        /// Read once from the license manager at construction and kept for the dialog's lifetime.
        /// </summary>
        private readonly bool hasCustomQueryLicense;

        private int sourceTablesBusyCount;
        private int viewsBusyCount;
        private bool isPopulatingColumnList;
        /// <summary>
        /// Part of IsEditSingleViewMode: while this is false, a ReplaceSelectedTable destination
        /// with a selected view keeps the dialog in single-view mode.
        /// </summary>
        private bool isUnlockedEditMode;
        private KeyedCollection<string, TableIdentifier> tableIdentifiers;
        /// <summary>
        /// Null until assigned; the Capabilities and Typecasts properties test it to choose between
        /// the adapter defaults and cached values.
        /// </summary>
        private ConsolidatedAdapterCapabilities capabilities;
        /// <summary>
        /// Lazily cached by Typecasts, and only once capabilities is non-null.
        /// </summary>
        private TypecastCapabilities typecasts;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Button helpButton;
        private System.Windows.Forms.Label errorMessageLabel;
        private System.Windows.Forms.Panel sourceTablesPanel;
        private System.Windows.Forms.Panel addRemoveTablesPanel;
        private System.Windows.Forms.Panel virtualTablesPanel;
        private System.Windows.Forms.Panel columnsPanel;
        private System.Windows.Forms.Button addTablesButton;
        private System.Windows.Forms.Button removeTablesButton;
        private System.Windows.Forms.Label sourceTablesListLabel;
        private System.Windows.Forms.TextBox sourceTablesSearchTextBox;
        private VirtualTreeView sourceTablesTreeView;
        private System.Windows.Forms.Label viewsListLabel;
        private System.Windows.Forms.ToolStrip viewsToolStrip;
        private System.Windows.Forms.ToolStripDropDownButton RelationsToolStripDropDownButton;
        private System.Windows.Forms.ToolStripMenuItem NewRelationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem EditRelationToolStripMenuItem;
        private System.Windows.Forms.ToolStripDropDownButton CustomQueryToolStripDropDownButton;
        private System.Windows.Forms.ToolStripMenuItem NewCustomQueryToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem EditCustomQueryToolStripMenuItem;
        private ListViewNoHScrollbar columnsListView;
        private System.Windows.Forms.ColumnHeader columnNameColumnHeader;
        private System.Windows.Forms.Label columnsListLabel;
        private DxpHelpProvider helpProvider;
        private BusyIndicator sourceTablesBusyIndicator;
        private BusyIndicator viewsBusyIndicator;
        private System.Windows.Forms.ContextMenuStrip viewsContextMenu;
        private System.Windows.Forms.ToolStripMenuItem AddRelatedTablesMenuItem;
        private System.Windows.Forms.ToolStripMenuItem AddAllRelatedTablesMenuItem;
        private CustomizedTreeView virtualTablesTreeView;
        private System.Windows.Forms.ToolStripMenuItem ModeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem AllToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem InDatabaseToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ImportToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem RemoveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem DuplicateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem EditTableToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator RelatedTablesSeparator;
        private System.Windows.Forms.ToolStripSeparator ModeSeparator;
        private System.Windows.Forms.ContextMenuStrip columnsContextMenu;
        private System.Windows.Forms.ToolStripMenuItem SelectAllColumnsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem DeselectAllColumnsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem PreviewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem NewRelationMenuItem;
        private System.Windows.Forms.ToolStripMenuItem EditRelationMenuItem;
        private System.Windows.Forms.ToolStrip columnsToolStrip;
        private System.Windows.Forms.ToolStripDropDownButton primaryKeyToolStripDropDownButton;
        private System.Windows.Forms.ToolStripMenuItem setPrimaryKeyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem removePrimaryKeyToolStripMenuItem;
        private System.Windows.Forms.ColumnHeader columnIconColumnHeader;
        private ToolTipWithProvider columnsToolTip;

        private System.Windows.Forms.ToolStripMenuItem AddRelatedTablesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem AddAllRelatedTablesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem SetPrimaryKeyMenuItem;
        private System.Windows.Forms.ToolStripMenuItem RemovePrimaryKeyMenuItem;
        private ToolTipWithProvider virtualTablesToolTip;
        private System.Windows.Forms.ToolStripMenuItem EditUserDefinedSchemaToolStripMenuItem;
        private System.Windows.Forms.Panel parametersPanel;
        private ListViewNoHScrollbar parametersListView;
        private System.Windows.Forms.ColumnHeader parameterNameColumnHeader;
        private System.Windows.Forms.ToolStripButton definePromptingButton;
        private System.Windows.Forms.ColumnHeader parameterIconColumnHeader;
        private ToolTipWithProvider parametersToolTip;
        private System.Windows.Forms.Button unlockEditButton;
        private System.Windows.Forms.ToolTip editAllViewsToolTip;
        private System.Windows.Forms.PictureBox unlockEditIcon;
        private System.Windows.Forms.FlowLayoutPanel leftFooterPanel;
        private System.Windows.Forms.ToolStripMenuItem RepairToolStripMenuItem;
        private Button editDataSourceButton;
        private TableLayoutPanel sourceTableLayoutPanel;
        private ColumnHeader columnTypeColumnHeader;
        private ToolStripMenuItem RenameToolStripMenuItem;
        private ToolStripSeparator ColumnsContextMenuToolStripSeparator;
        private ToolStripMenuItem DataTypeToolStripMenuItem;
        private ContextMenuStrip dataTypeContextMenu;

        // ReSharper disable once ConvertToPrimaryConstructor
        public TabularVirtualJoinViewsDialog2(Elteno.Dxp.Data.Access.Modeling.VirtualJoinViewsModel virtualJoinViewsModel)
            : this()
        {
            // The backwards-compatibility pass runs on the model before any tree or list is built
            // from it, so later steps read the adjusted model.
            model = virtualJoinViewsModel;
            model.HandleBackwardsCompatibility();

            // The image list is owned by components, so it is disposed with the form. The order of
            // the Add calls below gives each image the index its constant refers to.
            var imgList = new ImageList(components);
            imgList.Images.Add(Properties.Resources.VirtualJoinViewGroup);
            imgList.Images.Add(Properties.Resources.VirtualJoinViewTable);
            imgList.Images.Add(Properties.Resources.VirtualJoinViewCustomQuery);
            imgList.Images.Add(Properties.Resources.VirtualJoinViewTableRelated);
            imgList.Images.Add(Properties.Resources.VirtualJoinViewCustomQueryRelated);
            imgList.Images.Add(Properties.Resources.VirtualJoinViewStoredProcedure);
            imgList.Images.Add(Properties.Resources.VirtualJoinViewColumn);
            imgList.Images.Add(Properties.Resources.VirtualJoinViewHierarchy);

            // Initialize the list of tables.
            sourceTablesTreeViewModel = new SourceTablesTreeViewModel();
            // Changes to the set of checked source tables recalculate which buttons are enabled.
            sourceTablesTreeView.Model = sourceTablesTreeViewModel;
            sourceTablesTreeViewModel.SelectedTablesChanged += (sender, args) => UpdateButtonStates();

            sourceTablesTreeView.ImageList = imgList;

            // Relies on boldFont having been created in the private constructor, which runs first
            // through this().
            virtualTablesTreeView.Font = boldFont;
            // Only top-level nodes, the views themselves, get an expand glyph. Nodes for related
            // tables stay flat.
            virtualTablesTreeView.ShouldNodeBeExpandable = n => n.Parent == null;
            virtualTablesTreeView.AfterSelect += delegate
            {
                UpdateButtonStates();
            };
            virtualTablesTreeView.ImageList = imgList;
            virtualTablesTreeView.ShowIcons = true;

            // The license manager is looked up through the model's execution context, so the model
            // must be assigned before this line.
            var libManager = model.ExecutionContext.GetService<Elteno.Dxp.Framework.License.LicenseManager>();
            hasCustomQueryLicense = libManager.IsEnabled(LicensedFeatures.CustomQuery);

            BuildVirtualTreeView();

            // When the data source cannot be edited, the second row of the source-table layout is
            // collapsed to zero height, which hides its contents without removing the control.
            if (!SupportsEditDataSource)
            {
                sourceTableLayoutPanel.RowStyles[1].SizeType = SizeType.Absolute;
                sourceTableLayoutPanel.RowStyles[1].Height = 0;
            }

            // With a selected view, selecting its tree node drives the follow-up updates.
            // Otherwise, button states and an empty parameter list are set here directly.
            if (model.SelectedView != null)
            {
                SelectVirtualTableById((Guid)model.SelectedView);
            }
            else
            {
                UpdateButtonStates();
                UpdateParametersList(null, Array.Empty<MutableDataTableNamedParameter>());
            }

            sourceTablesTreeView.Focus();
        }

        /// <summary>
        /// Cancelled in OnClosing and disposed in Dispose. It is readonly, so one source serves the
        /// whole dialog.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Starts empty, meaning no search text has been applied yet.
        /// </summary>
        private string currentSearchExpression = string.Empty;
        /// <summary>
        /// Not readonly, so it can be replaced. Whichever instance is current when the form closes
        /// is the one cancelled and disposed.
        /// </summary>
        private CancellationTokenSource searchCancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Starts at -1, below any valid row index.
        /// </summary>
        private int activeDataTypeRowIndex = -1;
        
        /// <summary>
        /// Pixel width of each data type's name in the columns list font, measured once per type.
        /// </summary>
        private readonly IDictionary<DataValueType, int> dataTypeTextWidths;

        private TabularVirtualJoinViewsDialog2()
        {
            // Designer setup must run first, because every following line reads controls it
            // creates.
            InitializeComponent();

            unlockEditIcon.Image = Elteno.Dxp.Forms.SharedComponents.Properties.Resources.Information_16x16;

            sourceTablesTreeView.DisplayTooltips = true;
            // Header indexes are captured here, after InitializeComponent, and used later to place
            // sub-items.
            columnTypesColumnIndex = columnTypeColumnHeader.Index;
            columnIconsColumnIndex = columnIconColumnHeader.Index;

            dataTypeTextWidths = DataValueType.AllTypes.ToDictionary(
                t => t,
                t => TextRenderer.MeasureText(t.TypeName, columnsListView.Font).Width);

            // The type column is sized to the widest measured type name. For example, names
            // measuring 40, 55 and 72 pixels give a width of 72.
            columnTypeColumnHeader.Width = dataTypeTextWidths.Max(t => t.Value);

            viewsToolStrip.Renderer = new DialogToolStripRenderer();
            columnsToolStrip.Renderer = new DialogToolStripRenderer();

            // regularFont is the tree view's own font and is not disposed in Dispose. boldFont and
            // italicFont are created here, so the dialog disposes them.
            regularFont = virtualTablesTreeView.Font;
            boldFont = new Font(regularFont, FontStyle.Bold);
            italicFont = new Font(regularFont, FontStyle.Italic);
            missingColor = Color.Red;

            primaryKeyBitmapEnabled = Properties.Resources.PrimaryKey;
            primaryKeyBitmapBroken = Properties.Resources.PrimaryKeyBroken;
            promptDefinedBitmap = Properties.Resources.PromptDefined;
            promptDefinedRemovedBitmap = Properties.Resources.PromptDefinedRemoved;

            sourceTablesBusyIndicator.InternalInitialize(sourceTablesTreeView, null, null);
            sourceTablesBusyIndicator.DelayMilliseconds = MaxRelatedColumnsToAdd;

            viewsBusyIndicator.InternalInitialize(virtualTablesTreeView, null, null);
            viewsBusyIndicator.DelayMilliseconds = MaxRelatedColumnsToAdd;

            // The search box starts disabled. The leave handler is invoked directly with null
            // sender and arguments, so that handler must not depend on them.
            sourceTablesSearchTextBox.Enabled = false;
            SearchTextBoxLeave(null, null);
        }

        /// <summary>
        /// If the field is null, a new instance is built from the adapter's capabilities with empty
        /// connection capabilities on every access. Nothing is stored.
        /// </summary>
        private ConsolidatedAdapterCapabilities Capabilities => capabilities ?? new ConsolidatedAdapterCapabilities(model.DataSource.DataSourceLink.DataAdapter.Capabilities, DataAdapterConnectionCapabilities.Empty);

        /// <summary>
        /// Tests the field rather than the property. While capabilities is null, a freshly built
        /// TypecastCapabilities is returned on each call and the cache stays empty. Once it is set,
        /// the first call stores Capabilities.TypecastCapabilities in typecasts.
        /// </summary>
        private TypecastCapabilities Typecasts =>
            capabilities == null ?
                new TypecastCapabilitiesBuilder().Build() :
                typecasts ?? (typecasts = Capabilities.TypecastCapabilities);
        
        /// <summary>
        /// True only when all three hold: the destination replaces the selected table, a view is
        /// selected, and edit mode has not been unlocked.
        /// </summary>
        private bool IsEditSingleViewMode => model.Destination == DataDestination.ReplaceSelectedTable && model.SelectedView != null &&
                                             !isUnlockedEditMode;

        /// <summary>
        /// Editing the data source requires that it is not a library item and that the model lists
        /// no read-only views.
        /// </summary>
        private bool SupportsEditDataSource => model.DataSource.LibraryItem == null && !model.ReadOnlyViews.Any();

        private bool CanEditDataSource => !IsEditSingleViewMode && SupportsEditDataSource;

        /// <summary>
        /// A column's type can change only in a writable view and only when the typecast set is not
        /// empty.
        /// </summary>
        private bool SupportsChangeDataType(Guid viewId) => !IsReadOnly(viewId) && !Typecasts.IsEmpty;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Components may be null if disposal happens before InitializeComponent assigned
                // it, hence the null-conditional call.
                components?.Dispose();
                boldFont.Dispose();
                italicFont.Dispose();
                cancellationTokenSource.Dispose();
                searchCancellationTokenSource.Dispose();

                primaryKeyBitmapEnabled.Dispose();
                primaryKeyBitmapBroken.Dispose();
                promptDefinedBitmap.Dispose();
                promptDefinedRemovedBitmap.Dispose();
            }

            base.Dispose(disposing);
        }

        protected override void OnLoad(EventArgs eventArgs)
        {
            base.OnLoad(eventArgs);
            LoadSourceInfo();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Work is cancelled only when the close actually goes ahead. If a handler in
            // base.OnClosing sets Cancel, searches and loads keep running.
            if (!e.Cancel)
            {
                cancellationTokenSource.Cancel();
                searchCancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Returns false when the node is null, its tag is not a VirtualTableTag, or the tag has no
        /// base schema. In the last case, tag is still set while schema is null, so callers must
        /// check the return value rather than tag.
        /// </summary>
        private static bool TryGetViewTagAndSchema(TreeNode node,
            out VirtualTableTag tag, out DataTableSchema schema)
        {
            if (node == null)
            {
                tag = null;
                schema = null;
                return false;
            }

            tag = node.Tag as VirtualTableTag;
            if (tag == null || tag.BaseTableSchema == null)
            {
                schema = null;
                return false;
            }

            schema = tag.BaseTableSchema;
            return true;
        }


        private static void UpdateVirtualTableTooltip(TreeNode node)
        {
            // The direct cast requires the node to carry a VirtualTableTag. When the base schema
            // is null, the existing tooltip is left unchanged.
            var tag = (VirtualTableTag)node.Tag;
            var schema = tag.BaseTableSchema;
            if (schema != null)
            {
                if (schema.IsCustomQuery)
                {
                    node.ToolTipText = Utilities.Localization.Format(Properties.Resources.EditVirtualJoinViewsDialog2_VirtualTableCustomQueryTooltip, schema.DisplayName);
                }
                else
                {
                    // The group prefix includes its dot only when a group exists. Group "Sales"
                    // and table "Orders" give "Sales.Orders", and an empty group gives "Orders".
                    var group = string.IsNullOrEmpty(schema.Group) ? string.Empty : Utilities.Localization.FormatInvariant("{0}.", schema.Group);
                    var tableName = Utilities.Localization.FormatInvariant("{0}{1}", group, schema.TableDisplayName);
                    if (tag.IsRootNode)
                    {
                        node.ToolTipText = Utilities.Localization.Format(Properties.Resources.EditVirtualJoinViewsDialog_VirtualTableTooltip,
                            tag.VirtualJoinViewBuilder.Name, tableName);
                    }
                    else
                    {
                        // Single requires exactly one relation path on the tag. Its relation names
                        // are joined with slashes, for example "Customer/Orders".
                        node.ToolTipText = Utilities.Localization.Format(Properties.Resources.EditVirtualJoinViewsDialog_VirtualTableRelationTooltip,
                            tableName, string.Join("/", tag.RelationPaths.Single().RelationNames));
                    }
                }
            }
        }

        private ListViewItem CreateColumnListItem(VirtualTableTag tableTag, MutableDataColumnSchema column, DataSchema extendedSchema)
        {
            // Renamed columns keep their database name in the origin attribute. Without that
            // attribute, the column's own name is used for every lookup below.
            if (!column.Attributes.TryGetValue("VirtualJoinView.OriginColumn", out string externalName))
            {
                externalName = column.Name;
            }

            var primaryKeyStatus = GetPrimaryKeyStatus(tableTag.VirtualJoinViewBuilder, column.RelationPath, externalName, extendedSchema);
            var isChecked = tableTag.VirtualJoinViewBuilder.IsColumnVisible(column);

            MutablePromptDefinition promptDefinition;
            DataTableSchema tableSchema;

            // A column reached through relations is looked up in the left table of the last
            // relation on its path. A column with an empty path comes from the view's base table.
            if (column.RelationPath.Any())
            {
                tableSchema = extendedSchema.Relations[column.RelationPath.Last()].LeftTable;
            }
            else
            {
                tableSchema = tableTag.BaseTableSchema;
            }
            // The indexer is keyed by the origin name, not the display name. The column's current
            // type is then compared with this schema's type to report a changed default.
            var columnSchema = tableSchema.Columns[externalName];

            var tooltipLines = new List<string> { column.DisplayName };

            // The database name line is added only when the display name differs from it, which
            // keeps tooltips for unrenamed columns short.
            if (column.DisplayName != externalName)
            {
                tooltipLines.Add(Utilities.Localization.Format(Properties.Resources.VjvColumnToolTipNameInDatabase, externalName));
            }
            tooltipLines.Add(Utilities.Localization.Format(Properties.Resources.VjvColumnToolTipDataType, column.ValueType));

            if (column.ValueType != columnSchema.ValueType)
            {
                tooltipLines.Add(Utilities.Localization.Format(Properties.Resources.VjvColumnToolTipDefaultDataType, columnSchema.ValueType));
            }

            if (columnSchema.TryGetExternalTypeInfo(out var extTypeInfo))
            {
                tooltipLines.Add(Utilities.Localization.Format(Properties.Resources.VjvColumnToolTipDataTypeInDatabase, extTypeInfo));
            }

            if (column.RelationPath.Any())
            {
                string pathString = Utilities.Localization.Format(Properties.Resources.VjvColumnToolTipRelationPath, string.Join("/", column.RelationPath));
                tooltipLines.Add(pathString);

                // Single requires exactly one builder relation path whose names equal the column's
                // path, in order. SingleOrDefault then finds the where-type prompt for the origin
                // name, or null if there is none.
                promptDefinition = tableTag.VirtualJoinViewBuilder.RelationPaths.Single(
                    path => path.RelationNames.SequenceEqual(column.RelationPath)).PromptDefinitions.SingleOrDefault(
                    def => def.Name == externalName && def.IsWhereParameterType);
            }
            else
            {
                promptDefinition =
                    tableTag.VirtualJoinViewBuilder.PromptDefinitions.SingleOrDefault(
                        def =>
                            def.Name == externalName && def.IsWhereParameterType);
            }

            string tooltip = string.Join(Environment.NewLine, tooltipLines);

            // The array is sized to the list's column count, and the icon and type cells are
            // placed by the captured header indexes. The icon cell stays empty because its content
            // comes from the tag.
            var subItems = new string[columnsListView.Columns.Count];
            subItems[0] = column.DisplayName;
            subItems[columnIconsColumnIndex] = string.Empty;
            subItems[columnTypesColumnIndex] = column.ValueType.TypeName;

            // The tag records the origin name, primary-key status, current type and prompt, so
            // later handlers can work from the row alone without recomputing them.
            var item = new ListViewItem(subItems)
            {
                Checked = isChecked,
                Tag = new VirtualColumnTag(tableTag.VirtualJoinViewBuilder, columnSchema, column.RelationPath, externalName, false, primaryKeyStatus, column.ValueType, promptDefinition),
                ToolTipText = tooltip,
                ImageIndex = ColumnImageIndex
            };
            return item;
        }

        private static ListViewItem CreateHierarchyListItem(VirtualTableTag tableTag, MutableDataHierarchySchema hierarchy)
        {
            if (!hierarchy.Attributes.TryGetValue("VirtualJoinView.OriginColumn", out string externalName))
            {
                externalName = hierarchy.Name;
            }

            // Each hierarchy column is listed on its own indented line of the tooltip.
            var tooltipColumns = hierarchy.Columns.Select(
                c => Utilities.Localization.FormatInvariant("   {0}", c.GetDisplayName())).ToList();
            // Long hierarchies are cut to ten lines plus an ellipsis line. A hierarchy with 12
            // columns shows its first 10 and then "...".
            if (tooltipColumns.Count > 10)
            {
                tooltipColumns = tooltipColumns.Take(10).Concat(new[] { "..." }).ToList();
            }

            var tooltip = Utilities.Localization.Format(Properties.Resources.TabularVirtualJoinViewsDialog2_HierarchyListItemToolTip,
                hierarchy.DisplayName,
                externalName,
                string.Join(Environment.NewLine, tooltipColumns));

            var isChecked = tableTag.VirtualJoinViewBuilder.IsHierarchyVisible(hierarchy);


            // The tag marks the row as a hierarchy, with no column schema, no primary-key status
            // and a string value type. A single display-name cell is enough here.
            var item = new ListViewItem(hierarchy.DisplayName)
            {
                Tag = new VirtualColumnTag(tableTag.VirtualJoinViewBuilder, null, hierarchy.RelationPath, externalName, true, PrimaryKeyStatus.None, DataValueType.String, null),
                Checked = isChecked,
                ToolTipText = tooltip,
                ImageIndex = HierarchyImageIndex
            };
            return item;
        }
    }
}
