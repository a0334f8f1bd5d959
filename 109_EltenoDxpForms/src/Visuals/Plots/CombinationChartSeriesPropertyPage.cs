/*
 * Lets the user set a bar or line type and a color for each series of a combination chart, where
 * the series come from the chart's color axis. Whenever the coloring's categorical color rule
 * changes, the page tears down and rebuilds two things: a computer that counts the rule's
 * categories and feeds each result into the series list, and a listener on the rule's user-set
 * colors. New results and selection changes refresh the radio buttons and color box from the
 * selected series. User edits to those controls are written back through the series list. The
 * updatingColorAndType flag keeps the page's own writes to those controls from being treated as
 * user edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots {
	/// <summary>
	/// Property page for editing series colors and types in a combination chart
	/// </summary>
	/// <remarks>
	/// <para>For Elteno internal use only.</para>
	/// </remarks>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal class CombinationChartSeriesPropertyPage : PropertyPage {
		private CombinationChart plot;
		/// <summary>
		/// Built per rule in InitializeColorRule. It yields a nullable category count, which is
		/// null while streaming data is still pending.
		/// </summary>
		private StreamingSnapshotComputer<CategoricalColorRule, int?> categoricalColorComputer;
		/// <summary>
		/// Listens for changes to the current rule's user-set colors. It exists only while a
		/// non-null rule is attached and is disposed in UninitializeColorRule.
		/// </summary>
		private ExternalEventManager externalEventManager;
		/// <summary>
		/// True while code sets the radio buttons or color box, so their change handlers skip
		/// writing those values back to the series.
		/// </summary>
		private bool updatingColorAndType;

		/// <summary>
		/// The rule the computer and listener were built for. OnUpdateControls compares it by
		/// reference to detect a rule change.
		/// </summary>
		private CategoricalColorRule currentCategoricalColorRule;

		private IContainer components;
		private AxisTrayControl axisTrayControl;
		private Button settingsButton;
		private Label seriesByLabel;
		private Label seriesLabel;
		private Label typeLabel;
		private RadioButton barRadioButton;
		private RadioButton lineRadioButton;
		private ColorComboBox colorComboBox;
		private Label colorLabel;
		private CombinationChartSeriesListView seriesListView;

		/// <summary>
		/// Constructor needed by the designer and for some framework code.
		/// DO NOT USE in your code.
		/// </summary>
		public CombinationChartSeriesPropertyPage() {
			this.InitializeComponent();
		}

		public CombinationChartSeriesPropertyPage(CombinationChart plot, string topicId) : base(topicId) {
			Robustness.ValidateArgumentNotNull("plot", plot);

			this.plot = plot;
			this.InitializeComponent();

			// Clears and disables the type and color controls until a result arrives.
			this.NotUptoDate();

			this.updatingColorAndType = false;

			this.axisTrayControl.AutoSize = false;
			this.axisTrayControl.Init(this.plot.ColorAxis);

			this.seriesListView.Init();

			this.colorComboBox.Palette = ColorPalette.PaletteColors;
			this.colorComboBox.ColorChanged += this.ColorComboBox_ColorChanged;


			// Reruns UpdateControls when the coloring's page appearance trigger fires, which is
			// how a replaced color rule is picked up.
			EventManager.AddEventHandler(
				this.UpdateControls,
				this.plot.ColorAxis.Coloring.PropertyPageAppearanceTrigger);

			this.seriesListView.SelectionChanged += this.SeriesListView_SelectionChanged;
			// The list starts disabled. The UpdateControls call then attaches the current rule,
			// because currentCategoricalColorRule is still null here.
			this.seriesListView.Disable();
			this.UpdateControls();
		}

		protected override void OnUpdateControls() {
			this.settingsButton.Enabled = AxisAdvancedSettingsDialog.CanEdit(this.plot.ColorAxis);

			CategoricalColorRule rule = this.plot.ColorAxis.Coloring.GetCategoricalColorRule();
			// A null rule equals a null current rule, so no rebuild happens. A new non-null rule
			// replaces the computer and listener; an unchanged one keeps them.
			if (rule != this.currentCategoricalColorRule) {
				this.UninitializeColorRule();
				this.InitializeColorRule(rule);
			}

			this.UpdateColorAndType();
			this.seriesListView.InvalidateGrid();
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				// Releases the computer and the rule listener before the designer components.
				this.UninitializeColorRule();

				if (this.components != null) {
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void NotUptoDate() {
			// The flag makes the CheckedChanged and ColorChanged handlers ignore these resets.
			this.updatingColorAndType = true;
			this.typeLabel.Enabled = false;
			this.barRadioButton.Enabled = false;
			this.barRadioButton.Checked = false;
			this.lineRadioButton.Enabled = false;
			this.lineRadioButton.Checked = false;

			this.colorLabel.Enabled = false;
			this.colorComboBox.Enabled = false;
			this.colorComboBox.Color = Color.Empty;
			this.updatingColorAndType = false;
		}

		private void UpdateColorAndType() {
			// While the list is disabled (no rule attached), the controls keep whatever state
			// NotUptoDate left.
			if (!this.seriesListView.IsInteractionEnabled) {
				return;
			}

			this.updatingColorAndType = true;

			bool haveSelectedSeries = this.seriesListView.HasSelectedEntries;

			this.typeLabel.Enabled = haveSelectedSeries;

			// A null type leaves both radio buttons unchecked; Bar checks only barRadioButton.
			CombinationChartSeriesType? type = this.seriesListView.GetSeriesTypeForSelectedItems();
			this.barRadioButton.Checked = type == CombinationChartSeriesType.Bar;
			this.barRadioButton.Enabled = haveSelectedSeries;

			this.lineRadioButton.Checked = type == CombinationChartSeriesType.Line;
			this.lineRadioButton.Enabled = haveSelectedSeries;

			this.colorLabel.Enabled = haveSelectedSeries;
			Color? color = this.seriesListView.GetColorForSelectedItems();
			// A null color from the list shows as Color.Empty in the box.
			this.colorComboBox.Color = color.HasValue ? color.Value : Color.Empty;
			this.colorComboBox.Enabled = haveSelectedSeries;

			this.updatingColorAndType = false;
		}

		/// <summary>
		/// Runs when the rule's user-set colors change, for example after an edit from this page.
		/// It redraws the list and rereads the selection's type and color.
		/// </summary>
		private void OnUserSetColorsChanged() {
			this.seriesListView.InvalidateGrid();
			this.UpdateColorAndType();
		}



		private void InitializeColorRule(CategoricalColorRule rule) {
			// The rule is recorded before the null test, so a null rule also counts as current and
			// the page stays disabled until a non-null rule appears.
			this.currentCategoricalColorRule = rule;
			if (rule == null) {
				this.NotUptoDate();
				this.seriesListView.Disable();
				return;
			}

			this.externalEventManager = new ExternalEventManager();
			this.externalEventManager.AddEventHandler(
				this.OnUserSetColorsChanged,
				Trigger.CreatePropertyTrigger(
					rule,
					CategoricalColorRule.PropertyNames.UserSetColors));

			// Counts categories: 0 with no ColorAxis ancestor, the key count when keys are
			// available without forcing the data view, null while the view awaits streaming data,
			// and otherwise the leaf count of the column's hierarchy, or 0 without one.
			Func<CategoricalColorRule, int?> evaluator = node => {
				ColorAssignment dummy = node.AutomaticColorAssignment.Value;

				ColorAxis colorAxis = node.Context.GetAncestor<ColorAxis>();
				if (colorAxis == null) {
					return 0;
				}

				List<CategoryKey> keys;
				if (colorAxis.TryGetCategoryKeysForSingleColumnNamesLevelWithoutForcingDataView(out keys)) {
					return keys.Count;
				}

				DataView2 view = colorAxis.View;
				if (view != null && view.IsAwaitingStreamingData()) {
					return null;
				}

				CxxDataHierarchy dataHierarchy = DataColumn.GetImplementationHierarchy(colorAxis.Column);
				return dataHierarchy == null ? 0 : dataHierarchy.Leaves.Count;
			};


			ApplicationThread applicationThread = rule.Context.GetService<ApplicationThread>();
			// Evaluates on the rule with the rule's category trigger. Each result goes to the list
			// before the controls are refreshed, and progress is reported to the list.
			this.categoricalColorComputer = StreamingSnapshotComputer<CategoricalColorRule, int?>.Create(
				applicationThread,
				rule,
				rule.GetCategoryTrigger(),
				evaluator,
				streamingSnapshotResult => {
					this.seriesListView.OnNewResult(new CategoricalSeriesValues(streamingSnapshotResult));
					this.UpdateColorAndType();
				},
				this.seriesListView.OnEnterProgress);
		}

		private void UninitializeColorRule() {
			if (this.currentCategoricalColorRule != null) {
				// Clearing the current rule makes the next OnUpdateControls rebuild for whatever
				// rule is then set.
				this.currentCategoricalColorRule = null;
				if (this.categoricalColorComputer != null) {
					this.categoricalColorComputer.Dispose();
					this.categoricalColorComputer = null;
				}
			}

			// Checked separately because the listener is created only for a non-null rule.
			if (this.externalEventManager != null) {
				this.externalEventManager.Dispose();
				this.externalEventManager = null;
			}
		}



		//----- EVENT HANDLERS ------

		private void SettingsButton_Click(object sender, EventArgs e) {
			AxisAdvancedSettingsDialog dialog = new AxisAdvancedSettingsDialog(this.plot.ColorAxis);
			dialog.ShowDialog(this);
		}

		private void SeriesListView_SelectionChanged(object sender, EventArgs e) {
			// Selection changes raised while the page is updating are ignored.
			if (this.IsUpdating) {
				return;
			}
			this.UpdateColorAndType();
		}

		private void BarRadioButton_CheckedChanged(object sender, EventArgs e) {
			if (this.IsUpdating || this.updatingColorAndType) {
				return;
			}

			// Only the button becoming checked writes a type. The sibling's unchecking also raises
			// CheckedChanged, and the Checked test ignores it.
			if (this.barRadioButton.Checked) {
				this.seriesListView.SetSeriesTypeForSelectedCategories(CombinationChartSeriesType.Bar);
			}
		}

		private void LineRadioButton_CheckedChanged(object sender, EventArgs e) {
			if (this.IsUpdating || this.updatingColorAndType) {
				return;
			}

			if (this.lineRadioButton.Checked) {
				this.seriesListView.SetSeriesTypeForSelectedCategories(CombinationChartSeriesType.Line);
			}
		}

		private void ColorComboBox_ColorChanged(object sender, EventArgs e) {
			// ColorChanged also fires when UpdateColorAndType or NotUptoDate sets the color, and
			// the flag skips those.
			if (this.IsUpdating || this.updatingColorAndType) {
				return;
			}

			var color = this.colorComboBox.Color;
			this.seriesListView.SetSeriesColorForSelectedCategories(color);
		}

		/// <summary>
		/// Builds the controls from resources and wires the settings button and radio buttons here;
		/// the constructor adds the color box handler.
		/// </summary>
		private void InitializeComponent() {
			ComponentResourceManager resources = new ComponentResourceManager(typeof(CombinationChartSeriesPropertyPage));
			this.axisTrayControl = new AxisTrayControl();
			this.settingsButton = new Button();
			this.seriesByLabel = new Label();
			this.seriesLabel = new Label();
			this.typeLabel = new Label();
			this.barRadioButton = new RadioButton();
			this.lineRadioButton = new RadioButton();
			this.colorComboBox = new ColorComboBox();
			this.colorLabel = new Label();
			this.seriesListView = new CombinationChartSeriesListView();
			this.SuspendLayout();
			//
			// axisTrayControl
			//
			this.axisTrayControl.AllowDrop = true;
			resources.ApplyResources(this.axisTrayControl, "axisTrayControl");
			this.axisTrayControl.BackColor = Color.White;
			this.axisTrayControl.BorderColor = SystemColors.ActiveBorder;
			this.axisTrayControl.Centered = false;
			this.axisTrayControl.Name = "axisTrayControl";
			this.axisTrayControl.ShowBorder = true;
			this.axisTrayControl.Vertical = false;
			//
			// settingsButton
			//
			resources.ApplyResources(this.settingsButton, "settingsButton");
			this.settingsButton.Name = "settingsButton";
			this.settingsButton.UseVisualStyleBackColor = true;
			this.settingsButton.Click += this.SettingsButton_Click;
			//
			// seriesByLabel
			//
			resources.ApplyResources(this.seriesByLabel, "seriesByLabel");
			this.seriesByLabel.Name = "seriesByLabel";
			//
			// seriesLabel
			//
			resources.ApplyResources(this.seriesLabel, "seriesLabel");
			this.seriesLabel.Name = "seriesLabel";
			//
			// typeLabel
			//
			resources.ApplyResources(this.typeLabel, "typeLabel");
			this.typeLabel.Name = "typeLabel";
			//
			// barRadioButton
			//
			resources.ApplyResources(this.barRadioButton, "barRadioButton");
			this.barRadioButton.Name = "barRadioButton";
			this.barRadioButton.TabStop = true;
			this.barRadioButton.UseVisualStyleBackColor = true;
			this.barRadioButton.CheckedChanged += this.BarRadioButton_CheckedChanged;
			//
			// lineRadioButton
			//
			resources.ApplyResources(this.lineRadioButton, "lineRadioButton");
			this.lineRadioButton.Name = "lineRadioButton";
			this.lineRadioButton.TabStop = true;
			this.lineRadioButton.UseVisualStyleBackColor = true;
			this.lineRadioButton.CheckedChanged += this.LineRadioButton_CheckedChanged;
			//
			// colorComboBox
			//
			resources.ApplyResources(this.colorComboBox, "colorComboBox");
			this.colorComboBox.Color = Color.Empty;
			this.colorComboBox.DrawMode = DrawMode.OwnerDrawFixed;
			this.colorComboBox.DropDownHeight = 1;
			this.colorComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.colorComboBox.DropDownWidth = 1;
			this.colorComboBox.FormattingEnabled = true;
			this.colorComboBox.Name = "colorComboBox";
			//
			// colorLabel
			//
			resources.ApplyResources(this.colorLabel, "colorLabel");
			this.colorLabel.Name = "colorLabel";
			//
			// seriesListView
			//
			resources.ApplyResources(this.seriesListView, "seriesListView");
			this.seriesListView.BackColor = SystemColors.Window;
			this.seriesListView.BorderStyle = BorderStyle.FixedSingle;
			this.seriesListView.Name = "seriesListView";
			//
			// CombinationChartSeriesPropertyPage
			//
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.seriesListView);
			this.Controls.Add(this.colorLabel);
			this.Controls.Add(this.colorComboBox);
			this.Controls.Add(this.lineRadioButton);
			this.Controls.Add(this.barRadioButton);
			this.Controls.Add(this.typeLabel);
			this.Controls.Add(this.seriesLabel);
			this.Controls.Add(this.seriesByLabel);
			this.Controls.Add(this.settingsButton);
			this.Controls.Add(this.axisTrayControl);
			this.Name = "CombinationChartSeriesPropertyPage";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
