/*
 * Shows treemap visualization preferences in a user control and writes edits straight back to the
 * preferences object passed in. The public constructor loads the controls through UpdateUi, the
 * Validated event runs Save to copy all five values back, and Reset restores the object's defaults
 * before reloading the controls. Nothing is buffered, so each Save changes the caller's object at
 * once.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	[DoNotUseOutsideAssembly]
	[DesignTimeVisible(false)]
	internal class TreemapPreferenceDialog : UserControl, IPreferenceDialog
	{
		/// <summary>
		/// Shared with the caller and changed in place; set only by the public constructor.
		/// </summary>
		private Elteno.Dxp.Application.UserPreferences.TreemapPreferences preferences;
		private IContainer components;
		private CheckBox legendVisibleCheckBox;
		private CheckBox showHierarchyHeadersCheckBox;
		private CheckBox showLabelsCheckBox;
		private CheckBox useSeparateColorForMarkedItems;
		private TextBox defaultTitleTextBox;
		private Label defaultTitleLabel;
		/// <summary>
		/// Fixed value returned by HelpTopicId; no code here changes it.
		/// </summary>
		private string helpTopicId = "309025";

		/// <summary>
		/// Reached only through this(), so the controls exist before the public constructor loads
		/// values into them.
		/// </summary>
		private TreemapPreferenceDialog()
		{
			InitializeComponent();
		}


		public TreemapPreferenceDialog(Elteno.Dxp.Application.UserPreferences.TreemapPreferences preferences)
			: this()
		{
			// Rejects null up front because UpdateUi, Save and Reset all dereference the stored
			// object.
			Robustness.ValidateArgumentNotNull("preferences", preferences);
			this.preferences = preferences;
			UpdateUi();
		}


		/// <summary>
		/// Checkboxes and the text box accept any value, so loading cannot fail on a range check.
		/// </summary>
		private void UpdateUi()
		{
			legendVisibleCheckBox.Checked = preferences.LegendVisible;
			showHierarchyHeadersCheckBox.Checked = preferences.ShowHierarchyHeaders;
			showLabelsCheckBox.Checked = preferences.ShowLabels;
			useSeparateColorForMarkedItems.Checked = preferences.UseSeparateColorForMarkedItems;
			defaultTitleTextBox.Text = preferences.DefaultTitle;
		}


		/// <summary>
		/// Writes all five controls back on every call, even untouched ones; the default title is
		/// stored exactly as typed, including empty or whitespace-only text.
		/// </summary>
		private void Save()
		{
			preferences.LegendVisible = legendVisibleCheckBox.Checked;
			preferences.ShowHierarchyHeaders = showHierarchyHeadersCheckBox.Checked;
			preferences.ShowLabels = showLabelsCheckBox.Checked;
			preferences.UseSeparateColorForMarkedItems = useSeparateColorForMarkedItems.Checked;
			preferences.DefaultTitle = defaultTitleTextBox.Text;
		}


		/// <summary>
		/// Runs after the control passes validation on losing focus; this is the only path by which
		/// edits reach preferences.
		/// </summary>
		private void TreemapPreferenceDialog_Validated ( object sender, System.EventArgs e )
		{
			Save();
		}

		/// <summary>
		/// Resetting first and then reloading keeps the controls from holding old values that the
		/// next Validated would save back.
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
		/// dispose its children.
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TreemapPreferenceDialog));
			this.legendVisibleCheckBox = new System.Windows.Forms.CheckBox();
			this.showHierarchyHeadersCheckBox = new System.Windows.Forms.CheckBox();
			this.showLabelsCheckBox = new System.Windows.Forms.CheckBox();
			this.useSeparateColorForMarkedItems = new System.Windows.Forms.CheckBox();
			this.defaultTitleTextBox = new System.Windows.Forms.TextBox();
			this.defaultTitleLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// legendVisibleCheckBox
			// 
			resources.ApplyResources(this.legendVisibleCheckBox, "legendVisibleCheckBox");
			this.legendVisibleCheckBox.Name = "legendVisibleCheckBox";
			this.legendVisibleCheckBox.UseVisualStyleBackColor = true;
			// 
			// showHierarchyHeadersCheckBox
			// 
			resources.ApplyResources(this.showHierarchyHeadersCheckBox, "showHierarchyHeadersCheckBox");
			this.showHierarchyHeadersCheckBox.Name = "showHierarchyHeadersCheckBox";
			this.showHierarchyHeadersCheckBox.UseVisualStyleBackColor = true;
			// 
			// showLabelsCheckBox
			// 
			resources.ApplyResources(this.showLabelsCheckBox, "showLabelsCheckBox");
			this.showLabelsCheckBox.Name = "showLabelsCheckBox";
			this.showLabelsCheckBox.UseVisualStyleBackColor = true;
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
			// TreemapPreferenceDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			// The order of these Add calls sets the z-order of the child controls.
			this.Controls.Add(this.defaultTitleTextBox);
			this.Controls.Add(this.defaultTitleLabel);
			this.Controls.Add(this.useSeparateColorForMarkedItems);
			this.Controls.Add(this.showLabelsCheckBox);
			this.Controls.Add(this.showHierarchyHeadersCheckBox);
			this.Controls.Add(this.legendVisibleCheckBox);
			this.Name = "TreemapPreferenceDialog";
			// Attaches Save to validation; without it edits would never be stored.
			this.Validated += new System.EventHandler(this.TreemapPreferenceDialog_Validated);
			// Layout resumes without an immediate pass, then PerformLayout runs one pass with
			// every control configured.
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
