/*
 * A modal dialog with two numeric boxes for the width and height of a new visualization, each
 * limited to 50..65535. SelectedSize reads the two boxes. Its setter clamps the values first,
 * because NumericUpDown.Value throws when given a value outside Minimum and Maximum. Entering a
 * box selects its text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// Dialog asking for the size of a new visualization
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class NewVisualizationSizeDialog : Form
	{
		#region Instance members
		private const int MaximumSpan = 65535;
		private const int MinimumSpan = 50;
		#endregion

		#region Construction
		public NewVisualizationSizeDialog()
		{
			InitializeComponent();

			// The limits are set after InitializeComponent, so they override whatever the
			// resources applied.
			widthUpDown.Minimum = MinimumSpan;
			widthUpDown.Maximum = MaximumSpan;
			heightUpDown.Minimum = MinimumSpan;
			heightUpDown.Maximum = MaximumSpan;
		}
		#endregion

		#region Public Instance Members
		public Size SelectedSize
		{
			get
			{
				// The decimal values are cast to int.
				var width = (int)widthUpDown.Value;
				var height = (int)heightUpDown.Value;
				return new System.Drawing.Size(width, height);
			}
			set
			{
				// For example, a size of 20x100000 becomes 50x65535.
				widthUpDown.Value = Math.Max(MinimumSpan, Math.Min(MaximumSpan, value.Width));
				heightUpDown.Value = Math.Max(MinimumSpan, Math.Min(MaximumSpan, value.Height));
			}
		}
		#endregion

		#region event handlers
		/// <summary>
		/// Selects all the contents of the updown
		/// </summary>
		private void NumericUpDownEnter(object sender, EventArgs e)
		{
			NumericUpDown dummy = sender as NumericUpDown;
			if (dummy == null) { return; }
			// The selection length is the 5 digits of 65535. No value in range is longer than
			// that, so the whole text is selected.
			dummy.Select(0, MaximumSpan.ToString(System.Globalization.CultureInfo.InvariantCulture).Length);
		}
		#endregion

		#region member field
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		#endregion

		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code
		private System.Windows.Forms.Label widthLabel;
		private System.Windows.Forms.NumericUpDown widthUpDown;
		private System.Windows.Forms.Label heightLabel;
		private System.Windows.Forms.NumericUpDown heightUpDown;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(NewVisualizationSizeDialog));
			this.widthLabel = new System.Windows.Forms.Label();
			widthUpDown = new System.Windows.Forms.NumericUpDown();
			this.heightLabel = new System.Windows.Forms.Label();
			this.heightUpDown = new System.Windows.Forms.NumericUpDown();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(widthUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(heightUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// widthLabel
			// 
			resources.ApplyResources(this.widthLabel, "widthLabel");
			this.widthLabel.Name = "widthLabel";
			// 
			// widthUpDown
			// 
			resources.ApplyResources(widthUpDown, "widthUpDown");
			this.widthUpDown.Name = "widthUpDown";
			this.widthUpDown.Enter += this.NumericUpDownEnter;
			// 
			// heightLabel
			// 
			resources.ApplyResources(this.heightLabel, "heightLabel");
			this.heightLabel.Name = "heightLabel";
			// 
			// heightUpDown
			// 
			resources.ApplyResources(this.heightUpDown, "heightUpDown");
			this.heightUpDown.Name = "heightUpDown";
			this.heightUpDown.Enter += this.NumericUpDownEnter;
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// NewVisualizationSizeDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.heightUpDown);
			this.Controls.Add(this.heightLabel);
			this.Controls.Add(this.widthUpDown);
			this.Controls.Add(this.widthLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NewVisualizationSizeDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			((System.ComponentModel.ISupportInitialize)(widthUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(heightUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
