using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Framework.Utilities;


namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	partial class DataFunctionCredentialsPromptDialog
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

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

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataFunctionCredentialsPromptDialog));
			this.SuspendLayout();
			// 
			// buttonOk
			// 
			this.buttonOk.Click += new System.EventHandler(this.LoginButton_Click);
			// 
			// labelDataSource
			// 
			resources.ApplyResources(this.labelDataSource, "labelDataSource");
			// 
			// labelCaption
			// 
			resources.ApplyResources(this.labelCaption, "labelCaption");
			// 
			// $this
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.HelpKeyword = "314007";
			this.Name = "DataFunctionCredentialsPromptDialog";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
