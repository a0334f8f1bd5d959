/*
 * Property page for a ModAxis that shows the axis in an axis tray control and has a settings
 * button. The button opens AxisAdvancedSettingsDialog for the same axis as a modal dialog owned by
 * the page. The public constructor initializes the tray with the axis and then refreshes the
 * controls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal class ModAxisPropertyPage : PropertyPage
	{
		private ModAxis axis;

		private IContainer components;

		private AxisTrayControl axisTrayControl;

		private Label columnsLabel;

		private Button settingsButton;

		private ModAxisPropertyPage()
		{
			InitializeComponent();
		}

		public ModAxisPropertyPage(ModAxis axis, string topicId) : base(topicId)
		{
			this.axis = axis;

			InitializeComponent();

			this.axisTrayControl.AutoSize = false;
			this.axisTrayControl.Init(axis);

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

				// Drops the page's reference to the axis once it is disposed.
				this.axis = null;
			}

			base.Dispose(disposing);
		}

		private void SettingsButtonClick(object sender, EventArgs e)
		{
			var dialog = new AxisAdvancedSettingsDialog(this.axis);
			dialog.ShowDialog(this);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ModAxisPropertyPage));
			this.axisTrayControl = new AxisTrayControl();
			this.columnsLabel = new Label();
			this.settingsButton = new Button();
			this.SuspendLayout();
			// 
			// axisTrayControl
			// 
			this.axisTrayControl.AllowDrop = true;
			resources.ApplyResources(this.axisTrayControl, "axisTrayControl");
			this.axisTrayControl.BackColor = Color.White;
			this.axisTrayControl.BorderColor = SystemColors.ActiveBorder;
			this.axisTrayControl.Centered = false;
			this.axisTrayControl.DisplayExpression = false;
			this.axisTrayControl.ExcludeExpressionAlias = false;
			this.axisTrayControl.Name = "axisTrayControl";
			this.axisTrayControl.PreventDrag = false;
			this.axisTrayControl.ShowBorder = true;
			this.axisTrayControl.ShowCumulativeSum = false;
			this.axisTrayControl.Vertical = false;
			// 
			// columnsLabel
			// 
			resources.ApplyResources(this.columnsLabel, "columnsLabel");
			this.columnsLabel.Name = "columnsLabel";
			// 
			// settingsButton
			// 
			resources.ApplyResources(this.settingsButton, "settingsButton");
			this.settingsButton.Name = "settingsButton";
			this.settingsButton.UseVisualStyleBackColor = true;
			this.settingsButton.Click += new EventHandler(this.SettingsButtonClick);
			// 
			// ModAxisPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.settingsButton);
			this.Controls.Add(this.columnsLabel);
			this.Controls.Add(this.axisTrayControl);
			this.Name = "ModAxisPropertyPage";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
