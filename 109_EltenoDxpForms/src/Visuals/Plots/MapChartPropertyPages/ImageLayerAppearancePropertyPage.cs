/*
 * Shows and edits an image map layer's transparency and its preserve-sharp-edges setting. Changes
 * to the layer's Transparency, Projection or PreserveSharpEdges properties refresh the controls
 * through UpdateControls. User edits are written back to the layer, except while IsUpdating is
 * set. Trackbar moves go through a sticky transaction keyed by a GUID, which is replaced each time
 * the trackbar is entered.
 */
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Visuals.Maps;
using System;
using System.Windows.Forms;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages {
	/// <summary>
	/// A property page for appearance properties for the ImageLayer class.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ImageLayerAppearancePropertyPage : PropertyPage {
		private ImageLayer layer;

		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.TrackBar imageTransparencyTrackBar;
		/// <summary>
		/// Key passed to ExecuteStickyTransaction, so all scrolls made between two entries into the
		/// trackbar share one key.
		/// </summary>
		private Guid stickyGuid;
		private System.Windows.Forms.CheckBox preserveSharpEdgesCheckBox;

		public ImageLayerAppearancePropertyPage(ImageLayer layer, string topicId)
			: base(topicId) {
			this.layer = layer;
			this.InitializeComponent();

			this.imageTransparencyTrackBar.Enter += (sender, args) => {
				this.UpdateStickyGuid();
			};

			// Projection is watched because it decides whether the checkbox is enabled.
			this.EventManager.AddEventHandler(this.UpdateControls,
						  Trigger.CreatePropertyTrigger(this.layer,
														 MapChartLayer.PropertyNames.Transparency,
														 MapChartLayer.PropertyNames.Projection,
														 ImageLayer.PropertyNames.PreserveSharpEdges));
			this.UpdateControls();
		}

		/// <summary>
		/// Leaves layer null and registers no triggers.
		/// </summary>
		private ImageLayerAppearancePropertyPage() {
			this.InitializeComponent();
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (this.components != null) {
					this.components.Dispose();
				}
				this.layer = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Update all controls on the property page.
		/// </summary>
		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			this.UpdateControls();
		}

		/// <summary>
		/// Update all controls on the property page, and keep track if we are in the process
		/// of updating or if it is the user that has changed some setting.
		/// </summary>
		protected override void OnUpdateControls() {
			base.OnUpdateControls();
			this.preserveSharpEdgesCheckBox.Checked = this.layer.PreserveSharpEdges;
			// The checkbox can only be changed when the layer has no projection.
			this.preserveSharpEdgesCheckBox.Enabled = ((MapChartLayer)this.layer).Projection == Projection.None;
			// Transparency in 0–1 maps to 0–100, e.g. 0.374 becomes 37.
			this.imageTransparencyTrackBar.Value = (int)Math.Round(((MapChartLayer)this.layer).Transparency * 100);
		}


		private void TransparencyTrackBar_Scroll(object sender, System.EventArgs e) {
			// Skips value changes made by OnUpdateControls, so they are not written back to the
			// layer.
			if (this.IsUpdating) {
				return;
			}
			// Uses floating division, so 37 becomes 0.37.
			this.layer.Transactions.ExecuteStickyTransaction(this.stickyGuid, () => { ((MapChartLayer)this.layer).Transparency = this.imageTransparencyTrackBar.Value / 100.0; });
		}


		private void PreserveSharpEdgesCheckBoxCheckedChanged(object sender, System.EventArgs e) {
			if (this.IsUpdating) {
				return;
			}
			this.layer.PreserveSharpEdges = this.preserveSharpEdgesCheckBox.Checked;
		}

		private void UpdateStickyGuid() {
			this.stickyGuid = Guid.NewGuid();
		}

		#region Windows Form Designer generated code

		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages.ImageLayerAppearancePropertyPage));
			this.imageTransparencyTrackBar = new System.Windows.Forms.TrackBar();
			this.preserveSharpEdgesCheckBox = new System.Windows.Forms.CheckBox();
			System.Windows.Forms.Label transparencyLabel = new System.Windows.Forms.Label();
			System.Windows.Forms.Label imageTransparencyLabel = new System.Windows.Forms.Label();
			System.Windows.Forms.Label preserveSharpEdgesInfoLabel = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.imageTransparencyTrackBar)).BeginInit();
			this.SuspendLayout();
			//
			// transparencyLabel
			//
			resources.ApplyResources(transparencyLabel, "transparencyLabel");
			transparencyLabel.Name = "transparencyLabel";
			//
			// imageTransparencyLabel
			//
			resources.ApplyResources(imageTransparencyLabel, "imageTransparencyLabel");
			imageTransparencyLabel.Name = "imageTransparencyLabel";
			//
			// preserveSharpEdgesInfoLabel
			//
			resources.ApplyResources(preserveSharpEdgesInfoLabel, "preserveSharpEdgesInfoLabel");
			preserveSharpEdgesInfoLabel.Name = "preserveSharpEdgesInfoLabel";
			//
			// imageTransparencyTrackBar
			//
			resources.ApplyResources(this.imageTransparencyTrackBar, "imageTransparencyTrackBar");
			this.imageTransparencyTrackBar.LargeChange = 10;
			this.imageTransparencyTrackBar.Maximum = 100;
			this.imageTransparencyTrackBar.Name = "imageTransparencyTrackBar";
			this.imageTransparencyTrackBar.TickFrequency = 10;
			this.imageTransparencyTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
			this.imageTransparencyTrackBar.Scroll += new System.EventHandler(this.TransparencyTrackBar_Scroll);
			//
			// preserveSharpEdgesCheckBox
			//
			resources.ApplyResources(this.preserveSharpEdgesCheckBox, "preserveSharpEdgesCheckBox");
			this.preserveSharpEdgesCheckBox.Name = "preserveSharpEdgesCheckBox";
			this.preserveSharpEdgesCheckBox.UseVisualStyleBackColor = true;
			this.preserveSharpEdgesCheckBox.CheckedChanged += new System.EventHandler(this.PreserveSharpEdgesCheckBoxCheckedChanged);
			// 
			// ImageLayerAppearancePropertyPage (this)
			//
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(preserveSharpEdgesInfoLabel);
			this.Controls.Add(this.preserveSharpEdgesCheckBox);
			this.Controls.Add(imageTransparencyLabel);
			this.Controls.Add(this.imageTransparencyTrackBar);
			this.Name = "ImageLayerAppearancePropertyPage";
			((System.ComponentModel.ISupportInitialize)(this.imageTransparencyTrackBar)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
