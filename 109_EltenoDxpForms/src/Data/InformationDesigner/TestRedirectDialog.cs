/*
 * A modal dialog that shows a read-only message with a single close button. The static ShowDialog
 * creates the dialog, shows it for the owner, and disposes of it once it closes. The close button
 * is also the accept and cancel button, so Enter and Escape close the dialog as well.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Data.InformationDesigner;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
	/// <summary>
	/// A simple modal dialog that displays a text.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class TestRedirectDialog : Form
	{
		private System.ComponentModel.IContainer components;
		private MultilineTextbox messageText;
		private System.Windows.Forms.Button closeButton;

		internal TestRedirectDialog()
		{
			InitializeComponent();
			messageText.Text = string.Empty;
		}

		internal TestRedirectDialog(string msg)
		{
			InitializeComponent();
			messageText.Text = msg;
		}

		/// <summary>
		/// The using block disposes of the dialog after ShowDialog returns, so callers get only the
		/// result.
		/// </summary>
		internal static DialogResult ShowDialog(IWin32Window owner, string msg)
		{
			using (var dialog = new TestRedirectDialog(msg))
			{
				return dialog.ShowDialog(owner);
			}
		}

		private void OkButton_Click(object sender, EventArgs e)
		{
			// Closing always reports OK, whichever way the button was triggered.
			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TestRedirectDialog));
			this.closeButton = new System.Windows.Forms.Button();
			this.messageText = new MultilineTextbox();
			this.SuspendLayout();
			// 
			// closeButton
			// 
			resources.ApplyResources(this.closeButton, "closeButton");
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.closeButton.Name = "closeButton";
			this.closeButton.Click += new System.EventHandler(this.OkButton_Click);
			// 
			// messageText
			// 
			resources.ApplyResources(this.messageText, "messageText");
			this.messageText.Name = "messageText";
			this.messageText.ReadOnly = true;
			// 
			// TestRedirectDialog
			// 
			this.AcceptButton = this.closeButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.closeButton;
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.messageText);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TestRedirectDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
