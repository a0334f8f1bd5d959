/*
 * Shows table visualization preferences in a user control and writes edits straight back to the
 * preferences object passed in. The public constructor loads the controls through UpdateUi, the
 * control's Validated event runs Save to copy every control value back, and Reset restores the
 * object's defaults before reloading the controls. The preferences object is shared with the
 * caller and changed in place, so nothing is buffered for undo. The export checkbox can only be
 * toggled when the license manager reports the exportability feature.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	[DoNotUseOutsideAssembly]
	[DesignTimeVisible(false)]
	internal class TablePreferenceDialog : UserControl, IPreferenceDialog
	{
		/// <summary>
		/// Set once by the public constructor and edited in place by Save and Reset, so the caller
		/// sees changes without any explicit commit.
		/// </summary>
		private Elteno.Dxp.Application.UserPreferences.TablePreferences preferences;
		private IContainer components;
		private System.Windows.Forms.NumericUpDown RowHeightUpDown;
		private System.Windows.Forms.Label RowHeightLabel;
		private System.Windows.Forms.NumericUpDown HeaderHeightUpDown;
		private System.Windows.Forms.Label HeaderHeightLabel;
		private System.Windows.Forms.NumericUpDown frozenCountUpDown;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.CheckBox ShowGridlines;
		private System.Windows.Forms.CheckBox legendVisibleCheckBox;
		private System.Windows.Forms.CheckBox AllowTableDataExportCheckBox;
		private System.Windows.Forms.CheckBox autoAddNewColumns;
		private System.Windows.Forms.CheckBox useSeparateColorForMarkedItems;
		private System.Windows.Forms.TextBox defaultTitleTextBox;
		private System.Windows.Forms.Label defaultTitleLabel;
		/// <summary>
		/// Fixed value returned by HelpTopicId; nothing in this class changes it.
		/// </summary>
		private string helpTopicId = "309004";
		
		/// <summary>
		/// Reached only through this(), so the child controls exist before the public constructor
		/// writes values into them.
		/// </summary>
		private TablePreferenceDialog ()
		{
			InitializeComponent();
		}

		public TablePreferenceDialog ( Elteno.Dxp.Application.UserPreferences.TablePreferences preferences ) : this()
		{
			// Rejects null before storing it, since UpdateUi, Save and Reset all dereference this
			// object.
			Robustness.ValidateArgumentNotNull("preferences", preferences);
			this.preferences = preferences;
			// The initial Value of 1 that InitializeComponent gives the height boxes is
			// overwritten here with the stored values.
			UpdateUi();
		}


		/// <summary>
		/// Assigning NumericUpDown.Value outside Minimum..Maximum throws
		/// ArgumentOutOfRangeException, so stored header and data row heights must lie in 1..20.
		/// FrozenColumns must fit whatever range frozenCountUpDown has from its defaults or
		/// resources.
		/// </summary>
		private void UpdateUi()
		{
			legendVisibleCheckBox.Checked = preferences.LegendVisible;
			HeaderHeightUpDown.Value = preferences.HeaderRowHeight;
			RowHeightUpDown.Value = preferences.DataRowHeight;
			frozenCountUpDown.Value = preferences.FrozenColumns;
			ShowGridlines.Checked = preferences.ShowGridlines;
			useSeparateColorForMarkedItems.Checked = preferences.UseSeparateColorForMarkedItems;

			// The license is looked up on every UpdateUi call, so a Reset also re-reads it.
			var licenseManager = AnalysisServices.GetService<Elteno.Dxp.Framework.License.LicenseManager>();
			AllowTableDataExportCheckBox.Enabled = licenseManager.IsEnabled(Elteno.Dxp.Framework.Licenses.LicensedFeatures.Exportability);
			// Checked is loaded even when the box is disabled; a disabled box cannot be toggled,
			// so Save writes back the value that was loaded.
			AllowTableDataExportCheckBox.Checked = preferences.ExportTableData;
			autoAddNewColumns.Checked = preferences.AutoAddNewColumns;
			defaultTitleTextBox.Text = preferences.DefaultTitle;
		}


		/// <summary>
		/// Writes every control back on each call, including untouched ones. The (int) casts
		/// truncate any fractional decimal toward zero.
		/// </summary>
		private void Save()
		{
			preferences.LegendVisible = legendVisibleCheckBox.Checked;
			preferences.HeaderRowHeight = (int)HeaderHeightUpDown.Value;
			preferences.DataRowHeight = (int)RowHeightUpDown.Value;
			preferences.FrozenColumns = (int)frozenCountUpDown.Value;
			preferences.ShowGridlines = ShowGridlines.Checked;
			preferences.ExportTableData = AllowTableDataExportCheckBox.Checked;
			preferences.AutoAddNewColumns = autoAddNewColumns.Checked;
			preferences.UseSeparateColorForMarkedItems = useSeparateColorForMarkedItems.Checked;
			preferences.DefaultTitle = defaultTitleTextBox.Text;
		}


		/// <summary>
		/// Attached to Validated in InitializeComponent, so edits reach preferences only after the
		/// control passes validation while losing focus.
		/// </summary>
		private void TablePreferenceDialog_Validated ( object sender, System.EventArgs e )
		{
			Save();
		}

		/// <summary>
		/// Resetting first and then reloading matters: without UpdateUi the controls would keep the
		/// old values and the next Validated would save them over the defaults.
		/// </summary>
		public void Reset ()
		{
			preferences.Reset();
			UpdateUi();
		}

		/// <summary>
		/// Returns the help topic ID for the preference dialog specified by this object.
		/// </summary>
		public string HelpTopicId
		{
			get { return helpTopicId; }
		}

		/// <summary>
		/// Frees the component container when called for managed cleanup, then lets UserControl
		/// dispose its child controls.
		/// </summary>
		protected override void Dispose ( bool disposing )
		{
			if (disposing && ( components != null ))
			{
				components.Dispose ();
			}
			base.Dispose ( disposing );
		}

		private void InitializeComponent ()
		{
			// Localized text, positions and sizes come from the resources for this type, keyed by
			// each control's name and by "$this" for the control itself.
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TablePreferenceDialog));
			this.RowHeightUpDown = new System.Windows.Forms.NumericUpDown();
			this.RowHeightLabel = new System.Windows.Forms.Label();
			this.HeaderHeightUpDown = new System.Windows.Forms.NumericUpDown();
			this.HeaderHeightLabel = new System.Windows.Forms.Label();
			this.frozenCountUpDown = new System.Windows.Forms.NumericUpDown();
			this.label4 = new System.Windows.Forms.Label();
			this.ShowGridlines = new System.Windows.Forms.CheckBox();
			this.legendVisibleCheckBox = new System.Windows.Forms.CheckBox();
			this.AllowTableDataExportCheckBox = new System.Windows.Forms.CheckBox();
			this.autoAddNewColumns = new System.Windows.Forms.CheckBox();
			this.useSeparateColorForMarkedItems = new System.Windows.Forms.CheckBox();
			this.defaultTitleTextBox = new System.Windows.Forms.TextBox();
			this.defaultTitleLabel = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.RowHeightUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.HeaderHeightUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.frozenCountUpDown)).BeginInit();
			// With BeginInit called on the up-down controls, Minimum, Maximum and Value can be set
			// in any order; range checks wait until EndInit.
			this.SuspendLayout();
			// 
			// RowHeightUpDown
			// 
			resources.ApplyResources(this.RowHeightUpDown, "RowHeightUpDown");
			// decimal(int[]) takes the low, middle and high 32-bit words plus a flags word, so
			// {20,0,0,0} is 20 with scale 0, and {1,0,0,0} below is 1, giving a row height range
			// of 1 to 20.
			this.RowHeightUpDown.Maximum = new decimal(new int[] {
            20,
            0,
            0,
            0});
			this.RowHeightUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.RowHeightUpDown.Name = "RowHeightUpDown";
			// Initial value inside 1..20; UpdateUi replaces it with the stored height.
			this.RowHeightUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// RowHeightLabel
			// 
			resources.ApplyResources(this.RowHeightLabel, "RowHeightLabel");
			this.RowHeightLabel.Name = "RowHeightLabel";
			// 
			// HeaderHeightUpDown
			// 
			resources.ApplyResources(this.HeaderHeightUpDown, "HeaderHeightUpDown");
			// Header height uses the same 1 to 20 range as data rows.
			this.HeaderHeightUpDown.Maximum = new decimal(new int[] {
            20,
            0,
            0,
            0});
			this.HeaderHeightUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.HeaderHeightUpDown.Name = "HeaderHeightUpDown";
			this.HeaderHeightUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// HeaderHeightLabel
			// 
			resources.ApplyResources(this.HeaderHeightLabel, "HeaderHeightLabel");
			this.HeaderHeightLabel.Name = "HeaderHeightLabel";
			// 
			// frozenCountUpDown
			// 
			resources.ApplyResources(this.frozenCountUpDown, "frozenCountUpDown");
			// No range is set here, so this box keeps NumericUpDown's own range unless
			// ApplyResources supplies one.
			this.frozenCountUpDown.Name = "frozenCountUpDown";
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// ShowGridlines
			// 
			resources.ApplyResources(this.ShowGridlines, "ShowGridlines");
			this.ShowGridlines.Name = "ShowGridlines";
			this.ShowGridlines.UseVisualStyleBackColor = true;
			// 
			// legendVisibleCheckBox
			// 
			resources.ApplyResources(this.legendVisibleCheckBox, "legendVisibleCheckBox");
			this.legendVisibleCheckBox.Name = "legendVisibleCheckBox";
			this.legendVisibleCheckBox.UseVisualStyleBackColor = true;
			// 
			// AllowTableDataExportCheckBox
			// 
			resources.ApplyResources(this.AllowTableDataExportCheckBox, "AllowTableDataExportCheckBox");
			this.AllowTableDataExportCheckBox.Name = "AllowTableDataExportCheckBox";
			this.AllowTableDataExportCheckBox.UseVisualStyleBackColor = true;
			// 
			// autoAddNewColumns
			// 
			resources.ApplyResources(this.autoAddNewColumns, "autoAddNewColumns");
			this.autoAddNewColumns.Name = "autoAddNewColumns";
			this.autoAddNewColumns.UseVisualStyleBackColor = true;
			// 
			// useSeparateColorForMarkedItems
			// 
			resources.ApplyResources(this.useSeparateColorForMarkedItems, "useSeparateColorForMarkedItems");
			this.useSeparateColorForMarkedItems.Name = "useSeparateColorForMarkedItems";
			this.useSeparateColorForMarkedItems.UseVisualStyleBackColor = true;
			// 
			// defaultTitleTextBox
			// 
			resources.ApplyResources(this.defaultTitleTextBox, "defaultTitleTextBox");
			this.defaultTitleTextBox.Name = "defaultTitleTextBox";
			// 
			// defaultTitleLabel
			// 
			resources.ApplyResources(this.defaultTitleLabel, "defaultTitleLabel");
			this.defaultTitleLabel.Name = "defaultTitleLabel";
			// 
			// TablePreferenceDialog
			// 
			resources.ApplyResources(this, "$this");
			// Font-based scaling resizes the controls along with the font.
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			// The order of these Add calls sets the z-order of the child controls.
			this.Controls.Add(this.defaultTitleTextBox);
			this.Controls.Add(this.defaultTitleLabel);
			this.Controls.Add(this.useSeparateColorForMarkedItems);
			this.Controls.Add(this.autoAddNewColumns);
			this.Controls.Add(this.AllowTableDataExportCheckBox);
			this.Controls.Add(this.legendVisibleCheckBox);
			this.Controls.Add(this.RowHeightUpDown);
			this.Controls.Add(this.RowHeightLabel);
			this.Controls.Add(this.HeaderHeightUpDown);
			this.Controls.Add(this.HeaderHeightLabel);
			this.Controls.Add(this.frozenCountUpDown);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.ShowGridlines);
			this.Name = "TablePreferenceDialog";
			// Only this line connects Save to the control; without it edits would never be stored.
			this.Validated += new System.EventHandler(this.TablePreferenceDialog_Validated);
			((System.ComponentModel.ISupportInitialize)(this.RowHeightUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.HeaderHeightUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.frozenCountUpDown)).EndInit();
			// ResumeLayout(false) skips an immediate layout pass, and PerformLayout then runs one
			// pass with every control configured.
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
