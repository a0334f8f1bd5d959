/*
 * Shows a VirtualTreeViewModel through a virtual list box that stores no items. The list asks for
 * each row on demand through ProvideVirtualItem, which reads the model's flat ViewNodes list to
 * supply indentation, the expand or collapse image, the check state and the text. Mouse and
 * keyboard input becomes model calls such as Expand, Collapse, SetChecked, CheckAll and
 * UncheckOthers. The model's Updated event runs UpdateListViewContents, which resizes the list and
 * copies the model's selection back into it. A flag stops that copy from flowing back into the
 * model through the list's selection event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Components
{
    /// <summary>
    /// A tree view control that displays the nodes of a VirtualTreeViewModel, with expandable
    /// parent nodes and optional check boxes. Leaves can be single or multi-select.
    /// </summary>
    [DataAccessApi]
    [ToolboxItem(false)]
    public sealed partial class VirtualTreeView : UserControl
    {
        /// <summary>
        /// Shared by all instances: collapsed parent rows get ExpandImage as their left image and
        /// expanded parent rows get CollapseImage.
        /// </summary>
        private static readonly Image ExpandImage =
            Resources.FilterControl_FilterHierarchyExpand;
        private static readonly Image CollapseImage =
            Resources.FilterControl_FilterHierarchyCollapse;

        private VirtualTreeViewModel model;
        /// <summary>
        /// True only while UpdateListViewContents pushes the model's selection into the list box.
        /// This keeps SelectedIndicesChanged from writing the same selection back into the model.
        /// </summary>
        private bool disableSelectedIndexNotification;
        /// <summary>
        /// True when at least one visible node has children. Only then are rows indented by level
        /// and given expand or collapse images; otherwise every row is drawn flush left.
        /// </summary>
        private bool isTreeView;
        private System.Windows.Forms.ImageList imageList;
        public event EventHandler<MouseEventArgs> ShowContextMenu;
        public event EventHandler NodeMouseDoubleClick;
        /// <summary>
        /// Indentation added per node level. With 8, a level-2 node is indented 16, plus 9 more if
        /// it is a leaf.
        /// </summary>
        private int indent = 8;

        /// <summary>
        /// Wires the list box events to this control. All row content comes from
        /// ProvideVirtualItem; nothing is added to the list box as stored items.
        /// </summary>
        public VirtualTreeView()
        {
            InitializeComponent();

            valuesListBox.SetColors(new ControlColorSet
                {
                    FrameColor = Color.FromArgb(255, 130, 135, 144),
                    DisabledTextColor = SystemColors.GrayText,
                    SelectedBackgroundColor = SystemColors.Highlight
                });
            valuesListBox.ProvideVirtualItem += ProvideVirtualItem;
            valuesListBox.LeftImageClicked += ExpandCollapseImageClicked;
            valuesListBox.CheckBoxClicked += CheckBoxClicked;
            valuesListBox.MouseClick += MouseClicked;
            valuesListBox.MouseDoubleClick += MouseDoubleClicked;
            valuesListBox.KeyDownEvent += TreeViewKeyDown;
            valuesListBox.SelectedIndicesChanged += SelectedIndicesChanged;
            valuesListBox.MouseMove += ValuesListBoxMouseMove;
        }

        public bool DisplayTooltips
        {
            get;
            set;
        }

        [DefaultValue(8)]
        public int Indent
        {
            get { return indent; }
            set { indent = value; }
        }

        public bool DrawMarkingBorder
        {
            get { return valuesListBox.DrawMarkingBorder; }
            set { valuesListBox.DrawMarkingBorder = value; }
        }

        public bool DrawMarkingOnTextOnly
        {
            get { return valuesListBox.DrawMarkingOnTextOnly; }
            set { valuesListBox.DrawMarkingOnTextOnly = value; }
        }

        /// <summary>
        /// Setting a model detaches from the old one, copies its multi-select mode to the list,
        /// refreshes the rows, and then listens for updates. Setting null only detaches: the list
        /// size is not reset, and ProvideVirtualItem then returns without filling rows.
        /// </summary>
        public VirtualTreeViewModel Model
        {
            get
            {
                return model;
            }
            set
            {
                if (model != null)
                    model.Updated -= ModelUpdated;
                model = value;
                if (model != null)
                {
                    valuesListBox.AllowMultiSelection = model.IsMultiSelect;
                    UpdateListViewContents();
                    // The handler on the previous model is removed first, so the same model set
                    // twice refreshes once per update.
                    model.Updated += ModelUpdated;
                }
            }
        }

        private void ModelUpdated(object sender, EventArgs args)
        {
            UpdateListViewContents();
        }

        /// <summary>
        /// Only a different instance triggers a repaint. Each node's ImageIndex picks its
        /// right-side image from this list.
        /// </summary>
        public System.Windows.Forms.ImageList ImageList
        {
            get
            {
                return this.imageList;
            }
            set
            {
                if (!object.ReferenceEquals(value, this.imageList))
                {
                    this.imageList = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Rows are drawn shaded while the control is disabled (see ProvideVirtualItem), so the
        /// list must repaint when Enabled changes.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);

            valuesListBox.Refresh();
        }

        /// <summary>
        /// A subscribed ShowContextMenu handler fully replaces the built-in menu. Without a
        /// handler, the built-in check menu appears only when the model has check boxes.
        /// </summary>
        private void OnShowContextMenu(MouseEventArgs e)
        {
            if (ShowContextMenu != null)
            {
                ShowContextMenu(this, e);
                return;
            }

            if (model.HasCheckBoxes)
                CreateContextMenu().Show(this, e.Location);
        }

        private void OnNodeMouseDoubleClick(EventArgs e)
        {
            if (NodeMouseDoubleClick != null)
                NodeMouseDoubleClick(this, e);
        }

        /// <summary>
        /// Rebuilds the view from the model: it recomputes isTreeView, sets the list size to the
        /// visible node count, copies the selection, and restores the previous scroll position if
        /// it still fits. Example: with top index 40 before an update, a collapse that leaves 30
        /// rows keeps whatever top index the list box chose, because 40 is not below 30.
        /// </summary>
        private void UpdateListViewContents()
        {
            isTreeView = model.ViewNodes.Any(node => node.HasChildren);
            // -1 means there is no earlier position to restore, because an empty list has no
            // meaningful TopIndex.
            int prevTopIndex = -1;
            if (valuesListBox.VirtualListSize > 0)
            {
                prevTopIndex = valuesListBox.TopIndex;
            }

            disableSelectedIndexNotification = true;
            valuesListBox.VirtualListSize = model.ViewNodes.Count;
            if (model.IsMultiSelect)
                valuesListBox.SelectedIndices = model.SelectedIndexes;
            else
                valuesListBox.SelectedIndex = model.SelectedIndex;
            disableSelectedIndexNotification = false;
            if (prevTopIndex >= 0 && prevTopIndex < valuesListBox.VirtualListSize)
            {
                valuesListBox.TopIndex = prevTopIndex;
            }

            // Makes the list request rows again through ProvideVirtualItem, so changed text, check
            // states and images appear.
            valuesListBox.InvalidateItems();
        }

        private void CheckBoxClicked(object sender, VirtualListBoxItemEventArgs e)
        {
            if (this.model == null)
            {
                return;
            }
            this.CheckUncheckItem(e.Index);
        }

        private void ExpandCollapseImageClicked(object sender, VirtualListBoxItemEventArgs e)
        {
            if (this.model == null)
            {
                return;
            }
            int index = e.Index;
            ExpandOrCollapse(index);
            e.Handled = true;
        }

        /// <summary>
        /// A right click first moves the selection to the row under the mouse, so the menu's
        /// actions apply to that row. A click on empty space gives -1, which is assigned as it is
        /// and then disables the "deselect other values" item.
        /// </summary>
        private void MouseClicked(object sender, MouseEventArgs e)
        {
            if (this.model == null)
            {
                return;
            }
            if (e.Button == MouseButtons.Right)
            {
                int indexAtMouse = valuesListBox.GetIndexAtPosition(e.Location);
                valuesListBox.SelectedIndex = indexAtMouse;
                OnShowContextMenu(e);
            }
        }

        /// <summary>
        /// Create a right-click menu to use instead of the default one.
        /// </summary>
        private ContextMenuStrip CreateContextMenu()
        {
            // The menu is added to the components container, so it is disposed together with this
            // control. The first item checks every node. The second unchecks every node except the
            // selected row and is disabled when nothing is selected.
            ContextMenuStrip cms = new ContextMenuStrip(components)
            {
                Items =
                    {
                        { Resources.FilterControlContextMenuHierarhyFilterSelectAllValues, null, (sender, e) => model.CheckAll() }
                    }
            };
            var menuItem = cms.Items.Add(Resources.FilterControlContextMenuHierarhyFilterDeselectOtherValues, null, (sender, e) => model.UncheckOthers(valuesListBox.SelectedIndex));

            if (valuesListBox.SelectedIndex == -1) { menuItem.Enabled = false; }

            return cms;
        }

        /// <summary>
        /// A left double-click on a parent toggles it and keeps it selected; on a leaf it raises
        /// NodeMouseDoubleClick. Clicks outside any row (index -1), clicks with other buttons, and
        /// clicks made while there is no model are ignored.
        /// </summary>
        private void MouseDoubleClicked(object sender, MouseEventArgs e)
        {
            int indexAtMouse = valuesListBox.GetIndexAtPosition(new Point(e.X, e.Y));
            if (this.model == null || indexAtMouse == -1 || e.Button != MouseButtons.Left)
            {
                return;
            }
            if (model.ViewNodes[indexAtMouse].HasChildren)
            {
                this.ExpandOrCollapse(indexAtMouse);
                valuesListBox.SelectedIndex = indexAtMouse;
            }
            else
            {
                OnNodeMouseDoubleClick(EventArgs.Empty);
            }
        }

        private void ExpandOrCollapse(int index)
        {
            if (model.ViewNodes[index].IsExpanded)
                Collapse(index);
            else
                Expand(index);
        }

        /// <summary>
        /// Fills one row from the node at the same index in ViewNodes. Example with indent 8 in a
        /// tree: a level-1 parent gets indentation 8 and an expand or collapse image, while a
        /// level-1 leaf gets 8 + 9 = 17, which offsets it where parents show their image. In a flat
        /// list, indentation stays 0 and no image is set.
        /// </summary>
        private void ProvideVirtualItem(object sender, VirtualListBoxProviderVirtualItemEventArgs e)
        {
            if (this.model == null)
            {
                return;
            }
            var itemIndex = e.Index;
            VirtualTreeViewNode node = model.ViewNodes[itemIndex];

            int indentation = 0;
            if (isTreeView)
            {
                indentation += node.Level * indent;
                if (node.HasChildren)
                {
                    bool expanded = node.IsExpanded;
                    e.LeftImage =
                        expanded ?
                        CollapseImage :
                        ExpandImage;
                }
                else
                    indentation += 9;
            }

            if (ImageList != null)
            {
                // ImageIndex is used directly as the index into the image list, so every node must
                // carry a valid index whenever an ImageList is assigned.
                e.RightImage = ImageList.Images[node.ImageIndex];
            }
            e.HasCheckBox = model.HasCheckBoxes;

            // Any check state other than the three known ones throws, so a new model check state
            // needs its own case here.
            switch (node.CheckState)
            {
                case VirtualTreeViewNodeCheckState.Unchecked:
                    e.CheckState = VirtualCheckState.Unchecked;
                    break;
                case VirtualTreeViewNodeCheckState.Checked:
                    e.CheckState = VirtualCheckState.Checked;
                    break;
                case VirtualTreeViewNodeCheckState.Mixed:
                    e.CheckState = VirtualCheckState.Mixed;
                    break;
                default:
                    throw new EnumNotImplementedException<VirtualTreeViewNodeCheckState>(node.CheckState);
            }

            e.Indentation = indentation;

            e.Text = node.Text;
            // Disabled rows are shaded; OnEnabledChanged refreshes the list so this takes effect
            // at once.
            e.Shaded = !Enabled;
        }

        /// <summary>
        /// With nothing selected, Up, Down or Right selects the first row. Otherwise, Left
        /// collapses the node or moves to its parent, Right expands it or moves down, and Space
        /// toggles its check. Other keys are not marked handled.
        /// </summary>
        private void TreeViewKeyDown(object sender, KeyEventArgs e)
        {
            if (this.model == null)
            {
                return;
            }
            var prevIndex = valuesListBox.SelectedIndex;
            if (prevIndex == -1)
            {
                if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Up || e.KeyCode == Keys.Right)
                {
                    valuesListBox.SelectedIndex = 0;
                    e.Handled = true;
                }
                return;
            }

            if (e.KeyCode == Keys.Left)
            {
                CollapseOrMove(prevIndex);
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Right)
            {
                ExpandOrMove(prevIndex);
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Space)
            {
                CheckUncheckItem(prevIndex);
                e.Handled = true;
            }
        }

        /// <summary>
        /// The model receives the list's whole index set, even in single-select mode. This copy is
        /// skipped while UpdateListViewContents is running.
        /// </summary>
        private void SelectedIndicesChanged(object sender, VirtualListBoxSelectedIndicesChangedEventArgs e)
        {
            if (!disableSelectedIndexNotification)
            {
                model.SelectedIndexes = valuesListBox.SelectedIndices;
            }
        }

        /// <summary>
        /// Tooltip text comes from the node under the cursor. Null text, or a cursor outside the
        /// rows, sets an empty tooltip.
        /// </summary>
        private void ValuesListBoxMouseMove(object sender, MouseEventArgs e)
        {
            if (!DisplayTooltips)
            {
                return;
            }

            int index = valuesListBox.GetIndexAtCursor();
            var text = index >= 0 && index < model.ViewNodes.Count ? model.ViewNodes[index].TooltipText ?? String.Empty : String.Empty;
            valuesListBox.SetToolTip(toolTip, text);
        }

        /// <summary>
        /// On a collapsed parent, Right expands it and keeps it selected. On an expanded parent it
        /// moves to the next row, which is the first child when children are listed right after
        /// their parent. Leaves do nothing.
        /// </summary>
        private void ExpandOrMove(int index)
        {
            var item = model.ViewNodes[index];
            if (item.HasChildren)
            {
                if (item.IsExpanded)
                {
                    valuesListBox.SelectedIndex++;
                }
                else
                {
                    Expand(index);
                    valuesListBox.SelectedIndex = index;
                }
            }
        }

        /// <summary>
        /// Left collapses an expanded node and keeps it selected; otherwise it jumps to the node's
        /// parent.
        /// </summary>
        private void CollapseOrMove(int index)
        {
            if (model.ViewNodes[index].IsExpanded)
            {
                Collapse(index);
                valuesListBox.SelectedIndex = index;
            }
            else
                SelectParent(index);
        }

        /// <summary>
        /// Walks back to the nearest earlier row with a smaller level. Example: levels [0, 1, 2, 2]
        /// and index 3 (level 2): row 2 is also level 2, row 1 is level 1, so row 1 is selected. A
        /// top-level row finds no such row, i reaches -1, and the selection stays unchanged.
        /// </summary>
        private void SelectParent(int index)
        {
            int level = model.ViewNodes[index].Level;
            int i = index - 1;
            for (; i > -1; i--)
            {
                if (model.ViewNodes[i].Level < level)
                    break;
            }
            if (i != -1)
                valuesListBox.SelectedIndex = i;
        }

        /// <summary>
        /// -1 stands for "no selection" passed on from SelectedIndex, and is ignored here and in
        /// Collapse.
        /// </summary>
        private void Expand(int index)
        {
            if (index != -1)
                model.Expand(index);
        }

        private void Collapse(int index)
        {
            if (index != -1)
                model.Collapse(index);
        }

        /// <summary>
        /// A checked or mixed node becomes unchecked; only an unchecked node becomes checked.
        /// Nothing happens without check boxes or without a selection.
        /// </summary>
        private void CheckUncheckItem(int index)
        {
            if (index != -1)
            {
                VirtualTreeViewNode node = model.ViewNodes[index];
                if (model.HasCheckBoxes)
                {
                    bool isChecked = node.CheckState != VirtualTreeViewNodeCheckState.Unchecked;
                    model.SetChecked(index, !isChecked);
                }
            }
        }
    }
}
