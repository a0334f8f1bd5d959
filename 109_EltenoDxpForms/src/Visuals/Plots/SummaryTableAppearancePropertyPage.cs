/*
 * Designer half of the appearance page: creates the gridlines and export check boxes, applies
 * their resources and hooks both CheckedChanged handlers.
 */
namespace Elteno.Dxp.Forms.Visuals.Plots
{
	using System;
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using Elteno.Dxp.Application;
	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Drawing;
	using Elteno.Dxp.Framework.DocumentModel;
	
	partial class SummaryTableAppearancePropertyPage
	{
		/// <summary>
		/// Required designer method - please do not modify
		/// the following code.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new ComponentResourceManager(typeof(SummaryTableAppearancePropertyPage));
			ShowGridlines = new System.Windows.Forms.CheckBox();
			AllowTableDataExport = new System.Windows.Forms.CheckBox();
			SuspendLayout();
			// 
			// 'ShowGridlines'
			// 
			resources.ApplyResources(ShowGridlines, "ShowGridlines");
			ShowGridlines.Name = "ShowGridlines";
			ShowGridlines.UseVisualStyleBackColor = true;
			ShowGridlines.CheckedChanged += new System.EventHandler(ShowGridLines_CheckedChanged);
			// 
			// 'AllowTableDataExport'
			// 
			resources.ApplyResources(AllowTableDataExport, "AllowTableDataExport");
			AllowTableDataExport.Name = "AllowTableDataExport";
			AllowTableDataExport.UseVisualStyleBackColor = true;
			AllowTableDataExport.CheckedChanged += new System.EventHandler(AllowTableDataExport_CheckedChanged);
			// 
			// PropertyPage
			// 
			resources.ApplyResources(this, "$this");
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			Controls.Add(AllowTableDataExport);
			Controls.Add(ShowGridlines);
			Name = "SummaryTableAppearancePropertyPage";
			ResumeLayout(false);
			PerformLayout();
		}

		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Mirrors SummaryTable.ShowGridlines.
		/// </summary>
		private System.Windows.Forms.CheckBox ShowGridlines;
		/// <summary>
		/// Mirrors SummaryTable.ExportDataEnabled; its enabled state depends on the license check.
		/// </summary>
		private System.Windows.Forms.CheckBox AllowTableDataExport;
	}
}
