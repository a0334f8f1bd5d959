/*
 * Shows the one data table a dendrogram uses as a single drop-down button. The user can change
 * that table by dragging one onto the control, choosing from the drop-down menu, or pressing Up
 * and Down. Init must be called exactly once. It caches the data manager and subscribes UpdateAll
 * to table renames and to the dendrogram's DataTableReference, so any change of that reference
 * refreshes the button through the event. The table of the enclosing heat map is left out of the
 * menu, the accepted drops and the key stepping. Until Init runs, only a placeholder button is
 * shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Visuals.Plots {

	[DoNotUseOutsideAssembly]
	internal sealed class DendrogramDataTableTrayControl : TrayControl {

		private IContainer components;
		private Dendrogram dendrogram;
		private DataManager dataManager;
		
		#region Constructors
		
		public DendrogramDataTableTrayControl() : base(true) {
			InitializeComponent();
		}
		
		public DendrogramDataTableTrayControl(bool controlStyle) : base(controlStyle) {
			InitializeComponent();
		}
		
		#endregion

		#region Methods

		/// <summary>
		/// A second call throws InvalidOperationException, so the handlers below are registered
		/// only once.
		/// </summary>
		internal void Init(Dendrogram dendrogram) {
			Robustness.ValidateArgumentNotNull("dendrogram", dendrogram);
			if (this.dendrogram != null) {
				throw new InvalidOperationException(Localization.Format("Init called twice."));
			}

			this.dendrogram = dendrogram;
			dataManager = this.dendrogram.Context.GetService<DataManager>();

			contextMenu.Enabled = true;
			EnabledChanged += DendrogramDataTableTrayControl_EnabledChanged;

			// Specify eventhandling
			// Subscribtion of events
			EventManager.AddEventHandler(UpdateAll,
				 Trigger.CreateSubTreeTrigger(dataManager, typeof(DataTable), DataTable.PropertyNames.Name),
				 Trigger.CreatePropertyTrigger(this.dendrogram, Dendrogram.PropertyNames.DataTableReference));

			// Refreshes once so the button shows the current table before any event fires.
			UpdateAll();
		}

		/// <summary>
		/// Accepts a drag only when it carries exactly one table and that table is not the heat
		/// map's own. An accepted drag gets a Copy effect, a Merge action at index 0 and a repaint
		/// to show the drop. Any other drag leaves the effect None and dropIndex at -1.
		/// </summary>
		protected override bool AcceptsDropCore(DragEventArgs dragEvent) {
			dragEvent.Effect = DragDropEffects.None;
			dropIndex = -1;
			DataTable oldTable = this.dendrogram.Context.GetAncestor<HeatMap>().Data.DataTableReference;
			IList<DataTable> tables = Forms.Components.DragDropHelper.GetDataTables(dragEvent.Data);
			if (tables != null && tables.Count == 1) {
				if (oldTable != tables[0]) {
					dragEvent.Effect = DragDropEffects.Copy;
					dropAction = DropAction.Merge;
					dropIndex = 0;
					Invalidate();
				}
			}
			return dragEvent.Effect != DragDropEffects.None;
		}

		/// <summary>
		/// The given dropIndex is not used, since there is only one slot; the single dragged table
		/// replaces the current one.
		/// </summary>
		protected override void PerformDropCore(DragEventArgs dragEvent, int dropIndex) {
			IList<DataTable> tables = Forms.Components.DragDropHelper.GetDataTables(dragEvent.Data);
			if (tables != null && tables.Count == 1) {
				DataTable newTable = tables[0];
				ChangeTable(newTable);
			}
		}

		protected override void BuildContextMenu(ContextMenuStrip contextMenu, int index) {
			// We don't show anything here, always the default button menu
		}

		/// <summary>
		/// Lists every data manager table except the heat map's own, then a None entry. A table is
		/// checked when its name equals the current table's name, so tables sharing that name are
		/// all checked.
		/// </summary>
		protected override void BuildDropDownMenu(ContextMenuStrip contextMenu, int buttonIndex) {
			string tableName = string.Empty;
			DataTable tableToExclude = this.dendrogram.Context.GetAncestor<HeatMap>().Data.DataTableReference;
			DataTable table = GetDataTable();
			if (table != null) {
				tableName = table.Name;
			}
			foreach (DataTable item in dataManager.Tables) {
				if (tableToExclude != item) {
					ToolStripMenuItem menuItem = new ToolStripMenuItem(item.Name);
					menuItem.Tag = item;
					menuItem.Click += DropDownMenuItem_Click;
					menuItem.Checked = item.Name == tableName;
					contextMenu.Items.Add(menuItem);
				}
			}
			ToolStripMenuItem noneItem = new ToolStripMenuItem(Resources.NoneString);
			// None clears the reference directly, because ChangeTable ignores null.
			noneItem.Checked = dendrogram.DataTableReference == null;
			noneItem.Click += delegate {
				dendrogram.DataTableReference = null;
			};
			contextMenu.Items.Add(noneItem);
		}

		/// <summary>
		/// With no dendrogram yet, a placeholder button stands in and nothing else is built.
		/// </summary>
		protected override void RebuildButtons(bool setTooltip) {
			host.ClearItems();

			if (dendrogram == null) {
				DropDownButton sampleButton = new DropDownButton();
				sampleButton.Text = "Designer Button";
				AddButton(sampleButton, delegate {
				});
				return;
			}

			DataTable table = GetDataTable();
			bool draggable = table != null;
			DropDownButton button = new DropDownButton();
			button.Text = (draggable ? table.Name : Resources.NoneString);
			button.Tag = 0;
			button.Draggable = draggable;
			// A vertical tray opens the menu to the left; otherwise it opens downward.
			button.DropDirection = Vertical == true ? DropDownButton.DropDownDirection.Left : DropDownButton.DropDownDirection.Down;
			button.ArrowVisible = true;
			
			// The table icon is painted only when a table is set, matching the button being
			// draggable.
			if (table != null) {
				button.SetIconPainter(OnPaintIcon);
			}
			SetButtonColor(button, true);
			AddButton(button, Button_BeginDrag);
		}

		/// <summary>
		/// Up and Down are consumed here to step through the tables; other keys go to the base
		/// handling.
		/// </summary>
		protected override bool ProcessDialogKey(Keys keyData) {
			if (keyData == Keys.Up) {
				SelectTable(false);
				return true;
			}
			if (keyData == Keys.Down) {
				SelectTable(true);
				return true;
			}
			return base.ProcessDialogKey(keyData);
		}

		#endregion
		
		#region Event Handlers

		private void DendrogramDataTableTrayControl_EnabledChanged(object sender, EventArgs e) {
			if (Enabled) {
				BackColor = Color.White;
			} else {
				BackColor = SystemColors.Control;
			}
		}

		/// <summary>
		/// Starts a copy drag carrying the current table; with no table nothing is dragged.
		/// </summary>
		private void Button_BeginDrag(object sender, EventArgs e) {
			DataTable src = GetDataTable();
			if (src != null) {
				DataObject data = new DataObject();
				DragDropHelper.SetDataTable(data, src);
				((DropDownButton)sender).DoDragDrop(data, DragDropEffects.Copy);
			}
		}

		private void OnPaintIcon(Graphics graphics, Rectangle bounds) {
			// Painting is skipped whenever CanPaintDocumentModel reports false.
			if (!this.CanPaintDocumentModel()) {
				return;
			}
			Bitmap bmp = Resources.DataTableTrayIcon;
			graphics.DrawImage(bmp, bounds);
		}

		/// <summary>
		/// Steps through every data manager table except the heat map's own, clamped to
		/// the list ends. With no current table IndexOf gives -1, so Down picks index 0 and Up,
		/// clamped to 0, also picks the first table.
		/// </summary>
		private void SelectTable(bool next) {
			List<DataTable> tables = new List<DataTable>();
			DataTable tableToExclude = this.dendrogram.Context.GetAncestor<HeatMap>().Data.DataTableReference;
			foreach (DataTable table in dataManager.Tables) {
				if (table != tableToExclude) {
					tables.Add(table);
				}
			}
			// With no tables other than the heat map's, there is nothing to step to.
			if (tables.Count == 0) {
				return;
			}
			DataTable currTable = this.GetDataTable();
			int index = tables.IndexOf(currTable);
			int newIndex = index + (next ? 1 : -1);
			newIndex = Math.Max(0, Math.Min(newIndex, tables.Count - 1));

			// At a list end the clamp returns the same index, so nothing changes. For example,
			// Down at index 2 of 3 tables gives 3, which is clamped back to 2.
			if (index != newIndex) {
				ChangeTable(tables[newIndex]);
			}
		}

		private DataTable GetDataTable() {
			return dendrogram.DataTableReference;
		}

		/// <summary>
		/// Null is ignored, so a drop or a menu item without a DataTable tag leaves the reference
		/// as it was.
		/// </summary>
		private void ChangeTable(DataTable dataTable) {
			if (dataTable == null) {
				return;
			}
			dendrogram.DataTableReference = dataTable;
		}

		private void DropDownMenuItem_Click(object sender, EventArgs e) {
			// The menu items built in BuildDropDownMenu carry their table in Tag.
			DataTable newTable = (((ToolStripMenuItem)sender).Tag as DataTable);
			ChangeTable(newTable);
		}

		#endregion
		
		#region Component Designer generated code
		
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		}
		
		#endregion
	}
}
