/*
 * Windows Forms control shown for an UnknownTask model, displaying the task's original element
 * name and namespace.
 */
using System.ComponentModel;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;

using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Automation.Framework
{
	/// <summary>
	/// Custom control to display on unknown tasks.
	/// </summary>
	internal class UnknownTaskControl : BaseTasksControl
	{
		public UnknownTaskControl(UnknownTask model)
			: this()
		{
			Robustness.ValidateArgumentNotNull("model", model);
			// The resource text of labelWithTitle is a format string in which {0} receives the
			// element name and {1} the namespace. That text is set by InitializeComponent, which
			// runs first through this().
			labelWithTitle.Text = string.Format(CultureInfo.InvariantCulture, labelWithTitle.Text, model.OriginalElementName, model.OriginalNamespace);
		}

		internal UnknownTaskControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(UnknownTaskControl));
			label1 = new Label();
			labelWithTitle = new Label();
			SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// 
			// labelWithTitle
			// 
			resources.ApplyResources(labelWithTitle, "labelWithTitle");
			labelWithTitle.Name = "labelWithTitle";
			// 
			// UnknownTaskControl
			// 
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(labelWithTitle);
			Controls.Add(label1);
			Name = "UnknownTaskControl";
			ResumeLayout(false);
			PerformLayout();
		}

		#region Windows Form Designer generated code

		private IContainer components;
		private Label label1;
		private Label labelWithTitle;

		#endregion
	}
}
