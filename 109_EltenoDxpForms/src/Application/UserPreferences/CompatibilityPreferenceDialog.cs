/*
 * A preferences page that shows five on/off settings from three preference objects as checkboxes
 * and writes them back. When the control loads, each checkbox is filled from its setting. When the
 * control is validated, the checked states are written back. Reset restores the same five named
 * settings on their owners and then refreshes the checkboxes. A null preference object is skipped
 * throughout, so its checkboxes are neither read, saved nor reset.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	/// <summary>
	/// Preferences UI
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class CompatibilityPreferenceDialog : UserControl, IPreferenceDialog
	{
		/// <summary>
		/// Owner of the sharing routines setting; when null, that checkbox is left out of load,
		/// save and reset.
		/// </summary>
		private readonly DataTablePropertiesPreference dataTablePropertiesPreference;
		private readonly PdfPreferences pdfPreferences;
		private readonly Elteno.Dxp.Application.ApplicationPreferences applicationPreferences;

		private IContainer components;
		private CheckBox showSharingRoutinesCheckBox;
		private CheckBox enableSyncfusionPdf;
		private CheckBox enableCompatibilityPptExport;
		private CheckBox enableHtmlExport;
		private Elteno.Dxp.Forms.Visuals.LabelWithDivider deprecatedFeaturesLabel;
		private CheckBox enablePrint;

		/// <summary>
		/// Initializes a new instance of the <see cref="CompatibilityPreferenceDialog"/> class.
		/// </summary>
		/// <param name="dataTablePropertiesPreference">The data table properties preference.</param>
		/// <param name="pdfPreferences">The PDF printing preferences that can be configured by this dialog.</param>
		/// <param name="applicationPreferences">The application preferences.</param>
		public CompatibilityPreferenceDialog(DataTablePropertiesPreference dataTablePropertiesPreference, PdfPreferences pdfPreferences, Elteno.Dxp.Application.ApplicationPreferences applicationPreferences)
			: this()
		{
			this.dataTablePropertiesPreference = dataTablePropertiesPreference;
			this.pdfPreferences = pdfPreferences;
			this.applicationPreferences = applicationPreferences;
		}

		/// <summary>
		/// Reached through this() from the public constructor, so the controls exist before the
		/// preference fields are assigned.
		/// </summary>
		private CompatibilityPreferenceDialog()
		{
			InitializeComponent();

			// Restacks four controls below the sharing checkbox, overriding the resource
			// positions: if that checkbox's bottom is 30, the label's top becomes 52, the first
			// checkbox sits 3 pixels under the label, and each later one 6 pixels under the one
			// before. The print checkbox is not moved, so it keeps its resource position.
			this.deprecatedFeaturesLabel.Top = this.showSharingRoutinesCheckBox.Bottom + 22;
			this.enableSyncfusionPdf.Top = this.deprecatedFeaturesLabel.Bottom + 3;
			this.enableCompatibilityPptExport.Top = this.enableSyncfusionPdf.Bottom + 6;
			this.enableHtmlExport.Top = this.enableCompatibilityPptExport.Bottom + 6;
		}

		#region IPreferenceDialog

		/// <summary>
		/// Gets the Help ID for this dialog.
		/// </summary>
		/// <returns>A String containing the help topic ID.</returns>
		public string HelpTopicId
		{
			// A fixed topic identifier handed to the host's help lookup.
			get { return "309029"; }
		}

		/// <summary>
		/// Resets the preferences for this dialog.
		/// </summary>
		public void Reset()
		{
			if (this.dataTablePropertiesPreference != null)
			{
				// Each name passed to Reset matches the property that SavePreferences and
				// UpdateFromPreferences use for the same owner.
				this.dataTablePropertiesPreference.Reset("ShowSharingRoutines");
			}

			if (this.pdfPreferences != null)
			{
				this.pdfPreferences.Reset("EnableSyncfusionPdf");
			}

			if (this.applicationPreferences != null)
			{
				this.applicationPreferences.Reset("EnableCompatibilityPptExport");
				this.applicationPreferences.Reset("EnableHtmlExport");
				this.applicationPreferences.Reset("EnablePrint");
			}

			// Without this refresh, the checkboxes would keep showing the old values, and the next
			// validation would write them back over the reset.
			UpdateFromPreferences();
		}

		#endregion

		#region Method Overrides

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.UserControl.Load"/> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The checkboxes are filled only once the control loads, because the constructor does
			// not read the preferences.
			UpdateFromPreferences();
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.Control.Validated"/> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
		protected override void OnValidated(EventArgs e)
		{
			base.OnValidated(e);
			// Changes are committed only when validation succeeds, so toggling a checkbox alone
			// does not change any preference.
			SavePreferences();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Mirrors UpdateFromPreferences: it copies each checkbox into the same property that
		/// method reads.
		/// </summary>
		private void SavePreferences()
		{
			if (this.dataTablePropertiesPreference != null)
			{
				this.dataTablePropertiesPreference.ShowSharingRoutines = this.showSharingRoutinesCheckBox.Checked;
			}

			if (this.pdfPreferences != null)
			{
				this.pdfPreferences.EnableSyncfusionPdf = this.enableSyncfusionPdf.Checked;
			}

			if (this.applicationPreferences != null)
			{
				this.applicationPreferences.EnableCompatibilityPptExport = this.enableCompatibilityPptExport.Checked;
				this.applicationPreferences.EnableHtmlExport = this.enableHtmlExport.Checked;
				this.applicationPreferences.EnablePrint = this.enablePrint.Checked;
			}
		}

		private void UpdateFromPreferences()
		{
			if (this.dataTablePropertiesPreference != null)
			{
				this.showSharingRoutinesCheckBox.Checked = this.dataTablePropertiesPreference.ShowSharingRoutines;
			}

			if (this.pdfPreferences != null)
			{
				this.enableSyncfusionPdf.Checked = this.pdfPreferences.EnableSyncfusionPdf;
			}

			if (this.applicationPreferences != null)
			{
				this.enableCompatibilityPptExport.Checked = this.applicationPreferences.EnableCompatibilityPptExport;
				this.enableHtmlExport.Checked = this.applicationPreferences.EnableHtmlExport;
				this.enablePrint.Checked = this.applicationPreferences.EnablePrint;
			}
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// The resource manager supplies each control's text and placement. SuspendLayout and
		/// ResumeLayout batch the layout work, and the Controls.Add order sets the z-order.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(CompatibilityPreferenceDialog));
			this.showSharingRoutinesCheckBox = new CheckBox();
			this.enableSyncfusionPdf = new CheckBox();
			this.enableCompatibilityPptExport = new CheckBox();
			this.enableHtmlExport = new CheckBox();
			this.enablePrint = new CheckBox();
			this.deprecatedFeaturesLabel = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			this.SuspendLayout();
			// 
			// showSharingRoutinesCheckBox
			// 
			resources.ApplyResources(this.showSharingRoutinesCheckBox, "showSharingRoutinesCheckBox");
			this.showSharingRoutinesCheckBox.Name = "showSharingRoutinesCheckBox";
			this.showSharingRoutinesCheckBox.UseVisualStyleBackColor = true;
			// 
			// enableSyncfusionPdf
			// 
			resources.ApplyResources(this.enableSyncfusionPdf, "enableSyncfusionPdf");
			this.enableSyncfusionPdf.Name = "enableSyncfusionPdf";
			this.enableSyncfusionPdf.UseVisualStyleBackColor = true;
			// 
			// enableCompatibilityPptExport
			// 
			resources.ApplyResources(this.enableCompatibilityPptExport, "enableCompatibilityPptExport");
			this.enableCompatibilityPptExport.Name = "enableCompatibilityPptExport";
			this.enableCompatibilityPptExport.UseVisualStyleBackColor = true;
			// 
			// enableHtmlExport
			// 
			resources.ApplyResources(this.enableHtmlExport, "enableHtmlExport");
			this.enableHtmlExport.Name = "enableHtmlExport";
			this.enableHtmlExport.UseVisualStyleBackColor = true;
			// 
			// enablePrint
			// 
			resources.ApplyResources(this.enablePrint, "enablePrint");
			this.enablePrint.Name = "enablePrint";
			this.enablePrint.UseVisualStyleBackColor = true;
			// 
			// deprecatedFeaturesLabel
			// 
			resources.ApplyResources(this.deprecatedFeaturesLabel, "deprecatedFeaturesLabel");
			this.deprecatedFeaturesLabel.Name = "deprecatedFeaturesLabel";
			// 
			// CompatibilityPreferenceDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.enablePrint);
			this.Controls.Add(this.deprecatedFeaturesLabel);
			this.Controls.Add(this.enableHtmlExport);
			this.Controls.Add(this.enableCompatibilityPptExport);
			this.Controls.Add(this.enableSyncfusionPdf);
			this.Controls.Add(this.showSharingRoutinesCheckBox);
			this.Name = "CompatibilityPreferenceDialog";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
