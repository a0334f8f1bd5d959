/*
 * Binds two check boxes to a SummaryTable. OnUpdateControls copies ShowGridlines and
 * ExportDataEnabled from the table into the check boxes, and the CheckedChanged handlers write
 * user changes back. The constructor subscribes UpdateControls to changes of those two properties,
 * so changes made elsewhere also refresh the page. The export check box is enabled only when the
 * license manager reports the Exportability feature, while its checked state still follows the
 * table.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using System.ComponentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <exclude/>
	/// <summary>
	/// Property page for the common table appearance settings.
	/// </summary>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	partial class SummaryTableAppearancePropertyPage : PropertyPage
	{
		SummaryTable plot;

		private SummaryTableAppearancePropertyPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Initializes the property page.
		/// </summary>
		/// <param name="tablePlot">The SummaryTable instance to use.</param>
		/// <param name="topicId">the topicId for the help icon.</param>
		public SummaryTableAppearancePropertyPage(SummaryTable tablePlot, String topicId) : base( topicId )
		{
			InitializeComponent();
			this.plot = tablePlot;

			EventManager.AddEventHandler
			(
				new ExternalEventHandler(UpdateControls),
				Trigger.CreatePropertyTrigger(plot, SummaryTable.PropertyNames.ShowGridlines, SummaryTable.PropertyNames.ExportDataEnabled)
			);

			UpdateControls();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}

				plot = null;
			}
			base.Dispose(disposing);
		}

		protected override void OnUpdateControls() {
			base.OnUpdateControls();
			ShowGridlines.Checked = plot.ShowGridlines;
			Elteno.Dxp.Framework.License.LicenseManager licenseManager = plot.Context.GetService<Elteno.Dxp.Framework.License.LicenseManager>();
			// Enablement is worked out again on every refresh, using the license service from the
			// table's context.
			AllowTableDataExport.Enabled = licenseManager.IsEnabled(LicensedFeatures.Exportability);
			AllowTableDataExport.Checked = plot.ExportDataEnabled;
		}

		private void ShowGridLines_CheckedChanged(object sender, EventArgs e) {
			// Setting Checked in OnUpdateControls raises CheckedChanged. Returning while
			// IsUpdating keeps that refresh from being written back to the table.
			if (IsUpdating)
				return;
			plot.ShowGridlines = ShowGridlines.Checked;
		}

		private void AllowTableDataExport_CheckedChanged(object sender, EventArgs e) {
			if (IsUpdating)
				return;
			plot.ExportDataEnabled = AllowTableDataExport.Checked;
		}
	}
}
