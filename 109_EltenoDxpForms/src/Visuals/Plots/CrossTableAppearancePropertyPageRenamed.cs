/*
 * Shows and edits a cross table's gridlines, data export, marked-item color, empty-cell text and
 * row-header scrolling. A property trigger on these five plot properties reruns UpdateControls,
 * which copies the plot's values into the controls. Each control handler writes the user's choice
 * back to the plot. Handlers return early while the page is updating, so a refresh is not echoed
 * back as an edit.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using LicenseManager = Elteno.Dxp.Framework.License.LicenseManager;

#endregion

namespace Elteno.Dxp.Forms.Visuals.Plots {
    /// <summary>
    /// Appearance property page for cross tables
    /// </summary>
    /// <remarks>
    /// <para>For Elteno internal use only.</para>
    /// </remarks>
    [DesignTimeVisible(false)]
    [DoNotUseOutsideAssembly]
    internal class CrossTableAppearancePropertyPageRenamed : PropertyPage {
		private CrossTablePlot plot;

		private IContainer components;
		private CheckBox ShowGridlines;
		private CheckBox AllowTableDataExport;
		private CheckBox useSeparateColorForMarkedItems;
		private RadioButton blankTextOption;
		private RadioButton customTextOption;
		private Label emptyCellTextLabel;
		private TextBox emptyCellsText;
		private Panel emptyCellsPanel;
		private Panel rowHeaderPanel;
		private RadioButton automaticScroll;
		private RadioButton alwaysScrollOption;
		private RadioButton neverScrollOption;
		private Label rowHeaderScrollLabel;

		/// <summary>
		/// Private constructor needed by the designer and for some framework code.
		/// </summary>
		private CrossTableAppearancePropertyPageRenamed() {
			InitializeComponent();
		}

		/// <summary>
		/// Creates the page for the given cross table.
		/// </summary>
		public CrossTableAppearancePropertyPageRenamed(CrossTablePlot tablePlot,
													   string topicId)
			: base(topicId) {
			InitializeComponent();
			plot = tablePlot;

			// A change to any listed property, from this page or elsewhere, refreshes the page.
			Trigger myTrigger = Trigger.CreatePropertyTrigger(plot,
										  CrossTablePlot.PropertyNames.ShowGridlines,
										  Visualization.PropertyNames.UseSeparateColorForMarkedItems,
										  CrossTablePlot.PropertyNames.ExportDataEnabled,
										  CrossTablePlot.PropertyNames.EmptyCellText,
										  CrossTablePlot.PropertyNames.RowHeaderScroll
										  );
			EventManager.AddEventHandler(UpdateControls, myTrigger);
			// Fills the controls once, before any trigger fires.
			this.UpdateControls();
		}

		/// <summary>
		/// Clean up
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
				// Dropping the reference means any handler run after disposal would find no plot.
				plot = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Updates the controls on the page.
		/// </summary>
		protected override void OnUpdateControls() {
			base.OnUpdateControls();

			// Show gridlines
			ShowGridlines.Checked = plot.ShowGridlines;

			// Export data is only enabled when the user has Exportability license.
			var licenseManager = plot.Context.GetService<LicenseManager>();
			// When the license disables the feature, the checkbox still shows the stored value but
			// cannot be changed.
			AllowTableDataExport.Enabled = licenseManager.IsEnabled(LicensedFeatures.Exportability);
			AllowTableDataExport.Checked = plot.ExportDataEnabled;

			// Use separate color for marked rows
			useSeparateColorForMarkedItems.Checked = plot.UseSeparateColorForMarkedItems;

			// Empty cell text
			if (plot.EmptyCellText == null) {
				this.blankTextOption.Checked = true;
			} else {
				this.customTextOption.Checked = true;
				this.emptyCellsText.Text = plot.EmptyCellText;
			}
			// The text box is editable only while the custom option is selected.
			emptyCellsText.Enabled = customTextOption.Checked;

			// Row header scroll
			switch (plot.RowHeaderScroll) {
				case TableHeaderScrollBehavior.Always:
					this.alwaysScrollOption.Checked = true;
					break;
				case TableHeaderScrollBehavior.Never:
					this.neverScrollOption.Checked = true;
					break;
				case TableHeaderScrollBehavior.Automatic:
					this.automaticScroll.Checked = true;
					break;

				default:
					this.automaticScroll.Checked = true;
					break;
			}
		}

		private void AllowTableDataExportCheckedChanged(object sender, EventArgs e) {
			if (this.IsUpdating) {
				return;
			}

			plot.ExportDataEnabled = AllowTableDataExport.Checked;
		}

		private void BlankTextOptionCheckedChanged(object sender, EventArgs e) {
			if (this.IsUpdating) {
				return;
			}
			// Both radio buttons of the pair raise CheckedChanged on a switch; only the newly
			// checked blank option clears the text.
			if (this.blankTextOption.Checked) {
				plot.EmptyCellText = null;
			}
		}

		private void CustomTextOptionCheckedChanged(object sender, EventArgs e) {
			if (this.IsUpdating) {
				return;
			}

			// Selecting custom stores the box's current text at once. Unchecking custom writes
			// nothing here, because the blank handler sets null.
			this.emptyCellsText.Enabled = this.customTextOption.Checked;
			if (this.emptyCellsText.Enabled) {
				this.plot.EmptyCellText = emptyCellsText.Text;
			}
		}

		private void EmptyCellsTextTextChanged(object sender, EventArgs e) {
			if (this.IsUpdating) {
				return;
			}
			// Each text change is written through immediately. The box is disabled unless the
			// custom option is selected.
			plot.EmptyCellText = emptyCellsText.Text;
		}

		private void ShowGridLinesCheckedChanged(object sender, EventArgs e) {
			if (this.IsUpdating) {
				return;
			}

			plot.ShowGridlines = ShowGridlines.Checked;
		}

		private void UseSeparateColorForMarkedItemsCheckedChanged(object sender, EventArgs e) {
			if (this.IsUpdating) {
				return;
			}
			plot.UseSeparateColorForMarkedItems = useSeparateColorForMarkedItems.Checked;
		}

		/// <summary>
		/// Each scroll handler writes its value on any CheckedChanged without testing Checked.
		/// </summary>
		private void NeverScrollOptionCheckedChanged(object sender, EventArgs e) {
			if (this.IsUpdating) {
				return;
			}
			plot.RowHeaderScroll = TableHeaderScrollBehavior.Never;
		}

		private void AlwaysScrollOptionCheckedChanged(object sender, EventArgs e) {
			if (this.IsUpdating) {
				return;
			}
			plot.RowHeaderScroll = TableHeaderScrollBehavior.Always;
		}

		/// <summary>
		/// Wired to automaticScroll, and stores Automatic.
		/// </summary>
		private void FrozenConditionallyOptionCheckedChanged(object sender, EventArgs e) {
			if (this.IsUpdating) {
				return;
			}
			plot.RowHeaderScroll = TableHeaderScrollBehavior.Automatic;
		}

		/// <summary>
		/// The empty-cell and scroll radio buttons sit in separate panels, so each panel forms its
		/// own exclusive group.
		/// </summary>
		private void InitializeComponent() {
			ComponentResourceManager resources = new ComponentResourceManager(typeof(CrossTableAppearancePropertyPageRenamed));
			ShowGridlines = new CheckBox();
			AllowTableDataExport = new CheckBox();
			useSeparateColorForMarkedItems = new CheckBox();
			blankTextOption = new RadioButton();
			customTextOption = new RadioButton();
			emptyCellTextLabel = new Label();
			emptyCellsText = new TextBox();
			emptyCellsPanel = new Panel();
			rowHeaderPanel = new Panel();
			rowHeaderScrollLabel = new Label();
			automaticScroll = new RadioButton();
			alwaysScrollOption = new RadioButton();
			neverScrollOption = new RadioButton();
			emptyCellsPanel.SuspendLayout();
			rowHeaderPanel.SuspendLayout();
			this.SuspendLayout();
			//
			// ShowGridlines
			//
			resources.ApplyResources(ShowGridlines, "ShowGridlines");
			ShowGridlines.Name = "ShowGridlines";
			ShowGridlines.UseVisualStyleBackColor = true;
			ShowGridlines.CheckedChanged += ShowGridLinesCheckedChanged;
			//
			// AllowTableDataExport
			//
			resources.ApplyResources(AllowTableDataExport, "AllowTableDataExport");
			AllowTableDataExport.Name = "AllowTableDataExport";
			AllowTableDataExport.UseVisualStyleBackColor = true;
			AllowTableDataExport.CheckedChanged += AllowTableDataExportCheckedChanged;
			//
			// useSeparateColorForMarkedItems
			//
			resources.ApplyResources(useSeparateColorForMarkedItems, "useSeparateColorForMarkedItems");
			useSeparateColorForMarkedItems.Name = "useSeparateColorForMarkedItems";
			useSeparateColorForMarkedItems.UseVisualStyleBackColor = true;
			useSeparateColorForMarkedItems.CheckedChanged += UseSeparateColorForMarkedItemsCheckedChanged;
			//
			// blankTextOption
			//
			resources.ApplyResources(blankTextOption, "blankTextOption");
			blankTextOption.Name = "blankTextOption";
			blankTextOption.TabStop = true;
			blankTextOption.UseVisualStyleBackColor = true;
			blankTextOption.CheckedChanged += BlankTextOptionCheckedChanged;
			//
			// customTextOption
			//
			resources.ApplyResources(customTextOption, "customTextOption");
			customTextOption.Name = "customTextOption";
			customTextOption.TabStop = true;
			customTextOption.UseVisualStyleBackColor = true;
			customTextOption.CheckedChanged += CustomTextOptionCheckedChanged;
			//
			// emptyCellTextLabel
			//
			resources.ApplyResources(emptyCellTextLabel, "emptyCellTextLabel");
			emptyCellTextLabel.Name = "emptyCellTextLabel";
			//
			// emptyCellsText
			//
			resources.ApplyResources(emptyCellsText, "emptyCellsText");
			emptyCellsText.Name = "emptyCellsText";
			emptyCellsText.TextChanged += EmptyCellsTextTextChanged;
			//
			// emptyCellsPanel
			//
			resources.ApplyResources(emptyCellsPanel, "emptyCellsPanel");
			emptyCellsPanel.Controls.Add(emptyCellTextLabel);
			emptyCellsPanel.Controls.Add(emptyCellsText);
			emptyCellsPanel.Controls.Add(blankTextOption);
			emptyCellsPanel.Controls.Add(customTextOption);
			emptyCellsPanel.Name = "emptyCellsPanel";
			//
			// rowHeaderPanel
			//
			resources.ApplyResources(rowHeaderPanel, "rowHeaderPanel");
			rowHeaderPanel.Controls.Add(rowHeaderScrollLabel);
			rowHeaderPanel.Controls.Add(automaticScroll);
			rowHeaderPanel.Controls.Add(alwaysScrollOption);
			rowHeaderPanel.Controls.Add(neverScrollOption);
			rowHeaderPanel.Name = "rowHeaderPanel";
			//
			// rowHeaderScrollLabel
			//
			resources.ApplyResources(rowHeaderScrollLabel, "rowHeaderScrollLabel");
			rowHeaderScrollLabel.Name = "rowHeaderScrollLabel";
			//
			// automaticScroll
			//
			resources.ApplyResources(automaticScroll, "automaticScroll");
			automaticScroll.Name = "automaticScroll";
			automaticScroll.TabStop = true;
			automaticScroll.UseVisualStyleBackColor = true;
			automaticScroll.CheckedChanged += FrozenConditionallyOptionCheckedChanged;
			//
			// alwaysScrollOption
			//
			resources.ApplyResources(alwaysScrollOption, "alwaysScrollOption");
			alwaysScrollOption.Name = "alwaysScrollOption";
			alwaysScrollOption.TabStop = true;
			alwaysScrollOption.UseVisualStyleBackColor = true;
			alwaysScrollOption.CheckedChanged += AlwaysScrollOptionCheckedChanged;
			//
			// neverScrollOption
			//
			resources.ApplyResources(neverScrollOption, "neverScrollOption");
			neverScrollOption.Name = "neverScrollOption";
			neverScrollOption.TabStop = true;
			neverScrollOption.UseVisualStyleBackColor = true;
			neverScrollOption.CheckedChanged += NeverScrollOptionCheckedChanged;
			//
			// CrossTableAppearancePropertyPageRenamed
			//
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(rowHeaderPanel);
			this.Controls.Add(emptyCellsPanel);
			this.Controls.Add(useSeparateColorForMarkedItems);
			this.Controls.Add(AllowTableDataExport);
			this.Controls.Add(ShowGridlines);
			this.Name = "CrossTableAppearancePropertyPageRenamed";
			emptyCellsPanel.ResumeLayout(false);
			emptyCellsPanel.PerformLayout();
			rowHeaderPanel.ResumeLayout(false);
			rowHeaderPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
    }
}
