/*
 * Edits the jitter amounts along X, Y and Z of a 3D scatter plot, plus two display switches,
 * through a property page. Each track bar maps linearly onto a jitter range from zero to
 * maxJitter. Scrolling writes the converted value to the plot inside a sticky transaction, and a
 * lock flag makes one slider set all three axes. Changes to the watched plot properties call
 * UpdateControls, whose OnUpdateControls override pushes the plot's values back into the controls.
 * Handlers return early while IsUpdating is true, so that refresh is not written back to the plot.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using System.ComponentModel;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    [DesignTimeVisible(false)]
	[DoNotUseOutsideAssemblyAttribute]
    internal class ScatterPlot3DAppearancePropertyPage : PropertyPage
    {
        /// <summary>
        /// Kept only on the page, not on the plot. It starts true when all three jitter values are
        /// equal and afterwards follows the check box.
        /// </summary>
        private bool lockXYZJittering;
        /// <summary>
        /// Id passed to every sticky jitter transaction. jitteringTrackBar_Enter replaces it each
        /// time a slider gains focus, so all scrolls between two focus changes pass the same id.
        /// </summary>
        private Guid stickyGuid;
        private ScatterPlot3D plot;
        private IContainer components;
        private TrackBar yJitteringTrackBar;
        private TrackBar xJitteringTrackBar;
        private Label jitteringLabel;
        private Label jitteringMaxLabel;
        private Label jitteringNoneLabel;
        private CheckBox lockXYZJitteringCheckBox;
        private Label yJitteringLabel;
        private Label xJitteringLabel;
        private TrackBar zJitteringTrackBar;
        private Label zJitteringLabel;
        private CheckBox showNavigationControlsCheckBox;
        private CheckBox useSeparateColorForMarkedItems;
		/// <summary>
		/// Jitter reached at the track bar maximum. With the designer range of 0 to 1000, one
		/// slider step is 0.0001.
		/// </summary>
		private double maxJitter = 0.1;

        /// <summary>
        /// Builds the controls only and leaves plot unset.
        /// </summary>
        private ScatterPlot3DAppearancePropertyPage()
        {
            InitializeComponent();
        }

		/// <summary>
		/// Creates a new property page.
		/// </summary>
		/// <param name="plot">The parent plot.</param>
        /// <param name="topicId">The topic id for this property page (for use with help).</param>
        public ScatterPlot3DAppearancePropertyPage(ScatterPlot3D plot, string topicId) : base(topicId)
        {
			Robustness.ValidateArgumentNotNull("plot", plot);

	        this.plot = plot;
			this.stickyGuid = Guid.Empty;

            // The controls must exist before the lock flag and the plot values are pushed into
            // them by the UpdateControls call below.
            this.InitializeComponent();
            
            // Lock the sliders if all sliders have the same value.
            this.lockXYZJittering = ((this.plot.XJitter == this.plot.YJitter) && (this.plot.XJitter == this.plot.ZJitter));

			//Hook up event handling
			EventManager.AddEventHandler(new ExternalEventHandler(this.UpdateControls), 
				Trigger.CreatePropertyTrigger(this.plot, ScatterPlot3D.PropertyNames.XJitter, 
				ScatterPlot3D.PropertyNames.YJitter, 
				ScatterPlot3D.PropertyNames.ZJitter,
				Visualization.PropertyNames.UseSeparateColorForMarkedItems,
				ScatterPlot3D.PropertyNames.ShowNavigationControls));

			// Fills the controls with the current plot values. The trigger above only reacts to
			// later changes of the five listed properties.
			this.UpdateControls();

        }

        #region Update controls.

        protected override void OnUpdateControls()
        {
            base.OnUpdateControls();

            // Each slider value is rounded and clamped to its range. For example, a jitter of 0.05
            // gives 1000 * 0.05 / 0.1 = 500.
            this.xJitteringTrackBar.Value = JitterValueToTrackBarValue(this.plot.XJitter, this.xJitteringTrackBar);
            this.yJitteringTrackBar.Value = JitterValueToTrackBarValue(this.plot.YJitter, this.yJitteringTrackBar);
            this.zJitteringTrackBar.Value = JitterValueToTrackBarValue(this.plot.ZJitter, this.zJitteringTrackBar);
            this.lockXYZJitteringCheckBox.Checked = this.lockXYZJittering;
            showNavigationControlsCheckBox.Checked = this.plot.ShowNavigationControls;
            this.useSeparateColorForMarkedItems.Checked = this.plot.UseSeparateColorForMarkedItems;
        }
        #region Dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }

                this.plot = null;
            }
            base.Dispose(disposing);
        }
        #endregion

        #endregion

        #region OnChanged
        private void lockXYZJitteringCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating)
            {
                return;
            }
			
            // Checking the box makes Y and Z equal to X in one transaction. Clearing it changes no
            // plot value and only stops later scrolls from copying the value across axes.
            this.lockXYZJittering = this.lockXYZJitteringCheckBox.Checked;

            if (this.lockXYZJittering)
            {
               //Make all sliders have the same value
                this.plot.Transactions.ExecuteTransaction(delegate()
                {
                    this.plot.YJitter = this.plot.XJitter;
                    this.plot.ZJitter = this.plot.XJitter;
                });
                
            }
        }

		private void showNavigationControlsCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}

			this.plot.ShowNavigationControls = showNavigationControlsCheckBox.Checked;
		}

        private void xJitteringTrackBar_Scroll(object sender, EventArgs e)
        {
            if (this.IsUpdating)
            {
                return;
            }

            // The value is read from the slider's current position inside the delegate. With the
            // lock set, all three jitters get the same value in the same transaction.
            this.plot.Transactions.ExecuteStickyTransaction(this.stickyGuid, delegate()
            {
                double jitterValue = TrackBarValueToJitterValue(this.xJitteringTrackBar);
                this.plot.XJitter = jitterValue;
                
                if(this.lockXYZJittering)
                {
                    this.plot.YJitter = jitterValue;
                    this.plot.ZJitter = jitterValue;
                }
            });
            

        }

        /// <summary>
        /// Same as the X handler, with Y as the driving axis.
        /// </summary>
        private void yJitteringTrackBar_Scroll(object sender, EventArgs e)
        {
            if (this.IsUpdating)
            {
                return;
            }

            this.plot.Transactions.ExecuteStickyTransaction(this.stickyGuid, delegate()
            {
                double jitterValue = TrackBarValueToJitterValue(this.yJitteringTrackBar);
                this.plot.YJitter = jitterValue;

                if (this.lockXYZJittering)
                {
                    this.plot.XJitter = jitterValue;
                    this.plot.ZJitter = jitterValue;
                }
            });
            
        }

        /// <summary>
        /// Same as the X handler, with Z as the driving axis.
        /// </summary>
        private void zJitteringTrackBar_Scroll(object sender, EventArgs e)
        {
            if (this.IsUpdating)
            {
                return;
            }

            this.plot.Transactions.ExecuteStickyTransaction(this.stickyGuid, delegate()
            {
                double jitterValue = TrackBarValueToJitterValue(this.zJitteringTrackBar);
                this.plot.ZJitter = jitterValue;

                if (this.lockXYZJittering)
                {
                    this.plot.XJitter = jitterValue;
                    this.plot.YJitter = jitterValue;
                }
            });
        }

        #endregion

        #region Private Helpers

        /// <summary>
        /// Scales jitter by range / maxJitter, rounds, offsets by Minimum and clamps. A jitter
        /// above maxJitter, such as 0.2, pins to 1000, and a negative jitter pins to Minimum.
        /// </summary>
        private int JitterValueToTrackBarValue(double size, TrackBar trackBar)
        {
			return Math.Min(Math.Max((int)Math.Round(((trackBar.Maximum - trackBar.Minimum) * size / this.maxJitter)+trackBar.Minimum), trackBar.Minimum), trackBar.Maximum);
        }

        /// <summary>
        /// Inverse of JitterValueToTrackBarValue for a range starting at zero, since the designer
        /// leaves Minimum at the TrackBar default. For example, a value of 250 gives 250 * 0.1 /
        /// 1000 = 0.025.
        /// </summary>
        private double TrackBarValueToJitterValue(TrackBar trackBar)
        {
            return ((double)trackBar.Value * this.maxJitter / (double)(trackBar.Maximum-trackBar.Minimum));
        }
        #endregion

        /// <summary>
        /// Wired to the Enter event of all three sliders.
        /// </summary>
        private void jitteringTrackBar_Enter(object sender, EventArgs e)
        {
            this.stickyGuid = Guid.NewGuid(); // New one for each round.
        }

        private void UseSeparateColorForMarkedItemsCheckedChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating)
            {
                return;
            }

            this.plot.UseSeparateColorForMarkedItems = this.useSeparateColorForMarkedItems.Checked;
        }

        #region Component Designer generated code

        /// <summary>
        /// Sets each track bar Maximum to 1000 with the default Minimum of zero, which both
        /// converters rely on. It wires Scroll and Enter for each slider and CheckedChanged for
        /// each check box.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ScatterPlot3DAppearancePropertyPage));
            this.yJitteringTrackBar = new TrackBar();
            this.xJitteringTrackBar = new TrackBar();
            this.jitteringLabel = new Label();
            this.jitteringMaxLabel = new Label();
            this.jitteringNoneLabel = new Label();
            this.lockXYZJitteringCheckBox = new CheckBox();
            this.yJitteringLabel = new Label();
            this.xJitteringLabel = new Label();
            this.zJitteringTrackBar = new TrackBar();
            this.zJitteringLabel = new Label();
            this.showNavigationControlsCheckBox = new CheckBox();
            this.useSeparateColorForMarkedItems = new CheckBox();
            ((ISupportInitialize)(this.yJitteringTrackBar)).BeginInit();
            ((ISupportInitialize)(this.xJitteringTrackBar)).BeginInit();
            ((ISupportInitialize)(this.zJitteringTrackBar)).BeginInit();
            this.SuspendLayout();
            // 
            // yJitteringTrackBar
            // 
            resources.ApplyResources(this.yJitteringTrackBar, "yJitteringTrackBar");
            this.yJitteringTrackBar.Maximum = 1000;
            this.yJitteringTrackBar.Name = "yJitteringTrackBar";
            this.yJitteringTrackBar.TickStyle = TickStyle.None;
            this.yJitteringTrackBar.Scroll += new EventHandler(this.yJitteringTrackBar_Scroll);
            this.yJitteringTrackBar.Enter += new EventHandler(this.jitteringTrackBar_Enter);
            // 
            // xJitteringTrackBar
            // 
            resources.ApplyResources(this.xJitteringTrackBar, "xJitteringTrackBar");
            this.xJitteringTrackBar.Maximum = 1000;
            this.xJitteringTrackBar.Name = "xJitteringTrackBar";
            this.xJitteringTrackBar.TickStyle = TickStyle.None;
            this.xJitteringTrackBar.Scroll += new EventHandler(this.xJitteringTrackBar_Scroll);
            this.xJitteringTrackBar.Enter += new EventHandler(this.jitteringTrackBar_Enter);
            // 
            // jitteringLabel
            // 
            resources.ApplyResources(this.jitteringLabel, "jitteringLabel");
            this.jitteringLabel.Name = "jitteringLabel";
            // 
            // jitteringMaxLabel
            // 
            resources.ApplyResources(this.jitteringMaxLabel, "jitteringMaxLabel");
            this.jitteringMaxLabel.Name = "jitteringMaxLabel";
            // 
            // jitteringNoneLabel
            // 
            resources.ApplyResources(this.jitteringNoneLabel, "jitteringNoneLabel");
            this.jitteringNoneLabel.Name = "jitteringNoneLabel";
            // 
            // lockXYZJitteringCheckBox
            // 
            resources.ApplyResources(this.lockXYZJitteringCheckBox, "lockXYZJitteringCheckBox");
            this.lockXYZJitteringCheckBox.Name = "lockXYZJitteringCheckBox";
            this.lockXYZJitteringCheckBox.UseVisualStyleBackColor = true;
            this.lockXYZJitteringCheckBox.CheckedChanged += new EventHandler(this.lockXYZJitteringCheckBox_CheckedChanged);
            // 
            // yJitteringLabel
            // 
            resources.ApplyResources(this.yJitteringLabel, "yJitteringLabel");
            this.yJitteringLabel.Name = "yJitteringLabel";
            // 
            // xJitteringLabel
            // 
            resources.ApplyResources(this.xJitteringLabel, "xJitteringLabel");
            this.xJitteringLabel.Name = "xJitteringLabel";
            // 
            // zJitteringTrackBar
            // 
            resources.ApplyResources(this.zJitteringTrackBar, "zJitteringTrackBar");
            this.zJitteringTrackBar.Maximum = 1000;
            this.zJitteringTrackBar.Name = "zJitteringTrackBar";
            this.zJitteringTrackBar.TickStyle = TickStyle.None;
            this.zJitteringTrackBar.Scroll += new EventHandler(this.zJitteringTrackBar_Scroll);
            this.zJitteringTrackBar.Enter += new EventHandler(this.jitteringTrackBar_Enter);
            // 
            // zJitteringLabel
            // 
            resources.ApplyResources(this.zJitteringLabel, "zJitteringLabel");
            this.zJitteringLabel.Name = "zJitteringLabel";
            // 
            // showNavigationControlsCheckBox
            // 
            resources.ApplyResources(this.showNavigationControlsCheckBox, "showNavigationControlsCheckBox");
            this.showNavigationControlsCheckBox.Checked = true;
            this.showNavigationControlsCheckBox.CheckState = CheckState.Checked;
            this.showNavigationControlsCheckBox.Name = "showNavigationControlsCheckBox";
            this.showNavigationControlsCheckBox.UseVisualStyleBackColor = true;
            this.showNavigationControlsCheckBox.CheckedChanged += new EventHandler(this.showNavigationControlsCheckBox_CheckedChanged);
            // 
            // useSeparateColorForMarkedItems
            // 
            resources.ApplyResources(this.useSeparateColorForMarkedItems, "useSeparateColorForMarkedItems");
            this.useSeparateColorForMarkedItems.Name = "useSeparateColorForMarkedItems";
            this.useSeparateColorForMarkedItems.UseVisualStyleBackColor = true;
            this.useSeparateColorForMarkedItems.CheckedChanged += new EventHandler(this.UseSeparateColorForMarkedItemsCheckedChanged);
            // 
            // ScatterPlot3DAppearancePropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.useSeparateColorForMarkedItems);
            this.Controls.Add(this.showNavigationControlsCheckBox);
            this.Controls.Add(this.zJitteringTrackBar);
            this.Controls.Add(this.zJitteringLabel);
            this.Controls.Add(this.yJitteringTrackBar);
            this.Controls.Add(this.xJitteringTrackBar);
            this.Controls.Add(this.jitteringLabel);
            this.Controls.Add(this.jitteringMaxLabel);
            this.Controls.Add(this.jitteringNoneLabel);
            this.Controls.Add(this.lockXYZJitteringCheckBox);
            this.Controls.Add(this.yJitteringLabel);
            this.Controls.Add(this.xJitteringLabel);
            this.Name = "ScatterPlot3DAppearancePropertyPage";
            ((ISupportInitialize)(this.yJitteringTrackBar)).EndInit();
            ((ISupportInitialize)(this.xJitteringTrackBar)).EndInit();
            ((ISupportInitialize)(this.zJitteringTrackBar)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
