/*
 * Property page that edits a map chart's scatter-marker jitter, navigation controls, feature-layer
 * colours and widths, marked-item colouring and transparency. The constructor registers
 * UpdateControls on property and subtree triggers, so any change to these plot values pushes them
 * back into the controls. Control event handlers write user edits to the plot, and each returns
 * early while IsUpdating is true. Jitter sliders go through transactions, and a sticky id is
 * renewed whenever a jitter slider gains focus. Transparency is handled entirely by a separate
 * synchronizer that is disposed with the page.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework;

namespace Elteno.Dxp.Forms.Visuals.Plots {
	/// <summary>
	/// Provides a property page for a map plot.
	/// </summary>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal class MapPlotAppearancePropertyPage : PropertyPage {
		private readonly MapChart plot;
		private readonly IDisposable transparencyHandler;
		/// <summary>
		/// Jitter value that maps to the slider's full range; the sliders run from 0 to 1000.
		/// </summary>
		private double maxJitter = 0.1;
		/// <summary>
		/// When true, the X and Y jitter sliders both write the same value.
		/// </summary>
		private bool lockXYJittering;
		/// <summary>
		/// Id passed to every sticky jitter transaction until a jitter slider is entered again.
		/// </summary>
		private Guid stickyGuid;
		private IContainer components;
		private TrackBar xJitteringTrackBar;
		private TrackBar yJitteringTrackBar;
		private Label label1;
		private Label xJitteringLabel;
		private Label yJitteringLabel;
        private System.Windows.Forms.Label noneLabel;
        private System.Windows.Forms.Label maxLabel;
		private CheckBox lockXYJitteringCheckBox;
		private CheckBox showNavigationCheckBox;
        private System.Windows.Forms.Label shapeColorLabel;
        private ColorComboBox shapeColorComboBox;
        private System.Windows.Forms.Label borderColorLabel;
        private System.Windows.Forms.Label borderWeightLabel;
        private ColorComboBox borderColorComboBox;
        private System.Windows.Forms.NumericUpDown borderWeightNumericUpDown;
        private System.Windows.Forms.GroupBox mapGroupBox;
        private GroupBox markersGroupBox;
        private Label transparencyLabel;
        private TrackBar transparencyTrackBar;
        private CheckBox useSeparateColorForMarkedItems;

        /// <summary>
        /// Only builds the controls; plot stays null and no triggers are registered.
        /// </summary>
        private MapPlotAppearancePropertyPage() {
			InitializeComponent();
		}

		/// <summary>
		/// Creates a new instance of the <see cref="MapPlotAppearancePropertyPage"/> class,
		/// associated with a map plot <paramref name="plot"/> and a property page topic ID
		/// <paramref name="topicId"/>.
		/// </summary>
		/// <param name="plot">
		/// A map plot to be customized using this property page.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="plot"/> is <see langword="null"/>.
		/// </exception>
		public MapPlotAppearancePropertyPage(MapChart plot, string topicId) : base(topicId) {
		    Robustness.ValidateArgumentNotNull("Plot", plot);
			this.plot = plot;
			stickyGuid = Guid.Empty;
			InitializeComponent();
		    borderColorComboBox.Palette = ColorPalette.PaletteColors;
		    shapeColorComboBox.Palette = ColorPalette.PaletteColors;

		    // The lock starts on only if both jitters are already equal. OnUpdateControls then
		    // overrides the designer's default checked state.
		    lockXYJittering = plot.ScatterLayer.XJitter == plot.ScatterLayer.YJitter;

		    Trigger[] triggers = {
		                             Trigger.CreatePropertyTrigger(plot.ScatterLayer,
		                                                           ScatterLayer.PropertyNames.XJitter,
		                                                           ScatterLayer.PropertyNames.YJitter),
		                             Trigger.CreatePropertyTrigger(plot,
		                                                           MapChart.PropertyNames.ShowNavigationControls,
		                                                           MapChart.PropertyNames.BackgroundType,
		                                                           Visualization.PropertyNames.UseSeparateColorForMarkedItems),
		                             Trigger.CreateSubTreeTrigger(plot, typeof (FeatureLayer), FeatureLayer.PropertyNames.Color),
		                             Trigger.CreateSubTreeTrigger(plot, typeof (PolygonLayer), PolygonLayer.PropertyNames.BorderColor),
		                             Trigger.CreateSubTreeTrigger(plot, typeof (PolygonLayer), PolygonLayer.PropertyNames.BorderWidth),
		                             Trigger.CreateSubTreeTrigger(plot, typeof (PointLayer), PointLayer.PropertyNames.PointSize),
                                     Trigger.CreateSubTreeTrigger(plot, typeof (LineLayer), LineLayer.PropertyNames.LineWidth),
		                             Trigger.CreateSubTreeTrigger(plot, typeof (MapChartLayerCollection), MapChartLayerCollection.PropertyNames.Items)
		                         };
		    EventManager.AddEventHandler(UpdateControls, triggers);
            transparencyHandler = new VisualizationTransparencyTrackBarValueSynchronizer(this.plot, transparencyTrackBar);
            // Runs once so the controls show the plot's current state before any trigger fires.
            UpdateControls();
        }

		/// <summary>
		/// Handles updates of the controls based on commands in the API event queue.
		/// </summary>
		protected override void OnUpdateControls() {
			base.OnUpdateControls();
			// Example: XJitter 0.05 gives 1000 * 0.05 / 0.1 = 500. A jitter of 0.2 would give 2000
			// and is clamped to 1000.
			xJitteringTrackBar.Value = JitterValueToTrackBarValue(plot.ScatterLayer.XJitter, xJitteringTrackBar);
			yJitteringTrackBar.Value = JitterValueToTrackBarValue(plot.ScatterLayer.YJitter, yJitteringTrackBar);
			lockXYJitteringCheckBox.Checked = lockXYJittering;
			showNavigationCheckBox.Checked = plot.ShowNavigationControls;

            var featureLayer = plot.FindFeatureLayer();
            if (featureLayer != null) {
                shapeColorComboBox.Color = featureLayer.Color;
                // If no feature layer is found, the colour and width controls keep whatever values
                // they showed before.
                borderColorComboBox.Color = featureLayer.GetGenericBorderColor();
                // Clamped because the up-down control's Maximum is 6 and a larger layer width
                // would exceed it.
                borderWeightNumericUpDown.Value = Math.Min((decimal)featureLayer.GetGenericWidth(), borderWeightNumericUpDown.Maximum);
            }

            // With an interactive map, shape colour is always disabled and marker settings are
            // off. Border colour is disabled only for line or point layers.
            if (plot.BackgroundType == BackgroundType.InteractiveMap)
            {
                mapGroupBox.Enabled = true;
                markersGroupBox.Enabled = false;
                shapeColorLabel.Enabled = false;
                shapeColorComboBox.Enabled = false;
                if (featureLayer != null && (featureLayer is LineLayer || featureLayer is PointLayer))
                {
                    borderColorLabel.Enabled = false;
                    borderColorComboBox.Enabled = false;
                }
                else
                {
                    borderColorLabel.Enabled = true;
                    borderColorComboBox.Enabled = true;
                }
            }
            else if (plot.BackgroundType == BackgroundType.Map)
            {
                mapGroupBox.Enabled = true;
                markersGroupBox.Enabled = true;
                borderColorLabel.Enabled = true;
                borderColorComboBox.Enabled = true;
                if (featureLayer != null && (featureLayer is LineLayer || featureLayer is PointLayer))
                {
                    shapeColorLabel.Enabled = false;
                    shapeColorComboBox.Enabled = false;
                }
                else
                {
                    shapeColorLabel.Enabled = true;
                    shapeColorComboBox.Enabled = true;
                }
            } else
            {
                // Any other background disables the whole map group and leaves the individual
                // colour controls in their previous enabled state.
                mapGroupBox.Enabled = false;
                markersGroupBox.Enabled = true;
            }

            useSeparateColorForMarkedItems.Checked = plot.UseSeparateColorForMarkedItems;
        }

		/// <summary>
		/// Releases the resources used by the property page.
		/// </summary>
		/// <param name="disposing"><see langword="true"/> to dispose of both unmanaged and managed resources,
		/// <see langword="false"/> to dispose of only unmanaged resources.</param>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
                // The synchronizer was created in the constructor and owns the transparency
                // slider's link to the plot.
                if (transparencyHandler != null) {
                    transparencyHandler.Dispose();
                }
			}
			base.Dispose(disposing);
		}

		private void xJitteringTrackBar_Scroll(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}
			// Every scroll step between one slider Enter and the next reuses the same stickyGuid.
			plot.Transactions.ExecuteStickyTransaction(stickyGuid, () => {
				double xJitter = TrackBarValueToJitterValue(xJitteringTrackBar);
				plot.ScatterLayer.XJitter = xJitter;
				if (lockXYJittering) {
                    plot.ScatterLayer.YJitter = xJitter;
				}
			}
            );
		}

		private void yJitteringTrackBar_Scroll(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}
			plot.Transactions.ExecuteStickyTransaction(stickyGuid, () => {
			    double yJitter = TrackBarValueToJitterValue(yJitteringTrackBar);
                plot.ScatterLayer.YJitter = yJitter;
				if (lockXYJittering) {
                    plot.ScatterLayer.XJitter = yJitter;
				}
			}
            );
		}

		private void lockXYJitteringCheckBox_CheckedChanged(object sender, EventArgs e) {
			if (IsUpdating) {
				return;
			}
			lockXYJittering = lockXYJitteringCheckBox.Checked;
			// Only checking the box changes the plot: Y is set to the current X. Unchecking leaves
			// both jitters as they are.
			if (lockXYJittering) {
				plot.Transactions.ExecuteTransaction(() => {
                    plot.ScatterLayer.YJitter = plot.ScatterLayer.XJitter;
				}
                );
			}
		}

		private int JitterValueToTrackBarValue(double size, TrackBar trackBar) {
			// Linear map from jitter to slider position, rounded and clamped to the slider's
			// range.
			return Math.Min(Math.Max((int)Math.Round((trackBar.Maximum - trackBar.Minimum) * size / maxJitter + trackBar.Minimum), trackBar.Minimum), trackBar.Maximum);
		}

		private void showNavigationCheckBox_CheckedChanged(object sender, EventArgs e)
		{
		    if (IsUpdating)
		    {
		        return;
		    }
		    plot.ShowNavigationControls = showNavigationCheckBox.Checked;
		}

		private double TrackBarValueToJitterValue(TrackBar trackBar) {
			// Inverse of JitterValueToTrackBarValue while Minimum is 0; position 500 gives 500 *
			// 0.1 / 1000 = 0.05.
			return trackBar.Value * maxJitter / (trackBar.Maximum - trackBar.Minimum);
		}

		/// <summary>
		/// Wired to both jitter sliders. Entering either starts a new sticky id for the following
		/// scrolls.
		/// </summary>
		private void trackBar_Enter(object sender, EventArgs e) {
			stickyGuid = Guid.NewGuid();
		}

        private void borderWeightNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }
            var featureLayer = plot.FindFeatureLayer();
            if (featureLayer != null)
            {
                // Applied to whatever feature layer FindFeatureLayer returns; nothing happens when
                // there is none.
                featureLayer.SetGenericWidth((float)borderWeightNumericUpDown.Value);
            }
        }

        private void shapeColorComboBox_ColorChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }
            var featureLayer = plot.FindFeatureLayer();
            if (featureLayer != null)
            {
                featureLayer.Color = shapeColorComboBox.Color;
            }
        }

        private void borderColorComboBox_ColorChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }
            var featureLayer = plot.FindFeatureLayer();
            if (featureLayer != null)
            {
                featureLayer.SetGenericBorderColor(borderColorComboBox.Color);
            }
        }

        private void UseSeparateColorForMarkedItemsCheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }
            plot.UseSeparateColorForMarkedItems = useSeparateColorForMarkedItems.Checked;
        }

		/// <summary>
		/// Builds the layout. Both jitter sliders get a Maximum of 1000 and their Scroll and Enter
		/// handlers. The transparency slider gets no handler here, because the synchronizer drives
		/// it.
		/// </summary>
		private void InitializeComponent() {
			ComponentResourceManager resources = new ComponentResourceManager(typeof(MapPlotAppearancePropertyPage));
			xJitteringTrackBar = new TrackBar();
			yJitteringTrackBar = new TrackBar();
			label1 = new System.Windows.Forms.Label();
			xJitteringLabel = new System.Windows.Forms.Label();
			yJitteringLabel = new System.Windows.Forms.Label();
			noneLabel = new System.Windows.Forms.Label();
			maxLabel = new System.Windows.Forms.Label();
			lockXYJitteringCheckBox = new CheckBox();
			showNavigationCheckBox = new CheckBox();
			shapeColorLabel = new System.Windows.Forms.Label();
			shapeColorComboBox = new ColorComboBox();
			borderColorLabel = new System.Windows.Forms.Label();
			borderWeightLabel = new System.Windows.Forms.Label();
			borderColorComboBox = new ColorComboBox();
			borderWeightNumericUpDown = new NumericUpDown();
			mapGroupBox = new GroupBox();
			markersGroupBox = new GroupBox();
			transparencyLabel = new System.Windows.Forms.Label();
			transparencyTrackBar = new TrackBar();
			useSeparateColorForMarkedItems = new CheckBox();
			((ISupportInitialize)xJitteringTrackBar).BeginInit();
			((ISupportInitialize)yJitteringTrackBar).BeginInit();
			((ISupportInitialize)borderWeightNumericUpDown).BeginInit();
			mapGroupBox.SuspendLayout();
			markersGroupBox.SuspendLayout();
			((ISupportInitialize)transparencyTrackBar).BeginInit();
			SuspendLayout();
			//
			// xJitteringTrackBar
			//
			resources.ApplyResources(xJitteringTrackBar, "xJitteringTrackBar");
			xJitteringTrackBar.Maximum = 1000;
			xJitteringTrackBar.Name = "xJitteringTrackBar";
			xJitteringTrackBar.TickStyle = TickStyle.None;
			xJitteringTrackBar.Scroll += xJitteringTrackBar_Scroll;
			xJitteringTrackBar.Enter += trackBar_Enter;
			//
			// yJitteringTrackBar
			//
			resources.ApplyResources(yJitteringTrackBar, "yJitteringTrackBar");
			yJitteringTrackBar.Maximum = 1000;
			yJitteringTrackBar.Name = "yJitteringTrackBar";
			yJitteringTrackBar.TickStyle = TickStyle.None;
			yJitteringTrackBar.Scroll += yJitteringTrackBar_Scroll;
			yJitteringTrackBar.Enter += trackBar_Enter;
			//
			// label1
			//
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			//
			// xJitteringLabel
			//
			resources.ApplyResources(xJitteringLabel, "xJitteringLabel");
			xJitteringLabel.Name = "xJitteringLabel";
			//
			// yJitteringLabel
			//
			resources.ApplyResources(yJitteringLabel, "yJitteringLabel");
			yJitteringLabel.Name = "yJitteringLabel";
			//
			// noneLabel
			//
			resources.ApplyResources(noneLabel, "noneLabel");
			noneLabel.Name = "noneLabel";
			//
			// maxLabel
			//
			resources.ApplyResources(maxLabel, "maxLabel");
			maxLabel.Name = "maxLabel";
			//
			// lockXYJitteringCheckBox
			//
			resources.ApplyResources(lockXYJitteringCheckBox, "lockXYJitteringCheckBox");
			lockXYJitteringCheckBox.Checked = true;
			lockXYJitteringCheckBox.CheckState = CheckState.Checked;
			lockXYJitteringCheckBox.Name = "lockXYJitteringCheckBox";
			lockXYJitteringCheckBox.UseVisualStyleBackColor = true;
			lockXYJitteringCheckBox.CheckedChanged += lockXYJitteringCheckBox_CheckedChanged;
			//
			// showNavigationCheckBox
			//
			resources.ApplyResources(showNavigationCheckBox, "showNavigationCheckBox");
			showNavigationCheckBox.Name = "showNavigationCheckBox";
			showNavigationCheckBox.UseVisualStyleBackColor = true;
			showNavigationCheckBox.CheckedChanged += showNavigationCheckBox_CheckedChanged;
			//
			// shapeColorLabel
			//
			resources.ApplyResources(shapeColorLabel, "shapeColorLabel");
			shapeColorLabel.Name = "shapeColorLabel";
			//
			// shapeColorComboBox
			//
			shapeColorComboBox.Color = Color.Empty;
			shapeColorComboBox.DrawMode = DrawMode.OwnerDrawFixed;
			shapeColorComboBox.DropDownHeight = 1;
			shapeColorComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			shapeColorComboBox.DropDownWidth = 1;
			shapeColorComboBox.FormattingEnabled = true;
			resources.ApplyResources(shapeColorComboBox, "shapeColorComboBox");
			shapeColorComboBox.Name = "shapeColorComboBox";
			shapeColorComboBox.ColorChanged += shapeColorComboBox_ColorChanged;
			//
			// borderColorLabel
			//
			resources.ApplyResources(borderColorLabel, "borderColorLabel");
			borderColorLabel.Name = "borderColorLabel";
			//
			// borderWeightLabel
			//
			resources.ApplyResources(borderWeightLabel, "borderWeightLabel");
			borderWeightLabel.Name = "borderWeightLabel";
			//
			// borderColorComboBox
			//
			borderColorComboBox.Color = Color.Empty;
			borderColorComboBox.DrawMode = DrawMode.OwnerDrawFixed;
			borderColorComboBox.DropDownHeight = 1;
			borderColorComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			borderColorComboBox.DropDownWidth = 1;
			borderColorComboBox.FormattingEnabled = true;
			resources.ApplyResources(borderColorComboBox, "borderColorComboBox");
			borderColorComboBox.Name = "borderColorComboBox";
			borderColorComboBox.ColorChanged += borderColorComboBox_ColorChanged;
			//
			// borderWeightNumericUpDown
			//
			resources.ApplyResources(borderWeightNumericUpDown, "borderWeightNumericUpDown");
			borderWeightNumericUpDown.Maximum = new decimal(new int[] { 6, 0, 0, 0 });
			borderWeightNumericUpDown.Name = "borderWeightNumericUpDown";
			borderWeightNumericUpDown.ValueChanged += borderWeightNumericUpDown_ValueChanged;
			//
			// mapGroupBox
			//
			resources.ApplyResources(mapGroupBox, "mapGroupBox");
			mapGroupBox.Controls.Add(borderColorLabel);
			mapGroupBox.Controls.Add(shapeColorLabel);
			mapGroupBox.Controls.Add(borderWeightLabel);
			mapGroupBox.Controls.Add(shapeColorComboBox);
			mapGroupBox.Controls.Add(borderColorComboBox);
			mapGroupBox.Controls.Add(borderWeightNumericUpDown);
			mapGroupBox.Name = "mapGroupBox";
			mapGroupBox.TabStop = false;
			//
			// markersGroupBox
			//
			resources.ApplyResources(markersGroupBox, "markersGroupBox");
			markersGroupBox.Controls.Add(transparencyLabel);
			markersGroupBox.Controls.Add(transparencyTrackBar);
			markersGroupBox.Controls.Add(label1);
			markersGroupBox.Controls.Add(yJitteringTrackBar);
			markersGroupBox.Controls.Add(xJitteringTrackBar);
			markersGroupBox.Controls.Add(lockXYJitteringCheckBox);
			markersGroupBox.Controls.Add(maxLabel);
			markersGroupBox.Controls.Add(xJitteringLabel);
			markersGroupBox.Controls.Add(noneLabel);
			markersGroupBox.Controls.Add(yJitteringLabel);
			markersGroupBox.Name = "markersGroupBox";
			markersGroupBox.TabStop = false;
			//
			// transparencyLabel
			//
			resources.ApplyResources(transparencyLabel, "transparencyLabel");
			transparencyLabel.Name = "transparencyLabel";
			//
			// transparencyTrackBar
			//
			resources.ApplyResources(transparencyTrackBar, "transparencyTrackBar");
			transparencyTrackBar.LargeChange = 10;
			transparencyTrackBar.Maximum = 100;
			transparencyTrackBar.Name = "transparencyTrackBar";
			transparencyTrackBar.TickFrequency = 10;
			transparencyTrackBar.TickStyle = TickStyle.None;
			//
			// useSeparateColorForMarkedItems
			//
			resources.ApplyResources(useSeparateColorForMarkedItems, "useSeparateColorForMarkedItems");
			useSeparateColorForMarkedItems.Name = "useSeparateColorForMarkedItems";
			useSeparateColorForMarkedItems.UseVisualStyleBackColor = true;
			useSeparateColorForMarkedItems.CheckedChanged += UseSeparateColorForMarkedItemsCheckedChanged;
			//
			// MapPlotAppearancePropertyPage
			//
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(useSeparateColorForMarkedItems);
			Controls.Add(markersGroupBox);
			Controls.Add(mapGroupBox);
			Controls.Add(showNavigationCheckBox);
			Name = "MapPlotAppearancePropertyPage";
			((ISupportInitialize)xJitteringTrackBar).EndInit();
			((ISupportInitialize)yJitteringTrackBar).EndInit();
			((ISupportInitialize)borderWeightNumericUpDown).EndInit();
			mapGroupBox.ResumeLayout(false);
			mapGroupBox.PerformLayout();
			markersGroupBox.ResumeLayout(false);
			markersGroupBox.PerformLayout();
			((ISupportInitialize)transparencyTrackBar).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
