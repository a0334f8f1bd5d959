/*
 * A small modal window that shows a model's comment read-only, with one button that closes it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Data.Predictives
{
	internal class ModelCommentForm : Form
	{
		private IContainer components;
		private Button closeButton;
		private TextBox modelCommentTextBox;

		public ModelCommentForm()
		{
			InitializeComponent();
		}

		public string Message { get; set; }

		/// <summary>
		/// The close button is both the Accept and the Cancel button and returns Cancel, so closing
		/// through it yields false.
		/// </summary>
		public bool DisplayModal()
		{
			DialogResult dr = this.ShowDialog(this.Parent);
			return dr == DialogResult.OK;
		}

		private void ModelCommentForm_Load(object sender, EventArgs e)
		{
			// A null or empty Message shows the no-comment resource text instead, so Message must
			// be set before the form is shown.
			if (string.IsNullOrEmpty(Message))
			{
				modelCommentTextBox.Text = Resources.ModelCommentForm_NoCommentFound;
			}
			else
			{
				modelCommentTextBox.Text = Message;
			}
			CenterToParent();
		}

		#region Windows Form Designer generated code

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModelCommentForm));
			this.closeButton = new System.Windows.Forms.Button();
			this.modelCommentTextBox = new MultilineTextbox();
			this.SuspendLayout();
			// 
			// closeButton
			// 
			resources.ApplyResources(this.closeButton, "closeButton");
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.closeButton.Name = "closeButton";
			this.closeButton.UseVisualStyleBackColor = true;
			// 
			// modelCommentTextBox
			// 
			resources.ApplyResources(this.modelCommentTextBox, "modelCommentTextBox");
			this.modelCommentTextBox.BackColor = System.Drawing.SystemColors.Control;
			this.modelCommentTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.modelCommentTextBox.Name = "modelCommentTextBox";
			this.modelCommentTextBox.ReadOnly = true;
			this.modelCommentTextBox.TabStop = false;
			// 
			// ModelCommentForm
			// 
			this.AcceptButton = this.closeButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.closeButton;
			this.Controls.Add(this.modelCommentTextBox);
			this.Controls.Add(this.closeButton);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ModelCommentForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Load += new System.EventHandler(this.ModelCommentForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
