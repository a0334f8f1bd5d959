/*
 * Property page with one checkbox that mirrors the plot's UseSeparateColorForMarkedItems in both
 * directions. A property trigger on the plot calls UpdateControls, and OnUpdateControls copies the
 * value into the checkbox. When the user toggles the checkbox, the handler writes the value back
 * to the plot, unless the page is in the middle of an update.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal class ModVisualizationAppearancePropertyPage : PropertyPage
	{
		private ModVisualization plot;

		private IContainer components;

		private CheckBox useSeparateColorForMarkedItems;

		private ModVisualizationAppearancePropertyPage()
		{
			InitializeComponent();
		}

		public ModVisualizationAppearancePropertyPage(ModVisualization plot, string topicId) : base(topicId)
		{
			// A null plot is rejected here, before the trigger is registered on it.
			Robustness.ValidateArgumentNotNull("plot", plot);

			this.plot = plot;

			InitializeComponent();

			// Keeps the checkbox in step when the property is changed from elsewhere.
			EventManager.AddEventHandler(this.UpdateControls, 
				Trigger.CreatePropertyTrigger(this.plot, Visualization.PropertyNames.UseSeparateColorForMarkedItems));

			this.UpdateControls();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
					components = null;
				}

				this.plot = null;
			}

			base.Dispose(disposing);
		}

		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();
			this.useSeparateColorForMarkedItems.Checked = this.plot.UseSeparateColorForMarkedItems;
		}

		/// <summary>
		/// The IsUpdating guard stops the Checked change made by OnUpdateControls from being
		/// written back to the plot.
		/// </summary>
		private void UseSeparateColorForMarkedItemsCheckedChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}

			this.plot.UseSeparateColorForMarkedItems = this.useSeparateColorForMarkedItems.Checked;
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ModVisualizationAppearancePropertyPage));
			this.useSeparateColorForMarkedItems = new CheckBox();
			this.SuspendLayout();
			// 
			// useSeparateColorForMarkedItems
			// 
			resources.ApplyResources(this.useSeparateColorForMarkedItems, "useSeparateColorForMarkedItems");
			this.useSeparateColorForMarkedItems.Name = "useSeparateColorForMarkedItems";
			this.useSeparateColorForMarkedItems.UseVisualStyleBackColor = true;
			this.useSeparateColorForMarkedItems.CheckedChanged += new EventHandler(this.UseSeparateColorForMarkedItemsCheckedChanged);
			// 
			// ModVisualizationAppearancePropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.useSeparateColorForMarkedItems);
			this.Name = "ModVisualizationAppearancePropertyPage";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
