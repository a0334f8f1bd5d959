/*
 * Shows the error bars of a plot's Y and X axes as a checkable list and edits the selected one.
 * The constructor creates an ErrorBarsUiHandler, builds the designer controls, sets up the color
 * combo, fills the page, and registers UpdateControls on the handler's triggers. OnUpdateControls
 * rebuilds the list first and then the settings group, which reads the list's selection. Each
 * event handler writes one control's value back to the selected ErrorBars, but returns early while
 * IsUpdating is set, so the page's own refreshes do not write back into the model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Framework.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots {
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal partial class ErrorBarsPropertyPage : PropertyPage {
		/// <summary>
		/// Supplies the axes, node context and triggers the page reads; Dispose disposes it and
		/// sets it to null.
		/// </summary>
		private ErrorBarsUiHandler errorBarsHandler;

		#region Private methods and properties

		private ScaleAxis XAxis {
			get { return errorBarsHandler.XAxis; }
		}

		private ScaleAxis YAxis {
			get { return errorBarsHandler.YAxis; }
		}

		/// <summary>
		/// Initializes designer generated file.
		/// </summary>
		private ErrorBarsPropertyPage() : base() {
			InitializeComponent();
		}

		#endregion Private methods and properties

		#region Construction and destruction

		/// <summary>
		/// Same as the four-argument constructor, with Trigger.NeverTrigger as the update trigger.
		/// </summary>
		public ErrorBarsPropertyPage(ScaleAxis xAxis, ScaleAxis yAxis, string topicId)
			: this(xAxis, yAxis, Trigger.NeverTrigger, topicId) {
		}

		public ErrorBarsPropertyPage(ScaleAxis xAxis, ScaleAxis yAxis, Trigger updateTrigger, string topicId) : base(topicId) {
			// Must come before InitializeColorComboBox and UpdateControls, because both read the
			// handler.
			errorBarsHandler = new ErrorBarsUiHandler(xAxis, yAxis, updateTrigger);
			InitializeComponent();
			InitializeColorComboBox();
			UpdateControls();

			InitializeDocumentEventListeners();
		}

		private void InitializeColorComboBox() {
			colorComboBox.Palette = ColorPalette.PaletteColors;

			var viz = errorBarsHandler.NodeContext.GetAncestor<Visualization>();

			// Compares exact types, so a subclass of BarChart or LineChart keeps the designer
			// text.
			if (viz.GetType() == typeof(BarChart)) {
				colorSameAsMarker.Text = Elteno.Dxp.Forms.Properties.Resources.ErrorBarsColorSameAsBar;
			}
			else if ( viz.GetType() == typeof (LineChart) ) {
				colorSameAsMarker.Text = Elteno.Dxp.Forms.Properties.Resources.ErrorBarsColorSameAsLine;
			}
		}


		private void InitializeDocumentEventListeners() {
			var documentEventHandler = new ExternalEventHandler(UpdateControls);
			// Any of the handler's triggers makes the page refresh through UpdateControls.
			EventManager.AddEventHandler(documentEventHandler, errorBarsHandler.GetTriggers());
		}

		/// <summary>
		/// Releases all resources used by this <see cref="ErrorBarsPropertyPage"/>.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}

				if (errorBarsHandler != null) {
					errorBarsHandler.Dispose();
					errorBarsHandler = null;
				}
			}
			base.Dispose(disposing);
		}


		#endregion Construction and destruction

		#region Query methods and properties

		protected override void OnUpdateControls() {
			// The list is rebuilt before the settings, because UpdateErrorBarsSettings takes the
			// selected item from the list.
			base.OnUpdateControls();
			UpdateListBox();
			UpdateErrorBarsSettings();
		}


		/// <summary>
		/// Updates ErrorBars ListView.
		/// </summary>
		private void UpdateListBox() {
			errorBarsListView.SuspendLayout();
			try {
				// Taken before the rebuild so that AddErrorBars can reselect the item whose
				// wrapper equals the old selection.
				var previousErrorBarsWrapper = SelectedWrapper;
				var listViewItems = new List<ListViewItem>();
				// Y-axis error bars are added first, so they appear above the X-axis ones.
				if (YAxis != null) {
					AddErrorBars(YAxis.ErrorBars, previousErrorBarsWrapper, listViewItems);
				}
				if (XAxis != null) {
					AddErrorBars(XAxis.ErrorBars, previousErrorBarsWrapper, listViewItems);
				}

				ListViewUpdater.UpdateItems(listViewItems, errorBarsListView.Items);
				// If the earlier selection no longer exists, the first item is selected, so the
				// settings show something whenever the list is not empty.
				if (errorBarsListView.SelectedIndices.Count == 0 && errorBarsListView.Items.Count > 0) {
					errorBarsListView.Items[0].Selected = true;
				}
			} finally {
				errorBarsListView.ResumeLayout();
			}
		}

		private void UpdateErrorBarsSettings() {
			// The settings group is hidden when the list is empty or the visualization has no data
			// table.
			if (errorBarsListView.Items.Count > 0 && VisualizationHasDataTable) {
				settingsGroupBox.Visible = true;
			}
			else {
				settingsGroupBox.Visible = false;
				return;
			}
			ErrorBarsWrapper selection = SelectedWrapper;
			bool hasSelection = HasSelection;
			upperAxisTrayControl.AutoSize = false;
			upperAxisTrayControl.Enabled = hasSelection;
			lowerAxisTrayControl.AutoSize = false;
			lowerAxisTrayControl.Enabled = hasSelection;
			colorSameAsMarker.Enabled = hasSelection;
			colorCustom.Enabled = hasSelection;
			showEndCapsCheckBox.Enabled = hasSelection;
			includeInRangeCheckBox.Enabled = hasSelection;
			colorComboBox.Enabled = hasSelection;
			settingsGroupBox.Enabled = hasSelection;

			if (!hasSelection) {
				return;
			}

			settingsGroupBox.SuspendLayout();
			try {
				ErrorBars selectionEb = selection.ErrorBars;

				// Each tray gets a new adapter bound to the current selection; true gives the
				// upper bound and false the lower.
				upperAxisTrayControl.ReplaceExpressionAdapter(new ErrorBarExpressionAdapter(selection, true));
				lowerAxisTrayControl.ReplaceExpressionAdapter(new ErrorBarExpressionAdapter(selection, false));

				colorSameAsMarker.Checked = selectionEb.UseMarkerColor;
				colorCustom.Checked = !selectionEb.UseMarkerColor;
				colorComboBox.Color = selectionEb.FixedColor;
				// A fixed color can only be picked while "custom" is chosen.
				colorComboBox.Enabled = !selectionEb.UseMarkerColor;

				showEndCapsCheckBox.Checked = selectionEb.ShowEndCaps;
				includeInRangeCheckBox.Checked = selectionEb.IncludeInAxisRange;
			} finally {
				settingsGroupBox.ResumeLayout();
			}
		}

		private static void AddErrorBars(ErrorBars errorBars, ErrorBarsWrapper previousSelection, IList<ListViewItem> listViewItems) {
			// ReSharper disable ForCanBeConvertedToForeach
			for (int i = 0; i < errorBars.Axis.PlotExpression.AxisExpressions.Count; i++) {
				var wrapper = new ErrorBarsWrapper(errorBars, i);
				if (wrapper.IsAvailable()) {
					// The check box shows the model's IndexedEnabled value for the wrapper's
					// Category.
					bool itemIsChecked = errorBars.IndexedEnabled[wrapper.Category];
					var item = new ListViewItem(wrapper.ToString()) {
						Name = wrapper.ToString(),
						Tag = wrapper,
						Checked = itemIsChecked,
						Selected = wrapper.Equals(previousSelection)
					};
					listViewItems.Add(item);
				}
			}
		}

		private bool VisualizationHasDataTable {
			get {
				var nodeContext = errorBarsHandler.NodeContext;
				return nodeContext != null && nodeContext.GetService<VisualizationData>().DataTableReference != null;
			}
		}

		private ErrorBars SelectedErrorBars {
			// MultiSelect is off, so the first selected item is the only one.
			get { return HasSelection ? ((ErrorBarsWrapper)errorBarsListView.SelectedItems[0].Tag).ErrorBars : null; }
		}

		private ErrorBarsWrapper SelectedWrapper {
			get { return HasSelection ? (ErrorBarsWrapper) errorBarsListView.SelectedItems[0].Tag : null; }
		}

		private bool HasSelection {
			get { return errorBarsListView.SelectedItems.Count != 0; }
		}

		#endregion Query methods and properties

		#region Event handlers

		private void colorComboBox_ColorChanged(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}
			SelectedErrorBars.FixedColor = colorComboBox.Color;
		}

		private void showEndCapsCheckBox_CheckedChanged(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}
			SelectedErrorBars.ShowEndCaps = showEndCapsCheckBox.Checked;
		}

		private void includeInRangeCheckBox_CheckedChanged(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}
			SelectedErrorBars.IncludeInAxisRange = includeInRangeCheckBox.Checked;
		}

		private void colorRadio_CheckedChanged(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}
			// Both radio buttons share this handler, and only colorSameAsMarker's state is stored,
			// so either button gives the same result.
			SelectedErrorBars.UseMarkerColor = colorSameAsMarker.Checked;
		}

		private void errorBarsListView_SelectedIndexChanged(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}
			UpdateErrorBarsSettings();
		}

		private void errorBarsListView_ItemCheck(object sender, ItemCheckEventArgs e) {
			if (IsUpdating) {
				return;
			}
			var lv = sender as ListView;
			var wrapper = (ErrorBarsWrapper)lv.Items[e.Index].Tag;
			// ItemCheck fires before the check changes, so NewValue is read. Comparing it with the
			// model means an unchanged value writes nothing. When the value does change, selecting
			// that item raises SelectedIndexChanged, which reloads the settings for it.
			bool modelVal = wrapper.ErrorBars.IndexedEnabled[wrapper.Category];
			bool guiVal = e.NewValue == CheckState.Checked;
			if (modelVal != guiVal) {
				wrapper.ErrorBars.IndexedEnabled[wrapper.Category] = guiVal;
				lv.Items[e.Index].Selected = true;
			}
		}

		#endregion Event handlers
	}
}
