/*
 * Shows one LayerVisibilityControl per layer of a MapChart, beneath a fixed header row of labels.
 * A composite trigger on the chart's projection and its layer collection calls UpdateControls.
 * That update reuses the child controls that match current layers, creates controls for new
 * layers, disposes the rest and renumbers tab order. The page is disabled while the projection is
 * None.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	[DoNotUseOutsideAssembly]
	internal class MapChartZoomLevelsPropertyPage : PropertyPage
	{
		readonly MapChart model;

		public MapChartZoomLevelsPropertyPage(MapChart model, string topicId)
			: base(topicId)
		{
			InitializeComponent();
			// The event manager below is built on this container, so it must exist even when the
			// designer code creates none; Dispose releases it.
			if (components == null)
			{
				components = new System.ComponentModel.Container();
			}

			this.model = model;
			var eventManager = new ExternalEventManager(components);
			eventManager.AddEventHandler(UpdateControls, UpdateControlsTrigger(this.model));
		}

		MapChartZoomLevelsPropertyPage()
		{
			InitializeComponent();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			UpdateControls();
		}

		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();
			this.SuspendLayout();
			// Starts with every child except the header; whatever is still listed after matching
			// is an orphaned layer row.
			var toRemove = new List<Control>(this.Controls.Cast<Control>());
			toRemove.Remove(this.headerPanel);

			foreach (var layer in this.model.Layers)
			{
				var layerControl = this.Controls.OfType<LayerVisibilityControl>().FirstOrDefault(lc => lc.LayerId == layer.DocumentNodeId);
				if (layerControl != null)
				{
					// Moving each matched control to the end keeps the collection order equal to
					// the layer order, as appending new ones does.
					this.Controls.SetChildIndex(layerControl, this.Controls.Count - 1);
					toRemove.Remove(layerControl);
					continue;
				}

				layerControl = new LayerVisibilityControl
				{
					Dock = DockStyle.Top
				};
				layerControl.Init(layer);
				this.Controls.Add(layerControl);
			}

			foreach (var control in toRemove)
			{
				this.Controls.Remove(control);
				control.Dispose();
			}

			// WinForms docks from the end of the collection, so the header lands above all layer
			// rows.
			this.Controls.SetChildIndex(this.headerPanel, this.Controls.Count - 1);
			var tabIndex = 0;

			// Counting from the end gives the header tab index 0.
			foreach (var control in this.Controls.Cast<Control>().Reverse())
			{
				control.TabIndex = tabIndex++;
			}

			this.ResumeLayout();
			this.Enabled = this.model.Projection != Projection.None;
		}

		static Trigger UpdateControlsTrigger(MapChart mapChart)
		{
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(mapChart, MapChart.PropertyNames.Projection),
				Trigger.CreatePropertyTrigger(mapChart.Layers, MapChartLayerCollection.PropertyNames.Items));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MapChartZoomLevelsPropertyPage));
			this.layersLabel = new System.Windows.Forms.Label();
			this.streetLevelLabel = new System.Windows.Forms.Label();
			this.headerPanel = new System.Windows.Forms.Panel();
			this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.worldLevelLabel = new System.Windows.Forms.Label();
			this.headerPanel.SuspendLayout();
			this.tableLayoutPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// layersLabel
			// 
			this.layersLabel.AutoEllipsis = true;
			resources.ApplyResources(this.layersLabel, "layersLabel");
			this.layersLabel.Name = "layersLabel";
			// 
			// streetLevelLabel
			// 
			this.streetLevelLabel.AutoEllipsis = true;
			resources.ApplyResources(this.streetLevelLabel, "streetLevelLabel");
			this.streetLevelLabel.Name = "streetLevelLabel";
			// 
			// headerPanel
			// 
			this.headerPanel.Controls.Add(this.tableLayoutPanel);
			resources.ApplyResources(this.headerPanel, "headerPanel");
			this.headerPanel.Name = "headerPanel";
			// 
			// tableLayoutPanel
			// 
			resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
			this.tableLayoutPanel.Controls.Add(this.worldLevelLabel, 1, 0);
			this.tableLayoutPanel.Controls.Add(this.layersLabel, 0, 0);
			this.tableLayoutPanel.Controls.Add(this.streetLevelLabel, 2, 0);
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			// 
			// worldLevelLabel
			// 
			this.worldLevelLabel.AutoEllipsis = true;
			resources.ApplyResources(this.worldLevelLabel, "worldLevelLabel");
			this.worldLevelLabel.Name = "worldLevelLabel";
			// 
			// MapChartZoomLevelsPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.headerPanel);
			this.Name = "MapChartZoomLevelsPropertyPage";
			this.headerPanel.ResumeLayout(false);
			this.tableLayoutPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label layersLabel;
		private System.Windows.Forms.Label streetLevelLabel;
		private System.Windows.Forms.Panel headerPanel;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
		private System.Windows.Forms.Label worldLevelLabel;
	}
}
