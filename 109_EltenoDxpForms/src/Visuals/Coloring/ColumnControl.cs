using System;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Coloring
{
	/// <summary>
	/// Control for adding/removing the columns of a color axis.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal partial class ColumnControl : UserControl
	{
		private ColorAxis colorAxis;
		private ExternalEventManager eventManager;

		/// <summary>
		/// Initializes a new instance of the <see cref="ColumnControl"/> class.
		/// </summary>
		public ColumnControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Initialize may be called with null, which leaves the tray disabled and the settings
		/// button disabled.
		/// </summary>
		internal void Initialize(ColorAxis colorAxis)
		{
			this.colorAxis = colorAxis;
			if (this.colorAxis != null)
			{
				// Treemaps hide the settings button, yet it is still enabled or disabled by data
				// table presence below.
				if (this.colorAxis.Coloring.Context.GetAncestor<Visualization>() is Treemap)
				{
					this.settingsButton.Visible = false;
				}

				this.axisTrayControl.Enabled = true;
				this.axisTrayControl.AutoSize = false;
				this.axisTrayControl.Init(this.colorAxis);

				// Each non-null Initialize replaces the event manager without disposing the
				// previous one.
				eventManager = new ExternalEventManager();
				// Re-evaluates the settings button whenever the coloring's data table changes.
				eventManager.AddEventHandler(this.UpdateControl, ColoringPropertyPage.CreateDataTableTrigger(this.colorAxis.Coloring));
			}
			else
			{
				this.axisTrayControl.Enabled = false;
			}

			// Runs on both branches so the button state matches the axis from the start.
			this.UpdateControl();
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="ColumnControl"/> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing"><code>true</code> to release both managed and unmanaged resources; <code>false</code> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
					components = null;
				}

				if (eventManager != null)
				{
					eventManager.Dispose();
					eventManager = null;
				}
			}
			base.Dispose(disposing);
		}

		private void UpdateControl()
		{
			if (this.colorAxis != null)
			{
				// The advanced settings dialog is only reachable when the coloring has a data
				// table.
				this.settingsButton.Enabled = ColoringPropertyPage.HasDataTable(this.colorAxis.Coloring);
			}
			else
			{
				this.settingsButton.Enabled = false;
			}
		}

		private void SettingsButton_Click(object sender, EventArgs e)
		{
			using (AxisAdvancedSettingsDialog dialog = new AxisAdvancedSettingsDialog(this.colorAxis))
			{
				dialog.ShowDialog(this);
			}
		}
	}
}
