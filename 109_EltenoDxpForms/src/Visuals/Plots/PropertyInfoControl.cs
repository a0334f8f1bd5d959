using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Forms.SharedComponents.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Control that displays an information icon and a message.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	internal class PropertyInfoControl : UserControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components;
		private Label labelInfoMessage;
		private Label labelInfoIcon;

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyInfoControl"/> class.
		/// </summary>
		public PropertyInfoControl()
		{
			InitializeComponent();

			// The icon is set outside InitializeComponent so the designer-generated code stays
			// free of resource lookups.
			labelInfoIcon.Image = Resources.Information_24x24;
		}

		/// <summary>
		/// Gets or sets information message.
		/// </summary>
		public string InformationMessage
		{
			get { return labelInfoMessage.Text; }
			set
			{
				// Setting the message also shows the control, so callers need not set Visible
				// themselves; an empty message still makes it visible.
				labelInfoMessage.Text = value;
				// force visibility
				Visible = true;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// Nothing here creates components, so it may stay null and the check avoids a null
			// dereference.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelInfoMessage = new Label();
			this.labelInfoIcon = new Label();
			this.SuspendLayout();
			// 
			// labelInfoMessage
			// 
			this.labelInfoMessage.AutoSize = true;
			this.labelInfoMessage.ImageAlign = ContentAlignment.TopLeft;
			this.labelInfoMessage.Location = new Point(26, 8);
			this.labelInfoMessage.Name = "labelInfoMessage";
			this.labelInfoMessage.Size = new Size(0, 13);
			this.labelInfoMessage.TabIndex = 0;
			// 
			// labelInfoIcon
			// 
			this.labelInfoIcon.ImageAlign = ContentAlignment.TopLeft;
			this.labelInfoIcon.Location = new Point(-2, 0);
			this.labelInfoIcon.Name = "labelInfoIcon";
			this.labelInfoIcon.Size = new Size(29, 29);
			this.labelInfoIcon.TabIndex = 1;
			// 
			// PropertyInfoControl
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.AutoSize = true;
			this.Controls.Add(this.labelInfoMessage);
			this.Controls.Add(this.labelInfoIcon);
			this.Name = "PropertyInfoControl";
			this.Size = new Size(260, 29);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
