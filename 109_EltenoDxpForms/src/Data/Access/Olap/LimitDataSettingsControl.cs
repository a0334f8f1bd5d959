/*
 * Shows whether a hierarchy node is limited in the cube limit model, and offers a button to open
 * the limit dialog and a link to remove the limit. The button first raises the cancelable Limiting
 * event, then copies the node's branch, clears the limiter's limit data and shows CubeLimitDialog.
 * When that dialog returns OK, the control raises LimitationChanged and refreshes its label. The
 * link removes the node from the limit, raises the same event and refreshes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Access.Modeling.Olap;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Access.Olap
{
	[DoNotUseOutsideAssembly]
	internal sealed class LimitDataSettingsControl : UserControl
	{
		private readonly CubeHierarchyLimiter limiter;
		private readonly MutableHierarchyNode node;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button limitButton;
		private System.Windows.Forms.Label currentLimitationLabel;
		private System.Windows.Forms.LinkLabel clearLimitationLinkLabel;

		public LimitDataSettingsControl(CubeHierarchyLimiter limiter, MutableHierarchyNode node)
			: this()
		{
			this.limiter = limiter;
			this.node = node;
			UpdateControls();
		}

		private LimitDataSettingsControl()
		{
			InitializeComponent();
		}

		public event EventHandler LimitationChanged;
		public event CancelEventHandler Limiting;

		private void UpdateControls()
		{
			// Called after every change, so the label and the link's visibility always match the
			// limit model for node.Value.
			if (LimitModelTransformer.IsNodeLimited(limiter.LimitModel, node.Value))
			{
				currentLimitationLabel.Text = Resources.DataIsLimited;
				clearLimitationLinkLabel.Visible = true;
			}
			else
			{
				currentLimitationLabel.Text = Resources.DataIsNotLimited;
				clearLimitationLinkLabel.Visible = false;
			}
		}

		private void OnLimitationChanged(EventArgs e)
		{
			if (LimitationChanged != null)
			{
				LimitationChanged(this, e);
			}
		}

		private void OnLimiting(CancelEventArgs e)
		{
			if (Limiting != null)
			{
				Limiting(this, e);
			}
		}

		private void LimitButtonClick(object sender, EventArgs e)
		{
			// Any Limiting subscriber can set Cancel to stop here before anything is copied or
			// cleared.
			var ea = new CancelEventArgs();
			OnLimiting(ea);
			if (ea.Cancel)
			{
				return;
			}
			
			// The branch is copied node by node with shallow copies before ClearLimitData runs,
			// and the dialog receives that copy rather than the node itself.
			var beforeLimit = HierarchyNodeTraverser.ConvertBranch(node, n => n.CreateShallowCopy()) ;

			limiter.ClearLimitData();
			using (var dlg = new CubeLimitDialog(limiter, beforeLimit))
			{
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					OnLimitationChanged(EventArgs.Empty);
					UpdateControls();
				}
			}
		}

		private void ClearLimitationLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Acts immediately with no confirmation; subscribers are notified before the label is
			// refreshed.
			limiter.RemoveFromLimit(node);
			OnLimitationChanged(EventArgs.Empty);
			UpdateControls();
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

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LimitDataSettingsControl));
			System.Windows.Forms.Label label1;
			this.limitButton = new System.Windows.Forms.Button();
			this.currentLimitationLabel = new System.Windows.Forms.Label();
			this.clearLimitationLinkLabel = new System.Windows.Forms.LinkLabel();
			label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// 
			// limitButton
			// 
			resources.ApplyResources(this.limitButton, "limitButton");
			this.limitButton.Name = "limitButton";
			this.limitButton.UseVisualStyleBackColor = true;
			this.limitButton.Click += new System.EventHandler(this.LimitButtonClick);
			// 
			// currentLimitationLabel
			// 
			resources.ApplyResources(this.currentLimitationLabel, "currentLimitationLabel");
			this.currentLimitationLabel.Name = "currentLimitationLabel";
			// 
			// clearLimitationLinkLabel
			// 
			resources.ApplyResources(this.clearLimitationLinkLabel, "clearLimitationLinkLabel");
			this.clearLimitationLinkLabel.Name = "clearLimitationLinkLabel";
			this.clearLimitationLinkLabel.TabStop = true;
			this.clearLimitationLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ClearLimitationLinkClicked);
			// 
			// LimitDataSettingsControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(label1);
			this.Controls.Add(this.currentLimitationLabel);
			this.Controls.Add(this.limitButton);
			this.Controls.Add(this.clearLimitationLinkLabel);
			this.Name = "LimitDataSettingsControl";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
